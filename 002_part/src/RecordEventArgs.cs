/// <summary>
/// Event payload carrying one EndpointInfo, created empty by default.
/// </summary>
internal sealed class RecordEventArgs : System.EventArgs
{
	public EndpointInfo Record = new EndpointInfo();
}
