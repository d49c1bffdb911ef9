/*
 * Presents the connection context's projects as a bindable tree of TreeItemCol nodes and applies
 * moves, additions and deletions to that context. changeParent only edits the tracked entity and
 * sets Dirty, so nothing is written until the base class saves. Every change raises
 * PropertyChanged for "Projects", which makes a bound view read the getter again; the getter
 * builds a new tree from db.Projects on each read.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Images;
using Landscape.Business.Data;
using Landscape.Data;

namespace Landscape
{
    /// <summary>
    /// The project hierarchy of the PPProject page: the projects as a tree of TreeItemCols, moved, added and deleted
    /// there; moves wait in the context until Save.
    /// </summary>
    public class ProjectsCollection : Projects, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public ProjectsCollection()
            : base(Connection.Context)
        {
            // The keys match the type strings the Projects getter gives its nodes: a MIME type, or
            // the trash folder's name.
            TypesMapping = new Dictionary<string, ImageTypes>
            {
                { MIME_FOLDER, ImageTypes.Folder }, { MIME_PROJECT, ImageTypes.Folder }, { MIME_SCHEME, ImageTypes.Folder },
                { MIME_ORGANISATION, ImageTypes.Folder }, { Project._Trash_Project_Name_, ImageTypes.Trash }
            };
        }

        public Dictionary<string, ImageTypes> TypesMapping { get; private set; }

        /// <summary>
        /// The root projects, each with the projects under it.
        /// </summary>
        public ObservableCollection<TreeItemCol> Projects
        {
            get
            {
                // A system folder named as the trash takes its name as its type, so that
                // TypesMapping shows it with the Trash image; every other project uses its MIME
                // type.
                var items = db.Projects.ToList().ToDictionary(p => p.pID, p => new TreeItemCol(p.pID, p.pName, p.pIsSystemFolder && p.pName == Project._Trash_Project_Name_ ? p.pName : p.pMimeType));
                var roots = new ObservableCollection<TreeItemCol>();
                foreach (var project in db.Projects.OrderBy(p => p.pName))
                {
                    TreeItemCol parent;
                    // A parent ID missing from the loaded projects makes the project a root.
                    // Setting Parent appends the node to the parent's Children, and the name order
                    // keeps siblings sorted.
                    if (project.pParentID.HasValue && items.TryGetValue(project.pParentID.Value, out parent))
                        items[project.pID].Parent = parent;
                    else
                        roots.Add(items[project.pID]);
                }
                return roots;
            }
        }

        public bool HasChanges
        {
            get { return Dirty; }
        }

        public PPProjects GetPPProject(Guid id)
        {
            // Returns null when no project has the ID.
            var project = db.Projects.SingleEntity(p => p.pID == id);
            return project == null ? null : new PPProjects(project, db);
        }

        /// <summary>
        /// Moves the project under parentId (Guid.Empty: to the root); saved with Save.
        /// </summary>
        public void changeParent(Guid id, Guid parentId)
        {
            var project = db.Projects.SingleEntity(p => p.pID == id);
            // An unknown ID is ignored, and nothing is marked dirty.
            if (project == null) return;
            // Guid.Empty stands for the root and is stored as a null parent.
            project.pParentID = parentId == Guid.Empty ? (Guid?)null : parentId;
            Dirty = true;
            OnPropertyChanged("Projects");
        }

        public Project CreateProject(string name, Guid parent)
        {
            var project = CreateProject(name, Connection.CurrentUser.uID, parent == Guid.Empty ? (Guid?)null : parent, null);
            OnPropertyChanged("Projects");
            return project;
        }

        public new void DeleteProject(Project project)
        {
            base.DeleteProject(project);
            OnPropertyChanged("Projects");
        }

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
