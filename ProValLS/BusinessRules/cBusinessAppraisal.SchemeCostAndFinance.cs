/*
 * Computes the scheme-level cost and finance figures of a business appraisal and feeds them into
 * cashflows and background recalculations. Most methods are small calculators tagged with Affects
 * and DependsOn attributes naming the figures they write and read, and several ratios here divide
 * totals such as TotalAcqAndWorks and TotalSchemeCost that other methods in this class produce.
 * The four cost collections (acquisition, works, fees, other) are totalled item by item, handed to
 * the base class through overrides, and copied into the appraisal's, each loan's and each unit
 * type's cashflow when the combined cashflow view is on. Private finance work is split in two:
 * attribute-tagged methods only set a signal, and polling job methods wait on that signal, pause
 * briefly, and then run PrivateFinances.UpdateValues under the job pool's calculation counter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DRABETRO.BL.Core;
using ProValCashflow;
using ProValLS.BusinessRules;
using Questions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Threading;
using System.Windows;
using Interfaces;
using static System.Converter;
using static ProValLS.BusinessRules.Helper;

namespace ProValLS.BusinessRules
{
	public partial class cBusinessAppraisal
	{
		#region Total Scheme Cost

		[Affects(Cost.TotalAcqAndWksCostPcUnit)]
		[DependsOn(Cost.TotalAcqAndWorks)]
		[DependsOn(Metric.SumUnits)]
		public void CalculateTotalAcqAndWksCostPcUnit()
		{
			// Per-unit figure: for example, a TotalAcqAndWorks of 1,200,000 over 8 units gives
			// 150,000. Division goes through the shared Divide helper, so a zero or missing unit
			// count is handled however that helper handles it.
			TotalAcqAndWksCostPcUnit.SetValue(Divide(TotalAcqAndWorks.GetValue(), SumUnits.GetValue()));
		}

		[Affects(Cost.TotalAcqAndWksCostPcTsc)]
		[DependsOn(Cost.TotalAcqAndWorks)]
		[DependsOn(Cost.TotalSchemeCost)]
		public void CalculateTotalAcqAndWksCostPcTsc()
		{
			TotalAcqAndWksCostPcTsc.SetValue(Divide(TotalAcqAndWorks.GetValue(), TotalSchemeCost.GetValue()));
		}

		[Affects(Cost.TotalAcqAndWorks)]
		[DependsOn(Cost.TotalWksCost)]
		[DependsOn(Cost.TotalAcqCost)]
		public void CalculateTotalAcqAndWorks()
		{
			// Unlike the ratios around it, this sum is not passed through Divide. Both inputs are
			// read as they stand, so it is the base figure every acquisition-and-works ratio in
			// this region divides.
			TotalAcqAndWorks.SetValue(TotalWksCost.GetValue() + TotalAcqCost.GetValue());
		}

		[Affects(Metric.AcquisitionAndWorksPerNetFloorArea)]
		[DependsOn(Cost.TotalAcqAndWorks)]
		[DependsOn(Info.NetArea)]
		public void CalculateAcquisitionAndWorksPerNetFloorArea()
		{
			AcquisitionAndWorksPerNetFloorArea.SetValue(Divide(TotalAcqAndWorks.GetValue(), NetArea.GetValue()));
		}

		[Affects(Metric.AcquisitionAndWorksPerGrossFloorArea)]
		[DependsOn(Cost.TotalAcqAndWorks)]
		[DependsOn(Info.GrossArea)]
		public void CalculateAcquisitionAndWorksPerGrossFloorArea()
		{
			AcquisitionAndWorksPerGrossFloorArea.SetValue(Divide(TotalAcqAndWorks.GetValue(), GrossArea.GetValue()));
		}

		[Affects(Metric.WorksCostPerNetFloorArea)]
		[DependsOn(Cost.TotalWksCost)]
		[DependsOn(Info.NetFloorAreaM2)]
		public void CalculateWorksCostPerNetFloorArea()
		{
			// The denominator is NetFloorAreaM2, not the NetArea used for the
			// acquisition-and-works net-area ratio above, so the two net-area metrics can rest on
			// different area figures.
			WorksCostPerNetFloorArea.SetValue(Divide(TotalWksCost.GetValue(), NetFloorAreaM2.GetValue()));
		}

		[Affects(Metric.WorksCostPerGrossFloorArea)]
		[DependsOn(Cost.TotalWksCost)]
		[DependsOn(Info.GrossArea)]
		public void CalculateWorksCostPerGrossFloorArea()
		{
			WorksCostPerGrossFloorArea.SetValue(Divide(TotalWksCost.GetValue(), GrossArea.GetValue()));
		}

		[Affects(Cost.TotalWorksAsPercOfMarketValue)]
		[DependsOn(Cost.TotalWksCost)]
		[DependsOn(Sales.TotalMarketSalesValue)]
		public void CalculateTotalWorksAsPercentOfMarketValue()
		{
			TotalWorksAsPercentOfMarketValue.SetValue(Divide(TotalWksCost.GetValue(), TotalMarketSalesValue.GetValue()));
		}

		[Affects(Cost.TotalSchemeCost)]
		[DependsOn(Cost.TotalWksCost)]
		[DependsOn(Cost.TotalAcqCost)]
		[DependsOn(Cost.TotalSchemeCostExInterest)]
		[DependsOn(Gifts.RSLContribution)]
		[DependsOn(CashflowPhasing.TotalInterestCost)]
		[DependsOn(Finance.CapitalContribution)]
		public void CalculateTotalSchemeCost()
		{
			// The total is the ex-interest scheme cost plus the cashflow interest cost. For
			// example, 2,000,000 plus 85,000 of interest gives 2,085,000, which then drives the
			// per-unit, per-person, per-m2 and per-habitable-room figures below.
			TotalSchemeCost.SetValue(TotalSchemeCostExInterest + TotalInterestCost.GetValue());
		}
		
		[Affects(Info.TotalSchemeCostPerUnit)]
		[DependsOn(Cost.TotalSchemeCost)]
		[DependsOn(Metric.SumUnits)]
		public void CalculateTotalSchemeCostPerUnit()
		{
			TotalSchemeCostPerUnit.SetValue(Divide(TotalSchemeCost.GetValue(), SumUnits.GetValue()));
		}

		[Affects(Info.TotalSchemeCostPerPerson)]
		[DependsOn(Cost.TotalSchemeCost)]
		[DependsOn(Metric.TotalPersons)]
		public void CalculateTotalSchemeCostPerPerson()
		{
			TotalSchemeCostPerPerson.SetValue(Divide(TotalSchemeCost.GetValue(), TotalPersons.GetValue()));
		}

		[Affects(Metric.TotalSchemeCostPcM2)]
		[DependsOn(Info.GrossArea)]
		[DependsOn(Cost.TotalSchemeCost)]
		public void CalculateTotalSchemeCostPerM2()
		{
			TotalSchemeCostPcM2.SetValue(Divide(TotalSchemeCost.GetValue(), GrossArea.GetValue()));
		}
		
		[Affects(Info.TotalSchemeCostPcHabRoom)]
		[DependsOn(Metric.TotalHabRooms)]
		[DependsOn(Cost.TotalSchemeCost)]
		public void CalculateTotalSchemeCostPcHabRoom()
		{
			TotalSchemeCostPcHabRoom.SetValue(Divide(TotalSchemeCost.GetValue(), TotalHabRooms.GetValue()));
		}
		
		[Affects(Cost.TotalSchemeCostAdjustment)]
		[DependsOn(Info.LoanAdjustmentAmount)]
		public void CalculateTotalSchemeCostAdjustment()
		{
			// The adjustment is taken straight from the loan adjustment amount. HasAdjustments is
			// set before the value so the flag and the stored amount always reflect the same read.
			decimal totalSchemeCostAdjustment = LoanAdjustmentAmount.GetValue();
			HasAdjustments.SetValue(totalSchemeCostAdjustment != 0);
			TotalSchemeCostAdjustment.SetValue(totalSchemeCostAdjustment);
		}
		
		[Affects(Cost.TotalSchemeCostAdjustmentPC_MSV)]
		[DependsOn(Units.UnitTypes, RentalIncome.MortgageFinancedRentalIncome)]
		[DependsOn(Cost.TotalSchemeCostAdjustment)]
		[DependsOn(Sales.TotalMarketSalesValue)]
		public void CalculateTotalSchemeCostAdjustmentPcMSV()
		{
			// GetValueOrDefault turns a quotient with no value into 0, so this percentage is never
			// left empty. The per-TSC version below does the same.
			TotalSchemeCostAdjustmentPcMSV.SetValue(Divide(TotalSchemeCostAdjustment.GetValue(), TotalMarketSalesValue.GetValue()).GetValueOrDefault());
		}

		[Affects(Gifts.CapitalContribution)]
		[DependsOn(Gifts.RSLContribution)]
		public void CalculateCapitalContribution2()
		{
			// Capital contribution mirrors the RSL contribution exactly, with no scaling or
			// adjustment.
			CapitalContribution.SetValue(RslContribution.GetValue());
		}
		
		[Affects(Cost.TotalSchemeCostAdjustmentPcSC)]
		[DependsOn(Cost.TotalSchemeCostAdjustment)]
		[DependsOn(Cost.TotalSchemeCost)]
		public void CalculateTotalSchemeCostAdjustmentPcTSC()
		{
			TotalSchemeCostAdjustmentPcTSC.SetValue(Divide(TotalSchemeCostAdjustment.GetValue(), TotalSchemeCost.GetValue()).GetValueOrDefault());
		}
		
		#endregion Total Scheme Cost

		#region Acquisition Costs

		[Affects(Cost.BusinessAcquisitionCost_Total)]
		[Affects(Cost.BusinessAcquisitionCost_Total, Cost.Total)]
		[DependsOn(Metric.SumUnits)]
		[DependsOn(Metric.TotalPersons)]
		[DependsOn(Metric.TotalHabRooms)]
		[DependsOn(Metric.TotalDevelopmentValue)]
		[DependsOn(Metric.TotalRentalIncome)]
		[DependsOn(Metric.TotalFloorArea)]
		public void CalculateBusinessAcquisitionCost_Total()
		{
			// A null collection is skipped. Each item computes its own total from the scheme
			// metrics listed in the attributes, and nothing is summed here.
			if (BusinessAcquisitionCosts != null)
			{
				foreach (cAcquisitionCost acq in BusinessAcquisitionCosts)
				{
					acq.CalculateTotal();
				}
			}
		}

		#endregion Acquisition Costs

		#region Works Costs

		[Affects(Cost.BusinessWorkCost_Total, Cost.Total)]
		[DependsOn(Metric.SumUnits)]
		[DependsOn(Metric.TotalPersons)]
		[DependsOn(Metric.TotalHabRooms)]
		[DependsOn(Metric.TotalDevelopmentValue)]
		[DependsOn(Metric.TotalRentalIncome)]
		[DependsOn(Metric.TotalFloorArea)]
		[DependsOn(Units.UnitTypes, RentalIncome.MortgageFinancedRentalIncome)]
		[DependsOn(Cost.BusinessWorkCost_Total)]
		public void CalculateBusinessWorkCost_Total()
		{
			// Same pattern as acquisition costs: each work cost item recalculates its own total,
			// and a null list does nothing.
			if (BusinessWorksCosts != null)
			{
				foreach (cWorkCost wrk in BusinessWorksCosts)
				{
					wrk.CalculateTotal();
				}
			}
		}

		#endregion Works Costs

		#region Fees

		[Affects(Cost.BusinessFeesCost_Total)]
		[Affects(Cost.BusinessFeesCost_Total, Cost.Total)]
		[DependsOn(Metric.SumUnits)]
		[DependsOn(Metric.TotalPersons)]
		[DependsOn(Metric.TotalHabRooms)]
		[DependsOn(Metric.TotalDevelopmentValue)]
		[DependsOn(Metric.TotalRentalIncome)]
		[DependsOn(Metric.TotalFloorArea)]
		public void CalculateBusinessFeesCost_Total()
		{
			// Each fee item recalculates its own total, and a null fee list is skipped.
			if (BusinessFeeCosts != null)
			{
				foreach (cFeeCost fee in BusinessFeeCosts)
				{
					fee.CalculateTotal();
				}
			}
		}

		#endregion Fees

		#region Other Costs

		[Affects(Cost.BusinessOtherCost_Total, Cost.Total)]
		[DependsOn(Metric.SumUnits)]
		[DependsOn(Metric.TotalPersons)]
		[DependsOn(Metric.TotalHabRooms)]
		[DependsOn(Metric.TotalDevelopmentValue)]
		[DependsOn(Metric.TotalRentalIncome)]
		[DependsOn(Metric.TotalFloorArea)]
		public void CalculateBusinessOtherCost_Total()
		{
			if (BusinessOtherCosts != null)
			{
				// Each other-cost item recalculates its own total, and a null list is skipped.
				foreach (cOtherCost o in BusinessOtherCosts)
				{
					o.CalculateTotal();
				}
			}
		}

		#endregion Other Costs

		#region Cashflow costs

		[DependsOn(Cost.UseCompundMonthlyInterest)]
		public void OnUseCompundMonthlyInterestChange()
		{
			// Copies the appraisal's compound-interest choice into the development cashflow so
			// that the cashflow's interest calculation follows the appraisal setting.
			DevCashflow.UseCompoundMonthlyInterest.SetValue(UseCompoundDevInterest.GetValue());
		}

		#endregion

		[DependsOn(Units.UnitTypes)]
		[DependsOn(Units.UnitTypes, Metric.LTCFOption)]
		public void UpdateLTCF()
		{
			// The LTCF is refreshed only when the combined cashflow view is off. The pattern match
			// also skips any LTCF base that is not a cSchemeLTCF.
			if (!ShowCombinedCashflow)
			{
				if (GetLTCFBase() is cSchemeLTCF ltcf)
				{
					ltcf.Update();
				}
			}
		}

		/// <summary>
		/// Determines the type of development based on the most
		/// common office type of development for the units.
		/// </summary>
		[DependsOn(Units.UnitTypes, Metric.UnitSalesOffice)]
		public void UpdateTypeOfDevelopment()
		{
			// Counts units per non-empty TypeOfDevelopment. Units with a null or empty type are
			// ignored.
			var typesOfDevelopment = new Dictionary<string, int>();
			foreach (var unit in UnitTypes)
			{
				if (!string.IsNullOrEmpty(unit.TypeOfDevelopment))
				{
					if (!typesOfDevelopment.ContainsKey(unit.TypeOfDevelopment))
					{
						typesOfDevelopment.Add(unit.TypeOfDevelopment, 1);
					}
					else
					{
						typesOfDevelopment[unit.TypeOfDevelopment] += 1;
					}
				}
			}

			// Picks the type with the highest count. Because the comparison is strict, a tie keeps
			// whichever key the dictionary enumeration reaches first. For units typed A, B, A the
			// counts are A=2, B=1, so A is stored. With no typed units the loop never runs and
			// null is stored.
			var highestValue = int.MinValue;
			string highestKey = null;
			foreach (var officeType in typesOfDevelopment)
			{
				if (highestValue < officeType.Value)
				{
					highestValue = officeType.Value;
					highestKey = officeType.Key;
				}
			}
			TypeOfDevelopment.SetValue(highestKey);
		}

		/// <summary>
		/// These four overrides hand the base class this appraisal's business cost collections, so
		/// shared base logic works on the same lists that the totals above recalculate.
		/// </summary>
		protected override IEnumerable<cCostBase> GetAllAcquisitionCosts()
		{
			return BusinessAcquisitionCosts;
		}

		protected override IEnumerable<cCostBase> GetAllWorksCosts()
		{
			return BusinessWorksCosts;
		}

		protected override IEnumerable<cCostBase> GetAllFees()
		{
			return BusinessFeeCosts;
		}

		protected override IEnumerable<cCostBase> GetAllOtherCosts()
		{
			return BusinessOtherCosts;
		}

		private void UpdateIndividualCashflowCosts(CombinedCashflow cashflow, cBusinessAppraisal appraisal)
		{
			// Scheme-level rows use the appraisal's gross unit totals, and a missing value counts
			// as 0.
			var unitAcquisitionCost = UnitTotalAcquisitionCosts_GrossTotal.GetValue() ?? 0;
			var unitWorksCost = UnitTotalWorksCosts_GrossTotal.GetValue() ?? 0;
			var unitFeesCost = UnitTotalFeesCosts_GrossTotal.GetValue() ?? 0;
			var unitOtherCost = UnitTotalOtherCosts_GrossTotal.GetValue() ?? 0;

			AddCostRows(cashflow, appraisal, unitAcquisitionCost, unitWorksCost, unitFeesCost, unitOtherCost);
		}

		private void UpdateIndividualCashflowCosts(CombinedCashflow cashflow, cUnitType unit)
		{
			// Per-unit-type rows use that unit's own gross totals, with missing values treated as
			// 0.
			var unitAcquisitionCost = unit.UnitAcquisitionCost_GrossTotal.GetValue() ?? 0;
			var unitWorksCost = unit.UnitWorksCost_GrossTotal.GetValue() ?? 0;
			var unitFeesCost = unit.UnitFeesCost_GrossTotal.GetValue() ?? 0;
			var unitOtherCost = unit.UnitOtherCosts_GrossTotal.GetValue() ?? 0;

			AddCostRows(cashflow, unit, unitAcquisitionCost, unitWorksCost, unitFeesCost, unitOtherCost);
		}

		private void UpdateIndividualCashflowCosts(CombinedCashflow cashflow, cLoan loan)
		{
			// A loan with no parent element adds no rows. Otherwise the appraisal is found two
			// parent levels up.
			if (loan.ParentElement == null)
			{
				return;
			}
			var parentAppraisal = loan.ParentElement.ParentElement as cBusinessAppraisal;
			decimal unitAcquisitionCost = 0;
			decimal unitWorksCost = 0;
			decimal unitFeesCost = 0;
			decimal unitOtherCost = 0;

			// Only valid units whose long-term loan source has this loan's ID contribute, so each
			// loan's cashflow carries just the costs of the units it finances.
			var validUnits = parentAppraisal.ValidUnits.Where(unit => unit.LongTermLoanSource?.ID == loan.ID);
			foreach (var unit in validUnits)
			{
				// The ?? binds looser than *, so the whole product falls back to 0 when either
				// side has no value. For example, 3 units at 10,000 each add 30,000.
				unitAcquisitionCost += unit.SafeUnits * unit.UnitAcquisitionCost_GrossTotal.GetValue() ?? 0;
				unitWorksCost += unit.SafeUnits * unit.UnitWorksCost_GrossTotal.GetValue() ?? 0;
				unitFeesCost += unit.SafeUnits * unit.UnitFeesCost_GrossTotal.GetValue() ?? 0;
				unitOtherCost += unit.SafeUnits * unit.UnitOtherCosts_GrossTotal.GetValue() ?? 0;
			}

			AddCostRows(cashflow, loan, unitAcquisitionCost, unitWorksCost, unitFeesCost, unitOtherCost);
		}

		private void AddCostRows(CombinedCashflow cashflow, ICalculatorBase instance, decimal unitAcquisitionCost, decimal unitWorksCost, decimal unitFeesCost, decimal unitOtherCost)
		{
			// Without a cashflow nothing is written and no change is flagged.
			if (cashflow == null)
			{
				return;
			}

			// Acq items
			lock (BusinessAcquisitionCosts)
			{
				// Each category is written while its source collection is locked, so code that
				// locks the same list cannot change it during the copy. The arguments pass the
				// target item list, balance-to-forecast list, totals list, unit row guid and name,
				// unit cost, editability flag, source costs and owner.
				cAcquisitionCost.AddCostRows(
					cashflow,
					cashflow.AcqItems,
					cashflow.BalanceToForecastAcqItems,
					cashflow.TotalsAcqItems,
					cDevCashflow._GuidAcquisitionUnits,
					cDevCashflow._UnitAcquisitionCostsName,
					unitAcquisitionCost,
					IsUnitAcquisitionEditable,
					BusinessAcquisitionCosts,
					instance
				);
			}

			// Wks items
			lock (BusinessWorksCosts)
			{
				cWorkCost.AddCostRows(
					cashflow,
					cashflow.WksItems,
					cashflow.BalanceToForecastWksItems,
					cashflow.TotalsWksItems,
					cDevCashflow._GuidWorksUnits,
					cDevCashflow._UnitWorksCostsName,
					unitWorksCost,
					IsUnitWorksEditable,
					BusinessWorksCosts,
					instance
				);
			}

			// Fees items
			lock (BusinessFeeCosts)
			{
				// Fees take extra arguments beyond the other categories: the assumption-fees row
				// guid and name, a null, and whether fees spread monthly.
				cFeeCost.AddCostRows(
					cashflow,
					cashflow.FeesItems,
					cashflow.BalanceToForecastFeesItems,
					cashflow.TotalsFeesItems,
					cDevCashflow._GuidFeesUnits,
					cDevCashflow._UnitFeesName,
					unitFeesCost,
					IsUnitFeesEditable,
					BusinessFeeCosts,
					instance,
					cDevCashflow._GuidAssumptionFees,
					cDevCashflow._AssumptionFeesName,
					null,
					FeesSpreading.GetSpreadMethod() == SpreadMethods.Monthly
				);
			}

			// Other items
			lock (BusinessOtherCosts)
			{
				cOtherCost.AddCostRows(
					cashflow,
					cashflow.OtherCostsItems,
					cashflow.BalanceToForecastOtherCostsItems,
					cashflow.TotalsOtherCostsItems,
					cDevCashflow._GuidOtherUnits,
					cDevCashflow._UnitOtherCostsName,
					unitOtherCost,
					IsUnitOtherCostsEditable,
					BusinessOtherCosts,
					instance
				);
			}

			// The change is flagged once, after all four categories are written, rather than once
			// per category.
			cashflow.SetSomethingChanged();
		}

		[DependsOn(Cost.BusinessAcquisitionCost_Total)]
		[DependsOn(Cost.BusinessAcquisitionCost_Total, Cost.CashflowItemTotals)]
		[DependsOn(Cost.UnitTotalAcquisitionCosts_GrossTotal)]

		[DependsOn(Cost.BusinessWorkCost_Total)]
		[DependsOn(Cost.BusinessWorkCost_Total, Cost.CashflowItemTotals)]

		[DependsOn(Metric.UseGrantForWorksFlag)]

		[DependsOn(Cost.BusinessFeesCost_Total)]
		[DependsOn(Cost.BusinessFeesCost_Total, Cost.CashflowItemTotals)]
		[DependsOn(Cost.UnitTotalFeesCosts_GrossTotal)]

		[DependsOn(Cost.BusinessOtherCost_Total)]
		[DependsOn(Cost.BusinessOtherCost_Total, Cost.CashflowItemTotals)]
		[DependsOn(Cost.UnitTotalOtherCosts_GrossTotal)]

		[DependsOn(Units.UnitTypes)]
		public void UpdateCashflowCosts()
		{
			// Runs only in combined cashflow mode, the opposite condition from UpdateLTCF. It
			// fills the appraisal's cashflow first, then each loan's, then each unit type's, each
			// from its own overload.
			if (ShowCombinedCashflow)
			{
				UpdateIndividualCashflowCosts(Cashflow, this);
				foreach (var loan in Loans)
				{
					UpdateIndividualCashflowCosts(loan.Cashflow, loan);
				}
				foreach (var unit in UnitTypes)
				{
					UpdateIndividualCashflowCosts(unit.Cashflow, unit);
				}
			}
		}

		#region Loans

		[DependsOn(Loan.ID_Count)]
		[DependsOn(Loan.ID_Count, Loan.Description)]
		public void LoansChanged()
		{
			// Any change in loan count or loan description rebuilds the loans list.
			UpdateLoansList();
		}

		[DependsOn(Loan.ID_Count)]
		[DependsOn(Loan.ID_Count, Loan.Description)]
		[DependsOn(Loan.ID_Count, Loan.Active)]
		[DependsOn(Loan.ID_Count, Loan.Lender)]
		[DependsOn(Loan.ID_Count, Loan.Term)]
		[DependsOn(Loan.ID_Count, Loan.LoanType)]
		[DependsOn(Loan.ID_Count, Loan.Amount)]
		[DependsOn(Loan.ID_Count, Loan.StartDate)]
		[DependsOn(Loan.ID_Count, Loan.Mortgage)]
		[DependsOn(Loan.ID_Count, Loan.InterestRate)]
		[DependsOn(Loan.ID_Count, Loan.RepaymentMethod)]
		[DependsOn(Loan.ID_Count, Loan.ArrangementFee)]

		[DependsOn(Units.UnitTypes)]
		[DependsOn(Units.UnitTypes, Metric.LongTermLoanSource)]
		[DependsOn(Units.UnitTypes, Metric.LTCFLoan)]
		public void LoansChanged2()
		{
			// For each valid unit, the long-term loan source is recalculated before the affordable
			// loan on rent.
			foreach (var unit in ValidUnits)
			{
				unit.CalculateLongTermLoanSource();
				unit.CalculateAffordableLoanOnRent();
			}

			// The loan report reloads only if one exists. The LTCF and combined cashflow
			// calculations are then triggered so that both see the updated units.
			LoanReport?.Reload();
			TriggerLTCFCalculation();
			TriggerCombinedCashflowCalculation();
		}

		#endregion Loans

		#region Private Finances

		[Affects(Metric.PrivateFinanceNetLoan)]
		[DependsOn(Units.UnitTypes)]
		[DependsOn(Units.UnitTypes, Metric.Tenure)]
		[DependsOn(Units.UnitTypes, Metric.LongTermLoanSource)]
		public void UpdatePrivateFinance()
		{
			// A full private finance update runs only when the calculator exists. Tenure,
			// loan-source and unit-list changes take this path.
			if (PrivateFinances != null)
			{
				PrivateFinances.Update();
			}
		}

		/// <summary>If the opening loan changes, we need to recalculate this</summary>
		[Affects(Metric.PrivateFinanceNetLoan)]
		[DependsOn(Units.UnitTypes)]
		[DependsOn(Units.UnitTypes, Metric.OpeningLoan)]
		public void OpeningLoanChanged()
		{
			// An opening-loan change needs only the net loan recomputed, not the full Update.
			PrivateFinances?.ComputeNetLoan();
		}

		[DependsOn(Units.UnitTypes)]
		[DependsOn(Sales.TotalMarketSalesValue)]
		[DependsOn(Units.UnitTypes, Metric.MortgageAmount)]
		[DependsOn(Units.UnitTypes, Metric.MortgageRate)]
		[DependsOn(Units.UnitTypes, Metric.MortgageTerm)]
		[DependsOn(Units.UnitTypes, Metric.ApplyBondPostStart)]
		[DependsOn(Units.UnitTypes, Metric.UseDefaultLTCFPayment)]
		public void UpdatePrivateFinance2()
		{
			// Only sets the signal. The actual work is done later by PrivateFinanceCalculator, so
			// many changes in quick succession lead to one update.
			PrivateFinanceSignal.Set();
		}

		/// <summary>
		/// Update the <code>PrivateFinances</code> calculator on its own thread.
		/// </summary>
		/// <param name="e">Thread arguments</param>
		internal void PrivateFinanceCalculator(JobPool.JobArguments e)
		{
			// While a calculation or global update is running, the job backs off and asks to be
			// polled again with a longer interval of 500.
			if (_IsCalculating || CalculatorBase.InGlobalUpdate)
			{
				e.NextInterval = 500;
				return;
			}

			// Waits up to 250 ms for the signal. After it fires, the 250 ms sleep happens before
			// Reset, so further Set calls during that pause are absorbed into this same run.
			if (PrivateFinanceSignal.WaitOne(250))
			{
				Thread.Sleep(250);
				try
				{
					// The counter is raised before any work and lowered in finally, so it stays
					// balanced even if UpdateValues throws.
					JobPool.IncrementCalculationCounter();
					PrivateFinanceSignal.Reset();
					if (PrivateFinances != null)
					{
						PrivateFinances.UpdateValues();
					}
				}
				finally
				{
					JobPool.DecrementCalculationCounter();
				}
				e.NextInterval = 250;
			}
		}

		[DependsOn(Cost.TotalSchemeCost)]
		[DependsOn(Metric.SchemeBondPostStart)]
		[DependsOn(Metric.TotalSchemeLTCFPayment)]
		public void UpdatePrivateFinance3()
		{
			// Sets a second, separate signal for scheme-cost and bond-related changes. It is
			// consumed by PrivateFinanceCalculator2, not by the unit-level job.
			PrivateFinanceSignal2.Set();
		}

		/// <summary>
		/// Update the <code>PrivateFinances</code> calculator on its own thread.
		/// </summary>
		/// <param name="e">Thread arguments</param>
		internal void PrivateFinanceCalculator2(JobPool.JobArguments e)
		{
			// Same back-off as the first private finance job when a calculation or global update
			// is in progress.
			if (_IsCalculating || CalculatorBase.InGlobalUpdate)
			{
				e.NextInterval = 500;
				return;
			}

			// Unlike the first job, this one increments the calculation counter before the 250 ms
			// pause, so the counter is already raised during the sleep. Reset still happens after
			// the pause, which merges rapid Set calls into one run.
			if (PrivateFinanceSignal2.WaitOne(250))
			{
				try
				{
					JobPool.IncrementCalculationCounter();
					Thread.Sleep(250);

					PrivateFinanceSignal2.Reset();
					if (PrivateFinances != null)
					{
						PrivateFinances.UpdateValues();
					}
				}
				finally
				{
					JobPool.DecrementCalculationCounter();
				}
				e.NextInterval = 250;
			}
		}

		#endregion Private Finances

		#region Products Summary List

		/// <summary>
		/// Triggers the calculation of Business Products Summary List.
		/// </summary>
		[Affects(Business.ProductsSummaryItems)]
		[DependsOn(Units.UnitTypes)]
		[DependsOn(Units.UnitTypes, Metric.FirstYearToSaleMarket)]
		[DependsOn(Units.UnitTypes, Metric.FirstYearToSaleShared)]
		[DependsOn(Units.UnitTypes, Metric.FirstYearToRentMarket)]
		[DependsOn(Units.UnitTypes, Metric.FirstYearToRentIntermediate)]
		[DependsOn(Units.UnitTypes, Metric.FirstYearToRentAffordable)]
		[DependsOn(Units.UnitTypes, Metric.FirstYearToRentSocial)]
		[DependsOn(Units.UnitTypes, Metric.FirstYearToRentSupported)]
		[DependsOn(Units.UnitTypes, Metric.FirstYearToSaleUnitsCount)]
		[DependsOn(Units.UnitTypes, Metric.FirstYearToRentUnitsCount)]
		[DependsOn(Units.UnitTypes, Metric.TotalDevelopmentCosts)]
		[DependsOn(Units.UnitTypes, Metric.InterimInt)]
		[DependsOn(Units.UnitTypes, Metric.UnitTypesStockFlag)]
		[DependsOn(Units.UnitTypes, Metric.GrantUnit)]
		[DependsOn(Units.UnitTypes, Metric.GrantRequired)]
		[DependsOn(Units.UnitTypes, Metric.GrantAvailable)]
		[DependsOn(Units.UnitTypes, Metric.GrantBorrowingCost)]
		[DependsOn(Cost.TotalSchemeCost)]
		[DependsOn(Metric.BondServicingAverage)]
		public void CalculateProductsSummaryItems()
		{
			// Signals a product summary recalculation instead of computing the list inline.
			SetProductSummarySignal();
		}

		[Affects(Business.ProductsSummaryItems)]
		[Affects(Business.ProductSummaryItemHasMarketSales_SingleValue)]
		[Affects(Calc.ReturnOnCapital)]
		[Affects(Business.ProductSummaryItemHasSharedOwnership_SingleValue)]
		[Affects(Business.ProductSummaryItemProductHasMarketSales_SingleValue)]
		[Affects(Business.ProductSummaryItemHasSocialRent_SingleValue)]
		[Affects(Business.ProductSummaryItemHasSupportedRent_SingleValue)]
		[Affects(Business.ProductSummaryItemHasResale_SingleValue)]
		[Affects(Business.ProductSummaryItemHasOutrightSales_SingleValue)]
		[Affects(Business.ProductSummaryItemNetConstructionCostNPV_SingleValue)]
		[Affects(Business.ProductSummaryItemTotalLosses_SingleValue)]
		[Affects(Business.ProductSummaryItemBondServicingAverage_SingleValue)]
		[Affects(Business.ProductSummaryItemGrantRequired_SingleValue)]
		[Affects(Business.ProductSummaryItemGrantAvailable_SingleValue)]
		[Affects(Business.ProductSummaryItemHasAffordableRent_SingleValue)]
		[Affects(Metric.FirstYearToSaleMarket)]
		[Affects(Metric.FirstYearToSaleShared)]
		[Affects(Business.ProductSummaryItemHasMarketRent_SingleValue)]
		[Affects(Metric.TotalDevelopmentCosts)]
		[Affects(Business.ProductSummaryItemHasIntermediateRent_SingleValue)]
		[Affects(Business.ProductSummaryItemHasRentToBuy_SingleValue)]
		[Affects(Business.ProductSummaryItemGrantBorrowingCost_SingleValue)]
		public bool CalculateProductSummaryList()
		{
			// Delegates to the internal builder and always returns true, whatever that builder
			// does.
			InternalCalculateProductSummaryList();
			return true;
		}

		#endregion Products Summary List
	}
}
