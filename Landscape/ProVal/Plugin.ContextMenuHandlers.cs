/*
 * Handles the project tree's context-menu actions: importing appraisal files into a project,
 * archiving project trees to folders, copying a project structure with its security rows,
 * exporting, marking nodes for cut or copy, uploading to Catalyst, opening a map tab and sending
 * an appraisal to support. Most handlers walk a copy of Container.SelectedNodes, map an appraisal
 * node to its parent project node, look the project up in Connection.Context by ID, act, then
 * submit and refresh or rebuild the tree. A wait cursor is set for the work and cleared in finally
 * blocks, and it is also cleared before each dialog opens. ctxArchive_Click sets three plugin
 * fields that Archive reads throughout its recursion, so they must be set before Archive runs.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Landscape.Data;
using Landscape.Plugin;
using ProValLS.BusinessRules;
using ProValPlugin;
using Interfaces;
using AppraisalType = Landscape.Data.AppraisalType;
using System.Net.Http;
using Newtonsoft.Json;
using MibeTo;
using LandscapeHelper;

namespace Landscape.ProVal
{
    using Properties = ProValPlugin.Properties;
    public partial class Plugin : IPlugin, IMenus
    {
        #region Implemented Interface Methods

        /// <summary>
        /// When project is null, the appraisals go to the project named "Unfiled".
        /// AppraisalTools.Import is tried first and may return several appraisals; if it yields
        /// none, the whole file is read as text and imported as one appraisal. Any exception is
        /// passed to DebugOnlyBase.Break and swallowed, so callers get whatever list was built,
        /// possibly empty, and must check Count.
        /// </summary>
        public List<Appraisal> ImportAppraisalFile(string file, Project project, AppraisalType type)
        {
            // The region is always Region.Default, whatever region the target project has.
            Region region = Region.Default;

            // get the unfiled project if none was specified.
            if (project == null)
                project = Connection.Context.Projects.SingleEntity(p => p.pName == "Unfiled");

            var appraisals = new List<Appraisal>();

            try
            {
                // Import's results are added to a new list, so the method never returns null. If
                // Import returns null, AddRange throws and the catch leaves the list empty.
                appraisals.AddRange(AppraisalTools.Import(file, type, region, project));

                if (appraisals == null || appraisals.Count == 0)
                {
                    var xml = "";

                    using (var reader = new StreamReader(file))
                        xml = reader.ReadToEnd();

                    // The file's base name is the starting point, so "C:\in\House.xml" starts from
                    // "House". It is passed to GetUniqueName together with the target project.
                    var name = GetUniqueName(Path.GetFileNameWithoutExtension(file), project);
                    appraisals = new List<Appraisal>() { AppraisalTools.ImportAppraisal(name, type, project, region, xml) };
                }

                // Changes are persisted only when both import paths complete without throwing.
                Connection.SubmitChanges(Connection.Context, true);
            }
            catch (Exception e)
            {
                DebugOnlyBase.Break(e);
            }
            return appraisals;
        }

        #endregion

        #region Context Menu Event Handlers

        /// <summary>
        /// For each selected node, asks for a file and imports it into that node's project as the
        /// "Dwelling Type" appraisal type, then submits. The tree is rebuilt through a queued
        /// NotifyRebuildTree instead of adding nodes directly. Cancelling any dialog returns from
        /// the whole handler, so later selected nodes are skipped; the finally block still resets
        /// the cursor.
        /// </summary>
        private void ctxImportUnitXML_Click(object sender, RoutedEventArgs e)
        {
            System.Converter.WriteToLog(() => "ctxImportUnitXML clicked");
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                // ToList takes a copy of the selection, so the loop enumerates that copy rather
                // than the live collection.
                foreach (var node in Container.SelectedNodes.ToList())
                {
                    // Get file to import
                    if (node == null)
                        continue;
                    string file = null;

                    try
                    {
                        // The custom dialog is tried first. If anything in this block throws, the
                        // catch falls back to the standard OpenFileDialog using OFD_FILTER.
                        var dlg = new DRABETROOpenFileDialog();
                        dlg.FileType = new List<string>() { "sdsappraisal", "xml" };

                        if (!string.IsNullOrEmpty(Properties.Settings.Default.OpenFileDialogLastPath))
                            dlg.InitialDirectory = Properties.Settings.Default.OpenFileDialogLastPath;

                        dlg.Title = "Open saved appraisal...";

                        // The wait cursor is removed while the dialog is open and put back at the
                        // next override after a file is chosen.
                        Mouse.OverrideCursor = null;

                        //End.
                        _ = dlg.ShowDialog();
                        if (!dlg.OK)
                            return;

                        //Success.
                        file = dlg.FileSelected;
                    }
                    catch (Exception ex)
                    {
                        DebugOnlyBase.Break(ex);
                        System.Converter.WriteToLog(() => ex.ToString());

                        // The fallback dialog starts from the same saved path. It rejects an empty
                        // or missing file itself before joining the shared path below.
                        var dlgOld = new OpenFileDialog()
                        {
                            Filter = OFD_FILTER
                        };

                        if (!string.IsNullOrEmpty(Properties.Settings.Default.OpenFileDialogLastPath))
                            dlgOld.InitialDirectory = Properties.Settings.Default.OpenFileDialogLastPath;

                        if (dlgOld.ShowDialog() != true)
                            return;

                        file = dlgOld.FileName;
                        //If file name is invalid...
                        if (string.IsNullOrEmpty(file) || !File.Exists(file))
                            return;
                    }

                    // A file has been chosen, so the wait cursor is shown again for the import and
                    // the save.
                    Mouse.OverrideCursor = Cursors.Wait;

                    Properties.Settings.Default.OpenFileDialogLastPath = file;
                    Properties.Settings.Default.Save();
                    // This existence check covers the custom-dialog path, which does not test the
                    // file before reaching here.
                    if (!File.Exists(file))
                    {
                        LandscapeHelper.International.MessageBox.Show("The selected file does not exist.");
                        return;
                    }

                    // There is a chance that the selected node is an appraisal which is a child of the project node selected in the TreeView.
                    var projectNode = (node is AppraisalTreeNode ? node.Parent : node) as TreeNode;

                    // The target project is the one whose pID matches the resolved tree node's ID,
                    // and the appraisal type is looked up by its name.
                    var appraisals = ImportAppraisalFile(file, Connection.Context.Projects.SingleEntity(p => p.pID == projectNode.ID), Connection.Context.AppraisalTypes.SingleEntity(at => at.atName == "Dwelling Type"));
                    if (appraisals.Count < 1)
                        DebugOnlyBase.Break();
                    Connection.SubmitChanges(Connection.Context, false);
                    // NotifyRebuildTree is queued as a thread-pool work item, so the rebuild
                    // starts off the UI thread after this handler moves on.
                    ThreadPool.QueueUserWorkItem(NotifyRebuildTree);
                }
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// All three archive flags are reset first, so cancelling the folder dialog leaves them
        /// false. One Yes/No answer then drives all three flags. Each selected node's project is
        /// written under the chosen folder by Archive.
        /// </summary>
        private void ctxArchive_Click(object sender, RoutedEventArgs e)
        {
            System.Converter.WriteToLog(() => "ctxArchive clicked");
            try
            {

                archiveDeleted = false;
                archiveSnapshots = false;
                archiveInactive = false;
                Mouse.OverrideCursor = Cursors.Wait;
                // A Windows Forms folder picker is used from WPF. RootFolder set to MyComputer
                // starts browsing at the computer level.
                System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
                dialog.RootFolder = Environment.SpecialFolder.MyComputer;
                if (dialog.ShowDialog() ==
                    System.Windows.Forms.DialogResult.OK)
                {
                    String path = dialog.SelectedPath;


                    MessageBoxResult result = LandscapeHelper.International.MessageBox.Show("Do you want to archive Inactive and Snapshot Appraisals?", "Archive all", MessageBoxButton.YesNo);
                    // A Yes answer includes deleted, inactive and snapshot appraisals. A No answer
                    // archives only appraisals that are active, not deleted and not snapshots.
                    archiveDeleted = result == MessageBoxResult.Yes;
                    archiveInactive = result == MessageBoxResult.Yes;
                    archiveSnapshots = result == MessageBoxResult.Yes;
                    foreach (var node1 in Container.SelectedNodes.ToList())
                    {
                        // Get file to import
                        if (node1 == null)
                            continue;
                        // There is a chance that the selected node is an appraisal which is a child of the project node selected in the TreeView.
                        var projectNode = (node1 is AppraisalTreeNode ? node1.Parent : node1) as TreeNode;
                        // If no project matches, Archive returns at its null check and nothing is
                        // written for this node.
                        var project = Connection.Context.Projects.SingleEntity(p => p.pID == projectNode.ID);
                        Archive(path, project);
                    }
                }
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// For each selected node, copies its project and child projects with their security rows,
        /// but not their appraisals. It submits and refreshes the tree after each node, so earlier
        /// copies stay saved if a later one fails.
        /// </summary>
        private void ctxCopyStructure_Click(object sender, RoutedEventArgs e)
        {
            System.Converter.WriteToLog(() => "ctxCopyStructure clicked");
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                foreach (var node in Container.SelectedNodes.ToList())
                {
                    // Get file to import
                    if (node == null)
                        continue;
                    // There is a chance that the selected node is an appraisal which is a child of the project node selected in the TreeView.
                    var projectNode = (node is AppraisalTreeNode ? node.Parent : node) as TreeNode;
                    // A null destination makes CopyStructure place the copy under the source
                    // project's direct parent, beside the original.
                    CopyStructure(projectNode, null);
                    Connection.Context.SubmitChanges();
                    RefreshTree();
                }
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Creates a new project from the source, replacing "[USER]" with the current user name and
        /// "[YEAR]" with the current year as digits; for a user named u1, "[USER] Reviews" becomes
        /// "u1 Reviews". It recurses into each child tree node with the new project as destination.
        /// It then copies every Security row whose sWhatID is the source project, keeping sWhoID,
        /// sReadOnly and sHidden.
        /// </summary>
        private void CopyStructure(TreeNode source, Project destination)
        {
            var SourceProject = Connection.Context.Projects.SingleEntity(p => p.pID == source.ID);

            // A node that is not a project yields nothing. This also ends the recursion at child
            // nodes such as appraisal nodes, whose IDs match no project.
            if (SourceProject == null)
                return;

            if (destination == null)
                destination = SourceProject.DirectParent;
            var p1 = Project.Create(SourceProject.pName.Replace("[USER]", Connection.CurrentUser.uName).Replace("[YEAR]", DateTime.Today.Year.ToString()), destination, Connection.CurrentUser, SourceProject.Region, Connection.Context);

            // Child projects are created depth-first, before this project's security rows are
            // copied.
            foreach (TreeNode childnode in source.Items)
            {
                if (Connection.Context.Projects.SingleEntity(p => p.pID == source.ID) != null)
                    CopyStructure(childnode, p1);
            }
            foreach (var security in Connection.Context.Securities.Where(securable => securable.sWhatID == SourceProject.pID))
            {
                // Each copied row takes the new project's pID as its target. The reader and hidden
                // flags are copied onto it from the source row.
                var sec = Security.Create(security.sWhoID, p1.pID, Connection.Context);
                sec.sReadOnly = security.sReadOnly;
                sec.sHidden = security.sHidden;
            }
        }

        /// <summary>
        /// Mirrors a project as a folder tree: each project becomes a folder and each child project
        /// becomes a subfolder, via recursion. Each appraisal that passes the archiveDeleted,
        /// archiveSnapshots and archiveInactive filters is exported as XML. Names are sanitized and
        /// cut to 50 characters, so long names that share their first 50 characters fall to the
        /// numbering step below.
        /// </summary>
        private void Archive(string path, Project project)
        {
            if (project == null)
                return;
            var projectName = System.Converter.SanitizePath(project.pName);
            if (projectName.Length > 50)
                projectName = projectName.Substring(0, 50);
            var newpath = System.IO.Path.Combine(path, projectName);

            // CreateDirectory does nothing if the folder already exists. Archiving twice into the
            // same place therefore merges into the existing folders, and the numbering step below
            // keeps the old files.
            System.IO.Directory.CreateDirectory(newpath);
            foreach (var childProject in project.Projects)
            {
                Archive(newpath, childProject);
            }

            foreach (var appraisal in project.Appraisals)
            {
                // The deleted and snapshot filters skip first. Whatever remains is exported only
                // if it is active or archiveInactive is set.
                if (!archiveDeleted && appraisal.aDeleted)
                    continue;
                if (!archiveSnapshots && appraisal.aSnapshotOfAppraisalID != null)
                    continue;

                if (archiveInactive || appraisal.aIsActive)
                {
                    string extension = ".drabetroAppraisal";
                    // The template extension is chosen first, and consolidation is checked
                    // afterwards, so a consolidation that is also a default gets the consolidation
                    // extension.
                    if (appraisal.aIsDefault)
                        extension = ".drabetroTemplate";
                    if (appraisal.aTypeID == AppraisalType.Consolidation.atID)
                        extension = ".drabetroConsolidation";
                    int counter = 0;
                    var appraisalName = System.Converter.SanitizePath(appraisal.aName);
                    if (appraisalName.Length > 50)
                        appraisalName = appraisalName.Substring(0, 50);
                    var filename = System.IO.Path.Combine(newpath, appraisalName + extension);

                    // Existing files are never overwritten. If "Site.drabetroAppraisal" exists,
                    // the export goes to "Site_1.drabetroAppraisal", then "Site_2" and so on.
                    while (File.Exists(filename))
                    {
                        counter++;
                        filename = System.IO.Path.Combine(newpath, appraisalName + "_" + counter + extension);
                    }
                    AppraisalTools.Export(appraisal, filename, Formats.XML);

                }

            }
        }

        /// <summary>
        /// Works like ctxImportUnitXML_Click but also accepts json and passes no appraisal type. It
        /// adds a tree node for each imported appraisal under the project node and refreshes the
        /// tree synchronously. It saves the chosen file's directory, not the file, as the last
        /// path.
        /// </summary>
        private void ctxImportXML_Click(object sender, RoutedEventArgs e)
        {
            System.Converter.WriteToLog(() => "ctxImportXML clicked");
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                foreach (var node in Container.SelectedNodes.ToList())
                {
                    // Get file to import
                    if (node == null)
                        continue;
                    string file = null;

                    try
                    {
                        var dlg = new DRABETROOpenFileDialog();
                        dlg.FileType = new List<string> { "sdsappraisal", "xml", "json" };

                        // The selected file's directory is used as the starting folder only when
                        // no path has been saved.
                        if (!string.IsNullOrEmpty(Properties.Settings.Default.OpenFileDialogLastPath))
                            dlg.InitialDirectory = Properties.Settings.Default.OpenFileDialogLastPath;
                        else if (!string.IsNullOrWhiteSpace(dlg.FileSelected))
                            dlg.InitialDirectory = Path.GetDirectoryName(dlg.FileSelected);

                        dlg.Title = "Open saved appraisal...";

                        Mouse.OverrideCursor = null;

                        dlg.ShowDialog();

                        if (!dlg.OK)
                            return;

                        file = dlg.FileSelected;
                    }
                    catch (Exception ex)
                    {
                        DebugOnlyBase.Break(ex);
                        System.Converter.WriteToLog(() => ex.ToString());

                        var dlgOld = new OpenFileDialog()
                        {
                            Filter = OFD_FILTER
                        };

                        if (!string.IsNullOrEmpty(Properties.Settings.Default.OpenFileDialogLastPath))
                            dlgOld.InitialDirectory = Properties.Settings.Default.OpenFileDialogLastPath;

                        if (dlgOld.ShowDialog() != true)
                            return;

                        file = dlgOld.FileName;
                        //If file name is invalid...
                        if (string.IsNullOrEmpty(file) || !File.Exists(file))
                            return;
                    }

                    Mouse.OverrideCursor = Cursors.Wait;

                    // Storing the directory lets the next dialog open in the folder the file came
                    // from.
                    Properties.Settings.Default.OpenFileDialogLastPath = Path.GetDirectoryName(file);
                    Properties.Settings.Default.Save();
                    if (!File.Exists(file))
                    {
                        LandscapeHelper.International.MessageBox.Show("The selected file does not exist.");
                        return;
                    }

                    // There is a chance that the selected node is an appraisal which is a child of the project node selected in the TreeView.
                    var projectNode = (node is AppraisalTreeNode ? node.Parent : node) as TreeNode;

                    var appraisals = ImportAppraisalFile(file, Connection.Context.Projects.SingleEntity(p => p.pID == projectNode.ID));
                    if (appraisals.Count < 1)
                        DebugOnlyBase.Break();
                    foreach (var appraisal in appraisals)
                        AddAppraisalNode(projectNode, appraisal, false, false);
                    Connection.SubmitChanges(Connection.Context, false);
                    RefreshTree();
                }
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }
        /// <summary>
        /// Builds one audit row with the machine name, the user name or "Unknown", a new ID and the
        /// local time. Each action maps to one character: Open 'O', Save 'S', Discard 'D', Create
        /// 'C', Copy 'P'; any other value leaves aaActionCode at its default. The row is inserted
        /// and submitted at once. A failure is logged and shown to the user but not rethrown, so
        /// callers carry on.
        /// </summary>
        public static void UpdateAppraisalAudit(AppraisalAuditActionCode actionCode, Guid appraisal, bool success, Guid appraisalSecondaryID)
        {
            try
            {
                var audit = new Landscape.Data.AppraisalAudit();
                audit.aaMachine = Environment.MachineName;
                audit.aaUser = Connection.CurrentUser == null ? "Unknown" : Connection.CurrentUser.uName;
                audit.aaAppraisalID = appraisal;
                audit.aaSuccessful = success;
                // Guid.Empty means there is no secondary ID, and aaSecondaryID is then left unset.
                if (appraisalSecondaryID != Guid.Empty)
                    audit.aaSecondaryID = appraisalSecondaryID;
                audit.aaID = Guid.NewGuid();
                audit.aaTimeStamp = DateTime.Now;
                switch (actionCode)
                {
                    case AppraisalAuditActionCode.Open:
                        audit.aaActionCode = 'O';
                        break;
                    case AppraisalAuditActionCode.Save:
                        audit.aaActionCode = 'S';
                        break;
                    case AppraisalAuditActionCode.Discard:
                        audit.aaActionCode = 'D';
                        break;
                    case AppraisalAuditActionCode.Create:
                        audit.aaActionCode = 'C';
                        break;
                    case AppraisalAuditActionCode.Copy:
                        audit.aaActionCode = 'P';
                        break;
                }
                Connection.Context.InsertOnSubmit(audit);
                Connection.SubmitChanges(Connection.Context, false);
            }
            catch (Exception ex)
            {
                System.Converter.WriteToLog(() => ex.ToString());
                LandscapeHelper.International.MessageBox.Show(string.Format("Could not update audit information\n\n{0}", ex.Message));
                DebugOnlyBase.Break();
            }
        }

        /// <summary>
        /// Queues a new Upgrade row with a fresh ID on the given context but does not submit; the
        /// caller must call SubmitChanges for the row to be stored.
        /// </summary>
        public static Upgrade Create(int sqlFileNumber, bool succeeded, string errorMessage, LandscapeDBDataContext context)
        {
            var upgrade = new Upgrade()
            {
                uID = Guid.NewGuid(),
                uSqlFileNumber = sqlFileNumber,
                uSucceeded = succeeded,
                uErrorMessage = errorMessage
            };
            context.InsertOnSubmit(upgrade);
            return upgrade;
        }

        private void ctxExportXML_Click(object sender, RoutedEventArgs e)
        {
            Export(null);
        }

        /// <summary>
        /// The argument and SelectedAppraisal have different types, so app is cast to object for
        /// the null-coalescing operator. A null app therefore exports the first selected appraisal.
        /// </summary>
        public void Export(ProValLS.BusinessRules.cBusinessAppraisal app)
        {
            // Export selected Appraisal
            ExportToXml((object)app ?? SelectedAppraisal);
        }

        /// <summary>
        /// Returns the Appraisal tag of the first selected node that has one, or null when no
        /// selected node holds an appraisal.
        /// </summary>
        public Appraisal SelectedAppraisal
        {
            get
            {
                foreach (TreeNode node in Container.SelectedNodes)
                {
                    if (node != null && node.Tag is Appraisal)
                        return node.Tag as Appraisal;
                }

                return null;
            }
        }

        /// <summary>
        /// This handler only writes a log entry.
        /// </summary>
        private void ctxExportCatalyst_Click(object sender, RoutedEventArgs e)
        {
            System.Converter.WriteToLog(() => "ctxExportCatalyst clicked");
        }

        /// <summary>
        /// Only the first selected node is handled, because of the break. It is recorded on its
        /// parent tree as the pending Cut target and flagged IsCut; the paste itself happens
        /// elsewhere, on right mouse button release.
        /// </summary>
        private void ctxCut_Click(object sender, RoutedEventArgs e)
        {
            System.Converter.WriteToLog(() => "ctxCut clicked");
            foreach (var node in Container.SelectedNodes)
            {
                // Cut.
                var parent = ((DRABETROTreeViewItem)node)
                    .ParentTree;

                if (parent == null)
                    return;

                parent.PerformActionToNode = node;
                parent.PerformActionToNodeType = ActionPerfomedType.Cut;
                node.IsCut = true;
                break;
            }
        }

        /// <summary>
        /// Like ctxCut_Click, but it records a Copy action and clears IsCut so that a node cut
        /// earlier is no longer marked. The foreach casts each selected node to ProValTreeNode.
        /// </summary>
        private void ctxCopy_Click(object sender, RoutedEventArgs e)
        {
            System.Converter.WriteToLog(() => "ctxCopy clicked");
            foreach (ProValTreeNode node in Container.SelectedNodes)
            {
                var parent = ((DRABETROTreeViewItem)node).ParentTree;
                if (parent == null)
                    return;

                parent.PerformActionToNode = node;
                parent.PerformActionToNodeType = ActionPerfomedType.Copy;
                node.IsCut = false;
                break;
            }
        }

        /// <summary>
        /// Every selected node is cast to AppraisalTreeNode and asked to find its appraisal.
        /// </summary>
        private void ctxFindAppraisal_Click(object sender, RoutedEventArgs e)
        {
            System.Converter.WriteToLog(() => "ctxFindAppraisal_Click clicked");
            //For each node that's selected...
            foreach (var node in Container.SelectedNodes.ToList())
                ((AppraisalTreeNode)node).FindAppraisal();
        }

        /// <summary>
        /// Selected nodes whose tag is not an IEditableAppraisal contribute null entries to the
        /// upload list. The summary reports the appraisal count and the submission count
        /// separately, since they can differ, and lists the names of submissions that failed
        /// validation. Only WrongCredentialsException is handled here.
        /// </summary>
        private void ctxCatalystImport_Click(object sender, RoutedEventArgs e)
        {
            System.Converter.WriteToLog(() => "ctxCatalystImport_Click clicked");
            var appraisalsForAssets = Container.SelectedNodes.Select(i => i.Tag as IEditableAppraisal).ToList();
            try
            {
                var uploaded = CatalystImporter.UploadAppraisals(appraisalsForAssets);
                StringBuilder sb = new StringBuilder();
                if (uploaded.Any(s => !s.Validated))//Invalid
                {
                    sb.AppendLine($"Uploaded {appraisalsForAssets.Count} appraisals. They created {uploaded.Count} submissions.");
                    sb.AppendLine($"Please note there are issues with {uploaded.Count(i => !i.Validated)} of them:");
                    //If any of the uploaded appraisals are not valid...
                    foreach (var item in uploaded.Where(s => !s.Validated))
                        sb.AppendLine(item.Name);
                }
                else
                {
                    sb.AppendLine($"Uploaded {appraisalsForAssets.Count} appraisals with no issues. They created {uploaded.Count} submissions.");
                }

                System.Windows.MessageBox.Show(sb.ToString(), "ProVal LS", MessageBoxButton.OK);
            }
            catch (WrongCredentialsException)
            {
                System.Windows.MessageBox.Show("Wrong Catalyst credentials", "ProVal LS", MessageBoxButton.OK);
            }
        }

        private void ctxPaste_Click(object sender, RoutedEventArgs e)
        {
            System.Converter.WriteToLog(() => "ctxPaste clicked");
            // Not used. Paste is immediately performed on right mouse button release.
        }

        /// <summary>
        /// The loop stops at the first selected node whose parent is not a consolidation. Nodes
        /// before it have already been removed, and the last-edition tree is updated after each
        /// removal.
        /// </summary>
        private void ctxRemoveFromCnsolidation_Click(object sender, RoutedEventArgs e)
        {
            System.Converter.WriteToLog(() => "ctxRemoveFromCnsolidation clicked");
            foreach (AppraisalTreeNode node in Container.SelectedNodes)
            {
                var parent = node.Parent as ConsolidatedAppraisalTreeNode;
                if (parent == null)
                    return;

                parent.RemoveConsolidatedAppraisal(node);
                Container.UpdateLastEditionTree();
            }
        }

        /// <summary>
        /// Collects the IDs of selected appraisals and projects and ignores other nodes. The title
        /// names the first item, so a single project "North" gives "North - Map", and it switches
        /// to "Selected Appraisals - Map" once a second item is added. If no item qualifies, the
        /// title stays null.
        /// </summary>
        private void ctxShowInMap_Click(object sender, RoutedEventArgs e)
        {
            System.Converter.WriteToLog(() => "ctxShowInMap clicked");
            string title = null;
            List<Guid> ids = new List<Guid>();
            foreach (var selectedNode in Container.SelectedNodes)
            {
                if (selectedNode.Tag is Data.Appraisal)
                {
                    ids.Add((selectedNode.Tag as Data.Appraisal).aID);
                    if (string.IsNullOrEmpty(title))
                        title = string.Format("{0} - Map", (selectedNode.Tag as Data.Appraisal).aName);
                    else
                        title = "Selected Appraisals - Map";
                }
                else if (selectedNode.Tag is Data.Project)
                {
                    ids.Add((selectedNode.Tag as Data.Project).pID);
                    if (string.IsNullOrEmpty(title))
                        title = string.Format("{0} - Map", (selectedNode.Tag as Data.Project).pName);
                    else
                        title = "Selected Appraisals - Map";
                }
            }
            GoogleMaps.AddMapTab(ids, Container, title);
        }

        /// <summary>
        /// Shows the support dialog prefilled with the saved body text and saves the edited text
        /// unless the dialog was cancelled. It then reads the selected appraisal's stored
        /// aAppraisal text and sends it as an ".html" attachment with a description and the user's
        /// organisations. Any exception is logged and swallowed, and the finally block resets the
        /// cursor.
        /// </summary>
        private void ctxSendToSDSforSupport_Click(object sender, RoutedEventArgs e)
        {
            System.Converter.WriteToLog(() => "ctxSendToSDSforSupport clicked");
            try
            {
                var w = new wSendToDrabetroForSupport();
                if (!string.IsNullOrEmpty(Properties.Settings.Default.SupportEmailBodyText))
                    w.BodyText = Properties.Settings.Default.SupportEmailBodyText;
                w.ShowDialog();

                if (w.IsCancelled)
                    return;

                Properties.Settings.Default.SupportEmailBodyText = w.BodyText;
                Properties.Settings.Default.Save();

                Mouse.OverrideCursor = Cursors.Wait;

                // Creates an empty timestamp-named html file in the machine's isolated storage. It
                // then reads that file's full path through the non-public m_FullPath field by
                // reflection.
                using (var isolatedStorage = System.IO.IsolatedStorage.IsolatedStorageFile.GetMachineStoreForAssembly())
                {
                    var file = new IsolatedStorageFileStream(string.Format("{0}.html", DateTime.Now.ToString("yyyyMMddhhmmss")), FileMode.Create, isolatedStorage);
                    var writer = new StreamWriter(file);
                    writer.Close();
                    file.Close();

                    var field = file.GetType().GetField("m_FullPath", BindingFlags.NonPublic | BindingFlags.Instance);
                    var bufferFileName = field.GetValue(file).ToString();
                }

                Appraisal appraisalToUsethis = SelectedAppraisal;

                if (appraisalToUsethis == null)
                    return;

                string exportdata = null;

                // ExecuteQuery turns {0} into a query parameter holding aID. Only the first row is
                // read.
                foreach (string x in Landscape.Data.LandscapeDBDataContext.Default.ExecuteQuery<string>("select aAppraisal from appraisals where aid={0}", appraisalToUsethis.aID))
                {
                    exportdata = x;
                    break;
                }
                if (string.IsNullOrEmpty(exportdata))
                    return;

                // The shared builder is cleared, so no text from an earlier use leaks into this
                // message.
                StringBuilder description = threadSafeStringBuilder;
                description.Clear();

                description.Append(w.BodyText);
                description.AppendLine();
                description.AppendLine();
                description.AppendLine();
                description.AppendLine("------------------------------------------------");

                //Version!!!
                var assemblyInfo = Assembly.GetExecutingAssembly().FullName.Split(',')[1];
                // An assembly name such as "Name, Version=x.y.z.w, Culture=..." gives "
                // Version=x.y.z.w" after the split, and the text after '=' is "x.y.z.w".
                assemblyInfo = assemblyInfo.Substring(assemblyInfo.IndexOf('=') + 1);
                description.AppendLine(string.Format("Version: {0}", assemblyInfo));

                var siteNames = new List<string>();
                // Organisation names are deduplicated, so two sites of the same organisation list
                // it once in the comma-separated string.
                foreach (var userSite in Connection.CurrentUser.UserSites)
                    if (!siteNames.Contains(userSite.Site.Organisation.oName))
                        siteNames.Add(userSite.Site.Organisation.oName);

                var organisations = string.Join(", ", siteNames.ToArray());
                description.AppendLine(string.Format("Organisation: {0}", organisations));
                description.AppendLine(string.Format("Timestamp: {0}", DateTime.Now));
                description.AppendLine(string.Format("Type of file attached: {0}", "Appraisal"));//Type: Appraisal
                description.AppendLine("------------------------------------------------");

                MemoryStream ms = new MemoryStream();

                StreamWriter streamWriter = new StreamWriter(ms);

                streamWriter.Write(exportdata);

                streamWriter.Flush();

                // The stream is rewound after writing so the sender reads the attachment from its
                // start.
                ms.Position = 0;

                if (this.SelectedAppraisal != null)
                {
                    string supportEmail = Connection.GetGlobal("SupportEmail");
                    var strMessage = LandscapeHelper.Helper.SendProValLSSupportEmail(supportEmail, ms, string.Format("{0}.html", this.SelectedAppraisal.aName), description.ToString(), organisations, Connection.CurrentUser.uName);
                    System.Converter.WriteToLog(() => strMessage);
                    var strTitle = "The appraisal has been sent to Contoso.";

                    System.Converter.WriteToLog(() => strTitle);
                    LandscapeHelper.International.MessageBox.Show(strMessage, strTitle);
                }

            }
            catch (Exception ex)
            {
                System.Converter.WriteToLog(() => ex.ToString());
                DebugOnlyBase.Break();
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        private static void ShowMessage(string p)
        {
            LandscapeHelper.International.MessageBox.Show(p);
        }

        /// <summary>
        /// Returns true only when the user answers Yes in the confirm box.
        /// </summary>
        private static bool Query(string p)
        {
            return LandscapeHelper.International.MessageBox.Show(p, "Confirm", MessageBoxButton.YesNo) == MessageBoxResult.Yes;
        }

        private void ctxRefresh_Click(object sender, RoutedEventArgs e)
        {
            System.Converter.WriteToLog(() => "ctxRefresh clicked");
            // Here the rebuild runs directly on the UI thread, unlike the thread-pool call used
            // after a unit import.
            NotifyRebuildTree();
        }
        #endregion
    }
}
