/*
 * A user control around the tree view PART_SectionMap that exposes a bindable SectionMapItems
 * collection, reads and sets the selected item, and re-raises item mouse-up events as
 * MouseUpOnItemEvent. Selecting an item first finds its generated TreeViewItem through a
 * depth-first search of container generators, then selects it and scrolls it into view.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Converter = System.Converter;

namespace ProValPlugin
{
    /// <summary>
    /// Interaction logic for DRABETROSectionMapTreeView.xaml
    /// </summary>
    public partial class DRABETROSectionMapTreeView : UserControl
    {
        #region ---------- TREE DEFINITION ----------

        /// <summary>
        /// Registered with a null default, so SectionMapItems is null until something assigns or
        /// binds it.
        /// </summary>
        public static readonly DependencyProperty SectionMapItemsProperty = DependencyProperty.Register("SectionMapItems",
            typeof(IEnumerable), typeof(DRABETROSectionMapTreeView), new UIPropertyMetadata(null));

        public DRABETROSectionMapTreeView() => InitializeComponent();

        public IEnumerable SectionMapItems
        {
            get => (IEnumerable)GetValue(SectionMapItemsProperty);
            set => SetValue(SectionMapItemsProperty, value);
        }

        public object SelectedItem => PART_SectionMap.SelectedItem;

        public void SetSelectedItem(object item)
        {
            try
            {
                // A null result means no generated container was found for the item, so the method
                // quietly does nothing.
                TreeViewItem tvi = ContainerFromItem(PART_SectionMap, item);
                if (tvi == null)
                    return;

                // Calls the IsSelected setter and the parameterless BringIntoView through
                // reflection; any exception from lookup or invocation is caught below, logged, and
                // not rethrown.
                typeof(TreeViewItem).GetMethod("set_IsSelected").Invoke(tvi, new object[] { true });
                typeof(TreeViewItem).GetMethod("BringIntoView", new Type[0]).Invoke(tvi, null);
            }
            catch (Exception ex)
            {
                Converter.WriteToLog(() => ex.ToString());
                LandscapeHelper.DebugOnlyBase.Break();
            }
        }

        private TreeViewItem ContainerFromItem(TreeView treeView, object item)
        {
            // Checks root-level items first, since the root generator only knows top-level
            // containers.
            TreeViewItem container = (TreeViewItem)treeView.ItemContainerGenerator.ContainerFromItem(item);
            if (container != null)
                return container;

            return ContainerFromItem(treeView.ItemContainerGenerator, treeView.Items, item);
        }

        /// <summary>
        /// Searches depth-first, trying each child's own generator before descending into that
        /// child's items.
        /// </summary>
        private TreeViewItem ContainerFromItem(ItemContainerGenerator parentItemContainerGenerator, ItemCollection itemCollection, object item)
        {
            foreach (object childItem in itemCollection)
            {
                TreeViewItem parentContainer = (TreeViewItem)parentItemContainerGenerator.ContainerFromItem(childItem);
                // A child without a generated container ends the search at this level with null,
                // so its later siblings are not checked.
                if (parentContainer == null)
                    return null;

                TreeViewItem testedContainer = (TreeViewItem)parentContainer.ItemContainerGenerator.ContainerFromItem(item);
                if (testedContainer != null)
                    return testedContainer;

                TreeViewItem recursiveContainer = ContainerFromItem(parentContainer.ItemContainerGenerator, parentContainer.Items, item);
                if (recursiveContainer != null)
                    return recursiveContainer;
            }
            return null;
        }

        #endregion TREE DEFINITION

        #region ---------- PROPERTY CHANGED  DEFINITION ----------

        public delegate void MouseUpOnItemHandler(object sender, MouseButtonEventArgs e);

        public event MouseUpOnItemHandler MouseUpOnItemEvent;

        private void NotifyMouseUpOnItem(MouseButtonEventArgs e)
        {
            // With no subscribers the mouse-up is dropped; otherwise the sender is this control
            // and the event args pass through unchanged.
            if (MouseUpOnItemEvent != null)
                MouseUpOnItemEvent(this, e);
        }

        #endregion PROPERTY CHANGED

        #region ---------- PRIVATE FUNCTIONS ----------

        private void Item_MouseUp(object sender, MouseButtonEventArgs e)
        {
            NotifyMouseUpOnItem(e);
        }

        #endregion PRIVATE FUNCTIONS
    }
}
