/*
 * Collects a name and asks the provider to create a folder for the item path extended by that
 * name, under folderPath. Save subscribes to FolderCreated, disables input and calls CreateFolder.
 * The result comes through that event on the UI thread, or at once if CreateFolder throws.
 * CompleteRename then detaches the handler, re-enables input, and either closes with a true result
 * or shows a warning.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using tntdrive_ui_wpf;

#pragma warning disable RCS1036 // Remove unnecessary blank line.

namespace App
{
	internal sealed partial class NameEditDialog : DialogWindowBase
	{
		private readonly EventRelay provider;
		private readonly string folderPath;
		private readonly KeyValuePath item;

        protected override string HelpUrl => Messages.Titles.Subtitle;
        protected override bool HandlesEnterKey => true;

        public NameEditDialog(EventRelay fileSystemProvider, string path, KeyValuePath item)
		{
			InitializeComponent();

			provider = fileSystemProvider;
			folderPath = path;
			// A null item falls back to one parsed from an empty string, so Rename can read
			// item.Head and item.Tail.
			this.item = item ?? KeyValuePath.Parse(string.Empty);

			InitializeContent();
			SubscribeEvents();
		}

		private void InitializeContent()
		{
			NameBox.Text = Strings.GetText(StringTable.Get(27652));
			UpdateSaveButton();
		}

		private void SubscribeEvents()
		{
			Loaded += OnLoaded;
			Closing += OnClosing;
			NameBox.TextChanged += OnNameTextChanged;
			SaveButton.Click += OnSaveClick;
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			NameBox.Focus();
			NameBox.SelectAll();
		}

		private void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			UnsubscribeFolderCreated();
		}

		private void OnNameTextChanged(object sender, TextChangedEventArgs e)
		{
			UpdateSaveButton();
		}

		private void OnSaveClick(object sender, RoutedEventArgs e)
		{
			OnAccept();
		}

		protected override void OnAccept()
		{
			if (!HasName())
				return;

			Rename(NameBox.Text);
		}

		private void Rename(string name)
		{
			// Keeps the item's Head and joins the typed name onto its Tail; the status line shows
			// the resulting full path.
			var renamedItem = new KeyValuePath
			{
				Head = item.Head,
				Tail = PathHelper.CombinePaths(item.Tail, name)
			};

			// Subscribing before CreateFolder means an event raised during that call is still
			// caught.
			provider.FolderCreated += OnFolderCreated;
			SetBusy(true);
			SetStatus(Strings.GetFormattedText(StringTable.Get(27687), new object[] { renamedItem.FullPath }));

			try
			{
				provider.CreateFolder(folderPath, renamedItem);
			}
			catch (Exception ex)
			{
				// A synchronous failure becomes a status with Enabled false, so it takes the same
				// completion path as a reported error.
				var rp = new ServerStatus
				{
					Enabled = false,
					Description = Strings.GetFormattedText(StringTable.Get(28102), new object[] { ex.Message })
				};

				CompleteRename(rp);
			}
		}

		private void OnFolderCreated(object sender, SessionEventArgs e)
		{
			// FolderCreated may arrive off the UI thread; the controls must only be touched on it.
			RunOnUiThread(() => CompleteRename(e.Data));
		}

		private void CompleteRename(ServerStatus error)
		{
			// Unsubscribe first so a second FolderCreated event cannot complete the same rename twice.
			provider.FolderCreated -= OnFolderCreated;

			SetBusy(false);
			SetStatus(null);

			// Enabled marks success; on failure the dialog stays open with the typed name kept for
			// another try.
			if (error.Enabled)
			{
				CloseWithResult(true);
			}
			else
			{
				MessageBoxHelper.ShowMessage(this, Strings.GetText(StringTable.Get(28143)) + error.Description, Title, MessageBoxButton.OK, MessageBoxImage.Warning);
			}
		}

		private void SetBusy(bool busy)
		{
			LabelText.IsEnabled = !busy;
			NameBox.IsEnabled = !busy;
			// Leaving the busy state still keeps Save disabled while the name box is empty.
			SaveButton.IsEnabled = !busy && HasName();
		}

		private void UpdateSaveButton()
		{
			SaveButton.IsEnabled = HasName();
		}

		private bool HasName()
		{
			return !string.IsNullOrEmpty(NameBox.Text);
		}

		private void SetStatus(string text)
		{
			StatusText.Text = text ?? string.Empty;
		}

		private void UnsubscribeFolderCreated()
		{
			provider.FolderCreated -= OnFolderCreated;
		}
	}
}
