/*
 * Creates, previews and opens appraisals from the plugin's tree and menus, and tracks the windows
 * that are open. Creating names the appraisal uniquely within its project, adds a tree node for
 * it, saves it and records a Create audit entry. Opening goes through the public Edit, then the
 * eight-argument Edit, then the dispatcher, then Edit(data, node), and ends in PreviewAppraisal or
 * EditAppraisal. Along the way it checks open tabs, consolidation conflicts, source-control locks
 * and auto-saved snapshots. Both preview and edit windows are added to OpenAppraisals, which
 * Dispose uses to close the windows for an appraisal ID.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml.Linq;
using LandscapeHelper;
using Landscape.Data.Helper;
using DRABETRO.BL.Core;
using ProValLS.BusinessRules;
using Landscape.Plugin;
using MibeTo;
using Action = System.Action;
using Landscape.Data;
using SelleRia;
using Interfaces;

namespace Landscape.ProVal
{
    public partial class Plugin : IPlugin, IMenus
    {
        #region Event Handlers
        /// <summary>
        /// Previews every node in Container.SelectedNodes, not only the one clicked. A node with no
        /// appraisal Tag is skipped unless cUnitType.TenureAppraisalIDs maps its ID to an appraisal
        /// ID, which is then looked up in the context.
        /// </summary>
        private void ctxPreview_Click(object sender, RoutedEventArgs e)
        {
            Converter.WriteToLog(() => "ctxPreview clicked");
            if (Container.SelectedNodes == null) return;
            List<TreeNode> items = Container.SelectedNodes.ToList();
            foreach (TreeNode node in items)
            {
                if (node == null) continue;
                IEditableAppraisal appraisal = node.Tag as IEditableAppraisal; // SQL Appraisal items derive from IEditableAppraisal - default tenure items do not
                if (appraisal == null)
                {
                    // Descendents of DefaultTenureTreeNode have no Tag - the Tag gets set when they're dragged into an appraisal
                    if (!cUnitType.TenureAppraisalIDs.ContainsKey(node.ID)) continue;

                    Guid appID = cUnitType.TenureAppraisalIDs[node.ID];
                    appraisal = Connection.Context.Appraisals.FirstOrDefault(entity => entity.aID == appID);
                }

                // Arguments are applyDefaults, isNew and isFromTemplate all false, with isPreview
                // true, so no lock is checked or taken.
                Edit(appraisal, node, false, false, false, true);
            }
        }

        private void ctxOpen_Click(object sender, RoutedEventArgs e)
        {
            // Passes null sender and args, which ctxEdit_Click never reads, so Open and Edit
            // behave the same.
            ctxEdit_Click(null, null);
        }

        /// <summary>
        /// Does the same lookup as ctxPreview_Click, but with isPreview false, so each selected
        /// appraisal goes through the lock and snapshot checks before it opens for editing.
        /// </summary>
        private void ctxEdit_Click(object sender, RoutedEventArgs e)
        {
            Converter.WriteToLog(() => "ctxEdit clicked");
            if (Container.SelectedNodes == null) return;
            List<TreeNode> items = Container.SelectedNodes.ToList();
            foreach (TreeNode node in items)
            {
                if (node == null) continue;
                IEditableAppraisal appraisal = node.Tag as IEditableAppraisal; // SQL Appraisal items derive from IEditableAppraisal - default tenure items do not
                if (appraisal == null)
                {
                    if (!cUnitType.TenureAppraisalIDs.ContainsKey(node.ID)) continue;
                    Guid appID = cUnitType.TenureAppraisalIDs[node.ID];
                    appraisal = Connection.Context.Appraisals.FirstOrDefault(entity => entity.aID == appID);
                }
                Edit(appraisal, node, false, false, false, false);
            }
        }

        private void ctxNewAppraisalTypeMenu_Click(object sender, RoutedEventArgs e)
        {
            Converter.WriteToLog(() => "ctxNewAppraisalTypeMenu clicked");
            TreeNode node = null;
            // The menu item's Tag carries the AppraisalType the item was built for.
            AppraisalType appraisalType = (sender as MenuItem).Tag as AppraisalType;
            // node is filled by CreateNew only for the appraisal and consolidation type names it
            // recognises; for any other type it stays null.
            Appraisal appraisal = CreateNew(appraisalType, ref node);
            // Consolidations are created but not opened, because Edit refuses a consolidation with
            // nothing consolidated into it.
            if (!appraisalType.atIsConsolidation)
                Edit(appraisal, node, true, true, false, false);
        }

        private void menuRoot_Click(object sender, RoutedEventArgs e)
        {
            Converter.WriteToLog(() => "menuRoot clicked");
            Edit(CreateNew());
        }

        #region New
        /// <summary>
        /// Uses the connection's default appraisal type. Because the final status is set in the
        /// finally block, "Created new blank appraisal" shows even if creation throws.
        /// </summary>
        public Appraisal CreateNew()
        {
            try
            {
                Container.Status = "Creating new blank appraisal...";
                TreeNode node = null;
                return CreateNew(Connection.DefaultAppraisalType, ref node);
            }
            finally
            {
                Container.Status = "Created new blank appraisal";
            }
        }

        /// <summary>
        /// Walks up the tree recursively to the nearest ancestor whose Tag is a Project. For
        /// example, an appraisal under a folder under project P returns P; a null node, or reaching
        /// the top without finding one, returns the default project.
        /// </summary>
        public Project CurrentProject(TreeNode node)
        {
            if (node == null) return Connection.DefaultProject;
            if (node.Tag is Project) return node.Tag as Project;

            return CurrentProject(node.Parent as TreeNode);
        }

        /// <summary>
        /// Adds the node under the given parent, then selects it and puts it into rename mode.
        /// </summary>
        TreeNode AddAppraisalNode(Appraisal app, TreeNode node)
        {
            TreeNode added = AddAppraisalNode(node, app, false, false);
            SelectNode(added);
            return added;
        }

        /// <summary>
        /// Files the appraisal under the default unfiled-appraisals folder; returns null, adding
        /// nothing, when that folder's node is not in the tree.
        /// </summary>
        TreeNode AddAppraisalNode(Appraisal app)
        {
            TreeNode node = Container.FindNode(Connection.DefaultUnfiledAppraisalsFolder.pID);
            if (node != null)
            {
                TreeNode added = AddAppraisalNode(node, app, false, false);
                SelectNode(added);
                return added;
            }
            return null;
        }

        /// <summary>
        /// Order matters: the node is scrolled into view and focused, then selected, then switched
        /// to editing, so the header holds a textbox before SetFocus puts the caret in it for
        /// renaming.
        /// </summary>
        void SelectNode(TreeNode node)
        {
            if (node == null) return;
            node.BringIntoView();
            node.Focus();
            node.IsSelected = true;
            node.IsEditing = true; //converts header to a textbox instead of a TextBlock
            TreeNodeHeader header = node.Header as TreeNodeHeader;
            if (header != null) header.SetFocus();
        }

        public void RefreshTree()
        {
            Container.RefreshTree();
        }

        /// <summary>
        /// Searches only the given project, which defaults to the default project. For example, if
        /// "Site" and "Site (1)" already exist there, "Site" fails, then "Site (1)" fails, and
        /// "Site (2)" is returned.
        /// </summary>
        public string GetUniqueName(string name, Project currentProject)
        {
            if (currentProject == null) currentProject = Connection.DefaultProject;
            int num = 1;
            // Only names starting with the base name can clash, so only those are fetched.
            IEnumerable<string> appsFound = Connection.Context.Appraisals
                .Filter(app => app.aName.StartsWith(name) && app.aProjectID == currentProject.pID)
                .Select(app => app.aName);

            string appName = name;
            while (true)
            {
                if (!appsFound.Contains(appName))
                    return appName;
                // The counter starts at 1 and rises on each clash, so suffixes are tried in order:
                // (1), (2), and so on.
                appName = String.Format("{0} ({1})", name, num++);
            }
        }

        /// <summary>
        /// node is an output: it receives the tree node added for the new appraisal, or keeps its
        /// passed value when the type gets no node. The wait cursor and status are reset in
        /// finally, even on failure.
        /// </summary>
        public Appraisal CreateNew(AppraisalType type, ref TreeNode node)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                Container.Status = "Creating appraisal";

                TreeNode selectedNode = null;
                // The first selected node decides both the project and where the new node is
                // attached.
                if (Container.SelectedNodes != null)
                    selectedNode = Container.SelectedNodes.GetFirst();

                Project currentProject = CurrentProject(selectedNode);

                bool isDefault = false;
                // Creating while a default-type node is selected marks the new appraisal as a
                // default.
                if (selectedNode is IDefault) isDefault = true;

                // The name holds the type name and today's short date, and GetUniqueName then adds
                // a number if that name is already taken in the project.
                string appName = String.Format(International.LocalisedWithComment("New {0} {1}",
                    "Default name for a new appraisal: 0=appraisal type, 1=date"), type.atName, DateTime.Now.ToShortDateString());
                appName = GetUniqueName(appName, currentProject);
                Appraisal appraisal = Appraisal.Create(appName, type, currentProject,
                    Connection.DefaultRegion, Connection.CurrentUser, isDefault, null, Connection.Context);
                appraisal.IsNew = true; // Defaults will be applied when the appraisal is being edited
                // Type names are compared case-insensitively: three names get an appraisal node
                // and "Consolidation" gets a consolidation node. Any other type is saved with no
                // node added.
                if (type.atName.IsEquivalentTo("Standard Appraisal", StringComparison.InvariantCultureIgnoreCase)
                    || type.atName.IsEquivalentTo("Scheme Appraisal", StringComparison.InvariantCultureIgnoreCase)
                    || type.atName.IsEquivalentTo("Dwelling Type", StringComparison.InvariantCultureIgnoreCase))
                {
                    node = AddAppraisalNode(selectedNode, appraisal, false, false);
                    SelectNode(node);
                }
                else if (type.atName.IsEquivalentTo("Consolidation", StringComparison.InvariantCultureIgnoreCase))
                {
                    node = AddConsolidationNode(selectedNode, appraisal, false, false);
                    SelectNode(node);
                }

                // Expands the parent so the new child is visible.
                if (selectedNode != null) selectedNode.IsExpanded = true;
                // Changes are submitted before the Create audit entry is written for the new ID.
                Connection.SubmitChanges(Connection.Context, false);

                UpdateAppraisalAudit(AppraisalAuditActionCode.Create, appraisal.aID, true, Guid.Empty);

                return appraisal;
            }
            finally
            {
                Container.Status = International.LocalisedWithComment("Created appraisal", "Status");
                Mouse.OverrideCursor = null;
            }
        }
        #endregion

        /// <summary>
        /// Double-clicking a node that is being renamed does nothing, so a click meant for the
        /// rename textbox does not open the appraisal.
        /// </summary>
        public void node_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            TreeNode node = sender as TreeNode;
            if (node == null) return;
            if (node.IsEditing) return; //the appraisal is not to be opened just for renaming
            // A default tenure node is not opened; its cPreviewUnitType is added as a unit to the
            // current section of the active ProVal window, if there is one.
            if (node is DefaultTenureTreeNode)
            {
                DRABETROTabItem tabItem = Container.GetCurrentDocument(this) as DRABETROTabItem;
                if (tabItem == null) return;
                ProValWindow win = tabItem.Content as ProValWindow;
                if (win != null)
                {
                    cPreviewUnitType unit = node.Tag as cPreviewUnitType;
                    if (unit != null)
                        win.CurrentSection.AddUnit(unit);
                }
            }
            // Non-default appraisals are previewed. This goes through ctxPreview_Click, which acts
            // on the whole current selection.
            if ((node.Tag is Appraisal) && ((node.Tag as Appraisal).aIsDefault == false))
            {
                ctxPreview_Click(sender, e);
            }
        }

        public void AddStatus(object newStatus)
        {
            Container.AddStatus(newStatus);
        }
        #endregion

        /// <summary>
        /// Holds every preview and edit window this plugin opens; Dispose removes the entries whose
        /// tabs actually close.
        /// </summary>
        public List<Object> OpenAppraisals { get; set; }

        /// <summary>
        /// Returns true when every matching window agreed to close, or when none matched. The first
        /// window that refuses returns false at once, and then no window is removed from the list.
        /// </summary>
        public bool Dispose(Guid id, ICloseButton close)
        {
            List<IProValWindow> appraisalsToRemove = new List<IProValWindow>();
            bool shouldclose = true;
            foreach (var appraisal in OpenAppraisals)
            {
                IProValWindow win = appraisal as IProValWindow;
                // A window matches when either its CurrentAppraisal ID or its wrapped Appraisal's
                // aID equals the given ID.
                if (win != null && win.CurrentAppraisal != null && win.CurrentAppraisal.GetID() == id || win.Appraisal != null && win.Appraisal.Appraisal.aID == id)
                {
                    shouldclose = win.CloseTab(close);
                    if (shouldclose) appraisalsToRemove.Add(win);
                    if (!shouldclose) return false;
                }
            }
            // Removal happens after the loop because changing a List<T> while a foreach enumerates
            // it throws InvalidOperationException.
            foreach (var win in appraisalsToRemove)
                OpenAppraisals.Remove(win);
            return shouldclose;
        }

        DRABETROTreeView TreeView { get; set; }

        #region Edit
        /// <summary>
        /// If the appraisal already has an open tab, that tab is selected instead of opening
        /// another. Otherwise checks run in order: consolidation conflicts, empty consolidation,
        /// source-control lock (skipped for previews), then read-only node. Each failed check shows
        /// a popup on the node; lock and read-only popups carry the arguments in node.Data so that
        /// nodeLocked_PopupResponse can go on from there.
        /// </summary>
        public void Edit(IEditableAppraisal appraisal, TreeNode node, bool applyDefaults, bool isNew, bool isFromTemplate, bool isPreview)
        {                    
            if (Container.ExistControl(appraisal.aID))
            {
                Container.SelectControl(appraisal.aID);
                return;
            }

            // Can only open a consolidation or its source appraisals, not both, because otherwise the database
            // would be locked and no one could open a consolidation again until nothing is open!
            // Similarly, can only open an appraisal once but can't do that if it's being shown in a consolidation
            foreach (Guid id in Container.GetOpenedTabs())
            {
                // The appraisal is a consolidation and an already-open tab is one of its sources.
                if (Connection.Context.ConsolidatedAppraisals.Any(c => c.caDestinationConsolidationID == appraisal.aID && c.caSourceAppraisalID == id))
                {
                    node.PopupQuestionText = "Cannot open consolidation if sources appraisals are already opened.";
                    // An OK response goes on to the next open tab; any other response abandons
                    // opening.
                    if (node.ShowQuestionPopup(ShowButtonTypes.Close) == PopupResponseCode.OK)
                        continue;

                    return;
                }

                // The appraisal is a source and an already-open tab is its consolidation.
                if (Connection.Context.ConsolidatedAppraisals.Any(c => c.caDestinationConsolidationID == id && c.caSourceAppraisalID == appraisal.aID))
                {
                    node.PopupQuestionText = "Cannot open source appraisals if consolidation is already opened.";
                    if (node.ShowQuestionPopup(ShowButtonTypes.Close) == PopupResponseCode.OK)
                        continue;

                    return;
                }
            }

            // Can't open a consolidation that doesn't have anything consolidated into it
            if (appraisal.IsConsolidation)
            {
                if (!Connection.Context.ConsolidatedAppraisals.Any(c => c.caDestinationConsolidationID == appraisal.aID))
                {                    
                    node.PopupQuestionText = "There are no appraisals in this consolidation.";
                    node.ShowQuestionPopup(ShowButtonTypes.Close);
                    return;
                }
            }

            bool isReadOnly = false;
            Guid? wasLockedBy = null;
            if (!isPreview)
            {
                // The cache is cleared and synced first so that the lock row read next reflects
                // other users' current locks.
                LandscapeDBDataContext.Default.SourceControls.ClearCache();
                LandscapeDBDataContext.Default.SourceControls.SynchNow();
                SourceControl sc =
                    LandscapeDBDataContext.Default.SourceControls.SingleEntity(
                        csc => csc.scDataID == appraisal.aID);
                if (sc == null)
                    // If there's no controlling source control entry, create one for this data
                    // This could happen if the data has been duplicated and a new version must be created
                {
                    // With no lock row, a lock owned by the current user is created and submitted,
                    // but only for a node that is not read-only; a null node gets no lock row.
                    if (node != null && !node.Node_IsReadOnly)
                    {
                        sc = SourceControl.Create(Connection.CurrentUser, appraisal.aID, DateTime.Now, true, Connection.Context);
                        Connection.SubmitChanges(Connection.Context, true);
                    }
                }
                else if (!appraisal.IsPartOfConsolidation)
                {
                    // wasLockedBy records the lock owner even when it is the current user, and
                    // later sets KeepLocked on the close window. Appraisals that are part of a
                    // consolidation skip the lock owner check.
                    wasLockedBy = sc.scUserID;
                    if (sc.scUserID != Connection.CurrentUser.uID)
                    {
                        node.PopupQuestionText = string.Format("This appraisal is currently locked by {0}. The appraisal will be opened in read-only mode.",
                                                               sc.User.uName);
                        // The edit arguments are parked on the node so that the popup's response
                        // handler can resume opening once the user clicks OK.
                        node.Data = new AppraisalEditData { Appraisal = appraisal, ApplyDefaults = applyDefaults, IsNew = isNew, IsFromTemplate = isFromTemplate, IsPreview = isPreview, };
                        node.PopupResponse += new PopupResponseEventHandler(nodeLocked_PopupResponse);
                        node.ShowQuestionPopup(ShowButtonTypes.OK);
                        return;
                    }
                }
            }

            if (node != null && node.Node_IsReadOnly)
            {
                node.PopupQuestionText =
                    String.Format("This appraisal is currently read-only.");
                node.Data = new AppraisalEditData { Appraisal = appraisal, ApplyDefaults = applyDefaults, IsNew = isNew, IsFromTemplate = isFromTemplate, IsPreview = isPreview };
                node.PopupResponse += new PopupResponseEventHandler(nodeLocked_PopupResponse);
                node.ShowQuestionPopup(ShowButtonTypes.OK);
                return;
            }

            // Hands over to the private overload with the read-only flag taken from the node.
            Edit(appraisal, node, applyDefaults, isNew, isReadOnly || (node != null && node.Node_IsReadOnly), isFromTemplate, isPreview, wasLockedBy);
        }

        /// <summary>
        /// Gathers the arguments into an AppraisalEditData. A user set to ForceReadOnly always gets
        /// read-only, and IsContinue defaults to true. Non-preview opens ask about an auto-saved
        /// snapshot first, then the open itself is queued on the dispatcher.
        /// </summary>
        private void Edit(IEditableAppraisal appraisal, TreeNode node, bool applyDefaults, bool isNew, bool isReadOnly, bool isFromTemplate, bool isPreview, Guid? wasLockedBy)
        {                       
            AppraisalEditData data = new AppraisalEditData()
            {
                Appraisal = appraisal,
                ApplyDefaults = applyDefaults,
                IsNew = isNew,
                IsReadOnly = isReadOnly || Connection.CurrentUser.ForceReadOnly,
                IsFromTemplate = isFromTemplate,
                IsPreview = isPreview,
                IsContinue = true,
                WasLockedBy = wasLockedBy
            };

            // Clears the cache so the snapshot query below sees rows saved since it was last
            // filled.
            Connection.Context.Appraisals.ClearCache();
            if (!isPreview)
            {
                // An auto-save is a row whose aSnapshotOfAppraisalID is this appraisal's ID and
                // which is not deleted.
                if (Connection.Context.Appraisals.Any(entity => entity.aSnapshotOfAppraisalID == appraisal.aID && !entity.aDeleted))
                {
                    string message = International.LocalisedWithComment(
                        "There is an auto-saved version for this appraisal. Do you want to continue where you last left off?", "");
                    // With no node to host a popup, a message box is used: Cancel abandons the
                    // open, Yes resumes from the auto-save, and No sets IsContinue false.
                    if (node == null)
                    {
                        MessageBoxResult result =
                            MessageBox.Show(message,
                            "Continue?", MessageBoxButton.YesNoCancel);
                        if (result == MessageBoxResult.Cancel)
                            return;

                        data.IsContinue = result == MessageBoxResult.Yes;
                    }
                    else
                    {
                        // With a node, the prepared data is stored on it and node_PopupResponse
                        // carries on from the OK/Cancel answer, so this call returns without
                        // opening.
                        node.PopupQuestionText = message;
                        node.Data = data;
                        node.PopupResponse += node_PopupResponse;
                        node.ShowQuestionPopup(ShowButtonTypes.OKCancel);
                        return;
                    }
                }
            }

            //Need to place this on the dispatcher queue, so that the popup can close
            //first before we start the edit process, which can be long and tie up the
            //message pipe.
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    Edit(data, node);
                    return;
                }));
        }

        /// <summary>
        /// Does nothing for a null appraisal; otherwise routes the data to preview or full edit.
        /// </summary>
        private void Edit(AppraisalEditData data, TreeNode node)
        {
            if (data.Appraisal == null)
                return;
            if (data.IsPreview)
                PreviewAppraisal(data.Appraisal, node, data.ApplyDefaults);
            else
                EditAppraisal(data.Appraisal, node, data.ApplyDefaults, data.IsNew, data.IsReadOnly, data.IsFromTemplate, data.IsContinue, data.WasLockedBy);
        }

        /// <summary>
        /// Previews an appraisal without having to lock the appraisal
        /// </summary>
        private void PreviewAppraisal(IEditableAppraisal appraisal, TreeNode node, bool applyDefaults)
        {
            // Preview windows take no lock. If the user chooses to begin editing from the preview,
            // all tabs for this ID are closed first. Without that, the public Edit would find an
            // existing tab, select it and return without opening an editor.
            ProValWindowPreview previewWindow;
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                Container.Status = "Previewing " + appraisal.Name;

                previewWindow = new ProValWindowPreview();
                previewWindow.Preview(appraisal);
                OpenAppraisals.Add(previewWindow); // Dispose(id, close) closes it with its tab

                Container.ShowControl(appraisal.Name, null, false, appraisal.aID, previewWindow, this, false, node?.ContextMenu);
                previewWindow.BeginEditing += delegate
                {
                    Container.CloseControl(previewWindow);
                    // Loops because ExistControl checks by ID and more than one tab may carry that
                    // ID.
                    while (Container.ExistControl(appraisal.aID))
                    {
                        IPluginTab pluginTab = Container.FindControl(appraisal.aID);
                        Container.CloseControl(pluginTab);
                    }
                    // Goes back through the public Edit as a non-preview, so lock and snapshot
                    // checks apply before editing.
                    Edit(appraisal, node, applyDefaults, false, false, false);
                };
            }
            catch (Exception e)
            {
                // Errors are shown as an ErrorPanel in the status area instead of propagating to
                // the menu or click handler.
                Container.Status = new ErrorPanel("Unable to preview appraisal", e);
                DebugOnly.Break(new AppraisalException(appraisal, e, "Unable to preview appraisal"));
                return;
            }
            finally
            {
                Container.Status = "Done";
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// In read-only mode a non-consolidation appraisal is cloned and the copy is opened, so the
        /// original is neither changed nor locked. A writable open marks the appraisal active and
        /// locks its node. The window is then loaded, set up according to whether the result is a
        /// business appraisal or a consolidation, and shown in a tab with a close window.
        /// </summary>
        private void EditAppraisal(IEditableAppraisal appraisal, TreeNode node,
            bool applyDefaults, bool isNew, bool isReadOnly, bool isFromTemplate, bool continueWhereLastLeftOff, Guid? wasLockedBy)
        {
            IEditableAppraisal appToEdit = appraisal;
            if (isReadOnly)
            {
                if (!appraisal.IsConsolidation)
                {
                    // For example, an appraisal named "Site" opens read-only as an inactive copy
                    // named "Site (Read Only)".
                    string name = String.Format("{0} (Read Only)", appraisal.Name);
                    appToEdit = appraisal.Clone(name);
                    appToEdit.aIsActive = false;
                    Connection.SubmitChanges(Connection.Context, true); // the copy is written once, here: Load reads it from the database (snapshot, audit)
                }
                appToEdit.OpenInReadOnlyMode = true;
            }
            else
            {
                appToEdit.aIsActive = true;
                if (null != node)
                    node.Lock();
            }

            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                Container.Status = "Opening " + appToEdit.Name;

                ProValPlugin.ProValWindowBase appraisalControl;
                ContextMenu contextMenu = null;
                if (null != node)
                    contextMenu = node.ContextMenu;

                // OneWay binding keeps the tab title following the appraisal's Name after a
                // rename.
                Binding nameBinding = new Binding
                {
                    Path = new PropertyPath("Name"),
                    Source = appToEdit,
                    Mode = BindingMode.OneWay
                };

                appraisalControl = new ProValWindow { WasLockedBy = wasLockedBy };
                if (node != null)
                    TreeView = GetTreeView(node.Parent as FrameworkElement);

                // Registered before Load so that Dispose can find the window by ID.
                OpenAppraisals.Add(appraisalControl);
                // Only a writable window keeps a link to its tree node; in read-only mode the link
                // is set to null again after Load.
                if (!isReadOnly)
                    appraisalControl.TreeNode = node as ProValTreeNode;

                ProValPlugin.Section.NumSectionsLoaded = 0; // exceptions can happen before Section's ctor is called
                ProValPlugin.Section.NumSections = 0;
                
                // The Open audit entry is written before loading, so it is recorded even if Load
                // then fails.
                UpdateAppraisalAudit(AppraisalAuditActionCode.Open, appToEdit.aID, true, Guid.Empty);  

                // The result must be a cBusinessAppraisal or a cConsolidation; anything else,
                // including null, ends up in the throw below and is reported through the catch.
                IProVal app = appraisalControl.Load(appToEdit, false, node, continueWhereLastLeftOff) as IProVal;
                if (isReadOnly)
                    appraisalControl.TreeNode = null;

                if (app is cBusinessAppraisal)
                {
                    cBusinessAppraisal appraisal2 = app as cBusinessAppraisal;
                    appraisal2.IsReadOnly.SetValue(isReadOnly);
                    // Defaults are applied only when asked for and when the appraisal has an
                    // aDefaultID.
                    if ((null != appraisal2) && applyDefaults)
                    {
                        var id = ((IHaveAppraisal)app).Appraisal.aDefaultID;
                        if (id.HasValue)
                        {
                            Container.AddStatus(International.LocalisedWithComment("Applying defaults ", "Status bar"));

                            appraisal2.SetDefaults();
                        }
                    }

                    // A new appraisal gets the organisation, the current user, today's date, and a
                    // cashflow start on the first day of the current month. For example, opening
                    // on the 17th gives the 1st of that month. That start is copied to the
                    // development cashflow and its milestones before UpdateDates recomputes them.
                    if (isNew)
                    {
                        appraisal2.Organisation.SetValue(Connection.OrganisationName);
                        appraisal2.Header.AppraisalBy.SetValue(Connection.CurrentUser.uName);
                        appraisal2.Header.AppraisalDate.SetValue(DateTime.Today);
                        appraisal2.CashflowStartDate.SetValue(new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1));
                        appraisal2.DevCashflow.StartDate.SetValue(appraisal2.CashflowStartDate.GetValue());
                        appraisal2.DevCashflow.Milestones.StartDate.SetValue(appraisal2.CashflowStartDate.GetValue());
                        appraisal2.SychronizeDevInterestRates.SetValue(true);
                        appraisal2.SmoothTennantPayments.SetValue(true);
                        appraisal2.DevCashflow.UpdateDates();
                        var firstHandover = appraisal2.DevCashflow.Milestones.DateFirstHandover.GetValue();
                        // The first-handover milestone from UpdateDates, when it has one, becomes
                        // both the first and the scheme handover date.
                        if (firstHandover != null)
                        {
                            appraisal2.FirstHandoverDate.SetValue((DateTime)firstHandover);
                            appraisal2.SchemeHandoverDate.SetValue(appraisal2.FirstHandoverDate.GetValue());
                        }
                    }
                    else
                    {
                        //the dates need to be synched
                        var synchWith = appraisal2.DevCashflow.StartDate.GetValue();
                        // Takes the first start date that is present and not before the 2001
                        // cutoff: development cashflow first, then milestones, then
                        // CashflowStartDate. For example, if the development start is empty and
                        // the milestone start is before the cutoff, CashflowStartDate is used even
                        // if it is also empty or early, and it is written back to all three.
                        if (synchWith == null || synchWith < new DateTime(2001, 1, 1))
                            synchWith = appraisal2.DevCashflow.Milestones.StartDate.GetValue();
                        if (synchWith == null || synchWith < new DateTime(2001, 1, 1))
                            synchWith = appraisal2.CashflowStartDate.GetValue();
                        appraisal2.CashflowStartDate.SetValue(synchWith);
                        appraisal2.DevCashflow.StartDate.SetValue(synchWith);
                        appraisal2.DevCashflow.Milestones.StartDate.SetValue(synchWith);
                    }

                    if (appraisal2 != null)
                        appraisal2.AddTab += new cAddTabEventHandler(ba_AddTab);
                    // Templates do not store loan adjustment or capital contribution, so a note is
                    // added to the comments. An existing comment is trimmed and ends with a line
                    // break first; a null comment just becomes the note, since C# concatenation
                    // treats null as empty.
                    if (isFromTemplate && appraisal2.HasAdjustments)
                    {
                        string comment = appraisal2.AppraisalComments.GetValue();
                        if (!String.IsNullOrEmpty(comment)) comment = comment.Trim() + "\r\n";
                        comment += International.LocalisedWithComment("Loan Adjustment and Capital Contribution are not stored in the template.", "");
                        appraisal2.AppraisalComments.SetValue(comment);
                    }
                }
                else if (app is cConsolidation)
                {
                    // Consolidation tabs get the same AddTab hook as business appraisals.
                    if (app as cConsolidation != null)
                        (app as cConsolidation).AddTab += new cAddTabEventHandler(ba_AddTab);
                }
                else
                {
                    throw new Exception("Unable to open appraisal, please try again");
                }

                ProValPlugin.wCloseAppraisal wClose = new ProValPlugin.wCloseAppraisal
                {
                    IsServerAvailable = Connection.IsServerAvailable,
                    IsSavable = (app is cConsolidation) || ((app is cBusinessAppraisal) && !((cBusinessAppraisal)app).IsReadOnly),
                    KeepLocked = wasLockedBy != null,
                };

                wClose.SetBinding(ProValPlugin.wCloseAppraisal.AppraisalNameProperty,
                    (BindingBase)ProValPlugin.BindingHelper.CreateBinding("SchemeName", app));
                Container.ShowControl(nameBinding, wClose, isReadOnly, app.ID, appraisalControl as Control, this, false, contextMenu);
                // The file path is the sanitized folder path joined with the sanitized appraisal
                // name, or just the name when there is no folder path.
                string folder = Connection.GetFolderPathBy(app.ID);
                folder = Converter.SanitizePath(folder);
                if (folder != null)
                    folder = Path.Combine(folder, Converter.SanitizePath(appToEdit.Name));
                else
                    folder = Converter.SanitizePath(appToEdit.Name);
                app.FilePath = folder;
                app.DatabaseName = Connection.DatabaseName;

                Container.Status = string.Format(International.LocalisedWithComment(
                    "Opened {0}", "{0} is replaced by the appraisal name"), appToEdit.Name);
            }
            catch (Exception e)
            {
                // Failures, including an unrecognised Load result, are reported as an ErrorPanel,
                // and execution still passes through the finally block.
                Container.Status = new ErrorPanel("Unable to edit appraisal", e);
                DebugOnly.Break(new AppraisalException(appToEdit, e, "Unable to edit appraisal"));
                return;
            }
            finally
            {
                // Runs whether opening succeeded or failed: the UpdateMRU command is executed,
                // then the node's parent is refreshed, or the whole tree is rebuilt when there is
                // no node, and the cursor is reset.
                LandscapeDBDataContext.Default.TryExecuteCommand("UpdateMRU");
                if (node != null) node.NotifyActionInTree(new ActionInTreeEventArgs(node, TreeActionType.ParentRefreshed));
                else NotifyRebuildTree();
                Mouse.OverrideCursor = null;
            }
        }
        #endregion
    }
}
