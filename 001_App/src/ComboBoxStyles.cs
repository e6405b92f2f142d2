/*
 * Attaches mouse-wheel behaviour to ComboBoxes through an attached boolean property, and provides
 * key tests for Enter and Escape. Setting the property to true subscribes static handlers on the
 * ComboBox. When the drop-down opens, or the box loads already open, more handlers go on the
 * popup's content element, which keeps a private attached reference back to its ComboBox so the
 * shared handlers know which box to act on. Closing, unloading or clearing the property removes
 * the popup handlers and clears that reference. The key helper walks up visual and logical parents
 * from the event source and leaves both keys to an open drop-down.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using ScrollViewer = System.Windows.Controls.ScrollViewer;

namespace App {
	// Adds wheel-scroll navigation to ComboBoxes that enable it through the attached property IsScrollEnabled
	internal static class ComboBoxScrollBehavior {
		public static bool GetIsScrollEnabled( DependencyObject obj ) {
			return (bool)obj.GetValue(IsScrollEnabledProperty);
		}
		public static void SetIsScrollEnabled( DependencyObject obj, bool value ) {
			obj.SetValue(IsScrollEnabledProperty, value);
		}
		public static readonly DependencyProperty IsScrollEnabledProperty = DependencyProperty.RegisterAttached("IsScrollEnabled", typeof(bool), typeof(ComboBoxScrollBehavior), new PropertyMetadata(false, new PropertyChangedCallback(IsScrollEnabled_PropertyChanged)));
		private static readonly DependencyProperty ActiveComboBoxProperty = DependencyProperty.RegisterAttached("ActiveComboBox", typeof(ComboBox), typeof(ComboBoxScrollBehavior));
		private static ComboBox GetActiveComboBox( DependencyObject obj ) {
			return obj.GetValue(ActiveComboBoxProperty) as ComboBox;
		}
		private static void SetActiveComboBox( DependencyObject obj, ComboBox value ) {
			obj.SetValue(ActiveComboBoxProperty, value);
		}
		private static void IsScrollEnabled_PropertyChanged( DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e ) {
			ComboBox closedCB = dependencyObject as ComboBox; if (closedCB == null) { return; }
			if (((bool)e.NewValue) == true) {
				// Connect events
				closedCB.Loaded -= new RoutedEventHandler(CB_Loaded);
				closedCB.PreviewMouseWheel -= new MouseWheelEventHandler(CB_PreviewMouseWheel);
				closedCB.DropDownOpened -= new EventHandler(CB_DropDownOpened);
				closedCB.DropDownClosed -= new EventHandler(CB_DropDownClosed);
				closedCB.Unloaded -= new RoutedEventHandler(CB_Unloaded);
				closedCB.Loaded += new RoutedEventHandler(CB_Loaded);
				closedCB.PreviewMouseWheel += new MouseWheelEventHandler(CB_PreviewMouseWheel);
				closedCB.DropDownOpened += new EventHandler(CB_DropDownOpened);
				closedCB.DropDownClosed += new EventHandler(CB_DropDownClosed);
				closedCB.Unloaded += new RoutedEventHandler(CB_Unloaded);
			} else {
				// Remove events
				CB_Unloaded(closedCB, null);
				closedCB.Loaded -= new RoutedEventHandler(CB_Loaded);
				closedCB.PreviewMouseWheel -= new MouseWheelEventHandler(CB_PreviewMouseWheel);
				closedCB.DropDownOpened -= new EventHandler(CB_DropDownOpened);
				closedCB.DropDownClosed -= new EventHandler(CB_DropDownClosed);
				closedCB.Unloaded -= new RoutedEventHandler(CB_Unloaded);
			}
		}
		private static void CB_Loaded( object sender, RoutedEventArgs e ) {
			ComboBox loadedCB = sender as ComboBox; if (loadedCB == null) { return; }
			// A box that loads with its drop-down already open gets no DropDownOpened event for
			// that opening, so the popup handlers are attached here instead.
			if (loadedCB.IsDropDownOpen == true) {
				// Enable ScrollWheel for this combobox
				ConnectPopupScrollWheel(loadedCB);
			}
		}
		private static void CB_PreviewMouseWheel( object sender, MouseWheelEventArgs e ) {
			// An open drop-down is handled by the popup handler instead, and a disabled box
			// ignores the wheel.
			ComboBox cb = sender as ComboBox; if (cb == null || cb.IsDropDownOpen || ! cb.IsEnabled) { return; }
			// Whenever ScrollWheel is used on a closed ComboBox, the selected Index should change
			if (IncrementSelectedIndexInCollection(cb, e.Delta) == false) { return; }
			e.Handled = true;
		}
		private static void CB_DropDownOpened( object sender, EventArgs e ) {
			// Enable ScrollWheel for this combobox
			ConnectPopupScrollWheel(sender as ComboBox);
		}
		private static void CB_DropDownClosed( object sender, EventArgs e ) {
			// Disable ScrollWheel for this combobox
			DisconnectPopupScrollWheel(sender as ComboBox);
		}
		private static void CB_Unloaded( object sender, RoutedEventArgs e ) {
			// Disable ScrollWheel for this combobox
			DisconnectPopupScrollWheel(sender as ComboBox);
		}
		private static void ConnectPopupScrollWheel( ComboBox cb ) {
			FrameworkElement fe = GetPopupContentElement(cb); if (fe == null) { return; }
			// The static wheel handler gets only the popup element as sender, and this attached
			// value is how it finds the owning ComboBox.
			SetActiveComboBox(fe, cb);
			fe.PreviewMouseWheel -= new MouseWheelEventHandler(CB_DropDown_PreviewMouseWheel);
			fe.PreviewMouseWheel += new MouseWheelEventHandler(CB_DropDown_PreviewMouseWheel);
			// Set keyboard focus when the mouse enters the dropdown
			fe.MouseEnter -= new System.Windows.Input.MouseEventHandler(CB_DropDown_MouseEnter);
			fe.MouseEnter += new System.Windows.Input.MouseEventHandler(CB_DropDown_MouseEnter);
		}
		private static void DisconnectPopupScrollWheel( ComboBox cb ) {
			FrameworkElement fe = GetPopupContentElement(cb); if (fe == null) { return; }
			SetActiveComboBox(fe, null);
			fe.PreviewMouseWheel -= new MouseWheelEventHandler(CB_DropDown_PreviewMouseWheel);
			fe.MouseEnter -= new System.Windows.Input.MouseEventHandler(CB_DropDown_MouseEnter);
		}
		private static void CB_DropDown_MouseEnter( object sender, System.Windows.Input.MouseEventArgs e ) {
			// Focus the dropdown content upon mouse enter:
			FrameworkElement fe = sender as FrameworkElement; if (fe is FrameworkElement == false) { return; }
			fe.Focus();
		}
		private static void CB_DropDown_PreviewMouseWheel( object sender, MouseWheelEventArgs e ) {
            DependencyObject fe = sender as DependencyObject; if (fe == null) { return; }
            // A wheel event that arrives after the drop-down has closed, or with no linked box, is
            // left alone.
            ComboBox cb = GetActiveComboBox(fe); if (cb == null || cb.IsDropDownOpen == false) { return; }
			ScrollViewer scrollViewer = FindVisualDescendant<ScrollViewer>( fe );
			// With no ScrollViewer in the popup content, the wheel changes the selection as it
			// does on a closed box.
			if (scrollViewer == null) {
				if (IncrementSelectedIndexInCollection( cb, e.Delta ))
					e.Handled = true;
				return;
			}
			// Whenever ScrollWheel is used on an open ComboBox, the scroll list should scroll naturally
			if (e.Delta >= 0)
				scrollViewer.LineUp();
			else
				scrollViewer.LineDown();
			e.Handled = true;
		}
		private static FrameworkElement GetPopupContentElement( ComboBox cb ) {
			if (cb == null) { return null; }
			// Returns null when the template is not yet applied or has no Popup named PART_Popup,
			// so callers skip attaching in that case.
			return (cb.Template?.FindName("PART_Popup", cb) as Popup)?.Child as FrameworkElement;
		}
		private static bool IncrementSelectedIndexInCollection( ComboBox cb, int delta ) {
			if (cb.Items.Count == 0) { return false; }
			// Desired deltaIncrement is opposite sign of delta (scrollUp is positive, but IncrementValue is negative)
			int oldIndex = cb.SelectedIndex;
			// Example: SelectedIndex 3 with delta +120 (wheel up) gives 2, and with delta -120
			// gives 4.
			int newIndex = oldIndex + (delta >= 0 ? -1 : 1);
			// With no selection (-1), wheel down selects the first item and wheel up selects the
			// last.
			if (oldIndex < 0) { newIndex = (delta < 0 ? 0 : cb.Items.Count - 1); }
			newIndex = Math.Max( 0, Math.Min( cb.Items.Count - 1, newIndex ));
			// Example: index 0 with delta +120 gives -1, which is clamped back to 0. That equals
			// the old index, so nothing is set and false is returned.
			if (newIndex == oldIndex) { return false; }
			cb.SelectedIndex = newIndex;
			return true;
		}
		/// <summary>
		/// Depth-first search that checks the start node itself and returns the first match in
		/// child order, or null.
		/// </summary>
		private static T FindVisualDescendant<T>( DependencyObject dep ) where T : DependencyObject {
			if (dep == null) { return null; }
			if (dep is T source) { return source; }
			for (int i = 0, count = VisualTreeHelper.GetChildrenCount(dep); i < count; i++) {
				T item = FindVisualDescendant<T>(VisualTreeHelper.GetChild(dep, i));
				if (item != null) { return item; }
			}
			return null;
		}
	}
	internal static class ComboBoxKeyHelper {
        /// <summary>
        /// Commits only on Enter with no modifiers. Inside a ComboBox it commits only when the
        /// drop-down is closed. Inside a text box, password box or tree view it commits. Any other
        /// source, or a source that is not a DependencyObject, does not commit.
        /// </summary>
        public static bool ShouldCommitOnEnter( KeyEventArgs e) {
			if (Key.Enter != e.Key) { return false; }
            if (Keyboard.Modifiers != ModifierKeys.None) { return false; }
            if (!(e.OriginalSource is DependencyObject sourceObject)) { return false; }
            ComboBox cb = FindVisualAncestor<ComboBox>(sourceObject);
            if (cb != null) { return cb.IsDropDownOpen != true; }
            if (FindVisualAncestor<System.Windows.Controls.Primitives.TextBoxBase>( sourceObject ) != null
            ||  FindVisualAncestor<PasswordBox>( sourceObject ) != null
            ||  FindVisualAncestor<TreeView>( sourceObject ) != null
            ) { return true; }
            return false;
        }
        public static bool ShouldCancelOnEscape( KeyEventArgs e) {
			if (Key.Escape != e.Key) { return false; }
            if (Keyboard.Modifiers != ModifierKeys.None) { return false; }
            // Unlike Enter, Escape from a source that is not a DependencyObject still cancels.
            if (!(e.OriginalSource is DependencyObject sourceObject)) { return true; }
            ComboBox cb = FindVisualAncestor<ComboBox>(sourceObject);
            // An open drop-down keeps Escape for itself. Anywhere else, unmodified Escape cancels.
            return cb == null || cb.IsDropDownOpen != true;
        }
        /// <summary>
        /// Checks the start element first, so a source that is itself a ComboBox is found.
        /// </summary>
        private static T FindVisualAncestor<T>(DependencyObject dep) where T : DependencyObject {
            while (dep != null) {
                T item = dep as T;
                if (item != null) { return item; }
                dep = GetParent(dep);
            }
            return null;
        }
        private static DependencyObject GetParent(DependencyObject dep) {
			// Prefers the visual parent. Only visuals, including 3D ones, are passed to
			// VisualTreeHelper.
			if (dep is Visual || dep is System.Windows.Media.Media3D.Visual3D) {
				DependencyObject visualParentObject = VisualTreeHelper.GetParent(dep);
				if (visualParentObject != null) { return visualParentObject; }
			}
            // When there is no visual parent, the logical Parent is returned even if it is null,
            // so a FrameworkElement never reaches LogicalTreeHelper.
            if (dep is FrameworkElement frameworkElement)
                return frameworkElement.Parent;
			if (dep is FrameworkContentElement frameworkContentElement)
                return frameworkContentElement.Parent;
            // Covers content elements that are neither visual nor framework types.
            return LogicalTreeHelper.GetParent(dep);
        }
    }
}
