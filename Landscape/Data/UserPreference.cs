/*
 * Maps one named preference value of a user in the UserPreferences table, keyed by the user's ID
 * together with the preference's own upID. Setters report differing values through OnChange with
 * their PropID. The User property lazily loads the owning user from LandscapeDBDataContext.Default
 * and keeps upUserID matching it. The Script methods write SQL for the same row into a
 * StringBuilder.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Landscape.Helper.ThreadedCollections.old;

namespace Landscape.Data
{
    [Table(Name = "dbo.UserPreferences")]
    public class UserPreference : LightBindingDataSource, IDeletable, IScriptUpdate
    {
        private Guid _upUserID;
        private string _upName;
        /// <summary>
        /// Held in a Variant column mapped NOT NULL, so it can carry values of different types but
        /// must not be null when saved.
        /// </summary>
        private object _upValue;
        private Guid _upID;
        private EntityRef<User> _User;

        public static bool Cacheable = true;

        public static bool KeepInSync = false;

        #region Factory Methods

        /// <summary>
        /// Gives each new preference a fresh upID from Guid.NewGuid and queues it for insert
        /// without submitting. upValue is not set here, and because its column is NOT NULL, it has
        /// to be assigned before the context submits.
        /// </summary>
        public static UserPreference Create(Guid userID, string name, LandscapeDBDataContext context)
        {
            var result = new UserPreference { upUserID = userID, upName = name, upID = Guid.NewGuid() };
            context.InsertOnSubmit(result);
            return result;
        }

        #endregion

        public override string ToString()
        {
            return upName;
        }

        /// <summary>
        /// Deletes by the key pair upUserID and upID; upName plays no part in identifying the row.
        /// </summary>
        public void ScriptDelete(StringBuilder output)
        {
            output.AppendFormat("\r\nDelete\tdbo.UserPreferences \r\nwhere\tupUserID = {0}\r\n\tand\tupID = {1}",
                LandscapeDBDataContext.ToSql(upUserID), LandscapeDBDataContext.ToSql(upID));
        }

        /// <summary>
        /// Unless OverrideScriptInsert handles the row, emits Exec Upsert_UserPreferences with user
        /// ID, name, value and ID in that order. The table part of the name comes from dropping the
        /// four-character "dbo." prefix.
        /// </summary>
        public void ScriptInsert(StringBuilder output)
        {
            if (OverrideScriptInsert(output))
            {
                return;
            }
            var tableName = "dbo.UserPreferences".Substring(4);
            output.AppendFormat("\r\n\tExec Upsert_{0} {1}, {2}, {3}, {4}",
                tableName, LandscapeDBDataContext.ToSql(upUserID), LandscapeDBDataContext.ToSql(upName), LandscapeDBDataContext.ToSql(upValue), LandscapeDBDataContext.ToSql(upID));
        }

        /// <summary>
        /// Only name and value are updated; the two key columns serve as the filter.
        /// </summary>
        public void ScriptUpdate(StringBuilder output)
        {
            if (OverrideScriptUpdate(output))
            {
                return;
            }
            output.AppendFormat("\r\nUpdate\tdbo.UserPreferences" +
                "\r\n\tset\t\tupName = {0}, upValue = {1}" +
                "\r\n\twhere\tupUserID = {2}" +
                "\r\n\tand\tupID = {3}",
                LandscapeDBDataContext.ToSql(upName), LandscapeDBDataContext.ToSql(upValue), LandscapeDBDataContext.ToSql(upUserID), LandscapeDBDataContext.ToSql(upID));
        }

        #region Association Methods

        #endregion

        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        private void OnCreated()
        {
            LandscapeDBDataContext.Default.Subscribe(this);
        }

        /// <summary>
        /// The base class's DeleteReferences queues its work before this row's own delete, and
        /// everything runs at the next submit.
        /// </summary>
        public void DeleteOnSubmit(LandscapeDBDataContext context)
        {
            DeleteReferences(context);
            context.DeleteOnSubmit(this);
        }

        /// <summary>
        /// Copies name and value only, leaving both keys untouched; the cast throws
        /// InvalidCastException for any other type.
        /// </summary>
        public override void Update(LightBindingDataSource other)
        {
            var o = (UserPreference)other;
            upName = o.upName;
            upValue = o.upValue;
        }

        public UserPreference() : this(true)
        {
        }

        /// <summary>
        /// Subscribes to the default context unless subscribeToChanges is false.
        /// </summary>
        public UserPreference(bool subscribeToChanges)
        {
            _User = default(EntityRef<User>);
            if (subscribeToChanges)
            {
                OnCreated();
            }
        }
        public override void Dispose()
        {
            _User = default(EntityRef<User>);
            base.Dispose();
        }
        [PropID(306)]
        [Column(Storage = "_upUserID", DbType = "UniqueIdentifier NOT NULL", IsPrimaryKey = true, UpdateCheck = UpdateCheck.Never)]
        public Guid upUserID
        {
            get
            {
                return _upUserID;
            }
            set
            {
                // upUserID can change only while no User is held. With a user loaded or assigned,
                // a differing value throws ForeignKeyReferenceAlreadyHasValueException.
                if (_upUserID != value)
                {
                    if (_User.HasLoadedOrAssignedValue)
                    {
                        throw new ForeignKeyReferenceAlreadyHasValueException();
                    }
                    _upUserID = value;
                    OnChange(306, value);
                }
            }
        }

        [PropID(307)]
        [Column(Storage = "_upName", DbType = "NVarChar(50) NOT NULL", CanBeNull = false)]
        public string upName
        {
            get
            {
                return _upName;
            }
            set
            {
                if (!Converter.IsEquivalentTo(_upName, value, StringComparison.InvariantCulture))
                {
                    _upName = value;
                    OnChange(307, value);
                }
            }
        }

        [PropID(308)]
        [Column(Storage = "_upValue", DbType = "Variant NOT NULL", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public object upValue
        {
            get
            {
                return _upValue;
            }
            set
            {
                // Compared through Converter.IsEquivalentTo without a string comparison, since the
                // value need not be a string.
                if (!Converter.IsEquivalentTo(_upValue, value))
                {
                    _upValue = value;
                    OnChange(308, value);
                }
            }
        }

        [PropID(309)]
        [Column(Storage = "_upID", DbType = "UniqueIdentifier NOT NULL", IsPrimaryKey = true, UpdateCheck = UpdateCheck.Never)]
        public Guid upID
        {
            get
            {
                return _upID;
            }
            set
            {
                // upID has no association, so unlike upUserID it can be changed at any time.
                if (_upID != value)
                {
                    _upID = value;
                    OnChange(309, value);
                }
            }
        }

        [Association(Name = "User_UserPreference", Storage = "_User", ThisKey = "upUserID", OtherKey = "uID", IsForeignKey = true)]
        [XmlIgnore]
        public User User
        {
            get
            {
                // Loads the user for upUserID from the default context on first access and caches
                // it. A SqlException is logged and yields null, and error number 4060 also sets
                // Connection.ConnectionIsDown.
                try
                {
                    if (!_User.HasLoadedOrAssignedValue && !_User.HasLoadedOrAssignedValue)
                        _User.Entity = LandscapeDBDataContext.Default.Users[upUserID].First();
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
                var previousValue = _User.Entity;
                if (((previousValue != value) 
                            || (_User.HasLoadedOrAssignedValue == false)))
                {
                    if ((_User.Entity != null))
                    {
                        _User.Entity = null;
                    }
                    // The reference is reset before upUserID is written so that setter does not
                    // throw; assigning a null user leaves upUserID as Guid.Empty.
                    _User = default(EntityRef<User>);
                    if ((value != null))
                    {
                        upUserID = value.uID;
                    }
                    else
                    {
                        upUserID = default(Guid);
                    }
                    _User.Entity = value;
                }
            }
        }
    }
}
