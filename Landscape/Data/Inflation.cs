/*
 * Maps three LINQ to SQL entities, Inflation, RentCap and Upgrade. Each has change-notifying
 * column properties, a Create helper that queues an insert, and methods that append matching
 * Delete, Upsert and Update T-SQL to a StringBuilder. Inflation also keeps a static cache of
 * yearly growth multipliers, loaded from Connection.Context on first use, and multiplies them
 * across a span of years. Years after the loaded range fall back to an assumed rate that is read
 * from and written to Connection's globals. Inflation and RentCap each hold a lazily loaded Region
 * reference whose foreign key column must stay in step with it.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using Landscape.Data.Helper;
using Landscape.Helper;
using Landscape.Helper.ThreadedCollections.old;

namespace Landscape.Data
{
	/// <summary>
	/// Tells you how much future property prices will change due to inflation. Intended for long term projections.
	/// </summary>
	[Table(Name="dbo.Inflation")]
	public class Inflation : LightBindingDataSource, Interfaces.IInflation, IDeletable, IScriptUpdate
	{
        /// <summary>
        /// Keys of the global settings for the assumed future rates; the getters and setters below
        /// store them as fractions such as 0.03, not as multipliers such as 1.03.
        /// </summary>
        public const string FUTURE_INFLATION_GLOBAL = "AssumedFutureInflation";
        public const string FUTURE_RENT_CAP_INFLATION_GLOBAL = "AssumedFutureRentCapInflation";

        /// <summary>
        /// Maps each year-end to its growth multiplier (1 + iInflation). It is filled on the first
        /// call to GetRateForYear and not reloaded afterwards. minYear and maxYear start inverted
        /// so that the first row read sets both of them.
        /// </summary>
        static Dictionary<short, double> _cache = null;
        static short minYear = short.MaxValue;
        static short maxYear = short.MinValue;

        /// <summary>
        /// Will return the inflation for a single year.
        /// </summary>
        /// <param name="year"></param>
        /// <returns></returns>
        public static double GetRateForYear(short year)
        {
            // The load runs only while the cache is null, so rows added to the table later are not
            // picked up by this process.
            if (_cache == null)
            {
                _cache = new Dictionary<short, double>();
                foreach (Inflation infl  in Connection.Context.Inflations)
                {
                    // Rows are keyed by year alone, so when several regions have the same
                    // year-end, the row enumerated last wins.
                    _cache[infl.iYearEnd] = 1 + infl.iInflation;
                    if (minYear > infl.iYearEnd)
                        minYear = infl.iYearEnd;
                    if (maxYear < infl.iYearEnd)
                        maxYear = infl.iYearEnd;
                }
            }
            // Years before the first loaded year count as no change. Years after the last one use
            // the assumed rate. With an empty table, minYear stays short.MaxValue, so nearly every
            // year returns 1.0.
            if (year < minYear) return 1.0;
            if (year > maxYear) 
                return AssumedFutureInflation;
            // A year inside the loaded range that has no row makes the dictionary indexer throw
            // KeyNotFoundException.
            return _cache[year];
        }

        /// <summary>
        /// Gets the inflation in a given period of time. From the preceding year-end to the fromYear December to the toYear December
        /// </summary>
        /// <param name="fromYear">The start of the period. The change in prices from 31st December of the preceding year.</param>
        /// <param name="toYear">The end of the period. The change in prices to 31st December of this year.</param>
        /// <returns>The change in prices.</returns>
        public static double GetInflation(short fromYear, short toYear)
        {
            // Both ends are inclusive. With 1.02 stored for 2020 and 1.03 for 2021,
            // GetInflation(2020, 2021) returns 1.02 × 1.03 = 1.0506. When fromYear is greater than
            // toYear, the loop never runs and the result is 1.0.
            var inflation = 1.0;
            for (short year = fromYear; year <= toYear; year++)
            {
                var inYear = GetRateForYear(year);
                inflation *= inYear;
            }
            return inflation;
        }

        public static bool Cacheable = true;
        public static bool KeepInSync = false;
        #region global 
        /// <summary>
        /// Cached multiplier; null means the global is read again on the next get. The field is
        /// public, so setting it to null directly forces that re-read without writing anything to
        /// the globals.
        /// </summary>
        public static double? _AssumedFutureInflation = null;
        public static double AssumedFutureInflation
        {            
            get
            {
                // A blank global falls back to 1.03, and so does text that double.TryParse rejects
                // under the current culture.
                if (!_AssumedFutureInflation.HasValue)
                {
                    string inflation = Connection.GetGlobal(FUTURE_INFLATION_GLOBAL);
                    if (string.IsNullOrWhiteSpace(inflation))
                        _AssumedFutureInflation = 1.03;
                    else
                    {
                        double assumedFutureInflation = double.NaN;
                        // The global holds a fraction, so the text "0.025" becomes the multiplier
                        // 1.025.
                        if (double.TryParse(inflation, out assumedFutureInflation))
                            _AssumedFutureInflation = 1 + assumedFutureInflation;
                        else
                            _AssumedFutureInflation = 1.03;
                    }
                }
                return _AssumedFutureInflation.Value; 
            }
            // The setter takes a multiplier but persists a fraction: assigning 1.025 caches 1.025
            // and writes 0.025 to the global.
            set { _AssumedFutureInflation = value;
                Connection.SetGlobal(FUTURE_INFLATION_GLOBAL, value - 1);
            }
        }

        /// <summary>
        /// Same scheme as the general assumed inflation, but with a fallback of 1.035 when the
        /// global is blank or cannot be parsed.
        /// </summary>
        public static double? _AssumedFutureRentCapInflation = null;
        public static double AssumedFutureRentCapInflation
        {
            get
            {
                if (!_AssumedFutureRentCapInflation.HasValue)
                {
                    string inflation = Connection.GetGlobal(FUTURE_RENT_CAP_INFLATION_GLOBAL);
                    if (string.IsNullOrWhiteSpace(inflation))
                        _AssumedFutureRentCapInflation = 1.035;
                    else
                    {
                        double assumedFutureRentCapInflation = double.NaN;
                        if (double.TryParse(inflation, out assumedFutureRentCapInflation))
                            _AssumedFutureRentCapInflation = 1 + assumedFutureRentCapInflation;
                        else
                            _AssumedFutureRentCapInflation = 1.035;
                    }
                }
                return _AssumedFutureRentCapInflation.Value;
            }
            set { _AssumedFutureRentCapInflation = value;
                // Persists the fraction, so assigning 1.035 writes 0.035.
                Connection.SetGlobal(FUTURE_RENT_CAP_INFLATION_GLOBAL, value - 1);
            }
        }
        #endregion

        /// <summary>
        /// Method for creating new Inflation objects.
        /// </summary>
        /// <param name="inflation">Inflation.iInflation value for new object.</param>
        /// <param name="yearEnd">Inflation.iYearEnd value for new object.</param>
        /// <param name="region">Inflation.Region value for new object.</param>
        /// <param name="context">The LandscapeDBDataContext in which to create the Inflation object.</param>
        /// <returns></returns>
        public static Inflation Create(Double inflation, Int16 yearEnd, Region region, LandscapeDBDataContext context)
        {
            // Region is assigned through its property, which also sets iRegion from the region's
            // rID. A null region leaves iRegion at Guid.Empty.
            Inflation result = new Inflation()
            {
                iID = Guid.NewGuid(),
                iInflation = inflation,
                iYearEnd = yearEnd,
                Region = region,
            };
            // The row is only queued; it reaches the database when SubmitChanges runs on this same
            // context.
            context.InsertOnSubmit(result);
            return result;
        }

        public void ScriptDelete(StringBuilder output)
		{
			// Deletion is by primary key only, with ToSql turning the Guid into a SQL literal.
			output.AppendFormat("\r\nDelete	dbo.Inflation \r\n" +
				"where	iID = {0}",
				LandscapeDBDataContext.ToSql(iID));
		}

		public void ScriptInsert(StringBuilder output)
		{
			// When OverrideScriptInsert returns true, it has already handled the output, and
			// nothing more is appended here.
			if (OverrideScriptInsert(output)) return;
			// Stripping the "dbo." prefix gives "Inflation", so the call becomes Exec
			// Upsert_Inflation. Its arguments must stay in the order id, year-end, inflation,
			// region.
			string table = "dbo.Inflation".Substring("dbo.".Length); // the correct name is allready in script, but don't use it. 
			output.AppendFormat("\r\n	Exec Upsert_{0} {1}, {2}, {3}, {4}",
				table,
				LandscapeDBDataContext.ToSql(iID),
				LandscapeDBDataContext.ToSql(iYearEnd),
				LandscapeDBDataContext.ToSql(iInflation),
				LandscapeDBDataContext.ToSql(iRegion));
		}

		public void ScriptUpdate(StringBuilder output)
		{
			// Same override gate as ScriptInsert. Every column except the key and Identity_ is
			// rewritten, matched on iID.
			if (OverrideScriptUpdate(output)) return;
			output.AppendFormat("\r\nUpdate	dbo.Inflation" +
				"\r\n	set		iYearEnd = {0}, iInflation = {1}, iRegion = {2}" +
				"\r\n	where	iID = {3}",
				LandscapeDBDataContext.ToSql(iYearEnd),
				LandscapeDBDataContext.ToSql(iInflation),
				LandscapeDBDataContext.ToSql(iRegion),
				LandscapeDBDataContext.ToSql(iID));
		}

		#region boilerplate

		/// <summary>
		/// Registers the object with the shared default context. Objects built with the
		/// parameterless constructor are therefore always subscribed.
		/// </summary>
		private void OnCreated()
		{ LandscapeDBDataContext.Default.Subscribe(this); }
		public void DeleteOnSubmit(LandscapeDBDataContext context)
		{
			// References are removed first, and only then is this row queued for deletion on the
			// given context.
			DeleteReferences(context);
			context.DeleteOnSubmit(this);
		}
		
        /// <summary>
        /// Copies every column except iID and Identity_. iRegion is assigned directly, so if this
        /// object's Region has already been loaded and the key differs, the iRegion setter throws.
        /// </summary>
        public override void Update(LightBindingDataSource other)
		{
			Inflation o = other as Inflation;
			iYearEnd = o.iYearEnd;
			iInflation = o.iInflation;
			iRegion = o.iRegion;
		}

        /// <summary>
        /// Backing field for the database-generated identity column.
        /// </summary>
        private int _Identity_;
		
		private System.Guid _iID;
		
		private short _iYearEnd;
		
		private double _iInflation;
		
		private System.Guid _iRegion;
		
		/// <summary>
		/// Holds the lazily loaded Region. Its HasLoadedOrAssignedValue flag decides whether
		/// iRegion may still be changed.
		/// </summary>
		private EntityRef<Region> _Region;

		#region Extensibility Method Definitions

		#endregion
		public Inflation() : this(true) {}
		/// <summary>
		/// Pass false to build an instance that is not subscribed to the default context.
		/// </summary>
		public Inflation(bool subscribeToChanges)
		{
			_Region = default(EntityRef<Region>);
			if(subscribeToChanges)
				OnCreated();
		}

		public override void Dispose()
		{
            // Drops the Region reference before the base class is disposed.
            _Region = default(EntityRef<Region>);
			base.Dispose();
		}

		/// <summary>
		/// The value is generated by the database and, with AutoSync.Always, read back after each
		/// insert or update. OnChange receives the same number as PropIDAttribute.
		/// </summary>
		[PropIDAttribute(51)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Identity_", AutoSync=AutoSync.Always, DbType="Int NOT NULL IDENTITY", IsDbGenerated=true, CanBeNull=false)]
		public int Identity_
		{
			get
			{
				return this._Identity_;
			}
			set
			{
				// Assigning an equal value raises no OnChange; every setter below follows the same
				// pattern.
				if ((_Identity_ == value))
				{
					return;
				}
				this._Identity_ = value;
                OnChange(51, value);
			}
		}
		
		[PropIDAttribute(52)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_iID", DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true, UpdateCheck=UpdateCheck.Never)]
		public System.Guid iID
		{
			get
			{
				return this._iID;
			}
			set
			{
				if ((_iID == value))
				{
					return;
				}
				this._iID = value;
                OnChange(52, value);
			}
		}
		
		[PropIDAttribute(53)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_iYearEnd", DbType="SmallInt NOT NULL", CanBeNull=false)]
		public short iYearEnd
		{
			get
			{
				return this._iYearEnd;
			}
			set
			{
				if ((_iYearEnd == value))
				{
					return;
				}
				this._iYearEnd = value;
                OnChange(53, value);
			}
		}
		
		[PropIDAttribute(54)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_iInflation", DbType="Float NOT NULL", CanBeNull=false)]
		public double iInflation
		{
			get
			{
				return this._iInflation;
			}
			set
			{
				if ((_iInflation == value))
				{
					return;
				}
				this._iInflation = value;
                OnChange(54, value);
			}
		}
		
		[PropIDAttribute(55)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_iRegion", DbType="UniqueIdentifier NOT NULL", CanBeNull=false)]
		public System.Guid iRegion
		{
			get
			{
				return this._iRegion;
			}
			set
			{
				if ((_iRegion == value))
				{
					return;
				}
				// Once a Region entity is loaded or assigned, changing the raw key is refused. The
				// key can then only change through the Region setter, which clears the reference
				// first.
				if (_Region.HasLoadedOrAssignedValue)
				{
					throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
				}
				this._iRegion = value;
                OnChange(55, value);
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Region_Inflation", Storage="_Region", ThisKey="iRegion", OtherKey="rID", IsForeignKey=true)]
		[XmlIgnore]
		public Region Region
		{
			get
			{
                try
                {
                    // Loads the Region on first access through the default context's Regions
                    // lookup. An empty lookup result makes First() throw, and that exception is
                    // not caught here.
                    if (!_Region.HasLoadedOrAssignedValue && !_Region.HasLoadedOrAssignedValue)
                        _Region.Entity = LandscapeDBDataContext.Default.Regions[iRegion].First();
                    return _Region.Entity;
                }
                catch (SqlException ex)
                {
                    // Only SqlException is caught. Error number 4060 also flags the connection as
                    // down, and every caught error is logged and gives null.
                    if (ex.Number == 4060)
                        Connection.ConnectionIsDown = true;

                    this.WriteToLog(ex);
                    return null;
                }
			}
			set
			{
				// The reference is rebuilt only when the entity differs or nothing is loaded yet,
				// so assigning the same loaded region does nothing.
				Region previousValue = this._Region.Entity;
				if (((previousValue != value) 
							|| (this._Region.HasLoadedOrAssignedValue == false)))
				{
					if ((previousValue != null))
					{
						this._Region.Entity = null;
					}
					// Resetting the EntityRef has to come before setting iRegion, because the
					// iRegion setter throws while a value is loaded or assigned.
					this._Region = default(EntityRef<Region>);
					if ((value != null))
					{
						this.iRegion = value.rID;
					}
					else
					{
						this.iRegion = default(System.Guid);
					}
					// The entity is attached last, after the key already matches it.
					this._Region.Entity = value;
				}
			}
		}

		#endregion
    }

    /// <summary>
    /// Rent caps due to Housing Benefit.
    /// </summary>
    [Table(Name = "dbo.RentCaps")]
    public class RentCap : LightBindingDataSource, IDeletable, IScriptUpdate
    {
        public static bool Cacheable = true;
        public static bool KeepInSync = false;
        /// <summary>
        /// Method for creating new RentCap objects.
        /// </summary>
        /// <param name="extraBedrooms">Extra bedrooms in this rentcap.</param>
        /// <param name="rent">Rent value for new object.</param>
        /// <param name="yearEnd">Year in which rent value applies.</param>
        /// <param name="region">Region for which rent applies.</param>
        /// <param name="context">The LandscapeDBDataContext in which to create the RentCap object.</param>
        /// <returns></returns>
        public static RentCap Create(Byte extraBedrooms, Double rent, Int16 yearEnd, Region region, LandscapeDBDataContext context)
        {
            // Like Inflation.Create, the region is set through the Region property, so rcRegion
            // follows the region's rID, and the row waits in the context until SubmitChanges.
            RentCap result = new RentCap()
            {
                rcID = Guid.NewGuid(),
                rcExtraBedrooms = extraBedrooms,
                rcRent = rent,
                rcEndYear = yearEnd,
                Region = region,
            };
            context.InsertOnSubmit(result);
            return result;
        }

        public void ScriptDelete(StringBuilder output)
        {
            output.AppendFormat("\r\nDelete	dbo.RentCaps \r\n" +
                "where	rcID = {0}",
                LandscapeDBDataContext.ToSql(rcID));
        }

        public void ScriptInsert(StringBuilder output)
        {
            if (OverrideScriptInsert(output)) return;
            // Becomes Exec Upsert_RentCaps, with arguments in the order id, end year, extra
            // bedrooms, region, rent.
            string table = "dbo.RentCaps".Substring("dbo.".Length); // the correct name is allready in script, but don't use it. 
            output.AppendFormat("\r\n	Exec Upsert_{0} {1}, {2}, {3}, {4}, {5}",
                table,
                LandscapeDBDataContext.ToSql(rcID),
                LandscapeDBDataContext.ToSql(rcEndYear),
                LandscapeDBDataContext.ToSql(rcExtraBedrooms),
                LandscapeDBDataContext.ToSql(rcRegion),
                LandscapeDBDataContext.ToSql(rcRent));
        }

        public void ScriptUpdate(StringBuilder output)
        {
            if (OverrideScriptUpdate(output)) return;
            // Rewrites every column except the key and Identity_, matched on rcID.
            output.AppendFormat("\r\nUpdate	dbo.RentCaps" +
                "\r\n	set		rcEndYear = {0}, rcExtraBedrooms = {1}, rcRegion = {2}, rcRent = {3}" +
                "\r\n	where	rcID = {4}",
                LandscapeDBDataContext.ToSql(rcEndYear),
                LandscapeDBDataContext.ToSql(rcExtraBedrooms),
                LandscapeDBDataContext.ToSql(rcRegion),
                LandscapeDBDataContext.ToSql(rcRent),
                LandscapeDBDataContext.ToSql(rcID));
        }

        #region boilerplate

        private void OnCreated()
        { LandscapeDBDataContext.Default.Subscribe(this); }
        public void DeleteOnSubmit(LandscapeDBDataContext context)
        {
            DeleteReferences(context);
            context.DeleteOnSubmit(this);
        }

        /// <summary>
        /// Copies all columns except rcID and Identity_. The rcRegion assignment throws if a Region
        /// is already loaded and the key differs.
        /// </summary>
        public override void Update(LightBindingDataSource other)
        {
            RentCap o = other as RentCap;
            rcEndYear = o.rcEndYear;
            rcExtraBedrooms = o.rcExtraBedrooms;
            rcRegion = o.rcRegion;
            rcRent = o.rcRent;
        }

        private int _Identity_;

        private System.Guid _rcID;

        private short _rcEndYear;

        private byte _rcExtraBedrooms;

        private System.Guid _rcRegion;

        private double _rcRent;

        /// <summary>
        /// Lazily loaded Region. Setting rcRegion is refused while this reference has a loaded or
        /// assigned value.
        /// </summary>
        private EntityRef<Region> _Region;

        #region Extensibility Method Definitions

        #endregion
        public RentCap() : this(true) { }
        public RentCap(bool subscribeToChanges)
        {
            _Region = default(EntityRef<Region>);
            if (subscribeToChanges)
                OnCreated();
        }

        public override void Dispose()
        {
            _Region = default(EntityRef<Region>);
            base.Dispose();
        }

        /// <summary>
        /// Database-generated identity, read back after each insert or update; OnChange uses the
        /// PropIDAttribute number.
        /// </summary>
        [PropIDAttribute(111)]
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Identity_", AutoSync = AutoSync.Always, DbType = "Int NOT NULL IDENTITY", IsDbGenerated = true, CanBeNull = false)]
        public int Identity_
        {
            get
            {
                return this._Identity_;
            }
            set
            {
                if ((_Identity_ == value))
                {
                    return;
                }
                this._Identity_ = value;
                OnChange(111, value);
            }
        }

        [PropIDAttribute(112)]
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_rcID", DbType = "UniqueIdentifier NOT NULL", IsPrimaryKey = true, UpdateCheck = UpdateCheck.Never)]
        public System.Guid rcID
        {
            get
            {
                return this._rcID;
            }
            set
            {
                if ((_rcID == value))
                {
                    return;
                }
                this._rcID = value;
                OnChange(112, value);
            }
        }

        [PropIDAttribute(113)]
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_rcEndYear", DbType = "SmallInt NOT NULL", CanBeNull = false)]
        public short rcEndYear
        {
            get
            {
                return this._rcEndYear;
            }
            set
            {
                if ((_rcEndYear == value))
                {
                    return;
                }
                this._rcEndYear = value;
                OnChange(113, value);
            }
        }

        [PropIDAttribute(114)]
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_rcExtraBedrooms", DbType = "TinyInt NOT NULL", CanBeNull = false)]
        public byte rcExtraBedrooms
        {
            get
            {
                return this._rcExtraBedrooms;
            }
            set
            {
                if ((_rcExtraBedrooms == value))
                {
                    return;
                }
                this._rcExtraBedrooms = value;
                OnChange(114, value);
            }
        }

        [PropIDAttribute(115)]
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_rcRegion", DbType = "UniqueIdentifier NOT NULL", CanBeNull = false)]
        public System.Guid rcRegion
        {
            get
            {
                return this._rcRegion;
            }
            set
            {
                if ((_rcRegion == value))
                {
                    return;
                }
                // Same guard as Inflation.iRegion: the key can only be changed through the Region
                // setter once an entity is attached.
                if (_Region.HasLoadedOrAssignedValue)
                {
                    throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
                }
                this._rcRegion = value;
                OnChange(115, value);
            }
        }

        [PropIDAttribute(116)]
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_rcRent", DbType = "Float NOT NULL", CanBeNull = false)]
        public double rcRent
        {
            get
            {
                return this._rcRent;
            }
            set
            {
                if ((_rcRent == value))
                {
                    return;
                }
                this._rcRent = value;
                OnChange(116, value);
            }
        }

        [global::System.Data.Linq.Mapping.AssociationAttribute(Name = "Region_RentCap", Storage = "_Region", ThisKey = "rcRegion", OtherKey = "rID", IsForeignKey = true)]
        [XmlIgnore]
        public Region Region
        {
            get
            {
                try
                {
                    // Lazily loads from the default context on first access. An empty result makes
                    // First() throw, and that exception escapes.
                    if (!_Region.HasLoadedOrAssignedValue && !_Region.HasLoadedOrAssignedValue)
                        _Region.Entity = LandscapeDBDataContext.Default.Regions[rcRegion].First();
                    return _Region.Entity;
                }
                catch (SqlException ex)
                {
                    // A SqlException with number 4060 marks the connection as down. Every
                    // SqlException is logged, and the getter returns null.
                    if (ex.Number == 4060)
                        Connection.ConnectionIsDown = true;

                    this.WriteToLog(ex);
                    return null;
                }
            }
            set
            {
                Region previousValue = this._Region.Entity;
                if (((previousValue != value)
                            || (this._Region.HasLoadedOrAssignedValue == false)))
                {
                    if ((previousValue != null))
                    {
                        this._Region.Entity = null;
                    }
                    // The reference is cleared before rcRegion is set, because the rcRegion setter
                    // throws while an entity is attached.
                    this._Region = default(EntityRef<Region>);
                    if ((value != null))
                    {
                        this.rcRegion = value.rID;
                    }
                    else
                    {
                        this.rcRegion = default(System.Guid);
                    }
                    this._Region.Entity = value;
                }
            }
        }

        #endregion
    }
   
    /// <summary>
	/// Describes all updates that have been applied to the current database.<para/>
	/// </summary>
	[Table(Name="dbo.Upgrades")]
    public class Upgrade : LightBindingDataSource, IDeletable, IScriptUpdate
    {
        public static bool Cacheable = true;
        public static bool KeepInSync = false;
        /// <summary>
        /// Method for creating new Upgrade objects.
        /// </summary>
        /// <param name="sqlFileNumber">The number of the SQL file that was applied.</param>
        /// <param name="succeeded">Boolean describing whether the upgrade succeeded.</param>
        /// <param name="errorMessage">Any error message from the upgrade.</param>
        /// <param name="context">The LandscapeDBDataContext in which to create the Upgrade object.</param>
        /// <returns></returns>
        public static Upgrade Create(Int32 sqlFileNumber, Boolean succeeded, String errorMessage, LandscapeDBDataContext context)
        {
            // uDateUpgraded is not set here, so it stays null unless it is assigned before submit.
            Upgrade result = new Upgrade()
            {
                uID = Guid.NewGuid(),
                uSqlFileNumber = sqlFileNumber,
                uSucceeded = succeeded,
                uErrorMessage = errorMessage,
            };
            context.InsertOnSubmit(result);
            return result;
        }

        public void ScriptDelete(StringBuilder output)
        {
            output.AppendFormat("\r\nDelete	dbo.Upgrades \r\n" +
                "where	uID = {0}",
                LandscapeDBDataContext.ToSql(uID));
        }

        public void ScriptInsert(StringBuilder output)
        {
            if (OverrideScriptInsert(output)) return;
            string table = "dbo.Upgrades".Substring("dbo.".Length); // the correct name is allready in script, but don't use it. 
            // Becomes Exec Upsert_Upgrades, with arguments in the order id, file number, date,
            // succeeded, error message.
            output.AppendFormat("\r\n	Exec Upsert_{0} {1}, {2}, {3}, {4}, {5}",
                table,
                LandscapeDBDataContext.ToSql(uID),
                LandscapeDBDataContext.ToSql(uSqlFileNumber),
                LandscapeDBDataContext.ToSql(uDateUpgraded),
                LandscapeDBDataContext.ToSql(uSucceeded),
                LandscapeDBDataContext.ToSql(uErrorMessage));
        }

        public void ScriptUpdate(StringBuilder output)
        {
            if (OverrideScriptUpdate(output)) return;
            // Rewrites every column except the key, matched on uID.
            output.AppendFormat("\r\nUpdate	dbo.Upgrades" +
                "\r\n	set		uSqlFileNumber = {0}, uDateUpgraded = {1}, uSucceeded = {2}, uErrorMessage = {3}" +
                "\r\n	where	uID = {4}",
                LandscapeDBDataContext.ToSql(uSqlFileNumber),
                LandscapeDBDataContext.ToSql(uDateUpgraded),
                LandscapeDBDataContext.ToSql(uSucceeded),
                LandscapeDBDataContext.ToSql(uErrorMessage),
                LandscapeDBDataContext.ToSql(uID));
        }

        #region boilerplate

        private void OnCreated()
        { LandscapeDBDataContext.Default.Subscribe(this); }
        public void DeleteOnSubmit(LandscapeDBDataContext context)
        {
            DeleteReferences(context);
            context.DeleteOnSubmit(this);
        }

        /// <summary>
        /// Copies every column except uID. Upgrade has no identity or foreign-key column, so no
        /// setter here can throw.
        /// </summary>
        public override void Update(LightBindingDataSource other)
        {
            Upgrade o = other as Upgrade;
            uSqlFileNumber = o.uSqlFileNumber;
            uDateUpgraded = o.uDateUpgraded;
            uSucceeded = o.uSucceeded;
            uErrorMessage = o.uErrorMessage;
        }

        private System.Guid _uID;

        private int _uSqlFileNumber;

        /// <summary>
        /// Nullable to match the DateTime column, which allows NULL.
        /// </summary>
        private System.Nullable<System.DateTime> _uDateUpgraded;

        private bool _uSucceeded;

        private string _uErrorMessage;

        #region Extensibility Method Definitions

        #endregion
        public Upgrade() : this(true) { }
        public Upgrade(bool subscribeToChanges)
        {
            // Subscribes to the default context only when requested; the parameterless constructor
            // always requests it.
            if (subscribeToChanges)
                OnCreated();
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        [PropIDAttribute(294)]
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_uID", DbType = "UniqueIdentifier NOT NULL", IsPrimaryKey = true, UpdateCheck = UpdateCheck.Never)]
        public System.Guid uID
        {
            get
            {
                return this._uID;
            }
            set
            {
                if ((_uID == value))
                {
                    return;
                }
                this._uID = value;
                OnChange(294, value);
            }
        }

        [PropIDAttribute(295)]
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_uSqlFileNumber", DbType = "Int NOT NULL", CanBeNull = false)]
        public int uSqlFileNumber
        {
            get
            {
                return this._uSqlFileNumber;
            }
            set
            {
                if ((_uSqlFileNumber == value))
                {
                    return;
                }
                this._uSqlFileNumber = value;
                OnChange(295, value);
            }
        }

        [PropIDAttribute(296)]
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_uDateUpgraded", DbType = "DateTime")]
        public System.Nullable<System.DateTime> uDateUpgraded
        {
            get
            {
                return this._uDateUpgraded;
            }
            set
            {
                if ((_uDateUpgraded == value))
                {
                    return;
                }
                this._uDateUpgraded = value;
                OnChange(296, value);
            }
        }

        [PropIDAttribute(297)]
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_uSucceeded", DbType = "Bit NOT NULL", CanBeNull = false)]
        public bool uSucceeded
        {
            get
            {
                return this._uSucceeded;
            }
            set
            {
                if ((_uSucceeded == value))
                {
                    return;
                }
                this._uSucceeded = value;
                OnChange(297, value);
            }
        }

        [PropIDAttribute(298)]
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_uErrorMessage", DbType = "NVarChar(MAX)")]
        public string uErrorMessage
        {
            get
            {
                return this._uErrorMessage;
            }
            set
            {
                // Compares with the invariant culture, so an equal string, or null replacing null,
                // raises no OnChange.
                if ((string.Equals(_uErrorMessage, value, StringComparison.InvariantCulture) == true))
                {
                    return;
                }
                this._uErrorMessage = value;
                OnChange(298, value);
            }
        }

        #endregion
    }
}
