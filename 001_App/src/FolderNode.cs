/*
 * Group node that keeps separate name and label values.
 */
namespace App
{
    internal sealed class FolderNode : GroupNode
    {
		public FolderNode(string name, string label) : base(name, label)
		{
		}
	}
}
