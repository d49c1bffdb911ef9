/*
 * Builds a per-loan summary report of peak loan, repayment year, loan-to-value, loan-to-cost and
 * grant total, held as a thread-safe collection of cLoanReportItem rows. Reload picks the combined
 * cashflow or the long-term scheme cashflow, depending on the appraisal's ShowCombinedCashflow
 * flag. Both paths lock the report, drop rows whose loan is no longer a visible loan of the
 * appraisal, then find or create one row per loan and fill it through PopulateLoanSummaryInfo. A
 * change to any watched row property raises Rebuild so listeners can regenerate the report. The
 * appraisal is captured in PrepareInitialisation and cleared on Dispose.
 */
using LandscapeHelper;
using ProValCashflow;
using DRABETRO.BL.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace ProValLS.BusinessRules
{
  public class cLoanReport : ThreadSafeCollection<cLoanReportItem>
  {
    /// <summary>
    /// Owning appraisal; Reload, ReloadCombined and RemoveUnusedItems read its loans, units and
    /// ShowCombinedCashflow flag.
    /// </summary>
    private cAppraisalSharedProperies Appraisal;
    public QueueNode QueueNode_ItemChanged { get; set; }

    public event EventHandler Rebuild;

    /// <summary>
    /// Raises Rebuild, and does nothing when no handler is attached.
    /// </summary>
    private void NotifyRebuildReport()
    {
      if (this.Rebuild == null)
        return;
      this.Rebuild((object) this, new EventArgs());
    }

    public cLoanReport(ICalculator parent, int propID)
      : this(parent, (PropertyInfo) null, propID)
    {
    }

    public cLoanReport(ICalculator parent, PropertyInfo parentProperty, int propID)
      : base(parent, parentProperty, propID)
    {
    }

    /// <summary>
    /// A parent of another type does not throw here: it breaks under the debugger and logs, leaving
    /// Appraisal null.
    /// </summary>
    protected override void PrepareInitialisation(ICalculator parent)
    {
      this.Appraisal = parent as cAppraisalSharedProperies;
      if (this.Appraisal != null)
        return;
      LandscapeHelper.DebugOnlyBase.Break();
      Converter.WriteToLog((Func<string>) (() => "I expected \"parent\" to be a cBusinessAppraisal."));
    }

    public override void Dispose()
    {
      this.Appraisal = (cAppraisalSharedProperies) null;
      base.Dispose();
    }

    /// <summary>
    /// Each ID after 5016 is a PropID of a cLoanReportItem property, from Loan (6574) to
    /// MaximumLoanToCostRatioExcessOverLendersMaximum (6586), so changing a row's loan or most
    /// computed fields fires Rebuild; LoanName, LoanRepaymentYearFormat and GrantTotal are not
    /// listed.
    /// </summary>
    [DependsOn(new int[] {5016})]
    [DependsOn(new int[] {5016, 6574})]
    [DependsOn(new int[] {5016, 6575})]
    [DependsOn(new int[] {5016, 6578})]
    [DependsOn(new int[] {5016, 6579})]
    [DependsOn(new int[] {5016, 6580})]
    [DependsOn(new int[] {5016, 6581})]
    [DependsOn(new int[] {5016, 6582})]
    [DependsOn(new int[] {5016, 6583})]
    [DependsOn(new int[] {5016, 6584})]
    [DependsOn(new int[] {5016, 6585})]
    [DependsOn(new int[] {5016, 6586})]
    public void ItemChanged() => this.NotifyRebuildReport();

    public void Reload()
    {
      if ((bool) this.Appraisal.ShowCombinedCashflow)
        this.ReloadCombined();
      else
        this.ReloadLongTermCashflow();
    }

    /// <summary>
    /// Takes the scheme cashflow from a business appraisal's base or from a consolidation, and
    /// leaves the rows untouched when there is none or it has no loans or internal items.
    /// </summary>
    public void ReloadLongTermCashflow()
    {
      cSchemeLTCF c = (cSchemeLTCF) null;
      if (this.Appraisal is cBusinessAppraisal)
        c = (this.Appraisal as cBusinessAppraisal).GetLTCFBase() as cSchemeLTCF;
      else if (this.Appraisal is cConsolidation)
        c = (this.Appraisal as cConsolidation).GetLTCF() as cSchemeLTCF;
      if (c == null || c.Loans == null || c.Loans.Count == 0 || c.InternalItems.Count == 0)
        return;
      lock (this)
      {
        this.RemoveUnusedItems();
        foreach (cLoanLTCF loan in c.Loans)
        {
          // Update runs before each loan's summary so the figures read from that loan's cashflow
          // are current.
          c.Update();
          this.ReloadLoanSummary(loan);
        }
      }
    }

    private void ReloadLoanSummary(cLoanLTCF loanCashflow)
    {
      // A loan with no valid units is skipped, and any row it already has is kept as it was.
      if (loanCashflow.ValidUnits.Count<cUnitLTCF>() <= 0)
        return;
      // Matching by ID or by name lets a row be reused after the loan object is recreated or
      // renamed.
      cLoanReportItem entry = this.FirstOrDefault<cLoanReportItem>((Func<cLoanReportItem, bool>) (loanItem => (Guid?) loanItem.Loan?.ID.GetValue() == new Guid?(loanCashflow.Loan.ID.GetValue()) || (string) loanItem.LoanName == (string) loanCashflow.Name));
      if (entry == null)
      {
        entry = new cLoanReportItem((ICalculator) this, 6573);
        entry.Loan = loanCashflow.Loan;
        entry.LoanName.SetValue((string) loanCashflow.Loan.Name);
        this.Add(entry);
      }
      // Reassigned even on a matched row, so a row found by name points at the current loan
      // object.
      entry.Loan = loanCashflow.Loan;
      cLoanReport.PopulateLoanSummaryInfo((Interfaces.ILTCFInfo) loanCashflow, entry, loanCashflow.ValidUnits.Select<cUnitLTCF, cUnitType>((Func<cUnitLTCF, cUnitType>) (unitLTCF => unitLTCF.Unit)));
    }

    public void ReloadCombined()
    {
      lock (this)
      {
        this.RemoveUnusedItems();
        foreach (cLoan loan in (IEnumerable<cLoan>) this.Appraisal.Loans)
        {
          if ((bool) loan.IsVisible)
          {
            CombinedCashflow cashflow = loan.Cashflow;
            cLoanReportItem entry = this.FirstOrDefault<cLoanReportItem>((Func<cLoanReportItem, bool>) (i => (Guid?) i.Loan?.ID.GetValue() == new Guid?(loan.ID.GetValue()) || i.LoanName == loan.Name));
            if (entry == null)
            {
              entry = new cLoanReportItem((ICalculator) this, 6573);
              entry.Loan = loan;
              entry.LoanName.SetValue((string) loan.Name);
              this.Add(entry);
            }
            entry.Loan = loan;
            // The units counted for a loan are those whose LongTermLoanSource has this loan's ID.
            cLoanReport.PopulateLoanSummaryInfo((Interfaces.ILTCFInfo) cashflow, entry, this.Appraisal.ValidUnits.Where<cUnitType>((Func<cUnitType, bool>) (unit => unit.LongTermLoanSource.ID == loan.ID)));
          }
        }
      }
    }

    /// <summary>
    /// Unmatched rows are collected first and removed after the loop, so the collection is not
    /// changed while being enumerated; a row stays only while some visible loan shares its ID or
    /// name.
    /// </summary>
    private void RemoveUnusedItems()
    {
      List<cLoanReportItem> cLoanReportItemList = new List<cLoanReportItem>();
      foreach (cLoanReportItem reportItem in (ThreadSafeCollection<cLoanReportItem>) this)
      {
        cLoanReportItem item = reportItem;
        if (!this.Appraisal.Loans.Any<cLoan>((Func<cLoan, bool>) (loan => (bool) loan.IsVisible && ((Guid?) loan.ID.GetValue() == item.Loan?.ID.GetValue() || loan.Name == item.LoanName))))
          cLoanReportItemList.Add(item);
      }
      foreach (cLoanReportItem unusedItem in cLoanReportItemList)
        this.Remove(unusedItem);
    }

    /// <summary>
    /// Returns without changes when there are no units or no long-term years; the first unit's
    /// appraisal gives the year-1 month offset for this loan, which selects the years used.
    /// </summary>
    private static void PopulateLoanSummaryInfo(
      Interfaces.ILTCFInfo lltcf,
      cLoanReportItem lri,
      IEnumerable<cUnitType> units)
    {
      if (!units.Any<cUnitType>())
        return;
      int arrayIndex = ((cAppraisalSharedProperies) units.First<cUnitType>().Appraisal).GetYear1MonthsOffsetForMilestone(lri.Loan);
      Interfaces.ILTCFItem[] array = lltcf.GetLongTermYears(arrayIndex).ToArray<Interfaces.ILTCFItem>();
      if (!array.Any<Interfaces.ILTCFItem>())
        return;
      try
      {
        // Peak loan must run before repayment, because the repayment format reads PeakLoanAmount;
        // any exception is logged and swallowed, so the fields after the failing step keep their
        // previous values.
        cLoanReport.UpdatePeakLoanData(lri, array);
        cLoanReport.UpdateLoanRepaymentData(lri, array);
        cLoanReport.UpdateLoanToValueData(lri, units, array);
        cLoanReport.UpdateLoanToCostData(lri, units, array);
        cLoanReport.UpdateGrantTotal(lri, units);
      }
      catch (Exception ex)
      {
        DebugOnlyBase.Break(ex);
        Converter.WriteToLog((Func<string>) (() => ex.ToString()));
      }
    }

    private static void UpdateLoanRepaymentData(
      cLoanReportItem lri,
      Interfaces.ILTCFItem[] longTermSummaryYears)
    {
      int loanRepayment = cLoanReport.GetLoanRepayment(longTermSummaryYears);
      // Three-section numeric format (positive;negative;zero), so a zero LoanRepaidByYear shows
      // the text after the last semicolon.
      string fmt = "#;#;never";
      decimal? answer = (decimal?) lri.PeakLoanAmount;
      // decimal(5,0,0,false,1) is 0.5; a peak below half a unit shows "n/a" instead of "never".
      decimal num = new decimal(5, 0, 0, false, (byte) 1);
      if (answer.GetValueOrDefault() < num & answer.HasValue)
        fmt = "#;#;n/a";
      // A last year whose opening loan exceeds its closing loan means the loan is still being paid
      // down at the end, and this label overrides "n/a"; e.g. peak 0.3 and last year 100 to 80
      // gives "> " plus MAX_LTCF_YEARS.
      if (longTermSummaryYears.LastOrDefault<Interfaces.ILTCFItem>()?.GetOpeningLoan() > longTermSummaryYears.LastOrDefault<Interfaces.ILTCFItem>()?.GetClosingLoan())
        fmt = string.Format("#;#;> {0}", (object) Helper.MAX_LTCF_YEARS);
      lri.LoanRepaymentYearFormat.SetValue(fmt);
      lri.LoanRepaidByYear.SetValue(new int?(loanRepayment));
    }

    /// <summary>
    /// Peak is the largest GetMaximumLoan over the years, and its year is that of the first item
    /// reaching it; e.g. maxima 100, 250, 250 give 250 in the second item's year.
    /// </summary>
    private static void UpdatePeakLoanData(
      cLoanReportItem lri,
      Interfaces.ILTCFItem[] longTermSummaryYears)
    {
      decimal peakLoanAmount = 0M;
      int num = 1;
      if (longTermSummaryYears.Any<Interfaces.ILTCFItem>())
      {
        peakLoanAmount = longTermSummaryYears.Max<Interfaces.ILTCFItem>((Func<Interfaces.ILTCFItem, Decimal>) (i => i.GetMaximumLoan()));
        num = Helper.GetFirst<Interfaces.ILTCFItem>(longTermSummaryYears.Where<Interfaces.ILTCFItem>((Func<Interfaces.ILTCFItem, bool>) (i => i.GetMaximumLoan() == peakLoanAmount))).GetYear();
      }
      // When Divide yields null, for instance with no loan, the percentage is stored as 0.
      decimal? nullable = Converter.Divide(peakLoanAmount, lri.Loan?.MaximumFacility.GetValue());
      decimal? answer2 = new decimal?(nullable ?? 0M);
      lri.PeakLoanAmount.SetValue(new decimal?(peakLoanAmount));
      lri.PeakLoanAmountOccursInYear.SetValue(new int?(num));
      lri.PeakLoanAsPercentageOfMaximumFacility.SetValue(new decimal?(answer2 ?? 0M));
    }

    /// <summary>
    /// Keys are 1-based positions (index + 1), not GetYear values; each year's value sums units
    /// times that year's inflated remaining asset value, and LTV is that year's maximum loan over
    /// it, or 0 when Divide yields null.
    /// </summary>
    private static void UpdateLoanToValueData(
      cLoanReportItem lri,
      IEnumerable<cUnitType> units,
      Interfaces.ILTCFItem[] longTermSummaryYears)
    {
      lri.Loan.ValueSequence = new Dictionary<byte, decimal>();
      lri.Loan.LoanToValueSequence = new Dictionary<byte, decimal>();
      for (byte index = 0; (int) index < longTermSummaryYears.Count<Interfaces.ILTCFItem>(); ++index)
      {
        decimal asset = units.Sum<cUnitType>((Func<cUnitType, Decimal>) (unit => (Decimal) unit.SafeUnits * unit.InflatedRemainingAssetValue((byte) index)));
        lri.Loan.ValueSequence.Add((byte) ((uint) index + 1U), asset);
        lri.Loan.LoanToValueSequence.Add((byte) ((uint) index + 1U), Converter.Divide(longTermSummaryYears[(int) index].GetMaximumLoan(), new decimal?(asset)) ?? 0M);
      }
      int num = 1;
      decimal maximumLoanToValueRatio = lri.Loan.LoanToValueSequence.Max<KeyValuePair<byte, decimal>>((Func<KeyValuePair<byte, decimal>, Decimal>) (d => d.Value));
      if (lri.Loan.LoanToValueSequence.Any<KeyValuePair<byte, decimal>>())
      {
        KeyValuePair<byte, decimal> first = Helper.GetFirst<KeyValuePair<byte, decimal>>(lri.Loan.LoanToValueSequence.Where<KeyValuePair<byte, decimal>>((Func<KeyValuePair<byte, decimal>, bool>) (d => d.Value == maximumLoanToValueRatio)));
        num = (int) first.Key;
      }
      decimal? maximumLoanVal = lri.Loan.MaximumLoanVal.GetValue();
      // Excess over the lender's maximum is stored as 0 when no maximum is set; e.g. ratios 0.6
      // and 0.75 with a 0.7 maximum give 0.75, key 2, excess 0.05.
      decimal? answer2 = maximumLoanVal.HasValue ? new decimal?(maximumLoanToValueRatio - maximumLoanVal.GetValueOrDefault()) : new decimal?();
      lri.MaximumLoanToValueRatio.SetValue(new decimal?(maximumLoanToValueRatio));
      lri.MaximumLoanToValueRatioOccursInYear.SetValue(new int?(num));
      lri.MaximumLoanToValueRatioExcessOverLendersMaximum.SetValue(new decimal?(answer2.GetValueOrDefault()));
    }

    private static void UpdateLoanToCostData(
      cLoanReportItem lri,
      IEnumerable<cUnitType> units,
      Interfaces.ILTCFItem[] longTermSummaryYears)
    {
      lri.Loan.CostSequence = new Dictionary<byte, decimal>();
      // Cost does not vary by year: units times TotalAcqWksCost, summed once and written under
      // every year key.
      decimal answer = units.Sum<cUnitType>((Func<cUnitType, Decimal>) (unit => (Decimal) unit.SafeUnits * unit.TotalAcqWksCost.GetValue()));
      lri.Loan.LoanToCostSequence = new Dictionary<byte, decimal>();
      for (byte index = 0; (int) index < longTermSummaryYears.Count<Interfaces.ILTCFItem>(); ++index)
      {
        Interfaces.ILTCFItem obj = longTermSummaryYears[(int) index];
        lri.Loan.CostSequence.Add((byte) ((uint) index + 1U), answer);
        lri.Loan.LoanToCostSequence.Add((byte) ((uint) index + 1U), obj != null ? (Converter.Divide(obj.GetMaximumLoan(), new decimal?(answer)) ?? 0M) : 0M);
      }
      int num = 1;
      decimal maximumLoanToCostRatio = lri.Loan.LoanToCostSequence.Max<KeyValuePair<byte, decimal>>((Func<KeyValuePair<byte, decimal>, Decimal>) (d => d.Value));
      if (lri.Loan.LoanToValueSequence.Any<KeyValuePair<byte, decimal>>())
      {
        // Year of the highest loan-to-cost ratio is the key of the first entry holding it.
        KeyValuePair<byte, decimal> first = Helper.GetFirst<KeyValuePair<byte, decimal>>(lri.Loan.LoanToCostSequence.Where<KeyValuePair<byte, decimal>>((Func<KeyValuePair<byte, decimal>, bool>) (d => d.Value == maximumLoanToCostRatio)));
        num = (int) first.Key;
      }
      decimal? maximumLoanCost = lri.Loan.MaximumLoanCost.GetValue();
      decimal? answer2 = maximumLoanCost.HasValue ? new decimal?(maximumLoanToCostRatio - maximumLoanCost.GetValueOrDefault()) : new decimal?();
      lri.MaximumLoanToCostRatio.SetValue(new decimal?(maximumLoanToCostRatio));
      lri.MaximumLoanToCostRatioOccursInYear.SetValue(new int?(num));
      lri.MaximumLoanToCostRatioExcessOverLendersMaximum.SetValue(new decimal?(answer2.GetValueOrDefault()));
    }

    /// <summary>
    /// Sum of units times TotalSubsidy; the returned total is not used by PopulateLoanSummaryInfo.
    /// </summary>
    private static decimal UpdateGrantTotal(cLoanReportItem lri, IEnumerable<cUnitType> units)
    {
      decimal num = 0M;
      foreach (cUnitType unit in units)
        num += (decimal) unit.SafeUnits * unit.TotalSubsidy.GetValue();
      lri.GrantTotal.SetValue(new decimal?(num));
      return num;
    }

    private static int GetLoanRepayment(Interfaces.ILTCFItem[] longTermSummaryYears)
    {
      int loanRepayment = 0;
      // Scans from the last year backwards for the latest year whose opening loan is at least 0.5
      // and closing below 0.5; e.g. year 3 going from 200 to 0.2 returns 3.
      foreach (Interfaces.ILTCFItem summaryYear in ((IEnumerable<Interfaces.ILTCFItem>) longTermSummaryYears).Reverse<Interfaces.ILTCFItem>())
      {
        if (summaryYear.GetOpeningLoan() >= new decimal(5, 0, 0, false, (byte) 1) && summaryYear.GetClosingLoan() < new decimal(5, 0, 0, false, (byte) 1))
        {
          loanRepayment = summaryYear.GetYear();
          break;
        }
      }
      // With no such crossing, a first year closing below 1 counts as repaid in year 1; otherwise
      // 0 is returned and the format's zero label is shown.
      if (loanRepayment == 0 && longTermSummaryYears.Any<Interfaces.ILTCFItem>() && longTermSummaryYears[0].GetClosingLoan() < Decimal.One)
        loanRepayment = 1;
      return loanRepayment;
    }

    /// <summary>
    /// The element is skipped and false returned, so no rows are read from XML; rows come only from
    /// Reload.
    /// </summary>
    public override bool? Deserialize(DRABETRO_XmlReader source)
    {
      source.SkipElement();
      return new bool?(false);
    }
  }
}
