using System.Security.Cryptography;
using System.Text;

namespace App
{
	internal static class HashUtil
	{
		/// <summary>
		/// Empty or null input gives an empty array, not the hash of "". Non-ASCII characters
		/// become '?' before hashing.
		/// </summary>
		public static byte[] ComputeHashBytes(string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				return new byte[0];
			}
			using (MD5CryptoServiceProvider mD5CryptoServiceProvider = new MD5CryptoServiceProvider())
			{
				return mD5CryptoServiceProvider.ComputeHash(Encoding.ASCII.GetBytes(text));
			}
		}

		public static string ComputeHashHex(string text)
		{
			return HexEncoder.ToHexString(ComputeHashBytes(text));
		}

		public static string ComputeShortHash(string text)
		{
			// Null and empty input have no hash and give an empty text.
			string hex = ComputeHashHex(text);
			return hex.Length == 0 ? hex : hex.Substring(0, 8);
		}
	}
}
