using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Threading;
using Microsoft.Win32;

namespace App
{
	internal static class ThemeManager
	{
		private static readonly string[] ThemeSuffixes;

		private static string currentTheme;

		public static event EventHandler ThemeChanged;

		public static string CurrentTheme
		{
			get
			{
				return currentTheme;
			}
			private set
			{
				currentTheme = value;
			}
		}

		public static bool IsDefaultTheme => string.Equals(CurrentTheme, StringTable.cak(24071), StringComparison.OrdinalIgnoreCase);

		public static bool IsActive => 2 == AppConfig.Instance.ThemeMode;

		public static void ReapplyMode()
		{
			ApplyMode(AppConfig.Instance.ThemeMode);
		}

		public static void SetMode(int mode)
		{
			AppConfig.Instance.ThemeMode = mode;
			AppConfig.Instance.Save();
			ApplyMode(mode);
		}

		public static void ApplyStoredTheme()
		{
			ApplyTheme(ReadSystemThemeSetting() ? StringTable.cak(16545) : StringTable.cak(24424));
		}

		public static void ApplyMode(int mode)
		{
			// Modes 2 and -1 both follow the registry setting; 1 picks one fixed theme and every
			// other value picks the other.
			if (2 == mode || -1 == mode)
			{
				ApplyStoredTheme();
				return;
			}
			ApplyTheme((1 == mode) ? StringTable.cak(16476) : StringTable.cak(16453));
		}

		public static void ApplyTheme(string theme)
		{
			theme = NormalizeTheme(theme);
			Collection<ResourceDictionary> mergedDictionaries = Application.Current.Resources.MergedDictionaries;
			// ToList snapshots the matches first, because removing from MergedDictionaries while
			// enumerating it directly would throw InvalidOperationException.
			foreach (ResourceDictionary current in Enumerable.ToList(Enumerable.Where(mergedDictionaries, IsThemeDictionary)))
			{
				mergedDictionaries.Remove(current);
			}
			// Old theme dictionaries are removed before the new one is added, so only one stays
			// merged.
			mergedDictionaries.Add(new ResourceDictionary
			{
				Source = new Uri(StringTable.cak(16845) + theme + StringTable.cak(16775), UriKind.Relative)
			});
			// CurrentTheme is set before the event is raised, so handlers read the new theme.
			CurrentTheme = theme;
			ThemeChanged?.Invoke(null, EventArgs.Empty);
		}

		private static string NormalizeTheme(string theme)
		{
			// Any other input, null included, maps to the text for 20157, so ApplyTheme builds
			// URIs from only these two names.
			if (!string.Equals(theme, StringTable.cak(16687), StringComparison.OrdinalIgnoreCase))
			{
				return StringTable.cak(20157);
			}
			return StringTable.cak(16687);
		}

		private static bool ReadSystemThemeSetting()
		{
			try
			{
				using (RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(StringTable.cak(20070)))
				{
					object value = ((registryKey != null) ? registryKey.GetValue(StringTable.cak(20432)) : null);
					if (value is int num)
					{
						// Inverted: a stored 0 returns true; a missing key, a non-integer value or
						// a read error returns false.
						return num == 0;
					}
				}
			}
			catch
			{
			}
			return false;
		}

		private static bool IsThemeDictionary(ResourceDictionary dictionary)
		{
			Uri source = dictionary.Source;
			string path;
			if (source == null)
			{
				path = null;
			}
			else
			{
				string originalString = source.OriginalString;
				// Backslashes become slashes before suffix matching; a dictionary without a Source
				// never counts as a theme.
				path = originalString?.Replace('\\', '/');
			}
			if (path != null)
			{
				return Enumerable.Any(ThemeSuffixes, suffix => path.EndsWith(suffix, StringComparison.OrdinalIgnoreCase));
			}
			return false;
		}

		static ThemeManager()
		{
			ThemeSuffixes = new string[2]
			{
				StringTable.cak(14068),
				StringTable.cak(13962)
			};
			currentTheme = StringTable.cak(13981);
		}
	}

	internal sealed class ErrorReporter : CrashReporter
	{
		private static readonly Lazy<ErrorReporter> LazyInstance = new Lazy<ErrorReporter>(() => new ErrorReporter());

		private int registered;

		private int reporting;

		public static ErrorReporter Instance => LazyInstance.Value;

		public override void Register()
		{
			// The exchange lets only the first call attach handlers, even across threads.
			if (1 == Interlocked.Exchange(ref registered, 1))
			{
				return;
			}
			AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
			if (Application.Current != null)
			{
				Application.Current.DispatcherUnhandledException += new DispatcherUnhandledExceptionEventHandler(OnDispatcherUnhandledException);
			}
			TaskScheduler.UnobservedTaskException += new EventHandler<UnobservedTaskExceptionEventArgs>(OnUnobservedTaskException);
		}

		protected override void WriteReport(string report)
		{
			// A report raised while one is already being shown is only relayed and copied, never
			// opening a second window.
			if (1 == Interlocked.Exchange(ref reporting, 1))
			{
				RelayMessage(report);
				CopyToClipboard(report);
				return;
			}
			try
			{
				RelayMessage(report);
				ShowReport(report);
			}
			finally
			{
				// Reset in finally so a failed window does not stop later reports from showing
				// one.
				Interlocked.Exchange(ref reporting, 0);
			}
		}

		private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
		{
			Report(e.Exception);
			// Marking it handled keeps the application running after a UI-thread exception.
			e.Handled = true;
		}

		private void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			// ExceptionObject need not be an Exception; its text, or a fixed message when null, is
			// wrapped instead.
			Exception exception = e.ExceptionObject as Exception;
			if (exception == null)
			{
				object exceptionObject = e.ExceptionObject;
				string text = exceptionObject?.ToString();
				if (text == null)
				{
					text = StringTable.cak(24455);
				}
				exception = new Exception(text);
			}
			Report(exception);
		}

		private void OnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
		{
			Report(e.Exception);
			e.SetObserved();
		}

		private void ShowReport(string report)
		{
			Application current = Application.Current;
			Dispatcher dispatcher = current?.Dispatcher;
			if (dispatcher != null && !dispatcher.CheckAccess())
			{
				// Windows must be created on the dispatcher thread; Invoke blocks until the dialog
				// closes.
				dispatcher.Invoke(() => ShowReportWindow(report));
			}
			else
			{
				ShowReportWindow(report);
			}
		}

		private void ShowReportWindow(string report)
		{
			try
			{
				StatusWindow statusWindow = new StatusWindow(report);
				Window window = Application.Current?.MainWindow;
				if (window != null && window.IsVisible)
				{
					statusWindow.Owner = window;
				}
				else
				{
					statusWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
				}
				if (statusWindow.ShowDialog() == true)
				{
					SendReport(statusWindow.ComposedText);
				}
			}
			catch
			{
				// Any failure creating or showing the window falls back to the clipboard plus a
				// plain message box.
				ShowFallbackMessage(report);
			}
		}

		private static void SendReport(string report)
		{
			try
			{
				HttpPoster.Post(report);
			}
			catch (Exception ex)
			{
				MessageBoxHelper.ShowMessage(tntdrive_ui_wpf.Strings.GetFormattedText(StringTable.cak(24430), ex.Message), AppInfo.ProductId, MessageBoxButton.OK, MessageBoxImage.Exclamation);
			}
		}

		private static void ShowFallbackMessage(string report)
		{
			CopyToClipboard(report);
			MessageBox.Show(tntdrive_ui_wpf.Strings.GetText(StringTable.cak(23781)) + tntdrive_ui_wpf.Strings.GetText(StringTable.cak(23699)) + tntdrive_ui_wpf.Strings.GetFormattedText(StringTable.cak(23627), StringTable.cak(23581)), tntdrive_ui_wpf.Strings.GetText(StringTable.cak(23588)), MessageBoxButton.OK, MessageBoxImage.Exclamation);
		}

		private static void RelayMessage(string report)
		{
			try
			{
				EventRelay.ReportError(report);
			}
			catch
			{
			}
		}

		private static void CopyToClipboard(string text)
		{
			try
			{
				Clipboard.SetText(text);
			}
			catch
			{
			}
		}
	}

	internal sealed partial class ShellWindow : DialogWindowBase
	{
		private readonly TransferViewModel viewModel;

		private bool forceClosing;

		protected override bool CloseOnEscape => true;

		internal TransferViewModel ViewModel => viewModel;

		internal ShellWindow(TransferViewModel viewModel)
		{
			InitializeComponent();
			this.viewModel = viewModel;
			base.DataContext = viewModel;
			AttachHandlers();
			WindowSnapper.Attach(this, true, true);
		}

		internal void ForceClose()
		{
			forceClosing = true;
			Close();
		}

		private void AttachHandlers()
		{
			base.Closing += OnClosing;
		}

		private void OnClosing(object sender, CancelEventArgs e)
		{
			// A normal close only hides the window; ForceClose sets the flag for a real close.
			if (!forceClosing)
			{
				e.Cancel = true;
				Hide();
			}
		}

	}

	internal static class MessageBoxHelper
	{
		public static MessageBoxResult ShowMessage(string content, string title, MessageBoxButton buttons, MessageBoxImage icon)
		{
			Application current = Application.Current;
			return ShowMessage((current != null) ? current.MainWindow : null, content, title, buttons, icon);
		}

		public static MessageBoxResult ShowMessage(Window owner, string content, string title, MessageBoxButton buttons, MessageBoxImage icon)
		{
			MessageDialog dialog = new MessageDialog(content, title, buttons, icon);
			if (owner != null && owner.IsVisible)
			{
				dialog.Owner = owner;
			}
			else
			{
				dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
			}
			dialog.ShowDialog();
			return dialog.Result;
		}
	}
}
