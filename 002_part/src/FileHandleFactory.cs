using System;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.ServiceProcess;
using System.Runtime.ExceptionServices;
using System.Net.NetworkInformation;
using System.IO;
using Microsoft.Win32.SafeHandles;
using System.Security.Principal;
using System.Runtime.InteropServices;
using System.Web;
using System.Security.Cryptography;

static class FileHandleFactory
{
    /// <summary>
    /// Looked up once, on first use of the class.
    /// </summary>
    internal static readonly string DefaultTitle = ResourceLookup.LookupString(17325);
    internal static readonly string DefaultCaption = ResourceLookup.LookupString(17280);

    /// <summary>
    /// On failure the returned handle has IsInvalid set rather than an exception being thrown;
    /// SetLastError keeps the cause for Marshal.GetLastWin32Error.
    /// </summary>
    [DllImport("Kernel32.dll", EntryPoint = "CreateFileW", CharSet = CharSet.Unicode, SetLastError = true)]
    internal static extern SafeFileHandle CreateFileW(string fileName, uint desiredAccess, FileShare shareMode, IntPtr lpSecurityAttributes, FileMode creationDisposition, FileAttributes flagsAndAttributes, IntPtr hTemplateFile);
}
