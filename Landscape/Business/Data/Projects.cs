/*
 * Data access for the project tree in db.Projects: queries for root and child projects, creation
 * of projects of four MIME kinds, renaming and deletion. Creation saves the new row and then
 * copies the parent's Security rows onto it, so a new item starts with its parent's access
 * settings. Deletion has two steps. An item outside the trash is moved under the trash project,
 * while an item already in the trash is removed for good together with its links, appraisals and
 * children. Its Security rows are removed in both cases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Landscape;
using Landscape.Data;
using System.Data.Linq;
using DRABETRO.BL.Core;

namespace Landscape.Business.Data
{
    public class Projects : DataAccessor
    {
        public const string MIME_PROJECT = "DRABETROLandscape/Project";
        public const string MIME_FOLDER = "DRABETROLandscape/Folder";
        public const string MIME_SCHEME = "DRABETROLandscape/Scheme";
        public const string MIME_ORGANISATION = "DRABETROLandscape/Organisation";

        public Projects(LandscapeDBDataContext ctx)
            : base(ctx)
        {
        }

        /// <summary>
        /// Projects with no parent. The query does not run until enumerated and runs again on each
        /// enumeration.
        /// </summary>
        public IEnumerable<Project> RootProjects
        {
            get
            {
                return db.Projects.Where(p => p.pParentID == null);
            }
        }

        public IEnumerable<Project> GetChildProjects(Guid parentID)
        {
            return db.Projects.Where(p => p.pParentID == parentID);
        }

        /// <summary>
        /// The project row is submitted before the parent's settings are copied, so if copying
        /// fails the project stays saved without them. A parent of Guid.Empty is stored as given
        /// but copies nothing. Each parent Security row yields one new row with the same who id,
        /// read-only byte and hidden byte, saved by the second submit.
        /// </summary>
        internal Project CreateProject(string name, Guid owner, string mime, Guid? parentID, Guid? regionID)
        {
            Project proj = new Project();
            proj.pID = Guid.NewGuid();
            proj.pName = name;
            proj.pOwnerID = owner;
            proj.pMimeType = mime;
            proj.pRegionID = regionID;
            proj.pParentID = parentID;
            db.InsertOnSubmit(proj);
            db.SubmitChanges();

            if (parentID.HasValue && parentID.Value != Guid.Empty)
            {
                //Copy the permissions settings of the parent
                var parentSettings = db.Securities.Filter(s => s.sWhatID == parentID.Value).ToList();
                foreach (var parentSecurity in parentSettings)
                {
                    Security newPermission = Security.Create(parentSecurity.sWhoID, proj.pID, db);
                    newPermission.sReadOnly = parentSecurity.sReadOnly;
                    newPermission.sHidden = parentSecurity.sHidden;
                }
                db.SubmitChanges();
            }

            return proj;
        }

        public Project CreateFolderProject(string name, Guid owner, Guid? parentID, Guid? regionID)
        {
            return CreateProject(name, owner, MIME_FOLDER, parentID, regionID);
        }
        public Project CreateSchemeProject(string name, Guid owner, Guid? parentID, Guid? regionID)
        {
            return CreateProject(name, owner, MIME_SCHEME, parentID, regionID);
        }
        public Project CreateProject(string name, Guid owner, Guid? parentID, Guid? regionID)
        {
            return CreateProject(name, owner, MIME_PROJECT, parentID, regionID);
        }

        public Project CreateOrganisationProject(string name, Guid owner, Guid? parentID, Guid? regionID)
        {
            // The organisation is created and saved first so that its oID can be serialised into
            // the project's pContent. This takes three separate submits.
            Organisation o = CreateOrganisation(name);
            Project p = CreateProject(name, owner, MIME_ORGANISATION, parentID, regionID);
            p.pContent = Landscape.Data.Helper.Formatter<Guid>.Serialize(o.oID);
            db.SubmitChanges();
            return p;
        }

        private Organisation CreateOrganisation(string name)
        {
            // oComments records the current user's uName and the local date and time of creation.
            Organisation organisation = new Organisation()
            {
                oID = Guid.NewGuid(),
                oName = name,
                oComments = String.Format("Created by {0} on {1} at {2}",
                    Connection.CurrentUser.uName, DateTime.Today.ToLongDateString(), DateTime.Now.ToShortTimeString())
            };

            db.InsertOnSubmit(organisation);
            db.SubmitChanges();
            return organisation;
        }

        public void RenameProject(Project project, string p)
        {
            project.pName = p;
            db.SubmitChanges();
        }

        /// <summary>
        /// The deletion is logged first, whichever branch follows. When no trash project exists,
        /// nothing is moved or deleted except the project's Security rows.
        /// </summary>
        public void DeleteProject(Project proj)
        {
            //Log the fact that we are deleting a project
            Connection.Log(proj.pID, Landscape.Data.ActionType.Delete, proj.pName, string.Format("{0} deleted {1}", Connection.CurrentUser.uLogOnName, proj.pName));

            //Move to trash folder
            Project trash = Project.Trash;
            if (trash != null)
            {
                if (!proj.IsInTrash)
                {
                    // Outside the trash, deleting only reparents the project under the trash and
                    // keeps its content.
                    proj.Project1 = trash;
                }
                else
                {
                    var appraisalLinks = db.ProjectAppraisalLinks.Filter(pal => pal.palDestinationID == proj.pID);
                    var appraisals = db.Appraisals.Filter(a => a.aProjectID == proj.pID);
                    var projects = db.Projects.Filter(p => p.pParentID == proj.pID);

                    bool forceChangeNotification = false;

                    if (!forceChangeNotification)
                        forceChangeNotification = appraisalLinks.Count() > 0;
                    if (!forceChangeNotification)
                        forceChangeNotification = appraisals.Count() > 0;
                    if (!forceChangeNotification)
                        forceChangeNotification = projects.Count() > 0;

                    // Removes links where the project is either source or destination, then
                    // appraisal links pointing at it.
                    foreach (var link in db.ProjectLinks.Filter(pl => pl.plDestinationID == proj.pID || pl.plSourceID == proj.pID))
                        db.DeleteOnSubmit(link);


                    foreach (ProjectAppraisalLink link in db.ProjectAppraisalLinks.Filter(pal => pal.palDestinationID == proj.pID))
                        db.DeleteOnSubmit(link);

                    // Each appraisal and its snapshots are deleted at once through
                    // Connection.Context rather than queued on db. Pending events are processed
                    // before each one.
                    foreach (Appraisal appraisal in db.Appraisals.Filter(a => a.aProjectID == proj.pID))
                    {
                        BindableBase.ProcessEventsNow();
                        Connection.Context.DeleteAllSnapshotsByAppraisalID(appraisal.aID);
                        Connection.Context.DeleteAppraisalImmediately(appraisal.aID);
                    }

                    // Each child goes through DeleteProject itself, so it is logged and follows
                    // the same trash rules before the parent row is queued for deletion.
                    foreach (Project project in db.Projects.Filter(p => p.pParentID == proj.pID))
                        DeleteProject(project);

                    db.DeleteOnSubmit(proj);
                }

                // Called in both branches, after the project has been moved or queued for
                // deletion.
                trash.NotifyAddition();
            }

            // Security rows for the project are removed even when it is only moved to the trash.
            foreach (Security s in db.Securities.Filter(s => s.sWhatID == proj.pID))
                db.DeleteOnSubmit(s);

            db.SubmitChanges();
            db.SubmitChanges();
        }
    }
}
