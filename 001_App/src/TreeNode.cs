/*
 * Base tree node with a fixed name and label and an observable child list. It also holds Selected
 * and Expanded flags, which it stores through SetField. Subclasses override IsContainer and
 * IsPlaceholder to classify themselves.
 */
using System.Collections.ObjectModel;

namespace App
{
    internal abstract class TreeNode : NotifyBase
    {
		private bool selected;
		private bool expanded;
		private readonly string name;
		private readonly string label;
		/// <summary>
		/// The collection is created once and never replaced, so anything bound to Children keeps
		/// seeing the same instance.
		/// </summary>
		private readonly ObservableCollection<TreeNode> children = new ObservableCollection<TreeNode>();
		protected TreeNode(string name, string label)
		{
			this.name = name;
			this.label = label;
		}
		public string Name => name;
		public string Label => label;
		public ObservableCollection<TreeNode> Children => children;
		public virtual bool IsContainer => false;
		public virtual bool IsPlaceholder => false;
		public bool Selected { set => this.SetField(ref selected, value, StringTable.Get(27873)); }
		public bool Expanded { set => this.SetField(ref expanded, value, StringTable.Get(27815)); }
	}
}
