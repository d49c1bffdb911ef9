/*
 * A tree item for one subsidy source. Its header is a TextBlock bound one-way to the source's
 * ssName, and its colour follows the node's selection state. A null placeholder child makes the
 * expander show until Populate clears it and marks the node loaded. Drops are accepted only on
 * RegionTreeNode targets, and adding or removing children only touches Items once the node is
 * loaded.
 */
using System;
using System.Linq;
using Landscape.Business.Data;
using Landscape.Data;
using LandscapeHelper;
using MibeTo;
using MibeTo.Converters;
using System.Windows.Controls;
using System.Windows.Data;
namespace Landscape
{
    public class SubsidyTreeNode : DRABETROTreeViewItem
    {
        #region Constructor

        /// <summary>
        /// The tree is handed to the base; the manager and parent are stored so delete logic and
        /// child creation can reach them.
        /// </summary>
        public SubsidyTreeNode(DRABETROTreeViewItem parent, SubsidySource subsidy, SubsidiesManager manager, DRABETROTreeView tree) : base(tree)
        {
            Manager = manager;
            ParentItem = parent;
            AllowDragAndDrop = true;
            AllowDrop = true;

            // Add empty child item so expand/collapse buttons are displayed
            Items.Add(null);

            // The null placeholder added just above stays until Populate clears Items.
            TextBlock embeddedTextBlock1 = new TextBlock
            {
                Margin = new System.Windows.Thickness(5, 0, 0, 0),
            };
            // Foreground tracks the node's own IsSelected through ForegroundConverter, so the
            // header colour changes as selection moves.
            embeddedTextBlock1.SetBinding(TextBlock.ForegroundProperty, new Binding
            {
                Path = new System.Windows.PropertyPath("IsSelected"),
                Source = this,
                Mode = BindingMode.OneWay,
                Converter = new ForegroundConverter(),
            });

            // Text is bound one-way to the source's ssName, so the header shows the name but never
            // writes back to it.
            embeddedTextBlock1.SetBinding(TextBlock.TextProperty, new Binding
            {
                Path = new System.Windows.PropertyPath("ssName"),
                Source = subsidy,
                Mode = BindingMode.OneWay,
            });

            Header = embeddedTextBlock1;
            Subsidy = subsidy;
            // Tag holds the same SubsidySource as Subsidy.
            Tag = subsidy;
        }

        #endregion

        #region Public Properties

        public SubsidySource Subsidy { get; set; }

        public SubsidiesManager Manager { get; set; }

        public DRABETROTreeViewItem ParentItem { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// loadChildren is ignored: Populate removes the placeholder, adds no children, and sets
        /// IsNodeLoaded; if that throws, the node is Reset.
        /// </summary>
        public override void Populate(bool loadChildren)
        {
            try
            {
                Items.Clear();

                IsNodeLoaded = true;
            }
            catch (Exception)
            {
                DebugOnlyBase.Break();
                Reset();
            }
        }

        #endregion

        #region Overrides of DRABETROTreeViewItem


        /// <summary>
        /// Builds a node for the source with the given node as parent and the parent's tree, then
        /// appends it to that node's Items.
        /// </summary>
        private void CreateSubsidy(SubsidySource source, DRABETROTreeViewItem node)
        {
            var newRegion = new SubsidyTreeNode(node, source, Manager, node.ParentTree);
            node.Items.Add(newRegion);
        }
        #region Drag and Drop

        /// <summary>
        /// Only RegionTreeNode instances count as valid drop targets.
        /// </summary>
        public override bool IsValidDropTarget(DRABETROTreeViewItem node)
        {
            return node is RegionTreeNode;
        }

        #endregion

        #region Child Management

        /// <summary>
        /// Only SubsidyTreeNode children are added, and only once the node is loaded; other types
        /// are silently ignored, and exceptions are logged rather than rethrown.
        /// </summary>
        public override void AddItem(DRABETROTreeViewItem node)
        {
            try
            {
                var regionNode = node as SubsidyTreeNode;
                if (regionNode != null)
                {
                    if (IsNodeLoaded)
                    {
                        Items.Add(node);
                    }
                }
            }
            catch (Exception e)
            {
                DebugOnlyBase.Break();
                Converter.WriteToLog(() => e.Message);
            }
        }

        /// <summary>
        /// Only a RegionTreeNode is removed from Items, and only when loaded; every path without an
        /// exception returns true, even when nothing was removed.
        /// </summary>
        public override bool RemoveItem(DRABETROTreeViewItem nodeToRemove, DRABETROTreeViewItem newParent)
        {
            try
            {
                if (nodeToRemove is RegionTreeNode)
                {
                    if (IsNodeLoaded)
                    {
                        Items.Remove(nodeToRemove);
                    }

                    return true;
                }
            }
            catch (Exception e)
            {
                DebugOnlyBase.Break();
                Converter.WriteToLog(() => e.Message);
                return false;
            }

            return true;
        }

        #endregion

        #region Copy/Link

        /// <summary>
        /// Copy and link are no-ops for this node type.
        /// </summary>
        public override void CopyItem(DRABETROTreeViewItem node)
        {
        }

        public override void LinkItem(DRABETROTreeViewItem node)
        {
        }

        #endregion

        #endregion
    }

}
