/*
 * Builds a tree node for an organisation or, when given no organisation, a root node with a
 * localised "Organisations" caption. The header shows a logo image and a name, both kept in step
 * with the organisation by one-way bindings, and its text colour follows the node's selection.
 * Populate loads child organisations and then sites from Connection.Context by filtering on this
 * organisation's oID, replacing a placeholder child that makes the node expandable before loading.
 * Only nodes bound to an organisation accept drops of organisation or site nodes, and the add,
 * copy and link overrides do nothing.
 */
using Landscape.Data;
using Landscape;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using MibeTo;
using MibeTo.Converters;

namespace Landscape
{
    public class OrganisationTreeNode : DRABETROTreeViewItem
    {
        public OrganisationTreeNode(DRABETROTreeViewItem parent, Organisation organisation, DRABETROTreeView tree)
            : base(tree)
        {
            AllowDragAndDrop = true;
            AllowDrop = true;

            string header = SelleRia.International.LocalisedWithComment("Organisations", "Property pages");

            if (organisation != null)
            {
                header = organisation.oName;
                // A null placeholder item gives the node children before it is populated; Populate
                // clears it.
                Items.Add(null);
            }

            StackPanel panel = new StackPanel { Orientation = Orientation.Horizontal };

            Image image = new Image { MaxWidth = 15, MaxHeight = 15 };

            image.SetBinding(Image.SourceProperty, new Binding
            {
                Path = new PropertyPath("oLogo"),
                Source = organisation,
                Converter = new ImageConverter(),
                Mode = BindingMode.OneWay
            });

            panel.Children.Add(image);

            TextBlock textBlock = new TextBlock { Text = header, Margin = new System.Windows.Thickness(5, 0, 0, 0) };

            // Foreground is bound to this node's own IsSelected, so the text colour changes as the
            // node is selected or deselected.
            textBlock.SetBinding(TextBlock.ForegroundProperty, new Binding
            {
                Path = new PropertyPath("IsSelected"),
                Source = this,
                Mode = BindingMode.OneWay,
                Converter = new ForegroundConverter()
            });

            // Only a real organisation gets a live text binding; the root keeps the localised
            // caption set above.
            if (organisation != null)
                textBlock.SetBinding(TextBlock.TextProperty, new Binding
                {
                    Path = new PropertyPath("oName"),
                    Source = organisation,
                    Mode = BindingMode.OneWay
                });

            panel.Children.Add(textBlock);

            Header = panel;
            Organisation = organisation;
            // Tag carries the organisation as well, so code that only sees the base item type can
            // reach it.
            this.Tag = organisation;
        }

        public Organisation Organisation { get; set; }

        public override void Populate(bool loadChildren)
        {
            try
            {
                // Clearing first means the placeholder or an earlier load is replaced rather than
                // added to.
                Items.Clear();
                // Direct children are those whose oParentID equals this oID; sites are added after
                // child organisations, so they follow them in the list.
                var organisations = Connection.Context.Organisations.Filter(s => s.oParentID == Organisation.oID);

                foreach (Organisation org in organisations)
                    CreateOrganisation(org, this);

                var sites = Connection.Context.Sites.Filter(s => s.sOrganisationID == Organisation.oID);

                foreach (Site site in sites)
                    CreateSite(site, this);

                // Set only after both lists were added; any exception skips this line and the
                // catch resets the node instead.
                IsNodeLoaded = true;
            }
            catch (Exception)
            {
                LandscapeHelper.DebugOnlyBase.Break();
                Reset();
            }
        }

        private void CreateOrganisation(Organisation organisation, DRABETROTreeViewItem node)
        {
            // The new child shares the given node's ParentTree.
            OrganisationTreeNode newNode = new OrganisationTreeNode(node, organisation, node.ParentTree);
            node.Items.Add(newNode);
        }

        private void CreateSite(Site site, DRABETROTreeViewItem node)
        {
            SiteTreeNode newNode = new SiteTreeNode(node, site);
            node.Items.Add(newNode);
        }

        public override bool IsValidDropTarget(DRABETROTreeViewItem node)
        {
            // The root node rejects every drop; an organisation node accepts only organisation and
            // site nodes.
            return Organisation != null && (node is OrganisationTreeNode || node is SiteTreeNode);
        }

        public override void AddItem(DRABETROTreeViewItem node)
        {
        }

        public override bool RemoveItem(DRABETROTreeViewItem nodeToRemove, DRABETROTreeViewItem newParent)
        {
            // Reports success without changing this node or its data.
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
            // The root has no organisation, so the localised caption is returned instead.
            if (Organisation == null)
                return SelleRia.International.LocalisedWithComment("Organisations", "Property Pages");

            return Organisation.oName;
        }
    }
}
