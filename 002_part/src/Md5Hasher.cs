using System;
using System.Security.Cryptography;

internal sealed class Md5Hasher : IDisposable
{
    private readonly MD5 md5 = MD5.Create();

    public byte[] ComputeHash(byte[] data)
    {
        return md5.ComputeHash(data);
    }

    public void Dispose()
    {
        md5.Dispose();
    }
}
