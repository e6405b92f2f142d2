using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace App
{
    internal static class Constants
    {
        public static readonly string UserInterfaceSingleInstanceName = @"Local\" + AppInfo.ProductId + ".UserInterface";

        public static readonly string UserInterfaceRestoreMessageName = AppInfo.ProductId + ".Restore";

        public static readonly string ServiceName = AppInfo.ProductId;
    }

    internal static class User32
    {
        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int RegisterWindowsMessage(string name);
    }

    internal static class NativeMethods
    {
        [DllImport("user32.dll")]
        public static extern bool ShowWindow(IntPtr hWnd, int command);

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);
    }

    internal static class RuntimeMode
    {
        /// <summary>
        /// A service runs with no interactive desktop.
        /// </summary>
        public static bool IsService()
        {
            return !Environment.UserInteractive;
        }
    }

    internal static class FileHelper
    {
        public static bool FileExists(string path)
        {
            return File.Exists(path);
        }
    }

    /// <summary>
    /// The values offered for the one header whose list no other table gives; it offers none.
    /// </summary>
    internal static class OptionLists
    {
        public static readonly string[] Values = new string[0];
    }

    /// <summary>
    /// The names of the protocol codes that DisplayLabels has no text for, indexed by code. They
    /// are the names that the command-line tool gives the same kinds; another code shows as its
    /// number.
    /// </summary>
    internal static class ProfileKindNames
    {
        public static readonly string[] Names = Enumerable.Range(0, 45).Select(code => code switch
        {
            0 => "direct",
            3 => "pattern",
            7 => "flow",
            8 => "list",
            33 => "stream",
            _ => code.ToString(CultureInfo.InvariantCulture)
        }).ToArray();
    }

    internal static class UrlHelper
    {
        /// <summary>
        /// Puts the culture's name where the address has the placeholder {0}.
        /// </summary>
        public static string Localize(string url, string cultureName)
        {
            return url.Replace("{0}", cultureName);
        }
    }

    internal static class WindowTheme
    {
        private const int UseImmersiveDarkMode = 20;

        [DllImport("dwmapi.dll")]
        private static extern int DwmSetWindowAttribute(IntPtr hwnd, int attribute, ref int value, int size);

        /// <summary>
        /// Gives the window's frame the dark look when the theme is not the default one.
        /// </summary>
        public static void Apply(Window window, bool isDefaultTheme)
        {
            IntPtr handle = new WindowInteropHelper(window).Handle;
            if (IntPtr.Zero == handle)
                return;
            int dark = isDefaultTheme ? 0 : 1;
            DwmSetWindowAttribute(handle, UseImmersiveDarkMode, ref dark, sizeof(int));
        }
    }

    /// <summary>
    /// Restores a window's last position, size and state, kept per window (or per key) in the
    /// program's data folder, and keeps them again when it closes, unless it was never shown. The
    /// flags choose which of the three are restored.
    /// </summary>
    internal static class WindowPlacement
    {
        public static void Load(Window window, object key, bool position, bool size, bool state)
        {
            string path = Path.Combine(AppConfig.Instance.StorageDirectory, (key ?? window.GetType().Name) + ".placement");
            if (File.Exists(path))
            {
                double[] values = File.ReadAllText(path).Split(' ').Select(value => double.Parse(value, CultureInfo.InvariantCulture)).ToArray();
                if (position)
                {
                    window.WindowStartupLocation = WindowStartupLocation.Manual;
                    window.Left = values[0];
                    window.Top = values[1];
                }
                if (size)
                {
                    window.Width = values[2];
                    window.Height = values[3];
                }
                if (state)
                    window.WindowState = (WindowState)values[4];
            }
            window.Closing += delegate
            {
                Rect bounds = window.RestoreBounds;
                if (bounds.IsEmpty)
                    return;
                Directory.CreateDirectory(AppConfig.Instance.StorageDirectory);
                File.WriteAllText(path, string.Join(" ", new[] { bounds.Left, bounds.Top, bounds.Width, bounds.Height, (double)window.WindowState }.Select(value => value.ToString(CultureInfo.InvariantCulture))));
            };
        }
    }

    /// <summary>
    /// The method whose generic arguments a type signature may name.
    /// </summary>
    internal sealed class GenericContext
    {
        public MethodBase Method;
    }
}
