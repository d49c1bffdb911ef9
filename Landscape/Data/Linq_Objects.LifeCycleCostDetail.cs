/*
 * Maps one row of dbo.LifeCycleCostDetails through LINQ to SQL. Each row belongs to one
 * LifeCycleCost and may sit under a parent detail, so the rows form a tree per cost. Creating a
 * detail takes its sort order from its siblings and submits the context at once. Cloning, deleting
 * and serialising walk the tree depth first through the child query. The two association
 * properties keep their entity references and foreign-key columns in step, loading the referenced
 * row lazily from the shared default context.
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
using System.Xml;
using System.Xml.Serialization;
using System.Text;
using System.Windows;
using System.IO;
using System.Security.Principal;
using System.Security.Cryptography;
using System.Windows.Controls;

namespace Landscape.Data
{
	[Table(Name = "dbo.LifeCycleCostDetails")]
	public class LifeCycleCostDetail : LightBindingDataSource, IDeletable, IScriptUpdate
	{
		/// <summary>
		/// Creates a detail with no quantity, unit, rate, renewal data or explicit order, so the
		/// order is worked out from its siblings.
		/// </summary>
		public static LifeCycleCostDetail Create(LifeCycleCost lcc, string name, LifeCycleCostDetail parent, LandscapeDBDataContext context)
		{
			return Create(lcc, name, parent, null, null, null, null, null, null, context);
		}

		public static LifeCycleCostDetail Create(LifeCycleCost lcc, string name, LifeCycleCostDetail parent, double? qty, string unit, double? currentRate, byte? firstRenewal, byte? cycle, int? order, LandscapeDBDataContext context)
		{
			// With no order given, the new detail goes after its highest-ordered sibling. Without
			// a parent, the search covers every detail of the cost, children included; with a
			// parent, only that parent's children. If nothing is found, the order stays null.
			if (order == null)
			{
				LifeCycleCostDetail prevDetail = null;

				if (parent == null)
				{
					prevDetail = LandscapeHelper.Helper.GetFirst(context.LifeCycleCostDetails.Filter(d => d.lccdLifeCycleCostID == lcc.lccID).OrderByDescending(d => d.lccdOrder));
				}
				else
				{
					prevDetail = LandscapeHelper.Helper.GetFirst(context.LifeCycleCostDetails.Filter(d => d.lccdLifeCycleCostID == lcc.lccID && d.lccdParentID == parent.lccdID).OrderByDescending(d => d.lccdOrder));
				}

				if (prevDetail != null)
				{
					// Siblings ordered 0, 1 and 2 give 3, and a top sibling whose order is null
					// gives 0.
					order = (prevDetail.lccdOrder + 1) ?? 0;
				}
			}

			// Setting LifeCycleCost and LifeCycleCostDetail1 goes through their association
			// setters, which also fill lccdLifeCycleCostID and lccdParentID.
			LifeCycleCostDetail detail = new LifeCycleCostDetail() { lccdID = Guid.NewGuid(), LifeCycleCost = lcc, lccdName = name, LifeCycleCostDetail1 = parent, lccdQuantity = qty, lccdUnit = unit, lccdCurrentRate = currentRate, lccdFirstRenewal = firstRenewal, lccdCycle = cycle, lccdOrder = order };
			context.InsertOnSubmit(detail);
			// Submitting here writes the detail at once, together with anything else pending on
			// the context, such as a cost queued by LifeCycleCost.Create.
			context.SubmitChanges();

			return detail;
		}

		public IEnumerable<LifeCycleCostDetail> LifeCycleCostDetails
		{
			get
			{
				// Covers direct children only, read through Connection.Context. The filter is
				// built again on every read and nothing is cached; grandchildren are reached
				// through each child's own property.
				return Connection.Context.LifeCycleCostDetails.Filter(lccd => lccd.lccdParentID == lccdID);
			}
		}

		#region Serialization
		public string Serialize()
		{
			var detail = this;

			StringBuilder sb = new StringBuilder();

			sb.Append($@"
            <LifeCycleCostDetail lccdName=""{DRABETRO.BL.Core.HelperFuncs.Sanitise(detail.lccdName, true)}"" lccdQuantity=""{detail.lccdQuantity}"" lccdUnit=""{detail.lccdUnit}"" lccdCurrentRate=""{detail.lccdCurrentRate}"" lccdFirstRenewal=""{detail.lccdFirstRenewal}"" lccdCycle=""{detail.lccdCycle}"" lccdOrder=""{detail.lccdOrder}"">");

			// Each child serialises its own children in turn, giving nested elements. Only the
			// name is sanitised; the other attributes are written as formatted.
			if (detail.LifeCycleCostDetails.Count() > 0)
			{
				foreach (LifeCycleCostDetail child in detail.LifeCycleCostDetails)
				{
					sb.Append($@"
                {child.Serialize()}");
				}
			}

			sb.Append(@"
            </LifeCycleCostDetail>");

			return sb.ToString();
		}
		#endregion

		public LifeCycleCostDetail Clone(LifeCycleCost newCost, LifeCycleCostDetail newParent, LandscapeDBDataContext context)
		{
			// Carries over every data field, including the original order, so Create recomputes
			// the order only when it was null. Each call submits the context.
			LifeCycleCostDetail detail = LifeCycleCostDetail.Create(newCost, this.lccdName, newParent, this.lccdQuantity, this.lccdUnit, this.lccdCurrentRate, this.lccdFirstRenewal, this.lccdCycle, this.lccdOrder, context);

			// The children are listed before the loop, so the query is not still open while each
			// clone inserts and submits.
			foreach (var child in this.LifeCycleCostDetails.ToList())
			{
				child.Clone(newCost, detail, context);
			}

			return detail;
		}

		public void Delete(LandscapeDBDataContext context)
		{
			// Deletes the children depth first, and only then queues this row along with its
			// security-log rows.
			foreach (var child in this.LifeCycleCostDetails)
			{
				child.Delete(context);
			}

			this.DeleteOnSubmit(context);
		}

        [PropID(987348534)]
        public double Total
        {
            // Line total is quantity times rate, with a missing value counted as 0, so 3 units at
            // 12.5 give 37.5.
            get { return this.lccdQuantity.GetValueOrDefault() * this.lccdCurrentRate.GetValueOrDefault(); }
        }

		public override void DeleteReferences(LandscapeDBDataContext db)
		{
			// Only security-log rows are removed here; child details are removed by Delete.
			foreach (var log in db.SecurityLogs.Filter(s => s.DataID == this.lccdID))
			{
				log.DeleteOnSubmit(db);
			}
		}

		public override string ToString()
		{
			return this.lccdName;
		}
		#region IScriptUpdate Members

		public void ScriptDelete(StringBuilder output)
		{
			output.AppendFormat(@"
Delete	dbo.LifeCycleCostDetails 
where	lccdID = {0}", LandscapeDBDataContext.ToSql(this.lccdID));
		}

		public void ScriptInsert(StringBuilder output)
		{
			// A true result from the override hook means the script is already written, and this
			// default is skipped.
			if (OverrideScriptInsert(output)) return;
			// Dropping "dbo." makes the call Upsert_LifeCycleCostDetails with ten arguments: the
			// cost key first, then the detail key.
			string name = "dbo.LifeCycleCostDetails".Substring(4);

			output.AppendFormat(@"
	Exec Upsert_{0} {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9}, {10}", name
, LandscapeDBDataContext.ToSql(this.lccdLifeCycleCostID)
, LandscapeDBDataContext.ToSql(this.lccdID)
, LandscapeDBDataContext.ToSql(this.lccdName)
, LandscapeDBDataContext.ToSql(this.lccdParentID)
, LandscapeDBDataContext.ToSql(this.lccdQuantity)
, LandscapeDBDataContext.ToSql(this.lccdUnit)
, LandscapeDBDataContext.ToSql(this.lccdCurrentRate)
, LandscapeDBDataContext.ToSql(this.lccdFirstRenewal)
, LandscapeDBDataContext.ToSql(this.lccdCycle)
, LandscapeDBDataContext.ToSql(this.lccdOrder)
);
		}

		public void ScriptUpdate(StringBuilder output)
		{
			if (OverrideScriptUpdate(output)) return;
			// Rewrites every data column, owning cost and parent included, keyed on lccdID, with
			// each value formatted by ToSql.
			output.AppendFormat(@"
Update	dbo.LifeCycleCostDetails
	set		lccdLifeCycleCostID = {0}, lccdName = {1}, lccdParentID = {2}, lccdQuantity = {3}, lccdUnit = {4}, lccdCurrentRate = {5}, lccdFirstRenewal = {6}, lccdCycle = {7}, lccdOrder = {8}
	where	lccdID = {9}"
, LandscapeDBDataContext.ToSql(this.lccdLifeCycleCostID)
, LandscapeDBDataContext.ToSql(this.lccdName)
, LandscapeDBDataContext.ToSql(this.lccdParentID)
, LandscapeDBDataContext.ToSql(this.lccdQuantity)
, LandscapeDBDataContext.ToSql(this.lccdUnit)
, LandscapeDBDataContext.ToSql(this.lccdCurrentRate)
, LandscapeDBDataContext.ToSql(this.lccdFirstRenewal)
, LandscapeDBDataContext.ToSql(this.lccdCycle)
, LandscapeDBDataContext.ToSql(this.lccdOrder)
, LandscapeDBDataContext.ToSql(this.lccdID));
		}
		#endregion

		private void OnCreated()
		{
			Landscape.Data.LandscapeDBDataContext.Default.Subscribe(this);
		}

		public void DeleteOnSubmit(LandscapeDBDataContext context)
		{
			this.DeleteReferences(context);

			context.DeleteOnSubmit(this);
		}



		public override void Update(LightBindingDataSource other)
		{
			// Copies all nine data columns, including owning cost and parent, but not the key or
			// identity. The cost and parent key setters throw if their association has already
			// been loaded or assigned on this instance.
			var item = (LifeCycleCostDetail)other;
			this.lccdLifeCycleCostID = item.lccdLifeCycleCostID;
			this.lccdName = item.lccdName;
			this.lccdParentID = item.lccdParentID;
			this.lccdQuantity = item.lccdQuantity;
			this.lccdUnit = item.lccdUnit;
			this.lccdCurrentRate = item.lccdCurrentRate;
			this.lccdFirstRenewal = item.lccdFirstRenewal;
			this.lccdCycle = item.lccdCycle;
			this.lccdOrder = item.lccdOrder;
		}

		public LifeCycleCostDetail() : this(true) { }
		public LifeCycleCostDetail(bool subscribeToChanges) {
			// Both references start unloaded, so the first read of LifeCycleCost or
			// LifeCycleCostDetail1 loads them by key.
			this._LifeCycleCostDetail1 = default(EntityRef<LifeCycleCostDetail>);
			this._LifeCycleCost = default(EntityRef<LifeCycleCost>);
			if (subscribeToChanges)
			{
				OnCreated();
			}
		}

		public override void Dispose() {
			this._LifeCycleCostDetail1 = default(EntityRef<LifeCycleCostDetail>);
			this._LifeCycleCost = default(EntityRef<LifeCycleCost>);
			base.Dispose();
		}
		private int _Identity_;

		private System.Guid _lccdLifeCycleCostID;

		private System.Guid _lccdID;

		private string _lccdName;

		private System.Nullable<System.Guid> _lccdParentID;

		private System.Nullable<double> _lccdQuantity;

		private string _lccdUnit;

		private System.Nullable<double> _lccdCurrentRate;

		private System.Nullable<byte> _lccdFirstRenewal;

		private System.Nullable<byte> _lccdCycle;

		private System.Nullable<int> _lccdOrder;

		private EntityRef<LifeCycleCostDetail> _LifeCycleCostDetail1;

		private EntityRef<LifeCycleCost> _LifeCycleCost;

		public static bool Cacheable = true;
		public static bool KeepInSync = false;

		#region Change Handling Code

		[global::Landscape.Helper.ThreadedCollections.old.PropID(56)]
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
					OnChange(56, value);
				}
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(57)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_lccdLifeCycleCostID", DbType="UniqueIdentifier NOT NULL", CanBeNull=false)]
		public System.Guid lccdLifeCycleCostID
		{
			get
			{
				return this._lccdLifeCycleCostID;
			}
			set
			{
				if ((this._lccdLifeCycleCostID != value))
				{
					// Once the LifeCycleCost reference is loaded or assigned, setting the key
					// directly throws. Change the owner through the LifeCycleCost property
					// instead, which resets the reference before it writes the key.
					if (this._LifeCycleCost.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this._lccdLifeCycleCostID = value;
					OnChange(57, value);
				}
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(58)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_lccdID", UpdateCheck=UpdateCheck.Never, DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true)]
		public System.Guid lccdID
		{
			get
			{
				return this._lccdID;
			}
			set
			{
				if ((this._lccdID != value))
				{
					this._lccdID = value;
					OnChange(58, value);
				}
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(59)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_lccdName", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string lccdName
		{
			get
			{
				return this._lccdName;
			}
			set
			{
				// InvariantCulture comparison is case-sensitive, so a change of case alone still
				// raises the notification.
				if ((string.Equals(this._lccdName, value, global::System.StringComparison.InvariantCulture) == false))
				{
					this._lccdName = value;
					OnChange(59, value);
				}
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(60)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_lccdParentID", DbType="UniqueIdentifier")]
		public System.Nullable<System.Guid> lccdParentID
		{
			get
			{
				return this._lccdParentID;
			}
			set
			{
				if ((this._lccdParentID != value))
				{
					// Follows the same rule as the cost key: once the parent reference is loaded
					// or assigned, change the parent through LifeCycleCostDetail1.
					if (this._LifeCycleCostDetail1.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this._lccdParentID = value;
					OnChange(60, value);
				}
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(61)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_lccdQuantity", DbType="Float")]
		public System.Nullable<double> lccdQuantity
		{
			get
			{
				return this._lccdQuantity;
			}
			set
			{
				if ((this._lccdQuantity != value))
				{
					this._lccdQuantity = value;
					OnChange(61, value);
				}
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(62)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_lccdUnit", DbType="NVarChar(50)")]
		public string lccdUnit
		{
			get
			{
				return this._lccdUnit;
			}
			set
			{
				if ((string.Equals(this._lccdUnit, value, global::System.StringComparison.InvariantCulture) == false))
				{
					this._lccdUnit = value;
					OnChange(62, value);
				}
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(63)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_lccdCurrentRate", DbType="Float")]
		public System.Nullable<double> lccdCurrentRate
		{
			get
			{
				return this._lccdCurrentRate;
			}
			set
			{
				if ((this._lccdCurrentRate != value))
				{
					this._lccdCurrentRate = value;
					OnChange(63, value);
				}
			}
		}

		/// <summary>
		/// The first year the cost falls due, from 0 to 255. A detail without it adds nothing to
		/// LifeCycleCost's yearly sums.
		/// </summary>
		[global::Landscape.Helper.ThreadedCollections.old.PropID(64)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_lccdFirstRenewal", DbType="TinyInt")]
		public System.Nullable<byte> lccdFirstRenewal
		{
			get
			{
				return this._lccdFirstRenewal;
			}
			set
			{
				if ((this._lccdFirstRenewal != value))
				{
					this._lccdFirstRenewal = value;
					OnChange(64, value);
				}
			}
		}

		/// <summary>
		/// The years between renewals in LifeCycleCost's yearly sums. Null is taken there as 100,
		/// and 0 makes that sum throw.
		/// </summary>
		[global::Landscape.Helper.ThreadedCollections.old.PropID(65)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_lccdCycle", DbType="TinyInt")]
		public System.Nullable<byte> lccdCycle
		{
			get
			{
				return this._lccdCycle;
			}
			set
			{
				if ((this._lccdCycle != value))
				{
					this._lccdCycle = value;
					OnChange(65, value);
				}
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(66)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_lccdOrder", DbType="Int")]
		public System.Nullable<int> lccdOrder
		{
			get
			{
				return this._lccdOrder;
			}
			set
			{
				if ((this._lccdOrder != value))
				{
					this._lccdOrder = value;
					OnChange(66, value);
				}
			}
		}

		/// <summary>
		/// The parent detail is joined through lccdParentID and is null for a top-level detail.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="LifeCycleCostDetail_LifeCycleCostDetail", Storage="_LifeCycleCostDetail1", ThisKey="lccdParentID", OtherKey="lccdID", IsForeignKey=true)]
		[global::System.Xml.Serialization.XmlIgnoreAttribute]
		public LifeCycleCostDetail LifeCycleCostDetail1
		{
			get
			{
				try
				{
					// On the first read, loads the parent by lccdParentID from the default context
					// and keeps it.
					if (!this._LifeCycleCostDetail1.HasLoadedOrAssignedValue && !this._LifeCycleCostDetail1.HasLoadedOrAssignedValue)
					{
						this._LifeCycleCostDetail1.Entity = Landscape.Data.LandscapeDBDataContext.Default.LifeCycleCostDetails[lccdParentID].First();
					}
					return this._LifeCycleCostDetail1.Entity;
				}
				catch (System.Data.SqlClient.SqlException sqlEx)
				{
					// SQL error number 4060 marks the connection as down. Any SqlException is
					// logged and turned into a null result, while other exceptions pass through.
					if (sqlEx.Number == 4060)
					{
						Connection.ConnectionIsDown = true;
					}
					LandscapeHelper.Helper.WriteToLog(sqlEx);
					return null;
				}
			}
			set
			{
				LifeCycleCostDetail previousValue = this._LifeCycleCostDetail1.Entity;
				if (((previousValue != value) 
							|| (this._LifeCycleCostDetail1.HasLoadedOrAssignedValue == false)))
				{
					if ((previousValue != null))
					{
						this._LifeCycleCostDetail1.Entity = null;
					}
					// Resetting the reference to unloaded first is what lets the lccdParentID
					// setter below run without throwing.
					this._LifeCycleCostDetail1 = default(EntityRef<LifeCycleCostDetail>);
					if ((value != null))
					{
						this.lccdParentID = value.lccdID;
					}
					else
					{
						// A null parent clears the key, which makes the detail top-level.
						this.lccdParentID = default(Nullable<System.Guid>);
					}
					// The entity is stored only after the key is set, leaving key and reference in
					// step.
					this._LifeCycleCostDetail1.Entity = value;
				}
			}
		}

		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="LifeCycleCost_LifeCycleCostDetail", Storage="_LifeCycleCost", ThisKey="lccdLifeCycleCostID", OtherKey="lccID", IsForeignKey=true)]
		[global::System.Xml.Serialization.XmlIgnoreAttribute]
		public LifeCycleCost LifeCycleCost
		{
			get
			{
				try
				{
					if (!this._LifeCycleCost.HasLoadedOrAssignedValue && !this._LifeCycleCost.HasLoadedOrAssignedValue)
					{
						// On the first read, loads the owning cost by key from the default
						// context.
						this._LifeCycleCost.Entity = LandscapeDBDataContext.Default.LifeCycleCosts[lccdLifeCycleCostID].First();
					}
					return this._LifeCycleCost.Entity;
				}
				catch (System.Data.SqlClient.SqlException sqlEx)
				{
					// Handled as for the parent: 4060 marks the connection down, the error is
					// logged and null is returned.
					if (sqlEx.Number == 4060)
					{
						Connection.ConnectionIsDown = true;
					}
					LandscapeHelper.Helper.WriteToLog(sqlEx);
					return null;
				}
			}
			set
			{
				LifeCycleCost previousValue = this._LifeCycleCost.Entity;
				if (((previousValue != value) 
							|| (this._LifeCycleCost.HasLoadedOrAssignedValue == false)))
				{
					if ((previousValue != null))
					{
						this._LifeCycleCost.Entity = null;
					}
					// Reset before the key is written, so the lccdLifeCycleCostID setter does not
					// throw; a null cost sets the key to Guid.Empty.
					this._LifeCycleCost = default(EntityRef<LifeCycleCost>);
					if ((value != null))
					{
						this.lccdLifeCycleCostID = value.lccID;
					}
					else
					{
						this.lccdLifeCycleCostID = default(System.Guid);
					}
					this._LifeCycleCost.Entity = value;
				}
			}
		}
		#endregion
	}
}
