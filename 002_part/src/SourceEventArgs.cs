internal sealed class SourceEventArgs : System.EventArgs
{
	public SourceInfo Parse;
	
	/// <summary>
	/// The text is parsed once here, so handlers share one parsed result.
	/// </summary>
	public SourceEventArgs(string text)
	{
		this.Parse = SourceInfo.Parse(text);
	}
}
