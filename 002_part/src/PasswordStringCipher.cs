/*
 * Encrypts and decrypts strings with Rijndael, deriving both key and IV from the password through
 * PasswordDeriveBytes, with the ASCII digits of the password length as salt. Since the key and IV
 * depend only on the password, equal inputs give equal output, and the Base64 result holds
 * ciphertext alone with no IV prefix. Text is encoded as UTF-16 (Encoding.Unicode). Encrypt
 * returns null on empty input; Decrypt returns null on empty input, on a CryptographicException or
 * on zero decrypted bytes.
 */
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;

//Encrypt/Decrypt data with simple password and password.Length as salt
static class PasswordStringCipher
{
    //Encrypt with simple password and password.Length as salt
    public static string Encrypt(string value, string password)
    {
        if (string.IsNullOrEmpty(value) || string.IsNullOrEmpty(password))
        {
            return null;
        }

        using (var rm = new RijndaelManaged())
        {
            var bytes = Encoding.Unicode.GetBytes(value);
            // E.g. a 6-character password gives the one-byte salt "6", a 12-character one gives
            // "12".
            var a = Encoding.ASCII.GetBytes(password.Length.ToString());
            using (var rfc2898DeriveBytes = new PasswordDeriveBytes(password, a))
            {
                // The first 32 derived bytes form the 256-bit key and the next 16 the IV for the
                // 128-bit block; Decrypt must request them in the same order.
                using (var encryptor = rm.CreateEncryptor(rfc2898DeriveBytes.GetBytes(32), rfc2898DeriveBytes.GetBytes(16)))
                {
                    using (var ms = new MemoryStream())
                    {
                        using (var cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
                        {
                            cs.Write(bytes, 0, bytes.Length);
                            cs.FlushFinalBlock();
                        }

                        // E.g. "abc" is 6 UTF-16 bytes, padded to one 16-byte block, 24 Base64
                        // characters.
                        return Convert.ToBase64String(ms.ToArray());
                    }
                }
            }
        }
    }

    //Decrypt with simple password and password.Length as salt
    public static string Decrypt(string value, string password)
    {
        string result = null;
        try
        {
            if (string.IsNullOrEmpty(value) || string.IsNullOrEmpty(password))
            {
                return result;
            }

            using (var rijndaelManaged = new RijndaelManaged())
            {
                // Malformed Base64 throws FormatException, which the catch below does not handle.
                var buffer = Convert.FromBase64String(value);
                var a = Encoding.ASCII.GetBytes(password.Length.ToString());
                using (var rfc2898DeriveBytes = new PasswordDeriveBytes(password, a))
                {
                    using (var rm = rijndaelManaged.CreateDecryptor(rfc2898DeriveBytes.GetBytes(32), rfc2898DeriveBytes.GetBytes(16)))
                    {
                        using (var ms = new MemoryStream(buffer))
                        {
                            var s = new CryptoStream(ms, rm, CryptoStreamMode.Read);
                            // Padding only adds bytes, so the plaintext fits in a buffer the size
                            // of the ciphertext.
                            var buffer2 = new byte[buffer.Length];
                            // Read may return less than asked for, so it is called until the
                            // stream ends.
                            int count = 0, read;
                            while ((read = s.Read(buffer2, count, buffer2.Length - count)) > 0)
                            {
                                count += read;
                            }
                            // Zero bytes read leaves result null.
                            if (count > 0)
                            {
                                result = Encoding.Unicode.GetString(buffer2, 0, count);
                            }
                        }
                    }
                }
            }
        }
        catch (CryptographicException)
        {
        }

        // Null here means either empty input or a wrong password or corrupt data caught as
        // CryptographicException.
        return result;
    }
}
