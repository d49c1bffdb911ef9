/*
 * Builds one unit type's monthly combined cashflow and the results read from it. CalculateCashflow
 * refreshes validity, creates or tops up the unit's CombinedCashflow, and aligns subsidy sources
 * across three cashflows: the appraisal's, the long-term loan source's and the unit's own. It then
 * spreads costs and subsidy around the handover month and walks every year, quarter and month in
 * order. Running balances are held in locals and passed from each month's closing figures to the
 * next month's opening ones. The derived results, the balance check and the development interest
 * total are worked out only after that walk.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Interfaces;
using LandscapeHelper;
using ProValCashflow;
using DRABETRO.BL.Core;

namespace ProValLS.BusinessRules
{
	public partial class cUnitType : cPreviewUnitType,
		DRABETRO.BL.Core.IPhasable, DRABETRO.BL.Core.IWarningSource, ProValCashflow.IHasCashflow,
		System.IComparable, System.IComparable<cUnitType>, Interfaces.IHandoverOffset
	{
		/// <summary>
		/// Stops early, leaving the cashflow as it was, when the combined cashflow is turned off or
		/// the unit is invalid. If the appraisal has no cashflow start date, it stops after adding
		/// the missing years.
		/// </summary>
		public void CalculateCashflow()
		{
			Tracer.TraceCall(this);

			if(!Appraisal.ShowCombinedCashflow)
				return;

			// IsValid is recalculated here so the check below reads the current state.
			CalculateIsValid();
			if(!IsValid)
				return;

			// Runs only the first time; later calls reuse the same CombinedCashflow object.
			if(Cashflow == null)
			{
				// DevelopmentCostsOccurAtStartOfMonth is set on the cashflow only in this creation
				// block, so an existing cashflow keeps the value it was given then.
				Cashflow = new CombinedCashflow((int)Appraisal.FinancialYearStartMonth);
				Cashflow.FirstHandover = Appraisal.FirstHandoverDate;
				Cashflow.DevelopmentCostsOccurAtStartOfMonth = Appraisal.DevelopmentCostsOccurAtStartOfMonth.GetValue();
			}
			// hold a reference to the latest version of this particular datum
			Cashflow.FirstHandover = Appraisal.FirstHandoverDate;
			// The loan source is worked out lazily, and its cashflow must exist before
			// SyncSubsidySourcesWithCashflow and the monthly loop use it.
			if(LongTermLoanSource == null)
				CalculateLongTermLoanSource();
			if(LongTermLoanSource.Cashflow == null)
				LongTermLoanSource.InitialiseCashflow(Appraisal);

			// Appends years until there are MAX_LTCF_YEARS of them, one year apart. Dates start
			// from the cashflow start date, or today's date when there is none, however many years
			// already exist.
			if(Cashflow.Count < Helper.MAX_LTCF_YEARS)
			{
				DateTime cashflowStart = Appraisal.CashflowStartDate.GetValue() ?? DateTime.Today;
				for(int i = Cashflow.Count; i < Helper.MAX_LTCF_YEARS; i++)
				{
					Cashflow.Add(CashflowYear.New(Cashflow, cashflowStart));
					cashflowStart = cashflowStart.AddYears(1);
				}
			}

			// Without a start date the year periods exist but stay uncalculated.
			if(Appraisal.CashflowStartDate.GetValue() == null)
				return;

			Cashflow.StartDate = Appraisal.CashflowStartDate.GetValue().Value;
			// there isn't a way to set this unless all the months have been calculated and the monthly handovers are available
			// so latch onto a sensible start date and then update it later
			Cashflow.UpdateStartDate(Cashflow.StartDate);
			// TotalUnits and TotalsMultiplier both take SafeUnits, and Totals is cleared so it
			// does not keep figures from an earlier run.
			Cashflow.TotalUnits = SafeUnits;
			Cashflow.Totals.Clear();
			Cashflow.TotalsMultiplier = SafeUnits;
			SyncSubsidySourcesWithCashflow();

			// calculate the costs & subsidy
			var handoverMonthOffset = ((Appraisal.DevCashflow.Milestones["FH"].Months.GetValue() ?? 1) - 1); var handoverMonthIndex = handoverMonthOffset + this.HandOverOffset.GetValue();
			// Fills costSubsidyStreams, which SetCostsAndSubsidy then copies onto the cashflow.
			SpreadCostsAndSubsidy(handoverMonthIndex);
			Cashflow.SetCostsAndSubsidy(costSubsidyStreams);

			CalculateCapitalReceiptList();

			// The rent worked out here feeds the allowances, which use the offset without the
			// unit's HandOverOffset.
			var monthlyRent = CalculateCashflowRent();
			CalculateCashflowAllowances(handoverMonthOffset, monthlyRent);

			// InitialValue is market value less month-1 sales, with a missing market value
			// counting as 0. For example, 200000 less 50000 gives 150000.
			var loanInfo = new LoanInfo
			{
				InitialValue = MarketValue.GetValue().GetValueOrDefault() - Month1Sales.GetValue(),
				MarketValue = MarketValue.GetValue().GetValueOrDefault(),
				InitialEquityPercent = UnsoldEquityShare.GetValue(),
				MinRepaymentModel = LongTermLoanSource.MinimumRepaymentModel.GetValue(),
				RepaymentMethod = (LoanRepaymentMethods)LongTermLoanSource.RepaymentMethod,
				InitialLoan = AllocatedOpeningLoanIncSales,
			};

			// Called here on every run, unlike the null-guarded call above, so the loan source
			// cashflow is reset before the monthly rates are written into it.
			LongTermLoanSource.InitialiseCashflow(Appraisal);

			// calculate the capital cashflow
			var monthlyDevelopmentInterestRate = Appraisal.DevCashflow.UseCompoundMonthlyInterest
				? Money.MonthlyCompoundRate(Appraisal.InterestOnNegativeBalances)
				: Appraisal.InterestOnNegativeBalances / 12;

			// These four running totals start at zero and are carried across every month of every
			// year. The development rate above is a monthly compound rate, or the annual rate
			// divided by 12; for example, 6% gives 0.5% a month.
			decimal openingDevelopmentBalance = 0;
			decimal openingLongTermBalance = 0;
			decimal openingCumulativePostDevCF = 0;
			decimal openingCumulativeCashflow = 0;
								
			var ltlsYear1MonthsOffset = Appraisal.GetYear1MonthsOffsetForMilestone(LongTermLoanSource);
			// Term is truncated to whole years before being turned into months, so a 25-year term
			// gives 300.
			var monthsTerm = (int)LongTermLoanSource.Term * 12;
			Cashflow.SetLoanInfo(loanInfo, ltlsYear1MonthsOffset, monthsTerm);

			// Counts months from 1 across the whole cashflow; GetMonth is called with one less, so
			// it gets a zero-based index.
			int monthsCounter = 0;
			foreach(var year in Cashflow)
			{
				var refDate = HandoverDate.GetValue();
				if(Appraisal.UseFirstHandoverForInflation)
					refDate = Appraisal.FirstHandoverDate.GetValue();
				// Gives a one-based year index from the reference date. A year that starts two
				// calendar years after the reference year gets index 3; years in or before the
				// reference year get 1.
				int monthlyLoanRatesYearIndex = Math.Max(0, year.Date.Year - refDate.Year) + 1;

                var monthlyLongTermInterestRate = Money.MonthlyCompoundRate(GetLoanRates().GetValueForYear(monthlyLoanRatesYearIndex));

				// Year and quarter opening figures are the running totals at the moment their
				// first month begins.
				year.OpeningDevelopmentBalance = openingDevelopmentBalance;
				year.OpeningLongTermBalance = openingLongTermBalance;
				year.OpeningCumulativeCashflow = openingCumulativeCashflow;
				year.OpeningCumulativePostDevCF = openingCumulativePostDevCF;

				foreach(CashflowQuarter quarter in year.Children)
				{
					quarter.OpeningDevelopmentBalance = openingDevelopmentBalance;
					quarter.OpeningLongTermBalance = openingLongTermBalance;
					quarter.OpeningCumulativeCashflow = openingCumulativeCashflow;
					quarter.OpeningCumulativePostDevCF = openingCumulativePostDevCF;

					foreach(CashflowMonth month in quarter.Children)
					{
						monthsCounter++;
						month.OpeningDevelopmentBalance = openingDevelopmentBalance;
						month.OpeningLongTermBalance = openingLongTermBalance;
						month.OpeningCumulativeCashflow = openingCumulativeCashflow;
						month.OpeningCumulativePostDevCF = openingCumulativePostDevCF;

						month.CalculateMinimumSalesRepayment();
						// A month counts as development while the unit's handover date is still
						// after the month's date.
						month.IsDevelopment = HandoverDate > month.Date;

						if(month.IsDevelopment)
						{
							// Handovers are zero while the unit is still in development.
							month.Handovers = 0;
						}
						else
						{
							// After handover, Handovers is the negated development balance. With
							// costs at the start of the month, this month's costs are added
							// without interest and the running balance is not changed here.
							// Otherwise the costs, plus one month's interest on them, are added to
							// the running balance first. For example, 1000 of costs at 0.5% adds
							// 1005.
							var actulCostsThisMonth = (month.Subsidy + month.Acquisition +
								month.Works + month.Fees + month.OtherCosts);

							if(Appraisal.DevelopmentCostsOccurAtStartOfMonth)
								month.Handovers = -(openingDevelopmentBalance + actulCostsThisMonth);
							else
							{
								month.MonthlyDevelopmentInterestRate = monthlyDevelopmentInterestRate;
								decimal interestThisMonth = actulCostsThisMonth * (month.MonthlyDevelopmentInterestRate ?? 0M);
								openingDevelopmentBalance += actulCostsThisMonth + interestThisMonth;
								month.Handovers = -openingDevelopmentBalance;
							}
						}

						// Mid-month totals need Handovers, so they come after the branch above.
						month.CalculateMidMonthTotals();

						// Sets the rates for every month, including development months and
						// start-of-month runs that skip the assignment above, before
						// CalculateInterest uses them.
						month.MonthlyDevelopmentInterestRate = monthlyDevelopmentInterestRate;
						month.MonthlyLongTermInterestRate = monthlyLongTermInterestRate;

						// The loan source month at the same position gets the same rates;
						// positions past its end return null and are skipped.
						var ltlsMonth = LongTermLoanSource.Cashflow.GetMonth(monthsCounter - 1);
						if(ltlsMonth != null)
						{
							ltlsMonth.MonthlyDevelopmentInterestRate = monthlyDevelopmentInterestRate;
							ltlsMonth.MonthlyLongTermInterestRate = monthlyLongTermInterestRate;
						}

						// Interest must be calculated before the end-of-month totals, whose
						// closing balances open the next month.
						month.CalculateInterest();
						month.CalculateEndOfMonthTotals(Cashflow.FirstHandover);

						openingDevelopmentBalance = month.ClosingDevelopmentBalance;
						openingLongTermBalance = month.ClosingLongTermBalance;
						// The cumulative cashflow adds CashflowBeforeInterest, and the
						// post-development total adds CapitalRevenueXSubsidyLoan.
						openingCumulativeCashflow += month.CashflowBeforeInterest;
						openingCumulativePostDevCF += month.CapitalRevenueXSubsidyLoan;

						month.CumulativeCashflow = openingCumulativeCashflow;
						month.CumulativePostDevCF = openingCumulativePostDevCF;
					}
					// Quarter totals are summed only after all of its months, and its cumulative
					// figures are the running values at its last month.
					quarter.CalculateTotals();
					quarter.CumulativeCashflow = openingCumulativeCashflow;
					quarter.CumulativePostDevCF = openingCumulativePostDevCF;
				}

				year.CalculateTotals();
				year.CumulativeCashflow = openingCumulativeCashflow;
				year.CumulativePostDevCF = openingCumulativePostDevCF;
			}

			CleanUpSpreadingResetFlags();

			// The balance check is skipped when the appraisal is part of a consolidation.
			if(!Appraisal.IsPartOfConsolidation)
				Cashflow.CheckIsBalanced();

			// Results and development interest read the cashflow just filled, so they must follow
			// the loop.
			CalculateCashflowResults();
			CalculateDevelopmentInterestFromSingleCashflow();
		}

		/// <summary>
		/// Adds DevelopmentInterest over every year into TotalInterest; long-term interest is
		/// totalled on its own by CalculateTotalInterest.
		/// </summary>
		public void CalculateDevelopmentInterestFromSingleCashflow()
		{
			decimal total = 0;
			foreach(var year in Cashflow)
			{
				total += year.DevelopmentInterest;
			}
			TotalInterest.SetValue(total);
		}

		private void CleanUpSpreadingResetFlags()
		{
			Appraisal.CleanUpSpreadingResetFlags();
		}

		/// <summary>
		/// Holds a lock on the appraisal's subsidy source collection for the whole sync. It covers
		/// nine lists, three kinds on each of three cashflows. It removes duplicates, deletes
		/// entries whose IDs are not in the sorted ID list, then adds or updates one entry per
		/// subsidy total. Finally it puts each list back in ID order and marks all three cashflows
		/// as changed.
		/// </summary>
		private void SyncSubsidySourcesWithCashflow()
		{
			lock(Appraisal.SubsidySources)
			{
				// Ensure subsidy sources do not contain duplicates
				Appraisal.SubsidySources.RemoveDuplicates();

				// Fetch the full list of subsidy sources in a deterministic order (by ascending ID)
				var fullSourcesList = Appraisal.SubsidySources
					.OrderBy(ss => ss)
					.Select(i => i.ID.GetValue()).ToList();

				// Syncronise the subsidy sources onto each cashflow - regardless of spreading incompatibilities
				// this ensures that all cashflows contain references to all the subsidy sources
				// and that each cashflow has the same full list of subsidy sources in deterministic ID order
				CombinedCashflowInjector.SyncDelete(Appraisal.Cashflow.SubsidySources,
					fullSourcesList);
				CombinedCashflowInjector.SyncDelete(Appraisal.Cashflow.BalanceToForecastSubsidySources,
					fullSourcesList);
				CombinedCashflowInjector.SyncDelete(Appraisal.Cashflow.TotalsSubsidySources,
					fullSourcesList);
				CombinedCashflowInjector.SyncDelete(LongTermLoanSource.Cashflow.SubsidySources,
					fullSourcesList);
				CombinedCashflowInjector.SyncDelete(LongTermLoanSource.Cashflow.BalanceToForecastSubsidySources,
					fullSourcesList);
				CombinedCashflowInjector.SyncDelete(LongTermLoanSource.Cashflow.TotalsSubsidySources,
					fullSourcesList);
				CombinedCashflowInjector.SyncDelete(Cashflow.SubsidySources,
					fullSourcesList);
				CombinedCashflowInjector.SyncDelete(Cashflow.BalanceToForecastSubsidySources,
					fullSourcesList);
				CombinedCashflowInjector.SyncDelete(Cashflow.TotalsSubsidySources,
					fullSourcesList);

				// Adds all the subsidy totals into each cashflow
				// Each entry adds its own data into the cashflow (or sums it up with the entry if already present
				// from another subsidy source belonging to the same LTLS (thus relying on spreading compatibility)
				foreach(var spbpu in Appraisal.BusinessSubsidyPerUnitTotals)
				{
					// Finds the subsidy source by the value held in the total's Source field.
					var source = Appraisal.SubsidySources[spbpu.Source.GetValue()];
					var subsidySourceID = source.ID.GetValue();
					var subsidySourceName = source.Source.GetValue();

					// Three amounts go out: the appraisal totals get the subsidy total's own
					// value; the loan source totals get the sum over valid units on the same loan
					// source; the unit totals get this unit's subsidy per unit. For example, 90000
					// over 3 units gives 30000, and missing units give 0.
					var subsidyAllocated = spbpu.Value.GetValue().GetValueOrDefault();
					var totalSubsidyPerUnit = (GetSubsidy(this, spbpu.Source) / (int?)Units).GetValueOrDefault();
					var totalSubsidyAllocated = 0M;

					foreach(var unit in Appraisal.ValidUnits)
					{
						// Units with a null loan source or ID match when this unit's is null too,
						// because two nulls compare as equal.
						if(unit.LongTermLoanSource?.ID?.GetValue() == LongTermLoanSource?.ID?.GetValue())
						{
							var sub = GetSubsidy(unit, spbpu.Source);
							var thisSub = sub.GetValueOrDefault();
							totalSubsidyAllocated += thisSub;
						}
					}

					// Each call passes whether the total uses the ExclusiveSinglePeriod spread
					// method. The balance-to-forecast lists always get 0 as their amount.
					CombinedCashflowInjector.UpdateOrAdd(
						Appraisal.Cashflow.SubsidySources,
						Cashflow,
						spbpu, subsidySourceID,
						subsidySourceName,
						spbpu.SpreadMethod == SpreadMethods.ExclusiveSinglePeriod);

					CombinedCashflowInjector.UpdateOrAdd(
						Appraisal.Cashflow.BalanceToForecastSubsidySources,
						Cashflow, spbpu, subsidySourceID, 0M,
						spbpu.SpreadMethod == SpreadMethods.ExclusiveSinglePeriod);

					CombinedCashflowInjector.UpdateOrAdd(
						Appraisal.Cashflow.TotalsSubsidySources,
						Cashflow, spbpu, subsidySourceID,
						subsidyAllocated,
						spbpu.SpreadMethod == SpreadMethods.ExclusiveSinglePeriod);

					CombinedCashflowInjector.UpdateOrAdd(
						LongTermLoanSource.Cashflow.SubsidySources,
						Cashflow, spbpu, subsidySourceID,
						subsidySourceName,
						spbpu.SpreadMethod == SpreadMethods.ExclusiveSinglePeriod);

					CombinedCashflowInjector.UpdateOrAdd(
						LongTermLoanSource.Cashflow.BalanceToForecastSubsidySources,
						Cashflow, spbpu, subsidySourceID, 0M,
						spbpu.SpreadMethod == SpreadMethods.ExclusiveSinglePeriod);

					CombinedCashflowInjector.UpdateOrAdd(
						LongTermLoanSource.Cashflow.TotalsSubsidySources,
						Cashflow, spbpu, subsidySourceID,
						totalSubsidyAllocated,
						spbpu.SpreadMethod == SpreadMethods.ExclusiveSinglePeriod);

					CombinedCashflowInjector.UpdateOrAdd(
						Cashflow.SubsidySources,
						Cashflow, spbpu, subsidySourceID,
						subsidySourceName,
						spbpu.SpreadMethod == SpreadMethods.ExclusiveSinglePeriod);

					CombinedCashflowInjector.UpdateOrAdd(
						Cashflow.BalanceToForecastSubsidySources,
						Cashflow, spbpu, subsidySourceID, 0M,
						spbpu.SpreadMethod == SpreadMethods.ExclusiveSinglePeriod);

					CombinedCashflowInjector.UpdateOrAdd(
						Cashflow.TotalsSubsidySources,
						Cashflow, spbpu, subsidySourceID,
						totalSubsidyPerUnit,
						spbpu.SpreadMethod == SpreadMethods.ExclusiveSinglePeriod);
				}

				// Restore the subsidy sources in each cashflow to their deterministic order (by ascending ID)
				CombinedCashflowInjector.SyncSort(Appraisal.Cashflow.SubsidySources, fullSourcesList);
				CombinedCashflowInjector.SyncSort(Appraisal.Cashflow.BalanceToForecastSubsidySources, fullSourcesList);
				CombinedCashflowInjector.SyncSort(Appraisal.Cashflow.TotalsSubsidySources, fullSourcesList);
				CombinedCashflowInjector.SyncSort(LongTermLoanSource.Cashflow.SubsidySources, fullSourcesList);
				CombinedCashflowInjector.SyncSort(LongTermLoanSource.Cashflow.BalanceToForecastSubsidySources, fullSourcesList);
				CombinedCashflowInjector.SyncSort(LongTermLoanSource.Cashflow.TotalsSubsidySources, fullSourcesList);
				CombinedCashflowInjector.SyncSort(Cashflow.SubsidySources, fullSourcesList);
				CombinedCashflowInjector.SyncSort(Cashflow.BalanceToForecastSubsidySources, fullSourcesList);
				CombinedCashflowInjector.SyncSort(Cashflow.TotalsSubsidySources, fullSourcesList);

				Appraisal.Cashflow.SetSomethingChanged();
				LongTermLoanSource.Cashflow.SetSomethingChanged();
				Cashflow.SetSomethingChanged();
			}
		}

		/// <summary>
		/// Clears the streams, then spreads subsidy and the four cost kinds from the same handover
		/// month index. Only the fee call passes an assumed-fees amount: TotalAssumedFees, or
		/// TotalFeesCost when UseFeesAssumption is set.
		/// </summary>
		private void SpreadCostsAndSubsidy(int handoverMonthIndex)
		{
			ClearCostSubsidyStreams();
			SpreadSubsidies(handoverMonthIndex, costSubsidyStreams.subsidyStreams,
				                 UnitGrantInput, Appraisal.BusinessSubsidyPerUnitTotals,
				                 Appraisal.SubsidySpreading, Appraisal.TotalSubsidy);
			SpreadUnitandSchemeCosts(
				handoverMonthIndex,
				costSubsidyStreams.acquisitionStreams,
				Appraisal.AcquisitionSpreading, Appraisal.UnitAcquisitionSpreading,
				UnitAcquisitionCost_GrossTotal.GetValue().GetValueOrDefault(), cDevCashflow._GuidAcquisitionUnits, Appraisal.BusinessAcquisitionCosts);
			SpreadUnitandSchemeCosts(
				handoverMonthIndex,
				costSubsidyStreams.worksStreams,
				Appraisal.WorksSpreading, Appraisal.UnitWorksSpreading,
				UnitWorksCost_GrossTotal.GetValue().GetValueOrDefault(), cDevCashflow._GuidWorksUnits, Appraisal.BusinessWorksCosts);
			decimal? assumptionFees = Appraisal.TotalAssumedFees.GetValue();
			if(Appraisal.UseFeesAssumption)
				assumptionFees = TotalFeesCost;
			SpreadUnitandSchemeCosts(
				handoverMonthIndex,
				costSubsidyStreams.feeStreams,
				Appraisal.FeesSpreading, Appraisal.UnitFeesSpreading,
				UnitFeesCost_GrossTotal.GetValue().GetValueOrDefault(), cDevCashflow._GuidFeesUnits, Appraisal.BusinessFeeCosts, cDevCashflow._GuidAssumptionFees, assumptionFees);
			SpreadUnitandSchemeCosts(
				handoverMonthIndex,
				costSubsidyStreams.otherCostStreams,
				Appraisal.OtherCostSpreading, Appraisal.UnitOtherCostSpreading,
				UnitOtherCosts_GrossTotal.GetValue().GetValueOrDefault(), cDevCashflow._GuidOtherUnits, Appraisal.BusinessOtherCosts);
		}

		/// <summary>
		/// Sets the title even for an invalid unit. Stops with no results when there is no loan
		/// source or repayment method. Each result is run through TryBreak, so later results are
		/// still attempted.
		/// </summary>
		private void CalculateCashflowResults()
		{
			Cashflow.Title = (string)DwellingDescription;

			if(!IsValid.GetValue())
				return;

			var loan = LongTermLoanSource;
			if(loan == null ||
				loan.RepaymentMethod == null)
				return;

			Cashflow.LoanRepaymentMethod = loan.RepaymentMethod.GetValue();

			// this code intercepts any exception thrown within the delegated call
			// if it's from Branch then it passes the exception back to the UI thread
			// to present a warning dialog. Only the first such warning is presented.
			// caller isn't interested in the result, only in performing the delegate,
			// safe in the knowledge that exceptions will be 'swallowed'
			try
			{
				TryBreak(() => CalculatePeakLoan());
				TryBreak(() => CalculateMaxAnnualDeficitYear());
				TryBreak(() => Cashflow.CalculateRevenueFirstExceedsCosts());
				TryBreak(() => CalculateRevenueFirstExceedsCosts());
				TryBreak(() => CalculateTotalInterest());
				TryBreak(() => CalculateMinInterestCoverData());
				TryBreak(() => CalculateLoanRepaymentDate());
				TryBreak(() => CalculateLoanRepaidBy());
				TryBreak(() => CalculateTargetInterestCoverFirstMetYear());
				TryBreak(() => CalculateCumulativeBreakevenYears());
				TryBreak(() => CalculateReceiptsSetAside());
				TryBreak(() => CalculateYear1CostRentExServiceCost());
				TryBreak(() => CalculateYear1CostRentIncServiceCost());
				TryBreak(() => CalculateYear1NetRent());
				TryBreak(() => CalculateLoanRepaymentMonth());
				TryBreak(() => CalculatePeakCumDebt());
				// Year-1 interest is the long-term interest of the year found with the unit's
				// year-1 month offset.
				TryBreak(() => Year1Interest.SetValue(Cashflow.GetYear1(GetYear1MonthsOffset()).GetLongTermInterest()));

				TryBreak(() => CalculateResidualValue());
				TryBreak(() => GetNetPresentValueOfNetRent());
				TryBreak(() => CalculateNpvOfDevelopmentAtFirstHandover());
				TryBreak(() => CalculateNpvOfDevelopment());
				TryBreak(() => CalculateNetPresentValueOfNetRent());
				TryBreak(() => CalculateNPVCapitalReceipts());

				// This is a three-section numeric format for positive, negative and zero; a zero
				// year shows "Never", or "Overflow" after an OverflowException.
				LoanRepaymentYearFormat = "#;#;Never";
			}
			catch(OverflowException)
			{
				LoanRepaymentYearFormat = "#;#;Overflow";
			}
			catch(Exception exc)
			{
				// Other exceptions are written to the log, then passed to Break.
				Converter.WriteToLog(() => exc.ToString());
				exc.Break();
			}
		}

		/// <summary>
		/// Sums each year's set-aside receipts over the whole cashflow.
		/// </summary>
		public void CalculateReceiptsSetAside()
		{
			SetAsideReceipts.SetValue(Cashflow.Sum(
				year => year.GetSetAsideReceipts()));
		}

		/// <summary>
		/// Only years up to DiscountPeriod are counted, and the sum is negated. For example, two
		/// years returning -500 and -300 give 800.
		/// </summary>
		public void CalculateTotalInterest()
		{
			// total interest expenses (i.e. stop doing 'cost' & starting to do 'revenue' in interest accrued after we breakeven
			TotalLongTermInterest.SetValue(-
				Cashflow.Where(year => year.GetYear() <= DiscountPeriod.GetValue()).Sum(year
					=> year.GetLongTermInterest()));
		}
	}
}
