/*
 * Works out one unit type's residential rent figures, its Local Housing Allowance and its per-unit
 * share of scheme costs, and sets up each new unit type with benchmarks and a cashflow.
 * CalculateLocalHousingAllowance takes the area's allowance rates, inflates them year by year up
 * to the handover funding year, and caps the result. ResRentPerWeekValueChanged then uses that
 * allowance, along with target, market, cap and points rents, to rebuild every rent period before
 * calling CalculateRentList. The allocation methods use an appraisal-level override when one is
 * set. Otherwise they add the scheme delta per unit to this unit's share of each business-model
 * cost list.
 */
using DRABETRO.BL.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Interfaces;
using ProValCashflow;
using System.Reflection;

namespace ProValLS.BusinessRules
{
    public partial class cUnitType : cPreviewUnitType, IPhasable, IWarningSource, IHasCashflow, IComparable, IComparable<cUnitType>, IHandoverOffset
    {
        /// <summary>
        /// Returns a warning when the first rent period's weekly rent is above the lower of the two
        /// caps the product type turns on, and null otherwise. For example, with the LHA cap on at
        /// 150.004 and the rent cap on at 160, the limit rounds to 150.00, so a rent of 150.01
        /// gives the message. A cap that is off, or not positive, stays at decimal.MaxValue and so
        /// never limits.
        /// </summary>
        public string CheckRentCaps()
        {
            if (DrabetroProductTypeObject == null)
                return null;

            if (DrabetroProductTypeObject.GetValue() == null)
                return null;

            if (ResRentPerWeek.Count() == 0)
                return null;

            decimal nHighestRentCap = decimal.MaxValue;

            decimal nHighestLHACap = decimal.MaxValue;
            // A zero or negative allowance means no LHA cap, even when the product type asks for
            // one.
            if (DrabetroProductTypeObject.GetValue().ptCapAtLHA && (LocalHousingAllowance.GetValue() > 0))
                nHighestLHACap = LocalHousingAllowance.GetValue();

            // RentCap is nullable, and a null value fails the greater-than test, so it adds no
            // cap.
            if (DrabetroProductTypeObject.GetValue().ptCapAtRentCap)
                if (RentCap.GetValue() > 0)
                    nHighestRentCap = RentCap.GetValue().Value;

            decimal nHighestCap = Math.Round(Math.Min(nHighestLHACap, nHighestRentCap), 2);
            // Only the first rent period is checked; later periods can exceed the caps without a
            // warning.
            if (ResRentPerWeek.First().Value.GetValue() > nHighestCap)
                return "Rent is too high for the Rent Cap/LHA";
            return null;
        }

        /// <summary>
        /// Cannot be made an override as we do not have a base distribution
        /// </summary>			
        [DependsOn(5991)]
        [DependsOn(6027)]
        [DependsOn(6014)]
        [ExternalDependency(ExternalDependency.Sources.Assumptions, DataLinkEnum.Questions.UnitType_LocalHousingAllowance)]
        [ExternalDependency(ExternalDependency.Sources.RentManager, DataLinkEnum.Questions.ResScheme_LHA)]
        [ExternalDependency(ExternalDependency.Sources.SoldData, DataLinkEnum.Questions.Development_BRMA)]
        public void CalculateLocalHousingAllowance()
        {
            // If the appraisal has a BRMA code but the object is not yet resolved, it is
            // calculated once and read again. If it is still null, the stored allowance is left
            // unchanged.
            cBRMA BRMA = Appraisal.BRMAObject.GetValue();
            if (BRMA == null && !string.IsNullOrWhiteSpace((string)Appraisal.BRMA))
            {
                Appraisal.CalculateBRMA();
                BRMA = Appraisal.BRMAObject.GetValue();
            }
            if (BRMA == null)
                return;
            double nInflation = 1.0;


            // Compounds one inflation rate per funding year, from the allowance's date stamp year
            // up to the handover year. For each year it uses the rate with the latest start year
            // at or before that year, which is why rates are sorted descending and the loop breaks
            // on the first match. Example: with a stamp year of 2023, a handover year of 2025 and
            // rates {2020: 1%, 2023: 2%}, years 2022 and 2023 give 1.01 × 1.02 = 1.0302. If
            // NoYears is zero or negative, no inflation is applied.
            if (BRMA.LHADateStamp.GetValue().HasValue)
            {
                int FundingYear = GetFundingYear(BRMA.LHADateStamp.GetValue().Value);
                int FundingYearMinus1 = FundingYear - 1;
                int NoYears = GetFundingYear(HandoverDate.GetValue()) - FundingYear;

                // A failure part-way through is logged, and the product built so far is used, so
                // the rate may be only partly inflated.
                try
                {
                    for (int i = 0; i < NoYears; i++)
                        foreach (ILHAInflation itemInflationYear in cProValBase.LHAInflations.Values.OrderByDescending((li) => { return li.liYearStart; }))
                            if (itemInflationYear.liYearStart <= FundingYearMinus1 + i)
                            {
                                nInflation = nInflation * (1 + itemInflationYear.liRate);
                                break;
                            }
                }
                catch (Exception ex)
                {
                    HelperFuncs.Writeline(ex);
                    LandscapeHelper.DebugOnlyBase.Break();
                }
            }
            // Rescales the weekly rate from the configured allowance weeks to the appraisal's
            // weeks per year. It falls back to 1 when Converter.Divide gives null.
            decimal nWeeksPerYear = Converter.Divide(cAppraisalSharedProperies.Configuration.LHARentWeeks, Appraisal.WeeksPerYear.GetValue()) ?? 1.0M;
            // An optional ceiling by bedsit flag, bedroom count and BRMA country, applied after
            // the rate is chosen.
            double? nCap = SGDHelper.GetLHACap(IsBedsit.GetValue(), Bedrooms.GetValue(), BRMA.Country, null);
            decimal nRate = LocalHousingAllowance.GetValue();

            // A bedsit uses the room rate. Otherwise one, two or three bedrooms use their own
            // rate, and four or more use the four-bed rate. A non-bedsit with zero bedrooms keeps
            // its current allowance, which is then only capped and rounded.
            if (IsBedsit.GetValue() == true)
                nRate = (decimal)nInflation * nWeeksPerYear * (decimal)BRMA.LHARoomRate.GetValue();
            else if (Bedrooms.GetValue() > 0)
            {
                switch (Bedrooms.GetValue())
                {
                    case 1:
                        nRate = (decimal)nInflation * nWeeksPerYear * (decimal)BRMA.LHAOneBedRate.GetValue();
                        break;
                    case 2:
                        nRate = (decimal)nInflation * nWeeksPerYear * (decimal)BRMA.LHATwoBedRate.GetValue();
                        break;
                    case 3:
                        nRate = (decimal)nInflation * nWeeksPerYear * (decimal)BRMA.LHAThreeBedRate.GetValue();
                        break;
                    default:
                        nRate = (decimal)nInflation * nWeeksPerYear * (decimal)BRMA.LHAFourBedRate.GetValue();
                        break;
                }
            }
            // Stores the lower of the ceiling and the computed rate to 2 places. For example, a
            // rate of 105.678 with a ceiling of 100 stores 100.00.
            if (nCap.HasValue)
                LocalHousingAllowance.SetValue(Math.Round(Math.Min((decimal)nCap.Value, nRate), 2));
            else
                LocalHousingAllowance.SetValue(Math.Round(nRate, 2));
        }

        [DependsOn(5991)]
        [DependsOn(6086)]
        public void CalculateBedroomDistribution()
        {
            // Each bedroom sleeps one person and each double sleeps one more, so persons minus
            // bedrooms is the fewest doubles that fit everyone. Example: 5 persons in 3 bedrooms
            // need at least 2 doubles. A double count below that, or above the bedroom count, is
            // reset to the minimum. Null persons count as 0.
            int SmallestOvershoot = Math.Max(0, Persons.GetValue().GetValueOrDefault() - Bedrooms.GetValue());
            if (DoubleBedrooms.GetValue() < SmallestOvershoot ||
                (DoubleBedrooms.GetValue() > Bedrooms.GetValue()))
                DoubleBedrooms.SetValue(SmallestOvershoot);
        }

        [DependsOn(5991)]
        [DependsOn(5992)]
        public void CalculateSingleBedrooms()
        {
            // Singles are whatever bedrooms are not doubles, floored at zero. For example, 3
            // bedrooms with 2 doubles give 1 single.
            int SmallestOvershoot = Bedrooms.GetValue() - DoubleBedrooms.GetValue();
            SingleBedrooms.SetValue(Math.Max(0, SmallestOvershoot));
        }

        [DependsOn(6090)]
        [DependsOn(6098)]
        [DependsOn(6142)]
        [DependsOn(6089)]
        [DependsOn(6232)]
        [DependsOn(6271)]
        [DependsOn(5028)]
        [DependsOn(5032)]
        [DependsOn(6056)]
        [DependsOn(6098)]
        [DependsOn(5034)]
        [DependsOn(5033)]
        [DependsOn(6098, 6384)]
        [DependsOn(6098, 6667)]
        [DependsOn(6098, 6668)]
        public void ResRentPerWeekValueChanged()
        {
            // A negative allowance is clamped to zero before the PCLHA and PCMARKETLHA methods
            // read it. This clamp runs even when the rent is fixed.
            if (LocalHousingAllowance.GetValue() < 0)
                LocalHousingAllowance.SetValue(0M);

            // With RentFix set, the stored rent values are kept as entered. Nothing is
            // recalculated without an appraisal and a market rent.
            if (RentFix.GetValue() || Appraisal == null || MarketRent == null)
                return;

            // Records any failed period so that every period is still processed and the rent list
            // is still rebuilt before the error is raised.
            bool exception = false;
            for (int nRentIndex = 0; nRentIndex < ResRentPerWeek.Count; ++nRentIndex)
            {
                cRent itemRent = ResRentPerWeek[nRentIndex];
                // The period's start year selects which unsold equity share applies to it.
                byte FromYear = ResRentPerWeek.GetFromYearAtIndex(nRentIndex);
                try
                {
                    string strCalcMethod = itemRent.CalcMethod.GetValue();
                    decimal nUnsoldEquity = GetUnsoldEquity(FromYear);
                    // Both ratios are derived from the period's rent before this pass recalculates
                    // it. Rent on unsold equity is weekly rent × weeks ÷ equity; for example, 100
                    // × 52 ÷ 104000 = 0.05. When a division gives null, the previous ratio is
                    // kept.
                    if (nUnsoldEquity != 0)
                    {
                        RentOnUnsoldEquity[nRentIndex].Value.SetValue(itemRent.Value.GetValue() * Converter.Divide(Appraisal.WeeksPerYear.GetValue(), nUnsoldEquity) ??
                            RentOnUnsoldEquity[nRentIndex].Value.GetValue());
                        RentPcTargetRent[nRentIndex].Value.SetValue(Converter.Divide(itemRent.Value.GetValue(), TargetRent.GetValue()) ??
                            RentPcTargetRent[nRentIndex].Value.GetValue());
                    }

                    // EQUITY treats Amount as an annual yield on unsold equity. For example,
                    // 104000 × 0.05 ÷ 52 weeks gives 100.00 per week.
                    if (string.Compare(RentModels.EQUITY, strCalcMethod, StringComparison.InvariantCultureIgnoreCase) == 0)
                        itemRent.Value.SetValue(Converter.DivideWithPrecision(GetUnsoldEquity(FromYear) * itemRent.Amount.GetValue(), Appraisal.WeeksPerYear.GetValue(), 2) ?? 0M);
                    else if (string.Compare(RentModels.PCTARGET, strCalcMethod, StringComparison.InvariantCultureIgnoreCase) == 0)
                        itemRent.Value.SetValue(Math.Round((TargetRent.GetValue() ?? 0M) * itemRent.Amount.GetValue(), 2));
                    else if (string.Compare(RentModels.TARGET, strCalcMethod, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        // TARGET forces the percentage and amount to 1. It then recomputes the
                        // unsold-equity ratio from the new value, because the earlier step used
                        // the old one.
                        RentPcTargetRent[nRentIndex].Value.SetValue(1);
                        itemRent.Amount.SetValue(1);
                        itemRent.Value.SetValue(Math.Round((TargetRent.GetValue() ?? 0M), 2));
                        RentOnUnsoldEquity[nRentIndex].Value.SetValue(itemRent.Value.GetValue() * Converter.Divide(Appraisal.WeeksPerYear.GetValue(), nUnsoldEquity) ??
                            RentOnUnsoldEquity[nRentIndex].Value.GetValue());
                    }
                    else if (string.Compare(RentModels.RENTCAP, strCalcMethod, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        // RENTCAP, MARKET and INFLATEDMARKET set Amount to 1 and copy the source
                        // rent; a null cap or market rent gives 0.
                        itemRent.Amount.SetValue(1);
                        itemRent.Value.SetValue(Math.Round((RentCap.GetValue() ?? 0M), 2));
                    }
                    else if (string.Compare(RentModels.MARKET, strCalcMethod, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        itemRent.Amount.SetValue(1);
                        itemRent.Value.SetValue(Math.Round((MarketRent.GetValue() ?? 0M), 2));
                    }
                    else if (string.Compare(RentModels.PCMARKET, strCalcMethod, StringComparison.InvariantCultureIgnoreCase) == 0)
                        itemRent.Value.SetValue(Math.Round(itemRent.Amount.GetValue() * (MarketRent.GetValue() ?? 0M), 2));
                    else if (string.Compare(RentModels.INFLATEDMARKET, strCalcMethod, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        itemRent.Amount.SetValue(1);
                        itemRent.Value.SetValue(Math.Round(InflatedMarketRent.GetValue(), 2));
                    }
                    else if (string.Compare(RentModels.PCINFLATEDMARKET, strCalcMethod, StringComparison.InvariantCultureIgnoreCase) == 0)
                        itemRent.Value.SetValue(Math.Round(itemRent.Amount.GetValue() * InflatedMarketRent.GetValue(), 2));
                    else if (string.Compare(RentModels.PCLHA, strCalcMethod, StringComparison.InvariantCultureIgnoreCase) == 0)
                        itemRent.Value.SetValue(Math.Round(itemRent.Amount.GetValue() * LocalHousingAllowance.GetValue(), 2));
                    else if (string.Compare(RentModels.INTPOINTS, strCalcMethod, StringComparison.InvariantCultureIgnoreCase) == 0)
                        itemRent.Value.SetValue(Math.Round(InternalPointRent.GetValue(), 2));
                    else if (string.Compare(RentModels.OFFPOINTS, strCalcMethod, StringComparison.InvariantCultureIgnoreCase) == 0)
                        itemRent.Value.SetValue(Math.Round(OfficialPointRent.GetValue(), 2));
                    else if (string.Compare(RentModels.PCMARKETLHA, strCalcMethod, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        // Percent of market rent, limited to the allowance only when the allowance
                        // is positive. Example: 0.8 × 200 = 160, and an allowance of 150 brings it
                        // down to 150.00.
                        decimal nRent = itemRent.Amount.GetValue() * (MarketRent.GetValue() ?? 0M);
                        if ((LocalHousingAllowance.GetValue() > 0) && (LocalHousingAllowance.GetValue() < nRent))
                            nRent = LocalHousingAllowance.GetValue();
                        itemRent.Value.SetValue(Math.Round(nRent, 2));
                    }
                    else
                        itemRent.Value.SetValue(Math.Round(itemRent.Amount.GetValue(), 2));
                }
                catch (Exception ex)
                {
                    // A failing period is zeroed, so the rent list is built from a 0 for that
                    // period.
                    LandscapeHelper.DebugOnlyBase.Break(ex);
                    itemRent.Value.SetValue(0M);
                    exception = true;
                }
            }
            // Runs even after failures, so the rent list always reflects this pass before
            // CalculationException is raised.
            CalculateRentList();
            if (exception)
                DRABETRO.BL.Core.CalculationException.Throw();
        }
        private object rentListLock = new object();
        private bool useCustomInflationDates = true;

        public int YEAR_END_MONTH = 4;
        [XmlIgnore]
        [JsonIgnore]
        public cUnitType Finished
        {
            // Gives the unit itself, and is left out of XML and JSON serialisation.
            get { return this; }
        }

        /// <summary>
        /// Maps the year through GetLongTermYear and looks it up with the year-1 month offset. The
        /// byte cast means the mapped year must fit 0–255.
        /// </summary>
        public ILTCFItem GetLongTermYearItem(int year)
        {
            year = GetLongTermYear(year);
            return LTCF.GetLongTermYear((byte)year, GetYear1MonthsOffset());
        }

        public override string GetName()
        {
            // Formats as "letter: description". A null description leaves the text after the colon
            // empty.
            return string.Format("{0}: {1}", ColumnLetter, DwellingDescription?.GetValue());
        }

        public List<string> InflationBaseYears => Appraisal.InflationBaseYears;

        public override bool? Deserialize(DRABETRO_XmlReader source)
        {
            // The finally block makes product type validation run even when base deserialisation
            // throws.
            try
            {
                return base.Deserialize(source);
            }
            finally
            {
                CalculateIsValidProductType();
            }
        }

        /// <summary>
        /// LoadBenchmarking fills this with every benchmark in sequence order, including those not
        /// for unit type questions.
        /// </summary>
        public List<IBenchmark> Benchmarks = new List<IBenchmark>();
        /// <summary>
        /// The per-year arrays hold MAX_LTCF_YEARS + 2 slots, while ActualAnnualGrossRent holds
        /// MAX_LTCF_YEARS.
        /// </summary>
        private Decimal?[] unsoldEquityShares = new Decimal?[Helper.MAX_LTCF_YEARS + 2];
        /// <summary>
        /// Read once at construction from shared configuration, so later configuration changes do
        /// not reach an existing unit.
        /// </summary>
        private bool useSalesPerMonthForRentList = cAppraisalSharedProperies.Configuration.UseSalesPerMonthForRentList;

        internal decimal[] ActualAnnualGrossRent = new decimal[Helper.MAX_LTCF_YEARS];

        private decimal?[] resRents = new Decimal?[Helper.MAX_LTCF_YEARS + 2];
        private decimal?[] netResRents = new Decimal?[Helper.MAX_LTCF_YEARS + 2];
        private decimal?[] comRents = new Decimal?[Helper.MAX_LTCF_YEARS + 2];
        private decimal?[] netComRents = new Decimal?[Helper.MAX_LTCF_YEARS + 2];
        private decimal?[] totalAllowances = new Decimal?[Helper.MAX_LTCF_YEARS + 2];
        public TotalAllowances totalEachAllowance = new TotalAllowances();

        protected override void PrepareInitialisation(ICalculator parent)
        {
            // Takes the appraisal from the parent's parent element, or else from the parent
            // itself. Otherwise Appraisal is not changed. The constructor body reads Appraisal, so
            // it must be set before that body runs.
            if (parent?.ParentElement is cBusinessAppraisal)
                Appraisal = parent.ParentElement as cBusinessAppraisal;
            else if (parent is cBusinessAppraisal)
                Appraisal = parent as cBusinessAppraisal;
        }

        /// <summary>
        /// Chains to the main constructor with no parent property.
        /// </summary>
        public cUnitType(ICalculator parent, int propID)
            : this(parent, null, propID)
        { }

        public cUnitType(ICalculator parent, PropertyInfo parentProperty, int propID)
            : base(parent, parentProperty, propID)
        {
            // Each new unit gets a fresh GUID.
            ID.Value.Value = Guid.NewGuid();

            LoadBenchmarking();

            // Only the parent's parent element is checked here. If it is not a business appraisal,
            // the month defaults to 4.
            int year_end_month = (parent?.ParentElement as cBusinessAppraisal)?.GetFinancialYearStartMonth() ?? 4;

            Cashflow = new CombinedCashflow(year_end_month, false);
            // Casts the appraisal's first handover date, so Appraisal must already be set.
            Cashflow.FirstHandover = (DateTime)Appraisal.FirstHandoverDate;
            Cashflow.DevelopmentCostsOccurAtStartOfMonth = Appraisal.DevelopmentCostsOccurAtStartOfMonth.GetValue();

            // When the combined cashflow is shown, LTCF and Cashflow are the same object;
            // otherwise LTCF is a separate unit cashflow.
            if ((bool)Appraisal.ShowCombinedCashflow)
                LTCF = Cashflow;
            else
                LTCF = new cUnitLTCF(this, 5918);
        }

        private void LoadBenchmarking()
        {
            // A benchmark is added to Benchmarks before the filter, then skipped unless its
            // question is a "UnitType." one with a proxy. When several benchmarks share a proxy,
            // the tightest limits are kept. For example, high pairs (warn 100, error 120) and
            // (warn 90, error 130) give a warning of 90 and an error of 120.
            foreach (IBenchmark koBenchmark in cProValBase.AllBenchmarks.Values.OrderBy((ko) => { return ko.koBenchmarkingSequence; }))
                try
                {
                    Benchmarks.Add(koBenchmark);
                    IQuestion Question = koBenchmark.Question;
                    if (!Question.aqFqName.StartsWith("UnitType."))
                        continue;
                    var proxy = GetProxy(Question);
                    if (proxy == null)
                        continue;
                    proxy.HasBenchmark = true;
                    proxy.BenchmarkName = Question.LocalisedQuestion;
                    AnswerBase Divisor = null;

                    // The divisor depends on Input, while BenchmarkType below depends on
                    // koInputBasis. PerAcre throws into the catch, leaving the proxy already
                    // flagged and named but with no type or limits from this benchmark.
                    switch ((InputBasis)koBenchmark.Input)
                    {
                        case InputBasis.PercentOfTSC:
                            Divisor = TotalSchemeCost;
                            break;
                        case InputBasis.PerUnit:
                            break;
                        case InputBasis.PerPerson:
                            Divisor = Persons;
                            break;
                        case InputBasis.PerSquareMetre:
                            Divisor = GrossArea;
                            break;
                        case InputBasis.PerAcre:
                            throw new NotSupportedException("Unable to generate unit benchmarks for Site Area");
                        default:
                        case InputBasis.LumpSum:
                        case InputBasis.UnitCost:
                            break;
                    }

                    koBenchmark.CalculateFormat();
                    // Runs after CalculateFormat. A basis not listed leaves any BenchmarkType set
                    // by an earlier benchmark unchanged.
                    switch ((InputBasis)koBenchmark.koInputBasis)
                    {
                        case InputBasis.LumpSum:
                            proxy.BenchmarkType = cProValBase.LUMP_SUM;
                            break;
                        case InputBasis.PercentOfTSC:
                            proxy.BenchmarkType = cProValBase.PC_TSC;
                            break;
                        case InputBasis.PerUnit:
                            proxy.BenchmarkType = cProValBase.PER_UNIT;
                            break;
                        case InputBasis.PerPerson:
                            proxy.BenchmarkType = cProValBase.PER_PERSON;
                            break;
                        case InputBasis.PerSquareMetre:
                            proxy.BenchmarkType = cProValBase.PER_M2;
                            break;
                        case InputBasis.PerAcre:
                            proxy.BenchmarkType = cProValBase.PER_ACRE;
                            break;
                    }

                    proxy.BenchmarkDivisor = Divisor;

                    // An error level at or above the warning level marks an upper limit; otherwise
                    // it is a lower limit.
                    if (koBenchmark.koErrorLevel >= koBenchmark.koWarnLevel)
                    {
                        if (!proxy.BenchmarkHighError.HasValue || (decimal)koBenchmark.koErrorLevel < proxy.BenchmarkHighError)
                            proxy.BenchmarkHighError = (decimal)koBenchmark.koErrorLevel;
                        if (!proxy.BenchmarkHighWarning.HasValue || (decimal)koBenchmark.koWarnLevel < proxy.BenchmarkHighWarning)
                            proxy.BenchmarkHighWarning = (decimal)koBenchmark.koWarnLevel;
                    }
                    else
                    {
                        if (!proxy.BenchmarkLowError.HasValue || (decimal)koBenchmark.koErrorLevel > proxy.BenchmarkLowError)
                            proxy.BenchmarkLowError = (decimal)koBenchmark.koErrorLevel;
                        if (!proxy.BenchmarkLowWarning.HasValue || (decimal)koBenchmark.koWarnLevel > proxy.BenchmarkLowWarning)
                            proxy.BenchmarkLowWarning = (decimal)koBenchmark.koWarnLevel;
                    }
                }
                catch (Exception ex)
                {
                    // A failing benchmark is logged, and the loop moves on to the next one.
                    LandscapeHelper.DebugOnlyBase.Break(ex);
                    HelperFuncs.Writeline(ex);
                }
        }

        /// <summary>
        /// Quick way to check the unit look right!
        /// </summary>
        public override string ToString()
        {
            return GetName();
        }

        public override void saxFinishDeferredSerialisation()
        {
            base.saxFinishDeferredSerialisation();
            // Once deferred deserialisation is done, the product type object is looked up by its
            // stored code.
            DrabetroProductTypeObject.SetValue(cProValBase.AllProductData[DrabetroProductType.GetValue()]);
        }

        [XmlIgnore]
        [JsonIgnore]
        public bool IsSalesOrShared => DrabetroProductTypeObject.GetValue().ptSharedOwnership || DrabetroProductTypeObject.GetValue().ptSale;

        public void Clear()
        {
            Converter.WriteToLog(() => "TODO: this should be implemented!!");
            LandscapeHelper.DebugOnlyBase.Break();
        }


        /// <summary>
        /// Returns null only when both source and type are empty. Otherwise a new grant entry is
        /// added and given the value.
        /// </summary>
        public cSubsidyValue AddSubsidy(string source, string type, decimal value)
        {
            if (string.IsNullOrEmpty(source) && string.IsNullOrEmpty(type))
                return null;
            else
            {
                cSubsidyValue subsidyResult = UnitGrantInput.AddNew(source, type);
                subsidyResult.Value.SetValue(value);
                return subsidyResult;
            }
        }

        [DependsOn(6120)]
        [DependsOn(6272)]
        [Affects(6002)]
        public void SalesPercentAtOutsetChanged()
        {
            // Monthly sales, or no sales at the outset, rule out deferring the initial sale.
            // DeferInitialSaleYearsChanged clears monthly sales the other way round.
            CalculateSalesPercentAtOutset();
            if (SalesPerMonth > 0 || SalesPercentAtOutset == 0)
                DeferInitialSaleYears.SetValue(0);
        }

        [DependsOn(6002)]
        [Affects(6272)]
        public void DeferInitialSaleYearsChanged()
        {
            if ((int)DeferInitialSaleYears > 0)
                SalesPerMonth.SetValue(0);
        }


        /// <summary>
        /// Cannot be made an override as we do not have a base distribution
        /// </summary>	
        [Affects(5957)]
        public void CalculateAllocatedSubsidy()
        {
            // The subsidy comes only from the appraisal override. With no override, the allocated
            // subsidy is null.
            decimal? result = 0M;

            if (Appraisal.SubsidyOverride.GetValue() != null)
                result = this.GetAllocation("", "", Appraisal.SubsidyOverride.GetValue().Value);
            else
                result = null;

            AllocatedSubsidy.SetValue(result);
        }

        [Affects(5958)]
        public void CalculateAllocatedAcquisitionCost()
        {
            // Without an override, the scheme delta per unit is added to this unit's VAT-inclusive
            // share. For example, a delta of 10000 over 20 units gives 500, plus a business share
            // of 1200 gives 1700. A null delta makes the whole result null.
            decimal? result = 0M;
            if (Appraisal.AcqCostsOverride.GetValue() != null)
                result = GetAllocation("", "", Appraisal.AcqCostsOverride.GetValue().Value);
            else
            {
                decimal? fromSchemeDelta = Converter.Divide(Appraisal.SchemeAcqCostsDelta.GetValue(), Appraisal.SumUnits.GetValue());
                decimal fromBusinessModel = GetAllocatedCost(Appraisal.BusinessAcquisitionCosts, true);
                result = fromSchemeDelta + fromBusinessModel;
            }
            AllocatedAcquisitionCost.SetValue(result);
        }
        /// <summary>
        /// The ex-VAT figure leaves out the scheme delta.
        /// </summary>
        public decimal AllocatedAcquisitionCostExVat => GetAllocatedCost(Appraisal.BusinessAcquisitionCosts, false);

        [Affects(5968)]
        public void CalculateAllocatedWorksCost()
        {
            decimal? result = 0M;
            if (Appraisal.WorksCostsOverride.GetValue() != null)
                result = GetAllocation("", "", Appraisal.WorksCostsOverride.GetValue().Value);
            else
            {
                decimal? fromSchemeDelta = Converter.Divide(Appraisal.SchemeWorksCostsDelta.GetValue(), Appraisal.SumUnits.GetValue());
                decimal fromBusinessModel = GetAllocatedCost(Appraisal.BusinessWorksCosts, true);
                result = fromSchemeDelta + fromBusinessModel;
            }
            AllocatedWorksCost.SetValue(result);
        }
        public decimal AllocatedWorksCostExVat
        {
            get
            {
                // Unlike the acquisition figure, the works ex-VAT figure includes the per-unit
                // delta and treats a null delta as 0.
                return Converter.Divide(Appraisal.SchemeWorksCostsDelta.GetValue(), Appraisal.SumUnits.GetValue()).GetValueOrDefault()
                    + GetAllocatedCost(Appraisal.BusinessWorksCosts, false);
            }
        }
        [DependsOn(5239)]
        [Affects(5959)]
        public void CalculateAllocatedFeesCost()
        {
            // The order is: override, then analysed fees, then the fees assumption times
            // acquisition-plus-works cost. If none apply, the result is null.
            decimal? result = null;
            if (Appraisal.FeesOverride.GetValue() != null)
                result = GetAllocation("", "", Appraisal.FeesOverride.GetValue().Value);
            else if (Appraisal.AnalyseFees.GetValue())
            {
                decimal? fromSchemeDelta = Converter.Divide(Appraisal.SchemeFeesDelta.GetValue(), Appraisal.SumUnits.GetValue());
                decimal fromBusinessModel = GetAllocatedCost(Appraisal.BusinessFeeCosts, true);
                result = fromSchemeDelta + fromBusinessModel;
            }
            else if ((bool)Appraisal.UseFeesAssumption)
                result = Appraisal.FeesAssumption * TotalAcqWksCost;
            AllocatedFeesCost.SetValue(result);
        }
        public decimal AllocatedFeesCostExVat => GetAllocatedCost(Appraisal.BusinessFeeCosts, false);

        [Affects(5967)]
        public void CalculateAllocatedOtherCost()
        {
            decimal? result = null;
            if (Appraisal.OtherCostsOverride.GetValue() != null)
                result = GetAllocation("", "", Appraisal.OtherCostsOverride.GetValue().Value);
            else
            {
                decimal? fromSchemeDelta = Converter.Divide(Appraisal.SchemeOtherCostsDelta.GetValue(), Appraisal.SumUnits.GetValue());
                decimal fromBusinessModel = GetAllocatedCost(Appraisal.BusinessOtherCosts, true);
                result = fromSchemeDelta + fromBusinessModel;
            }
            AllocatedOtherCost.SetValue(result);
        }
        public decimal AllocatedOtherCostExVat => GetAllocatedCost(Appraisal.BusinessOtherCosts, false);

        private decimal GetAllocatedCost(IEnumerable list, bool addVat)
        {
            // Zero or null Units gives 0. An item that is not a cCostBase adds 0.
            if (0 == Units.GetValue().GetValueOrDefault() || list == null)
                return 0M;
            decimal result = 0M;
            foreach (object item in list)
                result += GetAllocatedCost(item as cCostBase, addVat);
            return result;
        }

        /// <summary>
        /// One unit's share of <paramref name="cost"/> (its inflated total, with its VAT when <paramref name="addVat"/>).
        /// </summary>
        private decimal GetAllocatedCost(cCostBase cost, bool addVat)
        {
            // A cost that does not apply to this unit adds nothing. addVat chooses the gross total
            // over the inflated applied total, and a null total counts as 0.
            if (cost == null || !Applies(cost.AppliesTo.GetValue()))
                return 0M;
            decimal? total = addVat ? cost.GrossTotal.GetValue() : cost.InflatedAppliedTotal.GetValue();
            return GetAllocation(cost.Allocation.GetValue(), cost.AppliesTo.GetValue(), total.GetValueOrDefault());
        }
        internal int GetFundingYear(DateTime dt)
        {
            // Months after FundingYearEndMonth belong to the next funding year. For example, if
            // that month were 3, May 2022 would be funding year 2023.
            if (dt.Month > cBusinessAppraisal.FundingYearEndMonth)
                return dt.Year + 1;
            return dt.Year;
        }
    }
}
