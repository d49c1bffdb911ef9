/*
 * Maps one assignment of a role to a user in the UserRoles table, keyed by the user and role IDs
 * and carrying an order number. Creating an assignment submits it at once. Deleting one first
 * queues deletion of the SecurityLogs entries that refer to the same role and user pair. Setters
 * report changes through OnChange, the Role and User properties lazily load from
 * LandscapeDBDataContext.Default and keep the key columns in step, and the Script methods write
 * matching SQL text.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Landscape.Helper.ThreadedCollections.old;

#pragma warning disable 1591

namespace Landscape.Data
{
    [Table(Name="dbo.UserRoles")]
    public class UserRole : LightBindingDataSource, IDeletable, IScriptUpdate
    {
        private System.Guid _urUserID;
        private System.Guid _urRoleID;
        private byte _urOrder;
        private EntityRef<Role> _Role;
        private EntityRef<User> _User;

        public static bool Cacheable = true;

        public static bool KeepInSync = false;

        /// <summary>
        /// Matches security log rows whose DataID is this role and whose Data2ID is this user. Each
        /// one is queued for deletion through its own DeleteOnSubmit, so the logs go in the same
        /// submit as the role assignment.
        /// </summary>
        public override void DeleteReferences(LandscapeDBDataContext db)
        {
            foreach (var item in db.SecurityLogs.Filter(s => s.DataID == urRoleID && s.Data2ID == urUserID))
            {
                item.DeleteOnSubmit(db);
            }
        }

        #region Factory Methods

        /// <summary>
        /// Unlike factories that only queue, this one submits db immediately, so any other pending
        /// changes on that context are saved as well. urOrder comes from u.UserRoles.Count() at
        /// creation; a count of 2, for example, gives urOrder 2. urUserID is set before User, and
        /// the User setter then writes the same ID again, which raises nothing because the value is
        /// unchanged.
        /// </summary>
        public static UserRole Create(User u, Role r, LandscapeDBDataContext db)
        {
            var result = new UserRole { urUserID = u.uID, User = u, urRoleID = r.rID, Role = r, urOrder = (byte)u.UserRoles.Count() };
            db.InsertOnSubmit(result);
            db.SubmitChanges();
            return result;
        }

        #endregion

        /// <summary>
        /// Deletes by the user and role key pair.
        /// </summary>
        public void ScriptDelete(StringBuilder output)
        {
            output.AppendFormat("\r\nDelete\tdbo.UserRoles \r\nwhere\turUserID = {0}\r\n\tand\turRoleID = {1}",
                LandscapeDBDataContext.ToSql(urUserID), LandscapeDBDataContext.ToSql(urRoleID));
        }

        /// <summary>
        /// Unless OverrideScriptInsert handles the row, emits Exec Upsert_UserRoles with user ID,
        /// role ID and order, in that order.
        /// </summary>
        public void ScriptInsert(StringBuilder output)
        {
            if (OverrideScriptInsert(output))
            {
                return;
            }
            var tableName = "dbo.UserRoles".Substring(4);
            output.AppendFormat("\r\n\tExec Upsert_{0} {1}, {2}, {3}",
                tableName, LandscapeDBDataContext.ToSql(urUserID), LandscapeDBDataContext.ToSql(urRoleID), LandscapeDBDataContext.ToSql(urOrder));
        }

        /// <summary>
        /// Only urOrder is updated; the key pair is the filter.
        /// </summary>
        public void ScriptUpdate(StringBuilder output)
        {
            if (OverrideScriptUpdate(output))
            {
                return;
            }
            output.AppendFormat("\r\nUpdate\tdbo.UserRoles" +
                "\r\n\tset\t\turOrder = {0}" +
                "\r\n\twhere\turUserID = {1}" +
                "\r\n\tand\turRoleID = {2}",
                LandscapeDBDataContext.ToSql(urOrder), LandscapeDBDataContext.ToSql(urUserID), LandscapeDBDataContext.ToSql(urRoleID));
        }

        #region Association Methods

        #endregion

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        private void OnCreated()
        {
            LandscapeDBDataContext.Default.Subscribe(this);
        }

        /// <summary>
        /// The override above queues the matching security log deletions before this row, and all
        /// of them take effect at the next submit.
        /// </summary>
        public void DeleteOnSubmit(LandscapeDBDataContext context)
        {
            DeleteReferences(context);
            context.DeleteOnSubmit(this);
        }

        /// <summary>
        /// Copies only urOrder; the cast throws InvalidCastException if other is not a UserRole.
        /// </summary>
        public override void Update(LightBindingDataSource other)
        {
            var o = (UserRole)other;
            urOrder = o.urOrder;
        }

        public UserRole() : this(true)
        {
        }

        /// <summary>
        /// Subscribes to the default context unless subscribeToChanges is false.
        /// </summary>
        public UserRole(bool subscribeToChanges)
        {
            _Role = default(EntityRef<Role>);
            _User = default(EntityRef<User>);
            if(subscribeToChanges)
            {
                OnCreated();
            }
        }
        public override void Dispose()
        {
            _Role = default(EntityRef<Role>);
            _User = default(EntityRef<User>);
            base.Dispose();
        }
#pragma warning restore 1591

        [PropID(284)]
        [Column(Storage="_urUserID", DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true, UpdateCheck=UpdateCheck.Never)]
        public System.Guid urUserID
        {
            get
            {
                return this._urUserID;
            }
            set
            {
                // The user key can change only while no User entity is held; otherwise a differing
                // value throws ForeignKeyReferenceAlreadyHasValueException.
                if ((this._urUserID != value))
                {
                    if (this._User.HasLoadedOrAssignedValue)
                    {
                        throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
                    }
                    this._urUserID = value;
                    OnChange(284, value);
                }
            }
        }
        
        [PropID(285)]
        [Column(Storage="_urRoleID", DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true, UpdateCheck=UpdateCheck.Never)]
        public System.Guid urRoleID
        {
            get
            {
                return this._urRoleID;
            }
            set
            {
                // The same rule applies to the role key and the Role reference.
                if ((this._urRoleID != value))
                {
                    if (this._Role.HasLoadedOrAssignedValue)
                    {
                        throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
                    }
                    this._urRoleID = value;
                    OnChange(285, value);
                }
            }
        }
        
        [PropID(286)]
        [Column(Storage="_urOrder", DbType="TinyInt NOT NULL", CanBeNull=false)]
        public byte urOrder
        {
            get
            {
                return this._urOrder;
            }
            set
            {
                // Stored in a TinyInt column, so values run from 0 to 255 as the byte type allows.
                if ((this._urOrder != value))
                {
                    this._urOrder = value;
                    OnChange(286, value);
                }
            }
        }
        
        [Association(Name="Role_UserRole", Storage="_Role", ThisKey="urRoleID", OtherKey="rID", IsForeignKey=true)]
        [XmlIgnore]
        public Role Role
        {
            get
            {
                // Loads the role for urRoleID from the default context's Roles on first access and
                // caches it. A SqlException is logged and returns null, and error number 4060 also
                // marks the connection as down.
                try
                {
                    if (!this._Role.HasLoadedOrAssignedValue && !this._Role.HasLoadedOrAssignedValue)
                        this._Role.Entity = LandscapeDBDataContext.Default.Roles[urRoleID].First();
                    return this._Role.Entity;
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
                Role previousValue = this._Role.Entity;
                if (((previousValue != value) 
                            || (this._Role.HasLoadedOrAssignedValue == false)))
                {
                    if ((previousValue != null))
                    {
                        this._Role.Entity = null;
                    }
                    // Reset before urRoleID is written so its setter does not throw; assigning a
                    // null role sets urRoleID to Guid.Empty.
                    this._Role = default(EntityRef<Role>);
                    if ((value != null))
                    {
                        this.urRoleID = value.rID;
                    }
                    else
                    {
                        this.urRoleID = default(System.Guid);
                    }
                    this._Role.Entity = value;
                }
            }
        }

        [Association(Name = "User_UserRole", Storage = "_User", ThisKey = "urUserID", OtherKey = "uID", IsForeignKey = true)]
        [XmlIgnore]
        public User User
        {
            get
            {
                try
                {
                    // Same lazy load and error handling as Role, keyed by urUserID against Users.
                    if (!_User.HasLoadedOrAssignedValue && !_User.HasLoadedOrAssignedValue)
                        _User.Entity = LandscapeDBDataContext.Default.Users[urUserID].First();
                    return _User.Entity;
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
                User previousValue = _User.Entity;
                if (((previousValue != value) 
                            || (_User.HasLoadedOrAssignedValue == false)))
                {
                    if ((previousValue != null))
                    {
                        _User.Entity = null;
                    }
                    // As with Role, the reference is cleared before urUserID changes, and
                    // assigning a null user leaves the key as Guid.Empty.
                    _User = default(EntityRef<User>);
                    if ((value != null))
                    {
                        urUserID = value.uID;
                    }
                    else
                    {
                        urUserID = default(Guid);
                    }
                    _User.Entity = value;
                }
            }
        }
    }
}
