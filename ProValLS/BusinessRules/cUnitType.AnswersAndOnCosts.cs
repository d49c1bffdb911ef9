/*
 * Declares the numbered answer properties of a unit type and the calculation methods that fill
 * some of them. Each property carries a PropID, and each calculation method lists in DependsOn the
 * IDs it reads and in Affects the IDs it writes. For example, CalculateOnCostAllowance names 6835
 * and 6836 (BuildType and SupplementaryOnCost) and writes 6837 (OnCostAllowance). That allowance
 * then feeds StandardOnCosts, and StandardOnCosts in turn gates NotionalSchemeCost and
 * OnCostSurplus. Validity is worked out from the unit count and the resolved product type. After
 * deserialization, a fixed run of recalculations restores the derived state.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using Newtonsoft.Json;
using DRABETRO.BL.Core;
namespace ProValLS.BusinessRules
{
    public partial class cUnitType : cPreviewUnitType, DRABETRO.BL.Core.IPhasable, DRABETRO.BL.Core.IWarningSource, ProValCashflow.IHasCashflow, System.IComparable, System.IComparable<cUnitType>, Interfaces.IHandoverOffset
    {
        /// <summary>
        /// Lazily creates one builder on first access and keeps it in a static field, so every
        /// cUnitType instance gets the same object back.
        /// </summary>
        private static System.Text.StringBuilder threadSafeStringBuilder { get { if (_threadSafeStringBuilder == null) { _threadSafeStringBuilder = new System.Text.StringBuilder(); } return _threadSafeStringBuilder; } }

        /// <summary>
        /// The PropID numbers are what the DependsOn and Affects lists refer to; 6837 on
        /// OnCostAllowance, for instance, appears as an output of CalculateOnCostAllowance and as
        /// an input of CalculateStandardOnCosts.
        /// </summary>
        [PropID(6204)]
        public Answer<decimal?> InvestmentShortfallAtTargetIRR { get; internal set; }
        [PropID(6205)]
        public Answer<decimal?> InvestmentShortfallAtTargetPRA { get; internal set; }
        [PropID(6201)]
        public Answer<decimal?> TargetPRA { get; internal set; }
        [PropID(6202)]
        public Answer<int?> TargetPRADeficitYears { get; internal set; }
        [PropID(6194)]
        public Answer<decimal> RecoverableGrant { get; internal set; }
        [PropID(6195)]
        public Answer<decimal?> InvestmentSurplus { get; internal set; }
        [PropID(6192)]
        public Answer<decimal?> NetMargin { get; internal set; }
        [PropID(6209)]
        public Answer<int?> UnitIRRRank { get; internal set; }
        [PropID(6208)]
        public AnswerLight<decimal?> UnitIRRAtSchemeHandover { get; internal set; }

        [PropID(5360)]
        public AnswerLight<Interfaces.IProductType> DrabetroProductTypeObject { get; internal set; }

        [PropID(6123)]
        public AnswerLight<bool> IsValidProductType { get; internal set; }

        /// <summary>
        /// Works out IsValid: a negative unit count first clears Units to null, any count of zero
        /// or below is invalid, and otherwise the product type must resolve to an object with a
        /// non-empty name.
        /// </summary>
        [DependsOn(6223, 6121)]
        public void CalculateIsValid()
        {
            // A negative count is wiped to null here, and the next check still marks the unit
            // invalid and returns.
            if (SafeUnits < 0)
            {
                Units.SetValue(null);
            }
            if (SafeUnits <= 0)
            {
                IsValid.SetValue(false);
                return;
            }
            // The product type lookup runs only when the held object is missing or unnamed, so a
            // resolved type is not looked up again on each call.
            if (DrabetroProductTypeObject.GetValue() == null || string.IsNullOrEmpty(DrabetroProductTypeObject.GetValue().ptName))
            {
                this.CalculateDrabetroProductTypeObject();
            }

            // Rechecks the product type after the lookup, because
            // CalculateDrabetroProductTypeObject may still leave it null or unnamed.
            IsValid.SetValue(SafeUnits > 0 && DrabetroProductTypeObject.GetValue() != null && !string.IsNullOrEmpty(DrabetroProductTypeObject.GetValue().ptName));
        }
        /// <summary>
        /// Tracks IsValid transitions in wasValid, but only once the appraisal has finished
        /// loading; before that the flag is left untouched.
        /// </summary>
        [DependsOn(6358)]
        public void OnIsValidChanged()
        {
            if (Appraisal.FinishedLoading)
            {
                // Only a change from invalid to valid triggers RecalcDependents, and the early
                // return skips the second check.
                if (!wasValid && IsValid.GetValue())
                {
                    wasValid = true;
                    this.RecalcDependents();
                    return;
                }
                // A change from valid to invalid just records the new state and recalculates
                // nothing.
                if (wasValid && !IsValid.GetValue())//careful: not IsValid might be default 
                {
                    wasValid = false;
                }
            }
        }
        
        [PropID(6003)]
        public Answer<int> DiscountPeriod { get; internal set; }

        [PropID(6017)]
        public Answer<int> HandOverOffset { get; internal set; }

        [PropID(6018)]
        public AnswerLight<int> ConsolidationHandOverOffset { get; internal set; }

        [PropID(6275)]
        public AnswerLight<DateTime> ConsolidationHandOverDate { get; internal set; }

        [PropID(6271)]
        public Answer<int> OccupancyOffset { get; internal set; }

        /// <summary>
        /// A plain auto-property with no PropID, so no DependsOn or Affects list can name it.
        /// </summary>
        public Int32 OccupancyOffsetOutturn { get; set; }

        public Int32 GetFirstRentOffset()
        {
			// The rent-free period is added only for commercial units; with OccupancyOffset 3 and
			// InitialRentFreePeriod 6, a commercial unit gives 9 and any other gives 3.
			return OccupancyOffset + (Commercial ? InitialRentFreePeriod : 0);
		}

        [PropID(6272)]
        public Answer<decimal> SalesPerMonth { get; internal set; }
        [PropID(6273)]
        public AnswerLight<DateTime?> LastSale { get; internal set; }
        [PropID(6240)]
        public Answer<decimal?> Year1CostRentExServiceCost { get; internal set; } //Originally Year 1 Cost Rent was always Ex ESC, then in Reg 24 we added Inc ESC into the mix
        [PropID(5251)]
        public AnswerLight<decimal> Year1CostRentIncServiceCost { get; internal set; }
        [PropID(5167)]
        public AnswerLight<decimal> Year1CostRentExServiceCostPerWeek { get; internal set; }
        [PropID(5169)]
        public AnswerLight<decimal> Year1CostRentIncServiceCostPerWeek { get; internal set; }
        [PropID(5168)]
        public AnswerLight<decimal> Year1CostRentIncServiceCostPerMonth { get; internal set; }
        [PropID(6166)]
        public AnswerLight<decimal> UnitEUVSH { get; internal set; }
        [PropID(5232)]
        public AnswerLight<decimal> NotionalGrantByEUVSH { get; internal set; }
        [PropID(6002)]
        public Answer<int> DeferInitialSaleYears { get; internal set; }
        [PropID(5953)]
        public AnswerLight<bool> AdjustYear1RentForInitialSale { get; internal set; }
        [PropID(6094)]
        public Answer<int> RentReviewPeriod { get; internal set; }
        [PropID(6022)]
        public Answer<int> InitialRentFreePeriod { get; internal set; }
        
        // RUNTIME VAIRABLES ONLY
        [JsonIgnore]
        [XmlIgnore]
        [PropID(5228)]
        public AnswerLight<DateTime> AllowancesClearTimestamp { get; internal set; }

        [JsonIgnore]
        [XmlIgnore]
        [PropID(5229)]
        public AnswerLight<DateTime> AllowancesDoneTimestamp { get; internal set; }

        [JsonIgnore]
        [XmlIgnore]
        [PropID(6036)]
        public AnswerLight<DateTime> LoanRatesTimestamp { get; internal set; }

        [JsonIgnore]
        [XmlIgnore]
        [PropID(6066)]
        public AnswerLight<DateTime> NetRentListTimestamp { get; internal set; }

        [JsonIgnore]
        [XmlIgnore]
        [PropID(6091)]
        public AnswerLight<DateTime> RentListTimestamp { get; internal set; }

        // End of RUNTIME VARIABLES ONLY

        // CALCULATED BY FUNCTION
        /// <summary>
        /// Target value to loan ratio
        /// </summary>
        [PropID(6144)]
        public Answer<decimal?> TargetValueToLoanRatio { get; internal set; }

        [PropID(5955)]
        public Answer<decimal> AffordableLoanOnRent { get; internal set; }
        
        [PropID(5954)]
        public Answer<decimal?> AffordableLoanOnNPV{ get; internal set; }
        
        [PropID(5956)]
        public Answer<decimal?> AffordableLoanOnUSV { get; internal set; }

        [PropID(5283)]
        public AnswerLight<decimal?> MinInterestCover { get; internal set; }


        [PropID(6818)]
        public Answer<decimal> DwellingInternalPoints { get; internal set; }
        [PropID(6817)]
        public Answer<decimal> DwellingOfficialPoints { get; internal set; }
        [PropID(6819)]
        public Answer<decimal> DiscretionaryInternalPoints { get; internal set; }
        [PropID(6826)]
        public Answer<string> TCIGrantRateType { get; internal set; }
        [PropID(6827)]
        public Answer<decimal> TCIGrossMultiplier { get; internal set; }


        [PropID(6834)]
        public Answer<decimal?> TCIGrantAdjustment { get; internal set; }
        [PropID(6828)]
        public Answer<decimal> BasicTCIPerPerson { get; internal set; }
        [PropID(6829)]
        public Answer<decimal> AdjustedTCIPerPerson { get; internal set; }
        [PropID(6830)]
        public Answer<decimal> TCIGrantRate { get; internal set; }
        [PropID(6832)]
        public Answer<decimal> TotalTCI { get; internal set; }
        [PropID(6833)]
        public Answer<decimal> TCIGrant { get; internal set; }
        [PropID(6821)]
        public Answer<decimal> DiscretionaryOfficialPoints { get; internal set; }
        [PropID(6820)]
        public Answer<decimal> TotalInternalPoints { get; internal set; }
        [PropID(6822)]
        public Answer<decimal> TotalOfficialPoints { get; internal set; }
        [PropID(6823)]
        public Answer<decimal> OfficialAdjPoints { get; internal set; }
        [PropID(6825)]
        public Answer<decimal> InternalFloorAreaPoints { get; internal set; }
        [PropID(6824)]
        public Answer<decimal> OfficialFloorAreaPoints { get; internal set; }
        /// <summary>
        /// Set by CalculateIsSelfContained from TCIGrantRateType rather than entered directly.
        /// </summary>
        [PropID(6816)]
        public Answer<bool> IsSelfContained { get; internal set; }
        [PropID(6831)]
        public Answer<decimal> NormalTCIGrantPerPerson { get; internal set; }
        [PropID(6835)]
        public Answer<string> BuildType { get; internal set; }
        [PropID(6836)]
        public Answer<string> SupplementaryOnCost { get; internal set; }
        /// <summary>
        /// Filled by CalculateOnCostAllowance as the sum of two looked-up on-cost values, then
        /// multiplied into StandardOnCosts.
        /// </summary>
        [PropID(6837)]
        public Answer<decimal> OnCostAllowance { get; internal set; }
        [PropID(6838)]
        public Answer<decimal> StandardOnCosts { get; internal set; }
        [PropID(6842)]
        public Answer<decimal> ActualOnCosts { get; internal set; }
        [PropID(6839)]
        public Answer<decimal> DiscountOnCosts { get; internal set; }
        [PropID(6840)]
        public Answer<decimal> NotionalSchemeCost { get; internal set; }
        [PropID(6841)]
        public Answer<decimal> OnCostSurplus { get; internal set; }
        // END OF CALCULATED BY FUNCTION

        // CALCULATED BY WATERFALL
        /// <summary>
        /// The date on which revenue from rents first exceeds revenue from service and management costs
        /// </summary>
        [PropID(5290)]
        public AnswerLight<DateTime?> RevenueFirstExceedsCosts { get; internal set; }

        /// <summary>
        /// The date when the rentals first total the initial cash sum
        /// </summary>
        [PropID(5280)]
        public AnswerLight<DateTime?> LoanRepaidBy { get; internal set; }

        [PropID(6037)]
        public AnswerLight<DateTime?> LoanRepaymentDate { get; internal set; }

   

        [PropID(6140)]
        public Answer<decimal?> TargetInterestCover { get; internal set; }

        [PropID(6141)]
        public Answer<int?> TargetInterestCoverFirstMetYear { get; internal set; }


      
        [PropID(6243)]
        public Answer<int?> YearsInterestCoverIsMet { get; internal set; }

        


        [PropID(6129)]
        public Answer<decimal?> SetAsideReceipts { get; internal set; }



        [PropID(5987)]
        public Answer<decimal?> AssetValueAtYear1 { get; internal set; }
        [PropID(5989)]
        public Answer<decimal> ResidualValueMultiplier { get; internal set; }
        [PropID(5990)]
        public Answer<decimal> ResidualValue { get; internal set; }

        [PropID(5988)]
        public Answer<decimal> AssetValueInflationRate { get; internal set; }
        [PropID(5995)]
        public Answer<decimal> CapitalisedGroundRentYield { get; internal set; }
        /// <summary>
        /// Obsolete with error set to true, so any compiled reference to RepaymentTerm fails to
        /// build and points callers to AffordabilityRepaymentTerm.
        /// </summary>
        [PropID(5233), Obsolete("Use AffordabilityRepaymentTerm", true)]
        public AnswerLight<byte> RepaymentTerm { get; internal set; }
        [PropID(6059)]
        public AnswerLight<decimal> NpvCashflow { get; internal set; }

        // END OF CALCULATED BY WATERFALL



        [PropID(5924)]
        public Answer<string> ManagementBaseYear { get; internal set; }

        [PropID(5925)]
        public AnswerLight<int?> ManagementBaseYearEnd { get; internal set; }

        [PropID(5922)]
        public Answer<string> MaintenenceBaseYear { get; internal set; }

        [PropID(5923)]
        public AnswerLight<int?> MaintenenceBaseYearEnd { get; internal set; }

        [PropID(5928)]
        public Answer<string> ReinstatementBaseYear { get; internal set; }

        [PropID(5929)]
        public AnswerLight<int?> ReinstatementBaseYearEnd { get; internal set; }

        [PropID(5930)]
        public Answer<string> ServiceCostsBaseYear { get; internal set; }

        [PropID(5931)]
        public AnswerLight<int?> ServiceCostsBaseYearEnd { get; internal set; }

        [PropID(5926)]
        public Answer<string> OtherAllowanceBaseYear { get; internal set; }

        [PropID(5927)]
        public AnswerLight<int?> OtherAllowanceBaseYearEnd { get; internal set; }

        [PropID(5920)]
        public Answer<decimal> AddVatToMAgt { get; internal set; }

        [PropID(5028)]
        public Answer<decimal?> MarketRent { get; internal set; }

        [PropID(5031)]
        public Answer<DateTime?> MarketRentValuationDate { get; internal set; }

        [PropID(5032)]
        public AnswerLight<decimal> InflatedMarketRent { get; internal set; }

        [PropID(5033)]
        public AnswerLight<decimal> InternalPointRent { get; internal set; }

        [PropID(5035)]
        public Answer<decimal?> RentAboveLHA { get; internal set; }

        [PropID(5036)]
        public Answer<decimal?> RentPercentAboveLHA { get; internal set; }

        [PropID(5034)]
        public AnswerLight<decimal> OfficialPointRent { get; internal set; }

        [PropID(5029)]
        public Answer<decimal> MarketRentYield { get; internal set; }

        [PropID(5030)]
        public AnswerLight<string> MarketRentYieldMethod { get; internal set; }

        [PropID(5057)]
        public AnswerLight<decimal> GrossYieldOnMSV { get; internal set; }

        [PropID(5058)]
        public AnswerLight<decimal> NetYieldOnMSV { get; internal set; }

        [PropID(5059)]
        public AnswerLight<decimal> GrossYieldOnCost { get; internal set; }

        [PropID(5060)]
        public AnswerLight<decimal> NetYieldOnCost { get; internal set; }

        [DependsOn(6835, 6836)]
        [Affects(6837)]
        [ExternalDependency(ExternalDependency.Sources.Codelist, DataLinkEnum.Questions.ITCIOnCost)]
        public void CalculateOnCostAllowance()
        {
            // Returning here leaves OnCostAllowance at whatever value it already held, unlike the
            // empty BuildType case, which writes zero.
            if (string.IsNullOrWhiteSpace(this.Appraisal.CostGroup))
            {
                return; // This can happen if a zone is chosen after the initial unit type calculations occur (happens in tests for example).
            }

            // Only the first character of the cost group is matched against tocCostGroup, so a
            // cost group "X1" matches on 'X'.
            char tocCostGroup = this.Appraisal.CostGroup.GetValue()[0];

            if (string.IsNullOrWhiteSpace(BuildType))
            {
                this.OnCostAllowance.SetValue(0);
                return;
            }
            else
            {
                // A BuildType of exactly "Custom" skips both lookups and writes nothing, so any
                // value already in OnCostAllowance stays; the comparison is case-sensitive.
                if(BuildType.GetValue() != "Custom")
                {
                    // Starts at zero so that a lookup with no match adds nothing; the result is
                    // the base value plus the supplementary value.
                    decimal onCostAllowance = 0;

                    // base build type cost
                    Interfaces.ITCIOnCost onCosts = (from toc in cProValBase.AllTCIOnCosts.Values
                                                     where toc.tocName == BuildType.GetValue() && toc.tocCostGroup == tocCostGroup
                                                     select toc).FirstOrDefault();
                    // The base entry must match both the build type name and the cost group
                    // letter; if several match, FirstOrDefault takes the first in the dictionary's
                    // enumeration order.
                    if (onCosts != null)
                    {
                        onCostAllowance += Converter.AsDecimal(onCosts.tocValue);
                    }

                    // Supplementary on cost
                    string matchingBuildType = "Off-the-shelf ESPs";
                    // Maps the build type to a supplementary category by case-insensitive
                    // substring, testing "acq" first, so "Acquisition & Works" maps to
                    // "Acquisition and works" even though it also contains "work". Names matching
                    // neither test fall back to "Off-the-shelf ESPs".
                    if (BuildType.GetValue().ToLower().Contains("acq"))
                    {
                        matchingBuildType = "Acquisition and works";
                    }
                    else if(BuildType.GetValue().ToLower().Contains("impr") || BuildType.GetValue().ToLower().Contains("work"))
                    {
                        matchingBuildType = "Works Only and Re-improvements";
                    }

                    // The supplementary lookup matches on the on-cost name and the mapped build
                    // category, and ignores the cost group.
                    onCosts = (from toc in cProValBase.AllTCIOnCosts.Values
                               where toc.tocName == SupplementaryOnCost.GetValue() && toc.tocBuildCategory == matchingBuildType
                               select toc).FirstOrDefault();

                    if(onCosts != null)
                    {
                        onCostAllowance += Converter.AsDecimal(onCosts.tocValue);
                    }

                    // With a base value of 0.10 and a supplementary value of 0.02, the stored
                    // allowance is 0.12.
                    this.OnCostAllowance.SetValue(onCostAllowance);
                }
            }
        }

        [DependsOn(5239, 6837)]
        [Affects(6838)]
        public void CalculateStandardOnCosts()
        {
            // The allowance is applied as a multiplier: a TotalAcqWksCost of 200,000 times an
            // allowance of 0.12 gives 24,000.
            this.StandardOnCosts.SetValue(this.TotalAcqWksCost * this.OnCostAllowance);
        }

        [DependsOn(5239, 6838, 6839)]
        [Affects(6840)]
        public void CalculateNotionalSchemeCost()
        {
            // Zero standard on-costs force the notional cost to zero instead of falling back to
            // the bare acquisition and works cost.
            if (StandardOnCosts == 0)
            {
                this.NotionalSchemeCost.SetValue(0);
                return;
            }
            // With a cost of 200,000, standard on-costs of 24,000 and a discount of 4,000, this
            // gives 220,000.
            this.NotionalSchemeCost.SetValue(this.TotalAcqWksCost + StandardOnCosts - DiscountOnCosts);
        }

        [DependsOn(6838, 6839, 6146, 6148, 5241)]
        [Affects(6841)]
        public void CalculateOnCostSurplus()
        {
            // Uses the same zero guard as CalculateNotionalSchemeCost, so a unit with no allowance
            // reports no surplus even when it has fees or interest.
            if (StandardOnCosts == 0)
            {
                this.OnCostSurplus.SetValue(0);
                return;
            }
            
            // The subtracted total is the same sum that CalculateActualOnCosts stores. With 24,000
            // standard, 4,000 discount and 15,000 actual, the surplus is 5,000, and it goes
            // negative when actual costs exceed the discounted standard.
            this.OnCostSurplus.SetValue(StandardOnCosts 
                - DiscountOnCosts 
                - (TotalFeesCost + TotalOtherCosts + TotalInterestCost));
        }

        [DependsOn(6146, 6148, 5241)]
        [Affects(6842)]
        public void CalculateActualOnCosts()
        {
            // Has no zero guard, so ActualOnCosts is set even when StandardOnCosts is zero.
            this.ActualOnCosts.SetValue(TotalFeesCost + TotalOtherCosts + TotalInterestCost);
        }

        [DependsOn(6826)]
        public void CalculateIsSelfContained()
        {
            // A null rate type is treated as empty text, and the suffix test ignores case; "Rate
            // SHD" therefore gives false, while null or any other ending gives true.
            bool isShd = (this.TCIGrantRateType.GetValue() ?? "").ToLower().EndsWith("shd");
            IsSelfContained.SetValue(!isShd);
        }

        /// <summary>
        /// After the base class restores its state, validity is recomputed first and then the
        /// discount period, dependents, affordability deposit and points are recalculated in this
        /// order. RecalcDependents is called directly here rather than through OnIsValidChanged.
        /// </summary>
        public override void AfterDeserialize()
        {
            base.AfterDeserialize();
            this.CalculateIsValid();
            DiscountPeriodChanged();
            RecalcDependents();
            OnAffordabilityDepositChanged();
            this.CalculatePoints();
        }

        /// <summary>
        /// Base attributes are written first. The cashflow is added only when the static
        /// SerializeCashflows flag is true, which covers every unit type at once, and the
        /// null-conditional call writes nothing when there is no cashflow.
        /// </summary>
        protected override void Serialize_AddMoreAttributes(DRABETRO_XmlWriter writer)
        {
            base.Serialize_AddMoreAttributes(writer);
            if (cUnitType.SerializeCashflows == true)
            {
                Cashflow?.Serialize(writer);
            }
        }
    }
}
