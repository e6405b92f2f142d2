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
	internal sealed class AboutWindow : DialogWindowBase, IComponentConnector
	{
		internal TextBlock HeaderText;
		internal TextBlock BodyText;
		internal Hyperlink HomeLink;
		internal Hyperlink SupportLink;
		internal Hyperlink ContactLink;
		private bool contentLoaded;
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
		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		public void InitializeComponent()
		{
			if (!contentLoaded)
			{
				contentLoaded = true;
				Uri resourceLocator = new Uri(StringTable.cak(26650), UriKind.Relative);
				Application.LoadComponent(this, resourceLocator);
			}
		}
		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		internal Delegate _CreateDelegate(Type delegateType, string handler)
		{
			return Delegate.CreateDelegate(delegateType, this, handler);
		}
		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		void IComponentConnector.Connect(int connectionId, object target)
		{
			switch (connectionId)
			{
			case 1:
				HeaderText = (TextBlock)target;
				break;
			case 2:
				BodyText = (TextBlock)target;
				break;
			case 3:
				HomeLink = (Hyperlink)target;
				break;
			case 4:
				SupportLink = (Hyperlink)target;
				break;
			case 5:
				ContactLink = (Hyperlink)target;
				break;
			default:
				contentLoaded = true;
				break;
			}
		}
		private void OnHomeClick(object sender, RoutedEventArgs e)
		{
			OpenLink(Messages.DefaultMessage);
		}
		private void OnSupportClick(object sender, RoutedEventArgs e)
		{
			OpenLink(Messages.ItemFormats.FormatTarget(StringTable.cak(27018)));
		}
		private void OnContactClick(object sender, RoutedEventArgs e)
		{
			OpenLink(Messages.LoadFailure);
		}
	}
}
