/*
 * Maps the SQL Server tables dbo.Localisation, dbo.VatCategories and dbo.RegionalVatRates to LINQ
 * to SQL entity classes. Each class derives from LightBindingDataSource, and its property setters
 * report real changes through OnChange, using the same number as the property's PropID attribute.
 * Each class can write delete, upsert and update SQL text into a StringBuilder, and queues its own
 * deletion only after DeleteReferences has handled dependent rows. VatCategory.GetVatRate walks a
 * Region's parent chain over the category's RegionalVatRate rows, and RegionalVatRate loads its
 * Region and VatCategory lazily from LandscapeDBDataContext.Default.
 */
#pragma warning disable 1591

namespace Landscape.Data
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Collections.Generic;
	using System.Linq;
	using System.Linq.Expressions;
	using System;

	/// <summary>
	/// A localised text row: lLocalised holds the text for the language in lLanguage, tied to the
	/// row lRowID and the column name lColumnName.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.Localisation")]
	public class Localisation : LightBindingDataSource, IDeletable, IScriptUpdate
	{
		
		private int _lPrimaryKey_;
		
		private string _lLanguage;
		
		private System.Guid _lRowID;
		
		private string _lColumnName;
		
		private string _lLocalised;

		/// <summary>
		/// Appends a single-row delete keyed on the identity column, with the value formatted by
		/// LandscapeDBDataContext.ToSql.
		/// </summary>
		public void ScriptDelete(System.Text.StringBuilder output)
		{
			output.AppendFormat("\r\nDelete\tdbo.Localisation \r\nwhere\tlPrimaryKey_ = {0}", LandscapeDBDataContext.ToSql(this.lPrimaryKey_));
		}

		/// <summary>
		/// When OverrideScriptInsert returns true, it has already written the output, so nothing
		/// more is appended.
		/// </summary>
		public void ScriptInsert(System.Text.StringBuilder output)
		{
			if (this.OverrideScriptInsert(output))
				return;
			// Strips the four-character "dbo." schema prefix, so "dbo.Localisation" becomes
			// "Localisation" and the call reads "Exec Upsert_Localisation ...".
			string procName = "dbo.Localisation".Substring(4);
			// lPrimaryKey_ is left out because the database generates it. The four arguments
			// follow column order, so the Upsert procedure's parameter order must match.
			output.AppendFormat("\r\n\tExec Upsert_{0} {1}, {2}, {3}, {4}", procName, LandscapeDBDataContext.ToSql(this.lLanguage), LandscapeDBDataContext.ToSql(this.lRowID), LandscapeDBDataContext.ToSql(this.lColumnName), LandscapeDBDataContext.ToSql(this.lLocalised));
		}

		public void ScriptUpdate(System.Text.StringBuilder output)
		{
			if (this.OverrideScriptUpdate(output))
				return;
			// Sets every mapped column except the key, which appears only in the where clause.
			output.AppendFormat("\r\nUpdate\tdbo.Localisation\r\n\tset\t\tlLanguage = {0}, lRowID = {1}, lColumnName = {2}, lLocalised = {3}\r\n\twhere\tlPrimaryKey_ = {4}", LandscapeDBDataContext.ToSql(this.lLanguage), LandscapeDBDataContext.ToSql(this.lRowID), LandscapeDBDataContext.ToSql(this.lColumnName), LandscapeDBDataContext.ToSql(this.lLocalised), LandscapeDBDataContext.ToSql(this.lPrimaryKey_));
		}

		/// <summary>
		/// Registers the new instance with the shared default context. The constructor calls this
		/// only when asked to subscribe.
		/// </summary>
		private void OnCreated()
		{
			LandscapeDBDataContext.Default.Subscribe(this);
		}

		/// <summary>
		/// References are handled first so that dependent rows are queued before this row itself is
		/// queued for deletion on the given context.
		/// </summary>
		public void DeleteOnSubmit(LandscapeDBDataContext context)
		{
			this.DeleteReferences(context);
			context.DeleteOnSubmit(this);
		}

		/// <summary>
		/// Copies every column except lPrimaryKey_ from another Localisation through the setters,
		/// so each value that differs raises OnChange. Passing any other type throws
		/// InvalidCastException at the cast.
		/// </summary>
		public override void Update(LightBindingDataSource other)
		{
			Localisation loads = (Localisation)other;
			this.lLanguage = loads.lLanguage;
			this.lRowID = loads.lRowID;
			this.lColumnName = loads.lColumnName;
			this.lLocalised = loads.lLocalised;
		}

		/// <summary>
		/// Public, mutable, per-type flags shared by all instances. This class does not read them.
		/// </summary>
		public static bool Cacheable = true;
		public static bool KeepInSync = false;

		public Localisation() : 
				this(true)
		{
		}

		/// <summary>
		/// Passing false creates an instance that is not subscribed to
		/// LandscapeDBDataContext.Default, for example a temporary copy.
		/// </summary>
		public Localisation(bool subscribeToChanges)
		{
			if (subscribeToChanges)
				this.OnCreated();
		}

		public override void Dispose()
		{
			base.Dispose();
		}

		/// <summary>
		/// Identity key: IsDbGenerated with AutoSync.OnInsert means LINQ to SQL reads the value
		/// back after an insert, so it is only meaningful once the row has been inserted.
		/// </summary>
		[global::Landscape.Helper.ThreadedCollections.old.PropID(72)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_lPrimaryKey_", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true, UpdateCheck=UpdateCheck.Never)]
		public int lPrimaryKey_
		{
			get
			{
				return _lPrimaryKey_;
			}
			set
			{
			    // The field is stored and OnChange is raised only when Converter.IsEquivalentTo
			    // reports a difference, so assigning the same value again produces no
			    // notification.
			    if (!Converter.IsEquivalentTo(this._lPrimaryKey_, value))
                {
                    this._lPrimaryKey_ = value;
					this.OnChange(72,value);
                }
			}
		}

		/// <summary>
		/// Char(10) is fixed-length, so values read back from the database may carry trailing
		/// padding up to ten characters.
		/// </summary>
		[global::Landscape.Helper.ThreadedCollections.old.PropID(73)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_lLanguage", DbType="Char(10) NOT NULL", CanBeNull=false)]
		public string lLanguage
		{
			get
			{
				return this._lLanguage;
			}
			set
			{
			    // Strings are compared with InvariantCulture, so the check is case-sensitive and a
			    // change in case counts as a change.
			    if (!Converter.IsEquivalentTo(this._lLanguage, value, StringComparison.InvariantCulture))
                {
                    this._lLanguage = value;
					this.OnChange(73,value);
                }
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(74)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_lRowID", DbType="UniqueIdentifier NOT NULL", CanBeNull=false)]
		public System.Guid lRowID
		{
			get
			{
				return this._lRowID;
			}
			set
			{
			    // Guid and other value-type columns are boxed to object before the equivalence
			    // test.
			    if (!Converter.IsEquivalentTo((object)this._lRowID, (object)value))
                {
                    this._lRowID = value;
					this.OnChange(74,value);
                }
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(75)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_lColumnName", DbType="VarChar(20) NOT NULL", CanBeNull=false)]
		public string lColumnName
		{
			get
			{
				return this._lColumnName;
			}
			set
			{
			    if (!Converter.IsEquivalentTo(this._lColumnName, value, StringComparison.InvariantCulture))
                {
                    this._lColumnName = value;
					this.OnChange(75,value);
                }
			}
		}

		/// <summary>
		/// NText cannot take part in LINQ to SQL's optimistic concurrency comparison, so this
		/// column is marked UpdateCheck.Never.
		/// </summary>
		[global::Landscape.Helper.ThreadedCollections.old.PropID(76)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_lLocalised", DbType="NText NOT NULL", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public string lLocalised
		{
			get
			{
				return this._lLocalised;
			}
			set
			{
			    if (!Converter.IsEquivalentTo(this._lLocalised, value, StringComparison.InvariantCulture))
                {
                    this._lLocalised = value;
					this.OnChange(76,value);
                }
			}
		}
	}

	/// <summary>
	/// A named VAT category. It owns the RegionalVatRate rows that hold its rates per region and
	/// date, and AccountCodes may point to it.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.VatCategories")]
	public class VatCategory : LightBindingDataSource, IDeletable, IScriptUpdate
	{
		
		private int _Identity_;
		
		private System.Guid _vcID;
		
		private string _vcName;
		
		private string _vcComments;


		/// <summary>
		/// Looks up the category by exact vcName through Connection.Context, using the same query
		/// as FromName.
		/// </summary>
		public static VatCategory FindCategory(string name)
        {
            return Connection.Context.VatCategories.SingleEntity(vc => vc.vcName == name);
        }

		/// <summary>
		/// Prepares this category for deletion in three steps. It detaches account codes, deletes
		/// its regional rates along with their own references, and deletes the security logs whose
		/// DataID is this vcID. All changes are made on db and nothing is submitted here.
		/// </summary>
		public override void DeleteReferences(LandscapeDBDataContext db)
		{
			// Account codes are kept, and only their acVatCategoryID is cleared to null.
			var linkedAccounts	= db.AccountCodes.Filter(acc => acc.acVatCategoryID == this.vcID);
			
			foreach (var accountCode in linkedAccounts)
				accountCode.acVatCategoryID	= null;

			// Each rate goes through its own DeleteOnSubmit, so the security logs tied to that
			// rate are queued as well.
			var linkedRegionalRates = db.RegionalVatRates.Filter(rv => rv.rvrVatCategoryID == this.vcID);
			foreach (var regionRate in linkedRegionalRates)
				regionRate.DeleteOnSubmit(db);
            var linkedSecurityLogs = db.SecurityLogs.Filter(s => s.DataID == this.vcID);
            foreach (var securityLog in linkedSecurityLogs)
                securityLog.DeleteOnSubmit(db);
		}

		/// <summary>
		/// Runs a fresh filter against Connection.Context on every read rather than using the
		/// context passed to DeleteReferences. The result is not cached.
		/// </summary>
		public IEnumerable<RegionalVatRate> RegionalVatRates
		{
			get
			{
				return Connection.Context.RegionalVatRates.Filter(rvr => rvr.rvrVatCategoryID == this.vcID);
			}
		}

		/// <summary>
		/// Return the VAT rate, given the date and region.
		/// </summary>
		public decimal GetVatRate(Region r, DateTime d)
		{
			// With no region, the rate is 0.
			if (r == null)
				return 0;

			var currentRegion	= r;
			// latestInfo is the date of the best rate found so far. Only rows dated strictly after
			// it can replace it as the walk moves up the tree.
			var latestInfo		= DateTime.MinValue;
			decimal returnRate	= 0;

			// traverse up the region tree till we find info on our region.
			do
			{
				// get the latest rate info
				var rate	= LandscapeHelper.Helper.GetFirst(from rvr in RegionalVatRates
																	where
																		rvr.rvrDate <= d
																		&& rvr.rvrDate > latestInfo
																		&& rvr.Region.rID == currentRegion.rID
																	orderby rvr.rvrDate descending
																 	select rvr);
				// The query keeps rows for the current region dated on or before d and after
				// latestInfo, newest first. The loop always runs up to the root, so an ancestor's
				// newer rate overrides a child's older one. Example: with d at day 30, a child
				// rate of 0.2 from day 10 and a parent rate of 0.15 from day 20, the result is
				// 0.15. On equal dates the nearer region wins.
				if (rate != null)
				{
					latestInfo	= rate.rvrDate;
					returnRate	= (decimal)rate.rvrVatRate;
				}
				
				// go up the region tree
				currentRegion		= currentRegion.ParentRegion;
			}
			while (currentRegion != null);

			// This is 0 when no region in the chain has a row on or before d. The float rvrVatRate
			// is cast to decimal.
			return returnRate;
		}

		public static VatCategory FromName(string name)
		{
			return Connection.Context.VatCategories.SingleEntity(vc => vc.vcName == name);
		}

        /// <summary>
        /// Shows the category name, for example in bound lists.
        /// </summary>
        public override string ToString()
        {
            return vcName;
        }

		public void ScriptDelete(System.Text.StringBuilder output)
		{
			output.AppendFormat("\r\nDelete\tdbo.VatCategories \r\nwhere\tvcID = {0}", LandscapeDBDataContext.ToSql(this.vcID));
		}

		public void ScriptInsert(System.Text.StringBuilder output)
		{
			if (this.OverrideScriptInsert(output))
				return;
			string procName = "dbo.VatCategories".Substring(4);
			// The insert passes the vcID key but not Identity_, which the database generates.
			output.AppendFormat("\r\n\tExec Upsert_{0} {1}, {2}, {3}", procName, LandscapeDBDataContext.ToSql(this.vcID), LandscapeDBDataContext.ToSql(this.vcName), LandscapeDBDataContext.ToSql(this.vcComments));
		}

		public void ScriptUpdate(System.Text.StringBuilder output)
		{
			if (this.OverrideScriptUpdate(output))
				return;
			// Only the name and comments are updated, matched on vcID. Identity_ is never written.
			output.AppendFormat("\r\nUpdate\tdbo.VatCategories\r\n\tset\t\tvcName = {0}, vcComments = {1}\r\n\twhere\tvcID = {2}", LandscapeDBDataContext.ToSql(this.vcName), LandscapeDBDataContext.ToSql(this.vcComments), LandscapeDBDataContext.ToSql(this.vcID));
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

		/// <summary>
		/// Copies only the name and comments. vcID and Identity_ keep their current values.
		/// </summary>
		public override void Update(LightBindingDataSource other)
		{
			VatCategory loads = (VatCategory)other;
			this.vcName = loads.vcName;
			this.vcComments = loads.vcComments;
		}

		public static bool Cacheable = true;
		public static bool KeepInSync = false;

		public VatCategory() : 
				this(true)
		{
		}

		public VatCategory(bool subscribeToChanges)
		{
			if (subscribeToChanges)
				this.OnCreated();
		}

		public override void Dispose()
		{
			base.Dispose();
		}

		/// <summary>
		/// A database-generated identity that is not the key. AutoSync.Always refreshes it after
		/// both inserts and updates.
		/// </summary>
		[global::Landscape.Helper.ThreadedCollections.old.PropID(157)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Identity_", AutoSync=AutoSync.Always, DbType="Int NOT NULL IDENTITY", IsDbGenerated=true, CanBeNull=false)]
		public int Identity_
		{
			get
			{
				return _Identity_;
			}
			set
			{
			    if (!Converter.IsEquivalentTo(this._Identity_, value))
                {
                    this._Identity_ = value;
					this.OnChange(157,value);
                }
			}
		}

		/// <summary>
		/// The Guid primary key is not generated by the database, so it must be assigned before the
		/// row is inserted.
		/// </summary>
		[global::Landscape.Helper.ThreadedCollections.old.PropID(158)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_vcID", DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true, UpdateCheck=UpdateCheck.Never)]
		public System.Guid vcID
		{
			get
			{
				return this._vcID;
			}
			set
			{
			    if (!Converter.IsEquivalentTo((object)this._vcID, (object)value))
                {
                    this._vcID = value;
					this.OnChange(158,value);
                }
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(159)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_vcName", DbType="NVarChar(20) NOT NULL", CanBeNull=false)]
		public string vcName
		{
			get
			{
				return this._vcName;
			}
			set
			{
			    if (!Converter.IsEquivalentTo(this._vcName, value, StringComparison.InvariantCulture))
                {
                    this._vcName = value;
					this.OnChange(159,value);
                }
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(160)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_vcComments", DbType="NText", UpdateCheck=UpdateCheck.Never)]
		public string vcComments
		{
			get
			{
				return this._vcComments;
			}
			set
			{
			    if (!Converter.IsEquivalentTo(this._vcComments, value, StringComparison.InvariantCulture))
                {
                    this._vcComments = value;
					this.OnChange(160,value);
                }
			}
		}
	}

	/// <summary>
	/// A VAT rate for one category in one region, effective from rvrDate. Its rvrID is the key.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.RegionalVatRates")]
	public class RegionalVatRate : LightBindingDataSource, IDeletable, IScriptUpdate
	{
		private System.Guid _rvrVatCategoryID;
		
		private System.Guid _rvrRegionID;
		
		private float _rvrVatRate;
		
		private System.DateTime _rvrEffectiveDate;
		
		private System.DateTime _rvrDate;
		
		private System.Guid _rvrID;
		
		/// <summary>
		/// These hold the lazily loaded associated entities. Once either one has a value, its
		/// foreign-key Guid can no longer be set directly.
		/// </summary>
		private EntityRef<Region> _Region;
		
		private EntityRef<VatCategory> _VatCategory;

		/// <summary>
		/// Deletes security logs whose DataID matches this rate's region and whose Data2ID matches
		/// its category.
		/// </summary>
		public override void DeleteReferences(LandscapeDBDataContext db)
		{
			var linkedSecurityLogs = db.SecurityLogs.Filter(s => s.DataID == this.rvrRegionID && s.Data2ID == this.rvrVatCategoryID);
			foreach (var securityLog in linkedSecurityLogs)
				securityLog.DeleteOnSubmit(db);
		}
 
		/// <summary>
		/// Shows the category's name, which may trigger a lazy load of VatCategory.
		/// </summary>
		public override string ToString()
        {
			return this.VatCategory.vcName.ToString();
        }

		/// <summary>
		/// Lets a rate be used directly as a decimal by converting the stored float through
		/// AsDecimal.
		/// </summary>
		public static implicit operator decimal(RegionalVatRate rate) { return rate.rvrVatRate.AsDecimal(); }

		public void ScriptDelete(System.Text.StringBuilder output)
		{
			output.AppendFormat("\r\nDelete\tdbo.RegionalVatRates \r\nwhere\trvrID = {0}", LandscapeDBDataContext.ToSql(this.rvrID));
		}

		public void ScriptInsert(System.Text.StringBuilder output)
		{
			if (this.OverrideScriptInsert(output))
				return;
			string procName = "dbo.RegionalVatRates".Substring(4);
			// The upsert arguments follow column order: category, region, rate, the two dates and
			// finally rvrID.
			output.AppendFormat("\r\n\tExec Upsert_{0} {1}, {2}, {3}, {4}, {5}, {6}", procName, LandscapeDBDataContext.ToSql(this.rvrVatCategoryID), LandscapeDBDataContext.ToSql(this.rvrRegionID), LandscapeDBDataContext.ToSql(this.rvrVatRate), LandscapeDBDataContext.ToSql(this.rvrEffectiveDate), LandscapeDBDataContext.ToSql(this.rvrDate), LandscapeDBDataContext.ToSql(this.rvrID));
		}

		public void ScriptUpdate(System.Text.StringBuilder output)
		{
			if (this.OverrideScriptUpdate(output))
				return;
			// Updates every column except rvrID, which is used only in the where clause.
			output.AppendFormat("\r\nUpdate\tdbo.RegionalVatRates\r\n\tset\t\trvrVatCategoryID = {0}, rvrRegionID = {1}, rvrVatRate = {2}, rvrEffectiveDate = {3}, rvrDate = {4}\r\n\twhere\trvrID = {5}", LandscapeDBDataContext.ToSql(this.rvrVatCategoryID), LandscapeDBDataContext.ToSql(this.rvrRegionID), LandscapeDBDataContext.ToSql(this.rvrVatRate), LandscapeDBDataContext.ToSql(this.rvrEffectiveDate), LandscapeDBDataContext.ToSql(this.rvrDate), LandscapeDBDataContext.ToSql(this.rvrID));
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

		/// <summary>
		/// Copies all columns except rvrID. If either association is already loaded and the
		/// incoming foreign key differs, the key setter throws
		/// ForeignKeyReferenceAlreadyHasValueException.
		/// </summary>
		public override void Update(LightBindingDataSource other)
		{
			RegionalVatRate loads = (RegionalVatRate)other;
			this.rvrVatCategoryID = loads.rvrVatCategoryID;
			this.rvrRegionID = loads.rvrRegionID;
			this.rvrVatRate = loads.rvrVatRate;
			this.rvrEffectiveDate = loads.rvrEffectiveDate;
			this.rvrDate = loads.rvrDate;
		}

		public static bool Cacheable = true;
		public static bool KeepInSync = false;

		public RegionalVatRate() : 
				this(true)
		{
		}

		/// <summary>
		/// Starts both associations empty so the first read of Region or VatCategory performs the
		/// lazy load.
		/// </summary>
		public RegionalVatRate(bool subscribeToChanges)
		{
			this._Region = default(EntityRef<Region>);
			this._VatCategory = default(EntityRef<VatCategory>);
			if (subscribeToChanges)
				this.OnCreated();
		}

		/// <summary>
		/// Drops the cached associated entities before the base disposal.
		/// </summary>
		public override void Dispose()
		{
			this._Region = default(EntityRef<Region>);
			this._VatCategory = default(EntityRef<VatCategory>);
			base.Dispose();
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(328)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_rvrVatCategoryID", DbType="UniqueIdentifier NOT NULL", CanBeNull=false)]
		public System.Guid rvrVatCategoryID
		{
			get
			{
				return this._rvrVatCategoryID;
			}
			set
			{
			    if (!Converter.IsEquivalentTo((object)this._rvrVatCategoryID, (object)value))
                {
					// Once VatCategory has been loaded or assigned, the key can only change by
					// assigning the VatCategory property, which resets the reference first.
					if (this._VatCategory.HasLoadedOrAssignedValue)
						throw new ForeignKeyReferenceAlreadyHasValueException();
                    this._rvrVatCategoryID = value;
					this.OnChange(328,value);
                }
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(329)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_rvrRegionID", DbType="UniqueIdentifier NOT NULL", CanBeNull=false)]
		public System.Guid rvrRegionID
		{
			get
			{
				return this._rvrRegionID;
			}
			set
			{
			    if (!Converter.IsEquivalentTo((object)this._rvrRegionID, (object)value))
                {
					if (this._Region.HasLoadedOrAssignedValue)
						throw new ForeignKeyReferenceAlreadyHasValueException();
                    this._rvrRegionID = value;
					this.OnChange(329,value);
                }
			}
		}

		/// <summary>
		/// Stored as Real, a single-precision float. Callers that need decimal go through the
		/// implicit conversion or the cast in GetVatRate.
		/// </summary>
		[global::Landscape.Helper.ThreadedCollections.old.PropID(330)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_rvrVatRate", DbType="Real NOT NULL", CanBeNull=false)]
		public float rvrVatRate
		{
			get
			{
				return this._rvrVatRate;
			}
			set
			{
			    if (!Converter.IsEquivalentTo((object)this._rvrVatRate, (object)value))
                {
                    this._rvrVatRate = value;
					this.OnChange(330,value);
                }
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(331)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_rvrEffectiveDate", DbType="SmallDateTime NOT NULL", CanBeNull=false)]
		public System.DateTime rvrEffectiveDate
		{
			get
			{
				return this._rvrEffectiveDate;
			}
			set
			{
			    if (!Converter.IsEquivalentTo((object)this._rvrEffectiveDate, (object)value))
                {
                    this._rvrEffectiveDate = value;
					this.OnChange(331,value);
                }
			}
		}

		/// <summary>
		/// rvrDate is the date GetVatRate filters and orders by. rvrEffectiveDate is stored and
		/// scripted but not read here.
		/// </summary>
		[global::Landscape.Helper.ThreadedCollections.old.PropID(332)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_rvrDate", DbType="SmallDateTime NOT NULL", CanBeNull=false)]
		public System.DateTime rvrDate
		{
			get
			{
				return this._rvrDate;
			}
			set
			{
			    if (!Converter.IsEquivalentTo((object)this._rvrDate, (object)value))
                {
                    this._rvrDate = value;
					this.OnChange(332,value);
                }
			}
		}

		[global::Landscape.Helper.ThreadedCollections.old.PropID(333)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_rvrID", DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true, UpdateCheck=UpdateCheck.Never)]
		public System.Guid rvrID
		{
			get
			{
				return this._rvrID;
			}
			set
			{
			    if (!Converter.IsEquivalentTo((object)this._rvrID, (object)value))
                {
                    this._rvrID = value;
					this.OnChange(333,value);
                }
			}
		}

		/// <summary>
		/// Foreign-key association from rvrRegionID to Region.rID.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Region_RegionalVatRate", Storage="_Region", ThisKey="rvrRegionID", OtherKey="rID", IsForeignKey=true)]
		[System.Xml.Serialization.XmlIgnore()]
		public Region Region
		{
			get
			{
                try
                {
                    // The region is loaded once from LandscapeDBDataContext.Default, keyed by
                    // rvrRegionID. After that the cached entity is returned.
                    if (!_Region.HasLoadedOrAssignedValue && !_Region.HasLoadedOrAssignedValue)
                        _Region.Entity = LandscapeDBDataContext.Default.Regions[rvrRegionID].First();
                    return _Region.Entity;
                }
                catch (System.Data.SqlClient.SqlException e)
                {
                    // A SqlException with number 4060 sets Connection.ConnectionIsDown. Any
                    // SqlException is logged and the getter returns null instead of throwing.
                    if (e.Number == 4060)
                        Connection.ConnectionIsDown = true;
                    Converter.WriteToLog(e);
                    return null;
                }
            }
			set
			{
				// Runs when the value differs from the current entity or when nothing has been
				// loaded yet.
				global::Landscape.Data.Region previousValue = this._Region.Entity;
				if (((previousValue != value) 
                    || (this._Region.HasLoadedOrAssignedValue == false)))
				{
					if ((previousValue != null))
						this._Region.Entity = null;
					// The reference is reset before rvrRegionID is written so that the key
					// setter's loaded-value check does not throw. Assigning null stores an empty
					// Guid.
					this._Region = default(EntityRef<Region>);
					if ((value != null))
						this.rvrRegionID = value.rID;
					else
						this.rvrRegionID = default(System.Guid);
					this._Region.Entity = value;
				}
			}
		}
		
		/// <summary>
		/// Same pattern as Region: loads lazily from the default context by rvrVatCategoryID, logs
		/// SQL failures and returns null, and the setter resets the reference before changing
		/// rvrVatCategoryID.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="VatCategory_RegionalVatRate", Storage="_VatCategory", ThisKey="rvrVatCategoryID", OtherKey="vcID", IsForeignKey=true)]
		[System.Xml.Serialization.XmlIgnore()]
		public VatCategory VatCategory
		{
			get
			{
                try
                {
                    if (!_VatCategory.HasLoadedOrAssignedValue && !_VatCategory.HasLoadedOrAssignedValue)
                        _VatCategory.Entity = LandscapeDBDataContext.Default.VatCategories[rvrVatCategoryID].First();
                    return _VatCategory.Entity;
                }
                catch (System.Data.SqlClient.SqlException e)
                {
                    if (e.Number == 4060)
                        Connection.ConnectionIsDown = true;
                    Converter.WriteToLog(e);
                    return null;
                }
            }
			set
			{
				global::Landscape.Data.VatCategory previousValue = this._VatCategory.Entity;
				if (((previousValue != value) 
                    || (this._VatCategory.HasLoadedOrAssignedValue == false)))
				{
					if ((previousValue != null))
						this._VatCategory.Entity = null;
					this._VatCategory = default(EntityRef<VatCategory>);
					if ((value != null))
						this.rvrVatCategoryID = value.vcID;
					else
						this.rvrVatCategoryID = default(System.Guid);
					this._VatCategory.Entity = value;
				}
			}
		}
	}
}
#pragma warning restore 1591
