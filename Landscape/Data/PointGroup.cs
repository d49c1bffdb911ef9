/*
 * Maps one row of dbo.PointGroups to an object through LINQ to SQL attributes and tracks edits to
 * it. Every column property writes its field and calls OnChange with its PropID number, but only
 * after IsEquivalentTo finds the new value different. Three Script methods add SQL text to a
 * caller's StringBuilder to delete the row by pgID, upsert it through a stored procedure, or
 * update its non-key columns. The upsert and update paths first give the base class's override
 * hook the chance to write the script itself. Default construction subscribes the object to
 * LandscapeDBDataContext.Default.
 */
using System;
using System.Text;
using System.Linq.Expressions;
using System.Data.Linq.Mapping;
using System.Xml.Serialization;
using System.Data.Linq;
using System.Data;
using System.Data.SqlClient;
using Landscape.Data;
using Landscape.Helper.ThreadedCollections.old;
using Interfaces;

namespace Landscape.Data
{
    [Table(Name = "dbo.PointGroups")]
    public class PointGroup : LightBindingDataSource, IPointGroup, IDeletable, IScriptUpdate
    {

        private int _Identity_;

        private System.Guid _pgID;

        private string _pgName;

        private bool _pgMultiSelect;

        private int _pgOrder;
        
        /// <summary>
        /// Computed from pgName on each read. Points that belong to this group use it as the prefix
        /// of their own Key.
        /// </summary>
        public string Key
        {
            get
            {
                return Converter.MakeName(this.pgName);
            }
        }

        /// <summary>
        /// Not mapped to a column and raises no change notice, so the flag lives only in memory.
        /// </summary>
        public bool IsTemporary { get; set; }

        #region Scripting Ops

        // DELETE OPERATION
        public void ScriptDelete(StringBuilder output)
        {
            // The key is the only filter, so at most one row is removed.
            output.AppendFormat("\r\nDelete\tdbo.PointGroups \r\nwhere\tpgID = {0}"
                    , LandscapeDBDataContext.ToSql(this.pgID));
        }

        // INSERT OPERATION
        public void ScriptInsert(StringBuilder output)
        {
            // A true result means the base class has already written the insert, so this method
            // stops.
            if (OverrideScriptInsert(output))
                return;
            // Stripping the four-character "dbo." prefix gives "PointGroups", so the script runs
            // Exec Upsert_PointGroups.
            string tableName = "dbo.PointGroups".Substring(4);
            // Values are positional in column order: pgID, pgName, pgMultiSelect, pgOrder. The
            // database-generated Identity_ is not passed.
            output.AppendFormat("\r\n\tExec Upsert_{0} {1}, {2}, {3}, {4}",
                tableName
                ,  LandscapeDBDataContext.ToSql(this.pgID)
                , LandscapeDBDataContext.ToSql(this.pgName)
                , LandscapeDBDataContext.ToSql(this.pgMultiSelect)
                , LandscapeDBDataContext.ToSql(this.pgOrder)
            );
        }

        // UPDATE OPERATION
        public void ScriptUpdate(StringBuilder output)
        {
            if (OverrideScriptUpdate(output))
                return;
            // The set clause leaves pgID out, so the script can only change columns of the row it
            // locates by key.
            output.AppendFormat("\r\nUpdate\tdbo.PointGroups\r\n\tset\t\tpgName = {0}, pgMultiSelect = {1}, pgOrder = {2}\r\n\twhere\tpgID = {3}"
                    , LandscapeDBDataContext.ToSql(this.pgName)
                    , LandscapeDBDataContext.ToSql(this.pgMultiSelect)
                    , LandscapeDBDataContext.ToSql(this.pgOrder)
                    , LandscapeDBDataContext.ToSql(this.pgID));
        }

        #endregion

        #region Constructors

        private void OnCreated()
        {
            LandscapeDBDataContext.Default.Subscribe(this);
        }
        
        /// <summary>
        /// DeleteReferences runs first, so rows that depend on this group are queued for deletion
        /// before the group itself.
        /// </summary>
        public void DeleteOnSubmit(LandscapeDBDataContext context)
        {
            this.DeleteReferences(context);
            context.DeleteOnSubmit(this);
        }

        /// <summary>
        /// Copies name, multi-select flag and order only; the key and Identity_ are kept. A
        /// non-PointGroup argument makes the cast throw, and the setters suppress OnChange for any
        /// value that is unchanged.
        /// </summary>
        public override void Update(LightBindingDataSource other)
        {
            PointGroup otherPointGroup = (PointGroup)other;
            this.pgName = otherPointGroup.pgName;
            this.pgMultiSelect = otherPointGroup.pgMultiSelect;
            this.pgOrder = otherPointGroup.pgOrder;
        }

        public PointGroup() : this(subscribeToChanges: true) { }

        /// <summary>
        /// With false, OnCreated is not called and the object never subscribes to the default
        /// context.
        /// </summary>
        public PointGroup(bool subscribeToChanges)
        {
            if (subscribeToChanges)
            {
                OnCreated();
            }
        }

        #endregion

        public override void Dispose()
        {
            base.Dispose();
        }

        #region Column Mapping
        /// <summary>
        /// Database-generated; AutoSync.Always refreshes it from the database after inserts and
        /// updates, and the scripts never include it.
        /// </summary>
        [global::Landscape.Helper.ThreadedCollections.old.PropID(456)]
        [Column(Storage = "_Identity_", AutoSync = AutoSync.Always, DbType = "Int NOT NULL IDENTITY", IsDbGenerated = true, CanBeNull = false)]
        public int Identity_
        {
            get
            {
                return this._Identity_;
            }
            set
            {
                if (System.Converter.IsEquivalentTo(this._Identity_, value))
                {
                    return;
                }
                this._Identity_ = value;
                this.OnChange(456, value);
            }
        }

        /// <summary>
        /// Primary key, excluded from concurrency checks by UpdateCheck.Never.
        /// </summary>
        [global::Landscape.Helper.ThreadedCollections.old.PropID(457)]
        [Column(Storage = "_pgID", DbType = "UniqueIdentifier NOT NULL", IsPrimaryKey = true, UpdateCheck = UpdateCheck.Never)]
        public System.Guid pgID
        {
            get
            {
                return this._pgID;
            }
            set
            {
                if (System.Converter.IsEquivalentTo(this._pgID,value))
                {
                    return;
                }
                this._pgID = value;
                this.OnChange(457,value);
            }
        }

        [global::Landscape.Helper.ThreadedCollections.old.PropID(458)]
        [Column(Storage = "_pgName", DbType = "NVarChar(256) NOT NULL", CanBeNull = false)]
        public string pgName
        {
            get
            {
                return this._pgName;
            }
            set
            {
                // Uses an InvariantCulture comparison, which is case-sensitive, so a change of
                // letter case alone still raises OnChange(458).
                if (System.Converter.IsEquivalentTo(this._pgName, value, StringComparison.InvariantCulture))
                {
                    return;
                }
                this._pgName = value;
                this.OnChange(458, value);
            }
        }

        [global::Landscape.Helper.ThreadedCollections.old.PropID(459)]
        [Column(Storage = "_pgMultiSelect", DbType = "Bit NOT NULL", CanBeNull = false)]
        public bool pgMultiSelect
        {
            get
            {
                return this._pgMultiSelect;
            }
            set
            {
                if (System.Converter.IsEquivalentTo(this._pgMultiSelect, value))
                {
                    return;
                }
                this._pgMultiSelect = value;
                this.OnChange(459, value);
            }
        }

        [global::Landscape.Helper.ThreadedCollections.old.PropID(460)]
        [Column(Storage = "_pgOrder", DbType = "Int NOT NULL", CanBeNull = false)]
        public int pgOrder
        {
            get
            {
                return this._pgOrder;
            }
            set
            {
                if (System.Converter.IsEquivalentTo(this._pgOrder,value))
                {
                    return;
                }
                this._pgOrder = value;
                this.OnChange(460,value);
            }
        }
        #endregion
    }
}
