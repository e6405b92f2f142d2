/*
 * Keeps an editable, ordered list of profile wrappers for a grid, together with the current
 * multi-selection, and turns user actions into changes to that list. Profiles come in through the
 * constructor or file import, each rebuilt from its own XML text. They go out through Entries,
 * file export or Apply, which hands the whole list to the relay. Every selection change passes
 * through SetSelection, which drops unlisted items and then raises change notifications and a
 * command requery, so the Can* and Has* properties are read again.
 */
#pragma warning disable 1591

namespace App {
    
    
    /// <summary>Обгортка профілю для відображення.</summary>
    internal sealed class ItemViewModel {
        
        /// <summary>Профіль.</summary>
        private readonly BatchItem item;
        
        /// <summary>
        /// Read-only wrapper that forwards Label, Title and IsActive to the profile it was given
        /// and shows Title as its text; it keeps that reference and holds no state of its own.
        /// </summary>
        public ItemViewModel(BatchItem item) {
            this.item = item;
        }
        
        /// <summary>Мітка профілю.</summary>
        public string Label {
            get {
                return this.item.Label;
            }
        }
        
        /// <summary>Назва профілю.</summary>
        public string Title {
            get {
                return this.item.Title;
            }
        }
        
        /// <summary>Чи профіль активний.</summary>
        public bool IsActive {
            get {
                return this.item.IsActive;
            }
        }
        
        /// <summary>Повертає назву профілю.</summary>
        public override string ToString() {
            return this.Title;
        }
    }
    
    
    /// <summary>Повертає рядок опису переліка.</summary>
    internal sealed class IndexedName {
        
        /// <summary>Номер переліка.</summary>
        private readonly int index;
        
        /// <summary>Опис переліка.</summary>
        private readonly string displayName;
        
        /// <summary>
        /// The display name is looked up once by index from DriveTypeNames.Instance and stored
        /// here, so Index, DisplayName and ToString only read the stored values afterwards.
        /// </summary>
        public IndexedName(int index) {
            this.index = index;
            this.displayName = DriveTypeNames.Instance[index];
        }
        
        /// <summary>Номер переліка.</summary>
        public int Index {
            get {
                return this.index;
            }
        }
        
        /// <summary>Опис переліка.</summary>
        public string DisplayName {
            get {
                return this.displayName;
            }
        }
        
        public override string ToString() {
            return this.DisplayName;
        }
    }
    
    /// <summary>Зв&apos;язує сітку зі списком профілів.</summary>
    internal sealed class EntryListViewModel : NotifyBase {
        
        /// <summary>Отримувач профілів.</summary>
        private readonly EventRelay relay;
        
        /// <summary>Чи обмежено керування списком.</summary>
        private readonly bool isRestricted;
        
        /// <summary>Список профілів.</summary>
        private readonly global::System.Collections.ObjectModel.ObservableCollection<EntryItem> items;
        
        /// <summary>Вибрані профілі.</summary>
        private EntryItem[] selection = new EntryItem[0];
        
        /// <summary>
        /// A null entries array is treated as empty. Each profile is passed through CreateEntry,
        /// which rebuilds it from its XML form before wrapping, so the list holds objects built
        /// from the caller's profiles rather than the same references. isRestricted is fixed for
        /// the life of the model and decides EditVisibility and CanExportSelected.
        /// </summary>
        public EntryListViewModel(EventRelay relay, BatchItem[] entries, bool isRestricted) {
            this.relay = relay;
            this.isRestricted = isRestricted;
            BatchItem[] source = entries;
            if ((entries == null)) {
                source = new BatchItem[0];
            }
            // Lazy delegate cache: the static slot is read, and the delegate is built and stored
            // only on first use; later calls reuse it. The same pattern repeats in the methods
            // below.
            global::System.Func<BatchItem, EntryItem> toEntry = EntryListViewModel.DelegateCache.ToEntryCache;
            if ((toEntry == null)) {
                toEntry = new global::System.Func<BatchItem, EntryItem>(EntryListViewModel.DelegateCache.Instance.CreateEntry);
                EntryListViewModel.DelegateCache.ToEntryCache = toEntry;
            }
            this.items = new global::System.Collections.ObjectModel.ObservableCollection<EntryItem>(global::System.Linq.Enumerable.Select<BatchItem, EntryItem>(source, toEntry));
        }
        
        /// <summary>Список профілів.</summary>
        public global::System.Collections.ObjectModel.ObservableCollection<EntryItem> Items {
            get {
                return this.items;
            }
        }
        
        /// <summary>Вибрані профілі.</summary>
        public EntryItem[] SelectedItems {
            get {
                // The field array itself is returned, not a copy; SetSelection always assigns a
                // new array instead of changing this one in place.
                return this.selection;
            }
        }
        
        /// <summary>Чи вибрано один профіль.</summary>
        public bool HasSingleSelection {
            get {
                return (1 == this.selection.Length);
            }
        }
        
        /// <summary>Чи вибрано щонайменше один профіль.</summary>
        public bool HasSelection {
            get {
                return (this.selection.Length != 0);
            }
        }
        
        /// <summary>Чи можна посунути вибрані профілі вгору.</summary>
        public bool CanMoveUp {
            get {
                // Uses the sorted indices of selected items that are still listed, and is true
                // only when the lowest index is above 0, so every selected item has a row above
                // it. Example: rows 0 and 3 selected gives false; rows 1 and 3 give true. The
                // empty flag keeps indices[0] from being read on an empty array.
                int[] indices = this.GetSelectedIndices();
                int empty;
                if ((indices.Length != 0)) {
                    empty = 0;
                }
                else {
                    empty = 1;
                }
                return ((empty == 0) 
                            && (indices[0] > 0));
            }
        }
        
        /// <summary>Чи можна посунути вибрані профілі вниз.</summary>
        public bool CanMoveDown {
            get {
                // True only when the highest selected index is below Count - 1. Example: with 5
                // items and rows 2 and 4 selected, 4 < 4 is false, so nothing moves.
                int[] indices = this.GetSelectedIndices();
                int empty;
                if ((indices.Length != 0)) {
                    empty = 0;
                }
                else {
                    empty = 1;
                }
                return ((empty == 0) 
                            && (indices[indices.Length - 1] < (this.Items.Count - 1)));
            }
        }
        
        /// <summary>Чи можна експортувати вибрані профілі.</summary>
        public bool CanExportSelected {
            get {
                // Export needs both an unrestricted model and at least one selected profile.
                return ((this.isRestricted == false) 
                            && (true == this.HasSelection));
            }
        }
        
        /// <summary>Видимість кнопок редагування.</summary>
        public global::System.Windows.Visibility EditVisibility {
            get {
                if ((this.isRestricted == false)) {
                    return global::System.Windows.Visibility.Visible;
                }
                return global::System.Windows.Visibility.Collapsed;
            }
        }
        
        /// <summary>Повертає профілі.</summary>
        public BatchItem[] Entries {
            get {
                // Projects the wrappers to their current profile objects in list order. A new
                // array is built on every read, but the profiles in it are the same objects the
                // wrappers hold, not clones.
                global::System.Collections.ObjectModel.ObservableCollection<EntryItem> list = this.Items;
                global::System.Func<EntryItem, BatchItem> toValue = EntryListViewModel.DelegateCache.ToEntriesCache;
                if ((toValue == null)) {
                    toValue = new global::System.Func<EntryItem, BatchItem>(EntryListViewModel.DelegateCache.Instance.GetEntryValue);
                    EntryListViewModel.DelegateCache.ToEntriesCache = toValue;
                }
                return global::System.Linq.Enumerable.ToArray<BatchItem>(global::System.Linq.Enumerable.Select<EntryItem, BatchItem>(list, toValue));
            }
        }
        
        /// <summary>Вертає перший профіль, якщо вибрано
        /// один; або нульове посилання, якщо вибрано
        /// інакше.</summary>
        private EntryItem SingleSelection {
            get {
                // Returns null unless exactly one profile is selected, so callers must check
                // HasSingleSelection first, as EditItem does.
                if ((this.HasSingleSelection != true)) {
                    return null;
                }
                return this.selection[0];
            }
        }
        
        /// <summary>Встановлює список вибраних профілів.</summary>
        /// <param name="selected">Профілі.</param>
        public void SetSelection(EntryItem[] selected) {
            EntryListViewModel model = this;
            // A null argument counts as an empty selection. Null items and items not in Items are
            // dropped, and the rest keep their given order. Notifications are raised on every
            // call, even when the selection is unchanged.
            EntryItem[] source = selected;
            if ((selected == null)) {
                source = new EntryItem[0];
            }
            model.selection = global::System.Linq.Enumerable.ToArray<EntryItem>(global::System.Linq.Enumerable.Where<EntryItem>(source, new global::System.Func<EntryItem, bool>(this.IsListed)));
            this.NotifySelectionChanged();
        }
        
        /// <summary>Додає новий профіль.</summary>
        /// <param name="owner">Вікно-власник.</param>
        public void AddItem(global::System.Windows.Window owner) {
            // The editor gets null as the profile to edit and the current list for context. Only a
            // dialog result of true adds the profile; false or null cancels. The new wrapper holds
            // editor.Profile directly, without cloning, and becomes the only selected item.
            ProfileEditorViewModel editor = new ProfileEditorViewModel(null, this.Entries, this.isRestricted);
            global::System.Nullable<bool> result = new LoginWindow(editor) {Owner = owner}.ShowDialog();
            if ((result.GetValueOrDefault() != true)) {
                return;
            }
            EntryItem item = new EntryItem(editor.Profile);
            this.Items.Add(item);
            this.SetSelection(new EntryItem[] {
                        item});
        }
        
        /// <summary>Змінює вибраний профіль.</summary>
        /// <param name="owner">Вікно-власник.</param>
        public void EditItem(global::System.Windows.Window owner) {
            // Does nothing unless exactly one profile is selected. On accept, the wrapper's Entry
            // is replaced, which raises EntryItem's own notifications; the list position and the
            // selection stay the same.
            if ((this.HasSingleSelection != true)) {
                return;
            }
            ProfileEditorViewModel editor = new ProfileEditorViewModel(this.SingleSelection.Entry, this.Entries, this.isRestricted);
            if ((new LoginWindow(editor) {Owner = owner}.ShowDialog().GetValueOrDefault() != true)) {
                return;
            }
            this.SingleSelection.Entry = editor.Profile;
        }
        
        /// <summary>Видаляє вибрані профілі.</summary>
        public void RemoveSelected() {
            if ((this.HasSelection != true)) {
                return;
            }
            // The first selected index is read before anything is removed, because each removal
            // shifts later indices down. The selection is copied so the loop works on its own
            // array.
            int firstIndex = this.GetSelectedIndices()[0];
            EntryItem[] removed = global::System.Linq.Enumerable.ToArray<EntryItem>(this.selection);
            for (int i = 0; (i < removed.Length); i = (i + 1)) {
                EntryItem item = removed[i];
                this.Items.Remove(item);
            }
            // An emptied list gets an empty selection. Otherwise the item now at the old first
            // index is selected, or the last item if that index is past the end. Example: with 5
            // items and rows 1 and 3 removed, 3 remain and the former row 2 becomes selected;
            // removing only row 4 gives Min(4, 3) = 3.
            if ((this.Items.Count < 1)) {
                this.SetSelection(null);
                return;
            }
            this.SetSelection(new EntryItem[] {
                        this.Items[global::System.Math.Min(firstIndex, (this.Items.Count - 1))]});
        }
        
        /// <summary>Піднімає вибрані профілі угору.</summary>
        public void MoveUp() {
            if ((this.CanMoveUp != true)) {
                return;
            }
            // Items are moved in ascending index order so each item steps into a row that is
            // unselected or was just vacated. Example: rows 2 and 3 move 2→1, then 3→2, and keep
            // their order. Moving 3 first would swap it with row 2, and the second move would swap
            // them back. The selection is then set again to refresh notifications.
            EntryItem[] moved = this.GetSortedSelection();
            for (int i = 0; (i < moved.Length); i = (i + 1)) {
                EntryItem item = moved[i];
                int position = this.Items.IndexOf(item);
                this.Items.Move(position, (position - 1));
            }
            this.SetSelection(moved);
        }
        
        /// <summary>Спускає вибрані профілі вниз.</summary>
        public void MoveDown() {
            if ((this.CanMoveDown != true)) {
                return;
            }
            // The sorted selection is reversed so the highest row moves first, for the same reason
            // as in MoveUp. Example: in 4 items with rows 1 and 2 selected, 2→3 happens before
            // 1→2.
            EntryItem[] moved = global::System.Linq.Enumerable.ToArray<EntryItem>(global::System.Linq.Enumerable.Reverse<EntryItem>(this.GetSortedSelection()));
            for (int i = 0; (i < moved.Length); i = (i + 1)) {
                EntryItem item = moved[i];
                int position = this.Items.IndexOf(item);
                this.Items.Move(position, (position + 1));
            }
            this.SetSelection(moved);
        }
        
        /// <summary>Імпортує профілі з файлу.</summary>
        /// <param name="owner">Вікно-власник.</param>
        public void ImportFromFile(global::System.Windows.Window owner) {
            global::Microsoft.Win32.OpenFileDialog dialog = new global::Microsoft.Win32.OpenFileDialog() {Filter = global::tntdrive_ui_wpf.Strings.GetText(StringTable.Get(23856))};
            if ((dialog.ShowDialog(owner).GetValueOrDefault() != true)) {
                return;
            }
            try {
                // FilterIndex counts from 1. Index 2 selects the INI loader and any other value
                // the XML loader. Exceptions from reading, parsing or adding are caught and shown.
                // If loading throws, nothing is added, because AddImported only runs with a fully
                // loaded array.
                this.AddImported(((2 == dialog.FilterIndex) 
                            ? EntryListViewModel.LoadIni(dialog.FileName) : EntryListViewModel.LoadXml(dialog.FileName)));
            }
            catch (global::System.Exception ex) {
                EntryListViewModel.ShowError(owner, global::tntdrive_ui_wpf.Strings.GetText(StringTable.Get(17068)), ex);
            }
        }
        
        /// <summary>Експортує вибрані профілі до файлу.</summary>
        /// <param name="owner">Вікно-власник.</param>
        public void ExportToFile(global::System.Windows.Window owner) {
            // The guard is repeated here because this method can be called without checking
            // CanExportSelected.
            if ((this.CanExportSelected != true)) {
                return;
            }
            global::Microsoft.Win32.SaveFileDialog dialog = new global::Microsoft.Win32.SaveFileDialog() {Filter = global::tntdrive_ui_wpf.Strings.GetText(StringTable.Get(16984))};
            if ((dialog.ShowDialog(owner).GetValueOrDefault() != true)) {
                return;
            }
            try {
                // Only selected profiles are written, in the order of the selection array. Filter
                // index 2 writes the text form from FormatLine; any other index writes XML.
                // File.WriteAllText replaces an existing file, and any failure while building or
                // writing is shown to the user.
                EntryItem[] selected = this.selection;
                global::System.Func<EntryItem, BatchItem> toValue = EntryListViewModel.DelegateCache.ToEntriesForSaveCache;
                if ((toValue == null)) {
                    toValue = new global::System.Func<EntryItem, BatchItem>(EntryListViewModel.DelegateCache.Instance.GetEntryValueForSave);
                    EntryListViewModel.DelegateCache.ToEntriesForSaveCache = toValue;
                }
                BatchItem[] entries = global::System.Linq.Enumerable.ToArray<BatchItem>(global::System.Linq.Enumerable.Select<EntryItem, BatchItem>(selected, toValue));
                string content = ((2 == dialog.FilterIndex) 
                            ? EntryListViewModel.BuildText(entries) : EntryListViewModel.BuildXml(entries));
                global::System.IO.File.WriteAllText(dialog.FileName, content);
            }
            catch (global::System.Exception ex) {
                EntryListViewModel.ShowError(owner, global::tntdrive_ui_wpf.Strings.GetText(StringTable.Get(16913)), ex);
            }
        }
        
        /// <summary>Передає всі профілі ретранслятору.</summary>
        public void Apply() {
            // Sends every profile in list order, selected or not, as the live objects the wrappers
            // hold.
            this.relay.WriteProfiles(this.Entries);
        }
        
        /// <summary>Додає імпортовані профілі до списку й вибирає їх.</summary>
        /// <param name="entries">Профілі.</param>
        private void AddImported(BatchItem[] entries) {
            // Imported profiles are cloned, wrapped and appended at the end of the list. When any
            // were added they become the selection; an empty import leaves the selection as it
            // was.
            BatchItem[] source = entries;
            if ((entries == null)) {
                source = new BatchItem[0];
            }
            global::System.Func<BatchItem, EntryItem> toEntry = EntryListViewModel.DelegateCache.ToEntryFromEntriesCache;
            if ((toEntry == null)) {
                toEntry = new global::System.Func<BatchItem, EntryItem>(EntryListViewModel.DelegateCache.Instance.CreateEntryFromEntries);
                EntryListViewModel.DelegateCache.ToEntryFromEntriesCache = toEntry;
            }
            EntryItem[] added = global::System.Linq.Enumerable.ToArray<EntryItem>(global::System.Linq.Enumerable.Select<BatchItem, EntryItem>(source, toEntry));
            for (int i = 0; (i < added.Length); i = (i + 1)) {
                EntryItem item = added[i];
                this.Items.Add(item);
            }
            if ((added.Length == 0)) {
                return;
            }
            this.SetSelection(added);
        }
        
        /// <summary>Повертає відсортовані індекси вибраних профілів.</summary>
        private int[] GetSelectedIndices() {
            // Maps each selected item to its list index, drops the -1 that IndexOf gives for items
            // no longer listed, and sorts ascending. Example: selection [C, A, X] with A at 0, C
            // at 2 and X gone gives [0, 2].
            global::System.Collections.Generic.IEnumerable<int> indices = global::System.Linq.Enumerable.Select<EntryItem, int>(this.selection, new global::System.Func<EntryItem, int>(this.IndexOfItem));
            global::System.Func<int, bool> isValid = EntryListViewModel.DelegateCache.IsNonNegativeCache;
            if ((isValid == null)) {
                isValid = new global::System.Func<int, bool>(EntryListViewModel.DelegateCache.Instance.IsNonNegative);
                EntryListViewModel.DelegateCache.IsNonNegativeCache = isValid;
            }
            global::System.Collections.Generic.IEnumerable<int> valid = global::System.Linq.Enumerable.Where<int>(indices, isValid);
            global::System.Func<int, int> identity = EntryListViewModel.DelegateCache.IdentityIndexCache;
            if ((identity == null)) {
                identity = new global::System.Func<int, int>(EntryListViewModel.DelegateCache.Instance.Identity);
                EntryListViewModel.DelegateCache.IdentityIndexCache = identity;
            }
            return global::System.Linq.Enumerable.ToArray<int>(global::System.Linq.Enumerable.OrderBy<int, int>(valid, identity));
        }
        
        /// <summary>Сортує вибрані профілі за позицією у списку.</summary>
        private EntryItem[] GetSortedSelection() {
            // Applies the same filter and sort as GetSelectedIndices but returns the items,
            // because MoveUp and MoveDown need them in list order.
            return global::System.Linq.Enumerable.ToArray<EntryItem>(global::System.Linq.Enumerable.OrderBy<EntryItem, int>(global::System.Linq.Enumerable.Where<EntryItem>(this.selection, new global::System.Func<EntryItem, bool>(this.Contains)), new global::System.Func<EntryItem, int>(this.IndexOfSorted)));
        }
        
        /// <summary>Інвалідує стан команд.</summary>
        private void NotifySelectionChanged() {
            // Raises six change notifications with names taken from the string table, then asks
            // CommandManager to run command CanExecute checks again so bound buttons update.
            this.RaisePropertyChanged(StringTable.Get(17360));
            this.RaisePropertyChanged(StringTable.Get(17340));
            this.RaisePropertyChanged(StringTable.Get(17336));
            this.RaisePropertyChanged(StringTable.Get(17311));
            this.RaisePropertyChanged(StringTable.Get(17216));
            this.RaisePropertyChanged(StringTable.Get(17329));
            global::System.Windows.Input.CommandManager.InvalidateRequerySuggested();
        }
        
        /// <summary>Відкриває профілі з XML-файлу.</summary>
        /// <param name="fileName">Назва файлу.</param>
        /// <returns>Профілі.</returns>
        private static BatchItem[] LoadXml(string fileName) {
            global::System.Xml.XmlDocument document = new global::System.Xml.XmlDocument();
            // Setting the resolver to null stops XmlDocument from fetching external resources that
            // the file refers to.
            document.XmlResolver = null;
            document.Load(fileName);
            // A document without a root element yields no profiles.
            if ((document.DocumentElement == null)) {
                return new BatchItem[0];
            }
            // Only element children of the root are parsed; text, whitespace and comment nodes are
            // skipped. Each element's OuterXml, including its own tag, goes to BatchItem.FromXml.
            global::System.Collections.Generic.IEnumerable<global::System.Xml.XmlNode> nodes = global::System.Linq.Enumerable.Cast<global::System.Xml.XmlNode>(document.DocumentElement.ChildNodes);
            global::System.Func<global::System.Xml.XmlNode, bool> isElement = EntryListViewModel.DelegateCache.IsElementNodeCache;
            if ((isElement == null)) {
                isElement = new global::System.Func<global::System.Xml.XmlNode, bool>(EntryListViewModel.DelegateCache.Instance.IsElementNode);
                EntryListViewModel.DelegateCache.IsElementNodeCache = isElement;
            }
            global::System.Collections.Generic.IEnumerable<global::System.Xml.XmlNode> elements = global::System.Linq.Enumerable.Where<global::System.Xml.XmlNode>(nodes, isElement);
            global::System.Func<global::System.Xml.XmlNode, BatchItem> parse = EntryListViewModel.DelegateCache.ToEntryFromNodeCache;
            if ((parse == null)) {
                parse = new global::System.Func<global::System.Xml.XmlNode, BatchItem>(EntryListViewModel.DelegateCache.Instance.ParseNode);
                EntryListViewModel.DelegateCache.ToEntryFromNodeCache = parse;
            }
            return global::System.Linq.Enumerable.ToArray<BatchItem>(global::System.Linq.Enumerable.Select<global::System.Xml.XmlNode, BatchItem>(elements, parse));
        }
        
        /// <summary>Відкриває профілі з INI-файлу.</summary>
        /// <param name="fileName">Назва файлу.</param>
        /// <returns>Профілі.</returns>
        private static BatchItem[] LoadIni(string fileName) {
            BatchItem[] result = default(BatchItem[]);
            // Each INI section becomes a DefaultProfile, with the section name as Title and two
            // key values as HostAddress and AlternateAddress. ItemBuilder carries the parser so
            // the instance-method delegate can reach it. The DefaultProfile array is returned as
            // BatchItem[] through array covariance.
            EntryListViewModel.ItemBuilder builder = new EntryListViewModel.ItemBuilder();
            builder.reader = new IniParser(fileName);
            result = global::System.Linq.Enumerable.ToArray<DefaultProfile>(global::System.Linq.Enumerable.Select<string, DefaultProfile>(builder.reader.SectionNames, new global::System.Func<string, DefaultProfile>(builder.CreateItem)));
            return result;
        }
        
        /// <summary>Формує XML із профілів.</summary>
        /// <param name="entries">Профілі.</param>
        /// <returns>Текст.</returns>
        private static string BuildXml(BatchItem[] entries) {
            // The output is a header string, then each profile's ToXml joined with no separator
            // (String.Join treats a null separator as empty), then a footer string.
            string header = StringTable.Get(17225);
            BatchItem[] source = entries;
            global::System.Func<BatchItem, string> toText = EntryListViewModel.DelegateCache.PlainTextCache;
            if ((toText == null)) {
                toText = new global::System.Func<BatchItem, string>(EntryListViewModel.DelegateCache.Instance.GetPlainText);
                EntryListViewModel.DelegateCache.PlainTextCache = toText;
            }
            return (header + (global::System.String.Join(null, global::System.Linq.Enumerable.Select<BatchItem, string>(source, toText)) + StringTable.Get(17277)));
        }
        
        /// <summary>Формує текст із профілів.</summary>
        /// <param name="entries">Профілі.</param>
        /// <returns>Текст.</returns>
        private static string BuildText(BatchItem[] entries) {
            // The FormatLine results are concatenated with no separator, so any breaks between
            // profiles come from the fixed pieces FormatLine appends.
            BatchItem[] source = entries;
            global::System.Func<BatchItem, string> toLine = EntryListViewModel.DelegateCache.LineTextCache;
            if ((toLine == null)) {
                toLine = new global::System.Func<BatchItem, string>(EntryListViewModel.DelegateCache.Instance.FormatLine);
                EntryListViewModel.DelegateCache.LineTextCache = toLine;
            }
            return global::System.String.Join(null, global::System.Linq.Enumerable.Select<BatchItem, string>(source, toLine));
        }
        
        /// <summary>Клонує профіль.</summary>
        /// <param name="original">Ориґінал.</param>
        /// <returns>Клон.</returns>
        private static BatchItem Clone(BatchItem original) {
            // Copies a profile by serializing it to XML and parsing that text back; original must
            // not be null.
            return BatchItem.FromXml(original.ToXml());
        }
        
        /// <summary>Показує повідомлення про
        /// виняток.</summary>
        /// <param name="owner">Вікно-власник.</param>
        /// <param name="text">Текст.</param>
        /// <param name="error">Виняток.</param>
        private static void ShowError(global::System.Windows.Window owner, string text, global::System.Exception error) {
            // The message is the given text, a fixed separator and the exception's Message, shown
            // with an OK button and an exclamation icon.
            MessageBoxHelper.ShowMessage(owner, ((text + StringTable.Get(18932)) 
                        + error.Message), global::tntdrive_ui_wpf.Strings.GetText(StringTable.Get(18939)), global::System.Windows.MessageBoxButton.OK, global::System.Windows.MessageBoxImage.Exclamation);
        }
        
        /// <summary>Чи профіль є у списку.</summary>
        /// <param name="item">Профіль.</param>
        /// <returns>Так/ні.</returns>
        private bool IsListed(EntryItem item) {
            int missing;
            // A null item returns false before the collection is searched. Otherwise membership
            // uses ObservableCollection.Contains with default equality.
            if ((item != null)) {
                missing = 0;
            }
            else {
                missing = 1;
            }
            return ((missing == 0) 
                        && this.Items.Contains(item));
        }
        
        /// <summary>Повертає індекс профіля.</summary>
        /// <param name="item">Профіль.</param>
        /// <returns>Індекс.</returns>
        private int IndexOfItem(EntryItem item) {
            // Returns -1 for an item that is not listed; GetSelectedIndices filters that value
            // out.
            return this.Items.IndexOf(item);
        }
        
        /// <summary>Чи профіль є у списку.</summary>
        /// <param name="item">Профіль.</param>
        /// <returns>Так/ні.</returns>
        private bool Contains(EntryItem item) {
            // Used by GetSortedSelection to drop selected items that are no longer listed.
            return this.Items.Contains(item);
        }
        
        /// <summary>Повертає індекс профіля.</summary>
        /// <param name="item">Профіль.</param>
        /// <returns>Індекс.</returns>
        private int IndexOfSorted(EntryItem item) {
            // Sort key for GetSortedSelection: the item's current position in the list.
            return this.Items.IndexOf(item);
        }
        
        /// <summary>
        /// Static slots holding delegates bound to the one shared Instance; each slot is filled the
        /// first time its method is needed and reused after that. CreateEntry and
        /// CreateEntryFromEntries both clone and then wrap, and GetEntryValue and
        /// GetEntryValueForSave both return item.Entry.
        /// </summary>
        [global::System.Serializable]
        private sealed class DelegateCache {
            public static global::System.Func<BatchItem, EntryItem> ToEntryCache;
            
            public static global::System.Func<EntryItem, BatchItem> ToEntriesCache;
            
            public static global::System.Func<EntryItem, BatchItem> ToEntriesForSaveCache;
            
            public static global::System.Func<BatchItem, EntryItem> ToEntryFromEntriesCache;
            
            public static global::System.Func<int, bool> IsNonNegativeCache;
            
            public static global::System.Func<int, int> IdentityIndexCache;
            
            public static global::System.Func<global::System.Xml.XmlNode, bool> IsElementNodeCache;
            
            public static global::System.Func<global::System.Xml.XmlNode, BatchItem> ToEntryFromNodeCache;
            
            public static global::System.Func<BatchItem, string> PlainTextCache;
            
            public static global::System.Func<BatchItem, string> LineTextCache;
            
            public static readonly EntryListViewModel.DelegateCache Instance = new EntryListViewModel.DelegateCache();
            
            public DelegateCache() {
            }
            
            internal EntryItem CreateEntry(BatchItem entry) {
                return new EntryItem(EntryListViewModel.Clone(entry));
            }
            
            internal BatchItem GetEntryValue(EntryItem item) {
                return item.Entry;
            }
            
            internal BatchItem GetEntryValueForSave(EntryItem item) {
                return item.Entry;
            }
            
            internal EntryItem CreateEntryFromEntries(BatchItem entry) {
                return new EntryItem(EntryListViewModel.Clone(entry));
            }
            
            internal bool IsNonNegative(int value) {
                return (value >= 0);
            }
            
            internal int Identity(int value) {
                return value;
            }
            
            internal bool IsElementNode(global::System.Xml.XmlNode node) {
                return (global::System.Xml.XmlNodeType.Element == node.NodeType);
            }
            
            internal BatchItem ParseNode(global::System.Xml.XmlNode node) {
                // OuterXml includes the element's own start and end tags, so FromXml receives a
                // complete profile element.
                return BatchItem.FromXml(node.OuterXml);
            }
            
            internal string GetPlainText(BatchItem entry) {
                return entry.ToXml();
            }
            
            internal string FormatLine(BatchItem entry) {
                // Joins title, host address and alternate address with fixed string-table pieces
                // between and after them; string concatenation turns a null field into an empty
                // part.
                return ((((((StringTable.Get(18846) + entry.Title) 
                            + StringTable.Get(18862)) + entry.HostAddress) 
                            + StringTable.Get(18756)) + entry.AlternateAddress) 
                            + StringTable.Get(18783));
            }
        }
        
        /// <summary>Компонує профілі.</summary>
        private sealed class ItemBuilder {
            
            /// <summary>Читач.</summary>
            public IniParser reader;
            
            public ItemBuilder() {
            }
            
            internal DefaultProfile CreateItem(string section) {
                // Reads two keys from the named section through the parser set by LoadIni; the
                // section name itself becomes the Title.
                return new DefaultProfile() {Title = section, HostAddress = this.reader.GetValue(section, StringTable.Get(18801)), AlternateAddress = this.reader.GetValue(section, StringTable.Get(18703))};
            }
        }
    }
    
    /// <summary>Зв&apos;язує пункт з профілем.</summary>
    internal sealed class EntryItem : NotifyBase {
        
        /// <summary>Профіль.</summary>
        private BatchItem entry;
        
        public EntryItem(BatchItem entry) {
            // The value goes through the property setter, so SetField and the extra notifications
            // also run at construction.
            this.Entry = entry;
        }
        
        /// <summary>Профіль.</summary>
        public BatchItem Entry {
            get {
                return this.entry;
            }
            set {
                // When SetField reports no change, the two extra notifications are skipped;
                // otherwise both are raised after the field is updated.
                if ((this.SetField<BatchItem>(ref this.entry, value, StringTable.Get(18725)) != true)) {
                    return;
                }
                this.RaisePropertyChanged(StringTable.Get(18729));
                this.RaisePropertyChanged(StringTable.Get(20190));
            }
        }
        
        /// <summary>Назва профілю.</summary>
        public string Title {
            get {
                BatchItem current = this.Entry;
                // With no profile assigned, Title is null rather than throwing.
                if ((null == current)) {
                    return null;
                }
                return current.Title;
            }
        }
        
        /// <summary>Текст коду профілю, або рядок
        /// порожній.</summary>
        public string FormattedValue {
            get {
                if ((null != this.Entry)) {
                    // The text comes from DisplayLabels for the profile's Order value; with no
                    // profile an empty string is returned.
                    return DisplayLabels.GetProfileKindText(this.Entry.Order);
                }
                return string.Empty;
            }
        }
    }
    #pragma warning restore 1591
}
