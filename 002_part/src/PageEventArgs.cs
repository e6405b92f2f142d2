/// <summary>
/// Event payload carrying one SettingsEntry, created empty by default.
/// </summary>
internal sealed class PageEventArgs : System.EventArgs
{
	public SettingsEntry Page = new SettingsEntry();
}
