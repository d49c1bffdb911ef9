/*
 * Maps the dbo.Regions and dbo.RegionalProducts tables for LINQ to SQL and adds region logic on
 * top of them. Regions form a tree through rParentID, and the inflation, rent-cap and
 * product-permission lookups fall back to the parent region when a region has no answer of its
 * own. Per-region inflation and rent-cap data are loaded once into static dictionaries keyed by
 * rID and shared by every Region instance. SelectableProductType pairs one product type with one
 * region and, after its first assignment, writes or deletes RegionalProduct rows when its
 * selection changes. Both entity classes raise OnChange from their column setters and emit SQL
 * text through their IScriptUpdate methods.
 */
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Interfaces;
using Landscape.Helper.ThreadedCollections.old;

namespace Landscape.Data
{
    #region Region

    /// <summary>
    /// Region entity. The public wrapper properties pass straight through to the mapped r-prefixed
    /// columns, so each write still goes through the column setter's equality check and OnChange
    /// notification.
    /// </summary>
    [Table(Name = "dbo.Regions")]
    public class Region : LightBindingDataSource, IDeletable, IScriptUpdate
    {
        #region public Methods

        /// <summary>
        /// The root region is the first one in the shared context with no parent. Returns null when
        /// every region has a parent.
        /// </summary>
        [XmlIgnore]
        public static Region Default => Connection.Context.Regions.FirstOrDefault(r => r.rParentID == null);

        public string Name
        {
            get => rName;
            set => rName = value;
        }

        public string CurrencyFormat
        {
            get => rCurrencyFormat;
            set => rCurrencyFormat = value;
        }

        public string Ref
        {
            get => rRef;
            set => rRef = value;
        }

        public string TCIAreaCode
        {
            get => rTciAreaCode;
            set => rTciAreaCode = value;
        }

        /// <summary>
        /// The parent is resolved lazily through Region1, which may hit the database on first
        /// access and returns null on a SqlException as well as for a root region.
        /// </summary>
        [XmlIgnore]
        public Region ParentRegion => Region1;

        /// <summary>
        /// Queues changes in db but does not submit them. Projects and organisations lose their
        /// region link (set to null), while regional VAT rates get Guid.Empty because their key is
        /// not nullable. Child regions are deleted through DeleteOnSubmit, which calls
        /// DeleteReferences on each child in turn, so the whole subtree is removed. Regional
        /// products and security logs whose DataID equals this rID are deleted as well.
        /// </summary>
        public override void DeleteReferences(LandscapeDBDataContext db)
        {
            foreach (var project in db.Projects.Filter(pr => pr.pRegionID == rID))
                project.pRegionID = null;
            foreach (var organisation in db.Organisations.Filter(o => o.oDefaultRegionID == rID))
                organisation.oDefaultRegionID = null;
            foreach (var vatRate in db.RegionalVatRates.Filter(rv => rv.rvrRegionID == rID))
                vatRate.rvrRegionID = Guid.Empty;
            foreach (var child in db.Regions.Filter(re => re.rParentID == rID))
                child.DeleteOnSubmit(db);
            foreach (var regionalProduct in db.RegionalProducts.Filter(rp => rp.rpRegion == rID))
                regionalProduct.DeleteOnSubmit(db);
            foreach (var securityLog in db.SecurityLogs.Filter(s => s.DataID == rID))
                securityLog.DeleteOnSubmit(db);
        }

        public override string ToString() => rName;

        /// <summary>
        /// Delegates to the VAT category, passing this region and the date, so the rate logic lives
        /// in VatCategory.
        /// </summary>
        public decimal GetVatRate(VatCategory c, DateTime d) => c.GetVatRate(this, d);

        public static Region FromName(string name)
        {
            return Connection.Context.Regions.SingleEntity(r => r.rName == name);
        }

        public IEnumerable<RegionalProduct> RegionalProducts =>
            Connection.Context.RegionalProducts.Filter(rp => rp.rpRegion == rID);

        /// <summary>
        /// Returns true as soon as this region has a RegionalProduct row for the type. With
        /// checkAncestors set, the parent chain is walked upward until one region allows it or a
        /// root is reached. Example: type allowed only on the root, asked on a grandchild with
        /// checkAncestors true, gives child → root → true; with checkAncestors false it gives
        /// false.
        /// </summary>
        public bool IsAllowed(ProductType pt, bool checkAncestors)
        {
            if (RegionalProducts.Any(rp => rp.rpProductType == pt.ptID))
                return true;
            if (!checkAncestors || ParentRegion == null)
                return false;
            return ParentRegion.IsAllowed(pt, checkAncestors);
        }

        /// <summary>
        /// Yields product types in name order that this region or any ancestor allows. Each item
        /// runs IsAllowed separately, which queries RegionalProducts per region visited.
        /// </summary>
        public IEnumerable<ProductType> AllowedProductTypes
        {
            get
            {
                foreach (var productType in Connection.Context.ProductTypes.OrderBy(pt => pt.ptName))
                    if (IsAllowed(productType, true))
                        yield return productType;
            }
        }

        public IEnumerable<string> AllowedProductTypeNames
        {
            get
            {
                foreach (var productType in Connection.Context.ProductTypes.OrderBy(pt => pt.ptName))
                    if (IsAllowed(productType, true))
                        yield return productType.ptName;
            }
        }

        /// <summary>
        /// Every product type in name order, each marked selected only if this region itself has a
        /// row for it; ancestors are ignored here, unlike AllowedProductTypes. Since a bool is
        /// passed, every item is selectable.
        /// </summary>
        public IEnumerable<SelectableProductType> AllProductTypes
        {
            get
            {
                foreach (var productType in Connection.Context.ProductTypes.OrderBy(pt => pt.ptName))
                    yield return new SelectableProductType(productType, this, IsAllowed(productType, false));
            }
        }

        /// <summary>
        /// Loaded once per region under a lock on the cache and stored as a list, so later calls do
        /// not query the database. Entries stay for the life of the process because this class
        /// never removes them.
        /// </summary>
        public IEnumerable<Inflation> Inflations
        {
            get
            {
                lock (InflationCache)
                {
                    if (InflationCache.ContainsKey(rID))
                        return InflationCache[rID];
                    var inflations = Connection.Context.Inflations.Filter(i => i.iRegion == rID).ToList();
                    InflationCache.Add(rID, inflations);
                    return inflations;
                }
            }
        }

        /// <summary>
        /// Returns a multiplying factor for one year. Exempt and NotExempt have fixed factors for
        /// 2017 to 2020 that bypass the data completely, e.g. NotExempt 2018 returns 0.99 and
        /// Exempt 2019 returns 1.04. Other years and other status values fall through to the stored
        /// inflation rows.
        /// </summary>
        public double GetInflation(short year, DeflationExemptionStatus exemption)
        {
            switch (exemption)
            {
                case DeflationExemptionStatus.Exempt:
                    switch (year)
                    {
                        case 2017: return 1.009;
                        case 2018: return 1.02;
                        case 2019: return 1.04;
                        case 2020: return 1.034;
                    }
                    break;
                case DeflationExemptionStatus.NotExempt:
                    switch (year)
                    {
                        case 2017: return 1.009;
                        case 2018: return 0.99;
                        case 2019: return 0.99;
                        case 2020: return 0.99;
                    }
                    break;
            }

            // A region with no inflation rows logs and returns 1 here, before the parent fallback
            // is reached, so a child without data never inherits its parent's figures.
            if (Inflations == null || Inflations.Count() == 0)
            {
                Converter.WriteToLog(() => "There is no inflation data");
                return 1d;
            }

            // A stored rate is a fraction, so a row with iInflation 0.03 gives a factor of 1.03.
            var inflation = Inflations.FirstOrDefault(i => i.iYearEnd == year);
            if (inflation != null)
                return 1d + inflation.iInflation;

            // At the root, years before the earliest stored year get no inflation (factor 1) and
            // any later missing year uses the assumed future factor. Example: rows for 2021 to
            // 2023 only, asking 2019 gives 1, asking 2025 gives Inflation.AssumedFutureInflation.
            if (ParentRegion == null)
            {
                if (year < Inflations.Min(i => i.iYearEnd))
                    return 1d;
                return Inflation.AssumedFutureInflation;
            }

            // A child with some data of its own but none for this year takes the parent's factor
            // for that year.
            return ParentRegion.GetInflation(year, exemption);
        }

        /// <summary>
        /// Compounds the yearly factors over the inclusive range fromYear to toYear. Example:
        /// NotExempt from 2018 to 2019 gives 0.99 × 0.99 = 0.9801. When fromYear is greater than
        /// toYear the loop does not run and the result is 1.
        /// </summary>
        public double GetInflation(short fromYear, short toYear, DeflationExemptionStatus exemption)
        {
            double result = 1d;
            for (short year = fromYear; year <= toYear; year++)
            {
                double inflation = GetInflation(year, exemption);
                result *= inflation;
            }
            return result;
        }

        public IEnumerable<RentCap> RentCaps => Connection.Context.RentCaps.Filter(rc => rc.rcRegion == rID);

        /// <summary>
        /// Builds year → (extra bedrooms → rent) from this region's RentCap rows; if two rows share
        /// a year and bedroom count, the one read last wins. The map is stored only when at least
        /// one row exists, so a region with no caps queries RentCaps again on each call.
        /// </summary>
        private void cacheRentCaps()
        {
            if (_RentCapsCache.ContainsKey(rID))
                return;
            var caps = new Dictionary<short, Dictionary<byte, double>>();
            foreach (var rentCap in RentCaps)
            {
                if (!caps.ContainsKey(rentCap.rcEndYear))
                    caps.Add(rentCap.rcEndYear, new Dictionary<byte, double>());
                if (!caps[rentCap.rcEndYear].ContainsKey(rentCap.rcExtraBedrooms))
                    caps[rentCap.rcEndYear].Add(rentCap.rcExtraBedrooms, rentCap.rcRent);
                else
                    caps[rentCap.rcEndYear][rentCap.rcExtraBedrooms] = rentCap.rcRent;
            }
            if (caps.Count > 0)
                _RentCapsCache[rID] = caps;
        }

        /// <summary>
        /// Highest extra-bedroom count found in any year of the cached caps, or 0 when the region
        /// has none. A result of 0 is not cached, so it is recomputed each time.
        /// </summary>
        private byte MaxBedrooms
        {
            get
            {
                if (_MaxBedroomsCache.ContainsKey(rID))
                    return _MaxBedroomsCache[rID];
                cacheRentCaps();
                byte maxBedrooms = 0;
                if (!_RentCapsCache.ContainsKey(rID))
                    return maxBedrooms;
                foreach (var yearCaps in _RentCapsCache[rID])
                {
                    byte bedrooms = yearCaps.Value.Keys.Max();
                    if (maxBedrooms < bedrooms)
                        maxBedrooms = bedrooms;
                }
                if (maxBedrooms != 0)
                    _MaxBedroomsCache[rID] = maxBedrooms;
                return maxBedrooms;
            }
        }

        /// <summary>
        /// Latest year whose caps include exactly this bedroom count. Returns short.MinValue when
        /// no year has it, and that value is not cached.
        /// </summary>
        private short getMaxYear(byte extraBedrooms)
        {
            if (_MaxYearCache.ContainsKey(rID) && _MaxYearCache[rID].ContainsKey(extraBedrooms))
                return _MaxYearCache[rID][extraBedrooms];
            cacheRentCaps();
            short maxYear = short.MinValue;
            if (!_RentCapsCache.ContainsKey(rID))
                return maxYear;
            foreach (var yearCaps in _RentCapsCache[rID])
            {
                if (yearCaps.Value.ContainsKey(extraBedrooms) && maxYear < yearCaps.Key)
                    maxYear = yearCaps.Key;
            }
            if (maxYear != short.MinValue)
            {
                if (!_MaxYearCache.ContainsKey(rID))
                    _MaxYearCache[rID] = new Dictionary<byte, short>();
                _MaxYearCache[rID][extraBedrooms] = maxYear;
            }
            return maxYear;
        }

        /// <summary>
        /// Looks up a rent cap in this region's own caps first. A region with no caps at all
        /// returns null at once, without asking its parent. The bedroom count is first clamped to
        /// the highest count this region defines.
        /// </summary>
        public double? GetRentCap(byte extraBedrooms, short year)
        {
            cacheRentCaps();
            if (!_RentCapsCache.ContainsKey(rID))
                return null;
            byte maxBedrooms = MaxBedrooms;
            if (extraBedrooms > maxBedrooms)
                extraBedrooms = maxBedrooms;
            var caps = _RentCapsCache[rID];
            // When the year exists but not the bedroom count, the highest count in that year is
            // used. Example: 2020 has counts {0, 1, 2}; asking 4 clamps to 2 and returns the 2020
            // rent for 2.
            if (caps.ContainsKey(year))
            {
                var yearCaps = caps[year];
                if (yearCaps.ContainsKey(extraBedrooms))
                    return yearCaps[extraBedrooms];
                return yearCaps[yearCaps.Keys.Max()];
            }
            // Only the root projects forward. It takes the latest year holding this bedroom count
            // and inflates that rent by the assumed rent-cap factor minus one over the gap in
            // years. Example: last year 2020, asking 2023 passes a gap of 3. If no year holds the
            // count, getMaxYear gives short.MinValue, the lookup misses and null is returned.
            if (ParentRegion == null)
            {
                short maxYear = getMaxYear(extraBedrooms);
                if (caps.ContainsKey(maxYear))
                {
                    double rent;
                    var lastCaps = caps[maxYear];
                    if (lastCaps.ContainsKey(extraBedrooms))
                        rent = lastCaps[extraBedrooms];
                    else
                        rent = lastCaps[lastCaps.Keys.Max()];
                    double rentCapInflation = Inflation.AssumedFutureRentCapInflation;
                    return LandscapeHelper.Inflation.Inflate(rent, rentCapInflation - 1d, (short)(year - maxYear));
                }
            }
            else
            {
                // A child region without this year defers to its parent, passing the bedroom count
                // already clamped against this region's maximum.
                return ParentRegion.GetRentCap(extraBedrooms, year);
            }
            return null;
        }

        #endregion

        #region IScriptUpdate

        public void ScriptDelete(StringBuilder output)
        {
            // Builds a Delete statement keyed on rID, with the value rendered through
            // LandscapeDBDataContext.ToSql.
            output.AppendFormat("\r\nDelete\tdbo.Regions \r\nwhere\trID = {0}", LandscapeDBDataContext.ToSql(rID));
        }

        /// <summary>
        /// Unless the base override handles it, writes a call to the Upsert_Regions procedure;
        /// Substring(4) strips the "dbo." prefix from the table name. Arguments are in the order
        /// rID, rName, rParentID, rCurrencyFormat, rRef, rTciAreaCode, and a procedure with that
        /// parameter order is expected to exist.
        /// </summary>
        public void ScriptInsert(StringBuilder output)
        {
            if (OverrideScriptInsert(output))
                return;
            var table = "dbo.Regions".Substring(4);
            output.AppendFormat("\r\n\tExec Upsert_{0} {1}, {2}, {3}, {4}, {5}, {6}", table, LandscapeDBDataContext.ToSql(rID), LandscapeDBDataContext.ToSql(rName), LandscapeDBDataContext.ToSql(rParentID), LandscapeDBDataContext.ToSql(rCurrencyFormat), LandscapeDBDataContext.ToSql(rRef), LandscapeDBDataContext.ToSql(rTciAreaCode));
        }

        public void ScriptUpdate(StringBuilder output)
        {
            if (OverrideScriptUpdate(output))
                return;
            // Every mapped column except the database-generated Identity_ is written, keyed on
            // rID.
            output.AppendFormat("\r\nUpdate\tdbo.Regions\r\n\tset\t\trName = {0}, rParentID = {1}, rCurrencyFormat = {2}, rRef = {3}, rTciAreaCode = {4}\r\n\twhere\trID = {5}", LandscapeDBDataContext.ToSql(rName), LandscapeDBDataContext.ToSql(rParentID), LandscapeDBDataContext.ToSql(rCurrencyFormat), LandscapeDBDataContext.ToSql(rRef), LandscapeDBDataContext.ToSql(rTciAreaCode), LandscapeDBDataContext.ToSql(rID));
        }

        #endregion

        #region old Base

        /// <summary>
        /// Registers the new instance with the default data context so its changes are tracked
        /// there.
        /// </summary>
        private void OnCreated()
        {
            LandscapeDBDataContext.Default.Subscribe(this);
        }

        /// <summary>
        /// References are handled first so that dependent rows are cleared or queued for deletion
        /// before this row is queued for deletion in the same context.
        /// </summary>
        public void DeleteOnSubmit(LandscapeDBDataContext context)
        {
            DeleteReferences(context);
            context.DeleteOnSubmit(this);
        }

        /// <summary>
        /// Copies every non-key column from other. Passing anything other than a Region throws
        /// InvalidCastException from the cast. Because rParentID is set directly, this throws if
        /// this instance's parent reference has already been loaded.
        /// </summary>
        public override void Update(LightBindingDataSource other)
        {
            var o = (Region)other;
            rName = o.rName;
            rParentID = o.rParentID;
            rCurrencyFormat = o.rCurrencyFormat;
            rRef = o.rRef;
            rTciAreaCode = o.rTciAreaCode;
        }

        public Region()
            : this(true)
        {
        }

        /// <summary>
        /// Passing false builds an instance that is not registered with the default context.
        /// </summary>
        public Region(bool subscribeToChanges)
        {
            _Region1 = default(EntityRef<Region>);
            if (subscribeToChanges)
            {
                OnCreated();
            }
        }

        /// <summary>
        /// The parent reference is cleared before the base class disposes.
        /// </summary>
        public override void Dispose()
        {
            _Region1 = default(EntityRef<Region>);
            base.Dispose();
        }

        /// <summary>
        /// Filled in by the database; AutoSync.Always makes LINQ to SQL read it back after each
        /// insert and update.
        /// </summary>
        [PropID(104)]
        [Column(Storage = "_Identity_", AutoSync = AutoSync.Always, DbType = "Int NOT NULL IDENTITY", IsDbGenerated = true, CanBeNull = false)]
        public int Identity_
        {
            get => _Identity_;
            // Column setters here all follow the same rule: an equivalent value is ignored with no
            // notification, otherwise the field is stored and OnChange is raised with the
            // property's PropID number.
            set
            {
                if (Converter.IsEquivalentTo(_Identity_, value))
                    return;
                _Identity_ = value;
                OnChange(104, value);
            }
        }

        /// <summary>
        /// Primary key. UpdateCheck.Never keeps it out of LINQ to SQL's optimistic concurrency
        /// check.
        /// </summary>
        [PropID(105)]
        [Column(Storage = "_rID", DbType = "UniqueIdentifier NOT NULL", IsPrimaryKey = true, UpdateCheck = UpdateCheck.Never)]
        public Guid rID
        {
            get => _rID;
            set
            {
                if (Converter.IsEquivalentTo((object)_rID, (object)value))
                    return;
                _rID = value;
                OnChange(105, value);
            }
        }

        [PropID(106)]
        [Column(Storage = "_rName", DbType = "NVarChar(20) NOT NULL", CanBeNull = false)]
        public string rName
        {
            get => _rName;
            set
            {
                if (Converter.IsEquivalentTo(_rName, value, StringComparison.InvariantCulture))
                    return;
                _rName = value;
                OnChange(106, value);
            }
        }

        [PropID(107)]
        [Column(Storage = "_rParentID", DbType = "UniqueIdentifier")]
        public Guid? rParentID
        {
            get => _rParentID;
            set
            {
                if (Converter.IsEquivalentTo((object)_rParentID, (object)value))
                    return;
                // Once the parent entity has been loaded or assigned, the key cannot be changed
                // directly; change the parent through Region1 instead, which resets the reference
                // before writing the key.
                if (_Region1.HasLoadedOrAssignedValue)
                    throw new ForeignKeyReferenceAlreadyHasValueException();
                _rParentID = value;
                OnChange(107, value);
            }
        }

        [PropID(108)]
        [Column(Storage = "_rCurrencyFormat", DbType = "NVarChar(10) NOT NULL", CanBeNull = false)]
        public string rCurrencyFormat
        {
            get => _rCurrencyFormat;
            set
            {
                if (Converter.IsEquivalentTo(_rCurrencyFormat, value, StringComparison.InvariantCulture))
                    return;
                _rCurrencyFormat = value;
                OnChange(108, value);
            }
        }

        [PropID(109)]
        [Column(Storage = "_rRef", DbType = "NVarChar(50)")]
        public string rRef
        {
            get => _rRef;
            set
            {
                if (Converter.IsEquivalentTo(_rRef, value, StringComparison.InvariantCulture))
                    return;
                _rRef = value;
                OnChange(109, value);
            }
        }

        [PropID(110)]
        [Column(Storage = "_rTciAreaCode", DbType = "NChar(2)")]
        public string rTciAreaCode
        {
            get => _rTciAreaCode;
            set
            {
                if (Converter.IsEquivalentTo(_rTciAreaCode, value, StringComparison.InvariantCulture))
                    return;
                _rTciAreaCode = value;
                OnChange(110, value);
            }
        }

        /// <summary>
        /// Parent region association. On first read it loads the parent from the default context by
        /// rParentID and keeps it in the entity reference.
        /// </summary>
        [Association(Name = "Region_Region", Storage = "_Region1", ThisKey = "rParentID", OtherKey = "rID", IsForeignKey = true)]
        [XmlIgnore]
        public Region Region1
        {
            get
            {
                try
                {
                    if (!_Region1.HasLoadedOrAssignedValue)
                    {
                        _Region1.Entity = LandscapeDBDataContext.Default.Regions[rParentID].First();
                    }
                    return _Region1.Entity;
                }
                catch (SqlException ex)
                {
                    // Only a SqlException is caught. Error number 4060 also marks the shared
                    // connection as down; every SQL error is logged and the getter returns null.
                    if (ex.Number == 4060)
                        Connection.ConnectionIsDown = true;
                    Converter.WriteToLog(ex);
                    return null;
                }
            }
            // Runs when the value differs or nothing has been loaded yet. The reference is reset
            // to default before rParentID is written, so the foreign-key guard in that setter does
            // not throw; then the new entity is stored. Assigning null clears rParentID, making
            // this a root region.
            set
            {
                Region previousValue = _Region1.Entity;
                if (previousValue != value || !_Region1.HasLoadedOrAssignedValue)
                {
                    if (previousValue != null)
                    {
                        _Region1.Entity = null;
                    }
                    _Region1 = default(EntityRef<Region>);
                    if (value != null)
                    {
                        rParentID = value.rID;
                    }
                    else
                    {
                        rParentID = null;
                    }
                    _Region1.Entity = value;
                }
            }
        }

        #endregion

        #region const

        public static bool Cacheable = true;
        public static bool KeepInSync = false;
        public static bool PreCache = true;

        #endregion

        #region private Fields

        private int _Identity_;
        private Guid _rID;
        private string _rName;
        private Guid? _rParentID;
        private string _rCurrencyFormat;
        private string _rRef;
        private string _rTciAreaCode;
        private EntityRef<Region> _Region1;

        /// <summary>
        /// The four caches below are static and keyed by region rID, so they are shared by every
        /// Region instance. Only the inflation cache is accessed under a lock.
        /// </summary>
        private static readonly Dictionary<Guid, IEnumerable<Inflation>> InflationCache =
            new Dictionary<Guid, IEnumerable<Inflation>>();

        /// <summary>
        /// Region rID → end year → extra bedrooms → rent cap.
        /// </summary>
        private static readonly Dictionary<Guid, Dictionary<short, Dictionary<byte, double>>> _RentCapsCache =
            new Dictionary<Guid, Dictionary<short, Dictionary<byte, double>>>();

        private static readonly Dictionary<Guid, byte> _MaxBedroomsCache = new Dictionary<Guid, byte>();
        /// <summary>
        /// Region rID → extra bedrooms → latest year that has a cap for that count.
        /// </summary>
        private static readonly Dictionary<Guid, Dictionary<byte, short>> _MaxYearCache = new Dictionary<Guid, Dictionary<byte, short>>();

        #endregion
    }

    #endregion

    #region SELCTABLEPRODUCTTYPE

    /// <summary>
    /// Pairs one product type with one region for a selection list. Only assignments after the
    /// first one reach the database, so the value given to the constructor is stored without any
    /// writes.
    /// </summary>
    public class SelectableProductType
    {
        private bool? _selected;

        [XmlIgnore]
        public ProductType Product { get; set; }

        [XmlIgnore]
        public Region Region { get; set; }

        public bool? Selected
        {
            get => _selected;
            set
            {
                // While the previous value is null the new value is only stored. Otherwise true
                // inserts a RegionalProduct row and submits at once, and false or null deletes
                // every row of this product type for this region and submits. Both paths then
                // refresh the two RegionalProducts collections from the database, overwriting
                // current values.
                if (_selected.HasValue)
                {
                    if (value == true)
                    {
                        var regionalProduct = RegionalProduct.Create(Product, Region);
                        Connection.Context.InsertOnSubmit(regionalProduct);
                        Connection.Context.SubmitChanges();
                        Connection.Context.Refresh(RefreshMode.OverwriteCurrentValues, Product.RegionalProducts);
                        Connection.Context.Refresh(RefreshMode.OverwriteCurrentValues, Region.RegionalProducts);
                    }
                    else
                    {
                        foreach (var regionalProduct in Product.RegionalProducts.Where(p => p.Region.rID == Region.rID))
                        {
                            regionalProduct.DeleteOnSubmit(Connection.Context);
                        }
                        Connection.Context.SubmitChanges();
                        Connection.Context.Refresh(RefreshMode.OverwriteCurrentValues, Product.RegionalProducts);
                        Connection.Context.Refresh(RefreshMode.OverwriteCurrentValues, Region.RegionalProducts);
                    }
                }
                _selected = value;
            }
        }

        /// <summary>
        /// False only when the item was given a null selection, which then stays null until set to
        /// a value.
        /// </summary>
        public bool IsSelectable => Selected.HasValue;

        public SelectableProductType(ProductType pt, Region r, bool? selected)
        {
            Product = pt;
            Region = r;
            Selected = selected;
        }
    }

    #endregion

    #region Region PRODUCT

    /// <summary>
    /// Link row saying a product type is allowed in a region. Region.IsAllowed and the product
    /// lists on Region read these rows.
    /// </summary>
    [Table(Name = "dbo.RegionalProducts")]
    public class RegionalProduct : LightBindingDataSource, IDeletable, IScriptUpdate
    {
        #region public Methods

        #region public static Methods

        public static bool Cacheable = true;
        public static bool KeepInSync = false;
        
        #endregion

        #region public override Methods

        /// <summary>
        /// Formats as region id, then a colon, then product type id.
        /// </summary>
        public override string ToString() => string.Format("{0}:{1}", rpRegion, rpProductType);

        #endregion
        #region DB methods

        /// <summary>
        /// Sets only the key columns and does not add the row to any context; the caller inserts
        /// and submits it, as SelectableProductType does.
        /// </summary>
        internal static RegionalProduct Create(ProductType product, Region region)
        {
            return new RegionalProduct
            {
                rpPrimaryKey_ = Guid.NewGuid(),
                rpProductType = product.ptID,
                rpRegion = region.rID
            };
        }

        /// <summary>
        /// Assigns the navigation properties, whose setters also fill rpProductType and rpRegion,
        /// and then queues the insert in the given context without submitting it.
        /// </summary>
        public static RegionalProduct Create(ProductType product, Region region, LandscapeDBDataContext context)
        {
            var result = new RegionalProduct
            {
                rpPrimaryKey_ = Guid.NewGuid(),
                ProductType = product,
                Region = region
            };
            context.InsertOnSubmit(result);
            return result;
        }

        #endregion

        #endregion



        #region IScriptUpdate
        public void ScriptDelete(StringBuilder output)
        {
            output.AppendFormat("\r\nDelete\tdbo.RegionalProducts \r\nwhere\trpPrimaryKey_ = {0}", LandscapeDBDataContext.ToSql(rpPrimaryKey_));
        }

        public void ScriptInsert(StringBuilder output)
        {
            if (OverrideScriptInsert(output))
                return;
            // Same Upsert pattern as Region, calling Upsert_RegionalProducts with the key, product
            // type and region.
            var table = "dbo.RegionalProducts".Substring(4);
            output.AppendFormat("\r\n\tExec Upsert_{0} {1}, {2}, {3}", table, LandscapeDBDataContext.ToSql(rpPrimaryKey_), LandscapeDBDataContext.ToSql(rpProductType), LandscapeDBDataContext.ToSql(rpRegion));
        }

        public void ScriptUpdate(StringBuilder output)
        {
            if (OverrideScriptUpdate(output))
                return;
            // Both foreign keys are written, keyed on rpPrimaryKey_.
            output.AppendFormat("\r\nUpdate\tdbo.RegionalProducts\r\n\tset\t\trpProductType = {0}, rpRegion = {1}\r\n\twhere\trpPrimaryKey_ = {2}", LandscapeDBDataContext.ToSql(rpProductType), LandscapeDBDataContext.ToSql(rpRegion), LandscapeDBDataContext.ToSql(rpPrimaryKey_));
        }
        #endregion

        #region old Base
        private void OnCreated()
        {
            LandscapeDBDataContext.Default.Subscribe(this);
        }

        /// <summary>
        /// References are handled first, then the row itself is queued for deletion in the same
        /// context; nothing is submitted here.
        /// </summary>
        public void DeleteOnSubmit(LandscapeDBDataContext context)
        {
            DeleteReferences(context);
            context.DeleteOnSubmit(this);
        }

        /// <summary>
        /// Copies both foreign keys. Because the setters are used directly, this throws if the
        /// matching navigation reference has already been loaded or assigned.
        /// </summary>
        public override void Update(LightBindingDataSource other)
        {
            var o = (RegionalProduct)other;
            rpProductType = o.rpProductType;
            rpRegion = o.rpRegion;
        }

        public RegionalProduct()
            : this(true)
        {
        }

        /// <summary>
        /// Both references start empty so they load lazily; passing false skips registering with
        /// the default context.
        /// </summary>
        public RegionalProduct(bool subscribeToChanges)
        {
            _Region = default(EntityRef<Region>);
            _ProductType = default(EntityRef<ProductType>);
            if (subscribeToChanges)
            {
                OnCreated();
            }
        }

        public override void Dispose()
        {
            _Region = default(EntityRef<Region>);
            _ProductType = default(EntityRef<ProductType>);
            base.Dispose();
        }

        [PropID(101)]
        [Column(Storage = "_rpPrimaryKey_", DbType = "UniqueIdentifier NOT NULL", IsPrimaryKey = true, UpdateCheck = UpdateCheck.Never)]
        public Guid rpPrimaryKey_
        {
            get => _rpPrimaryKey_;
            set
            {
                if (Converter.IsEquivalentTo((object)_rpPrimaryKey_, (object)value))
                    return;
                _rpPrimaryKey_ = value;
                OnChange(101, value);
            }
        }


        [PropID(102)]
        [Column(Storage = "_rpProductType", DbType = "UniqueIdentifier NOT NULL", CanBeNull = false)]
        public Guid rpProductType
        {
            get => _rpProductType;
            set
            {
                if (Converter.IsEquivalentTo((object)_rpProductType, (object)value))
                    return;
                // Locked once ProductType has been loaded or assigned; change the link through the
                // ProductType property instead.
                if (_ProductType.HasLoadedOrAssignedValue)
                    throw new ForeignKeyReferenceAlreadyHasValueException();
                _rpProductType = value;
                OnChange(102, value);
            }
        }

        [PropID(103)]
        [Column(Storage = "_rpRegion", DbType = "UniqueIdentifier NOT NULL", CanBeNull = false)]
        public Guid rpRegion
        {
            get => _rpRegion;
            set
            {
                if (Converter.IsEquivalentTo((object)_rpRegion, (object)value))
                    return;
                // Locked once Region has been loaded or assigned; change the link through the
                // Region property instead.
                if (_Region.HasLoadedOrAssignedValue)
                    throw new ForeignKeyReferenceAlreadyHasValueException();
                _rpRegion = value;
                OnChange(103, value);
            }
        }

        /// <summary>
        /// Loads the region from the default context by rpRegion on first read. A SqlException is
        /// logged and yields null, and error 4060 also marks the connection as down.
        /// </summary>
        [Association(Name = "Region_RegionalProduct", Storage = "_Region", ThisKey = "rpRegion", OtherKey = "rID", IsForeignKey = true)]
        [XmlIgnore]
        public Region Region
        {
            get
            {
                try
                {
                    if (!_Region.HasLoadedOrAssignedValue)
                    {
                        _Region.Entity = LandscapeDBDataContext.Default.Regions[rpRegion].First();
                    }
                    return _Region.Entity;
                }
                catch (SqlException ex)
                {
                    if (ex.Number == 4060)
                        Connection.ConnectionIsDown = true;
                    Converter.WriteToLog(ex);
                    return null;
                }
            }
            // The reference is reset before rpRegion is written so the key guard does not throw.
            // Because the column is not nullable, assigning null writes Guid.Empty instead of a
            // null key.
            set
            {
                Region previousValue = _Region.Entity;
                if ((previousValue != value) ||
                        (_Region.HasLoadedOrAssignedValue == false))
                {
                    if ((previousValue != null))
                    {
                        _Region.Entity = null;
                    }
                    _Region = default(EntityRef<Region>);
                    if ((value != null))
                    {
                        rpRegion = value.rID;
                    }
                    else
                    {
                        rpRegion = default(Guid);
                    }
                    _Region.Entity = value;
                }
            }
        }

        /// <summary>
        /// Same lazy loading and error handling as Region, resolving the product type by
        /// rpProductType.
        /// </summary>
        [Association(Name = "ProductType_RegionalProduct", Storage = "_ProductType", ThisKey = "rpProductType", OtherKey = "ptID", IsForeignKey = true)]
        [XmlIgnore]
        public ProductType ProductType
        {
            get
            {
                try
                {
                    if (!_ProductType.HasLoadedOrAssignedValue)
                    {
                        _ProductType.Entity = LandscapeDBDataContext.Default.ProductTypes[rpProductType].First();
                    }
                    return _ProductType.Entity;
                }
                catch (SqlException ex)
                {
                    if (ex.Number == 4060)
                        Connection.ConnectionIsDown = true;
                    Converter.WriteToLog(ex);
                    return null;
                }
            }
            // Mirrors the Region setter: the reference is reset, the key is written (Guid.Empty
            // for null), and then the new entity is stored.
            set
            {
                ProductType previousValue = _ProductType.Entity;
                if ((previousValue != value) ||
                        (_ProductType.HasLoadedOrAssignedValue == false))
                {
                    if ((previousValue != null))
                    {
                        _ProductType.Entity = null;
                    }
                    _ProductType = default(EntityRef<ProductType>);
                    if ((value != null))
                    {
                        rpProductType = value.ptID;
                    }
                    else
                    {
                        rpProductType = default(Guid);
                    }
                    _ProductType.Entity = value;
                }
            }
        }

        #region private Fields

        private Guid _rpPrimaryKey_;

        private Guid _rpProductType;

        private Guid _rpRegion;

        private EntityRef<Region> _Region;

        private EntityRef<ProductType> _ProductType;

        #endregion

        #endregion
    }

    #endregion
}
