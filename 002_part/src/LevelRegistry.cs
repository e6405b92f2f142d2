/// <summary>
/// Lazily created single shared StrictLookup that maps integer levels 0, 1 and 2 to looked-up
/// resource strings. The base also receives 99 and null.
/// </summary>
internal sealed class LevelRegistry : StrictLookup<int>
{
	private LevelRegistry() : base(new System.Collections.Generic.Dictionary<int, string>{{ 0, ResourceLookup.LookupString(16591) }, { 1, ResourceLookup.LookupString(16411) }, { 2, ResourceLookup.LookupString(16390) }}, 99, null)
	{
	}
	
	public static LevelRegistry Instance
	{
		get
		{
			return instance.Value;
		}
	}
	
	private static readonly System.Lazy<LevelRegistry> instance = new System.Lazy<LevelRegistry>(() => new LevelRegistry());
}
