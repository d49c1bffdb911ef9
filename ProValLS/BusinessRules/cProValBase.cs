using System.Linq;
using System.Collections.Generic;
using DRABETRO.BL.Core;
using System.Text;
using System.Reflection;
using System;
using SelleRia;
using Interfaces;
using LandscapeHelper;

namespace ProValLS.BusinessRules
{
    public class cProValBase : CalculatorBase
    {
        /// <summary>
        /// Each thread gets its own builder, so GetChecksum can reuse one without locking. A
        /// ThreadStatic field is not initialised per thread, which is why the getter creates it
        /// lazily.
        /// </summary>
        [ThreadStatic]
        static protected StringBuilder _threadSafeStringBuilder = null;
        static private StringBuilder threadSafeStringBuilder
        {
            get
            {
                if (_threadSafeStringBuilder == null)
                {
                    _threadSafeStringBuilder = new StringBuilder();
                }
                return _threadSafeStringBuilder;
            }
        }

        /// <summary>
        /// Runs and action that would cause a debug break if a non-critical exception is raised, Useful for calculating display values if exceptions are expected for some values
        /// </summary>
        /// <param name="action"></param>
        /// <returns></returns>
        protected bool TryBreak(Action action)
        {
            // Every exception is caught and handed to DebugOnlyBase.Break. The caller only sees
            // false, and the exception does not propagate.
            try
            {
                action();
                return true;
            }
            catch (Exception e)
            {
                DebugOnlyBase.Break(e);
                return false;
            }
        }

        #region Static Collections
        /// <summary>
        /// A collection of questions keyed off the fully qualified header.property
        /// </summary>
        public static NullValueDictionary<string, IQuestion> AllQuestionData = new NullValueDictionary<string, IQuestion>();

        /// <summary>
        /// A collection of all recognised organisations, used by RSL
        /// </summary>
        public static List<string> AllOrganisations = new List<string>();

        /// <summary>
        /// A collection of all recognised scheme templates with their guid and filename, used by CP+
        /// </summary>
        public static NullValueDictionary<Guid, string> AllTemplates = new NullValueDictionary<Guid, string>();

        /// <summary>
        /// A collection of all recognised Product Types
        /// </summary>
        public static NullValueDictionary<string, IProductType> AllProductData = new NullValueDictionary<string, IProductType>();

        /// <summary>
        /// A collection of all recognised local authorities
        /// </summary>
        public static NullValueDictionary<Guid, ILocalAuthority> AllLocalAuthorityData = new NullValueDictionary<Guid, ILocalAuthority>();

        /// <summary>
        /// A collection of all recognised summary items (used by non-profit apps to calculate various costs)
        /// </summary>
        public static NullValueDictionary<Guid, ISummaryItem> AllSummaryItems = new NullValueDictionary<Guid, ISummaryItem>();

        /// <summary>
        /// A collection of all recognized scenarios for converting data from one product type to anopther
        /// </summary>
        public static NullValueDictionary<string, IScenario> AllScenarios = new NullValueDictionary<string, IScenario>();

        /// <summary>
        /// A collection of all recognised Benchmarks
        /// </summary>
        public static NullValueDictionary<Guid, IBenchmark> AllBenchmarks = new NullValueDictionary<Guid, IBenchmark>();

        /// <summary>
        /// A collection of all recognised TCI OnCosts data
        /// </summary>
        public static NullValueDictionary<Guid, ITCIOnCost> AllTCIOnCosts = new NullValueDictionary<Guid, ITCIOnCost>();

        /// <summary>
        /// A collection of all recognised TCIUnitCosts data
        /// </summary>
        public static NullValueDictionary<Guid, ITCIUnitCost> AllTCIUnitCosts = new NullValueDictionary<Guid, ITCIUnitCost>();

        /// <summary>
        /// A collection of all recognised TCIGrantRates data
        /// </summary>
        public static NullValueDictionary<Guid, ITCIGrantRate> AllTCIGrantRates = new NullValueDictionary<Guid, ITCIGrantRate>();

        /// <summary>
        /// A collection of all recognised TCIRentMultipliers Indices
        /// </summary>
        public static NullValueDictionary<Guid, ITCIRentMultiplier> AllTCIRentMultipliers = new NullValueDictionary<Guid, ITCIRentMultiplier>();

        /// <summary>
        /// A collection of all recognised MultiplierGroup Indices
        /// </summary>
        public static NullValueDictionary<Guid, IMultiplierGroup> AllMultiplierGroups = new NullValueDictionary<Guid, IMultiplierGroup>();

        /// <summary>
        /// A collection of all recognised TCIMultiplier Indices
        /// </summary>
        public static NullValueDictionary<Guid, ITCIMultiplier> AllTCIMultipliers = new NullValueDictionary<Guid, ITCIMultiplier>();

        /// <summary>
        /// A collection of all recognized Rent Points for Affordable rent calculation in NPV Category
        /// </summary>
        public static NullValueDictionary<Guid, IRentPoint> AllRentPoints = new NullValueDictionary<Guid, IRentPoint>();

        /// <summary>
        /// A collection of all recognized Size Points for Affordable rent calculation in NPV Category
        /// </summary>
        public static NullValueDictionary<Guid, ISizePoint> AllSizePoints = new NullValueDictionary<Guid, ISizePoint>();

        /// <summary>
        /// A collection of all recognized Point Groups for Affordable rent calculation in NPV Category
        /// </summary>
        public static NullValueDictionary<Guid, IPointGroup> AllPointGroups = new NullValueDictionary<Guid, IPointGroup>();

        /// <summary>
        /// A collection of all recognized SOP codes for cWorkCost answers.
        /// Populated by the SDK
        /// </summary>
        public static List<DisplayString> AccountCodeList = new List<DisplayString>();

        /// <summary>
        /// A dictionary of inflation to add to rents each year. Keyed on year, value is % inflation.
        /// For exemption status denoted, these values will have been altered from their default values (1.008, 1.004, -0.01) for the relevant years
        /// </summary>
        public static DefaultValueDictionary<int, double?> TargetRentInflations = new DefaultValueDictionary<int, double?>(null);

        /// <summary>
        /// A dictonary of adjusted inflation to be applied to LHA, that takes into account LHA being capped at -1% regardless of the assumed future inflation
        /// </summary>
        public static DefaultValueDictionary<int, double?> PartiallyExemptTargetRentInflations = new DefaultValueDictionary<int, double?>(null);

        /// <summary>
        /// A dictionary of adjusted inflation to be applied to rents that are LHA exempt so will not have the negative deflationary year included in their inflation.
        /// The option of using the higher value is variable based on bill of affairs exemption. So we have to pass that in import inflation for display. Raw inflation is just stored
        /// </summary>
        public static DefaultValueDictionary<int, double?> ExemptTargetRentInflations = new DefaultValueDictionary<int, double?>(null);

        /// <summary>
        /// Local Housing Allowance Inflation by year
        /// </summary>
        public static NullValueDictionary<int, ILHAInflation> LHAInflations = new NullValueDictionary<int, ILHAInflation>();

        /// <summary>
        /// A collection of curve data for depreciation
        /// </summary>
        public static NullValueDictionary<string, ICurve> AllCurveData = new NullValueDictionary<string, ICurve>();

        /// <summary>
        /// A collection of depreciation elements relevant for depreciation
        /// </summary>
        public static NullValueDictionary<string, IDepreciationSet> AllDepreciationData = new NullValueDictionary<string, IDepreciationSet>();

        /// <summary>
        /// A collection of life cycle costs, for carbon estimates
        /// </summary>
        public static NullValueDictionary<string, ILifeCycleCost> AllLifeCycleCostData = new NullValueDictionary<string, ILifeCycleCost>();

        /// <summary>
        /// A collecion of subsidy sources
        /// </summary>
        public static NullValueDictionary<string, ISubsidySource> AllSubsidySources = new NullValueDictionary<string, ISubsidySource>();

        static bool _referenceDataLoaded;

        /// <summary>
        /// Fills the collections above from the database of the session, once, before the first appraisal is read
        /// (without a database the appraisal's own copies fill them: OriginalCurves, OriginalLifeCycleCosts), and
        /// gives the rules their settings (the database's globals, else the defaults).
        /// </summary>
        internal static void LoadReferenceData()
        {
            var context = Landscape.Data.Connection.Context;
            // The configuration is chosen before the loaded check, so sessions without a database
            // still get the offline settings. It is only set when none exists yet.
            if (cAppraisalSharedProperies.Configuration == null)
                cAppraisalSharedProperies.Configuration = context == null ? new ConfigurationSettings.OfflineConfiguration() : (ConfigurationSettings.ConfigurationBase)new ConfigurationSettings.DatabaseConfiguration();
            // The flag is only set once a context exists. A call made without one is not
            // remembered, so a later call with a database still loads.
            if (_referenceDataLoaded || context == null)
                return;
            // The flag is set before the tables are read, so no later call reads them again, even
            // if reading stops part-way.
            _referenceDataLoaded = true;
            // Keys come from names or ids. Rows sharing a key overwrite one another, and the last
            // one read wins.
            foreach (var i in context.ProductTypes) AllProductData[i.ptName] = i;
            foreach (var i in context.LocalAuthorities) AllLocalAuthorityData[i.laID] = i;
            foreach (var i in context.KeyOutputs) AllBenchmarks[i.koID] = i;
            foreach (var i in context.AppraisalQuestions) AllQuestionData[i.aqFqName] = i;
            foreach (var i in context.SensitivityScenarios) AllScenarios[i.ssName] = i;
            foreach (var i in context.GetTable<Landscape.Data.SummaryItem>()) AllSummaryItems[i.siID] = i;
            // Only default appraisals that are not deleted become templates, keyed by id with the
            // name as value.
            foreach (var i in context.Appraisals.Where(a => a.aIsDefault && !a.aDeleted)) AllTemplates[i.aID] = i.aName;
            // This is a list, not a dictionary, so names are appended as read and duplicates are
            // kept.
            AllOrganisations.AddRange(context.Organisations.Select(o => o.oName));
            foreach (var i in context.Curves) AllCurveData[i.cName] = i;
            foreach (var i in context.LifeCycleCosts) AllLifeCycleCostData[i.Key] = i;
            foreach (var i in context.DepreciationSets) AllDepreciationData[i.dsName] = i;
            foreach (var i in context.SubsidySources) AllSubsidySources[i.ssName] = i;
            foreach (var i in context.MultiplierGroups) AllMultiplierGroups[i.mgID] = i;
            foreach (var i in context.PointGroups) AllPointGroups[i.pgID] = i;
            foreach (var i in context.GetTable<Landscape.Data.TCIMultiplier>()) AllTCIMultipliers[i.tmID] = i;
            foreach (var i in context.GetTable<Landscape.Data.Points>()) AllRentPoints[i.pID] = i;
            foreach (var i in context.GetTable<Landscape.Data.SizePoint>()) AllSizePoints[i.spID] = i;
            foreach (var i in context.GetTable<Landscape.Data.TCIUnitCost>()) AllTCIUnitCosts[i.tucID] = i;
            foreach (var i in context.GetTable<Landscape.Data.TCIOnCost>()) AllTCIOnCosts[i.tocID] = i;
            foreach (var i in context.GetTable<Landscape.Data.TCIGrantRate>()) AllTCIGrantRates[i.tgrID] = i;
            foreach (var i in context.GetTable<Landscape.Data.TCIRentMultiplier>()) AllTCIRentMultipliers[i.trmID] = i;
            // Keyed by the start year of each row.
            foreach (var i in context.GetTable<Landscape.Data.LHAInflation>()) LHAInflations[i.liYearStart] = i;
            // Enumerable.Max inside SetupTargetRentInflation throws on an empty sequence. The
            // setup is therefore skipped when the table has no rows, and the rent inflation
            // dictionaries keep their null defaults.
            if (context.Inflations.Any())
                SetupTargetRentInflation(context.Inflations.ToList(), Landscape.Data.Inflation.AssumedFutureInflation);
        }

        #endregion
        public cProValBase(ICalculator parent, int propID, CalculationWorker calculationWorker = null, Dictionary<int, object> attributes = null) : this(parent, null, propID, calculationWorker, attributes)
        { }
        /// <summary>
        /// Held per instance, so each object builds its own cache.
        /// </summary>
        Dictionary<string, QuestionTypes> _questionTypeCache = new Dictionary<string, QuestionTypes>();



        public cProValBase(ICalculator parent, PropertyInfo parentProperty, int propID, CalculationWorker calculationWorker = null,
        Dictionary<int, object> attributes = null) : base(parent, parentProperty, propID, calculationWorker, attributes)
        { }

        /// <summary>
        /// Call once per cash flow row, with the same ref variables, to accumulate results. A
        /// missing cover counts as meeting the target, and metYears counts only years up to
        /// discountPeriod. With target 1.2, covers 1.5, 1.1 and none for years 1 to 3, and
        /// discountPeriod 2, firstMet is 1 and metYears is 1. If minCover started above 1.1 and the
        /// year 2 loan exceeds 1, minCover becomes 1.1 with minYear 2.
        /// </summary>
        static protected void GetInterestCoverDataForYear(decimal target, ref int metYears, ref int? firstMet, ref decimal minCover, ref int minYear, Interfaces.ILTCFItem item, int discountPeriod)
        {
            decimal? cover = item.GetInterestCover();
            byte year = item.GetYear();
            if (year <= 0) //don't affect results for period 0 column
                return;

            if (!cover.HasValue || cover >= target)
            {
                if ((!firstMet.HasValue) && ((decimal)minYear < decimal.MaxValue))
                    firstMet = year;
                if (year <= discountPeriod)
                    metYears++;
            }

            // A null cover compares false with <, so cover.Value is only read when a value exists.
            // Only years within discountPeriod with a closing loan above 1 either way can set the
            // minimum.
            if ((year <= discountPeriod) && (cover < minCover) && Math.Abs(item.GetClosingLoan()) > 1) //exclude records with only loan fees left to pay off
            {
                minYear = year;
                minCover = cover.Value;
            }
        }

        #region Consolidation Shim
        public override void AfterDeserialize()
        {
            base.AfterDeserialize();
        }

        #endregion

        #region Overrides

        protected override void Serialize_AddMoreAttributes(DRABETRO_XmlWriter writer)
        {
            base.Serialize_AddMoreAttributes(writer);
        }
        #endregion

        #region Helpers
        // Overloads of GetProxy
        public AnswerBase GetProxy(string property, IQuestion q)
        {
            AnswerLightBase answer = GetProxy(null, property, q.AnswerType);
            SetProperties(answer, q);
            return (answer as AnswerBase);
        }

        public AnswerLightBase GetLightProxy(string property, IQuestion q)
        {
            return GetProxy(null, property, q.AnswerType);
        }

        public AnswerBase GetProxy(string property, AnswerType type)
        {
            return (GetProxy(null, property, type) as AnswerBase);
        }

        public AnswerLightBase GetLightProxy(string property, AnswerType type)
        {
            return GetProxy(null, property, type);
        }

        /// <summary>
        /// Lookup order is: the property on the object named by header, then a root property named
        /// header_property, then a root property named property, then CustomProperties. Only when
        /// all of these fail is a new empty answer created and stored.
        /// </summary>
        private AnswerLightBase GetProxy(string header, string property, AnswerType type)
        {
            AnswerLightBase answer = null;
            object parent = this;

            if (!string.IsNullOrEmpty(header))
            {
                // Using the fq header of the question, see if the object that we're adding this probably has 
                // an instance of the object type implied by the header
                PropertyInfo propInfo = parent.GetType().GetProperty(header);
                if (propInfo != null)
                {
                    parent = propInfo.GetValue(parent, null);
                    if (parent != null)
                    {
                        propInfo = parent.GetType().GetProperty(property);
                        if (propInfo != null)
                            answer = propInfo.GetValue(parent, null) as AnswerLightBase;
                    }
                }
                if (answer != null)
                    return answer;
                // See if we have a property(s) on the root class that match match the fq question.
                propInfo = GetType().GetProperty($"{header}_{property}"); // Need the prefix _ for some reason
                if (propInfo != null)
                {
                    answer = propInfo.GetValue(this, null) as AnswerLightBase;
                    if (answer != null)
                        return answer;
                }
            }

            // See if we have a property on the root class that match the question name only
            PropertyInfo rootpropInfo = GetType().GetProperty(property);
            if (rootpropInfo != null)
            {
                answer = rootpropInfo.GetValue(this, null) as AnswerLightBase;
                if (answer != null)
                    return answer;
            }

            if (answer != null)
                return answer;
            
            // When the header property itself holds an answer, that answer is returned instead of
            // a child property.
            if (parent is AnswerLightBase)
                return (parent as AnswerLightBase);
            // If the header resolved to something other than a cProValBase, or to nothing, the
            // custom properties of this object are used.
            if (!(parent is cProValBase))
                parent = this;

            if ((parent as cProValBase).CustomProperties.ContainsKey(property))
            {
                answer = (parent as cProValBase).CustomProperties.GetAnswer(property);
            }
            else
            {
                // Create some sort of random answer, as we're maybe generating reports
                switch (type)
                {
                    case AnswerType.DecAnswer:
                    case AnswerType.OptionAnswerDecimal:
                    case AnswerType.SingleOption:
                    case AnswerType.Option:
                        answer = new Answer<decimal?>(CustomProperties, null);
                        break;
                    case AnswerType.BoolAnswer:
                        answer = new Answer<bool?>(CustomProperties, null);
                        break;
                    case AnswerType.IntAnswer:
                    case AnswerType.OptionAnswerInteger:
                    case AnswerType.OptionWithDescription:
                    case AnswerType.CascadeOption:
                    case AnswerType.OptionWithDescriptionInt:
                    case AnswerType.CascadeOptionInt:
                    case AnswerType.OptionWithDescriptionAndOrder:
                    case AnswerType.ExtendedOptionType:
                        answer = new Answer<int?>(CustomProperties, null);
                        break;
                    case AnswerType.DateAnswer:
                    case AnswerType.RemindAnswer:
                    case AnswerType.OptionDateAnswer:
                        answer = new Answer<DateTime?>(CustomProperties, null);
                        break;
                    default:
                        answer = new Answer<string>(CustomProperties, null);
                        break;
                }

                (parent as cProValBase).CustomProperties.AddNew(property, answer);
            }
            return answer;
        }

        public AnswerBase GetProxy(IQuestion q)
        {
            AnswerLightBase answer = GetProxy(q.FqNameHeader, q.FqNameProperty, q.AnswerType);
            SetProperties(answer, q);

            return (answer as AnswerBase);
        }

        public AnswerLightBase GetLightProxy(IQuestion q)
        {
            return GetProxy(q.FqNameHeader, q.FqNameProperty, q.AnswerType);
        }


        /// <summary>
        /// Configures various properties of the answer based on the supplied question
        /// </summary>
        /// <param name="answerLight"></param>
        /// <param name="question"></param>
        protected void SetProperties(AnswerLightBase answerLight, IQuestion question)
        {
            AnswerBase answer = answerLight as AnswerBase;
            if (answer != null)
            {
                answer.__Question = question; // Ensure the class knows what it's answering
                if (question != null)
                {
                    answer.EnableValidation = question.aqEnableValidation;
                    answer.SetFormat(question.Format);
                    answer.SetIsReadOnly(question.aqReadOnlyFormula);
                    answer.SetVisibility(question.aqVisibilityFormula);
                    answer.SetCompulsory(question.aqAnswerRequiredFormula);
                    if (!string.IsNullOrEmpty(question.aqValidationFormula))
                    {
                        answer.SetValidationFormula(question.aqValidationFormula);
                    }
                    if (!string.IsNullOrEmpty(question.LocalisedValidation))
                    {
                        answer.SetValidationMessage(question.LocalisedValidation);
                    }
                }
            }

        }


        /// <summary>
        /// Answers without a parent element or property, and those under ToYear or cRent, return
        /// before base.InitAnswerProperty as well as before the question lookup.
        /// </summary>
        override public void InitAnswerProperty(AnswerBase answer)
        {
            if (answer.ParentElement == null || answer.ParentProperty==null)
                return;
            if(answer.ParentElement is ToYear || answer.ParentElement is cRent)
                return;

            string header = answer.ParentElement.GetType().Name;

            string property = answer.ParentProperty.Name;
            // The class name becomes the question header. For example, a cWorkCost answer on a
            // property Rate is looked up as BusinessWorksCost.Rate, while cBusinessAppraisal
            // answers are looked up by the bare property name.
            if (header == "cBusinessAppraisal")
                header = null;
            else if (header == "cAcquisitionCost") //only needs to be done from MMC, where CalcSet/CostCategoryObject is used
                header = "BusinessAcquisitionCost";
            else if (header == "cWorkCost") //only needs to be done from MMC, where CalcSet/CostCategoryObject is used
                header = "BusinessWorksCost";
            else if (header == "cFeeCost") //only needs to be done from MMC, where CalcSet/CostCategoryObject is used
                header = "BusinessFeeCost";
            else if (header == "cOtherCost") //only needs to be done from MMC, where CalcSet/CostCategoryObject is used
                header = "BusinessOtherCost";
            else if (header == "cUnitType") //only needs to be done from MMC, where UnitTypes CollectionOfSets is used
                header = "UnitType";
            else if (header == "cCapitalReceipt") //only needs to be done from MMC, where CostCategory.CapitalReceipt CalcSet/CostCategoryObject is used
                header = "CapitalReceipt";
            else if (header == "cLocalAuthority") //only needs to be done from MMC, where LocalAuthorities CollectionOfSets is used
                header = "LocalAuthority";
            
            if (!string.IsNullOrEmpty(header))
                property = string.Format("{0}.{1}", header, property);
            
            // Missing keys give null here, so answers with no matching question skip
            // SetProperties. The lookup is case-sensitive.
            IQuestion q = AllQuestionData[property];
            if (q != null)
                SetProperties(answer, q);

            base.InitAnswerProperty(answer);
        }

        #endregion

        /// <summary>
        /// Values are appended with no separator and nulls add nothing, so ("1", "23") and ("12",
        /// "3") give the same checksum. string.GetHashCode is not guaranteed to match across
        /// processes or runtimes, so checksums are only comparable within one run.
        /// </summary>
        internal int GetChecksum(params object[] values)
        {
            StringBuilder stringBuilder = threadSafeStringBuilder;
            stringBuilder.Clear();
            for (int i = 0; i < values.Length; i++)
            {
                stringBuilder.Append(values[i]);
            }
            return stringBuilder.ToString().GetHashCode();
        }

        /// <summary>
        /// The cache key is trimmed and lower-cased, but the question lookups use header and
        /// property as given. Two spellings that differ only in case therefore share whatever the
        /// first call found.
        /// </summary>
        public override QuestionTypes GetTypeForQuestion(string header, string property)
        {
            string key = header?.Trim()?.ToLower() + "." + property?.Trim()?.ToLower();

            if (_questionTypeCache.ContainsKey(key))
            {
                return _questionTypeCache[key];
            }

            IQuestion question = null;
            List<string> candidates = new List<string>();
            if (!string.IsNullOrEmpty(header))
            {
                // Candidates are tried in order: the header without its first character (so
                // cRent.X is looked up as Rent.X), then the header as given, then the property
                // alone.
                candidates.Add($"{header.Substring(1)}.{property}");
                candidates.Add($"{header}.{property}");
            }
            candidates.Add(property);
            foreach (var candidate in candidates)
            {
                question = AllQuestionData[candidate];
                if (question != null)
                {
                    break;
                }
            }

            // Unknown questions default to String, and that result is cached too.
            var questionType = QuestionTypes.String;
            if (question != null)
            {
                switch (question.AnswerType)
                {
                    case AnswerType.DecAnswer:
                    case AnswerType.OptionAnswerDecimal:
                    case AnswerType.Option:
                    case AnswerType.SingleOption:
                        questionType = QuestionTypes.Decimal;
                        break;
                    case AnswerType.BoolAnswer:
                        questionType = QuestionTypes.Bool;
                        break;
                    case AnswerType.IntAnswer:
                    case AnswerType.OptionAnswerInteger:
                    case AnswerType.OptionWithDescription:
                    case AnswerType.CascadeOption:
                    case AnswerType.OptionWithDescriptionInt:
                    case AnswerType.CascadeOptionInt:
                    case AnswerType.OptionWithDescriptionAndOrder:
                    case AnswerType.ExtendedOptionType:
                        questionType = QuestionTypes.Integer;
                        break;
                    case AnswerType.DateAnswer:
                    case AnswerType.RemindAnswer:
                    case AnswerType.OptionDateAnswer:
                        questionType = QuestionTypes.DateTime;
                        break;
                    default:
                        questionType = QuestionTypes.String;
                        break;
                }
            }
            _questionTypeCache.Add(key, questionType);
            
            return questionType;
        }


        #region Inflation Helpers
        /// <summary>
        /// Configure the doubly keyed Target Rent Inflations dictionaries close to the start of the calc. Needs setting up once per calc.
        /// </summary>
        /// <param name="targetRentInflations"></param>
        /// <param name="assumedFutureInflation"></param>
        public static void SetupTargetRentInflation(IEnumerable<IInflation> targetRentInflations, double assumedFutureInflation, short futureYears = 20)
        {
            // Cumulative factors are built from 1999 up to the last table year, with one entry per
            // year for each of the three exemption statuses.
            short currentYear = 1999;
            var maxYearInTable = targetRentInflations.Max(inf => inf.iYearEnd);
            short maxYear = Math.Max(currentYear, maxYearInTable); // they should work, but avoid possible endless loop
            for (short year = currentYear; year <= maxYear; year++)
            {
                TargetRentInflations[year] = GetTargetRentInflation(currentYear, year, targetRentInflations, assumedFutureInflation, DeflationExemptionStatus.NotExempt);
                PartiallyExemptTargetRentInflations[year] = GetTargetRentInflation(currentYear, year, targetRentInflations, assumedFutureInflation, DeflationExemptionStatus.Partial);
                ExemptTargetRentInflations[year] = GetTargetRentInflation(currentYear, year, targetRentInflations, assumedFutureInflation, DeflationExemptionStatus.Exempt);
            }

            // Future years run from the year after the table up to maxYear + futureYears - 1, so
            // the default of 20 adds 19 years. Each is the previous year's factor times
            // assumedFutureInflation: with 1.02 and a final table factor of 1.5, the next two
            // years are 1.53 and 1.5606.
            for (int year = maxYear + 1; year < (maxYear + futureYears); year++)
            {
                TargetRentInflations[year] = assumedFutureInflation * TargetRentInflations[year - 1];
                PartiallyExemptTargetRentInflations[year] = assumedFutureInflation * PartiallyExemptTargetRentInflations[year - 1];
                ExemptTargetRentInflations[year] = assumedFutureInflation * ExemptTargetRentInflations[year - 1];
                // The default moves to the last computed year, so any later year reads that final
                // factor. If futureYears is 1 or less, this loop does not run and the defaults
                // keep their earlier values.
                TargetRentInflations.DefaultValue = TargetRentInflations[year];
                PartiallyExemptTargetRentInflations.DefaultValue = PartiallyExemptTargetRentInflations[year];
                ExemptTargetRentInflations.DefaultValue = ExemptTargetRentInflations[year];
            }
        }

        static private Dictionary<short, double> _targetRentInflationCache = null;
        static private short minYear = Int16.MaxValue;
        static private short maxYear = Int16.MinValue;
        /// <summary>
        /// Helper function to get the inflation rate (as a factor, i.e. 1.04, not as a percent, i.e. 0.04) for the rent inflation for the year specified.
        /// Call this once per year, this returns the values used to iteratively calculate the total inflation factor in GetTargetRentInflation
        /// </summary>
        /// <param name="year"></param>
        /// <param name="inflations"></param>
        /// <returns></returns>
        public static double GetTargetRentInflationRateForYear(short year, IEnumerable<IInflation> inflations, double assumedFutureInflation, DeflationExemptionStatus exemption)
        {
            switch (exemption)
            {
                // For exempt rents, the years 2017 to 2020 use these fixed factors instead of the
                // table. Every other year falls through to the table lookup below.
                case DeflationExemptionStatus.Exempt:
                    if (year == 2017)
                        return 1.009;
                    else if (year == 2018)
                        return 1.020;
                    else if (year == 2019)
                        return 1.040;
                    else if (year == 2020)
                        return 1.034;
                    goto default;

                // As in the exempt case, the years 2017 to 2020 use fixed factors, but different
                // ones. Other years fall through to the table.
                case DeflationExemptionStatus.Partial:
                    if (year == 2017)
                        return 1.009;
                    else if (year == 2018)
                        return 0.99;
                    else if (year == 2019)
                        return 0.99;
                    else if (year == 2020)
                        return 0.99;
                    goto default;

                case DeflationExemptionStatus.NotExempt:
                default:
                    // The cache and minYear/maxYear are static and are filled on the first call
                    // only. Later calls use the table from that first call and ignore the
                    // inflations argument.
                    if (_targetRentInflationCache == null)
                    {
                        _targetRentInflationCache = new Dictionary<short, double>();
                        foreach (IInflation inflation in inflations)
                        {
                            // The table holds a rate, which becomes a factor here: an iInflation
                            // of 0.04 becomes 1.04. When two rows share an iYearEnd, the later one
                            // wins.
                            _targetRentInflationCache[inflation.iYearEnd] = 1 + inflation.iInflation;
                            if (minYear > inflation.iYearEnd)
                                minYear = inflation.iYearEnd;
                            if (maxYear < inflation.iYearEnd)
                                maxYear = inflation.iYearEnd;
                        }
                    }
                    if (year < minYear)
                        return 1;
                    else if (year > maxYear)
                        return assumedFutureInflation;
                    // Every year between the smallest and largest iYearEnd must have a row,
                    // otherwise this lookup throws KeyNotFoundException.
                    return _targetRentInflationCache[year];
            }
        }

        /// <summary>
        /// Iteratively (for each year) calculate the inflation happening on rents, as a factor between the start and end year
        /// </summary>
        /// <param name="fromYear"></param>
        /// <param name="toYear"></param>
        /// <param name="inflations"></param>
        /// <returns></returns>
        public static double GetTargetRentInflation(short fromYear, short toYear, IEnumerable<IInflation> inflations, double assumedFutureInflation, DeflationExemptionStatus exemption)
        {
            // Product of the yearly factors from fromYear to toYear inclusive: factors 1.02 then
            // 1.03 give 1.0506. If fromYear is after toYear, the loop does not run and the result
            // is 1.
            double total = 1;
            for (short i = fromYear; i <= toYear; i++)
            {
                var inflationThisYear = GetTargetRentInflationRateForYear(i, inflations, assumedFutureInflation, exemption);
                total *= inflationThisYear;
            }
            return total;
        }
        #endregion

        #region Unit Types
        /// <summary>
        /// These are evaluated once, when the type is initialised. Later changes do not re-run
        /// LocalisedWithComment.
        /// </summary>
        static public string PER_UNIT = SelleRia.International.LocalisedWithComment("Per Unit", "");
        static public string PER_PERSON = SelleRia.International.LocalisedWithComment("Per person", "");
        static public string PER_M2 = SelleRia.International.LocalisedWithComment("Per m²", "");
        static public string PER_MQ = SelleRia.International.LocalisedWithComment("Per m?", "");
        static public string PC_TSC = SelleRia.International.LocalisedWithComment("% of TSC", "");
        static public string LUMP_SUM = SelleRia.International.LocalisedWithComment("Lump Sum", "");
        static public string PER_ACRE = SelleRia.International.LocalisedWithComment("Per Acre", "");
        #endregion

    }

    /// <summary>
    /// Special case of DefaultValue dictionary who's default is null
    /// </summary>
    /// <typeparam name="TKey"></typeparam>
    /// <typeparam name="TValue"></typeparam>
    public class NullValueDictionary<TKey, TValue> : DefaultValueDictionary<TKey, TValue> where TValue : class
    {
        /// <summary>
        /// Only reference types are allowed, since the default passed to the base is null.
        /// </summary>
        public NullValueDictionary() : base(null) { }
    }

    /// <summary>
    /// Special case of the Dictionary that returns a fixed value for all indexes. Only specific keys need to be added and these can be beyond the default range
    /// Dictionary contract defaults to throwing if a key isn't found, and you can use TryGetValue to avoid this so you may want to use that outside of this context also
    /// </summary>
    /// <typeparam name="TKey"></typeparam>
    /// <typeparam name="TValue"></typeparam>
    public class DefaultValueDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {
        public TValue DefaultValue { get; set; }
        public DefaultValueDictionary(TValue defaultValue)
        {
            DefaultValue = defaultValue;
        }

        /// <summary>
        /// This indexer hides the Dictionary one rather than overriding it, so the default is
        /// returned only when the object is used through this type. Through a Dictionary or
        /// IDictionary reference a missing key still throws KeyNotFoundException.
        /// </summary>
        new public TValue this[TKey key]
        {
            get
            {
                if (ContainsKey(key))
                {
                    return base[key];
                }
                else
                {
                    return DefaultValue;
                }
            }
            set
            {
                if (!ContainsKey(key))
                {
                    Add(key, value);
                }
                else
                {
                    base[key] = value;
                }
            }
        }
    }

    /// <summary>
    /// Thrown when a version is older than the minimum version required
    /// </summary>
    public class ProValVersionTooOldException : Exception
    {
        public ProValVersionTooOldException(string currentVersion, string minimumVersion)
        {
            CurrentVersion = currentVersion;
            MinimumVersion = minimumVersion;
        }
        public string CurrentVersion { get; set; }
        public string MinimumVersion { get; set; }

        /// <summary>
        /// No message is passed to the base constructor, so the text is built from the two
        /// properties on each read, e.g. "Version 1.0 is too old. 2.0 is required ".
        /// </summary>
        public override string Message => "Version " + CurrentVersion + " is too old. " + MinimumVersion + " is required ";
    }
}
