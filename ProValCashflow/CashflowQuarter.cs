/*
 * Groups three consecutive CashflowMonth children into a quarter. New creates the months and seeds
 * the quarter's own cost and subsidy collections with the month sums. The Set methods copy values
 * from shared monthly streams into the three months, starting at a given offset, and use zero for
 * any month that falls outside a stream. CalculateTotals takes opening figures from the first
 * month, closing figures from the third and sums the flows in between. Each mutating method ends
 * by calling SetSomethingChanged on the owning cashflow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DRABETRO.BL.Core;

namespace ProValCashflow
{
    public class CashflowQuarter : CashflowItemGroup, ISerialiseXML
    {
		public CashflowQuarter(CombinedCashflow cashflow, DateTime startDate)
			: base(cashflow, startDate)
		{
		}

		/// <summary>
		/// The months are dated at the start, start + 1 and start + 2 months, and each copies the
		/// cashflow's cost-timing flag.
		/// </summary>
		static public CashflowQuarter New(CombinedCashflow cashflow, DateTime start)
		{
			var output = new CashflowQuarter(cashflow, start);
			for(int i = 0; i < 3; ++i)
			{
				var child = new CashflowMonth();
				child.DevelopmentCostsOccurAtStartOfMonth = cashflow.DevelopmentCostsOccurAtStartOfMonth;
				child.Date = output.Date.AddMonths(i);
				child.Title = child.Date.ToString("MMM");
				child.LongTitle = child.Date.ToString("MMM yyyy");
				output.Children.Add(child);
			}

			// Each collection is cleared before it is rebuilt, so its entries line up by index
			// with the children's collections.
			output.SubsidyValues.Clear();

			// Create the expanders, populating them initially with the totals of all 
			// the child collections
			for(int i = 0; i < output.Children[0].SubsidyValues.Count(); ++i)
			{
				// Item i starts as the sum of item i over the three months. Editability for every
				// item is taken from the first month's first entry.
				CombinedCashflowInjector.AddNew(output.SubsidyValues, cashflow, cashflow.SubsidySources[i].Item, output.Children.Sum(child => child.SubsidyValues[i].Value), output.Children[0].SubsidyValues[0].IsEditable);
			}

			output.AcquisitionValues.Clear();

			// Create the expanders, populating them initially with the totals of all the
			// child collections
			for(int i = 0; i < output.Children[0].AcquisitionValues.Count(); ++i)
			{
				CombinedCashflowInjector.AddNew(output.AcquisitionValues, cashflow, cashflow.AcqItems[i].Item, output.Children.Sum(child => child.AcquisitionValues[i].Value), output.Children[0].AcquisitionValues[0].IsEditable);
			}

			output.WorksValues.Clear();

			// Create the expanders, populating them initially with the totals of all 
			// the child collections
			for(int i = 0; i < output.Children[0].WorksValues.Count(); ++i)
			{
				CombinedCashflowInjector.AddNew(output.WorksValues, cashflow, cashflow.WksItems[i].Item, output.Children.Sum(child => child.WorksValues[i].Value), output.Children[0].WorksValues[0].IsEditable);
			}

			output.FeesValues.Clear();

			// Create the expanders, populating them initially with the totals of all 
			// the child collections
			for(int i = 0; i < output.Children[0].FeesValues.Count(); ++i)
			{
				CombinedCashflowInjector.AddNew(output.FeesValues, cashflow, cashflow.FeesItems[i].Item, output.Children.Sum(child => child.FeesValues[i].Value), output.Children[0].FeesValues[0].IsEditable);
			}

			output.OtherCostsValues.Clear();

			// Create the expanders, populating them initially with the totals of all 
			// the child collections
			for(int i = 0; i < output.Children[0].OtherCostsValues.Count(); ++i)
			{
				CombinedCashflowInjector.AddNew(output.OtherCostsValues, cashflow, cashflow.OtherCostsItems[i].Item, output.Children.Sum(child => child.OtherCostsValues[i].Value), output.Children[0].OtherCostsValues[0].IsEditable);
			}

			cashflow.SetSomethingChanged();
			return output;
		}

		/// <summary>
		/// Opening figures are copied from the first month before base.CalculateTotals runs, and
		/// closing figures from the third month after it.
		/// </summary>
		public override void CalculateTotals()
		{
			OpeningDevelopmentBalance = Children[0].OpeningDevelopmentBalance;
			OpeningLongTermBalance = Children[0].OpeningLongTermBalance;
			OpeningCumulativeCashflow = Children[0].OpeningCumulativeCashflow;
			OpeningCumulativePostDevCF = Children[0].OpeningCumulativePostDevCF;

			DevelopmentInterest = Children.Sum(month => month.DevelopmentInterest);
			LongTermInterest = Children.Sum(month => month.LongTermInterest);
			Interest = (DevelopmentInterest + LongTermInterest);
			// LoanInterest is worked out from the quarter's summed interest, not by summing the
			// monthly values. For long-term interest of -5, 3 and 0 the quarter gives Math.Min(0,
			// -2) = -2, whereas the months' own LoanInterest shares sum to -5.
			LoanInterest = DevelopmentInterest + Math.Min(0, LongTermInterest);

			base.CalculateTotals();

			// Children[2] assumes that New built exactly three months.
			ClosingDevelopmentBalance = Children[2].ClosingDevelopmentBalance;
			ClosingLongTermBalance = Children[2].ClosingLongTermBalance;

			CrossSubsidy = Children.Sum(month => month.CrossSubsidy);
			CashflowBeforeInterest = Children.Sum(month => month.CashflowBeforeInterest);
			CashflowIncInterest = Children.Sum(month => month.CashflowIncInterest);
			CumulativeCashflow = Children[2].CumulativeCashflow;
			LoanRepayment = Children.Sum(month => month.LoanRepayment);
			CapitalRevenueXSubsidy = Children.Sum(month => month.CapitalRevenueXSubsidy);
			CapitalRevenueXSubsidyLoan = Children.Sum(month => month.CapitalRevenueXSubsidyLoan);
			CumulativePostDevCF = Children[2].CumulativePostDevCF;

			_Cashflow.SetSomethingChanged();
		}

		public const int financialYearStartMonth = 4;
		public const int offsetMonth = 8;
		/// <summary>
		/// Maps Date.Month + offsetMonth, which runs from 9 to 20, to a financial quarter starting
		/// in April: April gives index 12 and Q1, January gives index 9 and Q4, December gives
		/// index 20 and Q3.
		/// </summary>
		static public int[] quarters =
		{
			1, 1, 1, 2, 2, 2, 3, 3, 3, 4, 4, 4, 1, 1, 1, 2, 2, 2, 3, 3, 3, 4, 4, 4
		};

		public override void OnDateChanged()
		{
			base.OnDateChanged();
			for(int i = 0; i < Children.Count(); ++i)
			{
				Children[i].Date = Date.AddMonths(i);
			}

			UpdateTitle();
		}

		internal void UpdateTitle()
		{
			int q = quarters[Date.Month + offsetMonth];
			Title = Date.ToString("Q" + q);

			// January to March belong to the previous financial year, so February 2025 gives year
			// 24 and a label for Q4 of 24/25.
			int year = Date.Month >= financialYearStartMonth ? Date.Year : Date.Year - 1;
			year = year % 100;
			LongTitle = Date.ToString("Q" + q + " " + year + "/" + (year + 1));
		}

		/// <summary>
		/// offset is the stream index of the first month. Example: offset -1 gives the first month
		/// zeros and the second month index 0. Every stream is bounded by the length of
		/// initialSalesStream.
		/// </summary>
		public void SetReceipts(SalesStreams streams, int offset)
		{
			int maxIdx = streams.initialSalesStream.Length - 1;
			int idx = offset;
			foreach(CashflowMonth child in Children)
			{
				child.InitialSale = idx < 0 || idx > maxIdx ? 0 : streams.initialSalesStream[idx];
				child.Staircasing = idx < 0 || idx > maxIdx ? 0 : streams.staircasingStream[idx];
				child.SetAside = idx < 0 || idx > maxIdx ? 0 : streams.setAsideStream[idx];
				child.OtherReceipts = idx < 0 || idx > maxIdx ? 0 : streams.capitalReceiptsStream[idx];
				child.GroundRentSales = idx < 0 || idx > maxIdx ? 0 : streams.groundRentSalesStream[idx];
				child.SalesProportion = idx < 0 || idx > maxIdx ? 0 : streams.salesProportionStream[idx];
				child.Value = idx < 0 || idx > maxIdx ? 0 : streams.valueStream[idx];
				child.InflatedValue = idx < 0 || idx > maxIdx ? 0 : streams.inflatedValueStream[idx];

				++idx;
			}
			_Cashflow.SetSomethingChanged();
		}

		public void SetRent(decimal[] rentStream, bool isCommercial, int offset)
		{
			int idx = offset;
			int maxIdx = rentStream.Length - 1;
			foreach(CashflowItem child in Children)
			{
				// Out-of-range months get 0, and isCommercial decides which rent field receives
				// the value.
				decimal val = idx >= 0 && idx <= maxIdx ? rentStream[idx] : 0;

				if(isCommercial)
				{
					child.GrossCommercialRent = val;
				}
				else
				{
					child.GrossResidentialRent = val;
				}

				++idx;
			}
			_Cashflow.SetSomethingChanged();
		}

		public void SetAllowances(AllowanceStreams streams, int offset = 0)
		{
			int idx = offset;
			// All allowance streams are bounded by the length of managementStream, and months
			// outside it have every allowance set to zero.
			int maxIdx = streams.managementStream.Length - 1;
			foreach(CashflowItem child in Children)
			{
				if(idx >= 0 && idx <= maxIdx)
				{
					SetAllowancesForMonth(streams, idx, child);
				}
				else
				{
					child.Management = 0;
					child.Maintenance = 0;
					child.ManagingAgent = 0;
					child.Reinstatement = 0;
					child.OtherAllowance = 0;
					child.MajorRepairs = 0;
					child.ServiceCost = 0;
					child.GroundRent = 0;
					child.OtherIncome = 0;
					child.ServiceCharge = 0;
					child.Voids = 0;
				}
				++idx;
			}
			_Cashflow.SetSomethingChanged();
		}

		static void SetAllowancesForMonth(AllowanceStreams streams, int index, CashflowItem month)
		{
			month.Management = streams.managementStream[index];
			month.Maintenance = streams.maintenanceStream[index];
			month.ManagingAgent = streams.managingAgentStream[index];
			month.Reinstatement = streams.reinstatementStream[index];
			month.OtherAllowance = streams.otherAllowanceStream[index];
			month.MajorRepairs = streams.majorRepairsStream[index];
			month.ServiceCost = streams.serviceCostStream[index];
			month.GroundRent = streams.groundRentStream[index];
			month.OtherIncome = streams.otherIncomeStream[index];
			month.ServiceCharge = streams.serviceChargesStream[index];
			month.Voids = streams.voidsStream[index];
		}

		/// <summary>
		/// Two indices advance together: offset addresses streams that are not editable and realIdx
		/// addresses editable ones. Both are bounded by the length of the first acquisition stream.
		/// </summary>
		internal void SetCostsAndSubsidy(CostSubsidyStreams streams, int offset, int realIdx)
		{
			int idx = offset;
			int maxIdx = streams.acquisitionStreams.Values.First().Length - 1;
			foreach(CashflowItem child in Children)
			{
				SetAcquisitionForMonth(streams, realIdx, idx, maxIdx, child);
				SetWorksForMonth(streams, realIdx, idx, maxIdx, child);
				SetFeesForMonth(streams, realIdx, idx, maxIdx, child);
				SetOtherCostsForMonth(streams, realIdx, idx, maxIdx, child);
				SetSubsidyForMonth(streams, realIdx, idx, maxIdx, child);

				++idx;
				++realIdx;
			}
			_Cashflow.SetSomethingChanged();
		}

		void SetSubsidyForMonth(CostSubsidyStreams streams, int realIdx, int index, int max, CashflowItem month)
		{
			SetCostSubsidyForMonth(realIdx, index, max, month.SubsidyValues, _Cashflow.SubsidySources, streams.subsidyStreams);
		}

		void SetOtherCostsForMonth(CostSubsidyStreams streams, int realIdx, int index, int max, CashflowItem month)
		{
			SetCostSubsidyForMonth(realIdx, index, max, month.OtherCostsValues, _Cashflow.OtherCostsItems, streams.otherCostStreams);
		}

		void SetFeesForMonth(CostSubsidyStreams streams, int realIdx, int index, int max, CashflowItem month)
		{
			SetCostSubsidyForMonth(realIdx, index, max, month.FeesValues, _Cashflow.FeesItems, streams.feeStreams);
		}

		void SetWorksForMonth(CostSubsidyStreams streams, int realIdx, int index, int max, CashflowItem month)
		{
			SetCostSubsidyForMonth(realIdx, index, max, month.WorksValues, _Cashflow.WksItems, streams.worksStreams);
		}

		void SetAcquisitionForMonth(CostSubsidyStreams streams, int realIdx, int index, int max, CashflowItem month)
		{
			SetCostSubsidyForMonth(realIdx, index, max, month.AcquisitionValues, _Cashflow.AcqItems, streams.acquisitionStreams);
		}

		/// <summary>
		/// When the counts differ, the collection is rebuilt and items with no stream are skipped.
		/// Otherwise entry i is updated in place for cashflow item i. Editability comes from the
		/// stream's first element and decides which index is used.
		/// </summary>
		void SetCostSubsidyForMonth(int realIdx, int index, int max, MTObservableCollection<CombinedCashflowItemSettings<decimal>> valuesCollection, MTObservableCollection<CombinedCashflowItemSettings<string>> cashflowItems, Dictionary<Guid, CombinedCashflowItemSettings<decimal>[ ]> streams)
		{
			if(valuesCollection.Count != cashflowItems.Count)
			{
				valuesCollection.Clear();
				for(int i = 0; i < cashflowItems.Count; ++i)
				{
					var it = cashflowItems[i];
					if(streams.ContainsKey(it.ID))
					{
						var stream = streams[it.ID];
						var isEditable = stream[0].IsEditable;
						int iX = isEditable ? realIdx : index;
						CombinedCashflowInjector.AddNew(valuesCollection, _Cashflow, it.Item, iX < 0 || iX > max ? 0 : stream[iX].Value, isEditable);
					}
				}
			}
			else
			{
				for(int i = 0; i < cashflowItems.Count; ++i)
				{
					var it = cashflowItems[i];
					if(streams.ContainsKey(it.ID))
					{
						var stream = streams[it.ID];
						var isEditable = stream[0].IsEditable;
						int iX = isEditable ? realIdx : index;
						var v = valuesCollection[i];
						v.Value = iX < 0 || iX > max ? 0 : stream[iX].Value;
						v.IsEditable = isEditable;
					}
				}
			}
		}

		/// <summary>
		/// Months are written nested inside Months and CollectionItems elements within the quarter
		/// element.
		/// </summary>
		public void Serialize(DRABETRO_XmlWriter writer, int? idx = null)
        {
            try
            {
                writer.WriteStartElement("CashflowQuarter");

                SerializeBody(writer);

                writer.WriteStartElement("Months");
                writer.WriteStartElement("CollectionItems");
                foreach(CashflowMonth monthChild in Children)
                {
                    monthChild.Serialize(writer);
                }
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
            finally
            {
                writer.WriteEndElement();
            }
        }
    }
}
