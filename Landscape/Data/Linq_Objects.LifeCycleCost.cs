/*
 * Maps one row of dbo.LifeCycleCosts through LINQ to SQL and owns a tree of LifeCycleCostDetail
 * rows, which it can create, clone, delete, serialise into an XML-style fragment and script as SQL
 * text. Yearly costs come from a per-year table built on the first request: each detail with a
 * first-renewal year adds quantity times rate in every year that falls on its renewal cycle.
 * Property setters raise OnChange with their PropID number only on a real change. The default
 * constructor subscribes the instance to the shared default context.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Data;
using System.Collections.Generic;
using Landscape.Helper.ThreadedCollections.old;
using Landscape;
using System.Xml.Serialization;
using System.Text;
using System.Windows;
using System.IO;
using System.Security.Principal;
using DRABETRO.BL.Core;
using System.Security.Cryptography;
using System.Windows.Controls;

namespace Landscape.Data
{
	[Table(Name = "dbo.LifeCycleCosts")]
	public class LifeCycleCost : LightBindingDataSource, Interfaces.ILifeCycleCost, IDeletable, IScriptUpdate
	{
		/// <summary>
		/// Gives the row a fresh Guid key and only queues the insert; it is written when the
		/// context is next submitted, which LifeCycleCostDetail.Create does.
		/// </summary>
		public static LifeCycleCost Create(string name, double? floorArea, LandscapeDBDataContext context)
		{
			LifeCycleCost lcc = new LifeCycleCost() { lccID = Guid.NewGuid(), lccName = name, lccFloorArea = floorArea };
			context.InsertOnSubmit(lcc);

			return lcc;
		}

		/// <summary>
		/// Removes each linked detail through its own recursive Delete first, then queues this row
		/// together with the security-log rows that carry its key.
		/// </summary>
		public void Delete(LandscapeDBDataContext context)
		{
			foreach (var detail in context.LifeCycleCostDetails.Filter(d => d.LifeCycleCost == this))
			{
				detail.Delete(context);
			}

			this.DeleteOnSubmit(context);
		}

		public LifeCycleCost Clone(LandscapeDBDataContext context)
		{
			LifeCycleCost c = LifeCycleCost.Create(String.Format("Copy of {0}", this.lccName), this.lccFloorArea, context);

			// Only top-level details are cloned here, because each detail clone copies its own
			// children. The list is taken before cloning starts, because each detail clone submits
			// the context.
			foreach (var detail in context.LifeCycleCostDetails.Filter(d => d.LifeCycleCost == this && d.lccdParentID == null).ToList())
			{
				detail.Clone(c, null, context);
			}

			return c;
		}

		/// <summary>
		/// Queues deletes for every detail keyed to this cost and every security-log row whose
		/// DataID is this key. DeleteOnSubmit runs this before it queues the row itself.
		/// </summary>
		public override void DeleteReferences(LandscapeDBDataContext db)
		{
			foreach (var log in db.LifeCycleCostDetails.Filter(l => l.lccdLifeCycleCostID == this.lccID))
			{
				log.DeleteOnSubmit(db);
			}

			foreach (var log in db.SecurityLogs.Filter(s => s.DataID == this.lccID))
			{
				log.DeleteOnSubmit(db);
			}
		}

		Dictionary<byte, decimal> CostsByYear { get; set; }

		public IEnumerable<LifeCycleCostDetail> LifeCycleCostDetails
		{
			get
			{
				// Caches every detail of this cost, children included, read through
				// Connection.Context. An empty result is not kept, so a cost with no details
				// queries again on each read.
				if (this._LifeCycleCostDetails == null || this._LifeCycleCostDetails.Count() < 1)
				{
					this._LifeCycleCostDetails = Connection.Context.LifeCycleCostDetails.Filter(lccd => lccd.lccdLifeCycleCostID == lccID).ToList();
				}

				return this._LifeCycleCostDetails;
			}
		}

		private void CalculateCostsByYear()
		{
			// The table is built in a local dictionary and assigned only when complete, so a
			// reader sees either no table or a full one.
			lock (this)
			{
				var costs = new Dictionary<byte, decimal>();

				// A byte can never exceed 255, so the bound is i < 255, which gives 255 entries
				// for years 0 to 254.
				for (byte i = 0; i < 255; i++)
				{
					costs.Add(i, CalculateCostByYear(i, LifeCycleCostDetails.ToList()));
				}

				CostsByYear = costs;
			}
		}

		private decimal CalculateCostByYear(byte year, List<LifeCycleCostDetail> details)
		{
			decimal cost = 0;

			foreach (LifeCycleCostDetail child in details)
			{
				if (child.lccdFirstRenewal.HasValue)
				{
					// Years since the first renewal, divided by the cycle, or by 100 when no cycle
					// is set. With first renewal 5 and cycle 10, year 25 gives 2 and counts, while
					// year 30 gives 2.5 and year 0 gives -0.5, so neither counts. A cycle of 0
					// makes this decimal division throw.
					decimal interval = (year - child.lccdFirstRenewal.Value) / (child.lccdCycle == null ? 100 : (decimal)child.lccdCycle);
					// A year counts only when it is a whole number of cycles on or after the first
					// renewal, the first-renewal year itself included. Missing quantity or rate
					// counts as 0.
					if ((Math.Abs(interval - Math.Truncate(interval)) == 0) && interval >= 0)
					{
						cost += (decimal)(child.lccdQuantity.GetValueOrDefault() * child.lccdCurrentRate.GetValueOrDefault());
					}
				}
			}

			return cost;
		}

		public decimal GetCostByYear(byte year)
		{
			if (CostsByYear == null)
			{
				CalculateCostsByYear();
			}
			// Year 255 lies outside the 255-entry table and yields 0.
			if (CostsByYear != null && CostsByYear.Count > year)
			{
				return CostsByYear[year];
			}
			return 0;
		}

		#region Serialization
		public string Serialize()
		{
			var costItem = this;

			StringBuilder sb = new StringBuilder();

			sb.Append($@"
        <LifeCycleCost lccName=""{HelperFuncs.Sanitise(costItem.lccName, true)}"" lccFloorArea=""{costItem.lccFloorArea}"" >");

			// Writes only top-level details, and each one nests its own children. The name is
			// sanitised; the floor area is written as formatted.
			foreach (LifeCycleCostDetail detail in costItem.LifeCycleCostDetails.Where(lccd => !lccd.lccdParentID.HasValue))
			{
				sb.Append($@"
            {detail.Serialize()}");
			}

			sb.Append(@"
        </LifeCycleCost>");

			return sb.ToString();
		}
		#endregion

		public override string ToString()
		{
			return Key;
		}

		public string Key
		{
			get
			{
				return $"{lccName}, ({lccFloorArea}m²)";
			}
		}
		#region IScriptUpdate Members

		public void ScriptDelete(StringBuilder output)
		{
			output.AppendFormat(@"
Delete	dbo.LifeCycleCosts 
where	lccID = {0}", LandscapeDBDataContext.ToSql(this.lccID));
		}

		public void ScriptInsert(StringBuilder output)
		{
			if (OverrideScriptInsert(output)) return;
			// Dropping the "dbo." prefix makes the call Exec Upsert_LifeCycleCosts.
			string name = "dbo.LifeCycleCosts".Substring(4);

			output.AppendFormat(@"
	Exec Upsert_{0} {1}, {2}, {3}, {4}", name
, LandscapeDBDataContext.ToSql(this.lccID)
, LandscapeDBDataContext.ToSql(this.lccName)
, LandscapeDBDataContext.ToSql(this.lccFloorArea)
, LandscapeDBDataContext.ToSql(this.lccAppraisalTenureID));
		}

		public void ScriptUpdate(StringBuilder output)
		{
			if (OverrideScriptUpdate(output)) return;
			output.AppendFormat(@"
Update	dbo.LifeCycleCosts
	set		lccName = {0}, lccFloorArea = {1}, lccAppraisalTenureID = {2}
	where	lccID = {3}"
, LandscapeDBDataContext.ToSql(this.lccName)
, LandscapeDBDataContext.ToSql(this.lccFloorArea)
, LandscapeDBDataContext.ToSql(this.lccAppraisalTenureID)
, LandscapeDBDataContext.ToSql(this.lccID));
		}
		#endregion

		private void OnCreated()
		{
			// Registers the instance with the shared default context; the constructor given false
			// skips this.
			Landscape.Data.LandscapeDBDataContext.Default.Subscribe(this);
		}

		public void DeleteOnSubmit(LandscapeDBDataContext context)
		{
			this.DeleteReferences(context);

			context.DeleteOnSubmit(this);
		}



		/// <summary>
		/// Copies the three data columns from another LifeCycleCost, leaving key and identity
		/// alone. Passing any other type throws at the cast.
		/// </summary>
		public override void Update(LightBindingDataSource other)
		{
			var item = (LifeCycleCost)other;
			this.lccName = item.lccName;
			this.lccFloorArea = item.lccFloorArea;
			this.lccAppraisalTenureID = item.lccAppraisalTenureID;
		}

		public LifeCycleCost() : this(true) { }
		public LifeCycleCost(bool subscribeToChanges) {
			if (subscribeToChanges)
			{
				OnCreated();
			}
		}

		public override void Dispose() {
			base.Dispose();
		}
		private int _Identity_;

		private System.Guid _lccID;

		private string _lccName;

		private System.Nullable<double> _lccFloorArea;

		private System.Nullable<System.Guid> _lccAppraisalTenureID;

		public static bool Cacheable = true;
		public static bool KeepInSync = false;

		private IEnumerable<LifeCycleCostDetail> _LifeCycleCostDetails;

		#region Change Handling Code

		/// <summary>
		/// The identity is generated by the database and refreshed after every insert or update
		/// because of AutoSync.Always.
		/// </summary>
		[global::Landscape.Helper.ThreadedCollections.old.PropID(67)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Identity_", AutoSync=AutoSync.Always, DbType="Int NOT NULL IDENTITY", IsDbGenerated=true, CanBeNull=false)]
		public int Identity_
		{
			get
			{
				return this._Identity_;
			}
			set
			{
				if ((object.Equals(this._Identity_, value) == false))
				{
					this._Identity_ = value;
					OnChange(67, value);
				}
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(68)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_lccID", UpdateCheck=UpdateCheck.Never, DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true)]
		public System.Guid lccID
		{
			get
			{
				return this._lccID;
			}
			set
			{
				if ((this._lccID != value))
				{
					this._lccID = value;
					OnChange(68, value);
				}
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(69)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_lccName", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string lccName
		{
			get
			{
				return this._lccName;
			}
			set
			{
				if ((string.Equals(this._lccName, value, global::System.StringComparison.InvariantCulture) == false))
				{
					this._lccName = value;
					OnChange(69, value);
				}
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(70)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_lccFloorArea", DbType="Float")]
		public System.Nullable<double> lccFloorArea
		{
			get
			{
				return this._lccFloorArea;
			}
			set
			{
				if ((this._lccFloorArea != value))
				{
					this._lccFloorArea = value;
					OnChange(70, value);
				}
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(71)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_lccAppraisalTenureID", DbType="UniqueIdentifier")]
		public System.Nullable<System.Guid> lccAppraisalTenureID
		{
			get
			{
				return this._lccAppraisalTenureID;
			}
			set
			{
				if ((this._lccAppraisalTenureID != value))
				{
					this._lccAppraisalTenureID = value;
					OnChange(71, value);
				}
			}
		}
		#endregion
	}
}
