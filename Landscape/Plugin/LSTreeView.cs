/*
 * Extends a base tree view with Ctrl and Shift multi-selection, keeping the chosen TreeNodes in a
 * list whose count is mirrored into a bindable dependency property. Tree actions are routed by
 * reading the item's Project property through reflection, searching the tree for the node whose
 * Tag matches it, and letting that node run the action. A null action only raises RefreshTree.
 * Imports first climb to the item itself or its nearest ancestor whose Tag is a Project, and
 * removals submit the data connection's pending changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MibeTo;
using LandscapeHelper;

namespace Landscape.Plugin
{
    /// <summary>
    /// A DRABETROTreeView to display controlfile data.
    /// Implements all methods.
    /// </summary>
    public class LSTreeView : DRABETROTreeView
    {
        #region events
        /// <summary>
        /// Raised with the tree as sender for a full refresh, or with a single TreeNode as sender
        /// by NotifyRefreshTreeNode, so handlers can tell the two cases apart by the sender.
        /// </summary>
        public event EventHandler RefreshTree;
        public void NotifyRefreshTree()
        {
            if (RefreshTree != null)
            {
                RefreshTree.Invoke(this, new EventArgs { });
            }
        }

        public void NotifyRefreshTreeNode(TreeNode node)
        {
            if (RefreshTree != null)
            {
                RefreshTree.Invoke(node, new EventArgs());
            }
        }
        #endregion
        public LSTreeView()
        {
            // Selection tracking is driven by the single-selection change event, with
            // multi-selection layered on top using keyboard state.
            this.SelectedItemChanged += LSTreeView_SelectedItemChanged;
        }

        /// <summary>
        /// Nodes in the order they were selected; the last entry is the anchor for Shift range
        /// selection.
        /// </summary>
        List<TreeNode> _selectedItems = new List<TreeNode>();
        public List<TreeNode> SelectedNodes { get { return _selectedItems; } }

        /// <summary>
        /// Passes the same list and id to every top-level node; any deeper propagation is left to
        /// TreeNode.Populate.
        /// </summary>
        public void Populate(object list, Guid id)
        {
            foreach (TreeNode i in Items)
            {
                i.Populate(list, id);
            }
        }

        public int SelectedNodesCount
        {
            get { return (int)GetValue(SelectedNodesCountProperty); }
            set { SetValue(SelectedNodesCountProperty, value); }
        }

        /// <summary>
        /// Defaults to 0 and is reassigned at the end of each selection change, so bindings see the
        /// size of SelectedNodes.
        /// </summary>
        public static readonly System.Windows.DependencyProperty SelectedNodesCountProperty =
    System.Windows.DependencyProperty.Register("SelectedNodesCount", typeof(int), typeof(LSTreeView), new UIPropertyMetadata(0));

        void LSTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // A null or non-TreeNode selection returns here, leaving the current selection
            // untouched.
            if (!((e.NewValue) is TreeNode selectedNode)) return;


            // Captured before any clearing, so Shift can still extend from the previous anchor
            // after a non-Ctrl click empties the list.
            var oldSelection = _selectedItems.LastOrDefault();

            // Multi-Select handling if CTRL is pressed just add the item to the selected items list
            if (!KeyboardEx.IsCtrlKeyDown)
            {
                _selectedItems.ForEach(i => i.IsNodeSelected = false);
                _selectedItems.Clear();
            }

            if (KeyboardEx.IsShiftKeyDown && oldSelection != null)
            {
                // A range is built only between siblings under a TreeNode parent; otherwise Shift
                // acts like a plain click.
                if (selectedNode.Parent == oldSelection.Parent)
                {
                    if (selectedNode.Parent is TreeNode node)
                    {
                        var list = FlattenNodes(node.Items);
                        var indexOfSelectedNode = -1;
                        var indexOfOldSelection = -1;
                        // indexOfOldSelection receives the clicked node's position and
                        // indexOfSelectedNode the anchor's; the swap below puts the pair in
                        // ascending order either way.
                        for (var i = 0; i < list.Count; i++)
                        {
                            if (list[i].ID == selectedNode.ID)
                            {
                                indexOfOldSelection = i;
                            }

                            if (list[i].ID == oldSelection.ID)
                            {
                                indexOfSelectedNode = i;
                            }
                        }

                        // With the anchor at 5 and the click at 2, the pair becomes 2 to 5, so
                        // positions 2, 3, 4 and 5 are marked and appended.
                        if (indexOfSelectedNode > indexOfOldSelection)
                        {
                            var xold = indexOfSelectedNode;
                            indexOfSelectedNode = indexOfOldSelection;
                            indexOfOldSelection = xold;
                        }

                        for (var i = indexOfSelectedNode; i < (indexOfOldSelection + 1); i++)
                        {
                            list[i].IsNodeSelected = true;
                            _selectedItems.Add(list[i]);
                        }
                    }
                }
            }

            // After a Shift range the clicked node is already marked, so it falls through to the
            // else branch and stays selected.
            if (!selectedNode.IsNodeSelected)
            {
                selectedNode.IsNodeSelected = true;
                _selectedItems.Add(selectedNode);
            }

            else
            {
                // A marked node reaches this check only when Ctrl kept the list intact, so
                // Ctrl-clicking a node already in the list unmarks and removes it.
                if (!KeyboardEx.IsShiftKeyDown)
                {
                    if (selectedNode.IsNodeSelected && _selectedItems.Contains(selectedNode))
                    {
                        selectedNode.IsNodeSelected = false;
                        _selectedItems.Remove(selectedNode);
                    }
                }
            }

            SelectedNodesCount = _selectedItems.Count;

        }

        public override bool ForceCopy(DRABETROTreeViewItem source, DRABETROTreeViewItem destination)
        {
            // A copy is forced only for nodes whose runtime type name contains "AppraisalTreeNode"
            // and only when exactly one of source and destination implements IDefault; the XOR is
            // false when both or neither do.
            if (source != null && destination != null && source.GetType().ToString().Contains("AppraisalTreeNode"))
            {
                if ((destination is IDefault) ^ (source is IDefault))
                {
                    return true;
                }
            }
            return false;
        }

        public override void Import(string path, DRABETROTreeViewItem destination)
        {
            while (destination is TreeNode && !(destination.Tag is Landscape.Data.Project)) // an appraisal, unit or consolidation: the nearest folder above it
                destination = (destination as TreeNode).ParentNode;
            // The file path travels in the event's Tag, and DoAction routes it to the node tied to
            // the destination's Project.
            DoAction(new ActionInTreeEventArgs(destination, TreeActionType.ImportFile) { Tag = path });
        }

        public override bool ForceLink(DRABETROTreeViewItem source, DRABETROTreeViewItem destination)
        {
            return false;
        }

        /// <summary>
        /// Returns only the direct children, not deeper descendants, so Shift ranges stay within
        /// one sibling level.
        /// </summary>
        private List<TreeNode> FlattenNodes(ItemCollection items)
        {
            var ret = new List<TreeNode>();
            foreach (TreeNode tn in items)
            {
                ret.Add(tn);
            }
            return ret;
        }
    

        public void DoAction(ActionInTreeEventArgs e)
        {
            // A null argument carries no specific action and only asks listeners to refresh the
            // tree.
            if (e == null)
            {
                NotifyRefreshTree();
                return;
            }
            var item = e.Item;
            if (item == null)
            {
                return;
            }


            // Any item type exposing a Project property can be routed; items without one, or with
            // a null value, are ignored.
            var props = item.GetType().GetProperty("Project");
            if (props == null)
                return;

            var idObject = props.GetValue(item, new object[0]);
            if (idObject == null)
            {
                return;
            }
            TreeNode node = null;
            // Each top-level node's Tag is compared by reference with the project before its
            // subtree is searched; the first match wins.
            foreach (TreeNode n in Items)
            {
                if (n.Tag == idObject)
                {
                    node = n;
                    break;
                }

                node = FindNode(n, idObject);
                if (node != null)
                {
                    break;
                }
            }

            if (node != null)
            {
                node.DoAction(e);
            }
        }

        /// <summary>
        /// Depth-first, pre-order search comparing Tags with Equals; returns null when no
        /// descendant matches.
        /// </summary>
        private TreeNode FindNode(TreeNode node, object tag)
        {
            foreach (TreeNode n in node.Items)
            {
                if (n != null)
                {

                    if (n.Tag.Equals(tag))
                    {
                        return n;
                    }
                    var child = FindNode(n, tag);
                    if (child != null)
                    {
                        return child;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Removes the node from the top-level Items, then submits pending data changes; newParent
        /// is not used and the result is always true.
        /// </summary>
        public override bool RemoveItem(DRABETROTreeViewItem nodeToRemove, DRABETROTreeViewItem newParent)
        {
            Items.Remove(nodeToRemove);
            Landscape.Data.Connection.SubmitChanges(Landscape.Data.Connection.Context, false);
            return true;
        }

        /// <summary>
        /// A node cut and pasted here (on the right mouse button's release) is no longer shown as cut
        /// </summary>
        protected override void OnPreviewMouseRightButtonUp(System.Windows.Input.MouseButtonEventArgs e)
        {
            // PerformActionToNode holds the node the base tree is acting on; a stale cut is
            // dropped before the base class handles the release.
            var cut = PerformActionToNode as TreeNode;
            if (cut != null && (!cut.IsCut || cut.Parent == null) && PerformActionToNodeType == ActionPerfomedType.Cut)
                PerformActionToNode = cut = null; // its cut was cancelled (Escape), or it was deleted from the tree
            base.OnPreviewMouseRightButtonUp(e);
            // If the base handling consumed the pending cut, the node's cut mark is cleared.
            if (cut != null && PerformActionToNode == null)
                cut.IsCut = false;
        }

        /// <summary>
        /// Headers come back in the order the nodes appear in SelectedNodes.
        /// </summary>
        public override List<object> GetListOfHeaders()
        {
            List<object> ret = new List<object>();

            foreach (TreeNode item in SelectedNodes)
            {
                ret.Add(item.Header);
            }
            return ret;
        }
    }

    public class NodeComparer : System.Collections.Generic.IComparer<TreeNode>
    {
        public int Compare(TreeNode x, TreeNode y)
        {
            if(x.ID == y.ID)
            {
                return 0;
            }
            else
            {
                return 1;
            }
        }
    }
}
