/// <summary>
/// Event payload holding a SourceInfo parsed from constructor text.
/// </summary>
internal sealed class SourceEventArgs : System.EventArgs
{
	public SourceInfo Source;
	
	public SourceEventArgs(string text)
	{
		this.Source = SourceInfo.Parse(text);
	}
}
