/*
 * Provides the shared behaviour of appraisal tree nodes: a cached style, a preview tooltip,
 * double-click expansion, saving, and a context menu whose report submenus and item states depend
 * on the node's Tag, the user's permissions and lock state. The constructor applies the style and
 * tooltip and, for child nodes, inherits the parent's two context menus and read-only flag. When a
 * menu opens, OnContextMenuOpening throttles repeated openings and calls ApplyContextMenu, which
 * finds the menu items by Name and shows, hides, enables or relabels them. Report items built by
 * LoadReportMenus send clicks to report_Click or reportCombined_Click, which collect appraisals
 * and hand the generated control to the plugin container.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Data;
using System.Linq;

using Landscape.Plugin;

using DRABETRO.BL.Core;
using DRABETRO.UI.Controls;
using SelleRia;

using Landscape.Data;
using ProValLS.BusinessRules;
using Interfaces;

using LandscapeHelper;
using MibeTo;

namespace Landscape.ProVal {
	/// <summary>
	/// Abstract; derived nodes supply Populate, Saving and HeaderTextChanged, whose base versions
	/// here either do nothing or throw.
	/// </summary>
	public abstract class ProValTreeNode : TreeNode {
		/// <summary>
		/// Time of this instance's last ApplyContextMenu call; the constructor sets it, so a menu
		/// opened within one second of creation skips the refresh.
		/// </summary>
		private DateTime _lastTime_ApplyContextMenu_Called;

		/// <summary>
		/// The handler is attached only after the template is applied; a Header that is not a
		/// TreeNodeHeader gets no handler.
		/// </summary>
		public override void OnApplyTemplate() {
			base.OnApplyTemplate();
			var tnh = Header as TreeNodeHeader;
			if (tnh != null) {
				tnh.HeaderTextChanged += tnh_HeaderTextChanged;
			}
		}

		// Occurs when: "Text" is changed by Edit mode of the TNH via commisioning from TreeNodeTemplate
		private void tnh_HeaderTextChanged(object sender, EventArgs e) => HeaderTextChanged((sender as TreeNodeHeader).HeaderText);

		/// <summary>
		/// Lets derived nodes react to a header renamed in edit mode; the base does nothing.
		/// </summary>
		internal virtual void HeaderTextChanged(string newText) {
		}

		#region Context Menu Events

		/// <summary>
		/// Builds the appraisal list from the tree's multi-selection. Appraisal nodes add their
		/// appraisal; consolidation nodes add every member appraisal for batch reports and only
		/// their own appraisal otherwise. With nothing collected it falls back to this node's
		/// appraisal. Example: two appraisal nodes plus a consolidation of three, on a batch
		/// report, yield five appraisals and the title "Report - " followed by the report name.
		/// </summary>
		private void report_Click(object sender, RoutedEventArgs e) {
			Converter.WriteToLog(() => "report clicked");

			// Marked handled because nested report items carry this same handler, and an unhandled
			// Click would bubble up and run the parent report too.
			e.Handled = true;
			// LoadReportMenus puts the report on Tag; a click on an item without one is ignored.
			var item = (sender as MenuItem).Tag as IReport;

			if (item == null) {
				return;
			}

			var appraisals = new List<IEditableAppraisal>();

			// Only an LSTreeView exposes SelectedNodes; in any other tree the selection step is
			// skipped and the fallback below applies.
			var tree = GetTreeView(this) as LSTreeView;
			if (tree != null) {
				foreach (var node in tree.SelectedNodes) {
					if (node is AppraisalTreeNode)
						appraisals.Add((node as AppraisalTreeNode).Appraisal);

					else if (node is ConsolidatedAppraisalTreeNode) {
						if (item.rType == EReportType.ERT_Batch) {
							foreach (var i in (node as ConsolidatedAppraisalTreeNode).Appraisals) {
								appraisals.Add(i);
							}
						}
						else
							appraisals.Add((node as ConsolidatedAppraisalTreeNode).Appraisal);
					}
				}
			} // So we collect all the selected nodes under SelectedNodes list that is connected to Appraisals list

			if (appraisals.Count == 0)
				appraisals.Add(Appraisal);

			// A single appraisal names the report after itself; several appraisals share the
			// generic "Report" prefix.
			string name = "Report";
			if (appraisals.Count == 1)
				name = appraisals.GetFirst().Name;

			if (Plugin != null) {
				// The appraisals are saved before creating the report
				Plugin.Container.Save(appraisals.Select(i => i.aID).ToList());
				var uc = new ContentControl {
					Content = Plugin.XMLReport(appraisals, item.rID, $"{name} - {item.rName}")
				};

				// Each shown control gets a new Guid as its id, so opening the same report twice
				// gives two separate entries; the caption uses the tree's selected item text.
				Plugin.Container.ShowControl($"{(tree as TreeView).SelectedItem} - {item.rName}", null, closeable: false, id: Guid.NewGuid(), uc, Plugin);
			}
		}

		/// <summary>
		/// Handles the Combine entry that LoadReportMenus adds under a report with children. The id
		/// from Tag, or null when Tag is not an IReport, goes to CombineReport with a flag for
		/// consolidation scope. A null result from CombineReport shows nothing.
		/// </summary>
		protected void reportCombined_Click(object sender, RoutedEventArgs e) {
			Converter.WriteToLog(() => "reportCombined clicked");
			Guid? report_ID = null;

			var item = (sender as MenuItem).Tag as IReport;
			if (item != null)
				report_ID = item.rID;

			if (Plugin != null) {
				// Consolidation scope applies when this node is a consolidation node or its direct
				// parent is one; higher ancestors are not checked.
				var onlyConsolidations = (this is ConsolidatedAppraisalTreeNode || ParentNode is ConsolidatedAppraisalTreeNode);
				var uc = Plugin.CombineReport(Appraisal, report_ID, onlyConsolidations);
				if (uc == null)
					return;

				var wrapper = new UserControl {
					Content = uc
				};

				Plugin.Container.ShowControl($"{Appraisal.Name} - Combined", null, closeable: false, id: Guid.NewGuid(), wrapper, Plugin);
			}
		}

		/// <summary>
		/// Climbs logical parents recursively until it reaches a TreeView; a chain that hits any
		/// other parent type, or none, yields null.
		/// </summary>
		private TreeView GetTreeView(TreeViewItem node) {
			if (node.Parent is TreeView)
				//We've won the battle!
				return node.Parent as TreeView;
			if (node.Parent is TreeViewItem)
				//Keep searching for the horse
				return GetTreeView(node.Parent as TreeViewItem);
			//The node was not in a TreeView
			return null;
		}

		/// <summary>
		/// Reports with this id are never added to the menu by LoadReportMenus.
		/// </summary>
		private static Guid SensitivityReportID = new Guid("C77EAB96-1968-4E2A-878B-E34D8E0AA163");

		/// <summary>
		/// Adds an item for the report when nodesSelected lies in the report's inclusive min..max
		/// range, then recurses into its child reports with the same count. Example: with min 1,
		/// max 1 and two nodes selected, the report and its whole subtree are skipped. An item left
		/// with at least one child also gets a trailing Combine entry. Exceptions are logged and
		/// sent to the container status instead of being thrown.
		/// </summary>
		protected void LoadReportMenus(MenuItem parent, IReport report, int nodesSelected) {
			try {
				if (report.rMinimumSelectedAppraisalCount > nodesSelected || report.rMaximumSelectedAppraisalCount < nodesSelected) {
					return;
				}

				if (report.rID == SensitivityReportID) {
					// sensitivity reports are extremly unstable and slow. Don't show for now
					return;
				}

				MenuItem mi = new MenuItem {
					Header = report.rName
				};
				mi.Tag = report;
				mi.Click += report_Click;

				parent.Items.Add(mi);

				//gets the child reports of the current report - child reports will be shown as sub-menus
				foreach (IReport childReport in Landscape.ProVal.Plugin.GetChildReports(report.rID)) {
					LoadReportMenus(mi, childReport, nodesSelected);
				}

				//Adds a Combine option if child reports exist
				if (mi.Items.Count > 0) {
					// Combine carries the parent report on its Tag, so reportCombined_Click
					// receives the parent report's id, not a child's.
					MenuItem combine = new MenuItem {
						Header = "Combine"
					};
					combine.Tag = report;
					combine.Click += reportCombined_Click;

					mi.Items.Add(combine);
				}
			} catch (Exception ex) {
				Converter.WriteToLog(() => ex.ToString());
				Plugin.Container.AddStatus(ex);
				LandscapeHelper.DebugOnlyBase.Break();
			}
		}

		#endregion Context Menu Events

		/// <summary>
		/// Deletion needs a writable user, a writable node and no lock on this node's ID in the
		/// current context.
		/// </summary>
		public virtual bool CanDelete => !Connection.CurrentUser.IsReadOnlyUser && !Node_IsReadOnly && !Connection.Context.IsLocked(ID);

		public virtual IEditableAppraisal Appraisal { get; set; }

		/// <summary>
		/// Records the creation time for the menu throttle, applies the cached style and the shared
		/// tooltip, and for child nodes copies the parent's menu references, so a whole subtree
		/// uses the same two ContextMenu instances.
		/// </summary>
		public ProValTreeNode(Landscape.Plugin.TreeNode parent, string name, Guid id, IPlugin plugin, DRABETROTreeView tree) : base(parent, name, id, plugin, tree) {
			_lastTime_ApplyContextMenu_Called = DateTime.Now;

			// The resource lookup runs only until one node finds the style; every later node
			// reuses the static cache, and a failed lookup is simply tried again by the next node.
			if (_provalTreeNodeTemplate == null)
				_provalTreeNodeTemplate = TryFindResource("ProValTreeNodeTemplate") as Style;
			if (_provalTreeNodeTemplate != null)
				Style = _provalTreeNodeTemplate;

			CreateToolTip(this);

			if (parent != null) {
				// the units of an appraisal and the appraisals of a consolidation have the menus of the node they are under
				Node_ContextMenu = parent.Node_ContextMenu;
				Node_ContextMenuReadOnly = parent.Node_ContextMenuReadOnly;
				// The normal menu is shown first; IsReadOnlyChanged swaps to the read-only one
				// when needed.
				ContextMenu = Node_ContextMenu;
				// A per-id read-only answer from the user wins; when IsReadOnly returns null the
				// parent's flag is inherited.
				Node_IsReadOnly = Connection.CurrentUser.IsReadOnly(id) ?? parent.Node_IsReadOnly;
			}

			PropertyChanged += ProValTreeNode_PropertyChanged;
		}

		/// <summary>
		/// One Preview instance serves as the tooltip of every node; node_ToolTipOpening refills
		/// its items just before it appears.
		/// </summary>
		public static Preview rootPreview = new Preview();

		public bool IsPartOfConsolidation { get; set; }

		private void CreateToolTip(TreeNode node) {
			node.ToolTip = rootPreview;
			node.ToolTipOpening += node_ToolTipOpening;
			ToolTipService.SetShowDuration(node, 30 * 1000); // 30 seconds
			ToolTipService.SetInitialShowDelay(node, 1 * 1000); // 1 second
			ToolTipService.SetBetweenShowDelay(node, 500); // 0.5 seconds
		}

		/// <summary>
		/// Fills the tooltip from the node's Tag when it implements IPreviewable, passing 20 to
		/// GetPreviewItems; otherwise the event is marked handled, which stops the tooltip from
		/// showing. Because the Preview is shared, items left by the previous node are cleared
		/// first. Errors are written out and not rethrown.
		/// </summary>
		private void node_ToolTipOpening(object sender, ToolTipEventArgs e) {
			IPreviewable p = (sender as TreeNode).Tag as IPreviewable;
			if (p == null) {
				e.Handled = true;
				return;
			}

			try {
				var items = p.GetPreviewItems(20);
				var tooltip = (sender as TreeNode).ToolTip as Preview;
				if (tooltip == null)
					tooltip = new Preview();

				tooltip.Items.Clear();

				foreach (var i in items) {
					tooltip.Items.Add(i);
				}
			} catch (Exception ex) {
				DRABETRO.BL.Core.HelperFuncs.Writeline(ex);
				LandscapeHelper.DebugOnlyBase.Break();
			}
		}

		/// <summary>
		/// Swaps between the two inherited menus; the read-only state also greys the node's text.
		/// </summary>
		public override void IsReadOnlyChanged() {
			if (Node_IsReadOnly) {
				ContextMenu = Node_ContextMenuReadOnly;
				Foreground = Brushes.Gray;
			} else {
				ContextMenu = Node_ContextMenu;
			}
		}
		/// <summary>
		/// Occurs whenever the menu opens
		/// </summary>
		protected override void OnContextMenuOpening(ContextMenuEventArgs e) {
			try {
				// Any opening within 1000 ms of the last one on any node is ignored, since
				// _lastMenuOpened is static. The finally block stamps the time even on this early
				// return. Example: openings at 0 s, 0.6 s and 1.2 s: the second is ignored and
				// restamps, so the third, only 0.6 s later, is ignored too.
				if ((DateTime.UtcNow - _lastMenuOpened).TotalMilliseconds < 1000) {
					return;
				}
				// The menu is populated only on the change from closed to open;
				// OnContextMenuClosing clears the flag again.
				var populate = !IsContextMenuOpened;
				IsContextMenuOpened = true;

				if (populate) {
					ApplyContextMenu();
				}
			} catch (Exception ex) {
				Converter.WriteToLog(() => ex.ToString());
				LandscapeHelper.DebugOnlyBase.Break();
			} finally {
				_lastMenuOpened = DateTime.UtcNow;
			}
		}

		private static DateTime _lastMenuOpened = DateTime.UtcNow;

		protected override void OnContextMenuClosing(ContextMenuEventArgs e) {
			base.OnContextMenuClosing(e);
			IsContextMenuOpened = false;
		}

		/// <summary>
		/// Derived nodes that are filled from a unit type list must override this; the base always
		/// throws.
		/// </summary>
		public virtual void Populate(List<ProValLS.BusinessRules.cUnitType> list) {
			throw new Exception("This method must be overriden!!");
		}

		/// <summary>
		/// Walks up from node and returns true at the first ancestor that is a system-folder
		/// Project whose text equals "Trash", ignoring case; reaching the top gives false.
		/// </summary>
		private bool ParentIsTrash(TreeNode node) {
			if (node == null)
				return false;

			var isSystemFolder = false;

			if (node.Tag is Landscape.Data.Project) {
				isSystemFolder = (node.Tag as Landscape.Data.Project).pIsSystemFolder;
			}

			// The title is the node's ToString output, read through Format.
			var title = string.Format("{0}", node);

			if (isSystemFolder && !string.IsNullOrEmpty(title) && title.IsEquivalentTo("Trash", StringComparison.InvariantCultureIgnoreCase))
				return true;

			return ParentIsTrash(node.ParentNode);
		}

		/// <summary>
		/// Same upward walk as ParentIsTrash, but matches any ancestor whose text contains "Recent"
		/// (case-sensitive) and skips the system-folder check.
		/// </summary>
		private bool ParentIsRecent(TreeNode node) {
			if (node == null)
				return false;

			var title = string.Format("{0}", node);

			if (!string.IsNullOrEmpty(title) && title.Contains("Recent"))
				return true;

			return ParentIsRecent(node.ParentNode);
		}

		/// <summary>
		/// Static, so one flag is shared by all nodes; the tenure branches of ApplyContextMenu set
		/// it and the appraisal branch clears it.
		/// </summary>
		public static bool IsTenureProcessed = false;

		/// <summary>
		/// Sets each menu item's visibility, weight, enabled state or header by its Name, using one
		/// of three rule sets: an Appraisal Tag, a unit-type Tag on a TenureTreeNode, or the same
		/// on a DefaultTenureTreeNode. Any other Tag leaves the menu as it was, and items not named
		/// in a branch keep their earlier state.
		/// </summary>
		public void ApplyContextMenu() {
			// ContextMenu becomes null when leafs are re-created (upon edit finish via pressing the Enter key)
			// Actually, according to MS dev's finding, Rebind() function HIerarchicalDataSourceView_DataChanged calls RemoveChildInternal
			// function of HierarchicalDataBoundItemEventHandler type delegate, which removes all of the children (or leafs), and
			// therefore, the value of ContextMenu becomes null, which leads to a crash
			if (ContextMenu == null)
				return;

			// Compared with the per-instance stamp, which is updated before the check, so every
			// call, skipped or not, restarts the one-second window.
			var currentTime_ApplyContextMenu_Called = DateTime.Now;
			var totalTime_ToTheLastTime_ApplyContextMenu_Called =
				currentTime_ApplyContextMenu_Called - _lastTime_ApplyContextMenu_Called;

		#region TESTING
			// This if-statement has been added to improve the runnin speed
			// If this call is called within 1 second ago, there's no need to spend the procesor power setting the menu items' properties
			// The factors that would make the change with the context menu are:
			// 1) clicking the other nodes and the permissions are different in the same tree-view
			// 2) changing permissions of a certain node
			// => Both of the cases would have the other flags updated, therefore, setting the menu items' properties would be a waste of the
			// => calculation power

		#endregion TESTING
			_lastTime_ApplyContextMenu_Called = DateTime.Now;

			// Example: a node created at 10:00:00.0 and opened at 10:00:00.4 skips the refresh;
			// opened again at 10:00:02.0 it proceeds.
			if (totalTime_ToTheLastTime_ApplyContextMenu_Called.TotalSeconds < 1)
				return;

			bool force_read_only;
			try {
				// Forced read-only collapses most editing entries below, whatever the per-item
				// permissions say.
				force_read_only = Connection.CurrentUser.ForceReadOnly;

				if (Tag is Appraisal) {
					if (IsTenureProcessed == true) {
						IsTenureProcessed = false;
					}

					// A default appraisal shows Edit in normal weight and offers Create From
					// Template in bold; any other appraisal gets a bold Edit and Save As Template.
					var isDefaultAppraisal = (Tag as Appraisal).aIsDefault;
					foreach (MenuItem i in ContextMenu.Items) {
						// SetPermissions is an extension on MenuItem; when it returns false the
						// item is skipped for this pass.
						if (!i.SetPermissions())
							continue;

						if (i.Name == "ctxEdit") {
							if (force_read_only)
								i.Visibility = Visibility.Collapsed;
							else {
								i.Visibility = Visibility.Visible;
								if (isDefaultAppraisal)
									i.FontWeight = FontWeights.Normal;
								else
									i.FontWeight = FontWeights.Bold;
							}
						}
						else if (i.Name == "ctxFindAppraisal") {
							// Find Appraisal applies only to link nodes.
							i.Visibility = Node_IsLink ? Visibility.Visible : Visibility.Collapsed;
						}
						else if (i.Name == "ctxProperties") {
							i.Visibility = Visibility.Visible;
						}
						else if (i.Name == "ctxRemoveFromConsolidation") {
							if (force_read_only)
								i.Visibility = Visibility.Collapsed;
							else {
								if (!this.IsPartOfConsolidation)
									this.IsPartOfConsolidation = this.IsPartOfConsolidation;

								// Shown for members of a consolidation, whether flagged directly
								// or placed under a consolidation appraisal node.
								if (IsPartOfConsolidation || ((ParentNode).Tag is Appraisal && ((ParentNode).Tag as Appraisal).AppraisalType.atIsConsolidation))
									i.Visibility = Visibility.Visible;
								else
									i.Visibility = Visibility.Collapsed;
							}
						}
						else if (i.Name == "ctxRename") {
							if (force_read_only)
								i.Visibility = Visibility.Collapsed;
							else
								SetMenuItemProps(i, new Guid("48EDE576-5D8C-4835-B5C7-D3368E59262E"));
						}
						else if (i.Name == "ctxDelete") {
							// An appraisal open in any window can't be deleted: a matching window
							// id marks it in use, and so does any error during the check.
							bool isInUse = false;

							// Check if appraisal is in use
							var current = Tag as Appraisal;
							if (current != null) {
								try {
									foreach (object openWindow in Plugin.OpenAppraisals) {
										var wnd = openWindow as IProValWindow;
										if (wnd != null && wnd.Appraisal != null &&
											wnd.Appraisal.ID != null &&
											wnd.Appraisal.ID.GetValue()== current.aID) {
											isInUse = true;
										}
									}
								} catch (Exception err) {
									Converter.WriteToLog(() => err.ToString());
									LandscapeHelper.DebugOnlyBase.Break(err);
									isInUse = true;
								}
							}

							if (force_read_only || isInUse)
								i.Visibility = Visibility.Collapsed;
							else {
								// Delete is also hidden inside the trash, where ctxTrashDelete is
								// offered instead, and for appraisals under a consolidation.
								if (ParentIsTrash(ParentNode) || ((ParentNode).Tag is Appraisal && ((ParentNode).Tag as Appraisal).AppraisalType.atIsConsolidation))
									i.Visibility = Visibility.Collapsed;
								else {
									SetMenuItemProps(i, new Guid("42EF34B1-7ECC-4B39-9DC5-C59B27315B63"));
								}
							}
						}
						else if (i.Name == "ctxTrashDelete") {
							// Same open-window check as Delete but without its own catch, so an
							// error here reaches the outer handler and ends the whole pass.
							bool isInUse = false;

							// Check if appraisal is in use
							var current = Tag as Appraisal;
							if (current != null) {
								foreach (object openWindow in Plugin.OpenAppraisals) {
									var wnd = openWindow as IProValWindow;
									if (wnd != null && wnd.Appraisal != null &&
										wnd.Appraisal.ID != null &&
										wnd.Appraisal.ID.GetValue() == current.aID) {
										isInUse = true;
									}
								}
							}

							// Permanent deletion is offered only when an ancestor is the trash
							// folder.
							if (force_read_only || isInUse)
								i.Visibility = Visibility.Collapsed;
							else if (!ParentIsTrash(ParentNode))
								i.Visibility = Visibility.Collapsed;
							else {
								SetMenuItemProps(i, new Guid("15D72E98-4F3B-4D8B-B518-652C9BC66A95"));
							}
						}
						else if (i.Name == "ctxLock") {
							if (force_read_only)
								i.Visibility = Visibility.Collapsed;
							else {
								SetMenuItemProps(i, new Guid("E20CE6C1-362B-4829-8C60-BD95785C647B"));
								// The label follows the context's lock state for this ID; the
								// default-tenure branch uses Node_IsLock instead.
								if (Connection.Context.IsLocked(ID)) {
									i.Header = "Unlock".LocalisedWithComment("Menu Item");
								}
								else {
									i.Header = "Lock".LocalisedWithComment("Menu Item");
								}
							}
						}
						else if (i.Name == "ctxSendToSDSforSupport") {
							// Hidden for consolidation appraisals and shown for others, with no
							// forced read-only check.
							var appraisal = (Tag as Appraisal);
							if (appraisal.AppraisalType.atIsConsolidation)
								i.Visibility = Visibility.Collapsed;
							else
								i.Visibility = Visibility.Visible;
						}
						else if (i.Name == "ctxDuplicate") {
							if (force_read_only)
								i.Visibility = Visibility.Collapsed;
							else if ((Tag as Appraisal).AppraisalType.atIsConsolidation)
								i.Visibility = Visibility.Collapsed;
							else
								i.Visibility = Visibility.Visible;
						}
						else if (i.Name == "ctxConvertDualCashflowToSingleCashflow") {
							// Hidden by default; shown only when the connection enables the
							// conversion and the user is not forced read-only.
							i.Visibility = Visibility.Collapsed;
							if (!force_read_only) {
								if (Connection.ShowConvertDualCashflowToSingleCashflow) {
									i.Visibility = Visibility.Visible;
								}
							}
						}
						else if (i.Name == "ctxCatalystImport") {
							//need rolegroup permissions: "Catalyst Import"
							if (force_read_only) {
								i.Visibility = Visibility.Collapsed;
							}
							else {
								bool isAssociated = false;

								// Visible only when one of the user's roles has the fixed id below
								// and the appraisal is not a consolidation.
								IEnumerator<Role> role_enumerator = Connection.CurrentUser.Roles.GetEnumerator();

								while (role_enumerator.MoveNext()) {
									Role r = role_enumerator.Current;
									if (r.rID == new Guid("960E06B6-75CB-473F-BC85-4182B3BC346C")) {
										isAssociated = true;
									}
								}

								if (isAssociated == false) {
									i.Visibility = Visibility.Collapsed;
								}
								else if ((Tag as Appraisal).AppraisalType.atIsConsolidation)
									i.Visibility = Visibility.Collapsed;
								else
									i.Visibility = Visibility.Visible;
							}
						}
						else if (i.Name == "ctxSaveAsTemplate") {
							if (force_read_only)
								i.Visibility = Visibility.Collapsed;
							else if ((Tag as Appraisal).AppraisalType.atIsConsolidation)
								i.Visibility = Visibility.Collapsed;
							else
								i.Visibility = isDefaultAppraisal ? Visibility.Collapsed : Visibility.Visible;
						}
						else if (i.Name == "ctxSaveAsAppraisal") {
							if (force_read_only) {
								i.Visibility = Visibility.Collapsed;
							}
							else {
								// Save As Appraisal is offered only for deleted appraisals.
								i.Visibility = (Tag as Appraisal).aDeleted
												? Visibility.Visible
												: Visibility.Collapsed;
							}
						}
						else if (i.Name == "ctxCreateFromTemplate") {
							if (force_read_only) {
								i.Visibility = Visibility.Collapsed;
							}
							else {
								i.FontWeight = FontWeights.Bold;
								i.Visibility = isDefaultAppraisal
											? Visibility.Visible
											: Visibility.Collapsed;
							}
						}
						else if (i.Name == "ctxCut") {
							if (force_read_only) {
								i.Visibility = Visibility.Collapsed;
							}
							else {
								SetMenuItemProps(i, new Guid("8EF4C147-19CF-43A3-99FD-F0AE091A77EB"));
							}
						}
						else if (i.Name == "ctxCopy") {
							if (force_read_only) {
								i.Visibility = Visibility.Collapsed;
							}
							else {
								i.Visibility = Visibility.Collapsed;
							}
						}
						else if (i.Name == "ctxPaste") {
							if (force_read_only) {
								i.Visibility = Visibility.Collapsed;
							}
							else {
								i.Visibility = Visibility.Collapsed;
							}
						}
						else if (i.Name == "ReportsMenu") {
							// Reports are hidden for consolidation appraisals.
							if ((Tag as Appraisal).AppraisalType.atIsConsolidation)
								i.Visibility = Visibility.Collapsed;
							else
								i.Visibility = Visibility.Visible;

						}
						else if (i.Name == "ctxShowInMap") {
							i.Visibility = Visibility.Visible;
						}
					}
				}
				else if (Tag is cPreviewUnitType && this is TenureTreeNode) {
					// If same node is clicked again, one doesn't have to run the function anymore
					// One could just return the function without deleting and restoring the context menu
					// And also the other submenus do appear on the clicked node's context menu when
					// if the ApplyContextMenu function proceeds without the following flag test
					IsTenureProcessed = true;
					// Tenure nodes collapse every item named here, Edit included, which is still
					// set bold.
					foreach (MenuItem i in ContextMenu.Items) {
						if (!i.SetPermissions())
							continue;

						if (i.Name == "ctxEdit") {
							if (force_read_only) {
								i.Visibility = Visibility.Collapsed;
							}
							else {
								i.Visibility = Visibility.Collapsed;
								i.FontWeight = FontWeights.Bold;
							}
						}
						else if (i.Name == "ctxSendToSDSforSupport") {
							i.Visibility = Visibility.Collapsed;
						}
						else if (i.Name == "ctxProperties") {
							i.Visibility = Visibility.Collapsed;
						}
						else if (i.Name == "ctxRename") {
							i.Visibility = Visibility.Collapsed;
						}
						else if (i.Name == "ctxSaveAsTemplate") {
							i.Visibility = Visibility.Collapsed;
						}
						else if (i.Name == "ctxConvertDualCashflowToSingleCashflow") {
							i.Visibility = Visibility.Collapsed;
						}
						else if (i.Name == "ctxRemoveFromConsolidation") {
							i.Visibility = Visibility.Collapsed;
						}
						else if (i.Name == "ctxDelete") {
							i.Visibility = Visibility.Collapsed;
						}
						else if (i.Name == "ctxLock") {
							i.Visibility = Visibility.Collapsed;
						}
						else if (i.Name == "ctxDuplicate") {
							i.Visibility = Visibility.Collapsed;
						}
						else if (i.Name == "ctxCatalystImport") {
							i.Visibility = Visibility.Collapsed;
						}
						else if (i.Name == "ctxSaveAsAppraisal") {
							i.Visibility = Visibility.Collapsed;
						}
						else if (i.Name == "ctxCreateFromTemplate") {
							i.Visibility = Visibility.Collapsed;
						}
						else if (i.Name == "ctxCut") {
							i.Visibility = Visibility.Collapsed;
						}
						else if (i.Name == "ctxCopy") {
							i.Visibility = Visibility.Collapsed;
						}
						else if (i.Name == "ctxPaste") {
							i.Visibility = Visibility.Collapsed;
						}
						else if (i.Name == "ctxShowInMap") {
							i.Visibility = Visibility.Collapsed;
						}
					}
				}
				else if (Tag is cPreviewUnitType && this is DefaultTenureTreeNode) {
					// Default tenure nodes keep Edit, Properties, Rename, Delete and Lock, subject
					// to forced read-only and the item permission ids, and collapse the other
					// named items.
					IsTenureProcessed = true;

					foreach (MenuItem i in ContextMenu.Items) {
						if (!i.SetPermissions())
							continue;

						if (i.Name == "ctxEdit") {
							if (force_read_only) {
								i.Visibility = Visibility.Collapsed;
							}
							else {
								i.Visibility = Visibility.Visible;
								i.FontWeight = FontWeights.Bold;
							}
						}
						else if (i.Name == "ctxSendToSDSforSupport") {
							i.Visibility = Visibility.Collapsed;
						}
						else if (i.Name == "ctxCatalystImport") {
							i.Visibility = Visibility.Collapsed;
						}
						else if (i.Name == "ctxProperties") {
							i.Visibility = Visibility.Visible;
						}
						else if (i.Name == "ctxRename") {
							if (force_read_only) {
								i.Visibility = Visibility.Collapsed;
							}
							else {
								i.Visibility = Visibility.Visible;
							}
						}
						else if (i.Name == "ctxSaveAsTemplate") {
							i.Visibility = Visibility.Collapsed;
						}
						else if (i.Name == "ctxConvertDualCashflowToSingleCashflow") {
							i.Visibility = Visibility.Collapsed;
						}
						else if (i.Name == "ctxRemoveFromConsolidation") {
							i.Visibility = Visibility.Collapsed;
						}
						else if (i.Name == "ctxDelete") {
							if (force_read_only)
								i.Visibility = Visibility.Collapsed;
							else
								SetMenuItemProps(i, new Guid("42EF34B1-7ECC-4B39-9DC5-C59B27315B63"));
						}
						else if (i.Name == "ctxLock") {
							if (force_read_only)
								i.Visibility = Visibility.Collapsed;
							else {
								SetMenuItemProps(i, new Guid("E20CE6C1-362B-4829-8C60-BD95785C647B"));
								// Unlike the appraisal branch, the label follows the node's own
								// Node_IsLock flag.
								if (Node_IsLock) {
									i.Header = "Unlock".LocalisedWithComment("Menu Item");
								}
								else {
									i.Header = "Lock".LocalisedWithComment("Menu Item");
								}
							}
						}
						else if (i.Name == "ctxDuplicate") {
							i.Visibility = Visibility.Collapsed;
						}
						else if (i.Name == "ctxSaveAsAppraisal") {
							i.Visibility = Visibility.Collapsed;
						}
						else if (i.Name == "ctxCreateFromTemplate") {
							i.Visibility = Visibility.Collapsed;
						}
						else if (i.Name == "ctxCut") {
							i.Visibility = Visibility.Collapsed;
						}
						else if (i.Name == "ctxCopy") {
							i.Visibility = Visibility.Collapsed;
						}
						else if (i.Name == "ctxPaste") {
							i.Visibility = Visibility.Collapsed;
						}
						else if (i.Name == "ctxShowInMap") {
							i.Visibility = Visibility.Collapsed;
						}
					}
				}
			} catch (Exception ex) {
				// A failure ends the pass with only some items updated; it is logged and not
				// rethrown.
				Converter.WriteToLog(() => ex.ToString());
				LandscapeHelper.DebugOnlyBase.Break();
			}
		}

		/// <summary>
		/// Disables the item when the node, the given permission id or the whole user is read-only,
		/// leaving visibility as it was. Otherwise it enables the item and hides it only when the
		/// user's permissions mark that id hidden. A null from IsReadOnly or IsHidden counts as
		/// false. Example: writable node, IsReadOnly(id) null, IsHidden(id) true gives an enabled
		/// but collapsed item.
		/// </summary>
		private void SetMenuItemProps(MenuItem item, Guid id) {
			if (Node_IsReadOnly || Connection.CurrentUser.IsReadOnly(id).GetValueOrDefault() || Connection.CurrentUser.IsReadOnlyUser) {
				item.IsEnabled = false;
			}
			else {
				item.IsEnabled = true;
				if (Connection.CurrentUser.IsHidden(id).GetValueOrDefault())
					item.Visibility = Visibility.Collapsed;
				else {
					item.Visibility = Visibility.Visible;
				}
			}
		}

		/// <summary>
		/// Filled by the first constructor whose resource lookup succeeds and then shared by all
		/// nodes.
		/// </summary>
		private static Style _provalTreeNodeTemplate = null;

		/// <summary>
		/// Attaches the double-click expand toggle when the node's Parent property changes.
		/// </summary>
		private void ProValTreeNode_PropertyChanged(object sender, DependencyPropertyChangedEventArgs e) {
			if (e.Property.Name == "Parent") {
				MouseDoubleClick += ProValTreeNode_MouseDoubleClick;
			}
		}

		private void ProValTreeNode_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
			IsExpanded = !IsExpanded;
		}

		/// <summary>
		/// This method is used for all save implementations. The function internally uses a virtual function called Saving.
		/// Every object will do its own saving using this virtual method named Saving.
		/// Use this manually when you are doing operations that do not flow through the SaveAll Method as a whole.
		/// </summary>
		public override void Save() {
			// Derived Saving runs first so that its changes are already in the context when
			// SubmitChanges sends them.
			Saving();
			Connection.SubmitChanges(Connection.Context, false);
		}

		/// <summary>
		/// The base does nothing; overrides stage their changes here before Save submits them.
		/// </summary>
		internal virtual void Saving() {
		}

		/// <summary>
		/// Shows an element only when the bound value is an int greater than 1; null, non-int
		/// values and counts of 0 or 1 collapse it. Example: 2 gives Visible, 1 gives Collapsed.
		/// </summary>
		protected class VarianceReportVisibilityConverter : IValueConverter {
			public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
				var count = value as int?;
				if (count.HasValue && count.Value > 1)
					return Visibility.Visible;
				return Visibility.Collapsed;
			}

			public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
				// One-way only; converting back always throws.
				throw new NotSupportedException();
			}
		}
	}
}
