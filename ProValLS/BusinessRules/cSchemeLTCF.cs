/*
 * Builds a scheme-level long-term cashflow by adding up the per-loan cashflows of an appraisal
 * year by year, and moves surplus cash between loans as cross-subsidy. Recalculate drives the
 * whole run. Update matches Loans to the appraisal's valid units, Reset clears state, and
 * RecalculateYear then runs for each year. Each year steps every loan through its start, during,
 * end and close stages, sums the loan items into the scheme item, runs CrossSubsidise and then
 * derives totals and yields. CrossSubsidise and its helpers share two per-call dictionaries and
 * change each loan item's cross-subsidy in place, so their order decides which limit or deficit is
 * paid first. After the year loop, scheme-wide figures such as peak loan, IRR and interest cover
 * are written back onto the appraisal.
 */
namespace ProValLS.BusinessRules
{
    using DRABETRO.BL.Core;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using Interfaces;
    using Attributes;
    using LandscapeHelper;

    /// <summary>
    /// Scheme cashflow whose loan children, held in Loans, carry the real calculations. Its own
    /// yearly items hold sums and ratios taken from those loans.
    /// </summary>
    [DefaultGenericType(typeof(cLTCFItemScheme))]
    public class cSchemeLTCF : cExportableLTCFBase
    {
        public QueueNode QueueNode_Rebuild { get; set; }

        /// <summary>
        /// Passes a null parent property to the main constructor.
        /// </summary>
        public cSchemeLTCF(ICalculator parent, int propID)
            : this(parent, null, propID)
        {
        }

        public cSchemeLTCF(ICalculator parent, PropertyInfo parentProperty, int propID)
            : base(parent, parentProperty, propID)
        {
        }

        /// <summary>
        /// Most members below read Appraisal without a null check, so the parent must be a
        /// cBusinessAppraisal. If it is not, Appraisal stays null and the problem is only logged.
        /// </summary>
        protected override void PrepareInitialisation(ICalculator parent)
        {
            Appraisal = parent as cBusinessAppraisal;
            if (Appraisal == null)
            {
                LandscapeHelper.DebugOnlyBase.Break();
                Helper.WriteToLog(() => "I expected \"parent\" to be a cBusinessAppraisal.");
            }
        }


        /// <summary>
        /// Holds one cLoanLTCF for each distinct long-term loan source among the appraisal's valid
        /// units. Update keeps this in step with those units. Rebuild carries DependsOn with this
        /// same property ID.
        /// </summary>
        [DefaultGenericType(typeof(cLoanLTCF))]
        [PropID(5269)]
        public cLoanLTCFs Loans { get; internal set; }

        /// <summary>
        /// Only Rebuild changes this, by flipping it. Its value counts as a change, not as a true
        /// or false setting.
        /// </summary>
        [PropID(5270)]
        public bool RebuildLoanRepayments { get; internal set; }

        /// <summary>
        /// Loans can be null here, for example when Update has never had loans to add, so Clear is
        /// guarded.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            if (Loans != null)
            {
                Loans.Clear();
            }
        }

        /// <summary>
        /// Walks up to the appraisal's top parent element. If that element is not a
        /// cAppraisalSharedProperies, a debug break fires and null is returned.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        [Newtonsoft.Json.JsonIgnore]
        internal override cAppraisalSharedProperies TopLevelCashflow
        {
            get
            {
                var result = Appraisal.TopParentElement as cAppraisalSharedProperies;
                if (result == null)
                {
                    LandscapeHelper.DebugOnlyBase.Break();
                }
                return result;
            }
        }
        /// <summary>
        /// Moves surplus between loans for one year in fixed stages. First it collects what each
        /// source loan can give. It then pays, in order, facility-limit overspend, loan-to-value
        /// overspend, loan-to-cost overspend and negative cumulative balances. Next it takes the
        /// pot out of the sources and spreads what is left by interest share, then gives back what
        /// was not spent. Finally it recalculates closes, pays off loans that can be overpaid and
        /// moves surpluses to deficits. Each stage spends from the same per-source pot, so an
        /// earlier stage has first claim.
        /// </summary>
        private void CrossSubsidise(cLTCFItemBase item, byte year)
        {
            // With fewer than two loans there is nowhere to move surplus to.
            if (Loans.Count < 2)
            {
                return;
            }

            // crossSubsidyAvailable is the per-source pot that each stage draws down.
            // initialAvailable keeps the starting amounts, which are later taken out of the source
            // loans.
            Dictionary<cLoanLTCF, decimal> crossSubsidyAvailable = new Dictionary<cLoanLTCF, decimal>();
            Dictionary<cLoanLTCF, decimal> initialAvailable = new Dictionary<cLoanLTCF, decimal>();

            var totalCrossSubsidyRemaining = GetInitalCrossSubsidyAvailable(year, crossSubsidyAvailable, initialAvailable);

            // Zero or a negative net total means no source has anything to give this year.
            if (totalCrossSubsidyRemaining <= 0m)
            {
                return;
            }

            totalCrossSubsidyRemaining = ApplyLoanFacilityLimits(year, totalCrossSubsidyRemaining, crossSubsidyAvailable);

            totalCrossSubsidyRemaining = ApplyLoanToValueLimits(year, totalCrossSubsidyRemaining, crossSubsidyAvailable);

            totalCrossSubsidyRemaining = ApplyLoanToCostLimits(year, totalCrossSubsidyRemaining, crossSubsidyAvailable);

            totalCrossSubsidyRemaining = ReduceDeficits(year, totalCrossSubsidyRemaining, crossSubsidyAvailable);

            // Each source loan now gives up its full starting surplus. The cross-subsidy it handed
            // out was already added to the receiving loans.
            RecalculateInterestAfterCrossSubsidy(year, initialAvailable);

            // This snapshot of the pot after the limit and deficit stages is the denominator used
            // later to share out what stays unspent.
            var unspentCrossSubsidy = totalCrossSubsidyRemaining;

            totalCrossSubsidyRemaining = ApplyCrossSubsidyByInterest(year, totalCrossSubsidyRemaining);

            // Only what is still left after the interest-share pass goes back to the sources, in
            // proportion to each source's leftover pot.
            ReturnUnspentCrossSubsidy(year, crossSubsidyAvailable, totalCrossSubsidyRemaining, unspentCrossSubsidy);

            // Closes must be current before PayOffPossibleLoans reads closing loans and cumulative
            // balances.
            RecalculateLoanCloses(year);

            PayOffPossibleLoans(year);

            ApplySurplusesToDeficits(year);
        }

        /// <summary>
        /// Works only on loans not repaid by the Capital method. It adds up positive cumulative
        /// balances as surpluses. Loans with no positive balance but a positive closing loan count
        /// as deficits. When both totals are positive, the first pass takes cross-subsidy back from
        /// surplus loans and the second pass gives that pooled amount, in Loans order, to loans
        /// still owing.
        /// </summary>
        private void ApplySurplusesToDeficits(byte year)
        {
            decimal totalSurpluses;
            decimal totalDeficits;

            totalSurpluses = 0m;
            totalDeficits = 0m;

            foreach (var loan in Loans)
            {
                if (loan.LoanRepaymentMethod == LoanRepaymentMethods.Capital)
                {
                    continue;
                }

                if (loan[year].GetCumulativeBalance() > 0m)
                {
                    totalSurpluses += loan[year].GetCumulativeBalance();
                }
                else if (loan[year].GetClosingLoan() > 0m)
                {
                    // We are looking at how much loan is outstanding, excluding any CSS applied already.
                    totalDeficits += loan[year].GetClosingLoan();
                }
            }

            // If either side is zero there is nothing to match, and closes are not recalculated.
            if (totalSurpluses > 0m && totalDeficits > 0m)
            {
                decimal totalReturnedFromCapRepaymentLoans;

                totalReturnedFromCapRepaymentLoans = 0;

                foreach (var loan in Loans)
                {
                    // This cap is recomputed for each loan from the shrinking surplus total and
                    // the unchanged deficit total.
                    var maxPotential = Math.Min(totalSurpluses, totalDeficits);

                    if (loan.LoanRepaymentMethod == LoanRepaymentMethods.Capital)
                    {
                        continue;
                    }

                    var cumBal = loan[year].GetCumulativeBalance();

                    if (cumBal > 0)
                    {
                        // A loan never gives back more than its own positive cumulative balance.
                        var amountReturnedDueToTotalCapLoanSurplus = Math.Min(maxPotential, cumBal);

                        loan[year].SetCrossSubsidy(loan[year].GetCrossSubsidy() - amountReturnedDueToTotalCapLoanSurplus);

                        totalReturnedFromCapRepaymentLoans += amountReturnedDueToTotalCapLoanSurplus;
                        totalSurpluses -= amountReturnedDueToTotalCapLoanSurplus;
                    }
                }

                foreach (var loan in Loans)
                {
                    // This is the pool still left to hand out when this loan's turn comes. Loans
                    // earlier in Loans order are filled first.
                    var amountToReturn = totalReturnedFromCapRepaymentLoans;

                    if (loan.LoanRepaymentMethod == LoanRepaymentMethods.Capital)
                    {
                        continue;
                    }

                    var clo = loan[year].GetClosingLoan();

                    if (clo > 0)
                    {
                        // A loan receives at most its closing loan. Example: pool 80, closing
                        // loans 60 then 50, so the first gets 60 and the second 20.
                        var applied = Math.Min(amountToReturn, clo);

                        loan[year].SetCrossSubsidy(loan[year].GetCrossSubsidy() + applied);

                        totalReturnedFromCapRepaymentLoans -= applied;

                        totalDeficits -= applied;
                    }
                }

                // Cross-subsidy changed on both sides, so every loan's close is worked out again.
                RecalculateLoanCloses(year);
            }
        }

        private void RecalculateLoanCloses(byte year)
        {
            foreach (var loan in Loans)
            {
                loan.RecalculateClose(year);
            }
        }

        /// <summary>
        /// Any loan whose method allows overpayment and that holds a positive cumulative balance
        /// puts that balance towards its repayment. The overpayment is capped at the closing loan.
        /// Example: balance 500, closing loan 300, so 300 is added to the repayment total. The
        /// loan's setters then run again in the same sequence the scheme itself uses after
        /// SetClosingLoan in RecalculateYear.
        /// </summary>
        private void PayOffPossibleLoans(byte year)
        {
            foreach (var loan in Loans)
            {
                if (loan[year].GetCumulativeBalance() > 0m && cLoan.CanOverpay(loan.LoanRepaymentMethod))
                {
                    var overpayment = loan[year].GetCumulativeBalance();

                    if (loan[year].GetClosingLoan() < loan[year].GetCumulativeBalance())
                    {
                        overpayment = loan[year].GetClosingLoan();
                    }

                    loan[year].SetLoanRepaymentTotal(loan[year].GetLoanRepaymentTotal() + overpayment);

                    loan.SetClosingLoan(loan[year], year);
                    loan.SetCashflow(loan[year], year);
                    loan.SetCumulativeBalance(loan[year], year);
                    loan.SetNetRentReceiptsAndInterest(loan[year], year);

                    loan.SetDeficit(loan[year], year);
                    loan.SetCumulativeDeficit(loan[year], year);
                }
            }
        }

        /// <summary>
        /// Hands out the remaining cross-subsidy in passes until a pass spends nothing or nothing
        /// is left. A loan capped at its closing loan leaves part of its share unspent, and the
        /// next pass spreads that part over the loans that still qualify.
        /// </summary>
        private decimal ApplyCrossSubsidyByInterest(byte year, decimal totalCrossSubsidyRemaining)
        {
            if (totalCrossSubsidyRemaining > 0m)
            {
                var totalCrossSubsidyToSpend = totalCrossSubsidyRemaining;

                // We could use a while(true) loop, but it makes me feel a little dirty.
                var repeatLoop = true;

                while (repeatLoop && totalCrossSubsidyToSpend > 0m)
                {
                    repeatLoop = true;

                    // Each pass shares out exactly what was left after the previous one.
                    totalCrossSubsidyToSpend = totalCrossSubsidyRemaining;

                    totalCrossSubsidyRemaining = ApplyCrossSubsidyByInterest(year, totalCrossSubsidyRemaining, totalCrossSubsidyToSpend);

                    // If a pass spends nothing, further passes would change nothing, so the loop
                    // stops.
                    if (totalCrossSubsidyToSpend.IsEquivalentTo(totalCrossSubsidyRemaining))
                    {
                        repeatLoop = false;
                    }
                }
            }

            return totalCrossSubsidyRemaining;
        }

        /// <summary>
        /// One pass of sharing. Each eligible loan gets totalCrossSubsidyToSpend times its share of
        /// long-term interest. If the total interest is zero, the share is taken from closing loans
        /// instead. The fixed pass amount is used for every loan, not the shrinking remainder, so
        /// the shares add up to the pass amount before caps. Example: 100 to spend, interest 30 and
        /// 70, closing loans 20 and 500. The first loan gets 20, the second 70, and 10 is left for
        /// the next pass.
        /// </summary>
        private decimal ApplyCrossSubsidyByInterest(byte year, decimal totalCrossSubsidyRemaining, decimal totalCrossSubsidyToSpend)
        {
            var totalInterest = GetTotalApplicableInterest(year);

            if (totalInterest != 0m)
            {
                foreach (var loan in Loans)
                {
                    // A loan owing less than 0.5 is treated as repaid and is skipped.
                    if (loan[year].GetClosingLoan() >= 0.5m && cLoan.CanOverpay(loan.LoanRepaymentMethod))
                    {
                        var ratio = loan[year].GetLongTermInterest().Divide(totalInterest).GetValueOrDefault();

                        totalCrossSubsidyRemaining = ApplyCrossSubsidyToLoan(year, totalCrossSubsidyRemaining, totalCrossSubsidyToSpend, loan, ratio);
                    }
                }
            }
            else
            {
                var totalLoan = GetTotalApplicableRemainingLoan(year);

                if (totalLoan != 0m)
                {
                    foreach (var loan in Loans)
                    {
                        if (loan[year].GetClosingLoan() >= 0.5m && cLoan.CanOverpay(loan.LoanRepaymentMethod))
                        {
                            var ratio = loan[year].GetClosingLoan().Divide(totalLoan).GetValueOrDefault();

                            totalCrossSubsidyRemaining = ApplyCrossSubsidyToLoan(year, totalCrossSubsidyRemaining, totalCrossSubsidyToSpend, loan, ratio);
                        }
                    }
                }
            }

            return totalCrossSubsidyRemaining;
        }

        /// <summary>
        /// Totals closing loans of at least 0.5 on loans not repaid by the Capital method. It is
        /// the fallback weighting base when no interest is charged.
        /// </summary>
        private decimal GetTotalApplicableRemainingLoan(byte year)
        {
            decimal totalLoan;

            totalLoan = 0m;
            foreach (var loan in Loans)
            {
                if (loan[year].GetClosingLoan() >= 0.5m && loan.LoanRepaymentMethod != LoanRepaymentMethods.Capital)
                {
                    totalLoan += loan[year].GetClosingLoan();
                }
            }

            return totalLoan;
        }

        /// <summary>
        /// Uses the same filter as GetTotalApplicableRemainingLoan, so the two weightings cover the
        /// same set of loans.
        /// </summary>
        private decimal GetTotalApplicableInterest(byte year)
        {
            decimal totalInterest;

            totalInterest = 0m;
            foreach (var loan in Loans)
            {
                if (loan[year].GetClosingLoan() >= 0.5m && loan.LoanRepaymentMethod != LoanRepaymentMethods.Capital)
                {
                    totalInterest += loan[year].GetLongTermInterest();
                }
            }

            return totalInterest;
        }

        /// <summary>
        /// The share is capped at the loan's closing loan, so a loan never receives more than it
        /// owes. The close is recalculated even when nothing was applied.
        /// </summary>
        private static decimal ApplyCrossSubsidyToLoan(byte year, decimal totalCrossSubsidyRemaining, decimal totalCrossSubsidyToSpend, cLoanLTCF loan, decimal ratio)
        {
            var applied = totalCrossSubsidyToSpend * ratio;

            if (loan[year].GetClosingLoan() < applied)
            {
                applied = loan[year].GetClosingLoan();
            }

            if (applied != 0m)
            {
                loan[year].SetCrossSubsidy(loan[year].GetCrossSubsidy() + applied);

                totalCrossSubsidyRemaining -= applied;
            }

            loan.RecalculateClose(year);
            return totalCrossSubsidyRemaining;
        }

        /// <summary>
        /// Takes each source loan's starting surplus back out of its own cross-subsidy and
        /// recalculates its close. This also catches source closes that the earlier stages left
        /// alone.
        /// </summary>
        private void RecalculateInterestAfterCrossSubsidy(byte year, Dictionary<cLoanLTCF, decimal> initialAvailable)
        {
            foreach (var loan in Loans)
            {
                if (initialAvailable.ContainsKey(loan))
                {
                    loan[year].SetCrossSubsidy(loan[year].GetCrossSubsidy() - initialAvailable[loan]);

                    loan.RecalculateClose(year);
                }
            }
        }

        /// <summary>
        /// Example: pots left after the limit stages are 60 and 40, so 100 is unspent. The interest
        /// pass leaves 25, giving a ratio of 0.25. The sources get back 15 and 10. Since every
        /// stage reduced a pot and the total together, the pots add up to the unspent amount.
        /// </summary>
        private void ReturnUnspentCrossSubsidy(byte year, Dictionary<cLoanLTCF, decimal> crossSubsidyAvailable, decimal totalCrossSubsidyRemaining, decimal unspentCrossSubsidy)
        {
            if (totalCrossSubsidyRemaining > 0m && unspentCrossSubsidy > 0m)
            {
                var ratio = totalCrossSubsidyRemaining / unspentCrossSubsidy;

                foreach (var loan in Loans)
                {
                    if (crossSubsidyAvailable.ContainsKey(loan))
                    {
                        loan[year].SetCrossSubsidy(loan[year].GetCrossSubsidy() + (ratio * crossSubsidyAvailable[loan]));
                    }
                }
            }
        }

        /// <summary>
        /// Only loans flagged for cross-subsidy take part, or every loan when the appraisal is a
        /// consolidation, and only with a non-negative cumulative balance. What such a loan can
        /// give is that balance plus its repayment above the minimum. Example: balance 200,
        /// repayments 1000, minimum 800, giving 400. A loan present twice in Loans would make Add
        /// throw, and RecalculateYear's catch would log it.
        /// </summary>
        private decimal GetInitalCrossSubsidyAvailable(byte year, Dictionary<cLoanLTCF, decimal> crossSubsidyAvailable, Dictionary<cLoanLTCF, decimal> initialAvailable)
        {
            decimal totalCrossSubsidyRemaining;

            totalCrossSubsidyRemaining = 0m;
            foreach (var loan in Loans)
            {
                if (loan.CrossSubsidy || Appraisal.IsConsolidation)
                {
                    var overSpend = loan[year].GetCumulativeBalance();

                    if (overSpend >= 0)
                    {
                        overSpend += loan[year].GetLoanRepaymentTotal() - loan[year].GetMinimumLoanRepayment();

                        initialAvailable.Add(loan, overSpend);
                        totalCrossSubsidyRemaining += overSpend;
                        crossSubsidyAvailable.Add(loan, overSpend);
                    }
                }
            }

            return totalCrossSubsidyRemaining;
        }

        /// <summary>
        /// Each source, in Loans order, spends its own pot on loans with negative cumulative
        /// balances.
        /// </summary>
        private decimal ReduceDeficits(byte year, decimal totalCrossSubsidyRemaining, Dictionary<cLoanLTCF, decimal> crossSubsidyAvailable)
        {
            foreach (var loan in Loans)
            {
                totalCrossSubsidyRemaining = ReduceDeficits(year, totalCrossSubsidyRemaining, crossSubsidyAvailable, loan);
            }
            return totalCrossSubsidyRemaining;
        }

        /// <summary>
        /// The total overspend is taken once per source, before any payment. Loans are visited from
        /// the most negative balance up. OrderBy reads all keys when enumeration starts, so
        /// payments made in the loop do not reorder it. Each loan gets the smaller of the pot and
        /// its overspend, scaled by its share of the total. Example: pot 100, balances -60 and -40.
        /// The first gets 60 × 0.6 = 36, leaving a pot of 64. The second gets 40 × 0.4 = 16.
        /// </summary>
        private decimal ReduceDeficits(byte year, decimal totalCrossSubsidyRemaining, Dictionary<cLoanLTCF, decimal> crossSubsidyAvailable, cLoanLTCF sourceLoan)
        {
            if (crossSubsidyAvailable.ContainsKey(sourceLoan) && crossSubsidyAvailable[sourceLoan] > 0m)
            {
                var totalOverSpend = GetTotalCumlativeBalance(year);

                if (totalOverSpend > 0m)
                {
                    var crossSubsidyToSpendOnLoans = crossSubsidyAvailable[sourceLoan];

                    foreach (var loan in Loans.OrderBy(l => l[year].GetCumulativeBalance()))
                    {
                        if (loan[year].GetCumulativeBalance() < 0m)
                        {
                            var overspend = -loan[year].GetCumulativeBalance();
                            var cashToApply = Math.Min(crossSubsidyToSpendOnLoans, overspend);
                            var ratio = overspend.Divide(totalOverSpend);
                            var applied = cashToApply * (ratio ?? 0m);

                            loan[year].SetCrossSubsidy(loan[year].GetCrossSubsidy() + applied);

                            crossSubsidyAvailable[sourceLoan] -= applied;

                            totalCrossSubsidyRemaining -= applied;

                            // The source's own close is left for
                            // RecalculateInterestAfterCrossSubsidy, which recalculates every
                            // source loan.
                            if (loan != sourceLoan)
                            {
                                loan.RecalculateClose(year);
                            }
                        }
                    }
                }
            }
            return totalCrossSubsidyRemaining;
        }

        /// <summary>
        /// Returns the size of all negative cumulative balances added together, as a positive
        /// number.
        /// </summary>
        private decimal GetTotalCumlativeBalance(byte year)
        {
            decimal totalOverSpend;

            totalOverSpend = 0m;
            foreach (var loan in Loans)
            {
                if (loan[year].GetCumulativeBalance() < 0m)
                {
                    var overspend = -loan[year].GetCumulativeBalance();
                    totalOverSpend += overspend;
                }
            }

            return totalOverSpend;
        }

        private decimal ApplyLoanFacilityLimits(byte year, decimal totalCrossSubsidyRemaining, Dictionary<cLoanLTCF, decimal> crossSubsidyAvailable)
        {
            foreach (var loan in Loans)
            {
                totalCrossSubsidyRemaining = ApplyLoanFacilityLimit(year, totalCrossSubsidyRemaining, crossSubsidyAvailable, loan);
            }
            return totalCrossSubsidyRemaining;
        }

        /// <summary>
        /// Used only while this source still has a positive pot. The total of facility overspend
        /// across all loans is taken once, before this source pays anything.
        /// </summary>
        private decimal ApplyLoanFacilityLimit(byte year, decimal totalCrossSubsidyRemaining, Dictionary<cLoanLTCF, decimal> crossSubsidyAvailable, cLoanLTCF sourceLoan)
        {
            if (crossSubsidyAvailable.ContainsKey(sourceLoan) && crossSubsidyAvailable[sourceLoan] > 0m)
            {
                var totalOverSpend = GetTotalFacilityLimitOverspend(year);

                if (totalOverSpend > 0m)
                {
                    foreach (var loan in Loans)
                    {
                        totalCrossSubsidyRemaining = ApplyCrossSubsidyToLoanBasedOnFacility(year, totalCrossSubsidyRemaining, crossSubsidyAvailable, sourceLoan, totalOverSpend, loan);
                    }
                }
            }

            return totalCrossSubsidyRemaining;
        }

        /// <summary>
        /// Overspend is the closing loan above MaximumFacility. Loans with no facility set are left
        /// out. Example: overspends 30 and 10, total 40, pot 100. The first gets 30 × 0.75 = 22.5,
        /// leaving a pot of 77.5. The second gets 10 × 0.25 = 2.5.
        /// </summary>
        private static decimal ApplyCrossSubsidyToLoanBasedOnFacility(byte year, decimal totalCrossSubsidyRemaining, Dictionary<cLoanLTCF, decimal> crossSubsidyAvailable, cLoanLTCF sourceLoan, decimal totalOverSpend, cLoanLTCF loan)
        {
            if (loan.Loan.MaximumFacility.GetValue().HasValue && (loan[year].GetClosingLoan() > loan.Loan.MaximumFacility.GetValue().Value))
            {
                var overSpend = loan[year].GetClosingLoan() - loan.Loan.MaximumFacility.GetValue().Value;
                var cashToApply = Math.Min(crossSubsidyAvailable[sourceLoan], overSpend);
                var ratio = overSpend.Divide(totalOverSpend);
                var applied = cashToApply * (ratio ?? 0m);

                loan[year].SetCrossSubsidy(loan[year].GetCrossSubsidy() + applied);

                crossSubsidyAvailable[sourceLoan] -= applied;
                totalCrossSubsidyRemaining -= applied;

                if (loan != sourceLoan)
                {
                    loan.RecalculateClose(year);
                }
            }
            return totalCrossSubsidyRemaining;
        }

        /// <summary>
        /// Uses the same test and overspend formula as ApplyCrossSubsidyToLoanBasedOnFacility, so
        /// the per-loan ratios add up to one.
        /// </summary>
        private decimal GetTotalFacilityLimitOverspend(byte year)
        {
            decimal totalOverSpend;

            totalOverSpend = 0m;
            foreach (var loan in Loans)
            {
                if (loan.Loan.MaximumFacility.GetValue().HasValue && (loan[year].GetClosingLoan() > loan.Loan.MaximumFacility.GetValue().Value))
                {
                    var overSpend = loan[year].GetClosingLoan() - loan.Loan.MaximumFacility.GetValue().Value;
                    totalOverSpend += overSpend;
                }
            }

            return totalOverSpend;
        }

        private decimal ApplyLoanToValueLimits(byte year, decimal totalCrossSubsidyRemaining, Dictionary<cLoanLTCF, decimal> crossSubsidyAvailable)
        {
            foreach (var loan in Loans)
            {
                totalCrossSubsidyRemaining = ApplyLoanToValueLimit(year, totalCrossSubsidyRemaining, crossSubsidyAvailable, loan);
            }
            return totalCrossSubsidyRemaining;
        }

        /// <summary>
        /// Works like ApplyLoanFacilityLimit, but measures overspend against the loan-to-value
        /// limit.
        /// </summary>
        private decimal ApplyLoanToValueLimit(byte year, decimal totalCrossSubsidyRemaining, Dictionary<cLoanLTCF, decimal> crossSubsidyAvailable, cLoanLTCF sourceLoan)
        {
            if (crossSubsidyAvailable.ContainsKey(sourceLoan) && crossSubsidyAvailable[sourceLoan] > 0m)
            {
                var totalOverSpend = GetAvailableLoanToValueOverspend(year);

                if (totalOverSpend > 0m)
                {
                    foreach (var loan in Loans)
                    {
                        totalCrossSubsidyRemaining = ApplyLoanToValueOverspend(year, totalCrossSubsidyRemaining, crossSubsidyAvailable, sourceLoan, totalOverSpend, loan);
                    }
                }
            }

            return totalCrossSubsidyRemaining;
        }

        /// <summary>
        /// Overspend turns the loan-to-value excess back into money by multiplying by that year's
        /// value. Example: value 1000, loan-to-value 0.9, limit 0.8, giving 100. The pot, ratio and
        /// scaling work as in the facility stage.
        /// </summary>
        private static decimal ApplyLoanToValueOverspend(byte year, decimal totalCrossSubsidyRemaining, Dictionary<cLoanLTCF, decimal> crossSubsidyAvailable, cLoanLTCF sourceLoan, decimal totalOverSpend, cLoanLTCF loan)
        {
            if (loan.Loan.MaximumLoanVal.GetValue().HasValue && (loan.Loan.LoanToValueSequence[year] > loan.Loan.MaximumLoanVal.GetValue().Value))
            {
                var overSpend = loan.Loan.ValueSequence[year] * (loan.Loan.LoanToValueSequence[year] - loan.Loan.MaximumLoanVal.GetValue().Value);
                var cashToApply = Math.Min(crossSubsidyAvailable[sourceLoan], overSpend);
                var ratio = overSpend.Divide(totalOverSpend);
                var applied = cashToApply * (ratio ?? 0m);

                loan[year].SetCrossSubsidy(loan[year].GetCrossSubsidy() + applied);

                crossSubsidyAvailable[sourceLoan] -= applied;
                totalCrossSubsidyRemaining -= applied;

                if (loan != sourceLoan)
                {
                    loan.RecalculateClose(year);
                }
            }
            return totalCrossSubsidyRemaining;
        }

        /// <summary>
        /// This total also skips loans whose loan-to-value sequence is null or too short for the
        /// year.
        /// </summary>
        private decimal GetAvailableLoanToValueOverspend(byte year)
        {
            decimal totalOverSpend;

            totalOverSpend = 0m;
            foreach (var loan in Loans)
            {
                if (loan.Loan.MaximumLoanVal.GetValue().HasValue && loan.Loan.LoanToValueSequence != null && loan.Loan.LoanToValueSequence.Count > year && (loan.Loan.LoanToValueSequence[year] > loan.Loan.MaximumLoanVal.GetValue().Value))
                {
                    var overSpend = loan.Loan.ValueSequence[year] * (loan.Loan.LoanToValueSequence[year] - loan.Loan.MaximumLoanVal.GetValue().Value);
                    totalOverSpend += overSpend;
                }
            }

            return totalOverSpend;
        }

        private decimal ApplyLoanToCostLimits(byte year, decimal totalCrossSubsidyRemaining, Dictionary<cLoanLTCF, decimal> crossSubsidyAvailable)
        {
            foreach (var loan in Loans)
            {
                totalCrossSubsidyRemaining = ApplyLoanToCostLimit(year, totalCrossSubsidyRemaining, crossSubsidyAvailable, loan);
            }
            return totalCrossSubsidyRemaining;
        }

        /// <summary>
        /// Works like ApplyLoanFacilityLimit, but measures overspend against the loan-to-cost
        /// limit.
        /// </summary>
        private decimal ApplyLoanToCostLimit(byte year, decimal totalCrossSubsidyRemaining, Dictionary<cLoanLTCF, decimal> crossSubsidyAvailable, cLoanLTCF sourceLoan)
        {
            if (crossSubsidyAvailable.ContainsKey(sourceLoan) && crossSubsidyAvailable[sourceLoan] > 0m)
            {
                var totalOverSpend = GetTotalLoanToCostOverspend(year);

                if (totalOverSpend > 0m)
                {
                    foreach (var loan in Loans)
                    {
                        totalCrossSubsidyRemaining = ApplyCrossSubsidyBasedOnLoanToCost(year, totalCrossSubsidyRemaining, crossSubsidyAvailable, sourceLoan, totalOverSpend, loan);
                    }
                }
            }

            return totalCrossSubsidyRemaining;
        }

        /// <summary>
        /// Same share-and-scale steps as the facility stage, with overspend taken from
        /// GetLoanToCostOverspend.
        /// </summary>
        private static decimal ApplyCrossSubsidyBasedOnLoanToCost(byte year, decimal totalCrossSubsidyRemaining, Dictionary<cLoanLTCF, decimal> crossSubsidyAvailable, cLoanLTCF sourceLoan, decimal totalOverSpend, cLoanLTCF loan)
        {
            if (loan.Loan.MaximumLoanCost.GetValue().HasValue && (loan.Loan.LoanToCostSequence[year] > loan.Loan.MaximumLoanCost.GetValue().Value))
            {
                var overSpend = GetLoanToCostOverspend(year, loan);
                var cashToApply = Math.Min(crossSubsidyAvailable[sourceLoan], overSpend);
                var ratio = overSpend.Divide(totalOverSpend);
                var applied = cashToApply * (ratio ?? 0m);

                loan[year].SetCrossSubsidy(loan[year].GetCrossSubsidy() + applied);

                crossSubsidyAvailable[sourceLoan] -= applied;
                totalCrossSubsidyRemaining -= applied;

                if (loan != sourceLoan)
                {
                    loan.RecalculateClose(year);
                }
            }
            return totalCrossSubsidyRemaining;
        }

        /// <summary>
        /// Skips loans with no loan-to-cost limit or no loan-to-cost sequence.
        /// </summary>
        private decimal GetTotalLoanToCostOverspend(byte year)
        {
            decimal totalOverSpend;

            totalOverSpend = 0m;
            foreach (var loan in Loans)
            {
                if (loan.Loan.MaximumLoanCost.GetValue().HasValue && loan.Loan.LoanToCostSequence != null && (loan.Loan.LoanToCostSequence[year] > loan.Loan.MaximumLoanCost.GetValue().Value))
                {
                    var overSpend = GetLoanToCostOverspend(year, loan);
                    totalOverSpend += overSpend;
                }
            }

            return totalOverSpend;
        }

        /// <summary>
        /// Turns the loan-to-cost excess into money by multiplying by that year's cost. Example:
        /// cost 2000, ratio 0.7, limit 0.6, giving 200. It reads MaximumLoanCost's value directly,
        /// so callers must first check that it has one.
        /// </summary>
        private static decimal GetLoanToCostOverspend(byte year, cLoanLTCF loan)
        {
            return loan.Loan.CostSequence[year] * (loan.Loan.LoanToCostSequence[year] - loan.Loan.MaximumLoanCost.GetValue().Value);
        }

        /// <summary>
        /// Each new scheme item is stamped with the year it stands for, so lookups by GetYear can
        /// find it.
        /// </summary>
        public override Interfaces.ILTCFItem CreateCashflowItem(cLTCFBase ltcf, byte year)
        {
            var item = new cLTCFItemScheme(ltcf, 5597);
            item.Year.SetValue(year);
            return item;
        }

        /// <summary>
        /// The scheme figure is the sum of each loan's own figure for the year.
        /// </summary>
        public override decimal GetLoanToPayOffBasedOnSales(byte year)
        {
            decimal loanToFree;

            loanToFree = 0m;
            foreach (var loan in Loans)
            {
                loanToFree += loan.GetLoanToPayOffBasedOnSales(year);
            }

            return loanToFree;
        }

        /// <summary>
        /// Unit PRA details are worked out first, so the loans have current figures to sum. The
        /// loop covers years 1 up to one below MAX_LTCF_YEARS.
        /// </summary>
        public override void CalculatePRA()
        {
            foreach (var unit in this.Appraisal.ValidUnits)
            {
                unit.CalculatePRADetails();
            }

            for (byte i = 1; i < Helper.MAX_LTCF_YEARS; i++)
            {
                CalculatePRA(i);
            }
        }

        /// <summary>
        /// Years with no scheme item are skipped. A loan with no item for the year adds 0.
        /// </summary>
        public void CalculatePRA(byte year)
        {
            cLTCFItemScheme item = this.InternalItems.FirstOrDefault(i => i.GetYear() == year) as cLTCFItemScheme;

            if (item == null)
            {
                return;
            }

            item.SetPRA(Loans.Sum(l => l[year] == null ? 0 : l[year].GetPRA()));
        }

        /// <summary>
        /// Makes Loans hold exactly one cLoanLTCF per loan source used by the valid units, each
        /// listing only its own units. Loans with no remaining units are removed. The work runs
        /// under a lock and inside a global begin/end update bracket. The finally block closes the
        /// bracket even on an early return or an exception.
        /// </summary>
        public void Update()
        {
            if (Loans == null)
            {
                return;
            }

            lock (this)
            {
                try
                {
                    DRABETRO.BL.Core.CalculatorBase.GlobalBeginUpdate();

                    var validLoans = new Dictionary<cLoan, List<Guid>>();
                    // A unit's loan source is found in three ways, in order: its own
                    // LongTermLoanSource; that source again after CalculateProductType; or the
                    // appraisal loan named "Other", matched case-insensitively. Units with none of
                    // these are left out.
                    foreach (var u in Appraisal.ValidUnits)
                    {
                        var ltls = u.LongTermLoanSource;
                        if (ltls == null)
                        {
                            u.CalculateProductType();
                            ltls = u.LongTermLoanSource;
                        }

                        if (ltls == null && Appraisal.Loans != null)
                        {
                            ltls = Appraisal.Loans.Where(l => l.Name.GetValue().IsEquivalentTo("Other", StringComparison.InvariantCultureIgnoreCase)).GetFirst();
                        }

                        if (ltls != null)
                        {
                            if (!validLoans.ContainsKey(ltls))
                            {
                                validLoans.Add(ltls, new List<Guid>());
                            }

                            // Matching is by reference to the cLoan, so two equal but separate
                            // cLoan objects get separate entries.
                            var loan = Loans.Where(l => ReferenceEquals(l.Loan, ltls)).GetFirst();
                            if (loan == null)
                            {
                                // A new loan copies the scheme's discount period and links the two
                                // values through BindOneWay before being added.
                                loan = new cLoanLTCF(Loans, 5597);
                                loan.DiscountPeriod.SetValue(this.DiscountPeriod.GetValue());
                                this.DiscountPeriod.Value.BindOneWay(() => loan.DiscountPeriod.Value.Value);
                                loan.SetLoan(ltls);
                                Loans.Add(loan);
                            }

                            // A failure for one unit is logged, and the loop moves on to the next
                            // unit.
                            try
                            {
                                if (!loan.Units.Where(ul => ul.Unit != null && ul.Unit == u).Any())
                                {
                                    var unitInfo = u.LTCF as cUnitLTCF;
                                    if (unitInfo != null)
                                    {
                                        loan.Units.Add(unitInfo);
                                    }
                                }

                                // The unit IDs recorded here are the ones kept in the cleanup
                                // below.
                                if (!validLoans[ltls].Contains(u.ID.GetValue()))
                                {
                                    validLoans[ltls].Add(u.ID.GetValue());
                                }
                            }
                            catch (Exception caughtEx)
                            {
                                LandscapeHelper.DebugOnlyBase.Break();
                                caughtEx.Writeline();
                            }
                        }
                    }

                    // Removal waits until the loop ends, so Loans is not changed while it is being
                    // enumerated.
                    var toRemove = new List<cLoanLTCF>();
                    foreach (var l in Loans)
                    {
                        if (l.Loan == null || !validLoans.ContainsKey(l.Loan))
                        {
                            toRemove.Add(l);
                        }
                        else
                        {
                            var invalidUnits = new List<cUnitLTCF>();
                            foreach (var ul in l.ValidUnits)
                            {
                                // A unit is dropped when it is null, has no unit or ID, or its ID
                                // was not recorded for this loan's source during the pass above.
                                if (ul == null || ul.Unit == null || (l.Loan != null && validLoans[l.Loan] == null) || (ul.Unit.ID == null || (l.Loan != null && !validLoans[l.Loan].Contains(ul.Unit.ID.GetValue()))))
                                {
                                    invalidUnits.Add(ul);
                                }
                            }

                            foreach (var ul in invalidUnits)
                            {
                                l.Units.Remove(ul);
                            }
                        }
                    }

                    foreach (var l in toRemove)
                    {
                        Loans.Remove(l);
                    }
                    return;
                }
                finally
                {
                    DRABETRO.BL.Core.CalculatorBase.GlobalEndUpdate();
                }
            }
        }

        [DependsOn(5269)]
        public void Rebuild()
        {
            RebuildLoanRepayments = !RebuildLoanRepayments;
        }

        /// <summary>
        /// Clears base state and sets ltYearStart to DateTime.MaxValue before resetting every loan.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            ltYearStart = DateTime.MaxValue;
            foreach (var loan in Loans)
            {
                loan.Reset();
            }
        }

        /// <summary>
        /// Works out one scheme year. If any loan has fewer items than the year, the method returns
        /// at once. Loans before it in the loop have by then already run RecalculateStartOfYear.
        /// The income figures are summed before SetGrossIncome adds them together. CrossSubsidise
        /// runs after every loan is closed and after receipts and capital value are set. It runs
        /// before the interest, repayment and cashflow totals, so those totals include the
        /// cross-subsidy.
        /// </summary>
        public void RecalculateYear(byte year)
        {
            foreach (var loan in Loans)
            {
                if (loan.InternalItems.Count < year)
                {
                    return;
                }

                loan.RecalculateStartOfYear(year);
            }

            // A missing item makes the cashflow resize once. If the item is still missing, the
            // year is given up.
            cLTCFItemScheme item = this[year] as cLTCFItemScheme;
            if (item == null)
            {
                EnsureCashflowHasCorrectNumberOfYears();
                item = this[year] as cLTCFItemScheme;

                if (item == null)
                {
                    LandscapeHelper.DebugOnlyBase.Break();
                    return;
                }
            }

            // Start of year
            SetCashflowYear(item, year);
            SetOpeningLoan(item, year);
            SetStartingBalance(item, year);
            SetHandovers(item, year);

            // During year
            SetGrossResidentialRent(item, year);
            SetGrossCommercialRent(item, year);
            SetTotalServiceCharges(item, year);
            SetGroundRents(item, year);
            SetOtherIncome(item, year);
            SetVoids(item, year);
            SetGrossIncome(item, year);
            SetManagingAgent(item, year);
            SetRSLManagement(item, year);
            SetMaintenence(item, year);
            SetServicesCost(item, year);
            SetReinstatementCost(item, year);
            SetAnotherAllowance(item, year);
            SetMajorRepairs(item, year);
            SetTotalAllowances(item, year);
            SetNetRent(item, year);
            SetMonthlyInterestRate(item, year);

            foreach (var loan in Loans)
            {
                loan.RecalculateDuringYear(year);
            }

            // End of year
            foreach (var loan in Loans)
            {
                loan.RecalculateEndOfYear(year);
            }

            // Close of year
            foreach (var loan in Loans)
            {
                loan.RecalculateClose(year);
            }

            SetOtherCapitalReceipts(item, year);
            SetSalesReceipts(item, year);
            SetStaircasingReceipts(item, year);
            SetGroundRentSalesReceipts(item, year);
            SetSetAside(item, year);
            SetReceipts(item, year);
            SetCapitalValue(item, year);

            // A failure in cross-subsidy is logged, and the year carries on with whatever that
            // step had already changed.
            try
            {
                CrossSubsidise(item, year);
            }
            catch (Exception caughtEx)
            {
                Helper.WriteToLog(() => caughtEx.ToString());
                LandscapeHelper.DebugOnlyBase.Break(caughtEx);
            }

            SetInterestOnBalance(item, year);
            SetInterestAndCapitalLoanRepayment(item, year);
            SetTotalIncome(item, year);
            SetLoanRepaymentTotal(item, year);
            SetClosingLoan(item, year);

            // Loan yields and break-even are worked out after cross-subsidy, so they see the final
            // loan figures.
            foreach (var loan in Loans)
            {
                loan.RecalculateYields(year);
                loan.CalculateRevenueFirstExceedsCosts();
            }

            SetCashflow(item, year);
            SetCumulativeBalance(item, year); // Lovely long chain so easier as concrete calls
            SetNetRentReceiptsAndInterest(item, year);
            SetDeficit(item, year);
            SetCumulativeDeficit(item, year);

            // Yields
            SetGrossYieldOverMarketValue(item, year);
            SetGrossYieldOverTSC(item, year);
            SetGrossYieldOverAcquisition(item, year);
            SetNetYieldOverMarketValue(item, year);
            SetNetYieldOverTSC(item, year);
            SetNetYieldOverAcquisition(item, year);

            // These item-level figures read the totals set above, so they come last.
            item.CalculateMaximumLoan();
            item.CalculateHasBrokeEven();
            item.CalculateInterestCover();
            item.CalculateTotalExpenditure();

            SetRollingNpv(item, year);
        }

        /// <summary>
        /// Update runs first if Loans is empty. If it is still empty, only Reset runs. Otherwise
        /// Update, Reset and every year from 1 to YEARS inclusive run in turn, followed by the
        /// appraisal-level summaries. An OverflowException ends the run without logging, while
        /// other exceptions are logged. OnRecalculateEvent fires in every case.
        /// </summary>
        public override void Recalculate()
        {
            try
            {
                base.Recalculate();

                this.Name.SetValue(Appraisal.SchemeName);

                if (Loans.Count == 0)
                {
                    Update();
                }

                if (Loans.Count == 0)
                {
                    Reset();
                }
                else
                {
                    Update();
                    this.Reset();
                    for (byte i = 1; i <= YEARS; i++)
                    {
                        RecalculateYear(i);
                    }
                }

                // This year then picks the cumulative-surplus item in
                // CalculateMaxAnnualDeficitYear.
                CumulativeSurplusYear = DiscountPeriod.GetValue();

                Appraisal.CumulativeSurplusYear.SetValue(CumulativeSurplusYear);

                Appraisal.CalculateCapNetRevenueDeficit();
                byte year = 0;
                Appraisal.PeakLoan.SetValue(this.GetPeakLoan(out year));
                Appraisal.PeakLoanYear.SetValue(year);

                CalculateMaxAnnualDeficitYear();
                CalculateRevenueFirstExceedsCosts();
                Appraisal.CalculateRevenueFirstExceedsCosts();
                (Appraisal as cBusinessAppraisal).CalculateIRR();
                // CalculateTotalInterest writes Appraisal.LongTermInterest, which
                // CalculateMinInterestCoverYear reads next. Those two calls must stay in this
                // order.
                CalculateTotalInterest();
                CalculateTotalSetAside();
                CalculateMinInterestCoverYear();
                Appraisal.CalculateLoanRepaymentDate();
                Appraisal.CalculateLoanRepaidBy();
                Appraisal.CalculateTargetInterestCoverFirstMetYear();
                Appraisal.CalculateCumulativeBreakevenData();
                Appraisal.CalculateLastCumulativeBreakevenDate();
                Appraisal.CalculateYear1NetIncome();
                CalculatePRA();
                Appraisal.CalculateYear1GrossRent();
                Appraisal.CalculateYear1GrossRentResidential();
                Appraisal.CalculateYear1GrossRentCommercial();

                // A scheme inside a consolidation asks its parent to recalculate the combined
                // cashflow once its own figures are final.
                if (Appraisal.IsPartOfConsolidation)
                {
                    var ourParent = Appraisal.ParentElement as cConsolidation;
                    if (ourParent != null)
                    {
                        ourParent.TriggerLTCFCalculation();
                    }
                }

                return;
            }
            catch (OverflowException)
            {
                return;
            }
            catch (Exception caughtEx)
            {
                Helper.WriteToLog(() => caughtEx.ToString());
                LandscapeHelper.DebugOnlyBase.Break(caughtEx);
                return;
            }
            finally
            {
                OnRecalculateEvent();
            }
        }

        /// <summary>
        /// Goes through the items in order. The first item gives the year-1 cover. The item whose
        /// year equals the appraisal's discount period gives the end-of-scheme cover, unless that
        /// cover is 100000 or more. Years up to the discount period that meet the target are
        /// counted, along with the lowest cover and its year. With no long-term interest, all of
        /// these are cleared instead.
        /// </summary>
        protected void CalculateMinInterestCoverYear()
        {
            decimal minValue = decimal.MaxValue;
            int minYear = 0;
            decimal? minYearVal = null;
            decimal? interestCoverAtEndOfScheme = null;
            decimal? interestCoverAtYear1 = null;
            int interestCoverIsMetYears = 0;
            var isFirst = true;
            foreach (var item in InternalItems)
            {
                var value = item.GetInterestCover();

                if (isFirst)
                {
                    isFirst = false;
                    interestCoverAtYear1 = value;
                }

                if (value != null && value.Value < 100000 && item.GetYear() == Appraisal.DiscountPeriod.GetValue())
                {
                    interestCoverAtEndOfScheme = value;
                }

                // Lifted nullable comparison: a null cover or a null target counts as not met.
                if (item.GetYear() <= Appraisal.DiscountPeriod.GetValue() && value >= Appraisal.TargetInterestCover.GetValue())
                {
                    interestCoverIsMetYears++;
                }

                if (value != null && value < minValue)
                {
                    minValue = value.Value;
                    minYear = item.GetYear();
                    minYearVal = minValue;
                }
            }

            if ((decimal)this.Appraisal.LongTermInterest != decimal.Zero)
            {
                Appraisal.MinInterestCoverYear.SetValue(minYear);
                Appraisal.MinInterestCover.SetValue(minYearVal);
                Appraisal.InterestCoverAtYear1.SetValue(interestCoverAtYear1);
                Appraisal.InterestCoverAtEndOfScheme.SetValue(interestCoverAtEndOfScheme);
                Appraisal.YearsInterestCoverIsMet.SetValue(interestCoverIsMetYears);
            }
            else
            {
                Appraisal.MinInterestCoverYear.SetValue(0);
                Appraisal.MinInterestCover.SetValue(null);
                Appraisal.InterestCoverAtYear1.SetValue(null);
                Appraisal.InterestCoverAtEndOfScheme.SetValue(null);
                Appraisal.YearsInterestCoverIsMet.SetValue(0);
            }
        }

        /// <summary>
        /// For each item, takes the larger of the deficit and the negated net rent receipts and
        /// interest. Example: deficit 0, net rent receipts and interest -500, giving 500. The
        /// highest value, its year and its date are stored. If there are no items, the result stays
        /// at decimal.MinValue and the outputs are cleared.
        /// </summary>
        protected void CalculateMaxAnnualDeficitYear()
        {
            decimal result = decimal.MinValue;
            DateTime? deficitDate = null;
            DateTime? firstSurplus = null;
            int schemeYear = 0;
            foreach (var item in InternalItems)
            {
                decimal deficitOrNetRent = Math.Max(item.GetDeficit(), -item.GetNetRentReceiptsAndInterest());

                if (deficitOrNetRent > result)
                {
                    result = deficitOrNetRent;
                    schemeYear = item.GetYear();
                    deficitDate = item.GetCashflowYear();
                }

                if (item.GetNetRentReceiptsAndInterest() > 0 && firstSurplus == null)
                {
                    firstSurplus = item.GetCashflowYear();
                }
            }

            if (result > decimal.MinValue)
            {
                Appraisal.MaxAnnualDeficitYear.SetValue(schemeYear);
                Appraisal.MaxAnnualDeficitDate.SetValue(deficitDate);
                Appraisal.MaxAnnualDeficit.SetValue(result);
            }
            else
            {
                Appraisal.MaxAnnualDeficitYear.SetValue(null);
                Appraisal.MaxAnnualDeficitDate.SetValue(null);
                Appraisal.MaxAnnualDeficit.SetValue(0);
            }

            int cumulativeSurplusYear = 0;

            foreach (var item in InternalItems)
            {
                if (item.GetCumulativeBalance() >= 0)
                {
                    break;
                }
                else
                {
                    cumulativeSurplusYear++;
                }
            }

            // The cumulative surplus is read only when the year is positive and within
            // InternalItems. Otherwise it is 0.
            CumulativeSurplus = CumulativeSurplusYear != null &&
                                InternalItems.Count > CumulativeSurplusYear &&
                                CumulativeSurplusYear > 0
                                    ? this[(int)CumulativeSurplusYear].GetCumulativeSurplus()
                                    : 0;

            Appraisal.CumulativeSurplus.SetValue(CumulativeSurplus);
            Appraisal.CumulativeSurplusYear.SetValue(CumulativeSurplusYear);
        }

        /// <summary>
        /// No valid units gives no IRR. A single unit reuses that unit's IRR at scheme handover.
        /// Several units get a pooled IRR that includes asset value. Each loan then works out its
        /// own.
        /// </summary>
        public override void CalculateIRR()
        {
            if (Appraisal.ValidUnits.Count() == 0)
            {
                this.IRR = null;
            }
            else if (Appraisal.ValidUnits.Count() == 1)
            {
                this.IRR = Appraisal.ValidUnits.First().UnitIRRAtSchemeHandover.GetValue();
            }
            else
            {
                this.IRR = this.CalculateIRR(null, true);
            }

            foreach (var cflLoan in Loans)
            {
                cflLoan.CalculateIRR();
            }
        }


        /// <summary>
        /// Merges every valid unit into one dated cashflow, scaled by SafeUnits. It includes net
        /// rents up to the NPV end date, shifted by 30 days when tenants pay at the end of the
        /// month. It also includes the opening loan as an outflow at handover, capital receipts
        /// before the end date, and optionally an asset value. The IRR is measured from the first
        /// handover date. Results outside plus or minus MaxIRR, and any exception, give null.
        /// </summary>
        public decimal? CalculateIRR(int? years, bool includeAssetValue)
        {
            if (Appraisal.ValidUnits.Count() == 0)
            {
                return null;
            }

            try
            {
                var cashflows = new FinancialCalculations.Cashflow();
                foreach (var block in Appraisal.ValidUnits)
                {
                    cashflows.Merge(block.NetRentList, block.GetNPVEndDate(years), block.SafeUnits, Appraisal.TennantPaysAtEndOfMonth ? (TimeSpan?)new TimeSpan(30, 0, 0, 0) : null);
                    cashflows.AddFlow(block.HandoverDate.GetValue(), -block.AllocatedOpeningLoanIncSales * block.SafeUnits);

                    if (block.CapitalReceiptList != null)
                    {
                        foreach (var item in block.CapitalReceiptList)
                        {
                            // Reading stops at the first receipt on or after the end date. Later
                            // entries in the list are not looked at.
                            if (item.Key >= block.GetNPVEndDate(years))
                            {
                                break;
                            }

                            if (item.Value != 0)
                            {
                                cashflows.AddFlow(item.Key, item.Value * block.SafeUnits);
                            }
                        }
                    }

                    int numberOfMonthsToAdd = 0;

                    if (includeAssetValue)
                    {
                        var yearsToUse = years ?? block.DiscountPeriod.GetValue();
                        // The asset value is booked the day before handover plus the chosen number
                        // of years. A date that falls in year 1 gives a null result for the whole
                        // IRR.
                        DateTime date = block.HandoverDate.GetValue().AddYears(yearsToUse).AddMonths(numberOfMonthsToAdd);

                        if (date.Year == 1)
                        {
                            return null;
                        }

                        decimal assetValue;

                        // The year-1 asset value is inflated over the same number of years, then
                        // the residual value is added.
                        assetValue = block.Appraisal.Inflate(block.AssetValueAtYear1.GetValue() ?? 0, block.AssetValueInflationRate.GetValue(), (short)yearsToUse);
                        assetValue += block.ResidualValue.GetValue();

                        cashflows.AddFlow(date.AddDays(-1), assetValue * block.SafeUnits);
                    }
                }

                decimal? result = cashflows.IRR(Appraisal.FirstHandoverDate.GetValue(), null);

                if (result > cBusinessAppraisal.MaxIRR || result < -cBusinessAppraisal.MaxIRR)
                {
                    return null;
                }

                return result;
            }
            catch (Exception caughtEx)
            {
                LandscapeHelper.DebugOnlyBase.Break();
                caughtEx.Writeline();
                return null;
            }
        }

        /// <summary>
        /// A loan counts towards handovers and initial sales only once its own cashflow year, its
        /// ltYearStart plus year-1 years, has been reached by this scheme item's cashflow year. A
        /// loan whose cashflow starts later than the scheme's adds nothing in the early scheme
        /// years.
        /// </summary>
        private void SetHandovers(cLTCFItemScheme item, byte year)
        {
            decimal handover;
            decimal totalInitialSale;

            handover = 0m;
            totalInitialSale = 0m;
            foreach (var loan in this.Loans)
            {
                cLTCFItemLoan loanItem = loan[year] as cLTCFItemLoan;
                if (loanItem != null)
                {
                    var cashflowDate = loan.ltYearStart;
                    cashflowDate = cashflowDate.AddYears(year - 1);
                    if (cashflowDate <= item.CashflowYear.GetValue())
                    {
                        handover += loanItem.HandoverFromDevCashflow.GetValue();
                        totalInitialSale += loanItem.TotalInitialSale.GetValue();
                    }
                }
            }

            item.HandoverFromDevCashflow.SetValue(handover);
            item.TotalInitialSale.SetValue(totalInitialSale);
        }

        /// <summary>
        /// This and the similar sum methods below add one field over the loan items. Items that are
        /// not cLTCFItemLoan are skipped, so they add nothing.
        /// </summary>
        private void SetGrossResidentialRent(cLTCFItemScheme item, byte year)
        {
            decimal value = 0m;

            foreach (var loan in Loans)
            {
                cLTCFItemLoan l = loan[year] as cLTCFItemLoan;
                if (l != null)
                {
                    value += l.GrossResidentialRent.GetValue();
                }
            }
            item.GrossResidentialRent.SetValue(value);
        }

        private void SetGrossCommercialRent(cLTCFItemScheme item, byte year)
        {
            decimal value = 0m;

            foreach (var loan in Loans)
            {
                cLTCFItemLoan l = loan[year] as cLTCFItemLoan;
                if (l != null)
                {
                    value += l.GrossCommercialRent.GetValue();
                }
            }

            item.GrossCommercialRent.SetValue(value);
        }

        private void SetTotalServiceCharges(cLTCFItemScheme item, byte year)
        {
            decimal value = 0m;

            foreach (var loan in Loans)
            {
                cLTCFItemLoan l = loan[year] as cLTCFItemLoan;
                if (l != null)
                {
                    value += l.TotalServiceCharges.GetValue();
                }
            }
            item.TotalServiceCharges.SetValue(value);
        }

        private void SetGroundRents(cLTCFItemScheme item, byte year)
        {
            decimal value = 0m;

            foreach (var loan in Loans)
            {
                cLTCFItemLoan l = loan[year] as cLTCFItemLoan;
                if (l != null)
                {
                    value += l.GroundRents.GetValue();
                }
            }
            item.GroundRents.SetValue(value);
        }

        private void SetOtherIncome(cLTCFItemScheme item, byte year)
        {
            decimal value = 0m;

            foreach (var loan in Loans)
            {
                cLTCFItemLoan l = loan[year] as cLTCFItemLoan;
                if (l != null)
                {
                    value += l.OtherIncome.GetValue();
                }
            }
            item.OtherIncome.SetValue(value);
        }

        private void SetVoids(cLTCFItemScheme item, byte year)
        {
            decimal value = 0m;

            foreach (var loan in Loans)
            {
                cLTCFItemLoan l = loan[year] as cLTCFItemLoan;
                if (l != null)
                {
                    value += l.Voids.GetValue();
                }
            }
            item.Voids.SetValue(value);
        }

        /// <summary>
        /// Voids is added, not subtracted, so the sign it has on the loan items decides its effect.
        /// </summary>
        private void SetGrossIncome(cLTCFItemScheme item, byte year)
        {
            decimal value = item.GrossResidentialRent.GetValue() + item.GrossCommercialRent.GetValue() + item.TotalServiceCharges.GetValue()
                + item.GroundRents.GetValue() + item.OtherIncome.GetValue() + item.Voids.GetValue();
            item.GrossIncome.SetValue(value);
        }

        private void SetManagingAgent(cLTCFItemScheme item, byte year)
        {
            decimal value = 0m;

            foreach (var loan in Loans)
            {
                cLTCFItemLoan l = loan[year] as cLTCFItemLoan;
                if (l != null)
                {
                    value += l.ManagingAgent.GetValue();
                }
            }
            item.ManagingAgent.SetValue(value);
        }

        private void SetRSLManagement(cLTCFItemScheme item, byte year)
        {
            decimal value = 0m;

            foreach (var loan in Loans)
            {
                cLTCFItemLoan l = loan[year] as cLTCFItemLoan;
                if (l != null)
                {
                    value += l.RSLManagement.GetValue();
                }
            }
            item.RSLManagement.SetValue(value);
        }

        private void SetMaintenence(cLTCFItemScheme item, byte year)
        {
            decimal value = 0m;

            foreach (var loan in Loans)
            {
                cLTCFItemLoan l = loan[year] as cLTCFItemLoan;
                if (l != null)
                {
                    value += l.Maintenence.GetValue();
                }
            }
            item.Maintenence.SetValue(value);
        }

        private void SetServicesCost(cLTCFItemScheme item, byte year)
        {
            decimal value = 0m;

            foreach (var loan in Loans)
            {
                cLTCFItemLoan l = loan[year] as cLTCFItemLoan;
                if (l != null)
                {
                    value += l.ServicesCost.GetValue();
                }
            }
            item.ServicesCost.SetValue(value);
        }

        private void SetReinstatementCost(cLTCFItemScheme item, byte year)
        {
            decimal value = 0m;

            foreach (var loan in Loans)
            {
                cLTCFItemLoan l = loan[year] as cLTCFItemLoan;
                if (l != null)
                {
                    value += l.ReinstatementCost.GetValue();
                }
            }
            item.ReinstatementCost.SetValue(value);
        }

        private void SetAnotherAllowance(cLTCFItemScheme item, byte year)
        {
            decimal value = 0m;

            foreach (var loan in Loans)
            {
                cLTCFItemLoan l = loan[year] as cLTCFItemLoan;
                if (l != null)
                {
                    value += l.AnotherAllowance.GetValue();
                }
            }
            item.AnotherAllowance.SetValue(value);
        }

        private void SetMajorRepairs(cLTCFItemScheme item, byte year)
        {
            decimal value = 0m;

            foreach (var loan in Loans)
            {
                cLTCFItemLoan l = loan[year] as cLTCFItemLoan;
                if (l != null)
                {
                    value += l.MajorRepairs.GetValue();
                }
            }
            item.MajorRepairs.SetValue(value);
        }

        /// <summary>
        /// Uses the appraisal's effective annual rate for the year, turned into a monthly rate.
        /// </summary>
        private void SetMonthlyInterestRate(cLTCFItemScheme item, byte year)
        {
            var interestRate = Appraisal.GetEffectiveInterestRate(year);
            item.MonthlyInterestRate.SetValue(FinancialCalculations.Cashflow.GetMonthlyRate(interestRate));
        }

        /// <summary>
        /// The test counts year-1 month-1 sales against the loan. Example: opening 0, handover
        /// 1000, month-1 sales 1000 gives 0, below 1, so everything is set to zero. Otherwise
        /// interest and capital repayment are summed across loans. Interest and
        /// InterestBeforeCrossSubsidy get the same total.
        /// </summary>
        internal void SetInterestAndCapitalLoanRepayment(cLTCFItemBase item, byte year)
        {
            // If we're paying full CSB then we don't have loan in this year so no point doing calcs. This gets around a decimal error being created with annuity
            if (item.OpeningLoan.GetValue() + item.HandoverFromDevCashflow.GetValue() - (year == 1 ? item.GetMonth1Sales() : 0m) < 1m)
            {
                item.Interest.SetValue(0m);
                item.InterestBeforeCrossSubsidy.SetValue(0m);
                item.CapitalLoanRepayment.SetValue(0m);
                return;
            }

            decimal totalInterest;
            decimal totalCapitalRepayment;

            totalInterest = 0m;
            totalCapitalRepayment = 0m;
            foreach (var loan in this.Loans)
            {
                totalInterest += loan[year].GetLongTermInterest();
                totalCapitalRepayment += loan[year].GetCapitalLoanRepayment();
            }

            item.CapitalLoanRepayment.SetValue(totalCapitalRepayment);
            item.Interest.SetValue(totalInterest);
            item.InterestBeforeCrossSubsidy.SetValue(totalInterest);
        }

        /// <summary>
        /// Adds up appraisal capital receipts that fall in this scheme year. A missing year counts
        /// as year 1. A year below 1 is cleared on the receipt itself and also counts as 1. A year
        /// above MAX_LTCF_YEARS is read as a calendar year and made relative to the long-term
        /// cashflow start. With no receipt list, the item's value is left as it was.
        /// </summary>
        private void SetOtherCapitalReceipts(cLTCFItemScheme item, byte year)
        {
            decimal sum;

            sum = 0m;
            if (Appraisal.CapitalReceiptList == null)
            {
                return;
            }

            // ToArray takes a snapshot, so setting YearOfReceipt inside the loop does not change
            // the sequence being read.
            foreach (var ea in Appraisal.CapitalReceiptList.ToArray())
            {
                int yr = ea.YearOfReceipt.GetValue() ?? 1;
                if (yr < 1)
                {
                    ea.YearOfReceipt.SetValue(null);
                    yr = 1;
                }

                if (yr > Helper.MAX_LTCF_YEARS) // Then we have a caldendar year not a scheme year
                {
                    yr -= Appraisal.LongTermCashflowStart.GetValue().Year;
                }

                if (yr >= 0 && yr <= Helper.MAX_LTCF_YEARS && yr == year)
                {
                    sum += ea.AmountReceived.GetValue().GetValueOrDefault();
                }
            }

            item.OtherCapitalReceipts.SetValue(sum);
        }

        private void SetSalesReceipts(cLTCFItemScheme item, byte year)
        {
            if (item == null)
            {
                return;
            }

            decimal salesReceipts = 0m;
            foreach (var loan in this.Loans)
            {
                ILTCFItemClassic loanItem = loan[year];
                if (loanItem != null)
                {
                    salesReceipts += loanItem.GetSalesReceipts();
                }
            }
            item.SalesReceipts.SetValue(salesReceipts);
        }

        private void SetStaircasingReceipts(cLTCFItemScheme item, byte year)
        {
            if (item == null)
            {
                return;
            }

            decimal staircasingReceipts = 0m;
            foreach (var loan in this.Loans)
            {
                ILTCFItemClassic loanItem = loan[year];
                if (loanItem != null)
                {
                    staircasingReceipts += loanItem.GetStaircasingReceipts();
                }
            }
            item.StaircasingReceipts.SetValue(staircasingReceipts);
        }

        private void SetGroundRentSalesReceipts(cLTCFItemScheme item, byte year)
        {
            if (item == null)
            {
                return;
            }

            decimal groundRentSalesReceipt = 0m;
            foreach (var loan in this.Loans)
            {
                ILTCFItemClassic loanItem = loan[year];
                if (loanItem != null)
                {
                    groundRentSalesReceipt += loanItem.GetGroundRentSalesReceipts();
                }
            }
            item.GroundRentSalesReceipts.SetValue(groundRentSalesReceipt);
        }

        private void SetSetAside(cLTCFItemScheme item, byte year)
        {
            if (item == null)
            {
                return;
            }

            decimal setAside = 0m;
            foreach (var loan in this.Loans)
            {
                cLTCFItemLoan l = loan[year] as cLTCFItemLoan;
                if (l != null)
                {
                    setAside += l.SetAsideReceipts.GetValue();
                }
            }
            item.SetAsideReceipts.SetValue(setAside);
        }

        private void SetCapitalValue(cLTCFItemScheme item, byte year)
        {
            if (item == null)
            {
                return;
            }

            decimal capitalValue = 0m;
            foreach (var loan in this.Loans)
            {
                cLTCFItemLoan l = loan[year] as cLTCFItemLoan;
                if (l != null)
                {
                    capitalValue += l.CapitalValue.GetValue();
                }
            }
            item.CapitalValue.SetValue(capitalValue);
        }

        private void SetInterestOnBalance(cLTCFItemScheme item, byte year)
        {
            if (item == null)
            {
                return;
            }

            decimal interestOnBalance = 0m;
            foreach (var loan in this.Loans)
            {
                cLTCFItemLoan l = loan[year] as cLTCFItemLoan;
                if (l != null)
                {
                    interestOnBalance += l.InterestOnBalance.GetValue();
                }
            }
            item.InterestOnBalance.SetValue(interestOnBalance);
        }

        /// <summary>
        /// Gross income is divided by the sum of the loans' GrossYieldOverMarketValue. A null from
        /// Divide becomes 0.
        /// </summary>
        private void SetGrossYieldOverMarketValue(cLTCFItemScheme item, byte year)
        {
            if (item == null)
            {
                return;
            }

            decimal totalGrossYieldOverMarketValue;

            totalGrossYieldOverMarketValue = 0m;
            foreach (var loan in Loans)
            {
                cLTCFItemLoan l = loan[year] as cLTCFItemLoan;

                if (l != null)
                {
                    totalGrossYieldOverMarketValue += l.GrossYieldOverMarketValue.GetValue();
                }
            }
            item.GrossYieldOverMarketValue.SetValue(item.GrossIncome.GetValue().Divide(totalGrossYieldOverMarketValue).GetValueOrDefault());
        }

        private void SetGrossYieldOverTSC(cLTCFItemScheme item, byte year)
        {
            if (item == null)
            {
                return;
            }

            item.GrossYieldOverTSC.SetValue(item.GrossIncome.GetValue().Divide(this.Appraisal.TotalSchemeCost.GetValue()).GetValueOrDefault());
        }

        private void SetGrossYieldOverAcquisition(cLTCFItemScheme item, byte year)
        {
            if (item == null)
            {
                return;
            }

            item.GrossYieldOverAcquisition.SetValue(item.GrossIncome.GetValue().Divide(this.Appraisal.TotalAcqCost.GetValue()).GetValueOrDefault());
        }

        private void SetNetYieldOverMarketValue(cLTCFItemScheme item, byte year)
        {
            if (item == null)
            {
                return;
            }

            decimal totalNetYieldOverMarketValue;

            totalNetYieldOverMarketValue = 0m;
            foreach (var loan in Loans)
            {
                cLTCFItemLoan l = loan[year] as cLTCFItemLoan;

                if (l != null)
                {
                    totalNetYieldOverMarketValue += l.NetYieldOverMarketValue.GetValue();
                }
            }
            // Same shape as the gross version, with net rent over the loans' summed
            // NetYieldOverMarketValue.
            item.NetYieldOverMarketValue.SetValue(item.NetRent.GetValue().Divide(totalNetYieldOverMarketValue).GetValueOrDefault());
        }

        private void SetNetYieldOverTSC(cLTCFItemScheme item, byte year)
        {
            if (item == null)
            {
                return;
            }

            item.NetYieldOverTSC.SetValue(item.NetRent.GetValue().Divide(this.Appraisal.TotalSchemeCost.GetValue()).GetValueOrDefault());
        }

        private void SetNetYieldOverAcquisition(cLTCFItemScheme item, byte year)
        {
            if (item == null)
            {
                return;
            }

            item.NetYieldOverAcquisition.SetValue(item.NetRent.GetValue().Divide(this.Appraisal.TotalAcqCost.GetValue()).GetValueOrDefault());
        }

        /// <summary>
        /// Adds each unit's rolling NPV for the year, scaled by its SafeUnits.
        /// </summary>
        private void SetRollingNpv(cLTCFItemScheme item, byte year)
        {
            if (item == null)
            {
                return;
            }

            decimal total = Appraisal.ValidUnits.Sum(unit => unit.SafeUnits * unit.GetRollingNPVRentReceiptsAndAssetsExcludingAssetValueAtFirstHandover(year));

            item.SetRollingNPV(total);
        }

        internal void SetLoanRepaymentTotal(cLTCFItemBase item, byte year)
        {
            if (item == null)
            {
                return;
            }

            decimal loanRepaymentTotal = 0m;
            foreach (var loan in this.Loans)
            {
                cLTCFItemLoan loanItem = loan[year] as cLTCFItemLoan;
                if (loanItem != null)
                {
                    loanRepaymentTotal += loanItem.LoanRepaymentTotal.GetValue();
                }
            }
            item.LoanRepaymentTotal.SetValue(loanRepaymentTotal);
        }

        /// <summary>
        /// Adds up loan cashflows for the year and splits the result. Example: a total of -300
        /// gives deficit 300 and surplus 0, and a total of 200 gives deficit 0 and surplus 200.
        /// </summary>
        internal void SetDeficit(cLTCFItemBase item, byte year)
        {
            if (item == null)
            {
                return;
            }

            decimal totalCashflow;

            totalCashflow = 0m;
            foreach (var loan in Loans)
            {
                totalCashflow += loan[year].GetCashflow();
            }

            item.Deficit.SetValue(-Math.Min(totalCashflow, 0m));
            item.Surplus.SetValue(Math.Max(totalCashflow, 0m));
        }

        /// <summary>
        /// Adds long-term interest over the first N items, where N is the longest discount period
        /// among valid units. InternalItems must hold at least that many items. The result is also
        /// written to Appraisal.LongTermInterest.
        /// </summary>
        protected void CalculateTotalInterest()
        {
            if (this.Appraisal.ValidUnits.Count() == 0m)
            {
                this.TotalInterest = 0m;
            }
            else
            {
                decimal interest;

                interest = 0m;
                int longestPeriod = Appraisal.ValidUnits.Max(u => u.DiscountPeriod.GetValue());
                // We want to avoid anything that ran out of cashflows and will have booleans set, so just concat it!
                for (byte i = 0; i < longestPeriod; i++)
                {
                    ILTCFItemClassic item = this.InternalItems[i];
                    if (item != null)
                    {
                        interest += item.GetLongTermInterest();
                    }
                }

                this.TotalInterest = interest;
            }

            Appraisal.LongTermInterest.SetValue(TotalInterest);
        }

        /// <summary>
        /// Uses the same N-item window as CalculateTotalInterest, here adding up set-aside
        /// receipts.
        /// </summary>
        protected void CalculateTotalSetAside()
        {
            if (this.Appraisal.ValidUnits.Count() == 0)
            {
                TotalSetAside.SetValue(decimal.Zero);
            }
            else
            {
                decimal setAsideTotal;

                setAsideTotal = 0m;
                int longestPeriod = Appraisal.ValidUnits.Max(u => u.DiscountPeriod.GetValue());
                // We want to avoid anything that ran out of cashflows and will have booleans set, so just concat it!
                for (byte i = 0; i < longestPeriod; i++)
                {
                    ILTCFItemClassic item = this.InternalItems[i];
                    if (item != null)
                    {
                        setAsideTotal += item.GetSetAsideReceipts();
                    }
                }

                TotalSetAside.SetValue(setAsideTotal);
            }
        }
    }
}
