/*
 * Shows one account code category as a lazily filled tree node whose children are the category's
 * top-level account codes. The constructors add a placeholder child and bind the header text to
 * the category's name. Populate later replaces the placeholder with one AccountCodeTreeNode per
 * code. Drag and drop accepts only account code nodes: AddItem moves a dropped code into this
 * category at top level, and RemoveItem detaches it. Deleting and creating codes go through the
 * shared AccountCodesManager.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using LandscapeHelper;
using Landscape.Business.Data;
using Landscape.Data;
using MibeTo;
using MibeTo.Converters;
using SelleRia;

namespace Landscape
{
	/// <summary>
	///   the account code category TreeNode
	/// </summary>
	public class AccountCodeCategoryTreeNode : DRABETROTreeViewItem
	{
		public AccountCodeCategoryTreeNode(AccountCodeCategory category, AccountCodesManager manager) : base((DRABETROTreeView)null) {
			Manager = manager;
			AllowDragAndDrop = true;
			AllowDrop = true;
			// The null placeholder gives the node an item before its children are loaded; Populate
			// clears it.
			Items.Add(null);
			var tb = new TextBlock() { Margin = new Thickness(5, 0, 0, 0) };
			// Header colour follows this node's own IsSelected through ForegroundConverter.
			tb.SetBinding(TextBlock.ForegroundProperty, new Binding("IsSelected") { Source = this, Mode = BindingMode.OneWay, Converter = new ForegroundConverter() });
			// OneWay binding to the category's accName, so a renamed category updates the header
			// without rebuilding the node.
			tb.SetBinding(TextBlock.TextProperty, new Binding("accName") { Source = category, Mode = BindingMode.OneWay });
			Header = tb;

			this.Category = category;
			Tag = category;
		}
		/// <summary>
		/// Same setup as the root constructor, but takes the parent's tree and records the parent
		/// node.
		/// </summary>
		public AccountCodeCategoryTreeNode(DRABETROTreeViewItem parent, AccountCodeCategory category, AccountCodesManager manager) : base(parent.ParentTree) {
			Manager = manager;
			ParentItem = parent;
			AllowDragAndDrop = true;
			AllowDrop = true;
			Items.Add(null);
			var tb = new TextBlock() { Margin = new Thickness(5, 0, 0, 0) };
			tb.SetBinding(TextBlock.ForegroundProperty, new Binding("IsSelected") { Source = this, Mode = BindingMode.OneWay, Converter = new ForegroundConverter() });
			tb.SetBinding(TextBlock.TextProperty, new Binding("accName") { Source = category, Mode = BindingMode.OneWay });
			Header = tb;

			this.Category = category;
			Tag = category;
		}
	
		public AccountCodeCategory Category { get; set; }
		public AccountCodesManager Manager { get; set; }
		public DRABETROTreeViewItem ParentItem { get; set; }

		/// <summary>
		/// Rebuilds the children from Manager.Context. It keeps only codes of this category with a
		/// null acParentID, ordered by acAccCode. IsNodeLoaded is set only after every child is
		/// built; on an exception the node is Reset instead.
		/// </summary>
		public override void Populate(bool loadChildren) {
			try {
				Items.Clear();
				var codes = Manager.Context.AccountCodes.Filter(c => c.AccountCodeCategory.accID==Category.accID && c.acParentID==null).OrderBy(c => c.acAccCode);
				foreach (var code in codes) {
					CreateAccountCode(code, this);
				}
				IsNodeLoaded = true;
			} catch (Exception) {
				DebugOnlyBase.Break();
				Reset();
			}
		}

		void CreateAccountCode(AccountCode code, DRABETROTreeViewItem node) {
			var accCode = new AccountCodeTreeNode(node, code, Manager);
			node.Items.Add(accCode);
		}
		#region TreeViewItem functions
		public override bool IsValidDropTarget(DRABETROTreeViewItem node) {
			return node is AccountCodeTreeNode;
		}
		/// <summary>
		/// Re-parents the dropped code's data to this category and clears AccountCode1. The node is
		/// inserted only if children are already loaded; otherwise a later Populate builds them
		/// from the context.
		/// </summary>
		public override void AddItem(DRABETROTreeViewItem node) {
			if (node is AccountCodeTreeNode) {
				var accountCode = (node as AccountCodeTreeNode).Code;
				accountCode.AccountCodeCategory = Category;
				accountCode.AccountCode1 = null;
				(node as AccountCodeTreeNode).ParentItem = this;
				if (IsNodeLoaded)
					Items.Add(node);
			}
		}
		/// <summary>
		/// Returns true for account code nodes and false for anything else. The visible child is
		/// removed only when this node has loaded its children.
		/// </summary>
		public override bool RemoveItem(DRABETROTreeViewItem nodeToRemove, DRABETROTreeViewItem newParent) {
			if (nodeToRemove is AccountCodeTreeNode) {
				var accountCode = (nodeToRemove as AccountCodeTreeNode).Code;
				if (IsNodeLoaded)
					Items.Remove(nodeToRemove);
				return true;
			}
			return false;
		}
		public override void CopyItem(DRABETROTreeViewItem node) { }
		public override void LinkItem(DRABETROTreeViewItem node) { }
		/// <summary>
		/// Deletes only through the Manager and always returns true; removing the node from the
		/// tree is left to the caller.
		/// </summary>
		public override bool DeleteAll() {
			Manager.DeleteAccountCodeCategory(Category);
			return true;
		}
		public override string ToString() {
			return Category.ToString();
		}
		#endregion
		/// <summary>
		/// Loads the existing children first, then asks the Manager for a new top-level code with
		/// the localised default name and adds one node for it.
		/// </summary>
		public void CreateAccountCode() {
			Populate(false);
			IsNodeLoaded = true;
			var code = Manager.CreateAccountCode(Category, null,
				International.LocalisedWithComment("New Code", "Default name for a new account code" ));
			if (IsNodeLoaded)
				CreateAccountCode(code, this);
		}
	}
}
