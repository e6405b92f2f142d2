/*
 * Tabbed window bound to a DriveMountViewModel, whose help address depends on which tab is
 * selected.
 */
using System.Windows;
using System.Windows.Controls;

namespace App;

/// <summary>
/// Interaction logic for TabbedWindow.xaml
/// </summary>
internal sealed partial class TabbedWindow
{
    private readonly string[] links =
    [
        Messages.Notices.Details.Detail,
        Messages.Notices.Details.Hint,
        Messages.Notices.Details.Footer
    ];

    private readonly DriveMountViewModel model;

    public TabbedWindow(DriveMountViewModel viewModel)
    {
        InitializeComponent();
        this.model = viewModel;
        this.DataContext = viewModel;
    }

    /// <summary>
    /// Looks up the link at the selected tab's index, so links must stay in the same order as the
    /// tabs of MainTabs.
    /// </summary>
    protected override string HelpUrl => this.links[this.MainTabs.SelectedIndex];
}
