/*
 * Builds one unit type's monthly cashflow streams: it spreads cost, fee and subsidy totals across
 * months, fills rent and allowance arrays, and decides how the long-term cashflow is recalculated.
 * Each spread goes through the central Spread dispatcher, which picks a curve, percentage, manual
 * or default spreading and writes the unit's signed total into Cashflow.Totals under the line's
 * ID. Streams are keyed by line ID and created on first use with 12 * MAX_LTCF_YEARS months; the
 * Clear methods reset them so the same arrays are reused. The rent stream has to exist before
 * allowances, because voids are derived from gross rent.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using Interfaces;
using LandscapeHelper;
using ProValCashflow;
using DRABETRO.BL.Core;

namespace ProValLS.BusinessRules
{
    public partial class cUnitType : cPreviewUnitType, IPhasable, IWarningSource, IHasCashflow, IComparable,
        IComparable<cUnitType>, IHandoverOffset
    {
        #region Cashflow Injections

        /// <summary>
        /// Rescales the subsidy's manual spreading to this unit's share. The multiplier is this
        /// unit's subsidy divided by the sum over valid units of subsidy times unit count. For
        /// example, manual [100, 200] with this unit at 10 and a total of 50 gives 0.2 and [20,
        /// 40].
        /// </summary>
        private decimal?[] GetManualSpreadingData(cSubsidyTotalPerUnit subsidy)
        {
            // A non-manual subsidy yields an empty array, and SpreadManually treats an empty array
            // as zero in every month.
            if (subsidy.GetSpreadMethod() != SpreadMethods.Manual)
                return new decimal?[] { };
            var manual = subsidy.GetManualSpreadingData();

            var subsidyAmount = GetSubsidy(this, subsidy.Source);
            // With no subsidy for this unit, an all-null array of the same length is returned, and
            // it spreads as zeros.
            if (!subsidyAmount.HasValue)
                return new decimal?[manual.Length];

            var totalSubsidy = 0m;
            foreach (var unit in this.Appraisal.ValidUnits)
            {
                var subsidyAmountForUnit = GetSubsidy(unit, subsidy.Source).GetValueOrDefault();
                // The unit count is cast to int, so fractions truncate and a missing count adds
                // nothing.
                totalSubsidy += subsidyAmountForUnit * (int)unit.Units.GetValue().GetValueOrDefault();
            }

            // Guards the division below; with no subsidy across the scheme every month is null.
            if (totalSubsidy == default)
                return new decimal?[manual.Length];

            var multiplier = (subsidyAmount / totalSubsidy).GetValueOrDefault();
            for (int i = 0; i < manual.Length; ++i)
                manual[i] = manual[i] * multiplier;

            return manual;
        }

        /// <summary>
        /// Scales the cost's manual spreading by allocated share over total, using the gross total
        /// (with VAT) or the inflated applied total. For example, gross 1000 with 250 allocated
        /// gives 0.25, so [400, 600] becomes [100, 150].
        /// </summary>
        private decimal?[] GetManualSpreadingData(cCostBase cost, bool addVat = true)
        {
            // ToArray makes a new array, so the scaling below leaves the cost's own
            // ManualSpreading list untouched.
            var manual = cost.ManualSpreading.ToArray();
            // A cost that does not apply to this unit spreads as all nulls, which become zeros.
            if (!Applies(cost.AppliesTo.GetValue()))
                return new decimal?[manual.Length];

            var amount = addVat ? cost.GrossTotal.GetValue() : cost.InflatedAppliedTotal.GetValue();
            var amountGreaterThanZero = amount.GetValueOrDefault();
            // With a zero total, the manual values are returned unscaled.
            if (amountGreaterThanZero != default)
            {
                var multiplier = GetAllocation(cost.Allocation.GetValue(), cost.AppliesTo.GetValue(), amountGreaterThanZero) / amountGreaterThanZero;
                for (int i = 0; i < manual.Length; ++i)
                    manual[i] = manual[i] * multiplier;
            }
            return manual;
        }

        private void Spread(int handoverMonthIndex, cCostBase cost,
            CombinedCashflowItemSettings<decimal>[] currentStream, SpreadableBase spreader)
        {
            // Costs are stored as negative amounts (outflows), and the total is recorded before
            // spreading.
            var totalCostForUnit = -GetAllocatedCost(cost, true);
            Cashflow.Totals[cost.ID] = totalCostForUnit;
            Spread(handoverMonthIndex, totalCostForUnit, currentStream, spreader,
                GetManualSpreadingData(cost, true));
        }
        private void Spread(int handoverMonthIndex, decimal amount, CombinedCashflowItemSettings<decimal>[] currentStream, SpreadableBase spreader,
            decimal?[] manualSpreading = null)
        {
            // Zero amounts short-circuit: the stream is fully reset, taking the manual flag into
            // account, and no spreading method runs.
            bool isManual = spreader.GetSpreadMethod() == SpreadMethods.Manual;
            if (amount == 0)
            {
                CombinedCashflowInjector.Reset(currentStream, isManual);
                return;
            }

            // Editability is set from the manual flag, so manual lines stay editable in the grid.
            CombinedCashflowInjector.ResetIsEditable(currentStream, isManual);

            switch (spreader.GetSpreadMethod())
            {
                case SpreadMethods.Curve:
                    // Curve and percentage spreading write only selected months, and percentages
                    // accumulate with +=, so the old values are cleared first. The manual and
                    // default branches write over the values without clearing.
                    CombinedCashflowInjector.ResetValues(currentStream);
                    SpreadCurve(handoverMonthIndex, currentStream, spreader, amount);
                    break;
                case SpreadMethods.ByPercent:
                    CombinedCashflowInjector.ResetValues(currentStream);
                    SpreadByPercent(amount, currentStream, spreader);
                    break;
                case SpreadMethods.Manual:
                    SpreadManually(currentStream, spreader, manualSpreading);
                    break;
                default:
                    // Any other method puts the whole amount in the first month.
                    SpreadByDefault(amount, currentStream);
                    break;
            }
        }

        /// <summary>
        /// Spreads one unit's share of each subsidy source over the months of its stream: by the source's own spreading,
        /// or by the scheme's subsidy spreading where the source has none of its own.
        /// </summary>
        private void SpreadSubsidies(int handoverMonthIndex, Dictionary<Guid, CombinedCashflowItemSettings<decimal>[]> streams,
            cSubsidyValues grants, cSubsidyTotalPerUnits subsidies, SpreadableBase schemeSpreader, Answer<decimal> totalSubsidy)
        {
            // Subsidies are income, so their amounts stay positive, unlike the negated costs. The
            // amount is the sum of the grants whose source matches, ignoring case, and it is 0
            // when there are no grants or the scheme total is zero.
            foreach (var subsidy in subsidies)
            {
                // The subsidy's source value looks up the source record, and that record's ID keys
                // both the stream and the total.
                var id = Appraisal.SubsidySources[subsidy.Source.GetValue()].ID.GetValue();
                var amount = totalSubsidy.GetValue() == 0 || grants == null ? 0m : grants
                    .Where(grant => string.Equals(grant.Source.GetValue(), subsidy.Source.GetValue(), StringComparison.InvariantCultureIgnoreCase))
                    .Sum(grant => grant.Amount.GetValue());
                // This reference comparison decides the manual data below: the subsidy's own data
                // is rescaled by unit share, while the scheme's data is scaled to this amount by
                // ShareOf.
                var spreader = subsidy.HasDataDefined ? subsidy : schemeSpreader;
                Cashflow.Totals[id] = amount;
                Spread(handoverMonthIndex, amount, GetStream(streams, id), spreader,
                    spreader == subsidy ? GetManualSpreadingData(subsidy) : ShareOf(spreader.ManualSpreading.ToArray(), amount));
            }
        }

        /// <summary>
        /// Spreads one unit's cost line (<paramref name="unitID"/>), its share of each scheme cost and, where given, the
        /// extra line <paramref name="extraID"/> (the assumed fees): each by its own spreading, or by the scheme's where it has none.
        /// </summary>
        private void SpreadUnitandSchemeCosts(int handoverMonthIndex, Dictionary<Guid, CombinedCashflowItemSettings<decimal>[]> streams,
            SpreadableBase schemeSpreader, SpreadableBase unitSpreader, decimal unitAmount, Guid unitID, IEnumerable<cCostBase> costs,
            Guid? extraID = null, decimal? extraAmount = null)
        {
            // The unit line uses its own spreading when it has data, otherwise the scheme's.
            var spreader = unitSpreader.HasDataDefined ? unitSpreader : schemeSpreader;
            Cashflow.Totals[unitID] = -unitAmount;
            Spread(handoverMonthIndex, -unitAmount, GetStream(streams, unitID), spreader, ShareOf(spreader.ManualSpreading.ToArray(), -unitAmount));

            foreach (var cost in costs)
                Spread(handoverMonthIndex, cost, GetStream(streams, cost.ID.GetValue()), cost.HasDataDefined ? cost : schemeSpreader);

            if (extraID == null)
                return;
            // A null extra amount becomes 0, so Spread resets that stream.
            var extra = -extraAmount.GetValueOrDefault();
            Cashflow.Totals[extraID.Value] = extra;
            Spread(handoverMonthIndex, extra, GetStream(streams, extraID.Value), schemeSpreader, ShareOf(schemeSpreader.ManualSpreading.ToArray(), extra));
        }

        /// <summary>The stream of the line <paramref name="id"/>, a value for each month of the cashflow, made on first use.</summary>
        private CombinedCashflowItemSettings<decimal>[] GetStream(Dictionary<Guid, CombinedCashflowItemSettings<decimal>[]> streams, Guid id)
        {
            // The stream is stored back into the dictionary on creation, so later calls and
            // ClearCostSubsidyStreams work on the same array. Each item carries the line ID.
            if (!streams.TryGetValue(id, out var stream))
                streams[id] = stream = Enumerable.Range(0, 12 * Helper.MAX_LTCF_YEARS)
                    .Select(i => new CombinedCashflowItemSettings<decimal>(Cashflow, null) { ID = id }).ToArray();
            return stream;
        }

        /// <summary>A manual spreading of a scheme total, scaled to <paramref name="amount"/>.</summary>
        private static decimal?[] ShareOf(decimal?[] manual, decimal amount)
        {
            // Scales proportionally to the manual total. For example, [30, 70, null] with amount
            // -50 has a total of 100 and gives [-15, -35, null]. A zero total gives all nulls, and
            // null elements stay null.
            var total = manual.Sum(value => value.GetValueOrDefault());
            return manual.Select(value => total == 0 ? (decimal?)null : value * amount / total).ToArray();
        }

        private static void SpreadManually(CombinedCashflowItemSettings<decimal>[] currentStream,
            SpreadableBase spreader, decimal?[] manualSpreading)
        {
            // A reset spreader clears the stream and writes nothing.
            if (spreader.HasBeenReset)
            {
                CombinedCashflowInjector.Reset(currentStream, true);
                return;
            }

            CombinedCashflowInjector.ResetIsEditable(currentStream, true);

            // Null data leaves the current values as they are, while an empty array zeroes every
            // month.
            if (manualSpreading == null)
                return;

            if (manualSpreading.Length == 0)
            {
                for (int i = 0; i < currentStream.Length; i++)
                    currentStream[i].Value = 0;

                return;
            }

            // Copies up to the shorter length and writes nulls as 0; months past the manual data
            // keep their values.
            for (var i = 0; i < manualSpreading.Length && i < currentStream.Count(); i++)
                currentStream[i].Value = manualSpreading[i].GetValueOrDefault();

        }

        private void SpreadByDefault(decimal amount, CombinedCashflowItemSettings<decimal>[] currentStream)
        {
            currentStream[0].Value = amount;
        }

        private void SpreadByPercent(decimal amount, CombinedCashflowItemSettings<decimal>[] currentStream,
            SpreadableBase spreader)
        {
            // Each percentage row adds its share to one month, so rows that land on the same month
            // sum.
            foreach (var percentage in spreader.Percentages)
                SpreadByPercent(amount, currentStream, percentage);
        }

        private void SpreadByPercent(decimal amount, CombinedCashflowItemSettings<decimal>[] currentStream,
            cDevCashflowItemPercentage percentage)
        {
            if (percentage.Percentage.GetValue() == 0) return;

            // FromMonth is used as a zero-based index, clamped at 0. A milestone overrides it: its
            // 1-based Months value minus 1, or index 0 if still unknown.
            var monthOffset = Math.Max(0, percentage.FromMonth.GetValue());
            var m = percentage.GetMilestone();
            if (m != null)
            {
                // Milestone months are computed on demand when missing, before they are read.
                if (!m.Months.GetValue().HasValue)
                    Appraisal.DevCashflow.Milestones.ComputeDatesAndMonths();
                monthOffset = m.Months.GetValue() - 1 ?? 0;
            }

            // The percentage is multiplied as it stands; for example, 0.25 × 1000 adds 250 to that
            // month.
            currentStream[monthOffset].Value += percentage.Percentage.GetValue() * amount;
        }

        private void SpreadCurve(int handoverMonthIndex, CombinedCashflowItemSettings<decimal>[] currentStream,
            SpreadableBase spreader, decimal amount)
        {
            // The months are 1-based and clamped to at least 1. The default option uses the
            // handover month index.
            var fromMonth = GetSpreadingFromMonth(handoverMonthIndex, spreader);
            if (fromMonth < 1) fromMonth = 1;
            var toMonth = GetSpreadingToMonth(handoverMonthIndex, spreader);
            if (toMonth < 1) toMonth = 1;
            SpreadCurve(amount, fromMonth, toMonth, spreader.GetCurrentCurve(), currentStream);
        }

        private static int GetSpreadingFromMonth(int handoverMonthIndex, SpreadableBase spreader)
        {
            switch (spreader.GetSpreadingFromOption())
            {
                case SpreadingDateOptions.Event:
                    // An event with no milestone gives month 1; a milestone with no months gives
                    // 0, which the caller raises to 1.
                    return spreader.SpreadingFromMilestone.GetValue()?.Months.GetValue().GetValueOrDefault() ?? 1;
                case SpreadingDateOptions.Month:
                    return (int)spreader.SpreadingFromMonth;
                default:
                    return handoverMonthIndex;
            }
        }

        private static int GetSpreadingToMonth(int handoverMonthIndex, SpreadableBase spreader)
        {
            switch (spreader.GetSpreadingToOption())
            {
                case SpreadingDateOptions.Event:
                    return spreader.SpreadingToMilestone.GetValue()?.Months.GetValue().GetValueOrDefault() ?? 1;
                case SpreadingDateOptions.Month:
                    return (int)spreader.SpreadingToMonth;
                default:
                    return handoverMonthIndex;
            }
        }

        private void SpreadCurve(decimal amount, int fromMonth, int toMonth,
            Interfaces.ICurve curve, CombinedCashflowItemSettings<decimal>[] currentStream)
        {
            // Values are cleared first, so a null curve or a zero amount leaves an all-zero
            // stream.
            CombinedCashflowInjector.ResetValues(currentStream);
            if (curve == null) return;
            if (amount == 0) return;

            // The trimmed name "S-Curve" selects the built-in sine profile; any other curve is
            // sampled from its points.
            if (curve.cName.Trim() == "S-Curve")
                SpreadBySCurve(amount, fromMonth, toMonth, currentStream);
            else
                SpreadByNamedCurve(amount, fromMonth, toMonth, curve, currentStream);
        }

        /// <summary>
        /// Samples the curve's points into one weight per month and scales the weights to sum to
        /// the amount. Each month is rounded to 2 places, and the last month (toMonth) takes the
        /// remainder, so the stream totals exactly the amount.
        /// </summary>
        private static void SpreadByNamedCurve(decimal amount, int fromMonth, int toMonth, Interfaces.ICurve curve,
            CombinedCashflowItemSettings<decimal>[] currentStream)
        {
            var monthCounts = toMonth - fromMonth + 1;
            if (monthCounts < 1)
                return;

            // Points are sorted by X and interleaved below as x,y pairs, which is the flat layout
            // Bezier2D reads.
            var curveX = curve.Points.OrderBy(curvePoint => curvePoint.X).Select(curvePoint => curvePoint.X).ToArray();
            var curveY = curve.Points.OrderBy(curvePoint => curvePoint.X).Select(curvePoint => curvePoint.Y).ToArray();

            var pointsToApproximate = new double[curveX.Length * 2];
            for (var i = 0; i < curveX.Length; i++)
            {
                pointsToApproximate[2 * i] = curveX[i];
                pointsToApproximate[2 * i + 1] = curveY[i];
            }

            var approximated = new double[monthCounts * 2];

            var bezier = new BezierCurve();
            bezier.Bezier2D(pointsToApproximate, monthCounts, approximated);

            var actualCurve = new double[monthCounts];
            // Only the sampled Y values are kept; they serve as relative weights for the months.
            for (var i = 0; i < monthCounts; i++) actualCurve[i] = approximated[i * 2 + 1];

            var sum = actualCurve.Sum();

            // The scale factor makes the weights sum to the amount; a null result from Divide
            // gives a factor of 0.
            var modifiedAmount = (double)Converter.Divide(amount, (decimal)sum).GetValueOrDefault();
            var fineTune = 0m;
            if (fromMonth < 1) fromMonth = 1;
            // Month i (1-based) maps to stream index i - 1 and to weight index i - fromMonth.
            for (var i = fromMonth; i < toMonth; i++)
            {
                var approximation = Math.Round((decimal)(actualCurve[i - fromMonth] * modifiedAmount), 2);
                fineTune += approximation;
                currentStream[i - 1].Value = approximation;
            }

            currentStream[toMonth - 1].Value = amount - fineTune;
        }

        /// <summary>
        /// The weights are sin(π·k/(n+1)) for k = 1..n, a symmetric hump. For n = 3 they are about
        /// 0.7071, 1, 0.7071 (sum 2.4142), so 1000 spreads as 292.89, 414.21, and the remainder
        /// 292.90 in the last month.
        /// </summary>
        private static void SpreadBySCurve(decimal amount, int fromMonth, int toMonth,
            CombinedCashflowItemSettings<decimal>[] currentStream)
        {
            var monthCounts = toMonth - fromMonth + 1;
            if (monthCounts < 1)
                return;
            var sum = 0m;
            var unmodifiedAmounts = new decimal[monthCounts];
            for (var i = 0; i < monthCounts; i++)
            {
                var unmodifiedAmount = (decimal)Math.Sin(Math.PI / (1 + monthCounts) * (i + 1));
                sum += unmodifiedAmount;
                unmodifiedAmounts[i] = unmodifiedAmount;
            }

            var modifiedAmount = amount / sum;
            var fineTune = 0m;
            for (var i = 0; i < monthCounts - 1; i++)
            {
                var approximation = decimal.Round(modifiedAmount * unmodifiedAmounts[i], 2);
                // i + fromMonth - 1 converts the 1-based month to a zero-based stream index.
                currentStream[i + fromMonth - 1].Value = approximation;
                fineTune += approximation;
            }

            // The last month absorbs the rounding differences, so the stream sums to exactly the
            // amount.
            currentStream[toMonth - 1].Value = amount - fineTune;
        }

        #endregion

        /// <summary>
        /// Places each rent entry at RentStartOffset plus the whole months from the cashflow start
        /// to the rent date; entries falling in the same month add up.
        /// </summary>
        private decimal[] CalculateCashflowRent()
        {
            var rentStream = new decimal[12 * Helper.MAX_LTCF_YEARS];

            foreach (var entry in RentList)
            {
                var dateForRent = entry.Key;
                var thisRent = entry.Value;

                int monthIndex = Appraisal.RentStartOffset + Converter.MonthsDifferenceStrict((DateTime)Appraisal.CashflowStartDate.GetValue().Value, dateForRent);

                // prevents an out-of-range index for rent dates outside the cashflow.
                if (monthIndex < Appraisal.RentStartOffset || monthIndex >= rentStream.Length)
                    break;

                rentStream[monthIndex] += thisRent;
            }

            Cashflow.SetRent(rentStream, (bool)Commercial);
            return rentStream;
        }

        private void CalculateCashflowAllowances(int monthsBetweenCSandFH, decimal[] grossRentStream)
        {
            ClearAllowanceStreams();
            // Allowances start after the rent offset, the months between the two dates and the
            // handover offset. For example, 2 + 6 + 3 puts year 1, month i at index 11 + i.
            int initialOffsetMonths = Appraisal.RentStartOffset + monthsBetweenCSandFH + (int)HandOverOffset;
            // Years run from 1 to Cashflow.Count() - 1, each filling its 12 months.
            for (byte j = 1; j < Cashflow.Count(); j++)
                SetAllowanceStreamsForYear(initialOffsetMonths, j, grossRentStream);


            Cashflow.SetAllowances(allowanceStreams);
        }

        private void SetAllowanceStreamsForYear(int initialOffsetMonths, byte year, decimal[] grossRentStream)
        {
            // Costs use multiplier -1 and income lines (ground rent, other income, service
            // charges) use +1. Only major repairs is deferred, by its configured number of years.
            SetAllowance(Allowances.RSLManagement, year, allowanceStreams.managementStream, -1, 0, initialOffsetMonths);
            SetAllowance(Allowances.Maintenence, year, allowanceStreams.maintenanceStream, -1, 0, initialOffsetMonths);
            SetAllowance(Allowances.ManagingAgent, year, allowanceStreams.managingAgentStream, -1, 0, initialOffsetMonths);
            SetAllowance(Allowances.ReinstatementCost, year, allowanceStreams.reinstatementStream, -1, 0, initialOffsetMonths);
            SetAllowance(Allowances.OtherAllowance, year, allowanceStreams.otherAllowanceStream, -1, 0, initialOffsetMonths);
            SetAllowance(Allowances.MajorRepairs, year, allowanceStreams.majorRepairsStream, -1, (int)MajorRepairsDeferStartToYear.GetValue().GetValueOrDefault(), initialOffsetMonths);
            SetAllowance(Allowances.ServicesCost, year, allowanceStreams.serviceCostStream, -1, 0, initialOffsetMonths);
            SetAllowance(Allowances.GroundRent, year, allowanceStreams.groundRentStream, 1, 0, initialOffsetMonths);
            SetAllowance(Allowances.OtherIncome, year, allowanceStreams.otherIncomeStream, 1, 0, initialOffsetMonths);
            SetAllowance(Allowances.ServiceCharges, year, allowanceStreams.serviceChargesStream, 1, 0, initialOffsetMonths);
            SetVoidsAllowance(year, allowanceStreams.voidsStream, 0, initialOffsetMonths, grossRentStream);
        }

        /// <summary>
        /// Arrays are allocated on the first call; later calls clear the same arrays instead of
        /// replacing them.
        /// </summary>
        private void ClearAllowanceStreams()
        {
            if (allowanceStreams.managementStream == null)
            {
                allowanceStreams.managementStream = new decimal[12 * Helper.MAX_LTCF_YEARS];
                allowanceStreams.maintenanceStream = new decimal[12 * Helper.MAX_LTCF_YEARS];
                allowanceStreams.managingAgentStream = new decimal[12 * Helper.MAX_LTCF_YEARS];
                allowanceStreams.reinstatementStream = new decimal[12 * Helper.MAX_LTCF_YEARS];
                allowanceStreams.otherAllowanceStream = new decimal[12 * Helper.MAX_LTCF_YEARS];
                allowanceStreams.majorRepairsStream = new decimal[12 * Helper.MAX_LTCF_YEARS];
                allowanceStreams.serviceCostStream = new decimal[12 * Helper.MAX_LTCF_YEARS];
                allowanceStreams.groundRentStream = new decimal[12 * Helper.MAX_LTCF_YEARS];
                allowanceStreams.otherIncomeStream = new decimal[12 * Helper.MAX_LTCF_YEARS];
                allowanceStreams.serviceChargesStream = new decimal[12 * Helper.MAX_LTCF_YEARS];
                allowanceStreams.voidsStream = new decimal[12 * Helper.MAX_LTCF_YEARS];
            }
            else
            {

                allowanceStreams.managementStream.Clear();
                allowanceStreams.maintenanceStream.Clear();
                allowanceStreams.managingAgentStream.Clear();
                allowanceStreams.reinstatementStream.Clear();
                allowanceStreams.otherAllowanceStream.Clear();
                allowanceStreams.majorRepairsStream.Clear();
                allowanceStreams.serviceCostStream.Clear();
                allowanceStreams.groundRentStream.Clear();
                allowanceStreams.otherIncomeStream.Clear();
                allowanceStreams.serviceChargesStream.Clear();
                allowanceStreams.voidsStream.Clear();
            }
        }

        private void ClearSalesStreams()
        {
            if (salesStreams.initialSalesStream == null)
            {
                salesStreams.initialSalesStream = new decimal[12 * Helper.MAX_LTCF_YEARS];
                salesStreams.staircasingStream = new decimal[12 * Helper.MAX_LTCF_YEARS];
                salesStreams.setAsideStream = new decimal[12 * Helper.MAX_LTCF_YEARS];
                salesStreams.groundRentSalesStream = new decimal[12 * Helper.MAX_LTCF_YEARS];
                salesStreams.capitalReceiptsStream = new decimal[12 * Helper.MAX_LTCF_YEARS];
                salesStreams.salesProportionStream = new decimal[12 * Helper.MAX_LTCF_YEARS];
                salesStreams.valueStream = new decimal[12 * Helper.MAX_LTCF_YEARS];
                salesStreams.inflatedValueStream = new decimal[12 * Helper.MAX_LTCF_YEARS];
            }
            else
            {
                salesStreams.initialSalesStream.Clear();
                salesStreams.staircasingStream.Clear();
                salesStreams.setAsideStream.Clear();
                salesStreams.groundRentSalesStream.Clear();
                salesStreams.capitalReceiptsStream.Clear();
                salesStreams.salesProportionStream.Clear();
                salesStreams.valueStream.Clear();
                salesStreams.inflatedValueStream.Clear();
            }

        }

        /// <summary>
        /// The dictionaries are created once. Later calls zero each stream's values but keep the
        /// entries, so GetStream returns the same arrays.
        /// </summary>
        internal void ClearCostSubsidyStreams()
        {
            if (costSubsidyStreams.subsidyStreams == null)
            {
                costSubsidyStreams.subsidyStreams =
                    new Dictionary<Guid, CombinedCashflowItemSettings<decimal>[]>();
                costSubsidyStreams.acquisitionStreams =
                    new Dictionary<Guid, CombinedCashflowItemSettings<decimal>[]>();
                costSubsidyStreams.worksStreams =
                    new Dictionary<Guid, CombinedCashflowItemSettings<decimal>[]>();
                costSubsidyStreams.feeStreams =
                    new Dictionary<Guid, CombinedCashflowItemSettings<decimal>[]>();
                costSubsidyStreams.otherCostStreams =
                    new Dictionary<Guid, CombinedCashflowItemSettings<decimal>[]>();
            }
            else
            {
                foreach (var pair in costSubsidyStreams.subsidyStreams)
                    CombinedCashflowInjector.ResetValues(pair.Value);

                foreach (var pair in costSubsidyStreams.acquisitionStreams)
                    CombinedCashflowInjector.ResetValues(pair.Value);

                foreach (var pair in costSubsidyStreams.worksStreams)
                    CombinedCashflowInjector.ResetValues(pair.Value);

                foreach (var pair in costSubsidyStreams.feeStreams)
                    CombinedCashflowInjector.ResetValues(pair.Value);

                foreach (var pair in costSubsidyStreams.otherCostStreams)
                    CombinedCashflowInjector.ResetValues(pair.Value);
            }
        }

        /// <summary>
        /// Each month is −(gross rent at that month + (service charge + ground rent) × units sold /
        /// SafeUnits / 12) × the voids rate. For example, rent 500, 1200 a year, 5 of 10 sold and
        /// 0.05 give −(500 + 50) × 0.05 = −27.5.
        /// </summary>
        private decimal SetVoidsAllowance(byte year, decimal[] allowanceArray, int yearsToDefer, int initialOffsetMonths, decimal[] grossRentStream)
        {
            if (!IsValid)
                return 0;

            var allowanceForYear = this.Allowances_VoidsPcGrossRents.GetValueForYear(year);
            if (allowanceForYear == default(decimal))
                return decimal.Zero;

            var salesPerMonthForType = this.SalesPerMonth.GetValue();
            // A non-positive sales rate falls back to SafeUnits, so every unit counts as sold from
            // the first month after occupancy.
            if (salesPerMonthForType <= 0)
                salesPerMonthForType = SafeUnits;

            decimal newRentSum = 0;

            for (int i = 0; i < 12; i++)
            {
                int index = 12 * (year - 1) + i;
                decimal rentForMonth = grossRentStream.Length > initialOffsetMonths + index ? grossRentStream[initialOffsetMonths + index] : 0;

                decimal serviceChargeForMonth = this.GetAllowanceForYear(year, Allowances.ServiceCharges);
                decimal groundRentForMonth = this.GetAllowanceForYear(year, Allowances.GroundRent);

                decimal salesToMonth = GetSalesToMonth(salesPerMonthForType, index);

                decimal newRent = 0;
                // Called with yearsToDefer 0, so no month is deferred here.
                if (index >= 12 * yearsToDefer)
                    newRent = -(rentForMonth + (serviceChargeForMonth + groundRentForMonth) * salesToMonth / SafeUnits / 12) * allowanceForYear;

                newRentSum += newRent;
                // Writes that would fall past the array end are dropped, but they still count in
                // the returned sum.
                if (allowanceArray.Length > initialOffsetMonths + index)
                    allowanceArray[initialOffsetMonths + index] = newRent;
            }

            return newRentSum;
        }

        /// <summary>
        /// The annual allowance is signed by the multiplier. A zero allowance, or a year at or
        /// before yearsToDefer, writes nothing, and that year keeps the zeros from
        /// ClearAllowanceStreams.
        /// </summary>
        private decimal SetAllowance(Allowances allowance, byte year, decimal[] allowanceArray, decimal multiplier,
            int yearsToDefer, int initialOffsetMonths)
        {
            var allowanceForYear = multiplier * GetAllowanceForYear(year, allowance);
            if (allowanceForYear == default(decimal))
                return decimal.Zero;

            if (year <= yearsToDefer)
                return decimal.Zero;

            var salesPerMonthForType = SalesPerMonth.GetValue();
            if (salesPerMonthForType <= 0)
                salesPerMonthForType = SafeUnits;

            decimal newAllowanceSum = 0;

            for (int i = 0; i < 12; i++)
            {
                int index = 12 * (year - 1) + i;
                newAllowanceSum += UpdateAllowanceArrayForMonth(allowanceArray, initialOffsetMonths, allowanceForYear, salesPerMonthForType, index);
            }

            return newAllowanceSum;
        }

        private decimal UpdateAllowanceArrayForMonth(decimal[] allowanceArray, int initialOffsetMonths, decimal allowanceAmount, decimal salesPerMonth, int monthIndex)
        {
            decimal salesToMonth = GetSalesToMonth(salesPerMonth, monthIndex);
            // The annual amount is scaled to the share of units sold and split over 12 months. For
            // example, −1200 a year with 5 of 10 sold gives −50.
            decimal newAllowance = allowanceAmount * salesToMonth / SafeUnits / 12;
            if (allowanceArray.Length > initialOffsetMonths + monthIndex)
                allowanceArray[initialOffsetMonths + monthIndex] = newAllowance;
            return newAllowance;
        }

        private decimal GetSalesToMonth(decimal salesPerMonth, int monthIndex) //VFM is counted only for those units that have already been sold
        {
            // Units sold equal floor(rate × (months elapsed − OccupancyOffset)), capped at
            // SafeUnits. Fewer than 1, including negatives before occupancy, counts as 0. For
            // example, 2 a month with offset 3 at index 4 gives 4.
            var salesToMonth = Math.Min(SafeUnits, Math.Floor(salesPerMonth * (monthIndex + 1 - (int)this.OccupancyOffset.GetValue())));
            if (salesToMonth < 1)
                salesToMonth = 0;
            return salesToMonth;
        }

        public void CalculateLTCF()
        {
            // With the combined cashflow shown, the cashflow passes run before the net present
            // value, which reads their results. Otherwise the unit's LTCF recalculates itself.
            if ((bool)Appraisal.ShowCombinedCashflow)
            {
                CalculateCashflow();
                CalculateCashflow();
                CalculateNetPresentValue();
            }
            else
                (LTCF as cUnitLTCF).Recalculate();
        }
    }
}
