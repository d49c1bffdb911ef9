/*
 * Holds a long-term loan cashflow as a collection of yearly items and supplies the per-year steps
 * that fill each item's figures, either from other figures on the same item or from the year
 * before. Reset first brings the collection to Helper.MAX_LTCF_YEARS items and resets each one.
 * Recalculate then allocates or clears the monthly cashflow arrays and clears LoanRepaymentMonth.
 * The Set* steps read values that earlier steps wrote, and opening loan and starting balance come
 * from the previous year, so years must be filled in order. Monthly interest is worked from
 * StartMonthlyCashflow and EndMonthlyCashflow, which this class only allocates and clears. Summary
 * queries such as peak loan, repayment year, breakeven years and interest-cover year scan the
 * finished items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using ProValLS.BusinessRules;
using System.Reflection;
using DRABETRO.BL.Core;
using Interfaces;
using System.Text;
using Newtonsoft.Json;
using LandscapeHelper;
using System.Runtime.CompilerServices;
namespace ProValLS.BusinessRules {
  public class cLTCFBase : cProValBase, ILTCFInfo, IDisposable {
    [PropIDAttribute(5594)]
    public ThreadSafeBasicCollection<ILTCFItemClassic> InternalItems { get; internal set; }
    public QueueNode QueueNode_DiscountPeriodChanged { get; set; }
    public QueueNode QueueNode_YearsChanged { get; set; }
    public cAppraisalSharedProperies Appraisal;
    /// <summary>
    /// Indexed by month from 0, as (12 * (year - 1)) + month; it stays null until the first
    /// Recalculate, so CalculateInterest needs Recalculate to have run first.
    /// </summary>
    protected decimal[] StartMonthlyCashflow;
    /// <summary>
    /// Read as the monthly payment by the FlexibleAmortised and default branch of
    /// CalculateInterest, using the same month index as StartMonthlyCashflow.
    /// </summary>
    protected decimal[] EndMonthlyCashflow;
    internal decimal InitialLoanToValue;

    [PropIDAttribute(5271)]
    public AnswerLight<string> Name { get; internal set; }

 
    public DateTime ltYearStart { get; set; }
    [PropIDAttribute(5593)]
    public AnswerLight<DateTime> TimeStamp { get; internal set; }
    public decimal TotalInterest { get; set; }
    [PropIDAttribute(5591)]
    public AnswerLight<decimal> TotalSetAside { get; internal set; }
    // CapitalGrowthRate for use in Opex & Capex model
    public decimal? CapitalGrowthRate { get; set; }
    [PropIDAttribute(5586)]
    public Answer<decimal?> CapitalValueOfScheme { get; internal set; }
    [PropIDAttribute(5588)]
    public Answer<int> DiscountPeriod { get; internal set; }
    [PropIDAttribute(5587)]
    public Answer<decimal?> DiscountedCapitalValue { get; internal set; }
    public decimal? IRR { get; set; }
    public DateTime? RevenueFirstExceedsCosts { get; set; }
    public int? CumulativeSurplusYear { get; set; }
    [PropIDAttribute(5272)]
    public AnswerLight<DateTime?> LoanRepaidBy { get; internal set; }
    [PropIDAttribute(5273)]
    public AnswerLight<decimal?> CapNetRevenueDeficit { get; internal set; }


    public decimal CumulativeSurplus { get; set; }
    /// <summary>
    /// Month index counted from 0 across all years; cleared by Recalculate and then set or cleared
    /// again during the monthly interest pass.
    /// </summary>
    public int? LoanRepaymentMonth { get; set; }
    /// <summary>
    /// Chooses the payment branch in CalculateInterest and the repayment branch in
    /// SetLoanRepaymentTotal.
    /// </summary>
    public LoanRepaymentMethods LoanRepaymentMethod { get; set; }
    [PropIDAttribute(5596)]
    public AnswerLight<LoanRepaymentMethods> LoanAPR { get; internal set; }
    /// <summary>
    /// Static, so it is built once and shared by every instance; it maps each row title in
    /// Transposed to a property of cLTCFItemBase.
    /// </summary>
    private static Dictionary<string, PropertyInfo> VisibleProperties = null;
    [ThreadStatic]
    private static StringBuilder _threadSafeStringBuilder = null;
    /// <summary>
    /// Reads the appraisal's NetLoanBeforeSales; the setter discards any value assigned to it.
    /// </summary>
    public virtual decimal OpeningLoan {
      get { return Appraisal.NetLoanBeforeSales; }
      set {
      }
    }
    /// <summary>
    /// Each read runs a full GetPeakLoan scan, and so does each read of PeakLoan.
    /// </summary>
    public byte PeakLoanYear { get { byte peakYear = 0; GetPeakLoan(out peakYear); return peakYear; } }
    public decimal PeakLoan { get { byte peakYear = 0; return GetPeakLoan(out peakYear); } }

    public virtual void CalculateMaxAnnualDeficitYear(int monthsOffset) {
    }
    /// <summary>
    /// monthsOffset is ignored; the live item collection is returned as it is.
    /// </summary>
    public IEnumerable<ILTCFItem> GetLongTermYears(int monthsOffset) {
      return InternalItems;
    }
    public ILTCFItem LastYear { get { return InternalItems.LastOrDefault(); } }
    public ILTCFItem GetLongTermYear(byte year, int monthsOffset) {
      return this[year];
    }
    public int InternalItemsCount { get { return InternalItems.Count; } }
    /// <summary>
    /// Builds one row per mapped property whose type is AnswerLight&lt;decimal&gt;, with columns
    /// Year1 to YearN where N is the appraisal's DiscountPeriod; properties of any other type
    /// produce no row.
    /// </summary>
    public List<LTCFTranspose> Transposed {
      get {
        if (VisibleProperties == null) {
          VisibleProperties = new Dictionary<string, PropertyInfo>();
          VisibleProperties.Add("Opening Loan", typeof(cLTCFItemBase).GetProperty("OpeningLoan"));
          VisibleProperties.Add("Handovers", typeof(cLTCFItemBase).GetProperty("HandoverFromDevCashflow"));
          VisibleProperties.Add("Interest", typeof(cLTCFItemBase).GetProperty("Interest"));
          VisibleProperties.Add("Receipts", typeof(cLTCFItemBase).GetProperty("Receipts"));
          VisibleProperties.Add("Loan Repayment", typeof(cLTCFItemBase).GetProperty("LoanRepaymentTotal"));
          VisibleProperties.Add("Closing Loan", typeof(cLTCFItemBase).GetProperty("ClosingLoan"));
          VisibleProperties.Add("Net Rent", typeof(cLTCFItemBase).GetProperty("NetRent"));
          VisibleProperties.Add("Rent + Receipts - Interest", typeof(cLTCFItemBase).GetProperty("NetRentReceiptsAndInterest"));
          VisibleProperties.Add("Cashflow", typeof(cLTCFItemBase).GetProperty("Cashflow"));
          VisibleProperties.Add("Balance", typeof(cLTCFItemBase).GetProperty("CumulativeBalance"));
        }
        var rv = new List<LTCFTranspose>();
        foreach (var kvp in VisibleProperties) {
          if (kvp.Value.PropertyType == typeof(AnswerLight<decimal>)) {
            // Any exception while filling a row, for example when a year has no item, drops only
            // that row; rows already built are kept.
            try {
              var lt = new LTCFTranspose {
                Title = kvp.Key
              };
              for (byte year = 1; year <= Appraisal.DiscountPeriod.GetValue(); year++) {
                var pi = typeof(LTCFTranspose).GetProperty("Year" + year);
                // year is a byte here, so this[year] uses the direct year lookup and not the
                // translating int indexer.
                var value = (AnswerLight<decimal>)(kvp.Value.GetValue(this[year]));
                // Decimal.Round with 0 places rounds halves to the nearest even number: 2.5
                // becomes 2 and 3.5 becomes 4.
                pi.SetValue(lt, Decimal.Round(value.GetValue(), 0));
              }
              rv.Add(lt);
            } catch (Exception) { }
          }
        }
        return rv;
      }
    }
    private static StringBuilder threadSafeStringBuilder {
      get {
        if (_threadSafeStringBuilder == null) {
          _threadSafeStringBuilder = new StringBuilder();
        }
        return _threadSafeStringBuilder;
      }
    }
    public override string saxGetElementPropertyName(string name) {
      return base.saxGetElementPropertyName(name);
    }
    // The LTCF doesn't process discount factor directly, but
    // it can be used to sync the UIs of units and consolidations
    public void SetDiscountPeriod(int years) {
      // Only stores the value; the DiscountPeriodChanged handler, tied to the same property ID
      // 5588, does the capping and recalculation.
      DiscountPeriod.SetValue(years);
    }
    public int GetDiscountPeriod() {
      return DiscountPeriod.GetValue();
    }
    /// <summary>
    /// Uses closing loans only; the strict &gt; keeps the earliest year on ties, and when no
    /// closing loan is positive it returns 0 with year 1. monthsOffset is not used.
    /// </summary>
    public decimal CalculatePeakLoan(out int peakLoanYear, int monthsOffset) {
      decimal peakLoan = 0;
      peakLoanYear = 1;
      foreach (ILTCFItemClassic item in InternalItems) {
        if (item.GetClosingLoan() > peakLoan) {
          peakLoan = item.GetClosingLoan();
          peakLoanYear = item.GetYear();
        }
      }
      return peakLoan;
    }
    /// <summary>
    /// SetLoanRepaymentTotal calls this in two of its branches, so any type that reaches those
    /// branches must override it.
    /// </summary>
    public virtual decimal GetLoanToPayOffBasedOnSales(byte year) {
      throw new NotImplementedException("GetLoanToPayOffBasedOnSales() has not been overidden");
    }

    #region Event Handling
    public event EventHandler RecalculateEvent;
    /// <summary>
    /// Raises the event only when there are subscribers, with this instance as sender.
    /// </summary>
    internal void OnRecalculateEvent() {
      if (RecalculateEvent != null) {
        RecalculateEvent(this, new EventArgs());
      }
    }
    #endregion

    #region Constructor & Setup
    public cLTCFBase(ICalculator parent, int propID)
      : this(parent, null, propID) { }

    /// <summary>
    /// Creates an empty item collection; Appraisal stays unset until SetParent is called.
    /// </summary>
    public cLTCFBase(ICalculator parent, PropertyInfo parentProperty, int propID) : base(parent, parentProperty, propID, null, null) {
      InternalItems = new ThreadSafeBasicCollection<ILTCFItemClassic>();
    }

    /// <summary>
    /// Appraisal must be set through this before any step that reads it; a parent element that is
    /// not a cBusinessAppraisal throws ArgumentException.
    /// </summary>
    internal virtual void SetParent(ICalculator parent) {
      Appraisal = parent.ParentElement as cBusinessAppraisal;
      if (Appraisal == null) {
        throw new ArgumentException("I expected \"parent.ParentElement\" to be a cBusinessAppraisal.");
      }
    }
    #endregion

    #region Indexers
    [XmlIgnore]
    [JsonIgnore]
    public ILTCFItemClassic this[byte year] {
      get {
        foreach (ILTCFItemClassic item in InternalItems) {
          if (item.GetYear() == year)
            return item;
        }
        return null;
      }
    }
    [XmlIgnore]
    [JsonIgnore]
    public ILTCFItemClassic this[int year] {
      get {
        byte translatedYear = Appraisal.GetLongTermYear(year);
        return this[translatedYear];
      }
    }
    #endregion

    #region Calculated Answer Properties - wrapped in lazy evaluation functions
    #endregion

    #region Lazy Evaluation -  Event Handling
    [DependsOn(5588)]
    public void DiscountPeriodChanged() {
      if (DiscountPeriod > Helper.MAX_LTCF_YEARS) DiscountPeriod.SetValue(Helper.MAX_LTCF_YEARS);
      if (Appraisal != null) Appraisal.CalculateRentList();
      CalculateIRR();
    }
    #endregion

    #region Special Properties
    /// <summary>
    /// Returns the first stored item, or null when there are none; monthsOffset is ignored.
    /// </summary>
    public Interfaces.ILTCFItem GetYear1(int monthsOffset) {
      return InternalItems.FirstOrDefault();
    }
    /// <summary>
    /// A consolidation answers for itself, an appraisal inside a consolidation defers to its parent
    /// consolidation, and a standalone appraisal uses the unit's own handover offset.
    /// </summary>
    public virtual int GetLongTermOffset(Interfaces.IHandoverOffset unit) {
      if (Appraisal is cConsolidation) {
        return (Appraisal as cConsolidation).GetLongTermOffset(unit);
      } else if (Appraisal.IsPartOfConsolidation) {
        return (this.Appraisal.ParentElement as cConsolidation).GetLongTermOffset(unit);
      } else {
        return unit.GetHandoverOffset();
      }
    }
    #endregion

    #region Calculation Functions
    /// <summary>
    /// For example, net rent 100 plus receipts 20 minus long-term interest 30 gives 90.
    /// </summary>
    internal virtual void SetNetRentReceiptsAndInterest(ILTCFItemClassic item, byte year) {
      item.SetNetRentReceiptsAndInterest(item.GetNetRent() + item.GetReceipts() - item.GetLongTermInterest());
    }
    #endregion

    #region Special Calculation Functions
    public void EnsureCashflowHasCorrectNumberOfYears() {
      // Locks on this instance so concurrent callers cannot resize the collection at the same
      // time.
      lock (this) {
        byte TargetYears = (byte)Helper.MAX_LTCF_YEARS;
        byte CurrentYears = (byte)InternalItems.Count;

        if (TargetYears == CurrentYears)
          return;

        // Extra years are removed from the end; missing years are appended with numbers that
        // continue from the current count, so 30 items with a target of 40 gain years 31 to 40.
        if (TargetYears < CurrentYears) {
          //remove extra years
          for (byte year = (byte)(TargetYears + 1); year <= CurrentYears; ++year) {
            //remove the year from the cashflow
            InternalItems.RemoveAt(InternalItems.Count - 1);
          }
        } else {
          //add years
          for (byte year = (byte)(CurrentYears + 1); year <= TargetYears; ++year) {
            //add year to cashflow
            InternalItems.Add((ILTCFItemClassic)CreateCashflowItem(this, year));
          }
        }
      }
    }
    /// <summary>
    /// The base version builds a cLTCFItemBase with property ID 5597 and sets its Year;
    /// EnsureCashflowHasCorrectNumberOfYears casts the result to ILTCFItemClassic, so overrides
    /// must return that type.
    /// </summary>
    public virtual ILTCFItem CreateCashflowItem(cLTCFBase ltcf, byte year) {
      cLTCFItemBase item = new cLTCFItemBase(ltcf, 5597);
      item.Year.SetValue(year);
      return item;
    }

    bool unregistered = false;
    /// <summary>
    /// Resets Loan Cashflow
    /// Doesn't recalc
    /// </summary>
    public virtual void Reset() {
      // Resizes before resetting so every year present afterwards is reset. A ThreadAbortException
      // is swallowed; any other exception is logged and thrown again.
      try {
        if (unregistered == false) {//Equivalent of Disposing previous cache, best to not recreate the full collection.
          unregistered = true;
        }
        EnsureCashflowHasCorrectNumberOfYears();
        foreach (ILTCFItemClassic item in InternalItems) {
          item.Reset();
        }
      } catch (System.Threading.ThreadAbortException) {
      } catch (Exception ex) {
        HelperFuncs.Writeline(ex);
        throw ex;
      }
    }
    /// <summary>
    /// Each array holds (YEARS + 1) * 12 + 1 months, one extra year plus one slot. Arrays that
    /// already exist are cleared instead of reallocated.
    /// </summary>
    public virtual void Recalculate() {
      if (StartMonthlyCashflow == null) {
        StartMonthlyCashflow = new decimal[((YEARS + 1) * 12) + 1];
        EndMonthlyCashflow = new decimal[((YEARS + 1) * 12) + 1];
      } else {
        StartMonthlyCashflow.Clear();
        EndMonthlyCashflow.Clear();
      }
      // Cleared so that the next monthly interest pass can record a fresh repayment month.
      this.LoanRepaymentMonth = null;
    }
    /// <summary>
    /// Calculates the year in which the loan is repaid, based upon Loan.Amount, Cashflow
    /// Calls GetLongTermYears
    /// </summary>
    /// <param name="repaymentDate">Output: Date on which loan is estimated to be repaid</param>
    /// <param name="monthsOffset"></param>
    /// <returns>Year in which loan is repaid</returns>
    public byte? CalculateLoanRepaymentYear(out DateTime? repaymentDate, int monthsOffset) {
      byte? repaymentYear = null;
      repaymentDate = null;

      // Walks backwards and stops at the first year, counting from the end, that still owes 0.5 or
      // more. Closing loans 100, 40, 0.2, 0 give year 3. A final year that still owes gives null,
      // and a loan that is clear in every year gives year 1.
      foreach (var item in GetLongTermYears(monthsOffset).Reverse()) {
        if (item.GetClosingLoan() >= (decimal)0.5)
          return repaymentYear;
        if (item.GetClosingLoan() < (decimal)0.5) {
          repaymentDate = item.GetCashflowYear();
          repaymentYear = item.GetYear();
        }
      }
      return repaymentYear;
    }
    /// <summary>
    /// Loops through each year and finds
    /// OpeningLoan + (HandovereFromDevCashflow - InitialSales) or ClosingLoan
    /// </summary>
    /// <param name="peakYear"></param>
    /// <returns></returns>
    internal decimal GetPeakLoan(out byte peakYear) {
      // With no positive candidate the result is 0 in year 1; the strict < keeps the earliest year
      // on ties.
      peakYear = 1;
      decimal peakLoan = 0;

      foreach (ILTCFItemClassic item in InternalItems) {
        // A year's candidate is the larger of opening loan plus handovers less initial sales, and
        // the closing loan: opening 0, handover 500, initial sale 100 and closing 420 give
        // max(400, 420) = 420.
        decimal peakLoanYear = Math.Max((item.GetOpeningLoan() + (item.GetHandoverFromDevCashflow() - item.GetTotalInitialSale())), item.GetClosingLoan());
        if (peakLoan < peakLoanYear) {
          peakLoan = peakLoanYear;
          peakYear = item.GetYear();
        }
      }
      return peakLoan;
    }
    /// <summary>
    /// Calculates the cumulative breakeven years
    /// </summary>
    /// <param name="first">
    /// First Cumulative Breakeven Year
    /// </param>
    /// <param name="last">
    /// Last Cumulative Breakeven Year
    /// </param>
    public void CalculateCumulativeBreakevenYears(out byte? first, out byte? last, int monthsOffset) {

      bool wasBreakingEven = false;
      first = null;
      last = null;
      // Records every year where break-even turns on after a year without it: flags F, T, T, F, T
      // give first 2 and last 5. wasBreakingEven starts false, so a year 1 that breaks even
      // counts. monthsOffset is not used.
      foreach (ILTCFItemClassic item in InternalItems) {
        if (!wasBreakingEven && item.GetHasBrokeEven()) {
          last = item.GetYear();
          if (first == null)
            first = last;
        }
        wasBreakingEven = item.GetHasBrokeEven();
      }
    }
    #endregion
    #region Special Calculation Properties
    /// <summary>
    /// No-op in this class; DiscountPeriodChanged calls it after the rent list is rebuilt.
    /// </summary>
    public virtual void CalculateIRR() { }
    public virtual void CalculatePRA() { }
    internal int? LoanRepaymentYear {
      get {
        int loanRepaymentYear = 0;
        // Takes the latest year that opens with a positive loan and closes below 1. When no year
        // qualifies, year 1 is used if it closes below 1; otherwise the result is null.
        foreach (ILTCFItemClassic item in InternalItems.Reverse()) {
          if (item.GetOpeningLoan() > decimal.Zero && item.GetClosingLoan() < decimal.One) {
            loanRepaymentYear = item.GetYear();
            break;
          }
        }
        // this[1] uses the int indexer, so year 1 is translated through Appraisal.GetLongTermYear
        // before the lookup.
        if (loanRepaymentYear == 0 && InternalItems.Count > 0 && this[1].GetClosingLoan() < decimal.One)
          loanRepaymentYear = 1;
        if (loanRepaymentYear < 1)
          return null;
        return loanRepaymentYear;
      }
    }
    #endregion

    #region Calculation Functions
    [XmlIgnore]
    [JsonIgnore]
    internal virtual cAppraisalSharedProperies TopLevelCashflow {
      // The base class has no top-level cashflow; reading this without an override throws.
      get { throw new NotImplementedException("TopLevelCashflow has not been overidden"); }
    }

    internal virtual void SetCashflowYear(ILTCFItemClassic item, byte year) {
      if (item == null)
        return;

      // With no first handover date (DateTime.MinValue) the item has no date. Otherwise a unit
      // item is dated from its unit's handover and other items from the top parent's first
      // handover, plus year - 1 years, so year 3 falls two years after handover.
      if (Appraisal.FirstHandoverDate.GetValue() == DateTime.MinValue) {
        item.SetCashflowYear(null);
      } else if (item is cLTCFItemUnit) {
        // Assumes that an item of type cLTCFItemUnit is always owned by a cUnitLTCF; if it is not,
        // the cast throws.
        item.SetCashflowYear(((cUnitLTCF)this).Unit.HandoverDate.GetValue().AddYears(year - 1));
      } else if (TopParentElement is cAppraisalSharedProperies) {
        item.SetCashflowYear(((cAppraisalSharedProperies)TopParentElement).FirstHandoverDate.GetValue().AddYears(year - 1));
      } else {
        item.SetCashflowYear(null);
      }
      if (year == 1) {
        // Only year 1 sets ltYearStart, and it falls back to today when the item has no date.
        ltYearStart = item.GetCashflowYear() ?? DateTime.Today;
      }
    }

    internal virtual void SetOpeningLoan(ILTCFItem item, byte year) {
      if (item == null)
        return;

      // Year 1 always opens at zero, so the loan builds up through HandoverFromDevCashflow in
      // SetClosingLoan rather than through the opening balance.
      if (year == 1) {
        item.SetOpeningLoan(decimal.Zero);
      } else {
        // year - 1 is an int, so the previous year is found through the translating int indexer;
        // when it is missing, the opening loan is left unchanged.
        var previousItem = this[year - 1];
        if (previousItem != null)
          item.SetOpeningLoan(previousItem.GetClosingLoan());
      }
    }
    internal virtual void SetCashflow(ILTCFItem item, byte year) {
      if (item == null)
        return;
      // Needs SetTotalIncome and SetLoanRepaymentTotal to have run on this item first.
      item.SetCashflow(item.GetTotalIncome() - item.GetLoanRepaymentTotal());
    }
    internal virtual void SetCumulativeBalance(ILTCFItemClassic item, byte year) {
      if (item == null)
        return;
      // Needs SetStartingBalance and SetCashflow to have run first.
      decimal startingBalance = item.GetStartingBalance();
      decimal cumulativeBalance = startingBalance + item.GetCashflow();
      item.SetCumulativeBalance(cumulativeBalance);
    }
    internal virtual void SetNetRent(ILTCFItemClassic item, byte year) {
      if (item == null)
        return;
      // Needs SetTotalAllowances to have run first.
      item.SetNetRent(item.GetGrossIncome() - item.GetTotalAllowances());
    }
    internal virtual void SetTotalAllowances(ILTCFItemClassic item, byte year) {
      if (item == null)
        return;
      item.SetTotalAllowances(item.GetManagingAgent()
                            + item.GetRSLManagement()
                            + item.GetMaintenence()
                            + item.GetServicesCost()
                            + item.GetReinstatementCost()
                            + item.GetAnotherAllowance()
                            + item.GetMajorRepairs());
    }
    internal virtual void SetTotalIncome(ILTCFItemClassic item, byte year) {
      if (item == null)
        return;
      // SetClosingLoan may later overwrite this total when the loan goes negative.
      item.SetTotalIncome(item.GetNetRent()
                        + item.GetReceipts()
                        + item.GetCrossSubsidy()
                        + item.GetInterestOnBalance());
    }
    internal virtual void SetStartingBalance(ILTCFItemClassic item, byte year) {
      if (item == null)
        return;
      // Uses the item's Previous link rather than an indexer; the first year, which has no
      // previous item, starts from zero.
      var previousItem = item.Previous;
      item.SetStartingBalance(previousItem == null ? decimal.Zero : previousItem.GetCumulativeBalance());
    }
    internal virtual void SetCumulativeDeficit(ILTCFItemClassic item, byte year) {
      if (item == null)
        return;
      ILTCFItemClassic previousItem = item.Previous;

      if (previousItem == null) {
        item.SetCumulativeDeficit(item.GetDeficit());
        item.SetCumulativeSurplus(item.GetSurplus());
      } else {
        // Keeps one running net position split into two sides: a previous deficit of 50 followed
        // by a surplus of 80 gives diff 30, so surplus 30 and deficit 0. A diff of exactly zero
        // sets both sides to zero.
        decimal diff = previousItem.GetCumulativeSurplus() - previousItem.GetCumulativeDeficit() + item.GetSurplus() - item.GetDeficit();
        if (diff > decimal.Zero) {
          item.SetCumulativeSurplus(diff);
          item.SetCumulativeDeficit(decimal.Zero);
        } else {
          item.SetCumulativeSurplus(decimal.Zero);
          item.SetCumulativeDeficit(-diff);
        }
      }
    }
    internal virtual void SetClosingLoan(ILTCFItemClassic item, byte year) {
      if (item == null)
        return;

      // Rounded to 5 decimal places; it needs opening loan, handovers, repayment total and
      // long-term interest to be set already.
      decimal closingLoan = Math.Round((item.GetOpeningLoan() + item.GetHandoverFromDevCashflow() - item.GetLoanRepaymentTotal()) + item.GetLongTermInterest(), 5);
      item.SetClosingLoan(closingLoan);
      // Over-repayment becomes income: opening 100, repayment 130 and interest 10 give -20, so
      // income is rebuilt from its parts plus 20 and the closing loan is set to 0.
      if (closingLoan < decimal.Zero) {
        decimal TotalIncome = item.GetNetRent() + item.GetReceipts() + item.GetCrossSubsidy() + item.GetInterestOnBalance();
        item.SetTotalIncome(TotalIncome - closingLoan);
        // lend surplus to scheme
        item.SetClosingLoan(decimal.Zero);
      }
    }
    internal virtual void SetInterestAndCapitalLoanRepayment(ILTCFItemClassic item, byte year) {
      if (item == null)
        return;

      // Always 0 here; CalculateInterest adds it only to the StartMonthlyCashflow index.
      int offset = 0;

      try {

        // Runs before CalculateInterest, which reads the item's GetMonthlyInterestRate.
        item.CalculateMonthlyInterest();
        decimal openingLoan = item.GetOpeningLoan(), hand = item.GetHandoverFromDevCashflow();
        decimal month1sales = year == 1 ? item.GetMonth1Sales()
                                        : 0;
        // Month-1 sales count only in year 1. A balance below 1 means no interest or capital for
        // the year, and a repayment month not yet set becomes 0 in year 1, or else the last month
        // of the previous year: year 3 gives 3 * 12 - 13 = 23.
        if ((openingLoan + hand - month1sales) < 1) {
          if (LoanRepaymentMonth == null) {
            if (year == 1)
              LoanRepaymentMonth = 0;
            else
              LoanRepaymentMonth = (year * 12) - 13; // assume we repay at the end of the prev. year
          }
          item.SetLongTermInterest(0);
          item.SetInterestBeforeCrossSubsidy(0);
          item.SetCapitalLoanRepayment(0);
          return;
        }

        decimal monthlyPayment = 0, sumInterest = 0, sumCapital = 0, cashflowPosition;
        // The monthly walk starts from the opening loan alone; handovers are not added here.
        cashflowPosition = item.GetOpeningLoan();

        CalculateInterest(item, year, offset, ref monthlyPayment, ref sumInterest, ref sumCapital, ref cashflowPosition);

        item.SetCapitalLoanRepayment(sumCapital);
        item.SetLongTermInterest(sumInterest);
        item.SetInterestBeforeCrossSubsidy(sumInterest);

      } catch (Exception ex) {
        HelperFuncs.Writeline(ex);
        throw ex;
      }
    }

    /// <summary>
    /// For each of the 12 months, the month's start cashflow is taken off the balance. A balance at
    /// or below 0.5 is treated as repaid; otherwise interest accrues at the monthly rate, the
    /// method's payment is taken off and the interest is added back, so a 1000 balance at 0.01 on
    /// interest-only stays at 1000.
    /// </summary>
    private void CalculateInterest(ILTCFItemClassic item, byte year, int offset, ref decimal monthlyPayment, ref decimal sumInterest, ref decimal sumCapital, ref decimal cashflowPosition) {
      for (int i = 0; i < 12; ++i) {
        // Year 2, month i = 3 gives index 15.
        int monthIndex = (12 * (year - 1)) + i;
        decimal monthlyCashflow = StartMonthlyCashflow[monthIndex + offset];
        cashflowPosition -= monthlyCashflow;
        if (cashflowPosition <= (decimal)0.5) {
          // Counts as capital only what was actually owed: a balance of 100 with a cashflow of 120
          // leaves -20, so capital grows by 100.
          sumCapital += (monthlyCashflow + cashflowPosition);
          cashflowPosition = 0;
        } else {
          cashflowPosition = Math.Max(0, cashflowPosition);;
          decimal monthlyInterest = item.GetMonthlyInterestRate() * cashflowPosition;
          switch (LoanRepaymentMethod) {
            case LoanRepaymentMethods.Annuity:
              // Annuity pays one twelfth of the item's annual annuity payment each month.
              monthlyPayment = item.GetAnnuityPayment() / 12;
              break;
            case LoanRepaymentMethods.InterestOnly_Negative:
            case LoanRepaymentMethods.NegativeInterestFixedBalance:
            case LoanRepaymentMethods.InterestOnly_WholeLife:
            case LoanRepaymentMethods.InterestOnly:
              monthlyPayment = monthlyInterest;
              break;
            case LoanRepaymentMethods.FlexibleAmortised:
            default:
              // Flexible and unrecognised methods pay the month's end cashflow plus one twelfth of
              // the cross subsidy and interest on balance.
              monthlyPayment = EndMonthlyCashflow[monthIndex] + (item.GetCrossSubsidy() + item.GetInterestOnBalance()) / 12;
              break;
          }
          if (cashflowPosition <= (decimal)0.5 && LoanRepaymentMonth == null) {
            LoanRepaymentMonth = (12 * year) + i - 12;
          } else if (cashflowPosition >= (decimal)0.5) {
            LoanRepaymentMonth = null;
          }
          cashflowPosition -= monthlyPayment;
          sumInterest += monthlyInterest;
          sumCapital += (monthlyPayment - monthlyInterest);
          //  the interest is chargeable in month m even if the capital repayment
          //  in month m brings the loan down to zero
          cashflowPosition += monthlyInterest;
        }
        // Records the month in which the balance first drops to 0.5 or below and clears it
        // whenever the balance climbs back to 0.5 or more. Because it carries across years, it
        // ends up marking the start of the final repaid run, for example 16 for year 2, month 4.
        if (cashflowPosition <= (decimal)0.5 && LoanRepaymentMonth == null) {
          LoanRepaymentMonth = (12 * year) + i - 12;
        } else if (cashflowPosition >= (decimal)0.5)
          LoanRepaymentMonth = null;
      }
    }
    internal virtual void SetReceipts(ILTCFItemClassic item, byte year) {
      if (item == null)
        return;
      // Set-aside receipts are taken away from the sum of the other four receipt types.
      item.SetReceipts(item.GetOtherCapitalReceipts()
                      + item.GetSalesReceipts()
                      + item.GetStaircasingReceipts()
                      + item.GetGroundRentSalesReceipts()
                      - item.GetSetAsideReceipts()
                      );
    }
    internal virtual void SetDeficit(ILTCFItem item, byte year) {
      if (item == null)
        return;
      // Splits the cashflow into two non-negative parts: -40 gives deficit 40 and surplus 0, while
      // 25 gives deficit 0 and surplus 25.
      item.SetDeficit(-Math.Min(item.GetCashflow(), 0));
      item.SetSurplus(Math.Max(item.GetCashflow(), 0));
    }
    internal virtual void SetStaircasingPercent(ILTCFItemClassic item, byte year) {
      throw new NotImplementedException("SetStaircasingPercent");
    }
    internal virtual void SetLoanRepaymentTotal(ILTCFItemClassic item, byte year) {
      if (item == null)
        return;

      // Income available for repayment includes the balance carried forward; the amount owed
      // includes this year's handovers and interest.
      decimal totalIncome = item.GetTotalIncome() + item.GetStartingBalance();
      decimal curBal = item.GetOpeningLoan() + item.GetHandoverFromDevCashflow() + item.GetLongTermInterest();
      if (curBal <= 0) {
        curBal = 0;
        item.SetLoanRepaymentTotal(0);
        item.SetMinimumLoanRepayment(0);
      } else if (curBal <= totalIncome && cLoan.CanOverpay(LoanRepaymentMethod)) {
        item.SetLoanRepaymentTotal(curBal);
        decimal loanToPayOffBasedOnSales = GetLoanToPayOffBasedOnSales(year);
        item.SetMinimumLoanRepayment(Math.Min(curBal, loanToPayOffBasedOnSales));
      } else {
        decimal loanToPayOffBasedOnSales = GetLoanToPayOffBasedOnSales(year);
        item.SetMinimumLoanRepayment(loanToPayOffBasedOnSales);
        // An enum value of 0 skips the switch, so only the minimum is set and the total keeps
        // whatever the item already held.
        if (LoanRepaymentMethod > 0) {
          switch (LoanRepaymentMethod) {
            case LoanRepaymentMethods.FlexibleAmortised:
              // Flexible loans repay all available income, which the final check caps at the
              // balance.
              item.SetLoanRepaymentTotal(totalIncome);
              // we should not factor in the repayment on a flexible loan, giving a larger repayment for longer loans
              // (which is when the effect is more noticeable).
              break;
            case LoanRepaymentMethods.InterestOnly_WholeLife:

              // At or after a positive loan term the whole balance becomes due, unless the
              // ShowMaturityLoan configuration is on; otherwise interest is added to the
              // sales-based minimum.
              if (this is cLoanLTCF && ((cLoanLTCF)this).Loan.Term > 0 && year >= ((cLoanLTCF)this).Loan.Term && !cAppraisalSharedProperies.Configuration.ShowMaturityLoan)
                item.SetMinimumLoanRepayment(curBal);
              else
                item.SetMinimumLoanRepayment(item.GetMinimumLoanRepayment() + item.GetLongTermInterest());
              item.SetLoanRepaymentTotal(item.GetMinimumLoanRepayment());
              break;
            case LoanRepaymentMethods.InterestOnly:
              // Same as the whole-life case, but with no configuration check on the term.
              if (this is cLoanLTCF && ((cLoanLTCF)this).Loan.Term > 0 && year >= ((cLoanLTCF)this).Loan.Term)
                item.SetMinimumLoanRepayment(curBal);
              else
                item.SetMinimumLoanRepayment(item.GetMinimumLoanRepayment() + item.GetLongTermInterest());
              item.SetLoanRepaymentTotal(item.GetMinimumLoanRepayment());
              break;
            case LoanRepaymentMethods.Annuity:
              // No positive-term check here, so a cLoanLTCF with a term of 0 makes the whole
              // balance due in every year.
              if (this is cLoanLTCF && year >= ((cLoanLTCF)this).Loan.Term) {
                item.SetMinimumLoanRepayment(curBal);
              } else {
                item.SetMinimumLoanRepayment(item.GetMinimumLoanRepayment() + item.GetAnnuityPayment());
              }
              item.SetLoanRepaymentTotal(item.GetMinimumLoanRepayment());
              break;
            case LoanRepaymentMethods.InterestOnly_Negative:
            case LoanRepaymentMethods.NegativeInterestFixedBalance:
              item.SetMinimumLoanRepayment(item.GetMinimumLoanRepayment() + item.GetLongTermInterest());
              // Repays whichever is larger, the available income or the minimum plus interest.
              item.SetLoanRepaymentTotal(Math.Max(totalIncome, item.GetMinimumLoanRepayment()));
              break;
            default:
              throw new ApplicationException("Invalid loan repayment option");
          }
        }
      }
      // No branch may repay more than is owed.
      if (item.GetLoanRepaymentTotal() > curBal)
        item.SetLoanRepaymentTotal(curBal);
    }
    #endregion

    internal virtual DateTime? CalculateRevenueFirstExceedsCosts() {
      // Takes the first year whose net rent exceeds its long-term interest, stores that year's
      // date in RevenueFirstExceedsCosts, and returns it; with no such year, both the property and
      // the result are null.
      foreach (var item in InternalItems) {
        if (item.GetNetRent() > item.GetLongTermInterest()) {
          RevenueFirstExceedsCosts = item.GetCashflowYear();
          return RevenueFirstExceedsCosts;
        }
      }
      RevenueFirstExceedsCosts = null;
      return null;
    }
    #region Diagnostic Functions
    public string Dump(byte from, byte to) {
      // A to value below 1 means up to the last possible year. Years that have no item are
      // skipped.
      if (to < 1)
        to = (byte)Helper.MAX_LTCF_YEARS;
      // The builder is per thread and cleared on each call, so a Dump on one thread does not mix
      // with a Dump on another.
      StringBuilder result = threadSafeStringBuilder;
      result.Clear();
      result.Append("Yr\tDate\tOpLn \tHaOv \tInt    \tCapRe \tSales \tStairs \tGRSale \tSetAsd \tLnRep \tClLn \tResRent\tComRent\tSerChg \tGrRent \tOthInc \tVoids \tAllow \tNetRent\tRent-RI\tCash \tCumBal \tCumDef \tCumSur\n");
      for (byte year = from; year <= to; year++) {
        var item = this[year];
        if (item != null) {
          // The format 000000;-#; zero-pads positives to six digits, prints negatives with a minus
          // sign and no padding, and prints zero as a space: 42 gives 000042 and -42 gives -42.
          result.AppendFormat("{0:00}\t{1:MM/yyyy}"
                + "\t{2:000000;-#; }\t{3:000000;-#; }\t{4:000000;-#; }\t{5:000000;-#; }\t{6:000000;-#; }\t{7:000000;-#; }\t{8:000000;-#; }\t{9:000000;-#; }\t{10:000000;-#; }"
                + "\t{11:000000;-#; }\t{12:000000;-#; }\t{13:000000;-#; }\t{14:000000;-#; }\t{15:000000;-#; }\t{16:000000;-#; }\t{17:000000;-#; }\t{18:000000;-#; }\t{19:000000;-#; }"
                + "\t{20:000000;-#; }\t{21:000000;-#; }\t{22:000000;-#; }\t{23:000000;-#; }\t{24:000000;-#; }\n",
                            year,
                            item.GetCashflowYear(),
                            item.GetOpeningLoan(),
                            item.GetHandoverFromDevCashflow(),
                            item.GetLongTermInterest(),
                            item.GetOtherCapitalReceipts(),
                            item.GetSalesReceipts(),
                            item.GetStaircasingReceipts(),
                            item.GetGroundRentSalesReceipts(),
                            item.GetSetAsideReceipts(),
                            item.GetLoanRepaymentTotal(),
                            item.GetClosingLoan(),
                            item.GetGrossResidentialRent(),
                            item.GetGrossCommercialRent(),
                            item.GetTotalServiceCharges(),
                            item.GetGroundRents(),
                            item.GetOtherIncome(),
                            item.GetVoids(),
                            item.GetTotalAllowances(),
                            item.GetNetRent(),
                            item.GetNetRentReceiptsAndInterest(),
                            item.GetCashflow(),
                            item.GetCumulativeBalance(),
                            item.GetCumulativeDeficit(),
                            item.GetCumulativeSurplus(),
                            item.GetAnnuityPayment(),
                            item.GetMinimumLoanRepayment(),
                            item.GetSetAsideDeficit(),
                            item.GetInterestCover(),
                            item.GetCapitalValue(),
                            item.GetCrossSubsidy(),
                            item.GetInterestOnBalance()
              );
        }
      }
      return result.ToString();
    }
    #endregion

    #region IDisposable Support
    // Remember to call and clear anything circular (like the XmlTables.DataSource)
    // Internal objects in cache will have OnTableChanged removed but will remain in the cache
    public override void Dispose() {
      // Leaves InternalItems and Appraisal null, so the instance cannot be calculated or queried
      // again afterwards.
      base.Dispose();
      if (InternalItems != null) {
        InternalItems.Clear();
        InternalItems = null;
      };
      Appraisal = null;
    }
    #endregion

    /// <summary>
    /// Loads the next element of an XML file into this control
    /// </summary>
    /// <param name="source">XML File</param>
    /// <returns>Returns true if the flow of the containg control should end.</returns>
    public override bool? Deserialize(DRABETRO_XmlReader source) {
      // Consumes the element without reading any values, and returns false so the containing
      // control goes on reading.
      source.SkipElement();
      return false;
    }


    /// <summary>
    /// Static and read once, when the type is initialised; it sizes the monthly arrays in
    /// Recalculate.
    /// </summary>
    protected static byte YEARS = (byte)Helper.MAX_LTCF_YEARS;
    public virtual int? TargetInterestCoverFirstMetYear {
      get {
        // No target gives null. Only years after MinInterestCoverYear are checked, and the first
        // whose cover strictly exceeds the target wins: with minimum year 2, target 1.2 and covers
        // of 1.1 and 1.3 in years 3 and 4, the result is 4.
        decimal? icCompare = Appraisal.TargetInterestCover.GetValue();
        if (icCompare != null) {
          foreach (ILTCFItemClassic item in InternalItems.Where(item => item.GetYear() > Appraisal.MinInterestCoverYear.GetValue())) {
            icCompare = item.GetInterestCover();
            if (icCompare > Appraisal.TargetInterestCover.GetValue())
              return item.GetYear();
          }
        }
        return null;
      }
    }

    public override void assignWorker() {
      var calculationWorker = getCalculationWorker();
      // Keeps an existing worker; otherwise it picks round-robin from the shared static queue, so
      // a counter of 7 with 3 workers gives index 1 and leaves the counter at 8. An empty queue
      // leaves the worker null.
      if (calculationWorker == null && CalculatorBase.workerQueue.Count() > 0) {
        calculationWorker = CalculatorBase.workerQueue[CalculatorBase.nextWorkerQueue++ % CalculatorBase.workerQueue.Count()];
      }
      _calculationWorker = calculationWorker;
    }
  }
}
