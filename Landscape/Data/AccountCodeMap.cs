/*
 * Maps one row of dbo.AccountCodeMaps, a map code belonging to one account code, to a bindable
 * LINQ to SQL object. Besides the three mapped columns, it carries unmapped UI state in isChecked,
 * Delete and AccCodeMapWarning, none of which reaches the scripts or Update.
 * CheckAccountCodeMapName renames a map whose code duplicates another under the same account code
 * and raises the warning flag. The AccountCode association loads its entity lazily from
 * LandscapeDBDataContext.Default and keeps acmAccountCodeID in step when a new entity is assigned.
 */
using Landscape.Helper.ThreadedCollections.old;
using SelleRia;

using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq;
using System.Text;

namespace Landscape.Data
{
    [global::System.Data.Linq.Mapping.TableAttribute(Name = "dbo.AccountCodeMaps")]
    public class AccountCodeMap : LightBindingDataSource, IDeletable, IScriptUpdate
    {
        public override string ToString()
        {
            return acmMapCode;
        }

        /// <summary>
        /// Plain auto-property with no column mapping and no OnChange call.
        /// </summary>
        public bool isChecked { get; set; }

        /// <summary>
        /// Empty, so DeleteOnSubmit queues only the map row itself.
        /// </summary>
        public override void DeleteReferences(LandscapeDBDataContext db)
        {

        }

        private bool _Delete;
        /// <summary>
        /// Holds the last name generated by CheckAccountCodeMapName; the warning stays set while
        /// acmMapCode still equals it.
        /// </summary>
        private string _AccountCodeMapRenamed;
        private bool _AccCodeMapWarning;

        private System.Guid _acmAccountCodeID;

        private string _acmMapCode;

        private System.Guid _acmID;

        private EntityRef<AccountCode> _AccountCode;

        /// <summary>
        /// Not mapped to a column; like the mapped setters, it calls OnChange only when the value
        /// actually changes.
        /// </summary>
        [PropIDAttribute(809809868)]
        public bool Delete
        {
            get
            {
                return this._Delete;
            }
            set
            {
                var didChange = this._Delete != value;
                if (didChange)
                {
                    this._Delete = value;
                    OnChange(809809868, value);
                }
            }
        }
        
        /// <summary>
        /// The attribute names 314, the PropID of acmMapCode. Candidates are maps with the same
        /// acmAccountCodeID whose code starts with this one, sorted by code, and a rename happens
        /// only when at least two of them equal this code exactly.
        /// </summary>
        [DependsOnAttribute(314)]
        public void CheckAccountCodeMapName()
        {
            var relatedMaps = Connection.Context.AccountCodeMaps.Filter(c => c.acmAccountCodeID == acmAccountCodeID && c.acmMapCode.StartsWith(acmMapCode)).OrderBy(c => c.acmMapCode);
            if (relatedMaps.Count(c => c.acmMapCode == acmMapCode) > 1)
            {
                // The loop leaves the last map in sort order, which may be a longer code that
                // merely starts with this one; it is never null here because the count above is at
                // least two.
                AccountCodeMap mostRecentMap = null;
                foreach (var map in relatedMaps)
                {
                    mostRecentMap = map;
                }
                int nextNumber = 0;
                // Removes the localised default prefix and parses the rest, and TryParse leaves 0
                // on failure. With codes "New Map" twice and "New Map 2", the last is "New Map 2",
                // which gives 2 and the new name "New Map 3". With "Cash" twice and nothing
                // longer, parsing fails and the name becomes "New Map 1".
                Int32.TryParse(mostRecentMap.acmMapCode.Replace(International.LocalisedWithComment("New Map ", "Default name for a new account code map"), "").Trim(), out nextNumber);
                _AccountCodeMapRenamed = string.Format(International.LocalisedWithComment("New Map {0}", "Default name for a new account code map, 0=added number for name conflicts"), nextNumber + 1);
                // Assigning through the property fires OnChange for PropID 314, and the generated
                // name kept in the field lets the warning survive later checks.
                acmMapCode = _AccountCodeMapRenamed;
                AccCodeMapWarning = true;
            }
            else
            {
                // A warning from an earlier rename is cleared only once the code differs from the
                // generated name.
                if (acmMapCode != _AccountCodeMapRenamed)
                {
                    AccCodeMapWarning = false;
                }
            }
        }

        [PropIDAttribute(963092574)]
        public bool AccCodeMapWarning
        {
            get
            {
                return this._AccCodeMapWarning;
            }
            set
            {
                var didChange = this._AccCodeMapWarning != value;
                if (didChange)
                {
                    this._AccCodeMapWarning = value;
                    OnChange(963092574, value);
                }
            }
        }

        #region Compare Database Override

        
        public void ScriptDelete(StringBuilder output)
        {
            output.AppendFormat(@"
Delete	dbo.AccountCodeMaps 
where	acmID = {0}", LandscapeDBDataContext.ToSql(acmID));
        }

        public void ScriptInsert(StringBuilder output)
        {
            if (OverrideScriptInsert(output)) return;
            const string table = "dbo.AccountCodeMaps";
            // Gives "AccountCodeMaps", so the call is Upsert_AccountCodeMaps.
            var procedureName = table.Substring("dbo.".Length);
            // Positional arguments are the account code id, the map code, then the acmID key last,
            // unlike the category and site scripts, which put the key first.
            output.AppendFormat(@"
	Exec Upsert_{0} {1}, {2}, {3}", procedureName
, LandscapeDBDataContext.ToSql(acmAccountCodeID)
, LandscapeDBDataContext.ToSql(acmMapCode)
, LandscapeDBDataContext.ToSql(acmID)
);
        }

        public void ScriptUpdate(StringBuilder output)
        {
            if (OverrideScriptUpdate(output)) return;
            output.AppendFormat(@"
Update	dbo.AccountCodeMaps
	set		acmAccountCodeID = {0}, acmMapCode = {1}
	where	acmID = {2}"
, LandscapeDBDataContext.ToSql(acmAccountCodeID)
, LandscapeDBDataContext.ToSql(acmMapCode)
, LandscapeDBDataContext.ToSql(acmID)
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

        public void DeleteOnSubmit(LandscapeDBDataContext context)
        {
            DeleteReferences(context);
            context.DeleteOnSubmit(this);
        }

        /// <summary>
        /// Throws InvalidCastException for another type. Assigning acmAccountCodeID throws
        /// ForeignKeyReferenceAlreadyHasValueException when the AccountCode association is already
        /// loaded and the id differs. Only the two mapped non-key columns are copied, not the
        /// unmapped flags.
        /// </summary>
        public override void Update(LightBindingDataSource other)
        {
            var src = (AccountCodeMap)other;
            acmAccountCodeID = src.acmAccountCodeID;
            acmMapCode = src.acmMapCode;
        }

        public AccountCodeMap()
            : this(true)
        {
        }

        public AccountCodeMap(bool subscribeToChanges)
        {
            // Starts the association empty, so the first read of AccountCode triggers the lazy
            // load; passing false skips the subscription.
            _AccountCode = default(EntityRef<AccountCode>);
            if (subscribeToChanges)
            {
                OnCreated();
            }
        }

        public override void Dispose()
        {
            // Drops the cached AccountCode entity before the base class disposes.
            _AccountCode = default(EntityRef<AccountCode>);
            base.Dispose();
        }

        #endregion

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_acmAccountCodeID", DbType = "UniqueIdentifier NOT NULL", CanBeNull = false)]
        [PropIDAttribute(313)]
        public System.Guid acmAccountCodeID
        {
            get
            {
                return this._acmAccountCodeID;
            }
            set
            {
                if ((this._acmAccountCodeID != value))
                {
                    // Once the association holds an entity, the id may change only through the
                    // AccountCode setter, which resets the association first; this keeps the id
                    // and the entity from disagreeing.
                    if (this._AccountCode.HasLoadedOrAssignedValue)
                    {
                        throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
                    }
                    this._acmAccountCodeID = value;
                    this.OnChange(313, value);
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_acmMapCode", DbType = "NVarChar(20)")]
        [PropIDAttribute(314)]
        public string acmMapCode
        {
            get
            {
                return this._acmMapCode;
            }
            set
            {
                if ((!this._acmMapCode.EqualsInvariant(value)))
                {
                    this._acmMapCode = value;
                    this.OnChange(314, value);
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_acmID", DbType = "UniqueIdentifier NOT NULL", IsPrimaryKey = true, UpdateCheck = global::System.Data.Linq.Mapping.UpdateCheck.Never)]
        [PropIDAttribute(315)]
        public System.Guid acmID
        {
            get
            {
                return this._acmID;
            }
            set
            {
                if ((this._acmID != value))
                {
                    this._acmID = value;
                    this.OnChange(315, value);
                }
            }
        }

        [global::System.Data.Linq.Mapping.AssociationAttribute(Name = "AccountCode_AccountCodeMap", Storage = "_AccountCode", ThisKey = "acmAccountCodeID", OtherKey = "acID", IsForeignKey = true), global::System.Xml.Serialization.XmlIgnore]
        public AccountCode AccountCode
        {
            get
            {
                try
                {
                    // Loads from LandscapeDBDataContext.Default on first access. Only SqlException
                    // is caught, so an empty lookup lets First throw InvalidOperationException to
                    // the caller.
                    if ((!this._AccountCode.HasLoadedOrAssignedValue && !this._AccountCode.HasLoadedOrAssignedValue))
                    {
                        this._AccountCode.Entity = Landscape.Data.LandscapeDBDataContext.Default.AccountCodes[this.acmAccountCodeID].First();
                    }
                    return this._AccountCode.Entity;
                }
                catch (System.Data.SqlClient.SqlException ex)
                {
                    if (ex.Number == 4060) // "Invalid database name" - Happens when, for example, the engine server is running but the database is not available
                    {
                        Connection.ConnectionIsDown = true;
                    }

                    // The association stays unloaded after a failure, so callers get null and the
                    // next read runs the query again.
                    Converter.WriteToLog(ex);

                    return null;
                }
            }
            set
            {
                // Runs when the entity differs or nothing is loaded yet. Resetting the EntityRef
                // before writing the id is what lets the id setter pass its loaded check. The
                // entity is stored last and marks the association assigned, so after assigning
                // null, acmAccountCodeID is Guid.Empty and reads return null without a lookup.
                var previousValue = this._AccountCode.Entity;
                if (((previousValue != value) 
                            || (this._AccountCode.HasLoadedOrAssignedValue == false)))
                {
                    if ((previousValue != null))
                    {
                        this._AccountCode.Entity = null;
                    }
                    this._AccountCode = default(EntityRef<AccountCode>);
                    if ((value != null))
                    {
                        this.acmAccountCodeID = value.acID;
                    }
                    else
                    {
                        this.acmAccountCodeID = default(System.Guid);
                    }
                    this._AccountCode.Entity = value;
                }
            }
        }
    }
}
