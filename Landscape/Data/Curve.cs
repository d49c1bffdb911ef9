/*
 * Maps one row of dbo.Curves, a named curve keyed by a Guid, and exposes its points as WPF Point
 * values. Create builds a user-defined curve and queues it for insert. CurvePoints loads a curve's
 * CurvePoint rows once per curve id into a static cache shared by all instances, and Points
 * converts those cached rows into Points. Deleting a curve first queues its CurvePoint rows and
 * the SecurityLogs entries whose DataID is the curve id. Setters pass changed values to the base
 * class by PropID, and the Script methods write T-SQL for delete, upsert and update.
 */
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Windows;
using System.Xml.Serialization;
using Landscape.Helper.ThreadedCollections.old;
using Interfaces;

namespace Landscape.Data
{
    [global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.Curves")]
	public class Curve : LightBindingDataSource, IDeletable, ICurve, IScriptUpdate
	{
        public static bool Cacheable = true;
        public static bool KeepInSync = false;
        /// <summary>
        /// Name reads and writes cName, so writes go through cName's change check.
        /// </summary>
        public string Name { get => cName; set => cName = value; }

        public override void DeleteReferences(LandscapeDBDataContext db)
        {
            // Each point is removed through its own DeleteOnSubmit, which also queues that point's
            // SecurityLogs entries.
            foreach (var cp in db.CurvePoints.Filter(c => c.cpCurveID == cID))
                cp.DeleteOnSubmit(db);
            foreach (var log in db.SecurityLogs.Filter(s => s.DataID == this.cID))
                log.DeleteOnSubmit(db);
        }

        public static Curve Create(string name, LandscapeDBDataContext context)
        {
            // A new Guid key is generated here, and cUserDefined is always true for curves made
            // this way.
            var retValue = new Curve()
            {
                cID = Guid.NewGuid(),
                cName = name,
                cUserDefined = true,
            };

            // The new curve is only queued on the context; it is returned before any submit.
            context.InsertOnSubmit(retValue);

            return retValue;
        }

        public override string ToString()
        {
            return cName;
        }

        /// <summary>
        /// The dictionary is keyed by cID and shared by every Curve. The getter below only ever
        /// adds entries to it.
        /// </summary>
        public static Dictionary<Guid, IEnumerable<CurvePoint>> CurvePointCache = new Dictionary<Guid, IEnumerable<CurvePoint>>();
        public IEnumerable<CurvePoint> CurvePoints
        {
            get
            {
                // The lock makes the check and the Add one step, so two threads reading the same
                // uncached curve cannot both reach Add and hit a duplicate-key exception.
                lock (CurvePointCache)
                {
                    if (CurvePointCache.ContainsKey(cID))
                        return CurvePointCache[cID];

                    // ToList reads every row of Connection.Context.CurvePoints now. Where then
                    // filters that loaded list by cID each time the result is enumerated.
                    var points = Connection.Context.CurvePoints.ToList().Where(cp => cp.cpCurveID == cID);
                    CurvePointCache.Add(cID, points);
                    return points;
                }
            }
        }

        public List<Point> Points
        {
            get
            {
                // Builds a fresh list on every read, one Point per cached CurvePoint; for example,
                // X 1.5 and Y 2 become Point(1.5, 2).
                var retValue = new List<Point>();
                foreach (var cp in CurvePoints)
                    retValue.Add(new Point(cp.X, cp.Y));
                return retValue;
            }
        }

        public void ScriptDelete(StringBuilder output)
        {
            output.AppendFormat("\r\nDelete\tdbo.Curves \r\nwhere\tcID = {0}", LandscapeDBDataContext.ToSql(this.cID));
        }

        public void ScriptInsert(StringBuilder output)
        {
            if (OverrideScriptInsert(output)) return;

            string tableName = "dbo.Curves".Substring(4);
            // Passes the key, name and flag in column order. The Guid key is sent because it is
            // made in code, not by the database.
            output.AppendFormat("\r\n\tExec Upsert_{0} {1}, {2}, {3}", tableName, LandscapeDBDataContext.ToSql(this.cID), LandscapeDBDataContext.ToSql(this.cName), LandscapeDBDataContext.ToSql(this.cUserDefined));
        }

        public void ScriptUpdate(StringBuilder output)
        {
            if (OverrideScriptUpdate(output)) return;

            // cID appears only in the where clause, so the key is never rewritten.
            output.AppendFormat("\r\nUpdate\tdbo.Curves\r\n\tset\t\tcName = {0}, cUserDefined = {1}\r\n\twhere\tcID = {2}", LandscapeDBDataContext.ToSql(this.cName), LandscapeDBDataContext.ToSql(this.cUserDefined), LandscapeDBDataContext.ToSql(this.cID));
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
            var dataSource = (Curve)other;
            this.cName = dataSource.cName;
            // cID and Identity_ are not copied.
            this.cUserDefined = dataSource.cUserDefined;
        }



		private int _Identity_;
		
		private System.Guid _cID;
		
		private string _cName;
		
		private bool _cUserDefined;
		
		public Curve() : 
				this(true)
		{
		}

        public Curve(bool subscribeToChanges)
        {
            if (subscribeToChanges)
            {
                OnCreated();
            }
        }

        public override void Dispose()
        {
            base.Dispose();
        }
		
		/// <summary>
		/// This identity column is not the key. AutoSync.Always makes LINQ to SQL read it back
		/// after inserts and updates.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Identity_", AutoSync=AutoSync.Always, DbType="Int NOT NULL IDENTITY", IsDbGenerated=true, CanBeNull=false)]
        [PropID(341)]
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
					base.OnChange(341, value);
				}
			}
		}
		
		/// <summary>
		/// The primary key is a Guid set in code, as Create does; it is not generated by the
		/// database.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_cID", DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true, UpdateCheck=UpdateCheck.Never)]
        [PropID(342)]
        public System.Guid cID
        {
            get
            {
                return this._cID;
            }
            set
            {
                if ((this._cID.IsEquivalentTo(value) == false))
                {
                    this._cID = value;
                    base.OnChange(342, value);
                }
            }
        }
		
		/// <summary>
		/// The column holds at most 32 characters and must not be null.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_cName", DbType="NVarChar(32) NOT NULL", CanBeNull=false)]
        [PropID(343)]
        public string cName
		{
			get
			{
				return this._cName;
			}
			set
			{
				// The name counts as changed only when the invariant-culture comparison says so.
				if ((this._cName.IsEquivalentTo(value, StringComparison.InvariantCulture) == false))
				{
					this._cName = value;
					base.OnChange(343, value);
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_cUserDefined", DbType="Bit NOT NULL", CanBeNull=false)]
        [PropID(344)]
        public bool cUserDefined
        {
            get
            {
                return this._cUserDefined;
            }
            set
            {
                if ((this._cUserDefined.IsEquivalentTo(value) == false))
                {
                    this._cUserDefined = value;
                    base.OnChange(344, value);
                }
            }
        }
    }
}
