using System;
using System.Text;

/// <summary>
/// Decrypts the settings file with the given key through one of the tool's ciphers, chosen by
/// mode. A text that the cipher cannot decrypt, such as a plain file, comes back unchanged.
/// </summary>
internal static class CipherDispatch
{
    public static string TryDecrypt(string text, string key, int mode)
    {
        Func<string, string, string> decrypt = mode switch
        {
            0 => StringCipher.Decrypt,
            1 => AesGcmStringCipher.DecryptString,
            2 => RijndaelStringCipher.Decrypt,
            3 => DesStringCipher.Decrypt,
            4 => PasswordStringCipher.Decrypt,
            _ => throw new ArgumentOutOfRangeException(nameof(mode), mode, null)
        };
        try
        {
            return decrypt(text, key) ?? text;
        }
        catch (Exception)
        {
            return text;
        }
    }
}

/// <summary>
/// Encoded settings values are stored as Base64 of their UTF-8 text.
/// </summary>
internal static class ValueCodec
{
    public static string Encode(string value)
    {
        return Convert.ToBase64String(Encoding.UTF8.GetBytes(value));
    }

    public static string Decode(string value)
    {
        return Encoding.UTF8.GetString(Convert.FromBase64String(value));
    }
}
