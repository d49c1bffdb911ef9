/*
 * Maps one row of dbo.CurvePoints: a point with double X and Y coordinates that belongs to a curve
 * through cpCurveID. Create builds a point for a given Curve and queues it for insert. The Curve
 * property lazily loads the owning curve from LandscapeDBDataContext.Default, and it sets
 * cpCurveID to match when a curve is assigned. Once that reference is loaded or assigned,
 * cpCurveID can only change through the Curve property. Setters pass changed values to the base
 * class by PropID, and the Script methods write T-SQL for delete, upsert and update.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Xml.Serialization;
using Landscape.Helper.ThreadedCollections.old;

namespace Landscape.Data
{
    [global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.CurvePoints")]
	public class CurvePoint : LightBindingDataSource, IDeletable, IScriptUpdate
	{
        public static bool Cacheable = true;
        public static bool KeepInSync = false;

        /// <summary>
        /// X and Y alias the coordinate columns; Curve.Points reads them.
        /// </summary>
        public double X { get => cpXCoordinate; set => cpXCoordinate = value; }
        public double Y { get => cpYCoordinate; set => cpYCoordinate = value; }

        public override void DeleteReferences(LandscapeDBDataContext db)
        {
            // Only SecurityLogs entries whose DataID is this point's id are queued here;
            // DeleteOnSubmit queues the point itself afterwards.
            foreach (var log in db.SecurityLogs.Filter(s => s.DataID == this.cpID))
                log.DeleteOnSubmit(db);
        }

        public static CurvePoint Create(Curve curve, double x, double y, LandscapeDBDataContext context)
        {
            // Only curve.cID is copied, so a null curve throws NullReferenceException. The Curve
            // reference stays unassigned, which is why setting cpCurveID here passes its guard.
            var retValue = new CurvePoint()
            {
                cpID = Guid.NewGuid(),
                cpCurveID = curve.cID,
                cpXCoordinate = x,
                cpYCoordinate = y,
            };

            context.InsertOnSubmit(retValue);

            return retValue;
        }

        public override string ToString()
        {
            // The Curve getter returns null after a SqlException, which gives an empty string
            // here. Otherwise every point of a curve prints that curve's name.
            if (this.Curve == null)
                return string.Empty;
            return this.Curve.cName;
        }

        public void ScriptDelete(StringBuilder output)
        {
            // Rows are matched by the Guid key cpID.
            output.AppendFormat("\r\nDelete\tdbo.CurvePoints \r\nwhere\tcpID = {0}", LandscapeDBDataContext.ToSql(this.cpID));
        }

        public void ScriptInsert(StringBuilder output)
        {
            if (OverrideScriptInsert(output)) return;

            string tableName = "dbo.CurvePoints".Substring(4);
            // Arguments go in column order: cpID, cpCurveID, X, Y.
            output.AppendFormat("\r\n\tExec Upsert_{0} {1}, {2}, {3}, {4}", tableName, LandscapeDBDataContext.ToSql(this.cpID), LandscapeDBDataContext.ToSql(this.cpCurveID), LandscapeDBDataContext.ToSql(this.cpXCoordinate), LandscapeDBDataContext.ToSql(this.cpYCoordinate));
        }

        public void ScriptUpdate(StringBuilder output)
        {
            if (OverrideScriptUpdate(output)) return;

            // Rewrites the curve id and both coordinates; cpID appears only in the where clause.
            output.AppendFormat("\r\nUpdate\tdbo.CurvePoints\r\n\tset\t\tcpCurveID = {0}, cpXCoordinate = {1}, cpYCoordinate = {2}\r\n\twhere\tcpID = {3}", LandscapeDBDataContext.ToSql(this.cpCurveID), LandscapeDBDataContext.ToSql(this.cpXCoordinate), LandscapeDBDataContext.ToSql(this.cpYCoordinate), LandscapeDBDataContext.ToSql(this.cpID));
        }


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
            var dataSource = (CurvePoint)other;
            // This goes through the cpCurveID setter. It throws if this point's Curve is already
            // loaded or assigned and the ids differ.
            this.cpCurveID = dataSource.cpCurveID;
            this.cpXCoordinate = dataSource.cpXCoordinate;
            this.cpYCoordinate = dataSource.cpYCoordinate;
        }



		private int _Identity_;
		
		private System.Guid _cpID;
		
		private System.Guid _cpCurveID;
		
		private double _cpXCoordinate;
		
		private double _cpYCoordinate;
		
		private EntityRef<Curve> _Curve;
		
		public CurvePoint() : 
				this(true)
		{
		}

        public CurvePoint(bool subscribeToChanges)
        {
            // The point starts with no loaded or assigned curve, so cpCurveID can be set freely
            // until Curve is read or assigned.
            this._Curve = default(EntityRef<Curve>);
            if (subscribeToChanges)
            {
                OnCreated();
            }
        }

        public override void Dispose()
        {
            // Resetting the reference drops the cached Curve entity before base cleanup runs.
            this._Curve = default(EntityRef<Curve>);
            base.Dispose();
        }
		
		/// <summary>
		/// Not the key: the database generates this value, and it is read back after every insert
		/// and update.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Identity_", AutoSync=AutoSync.Always, DbType="Int NOT NULL IDENTITY", IsDbGenerated=true, CanBeNull=false)]
        [PropID(46)]
        public int Identity_
		{
			get
			{
				return this._Identity_;
			}
			set
			{
				if ((this._Identity_.IsEquivalentTo(value) == false))
				{
					this._Identity_ = value;
					base.OnChange(46, value);
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_cpID", DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true, UpdateCheck=UpdateCheck.Never)]
        [PropID(47)]
        public System.Guid cpID
        {
            get
            {
                return this._cpID;
            }
            set
            {
                if ((this._cpID.IsEquivalentTo(value) == false))
                {
                    this._cpID = value;
                    base.OnChange(47, value);
                }
            }
        }
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_cpCurveID", DbType="UniqueIdentifier NOT NULL", CanBeNull=false)]
        [PropID(48)]
        public System.Guid cpCurveID
        {
            get
            {
                return this._cpCurveID;
            }
            set
            {
                if ((this._cpCurveID.IsEquivalentTo(value) == false))
                {
                    // Once the Curve reference is loaded or assigned, a direct id change would no
                    // longer match it, so this throws; assign Curve instead.
                    if (this._Curve.HasLoadedOrAssignedValue)
                    {
                        throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
                    }
                    this._cpCurveID = value;
                    base.OnChange(48, value);
                }
            }
        }
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_cpXCoordinate", DbType="Float NOT NULL", CanBeNull=false)]
        [PropID(49)]
        public double cpXCoordinate
		{
			get
			{
				return this._cpXCoordinate;
			}
			set
			{
				if ((this._cpXCoordinate.IsEquivalentTo(value) == false))
				{
					this._cpXCoordinate = value;
					base.OnChange(49, value);
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_cpYCoordinate", DbType="Float NOT NULL", CanBeNull=false)]
        [PropID(50)]
        public double cpYCoordinate
		{
			get
			{
				return this._cpYCoordinate;
			}
			set
			{
				if ((this._cpYCoordinate.IsEquivalentTo(value) == false))
				{
					this._cpYCoordinate = value;
					base.OnChange(50, value);
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Curve_CurvePoint", Storage="_Curve", ThisKey="cpCurveID", OtherKey="cID", IsForeignKey=true)]
        [XmlIgnore]
        public Curve Curve
        {
            get
            {
                try
                {
                    // A reference that was loaded once, or assigned (even as null), is returned
                    // without another query.
                    if (this._Curve.HasLoadedOrAssignedValue)
                    {
                        return this._Curve.Entity;
                    }
                    // First throws InvalidOperationException when no curve has this id. Only
                    // SqlException is caught below, so that error reaches the caller.
                    this._Curve.Entity = LandscapeDBDataContext.Default.Curves[cpCurveID].First();
                    return this._Curve.Entity;
                }
                catch (System.Data.SqlClient.SqlException sqle)
                {
                    // Error number 4060 also sets Connection.ConnectionIsDown. Every SqlException
                    // is logged, and the getter returns null instead of throwing.
                    if (sqle.Number == 4060)
                        Connection.ConnectionIsDown = true;
                    sqle.WriteToLog();
                    return null;
                }
            }
            set
            {
                Curve previousValue = this._Curve.Entity;
                // Runs when the value differs or when nothing was loaded yet, so assigning a curve
                // before any load is still recorded.
                if (((previousValue != value) 
                            || (this._Curve.HasLoadedOrAssignedValue == false)))
                {
                    if ((previousValue != null))
                    {
                        this._Curve.Entity = null;
                    }
                    // A fresh EntityRef clears HasLoadedOrAssignedValue. This lets the cpCurveID
                    // assignment below pass its guard.
                    this._Curve = new EntityRef<Curve>();
                    if ((value != null))
                    {
                        cpCurveID = value.cID;
                    }
                    else
                    {
                        // Clearing the curve sets cpCurveID to Guid.Empty.
                        cpCurveID = default(System.Guid);
                    }
                    // Assigned after the id, so the reference and cpCurveID end up matching.
                    this._Curve.Entity = value;
                }
            }
        }
    }
}
