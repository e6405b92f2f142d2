/*
 * Turns a string and a password into a self-describing Base64 blob and back again. Encrypt draws a
 * random salt and IV and derives separate AES and HMAC keys from one PBKDF2 output. It encrypts
 * the UTF-8 bytes, serialises the parameters and ciphertext into a header-led payload, and appends
 * an HMAC-SHA256 tag over that payload. Decrypt parses and bounds-checks the payload, re-derives
 * the keys with the stored iteration count, and verifies the tag before attempting any decryption.
 * Format, tag or padding failures yield null, while null or empty arguments yield an empty string
 * in both directions.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Provides authenticated string encryption and decryption for persisted secrets.
/// Text is encrypted with AES-256 in CBC mode and authenticated with HMAC-SHA256; both keys are derived from the password with PBKDF2 (SHA-256).
/// The stored payload carries the iteration count, salt, IV, ciphertext and a proof tag bound to all of them.
/// </summary>
internal static class StringCipher
{
    /// <summary>
    /// These ASCII bytes are written first by BuildPayload and compared first by TryParsePayload,
    /// so both sides depend on the same looked-up string and its exact length.
    /// </summary>
    private static readonly byte[] HeaderMagic = Encoding.ASCII.GetBytes(ResourceLookup.LookupString(18878));

    /// <summary>
    /// Encrypts the provided plaintext using the specified password and returns a Base64-encoded string containing all parameters required for decryption.
    /// </summary>
    /// <param name="plainText">The plain text to be encrypted.</param>
    /// <param name="password">The password used to derive the encryption and authentication keys.</param>
    /// <returns>
    /// A Base64-encoded string containing the encrypted data and all parameters required for decryption.
    /// Returns an empty string if either parameter is null or empty.
    /// </returns>
    public static string Encrypt(string plainText, string password)
    {
        // An empty plaintext produces an empty result rather than a blob, which matches Decrypt's
        // own empty-string branch, so the round trip still holds.
        if (string.IsNullOrEmpty(plainText) || string.IsNullOrEmpty(password))
        {
            return string.Empty;
        }
        byte[] salt = RandomBytes(16);
        byte[] encryptionKey;
        byte[] macKey;
        // The iteration count is stored in the payload and read back by Decrypt, so changing this
        // constant only affects new blobs, but it must stay between 1 and 1000000 or
        // TryParsePayload will reject the output.
        DeriveKeys(password, salt, 10000, out encryptionKey, out macKey);
        byte[] iv = RandomBytes(16);
        byte[] cipherText = EncryptBytes(Encoding.UTF8.GetBytes(plainText), encryptionKey, iv);
        // A tag length of 32 is the HMAC-SHA256 output size; it is declared in the header and
        // TryParsePayload accepts no other value.
        byte[] payload = BuildPayload(10000, salt, iv, cipherText, 32);
        byte[] tag;
        using (HMACSHA256 hmac = new HMACSHA256(macKey))
        {
            // The tag covers the magic, version bytes, iteration count, lengths, salt, IV and
            // ciphertext, so altering any of them makes verification fail.
            tag = hmac.ComputeHash(payload);
        }
        using (MemoryStream output = new MemoryStream())
        {
            output.Write(payload, 0, payload.Length);
            output.Write(tag, 0, tag.Length);
            return Convert.ToBase64String(output.ToArray());
        }
    }

    /// <summary>
    /// Decrypts a Base64-encoded string that was previously produced by <see cref="Encrypt(string, string)"/>.
    /// </summary>
    /// <param name="cipherText">The Base64-encoded encrypted string to be decrypted.</param>
    /// <param name="password">The password used to encrypt the original data.</param>
    /// <returns>
    /// The decrypted string; an empty string if either parameter is null or empty;
    /// <c>null</c> if the input is invalid or decryption fails due to a wrong password or corrupted data.
    /// </returns>
    public static string Decrypt(string cipherText, string password)
    {
        if (string.IsNullOrEmpty(cipherText) || string.IsNullOrEmpty(password))
        {
            return string.Empty;
        }
        byte[] data;
        try
        {
            data = Convert.FromBase64String(cipherText);
        }
        catch (FormatException)
        {
            // Malformed Base64 gives null, which keeps it distinct from the empty-string result
            // for missing arguments.
            return null;
        }
        int iterations;
        byte[] salt;
        byte[] iv;
        byte[] encrypted;
        byte[] tag;
        int payloadLength;
        if (!TryParsePayload(data, out iterations, out salt, out iv, out encrypted, out tag, out payloadLength))
        {
            return null;
        }
        byte[] encryptionKey;
        byte[] macKey;
        // Keys are re-derived with the count read from the blob, which is capped at 1000000 by the
        // parser.
        DeriveKeys(password, salt, iterations, out encryptionKey, out macKey);
        using (HMACSHA256 hmac = new HMACSHA256(macKey))
        {
            // The hash covers exactly bytes 0 to payloadLength, which are the bytes BuildPayload
            // produced. Because the tag is checked first, altered data never reaches the padding
            // check in DecryptBytes.
            byte[] expectedTag = hmac.ComputeHash(data, 0, payloadLength);
            if (!FixedTimeEquals(tag, expectedTag))
            {
                return null;
            }
        }
        try
        {
            // A CryptographicException here, such as from bad padding after a correct tag, is
            // turned into null by the catch below.
            return Encoding.UTF8.GetString(DecryptBytes(encrypted, encryptionKey, iv));
        }
        catch (CryptographicException)
        {
            return null;
        }
    }

    /// <summary>
    /// The layout is the magic, two version bytes equal to 1, and five little-endian Int32 values
    /// (iterations, salt, IV, ciphertext and tag lengths), followed by the raw salt, IV and
    /// ciphertext. For magic length M and a 16-byte plaintext, the payload is M+2+20+16+16+32 =
    /// M+86 bytes, and M+118 bytes once the tag is appended.
    /// </summary>
    private static byte[] BuildPayload(int iterations, byte[] salt, byte[] iv, byte[] cipherText, int tagLength)
    {
        using (MemoryStream memoryStream = new MemoryStream())
        {
            using (BinaryWriter binaryWriter = new BinaryWriter(memoryStream))
            {
                binaryWriter.Write(HeaderMagic);
                binaryWriter.Write((byte)1);
                binaryWriter.Write((byte)1);
                binaryWriter.Write(iterations);
                binaryWriter.Write(salt.Length);
                binaryWriter.Write(iv.Length);
                binaryWriter.Write(cipherText.Length);
                binaryWriter.Write(tagLength);
                binaryWriter.Write(salt);
                binaryWriter.Write(iv);
                binaryWriter.Write(cipherText);
                binaryWriter.Flush();
                return memoryStream.ToArray();
            }
        }
    }

    /// <summary>
    /// Fields are read in BuildPayload's order and any deviation is rejected; only the iteration
    /// count and ciphertext length may vary. The out values are set up front because every early
    /// return must assign them.
    /// </summary>
    private static bool TryParsePayload(byte[] data, out int iterations, out byte[] salt, out byte[] iv, out byte[] cipherText, out byte[] tag, out int payloadLength)
    {
        iterations = 0;
        salt = null;
        iv = null;
        cipherText = null;
        tag = null;
        payloadLength = 0;
        try
        {
            using (MemoryStream memoryStream = new MemoryStream(data))
            using (BinaryReader binaryReader = new BinaryReader(memoryStream))
            {
                // ReadBytes returns fewer bytes on truncated input rather than throwing, and
                // FixedTimeEquals then reports a mismatch through its length check.
                if (!FixedTimeEquals(binaryReader.ReadBytes(HeaderMagic.Length), HeaderMagic))
                {
                    return false;
                }
                if (binaryReader.ReadByte() != 1)
                {
                    return false;
                }
                if (binaryReader.ReadByte() != 1)
                {
                    return false;
                }
                iterations = binaryReader.ReadInt32();
                if (iterations <= 0)
                {
                    return false;
                }
                if (iterations > 1000000)
                {
                    return false;
                }
                int saltLength = binaryReader.ReadInt32();
                if (saltLength != 16)
                {
                    return false;
                }
                int ivLength = binaryReader.ReadInt32();
                if (ivLength != 16)
                {
                    return false;
                }
                int cipherTextLength = binaryReader.ReadInt32();
                if (cipherTextLength <= 0)
                {
                    return false;
                }
                int tagLength = binaryReader.ReadInt32();
                if (tagLength != 32)
                {
                    return false;
                }
                salt = binaryReader.ReadBytes(saltLength);
                if (salt.Length != saltLength)
                {
                    return false;
                }
                iv = binaryReader.ReadBytes(ivLength);
                if (iv.Length != ivLength)
                {
                    return false;
                }
                cipherText = binaryReader.ReadBytes(cipherTextLength);
                if (cipherText.Length != cipherTextLength)
                {
                    return false;
                }
                // The stream position after the ciphertext marks the end of the authenticated
                // region, so Decrypt hashes the same span that Encrypt hashed.
                payloadLength = checked((int)memoryStream.Position);
                tag = binaryReader.ReadBytes(tagLength);
                if (tag.Length != tagLength)
                {
                    return false;
                }
                // Bytes left over after the tag cause rejection, so each accepted blob has exactly
                // one valid layout.
                return memoryStream.Position == memoryStream.Length;
            }
        }
        catch (EndOfStreamException)
        {
            return false;
        }
        catch (IOException)
        {
            return false;
        }
        catch (OverflowException)
        {
            return false;
        }
    }

    /// <summary>
    /// A single 64-byte PBKDF2-SHA256 output is split, with the first 32 bytes used as the AES-256
    /// key and the last 32 as the HMAC key. Changing the split or the output length would make
    /// existing blobs undecryptable.
    /// </summary>
    private static void DeriveKeys(string password, byte[] salt, int iterations, out byte[] encryptionKey, out byte[] macKey)
    {
        using (Rfc2898DeriveBytes rfc2898DeriveBytes = new Rfc2898DeriveBytes(Encoding.UTF8.GetBytes(password), salt, iterations, HashAlgorithmName.SHA256))
        {
            byte[] keyMaterial = rfc2898DeriveBytes.GetBytes(64);
            encryptionKey = new byte[32];
            macKey = new byte[32];
            Buffer.BlockCopy(keyMaterial, 0, encryptionKey, 0, encryptionKey.Length);
            Buffer.BlockCopy(keyMaterial, encryptionKey.Length, macKey, 0, macKey.Length);
        }
    }

    private static byte[] EncryptBytes(byte[] plainBytes, byte[] key, byte[] iv)
    {
        using (Aes aes = Aes.Create())
        {
            // KeySize is set before Key is assigned, and the 32-byte key matches the 256-bit size.
            aes.KeySize = 256;
            aes.BlockSize = 128;
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            aes.Key = key;
            aes.IV = iv;
            using (ICryptoTransform cryptoTransform = aes.CreateEncryptor())
            using (MemoryStream memoryStream = new MemoryStream())
            using (CryptoStream cryptoStream = new CryptoStream(memoryStream, cryptoTransform, CryptoStreamMode.Write))
            {
                cryptoStream.Write(plainBytes, 0, plainBytes.Length);
                // FlushFinalBlock emits the PKCS7-padded last block, which always adds 1 to 16
                // bytes. For example, a 5-byte input yields 16 bytes and a 16-byte input yields
                // 32.
                cryptoStream.FlushFinalBlock();
                return memoryStream.ToArray();
            }
        }
    }

    private static byte[] DecryptBytes(byte[] cipherBytes, byte[] key, byte[] iv)
    {
        using (Aes aes = Aes.Create())
        {
            aes.KeySize = 256;
            aes.BlockSize = 128;
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            aes.Key = key;
            aes.IV = iv;
            using (ICryptoTransform cryptoTransform = aes.CreateDecryptor())
            using (MemoryStream stream = new MemoryStream(cipherBytes))
            using (CryptoStream cryptoStream = new CryptoStream(stream, cryptoTransform, CryptoStreamMode.Read))
            using (MemoryStream memoryStream = new MemoryStream())
            {
                // Padding is checked when the final block is read, so a bad key or bad ciphertext
                // throws CryptographicException here.
                cryptoStream.CopyTo(memoryStream);
                return memoryStream.ToArray();
            }
        }
    }

    private static byte[] RandomBytes(int length)
    {
        byte[] array = new byte[length];
        // A fresh cryptographic generator supplies the salt and the IV on each call, so two
        // encryptions of the same text and password differ.
        using (RandomNumberGenerator randomNumberGenerator = RandomNumberGenerator.Create())
        {
            randomNumberGenerator.GetBytes(array);
        }
        return array;
    }

    /// <summary>
    /// Loops over the longer length and folds the XOR of the two lengths into diff, so run time
    /// depends only on the lengths and not on where the bytes differ. For example, {1,2} against
    /// {1,2,0} gives a length XOR of 2^3=1, so the result is false even though the zero-filled
    /// bytes match.
    /// </summary>
    private static bool FixedTimeEquals(byte[] left, byte[] right)
    {
        if (left == null || right == null)
        {
            return false;
        }
        int diff = left.Length ^ right.Length;
        int length = Math.Max(left.Length, right.Length);
        for (int i = 0; i < length; i = checked(i + 1))
        {
            byte leftByte = ((i < left.Length) ? left[i] : ((byte)0));
            byte rightByte = ((i < right.Length) ? right[i] : ((byte)0));
            diff |= leftByte ^ rightByte;
        }
        return diff == 0;
    }
}
