/*
 * Group node base that adds a placeholder child and an Active flag.
 */
namespace App
{
    internal abstract class GroupNode : TreeNode
    {
		private bool active;
		protected GroupNode(string name, string label) : base(name, label)
		{
			// Each group starts with one placeholder child, so Children is never empty after
			// construction.
			Children.Add(new PlaceholderNode());
		}
		public bool Active { get => active; set => this.SetField(ref active, value, StringTable.Get(27722)); }
	}
}
