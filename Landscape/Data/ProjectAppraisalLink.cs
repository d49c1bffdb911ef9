/*
 * Maps one row of dbo.ProjectAppraisalLinks, which ties an Appraisal (source key) to a Project
 * (destination key). The two Guid keys and the two cached related entities are kept in step. A key
 * setter refuses changes once its entity is loaded or assigned, so the association setters clear
 * the cache before they write the key. The getters load the related rows lazily through the shared
 * Default context. Deletion queues the matching security log rows first and then the link. The
 * IScriptUpdate methods emit T-SQL text for the row.
 */
using System;
using System.Web;
using System.Linq;
using System.Data;
using System.Data.Linq.Mapping;
using System.Data.Linq;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Text;
using System.Data.Common;
using System.Windows.Controls;
using System.ComponentModel.DataAnnotations;
using System.Web.Caching;
using Landscape.Helper.ThreadedCollections.old;


namespace Landscape.Data
{
	[Table(Name="dbo.ProjectAppraisalLinks")]
	public class ProjectAppraisalLink : LightBindingDataSource, IDeletable,IScriptUpdate
	{
		private System.Guid _palSourceID;
		private System.Guid _palDestinationID;
		/// <summary>
		/// Cached related rows. While HasLoadedOrAssignedValue is true, the matching key setter
		/// throws rather than let the key and the cached entity disagree.
		/// </summary>
		private EntityRef<Project> _Project;
		private EntityRef<Appraisal> _Appraisal;

		[PropID(324)][Column(Storage="_palSourceID", DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true, UpdateCheck=UpdateCheck.Never)]
		public System.Guid palSourceID
		{
			get
			{
				return this._palSourceID;
			}
			set
			{
				if (this._palSourceID != value)
				{
					// The Appraisal setter resets _Appraisal before writing this key, which is how
					// it gets past this guard.
					if ((_Appraisal.HasLoadedOrAssignedValue))
						throw new ForeignKeyReferenceAlreadyHasValueException();
					this._palSourceID = value;
				OnChange(324,value);
				}
			}
		}
		[PropID(325)][Column(Storage="_palDestinationID", DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true, UpdateCheck=UpdateCheck.Never)]
		public System.Guid palDestinationID
		{
			get
			{
				return this._palDestinationID;
			}
			set
			{
				if (this._palDestinationID != value)
				{
					// Once Project has been read or assigned, setting a different destination key
					// throws.
					if ((_Project.HasLoadedOrAssignedValue))
						throw new ForeignKeyReferenceAlreadyHasValueException();
					this._palDestinationID = value;
				OnChange(325,value);
				}
			}
		}
		
		
		[System.Data.Linq.Mapping.Association(Name="Project_ProjectAppraisalLink", Storage="_Project", ThisKey="palDestinationID", OtherKey="pID", IsForeignKey=true)]
		[XmlIgnore]

		public Project Project
		{
			get
			{
                try
                {
                    // The Project is loaded only when nothing is cached, through
                    // LandscapeDBDataContext.Default rather than any other context, and is then
                    // cached for later reads.
                    if ((!_Project.HasLoadedOrAssignedValue && (!_Project.HasLoadedOrAssignedValue) && (!_Project.HasLoadedOrAssignedValue && !_Project.HasLoadedOrAssignedValue)))
					    this._Project.Entity = LandscapeDBDataContext.Default.Projects[this.palDestinationID].First();
					return this._Project.Entity;
				}
				catch (System.Data.SqlClient.SqlException exp)
				{
					// Only SqlException is handled here. Error 4060 flags the connection as down,
					// every SQL error is logged, and null is returned without caching, so the next
					// read queries again.
					if (exp.Number == 4060)
						Connection.ConnectionIsDown = true;
					Converter.WriteToLog(exp);
					return null;
				}
			}
			set
			{
				Project previousValue = this._Project.Entity;
				// The body also runs when nothing is loaded yet. So assigning null to a fresh link
				// still sets palDestinationID to Guid.Empty.
				if (((previousValue != value) 
							|| (this._Project.HasLoadedOrAssignedValue == false)))
				{
					if ((previousValue != null))
					{
						this._Project.Entity = null;
									}
					// The reset must come before the key write, because the key setter throws
					// while a value is loaded or assigned.
					this._Project = default(EntityRef<Project> );
					if ((value != null))
					{
						this.palDestinationID = value.pID;
					}
					else
					{
						this.palDestinationID = default(System.Guid);
					}
					// Cached last, so key and entity agree. For example, assigning a Project whose
					// pID is P sets palDestinationID to P and then caches that Project.
					this._Project.Entity = value;
					
				}
				
			}
		}
		[System.Data.Linq.Mapping.Association(Name="Appraisal_ProjectAppraisalLink", Storage="_Appraisal", ThisKey="palSourceID", OtherKey="aID", IsForeignKey=true)]
		[XmlIgnore]

		public Appraisal Appraisal
		{
			get
			{
                try
                {
                    // Lazily loads the Appraisal by palSourceID through the Default context, with
                    // the same caching and error handling as Project.
                    if ((!_Appraisal.HasLoadedOrAssignedValue && (!_Appraisal.HasLoadedOrAssignedValue) && (!_Appraisal.HasLoadedOrAssignedValue && !_Appraisal.HasLoadedOrAssignedValue)))
					    this._Appraisal.Entity = LandscapeDBDataContext.Default.Appraisals[this.palSourceID].First();
					return this._Appraisal.Entity;
				}
				catch (System.Data.SqlClient.SqlException exp)
				{
					if (exp.Number == 4060)
						Connection.ConnectionIsDown = true;
					Converter.WriteToLog(exp);
					return null;
				}
			}
			set
			{
				Appraisal previousValue = this._Appraisal.Entity;
				if (((previousValue != value) 
							|| (this._Appraisal.HasLoadedOrAssignedValue == false)))
				{
					if ((previousValue != null))
					{
						this._Appraisal.Entity = null;
									}
					// Cleared before palSourceID is written, so the key setter's guard does not
					// throw.
					this._Appraisal = default(EntityRef<Appraisal> );
					if ((value != null))
					{
						this.palSourceID = value.aID;
					}
					else
					{
						this.palSourceID = default(System.Guid);
					}
					this._Appraisal.Entity = value;
					
				}
				
			}
		}
		/// <summary>
		/// Queues deletion, on the given context, of each SecurityLogs row whose DataID equals the
		/// source key and whose Data2ID equals the destination key. Nothing is submitted here.
		/// </summary>
		public override void DeleteReferences(LandscapeDBDataContext db)
		{
			foreach (var e in db.SecurityLogs.Filter(s=> s.DataID == palSourceID
					&& s.Data2ID == palDestinationID))
				e.DeleteOnSubmit(db);
		}
		#region IScriptUpdate Members

		public void  ScriptDelete(StringBuilder output)
		{
			
			// Both key columns must match, so only this link's row is targeted.
			output.AppendFormat(@"
Delete	dbo.ProjectAppraisalLinks 
where	palSourceID = {0}
	and	palDestinationID = {1}",
	LandscapeDBDataContext.ToSql(this.palSourceID),LandscapeDBDataContext.ToSql(this.palDestinationID));
		}
	

		public void ScriptInsert(StringBuilder output)
		{

            // An override that returns true replaces the default upsert text.
            if (OverrideScriptInsert(output))
                return;
			// Substring(4) drops "dbo.", so the procedure called is Upsert_ProjectAppraisalLinks.
			var sTableName = "dbo.ProjectAppraisalLinks".Substring(4);
			output.AppendFormat("\r\n	Exec Upsert_{0} {1}, {2}",
														sTableName,
														LandscapeDBDataContext.ToSql(palSourceID),LandscapeDBDataContext.ToSql(palDestinationID)
														);
		}

		/// <summary>
		/// Both columns belong to the primary key, so there is no non-key column to set. Only the
		/// override hook runs, and its result is ignored.
		/// </summary>
		public void ScriptUpdate(StringBuilder output)
		{
            OverrideScriptUpdate(output);
		}

		#endregion
		public static bool Cacheable= true;
		public static bool KeepInSync = true;
		private void OnCreated()
		{
			LandscapeDBDataContext.Default.Subscribe(this);
		}

		/// <summary>
		/// Referencing rows are queued before the link itself, so both go out in the same submit.
		/// </summary>
		public void DeleteOnSubmit(LandscapeDBDataContext context)
		{
			DeleteReferences(context);
			context.DeleteOnSubmit(this);
		}

		public override void Update(LightBindingDataSource other)
		{
			var value = (ProjectAppraisalLink)other;
		}

		public ProjectAppraisalLink() : this(true)
		{ }
		/// <summary>
		/// Passing false skips registration with the Default context.
		/// </summary>
		public ProjectAppraisalLink(bool subscribeToChanges)
		{
			_Project = default(EntityRef<Project>) ;
			_Appraisal = default(EntityRef<Appraisal>) ;
			if(subscribeToChanges)
				OnCreated();
		}
        /// <summary>
        /// Drops the cached Project and Appraisal before base disposal.
        /// </summary>
        public override void Dispose()
        {
            _Project = default(EntityRef<Project>);
            _Appraisal = default(EntityRef<Appraisal>);

            base.Dispose();
        }

        /// <summary>
        /// Reuses the Project of an existing link, which may query through the Default context, and
        /// pairs it with newApp. The new link is only queued on the given context.
        /// </summary>
        public static ProjectAppraisalLink Create(ProjectAppraisalLink pl,Appraisal newApp, LandscapeDBDataContext context)
        {
            var retValue = new ProjectAppraisalLink 
            { 
            Project = pl.Project
            , Appraisal = newApp

            };
            context.InsertOnSubmit(retValue);
            return retValue;
        }
        public static ProjectAppraisalLink Create(Project project , Appraisal appraisal, LandscapeDBDataContext context)
        {
            // Appraisal is assigned before Project. Each setter writes its own key column.
            var retValue = new ProjectAppraisalLink 
            { 
            Appraisal = appraisal
            ,Project = project

            };
            context.InsertOnSubmit(retValue);
            return retValue;
        }
	}
}
