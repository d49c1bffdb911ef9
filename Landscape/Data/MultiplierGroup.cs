/*
 * Maps one row of dbo.MultiplierGroups to an object through LINQ to SQL attributes and keeps it in
 * step with its data context. Each column property stores into a private field and calls OnChange
 * with that property's PropID number only when the new value differs, so listeners see real
 * changes only. The Script methods append SQL text for the row to a caller's StringBuilder: a
 * delete by mgID, a call to an Upsert procedure, or an update of the non-key columns. The insert
 * and update scripts first let the base class's override hook write instead. The parameterless
 * constructor also subscribes the new object to LandscapeDBDataContext.Default.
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
    [Table(Name = "dbo.MultiplierGroups")]
    public class MultiplierGroup : LightBindingDataSource, IMultiplierGroup, IDeletable, IScriptUpdate
    {

        private int _Identity_;

        private System.Guid _mgID;

        private string _mgName;

        private bool _mgMultiSelect;

        private int _mgOrder;
        
        /// <summary>
        /// Rebuilt from mgName on every read and never cached, so it follows each rename at once.
        /// </summary>
        public string Key
        {
            get
            {
                return Converter.MakeName(this.mgName);
            }
        }

        /// <summary>
        /// The cost group the group's multipliers are for: a group holds its multipliers for every cost group,
        /// so it is "All", as for a multiplier without a cost group.
        /// </summary>
        public string mgUnitType
        {
            get
            {
                // A null letter is passed, so the result is the same for every group and does not
                // depend on any of this group's fields.
                return TCIMultiplier.GetCostGroupFromLetter((char?)null);
            }
        }

        /// <summary>
        /// Plain auto-property with no column mapping and no OnChange call, so it is neither stored
        /// in the table nor written by any script.
        /// </summary>
        public bool IsTemporary { get; set; }

        #region Scripting Ops

        // DELETE OPERATION
        public void ScriptDelete(StringBuilder output)
        {
            // The primary key is the only condition, so the script removes at most the one row
            // with this mgID.
            output.AppendFormat("\r\nDelete\tdbo.MultiplierGroups \r\nwhere\tmgID = {0}"
                    , LandscapeDBDataContext.ToSql(this.mgID));
        }

        // INSERT OPERATION
        public void ScriptInsert(StringBuilder output)
        {
            // When the base class's hook reports that it has handled the insert, nothing more is
            // written here.
            if (OverrideScriptInsert(output))
                return;
            // Substring(4) drops the "dbo." prefix, so the procedure called is
            // Upsert_MultiplierGroups.
            string tableName = "dbo.MultiplierGroups".Substring(4);
            // The arguments are positional: mgID, mgName, mgMultiSelect and mgOrder, each turned
            // into SQL text by ToSql. Their order here decides which procedure parameter each
            // value fills, and Identity_ is left out because the database generates it.
            output.AppendFormat("\r\n\tExec Upsert_{0} {1}, {2}, {3}, {4}",
                tableName
                ,  LandscapeDBDataContext.ToSql(this.mgID)
                , LandscapeDBDataContext.ToSql(this.mgName)
                , LandscapeDBDataContext.ToSql(this.mgMultiSelect)
                , LandscapeDBDataContext.ToSql(this.mgOrder)
            );
        }

        // UPDATE OPERATION
        public void ScriptUpdate(StringBuilder output)
        {
            if (OverrideScriptUpdate(output))
                return;
            // mgID appears only in the where clause, so this script changes the three other
            // columns of an existing row and never its key.
            output.AppendFormat("\r\nUpdate\tdbo.MultiplierGroups\r\n\tset\t\tmgName = {0}, mgMultiSelect = {1}, mgOrder = {2}\r\n\twhere\tmgID = {3}"
                    , LandscapeDBDataContext.ToSql(this.mgName)
                    , LandscapeDBDataContext.ToSql(this.mgMultiSelect)
                    , LandscapeDBDataContext.ToSql(this.mgOrder)
                    , LandscapeDBDataContext.ToSql(this.mgID));
        }

        #endregion

        #region Constructors

        private void OnCreated()
        {
            // Registers with the shared default context, whichever context later loads or saves
            // the object.
            LandscapeDBDataContext.Default.Subscribe(this);
        }
        
        /// <summary>
        /// Dependent rows are queued through DeleteReferences before this row, so the context holds
        /// them in its delete list ahead of the group.
        /// </summary>
        public void DeleteOnSubmit(LandscapeDBDataContext context)
        {
            this.DeleteReferences(context);
            context.DeleteOnSubmit(this);
        }

        /// <summary>
        /// Copies only the non-key columns. mgID and Identity_ keep their values. The cast throws
        /// InvalidCastException when other is not a MultiplierGroup, and each copy goes through a
        /// setter, so OnChange fires only for values that really differ.
        /// </summary>
        public override void Update(LightBindingDataSource other)
        {
            MultiplierGroup otherMultiplierGroup = (MultiplierGroup)other;
            this.mgName = otherMultiplierGroup.mgName;
            this.mgMultiSelect = otherMultiplierGroup.mgMultiSelect;
            this.mgOrder = otherMultiplierGroup.mgOrder;
        }

        public MultiplierGroup() : this(subscribeToChanges: true) { }

        /// <summary>
        /// Passing false skips OnCreated, so the instance is never registered with the default
        /// context; the parameterless constructor always passes true.
        /// </summary>
        public MultiplierGroup(bool subscribeToChanges)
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
        /// IsDbGenerated with AutoSync.Always makes LINQ to SQL read the value back after each
        /// insert and update. None of the script methods write it.
        /// </summary>
        [global::Landscape.Helper.ThreadedCollections.old.PropID(480)]
        [Column(Storage = "_Identity_", AutoSync = AutoSync.Always, DbType = "Int NOT NULL IDENTITY", IsDbGenerated = true, CanBeNull = false)]
        public int Identity_
        {
            get
            {
                return this._Identity_;
            }
            set
            {
                // This early return stops OnChange from firing when the same value is set again,
                // for example when Update copies a field that has not changed.
                if (System.Converter.IsEquivalentTo(this._Identity_, value))
                {
                    return;
                }
                this._Identity_ = value;
                this.OnChange(480, value);
            }
        }

        /// <summary>
        /// Primary key. UpdateCheck.Never keeps it out of LINQ to SQL's optimistic concurrency
        /// check.
        /// </summary>
        [global::Landscape.Helper.ThreadedCollections.old.PropID(481)]
        [Column(Storage = "_mgID", DbType = "UniqueIdentifier NOT NULL", IsPrimaryKey = true, UpdateCheck = UpdateCheck.Never)]
        public System.Guid mgID
        {
            get
            {
                return this._mgID;
            }
            set
            {
                if (System.Converter.IsEquivalentTo(this._mgID,value))
                {
                    return;
                }
                this._mgID = value;
                this.OnChange(481,value);
            }
        }

        [global::Landscape.Helper.ThreadedCollections.old.PropID(482)]
        [Column(Storage = "_mgName", DbType = "NVarChar(256) NOT NULL", CanBeNull = false)]
        public string mgName
        {
            get
            {
                return this._mgName;
            }
            set
            {
                // InvariantCulture comparison is case-sensitive, so changing "Wall" to "wall"
                // still counts as a change and raises OnChange(482).
                if (System.Converter.IsEquivalentTo(this._mgName, value, StringComparison.InvariantCulture))
                {
                    return;
                }
                this._mgName = value;
                this.OnChange(482, value);
            }
        }

        [global::Landscape.Helper.ThreadedCollections.old.PropID(483)]
        [Column(Storage = "_mgMultiSelect", DbType = "Bit NOT NULL", CanBeNull = false)]
        public bool mgMultiSelect
        {
            get
            {
                return this._mgMultiSelect;
            }
            set
            {
                if (System.Converter.IsEquivalentTo(this._mgMultiSelect, value))
                {
                    return;
                }
                this._mgMultiSelect = value;
                this.OnChange(483, value);
            }
        }

        [global::Landscape.Helper.ThreadedCollections.old.PropID(484)]
        [Column(Storage = "_mgOrder", DbType = "Int NOT NULL", CanBeNull = false)]
        public int mgOrder
        {
            get
            {
                return this._mgOrder;
            }
            set
            {
                if (System.Converter.IsEquivalentTo(this._mgOrder,value))
                {
                    return;
                }
                this._mgOrder = value;
                this.OnChange(484,value);
            }
        }
        #endregion
    }
}
