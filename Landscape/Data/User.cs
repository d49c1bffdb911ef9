/*
 * Maps a row of the Users table to a LINQ to SQL entity and layers permission lookup on top of it.
 * IsReadOnly decides in a fixed order: admin status from roles, the licence flag, role assignment,
 * the per-user permission cache filled by CacheSecurity, then Securities rows, and finally each
 * role in Roles order. Several answers are memoised in nullable fields (_IsAdmin, _IsReadOnlyUser,
 * _SecurityCache, _AllSecurityItems), so they are computed at most once until reset or reassigned.
 * Column setters report real changes through OnChange with a property id, and the class also
 * writes SQL script text, hashes passwords and encrypts strings with a pass phrase.
 */
using Landscape.Helper.ThreadedCollections.old;
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using LandscapeHelper;
using System.Security.Cryptography;
using Landscape.Data.Helper;
using SelleRia;
namespace Landscape.Data
{
    /// <summary>
    /// Maps to dbo.Users; column properties carry both a Column mapping and a PropID that matches
    /// the id each setter passes to OnChange.
    /// </summary>
    [Table(Name = "dbo.Users")]
    public class User : LightBindingDataSource, IDeletable, IScriptUpdate
    {
        public OAuthToken Token { get; set; }
        public bool ForceReadOnly { get; set; }
        /// <summary>
        /// After this call, GetPermission returns null for every id until CacheSecurity runs again.
        /// </summary>
        public void ResetSecurityCache()
        {
            _SecurityCache = null;
        }
        /// <summary>
        /// Item id to explicit permission for this user; null means not loaded yet, which
        /// GetPermission treats differently from an empty map.
        /// </summary>
        Dictionary<Guid, PermissionTypes> _SecurityCache { get; set; }
        /// <summary>
        /// Returns null when the cache is not loaded. It returns ReadOnly for every id when the
        /// user has no UserRoles rows. Otherwise it returns the cached permission, or null when the
        /// id has no entry.
        /// </summary>
        public PermissionTypes? GetPermission(Guid what)
        {
            if (_SecurityCache == null)
            {
                return null;
            }
            // This check comes before the key lookup, so a user without role rows gets ReadOnly
            // even for items cached as Editable.
            if (!Connection.Context.UserRoles[this.uID].Items.Any())
            {
                return PermissionTypes.ReadOnly;
            }
            if (_SecurityCache.ContainsKey(what))
            {
                return _SecurityCache[what];
            }
            return null;
        }
        /// <summary>
        /// Builds a fresh dictionary from GetUserPermissions and swaps it in only after the loop
        /// completes. Rows without whatID are skipped, and for duplicate whatID values the first
        /// row read wins.
        /// </summary>
        public void CacheSecurity()
        {
            try
            {
                Dictionary<Guid, PermissionTypes> cache = new Dictionary<Guid, PermissionTypes>();
                foreach (var ps in Connection.Context.GetUserPermissions(this.uID))
                {
                    if (ps.whatID.HasValue)
                    {
                        if (!cache.ContainsKey(ps.whatID.Value))
                        {
                            cache.Add(ps.whatID.Value, (PermissionTypes)ps.permission);
                        }
                    }
                }
                _SecurityCache = cache;
            }
            catch (Exception ex)
            {
                // The exception is not rethrown, so _SecurityCache keeps whatever it held before,
                // which may be null.
                DebugOnlyBase.Break(ex);
            }
        }
        /// <summary>
        /// Returns the first Users row of the current context, or null when there is no context.
        /// </summary>
        [XmlIgnore]
        public static User Default
        {
            get
            {
                if (Connection.Context != null)
                {
                    return Connection.Context.Users.First();
                }
                else
                {
                    return null;
                }
            }
        }
        /// <summary>
        /// Queues deletion of every dependent row keyed to this user in Securities, SourceControls,
        /// UserRoles, UserPreferences, ProductUsers, UserSites and SecurityLogs. Owned projects and
        /// appraisals are kept, with their owner cleared. Deletions and the project change stay
        /// pending in db until the caller submits.
        /// </summary>
        public override void DeleteReferences(LandscapeDBDataContext db)
        {
            foreach (var s in db.Securities.Filter(s => s.sUserID == this.uID))
            {
                s.DeleteOnSubmit(db);
            }

            foreach (var sc in db.SourceControls.Filter(sc => sc.scUserID == this.uID))
            {
                sc.DeleteOnSubmit(db);
            }
            foreach (var ur in db.UserRoles.Filter(ur => ur.urUserID == this.uID))
            {
                ur.DeleteOnSubmit(db);
            }
            foreach (var up in db.UserPreferences.Filter(up => up.upUserID == this.uID))
            {
                up.DeleteOnSubmit(db);
            }
            foreach (var pu in db.ProductUsers.Filter(pu => pu.puUserID == this.uID))
            {
                pu.DeleteOnSubmit(db);
            }
            foreach (var us in db.UserSites.Filter(us => us.usUserID == this.uID))
            {
                us.DeleteOnSubmit(db);
            }
            // Projects survive the user's removal; only their owner link is set to null.
            foreach (var p in db.Projects.Filter(p => p.pOwnerID == this.uID))
            {
                p.pOwnerID = null;
            }
            // Runs through Connection rather than through db, so this update is not part of db's
            // pending changes.
            Connection.ExecuteNonQuery($@"
Update          Appraisals
set             aOwnerID = null
where           aOwnerID = '{this.uID}';", false);
            // Security log rows are matched on DataID, not on a user column like the other tables.
            foreach (var sl in db.SecurityLogs.Filter(s => s.DataID == this.uID))
            {
                sl.DeleteOnSubmit(db);
            }
        }

        /// <summary>
        /// Memo for IsAdmin; null means not yet computed. No code here resets it.
        /// </summary>
        private bool? _IsAdmin = null;
        /// <summary>
        /// True for the fixed-name accounts checked by IsDRABETROAdmin. Otherwise it is true when
        /// any non-null role in Roles has rIsAdmin set. Because Roles always ends with the "All
        /// Users" role, flagging that role as admin makes every user admin.
        /// </summary>
        public bool IsAdmin
        {
            get
            {
                if (_IsAdmin == null)
                {
                    if (IsDRABETROAdmin)
                    {
                        _IsAdmin = true;
                    }
                    else
                    {
                        _IsAdmin = false;
                        // The loop has no early exit; any single admin role still leaves the flag
                        // true.
                        foreach (Role r in this.Roles)
                        {
                            if (r != null)
                            {
                                if (r.rIsAdmin)
                                {
                                    _IsAdmin = true;
                                }
                            }
                        }
                    }
                }
                return this._IsAdmin.Value;
            }
        }

        private bool? _IsReadOnlyUser = null;
        /// <summary>
        /// Computed once as: not admin, and either no UserRoles rows or some role named "Read
        /// Only". For example, a non-admin with roles Editor and Read Only gets true. The setter
        /// overrides the computed value.
        /// </summary>
        public bool IsReadOnlyUser
        {
            get
            {
                if (_IsReadOnlyUser == null)
                {
                    _IsReadOnlyUser = !IsAdmin && (
                        !HasRoles ||
                        Roles.Any(r => r.rName == "Read Only"));
                }
                return _IsReadOnlyUser.Value;
            }
            set
            {
                _IsReadOnlyUser = value;
            }
        }
        /// <summary>
        /// Looks up this user's role links by uID in the context's keyed collection, so each read
        /// reflects the context's current data.
        /// </summary>
        public IEnumerable<UserRole> UserRoles
        {
            get
            {
                return Connection.Context.UserRoles[this.uID].Items;
            }
        }
        /// <summary>
        /// Lazily yields each assigned role in ascending urOrder, then the "All Users" role last.
        /// Every enumeration re-queries, and the sequence is never empty, which is why HasRoles
        /// checks UserRoles instead.
        /// </summary>
        public IEnumerable<Role> Roles
        {
            get
            {
                foreach (UserRole ur in this.UserRoles.OrderBy(ur => ur.urOrder))
                {
                    yield return ur.Role;
                }
                yield return Connection.Context.Roles.SingleEntity(role => role.rName == "All Users");
            }
        }

        /// <summary>
        /// True as soon as the first UserRole link is found, false when there are none. The first
        /// link's Role is read before returning.
        /// </summary>
        public bool HasRoles
        {
            get
            {
                foreach (var ur in this.UserRoles)
                {
                    var rt = ur.Role;
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Filters the context's preferences on upUserID at each read.
        /// </summary>
        public IEnumerable<UserPreference> UserPreferences
        {
            get
            {
                return Connection.Context.UserPreferences.Filter(up => up.upUserID == this.uID);
            }
        }
        public IEnumerable<UserSite> UserSites
        {
            get
            {
                return Connection.Context.UserSites[this.uID].Items;
            }
        }
        /// <summary>
        /// Backing store for AllSecurities; null until first read.
        /// </summary>
        private Dictionary<Guid, Data.Access> _AllSecurityItems = null;
        /// <summary>
        /// Built on first read. IsReadOnly also adds entries for role-derived answers, so the
        /// dictionary grows into a cache of resolved item ids.
        /// </summary>
        public Dictionary<Guid, Data.Access> AllSecurities
        {
            get
            {
                if (_AllSecurityItems == null)
                {
                    _AllSecurityItems = BuildSecurities();
                }
                return _AllSecurityItems;
            }
            private set
            {
                _AllSecurityItems = value;
            }
        }
        /// <summary>
        /// Collects this user's Securities rows into read-only and hidden flags per item id. When
        /// several rows share an sWhatID, the first one read is kept.
        /// </summary>
        private Dictionary<Guid, Access> BuildSecurities()
        {
            var securities = Connection.Context.Securities.Where(s => s.sUserID == this.uID);
            var all = new Dictionary<Guid, Access>();
            foreach (var s in securities)
            {
                if (!all.ContainsKey(s.sWhatID))
                {
                    all.Add(s.sWhatID, new Access(s.IsReadOnly, s.IsHidden));
                }
            }
            return all;
        }
        /// <summary>
        /// Case-insensitive comparison of uName against two fixed account names; a match makes
        /// IsAdmin true without consulting roles.
        /// </summary>
        public bool IsDRABETROAdmin
        {
            get
            {
                return this.uName.Equals("sdsadmin", StringComparison.InvariantCultureIgnoreCase) || this.uName.Equals("drabetro admin", StringComparison.InvariantCultureIgnoreCase);
            }
        }
        /// <summary>
        /// Same answer as the two-argument overload, with the reason discarded.
        /// </summary>
        public bool? IsReadOnly(Guid what)
        {
            string _ = null;
            return IsReadOnly(what, ref _);
        }

        /// <summary>
        /// The first matching check decides: admin gives false, then no full licence, no role links
        /// or a read-only user give true with a localised reason. Next come the cached permission,
        /// then Securities, then roles. Null means no rule applies. Reason is set only on the first
        /// three true paths. For example, a non-admin with a full licence and an Editor role, no
        /// cached permission and no Securities row gets the first role answer that is not null.
        /// </summary>
        public bool? IsReadOnly(Guid what, ref string reason)
        {
            if (IsAdmin)
            {
                return false;
            }
            if ((!this.HasFullLicense))
            {
                reason = International.LocalisedWithComment("This user has only a read-only license", "");
                return true;
            }
            if (!Connection.Context.UserRoles[this.uID].Items.Any())
            {
                reason = International.LocalisedWithComment("This user has not been assigned any roles", "");
                return true;
            }

            if (IsReadOnlyUser)
            {
                reason = International.LocalisedWithComment("This user is read-only", "");
                return true;
            }

            // A cached value other than Editable or ReadOnly, such as Hidden, ends in the final
            // null without consulting Securities or roles.
            PermissionTypes? userPermission = GetPermission(what);
            if (userPermission.HasValue)
            {
                switch (userPermission.Value)
                {
                    case PermissionTypes.Editable:
                        return false;
                    case PermissionTypes.ReadOnly:
                        reason = International.LocalisedWithComment("An administrator has marked this item as read-only for you.", "");
                        return true;
                    default:
                        break;
                }
            }
            else
            {
                Access access = null;
                if (AllSecurities.ContainsKey(what))
                {
                    access = AllSecurities[what];
                }
                // An explicit Securities row with a read-only value takes precedence over every
                // role.
                if (access != null && access.IsReadOnly != null)
                {
                    return access.IsReadOnly;
                }
                // Roles are tried in urOrder, so the first assigned role with an opinion decides.
                // "All Users" comes last and decides only when no assigned role does.
                foreach (var role in Roles)
                {
                    var isRo = role.IsReadOnly(what);
                    if (isRo.HasValue)
                    {
                        // Stores the role answer in AllSecurities so later calls return at the
                        // Securities check. An existing entry that had only a hidden flag is
                        // updated in place.
                        if (access == null)
                        {
                            access = new Access(isRo, null);
                            AllSecurities.Add(what, access);
                        }
                        access.IsReadOnly = isRo;
                        return isRo;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Admin gives false. A cached Hidden gives true, Editable or ReadOnly give false, and
        /// other cached values give null. With no cached entry, including an unloaded cache, the
        /// result is false. Securities rows, roles, licence and role links are not consulted here.
        /// </summary>
        public bool? IsHidden(Guid what)
        {
            if (IsAdmin)
            {
                return false;
            }            
            PermissionTypes? userPermission = GetPermission(what);
            if (userPermission.HasValue)
            {
                switch (userPermission.Value)
                {
                    case PermissionTypes.Hidden:
                        return true;
                    case PermissionTypes.Editable:
                    case PermissionTypes.ReadOnly:
                        return false;
                    default:
                        return null;
                }
            }
            return false;
        }

        public override string ToString()
        {
            return uName;
        }

        /// <summary>
        /// In-memory form of the single-character uStatus column; the STATUS_ constants below give
        /// each member's stored character.
        /// </summary>
        public enum Status
        {
            Unknown,
            Suspended,
            Active,
            Disabled
        }

        /// <summary>
        /// User is active. ("A")
        /// </summary>
        public const char STATUS_ACTIVE = 'A';
        /// <summary>
        /// User is disabled. ("D")
        /// </summary>
        public const char STATUS_DISABLED = 'D';
        /// <summary>
        /// User is suspended. ("S")
        /// </summary>
        public const char STATUS_SUSPENDED = 'S';
        /// <summary>
        /// User's status is unknown. ("U")
        /// </summary>
        public const char STATUS_UNKNOWN = 'U';
        /// <summary>
        /// Maps the stored status character to and from the user's active status.
        /// </summary>
        public Status ActiveStatus
        {
            // Any character other than the four constants reads as Unknown.
            get
            {
                switch (uStatus)
                {
                    case STATUS_ACTIVE:
                        return Status.Active;
                    case STATUS_SUSPENDED:
                        return Status.Suspended;
                    case STATUS_DISABLED:
                        return Status.Disabled;
                    case STATUS_UNKNOWN:
                    default:
                        return Status.Unknown;
                }
            }
            // A value outside the four named members is stored as 'U'.
            set
            {
                switch (value)
                {
                    case Status.Active:
                        uStatus = STATUS_ACTIVE;
                        break;
                    case Status.Suspended:
                        uStatus = STATUS_SUSPENDED;
                        break;
                    case Status.Disabled:
                        uStatus = STATUS_DISABLED;
                        break;
                    default:
                    case Status.Unknown:
                        uStatus = STATUS_UNKNOWN;
                        break;
                }
            }
        }
        /// <summary>
        /// Mirrors whether uStatus is 'A'; set by OnLoaded and the IsActive setter rather than
        /// mapped to a column.
        /// </summary>
        private bool _IsActive;
        [PropID(783456745)]
        public bool IsActive
        {
            get
            {
                return this._IsActive;
            }
            set
            {
                if ((this._IsActive == value))
                {
                    return;
                }
                this._IsActive = value;
                base.OnChange(783456745, value);
                if (value)
                {
                    ActiveStatus = Status.Active;
                }
                else
                {
                    ActiveStatus = Status.Suspended;
                }
                // Every real change is submitted on Connection.Context at once, without waiting
                // for the caller.
                Connection.SubmitChanges(Connection.Context, false);
            }
        }
        /// <summary>
        /// Backing fields for the mapped columns; setters write them directly only after the
        /// equivalence check.
        /// </summary>
        private int _Identity_;
        private System.Guid _uID;
        private string _uName;
        private string _uLogOnName;
        private System.Data.Linq.Binary _uPassword;
        private char _uStatus;
        private string _uWinSecurityId;
        private System.Nullable<System.Guid> _uAddressID;
        private string _uLanguage;
        private byte _uUnitArea;
        private byte _uSiteArea;
        private string _uMachineName;
        private EntityRef<Address> _Address;

        /// <summary>
        /// true if cacheable, false if not
        /// </summary>
        public static bool Cacheable = true;

        /// <summary>
        /// true if keep in sync
        /// </summary>
        public static bool KeepInSync = false;

        /// <summary>
        /// Not a column; defaults to true. When false, IsReadOnly returns true for every non-admin
        /// user before any other rule.
        /// </summary>
        public bool HasFullLicense = true;
        /// <summary>
        /// Returns the first user whose uLogOnName equals logon under the database's comparison, or
        /// null when none matches.
        /// </summary>
        internal static User Find(String logon, LandscapeDBDataContext ctx)
        {
            User result = ctx.Users.FirstOrDefault(u => u.uLogOnName == logon);
            return result;
        }


        /// <summary>
        /// Picks a free logon name and uses it as both uName and uLogOnName. It stores the hashed
        /// password only when one is given. The user is inserted and submitted before the optional
        /// role link is created, so the user row exists when UserRole.Create runs.
        /// </summary>
        public static User Create(string suggestedName, string pwd, LandscapeDBDataContext ctx, Status status, Role r)
        {
            string userName = suggestedName;
            int i = 1;
            var existUser = ctx.Users.FirstOrDefault(user => user.uLogOnName == userName);

            while (existUser != null)
            {
                // The counter is appended to the original name each time. If "jsmith" and
                // "jsmith1" exist, the result is "jsmith2", not "jsmith12".
                userName = $"{suggestedName}{i++}";
                existUser = ctx.Users.FirstOrDefault(user => user.uLogOnName == userName);
            }
            User u = new User()
            {
                uName = userName,
                uID = Guid.NewGuid(),
                uLogOnName = userName
            };
            if ((!string.IsNullOrEmpty(pwd)))
            {
                u.uPassword = Scramble(pwd);
            }
            u.ActiveStatus = status;
            
            ctx.InsertOnSubmit(u);
            ctx.SubmitChanges();

            if (r != null)
            {
                UserRole.Create(u, r, ctx);
            }
            return u;
        }

        /// <summary>
        /// Default construction always registers with LandscapeDBDataContext.Default through
        /// OnCreated.
        /// </summary>
        public User() : this(true)
        {
        }
        /// <summary>
        /// Passing false skips that registration, for instances that should not be tracked by the
        /// default context.
        /// </summary>
        public User(bool subscribeToChanges)
        {
            this._Address = default(EntityRef<Address>);
            if (subscribeToChanges)
            {
                OnCreated();
            }
        }
        /// <summary>
        /// Drops the loaded or assigned Address reference before the base class disposes.
        /// </summary>
        public override void Dispose()
        {
            this._Address = default(EntityRef<Address>);
            base.Dispose();
        }


        /// <summary>
        /// Generated by the database; AutoSync.Always reloads it after each insert and update.
        /// </summary>
        [Column(Storage = "_Identity_", AutoSync = AutoSync.Always, DbType = "Int NOT NULL IDENTITY", IsDbGenerated = true, CanBeNull = false)]
        [PropID(145)]
        public int Identity_
        {
            get
            {
                return this._Identity_;
            }
            set
            {
                // Setters return early when the value is equivalent, so OnChange fires only for
                // real changes; the other column setters follow the same pattern.
                if (Converter.IsEquivalentTo(this._Identity_, value))
                {
                    return;
                }
                this._Identity_ = value;
                base.OnChange(145, value);
            }
        }


        /// <summary>
        /// Primary key; UpdateCheck.Never keeps it out of optimistic concurrency checks.
        /// </summary>
        [Column(Storage = "_uID", DbType = "UniqueIdentifier NOT NULL", IsPrimaryKey = true, UpdateCheck = UpdateCheck.Never)]
        [PropID(146)]
        public System.Guid uID
        {
            get
            {
                return this._uID;
            }
            set
            {
                if (Converter.IsEquivalentTo(this._uID, value))
                {
                    return;
                }
                this._uID = value;
                base.OnChange(146, value);
            }
        }


        [Column(Storage = "_uName", DbType = "NVarChar(50) NOT NULL", CanBeNull = false)]
        [PropID(147)]
        public string uName
        {
            get
            {
                return this._uName;
            }
            set
            {
                // InvariantCulture comparison is case-sensitive, so changing only letter case
                // still raises OnChange.
                if (Converter.IsEquivalentTo(this._uName, value, StringComparison.InvariantCulture))
                {
                    return;
                }
                this._uName = value;
                base.OnChange(147, value);
            }
        }


        [Column(Storage = "_uLogOnName", DbType = "NVarChar(50)")]
        [PropID(148)]
        public string uLogOnName
        {
            get
            {
                return this._uLogOnName;
            }
            set
            {
                if (Converter.IsEquivalentTo(this._uLogOnName, value, StringComparison.InvariantCulture))
                {
                    return;
                }
                this._uLogOnName = value;
                base.OnChange(148, value);
            }
        }


        /// <summary>
        /// Sixteen bytes, which fits the MD5 output of Scramble. Stored only as a hash, so checks
        /// must hash the candidate and compare.
        /// </summary>
        [Column(Storage = "_uPassword", DbType = "Binary(16)", UpdateCheck = UpdateCheck.Never)]
        [PropID(149)]
        public System.Data.Linq.Binary uPassword
        {
            get
            {
                return this._uPassword;
            }
            set
            {
                if (Converter.IsEquivalentTo(this._uPassword, value))
                {
                    return;
                }
                this._uPassword = value;
                base.OnChange(149, value);
            }
        }


        [Column(Storage = "_uStatus", DbType = "Char(1) NOT NULL", CanBeNull = false)]
        [PropID(150)]
        public char uStatus
        {
            get
            {
                return this._uStatus;
            }
            set
            {
                if (Converter.IsEquivalentTo(this._uStatus, value))
                {
                    return;
                }
                this._uStatus = value;
                base.OnChange(150, value);
            }
        }


        [Column(Storage = "_uWinSecurityId", DbType = "NVarChar(64)")]
        [PropID(151)]
        public string uWinSecurityId
        {
            get
            {
                return this._uWinSecurityId;
            }
            set
            {
                if (Converter.IsEquivalentTo(this._uWinSecurityId, value, StringComparison.InvariantCulture))
                {
                    return;
                }
                this._uWinSecurityId = value;
                base.OnChange(151, value);
            }
        }


        /// <summary>
        /// Throws once the Address entity has been loaded or assigned. Change the address through
        /// the Address property, which resets the reference first.
        /// </summary>
        [Column(Storage = "_uAddressID", DbType = "UniqueIdentifier")]
        [PropID(152)]
        public System.Nullable<System.Guid> uAddressID
        {
            get
            {
                return this._uAddressID;
            }
            set
            {
                if (Converter.IsEquivalentTo(this._uAddressID, value))
                {
                    return;
                }
                if (this._Address.HasLoadedOrAssignedValue)
                {
                    throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
                }
                this._uAddressID = value;
                base.OnChange(152, value);
            }
        }


        [Column(Storage = "_uLanguage", DbType = "Char(5)")]
        [PropID(153)]
        public string uLanguage
        {
            get
            {
                return this._uLanguage;
            }
            set
            {
                if (Converter.IsEquivalentTo(this._uLanguage, value, StringComparison.InvariantCulture))
                {
                    return;
                }
                this._uLanguage = value;
                base.OnChange(153, value);
            }
        }


        [Column(Storage = "_uUnitArea", DbType = "TinyInt NOT NULL", CanBeNull = false)]
        [PropID(154)]
        public byte uUnitArea
        {
            get
            {
                return this._uUnitArea;
            }
            set
            {
                if (Converter.IsEquivalentTo(this._uUnitArea, value))
                {
                    return;
                }
                this._uUnitArea = value;
                base.OnChange(154, value);
            }
        }


        [Column(Storage = "_uSiteArea", DbType = "TinyInt NOT NULL", CanBeNull = false)]
        [PropID(155)]
        public byte uSiteArea
        {
            get
            {
                return this._uSiteArea;
            }
            set
            {
                if (Converter.IsEquivalentTo(this._uSiteArea, value))
                {
                    return;
                }
                this._uSiteArea = value;
                base.OnChange(155, value);
            }
        }


        [Column(Storage = "_uMachineName", DbType = "NVarChar(50)")]
        [PropID(156)]
        public string uMachineName
        {
            get
            {
                return this._uMachineName;
            }
            set
            {
                if (Converter.IsEquivalentTo(this._uMachineName, value, StringComparison.InvariantCulture))
                {
                    return;
                }
                this._uMachineName = value;
                base.OnChange(156, value);
            }
        }


        /// <summary>
        /// Foreign key association from uAddressID to Address.aID.
        /// </summary>
        [Association(Name = "Address_User", Storage = "_Address", ThisKey = "uAddressID", OtherKey = "aID", IsForeignKey = true)]
        [XmlIgnore]
        public Address Address
        {
            get
            {
                try
                {
                    // When nothing is loaded, it loads through LandscapeDBDataContext.Default
                    // rather than the context that loaded this user, taking the first address
                    // keyed by uAddressID.
                    if ((!this._Address.HasLoadedOrAssignedValue && !this._Address.HasLoadedOrAssignedValue))
                    {
                        this._Address.Entity = LandscapeDBDataContext.Default.Addresses[this.uAddressID].First();
                    }
                    return this._Address.Entity;
                }
                catch (SqlException ex)
                {
                    // A SqlException with number 4060 also marks the connection as down. Every
                    // SqlException is logged and the getter returns null.
                    if (ex.Number == 4060)
                    {
                        Connection.ConnectionIsDown = true;
                    }
                    Converter.WriteToLog(ex); 
                    return null;
                }
            }
            // Replaces the referenced address and keeps uAddressID in step: an address supplies
            // its aID, and null clears the key.
            set
            {
                Address previousValue = this._Address.Entity;
                if (((previousValue != value)
                    || (this._Address.HasLoadedOrAssignedValue == false)))
                {
                    if ((previousValue != null))
                    {
                        this._Address.Entity = null;
                    }
                    // Resetting the reference makes HasLoadedOrAssignedValue false; without it the
                    // uAddressID assignment below would throw.
                    this._Address = default(EntityRef<Address>);
                    if ((value != null))
                    {
                        this.uAddressID = value.aID;
                    }
                    else
                    {
                        this.uAddressID = default(Nullable<System.Guid>);
                    }
                    this._Address.Entity = value;
                }
            }
        }

        /// <summary>
        /// Password-based string encryption: a key derived with PBKDF2 from a pass phrase and
        /// random salt, used with Rijndael in CBC mode with PKCS7 padding.
        /// </summary>
        private static class StringCipher
        {

            /// <summary>
            /// In bits; Keysize / 8 = 32 bytes is used for the derived key, the salt, the IV and
            /// the Rijndael block size.
            /// </summary>
            private const int Keysize = 0x100;

            /// <summary>
            /// PBKDF2 iteration count; Encrypt and Decrypt must use the same value or the derived
            /// keys differ.
            /// </summary>
            private const int DerivationIterations = 1000;

            /// <summary>
            /// Output is Base64 of salt (32 bytes), then IV (32 bytes), then ciphertext. For a
            /// 5-byte UTF-8 input, padding gives one 32-byte block, so 96 bytes become 128 Base64
            /// characters. Each call draws a new salt and IV, so equal inputs give different
            /// outputs.
            /// </summary>
            public static string Encrypt(string plainText, string passPhrase)
            {
                var saltStringBytes = Generate256BitsOfRandomEntropy();
                var ivStringBytes = Generate256BitsOfRandomEntropy();
                var plainTextBytes = Encoding.UTF8.GetBytes(plainText);

                using (var password = new Rfc2898DeriveBytes(passPhrase, saltStringBytes, DerivationIterations))
                {
                    var keyBytes = password.GetBytes(Keysize / 8);
                    using (var symmetricKey = new RijndaelManaged())
                    {
                        symmetricKey.BlockSize = Keysize;
                        symmetricKey.Mode = CipherMode.CBC;
                        symmetricKey.Padding = PaddingMode.PKCS7;
                        using (var encryptor = symmetricKey.CreateEncryptor(keyBytes, ivStringBytes))
                        {
                            using (var memoryStream = new System.IO.MemoryStream())
                            {
                                using (var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                                {
                                    cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
                                    // Flushing writes the final padded block into memoryStream
                                    // before its contents are read.
                                    cryptoStream.FlushFinalBlock();
                                    var cipherTextBytes = saltStringBytes;
                                    cipherTextBytes = cipherTextBytes.Concat(ivStringBytes).ToArray();
                                    cipherTextBytes = cipherTextBytes.Concat(memoryStream.ToArray()).ToArray();
                                    memoryStream.Close();
                                    cryptoStream.Close();
                                    return Convert.ToBase64String(cipherTextBytes);
                                }
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Splits the decoded bytes at fixed offsets: 0 to 31 salt, 32 to 63 IV, the rest
            /// ciphertext. It re-derives the key from the pass phrase and that salt.
            /// </summary>
            public static string Decrypt(string cipherText, string passPhrase)
            {
                var cipherTextBytesWithSaltAndIv = Convert.FromBase64String(cipherText);
                var saltStringBytes = cipherTextBytesWithSaltAndIv.Take(Keysize / 8).ToArray();
                var ivStringBytes = cipherTextBytesWithSaltAndIv.Skip(Keysize / 8).Take(Keysize / 8).ToArray();
                var cipherTextBytes = cipherTextBytesWithSaltAndIv.Skip((Keysize / 8) * 2).Take(cipherTextBytesWithSaltAndIv.Length - ((Keysize / 8) * 2)).ToArray();

                using (var password = new Rfc2898DeriveBytes(passPhrase, saltStringBytes, DerivationIterations))
                {
                    var keyBytes = password.GetBytes(Keysize / 8);
                    using (var symmetricKey = new RijndaelManaged())
                    {
                        symmetricKey.BlockSize = Keysize;
                        symmetricKey.Mode = CipherMode.CBC;
                        symmetricKey.Padding = PaddingMode.PKCS7;
                        using (var decryptor = symmetricKey.CreateDecryptor(keyBytes, ivStringBytes))
                        {
                            using (var memoryStream = new System.IO.MemoryStream(cipherTextBytes))
                            {
                                using (var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                                {
                                    // Ciphertext is never shorter than the plaintext because
                                    // padding only adds bytes, so this buffer can hold the result;
                                    // decryptedByteCount trims the unused tail.
                                    var plainTextBytes = new byte[cipherTextBytes.Length];
                                    var decryptedByteCount = cryptoStream.Read(plainTextBytes, 0, plainTextBytes.Length);
                                    memoryStream.Close();
                                    cryptoStream.Close();
                                    return Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount);
                                }
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Returns 32 new random bytes from the system cryptographic generator on each call;
            /// Encrypt calls it separately for salt and IV.
            /// </summary>
            private static byte[] Generate256BitsOfRandomEntropy()
            {
                var randomBytes = new byte[32]; // 32 Bytes will give us 256 bits.
                using (var rngCsp = new RNGCryptoServiceProvider())
                {
                    // Fill the array with cryptographically secure random bytes.
                    rngCsp.GetBytes(randomBytes);
                }
                return randomBytes;
            }
        }
        /// <summary>
        /// MD5 digest of the string's bytes in Encoding.Default, always 16 bytes; this is the value
        /// Create stores in uPassword.
        /// </summary>
        public static byte[] Scramble(string p)
        {
            return MD5.Create().ComputeHash(Encoding.Default.GetBytes(p));
        }
        /// <summary>
        /// Returns null for null, empty or whitespace input. Otherwise it returns the UTF-8 bytes
        /// of the Base64 text from StringCipher.Encrypt, using the pass phrase fixed in this
        /// method.
        /// </summary>
        public static byte[] Cipher(string p)
        {
            if (string.IsNullOrWhiteSpace(p))
            {
                return null;
            }
            string strKey = "<cipher-pass-phrase>";

            return Encoding.UTF8.GetBytes(StringCipher.Encrypt(p, strKey));
        }

        /// <summary>
        /// Reverses Cipher with the same pass phrase; returns null for null or empty input.
        /// </summary>
        public static string Decipher(byte[] bytes)
        {
            if (bytes == null || bytes.Length == 0)
            {
                return null;
            }
            string strKey = "<cipher-pass-phrase>";
            return StringCipher.Decrypt(Encoding.UTF8.GetString(bytes), strKey);
        }

        /// <summary>
        /// Reads from Connection.CurrentUser, not from this instance. Returns the proxy address of
        /// that user's first site, or null when there is no site or the lookup throws.
        /// </summary>
        public string ProxyServerAddress
        {
            get
            {
                try
                {
                    
                    var a = Connection.CurrentUser.UserSites.FirstOrDefault();
                    return a?.Site.sProxyServerAddress;
                }
                catch (Exception ex)
                {
                    DebugOnlyBase.Break();
                    Converter.WriteToLog(() => ex.ToString());
                }
                return null;
            }
        }

        /// <summary>
        /// Also reads Connection.CurrentUser. Any failure, including a user with no sites, leaves
        /// the fallback text "Unknown Organisation".
        /// </summary>
        public string OrganisationName
        {
            get
            {
                string organisationName = "Unknown Organisation";
                try
                {
                    var userSite = Connection.CurrentUser.UserSites.First();
                    organisationName = userSite.Site.Organisation.oName;
                }
                catch
                {
                    DebugOnlyBase.Break();
                    Converter.WriteToLog(() => "Unable to determine organisation name");
                }
                return organisationName;
            }
        }

        /// <summary>
        /// Appends a delete statement keyed by uID, with the value formatted through ToSql.
        /// </summary>
        public void ScriptDelete(StringBuilder output)
        {
            output.AppendFormat("\r\nDelete\tdbo.Users \r\nwhere\tuID = {0}", LandscapeDBDataContext.ToSql(uID));
        }

        /// <summary>
        /// An override hook can take over the output. Otherwise it appends a call to the
        /// Upsert_Users procedure with every column except Identity_, in mapping order.
        /// </summary>
        public void ScriptInsert(StringBuilder output)
        {
            if (OverrideScriptInsert(output))
            {
                return;
            }
            
            // Removes the four characters "dbo.", leaving "Users" for the procedure name.
            string tableNameForSP = "dbo.Users".Substring(4); // Eg Upsert_Messages. Remove the 'dbo.'
                                                                  // Insert 
            output.AppendFormat("\r\n\tExec Upsert_{0} {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9}, {10}, {11}", tableNameForSP, LandscapeDBDataContext.ToSql(uID), LandscapeDBDataContext.ToSql(uName), LandscapeDBDataContext.ToSql(uLogOnName), LandscapeDBDataContext.ToSql(uPassword), LandscapeDBDataContext.ToSql(uStatus), LandscapeDBDataContext.ToSql(uWinSecurityId), LandscapeDBDataContext.ToSql(uAddressID), LandscapeDBDataContext.ToSql(uLanguage), LandscapeDBDataContext.ToSql(uUnitArea), LandscapeDBDataContext.ToSql(uSiteArea), LandscapeDBDataContext.ToSql(uMachineName));
        }

        /// <summary>
        /// Sets every mapped column except uID and Identity_, matching the row on uID; an override
        /// hook can replace the output.
        /// </summary>
        public void ScriptUpdate(StringBuilder output)
        {
            if (OverrideScriptUpdate(output))
            {
                return;
            }
            output.AppendFormat("\r\nUpdate\tdbo.Users\r\n\tset\t\tuName = {0}, uLogOnName = {1}, uPassword = {2}, uStatus = {3}, uWinSecurityId = {4}, uAddressID = {5}, uLanguage = {6}, uUnitArea = {7}, uSiteArea = {8}, uMachineName = {9}\r\n\twhere\tuID = {10}", LandscapeDBDataContext.ToSql(uName), LandscapeDBDataContext.ToSql(uLogOnName), LandscapeDBDataContext.ToSql(uPassword), LandscapeDBDataContext.ToSql(uStatus), LandscapeDBDataContext.ToSql(uWinSecurityId), LandscapeDBDataContext.ToSql(uAddressID), LandscapeDBDataContext.ToSql(uLanguage), LandscapeDBDataContext.ToSql(uUnitArea), LandscapeDBDataContext.ToSql(uSiteArea), LandscapeDBDataContext.ToSql(uMachineName), LandscapeDBDataContext.ToSql(uID));
        }

        /// <summary>
        /// Sets the backing field directly, so loading raises no OnChange and triggers no submit.
        /// Only status 'A' counts as active.
        /// </summary>
        private void OnLoaded()
        {
            _IsActive = ActiveStatus == Status.Active;
        }



        /// <summary>
        /// Registers this instance with the default context; called only when the constructor is
        /// asked to subscribe.
        /// </summary>
        private void OnCreated()
        {
            LandscapeDBDataContext.Default.Subscribe(this);
        }

        /// <summary>
        /// References are queued first, then this row; all of it stays pending until the caller
        /// submits on context, except the appraisal update.
        /// </summary>
        public void DeleteOnSubmit(LandscapeDBDataContext context)
        {
            this.DeleteReferences(context);
            context.DeleteOnSubmit(this);
        }

        /// <summary>
        /// Copies every mapped column except uID and Identity_ from another User; the cast throws
        /// when other is not a User. The uAddressID copy throws if this instance already has its
        /// Address loaded or assigned and the key differs.
        /// </summary>
        public override void Update(LightBindingDataSource other)
        {
            User source = (User)other;
            this.uName = source.uName;
            this.uLogOnName = source.uLogOnName;
            this.uPassword = source.uPassword;
            this.uStatus = source.uStatus;
            this.uWinSecurityId = source.uWinSecurityId;
            this.uAddressID = source.uAddressID;
            this.uLanguage = source.uLanguage;
            this.uUnitArea = source.uUnitArea;
            this.uSiteArea = source.uSiteArea;
            this.uMachineName = source.uMachineName;
        }
    }
}
