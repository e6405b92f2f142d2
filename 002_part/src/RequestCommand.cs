using System;

/// <summary>
/// A subcommand that hands its one value, args[2], to a request to the service.
/// </summary>
internal sealed class RequestCommand : CommandBase
{
    private readonly string name;
    private readonly string value;
    private readonly Action<string> request;

    public RequestCommand(string name, string value, Action<string> request)
    {
        this.name = name;
        this.value = value;
        this.request = request;
    }

    public override string DisplayName => name;

    protected override void PrintDetails()
    {
        Console.WriteLine(name + " <" + value + ">");
    }

    public override void Execute(string[] args)
    {
        if (!RequireArgs(args, 3))
            return;

        request(args[2]);
    }
}
