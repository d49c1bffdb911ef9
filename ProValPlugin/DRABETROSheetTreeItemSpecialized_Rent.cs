/*
 * Shows a rent grid with one row per to-year split and one column per unit type, where each cell
 * edits one cRent entry as a calculation-method combo plus an amount. Every unit type's
 * ResRentPerWeek collection is watched, and any add or remove starts RebuildControl.
 * RebuildControl gathers the distinct years of all units, pads each unit so it holds every year,
 * and then binds the row header panels and the cells to the sorted rent entries. Edits come back
 * through the cell and panel handlers, which record them in the appraisal's ActionTracker; a
 * changed to-year also triggers another rebuild. A counter stops nested rebuilds, and remembered
 * old/new pairs drop a change that arrives twice.
 */
using Landscape.Data;
using LandscapeHelper;
using ProValLS.BusinessRules;
using ProValPlugin.Sections;
using MibeTo;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data.Linq;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Xml.Linq;
using Thickness = System.Windows.Thickness;
using Point = System.Windows.Point;
using DRABETRO.BL.Core;
using Helper = ProValLS.BusinessRules.Helper;
using Color = System.Windows.Media.Color;

namespace ProValPlugin
{
    /// <summary>
    /// Provides a control to display a list of values with their to year spans.
    /// </summary>
    public class DRABETROSheetTreeItemSpecialized_Rent : DRABETROSheetTreeItemSpecialized_Base
    {
        /// <summary>
        /// Cache for the combo options, filled by makeRentList on the first read of RentOptions and
        /// kept for later reads, so global settings are only consulted once.
        /// </summary>
        private List<string> _RentOptions;

        /// <summary>
        /// Non-zero while RebuildControl is running; a nested call, such as one set off by a
        /// collection change during padding, returns at once instead of rebuilding again.
        /// </summary>
        private int IsRebuildingControl;
        /// <summary>
        /// Old/new pair of the last percentage change that was recorded; these fields are shared by
        /// every cell, so a change is compared with the last one seen on any cell.
        /// </summary>
        private object previousOldValue_Percentage;
        private object previousNewValue_Percentage;
        /// <summary>
        /// Same role as the percentage pair, for calculation-method changes.
        /// </summary>
        private object previousOldValue_Selection;
        private object previousNewValue_Selection;
        /// <summary>
        /// Same role, for to-year changes arriving through panel_PropertyChanged.
        /// </summary>
        private object previousOldValue;
        private object previousNewValue;

        #region Events

        /// <summary>
        /// Raised again, with the original cell as sender, whenever a bound cell reports a combo
        /// change.
        /// </summary>
        public event DRABETROComboChanged DRABETROComboChanged;

        private void NotifyDRABETROComboChanged(object sender, EventArgs e)
        {
            // Guards against raising the event when nothing is subscribed.
            if (DRABETROComboChanged != null)
            {
                DRABETROComboChanged(sender, e);
            }
        }

        #endregion

        /// <summary>
        /// Menu given to every cell bound in RebuildControl; it must be set before a rebuild for
        /// cells to pick it up.
        /// </summary>
        public System.Windows.Controls.ContextMenu _ContextMenu { get; set; }

        /// <summary>
        /// Gets the current rent options.
        /// </summary>
        public List<string> RentOptions
        {
            get
            {
                // Builds the list on first access only; later calls return the same list instance.
                if (_RentOptions == null)
                {
                    makeRentList();
                }

                return _RentOptions;
            }
        }

        /// <summary>
        /// Makes the rentlist options using global settings.
        /// </summary>
        private void makeRentList()
        {
            // These four models are always offered, and list order is the order shown in the
            // combo.
            _RentOptions = new List<string>() { RentModels.ABSOLUTE, 
                RentModels.EQUITY, 
                RentModels.PCMARKET, 
                RentModels.PCINFLATEDMARKET };

             // Each optional model is appended only when its global setting is on, after the base
             // four and in this order.
             if (Connection.GetGlobal("Rent Caps", true))
            {
                _RentOptions.Add(RentModels.RENTCAP);
            }
             if (Connection.GetGlobal("Target Rents", true))
             {
                 _RentOptions.Add(RentModels.PCTARGET);
             }
             // This setting adds two models at once.
             if (Connection.GetGlobal("Local Housing Allowance", true))
             {
                 _RentOptions.Add(RentModels.PCLHA);
                 _RentOptions.Add(RentModels.PCMARKETLHA);
             }
             // This setting also adds two models.
             if (Connection.GetGlobal("UseTCI", false))
             {
                 _RentOptions.Add(RentModels.INTPOINTS);
                 _RentOptions.Add(RentModels.OFFPOINTS);
             }
        }
        /// <summary>
        /// Never changed here, so in practice the background binding depends only on HasUnits.
        /// </summary>
        private bool showColours = true;
        /// <summary>
        /// Ties the item to the appraisal question whose aqFqName is "UnitType.ResRentPerWeek"; the
        /// header row is read-only, so values are edited only in the child rows.
        /// </summary>
        public DRABETROSheetTreeItemSpecialized_Rent(IProVal proVal)
            : base(proVal, Connection.Context.AppraisalQuestions.SingleEntity(qq => qq.aqFqName == "UnitType.ResRentPerWeek"), true)
        {
            RowContainer.IsReadOnly = true;
            IsRowContainerReadOnly = true;
            DisplayChildrenRange = true;
        }

        /// <summary>
        /// Goes through the same reentry guard as any other rebuild, so it does nothing while a
        /// rebuild is already running.
        /// </summary>
        public override void ForceRebuild()
        {
            RebuildControl();
        }

        /// <summary>
        /// This is needed because OnApplyTemplate() is not getting called. 
        /// From what I can tell, OnApplyTemplate was not getting called because there is no Style available when the custom control is loaded.
        /// This method provides explicit information to the RowContainer about what ControlTemplate to use.
        /// </summary>
        public override void PreviewApplyTemplate()
        {
            Template = TryFindResource("PART_DRABETROSheetTreeItemSpecialized_Rent") as ControlTemplate;
        }
        /// <summary>
        /// Subscribes only the unit types present at this point; a unit added later gets no
        /// listener from this method.
        /// </summary>
        internal override void Init()
        {
            base.Init();
            foreach (var unit in ProVal.UnitTypes)
            {
                AddListener(unit, null);
            }
        }
        /// <summary>
        /// colName is not used; a unit whose rent collection is null is skipped and so never
        /// triggers a rebuild.
        /// </summary>
        internal override void AddListener(ProValLS.BusinessRules.cUnitType unit, string colName)
        {
            var rents = unit.ResRentPerWeek;
            if (rents == null)
            {
                return;
            }

            rents.CollectionChanged += Collection_CollectionChanged;
        }

        /// <summary>
        /// Unsubscribes the same handler that AddListener attached, with the same null check.
        /// </summary>
        internal override void RemoveListener(ProValLS.BusinessRules.cUnitType unit, string colName)
        {
            var rents = unit.ResRentPerWeek;
            if (rents == null)
            {
                return;
            }

            rents.CollectionChanged -= Collection_CollectionChanged;
        }
        private void Collection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Add and Remove rebuild the grid; Replace, Move and Reset events are ignored.
            if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Remove)
            {
                RebuildControl();
            }
        }
        /// <summary>
        /// Gets the sorted to-year values for the control.
        /// </summary>
        /// <returns>Returns the sorted to-year values for the control.</returns>
        private List<short> GetToYearSplits()
        {
            // Union of the distinct years across all units. For example, with MAX as
            // Helper.MAX_LTCF_YEARS, unit A holding {5, MAX} and unit B holding {10} give {5, 10,
            // MAX}.
            List<short> toYearSplits = new List<short>();

            for (int i = 0; i < ProVal.UnitTypes.Count; i++)
            {
                var unit = ProVal.UnitTypes.ElementAt(i);
                // Null units and units with no rent collection add no years.
                if (unit == null)
                {
                    continue;
                }
                var rents = unit.ResRentPerWeek;
                if (rents == null)
                {
                    continue;
                }
                // The per-unit ordering does not change the result, because the whole list is
                // sorted afterwards.
                List<cRent> LtcAmount = rents.OrderBy(c => c.Year.GetValue()).ToList();
                foreach (var amount in LtcAmount)
                {
                    if (!toYearSplits.Contains(amount.Year.GetValue()))
                    {
                        toYearSplits.Add(amount.Year.GetValue());
                    }
                }
            }

            toYearSplits.Sort();
            // With no rents anywhere, the result is the single split MAX, giving one row that
            // covers the full range.
            if (toYearSplits.Count == 0)
            {
                toYearSplits.Add((short)Helper.MAX_LTCF_YEARS);
            }
            // MAX is appended after sorting when it is missing, so the last row always reaches
            // MAX; if the empty case already added it, nothing is added a second time.
            if (!toYearSplits.Contains((short)Helper.MAX_LTCF_YEARS))
            {
                toYearSplits.Add((short)Helper.MAX_LTCF_YEARS);
            }
            return toYearSplits;
        }

        public override void RebuildControl()
        {
            // Any rebuild started while another is running is dropped rather than queued.
            if (IsRebuildingControl > 0)
            {
                return;
            }

            try
            {
                // Incremented inside the try so the finally always decrements it, including on the
                // early returns below.
                Interlocked.Increment(ref IsRebuildingControl);

                // Without the question there is nothing to bind; the finally still resets the
                // counter.
                var properQuestion = ProperQuestion;
                if (properQuestion == null)
                {
                    return;
                }

                var val = FqName;

                var toSplits = GetToYearSplits();

                // Receives the split list before Children is indexed by split position j below.
                CheckNumberOfRows(toSplits);

                //Update the labels at the years cut
                foreach (DRABETROSheetTreeItem item in Children)
                {
                    // Clearing every Tag makes the first unit of this pass give each panel a fresh
                    // dummy, instead of reusing one left over from an earlier rebuild.
                    if (item.Header is ToYearPanel)
                    {
                        (item.Header as ToYearPanel).Tag = null;
                    }
                }

                // Each unit type is one column; u is also the index of that unit's cell in every
                // row.
                for (int u = 0; u < ProVal.UnitTypes.Count; u++)
                {
                    var unit = ProVal.UnitTypes.ElementAt(u);
                    if (unit == null)
                    {
                        continue;
                    }

                    var rents = unit.ResRentPerWeek;
                    if (rents == null)
                    {
                        continue;
                    }
                    // Pads this unit so it holds every split year. Example: splits {5, 10, MAX}
                    // and unit B holding {10} gain new entries for 5 and MAX. A rebuild requested
                    // by these additions returns at the guard.
                    for (int i = 0; i < toSplits.Count; i++)
                    {
                        if (i >= rents.Count)
                        {
                            rents.AddNew(toSplits[i], null);
                        }
                        // A failure while checking or adding one year is logged, and the loop
                        // moves on to the next split.
                        try
                        {
                            if (!rents.ContainsToYear(toSplits[i]))
                            {
                                rents.AddNew(toSplits[i], null);
                            }
                        }
                        catch (Exception ex)
                        {
                            HelperFuncs.Writeline(ex);
                            DebugOnlyBase.Break(ex);
                        }

                    }

                    // Since the splits are the union of all units' years and padding adds any that
                    // are missing, LtcAmount[j] has year toSplits[j] as long as a unit holds each
                    // year only once.
                    List<cRent> LtcAmount = rents.OrderBy(c => c.Year.GetValue()).ToList();

                    for (int j = 0; j < toSplits.Count; j++)
                    {
                        var toYear = toSplits[j];

                        if (j > 0)
                        {
                            // Once the previous entry is at MAX, the return leaves the whole
                            // method, so any later units and the total binding are skipped in this
                            // pass.
                            if (LtcAmount[j - 1].Year.GetValue() == Helper.MAX_LTCF_YEARS)
                            {
                                return;
                            }
                        }

                        cRent toSplit = LtcAmount[j];

                        // Rows beyond Children.Count are not bound.
                        if (toSplit != null && j < Children.Count)
                        {
                            DRABETROSheetTreeItem row = Children[j];

                            ToYearPanel panel = row.Header as ToYearPanel;

                            if (panel != null)
                            {
                                // A row without cells also ends the whole rebuild.
                                if (row.RowContainer.Cells.Count == 0)
                                {
                                    return;
                                }

                                Cell cell = row.RowContainer.Cells[u];

                                cell.Format = "c2";

                                Binding panelFromBinding = null;
                                // Later rows take their from-year from the previous entry's Year
                                // plus 1 through AddIntegersConverter. For example, a previous
                                // to-year of 5 shows a from-year of 6, and it updates when that
                                // year changes.
                                if (j > 0)
                                {
                                    panelFromBinding = BindingHelper.CreateBinding("Year", LtcAmount[j - 1], BindingMode.OneWay, new MibeTo.Converters.AddIntegersConverter(), 1);
                                }

                                if (panelFromBinding == null)
                                {
                                    // The first row always starts at year 1.
                                    panel.FromValue = 1;
                                }
                                else
                                {
                                    panel.SetBinding(ToYearPanel.FromValueProperty, panelFromBinding);
                                }

                                panel.ToMaxValue = Helper.MAX_LTCF_YEARS;

                                var dummy = new ToYearValueDummyObject(toSplit);

                                // Clearing the Tags earlier means a Tag found here was set for an
                                // earlier unit in this same row. When that unit's year matches,
                                // the dummy is shared, so every unit's rent in the row is bound to
                                // one ToYear. A different year replaces it with this unit's own
                                // dummy.
                                if (panel.Tag != null && panel.Tag is ToYearValueDummyObject)
                                {
                                    dummy = panel.Tag as ToYearValueDummyObject;
                                    if (dummy.ToYear.GetValue() != toSplit.Year.GetValue())
                                    {
                                        dummy = new ToYearValueDummyObject(toSplit);
                                        panel.Tag = dummy;
                                    }
                                }
                                else
                                {
                                    panel.Tag = dummy;
                                }


                                // The dummy is seeded from the rent's year before the two-way
                                // link, so editing the panel's to-year writes to every rent bound
                                // to this dummy.
                                dummy.ToYear.SetValue(toSplit.Year.GetValue());
                                toSplit.Year.Value.BindTwoWay(dummy.ToYear.Value);

                                // When no proxy answer exists for this question, the panel's
                                // to-value and the cell are left unbound.
                                AnswerBase answerBase = toSplit.GetProxy("Value", properQuestion);

                                if (answerBase != null)
                                {
                                    panel.ToValue = dummy.ToYear.GetValue();
                                    panel.SetBinding(ToYearPanel.ToValueProperty, BindingHelper.CreateBinding("ToYear", dummy, BindingMode.TwoWay));

                                    BindingHelper.SetFullBinding(cell, answerBase, false);

                                    cell.ContextMenu = _ContextMenu;

                                    // Consolidations show the rents but do not allow edits to
                                    // cells or to-years.
                                    if (ProVal is cConsolidation)
                                    {
                                        cell.IsReadOnly = true;
                                        panel.ForceReadOnly = true;
                                    }

                                    // The values are set directly first, then bound two-way to
                                    // Amount, CalcMethod and AmountFormat, so edits in the combo
                                    // flow back to this cRent.
                                    cell.ControlType = MibeTo.DRABETROComboBoxTypes.CustomComboRent;
                                    cell.Items = RentOptions;
                                    cell.CustomComboRent_ValuePercentage = toSplit.Amount.GetValue();
                                    cell.CustomComboRent_ValueSelection = toSplit.CalcMethod.GetValue();

                                    cell.SetBinding(Cell.CustomComboRent_FormatProperty, BindingHelper.CreateBinding("AmountFormat", toSplit, BindingMode.TwoWay));
                                    cell.SetBinding(Cell.CustomComboRent_ValuePercentageProperty, BindingHelper.CreateBinding("Amount", toSplit, BindingMode.TwoWay));
                                    cell.SetBinding(Cell.CustomComboRent_ValueSelectionProperty, BindingHelper.CreateBinding("CalcMethod", toSplit, BindingMode.TwoWay));

                                    // A calculation method containing "%" shows the amount as a
                                    // percentage; any other method, or none, shows it as currency.
                                    if (!String.IsNullOrEmpty(toSplit.CalcMethod.GetValue()) && toSplit.CalcMethod.GetValue().Contains("%"))
                                    { 
                                        cell.CustomComboRent_Format = "#,#.00 %";
                                    }
                                    else 
                                    {
                                        cell.CustomComboRent_Format = "c2";
                                    }

                                    cell.Format = "c2";

                                    // Removing before adding keeps a repeated rebuild from
                                    // attaching the same handler to a cell more than once.
                                    cell.DRABETROComboChanged -= new MibeTo.DRABETROComboChanged(cell_DRABETROComboChanged);
                                    cell.DRABETROComboChanged += new MibeTo.DRABETROComboChanged(cell_DRABETROComboChanged);

                                    cell.ValueChanged -= new MibeTo.ValueChangedEventHandler(cell_ValueChanged);
                                    cell.ValueChanged += new MibeTo.ValueChangedEventHandler(cell_ValueChanged);
                                    cell.PropertyChanged -= cell_PropertyChanged;
                                    cell.PropertyChanged += cell_PropertyChanged;
                                    panel.PropertyChanged -= panel_PropertyChanged;
                                    panel.PropertyChanged += panel_PropertyChanged;

                                    // The row total formula is bound only on the row that starts
                                    // at year 1, which is normally the first row.
                                    if (!String.IsNullOrEmpty(properQuestion.aqTotalFormula) && panel.FromValue == 1)
                                    { 
                                    (panel.RowItem.Total as Cell).Format = "c0";
                                    panel.RowItem.Total.SetBinding(Cell.ValueProperty, BindingHelper.CreateBinding(properQuestion.aqTotalFormula, ProVal, BindingMode.OneWay));
                                    }

                                    // The cell background follows the unit's product type,
                                    // converted to a brush.
                                    if (HasUnits && showColours )

                                    {
                                       cell.SetOneWayBinding(MibeTo.Cell.DefaultBackgroundProperty, ProVal.UnitTypes[u], "DrabetroProductType.Value.Value", new QuestionGrid.StringToBrushConverter());
                                    }

                                }

                            }
                        }

                    }
                }
                // The item's own total uses the same formula, shown with no decimals.
                if (!String.IsNullOrEmpty(properQuestion.aqTotalFormula))
                {
                    (Total as Cell).Format = "c0"; 
                    Total.SetBinding(Cell.ValueProperty, BindingHelper.CreateBinding(properQuestion.aqTotalFormula, ProVal, BindingMode.OneWay));
                }
            }
            catch (Exception ex)
            {
                // Errors are logged, and the finally still releases the guard, so a failed rebuild
                // does not block later ones.
                Converter.WriteToLog(() => ex.ToString());
                DebugOnlyBase.Break();
            }
            finally
            {
                Interlocked.Decrement(ref IsRebuildingControl);
            }
        }

        private void cell_PropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {

            // Property notifications that carry no real change are ignored.
            if ((e.NewValue == null && e.OldValue == null) ||
                  (e.NewValue != null && e.NewValue.Equals(e.OldValue)))
            {
                // The incoming new value is identical to the old value, so do nothing
                return;
            }

            var appraisal = ProVal as cAppraisalSharedProperies;
            // Percentage changes are recorded only when ProVal is a cAppraisalSharedProperies.
            if (e.Property.Name == "CustomComboRent_ValuePercentage")
            {
                if (appraisal != null)
                {
                    // A second delivery with the same old/new pair as the last recorded percentage
                    // change is dropped.
                    if (previousOldValue_Percentage != null || previousNewValue_Percentage != null)
                    {
                        if ((previousOldValue_Percentage == null && e.OldValue == null) ||
                             (previousOldValue_Percentage != null && previousOldValue_Percentage.Equals(e.OldValue)))
                        {
                            if ((previousNewValue_Percentage == null && e.NewValue == null) ||
                                 (previousNewValue_Percentage != null && previousNewValue_Percentage.Equals(e.NewValue)))
                            {
                                // The incoming old/new value is identical to the first recorded old/new value because 
                                // the handler has been exectued twice, so do nothing.                         
                                return;
                            }
                        }
                    }

                    previousOldValue_Percentage = e.OldValue;
                    previousNewValue_Percentage = e.NewValue;


                    // The binding's DataItem is the cRent the cell was bound to in RebuildControl,
                    // so the change is recorded against that rent's Amount.
                    BindingExpression bindingExpr = ((sender as Cell).GetBindingExpression(Cell.CustomComboRent_ValuePercentageProperty));

                    if (bindingExpr == null)
                    {
                        return;
                    }

                    var Unit = bindingExpr.DataItem as cRent;
                    if (Unit == null)
                    {
                        return;
                    }

                    appraisal.ActionTracker.Do(Unit.Amount, e.OldValue, e.NewValue);
                }
            }

            if (e.Property.Name == "CustomComboRent_ValueSelection")
            {
                // The format is updated for every ProVal type, before the check for a
                // shared-properties appraisal.
                var cell = sender as Cell;
                if (cell == null)
                {
                    return;
                }

                // The checks run in order: "%" first, then "target", "market" and "cap" without
                // regard to case, then currency. A selection containing both "%" and "market"
                // therefore gets "#,#.00 %".
                if (cell.CustomComboRent_ValueSelection != null && cell.CustomComboRent_ValueSelection.ToString().Contains("%"))
                { 
                cell.CustomComboRent_Format = "#,#.00 %";
                }
                else if (cell.CustomComboRent_ValueSelection != null && cell.CustomComboRent_ValueSelection.ToString().ToLower().Contains("target"))
                { 
                    cell.CustomComboRent_Format = "0%";
                }
                else if (cell.CustomComboRent_ValueSelection != null && cell.CustomComboRent_ValueSelection.ToString().ToLower().Contains("market"))
                { 
                    cell.CustomComboRent_Format = "0%";
                }
                else if (cell.CustomComboRent_ValueSelection != null && cell.CustomComboRent_ValueSelection.ToString().ToLower().Contains("cap"))
                { 
                    cell.CustomComboRent_Format = "0%";
                }
                else 
                { 
                    cell.CustomComboRent_Format = "c2"; 
                }

                
                // Duplicate selection changes are dropped with their own remembered pair, just as
                // percentage changes are.
                if (appraisal != null)
                {
                    if (previousOldValue_Selection != null || previousNewValue_Selection != null)
                    {
                        if ((previousOldValue_Selection == null && e.OldValue == null) ||
                             (previousOldValue_Selection != null && previousOldValue_Selection.Equals(e.OldValue)))
                        {
                            if ((previousNewValue_Selection == null && e.NewValue == null) ||
                                 (previousNewValue_Selection != null && previousNewValue_Selection.Equals(e.NewValue)))
                            {
                                // The incoming old/new value is identical to the first recorded old/new value because 
                                // the handler has been exectued twice, so do nothing.                         
                                return;
                            }
                        }
                    }

                    previousOldValue_Selection = e.OldValue;
                    previousNewValue_Selection = e.NewValue;


                    // The percentage binding is read here too; it points at the same cRent as the
                    // selection binding, and the change is recorded on its CalcMethod.
                    BindingExpression bindingExpr = ((sender as Cell).GetBindingExpression(Cell.CustomComboRent_ValuePercentageProperty));

                    if (bindingExpr == null)
                    {
                        return;
                    }

                    var Unit = bindingExpr.DataItem as cRent;
                    if (Unit == null)
                    {
                        return;
                    }

                    appraisal.ActionTracker.Do(Unit.CalcMethod, e.OldValue, e.NewValue);
                }
            }


        }
        private void panel_PropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                // To-year edits are recorded only for business appraisals; for any other ProVal
                // the handler does nothing.
                if (!(ProVal is cBusinessAppraisal))
                {
                    return;
                }


                if (e.Property.Name == "ToValue")
                {
                    ToYearPanel panel = sender as ToYearPanel;

                    if (panel == null)
                    {
                        return;
                    }

                    if (panel.RowItem == null)
                    {
                        return;
                    }

                    // Notifications that carry no real change are ignored.
                    if ((e.NewValue == null && e.OldValue == null) ||
                        (e.NewValue != null && e.NewValue.Equals(e.OldValue)))
                    {
                        // The incoming new value is identical to the old value, so do nothing
                        return;
                    }

                    // The same old/new pair delivered twice is recorded only once.
                    if (previousOldValue != null || previousNewValue != null)
                    {
                        if ((previousOldValue == null && e.OldValue == null) ||
                             (previousOldValue != null && previousOldValue.Equals(e.OldValue)))
                        {
                            if ((previousNewValue == null && e.NewValue == null) ||
                                 (previousNewValue != null && previousNewValue.Equals(e.NewValue)))
                            {
                                // The incoming old/new value is identical to the first recorded old/new value because 
                                // the handler has been exectued twice, so do nothing.                         
                                return;
                            }
                        }
                    }

                    previousOldValue = e.OldValue;
                    previousNewValue = e.NewValue;


                    BindingExpression bindingExpr = (panel.GetBindingExpression(ToYearPanel.ToValueProperty));

                    if (bindingExpr == null)
                    {
                        return;
                    }

                    // The ToValue binding's source is the dummy made in RebuildControl, whose
                    // ToYear may be shared by several units' rents.
                    var item = bindingExpr.DataItem as ToYearValueDummyObject;

                    if (item == null)
                    {
                        return;
                    }

                    //this is the answer class in the cDRABETROSplitAnswer that is being changed
                    Answer<short> toYear = item.ToYear;

                    if (toYear == null)
                    {
                        return;
                    }
                    (ProVal as cAppraisalSharedProperies).ActionTracker.Do(toYear, e.OldValue, e.NewValue);
                    RebuildControl();
                }
            }
            catch (Exception ex)
            {
                // Failures are logged rather than passed up to the panel.
                Converter.WriteToLog(() => ex.ToString());
                DebugOnlyBase.Break();
            }
        }

        private void cell_ValueChanged(object sender, MibeTo.ValueChangedEventArgs e)
        {

            // Changes that leave the value as it was are not recorded.
            if ((e.NewValue == null && e.OldValue == null) ||
                  (e.NewValue != null && e.NewValue.Equals(e.OldValue)))
            {
                // The incoming new value is identical to the old value, so do nothing
                return;
            }

            var appraisal = ProVal as cAppraisalSharedProperies;
            // Cell edits can only be recorded against a shared-properties appraisal; any other
            // ProVal breaks in debug builds and is ignored.
            if (appraisal == null)
            {
                DebugOnlyBase.Break();
                return;
            }
            var question = e.Target as AnswerBase;
            if (question == null)
            {
                return;
            }
            // After an edit is recorded, the appraisal is no longer marked as new.
            appraisal.ActionTracker.Do(question, e.OldValue, e.NewValue);
            (ProVal as cAppraisalSharedProperies).Appraisal.IsNew = false;
        }
        private void cell_DRABETROComboChanged(object sender, EventArgs e)
        {
            // Passes the cell's combo change on to this item's subscribers.
            NotifyDRABETROComboChanged(sender, e);
        }
    }
}
