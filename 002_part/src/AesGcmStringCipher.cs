/*
 * Encrypts and decrypts strings with a password by deriving a 256-bit key from the password and a
 * random salt, then running AES-GCM built by hand from single-block AES-ECB calls. EncryptString
 * and DecryptString both derive the key, compute the hash subkey H and the pre-counter block J0,
 * and share the same CTR keystream and GHASH helpers. The salt is also the additional
 * authenticated data. The output packs salt, IV, ciphertext and tag into one Base64 string, which
 * DecryptString splits back at fixed 16-byte offsets, checking the tag before producing any
 * plaintext.
 */
using System;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using System.Linq;
    
    /// <summary>
    /// AES-GCM 加密工具类。
    /// </summary>
    internal static class AesGcmStringCipher
    {
        /// <summary>
        /// 使用 AES-GCM 加密文本。
        /// </summary>
        /// <param name="plaintext">要加密的明文。</param>
        /// <param name="password">加密密码。</param>
        /// <returns>Base64 编码的加密结果。</returns>
        public static string EncryptString(string plaintext, string password)
        {
            // Null or empty text or password gives an empty string rather than an exception.
            if (string.IsNullOrEmpty(plaintext) || string.IsNullOrEmpty(password))
            {
                return string.Empty;
            }

            // 1. 生成随机盐和 IV
            byte[] salt = GenerateRandomBytes(16);
            // This IV is 16 bytes, not 12, so GetJ0 derives the pre-counter block through GHASH
            // instead of appending a counter.
            byte[] iv = GenerateRandomBytes(16);

            // 2. 派生密钥
            byte[] key = DeriveKeyRfc2898(password, salt);

            // 3. 加密
            byte[] ciphertext;
            byte[] tag;
            // The salt is passed as additional authenticated data, so changing the stored salt
            // also makes tag verification fail.
            AesGcmEncrypt(key, iv, salt, Encoding.UTF8.GetBytes(plaintext), out ciphertext, out tag);

            // 4. 拼接并返回Base64
            using (MemoryStream output = new MemoryStream())
            {
                // The layout is salt(16) | IV(16) | ciphertext(n) | tag(16). For example, a 5-byte
                // UTF-8 plaintext gives 53 bytes and a 72-character Base64 string. DecryptString
                // depends on this exact order.
                output.Write(salt, 0, salt.Length);
                output.Write(iv, 0, iv.Length);
                output.Write(ciphertext, 0, ciphertext.Length);
                output.Write(tag, 0, tag.Length);
                return Convert.ToBase64String(output.ToArray());
            }
        }

        /// <summary>
        /// 使用 AES-GCM 解密文本。
        /// </summary>
        /// <param name="ciphertext">Base64 编码的加密文本。</param>
        /// <param name="password">解密密码。</param>
        /// <returns>解密后的明文，失败时返回 null。</returns>
        public static string DecryptString(string ciphertext, string password)
        {
            // Empty input returns an empty string, while malformed input below returns null.
            if (string.IsNullOrEmpty(ciphertext) || string.IsNullOrEmpty(password))
            {
                return string.Empty;
            }

            byte[] encryptedData;
            try
            {
                encryptedData = Convert.FromBase64String(ciphertext);
            }
            catch (FormatException)
            {
                return null;
            }

            // 48 bytes is the shortest accepted blob, holding an empty ciphertext between the IV
            // and the tag.
            if (encryptedData.Length < 16 + 16 + 16) // 盐 + IV + 标签
            {
                return null;
            }

            // 拆分部分
            byte[] salt = Slice(encryptedData, 0, 16);
            byte[] iv = Slice(encryptedData, 16, 16);
            // The ciphertext length is the total minus three 16-byte fields. For example, 53 bytes
            // yields 5 ciphertext bytes starting at offset 32.
            byte[] data = Slice(encryptedData, 32, encryptedData.Length - 16 - 16 - 16);
            byte[] tag = Slice(encryptedData, encryptedData.Length - 16, 16);

            // 派生密钥
            byte[] key = DeriveKeyRfc2898(password, salt);

            // 解密
            byte[] plaintext;
            // False means the recomputed tag differed, from a wrong password or altered bytes, and
            // both cases map to null.
            if (AesGcmDecrypt(key, iv, salt, data, tag, out plaintext))
            {
                return Encoding.UTF8.GetString(plaintext);
            }

            return null;
        }

        #region 密钥派生
        /// <summary>
        /// Uses PBKDF2 through Rfc2898DeriveBytes with 10000 iterations and that constructor's
        /// default HMAC-SHA1, taking 32 bytes for AES-256. The same password and salt always
        /// reproduce the same key, which is how decryption recovers it.
        /// </summary>
        private static byte[] DeriveKeyRfc2898(string password, byte[] salt)
        {
            byte[] passwordBytes = PasswordToBytes(password);
            using (Rfc2898DeriveBytes deriveBytes = new Rfc2898DeriveBytes(passwordBytes, salt, 10000))
            {
                return deriveBytes.GetBytes(32); // 256位密钥
            }
        }

        /// <summary>
        /// Maps each char to one byte by its code value. Convert.ToByte throws OverflowException
        /// for characters above U+00FF, and that exception propagates out of both public methods.
        /// </summary>
        private static byte[] PasswordToBytes(string password)
        {
            byte[] passwordBytes = new byte[password.Length];
            for (int i = 0; i < password.Length; i++)
            {
                passwordBytes[i] = Convert.ToByte(password[i]);
            }

            return passwordBytes;
        }
        #endregion

        #region AES-GCM 实现
        private static void AesGcmEncrypt(byte[] key, byte[] iv, byte[] aad, byte[] plaintext, out byte[] ciphertext, out byte[] tag)
        {
            // H is the AES encryption of the all-zero block, the hash subkey that GHASH multiplies
            // by.
            byte[] H = AesEncryptBlock(key, new byte[16]);
            byte[] J0 = GetJ0(H, iv);

            // Data encryption starts at J0 incremented once, because J0 itself is reserved for
            // masking the tag.
            ciphertext = GcmCtrXor(key, IncrementedCopy(J0), plaintext);

            byte[] ghashResult = GcmGhash(H, aad, ciphertext);
            // The tag is E(K, J0) XOR GHASH(H, salt, ciphertext), kept at the full 16 bytes.
            tag = XorBlocks(AesEncryptBlock(key, J0), ghashResult);
        }

        private static bool AesGcmDecrypt(byte[] key, byte[] iv, byte[] aad, byte[] ciphertext, byte[] authTag, out byte[] plaintext)
        {
            byte[] H = AesEncryptBlock(key, new byte[16]);
            byte[] J0 = GetJ0(H, iv);

            // The tag is recomputed over the received ciphertext and compared before CTR runs, so
            // data that fails authentication never yields plaintext.
            byte[] s = GcmGhash(H, aad, ciphertext);
            byte[] tag = XorBlocks(AesEncryptBlock(key, J0), s);

            if (!ByteArrayEquals(authTag, tag))
            {
                plaintext = null;
                return false;
            }

            // CTR is its own inverse, so the keystream routine that encrypted the data also
            // decrypts it.
            plaintext = GcmCtrXor(key, IncrementedCopy(J0), ciphertext);
            return true;
        }

        private static byte[] GetJ0(byte[] h, byte[] iv)
        {
            // A 96-bit IV becomes IV followed by 00 00 00 01. Any other length, including the
            // 16-byte IV here, is hashed with a length block whose high half is zero and whose low
            // half is the IV bit length (128).
            if (iv.Length == 12)
            {
                byte[] J0 = new byte[16];
                Buffer.BlockCopy(iv, 0, J0, 0, iv.Length);
                J0[15] = 0x01;
                return J0;
            }
            else
            {
                return Ghash(h, iv, null, 0, (ulong)iv.Length * 8);
            }
        }

        private static byte[] GcmGhash(byte[] h, byte[] aad, byte[] ciphertext)
        {
            return Ghash(h, aad, ciphertext, (ulong)aad.Length * 8, (ulong)ciphertext.Length * 8);
        }

        /// <summary>
        /// Feeds aad and then ciphertext in zero-padded 16-byte blocks, XORing each into X and
        /// multiplying by H. It then folds in a block holding both bit lengths as big-endian 64-bit
        /// values and multiplies once more. A null ciphertext skips its blocks, but lenCiphertext
        /// is still written.
        /// </summary>
        private static byte[] Ghash(byte[] h, byte[] aad, byte[] ciphertext, ulong lenAad, ulong lenCiphertext)
        {
            byte[] X = new byte[16];
            XorGhashWithData(X, h, aad);
            if (ciphertext != null)
            {
                XorGhashWithData(X, h, ciphertext);
            }

            byte[] lenBlock = new byte[16];
            StoreIntToBytes(lenBlock, 0, lenAad);
            StoreIntToBytes(lenBlock, 8, lenCiphertext);
            Xor(X, lenBlock);

            return GfMult(X, h);
        }

        private static void XorGhashWithData(byte[] X, byte[] h, byte[] data)
        {
            for (int i = 0; i < data.Length; i += 16)
            {
                byte[] block = new byte[16];
                // A trailing partial block is zero-padded, so 5 bytes of data form one block with
                // 11 zero bytes.
                Buffer.BlockCopy(data, i, block, 0, Math.Min(16, data.Length - i));

                Xor(X, block);
                Buffer.BlockCopy(GfMult(X, h), 0, X, 0, X.Length); // 伽罗瓦域乘
            }
        }

        /// <summary>
        /// Encrypts exactly one 16-byte block with AES-256 in ECB mode without padding, creating a
        /// new Aes instance on each call.
        /// </summary>
        private static byte[] AesEncryptBlock(byte[] key, byte[] block)
        {
            using (var aes = Aes.Create())
            {
                aes.KeySize = 256;
                aes.Key = key;
                aes.Padding = PaddingMode.None;
                aes.Mode = CipherMode.ECB;
                aes.BlockSize = 128;
                using (var encryptor = aes.CreateEncryptor())
                {
                    return encryptor.TransformFinalBlock(block, 0, block.Length);
                }
            }
        }

        /// <summary>
        /// Multiplies in GCM's bit-reflected GF(2^128), where bit 0 is the high bit of byte 0. For
        /// each set bit of x, v is added into z. Then v shifts right one bit, and if a bit falls
        /// off, it is reduced by XORing 0xE1 into byte 0.
        /// </summary>
        private static byte[] GfMult(byte[] x, byte[] y)
        {
            byte[] z = new byte[16];
            byte[] v = Slice(y, 0, y.Length);

            for (int i = 0; i < 128; i++)
            {
                if (GetBit(x, i))
                {
                    Xor(z, v);
                }

                bool lsb = (v[15] & 1) != 0;
                ShiftRight(v);
                if (lsb)
                {
                    v[0] ^= 0xe1;
                }
            }

            return z;
        }

        private static bool GetBit(byte[] data, int i)
        {
            return (data[i / 8] & (1 << (7 - i % 8))) != 0;
        }

        private static void ShiftRight(byte[] data)
        {
            int carry = 0;
            for (int i = 0; i < data.Length; i++)
            {
                int nextCarry = data[i] & 1;
                // The carry moves each byte's low bit into the next byte's high bit, so all 16
                // bytes shift as one 128-bit value toward byte 15.
                data[i] = (byte)((data[i] >> 1) | (carry << 7));
                carry = nextCarry;
            }
        }

        private static byte[] GcmCtrXor(byte[] key, byte[] initialCounter, byte[] plaintext)
        {
            byte[] output = new byte[plaintext.Length];
            byte[] counter = Slice(initialCounter, 0, initialCounter.Length);

            // Each step encrypts the current counter to get a keystream block. A final partial
            // block uses only the bytes it needs, so the output length equals the input length.
            for (int i = 0; i < plaintext.Length; i += 16)
            {
                byte[] keystreamBlock = AesEncryptBlock(key, counter);

                int blockLength = Math.Min(16, plaintext.Length - i);
                for (int j = 0; j < blockLength; j++)
                {
                    output[i + j] = (byte)(plaintext[i + j] ^ keystreamBlock[j]);
                }

                IncrementCounter(counter);
            }

            return output;
        }

        private static byte[] IncrementedCopy(byte[] counter)
        {
            byte[] result = Slice(counter, 0, counter.Length);
            IncrementCounter(result);
            return result;
        }

        /// <summary>
        /// Increments only the last four bytes as a big-endian 32-bit value. For example, ...00 00
        /// 00 FF becomes ...00 00 01 00, and FF FF FF FF wraps to 00 00 00 00 without touching byte
        /// 11.
        /// </summary>
        private static void IncrementCounter(byte[] counter)
        {
            for (int i = counter.Length - 1; i >= 12; i--)
            {
                counter[i]++;
                if (counter[i] != 0)
                {
                    break;
                }
            }
        }
        #endregion

        #region Byte Arrays 操作方法
        private static byte[] Slice(byte[] arr, int start, int length)
        {
            byte[] result = new byte[length];
            Buffer.BlockCopy(arr, start, result, 0, length);
            return result;
        }

        private static byte[] GenerateRandomBytes(int length)
        {
            byte[] result = new byte[length];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(result);
            }
            return result;
        }

        private static bool ByteArrayEquals(byte[] a, byte[] b)
        {
            if (a == null || b == null)
            {
                return false;
            }

            // 使用等长的XOR比较，防止时序攻击
            int result = a.Length ^ b.Length;
            // A length difference already makes result nonzero. The loop covers the longer array,
            // padding the shorter with zeros, so every byte is visited wherever the first
            // difference lies.
            for (int i = 0; i < Math.Max(a.Length, b.Length); i++)
            {
                byte valA = i < a.Length ? a[i] : (byte)0;
                byte valB = i < b.Length ? b[i] : (byte)0;
                result |= (valA ^ valB);
            }

            return result == 0;
        }

        private static byte[] XorBlocks(byte[] block1, byte[] block2)
        {
            byte[] result = Slice(block1, 0, block1.Length);
            Xor(result, block2);
            return result;
        }

        /// <summary>
        /// XORs in place over dest's length, so source must be at least as long.
        /// </summary>
        private static void Xor(byte[] dest, byte[] source)
        {
            for (int i = 0; i < dest.Length; i++)
            {
                dest[i] ^= source[i];
            }
        }

        /// <summary>
        /// Writes value as 8 big-endian bytes. For example, a 40-bit length stores 0x28 at offset+7
        /// and zeros before it.
        /// </summary>
        private static void StoreIntToBytes(byte[] arr, int offset, ulong value)
        {
            for (int i = 7; i >= 0; i--)
            {
                arr[offset + i] = (byte)(value & 0xff);
                value >>= 8;
            }
        }
        #endregion
    }
