/*
 * Exposes application settings as properties that lazily read each value through the abstract
 * GetGlobal lookup and then cache it. The caches are static nullable fields, so a loaded or
 * assigned value is shared by every instance and every subclass in the process, and whichever
 * instance reads a property first decides its value. A null field means not yet loaded. The first
 * get calls GetGlobal with a key, a default and a setIfMissing flag, stores the result, and later
 * gets return the cached value without another lookup. Setters write the cache directly and never
 * call GetGlobal.
 */
namespace ConfigurationSettings {
    public abstract class ConfigurationBase {
        /// <summary>
        /// Value-type caches are nullable so that null can mean not yet loaded. Once a getter
        /// stores a GetGlobal result the field stays non-null, because setters take a plain bool,
        /// int or decimal and cannot reset it to null.
        /// </summary>
        private static bool? _usePRA;
        private static bool? _useTCI;
        private static int? _tciOfficialAdjPoints;
        private static decimal? _internalAnnualTCIRentMultiplierIncrease;
        private static decimal? _officialAnnualTCIRentMultiplierIncrease;
        private static decimal? _tciRentWeeksPerYear;
        private static decimal? _lhaRentWeeks;
        private static decimal? _maxIRR;
        private static int? _maxColumns;
        /// <summary>
        /// String caches also use null as the not-loaded marker. Assigning null through a setter,
        /// or getting null back from GetGlobal, leaves the field null, and the next get calls
        /// GetGlobal again.
        /// </summary>
        private static string _minimumClientVersion;
        private static bool? _addAssetValueToRollingNPV;
        private static bool? _rentStartsAtFirstHandover;
        private static bool? _initialSaleAtFirstHandover;
        private static bool? _useSiteTenureForDepreciation;
        private static bool? _allowPositiveInterest;

        /// <summary>
        /// Public so other code can use the same key string that DisableBRMALookup passes to
        /// GetGlobal.
        /// </summary>
        public const string DISABLE_BRMA_LOOKUP = "DisableBRMALookup";
        private static bool? _disableBRMALookup;
        private static string _sharedGeographyDatabase;
        private static string _sgdBaseUrl;
        private static string _proxyServer;
        private static bool? _showAllLoans;
        private static bool? _customisableLoans;
        private static bool? _warnOnSaveEmpty;
        private static string _firstSaleMiletone;
        private static string _lastSaleMilestone;
        private static string _cashflowStartMilestone;
        private static string _practicalCompletionMilestone;
        private static string _exchangeOfContractsMilestone;
        private static string _legalCompletionMilestone;
        private static string _startOnSiteMilestone;
        private static string _firstHandoverMilestone;
        private static string _retentionMilestone;
        private static bool? _showMaturityLoan;
        private static string _landSubsidyName;
        private static string _conversionFundName;
        private static string _hcGrantName;
        private static string _laGrantName;
        private static string _rcgfGrantName;
        private static string _otherGrantName;
        private static string _scottishSubsidyName;
        private static bool? _useSalesPerMonthForRentList;
        private static bool? _useRealIRRForTarget;
        private static bool? _ignoreSalesMarginForEnglishSchemes;
        private static bool? _ignoreSalesMarginForScottishSchemes;
        private static string _financialYearStartMonth;
        private static int? _maxDevelopmentMonths;
        private static bool? _automaticallyChooseRentHandoverInflation;
        private static bool? _developmentCostsOccurAtStartOfMonth;


        /// <summary>
        /// Subclasses implement this to fetch the setting stored under key, with defaultValue for
        /// when none exists. Each getter calls it on its first read, and again only while its
        /// cached field is still null. The setIfMissing flag is passed through unchanged and its
        /// effect depends on the subclass; OfflineConfiguration ignores it and returns the default.
        /// </summary>
        protected abstract T GetGlobal<T>(string key, T defaultValue, bool setIfMissing);

        public bool UsePRA {
            // The assignment inside ?? both stores and yields the loaded value, so
            // GetValueOrDefault only unwraps it. With the default false, a missing setting reads
            // as false. Every bool, int and decimal property below follows this pattern.
            get { return (_usePRA ?? (_usePRA = GetGlobal("UsePRA", false, true))).GetValueOrDefault(); }
            // The setter replaces the shared cache for all instances at once; the new value is not
            // passed back through GetGlobal.
            set { _usePRA = value; }
        }

        public bool UseTCI {
            get { return (_useTCI ?? (_useTCI = GetGlobal("UseTCI", false, true))).GetValueOrDefault(); }
            set { _useTCI = value; }
        }

        public int TCIOfficialAdjPoints {
            get {
                // The GetGlobal key is spaced text that differs from the property name, so stored
                // settings are found under that text, not under TCIOfficialAdjPoints.
                return (_tciOfficialAdjPoints
                    ??
                    (_tciOfficialAdjPoints =
                        GetGlobal("TCI Official Adj Points", 6,
                            true))).GetValueOrDefault();
            }
            set { _tciOfficialAdjPoints = value; }
        }

        public decimal InternalAnnualTCIRentMultiplierIncrease {
            get {
                // The m suffix makes the default a decimal, so T is inferred as decimal and the
                // result fits the decimal? field.
                return (_internalAnnualTCIRentMultiplierIncrease
                    ??
                    (_internalAnnualTCIRentMultiplierIncrease = GetGlobal("TCI Internal Rent Increase", 0.03m, true))
                    ).GetValueOrDefault();
            }
            set { _internalAnnualTCIRentMultiplierIncrease = value; }
        }

        public decimal OfficialAnnualTCIRentMultiplierIncrease {
            get {
                return
                    (_officialAnnualTCIRentMultiplierIncrease
                        ??
                        (_officialAnnualTCIRentMultiplierIncrease =
                            GetGlobal("TCI Official Rent Increase", 0.01m,
                                true))).GetValueOrDefault();
            }
            set { _officialAnnualTCIRentMultiplierIncrease = value; }
        }

        public decimal TCIRentWeeksPerYear {
            get {
                return (_tciRentWeeksPerYear
                    ??
                    (_tciRentWeeksPerYear = GetGlobal("TCI Rent Weeks per year", 52m, true))).GetValueOrDefault();
            }
            set { _tciRentWeeksPerYear = value; }
        }

        public decimal LHARentWeeks {
            get {
                return (_lhaRentWeeks
                    ??
                    (_lhaRentWeeks =
                        GetGlobal("LHA Rent Weeks", 52.14m,
                            true))).GetValueOrDefault();
            }
            set { _lhaRentWeeks = value; }
        }

        public decimal MaxIRR {
            get {
                return (_maxIRR ?? (_maxIRR = GetGlobal("MaxIRR", 100.0m,
                    true))).GetValueOrDefault();
            }
            set { _maxIRR = value; }
        }

        public int MaxColumns {
            get {
                // Passes false for setIfMissing, unlike most properties here. When the lookup
                // falls back to the default, 0 is cached and returned.
                return (_maxColumns ??
                    (_maxColumns = GetGlobal("MaxColumns", 0, false))).GetValueOrDefault();
            }
            set { _maxColumns = value; }
        }

        public string MinimumClientVersion {
            // A null result from GetGlobal is not cached, so each read repeats the lookup until a
            // non-null string arrives.
            get { return _minimumClientVersion ?? (_minimumClientVersion = GetGlobal("MinimumClientVersion", "19.0.0", true)); }
            set { _minimumClientVersion = value; }
        }

        public bool AddAssetValueToRollingNPV {
            get {
                return
                    (_addAssetValueToRollingNPV
                        ??
                        (_addAssetValueToRollingNPV =
                            GetGlobal("AddAssetValueToRollingNPV", false,
                                true))).GetValueOrDefault();
            }
            set { _addAssetValueToRollingNPV = value; }
        }

        public bool RentStartsAtFirstHandover {
            get {
                return (_rentStartsAtFirstHandover
                    ??
                    (_rentStartsAtFirstHandover = GetGlobal("RentStartsAtFirstHandover",
                        true,
                        true))).GetValueOrDefault();
            }
            set { _rentStartsAtFirstHandover = value; }
        }

        public bool InitialSaleAtFirstHandover {
            get {
                // Defaults to true, as RentStartsAtFirstHandover does, so with nothing stored both
                // read true while most other flags here read false.
                return (_initialSaleAtFirstHandover
                    ??
                    (_initialSaleAtFirstHandover = GetGlobal("InitialSaleAtFirstHandover",
                        true,
                        true))).GetValueOrDefault();
            }
            set { _initialSaleAtFirstHandover = value; }
        }

        public bool UseSiteTenureForDepreciation {
            get {
                return (_useSiteTenureForDepreciation
                    ??
                    (_useSiteTenureForDepreciation =
                        GetGlobal("Use Site Tenure For Depreciation", false,
                            true))).GetValueOrDefault();
            }
            set { _useSiteTenureForDepreciation = value; }
        }

        public bool AllowPositiveInterest {
            get {
                return (_allowPositiveInterest
                    ??
                    (_allowPositiveInterest = GetGlobal("Enable positive interest on phased schemes",
                        false,
                        true))).GetValueOrDefault();
            }
            set { _allowPositiveInterest = value; }
        }

        public bool DisableBRMALookup {
            get {
                // Uses the public constant as its key and, like MaxColumns, passes false for
                // setIfMissing.
                return (_disableBRMALookup
                    ??
                    (_disableBRMALookup = GetGlobal(DISABLE_BRMA_LOOKUP,
                        false,
                        false))).GetValueOrDefault();
            }
            set { _disableBRMALookup = value; }
        }

        public string SharedGeographyDatabase {
            get {
                // SGDBaseUrl reads this property as its own default, so it can be loaded and
                // cached as a side effect of reading SGDBaseUrl.
                return _sharedGeographyDatabase ??
                    (_sharedGeographyDatabase = GetGlobal("Shared geography database", "https://geography.example/",
                        true));
            }
            set { _sharedGeographyDatabase = value; }
        }

        public string SGDBaseUrl {
            // The default is the current SharedGeographyDatabase value, so the first read may also
            // trigger and cache that property's lookup. A later change to SharedGeographyDatabase
            // does not alter an SGDBaseUrl value that is already cached.
            get { return _sgdBaseUrl ?? (_sgdBaseUrl = GetGlobal("SGDBaseUrl", SharedGeographyDatabase, false)); }
            set { _sgdBaseUrl = value; }
        }

        public string ProxyServer {
            // Like SGDBaseUrl, passes false for setIfMissing. The result is cached like any other
            // non-null string.
            get { return _proxyServer ?? (_proxyServer = GetGlobal("Proxy Server", "", false)); }
            set { _proxyServer = value; }
        }

        public bool ShowAllLoans {
            get {
                return (_showAllLoans ??
                    (_showAllLoans =
                        GetGlobal("Show All Loans", false, true))).GetValueOrDefault();
            }
            set { _showAllLoans = value; }
        }

        public bool CustomisableLoans {
            get {
                return (_customisableLoans
                    ??
                    (_customisableLoans = GetGlobal("Customisable Loans", false,
                        true))).GetValueOrDefault();
            }
            set { _customisableLoans = value; }
        }

        public bool WarnOnSaveEmpty {
            get {
                return (_warnOnSaveEmpty ??
                    (_warnOnSaveEmpty = GetGlobal("Warn on save empty", false,
                        true))).GetValueOrDefault();
            }
            set { _warnOnSaveEmpty = value; }
        }

        public string FirstSaleMiletone {
            get {
                // FirstSaleMiletone is spelled as declared, and callers, including
                // OfflineConfiguration.SetGlobal, must use that spelling. Each milestone property
                // caches a code string under its own key, and the defaults are passed through as
                // given.
                return _firstSaleMiletone ?? (_firstSaleMiletone = GetGlobal<string>("First Sale Milestone", "FS", true));
            }
            set { _firstSaleMiletone = value; }
        }

        public string LastSaleMilestone {
            get {
                return _lastSaleMilestone ??
                    (_lastSaleMilestone = GetGlobal<string>("Last Sale Milestone", "LS", true));
            }
            set { _lastSaleMilestone = value; }
        }

        public string CashflowStartMilestone {
            get {
                return _cashflowStartMilestone ??
                    (_cashflowStartMilestone = GetGlobal<string>("Cashflow Start Milestone", "CS",
                        true));
            }
            set { _cashflowStartMilestone = value; }
        }

        public string PracticalCompletionMilestone {
            get {
                return _practicalCompletionMilestone ??
                    (_practicalCompletionMilestone =
                        GetGlobal<string>("Practical Completion Milestone", "PC", true));
            }
            set { _practicalCompletionMilestone = value; }
        }

        public string ExchangeOfContractsMilestone {
            get {
                return _exchangeOfContractsMilestone ??
                    (_exchangeOfContractsMilestone =
                        GetGlobal<string>("Exchange of Contracts Milestone", "EoC", true));
            }
            set { _exchangeOfContractsMilestone = value; }
        }

        public string LegalCompletionMilestone {
            get {
                return _legalCompletionMilestone ??
                    (_legalCompletionMilestone = GetGlobal<string>("Legal Completion Milestone", "LCL",
                        true));
            }
            set { _legalCompletionMilestone = value; }
        }

        public string StartOnSiteMilestone {
            get {
                return _startOnSiteMilestone ??
                    (_startOnSiteMilestone = GetGlobal<string>("Start on Site Milestone", "SoS",
                        true));
            }
            set { _startOnSiteMilestone = value; }
        }

        public string FirstHandoverMilestone {
            get {
                return _firstHandoverMilestone ??
                    (_firstHandoverMilestone = GetGlobal<string>("First Handover Milestone", "FH",
                        true));
            }
            set { _firstHandoverMilestone = value; }
        }

        public string RetentionMilestone {
            get {
                return _retentionMilestone ??
                    (_retentionMilestone = GetGlobal<string>("Retention Milestone", "R", true));
            }
            set { _retentionMilestone = value; }
        }

        public bool ShowMaturityLoan {
            get {
                return (_showMaturityLoan ?? (_showMaturityLoan = GetGlobal("Show Maturity Loan", false,
                    true))).GetValueOrDefault();
            }
            set { _showMaturityLoan = value; }
        }

        public string LandSubsidyName {
            get {
                return _landSubsidyName ??
                    (_landSubsidyName = GetGlobal<string>("Land Subsidy Name", "Land Subsidy", true));
            }
            set { _landSubsidyName = value; }
        }

        public string ConversionFundName {
            get {
                return _conversionFundName ??
                    (_conversionFundName = GetGlobal<string>("Conversion Fund Name", "Conversion Fund",
                        true));
            }
            set { _conversionFundName = value; }
        }

        public string HCGrantName {
            get {
                // The key is "HC Grant Name" while the default is a separate short string. Only
                // the key decides which stored setting is read.
                return _hcGrantName ??
                    (_hcGrantName = GetGlobal<string>("HC Grant Name", "HCA", true));
            }
            set { _hcGrantName = value; }
        }

        public string LAGrantName {
            get {
                return _laGrantName ?? (_laGrantName = GetGlobal<string>("LA Grant Name", "LA", true));
            }
            set { _laGrantName = value; }
        }

        public string RCGFGrantName {
            get {
                return _rcgfGrantName ??
                    (_rcgfGrantName = GetGlobal<string>("RCGF Grant Name", "RCGF", true));
            }
            set { _rcgfGrantName = value; }
        }

        public string OtherGrantName {
            get {
                // The key "Other Public Subsidy Name" does not follow the property name
                // OtherGrantName, so stored settings must use the key text.
                return _otherGrantName ??
                    (_otherGrantName = GetGlobal<string>("Other Public Subsidy Name", "Other", true));
            }
            set { _otherGrantName = value; }
        }

        public string ScottishSubsidyName {
            get {
                return _scottishSubsidyName ??
                    (_scottishSubsidyName = GetGlobal<string>("Scottish Subsidy Name", "Scottish subsidy",
                        true));
            }
            set { _scottishSubsidyName = value; }
        }

        public bool UseSalesPerMonthForRentList {
            get {
                // The key is phrased as a question and is passed to GetGlobal exactly as written,
                // question mark included.
                return (_useSalesPerMonthForRentList
                    ??
                    (_useSalesPerMonthForRentList =
                        GetGlobal("Sales per Month affects year 1 rent?", true,
                            true))).GetValueOrDefault();
            }
            set { _useSalesPerMonthForRentList = value; }
        }

        public bool UseRealIRRForTarget {
            get {
                return (_useRealIRRForTarget
                    ??
                    (_useRealIRRForTarget = GetGlobal("Use Real IRR for Targets?", true,
                        true))).GetValueOrDefault();
            }
            set { _useRealIRRForTarget = value; }
        }

        public bool IgnoreSalesMarginForEnglishSchemes {
            get {
                // The English and Scottish variants have opposite defaults, so with nothing stored
                // this property reads false and IgnoreSalesMarginForScottishSchemes reads true.
                return (_ignoreSalesMarginForEnglishSchemes
                    ??
                    (_ignoreSalesMarginForEnglishSchemes =
                        GetGlobal("Ignore sales margin for SE England", false, true))).GetValueOrDefault();
            }
            set { _ignoreSalesMarginForEnglishSchemes = value; }
        }

        public bool IgnoreSalesMarginForScottishSchemes {
            get {
                // Defaults to true, unlike the English variant above.
                return (_ignoreSalesMarginForScottishSchemes
                    ??
                    (_ignoreSalesMarginForScottishSchemes =
                        GetGlobal("Ignore sales margin for SE Scotland", true, true))).GetValueOrDefault();
            }
            set { _ignoreSalesMarginForScottishSchemes = value; }
        }

        public string FinancialYearStartMonth {
            get {
                // Returned as the stored text; this class does not parse or check the month name.
                return _financialYearStartMonth ??
                    (_financialYearStartMonth = GetGlobal("Financial Year Start Month",
                        "April",
                        true));
            }
            set { _financialYearStartMonth = value; }
        }

        /// <summary>
        /// Unlike the other getters, this one checks its value after loading and again on every
        /// read.
        /// </summary>
        public int MaxDevelopmentMonths {
            get {
                // Loads once, like the other properties. GetGlobal returns an int here, so the
                // field is non-null afterwards and .Value below cannot throw.
                if (_maxDevelopmentMonths == null) {
                    _maxDevelopmentMonths = GetGlobal("MaxDevelopmentMonths", 120, true);
                }
                // Zero is kept, but any other value under 24, negatives included, is replaced by
                // 120 and cached. So stored 12 reads 120, stored 0 reads 0, and stored 36 reads
                // 36. Because the check runs on every read, a value under 24 assigned through the
                // setter is also turned into 120 on the next get.
                if (_maxDevelopmentMonths != 0 && _maxDevelopmentMonths < 24) {
                    _maxDevelopmentMonths = 120;
                }
                // Returns the value held in the shared field, corrected if needed, so every
                // instance sees the same result.
                return _maxDevelopmentMonths.Value;
            }
            // Stores the value unchecked; the getter applies the under-24 rule later.
            set { _maxDevelopmentMonths = value; }
        }

        public bool AutomaticallyChooseRentHandoverInflation {
            get {
                return (_automaticallyChooseRentHandoverInflation ??
                    (_automaticallyChooseRentHandoverInflation =
                        GetGlobal("Automatically choose rent handover inflation", false,
                            true))).GetValueOrDefault();
            }
            set { _automaticallyChooseRentHandoverInflation = value; }
        }

        public bool DevelopmentCostsOccurAtStartOfMonth {
            get {
                return
                    (_developmentCostsOccurAtStartOfMonth
                        ?? (_developmentCostsOccurAtStartOfMonth = GetGlobal("Development Costs Occur At Start Of Month",
                            false,
                            true))).GetValueOrDefault();
            }
            set { _developmentCostsOccurAtStartOfMonth = value; }
        }
    }
}
