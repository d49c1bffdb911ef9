/*
 * Represents one cashflow year built from four quarterly children, whose figures it rolls up into
 * year-level values. New creates the quarters three months apart and seeds the year's per-item
 * value lists with the sums of the matching quarter entries. CalculateTotals recomputes each
 * quarter first, then sums flow figures and takes opening balances from the first quarter and
 * closing or running figures from the last. The Set methods pass stream data down to the quarters
 * with an index that steps by three per quarter, and each mutating call marks the combined
 * cashflow as changed. CostSubsidyStreams carries per-item settings arrays for the cost and
 * subsidy categories and disposes them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json;
using Interfaces;
using DRABETRO.BL.Core;

using ProValCashflow;

namespace ProValCashflow
{
    public class CashflowYear : CashflowItemGroup, ISerialiseXML, ILTCFItem
    {
        #region Constructors
        public CashflowYear(CombinedCashflow cashflow, DateTime startDate) : base(cashflow, startDate)
        {
            Title = startDate.Year.ToString();
            // Worked example: a start year of 2023 gives "2023/24" and 2009 gives "2009/10", but
            // 2099 gives "2099/0" and 2000 gives "2000/1", since the modulo result is formatted
            // without zero padding.
            LongTitle = String.Format("{0}/{1}", startDate.Year, (startDate.Year + 1) % 100);
        }

        public static CashflowYear New(CombinedCashflow cashflow, DateTime startDate)
        {
            var me = new CashflowYear(cashflow, startDate);
            // Creates quarters at month offsets 0, 3, 6 and 9 from the year's date, so Children
            // holds exactly four quarters in date order.
            for (int i = 0; i < 4; i++)
            {
                var d = me.Date.AddMonths(i * 3);
                var child = CashflowQuarter.New(cashflow, d);
                me.Children.Add(child);
            }

            // Index i addresses both cashflow.SubsidySources and every quarter's SubsidyValues, so
            // these must line up item for item; the count comes from the first quarter only.
            lock (me.SubsidyValuesLock)
            {
                me.SubsidyValues.Clear();
                for (int i = 0; i < me.Children[0].SubsidyValues.Count(); i++)
                {
                    // The year's value is the sum of the four quarters' entries at index i, and
                    // editability is copied from the first quarter's first entry, which is only
                    // read once the loop has at least one item.
                    CombinedCashflowInjector.AddNew(me.SubsidyValues, cashflow, cashflow.SubsidySources[i].Item, me.Children.Sum(child => child.SubsidyValues[i].Value), me.Children[0].SubsidyValues[0].IsEditable);
                }
            }

            // The acquisition, works, fees and other-cost lists are rebuilt in the same way as
            // subsidy, but without taking a lock.
            me.AcquisitionValues.Clear();
            for (int i = 0; i < me.Children[0].AcquisitionValues.Count(); i++)
            {
                CombinedCashflowInjector.AddNew(me.AcquisitionValues, cashflow, cashflow.AcqItems[i].Item, me.Children.Sum(child => child.AcquisitionValues[i].Value), me.Children[0].AcquisitionValues[0].IsEditable);
            }

            me.WorksValues.Clear();
            for (int i = 0; i < me.Children[0].WorksValues.Count(); i++)
            {
                CombinedCashflowInjector.AddNew(me.WorksValues, cashflow, cashflow.WksItems[i].Item, me.Children.Sum(child => child.WorksValues[i].Value), me.Children[0].WorksValues[0].IsEditable);
            }

            me.FeesValues.Clear();
            for (int i = 0; i < me.Children[0].FeesValues.Count(); i++)
            {
                CombinedCashflowInjector.AddNew(me.FeesValues, cashflow, cashflow.FeesItems[i].Item, me.Children.Sum(child => child.FeesValues[i].Value), me.Children[0].FeesValues[0].IsEditable);
            }

            me.OtherCostsValues.Clear();
            for (int i = 0; i < me.Children[0].OtherCostsValues.Count(); i++)
            {
                CombinedCashflowInjector.AddNew(me.OtherCostsValues, cashflow, cashflow.OtherCostsItems[i].Item, me.Children.Sum(child => child.OtherCostsValues[i].Value), me.Children[0].OtherCostsValues[0].IsEditable);
            }

            cashflow.SetSomethingChanged();

            return me;
        }
        #endregion
        #region Properties

        /// <summary>
        /// Years are not linked to neighbouring items through this interface; both Previous and
        /// Next always return null.
        /// </summary>
        public ILTCFItem Previous
        {
            get { return null; }
        }

        public ILTCFItem Next
        {
            get { return null; }
        }

        #endregion
        #region Methods

        /// <summary>
        /// Quarters are recalculated before aggregating so the sums and copied balances use fresh
        /// quarter figures; the Children[0] and Children[3] reads need all four quarters to be
        /// present.
        /// </summary>
        public override void CalculateTotals()
        {
            foreach (var child in Children)
            {
                child.CalculateTotals();
            }

            base.CalculateTotals();
            // Opening balances come from the first quarter, while closing balances and running
            // totals further down come from the fourth.
            OpeningDevelopmentBalance = Children[0].OpeningDevelopmentBalance;
            OpeningLongTermBalance = Children[0].OpeningLongTermBalance;
            OpeningCumulativeCashflow = Children[0].OpeningCumulativeCashflow;
            OpeningCumulativePostDevCF = Children[0].OpeningCumulativePostDevCF;

            // Capital
            Capital = Children.Sum(quarter => quarter.Capital);
            Subsidy = Children.Sum(quarter => quarter.Subsidy);
            Sales = Children.Sum(quarter => quarter.Sales);
            InitialSale = Children.Sum(quarter => quarter.InitialSale);
            // Staircasing
            Staircasing = Children.Sum(quarter => quarter.Staircasing);
            SetAside = Children.Sum(quarter => quarter.SetAside);
            GroundRentSales = Children.Sum(quarter => quarter.GroundRentSales);

            // Outgoings
            Acquisition = Children.Sum(quarter => quarter.Acquisition);
            Works = Children.Sum(quarter => quarter.Works);
            Fees = Children.Sum(quarter => quarter.Fees);
            OtherCosts = Children.Sum(quarter => quarter.OtherCosts);

            OtherReceipts = Children.Sum(quarter => quarter.OtherReceipts);
            DevelopmentInterest = Children.Sum(quarter => quarter.DevelopmentInterest);
            LongTermInterest = Children.Sum(quarter => quarter.LongTermInterest);
            Interest = DevelopmentInterest + LongTermInterest;
            // Worked example: DevelopmentInterest 100 with LongTermInterest 50 gives LoanInterest
            // 100; with LongTermInterest -30 it gives 70.
            LoanInterest = DevelopmentInterest + Math.Min(0, LongTermInterest); // ignore positive LongTerm, only allow negative
            // Interest cover is taken from the last quarter as a point-in-time figure rather than
            // summed.
            InterestCover = Children[3].InterestCover;

            ClosingDevelopmentBalance = Children[3].ClosingDevelopmentBalance;
            ClosingLongTermBalance = Children[3].ClosingLongTermBalance;
            CrossSubsidy = Children.Sum(quarter => quarter.CrossSubsidy);
            CashflowBeforeInterest = Children.Sum(quarter => quarter.CashflowBeforeInterest);
            CashflowIncInterest = Children.Sum(quarter => quarter.CashflowIncInterest);
            CumulativeCashflow = Children[3].CumulativeCashflow; // quarter.CumulativeCashflow is a running total
            LoanRepayment = Children.Sum(quarter => quarter.LoanRepayment);

            CapitalRevenueXSubsidy = Children.Sum(month => month.CapitalRevenueXSubsidy);
            CapitalRevenueXSubsidyLoan = Children.Sum(month => month.CapitalRevenueXSubsidyLoan);

            CumulativePostDevCF = Children[3].CumulativePostDevCF;

            _Cashflow.SetSomethingChanged();
        }

        /// <summary>
        /// Keeps the quarters three months apart after the year's date moves, then rebuilds both
        /// titles in the same format as the constructor.
        /// </summary>
        public override void OnDateChanged()
        {
            base.OnDateChanged();
            for (int x = 0; x < Children.Count; x++)
            {
                Children[x].Date = Date.AddMonths(x*3);
            }

            Title = Date.Year.ToString();
            LongTitle = String.Format("{0}/{1}", Date.Year, (Date.Year + 1) % 100);
        }

        /// <summary>
        /// Worked example: offset 12 gives the quarters stream indexes 12, 15, 18 and 21; a child
        /// that is not a CashflowQuarter makes the cast throw InvalidCastException.
        /// </summary>
        public void SetReceipts(SalesStreams streams, int offset = 0)
        {
            int i = offset;
            foreach (var child in Children)
            {
                ((CashflowQuarter)child).SetReceipts(streams, i);
                i += 3;
            }

            _Cashflow.SetSomethingChanged();
        }

        /// <summary>
        /// Uses the same three-step index scheme as SetReceipts; the commercial flag is passed
        /// unchanged to every quarter.
        /// </summary>
        public void SetRent(decimal[] rentStream, bool isCommercial, int offset = 0)
        {
            int i = offset;
            foreach (var child in Children)
            {
                ((CashflowQuarter)child).SetRent(rentStream, isCommercial, i);
                i += 3;
            }

            _Cashflow.SetSomethingChanged();
        }

        public void SetAllowances(AllowanceStreams streams, int offset = 0)
        {
            int i = offset;
            foreach (var child in Children)
            {
                ((CashflowQuarter)child).SetAllowances(streams, i);
                i += 3;
            }

            _Cashflow.SetSomethingChanged();
        }

        /// <summary>
        /// Two indexes advance together by three per quarter: offset locates data within the
        /// streams, while realIdx is a separate position that the quarter also receives.
        /// </summary>
        internal void SetCostsAndSubsidy(CostSubsidyStreams streams, int offset, int realIdx)
        {
            int i = offset;
            foreach (var child in Children)
            {
                ((CashflowQuarter)child).SetCostsAndSubsidy(streams, i, realIdx);
                i += 3;
                realIdx += 3;
            }

            _Cashflow.SetSomethingChanged();
        }

        /// <summary>
        /// The finally block writes the end element even if the body throws, so the writer's
        /// element nesting stays balanced.
        /// </summary>
        public void Serialize(DRABETRO_XmlWriter writer, int? idx = null)
        {
            try
            {
                writer.WriteStartElement("CashflowYear");

                SerializeBody(writer);
            }
            finally
            {
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Base fields are written first, then each quarter's own element nested inside Quarters
        /// and CollectionItems, in child order.
        /// </summary>
        public override void SerializeBody(DRABETRO_XmlWriter writer)
        {
            base.SerializeBody(writer);

            writer.WriteStartElement("Quarters");
            writer.WriteStartElement("CollectionItems");
            foreach (CashflowQuarter child in Children)
            {
                child.Serialize(writer);
            }
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        public decimal GetPRA()
        {
            return PRA;
        }

        public void SetPRA(decimal value)
        {
            PRA = value;
        }

        public override void Dispose()
        {
            base.Dispose();
        }
        
        #endregion
    }

    /// <summary>
    /// Groups the settings arrays for each cost and subsidy category, keyed by item Guid; as a
    /// struct, copies share the same dictionaries.
    /// </summary>
    public struct CostSubsidyStreams
    {
        // Guid is the itemId and it will only get passed not null for the strands (ie all the revenue streams)
        public Dictionary<Guid, CombinedCashflowItemSettings<decimal>[]> acquisitionStreams;
        public Dictionary<Guid, CombinedCashflowItemSettings<decimal>[]> worksStreams;
        public Dictionary<Guid, CombinedCashflowItemSettings<decimal>[]> feeStreams;
        public Dictionary<Guid, CombinedCashflowItemSettings<decimal>[]> otherCostStreams;
        public Dictionary<Guid, CombinedCashflowItemSettings<decimal>[]> subsidyStreams;

        /// <summary>
        /// A null dictionary is skipped; otherwise every settings item in every array is disposed,
        /// but the dictionary itself is left intact.
        /// </summary>
        private void CleanUpStreams(Dictionary<Guid, CombinedCashflowItemSettings<decimal>[]> streams)
        {
            if (streams == null)
            {
                return;
            }

            foreach (var stream in streams.Values)
            {
                foreach (var item in stream)
                {
                    item.Dispose();
                }
            }
        }

        /// <summary>
        /// Each category is disposed and then set to null, so a second call on the same struct
        /// value finds nulls and does nothing; other copies of the struct still hold the
        /// dictionaries, whose items are now disposed.
        /// </summary>
        public void Dispose()
        {
            CleanUpStreams(acquisitionStreams);
            acquisitionStreams = null;
            CleanUpStreams(worksStreams);
            worksStreams = null;
            CleanUpStreams(feeStreams);
            feeStreams = null;
            CleanUpStreams(otherCostStreams);
            otherCostStreams = null;
            CleanUpStreams(subsidyStreams);
            subsidyStreams = null;
        }
    }

}
