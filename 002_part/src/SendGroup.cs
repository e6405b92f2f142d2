using System;

sealed class SendGroup : CommandGroup
{
    public override string DisplayName => "send";

    /// <summary>
    /// The array is rebuilt on each read. Each entry wraps one MessageHub send in a service step.
    /// </summary>
    protected override CommandBase[] Commands =>
        new CommandBase[]
        {
            new RequestCommand("search", "text", Sending(MessageHub.SendSearch)),
            new RequestCommand("filter", "text", Sending(MessageHub.SendFilter)),
            new RequestCommand("label", "text", Sending(MessageHub.SendLabel)),
            new RequestCommand("tag", "text", Sending(MessageHub.SendTag))
        };

    /// <summary>
    /// Sends the text as one request; no reply is awaited.
    /// </summary>
    static Action<string> Sending(Action<string> send)
    {
        // Each call captures its own text, so every run sends the value it was given through a
        // fresh SendStep.
        return text => new SendStep { Send = () => send(text) }.Run();
    }
}
