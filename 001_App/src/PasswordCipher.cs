using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace App;

internal static class PasswordCipher
{
	/// <summary>
	/// Encrypts UTF-16 text with AES, deriving a 32-byte key and a 16-byte IV from the password, so
	/// only the Base64 ciphertext is returned and no IV is stored. A null or empty argument returns
	/// null.
	/// </summary>
	public static string EncryptWithPassword(string plainText, string password)
	{
		if (string.IsNullOrEmpty(plainText) || string.IsNullOrEmpty(password))
		{
			return null;
		}
		using (RijndaelManaged rijndaelManaged = new RijndaelManaged())
		{
			byte[] data = Encoding.Unicode.GetBytes(plainText);
			// The salt is the password's length as ASCII digits; a 12-character password gives the
			// bytes of "12".
			byte[] salt = Encoding.ASCII.GetBytes(password.Length.ToString());
			using (PasswordDeriveBytes passwordDeriveBytes = new PasswordDeriveBytes(password, salt))
			using (ICryptoTransform cryptoTransform = rijndaelManaged.CreateEncryptor(passwordDeriveBytes.GetBytes(32), passwordDeriveBytes.GetBytes(16)))
			using (MemoryStream memoryStream = new MemoryStream())
			{
				CryptoStream cryptoStream = new CryptoStream(memoryStream, cryptoTransform, CryptoStreamMode.Write);
				cryptoStream.Write(data, 0, data.Length);
				cryptoStream.FlushFinalBlock();
				return Convert.ToBase64String(memoryStream.ToArray());
			}
		}
	}

	/// <summary>
	/// Returns null for empty input, for a CryptographicException, or when nothing decrypts; a
	/// FormatException from malformed Base64 is not caught.
	/// </summary>
	public static string DecryptWithPassword(string cipherText, string password)
	{
		string result = null;
		try
		{
			if (string.IsNullOrEmpty(cipherText) || string.IsNullOrEmpty(password))
			{
				return result;
			}
			using (RijndaelManaged rijndaelManaged = new RijndaelManaged())
			{
				byte[] data = Convert.FromBase64String(cipherText);
				byte[] salt = Encoding.ASCII.GetBytes(password.Length.ToString());
				using (PasswordDeriveBytes passwordDeriveBytes = new PasswordDeriveBytes(password, salt))
				using (ICryptoTransform cryptoTransform = rijndaelManaged.CreateDecryptor(passwordDeriveBytes.GetBytes(32), passwordDeriveBytes.GetBytes(16)))
				using (MemoryStream memoryStream = new MemoryStream(data))
				{
					CryptoStream cryptoStream = new CryptoStream(memoryStream, cryptoTransform, CryptoStreamMode.Read);
					// The plaintext is never longer than the ciphertext, so data.Length bytes are
					// enough.
					byte[] buffer = new byte[data.Length];
					// Read may return less than asked for, so it is called until the stream ends.
					int count = 0, read;
					while ((read = cryptoStream.Read(buffer, count, buffer.Length - count)) > 0)
					{
						count += read;
					}
					if (count > 0)
					{
						result = Encoding.Unicode.GetString(buffer, 0, count);
					}
				}
			}
		}
		catch (CryptographicException)
		{
		}
		return result;
	}
}
