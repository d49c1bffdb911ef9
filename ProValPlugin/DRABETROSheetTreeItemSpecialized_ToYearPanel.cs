/*
 * Shows a set of year ranges as tree rows: each row runs from a start year to a "to" year, and
 * each unit type gets one cell in the row, or a single cell is used when there are no units. The
 * code finds ToYears collections by reflection, either on each cUnitType or on the ProVal object.
 * It merges their years into one sorted list of splits, pads every collection so each split has an
 * entry, and then binds each row's ToYearPanel and cell to the matching ToYear entry. Adding or
 * removing collection items, or editing a panel's ToValue, runs RebuildControl again, and edits
 * are recorded through the appraisal's ActionTracker. Init must run before collection changes are
 * noticed.
 */
using LandscapeHelper;
using Newtonsoft.Json;
using ProValLS.BusinessRules;
using Landscape.Data;
using ProValPlugin.Sections;
using DRABETRO.BL.Core;
using MibeTo;
using MibeTo.Converters;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using QuestionGrid;
using Helper = ProValLS.BusinessRules.Helper;
using Converter = System.Converter;

namespace ProValPlugin

{
    public class DRABETROSheetTreeItemSpecialized_ToYearPanel : DRABETROSheetTreeItemSpecialized_Base
    {
        /// <summary>
        /// Hold the last old/new ToValue pair handled by panel_PropertyChanged, so that a repeat of
        /// the same pair is ignored.
        /// </summary>
        object previousOldValue = null;
        object previousNewValue = null;
        /// <summary>
        /// Re-raised whenever a cell bound by this section raises its own DRABETROComboChanged.
        /// </summary>
        public event DRABETROComboChanged DRABETROComboChanged;
        private void NotifyDRABETROComboChanged(object sender, EventArgs e)
        {
            if (this.DRABETROComboChanged != null)
            {
                this.DRABETROComboChanged(sender, e);
            }
        }
        /// <summary>
        /// Split that GetToYearSplits always adds to the list if it is missing; the constructor
        /// sets it to Helper.MAX_LTCF_YEARS.
        /// </summary>
        public short MaxYears { get; set; }

        /// <summary>
        /// Same as the full constructor with hasUnits set to true.
        /// </summary>
        public DRABETROSheetTreeItemSpecialized_ToYearPanel(IProVal proVal, AppraisalQuestion question, ContextMenu cellContextMenu)
            : this(proVal, question, cellContextMenu, true)
        {
        }
        /// <summary>
        /// When true and units are used, each cell's background is bound to its unit's product
        /// type.
        /// </summary>
        bool showColours = true;
        
        public DRABETROSheetTreeItemSpecialized_ToYearPanel(IProVal proVal, AppraisalQuestion question, ContextMenu cellContextMenu,
            bool hasUnits)
            : base(proVal, question, hasUnits)
        {
            this.MaxYears = (short)Helper.MAX_LTCF_YEARS;
            this.CellContextMenu = cellContextMenu;
            // The section's own row is not editable; values are entered in the child rows' cells.
            this.RowContainer.IsReadOnly = true;
            this.IsRowContainerReadOnly = true;
            this.DisplayChildrenRange = true;
        }

        public override void ForceRebuild()
        {
            this.RebuildControl();
        }

        public override void PreviewApplyTemplate()
        {
            // If no resource has this key, the as-cast assigns null to Template.
            this.Template = TryFindResource("PART_DRABETROSheetTreeItemSpecialized_ToYearPanel") as ControlTemplate;
        }

        internal override void Init()
        {
            base.Init();
            // With units, a listener is attached to every current unit type, and also to unit
            // types added later through UnitTypes_CollectionChanged. The property name is aqFqName
            // with "UnitType." removed, so "UnitType.X" becomes "X".
            if (this.HasUnits)
            {
                this.ProVal.UnitTypes.CollectionChanged += this.UnitTypes_CollectionChanged;
                foreach (var unit in this.ProVal.UnitTypes)
                {
                    this.AddListener(unit, ((AppraisalQuestion)this.Question).aqFqName.Replace("UnitType.", string.Empty));
                }
            }
            else
            {
                this.AddListener(this.ProVal, ((AppraisalQuestion)this.Question).aqFqName);
            }
        }

        private void UnitTypes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Add actions attach listeners; all other actions are ignored here.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (cUnitType unit in e.NewItems)
                {
                    this.AddListener(unit, ((AppraisalQuestion)this.Question).aqFqName.Replace("UnitType.", string.Empty));
                }
            }
        }

        /// <summary>
        /// Does nothing if the unit has no such property or its value is not a ToYears. Because
        /// GetCollection runs first, duplicate years are also removed as a side effect.
        /// </summary>
        internal override void AddListener(cUnitType unit, string colName)
        {
            var toYears = this.GetCollection(unit, colName);
            if (toYears == null)
            {
                return;
            }

            toYears.CollectionChanged += Collection_CollectionChanged;
        }

        private void AddListener(IProVal proVal, string colName)
        {
            var toYears = this.GetCollection(proVal, colName);
            if (toYears == null)
            {
                return;
            }

            toYears.CollectionChanged += Collection_CollectionChanged;
        }

        internal override void RemoveListener(cUnitType unit, string colName)
        {
            var toYears = this.GetCollection(unit, colName);
            if (toYears == null)
            {
                return;
            }

            toYears.CollectionChanged -= Collection_CollectionChanged;
        }

        /// <summary>
        /// Reads the property named colName from the unit by reflection and returns null if there
        /// is no such property or its value is not a ToYears. It also removes entries whose Year
        /// repeats, keeping the first one met: years 5, 10, 5 become 5, 10.
        /// </summary>
        private ToYears GetCollection(cUnitType unit, string colName)
        {
            var prop = typeof(cUnitType).GetProperty(colName);
            if (prop == null)
            {
                return null;
            }

            var collection = prop.GetValue(unit, null) as ToYears;
          
            // Remove Duplicate
            if (collection != null)
            {
                Dictionary<int, int> _hash = new Dictionary<int, int>();
                List<ToYear> _removeList = new List<ToYear>();
                foreach (ToYear year in collection)
                {
                    if (_hash.ContainsKey(year.Year))
                        _removeList.Add(year);
                    else
                        _hash.Add(year.Year, year.Year);
                }

                // Removals happen after the enumeration ends, because changing a collection while
                // it is enumerated breaks the enumerator.
                foreach (ToYear year in _removeList)
                {
                    collection.Remove(year);
                }
            }

            return collection;
        }

        /// <summary>
        /// Looks up the property on ProVal's runtime type; unlike the unit overload, it does not
        /// remove duplicates.
        /// </summary>
        private ToYears GetCollection(IProVal proVal, string colName)
        {
            var prop = proVal.GetType().GetProperty(colName);
            if (prop == null)
            {
                return null;
            }

            return prop.GetValue(proVal, null) as ToYears;
        }

        private void Collection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Add and Remove rebuild the control; Replace, Move and Reset do not.
            if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Remove)
            {
                this.RebuildControl();
            }
        }

        /// <summary>
        /// Builds the list of distinct Year values across all unit collections, or across the
        /// single ProVal collection, sorted ascending. Null units are skipped, but a unit without
        /// the property makes the method return null. Example: unit A has 5 and 10, unit B has 3
        /// and 10, and MaxYears is 40, giving [3, 5, 10, 40].
        /// </summary>
        private List<Int16> GetToYearSplits(string propName)
        {
            List<Int16> toYears = new List<Int16>();

            if (HasUnits)
            {
                for (int i = 0; i < ProVal.UnitTypes.Count; i++)
                {
                    cUnitType unit = ProVal.UnitTypes.ElementAt(i);
                    if (unit == null)
                    {
                        continue;
                    }

                    var collection = this.GetCollection(unit, propName);
                    if (collection == null)
                    {
                        return null;
                    }
                    foreach (var year in collection.OrderBy((c) => c.Year.GetValue()).ToList())
                    {
                        if (!toYears.Contains(year.Year.GetValue()))
                        {
                            toYears.Add(year.Year.GetValue());
                        }
                    }
                }
            }
            else
            {
                var collection = this.GetCollection(this.ProVal, propName);
                if (collection == null)
                {
                    return null;
                }
                foreach (var year in collection.OrderBy(c => c.Year.GetValue()).ToList())
                {
                    if (!toYears.Contains(year.Year.GetValue()))
                    {
                        toYears.Add(year.Year.GetValue());
                    }
                }
            }

            toYears.Sort();
            // An empty result gets Helper.MAX_LTCF_YEARS. MaxYears is then added after the sort,
            // so it always ends up last.
            if (toYears.Count == 0)
            {
                toYears.Add((short)Helper.MAX_LTCF_YEARS);
            }
            if (!toYears.Contains(this.MaxYears))
            {
                toYears.Add(this.MaxYears);
            }

            return toYears;
        }

        public override void RebuildControl()
        {
            // Starts with a retry budget of 10 nested rebuilds.
            this.RebuildControl(10);
        }

        /// <summary>
        /// Each retry calls this method again with maxLoops reduced by one; when the budget reaches
        /// zero it stops without binding anything.
        /// </summary>
        public void RebuildControl(int maxLoops)
        {
            if (maxLoops < 1)
            {
                return;
            }

            AppraisalQuestion question = this.ProperQuestion;
            try
            {
                string propName = this.FqName;
                if (string.IsNullOrEmpty(propName))
                {
                    return;
                }
                var toYears = this.GetToYearSplits(propName);
                PropertyInfo prop = null;
                // The property is checked on cUnitType with units and on cBusinessAppraisal
                // without units, even though the collection itself is read from ProVal's runtime
                // type.
                if (this.HasUnits)
                {
                    prop = typeof(cUnitType).GetProperty(propName);
                }
                else
                {
                    prop = typeof(cBusinessAppraisal).GetProperty(propName);
                }

                if (prop == null)
                {
                    return;
                }

                // Receives the split list before any row is bound.
                this.CheckNumberOfRows(toYears);

                // Clearing each panel's Tag makes every rebuild create a fresh
                // ToYearValueDummyObject for row 0's first bound column. Later columns of the same
                // row can then reuse it, because its year matches.
                foreach (DRABETROSheetTreeItem child in this.Children)
                {
                    if (child.Header is ToYearPanel)
                    {
                        ((ToYearPanel)child.Header).Tag = null;
                    }
                }

                if (this.HasUnits)
                {
                    foreach (var year in toYears)
                    {
                        DRABETRO.BL.Core.HelperFuncs.Writeline(year);
                    }
                    // First pass: pads each unit's collection with the missing splits. If a
                    // collection still has fewer entries than there are splits, the whole rebuild
                    // starts over with one fewer retry.
                    for (int i = 0; i < this.ProVal.UnitTypes.Count; i++)
                    {
                        cUnitType unit = this.ProVal.UnitTypes.ElementAt(i);
                        if (unit == null)
                        {
                            continue;
                        }

                        ToYears collection = this.GetCollection(unit, propName);
                        // The cache is cleared before syncCollection, which depends on
                        // ContainsToYear and GetValueForYear.
                        collection.InvalidateCache();
                        syncCollection(collection, toYears);
                       
                        if (collection.Count != toYears.Count)
                        {
                            if (collection.Count < toYears.Count)
                            {
                                this.RebuildControl(maxLoops - 1);
                                return;
                            }
                           
                        }
                    }
                    // Second pass: a collection with more entries than splits is rebuilt, and one
                    // with fewer causes a retry. The column index i follows the position in
                    // UnitTypes, so skipping a null unit does not shift the later columns.
                    for (int i = 0; i < this.ProVal.UnitTypes.Count; i++)
                    {
                        cUnitType unit = this.ProVal.UnitTypes.ElementAt(i);
                        if (unit == null)
                        {
                            continue;
                        }

                        ToYears collection = this.GetCollection(unit, propName);
                      
                        if (collection.Count != toYears.Count)
                        {
                            if (collection.Count < toYears.Count)
                            {
                                this.RebuildControl(maxLoops - 1);
                                return;
                            }
                            collection.ReBuild();
                        }
                        this.RebuildControl(collection, question, i, toYears);
                    }
                }
                else
                {
                    // Without units, the one collection is padded and bound to column 0, with no
                    // count check.
                    var collection = this.GetCollection(this.ProVal, propName);
                    syncCollection(collection, toYears);
                    this.RebuildControl(collection, question, 0, toYears);
                }
                // After binding, focus moves to the first cell of the last child row.
                this.Children[this.Children.Count - 1].SetFocus(0, true);
            }
            catch (Exception ex)
            {
                // Exceptions are logged and break into the debugger but are not rethrown, so the
                // rows may be left partly bound.
                Converter.WriteToLog(() => ex.ToString());
                DebugOnlyBase.Break();
            }
        }

        /// <summary>
        /// For each split index i, two things happen. If the collection has no more than i entries,
        /// AddNew is called with toYears[i] and the Value of the last entry, or null if the
        /// collection is empty. Then, if no entry exists for that year, AddNew is called with the
        /// value GetValueForYear returns. Example: a collection with 2 entries and splits [3, 5,
        /// 10, 40] gets the padding call at i=2 and i=3.
        /// </summary>
        private void syncCollection(ToYears collection, List<Int16> toYears)
        {
            for (int i = 0; i < toYears.Count; i++)
            {
                if ((i >= collection.Count))
                {
                    var val = collection.LastOrDefault()?.Value.GetValue();
                    collection.AddNew(toYears[i], null, val);
                    collection.InvalidateCache();
                }

                // A failure for one split is logged, and the loop goes on to the next split.
                try
                {
                    var year = toYears[i];
                    if (!collection.ContainsToYear(year))
                    {
                        decimal valueForYear = collection.GetValueForYear(year);
                        
                        collection.AddNew(toYears[i], null, valueForYear);
                    }
                }
                catch (Exception ex)
                {
                    HelperFuncs.Writeline(ex);
                    DebugOnlyBase.Break(ex);
                }
            }

        }

        /// <summary>
        /// Binds child row i to the i-th entry of the sorted collection in the given column. Rows
        /// whose entry is null, whose index is past the children, or whose header is not a
        /// ToYearPanel are skipped. A row with no cells ends the method early.
        /// </summary>
        private void RebuildControl(ToYears collection, AppraisalQuestion q, int column, List<Int16> toYears)
        {
            if (collection == null)
            {
                return;
            }

            var years = collection.Sorted();
            for (int i = 0; i < toYears.Count; i++)
            {
                if (i > 0)
                {
                    // Stops once the previous entry's year has reached Helper.MAX_LTCF_YEARS, so
                    // rows after that year are not bound.
                    if (years[i - 1].Year.GetValue() == Helper.MAX_LTCF_YEARS)
                    {
                        return;
                    }
                }
                ToYear toYear = years[i];
                if (toYear == null)
                {
                    continue;
                }

                if (i >= this.Children.Count)
                {
                    continue;
                }
                DRABETROSheetTreeItem row = this.Children[i];
                ToYearPanel panel = row.Header as ToYearPanel;
                if (panel == null)
                {
                    continue;
                }

                if (row.RowContainer.Cells.Count == 0)
                {
                    return;
                }

                Cell c = row.RowContainer.Cells[column] as Cell;
                Binding binding = null;
                // Row 0 starts at 1. Each later row's FromValue is bound one-way to the previous
                // entry's Year through AddIntegersConverter, with 1 as the converter parameter.
                if (i > 0)
                {
                    binding = BindingHelper.CreateBinding("Year", years[i - 1],
                        BindingMode.OneWay, new AddIntegersConverter(), 1, null);
                }

                if (binding == null)
                {
                    panel.FromValue = 1;
                }
                else
                {
                    panel.SetBinding(ToYearPanel.FromValueProperty, binding);
                }
                panel.ToMaxValue = (Int16)Helper.MAX_LTCF_YEARS;

                // A panel keeps its existing dummy when the dummy's ToYear equals this entry's
                // year, which lets the unit columns of one row share it; otherwise the dummy is
                // replaced. The dummy's answer is then bound two-way to the entry's Year value.
                ToYearValueDummyObject dummy = new ToYearValueDummyObject(toYear);
                if (panel.Tag != null && panel.Tag is ToYearValueDummyObject)
                {
                    dummy = panel.Tag as ToYearValueDummyObject;
                    if (((ToYearValueDummyObject)dummy).ToYear.GetValue() != toYear.Year.GetValue())
                    {
                        dummy = new ToYearValueDummyObject(toYear);
                        panel.Tag = dummy;
                    }
                }
                else
                {
                    panel.Tag = dummy;
                }

                dummy.ToYear.SetValue(toYear.Year.GetValue());
                toYear.Year.Value.BindTwoWay(dummy.ToYear.Value);

                // Consolidations and appraisals opened read-only get a grey "to" box that cannot
                // be edited.
                if (this.ProVal is cConsolidation ||
                  ((cAppraisalSharedProperies)(this.ProVal as cBusinessAppraisal)).Appraisal.OpenInReadOnlyMode)
                {
                    panel.cb_to.IsReadOnly = true;
                    panel.cb_to.Background = Brushes.LightGray;
                }
                // ToValue is set directly before the two-way binding to the dummy's ToYear is
                // attached.
                panel.ToValue = dummy.ToYear.GetValue();
                panel.SetBinding(ToYearPanel.ToValueProperty,
                    BindingHelper.CreateBinding("ToYear", dummy, BindingMode.TwoWay, null, null, null));

                c.ContextMenu = this.CellContextMenu;
                AnswerBase answer = toYear.GetProxy("Value", q);

                // The cell is bound to the entry's Value proxy, and the read-only flag is passed
                // for consolidations and for panels with ForceReadOnly.
                BindingHelper.SetFullBinding(c, answer, this.ProVal is cConsolidation ||
                                                        panel.ForceReadOnly);

                if (this.ProVal is cConsolidation ||
                    panel.ForceReadOnly)
                {
                    c.IsReadOnly = true;
                }

                c.SetOneWayBinding(FrameworkElement.ToolTipProperty, q, "LocalisedHelp");
                // Handlers are detached before being attached, so repeated rebuilds on the same
                // cell do not stack subscriptions.
                c.DRABETROComboChanged -= cell_DRABETROComboChanged;
                c.DRABETROComboChanged += cell_DRABETROComboChanged;
                c.ValueChanged -= cell_ValueChanged;
                c.ValueChanged += cell_ValueChanged;

                // Without units, the row total is BaseRate plus the cell value, combined by
                // AddConverterNotNull, and its Format comes from the answer. With units, only a
                // row whose FromValue is 1 gets the total, bound to the formula path on ProVal
                // with the "c0" format.
                if (!string.IsNullOrEmpty(q.aqTotalFormula))
                {
                    if (!this.HasUnits)
                    {
                        Binding base_rate = BindingHelper.CreateBinding("BaseRate", this.ProVal, BindingMode.OneWay);
                        Binding lag_val = BindingHelper.CreateBinding("Value", c, BindingMode.OneWay);

                        MultiBinding mb = new MultiBinding() { Mode = BindingMode.OneWay, Converter = new AddConverterNotNull() };

                        mb.Bindings.Add(base_rate);
                        mb.Bindings.Add(lag_val);
                        panel.RowItem.Total.SetBinding(Cell.ValueProperty, mb);

                        panel.RowItem.Total.SetBinding(Cell.FormatProperty,
                            BindingHelper.CreateBinding("Format", answer, BindingMode.OneWay));
                    }
                    else if (panel.FromValue == 1)
                    {
                        ((panel.RowItem.Total) as Cell).Format = "c0";
                        panel.RowItem.Total.SetBinding(Cell.ValueProperty,
                            BindingHelper.CreateBinding(q.aqTotalFormula, this.ProVal, BindingMode.OneWay));
                    }
                }


                // Detached before being attached again, for the same reason as the cell handlers.
                panel.PropertyChanged -= this.panel_PropertyChanged;
                panel.PropertyChanged += this.panel_PropertyChanged;

                if (this.HasUnits && this.showColours)
                {
                    // The colour comes from the unit at this column index and is converted from a
                    // string with StringToBrushConverter.
                    c.SetOneWayBinding(Cell.DefaultBackgroundProperty, this.ProVal.UnitTypes[column], "DrabetroProductType.Value.Value", new StringToBrushConverter());
                }
            }

            // After all rows are bound, every cell in the section's own row container is forced to
            // read-only.
            foreach (Cell cell in base.RowContainer.Cells)
            {
                cell.IsReadOnly = true;
            }
        }

        /// <summary>
        /// Acts only when ProVal is a cBusinessAppraisal and ToValue actually changed. It records
        /// the change on the dummy's ToYear answer through ActionTracker and then rebuilds the
        /// whole section.
        /// </summary>
        private void panel_PropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {

            try
            {
                if (!(this.ProVal is cBusinessAppraisal))
                {
                    return;
                }

                if (e.Property.Name == "ToValue")
                {
                    ToYearPanel panel = sender as ToYearPanel;

                    if (panel == null) return;
                    if (panel.RowItem == null) return;//RowItem may be null during a rebuild
                    if ((e.NewValue == null && e.OldValue == null) || (e.NewValue != null && e.NewValue.Equals(e.OldValue))) return;

                    // Drops an event that repeats the last handled pair: after 10→15 has been
                    // handled, another 10→15 is ignored, while 15→20 goes through.
                    if (this.previousOldValue != null || this.previousNewValue != null)
                    {
                        if ((this.previousOldValue == null && e.OldValue == null) || (this.previousOldValue != null && this.previousOldValue.Equals(e.OldValue)))
                            if ((this.previousNewValue == null && e.NewValue == null) || (this.previousNewValue != null && this.previousNewValue.Equals(e.NewValue)))
                                return;
                    }
                    this.previousOldValue = e.OldValue;
                    this.previousNewValue = e.NewValue;

                    BindingExpression bindingExpression =
                        (BindingExpression)panel.GetBindingExpression(ToYearPanel.ToValueProperty);
                    if (bindingExpression == null)
                    {
                        return;
                    }

                    // The dummy is found as the DataItem of the ToValue binding that
                    // RebuildControl attached.
                    ToYearValueDummyObject dummy = bindingExpression.DataItem as ToYearValueDummyObject;
                    if (dummy == null)
                    {
                        return;
                    }

                    Answer<Int16> answer = dummy.ToYear;
                    if (answer == null)
                    {
                        return;
                    }

                    ((cAppraisalSharedProperies)this.ProVal as cAppraisalSharedProperies).ActionTracker.Do(answer,
                      (object)e.OldValue, (object)e.NewValue);

                    this.RebuildControl();
                }
            }
            catch (Exception ex)
            {
                Converter.WriteToLog(() => ex.ToString());
                DebugOnlyBase.Break();
            }
        }

        /// <summary>
        /// Ignores changes where the old and new values are equal, or both null. Otherwise it
        /// records the change on the target answer through ActionTracker and marks the appraisal as
        /// no longer new. If ProVal is not a cAppraisalSharedProperies, it only breaks into the
        /// debugger.
        /// </summary>
        private void cell_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            if ((e.NewValue == null && e.OldValue == null) || (e.NewValue != null && ((object)e.NewValue).Equals((object)e.OldValue)))
                return;
            cAppraisalSharedProperies appraisalSharedProperies = this.ProVal as cAppraisalSharedProperies;
            if (appraisalSharedProperies == null)
            {
                DebugOnlyBase.Break();
            }
            else
            {
                AnswerBase answer = e.Target as AnswerBase;
                if (answer == null)
                    return;
                ((cAppraisalSharedProperies)this.ProVal as cAppraisalSharedProperies).ActionTracker.Do(answer, (object)e.OldValue, (object)e.NewValue);
                (this.ProVal as cAppraisalSharedProperies).Appraisal.IsNew = false;
            }
        }


        private void cell_DRABETROComboChanged(object sender, EventArgs e)
        {
            this.NotifyDRABETROComboChanged(sender, e);
        }
    }
}
