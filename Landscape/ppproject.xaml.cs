/*
 * Hosts a project-hierarchy tree view backed by a ProjectsCollection. The constructor configures
 * the tree, hands it the collection's type mapping and project list, and subscribes to its
 * selection, item-change and context-menu events. Selecting an item looks up the matching project
 * as CurrentSelection, which Add uses as the parent and Delete as the target. Moving an item to a
 * new parent by drag and drop is written back through changeParent, and the tree is then refreshed
 * from the collection. IClose.Close saves when the host closes the document, while unloading
 * disposes the collection and asks, once, whether to save pending changes.
 */
using System.Windows.Controls;
using Landscape.Plugin;
using System.Windows;
using Landscape.Business.Data;
using System;
using Landscape;
using LandscapeHelper;
using System.ComponentModel;

namespace Landscape
{
    //this page contains advanced projects administration so that this plugin could be an assessment 
    //or rental plugin. 
    //This is a prototype version which only contains managing projects hierarchy (add, remove, move).

    /// <summary>
    /// Interaction logic for ppproject.xaml
    /// </summary>
    public partial class PPProject : UserControl, IClose
    {
        //Hold all projects (used for the treeview)
        private ProjectsCollection ProjectsCol;

        public PPProject()
        {
            InitializeComponent();

            // The collection is created before the tree is configured, because the tree takes its
            // TypesMapping and Projects from it.
            this.ProjectsCol = new ProjectsCollection();
            ProjectsCol.PropertyChanged += new PropertyChangedEventHandler(ProjectsCol_PropertyChanged);

            tvProjects.IsCheckBoxVisible = false;
            tvProjects.IsImageVisible = true;
            tvProjects.IsEditable = false;      //for in-line direct editing
            tvProjects.ShowDragAdorner = true;  //show projects items labels when dragging items
            tvProjects.DragAdornerOpacity = 0.7;
            tvProjects.AllowDragDrop = true;

            tvProjects.IsButtonsPanelVisible = true;

            tvProjects.TypesMapping = ProjectsCol.TypesMapping;
            tvProjects.TreeData = ProjectsCol.Projects;

            //events from treeview
            tvProjects.SelectedItemChanged += new RoutedPropertyChangedEventHandler<object>(tvProjects_SelectedItemChanged);
            tvProjects.TreeItemColPropertyChanged += new TreeItemColPropertyChangedEventHandler(tvProjects_PropertyChanged);
            tvProjects.PPTreeViewContextMenuClicked += new PPTreeViewContextMenuClickEventHandler(tvProjects_PPTreeViewContextMenuClicked);
        }
        /// <summary>
        /// A dependency property lets bindings observe the selected project; null means no project
        /// is selected.
        /// </summary>
        public static readonly DependencyProperty CurrentSelectionProperty = DependencyProperty.Register("CurrentSelection", typeof(PPProjects), typeof(PPProject), new UIPropertyMetadata(null));
        private PPProjects CurrentSelection
        {
            get
            {
                return (PPProjects)GetValue(CurrentSelectionProperty);
            }
            set
            {
                SetValue(CurrentSelectionProperty, value);
            }
        }

        //check whether data has been changed
        public static readonly DependencyProperty ContextHasChangesProperty =
       DependencyProperty.Register("ContextHasChanges", typeof(bool), typeof(PPProject), new UIPropertyMetadata(false));
        bool ContextHasChanges
        {
            get
            {
                // The getter first copies ProjectsCol.HasChanges into the property, so the stored
                // value is only current right after the getter runs.
                SetValue(ContextHasChangesProperty, ProjectsCol.HasChanges);
                return (bool)GetValue(ContextHasChangesProperty);
            }
        }       

        #region tvProjects events
        private void tvProjects_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // An item whose ID is Guid.Empty has no backing project, so the selection becomes
            // null; a later Add then creates a top-level project.
            var tic = (TreeItemCol)e.NewValue;
            if (tic != null && tic.ID != Guid.Empty)
                CurrentSelection = ProjectsCol.GetPPProject(tic.ID);
            else
                CurrentSelection = null;
        }

        private void tvProjects_PropertyChanged(object sender, TreeItemColPropertyChangedEventArgs e)
        {
            //items in the tv can be move to another source, code below send any changes to source
            bool refresh = false;

            switch (e.PropertyName)
            {
                case "Name":
                    break;
                case "Parent":      //projects tree changed through tv drag and drop
                    //update source
                    refresh = true;
                    // Writes the move back to the collection using the item's new parent ID; the
                    // refresh below rebuilds the tree from the updated data.
                    ProjectsCol.changeParent(e.TreeItemCol.ID, e.TreeItemCol.Parent.ID);
                    break;
                case "Childs":
                    break;
                case "Children":
                    break;
                case "IsChecked":
                    break;
            }

            if (refresh == true)
                Refresh();
        }

        private void tvProjects_PPTreeViewContextMenuClicked(object sender, PPTreeViewContextMenuClickEventArgs e)
        {
            // Add and Remove reuse the button handlers; Edit has no action.
            switch (e.MenuClicked)
            {
                case PPTreeViewMenuItems.Add:
                    btnAdd_Click(sender, new RoutedEventArgs());
                    break;
                case PPTreeViewMenuItems.Edit:
                    break;
                case PPTreeViewMenuItems.Refresh:
                    Refresh();
                    break;
                case PPTreeViewMenuItems.Remove:
                    btnDelete_Click(sender, new RoutedEventArgs());
                    break;
            }
        }
        #endregion

        #region button events
       private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            Converter.WriteToLog(() => string.Format("{0}.{1} clicked", this, "btnAdd"));

            // Without a selection, Guid.Empty is used as the parent, so the new project is created
            // at the top level.
            Guid parentProject;  //if current selection is null Guid.empty will be assigned to parent
            if (CurrentSelection != null)
                parentProject = CurrentSelection.data.pID;
            else
               parentProject = Guid.Empty;     

            // The new project's pID is passed to Refresh, so the tree selects it after rebuilding.
            Refresh(ProjectsCol.CreateProject(SelleRia.International.LocalisedWithComment("New Project", "Default name for a new project/folder"), parentProject).pID); //add and refresh the projects hierarchy
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            Converter.WriteToLog(() => string.Format("{0}.{1} clicked", this, "btnDelete"));
            // Delete does nothing when no project is selected.
            if (CurrentSelection == null)
                return;
            ProjectsCol.DeleteProject(CurrentSelection.data); //delete and refresh the projects hierarchy
            Refresh();
        }       

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Converter.WriteToLog(()=>string.Format("{0}.{1} clicked", this, "btnCancel"));

            //close the document that contains this UserControl
            var host = Extenders.GetHost(this);
            
            host.CloseCurrentDocument(false);
        }
       
        #endregion

        #region IClose events

        /// <summary>
        /// Close is called before document closing (UserControl document framework)
        /// </summary>
        void IClose.Close()
        {
            // Saves without asking, unlike the unload path.
            Save();
        }
        #endregion

        #region others events
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Unloading calls the private Close, not IClose.Close, so the user is prompted instead
            // of changes being saved directly.
            Close();
        }
        #endregion

        private void ProjectsCol_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }        

        /// <summary>
        /// Set once the save prompt has been shown, so a later unload does not ask again.
        /// </summary>
        private bool isFormUnloaded = false;
        private void Save()
        {
            ProjectsCol.Save();
        }
        private void Close()
        {
            ProjectsCol.Dispose();     //remove all events before disposing

            // The prompt appears only when there are pending changes and it has not been shown
            // before; answering No leaves the changes unsaved.
            if (!isFormUnloaded && ProjectsCol.HasChanges)
            {
                isFormUnloaded = true;
                var res = LandscapeHelper.International.MessageBox.Show("Do you want to save changes?", "Proval", System.Windows.MessageBoxButton.YesNo);
                if (res == MessageBoxResult.Yes)
                    Save();
            }
        }
        
        private void Refresh()
        {
            // Rebuilds the tree from the collection's current project list.
            tvProjects.Refresh(ProjectsCol.Projects);
        }

        private void Refresh(Guid idToSelect)
        {
            // Same as Refresh, but also selects the item with the given ID after rebuilding.
            tvProjects.Refresh(ProjectsCol.Projects, idToSelect);
        }

    }
}
