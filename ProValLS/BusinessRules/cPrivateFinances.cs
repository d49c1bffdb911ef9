/*
 * Keeps one cPrivateFinance row for each product type found on the appraisal's valid unit types,
 * plus one appraisal row with no product type that holds the totals. Update rebuilds the set of
 * rows. It creates the appraisal row if missing, zeroes every row, and adds each valid unit type's
 * values multiplied by its SafeUnits into its product row. It then drops rows that have no units
 * and calls UpdateTotal. UpdateValues recomputes the sums for product rows that already exist
 * without adding or removing rows, and it also fills Month1Sales and FutureSales. UpdateTotal
 * copies the summed product rows into the appraisal row and onto the appraisal. The
 * UpdateSchemeCostAdjustment and UpdateCapitalContribution methods work in the other direction and
 * spread a product-level amount evenly per unit across the matching unit types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using DRABETRO.BL.Core;

using System.Reflection;
using Interfaces;
using LandscapeHelper;
using SelleRia;

namespace ProValLS.BusinessRules
{
	public class cPrivateFinances : ThreadSafeCollection<cPrivateFinance>
	{
		public cBusinessAppraisal Appraisal;

		public QueueNode QueueNode_Update { get; set; }
		public QueueNode QueueNode_UpdateValues { get; set; }
		public QueueNode QueueNode_UpdateTotal { get; set; }

		public cPrivateFinances(ICalculator parent, int propID)
			: this(parent, null, propID)
		{ }

		public cPrivateFinances(ICalculator parent, PropertyInfo parentProperty, int propID)
			: base(parent, parentProperty, propID)
		{
		}
		/// <summary>
		/// If the parent is not a cBusinessAppraisal, Appraisal stays null and this is only logged.
		/// Every update method then returns early without doing anything.
		/// </summary>
		protected override void PrepareInitialisation(ICalculator parent)
		{
			Appraisal = parent as cBusinessAppraisal;
			if (Appraisal == null)
				Converter.WriteToLog(() => "I expected \"parent.ParentElement\" to be a cBusinessAppraisal.");

		}

		public override void Dispose()
		{
			base.Dispose();
			Appraisal = null;
		}

		/// <summary>
		/// Spreads a product-level amount evenly per unit. Example: value 1200 with matching valid
		/// unit types of 3 and 1 SafeUnits gives total 4, so each gets LoanAdjustment 300. Update
		/// then multiplies this back to 3×300 + 1×300 = 1200.
		/// </summary>
		public void UpdateSchemeCostAdjustment(IProductType pt, decimal value)
		{
			lock (this)
			{
				if (Appraisal == null || pt == null)
					return;

				int total = 0;
				foreach (var unit in Appraisal.UnitTypes)
				{
					if (unit.DrabetroProductTypeObject.GetValue() != null && pt != null && unit.DrabetroProductTypeObject.GetValue().ptID == pt.ptID)
						if ((bool)unit.IsValid) total += unit.SafeUnits;
				}
				// No matching units means there is nothing to divide by. The existing adjustments
				// are left unchanged.
				if (total < 1)
					return;

				foreach (var unit in Appraisal.UnitTypes)
				{
					if ((bool)unit.IsValid && unit.DrabetroProductTypeObject.GetValue() != null && unit.DrabetroProductTypeObject.GetValue().ptID == pt.ptID)
						unit.LoanAdjustment.SetValue(Converter.Divide(value, total) ?? 0);
				}
			}
		}
		/// <summary>
		/// The same reason string is copied to every valid unit type of this product type.
		/// </summary>
		public void UpdateSchemeCostAdjustmentReason(IProductType pt, string value)
		{
			lock (this)
			{
				if (Appraisal == null || pt == null)
					return;

				foreach (var unit in Appraisal.UnitTypes)
				{
					if ((bool)unit.IsValid && unit.DrabetroProductTypeObject.GetValue() != null && unit.DrabetroProductTypeObject.GetValue().ptID == pt.ptID)
						unit.AdditionalLoanAdjustmentReason.SetValue(value);
				}
			}
		}
		/// <summary>
		/// Works the same way as UpdateSchemeCostAdjustment, but writes the per-unit share to
		/// AdditionalCapitalContribution.
		/// </summary>
		public void UpdateCapitalContribution(IProductType pt, decimal value)
		{
			lock (this)
			{
				if (Appraisal == null || pt == null)
					return;

				int total = 0;
				foreach (var unit in Appraisal.UnitTypes)
				{
					if ((bool)unit.IsValid && unit.DrabetroProductTypeObject.GetValue() != null && unit.DrabetroProductTypeObject.GetValue().ptID == pt.ptID)
						total += unit.SafeUnits;
				}

				if (total < 1)
					return;
					
				foreach (var unit in Appraisal.UnitTypes)
				{
					if ((bool)unit.IsValid && unit.DrabetroProductTypeObject.GetValue() != null && unit.DrabetroProductTypeObject.GetValue().ptID == pt.ptID)
						unit.AdditionalCapitalContribution.SetValue(Converter.Divide(value, total) ?? 0);
				}
			}
		}

		[Affects(5002, 6392)]
		[Affects(5002, 6398)]
		[Affects(5002, 6393)]
		[Affects(5002, 6394)]
		[Affects(5002, 6395)]
		[Affects(5002, 6396)]
		[Affects(5002, 6397)]
		[ExternalDependency(ExternalDependency.Sources.Questions, DataLinkEnum.Questions.DRABETRO_Product_Type_As_Dev_Val_Cost)]
		public void Update()
		{//This will hook into anything with a list of units with one product type
			lock (this)
			{
				if (Appraisal == null) return;
				//Clear values
				foreach (var item in this)
					item.ClearValues();

				// The appraisal row is identified by its null ProductType. It is inserted at index
				// 0 and flagged IsAppraisal so the removal step below keeps it.
				var owList1 = Helper.GetFirst(this.Where(f => f.ProductType.GetValue() == null));

				if (owList1 == null)
				{
					owList1 = new cPrivateFinance(this, 6389);
					owList1.Header.SetValue(International.LocalisedWithComment("Appraisal", ""));
					owList1.IsAppraisal = true;
					Insert(0, owList1);
				}

				// Update adds onto existing row values, so zeroing them first stops repeated calls
				// from doubling the sums.
				ClearValues();

				List<Guid> productIDs = new List<Guid>();

				try
				{
					//Loop through units, adding values to multiple valuations lists
					foreach (var unit in Appraisal.UnitTypes)
					{
						// Only the DrabetroProductTypeObject property is null-checked here, not
						// the value it holds.
						if (unit.IsValid.GetValue() && unit.DrabetroProductType.GetValue() != null && unit.DrabetroProductTypeObject != null)
						{
							if (!productIDs.Contains(unit.DrabetroProductTypeObject.GetValue().ptID))
								productIDs.Add(unit.DrabetroProductTypeObject.GetValue().ptID);

							// Rows are matched by ptID. A new row takes its header from the
							// product type and looks up its colour in AllProductData by that
							// header.
							cPrivateFinance valuation = Helper.GetFirst(this.Where(f => f.ProductType.GetValue() != null && f.ProductType.GetValue().ptID == unit.DrabetroProductTypeObject.GetValue().ptID));

							if (valuation == null)
							{
								valuation = new cPrivateFinance(this, 6389);
								valuation.ProductType.SetValue(unit.DrabetroProductTypeObject.GetValue());
								valuation.Header.SetValue(unit.DrabetroProductType.GetValue());
								if (valuation.Colour == null)
									valuation.Colour = new Bindable<Brush>(this, int.MinValue);
								valuation.Colour.Value = cProValBase.AllProductData[valuation.Header]?.BackgroundColour;
								Add(valuation);
								NotifyRebuild();
							}

							Answer<decimal> marketSalesValue = valuation.MarketSalesValue;
							var currentVal = valuation.MarketSalesValue.GetValue();
							var newVal = (unit.MarketValue.GetValue() * unit.SafeUnits);

							// MarketValue times SafeUnits can be null, and a missing market value
							// counts as zero.
							marketSalesValue.SetValue(currentVal + (newVal ?? 0)); 

							valuation.NetLoan.SetValue(valuation.NetLoan.GetValue() + (unit.NetLoan.GetValue() * unit.SafeUnits));
							valuation.SchemeCost.SetValue(valuation.SchemeCost.GetValue() + (unit.TotalSchemeCost.GetValue() * unit.SafeUnits));
							valuation.Subsidy.SetValue(valuation.Subsidy.GetValue() + (unit.TotalSubsidy.GetValue() * unit.SafeUnits));

							valuation.SchemeCostAdjustment.SetValue(valuation.SchemeCostAdjustment.GetValue() + unit.LoanAdjustment.GetValue() * unit.SafeUnits, false);
							// Overwritten for every unit type, so the reason from the last
							// matching unit type wins.
							valuation.SchemeCostAdjustmentReason.SetValue(unit.AdditionalLoanAdjustmentReason.GetValue());
							valuation.CapitalContribution.SetValue(valuation.CapitalContribution.GetValue() + unit.AdditionalCapitalContribution.GetValue() * unit.SafeUnits, false);

							valuation.SumUnits += unit.SafeUnits;
						}
					}
				}
				finally
				{
					// Runs even if summing throws. It calls TriggerUpdates on the two values that
					// were written with a false second argument here and in ClearValues.
					foreach (var owList in this)
					{
						owList.SchemeCostAdjustment.Value.TriggerUpdates();
						owList.CapitalContribution.Value.TriggerUpdates();
					}
				}

				// Rows to drop are gathered first because removing them while enumerating the
				// collection would modify it mid-loop. A product row goes when it has no units or
				// its product is no longer on any valid unit type.
				var toRemove = new List<cPrivateFinance>();
				foreach (var item in this)
				{
					if (item.IsAppraisal) continue;
					if (item.SumUnits <= 0 || !productIDs.Contains(item.ProductType.GetValue().ptID))
						toRemove.Add(item);
				}

				foreach (var item in toRemove)
				{
					Remove(item);
				}

				UpdateTotal();
			}
		}

		private void ClearValues()
		{
			foreach (var item in this)
			{
				item.MarketSalesValue.SetValue(0M);
				item.NetLoan.SetValue(0M);
				item.SchemeCost.SetValue(0M);
				item.Subsidy.SetValue(0M);
				item.SchemeCostAdjustment.SetValue(0M, false);
				item.CapitalContribution.SetValue(0M, false);
				item.SumUnits = 0;
			}
		}

		[Affects(5002, 6392)]
		[Affects(5002, 6398)]
		[Affects(5002, 6393)]
		[Affects(5002, 6394)]
		[Affects(5002, 6395)]
		[Affects(5002, 6396)]
		[Affects(5002, 6397)]
		public void UpdateValues()
		{//This will hook into anything that HAS a list of cPrivateFinance, not when it's added or removed
			lock (this)
			{
				if (Appraisal == null)
					return;
				// Depends on Update having created the appraisal row. Without that row nothing is
				// recomputed.
				if (Helper.GetFirst(this.Where(f => f.ProductType.GetValue() == null)) == null)
					return;
				List<Guid> productIDs = new List<Guid>();
				// Product types with no existing row are skipped, so this method never adds or
				// removes rows.
				foreach (var product in Appraisal.UsedProductTypes)
				{
					if (!productIDs.Contains(product.ptID))
						productIDs.Add(product.ptID);

					cPrivateFinance valuation = this.FirstOrDefault(f => f.ProductType.GetValue() != null && f.ProductType.GetValue().ptID == product.ptID);
					if (valuation != null)
					{
						decimal marketValue = 0, netLoan = 0, schemeCost = 0, subsidy = 0, month1Sales = 0, futureSales = 0;
					    decimal loanAdjustment = 0;
						string loanAdjustmentReason = "";
						decimal capitalContribution = 0;
						foreach (var unit in Appraisal.UnitTypes.Where((unit) => (bool)unit.IsValid && unit.DrabetroProductTypeObject.GetValue() != null && unit.DrabetroProductTypeObject.GetValue().ptID == product.ptID))
						{
							marketValue += ((unit.MarketValue.GetValue() * unit.SafeUnits) ?? 0);

							netLoan += (unit.NetLoan.GetValue() * unit.SafeUnits);
							schemeCost += (unit.TotalSchemeCost.GetValue() * unit.SafeUnits);
							subsidy += (unit.TotalSubsidy.GetValue() * unit.SafeUnits);
							month1Sales += ((decimal)unit.Month1Sales * unit.SafeUnits);
							futureSales += ((decimal)unit.FutureSales * unit.SafeUnits);
							loanAdjustment += (unit.LoanAdjustment.GetValue() * unit.SafeUnits);
							// As in Update, the last matching unit type's reason is the one kept.
							loanAdjustmentReason = unit.AdditionalLoanAdjustmentReason.GetValue();
							capitalContribution += (unit.AdditionalCapitalContribution.GetValue() * unit.SafeUnits);
						}

						//Set values
						valuation.MarketSalesValue.SetValue(marketValue);
						valuation.NetLoan.SetValue(netLoan);
						valuation.SchemeCost.SetValue(schemeCost);
						valuation.Subsidy.SetValue(subsidy);
						valuation.Month1Sales.SetValue(month1Sales);
						valuation.FutureSales.SetValue(futureSales);
						valuation.SchemeCostAdjustment.SetValue(loanAdjustment);
						valuation.SchemeCostAdjustmentReason.SetValue(loanAdjustmentReason);
						valuation.CapitalContribution.SetValue(capitalContribution);
					}
				}
				UpdateTotal();
			}
		}
		[Affects(5002, 6392)]
		[Affects(5002, 6398)]
		[Affects(5002, 6393)]
		[Affects(5002, 6394)]
		[Affects(5002, 6395)]
		[Affects(5002, 6396)]
		[Affects(5002, 6397)]
		[Affects(5002, 6399)]
		[Affects(5002, 6400)]
		[Affects(5077)]
		[Affects(5745)]
		[Affects(5562)]
		public void UpdateTotal()
		{
			// Takes no lock of its own. Update and UpdateValues call it while already holding the
			// lock.
			if (Appraisal == null) return;
            var owList = Helper.GetFirst(this.Where(f => f.ProductType.GetValue() == null));
            if (owList == null) return;

			decimal schemeCost = 0, schemeCostAdjustment = 0, subsidy = 0, netLoan = 0, resSensMarketValue = 0, capitalContribution = 0, month1Sales = 0, futureSales = 0;
            // Only product rows are summed, so the appraisal row's previous totals are not added
            // into themselves.
            foreach (var item in this)
            {
                if (item.ProductType.GetValue() != null)
                {
                    schemeCost += item.SchemeCost.GetValue();
                    schemeCostAdjustment += item.SchemeCostAdjustment.GetValue();
                    subsidy += item.Subsidy.GetValue();
                    netLoan += item.NetLoan.GetValue();
                    resSensMarketValue += item.MarketSalesValue.GetValue();
                    capitalContribution += item.CapitalContribution.GetValue();
                    month1Sales += item.Month1Sales.GetValue();
                    futureSales += item.FutureSales.GetValue();
                }
            }
            owList.SchemeCost.SetValue(schemeCost);
            owList.SchemeCostAdjustment.SetValue(schemeCostAdjustment);
            owList.Subsidy.SetValue(subsidy);
            owList.NetLoan.SetValue(netLoan);
            owList.MarketSalesValue.SetValue(resSensMarketValue);
            owList.CapitalContribution.SetValue(capitalContribution);
            owList.Month1Sales.SetValue(month1Sales);
            owList.FutureSales.SetValue(futureSales);
            // The appraisal's RslContribution and CapitalContribution both receive the same
            // capital contribution total.
            Appraisal.RslContribution.SetValue(owList.CapitalContribution.GetValue());
            Appraisal.CapitalContribution.SetValue(owList.CapitalContribution.GetValue());
            Appraisal.LoanAdjustmentAmount.SetValue(owList.SchemeCostAdjustment.GetValue());
		}

		/// <summary>
		/// Delegates to each row and takes no lock.
		/// </summary>
		public void ComputeNetLoan()
		{
			foreach (var item in this)
			{
				item.ComputeNetLoan();
			}
		}

		/// <summary>
		/// The stored element is skipped, so no rows are read back from it. Rows come only from
		/// Update.
		/// </summary>
		public override bool? Deserialize(DRABETRO_XmlReader source)
		{
			source.SkipElement();
			return false;
		}
	}
}
