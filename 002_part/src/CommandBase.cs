abstract class CommandBase : NamedCommand
{
    protected static readonly string UsageText =
        ResourceLookup.LookupString(24990)
        ;

    /// <summary>
    /// Prints this command's usage when too few arguments are given. Callers return at once on
    /// false.
    /// </summary>
    protected bool RequireArgs(
        string[] args,
        int count
    )
    {
        if
        (
            args.Length
            <
            count
        )
        {
            this.PrintDetails();
        }
        return
            args.Length
            >=
            count;
    }

    protected abstract void PrintDetails();

    public abstract void Execute(string[] args);
}
