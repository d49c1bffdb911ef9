/*
 * Maps a row of dbo.Projects to an object whose setters skip unchanged values and otherwise report
 * the change through OnChange with a numeric property ID. Parent, region and owner references load
 * lazily from LandscapeDBDataContext.Default, and the parent link forms a tree that
 * FolderType-based helpers and IsDescentantOf walk upward. Deletion first queues the removal of
 * links, child projects, appraisals and security logs, then the project itself. Script methods
 * render the same column values as SQL text, and Create and Clone build new rows that are queued
 * on a context for insertion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Linq.Expressions;
using Landscape.Helper.ThreadedCollections.old;
using System.Xml.Serialization;
using Interfaces;
using System.Data;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using SelleRia;

namespace Landscape.Data {
	[Table(Name = "dbo.Projects")]
	public class Project : LightBindingDataSource, IDeletable, IProject, IScriptUpdate {
		public static bool Cacheable = true;
		public static bool KeepInSync = true;
		public static bool PreCache = true;

		private int _Identity_;
		private System.Guid _pID;
		private string _pName;
		private System.Nullable<System.Guid> _pParentID;
		private System.Nullable<System.Guid> _pOwnerID;
		private System.Nullable<System.Guid> _pRegionID;
		private string _pMimeType;
		private System.Data.Linq.Binary _pContent;
		private bool _pIsSystemFolder;
		private EntityRef<Project> _Project1;
		private EntityRef<Region> _Region;
		private EntityRef<User> _User;

		/// <summary>
		/// The database generates this value, and AutoSync.Always makes LINQ to SQL read it back
		/// after every insert and update, so any value set here before saving is overwritten.
		/// </summary>
		[System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Identity_", AutoSync = System.Data.Linq.Mapping.AutoSync.Always, DbType = "Int NOT NULL IDENTITY", IsDbGenerated=true, CanBeNull=false), PropID(92)]
		public int Identity_
		{
			get
			{
				return this._Identity_;
			}
			set
			{
				if (this._Identity_.IsEquivalentTo(value))
					return;
				this._Identity_ = value;
				// Each setter passes the same number as its PropID attribute, so change listeners
				// can tell which property changed from the number alone.
				this.OnChange(92, value);
			}
		}

		/// <summary>
		/// Primary key; UpdateCheck.Never keeps it out of the optimistic concurrency comparison on
		/// update.
		/// </summary>
		[Column(Storage = "_pID", DbType = "UniqueIdentifier NOT NULL", IsPrimaryKey = true, UpdateCheck = UpdateCheck.Never), PropID(93)]
		public System.Guid pID
		{
			get
			{
				return this._pID;
			}
			set
			{
				if (_pID == value)
					return;
				this._pID = value;
				this.OnChange(93, value);
			}
		}

		[Column(Storage = "_pName", DbType = "NVarChar(50) NOT NULL", CanBeNull = false), PropID(94)]
		public string pName
		{
			get
			{
				return this._pName;
			}
			set
			{
				// InvariantCulture comparison is case-sensitive, so a name changed only in letter
				// case still counts as a change and raises OnChange.
				if (this._pName.IsEquivalentTo(value, StringComparison.InvariantCulture))
					return;
				this._pName = value;
				this.OnChange(94, value);
			}
		}

		[Column(Storage="_pParentID", DbType="UniqueIdentifier"), PropID(95)]
		public System.Nullable<System.Guid> pParentID
		{
			get
			{
				return this._pParentID;
			}
			set
			{
				if (this._pParentID.IsEquivalentTo(value))
					return;
				// Once the parent reference is loaded or assigned, the key can no longer be
				// written directly; the Project1 setter and Update reset the reference first so
				// that this check passes.
				if (this._Project1.HasLoadedOrAssignedValue)
				{
					throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
				}
				this._pParentID = value;
				this.OnChange(95, value);
			}
		}

		[Column(Storage="_pOwnerID", DbType="UniqueIdentifier"), PropID(96)]
		public System.Nullable<System.Guid> pOwnerID
		{
			get
			{
				return this._pOwnerID;
			}
			set
			{
				if (this._pOwnerID.IsEquivalentTo(value))
					return;
				// Same rule as pParentID, guarded by the owner reference.
				if (this._User.HasLoadedOrAssignedValue)
				{
					throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
				}
				this._pOwnerID = value;
				this.OnChange(96, value);
			}
		}

		[Column(Storage="_pRegionID", DbType="UniqueIdentifier"), PropID(97)]
		public System.Nullable<System.Guid> pRegionID
		{
			get
			{
				return this._pRegionID;
			}
			set
			{
				if (this._pRegionID.IsEquivalentTo(value))
					return;
				// Same rule as pParentID, guarded by the region reference.
				if (this._Region.HasLoadedOrAssignedValue)
				{
					throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
				}
				this._pRegionID = value;
				this.OnChange(97, value);
			}
		}

		[Column(Storage = "_pMimeType", DbType = "NVarChar(50)"), PropID(98)]
		public string pMimeType
		{
			get
			{
				return this._pMimeType;
			}
			set
			{
				if (this._pMimeType.IsEquivalentTo(value, StringComparison.InvariantCulture))
					return;
				this._pMimeType = value;
				this.OnChange(98, value);
			}
		}

		/// <summary>
		/// UpdateCheck.Never keeps the binary content out of concurrency checks when the row is
		/// updated.
		/// </summary>
		[Column(Storage="_pContent", DbType="Image", UpdateCheck=UpdateCheck.Never), PropID(99)]
		public System.Data.Linq.Binary pContent
		{
			get
			{
				return this._pContent;
			}
			set
			{
				if (((object)this._pContent).IsEquivalentTo((object)value))
					return;
				this._pContent = value;
				this.OnChange(99, value);
			}
		}

		[Column(Storage="_pIsSystemFolder", DbType="Bit NOT NULL", CanBeNull=false), PropID(100)]
		public bool pIsSystemFolder
		{
			get
			{
				return this._pIsSystemFolder;
			}
			set
			{
				if ((this._pIsSystemFolder == value))
					return;
				this._pIsSystemFolder = value;
				this.OnChange(100, value);
			}
		}

		/// <summary>
		/// Runs before the row itself is queued for deletion. Links where this project is the
		/// source or the destination are queued for deletion. Child projects go through their own
		/// DeleteOnSubmit, so the whole subtree is removed recursively. Appraisals are first
		/// reassigned to the trash folder and then queued for deletion. Security log entries whose
		/// DataID is this project are also removed.
		/// </summary>
		public override void DeleteReferences(LandscapeDBDataContext db)
		{
			foreach (ProjectLink a in db.ProjectLinks.Filter(l => l.plSourceID == pID || l.plDestinationID == pID))
				a.DeleteOnSubmit(db);
			foreach (Project prj in db.Projects.Filter(prj => prj.pParentID == pID))
				prj.DeleteOnSubmit(db);
			foreach (Appraisal a in db.Appraisals.Filter(a => a.aProjectID == pID))
				a.Project = Connection.DeletedAppraisalsFolder;
			foreach (Appraisal a in db.Appraisals.Filter(a => a.aProjectID == pID)) {
				a.DeleteOnSubmit(db);
			}

			foreach (SecurityLog s in db.SecurityLogs.Filter(s => s.DataID == pID))
				s.DeleteOnSubmit(db);
		}


		public override string ToString()
		{
			return pName;
		}

		/// <summary>
		/// returns the parent project of a given project
		/// </summary>
		[XmlIgnore]
		public Project DirectParent { get { return Project1; } }


		#region IProject Members

		[XmlIgnore]
		public IProject ParentProject { get { return Project1; } }

		public enum ProjectType
		{
			Project,
			Folder,
			Scheme,
			Organisation,
			Other,
		}
		/// <summary>
		/// Derived from the MIME type text: null gives Folder. Otherwise the lower-cased text is
		/// tested for "project", "folder", "scheme" and "organisation" in that order, and the first
		/// match wins. For example, "x/project-folder" contains both "project" and "folder" and
		/// gives Project, because that test runs first; text matching none of them gives Other.
		/// </summary>
		public ProjectType FolderType
		{
			get
			{
				if (pMimeType == null)
					return ProjectType.Folder;

				if (pMimeType.ToLower().Contains("project"))
					return ProjectType.Project;

				if (pMimeType.ToLower().Contains("folder"))
					return ProjectType.Folder;

				if (pMimeType.ToLower().Contains("scheme"))
					return ProjectType.Scheme;

				if (pMimeType.ToLower().Contains("organisation"))
					return ProjectType.Organisation;

				return ProjectType.Other;
			}
		}

		public bool IsProject
		{
			get
			{
				return FolderType == ProjectType.Project;
			}
		}

		public bool IsLocked => Connection.Context.IsLocked(pID);

		/// <summary>
		/// Static, so one cached answer is shared by every Project instance, together with the user
		/// object it was computed for.
		/// </summary>
		static bool? hasPermissionToDelete = null;
		static object hasPermissionToDeleteUser = null;
		public bool CanDelete
		{
			get
			{
				// System folders are never deletable, and this test comes before the admin
				// shortcut, so it also applies to admins; admins also skip the lock test below.
				if (pIsSystemFolder)
					return false;

				// DRABETRO Admin users always have permission to delete all projects.
				if (Connection.CurrentUser.IsDRABETROAdmin) return true;
				if (IsLocked) return false;
				// Recomputed only when nothing is cached yet or the current user is a different
				// object by reference, so a change to the same user's rights is not picked up.
				if (hasPermissionToDelete == null || !ReferenceEquals(hasPermissionToDeleteUser, Connection.CurrentUser))
				{
					hasPermissionToDeleteUser = Connection.CurrentUser;
					// Marking the user read-only or hidden for the fixed GUID denies deletion; the
					// user may delete in every other case.
					if (Connection.CurrentUser.IsReadOnly(new Guid("42EF34B1-7ECC-4B39-9DC5-C59B27315B63")) == true)
						hasPermissionToDelete = false;
					else if (Connection.CurrentUser.IsHidden(new Guid("42EF34B1-7ECC-4B39-9DC5-C59B27315B63")) == true)
						hasPermissionToDelete = false;
					else
						hasPermissionToDelete = true;
				}
				return hasPermissionToDelete.Value;
			}
		}

		[XmlIgnore]
		public Project ProjectNode
		{
			// Walks up the parents until it finds a project node; it returns null when it reaches
			// a root that is not a project, and the recursion is as deep as the tree.
			get
			{
				if (this.IsProject) return this;
				if (DirectParent == null) return null;
				return DirectParent.ProjectNode;
			}
		}
		#endregion

		/// <summary>
		/// Registers this instance with the default context; the constructor calls it only when
		/// subscribeToChanges is true.
		/// </summary>
		void OnCreated()
		{ LandscapeDBDataContext.Default.Subscribe(this); }

		#region IDeletable Members

		/// <summary>
		/// References are queued first, so dependent rows are queued for deletion before the
		/// project row.
		/// </summary>
		public void DeleteOnSubmit(LandscapeDBDataContext context)
		{
			this.DeleteReferences(context);
			context.DeleteOnSubmit(this);
		}

		#endregion


		public bool IsFolder
		{
			get
			{
				return this.FolderType == ProjectType.Folder;
			}
		}

		/// <summary>
		/// Starts at the parent, so a project is never its own descendant; ancestors are matched by
		/// pID rather than by reference.
		/// </summary>
		public bool IsDescentantOf(Project other)
		{
			for (var project = this.DirectParent; project != null; project = project.DirectParent)
				if (project.pID == other.pID)
					return true;
			return false;
		}

		public bool IsInTrash
		{
			get
			{
				// Trash resolves to Connection.DeletedAppraisalsFolder, which is also the folder
				// that DeleteReferences moves appraisals into.
				return this.IsDescentantOf(Trash);
			}
		}

		[XmlIgnore]
		public Project Folder
		{
			// Same upward walk as ProjectNode, stopping at the nearest folder.
			get
			{
				if (this.IsFolder) return this;
				if (DirectParent == null) return null;
				return DirectParent.Folder;
			}
		}

		public bool IsScheme
		{
			get
			{
				return this.FolderType == ProjectType.Scheme;
			}
		}

		[XmlIgnore]
		public Project Scheme
		{
			get
			{
				if (this.IsScheme) return this;
				if (DirectParent == null) return null;
				return DirectParent.Scheme;
			}
		}

		public bool IsOrganisation
		{
			get
			{
				return this.FolderType == ProjectType.Organisation;
			}
		}

		[XmlIgnore]
		public Project Organisation
		{
			get
			{
				if (this.IsOrganisation) return this;
				if (DirectParent == null) return null;
				return DirectParent.Organisation;
			}
		}

		public event EventHandler Addition;
		/// <summary>
		/// Raises Addition with empty arguments; nothing happens if there are no subscribers.
		/// </summary>
		public void NotifyAddition()
		{
			if (Addition != null)
				Addition(this, new EventArgs());
		}

		#region IScriptUpdate Members

		public void ScriptDelete(StringBuilder output)
		{
			// The key value is formatted as SQL text by ToSql before it is placed in the
			// statement.
			output.AppendFormat("\r\nDelete\tdbo.Projects \r\nwhere\tpID = {0}", LandscapeDBDataContext.ToSql(this.pID));
		}

		public void ScriptInsert(StringBuilder output)
		{
			// A true result means the override has already written the output, so the default
			// statement is skipped.
			if (OverrideScriptInsert(output)) return;
			// Substring(4) removes "dbo.", which gives the procedure name Upsert_Projects; the
			// arguments follow the column order from pID to pIsSystemFolder.
			var tableName = "dbo.Projects".Substring(4);
			output.AppendFormat("\r\n\tExec Upsert_{0} {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}", tableName,
				LandscapeDBDataContext.ToSql(pID),
				LandscapeDBDataContext.ToSql(pName),
				LandscapeDBDataContext.ToSql(pParentID),
				LandscapeDBDataContext.ToSql(pOwnerID),
				LandscapeDBDataContext.ToSql(pRegionID),
				LandscapeDBDataContext.ToSql(pMimeType),
				LandscapeDBDataContext.ToSql(pContent),
				LandscapeDBDataContext.ToSql(pIsSystemFolder));
		}

		public void ScriptUpdate(StringBuilder output)
		{
			if (OverrideScriptUpdate(output)) return;
			// Every column except pID is set, and pID appears only in the where clause as
			// placeholder {7}.
			output.AppendFormat("\r\nUpdate\tdbo.Projects\r\n\tset\t\tpName = {0}, pParentID = {1}, pOwnerID = {2}, pRegionID = {3}, pMimeType = {4}, pContent = {5}, pIsSystemFolder = {6}\r\n\twhere\tpID = {7}", LandscapeDBDataContext.ToSql(pName), LandscapeDBDataContext.ToSql(pParentID), LandscapeDBDataContext.ToSql(pOwnerID), LandscapeDBDataContext.ToSql(pRegionID), LandscapeDBDataContext.ToSql(pMimeType), LandscapeDBDataContext.ToSql(pContent), LandscapeDBDataContext.ToSql(pIsSystemFolder), LandscapeDBDataContext.ToSql(pID));
		}

		#endregion

		#region IUpdate Members

		/// <summary>
		/// Copies column values from another Project; the cast throws if other is a different type.
		/// </summary>
		public override void Update(LightBindingDataSource other)
		{
			var source = (Project)other;
			pName = source.pName;
			// Clears the cached parent when the key differs; otherwise the pParentID setter would
			// throw because the reference is already loaded.
			if (!this._pParentID.IsEquivalentTo(source.pParentID))
				this._Project1 = default(EntityRef<Project>);
			pParentID = source.pParentID;
			pOwnerID = source.pOwnerID;
			pRegionID = source.pRegionID;
			pMimeType = source.pMimeType;
			pContent = source.pContent;
			pIsSystemFolder = source.pIsSystemFolder;
		}
		#endregion

		public Project()
			: this(true) { }
		/// <summary>
		/// Pass false for instances that must not be registered with the default context through
		/// OnCreated.
		/// </summary>
		public Project(bool subscribeToChanges)
		{
			this._Project1 = default(EntityRef<Project>);
			this._Region = default(EntityRef<Region>);
			this._User = default(EntityRef<User>);
			if (subscribeToChanges)
				this.OnCreated();
		}
		public override void Dispose()
		{
			// Releases the cached references before the base class is disposed.
			this._Project1 = default(EntityRef<Project>);
			this._Region = default(EntityRef<Region>);
			this._User = default(EntityRef<User>);
			base.Dispose();
		}
		[Association(Name = "Project_Project", Storage = "_Project1", ThisKey = "pParentID", OtherKey = "pID", IsForeignKey = true), XmlIgnore]
		public Project Project1
		{
			get
			{
				try
				{
					// Lazily loads the parent from the default context by pParentID, then keeps it
					// in the reference so later reads do not query again.
					if ((!this._Project1.HasLoadedOrAssignedValue && !this._Project1.HasLoadedOrAssignedValue))
						this._Project1.Entity = LandscapeDBDataContext.Default.Projects[this.pParentID].First();
					return this._Project1.Entity;
				}
				catch (System.Data.SqlClient.SqlException e)
				{
					// Every SqlException is logged and the getter returns null instead of
					// throwing, so upward walks stop as if they had reached the root.
					if (e.Number == 4060) // Server unavailable 
						Connection.ConnectionIsDown = true;
					e.WriteToLog();
					return null;
				}
			}
			set
			{
				Project previousValue = this._Project1.Entity;
				if (((previousValue != value)
							|| (this._Project1.HasLoadedOrAssignedValue == false)))
				{
					if ((previousValue != null))
					{
						this._Project1.Entity = null;
					}
					this._Project1 = default(EntityRef<Project>);
					if ((value != null))
					{
						this.pParentID = ((System.Nullable<System.Guid>)(value.pID));
					}
					else
					{
						this.pParentID = default(System.Nullable<System.Guid>);
					}
					// Stores the new entity so that a later read returns it without a query.
					this._Project1.Entity = value;
				}
			}
		}
		[Association(Name = "Region_Project", Storage = "_Region", ThisKey = "pRegionID", OtherKey = "rID", IsForeignKey = true), XmlIgnore]
		public Region Region
		{
			get
			{
				try
				{
					if ((!this._Region.HasLoadedOrAssignedValue
								&& !this._Region.HasLoadedOrAssignedValue))
						this._Region.Entity = LandscapeDBDataContext.Default.Regions[this.pRegionID].First();
					return this._Region.Entity;
				}
				catch (System.Data.SqlClient.SqlException e)
				{
					if (e.Number == 4060) // Server unavailable 
						Connection.ConnectionIsDown = true;
					e.WriteToLog();
					return null;

				}
			}
			set
			{
				if ((this._Region.Entity != value))
				{
					// Unlike the parent setter, only the key is written here, so the next read
					// reloads the region by pRegionID.
					this._Region = default(EntityRef<Region>);
					this.pRegionID = ((System.Nullable<System.Guid>)(value.rID));
				}
			}
		}

		[Association(Name = "User_Project", Storage = "_User", ThisKey = "pOwnerID", OtherKey = "uID", IsForeignKey = true), XmlIgnore]
		public User User
		{
			get
			{
				try
				{
					if ((!this._User.HasLoadedOrAssignedValue
								&& !this._User.HasLoadedOrAssignedValue))
						this._User.Entity = LandscapeDBDataContext.Default.Users[this.pOwnerID].First();
					return this._User.Entity;
				}
				catch (System.Data.SqlClient.SqlException e)
				{
					if (e.Number == 4060) // Server unavailable 
						Connection.ConnectionIsDown = true;
					e.WriteToLog();
					return null;

				}
			}
			set
			{
				if ((this._User.Entity != value))
				{
					// As with Region, only the key is updated, and the owner is reloaded on the
					// next read.
					this._User = default(EntityRef<User>);
					this.pOwnerID = ((System.Nullable<System.Guid>)(value.uID));
				}
			}
		}

		[XmlIgnore]
		public static Project Default
		{
			get
			{
				return Connection.DefaultProject;
			}
		}

		[XmlIgnore]
		public static Project Defaults
		{
			get
			{
				return Connection.DefaultsProject;
			}
		}

		public static string _Trash_Project_Name_ = International.LocalisedWithComment("Trash", "Folder for deleted items");
		[XmlIgnore]
		public static Project Trash
		{
			get
			{
				return Connection.DeletedAppraisalsFolder;
			}
		}

		public override bool Equals(object obj)
		{
			// Equality is by pID alone, so two separately loaded instances of the same row are
			// equal.
			var proj = obj as Project;
			if (proj == null)
				return false;
			if (this.pID == proj.pID)
				return true;
			return false;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public static Project Create(string name, Project parent, User owner, Region region, LandscapeDBDataContext context)
		{
			// Setting the associations through their setters also writes the foreign keys. The row
			// is only queued on the context and is stored when that context submits.
			var project = new Project() { pID = Guid.NewGuid(), pName = name, Project1 = parent, User = owner, Region = region };
			context.InsertOnSubmit(project);
			return project;
		}

		public IEnumerable<Project> Projects
		{
			get
			{
				// Queries Connection.Context rather than the context given to Create or Clone.
				return Connection.Context.Projects.Filter(p => p.pParentID == this.pID);
			}
		}

		public IEnumerable<Appraisal> Appraisals
		{
			get
			{
				return Connection.Context.Appraisals.Filter(a => a.aProjectID == this.pID);
			}
		}

		/// <summary>
		/// Deep copy: each child project is cloned recursively through Create, so every copied name
		/// gains " (copy)". For example, "Site" under "Area" becomes "Site (copy)" under "Area
		/// (copy)". Appraisals are copied into the new project in the same way.
		/// </summary>
		public Project Clone(Project newParent, LandscapeDBDataContext context)
		{
			var newProject = Create(string.Format("{0} (copy)", this.pName), newParent, this.User, this.Region, context);
			foreach (var project in this.Projects)
			{
				var newChild = project.Clone(newProject, context);
				newChild.Project1 = newProject;
			}
			foreach (var appraisal in this.Appraisals)
			{
				var newChild = appraisal.Clone(string.Format("{0} (copy)", appraisal.aName), newProject, true);
				newChild.Project = newProject;
			}
			return newProject;
		}
	}
}
