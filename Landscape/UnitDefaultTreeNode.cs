/*
 * Shows one project as a unit-default folder in the tree. Its text is two-way bound to the
 * project's name, and it reloads when the project raises Addition after the node has loaded. Drop
 * callbacks first check what may land here, then move, copy or link the dropped project or
 * appraisal. Most paths finish with Save, which submits through the shared Connection.Context.
 * Populate adds no children itself: children come from the drop callbacks, CreateProject and
 * plugins.
 */
using System;
using Landscape.Data;
using LandscapeHelper;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;

namespace Landscape
{
    public class UnitDefaultTreeNode : ProVal.ProValTreeNode, Plugin.IDefault
    {
        #region Constructors

        /// <summary>
        /// The parent must be a non-null DRABETROTreeViewItem, because the base call casts it to
        /// read ParentTree. The project's pName and pID go to the base constructor.
        /// </summary>
        public UnitDefaultTreeNode(Plugin.TreeNode parent, Data.Project project, Plugin.IPlugin plugin)
            : base(parent, project.pName, project.pID, plugin, ((MibeTo.DRABETROTreeViewItem)parent).ParentTree)
        {
            // Because the binding is TwoWay, renaming the node's Text writes the new value into
            // project.pName.
            SetBinding(TextProperty, new System.Windows.Data.Binding()
            {
                Path = new PropertyPath(nameof(project.pName)),
                Source = project,
                Mode = System.Windows.Data.BindingMode.TwoWay
            });

            Project = project;

            Tag = project;

            // System folders get the folder icon. Otherwise the blue block is used, but only when
            // no image has been set yet.
            if (Project.pIsSystemFolder)
                SetImage(Images.ImageTypes.LSFolder);
            else if (NodeImage == null)
                SetImage(Images.ImageTypes.LSBlueBlock);

            // Ties this node to the project's Addition event; the handler acts only once the node
            // is loaded.
            project.Addition += project_Addition;

            // Gives UI automation a predictable id: "UnitDefault_" followed by the project's pID.
            SetValue(AutomationProperties.AutomationIdProperty, string.Format("UnitDefault_{0}", project.pID));
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// This property is private, yet AddItem, CopyItem and LinkItem read it on other
        /// UnitDefaultTreeNode instances. C# allows that within the same class.
        /// </summary>
        private Data.Project Project { get; set; }

        public bool CanDelete
        {
            get { return Project.CanDelete; }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Adds nothing. CreateProject still calls it when loadChildren is true, and it returns at
        /// once.
        /// </summary>
        public override void Populate(bool loadChildren)
        {

        }

        /// <summary>
        /// The base handler runs first, and this then overrides visibility by item name. Items
        /// whose names are not matched keep whatever visibility they already had.
        /// </summary>
        protected override void OnContextMenuOpening(ContextMenuEventArgs e)
        {
            base.OnContextMenuOpening(e);

            // A node built without a menu skips the adjustment.
            if (ContextMenu == null) return;

            // Every entry in the menu must be a MenuItem, because the foreach casts each item.
            foreach (MenuItem item in ContextMenu.Items)
            {
                if (item.Name == "ctxOrganisation")
                    item.Visibility = Visibility.Collapsed;

                else if (item.Name == "ctxScheme")
                    item.Visibility = Visibility.Collapsed;

                else if (item.Name == "ctxProject")
                    item.Visibility = Visibility.Collapsed;

                else if (item.Name == "ctxFolder")
                    item.Visibility = Visibility.Collapsed;

                else if (item.Name == "ctxRefresh")
                    item.Visibility = Visibility.Visible;

                else if (item.Name == "ctxRename")
                    item.Visibility = Visibility.Visible;

                else if (item.Name == "ctxDelete")
                {
                    // Re-evaluated each time the menu opens, so a change of current user shows up
                    // on the next open.
                    if (Landscape.Data.Connection.CurrentUser.IsReadOnlyUser)
                        item.Visibility = Visibility.Collapsed;
                    else
                        item.Visibility = Visibility.Visible;
                }

                else if (item.Name == "ctxProperties")
                    item.Visibility = Visibility.Visible;

                else if (item.Name == "ctxLock")
                    item.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Creates a plain child that is neither linked nor locked.
        /// </summary>
        private void CreateProject(Data.Project project, MibeTo.DRABETROTreeViewItem node, bool loadChildren)
        {
            this.CreateProject( project, node, false, false, loadChildren );
        }

        /// <summary>
        /// The new node shares this node's context menu and has no plugin. The link and lock flags
        /// are set only when true and before Insert, so the node enters the tree already flagged.
        /// </summary>
        private void CreateProject( Data.Project project, MibeTo.DRABETROTreeViewItem node, bool isLink, bool isLock, bool loadChildren )
        {
            // node must also be a Plugin.TreeNode. Otherwise the as-cast gives null, and the
            // constructor fails when it reads ParentTree.
            UnitDefaultTreeNode newNode = new UnitDefaultTreeNode( node as Plugin.TreeNode, project, null );
            newNode.ContextMenu = this.ContextMenu;

            if( isLink )
                newNode.Node_IsLink = isLink;

            if( isLock )
                newNode.Node_IsLock = isLock;

            node.Insert( newNode );

            if (loadChildren)
            {
                // Counts the new node in the static NodesToDo counter, shared by all tree items,
                // before populating it.
                MibeTo.DRABETROTreeViewItem.NodesToDo++;
                newNode.Populate(loadChildren);
            }
        }

        private void project_Addition(object sender, EventArgs e)
        {
            // Additions are ignored until the node has loaded; after that, each one triggers a
            // full Reload.
            if ( !IsNodeLoaded )
                return;

            this.Reload();
        }

        #endregion Methods

        #region IComponentNode Members

        public override bool IsValidDropTarget(MibeTo.DRABETROTreeViewItem node)
        {
            // The relation check comes first, so even an accepted node type is refused when
            // IsParentOfThis or IsChildrenOfThis holds.
            bool isInvalidDrop = IsParentOfThis(node) || IsChildrenOfThis(node);

            if (isInvalidDrop)
                return false;

            if (node is ProVal.DefaultTenureTreeNode || node is UnitDefaultTreeNode)
                return true;

            return false;
        }

        /// <summary>
        /// Inserts the dropped node into the tree first, then records the move in the data. A unit
        /// default gets this project as Project1, and a tenure's appraisal moves to this project.
        /// If the node has no project or tenure, the method returns after the insert and nothing is
        /// saved.
        /// </summary>
        public override void AddItem(MibeTo.DRABETROTreeViewItem node)
        {
            Insert(node);

            if( node is UnitDefaultTreeNode )
            {
                UnitDefaultTreeNode defaultStandardNode = node as UnitDefaultTreeNode;
                Data.Project defaultStandard = defaultStandardNode.Project;

                if( defaultStandard == null )
                    return;

                defaultStandard.Project1 = Project;
            }
            else if( node is ProVal.DefaultTenureTreeNode )
            {
                ProVal.DefaultTenureTreeNode defaultStandardNode = node as ProVal.DefaultTenureTreeNode;
                var defaultStandard = defaultStandardNode.Tenure;
                
                if( defaultStandard == null )
                    return;

                // Maps the tenure's ID to its appraisal's ID. The ID is cast to Guid, so it must
                // hold a Guid.
                Guid appraisalID = ProValLS.BusinessRules.cUnitType.TenureAppraisalIDs[(Guid)defaultStandardNode.Tenure.ID];
                var appraisal = Landscape.Data.Connection.Context.Appraisals.SingleEntity( a => a.aID == appraisalID );
                appraisal.aProjectID = this.Project.pID;
            }

            Save();
        }

        public override bool RemoveItem(MibeTo.DRABETROTreeViewItem nodeToRemove, MibeTo.DRABETROTreeViewItem newParent)
        {
            // Refuses a move onto a consolidated appraisal and leaves the node here. Any other
            // move removes the node and saves, then returns true.
            if( newParent is ProVal.ConsolidatedAppraisalTreeNode )
                return false;

            Items.Remove(nodeToRemove);

            Save();

            return true;
        }

        public override void CopyItem(MibeTo.DRABETROTreeViewItem node)
        {
            // A unit default is cloned under this project and shown without loading children. A
            // consolidated appraisal is not copied. Save runs at the end unless a branch returned
            // early, and it also runs when the node matches no branch.
            if (node is UnitDefaultTreeNode)
            {
                UnitDefaultTreeNode defaultStandardNode = node as UnitDefaultTreeNode;
                Data.Project defaultStandard = defaultStandardNode.Project;

                if (defaultStandard == null)
                    return;

                Data.Project copyOfDefaultStandard = defaultStandard.Clone(this.Project, Landscape.Data.Connection.Context);
                this.CreateProject(copyOfDefaultStandard, this, false);
            }
            else if( node is ProVal.AppraisalTreeNode )
            {
                ProVal.AppraisalTreeNode appraisalNode = node as ProVal.AppraisalTreeNode;
                Interfaces.IEditableAppraisal appraisal = appraisalNode.Appraisal;
                
                if( appraisal == null )
                    return;

                // The copy is named from the original with " (copy)" appended, e.g. "Block A"
                // becomes "Block A (copy)". Each plugin is then given the clone to populate under
                // this node.
                Interfaces.IEditableAppraisal newAppraisal = appraisal.Clone( string.Format( "{0} (copy)", appraisal.Name ) );

                foreach( Plugin.IPlugin plugin in AppWindow.Plugins )
                    plugin.Populate( this, newAppraisal, false );

            }
            else if (node is ProVal.ConsolidatedAppraisalTreeNode)
            {
                DebugOnly.Break();
            }
            Save();
        }

        public override void LinkItem(MibeTo.DRABETROTreeViewItem node)
        {
            // Linking keeps the original in place and records a link instead. A unit default gets
            // a ProjectLink from it to this project, plus a new child flagged as a link.
            if (node is UnitDefaultTreeNode)
            {
                UnitDefaultTreeNode defaultStandardNode = node as UnitDefaultTreeNode;
                Data.Project defaultStandard = defaultStandardNode.Project;

                if (defaultStandard == null)
                    return;

                Landscape.Data.ProjectLink.Create(defaultStandard, this.Project, Landscape.Data.Connection.Context);
                this.CreateProject(defaultStandard, this, true, false, false);
            }
            else if( node is ProVal.AppraisalTreeNode )
            {
                ProVal.AppraisalTreeNode appraisalNode = node as ProVal.AppraisalTreeNode;
                Data.Appraisal appraisal = appraisalNode.Appraisal as Data.Appraisal;
                
                if( appraisal == null )
                    return;

                Landscape.Data.ProjectAppraisalLink.Create(this.Project, appraisal, Landscape.Data.Connection.Context);

                // An unloaded node skips the plugin step, but the ProjectAppraisalLink is still
                // created and saved.
                if( IsNodeLoaded )
                {
                    foreach( Plugin.IPlugin plugin in AppWindow.Plugins )
                    {
                        plugin.Populate( this, appraisal, true );
                    }
                }
            }
            else if( node is ProVal.ConsolidatedAppraisalTreeNode )
            {
                DebugOnly.Break();
            }
            Save();
        }

        public override void IsReadOnlyChanged()
        {
        }

        /// <summary>
        /// Passes e.Item to every plugin's AddNode, with this node as the target.
        /// </summary>
        public override void DoAction(Plugin.ActionInTreeEventArgs e)
        {
            foreach (Plugin.IPlugin plugin in AppWindow.Plugins)
            {
                plugin.AddNode(this, e.Item);
            }
        }

        /// <summary>
        /// The base icon is always the blue block. The overlay shows the lock ahead of the link
        /// when both flags are set, and is cleared when neither is set. Each overlay has a normal
        /// and a selected brush.
        /// </summary>
        public override void SetImage()
        {
            SetImage(Images.ImageTypes.LSBlueBlock);

            if (Node_IsLock)
            {
                NodeStateImage = Images.VisualBrushes.CreateBorder(Images.ImageTypes.LSBlueBlockLock16, false);
                NodeStateImageSelected = Images.VisualBrushes.CreateBorder(Images.ImageTypes.LSBlueBlockLock16, true);
            }
            else if (Node_IsLink)
            {
                NodeStateImage = Images.VisualBrushes.CreateBorder(Images.ImageTypes.LSBlueBlockLink16, false);
                NodeStateImageSelected = Images.VisualBrushes.CreateBorder(Images.ImageTypes.LSBlueBlockLink16, true);
            }
            else
            {
                NodeStateImage = null;
                NodeStateImageSelected = null;
            }
        }

        public override bool DeleteAll()
        {
            bool modified = false;

            // A linked node removes only the ProjectLink whose source is this project and whose
            // destination is the parent's ID; the project itself stays. If no such link exists,
            // nothing is deleted, nothing is saved, and the method returns false.
            if (Node_IsLink)
            {
                Data.ProjectLink projectLink = LandscapeHelper.Helper.GetFirst(Landscape.Data.Connection.Context.ProjectLinks.Filter(pl => pl.plSourceID == Project.pID && pl.plDestinationID == ParentNode.ID));

                if (projectLink != null)
                {
                    Landscape.Data.Connection.Context.DeleteOnSubmit(projectLink);
                    modified = true;
                }
            }
            else
            {
                // An unlinked node deletes the project itself through Business.Data.Projects and
                // always counts as modified.
                Business.Data.Projects projects = new Business.Data.Projects( Landscape.Data.Connection.Context );
                projects.DeleteProject(Project);
                modified = true;
            }

            if (modified)
                Save();

            return modified;
        }

        public override void Lock()
        {

        }

        public override void Unlock()
        {

        }

        /// <summary>
        /// Every save path in this class goes through this one call on the shared
        /// Connection.Context.
        /// </summary>
        public override void Save()
        {
            Landscape.Data.Connection.SubmitChanges( Landscape.Data.Connection.Context, false );
        }

        #endregion IComponentNode Members
    }
}
