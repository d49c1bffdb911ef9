/*
 * Holds a unit type's named answers and its long-term cashflow lists, and recalculates five NPV
 * figures as at handover. Most properties are Answer or AnswerLight objects tagged with a PropID
 * number. Each Calculate…AtFH method reads one NPV answer, the unit's discount rate and
 * HandOverOffset, passes them through DiscountMonths, and stores the result in the matching …AtFH
 * answer. The IDs in each method's DependsOn attributes are the PropIDs of its inputs. Setting
 * NetRentList also stamps NetRentListTimestamp and triggers updates from it, while the capital
 * receipt and staircasing lists are plain stores.
 */
using Interfaces;
using LandscapeHelper;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using DRABETRO.BL.Core;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using UniqueScheme = System.UInt64;
using System.Runtime.CompilerServices;
using System.Windows;
namespace ProValLS.BusinessRules
{
    public partial class cUnitType : cPreviewUnitType
    {
        #region LTCF ranges
        /// <summary>
        /// Evaluated when updates are done, e.g. by <see cref="cLoan.CalcLoanRepaymentSchedule()"/> :
        /// it calculates annual values from an equivalent monthly list; the monthly list is evaluated when regular questions change  
        /// </summary>
        [XmlIgnore, JsonIgnore]
        public SortedDictionary<DateTime, decimal> NetRentList
        {
            // Returns the stored dictionary instance itself, so entries changed through this
            // getter do not refresh NetRentListTimestamp. Only assigning a whole new list through
            // the setter does that.
            get { return _NetRentList; }
            set
            {
                // The field is assigned before the timestamp is touched, so any update started by
                // TriggerUpdates already sees the new list.
                _NetRentList = value;
                // While the object is disposing, the new list is still stored, but no timestamp is
                // written and no updates are triggered.
                if (!IsDisposing)
                {
                    // The timestamp is set to the current UTC time first, and updates are then
                    // triggered from that timestamp's value. If the order were reversed, the
                    // updates would run against the old time.
                    NetRentListTimestamp.SetValue(DateTime.UtcNow);
                    NetRentListTimestamp.Value.TriggerUpdates();
                }
            }
        }
        
        /// <summary>
        /// This is an annual list
        /// </summary>
        [XmlIgnore, JsonIgnore]
        public SortedDictionary<DateTime, decimal> CapitalReceiptList
        {
            // Unlike NetRentList, getting or setting this list has no side effects, so assigning
            // it stamps nothing and triggers no recalculation.
            get { return _CapitalReceiptList; }
            set { _CapitalReceiptList = value; }
        }
        /// <summary>
        /// Evaluated when updates are done, e.g. by <see cref="cLoan.CalcLoanRepaymentSchedule()"/>
        /// </summary>
        public SortedDictionary<DateTime, decimal> StaircasingList
        {
            // Plain pass-through like CapitalReceiptList, with no timestamp or update trigger on
            // assignment.
            get { return _StaircasingList; }
            set { _StaircasingList = value; }
        }
        /// <summary>
        /// Converts the HandoverDate answer to DateTime with an explicit cast, so the start of the
        /// long-term cashflow is exactly the unit's handover date.
        /// </summary>
        internal DateTime LongTermCashflowStart =>
            (DateTime)HandoverDate;
        /// <summary>
        /// Returns a three-section .NET numeric format string (positive;negative;zero). Both signed
        /// sections use "#", so negative numbers lose their minus sign, and only zero is replaced
        /// by text.
        /// </summary>
        public string LoanRepaymentYearFormat
        {
            get
            { try
                {
                    // An allocated opening loan below 0.5, including any negative value, makes
                    // zero display as "n/a". Otherwise zero displays as "> " followed by
                    // Helper.MAX_LTCF_YEARS. For example, a loan of 0.3 gives "#;#;n/a".
                    if (AllocatedOpeningLoan.GetValue() < 0.5m)
                        return "#;#;n/a";
                    else
                        return $"#;#;> {Helper.MAX_LTCF_YEARS}";
                }
                catch (Exception)
                {
                    // If reading the loan throws, the exception is swallowed after this debug
                    // break, and the getter falls through to the "never" format.
                    DebugOnlyBase.Break();
                }
                // This line is reached only when the try block threw, because both branches above
                // return.
                return "#;#;never";
            }
            // Assignments are discarded, so the format always comes from the getter.
            set {; }
        }

        #endregion

        #region calculated properties at handover - includes inverse of a function, which inverts as the earliest cash arises first, hence why used, and does the opposite of <see cref="Helper.ApplyTimeValueOfMoney(decimal, decimal, int)"/>
        //this takes an NPV and returns it with the time value of money equivalent at handover.
        [DependsOn(6068)] //NPVAssetValue
        [DependsOn(6210)] //NPVCashflowTimestamp
        [DependsOn(6017)] //HandOverOffset
        public void CalculateNPVAssetValueAtFH()
        {
            // A null UnitNPVDiscountRate is passed as 0, and NPVAssetValue and HandOverOffset are
            // passed as read. Of the three DependsOn IDs, only 6068 and 6017 are read here; 6210
            // is listed but not read in this body.
            var value = DiscountMonths(NPVAssetValue.GetValue(), UnitNPVDiscountRate.GetValue()??0, HandOverOffset.GetValue());
            // Stores into answer 6075, the property declared just below this method.
            NPVAssetValueAtFH.SetValue(value);
        }

        /// <summary>
        /// Output of CalculateNPVAssetValueAtFH, derived from NPVAssetValue (6068).
        /// </summary>
        [PropID(6075)]
        public Answer<decimal> NPVAssetValueAtFH { get; internal set; }

        /// <summary>
        /// Output of CalculateNPVCapReceiptsAtFH, derived from NPVCapReceipts (6071).
        /// </summary>
        [PropID(6073)]
        public Answer<decimal> NPVCapReceiptsAtFH { get; internal set; }
        [DependsOn(6071)] //NPVCapReceipts
        [DependsOn(6210)] //NPVCashflowTimestamp
        [DependsOn(6017)] //HandOverOffset
        public void CalculateNPVCapReceiptsAtFH()
        {
            // Same pattern as the asset value method: the NPVCapReceipts value, the discount rate
            // with null treated as 0, and HandOverOffset go through DiscountMonths.
            var value = DiscountMonths(NPVCapReceipts.GetValue(), UnitNPVDiscountRate.GetValue()??0, HandOverOffset.GetValue());
            // The result is written only to answer 6073, and the source answer is left unchanged.
            NPVCapReceiptsAtFH.SetValue(value);
        }

        /// <summary>
        /// Output of CalculateNetPresentValueOfNetRentAtFH, derived from NetPresentValueOfNetRent
        /// (6063).
        /// </summary>
        [PropID(6072)]
        public Answer<decimal> NetPresentValueOfNetRentAtFH { get; internal set; }
        /// <summary>
        /// 6063 is the PropID of NetPresentValueOfNetRent, declared further down in this class.
        /// </summary>
        [DependsOn(6063)] //NetPresentValueOfNetRent
        [DependsOn(6210)] //NPVCashflowTimestamp
        [DependsOn(6017)] //HandOverOffset
        public void CalculateNetPresentValueOfNetRentAtFH()
        {
            // Uses the same discount-rate fallback of 0 and the same HandOverOffset as the other
            // handover methods, so all five …AtFH figures are shifted by the same number of
            // months.
            var value = DiscountMonths(NetPresentValueOfNetRent.GetValue(), UnitNPVDiscountRate.GetValue()??0, HandOverOffset.GetValue());
            // Stores the shifted net rent NPV in answer 6072.
            NetPresentValueOfNetRentAtFH.SetValue(value);
        }

        /// <summary>
        /// Output of CalculateNPVStaircasingAtFH, derived from NPVofStaircasing (6077).
        /// </summary>
        [PropID(6074)]
        public Answer<decimal> NPVStaircasingAtFH { get; internal set; }
        /// <summary>
        /// 6077 is the PropID of NPVofStaircasing, declared below.
        /// </summary>
        [DependsOn(6077)] //NPVofStaircasing
        [DependsOn(6210)] //NPVCashflowTimestamp
        [DependsOn(6017)] //HandOverOffset
        public void CalculateNPVStaircasingAtFH()
        {
            // The staircasing NPV is shifted to handover the same way as the other four figures.
            var value = DiscountMonths(NPVofStaircasing.GetValue(), UnitNPVDiscountRate.GetValue()??0, HandOverOffset.GetValue());
            // Writes to answer 6074.
            NPVStaircasingAtFH.SetValue(value);
        }

        /// <summary>
        /// Output of CalculateNPVCashflowAtFH, derived from NpvCashflow (6059).
        /// </summary>
        [PropID(6076)]
        public Answer<decimal> NPVCashflowAtFH { get; internal set; }
        /// <summary>
        /// 6059 is the ID noted for NpvCashflow, which this method reads.
        /// </summary>
        [DependsOn(6059)] //NpvCashflow
        [DependsOn(6210)] //NPVCashflowTimestamp
        [DependsOn(6017)] //HandOverOffset
        public void CalculateNPVCashflowAtFH()
        {
            // The NpvCashflow value, the discount rate with null treated as 0, and HandOverOffset
            // go through DiscountMonths, like the methods above.
            var value = DiscountMonths(NpvCashflow.GetValue(), UnitNPVDiscountRate.GetValue()??0, HandOverOffset.GetValue());
            // Writes to answer 6076.
            NPVCashflowAtFH.SetValue(value);
        }

        #endregion

        #region Source Name
        /// <summary>
        /// Read-only in effect, because the setter discards its value.
        /// </summary>
        public string SourceName
        {
            get
            {
                // Joins the column letter and the dwelling description with ": ". For example,
                // column "C" with description "2 bed flat" gives "C: 2 bed flat".
                return String.Format("{0}: {1}",ColumnLetter, DwellingDescription.GetValue());
            }
            // Ignores any assigned value, so SourceName always reflects the current column letter
            // and description.
            set {; }
        }
        #endregion

        #region TotalSubsidyBy
        /// <summary>
        /// Key = IScheme.SchemeNPVDiscountRate_Guid
        /// <para>Value = subsidy of this instance under a given <see cref="IScheme"/> (of this instance's parent)</para>
        /// <para>NOTE: set in <see cref="cScheme.SplitTotalSubsidyBy()"/></para>
        /// </summary>
        public Dictionary<Guid, decimal> TotalSubsidyBy { get; set; } = new Dictionary<Guid, decimal>();
        #endregion
        #region private question objects
        /// <summary>
        /// The answers from here down are identified by their PropID numbers. The IDs listed in the
        /// DependsOn attributes above refer to some of these.
        /// </summary>
        [PropID(6050)]
        public Answer<decimal> ActualSales { get; internal set; }
        [PropID(5961)]
        public Answer<decimal> AdditionalCapitalContribution { get; internal set; }
        [PropID(5962)]
        public Answer<string> AdditionalLoanAdjustmentReason { get; internal set; }
        [PropID(6276)]
        public Answer<decimal> AffordabilityMortgageRepaymentPA { get; internal set; }
        [PropID(6277)]
        public Answer<decimal> AffordabilityMortgageRepaymentPM { get; internal set; }
        [PropID(6278)]
        public Answer<decimal?> AffordabilityMortgageRepaymentPW { get; internal set; }
        [PropID(6279)]
        public Answer<decimal> AffordabilityGrossRentPA { get; internal set; }
        [PropID(6280)]
        public Answer<decimal> AffordabilityGrossRentPM { get; internal set; }
        [PropID(6281)]
        public Answer<decimal?> AffordabilityGrossRentPW { get; internal set; }
        [PropID(6282)]
        public Answer<decimal> AffordabilityUserServiceChargePA { get; internal set; }
        /// <summary>
        /// The number in the existing note repeats the PropID in padded form.
        /// </summary>
        [PropID(6283)] //00006283: 6283 should not be used for QLoanNPVRecoverableServiceChargePA (6281 used instead).
        public Answer<decimal> AffordabilityServiceChargePA { get; internal set; }
        [PropID(6284)]
        public Answer<decimal> AffordabilityServiceChargePM { get; internal set; }
        [PropID(6285)]
        public Answer<decimal> AffordabilityServiceChargePW { get; internal set; }
        [PropID(6286)]
        public Answer<decimal> AffordabilityPurchaseCostPA { get; internal set; }
        [PropID(6287)]
        public Answer<decimal> AffordabilityPurchaseCostPM { get; internal set; }
        [PropID(6288)]
        public Answer<decimal> AffordabilityPurchaseCostPW { get; internal set; }
        [PropID(6289)]
        public Answer<decimal> AffordabilityAPR { get; internal set; }
        [PropID(6290)]
        public Answer<int> AffordabilityRepaymentTerm { get; internal set; }
        [PropID(6291)]
        public Answer<decimal?> AffordabilityMortgageRequired { get; internal set; }
        /// <summary>
        /// AnswerLight and Answer properties are declared side by side here, each with its own
        /// PropID.
        /// </summary>
        [PropID(6292)]
        public AnswerLight<decimal> AffordabilityDeposit { get; internal set; }
        /// <summary>
        /// Holds an AffordabilityDepositChoices value, not a number. The three deposit answers
        /// below are nullable decimals.
        /// </summary>
        [PropID(6293)]
        public AnswerLight<AffordabilityDepositChoices> AffordabilityDepositMethod { get; internal set; }
        [PropID(6294)]
        public Answer<decimal?> AffordabilityDepositPcFullMSV { get; internal set; }
        [PropID(6295)]
        public Answer<decimal?> AffordabilityDepositPcEquityShare { get; internal set; }
        [PropID(6296)]
        public Answer<decimal?> AffordabilityDepositUserSum { get; internal set; }
        [PropID(6297)]
        public Answer<decimal> AffordabilityTargetEarningsRatio { get; internal set; }
        [PropID(6298)]
        public Answer<decimal> AffordabilityActualEarnings { get; internal set; }
        [PropID(6299)]
        public Answer<decimal> AffordabilityActualEarningsRatio { get; internal set; }
        [PropID(6300)]
        public Answer<decimal> AffordabilityEarningsMultiplier { get; internal set; }
        [PropID(6301)]
        public Answer<decimal> AffordabilityMinEarningsRequired { get; internal set; }
        [PropID(6302)]
        public Answer<decimal> AffordabilityMinEarningsRatio { get; internal set; }
        [PropID(6303)]
        public AnswerLight<decimal> AffordabilityHouseholdEarnings { get; internal set; }
        [PropID(6304)]
        public Answer<decimal> AffordabilityMaxMortgage { get; internal set; }
        [PropID(6306)]
        public Answer<decimal> AffordabilityAffordableEquityShare { get; internal set; }
        [PropID(6307)]
        public Answer<decimal?> AffordabilityAffordableEquityShareOnMultiplier { get; internal set; }
        [PropID(6309)]
        public Answer<decimal?> AffordabilityAffordableEquityShareOnEarnings { get; internal set; }
        [PropID(6310)]
        public Answer<decimal?> AffordabilityOutrightSaleCostPW { get; internal set; }
        [PropID(6311)]
        public Answer<decimal?> AffordabilityHomebuySavingPW { get; internal set; }
        [PropID(6312)]
        public Answer<decimal?> AffordabilityHomebuyPCFullSaleCost { get; internal set; }
        [PropID(6313)]
        public AnswerLight<decimal?> AffordabilityHomebuyExtraPW { get; internal set; }
        [PropID(6314)]
        public AnswerLight<decimal?> AffordabilityPentPcHomebuy { get; internal set; }
        /// <summary>
        /// The Allocated… cost and subsidy answers here are nullable, while AllocatedOpeningLoan is
        /// not.
        /// </summary>
        [PropID(5957)]
        public Answer<decimal?> AllocatedSubsidy { get; internal set; }
        [PropID(5958)]
        public Answer<decimal?> AllocatedAcquisitionCost { get; internal set; }
        [PropID(5959)]
        public Answer<decimal?> AllocatedFeesCost { get; internal set; }
        [PropID(5185)]
        public AnswerLight<decimal> AllocatedLoanAdjustmentExcludingAcqCost { get; internal set; }
        /// <summary>
        /// LoanRepaymentYearFormat reads this value to choose its zero text, with a threshold of
        /// 0.5.
        /// </summary>
        [PropID(5964)]
        public Answer<decimal> AllocatedOpeningLoan { get; internal set; }
        [PropID(5965)]
        public Answer<decimal> NpvOfDevelopment { get; internal set; }
        [PropID(5966)]
        public Answer<decimal> NpvOfDevelopmentAtFirstHandover { get; internal set; }
        [PropID(5967)]
        public Answer<decimal?> AllocatedOtherCost { get; internal set; }
        [PropID(5968)]
        public Answer<decimal?> AllocatedWorksCost { get; internal set; }
        [PropID(5994)]
        public Answer<decimal?> CapitalisedGroundRent { get; internal set; }
        [PropID(5996)]
        public Answer<decimal> CapYr1NetRevDeficit { get; internal set; }
        #region QResidentialCostRent
		[PropID(5186)]
		public AnswerLight<decimal> CommercialCostRent { get; internal set; }
        [PropID(5188)]
        public AnswerLight<decimal> CommercialCostRentPerWeek { get; internal set; }
        [PropID(5187)]
        public AnswerLight<decimal> CommercialCostRentPerMonth { get; internal set; }
		#endregion
		[PropID(6000)]
        public Answer<decimal?> CumulativeDeficit { get; internal set; }
        [PropID(6001)]
        public Answer<decimal?> CumulativeSurplus { get; internal set; }
        /// <summary>
        /// DevelopmentType is stored as an int in an AnswerLight.
        /// </summary>
        [PropID(5092)]
        public AnswerLight<int> DevelopmentType { get; internal set; }
        [PropID(5054)]
        public Answer<decimal> EconomicValue { get; internal set; }
        /// <summary>
        /// Nullable, so a null value can be held when no year is set. The same applies to
        /// LastCumBreakevenYear below.
        /// </summary>
        [PropID(6009)]
        public Answer<int?> FirstCumBreakevenYear { get; internal set; }
        [PropID(6030)]
        public Answer<int?> LastCumBreakevenYear { get; internal set; }
        [PropID(5090)]
        public Answer<decimal> GrossArea { get; internal set; }
        /// <summary>
        /// Non-nullable DateTime answer. LongTermCashflowStart is cast directly from it.
        /// </summary>
        [PropID(6014)]
        public Answer<DateTime> HandoverDate { get; internal set; }
        /// <summary>
        /// NpvStartDate and NpvStartMilestone are separate answers: one holds a date, the other a
        /// string.
        /// </summary>
        [PropID(6015)]
        public Answer<DateTime> NpvStartDate { get; internal set; }
        [PropID(6016)]
        public Answer<string> NpvStartMilestone { get; internal set; }
        
        [PropID(6020)]
        public Answer<int?> IncomeFirstExceedsCostsYear { get; internal set; }
        [PropID(6021)]
        public AnswerLight<decimal> InitialCommercialSales { get; internal set; }
        [PropID(6023)]
        public AnswerLight<decimal> InitialSales { get; internal set; }
        [PropID(6024)]
        public AnswerLight<decimal> InitialSalesAtYear1 { get; internal set; }
        [PropID(6025)]
        public AnswerLight<decimal> Month1Sales { get; internal set; }
        /// <summary>
        /// Unlike most properties here, the existing note marks this ID as shared rather than unit
        /// specific.
        /// </summary>
        [PropID(6026)] // 6026 is not unit specific and is used by LondonNPV
        public AnswerLight<decimal> FutureSales { get; internal set; }
        [PropID(6206)]
        public Answer<decimal?> InvestmentShortfallAtTargetPRADeficitYears { get; internal set; }
        /// <summary>
        /// Stored as a nullable byte, so a set year can only lie in the range 0–255.
        /// </summary>
        [PropID(6038)]
        public Answer<byte?> LoanRepaymentYear { get; internal set; }
        [PropID(6046)]
        public AnswerLight<decimal?> MajorRepairsTotalAtYear1 { get; internal set; }
        [PropID(5281)]
        public Answer<decimal?> MajorRepairsTotalAtYearX { get; internal set; }
        [PropID(6049)]
        public Answer<decimal?> MarketValue { get; internal set; }
        /// <summary>
        /// MaxAnnualDeficitYear (int?) and MaxAnnualDeficitDate (DateTime?) are both nullable
        /// answers alongside MaxAnnualDeficit.
        /// </summary>
        [PropID(6052)]
        public Answer<int?> MaxAnnualDeficitYear { get; internal set; }
        [PropID(5282)]
        public AnswerLight<DateTime?> MaxAnnualDeficitDate { get; internal set; }
        [PropID(6051)]
        public Answer<decimal> MaxAnnualDeficit { get; internal set; }
        [PropID(6053)]
        public Answer<int> MinInterestCoverYear { get; internal set; }
        [PropID(6054)]
        public Answer<decimal?> MSVOverNetLoan { get; internal set; }
        [PropID(6078)]
        public Answer<decimal?> NPVOverNetLoan { get; internal set; }
        [PropID(6057)]
        public Answer<decimal> NetPresentValue { get; internal set; }
        [PropID(6062)]
        public AnswerLight<decimal> NetPresentValueAtUnitHandover { get; internal set; }
        [PropID(6061)]
        public Answer<decimal> NetPresentValueAtSchemeCompletition { get; internal set; }
        [PropID(6263)]
        public Answer<decimal> NetPresentValueAtFirstHandover { get; internal set; }
        [PropID(6060)]
        public Answer<decimal> NetPresentValueAtLandAcquisitionDate { get; internal set; }
        /// <summary>
        /// Source value for CalculateNetPresentValueOfNetRentAtFH, which is tied to it by
        /// DependsOn(6063).
        /// </summary>
        [PropID(6063)]
        public Answer<decimal> NetPresentValueOfNetRent { get; internal set; }
        [PropID(6065)]
        public Answer<int?> NetPresentValueRank { get; internal set; }
        /// <summary>
        /// Source value for CalculateNPVCapReceiptsAtFH, which is tied to it by DependsOn(6071).
        /// </summary>
        [PropID(6071)]
        public Answer<decimal> NPVCapReceipts { get; internal set; }
        /// <summary>
        /// Source value for CalculateNPVStaircasingAtFH, which is tied to it by DependsOn(6077).
        /// </summary>
        [PropID(6077)]
        public Answer<decimal> NPVofStaircasing { get; internal set; }
        /// <summary>
        /// Source value for CalculateNPVAssetValueAtFH, which is tied to it by DependsOn(6068).
        /// </summary>
        [PropID(6068)]
        public Answer<decimal> NPVAssetValue { get; internal set; }
        [PropID(6081)]
        public Answer<decimal> NPVSinkingFund { get; internal set; }
        [PropID(6131)]
        public Answer<decimal?> SinkingFundPercentOfWorks { get; internal set; }
        [PropID(6079)]
        public Answer<decimal?> NPVPercentTSC { get; internal set; }
        [PropID(6080)]
        public Answer<decimal> NPVRentReceiptsAndAssets { get; internal set; }
        /// <summary>
        /// The breakeven date and year are separate nullable answers: DateTime? for the date, int?
        /// for the year.
        /// </summary>
        [PropID(6069)]
        public AnswerLight<DateTime?> NPVBreakevenDate { get; internal set; }
        [PropID(6070)]
        public Answer<int?> NPVBreakevenYear { get; internal set; }
        [PropID(6064)]
        public AnswerLight<decimal> NetPresentValueOfNetRentMinusLoan { get; internal set; }
        /// <summary>
        /// The peak cumulative debt is held three ways: the year as int?, the date as DateTime?,
        /// and the amount as decimal.
        /// </summary>
        [PropID(6084)]
        public Answer<int?> PeakCumDebtYear { get; internal set; }
        [PropID(5284)]
        public AnswerLight<DateTime?> PeakCumDebtDate { get; internal set; }
        [PropID(6083)]
        public Answer<decimal> PeakCumDebt { get; internal set; }
        [PropID(6085)]
        public Answer<int> PeakLoanYear { get; internal set; }
        [PropID(5184)]
        public Answer<decimal> PeakLoan { get; internal set; }
        [PropID(5285)]
        public AnswerLight<decimal> PercentOfLoanToSetAside { get; internal set; }
        [PropID(5183)]
        public AnswerLight<decimal?> RentAtChosenYield { get; internal set; }
        [PropID(6089)]
        public Answer<decimal?> RentCap { get; internal set; }
        /// <summary>
        /// This property is typed ToYears rather than Answer or AnswerLight, but it still carries a
        /// PropID like the others.
        /// </summary>
        [PropID(6092)]
        public ToYears RentOnUnsoldEquity { get; internal set; }
        [PropID(6095)]
        public Answer<decimal?> RentYieldOnLoan { get; internal set; }
		/// <summary>
		/// ResidentialCostRent is an AnswerLight, while its per-week and per-month forms below are
		/// full Answer objects.
		/// </summary>
		[PropID(5182)]
		public AnswerLight<decimal> ResidentialCostRent { get; internal set; }
        [PropID(6097)]
        public Answer<decimal> ResidentialCostRentPerWeek { get; internal set; }
        [PropID(5999)]
        public Answer<decimal> CostRentPerWeekExServiceCosts { get; internal set; }
        [PropID(6096)]
        public Answer<decimal> ResidentialCostRentPerMonth { get; internal set; }

        [PropID(5287)]
        public AnswerLight<decimal> ResidualLandValueFromRentAndGrant { get; internal set; }
        /// <summary>
        /// The RLV_ answers with PropIDs 6104–6119 form one numbered block. Those marked LondonNPV
        /// are flagged by their existing comments.
        /// </summary>
        [PropID(6112)]
        public Answer<decimal> RLV_ResidualLoan { get; internal set; }
        [PropID(6113)]
        public Answer<decimal> RLV_AssetValue { get; internal set; }
        [PropID(6117)]
        public Answer<decimal> RLV_TotalIncome { get; internal set; }
        [PropID(6116)]
				public AnswerLight<decimal> RLV_TotalExpenditure { get; internal set; }
        [PropID(6108)]
        public Answer<decimal> RLV_InternalSubsidy { get; internal set; }
        [PropID(6115)]
        public Answer<decimal> RLV_SalesIncome { get; internal set; }
        [PropID(6107)]
        public Answer<decimal> RLV_Grant { get; internal set; }
        [PropID(6104)]
        public Answer<decimal> RLV_FeesInterest { get; internal set; }
        [PropID(6105)]
        public Answer<decimal> RLV_Proffit { get; internal set; }
        [PropID(6106)]
        public Answer<decimal> RLV_FeesInterestTotal { get; internal set; }
        [PropID(6119)]
        public Answer<decimal> RLV_Works { get; internal set; } //LondonNPV only
        [PropID(6110)]
				public Answer<decimal> RLV_Rank { get; internal set; }//LondonNPV only
				[PropID(6118)]
        public Answer<decimal> RLV_TSC { get; internal set; }//LondonNPV only
        [PropID(6111)]
        public Answer<decimal> RLV_ResidualLandValue { get; internal set; }//LondonNPV only
        [PropID(6109)]
        public Answer<decimal> RLV_PlotingAverageDensity { get; internal set; }//LondonNPV only
        [PropID(6114)]
        public Answer<decimal> RLV_RLVPerAcre { get; internal set; }//LondonNPV only
        [PropID(5096)]
        public Answer<DateTime?> SoldOn { get; internal set; }
        [PropID(6142)]
        public Answer<decimal?> TargetRent { get; internal set; }
        /// <summary>
        /// Holds a DeflationExemptionStatus value rather than a number.
        /// </summary>
        [PropID(6143)] 
        public Answer<DeflationExemptionStatus> DeflationExemption { get; internal set; }
        [PropID(6145)]
        public Answer<decimal> TotalAcquisitionCost { get; internal set; }
        /// <summary>
        /// <para>Input question - designed to have no effect in calulations, but to be displayed if needed as a reference for outputted values (in reports/screens)</para>
        /// </summary>
        [PropID(5089)]
        public AnswerLight<decimal> TotalAdditionalArea { get; internal set; }
        /// <summary>
        /// The Total… cost answers are non-nullable decimals, except TotalLongTermInterest, which
        /// is nullable.
        /// </summary>
        [PropID(6146)]
        public Answer<decimal> TotalFeesCost { get; internal set; }
        [PropID(5241)]
        public Answer<decimal> TotalInterestCost { get; internal set; }
        [PropID(6147)]
        public Answer<decimal?> TotalLongTermInterest { get; internal set; }
        [PropID(6148)]
        public Answer<decimal> TotalOtherCosts { get; internal set; }
        [PropID(6149)]
        public Answer<decimal> TotalSchemeCost { get; internal set; }
        /// <summary>
        /// TotalSubsidy is kept separately from the per-scheme TotalSubsidyBy dictionary declared
        /// above.
        /// </summary>
        [PropID(6183)]
        public AnswerLight<decimal> TotalSubsidy { get; internal set; }

        [PropID(6152)]
        public Answer<decimal> TotalWorksCost { get; internal set; }
        [PropID(6153)]
        public Answer<decimal?> TSCpcMSV { get; internal set; }
        [PropID(6227)]
        public Answer<string> UnitWksInputType { get; internal set; }
        /// <summary>
        /// Nullable, so the unit's IRR can be held as null when no value is set.
        /// </summary>
        [PropID(6207)]
        public Answer<decimal?> UnitIRR { get; internal set; }

        #endregion

    }
}
