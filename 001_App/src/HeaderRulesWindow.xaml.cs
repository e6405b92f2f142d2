/*
 * Lets the user view, add, edit, delete, reorder and save a list of header rules that it reads and
 * writes through an EventRelay. When the window loads, or later when the relay opens, it shows a
 * waiting message, subscribes for a single HeaderRulesListed reply and asks the relay to list the
 * rules. The reply fills an observable collection bound to the list control, with each setting
 * copied. Buttons, menu items, double-click and keyboard shortcuts call the same few action
 * methods, and UpdateCommandStates recomputes what is enabled from itemsLoaded, the message panel
 * and the selection. Save hands the rows back to the relay in list order and closes the dialog,
 * and the relay subscriptions are removed when the window closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using tntdrive_ui_wpf;



namespace App
{
	internal sealed partial class HeaderRulesWindow : DialogWindowBase
	{
		protected override string HelpUrl => Messages.Labels.Label;

		protected override bool CloseOnEscape => true;



		public HeaderRulesWindow(EventRelay relay)
		{
			// InitializeComponent must run first, because it creates the named controls that
			// AttachEvents and InitializeList use.
			InitializeComponent();

			this.eventRelay = relay;
			this.AttachEvents();
			this.InitializeList();
		}



		private void InitializeList()
		{
			// The list shows the items collection itself, so each Add, Remove or Move on items
			// appears in the list without any extra refresh.
			this.itemList.ItemsSource = this.items;
			this.UpdateCommandStates();

			WindowSnapper.Attach( this, true, true );
		}



		private void AttachEvents()
		{
			this.Loaded += new System.Windows.RoutedEventHandler( this.OnWindowLoaded );
			this.Closed += new System.EventHandler( this.OnWindowClosed );

			this.itemList.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler( this.OnSelectionChanged );
			this.itemList.MouseDoubleClick += new System.Windows.Input.MouseButtonEventHandler( this.OnItemDoubleClick );

			this.PreviewKeyDown += new System.Windows.Input.KeyEventHandler( this.OnWindowPreviewKeyDown );

			this.AttachMenuEvents();

			this.AddButton.Click += new System.Windows.RoutedEventHandler( this.OnAddButtonClick );
			this.EditButton.Click += new System.Windows.RoutedEventHandler( this.OnEditButtonClick );
			this.DeleteButton.Click += new System.Windows.RoutedEventHandler( this.OnDeleteButtonClick );
			this.SaveButton.Click += new System.Windows.RoutedEventHandler( this.OnSaveButtonClick );

			this.eventRelay.Opened += new EventHandler<System.EventArgs>( this.OnRelayOpened );
		}



		private void AttachMenuEvents()
		{
			this.newMenuItem.Click += new System.Windows.RoutedEventHandler( this.OnNewMenuItemClick );
			this.editMenuItem.Click += new System.Windows.RoutedEventHandler( this.OnEditMenuItemClick );
			this.deleteMenuItem.Click += new System.Windows.RoutedEventHandler( this.OnDeleteMenuItemClick );
			this.moveUpMenuItem.Click += new System.Windows.RoutedEventHandler( this.OnMoveUpMenuItemClick );
			this.moveDownMenuItem.Click += new System.Windows.RoutedEventHandler( this.OnMoveDownMenuItemClick );
			this.saveMenuItem.Click += new System.Windows.RoutedEventHandler( this.OnSaveMenuItemClick );
			this.closeMenuItem.Click += new System.Windows.RoutedEventHandler( this.OnCloseMenuItemClick );
		}



		private void LoadItems()
		{
			// If the relay is not ready yet, the message stays shown and itemsLoaded stays false,
			// so every command remains disabled. OnRelayOpened retries the load through
			// LoadIfNeeded.
			if( !this.eventRelay.IsReady )
			{
				this.ShowMessage( Strings.GetText( StringTable.cak( 20856 ) ) );
				return;
			}

			// Removing the handler before adding it keeps at most one subscription. LoadItems can
			// run both from Loaded and from OnRelayOpened, and a second subscription would fill
			// the list twice from a single reply.
			this.eventRelay.HeaderRulesListed -= new EventHandler<HeaderRules>( this.OnHeaderRulesListed );
			this.eventRelay.HeaderRulesListed += new EventHandler<HeaderRules>( this.OnHeaderRulesListed );
			this.ShowMessage( Strings.GetText( StringTable.cak( 22490 ) ) );
			this.eventRelay.ListHeaderRules();
		}



		private void DetachEvents()
		{
			this.eventRelay.Opened -= new EventHandler<System.EventArgs>( this.OnRelayOpened );
			this.eventRelay.HeaderRulesListed -= new EventHandler<HeaderRules>( this.OnHeaderRulesListed );
		}



		/// <summary>
		/// While the message panel is visible, every Can* property is false, which blocks all
		/// commands during loading or after an error.
		/// </summary>
		private bool IsMessageShown => this.messagePanel.Visibility == System.Windows.Visibility.Visible;



		private bool CanAdd => ( this.itemsLoaded == true ) && ( this.IsMessageShown == false );



		private bool CanEdit => ( this.CanAdd == true ) && ( this.SelectedEntry != null ) && ( 1 == this.itemList.SelectedItems.Count );



		private bool CanDelete => ( this.CanAdd == true ) && ( this.itemList.SelectedItems.Count > 0 );



		/// <summary>
		/// CanDelete guarantees at least one selected item, so First and Last below always have an
		/// element to return.
		/// </summary>
		private bool CanMoveUp => ( this.CanDelete == true ) && ( this.items.IndexOf( this.SelectedItemsOrdered.First() ) > 0 );



		private bool CanMoveDown => ( this.CanDelete == true ) && ( this.items.IndexOf( this.SelectedItemsOrdered.Last() ) < ( this.items.Count - 1 ) );



		private HeaderItemViewModel SelectedEntry => this.itemList.SelectedItem as HeaderItemViewModel;



		/// <summary>
		/// The order follows each row's position in items, not the order of clicking. For example,
		/// selecting row 3 and then row 1 gives [row 1, row 3], which MoveUp and MoveDown depend
		/// on.
		/// </summary>
		private HeaderItemViewModel[] SelectedItemsOrdered => this.itemList.SelectedItems.Cast<HeaderItemViewModel>().OrderBy( this.IndexOfItem ).ToArray();



		private void OnRelayOpened( object sender, System.EventArgs e )
		{
			this.RunOnUiThread( this.LoadIfNeeded );
		}



		private void OnHeaderRulesListed( object sender, HeaderRules e )
		{
			// The handler removes itself, so each ListHeaderRules request is answered once. The
			// collection and the controls are only touched inside RunOnUiThread.
			this.eventRelay.HeaderRulesListed -= new EventHandler<HeaderRules>( this.OnHeaderRulesListed );

			this.RunOnUiThread( () =>
			{
				this.items.Clear();

				HeaderSetting[] settings = e.Rules;

				// A null Rules array is treated as an empty list, so the window still counts as
				// loaded and shows no rows.
				if( settings == null )
				{
					settings = new HeaderSetting[ 0 ];
				}

				foreach( HeaderSetting setting in settings )
				{
					// CloneSetting gives each row its own HeaderSetting instance, separate from
					// the objects in the reply.
					this.items.Add( new HeaderItemViewModel( HeaderRulesWindow.CloneSetting( setting ) ) );
				}

				this.itemsLoaded = true;
				this.HideMessage();
				// HideMessage does not refresh the commands itself, so this call is needed to
				// enable them once the message is gone.
				this.UpdateCommandStates();
			} );
		}



		private void AddItem()
		{
			if( this.CanAdd == false )
			{
				return;
			}

			HeaderEditorWindow dialog = new HeaderEditorWindow( null );
			bool? result = dialog.ShowDialog();

			// A null result, or false, means the dialog was cancelled, and the list stays
			// unchanged.
			if( result.GetValueOrDefault() == false )
			{
				return;
			}

			HeaderItemViewModel item = new HeaderItemViewModel( dialog.Result );

			this.items.Add( item );
			this.SelectItem( item );
		}



		private void EditItem()
		{
			if( this.CanEdit == false )
			{
				return;
			}

			HeaderItemViewModel item = this.SelectedEntry;
			// CanEdit ensures exactly one row is selected, so SelectedEntry is that row and is not
			// null.
			HeaderEditorWindow dialog = new HeaderEditorWindow( item.Item );
			bool? result = dialog.ShowDialog();

			if( result.GetValueOrDefault() == false )
			{
				return;
			}

			item.Initialize( dialog.Result );
			this.UpdateCommandStates();
		}



		private void DeleteItems()
		{
			if( this.CanDelete == false )
			{
				return;
			}

			int index = 0;
			// The selection is copied to an array first, because removing rows from items also
			// changes itemList.SelectedItems while the loop runs.
			HeaderItemViewModel[] selected = this.SelectedItemsOrdered;

			while( index < selected.Length )
			{
				HeaderItemViewModel item = selected[ index ];

				this.items.Remove( item );
				index++;
			}

			this.UpdateCommandStates();
		}



		private void MoveUp()
		{
			HeaderItemViewModel[] selected = this.SelectedItemsOrdered;

			if( selected.Length == 0 )
			{
				return;
			}

			// If the top selected row is already at index 0, nothing moves, so a block of selected
			// rows shifts only as a whole.
			if( this.items.IndexOf( selected.First() ) <= 0 )
			{
				return;
			}

			// Rows move in ascending order. For rows at 2 and 3, row 2 goes to 1 and then row 3
			// goes to 2. In the reverse order, row 3 would take index 2 and push the other row
			// back to 3.
			foreach( HeaderItemViewModel item in selected )
			{
				int index = this.items.IndexOf( item );

				this.items.Move( index, ( index - 1 ) );
			}

			// The moved rows are selected again and scrolled into view, so repeated Ctrl+Up
			// presses keep moving the same rows.
			this.SelectItems( selected );
		}



		private void MoveDown()
		{
			HeaderItemViewModel[] selected = this.SelectedItemsOrdered;

			if( selected.Length == 0 )
			{
				return;
			}

			if( this.items.IndexOf( selected.Last() ) >= ( this.items.Count - 1 ) )
			{
				return;
			}

			// Rows move in reverse order for the same reason as in MoveUp. For rows at 1 and 2
			// among four rows, row 2 goes to 3 first and then row 1 goes to 2.
			foreach( HeaderItemViewModel item in selected.Reverse() )
			{
				int index = this.items.IndexOf( item );

				this.items.Move( index, ( index + 1 ) );
			}

			this.SelectItems( selected );
		}



		private void Save()
		{
			// Held to the Save button's condition, so the shortcut never saves a list that has not
			// loaded.
			if( this.CanAdd == false )
			{
				return;
			}

			if( this.eventRelay.IsReady == false )
			{
				MessageBoxHelper.ShowMessage( this, Strings.GetText( StringTable.cak( 22384 ) ), this.Title, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation );
				return;
			}

			// The rows are written in their current list order, so the order the user set with the
			// move commands is what the relay receives.
			this.eventRelay.WriteHeaderRules( this.items.Select( item => item.Item ).ToArray() );
			this.CloseWithResult( true );
		}



		private void ShowMessage( string message )
		{
			this.messagePanel.Visibility = System.Windows.Visibility.Visible;
			this.messageText.Text = message;

			this.UpdateCommandStates();
		}



		private void HideMessage()
		{
			this.messagePanel.Visibility = System.Windows.Visibility.Collapsed;
			this.messageText.Text = string.Empty;
		}



		private void UpdateCommandStates()
		{
			this.AddButton.IsEnabled = this.CanAdd;
			this.EditButton.IsEnabled = this.CanEdit;
			this.DeleteButton.IsEnabled = this.CanDelete;
			// This is the same condition as CanAdd. The menu items below copy the button states,
			// so each pair always agrees.
			this.SaveButton.IsEnabled = ( this.itemsLoaded == true ) && ( this.IsMessageShown == false );

			this.moveUpMenuItem.IsEnabled = this.CanMoveUp;
			this.moveDownMenuItem.IsEnabled = this.CanMoveDown;
			this.deleteMenuItem.IsEnabled = this.DeleteButton.IsEnabled;
			this.newMenuItem.IsEnabled = this.AddButton.IsEnabled;
			this.saveMenuItem.IsEnabled = this.SaveButton.IsEnabled;
			this.editMenuItem.IsEnabled = this.EditButton.IsEnabled;
		}



		private void SelectItem( HeaderItemViewModel item )
		{
			// Clearing first makes the new item the only selection, even when several rows were
			// selected before.
			this.itemList.SelectedItems.Clear();

			this.itemList.SelectedItem = item;
			this.itemList.ScrollIntoView( item );

			this.UpdateCommandStates();
		}



		private void SelectItems( HeaderItemViewModel[] selection )
		{
			this.itemList.SelectedItems.Clear();

			int index = 0;

			while( index < selection.Length )
			{
				HeaderItemViewModel item = selection[ index ];

				this.itemList.SelectedItems.Add( item );
				index++;
			}

			if( selection.Length > 0 )
			{
				this.itemList.ScrollIntoView( selection[ 0 ] );
			}

			this.UpdateCommandStates();
		}



		private void OnWindowPreviewKeyDown( object sender, System.Windows.Input.KeyEventArgs e )
		{
			if( TryHandleShortcut( e, System.Windows.Input.Key.Insert, System.Windows.Input.ModifierKeys.None, this.AddItem ) == true )
			{
				return;
			}

			if( TryHandleShortcut( e, System.Windows.Input.Key.F2, System.Windows.Input.ModifierKeys.None, this.EditItem ) == true )
			{
				return;
			}

			if( TryHandleShortcut( e, System.Windows.Input.Key.Delete, System.Windows.Input.ModifierKeys.None, this.DeleteItems ) == true )
			{
				return;
			}

			if( TryHandleShortcut( e, System.Windows.Input.Key.Up, System.Windows.Input.ModifierKeys.Control, this.MoveUp ) == true )
			{
				return;
			}

			if( TryHandleShortcut( e, System.Windows.Input.Key.Down, System.Windows.Input.ModifierKeys.Control, this.MoveDown ) == true )
			{
				return;
			}

			if( TryHandleShortcut( e, System.Windows.Input.Key.S, System.Windows.Input.ModifierKeys.Control, this.Save ) == true )
			{
				return;
			}

			if( TryHandleShortcut( e, System.Windows.Input.Key.Escape, System.Windows.Input.ModifierKeys.None, this.Cancel ) == true )
			{
				return;
			}
		}



		private static bool TryHandleShortcut( System.Windows.Input.KeyEventArgs e, System.Windows.Input.Key key, System.Windows.Input.ModifierKeys modifiers, System.Action action )
		{
			// While Alt is held, WPF reports Key.System and puts the real key in SystemKey, so the
			// real key is used for the comparison.
			System.Windows.Input.Key pressed = ( e.Key != System.Windows.Input.Key.System ) ? e.Key : e.SystemKey;

			// The modifiers must match exactly. For example, Ctrl+Shift+S does not count as
			// Ctrl+S, and Delete with Ctrl held is ignored.
			if( modifiers != System.Windows.Input.Keyboard.Modifiers )
			{
				return false;
			}

			if( key != pressed )
			{
				return false;
			}

			// Marking the key as handled stops it from reaching the list control, so Delete or
			// Ctrl+Up does not also act inside the list.
			e.Handled = true;
			action();

			return true;
		}



		private static HeaderSetting CloneSetting( HeaderSetting setting )
		{
			// This is a shallow, field-by-field copy of the four properties, and the strings are
			// shared.
			return new HeaderSetting()
			{
				Enabled = setting.Enabled,
				Name = setting.Name,
				Description = setting.Description,
				Header = setting.Header
			};
		}



		/// <summary>
		/// This becomes true only after the first reply has filled the list, and nothing sets it
		/// back to false. Together with the message panel, it gates every command.
		/// </summary>
		private bool itemsLoaded;
		private readonly EventRelay eventRelay;
		private readonly System.Collections.ObjectModel.ObservableCollection<HeaderItemViewModel> items = new System.Collections.ObjectModel.ObservableCollection<HeaderItemViewModel>();



		private void OnWindowLoaded( object sender, System.Windows.RoutedEventArgs e )
		{
			this.LoadItems();
		}



		private void OnWindowClosed( object sender, System.EventArgs e )
		{
			// Removing both relay handlers stops a later Opened event or a late list reply from
			// calling into the closed window.
			this.DetachEvents();
		}



		private void OnSelectionChanged( object sender, System.Windows.Controls.SelectionChangedEventArgs e )
		{
			this.UpdateCommandStates();
		}



		private void OnItemDoubleClick( object sender, System.Windows.Input.MouseButtonEventArgs e )
		{
			this.EditItem();
		}



		private void OnAddButtonClick( object sender, System.Windows.RoutedEventArgs e )
		{
			this.AddItem();
		}



		private void OnEditButtonClick( object sender, System.Windows.RoutedEventArgs e )
		{
			this.EditItem();
		}



		private void OnDeleteButtonClick( object sender, System.Windows.RoutedEventArgs e )
		{
			this.DeleteItems();
		}



		private void OnSaveButtonClick( object sender, System.Windows.RoutedEventArgs e )
		{
			this.Save();
		}



		private void OnNewMenuItemClick( object sender, System.Windows.RoutedEventArgs e )
		{
			this.AddItem();
		}



		private void OnEditMenuItemClick( object sender, System.Windows.RoutedEventArgs e )
		{
			this.EditItem();
		}



		private void OnDeleteMenuItemClick( object sender, System.Windows.RoutedEventArgs e )
		{
			this.DeleteItems();
		}



		private void OnMoveUpMenuItemClick( object sender, System.Windows.RoutedEventArgs e )
		{
			this.MoveUp();
		}



		private void OnMoveDownMenuItemClick( object sender, System.Windows.RoutedEventArgs e )
		{
			this.MoveDown();
		}



		private void OnSaveMenuItemClick( object sender, System.Windows.RoutedEventArgs e )
		{
			this.Save();
		}



		private void OnCloseMenuItemClick( object sender, System.Windows.RoutedEventArgs e )
		{
			this.CloseWithResult( false );
		}



		private void LoadIfNeeded()
		{
			// This prevents a reload once the rules are loaded, so a later relay Opened event does
			// not discard the user's unsaved edits.
			if( this.itemsLoaded == false )
			{
				this.LoadItems();
			}
		}



		private void Cancel()
		{
			this.CloseWithResult( false );
		}



		private int IndexOfItem( HeaderItemViewModel item )
		{
			return this.items.IndexOf( item );
		}
	}
}
