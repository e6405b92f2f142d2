/// <summary>
/// Event payload carrying one ParsedDocument, created empty by default.
/// </summary>
internal sealed class ItemEventArgs : System.EventArgs
{
	public ParsedDocument Item = new ParsedDocument();
}
