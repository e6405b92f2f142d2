/*
 * Looks up resource strings under Localization.Culture and passes found text through
 * PseudoLocalize. A missing key returns the key wrapped in markers instead of null.
 * GetFormattedText fills the result using the thread's current culture, and GetCountText adds a
 * plural suffix to the key before formatting.
 */
using System;
using System.Globalization;
using System.Resources;
using App;
namespace tntdrive_ui_wpf
{
  internal static class Strings
  {
    private static readonly ResourceManager resourceManager = new ResourceManager(StringTable.cak(20035), typeof (Strings).Assembly);

    public static string GetText(string key)
    {
      string str = Strings.resourceManager.GetString(key, Localization.Culture);
      return str == null ? StringTable.cak(20194) + key + StringTable.cak(20155) : Localization.PseudoLocalize(str);
    }

    public static string GetFormattedText(string key, params object[] args)
    {
      // Argument formatting uses CurrentCulture, which ApplyCulture sets to the format culture,
      // not Localization.Culture.
      return string.Format((IFormatProvider) CultureInfo.CurrentCulture, Strings.GetText(key), args);
    }

    public static string GetCountText(string key, long count)
    {
      // The suffix chosen for count is appended to the key, so each plural form must exist as its
      // own resource entry. The count is passed as format argument {0}.
      return Strings.GetFormattedText(key + Localization.GetPluralSuffix(count), (object) count);
    }
  }
}
