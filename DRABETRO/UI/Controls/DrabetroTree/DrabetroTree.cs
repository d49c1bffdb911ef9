/*
 * Declares the ReportTypes enum, a WPF tree view and its item type. Nodes in the tree can be moved
 * between any IDrabetroTree containers by dragging. A left-button press records the mouse
 * position. Once the mouse moves beyond a small threshold, OnMouseMove marks the selected node as
 * dragged and runs a blocking DoDragDrop. During that call, DragEnter and DragLeave set the
 * allowed effect, and OnDrop records the target in ItemTargeted. After the user confirms, the node
 * is removed from its parent container and added to the target. FinishDragOperation then resets
 * the shared drag state, and it also runs on mouse up.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Documents;

namespace DRABETRO.UI.Controls.DrabetroTree
{
    // Different type of reports used on SPC cards
    public enum ReportTypes : byte
    {
        APPRAISAL               = 0x00,
        CONSOLIDATION           = 0x01,
        APPRAISAL_AND_CONSOLIDATION = 0x02,
        /// <summary>
        /// The values are explicit bytes, and ADMIN stands apart from the contiguous 0 to 2 range.
        /// </summary>
        ADMIN                   = 0x64,
    }

    /// <summary>
    /// The root of a draggable tree, and also a drop container for top-level nodes. The drag state
    /// it holds lives in the private properties below.
    /// </summary>
    public class DrabetroTree : TreeView, IDrabetroTree
    {
        public DrabetroTree()
            : base()
        {
            // Without AllowDrop, WPF would not raise DragEnter, DragLeave or Drop on this control,
            // so no move could ever be targeted.
            AllowDrop = true;
        }

        /// <summary>
        /// Master switch for dragging from this tree, on by default. The change hook it calls does
        /// nothing.
        /// </summary>
        public static readonly DependencyProperty AllowDragAndDropProperty =
            DependencyProperty.Register("AllowDragAndDrop",
                                        typeof(Boolean),
                                        typeof(DrabetroTree),
                                        new FrameworkPropertyMetadata(
                                            true,
                                            FrameworkPropertyMetadataOptions.None,
                                            new PropertyChangedCallback(OnAllowDragAndDropChanged)));

        public Boolean AllowDragAndDrop
        {
            get { return (Boolean) GetValue(AllowDragAndDropProperty); }
            set { SetValue(AllowDragAndDropProperty, value); }
        }

        static void OnAllowDragAndDropChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as DrabetroTree).OnAllowDragAndDropChange(e);
        }

        public void OnAllowDragAndDropChange(DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Off by default, so no adorner is created unless a user of the control turns this on.
        /// </summary>
        public static readonly DependencyProperty ShowDragAdornerProperty =
            DependencyProperty.Register("ShowDragAdorner",
                                        typeof(Boolean),
                                        typeof(DrabetroTree),
                                        new FrameworkPropertyMetadata(
                                            false,
                                            FrameworkPropertyMetadataOptions.None,
                                            new PropertyChangedCallback(OnShowDragAdornerChanged)));

        public Boolean ShowDragAdorner
        {
            get { return (Boolean) GetValue(ShowDragAdornerProperty); }
            set { SetValue(ShowDragAdornerProperty, value); }
        }

        static void OnShowDragAdornerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as DrabetroTree).OnShowDragAdornerChange(e);
        }

        public void OnShowDragAdornerChange(DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// The opacity is read only when the adorner is created, so changing it mid-drag does not
        /// affect the current adorner.
        /// </summary>
        public static readonly DependencyProperty DragAdornerOpacityProperty =
            DependencyProperty.Register("DragAdornerOpacity",
                                        typeof(double),
                                        typeof(DrabetroTree),
                                        new FrameworkPropertyMetadata(
                                            0.7,
                                            FrameworkPropertyMetadataOptions.None,
                                            new PropertyChangedCallback(OnDragAdornerOpacityChanged)));

        public double DragAdornerOpacity
        {
            get { return (double) GetValue(DragAdornerOpacityProperty); }
            set { SetValue(DragAdornerOpacityProperty, value); }
        }

        static void OnDragAdornerOpacityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as DrabetroTree).OnDragAdornerOpacityChange(e);
        }

        public void OnDragAdornerOpacityChange(DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// A drag may start only when it is enabled on the tree, the left button is held, the
        /// pointer is not on a scrollbar, and the selected node exists and allows dragging itself.
        /// </summary>
        Boolean CanStartDragOperation
        {
            get
            {
                if (!AllowDragAndDrop ||
                    (Mouse.LeftButton != MouseButtonState.Pressed) ||
                    IsMouseOverScrollbar ||
                    CurrentItem == null ||
                    !CurrentItem.AllowDragAndDrop)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Set by OnDrop and read by OnMouseMove after DoDragDrop returns, to know where the node
        /// goes.
        /// </summary>
        IDrabetroTree ItemTargeted { get; set; }
        DrabetroTreeNode ItemToDrag { get; set; }
        /// <summary>
        /// Set true when a drag session starts and false in FinishDragOperation.
        /// </summary>
        Boolean IsDragInProgress { get; set; }

        // http://stackoverflow.com/questions/6042802/wpf-treeview-disable-drag-and-drop-over-scrollbar
        Boolean IsMouseOverScrollbar
        {
            // The hit test finds the element under the mouse, and the loop then climbs toward the
            // root looking for a ScrollBar. Visual and 3D elements climb the visual tree. Other
            // elements, such as text content that is not a Visual, climb the logical tree instead,
            // because VisualTreeHelper.GetParent throws for a non-visual.
            get
            {
                Point position = MouseUtilities.GetMousePosition(this);

                HitTestResult result = VisualTreeHelper.HitTest(this, position);

                if (result == null)
                    return false;

                DependencyObject dp = result.VisualHit;

                while (dp != null)
                {
                    if (dp is System.Windows.Controls.Primitives.ScrollBar)
                    {
                        return true;
                    }
                    else if (dp is Visual || dp is System.Windows.Media.Media3D.Visual3D)
                    {
                        dp = VisualTreeHelper.GetParent(dp);
                    }
                    else
                    {
                        dp = LogicalTreeHelper.GetParent(dp);
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// The layer that holds DragAdorner, kept so FinishDragOperation can remove the adorner
        /// from it.
        /// </summary>
        AdornerLayer Adorner { get; set; }
        DragDropEffect DragAdorner { get; set; }
        /// <summary>
        /// The anchor for the drag threshold and the adorner offsets. It is set on button press and
        /// reset when the adorner is created.
        /// </summary>
        Point LastMouseDownPoint { get; set; }

        DrabetroTreeNode CurrentItem
        {
            // Returns null when nothing is selected or when the selection is not a
            // DrabetroTreeNode, which blocks any drag.
            get { return SelectedItem as DrabetroTreeNode; }
        }

        void FinishDragOperation()
        {
            // The early return makes a plain click with no drag harmless, since OnMouseUp always
            // calls this method.
            if (ItemToDrag == null)
                return;

            ItemToDrag.IsBeingDragged = false;
            IsDragInProgress = false;
            ItemToDrag = null;

            if (Adorner != null)
            {
                Adorner.Remove(DragAdorner);
                DragAdorner = null;
                Adorner = null;
                // Forces a repaint so the removed adorner does not linger on screen.
                InvalidateVisual();
            }
        }

        /// <summary>
        /// The search starts at the element itself and climbs visual parents until it meets an
        /// IDrabetroTree. It returns null if the root is reached, or if the element was null to
        /// begin with.
        /// </summary>
        IDrabetroTree GetNearestContainer(DependencyObject element)
        {
            // Walk up the element tree to find a visual object that accepts drops
            // stackoverflow.com/a/2393969/300614

            IDrabetroTree container = element as IDrabetroTree;

            while ((container == null) && (element != null))
            {
                element = VisualTreeHelper.GetParent(element);
                container = element as IDrabetroTree;
            }

            return container;
        }

        AdornerLayer InitializeAdornerLayer()
        {
            // The VisualBrush paints a live image of the selected node, sized to its rendered
            // size.
            VisualBrush brush = new VisualBrush(CurrentItem);

            DragAdorner = new DragDropEffect(this, new Size(CurrentItem.RenderSize.Width, CurrentItem.RenderSize.Height), brush);
            DragAdorner.Opacity = DragAdornerOpacity;

            // Get the layer that the item being dragged is hovering over
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(this);
            layer.Add(DragAdorner);

            // Re-anchoring here makes the first offsets computed by UpdateDragAdornerLocation
            // start from the current pointer position.
            LastMouseDownPoint = MouseUtilities.GetMousePosition(this);

            // The caller stores this layer in Adorner so the adorner can be removed later.
            return layer;
        }

        void InitializeDragOperation()
        {
            IsDragInProgress = true;
            ItemToDrag.IsBeingDragged = true;
        }

        /// <summary>
        /// The horizontal offset is the pointer's movement since the anchor. The vertical offset is
        /// the dragged node's top within the tree plus the vertical movement. For example, a node
        /// at y=40, an anchor at (100,50) and a pointer at (130,70) give left 30 and top 40+20=60.
        /// </summary>
        void UpdateDragAdornerLocation()
        {
            if (!ShowDragAdorner)
                return;

            if (DragAdorner != null)
            {
                Point currentPosition = MouseUtilities.GetMousePosition(this);

                double leftOffset = currentPosition.X - LastMouseDownPoint.X;

                Point movingPointOffset = ItemToDrag.TranslatePoint(new Point(0, 0), this);
                double topOffset = movingPointOffset.Y + currentPosition.Y - LastMouseDownPoint.Y;

                DragAdorner.SetOffsets(leftOffset, topOffset);
            }
        }

        Boolean IsChildOf(DependencyObject parent, DependencyObject child)
        {
            return false;
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);

            // The anchor is recorded only when a drag could begin, so presses on scrollbars or on
            // nodes that cannot be dragged leave it unchanged.
            if (!CanStartDragOperation)
                return;

            // Save starting point, used later when determining if a user is dragging
            LastMouseDownPoint = MouseUtilities.GetMousePosition(this);
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            FinishDragOperation();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (!CanStartDragOperation)
                return;

            if (CurrentItem == null)
                return;

            // If the mouse moves enough then begin a drag
            Point currentMouseLocation = e.GetPosition(this);

            // Moves of up to 2 units on both axes are treated as jitter. A move from (100,50) to
            // (103,50) exceeds the threshold and starts the drag.
            if ((Math.Abs(currentMouseLocation.X - LastMouseDownPoint.X) <= 2.0) &&
                (Math.Abs(currentMouseLocation.Y - LastMouseDownPoint.Y) <= 2.0))
                return;

            // The node's logical parent, the tree or another node, is the container it will be
            // removed from. A parent that is not an IDrabetroTree cancels the drag.
            IDrabetroTree container = (CurrentItem.Parent) as IDrabetroTree;

            if (container == null)
                return;

            if (ItemToDrag == null)
                ItemToDrag = CurrentItem;

            // No item is being dragged, so we're starting a new operation
            if (!ItemToDrag.IsBeingDragged)
            {
                // If configured then display an adorner effect that represents the
                // item being dragged
                Adorner = ShowDragAdorner ? InitializeAdornerLayer() : null;

                // Startup drag/drop monitoring
                InitializeDragOperation();
            }

            // This call blocks until the drop or cancel. The drag events and OnDrop run inside it
            // and decide both the returned effect and ItemTargeted.
            DragDropEffects effect = DragDrop.DoDragDrop(ItemToDrag, ItemToDrag, DragDropEffects.Move);

            // In the prompt, {0} is the target and {1} is the dragged node, each shown through its
            // string form.
            if ((effect == DragDropEffects.Move) &&
                (ItemTargeted != null) &&
                (ItemToDrag != ItemTargeted))
            {
                // Prompt for approval of move
                if ((effect == DragDropEffects.Move) &&
                    (LandscapeHelper.International.MessageBox.Show(
                        String.Format(SelleRia.International.LocalisedWithComment(
                            "Do you want to move {1} to {0}?",
                            "project tree: 1=item to move, 0=folder to move it to"),
                            ItemTargeted,
                            ItemToDrag),
                        "DRABETRO ProVal LS", MessageBoxButton.YesNo) == MessageBoxResult.Yes))
                {
                    // The target node is expanded so the moved node is visible under it.
                    if (ItemTargeted as DrabetroTreeNode != null)
                        (ItemTargeted as DrabetroTreeNode).IsExpanded = true;

                    // The node is removed before it is added, because a WPF element can have only
                    // one logical parent. Adding it while it still sits in another Items
                    // collection would throw.
                    container.RemoveNode(ItemToDrag);

                    ItemTargeted.AddNode(ItemToDrag);
                }
            }

            // Runs whether the move was confirmed, declined or cancelled, so the node and adorner
            // always return to rest.
            FinishDragOperation();
        }

        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);

            // The drop defaults to no effect. Marking it handled keeps parent elements from
            // changing the result.
            e.Effects = DragDropEffects.None;
            e.Handled = true;

            IDrabetroTree container = GetNearestContainer(e.OriginalSource as UIElement);

            // A target qualifies when a container was found, is not the dragged node itself and
            // accepts that node.
            if ((container != null) &&
                (container != ItemToDrag) &&
                container.IsValidDropTarget(ItemToDrag) &&
                !IsChildOf(ItemToDrag, container as DependencyObject))
            {
                // Recording the target here lets OnMouseMove perform the move once DoDragDrop
                // returns Move.
                ItemTargeted = container;
                e.Effects = DragDropEffects.Move;
            }
        }

        protected override void OnDragEnter(DragEventArgs e)
        {
            base.OnDragEnter(e);
            // Entering and leaving both re-evaluate the container under the pointer, so the cursor
            // reflects the current target.
            CheckDropTarget(e);
        }

        protected override void OnDragLeave(DragEventArgs e)
        {
            base.OnDragLeave(e);
            CheckDropTarget(e);
        }

        /// <summary>
        /// Checks a potential target when a drag operation is going on.
        /// </summary>
        private void CheckDropTarget(DragEventArgs e)
        {
            // Drags that this tree did not start are ignored.
            if (ItemToDrag == null)
                return;

            IDrabetroTree targetItem = GetNearestContainer(e.OriginalSource as UIElement);

            if ((targetItem == null) ||
                (targetItem == ItemToDrag) ||
                (targetItem.IsValidDropTarget(ItemToDrag) == false) ||
                IsChildOf(ItemToDrag, targetItem as DependencyObject))
            {
                e.Effects = DragDropEffects.None;
            }
            else
            {
                e.Effects = DragDropEffects.Move;
                // The adorner position is updated only when the target is valid.
                UpdateDragAdornerLocation();
            }

            // Marking the event handled keeps default drag handling from overwriting the chosen
            // effect.
            e.Handled = true;
        }

        /// <summary>
        /// At the top level any non-null node is accepted.
        /// </summary>
        public virtual Boolean IsValidDropTarget(DrabetroTreeNode node)
        {
            if (node == null)
                return false;

            return true;
        }

        /// <summary>
        /// The node is appended after the existing items.
        /// </summary>
        public virtual void AddNode(DrabetroTreeNode node)
        {
            Items.Add(node);
        }

        /// <summary>
        /// Removing a node that is not present does nothing.
        /// </summary>
        public virtual void RemoveNode(DrabetroTreeNode node)
        {
            if (Items.Contains(node))
                Items.Remove(node);
        }
    }

    //--------------------------------------------------------------------------------------------

    public class DrabetroTreeNode : TreeViewItem, IDrabetroTree
    {
        /// <summary>
        /// A single tree item that is both a draggable node and a drop container for child nodes,
        /// using the same add and remove rules as the tree.
        /// </summary>
        public DrabetroTreeNode()
            : base()
        {
        }

        // DRAG AND DROP --------------------------------------------------------------

        public static readonly DependencyProperty AllowDragAndDropProperty =
            DependencyProperty.Register("AllowDragAndDrop",
                                        typeof(Boolean),
                                        typeof(DrabetroTreeNode),
                                        new FrameworkPropertyMetadata(
                                            true,
                                            FrameworkPropertyMetadataOptions.None,
                                            new PropertyChangedCallback(OnAllowDragAndDropChanged)));

        /// <summary>
        /// Per-node switch read by CanStartDragOperation, on by default.
        /// </summary>
        public Boolean AllowDragAndDrop
        {
            get { return (Boolean) GetValue(AllowDragAndDropProperty); }
            set { SetValue(AllowDragAndDropProperty, value); }
        }

        static void OnAllowDragAndDropChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as DrabetroTreeNode).OnAllowDragAndDropChange(e);
        }

        public void OnAllowDragAndDropChange(DependencyPropertyChangedEventArgs e)
        {
        }

        public static readonly DependencyProperty IsBeingDraggedProperty =
            DependencyProperty.Register("IsBeingDragged",
                                        typeof(Boolean),
                                        typeof(DrabetroTreeNode),
                                        new FrameworkPropertyMetadata(
                                            false,
                                            FrameworkPropertyMetadataOptions.None,
                                            new PropertyChangedCallback(OnIsBeingDraggedChanged)));

        /// <summary>
        /// The tree sets this when a drag session starts and clears it in FinishDragOperation.
        /// OnMouseMove reads it to avoid restarting a session that is already running.
        /// </summary>
        public Boolean IsBeingDragged
        {
            get { return (Boolean) GetValue(IsBeingDraggedProperty); }
            set { SetValue(IsBeingDraggedProperty, value); }
        }

        static void OnIsBeingDraggedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as DrabetroTreeNode).OnIsBeingDraggedChange(e);
        }

        public void OnIsBeingDraggedChange(DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Every drop check on a node throws unless a subclass overrides this, so a node type used
        /// as a drop target needs its own rule.
        /// </summary>
        public virtual Boolean IsValidDropTarget(DrabetroTreeNode node)
        {
            throw new NotImplementedException("Please override me!");
        }

        public virtual void AddNode(DrabetroTreeNode node)
        {
            Items.Add(node);
        }

        public virtual void RemoveNode(DrabetroTreeNode node)
        {
            // Removing a node that is not present does nothing.
            if (Items.Contains(node))
                Items.Remove(node);
        }
    }
}
