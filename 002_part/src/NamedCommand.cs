abstract partial class NamedCommand
{
    public abstract string DisplayName { get; }

    /// <summary>
    /// Outer slashes are stripped before whitespace, so "/list/" matches "list" but " /list/ " does
    /// not. The comparison is case-sensitive.
    /// </summary>
    public bool HasName(
    string name
) =>
    this.DisplayName == name
        .Trim(
            '/'
        )
        .Trim()
        ;

    protected NamedCommand()
    {
    }
}
