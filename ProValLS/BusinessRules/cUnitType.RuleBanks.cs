/*
 * Recalculates a unit type's derived answers when the answers they read change. The code covers
 * four areas: affordability figures, cost totals that must be rerun when a quantity their input
 * type refers to changes, rent lists kept the same length as the per-week rent list, and a
 * one-line description of year-1 rent. Each rule method is tagged with DependsOn attributes naming
 * eQuestions IDs it reacts to, and many also carry Affects naming the answer they write. Some
 * results feed other rules: MinEarningsRequired feeds MinEarningsRatio, and the two equity-share
 * figures feed AffordableEquityShare. All the methods share state only through the answer objects
 * on this partial class.
 */
using System;
using System.Linq;
using System.Windows;
using System.Collections.Generic;
using ProValCashflow;

using Microsoft.VisualBasic;
using Newtonsoft.Json;

using DRABETRO.BL.Core;
using SelleRia;

using FinancialCalculations;

using LandscapeHelper;

using Interfaces;

namespace ProValLS.BusinessRules
{
    public partial class cUnitType : cPreviewUnitType, IPhasable, IWarningSource, IHasCashflow, IComparable, IComparable<cUnitType>, IHandoverOffset
    {
        /// <summary> The PropIDs of the answers of a unit type that the rule banks watch.</summary>
        internal enum eQuestions
        {
            /// <summary>
            /// These values are cast to int in the DependsOn and Affects attributes below, so
            /// changing a number changes which answer a rule is tied to.
            /// </summary>
            AffordabilityAPR = 6289,
            AffordabilityActualEarnings = 6298,
            AffordabilityActualEarningsRatio = 6299,
            AffordabilityAffordableEquityShare = 6306,
            AffordabilityAffordableEquityShareOnEarnings = 6309,
            AffordabilityAffordableEquityShareOnMultiplier = 6307,
            AffordabilityDeposit = 6292,
            AffordabilityEarningsMultiplier = 6300,
            AffordabilityGrossRentPA = 6279,
            AffordabilityHomebuyExtraPW = 6313,
            AffordabilityHomebuyPCFullSaleCost = 6312,
            AffordabilityHomebuySavingPW = 6311,
            AffordabilityHouseholdEarnings = 6303,
            AffordabilityMaxMortgage = 6304,
            AffordabilityMinEarningsRatio = 6302,
            AffordabilityMinEarningsRequired = 6301,
            AffordabilityMortgageRequired = 6291,
            AffordabilityOutrightSaleCostPW = 6310,
            AffordabilityPentPcHomebuy = 6314,
            AffordabilityPurchaseCostPA = 6286,
            AffordabilityPurchaseCostPW = 6288,
            AffordabilityRepaymentTerm = 6290,
            AffordabilityServiceChargePA = 6283,
            AffordabilityTargetEarningsRatio = 6297,
            AppraisalEndYear1 = 6383,
            Bedrooms = 5991,
            HabitableRooms = 6013,
            MarketValue = 6049,
            RentCap = 6089,
            RentFix = 6090,
            RentOnUnsoldEquity = 6092,
            RentPcTargetRent = 6093,
            ResRentPerWeek = 6098,
            ServiceChargesAlreadyIncludedInRent = 6125,
            TargetRent = 6142,
            Year1RentDescription = 6268,
            // no answer of these names exists: numbers of their own
            AcquisitionPercentMSV = 990112,
            BedroomsPerAppraisal = 990114,
            CommercialAndResidential = 990115,
            CostYear = 990116,
            EnvironmentalImpactTenant = 990117,
            FeesPercentMSV = 990118,
            HasAcqWorksPrelims = 990119,
            RentNTIncreases_PercentRate = 990120,
            RentNTIncreases_PercentWork = 990121,
            RentPcMarketRent = 990122,
            SourceSiteAreaHectares = 990123,
            TscPercentMSV = 990124,
            WorksPercentMSV = 990125,
            unitSaleableArea = 990126
        }

        #region Rule Banks

        #region Affordability

        /// <summary>
        /// The deposit's method is set to the first stored form that the new deposit matches. The
        /// current method is always tested first, so an amount that fits several forms keeps the
        /// method it already has. If nothing matches, the method is left as it is. Example: market
        /// value 200000, PcFullMSV 0.1, deposit 20000 matches PcFullMSV; but if the user sum is
        /// also 20000 and the method is UserSum, it stays UserSum.
        /// </summary>
        [DependsOn((int)eQuestions.AffordabilityDeposit)]
        public void OnAffordabilityDepositChanged()
        {
            // Each branch tests the same three forms in a different order: UserSum tests user sum,
            // % of full MSV, % of equity; PcEquity tests equity, full MSV, user sum; any other
            // method tests full MSV, equity, user sum.
            switch (AffordabilityDepositMethod.GetValue())
            {
                case AffordabilityDepositChoices.UserSum:
                    // The `?? 0` covers the whole expected amount, so a null user sum, market
                    // value or percentage is compared as 0.
                    if (AffordabilityDeposit.GetValue().isEquivalentTo(AffordabilityDepositUserSum.GetValue() ?? 0))
                    {
                        AffordabilityDepositMethod.SetValue(AffordabilityDepositChoices.UserSum);
                    }
                    else if (AffordabilityDeposit.GetValue().isEquivalentTo(MarketValue.GetValue()*AffordabilityDepositPcFullMSV.GetValue() ?? 0))
                    {
                        AffordabilityDepositMethod.SetValue(AffordabilityDepositChoices.PcFullMSV);
                    }
                    else if (AffordabilityDeposit.GetValue().isEquivalentTo(MarketValue.GetValue()*SalesPercentAtOutset.GetValue()*AffordabilityDepositPcEquityShare.GetValue() ?? 0))
                    {
                        AffordabilityDepositMethod.SetValue(AffordabilityDepositChoices.PcEquity);
                    }
                    break;
                case AffordabilityDepositChoices.PcEquity:
                    if (AffordabilityDeposit.GetValue().isEquivalentTo(MarketValue.GetValue() * SalesPercentAtOutset.GetValue() * AffordabilityDepositPcEquityShare.GetValue() ?? 0))
                    {
                        AffordabilityDepositMethod.SetValue(AffordabilityDepositChoices.PcEquity);
                    }
                    else if (AffordabilityDeposit.GetValue().isEquivalentTo(MarketValue.GetValue() * AffordabilityDepositPcFullMSV.GetValue() ?? 0))
                    {
                        AffordabilityDepositMethod.SetValue(AffordabilityDepositChoices.PcFullMSV);
                    }
                    else if (AffordabilityDeposit.GetValue().isEquivalentTo(AffordabilityDepositUserSum.GetValue() ?? 0))
                    {
                        AffordabilityDepositMethod.SetValue(AffordabilityDepositChoices.UserSum);
                    }
                    break;
                default:
                    if (AffordabilityDeposit.GetValue().isEquivalentTo(MarketValue.GetValue() * AffordabilityDepositPcFullMSV.GetValue() ?? 0))
                    {
                        AffordabilityDepositMethod.SetValue(AffordabilityDepositChoices.PcFullMSV);
                    }
                    else if (AffordabilityDeposit.GetValue().isEquivalentTo(MarketValue.GetValue() * SalesPercentAtOutset.GetValue() * AffordabilityDepositPcEquityShare.GetValue() ?? 0))
                    {
                        AffordabilityDepositMethod.SetValue(AffordabilityDepositChoices.PcEquity);
                    }
                    else if (AffordabilityDeposit.GetValue().isEquivalentTo(AffordabilityDepositUserSum.GetValue() ?? 0))
                    {
                        AffordabilityDepositMethod.SetValue(AffordabilityDepositChoices.UserSum);
                    }
                    break;
            }
            // Once a method is chosen, all three stored forms are rewritten from the deposit so
            // they agree with it.
            OnAffordabilityMethodChanged();
        }

        /// <summary>
        /// Derives both percentage forms and the user sum from the current deposit. It has no
        /// DependsOn tag and is called at the end of OnAffordabilityDepositChanged. Example:
        /// deposit 20000, market value 200000, sales at outset 0.4 gives PcFullMSV 20000/200000 =
        /// 0.1 and PcEquityShare 20000/80000 = 0.25.
        /// </summary>
        public void OnAffordabilityMethodChanged()
        {
            AffordabilityDepositPcFullMSV.SetValue(Converter.Divide(AffordabilityDeposit.GetValue(), MarketValue.GetValue()));
            // The equity-share denominator is market value times the share sold at outset, so the
            // percentage is of the part actually bought.
            AffordabilityDepositPcEquityShare.SetValue(Converter.Divide(AffordabilityDeposit.GetValue(), MarketValue.GetValue() * SalesPercentAtOutset.GetValue()));
            AffordabilityDepositUserSum.SetValue(AffordabilityDeposit.GetValue());
        }

        [DependsOn((int)eQuestions.AffordabilityPurchaseCostPA)]
        [DependsOn((int)eQuestions.AffordabilityActualEarnings)]
        [Affects((int)eQuestions.AffordabilityActualEarningsRatio)]
        public void CalculateAffordabilityActualEarningsRatio()
        {
            // Purchase cost per year over actual earnings; a null quotient is stored as 0.
            // Example: 9000 / 30000 = 0.3.
            AffordabilityActualEarningsRatio.SetValue(Converter.Divide(AffordabilityPurchaseCostPA.GetValue(), AffordabilityActualEarnings.GetValue()) ?? 0);
        }

        [DependsOn((int)eQuestions.AffordabilityMortgageRequired)]
        [DependsOn((int)eQuestions.AffordabilityEarningsMultiplier)]
        [DependsOn((int)eQuestions.AffordabilityGrossRentPA)]
        [DependsOn((int)eQuestions.AffordabilityServiceChargePA)]
        [Affects((int)eQuestions.AffordabilityMinEarningsRequired)]
        public void CalculateAffordabilityMinEarningsRequired()
        {
            // Earnings needed is the mortgage divided by the earnings multiplier, plus yearly rent
            // and service charge; a null sum is stored as 0. Example: 120000/4 + 5000 + 1000 =
            // 36000.
            AffordabilityMinEarningsRequired.SetValue((Converter.Divide(AffordabilityMortgageRequired.GetValue(), AffordabilityEarningsMultiplier.GetValue())+AffordabilityGrossRentPA.GetValue()+AffordabilityServiceChargePA.GetValue()).GetValueOrDefault());
        }

        [DependsOn((int)eQuestions.AffordabilityPurchaseCostPA)]
        [DependsOn((int)eQuestions.AffordabilityMinEarningsRequired)]
        [Affects((int)eQuestions.AffordabilityMinEarningsRatio)]
        public void CalculateAffordabilityMinEarningsRatio()
        {
            // Purchase cost per year over the minimum earnings computed above, with null stored as
            // 0; it reruns when that result changes.
            AffordabilityMinEarningsRatio.SetValue(Converter.Divide(AffordabilityPurchaseCostPA.GetValue(), AffordabilityMinEarningsRequired.GetValue())??0);
        }
        [DependsOn((int)eQuestions.AffordabilityActualEarnings)]
        [Affects((int)eQuestions.AffordabilityHouseholdEarnings)]
        public void CalculateHouseholdEarnings()
        {
            // Household earnings are a plain copy of actual earnings.
            AffordabilityHouseholdEarnings.SetValue(AffordabilityActualEarnings.GetValue());
        }
        [DependsOn((int)eQuestions.AffordabilityActualEarnings)]
        [DependsOn((int)eQuestions.AffordabilityGrossRentPA)]
        [DependsOn((int)eQuestions.AffordabilityServiceChargePA)]
        [DependsOn((int)eQuestions.AffordabilityEarningsMultiplier)]
        [Affects((int)eQuestions.AffordabilityMaxMortgage)]
        public void CalculateAffordabilityMaxMortgage()
        {
            // Earnings left after rent and service charge, times the multiplier. Example: (36000 −
            // 5000 − 1000) × 4 = 120000.
            AffordabilityMaxMortgage.SetValue((AffordabilityActualEarnings.GetValue() - AffordabilityGrossRentPA.GetValue() - AffordabilityServiceChargePA.GetValue()) * AffordabilityEarningsMultiplier.GetValue());
        }

        [DependsOn((int)eQuestions.AffordabilityAffordableEquityShareOnMultiplier)]
        [DependsOn((int)eQuestions.AffordabilityAffordableEquityShareOnEarnings)]
        [Affects((int)eQuestions.AffordabilityAffordableEquityShare)]
        public void CalculateAffordabilityAffordableEquityShare()
        {
            // Takes the lower of the two share estimates, reading null as 0, so a missing estimate
            // on either side gives 0 when the other is positive. Example: 0.35 and 0.5 give 0.35.
            AffordabilityAffordableEquityShare.SetValue(Math.Min(AffordabilityAffordableEquityShareOnMultiplier.GetValue().GetValueOrDefault(), AffordabilityAffordableEquityShareOnEarnings.GetValue().GetValueOrDefault()));
        }

        [DependsOn((int)eQuestions.AffordabilityActualEarnings)]
        [DependsOn((int)eQuestions.AffordabilityEarningsMultiplier)]
        [DependsOn((int)eQuestions.AffordabilityDeposit)]
        [DependsOn((int)eQuestions.MarketValue)]
        [Affects((int)eQuestions.AffordabilityAffordableEquityShareOnMultiplier)]
        public void CalculateAffordabilityAffordableEquityShareOnMultiplier()
        {
	        // Earnings times multiplier plus deposit, as a fraction of market value. Example:
	        // (30000 × 4 + 20000) / 200000 = 0.7.
	        AffordabilityAffordableEquityShareOnMultiplier.SetValue(Converter.Divide(AffordabilityActualEarnings.GetValue() * AffordabilityEarningsMultiplier.GetValue() + AffordabilityDeposit.GetValue(), MarketValue.GetValue()));
        }


        [DependsOn((int)eQuestions.AffordabilityTargetEarningsRatio)]
        [DependsOn((int)eQuestions.AffordabilityAPR)]
        [DependsOn((int)eQuestions.AffordabilityRepaymentTerm)]
        [DependsOn((int)eQuestions.AffordabilityDeposit)]
        [DependsOn((int)eQuestions.MarketValue)]
        [DependsOn((int)eQuestions.AffordabilityActualEarnings)]
        [DependsOn((int)eQuestions.AffordabilityEarningsMultiplier)]
        [DependsOn((int)eQuestions.AffordabilityGrossRentPA)]
        [DependsOn((int)eQuestions.AffordabilityServiceChargePA)]
        [Affects((int)eQuestions.AffordabilityAffordableEquityShareOnEarnings)]
        public void CalculateAffordabilityAffordableEquityShareOnEarnings()
        {
            // A zero market value clears the answer instead of dividing by it.
            if (MarketValue.GetValue()==0)
            {
                AffordabilityAffordableEquityShareOnEarnings.SetValue(null);
                return;
            }
            // The yearly amount left for mortgage payments is earnings times the target ratio,
            // less rent and service charge. Example: 30000 × 0.3 − 5000 − 1000 = 3000 a year, so
            // 250 a month.
            decimal mAffordableMortgagePA = AffordabilityActualEarnings.GetValue() * AffordabilityTargetEarningsRatio.GetValue() - AffordabilityGrossRentPA.GetValue() - AffordabilityServiceChargePA.GetValue();
            // Exactly zero short-circuits to a share of 0 without building a cashflow.
            if (mAffordableMortgagePA == 0)
            {
                AffordabilityAffordableEquityShareOnEarnings.SetValue(0);
                return;
            }
            DateTime mFlowDate=HandoverDate.GetValue();
            // When the tenant pays at the end of the month, the first payment falls one month
            // after handover.
            if (Appraisal.TennantPaysAtEndOfMonth)
            {
                mFlowDate = mFlowDate.AddMonths(1);
            }
            SortedDictionary<DateTime,decimal> mOutflows=new SortedDictionary<DateTime, decimal>();
            // One entry per month for the repayment term, e.g. a 25-year term gives 300 entries.
            // Dates step a month each time, so no two entries share a key.
            for (int i = 0; i < AffordabilityRepaymentTerm.GetValue() * 12; i++)
            {
                mOutflows.Add(mFlowDate, mAffordableMortgagePA / 12);
                mFlowDate=mFlowDate.AddMonths(1);
            }
            // FastNPV reduces the monthly payments to a single amount, using the APR and the
            // handover date. That amount is the mortgage the earnings can carry.
            decimal mAffordableMortgage = FinancialCalculations.Cashflow.FastNPV(AffordabilityAPR.GetValue(),HandoverDate.GetValue(),null,mOutflows);
            // Affordable mortgage plus deposit, as a fraction of market value.
            AffordabilityAffordableEquityShareOnEarnings.SetValue(Converter.Divide(mAffordableMortgage + AffordabilityDeposit.GetValue(), MarketValue.GetValue()));
        }

        [DependsOn((int)eQuestions.AffordabilityAPR)]
        [DependsOn((int)eQuestions.AffordabilityRepaymentTerm)]
        [DependsOn((int)eQuestions.MarketValue)]
        [Affects((int)eQuestions.AffordabilityOutrightSaleCostPW)]
        public void CalculateAffordabilityOutrightSaleCostPW()
        {
            // A term of zero or less returns early, so the previous weekly cost stays in place.
            if (AffordabilityRepaymentTerm.GetValue() <= 0) return;
            // Financial.Pmt gives the level monthly payment over term × 12 months on the market
            // value, due at the start of each period. The present value is passed negated so the
            // payment comes out positive.
            decimal mAnnuity = Converter.AsDecimal(Financial.Pmt(Convert.ToDouble(FinancialCalculations.Cashflow.GetMonthlyRate(AffordabilityAPR.GetValue())), AffordabilityRepaymentTerm.GetValue() * 12, -Convert.ToDouble(MarketValue.GetValue() ?? 0), 0, DueDate.BegOfPeriod));
            // Turns the monthly payment into a weekly figure: × 12, then ÷ weeks per year.
            // Example: 1000 a month with 52 weeks gives 12000/52 ≈ 230.77.
            AffordabilityOutrightSaleCostPW.SetValue(Converter.Divide(mAnnuity * 12, Appraisal.WeeksPerYear.GetValue()));
        }

        [DependsOn((int)eQuestions.AffordabilityOutrightSaleCostPW)]
        [DependsOn((int)eQuestions.AffordabilityPurchaseCostPW)]
        [Affects((int)eQuestions.AffordabilityHomebuySavingPW)]
        public void CalculateAffordabilityHomebuySavingPW()
        {
            // Weekly saving is outright-purchase cost less the weekly cost of this purchase route.
            AffordabilityHomebuySavingPW.SetValue(AffordabilityOutrightSaleCostPW.GetValue() - AffordabilityPurchaseCostPW.GetValue());
        }
        [DependsOn((int)eQuestions.AffordabilityOutrightSaleCostPW)]
        [DependsOn((int)eQuestions.AffordabilityPurchaseCostPW)]
        [Affects((int)eQuestions.AffordabilityHomebuyPCFullSaleCost)]
        public void CalculateAffordabilityHomebuyPCFullSaleCost()
        {
	        // Weekly purchase cost as a fraction of the weekly cost of buying outright.
	        AffordabilityHomebuyPCFullSaleCost.SetValue(Converter.Divide(AffordabilityPurchaseCostPW.GetValue(), AffordabilityOutrightSaleCostPW.GetValue()));
        }

        [DependsOn((int)eQuestions.TargetRent)]
        [DependsOn((int)eQuestions.RentCap)]
        [DependsOn((int)eQuestions.AffordabilityPurchaseCostPW)]
        [Affects((int)eQuestions.AffordabilityHomebuyExtraPW)]
        public void CalculateAffordabilityHomebuyExtraPW()
        {
            // The lower of target rent and rent cap, reading null as 0; a missing cap therefore
            // gives 0 when target rent is positive.
            decimal id = Math.Min(TargetRent.GetValue().GetValueOrDefault(), RentCap.GetValue().GetValueOrDefault());
            // The extra per week is that rent limit minus the weekly purchase cost.
            AffordabilityHomebuyExtraPW.SetValue(id - AffordabilityPurchaseCostPW.GetValue());
        }

        [DependsOn((int)eQuestions.AffordabilityGrossRentPA)]
        [DependsOn((int)eQuestions.AffordabilityPurchaseCostPA)]
        [Affects((int)eQuestions.AffordabilityPentPcHomebuy)]
        public void CalculateAffordabilityPentPcHomebuy()
        {
            // Gross rent per year as a fraction of purchase cost per year.
            AffordabilityPentPcHomebuy.SetValue(Converter.Divide(AffordabilityGrossRentPA.GetValue(), AffordabilityPurchaseCostPA.GetValue()));
        }
        #endregion Affordability

        //ensures that any costing that contains a "per m?" or "per m²" is recalculated in the event that x_area changes.
        [DependsOn((int)eQuestions.unitSaleableArea)]
        public void RecalculateCalculateAreaCosts()
        {
            // Both spellings are searched. Each call can rerun a total whose input type is empty,
            // so such a total runs twice here.
            CalculateCostTotalIfContains("m²");
            CalculateCostTotalIfContains("m?");
        }

        //ensures that any costing that contains "per person" is recalculated whenever the environmental feild is changed
        //Without this, any per person costs would not change for bad input when environmental is then changed until some input is altered

        [DependsOn((int)eQuestions.EnvironmentalImpactTenant)]
        public void RecalculateCalculatePersonCosts()
        {
            // The match is a substring test, so any cost input type containing "person" is rerun.
            CalculateCostTotalIfContains("person");
        }

        /// <summary>
        /// One site-area change reruns both the acre-based and hectare-based totals, in that order.
        /// </summary>
        [DependsOn((int)eQuestions.SourceSiteAreaHectares)]
        public void RecalculateSiteAreaCosts()
        {
            // Acre and hectare runs are separate calls, so a cost whose input type matches both,
            // or is empty, is recalculated twice.
            RecalculateCalculateAcreCosts();
            RecalculateCalculateHectareCosts();
        }

        /// <summary>
        /// Not tagged with DependsOn; reached here only through RecalculateSiteAreaCosts.
        /// </summary>
        public void RecalculateCalculateAcreCosts()
        {
            CalculateCostTotalIfContains("per ac");
        }
        /// <summary>
        /// "per h" is also a substring of "per hab", so per-habitable-room costs are rerun too when
        /// the site area changes.
        /// </summary>
        public void RecalculateCalculateHectareCosts()
        {
            CalculateCostTotalIfContains("per h");
        }
        //ensures that any costing that contains "per hab" is recalculated whenever habitableRooms is updated
        //Without this, any per hab costs would not change for bad input when habitableRooms is then changed until some input is altered
        [DependsOn((int)eQuestions.HabitableRooms)]
        public void RecalculateCalculateHabRoomCosts()
        {
            // Matches any input type text containing "per hab", ignoring case.
            CalculateCostTotalIfContains("per hab");
        }
        [DependsOn((int)eQuestions.HabitableRooms)]
        public void CalculateHabRoomNotNegative()
        {
            // Negative room counts are clamped to 0; zero and positive values are left untouched.
            if(HabitableRooms < 0)
            {
                HabitableRooms.SetValue(0);
            }
        }
        //ensures that any costing that contains "per room" is recalculated whenever bedrooms or bedroomsPerAppraisal are updated
        //Without this, any per hab costs would not change for bad input when habitableRooms is then changed until some input is altered
        [DependsOn((int)eQuestions.Bedrooms)]
        [DependsOn((int)eQuestions.BedroomsPerAppraisal)]
        public void RecalculateCalculateBedroomCosts()
        {
            // "room" matches any input type containing it, whichever of the two tagged answers
            // changed.
            CalculateCostTotalIfContains("room");
        }

        //ensures that any costing that contains a "&" is recalculated whenever the questions it uses are updated.
        //Without this, any costs of this input type would not change for bad input when "\acq\works" is then changed until some input is altered
        [DependsOn((int)eQuestions.HasAcqWorksPrelims)]
        public void RecalculateCalculatePercentAcqAndWksCosts()
        {
            // Only input types containing "&" (or empty ones) are rerun when the
            // acquisition-and-works flag changes.
            CalculateCostTotalIfContains("&");
        }

        //ensures that any costing that contains a "acq" or "aq" is recalculated whenever the questions it uses are updated.
        //Without this, any costs of this input type would not change for bad input when "\acq" is then changed until some input is altered
        [DependsOn((int)eQuestions.AcquisitionPercentMSV)]
        public void RecalculateCalculatePercentAcqCosts()
        {
            // Both spellings are needed: "acq" does not contain "aq", so one search would miss the
            // other.
            CalculateCostTotalIfContains("aq");
            CalculateCostTotalIfContains("acq");
        }

        //ensures that any costing that contains a "works" or "wks" is recalculated whenever the questions it uses are updated.
        //Without this, any costs of this input type would not change for bad input when "\wks" is then changed until some input is altered
        [DependsOn((int)eQuestions.WorksPercentMSV)]
        public void RecalculateCalculatePercentWksCosts()
        {
            // "works" and "wks" are searched separately for the same reason; neither contains the
            // other.
            CalculateCostTotalIfContains("works");
            CalculateCostTotalIfContains("wks");
        }

        //ensures that any costing that contains a "fee" is recalculated whenever the questions it uses are updated.
        //Without this, any costs of this input type would not change for bad input when "\fees" is then changed until some input is altered
        [DependsOn((int)eQuestions.FeesPercentMSV)]
        public void RecalculateCalculatePercentFeesCosts()
        {
            // "fee" also matches "fees".
            CalculateCostTotalIfContains("fee");
        }
        //ensures that any costing that contains a "tsc" is recalculated whenever the questions it uses are updated.
        //Without this, any costs of this input type would not change for bad input when "\tsc" is then changed until some input is altered
        [DependsOn((int)eQuestions.TscPercentMSV)]
        public void RecalculateCalculatePercentTscCosts()
        {
            // Reruns any cost whose input type contains "tsc" when that percentage changes.
            CalculateCostTotalIfContains("tsc");
        }

        //ensures that any costing that contains a "msv" or "omv" is recalculated whenever the questions it uses are updated.
        //Without this, any costs of this input type would not change for bad input when "\msv" is then changed until some input is altered
        [DependsOn((int)eQuestions.MarketValue)]
        public void RecalculateCalculatePercentMsvCosts()
        {
            // Either abbreviation of market value reruns the matching costs when the market value
            // answer changes.
            CalculateCostTotalIfContains("msv");
            CalculateCostTotalIfContains("omv");
        }

        //ensures that any costing that contains a "com" or "res" is recalculated whenever the appraisal type is changed
        //Without this, any costs of this input type would not change for bad input when appraisalType is then changed until some input is altered

        [DependsOn((int)eQuestions.CommercialAndResidential)]
        public void RecalculateCommercialAndResidentialCosts()
        {
            // Substring tests on "com" and "res" also match longer words that merely contain those
            // letters.
            CalculateCostTotalIfContains("com");
            CalculateCostTotalIfContains("res");
        }

        //checks if dependent questions question containts the strings passed in. If the question contains an inuptType, 
        //and is a value related to that inputType (i.e. working based on area), it will re-calculate the cost total question
        public void CalculateCostTotalIfContains(string inputType)
        {
            // Lowercasing both sides makes the match ignore case.
            string lcInputType = inputType.ToLower();
            // An empty or null input type always reruns its total. Each of the four checks is
            // independent, so one call reruns between none and all four totals.
            if (string.IsNullOrEmpty(UnitAcqInputType.GetValue()) || UnitAcqInputType.GetValue().ToLower().Contains(lcInputType))
            {
                CalculateUnitAcquisitionCost_Total();
            }
            if (string.IsNullOrEmpty(UnitWksInputType.GetValue()) || UnitWksInputType.GetValue().ToLower().Contains(lcInputType))
            {
                CalculateUnitWorksCost_Total();
            }
            if (string.IsNullOrEmpty(UnitFeesInputType.GetValue()) || UnitFeesInputType.GetValue().ToLower().Contains(lcInputType))
            {
                CalculateUnitFeesCost_Total();
            }
            if (string.IsNullOrEmpty(UnitOtherCostsInputType.GetValue()) || UnitOtherCostsInputType.GetValue().ToLower().Contains(lcInputType))
            {
                CalculateUnitOtherCosts_Total();
            }
        }



        [DependsOn((int)eQuestions.CostYear)]
        public void CalculateCostTotalIfUsingInflation()
        {
            // A cost-year change reruns the inflated figure only for each cost whose inflate-to
            // answer is non-empty.
            if (!string.IsNullOrEmpty(UnitAcqInflateTo.GetValue()))
            {
                CalculateUnitAcquisitionCost_Inflated();
            }
            if (!string.IsNullOrEmpty(UnitWorksInflateTo.GetValue()))
            {
                CalculateUnitWorksCost_Inflated();
            }
            if (!string.IsNullOrEmpty(UnitFeesInflateTo.GetValue()))
            {
                CalculateUnitFeesCost_Inflated();
            }
            if (!string.IsNullOrEmpty(UnitOtherInflateTo.GetValue()))
            {
                CalculateUnitOtherCost_Inflated();
            }
        }


        /// <summary>
        /// The second attribute pairs ResRentPerWeek with AppraisalEndYear1, so the lists are
        /// resynchronised for that change as well.
        /// </summary>
        [DependsOn((int)eQuestions.ResRentPerWeek)]
        [DependsOn((int) eQuestions.ResRentPerWeek, (int) eQuestions.AppraisalEndYear1)]
        public void RentSynchro()
        {
            // The counts are read before any resizing, so the loops below grow each list from its
            // starting length.
            int rentPerWeekCount = ResRentPerWeek.Count;
            int rentOnUnsoldEquityCount = RentOnUnsoldEquity.Count;
            int rentPcTargetRentCount = RentPcTargetRent.Count;

            // RentOnUnsoldEquity is grown with new entries or trimmed from the end until it has as
            // many entries as ResRentPerWeek. Example: 5 weekly rents and 3 unsold-equity entries
            // adds 2; with 7 entries, the last 2 are removed.
            if (rentPerWeekCount > rentOnUnsoldEquityCount)
            {
                for (int year = rentOnUnsoldEquityCount; year < rentPerWeekCount; year++) RentOnUnsoldEquity.AddNew();
            }
            else
            {
                while (rentPerWeekCount < RentOnUnsoldEquity.Count)
                {
                    RentOnUnsoldEquity.RemoveAt(RentOnUnsoldEquity.Count - 1);
                }
            }

            // RentPcTargetRent is brought to the same length in the same way.
            if (rentPerWeekCount > rentPcTargetRentCount)
            {
                for (int year = rentPcTargetRentCount; year < rentPerWeekCount; year++) RentPcTargetRent.AddNew();
            }
            else
            {
                while (rentPerWeekCount < RentPcTargetRent.Count)
                {
                    RentPcTargetRent.RemoveAt(RentPcTargetRent.Count - 1);
                }
            }

            // Each list entry takes the Year of the per-week rent at the same index, so entries
            // line up by position.
            for (int index = 0; index < ResRentPerWeek.Count; index++)
            {
                // A failure on one index is written out via Writeline and the loop continues with
                // the next index.
                try
                {
                    cRent source = ResRentPerWeek[index];
                    RentPcTargetRent[index].Year.SetValue(source.Year.GetValue());
                    RentOnUnsoldEquity[index].Year.SetValue(source.Year.GetValue());
                }
                catch (Exception ex)
                {
                    ex.Writeline();
                }
            }
        }
        [DependsOn((int)eQuestions.RentCap)]
        [DependsOn((int)eQuestions.RentFix)]
        [DependsOn((int)eQuestions.ResRentPerWeek)]
        [DependsOn((int)eQuestions.ServiceChargesAlreadyIncludedInRent)]
        [DependsOn((int)eQuestions.RentOnUnsoldEquity)]
        [DependsOn((int)eQuestions.RentPcTargetRent, (int)eQuestions.RentPcMarketRent)]
        [DependsOn((int)eQuestions.ResRentPerWeek, (int)eQuestions.RentPcMarketRent)]
        [DependsOn((int)eQuestions.ResRentPerWeek, (int)eQuestions.RentNTIncreases_PercentRate)]
        [DependsOn((int)eQuestions.ResRentPerWeek, (int)eQuestions.RentNTIncreases_PercentWork)]
        [Affects((int) eQuestions.Year1RentDescription)]
        public void CalculateYear1RentDescription()
        {
            // Builds the text in three steps: a base phrase for year 1, then an optional
            // service-charge suffix, then " ..." when later years exist.
            string mDescription = "";
            if (ResRentPerWeek.Count() > 0)
            {
                // Only the year-1 rent is described; later entries are hinted at by the trailing "
                // ...".
                cRent mRentForYear1 = ResRentPerWeek.GetValueForYear(1);
                // CheckRentCaps is attached as extra validation only when none is set, so an
                // existing check is never replaced.
                if (mRentForYear1.Value.ExtraValidation == null)
                {
                    mRentForYear1.Value.ExtraValidation = () => this.CheckRentCaps();
                }


                // A fixed rent shows the year-1 Value; the other methods mostly show Amount.
                if (RentFix)
                {
                    mDescription = string.Format(International.LocalisedWithComment("Locked to {0:c2}", "rent description: 0=rent amount"), mRentForYear1.Value.GetValue());
                }
                else
                {
                    // The calculation method is matched case-insensitively; empty or absolute
                    // shows a weekly amount. Percentage methods multiply Amount by 100, e.g. 0.8
                    // shows "80% of Market Rent". The unsold-equity form keeps two decimals, so
                    // 0.0275 shows 2.75%.
                    Answer<string> mCalcMethod = mRentForYear1.CalcMethod;
                    if (string.IsNullOrEmpty(mCalcMethod) || RentModels.ABSOLUTE.Equals(mCalcMethod, StringComparison.InvariantCultureIgnoreCase))
                        mDescription = string.Format(International.LocalisedWithComment("{0:c2} p.w.", "rent description: 0=rent amount"), mRentForYear1.Amount.GetValue());
                    else if (RentModels.EQUITY.Equals(mCalcMethod, StringComparison.InvariantCultureIgnoreCase))
                        mDescription = string.Format(International.LocalisedWithComment("{0:0.00}% of Unsold Equity", "rent description: 0=rent amount"), mRentForYear1.Amount.GetValue() * 100);
                    else if (RentModels.MARKET.Equals(mCalcMethod, StringComparison.InvariantCultureIgnoreCase))
                        mDescription = string.Format(International.LocalisedWithComment(YIELD_METHOD_MRENT, "rent description:"));
                    else if (RentModels.PCMARKET.Equals(mCalcMethod, StringComparison.InvariantCultureIgnoreCase))
                        mDescription = string.Format(International.LocalisedWithComment("{0:0}% of Market Rent", "rent description: 0=rent percentage"), mRentForYear1.Amount.GetValue() * 100);
                    else if (RentModels.INFLATEDMARKET.Equals((string)mCalcMethod, StringComparison.InvariantCultureIgnoreCase))
                        mDescription = string.Format(International.LocalisedWithComment("Inflated Market Rent", "rent description:"));
                    else if (RentModels.PCINFLATEDMARKET.Equals((string)mCalcMethod, StringComparison.InvariantCultureIgnoreCase))
                        mDescription = string.Format(International.LocalisedWithComment("{0:0}% of Inflated Market Rent", "rent description: 0=rent percent"), mRentForYear1.Amount.GetValue() * 100);
                    else if (RentModels.PCTARGET.Equals(mCalcMethod, StringComparison.InvariantCultureIgnoreCase))
                        mDescription = string.Format(International.LocalisedWithComment("{0:0}% of Target Rent", "rent description: 0=rent percent"), mRentForYear1.Amount.GetValue() * 100);
                    else if (RentModels.RENTCAP.Equals(mCalcMethod, StringComparison.InvariantCultureIgnoreCase))
                        mDescription = string.Format(International.LocalisedWithComment("Rent Cap", "rent description:"));
                    else if (RentModels.TARGET.Equals(mCalcMethod, StringComparison.InvariantCultureIgnoreCase))
                        mDescription = string.Format(International.LocalisedWithComment("Target Rent", "rent description: 0=rent amount"));
                    else if (RentModels.PCLHA.Equals(mCalcMethod, StringComparison.InvariantCultureIgnoreCase))
                        mDescription = string.Format(International.LocalisedWithComment("{0:0}% of LHA", "rent description: 0=rent percent"), mRentForYear1.Amount.GetValue() * 100);
                    else if (RentModels.PCMARKETLHA.Equals(mCalcMethod, StringComparison.InvariantCultureIgnoreCase))
                        mDescription = string.Format(International.LocalisedWithComment("{0:0}% of Market Rent (capped at LHA)", "rent description: 0=rent percent"), mRentForYear1.Amount.GetValue() * 100);
                    else if (RentModels.OFFPOINTS.Equals(mCalcMethod, StringComparison.InvariantCultureIgnoreCase))
                        mDescription = string.Format(International.LocalisedWithComment("{0:c2} p.w. from {1} official points", "rent description: 0=rent amount"), mRentForYear1.Value.GetValue(), TotalOfficialPoints.GetValue());
                    else if (RentModels.INTPOINTS.Equals(mCalcMethod, StringComparison.InvariantCultureIgnoreCase))
                        mDescription = string.Format(International.LocalisedWithComment("{0:c2} p.w. from {1} internal points", "rent description: 0=rent amount"), mRentForYear1.Value.GetValue(), TotalInternalPoints.GetValue());
                    else if (RentModels.TARGET.Equals(mCalcMethod, StringComparison.InvariantCultureIgnoreCase))
                        mDescription = string.Format(International.LocalisedWithComment("Official Points", "rent description: 0=rent amount"));
                    else
                        mDescription = International.LocalisedWithComment("Other", "");
                }
                // Validation of the year-1 value runs after the description is chosen, whichever
                // branch was taken.
                mRentForYear1.Value.OnCalcValidation();
            }
            else
            {
                // With no weekly rents the base text is "n/a"; the suffixes below can still be
                // appended to it.
                mDescription = "n/a";
            }

            // The suffix is added only when the year-1 service charge is above zero, and says
            // whether rent already includes it.
            if (GetServiceChargesForYear(1) > 0)
            {
                if (ServiceChargesAlreadyIncludedInRent.GetValue())
                {
                    mDescription += " inc. SC";
                }
                else
                {
                    mDescription += " ex. SC";
                }
            }

            // Example: a PCMARKET year-1 Amount of 0.8, service charges included and three rent
            // entries give "80% of Market Rent inc. SC ..." when the format text is used as
            // written.
            if (ResRentPerWeek.Count() > 1)
            {
                mDescription += " ...";
            }

            // The finished description is stored first, then the rent list is recalculated.
            Year1RentDescription.SetValue(mDescription);
            CalculateRentList();
        }

        #endregion Rule Banks
    }
}
