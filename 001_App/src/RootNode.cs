/*
 * Top-level group node whose label equals its name and that reports itself as a container.
 */
namespace App
{
    internal sealed class RootNode : GroupNode
    {
		public RootNode(string name) : base(name, name)
		{
		}
		public override bool IsContainer => true;
	}
}
