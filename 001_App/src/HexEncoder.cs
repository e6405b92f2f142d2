using System;
using System.Text.RegularExpressions;

namespace App
{
	internal static class HexEncoder
	{
		public static string ToHexString(byte[] bytes)
		{
			// BitConverter output like "0A-FF" becomes "0aff".
			return BitConverter.ToString(bytes).Replace("-", string.Empty).ToLowerInvariant();
		}

		private static readonly Regex AllowedCharsRegex = new Regex("^[ !#-9A-Z^-~]*$", RegexOptions.Compiled);
	}
}
