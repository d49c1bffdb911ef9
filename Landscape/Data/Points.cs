/*
 * Maps one row of dbo.Points, a named point value that belongs to a point group, and links it to
 * its PointGroup through the pGroup key. Column setters update their field and call OnChange with
 * their PropID number only on a real change. The pGroup setter also drops a cached group so that
 * the next Group read looks up the new one. The Group getter loads the group lazily from
 * LandscapeDBDataContext.Default and caches it. On a SqlException it logs the error and returns
 * null, so Key and pCategory fall back to working without a group. The Script methods write
 * delete, upsert and update SQL for the row, and Update copies every non-key column from another
 * Points instance.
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
using Interfaces;

namespace Landscape.Data
{
    [Table(Name = "dbo.Points")]
    public class Points : LightBindingDataSource, IRentPoint, IDeletable, IScriptUpdate
    {

        private int _Identity_;

        private System.Guid _pID;

        private System.Guid _pGroup;

        private string _pName;

        private double _pInternalPoints;

        private double _pOfficialPoints;

        private string _pPer;

        private string _pNotes;

        private int _pOrder;

        private EntityRef<PointGroup> _Group;
        
        /// <summary>
        /// Reading Key may trigger the lazy Group lookup. With no group the result is MakeName of
        /// pName alone; otherwise it is the group's Key, then "_", then MakeName of pName, so
        /// points in different groups get different prefixes.
        /// </summary>
        public string Key
        {
            get
            {
                if (this.Group == null)
                {
                    return Converter.MakeName(this.pName);
                }
                return this.Group.Key + "_" + Converter.MakeName( this.pName);
            }
        }

        /// <summary>
        /// The name of the point group the point is in
        /// </summary>
        public string pCategory
        {
            get
            {
                // The null-conditional returns null when Group is null, for example after the
                // lookup failed with a SqlException.
                return this.Group?.pgName;
            }
        }

        #region Scripting Ops

        // DELETE OPERATION
        public void ScriptDelete(StringBuilder output)
        {
            output.AppendFormat("\r\nDelete\tdbo.Points \r\nwhere\tpID = {0}"
                    , LandscapeDBDataContext.ToSql(this.pID));
        }

        // INSERT OPERATION
        public void ScriptInsert(StringBuilder output)
        {
            if (OverrideScriptInsert(output))
                return;
            // Substring(4) removes "dbo.", so the procedure is Upsert_Points.
            string tableName = "dbo.Points".Substring(4);
            // Nine placeholders: the table name, then eight positional column values from pID
            // through pOrder. pGroup is included, so the group membership is written with the row.
            output.AppendFormat("\r\n\tExec Upsert_{0} {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}",
                tableName
                ,  LandscapeDBDataContext.ToSql(this.pID)
                , LandscapeDBDataContext.ToSql(this.pGroup)
                , LandscapeDBDataContext.ToSql(this.pName)
                , LandscapeDBDataContext.ToSql(this.pInternalPoints)
                , LandscapeDBDataContext.ToSql(this.pOfficialPoints)
                , LandscapeDBDataContext.ToSql(this.pPer)
                , LandscapeDBDataContext.ToSql(this.pNotes)
                , LandscapeDBDataContext.ToSql(this.pOrder)
            );
        }

        // UPDATE OPERATION
        public void ScriptUpdate(StringBuilder output)
        {
            if (OverrideScriptUpdate(output))
                return;
            // pGroup is in the set clause, so moving a point to another group is carried by the
            // update script.
            output.AppendFormat("\r\nUpdate\tdbo.Points\r\n\tset\t\tpGroup = {0}, pName = {1}, pInternalPoints = {2}, pOfficialPoints = {3}, pPer = {4}, pNotes = {5}, pOrder = {6}\r\n\twhere\tpID = {7}"
                    , LandscapeDBDataContext.ToSql(this.pGroup)
                    , LandscapeDBDataContext.ToSql(this.pName)
                    , LandscapeDBDataContext.ToSql(this.pInternalPoints)
                    , LandscapeDBDataContext.ToSql(this.pOfficialPoints)
                    , LandscapeDBDataContext.ToSql(this.pPer)
                    , LandscapeDBDataContext.ToSql(this.pNotes)
                    , LandscapeDBDataContext.ToSql(this.pOrder)
                    , LandscapeDBDataContext.ToSql(this.pID));
        }

        #endregion

        #region Constructors

        private void OnCreated()
        {
            LandscapeDBDataContext.Default.Subscribe(this);
        }
        
        /// <summary>
        /// References are queued before the point itself.
        /// </summary>
        public void DeleteOnSubmit(LandscapeDBDataContext context)
        {
            this.DeleteReferences(context);
            context.DeleteOnSubmit(this);
        }

        /// <summary>
        /// Copies all seven non-key columns. Setting pGroup through its setter also drops a cached
        /// group when the group id changes, so Group reflects the copied membership. The cast
        /// throws if other is not a Points.
        /// </summary>
        public override void Update(LightBindingDataSource other)
        {
            Points otherPoints = (Points)other;
            this.pGroup = otherPoints.pGroup;
            this.pName = otherPoints.pName;
            this.pInternalPoints = otherPoints.pInternalPoints;
            this.pOfficialPoints = otherPoints.pOfficialPoints;
            this.pPer = otherPoints.pPer;
            this.pNotes = otherPoints.pNotes;
            this.pOrder = otherPoints.pOrder;
        }

        public Points() : this(subscribeToChanges: true) { }

        public Points(bool subscribeToChanges)
        {
            // A default EntityRef holds no loaded or assigned value, so the first Group read
            // performs the lookup.
            _Group = default(EntityRef<PointGroup>);
            if (subscribeToChanges)
            {
                OnCreated();
            }
        }

        #endregion

        public override void Dispose()
        {
            // Drops any cached group before the base class disposes.
            _Group = default(EntityRef<PointGroup>);
            base.Dispose();
        }

        #region Column Mapping 
        /// <summary>
        /// Database-generated and refreshed by AutoSync.Always. None of the scripts write it.
        /// </summary>
        [global::Landscape.Helper.ThreadedCollections.old.PropID(461)]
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
                this.OnChange(461, value);
            }
        }

        /// <summary>
        /// Primary key; UpdateCheck.Never leaves it out of concurrency checks.
        /// </summary>
        [global::Landscape.Helper.ThreadedCollections.old.PropID(462)]
        [Column(Storage = "_pID", DbType = "UniqueIdentifier NOT NULL", IsPrimaryKey = true, UpdateCheck = UpdateCheck.Never)]
        public System.Guid pID
        {
            get
            {
                return this._pID;
            }
            set
            {
                if (System.Converter.IsEquivalentTo(this._pID,value))
                {
                    return;
                }
                this._pID = value;
                this.OnChange(462,value);
            }
        }

        [global::Landscape.Helper.ThreadedCollections.old.PropID(463)]
        [Column(Storage = "_pGroup", DbType = "UniqueIdentifier NOT NULL", CanBeNull = false)]
        public System.Guid pGroup
        {
            get
            {
                return this._pGroup;
            }
            set
            {
                if (System.Converter.IsEquivalentTo(this._pGroup, value))
                {
                    return;
                }
                // Without this reset Group would keep returning the old group. For example, if
                // group A is cached and pGroup is set to B's pgID, _Group is cleared and the next
                // Group read looks up PointGroups[B].
                if ((_Group.HasLoadedOrAssignedValue))
                {
                    _Group = default(EntityRef<PointGroup>);
                }
                this._pGroup = value;
                this.OnChange(463, value);
            }
        }

        [global::Landscape.Helper.ThreadedCollections.old.PropID(464)]
        [Column(Storage = "_pName", DbType = "NVarChar(256) NOT NULL", CanBeNull = false)]
        public string pName
        {
            get
            {
                return this._pName;
            }
            set
            {
                // Case-sensitive InvariantCulture comparison, so a change of letter case alone
                // still raises OnChange(464).
                if (System.Converter.IsEquivalentTo(this._pName, value, StringComparison.InvariantCulture))
                {
                    return;
                }
                this._pName = value;
                this.OnChange(464, value);
            }
        }

        [global::Landscape.Helper.ThreadedCollections.old.PropID(465)]
        [Column(Storage = "_pInternalPoints", DbType = "Float", CanBeNull = false)]
        public double pInternalPoints
        {
            get
            {
                return this._pInternalPoints;
            }
            set
            {
                if (System.Converter.IsEquivalentTo(this._pInternalPoints, value))
                {
                    return;
                }
                this._pInternalPoints = value;
                this.OnChange(465, value);
            }
        }

        [global::Landscape.Helper.ThreadedCollections.old.PropID(466)]
        [Column(Storage = "_pOfficialPoints", DbType = "Float", CanBeNull = false)]
        public double pOfficialPoints
        {
            get
            {
                return this._pOfficialPoints;
            }
            set
            {
                if (System.Converter.IsEquivalentTo(this._pOfficialPoints, value))
                {
                    return;
                }
                this._pOfficialPoints = value;
                this.OnChange(466, value);
            }
        }

        /// <summary>
        /// The column allows NULL, so pPer may be null; the setter compares it with
        /// InvariantCulture like the other strings.
        /// </summary>
        [global::Landscape.Helper.ThreadedCollections.old.PropID(467)]
        [Column(Storage = "_pPer", DbType = "NVarChar(256) NULL")]
        public string pPer
        {
            get
            {
                return this._pPer;
            }
            set
            {
                if (System.Converter.IsEquivalentTo(this._pPer, value, StringComparison.InvariantCulture))
                {
                    return;
                }
                this._pPer = value;
                this.OnChange(467, value);
            }
        }

        [global::Landscape.Helper.ThreadedCollections.old.PropID(468)]
        [Column(Storage = "_pNotes", DbType = "NVarChar(1024) NULL")]
        public string pNotes
        {
            get
            {
                return this._pNotes;
            }
            set
            {
                if (System.Converter.IsEquivalentTo(this._pNotes, value, StringComparison.InvariantCulture))
                {
                    return;
                }
                this._pNotes = value;
                this.OnChange(468, value);
            }
        }

        [global::Landscape.Helper.ThreadedCollections.old.PropID(469)]
        [Column(Storage = "_pOrder", DbType = "Int NOT NULL", CanBeNull = false)]
        public int pOrder
        {
            get
            {
                return this._pOrder;
            }
            set
            {
                if (System.Converter.IsEquivalentTo(this._pOrder,value))
                {
                    return;
                }
                this._pOrder = value;
                this.OnChange(469,value);
            }
        }
        #endregion Column Mapping

        #region Association Mapping

        /// <summary>
        /// Joins pGroup to PointGroup.pgID. XmlIgnore keeps the group object out of XML
        /// serialization, leaving only the pGroup Guid.
        /// </summary>
        [Association(Name = "Point_PointGroup", Storage = "_Group", ThisKey = "pGroup", OtherKey = "pgID", IsForeignKey = true)]
        [XmlIgnore]
        public PointGroup Group
        {
            get
            {
                try
                {
                    if (!this._Group.HasLoadedOrAssignedValue && !( _Group.HasLoadedOrAssignedValue))
                    {
                        // The group is looked up by pGroup in the default context's PointGroups
                        // and the first match is taken. Storing it in _Group.Entity marks the
                        // reference as assigned, so later reads skip the lookup.
                        this._Group.Entity = LandscapeDBDataContext.Default.PointGroups[this.pGroup].First();
                    }
                    return this._Group.Entity;
                }
                catch (SqlException exception)
                {
                    // Error number 4060 also sets Connection.ConnectionIsDown. Every SqlException
                    // is logged and turned into a null result, while other exception types pass to
                    // the caller.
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
                PointGroup previousValue = this._Group.Entity;
                // Work is done when the value differs from the cached entity, or when nothing is
                // loaded or assigned yet. Assigning null to a fresh instance therefore still sets
                // pGroup and marks the reference assigned.
                if (((previousValue != value) 
                            || ( _Group.HasLoadedOrAssignedValue == false)))
                {
                    if ((previousValue != null))
                    {
                        this._Group.Entity = null;
                    }
                    // The reference is reset before pGroup is written, so the pGroup setter finds
                    // nothing cached, and the assignment below stores the new group.
                    _Group = default(EntityRef<PointGroup>);
                    if ((value != null))
                    {
                        this.pGroup = value.pgID;
                    }
                    else
                    {
                        // Clearing the group leaves pGroup as Guid.Empty.
                        this.pGroup = default(System.Guid);
                    }
                    // Marks the reference assigned even when value is null, so Group then returns
                    // null without any lookup, and Key falls back to the point's name alone.
                    this._Group.Entity = value;
                }
            }
        }
        #endregion
    }
}
