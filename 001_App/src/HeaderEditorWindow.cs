/*
 * Edits one header setting (name, description, a key/value pair and an enabled flag) and returns
 * it through Result. The constructor fills the controls from the given setting, or from defaults
 * when it is null, and only then attaches the change handlers, so loading runs no suggestion
 * logic. Typing in the key or value box filters lookup lists from ResourceTable into popups, and
 * arrow, Enter, Escape and mouse handlers move focus into a list or accept its selected item. One
 * particular key swaps the value text box for a date picker, and OK stays enabled only while both
 * key and value are non-empty.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using tntdrive_ui_wpf;

namespace App
{
	internal sealed partial class HeaderEditorWindow : DialogWindowBase
	{
		/// <summary>
		/// True when an existing setting was passed in; it selects the titles, captions and help
		/// target and copies the preview icon.
		/// </summary>
		private readonly bool isEditing;

		/// <summary>
		/// Set while an accepted key suggestion is written into the box, so the resulting
		/// TextChanged does not reopen the same popup.
		/// </summary>
		private bool suppressKeySuggestions;

		private bool suppressValueSuggestions;

		protected override string HelpUrl
		{
			get
			{
				if (!isEditing)
				{
					return Messages.Labels.Extended;
				}
				return Messages.Labels.Trailing;
			}
		}

		/// <summary>
		/// Escape closes the dialog only when no popup is open; otherwise the boxes' preview
		/// handlers use Escape to close the popup first.
		/// </summary>
		protected override bool CloseOnEscape
		{
			get
			{
				return !IsSuggestionOpen;
			}
		}

		protected override bool HandlesEnterKey => true;

		/// <summary>
		/// Built anew on each read from the current controls; the value goes through HeaderValue so
		/// a date picker selection becomes text, and a null IsChecked becomes false.
		/// </summary>
		public HeaderSetting Result => new HeaderSetting
		{
			Name = NameTextBox.Text,
			Description = DescriptionTextBox.Text,
			Header = new KeyValuePair<string, string>(KeyTextBox.Text, HeaderValue),
			Enabled = EnabledCheckBox.IsChecked.GetValueOrDefault()
		};

		public HeaderEditorWindow(HeaderSetting setting)
		{
			InitializeComponent();
			// Must be set before Populate, which reads it.
			isEditing = setting != null;
			Populate(setting);
			// Attached after Populate so its text assignments raise no handlers.
			AttachEvents();
		}

		private void Populate(HeaderSetting setting)
		{
			// A null setting means a new header: empty name and description and a default
			// key/value pair from the string table, with Enabled left at its default.
			if (setting == null)
			{
				setting = new HeaderSetting();
				setting.Name = "";
				setting.Description = "";
				setting.Header = new KeyValuePair<string, string>(StringTable.cak(20699), StringTable.cak(20662));
			}
			if (isEditing)
			{
				PreviewIcon.Source = SourceIcon.Source;
			}
			Title = isEditing ? Strings.GetText(StringTable.cak(20749)) : Strings.GetText(StringTable.cak(20555));
			TitleText.Text = isEditing ? Strings.GetText(StringTable.cak(20749)) : Strings.GetText(StringTable.cak(22151));
			CaptionText.Text = isEditing ? Strings.GetText(StringTable.cak(18313)) : Strings.GetText(StringTable.cak(22204));
			FooterText.Text = isEditing ? Strings.GetText(StringTable.cak(17753)) : Strings.GetText(StringTable.cak(18303));
			NameTextBox.Text = setting.Name;
			DescriptionTextBox.Text = setting.Description;
			KeyTextBox.Text = setting.Header.Key;
			HeaderValueTextBox.Text = setting.Header.Value;
			EnabledCheckBox.IsChecked = setting.Enabled;
			// Called after the key and value are filled in so the date picker and OK state reflect
			// them; no suggestion list opens on load.
			UpdateValueControls();
			UpdateOkButton();
		}

		private void AttachEvents()
		{
			NameTextBox.TextChanged += OnNameTextChanged;
			DescriptionTextBox.TextChanged += OnDescriptionTextChanged;
			KeyTextBox.TextChanged += OnKeyTextChanged;
			KeySuggestionList.PreviewMouseLeftButtonUp += OnKeyListMouseUp;
			HeaderValueTextBox.TextChanged += OnValueTextChanged;
			ValueSuggestionList.PreviewMouseLeftButtonUp += OnValueListMouseUp;
			HeaderValueDatePicker.SelectedDateChanged += OnSelectedDateChanged;
			OkButton.Click += OnOkButtonClick;
			KeySuggestionList.PreviewKeyDown += OnKeyListPreviewKeyDown;
			HeaderValueTextBox.PreviewKeyDown += OnValueTextBoxPreviewKeyDown;
			KeyTextBox.PreviewKeyDown += OnKeyTextBoxPreviewKeyDown;
			ValueSuggestionList.PreviewKeyDown += OnValueListPreviewKeyDown;
		}

		/// <summary>
		/// Enter and the OK button both arrive here; an open popup with a selection wins, so Enter
		/// picks the suggestion instead of closing, and the dialog closes only when CanAccept
		/// holds.
		/// </summary>
		protected override void OnAccept()
		{
			if (KeySuggestionPopup.IsOpen && KeySuggestionList.SelectedItem != null)
			{
				AcceptKeySuggestion();
			}
			else if (ValueSuggestionPopup.IsOpen && ValueSuggestionList.SelectedItem != null)
			{
				AcceptValueSuggestion();
			}
			else if (CanAccept)
			{
				CloseWithResult(true);
			}
		}

		private void UpdateValueEditor()
		{
			// Runs first so ShowValueSuggestions sees the text box's current visibility.
			UpdateValueControls();
			ShowValueSuggestions();
			UpdateOkButton();
		}

		private void UpdateValueControls()
		{
			// For this one key the value is edited as a date: the text is parsed with the current
			// culture, and empty or unparsable text falls back to now plus seven days.
			if (StringTable.cak(19451) == KeyTextBox.Text)
			{
				HideValueSuggestions();
				HeaderValueTextBox.Visibility = Visibility.Collapsed;
				if (!DateTime.TryParse(HeaderValueTextBox.Text, out var result))
				{
					result = DateTime.Now.AddDays(7.0);
				}
				HeaderValueDatePicker.SelectedDate = result;
				HeaderValueDatePicker.Visibility = Visibility.Visible;
			}
			else
			{
				HeaderValueDatePicker.Visibility = Visibility.Collapsed;
				HeaderValueTextBox.Visibility = Visibility.Visible;
			}
		}

		private void ShowKeySuggestions()
		{
			if (suppressKeySuggestions)
			{
				return;
			}
			string q = KeyTextBox.Text.Trim();
			if (string.IsNullOrEmpty(q))
			{
				HideKeySuggestions();
				return;
			}
			// Keeps default names containing the trimmed text, ignoring case, with prefix matches
			// first and then by name; typing "co" lists names starting with "co" ahead of ones
			// that only contain it.
			string[] array = (from name in ResourceTable.DefaultValues
				where name.IndexOf(q, StringComparison.OrdinalIgnoreCase) >= 0
				orderby name.StartsWith(q, StringComparison.OrdinalIgnoreCase) ? 0 : 1, name
				select name).ToArray();
			if (array.Length == 0)
			{
				HideKeySuggestions();
			}
			else
			{
				KeySuggestionList.ItemsSource = array;
				// Preselecting the first item lets Enter in OnAccept take it at once.
				KeySuggestionList.SelectedIndex = 0;
				KeySuggestionPopup.IsOpen = true;
			}
		}

		private void ShowValueSuggestions()
		{
			if (suppressValueSuggestions)
			{
				return;
			}
			if (HeaderValueTextBox.Visibility != Visibility.Visible)
			{
				HideValueSuggestions();
				return;
			}
			// Value suggestions exist only for keys in TableMap, looked up with the untrimmed key
			// text.
			if (!ResourceTable.TableMap.ContainsKey(KeyTextBox.Text))
			{
				HideValueSuggestions();
				return;
			}
			string q = HeaderValueTextBox.Text.Trim();
			if (string.IsNullOrEmpty(q))
			{
				HideValueSuggestions();
				return;
			}
			string[] array = (from value in ResourceTable.TableMap[KeyTextBox.Text]
				where value.IndexOf(q, StringComparison.OrdinalIgnoreCase) >= 0
				orderby value.StartsWith(q, StringComparison.OrdinalIgnoreCase) ? 0 : 1, value
				select value).ToArray();
			if (array.Length == 0)
			{
				HideValueSuggestions();
			}
			else
			{
				ValueSuggestionList.ItemsSource = array;
				ValueSuggestionList.SelectedIndex = 0;
				ValueSuggestionPopup.IsOpen = true;
			}
		}

		private void AcceptKeySuggestion()
		{
			string text = KeySuggestionList.SelectedItem as string;
			if (text == null)
			{
				return;
			}
			// Reset in finally so an exception while setting the text cannot leave suggestions
			// switched off.
			suppressKeySuggestions = true;
			try
			{
				KeyTextBox.Text = text;
				KeyTextBox.CaretIndex = KeyTextBox.Text.Length;
			}
			finally
			{
				suppressKeySuggestions = false;
			}
			HideKeySuggestions();
			// A new key can switch to the date picker or open value suggestions, so the value side
			// is refreshed here.
			UpdateValueEditor();
			UpdateOkButton();
			KeyTextBox.Focus();
		}

		private void AcceptValueSuggestion()
		{
			string text = ValueSuggestionList.SelectedItem as string;
			if (text == null)
			{
				return;
			}
			suppressValueSuggestions = true;
			try
			{
				HeaderValueTextBox.Text = text;
				HeaderValueTextBox.CaretIndex = HeaderValueTextBox.Text.Length;
			}
			finally
			{
				suppressValueSuggestions = false;
			}
			HideValueSuggestions();
			UpdateOkButton();
			HeaderValueTextBox.Focus();
		}

		private void HideKeySuggestions()
		{
			KeySuggestionPopup.IsOpen = false;
			KeySuggestionList.ItemsSource = null;
		}

		private void HideValueSuggestions()
		{
			ValueSuggestionPopup.IsOpen = false;
			ValueSuggestionList.ItemsSource = null;
		}

		private void OnKeyTextBoxPreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (Key.Escape == e.Key && KeySuggestionPopup.IsOpen)
			{
				e.Handled = true;
				HideKeySuggestions();
			}
			else
			{
				if (Key.Down != e.Key)
				{
					return;
				}
				// Down opens the popup when closed, but ShowKeySuggestions may still leave it shut
				// when nothing matches, hence the second check.
				if (!KeySuggestionPopup.IsOpen)
				{
					ShowKeySuggestions();
				}
				if (!KeySuggestionPopup.IsOpen)
				{
					return;
				}
				// Handled stops the text box from also acting on Down once focus moves into the
				// list.
				e.Handled = true;
				KeySuggestionList.Focus();
				if (KeySuggestionList.SelectedIndex < 0)
				{
					KeySuggestionList.SelectedIndex = 0;
				}
			}
		}

		/// <summary>
		/// Mirrors the key box handler for the value box and its popup.
		/// </summary>
		private void OnValueTextBoxPreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (Key.Escape == e.Key && ValueSuggestionPopup.IsOpen)
			{
				e.Handled = true;
				HideValueSuggestions();
			}
			else
			{
				if (Key.Down != e.Key)
				{
					return;
				}
				if (!ValueSuggestionPopup.IsOpen)
				{
					ShowValueSuggestions();
				}
				if (!ValueSuggestionPopup.IsOpen)
				{
					return;
				}
				e.Handled = true;
				ValueSuggestionList.Focus();
				if (ValueSuggestionList.SelectedIndex < 0)
				{
					ValueSuggestionList.SelectedIndex = 0;
				}
			}
		}

		private void OnKeyListPreviewKeyDown(object sender, KeyEventArgs e)
		{
			// Return accepts the highlighted item; Escape closes the list and hands focus back to
			// the key box.
			if (Key.Return == e.Key)
			{
				e.Handled = true;
				AcceptKeySuggestion();
			}
			else if (Key.Escape == e.Key)
			{
				e.Handled = true;
				HideKeySuggestions();
				KeyTextBox.Focus();
			}
		}

		private void OnValueListPreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (Key.Return == e.Key)
			{
				e.Handled = true;
				AcceptValueSuggestion();
			}
			else if (Key.Escape == e.Key)
			{
				e.Handled = true;
				HideValueSuggestions();
				HeaderValueTextBox.Focus();
			}
		}

		private void UpdateOkButton()
		{
			OkButton.IsEnabled = CanAccept;
		}

		/// <summary>
		/// Name and description are not required; their handlers only refresh this state.
		/// </summary>
		private bool CanAccept => !string.IsNullOrEmpty(KeyTextBox.Text) && !string.IsNullOrEmpty(HeaderValue);

		private string HeaderValue
		{
			get
			{
				// When the picker shows, the value is the selected date formatted with a table
				// format string in the invariant culture, with no selection falling back to now
				// plus seven days, as in UpdateValueControls.
				if (HeaderValueDatePicker.Visibility != Visibility.Visible)
				{
					return HeaderValueTextBox.Text;
				}
				DateTime? selectedDate = HeaderValueDatePicker.SelectedDate;
				DateTime date = selectedDate.HasValue ? selectedDate.GetValueOrDefault() : DateTime.Now.AddDays(7.0);
				return date.ToString(StringTable.cak(19319), CultureInfo.InvariantCulture);
			}
		}

		private bool IsSuggestionOpen
		{
			get
			{
				if (KeySuggestionPopup != null && KeySuggestionPopup.IsOpen)
				{
					return true;
				}
				// Returns false when the key popup is closed and the value popup field is null.
				if (ValueSuggestionPopup != null)
				{
					return ValueSuggestionPopup.IsOpen;
				}
				return false;
			}
		}

		private void OnNameTextChanged(object sender, TextChangedEventArgs e)
		{
			UpdateOkButton();
		}

		private void OnDescriptionTextChanged(object sender, TextChangedEventArgs e)
		{
			UpdateOkButton();
		}

		private void OnKeyTextChanged(object sender, TextChangedEventArgs e)
		{
			// The value editor updates before the key popup opens, so a key change also closes or
			// refreshes the value list.
			UpdateValueEditor();
			ShowKeySuggestions();
		}

		private void OnKeyListMouseUp(object sender, MouseButtonEventArgs e)
		{
			AcceptKeySuggestion();
		}

		private void OnValueTextChanged(object sender, TextChangedEventArgs e)
		{
			// Unlike a key change, this skips UpdateValueControls, so typing a value never swaps
			// the editor.
			UpdateOkButton();
			ShowValueSuggestions();
		}

		private void OnValueListMouseUp(object sender, MouseButtonEventArgs e)
		{
			AcceptValueSuggestion();
		}

		private void OnSelectedDateChanged(object sender, SelectionChangedEventArgs e)
		{
			// HeaderValue reads the picker directly, so only the OK state needs refreshing.
			UpdateOkButton();
		}

		private void OnOkButtonClick(object sender, RoutedEventArgs e)
		{
			OnAccept();
		}
	}
}
