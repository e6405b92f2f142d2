/*
 * Encrypts a string with DES under a key derived from a password and a fixed salt, and reverses
 * it, using the same Base64 layout as AesCipher: a 4-byte IV length, the IV, then the ciphertext.
 * Unlike AesCipher, a null or empty argument returns string.Empty instead of throwing.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace App;

internal static class DesCipher
{
	/// <summary>
	/// Encrypt and Decrypt both derive their key from these bytes, so the salt must stay the same
	/// for stored values to decrypt.
	/// </summary>
	private static readonly byte[] Salt = Encoding.ASCII.GetBytes(StringTable.Get(25701));

	public static string Encrypt(string plainText, string password)
	{
		// A null or empty text or password skips encryption and yields string.Empty, so callers
		// get no exception for missing input.
		if (plainText != null && plainText.Length > 0 && password != null && password.Length > 0)
		{
			string text = null;
			using (Rfc2898DeriveBytes rfc2898DeriveBytes = new Rfc2898DeriveBytes(password, Salt))
			using (DESCryptoServiceProvider dESCryptoServiceProvider = new DESCryptoServiceProvider())
			{
				// DES KeySize is 64 bits, so 8 key bytes are derived; the IV is the provider's
				// random 8 bytes.
				dESCryptoServiceProvider.Key = rfc2898DeriveBytes.GetBytes(dESCryptoServiceProvider.KeySize / 8);
				using (ICryptoTransform cryptoTransform = dESCryptoServiceProvider.CreateEncryptor(dESCryptoServiceProvider.Key, dESCryptoServiceProvider.IV))
				using (MemoryStream memoryStream = new MemoryStream())
				{
					// An 8-byte IV gives a 12-byte header, and ReadIv reads it back in the same
					// byte order.
					memoryStream.Write(BitConverter.GetBytes(dESCryptoServiceProvider.IV.Length), 0, 4);
					memoryStream.Write(dESCryptoServiceProvider.IV, 0, dESCryptoServiceProvider.IV.Length);
					CryptoStream cryptoStream = new CryptoStream(memoryStream, cryptoTransform, CryptoStreamMode.Write);
					byte[] b = Encoding.Default.GetBytes(plainText);
					cryptoStream.Write(b, 0, b.Length);
					// FlushFinalBlock pads and writes the last block before the buffer is copied
					// into the Base64 result.
					cryptoStream.FlushFinalBlock();
					text = Convert.ToBase64String(memoryStream.ToArray());
				}
			}
			return text;
		}
		return string.Empty;
	}

	public static string Decrypt(string cipherText, string password)
	{
		if (cipherText != null && cipherText.Length > 0 && password != null && password.Length > 0)
		{
			string text = null;
			using (Rfc2898DeriveBytes rfc2898DeriveBytes = new Rfc2898DeriveBytes(password, Salt))
			using (MemoryStream memoryStream = new MemoryStream(Convert.FromBase64String(cipherText)))
			using (DESCryptoServiceProvider dESCryptoServiceProvider = new DESCryptoServiceProvider())
			{
				dESCryptoServiceProvider.Key = rfc2898DeriveBytes.GetBytes(dESCryptoServiceProvider.KeySize / 8);
				// ReadIv moves the stream past the header, so decryption starts at the first
				// ciphertext byte.
				dESCryptoServiceProvider.IV = ReadIv(memoryStream);
				using (ICryptoTransform cryptoTransform = dESCryptoServiceProvider.CreateDecryptor(dESCryptoServiceProvider.Key, dESCryptoServiceProvider.IV))
				{
					text = new StreamReader(new CryptoStream(memoryStream, cryptoTransform, CryptoStreamMode.Read), Encoding.Default).ReadToEnd();
				}
			}
			return text;
		}
		return string.Empty;
	}

	/// <summary>
	/// Reads the 4-byte length prefix, then that many IV bytes; a short read at either step throws.
	/// </summary>
	private static byte[] ReadIv(Stream stream)
	{
		byte[] lengthBytes = new byte[4];
		if (stream.Read(lengthBytes, 0, lengthBytes.Length) != lengthBytes.Length)
		{
			throw new SystemException(StringTable.Get(25743));
		}
		byte[] iv = new byte[BitConverter.ToInt32(lengthBytes, 0)];
		if (stream.Read(iv, 0, iv.Length) != iv.Length)
		{
			throw new SystemException(StringTable.Get(25666));
		}
		return iv;
	}
}
