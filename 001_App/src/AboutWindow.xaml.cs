/*
 * Fills an about dialog's title, header and body from looked-up strings, and wires three link
 * buttons that each pass a different message value to the base class's OpenLink.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using tntdrive_ui_wpf;
namespace App
{
	internal sealed partial class AboutWindow : DialogWindowBase
	{
		public AboutWindow()
		{
			InitializeComponent();
			LoadTexts();
			AttachEvents();
		}
		private void LoadTexts()
		{
			Title = Strings.GetText(StringTable.cak(27539));
			HeaderText.Text = AppInfo.ProductId;
			BodyText.Text = StringTable.cak(26855);
		}
		private void AttachEvents()
		{
			HomeLink.Click += OnHomeClick;
			SupportLink.Click += OnSupportClick;
			ContactLink.Click += OnContactClick;
		}
		private void OnHomeClick(object sender, RoutedEventArgs e)
		{
			OpenLink(Messages.DefaultMessage);
		}
		private void OnSupportClick(object sender, RoutedEventArgs e)
		{
			// Unlike the other two links, this target is built by passing a looked-up string
			// through FormatTarget before it is opened.
			OpenLink(Messages.ItemFormats.FormatTarget(StringTable.cak(27018)));
		}
		private void OnContactClick(object sender, RoutedEventArgs e)
		{
			OpenLink(Messages.LoadFailure);
		}
	}
}
