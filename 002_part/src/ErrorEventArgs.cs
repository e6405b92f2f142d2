using System;

internal enum CommandResult
{
    Error
}

/// <summary>
/// One error, from the service or from this tool's own pipe handling. Its text is the message.
/// </summary>
internal sealed class ErrorInfo
{
    public CommandResult Result;
    public string Message;

    public ErrorInfo(CommandResult result, string message)
    {
        Result = result;
        Message = message;
    }

    public override string ToString()
    {
        return Message;
    }
}

internal sealed class ErrorEventArgs : EventArgs
{
    public ErrorInfo[] Errors;

    public ErrorEventArgs(ErrorInfo error)
    {
        Errors = new[] { error };
    }

    /// <summary>
    /// The service's error reply carries the text of one error.
    /// </summary>
    public static ErrorEventArgs FromText(string text)
    {
        return new ErrorEventArgs(new ErrorInfo(CommandResult.Error, text));
    }
}
