/*
 * Maps one row of dbo.Sites to a bindable LINQ to SQL object holding a site's name, organisation,
 * optional address, mail and proxy server settings, binary password and licence values, and a
 * timestamp. Each mapped setter compares first and passes its PropID and value to OnChange only
 * when the value changes. The Organisation and Address associations load lazily from
 * LandscapeDBDataContext.Default and, when assigned, rewrite the matching foreign key column.
 * DeleteOnSubmit queues the site's user-site links and security logs ahead of the site itself, and
 * the Script methods render the twelve non-identity columns as T-SQL text.
 */
using Landscape.Helper.ThreadedCollections.old;

using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq;
using System.Text;

namespace Landscape.Data
{
    [global::System.Data.Linq.Mapping.TableAttribute(Name = "dbo.Sites")]
    public class Site : LightBindingDataSource, IDeletable, IScriptUpdate
    {
        /// <summary>
        /// Backing field for the database-generated Identity_ column; neither Update nor either
        /// script writes it.
        /// </summary>
        private int _Identity_;

        private System.Guid _sID;

        private System.Guid _sOrganisationID;

        private string _sEmailServerAddress;

        private string _sEmailServerLogOnName;

        /// <summary>
        /// The two password fields and the licence field hold System.Data.Linq.Binary values, which
        /// the setters compare by content.
        /// </summary>
        private System.Data.Linq.Binary _sEmailServerPassword;

        private string _sProxyServerAddress;

        private string _sProxyServerLogOnName;

        private System.Data.Linq.Binary _sProxyServerPassword;

        /// <summary>
        /// Nullable because a site may have no address; a null id matches the nullable
        /// UniqueIdentifier column.
        /// </summary>
        private System.Nullable<System.Guid> _sAddressID;

        private string _sName;

        private System.Data.Linq.Binary _sLicense;

        private System.DateTime _sTimeStamp;

        /// <summary>
        /// Association holders start as default and are reset in Dispose; their loaded flag decides
        /// whether the matching foreign key setter may run.
        /// </summary>
        private EntityRef<Organisation> _Organisation;

        private EntityRef<Address> _Address;

        /// <summary>
        /// Forwards to sName, so edits here still pass through the change check.
        /// </summary>
        public string Name
        {
            get { return sName; }
            set { sName = value;  }
        }
        /// <summary>
        /// Queues deletion of each UserSites row whose usSiteID is this site and each security log
        /// whose DataID is sID; nothing is submitted here.
        /// </summary>
        public override void DeleteReferences(LandscapeDBDataContext db)
        {
            foreach (var item in db.UserSites.Filter(usr => usr.usSiteID == sID))
            {
                item.DeleteOnSubmit(db);
            }

            foreach (var item in db.SecurityLogs.Filter(s => s.DataID == sID))
            {
                item.DeleteOnSubmit(db);
            }
        }
        /// <summary>
        /// Returns Name, which is null while sName has never been set.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }

        #region Compare Database Override

        
        /// <summary>
        /// Always appends the Delete keyed on sID; there is no override hook for deletes.
        /// </summary>
        public void ScriptDelete(StringBuilder output)
        {
            output.AppendFormat(@"
Delete	dbo.Sites 
where	sID = {0}", LandscapeDBDataContext.ToSql(sID));
        }

        public void ScriptInsert(StringBuilder output)
        {
            if (OverrideScriptInsert(output)) return;
            const string table = "dbo.Sites";
            // Gives "Sites", so the statement calls Upsert_Sites.
            var procedureName = table.Substring("dbo.".Length);
            // Twelve positional arguments, sID first and sTimeStamp last. Identity_ is omitted
            // because the database generates it, and the binary passwords and licence go through
            // ToSql like every other value.
            output.AppendFormat(@"
	Exec Upsert_{0} {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9}, {10}, {11}, {12}", procedureName
, LandscapeDBDataContext.ToSql(sID)
, LandscapeDBDataContext.ToSql(sOrganisationID)
, LandscapeDBDataContext.ToSql(sEmailServerAddress)
, LandscapeDBDataContext.ToSql(sEmailServerLogOnName)
, LandscapeDBDataContext.ToSql(sEmailServerPassword)
, LandscapeDBDataContext.ToSql(sProxyServerAddress)
, LandscapeDBDataContext.ToSql(sProxyServerLogOnName)
, LandscapeDBDataContext.ToSql(sProxyServerPassword)
, LandscapeDBDataContext.ToSql(sAddressID)
, LandscapeDBDataContext.ToSql(sName)
, LandscapeDBDataContext.ToSql(sLicense)
, LandscapeDBDataContext.ToSql(sTimeStamp)
);
        }

        public void ScriptUpdate(StringBuilder output)
        {
            // When the override hook reports that it wrote the script, nothing is appended.
            if (OverrideScriptUpdate(output)) return;
            // Eleven set clauses fill placeholders 0 to 10, and the key fills placeholder 11 in
            // the where clause; adding a column means renumbering the key placeholder.
            output.AppendFormat(@"
Update	dbo.Sites
	set		sOrganisationID = {0}, sEmailServerAddress = {1}, sEmailServerLogOnName = {2}, sEmailServerPassword = {3}, sProxyServerAddress = {4}, sProxyServerLogOnName = {5}, sProxyServerPassword = {6}, sAddressID = {7}, sName = {8}, sLicense = {9}, sTimeStamp = {10}
	where	sID = {11}"
, LandscapeDBDataContext.ToSql(sOrganisationID)
, LandscapeDBDataContext.ToSql(sEmailServerAddress)
, LandscapeDBDataContext.ToSql(sEmailServerLogOnName)
, LandscapeDBDataContext.ToSql(sEmailServerPassword)
, LandscapeDBDataContext.ToSql(sProxyServerAddress)
, LandscapeDBDataContext.ToSql(sProxyServerLogOnName)
, LandscapeDBDataContext.ToSql(sProxyServerPassword)
, LandscapeDBDataContext.ToSql(sAddressID)
, LandscapeDBDataContext.ToSql(sName)
, LandscapeDBDataContext.ToSql(sLicense)
, LandscapeDBDataContext.ToSql(sTimeStamp)
, LandscapeDBDataContext.ToSql(sID)
);
        }

#endregion

        #region Partials

        private void OnCreated()
        {
            Landscape.Data.LandscapeDBDataContext.Default.Subscribe(this);
        }

        public static bool Cacheable = true;
        public static bool KeepInSync = false;

        /// <summary>
        /// The user-site links and security logs are queued before the site row, so the dependants
        /// go ahead of the row they point at.
        /// </summary>
        public void DeleteOnSubmit(LandscapeDBDataContext context)
        {
            DeleteReferences(context);
            context.DeleteOnSubmit(this);
        }

        /// <summary>
        /// Throws InvalidCastException for anything but a Site. Every non-key column is copied
        /// through its setter, so OnChange fires only for differing values. sOrganisationID and
        /// sAddressID throw ForeignKeyReferenceAlreadyHasValueException if their association is
        /// loaded and the id changes, which can stop the copy partway, with earlier columns already
        /// copied.
        /// </summary>
        public override void Update(LightBindingDataSource other)
        {
            var src = (Site)other;
            sOrganisationID = src.sOrganisationID;
            sEmailServerAddress = src.sEmailServerAddress;
            sEmailServerLogOnName = src.sEmailServerLogOnName;
            sEmailServerPassword = src.sEmailServerPassword;
            sProxyServerAddress = src.sProxyServerAddress;
            sProxyServerLogOnName = src.sProxyServerLogOnName;
            sProxyServerPassword = src.sProxyServerPassword;
            sAddressID = src.sAddressID;
            sName = src.sName;
            sLicense = src.sLicense;
            sTimeStamp = src.sTimeStamp;
        }

        public Site()
            : this(true)
        {
        }

        public Site(bool subscribeToChanges)
        {
            // Both associations start empty, so their first read triggers a lazy load; passing
            // false skips the subscription to LandscapeDBDataContext.Default.
            _Organisation = default(EntityRef<Organisation>);
            _Address = default(EntityRef<Address>);
            if (subscribeToChanges)
            {
                OnCreated();
            }
        }

        public override void Dispose()
        {
            // Clears both cached association entities before the base class disposes.
            _Organisation = default(EntityRef<Organisation>);
            _Address = default(EntityRef<Address>);
            base.Dispose();
        }

        #endregion

        /// <summary>
        /// IsDbGenerated with AutoSync.Always makes LINQ to SQL read the value back after inserts
        /// and updates, replacing whatever the setter stored.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Identity_", AutoSync= AutoSync.Always, DbType = "Int NOT NULL IDENTITY", IsDbGenerated = true, CanBeNull = false)]
        [PropIDAttribute(239)]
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
                    this.OnChange(239, value);
                }
            }
        }

        /// <summary>
        /// Primary key; UpdateCheck.Never keeps it out of the optimistic concurrency check, and
        /// Update never copies it.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_sID", DbType = "UniqueIdentifier NOT NULL", IsPrimaryKey = true, UpdateCheck = UpdateCheck.Never)]
        [PropIDAttribute(240)]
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
                    this.OnChange(240, value);
                }
            }
        }

        /// <summary>
        /// NOT NULL, so clearing the Organisation association stores Guid.Empty here rather than
        /// null.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_sOrganisationID", DbType = "UniqueIdentifier NOT NULL", CanBeNull = false)]
        [PropIDAttribute(241)]
        public System.Guid sOrganisationID
        {
            get
            {
                return this._sOrganisationID;
            }
            set
            {
                if ((this._sOrganisationID != value))
                {
                    // Blocks a direct id change while an Organisation entity is loaded or
                    // assigned; the Organisation setter resets the association first and so can
                    // change it.
                    if (this._Organisation.HasLoadedOrAssignedValue)
                    {
                        throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
                    }
                    this._sOrganisationID = value;
                    this.OnChange(241, value);
                }
            }
        }

        /// <summary>
        /// NVarChar(50) column compared with EqualsInvariant, so only a differing string raises
        /// OnChange.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_sEmailServerAddress", DbType = "NVarChar(50)")]
        [PropIDAttribute(242)]
        public string sEmailServerAddress
        {
            get
            {
                return this._sEmailServerAddress;
            }
            set
            {
                if ((!this._sEmailServerAddress.EqualsInvariant(value)))
                {
                    this._sEmailServerAddress = value;
                    this.OnChange(242, value);
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_sEmailServerLogOnName", DbType = "NVarChar(50)")]
        [PropIDAttribute(243)]
        public string sEmailServerLogOnName
        {
            get
            {
                return this._sEmailServerLogOnName;
            }
            set
            {
                if ((!this._sEmailServerLogOnName.EqualsInvariant(value)))
                {
                    this._sEmailServerLogOnName = value;
                    this.OnChange(243, value);
                }
            }
        }

        /// <summary>
        /// Image columns are marked UpdateCheck.Never, so LINQ to SQL leaves them out of its
        /// optimistic concurrency check.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_sEmailServerPassword", DbType = "Image", UpdateCheck = UpdateCheck.Never)]
        [PropIDAttribute(244)]
        public System.Data.Linq.Binary sEmailServerPassword
        {
            get
            {
                return this._sEmailServerPassword;
            }
            set
            {
                // Binary's != compares contents, so assigning a copy with the same bytes raises no
                // OnChange.
                if ((this._sEmailServerPassword != value))
                {
                    this._sEmailServerPassword = value;
                    this.OnChange(244, value);
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_sProxyServerAddress", DbType = "NVarChar(50)")]
        [PropIDAttribute(245)]
        public string sProxyServerAddress
        {
            get
            {
                return this._sProxyServerAddress;
            }
            set
            {
                if ((!this._sProxyServerAddress.EqualsInvariant(value)))
                {
                    this._sProxyServerAddress = value;
                    this.OnChange(245, value);
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_sProxyServerLogOnName", DbType = "NVarChar(50)")]
        [PropIDAttribute(246)]
        public string sProxyServerLogOnName
        {
            get
            {
                return this._sProxyServerLogOnName;
            }
            set
            {
                if ((!this._sProxyServerLogOnName.EqualsInvariant(value)))
                {
                    this._sProxyServerLogOnName = value;
                    this.OnChange(246, value);
                }
            }
        }

        /// <summary>
        /// Handled like sEmailServerPassword: an Image column, a content comparison and no
        /// concurrency check.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_sProxyServerPassword", DbType = "Image", UpdateCheck = UpdateCheck.Never)]
        [PropIDAttribute(247)]
        public System.Data.Linq.Binary sProxyServerPassword
        {
            get
            {
                return this._sProxyServerPassword;
            }
            set
            {
                if ((this._sProxyServerPassword != value))
                {
                    this._sProxyServerPassword = value;
                    this.OnChange(247, value);
                }
            }
        }

        /// <summary>
        /// Nullable foreign key; null means the site has no address and is what clearing the
        /// Address association stores.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_sAddressID", DbType = "UniqueIdentifier")]
        [PropIDAttribute(248)]
        public System.Nullable<System.Guid> sAddressID
        {
            get
            {
                return this._sAddressID;
            }
            set
            {
                if ((this._sAddressID != value))
                {
                    // Same guard as sOrganisationID: while an Address entity is loaded or
                    // assigned, the id changes only through the Address setter.
                    if (this._Address.HasLoadedOrAssignedValue)
                    {
                        throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
                    }
                    this._sAddressID = value;
                    this.OnChange(248, value);
                }
            }
        }

        /// <summary>
        /// Backs both Name and ToString.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_sName", DbType = "NVarChar(50)")]
        [PropIDAttribute(249)]
        public string sName
        {
            get
            {
                return this._sName;
            }
            set
            {
                if ((!this._sName.EqualsInvariant(value)))
                {
                    this._sName = value;
                    this.OnChange(249, value);
                }
            }
        }

        /// <summary>
        /// Licence bytes are compared and stored like the password columns, with no concurrency
        /// check.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_sLicense", DbType = "Image", UpdateCheck = UpdateCheck.Never)]
        [PropIDAttribute(250)]
        public System.Data.Linq.Binary sLicense
        {
            get
            {
                return this._sLicense;
            }
            set
            {
                if ((this._sLicense != value))
                {
                    this._sLicense = value;
                    this.OnChange(250, value);
                }
            }
        }

        /// <summary>
        /// SmallDateTime keeps only minute precision and a narrower range than DateTime, so stored
        /// values are rounded to the minute and default(DateTime) lies outside its range.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_sTimeStamp", DbType = "SmallDateTime NOT NULL", CanBeNull = false)]
        [PropIDAttribute(251)]
        public System.DateTime sTimeStamp
        {
            get
            {
                return this._sTimeStamp;
            }
            set
            {
                if ((this._sTimeStamp != value))
                {
                    this._sTimeStamp = value;
                    this.OnChange(251, value);
                }
            }
        }

        [global::System.Data.Linq.Mapping.AssociationAttribute(Name = "Organisation_Site", Storage = "_Organisation", ThisKey = "sOrganisationID", OtherKey = "oID", IsForeignKey = true), global::System.Xml.Serialization.XmlIgnore]
        public Organisation Organisation
        {
            get
            {
                try
                {
                    // Loads the organisation from LandscapeDBDataContext.Default on first access
                    // and caches it in the EntityRef. Only SqlException is caught, so an empty
                    // lookup lets First throw InvalidOperationException.
                    if ((!this._Organisation.HasLoadedOrAssignedValue && !this._Organisation.HasLoadedOrAssignedValue))
                    {
                        this._Organisation.Entity = Landscape.Data.LandscapeDBDataContext.Default.Organisations[this.sOrganisationID].First();
                    }
                    return this._Organisation.Entity;
                }
                catch (System.Data.SqlClient.SqlException ex)
                {
                    if (ex.Number == 4060) // "Invalid database name" - Happens when, for example, the engine server is running but the database is not available
                    {
                        Connection.ConnectionIsDown = true;
                    }

                    Converter.WriteToLog(ex);

                    // The exception came before the entity was stored, so the association stays
                    // unloaded and the next read runs the query again.
                    return null;
                }
            }
            set
            {
                // Runs when the entity differs or nothing is loaded. Resetting the EntityRef
                // clears its loaded flag, so the sOrganisationID setter does not throw. Storing
                // the entity last marks it assigned, so later direct id changes are blocked, and
                // after assigning null, reads return null without a lookup.
                var previousValue = this._Organisation.Entity;
                if (((previousValue != value) 
                            || (this._Organisation.HasLoadedOrAssignedValue == false)))
                {
                    if ((previousValue != null))
                    {
                        this._Organisation.Entity = null;
                    }
                    this._Organisation = default(EntityRef<Organisation>);
                    if ((value != null))
                    {
                        this.sOrganisationID = value.oID;
                    }
                    else
                    {
                        this.sOrganisationID = default(System.Guid);
                    }
                    this._Organisation.Entity = value;
                }
            }
        }
        
        [global::System.Data.Linq.Mapping.AssociationAttribute(Name = "Address_Site", Storage = "_Address", ThisKey = "sAddressID", OtherKey = "aID", IsForeignKey = true), global::System.Xml.Serialization.XmlIgnore]
        public Address Address
        {
            get
            {
                try
                {
                    // Same lazy load and SqlException handling as Organisation, keyed on the
                    // nullable sAddressID.
                    if ((!this._Address.HasLoadedOrAssignedValue && !this._Address.HasLoadedOrAssignedValue))
                    {
                        this._Address.Entity = Landscape.Data.LandscapeDBDataContext.Default.Addresses[this.sAddressID].First();
                    }
                    return this._Address.Entity;
                }
                catch (System.Data.SqlClient.SqlException ex)
                {
                    if (ex.Number == 4060) // "Invalid database name" - Happens when, for example, the engine server is running but the database is not available
                    {
                        Connection.ConnectionIsDown = true;
                    }

                    Converter.WriteToLog(ex);

                    return null;
                }
            }
            set
            {
                // Same reset order as the Organisation setter. A null value stores a null
                // sAddressID, so the site ends with no address and reads return null without a
                // query.
                var previousValue = this._Address.Entity;
                if (((previousValue != value) 
                            || (this._Address.HasLoadedOrAssignedValue == false)))
                {
                    if ((previousValue != null))
                    {
                        this._Address.Entity = null;
                    }
                    this._Address = default(EntityRef<Address>);
                    if ((value != null))
                    {
                        this.sAddressID = value.aID;
                    }
                    else
                    {
                        this.sAddressID = default(Nullable<System.Guid>);
                    }
                    this._Address.Entity = value;
                }
            }
        }
    }
}
