/*
 * Derives a unit type's handover, sales, rent and loan figures from appraisal-level settings, and
 * each method stores its result through SetValue on a value holder. The methods carry DependsOn
 * and Affects attributes with numeric identifiers that link them to the values they read and
 * write. CalculateHandoverDate fixes HandoverDate, which NPV start, SoldOn, the rent inflation
 * base date and the rent list all read; SoldOn in turn feeds LastSale. CalculateRentList builds a
 * date-keyed payment schedule under two locks, then fires the rent list timestamp and asks the
 * appraisal to recalculate its long-term and combined cashflows. CalculateAffordableLoanOnRent
 * bisects for the loan amount whose repayments match the year-one net rent.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Interfaces;

using ProValCashflow;

using DRABETRO.BL.Core;
using static DRABETRO.BL.Core.ExternalDependency;
using Helper = ProValLS.BusinessRules.Helper;

using static DRABETRO.BL.Core.HelperFuncs;

namespace ProValLS.BusinessRules
{
    public partial class cUnitType
        : cPreviewUnitType
        , IPhasable
        , IWarningSource
        , IHasCashflow
        , IComparable
        , IComparable<cUnitType>
        , IHandoverOffset
    {
        [DependsOn(6121)]
        public void CalculateDrabetroProductType()
        {
            CalculateIsValidProductType();
        }

        [DependsOn(6121)]
        public void CalculateIsValidProductType()
        {
            // The product type is valid only when the appraisal has at least one product type and
            // one of them has a ptName exactly equal to DrabetroProductType under ordinal ==
            // comparison; an empty product type list always gives false.
            IsValidProductType.SetValue(
                Appraisal.AllProductTypes.Count() > 0
                && Appraisal.AllProductTypes.Any(p => p.ptName == DrabetroProductType.GetValue())
            );
        }

        [DependsOn(6017)]
        [Affects(6014)]
        [Affects(6017)]
        public void CalculateHandoverDate()
        {
            // A negative offset is reset to zero, so HandoverDate is never earlier than the
            // appraisal's first handover date.
            if (HandOverOffset.GetValue() < 0)
            {
                HandOverOffset.SetValue(0);
            }

            int maxMonths = cAppraisalSharedProperies.Configuration.MaxDevelopmentMonths;
            // The upper clamp applies only when the configured maximum is above 12. With a maximum
            // of 24, an offset of 30 becomes 0, while with a maximum of 10 an offset of 30 is
            // kept.
            if (maxMonths > 12 && HandOverOffset.GetValue() > maxMonths)
            {
                HandOverOffset.SetValue(0);
            }

            // AddMonths keeps the day of month and clamps it to the length of the target month, so
            // a first handover on the 31st can land on the 30th or the 28th.
            HandoverDate.SetValue(Appraisal.FirstHandoverDate.GetValue().AddMonths(HandOverOffset.GetValue()));
        }

        [DependsOn(6014)]
        [DependsOn(6016)]
        [Affects(6015)]
        public void CalculateNpvStartDate()
        {
            // Falls back to the handover date when the combined cashflow is hidden, when no
            // milestone is chosen, or when the milestone is "Unit Handover", which is compared
            // through isEquivalentTo.
            if (Appraisal.ShowCombinedCashflow == false
                || string.IsNullOrWhiteSpace(NpvStartMilestone)
                || HelperFuncs.isEquivalentTo(NpvStartMilestone.GetValue(), "Unit Handover"))
            {
                NpvStartDate.SetValue(HandoverDate);
                return;
            }

            // The milestone is looked up by name in the development cashflow. If it is missing or
            // has no date, control drops through to the handover-date fallback below.
            cMilestone nsMilestone = Appraisal.DevCashflow.Milestones[NpvStartMilestone];
            if (nsMilestone != null)
                if (nsMilestone.Date.GetValue().HasValue)
                {
                    NpvStartDate.SetValue(nsMilestone.Date.GetValue().Value);
                    return;
                }

            NpvStartDate.SetValue(HandoverDate);
        }
        [DependsOn(6014)]
        [DependsOn(6271)]
        [DependsOn(6120)]
        [Affects(5096)]
        public void CalculateSoldOn()
        {
            // A sale date exists only when a positive share is sold at outset, and it falls at
            // handover plus the occupancy offset in months. Otherwise SoldOn is null, and
            // CalculateLastSale then clears LastSale as well.
            if (SalesPercentAtOutset.GetValue() > decimal.Zero)
            {
                SoldOn.SetValue(
                    new DateTime?(HandoverDate.GetValue().AddMonths(OccupancyOffset.GetValue()))
                );
            }
            else
            {
                SoldOn.SetValue(null);
            }

        }

        [DependsOn(6272)]
        [DependsOn(5096)]
        [DependsOn(6223)]
        [Affects(6273)]
        public void CalculateLastSale()
        {
            DateTime? lastSale = SoldOn.GetValue();
            if (!lastSale.HasValue)
            {
                LastSale.SetValue(null);
            }
            else
            {
                // With no positive monthly sales rate, the last sale stays on the first sale date.
                if (SalesPerMonth > decimal.Zero)
                {
                    lastSale = lastSale.Value.AddMonths(MonthsBetweenFirstAndLastSale);
                }

                LastSale.SetValue(lastSale);
            }
        }

        /// <summary>
        /// Gives the span from first to last sale as ceil(units / sales per month) − 1. For
        /// example, 10 units at 3 per month gives ceil(3.33) = 4, minus 1 = 3 months, and 9 units
        /// at 3 per month gives 2. Fewer than one unit or a non-positive rate returns 0, which also
        /// avoids dividing by zero.
        /// </summary>
        public int MonthsBetweenFirstAndLastSale
        {
            get
            {
                if (SafeUnits < 1)
                {
                    return 0;
                }

                if (SalesPerMonth <= decimal.Zero)
                {
                    return 0;
                }

                return
                    (int)
                    Math.Ceiling(
                        SafeUnits / SalesPerMonth.GetValue()
                    ) - 1;
            }
        }

        [DependsOn(6120)]
        [DependsOn(6049)]
        [Affects(6050)]
        public void CalculateActualSales()
        {
            // A missing market value counts as 0, so ActualSales is then 0 whatever the outset
            // percentage.
            ActualSales.SetValue(
                MarketValue.GetValue().GetValueOrDefault() * SalesPercentAtOutset.GetValue()
            );
        }

        [DependsOn(6017)]
        public void HandoverOffsetChanged()
        {
            // Each change of the handover offset is copied into the consolidation offset, so the
            // consolidation handover date starts from the same number of months.
            ConsolidationHandOverOffset.SetValue(HandOverOffset.GetValue());
        }

        [DependsOn(6018)]
        [Affects(6019)]
        public void CalculateConsolidationHandoverDate()
        {
            // Uses the same formula as HandoverDate but applies none of its negative or
            // maximum-month clamping to the consolidation offset.
            ConsolidationHandOverDate.SetValue(
                Appraisal.FirstHandoverDate.GetValue().AddMonths(
                    ConsolidationHandOverOffset.GetValue()
                )
            );
        }

        [DependsOn(6120)]
        [DependsOn(6002)]
        public void UpdateOccupancyOffset()
        {
            // Deferring the initial sale by any positive number of years forces the occupancy
            // offset to 0; otherwise the offset is left unchanged.
            if (DeferInitialSaleYears.GetValue() > 0)
                OccupancyOffset.SetValue(0);
        }

        [DependsOn(6239)]
        [Affects(6240)]
        public void CalculateYear1CostRentExServiceCost()
        {
            Year1CostRentExServiceCost.
                SetValue(GetCostRent(1));
        }
        [DependsOn(6239)]
        [Affects(5251)]
        public void CalculateYear1CostRentIncServiceCost()
        {
            Year1CostRentIncServiceCost.
                        SetValue(GetCostRent(year: 1, includeServiceCosts: true));
        }

        [DependsOn(6240)]
        [Affects(5167)]
        public void CalculateYear1CostRentExServiceCostPerWeek()
        {
            // Weekly figure = annual cost rent / weeks per year; when Converter.Divide yields no
            // value, 0 is stored instead.
            Year1CostRentExServiceCostPerWeek.
                SetValue(
                 Converter.Divide(Year1CostRentExServiceCost.GetValue(), Appraisal.WeeksPerYear.GetValue())
                .GetValueOrDefault());
        }

        [DependsOn(5251)]
        [DependsOn(6248)]
        [Affects(5169)]
        public void CalculateYear1CostRentIncServiceCostPerWeek()
        {
            Year1CostRentIncServiceCostPerWeek.
                SetValue(
                 Converter.Divide(Year1CostRentIncServiceCost.GetValue(), Appraisal.WeeksPerYear.GetValue())
                .GetValueOrDefault());
        }

        [DependsOn(5251)]
        [Affects(5168)]
        public void CalculateYear1CostRentIncServiceCostPerMonth()
        {
            // Plain decimal division by 12 months, with no weeks-per-year involvement.
            Year1CostRentIncServiceCostPerMonth.
                SetValue(
                 Year1CostRentIncServiceCost.GetValue() / 12);
        }

        /// <summary>
        /// Returns startDate moved to the next occurrence of the given month strictly after
        /// startDate's own month. Starting in month 3, target 5 gives +2 months in the same year,
        /// target 1 gives −2 months plus one year, and target 3 gives a full year ahead. The day of
        /// month is kept, clamped to the month's length.
        /// </summary>
        private DateTime FindNextMonth(DateTime startDate, int month)
        {
            if (startDate.Month < month)
            {
                return startDate.AddMonths(month - startDate.Month);
            }
            else
            {
                return startDate.AddMonths(month - startDate.Month).AddYears(1);
            }
        }
        [DependsOn(6269)]
        [DependsOn(6014)]
        [DependsOn(6271)]
        [DependsOn(6262)]
        [Affects(6270)]
        [ExternalDependency(Sources.Questions, DataLinkEnum.Questions.UseFirstHandoverForInflation)]
        public void CalculateRentInflationBaseDate()
        {
            // The base is the unit's own handover. When rents are not anchored and the question
            // flag is set, the appraisal's first handover is used, giving every such unit the same
            // starting point.
            DateTime startDate = HandoverDate.GetValue();

            if (!ShouldAnchorRents() && Appraisal.UseFirstHandoverForInflation.GetValue())
            {
                startDate = Appraisal.FirstHandoverDate.GetValue();
            }

            // RentInflateFrom is matched case-insensitively against month names, with null treated
            // as an empty string. Each matching month name maps to the next occurrence of that
            // month via FindNextMonth.
            if (Converter.IsEquivalentTo(RentInflateFrom.GetValue() ?? "", "january", StringComparison.InvariantCultureIgnoreCase))
            {
                RentInflationBaseDate.SetValue(
                    FindNextMonth(startDate, 1));
                return;
            }
            else if (Converter.IsEquivalentTo(RentInflateFrom.GetValue() ?? "", "february", StringComparison.InvariantCultureIgnoreCase))
            {
                RentInflationBaseDate.SetValue(
                    FindNextMonth(startDate, 2));
                return;
            }
            else if (Converter.IsEquivalentTo(RentInflateFrom.GetValue() ?? "", "march", StringComparison.InvariantCultureIgnoreCase))
            {
                RentInflationBaseDate.SetValue(
                    FindNextMonth(startDate, 3));
                return;
            }
            else if (Converter.IsEquivalentTo(RentInflateFrom.GetValue() ?? "", "april", StringComparison.InvariantCultureIgnoreCase))
            {
                RentInflationBaseDate.SetValue(
                    FindNextMonth(startDate, 4));
                return;
            }
            else if (Converter.IsEquivalentTo(RentInflateFrom.GetValue() ?? "", "may", StringComparison.InvariantCultureIgnoreCase))
            {
                RentInflationBaseDate.SetValue(
                    FindNextMonth(startDate, 5));
                return;
            }
            else if (Converter.IsEquivalentTo(RentInflateFrom.GetValue() ?? "", "june", StringComparison.InvariantCultureIgnoreCase))
            {
                RentInflationBaseDate.SetValue(
                    FindNextMonth(startDate, 6));
                return;
            }
            else if (Converter.IsEquivalentTo(RentInflateFrom.GetValue() ?? "", "july", StringComparison.InvariantCultureIgnoreCase))
            {
                RentInflationBaseDate.SetValue(
                    FindNextMonth(startDate, 7));
                return;
            }
            else if (Converter.IsEquivalentTo(RentInflateFrom.GetValue() ?? "", "august", StringComparison.InvariantCultureIgnoreCase))
            {
                RentInflationBaseDate.SetValue(
                    FindNextMonth(startDate, 8));
                return;
            }
            else if (Converter.IsEquivalentTo(RentInflateFrom.GetValue() ?? "", "september", StringComparison.InvariantCultureIgnoreCase))
            {
                RentInflationBaseDate.SetValue(
                    FindNextMonth(startDate, 9));
                return;
            }
            else if (Converter.IsEquivalentTo(RentInflateFrom.GetValue() ?? "", "october", StringComparison.InvariantCultureIgnoreCase))
            {
                RentInflationBaseDate.SetValue(
                    FindNextMonth(startDate, 10));
                return;
            }
            else if (Converter.IsEquivalentTo(RentInflateFrom.GetValue() ?? "", "november", StringComparison.InvariantCultureIgnoreCase))
            {
                RentInflationBaseDate.SetValue(
                    FindNextMonth(startDate, 11));
                return;
            }
            else if (Converter.IsEquivalentTo(RentInflateFrom.GetValue() ?? "", "december", StringComparison.InvariantCultureIgnoreCase))
            {
                RentInflationBaseDate.SetValue(
                    FindNextMonth(startDate, 12));
                return;
            }
            else if (Converter.IsEquivalentTo(RentInflateFrom.GetValue() ?? "", "occupancy month", StringComparison.InvariantCultureIgnoreCase))
            {
                // "occupancy month" means one year after the start plus the occupancy offset in
                // months.
                RentInflationBaseDate.SetValue(
                    startDate.AddYears(1).AddMonths(OccupancyOffset.GetValue()));
                return;
            }
            else
            {
                // Any other value, including empty, inflates from exactly one year after the start
                // date.
                RentInflationBaseDate.SetValue(
                    startDate.AddYears(1));
            }

        }

        [DependsOn(6098)]
        [DependsOn(6098, 6384)]
        [DependsOn(6098, 6383)]
        [DependsOn(6098, 6667)]
        [DependsOn(6098, 6666)]
        [DependsOn(5998)]
        [DependsOn(5998, 6384)]
        [DependsOn(5998, 6383)]
        [DependsOn(6022)]
        [DependsOn(6094)]
        [DependsOn(6003)]
        [DependsOn(6014)]
        [DependsOn(6272)]
        [DependsOn(6271)]
        [DependsOn(6120)]
        [DependsOn(6135)]
        [DependsOn(6002)]
        [DependsOn(6136)]
        [DependsOn(6132)]
        [DependsOn(6134)]
        [DependsOn(6133)]
        [DependsOn(5953)]
        [DependsOn(6012)]
        [DependsOn(5090)]
        [DependsOn(6125)]
        [DependsOn(6124, 6384)]
        [DependsOn(6124, 6383)]
        [DependsOn(6128)]
        [DependsOn(6270)]
        [Affects(5359)]
        [ExternalDependency(Sources.Questions, DataLinkEnum.Questions.UseSalesPerMonthForRentList)]
        public void CalculateRentList()
        {
            // The whole rebuild runs under rentListLock so that two calls cannot interleave their
            // clearing and replacement of the lists.
            lock (rentListLock)
            {
                if (
                    HandoverDate == null
                    || Appraisal == null
                   )
                {
                    // Without a handover date or an appraisal there is nothing to schedule, so
                    // RentList is set to null.
                    RentList = null;
                    return;
                }

                // Inflation rates are refreshed first because the yearly payments read below are
                // built from them.
                Appraisal.Inflatables.RecalculateInflationRates();
                DateTime startDate = HandoverDate.GetValue();
                decimal weeksPerYear = Appraisal.WeeksPerYear.GetValue();
                int occupancyOffset = OccupancyOffset.GetValue();
                // An occupancy offset beyond the long-term cashflow horizon of 12 × MAX_LTCF_YEARS
                // months is treated as 0.
                if (occupancyOffset > 12 * Helper.MAX_LTCF_YEARS)
                {
                    occupancyOffset = 0;
                }

                // Service charges are included for commercial units and whenever tenant payments
                // are smoothed.
                bool addServiceCharges = Commercial.GetValue() || Appraisal.SmoothTennantPayments.GetValue();
                List<decimal> yearlyPayments;
                lock (resRents)
                {
                    // The existing rent lists are cleared and yearly payments rebuilt for
                    // MAX_LTCF_YEARS years while resRents is held.
                    ClearRentLists();

                    try
                    {
                        yearlyPayments = getYearlyPayments(Helper.MAX_LTCF_YEARS);
                    }
                    catch (OverflowException ex)
                    {
                        // On overflow the method returns before RentList, the hash, previousKey,
                        // the timestamp or the cashflow triggers are updated.
                        Writeline(ex);
                        // Not sure what else to do with a bug from the Risk Calc
                        return;
                    }
                }
                // Smoothed tenant payments are scheduled monthly; otherwise they are scheduled
                // weekly.
                Frequency paymentFrequency = Appraisal.SmoothTennantPayments.GetValue() ? Frequency.Monthly : Frequency.Weekly;
                // The key bundles every input of the schedule. Its hash is stored in
                // _hashCalculateRentList, and the key itself is kept as previousKey.
                var rkey =
                    new RentListKey
                    {
                        startDate = startDate,
                        inflationDate = RentInflationBaseDate.GetValue(),
                        weeksPerYear = weeksPerYear,
                        occupancyOffset = occupancyOffset,
                        smoothTennantPayments = addServiceCharges,
                        yearlyPayments = yearlyPayments,
                        isValid = IsValid.GetValue(),
                    }
                ;

                int hash = rkey.GetHashCode();

                SortedDictionary<DateTime, decimal> paymentList = GetPaymentList(startDate, weeksPerYear, occupancyOffset, addServiceCharges, yearlyPayments, paymentFrequency);

                // The handover date is given a zero entry when the schedule has none, so the list
                // always holds a point at handover.
                if (!paymentList.ContainsKey(HandoverDate.GetValue()))
                {
                    paymentList.Add(HandoverDate.GetValue(), 0m);
                }

                //  If we entered a sum for the 'Uplift/Ramp Up Premium Rent', we still need to clear the DwellingDescription to change it back to Default after the ramp-up process has finished.
                if (yearlyPayments[0] != GetGrossRentPerWeek(year: 1, ignoreRentFreePeriod: true))
                {
                    DwellingDescription.SetValue("");
                    // We have to calculate Rent List one extra time manually, since we need the baseRent to calculate the Uplift.
                    CalculateRentList();
                }

                _hashCalculateRentList = hash;

                lock (RentList ?? (object)new object())
                {
                    // RentList is replaced as a whole by the new dictionary rather than being
                    // edited in place.
                    RentList = paymentList;
                }
                previousKey = rkey;
                // Dependents are notified through the timestamp only after RentList has been
                // assigned, and the long-term and combined cashflows are then recalculated from
                // it.
                RentListTimestamp.Value.TriggerUpdates();
                Appraisal.TriggerLTCFCalculation();
                Appraisal.TriggerCombinedCashflowCalculation();
            }
        }

        [DependsOn(6066)]
        [DependsOn(6241)]
        [Affects(5955)]
        public void CalculateAffordableLoanOnRent()
        {

            // The net rent list is built on demand. If it is still null afterwards,
            // AffordableLoanOnRent is left unchanged.
            if (NetRentList == null)
            {
                CalculateNetRentList();
            }

            if (NetRentList == null)
            {
                return;
            }

            // Fewer than 12 net rent entries sets the loan to 0, since the monthly simulation
            // below reads the first 12 values.
            if (NetRentList.Count() < 12)
            {
                AffordableLoanOnRent.SetValue(0m);
                return;
            }

            decimal PV_of_annuity_factor;
            PV_of_annuity_factor = default(decimal);
            decimal Annual_net_rent;
            Annual_net_rent = Year1NetRent.GetValue();
            decimal Annual_loan_rate;
            Annual_loan_rate = GetLoanRate(1);
            decimal Monthly_loan_rate;
            // The monthly rate is the twelfth root of (1 + annual) minus 1, so 5% a year gives
            // about 0.004074 a month.
            Monthly_loan_rate = Converter.AsDecimal((Math.Pow(1 + (double)Annual_loan_rate, 0.083333333333333333) - 1));
            // This is the starting estimate of the loan. A zero rate gives one year's rent.
            // Otherwise it is rent × (1/rate + 0.5), so 12,000 at 5% gives 12,000 × 20.5 =
            // 246,000, which makes the search range 0 to 492,000.
            if (Annual_loan_rate == 0m)
            {
                PV_of_annuity_factor = Annual_net_rent;
            }
            else
            {
                PV_of_annuity_factor = Annual_net_rent * (1m / Annual_loan_rate + .5m);
            }

            decimal ApproxMinPRA;
            ApproxMinPRA = default(decimal);
            decimal ApproxMaxPRA;
            ApproxMaxPRA = 2m * PV_of_annuity_factor;
            // Bisection runs for up to MAX_PRA_ITERATIONS steps, testing the midpoint of the
            // current range each time. The loop stops early once the candidate is within 1 of
            // balancing.
            for (var i = 1; i <= MAX_PRA_ITERATIONS; i++)
            {
                PV_of_annuity_factor = (ApproxMinPRA + ApproxMaxPRA) / 2;

                decimal annualCalculatedRent;
                annualCalculatedRent = PV_of_annuity_factor;

                // For an interest-only long-term loan source, the candidate is priced with an
                // annuity payment over 12 × term months. An annual payment more than 1 above net
                // rent lowers the upper bound, and one more than 1 below it raises the lower
                // bound.
                if (LongTermLoanSource != null
                    && LongTermLoanSource.RepaymentMethod.GetValue() == LoanRepaymentMethods.InterestOnly)
                {
                    int ltTerm = LongTermLoanSource.Term.GetValue();
                    // This is mostly to handle negative retains/terms that have been typed in my mistake.
                    if (ltTerm < 1)
                    {
                        ltTerm = 1;
                    }

                    // This implements a primitive annuity calculator
                    // We will then steadily try and guess a PRA that produces a Rent Pmt that
                    // is close to the Annual Rent.

                    decimal rentPmt = (decimal)Microsoft.VisualBasic.Financial.Pmt((double)Monthly_loan_rate,
                                                    12d * ltTerm,
                                                    (double)(-annualCalculatedRent));

                    if (rentPmt * 12m > Annual_net_rent + 1m)
                    {
                        ApproxMaxPRA = PV_of_annuity_factor;
                    }
                    else if (rentPmt * 12m < Annual_net_rent - 1m)
                    {
                        ApproxMinPRA = PV_of_annuity_factor;
                    }
                    else
                    {
                        break;
                    }
                }
                else
                {
                    // Otherwise, 12 months of an amortising balance are simulated. Each month adds
                    // interest at the monthly rate and subtracts a repayment of net rent / 12, or,
                    // when payments are smoothed, the matching entry of NetRentList in date order.
                    int FirstRestRow;
                    decimal RepaymentPerMonth;
                    FirstRestRow = 1;

                    for (int j = FirstRestRow; j <= FirstRestRow + 11; j++)
                    {
                        decimal InterestOnBal;
                        InterestOnBal = annualCalculatedRent * Monthly_loan_rate;
                        RepaymentPerMonth = Annual_net_rent / 12.0m;


                        if (Appraisal.SmoothTennantPayments.GetValue())
                        {
                            RepaymentPerMonth = NetRentList.Values.ElementAt(j - FirstRestRow);
                        }


                        annualCalculatedRent = annualCalculatedRent + InterestOnBal - RepaymentPerMonth;
                    }

                    // A balance after a year that is more than 1 above the starting candidate
                    // means the rent cannot service that loan, so the upper bound drops. A balance
                    // more than 1 below it means the loan can grow, so the lower bound rises.
                    if (annualCalculatedRent > PV_of_annuity_factor + 1m)
                    {
                        ApproxMaxPRA = PV_of_annuity_factor;
                    }
                    else if (annualCalculatedRent < PV_of_annuity_factor - 1m)
                    {
                        ApproxMinPRA = PV_of_annuity_factor;
                    }
                    else
                    {
                        break;
                    }
                }
            }
            // The last midpoint tried is stored, including when the iterations run out before the
            // candidate comes within 1 of balancing.
            AffordableLoanOnRent.SetValue(PV_of_annuity_factor);
        }

    }

}
