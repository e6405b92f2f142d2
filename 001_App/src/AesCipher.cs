/*
 * Encrypts a string with AES under a key derived from a password and a fixed salt, and reverses
 * it. Encrypt writes a 4-byte IV length, the IV, then the ciphertext into one buffer and returns
 * it as Base64. Decrypt reads that same layout back through ReadIv before decrypting the rest of
 * the stream, so both calls need the same password.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace App;

internal static class AesCipher
{
	/// <summary>
	/// Encrypt and Decrypt both derive their key from these bytes, so a value encrypted under one
	/// salt cannot be decrypted under another.
	/// </summary>
	private static readonly byte[] Salt = Encoding.ASCII.GetBytes(StringTable.Get(27226));

	public static string Encrypt(string plainText, string password)
	{
		if (string.IsNullOrEmpty(plainText))
		{
			throw new ArgumentNullException(StringTable.Get(25835));
		}
		if (string.IsNullOrEmpty(password))
		{
			throw new ArgumentNullException(StringTable.Get(25728));
		}
		string text = null;
		using (Rfc2898DeriveBytes rfc2898DeriveBytes = new Rfc2898DeriveBytes(password, Salt))
		using (RijndaelManaged rijndaelManaged = new RijndaelManaged())
		{
			// KeySize is in bits, so the default 256 gives 32 key bytes; the IV is the random one
			// the provider generated.
			rijndaelManaged.Key = rfc2898DeriveBytes.GetBytes(rijndaelManaged.KeySize / 8);
			using (ICryptoTransform cryptoTransform = rijndaelManaged.CreateEncryptor(rijndaelManaged.Key, rijndaelManaged.IV))
			using (MemoryStream memoryStream = new MemoryStream())
			{
				// A 16-byte IV gives a 20-byte header: a 4-byte length in machine byte order, then
				// the IV.
				memoryStream.Write(BitConverter.GetBytes(rijndaelManaged.IV.Length), 0, 4);
				memoryStream.Write(rijndaelManaged.IV, 0, rijndaelManaged.IV.Length);
				CryptoStream cryptoStream = new CryptoStream(memoryStream, cryptoTransform, CryptoStreamMode.Write);
				byte[] bytes = Encoding.Default.GetBytes(plainText);
				cryptoStream.Write(bytes, 0, bytes.Length);
				// FlushFinalBlock pads and writes the last block; without it the buffer read next
				// would lack the final bytes.
				cryptoStream.FlushFinalBlock();
				text = Convert.ToBase64String(memoryStream.ToArray());
			}
		}
		return text;
	}

	public static string Decrypt(string cipherText, string password)
	{
		if (string.IsNullOrEmpty(cipherText))
		{
			throw new ArgumentNullException(StringTable.Get(25662));
		}
		if (string.IsNullOrEmpty(password))
		{
			throw new ArgumentNullException(StringTable.Get(26003));
		}
		string result = null;
		using (Rfc2898DeriveBytes rfc2898DeriveBytes = new Rfc2898DeriveBytes(password, Salt))
		using (MemoryStream memoryStream = new MemoryStream(Convert.FromBase64String(cipherText)))
		using (RijndaelManaged rijndaelManaged = new RijndaelManaged())
		{
			rijndaelManaged.Key = rfc2898DeriveBytes.GetBytes(rijndaelManaged.KeySize / 8);
			// Reading the header moves the stream past it, so the CryptoStream below starts at the
			// first ciphertext byte.
			rijndaelManaged.IV = ReadIv(memoryStream);
			using (ICryptoTransform cryptoTransform = rijndaelManaged.CreateDecryptor(rijndaelManaged.Key, rijndaelManaged.IV))
			{
				result = new StreamReader(new CryptoStream(memoryStream, cryptoTransform, CryptoStreamMode.Read), Encoding.Default).ReadToEnd();
			}
		}
		return result;
	}

	/// <summary>
	/// Reads the 4-byte length prefix, then that many IV bytes, and throws if either read comes
	/// back short.
	/// </summary>
	private static byte[] ReadIv(Stream stream)
	{
		byte[] lengthBytes = new byte[4];
		if (stream.Read(lengthBytes, 0, lengthBytes.Length) != lengthBytes.Length)
		{
			throw new SystemException(StringTable.Get(27347));
		}
		byte[] iv = new byte[BitConverter.ToInt32(lengthBytes, 0)];
		if (stream.Read(iv, 0, iv.Length) != iv.Length)
		{
			throw new SystemException(StringTable.Get(27296));
		}
		return iv;
	}
}
