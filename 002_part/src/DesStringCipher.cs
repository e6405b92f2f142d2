/*
 * Encrypts and decrypts strings with DES under a key derived by PBKDF2 (Rfc2898DeriveBytes) from
 * the caller's password and a salt loaded once from a resource string. Encrypt lets the provider
 * supply an IV and returns Base64 of a 4-byte IV length, the IV and the ciphertext. Decrypt
 * decodes that Base64, has ReadIv consume the length-prefixed IV, rebuilds the same key and
 * decrypts the rest. Both directions convert text with Encoding.Default, so both ends must share
 * that code page.
 */
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;

//Encrypt/Decrypt data with simple password and fixed salt
static class DesStringCipher
    {
    /// <summary>
    /// Computed once when the type is first used; changing the looked-up value changes every
    /// derived key, so text encrypted before the change can no longer be decrypted.
    /// </summary>
    static readonly byte[] salt = Encoding.ASCII.GetBytes(ResourceLookup.LookupString(18737));

    public static string Encrypt(string text, string key)
    {
        // Null or empty text or key returns an empty string instead of throwing.
        if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(key))
        {
            return string.Empty;
        }

        string result = null;
        using (var r = new Rfc2898DeriveBytes(key, salt))
        {
            using (var rm = new DESCryptoServiceProvider())
            {
                // DES KeySize is 64 bits, so the first 8 PBKDF2 bytes become the key; Decrypt
                // repeats this with a fresh deriver to get the same bytes.
                rm.Key = r.GetBytes(rm.KeySize / 8);

                using (var encryptor = rm.CreateEncryptor(rm.Key, rm.IV))
                {
                    using (var ms = new MemoryStream())
                    {
                        // The DES IV is 8 bytes, so the layout is 4 length bytes, 8 IV bytes, then
                        // ciphertext; e.g. 5 text bytes pad to one 8-byte block, giving 20 bytes
                        // or 28 Base64 characters.
                        ms.Write(BitConverter.GetBytes(rm.IV.Length), 0, 4);
                        ms.Write(rm.IV, 0, rm.IV.Length);

                        using (var cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
                        {
                            var bytes = Encoding.Default.GetBytes(text);
                            cs.Write(bytes, 0, bytes.Length);
                            // Writes the final padded block; without it the last block would be
                            // missing from ms.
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
        if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(key))
        {
            return string.Empty;
        }

        string result = null;
        using (var r = new Rfc2898DeriveBytes(key, salt))
        {
            using (var ms = new MemoryStream(Convert.FromBase64String(text)))
            {
                using (var rm = new DESCryptoServiceProvider())
                {
                    rm.Key = r.GetBytes(rm.KeySize / 8);
                    // ReadIv moves ms past the prefix and IV, so the CryptoStream that follows
                    // reads only ciphertext.
                    rm.IV = ReadIv(ms); //Note: init encryptor/decryptor by using ms, not bytes

                    using (var decryptor = rm.CreateDecryptor(rm.Key, rm.IV))
                    {
                        using (var reader = new StreamReader(new CryptoStream(ms, decryptor, CryptoStreamMode.Read), Encoding.Default))
                        {
                            // A wrong key usually fails the padding check on the last block and
                            // throws CryptographicException.
                            result = reader.ReadToEnd();
                        }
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
            throw new SystemException(ResourceLookup.LookupString(18836));
        }

        // The length comes from the data itself; a negative value makes this allocation throw.
        var iv = new byte[BitConverter.ToInt32(lengthBytes, 0)];
        if (stream.Read(iv, 0, iv.Length) != iv.Length)
        {
            throw new SystemException(ResourceLookup.LookupString(18896));
        }

        return iv;
    }
}
