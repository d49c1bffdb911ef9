/*
 * Maps one row of the ProductUsers table, which links a product to a user and records the active
 * session, logon time, machine name and Windows user name. Each column setter stores a value only
 * when it differs from the current one, then reports it through OnChange with that column's
 * PropID. The Product and User properties load their entities lazily from
 * LandscapeDBDataContext.Default and keep puProductID and puUserID matching whatever entity is
 * assigned. ScriptInsert, ScriptUpdate and ScriptDelete write SQL text for the same row into a
 * caller's StringBuilder, addressing it by the product and user key pair.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Text;
using System.Xml.Serialization;
using Landscape.Helper.ThreadedCollections.old;

#pragma warning disable 1591

namespace Landscape.Data
{
    [Table(Name = "dbo.ProductUsers")]
    public class ProductUser : LightBindingDataSource, IDeletable, IScriptUpdate
    {
        /// <summary>
        /// Filled by the database (IsDbGenerated, refreshed by AutoSync.Always), so it has no
        /// meaningful value before the row is inserted; the mapped primary key is the product and
        /// user pair, not this column.
        /// </summary>
        private int _puPrimaryKey_;
        private System.Guid _puProductID;
        private System.Guid _puUserID;
        private System.Nullable<System.Guid> _puActiveSessionID;
        private System.Nullable<System.DateTime> _puLogonTime;
        private string _puMachineName;
        private string _puWinUserName;
        /// <summary>
        /// While either reference holds a loaded or assigned entity, the matching key setter
        /// refuses to change its key column.
        /// </summary>
        private EntityRef<Product> _Product;
        private EntityRef<User> _User;

        public static bool Cacheable = true;

        public static bool KeepInSync = false;

        #region Factory Methods

        /// <summary>
        /// Queues the new link for insert without submitting, so nothing reaches the database until
        /// the caller submits the context. Assigning through the User and Product properties also
        /// fills puUserID and puProductID from those entities' keys.
        /// </summary>
        public static ProductUser Create(User user, Product product, LandscapeDBDataContext context)
        {
            var result = new ProductUser { User = user, Product = product };
            context.InsertOnSubmit(result);
            return result;
        }

        #endregion

        /// <summary>
        /// Identifies the row by the product and user key pair, the two columns marked
        /// IsPrimaryKey, with each value rendered by LandscapeDBDataContext.ToSql.
        /// </summary>
        public void ScriptDelete(StringBuilder output)
        {
            output.AppendFormat("\r\nDelete\tdbo.ProductUsers \r\nwhere\tpuProductID = {0}\r\n\tand\tpuUserID = {1}",
                LandscapeDBDataContext.ToSql(puProductID), LandscapeDBDataContext.ToSql(puUserID));
        }

        /// <summary>
        /// When OverrideScriptInsert returns true, whatever it wrote stands and nothing more is
        /// appended. Otherwise an Exec of an Upsert procedure is emitted with every column except
        /// the database-generated puPrimaryKey_, in the order product, user, session, logon time,
        /// machine name, Windows user name.
        /// </summary>
        public void ScriptInsert(StringBuilder output)
        {
            if (OverrideScriptInsert(output))
            {
                return;
            }
            // Drops the four-character "dbo." prefix, giving "ProductUsers" and so the procedure
            // name Upsert_ProductUsers.
            var tableName = "dbo.ProductUsers".Substring(4);
            output.AppendFormat("\r\n\tExec Upsert_{0} {1}, {2}, {3}, {4}, {5}, {6}",
                tableName, LandscapeDBDataContext.ToSql(puProductID), LandscapeDBDataContext.ToSql(puUserID),
                LandscapeDBDataContext.ToSql(puActiveSessionID), LandscapeDBDataContext.ToSql(puLogonTime), LandscapeDBDataContext.ToSql(puMachineName), LandscapeDBDataContext.ToSql(puWinUserName));
        }

        /// <summary>
        /// Unless OverrideScriptUpdate reports the row as handled, writes an UPDATE of the four
        /// non-key columns filtered by the key pair.
        /// </summary>
        public void ScriptUpdate(StringBuilder output)
        {
            if (OverrideScriptUpdate(output))
            {
                return;
            }
            output.AppendFormat("\r\nUpdate\tdbo.ProductUsers" +
                "\r\n\tset\t\tpuActiveSessionID = {0}, puLogonTime = {1}, puMachineName = {2}, puWinUserName = {3}" +
                "\r\n\twhere\tpuProductID = {4}" +
                "\r\n\tand\tpuUserID = {5}",
                LandscapeDBDataContext.ToSql(puActiveSessionID), LandscapeDBDataContext.ToSql(puLogonTime), LandscapeDBDataContext.ToSql(puMachineName), LandscapeDBDataContext.ToSql(puWinUserName), LandscapeDBDataContext.ToSql(puProductID), LandscapeDBDataContext.ToSql(puUserID));
        }

        #region Association Methods

        #endregion

        /// <summary>
        /// Registers this instance with the shared default context; the constructors call it only
        /// when subscribeToChanges is true.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        private void OnCreated()
        {
            LandscapeDBDataContext.Default.Subscribe(this);
        }

        /// <summary>
        /// DeleteReferences runs first so its deletions are queued ahead of this row; all of them
        /// take effect only when the context submits.
        /// </summary>
        public void DeleteOnSubmit(LandscapeDBDataContext context)
        {
            DeleteReferences(context);
            context.DeleteOnSubmit(this);
        }

        /// <summary>
        /// Copies only the non-key columns, so this instance keeps its own product and user keys
        /// and identity value. The cast throws InvalidCastException if other is not a ProductUser.
        /// </summary>
        public override void Update(LightBindingDataSource other)
        {
            var o = (ProductUser)other;
            puActiveSessionID = o.puActiveSessionID;
            puLogonTime = o.puLogonTime;
            puMachineName = o.puMachineName;
            puWinUserName = o.puWinUserName;
        }

        /// <summary>
        /// Chains to the overload with true, so instances built this way are subscribed to
        /// LandscapeDBDataContext.Default; pass false to skip the subscription.
        /// </summary>
        public ProductUser() : this(true)
        {
        }

        public ProductUser(bool subscribeToChanges)
        {
            _Product = default(EntityRef<Product>);
            _User = default(EntityRef<User>);
            if(subscribeToChanges)
            {
                OnCreated();
            }
        }
        /// <summary>
        /// Clears the cached Product and User references before the base class disposes the rest.
        /// </summary>
        public override void Dispose()
        {
            _Product = default(EntityRef<Product>);
            _User = default(EntityRef<User>);
            base.Dispose();
        }
#pragma warning restore 1591

        [PropID(334)]
        [Column(Storage="_puPrimaryKey_", AutoSync=AutoSync.Always, DbType="Int NOT NULL IDENTITY", IsDbGenerated=true, CanBeNull=false)]
        public int puPrimaryKey_
        {
            get
            {
                return this._puPrimaryKey_;
            }
            set
            {
                if ((this._puPrimaryKey_ != value))
                {
                    this._puPrimaryKey_ = value;
                    OnChange(334, value);
                }
            }
        }
        
        [PropID(335)]
        [Column(Storage="_puProductID", DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true, UpdateCheck=UpdateCheck.Never)]
        public System.Guid puProductID
        {
            get
            {
                return this._puProductID;
            }
            set
            {
                // The key may change only while no Product entity is held. Once Product is loaded
                // or assigned, a differing value throws
                // ForeignKeyReferenceAlreadyHasValueException, so the association has to be
                // changed through the Product property instead.
                if ((this._puProductID != value))
                {
                    if (this._Product.HasLoadedOrAssignedValue)
                    {
                        throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
                    }
                    this._puProductID = value;
                    OnChange(335, value);
                }
            }
        }
        
        [PropID(336)]
        [Column(Storage="_puUserID", DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true, UpdateCheck=UpdateCheck.Never)]
        public System.Guid puUserID
        {
            get
            {
                return this._puUserID;
            }
            set
            {
                if ((this._puUserID != value))
                {
                    if (this._User.HasLoadedOrAssignedValue)
                    {
                        throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
                    }
                    this._puUserID = value;
                    OnChange(336, value);
                }
            }
        }
        
        [PropID(337)]
        [Column(Storage="_puActiveSessionID", DbType="UniqueIdentifier")]
        public System.Nullable<System.Guid> puActiveSessionID
        {
            get
            {
                return this._puActiveSessionID;
            }
            set
            {
                if ((this._puActiveSessionID != value))
                {
                    this._puActiveSessionID = value;
                    OnChange(337, value);
                }
            }
        }
        
        [PropID(338)]
        [Column(Storage="_puLogonTime", DbType="DateTime")]
        public System.Nullable<System.DateTime> puLogonTime
        {
            get
            {
                return this._puLogonTime;
            }
            set
            {
                if ((this._puLogonTime != value))
                {
                    this._puLogonTime = value;
                    OnChange(338, value);
                }
            }
        }
        
        [PropID(339)]
        [Column(Storage="_puMachineName", DbType="NVarChar(50)")]
        public string puMachineName
        {
            get
            {
                return this._puMachineName;
            }
            set
            {
                // OnChange fires only when Converter.IsEquivalentTo, using an invariant-culture
                // comparison, reports the old and new names as different; puWinUserName below
                // follows the same rule.
                if (!Converter.IsEquivalentTo(this._puMachineName, value, StringComparison.InvariantCulture))
                {
                    this._puMachineName = value;
                    OnChange(339, value);
                }
            }
        }
        
        [PropID(340)]
        [Column(Storage="_puWinUserName", DbType="NVarChar(50)")]
        public string puWinUserName
        {
            get
            {
                return this._puWinUserName;
            }
            set
            {
                if (!Converter.IsEquivalentTo(this._puWinUserName, value, StringComparison.InvariantCulture))
                {
                    this._puWinUserName = value;
                    OnChange(340, value);
                }
            }
        }
        
        [Association(Name="Product_ProductUser", Storage="_Product", ThisKey="puProductID", OtherKey="pID", IsForeignKey=true)]
        [XmlIgnore]
        public Product Product
        {
            get
            {
                // On first use, loads the product for puProductID from the default context's
                // Products and caches it in _Product, so later reads return the cached entity. A
                // SqlException is logged and turns into a null result; other exception types
                // propagate to the caller.
                try
                {
                    if (!this._Product.HasLoadedOrAssignedValue && !this._Product.HasLoadedOrAssignedValue)
                        this._Product.Entity = LandscapeDBDataContext.Default.Products[puProductID].First();
                    return this._Product.Entity;
                }
                catch (System.Data.SqlClient.SqlException ex)
                {
                    // Error number 4060 is the one case that also flags the shared connection as
                    // down through Connection.ConnectionIsDown.
                    if (ex.Number == 4060)
                    {
                      Connection.ConnectionIsDown = true;
                    }
                    ((Exception)ex).WriteToLog();
                    return null;
                }
            }
            set
            {
                // Acts when a different product is assigned or when nothing has been assigned yet;
                // assigning the same, already held product again does nothing.
                Product previousValue = this._Product.Entity;
                if (((previousValue != value) 
                            || (this._Product.HasLoadedOrAssignedValue == false)))
                {
                    if ((previousValue != null))
                    {
                        this._Product.Entity = null;
                    }
                    // Resetting the EntityRef clears HasLoadedOrAssignedValue. This must happen
                    // before the key is written, or the puProductID setter would throw
                    // ForeignKeyReferenceAlreadyHasValueException.
                    this._Product = default(EntityRef<Product>);
                    if ((value != null))
                    {
                        this.puProductID = value.pID;
                    }
                    else
                    {
                        // Assigning null leaves the key as Guid.Empty.
                        this.puProductID = default(System.Guid);
                    }
                    // The entity is stored last, once the key already matches it.
                    this._Product.Entity = value;
                }
            }
        }
        
        [Association(Name="User_ProductUser", Storage="_User", ThisKey="puUserID", OtherKey="uID", IsForeignKey=true)]
        [XmlIgnore]
        public User User
        {
            get
            {
                // Same lazy load and error handling as Product, keyed by puUserID against the
                // Users collection.
                try
                {
                    if (!this._User.HasLoadedOrAssignedValue && !this._User.HasLoadedOrAssignedValue)
                        this._User.Entity = LandscapeDBDataContext.Default.Users[puUserID].First();
                    return this._User.Entity;
                }
                catch (System.Data.SqlClient.SqlException ex)
                {
                    if (ex.Number == 4060)
                    {
                      Connection.ConnectionIsDown = true;
                    }
                    ((Exception)ex).WriteToLog();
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
                    // As with Product, the reference is reset before the puUserID setter runs so
                    // that the key change is allowed; assigning a null user sets the key to
                    // Guid.Empty.
                    this._User = default(EntityRef<User>);
                    if ((value != null))
                    {
                        this.puUserID = value.uID;
                    }
                    else
                    {
                        this.puUserID = default(System.Guid);
                    }
                    this._User.Entity = value;
                }
            }
        }
    }
}
