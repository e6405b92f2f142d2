/*
 * Lets the user pick a folder on a drive from a tree. Root folders are listed when the window
 * loads, and a group's subfolders are listed the first time it is expanded, through asynchronous
 * manager calls whose completion events come back through RunOnUiThread. Only one subfolder
 * listing runs at a time, tracked by mLoadingNode. The initial path is opened step by step: the
 * matching root is selected and loaded, and each finished load selects and loads the next child on
 * the path. The path box mirrors the selected node, and OK and Edit are enabled only when a real
 * node is selected and nothing is loading.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using tntdrive_ui_wpf;

namespace App
{
  sealed partial class FolderBrowserWindow : DialogWindowBase
  {
    /// <summary>
    /// Bound as the tree's ItemsSource; it is cleared and refilled each time a root listing ends,
    /// including a failed one.
    /// </summary>
    readonly ObservableCollection<TreeNode> mRootItems = new ObservableCollection<TreeNode>();
    readonly EventRelay mManager;
    readonly string mDriveId;
    readonly KeyValuePath mInitialPath;

    /// <summary>
    /// Set only through SelectNode, so it is never a placeholder; it drives the path box, the
    /// buttons and the walk down the initial path.
    /// </summary>
    TreeNode mSelectedNode;
    /// <summary>
    /// Non-null while a group's children are being listed; LoadFolder refuses to start another load
    /// until EndLoadFolder clears it.
    /// </summary>
    GroupNode mLoadingNode;

    public FolderBrowserWindow(EventRelay manager, string driveId, KeyValuePath initialPath)
    {
      InitializeComponent();

      mManager = manager;
      mDriveId = driveId;
      // A null initial path is replaced by a parsed one, so later code reads Head, Tail and
      // FullPath without null checks.
      mInitialPath = initialPath ?? KeyValuePath.Parse(string.Empty);

      folderTree.ItemsSource = mRootItems;

      // With nothing selected yet, CanAccept is false, so both buttons start disabled.
      UpdateButtons();

      Loaded += delegate { Window_Loaded(); };
      Closing += delegate { Window_Closing(); };
      // Registered on the tree, so Expanded events bubbling up from nested items are caught as
      // well.
      folderTree.AddHandler(TreeViewItem.ExpandedEvent, new RoutedEventHandler(FolderTree_Expanded));
      folderTree.SelectedItemChanged += FolderTree_SelectedItemChanged;

      OkButton.Click += delegate { OnAccept(); };
      editButton.Click += delegate { EditClicked(); };
    }

    /// <summary>
    /// Parsed from the text box at call time, so it reflects any text the user typed, not only the
    /// selected node's label.
    /// </summary>
    public KeyValuePath PathFromText => KeyValuePath.Parse(pathBox.Text);
    protected override string HelpUrl => Messages.Titles.Title;
    protected override bool HandlesEnterKey => true;

    void FolderTree_Expanded(object sender, RoutedEventArgs e)
    {
      TreeViewItem item;
      GroupNode group;

      item = (e.OriginalSource as TreeViewItem);
      if (item == null)
      {
        return;
      }

      group = (item.DataContext as GroupNode);
      if (group == null)
      {
        return;
      }

      if (group.Active)
      {
        return;
      }

      // Only a group holding just a placeholder is still unloaded; a failed load leaves that state
      // behind, so expanding the group again retries.
      if (group.Children.Count != 1 || !(group.Children[0] is PlaceholderNode))
      {
        return;
      }

      LoadFolder(group);
    }

    protected override void OnAccept()
    {
      if (CanAccept())
      {
        CloseWithResult(true);
      }
    }

    void EditClicked()
    {
      // Editing applies only to groups; after an accepted edit the group is listed again so its
      // children show the change.
      var node = mSelectedNode as GroupNode;
      if (node == null)
      {
        return;
      }
      var dlg = new NameEditDialog(mManager, mDriveId, PathFromText);
      dlg.Owner = this;
      if (dlg.ShowDialog().GetValueOrDefault())
      {
        ReloadFolder(node);
      }
    }

    void Window_Loaded()
    {
      // Subscribing before the call ensures that a completion raised during ListRootFolders is not
      // missed.
      mManager.RootFoldersListed += Manager_RootFoldersListed;

      SetLoadingState(true);
      SetStatus(Strings.GetText(StringTable.Get(28484)));

      try
      {
        mManager.ListRootFolders(mDriveId);
      }
      catch (Exception ex)
      {
        // A synchronous failure is turned into an error document, so the same end path
        // unsubscribes, re-enables the UI and reports it.
        EndLoadRoots(CreateError(Strings.GetFormattedText(StringTable.Get(28533), new object[] { ex.Message })));
      }
    }

    void Manager_RootFoldersListed(object sender, ProgressEventArgs e)
    {
      RunOnUiThread(() => EndLoadRoots(e.Details));
    }

    void EndLoadRoots(StatusDocument result)
    {
      // Unsubscribing first makes each request end only once.
      mManager.RootFoldersListed -= Manager_RootFoldersListed;

      SetLoadingState(false);
      SetStatus(null);
      mRootItems.Clear();

      if (!result.Status.Enabled)
      {
        ShowError(Strings.GetText(StringTable.Get(27877)), result.Status);
        return;
      }

      foreach (var item in result.Items)
      {
        mRootItems.Add(new RootNode(item));
      }

      // SelectInitialRoot may start a folder load, which disables the tree again until
      // EndLoadFolder runs.
      SelectInitialRoot();

      ScrollToSelection();
      folderTree.Focus();
    }

    void FolderTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
    {
      var node = e.NewValue as TreeNode;
      // Selecting a placeholder is ignored, so the previous selection and path box stay as they
      // were.
      if (node != null && !node.IsPlaceholder)
      {
        SelectNode(node);
      }
    }

    void LoadFolder(GroupNode node)
    {
      if (node == null || mLoadingNode != null)
      {
        return;
      }

      mManager.FoldersListed += Manager_FoldersListed;

      mLoadingNode = node;
      // The single placeholder shows while loading; ListFolders is given the node's label, which
      // CombinePath built as the full path.
      node.Children.Clear();
      node.Children.Add(new PlaceholderNode());
      SetLoadingState(true);
      SetStatus(Strings.GetFormattedText(StringTable.Get(27819), new object[] { node.Label }));

      try
      {
        mManager.ListFolders(mDriveId, KeyValuePath.Parse(node.Label));
      }
      catch (Exception ex)
      {
        EndLoadFolder(CreateError(Strings.GetFormattedText(StringTable.Get(27726), new object[] { ex.Message })));
      }
    }

    void Manager_FoldersListed(object sender, ProgressEventArgs e)
    {
      RunOnUiThread(() => EndLoadFolder(e.Details));
    }

    void EndLoadFolder(StatusDocument result)
    {
      GroupNode node;

      // mLoadingNode is taken and cleared before anything else, because SelectInitialChild below
      // may start the next load. If it is already null, for example after Window_Closing, the
      // result is dropped.
      mManager.FoldersListed -= Manager_FoldersListed;

      node = mLoadingNode;
      mLoadingNode = null;
      SetLoadingState(false);
      SetStatus(null);

      if (node == null)
      {
        return;
      }

      node.Children.Clear();
      if (!result.Status.Enabled)
      {
        // Restoring the placeholder keeps the group in the unloaded state that FolderTree_Expanded
        // checks for.
        node.Children.Add(new PlaceholderNode());
        ShowError(Strings.GetFormattedText(StringTable.Get(28061), new object[] { node.Label }), result.Status);
        return;
      }

      // Only entries ending in the separator count as folders; trimmed empty names are skipped.
      foreach (var item in result.Items.Where(PathHelper.EndsWithSeparator))
      {
        var name = PathHelper.TrimSeparators(item);
        if (!string.IsNullOrEmpty(name))
        {
          node.Children.Add(new FolderNode(name, CombinePath(node.Label, name)));
        }
      }

      // Marking the group Active stops FolderTree_Expanded from listing it again.
      node.Active = true;
      // The walk continues only while this node is still the selection and lies on the initial
      // path.
      if (IsOnInitialPath(node))
      {
        SelectInitialChild();
        ScrollToSelection();
      }
      folderTree.Focus();
    }

    void ReloadFolder(GroupNode node)
    {
      if (node == null)
      {
        return;
      }

      // Active stays cleared during the reload: success sets it again, while failure leaves the
      // node unloaded so a later expand retries.
      node.Active = false;
      node.Selected = true;
      LoadFolder(node);
    }

    void Window_Closing()
    {
      // Clearing mLoadingNode makes any end call still queued on the UI thread drop its result.
      mManager.RootFoldersListed -= Manager_RootFoldersListed;
      mManager.FoldersListed -= Manager_FoldersListed;
      mLoadingNode = null;
      SetStatus(null);
    }

    void UpdateButtons()
    {
      bool isEnabled = CanAccept();
      OkButton.IsEnabled = isEnabled;
      editButton.IsEnabled = isEnabled;
    }

    bool CanAccept()
    {
      return mSelectedNode != null && !mSelectedNode.IsPlaceholder;
    }

    void SetStatus(string text)
    {
      statusText.Text = text ?? string.Empty;
    }

    void ShowError(string message, ServerStatus status)
    {
      // The message and the server's description are joined by a text taken from the string table.
      MessageBoxHelper.ShowMessage(this, message + StringTable.Get(21131) + status.Description, Title, MessageBoxButton.OK, MessageBoxImage.Exclamation);
    }

    /// <summary>
    /// Roots are matched to the path head ignoring case. With no tail, only the root is selected;
    /// otherwise it is loaded, and EndLoadFolder continues the walk through IsOnInitialPath.
    /// </summary>
    void SelectInitialRoot()
    {
      if (string.IsNullOrEmpty(mInitialPath.Head))
      {
        return;
      }

      foreach (var root in mRootItems.OfType<RootNode>())
      {
        if (StringExtensions.EqualsIgnoreCase(root.Name, mInitialPath.Head))
        {
          SelectNode(root);
          if (string.IsNullOrEmpty(mInitialPath.Tail))
          {
            break;
          }

          LoadFolder(root);
          root.Selected = true;
          return;
        }
      }
    }

    /// <summary>
    /// One step of the walk. For a trimmed path "r/a/b" under a loaded node labelled "r", child
    /// "r/a" is selected and, as 5 &gt; 3, loaded. On the next step "r/a/b" is selected and, with
    /// equal lengths, the walk stops. If no child matches, the selection stays on the Active parent
    /// and the walk ends.
    /// </summary>
    void SelectInitialChild()
    {
      if (string.IsNullOrEmpty(mInitialPath.Tail))
      {
        return;
      }

      var parent = mSelectedNode as GroupNode;
      if (parent == null)
      {
        return;
      }

      var fullPath = PathHelper.TrimSeparators(mInitialPath.FullPath);
      foreach (var child in parent.Children.OfType<FolderNode>())
      {
        // Prefix match on the label up to a separator picks the child lying on the initial path,
        // for example "a/b" for the path "a/b/c" but not for "a/bc".
        if (StringExtensions.StartsWithIgnoreCase(fullPath + PathHelper.PathSeparator, child.Label + PathHelper.PathSeparator))
        {
          SelectNode(child);
          break;
        }
      }

      var selected = mSelectedNode as GroupNode;
      if (selected == null)
      {
        return;
      }

      if (selected.Active || fullPath.Length <= selected.Label.Length)
      {
        return;
      }

      LoadFolder(selected);
      selected.Selected = true;
    }

    bool IsOnInitialPath(GroupNode node)
    {
      if (mSelectedNode != node)
      {
        return false;
      }

      if (string.IsNullOrEmpty(mInitialPath.Tail))
      {
        return false;
      }

      var str = PathHelper.TrimSeparators(mInitialPath.FullPath);
      // The node must be shorter than the full path, so the final folder of the path is not loaded
      // again.
      return str.Length > node.Label.Length && StringExtensions.StartsWithIgnoreCase(str, node.Label);
    }

    void SelectNode(TreeNode node)
    {
      if (node == null || node.IsPlaceholder)
      {
        return;
      }

      // The previous node is collapsed when another is chosen, so only the branch leading to the
      // current selection stays open.
      if (mSelectedNode != null && mSelectedNode != node)
      {
        mSelectedNode.Expanded = false;
      }

      mSelectedNode = node;
      mSelectedNode.Expanded = true;
      pathBox.Text = node.Label;
      UpdateButtons();
    }

    void SetLoadingState(bool loading)
    {
      pathBox.IsEnabled = !loading;
      folderTree.IsEnabled = !loading;
      // When loading ends, the buttons return to what CanAccept allows, not simply to enabled.
      if (!loading)
      {
        UpdateButtons();
        return;
      }

      OkButton.IsEnabled = false;
      editButton.IsEnabled = false;
    }

    void ScrollToSelection()
    {
      // UpdateLayout generates the containers for newly added items. The second try at ContextIdle
      // runs after pending layout and rendering, in case the container did not exist yet.
      folderTree.UpdateLayout();
      BringSelectedIntoView();
      Dispatcher.BeginInvoke(new Action(BringSelectedIntoView), DispatcherPriority.ContextIdle);
    }

    void BringSelectedIntoView()
    {
      if (mSelectedNode == null)
      {
        return;
      }

      var treeViewItem = FindContainer(folderTree, mSelectedNode);
      if (treeViewItem == null)
      {
        return;
      }

      treeViewItem.BringIntoView();
      treeViewItem.Focus();
    }

    /// <summary>
    /// ContainerFromItem searches only the direct items of one control, so each realized child
    /// container is searched in turn. UpdateLayout on a child generates its containers first.
    /// Unrealized branches are not searched, and null is returned.
    /// </summary>
    static TreeViewItem FindContainer(ItemsControl itemsControl, object objectToFind)
    {
      var containerFromItem = itemsControl.ItemContainerGenerator.ContainerFromItem(objectToFind) as TreeViewItem;
      if (containerFromItem != null)
      {
        return containerFromItem;
      }

      foreach (object objItem in itemsControl.Items)
      {
        var childContainer = itemsControl.ItemContainerGenerator.ContainerFromItem(objItem) as TreeViewItem;
        if (childContainer != null)
        {
          childContainer.UpdateLayout();
          var tvItem = FindContainer(childContainer, objectToFind);
          if (tvItem != null)
          {
            return tvItem;
          }
        }
      }
      return null;
    }

    static StatusDocument CreateError(string message)
    {
      // Items is left unset; both end methods return on a disabled status before reading it.
      return new StatusDocument { Status = new ServerStatus { Enabled = false, Description = message } };
    }

    /// <summary>
    /// A parent that trims to empty yields just the child name; otherwise the two are joined with
    /// one separator.
    /// </summary>
    static string CombinePath(string parent, string name)
    {
      var parentPath = PathHelper.TrimSeparators(parent);
      var childName = PathHelper.TrimSeparators(name);
      if (string.IsNullOrEmpty(parentPath))
      {
        return childName;
      }

      return parentPath + PathHelper.PathSeparator + childName;
    }
  }
}
