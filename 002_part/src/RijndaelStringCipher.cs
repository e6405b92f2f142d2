/*
 * Uses the same scheme and byte layout as the DES cipher: a PBKDF2 key from the password and a
 * resource salt, a provider-chosen IV written as a 4-byte length plus the IV before the
 * ciphertext, Base64 output, and Encoding.Default for text. It differs in using RijndaelManaged
 * (256-bit key, 16-byte IV), in having its own salt, and in throwing ArgumentNullException on null
 * or empty text or key. Decrypt reads the prefixed IV through its own ReadIv before decrypting.
 */
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;

//Encrypt/Decrypt data with simple password and fixed salt
static class RijndaelStringCipher
    {
    /// <summary>
    /// Salt fixed at type initialization; changing it breaks decryption of earlier output.
    /// </summary>
    static readonly byte[] salt = Encoding.ASCII.GetBytes(ResourceLookup.LookupString(19444));

    public static string Encrypt(string text, string key)
    {
        if (string.IsNullOrEmpty(text))
        {
            // Thrown for an empty string as well as for null.
            throw new ArgumentNullException(ResourceLookup.LookupString(18724));
        }

        if (string.IsNullOrEmpty(key))
        {
            throw new ArgumentNullException(ResourceLookup.LookupString(18706));
        }

        string result = null;
        using (var r = new Rfc2898DeriveBytes(key, salt))
        {
            using (var rm = new RijndaelManaged())
            {
                // RijndaelManaged defaults to a 256-bit key, so 32 PBKDF2 bytes are taken.
                rm.Key = r.GetBytes(rm.KeySize / 8);

                using (var encryptor = rm.CreateEncryptor(rm.Key, rm.IV))
                {
                    using (var ms = new MemoryStream())
                    {
                        // The IV is 16 bytes, so the layout is 4 length bytes, 16 IV bytes, then
                        // ciphertext.
                        ms.Write(BitConverter.GetBytes(rm.IV.Length), 0, 4);
                        ms.Write(rm.IV, 0, rm.IV.Length);
                        using (var cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
                        {
                            var bytes = Encoding.Default.GetBytes(text);
                            cs.Write(bytes, 0, bytes.Length);
                            // Flushes the padded last block before ms is read.
                            cs.FlushFinalBlock();
                        }

                        result = Convert.ToBase64String(ms.ToArray());
                    }
                }
            }
        }

        return result;
    }

    public static string Decrypt(string text, string key)
    {
        if (string.IsNullOrEmpty(text))
        {
            throw new ArgumentNullException(ResourceLookup.LookupString(18794));
        }

        if (string.IsNullOrEmpty(key))
        {
            throw new ArgumentNullException(ResourceLookup.LookupString(18766));
        }

        string result = null;
        using (var r = new Rfc2898DeriveBytes(key, salt))
        {
            // Malformed Base64 throws FormatException here.
            using (var ms = new MemoryStream(Convert.FromBase64String(text)))
            {
                using (var rm = new RijndaelManaged())
                {
                    // A fresh deriver with the same password and salt yields the same 32 bytes as
                    // Encrypt.
                    rm.Key = r.GetBytes(rm.KeySize / 8);
                    // Reading the IV advances ms so decryption starts at the first ciphertext
                    // byte.
                    rm.IV = ReadIv(ms); //Init encryptor/decryptor by using ms, not bytes

                    using (var decryptor = rm.CreateDecryptor(rm.Key, rm.IV))
                    {
                        // A wrong key usually throws CryptographicException when the padding of
                        // the last block is checked.
                        result = new StreamReader(new CryptoStream(ms, decryptor, CryptoStreamMode.Read), Encoding.Default).ReadToEnd();
                    }
                }
            }
        }

        return result;
    }

    static byte[] ReadIv(Stream stream)
    {
        var lengthBytes = new byte[4];
        if (stream.Read(lengthBytes, 0, lengthBytes.Length) != lengthBytes.Length)
        {
            throw new SystemException(ResourceLookup.LookupString(19010));
        }

        // The length is read from the data itself, so a stored 16 allocates a 16-byte IV.
        var iv = new byte[BitConverter.ToInt32(lengthBytes, 0)];
        if (stream.Read(iv, 0, iv.Length) != iv.Length)
        {
            throw new SystemException(ResourceLookup.LookupString(19351));
        }

        return iv;
    }
}
