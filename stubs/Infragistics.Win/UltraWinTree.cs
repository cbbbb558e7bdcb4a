// Stand-in for Infragistics.Win.UltraWinTree (UltraTree, UltraTreeNode), which no registry serves: a WinForms
// TreeView whose nodes have keys, sorted child collections, an active node, expansion indicators that show before
// children are loaded, and the tree's events. Only the members VeltaLia.Core calls.
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ShowExpansionIndicator = Infragistics.Win.UltraWinGrid.ShowExpansionIndicator;

namespace Infragistics.Win.UltraWinTree
{
	/// <summary>
	/// Mimics the Infragistics tree on a WinForms TreeView. The tree and its nodes wrap their base
	/// node lists in TreeNodesCollection views that hide a nameless placeholder child, which makes
	/// the expand sign show before any children are loaded. A change to an Override re-sorts and
	/// restyles the collection or node that holds it, and a Sort left at Default falls back to the
	/// parent collections and then to the tree. The WinForms overrides turn selection, expand and
	/// collapse into Infragistics-style events.
	/// </summary>
	public enum SortType { Default, None, Ascending, Descending }
	public enum SelectType { Default, None, Single, Extended, SingleAutoDrag, ExtendedAutoDrag }
	public enum ScrollBounds { ScrollToLastItem, ScrollToFill }
	public enum NodePosition { First, Last, Next, Previous }

	public delegate void AfterNodeChangedEventHandler(object sender, NodeEventArgs e);
	public delegate void BeforeNodeChangedEventHandler(object sender, CancelableNodeEventArgs e);

	public class NodeEventArgs : EventArgs
	{
		public NodeEventArgs(UltraTreeNode node) { TreeNode = node; }
		public UltraTreeNode TreeNode { get; private set; }
	}

	public class CancelableNodeEventArgs : CancelEventArgs
	{
		public CancelableNodeEventArgs(UltraTreeNode node) { TreeNode = node; }
		public UltraTreeNode TreeNode { get; private set; }
	}

	public class NodeAppearance
	{
		private object image;
		internal event EventHandler Changed;
		/// <summary>An Image, or the index of an image in the tree's ImageList.</summary>
		public object Image { get { return image; } set { image = value; if (Changed != null) Changed(this, EventArgs.Empty); } }
		/// <summary>
		/// ForeColor and BackColor are stored but never applied, and ApplyStyle uses Image only
		/// when it is an int index into the ImageList, whereas UltraTree draws nodes with the
		/// appearance's colours and images.
		/// </summary>
		public Color ForeColor { get; set; }
		public Color BackColor { get; set; }
	}

	public class Override
	{
		private SortType sort;
		private IComparer sortComparer;
		private ShowExpansionIndicator indicator;
		internal event EventHandler Changed;

		public NodeAppearance NodeAppearance { get; } = new NodeAppearance();
		/// <summary>
		/// Stored only; nothing in this stub reads it, so the tree always selects one node at a
		/// time, whereas UltraTree uses this setting to allow single or extended selection.
		/// </summary>
		public SelectType SelectionType { get; set; }
		public SortType Sort { get { return sort; } set { sort = value; OnChanged(); } }
		public IComparer SortComparer { get { return sortComparer; } set { sortComparer = value; OnChanged(); } }
		public ShowExpansionIndicator ShowExpansionIndicator { get { return indicator; } set { indicator = value; OnChanged(); } }

		public Override() { NodeAppearance.Changed += delegate { OnChanged(); }; }
		private void OnChanged() { if (Changed != null) Changed(this, EventArgs.Empty); }
	}

	public class EventManager
	{
		public bool AllEventsEnabled { get; set; } = true;
	}

	public class TreeNodesCollection : IEnumerable
	{
		private readonly TreeNodeCollection nodes;
		private readonly UltraTreeNode parent;
		private readonly UltraTree tree;

		internal TreeNodesCollection(UltraTree tree, UltraTreeNode parent, TreeNodeCollection nodes)
		{
			this.tree = tree;
			this.parent = parent;
			this.nodes = nodes;
			Override.Changed += delegate { Resort(); Restyle(); };
		}

		internal UltraTree Tree { get { return tree ?? (parent == null ? null : parent.Tree); } }

		/// <summary>Settings for the nodes of this collection.</summary>
		public Override Override { get; } = new Override();

		private ArrayList Real()
		{
			ArrayList list = new ArrayList();
			foreach (TreeNode n in nodes) if (n is UltraTreeNode) list.Add(n);
			return list;
		}

		public int Count { get { return Real().Count; } }
		public UltraTreeNode this[int index] { get { return (UltraTreeNode) Real()[index]; } }
		public UltraTreeNode this[string key] { get { foreach (UltraTreeNode n in Real()) if (n.Key == key) return n; return null; } }

		public int IndexOf(string key)
		{
			ArrayList real = Real();
			for (int i = 0; i < real.Count; i++) if (((UltraTreeNode) real[i]).Key == key) return i;
			return -1;
		}

		public int IndexOf(UltraTreeNode node) { return Real().IndexOf(node); }
		public bool Exists(string key) { return IndexOf(key) >= 0; }

		public UltraTreeNode Add(string key, string text) { return Insert(Count, key, text); }
		public UltraTreeNode Add(string key) { return Insert(Count, key, key); }
		public void Add(UltraTreeNode node) { InsertNode(Count, node); }

		public UltraTreeNode Insert(int index, string key, string text)
		{
			UltraTreeNode node = new UltraTreeNode(key, text);
			InsertNode(index, node);
			return node;
		}

		internal void InsertNode(int index, UltraTreeNode node)
		{
			if (parent != null) parent.RemovePlaceholder();
			ArrayList real = Real();
			int at = index >= real.Count ? nodes.Count : nodes.IndexOf((TreeNode) real[Math.Max(0, index)]);
			nodes.Insert(at, node);
			node.ApplyStyle();
			Resort();
		}

		public void Remove(UltraTreeNode node) { nodes.Remove(node); }

		public void Clear()
		{
			nodes.Clear();
			if (parent != null) parent.ApplyStyle();
		}

		public IEnumerator GetEnumerator() { return Real().GetEnumerator(); }

		/// <summary>The comparer in force: this collection's, else the parent node's collection's, else the tree's.</summary>
		private IComparer Comparer(out SortType sort)
		{
			sort = Override.Sort;
			IComparer comparer = Override.SortComparer;
			for (UltraTreeNode p = parent; (sort == SortType.Default || comparer == null) && p != null; p = p.Parent)
			{
				if (p.ParentNodes == null) break;
				if (sort == SortType.Default) sort = p.ParentNodes.Override.Sort;
			}
			if (sort == SortType.Default && Tree != null && Tree.Nodes != this) sort = Tree.Override.Sort;
			return comparer;
		}

		/// <summary>Orders the nodes by the comparer or by text, as the Sort setting asks.</summary>
		internal void Resort()
		{
			SortType sort;
			IComparer comparer = Comparer(out sort);
			if (sort == SortType.None || (sort == SortType.Default && comparer == null)) return;
			ArrayList real = Real();
			if (real.Count < 2) return;
			UltraTreeNode[] array = (UltraTreeNode[]) real.ToArray(typeof(UltraTreeNode));
			int[] order = new int[array.Length];
			for (int i = 0; i < order.Length; i++) order[i] = i;
			Array.Sort(order, delegate (int a, int b)
			{
				int c = comparer != null ? comparer.Compare(array[a], array[b]) : string.Compare(array[a].Text, array[b].Text, StringComparison.CurrentCulture);
				if (sort == SortType.Descending) c = -c;
				return c != 0 ? c : a.CompareTo(b);
			});
			bool same = true;
			for (int i = 0; i < order.Length && same; i++) same = order[i] == i;
			if (same) return;
			TreeView view = Tree;
			TreeNode selected = view == null ? null : view.SelectedNode;
			if (view != null) view.BeginUpdate();
			try
			{
				foreach (UltraTreeNode n in array) nodes.Remove(n);
				for (int i = 0; i < order.Length; i++) nodes.Add(array[order[i]]);
				if (view != null && selected != null && selected.TreeView == view) view.SelectedNode = selected;
			}
			finally { if (view != null) view.EndUpdate(); }
		}

		private void Restyle() { foreach (UltraTreeNode n in Real()) n.ApplyStyle(); }
	}

	public class UltraTreeNode : TreeNode
	{
		/// <summary>
		/// The placeholder is a real child in base.Nodes, so WinForms members that look at the base
		/// node list count it, whereas UltraTree shows the expansion indicator without adding any
		/// child node.
		/// </summary>
		private const string PlaceholderName = "\u0001placeholder";
		private TreeNodesCollection nodes;

		public UltraTreeNode() : this(null, null) { }
		public UltraTreeNode(string key) : this(key, key) { }

		public UltraTreeNode(string key, string text) : base(text ?? string.Empty)
		{
			Name = key ?? string.Empty;
			Override = new Override();
			Override.Changed += delegate { ApplyStyle(); };
		}

		public string Key { get { return Name; } set { Name = value; } }
		public Override Override { get; private set; }
		internal UltraTree Tree { get { return TreeView as UltraTree; } }
		public new TreeNodesCollection Nodes { get { return nodes ?? (nodes = new TreeNodesCollection(null, this, base.Nodes)); } }

		/// <summary>The collection this node is in.</summary>
		public TreeNodesCollection ParentNodes
		{
			get
			{
				if (Parent is UltraTreeNode) return Parent.Nodes;
				return Tree == null ? null : Tree.Nodes;
			}
		}

		public new UltraTreeNode Parent { get { return base.Parent as UltraTreeNode; } }

		/// <summary>Collapses this node and every node below it.</summary>
		public void CollapseAll() { Collapse(false); }

		public UltraTreeNode RootNode
		{
			get
			{
				TreeNode n = this;
				while (n.Parent != null) n = n.Parent;
				return (UltraTreeNode) n;
			}
		}

		public bool Expanded
		{
			get { return IsExpanded; }
			set
			{
				// a node without children asks BeforeExpand too, whose handler may fill it
				if (value && base.Nodes.Count == 0 && TreeView is UltraTree && !((UltraTree) TreeView).FillOnExpand(this)) return;
				if (value) Expand(); else Collapse();
			}
		}

		public bool Selected
		{
			get { return TreeView != null && TreeView.SelectedNode == this; }
			set { if (TreeView != null) { if (value) TreeView.SelectedNode = this; else if (TreeView.SelectedNode == this) TreeView.SelectedNode = null; } }
		}

		public bool HasNodes { get { return Nodes.Count > 0; } }

		/// <summary>Moves this node into a collection at an index.</summary>
		public void Reposition(TreeNodesCollection target, int index)
		{
			Remove();
			target.InsertNode(index, this);
		}

		/// <summary>Moves this node next to another.</summary>
		public void Reposition(UltraTreeNode node, NodePosition position)
		{
			TreeNodesCollection target = node.ParentNodes;
			if (target == null) return;
			int index = target.IndexOf(node);
			switch (position)
			{
				case NodePosition.First:	index = 0; break;
				case NodePosition.Last:		index = target.Count; break;
				case NodePosition.Next:		index = index + 1; break;
			}
			if (node == this)
			{
				int current = target.IndexOf(this);
				index = position == NodePosition.Next ? current + 1 : position == NodePosition.Previous ? Math.Max(0, current - 1) : index;
				if (position == NodePosition.Next && current + 1 >= target.Count) return;
				Remove();
				target.InsertNode(position == NodePosition.Next ? current + 1 : index, this);
				return;
			}
			Remove();
			target.InsertNode(Math.Min(index, target.Count), this);
		}

		internal void RemovePlaceholder()
		{
			for (int i = base.Nodes.Count - 1; i >= 0; i--)
				if (base.Nodes[i].Name == PlaceholderName) base.Nodes.RemoveAt(i);
		}

		/// <summary>Shows the node's image and, when asked for, an expansion indicator before children are loaded.</summary>
		internal void ApplyStyle()
		{
			object image = Override.NodeAppearance.Image;
			if (image == null && ParentNodes != null) image = ParentNodes.Override.NodeAppearance.Image;
			if (image is int) { ImageIndex = (int) image; SelectedImageIndex = (int) image; }
			ShowExpansionIndicator indicator = Override.ShowExpansionIndicator;
			bool wantPlaceholder = (indicator == ShowExpansionIndicator.Always || (indicator == ShowExpansionIndicator.CheckOnExpand && !IsExpanded)) && Nodes.Count == 0;
			bool hasPlaceholder = base.Nodes.Count > 0 && Nodes.Count == 0;
			if (wantPlaceholder && !hasPlaceholder) base.Nodes.Add(new TreeNode { Name = PlaceholderName });
			else if (!wantPlaceholder && hasPlaceholder) RemovePlaceholder();
		}
	}

	public class UltraTree : TreeView, ISupportInitialize
	{
		private TreeNodesCollection nodes;

		public UltraTree()
		{
			HideSelection = false;
			Override = new Override();
		}

		public new TreeNodesCollection Nodes { get { return nodes ?? (nodes = new TreeNodesCollection(this, null, base.Nodes)); } }
		public Override Override { get; private set; }
		public EventManager EventManager { get; } = new EventManager();
		/// <summary>
		/// Stored only; nothing in this stub reads it, whereas UltraTree uses it to set how far the
		/// tree can scroll past its last node.
		/// </summary>
		public ScrollBounds ScrollBounds { get; set; }

		public event AfterNodeChangedEventHandler AfterActivate;
		public new event AfterNodeChangedEventHandler AfterSelect;
		public new event BeforeNodeChangedEventHandler BeforeExpand;
		public new event BeforeNodeChangedEventHandler BeforeCollapse;
		public new event AfterNodeChangedEventHandler AfterExpand;

		/// <summary>The node that has the focus; setting it selects it.</summary>
		public UltraTreeNode ActiveNode
		{
			// The active node here is always the WinForms selected node, while UltraTree keeps the
			// active node apart from the selected nodes.
			get { return SelectedNode as UltraTreeNode; }
			set { SelectedNode = value; }
		}

		/// <summary>
		/// Holds at most the one selected node, because the underlying TreeView selects only one,
		/// whereas UltraTree's selection can hold several nodes.
		/// </summary>
		public ArrayList SelectedNodes
		{
			get
			{
				ArrayList list = new ArrayList();
				if (SelectedNode is UltraTreeNode) list.Add(SelectedNode);
				return list;
			}
		}

		public new UltraTreeNode TopNode
		{
			get { return base.TopNode as UltraTreeNode; }
			set { base.TopNode = value; }
		}

		public UltraTreeNode GetNodeFromPoint(Point point) { return GetNodeAt(point) as UltraTreeNode; }
		public UltraTreeNode GetNodeFromPoint(int x, int y) { return GetNodeAt(x, y) as UltraTreeNode; }

		public void RefreshSort()
		{
			Nodes.Resort();
			foreach (UltraTreeNode n in Nodes) RefreshSort(n);
		}

		private static void RefreshSort(UltraTreeNode node)
		{
			node.Nodes.Resort();
			foreach (UltraTreeNode n in node.Nodes) RefreshSort(n);
		}

		void ISupportInitialize.BeginInit() { }
		void ISupportInitialize.EndInit() { }

		protected override void OnAfterSelect(TreeViewEventArgs e)
		{
			base.OnAfterSelect(e);
			UltraTreeNode node = e.Node as UltraTreeNode;
			if (node == null || !EventManager.AllEventsEnabled) return;
			if (AfterSelect != null) AfterSelect(this, new NodeEventArgs(node));
			if (AfterActivate != null) AfterActivate(this, new NodeEventArgs(node));
		}

		/// <summary>BeforeExpand of a node without children; false when cancelled.</summary>
		internal bool FillOnExpand(UltraTreeNode node)
		{
			if (!EventManager.AllEventsEnabled || BeforeExpand == null) return true;
			CancelableNodeEventArgs args = new CancelableNodeEventArgs(node);
			BeforeExpand(this, args);
			return !args.Cancel;
		}

		/// <summary>A double click expands a node without children, as one with children.</summary>
		protected override void OnNodeMouseDoubleClick(TreeNodeMouseClickEventArgs e)
		{
			base.OnNodeMouseDoubleClick(e);
			UltraTreeNode node = e.Node as UltraTreeNode;
			if (node != null && ((TreeNode) node).Nodes.Count == 0) node.Expanded = true;
		}

		protected override void OnBeforeExpand(TreeViewCancelEventArgs e)
		{
			base.OnBeforeExpand(e);
			UltraTreeNode node = e.Node as UltraTreeNode;
			if (node == null || !EventManager.AllEventsEnabled) return;
			CancelableNodeEventArgs args = new CancelableNodeEventArgs(node);
			if (BeforeExpand != null) BeforeExpand(this, args);
			e.Cancel = args.Cancel;
			if (!args.Cancel && node.Nodes.Count > 0) node.RemovePlaceholder();
		}

		protected override void OnAfterExpand(TreeViewEventArgs e)
		{
			base.OnAfterExpand(e);
			UltraTreeNode node = e.Node as UltraTreeNode;
			if (node == null) return;
			node.ApplyStyle();
			if (EventManager.AllEventsEnabled && AfterExpand != null) AfterExpand(this, new NodeEventArgs(node));
		}

		protected override void OnBeforeCollapse(TreeViewCancelEventArgs e)
		{
			base.OnBeforeCollapse(e);
			UltraTreeNode node = e.Node as UltraTreeNode;
			if (node == null || !EventManager.AllEventsEnabled) return;
			CancelableNodeEventArgs args = new CancelableNodeEventArgs(node);
			if (BeforeCollapse != null) BeforeCollapse(this, args);
			e.Cancel = args.Cancel;
		}

		protected override void OnAfterCollapse(TreeViewEventArgs e)
		{
			base.OnAfterCollapse(e);
			if (e.Node is UltraTreeNode) ((UltraTreeNode) e.Node).ApplyStyle();
		}
	}
}
