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

		private static EventHandler themeChanged;

		private static string currentTheme;

		public static event EventHandler ThemeChanged
		{
			add
			{
				EventHandler val = default(EventHandler);
				EventHandler val2 = themeChanged;
				EventHandler val3;
				while (true)
				{
					val3 = val2;
					val = (EventHandler)Delegate.Combine(val3, value);
					val2 = Interlocked.CompareExchange(ref themeChanged, val, val3);
					if (val2 == val3)
					{
						break;
					}
				}
			}
			remove
			{
				EventHandler val = default(EventHandler);
				EventHandler val2 = themeChanged;
				EventHandler val3;
				while (true)
				{
					val3 = val2;
					val = (EventHandler)Delegate.Remove(val3, value);
					val2 = Interlocked.CompareExchange(ref themeChanged, val, val3);
					if (val2 == val3)
					{
						break;
					}
				}
			}
		}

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

		public static bool IsActive => 2 == AppConfig.Instance.MaxConcurrency;

		public static void ReapplyMode()
		{
			ApplyMode(AppConfig.Instance.MaxConcurrency);
		}

		public static void SetMode(int a)
		{
			AppConfig.Instance.MaxConcurrency = a;
			AppConfig.Instance.Save();
			ApplyMode(a);
		}

		public static void ApplyStoredTheme()
		{
			ApplyTheme(ReadSystemThemeSetting() ? StringTable.cak(16545) : StringTable.cak(24424));
		}

		public static void ApplyMode(int a)
		{
			if (2 == a || -1 == a)
			{
				ApplyStoredTheme();
				return;
			}
			ApplyTheme((1 == a) ? StringTable.cak(16476) : StringTable.cak(16453));
		}

		public static void ApplyTheme(string a)
		{
			a = NormalizeTheme(a);
			Collection<ResourceDictionary> mergedDictionaries = Application.Current.Resources.MergedDictionaries;
			List<ResourceDictionary>.Enumerator enumerator = Enumerable.ToList(Enumerable.Where(mergedDictionaries, IsThemeDictionary)).GetEnumerator();
			try
			{
				while (enumerator.MoveNext())
				{
					ResourceDictionary current = enumerator.Current;
					mergedDictionaries.Remove(current);
				}
			}
			finally
			{
				((IDisposable)enumerator).Dispose();
			}
			mergedDictionaries.Add(new ResourceDictionary
			{
				Source = new Uri(StringTable.cak(16845) + a + StringTable.cak(16775), UriKind.Relative)
			});
			CurrentTheme = a;
			themeChanged?.Invoke(null, EventArgs.Empty);
		}

		private static string NormalizeTheme(string a)
		{
			if (!string.Equals(a, StringTable.cak(16687), StringComparison.OrdinalIgnoreCase))
			{
				return StringTable.cak(20157);
			}
			return StringTable.cak(16687);
		}

		private static bool ReadSystemThemeSetting()
		{
			try
			{
				RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(StringTable.cak(20070));
				try
				{
					object value = ((registryKey != null) ? registryKey.GetValue(StringTable.cak(20432)) : null);
					if (value is int num)
					{
						return num == 0;
					}
				}
				finally
				{
					if (registryKey != null)
					{
						((IDisposable)registryKey).Dispose();
					}
				}
			}
			catch
			{
			}
			return false;
		}

		private static bool IsThemeDictionary(ResourceDictionary a)
		{
			Uri source = a.Source;
			string path;
			if (source == null)
			{
				path = null;
			}
			else
			{
				string originalString = source.OriginalString;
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

		protected override void WriteReport(string a)
		{
			if (1 == Interlocked.Exchange(ref reporting, 1))
			{
				RelayMessage(a);
				CopyToClipboard(a);
				return;
			}
			try
			{
				RelayMessage(a);
				ShowReport(a);
			}
			finally
			{
				Interlocked.Exchange(ref reporting, 0);
			}
		}

		private void OnDispatcherUnhandledException(object a, DispatcherUnhandledExceptionEventArgs b)
		{
			Report(b.Exception);
			b.Handled = true;
		}

		private void OnUnhandledException(object a, UnhandledExceptionEventArgs b)
		{
			Exception exception = b.ExceptionObject as Exception;
			if (exception == null)
			{
				object exceptionObject = b.ExceptionObject;
				string text = exceptionObject?.ToString();
				if (text == null)
				{
					text = StringTable.cak(24455);
				}
				exception = new Exception(text);
			}
			Report(exception);
		}

		private void OnUnobservedTaskException(object a, UnobservedTaskExceptionEventArgs b)
		{
			Report(b.Exception);
			b.SetObserved();
		}

		private void ShowReport(string a)
		{
			Application current = Application.Current;
			Dispatcher dispatcher = current?.Dispatcher;
			if (dispatcher != null && !dispatcher.CheckAccess())
			{
				dispatcher.Invoke(() => ShowReportWindow(a));
			}
			else
			{
				ShowReportWindow(a);
			}
		}

		private void ShowReportWindow(string a)
		{
			try
			{
				StatusWindow statusWindow = new StatusWindow(a);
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
				ShowFallbackMessage(a);
			}
		}

		private static void SendReport(string a)
		{
			try
			{
				HttpPoster.Post(a);
			}
			catch (Exception ex)
			{
				MessageBoxHelper.ShowMessage(tntdrive_ui_wpf.Strings.GetFormattedText(StringTable.cak(24430), ex.Message), AppInfo.ProductId, MessageBoxButton.OK, MessageBoxImage.Exclamation);
			}
		}

		private static void ShowFallbackMessage(string a)
		{
			CopyToClipboard(a);
			MessageBox.Show(tntdrive_ui_wpf.Strings.GetText(StringTable.cak(23781)) + tntdrive_ui_wpf.Strings.GetText(StringTable.cak(23699)) + tntdrive_ui_wpf.Strings.GetFormattedText(StringTable.cak(23627), StringTable.cak(23581)), tntdrive_ui_wpf.Strings.GetText(StringTable.cak(23588)), MessageBoxButton.OK, MessageBoxImage.Exclamation);
		}

		private static void RelayMessage(string a)
		{
			try
			{
				EventRelay.ShowMessage(a);
			}
			catch
			{
			}
		}

		private static void CopyToClipboard(string a)
		{
			try
			{
				Clipboard.SetText(a);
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

		internal ShellWindow(TransferViewModel a)
		{
			InitializeComponent();
			viewModel = a;
			base.DataContext = a;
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

		private void OnClosing(object a, CancelEventArgs b)
		{
			if (!forceClosing)
			{
				b.Cancel = true;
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
