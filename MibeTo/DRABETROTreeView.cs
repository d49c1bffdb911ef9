using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace MibeTo
{
    /// <summary>
    /// A TreeView of DRABETROTreeViewItems with drag and drop between its nodes: a node dropped on another moves
    /// there (the old parent gives it up by RemoveItem, the new one takes it by AddItem), with Ctrl it is copied
    /// (CopyItem), with Alt linked (LinkItem); files dropped on a node are imported.
    /// </summary>
    public class DRABETROTreeView : TreeView, ITreeView
    {
        /// <summary>
        /// Both are set on every left button press; _dragSource is cleared once a drag starts.
        /// </summary>
        private Point _dragStart;
        private DRABETROTreeViewItem _dragSource;

        public DRABETROTreeView()
        {
            // Without AllowDrop the tree receives no DragOver or Drop.
            AllowDrop = true;
        }

        /// <summary>
        /// True where the node dragged from source to destination must be copied whatever the keys say.
        /// </summary>
        public virtual bool ForceCopy(DRABETROTreeViewItem source, DRABETROTreeViewItem destination)
        {
            return false;
        }

        /// <summary>
        /// True where the node dragged from source to destination must be linked whatever the keys say.
        /// </summary>
        public virtual bool ForceLink(DRABETROTreeViewItem source, DRABETROTreeViewItem destination)
        {
            return false;
        }

        /// <summary>
        /// Imports a file dropped on destination. A plain tree takes no files.
        /// </summary>
        public virtual void Import(string path, DRABETROTreeViewItem destination)
        {
        }

        /// <summary>
        /// The headers of the selected nodes: the text a drag carries out of the tree.
        /// </summary>
        public virtual List<object> GetListOfHeaders()
        {
            List<object> ret = new List<object>();
            if (SelectedItem is HeaderedItemsControl item)
                ret.Add(item.Header);
            return ret;
        }

        /// <summary>
        /// Top level nodes: only nodes of this tree may be moved here.
        /// </summary>
        public virtual bool IsValidDropTarget(DRABETROTreeViewItem node)
        {
            // Used when the tree itself is the parent: it takes only nodes whose ParentTree is
            // this tree.
            return node != null && node.ParentTree == this;
        }

        /// <summary>
        /// Gives up a top level node that moves to newParent.
        /// </summary>
        public virtual bool RemoveItem(DRABETROTreeViewItem nodeToRemove, DRABETROTreeViewItem newParent)
        {
            // False tells Move to leave the node where it is and add it nowhere.
            if (!Items.Contains(nodeToRemove))
                return false;
            Items.Remove(nodeToRemove);
            return true;
        }

        /// <summary>
        /// Climbs from the element hit to the nearest node. Content elements that are not Visuals
        /// are climbed through the logical tree. Null when the hit was outside every node.
        /// </summary>
        private static DRABETROTreeViewItem NodeAt(object source)
        {
            DependencyObject element = source as DependencyObject;
            while (element != null && !(element is DRABETROTreeViewItem))
                element = element is Visual ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
            return element as DRABETROTreeViewItem;
        }

        /// <summary>
        /// True when node is ancestor itself or lies anywhere below it. Dropping a node into its
        /// own subtree is refused with this check.
        /// </summary>
        private static bool IsInside(DRABETROTreeViewItem node, DRABETROTreeViewItem ancestor)
        {
            for (ItemsControl c = node; c != null; c = ItemsControl.ItemsControlFromItemContainer(c))
                if (c == ancestor)
                    return true;
            return false;
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            _dragStart = e.GetPosition(this);
            _dragSource = NodeAt(e.OriginalSource);
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);
            if (e.LeftButton != MouseButtonState.Pressed || _dragSource == null || !_dragSource.AllowDragAndDrop)
                return;

            Vector moved = e.GetPosition(this) - _dragStart;
            // Moves shorter than the system drag distance on both axes stay a click.
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance &&
                Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;

            DRABETROTreeViewItem source = _dragSource;
            // Cleared before DoDragDrop so later mouse moves start no second drag until the next
            // press.
            _dragSource = null;
            DataObject data = new DataObject(typeof(DRABETROTreeViewItem), source);
            // The text format serves drops outside the tree: the selected headers, one per line.
            data.SetText(string.Join(Environment.NewLine, GetListOfHeaders()));
            DragDrop.DoDragDrop(source, data, DragDropEffects.Move | DragDropEffects.Copy | DragDropEffects.Link);
        }

        private DragDropEffects EffectOf(DragEventArgs e, out DRABETROTreeViewItem source, out DRABETROTreeViewItem target)
        {
            target = NodeAt(e.OriginalSource);
            source = e.Data.GetData(typeof(DRABETROTreeViewItem)) as DRABETROTreeViewItem;

            // Files are checked before nodes. Files dropped on a node are copied in, and files
            // dropped on empty space are refused.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
                return target != null ? DragDropEffects.Copy : DragDropEffects.None;

            // Only a node of this tree is accepted, and never onto itself.
            if (source == null || source == target || source.ParentTree != this)
                return DragDropEffects.None;
            if (target == null || !target.IsValidDropTarget(source) || IsInside(target, source)) // no move to the root: only to a node
                return DragDropEffects.None;

            // Ctrl wins over Alt when both are held, and ForceCopy is asked before ForceLink.
            if ((e.KeyStates & DragDropKeyStates.ControlKey) != 0 || ForceCopy(source, target))
                return DragDropEffects.Copy;
            if ((e.KeyStates & DragDropKeyStates.AltKey) != 0 || ForceLink(source, target))
                return DragDropEffects.Link;
            return DragDropEffects.Move;
        }

        protected override void OnDragOver(DragEventArgs e)
        {
            base.OnDragOver(e);
            // Set on every DragOver so the cursor shows what a drop here would do.
            e.Effects = EffectOf(e, out _, out _);
            e.Handled = true;
        }

        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);
            // Recomputed at the drop, since the keys held may have changed since the last
            // DragOver.
            DragDropEffects effect = EffectOf(e, out DRABETROTreeViewItem source, out DRABETROTreeViewItem target);
            e.Effects = effect;
            e.Handled = true;
            if (effect == DragDropEffects.None)
                return;

            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                foreach (string path in (string[])e.Data.GetData(DataFormats.FileDrop))
                    Import(path, target);
                return;
            }

            if (target != null && effect != DragDropEffects.Move)
                target.IsExpanded = true; // loaded before the copy or link is added, as Move does
            if (effect == DragDropEffects.Copy)
            {
                if (target != null)
                    target.CopyItem(source);
            }
            else if (effect == DragDropEffects.Link)
            {
                if (target != null)
                    target.LinkItem(source);
            }
            else
                Move(source, target);
        }

        private void Move(DRABETROTreeViewItem source, DRABETROTreeViewItem target)
        {
            // A top level node's container is this tree; anything that is not an ITreeView also
            // falls back to the tree.
            ITreeView oldParent = ItemsControl.ItemsControlFromItemContainer(source) as ITreeView ?? this;
            // The node is removed before it is added, since WPF refuses an element that still has
            // another logical parent.
            if (!oldParent.RemoveItem(source, target))
                return;
            if (target != null)
            {
                target.IsExpanded = true; // loaded before the node is added, so that the load does not add it again
                target.AddItem(source);
            }
            else
                Items.Add(source);
            source.IsSelected = true;
        }

        /// <summary>
        /// The node cut or copied from its context menu: it is pasted on the node where the right mouse button is released next.
        /// </summary>
        public DRABETROTreeViewItem PerformActionToNode { get; set; }

        /// <summary>
        /// Copy pastes a copy; any other value moves the node.
        /// </summary>
        public ActionPerfomedType PerformActionToNodeType { get; set; }

        protected override void OnPreviewMouseRightButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseRightButtonUp(e);
            DRABETROTreeViewItem source = PerformActionToNode;
            DRABETROTreeViewItem target = NodeAt(e.OriginalSource);
            // The same rules as a drag; an invalid target keeps the node pending for the next
            // release.
            if (source == null || target == null || source == target || !source.AllowDragAndDrop || !target.IsValidDropTarget(source) || IsInside(target, source))
                return;

            // Cleared before acting so the node is pasted only once.
            PerformActionToNode = null;
            if (PerformActionToNodeType == ActionPerfomedType.Copy)
            {
                target.IsExpanded = true; // loaded before the copy is added, as Move does
                target.CopyItem(source);
            }
            else
                Move(source, target);
            // Handled only after a paste; any other release goes on as usual.
            e.Handled = true;
        }
    }
}
