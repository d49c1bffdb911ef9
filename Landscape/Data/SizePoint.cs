/*
 * Maps one row of dbo.SizePoints, a band with a maximum floor area and two point values, to an
 * object through LINQ to SQL attributes. Column setters write their field and call OnChange with
 * the PropID number only when the value changes. spUnitType derives a unit label from spMaxArea
 * and is not stored. The Script methods append delete, upsert and update SQL for the row to a
 * caller's StringBuilder, and default construction subscribes the object to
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
    [Table(Name = "dbo.SizePoints")]
    public class SizePoint : LightBindingDataSource, ISizePoint, IDeletable, IScriptUpdate
    {

        private int _Identity_;

        private System.Guid _spID;

        private double _spMaxArea;

        private double _spInternalPoints;

        private double _spOfficialPoints;

        /// <summary>
        /// The kind of unit the size points are for: the table bands by floor area only, so a band under 39 m² is for
        /// a small flat/bedsit and the larger bands for flats and houses.
        /// </summary>
        public string spUnitType
        {
            get
            {
                // The test is strictly less than 39.0, so 38.5 gives "Small flat/bedsit" and
                // exactly 39.0 gives "Flat, house". The label changes whenever spMaxArea does, but
                // no OnChange is raised for it.
                return this.spMaxArea < 39.0 ? "Small flat/bedsit" : "Flat, house";
            }
        }

        #region Scripting Ops

        // DELETE OPERATION
        public void ScriptDelete(StringBuilder output)
        {
            // Deletes by the spID primary key only.
            output.AppendFormat("\r\nDelete\tdbo.SizePoints \r\nwhere\tspID = {0}"
                    , LandscapeDBDataContext.ToSql(this.spID));
        }

        // INSERT OPERATION
        public void ScriptInsert(StringBuilder output)
        {
            // If the base class's hook writes the insert, this method adds nothing.
            if (OverrideScriptInsert(output))
                return;
            // Drops the "dbo." prefix, so the call is Exec Upsert_SizePoints.
            string tableName = "dbo.SizePoints".Substring(4);
            // Positional arguments in column order: spID, spMaxArea, spInternalPoints,
            // spOfficialPoints. Identity_ is left to the database.
            output.AppendFormat("\r\n\tExec Upsert_{0} {1}, {2}, {3}, {4}",
                tableName
                ,  LandscapeDBDataContext.ToSql(this.spID)
                , LandscapeDBDataContext.ToSql(this.spMaxArea)
                , LandscapeDBDataContext.ToSql(this.spInternalPoints)
                , LandscapeDBDataContext.ToSql(this.spOfficialPoints)
            );
        }

        // UPDATE OPERATION
        public void ScriptUpdate(StringBuilder output)
        {
            if (OverrideScriptUpdate(output))
                return;
            // The three value columns are set and spID is only matched, so the key of an existing
            // band is never changed by this script.
            output.AppendFormat("\r\nUpdate\tdbo.SizePoints\r\n\tset\t\tspMaxArea = {0}, spInternalPoints = {1}, spOfficialPoints = {2}\r\n\twhere\tspID = {3}"
                    , LandscapeDBDataContext.ToSql(this.spMaxArea)
                    , LandscapeDBDataContext.ToSql(this.spInternalPoints)
                    , LandscapeDBDataContext.ToSql(this.spOfficialPoints)
                    , LandscapeDBDataContext.ToSql(this.spID));
        }

        #endregion

        #region Constructors

        private void OnCreated()
        {
            LandscapeDBDataContext.Default.Subscribe(this);
        }
        
        /// <summary>
        /// Dependent rows are queued first through DeleteReferences, then this row.
        /// </summary>
        public void DeleteOnSubmit(LandscapeDBDataContext context)
        {
            this.DeleteReferences(context);
            context.DeleteOnSubmit(this);
        }

        /// <summary>
        /// Copies the area limit and both point values, keeping spID and Identity_. The cast throws
        /// for any other type, and unchanged values raise no OnChange because the setters return
        /// early.
        /// </summary>
        public override void Update(LightBindingDataSource other)
        {
            SizePoint otherSizePoint = (SizePoint)other;
            this.spMaxArea = otherSizePoint.spMaxArea;
            this.spInternalPoints = otherSizePoint.spInternalPoints;
            this.spOfficialPoints = otherSizePoint.spOfficialPoints;
        }

        public SizePoint() : this(subscribeToChanges: true) { }

        /// <summary>
        /// False skips OnCreated, so the object is not subscribed to the default context.
        /// </summary>
        public SizePoint(bool subscribeToChanges)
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
        /// Database-generated and read back after each insert and update because of
        /// AutoSync.Always. Not part of any script.
        /// </summary>
        [global::Landscape.Helper.ThreadedCollections.old.PropID(470)]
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
                this.OnChange(470, value);
            }
        }

        /// <summary>
        /// Primary key, excluded from concurrency checks by UpdateCheck.Never.
        /// </summary>
        [global::Landscape.Helper.ThreadedCollections.old.PropID(471)]
        [Column(Storage = "_spID", DbType = "UniqueIdentifier NOT NULL", IsPrimaryKey = true, UpdateCheck = UpdateCheck.Never)]
        public System.Guid spID
        {
            get
            {
                return this._spID;
            }
            set
            {
                if (System.Converter.IsEquivalentTo(this._spID,value))
                {
                    return;
                }
                this._spID = value;
                this.OnChange(471,value);
            }
        }

        [global::Landscape.Helper.ThreadedCollections.old.PropID(472)]
        [Column(Storage = "_spMaxArea", DbType = "Float", CanBeNull = false)]
        public double spMaxArea
        {
            get
            {
                return this._spMaxArea;
            }
            set
            {
                // Setting an equivalent area returns early, so neither OnChange(472) fires nor
                // does the derived spUnitType change.
                if (System.Converter.IsEquivalentTo(this._spMaxArea, value))
                {
                    return;
                }
                this._spMaxArea = value;
                this.OnChange(472, value);
            }
        }

        [global::Landscape.Helper.ThreadedCollections.old.PropID(473)]
        [Column(Storage = "_spInternalPoints", DbType = "Float", CanBeNull = false)]
        public double spInternalPoints
        {
            get
            {
                return this._spInternalPoints;
            }
            set
            {
                if (System.Converter.IsEquivalentTo(this._spInternalPoints, value))
                {
                    return;
                }
                this._spInternalPoints = value;
                this.OnChange(473, value);
            }
        }

        [global::Landscape.Helper.ThreadedCollections.old.PropID(474)]
        [Column(Storage = "_spOfficialPoints", DbType = "Float", CanBeNull = false)]
        public double spOfficialPoints
        {
            get
            {
                return this._spOfficialPoints;
            }
            set
            {
                if (System.Converter.IsEquivalentTo(this._spOfficialPoints, value))
                {
                    return;
                }
                this._spOfficialPoints = value;
                this.OnChange(474, value);
            }
        }
        #endregion
    }
}
