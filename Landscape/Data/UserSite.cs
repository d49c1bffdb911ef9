/*
 * Maps a row of dbo.UserSites, which links one User to one Site through a two-column primary key
 * of usUserID and usSiteID, and exposes both ends as lazily loaded references. The key setters
 * throw when the matching reference is already loaded or assigned. The User and Site setters
 * therefore reset their reference before writing the key, and Create builds a link by assigning
 * both objects and queuing the insert. Deleting a link first queues the SecurityLog rows that
 * carry the same site and user ids. The delete and upsert scripts identify the row by both keys.
 */
using System;
using System.Text;
using System.Linq;
using System.Linq.Expressions;
using System.Data.Linq.Mapping;
using System.Xml.Serialization;
using System.Data.Linq;
using System.Data;
using System.Data.SqlClient;
using Landscape.Data;
using Landscape.Helper.ThreadedCollections.old;

namespace Landscape.Data
{
    [Table(Name = "dbo.UserSites")]
    public class UserSite : LightBindingDataSource, IDeletable, IScriptUpdate
    {

        private System.Guid _usUserID;

        private System.Guid _usSiteID;

        private EntityRef<User> _User;

        private EntityRef<Site> _Site;

        #region Scripting Operations

        public override void DeleteReferences(LandscapeDBDataContext db)
        {
            // A SecurityLog is queued only when its DataID equals usSiteID and its Data2ID equals
            // usUserID, so logs for the same site under another user are kept.
            foreach (SecurityLog v in db.SecurityLogs.Filter(s => s.DataID == this.usSiteID && s.Data2ID == this.usUserID))
            {
                ((IDeletable)v).DeleteOnSubmit(db);
            }
        }

        public static UserSite Create(User user, Site site, LandscapeDBDataContext context)
        {
            // The initializer runs the Site and then the User setters, which fill usSiteID and
            // usUserID from the objects. The new UserSite also subscribes to the default context.
            UserSite result = new UserSite()
            {
                Site = site
                ,
                User = user
            };
            // Only queued here; the row is written when the caller submits the context.
            context.InsertOnSubmit(result);
            return result;
        }

        public void ScriptDelete(StringBuilder output)
        {
            // Both key columns are matched, because neither id alone identifies a link.
            output.AppendFormat("\r\nDelete\tdbo.UserSites \r\nwhere\tusUserID = {0}\r\n\tand\tusSiteID = {1}"
                    , LandscapeDBDataContext.ToSql(this.usUserID),
                    LandscapeDBDataContext.ToSql(this.usSiteID));
        }

        public void ScriptInsert(StringBuilder output)
        {
            if (OverrideScriptInsert(output))
                return;
            string tableName = "dbo.UserSites".Substring(4);
            // Exec Upsert_UserSites receives the user id then the site id, positionally.
            output.AppendFormat("\r\n\tExec Upsert_{0} {1}, {2}",
                tableName
                ,  LandscapeDBDataContext.ToSql(this.usUserID)
                ,  LandscapeDBDataContext.ToSql(this.usSiteID)
            );
        }

        public void ScriptUpdate(StringBuilder output)
        {
            // Both mapped columns are primary-key columns, so no set clause is written, unlike the
            // update scripts of the other tables. The output changes only if the override hook
            // writes to it.
            if (OverrideScriptUpdate(output))
                return;
        }

        #endregion

        /// <summary>
        /// Static, so each value applies to the UserSite type as a whole; Cacheable starts true and
        /// KeepInSync false.
        /// </summary>
        public  static bool Cacheable = true;

        public static bool KeepInSync = false;

        #region ConstructToBlankString
        
        
        private void OnCreated()
        {
            LandscapeDBDataContext.Default.Subscribe(this);
        }
        
        public void DeleteOnSubmit(LandscapeDBDataContext context)
        {
            this.DeleteReferences(context);
            context.DeleteOnSubmit(this);
        }

        public override void Update(LightBindingDataSource other)
        {
            // Only the cast runs, so a non-UserSite argument still throws, and no field is copied.
            UserSite otherUserSite = (UserSite)other;
        }

        #endregion

        #region Constructors

        public UserSite() : this(subscribeToChanges: true) { }

        public UserSite(bool subscribeToChanges)
        {
            // Both references start with no loaded or assigned value, so the key setters accept
            // the first ids and the first reads perform lookups.
            _User = default(EntityRef<User>);
            _Site = default(EntityRef<Site>);
            if (subscribeToChanges)
            {
                OnCreated();
            }
        }

        #endregion

        public override void Dispose()
        {
            // Drops cached User and Site objects before the base class disposes.
            _User = default(EntityRef<User>);
            _Site = default(EntityRef<Site>);
            base.Dispose();
        }

        #region Association Mapping

        [Landscape.Helper.ThreadedCollections.old.PropID(287)]
        [Column(Storage = "_usUserID", DbType = "UniqueIdentifier NOT NULL", IsPrimaryKey = true, UpdateCheck = UpdateCheck.Never)]
        public System.Guid usUserID
        {
            get
            {
                return this._usUserID;
            }
            set
            {
                if (System.Converter.IsEquivalentTo(this._usUserID,value))
                {
                    return;
                }
                // Writing the key directly while a User is loaded or assigned throws
                // ForeignKeyReferenceAlreadyHasValueException. Assign User instead, because its
                // setter clears the reference first.
                if ( _User.HasLoadedOrAssignedValue)
                {
                    throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
                }
                this._usUserID = value;
                this.OnChange(287, value);
            }
        }

        [Landscape.Helper.ThreadedCollections.old.PropID(288)]
        [Column(Storage = "_usSiteID", DbType = "UniqueIdentifier NOT NULL", IsPrimaryKey = true, UpdateCheck = UpdateCheck.Never)]
        public System.Guid usSiteID
        {
            get
            {
                return this._usSiteID;
            }
            set
            {
                if (System.Converter.IsEquivalentTo(this._usSiteID,value))
                {
                    return;
                }
                // Same rule as usUserID: once a Site is loaded or assigned, change the link
                // through the Site property.
                if ( _Site.HasLoadedOrAssignedValue)
                {
                    throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
                }
                this._usSiteID = value;
                this.OnChange(288,value);
            }
        }

        /// <summary>
        /// Joins usUserID to User.uID. XmlIgnore keeps the user object out of XML, leaving the
        /// Guid.
        /// </summary>
        [Association(Name = "User_UserSite", Storage = "_User", ThisKey = "usUserID", OtherKey = "uID", IsForeignKey = true)]
        [XmlIgnore]
        public User User
        {
            get
            {
                try
                {

                    if (!this._User.HasLoadedOrAssignedValue && !( _User.HasLoadedOrAssignedValue))
                    {
                        // Looks up the default context's Users by usUserID, takes the first match
                        // and caches it, so later reads skip the query.
                        this._User.Entity = LandscapeDBDataContext.Default.Users[this.usUserID].First();
                    }
                    return this._User.Entity;
                }
                catch (SqlException exception)
                {
                    // Error number 4060 also sets Connection.ConnectionIsDown. Every SqlException
                    // is logged and returns null, and other exceptions reach the caller.
                    if (exception.Number == 4060)
                    {
                        Connection.ConnectionIsDown = true;
                    }
                    Converter.WriteToLog(exception);
                    return null;
                }
            }
            set
            {
                User previousValue = this._User.Entity;
                if (((previousValue != value) 
                            || ( _User.HasLoadedOrAssignedValue == false)))
                {
                    if ((previousValue != null))
                    {
                        this._User.Entity = null;
                    }
                    // The reset must come before usUserID is written. Otherwise the key setter
                    // would throw whenever a user had already been loaded or assigned.
                    _User = default(EntityRef<User>);
                    if ((value != null))
                    {
                        this.usUserID = value.uID;
                    }
                    else
                    {
                        // A null user leaves usUserID as Guid.Empty.
                        this.usUserID = default(System.Guid);
                    }
                    // Assigning the entity marks the reference assigned, so the getter returns it,
                    // even null, without a lookup. From then on, direct key writes throw.
                    this._User.Entity = value;
                }
            }
        }

        [Association(Name = "Site_UserSite", Storage = "_Site", ThisKey = "usSiteID", OtherKey = "sID", IsForeignKey = true)]
        [XmlIgnore]
        public Site Site
        {
            get
            {
                try
                {
                    if (!this._Site.HasLoadedOrAssignedValue && !( _Site.HasLoadedOrAssignedValue))
                    {
                        // Loads the site from the default context's Sites by usSiteID and caches
                        // the first match.
                        this._Site.Entity = LandscapeDBDataContext.Default.Sites[this.usSiteID].First();
                    }
                    return this._Site.Entity;
                }
                catch (SqlException exception)
                {
                    if (exception.Number == 4060)
                    {
                        Connection.ConnectionIsDown = true;
                    }
                    Converter.WriteToLog(exception);
                    return null;
                }
            }
            set
            {
                Site previousValue = this._Site.Entity;
                if (((previousValue != value) 
                            || ( _Site.HasLoadedOrAssignedValue == false)))
                {
                    if ((previousValue != null))
                    {
                        this._Site.Entity = null;
                    }
                    // Cleared before usSiteID is set so that its setter does not throw
                    // ForeignKeyReferenceAlreadyHasValueException for an already loaded site.
                    _Site = default(EntityRef<Site>);
                    if ((value != null))
                    {
                        this.usSiteID = value.sID;
                    }
                    else
                    {
                        this.usSiteID = default(System.Guid);
                    }
                    // Stores the new site as assigned; a null site leaves usSiteID as Guid.Empty
                    // and later reads return null.
                    this._Site.Entity = value;
                }
            }
        }
        #endregion
    }
}
