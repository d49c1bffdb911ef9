/*
 * Maps one row of dbo.ProjectLinks, a directed link from one Project (plSourceID, exposed as
 * Project) to another (plDestinationID, exposed as Project1). Each key is guarded by its own
 * cached entity: once that entity is loaded or assigned, the key setter throws. The association
 * setters therefore reset the cache, write the key and then cache the new entity. The getters load
 * lazily through the shared Default context. The scripting methods emit T-SQL keyed on both Guids.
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
	[Table(Name="dbo.ProjectLinks")]
	public class ProjectLink : LightBindingDataSource, IDeletable,IScriptUpdate
	{
		private System.Guid _plSourceID;
		private System.Guid _plDestinationID;
		private EntityRef<Project> _Project;
		/// <summary>
		/// Caches the destination Project. It is kept separate from _Project because both
		/// associations target the same Project type.
		/// </summary>
		private EntityRef<Project> _Project1;

		[PropID(326)][Column(Storage="_plSourceID", DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true, UpdateCheck=UpdateCheck.Never)]
		public System.Guid plSourceID
		{
			get
			{
				return this._plSourceID;
			}
			set
			{
				if (this._plSourceID != value)
				{
					// Guarded by the source-side cache _Project, not by _Project1.
					if ((_Project.HasLoadedOrAssignedValue))
						throw new ForeignKeyReferenceAlreadyHasValueException();
					this._plSourceID = value;
				OnChange(326,value);
				}
			}
		}
		[PropID(327)][Column(Storage="_plDestinationID", DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true, UpdateCheck=UpdateCheck.Never)]
		public System.Guid plDestinationID
		{
			get
			{
				return this._plDestinationID;
			}
			set
			{
				if (this._plDestinationID != value)
				{
					// Guarded by the destination-side cache _Project1.
					if ((_Project1.HasLoadedOrAssignedValue))
						throw new ForeignKeyReferenceAlreadyHasValueException();
					this._plDestinationID = value;
				OnChange(327,value);
				}
			}
		}
		
		
		[System.Data.Linq.Mapping.Association(Name="Project_ProjectLink", Storage="_Project", ThisKey="plSourceID", OtherKey="pID", IsForeignKey=true)]
		[XmlIgnore]

		public Project Project
		{
			get
			{
                try
                {
                    // When nothing is cached, the source Project is loaded by plSourceID through
                    // LandscapeDBDataContext.Default and kept for later reads.
                    if ((!_Project.HasLoadedOrAssignedValue && (!_Project.HasLoadedOrAssignedValue) && (!_Project.HasLoadedOrAssignedValue && !_Project.HasLoadedOrAssignedValue)))
					    this._Project.Entity = LandscapeDBDataContext.Default.Projects[this.plSourceID].First();
					return this._Project.Entity;
				}
				catch (System.Data.SqlClient.SqlException exp)
				{
					// On a SqlException, error 4060 flags the connection as down and the error is
					// logged. Null is returned uncached, so the next read tries again. Other
					// exception types are not caught.
					if (exp.Number == 4060)
						Connection.ConnectionIsDown = true;
					Converter.WriteToLog(exp);
					return null;
				}
			}
			set
			{
				Project previousValue = this._Project.Entity;
				// The body also runs when nothing is loaded, so null on a fresh link sets
				// plSourceID to Guid.Empty.
				if (((previousValue != value) 
							|| (this._Project.HasLoadedOrAssignedValue == false)))
				{
					if ((previousValue != null))
					{
						this._Project.Entity = null;
									}
					// This reset must precede the key write; otherwise the plSourceID setter
					// throws.
					this._Project = default(EntityRef<Project> );
					if ((value != null))
					{
						this.plSourceID = value.pID;
					}
					else
					{
						this.plSourceID = default(System.Guid);
					}
					// Cached after the key is written. For example, assigning a project with pID S
					// leaves plSourceID equal to S and caches that project.
					this._Project.Entity = value;
					
				}
				
			}
		}
		[System.Data.Linq.Mapping.Association(Name="Project_ProjectLink1", Storage="_Project1", ThisKey="plDestinationID", OtherKey="pID", IsForeignKey=true)]
		[XmlIgnore]

		public Project Project1
		{
			get
			{
                try
                {
                    // Same lazy load as Project, but keyed by plDestinationID.
                    if ((!_Project1.HasLoadedOrAssignedValue && (!_Project1.HasLoadedOrAssignedValue) && (!_Project1.HasLoadedOrAssignedValue && !_Project1.HasLoadedOrAssignedValue)))
					    this._Project1.Entity = LandscapeDBDataContext.Default.Projects[this.plDestinationID].First();
					return this._Project1.Entity;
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
				Project previousValue = this._Project1.Entity;
				if (((previousValue != value) 
							|| (this._Project1.HasLoadedOrAssignedValue == false)))
				{
					if ((previousValue != null))
					{
						this._Project1.Entity = null;
									}
					// Resetting before the plDestinationID write avoids the key setter's
					// exception.
					this._Project1 = default(EntityRef<Project> );
					if ((value != null))
					{
						this.plDestinationID = value.pID;
					}
					else
					{
						this.plDestinationID = default(System.Guid);
					}
					this._Project1.Entity = value;
					
				}
				
			}
		}
		#region IScriptUpdate Members

		public void  ScriptDelete(StringBuilder output)
		{
			
			// Both key columns must match, so a single directed link is removed. The reverse link
			// from destination to source is left alone.
			output.AppendFormat(@"
Delete	dbo.ProjectLinks 
where	plSourceID = {0}
	and	plDestinationID = {1}",
	LandscapeDBDataContext.ToSql(this.plSourceID),LandscapeDBDataContext.ToSql(this.plDestinationID));
		}
	

		public void ScriptInsert(StringBuilder output)
		{

            // A true result from the override means the default upsert is not emitted.
            if (OverrideScriptInsert(output))
                return;
			// The table name loses its "dbo." prefix, giving Upsert_ProjectLinks.
			var sTableName = "dbo.ProjectLinks".Substring(4);
			output.AppendFormat("\r\n	Exec Upsert_{0} {1}, {2}",
														sTableName,
														LandscapeDBDataContext.ToSql(plSourceID),LandscapeDBDataContext.ToSql(plDestinationID)
														);
		}

		/// <summary>
		/// Both columns are key columns, so no update statement is built here. Only the override
		/// hook runs, and its result is ignored.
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

		public void DeleteOnSubmit(LandscapeDBDataContext context)
		{
			// References are queued before the link so that they are removed in the same submit.
			DeleteReferences(context);
			context.DeleteOnSubmit(this);
		}

		public override void Update(LightBindingDataSource other)
		{
			var value = (ProjectLink)other;
		}

		public ProjectLink() : this(true)
		{ }
		/// <summary>
		/// With false, the instance is not registered with the Default context.
		/// </summary>
		public ProjectLink(bool subscribeToChanges)
		{
			_Project = default(EntityRef<Project>) ;
			_Project1 = default(EntityRef<Project>) ;
			if(subscribeToChanges)
				OnCreated();
		}
        /// <summary>
        /// Releases both cached projects before base disposal.
        /// </summary>
        public override void Dispose()
        {
            _Project = default(EntityRef<Project>);
            _Project1 = default(EntityRef<Project>);

            base.Dispose();
        }

        /// <summary>
        /// source becomes plSourceID and destination becomes plDestinationID. The link is only
        /// queued on the given context.
        /// </summary>
        public static ProjectLink Create(Project source, Project destination, LandscapeDBDataContext context)
        {
            var retValue = new ProjectLink 
            { 
            Project = source
            , Project1 = destination

            };
            context.InsertOnSubmit(retValue);
            return retValue;
        }
	}
}
