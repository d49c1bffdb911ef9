using System.Windows;
using System.Windows.Controls;

namespace MibeTo
{
    /// <summary>
    /// A node of a DRABETROTreeView. Its children are loaded by Populate the first time it is expanded;
    /// the drag and drop of the tree asks the nodes whether they take a node and hands it on to them.
    /// </summary>
    public abstract class DRABETROTreeViewItem : TreeViewItem, ITreeView
    {
        /// <summary>
        /// Null leaves ParentTree to search the containers.
        /// </summary>
        private readonly DRABETROTreeView _tree;

        /// <summary>
        /// The number of nodes whose children are still being loaded (each loader counts up before Populate and down after).
        /// </summary>
        public static int NodesToDo;

        protected DRABETROTreeViewItem(DRABETROTreeView tree)
        {
            _tree = tree;
        }

        /// <summary>
        /// The tree the node belongs to: the one it was made for, else the tree that holds it.
        /// </summary>
        public DRABETROTreeView ParentTree
        {
            get
            {
                if (_tree != null)
                    return _tree;

                // Null when the node is not yet held by any tree.
                ItemsControl owner = ItemsControl.ItemsControlFromItemContainer(this);
                while (owner != null && !(owner is DRABETROTreeView))
                    owner = ItemsControl.ItemsControlFromItemContainer(owner);
                return owner as DRABETROTreeView;
            }
        }

        /// <summary>
        /// Whether the node may be dragged to another node.
        /// </summary>
        public bool AllowDragAndDrop { get; set; }

        /// <summary>
        /// True once Populate has filled the node with its children.
        /// </summary>
        public bool IsNodeLoaded { get; set; }

        /// <summary>
        /// Fills the node with its children; loadChildren asks the children to fill themselves too.
        /// </summary>
        public abstract void Populate(bool loadChildren);

        /// <summary>
        /// Puts the node back in its unloaded state (one dummy child), so that the next expansion loads it again.
        /// </summary>
        public virtual void Reset()
        {
            Items.Clear();
            // The null child gives an unloaded node its expander arrow; Insert drops it again.
            Items.Add(null);
            IsNodeLoaded = false;
            // Collapsed so the next expansion raises OnExpanded and loads the node again.
            IsExpanded = false;
        }

        protected override void OnExpanded(RoutedEventArgs e)
        {
            // Loaded before the base raises Expanded, so handlers see the children. Until
            // IsNodeLoaded is true, every expansion calls Populate again.
            if (!IsNodeLoaded)
                Populate(false);
            base.OnExpanded(e);
        }

        /// <summary>
        /// Adds a child node; an unloaded node first gives up its dummy child.
        /// </summary>
        public void Insert(DRABETROTreeViewItem node)
        {
            // Only a lone null child counts as the dummy; real children are kept.
            if (Items.Count == 1 && Items[0] == null)
                Items.Clear();
            Items.Add(node);
        }

        public abstract bool IsValidDropTarget(DRABETROTreeViewItem node);

        /// <summary>
        /// Takes a node that was moved here (it has already been removed from its old parent).
        /// </summary>
        public abstract void AddItem(DRABETROTreeViewItem node);

        /// <summary>
        /// Gives up a node that moves to newParent; false keeps it here.
        /// </summary>
        public abstract bool RemoveItem(DRABETROTreeViewItem nodeToRemove, DRABETROTreeViewItem newParent);

        public abstract void CopyItem(DRABETROTreeViewItem node);

        public abstract void LinkItem(DRABETROTreeViewItem node);

        /// <summary>
        /// Deletes the node and what it holds; true when it was deleted.
        /// </summary>
        public virtual bool DeleteAll()
        {
            // The base deletes nothing.
            return false;
        }
    }
}
