/*
 * Code-behind for a dialog that edits a list of entries held by an EntryListViewModel. Buttons,
 * context-menu entries and keyboard shortcuts route to a small set of private command methods.
 * These call the view model, and the ones that change the list then copy the view model's
 * selection back into the ListBox. Selection changes made by the user flow the other way through
 * ApplySelection. The handlingSelectionChanged flag keeps the two directions from feeding each
 * other.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace App;

/// <summary>
/// Interaction logic for ItemListWindow.xaml
/// </summary>
internal sealed partial class ItemListWindow : DialogWindowBase
{
    private readonly EntryListViewModel viewModel;

    /// <summary>
    /// True only while UpdateSelection rewrites the ListBox selection; ApplySelection checks it so
    /// those programmatic changes are not sent back to the view model.
    /// </summary>
    private bool handlingSelectionChanged;

    protected override string HelpUrl => Messages.Captions.Caption;

    private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        ApplySelection();
    }

    private void ListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        EditEventCommand();
    }

    private void AddButton_Click(object sender, RoutedEventArgs e)
    {
        AddCommand();
    }

    private void EditButton_Click(object sender, RoutedEventArgs e)
    {
        EditEventCommand();
    }

    private void RemoveButton_Click(object sender, RoutedEventArgs e)
    {
        RemoveCommand();
    }

    private void MoreButton_Click(object sender, RoutedEventArgs e)
    {
        ShowMoreMenu();
    }

    private void SaveButton_Click(object sender, RoutedEventArgs e)
    {
        SaveCommand();
    }

    public ItemListWindow(EntryListViewModel viewModel)
    {
        InitializeComponent();
        DataContext = this.viewModel = viewModel;
        WindowSnapper.Attach(this, true, true);

        // InitializeComponent has to run before this, so the named controls exist when their
        // handlers are attached.
        this.ComponentInitialize();
    }

    private void ComponentInitialize()
    {
        ItemList.SelectionChanged += ListBox_SelectionChanged;
        ItemList.MouseDoubleClick += ListBox_MouseDoubleClick;

        AddButton.Click += AddButton_Click;
        EditButton.Click += EditButton_Click;
        DeleteButton.Click += RemoveButton_Click;
        MoreButton.Click += MoreButton_Click;
        SaveButton.Click += SaveButton_Click;

        // PreviewKeyDown tunnels down from the window, so shortcuts are seen before the focused
        // control, such as the ListBox, handles the same keys.
        PreviewKeyDown += Window_PreviewKeyDown;

        InitializeListContextMenu();
    }

    private void InitializeListContextMenu()
    {
        AddMenuItem.Click += AddContextMenuEntry_Click;
        EditMenuItem.Click += EditContextMenuEntry_Click;
        DeleteMenuItem.Click += RemoveContextMenuEntry_Click;
        MoveUpMenuItem.Click += MoveUpContextMenuEntry_Click;
        MoveDownMenuItem.Click += MoveDownContextMenuEntry_Click;
        IndentMenuItem.Click += ImportContextMenuEntry_Click;
        OutdentMenuItem.Click += ExportContextMenuEntry_Click;
        SaveMenuItem.Click += SaveContextMenuEntry_Click;
        CancelMenuItem.Click += CancelContextMenuEntry_Click;
        MoreAddMenuItem.Click += ImportContextMenuEntry_Click;
        MoreEditMenuItem.Click += ExportContextMenuEntry_Click;
        MoreMoveMenuItem.Click += MoveUpContextMenuEntry_Click;
        MoreDeleteMenuItem.Click += MoveDownContextMenuEntry_Click;
    }

    private void AddContextMenuEntry_Click(object sender, RoutedEventArgs e)
    {
        AddCommand();
    }

    private void EditContextMenuEntry_Click(object sender, RoutedEventArgs e)
    {
        EditEventCommand();
    }

    private void ImportContextMenuEntry_Click(object sender, RoutedEventArgs e)
    {
        ImportCommand();
    }

    private void ExportContextMenuEntry_Click(object sender, RoutedEventArgs e)
    {
        ExportCommand();
    }

    private void SaveContextMenuEntry_Click(object sender, RoutedEventArgs e)
    {
        SaveCommand();
    }

    private void CancelContextMenuEntry_Click(object sender, RoutedEventArgs e)
    {
        CloseWithResult(false);
    }

    private void MoveUpContextMenuEntry_Click(object sender, RoutedEventArgs e)
    {
        MoveUpCommand();
    }

    private void MoveDownContextMenuEntry_Click(object sender, RoutedEventArgs e)
    {
        MoveDownCommand();
    }

    private void RemoveContextMenuEntry_Click(object sender, RoutedEventArgs e)
    {
        RemoveCommand();
    }

    private void AddCommand()
    {
        // Afterwards UpdateSelection copies whatever selection the view model now holds into the
        // ListBox and scrolls to it.
        viewModel.AddItem(this);
        UpdateSelection();
    }

    private void EditEventCommand()
    {
        // Unlike the list-changing commands, no resync follows, so the ListBox keeps its current
        // selection.
        viewModel.EditItem(this);
    }

    private void RemoveCommand()
    {
        viewModel.RemoveSelected();
        UpdateSelection();
    }

    private void MoveUpCommand()
    {
        viewModel.MoveUp();
        UpdateSelection();
    }

    private void MoveDownCommand()
    {
        viewModel.MoveDown();
        UpdateSelection();
    }

    private void ImportCommand()
    {
        viewModel.ImportFromFile(this);
        UpdateSelection();
    }

    private void ExportCommand()
    {
        viewModel.ExportToFile(this);
    }

    private void SaveCommand()
    {
        // Apply runs before the dialog closes, so if Apply throws, the window stays open and no
        // result is set.
        viewModel.Apply();
        CloseWithResult(true);
    }

    private void CancelCommand()
    {
        CloseWithResult(false);
    }

    private void ShowMoreMenu()
    {
        // A left click does not open a ContextMenu by itself, so the button's menu is opened here
        // directly below the button.
        ContextMenu menu = MoreButton.ContextMenu;
        menu.PlacementTarget = MoreButton;
        menu.Placement = PlacementMode.Bottom;
        menu.IsOpen = true;
    }

    private void ApplySelection()
    {
        // Ignores the selection events raised by UpdateSelection's own Clear and Add calls.
        if (handlingSelectionChanged)
            return;

        // Sends a snapshot array of every selected row in SelectedItems order; the cast requires
        // each row to be an EntryItem.
        viewModel.SetSelection(ItemList.SelectedItems.Cast<EntryItem>().ToArray());
    }

    private void UpdateSelection()
    {
        try
        {
            // Clear and each Add raise SelectionChanged. Without the flag, ApplySelection would
            // push each partial selection back, for example an empty one right after Clear, and
            // overwrite the view model's selection while this loop reads it.
            handlingSelectionChanged = true;

            ItemList.SelectedItems.Clear();

            foreach (var item in viewModel.SelectedItems)
            {
                ItemList.SelectedItems.Add(item);
            }

            if (viewModel.SelectedItems.Length > 0)
            {
                // Only the first selected item is scrolled into view; with an empty selection
                // nothing scrolls.
                ItemList.ScrollIntoView(viewModel.SelectedItems[0]);
            }
        }
        finally
        {
            // Reset in finally so that an exception while adding items does not leave
            // ApplySelection disabled for good.
            handlingSelectionChanged = false;
        }
    }

    private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        // Checks run in order and stop at the first match. Each binding needs the exact modifier
        // set, so Ctrl+Shift+Up does not trigger MoveUp.
        if (HandleShortcut(e, Key.Insert, ModifierKeys.None, AddCommand))
            return;

        if (HandleShortcut(e, Key.F2, ModifierKeys.None, EditEventCommand))
            return;

        if (HandleShortcut(e, Key.Delete, ModifierKeys.None, RemoveCommand))
            return;

        if (HandleShortcut(e, Key.Up, ModifierKeys.Control, MoveUpCommand))
            return;

        if (HandleShortcut(e, Key.Down, ModifierKeys.Control, MoveDownCommand))
            return;

        if (HandleShortcut(e, Key.I, ModifierKeys.Control, ImportCommand))
            return;

        if (HandleShortcut(e, Key.E, ModifierKeys.Control, ExportCommand))
            return;

        if (HandleShortcut(e, Key.S, ModifierKeys.Control, SaveCommand))
            return;

        HandleShortcut(e, Key.Escape, ModifierKeys.None, CancelCommand);
    }

    private static bool HandleShortcut(KeyEventArgs e, Key key, ModifierKeys modifiers, Action action)
    {
        // With Alt held, WPF reports Key.System and puts the real key in SystemKey. For example,
        // Alt+F2 yields F2 here, which then fails the modifier check.
        Key pressedKey = e.Key == Key.System ? e.SystemKey : e.Key;

        if (key != pressedKey)
            return false;

        // Modifiers are compared for equality, not inclusion.
        if (modifiers != Keyboard.Modifiers)
            return false;

        // The key is marked handled before the action runs, so it does not also reach the focused
        // control, for example Ctrl+Up moving focus inside the ListBox.
        e.Handled = true;
        action();
        return true;
    }
}
