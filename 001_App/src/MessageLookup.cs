/*
 * Maps a numeric code to a notification caption. Codes 1 through 8 each get their own caption, 44
 * maps to Failure, 33 to 37 share Notice with code 3, and any other value, including 0 and
 * negatives, falls back to Extension.
 */
namespace App;

internal static class MessageLookup
{
	public static string GetMessage(int n)
	{
		switch (n)
		{
		case 7:
			return Messages.Captions.Notifications.Step;
		case 1:
			return Messages.Captions.Notifications.Option;
		case 4:
			return Messages.Captions.Notifications.Success;
		case 5:
			return Messages.Captions.Notifications.Question;
		case 6:
			return Messages.Captions.Notifications.Footnote;
		case 3:
			return Messages.Captions.Notifications.Notice;
		case 2:
			return Messages.Captions.Notifications.Error;
		case 8:
			return Messages.Captions.Notifications.Warning;
		default:
			if (n == 44)
			{
				return Messages.Captions.Notifications.Failure;
			}
			if (n >= 33 && n <= 37)
			{
				return Messages.Captions.Notifications.Notice;
			}
			return Messages.Captions.Notifications.Extension;
		}
	}
}
