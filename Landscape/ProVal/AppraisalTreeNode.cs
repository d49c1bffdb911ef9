/*
 * Shows one appraisal as a node in the plugin's tree view, with its text bound to the appraisal
 * name and with deleted or inactive appraisals drawn at half opacity. A null placeholder child is
 * added at construction and removed when Populate(bool) loads the tenure children, which
 * CreateTenure builds as TenureTreeNode items. The context menu is rebuilt each time it opens: it
 * gets a Reports submenu, and an Undelete item that shows only for deleted appraisals. DeleteAll
 * picks one of four paths: remove a consolidation row, remove a project link, move the appraisal
 * to the trash project, or delete it at once. It then submits the shared Connection.Context. Lock
 * and Unlock create or remove SourceControl rows for the current user, after Permissions checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Landscape.Data;
using Landscape.Plugin;
using LandscapeHelper;
using International = LandscapeHelper.International;
using ProValLS.BusinessRules;
using Button = System.Windows.Controls.Button;
using LandscapeHelper.APIs.ExcelWorkBook;
using Appraisal = Landscape.Data.Appraisal;
using Interfaces;

namespace Landscape.ProVal
{
    public class AppraisalTreeNode : ProValTreeNode, IProValAppraisal, IExport
    {
        /// <summary>
        /// Backing field for the Appraisal property; assign through the property so that the node
        /// image is refreshed as well.
        /// </summary>
        private IEditableAppraisal _Appraisal;

        /// <summary>
        /// Only renames the bound appraisal in memory; nothing is submitted here, unlike
        /// HeaderTextChanged.
        /// </summary>
        public override void ChangeName(string newName)
        {
            if (Appraisal != null) Appraisal.Name = newName;
        }

        /// <summary>
        /// The base call casts parent to MibeTo.DRABETROTreeViewItem to take its ParentTree, so
        /// parent must be of that type; the node text starts as the trimmed appraisal name.
        /// </summary>
        public AppraisalTreeNode(TreeNode parent, IEditableAppraisal appraisal, IPlugin plugin)
            : base(parent, appraisal.Name.Trim(), appraisal.aID, plugin, ((MibeTo.DRABETROTreeViewItem)parent).ParentTree)
        {
            // A null placeholder child gives the node an expander before its tenures are loaded;
            // Populate(bool) removes it again.
            Items.Add(null);
            Appraisal = appraisal;
            // A two-way binding keeps the node text and the appraisal's Name in step while the
            // header is edited.
            SetBinding(TextProperty, new System.Windows.Data.Binding { Path = new PropertyPath("Name"), Source = Appraisal, Mode = BindingMode.TwoWay });
            Tag = appraisal;
            // Default appraisals get the template icon; the check below applies the appraisal icon
            // only if NodeImage is still empty at that point.
            if (Appraisal.aIsDefault)
                SetImage(Images.ImageTypes.Template16);

            if (NodeImage == null)
                SetImage(Images.ImageTypes.Appraisal16);

            // Mirrors a lock already recorded in the data context, so the node for a locked
            // appraisal starts out locked.
            if (Node_IsLock == false && Connection.Context.IsLocked(appraisal.aID))
                Node_IsLock = true;

            // Only the concrete Appraisal type exposes Addition; the handler reloads this node,
            // but only after it has been populated.
            if (appraisal is Appraisal)
                (appraisal as Appraisal).Addition += appraisal_Addition;

            PreviewKeyDown += new KeyEventHandler(AppraisalTreeNode_PreviewKeyDown);

            // Deleted and inactive appraisals both render at half opacity; either condition on its
            // own is enough.
            if (Appraisal.aDeleted)
                Opacity = 0.5;
            if (!Appraisal.aIsActive)
                Opacity = 0.5;

            // Gives UI automation a stable id made of the prefix Appraisal_ followed by the
            // appraisal Guid.
            SetValue(AutomationProperties.AutomationIdProperty, $"Appraisal_{appraisal.aID}");

        }
        /// <summary>
        /// Refreshes the node from the data context. Opacity first resets to 1. Then, if the
        /// appraisal is active or inactive appraisals are being shown, the appraisal is re-fetched
        /// by ID, and the binding, tag, icon, lock flag and opacity are all reapplied.
        /// </summary>
        public override void UpdateMe()
        {
            base.UpdateMe();
            Opacity = 1;
            if (Appraisal.aIsActive || Landscape.ProVal.Plugin._ShowInactiveAppraisals)
            {
                // Replaces the held instance with the entity that currently has this node's ID in
                // Connection.Context.Appraisals.
                Appraisal = Connection.Context.Appraisals.Where(entity => entity.aID == ID).FirstOrDefault();
                SetBinding(TextProperty, new System.Windows.Data.Binding { Path = new PropertyPath("aName"), Source = Appraisal, Mode = BindingMode.TwoWay });
                Tag = Appraisal;
                if (Appraisal.aIsDefault)
                    SetImage(Images.ImageTypes.Template16);

                if (NodeImage == null)
                    SetImage(Images.ImageTypes.Appraisal16);

                if (Node_IsLock == false && Connection.Context.IsLocked(ID))
                    Node_IsLock = true;

                if (Appraisal.aDeleted)
                {
                    // When deleted appraisals are hidden, the node takes itself out of its parent;
                    // otherwise it stays in the tree, dimmed.
                    if (!Landscape.ProVal.Plugin._ShowDeletedAppraisals)
                    {
                        ((MibeTo.DRABETROTreeViewItem)ParentNode).RemoveItem(this, null);
                    }
                    else
                        Opacity = 0.5;
                }
                if (!Appraisal.aIsActive)
                    Opacity = 0.5;
            }
        }
        /// <summary>
        /// Rebuilds the appraisal entries each time the menu opens. Any previous Reports submenu is
        /// removed and a fresh one is built, while an existing Undelete item is reused, so repeated
        /// openings don't pile up duplicates. Exceptions are logged and not rethrown.
        /// </summary>
        protected override void OnContextMenuOpening(System.Windows.Controls.ContextMenuEventArgs e)
        {
            try
            {
                base.OnContextMenuOpening(e);
                string reportsMenuName = "ReportsMenu";
                if (ContextMenu != null)
                {
                    MenuItem previosItem = null;
                    // Each entry in the menu is cast to MenuItem here, so the menu is expected to
                    // hold only MenuItem entries; any other kind of entry would throw into the
                    // catch below.
                    foreach (MenuItem v_it in ContextMenu.Items)
                    {
                        if (v_it.Name == reportsMenuName)
                        {
                            previosItem = v_it;
                            break;
                        }
                    }

                    if (previosItem != null)
                    {
                        ContextMenu.Items.Remove(previosItem);
                    }

                    // mult is the count of selected nodes when the container exposes a selection,
                    // and 1 otherwise; for example, three selected nodes give 3. It is passed to
                    // every report menu built below.
                    int mult = (Plugin != null && Plugin.Container != null && Plugin.Container.SelectedNodes != null) ? Plugin.Container.SelectedNodes.Count : 1;
                    var project_m = new MenuItem { Header = SelleRia.International.LocalisedWithComment("Reports", "Context menu"), Name = reportsMenuName };
                    ContextMenu.Items.Add(project_m);

                    // One branch is loaded per root appraisal report, all of them placed under the
                    // Reports item.
                    foreach (var report in Landscape.ProVal.Plugin.RootAppraisalReports)
                    {
                        LoadReportMenus(project_m, report, mult);
                    }

                    // The Combine entry carries a null Tag and is added after all report entries,
                    // so it is always last in the submenu.
                    var reportCombined_m = new MenuItem { Header = SelleRia.International.LocalisedWithComment("Combine", "Context menu: combine multiple reports together") };
                    reportCombined_m.Tag = null;
                    reportCombined_m.Click += reportCombined_Click;
                    project_m.Items.Add(reportCombined_m); // combine report as
                    MenuItem existingUndeleteMenu = null;
                    // Looks for an existing Undelete entry by comparing each MenuItem header with
                    // the text "Undelete Appraisal" through Converter.IsEquivalentTo, using
                    // invariant culture.
                    foreach (var itm in ContextMenu.Items)
                    {
                        if (itm is MenuItem && Converter.IsEquivalentTo(
                            (itm as MenuItem).Header.ToString(),
                            "Undelete Appraisal",
                            StringComparison.InvariantCulture))
                        {
                            existingUndeleteMenu = (MenuItem)itm;
                            break;
                        }
                    }

                    if (existingUndeleteMenu == null)
                    {
                        existingUndeleteMenu = new MenuItem
                        {
                            Header = SelleRia.International.LocalisedWithComment("Undelete Appraisal", "take off the deleted flag")
                        };

                        existingUndeleteMenu.Click += undeleteAppraisalMenu_Click;
                        ContextMenu.Items.Add(existingUndeleteMenu);
                    }

                    // The Tag is reset on every opening so that the click handler acts on this
                    // node; the entry is visible only while the appraisal is flagged deleted.
                    existingUndeleteMenu.Tag = this;
                    existingUndeleteMenu.Visibility = Appraisal.aDeleted ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                Converter.WriteToLog(() => ex.ToString());
                DebugOnlyBase.Break();
            }
        }
        /// <summary>
        /// Restores a deleted appraisal. The context undeletes it by id, the in-memory flags are
        /// set to active and not deleted, it is reassigned to Connection.DefaultProject, and the
        /// tree refreshes. The node comes from the menu item's Tag set in OnContextMenuOpening, and
        /// failures are logged.
        /// </summary>
        private void undeleteAppraisalMenu_Click(object sender, RoutedEventArgs e)
        {
            Converter.WriteToLog(() => "undeleteAppraisalMenu clicked");
            try
            {
                var node = (sender as MenuItem).Tag as AppraisalTreeNode;
                Connection.Context.UndeleteAppraisal(node.Appraisal.aID);
                node.Appraisal.aIsActive = true;
                node.Appraisal.aDeleted = false;
                ((node.Appraisal as Appraisal)).Project = Connection.DefaultProject;
                Plugin.RefreshTree();
            }
            catch (Exception ex)
            {
                Converter.WriteToLog(() => ex.ToString());
                DebugOnlyBase.Break();
            }
        }
        /// <summary>
        /// Runs the full report for this appraisal, unless the context menu's Tag holds a Guid. In
        /// that case the Guid is used instead and the Tag is cleared, so the override applies to
        /// one click only.
        /// </summary>
        private void reportFull_Click(object sender, RoutedEventArgs e)
        {
            Converter.WriteToLog(() => "reportFull clicked");

            if (Plugin != null)
            {
                Guid target_id = Appraisal.aID;
                if (ContextMenu.Tag is Guid)
                {
                    target_id = (Guid)ContextMenu.Tag;
                    ContextMenu.Tag = null;
                }

                Plugin.FullReport(target_id);
            }
        }
        /// <summary>
        /// While the header is being edited, any key closes the popup and nothing else happens.
        /// Otherwise Delete removes every selected node through the container, and Escape cancels a
        /// pending cut.
        /// </summary>
        private void AppraisalTreeNode_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (IsEditing)
            {
                ClosePopup();
                return;
            }

            if (e.Key == Key.Delete)
            {
                if (Plugin != null && Plugin.Container != null)
                {
                    Plugin.Container.DeleteAllSelectedNodes();
                }
            }
            else if (e.Key == Key.Escape)
            {
                if (IsCut) IsCut = false;
            }
        }
        /// <summary>
        /// Setting the appraisal also resets the node's icon and state overlay through SetImage().
        /// </summary>
        public override Interfaces.IEditableAppraisal Appraisal
        {
            get { return _Appraisal; }
            set
            {
                _Appraisal = value;
                SetImage();
            }
        }
        /// <summary>
        /// Renames the appraisal from the edited header and submits the change at once, unlike
        /// ChangeName.
        /// </summary>
        internal override void HeaderTextChanged(string newText)
        {
            Appraisal.Name = newText;
            Connection.SubmitChanges(Connection.Context, false);
        }
        /// <summary>
        /// Adds a TenureTreeNode for each tenure of the appraisal that has no child with the same
        /// ID yet. Calling it again therefore adds only new tenures and never removes existing
        /// children. Only concrete Appraisal instances are handled.
        /// </summary>
        public override void Populate(bool loadChildren)
        {
            if (!(Appraisal is Appraisal))
                return;

            Converter.WriteToLog(() => "Populate appraisal");
            try
            {
                // Remove null item
                this.Items.Remove(null);

                foreach (var unit in Landscape.ProVal.Plugin.GetTenuresByAppraisal(Appraisal as Appraisal))
                {
                    Converter.WriteToLog(() => unit.ToString());
                    bool found = false;
                    // Every child is cast to ProValTreeNode and compared by ID; the scan continues
                    // after a match, and found only records that at least one child matched.
                    foreach (var node in this.Items)
                    {
                        if (((ProValTreeNode)node).ID == (Guid)unit.ID)
                            found = true;
                    }
                    if (!found)
                        CreateTenure(this, unit);
                }
            }
            catch (Exception ex)
            {
                Converter.WriteToLog(() => ex.ToString());
                DebugOnlyBase.Break();
            }
        }
        /// <summary>
        /// Searches from the whole tree rather than this node's subtree, so it selects the first
        /// non-link node anywhere that shows the same appraisal id.
        /// </summary>
        public bool FindAppraisal()
        {
            var tvi = base.ParentTree;
            if (tvi == null) return false;
            return FindAppraisal(tvi.Items, Appraisal);
        }
        /// <summary>
        /// Depth-first search. An AppraisalTreeNode matches on appraisal id when it is not a link;
        /// if it does not match, its children are not searched. Other items are searched
        /// recursively. On a match, each DRABETROTreeViewItem ancestor is expanded, the node is
        /// selected and scrolled into view, and returning true stops the search.
        /// </summary>
        bool FindAppraisal(ItemCollection items, IEditableAppraisal appraisal)
        {
            if (items != null && appraisal != null)
            {
                foreach (var item in items)
                {
                    if (item != null)
                    {
                        if (item is AppraisalTreeNode)
                        {
                            var node = item as AppraisalTreeNode;
                            if (node.Appraisal != null && node.Appraisal.aID == appraisal.aID && node.Node_IsLink == false)
                            {
                                // Walks up through Parent links and stops at the first ancestor
                                // that is not a MibeTo.DRABETROTreeViewItem.
                                MibeTo.DRABETROTreeViewItem parent = ((TreeViewItem)item).Parent as MibeTo.DRABETROTreeViewItem;
                                while (parent != null)
                                {
                                    parent.IsExpanded = true;
                                    parent = parent.Parent as MibeTo.DRABETROTreeViewItem;
                                }
                                ((TreeViewItem)item).IsSelected = true;
                                ((TreeViewItem)item).BringIntoView();
                                return true;
                            }
                        }
                        else
                        {
                            // Items that are not appraisal nodes are cast to TreeViewItem, so the
                            // tree is expected to hold only tree view items.
                            if (FindAppraisal(((TreeViewItem)item).Items, appraisal))
                                return true;
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Applies a loaded tenure list only when it belongs to this node, meaning the Tag is a
        /// concrete Appraisal with the given id; otherwise the call does nothing.
        /// </summary>
        public override void Populate(object list, Guid id)
        {
            if (Tag is Appraisal && (Tag as Appraisal).aID == id)
            {
                Populate(list as List<cUnitType>);
            }
        }
        /// <summary>
        /// Unlike Populate(bool), replaces all children with one TenureTreeNode per unit. It then
        /// marks the node loaded, which is what lets appraisal_Addition trigger reloads. An empty
        /// list leaves no children, and errors are logged.
        /// </summary>
        public override void Populate(List<cUnitType> list)
        {
            var result = list;
            try
            {
                Items.Clear();
                foreach (var unit in result)
                {
                    CreateTenure(this, unit);
                }

                IsNodeLoaded = true;
            }
            catch (Exception ex)
            {
                Converter.WriteToLog(() => ex.ToString());
                DebugOnlyBase.Break();
            }
        }
        public override bool IsValidDropTarget(MibeTo.DRABETROTreeViewItem node)
        {
            return false;
        }
        /// <summary>
        /// Builds the tenure node with this node's plugin, clears any children it starts with, and
        /// inserts it under node.
        /// </summary>
        private void CreateTenure(MibeTo.DRABETROTreeViewItem node, cPreviewUnitType tenure)
        {
            var tenNode = new TenureTreeNode(node as TreeNode, tenure, this.Plugin);
            tenNode.Items.Clear();
            node.Insert(tenNode);
        }
        /// <summary>
        /// Ignores additions until tenures have been loaded through
        /// Populate(List&lt;cUnitType&gt;), so a node that was never loaded is not reloaded.
        /// </summary>
        private void appraisal_Addition(object sender, EventArgs e)
        {
            if (IsNodeLoaded == false) return;

            Reload();
        }
        /// <summary>
        /// The add, remove, copy and link overrides only write an audit line naming the appraisal,
        /// its project's pName and the current user; RemoveItem always returns true.
        /// </summary>
        public override void AddItem(MibeTo.DRABETROTreeViewItem node)
        {
            Converter.WriteToLog(() => $"Appraisal '{Appraisal.Name}' has been added to '{Appraisal.ParentIProject.pName}' project by '{Connection.CurrentUser.uName}'");
        }

        public override bool RemoveItem(MibeTo.DRABETROTreeViewItem nodeToRemove, MibeTo.DRABETROTreeViewItem newParent)
        {
            Converter.WriteToLog(() => $"Appraisal '{Appraisal.Name}' has been removed from '{Appraisal.ParentIProject.pName}' project by '{Connection.CurrentUser.uName}'");
            return true;
        }

        public override void CopyItem(MibeTo.DRABETROTreeViewItem node)
        {
            Converter.WriteToLog(() => $"Appraisal '{Appraisal.Name}' has been copied in '{Appraisal.ParentIProject.pName}' project by '{Connection.CurrentUser.uName}'");
        }

        public override void LinkItem(MibeTo.DRABETROTreeViewItem node)
        {
            Converter.WriteToLog(() => $"Appraisal '{Appraisal.Name}' has been linked in '{Appraisal.ParentIProject.pName}' project by '{Connection.CurrentUser.uName}'");
        }
        /// <summary>
        /// Always resets the base icon to Appraisal16 and then picks the overlay: a lock takes
        /// precedence over a link, and when neither applies, both overlay brushes are cleared.
        /// </summary>
        public override void SetImage()
        {
            SetImage(Images.ImageTypes.Appraisal16);
            if (Node_IsLock)
            {
                NodeStateImage = Images.VisualBrushes.CreateBorder(Images.ImageTypes.Lock16, false);
                NodeStateImageSelected = Images.VisualBrushes.CreateBorder(Images.ImageTypes.Lock16, true);
            }
            else
            if (Node_IsLink)
            {
                NodeStateImage = Images.VisualBrushes.CreateBorder(Images.ImageTypes.Link16, false);
                NodeStateImageSelected = Images.VisualBrushes.CreateBorder(Images.ImageTypes.Link16, true);
            }
            else
            {
                NodeStateImage = null;
                NodeStateImageSelected = null;
            }
        }
        /// <summary>
        /// Read-only nodes report an error and return false. A link under a
        /// ConsolidatedAppraisalTreeNode removes its consolidation row and flags the destination
        /// for recalculation, and any other link removes its ProjectAppraisalLinks row. A real
        /// appraisal is deleted at once if it is already in the trash, and otherwise moved to the
        /// trash. Changes are submitted only when something was deleted; any exception shows an
        /// error panel and returns false.
        /// </summary>
        public override bool DeleteAll()
        {
            bool deleted = false;
            Guid? consolidatedAppraisalIdToUpdate = null;
            try
            {
                if (Node_IsReadOnly)
                {
                    var ep = new MibeTo.ErrorPanel();
                    ep.Header = SelleRia.International.LocalisedWithComment("This appraisal is read only.", "Status bar");
                    ep.Content = new TextBlock { Text = Tag.ToString() };
                    Plugin.Container.AddStatus(ep);
                    return false;
                }
                Plugin.Container.Status = string.Format(SelleRia.International.LocalisedWithComment("Deleting {1}{0} ...", "Status bar"), Appraisal.Name, Node_IsLink ? SelleRia.International.LocalisedWithComment("link to ", "Status bar") : "");
                // The audit entry is written before the deletion runs, so it is recorded even when
                // nothing turns out to be deleted.
                Connection.Log(Appraisal.aProjectID, ActionType.atDelete, Appraisal.Name, string.Format("{0} deleted {2}{1}", Connection.CurrentUser.uLogOnName, Appraisal.Name, Node_IsLink ? "link to " : ""));

                if (Node_IsLink)
                {
                    if (Parent is ConsolidatedAppraisalTreeNode)
                    {
                        var cons_node = Parent as ConsolidatedAppraisalTreeNode;
                        var cons = Connection.Context.ConsolidatedAppraisals.SingleEntity(c => c.caSourceAppraisalID == Appraisal.aID && c.caDestinationConsolidationID == cons_node.ID);
                        if (cons != null)
                        {
                            // The row is deleted by direct SQL and is also marked for deletion in
                            // the context.
                            Connection.ExecuteNonQuery($"Delete from ConsolidatedAppraisals where caPrimaryKey_={cons.caPrimaryKey_}", false);
                            Connection.Context.DeleteOnSubmit(cons);
                            deleted = true;
                            consolidatedAppraisalIdToUpdate = cons.caDestinationConsolidationID;
                            // The SingleEntity result is used directly, so the destination
                            // consolidation appraisal is expected to exist in the context.
                            Connection.Context.Appraisals.SingleEntity(entity => (entity.aID == cons.caDestinationConsolidationID)).aShouldRecalculate = true;
                        }
                    }
                    else
                    {
                        // The link is looked up by source appraisal id alone, not by project.
                        var link = Connection.Context.ProjectAppraisalLinks.SingleEntity(l => l.palSourceID == Appraisal.aID);
                        if (link != null)
                        {
                            Connection.Context.DeleteOnSubmit(link);
                            deleted = true;
                        }
                    }
                }
                else
                {
                    if (Appraisal.IsInTrash)
                    {
                        DeleteAllImmediately();
                    }
                    else
                    {
                        MoveToTrash();
                    }
                    // A non-link deletion counts as done in both branches.
                    deleted = true;
                }
                if (deleted)
                    Connection.SubmitChanges(Connection.Context, true);
                // The consolidation preview is refreshed only after the submit, following a 500 ms
                // pause on the calling thread.
                if (consolidatedAppraisalIdToUpdate != null)
                {
                    System.Threading.Thread.Sleep(500);
                    Connection.Context.UpdateConsolidationAppraisalPreview(consolidatedAppraisalIdToUpdate);
                }

                Plugin.Container.AddStatus(SelleRia.International.LocalisedWithComment("Done.", "Status bar"));
                return deleted;
            }
            catch (Exception)
            {
                var ep = new MibeTo.ErrorPanel();
                ep.Header = SelleRia.International.LocalisedWithComment("An error occurred deleting the appraisal.", "Status bar");
                ep.Content = new TextBlock { Text = Tag.ToString() };
                Plugin.Container.AddStatus(ep);
                DebugOnlyBase.Break();
                return false;
            }
        }
        /// <summary>
        /// Deletes the appraisal in the data context at once, notifies the tree with the parent
        /// node as the subject, and always returns true.
        /// </summary>
        public override bool DeleteAllImmediately()
        {
            Connection.Context.DeleteAppraisalImmediately(Appraisal.aID);
            NotifyActionInTree(new ActionInTreeEventArgs(ParentNode, TreeActionType.DeleteAllImmediately));
            return true;
        }
        /// <summary>
        /// Moves the appraisal into the trash project when one exists, deletes its snapshots, calls
        /// DeleteAppraisal with the trash project id (or Guid.Empty when there is none), and flags
        /// the appraisal deleted. Errors are shown in a message box and not rethrown, so DeleteAll
        /// still counts the deletion as done.
        /// </summary>
        private void MoveToTrash()
        {
            if (Appraisal == null) return;
            try
            {
                var appraisalId = Appraisal.aID;
                var trashProject = Project.Trash;
                if (trashProject != null)
                    Appraisal.SetProject(trashProject);

                Connection.Context.DeleteAllSnapshotsByAppraisalID(appraisalId);
                Connection.Context.DeleteAppraisal(appraisalId, trashProject?.pID ?? Guid.Empty);
                Appraisal.aDeleted = true;
            }
            catch (Exception ex)
            {
                International.MessageBox.Show(ex.ToString());
                DebugOnlyBase.Break();
            }
        }
        /// <summary>
        /// Returns quietly when the user lacks permission. If no lock exists and the user has no
        /// SourceControl row for this appraisal, one is created and submitted. The node is marked
        /// locked in every permitted case, including when another user already holds the lock.
        /// </summary>
        public override void Lock()
        {
            if (!(Permissions.CanLock(this, Connection.CurrentUser.uID))) return;

            if (Connection.Context.IsLocked(Appraisal.aID) == false)
            {
                if (Connection.Context.SourceControls.SingleEntity(s =>
                    s.scUserID == Connection.CurrentUser.uID && s.scDataID == Appraisal.aID) == null)
                {
                    SourceControl.Create(Connection.CurrentUser, Appraisal.aID, DateTime.Now, true, Connection.Context);
                    Connection.SubmitChanges(Connection.Context, false);
                }
            }
            Node_IsLock = true;
            if (Appraisal.ParentIProject != null)
                Converter.WriteToLog(() => $"Appraisal '{Appraisal.Name}' has been locked in '{Appraisal.ParentIProject.pName}' project by '{Connection.CurrentUser.uName}'");
        }
        /// <summary>
        /// Reloads SourceControl rows before checking them, then queues for deletion each row for
        /// this appraisal that the user may remove: their own, and other users' only with
        /// CanUnlockOther. A refused row shows a message and keeps the node locked, but the
        /// removable rows are still submitted.
        /// </summary>
        public override void Unlock()
        {
            if (!(Permissions.CanLock(this, Connection.CurrentUser.uID)))
            {
                new MibeTo.DRABETROMessageBox { Content = SelleRia.International.LocalisedWithComment("This user does not have the permission to unlock this item.", "") }.ShowDialog();
                return;
            }
            bool allOk = true;
            Connection.Context.SourceControls.ClearCache();
            Connection.Context.SourceControls.SynchNow();
            foreach (SourceControl lp in Connection.Context.SourceControls.Filter((Landscape.Data.SourceControl s) => s.scDataID == Appraisal.aID))
            {
                if (lp.scUserID != Connection.CurrentUser.uID)
                {
                    if (!(Permissions.CanUnlockOther(Connection.CurrentUser.uID)))
                    {
                        new MibeTo.DRABETROMessageBox { Content = (string.Format(SelleRia.International.LocalisedWithComment("This user does not have the permission to unlock items locked by {0}", "Replace {0} with the suer name"), lp.User)) }.ShowDialog();
                        allOk = false;
                    }
                    else
                        Connection.Context.DeleteOnSubmit(lp);
                }
                else
                    Connection.Context.DeleteOnSubmit(lp);
            }
            Connection.SubmitChanges(Connection.Context, false);
            Connection.Context.SourceControls.ClearCache();
            if (allOk) Node_IsLock = false;
            if (Appraisal.ParentIProject != null)
                Converter.WriteToLog(() => $"Appraisal '{Appraisal.Name}' has been unlocked in '{Appraisal.ParentIProject.pName}' project by '{Connection.CurrentUser.uName}'");
        }
        public override string ToString()
        {
            if (Appraisal != null)
                return Appraisal.Name;
            else
                return base.ToString();
        }

        /// <summary>
        /// Under unit tests, expanding the node opens the appraisal for editing through the plugin.
        /// </summary>
        protected override void OnExpanded(RoutedEventArgs e)
        {
            base.OnExpanded(e);
            if (UnitTestDetector.IsInUnitTest)
            {
                Plugin.Edit(Appraisal);
            }
        }

        /// <summary>
        /// The node itself serves as the document element for IExport.
        /// </summary>
        public System.Windows.FrameworkElement Document
        {
            get
            {
                return this;
            }
        }

        /// <summary>
        /// Both exports pass the bound appraisal to the plugin, which produces the XML or JSON
        /// output.
        /// </summary>
        public void Export()
        {
            Plugin.ExportToXml(Appraisal);
        }

        public void ExportJson()
        {
            Plugin.ExportToJson(Appraisal);
        }
    }
}
