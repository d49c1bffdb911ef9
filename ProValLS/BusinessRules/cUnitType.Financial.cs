using System;
using System.Collections.Generic;
using System.Linq;
using DRABETRO.BL.Core;
using Interfaces;
using System.Diagnostics.Contracts;
using LandscapeHelper;
using ProValCashflow;
using ZenveVel;
using FinancialCalculations;

namespace ProValLS.BusinessRules
{
    /// <summary>
    /// Calculations for Financial summary items, eg. <see cref="CalculateYear1NetRent"/>.
    /// </summary>
    public partial class cUnitType
    {
        /// <summary>
        /// Year 1 Net rent.
        /// </summary>
        /// <remarks>
        /// Accumulates the net rent list from the handover date up to one day before the same date a year later.
        /// Where tenant payments are not smoothed, the entry that crosses the year end is partly deducted,
        /// based on the fractional part of the weeks per year.
        /// </remarks>
        [DependsOn(nameof(NetRentList))]
        [Affects(nameof(Year1NetRent))]
        public void CalculateYear1NetRent()
        {
            if (NetRentList == null)
            {
                //If the property is null then attempt to populate it.
                CalculateNetRentList();
                // If the list still cannot be built, Year1NetRent keeps its previous value rather
                // than being reset.
                if (NetRentList == null)
                {
                    return;
                }
            }

            decimal sum = 0m;

            DateTime appraisalHandoverPlus12Months = ((DateTime)HandoverDate).AddYears(1);
            // AddYears on 29 February lands on 28 February, so a leap-day handover gives a window
            // ending on 27 February.
            DateTime appraisalHandoverPlus12MonthsMinus1Day = appraisalHandoverPlus12Months.AddDays(-1);

            foreach (KeyValuePair<DateTime, decimal> kvp in NetRentList)
            {
                // Keys up to and including one day before the anniversary count. The break assumes
                // NetRentList is in date order, so nothing after the first later key is looked at.
                if (kvp.Key > appraisalHandoverPlus12MonthsMinus1Day)
                {
                    //Smooth tenant payments is a setting in the asset management. If set, stop accumulating at the year end.
                    if (Appraisal.SmoothTennantPayments.GetValue())
                    {
                        break;
                    }
                    else
                    {
                        //Otherwise adjust the sum by the fractional part of the weeks per year (eg. 52.14 gives .14) and stop.
                        decimal weeksInYear = (decimal)Appraisal.WeeksPerYear;
                        decimal weeksInYearTruncated = Math.Truncate(weeksInYear);
                        decimal weeksDeductedFromYear = weeksInYear - weeksInYearTruncated;
                        // With WeeksPerYear of 52.14 the factor is 1 - 0.14 = 0.86. A first
                        // out-of-window entry of 100 then takes 86 off the sum, and that entry
                        // itself is never added. A whole number of weeks takes off the entry's
                        // full value.
                        sum -= kvp.Value * ((decimal.One) - weeksDeductedFromYear);
                        break;
                    }
                }
                sum += kvp.Value;
            }
            Year1NetRent.SetValue(sum);
        }




        /// <summary>
        /// Update Rent Yield
        /// </summary>
        [DependsOn(nameof(Year1NetRent))]
        [DependsOn(nameof(NetLoan))]
        [Affects(nameof(RentYieldOnLoan))]
        public void CalculateRentYieldOnLoan() =>
            RentYieldOnLoan.SetValue(Year1NetRent.GetValue() / NetLoan);

        /// <summary>
        /// If TCI grant has changed, update input grant.
        /// </summary>
        [DependsOn(nameof(TCIGrant), balanceEffect: false)]
        public void TCIGrantChanged()
        {
            if (cAppraisalSharedProperies.Configuration.UseTCI)
            {
                // Only the first row whose Source is exactly "TCI" is updated. With no such row,
                // nothing happens.
                UnitGrantInput.FirstOrDefault(i => (string)i.Source == "TCI")?.Value.SetValue(TCIGrant);
            }
        }

        /// <summary>
        /// Calculates the month in which units become occupied
        /// </summary>
        [DependsOn(nameof(OccupancyOffset), balanceEffect: false)]
        [Affects(nameof(OccupancyOffset), balanceEffect: false)]
        public void CalculateOccupancyOffset()
        {
            // The offset is in months and must lie between 0 and 12 × MAX_LTCF_YEARS. Anything
            // outside is reset to 0, not clamped to the nearest bound.
            if (OccupancyOffset.GetValue() < 0 || OccupancyOffset.GetValue() > 12 * Helper.MAX_LTCF_YEARS)
            {
                OccupancyOffset.SetValue(0);
            }
        }

        /// <summary>
        /// Calculates gross yield on MSV  
        /// </summary>
        [DependsOn(nameof(Year1GrossRentPlusServiceChargesAndGroundRent))]
        [DependsOn(nameof(Year1UnsoldEquity))]
        [DependsOn(nameof(InitialSales))]
        [Affects(nameof(GrossYieldOnMSV))]
        public void CalculateGrossYieldOnMSV()
        {
            var year1GrossRentPlusServiceChargesAndGroundRent = Year1GrossRentPlusServiceChargesAndGroundRent.GetValue();
            GrossYieldOnMSV.SetValue((year1GrossRentPlusServiceChargesAndGroundRent / Year1UnsoldEquity).GetValueOrDefault());
        }

        /// <summary>
        /// Calculates net yield on MSV
        /// </summary>
        [DependsOn(nameof(Year1NetRent))]
        [DependsOn(nameof(MarketValue))]
        [Affects(nameof(NetYieldOnMSV))]
        public void CalculateNetYieldOnMSV() => 
            NetYieldOnMSV.SetValue((Year1NetRent.GetValue() / MarketValue.GetValue()).GetValueOrDefault());

        /// <summary>
        /// Calculates market value cannot be negative
        /// </summary>
        [DependsOn(nameof(MarketValue))]
        [Affects(nameof(MarketValue))]
        public void CalculateMarketValueCorrection()
        {
            decimal? val = MarketValue.GetValue();
            // A null market value compares false and stays null; only negative values are floored.
            if (val < decimal.Zero)
            {
                MarketValue.SetValue(decimal.Zero);
            }
        }

        /// <summary>
        /// Determine the loan repayment by using input and loan repayment data
        /// </summary>
        public void CalculateLoanRepaymentMonth()
        {
            DateTime? dt = null;
            var yearsOffset = (Appraisal as cAppraisalSharedProperies).GetYear1MonthsOffsetForMilestone(LongTermLoanSource);
            var year = LTCF.CalculateLoanRepaymentYear(out dt, yearsOffset);

            // The same date is stored as both the repaid-by date and the repayment date.
            LoanRepaidBy.SetValue(dt);
            LoanRepaymentDate.SetValue(dt);
            LoanRepaymentYear.SetValue(year);
        }

        /// <summary>
        /// Gross yield on total scheme cost
        /// </summary>
        [DependsOn(nameof(TotalSchemeCost))]
        [DependsOn(nameof(TotalSubsidy))]
        [DependsOn(nameof(InitialSales))]
        [DependsOn(nameof(Year1GrossRentPlusServiceChargesAndGroundRent))]
        [Affects(nameof(GrossYieldOnCost))]
        public void CalculateGrossYieldOnCost()
        {
            var year1GrossRentPlusServiceChargesAndGroundRent = Year1GrossRentPlusServiceChargesAndGroundRent.GetValue();
            decimal denominator = TotalSchemeCost - (TotalSubsidy.GetValue() + InitialSales.GetValue());

            // The yield is on cost net of subsidy and initial sales. For example, a cost of
            // 1,000,000 less subsidy of 200,000 and sales of 300,000 gives 500,000, and rent of
            // 25,000 over that gives 0.05.
            GrossYieldOnCost.SetValue(year1GrossRentPlusServiceChargesAndGroundRent.Divide(denominator).GetValueOrDefault());
        }

        /// <summary>
        /// Net rent as a percentage of total scheme cost
        /// </summary>
        [DependsOn(nameof(Year1NetRent))]
        [DependsOn(nameof(TotalSchemeCost))]
        [DependsOn(nameof(TotalSubsidy))]
        [DependsOn(nameof(InitialSales))]
        [Affects(nameof(NetYieldOnCost))]
        public void CalculateNetYieldOnCost()
        {
            decimal denominator = TotalSchemeCost - (TotalSubsidy.GetValue() + InitialSales.GetValue());

            // This uses the same denominator as CalculateGrossYieldOnCost, so change the two
            // together.
            NetYieldOnCost.SetValue(Year1NetRent.GetValue().Divide(denominator).GetValueOrDefault());
        }

        /// <summary>
        /// The types of a grant input row that CalculateGrantInput works out (a row of no other type is taken per unit).
        /// </summary>
        public static string[] GrantTypes => new[] { PER_UNIT, PER_PERSON, PER_M2, PC_TSC };

        /// <summary>
        /// Calculates the grant for each unit/type
        /// </summary>
        /// <remarks>
        /// To be called whenever the grant input table is updated
        /// </remarks>
        [DependsOn(nameof(cSubsidyValue.Type), enabledEffect: false, includeBindingList: true)]
        [DependsOn(nameof(cSubsidyValue.Type), associatedType: typeof(cSubsidyValue), enabledEffect: false, includeBindingList: true)]
        [DependsOn(nameof(cSubsidyValue.Value), enabledEffect: false, includeBindingList: true)]
        [DependsOn(nameof(cSubsidyValue.Value), associatedType: typeof(cSubsidyValue), enabledEffect: false, includeBindingList: true)]
        [DependsOn(nameof(NetFloorAreaM2), enabledEffect: false)]
        [DependsOn(nameof(Persons))]
        [Affects(nameof(cSubsidyValue.Amount))]
        [Affects(nameof(UnitGrantTotal))]
        [Affects(nameof(TotalSubsidy))]
        public void CalculateGrantInput()
        {
            foreach (cSubsidyValue subsidyValue in UnitGrantInput)
            {
                string subsidyValueType = subsidyValue.Type;
                if (!string.IsNullOrEmpty(subsidyValueType))
                {
                    decimal val;
                    decimal? baseValue;

                    // Type names are matched ignoring case. Any other non-empty type is treated as
                    // per unit.
                    if (string.Equals(subsidyValueType, cProValBase.PER_PERSON, StringComparison.InvariantCultureIgnoreCase))
                    {
                        val = subsidyValue.Value.GetValue();
                        // A null person count leaves the product null, so the amount is set to 0.
                        baseValue = Persons.GetValue();
                        decimal? product = val * baseValue;
                        subsidyValue.Amount.SetValue(product.GetValueOrDefault());
                        continue;
                    }
                    if (string.Equals(subsidyValueType, cProValBase.PER_M2, StringComparison.InvariantCultureIgnoreCase)
                            || string.Equals(subsidyValueType, cProValBase.PER_MQ, StringComparison.InvariantCultureIgnoreCase)
                       )
                    {
                        // If the floor area is null, this type falls through to the last line and
                        // Value is taken as a per-unit amount.
                        baseValue = NetFloorAreaM2.GetValue();
                        if (baseValue is not null)
                        {
                            val = subsidyValue.Value.GetValue();
                            baseValue = NetFloorAreaM2.GetValue();
                            decimal? product = val * baseValue;
                            subsidyValue.Amount.SetValue(product.GetValueOrDefault());
                            continue;
                        }
                    }
                    if (string.Equals(subsidyValueType, cProValBase.PC_TSC, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Value is a fraction of total scheme cost, so 0.1 against 2,000,000 gives
                        // 200,000.
                        subsidyValue.Amount.SetValue(subsidyValue.Value.GetValue() * TotalSchemeCost.GetValue());
                        continue;
                    }
                    subsidyValue.Amount.SetValue(subsidyValue.Value.GetValue());
                }
                else
                {
                    subsidyValue.Amount.SetValue(subsidyValue.Value.GetValue());
                }
            }
            // The total is worked out only once every row has its amount.
            CalculateUnitGrantTotal();
        }





        /// <summary>
        /// Sets the LongTermLoanSource. Default it to the loan with the same name as DrabetroProductType. If there is not one, default it to the first in Loans 
        /// </summary>
        [DependsOn(nameof(DrabetroProductType), behaviorEffect: false)]
        [ExternalDependency(nameof(Appraisal.Loans), DataLinkEnum.Questions.CustomisableLoans, Source = ExternalDependency.Sources.SavedQuestions)]
        public void CalculateLongTermLoanSource()
        {
            cLoan newLongTermLoanSource = null;
            if (cAppraisalSharedProperies.Configuration.CustomisableLoans)
            {
                //Only use the loan selected by the user in the property's table IF we are in custom scheme mode
                if (!string.IsNullOrWhiteSpace(LongTermLoanSourceID.GetValue()))
                {
                    newLongTermLoanSource = Appraisal.Loans[LongTermLoanSourceID];
                }
            }
            
            // This covers custom loans being switched off, a blank ID, and a lookup that finds
            // nothing.
            if (newLongTermLoanSource == null)
            {
                newLongTermLoanSource = GetDefaultLoan();
            }

            //Compare references: == is defined to compare the documents the loans are tied to, not the instances.
            if (!ReferenceEquals(LongTermLoanSource, newLongTermLoanSource))
            {
                LongTermLoanSource = newLongTermLoanSource;

                //The cashflow includes the loan repayments
                Appraisal.TriggerLTCFCalculation();
                Appraisal.TriggerCombinedCashflowCalculation();
            }
        }

        /// <summary>
        /// </summary>
        /// <returns>The Loan document to be used by default for this unit</returns>
        public cLoan GetDefaultLoan()
        {
            // The loan named after the product type is used first, then the appraisal's default.
            cLoan newlongTermLoanSource = Appraisal.Loans[DrabetroProductType];
            if (newlongTermLoanSource == null)
            {
                newlongTermLoanSource = Appraisal.Loans.Default; // Set to default loan
            }
            return newlongTermLoanSource;
        }

        /// <summary>
        /// Fill in LoanRates and intermediate terms when LongTermLoanSource changes
        /// </summary>
        [DependsOn(nameof(LongTermLoanSource), behaviorEffect: false)]
        public void CalculateLongTermLoanSourceDetails()
        {
            if (LongTermLoanSource != null)
            {
                // The ID mirrors the loan name so CalculateLongTermLoanSource can find the same
                // loan again through Appraisal.Loans.
                LongTermLoanSourceID.SetValue(LongTermLoanSource.Name.GetValue());
            }

            try
            {
                // The list is cleared first so rates from the previous source never survive, even
                // when the new source has no rates.
                LoanRates.Clear();

                if (LongTermLoanSource != null &&
                    LongTermLoanSource.Term != null &&
                    LongTermLoanSource.RepaymentMethod != null &&
                    LongTermLoanSource.LoanRates != null)
                {
                    if (LongTermLoanSource.RepaymentMethod.GetValue() == Interfaces.LoanRepaymentMethods.InterestAndRepaymentHolidayIncluding ||
                        LongTermLoanSource.RepaymentMethod.GetValue() == Interfaces.LoanRepaymentMethods.RepaymentHolidayAndInterestIncluding ||
                        LongTermLoanSource.RepaymentMethod.GetValue() == Interfaces.LoanRepaymentMethods.InterestOnly)
                    { 
                        LoanRates_Term.SetValue((decimal)0);

                    }
                    else
                    {
                        LoanRates_Term.SetValue(LongTermLoanSource.Term.GetValue());
                    }

                    LoanRates_RepaymentMethod.SetValue((LongTermLoanSource.RepaymentMethod.GetValue()).ToString());

                    foreach (var toyear in LongTermLoanSource.LoanRates)
                    {
                        LoanRates.Add(toyear);
                    }
                }
                else
                {
                    // Set details to null
                    LoanRates_RepaymentMethod.SetValue(string.Empty);
                    LoanRates_Term.SetValue(0);
                }
            }
            catch (Exception ex)
            {
                DebugOnlyBase.Break(ex);
                HelperFuncs.Writeline(ex);
                // LoanRates may already be partly filled when this is thrown.
                CalculationException.Throw();
            }
        }

        [DependsOn(nameof(DrabetroProductTypeObject), enabledEffect: false)]
        [Affects(nameof(LongTermLoanSource))]
        public void CalculateProductType()
        {
            // A product type change reselects the loan, because the default loan follows the
            // product type.
            CalculateLongTermLoanSource();
        }

        /// <summary>
        /// Calculate additional area
        /// </summary>
        [DependsOn(nameof(AdditionalAreaPercent), balanceEffect: false)]
        [DependsOn(nameof(NetFloorAreaM2), balanceEffect: false)]
        [Affects(nameof(AdditionalArea))]
        public void CalculateAdditionalArea()
        {
            if (AdditionalAreaPercent < decimal.Zero)
            {
                AdditionalAreaPercent.SetValue(0);
            }

            // The percent is a fraction, so 0.1 of 80 m² gives 8.000 after rounding to 3 places.
            AdditionalArea.SetValue(Math.Round(((decimal)AdditionalAreaPercent * NetFloorAreaM2.GetValue()).GetValueOrDefault(), 3));
        }

        /// <summary>
        /// Calculate additional area percent
        /// </summary>
        [DependsOn(nameof(AdditionalArea), balanceEffect: false)]
        [DependsOn(nameof(NetFloorAreaM2), balanceEffect: false)]
        [Affects(nameof(AdditionalAreaPercent))]
        public void CalculateAdditionalAreaPercent()
        {
            if (AdditionalArea < 0)
            {
                AdditionalArea.SetValue(decimal.Zero);
            }

            decimal? netFloorArea = NetFloorAreaM2;
            if (netFloorArea != null && netFloorArea > decimal.Zero)
            {
                // This is skipped for a null or zero floor area, which avoids the division and
                // leaves the old percent. Otherwise 8 over 80 gives 0.10000.
                AdditionalAreaPercent.SetValue(Math.Round((AdditionalArea.GetValue() / netFloorArea).GetValueOrDefault(), 5));
            }
        }

        [DependsOn(nameof(ComRentPerM2PerYear), enabledEffect: false)]
        public void CalculateComRentPerFt2Years()
        {
            var numToAdd = 0;
            // Both sync directions lock the ft2 list so they cannot interleave.
            lock (ComRentPerFt2PerYear)
            {
                numToAdd = ComRentPerM2PerYear.Count();

                //while the number to add is greater than 0 and the ft2 list has fewer entries than the m2 list, add the missing years
                while (0 < numToAdd-- && ComRentPerFt2PerYear.Count() < ComRentPerM2PerYear.Count())

                {
                    //this loops through the number of commercial rent per m2 list items
                    for (int manualEntryIndex = 0; manualEntryIndex < ComRentPerM2PerYear.Count(); manualEntryIndex++)
                    {
                        // check if the commercial per ft2 list contains the year
                        if (!ComRentPerFt2PerYear.ContainsToYear((short)ComRentPerM2PerYear[manualEntryIndex].Year))
                        {
                            //if it doesnt contain the year in the commercial rent ft2 list, add a new years entry into that list.
                            ComRentPerFt2PerYear.AddNew((short)ComRentPerM2PerYear[manualEntryIndex].Year, manualEntryIndex);
                        }
                    }
                }
                //Check if there are more items in the commercial rent ft2 list than in the comm rent m2 list
                numToAdd = ComRentPerFt2PerYear.Count();
                // Extra rows are taken off the end until the counts match.
                while (0 < numToAdd-- && ComRentPerFt2PerYear.Count() > ComRentPerM2PerYear.Count())
                {
                    //remove the last item in the comm rent ft2 list until both lists have the same number of items.
                    ComRentPerFt2PerYear.Remove(ComRentPerFt2PerYear.Last());
                }
            }

            if (numToAdd > 0)
            {
                CalculateComRentPerFt2Values();
            }
        }


        [DependsOn(nameof(ComRentPerFt2PerYear), balanceEffect: false)]
        public void CalculateComRentPerM2Years()
        {
            lock (ComRentPerFt2PerYear)
            {
                var numToAdd = ComRentPerFt2PerYear.Count();
                while (0 < numToAdd-- && ComRentPerM2PerYear.Count() < ComRentPerFt2PerYear.Count())

                {
                    for (int manualEntryIndex = 0; manualEntryIndex < ComRentPerFt2PerYear.Count(); manualEntryIndex++)
                    {
                        if (!ComRentPerM2PerYear.ContainsToYear((short)ComRentPerFt2PerYear[manualEntryIndex].Year))
                        {
                            ComRentPerM2PerYear.AddNew((short)ComRentPerFt2PerYear[manualEntryIndex].Year, manualEntryIndex);
                        }
                    }
                }
                while (ComRentPerM2PerYear.Count() > ComRentPerFt2PerYear.Count())
                {
                    ComRentPerM2PerYear.Remove(ComRentPerM2PerYear.Last());
                }
            }
            CalculateComRentPerM2Values();
        }

        [DependsOn(nameof(ComRentPerM2PerYear))]
        [DependsOn(nameof(ComRentPerM2PerYear), enabledEffect: false)]
        public void CalculateComRentPerFt2Values()
        {
            // Rows are paired by position, not by year, so both lists must be the same length.
            // Otherwise the years are resynced first.
            if (ComRentPerM2PerYear.Count() == ComRentPerFt2PerYear.Count())
            {
                for (int manualEntryIndex = 0; manualEntryIndex < ComRentPerM2PerYear.Count(); manualEntryIndex++)
                {
                    short year = (short)ComRentPerM2PerYear[manualEntryIndex].Year.GetValue();
                    ComRentPerFt2PerYear[manualEntryIndex].Year.SetValue(year);
                    // Dividing by 10.7639104 square feet per square metre turns a rent per m² into
                    // one per ft², so 107.639104 becomes 10.0000.
                    ComRentPerFt2PerYear[manualEntryIndex].Value.SetValue(Math.Round((ComRentPerM2PerYear[manualEntryIndex].Value.GetValue() ?? 0) / 10.7639104m, 4));

                    // Rows after the first one whose year reaches MAX_LTCF_YEARS keep their old
                    // values.
                    if (year >= Helper.MAX_LTCF_YEARS)
                    {
                        break;
                    }
                }
            }
            else
            {
                CalculateComRentPerFt2Years();
            }

        }

        [DependsOn(nameof(ComRentPerFt2PerYear), enabledEffect: false)]
        [DependsOn(nameof(ComRentPerFt2PerYear), enabledEffect: false)]
        public void CalculateComRentPerM2Values()
        {
            if (ComRentPerFt2PerYear.Count() == ComRentPerM2PerYear.Count())
            {
                for (int manualEntryIndex = 0; manualEntryIndex < ComRentPerFt2PerYear.Count(); manualEntryIndex++)
                {
                    short year = (short)ComRentPerFt2PerYear[manualEntryIndex].Year.GetValue();
                    ComRentPerM2PerYear[manualEntryIndex].Year.SetValue(year);
                    ComRentPerM2PerYear[manualEntryIndex].Value.SetValue(Math.Round((ComRentPerFt2PerYear[manualEntryIndex].Value.GetValue() ?? 0) * 10.7639104m, 4));

                    if (year >= Helper.MAX_LTCF_YEARS)
                    {
                        break;
                    }
                }
            }
            else
            {
                CalculateComRentPerM2Years();
            }

        }

        /// <summary>
        /// Calculate total additional area
        /// </summary>
        [DependsOn(nameof(AdditionalArea))]
        [DependsOn(nameof(AdditionalAreaPercent))]
        [Affects(nameof(TotalAdditionalArea))]
        public void CalculateTotalAdditionalArea()
        {
            AdditionalArea.GetValue();
            TotalAdditionalArea.SetValue(AdditionalArea);
        }


        /// <summary>
        /// Total area (netarea + totalAdditionalArea) as floor areas
        /// </summary>
        [DependsOn(nameof(TotalAdditionalArea), balanceEffect: false)]
        [DependsOn(nameof(NetFloorAreaM2), balanceEffect: false)]
        [Affects(nameof(GrossArea))]
        public void CalculateGrossArea()
        {
            // If net area drops below zero, clear it
            if (NetFloorAreaM2 < decimal.Zero)
            {
                // A negative net area is cleared rather than floored. A null net area counts as 0
                // in the gross area below.
                NetFloorAreaM2.SetValue(null);
            }

            GrossArea.SetValue(NetFloorAreaM2.GetValue().GetValueOrDefault() + TotalAdditionalArea.GetValue());
        }

        /// <summary>
        /// Is Bedsit
        /// </summary>
        [DependsOn(nameof(Bedrooms))]
        [Affects(nameof(IsBedsit))]
        public void CalculateIsBedsit()
        {
            // The flag is only ever cleared here. One bedroom or fewer leaves it unchanged.
            if (Bedrooms.GetValue() > 1)
            {
                IsBedsit.SetValue(false);
            }
        }

        [DependsOn(nameof(IsBedsit))]
        [DependsOn(nameof(Bedrooms))]
        [DependsOn(nameof(DwellingDescription))]
        [Affects(nameof(Bedrooms))]
        public void CalculateBedrooms()
        {
            // Eg. 3 bedrooms

            if (IsBedsit.GetValue())
            {
                // A bedsit always has one bedroom, so the checks below see 1.
                Bedrooms.SetValue(1);
            }

            int bedrooms = Bedrooms.GetValue();
            if (bedrooms < 0)
            {
                // The local still holds the negative count, so the description parse below still
                // runs and may overwrite the value just stored.
                Bedrooms.SetValue(-bedrooms);
            }

            if (bedrooms > 0)
            {
                return;
            }

            string description = (string)DwellingDescription;
            if (string.IsNullOrEmpty(description))
            {
                return;
            }

            // This takes the first digits followed by optional spaces and a B, so "3 bed" gives 3.
            // No match leaves Bedrooms as it is.
            var match = System.Text.RegularExpressions.Regex.Match(description, @"(\d+)\s*[bB]");
            if (!match.Success)
            {
                return;
            }

            bedrooms = int.Parse(match.Groups[1].Value);
            Bedrooms.SetValue(bedrooms);
        }

        /// <summary>
        /// Residential market sales value: zero for commercial units, otherwise the market value
        /// </summary>
        [DependsOn(nameof(Commercial))]
        [DependsOn(nameof(MarketValue), balanceEffect: false)]
        [Affects(nameof(ResidentialMarketSalesValue))]
        public void CalculateMarketSalesValue()
        {
            if (Commercial.GetValue())
            {
                ResidentialMarketSalesValue.SetValue(decimal.Zero);
            }
            else
            {
                // A null market value counts as zero.
                ResidentialMarketSalesValue.SetValue(MarketValue.GetValue() ?? decimal.Zero);
            }
        }
    }
}
