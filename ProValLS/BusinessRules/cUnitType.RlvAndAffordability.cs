/*
 * Works out a unit's net present values, its residual land value (RLV) breakdown and the monthly,
 * weekly and yearly costs a buyer would face. The NPV getters start at NpvStartDate and use the
 * unit's discount period and rate unless told otherwise. Appraisal.UseCashflowForNpvCalculations
 * decides whether they read the appraisal cashflow or a receipt list the unit builds on demand.
 * Most other methods carry DependsOn and Affects attributes; each reads stored values with
 * GetValue and writes one result with SetValue. They form chains: the RLV figures add up to total
 * income and expenditure, and the buyer's costs start from the mortgage required and end in
 * purchase cost per year, month and week.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using DRABETRO.BL.Core;
using FinancialCalculations;
using Interfaces;

namespace ProValLS.BusinessRules
{
    public partial class cUnitType : cPreviewUnitType, IHandoverOffset
    {

        /// <summary>
        /// A null year falls back to DiscountPeriod and a null rate to UnitNPVDiscountRate, which
        /// becomes 0 when unset. The window always starts at NpvStartDate.
        /// </summary>
        public decimal GetNPVCapReceipts(int? year, decimal? rate)
        {
            var yearsUsed = year ?? DiscountPeriod.GetValue();
            var rateUsed = rate ?? UnitNPVDiscountRate.GetValue().GetValueOrDefault();
            var present = this.NpvStartDate.GetValue();

            // The appraisal-wide flag picks the source, so the same unit can give different
            // figures depending on that setting.
            if (Appraisal.UseCashflowForNpvCalculations)
            {
                return GetNPVCapReceiptsFromSingleCashflow(yearsUsed, rateUsed, present);
            }
            else
            {
                return GetNPVCapReceiptsFromReceiptList(yearsUsed, rateUsed, present);
            }
        }
        public decimal GetNPVCapReceiptsFromSingleCashflow(int year, decimal rate, DateTime present)
        {
            // The year count is passed as the horizon, and the cashflow also counts initial sales
            // receipts.
            return Cashflow.GetNpvOfReceiptsIncludingInitialSales(rate, present, year);
        }

        public decimal GetNPVCapReceiptsFromReceiptList(int year, decimal rate, DateTime present)
        {
            // The list is built only while it is still null, so a list that is already there is
            // reused as it stands.
            if(this.CapitalReceiptList == null)
            {
                CalculateCapitalReceiptList();
            }
            // The discount window ends a whole number of years after present; for example, 30
            // years gives an end date thirty years on.
            var target = present.AddYears(year);

            return FinancialCalculations.Cashflow.FastNPV(rate, present, target, this.CapitalReceiptList);
        }

        /// <summary>
        /// Same defaults and the same source switch as GetNPVCapReceipts, applied to staircasing
        /// receipts.
        /// </summary>
        public decimal GetNPVOfStaircasing(int? year, decimal? rate)
        {
            var yearsUsed = year ?? DiscountPeriod.GetValue();
            var rateUsed = rate ?? UnitNPVDiscountRate.GetValue().GetValueOrDefault();
            var present = this.NpvStartDate.GetValue();

            if (Appraisal.UseCashflowForNpvCalculations)
            {
                return GetNPVOfStaircasingFromcashflow(yearsUsed, rateUsed, present );
            }
            else
            {
                return GetNPVOfStaircasingFromStaircasingList(yearsUsed, rateUsed, present );
            }
        }
        public decimal GetNPVOfStaircasingFromcashflow(int year, decimal rate, DateTime present)
        {
            return Cashflow.GetNpvOfStaircasing(rate, present, year);
        }

        public decimal GetNPVOfStaircasingFromStaircasingList(int year, decimal rate, DateTime present)
        {
            // Built on demand just like CapitalReceiptList, then reused while it is not null.
            if (this.StaircasingList == null)
            {
                CalculateStaircasingList();
            }

            var target = present.AddYears(year);

            return FinancialCalculations.Cashflow.FastNPV(rate, present, target, this.StaircasingList);
        }


        #region calculations

        /// <summary>
        /// Passing null makes the asset value use the unit's own discount rate.
        /// </summary>
        [DependsOn(5987), DependsOn(5988), DependsOn(6210), DependsOn(6003), DependsOn(5990), Affects(6068)]
        public void CalculateNPVAssetValue()
        {
            var ans = GetNPVAssetValue(null);
            this.NPVAssetValue.SetValue(ans);
        }

        /// <summary>
        /// The asset value is inflated over DiscountPeriod years and then discounted back over the
        /// same years. Residual value is discounted and added even when there is no year-1 asset
        /// value, so a unit with no asset value still gets a result equal to its discounted
        /// residual value.
        /// </summary>
        protected decimal GetNPVAssetValue(decimal? rate)
        {
            decimal result = 0;
            if (this.AssetValueAtYear1.GetValue().HasValue)
            {
                // DiscountPeriod is cast to byte here; DiscountPeriodChanged keeps it below
                // Helper.MAX_LTCF_YEARS.
                var assetValueAtYear = cBusinessAppraisal.Inflate(this.AssetValueAtYear1.GetValue().Value, this.AssetValueInflationRate.GetValue(), (byte)this.DiscountPeriod.GetValue());
                result += DiscountYears(assetValueAtYear, rate ?? this.UnitNPVDiscountRate.GetValue().GetValueOrDefault(), this.DiscountPeriod.GetValue());
            }
            result += DiscountYears(this.ResidualValue.GetValue(), rate ?? this.UnitNPVDiscountRate.GetValue().GetValueOrDefault(), this.DiscountPeriod.GetValue());
            
            return result;
        }

        [DependsOn(5989), DependsOn(6003), DependsOn(6241), DependsOn(6098), Affects(5990)]
        public void CalculateResidualValue()
        {
            // Uses the rent for the final discount year, so residual value is that year's rent
            // times the multiplier; for example, 10,000 × 15 gives 150,000.
            decimal NetRentPerYear = this.GetRentPerYear((byte)this.DiscountPeriod.GetValue());
            this.ResidualValue.SetValue(NetRentPerYear * this.ResidualValueMultiplier.GetValue());
        }

        #region deprecated
        [DependsOn(5990), Affects(5989)]
        public void CalculateResidualValueMultiplier()
        {
            decimal NetRentPerYear = this.GetRentPerYear((byte)this.DiscountPeriod.GetValue());
            // Works the other way round from CalculateResidualValue by solving for the multiplier.
            // When Divide yields null, the current multiplier is kept.
            this.ResidualValueMultiplier.SetValue(this.ResidualValue.GetValue().Divide(NetRentPerYear) ?? this.ResidualValueMultiplier.GetValue());
        }

        [DependsOn(6081), DependsOn(5246), DependsOn(5968), Affects(6131)]
        public void CalculateSinkingFundPercentOfWorks()
        {
            // Stores the sinking fund NPV as a fraction of the works cost excluding VAT.
            this.SinkingFundPercentOfWorks.SetValue(this.NPVSinkingFund.GetValue().Divide(this.TotalWorksCostExVat));
        }

        [DependsOn(6057), DependsOn(6149), Affects(6079)]
        public void CalculateNPVPercentTSC()
        {
            // Stores the NPV as a fraction of total scheme cost.
            this.NPVPercentTSC.SetValue(this.NetPresentValue.GetValue().Divide(this.TotalSchemeCost.GetValue()));
        }
        #endregion

        [DependsOn(6063), DependsOn(6071), DependsOn(6068), Affects(6080)]
        public void CalculateNPVRentReceiptsAndAssets()
        {
            this.NPVRentReceiptsAndAssets.SetValue(GetNPVRentReceiptsAndAssets());
        }
        public decimal GetNPVRentReceiptsAndAssets()
        {
            // Adds up three stored values, so NPV of net rent, capital receipts and asset value
            // must already be calculated for the sum to be current.
            return this.NetPresentValueOfNetRent.GetValue() + this.NPVCapReceipts.GetValue() + this.NPVAssetValue.GetValue();
        }

        /// <summary>
        /// Number of months between the start of the initial discount period (NPV Start Date) and first handover
        /// </summary>
        private int GetMonthsFromFirstHandoverToNpvDate()
        {
            return this.NpvStartDate.GetValue().MonthsDifferenceStrict(this.Appraisal.FirstHandoverDate.GetValue());
        }

        /// <summary>
        /// discount the sum by the funders rate to move the year 1 point to first handover from the NPV start date.
        /// NPV Start Date and First Handover Date may not coincide.
        /// </summary>
        private decimal DiscountFromNpvDateToFirstHandover(decimal amount)
        {
            // Discounts by a whole number of months at the unit rate, which is 0 when unset.
            return DiscountMonths(amount, this.UnitNPVDiscountRate.GetValue().GetValueOrDefault(), this.GetMonthsFromFirstHandoverToNpvDate());
        }

        /// <summary>
        /// Rolling figure for any number of years without asset value. Capital receipts go through
        /// GetNPVCapReceipts, so they follow the same cashflow or list switch as the stored figure.
        /// </summary>
        public decimal GetRollingNPVRentReceiptsAndAssetsExcludingAssetValueAtFirstHandover(int years)
        {
            // This local shares its name with the NPVRentReceiptsAndAssets property; only the
            // local is used in this method.
            decimal NPVRentReceiptsAndAssets = this.GetNetPresentValueOfNetRent(years) + this.GetNPVCapReceipts(years);

            // Moves the sum from NpvStartDate to first handover, because the two dates may differ.
            return this.DiscountFromNpvDateToFirstHandover(NPVRentReceiptsAndAssets);
        }


        [DependsOn(5964), DependsOn(5955), Affects(5996)]
        public void CalculateCapYr1NetRevDeficit()
        {
            // Allocated opening loan including sales minus the loan the rent can support; for
            // example, 120,000 − 100,000 gives 20,000.
            this.CapYr1NetRevDeficit.SetValue(this.AllocatedOpeningLoanIncSales - this.AffordableLoanOnRent);
        }
        #region Grant
        [DependsOn(6179), DependsOn(6180), DependsOn(6182), DependsOn(6181), Affects(5285)]
        public void CalculatePercentOfLoanToSetAside()
        {
            // When grant is not set aside, the percentage is forced to 0 whatever the subsidies
            // are.
            if (this.UnitGrantSetAside)
            {
                decimal PercentToSetAsideAmount = 0;
                // Only subsidies flagged CanBeSetAside count towards the amount; for example,
                // 30,000 of a 120,000 total gives 0.25. A null Divide result is stored as 0.
                foreach (cSubsidyValue subsidy in this.UnitGrantInput)
                {
                    if (subsidy.CanBeSetAside)
                    {
                        PercentToSetAsideAmount += subsidy.Amount.GetValue();
                    }
                }
                this.PercentOfLoanToSetAside.SetValue(PercentToSetAsideAmount.Divide(this.UnitGrantTotal.GetValue()).GetValueOrDefault());
            }
            else
            {
                this.PercentOfLoanToSetAside.SetValue(0m);
            }
        }
        #endregion

        [DependsOn(6063), DependsOn(6071), Affects(6112)]
        public void CalculateRLV_ResidualLoan()
        {
            var productType = this.DrabetroProductTypeObject.GetValue();
            // Commercial units that are sale-only (not rented and not shared ownership) get no
            // residual loan. Every other unit takes the NPV of its net rent.
            if (productType.ptCommercial && !productType.ptRented && !productType.ptSharedOwnership && productType.ptSale)
            {
                this.RLV_ResidualLoan.SetValue(0m);
            }
            else
            {
                this.RLV_ResidualLoan.SetValue(this.NetPresentValueOfNetRent.GetValue());
            }
        }

        [DependsOn(6068), Affects(6113)]
        public void CalculateRLV_AssetValue()
        {
            var productType = this.DrabetroProductTypeObject.GetValue();
            // The same sale-only commercial test as CalculateRLV_ResidualLoan, here zeroing the
            // asset value.
            if (productType.ptCommercial && !productType.ptRented && !productType.ptSharedOwnership && productType.ptSale)
            {
                this.RLV_AssetValue.SetValue(0m);
            }
            else
            {
                this.RLV_AssetValue.SetValue(this.NPVAssetValue.GetValue());
            }
        }

        [DependsOn(6107), DependsOn(6108), DependsOn(6112), DependsOn(6115), DependsOn(6113), Affects(6117)]
        public void CalculateRLV_TotalIncome()
        {
            // Total income is the sum of the five RLV income parts, so each part must be current
            // first.
            this.RLV_TotalIncome.SetValue(this.RLV_ResidualLoan.GetValue() + this.RLV_InternalSubsidy.GetValue() + this.RLV_SalesIncome.GetValue() + this.RLV_Grant.GetValue() + this.RLV_AssetValue.GetValue());
        }

        [DependsOn(6118), Affects(6116)]
        public void CalculateRLV_TotalTotalExpenditure()
        {
            // Expenditure is just the RLV total scheme cost, which already includes fees, interest
            // and works.
            this.RLV_TotalExpenditure.SetValue(this.RLV_TSC.GetValue());
        }

        [DependsOn(6071), Affects(6115)]
        public void CalculateRLV_SalesIncome()
        {
            // Sales income is the stored NPV of capital receipts, read through the property's
            // explicit conversion.
            this.RLV_SalesIncome.SetValue((decimal)this.NPVCapReceipts);
        }

        [DependsOn(6182), Affects(6107)]
        public void CalculateRLV_Grant()
        {
            decimal grantTotal = 0;
            // Adds up every subsidy whether or not it can be set aside, unlike
            // CalculatePercentOfLoanToSetAside.
            foreach (cSubsidyValue subsidy in this.UnitGrantInput)
            {
                grantTotal += (decimal)subsidy.Amount;
            }
            this.RLV_Grant.SetValue(grantTotal);
        }

        [DependsOn(6117), DependsOn(6104), DependsOn(6105), Affects(6106)]
        public void CalculateRLV_FeesInterest()
        {
            // Profit is a straight share of income, while fees are taken on income divided by one
            // plus the fee rate. For example, income 1,000,000, profit 0.1 and fees 0.05 give
            // 100,000 + 1,000,000/1.05 × 0.05 ≈ 147,619. A null Divide result counts as 0.
            this.RLV_FeesInterestTotal.SetValue(this.RLV_TotalIncome.GetValue() * this.RLV_Proffit.GetValue()
                + this.RLV_TotalIncome.GetValue().Divide(1 + this.RLV_FeesInterest.GetValue()).GetValueOrDefault() * this.RLV_FeesInterest.GetValue());
        }

        [DependsOn(6152), Affects(6119)]
        public void CalculateRLV_Works()
        {
            // Works figure for the RLV is the unit's total works cost.
            this.RLV_Works.SetValue(this.TotalWorksCost.GetValue());
        }

        [Affects(6110)]
        public void CalculateRLV_Rank()
        {
            // Ranks cover the whole appraisal and are computed only when the appraisal has none
            // yet.
            if (this.Appraisal.RLVRanks == null)
            {
                this.Appraisal.CalculateRLVRanks();
            }
            var id = this.ID.GetValue();
            // A unit missing from the rank dictionary gets rank 0.
            if (this.Appraisal.RLVRanks.ContainsKey(id))
            {
                this.RLV_Rank.SetValue((decimal)this.Appraisal.RLVRanks[id]);
            }
            else
            {
                this.RLV_Rank.SetValue(0m);
            }
        }

        [DependsOn(6106), DependsOn(6119), Affects(6118)]
        public void CalculateRLV_TSC()
        {
            // Total scheme cost for the RLV is fees and interest plus works.
            this.RLV_TSC.SetValue(this.RLV_FeesInterestTotal.GetValue() + this.RLV_Works.GetValue());
        }

        [DependsOn(6116), DependsOn(6117), Affects(6111)]
        public void CalculateRLV_ResidualLandValue()
        {
            this.DrabetroProductTypeObject.GetValue();
            // Income minus expenditure, which can be negative; for example, 800,000 − 900,000
            // gives −100,000.
            this.RLV_ResidualLandValue.SetValue(this.RLV_TotalIncome.GetValue() - this.RLV_TotalExpenditure.GetValue());
        }

        [DependsOn(6111), DependsOn(6109), Affects(6114)]
        public void CalculateRLV_RLVPerAcre()
        {
            // Land value times the average density, not divided by site area.
            this.RLV_RLVPerAcre.SetValue(this.RLV_ResidualLandValue.GetValue() * this.RLV_PlotingAverageDensity.GetValue());
        }
        #endregion

        [DependsOn(6003)]
        public void DiscountPeriodChanged()
        {
            // Any value at or above the maximum is set to one less than it, so the period always
            // stays below Helper.MAX_LTCF_YEARS.
            if (this.DiscountPeriod.GetValue() >= Helper.MAX_LTCF_YEARS)
            {
                this.DiscountPeriod.SetValue(Helper.MAX_LTCF_YEARS - 1);
            }
            // The long-term cashflow only gets the new period while it is shown, and is used as a
            // cUnitLTCF for this.
            if (!(bool)this.Appraisal.HideLongTermCashflow)
            {
                (this.LTCF as cUnitLTCF).SetDiscountPeriod(this.DiscountPeriod.GetValue());
            }
        }

        public void AllocatedOpeningLoanExSalesChanged()
        {
            // Copies the opening loan excluding sales into the long-term cashflow.
            this.LTCF.OpeningLoan = this.AllocatedOpeningLoanExSales;
        }

        [DependsOn(6014)]
        public void HandoverDateChanged()
        {
            // Long-term cashflow years start from the unit's handover date.
            this.LTCF.ltYearStart = this.HandoverDate.GetValue();
        }

        [DependsOn(5017)]
        public void LongTermLoanSourceChanged()
        {
            // The long-term cashflow repays the loan using the method of the unit's loan source.
            this.LTCF.LoanRepaymentMethod = this.LongTermLoanSource.RepaymentMethod.GetValue();
        }

        [DependsOn(6178, 6434), DependsOn(6178, 6435), DependsOn(6178, 6436), DependsOn(6178)]
        public void Subsidy_CollectionChanged()
        {
            // Subsidy changes are passed up to the appraisal to handle.
            this.Appraisal.Subsidy_CollectionChanged();
        }

        [DependsOn(5924)]
        public void CalculateManagementBaseYearEnd()
        {
            // A null or empty base year clears the year end; otherwise the funding year end is
            // derived using YEAR_END_MONTH. The four base-year methods below follow the same
            // pattern.
            if (string.IsNullOrEmpty(this.ManagementBaseYear.GetValue()))
            {
                this.ManagementBaseYearEnd.SetValue((int?)null);
            }
            else
            {
                this.ManagementBaseYearEnd.SetValue(cHeader.GetFundingYearEnd(this.ManagementBaseYear.GetValue(), YEAR_END_MONTH));
            }
        }

        [DependsOn(5922)]
        public void CalculateMaintenenceBaseYearEnd()
        {
            // Same pattern for the maintenance base year.
            if (string.IsNullOrEmpty(this.MaintenenceBaseYear.GetValue()))
            {
                this.MaintenenceBaseYearEnd.SetValue((int?)null);
            }
            else
            {
                this.MaintenenceBaseYearEnd.SetValue(cHeader.GetFundingYearEnd(this.MaintenenceBaseYear.GetValue(), YEAR_END_MONTH));
            }
        }

        [DependsOn(5928)]
        public void CalculateReinstatementBaseYearEnd()
        {
            // Same pattern for the reinstatement base year.
            if (string.IsNullOrEmpty(this.ReinstatementBaseYear.GetValue()))
            {
                this.ReinstatementBaseYearEnd.SetValue((int?)null);
            }
            else
            {
                this.ReinstatementBaseYearEnd.SetValue(cHeader.GetFundingYearEnd(this.ReinstatementBaseYear.GetValue(), YEAR_END_MONTH));
            }
        }

        [DependsOn(5930)]
        public void CalculateServiceCostsBaseYearEnd()
        {
            // Same pattern for the service costs base year.
            if (string.IsNullOrEmpty(this.ServiceCostsBaseYear.GetValue()))
            {
                this.ServiceCostsBaseYearEnd.SetValue((int?)null);
            }
            else
            {
                this.ServiceCostsBaseYearEnd.SetValue(cHeader.GetFundingYearEnd(this.ServiceCostsBaseYear.GetValue(), YEAR_END_MONTH));
            }
        }

        [DependsOn(5926)]
        public void CalculateOtherAllowanceBaseYearEnd()
        {
            // Same pattern for the other allowance base year.
            if (string.IsNullOrEmpty(this.OtherAllowanceBaseYear.GetValue()))
            {
                this.OtherAllowanceBaseYearEnd.SetValue((int?)null);
            }
            else
            {
                this.OtherAllowanceBaseYearEnd.SetValue(cHeader.GetFundingYearEnd(this.OtherAllowanceBaseYear.GetValue(), YEAR_END_MONTH));
            }
        }

        [DependsOn(6277), Affects(6276)]
        public void CalculateAffordabilityMortgageRepaymentPA()
        {
            // Yearly repayment is twelve monthly payments; for example, 500 a month gives 6,000.
            this.AffordabilityMortgageRepaymentPA.SetValue(this.AffordabilityMortgageRepaymentPM.GetValue() * 12);
        }

        [DependsOn(6289), DependsOn(6290), DependsOn(6291), Affects(6277)]
        public void CalculateAffordabilityMortgageRepaymentPM()
        {
            // A term of zero or less gives a payment of 0, so Pmt is never called with no payment
            // periods.
            if (this.AffordabilityRepaymentTerm.GetValue() <= 0)
            {
                this.AffordabilityMortgageRepaymentPM.SetValue(0m);
            }
            else
            {
                // A 25-year term gives 300 monthly payments. Payments are due at the start of each
                // period.
                double monthlyRate = (double)FinancialCalculations.Cashflow.GetMonthlyRate(this.AffordabilityAPR.GetValue());
                double numberOfPayments = 12 * this.AffordabilityRepaymentTerm.GetValue();
                // The mortgage is negated because Pmt returns a payment with the opposite sign to
                // the present value, so the payment comes out positive. A missing mortgage counts
                // as 0.
                decimal? presentValue = -this.AffordabilityMortgageRequired.GetValue();
                this.AffordabilityMortgageRepaymentPM.SetValue(System.Converter.AsDecimal(
                    Microsoft.VisualBasic.Financial.Pmt(monthlyRate, numberOfPayments, (double)presentValue.GetValueOrDefault(), 0d, Microsoft.VisualBasic.DueDate.BegOfPeriod)));
            }
        }

        [DependsOn(6276), Affects(6278)]
        public void CalculateAffordabilityMortgageRepaymentPW()
        {
            // Weekly figure is the yearly repayment divided by the appraisal's weeks per year, and
            // stays null when Divide gives null.
            this.AffordabilityMortgageRepaymentPW.SetValue(this.AffordabilityMortgageRepaymentPA.GetValue().Divide(this.Appraisal.WeeksPerYear.GetValue()));
        }

        [DependsOn(6091), Affects(6279)]
        public void CalculateAffordabilityGrossRentPA()
        {
            // Rent payable by the buyer is the residential rent for year 1.
            this.AffordabilityGrossRentPA.SetValue(this.GetResidentialRentForYear(1, false));
        }

        [DependsOn(6279), Affects(6280)]
        public void CalculateAffordabilityGrossRentPM()
        {
            this.AffordabilityGrossRentPM.SetValue(this.AffordabilityGrossRentPA.GetValue() / 12);
        }

        [DependsOn(6279), Affects(6281)]
        public void CalculateAffordabilityGrossRentPW()
        {
            this.AffordabilityGrossRentPW.SetValue(this.AffordabilityGrossRentPA.GetValue().Divide(this.Appraisal.WeeksPerYear.GetValue()));
        }

        [DependsOn(6124), DependsOn(6124, 6383), DependsOn(6124, 6384), DependsOn(6128), DependsOn(6282), Affects(6283)]
        public void CalculateAffordabilityServiceChargePA()
        {
            // A user service charge of 0 means none was entered, so the year-1 service charge is
            // used; any other value overrides it.
            if ((decimal)this.AffordabilityUserServiceChargePA == 0)
            {
                this.AffordabilityServiceChargePA.SetValue(this.GetServiceChargesForYear(1));
            }
            else
            {
                this.AffordabilityServiceChargePA.SetValue(this.AffordabilityUserServiceChargePA.GetValue());
            }
        }

        [DependsOn(6283), Affects(6284)]
        public void CalculateAffordabilityServiceChargePM()
        {
            this.AffordabilityServiceChargePM.SetValue(this.AffordabilityServiceChargePA.GetValue() / 12);
        }

        [DependsOn(6283), Affects(6285)]
        public void CalculateAffordabilityServiceChargePW()
        {
            this.AffordabilityServiceChargePW.SetValue(this.AffordabilityServiceChargePA.GetValue().Divide(this.Appraisal.WeeksPerYear.GetValue()).GetValueOrDefault());
        }

        [DependsOn(6276), DependsOn(6279), DependsOn(6283), Affects(6286)]
        public void CalculateAffordabilityPurchaseCostPA()
        {
            // Yearly purchase cost is mortgage repayment plus rent plus service charge, so all
            // three yearly figures must be current first.
            this.AffordabilityPurchaseCostPA.SetValue(this.AffordabilityMortgageRepaymentPA.GetValue() + this.AffordabilityGrossRentPA.GetValue() + this.AffordabilityServiceChargePA.GetValue());
        }

        [DependsOn(6286), Affects(6287)]
        public void CalculateAffordabilityPurchaseCostPM()
        {
            this.AffordabilityPurchaseCostPM.SetValue(this.AffordabilityPurchaseCostPA.GetValue() / 12);
        }

        [DependsOn(6286), Affects(6288)]
        public void CalculateAffordabilityPurchaseCostPW()
        {
            this.AffordabilityPurchaseCostPW.SetValue(this.AffordabilityPurchaseCostPA.GetValue().Divide(this.Appraisal.WeeksPerYear.GetValue()).GetValueOrDefault());
        }

        [DependsOn(6049), DependsOn(6120), DependsOn(6292), Affects(6291)]
        public void CalculateAffordabilityMortgageRequired()
        {
            // The buyer's share of market value minus the deposit; for example, 0.4 × 200,000 −
            // 10,000 gives 70,000.
            this.AffordabilityMortgageRequired.SetValue(this.SalesPercentAtOutset.GetValue() * this.MarketValue.GetValue() - this.AffordabilityDeposit.GetValue());
        }

        private decimal? GetDepositFromUserSum()
        {
            return this.AffordabilityDepositUserSum.GetValue();
        }

        private decimal? GetDepositFromMSV()
        {
            // For example, 5% of a 200,000 market value gives 10,000.
            return this.AffordabilityDepositPcFullMSV.GetValue() * this.MarketValue.GetValue();
        }

        private decimal? GetDepositFromEquity()
        {
            // The percentage applies to the share bought; for example, 10% × 200,000 × 0.4 gives
            // 8,000.
            return this.AffordabilityDepositPcEquityShare.GetValue() * this.MarketValue.GetValue() * this.SalesPercentAtOutset.GetValue();
        }

        [DependsOn(6049)]
        public void CalculateAffordabilityDepositPcMSV()
        {
            // Under the full-MSV method the deposit follows the percentage. Otherwise the
            // percentage is worked back from the deposit (10,000 / 200,000 gives 0.05), so both
            // fields stay consistent.
            if (this.AffordabilityDepositMethod.GetValue() == AffordabilityDepositChoices.PcFullMSV)
            {
                CalculateAffordabilityDepositFromPcMSV();
            }
            else
            {
                this.AffordabilityDepositPcFullMSV.SetValue(this.AffordabilityDeposit.GetValue().Divide(this.MarketValue.GetValue()));
            }
        }

        [DependsOn(6120)]
        public void CalculateAffordabilityDepositPcEquity()
        {
            // Under the equity method the deposit follows the percentage. Otherwise it is worked
            // back from the deposit (8,000 / (200,000 × 0.4) gives 0.1).
            if (this.AffordabilityDepositMethod.GetValue() == AffordabilityDepositChoices.PcEquity)
            {
                CalculateAffordabilityDepositFromPcEquity();
            }
            else
            {
                this.AffordabilityDepositPcEquityShare.SetValue(this.AffordabilityDeposit.GetValue().Divide(this.MarketValue.GetValue() * this.SalesPercentAtOutset.GetValue()));
            }
        }

        [DependsOn(6295)]
        public void CalculateAffordabilityDepositFromPcEquity()
        {
            // If any factor is null the deposit is stored as 0.
            this.AffordabilityDeposit.SetValue((this.MarketValue.GetValue() * this.SalesPercentAtOutset.GetValue() * this.AffordabilityDepositPcEquityShare.GetValue()).GetValueOrDefault());
        }

        [DependsOn(6294)]
        public void CalculateAffordabilityDepositFromPcMSV()
        {
            // If market value or the percentage is null the deposit is stored as 0.
            this.AffordabilityDeposit.SetValue((this.MarketValue.GetValue() * this.AffordabilityDepositPcFullMSV.GetValue()).GetValueOrDefault());
        }

        [DependsOn(6296)]
        public void CalculateAffordabilityDepositFromUserSum()
        {
            // An empty user sum is stored as a deposit of 0.
            this.AffordabilityDeposit.SetValue(this.AffordabilityDepositUserSum.GetValue().GetValueOrDefault());
        }
    }
}
