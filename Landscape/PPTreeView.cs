/*
 * A WPF control that builds its tree and bottom button panel in code. Each value of
 * PPTreeViewMenuItems becomes both a context-menu item and a button, and both raise
 * PPTreeViewContextMenuClicked with that value. Refresh is the one entry point for data: it moves
 * the PropertyChanged subscriptions from the old items to the new ones at every depth, forwarding
 * them as TreeItemColPropertyChanged, and rebuilds the item template from the display flags.
 * Dragging an item onto another makes the target its Parent. The flags are read only when the
 * template is built, so set them before assigning TreeData or calling Refresh.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Shapes;
using Images;

namespace Landscape
{
    /// <summary>
    /// The constructor walks Enum.GetValues, so this order is the order of the menu items and
    /// buttons.
    /// </summary>
    public enum PPTreeViewMenuItems { Add, Edit, Refresh, Remove }

    public class PPTreeViewContextMenuClickEventArgs : EventArgs
    {
        public PPTreeViewContextMenuClickEventArgs(PPTreeViewMenuItems menuClicked)
        {
            MenuClicked = menuClicked;
        }

        public PPTreeViewMenuItems MenuClicked { get; private set; }
    }

    public delegate void TreeItemColPropertyChangedEventHandler(object sender, TreeItemColPropertyChangedEventArgs e);

    public delegate void PPTreeViewContextMenuClickEventHandler(object sender, PPTreeViewContextMenuClickEventArgs e);

    /// <summary>
    /// The tree of a property page (PPProject): shows TreeItemCols with an optional check box, the image that TypesMapping gives
    /// their Type and their name (a text box when IsEditable); items are moved by drag and drop; the Add/Edit/Refresh/Remove
    /// commands of its context menu and button panel are handed to the page (PPTreeViewContextMenuClicked).
    /// </summary>
    public class PPTreeView : UserControl
    {
        private readonly TreeView _tree = new TreeView();
        private readonly StackPanel _buttons = new StackPanel { Orientation = Orientation.Horizontal, Visibility = Visibility.Collapsed };
        /// <summary>
        /// The popup is not hit-testable, so it never catches the drop under the pointer;
        /// Tree_DragOver moves it relative to the tree.
        /// </summary>
        private readonly Popup _dragAdorner = new Popup { AllowsTransparency = true, IsHitTestVisible = false, Placement = PlacementMode.Relative };
        /// <summary>
        /// Every item subscribed by the last Refresh, kept so that the next Refresh can unsubscribe
        /// them all; otherwise replaced items would go on raising TreeItemColPropertyChanged.
        /// </summary>
        private readonly List<TreeItemCol> _watched = new List<TreeItemCol>();
        private IEnumerable<TreeItemCol> _treeData;
        /// <summary>
        /// The position of the last left-button press in tree coordinates; a drag starts only once
        /// the mouse has moved far enough from it.
        /// </summary>
        private Point _dragStart;

        public event TreeItemColPropertyChangedEventHandler TreeItemColPropertyChanged;
        public event PPTreeViewContextMenuClickEventHandler PPTreeViewContextMenuClicked;

        public PPTreeView()
        {
            TypesMapping = new Dictionary<string, ImageTypes>();
            DragAdornerOpacity = 1;
            _tree.ContextMenu = new ContextMenu();
            // Each handler captures its own loop value, so each menu item and button reports its
            // own command.
            foreach (PPTreeViewMenuItems command in Enum.GetValues(typeof(PPTreeViewMenuItems)))
            {
                var menu = new MenuItem { Header = command.ToString() };
                menu.Click += (s, e) => PPTreeViewContextMenuClicked?.Invoke(this, new PPTreeViewContextMenuClickEventArgs(command));
                _tree.ContextMenu.Items.Add(menu);
                var button = new MibeTo.DRABETROButton { Content = command.ToString() };
                button.Click += (s, e) => PPTreeViewContextMenuClicked?.Invoke(this, new PPTreeViewContextMenuClickEventArgs(command));
                _buttons.Children.Add(button);
            }
            _tree.PreviewMouseLeftButtonDown += (s, e) => _dragStart = e.GetPosition(_tree);
            _tree.PreviewMouseMove += Tree_PreviewMouseMove;
            _tree.DragOver += Tree_DragOver;
            _tree.Drop += Tree_Drop;
            _dragAdorner.PlacementTarget = _tree;
            var panel = new DockPanel();
            DockPanel.SetDock(_buttons, Dock.Bottom);
            panel.Children.Add(_buttons);
            panel.Children.Add(_tree);
            Content = panel;
        }

        /// <summary>
        /// These three are read only by ItemTemplate, so a change shows only after the next
        /// Refresh.
        /// </summary>
        public bool IsCheckBoxVisible { get; set; }
        public bool IsImageVisible { get; set; }
        public bool IsEditable { get; set; }
        public bool ShowDragAdorner { get; set; }
        public double DragAdornerOpacity { get; set; }

        public bool AllowDragDrop
        {
            get { return _tree.AllowDrop; }
            set { _tree.AllowDrop = value; }
        }

        public bool IsButtonsPanelVisible
        {
            get { return _buttons.Visibility == Visibility.Visible; }
            set { _buttons.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        /// <summary>
        /// The image of each item Type.
        /// </summary>
        public Dictionary<string, ImageTypes> TypesMapping { get; set; }

        public IEnumerable<TreeItemCol> TreeData
        {
            get { return _treeData; }
            set { Refresh(value); }
        }

        public event RoutedPropertyChangedEventHandler<object> SelectedItemChanged
        {
            add { _tree.SelectedItemChanged += value; }
            remove { _tree.SelectedItemChanged -= value; }
        }

        /// <summary>
        /// ItemsSource is cleared first so that passing the same collection again still regenerates
        /// the containers with the new template. Items added to the data later are not watched
        /// until the next Refresh.
        /// </summary>
        public void Refresh(IEnumerable<TreeItemCol> data)
        {
            _watched.ForEach(i => i.PropertyChanged -= Item_PropertyChanged);
            _watched.Clear();
            _treeData = data;
            Watch(data);
            _tree.ItemTemplate = ItemTemplate();
            _tree.ItemsSource = null;
            _tree.ItemsSource = data;
        }

        /// <summary>
        /// Builds the path from the item with that ID up through Parent, then expands each level
        /// and selects the last. For C under B under A, the stack pops A (expand), then B (expand),
        /// then C (select). An unknown ID leaves the path empty, so nothing is selected.
        /// </summary>
        public void Refresh(IEnumerable<TreeItemCol> data, Guid idToSelect)
        {
            Refresh(data);
            var item = Flatten(data).FirstOrDefault(i => i.ID == idToSelect);
            var path = new Stack<TreeItemCol>();
            for (var i = item; i != null; i = i.Parent)
                path.Push(i);
            ItemsControl container = _tree;
            while (path.Count > 0 && container != null)
            {
                // A level's child containers exist only after layout, so layout runs before each
                // lookup; a container that still isn't generated ends the walk.
                container.UpdateLayout();
                var next = container.ItemContainerGenerator.ContainerFromItem(path.Pop()) as TreeViewItem;
                if (next == null) break;
                if (path.Count > 0) next.IsExpanded = true;
                else next.IsSelected = true;
                container = next;
            }
        }

        private void Watch(IEnumerable<TreeItemCol> items)
        {
            foreach (var item in Flatten(items))
            {
                item.PropertyChanged += Item_PropertyChanged;
                _watched.Add(item);
            }
        }

        /// <summary>
        /// Pre-order and lazy: a parent comes before its children, a null collection yields
        /// nothing, and the tree is walked again on each enumeration.
        /// </summary>
        private static IEnumerable<TreeItemCol> Flatten(IEnumerable<TreeItemCol> items)
        {
            return items == null ? Enumerable.Empty<TreeItemCol>() : items.SelectMany(i => new[] { i }.Concat(Flatten(i.Children)));
        }

        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            TreeItemColPropertyChanged?.Invoke(this, new TreeItemColPropertyChangedEventArgs(e.PropertyName, (TreeItemCol)sender));
        }

        /// <summary>
        /// A check box bound to IsChecked and a 16×16 type image are added only when their flags
        /// are set. The name is a two-way TextBox when IsEditable, otherwise a one-way TextBlock.
        /// Children supply the next level.
        /// </summary>
        private HierarchicalDataTemplate ItemTemplate()
        {
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            if (IsCheckBoxVisible)
            {
                var check = new FrameworkElementFactory(typeof(CheckBox));
                check.SetBinding(ToggleButton.IsCheckedProperty, new Binding("IsChecked"));
                panel.AppendChild(check);
            }
            if (IsImageVisible)
            {
                var image = new FrameworkElementFactory(typeof(Rectangle));
                image.SetValue(WidthProperty, 16.0);
                image.SetValue(HeightProperty, 16.0);
                image.SetValue(MarginProperty, new Thickness(0, 0, 4, 0));
                image.SetBinding(Shape.FillProperty, new Binding("Type") { Converter = new TypeImageConverter(this) });
                panel.AppendChild(image);
            }
            var name = new FrameworkElementFactory(IsEditable ? typeof(TextBox) : typeof(TextBlock));
            name.SetBinding(IsEditable ? TextBox.TextProperty : TextBlock.TextProperty, new Binding("Name") { Mode = IsEditable ? BindingMode.TwoWay : BindingMode.OneWay });
            panel.AppendChild(name);
            return new HierarchicalDataTemplate(typeof(TreeItemCol)) { ItemsSource = new Binding("Children"), VisualTree = panel };
        }

        /// <summary>
        /// Looks the item's Type up in the owner's current TypesMapping on each conversion; a null
        /// or unmapped Type falls back to the Folder image.
        /// </summary>
        private class TypeImageConverter : IValueConverter
        {
            private readonly PPTreeView _owner;
            public TypeImageConverter(PPTreeView owner) { _owner = owner; }

            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                ImageTypes type;
                return VisualBrushes.getVisual(value != null && _owner.TypesMapping.TryGetValue((string)value, out type) ? type : ImageTypes.Folder, false);
            }

            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }

        #region drag and drop
        /// <summary>
        /// Walks up the visual tree from the hit element to the nearest TreeViewItem, so a nested
        /// item wins over its ancestors; returns null outside any item.
        /// </summary>
        private static TreeItemCol ItemAt(DependencyObject element)
        {
            for (var e = element; e != null; e = System.Windows.Media.VisualTreeHelper.GetParent(e))
                if (e is TreeViewItem)
                    return ((TreeViewItem)e).DataContext as TreeItemCol;
            return null;
        }

        private void Tree_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Both button state and distance are checked, so a plain click never starts a drag.
            // Movement beyond the system minimum on either axis is enough.
            if (!AllowDragDrop || e.LeftButton != MouseButtonState.Pressed) return;
            var moved = e.GetPosition(_tree) - _dragStart;
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance && Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance) return;
            var item = ItemAt(e.OriginalSource as DependencyObject);
            if (item == null) return;
            if (ShowDragAdorner)
            {
                _dragAdorner.Child = new TextBlock { Text = item.Name, Opacity = DragAdornerOpacity };
                _dragAdorner.IsOpen = true;
            }
            // DoDragDrop blocks until the drop ends or is cancelled, so the finally always closes
            // the adorner afterwards.
            try
            {
                DragDrop.DoDragDrop(_tree, item, DragDropEffects.Move);
            }
            finally
            {
                _dragAdorner.IsOpen = false;
            }
        }

        private void Tree_DragOver(object sender, DragEventArgs e)
        {
            var item = e.Data.GetData(typeof(TreeItemCol)) as TreeItemCol;
            var target = ItemAt(e.OriginalSource as DependencyObject);
            // Move is offered only over an item that the dragged item does not hold, and that is
            // not already its parent; over anything else the pointer shows no drop.
            e.Effects = item != null && target != null && !item.Holds(target) && item.Parent != target ? DragDropEffects.Move : DragDropEffects.None;
            var at = e.GetPosition(_tree);
            // Keeps the adorner 12 units to the right of the pointer.
            _dragAdorner.HorizontalOffset = at.X + 12;
            _dragAdorner.VerticalOffset = at.Y;
            e.Handled = true;
        }

        private void Tree_Drop(object sender, DragEventArgs e)
        {
            var item = e.Data.GetData(typeof(TreeItemCol)) as TreeItemCol;
            var target = ItemAt(e.OriginalSource as DependencyObject);
            // Repeats the DragOver test because a drop arrives here whatever effect was shown. The
            // move itself is only the Parent assignment; this control changes no collection.
            if (item != null && target != null && !item.Holds(target) && item.Parent != target)
                item.Parent = target;
            e.Handled = true;
        }
        #endregion
    }
}
