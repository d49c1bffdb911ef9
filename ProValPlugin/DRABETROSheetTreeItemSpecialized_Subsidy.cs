/*
 * Displays grant and subsidy inputs as a grid inside a WPF tree item, with one child row for each
 * distinct source-and-type pair and one cell for each unit type column. The data lives in each
 * unit type's UnitGrantInput collection. RebuildControl collects the distinct pairs and uses
 * CheckConsistency to make every unit hold one subsidy per pair. It then creates or reuses a
 * GrantPanel header for each row and binds each cell to that unit's subsidy value. Combo edits go
 * through SubsidyValueDummyObject instances kept in each panel's Tag, and combo and cell changes
 * are recorded with the appraisal's action tracker. The IsAddingSubsidy flag suppresses rebuilds
 * while collections are being changed, so adds, merges and deletes each end with a single rebuild,
 * and child rows are kept sorted by grant source.
 */
namespace ProValPlugin
{
    using LandscapeHelper;
    using ProValLS.BusinessRules;
    using Landscape.Data;
    using DRABETRO.BL.Core;
    using MibeTo;
    using Action = System.Action;
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Documents;
    using ProValPlugin.Sections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using Images;

    public class DRABETROSheetTreeItemSpecialized_Subsidy : DRABETROSheetTreeItemSpecialized_Base
    {
        /// <summary>
        /// Raised, with the original sender, whenever a grant panel or a bound cell raises its own
        /// DRABETROComboChanged.
        /// </summary>
        public event DRABETROComboChanged DRABETROComboChanged;
        private void NotifyDRABETROComboChanged(object sender, EventArgs e)
        {
            if (DRABETROComboChanged != null)
                DRABETROComboChanged(sender, e);
        }

        /// <summary>
        /// When true, each cell's default background is bound to its unit's product type, as long
        /// as the item has units.
        /// </summary>
        private bool showColours = true;
        /// <summary>
        /// The row container and the item itself are made read-only, so values can only be edited
        /// through the child rows built in RebuildControl. Only appraisals of type
        /// cAppraisalSharedProperies get the TCI subscription, so the TCI read-only rule is
        /// re-applied only for them.
        /// </summary>
        public DRABETROSheetTreeItemSpecialized_Subsidy(IProVal proVal, ContextMenu cellContextMenu) : base(proVal, null, true)
        {
            base.CellContextMenu = cellContextMenu;
            RowContainer.IsReadOnly = true;
            IsRowContainerReadOnly = true;

            // Expanding before setting IsExpanded opens the subsidy rows at once, and
            // AllowAddChildren lets InsertChildren add rows during rebuilds.
            this.Expand(false);
            this.IsExpanded = true;
            this.AllowAddChildren = true;
            if (proVal is cAppraisalSharedProperies)
            {
                (proVal as cAppraisalSharedProperies).UseCalculatedTCIHasChanged += DRABETROSheetTreeItemSpecialized_Subsidy_UseCalculatedTCIHasChanged;
            }
        }

        /// <summary>
        /// Rows whose grant source is "TCI" (in any case) are locked while the appraisal uses a
        /// calculated TCI and unlocked otherwise. Both combos and every cell of the row follow the
        /// flag. The work is queued with BeginInvoke, so it runs later on the control's dispatcher
        /// thread rather than inside the caller.
        /// </summary>
        private void DRABETROSheetTreeItemSpecialized_Subsidy_UseCalculatedTCIHasChanged(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke((Action)(() =>
            {
                bool useCalculatedTCI = ProVal.UseCalculatedTCI.GetValue();
                foreach (DRABETROSheetTreeItem item in Children)
                {
                    // Children whose header isn't a GrantPanel are skipped by the pattern match.
                    if (item.Header is Sections.GrantPanel panel && string.Equals(panel.GrantSource, "TCI", StringComparison.InvariantCultureIgnoreCase))
                    {
                        panel.cb_source.IsReadOnly = useCalculatedTCI;
                        panel.cb_type.IsReadOnly = useCalculatedTCI;
                        foreach (var value in item.RowContainer.Cells)
                        {
                            value.IsReadOnly = useCalculatedTCI;
                        }
                    }
                }
            }));
        }

        public override void PreviewApplyTemplate()
        {
            // If the resource is not found, the cast yields null and the template is cleared.
            this.Template = TryFindResource("PART_DRABETROSheetTreeItemSpecialized_Subsidy") as ControlTemplate;
        }

        /// <summary>
        /// Subscribes to every unit's grant collection so that added subsidies trigger a rebuild.
        /// In editable appraisals it also fills the header with an add button and an underlined
        /// text link, which both call AddSubsidyItem.
        /// </summary>
        internal override void Init()
        {
            base.Init();

            foreach (var unit in ProVal.UnitTypes)
            {
                this.AddListener(unit, null);
            }

            StackPanel panel = new StackPanel();
            panel.Orientation = Orientation.Horizontal;

            // In a read-only appraisal the header panel stays empty, so no subsidy rows can be
            // added from here.
            if (!((ICalculator)ProVal).GetIsReadOnly())
            {

                Viewbox icon = new Viewbox
                {
                    Cursor = Cursors.Hand,
                    MaxWidth = 15,
                    Child = Images.VisualBrushes.CreateBorder(Images.ImageTypes.CommandAdd, false),
                    Tag = this
                };

                var buttonAdd = new Button
                {
                    Width = 25,
                    Height = 25,
                    Content = icon,
                };
                buttonAdd.Click += button_Click;

                panel.Children.Add(buttonAdd);

                // underline TextDecoration
                var underline = new TextDecoration();
                var myPen = new System.Windows.Media.Pen
                {
                    Brush = System.Windows.Media.Brushes.Blue,
                    Thickness = 1,
                    DashStyle = System.Windows.Media.DashStyles.Solid,
                };
                underline.Pen = myPen;
                underline.PenThicknessUnit = TextDecorationUnit.FontRecommended;
                var underlineCollection = new TextDecorationCollection();
                underlineCollection.Add(underline);

                // The link text comes from the localised wording of the UnitType.UnitGrantInput
                // question.
                TextBlock tb = new TextBlock
                {
                    Cursor = Cursors.Hand,
                    Margin = new Thickness(5, 0, 0, 0),
                    Foreground = Brushes.Blue,
                    TextDecorations = underlineCollection,
                    Text = UnitGrantInputValueQuestion.LocalisedQuestion,
                    VerticalAlignment = VerticalAlignment.Center,
                };
                tb.MouseLeftButtonDown += tb_MouseLeftButtonDown;

                panel.Children.Add(tb);
            }

            // The style is cleared so that the custom button-and-link panel is shown as plain
            // content.
            this.Header.Style = null;
            this.Header.Content = panel;
        }

        /// <summary>
        /// Adds a subsidy to every unit, then opens the tree and puts focus on column 0 of the last
        /// child row. The Count check guards against the case where the add failed and no rows
        /// exist.
        /// </summary>
        private void tb_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.AddSubsidyItem();
            this.Expand(false);
            this.IsExpanded = true;
            if (this.Children.Count > 0)
            {
                this.Children[this.Children.Count - 1].SetFocus(0, true);
            }
        }

        /// <summary>
        /// Does the same as clicking the link: adds a subsidy to every unit, expands the item and
        /// focuses the last row.
        /// </summary>
        private void button_Click(object sender, RoutedEventArgs e)
        {
            this.AddSubsidyItem();
            this.Expand(false);
            this.IsExpanded = true;
            if (this.Children.Count > 0)
            {
                this.Children[this.Children.Count - 1].SetFocus(0, true);
            }
        }

        /// <summary>
        /// While true, RebuildControl returns right after the base rebuild. This stops the
        /// CollectionChanged events raised during a batch of adds or removes from each rebuilding
        /// the grid.
        /// </summary>
        bool IsAddingSubsidy = false;
        /// <summary>
        /// Calls AddNew on each unit's collection, so every unit column gains a row at once. Each
        /// AddNew raises CollectionChanged, but those rebuilds are cut short by IsAddingSubsidy.
        /// The finally block clears the flag and rebuilds once, even if an add threw part way
        /// through.
        /// </summary>
        public void AddSubsidyItem()
        {
            try
            {
                IsAddingSubsidy = true;

                foreach (var unit in ProVal.UnitTypes)
                {
                    unit.UnitGrantInput.AddNew();
                }
            }
            catch (Exception)
            {
                // Exceptions are swallowed here, so units added before the failure keep their new
                // subsidy, and the rebuild in finally still runs.
                DebugOnly.Break();
            }
            finally
            {
                IsAddingSubsidy = false;
                this.RebuildControl();
            }
        }

        /// <summary>
        /// The column name is ignored, because one handler watches the whole grant collection of
        /// the unit. Units with no collection are skipped.
        /// </summary>
        internal override void AddListener(cUnitType unit, string colName)
        {
            var values = unit.UnitGrantInput;
            if (values == null)
                return;
            values.CollectionChanged += Collection_CollectionChanged;
        }


        /// <summary>
        /// Mirrors AddListener; the handler must be the same delegate target for the unsubscribe to
        /// take effect.
        /// </summary>
        internal override void RemoveListener(cUnitType unit, string colName)
        {
            var values = unit.UnitGrantInput;
            if (values == null)
                return;

            values.CollectionChanged -= Collection_CollectionChanged;
        }

        /// <summary>
        /// Only Add actions rebuild; removals and resets are left to the code that makes them. The
        /// new item is assumed to be the last one in the sender collection, and its source and type
        /// are passed on as hints.
        /// </summary>
        private void Collection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                string source = (sender as cSubsidyValues).Last().Source.GetValue();
                string type = (sender as cSubsidyValues).Last().Type.GetValue();
                RebuildControl(source, type);
            }
        }

        /// <summary>
        /// The three question lookups are cached in static fields, so every instance shares them. A
        /// null result is not cached, so a missing question is looked up again on every access.
        /// </summary>
        private static AppraisalQuestion _UnitGrantInputSourceQuestion;
        private static AppraisalQuestion UnitGrantInputSourceQuestion
        {
            get
            {
                if (_UnitGrantInputSourceQuestion == null)
                    _UnitGrantInputSourceQuestion = Landscape.Data.Connection.Context.AppraisalQuestions.SingleEntity(qq => qq.aqFqName == "UnitType.UnitGrantInputSource");
                return _UnitGrantInputSourceQuestion;
            }
        }

        private static AppraisalQuestion _UnitGrantInputTypeQuestion;
        private static AppraisalQuestion UnitGrantInputTypeQuestion
        {
            get
            {
                if (_UnitGrantInputTypeQuestion == null)
                    _UnitGrantInputTypeQuestion = Landscape.Data.Connection.Context.AppraisalQuestions.SingleEntity(qq => qq.aqFqName == "UnitType.UnitGrantInputType");
                return _UnitGrantInputTypeQuestion;
            }
        }

        private static AppraisalQuestion _UnitGrantInputValueQuestion;
        private static AppraisalQuestion UnitGrantInputValueQuestion
        {
            get
            {
                if (_UnitGrantInputValueQuestion == null)
                    _UnitGrantInputValueQuestion = Landscape.Data.Connection.Context.AppraisalQuestions.SingleEntity(qq => qq.aqFqName == "UnitType.UnitGrantInput");
                return _UnitGrantInputValueQuestion;
            }
        }

        /// <summary>
        /// Create a set of unique source and type subsidies for the appraisal.
        /// </summary>
        private IDictionary<string, KeyValuePair<string, string>> GetToSubsidySplits()
        {// if a Value, Source or Type is null then this method will break.

            // Walks every unit's subsidies in source-then-type order and keeps the first source
            // and type seen for each key. The key is the source text followed directly by the type
            // text. Example: unit 1 holding (S1,T1) and unit 2 holding (S1,T1) and (S2,T2) gives
            // two entries, S1T1 and S2T2, and SortedDictionary returns them in key order.
            SortedDictionary<string, KeyValuePair<string, string>> result = new SortedDictionary<string, KeyValuePair<string, string>>();

            for (int i = 0; i < ProVal.UnitTypes.Count; i++)
            {
                var unit = ProVal.UnitTypes.ElementAt(i);
                // Null unit entries are skipped, but a unit with a null collection makes the whole
                // result null, which CheckConsistency treats as nothing to do.
                if (unit == null)
                    continue;


                var subsidyValue = unit.UnitGrantInput;
                if (subsidyValue == null)
                {
                    return null;
                }

                foreach (var value in subsidyValue.OrderBy(c => c.Source.GetValue()).ThenBy(c => c.Type.GetValue()).ToList())
                {
                    string key = string.Format("{0}{1}", value.Source.GetValue(), value.Type.GetValue());
                    if (!result.ContainsKey(key))
                        result.Add(key, new KeyValuePair<string, string>(value.Source, value.Type));
                }
            }

            return result;
        }

        public override void ForceRebuild()
        {
            RebuildControl();
        }

        /// <summary>
        /// A full rebuild passes no source or type hints.
        /// </summary>
        public override void RebuildControl()
        {
            RebuildControl(null, null);
        }

        /// <summary>
        /// Rebuilds after the base rebuild: sorts the children, works out the distinct rows, then
        /// merges or fills each unit's subsidies so that every unit has one per row. After that it
        /// walks each unit column and binds row i to the unit's i-th subsidy in source-then-type
        /// order. Because CheckConsistency sorts the same way, index i refers to the same pair in
        /// every unit.
        /// </summary>
        public void RebuildControl(string hintSource, string hintType)
        {
            base.RebuildControl();
            // Mid-batch rebuilds stop here; the batch owner rebuilds once when it clears the flag.
            if (IsAddingSubsidy)
                return;

            try
            {
                SortControl();
                IDictionary<string, KeyValuePair<string, string>> rows = GetToSubsidySplits();

                CheckConsistency(rows);


                for (int unitNum = 0; unitNum < ProVal.UnitTypes.Count; unitNum++)
                {
                    var unit = ProVal.UnitTypes.ElementAt(unitNum);
                    if (unit == null)
                        continue;

                    // Sorting by source then type matches the order CheckConsistency uses to
                    // number rows, which keeps list indexes aligned across units.
                    var list2 = unit.UnitGrantInput.OrderBy(c => c.Source.GetValue()).ThenBy(c => c.Type.GetValue()).ToList();
                    if (list2 == null)
                        continue;


                    // Subsidies beyond the number of distinct rows are not bound, and rows with no
                    // subsidy in this unit get no binding in this pass.
                    int finalList2 = Math.Min(list2.Count, rows.Count);

                    for (int i = 0; i < rows.Count; i++)
                    {
                        if (i < finalList2)
                        {
                            var subsidyValue = list2[i];
                            if (subsidyValue != null)
                            {
                                // Removing the handler before adding it keeps repeated rebuilds
                                // from stacking duplicate IsFixed handlers on the same subsidy.
                                subsidyValue.PropertyChanged -= subsidy_PropertyChanged;
                                subsidyValue.PropertyChanged += subsidy_PropertyChanged;

                                DRABETROSheetTreeItem item = null;
                                Sections.GrantPanel panel = null;
                                bool isNew = true;

                                // Finds the existing row whose panel shows this source and type.
                                // There is no break, so if more than one child matches, the last
                                // one is used.
                                foreach (DRABETROSheetTreeItem it in this.Children)
                                {
                                    if ((it.Header as GrantPanel).GrantSource == subsidyValue.Source.GetValue() &&
                                        (it.Header as GrantPanel).GrantType == subsidyValue.Type.GetValue())
                                    {
                                        item = it;
                                        isNew = false;
                                    }
                                }

                                // A missing row is inserted at position i with a new GrantPanel.
                                // Its source list is the appraisal's unique subsidy sources and
                                // its type list is the shared grant type list.
                                if (isNew)
                                {
                                    item = this.InsertChildren((byte)i, (byte)i);
                                    item.Question = this.Question;

                                    var sourceList = ProVal.GetUniqueSubsidySources().Select(s => s.Source.GetValue()).ToList();

                                    panel = new Sections.GrantPanel(subsidyValue.Source.GetValue(), subsidyValue.Type.GetValue())
                                    {
                                        GrantSources = sourceList,
                                        GrantTypes = cUnitType.GrantTypes
                                    };

                                    panel.cb_source.ValueChanged += cb_source_ValueChanged;
                                    panel.cb_type.ValueChanged += cb_type_ValueChanged;

                                    // Consolidations and appraisals opened read-only get a locked
                                    // panel. Otherwise the panel's fixed flag is bound two-way to
                                    // the subsidy's IsFixed answer, and combo changes are
                                    // forwarded.
                                    if (ProVal is cConsolidation || (ProVal as cBusinessAppraisal).Appraisal.OpenInReadOnlyMode)
                                    {
                                        panel.MakeMeReadOnly();
                                    }
                                    else
                                    {
                                        panel.SetBinding(GrantPanel.IsFixedSubsidyProperty, new Binding() { Path = new PropertyPath("IsFixed.Value.Value"), Source = subsidyValue, Mode = BindingMode.TwoWay });
                                        panel.DRABETROComboChanged += panel_DRABETROComboChanged;
                                    }

                                    panel.RowItem = item;
                                    item.Header = panel;
                                }



                                // A row with no cells ends the whole rebuild here. The finally
                                // block still sorts the children, but later units are not bound
                                // and the TCI pass at the end of the method does not run.
                                if (item.RowContainer.Cells.Count == 0)
                                    return;

                                // The cell index is the unit's position in UnitTypes, so column n
                                // always shows unit n.
                                var cell = item.RowContainer.Cells[unitNum];

                                if (panel == null)
                                    panel = item.Header as GrantPanel;

                                if (panel != null)
                                {
                                    var source = subsidyValue.Source;
                                    var type = subsidyValue.Type;
                                    var value = subsidyValue.Value;

                                    if (source == null || type == null || value == null)
                                    {
                                        DebugOnly.Break();
                                    }
                                    else
                                    {
                                        if (value != null)
                                        {
                                            // The row's own question is used when set; otherwise
                                            // the UnitType.UnitGrantInput question is looked up.
                                            // Its format, read-only, visibility and compulsory
                                            // formulas are applied to the value answer again on
                                            // every rebuild.
                                            var q = (Question as AppraisalQuestion) ?? Landscape.Data.Connection.Context.AppraisalQuestions.SingleEntity(qq => qq.aqFqName == "UnitType.UnitGrantInput");

                                            if (q != null)
                                            {
                                                value.SetFormat(q.aqFormat);
                                                value.SetIsReadOnly(q.aqReadOnlyFormula);
                                                value.SetVisibility(q.aqVisibilityFormula);
                                                value.SetCompulsory(q.aqAnswerRequiredFormula);
                                            }
                                        }

                                        SubsidyValueDummyObject dummy;
                                        // A panel keeps the dummy it received on its first
                                        // binding. Later rebuilds reuse it, so the combos keep
                                        // their Tag and stay bound to the same object.
                                        if (panel.Tag != null && panel.Tag is SubsidyValueDummyObject)
                                        {
                                            if (source.GetValue() != panel.GrantSource &&
                                                !string.IsNullOrWhiteSpace(panel.GrantSource))
                                                DebugOnly.Break();

                                            dummy = (panel.Tag as SubsidyValueDummyObject);
                                        }
                                        else
                                        {
                                            // Dummy objects allow for the combo boxes to be populated when the user searches for new values.
                                            // This prevents the real object being saved with temporary value.
                                            dummy = new SubsidyValueDummyObject(subsidyValue);
                                            panel.Tag = dummy;
                                            panel.cb_source.Tag = dummy;
                                            panel.cb_type.Tag = dummy;
                                        }
                                        // Break calls flag mismatches between the real subsidy and
                                        // the panel or dummy; they are the only reaction, and
                                        // binding carries on either way.
                                        if (source.GetValue() != dummy.Source.GetValue() &&
                                            !string.IsNullOrWhiteSpace(dummy.Source.GetValue()))
                                            DebugOnly.Break();

                                        // The real source and type answers are bound two-way to
                                        // the dummy's answers, so committed dummy changes reach
                                        // the stored subsidy.
                                        source.Value.BindTwoWayAndSetValue(dummy.Source.Value);
                                        type.Value.BindTwoWayAndSetValue(dummy.Type.Value);

                                        try
                                        {
                                            // SortControl does nothing while this flag is set. A
                                            // sort triggered while the source and type bindings
                                            // are being attached, for example through
                                            // cb_source_ValueChanged, therefore cannot reorder
                                            // Children in the middle of the rebuild loop.
                                            _doNotSort = true;
                                            if (source.GetValue() != panel.GrantSource &&
                                                !string.IsNullOrWhiteSpace(panel.GrantSource))
                                                DebugOnly.Break();

                                            panel.SetBinding(GrantPanel.GrantSourceProperty, new Binding() { Path = new PropertyPath("Source.Value.Value"), Source = dummy, Mode = BindingMode.TwoWay });
                                            panel.SetBinding(GrantPanel.GrantTypeProperty, new Binding() { Path = new PropertyPath("Type.Value.Value"), Source = dummy, Mode = BindingMode.TwoWay });
                                        }
                                        finally
                                        {
                                            _doNotSort = false;
                                        }

                                        cell.ContextMenu = base.CellContextMenu;

                                        BindingHelper.SetFullBinding(cell, value, ProVal is cConsolidation);

                                        // Locked appraisals get a fixed read-only cell. Otherwise
                                        // the cell's read-only state follows the subsidy's IsFixed
                                        // answer, so fixed subsidies cannot be typed over.
                                        if (ProVal is cConsolidation || (ProVal as cBusinessAppraisal).Appraisal.OpenInReadOnlyMode)
                                        {
                                            cell.IsReadOnly = true;
                                        }
                                        else
                                        {
                                            cell.SetOneWayBinding(Cell.IsReadOnlyProperty, subsidyValue, "IsFixed.Value.Value");
                                        }

                                        // Each handler is removed and then added again, so cells
                                        // that are rebound on every rebuild keep only one
                                        // subscription.
                                        cell.DRABETROComboChanged -= cell_DRABETROComboChanged;
                                        cell.DRABETROComboChanged += cell_DRABETROComboChanged;

                                        cell.ValueChanged -= cell_ValueChanged;
                                        cell.ValueChanged += cell_ValueChanged;

                                        panel.Deleted -= panel_Deleted;
                                        panel.Deleted += panel_Deleted;

                                        if (HasUnits && showColours)
                                            cell.SetOneWayBinding(Cell.DefaultBackgroundProperty, ProVal.UnitTypes[unitNum], "DrabetroProductType.Value.Value", new QuestionGrid.StringToBrushConverter());
                                    }
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Any failure is logged, and the rest of the rebuild is abandoned; the children
                // are still sorted in finally.
                Converter.WriteToLog(() => { return ex.ToString(); });
                DebugOnly.Break();
            }
            finally
            {
                SortControl();
            }
            // Queues the TCI read-only pass, which runs after the bindings above have been set.
            DRABETROSheetTreeItemSpecialized_Subsidy_UseCalculatedTCIHasChanged(null, null);
        }

        /// <summary>
        /// Moves items in place, using the source order as the target. An item that is out of place
        /// is removed and reinserted at its index in the sorted list, and pos only advances when
        /// the slot already holds the right source. Example: sources B, A, C sort to A, B, C; at
        /// pos 0, B is moved to index 1, giving A, B, C, and the loop then advances three times.
        /// </summary>
        public static void Sort(ObservableCollection<DRABETROSheetTreeItem> observable)
        {
            // OrderBy is stable, so rows with the same source keep their current relative order,
            // and the type has no effect on placement.
            var sortedList = observable.OrderBy(x => (x.Header as GrantPanel).GrantSource).ToList();
            int pos = 0;
            while (pos < sortedList.Count)
            {
                if (!(observable[pos].Header as GrantPanel).GrantSource.Equals((sortedList[pos].Header as GrantPanel).GrantSource))
                {
                    var temp = observable[pos];
                    observable.RemoveAt(pos);
                    observable.Insert(sortedList.IndexOf(temp), temp);
                }
                else
                {
                    pos++;
                }
            }
        }
        /// <summary>
        /// Set only while panel bindings are attached in RebuildControl.
        /// </summary>
        bool _doNotSort;

        private void SortControl()
        {
            if (_doNotSort)
                return;

            Sort(Children);
        }

        /// <summary>
        /// A change to IsFixed triggers a full rebuild, so the cell's read-only binding and the
        /// panel state are refreshed. Other property changes are ignored.
        /// </summary>
        private void subsidy_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsFixed")
            {
                RebuildControl();
            }
        }
        /// <summary>
        /// Brings every unit into line with the distinct rows. A missing pair is added with a value
        /// of 0. Duplicates of a pair are merged into the first by adding up their values and
        /// removing the extras. Each kept subsidy gets its 1-based row number, in source-then-type
        /// order, written to ToYear. Example: unit 2 holding (S1,T1) twice, as 100 and 50, ends
        /// with a single (S1,T1) of 150 and ToYear 1.
        /// </summary>
        private void CheckConsistency(IDictionary<string, KeyValuePair<string, string>> rows)
        {
            if (rows == null)
                return;

            // Any pass that adds a subsidy sets tryAgain, so the loop repeats over all units until
            // a pass adds nothing. The row set itself is fixed for the whole call.
            bool tryAgain = true;


            // The lock object is static, so this check runs for only one subsidy item at a time
            // across all instances. Monitor locks are re-entrant, so a nested call on the same
            // thread does not block.
            lock (_lock)
            {
                try
                {
                    while (tryAgain)
                    {
                        tryAgain = false;

                        for (int unitNum = 0; unitNum < ProVal.UnitTypes.Count(); unitNum++)
                        {
                            var unit = ProVal.UnitTypes.ElementAt(unitNum);
                            if (unit == null)
                                continue;

                            var subsidyValue = unit.UnitGrantInput;
                            // A unit with no collection ends the whole check, leaving later units
                            // unmerged.
                            if (subsidyValue == null)
                                return;

                            // Merge rows and subsidies
                            short row = 0;
                            // The rows are enumerated in source-then-type order, and that order
                            // sets each row's number.
                            foreach (var toSubsidy in rows.OrderBy(r => r.Value.Key).ThenBy(r => r.Value.Value))
                            {
                                row++;
                                cSubsidyValue value = null;
                                var subs2 = subsidyValue.GetItemsBy(toSubsidy.Value.Key, toSubsidy.Value.Value);

                                if (subs2.Count == 0)
                                {
                                    try
                                    {
                                        // Suppresses the rebuild that the new item's
                                        // CollectionChanged would otherwise start in the middle of
                                        // the merge.
                                        IsAddingSubsidy = true;

                                        tryAgain = true;
                                        value = unit.AddSubsidy(toSubsidy.Value.Key, toSubsidy.Value.Value, 0);
                                    }
                                    finally
                                    {
                                        IsAddingSubsidy = false;
                                    }
                                }
                                else
                                {
                                    value = subs2[0];

                                    for (int i = 1; i < subs2.Count; i++)
                                    {
                                        // Each extra duplicate's value is added to the first and
                                        // the duplicate is then removed, so the total for the pair
                                        // is kept.
                                        value.Value.SetValue((decimal)value.Value + (decimal)subs2[i].Value);
                                        subsidyValue.Remove(subs2[i]);
                                    }
                                }


                                // The 1-based row position is stored in ToYear.
                                value.ToYear.SetValue(row);
                            }
                        }

                    }

                    // Sorts once after all units are consistent. The sort is skipped if _doNotSort
                    // is set.
                    SortControl();
                }
                catch (Exception)
                {
                    DebugOnly.Break();
                }
            }
        }

        /// <summary>
        /// Returns the first non-empty source found at position pos in any unit's unsorted
        /// collection, taking units in order, or null if none is found.
        /// </summary>
        private string GetSourceAt(int pos)
        {
            foreach (var unit in ProVal.UnitTypes)
            {
                var list = unit.UnitGrantInput.ToList();
                if (list.Count <= pos) continue;
                if (string.IsNullOrEmpty(list[pos].Source.GetValue())) continue;
                return list[pos].Source.GetValue();
            }

            return null;
        }

        /// <summary>
        /// Works like GetSourceAt but for the type.
        /// </summary>
        private string GetTypeAt(int pos)
        {
            foreach (var unit in ProVal.UnitTypes)
            {
                var list = unit.UnitGrantInput.ToList();
                if (list.Count <= pos) continue;
                if (string.IsNullOrEmpty(list[pos].Type.GetValue())) continue;
                return list[pos].Type.GetValue();
            }

            return null;
        }

        private void panel_DRABETROComboChanged(object sender, EventArgs e)
        {
            NotifyDRABETROComboChanged(sender, e);
        }

        /// <summary>
        /// Deletes a whole row across every unit column. Only panels carrying a dummy and still
        /// present in Children are handled. Each unit loses the subsidy matching the panel's source
        /// and type, or, if none matches, the item at the row's index in its collection. The row
        /// item is removed from Children once, and a single rebuild follows in finally.
        /// </summary>
        private void panel_Deleted(object sender, EventArgs e)
        {
            if (!(sender is GrantPanel panel))
                return;

            var value = panel.Tag;
            if (!(value is SubsidyValueDummyObject))
                return;

            int toDelete = Children.IndexOf(panel.RowItem);
            if (toDelete < 0)
                return;

            try
            {
                // Keeps rebuilds triggered during the removals from running before the row has
                // gone.
                IsAddingSubsidy = true;

                List<DRABETROSheetTreeItem> items = new List<DRABETROSheetTreeItem>();

                for (int unitNum = 0; unitNum < ProVal.UnitTypes.Count; unitNum++)
                {
                    var unit = ProVal.UnitTypes.ElementAt(unitNum);
                    if (unit == null)
                        continue;

                    var subsidyValue = unit.UnitGrantInput;
                    if (subsidyValue == null)
                        continue;

                    var sub2 = subsidyValue.FirstOrDefault(item => (string)item.Source == panel.GrantSource && (string)item.Type == panel.GrantType);
                    if (sub2 == null && subsidyValue.Count > toDelete)
                        sub2 = subsidyValue[toDelete];

                    // The same row item is added for every unit, so the Contains check keeps it in
                    // the list only once.
                    if (!items.Contains(Children[toDelete]))
                        items.Add(Children[toDelete]);

                    if (sub2 != null)
                        subsidyValue.Remove(sub2);
                }

                foreach (var item in items)
                {
                    Children.Remove(item);
                }
            }
            catch (Exception)
            {
                DebugOnly.Break();
            }
            finally
            {
                IsAddingSubsidy = false;
                RebuildControl();
            }
        }

        /// <summary>
        /// Records a type change, made through a combo whose Tag is a dummy, against the dummy's
        /// Type answer, and marks the appraisal as no longer new. Sorting is not needed because
        /// rows are ordered by source only.
        /// </summary>
        private void cb_type_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            if (!(ProVal is cAppraisalSharedProperies properties))
            {
                DebugOnly.Break();
                return;
            }

            var value = (sender as DRABETROCombo)?.Tag;
            if (!(value is SubsidyValueDummyObject))
                return;

            properties.ActionTracker.Do((value as SubsidyValueDummyObject).Type, e.OldValue, e.NewValue);
            (this.ProVal as cBusinessAppraisal).Appraisal.IsNew = false;
        }

        /// <summary>
        /// Records the source change in the same way as a type change, then re-sorts, because row
        /// order depends on the grant source.
        /// </summary>
        private void cb_source_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            if (!(ProVal is cAppraisalSharedProperies properties))
            {
                DebugOnly.Break();
                return;
            }

            var value = (sender as DRABETROCombo)?.Tag;
            if (!(value is SubsidyValueDummyObject))
                return;

            properties.ActionTracker.Do((value as SubsidyValueDummyObject).Source, e.OldValue, e.NewValue);
            (this.ProVal as cBusinessAppraisal).Appraisal.IsNew = false;

            SortControl();
        }

        /// <summary>
        /// Skips events where nothing changed (both values null, or equal). Otherwise it records
        /// the old and new values of the target answer with the action tracker and marks the
        /// appraisal as no longer new.
        /// </summary>
        private void cell_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            if (e.NewValue == null && e.OldValue == null || e.NewValue != null && e.NewValue.Equals(e.OldValue))
                return;

            if (!(ProVal is cAppraisalSharedProperies properties))
            {
                DebugOnly.Break();
                return;
            }

            if (!(e.Target is AnswerBase answer))
                return;

            properties.ActionTracker.Do(answer, e.OldValue, e.NewValue);
            properties.Appraisal.IsNew = false;
        }

        private void cell_DRABETROComboChanged(object sender, EventArgs e)
        {
            NotifyDRABETROComboChanged(sender, e);
        }
        /// <summary>
        /// A single static lock object serialises CheckConsistency across every instance.
        /// </summary>
        private static object _lock = new object();
    }
}
