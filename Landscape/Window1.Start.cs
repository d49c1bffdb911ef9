using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Landscape.Business.Data;
using Landscape.Data;
using Landscape.Plugin;
using MibeTo;
using TreeNode = Landscape.Plugin.TreeNode;

namespace Landscape
{
    /// <summary>
    /// The start of the main window: the log-on screen, and once the user has logged on (Login.LoginChanged, after the
    /// licence check) the appraisal tree of the ProVal plug-in, its edit commands and view toggles, the property pages;
    /// the window's place and size are kept in LocalSettings.
    /// </summary>
    public partial class AppWindow
    {
        /// <summary>
        /// A folder of this name inside the Defaults project holds unit types. It is matched
        /// against pName when building and against the node text when creating.
        /// </summary>
        private const string UnitTypesFolderName = "Unit Types";

        private Login _login;
        private User _loggedOnUser;
        private ContextMenu _treeMenu;

        private ProVal.Plugin ProValPlugin
        {
            get { return Plugins?.OfType<ProVal.Plugin>().FirstOrDefault(); }
        }

        partial void JoinStart()
        {
            // These are restored before the window is shown; closing saves them again.
            WindowState = LocalSettings.WindowState;
            Width = LocalSettings.WindowSize.Width;
            Height = LocalSettings.WindowSize.Height;
            Left = LocalSettings.WindowPosition.X;
            Top = LocalSettings.WindowPosition.Y;
            Zoom = LocalSettings.Zoom;
            Closing += AppWindow_Closing;

            _login = new Login();
            _login.LoginChanged += Login_LoginChanged;
            loginHost.Content = _login;
            // Logging on from the command line must wait until the window has loaded.
            if (App.IsLoadingViaCommandLineArguments)
                Loaded += (s, e) => _login.LogOn();

            miLogOff.Click += (s, e) => _login.LogOff();
            // ProValPlugin is null until the first log-on creates the plug-ins, so these commands
            // do nothing before then.
            miUndo.Click += (s, e) => ProValPlugin?.RaiseUndoEvent();
            miRedo.Click += (s, e) => ProValPlugin?.RaiseRedoEvent();
            miCut.Click += (s, e) => ProValPlugin?.Cut();
            miCopy.Click += (s, e) => ProValPlugin?.Copy();
            miPaste.Click += (s, e) => ProValPlugin?.Paste();
            miClear.Click += (s, e) => ProValPlugin?.Clear();
            miCopyLeft.Click += (s, e) => ProValPlugin?.CopyAcross(true, false);
            miCopyRight.Click += (s, e) => ProValPlugin?.CopyAcross(false, true);
            miShowInactive.Click += (s, e) => ProValPlugin?.ShowInactive(miShowInactive.IsChecked);
            miShowDeleted.Click += (s, e) => ProValPlugin?.ShowDeleted(miShowDeleted.IsChecked);
            miOnlyMine.Click += (s, e) =>
            {
                if (ProValPlugin == null) return;
                ProValPlugin.ShowOnlyMyAppraisals = miOnlyMine.IsChecked;
                // The tree's content depends on this filter, so it is rebuilt.
                BuildTree();
            };
            // the jobs of the selected document's appraisal: the plug-in takes its tab
            miSensitivity.Click += (s, e) => ShowAppraisalDocument("Sensitivity", ProValPlugin?.SensitivityAnalysis(documents.SelectedItem));
            miLtcfChart.Click += (s, e) => ProValPlugin?.ShowChart(documents.SelectedItem, 0);
            miDevChart.Click += (s, e) => ProValPlugin?.ShowChart(documents.SelectedItem, 1);
            miCollapseAll.Click += (s, e) => ProValPlugin?.CollapseAll(documents.SelectedItem);
            miSectionMap.Click += (s, e) => ProValPlugin?.ExpandSectionMap(documents.SelectedItem);
            miCombinedReport.Click += (s, e) => ShowAppraisalDocument("Combined", ProValPlugin?.CombineReport(documents.SelectedItem, null, SelectedAppraisalWindow.CurrentAppraisal.Appraisal.IsConsolidation));
            miExportXml.Click += (s, e) => ProValPlugin?.ExportToXml(documents.SelectedItem);
            miExportJson.Click += (s, e) => ProValPlugin?.ExportToJson(documents.SelectedItem);
            appraisalMenu.SubmenuOpened += (s, e) =>
            {
                var window = SelectedAppraisalWindow;
                // The appraisal menu works only when the selected tab holds a ProVal window.
                // Sensitivity also needs the plug-in's consent for the tab's ID.
                foreach (var item in appraisalMenu.Items.OfType<MenuItem>())
                    item.IsEnabled = window != null;
                miSensitivity.IsEnabled = window != null && ProValPlugin.CanShowSensitivity((Guid)((DRABETROTabItem)documents.SelectedItem).Tag);
            };
            PreviewKeyDown += AppWindow_PreviewKeyDown;

            tree.RefreshTree += (s, e) => BuildTree();
            // The permissions menu is added to whatever was right-clicked.
            PreviewMouseRightButtonUp += (s, e) => Landscape.Plugin.Permissions.AddPermissionsContextMenu(e.OriginalSource);
        }

        private void AppWindow_Closing(object sender, CancelEventArgs e)
        {
            foreach (var tab in documents.Items.OfType<DRABETROTabItem>().ToList())
                CloseTab(tab, true, null); // as at log-off: the pages save, the plug-in saves and unlocks its appraisals
            LocalSettings.WindowState = WindowState;
            // Size and place are kept only in the Normal state, so a maximised window comes back
            // to its last normal bounds.
            if (WindowState == WindowState.Normal)
            {
                LocalSettings.WindowSize = new Size(Width, Height);
                LocalSettings.WindowPosition = new Point(Left, Top);
            }
            LocalSettings.Zoom = Zoom;
            LocalSettings.WriteSettings();
        }

        /// <summary>
        /// The log-on screen's answer: the tree and the pages are shown only to a user it let in.
        /// </summary>
        private void Login_LoginChanged(bool loggedIn, User usr, DRABETROCustomerLicence lic)
        {
            if (!loggedIn)
            {
                foreach (var tab in documents.Items.OfType<DRABETROTabItem>().ToList())
                    CloseTab(tab, true, null);
                tree.Items.Clear();
                propertyTree.Items.Clear();
                _treeMenu = null; // built anew with the rights of the next user
                _loggedOnUser = null;
                ShowWorkspace(false);
                return;
            }

            ShowWorkspace(true);
            if (_loggedOnUser != null && _loggedOnUser == usr)
                return; // back from changing the password: the user was let in before

            _loggedOnUser = usr;
            // Created once and kept across log-offs.
            if (Plugins == null)
                Plugins = new PluginList(this);
            // Only admins get the admin menu and the property pages.
            adminMenu.Visibility = propertyPagesTab.Visibility = usr.IsAdmin ? Visibility.Visible : Visibility.Collapsed;
            var plugin = ProValPlugin;
            BuildTree(); // reads the user's saved view choices (the plug-in's tree menu), which the View menu's ticks show
            if (plugin != null)
            {
                miShowInactive.IsChecked = plugin.ShowInactiveAppraisals;
                miShowDeleted.IsChecked = plugin.ShowDeletedAppraisals;
                miOnlyMine.IsChecked = plugin.ShowOnlyMyAppraisals;
            }
            if (usr.IsAdmin)
                BuildPropertyTree();

            // A file given at start is imported after the first log-on; a failure is only reported
            // in the status.
            foreach (var file in new[] { App._DRABETROAppraisalToImport }.Where(f => !string.IsNullOrEmpty(f)))
            {
                if (plugin == null || !plugin.Import(file, true))
                    AddStatus(string.Format("Unable to import {0}", file));
            }
            if (!string.IsNullOrEmpty(App._DRABETROReportToImport)) // a report file adds its report to the reports offered
            {
                var reports = ProVal.Plugin.ImportReports(App._DRABETROReportToImport);
                LandscapeHelper.International.MessageBox.Show(reports.Count > 0 ? string.Format("Imported the report {0}.", string.Join(", ", reports)) : string.Format("Unable to import {0}", App._DRABETROReportToImport));
            }
            // Cleared so a later log-on does not import them again.
            App._DRABETROAppraisalToImport = App._DRABETROReportToImport = null;
        }

        private void ShowWorkspace(bool show)
        {
            loginHost.Visibility = show ? Visibility.Collapsed : Visibility.Visible;
            workspace.Visibility = mainMenu.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// The tree: a node for each root project with the projects under it, the Defaults folder with its unit types,
        /// the appraisals of each project from the plug-in.
        /// </summary>
        partial void BuildTree()
        {
            Unload(tree);
            tree.Items.Clear();
            tree.SelectedNodes.Clear();
            tree.PerformActionToNode = null; // a node cut before (or before the log-off) is no longer pasted
            var plugin = ProValPlugin;
            var projects = new Projects(Connection.Context);
            var defaults = Connection.DefaultsProject;
            // one menu for every folder (its items can stand in one menu only), as the folders hand it on to their new folders;
            // its items are its own, so that the permissions menu can be added to it
            if (plugin != null && _treeMenu == null && plugin.TreeContextMenu != null)
            {
                _treeMenu = new ContextMenu();
                plugin.TreeContextMenu.ForEach(item => _treeMenu.Items.Add(item));
                AddFolderMenuItems(_treeMenu);
            }
            var menu = _treeMenu;
            foreach (var project in projects.RootProjects.OrderBy(p => p.pName))
                tree.Items.Add(AddProject(null, project, projects, plugin, menu, defaults != null && project.pID == defaults.pID, false));
        }

        // the nodes of the tree built before stay subscribed to their projects' additions: unloaded, they leave the tree be
        private static void Unload(ItemsControl nodes)
        {
            foreach (var node in nodes.Items.OfType<TreeNode>())
            {
                node.IsNodeLoaded = false;
                Unload(node);
            }
        }

        private TreeNode AddProject(TreeNode parent, Project project, Projects projects, ProVal.Plugin plugin, ContextMenu menu, bool isDefault, bool isUnit)
        {
            TreeNode node;
            if (isUnit)
                node = new UnitDefaultTreeNode(parent, project, plugin) { ContextMenu = menu }; // as ProjectTreeNode.CreateProject gives it
            else if (isDefault)
                node = new ProjectTreeNodeDefault(parent, project, plugin, tree) { ContextMenu = menu };
            else
                node = new ProjectTreeNode(parent, project, plugin, tree) { ContextMenu = menu };

            // Under Defaults, the children of the "Unit Types" folder and all nodes below a unit
            // are unit nodes. For example, in Defaults > Unit Types > A > B, both A and B are unit
            // nodes.
            bool childrenAreUnits = isUnit || (isDefault && project.pName == UnitTypesFolderName);
            foreach (var child in projects.GetChildProjects(project.pID).OrderBy(p => p.pName))
                node.Items.Add(AddProject(node, child, projects, plugin, menu, isDefault, childrenAreUnits));
            foreach (var link in Connection.Context.ProjectLinks.Filter(l => l.plDestinationID == project.pID).ToList()) // the folders linked here, as LinkItem shows them
            {
                // A linked folder shows as one node; its own children are not added here.
                var linked = isUnit ? (TreeNode)new UnitDefaultTreeNode(node, link.Project, plugin) : isDefault ? new ProjectTreeNodeDefault(node, link.Project, plugin, tree) : new ProjectTreeNode(node, link.Project, plugin, tree);
                linked.ContextMenu = menu;
                linked.Node_IsLink = true;
                node.Items.Add(linked);
            }

            if (plugin != null)
                plugin.Populate(node);
            // The null item gives the node an expander before anything is loaded.
            if (node is ProjectTreeNodeDefault && !node.IsNodeLoaded) // an appraisal added has expanded it: loaded
                node.Items.Add(null); // its tenure templates are loaded when it is expanded
            else if (node is ProjectTreeNode)
                node.IsNodeLoaded = true;
            return node;
        }

        /// <summary>
        /// The folder items of the tree's menu, named as ProjectTreeNode.SetContextMenuVisibility shows and hides them;
        /// each acts on the selected folders. Their permission IDs are registered as the plug-in registers its menus'.
        /// </summary>
        private void AddFolderMenuItems(ContextMenu menu)
        {
            var newFolder = Shared.MenusAndTabsPermissions.NEW_FOLDER;
            AddFolderMenuItem(menu, "ctxFolder", "New Folder", newFolder).Click += (s, e) => ForSelected<ProjectTreeNode>(n => NewProject(n, "New Folder", new Projects(Connection.Context).CreateFolderProject));
            AddFolderMenuItem(menu, "ctxScheme", "New Scheme", newFolder).Click += (s, e) => ForSelected<ProjectTreeNode>(n => NewProject(n, "New Scheme", new Projects(Connection.Context).CreateSchemeProject));
            AddFolderMenuItem(menu, "ctxOrganisation", "New Organisation", newFolder).Click += (s, e) => ForSelected<ProjectTreeNode>(n => NewProject(n, "New Organisation", new Projects(Connection.Context).CreateOrganisationProject));
            AddFolderMenuItem(menu, "ctxRename", "Rename", null).Click += (s, e) => ForSelected<TreeNode>(n => n.IsEditing = true);
            AddFolderMenuItem(menu, "ctxDelete", "Delete", null).Click += (s, e) => DeleteAllSelectedNodes();
            AddFolderMenuItem(menu, "ctxCut", "Cut", null).Click += (s, e) => tree.SelectedNodes.Take(1).ToList().ForEach(n => // one node, as the plug-in's Cut
            {
                tree.PerformActionToNode = n; // pasted on the node where the right mouse button is released next
                tree.PerformActionToNodeType = ActionPerfomedType.Cut;
                n.IsCut = true;
            });
            AddFolderMenuItem(menu, "ctxLock", "Lock/Unlock", null).Click += (s, e) => ForSelected<TreeNode>(n =>
            {
                // Each selected node is toggled on its own: locked ones are unlocked, and the
                // others are locked.
                if (Connection.Context.IsLocked(n.ID)) n.Unlock();
                else n.Lock();
            });
            AddFolderMenuItem(menu, "ctxPromote", "Promote", null).Click += (s, e) => ForSelected<ProjectTreeNode>(n => n.Promote());
            AddFolderMenuItem(menu, "ctxRefresh", "Refresh", null).Click += (s, e) => BuildTree();
            AddFolderMenuItem(menu, "ctxProperties", "Properties", null).Click += (s, e) => ShowPage(nameof(PPProject), "Projects", () => new PPProject());
            // Registered after every item has been added.
            Landscape.Plugin.Permissions.SavePermissionsFor(menu);
        }

        private static MenuItem AddFolderMenuItem(ContextMenu menu, string name, string header, Guid? whatID)
        {
            // Only the "New" items are tied to a permission; the rest are plain items.
            var item = whatID.HasValue ? new SecuredMenuItem(whatID.Value) : new DRABETROMenuItem();
            item.Name = name;
            item.Header = SelleRia.International.LocalisedWithComment(header, "Tree context menu");
            item.SetValue(MibeTo.Permissions.DisplayNameProperty, header);
            menu.Items.Add(item);
            return item;
        }

        private void ForSelected<T>(Action<T> action) where T : TreeNode
        {
            // A copy is taken because the action may change the selection; NewProject selects the
            // new node.
            tree.SelectedNodes.OfType<T>().ToList().ForEach(action);
        }

        /// <summary>
        /// A new project (made by create) under the folder, added to the tree for the user to name it.
        /// </summary>
        private void NewProject(ProjectTreeNode folder, string name, Func<string, Guid, Guid?, Guid?, Project> create)
        {
            // The new project is given the current user, the folder as its parent, and the
            // folder's region.
            var project = create(SelleRia.International.LocalisedWithComment(name, "Name of a new folder"), Connection.CurrentUser.uID, folder.Project.pID, folder.Project.pRegionID);
            var isDefault = folder is ProjectTreeNodeDefault;
            var node = AddProject(folder, project, new Projects(Connection.Context), ProValPlugin, _treeMenu, isDefault, isDefault && folder.Text == UnitTypesFolderName);
            folder.Insert(node);
            folder.IsExpanded = true;
            node.IsSelected = true;
            node.IsEditing = true;
        }

        private ProVal.IProValWindow SelectedAppraisalWindow
        {
            get { return (documents.SelectedItem as DRABETROTabItem)?.Content as ProVal.IProValWindow; }
        }

        /// <summary>
        /// Shows what the plug-in made for the selected appraisal (its sensitivity analysis, a combined report) as a document.
        /// </summary>
        private void ShowAppraisalDocument(string title, FrameworkElement element)
        {
            if (element != null)
                ShowControl(string.Format("{0} - {1}", SelectedAppraisalWindow.CurrentAppraisal.Appraisal.Name, title), null, true, Guid.NewGuid(),
                    element as Control ?? new UserControl { Content = element }, ProValPlugin);
        }

        private void AppWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only Ctrl alone counts; Ctrl+Shift and the like pass through.
            if (Keyboard.Modifiers != ModifierKeys.Control)
                return;
            var plugin = ProValPlugin;
            switch (e.Key)
            {
                case Key.E:
                    var tab = documents.SelectedItem as DRABETROTabItem;
                    if (plugin != null && tab != null && tab.Tag is Guid)
                        plugin.KeyDownCombination(KeyDownCombinations.ExpandAll, (Guid)tab.Tag);
                    break;
                case Key.OemPlus:
                case Key.Add:
                    ZoomIn_Click(sender, e);
                    break;
                case Key.OemMinus:
                case Key.Subtract:
                    ZoomOut_Click(sender, e);
                    break;
                default:
                    // Other keys stay unhandled and go on to the focused control.
                    return;
            }
            e.Handled = true;
        }

        partial void SaveDocument(object document)
        {
            var window = document as ProVal.IProValWindow;
            if (window != null && window.Appraisal != null)
                window.Appraisal.Save();
        }

        partial void PluginAllowsClose(IPlugin plugin, Guid id, ICloseButton closeButton, ref bool allowed)
        {
            var proVal = plugin as ProVal.Plugin;
            // Other plug-ins leave allowed as the caller set it.
            if (proVal != null)
                allowed = proVal.Dispose(id, closeButton);
        }
    }
}
