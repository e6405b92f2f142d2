/*
 * Tree node flagged as a placeholder, with an empty label and no children.
 */
using tntdrive_ui_wpf;

namespace App
{
    internal sealed class PlaceholderNode : TreeNode
    {
		public PlaceholderNode() : base(Strings.GetText(StringTable.Get(27767)), string.Empty)
		{
		}
		public override bool IsPlaceholder => true;
	}
}
