/*
 * Aggregates figures across an appraisal's unit types, builds long-term cashflow chart series,
 * saves the appraisal as serialized XML and pushes unit cost totals into combined cashflows. Save
 * passes CanSave's guards and an optional empty-appraisal prompt, then SaveAppraisalToDatabase
 * stamps, serializes and stores the XML on Appraisal before SubmitChanges commits it. The
 * acquisition and works cashflow updates write unit-total rows into the appraisal's Cashflow, into
 * each loan's cashflow and into each unit type's cashflow, and then allocated rows for each cost.
 * Setting Appraisal subscribes to its change events so that renaming it keeps SchemeName in step.
 * GetNPV, GetIRR, GetLTCF, GetLTCFBase and GetYear1MonthsOffsetForMilestone throw unless a derived
 * class overrides them, and CalculateMinInterestCoverData depends on GetLTCF.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using ConfigurationSettings;
using Interfaces;
using LandscapeHelper;
using Newtonsoft.Json;
using ProValCashflow;
using DRABETRO.BL.Core;
using SelleRia;

namespace ProValLS.BusinessRules
{
    public abstract partial class cAppraisalSharedProperies : cProValBase, IHaveAppraisal, IHasCashflow
    {
        /// <summary>
        /// Capital receipts of the appraisal, tagged with property ID 5001;
        /// CalculateCapitalReceiptAmountReceived walks this list.
        /// </summary>
        [PropID(5001)]
        public cCapitalReceipts CapitalReceiptList { get; internal set; }

        /// <summary>
        /// Sums unit count times area over valid commercial units, using GrossArea when isGross is
        /// true and NetFloorAreaM2 otherwise. A unit with no count is skipped and a missing area
        /// counts as 0; for example 3 units of 120 gross give 360.
        /// </summary>
        protected decimal GetCommercialFloorArea(bool isGross)
        {
            decimal total = 0.0m;
            // Residential only appraisal can have no grossArea
            foreach (var unit in ValidUnits)
            {
                if (unit.Commercial.GetValue())
                {
                    if (unit.Units.GetValue() != null) total += (decimal)unit.Units.GetValue().Value * ((isGross ? unit.GrossArea.GetValue() : unit.NetFloorAreaM2.GetValue()) ?? 0M);
                }
            }
            return total;
        }

        /// <summary>
        /// Same sum as the protected overload, but only for units whose DevelopmentType equals
        /// devType; for example, with devType 2, a type-2 commercial unit of 4 × 50 net adds 200
        /// and units of other types add nothing.
        /// </summary>
        public decimal GetCommercialFloorArea(bool isGross, int devType)
        {
            decimal total = 0.0m;
            // Residential only appraisal can have no grossArea
            foreach (var unit in ValidUnits)
            {
                if (unit.DevelopmentType.GetValue() == devType && unit.Commercial.GetValue())
                {
                    if (unit.Units.GetValue() != null) total += (decimal)unit.Units.GetValue().Value * ((isGross ? unit.GrossArea.GetValue() : unit.NetFloorAreaM2.GetValue()) ?? 0M);
                }
            }
            return total;
        }

        /// <summary>
        /// Throws NotImplementedException unless a derived class overrides it.
        /// </summary>
        public virtual decimal GetNPV()
        {
            throw new NotImplementedException("GetNPV() must be overriden");
        }

        public virtual decimal? GetIRR()
        {
            throw new NotImplementedException("GetIRR() must be overriden");
        }

        /// <summary>
        /// Sum of Month1Sales times SafeUnits over valid units, 0 when there are none; for example
        /// 2 units at 1000 plus 1 unit at 500 give 2500.
        /// </summary>
        public decimal GetMonth1Sales()
        {
            return ValidUnits.Sum(u => u.Month1Sales * u.SafeUnits);
        }

        /// <summary>
        /// Same weighting as GetMonth1Sales, applied to FutureSales.
        /// </summary>
        public decimal GetFutureSales()
        {
            return ValidUnits.Sum(u => u.FutureSales * u.SafeUnits);
        }

        /// <summary>
        /// Runs CalculateTotal and then CalculateAmountReceived on each receipt, keeping that order
        /// per receipt; foreach throws if CapitalReceiptList is null.
        /// </summary>
        [DependsOn(5075)]
        public void CalculateCapitalReceiptAmountReceived()
        {
            foreach (cCapitalReceipt cr in CapitalReceiptList)
            {
                cr.CalculateTotal();
                cr.CalculateAmountReceived();
            }
        }

        public virtual ILTCFInfo GetLTCF()
        {
            throw new NotImplementedException("GetLTCF() must be overriden");
        }

        public virtual cLTCFBase GetLTCFBase()
        {
            throw new NotImplementedException("GetLTCFBase() must be overriden");
        }

        /// <summary>
        /// False whenever no Appraisal is attached.
        /// </summary>
        public virtual bool IsConsolidation => Appraisal != null && Appraisal.IsConsolidation;

        /// <summary>
        /// Assigning the same reference returns early, so the handler is not attached twice to one
        /// object; a new value that raises PropertyChanged gets value_PropertyChanged attached.
        /// </summary>
        public IEditableAppraisal Appraisal
        {
            get { return _Appraisal; }
            set
            {
                if (_Appraisal == value) return;
                _Appraisal = value;
                if (value is INotifyPropertyChanged propertyChanged)
                {
                    propertyChanged.PropertyChanged += value_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// On a change to "aName" or "Name", copies Appraisal.Name into SchemeName, and also into
        /// ConsolidationName when IsConsolidation is true; the sender is not read.
        /// </summary>
        protected void value_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "aName" || e.PropertyName == "Name")
            {
                if (IsConsolidation) (this as cConsolidation).ConsolidationName.SetValue(Appraisal.Name);
                SchemeName.SetValue(Appraisal.Name);
            }
        }

        ~cAppraisalSharedProperies()
        {
            // no save here: the finalizer thread may not show a dialog nor use the appraisal's data context, and what a
            // collected appraisal holds may be stale (the window saves on close, the save worker while it is open)
            quit = true;
        }

        /// <summary>
        /// True when the parent element is a consolidation; CanSave then refuses to save, because
        /// the consolidation saves instead.
        /// </summary>
        public bool IsPartOfConsolidation => ParentElement is cConsolidation;

        public virtual int GetYear1MonthsOffsetForMilestone(cLoan loan)
        {
            throw new NotImplementedException("This method needs to be overridden");
        }

        // VIRTUAL added so could be overridden
        public virtual IEnumerable<cSubsidySource> GetUniqueSubsidySources()
        {
            // Returns SubsidySources.UniqueSources; derived classes can replace it.
            return SubsidySources.UniqueSources;
        }

        /// <summary>
        /// Builds chart series from the appraisal's long-term cashflow years: Opening Loan, Closing
        /// Loan and Cumulative Balance as bars on Primary1, and Net Cash as a line on Primary2.
        /// After these come one Net Cash line per valid unit, and last the per-product-type Net
        /// Cash totals.
        /// </summary>
        public virtual List<SeriesInfo> GetLTCFChartCollection()
        {
            var returnForm = new List<SeriesInfo>();
            var totalDiscountPeriod = int.MinValue;
            var totalHOOffset = int.MinValue;
            foreach (var unit in UnitTypes)
            {
                if (unit.DiscountPeriod.GetValue() > totalDiscountPeriod)
                {
                    totalDiscountPeriod = unit.DiscountPeriod.GetValue();
                }

                if (unit.HandOverOffset.GetValue() > totalHOOffset)
                {
                    totalHOOffset = unit.HandOverOffset.GetValue();
                }
            }

            // Constant used by PV and IRR for how many years of cash flows to use max
            var LTCFLastYear = LandscapeHelper.Helper.MAX_LTCF_YEARS;
            // The variable sales is reused for each series. Each series walks LTCFEnumerator
            // again, plotting GetYear against a value cast to double.
            var sales = new SeriesInfo
            {
                IsVisible = true,
                DisplayName = "Opening Loan",
                Type = SeriesType.Bar,
                XFormat = @"MM/yyyy",
                YFormat = @"c0",
                YAxis = YAxis.Primary1
            };
            foreach (var y in LTCFEnumerator)
            {
                sales.Points.Add(new SeriesPoint(y.GetYear(), (double)y.GetOpeningLoan()));
            }
            returnForm.Add(sales);

            // This is the only display name sent through International.LocalisedWithComment, with
            // "Debt" as the comment.
            sales = new SeriesInfo
            {
                IsVisible = true,
                DisplayName = International.LocalisedWithComment(@"Closing Loan", @"Debt"),
                Type = SeriesType.Bar,
                XFormat = @"MM/yyyy",
                YFormat = @"c0",
                YAxis = YAxis.Primary1
            };
            foreach (var y in LTCFEnumerator)
            {
                sales.Points.Add(new SeriesPoint(y.GetYear(), (double)y.GetClosingLoan()));
            }
            returnForm.Add(sales);
            sales = new SeriesInfo
            {
                IsVisible = true,
                DisplayName = "Net Cash",
                Type = SeriesType.Line,
                XFormat = @"MM/yyyy",
                YFormat = @"c0",
                YAxis = YAxis.Primary2
            };
            foreach (var y in LTCFEnumerator)
            {
                sales.Points.Add(new SeriesPoint(y.GetYear(), (double)y.GetCashflow()));
            }
            returnForm.Add(sales);

            sales = new SeriesInfo
            {
                IsVisible = true,
                DisplayName = "Cumulative Balance",
                Type = SeriesType.Bar,
                XFormat = @"MM/yyyy",
                YFormat = @"c0",
                YAxis = YAxis.Primary1
            };
            foreach (var y in LTCFEnumerator)
            {
                sales.Points.Add(new SeriesPoint(y.GetYear(), (double)y.GetCumulativeBalance()));
            }
            returnForm.Add(sales);

            // summary and summaries carry the per-product-type totals across units; GetUnitChart
            // finds or creates the matching entry for each unit.
            SeriesInfo summary = null;

            var summaries = new List<SeriesInfo>();

            // The index i is passed on, so it gives the column letter in each unit's series name.
            for (var i = 0; i < ValidUnits.Count(); i++)
            {
                var unit = ValidUnits.ElementAt(i);
                sales = GetUnitChart(returnForm, LTCFLastYear, ref summary, summaries, i, unit);
            }

            // The product-type totals are appended after all per-unit series, so they come last in
            // the returned list.
            returnForm.AddRange(summaries);

            return returnForm;
        }

        /// <summary>
        /// Adds one Net Cash line for the unit, named by its column, with LTCFLastYear points taken
        /// from unit.LTCF for years 1..LTCFLastYear. Each year's cashflow is also added into the
        /// shared summary line for the unit's trimmed product type; for example, two "Flat" units
        /// with year-1 cashflows 100 and 50 leave 150 in summary point 0.
        /// </summary>
        private SeriesInfo GetUnitChart(List<SeriesInfo> returnForm, int LTCFLastYear, ref SeriesInfo summary, List<SeriesInfo> summaries, int i, cUnitType unit)
        {
            var name = $@"Net Cash - {unit.DrabetroProductType.GetValue().Trim()}";
            // Reset so that the summary left by the previous unit is never reused; the lookup by
            // display name picks the right one, or the block below creates and registers it.
            summary = null;
            foreach (var series in from s in summaries where s.DisplayName == name select s)
            {
                summary = series;
                break;
            }

            if (summary == null)
            {
                summary = new SeriesInfo
                {
                    IsVisible = true,
                    DisplayName = name,
                    Type = SeriesType.Line,
                    XFormat = @"MM/yyyy",
                    YFormat = @"c0",
                    YAxis = YAxis.Primary2
                };
                summaries.Add(summary);
            }

            var sales = new SeriesInfo
            {
                IsVisible = true,
                DisplayName = $@"Net Cash - Column {ColumnLabel(i)}",
                Type = SeriesType.Line,
                XFormat = @"MM/yyyy",
                YFormat = @"c0",
                YAxis = YAxis.Primary2,
            };

            var yoffset = GetYear1MonthsOffset();
            // The long-term year number is j + 1, so the first point is year 1; all units share
            // the same GetYear1MonthsOffset.
            for (byte j = 0; j < LTCFLastYear; j++)
            {
                var year = unit.LTCF.GetLongTermYear((byte)(j + 1), yoffset);
                var year2 = year.GetYear();
                var year3 = (double)year.GetCashflow();
                sales.Points.Add(new SeriesPoint(year2, year3));
                // Point j exists when an earlier unit of the same product type already filled it,
                // so the value is added there; otherwise it is appended. Points are added in year
                // order, so index j always means year j + 1, and the summary keeps the X value of
                // the first unit.
                if (summary.Points.Count > j)
                {
                    summary.Points[j].YValue += year3;
                }
                else
                {
                    summary.Points.Add(new SeriesPoint(year2, year3));
                }
            }
            returnForm.Add(sales);
            return sales;
        }

        /// <summary>
        /// Turns a zero-based index into letters: 0 gives "A" and 25 gives "Z". From 26 on, two
        /// letters come from col / 26 and col % 26; for example 30 gives 'B' and 'E', so "BE".
        /// </summary>
        private static string ColumnLabel(int col)
        {
            if (col >= 26)
            {
                return $"{(char)('A' + (col / 26))}{(char)('A' + (col % 26))}";
            }

            return ((char)('A' + col)).ToString();
        }

        /// <summary>
        /// Saves without overriding read-only mode, so an appraisal opened read-only is not saved.
        /// </summary>
        public string Save()
        {
            return Save(false);
        }

        #region Save

        /// <summary>
        /// Returns true only when none of the guards below trips. forceSaveEvenIfReadOnly bypasses
        /// the read-only check alone.
        /// </summary>
        internal bool CanSave(bool forceSaveEvenIfReadOnly)
        {
            // If isDisposed it means Save has been called already.
            if (IsDisposed) return false;

            if (!forceSaveEvenIfReadOnly && IsReadOnly) return false; // If appraisal being viewed via Appraisal Archive (in read only mode), the underlying appraisal should not be saved - so exit
            if (Appraisal == null) return false; // If appraisal is part of a consolidation, it does not need to save.  The outer consolidation will do the saving.
            if (IsPartOfConsolidation) return false;
            if (!FinishedLoading) return false; // If user is Saving while it is still loading.

            // disable saving hack as occurring after a new appraisal saved from branch
            // the appraisal is also saved, overwritting changes
            if (DisableSaving) return false;
            return true;
        }

        /// <summary>
        /// Returns the serialized XML, or null when CanSave refuses, when the user declines the
        /// empty-appraisal prompt, or when SubmitChanges fails.
        /// </summary>
        public string Save(bool forceSaveEvenIfReadOnly)
        {
            if (!CanSave(forceSaveEvenIfReadOnly)) return null;

            // && short-circuits, so the Yes/No dialog appears only when warnings are configured,
            // there are no units, the appraisal is not default, SchemeName is empty and the
            // appraisal is not new; answering No aborts with null.
            if (Configuration.WarnOnSaveEmpty && AllUnits.Count() == 0 && !Appraisal.aIsDefault && string.IsNullOrEmpty(SchemeName) && !Appraisal.IsNew && System.Windows.MessageBox.Show("This appraisal appears to be empty. Are you sure you want to overwrite the existing data?", "Are you sure?", System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.No) return null;
            // Runs before SaveAppraisalToDatabase, so whatever it updates is in place when
            // Serialize runs.
            CalculateExtraPropertyData();
            string sSave = null;
            try
            {
                sSave = SaveAppraisalToDatabase();
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (Exception ex)
            {
                DebugOnlyBase.Break();
                HelperFuncs.Writeline(ex);
            }
            // Commits whatever was set on Appraisal; a failure is logged and the method returns
            // null, even if serialization succeeded.
            try
            {
                Appraisal.SubmitChanges();
            }
            catch (Exception ex)
            {
                HelperFuncs.Writeline(ex);
                return null;
            }
            return sSave;
        }

        /// <summary>
        /// Steps run in this order: names are synchronised and LastSaved and LastSavedBy are
        /// stamped before Serialize, so the stamps are in the XML. The appraisal record is then
        /// marked not deleted, not a snapshot, active and not needing recalculation, and given the
        /// XML. Nothing is committed here; Save calls SubmitChanges afterwards.
        /// </summary>
        private string SaveAppraisalToDatabase()
        {
            SyncroniseSchemeNameForNewAppraisals();
            // DisableChanges is called on each stamp property before its SetValue.
            LastSaved.DisableChanges();
            LastSaved.SetValue(DateTime.Now);
            LastSavedBy.DisableChanges();
            LastSavedBy.SetValue(CurrentUsername);
            var sSave = Serialize();
            Appraisal.aDeleted = false;
            Appraisal.aSnapshotOfAppraisalID = null;
            Appraisal.aIsActive = true;
            Appraisal.SetAppraisalXml(sSave);
            Appraisal.aShouldRecalculate = false;
            return sSave;
        }

        /// <summary>
        /// Creates the SchemeName answer (ID 5750) if it is missing. An empty scheme name takes the
        /// appraisal's name and the method returns; otherwise an empty appraisal name takes the
        /// scheme name. For example, scheme "" and appraisal "Site A" give scheme "Site A"; scheme
        /// "Site A" and appraisal "" give appraisal "Site A".
        /// </summary>
        private void SyncroniseSchemeNameForNewAppraisals()
        {
            if (SchemeName == null) SchemeName = new Answer<string>(this, null, 5750);
            if (string.IsNullOrEmpty(SchemeName))
            {
                SchemeName.SetValue(Appraisal.Name);
                return;
            }
            if (string.IsNullOrEmpty(Appraisal.Name))
            {
                Appraisal.Name = SchemeName;
            }
        }

        #endregion


        /// <summary>
        /// With no year-1 opening loan, returns each valid unit's loan rate for the year weighted
        /// by SafeUnits and divided by SumUnits. Otherwise it weights by opening loan times unit
        /// count, over units with a positive AllocatedOpeningLoanIncSales. A null from
        /// Converter.Divide yields 0.
        /// </summary>
        public decimal GetEffectiveInterestRate(short year)
        {
            decimal weightedRateTotal;
            weightedRateTotal = 0.0m;
            if(Year1OpeningLoan.GetValue() == decimal.Zero)
            {
                foreach(var unit in ValidUnits)
                {
                    var unitRate = unit.GetLoanRate(GetLongTermYear(year));
                    weightedRateTotal += (unit.SafeUnits * unitRate);
                }

                return Converter.Divide(weightedRateTotal, SumUnits.GetValue()) ?? 0.0M;
            }

            decimal totalLoan;
            totalLoan = 0.0m;
            // Example: unit A with loan 100000 × 2 units at rate 5 and unit B with 50000 × 4 at
            // rate 6 give totalLoan 400000 and weighted 2200000, so the result is 5.5.
            foreach (var unit in ValidUnits)
            {
                var unitOpeningLoan = unit.AllocatedOpeningLoanIncSales;
                if (unitOpeningLoan > decimal.Zero)
                {
                    var unitRate = unit.GetLoanRate(GetLongTermYear(year));
                    totalLoan += (unitOpeningLoan * (decimal)unit.Units.GetValue().Value);
                    weightedRateTotal += (unitOpeningLoan * (decimal)unit.Units.GetValue().Value * unitRate);
                }
            }

            return Converter.Divide(weightedRateTotal, totalLoan) ?? 0.0M;
        }

        /// <summary>
        /// Yields every unit type lazily and nothing when UnitTypes is null.
        /// </summary>
        public virtual IEnumerable<cUnitType> AllUnits
        {
            get 
            {
                if (UnitTypes != null)
                    foreach (var unit in UnitTypes)
                        yield return unit; 
            }
        }

        /// <summary>
        /// Yields only unit types with IsValid, lazily, so each enumeration filters UnitTypes
        /// again; empty when UnitTypes is null.
        /// </summary>
        public virtual IEnumerable<cUnitType> ValidUnits
        {
            get 
            { 
                if (UnitTypes != null)
                    foreach (var unit in UnitTypes.Where(unit => unit.IsValid))
                        yield return unit; 
            }
        }

        /// <summary>
        /// Stores year-1 interest cover, which is null when GetYear1 returns null. When a target is
        /// set, each long-term year goes to GetInterestCoverDataForYear, which updates the four
        /// counters by ref.
        /// </summary>
        public void CalculateMinInterestCoverData()
        {
            var yoffset = GetYear1MonthsOffset();
            var year1 = GetLTCF().GetYear1(yoffset);
            InterestCoverAtYear1.SetValue(year1?.GetInterestCover());

            int yearsUnderTargetICR = 0;
            int? firstYearMetTargetICR = null;
            decimal minICR = decimal.MaxValue;
            int minICRYear = 0;
            if (TargetInterestCover.GetValue() != null)
            {
                var target = TargetInterestCover.GetValue().Value;
                foreach (var item in LTCFEnumerator)
                {
                    GetInterestCoverDataForYear(target, ref yearsUnderTargetICR, ref firstYearMetTargetICR, ref minICR, ref minICRYear, item, DiscountPeriod.GetValue());
                } // end foreach
            } // end if

            // The counters' starting values mark missing results: MinInterestCover becomes null
            // while minICR is still decimal.MaxValue, MinInterestCoverYear stays 0, and
            // YearsInterestCoverIsMet is null when there is no target.
            TargetInterestCoverFirstMetYear.SetValue(firstYearMetTargetICR);
            MinInterestCoverYear.SetValue(minICRYear);
            MinInterestCover.SetValue(minICR == decimal.MaxValue ? (decimal?)null : minICR);
            YearsInterestCoverIsMet.SetValue(TargetInterestCover.GetValue() == null ? (int?)null : yearsUnderTargetICR);
        }

        /// <summary>
        /// Runs the four cost categories in turn; the acquisition and works updates return early
        /// unless ShowCombinedCashflow is true.
        /// </summary>
        protected void UpdateCashflowCostTotals()
        {
            UpdateCashflowAcquisitionTotals();
            UpdateCashflowWorksTotals();
            UpdateCashflowFeesTotals();
            UpdateCashflowOtherCostTotals();
        }

        /// <summary>
        /// Writes only the unit-total rows of the four categories into the appraisal's own
        /// Cashflow, with missing totals as 0. There is no ShowCombinedCashflow check and nothing
        /// for loans, units or allocated costs.
        /// </summary>
        protected void UpdateCashflowUnitCostTotals()
        {
            UpdateCashflowUnitAcquisitionTotals(Cashflow, UnitTotalAcquisitionCosts_GrossTotal.GetValue() ?? 0.0M);
            UpdateCashflowUnitWorksTotals(Cashflow, UnitTotalWorksCosts_GrossTotal.GetValue() ?? 0.0M);
            UpdateCashflowUnitFeesTotals(Cashflow, UnitTotalFeesCosts_GrossTotal.GetValue() ?? 0.0M);
            UpdateCashflowUnitOtherTotals(Cashflow, UnitTotalOtherCosts_GrossTotal.GetValue() ?? 0.0M);
        }

        #region Unit All Cost Cashflow

        /// <summary>
        /// Passes the same acquisition-units GUID to all three lists: the item list gets the row
        /// name, while the balance-to-forecast and totals lists get the amount. Editability comes
        /// from IsUnitAcquisitionEditable.
        /// </summary>
        private void UpdateCashflowUnitAcquisitionTotals(CombinedCashflow cashflow, decimal amount)
        {
            CombinedCashflowInjector.UpdateOrAdd(cashflow.AcqItems, cashflow, null, cDevCashflow._GuidAcquisitionUnits, cDevCashflow._UnitAcquisitionCostsName, IsUnitAcquisitionEditable);
            CombinedCashflowInjector.UpdateOrAdd(cashflow.BalanceToForecastAcqItems, cashflow, null, cDevCashflow._GuidAcquisitionUnits, amount, IsUnitAcquisitionEditable);
            CombinedCashflowInjector.UpdateOrAdd(cashflow.TotalsAcqItems, cashflow, null, cDevCashflow._GuidAcquisitionUnits, amount, IsUnitAcquisitionEditable);
        }

        /// <summary>
        /// False here; derived classes may override it. XmlIgnore and JsonIgnore keep it out of XML
        /// and JSON serialization.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        protected virtual bool IsUnitAcquisitionEditable => false;

        /// <summary>
        /// Loan and unit-type totals are written inside the cost loop, so they are rewritten once
        /// per acquisition cost and not written at all when GetAllAcquisitionCosts is empty. The
        /// appraisal total is written once beforehand.
        /// </summary>
        [DependsOn(5330, 5396)]
        public void UpdateCashflowAcquisitionTotals()
        {
            if (!(bool)ShowCombinedCashflow)
            {
                return;
            }
            var under = UnitTotalAcquisitionCosts_GrossTotal.GetValue() ?? 0.0m;
            UpdateCashflowUnitAcquisitionTotals(Cashflow, under);

            foreach (var cost in GetAllAcquisitionCosts())
            {
                UpdateOrAddAllocatedAcqCashflowRowsForCost(cost, Cashflow, this);

                foreach (var loan in LoansWithCashflows)
                {
                    // A loan's total covers unit types whose long-term loan source has the loan's
                    // name; for example units of 2 × 100 and 3 × 50 on loan "A" give 350.
                    var totalAmount = UnitTypes.Where(unit => unit.LongTermLoanSource.Name == loan.Name).Sum(unit => unit.SafeUnits * (unit.UnitAcquisitionCost_GrossTotal.GetValue() ?? 0M));
                    UpdateCashflowUnitAcquisitionTotals(loan.Cashflow, totalAmount);
                    UpdateOrAddAllocatedAcqCashflowRowsForCost(cost, loan.Cashflow, loan);
                }

                foreach (var unit in UnitTypes)
                {
                    var unit1 = unit;

                    var under2 = unit1.UnitAcquisitionCost_GrossTotal.GetValue() ?? 0.0m;
                    UpdateCashflowUnitAcquisitionTotals(unit1.Cashflow, under2);
                    UpdateOrAddAllocatedAcqCashflowRowsForCost(cost, unit1.Cashflow, unit1);
                }
            }
        }

        /// <summary>
        /// Hands the cashflow's three acquisition lists to the cost, along with the owner
        /// (appraisal, loan or unit type).
        /// </summary>
        private void UpdateOrAddAllocatedAcqCashflowRowsForCost(cCostBase cost, CombinedCashflow cashflow, ICalculatorBase instance)
        {
            cost.UpdateOrAddAllocatedCashflowRowsForCost(cashflow, cashflow.AcqItems,
                cashflow.BalanceToForecastAcqItems, cashflow.TotalsAcqItems, instance);
        }
        #endregion

        #region UnitTotalWorksCashflow

        /// <summary>
        /// Works counterpart of the acquisition rows, keyed by the works-units GUID.
        /// </summary>
        private void UpdateCashflowUnitWorksTotals(CombinedCashflow cashflow, decimal amount)
        {
            CombinedCashflowInjector.UpdateOrAdd(cashflow.WksItems, cashflow, null, cDevCashflow._GuidWorksUnits, cDevCashflow._UnitWorksCostsName, IsUnitWorksEditable);
            CombinedCashflowInjector.UpdateOrAdd(cashflow.BalanceToForecastWksItems, cashflow, null, cDevCashflow._GuidWorksUnits, amount, IsUnitWorksEditable);
            CombinedCashflowInjector.UpdateOrAdd(cashflow.TotalsWksItems, cashflow, null, cDevCashflow._GuidWorksUnits, amount, IsUnitWorksEditable);
        }

        [XmlIgnore]
        [JsonIgnore]
        protected virtual bool IsUnitWorksEditable => false;

        /// <summary>
        /// Hands the cashflow's three works lists to the cost, along with the owner.
        /// </summary>
        private void UpdateOrAddAllocatedWksCashflowRowsForCost(cCostBase cost, CombinedCashflow cashflow, ICalculatorBase instance)
        {
            cost.UpdateOrAddAllocatedCashflowRowsForCost(cashflow, cashflow.WksItems, cashflow.BalanceToForecastWksItems,
                cashflow.TotalsWksItems, instance);
        }
        #endregion

        #region Unit Fees Cashflow

        /// <summary>
        /// Fees counterpart of the unit-total rows, keyed by the fees-units GUID.
        /// </summary>
        private void UpdateCashflowUnitFeesTotals(CombinedCashflow cashflow, decimal amount)
        {
            CombinedCashflowInjector.UpdateOrAdd(cashflow.FeesItems, cashflow, null, cDevCashflow._GuidFeesUnits, cDevCashflow._UnitFeesName, IsUnitFeesEditable);
            CombinedCashflowInjector.UpdateOrAdd(cashflow.BalanceToForecastFeesItems, cashflow, null, cDevCashflow._GuidFeesUnits, amount, IsUnitFeesEditable);
            CombinedCashflowInjector.UpdateOrAdd(cashflow.TotalsFeesItems, cashflow, null, cDevCashflow._GuidFeesUnits, amount, IsUnitFeesEditable);
        }

        [XmlIgnore]
        [JsonIgnore]
        protected virtual bool IsUnitFeesEditable => false;

        /// <summary>
        /// Hands the cashflow's three fees lists to the cost, along with the owner.
        /// </summary>
        private void UpdateOrAddAllocatedFeesCashflowRowsForCost(cCostBase cost, CombinedCashflow cashflow, ICalculatorBase instance)
        {
            cost.UpdateOrAddAllocatedCashflowRowsForCost(cashflow, cashflow.FeesItems, cashflow.BalanceToForecastFeesItems,
                cashflow.TotalsFeesItems, instance);
        }
        #endregion

        #region Unit Other Cost

        /// <summary>
        /// Other-costs counterpart of the unit-total rows, keyed by the other-units GUID.
        /// </summary>
        private void UpdateCashflowUnitOtherTotals(CombinedCashflow cashflow, decimal amount)
        {
            CombinedCashflowInjector.UpdateOrAdd(cashflow.OtherCostsItems, cashflow, null, cDevCashflow._GuidOtherUnits, cDevCashflow._UnitOtherCostsName, IsUnitOtherCostsEditable);
            CombinedCashflowInjector.UpdateOrAdd(cashflow.BalanceToForecastOtherCostsItems, cashflow, null, cDevCashflow._GuidOtherUnits, amount, IsUnitOtherCostsEditable);
            CombinedCashflowInjector.UpdateOrAdd(cashflow.TotalsOtherCostsItems, cashflow, null, cDevCashflow._GuidOtherUnits, amount, IsUnitOtherCostsEditable);
        }

        [XmlIgnore]
        [JsonIgnore]
        protected virtual bool IsUnitOtherCostsEditable => false;

        /// <summary>
        /// Hands the cashflow's three other-costs lists to the cost, along with the owner.
        /// </summary>
        private void UpdateOrAddAllocatedOtherCashflowRowsForCost(cCostBase cost, CombinedCashflow cashflow, ICalculatorBase instance)
        {
            cost.UpdateOrAddAllocatedCashflowRowsForCost(cashflow, cashflow.OtherCostsItems, cashflow.BalanceToForecastOtherCostsItems,
                cashflow.TotalsOtherCostsItems, instance);
        }
        #endregion

        /// <summary>
        /// Unlike the acquisition update, the appraisal, loan and unit-type totals are each written
        /// once before the cost loop. The loop then adds allocated rows for every works cost to all
        /// three kinds of cashflow.
        /// </summary>
        [DependsOn(5332, 5396)]
        public void UpdateCashflowWorksTotals()
        {
            if (!(bool)ShowCombinedCashflow)
            {
                return;
            }
            var amount = UnitTotalWorksCosts_GrossTotal.GetValue() ?? 0.0m;
            UpdateCashflowUnitWorksTotals(Cashflow, amount);

            foreach (var loan in LoansWithCashflows)
            {
                // Example: units of 2 × 1000 and 1 × 500 whose loan source matches give the loan a
                // works total of 2500.
                var totalAmount = UnitTypes.Where(unit => unit.LongTermLoanSource.Name == loan.Name)
                    .Sum(unit => ((decimal)unit.SafeUnits) * (unit.UnitWorksCost_GrossTotal.GetValue() ?? 0M));
                UpdateCashflowUnitWorksTotals(loan.Cashflow, totalAmount);
            }

            foreach (var unit in UnitTypes)
            {
                UpdateCashflowUnitWorksTotals(unit.Cashflow, unit.UnitWorksCost_GrossTotal.GetValue() ?? 0.0m);
            }

            foreach (var cost in GetAllWorksCosts())
            {
                UpdateOrAddAllocatedWksCashflowRowsForCost(cost, Cashflow, this);

                foreach (var loan in LoansWithCashflows)
                {
                    UpdateOrAddAllocatedWksCashflowRowsForCost(cost, loan.Cashflow, loan);
                }

                foreach (var unit in UnitTypes)
                {
                    var unit1 = unit;

                    UpdateOrAddAllocatedWksCashflowRowsForCost(cost, unit1.Cashflow, unit1);
                }
            }
        }
    }
}
