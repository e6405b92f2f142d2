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
			// Throws for empty input, because the hex string is then empty.
			return ComputeHashHex(text).Substring(0, 8);
		}
	}
}
