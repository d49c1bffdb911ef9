/*
 * Maps one row of dbo.Security for LINQ to SQL. A who key, sWhoID, is shared by the Role and User
 * associations. A what key, sWhatID, is shared by the Project, SecurityElement, Appraisal and
 * AppraisalQuestion associations. Each column setter stores a changed value and reports it through
 * OnChange with the number from its PropID attribute. Association getters look up the related row
 * by key in LandscapeDBDataContext.Default on first read, and association setters write that row's
 * key back into sWhoID or sWhatID. The Script methods append T-SQL for the four editable columns
 * that Update copies, sWhoID, sWhatID, sReadOnly and sHidden, and locate the row by sID.
 */
using System;
using System.Linq;
using System.Text;
using System.Data.Linq.Mapping;
using System.Data.Linq;
using System.Xml.Serialization;
using System.Data.SqlClient;
using System.Data.Common;
using System.Windows;
using System.Windows.Controls;
using SelleRia;
using Landscape.Helper.ThreadedCollections.old;

namespace Landscape.Data
{
    [Table(Name = "dbo.Security")]
    [Serializable]
    public class Security : LightBindingDataSource, IDeletable, IScriptUpdate
    {
        private int _Identity_;
        private System.Guid _sID;
        private System.Guid _sWhoID;
        private System.Guid _sWhatID;
        /// <summary>
        /// _sReadOnly and _sHidden hold tri-state codes that IsReadOnly and IsHidden decode: 2 maps
        /// to null, 1 to true, and any other byte to false.
        /// </summary>
        private byte _sReadOnly;
        private byte _sHidden;
        /// <summary>
        /// Backing stores for the database-generated GUID columns below. Only their own setters
        /// write them in this class, and the associations key on sWhoID and sWhatID instead.
        /// </summary>
        private System.Guid _sUserID;
        private System.Guid _sRoleID;
        private System.Guid _sSecurityElementID;
        private System.Guid _sAppraisalID;
        private System.Guid _sProjectID;
        private System.Guid _sAppraisalQuestionID;

        /// <summary>
        /// References for the six associations, filled lazily. Role and User share sWhoID and the
        /// other four share sWhatID. Whether any of them has been loaded or assigned decides
        /// whether the key setters accept a new value.
        /// </summary>
        private EntityRef<Project> _Project;
        private EntityRef<Role> _Role;
        private EntityRef<SecurityElement> _SecurityElement;
        private EntityRef<User> _User;
        private EntityRef<Appraisal> _Appraisal;
        private EntityRef<AppraisalQuestion> _AppraisalQuestion;
        /// <summary>
        /// Static settings shared by every Security instance. AlsoCache names the two key columns
        /// that the association getters look up by.
        /// </summary>
        public static bool Cacheable = true;
        public static bool KeepInSync = false;
        public static bool PreCache = true;
        public static string[] AlsoCache = { "sWhatID", "sWhoID" };

        /// <summary>
        /// Marks each SecurityLog whose DataID equals this row's sID for deletion through its own
        /// DeleteOnSubmit on db. DeleteOnSubmit runs this before it queues the Security row itself.
        /// </summary>
        public override void DeleteReferences(LandscapeDBDataContext db)
        {
            foreach (SecurityLog sl in db.SecurityLogs.Filter(s => s.DataID == this.sID))
                sl.DeleteOnSubmit(db);
        }

        public bool? IsHidden
        {
            // Decodes sHidden. With sHidden = 2 the result is null, 1 gives true, and 0 or any
            // other byte, such as 3, gives false.
            get { return sHidden == 2 ? null : (bool?)(sHidden == 1); }
        }

        public bool? IsReadOnly
        {
            // Same decoding as IsHidden, applied to sReadOnly. The Guid-based Create sets
            // sReadOnly to 2, so a row made that way reads null here. The entity-based Create
            // leaves it at 0, which reads false.
            get {  return sReadOnly == 2 ? null : (bool?)(sReadOnly == 1); }
        }

        #region IScriptUpdate Members
        
        /// <summary>
        /// Appends a delete statement located only by sID, with the key formatted by
        /// LandscapeDBDataContext.ToSql. The text goes into output and is not run here.
        /// </summary>
        public void ScriptDelete(System.Text.StringBuilder output)
        {
            output.AppendFormat("\r\nDelete\tdbo.Security \r\nwhere\tsID = {0}"
, LandscapeDBDataContext.ToSql(this.sID)
);
        }

        public void ScriptInsert(System.Text.StringBuilder output)
        {
            // When the inherited OverrideScriptInsert returns true, the default upsert text below
            // is not appended.
            if (OverrideScriptInsert(output))
                return;

            // Strips the schema prefix by its byte count. "dbo." is 4 bytes in UTF-8, so
            // Substring(4) of "dbo.Security" gives "Security" and the text becomes Exec
            // Upsert_Security.
            string localTable = "dbo.Security".Substring(System.Text.UTF8Encoding.UTF8.GetByteCount("dbo."));
            // The arguments are positional, so their order (sID, sWhoID, sWhatID, sReadOnly,
            // sHidden) must match the procedure's parameter order. Identity_ and the generated
            // GUID columns are not passed.
            output.AppendFormat("\r\n\tExec Upsert_{0} {1}, {2}, {3}, {4}, {5}",
localTable,
LandscapeDBDataContext.ToSql(this.sID),
LandscapeDBDataContext.ToSql(this.sWhoID),
LandscapeDBDataContext.ToSql(this.sWhatID),
LandscapeDBDataContext.ToSql(this.sReadOnly),
LandscapeDBDataContext.ToSql(this.sHidden)
);
        }

        public void ScriptUpdate(System.Text.StringBuilder output)
        {
            // A true result from the inherited hook skips the default update text.
            if (OverrideScriptUpdate(output))
                return;

            // Sets only the four editable columns and locates the row by sID. sID is placeholder
            // {4}, so it comes last in the argument list.
            output.AppendFormat("\r\nUpdate\tdbo.Security" +
                                "\r\n\tset\t\tsWhoID = {0}, sWhatID = {1}, sReadOnly = {2}, sHidden = {3}" +
                                "\r\n\twhere\tsID = {4}"
, LandscapeDBDataContext.ToSql(this.sWhoID)
, LandscapeDBDataContext.ToSql(this.sWhatID)
, LandscapeDBDataContext.ToSql(this.sReadOnly)
, LandscapeDBDataContext.ToSql(this.sHidden)
, LandscapeDBDataContext.ToSql(this.sID)
);
        }

        #endregion

        /// <summary>
        /// Registers the instance with the shared default data context. The constructor reaches
        /// this only when it is given true, which the parameterless constructor passes, and both
        /// Create factories go through that constructor.
        /// </summary>
        private void OnCreated()
        {
            Landscape.Data.LandscapeDBDataContext.Default.Subscribe(this);
        }

        #region IDeletable Members

        /// <summary>
        /// Queues the dependent SecurityLog rows first and then this row on the given context.
        /// </summary>
        public void DeleteOnSubmit(LandscapeDBDataContext context)
        {
            this.DeleteReferences(context);
            context.DeleteOnSubmit(this);
        }

        #endregion
        /// <summary>
        /// Copies the four editable columns through their setters, so each changed value raises
        /// OnChange; sID, Identity_ and the generated GUID columns are left as they are. The cast
        /// throws if other is not a Security. A different sWhoID or sWhatID throws here if a
        /// matching association on this instance is already loaded or assigned.
        /// </summary>
        public override void Update(LightBindingDataSource other)
        {
            var o = (Security)other;

            this.sWhoID = o.sWhoID;
            this.sWhatID = o.sWhatID;
            this.sReadOnly = o.sReadOnly;
            this.sHidden = o.sHidden;
        }

        /// <summary>
        /// Subscribes by default, so object initializers such as those in Create register the new
        /// instance with LandscapeDBDataContext.Default.
        /// </summary>
        public Security() : this(true)
        {
        }

        /// <summary>
        /// Passing false builds an instance that is not subscribed. Every entity reference starts
        /// in its default state, which counts as neither loaded nor assigned, so the key setters'
        /// guards start open.
        /// </summary>
        public Security(Boolean subscribeToChanges)
        {
            this._Project = default(EntityRef<Project>);
            this._Role = default(EntityRef<Role>);
            this._SecurityElement = default(EntityRef<SecurityElement>);
            this._User = default(EntityRef<User>);
            this._Appraisal = default(EntityRef<Appraisal>);
            this._AppraisalQuestion = default(EntityRef<AppraisalQuestion>);
            if (subscribeToChanges)
                OnCreated();
        }

        /// <summary>
        /// Returns every association to its unloaded state before the base cleanup runs.
        /// </summary>
        public override void Dispose()
        {
            this._Project = default(EntityRef<Project>);
            this._Role = default(EntityRef<Role>);
            this._SecurityElement = default(EntityRef<SecurityElement>);
            this._User = default(EntityRef<User>);
            this._Appraisal = default(EntityRef<Appraisal>);
            this._AppraisalQuestion = default(EntityRef<AppraisalQuestion>);
            base.Dispose();
        }

        /// <summary>
        /// Database IDENTITY value. IsDbGenerated with AutoSync.Always makes LINQ to SQL read it
        /// back after saves, and it is neither scripted nor copied by Update. The number passed to
        /// OnChange (125) matches this PropID, and every column below follows the same pairing.
        /// </summary>
        [global::Landscape.Helper.ThreadedCollections.old.PropIDAttribute(125)]
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Identity_", AutoSync = AutoSync.Always, DbType = "Int NOT NULL IDENTITY", IsDbGenerated = true, CanBeNull = false)]
        public int Identity_
        {
            get
            {
                return this._Identity_;
            }
            set
            {
                if ((this._Identity_ != value))
                {
                    this._Identity_ = value;
                    this.OnChange(125, value);
                }
            }
        }

        /// <summary>
        /// Primary key, assigned in code by both Create factories with Guid.NewGuid.
        /// UpdateCheck.Never keeps it out of LINQ to SQL's optimistic-concurrency comparison, and
        /// every Script method locates the row by it.
        /// </summary>
        [global::Landscape.Helper.ThreadedCollections.old.PropIDAttribute(126)]
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_sID", DbType = "UniqueIdentifier NOT NULL", IsPrimaryKey = true, UpdateCheck = UpdateCheck.Never)]
        public System.Guid sID
        {
            get
            {
                return this._sID;
            }
            set
            {
                if ((this._sID != value))
                {
                    this._sID = value;
                    this.OnChange(126, value);
                }
            }
        }

        [global::Landscape.Helper.ThreadedCollections.old.PropIDAttribute(127)]
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_sWhoID", DbType = "UniqueIdentifier NOT NULL", CanBeNull = false)]
        public System.Guid sWhoID
        {
            get
            {
                return this._sWhoID;
            }
            set
            {
                if ((this._sWhoID != value))
                {
                    // A different key is refused while Role or User is loaded or assigned, since
                    // that reference would then disagree with sWhoID. The association setters
                    // reset their own reference before writing the key so that this check passes.
                    // For example, reading User loads _User, and assigning a different sWhoID
                    // afterwards throws.
                    if ((this._Role.HasLoadedOrAssignedValue || this._User.HasLoadedOrAssignedValue))
                    {
                        throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
                    }
                    this._sWhoID = value;
                    this.OnChange(127, value);
                }
            }
        }

        [global::Landscape.Helper.ThreadedCollections.old.PropIDAttribute(128)]
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_sWhatID", DbType = "UniqueIdentifier NOT NULL", CanBeNull = false)]
        public System.Guid sWhatID
        {
            get
            {
                return this._sWhatID;
            }
            set
            {
                if ((this._sWhatID != value))
                {
                    // Same guard for the what key, which four associations share. Once any of
                    // Project, SecurityElement, Appraisal or AppraisalQuestion is loaded or
                    // assigned, a different sWhatID throws.
                    if ((this._Project.HasLoadedOrAssignedValue || this._SecurityElement.HasLoadedOrAssignedValue || this._Appraisal.HasLoadedOrAssignedValue || this._AppraisalQuestion.HasLoadedOrAssignedValue))
                    {
                        throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
                    }
                    this._sWhatID = value;
                    this.OnChange(128, value);
                }
            }
        }

        [global::Landscape.Helper.ThreadedCollections.old.PropIDAttribute(129)]
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_sReadOnly", DbType = "TinyInt NOT NULL", CanBeNull = false)]
        public byte sReadOnly
        {
            get
            {
                return this._sReadOnly;
            }
            set
            {
                if ((this._sReadOnly != value))
                {
                    this._sReadOnly = value;
                    this.OnChange(129, value);
                }
            }
        }

        [global::Landscape.Helper.ThreadedCollections.old.PropIDAttribute(130)]
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_sHidden", DbType = "TinyInt NOT NULL", CanBeNull = false)]
        public byte sHidden
        {
            get
            {
                return this._sHidden;
            }
            set
            {
                if ((this._sHidden != value))
                {
                    this._sHidden = value;
                    this.OnChange(130, value);
                }
            }
        }

        /// <summary>
        /// This column and the four GUID columns after it are database-generated with
        /// AutoSync.Always, so LINQ to SQL refreshes them from the database after insert and
        /// update. This class never scripts or copies them.
        /// </summary>
        [global::Landscape.Helper.ThreadedCollections.old.PropIDAttribute(131)]
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_sUserID", AutoSync = AutoSync.Always, DbType = "UniqueIdentifier NOT NULL", IsDbGenerated = true, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public System.Guid sUserID
        {
            get
            {
                return this._sUserID;
            }
            set
            {
                if ((this._sUserID != value))
                {
                    this._sUserID = value;
                    this.OnChange(131, value);
                }
            }
        }

        [global::Landscape.Helper.ThreadedCollections.old.PropIDAttribute(132)]
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_sRoleID", AutoSync = AutoSync.Always, DbType = "UniqueIdentifier NOT NULL", IsDbGenerated = true, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public System.Guid sRoleID
        {
            get
            {
                return this._sRoleID;
            }
            set
            {
                if ((this._sRoleID != value))
                {
                    this._sRoleID = value;
                    this.OnChange(132, value);
                }
            }
        }

        [global::Landscape.Helper.ThreadedCollections.old.PropIDAttribute(133)]
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_sSecurityElementID", AutoSync = AutoSync.Always, DbType = "UniqueIdentifier NOT NULL", IsDbGenerated = true, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public System.Guid sSecurityElementID
        {
            get
            {
                return this._sSecurityElementID;
            }
            set
            {
                if ((this._sSecurityElementID != value))
                {
                    this._sSecurityElementID = value;
                    this.OnChange(133, value);
                }
            }
        }

        [global::Landscape.Helper.ThreadedCollections.old.PropIDAttribute(134)]
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_sAppraisalID", AutoSync = AutoSync.Always, DbType = "UniqueIdentifier NOT NULL", IsDbGenerated = true, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public System.Guid sAppraisalID
        {
            get
            {
                return this._sAppraisalID;
            }
            set
            {
                if ((this._sAppraisalID != value))
                {
                    this._sAppraisalID = value;
                    this.OnChange(134, value);
                }
            }
        }

        [global::Landscape.Helper.ThreadedCollections.old.PropIDAttribute(135)]
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_sProjectID", AutoSync = AutoSync.Always, DbType = "UniqueIdentifier NOT NULL", IsDbGenerated = true, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public System.Guid sProjectID
        {
            get
            {
                return this._sProjectID;
            }
            set
            {
                if ((this._sProjectID != value))
                {
                    this._sProjectID = value;
                    this.OnChange(135, value);
                }
            }
        }

        [global::Landscape.Helper.ThreadedCollections.old.PropIDAttribute(136)]
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_sAppraisalQuestionID", AutoSync = AutoSync.Always, DbType = "UniqueIdentifier NOT NULL", IsDbGenerated = true, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public System.Guid sAppraisalQuestionID
        {
            get
            {
                return this._sAppraisalQuestionID;
            }
            set
            {
                if ((this._sAppraisalQuestionID != value))
                {
                    this._sAppraisalQuestionID = value;
                    this.OnChange(136, value);
                }
            }
        }

        [global::System.Data.Linq.Mapping.AssociationAttribute(Name = "Project_Security", Storage = "_Project", ThisKey = "sWhatID", OtherKey = "pID", IsForeignKey = true)]
        [global::System.Xml.Serialization.XmlIgnore]
        public Landscape.Data.Project Project
        {
            get
            {
                try
                {
                    // Queries by sWhatID only while the reference has not been loaded or assigned.
                    // FirstOrDefault stores null when no Project has that key. Assigning Entity,
                    // even null, counts as assigned, so later reads don't query again, and from
                    // then on the sWhatID guard refuses a different key.
                    if ((!this._Project.HasLoadedOrAssignedValue && !this._Project.HasLoadedOrAssignedValue))
                        this._Project.Entity = LandscapeDBDataContext.Default.Projects[this.sWhatID].FirstOrDefault();
                    return this._Project.Entity;
                }
                catch (SqlException e) 
                {
                    // A SqlException is logged and turned into a null result. Error number 4060
                    // also sets the shared Connection.ConnectionIsDown flag. Other exception types
                    // are not caught here.
                    if (e.Number == 4060)
                        Connection.ConnectionIsDown = true;
                    
                    e.WriteToLog();
                    return null;
                }
            }
            set
            {
                Project previousValue = this._Project.Entity;
                // The body also runs when nothing has been assigned yet. So assigning null to a
                // fresh instance still sets sWhatID to Guid.Empty.
                if (((previousValue != value) 
                            || (this._Project.HasLoadedOrAssignedValue == false)))
                {
                    if ((previousValue != null))
                    {
                        this._Project.Entity = null;
                    }
                    // Resetting this reference before writing sWhatID clears its own loaded flag
                    // so the key setter's guard passes. The other three sWhatID associations are
                    // not reset, so if one of them is loaded or assigned, a different pID makes
                    // the next write throw.
                    this._Project = default(EntityRef<Project>);
                    if ((value != null))
                    {
                        this.sWhatID = value.pID;
                    }
                    else
                    {
                        this.sWhatID = default(System.Guid);
                    }
                    // Assigned last, after the key, so the reference and sWhatID agree.
                    this._Project.Entity = value;
                }
            }
        }

        [global::System.Data.Linq.Mapping.AssociationAttribute(Name = "Role_Security", Storage = "_Role", ThisKey = "sWhoID", OtherKey = "rID", IsForeignKey = true)]
        [global::System.Xml.Serialization.XmlIgnore]
        public Landscape.Data.Role Role
        {
            get
            {
                try
                {
                    // Same lazy lookup by sWhoID against Roles. First() expects a Role whose rID
                    // equals sWhoID; unlike FirstOrDefault, it does not return null when none
                    // matches.
                    if ((!this._Role.HasLoadedOrAssignedValue && !this._Role.HasLoadedOrAssignedValue))
                        this._Role.Entity = LandscapeDBDataContext.Default.Roles[this.sWhoID].First();
                    return this._Role.Entity;
                }
                catch (SqlException e) 
                {
                    if (e.Number == 4060)
                        Connection.ConnectionIsDown = true;

                    e.WriteToLog();
                    return null;
                }
            }
            set
            {
                Role previousValue = this._Role.Entity;
                if (((previousValue != value) 
                            || (this._Role.HasLoadedOrAssignedValue == false)))
                {
                    if ((previousValue != null))
                    {
                        this._Role.Entity = null;
                    }
                    // Same order as Project: clear this reference, then write sWhoID (rID, or
                    // Guid.Empty for null), then assign. If User is loaded or assigned, a
                    // different rID makes the key write throw.
                    this._Role = default(EntityRef<Role>);
                    if ((value != null))
                    {
                        this.sWhoID = value.rID;
                    }
                    else
                    {
                        this.sWhoID = default(System.Guid);
                    }
                    this._Role.Entity = value;
                }
            }
        }

        [global::System.Data.Linq.Mapping.AssociationAttribute(Name = "SecurityElement_Security", Storage = "_SecurityElement", ThisKey = "sWhatID", OtherKey = "seID", IsForeignKey = true)]
        [global::System.Xml.Serialization.XmlIgnore]
        public Landscape.Data.SecurityElement SecurityElement
        {
            get
            {
                try
                {
                    // Lazy lookup by sWhatID against SecurityElements. FirstOrDefault gives null
                    // when no seID matches.
                    if ((!this._SecurityElement.HasLoadedOrAssignedValue && !this._SecurityElement.HasLoadedOrAssignedValue))
                        this._SecurityElement.Entity = LandscapeDBDataContext.Default.SecurityElements[this.sWhatID].FirstOrDefault();
                    return this._SecurityElement.Entity;
                }
                catch (SqlException e) 
                {
                    if (e.Number == 4060)
                        Connection.ConnectionIsDown = true;

                    e.WriteToLog();
                    return null;
                }
            }
            set
            {
                SecurityElement previousValue = this._SecurityElement.Entity;
                if (((previousValue != value) 
                            || (this._SecurityElement.HasLoadedOrAssignedValue == false)))
                {
                    if ((previousValue != null))
                    {
                        this._SecurityElement.Entity = null;
                    }
                    // Clears only this reference before writing seID into sWhatID. A loaded
                    // Project, Appraisal or AppraisalQuestion with a different key makes that
                    // write throw.
                    this._SecurityElement = default(EntityRef<SecurityElement>);
                    if ((value != null))
                    {
                        this.sWhatID = value.seID;
                    }
                    else
                    {
                        this.sWhatID = default(System.Guid);
                    }
                    this._SecurityElement.Entity = value;
                }
            }
        }

        [global::System.Data.Linq.Mapping.AssociationAttribute(Name = "User_Security", Storage = "_User", ThisKey = "sWhoID", OtherKey = "uID", IsForeignKey = true)]
        [global::System.Xml.Serialization.XmlIgnore]
        public Landscape.Data.User User
        {
            get
            {
                try
                {
                    // Lazy lookup by sWhoID against Users. Like Role, it uses First(), which
                    // expects a User whose uID matches.
                    if ((!this._User.HasLoadedOrAssignedValue && !this._User.HasLoadedOrAssignedValue))
                        this._User.Entity = LandscapeDBDataContext.Default.Users[this.sWhoID].First();
                    return this._User.Entity;
                }
                catch (SqlException e) 
                {
                    if (e.Number == 4060)
                        Connection.ConnectionIsDown = true;

                    e.WriteToLog();
                    return null;
                }
            }
            set
            {
                User previousValue = this._User.Entity;
                if (((previousValue != value) 
                            || (this._User.HasLoadedOrAssignedValue == false)))
                {
                    if ((previousValue != null))
                    {
                        this._User.Entity = null;
                    }
                    // User and Role both write sWhoID. Setting one resets only its own reference
                    // and leaves the other in place.
                    this._User = default(EntityRef<User>);
                    if ((value != null))
                    {
                        this.sWhoID = value.uID;
                    }
                    else
                    {
                        this.sWhoID = default(System.Guid);
                    }
                    this._User.Entity = value;
                }
            }
        }

        [global::System.Data.Linq.Mapping.AssociationAttribute(Name = "Appraisal_Security", Storage = "_Appraisal", ThisKey = "sWhatID", OtherKey = "aID", IsForeignKey = true)]
        [global::System.Xml.Serialization.XmlIgnore]
        public Landscape.Data.Appraisal Appraisal
        {
            get
            {
                try
                {
                    // Lazy lookup by sWhatID against Appraisals, giving null when no aID matches.
                    if ((!this._Appraisal.HasLoadedOrAssignedValue && !this._Appraisal.HasLoadedOrAssignedValue))
                        this._Appraisal.Entity = LandscapeDBDataContext.Default.Appraisals[this.sWhatID].FirstOrDefault();
                    return this._Appraisal.Entity;
                }
                catch (SqlException e) 
                {
                    if (e.Number == 4060)
                        Connection.ConnectionIsDown = true;

                    e.WriteToLog();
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
                    // Clears this reference, then writes aID (or Guid.Empty for null) into
                    // sWhatID, then assigns the entity.
                    this._Appraisal = default(EntityRef<Appraisal>);
                    if ((value != null))
                    {
                        this.sWhatID = value.aID;
                    }
                    else
                    {
                        this.sWhatID = default(System.Guid);
                    }
                    this._Appraisal.Entity = value;
                }
            }
        }

        [global::System.Data.Linq.Mapping.AssociationAttribute(Name = "AppraisalQuestion_Security", Storage = "_AppraisalQuestion", ThisKey = "sWhatID", OtherKey = "aqID", IsForeignKey = true)]
        [global::System.Xml.Serialization.XmlIgnore]
        public Landscape.Data.AppraisalQuestion AppraisalQuestion
        {
            get
            {
                try
                {
                    // Lazy lookup by sWhatID against AppraisalQuestions, giving null when no aqID
                    // matches.
                    if ((!this._AppraisalQuestion.HasLoadedOrAssignedValue && !this._AppraisalQuestion.HasLoadedOrAssignedValue))
                        this._AppraisalQuestion.Entity = LandscapeDBDataContext.Default.AppraisalQuestions[this.sWhatID].FirstOrDefault();
                    return this._AppraisalQuestion.Entity;
                }
                catch (SqlException e) 
                {
                    if (e.Number == 4060)
                        Connection.ConnectionIsDown = true;

                    e.WriteToLog();
                    return null;
                }
            }
            set
            {
                AppraisalQuestion previousValue = this._AppraisalQuestion.Entity;
                if (((previousValue != value) 
                            || (this._AppraisalQuestion.HasLoadedOrAssignedValue == false)))
                {
                    if ((previousValue != null))
                    {
                        this._AppraisalQuestion.Entity = null;
                    }
                    // Same clear, write-key, assign order as the other sWhatID associations, using
                    // aqID.
                    this._AppraisalQuestion = default(EntityRef<AppraisalQuestion>);
                    if ((value != null))
                    {
                        this.sWhatID = value.aqID;
                    }
                    else
                    {
                        this.sWhatID = default(System.Guid);
                    }
                    this._AppraisalQuestion.Entity = value;
                }
            }
        }

        /// <summary>
        /// Builds a row with a fresh sID and assigns each non-null entity through its association
        /// setter, which also writes sWhoID or sWhatID. sHidden and sReadOnly stay 0, so IsHidden
        /// and IsReadOnly read false. If two entities for the same key are passed with different
        /// IDs, such as a user and a role, the second assignment throws
        /// ForeignKeyReferenceAlreadyHasValueException. The row is then queued with InsertOnSubmit.
        /// </summary>
        public static Security Create(User user, Role role, Project project, Appraisal appraisal, AppraisalQuestion question, SecurityElement se, LandscapeDBDataContext context)
        {
            Security s = new Security { sID = Guid.NewGuid() };
            if (user != null) s.User = user;
            if (role != null) s.Role = role;
            if (project != null) s.Project = project;
            if (appraisal != null) s.Appraisal = appraisal;
            if (question != null) s.AppraisalQuestion = question;
            if (se != null) s.SecurityElement = se;
            context.InsertOnSubmit(s);
            return s;
        }

        public static Security Create(Guid whoID, Guid whatID, LandscapeDBDataContext context)
        {
            // Sets the keys directly without assigning any entity, so the key setters' guards
            // cannot fire. Both flags are set to 2, which IsHidden and IsReadOnly report as null.
            Security s = new Security { sID = Guid.NewGuid(), sWhatID = whatID, sWhoID = whoID, sHidden = 2, sReadOnly = 2 };
            context.InsertOnSubmit(s);
            return s;
        }
    }
}
