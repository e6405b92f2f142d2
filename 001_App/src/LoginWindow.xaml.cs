/*
 * Edits a profile through a view model in a dialog window. The view model sets the window's size
 * and holds the values of two password boxes, which are copied in on load and written back as they
 * change. Accepting saves only when the view model reports that it can, then closes with a true
 * result.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
namespace App
{
	internal sealed partial class LoginWindow : DialogWindowBase
	{
		private readonly ProfileEditorViewModel viewModel;
		protected override string HelpUrl => viewModel.ProtocolLabel;
		protected override bool HandlesEnterKey => true;
		public LoginWindow(ProfileEditorViewModel viewModel)
		{
			InitializeComponent();
			this.viewModel = viewModel;
			DataContext = viewModel;
			AttachEvents();
		}
		private void AttachEvents()
		{
			viewModel.PropertyChanged += OnViewModelPropertyChanged;
			Loaded += OnLoaded;
			Closed += OnClosed;
			PasswordInput.PasswordChanged += OnPasswordChanged;
			ConfirmPasswordInput.PasswordChanged += OnConfirmPasswordChanged;
			OkButton.Click += OnOkClick;
			ForgotPasswordLink.Click += OnForgotPasswordClick;
		}
		private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (StringTable.cak(26748) == e.PropertyName || StringTable.cak(28455) == e.PropertyName || StringTable.cak(28466) == e.PropertyName || StringTable.cak(22422) == e.PropertyName)
			{
				UpdateSize();
			}
		}
		protected override void OnAccept()
		{
			if (viewModel.CanSave)
			{
				viewModel.RefreshProfile();
				CloseWithResult(true);
			}
		}
		/// <summary>
		/// The minimums are lowered first so that a smaller new Width or Height is not blocked by
		/// the old minimum. For example, with MinWidth 400 and defaultWidth 300, MinWidth becomes
		/// 300, Width 320 takes effect, and the minimum stays at 300.
		/// </summary>
		private void UpdateSize()
		{
			MinWidth = Math.Min(MinWidth, viewModel.defaultWidth);
			MinHeight = Math.Min(MinHeight, viewModel.ContentHeight);
			Width = viewModel.EditorWidth;
			Height = viewModel.PanelHeight;
			MinWidth = viewModel.defaultWidth;
			MinHeight = viewModel.ContentHeight;
		}
		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			UpdateSize();
			// A password box's Password cannot be data-bound, so the values are moved by hand, and
			// a null value shows as an empty box.
			PasswordInput.Password = viewModel.HostAddress ?? string.Empty;
			ConfirmPasswordInput.Password = viewModel.AlternateAddress ?? string.Empty;
		}
		private void OnClosed(object sender, EventArgs e)
		{
			// Detaching here stops the view model from calling UpdateSize on a window that has
			// closed.
			viewModel.PropertyChanged -= OnViewModelPropertyChanged;
		}
		private void OnPasswordChanged(object sender, RoutedEventArgs e)
		{
			// The value is written back only while IsLocked is true; at other times, typing in
			// this box is not stored.
			if (viewModel.IsLocked)
			{
				viewModel.HostAddress = PasswordInput.Password;
			}
		}
		private void OnConfirmPasswordChanged(object sender, RoutedEventArgs e)
		{
			viewModel.AlternateAddress = ConfirmPasswordInput.Password;
		}
		private void OnOkClick(object sender, RoutedEventArgs e)
		{
			OnAccept();
		}
		private void OnForgotPasswordClick(object sender, RoutedEventArgs e)
		{
			PasswordHelpWindow dialog = new PasswordHelpWindow(viewModel);
			dialog.ShowDialog();
		}
	}
}
