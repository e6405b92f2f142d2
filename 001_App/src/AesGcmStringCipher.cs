/*
 * Encrypts a string under a passphrase with AES-GCM built from single-block AES, and reverses it.
 * Encrypt derives a 32-byte key from the passphrase and a random salt, encrypts in counter mode,
 * authenticates with GHASH using the salt as additional data, and packs salt, nonce, ciphertext
 * and tag into one Base64 string. Decrypt splits that layout, recomputes and compares the tag, and
 * only then decrypts. The helpers share no state and work only on the arrays passed in.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace App
{
	internal static class AesGcmStringCipher
	{
		/// <summary>
		/// The layout is salt(16), nonce(16), ciphertext, tag(16), and the ciphertext is as long as
		/// the UTF-8 text, so 5 bytes of text give 53 bytes, or 72 Base64 characters.
		/// </summary>
		public static string Encrypt(string plainText, string key)
		{
			if (string.IsNullOrEmpty(plainText) || string.IsNullOrEmpty(key))
			{
				return string.Empty;
			}

			// A fresh salt and nonce on each call make two encryptions of the same text differ.
			byte[] salt = RandomBytes(16);
			byte[] nonce = RandomBytes(16);
			GcmEncrypt(DeriveKeyRfc2898(key, salt), nonce, salt, Encoding.UTF8.GetBytes(plainText), out byte[] cipher, out byte[] tag);

			using (var ms = new MemoryStream())
			{
				ms.Write(salt, 0, salt.Length);
				ms.Write(nonce, 0, nonce.Length);
				ms.Write(cipher, 0, cipher.Length);
				ms.Write(tag, 0, tag.Length);

				return Convert.ToBase64String(ms.ToArray());
			}
		}

		/// <summary>
		/// Returns empty for empty input, and null for bad Base64, input under 48 bytes, or a tag
		/// mismatch such as a wrong key gives.
		/// </summary>
		public static string Decrypt(string cipherText, string key)
		{
			if (string.IsNullOrEmpty(cipherText) || string.IsNullOrEmpty(key))
			{
				return string.Empty;
			}

			byte[] input;
			try
			{
				input = Convert.FromBase64String(cipherText);
			}
			catch (FormatException)
			{
				return null;
			}

			if (input.Length < 48)
			{
				return null;
			}

			byte[] salt = SubArray(input, 0, 16);
			byte[] nonce = SubArray(input, 16, 16);
			// For a 53-byte input this leaves 5 ciphertext bytes at offset 32; exactly 48 bytes
			// decrypts to an empty string.
			int cipherLength = input.Length - 16 - 16 - 16;
			byte[] cipher = SubArray(input, 32, cipherLength);
			byte[] tag = SubArray(input, input.Length - 16, 16);

			if (!TryGcmDecrypt(DeriveKeyRfc2898(key, salt), nonce, salt, cipher, tag, out byte[] plain))
			{
				return null;
			}

			return Encoding.UTF8.GetString(plain);
		}

		/// <summary>
		/// PBKDF2 with 10000 iterations, whose 32-byte result makes AesEcb run AES-256.
		/// </summary>
		private static byte[] DeriveKeyRfc2898(string passphrase, byte[] salt)
		{
			using (var pdb = new Rfc2898DeriveBytes(PasswordToBytes(passphrase), salt, 10000))
			{
				return pdb.GetBytes(32);
			}
		}

		private static byte[] PasswordToBytes(string passphrase)
		{
			// A character up to U+00FF gives its one byte, as before; a password with any
			// character above that is taken as UTF-8.
			if (passphrase.Any(c => c > 255))
			{
				return Encoding.UTF8.GetBytes(passphrase);
			}
			// "é" alone gives the single byte 0xE9, but "é€" is taken whole as UTF-8 and gives
			// five bytes.
			var bytes = new byte[passphrase.Length];
			for (int i = 0; i < passphrase.Length; i++)
			{
				bytes[i] = Convert.ToByte(passphrase[i]);
			}
			return bytes;
		}

		/// <summary>
		/// Data starts at counter Y0 plus one, because AES of Y0 itself masks the GHASH value into
		/// the tag.
		/// </summary>
		private static void GcmEncrypt(byte[] key, byte[] nonce, byte[] aad, byte[] plain, out byte[] cipher, out byte[] tag)
		{
			byte[] h = AesEcb(key, new byte[16]);
			byte[] y0 = ComputeInitialCounter(h, nonce);
			cipher = IncrementCounter(key, NextCounter(y0), plain);
			byte[] s = ComputeTag(h, aad, cipher);
			tag = AesXor(AesEcb(key, y0), s);
		}

		/// <summary>
		/// The tag is checked before any decryption, so on failure no plaintext is made and plain
		/// is null.
		/// </summary>
		private static bool TryGcmDecrypt(byte[] key, byte[] nonce, byte[] aad, byte[] cipher, byte[] tag, out byte[] plain)
		{
			byte[] h = AesEcb(key, new byte[16]);
			byte[] y0 = ComputeInitialCounter(h, nonce);
			byte[] expectedTag = ComputeTag(h, aad, cipher);
			var computedTag = AesXor(AesEcb(key, y0), expectedTag);

			if (!ConstantTimeEquals(tag, computedTag))
			{
				plain = null;
				return false;
			}

			plain = IncrementCounter(key, NextCounter(y0), cipher);
			return true;
		}

		/// <summary>
		/// A 12-byte nonce becomes nonce then 00 00 00 01; the 16-byte nonce used here is instead
		/// hashed with a final length block of 128 bits.
		/// </summary>
		private static byte[] ComputeInitialCounter(byte[] h, byte[] nonce)
		{
			if (nonce.Length == 12)
			{
				var j = new byte[16];
				Buffer.BlockCopy(nonce, 0, j, 0, nonce.Length);
				j[15] = 1;
				return j;
			}

			return Ghash(h, nonce, null, 0UL, (ulong)nonce.Length * 8UL);
		}

		private static byte[] ComputeTag(byte[] h, byte[] aad, byte[] cipher)
		{
			return Ghash(h, aad, cipher, (ulong)aad.Length * 8UL, (ulong)cipher.Length * 8UL);
		}

		/// <summary>
		/// Hashes x then y, each zero-padded to whole blocks, then a block holding both bit lengths
		/// as big-endian 64-bit words.
		/// </summary>
		private static byte[] Ghash(byte[] h, byte[] x, byte[] y, ulong xBits, ulong yBits)
		{
			var block = new byte[16];
			GhashBlocks(block, h, x);
			if (y != null)
			{
				GhashBlocks(block, h, y);
			}

			var lengths = new byte[16];
			WriteStateWord(lengths, 0, xBits);
			WriteStateWord(lengths, 8, yBits);
			Xor128(block, lengths);
			return GHashMultiply(block, h);
		}

		private static void GhashBlocks(byte[] state, byte[] h, byte[] data)
		{
			for (int offset = 0; offset < data.Length; offset += 16)
			{
				var chunk = new byte[16];
				int count = Math.Min(16, data.Length - offset);
				Buffer.BlockCopy(data, offset, chunk, 0, count);
				Xor128(state, chunk);
				Buffer.BlockCopy(GHashMultiply(state, h), 0, state, 0, state.Length);
			}
		}

		private static byte[] AesEcb(byte[] aesKey, byte[] input)
		{
			using (var aes = Aes.Create())
			{
				aes.KeySize = 256;
				aes.Key = aesKey;
				aes.Mode = CipherMode.ECB;
				aes.Padding = PaddingMode.None;
				aes.BlockSize = 128;
				using (var encryptor = aes.CreateEncryptor())
				{
					return encryptor.TransformFinalBlock(input, 0, input.Length);
				}
			}
		}

		/// <summary>
		/// The same transform encrypts and decrypts: each chunk is XORed with AES of the counter,
		/// and a short last chunk uses only its own length of key stream.
		/// </summary>
		private static byte[] IncrementCounter(byte[] key, byte[] y0, byte[] src)
		{
			var counter = SubArray(y0, 0, y0.Length);
			var dst = new byte[src.Length];
			int offset = 0;

			for (; offset < src.Length; offset += 16)
			{
				var encryptedCounter = AesEcb(key, counter);

				for (int i = 0; i < Math.Min(16, src.Length - offset); i++)
				{
					dst[offset + i] = (byte)(src[offset + i] ^ encryptedCounter[i]);
				}

				IncrementCounterBlock(counter);
			}

			return dst;
		}

		/// <summary>
		/// GF(2^128) multiplication in GCM bit order: X is read from its top bit down, and a bit
		/// shifted off the end of V is folded back with 0xE1.
		/// </summary>
		private static byte[] GHashMultiply(byte[] X, byte[] Y)
		{
			var result = new byte[16];
			var v = SubArray(Y, 0, Y.Length);

			for (int i = 0; i < 128; i++)
			{
				if (TestBit(X, i))
				{
					Xor128(result, v);
				}

				bool lowBit = (v[15] & 1) != 0;
				Shr1(v);
				if (lowBit)
				{
					v[0] ^= 0xE1;
				}
			}

			return result;
		}

		private static bool TestBit(byte[] x, int bit)
		{
			// Bit 9, for example, tests 0x40 in byte 1.
			return (x[bit / 8] & 0x80 >> (bit % 8)) != 0;
		}

		private static void Shr1(byte[] x)
		{
			int carry = 0;
			for (int i = 0; i < x.Length; i++)
			{
				int lowBit = x[i] & 1;
				x[i] = (byte)((x[i] >> 1) | (carry << 7));
				carry = lowBit;
			}
		}

		private static byte[] NextCounter(byte[] block)
		{
			byte[] copy = SubArray(block, 0, block.Length);
			IncrementCounterBlock(copy);
			return copy;
		}

		/// <summary>
		/// Adds one to the last four bytes as a big-endian number: ...00 FF becomes ...01 00, and
		/// FF FF FF FF wraps to zero, leaving bytes 0 to 11 unchanged.
		/// </summary>
		private static void IncrementCounterBlock(byte[] block)
		{
			for (int i = 15; i >= 12; i--)
			{
				block[i]++;
				if (block[i] != 0)
				{
					break;
				}
			}
		}

		private static byte[] AesXor(byte[] a, byte[] b)
		{
			byte[] result = SubArray(a, 0, a.Length);
			Xor128(result, b);
			return result;
		}

		private static void Xor128(byte[] dst, byte[] src)
		{
			for (int i = 0; i < dst.Length; i++)
			{
				dst[i] ^= src[i];
			}
		}

		private static void WriteStateWord(byte[] dst, int offset, ulong value)
		{
			for (int i = 7; i >= 0; i--)
			{
				dst[offset + i] = (byte)value;
				value >>= 8;
			}
		}

		private static byte[] SubArray(byte[] src, int offset, int length)
		{
			var dst = new byte[length];
			Buffer.BlockCopy(src, offset, dst, 0, length);
			return dst;
		}

		private static byte[] RandomBytes(int count)
		{
			var bytes = new byte[count];
			using (var rng = RandomNumberGenerator.Create())
			{
				rng.GetBytes(bytes);
			}
			return bytes;
		}

		/// <summary>
		/// Visits every byte up to the longer length without an early exit.
		/// </summary>
		private static bool ConstantTimeEquals(byte[] a, byte[] b)
		{
			if (a == null || b == null)
			{
				return false;
			}

			int maxLen = Math.Max(a.Length, b.Length);
			// Starting from the length difference makes arrays of unequal length compare unequal
			// even when the extra bytes are zero.
			int diff = a.Length ^ b.Length;

			for (int i = 0; i < maxLen; i++)
			{
				byte p = (i < a.Length) ? a[i] : (byte)0;
				byte q = (i < b.Length) ? b[i] : (byte)0;
				diff |= p ^ q;
			}

			return diff == 0;
		}
	}
}
