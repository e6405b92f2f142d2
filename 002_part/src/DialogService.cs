using System;
using System.Linq;

/// <summary>
/// The tool has no windows, so its messages go to the console: the message id, then its
/// arguments. The owner and caption are not shown.
/// </summary>
internal static class DialogService
{
    public static void Show(uint id, object owner, object caption, object[] args)
    {
        Console.WriteLine(string.Join(" ", new object[] { id }.Concat(args ?? new object[0])));
    }
}

internal static class ErrorLog
{
    public static void Report(Exception exception)
    {
        Console.Error.WriteLine(exception);
    }
}
