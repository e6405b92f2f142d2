/*
 * Confirmation dialog bound to a DriveMountViewModel. OK calls Connect on the controller, and the
 * dialog closes with a true result only when Connect's callback reports success. The close button
 * starts a folder browse and the details link opens a modal TabbedWindow.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace App;

internal sealed partial class ConfirmDialog : DialogWindowBase
{
	private readonly DriveMountViewModel controller;

	protected override string HelpUrl => Messages.Notices.Notice;

	protected override bool HandlesEnterKey => true;

	public ConfirmDialog(DriveMountViewModel controller)
	{
		InitializeComponent();
		this.controller = controller;
		DataContext = controller;
		WireEvents();
	}

	private void WireEvents()
	{
		CloseButton.Click += new RoutedEventHandler(OnCloseClicked);
		DetailsLink.Click += new RoutedEventHandler(OnDetailsClicked);
		OkButton.Click += new RoutedEventHandler(OnOkClicked);
		Closing += new CancelEventHandler(OnClosing);
	}

	protected override void OnAccept()
	{
		controller.Connect(this, new Action<bool>(OnConfirmed));
	}

	private void OnCloseClicked(object sender, RoutedEventArgs e)
	{
		controller.BrowseFolder(this);
	}

	private void OnDetailsClicked(object sender, RoutedEventArgs e)
	{
		new TabbedWindow(controller).ShowDialog();
	}

	private void OnOkClicked(object sender, RoutedEventArgs e)
	{
		OnAccept();
	}

	private void OnClosing(object sender, CancelEventArgs e)
	{
		// While the controller is busy, every attempt to close the window is cancelled.
		if (controller.IsBusy)
		{
			e.Cancel = true;
		}
	}

	private void OnConfirmed(bool confirmed)
	{
		if (confirmed)
		{
			CloseWithResult(true);
		}
	}
}
