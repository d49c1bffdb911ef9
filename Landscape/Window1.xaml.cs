/*
 * Hosts documents as tabs in the documents control. Each tab's Tag holds a Guid, and ShowControl
 * records the plug-in that opened it in _tabPlugins. Every way of closing a tab goes through
 * CloseTab, which saves first when asked, lets the owning plug-in refuse, and only then drops the
 * tab from both the dictionary and the tab items. Property pages get one stable Guid per key, so
 * showing a page again selects its open tab. The appraisal tree is searched recursively by ID, and
 * the Zoom dependency property scales every document at once.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Landscape.Data;
using Landscape.Plugin;
using MibeTo;
using TreeNode = Landscape.Plugin.TreeNode;

namespace Landscape
{
    /// <summary>
    /// The main window (Window1.xaml): the log-on screen first, then the appraisal tree, the property pages and the
    /// document tabs. It is the plug-ins' host (IHost2). Window1.Start.cs joins the log-on, the plug-ins and the tree.
    /// </summary>
    public partial class AppWindow : Window, IHost2
    {
        /// <summary>
        /// Every status that isn't a UIElement, in the order added. The status item's tooltip (set
        /// in the constructor) lists them.
        /// </summary>
        private readonly ObservableCollection<object> _statusHistory = new ObservableCollection<object>();
        /// <summary>
        /// The plug-in that opened each tab, or null for property pages. CloseTab and
        /// GetCurrentDocument read it, and CloseTab removes a tab's entry when it removes the tab.
        /// </summary>
        private readonly Dictionary<DRABETROTabItem, IPlugin> _tabPlugins = new Dictionary<DRABETROTabItem, IPlugin>();
        /// <summary>
        /// One Guid per property-page key, created the first time the page is shown and kept for
        /// the window's life. Showing the same key again finds the open tab by that ID.
        /// </summary>
        private readonly Dictionary<string, Guid> _pageIDs = new Dictionary<string, Guid>();

        /// <summary>
        /// The plug-ins that PluginList found, with this window as their host (loaded at the first log-on).
        /// </summary>
        public static PluginList Plugins { get; private set; }

        public AppWindow()
        {
            InitializeComponent();
            // The tooltip's ItemsControl is bound to the ObservableCollection, so messages added
            // later appear in it without rebuilding the tooltip.
            statusItem.ToolTip = new ItemsControl { ItemsSource = _statusHistory };
            propertyTree.MouseDoubleClick += PropertyTree_MouseDoubleClick;
            JoinStart();
        }

        /// <summary>
        /// Joins the log-on screen, the tree, the plug-in's menus and the window's settings (Window1.Start.cs).
        /// </summary>
        partial void JoinStart();

        /// <summary>
        /// Rebuilds the appraisal tree from the database (Window1.Start.cs).
        /// </summary>
        partial void BuildTree();

        /// <summary>
        /// Asks the plug-in that opened a document whether its tab may close (Window1.Start.cs).
        /// </summary>
        partial void PluginAllowsClose(IPlugin plugin, Guid id, ICloseButton closeButton, ref bool allowed);

        /// <summary>
        /// Saves the appraisal that a document shows (Window1.Start.cs).
        /// </summary>
        partial void SaveDocument(object document);

        /// <summary>
        /// The default is 1.0. Each change calls OnZoomChanged, which gives the documents control a
        /// new uniform LayoutTransform; a layout transform also makes the tabs' layout fit the
        /// scaled size.
        /// </summary>
        public static readonly DependencyProperty ZoomProperty = DependencyProperty.Register("Zoom", typeof(double), typeof(AppWindow), new UIPropertyMetadata(1.0, OnZoomChanged));

        private static void OnZoomChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((AppWindow)d).documents.LayoutTransform = new System.Windows.Media.ScaleTransform((double)e.NewValue, (double)e.NewValue);
        }

        /// <summary>
        /// The scale of the documents (the report browser reads it to keep its pages at their size).
        /// </summary>
        public double Zoom
        {
            get { return (double)GetValue(ZoomProperty); }
            set { SetValue(ZoomProperty, value); }
        }

        #region IHost2
        public object Status
        {
            get { return statusItem.Content; }
            set { statusItem.Content = value; }
        }

        public void AddStatus(object newStatus)
        {
            if (!(newStatus is UIElement)) // an element (an ErrorPanel) can stand in the status bar only, not in its history too
                _statusHistory.Add(newStatus);
            Status = newStatus;
        }

        public bool IsEditMode
        {
            // False before log-on (no current user). A logged-on user also needs a full licence
            // and must not be read-only.
            get { return Connection.CurrentUser != null && Connection.CurrentUser.HasFullLicense && !Connection.CurrentUser.IsReadOnlyUser; }
        }

        public void ShowControl(object header, object closeControl, bool closeable, Guid id, Control control, IPlugin plugin, bool pinned = false, ContextMenu contextMenu = null)
        {
            // The Guid in Tag is how FindControl, GetOpenedTabs, Save and CloseTab identify the
            // tab later.
            var tab = new DRABETROTabItem { Content = control, Tag = id, ContextMenu = contextMenu };
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            // A UIElement header is used as it is; any other header gets a TextBlock, and a null
            // header shows as empty text through the "{0}" format. For a binding, the formatted
            // text is replaced at once by the binding itself.
            var title = header as UIElement ?? new TextBlock { Text = string.Format("{0}", header), VerticalAlignment = VerticalAlignment.Center };
            if (header is System.Windows.Data.BindingBase) // the appraisal's name, bound
                ((TextBlock)title).SetBinding(TextBlock.TextProperty, (System.Windows.Data.BindingBase)header);
            panel.Children.Add(title);
            // A supplied close control wins; otherwise a default button is made only when
            // closeable is true. With neither, the tab has no close button and closes only through
            // the menu or CloseControl.
            var closeButton = closeControl as ICloseButton ?? (closeable ? new ucCloseButton() : null);
            if (closeButton != null)
            {
                if (closeButton is UIElement)
                    panel.Children.Add((UIElement)closeButton);
                // Clicking always closes with save = true and passes the button on, so the owning
                // plug-in sees which button asked. CloseTab's result is ignored here.
                closeButton.Close += (s, e) => CloseTab(tab, true, closeButton); // raised when it is clicked (an appraisal's asks first)
            }
            tab.Header = panel;
            // The plug-in may be null (property pages), and then CloseTab closes the tab without
            // asking anyone.
            _tabPlugins[tab] = plugin;
            // Each pinned tab goes to index 0, so the most recently pinned tab ends up first.
            if (pinned)
                documents.Items.Insert(0, tab);
            else
                documents.Items.Add(tab);
            documents.SelectedItem = tab;
        }

        private IEnumerable<DRABETROTabItem> Tabs
        {
            get { return documents.Items.OfType<DRABETROTabItem>(); }
        }

        public bool ExistControl(Guid id)
        {
            return FindControl(id) != null;
        }

        public void SelectControl(Guid id)
        {
            var tab = FindControl(id) as DRABETROTabItem;
            if (tab != null)
                documents.SelectedItem = tab;
        }

        public IPluginTab FindControl(Guid id)
        {
            // Guid.Equals(object) is false for a Tag that isn't a boxed Guid, so such tabs never
            // match. With duplicate IDs, the first tab in tab order wins.
            return Tabs.FirstOrDefault(t => id.Equals(t.Tag));
        }

        public void CloseControl(object control)
        {
            // Matches either the tab itself or its content, so a page can pass itself to close its
            // own tab. Tabs closed this way are not saved.
            var tab = Tabs.FirstOrDefault(t => t == control || t.Content == control);
            if (tab != null)
                CloseTab(tab, false, null);
        }

        public void CloseCurrentDocument(bool save)
        {
            CloseCurrentTab(save);
        }

        /// <summary>
        /// Closes the selected tab; with save, its page is told first (IClose) so that it saves.
        /// </summary>
        public void CloseCurrentTab(bool save)
        {
            var tab = documents.SelectedItem as DRABETROTabItem;
            if (tab != null)
                CloseTab(tab, save, null);
        }

        private bool CloseTab(DRABETROTabItem tab, bool save, ICloseButton closeButton)
        {
            // Saving runs before the plug-in is asked. Even when the plug-in then refuses, the
            // page's Close has run and the context's changes are submitted.
            if (save && tab.Content is IClose)
            {
                ((IClose)tab.Content).Close();
                Connection.SubmitChanges(Connection.Context); // the edits bound to the shared context (PPMain); log-off and exit close their tabs here too
            }
            IPlugin plugin;
            _tabPlugins.TryGetValue(tab, out plugin);
            bool allowed = true;
            // Only tabs with a Guid tag and a known owner are asked; any other tab closes without
            // that check.
            if (plugin != null && tab.Tag is Guid)
                PluginAllowsClose(plugin, (Guid)tab.Tag, closeButton, ref allowed);
            if (!allowed)
                return false;
            _tabPlugins.Remove(tab);
            documents.Items.Remove(tab);
            return true;
        }

        public object GetCurrentDocument(IPlugin plugin)
        {
            var tab = documents.SelectedItem as DRABETROTabItem;
            IPlugin owner;
            // Returns the tab item, not its content, and only when the selected tab belongs to the
            // asking plug-in; otherwise null.
            return tab != null && _tabPlugins.TryGetValue(tab, out owner) && owner == plugin ? tab : null;
        }

        public IEnumerable<Guid> GetOpenedTabs()
        {
            // ToList takes a snapshot, so a caller can close tabs while it walks the IDs.
            return Tabs.Where(t => t.Tag is Guid).Select(t => (Guid)t.Tag).ToList();
        }

        /// <summary>
        /// Saves the open documents of the given IDs: a page when told to close, an appraisal through the plug-in.
        /// </summary>
        public void Save(List<Guid> ids)
        {
            // The snapshot is taken first, so a page's Close can change the tab items without
            // breaking the loop. A page implementing IClose saves itself; other content goes to
            // SaveDocument.
            foreach (var tab in Tabs.Where(t => t.Tag is Guid && ids.Contains((Guid)t.Tag)).ToList())
            {
                if (tab.Content is IClose)
                    ((IClose)tab.Content).Close();
                else
                    SaveDocument(tab.Content);
            }
            // One submit after the loop writes the changes of all the saved documents together.
            Connection.SubmitChanges(Connection.Context);
        }

        public List<TreeNode> SelectedNodes
        {
            get { return tree.SelectedNodes; }
        }

        public TreeNode FindNode(Guid id)
        {
            return FindNode(tree.Items.OfType<TreeNode>(), id);
        }

        /// <summary>
        /// Depth-first, parents before children. Only nodes already present in Items are searched,
        /// and the first node with the ID is returned; null if none.
        /// </summary>
        private static TreeNode FindNode(IEnumerable<TreeNode> nodes, Guid id)
        {
            foreach (var node in nodes)
            {
                if (node.ID == id)
                    return node;
                var found = FindNode(node.Items.OfType<TreeNode>(), id);
                if (found != null)
                    return found;
            }
            return null;
        }

        public void RefreshTree()
        {
            BuildTree();
        }

        /// <summary>
        /// Writes the tree's last edits (renames, removals) and shows them.
        /// </summary>
        public void UpdateLastEditionTree()
        {
            Connection.SubmitChanges(Connection.Context, false);
            // Refresh re-reads the bound items so the tree shows renamed nodes' new text.
            tree.Items.Refresh();
        }

        public void DeleteAllSelectedNodes()
        {
            // A copy is iterated because SelectedNodes is changed inside the loop. A node whose
            // DeleteAll returns false stays both in the tree and in the selection.
            foreach (var node in SelectedNodes.ToList())
            {
                if (!node.DeleteAll())
                    continue;
                // The parent is either another node or the tree itself; both are ItemsControls, so
                // the same removal works at any depth.
                var parent = node.Parent as ItemsControl;
                if (parent != null)
                    parent.Items.Remove(node);
                SelectedNodes.Remove(node);
            }
        }
        #endregion

        #region Property pages
        /// <summary>
        /// Shows a property page as a document, or selects it when it is open already.
        /// </summary>
        private void ShowPage(string key, string header, Func<Control> create)
        {
            Guid id;
            // For example, the first show of a key creates Guid G and opens the tab; a later show
            // finds G open and only selects it. After that tab closes, reopening reuses G.
            if (!_pageIDs.TryGetValue(key, out id))
                _pageIDs[key] = id = Guid.NewGuid();
            if (ExistControl(id))
                SelectControl(id);
            else
                ShowControl(header, null, true, id, create(), null);
        }

        private void PPMain_Click(object sender, RoutedEventArgs e)
        {
            var item = (MenuItem)sender;
            // The menu item's Tag must be exactly a PPTypes name, because Enum.Parse here is
            // case-sensitive and throws otherwise.
            var type = (PPTypes)Enum.Parse(typeof(PPTypes), (string)item.Tag);
            ShowPage(type.ToString(), (string)item.Header, () => new PPMain { PropertyPageType = type });
        }

        private void Page_Click(object sender, RoutedEventArgs e)
        {
            var item = (MenuItem)sender;
            // Tag names a Control type in the Landscape namespace of this assembly that has a
            // parameterless constructor. The type's name is the page key, so each page type opens
            // once.
            var type = GetType().Assembly.GetType("Landscape." + (string)item.Tag);
            ShowPage(type.Name, (string)item.Header, () => (Control)Activator.CreateInstance(type));
        }

        /// <summary>
        /// The property pages tree: the organisations with their sites, and the users.
        /// </summary>
        private void BuildPropertyTree()
        {
            propertyTree.Items.Clear();
            // The root node has no parent and no data. Only top-level organisations (no parent ID)
            // are added under it, sorted by name, and IsNodeLoaded marks its children as already
            // filled.
            var organisations = new OrganisationTreeNode(null, null, propertyTree);
            foreach (var organisation in Connection.Context.Organisations.Filter(o => o.oParentID == null).OrderBy(o => o.oName))
                organisations.Items.Add(new OrganisationTreeNode(organisations, organisation, propertyTree));
            organisations.IsNodeLoaded = true;
            propertyTree.Items.Add(organisations);
            foreach (var user in Connection.Context.Users.OrderBy(u => u.uName))
                propertyTree.Items.Add(new UserTreeNode(null, user, propertyTree));
        }

        private void PropertyTree_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var item = propertyTree.SelectedItem;
            // Organisation and site nodes both open the same single page, keyed like the menu's
            // OrganisationAndSites page.
            if (item is OrganisationTreeNode || item is SiteTreeNode)
                ShowPage(PPTypes.OrganisationAndSites.ToString(), "Organisations and sites", () => new PPMain { PropertyPageType = PPTypes.OrganisationAndSites });
            else if (item is UserTreeNode)
                new wLicenseKey { User = ((UserTreeNode)item).User, Owner = this }.ShowDialog();
        }
        #endregion

        #region Menu
        private void CloseTab_Click(object sender, RoutedEventArgs e)
        {
            CloseCurrentTab(true);
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void RefreshTree_Click(object sender, RoutedEventArgs e)
        {
            RefreshTree();
        }

        private void ZoomIn_Click(object sender, RoutedEventArgs e)
        {
            // Steps of 0.1 within [0.5, 3]; for example, 2.95 + 0.1 = 3.05 is held at 3. Being
            // doubles, repeated steps can leave values such as 0.7999999.
            Zoom = Math.Min(Zoom + 0.1, 3);
        }

        private void ZoomOut_Click(object sender, RoutedEventArgs e)
        {
            Zoom = Math.Max(Zoom - 0.1, 0.5);
        }

        private void Monitor_Click(object sender, RoutedEventArgs e)
        {
            new WMonitor { Owner = this }.Show();
        }

        private void SqlEditor_Click(object sender, RoutedEventArgs e)
        {
            var window = new DrabetroSqlEditorWindow { Owner = this };
            window.Init(Connection.CurrentConnectionString.ConnectionString);
            window.Show();
        }

        private void LogOnUsers_Click(object sender, RoutedEventArgs e)
        {
            var window = new wListLogOnUsers { Owner = this };
            window.ShowDialog();
            // The dialog sets ShutAppDown; the shutdown starts only after the modal dialog has
            // closed.
            if (window.ShutAppDown)
                System.Windows.Application.Current.Shutdown();
        }

        private void LicenceKey_Click(object sender, RoutedEventArgs e)
        {
            new wLicenseKey { User = Connection.CurrentUser, Owner = this }.ShowDialog();
        }

        /// <summary>
        /// Puts the coded UI test of the selected appraisal (UnitTestScripter) on the clipboard.
        /// </summary>
        private void ScriptUITest_Click(object sender, RoutedEventArgs e)
        {
            var path = new List<Guid>();
            // Walks from the last selected node up through ParentNode, inserting at the front so
            // the path runs root-first. For example, an appraisal in a folder under a root gives
            // [root, folder, appraisal]; with no selection the path is empty and nothing is
            // copied.
            for (var node = SelectedNodes.LastOrDefault(); node != null; node = node.ParentNode)
                path.Insert(0, node.ID);
            if (path.Count == 0)
                return;
            Clipboard.SetText(UnitTestScripter.Script(Connection.Context, path));
            AddStatus("The UI test of the selected appraisal is on the clipboard");
        }

        private void VersionCheck_Click(object sender, RoutedEventArgs e)
        {
            string link = null, error = null, errorTooltip = null;
            // Check fills link and error through ref. When it returns false, a null error means up
            // to date. Otherwise the error is shown as a TextBlock with its tooltip, which
            // AddStatus keeps out of the history because it is a UIElement.
            if (VersionChecker.Check(ref link, ref error, ref errorTooltip))
                AddStatus(string.Format("A newer version of ProVal LS is available: {0}", link));
            else
                AddStatus(error == null ? "ProVal LS is up to date" : new TextBlock { Text = error, ToolTip = errorTooltip });
        }

        private void CommandLineHelp_Click(object sender, RoutedEventArgs e)
        {
            new wCommandLineArgumentsHelp { Owner = this }.ShowDialog();
        }
        #endregion
    }
}
