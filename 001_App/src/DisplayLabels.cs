/*
 * Turns service states, recovery action codes, drive types and profile kind codes into display
 * text. Each method picks a resource key from StringTable and resolves it through Strings.GetText,
 * so the result follows the current UI culture and pseudo-localization.
 */
using System.IO;
using System.ServiceProcess;
using tntdrive_ui_wpf;
namespace App
{
  internal static class DisplayLabels
  {
    /// <summary>
    /// Every named ServiceControllerStatus member has its own key. A value cast from an undefined
    /// number falls to the default key.
    /// </summary>
    public static string GetServiceStatusText(ServiceControllerStatus status)
    {
      string text;
      switch (status)
      {
        case ServiceControllerStatus.Stopped:
          text = StringTable.cak(20016);
          break;
        case ServiceControllerStatus.StartPending:
          text = StringTable.cak(20450);
          break;
        case ServiceControllerStatus.StopPending:
          text = StringTable.cak(20478);
          break;
        case ServiceControllerStatus.Running:
          text = StringTable.cak(20392);
          break;
        case ServiceControllerStatus.ContinuePending:
          text = StringTable.cak(20289);
          break;
        case ServiceControllerStatus.PausePending:
          text = StringTable.cak(20334);
          break;
        case ServiceControllerStatus.Paused:
          text = StringTable.cak(20234);
          break;
        default:
          text = StringTable.cak(20256);
          break;
      }
      // Strings.GetText never returns null here: a key missing from resources comes back as the
      // key wrapped in marker text.
      return Strings.GetText(text);
    }

    /// <summary>
    /// Codes 0 through 6 each have their own key. Any other code, including a negative one, gets
    /// the default key.
    /// </summary>
    public static string GetRecoveryActionText(int action)
    {
      string text;
      switch (action)
      {
        case 0:
          text = StringTable.cak(19666);
          break;
        case 1:
          text = StringTable.cak(20273);
          break;
        case 2:
          text = StringTable.cak(19651);
          break;
        case 3:
          text = StringTable.cak(19684);
          break;
        case 4:
          text = StringTable.cak(19702);
          break;
        case 5:
          text = StringTable.cak(19595);
          break;
        case 6:
          text = StringTable.cak(19610);
          break;
        default:
          text = StringTable.cak(19630);
          break;
      }
      return Strings.GetText(text);
    }

    /// <summary>
    /// Only Removable and Network get their own key. Fixed, CDRom, Ram, NoRootDirectory and Unknown
    /// all share the default text.
    /// </summary>
    public static string GetDriveTypeText(DriveType driveType)
    {
      string text;
      switch (driveType)
      {
        case DriveType.Removable:
          text = StringTable.cak(19555);
          break;
        case DriveType.Network:
          text = StringTable.cak(19647);
          break;
        default:
          text = StringTable.cak(19575);
          break;
      }
      return Strings.GetText(text);
    }

    /// <summary>
    /// Codes 0 and 3 and unlisted codes fall back to ProfileKindNames indexed by the code itself.
    /// </summary>
    public static string GetProfileKindText(int code)
    {
      string key;
      switch (code)
      {
        // -1 is mapped explicitly, so it never reaches the array lookup below. Another negative
        // code such as -2 would index the array and throw IndexOutOfRangeException.
        case -1:
          key = StringTable.cak(19822);
          break;
        case 0:
        case 3:
          key = null;
          break;
        case 1:
          key = StringTable.cak(19474);
          break;
        case 2:
          key = StringTable.cak(19808);
          break;
        case 4:
          key = StringTable.cak(19904);
          break;
        case 5:
          key = StringTable.cak(19941);
          break;
        case 6:
          key = StringTable.cak(19961);
          break;
        default:
          // The nested switch covers the sparse codes 34 to 37 and 44. For example, 35 gets its
          // own key, while 7 or 40 gives a null key and is read from ProfileKindNames.Names[7] or
          // [40].
          switch (code)
          {
            case 34:
              key = StringTable.cak(19850);
              break;
            case 35:
              key = StringTable.cak(19871);
              break;
            case 36:
              key = StringTable.cak(19893);
              break;
            case 37:
              key = StringTable.cak(19786);
              break;
            case 44:
              key = StringTable.cak(19920);
              break;
            default:
              key = null;
              break;
          }
          break;
      }
      // Codes that are not mapped are read straight from ProfileKindNames, so the code must be a
      // valid index there.
      return key != null ? Strings.GetText(key) : ProfileKindNames.Names[code];
    }
  }
}
