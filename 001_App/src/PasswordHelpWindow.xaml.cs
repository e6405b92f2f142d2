/*
 * Help window for password settings that binds to a ProfileEditorViewModel and supplies its own
 * help address.
 */
namespace App;

/// <summary>
/// Interaction logic for PasswordHelpWindow.xaml
/// </summary>
internal sealed partial class PasswordHelpWindow
{
    public PasswordHelpWindow(ProfileEditorViewModel viewModel)
    {
        InitializeComponent();
        this.DataContext = viewModel;
    }

    protected override string HelpUrl => Messages.Captions.Notifications.Option;
}
