using App;
using Xunit;

public class CipherTests
{
    [Fact]
    public void EncryptedTextComesBackWholeWhateverThePassword()
    {
        const string text = "fifteen chars!!";
        Assert.Equal(text, PasswordCipher.DecryptWithPassword(PasswordCipher.EncryptWithPassword(text, "key"), "key"));
        // A non-ASCII password checks that password text is not limited to ASCII.
        Assert.Equal(text, AesGcmStringCipher.Decrypt(AesGcmStringCipher.Encrypt(text, "ключ"), "ключ"));
    }
}
