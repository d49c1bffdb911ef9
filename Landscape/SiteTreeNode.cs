/*
 * Builds a leaf tree node for a site, with header text bound one-way to the site's sName and a
 * colour that follows the node's selection. The tree is taken from the parent node instead of a
 * separate argument. Populate has nothing to load, so it only clears items and marks the node
 * loaded. The node rejects every drop, and its add, copy and link overrides do nothing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using MibeTo;
using MibeTo.Converters;

namespace Landscape
{
    public class SiteTreeNode : DRABETROTreeViewItem
    {
        /// <summary>
        /// parent must not be null, because its ParentTree is read before the constructor body
        /// runs.
        /// </summary>
        public SiteTreeNode(DRABETROTreeViewItem parent, Data.Site site)
            : base(parent.ParentTree)
        {
            AllowDragAndDrop = true;
            AllowDrop = true;

            // Site must not be null here, since sName is read for the initial text before the
            // binding below takes over.
            TextBlock textBlock = new TextBlock { Text = site.sName };

            // Text colour follows this node's IsSelected through the converter.
            textBlock.SetBinding(TextBlock.ForegroundProperty, new Binding
                                                                   {
                                                                       Path = new PropertyPath("IsSelected"),
                                                                       Source = this,
                                                                       Mode = BindingMode.OneWay,
                                                                       Converter = new ForegroundConverter()
                                                                   });

            if (site != null)
                textBlock.SetBinding(TextBlock.TextProperty, new Binding
                                                                 {
                                                                     Path = new PropertyPath("sName"),
                                                                     Source = site,
                                                                     Mode = BindingMode.OneWay
                                                                 });

            Header = textBlock;
            Site = site;
            this.Tag = site;
        }

        public Data.Site Site { get; set; }

        public override void Populate(bool loadChildren)
        {
            try
            {
                Items.Clear();
                // With no children to fetch, the node counts as loaded as soon as it is cleared.
                IsNodeLoaded = true;
            }
            catch (Exception)
            {
                LandscapeHelper.DebugOnlyBase.Break();
                Reset();
            }
        }

        private void CreateSite(Data.Site site, DRABETROTreeViewItem node)
        {
            // The new node takes its tree from the given node.
            SiteTreeNode newNode = new SiteTreeNode(node, site);
            node.Items.Add(newNode);
        }

        public override bool IsValidDropTarget(DRABETROTreeViewItem node)
        {
            // Returns false for every node, so nothing can be dropped onto a site.
            return false;
        }

        public override void AddItem(DRABETROTreeViewItem node)
        {
        }

        public override bool RemoveItem(DRABETROTreeViewItem nodeToRemove, DRABETROTreeViewItem newParent)
        {
            // Reports success without changing anything.
            return true;
        }

        public override void CopyItem(DRABETROTreeViewItem node)
        {
        }

        public override void LinkItem(DRABETROTreeViewItem node)
        {
        }

        public override bool DeleteAll()
        {
            return false;
        }

        public override string ToString()
        {
            // Site must be set, since its name is read directly.
            return Site.sName;
        }
    }
}
