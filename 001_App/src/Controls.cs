/*
 * Supplies three controls. A WPF tab panel, after each arrange, marks two things on its visible
 * tabs through attached bool properties: the rightmost tab of each row, and every tab that shares
 * a row with the selected tab. An integer spin box keeps Value coerced into Minimum..Maximum and
 * keeps its text box in sync in both directions; typing, paste, arrow keys, the mouse wheel and
 * the buttons all change the value. A WinForms context menu rescales the icons of its
 * ScaledMenuItem entries for the window DPI, once when opening and again once opened.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace App {
	/// <summary>
	/// Rows are found from the tabs' arranged positions in panel coordinates, not from their order
	/// in the children collection.
	/// </summary>
	internal sealed class AlignedTabPanel : TabPanel {
		public static readonly DependencyProperty RowEndProperty = DependencyProperty.RegisterAttached(StringTable.cak(27603), typeof(bool), typeof(AlignedTabPanel), new FrameworkPropertyMetadata(false));
		public static readonly DependencyProperty InSelectedRowProperty = DependencyProperty.RegisterAttached(StringTable.cak(27632), typeof(bool), typeof(AlignedTabPanel), new FrameworkPropertyMetadata(false));

		public static bool GetIsRowEnd(DependencyObject element)
		{
			return (bool)element.GetValue(RowEndProperty);
		}
		public static void SetIsRowEnd(DependencyObject element, bool value)
		{
			element.SetValue(RowEndProperty, value);
		}
		public static bool GetIsInSelectedRow(DependencyObject element)
		{
			return (bool)element.GetValue(InSelectedRowProperty);
		}
		public static void SetIsInSelectedRow(DependencyObject element, bool value)
		{
			element.SetValue(InSelectedRowProperty, value);
		}
		protected override Size ArrangeOverride(Size arrangeSize)
		{
			// Flags are computed only after the base arrange, because the offsets come from
			// TranslatePoint and depend on the positions this arrange pass just assigned.
			Size result = base.ArrangeOverride(arrangeSize);
			UpdateRowFlags();
			return result;
		}
		private void UpdateRowFlags()
		{
			List<TabItem> tabs = InternalChildren.OfType<TabItem>().Where(tab => tab.Visibility == Visibility.Visible).ToList();
			// The flags that end up set are gathered first and each tab's flags are then set once,
			// so a flag that keeps its value never flips and tabs that moved to another row lose
			// stale values.
			HashSet<TabItem> rowEnds = new HashSet<TabItem>();
			HashSet<TabItem> selectedRow = new HashSet<TabItem>();
			// Hidden tabs never enter the list, so their flags are not touched here, whether or
			// not any tab is visible.
			if (tabs.Count == 0) {
				return;
			}
			foreach (List<TabItem> row in GroupIntoRows(tabs)) {
				// The rightmost tab ends the row; for tabs at X 0, 80 and 160, the one at 160 gets
				// the flag.
				TabItem last = row.OrderBy(tab => GetLeftOffset(tab)).LastOrDefault();
				if (last != null) {
					rowEnds.Add(last);
				}
			}
			// Only the first selected tab counts; its row is found by top offset, with the same
			// tolerance used for grouping.
			TabItem selected = tabs.FirstOrDefault(tab => tab.IsSelected);
			if (selected != null) {
				double selectedTop = GetTopOffset(selected);
				selectedRow.UnionWith(tabs.Where(tab => AreNearlyEqual(GetTopOffset(tab), selectedTop)));
			}
			foreach (TabItem tab in tabs) {
				SetFlagIfChanged(tab, RowEndProperty, rowEnds.Contains(tab));
				SetFlagIfChanged(tab, InSelectedRowProperty, selectedRow.Contains(tab));
			}
		}
		private List<List<TabItem>> GroupIntoRows(List<TabItem> tabs)
		{
			List<List<TabItem>> rows = new List<List<TabItem>>();
			// Sorting by top and then by left keeps rows in top-to-bottom order and each row in
			// left-to-right order.
			foreach (TabItem tab in tabs.OrderBy(item => GetTopOffset(item)).ThenBy(item => GetLeftOffset(item))) {
				double top = GetTopOffset(tab);
				// Each tab is compared with the first tab of a row, so tops 0.0 and 0.4 join one
				// row, while 0.0 and 0.8 start a new one.
				List<TabItem> row = rows.FirstOrDefault(r => AreNearlyEqual(GetTopOffset(r[0]), top));
				if (row == null) {
					row = new List<TabItem>();
					rows.Add(row);
				}
				row.Add(tab);
			}
			return rows;
		}
		private double GetLeftOffset(TabItem tab)
		{
			return tab.TranslatePoint(new Point(0d, 0d), this).X;
		}
		private double GetTopOffset(TabItem tab)
		{
			return tab.TranslatePoint(new Point(0d, 0d), this).Y;
		}
		private static bool AreNearlyEqual(double first, double second)
		{
			// Offsets less than half a unit apart count as the same row.
			return Math.Abs(first - second) < 0.5;
		}
		private static void SetFlagIfChanged(DependencyObject element, DependencyProperty property, bool value)
		{
			// Skipping equal values means a tab whose flag is still at the default false never
			// gets a local value.
			if ((bool)element.GetValue(property) == value) {
				return;
			}
			element.SetValue(property, value);
		}
	}
	internal sealed partial class NumericUpDown : UserControl {
		public static readonly DependencyProperty ValueProperty;
		public static readonly DependencyProperty MinimumProperty;
		public static readonly DependencyProperty MaximumProperty;
		public static readonly DependencyProperty StepProperty;
		private bool isUpdatingText;

		static NumericUpDown()
		{
			// Value binds two-way by default, and every assignment passes through
			// CoerceValueToRange before OnValueChanged sees the result.
			ValueProperty = DependencyProperty.Register(StringTable.cak(27430), typeof(int), typeof(NumericUpDown), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(OnValueChanged), new CoerceValueCallback(CoerceValueToRange)));
			MinimumProperty = DependencyProperty.Register(StringTable.cak(27443), typeof(int), typeof(NumericUpDown), new PropertyMetadata(0, new PropertyChangedCallback(OnRangeChanged)));
			// Maximum defaults to int.MaxValue, so the range is open above unless a maximum is
			// set.
			MaximumProperty = DependencyProperty.Register(StringTable.cak(27435), typeof(int), typeof(NumericUpDown), new PropertyMetadata(int.MaxValue, new PropertyChangedCallback(OnRangeChanged)));
			StepProperty = DependencyProperty.Register(StringTable.cak(27439), typeof(int), typeof(NumericUpDown), new PropertyMetadata(1));
		}
		public NumericUpDown()
		{
			InitializeComponent();
			IsEnabledChanged += new DependencyPropertyChangedEventHandler(OnIsEnabledChanged);
			// Pasted text bypasses PreviewTextInput, so it is checked separately.
			DataObject.AddPastingHandler(ValueBox, new DataObjectPastingEventHandler(OnValueBoxPasting));
			// Property-changed callbacks do not fire for the default value 0, so the text and
			// buttons are initialised here.
			UpdateText();
			UpdateButtons();
		}
		public int Value {
			get {
				return (int)GetValue(ValueProperty);
			}
			set {
				SetValue(ValueProperty, value);
			}
		}
		public int Minimum {
			get {
				return (int)GetValue(MinimumProperty);
			}
			set {
				SetValue(MinimumProperty, value);
			}
		}
		public int Maximum {
			get {
				return (int)GetValue(MaximumProperty);
			}
			set {
				SetValue(MaximumProperty, value);
			}
		}
		public int Step {
			get {
				return (int)GetValue(StepProperty);
			}
			set {
				SetValue(StepProperty, value);
			}
		}
		private static object CoerceValueToRange(DependencyObject d, object baseValue)
		{
			NumericUpDown control = (NumericUpDown)d;
			int minimum = control.Minimum;
			// When Maximum is below Minimum, Minimum wins: with minimum 10 and maximum 5, a value
			// of 7 becomes 10.
			int maximum = Math.Max(minimum, control.Maximum);
			int value = (int)baseValue;
			if (value < minimum) {
				return minimum;
			}
			if (value > maximum) {
				return maximum;
			}
			return value;
		}
		private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			NumericUpDown control = (NumericUpDown)d;
			control.UpdateText();
			control.UpdateButtons();
		}
		private static void OnRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			NumericUpDown control = (NumericUpDown)d;
			// Re-coercing clamps the current value to the new bounds; Value 50 becomes 20 when
			// Maximum is set to 20.
			control.CoerceValue(ValueProperty);
			control.UpdateButtons();
		}
		private void OnIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			UpdateButtons();
		}
		private void OnValueBoxTextChanged(object sender, TextChangedEventArgs e)
		{
			// Ignores the change raised by UpdateText's own write, so that write is not parsed
			// back into Value.
			if (isUpdatingText) {
				return;
			}
			int parsed;
			// Unparsable text such as an empty box or a lone "-" leaves Value unchanged until
			// focus loss rewrites the box; out-of-range numbers are clamped by coercion.
			if (int.TryParse(ValueBox.Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out parsed)) {
				Value = parsed;
			}
		}
		private void OnValueBoxPreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			e.Handled = !IsValidInput(e.Text);
		}
		private void OnValueBoxPasting(object sender, DataObjectPastingEventArgs e)
		{
			if (!e.DataObject.GetDataPresent(DataFormats.Text)) {
				e.CancelCommand();
				return;
			}
			// Text data that is not a string yields null, which IsValidInput accepts, so that
			// paste goes ahead.
			string text = e.DataObject.GetData(DataFormats.Text) as string;
			if (!IsValidInput(text)) {
				e.CancelCommand();
			}
		}
		private void OnValueBoxPreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Up) {
				ChangeValue(Step);
				e.Handled = true;
				return;
			}
			if (e.Key == Key.Down) {
				ChangeValue(-Step);
				e.Handled = true;
			}
		}
		/// <summary>
		/// Leaving the box replaces any partial or rejected entry with the current Value.
		/// </summary>
		private void OnValueBoxLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			UpdateText();
		}
		private void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
		{
			if (!IsEnabled || e.Delta == 0) {
				return;
			}
			// The event is marked handled only when the value moved, so at a bound the wheel event
			// keeps routing to parent elements.
			if (ChangeValue(e.Delta > 0 ? Step : -Step)) {
				e.Handled = true;
			}
		}
		private void OnUpButtonClick(object sender, RoutedEventArgs e)
		{
			ChangeValue(Step);
		}
		private void OnDownButtonClick(object sender, RoutedEventArgs e)
		{
			ChangeValue(-Step);
		}
		private bool IsValidInput(string text)
		{
			if (string.IsNullOrEmpty(text)) {
				return true;
			}
			for (int i = 0; i < text.Length; i++) {
				char c = text[i];
				if (!char.IsDigit(c)) {
					// A minus sign is allowed only when Minimum is negative; its position is not
					// checked here, and TryParse rejects a misplaced one.
					if (c != '-' || Minimum >= 0) {
						return false;
					}
				}
			}
			return true;
		}
		private bool ChangeValue(int delta)
		{
			// The step size is at least 1, so a Step of 0 still moves Up by 1.
			int amount = Math.Max(1, Math.Abs(delta));
			// The sum is done in long so that Value int.MaxValue plus 1 gives 2147483648 rather
			// than wrapping; it is then clamped back to Maximum.
			long target = (long)Value + (delta < 0 ? -amount : amount);
			if (target < Minimum) {
				target = Minimum;
			}
			if (target > Maximum) {
				target = Maximum;
			}
			// Returns false when clamping leaves the value where it was; the wheel handler relies
			// on this.
			if (Value == target) {
				return false;
			}
			Value = (int)target;
			return true;
		}
		private void UpdateText()
		{
			if (ValueBox == null) {
				return;
			}
			string text = Value.ToString(CultureInfo.InvariantCulture);
			if (ValueBox.Text == text) {
				return;
			}
			isUpdatingText = true;
			ValueBox.Text = text;
			// Moves the caret to the end of the new text.
			ValueBox.CaretIndex = ValueBox.Text.Length;
			isUpdatingText = false;
		}
		private void UpdateButtons()
		{
			if (UpButton == null || DownButton == null) {
				return;
			}
			// Buttons also follow the control's IsEnabled, which is why OnIsEnabledChanged calls
			// this method.
			UpButton.IsEnabled = IsEnabled && Value < Maximum;
			DownButton.IsEnabled = IsEnabled && Value > Minimum;
		}
	}
	internal sealed class DpiAwareContextMenu : System.Windows.Forms.ContextMenuStrip {
		[DllImport("user32.dll", EntryPoint = "GetDpiForWindow")]
		private static extern uint GetDpiForWindow(IntPtr hwnd);
		protected override void OnOpening(System.ComponentModel.CancelEventArgs e)
		{
			// Icons are scaled before the base opening logic runs, and ScaleItems is told which
			// phase it is in.
			ScaleItems(true);
			base.OnOpening(e);
		}
		protected override void OnOpened(EventArgs e)
		{
			ScaleItems(false);
			base.OnOpened(e);
		}
		private void ScaleItems(bool opening)
		{
			try {
				double dpi = GetDpi();
				foreach (ScaledMenuItem item in Items.OfType<ScaledMenuItem>()) {
					item.ScaleIcon(dpi, opening);
				}
			} catch (Exception ex) {
				Trace.TraceWarning(string.Format(StringTable.cak(27448), ex));
			}
		}
		private double GetDpi()
		{
			try {
				// A result of 0, or a user32 without this export, falls back to the horizontal DPI
				// of a Graphics created for the menu.
				uint dpi = GetDpiForWindow(Handle);
				if (dpi > 0u) {
					return dpi;
				}
			} catch (EntryPointNotFoundException) {
			}
			using (System.Drawing.Graphics graphics = CreateGraphics()) {
				return graphics.DpiX;
			}
		}
	}
}
