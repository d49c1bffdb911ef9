/*
 * Shows one account code as a node in a tree view. Each node starts with a null placeholder child.
 * Populate later swaps it for one child node per account code in the same category whose parent
 * code is this one. Drag-and-drop overrides move a code under another one by setting its
 * AccountCode1 and moving nodes, and they only touch Items once the node has been loaded. Deleting
 * and creating codes go through the shared AccountCodesManager first, and then the visible tree is
 * updated to match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MibeTo.Converters;
using MibeTo;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Data;
using Landscape.Business.Data;
using Landscape.Data;
using LandscapeHelper;

namespace Landscape
{
    public class AccountCodeTreeNode : DRABETROTreeViewItem
    {
       
        public Data.AccountCode Code { get; set; }
        public AccountCodesManager Manager { get; set; }
        public DRABETROTreeViewItem ParentItem { get; set; }

        public AccountCodeTreeNode(DRABETROTreeViewItem parent, Data.AccountCode code, AccountCodesManager manager) : base(parent.ParentTree)
        {
            this.Manager = manager;
            this.ParentItem = parent;

            AllowDragAndDrop = true;

            AllowDrop = true;
            // A null placeholder gives the node one item, so the tree can offer to expand it
            // before any children are loaded; Populate clears the placeholder.
            this.Items.Add(null);

            TextBlock txtCode = new TextBlock();
            txtCode.Margin = new Thickness(5, 0, 0, 0);

            // Foreground follows this node's own IsSelected value through ForegroundConverter.
            txtCode.SetBinding(TextBlock.ForegroundProperty, new Binding()
            {
                Path = new PropertyPath("IsSelected"),
                Source = this,
                Mode = BindingMode.OneWay,
                Converter = new ForegroundConverter()
            });

            // The binding is one-way to the code's acAccCode, so changing that property in the
            // data refreshes the header text.
            txtCode.SetBinding(TextBlock.TextProperty, new Binding()
            {
                Path = new PropertyPath("acAccCode"),
                Source = code,
                Mode = BindingMode.OneWay,
            });

            

            this.Header = txtCode;

            Code = code;
            this.Tag = Code;

        }

        /// <summary>
        /// Fills the node with children
        /// </summary>
        public override void Populate(bool loadChildren)
        {
            try
            {
              
                // Clearing first removes the placeholder and any earlier children, so calling
                // Populate again never adds duplicates.
                this.Items.Clear();

                //fill with the children
                var codeAcc = Manager.Context.AccountCodes.Filter(c => c.AccountCodeCategory != null && c.AccountCodeCategory.accID == Code.acCategoryID && c.AccountCode1 != null && c.AccountCode1.acID == Code.acID).OrderBy(c => c.acAccCode);

                // Children are codes with the same category ID whose AccountCode1 parent has this
                // code's acID, ordered by acAccCode; codes with no category or no parent never
                // show up here.
                foreach (var codes in codeAcc)
                {
                    CreateAccountCode(codes, this);

                }

               

                this.IsNodeLoaded = true;
            }
            catch (Exception ex)
            {
                // IsNodeLoaded is set only after the query and the whole loop succeed; on failure
                // the node is reset instead.
                DebugOnlyBase.Break(ex);
                this.Reset();
            }
        }

        private void CreateAccountCode(Data.AccountCode code, DRABETROTreeViewItem node)
        {
            AccountCodeTreeNode codeNode = new AccountCodeTreeNode(node,code, this.Manager);
            node.Items.Add(codeNode);

        }

        public override bool IsValidDropTarget(DRABETROTreeViewItem node)
        {

            if (node is AccountCodeTreeNode&&this != node)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Changes the dropped code's parent in the data and points the node's ParentItem here. If
        /// this node is not loaded yet, the data change alone lets a later Populate show the child.
        /// </summary>
        public override void AddItem(DRABETROTreeViewItem node)
        {
            if(node is AccountCodeTreeNode)
            { 
                var c = ((node as AccountCodeTreeNode).Code);
                c.AccountCode1 = this.Code;
                (node as AccountCodeTreeNode).ParentItem = this;
                if (this.IsNodeLoaded)
                    this.Items.Add(node);
               
            }
        }

        /// <summary>
        /// Returns true for any account code node, whether or not it was in Items.
        /// </summary>
        public override bool RemoveItem(DRABETROTreeViewItem nodeToRemove, DRABETROTreeViewItem newParent)
        {
            if (nodeToRemove is AccountCodeTreeNode)
            {
                if (this.IsNodeLoaded)
                    this.Items.Remove(nodeToRemove);
                return true;
            }
            else
                return false;
        }

        public override void CopyItem(DRABETROTreeViewItem node)
        {

        }

        public override void LinkItem(DRABETROTreeViewItem node)
        {


        }

        /// <summary>
        /// Needs ParentItem to be set, because the node removes itself from its parent's Items
        /// after the manager deletes the code.
        /// </summary>
        public override bool DeleteAll()
        {
            Manager.DeleteAccountCode(Code);
            this.ParentItem.Items.Remove(this);


            return true;
        }

        public override string ToString()
        {

            string ret = Code.ToString();
            return ret;
        }

        public void CreateAccountCode()
        {
            // Populate runs first so the existing children are present and the placeholder is gone
            // before the new node is added.
            this.Populate(false);
            // Forces the loaded state even if Populate caught an exception, so later AddItem calls
            // add nodes directly.
            this.IsNodeLoaded = true;
            // The new code gets this code's category, this code as its parent, and a localised
            // default name.
            var node = Manager.CreateAccountCode(Code.AccountCodeCategory, Code, SelleRia.International.LocalisedWithComment("New Code", "Default name for a new account code"));
            CreateAccountCode(node, this);
        }
    }
}
