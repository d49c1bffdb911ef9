/*
 * Connects stored appraisals to the host's project tree and editor tabs. Populate(projectNode)
 * reads a project's appraisals, filters them by the deleted, inactive/snapshot and ownership
 * flags, and passes each one to AddAppraisalNode. AddAppraisalNode builds the node through the
 * private Populate factory, attaches the appraisal context menus and inserts it under the project;
 * linked appraisals take the same path marked as links. The Edit and Create overloads route ids or
 * objects into one shared Edit call with different flags, and tree-node popup answers feed back
 * into that same Edit. Clipboard commands are forwarded to the static CurrentFocusedItem, and
 * tenure rows are read by SQL out of the stored appraisal XML, with each tenure's owning appraisal
 * recorded in cUnitType.TenureAppraisalIDs.
 */
using Interfaces;
using LandscapeHelper;
using ProValLS.BusinessRules;
using DRABETRO.BL.Core;
using Landscape.Data;
using MibeTo;
using SelleRia;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Xml.Serialization;

namespace Landscape.ProVal
{
	public partial class Plugin : Landscape.Plugin.IPlugin, Landscape.Plugin.IMenus
	{
        #region IPlugin Members

        #region Drag and drop
        // We now allow ProVal files to be dragged from windows explorer onto a project node

        private void File_Drop(object sender, System.Windows.DragEventArgs e)
        {
            // GetData yields no string array when the drag carries no file list, so the as-cast
            // plus the null/empty check turns such drops into a no-op before any rebuild is
            // requested.
            string[] files = e.Data.GetData(System.Windows.DataFormats.FileDrop) as string[];
            if (files == null || files.Length == 0)
                return;
            // the tree imports them next (LSTreeView.Import: every dropped file, and the files of a dropped folder); then it is built anew to show them
            NotifyRebuildTree();
        }

        #endregion

        #region ALM Lock/Unlock Logic Sep 2018
        /// <summary>
        /// A declined prompt returns before the unsubscribe below, so this handler stays attached
        /// to the node and nothing is opened.
        /// </summary>
        private void nodeLocked_PopupResponse(object sender, global::Landscape.Plugin.PopupResponseEventArgs e)
        {
            if (!e.Response)
                return;

            Landscape.Plugin.TreeNode node = sender as Landscape.Plugin.TreeNode;
            if (node == null || node.Data == null) return;
            // Detaching before Edit makes an accepted prompt run this handler only once per
            // subscription; the appraisal is then opened with its data forced read-only.
            node.PopupResponse -= nodeLocked_PopupResponse;
            node.Data.IsReadOnly = true;

            this.Edit(node.Data, node);
        }
        #endregion

        /// <summary>
        /// Unlike the locked-node handler, both answers proceed: the handler is detached, the
        /// answer is stored in IsContinue, and Edit runs in either case.
        /// </summary>
        private void node_PopupResponse(object sender, global::Landscape.Plugin.PopupResponseEventArgs e)
        {
            Landscape.Plugin.TreeNode node = sender as Landscape.Plugin.TreeNode;
            if (node == null || node.Data == null) return;
            node.PopupResponse -= node_PopupResponse;
            node.Data.IsContinue = e.Response;

            this.Edit(node.Data, node);
        }

        #region AddTab from within business layer
        private void ba_AddTab(object sender, cAddTabEventArgs e)
        {
            // Forwards a business-layer request to the host, passing Name, Locked and ID through;
            // a control that is not a UserControl reaches ShowControl as null.
            Container.ShowControl(e.Name, null, e.Locked, e.ID, e.Control as System.Windows.Controls.UserControl, this, false, null);
        }
        #endregion

        #region PropertyChanged
        /// <summary>
        /// Only the IsDefaultNodeExpanded property is acted on. The first top-level node whose
        /// header matches "Defaults" is expanded and the search stops there.
        /// </summary>
        private void proVal_PropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.Property.Name == "IsDefaultNodeExpanded")
            {
                // The tree may not exist yet when the property changes, so there is nothing to
                // expand.
                if (TreeView == null)
                    return;

                #region IsDefaultNodeExpanded
                foreach (Landscape.Plugin.TreeNode obj in TreeView.Items)
                {
                    if (Converter.IsEquivalentTo(obj.Header, "Defaults"))
                    {
                        obj.IsExpanded = true;
                        break;
                    }
                }
                #endregion
            }
        }
        #endregion

        /// <summary>
        /// Climbs the logical Parent chain one level per recursive call until it meets a
        /// DRABETROTreeView. It returns null when it reaches an element whose Parent is not a
        /// FrameworkElement, or the top of the chain.
        /// </summary>
        private DRABETROTreeView GetTreeView(FrameworkElement fe)
        {
            if (fe == null)
                return null;

            if (fe is DRABETROTreeView)
                return fe as DRABETROTreeView;

            return GetTreeView(fe.Parent as FrameworkElement);
        }

        #region Check if objects of the same type are the same
        /// <summary>
        /// Debug aid that walks two calculators of the same runtime type in parallel and stops in
        /// the debugger through DebugOnly.Break wherever an answer differs. It returns nothing and
        /// changes neither object. Any exception thrown during the walk is caught below and
        /// reported through ex.Break, which ends the whole comparison.
        /// </summary>
        private void CheckIfEquivalent(ICalculator obj1, ICalculator obj2)
        {
            try
            {
                // A null side or differing runtime types end the check without any report.
                if (obj1 == null || obj2 == null || obj1.GetType() != obj2.GetType())
                    return;

                // Collections are compared item by item at the same index. Unequal counts return
                // at once, skipping the property comparison below. Otherwise the collection's own
                // properties are compared afterwards as well.
                if (obj1 is IThreadSafeCollection)
                {
                    var col1 = obj1 as IThreadSafeCollection;       // Convert to IList so we can access by index
                    var col2 = obj2 as IThreadSafeCollection;       // Convert to IList so we can access by index
                    if (col1.Count != col2.Count)
                        return;

                    for (int i = 0; i < col1.Count; i++)
                        CheckIfEquivalent(col1[i] as ICalculator, col2[i] as ICalculator);
                }

                var type = typeof(AnswerBase);
                var calc = typeof(ICalculator);
                foreach (var prop1 in obj1.GetType().GetProperties())
                {
                    if (prop1.GetCustomAttributes(typeof(XmlIgnoreAttribute), true).Any())
                    {
                        // Ignore.. especially because of PropertyChanged
                    }
                    else if (type.IsAssignableFrom(prop1.PropertyType) == true)
                    {
                        // A null AnswerBase property throws here; the outer catch reports it and
                        // abandons the remaining properties.
                        var val1 = (prop1.GetValue(obj1, null) as AnswerBase).GetAnswer();
                        var val2 = (prop1.GetValue(obj2, null) as AnswerBase).GetAnswer();
                        // Pairs where both answers are null are skipped, and so are pairs where
                        // either side is a Guid.
                        if ((val1 == null && val2 == null) || val1 is Guid || val2 is Guid)
                            continue;
                        else if (val1 is decimal || val2 is decimal)
                        {
                            // If only one side is a decimal, the as-cast turns the other into
                            // null; for example 1.5m against a string compares 1.5 with null.
                            if (HelperFuncs.isEquivalentTo(val1 as decimal?, val2 as decimal?) == false)
                                LandscapeHelper.DebugOnly.Break();
                        }
                        else if (val1 is int || val2 is int)
                        {
                            if (HelperFuncs.isEquivalentTo(val1 as int?, val2 as int?) == false)
                                LandscapeHelper.DebugOnly.Break();
                        }
                        else if (HelperFuncs.isEquivalentTo(val1, val2) == false)
                            LandscapeHelper.DebugOnly.Break();
                    }
                    else if (calc.IsAssignableFrom(prop1.PropertyType) == true)
                    {
                        // Nested calculators recurse; a null on either side simply returns inside
                        // the recursive call.
                        var inner1 = prop1.GetValue(obj1, null) as ICalculator;
                        var inner2 = prop1.GetValue(obj2, null) as ICalculator;
                        CheckIfEquivalent(inner1, inner2);
                    }
                }
            }
            catch (Exception ex)
            {
                ex.Break();
            }
        }
        #endregion        

        /// <summary>
        /// Looks up the appraisal by aID and routes it through Edit(object), so it opens as an
        /// existing appraisal.
        /// </summary>
        public void Edit(Guid id)
        {
            var item = Landscape.Data.Connection.Context.Appraisals.SingleEntity(entity => entity.aID == id);
            this.Edit((object)item);
        }

        public void Create(Guid fromID)
        {
            // An empty id means start from scratch: a new appraisal is opened with defaults
            // applied and marked as new, not from a template, with no tree node.
            if (fromID == Guid.Empty)
            {
                Edit((IEditableAppraisal)CreateNew(), null, true, true, false, false);
                return;
            }

            // Any other id is treated as a template: the matching appraisal is passed to
            // CreateFromTemplate with no tree node.
            var item = Landscape.Data.Connection.Context.Appraisals.First(app => app.aID == fromID);
            this.CreateFromTemplate(item, null);
        }

        /// <summary>
        /// Reports success whatever happens. Objects that are not Landscape.Data.Appraisal reach
        /// Edit as null through the as-cast.
        /// </summary>
        public bool Edit(object o)
        {
            Edit(o as Landscape.Data.Appraisal, null, false, false, false, true);
            return true;
        }

        /// <summary>
        /// An exception from ProjectMenu is reported through DebugOnly.Break, and the getter then
        /// returns null instead of throwing.
        /// </summary>
        public List<System.Windows.Controls.MenuItem> TreeContextMenu
        {
            get
            {
                try
                {
                    return ProjectMenu;
                }
                catch (Exception ex)
                {
                    LandscapeHelper.DebugOnly.Break(new Landscape.Data.LandscapeException("Unable to get tree ctx menu", ex));
                }
                return null;
            }
        }

        public global::Landscape.Plugin.IHost2 Container
        {
            get
            {
                return _Container;
            }
            // The setter also copies the host into ProValWindow.Host; assigning _Container
            // directly would leave the two out of step.
            set
            {
                _Container = value;
                ProValWindow.Host = value;
            }
        }

        /// <summary>
        /// The plugin supplies no fixed root node; its nodes are added under project nodes through
        /// Populate and AddAppraisalNode.
        /// </summary>
        public global::Landscape.Plugin.TreeNode TreeItems => null;

        /// <summary>
        /// Describes a node whose Tag is an Appraisal: the type line is always added, and the
        /// project and owner lines only when those are set. Any other Tag gives an empty list. An
        /// exception, for example from a null node or a null AppraisalType, is reported, and the
        /// lines gathered so far are returned.
        /// </summary>
        public List<string> GetProperties(global::Landscape.Plugin.TreeNode node)
        {
            var list = new List<string>(8);

            try
            {
                if (node.Tag is Landscape.Data.Appraisal)
                {
                    Landscape.Data.Appraisal projectNode = node.Tag as Landscape.Data.Appraisal;
                    // The appraisal type name itself is also passed through localisation, not only
                    // the label.
                    list.Add(string.Format(International.LocalisedWithComment("Type: {0}", "{0} is the appraisal type name"), International.LocalisedWithComment(projectNode.AppraisalType.atName, "What type of appraisal is this?")));
                    if (projectNode.Project != null)
                    {
                        list.Add(string.Format(International.LocalisedWithComment("Project: {0}", "{0} is the project name"), projectNode.Project.pName));
                    }
                    if (projectNode.User != null)
                    {
                        list.Add(string.Format(International.LocalisedWithComment("Owner: {0}", "{0} is the creator of the appraisal name"), projectNode.User.uName));
                    }
                }
            }
            catch (Exception ex)
            {
                LandscapeHelper.DebugOnly.Break(new Landscape.Data.LandscapeException(string.Format("Unable to retrieve Properties for {0} because {1}", node, ex.Message), ex));
            }

            return list;

        }

        public void AddAppraisalNodeProc(Landscape.Plugin.TreeNode projectNode, Landscape.Data.Appraisal appraisal, bool isProjectReadOnly, bool isLink)
        {
            // The status message is posted whatever AddAppraisalNode returns, including null for a
            // hidden appraisal.
            AddAppraisalNode(projectNode, appraisal, isProjectReadOnly, isLink);
            Container.AddStatus(string.Format(International.LocalisedWithComment("Appraisal ({0}) has been added.", "Status bar"), appraisal.aName));
        }

        /// <summary>
        /// Takes a plain object so it can serve as a callback argument. Only Appraisal states are
        /// opened; anything else is ignored.
        /// </summary>
        public void OpenAppraisal(object state)
        {
            try
            {
                if (state is Landscape.Data.Appraisal)
                {
                    Edit(state);
                }
            }
            catch (ThreadAbortException)
            {
                // Dont care (user has likely used Landscape Desktop's to click on a different tab while we are waiting and has probably switched to a different tree node Project and and with the effect that this thread has been killed.
            }
            catch (Exception ex)
            {
                ex.Break();
            }
        }
        public Landscape.Plugin.TreeNode AddAppraisalNode(Landscape.Plugin.TreeNode projectNode, Landscape.Data.Appraisal a, bool isProjectReadOnly, bool isLink)
        {
            // Overload chain: this form defaults allowChildren to true, and the next one defaults
            // expandParent to true.
            return AddAppraisalNode(projectNode, a, isProjectReadOnly, isLink, true);
        }
        public Landscape.Plugin.TreeNode AddAppraisalNode(Landscape.Plugin.TreeNode projectNode, Landscape.Data.Appraisal a, bool isProjectReadOnly, bool isLink, bool allowChildren)
        {
            return AddAppraisalNode(projectNode, a, isProjectReadOnly, isLink, allowChildren, true);
        }

        public Landscape.Plugin.TreeNode AddAppraisalNode(Landscape.Plugin.TreeNode projectNode, Landscape.Data.Appraisal appraisal, bool isProjectReadOnly, bool isLink, bool allowChildren, bool expandParent)
        {
            // A null parent falls back to the default unfiled-appraisals folder node. If the host
            // has no such node, nothing is added.
            if (projectNode == null)
            {
                projectNode = Container.FindNode(Landscape.Data.Connection.DefaultUnfiledAppraisalsFolder.pID);
                if (projectNode == null)
                    return null;
            }

            // If this user has hidden this appraisal then don't allow it to be shown
            if (Landscape.Data.Connection.CurrentUser.IsHidden(appraisal.aID) == true)
                return null;

            // Snapshot nesting in Populate passes false here so that their source node is not
            // expanded.
            if (expandParent == true)
                projectNode.IsExpanded = true;

            Landscape.Plugin.TreeNode node = null;
            // Locking the parent keeps the duplicate check and the Insert together, so two callers
            // adding to the same parent cannot both pass the check and insert the same appraisal.
            lock (projectNode)
            {
                if (node == null)
                {
                    // The appraisal type decides whether the factory builds a consolidated node.
                    bool isConsolidation = appraisal.AppraisalType.atIsConsolidation;
                    node = Populate(projectNode, appraisal, isConsolidation, isLink, isProjectReadOnly);
                    // Both menus are stored on the node, and the one shown now is picked from
                    // Node_IsReadOnly.
                    node.Node_ContextMenu = AppraisalMenu;
                    node.Node_ContextMenuReadOnly = ReadOnlyAppraisalMenu;
                    if (node.Node_IsReadOnly == true)
                        node.ContextMenu = ReadOnlyAppraisalMenu;
                    else
                        node.ContextMenu = AppraisalMenu;


                    // If the parent already holds a child with the same ID, that existing child is
                    // returned and the freshly built node is dropped. This return also skips the
                    // allowChildren clearing below.
                    foreach (Landscape.Plugin.TreeNode child in projectNode.Items)
                    {
                        if (child != null && node != null && child.ID == node.ID)
                        {
                            LandscapeHelper.DebugOnly.Break();   // This should never happen... Should be caught before we get here (performance)
                            return child;
                        }
                    }

                    projectNode.Insert(node);
                }
            }

            // With allowChildren false, whatever the node built for itself is removed, leaving a
            // leaf; Populate uses this for snapshot nodes nested under their source.
            if (allowChildren == false)
                node.Items.Clear();

            return node;
        }

        /// <summary>
        /// Works like AddAppraisalNode but always builds a consolidated node. It takes no lock,
        /// makes no duplicate check and never expands the parent.
        /// </summary>
        public Landscape.Plugin.TreeNode AddConsolidationNode(Landscape.Plugin.TreeNode projectNode, Landscape.Data.Appraisal appraisal, bool isProjectReadOnly, bool isLink)
        {
            if (projectNode == null)
            {
                projectNode = Container.FindNode(Landscape.Data.Connection.DefaultUnfiledAppraisalsFolder.pID);
                if (projectNode == null)
                    return null;
            }

            // If this user has hidden this appraisal then don't allow it to be shown
            if (Landscape.Data.Connection.CurrentUser.IsHidden(appraisal.aID) == true)
                return null;

            bool isConsolidation = true;
            Landscape.Plugin.TreeNode node = null;
            node = Populate(projectNode, appraisal, isConsolidation, isLink, isProjectReadOnly);
            node.Node_ContextMenu = AppraisalMenu;
            node.Node_ContextMenuReadOnly = ReadOnlyAppraisalMenu;
            if (node.Node_IsReadOnly == true)
                node.ContextMenu = ReadOnlyAppraisalMenu;
            else
                node.ContextMenu = AppraisalMenu;

            projectNode.Insert(node);

            return node;
        }

        /// <summary>
        /// Detaches each given node from its TreeNode parent. Nodes without such a parent, or no
        /// longer in its Items, are skipped. It uses no plugin state.
        /// </summary>
        public static void DeleteAppraisalNode(List<global::Landscape.Plugin.TreeNode> children)
        {
            if (children == null || children.Count == 0)
                return;

            Landscape.Plugin.TreeNode projectnode = null;
            foreach (Landscape.Plugin.TreeNode child in children)
            {
                projectnode = child.Parent as Landscape.Plugin.TreeNode;
                if (projectnode != null)
                {
                    if (projectnode.Items.Contains(child))
                        projectnode.Items.Remove(child);
                }
            }
        }

        #region ShowInactiveAppraisals, ShowDeletedAppraisals, ShowOnlyMyAppraisals
        /// <summary>
        /// Each setter stores the flag and mirrors it on its context-menu check item once that item
        /// exists. The tree only reflects a change the next time Populate runs.
        /// </summary>
        public bool ShowInactiveAppraisals
        {
            set
            {
                _ShowInactiveAppraisals = value;
                if (ctxShowInactive != null)
                    ctxShowInactive.IsChecked = value;
            }
            get
            {
                return _ShowInactiveAppraisals;
            }
        }

        public bool ShowDeletedAppraisals
        {
            set
            {
                _ShowDeletedAppraisals = value;
                if (ctxShowDeleted != null)
                    ctxShowDeleted.IsChecked = value;
            }
            get
            {
                return _ShowDeletedAppraisals;
            }
        }

        public bool ShowOnlyMyAppraisals
        {
            set
            {
                _ShowOnlyMyAppraisals = value;
                if (ctxOnlyMine != null)
                    ctxOnlyMine.IsChecked = value;
            }
            get
            {
                return _ShowOnlyMyAppraisals;
            }
        }
        #endregion

        #region OpenAppraisal PopulateFrom
        public void Populate(Landscape.Plugin.TreeNode projectNode)
        {
            // Allow drag and drop from files
            projectNode.AllowDrop = true;
            // Each call adds another File_Drop subscription to this node.
            projectNode.Drop += File_Drop;

            // If the project is readonly then mark every appraisal underneath is readonly aswell
            bool isProjectReadOnly = false;
            // A read-only project makes every appraisal node created under it read-only.
            if (Landscape.Data.Connection.CurrentUser.IsReadOnly(projectNode.ID) == true)
                isProjectReadOnly = true;

            // The query is ordered by aName, so appraisals are visited, and handed to
            // AddAppraisalNode, in name order.
            var rawappraisals = Landscape.Data.Connection.Context.Appraisals.Filter(entity => entity.aProjectID == projectNode.ID).OrderBy(entity => entity.aName);

            // We need to know if this all appraisals node is belonging to our default project
            int count = rawappraisals.Count();
            // The default project is recognised by its runtime type name; inside it, the only-mine
            // filter below does not hide anything.
            var isDefaultProject = projectNode.GetType().Name == "ProjectTreeNodeDefault";

            try
            {
                foreach (var a in rawappraisals)
                {
                    #region IsHidden, Deleted, LocalCopy, Snapshot
                    // Deleted appraisals are hidden unless ShowDeletedAppraisals is set. The
                    // exception is a node whose header equals "Trash", ignoring case, which shows
                    // them anyway.
                    if (ShowDeletedAppraisals == false && a.aDeleted == true)
                    {
                        if (projectNode.Header != null ? Converter.IsEquivalentTo("Trash", projectNode.Header.ToString(), StringComparison.InvariantCultureIgnoreCase) : false)
                        {
                            // Let show it
                        }
                        else
                            continue;
                    }

                    // With inactive appraisals hidden, snapshots (a non-null
                    // aSnapshotOfAppraisalID) are hidden as well.
                    if (ShowInactiveAppraisals == false)
                    {
                        if (a.aIsActive == false)
                            continue;
                        else if (a.aSnapshotOfAppraisalID != null)
                            continue;
                    }
                    #endregion

                    // Example: with ShowOnlyMyAppraisals true, an appraisal with a null aOwnerID
                    // is skipped unless the project is the default one.
                    if (ShowOnlyMyAppraisals == false || (a.aOwnerID != null && a.aOwnerID == Landscape.Data.Connection.CurrentUser.uID) || isDefaultProject)
                    {
                        #region Populate

                        // If this appraisal is hidden for the user, newnode is null, and the
                        // snapshot calls below then fall back to the unfiled folder as their
                        // parent.
                        var newnode = AddAppraisalNode(projectNode, a, isProjectReadOnly, false);

                        // The whole list is scanned again for every shown appraisal, and its
                        // snapshots are added beneath it as leaves without expanding it.
                        if (ShowInactiveAppraisals)
                        {
                            // Gotta process the local snapshots now.. little bit pain, but no biggy.
                            foreach (var ai in rawappraisals)
                            {
                                // If this was a local snapshot, then expand this node and put it underneath
                                if (ai.aSnapshotOfAppraisalID == a.aID)
                                    AddAppraisalNode(newnode, ai, isProjectReadOnly, false, false, false);
                            }
                        }

                        #endregion
                    }
                }

                // Links pull appraisals from other projects into this one (palDestinationID) and
                // are added with isLink true. The same deleted/inactive/owner filters apply,
                // without the Trash or default-project exceptions.
                var links = Landscape.Data.Connection.Context.ProjectAppraisalLinks.Filter(l => l.palDestinationID == projectNode.ID);

                // Add linked appraisals to this project
                foreach (var l in links)
                {
                    if (ShowDeletedAppraisals == true || l.Appraisal.aDeleted == false)
                    {
                        if (ShowInactiveAppraisals == false)
                        {
                            if (l.Appraisal.aIsActive == false)
                                continue;
                            else if (l.Appraisal.aSnapshotOfAppraisalID != null)
                                continue;
                        }

                        if (ShowOnlyMyAppraisals == false || (l.Appraisal.aOwnerID != null && l.Appraisal.aOwnerID == Landscape.Data.Connection.CurrentUser.uID))
                        {
                            AddAppraisalNode(projectNode, l.Appraisal, isProjectReadOnly, true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failure stops the rest of the loop, but nodes already inserted remain.
                LandscapeHelper.DebugOnly.Break(new Landscape.Data.LandscapeException(string.Format("Unable to populate {0}", projectNode), ex));
            }
            // Runs even after a failure, passing the only-mine flag so hidden items can be
            // signalled.
            NotifyHiddenElements(ShowOnlyMyAppraisals);
        }

        /// <summary>
        /// Adds one appraisal as a plain, non-consolidated, writable node. There is no hidden-user
        /// check and no duplicate check, and a source that is not an Appraisal is ignored.
        /// </summary>
        public void Populate(global::Landscape.Plugin.TreeNode parent, object source, bool isLink)
        {
            var appraisal = source as Landscape.Data.Appraisal;
            if (appraisal == null)
                return;

            var node = Populate(parent, appraisal, false, isLink, false);
            node.Node_ContextMenu = AppraisalMenu;
            node.Node_ContextMenuReadOnly = ReadOnlyAppraisalMenu;
            node.ContextMenu = node.Node_IsReadOnly ? ReadOnlyAppraisalMenu : AppraisalMenu;
            parent.Insert(node);
        }

        /// <summary>
        /// Tenure view: every appraisal in the project that passes the deleted and inactive filters
        /// yields one DefaultTenureTreeNode per cUnitType in its stored XML, each labelled with the
        /// appraisal's Name. There is no ownership filter here.
        /// </summary>
        public void Populate(global::Landscape.Plugin.TreeNode parent, object source)
        {
            var list = Landscape.Data.Connection.Context.Appraisals.Filter(entity => entity.aProjectID == parent.ID);

            foreach (Landscape.Data.Appraisal a in list)
            {
                #region IsHidden, Deleted, LocalCopy, Snapshot
                if (ShowDeletedAppraisals == false && a.aDeleted == true)
                    continue;

                if (ShowInactiveAppraisals == false)
                {
                    if (a.aIsActive == false)
                        continue;
                    else if (a.aSnapshotOfAppraisalID != null)
                        continue;
                }
                #endregion

                // Each appraisal costs one SQL query, which also refreshes
                // cUnitType.TenureAppraisalIDs for its tenures.
                var unitTypeList = GetTenuresByAppraisal(a);
                foreach (var ut in unitTypeList)
                {
                    var node = new DefaultTenureTreeNode(a.Name, parent, ut, this);

                    node.ContextMenu = AppraisalMenu;

                    node.MouseDoubleClick += node_MouseDoubleClick;
                    parent.Insert(node);
                }
            }
        }
        #endregion

        #region GetXML
        public static string GetXML(Guid appID)
        {
            // Returns the raw aAppraisal column of the matching row, taking the first result
            // through GetFirst.
            return Landscape.Data.LandscapeDBDataContext.Default.ExecuteQuery<string>(string.Format("select aAppraisal from appraisals where aid='{0}'", appID)).GetFirst();
        }
        #endregion

        #region GetTenuresByAppraisal
        public static List<cPreviewUnitType> GetTenuresByAppraisal(Landscape.Data.Appraisal app)
        {
            var ret = new List<cPreviewUnitType>();

            // cross apply with '//cUnitType' turns every cUnitType element anywhere in the XML
            // into one row. Each value() reads the Value attribute of the first matching child and
            // yields NULL when it is absent. For example, three cUnitType elements give three
            // rows.
            var sql = string.Format(@"
Select  ID = Unit.u.value('(ID/@Value)[1]', 'uniqueIdentifier')
       ,DwellingDescription = Unit.u.value('(DwellingDescription/@Value)[1]', 'nVarChar(max)')
       ,DrabetroProductType = Unit.u.value('(DrabetroProductType/@Value)[1]', 'nVarChar(max)')
       ,Units = Unit.u.value('(Units/@Value)[1]', 'int')
       ,NetFloorAreaM2 = Unit.u.value('(NetFloorAreaM2/@Value)[1]', 'float')
       ,Bedrooms = Unit.u.value('(Bedrooms/@Value)[1]', 'int')
       ,Persons = Unit.u.value('(Persons/@Value)[1]', 'int')
       ,Flat = Unit.u.value('(Flat/@Value)[1]', 'bit')
       ,NewBuild = Unit.u.value('(NewBuild/@Value)[1]', 'bit')
from  Appraisals
cross apply aAppraisal.nodes('//cUnitType') AS Unit( u )
where  aID = '{0}';
", app.aID);

            var list = Landscape.Data.Connection.Context.ExecuteQuery<AppraisalTenureData>(sql);
            foreach (var item in list)
            {
                // Rows whose ID is NULL are dropped, so tenures without an ID never appear.
                if (item.ID.HasValue)
                {
                    cPreviewUnitType ret1;
					ret1 = new cPreviewUnitType(null, Identity.Create(nameof(cUnitType)));
                    ret1.ID.SetValue(item.ID.Value);
                    ret1.DwellingDescription.SetValue(item.DwellingDescription);
                    ret1.DrabetroProductType.SetValue(item.DrabetroProductType);
                    ret1.Units.SetValue(item.Units);
                    // The SQL float becomes a decimal. Null Bedrooms, Flat and NewBuild become 0
                    // or false, while Units and Persons are passed on as read.
                    ret1.NetFloorAreaM2.SetValue(Converter.AsDecimal(item.NetFloorAreaM2));
                    ret1.Bedrooms.SetValue(item.Bedrooms.GetValueOrDefault());
                    ret1.Persons.SetValue(item.Persons);
                    ret1.Flat.SetValue(item.Flat.GetValueOrDefault());
                    ret1.NewBuild.SetValue(item.NewBuild.GetValueOrDefault());

                    ret1.AppraisalID = app.aID;

                    ret.Add(ret1);

                    // Records the owning appraisal for each tenure ID by key assignment, so a
                    // later appraisal with the same tenure ID takes its place.
                    cUnitType.TenureAppraisalIDs[ret1.ID] = app.aID;
                }
            }

            return ret;
        }
        #endregion

        #region GetNewAppraisalNode
        /// <summary>
        /// Parents implementing IDefault get the default node variant. The method is virtual, so a
        /// subclass can supply its own node types.
        /// </summary>
        internal virtual AppraisalTreeNode GetNewAppraisalNode(Landscape.Plugin.TreeNode parent, Landscape.Data.Appraisal appraisal, Landscape.Plugin.IPlugin plugin)
        {
            if (parent is global::Landscape.Plugin.IDefault)
                return new AppraisalTreeNodeDefault(parent, appraisal, plugin);

            return new AppraisalTreeNode(parent, appraisal, plugin);
        }
        #endregion

        #region Populate
        private global::Landscape.Plugin.TreeNode Populate(global::Landscape.Plugin.TreeNode parent, Landscape.Data.Appraisal a, bool isConsolidation, bool isLink, bool isReadOnly)
        {
            Landscape.Plugin.TreeNode ret = null;
            // The link flag is set only on non-consolidated nodes, and every node gets the
            // double-click handler below.
            if (isConsolidation == false)
            {
                ret = GetNewAppraisalNode(parent, a, this);
                if (isLink == true)
                    ret.Node_IsLink = isLink;
            }
            else
                ret = new ConsolidatedAppraisalTreeNode(parent, a, this);

            ret.MouseDoubleClick += node_MouseDoubleClick;

            return ret;
        }
        #endregion

        #region Add Node
        /// <summary>
        /// Use this to add specific tenure node
        /// </summary>
        public void AddNode(Landscape.Plugin.TreeNode parent, object item)
        {
            // Get the supplied tenure data
            var appraisal = item as Landscape.Data.Appraisal;
            if (appraisal == null)
                return;

            // The business appraisal is loaded only to obtain a fresh unit type from
            // CreateUnitType.
            var ba = cBusinessAppraisal.Load(appraisal, appraisal.aID, false, false);
            var unitType = ba.CreateUnitType();

            Guid tenureId;

            if (unitType.ID == null)
                tenureId = Guid.NewGuid();
            else
                tenureId = unitType.ID;

            // The unit type is filled from the appraisal's XML before it is registered, so the
            // TenureAppraisalIDs key is the ID read from that XML.
            unitType.Deserialise(appraisal.GetAppraisalXml(false));
            cUnitType.TenureAppraisalIDs[unitType.ID] = appraisal.aID;

            // Create our default app tenure tree node with data supplied
            var node = new DefaultTenureTreeNode(appraisal.aName, parent, unitType, this);

            node.ContextMenu = AppraisalMenu;

            node.MouseDoubleClick += node_MouseDoubleClick;
            parent.Insert(node);
        }
        #endregion

        public string PluginName
        {
            get
            {
                // Fixed name reported to the host.
                return "ProVal";
            }
        }

        #region New
        public void Edit(IEditableAppraisal appraisal, bool applyDefaults, bool isNew, bool isFromTemplate)
        {
            // Shorthand for the full Edit with no tree node and the final flag false.
            Edit(appraisal, (Landscape.Plugin.TreeNode)null, applyDefaults, isNew, isFromTemplate, false);
        }
        #endregion

        #region Sensitivity Analysis Check
        /// <summary>
        /// Returns true only when an open ProVal window shows this appraisal and it is neither a
        /// consolidation nor a dwelling type. The first matching window decides, and an appraisal
        /// that is not open gives false.
        /// </summary>
        public bool CanShowSensitivity(Guid id)
        {
            foreach (var o in OpenAppraisals)
            {
                var pvw = o as IProValWindow;
                if (pvw != null && pvw.CurrentAppraisal != null && pvw.CurrentAppraisal.GetID() == id)
                {
                    if (pvw.CurrentAppraisal.Appraisal.IsConsolidation)
                        return false;
                    else
                    {
                        // The cast assumes the window's appraisal is a Landscape.Data.Appraisal;
                        // any other IEditableAppraisal would give null here.
                        if ((pvw.CurrentAppraisal.Appraisal as Landscape.Data.Appraisal).AppraisalType.atIsDwellingType)
                        {
                            return false;
                        }
                        return true;
                    }
                }
            }
            return false;
        }
        #endregion

        #region CurrentFocusedItem
        /// <summary>
        /// Static, so it is shared by every Plugin instance. The menu commands below forward to
        /// whichever IMenus is set and do nothing while it is null.
        /// </summary>
        public static Landscape.Plugin.IMenus CurrentFocusedItem { get; set; }
        #endregion

        #region Menu
        public void Clear()
        {
            if (CurrentFocusedItem != null)
                CurrentFocusedItem.Clear();
        }

        public void Cut()
        {
            if (CurrentFocusedItem != null)
                CurrentFocusedItem.Cut();
        }

        public void Copy()
        {
            if (CurrentFocusedItem != null)
                CurrentFocusedItem.Copy();
        }

        public void Paste()
        {
            if (CurrentFocusedItem != null)
                CurrentFocusedItem.Paste();
        }

        public void CopyAcross(bool copyLeft, bool copyRight)
        {
            if (CurrentFocusedItem != null)
                CurrentFocusedItem.CopyAcross(copyLeft, copyRight);
        }
        #endregion

        #region Events
        public event EventHandler UndoEvent;
        public event EventHandler RedoEvent;

        public void RaiseUndoEvent()
        {
            // Raised with this plugin as the sender and empty event arguments; nothing happens
            // when there are no subscribers.
            if (UndoEvent != null)
                UndoEvent(this, new EventArgs());
        }

        public void RaiseRedoEvent()
        {
            if (RedoEvent != null)
                RedoEvent(this, new EventArgs());
        }
        #endregion

        #region SensitivityAnalysis
        /// <summary>
        /// Accepts either a DRABETROTabItem hosting an IProValWindow or a cBusinessAppraisal
        /// directly. Any other input, or a missing appraisal, gives null. Each call builds a new
        /// SensitivityTab bound to this plugin.
        /// </summary>
        public System.Windows.Controls.UserControl SensitivityAnalysis(object tabItem)
        {
            cBusinessAppraisal ba = null;
            if (tabItem is DRABETROTabItem)
            {
                var item = tabItem as DRABETROTabItem;
                if (item == null) return null;
                var ctrl = item.Content as IProValWindow;
                if (ctrl == null) return null;

                ba = ctrl.CurrentAppraisal as cBusinessAppraisal;
            }
            else if (tabItem is cBusinessAppraisal)
                ba = tabItem as cBusinessAppraisal;

            if (ba == null) return null;

            return new ProValPlugin.SensitivityTab()
            {
                Appraisal = ba,
                Plugin = this
            };
        }

        /// <summary>
        /// Resolves the editable appraisal from a business appraisal, a data appraisal or a tab
        /// hosting an IProValWindow. Tab items whose content is not such a window give null.
        /// </summary>
        private IEditableAppraisal GetAppraisal(object tabItem)
        {
            IEditableAppraisal ret = null;
            if (tabItem is cBusinessAppraisal)
                ret = (tabItem as cBusinessAppraisal).Appraisal;
            else if (tabItem is Landscape.Data.Appraisal)
                ret = (Landscape.Data.Appraisal)tabItem;
            else
            {
                var sdstabitem = tabItem as DRABETROTabItem;
                if (sdstabitem == null) return null;
                var ctrl = sdstabitem.Content as IProValWindow;
                if (ctrl == null) return null;

                // A window whose CurrentAppraisal is null throws here.
                ret = ctrl.CurrentAppraisal.Appraisal;
            }

            return ret;
        }
                
        #endregion

        #endregion
    }
}
