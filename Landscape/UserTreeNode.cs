/*
 * Builds a leaf tree node for a user, showing the user's uName as a plain header whose colour
 * follows the node's selection. The name is copied once and not bound, so a later rename does not
 * update the header. Populate has no children to load, drops onto the node are always refused, and
 * the add, copy and link overrides do nothing.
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
    public class UserTreeNode : DRABETROTreeViewItem
    {
        /// <summary>
        /// The tree comes from the tree argument; parent is not read.
        /// </summary>
        public UserTreeNode(DRABETROTreeViewItem parent, Data.User user, DRABETROTreeView tree)
            : base(tree)
        {
            AllowDragAndDrop = true;
            AllowDrop = true;

            // user must not be null, because uName is read directly.
            TextBlock textBlock = new TextBlock { Text = user.uName };

            textBlock.SetBinding(TextBlock.ForegroundProperty, new Binding
                                                                   {
                                                                       Path = new PropertyPath("IsSelected"),
                                                                       Source = this,
                                                                       Mode = BindingMode.OneWay,
                                                                       Converter = new ForegroundConverter()
                                                                   });

            Header = textBlock;
            User = user;
            this.Tag = user;
        }

        public Data.User User { get; set; }

        public override void Populate(bool loadChildren)
        {
            try
            {
                Items.Clear();
                // Nothing to load, so clearing is enough to mark the node loaded.
                IsNodeLoaded = true;
            }
            catch (Exception)
            {
                LandscapeHelper.DebugOnlyBase.Break();
                Reset();
            }
        }

        private void CreateUser(Data.User user, DRABETROTreeViewItem node)
        {
            // The child shares the given node's ParentTree.
            UserTreeNode newNode = new UserTreeNode(node, user, node.ParentTree);
            node.Items.Add(newNode);
        }

        public override bool IsValidDropTarget(DRABETROTreeViewItem node)
        {
            // Returns false for every node, so nothing can be dropped onto a user.
            return false;
        }

        public override void AddItem(DRABETROTreeViewItem node)
        {
        }

        public override bool RemoveItem(DRABETROTreeViewItem nodeToRemove, DRABETROTreeViewItem newParent)
        {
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
            // User must be set, since its name is read directly.
            return User.uName;
        }
    }
}
