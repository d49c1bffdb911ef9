/*
 * Maps one row of dbo.SubsidySources for LINQ to SQL: a named entry with two set-aside flags and
 * an ordering number. It also carries two unmapped flags, Delete and IsDeleteVisible, which only
 * raise change notifications. Every setter stores a changed value and passes it to OnChange with
 * the same number as its PropID attribute. Create fills a new instance with a fresh ssID and an
 * order taken from the current count. The Script methods append T-SQL for the four columns that
 * Update copies, located by ssID.
 */
using Landscape.Helper.ThreadedCollections.old;
using SelleRia;
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Interfaces;

namespace Landscape.Data
{
	[Table(Name="dbo.SubsidySources")]
	[Serializable]
    public class SubsidySource : LightBindingDataSource, ISubsidySource, IDeletable, IScriptUpdate
    {
        #region Private variables
        /// <summary>
        /// _Delete and _IsDeleteVisible back properties with no Column attribute. They are not
        /// mapped to the table, not scripted, and not copied by Update.
        /// </summary>
        private bool _Delete;
        private bool _IsDeleteVisible;
        private int _Identity_;
        private System.Guid _ssID;
        private string _ssName;
        private bool _ssRequiresSetAside;
        private bool _ssInflateSetAside;
        private int _ssOrder;
        #endregion

        public static bool Cacheable = true;
        public static bool KeepInSync = false;

        /// <summary>
        /// A null, empty or whitespace-only name is replaced by the localised default text. ssOrder
        /// is the count of SubsidySources in Connection.Context, so with 3 counted the new entry
        /// gets ssOrder 3. Unlike Security.Create, the result is not queued for insert here.
        /// </summary>
        public static SubsidySource Create(String name)
        {
            return new SubsidySource
            {
                ssName = String.IsNullOrWhiteSpace(name) ? "New Source".LocalisedWithComment("default name for a new subsidy source") : name,
                ssID = Guid.NewGuid(),
                ssOrder = Connection.Context.SubsidySources.Count(),
                ssRequiresSetAside = false,
                ssInflateSetAside = false
            };
        }
        #region Properties

        /// <summary>
        /// Flag held only in memory. Its PropID and OnChange number are the same value, 809809847,
        /// and IsDeleteVisible below pairs its numbers the same way.
        /// </summary>
        [PropID(809809847)]
        public bool Delete
        {
            get { return _Delete; }
            set
            {
                if (_Delete != value)
                {
                    _Delete = value;
                    OnChange(809809847, value);
                }
            }
        }

        [PropID(809309887)]
        public bool IsDeleteVisible
        {
            get { return _IsDeleteVisible; }
            set
            {
                if (_IsDeleteVisible != value)
                {
                    _IsDeleteVisible = value;
                    OnChange(809309887, value);
                }
            }
        }
        #endregion

        #region IScriptUpdate Members

        /// <summary>
        /// Appends a delete statement located only by ssID, formatted by
        /// LandscapeDBDataContext.ToSql.
        /// </summary>
        public void ScriptDelete(StringBuilder output)
        {
            output.AppendFormat("\r\nDelete\tdbo.SubsidySources \r\nwhere\tssID = {0}"
, LandscapeDBDataContext.ToSql(this.ssID)
);
        }

        public void ScriptInsert(StringBuilder output)
        {
            // A true result from the inherited hook skips the default upsert text.
            if (OverrideScriptInsert(output))
                return;

            // "dbo." is 4 bytes in UTF-8, so Substring(4) of "dbo.SubsidySources" gives
            // "SubsidySources" and the text becomes Exec Upsert_SubsidySources.
            string localTable = "dbo.SubsidySources".Substring(System.Text.UTF8Encoding.UTF8.GetByteCount("dbo."));
            // Positional arguments in the order ssID, ssName, ssRequiresSetAside,
            // ssInflateSetAside, ssOrder, which must match the procedure's parameters.
            output.AppendFormat("\r\n\tExec Upsert_{0} {1}, {2}, {3}, {4}, {5}",
localTable,
LandscapeDBDataContext.ToSql(this.ssID),
LandscapeDBDataContext.ToSql(this.ssName),
LandscapeDBDataContext.ToSql(this.ssRequiresSetAside),
LandscapeDBDataContext.ToSql(this.ssInflateSetAside),
LandscapeDBDataContext.ToSql(this.ssOrder)
);
        }
        
        public void ScriptUpdate(StringBuilder output)
        {
            if (OverrideScriptUpdate(output))
                return;

            // ssID is placeholder {4}, so it is passed last even though it is only used in the
            // where clause.
            output.AppendFormat("\r\nUpdate\tdbo.SubsidySources" +
                                "\r\n\tset\t\tssName = {0}, ssRequiresSetAside = {1}, ssInflateSetAside = {2}, ssOrder = {3}" +
                                "\r\n\twhere\tssID = {4}"
, LandscapeDBDataContext.ToSql(this.ssName)
, LandscapeDBDataContext.ToSql(this.ssRequiresSetAside)
, LandscapeDBDataContext.ToSql(this.ssInflateSetAside)
, LandscapeDBDataContext.ToSql(this.ssOrder)
, LandscapeDBDataContext.ToSql(this.ssID)
);
        }
        #endregion

        /// <summary>
        /// Registers the instance with the shared default data context when the constructor is
        /// given true.
        /// </summary>
        private void OnCreated()
        {
            Landscape.Data.LandscapeDBDataContext.Default.Subscribe(this);
        }

        #region IDeletable Members

        /// <summary>
        /// Calls the inherited DeleteReferences, since this class does not override it, and then
        /// queues this row on context.
        /// </summary>
        public void DeleteOnSubmit(LandscapeDBDataContext context)
        {
            this.DeleteReferences(context);
            context.DeleteOnSubmit(this);
        }

        #endregion

        /// <summary>
        /// Copies the four mapped editable columns through their setters, raising OnChange for each
        /// change. ssID, Identity_, Delete and IsDeleteVisible are not copied, and the cast throws
        /// if other is not a SubsidySource.
        /// </summary>
        public override void Update(LightBindingDataSource other)
        {
            var o = (SubsidySource)other;

            this.ssName = o.ssName;
            this.ssRequiresSetAside = o.ssRequiresSetAside;
            this.ssInflateSetAside = o.ssInflateSetAside;
            this.ssOrder = o.ssOrder;
        }

        public SubsidySource()
            : this(true)
        {
        }

        /// <summary>
        /// Passing false builds an instance that is not subscribed. The parameterless constructor,
        /// and so Create's initializer, passes true.
        /// </summary>
        public SubsidySource(bool subscribeToChanges)
        {
            if (subscribeToChanges)
                OnCreated();
        }

        public override void Dispose()
        {
            base.Dispose();
        }
        #region Columns

        /// <summary>
        /// Database IDENTITY value, read back by LINQ to SQL through AutoSync.Always and never
        /// scripted.
        /// </summary>
        [PropID(223)]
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
                    this.OnChange(223, value);
                }
            }
        }

        /// <summary>
        /// Primary key, set by Create with Guid.NewGuid. UpdateCheck.Never keeps it out of
        /// concurrency checks, and every Script method locates the row by it.
        /// </summary>
        [PropID(224)]
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_ssID", DbType = "UniqueIdentifier NOT NULL", IsPrimaryKey = true, UpdateCheck = UpdateCheck.Never)]
        public System.Guid ssID
        {
            get
            {
                return this._ssID;
            }
            set
            {
                if ((this._ssID != value))
                {
                    this._ssID = value;
                    this.OnChange(224, value);
                }
            }
        }

        [PropID(225)]
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_ssName", DbType = "NVarChar(100) NOT NULL", CanBeNull = false)]
        public string ssName
        {
            get
            {
                return this._ssName;
            }
            set
            {
                // The static string.Equals accepts null on either side. Strings that the invariant
                // culture compares as equal count as unchanged and raise no OnChange. Length and
                // null are not checked here, although the column is NVarChar(100) NOT NULL.
                if ((string.Equals(this._ssName, value, StringComparison.InvariantCulture) == false))
                {
                    this._ssName = value;
                    this.OnChange(225, value);
                }
            }
        }

        [PropID(226)]
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_ssRequiresSetAside", DbType = "Bit NOT NULL", CanBeNull = false)]
        public bool ssRequiresSetAside
        {
            get
            {
                return this._ssRequiresSetAside;
            }
            set
            {
                if ((this._ssRequiresSetAside != value))
                {
                    this._ssRequiresSetAside = value;
                    this.OnChange(226, value);
                }
            }
        }

        [PropID(227)]
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_ssInflateSetAside", DbType = "Bit NOT NULL", CanBeNull = false)]
        public bool ssInflateSetAside
        {
            get
            {
                return this._ssInflateSetAside;
            }
            set
            {
                if ((this._ssInflateSetAside != value))
                {
                    this._ssInflateSetAside = value;
                    this.OnChange(227, value);
                }
            }
        }

        [PropID(228)]
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_ssOrder", DbType = "Int NOT NULL", CanBeNull = false)]
        public int ssOrder
        {
            get
            {
                return this._ssOrder;
            }
            set
            {
                // Create seeds this value from the row count. Later changes pass through here and
                // into ScriptUpdate unchecked, so duplicate values are not prevented.
                if ((this._ssOrder != value))
                {
                    this._ssOrder = value;
                    this.OnChange(228, value);
                }
            }
        }
        #endregion

    }
}
