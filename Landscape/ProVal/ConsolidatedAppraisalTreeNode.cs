/*
 * Shows a consolidation appraisal as a tree node whose children are the source appraisals joined
 * to it by ConsolidatedAppraisal rows whose destination ID equals this appraisal's ID. The node
 * starts with a null placeholder child; Populate replaces it with AppraisalTreeNode children, and
 * the Appraisals property triggers that load on demand. AddItem checks a dropped appraisal, writes
 * the link row, adds the child, submits and then refreshes the consolidation preview. DeleteAll
 * removes either a link row or the appraisal itself. Lock and Unlock manage SourceControl rows for
 * the appraisal ID, and the context menu's report list is rebuilt each time it opens.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Landscape.Business.Data;
using Landscape.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Data;
using MibeTo;
using LandscapeHelper;
using Landscape.Plugin;
using ProValLS.BusinessRules;
using Interfaces;

namespace Landscape.ProVal
{
    /// <summary>
    /// Represents a consolidated Appraisal.
    /// </summary>
    public partial class ConsolidatedAppraisalTreeNode : ProValTreeNode, IProValAppraisal
    {
        #region Constructors

        public ConsolidatedAppraisalTreeNode(TreeNode parent, Appraisal appraisal, IPlugin plugin)
            : base(parent, appraisal.aName.Trim(), appraisal.aID,
            plugin, (parent as TreeNode).ParentTree)
        {
            // The two-way binding to aName replaces the trimmed name given to the base, so the
            // node text follows later renames of the appraisal and edits to the text are written
            // back to aName.
            SetBinding(TreeNode.TextProperty, new Binding("aName") { Source = appraisal, Mode = BindingMode.TwoWay });

            // Appraisal supplies the IDs for every data call below; Tag holds the same record, and
            // DeleteAll shows Tag.ToString() in its error panels.
            this.Appraisal = appraisal;
            this.Tag = appraisal;

            // The default image is set only when the base has not already assigned one.
            if (this.NodeImage == null)
            {
                this.SetImage(Images.ImageTypes.AppraisalBlue);
            }

            // dummy child until the node is populated.
            Items.Add(null);
            // DRABETROTreeView has added "PreviewKeyDown" and "HandleKeyDown" translations to the SELECTED node. There was no handling of
            // the case where the selected node can be a ConsolidatedAppraisalTreeNode. So need to check for Delete and ESC here otherwise these commands
            // will remain un-handled and will bubble up to the WebContainer where they are handled incorrectly.
            PreviewKeyDown += new KeyEventHandler(AppraisalTreeNode_PreviewKeyDown);
            // Gives UI automation an ID built from the appraisal ID, as "Appraisal_" followed by
            // the GUID text.
            SetValue(System.Windows.Automation.AutomationProperties.AutomationIdProperty, String.Format("Appraisal_{0}", appraisal.aID));
        }

        #endregion

        #region AppraisalTreeNode_PreviewKeyDown

        /// <summary>
        /// Delete is ignored while the node text is being edited, so the key goes to the edit box
        /// rather than removing the selected nodes. Escape only clears a pending cut, and other
        /// keys get no handling here.
        /// </summary>
        private void AppraisalTreeNode_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // If the user hits the delete key, then need to look up the tree to find the StackPanel (tag = Landscape.Plugin.Container)
            // from there we can get ask for the selected nodes which will be passed back to us to process.
            if (e.Key == System.Windows.Input.Key.Delete)
            {
                if (Plugin != null && Plugin.Container != null && !this.IsEditing)
                {
                    Plugin.Container.DeleteAllSelectedNodes();
                }
            }
            else if (e.Key == System.Windows.Input.Key.Escape)
            {
                // If user hits ESC and there is a pending "Cut" operation, then ESC to cancel the Cut.
                if (IsCut)
                {
                    IsCut = false;
                }
            }
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Deletes the appraisal from the store with no trash step, then tells the tree that the
        /// parent node changed so it can refresh. Always returns true.
        /// </summary>
        public override bool DeleteAllImmediately()
        {
            Connection.Context.DeleteAppraisalImmediately(Appraisal.aID);
            NotifyActionInTree(new ActionInTreeEventArgs(ParentNode, TreeActionType.Updated));

            return true;
        }

        public override void Populate(List<cUnitType> list)
        {
        }

        /// <summary>
        /// Loads the children when the list is empty or still holds the null placeholder, then
        /// yields the Appraisal of each AppraisalTreeNode child and skips any other item. Because
        /// this is an iterator, the load runs when enumeration starts, not when the property is
        /// read.
        /// </summary>
        public IEnumerable<IEditableAppraisal> Appraisals
        {
            get
            {
                if (Items.Count == 0 || Items[0] == null)
                {
                    Populate(false);
                }

                foreach (var item in Items)
                {
                    if (item is AppraisalTreeNode)
                    {
                        yield return (item as AppraisalTreeNode).Appraisal;
                    }
                }
            }
        }

        /// <summary>
        /// Populate the tree node
        /// </summary>
        /// <param name="loadChildren">refresh children?</param>
        public override void Populate(bool loadChildren)
        {
            try
            {
                // The placeholder must go first, or it would stay as an extra null item next to
                // the real children.
                this.Items.Remove(null);

                // Only link rows that point at this consolidation are read; a source appraisal
                // that is a snapshot of another (aSnapshotOfAppraisalID has a value) gets no
                // child.
                foreach (ConsolidatedAppraisal app in 
                    Connection.Context.ConsolidatedAppraisals.Filter(
                      cc => cc.caDestinationConsolidationID == Appraisal.aID))
                {
                    if(!app.Appraisal.aSnapshotOfAppraisalID.HasValue)
                        CreateAppraisal(this, app.Appraisal, loadChildren);
                }

                // NodesToDo is shared by all nodes: CreateAppraisal raises it before each nested
                // Populate, and the decrement here balances that on success. On an exception Reset
                // runs instead, and the counter is left as it was.
                IsNodeLoaded = true;
                DRABETROTreeViewItem.NodesToDo--;
            }
            catch (Exception)
            {
                Reset();
                DebugOnlyBase.Break();
            }
        }


        /// <summary>
        /// Is item below this one a valid drop target?
        /// </summary>
        /// <param name="node">item being dragged</param>
        /// <returns></returns>
        public override bool IsValidDropTarget(DRABETROTreeViewItem node)
        {
            // Only appraisal nodes may be dropped onto a consolidation, which matches AddItem
            // ignoring any other node type.
            return node is AppraisalTreeNode;
        }

        /// <summary>
        /// Adds a child only when the appraisal passes both plugin filters: inactive appraisals
        /// need ShowInactiveAppraisals and deleted ones need ShowDeletedAppraisals. For example, an
        /// active but deleted appraisal appears only when ShowDeletedAppraisals is true. The casts
        /// need Plugin to be the ProVal Plugin type.
        /// </summary>
        private void CreateAppraisal(DRABETROTreeViewItem node, IEditableAppraisal app, bool loadChildren)
        {
            if (app.aIsActive || (Plugin as Plugin).ShowInactiveAppraisals)
            {
                if (!app.aDeleted || (Plugin as Plugin).ShowDeletedAppraisals)
                {
                    // Each child is flagged as a link that belongs to a consolidation, rather than
                    // as the appraisal's own entry in its project.
                    AppraisalTreeNode child = new AppraisalTreeNode(node as TreeNode, app, this.Plugin)
                    {
                        Node_IsLink = true,
                        IsPartOfConsolidation = true,
                    };

                    node.Insert(child);

                    if (loadChildren)
                    {
                        // The counter is raised before the child's Populate, which lowers it again
                        // once its load finishes.
                        DRABETROTreeViewItem.NodesToDo++;
                        child.Populate(loadChildren);
                    }
                }
            }
        }

        /// <summary>
        /// The steps run in this order: ignore non-appraisal nodes, refuse a source that is already
        /// linked, compare the cashflow settings, create the link row, flag recalculation, clear
        /// the cached link list, add the child, submit, and last refresh the preview. Each refusal
        /// returns before anything is written.
        /// </summary>
        public override void AddItem(DRABETROTreeViewItem node)
        {
            AppraisalTreeNode app = node as AppraisalTreeNode;

            if (app == null)
            {
                return;
            }

            // A source may be linked to a given consolidation only once; the check matches on both
            // the source ID and this consolidation's ID.
            if (Connection.Context.ConsolidatedAppraisals.Any(ca => ca.caSourceAppraisalID == app.Appraisal.aID
                && ca.caDestinationConsolidationID == Appraisal.aID))
            {
                LandscapeHelper.International.MessageBox.Show("This appraisal already exists in the consolidation.", "DRABETRO ProVal LS", MessageBoxButton.OK);
                return;
            }

            // Trying to add an appraisal that has different showCashflow setting to the 
            // appraisal already in a consolidation so let the user know that it's not allowed
            bool? FirstCashflowSetting = Landscape.ProVal.Plugin.GetShowCombinedCashflowAttributeValue((app as AppraisalTreeNode).Appraisal.GetAppraisalXml(false), "cBusinessAppraisal");
            // The dropped appraisal's flag is read from its cBusinessAppraisal element and the
            // consolidation's flag from its cConsolidation element. Either value can come back
            // null.
            bool? 		ConsolidationCashflowSetting = Landscape.ProVal.Plugin.GetShowCombinedCashflowAttributeValue(this.Appraisal.GetAppraisalXml(false), "cConsolidation");
            // Need to check this in case there are no appraisals in the consolidation yet.
            // But if there're still no appraisals in the consolidation when we get to this 
            // ConsolidatedAppraisal.Create() statement below, then the first one added
            // will always be the one whose showCashflow setting is used for all subsequent additions
            // So, what we're trying to avoid here is allowing the addition of an appraisal to
            // an existing consolidation knowing that their cashflow settings are different
            if (ConsolidationCashflowSetting == null)
            {
                // Falls back to the first linked source's setting; the break stops after one row,
                // so a consolidation with no links keeps null.
                foreach (var consolidatedAppraisal in Landscape.Data.Connection.Context.ConsolidatedAppraisals.Where(c => c.caDestinationConsolidationID == Appraisal.aID))
                {
                    ConsolidationCashflowSetting = Landscape.ProVal.Plugin.GetShowCombinedCashflowAttributeValue(consolidatedAppraisal.Appraisal.GetAppraisalXml(false), "cBusinessAppraisal");
                    break;
                }
            }

            // An add is refused only when both values are known and differ. For example, a dropped
            // true against a consolidation false is refused, while null on either side lets the
            // add go ahead.
            if (FirstCashflowSetting != null && ConsolidationCashflowSetting != null)
            {
                if (FirstCashflowSetting != ConsolidationCashflowSetting)
                {
                    LandscapeHelper.International.MessageBox.Show("Consolidations cannot have different cashflow appraisals.", "DRABETRO ProVal LS", System.Windows.MessageBoxButton.OK);
                    return;
                }
            }

			// Need to create the consolidation before populating anything
            Landscape.Data.ConsolidatedAppraisal.Create(app.Appraisal.aID, Appraisal.aID, Connection.Context);

            Appraisal.aShouldRecalculate = true;
            // Clearing the cache after Create lets later queries, such as the duplicate check and
            // Populate, see the new link row.
            Connection.Context.ConsolidatedAppraisals.ClearCache();
            // The new child is added without loading its own children.
            CreateAppraisal(this, app.Appraisal, false);
            // force submit.
            Connection.SubmitChanges(Connection.Context, true);

            // Table update requirement (PC Load) for the function: 
            // dbo.CalculateNetConsolidationLinkFees.
            // Run it in here - no need to wait for recalculation because it updates all PC's for the
            // relevant consolidationAppraisal and sourceAppraisals
            System.Threading.Thread.Sleep(500);
            // Runs only after the forced submit, so the stored link row exists when the preview is
            // worked out again.
            Connection.Context.UpdateConsolidationAppraisalPreview(Appraisal.aID);

            // A lambda is passed, so the message text, with its project and user lookups, is built
            // when WriteToLog calls it.
            Converter.WriteToLog(() =>
            {
                return String.Format("Consolidation '{0}' has been added to '{1}' project by '{2}'",
                    Appraisal.Name,
                    Appraisal.ParentIProject.pName,
                    Connection.CurrentUser.uName);
            });
        }

        /// <summary>
        /// Only writes a log entry and returns true; no data is changed here.
        /// </summary>
        public override bool RemoveItem(DRABETROTreeViewItem nodeToRemove, DRABETROTreeViewItem newParent)
        {
            Converter.WriteToLog(() =>
            {
                return String.Format("Consolidation '{0}' has been removed from '{1}' project by '{2}'",
                    Appraisal.Name,
                    Appraisal.ParentIProject.pName,
                    Connection.CurrentUser.uName);
            });

            return true;
        }

        /// <summary>
        /// As with RemoveItem, copying and linking only write a log entry.
        /// </summary>
        public override void CopyItem(DRABETROTreeViewItem node)
        {
            Converter.WriteToLog(() =>
            {
                return String.Format("Consolidation '{0}' has been copied to '{1}' project by '{2}'",
                    Appraisal.Name,
                    Appraisal.ParentIProject.pName,
                    Connection.CurrentUser.uName);
            });
        }

        public override void LinkItem(DRABETROTreeViewItem node)
        {
            Converter.WriteToLog(() =>
            {
                return String.Format("Consolidation '{0}' has been linked to '{1}' project by '{2}'",
                    Appraisal.Name,
                    Appraisal.ParentIProject.pName,
                    Connection.CurrentUser.uName);
            });
        }

        /// <summary>
        /// The lock overlay takes precedence over the link overlay: a node that is both locked and
        /// a link shows the lock. When neither flag is set, both overlays are cleared.
        /// </summary>
        public override void SetImage()
        {
            SetImage(Images.ImageTypes.AppraisalBlue);

            if (Node_IsLock)
            {
                NodeStateImage = Images.VisualBrushes.CreateBorder(Images.ImageTypes.Lock, false);
                NodeStateImageSelected = Images.VisualBrushes.CreateBorder(Images.ImageTypes.Lock, true);
            }
            else if (Node_IsLink)
            {
                NodeStateImage = Images.VisualBrushes.CreateBorder(Images.ImageTypes.Link, false);
                NodeStateImageSelected = Images.VisualBrushes.CreateBorder(Images.ImageTypes.Link, true);
            }
            else
            {
                NodeStateImage = null;
                NodeStateImageSelected = null;
            }
        }

        /// <summary>
        /// Moves the appraisal to the trash project when there is one, removes its snapshots, then
        /// calls DeleteAppraisal with the trash project ID, or Guid.Empty when there is no trash,
        /// and marks the appraisal deleted. Nothing is submitted here; DeleteAll submits
        /// afterwards.
        /// </summary>
        private void MoveToTrash()
        {
            if (Appraisal == null)
            {
                return;
            }

            try
            {
                Guid appID = Appraisal.aID;

                Project trash = Project.Trash;

                // This setting of the project MUST be done first as it
                // broadcasts a message to remove the appraisal from the UI
                if (trash != null)
                {
                    Appraisal.SetProject(trash);
                }

                Connection.Context.DeleteAllSnapshotsByAppraisalID(appID);
                Connection.Context.DeleteAppraisal(appID, trash?.pID ?? Guid.Empty);

                Appraisal.aDeleted = true;
            }
            catch (Exception ex)
            {
                // The error is shown to the user and not rethrown, so DeleteAll still submits and
                // reports Done.
                LandscapeHelper.International.MessageBox.Show(ex.ToString());
                DebugOnlyBase.Break();
            }
        }

        /// <summary>
        /// Takes one of three paths. A link under a consolidation node removes its
        /// ConsolidatedAppraisal row and flags that consolidation for recalculation. A link
        /// anywhere else removes its ProjectAppraisalLink. A non-link appraisal is deleted outright
        /// if it is already in the trash, otherwise it is moved there. Returns whether anything was
        /// submitted, and returns false for read-only nodes and on errors.
        /// </summary>
        public override bool DeleteAll()
        {
            bool submit = false;

            // Set only on the consolidation-link path; a value here triggers the preview refresh
            // after the submit.
            Guid? destinationConsolidationID = null;
            
            try
            {
                if (Node_IsReadOnly)
                {
                    ErrorPanel ep = new ErrorPanel()
                    {
                        Header = SelleRia.International.LocalisedWithComment("This appraisal is read only.", "Status bar"),
                        Content = new TextBlock() { Text = Tag.ToString() }
                    };
                    base.Plugin.Container.AddStatus(ep);
                    return false;
                }

                // The {1} slot puts text before the name. For example, a link node named Scheme A
                // shows "Deleting link to Scheme A ...".
                Plugin.Container.Status = String.Format("Deleting {1}{0} ...", Appraisal.Name, Node_IsLink ? "link to " : "");

                Connection.Log(this.Appraisal.aProjectID, ActionType.Delete, this.Appraisal.Name,
                    string.Format("{0} deleted {2}{1}", Connection.CurrentUser.uLogOnName, this.Appraisal.Name, Node_IsLink ? "link to " : ""));

                if (Node_IsLink)
                {
                    // When this node sits under another consolidation node, the row to remove is
                    // the one that joins this appraisal to that parent's ID.
                    if (Parent is ConsolidatedAppraisalTreeNode)
                    {
                        ConsolidatedAppraisalTreeNode cons_node = Parent as ConsolidatedAppraisalTreeNode;
                        Data.ConsolidatedAppraisal cons =
                            Connection.Context.ConsolidatedAppraisals.SingleEntity(c =>
                                 c.caSourceAppraisalID == Appraisal.aID && c.caDestinationConsolidationID == cons_node.ID);

                        if (cons != null)
                        {
                            // The row is removed both by a direct SQL statement and by queuing the
                            // entity for deletion on submit.
                            Connection.ExecuteNonQuery(String.Format("Delete from ConsolidatedAppraisals where caPrimaryKey_={0}", cons.caPrimaryKey_), false);
                            Connection.Context.DeleteOnSubmit(cons);
                            submit = true;

                            // Table update requirement (PC Load) for the function: 
                            // dbo.CalculateNetConsolidationLinkFees.
                            // Run it in here - no need to wait for recalculation because it updates 
                            // all consolidation PC's for the relevant consolidationAppraisal
                            destinationConsolidationID = cons.caDestinationConsolidationID;
                            // Looks up the destination consolidation by ID and flags it for
                            // recalculation.
                            Connection.Context.Appraisals.SingleEntity(entity => entity.aID == cons.caDestinationConsolidationID).aShouldRecalculate = true;
                        }
                    }
                    else
                    {
                        // A link outside a consolidation is a project link with this appraisal as
                        // its source. When none is found, nothing is queued and submit stays
                        // false.
                        ProjectAppraisalLink pal = Connection.Context.ProjectAppraisalLinks.SingleEntity(l => l.palSourceID == Appraisal.aID);

                        if (pal != null)
                        {
                            Connection.Context.DeleteOnSubmit(pal);
                            submit = true;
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

                    // Both the permanent delete and the move to trash leave changes to submit.
                    submit = true;
                }

                // Get changes written immediately (v.important for DataFind)
                if (submit)
                {
                    Connection.SubmitChanges(Connection.Context, true);
                }

                // Table update requirement (PC Load) for the function: 
                // dbo.CalculateNetConsolidationLinkFees.
                // Run it in here - no need to wait for recalculation because it updates 
                // all consolidation PC's for the relevant consolidationAppraisal
                if (destinationConsolidationID != null)
                {
                    System.Threading.Thread.Sleep(500);
                    Connection.Context.UpdateConsolidationAppraisalPreview(destinationConsolidationID.Value);
                }

                // Reached on every path that does not throw, even when nothing was submitted.
                base.Plugin.Container.AddStatus(SelleRia.International.LocalisedWithComment("Done.", "Status bar"));
                return submit;
            }
            catch (Exception)
            {
                // Any failure on the way shows an error panel with the appraisal text and returns
                // false. Changes queued before the failure are not submitted here.
                ErrorPanel ep = new ErrorPanel()
                {
                    Header = SelleRia.International.LocalisedWithComment("An error occurred deleting the appraisal.", "Status bar"),
                    Content = new TextBlock() { Text = Tag.ToString() }
                };
                base.Plugin.Container.AddStatus(ep);

                DebugOnlyBase.Break();

                return false;
            }
        }

        /// <summary>
        /// Does nothing without lock permission. A SourceControl row is created and submitted only
        /// when the appraisal is not locked and the current user has no row for it. Once permission
        /// passes, the node is always marked locked and logged, even if another user holds the
        /// lock.
        /// </summary>
        public override void Lock()
        {
            if (!Landscape.Plugin.Permissions.CanLock(this, Connection.CurrentUser.uID))
            {
                return;
            }

            if (!Connection.Context.IsLocked(Appraisal.aID))
            {
                if (Connection.Context.SourceControls.SingleEntity(s => s.scUserID == Connection.CurrentUser.uID
                    && s.scDataID == Appraisal.aID) == null)
                {
                    SourceControl.Create(Connection.CurrentUser, Appraisal.aID, DateTime.Now, true, Connection.Context);
                    Connection.SubmitChanges(Connection.Context, false);
                }
            }

            Node_IsLock = true;

            Converter.WriteToLog(() =>
            {
                return String.Format("Consolidation '{0}' has been locked in '{1}' project by '{2}'",
                    Appraisal.Name,
                    Appraisal.ParentIProject.pName,
                    Connection.CurrentUser.uName);
            });
        }

        /// <summary>
        /// Deletes every SourceControl row for the appraisal that the user may remove: the user's
        /// own rows always, other users' rows only with CanUnlockOther. For example, with one own
        /// row, one colleague's row and no CanUnlockOther, only the own row is deleted and
        /// Node_IsLock stays true.
        /// </summary>
        public override void Unlock()
        {
            if (!Landscape.Plugin.Permissions.CanLock(this, Connection.CurrentUser.uID))
            {
                return;
            }

            bool allUnlocked = true;

            foreach (SourceControl src in Connection.Context.SourceControls.Filter(s => s.scDataID == Appraisal.aID))
            {
                if (src.scUserID != Connection.CurrentUser.uID)
                {
                    if (!Landscape.Plugin.Permissions.CanUnlockOther(Connection.CurrentUser.uID))
                    {
                        allUnlocked = false;
                    }
                    else
                    {
                        Connection.Context.DeleteOnSubmit(src);
                    }
                }
                else
                {
                    Connection.Context.DeleteOnSubmit(src);
                }
            }

            // The submit runs even when no row was queued.
            Connection.SubmitChanges(Connection.Context, false);

            if (allUnlocked)
            {
                Node_IsLock = false;
            }

            Converter.WriteToLog(() =>
            {
                return String.Format("Consolidation '{0}' has been unlocked in '{1}' project by '{2}'",
                    Appraisal.Name,
                    Appraisal.ParentIProject.pName,
                    Connection.CurrentUser.uName);
            });
        }

        /// <summary>
        /// Rebuilt each time the menu opens: any ReportsMenu item left from an earlier opening is
        /// removed first so repeats do not stack up. A fresh item is then filled with the
        /// consolidation reports, the multi-select reports and a Combine entry.
        /// </summary>
        protected override void OnContextMenuOpening(ContextMenuEventArgs e)
        {
            try
            {
                base.OnContextMenuOpening(e);

                string MenuItemName = "ReportsMenu";

                if (ContextMenu != null)
                {
                    MenuItem parent = null;

                    foreach (MenuItem menu_item in ContextMenu.Items)
                    {
                        if (menu_item.Name == MenuItemName)
                        {
                            parent = menu_item;
                            break;
                        }
                    }

                    if (parent != null)
                    {
                        ContextMenu.Items.Remove(parent);
                    }

                    MenuItem reports = new MenuItem()
                    {
                        Header = SelleRia.International.LocalisedWithComment("Reports", ""),
                        Name = MenuItemName,
                    };

                    ContextMenu.Items.Add(reports);

                    // The selection count falls back to 1 when the container or its selection list
                    // is missing. It is passed for the consolidation reports, while the
                    // multi-select reports are always given 2.
                    int NumSelected = (this.Plugin != null && this.Plugin.Container != null && this.Plugin.Container.SelectedNodes != null) ? this.Plugin.Container.SelectedNodes.Count : 1;

                    foreach (IReport report in Landscape.ProVal.Plugin.RootConsolidationReports)
                    { 
                        LoadReportMenus(reports, report, NumSelected);
                    }

                    foreach (IReport report in Landscape.ProVal.Plugin.RootMultiSelectReports)
                    {
                        LoadReportMenus(reports, report, 2);
                    }

                    MenuItem combineReport = new MenuItem()
                    {
                        Header = SelleRia.International.LocalisedWithComment("Combine","add multiple reports together"),
                        Tag = null
                    };

                    // Combine has a null Tag, unlike the report items, whose Tag holds their
                    // report.
                    combineReport.Click += new RoutedEventHandler(reportCombined_Click);
                    reports.Items.Add(combineReport);
                }
            }
            catch (Exception ex)
            {
                // Errors while building the menu are logged and not rethrown.
                Converter.WriteToLog(() => { return ex.ToString(); });
                DebugOnlyBase.Break();
            }
        }

        /// <summary>
        /// Removes the child and its link row only when the given node is a direct child and a
        /// matching row exists; in every other case nothing changes. The removal is submitted at
        /// once.
        /// </summary>
        public void RemoveConsolidatedAppraisal(AppraisalTreeNode appToRemove)
        {
            if (!Items.Contains(appToRemove))
            {
                return;
            }

            ConsolidatedAppraisal cons = 
                Connection.Context.ConsolidatedAppraisals.SingleEntity(entity =>
                entity.caSourceAppraisalID == appToRemove.ID && entity.caDestinationConsolidationID == ID);

            if (cons == null)
            {
                return;
            }

            Items.Remove(appToRemove);
            Connection.Context.DeleteOnSubmit(cons);
            Connection.SubmitChanges(Connection.Context, false);
        }

        /// <summary>
        /// Walks up the logical parents through nested TreeViewItems until it reaches a TreeView.
        /// Returns null when the chain ends at anything else, such as a null parent.
        /// </summary>
        private TreeView GetTreeView(TreeViewItem node)
        {
            if (node.Parent is TreeView)
            {
                return node.Parent as TreeView;
            }
            else if (node.Parent is TreeViewItem)
            {
                return GetTreeView(node.Parent as TreeViewItem);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// The report is stored in Tag, and report_Click reads it back from there.
        /// </summary>
        private void LoadReportMenu(MenuItem parent, Report report)
        {
            MenuItem item = new MenuItem() { Header = report.rName };
            item.Tag = report;
            item.Click += new RoutedEventHandler(report_Click);

            parent.Items.Add(item);
        }

        /// <summary>
        /// Runs the report for the appraisal node selected in the enclosing LSTreeView when there
        /// is one, otherwise for this consolidation. A menu item whose Tag is not an IReport does
        /// nothing. The output is shown through the container as a new control with a fresh GUID,
        /// titled "appraisal name - report name".
        /// </summary>
        private void report_Click(object sender, RoutedEventArgs e)
        {
            Converter.WriteToLog(() => { return "report clicked"; });

            IEditableAppraisal app = this.Appraisal;

            if (GetTreeView(this) is LSTreeView)
            {
                LSTreeView view = GetTreeView(this) as LSTreeView;

                if (view.SelectedItem is AppraisalTreeNode)
                {
                    app = (view.SelectedItem as AppraisalTreeNode).Appraisal;
                }
            }

            // The selected node's Appraisal may be null, so the consolidation itself is used
            // instead.
            if (app == null)
            {
                app = this.Appraisal;
            }

            IReport report = (sender as MenuItem).Tag as IReport;

            if (report == null)
            {
                return;
            }

            if (Plugin != null)
            {
                System.Windows.Controls.ContentControl cc = new System.Windows.Controls.ContentControl { Content = Plugin.XMLReport(app.aID, report.rID, String.Format("{0} - {1}", app.Name, report.Name)) };

                base.Plugin.Container.ShowControl(String.Format("{0} - {1}", app.Name, report.rName), null, false, Guid.NewGuid(), cc, base.Plugin, false, null);
            }
        }

        /// <summary>
        /// Falls back to the base text when no appraisal is set.
        /// </summary>
        public override string ToString()
        {
            if (Appraisal != null)
            {
                return Appraisal.Name;
            }

            return base.ToString();
        }

        #endregion
    }

    /// <summary>
    /// Passes only a message to LandscapeException and adds no members.
    /// </summary>
    public class ProValException : LandscapeException
    {
        public ProValException(string msg) : base(msg)
        {
        }

    }
}
