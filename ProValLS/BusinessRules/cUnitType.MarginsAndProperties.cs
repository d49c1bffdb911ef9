using DRABETRO.BL.Core;
using SelleRia;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using System.Windows.Media;
using Interfaces;
using ProValCashflow;
using LandscapeHelper;
using System.Xml.Serialization;
using System.Runtime.CompilerServices;

namespace ProValLS.BusinessRules
{
    public partial class cUnitType : IPhasable, IWarningSource, IHasCashflow, IHandoverOffset
    {
        #region PRA - Measure of Deficit

        /// <summary>
        /// Calculate Cost Delta <br/>—<br/>
        /// Find the cost delta where the ForwardFundedGap ends delta years earlier than it would otherwise.
        /// </summary>
        /// <remarks>
        /// At fixed rent and sales prices, changing costs changes the NPV of S-R+B. Cost changes would not affect a 
        /// second mortgage (other than by deferring some drawdowns). The further the Forward Funding GAP goes into 
        /// the future, the greater the sensitivity of the NPV to costs. So we find a value for the cost delta that 
        /// gives the required effect, without worrying about how much second mortgage it creates.
        /// </remarks>
        /// <date>2020/03/29</date>
        [Depends(nameof(UnitGrantValRcvd))]
        [Depends(nameof(LoanAdjustment))]
        [Depends(nameof(AdditionalCapitalContribution))]
        [Depends(nameof(Year1GrossRent))]
        [Depends(nameof(HandOverOffset))]
        [Depends(nameof(LongTermLoanSource))]
        [Depends(nameof(TargetPRADeficitYears))]
        [Depends(nameof(Year1Depreciation))]
        [Depends(nameof(Amortization))]
        [Depends(nameof(AllocatedOpeningLoan))]
        [Depends(nameof(ResidualLoan))]
        [Depends(nameof(IsLeasehold))]
        [Affects(nameof(InvestmentShortfallAtTargetPRADeficitYears))]
        [ExternalDependency(ExternalDependency.Sources.Appraisal, DataLinkEnum.Questions.aUsePraDeficitYearsMeasure)]
        public void CalculateInvestmentShortfallAtTargetPRADeficitYears()
        {
            // With PRA off, or with no LTCF year 1, the method returns without setting anything,
            // so the previous value stays in place.
            if (!cAppraisalSharedProperies.Configuration.UsePRA)
                return;
            if (LTCF.GetYear1(GetYear1MonthsOffset()) == null)
                return;
            // A zero opening loan or a missing target clears the measure to null.
            if (AllocatedOpeningLoan.GetValue().IsEquivalentTo(0) || TargetPRADeficitYears.GetValue() == null)
            {
                InvestmentShortfallAtTargetPRADeficitYears.SetValue(null);
                return;
            }

            // Initial guess: (year-1 rent − Year1Depreciation) / (year-1 loan rate − Amortization)
            // − AllocatedOpeningLoan. For example, (10,000 − 2,000) / (0.05 − 0.01) = 200,000, and
            // minus an opening loan of 150,000 gives 50,000.
            var guessAsNumerator = GetRentPerYear(1) - Year1Depreciation.GetValue();
            var guessAsDenominator = GetLoanRate(1) - Amortization.GetValue();
            var guessAsYears = guessAsNumerator.Divide(guessAsDenominator);
            var allocatedOpeningLoanAsYears = AllocatedOpeningLoan.GetValue();
            var guessAsCostDelta = guessAsYears - allocatedOpeningLoanAsYears;
            // A null guess is treated as 0, which the next check turns into a null result.
            var zeroDeltaPRAValue = guessAsCostDelta ?? 0;

            // The search needs a nonzero starting size, so a zero guess gives no measure at all.
            if (zeroDeltaPRAValue == 0)
            {
                InvestmentShortfallAtTargetPRADeficitYears.SetValue(null);
                return;
            }

            var costDelta = FindCostDeltaPRAYears(zeroDeltaPRAValue);
            // The reported shortfall is the cost delta found, less ResidualLoan.
            InvestmentShortfallAtTargetPRADeficitYears.SetValue(costDelta - ResidualLoan.GetValue());
        }

        /// <summary>
        /// Uses a simple binary search algorithm
        /// </summary>
        /// <param name="initialGuess"></param>
        /// <returns></returns>
        decimal? FindCostDeltaPRAYears(decimal initialGuess)
        {
            if (!cAppraisalSharedProperies.Configuration.UsePRA)
                return null;

            // Binary search for the cost delta at which the first shortfall year falls right after
            // TargetPRADeficitYears clear years. The bracket starts at plus and minus the absolute
            // value of the guess. The guess must be nonzero, because doubling zero never widens
            // the bracket; the caller returns early on a zero guess.
            var dLowerBounds = Math.Abs(initialGuess);

            var dUpperBounds = -dLowerBounds;
            var targetPRADeficitYears = TargetPRADeficitYears.GetValue() ?? 0;
            int iDeficitTestYear = 0;

            // Doubles the positive bound until at least the target number of leading years show no
            // shortfall. The inner count stops at target + 2, so the search never scans further
            // than that.
            do
            {
                dLowerBounds *= 2;
                iDeficitTestYear = 0;
                for (byte iYear = 1; iDeficitTestYear < targetPRADeficitYears + 2 /*looking for target+1 to be lastyear, but let's look 1 beyond that*/; iYear++)
                {
                    if (GetDeltaPRAForYear(dLowerBounds, iYear, targetPRADeficitYears + 2) > 0)
                    {
                        break; // first year that shortfall exists
                    }
                    else
                        iDeficitTestYear = iYear;
                }

            } while (dLowerBounds < decimal.MaxValue / 2
                     && iDeficitTestYear < targetPRADeficitYears);

            // If the bound passed half of decimal.MaxValue without reaching the target, no bracket
            // was found and the result is null.
            if (dLowerBounds > decimal.MaxValue / 2)
            {
                return null;
            }

            // Doubles the negative bound, making it more negative, until the count of leading
            // years without a shortfall no longer exceeds the target.
            do
            {
                dUpperBounds *= 2;
                iDeficitTestYear = 0;
                for (byte iYear = 1; iDeficitTestYear < targetPRADeficitYears + 2 /*looking for target+1 to be lastyear, but let's look 1 beyond that*/; iYear++)
                {
                    if (GetDeltaPRAForYear(dUpperBounds, iYear, targetPRADeficitYears + 2) > 0)
                    {
                        break; // first year that shortfall exists
                    }
                    else
                        iDeficitTestYear = iYear;
                }
            } while (dUpperBounds > decimal.MinValue / 2
                     && iDeficitTestYear > targetPRADeficitYears);

            // If the bound went below half of decimal.MinValue without a bracket, the result is
            // null.
            if (dUpperBounds < decimal.MinValue / 2)
            {
                return null;
            }

            // At this point the two bounds have opposite signs, so adding them first cannot
            // overflow.
            decimal dGuess = (dUpperBounds + dLowerBounds) / 2.0m;
            int iNumIterations = MAX_PRA_ITERATIONS;

            // Each pass counts the leading years that have no positive delta. Here the scan stops
            // one year short of target + 2, so the count is at most target + 1.
            while (iNumIterations-- > 0 || iDeficitTestYear.IsEquivalentTo(targetPRADeficitYears))
            {
                iDeficitTestYear = 0;

                for (byte iYear = 1; iYear < targetPRADeficitYears + 2 /*looking for target+1 to be lastyear, but let's look 1 beyond that*/; iYear++)
                {
                    if (GetDeltaPRAForYear(dGuess, iYear, targetPRADeficitYears + 2) > 0)
                    {
                        break; // first year that shortfall exists
                    }
                    else
                        iDeficitTestYear = iYear;
                }
                // A count below the target moves dUpperBounds to the guess, and a count above it
                // moves dLowerBounds. Both bounds are kept when the count equals the target,
                // because the loop ends there.
                if (iDeficitTestYear < targetPRADeficitYears)
                    dUpperBounds = dGuess; // too negative
                else if (iDeficitTestYear > targetPRADeficitYears)
                    dLowerBounds = dGuess; // too positive
                if (iDeficitTestYear == targetPRADeficitYears)
                {
                    break; // we're done                    
                }

                // Halving each bound before adding keeps the sum inside the decimal range even
                // when a bound is near its limit.
                dGuess = dLowerBounds / 2.0m + dUpperBounds / 2.0m;
            }
            // If the iterations run out before the count equals the target, the last midpoint is
            // returned as it is.
            return dGuess;
        }
        #endregion

        #region Invt Shtfl & Net Margins

        /// <summary>
        /// Calculate Net Margin <br/>—<br/>
        /// ((House Price at Scenario End - Total Scheme Cost) / (House Price at Scenario End)) of a unit.
        /// </summary>
        /// <date>2013/09/11</date>
        [Depends(nameof(MarketValue))]
        [Depends(nameof(TotalSchemeCost))]
        [Depends(nameof(InitialSales))]
        [Affects(nameof(NetMargin))]
        public void CalculateNetMargin()
        {
            // Market value counts only when the unit has initial sales. Otherwise the margin is
            // null rather than a division by zero.
            decimal dMarketValue = 0;
            if (this.InitialSales.GetValue() > 0)
                dMarketValue = this.MarketValue.GetValue() ?? 0;

            if (dMarketValue == 0)
            {
                NetMargin.SetValue(null);
            }
            else
            {
                // For example, a market value of 200,000 and a scheme cost of 150,000 give
                // (200,000 − 150,000) / 200,000 = 0.25.
                NetMargin.SetValue((dMarketValue - this.TotalSchemeCost.GetValue()) / (decimal)(dMarketValue));
            }
        }

        /// <summary>
        /// Calculate Sales Margin.
        /// </summary>
        /// <remarks>
        /// SalesMargin is always mathematically equivalent to NetMargin, so just chuck into the appropriate pigeonhole
        /// </remarks>
        /// <date>2015/10/7</date>
        [Depends(nameof(NetMargin))]
        public void CalculateSalesMargin()
        {
            this.SalesMargin.SetValue(this.NetMargin.GetValue());
        }

        [Depends(nameof(InitialSales))]
        [Depends(nameof(TotalSubsidy))]
        [Depends(nameof(TotalSchemeCost))]
        [Depends(nameof(RecoverableGrant))]
        [Affects(nameof(ResidualLoan))]
        public void CalculateResidualLoan()
        {
            // For example, a subsidy of 30,000 plus sales of 100,000, minus a cost of 120,000 and
            // a recoverable grant of 5,000, leaves 5,000.
            ResidualLoan.SetValue((TotalSubsidy + InitialSales) - (TotalSchemeCost + RecoverableGrant));
        }

        /// <summary>
        /// Calculate Investment Shortfall. <br/>—<br/>
        /// Chooses the smallest of InvestmentShortfallAtTargetIRR, InvestmentShortfallAtTargetPRA,
        /// InvestmentShortfallAtTargetPRADeficitYears and InvestmentShortfallAtTargetSalesMargin to display.
        /// </summary>
        /// <remarks>
        /// The investment shortfall shows the difference between the invested grant, and what the required grant is
        /// to maintain the target<br />
        /// - IRR<br />
        /// - PRA<br />
        /// - PRA deficit years<br />
        /// - Sales Margin
        /// </remarks>
        /// <date>2013/09/10</date>
        [Depends(nameof(InvestmentShortfallAtTargetIRR))]
        [Depends(nameof(InvestmentShortfallAtTargetPRADeficitYears))]
        [Depends(nameof(InvestmentShortfallAtTargetPRA))]
        [Depends(nameof(InvestmentShortfallAtTargetSalesMargin))]
        [Affects(nameof(InvestmentShortfall))]
        [ExternalDependency(ExternalDependency.Sources.Appraisal, DataLinkEnum.Questions.aUsePraDeficitYearsMeasure)]
        public void CalculateInvestmentShortfall()
        {
            // With PRA off, the method returns early and the shortfall keeps its previous value.
            if (!cAppraisalSharedProperies.Configuration.UsePRA)
                return;
            // PFP market-sale units always get a shortfall of 0, not the smallest of the measures.
            if (this.IsPFPMarketSale)
            {
                this.InvestmentShortfall.SetValue(0);
                return;
            }
            
            var irrMeasure = InvestmentShortfallAtTargetIRR.GetValue();
            var praMeasure = InvestmentShortfallAtTargetPRA.GetValue();
            var praYearMeasure = InvestmentShortfallAtTargetPRADeficitYears.GetValue();
            var salesMeasure = InvestmentShortfallAtTargetSalesMargin.GetValue();

            var shortFall = Min(irrMeasure, praMeasure, praYearMeasure, salesMeasure);

            InvestmentShortfall.SetValue(shortFall);
        }

        /// <summary>
        /// Return the smallest of the supplied values, ignoring those without a value
        /// </summary>
        /// <param name="x">Value to compare</param>
        /// <param name="y">Value to compare</param>
        /// <param name="z">Value to compare</param>
        /// <param name="t">Value to compare</param>
        /// <returns>Returns the smallest argument, or null if none has a value</returns>
        decimal? Min(decimal? x, decimal? y, decimal? z, decimal? t)
        {
            // Missing values become decimal.MaxValue so that they never win the comparison. For
            // example, Min(null, 5, −3, null) is −3.
            var d = Math.Min(x ?? decimal.MaxValue, y ?? decimal.MaxValue);
            d = Math.Min(d, z ?? decimal.MaxValue);
            d = Math.Min(d, t ?? decimal.MaxValue);
            // A result of decimal.MaxValue means that every input was null. An input that really
            // equals decimal.MaxValue is also treated as missing.
            if(d == decimal.MaxValue)
            {
                return null;
            }
            return d;
        }

        /// <summary>
        /// Calculate Real IRR.<br/>—<br/>
        /// Simply do a Fund Difference on the Unit IRR and the Base IRR.
        /// </summary>
        /// <date>2013/10/02</date>
        [Depends(nameof(UnitIRR))]
        [Affects(nameof(RealIRR))]
        public void CalculateRealIRR()
        {
            // Real IRR here is the unit IRR less the appraisal base rate.
            RealIRR.SetValue(this.UnitIRR.GetValue() - this.Appraisal.BaseRate.GetValue());
        }

        /// <summary>
        /// Calculate NPVAtTargetIRR <br/>—<br/>
        /// The method uses the target IRR, with the base rate added when the target is a real IRR.
        /// </summary>
        /// <date>2019/01/03</date>
        [Depends(nameof(TargetIRR))]
        [Affects(nameof(NPVAtTargetIRR))]
        [ExternalDependency(ExternalDependency.Sources.Appraisal, DataLinkEnum.Questions.uTargetIRR)]
        public void CalculateNPVAtTargetIRR()
        {
            if (this.TargetIRR.GetValue() != null)
            {

                // With UseRealIRRForTarget set, the target is taken as real and the base rate is
                // added to make it nominal. For example, 3% + 2% discounts at 5%. This is the
                // reverse of CalculateRealIRR.
                var targetIRR = cAppraisalSharedProperies.Configuration.UseRealIRRForTarget
                    ? this.TargetIRR.GetValue().Value + Appraisal.BaseRate.GetValue()
                    : TargetIRR.GetValue().Value;

                var valueNpvAtTargetIRR = this.GetNPV(targetIRR);
                this.NPVAtTargetIRR.SetValue(valueNpvAtTargetIRR);
            }
            else
            {
                this.NPVAtTargetIRR.SetValue(null);
            }
        }
        #endregion

        #region ShareableIndicators
        /// <summary>
        /// IsShared
        /// </summary>
        /// <remarks>
        /// <date>2013/11/6</date>
        /// </remarks>
        public bool IsShared => SalesPercentAtOutset.GetValue() > 0 && SalesPercentAtOutset.GetValue() < 1;

        /// <summary>
        /// IsSharedEquity
        /// </summary>
        /// <remarks>
        /// <date>2013/11/6</date>
        /// </remarks>
        public bool IsSharedEquity => "Shared Equity".IsEquivalentTo(DrabetroProductType.GetValue(), StringComparison.InvariantCulture);
        #endregion

        [IgnoreDefault]
        [PropID(5230)]
        public AnswerLight<Guid?> DefaultID { get; internal set; } = null;

        [IgnoreDefault]
        [PropID(6357)]
        public AnswerLight<int> Order { get; internal set; } = null;

        [XmlIgnore]
        [JsonIgnore]
        [PropID(6358)]
        public AnswerLight<bool> IsValid { get; internal set; }

        [PropID(6006)]
        public AnswerLight<string> ColumnName { get; internal set; } = null;

        [PropID(6039)]
        public Answer<string> MajorRepairs_LifeCycleCost { get; internal set; }

        [PropID(6040)]
        public SerializableLifeCycleCost MajorRepairs_LifeCycleCostItem { get; internal set; }

        [PropID(5027)]
        public ToYears LifeCycleCostDetails { get; internal set; } = null;

        /// <summary>
        /// The depreciation set available for a specific unit
        /// </summary>
        [PropID(5038)]
        public Answer<IDepreciationSet> DepreciationSet { get; internal set; } = null;

        /// <summary>
        /// Determined by the presence of a value greater than zero in the unit's Ground Rent p.a. (real) or Peppercorn question.
        /// </summary>
        [PropID(5040)]
        public Answer<bool> IsLeasehold { get; internal set; }

        [PropID(5039)]
        public ToYears DepreciationDetails { get; internal set; }

        [PropID(5041)]
        ToYears PRADetails { get; set; } = null;

        /// <summary>
        /// Needs Jan 99 Value
        /// </summary>
        [PropID(6099)]
        public Answer<bool> NeedsJan99Value { get; internal set; }

        [PropID(5998)]
        public ToYears ComRentPerM2PerYear { get; internal set; }

        [PropID(6350)]
        public ToYears ComRentPerFt2PerYear { get; internal set; }

        [PropID(5982)]
        public ToYears Allowances_ManagingAgent { get; internal set; }

        [PropID(5981)]
        public ToYears Allowances_ManagementAllowance { get; internal set; }

        [PropID(5980)]
        public ToYears Allowances_MaintenanceAllowance { get; internal set; }

        [PropID(5985)]
        public ToYears Allowances_ServiceCosts { get; internal set; }

        [PropID(5984)]
        public ToYears Allowances_Reinstatement { get; internal set; }

        [PropID(5983)]
        public ToYears Allowances_OtherAllowance { get; internal set; }

        [PropID(5986)]
        public ToYears Allowances_VoidsPcGrossRents { get; internal set; }


        [PropID(6124)]
        public ToYears ServiceCharges { get; internal set; }

        [PropID(6125)]
        public Answer<bool> ServiceChargesAlreadyIncludedInRent { get; internal set; }

        [PropID(6011)]
        public ToYears GroundRentPA { get; internal set; }

        /// <summary>
        /// Total Grant Input
        /// </summary>
        [PropID(6178)]
        public cSubsidyValues UnitGrantInput { get; internal set; } = null;

        /// <summary>
        /// Capital Value at End of Life
        /// </summary>
        /// <remarks>
        /// The inflated unsold equity at the end of the discount period.
        /// </remarks>
        /// <date>2020/09/04</date>
        [PropID(6186)]
        public Answer<decimal> CapitalValueAtEndOfLife { get; internal set; }

        [Depends(nameof(DiscountPeriod))]
        public void CalculateCapitalValueAtEndOfLife()
        {
            // Measured at the end of year DiscountPeriod. The value is cast to byte for the call.
            CapitalValueAtEndOfLife.SetValue(GetInflatedUnsoldEquityAtEndOfYear((byte)DiscountPeriod.GetValue()));
        }

        /// <summary>
        /// The milestone at which the custom NPV is measured.
        /// </summary>
        [PropID(6185)]
        public Answer<string> CustomNpvMilestone { get; internal set; }

        [PropID(6184)]
        public Answer<decimal> NpvAtCustomMilestone { get; internal set; }

        [Depends(nameof(CustomNpvMilestone))]
        [Depends(nameof(NetPresentValueAtFirstHandover))]
        public void CalculateNpvAtCustomMilestone()
        {
            var valueNPVAtMilestone = NetPresentValueAtFirstHandover.GetValue();
            // A blank or whitespace milestone falls back to the NPV at first handover.
            if (!string.IsNullOrWhiteSpace(CustomNpvMilestone.GetValue()))
            {          
                valueNPVAtMilestone = GetNPVAtMilestone(CustomNpvMilestone.GetValue());
            }
            NpvAtCustomMilestone.SetValue(valueNPVAtMilestone);
        }

        [PropID(6082)]
        public ToYears OtherCapitalReceiptsList { get; internal set; }

        /// <summary>
        /// LTCF
        /// </summary>
        [IgnoreDefault]
        [XmlIgnore]
        [JsonIgnore]
        [PropID(5918)]
        public ILTCFInfo LTCF { get; internal set; } = null;
        
        /// <summary>
        /// Loan rates
        /// </summary>
        [PropID(6035)]
        [SkipDispose]
        public ToYears LoanRates { get; internal set; } = null;

        [XmlIgnore]
        [JsonIgnore]
        [PropID(5919)]
        public CombinedCashflow Cashflow { get; internal set; }

        public Brush Background { get => DrabetroProductTypeObject.GetValue().BackgroundColour; }

        #region Interface IHasCashflow
        public ToYears GetLoanRates()
        {
            return LongTermLoanSource.LoanRates;
        }
        #endregion

        internal string ColumnLetter
        {
            get
            {
                if (Appraisal == null || Appraisal.UnitTypes == null) return "";
                int iIndex = Appraisal.UnitTypes.IndexOf(this);

                if (Appraisal.IsPartOfConsolidation)
                {
                    // Within a consolidation, the index runs across all units of the
                    // consolidation, so the letters continue from unit to unit instead of
                    // restarting for each appraisal.
                    iIndex = (Appraisal.ParentElement as cConsolidation).AllUnits.ToList().IndexOf(this);
                }

                //The first 26 is single digit, after that we need Double ie AA-Z Z.
                if (iIndex < 26) return ((char)(65 + iIndex)).ToString();
                // Two letters are used from index 26 on. For example, 26 gives AA, 51 gives AZ and
                // 52 gives BA.
                if (iIndex < 676) //26*26
                {
                    int iMod = (iIndex / 26) - 1; //-1 to start at A for first column, as 65-64=1=A, becomes 0.
                    int iRemainder = iIndex % 26; //Then count to 26, so at column index 0, iRemainder is 0

                    return ((char)(65 + iMod)).ToString() + ((char)(65 + iRemainder)).ToString();
                }

                //# to big for 2 letters, need ?
                DebugOnlyBase.Break();
                return "???";
            }
        }

        /// <summary>
        /// DefaultName
        /// </summary>
        /// <remarks>
        /// <date>2013/09/19</date>
        /// </remarks>
        public string DefaultName
        {
            get
            {
                if (this.Bedrooms == null || this.Bedrooms.GetValue() == 0 || this.Flat == null || this.DrabetroProductType == null || this.Appraisal == null || this.Appraisal.UnitTypes == null || !this.Appraisal.UnitTypes.Contains(this))
                {
                    // If any part of the descriptive name is missing, or the unit is not in its
                    // appraisal's list, the name falls back to the column letter.
                    return "Unit " + ColumnLetter + "?";
                }

                return string.Format(
                    "{0} bed {1} {2}?",
                    this.Bedrooms.GetValue(),
                    Flat.GetValue() ? International.LocalisedWithComment("Flat","Flat or house") : International.LocalisedWithComment("House", "Flat or house"),
                    DrabetroProductType.GetValue()
                    );
            }
        }

        /// <summary>
        /// LAName
        /// </summary>
        /// <remarks>
        /// <date>2014/1/15</date>
        /// </remarks>
        public string LocalAuthorityName { get { return Appraisal.LocalAuthorityName; } }

        /// <summary>
        /// TotalCommercialMSV
        /// </summary>
        /// <remarks>
        /// <date>2013/09/18</date>
        /// </remarks>
        public decimal TotalCommercialMSV
        {
            // Only commercial units count here, and a missing market value counts as 0.
            get { return Commercial == true ? MarketValue.GetValue() ?? 0 : 0; }
        }

        /// <summary>
        /// TotalResidentialMSV
        /// </summary>
        /// <remarks>
        /// <date>2013/09/18</date>
        /// </remarks>
        public decimal TotalResidentialMSV
        {
            get { return Commercial == false ? MarketValue.GetValue() ?? 0 : 0; }
        }

        /// <summary>
        /// GrossResFloorArea
        /// </summary>
        /// <remarks>
        /// <date>2013/09/18</date>
        /// </remarks>
        public decimal GrossResFloorArea
        {
            get { return Commercial.GetValue() == false ? GrossArea.GetValue() : 0; }
        }

        /// <summary>
        /// GrossComFloorArea
        /// </summary>
        /// <remarks>
        /// <date>2013/09/18</date>
        /// </remarks>
        public decimal GrossComFloorArea
        {
            get { return Commercial.GetValue() == true ? GrossArea.GetValue() : 0; }
        }

        /// <summary>
        /// TotalAcquisitionCost.
        /// </summary>
        /// <value>Total Acquisition Cost (exVAT).</value>
        /// <remarks>
        /// <date>2013/09/16</date>
        /// </remarks>
        internal decimal TotalAcquisitionCostExVat { get { return (UnitAcquisitionCost_Inflated.GetValue() ?? 0) + this.AllocatedAcquisitionCostExVat; } }

        /// <summary>
        /// TotalWorksCost
        /// </summary>
        /// <remarks>
        /// <date>2013/09/16</date>
        /// </remarks>
        internal decimal TotalWorksCostExVat { get { return (UnitWorksCost_Inflated.GetValue() ?? 0) + this.AllocatedWorksCostExVat; } }

        /// <summary>
        /// TotalFeesCost
        /// </summary>
        /// <remarks>
        /// <date>2013/09/16</date>
        /// </remarks>
        internal decimal TotalFeesCostExVat { get { return (UnitFeesCost_Inflated.GetValue() ?? 0) + this.AllocatedFeesCostExVat; } }

        /// <summary>
        /// TotalOtherCost
        /// </summary>
        /// <remarks>
        /// <date>2013/09/16</date>
        /// </remarks>
        decimal TotalOtherCostExVat { get { return (UnitOtherCosts_Inflated.GetValue() ?? 0) + this.AllocatedOtherCostExVat; } }

        internal short UnitAcqInflationYears
        {
            get
            {
                if (UnitAcqCostBaseYearEnd.GetValue() != null)
                {
                    // Years of inflation = funding year of the inflate-to date − (base year end −
                    // 1). This counts the base year itself, so a base year end of Y and a funding
                    // year of Y + 3 give 4. With no base year or no cashflow date, the result is
                    // 0.
                    var fromDate = GetCashflowDate(UnitAcqInflateTo.GetValue());
                    if (fromDate != null)
                        return (short)(cBusinessAppraisal.GetFundingYear(fromDate.Value) - (UnitAcqCostBaseYearEnd.GetValue().Value - 1));

                    return 0;
                }
                return 0;
            }
        }
        internal short UnitWorksInflationYears
        {
            get
            {
                if (UnitWksCostBaseYearEnd.GetValue() != null)
                {
                    var fromDate = GetCashflowDate(UnitWorksInflateTo.GetValue());
                    if (fromDate != null)
                        return (short)(cBusinessAppraisal.GetFundingYear(fromDate.Value) - (UnitWksCostBaseYearEnd.GetValue().Value - 1));

                    return 0;
                }
                return 0;
            }
        }
        internal short UnitFeesInflationYears
        {
            get
            {
                if (UnitFeesCostBaseYearEnd.GetValue() != null)
                {
                    var fromDate = GetCashflowDate(UnitFeesInflateTo.GetValue());
                    if (fromDate != null)
                        return (short)(cBusinessAppraisal.GetFundingYear(fromDate.Value) - (UnitFeesCostBaseYearEnd.GetValue().Value - 1));

                    return 0;
                }
                return 0;
            }
        }
        internal short UnitOtherInflationYears
        {
            get
            {
                if (UnitOtherCostsBaseYearEnd.GetValue() != null)
                {
                    var fromDate = GetCashflowDate(UnitOtherInflateTo.GetValue());
                    if (fromDate != null)
                        return (short)(cBusinessAppraisal.GetFundingYear(fromDate.Value) - (UnitOtherCostsBaseYearEnd.GetValue().Value - 1));

                    return 0;
                }
                return 0;
            }
        }

        /// <summary>
        /// GroundFloorArea
        /// </summary>
        /// <remarks>
        /// <date>2013/10/23</date>
        /// </remarks>
        public decimal GroundFloorArea
        {
            // Storeys below 1 count as 1, so the division never uses zero or a fraction. For
            // example, 120 over 2 storeys gives 60.
            get { return this.GrossArea.GetValue() / (this.Storeys.GetValue() < 1 ? 1 : this.Storeys.GetValue()); }
        }

        /// <summary>
        /// AllocatedAcres
        /// </summary>
        /// <remarks>
        /// <date>2013/10/23</date>
        /// </remarks>
        public decimal AllocatedAcres
        {
            get
            {
                // A positive plotting density gives the acres per unit directly. For example, a
                // density of 20 gives 0.05. Otherwise the site acres are shared out by this unit's
                // part of the total ground floor area.
                if(RLV_PlotingAverageDensity.GetValue() > 0)
                {
                    return 1 / RLV_PlotingAverageDensity.GetValue();
                }
                decimal multiplier = (decimal)Appraisal.Header.Acres;
                decimal? division = GroundFloorArea.Divide(Appraisal.TotalGroundFloorArea);
                // If that share comes out null, the allocation is 0.
                return (multiplier * division) ?? 0;
            }
        }

        /// <summary>
        /// AllocatedHectares
        /// </summary>
        /// <remarks>
        /// <date>2013/10/23</date>
        /// </remarks>
        public decimal AllocatedHectares { get { return AllocatedAcres * 0.404685642m; } }

        /// <summary>
        /// TotalSchemeCostExInterest
        /// </summary>
        /// <remarks>
        /// <date>2013/10/23</date>
        /// </remarks>
        public decimal TotalSchemeCostExInterest { get { return TotalAcquisitionCost.GetValue() + TotalWorksCost.GetValue() + TotalFeesCost.GetValue() + TotalOtherCosts.GetValue(); } }

        /// <summary>
        /// TotalSchemeCostExInterestMinusSubsidy
        /// </summary>
        /// <remarks>
        /// <date>2013/10/23</date>
        /// </remarks>
        public decimal TotalSchemeCostExInterestMinusSubsidy { get { return TotalSchemeCostExInterest - TotalSubsidy.GetValue(); } }

        /// <summary>
        /// ExtraDevCFHandoverAllocation
        /// </summary>
        /// <remarks>
        /// <date>2014/06/03</date>
        /// </remarks>
        public decimal ExtraDevCFHandoverAllocation
        {
            get
            {
                // Every unit takes its cost less subsidy when the appraisal has no year-1 gross
                // rent at all. Otherwise only units with a positive year-1 rent do, and the rest
                // get 0.
                if (Appraisal.Year1GrossRent == 0 || Year1GrossRent > 0)
                {
                    return TotalSchemeCostExInterestMinusSubsidy;
                }
                return 0;
            }
        }

        /// <summary>
        /// DevCashExpenditureWeight
        /// </summary>
        /// <remarks>
        /// <date>2014/06/03</date>
        /// </remarks>
        public decimal DevCashExpenditureWeight
        {
            get
            {
                decimal sum = 0;
                foreach (cUnitType oUnit in Appraisal.UnitTypes)
                {
                    // The sum is weighted by unit count, but the numerator below is for a single
                    // unit, so the weight is per unit. For example, 10 units at 100,000 and 5 at
                    // 200,000 sum to 2,000,000, so each of the first 10 units weighs 0.05.
                    sum += Math.Abs((decimal)(oUnit.SafeUnits * oUnit.TotalSchemeCostExInterest));
                }
                if (sum.IsEquivalentTo(0))
                {
                    // When every weighted cost is zero, each unit gets an equal share of 1 /
                    // SumUnits.
                    return (decimal)(1 / (double)Appraisal.SumUnits.GetValue());
                }
                return Math.Abs((decimal)(TotalSchemeCostExInterest.Divide(sum) ?? 0));
            }
        }

        /// <summary>
        /// DevCashIncomeWeight
        /// </summary>
        /// <remarks>
        /// <date>2014/06/03</date>
        /// </remarks>
        public decimal DevCashIncomeWeight
        {
            get
            {
                decimal sum = 0;
                foreach (cUnitType oUnit in Appraisal.UnitTypes)
                {
                    // The same per-unit weighting as DevCashExpenditureWeight, but based on
                    // TotalSubsidy.
                    sum += Math.Abs((decimal)(oUnit.SafeUnits * oUnit.TotalSubsidy));
                }
                if (sum.IsEquivalentTo(0))
                {
                    return (decimal)(1 / (double)Appraisal.SumUnits.GetValue());
                }
                return Math.Abs(TotalSubsidy.GetValue().Divide(sum) ?? 0);
            }
        }

        /// <summary>
        /// AllocatedOpeningLoanExInterest
        /// </summary>
        /// <remarks>
        /// <date>2013/10/23</date>
        /// </remarks>
        public decimal AllocatedOpeningLoanExInterest
        {
            get
            {
                return TotalSchemeCostExInterest - ((UnitGrantValRcvd.GetValue() ?? 0) + LoanAdjustment.GetValue() + AdditionalCapitalContribution.GetValue());
            }
        }

        /// <summary>
        /// TotalSchemeCostExVat
        /// </summary>
        /// <remarks>
        /// <date>2013/10/23</date>
        /// </remarks>
        public decimal TotalSchemeCostExVat { get { return TotalAcquisitionCostExVat + TotalWorksCostExVat + TotalFeesCostExVat + TotalOtherCostExVat - TotalInterest.GetValue(); } }

        /// <summary>
        /// TotalAcqWksExVat.
        /// </summary>
        /// <value>Total Acq + Wks Cost (exVAT).</value>
        /// <remarks>
        /// <date>2014/06/03</date>
        /// </remarks>
        public decimal TotalAcqWksExVat { get { return TotalAcquisitionCostExVat + TotalWorksCostExVat; } }

        /// <summary>
        /// TotalVAT.
        /// </summary>
        /// <value>Total Cost VAT.</value>
        /// <remarks>
        /// <date>2013/12/16</date>
        /// </remarks>
        public decimal TotalVAT { get { return TotalSchemeCost.GetValue() - TotalSchemeCostExVat; } }

        /// <summary>
        /// TargetRentIsValid
        /// </summary>
        /// <remarks>
        /// <date>2013/12/16</date>
        /// </remarks>
        public bool TargetRentIsValid
        {
            get
            {
                if (Commercial.GetValue())//skip for com
                    return true;
                if (TargetRent.GetValue() > 0)
                    return true;

                // A unit other than a commercial one, with no positive target rent, is invalid if
                // any weekly rent uses a calculation method whose name contains "target" in any
                // case. A null method counts as empty.
                foreach (var rent in ResRentPerWeek)
                {
                    if (((string)rent.CalcMethod ?? "").ToLower().Contains("target"))
                        return false;


                }
                return true;
            }
        }

        internal int FundingYearEnd { get { return GetFundingYear(HandoverDate.GetValue()); } }

        [Depends(nameof(OccupancyOffset))]
        [Depends(nameof(SalesPerMonth))]
        [Depends(nameof(InitialSales))]
        [Depends(nameof(SalesPerMonth))]
        [Depends(nameof(SafeUnits))]
        [Affects(nameof(Month1Sales))]
        public void CalculateMonth1Sales()
        {
            // A positive occupancy offset leaves month 1 with no sales. Zero or negative sales per
            // month puts all initial sales in month 1. A rate between 0 and 1 gives none. A rate
            // of at least the unit count gives all of them.
            if (this.OccupancyOffset.GetValue() > 0)
            {
                Month1Sales.SetValue(0);
            }
            else if (this.SalesPerMonth.GetValue() <= 0)
            {
                Month1Sales.SetValue(InitialSales.GetValue());
            }
            else if (this.SalesPerMonth.GetValue() < 1)
            {
                Month1Sales.SetValue(0);
            }
            else if (this.SalesPerMonth.GetValue() >= this.SafeUnits)
            {
                Month1Sales.SetValue(InitialSales.GetValue());
            }
            else
            {
                // Only whole units sell in month 1. For example, 10 units at 3.7 per month with
                // initial sales of 500,000 give 3 / 10 × 500,000 = 150,000.
                decimal dMonth1Sales = Math.Floor(this.SalesPerMonth.GetValue());
                Month1Sales.SetValue(InitialSales.GetValue() * dMonth1Sales.Divide(SafeUnits) ?? 0);
            }
        }

        [Depends(nameof(InitialSales))]
        [Depends(nameof(Month1Sales))]
        [Affects(nameof(FutureSales))]
        public void CalculateFutureSales()
        {
            // Together, Month1Sales and FutureSales always add up to InitialSales.
            FutureSales.SetValue(this.InitialSales - this.Month1Sales);
        }

        /// <summary>
        /// HandOverDevCash
        /// </summary>
        /// <remarks>
        /// <date>2014/11/13</date>
        /// </remarks>
        public decimal HandoverAmount
        {
            get { return this.TotalSchemeCost.GetValue() - (this.UnitGrantValRcvd.GetValue() ?? 0); }
        }

        /// <summary>
        /// CashClosingBalance
        /// </summary>
        /// <remarks>
        /// <date>2014/11/13</date>
        /// </remarks>
        [PropID(6810)]
        public Answer<decimal> DevCashClosingBalance { get; internal set; }

        /// <summary>
        /// AllocatedOpeningLoanExSales
        /// </summary>
        /// <remarks>
        /// <date>2015/10/7</date>
        /// </remarks>
        public decimal AllocatedOpeningLoanExSales
        {
            // Month-1 sales are added back onto the opening loan. A unit type with no units gives
            // 0.
            get { return Units.GetValue() > 0 ? AllocatedOpeningLoan.GetValue() + Month1Sales : 0; }
        }

        /// <summary>
        /// AllocatedOpeningLoanIncSales
        /// </summary>
        /// <remarks>
        /// <date>2015/10/7</date>
        /// </remarks>
        public decimal AllocatedOpeningLoanIncSales
        {
            get { return AllocatedOpeningLoan.GetValue(); }
        }

        /// <summary>
        /// NPVEndDate the date at the discountperiod
        /// </summary>
        /// <remarks>
        /// Uses the NpvStartDate.
        /// </remarks>
        /// <date>2015/10/29</date>
        [XmlIgnore]
        [JsonIgnore]
        public DateTime NPVEndDate { get { return GetNPVEndDate(null); } }

        public DateTime GetNPVEndDate(int? discountPeriod)
        {
            // A null discount period falls back to the unit's DiscountPeriod, counted in whole
            // years from the NPV start date.
            return NpvStartDate.GetValue().AddYears(discountPeriod ?? DiscountPeriod.GetValue());
        }

        public bool IsSales { get { return DrabetroProductTypeObject.GetValue() != null && DrabetroProductTypeObject.GetValue().ptSale; } }

        /// <summary>
        /// YearOfFirstSale
        /// </summary>
        /// <remarks>
        /// <date>2015/11/13</date>
        /// </remarks>
        public byte YearOfFirstSale
        {
            get
            {
                // A deferral in years takes precedence. Otherwise integer division places offsets
                // of 0–11 months in year 1 and offsets of 12–23 months in year 2.
                if (DeferInitialSaleYears > 0)
                {
                    return (byte)DeferInitialSaleYears;
                }
                return (byte)(1 + (int)OccupancyOffset / 12);
            }
        }

        /// <summary>
        /// IsAnnuityRepaymentMethod
        /// </summary>
        /// <date>2015/12/17</date>
        public bool IsAnnuityRepaymentMethod
        {
            // With no long-term loan source, the method is taken as not annuity.
            get { return LongTermLoanSource != null && LongTermLoanSource.RepaymentMethod.GetValue() == LoanRepaymentMethods.Annuity; }
        }

        [XmlIgnore]
        [JsonIgnore]
        public SortedDictionary<DateTime, decimal> RentList
        {
            get
            {
                return _RentList;
            }
            set
            {
                _RentList = value;
                // Setting the list stamps RentListTimestamp and triggers updates for anything that
                // depends on it, even when the same list is assigned again. This is skipped while
                // the object is being disposed.
                if (!IsDisposing)
                {
                    this.RentListTimestamp.SetValue(DateTime.UtcNow);
                    this.RentListTimestamp.Value.TriggerUpdates();
                }
            }
        }
    }
}
