/*
 * Shows a project folder as a node in a WPF tree and turns tree actions on it into changes to the
 * Project, Appraisal and link entities held on the shared Connection.Context. The constructors
 * bind the node text to the project name, choose a folder, trash or recent image with a lock
 * overlay, and hook the Delete/Escape keys and the project's Addition event. When a context menu
 * opens, SetContextMenuVisibility walks each MenuItem recursively and shows or collapses it by its
 * Name, using user permissions, read-only state and ancestor checks for trash, recent and default
 * folders. Drops and clipboard actions arrive through IsValidDropTarget, AddItem, RemoveItem,
 * CopyItem and LinkItem, which update entities, copy security and call Save, which submits the
 * shared context. Lock, Unlock and the delete methods work through SourceControl rows, project
 * links and project deletion, and Lock and Unlock pass on to child nodes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Landscape.Plugin;
using Landscape.Data;
using MibeTo;
using Action = System.Action;
using LandscapeHelper;
using Landscape.Business;
using System.Windows.Automation;
using System.IO;
using System.Windows.Input;
using Landscape.ProVal;
using Images;
using Appraisal = Landscape.Data.Appraisal;
using DRABETRO.BL.Core;
using _ = LandscapeHelper.International;
using International = SelleRia.International;

namespace Landscape
{
    /// <summary>
    /// A folder node that also acts as an IProValProject, exposing the appraisals of its direct
    /// children through Appraisals.
    /// </summary>
    public class ProjectTreeNode : Landscape.ProVal.ProValTreeNode, LandscapeHelper.IProValProject
    {
        /// <summary>
        /// Static, so one timestamp is shared by every folder node for the 500 ms debounce in
        /// OnContextMenuOpening; it starts at type initialisation, so an opening within 500 ms of
        /// that is also skipped.
        /// </summary>
        private static DateTime _LastTimeContextMenuOpened = DateTime.Now;

        /// <summary>
        /// Builds a node for an existing Project; the base receives pName as its text and pID as
        /// its ID, which later lookups such as the duplicate check in CreateProject compare
        /// against.
        /// </summary>
        public ProjectTreeNode(TreeNode parent, Project project, IPlugin plugin, DRABETROTreeView tree)
            : base(parent, project.pName, project.pID, plugin, tree)
        {
            // The binding is TwoWay, so renaming the node writes back into Project.pName and a
            // change to pName updates the displayed text.
            this.SetBinding(TreeNode.TextProperty, new Binding() { Path = new PropertyPath(nameof(Project.pName)), Source = project, Mode = BindingMode.TwoWay });
            this.Project = project;
            // Tag holds the same project because ParentIsTrash, IsTrashOrInsideTrashFolder and the
            // ctxRemoveAllAppraisalsInTrash rule read the project through Tag, not through
            // Project.
            Tag = project;

            // System folders always get the lock overlay whatever their lock state; the icon is
            // picked by a case-insensitive name match, so "TRASH" also gets the trash image.
            if (this.Project.pIsSystemFolder)
            {
                if (project.pName.IsEquivalentTo("Trash", StringComparison.InvariantCultureIgnoreCase))
                    SetImage(ImageTypes.Trash);
                else if (project.pName.IsEquivalentTo("Recent", StringComparison.InvariantCultureIgnoreCase))
                    SetImage(ImageTypes.Folder_Recent);
                else SetImage(ImageTypes.Folder);
                // The false/true pair of CreateBorder calls fills the normal and the selected
                // state image respectively; the same pairing is used wherever the overlay is set.
                this.NodeStateImage = Images.VisualBrushes.CreateBorder(ImageTypes.LockLocked, false);
                this.NodeStateImageSelected = Images.VisualBrushes.CreateBorder(ImageTypes.LockLocked, true);
            }
            else if (Project.IsFolder)
            {
                SetImage(ImageTypes.Folder);

                // The lock overlay reflects the lock state only at construction time; later
                // changes go through SetImage, which reads Node_IsLock instead.
                if (Connection.Context.IsLocked(Project.pID))
                {
                    this.NodeStateImage = Images.VisualBrushes.CreateBorder(ImageTypes.LockLocked, false);
                    this.NodeStateImageSelected = Images.VisualBrushes.CreateBorder(ImageTypes.LockLocked, true);
                }
            }
            else
            {
                // Only sets the folder image when nothing has set NodeImage yet, so an image
                // already present is kept.
                if (this.NodeImage == null)
                    SetImage(ImageTypes.Folder);
            }

            // Project.Addition triggers a reload of this node through project_Addition, which
            // queues the work on a dispatcher.
            project.Addition += project_Addition;

            // The automation id is "Project_" followed by the project's pID, giving UI automation
            // a stable name per project.
            SetValue(AutomationProperties.AutomationIdProperty, string.Format("Project_{0}", project.pID));

            // Delete and Escape are handled in the preview phase, before the key reaches child
            // elements.
            this.PreviewKeyDown += ProjectTreeNode_PreviewKeyDown;
        }

        /// <summary>
        /// Create a project folder from file name.
        /// </summary>
        public ProjectTreeNode(TreeNode parent, string path, IPlugin plugin, DRABETROTreeView tree)
            : base(parent, System.IO.Path.GetFileNameWithoutExtension(path), Guid.NewGuid(), plugin, tree)
        {
            // A node made from a file path gets the file name without extension as text (for
            // example "folder/Sites.xml" gives "Sites") and a fresh Guid as ID.
            SetImage(ImageTypes.Folder);

            // With Project and Tag null, CanDelete returns false, so the Delete key does nothing
            // for this kind of node.
            Project = null;
            Tag = null;

            // The id uses this.ID, a new Guid per instance, so the automation id changes every
            // time such a node is created.
            SetValue(AutomationProperties.AutomationIdProperty, string.Format("Project_{0}", this.ID));

            this.PreviewKeyDown += ProjectTreeNode_PreviewKeyDown;
        }

        /// <summary>
        /// Delete asks for confirmation and removes the node from its parent's Items only after
        /// DeleteAll reports success; Escape cancels a pending cut.
        /// </summary>
        private void ProjectTreeNode_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Delete)
            {
                // The IsEditing check stops a Delete pressed while the name is being edited from
                // deleting the folder, and IsSelected limits the action to the node the user
                // selected.
                if (!(IsEditing) && CanDelete && IsSelected)
                {
                    string title = International.LocalisedWithComment("Delete Folder", "Title for confirmation message asking if the user wiches to delete a folder.");
                    string message = International.LocalisedWithComment("Are you sure you want to delete {0}. This action can not be undone.", "Confirmation message asking if the user wishes to delete a folder. Folder name is inserted at {0}.");

                    // The folder is inserted into {0} through its Project's string form; the
                    // answer comes from a Yes/No WinForms-style message box.
                    var result = _.MessageBox.Show(String.Format(message, this.Project), title, System.Windows.Forms.MessageBoxButtons.YesNo);

                    if (result == System.Windows.Forms.DialogResult.Yes)
                    {
                        // DeleteAll shows its own message and returns false for system, locked or
                        // non-deletable folders, in which case the node stays in the tree.
                        if (this.DeleteAll())
                        {
                            //remove node from tree
                            if (Parent is Landscape.Plugin.TreeNode)
                                ((ItemsControl)Parent).Items.Remove(this);
                            else if (Parent is TreeView)
                                ((TreeView)Parent).Items.Remove(this);
                        }
                    }
                }
            }
            else if (e.Key == System.Windows.Input.Key.Escape)
            {
                // Clearing IsCut drops the cut marking so a later paste no longer treats this node
                // as cut.
                if (IsCut)
                    IsCut = false;
            }
        }

        /// <summary>
        /// Null for nodes created from a file path; the project-based constructor sets it to the
        /// bound Project.
        /// </summary>
        public Project Project { get; set; }

        /// <remarks>ValLS Folder - Delete of a Sharing User Folder
        /// You should only be able to delete a folder if is owned by you, not on owned by someoneelse
        /// </remarks>
        public bool CanDelete
        {
            get 
            { 
                // Nodes without a Project cannot be deleted; otherwise the decision is left to
                // Project.CanDelete.
                if (Project == null ) return false;
                else return Project.CanDelete;
            }
        }

        /// <summary>
        /// Yields the Appraisal of each direct child that is an AppraisalTreeNode, skipping folders
        /// and other nodes; it is lazy, so each enumeration reads the current Items again.
        /// </summary>
        public IEnumerable<Interfaces.IEditableAppraisal> Appraisals
        {
            get 
            {
                foreach (object item in this.Items)
                {
                    if (item is Landscape.ProVal.AppraisalTreeNode)
                        yield return (item as Landscape.ProVal.AppraisalTreeNode).Appraisal;
                }
            }
        }

        /// <summary>
        /// Has no body, so Populate calls on a ProjectTreeNode, such as the one CreateProject makes
        /// when loadChildren is true, add no children.
        /// </summary>
        public override void Populate(bool loadChildren)
        {
        }

        /// <summary>
        /// Walks up through ParentNode and returns true if the given node or any ancestor is a
        /// system-folder ProjectTreeNode whose text is "Trash" in any letter case; it ends with
        /// false at the top of the chain.
        /// </summary>
        private bool ParentIsTrash(TreeNode node)
        {
            if (node == null) return false;
            // The node's ToString result is used as its text; string.Format turns a null result
            // into an empty string, which the IsNullOrEmpty check below rejects.
            string parentText = string.Format("{0}", node);


            ProjectTreeNode ptn = null;
            bool isSystemFolder = false;
            // Only ProjectTreeNodes whose Tag is a Project can count as system folders; any other
            // node type leaves isSystemFolder false and the walk goes on upward.
            if (node is ProjectTreeNode)
            {
                ptn = node as ProjectTreeNode;
                if (ptn.Tag is Project)
                {
                    var p = ptn.Tag as Project;
                    isSystemFolder = p.pIsSystemFolder;
                }
            }

            if (isSystemFolder)
            {
                // Both conditions are needed, so a user folder that happens to be named "Trash"
                // does not count as the trash.
                if (!string.IsNullOrEmpty(parentText) && parentText.IsEquivalentTo("Trash", StringComparison.InvariantCultureIgnoreCase))
                    return true;
            }

            // Recursion ends at the node whose ParentNode is null.
            return ParentIsTrash(node.ParentNode);
        }

        /// <summary>
        /// Returns true if the node or any ancestor has text containing "Recent"; the match is a
        /// case-sensitive substring with no system-folder check, so a folder named "Recent Sales"
        /// also counts.
        /// </summary>
        private bool ParentIsRecent(TreeNode node)
        {
            if (node == null) return false;
            string parentText = string.Format("{0}", node);

            if (!string.IsNullOrEmpty(parentText) && parentText.Contains("Recent"))
                return true;
            
            return ParentIsRecent(node.ParentNode);
        }

        /// <summary>
        /// Occurs when the context menu is opening.
        /// </summary>
        /// <remarks>ValLS Operation
        /// If we are read only user, then disable all current tree context menu of Project Folder only. Date : 21 July, 2017.
        /// ASPR Application can be filterd as per global app roles.
        /// </remarks>
        /// <remarks>
        /// ValLS Trash can create folders 
        /// If the menu item for New Folder is Project Folder should be visible on Tenure Default Folder.</remarks>
        protected override void OnContextMenuOpening(ContextMenuEventArgs e)
        {
            try
            {
                // Openings less than 500 ms after the last completed one return early, skipping
                // both the base handler and the visibility pass.
                if ((DateTime.Now - _LastTimeContextMenuOpened).TotalMilliseconds < 500)
                    return;


                // The base handler runs first; if no ContextMenu exists afterwards there is
                // nothing to adjust and the timestamp is left unchanged.
                base.OnContextMenuOpening(e);
                if (this.ContextMenu == null) return;

                // The context menu event bubbles, so the header that raised it can belong to a
                // descendant node; that node becomes the reference for the checks that take
                // parent, while checks that pass this still use this folder.
                TreeNode parent = this;

                var header = e.Source as TreeNodeHeader;
                if (header != null && header.TreeNode != null)
                    parent = header.TreeNode;

                // Visibility is recomputed on every opening because the same menu instance is
                // given to child folders in CreateProject.
                SetContextMenuVisibility(parent, this.ContextMenu.Items);

                // The timestamp is set only after a full pass, so a failed or menu-less opening
                // does not start the debounce window.
                _LastTimeContextMenuOpened = DateTime.Now;
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed so a failing menu rule does not break the
                // menu opening; DebugOnlyBase.Break stops in debug builds.
                System.Converter.WriteToLog(() => ex.ToString());
                DebugOnlyBase.Break();
            }
        }

        /// <summary>
        /// Gets if this is the trash folder
        /// </summary>
        public bool IsTrash
        {
            get
            {
                // Compares only the header text with "Trash", case-insensitively, with no
                // system-folder check; the ctxRemoveAllAppraisalsInTrash rule adds that check
                // separately.
                return this.Header.ToString().IsEquivalentTo("Trash", StringComparison.InvariantCultureIgnoreCase);
            }
        }

        /// <summary>
        /// Recurses into each submenu before deciding the item itself, then sets visibility by the
        /// item's Name; shown items mostly take SecuredMenuItem.DefaultVisibility instead of
        /// Visible so a security default set on the item is kept.
        /// </summary>
        private void SetContextMenuVisibility(TreeNode parent, ItemCollection items)
        {
            // ForceReadOnly is read once per call (again in each recursive call) and hides the
            // rename, delete, cut, trash delete, lock and promote items.
            var forceReadOnly = Connection.CurrentUser.ForceReadOnly;

            foreach (var item in items)
            {
                var menu = item as MenuItem;
                if (menu == null) continue;

                SetContextMenuVisibility(parent, menu.Items);

                if (menu.Name == "ctxImport")
                {
                    var isUnit = false;
                    // Climbs from the reference node while nodes are ProjectTreeNodeDefault,
                    // stopping at "Unit Types" or at the first node of another type; for a default
                    // folder "Flats" inside the default folder "Unit Types", the second step finds
                    // the match.
                    for (var p = parent; p is ProjectTreeNodeDefault && !isUnit; p = p.Parent as TreeNode)
                    {
                        isUnit = p.Text == "Unit Types";
                    }

                    // ctxImport and ctxImportUnit use the same test with opposite results, so
                    // inside the unit types default tree only the unit import is offered and
                    // elsewhere only the general import.
                    menu.Visibility = isUnit ? Visibility.Collapsed : menu is SecuredMenuItem ? (menu as SecuredMenuItem).DefaultVisibility : Visibility.Visible;
                }
                else if (menu.Name == "ctxImportUnit")
                {
                    var isUnit = false;
                    for (var p = parent; p is ProjectTreeNodeDefault && !isUnit; p = p.Parent as TreeNode)
                    {
                        isUnit = p.Text == "Unit Types";
                    }

                    menu.Visibility = isUnit ? (menu is SecuredMenuItem ? (menu as SecuredMenuItem).DefaultVisibility : Visibility.Visible) : Visibility.Collapsed;
                }
                else if (menu.Name == "ctxOrganisation")
                    menu.Visibility = menu is SecuredMenuItem ? (menu as SecuredMenuItem).DefaultVisibility : Visibility.Visible;
                else if (menu.Name == "ctxScheme")
                {
                    // The scheme item is judged on this folder, not on the reference node, and is
                    // hidden when the folder is read-only or in the trash.
                    if (this.Node_IsReadOnly || IsTrashOrInsideTrashFolder(this))
                        menu.Visibility = Visibility.Collapsed;
                    else menu.Visibility = Visibility.Visible;
                }
                else if (menu.Name == "ctxProject" || menu.Name=="ctxFolder")
                {
                    // Creating folders requires the NEW_FOLDER permission to be neither read-only
                    // nor hidden; GetValueOrDefault treats a null answer as false, so an unset
                    // permission allows it.
                    var permission = Connection.CurrentUser.IsReadOnly(Shared.MenusAndTabsPermissions.NEW_FOLDER).GetValueOrDefault() == false && 
                        Connection.CurrentUser.IsHidden(Shared.MenusAndTabsPermissions.NEW_FOLDER).GetValueOrDefault() == false ;
                    if (this.Node_IsReadOnly || IsTrashOrInsideTrashFolder(this) || !permission)
                        menu.Visibility = Visibility.Collapsed;
                    else menu.Visibility = menu is SecuredMenuItem ? (menu as SecuredMenuItem).DefaultVisibility : Visibility.Visible;
                }
                else if (menu.Name == "ctxRefresh")
                    menu.Visibility = menu is SecuredMenuItem ? (menu as SecuredMenuItem).DefaultVisibility : Visibility.Visible;
                else if (menu.Name == "ctxRename")
                {
                    // ForceReadOnly hides rename before any other test; otherwise rename needs a
                    // writable folder outside the trash.
                    if (forceReadOnly)
                        menu.Visibility = Visibility.Collapsed;
                    else if (this.Node_IsReadOnly || IsTrashOrInsideTrashFolder(this))
                        menu.Visibility = Visibility.Collapsed;
                    else menu.Visibility = menu is SecuredMenuItem ? (menu as SecuredMenuItem).DefaultVisibility : Visibility.Visible;
                }
                else if (menu.Name == "ctxDelete" || menu.Name == "ctxCut")
                {
                    if (forceReadOnly)
                        menu.Visibility = Visibility.Collapsed;
                    else
                    {
                        // The delete/cut decision normally uses this folder's CanDelete, but when
                        // the reference node is a UnitDefaultTreeNode its own CanDelete decides
                        // instead.
                        var canDelete = this.CanDelete;
                        if (parent is UnitDefaultTreeNode)
                            canDelete = (parent as UnitDefaultTreeNode).CanDelete;

                        // Any one of read-only node, no delete right, read-only user or trash
                        // location hides delete and cut.
                        if (this.Node_IsReadOnly || !canDelete || Connection.CurrentUser.IsReadOnlyUser || IsTrashOrInsideTrashFolder(this))
                            menu.Visibility = Visibility.Collapsed;
                        else menu.Visibility = menu is SecuredMenuItem ? (menu as SecuredMenuItem).DefaultVisibility : Visibility.Visible;
                    }
                }
                else if (menu.Name == "ctxTrashDelete")
                {
                    if (forceReadOnly)
                        menu.Visibility = Visibility.Collapsed;
                    else
                    {
                        // The walk starts at ParentNode, so the trash delete item appears for
                        // folders inside the trash but not for the trash folder itself.
                        if (!ParentIsTrash(ParentNode))
                            menu.Visibility = Visibility.Collapsed;
                        else menu.Visibility = menu is SecuredMenuItem ? (menu as SecuredMenuItem).DefaultVisibility : Visibility.Visible;
                    }
                }
                else if (menu.Name == "ctxRemoveAllAppraisalsInTrash")
                {
                    /*
                     * made to this condition only visible on trash folder 
                     * As per support , All additional context menu of Trash default folder, should be hidden for read-only user 
                     */
                    bool isSystemFolder = false;
                    // The system-folder test uses the reference node's Tag, while IsTrash below
                    // tests this node's header, so both must hold for the empty-trash item to
                    // show.
                    if (parent is ProjectTreeNode)
                    {
                        var ptn = parent as ProjectTreeNode;
                        if (ptn.Tag is Project)
                        {
                            var p = ptn.Tag as Project;
                            isSystemFolder = p.pIsSystemFolder;
                        }
                    }

                    string parentText = Header != null ? Header.ToString() : "";

                    if (!forceReadOnly && IsTrash && isSystemFolder)
                    {
                        menu.Visibility = item is SecuredMenuItem ? (item as SecuredMenuItem).DefaultVisibility : Visibility.Visible;
                    }
                    else menu.Visibility = Visibility.Collapsed;
                }
                else if (menu.Name == "ctxShowInMap" || menu.Name == "ctxShowInactive" || menu.Name == "ctxShowDeleted" || menu.Name == "ctxOnlyMine" || menu.Name == "ctxReports" || menu.Name == "PART_PermissionsMenu" || menu.Name == "ctxArchive")
                    menu.Visibility = menu is SecuredMenuItem ? (menu as SecuredMenuItem).DefaultVisibility : Visibility.Visible;
                else if (menu.Name == "ctxProperties")
                    menu.Visibility = Connection.CurrentUser.IsDRABETROAdmin ? Visibility.Visible : Visibility.Collapsed;
                else if (menu.Name == "ctxLock")
                {
                    if (forceReadOnly)
                        menu.Visibility = Visibility.Collapsed;
                    else
                    {
                        menu.Visibility = menu is SecuredMenuItem ? (menu as SecuredMenuItem).DefaultVisibility : Visibility.Visible;
                        // The header switches between "Lock" and "Unlock" from the project's
                        // current lock state; for nodes without a Project the existing header text
                        // is kept.
                        if (Project != null)
                            menu.Header = Connection.Context.IsLocked(this.Project.pID) ? International.LocalisedWithComment("Unlock", "Tree context menu") : International.LocalisedWithComment("Lock", "Tree context menu");
                    }
                }
                else if (menu.Name == "ctxPromote")
                {
                    if (forceReadOnly)
                        menu.Visibility = Visibility.Collapsed;
                    else
                    {

                        // Only non-system folders that currently have a parent id can be promoted,
                        // matching Promote, which moves a folder to the tree root.
                        if (this.Project != null && this.Project.pParentID.HasValue && !this.Project.pIsSystemFolder)
                            menu.Visibility = menu is SecuredMenuItem ? (menu as SecuredMenuItem).DefaultVisibility : Visibility.Visible;
                        else
                            menu.Visibility = Visibility.Collapsed;
                    }
                }
                else if (menu.Name == "ctxNewDefaultProjectMenu")
                {
                    //don't show menu on tenure's root
                    var permission = Connection.CurrentUser.IsReadOnly(Shared.MenusAndTabsPermissions.NEW_FOLDER).GetValueOrDefault() == false &&
                                     Connection.CurrentUser.IsHidden(Shared.MenusAndTabsPermissions.NEW_FOLDER).GetValueOrDefault() == false;

                    // New default project is hidden under a Recent folder, on read-only folders,
                    // without the NEW_FOLDER permission, or anywhere inside a default folder tree
                    // (IsADefaultFolder checks this folder and its ancestors).
                    if (ParentIsRecent(parent) || this.Node_IsReadOnly || !permission || IsADefaultFolder(this))
                        menu.Visibility = Visibility.Collapsed;
                    else
                    {
                        if (this is ProjectTreeNodeDefault || IsTrashOrInsideTrashFolder(this))
                            menu.Visibility = Visibility.Collapsed;
                        else menu.Visibility = menu is SecuredMenuItem ? (menu as SecuredMenuItem).DefaultVisibility : Visibility.Visible;
                    }
                }
                else if (menu.Name == "ctxNewProjectMenu_Consolidation")
                {
                    if ((Connection.CurrentUser.IsReadOnly(Shared.MenusAndTabsPermissions.NEW_CONSOLIDATIONS).GetValueOrDefault() == true ||
                        Connection.CurrentUser.IsHidden(Shared.MenusAndTabsPermissions.NEW_CONSOLIDATIONS).GetValueOrDefault() == true )
                        || ParentIsRecent(parent) || (this.Node_IsReadOnly) || IsADefaultFolder(this))
                        menu.Visibility = menu is SecuredMenuItem ? (menu as SecuredMenuItem).DefaultVisibility : Visibility.Visible;
                    else
                    {
                        if (this is ProjectTreeNodeDefault || IsTrashOrInsideTrashFolder(this))
                            menu.Visibility = Visibility.Collapsed;
                        else menu.Visibility = menu is SecuredMenuItem ? (menu as SecuredMenuItem).DefaultVisibility : Visibility.Visible;
                    }
                }
                else if (menu.Name == "ctxNewProjectMenu_DwellingType")
                {
                    if ((Connection.CurrentUser.IsReadOnly(Shared.MenusAndTabsPermissions.NEW_FROM_DWELLING_TYPES).GetValueOrDefault() == true ||
                       Connection.CurrentUser.IsHidden(Shared.MenusAndTabsPermissions.NEW_FROM_DWELLING_TYPES).GetValueOrDefault() == true)
                       || ParentIsRecent(parent) || (this.Node_IsReadOnly) || IsADefaultFolder(this))
                        menu.Visibility = Visibility.Collapsed;
                    else
                    {
                        if (parent is UnitDefaultTreeNode || IsTrashOrInsideTrashFolder(this))
                            menu.Visibility = menu is SecuredMenuItem ? (menu as SecuredMenuItem).DefaultVisibility : Visibility.Visible;
                        else menu.Visibility = Visibility.Collapsed;
                    }
                }
                else if (menu.Name == "ctxNewProjectMenu_SchemeAppraisal")
                {
                    if ((Connection.CurrentUser.IsReadOnly(Shared.MenusAndTabsPermissions.NEW_FROM_SCHEMES).GetValueOrDefault() == true ||
                       Connection.CurrentUser.IsHidden(Shared.MenusAndTabsPermissions.NEW_FROM_SCHEMES).GetValueOrDefault() == true)
                       || ParentIsRecent(parent) || (this.Node_IsReadOnly) || IsADefaultFolder(this))
                        menu.Visibility = Visibility.Collapsed;
                    else
                    {
                        if (parent is UnitDefaultTreeNode || IsTrashOrInsideTrashFolder(this))
                            menu.Visibility = menu is SecuredMenuItem ? (menu as SecuredMenuItem).DefaultVisibility : Visibility.Visible;
                        else menu.Visibility = Visibility.Collapsed;
                    }
                }
                else if (menu.Name == "ctxNew" || menu.Name == "ctxPaste" || menu.Name == "ctxCopyStructure")
                {
                    //don't show menu on tenure's template root folder
                    //always hide new menu on recent folder
                    if (ParentIsRecent(parent))
                        menu.Visibility = Visibility.Collapsed;
                    else
                    {
                        // The new, paste and copy-structure items are hidden on the tenure
                        // templates default folder, anywhere in the trash and for read-only users;
                        // the Recent check comes first and hides them there regardless.
                        if ((((parent is ProjectTreeNodeDefault) && ((parent as ProjectTreeNodeDefault).Project.pID == Shared.ConstantsValLS.VALLS_TENURE_TEMPLATES_PROJECT_ID)) ||
                            IsTrashOrInsideTrashFolder(this)) || Connection.CurrentUser.IsReadOnlyUser)
                            menu.Visibility = Visibility.Collapsed;
                        else menu.Visibility = menu is SecuredMenuItem ? (menu as SecuredMenuItem).DefaultVisibility : Visibility.Visible;
                    }
                }
                else
                {
                    // A named item without a rule here stops the debugger in debug builds and
                    // keeps its current visibility; unnamed items, such as separators wrapped in
                    // MenuItems, are ignored silently.
                    if (!String.IsNullOrWhiteSpace(menu.Name))
                    {
                        DebugOnlyBase.Break("Menu item " + menu.Name + " has no set security settings");
                    }
                }
            }
        }

        /// <summary>
        /// Returns true if the node or any ancestor is a system-folder ProjectTreeNode whose header
        /// exactly equals Project._Trash_Project_Name_; unlike ParentIsTrash this compares the
        /// header with case sensitivity and starts at the given node.
        /// </summary>
        private bool IsTrashOrInsideTrashFolder(TreeNode node)
        {
            if (node != null)
            {
                bool IsSystemFolder = false;
                if (node is ProjectTreeNode)
                {
                    var treenode = node as ProjectTreeNode;
                    if (treenode.Tag is Project)
                    {
                        var project = treenode.Tag as Project;
                        IsSystemFolder = project.pIsSystemFolder;
                    }
                }

                // The cast is valid here because IsSystemFolder can only be true after the node
                // was found to be a ProjectTreeNode above.
                if (IsSystemFolder && ((node as ProjectTreeNode).Header.ToString() == Project._Trash_Project_Name_))
                    return true;

                if (node.ParentNode != null)
                    return IsTrashOrInsideTrashFolder(node.ParentNode);
            }

            return false;
        }

        /// <summary>
        /// Returns true if the node or any ancestor is a ProjectTreeNodeDefault, so a plain
        /// subfolder placed inside a default folder still counts as default.
        /// </summary>
        private bool IsADefaultFolder(TreeNode node)
        {
            if (node != null)
            {
                if (node is ProjectTreeNodeDefault)
                    return true;

                if (node.ParentNode != null)
                    return IsADefaultFolder(node.ParentNode);
            }

            return false;
        }

        /// <summary>
        /// Reload is handed to the owning tree view through DoAction with a null argument rather
        /// than rebuilt by this node.
        /// </summary>
        public override void Reload()
        {
            (ParentTree as LSTreeView).DoAction(null);
        }

        /// <summary>
        /// Moves this folder to the tree root: the node leaves its parent's Items and joins the
        /// tree's Items, then the parent link is cleared in the entity and in the database;
        /// exceptions are logged and swallowed.
        /// </summary>
        public void Promote()
        {
            try
            {
                var parentProjectTreeNode = ParentNode as ProjectTreeNode;
                // Only folders whose direct parent is a ProjectTreeNode are moved; for others
                // nothing changes.
                if (parentProjectTreeNode == null) return;

                ((ItemsControl)ParentNode).Items.Remove(this);
                ((ItemsControl)ParentTree).Items.Add(this);

                // Both the parent navigation property and the foreign key are cleared before Save
                // submits the entity.
                Project.Project1 = null;
                Project.pParentID = null;
                Save();

                // The direct UPDATE also writes pParentID = null for the row with this pID, passed
                // as the {0} argument, after the entity has been saved.
                string query = @"
Update      Projects
Set         pParentID = null
where       pID = {0}";
                Connection.Context.ExecuteCommand(query, Project.pID);

            }
            catch (System.Exception e)
            {
                System.Converter.WriteToLog(() => e.ToString());
            }
        }

        /// <summary>
        /// Marks the new node locked when any SourceControl row for this project exists, whoever
        /// owns it, then builds a non-link node.
        /// </summary>
        private ProjectTreeNode CreateProject(Project project, DRABETROTreeViewItem node, bool loadChildren)
        {
            bool isLock = false;
            if (Connection.Context.SourceControls
                .Any(sc => sc.scDataID == project.pID))
                isLock = true;

            return CreateProject(project, node, false, isLock, loadChildren);
        }

        private ProjectTreeNode CreateProject(Project project, DRABETROTreeViewItem node, bool isLink, bool isLock, bool loadChildren)
        {
            ProjectTreeNode projectTreeNode = null;
            
            // A default folder creates default children and an ordinary folder ordinary ones; a
            // null plugin is passed and the tree comes from this node.
            if (this is ProjectTreeNodeDefault) projectTreeNode = new ProjectTreeNodeDefault(node as TreeNode, project, null, ParentTree);
            else projectTreeNode = new ProjectTreeNode(node as TreeNode, project, null, ParentTree);
            
            // Child folders share this node's ContextMenu instance, which is why
            // OnContextMenuOpening recomputes visibility on every opening.
            projectTreeNode.ContextMenu = this.ContextMenu;
            
            if (isLink)
                projectTreeNode.Node_IsLink = isLink;

            if (isLock)
                projectTreeNode.Node_IsLock = isLock;

            // check if already exists
            foreach (TreeNode child in node.Items)
            {
                // Duplicates are detected by ID after the new node is built; the existing child is
                // returned and the new node is never inserted.
                if (child.ID == projectTreeNode.ID)
                {
                    DebugOnlyBase.Break();
                    return child as ProjectTreeNode;
                }
            }

            // add to parent
            node.Insert(projectTreeNode);

            if (loadChildren  && projectTreeNode != null)
            {
                // NodesToDo is a static counter on DRABETROTreeViewItem, raised once for each
                // child that is asked to load its children.
                DRABETROTreeViewItem.NodesToDo++;
                projectTreeNode.Populate(loadChildren);
            }

            return projectTreeNode;
        }

        /// <summary>
        /// Adds a UnitDefaultTreeNode for the project with the shared context menu, without the
        /// duplicate check or child loading of the other overloads.
        /// </summary>
        void CreateProject(Project project, DRABETROTreeViewItem node)
        {
            UnitDefaultTreeNode projectTreeNode = new UnitDefaultTreeNode(node as TreeNode, project, null);
            projectTreeNode.ContextMenu = this.ContextMenu;
            node.Insert(projectTreeNode);
        }

        void project_Addition(object sender, EventArgs e)
        {
            // BeginInvoke queues the reload on CalculatorBase's dispatcher and returns at once, so
            // the handler does not wait for the reload.
            CalculatorBase.Dispatcher.BeginInvoke(new Action(() =>
            {
                projectAddition();
            }));
        }

        void projectAddition()
        {
            // Nodes that are not loaded yet are not reloaded when their project reports an
            // addition.
            if (!IsNodeLoaded) return;

            Reload();
        }

        /// <summary>
        /// Check if Defaults folder
        /// </summary>
        bool IsDefaultsFolder(DRABETROTreeViewItem node)
        {
            // Matches either the literal "Defaults" or its localised form, so the check works in
            // both languages.
            string text = node.Header.ToString();
            if (text == "Defaults" || text == International.LocalisedWithComment("Defaults", "Folder"))
                return true;

            return false;
        }

        bool IsRecentFolder(DRABETROTreeViewItem node)
        {
            string text = node.Header.ToString();
            // Same two-way test as IsDefaultsFolder, for the literal "Recent" and its localised
            // form.
            if (text == "Recent" || text == International.LocalisedWithComment("Recent", "Folder"))
                return true;

            return false;
        }

        /// <summary>
        /// Permission id checked in IsValidDropTarget; when the current user has it marked hidden,
        /// no drop is allowed.
        /// </summary>
        public Guid CanDropOnFoldersPermissionID = new Guid("144DF7DC-594F-4959-BFB3-A415D48C787C");

        public override bool IsValidDropTarget(DRABETROTreeViewItem node)
        {
            // Trash is matched exactly with the trash project name, while "Defaults" and "Recent"
            // are matched case-insensitively, and any match refuses the drop.
            if (node.Header != null)
            {
                var text = node.Header.ToString();

                if (text == Project._Trash_Project_Name_)
                    return false;
                if (text.IsEquivalentTo("Defaults", StringComparison.InvariantCultureIgnoreCase))
                    return false;
                if (text.IsEquivalentTo("Recent", StringComparison.InvariantCultureIgnoreCase))
                    return false;
            }

            // Refuses node when IsParentOfThis or IsChildrenOfThis report it as related to this
            // folder.
            if (IsParentOfThis(node))
                return false;

            if (IsChildrenOfThis(node))
                return false;

            // Comparing with true treats a null answer as not hidden, so unset permissions do not
            // block the drop.
            if (Connection.CurrentUser.IsHidden(CanDropOnFoldersPermissionID) == true)
                return false;

            if (Connection.CurrentUser.IsReadOnly(Shared.MenusAndTabsPermissions.NEW_FOLDER) == true || Connection.CurrentUser.IsHidden(Shared.MenusAndTabsPermissions.NEW_FOLDER) == true)
                return false;

            // A default folder accepts default folders, appraisals and DefaultTenureTreeNodes.
            if (this is ProjectTreeNodeDefault)
            {
                return (node is ProjectTreeNodeDefault || node is Landscape.ProVal.AppraisalTreeNode) ||
                    node is Landscape.ProVal.DefaultTenureTreeNode; // can paste a scheme to a unit default folder
            }

            // Other folders accept ordinary folders, appraisals and consolidated appraisals, but
            // never a default folder.
            return (node is ProjectTreeNode || node is Landscape.ProVal.AppraisalTreeNode || node is Landscape.ProVal.ConsolidatedAppraisalTreeNode) && !(node is ProjectTreeNodeDefault); // do not copy sheme to tenure default folder
        }

        /// <summary>
        /// Add a node to the folder
        /// </summary>
        public override void AddItem(DRABETROTreeViewItem node)
        {
            // Pending changes are saved before the node is inserted and its data changed, and
            // saved again at the end of the method.
            Save();
            base.Insert(node);

            if (node is ProjectTreeNode)
            {
                var treenode = node as ProjectTreeNode;
                var project = treenode.Project;
                // A folder without a Project returns here, already inserted in the tree but before
                // the final Save and log.
                if (project == null) return;

                // CopySecurity receives this folder's pID first and the moved folder's pID second.
                this.CopySecurity(this.Project.pID, treenode.Project.pID);

                // Setting the parent navigation property moves the folder in the data, and
                // ParentNode keeps the tree structure in step.
                project.Project1 = Project;
                treenode.ParentNode = this;
            }
            else if (node is Landscape.ProVal.AppraisalTreeNode)
            {
                var treenode = node as Landscape.ProVal.AppraisalTreeNode;

                var app = treenode.Appraisal as Appraisal;
                if (app == null) return;

                // IsADefaultFolder also checks ancestors, so dropping a normal appraisal into a
                // subfolder of a default folder makes it a default with the Template image; a
                // default appraisal dropped into an ordinary folder loses the flag and gets the
                // File image.
                if (this.IsADefaultFolder(this))
                {
                    app.aIsDefault = true;
                    treenode.SetImage(ImageTypes.Template);
                }
                else if (app.aIsDefault)
                {
                    app.aIsDefault = false;
                    treenode.SetImage(ImageTypes.File);
                }

                app.Project = this.Project;

                (node as Landscape.ProVal.AppraisalTreeNode).ParentNode = this;

                // The appraisal is also looked up on the context by aID and its aProjectID set, so
                // the row's project id changes as well as the Project reference on app.
                var appraisal = Connection.Context.Appraisals.SingleEntity(a => a.aID == app.aID);
                if (appraisal != null) appraisal.aProjectID = Project.pID;

                this.CopySecurity(this.Project.pID, treenode.Appraisal.aID);
            }
            else if (node is Landscape.ProVal.DefaultTenureTreeNode)
            {
                var treenode = node as Landscape.ProVal.DefaultTenureTreeNode;

                // Tenure nodes without a tenure or without an AppraisalID return here, after
                // insertion but without any data change.
                var tenure = treenode.Tenure;
                if (tenure == null) return;
                if (!tenure.AppraisalID.HasValue) return;


                (node as Landscape.ProVal.DefaultTenureTreeNode).ParentNode = this;
                // The appraisal behind the tenure is looked up by AppraisalID and given this
                // folder's Project.
                var appraisal = Connection.Context.Appraisals.SingleEntity(a => a.aID == tenure.AppraisalID);
                if (appraisal != null) appraisal.Project = this.Project;

                this.CopySecurity(this.Project.pID, tenure.AppraisalID.Value);
            }
            else if (node is Landscape.ProVal.ConsolidatedAppraisalTreeNode)
            {
                var treenode = node as Landscape.ProVal.ConsolidatedAppraisalTreeNode;
                var app = treenode.Appraisal;
                if (app == null) return;

                // Consolidated appraisals are moved through SetProject and then get the same
                // aProjectID update and security copy as ordinary appraisals.
                app.SetProject(Project);
                treenode.ParentNode = this;

                var appraisal = Connection.Context.Appraisals.SingleEntity(a => a.aID == app.aID);
                if (appraisal != null) appraisal.aProjectID = Project.pID;

                this.CopySecurity(this.Project.pID, treenode.Appraisal.aID);
            }

            // The log messages are built inside lambdas passed to WriteToLog.
            Save();
            if (node is Landscape.ProVal.AppraisalTreeNode) System.Converter.WriteToLog(() => string.Format("Appraisal '{0}' has been added to '{1}' project by '{2}'", (node as AppraisalTreeNode).Appraisal.Name, this.Project.pName, Connection.CurrentUser.uName));
            else if (node is ProjectTreeNode) System.Converter.WriteToLog(() => string.Format("Project '{0}' has been added to '{1}' project by '{2}'", (node as ProjectTreeNode).Project.pName, this.Project.pName, Connection.CurrentUser.uName));
            else if (node is Landscape.ProVal.DefaultTenureTreeNode) System.Converter.WriteToLog(() => string.Format("Unit '{0}' has been added to '{1}' project by '{2}'", (node as DefaultTenureTreeNode).Tenure.DwellingDescription.GetValue(), this.Project.pName, Connection.CurrentUser.uName));

            // assume all ok as business rules already tested
        }

        /// <summary>
        /// Remove a node from the folder
        /// </summary>
        public override bool RemoveItem(DRABETROTreeViewItem nodeToRemove, DRABETROTreeViewItem newParent)
        {
            // When the new parent is a consolidated appraisal, this folder reports success without
            // removing the node or saving.
            if (!(newParent is Landscape.ProVal.ConsolidatedAppraisalTreeNode))
            {
                Save();
                // Read-only on either this folder or the moved node stops the removal; returning
                // false tells the caller nothing was removed, and the user is told the item was
                // copied instead of moved.
                if (this.Node_IsReadOnly || ((nodeToRemove is Landscape.Plugin.TreeNode) && (nodeToRemove as Landscape.Plugin.TreeNode).Node_IsReadOnly))
                {
                    string message = string.Format("{0} has been copied (not moved) because it is read only", nodeToRemove);
                    System.Converter.WriteToLog(() => message);
                    _.MessageBox.Show(message);
                    return false;
                }

                // Only the visual child is removed here; the data side of the move is done by the
                // receiving folder's AddItem.
                Items.Remove(nodeToRemove);

                Save();
                if (nodeToRemove is Landscape.ProVal.AppraisalTreeNode) System.Converter.WriteToLog(() => string.Format("Appraisal '{0}' has been removed from '{1}' project by '{2}'", (nodeToRemove as AppraisalTreeNode).Appraisal.Name, this.Project.pName, Connection.CurrentUser.uName));
                else if (nodeToRemove is ProjectTreeNode) System.Converter.WriteToLog(() => string.Format("Project '{0}' has been removed from '{1}' project by '{2}'", (nodeToRemove as ProjectTreeNode).Project.pName, this.Project.pName, Connection.CurrentUser.uName));
                else if (nodeToRemove is Landscape.ProVal.DefaultTenureTreeNode) System.Converter.WriteToLog(() => string.Format("Unit '{0}' has been removed from '{1}' project by '{2}'", (nodeToRemove as DefaultTenureTreeNode).Tenure.DwellingDescription.GetValue(), this.Project.pName, Connection.CurrentUser.uName));

                return true;
            } else
                return true;
        }

        /// <summary>
        /// Copy a node and its children into the folder
        /// </summary>
        public override void CopyItem(DRABETROTreeViewItem node)
        {
            // Pending changes are saved before copying, and the copy is saved again after the
            // plugins have added it to the tree.
            Save();
            if (node is ProjectTreeNode)
            {
                var treenode = node as ProjectTreeNode;


                var project = treenode.Project;
                if (project == null) return;

                // The folder is cloned under this folder's Project and added with CreateProject,
                // which also checks its lock state; loadChildren is false, so only the folder node
                // is added.
                var copy = project.Clone(this.Project, Connection.Context);
                var tn = CreateProject(copy, this, false);
            }
            else if (node is Landscape.ProVal.AppraisalTreeNode)
            {
                Landscape.ProVal.AppraisalTreeNode appraisalTreeNode = node as Landscape.ProVal.AppraisalTreeNode;
                Appraisal appraisal = appraisalTreeNode.Appraisal as Appraisal;
                if (appraisal == null) return;

                Appraisal copy = null;

                // Copying into a default folder reuses an appraisal that is already a default and
                // creates a new default template from any other.
                if (this is ProjectTreeNodeDefault)
                {
                    // can copy to defaults folder
                    if (appraisal.aIsDefault)
                        copy = appraisal;
                    else
                    {
                        // copy from project folder to tenure defaults folder - generates a new tenure default template for seeding data
                        copy = Landscape.ProVal.Plugin.Instance.CreateTemplate(appraisal, Project);
                        copy.aIsDefault = true;
                    }
                }
                else if (appraisalTreeNode.ParentNode is ProjectTreeNodeDefault)
                {
                    // creating new appraisal from template
                    copy = CreateFromTemplate(appraisal, Project);
                }
                else
                {
                    // Any other copy is cloned into this folder's Project, so "Site A" becomes
                    // "Site A (copy)".
                    copy = appraisal.Clone($"{appraisal.Name} (copy)", Project, true);
                }

                // Each loaded plugin gets the chance to add a tree node for the copy.
                foreach (IPlugin plugin in AppWindow.Plugins)
                    plugin.Populate(this, copy, false);
            }
            else if (node is Landscape.ProVal.ConsolidatedAppraisalTreeNode)
            {
                // cannot copy consolidated appraisal !
                DebugOnlyBase.Break();
            }

            Save();
            if (node is Landscape.ProVal.AppraisalTreeNode) System.Converter.WriteToLog(() => string.Format("Appraisal '{0}' has been copied to '{1}' project by '{2}'", (node as AppraisalTreeNode).Appraisal.Name, this.Project.pName, Connection.CurrentUser.uName));
            else if (node is ProjectTreeNode) System.Converter.WriteToLog(() => string.Format("Project '{0}' has been copied to '{1}' project by '{2}'", (node as ProjectTreeNode).Project.pName, this.Project.pName, Connection.CurrentUser.uName));
            else if (node is Landscape.ProVal.DefaultTenureTreeNode) System.Converter.WriteToLog(() => string.Format("Unit '{0}' has been copied to '{1}' project by '{2}'", (node as DefaultTenureTreeNode).Tenure.DwellingDescription.GetValue(), this.Project.pName, Connection.CurrentUser.uName));
        }

        private Appraisal CreateFromTemplate(Appraisal template, Project project)
        {
            // The name combines the template name with "Template" replaced by "Appraisal", today's
            // short date and the user's name, so "Flat Template" gives "New Flat Appraisal", the
            // date, then the user name in brackets.
            string name = string.Format(
                International.LocalisedWithComment("New {0} {1} ({2})", "Default name for a new apraisal from a template: 0=template name, 1=date, 2=user"),
                template.aName.Replace("Template", "Appraisal"),
                DateTime.Today.ToShortDateString(),
                Connection.CurrentUser.uName);

            // Made unique within the target project before cloning, so two copies made on the same
            // day by the same user get a " (1)" suffix and so on.
            name = GetUniqueName(name, project);

            // start with template as the base for the new appraisal from folder / template menu and not instance
            var copy = template.Clone(name, project, false, true);
            // The copy is turned into an ordinary appraisal owned by the current user and
            // remembers its template through aDefaultID.
            copy.aIsDefault = false;
            copy.aDefaultID = template.aID;
            copy.aOwnerID = Connection.CurrentUser.uID;
            copy.IsNew = true;
            
            // The changes are submitted with wait set to true before the direct UPDATE below,
            // which addresses the copy by copy.aID.
            Connection.SubmitChanges(Connection.Context, true);

            // Default unlock security
            // update the copy and not the instance...
            // using this call will only update once instead of multiple times (was using Query Linq using > 300 calls)
            // very quicksql... execute immediate... ie: no changes to field objects...

            string query = @"
Update          Appraisals
Set             aIsDefault = 0,
                aOwnerID = {0},
                aDefaultID = {1}
where           aID = {2}";
            // The UPDATE writes the same owner, template id and aIsDefault = 0 directly to the
            // copy's row.
            Connection.Context.ExecuteCommand(query, Connection.CurrentUser.uID, template.aID, copy.aID);

            return copy;
        }

        private string GetUniqueName(string name, Project currentProject)
        {
            // With no project the default project is used, so the uniqueness check always runs
            // against some folder.
            if (currentProject == null) currentProject = Connection.DefaultProject;

            // ValLS Card Name Duplication loop
            int counter = 1;
            // Names are filtered to those starting with the base name in this project, which also
            // picks up earlier numbered variants such as "name (1)".
            var allNames = Connection.Context.Appraisals.Filter(app => app.aName.StartsWith(name) && app.aProjectID == currentProject.pID).Select(app => app.aName);
            string temp = name;
            // Suffixes are tried in order; if "New X" and "New X (1)" exist, the loop returns "New
            // X (2)".
            while(allNames.Contains(temp))
            {
                temp = name + " (" + counter++ + ")";
            }

            return temp;
        }

        /// <summary>
        /// Link a node and its children into the folder
        /// </summary>
        public override void LinkItem(DRABETROTreeViewItem node)
        {
            // Like CopyItem, saves before and after; linking adds a reference to the existing item
            // without creating a new entity.
            Save();
            if (node is ProjectTreeNode)
            {
                var treenode = node as ProjectTreeNode;

                var project = treenode.Project;
                if (project == null) return;

                // A ProjectLink ties the source project to this folder, and the node is created
                // with isLink true and isLock false, which SetImage shows as an unlocked overlay.
                var link = ProjectLink.Create(project, this.Project, Connection.Context);
                var tn = CreateProject(project, this, true, false, false);
            }
            else if (node is Landscape.ProVal.AppraisalTreeNode)
            {
                var treenode = node as Landscape.ProVal.AppraisalTreeNode;
                var appraisal = treenode.Appraisal as Appraisal;
                if (appraisal == null) return;

                // Appraisals are linked through a ProjectAppraisalLink on this folder's Project.
                ProjectAppraisalLink.Create(Project, appraisal, Connection.Context);

                // Plugins add the linked appraisal to the tree only if this folder is already
                // loaded.
                if (this.IsNodeLoaded)
                {
                    foreach (IPlugin plugin in AppWindow.Plugins)
                    {
                        plugin.Populate(this, appraisal, true);
                    }
                }
            }
            else if (node is Landscape.ProVal.ConsolidatedAppraisalTreeNode)
            {
                // cannot link consolidated appraisal !
                DebugOnlyBase.Break();
            }

            Save();

            if (node is Landscape.ProVal.AppraisalTreeNode) System.Converter.WriteToLog(() => string.Format("Appraisal '{0}' has been linked to '{1}' project by '{2}'", (node as AppraisalTreeNode).Appraisal.Name, this.Project.pName, Connection.CurrentUser.uName));
            else if (node is ProjectTreeNode) System.Converter.WriteToLog(() => string.Format("Project '{0}' has been linked to '{1}' project by '{2}'", (node as ProjectTreeNode).Project.pName, this.Project.pName, Connection.CurrentUser.uName));
            else if (node is Landscape.ProVal.DefaultTenureTreeNode) System.Converter.WriteToLog(() => string.Format("Unit '{0}' has been linked from '{1}' project by '{2}'", (node as DefaultTenureTreeNode).Tenure.DwellingDescription.GetValue(), this.Project.pName, Connection.CurrentUser.uName));
        }

        /// <summary>
        /// A readonly state has been changed
        /// </summary>
        public override void IsReadOnlyChanged()
        {
        }

        /// <summary>
        /// Set the image
        /// </summary>
        public override void SetImage()
        {
            // The folder icon is always reset, and the overlay follows a fixed priority: locked
            // first, then linked, otherwise none.
            SetImage(ImageTypes.Folder);

            if (this.Node_IsLock)
            {
                this.NodeStateImage = Images.VisualBrushes.CreateBorder(ImageTypes.LockLocked, false);
                this.NodeStateImageSelected = Images.VisualBrushes.CreateBorder(ImageTypes.LockLocked, true);
            }
            else if (this.Node_IsLink)
            {
                // Linked folders are shown with the unlocked-lock overlay, which sets them apart
                // from both locked and plain folders.
                this.NodeStateImage = Images.VisualBrushes.CreateBorder(ImageTypes.LockUnLocked, false);
                this.NodeStateImageSelected = Images.VisualBrushes.CreateBorder(ImageTypes.LockUnLocked, true);
            }
            else
            {
                this.NodeStateImage = null;
                this.NodeStateImageSelected = null;
            }
        }

        /// <summary>
        /// Permanantly delete all projects and children
        /// </summary>
        public override bool DeleteAll()
        {
            //check 
            if (Project.pIsSystemFolder)
            {
                _.MessageBox.Show("System folders may not be deleted");
                return false;
            }

            if (Connection.Context.IsLocked(Project.pID))
            {
                _.MessageBox.Show("Please unlock this folder first");
                return false;
            }

            if (!Project.CanDelete)
            {
                _.MessageBox.Show(String.Format("ProVal was unable to delete {0}", Project.pName));
                return false;
            }

            bool success = false;

            // For a linked node only the ProjectLink between this project and the parent node's ID
            // is deleted, so the project itself remains under its real parent.
            if (this.Node_IsLink)
            {
                var link = Connection.Context.ProjectLinks.SingleEntity(l => l.plSourceID == Project.pID && l.plDestinationID == ParentNode.ID);
                // If no matching link is found, success stays false and false is returned without
                // a message.
                if (link != null)
                {
                    Connection.Context.DeleteOnSubmit(link);
                    success = true;
                }
            }
            else
            {
                // updated delete appraisal code
                Business.Data.Projects p = new Business.Data.Projects(Connection.Context);
                // Ordinary folders are removed through the Projects business class on the shared
                // context.
                p.DeleteProject(Project);

                success = true;
            }

            // Save runs only after a successful delete, submitting the link deletion or the
            // project deletion.
            if (success)
                Save();

            return success;
        }

        public override void DoAction(ActionInTreeEventArgs e)
        {
            // Only ImportFile is handled; the tag holds a file or directory path and the target
            // project comes from the event's item, not from this node.
            if (e.Action == TreeActionType.ImportFile)
            {
                string path = e.Tag as string;
                if (Directory.Exists(path))
                {
                    try
                    {
                        string[] files;
                        // Directory.GetFiles returns only the top-level files, so subdirectories
                        // are not imported.
                        files = Directory.GetFiles(path);
                        foreach (string filePath in files)
                            Landscape.ProVal.Plugin.Instance.ImportAppraisalFile(filePath, (e.Item as ProjectTreeNode).Project);
                    }
                    catch (Exception ex)
                    {
                        // An exception stops the loop, so files after the failing one are not
                        // imported; the error is written out and not rethrown.
                        HelperFuncs.Writeline(ex);
                    }
                }
                else
                    Landscape.ProVal.Plugin.Instance.ImportAppraisalFile(path, (e.Item as ProjectTreeNode).Project);
            }
        }

        /// <summary>
        /// Permanantly delete all projects and children without warning / comfirmation from user
        /// </summary>
        public override bool DeleteAllImmediately()
        {
            // Only the system-folder check applies here, with no lock or CanDelete check and no
            // confirmation.
            if (Project.pIsSystemFolder)
            {
                _.MessageBox.Show("System folders may not be deleted");
                return false;
            }

            Connection.Context.DeleteProjectImmediately(Project.pID);
            // After the immediate database delete the tree is told through NotifyAppraisalDeleted,
            // and the method reports success.
            NotifyActionInTree(new ActionInTreeEventArgs(this, TreeActionType.NotifyAppraisalDeleted));

            return true;
        }

        public override void Lock()
        {
            // The lock permission and system-folder checks both return silently, so nothing shows
            // the user why a lock did not happen.
            if (!Landscape.Plugin.Permissions.CanLock(this, Connection.CurrentUser.uID))
                return;

            if (Project.pIsSystemFolder) return;

            // A SourceControl row is created for the current user only when the project is not
            // locked yet and the user has no row for it; if someone else holds the lock, the node
            // is still marked locked below.
            if (!Connection.Context.IsLocked(Project.pID))
            {
                SourceControl sc = Connection.Context.SourceControls
                    .SingleEntity(s => s.scUserID == Connection.CurrentUser.uID && s.scDataID == Project.pID);

                if (sc == null)
                {
                    sc = SourceControl.Create(Connection.CurrentUser, Project.pID, DateTime.Now, true, Connection.Context);
                    Save();
                }
            }

            // Locking passes down to each direct child node, which locks its own children in turn.
            Node_IsLock = true;

            foreach (TreeNode item in Items)
                if (item != null)
                    item.Lock();

            // With a parent id, the log names the parent through Project1, the parent navigation
            // property.
            if (Project.pParentID.HasValue)
                System.Converter.WriteToLog(() => string.Format("Project '{0}' has been locked in '{1}' project by '{2}'", this.Project.pName, this.Project.Project1.pName, Connection.CurrentUser.uName));
            else
                System.Converter.WriteToLog(() => string.Format("Project '{0}' has been locked by '{1}'", this.Project.pName, Connection.CurrentUser.uName));
        }

        public override void Unlock()
        {
            if (!Landscape.Plugin.Permissions.CanLock(this, Connection.CurrentUser.uID))
                return;

            if (Project.pIsSystemFolder) return;

            // all sc rows
            foreach (SourceControl sc in Connection.Context.SourceControls
                .Filter(s => s.scUserID == Connection.CurrentUser.uID && s.scDataID == Project.pID))
                Connection.Context.DeleteOnSubmit(sc);

            Save();

            // The node is marked unlocked and each child is unlocked, even though other users'
            // rows may still make IsLocked report the project as locked.
            Node_IsLock = false;

            foreach (TreeNode item in Items)
            {
                if (item != null)
                    item.Unlock();
            }

            if (Project.pParentID.HasValue)
                System.Converter.WriteToLog(() => string.Format("Project '{0}' has been unlocked in '{1}' project by '{2}'", this.Project.pName, this.Project.Project1.pName, Connection.CurrentUser.uName));
            else
                System.Converter.WriteToLog(() => string.Format("Project '{0}' has been unlocked by '{1}'", this.Project.pName, Connection.CurrentUser.uName));
        }

        public override void Save()
        {
            // The default save does not wait; use Save(true) to submit with waiting.
            Save(false);
        }

        public void Save(bool wait)
        {
            // Submits the shared Connection.Context, so pending changes made anywhere on that
            // context, not just this folder's, are written.
            Connection.SubmitChanges(Connection.Context, wait);
        }

    }
}
