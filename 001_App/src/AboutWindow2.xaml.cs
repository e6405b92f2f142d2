namespace App;

/// <summary>
/// Interaction logic for AboutWindow2.xaml
/// </summary>
internal sealed partial class AboutWindow2
{
    public AboutWindow2(ProfileEditorViewModel viewModel)
    {
        InitializeComponent();
        this.DataContext = viewModel;
    }

    /// <summary>
    /// The help link is fixed and does not depend on the view model.
    /// </summary>
    protected override string HelpUrl => Messages.Captions.Notifications.Option;
}
