/*
 * Holds one row of a development-cost cashflow tree and spreads its budget over the monthly
 * columns it inherits: by an S-curve, by a Bezier curve, or by percentage rows placed at months or
 * milestones. Settings flow down: the row flagged IsBeingEdited copies its method, dates and
 * percentages into its children through SetProperties and marks its parent Different. Dates flow
 * up: leaves compute their dates, totals and first and last non-zero months, and parents take the
 * children's earliest and latest. Methods marked DependsOn name the PropIDs they follow, and
 * milestone and curve objects are rebuilt from serialised names after loading.
 */
#pragma warning disable 1591
#pragma warning disable 0108

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Xml.Serialization;
using DRABETRO.BL.Core;
using SelleRia;
using System.Reflection;
using ProValCashflow;
using Attributes;
using LandscapeHelper;
using Interfaces;
using System.Windows;
using cbBase = ProValCashflow.cLightCashflowItemInfo;
using cbCashflow = ProValCashflow.cLightCashflowInfo;
using cbColumn = ProValCashflow.cLightCashflowColumnInfo;
using Newtonsoft.Json;
namespace ProValLS.BusinessRules
{
    [DefaultGenericType(typeof(cDevCashflowItemColumn))]
    [DtdReplaceType(typeof(cDevCashflowItemColumn))]
    public class cDevCashflowItem : cbBase

    {
        /// <summary>
        /// Numeric property identifiers for this item; each value equals the PropID attribute on
        /// the matching property below (Section is 401500, SpreadMethod 401504), and the numbers in
        /// the DependsOn attributes further down refer to them.
        /// </summary>
        public enum Props2 
        {
            Section = 401500,
            ParentSection = 401501,
            CurrentCurve = 401502,
            CurrentCurveName = 401503,
            SpreadMethod = 401504,
            SpreadMethodName = 401505,
            FromMonth = 401506,
            ToMonth = 401507,
            ShowSpreadContent = 401508,
            SpreadButtonText = 401509,
            Total = 401510,
            IsTotalItem = 401511,
            ShowControls = 401512,
            IsBeingEdited = 401513,
            ColumnsHorizontalScrollOffset = 401514,
            ColumnsTotalWidth = 401515,
            ColumnsActualWidth = 401516,
            IsHeader = 401517,
            FromDate = 401518,

            SpreadingFromOption = 401519,
            SpreadingFromOptionDate = 401520,
            SpreadingFromOptionEvent = 401521,
            SpreadingFromOptionMonth = 401522,
            SpreadingFromMilestone = 401523,
            SpreadingFromMilestoneName = 401524,
            SpreadingFromMonth = 401525,
            SpreadingFromDate = 401526,

            ToDate = 401527,

            SpreadingToOption = 401528,
            SpreadingToOptionDate = 401529,
            SpreadingToOptionEvent = 401530,
            SpreadingToOptionMonth = 401531,
            SpreadingToMilestone = 401532,
            SpreadingToMilestoneName = 401533,
            SpreadingToMonth = 401534,
            SpreadingToDate = 401535,

            Percentages = 401536,
            AddPercentageItem = 401537,
            TriggerTotal = 401538,
            ShowEarlierTotal = 401539,
            ShowLaterTotal = 401540,
            ACI = 401541,
            MaxMonth = 401542,
            MinDate = 401543,
            MaxDate = 401544,
            EarlierTotalVisible = 401545,
            NotifySpread = 401546,
            IsFirstLine = 401547
        }



        #region Queues

        /// <summary>
        /// Each QueueNode property is named after a method of this class that carries DependsOn
        /// attributes, so QueueNode_Spread pairs with Spread and QueueNode_ComputeFromDate with
        /// ComputeFromDate.
        /// </summary>
        public QueueNode QueueNode_CalculateBalanceToForecast { get; set; }

        public QueueNode QueueNode_ShowControlsChanged { get; set; }

        public QueueNode QueueNode_CalculateEarlierAndLaterTotals { get; set; }

        public QueueNode QueueNode_ColumnsWidthChanged { get; set; }

        public QueueNode QueueNode_AddingPercentageItem { get; set; }

        public QueueNode QueueNode_DeletingPercentageItem { get; set; }

        public QueueNode QueueNode_SpreadingByPercentageFromMonthChanged { get; set; }

        public QueueNode QueueNode_SpreadingByPercentageDeleteChanged { get; set; }

        public QueueNode QueueNode_CalculatePercentages { get; set; }

        public QueueNode QueueNode_SpreadingFromMilestoneChanged { get; set; }
        public QueueNode QueueNode_SpreadingToMilestoneChanged { get; set; }

        public QueueNode QueueNode_CurrentCurveChanged { get; set; }

        public QueueNode QueueNode_CurrentCurveNameChanged { get; set; }

        public QueueNode QueueNode_IsHeaderChanged { get; set; }

        public QueueNode QueueNode_IsBeingEditedChanged { get; set; }

        public QueueNode QueueNode_SpreadMethodChanged { get; set; }

		public QueueNode QueueNode_CalculateFromMilestone { get; set; }
		public QueueNode QueueNode_CalculateToMilestone { get; set; }

        public QueueNode QueueNode_Spread { get; set; }
		public QueueNode QueueNode_ComputeFromDate { get; set; }
		public QueueNode QueueNode_ComputeToDate { get; set; }

        public QueueNode QueueNode_CalculateTotals { get; set; }

        public QueueNode QueueNode_HasChildrenChanged { get; set; }

        public QueueNode QueueNode_SetEarliestDateValueParent { get; set; }

        public QueueNode QueueNode_SetLatestDateValueParent { get; set; }


        public QueueNode QueueNode_SpreadingByPercentageFromMilestoneChanged { get; set; }

        #endregion

        /// <summary>
        /// ThreadStatic gives each thread its own builder, and the field starts null on every
        /// thread, so the getter below creates the builder lazily on first use in each thread
        /// instead of relying on a field initializer, which would run only once.
        /// </summary>
        [System.ThreadStatic]
        static StringBuilder _threadSafeStringBuilder;
        static StringBuilder threadSafeStringBuilder { get { if (_threadSafeStringBuilder == null) { _threadSafeStringBuilder = new StringBuilder(); } return _threadSafeStringBuilder; } }

        /// <summary>
        /// Backing field for SpreadMethod; the property exposes it with a plain get and set, so
        /// assigning the property replaces the whole AnswerLight object rather than its value.
        /// </summary>
        private AnswerLight<Interfaces.SpreadMethods> _SpreadMethod;

        /// <summary>
        /// Constructor for items created without a parent property; it forwards null as
        /// parentProperty.
        /// </summary>
        public cDevCashflowItem(
            ICalculator parent,
            int propID)
            : this(parent, null, propID)
        {
        }

        public cDevCashflowItem(
            ICalculator parent,
            PropertyInfo parentProperty,
            int propID)
            : base(parent, parentProperty, propID)
        {
            // Rows start with controls shown and a 170-wide header; SetSpreadMethodName comes
            // after these because its Manual branch reads ShowControls, together with HasChildren
            // and IsHeader, to decide ReadOnly.
            ShowControls.SetValue(true);
            HeaderWidth.SetValue(170);

            SetSpreadMethodName();
        }

        /// <summary>
        /// Parent of the children/sections of this cashflow. The section instance variable of the first two levels of items 
        /// is set from the name of the InitInfo.
        /// </summary>
        public cDevCashflow.InitInfo InitInfo { get; set; }

        /// <summary>
        /// When the cashflow items are created, their children are categorised according to their name, and this is used
        /// to determine which page to add them to.
        /// </summary>
        [PropID(401500)]
        public AnswerLight<DevCashSections> Section { get; internal set; }

        /// <summary>
        /// When the cashflow items are spread, the IsBeingEdited flag is set, and spread into their children (the use case for this
        /// is the development opreation column - those below are 'frozen'). The section of the parent is also stored.
        /// </summary>
        [PropID(401501)]
        public AnswerLight<DevCashSections> ParentSection { get; internal set; }

        /// <summary>
        /// The chosen method drives Recalculate: only Curve and ByPercent regenerate the column
        /// values there, Different marks a parent whose children differ, and Manual leaves values
        /// as entered.
        /// </summary>
        [PropID(401504)]        
        public AnswerLight<Interfaces.SpreadMethods> SpreadMethod
        {
            get
            {
                return _SpreadMethod;
            }
            set
            {
                _SpreadMethod = value;
            }
        }

        /// <summary>
        /// Base-class accessors that read and write the value held by SpreadMethod, so callers
        /// working through the base type see the same setting.
        /// </summary>
        public override SpreadMethods GetSpreadMethod()
        {
            return SpreadMethod.GetValue();
        }

        public override void SetSpreadMethod(SpreadMethods method)
        {
            SpreadMethod.SetValue(method);
        }

        /// <summary>
        /// Not serialised; SetSpreadMethodName fills it from the enum name of SpreadMethod.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        [PropID(401505)]
        public AnswerLight<string> SpreadMethodName { get; internal set; }

        /// <summary>
        /// Not serialised; after loading, saxFinishDeferredSerialisation restores it from
        /// CurrentCurveName, and CurrentCurveChanged and CurrentCurveNameChanged keep the object
        /// and the name in step.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        [PropID(401502)]
        public AnswerLight<Interfaces.ICurve> CurrentCurve { get; internal set; }

        public override ICurve GetCurrentCurve()
        {
            return CurrentCurve.GetValue();
        }

        public override void SetCurrentCurve(ICurve curve)
        {
            CurrentCurve.SetValue(curve);
        }

        /// <summary>
        /// The serialised identity of the curve; on load it is looked up in
        /// cProValBase.AllCurveData, while at edit time CurrentCurveNameChanged searches the owning
        /// cashflow's Curves by exact cName.
        /// </summary>
        [PropID(401503)]
        public AnswerLight<string> CurrentCurveName { get; internal set; }

        /// <summary>
        /// Label for the spread button set by SetSpreadMethodName: a localised word per method, or
        /// empty for Curve, where ShowSpreadContent is true instead.
        /// </summary>
        [JsonIgnore]
        [XmlIgnore]
        [PropID(401509)]
        public AnswerLight<string> SpreadButtonText { get; internal set; }
        

        /// <summary>
        /// The curves offered to this row belong to the owning cDevCashflow rather than to the
        /// item.
        /// </summary>
        public override IEnumerable<ICurve> GetCurves()
        {
            return (Cashflow as cDevCashflow).Curves;
        }

        /// <summary>
        /// Zero-based column index where a curve spread starts, written by ComputeFromDate:
        /// SpreadingFromMonth minus one for the Month option, months from the cashflow start for
        /// Date and Event, and 0 when no start can be found.
        /// </summary>
        [PropID(401506)]
        public AnswerLight<int> FromMonth { get; internal set; }

        [XmlIgnore]
        [JsonIgnore]
        [PropID(401542)]
        public AnswerLight<int> MaxMonth { get; internal set; }
        [XmlIgnore]
        [JsonIgnore]
        [PropID(401544)]
        public AnswerLight<DateTime?> MaxDate { get; internal set; }

        [XmlIgnore]
        [JsonIgnore]
        [PropID(401543)]
        public AnswerLight<DateTime?> MinDate { get; internal set; }

        /// <summary>
        /// Date where spreading starts, null when it cannot be derived. On a leaf ComputeFromDate
        /// sets it, and a parent's value is the earliest of its children's, through UpdateFromDate.
        /// </summary>
        [PropID(401518)]
        public Answer<DateTime?> FromDate { get; internal set; }

        /// <summary>
        /// Selects the source of the start: Date uses SpreadingFromDate, Event uses the date of
        /// SpreadingFromMilestone, Month uses the one-based SpreadingFromMonth; any other value
        /// makes ComputeFromDate clear FromDate and set FromMonth to 0.
        /// </summary>
        [PropID(401519)]
        public Answer<SpreadingDateOptions> SpreadingFromOption { get; internal set; }

        public override SpreadingDateOptions GetSpreadingFromOption()
        {
            return SpreadingFromOption.GetValue();
        }

        public override void SetSpreadingFromOption(SpreadingDateOptions option)
        {
            SpreadingFromOption.SetValue(option);
        }

        /// <summary>
        /// Not serialised; rebuilt from SpreadingFromMilestoneName by abbreviation after loading
        /// and whenever CalculateFromMilestone runs.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        [PropID(401523)]
        public AnswerLight<cMilestone> SpreadingFromMilestone { get; internal set; }

        [PropID(401524)]
        public AnswerLight<string> SpreadingFromMilestoneName { get; internal set; }

        /// <summary>
        /// One-based month number: 1 maps to the cashflow start date and FromMonth 0.
        /// ComputeFromDate lifts negative values to 0 and raises SpreadingToMonth when it is below
        /// this value.
        /// </summary>
        [PropID(401525)]
        public AnswerLight<int> SpreadingFromMonth { get; internal set; }

        [PropID(401526)]
        public AnswerLight<DateTime?> SpreadingFromDate { get; internal set; }

        /// <summary>
        /// Zero-based end column index, the counterpart of FromMonth, written by ComputeToDate.
        /// </summary>
        [PropID(401507)]
        public AnswerLight<int> ToMonth { get; internal set; }

        /// <summary>
        /// Date where spreading ends; a parent's value is the latest child ToDate, through
        /// UpdateToDate.
        /// </summary>
        [PropID(401527)]
        public AnswerLight<DateTime?> ToDate { get; internal set; }

        /// <summary>
        /// Same choices as SpreadingFromOption, applied to the end of the spread by ComputeToDate.
        /// </summary>
        [PropID(401528)]
        public AnswerLight<SpreadingDateOptions> SpreadingToOption { get; internal set; }

        public override SpreadingDateOptions GetSpreadingToOption()
        {
            return SpreadingToOption.GetValue();
        }

        public override void SetSpreadingToOption(SpreadingDateOptions option)
        {
            SpreadingToOption.SetValue(option);
        }

        [XmlIgnore]
        [JsonIgnore]
        [PropID(401532)]
        public AnswerLight<cMilestone> SpreadingToMilestone { get; internal set; }

        [PropID(401533)]
        public AnswerLight<string> SpreadingToMilestoneName { get; internal set; }

        /// <summary>
        /// One-based end month; ComputeFromDate and ComputeToDate both raise it to
        /// SpreadingFromMonth when it is smaller, so a Month spread covers at least one month.
        /// </summary>
        [PropID(401534)]
        public AnswerLight<int> SpreadingToMonth { get; internal set; }

        [PropID(401535)]
        public AnswerLight<DateTime?> SpreadingToDate { get; internal set; }

        /// <summary>
        /// Not serialised; a change of this flag is what AddingPercentageItem follows through its
        /// DependsOn attribute.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        [PropID(401537)]
        public AnswerLight<bool> AddPercentageItem { get; internal set; }

        /// <summary>
        /// Rows of the ByPercent method. Each row holds a Percentage as a fraction of the budget (1
        /// is the whole budget, and the first row added to an empty list gets 1), a zero-based
        /// FromMonth and optionally a milestone; spreadByPercent places each share in one column.
        /// </summary>
        [DefaultGenericType(typeof(cDevCashflowItemPercentage))]
        [PropID(401536)]
        public cDevCashflowItemPercentages Percentages { get; internal set; }

        /// <summary>
        /// True only while SpreadMethod is Curve, as set by SetSpreadMethodName.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        [PropID(401508)]
        public AnswerLight<bool> ShowSpreadContent { get; internal set; }

        /// <summary>
        /// Sum of this row's column values, set by Recalculate; CalculateBalanceToForecast and
        /// CalculateEarlierAndLaterTotals depend on it.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        [PropID(401510)]
        public AnswerLight<decimal> Total { get; internal set; }

        /// <summary>
        /// A total row is made read-only by ShowControlsChanged and reports no manual spreading
        /// from HasManualSpreading.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        [PropID(401511)]
        public AnswerLight<bool> IsTotalItem { get; internal set; }

        /// <summary>
        /// Turning this off sets SpreadMethod to None and makes the row read-only in
        /// ShowControlsChanged; HasManualSpreading returns false for rows without controls without
        /// looking at their children.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        [PropID(401512)]
        public AnswerLight<bool> ShowControls { get; internal set; }

        /// <summary>
        /// Header rows are made read-only through IsHeaderChanged and cannot become editable under
        /// the Manual method in SetSpreadMethodName.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        [PropID(401517)]
        public AnswerLight<bool> IsHeader { get; internal set; }

        [XmlIgnore]
        [JsonIgnore]
        [PropID(401539)]
        public AnswerLight<bool> ShowEarlierTotal { get; internal set; }

        [XmlIgnore]
        [JsonIgnore]
        [PropID(401540)]
        public AnswerLight<bool> ShowLaterTotal { get; internal set; }

        /// <summary>
        /// Marks the row whose spreading is being changed: with children it copies its settings
        /// down through SetProperties, and as a child it switches its parent to Different. Rows
        /// without the flag only refresh themselves.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        [PropID(401513)]
        public AnswerLight<bool> IsBeingEdited { get; internal set; }

        /// <summary>
        /// The scroll offset and the two widths below place the visible window that
        /// CalculateEarlierAndLaterTotals uses to split columns into earlier, visible and later
        /// ones.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        [PropID(401514)]
        public AnswerLight<double> ColumnsHorizontalScrollOffset { get; internal set; }

        [XmlIgnore]
        [JsonIgnore]
        [PropID(401515)]
        public AnswerLight<double> ColumnsTotalWidth { get; internal set; }

        [XmlIgnore]
        [JsonIgnore]
        [PropID(401516)]
        public AnswerLight<double> ColumnsActualWidth { get; internal set; }

        [XmlIgnore]
        [JsonIgnore]
        [PropID(401547)]
        public AnswerLight<bool> IsFirstLine { get; internal set; }

        /// <summary>
        /// Child items; methods in this class cast each child to cDevCashflowItem when walking the
        /// tree.
        /// </summary>
        [DefaultGenericType(typeof(cDevCashflowItem))]
        [PropID(401002)]
        public override ThreadSafeCollection<cbBase> Children { get; set; }

        /// <summary>
        /// Depth-first search for an item with the given section: this item first, then each child
        /// followed by that child's whole subtree before the next child, so a matching grandchild
        /// under the first child is returned ahead of a matching second child. Returns null when
        /// nothing matches.
        /// </summary>
        [JsonIgnore]
        [XmlIgnore]
        public cDevCashflowItem this[DevCashSections section]
        {
            get
            {
                if (Section != null && Section.GetValue() == section)
                {
                    return this;
                }

                foreach (cDevCashflowItem item in Children)
                {
                    if (item.Section.GetValue() == section)
                    {
                        return item;
                    }
                    cDevCashflowItem result = item[section];
                    if (result != null)
                    {
                        return result;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Returns the nearest explicit section, walking up from this item until an item has a
        /// Section other than None, or None when the walk leaves the item tree.
        /// </summary>
        public DevCashSections GetSection()
        {
            return getSection(this);
        }

        private DevCashSections getSection(cDevCashflowItem item)
        {
            DevCashSections result = item?.Section?.GetValue() ?? DevCashSections.None;
            if(item == null || result != DevCashSections.None)
            {
                return result;
            }

            // Two steps up reach the owning item when the direct parent is its Children
            // collection; when the result is not a cDevCashflowItem the as-cast gives null and the
            // recursion returns None.
            return getSection(item?.ParentElement.ParentElement as cDevCashflowItem);
        }

        /// <summary>
        /// Runs after loading: it numbers the item by its position among its siblings, then turns
        /// the stored milestone and curve names back into object references, because those objects
        /// are not serialised themselves.
        /// </summary>
        public override void saxFinishDeferredSerialisation()
        {
            base.saxFinishDeferredSerialisation();

            // Id becomes the zero-based position in the grandparent item's Children or, for
            // top-level rows, in the cashflow itself; ChildrenByID compares this number with its
            // order argument.
            if (ParentElement.ParentElement is cDevCashflowItem)
            {
                Id = (ParentElement.ParentElement as cDevCashflowItem).Children.IndexOf(this);
            }
            else if (ParentElement is cDevCashflow)
            {
                Id = (ParentElement as cDevCashflow).IndexOf(this);
            }

            // get a reference to an milestone
            if (!string.IsNullOrEmpty(SpreadingFromMilestoneName.GetValue()))
            {
                // FirstOrDefault leaves the milestone null when no milestone has that
                // abbreviation, while the stored name stays as loaded.
                SpreadingFromMilestone.SetValue((Cashflow as cDevCashflow).Milestones.FirstOrDefault(m => m.Abbreviation.GetValue() == SpreadingFromMilestoneName.GetValue()));
            }

            if (!string.IsNullOrEmpty(SpreadingToMilestoneName.GetValue()))
            {
                SpreadingToMilestone.SetValue((Cashflow as cDevCashflow).Milestones.FirstOrDefault(m => m.Abbreviation.GetValue() == SpreadingToMilestoneName.GetValue()));
            }

            if (!string.IsNullOrEmpty(CurrentCurveName.GetValue()))
            {
                // Load-time curve lookup uses the shared cProValBase.AllCurveData by name, whereas
                // CurrentCurveNameChanged searches only this cashflow's Curves.
                CurrentCurve.SetValue(cProValBase.AllCurveData[CurrentCurveName.GetValue()]);
            }

        }

        /// <summary>
        /// ReadOnly is written by several methods (this one, ShowControlsChanged,
        /// HasChildrenHasChanged, SetSpreadMethodName), so its final value depends on which of them
        /// ran last.
        /// </summary>
        [DependsOn(401517)] // IsHeader
        public void IsHeaderChanged()
        {
            ReadOnly.SetValue(IsHeader.GetValue());
        }

        /// <summary>
        /// Editing state changes which columns are shown, so the cashflow is asked to recompute
        /// column widths for this row and each descendant through SetColumnVisibilities.
        /// </summary>
        [DependsOn(401513)] // IsBeingEdited
        public void IsBeingEditedChanged()
        {
            SetColumnVisibilities();
            SetColumnVisibilities();
        }


        /// <summary>
        /// Tears the row down: drops the cashflow and curve references, disposes every percentage
        /// row and child before clearing their lists, and only then calls the base Dispose.
        /// Percentages becomes null afterwards, while Children is only emptied.
        /// </summary>
        public override void Dispose()
        {
            Cashflow = null;
            if (CurrentCurve != null)
            {
                CurrentCurve.SetValue(null);
            }

            if (Percentages != null)
            {
                // This is to break the circular references
                foreach (cDevCashflowItemPercentage percentage in Percentages)
                {
                    percentage.Dispose();
                }
                Percentages.Clear();
                Percentages = null;
            }

            if (Children != null)
            {
                foreach (cbBase child in Children)
                {
                    child.Dispose();
                }
                Children.Clear();
            }
            base.Dispose();
        }

        


        /// <summary>
        /// Adds a row for the unallocated share when the percentages sum to less than 1; rows of
        /// 0.3 and 0.5 leave 0.2 for a new row. The addition only happens while IsBeingEdited is
        /// true, because AddingPercentageItem checks that flag.
        /// </summary>
        public void PercentageChange()
        {
            decimal localPercentage = 0;
            foreach (cDevCashflowItemPercentage p in Percentages)
            {
                localPercentage += p.Percentage.GetValue();
            }

            if (localPercentage < 1)
            {
                AddingPercentageItem();
            }
        }

        /// <summary>
        /// Returns a child with the supplied ID, if it exists
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public cDevCashflowItem ChildrenByID(Guid id, byte? order)
        {
            // Depth-first search by ID through all descendants. IDs can repeat, so when order is
            // given, an ID match whose Id (its sibling position set on load) differs is passed
            // over together with its own subtree, and the search moves on to the next sibling.
            if (!HasChildren.GetValue())
            {
                return null;
            }

            foreach (cDevCashflowItem item in Children)
            {
                if ((Guid)item.ID == id)
                {
                    // there are many cashflow items with the same ID... 
                    if (order.HasValue && item.Id != order.Value)
                    {
                        continue;
                    }
                    return item;
                }
                cDevCashflowItem result = item.ChildrenByID(id, order);
                if (result != null)
                {
                    return result;
                }
            }
            return null;
        }


        /// <summary>
        /// Returns a sequence of children with the supplied name, if it exists
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public IEnumerable<cDevCashflowItem> ChildrenByName(string name)
        {
            // Checks only direct children, by exact HeaderValue; as an iterator it reads
            // HasChildren only when enumeration starts, and several children with the same header
            // are all yielded.
            if (!HasChildren.GetValue())
            {
                yield break;
            }
            foreach (cDevCashflowItem item in Children)
            {
                if (item.HeaderValue.GetValue() == name)
                {
                    yield return item;
                }
            }
        }


        /// <summary>
        /// Copies the parent's spreading settings without forcing.
        /// </summary>
        public void SetProperties(cDevCashflowItem parent)
        {
            SetProperties(parent, false);
        }


        /// <summary>
        /// Sets various properties from a parent, which may have been by value, or absolute/relative monthly period
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="force"></param>
        public void SetProperties(cDevCashflowItem parent, bool force)
        {
            // Nothing is copied from a missing parent or from one marked Different, which holds no
            // single setting. Otherwise the method is copied first; Manual, ByValue and Auto need
            // nothing more, Curve also copies the curve and every from/to option, milestone, month
            // and date, and ByPercent copies the percentage rows.
            if (parent == null)
            {
                return;
            }
            if (parent.SpreadMethod.GetValue() == SpreadMethods.Different)
            {
                return;
            }

            // Monitor locks are re-entrant, so calls on the same thread that lock this item again
            // inside this block do not block, while other threads wait for the whole copy.
            lock (this)
            {
                SpreadMethod.SetValue(parent.SpreadMethod.GetValue());

                switch (SpreadMethod.GetValue())
                {
                    case SpreadMethods.Manual:
                        return;
                    case SpreadMethods.ByValue:
                        return;
                    case SpreadMethods.Auto:
                        return;
                    case SpreadMethods.Curve:
                        CurrentCurve.SetValue(parent.CurrentCurve.GetValue());
                        SpreadingFromOption.SetValue(parent.SpreadingFromOption.GetValue());
                        SpreadingFromMilestone.SetValue(parent.SpreadingFromMilestone.GetValue());
                        SpreadingFromMonth.SetValue(parent.SpreadingFromMonth.GetValue());
                        SpreadingFromDate.SetValue(parent.SpreadingFromDate.GetValue());

                        SpreadingToOption.SetValue(parent.SpreadingToOption.GetValue());
                        SpreadingToMilestone.SetValue(parent.SpreadingToMilestone.GetValue());
                        SpreadingToMonth.SetValue(parent.SpreadingToMonth.GetValue());
                        SpreadingToDate.SetValue(parent.SpreadingToDate.GetValue());
                        break;
                    case SpreadMethods.ByPercent:
                        // Rows are matched by index: existing local rows are overwritten, missing
                        // ones are created, and local rows beyond the parent's count stay as they
                        // are. A parent with three rows and a child with one gives the child an
                        // updated row 0 and new rows 1 and 2.
                        for (int i = 0; i < parent.Percentages.Count; i++)
                        {
                            cDevCashflowItemPercentage parentSpreadingByPercentage = parent.Percentages[i];
                            cDevCashflowItemPercentage localSpreadingByPercentage = null;
                            if (Percentages.Count > i)
                            {
                                localSpreadingByPercentage = Percentages[i];
                            }
                            else
                            {
                                localSpreadingByPercentage = new cDevCashflowItemPercentage(this, 6637);
                                Percentages.Add(localSpreadingByPercentage);
                            }
                            localSpreadingByPercentage.FromMilestone.SetValue(parentSpreadingByPercentage.FromMilestone.GetValue());
                            localSpreadingByPercentage.FromMonth.SetValue(parentSpreadingByPercentage.FromMonth.GetValue());
                            localSpreadingByPercentage.Percentage.SetValue(parentSpreadingByPercentage.Percentage.GetValue());
                        }

                        break;
                }
            }
        }

        /// <summary>
        /// Children are updated first, then this row takes its widths from the cashflow's column
        /// headers.
        /// </summary>
        public void SetWidthBinding()
        {
            foreach (cbBase b in Children)
            {
                (b as cDevCashflowItem).SetWidthBinding();
            }

            
            int columnIndex = 0;
            // The first three left headers hold the header, spread and budget widths, read by
            // fixed index; a width of 50 or less leaves the current value in place.
            double width = Cashflow.LeftColumnHeaders[0].Width.GetValue();
            if (width > 50)
            {
                HeaderWidth.SetValue(width);
            }

            width = Cashflow.LeftColumnHeaders[1].Width.GetValue();
            if (width > 50)
            {
                SpreadWidth.SetValue(width);
            }

            width = Cashflow.LeftColumnHeaders[2].Width.GetValue();
            if (width > 50)
            {
                BudgetWidth.SetValue(width);
            }

            // Optional columns take the next left header index only when visible: forecast at 3,
            // then earlier total. With forecast hidden and earlier total shown, the earlier total
            // width comes from left header 3.
            columnIndex = 3;
            if (ForecastVisible.GetValue() && Cashflow.LeftColumnHeaders.Count > columnIndex)
            {
                ForecastWidth.SetValue(Cashflow.LeftColumnHeaders[columnIndex].Width.GetValue());
                columnIndex++;
            }

            if (EarlierTotalVisible.GetValue() && Cashflow.LeftColumnHeaders.Count > columnIndex)
            {
                EarlierTotalWidth.SetValue(Cashflow.LeftColumnHeaders[columnIndex].Width.GetValue());
                columnIndex++;
            }

            // Right-hand headers are counted from 0 the same way: later total first when visible,
            // then last date.
            columnIndex = 0;
            if (LaterTotalVisible.GetValue() && Cashflow.RightColumnHeaders.Count > columnIndex)
            {
                LaterTotalWidth.SetValue(Cashflow.RightColumnHeaders[columnIndex].Width.GetValue());
                columnIndex++;
            }

            if (LastDateVisible.GetValue() && Cashflow.RightColumnHeaders.Count > columnIndex)
            {
                LastDateWidth.SetValue(Cashflow.RightColumnHeaders[columnIndex].Width.GetValue());
            }


        }


        public override string ToString()
        {
            return string.Format("{0} - {1}", base.ToString(), HeaderValue.GetValue());
        }
        /// <summary>
        /// An item with children is made read-only; when it no longer has children,
        /// SpreadMethodChanged reapplies the ReadOnly and label rules for its current method.
        /// </summary>
        public override void HasChildrenHasChanged()
        {
            if (HasChildren.GetValue())
            {
                ReadOnly.SetValue(true);
            }
            else
            {
                SpreadMethodChanged();
            }
        }

        /// <summary>
        /// Refreshes the labels, has the cashflow recount manual spreading and, only for the row
        /// being edited, pushes the new method to its children and marks the parent Different
        /// because one child now differs. SetCalcSignal comes last, after these settings are in
        /// place.
        /// </summary>
        [DependsOn(401504)]
        public void SpreadMethodChanged()
        {
            SetSpreadMethodName();

            lock (this)
            {
                (Cashflow as cDevCashflow).CalculateHasManualSpreading();
                if (HasChildren.GetValue() && IsBeingEdited.GetValue())
                {
                    foreach (cbBase item in Children)
                    {
                        (item as cDevCashflowItem).SetProperties(this);
                    }
                }

                if (ParentElement as cDevCashflowItem != null && IsBeingEdited.GetValue())
                {
                    (ParentElement as cDevCashflowItem).SpreadMethod.SetValue(Interfaces.SpreadMethods.Different);
                }

                SetCalcSignal();
            }
        }

        /// <summary>
        /// Maps the method to its label, button text, ShowSpreadContent and ReadOnly. Manual is the
        /// only case that can make a row editable, and only for a leaf that shows controls and is
        /// not a header. Different leaves ReadOnly unchanged, and any other method, such as
        /// ByValue, Auto or None, takes the default branch and reads as Spread.
        /// </summary>
        public void SetSpreadMethodName()
        {
            lock (this)
            {
                SpreadMethodName.SetValue(SpreadMethod.GetValue().ToString());
                switch (SpreadMethod.GetValue())
                {
                    case SpreadMethods.Different:
                        ShowSpreadContent.SetValue(false);
                        SpreadButtonText.SetValue(
                            International.LocalisedWithComment("Mixed", "How costs are allocated by month"));
                        break;
                    case SpreadMethods.Manual:
                        ShowSpreadContent.SetValue(false);
                        if (!HasChildren.GetValue() && ShowControls.GetValue() && !IsHeader.GetValue())
                        {
                            ReadOnly.SetValue(false);
                        }
                        else
                        {
                            ReadOnly.SetValue(true);
                        }
                        SpreadButtonText.SetValue(
                            International.LocalisedWithComment("Manual", "How costs are allocated by month"));
                        break;
                    case SpreadMethods.Curve:
                        ShowSpreadContent.SetValue(true);
                        ReadOnly.SetValue(true);
                        SpreadButtonText.SetValue(string.Empty);
                        break;
                    case SpreadMethods.ByPercent:
                        ShowSpreadContent.SetValue(false);
                        ReadOnly.SetValue(true);
                        SpreadButtonText.SetValue(
                            International.LocalisedWithComment("By Percent", "How costs are allocated by month"));
                        break;
                    default:
                        ShowSpreadContent.SetValue(false);
                        ReadOnly.SetValue(true);
                        SpreadButtonText.SetValue(
                            International.LocalisedWithComment("Spread", "How costs are allocated by month"));
                        break;
                }
            }
        }

        /// <summary>
        /// Rows with the spread column hidden, total rows and rows without controls return false
        /// without visiting their children. Otherwise the result is true if this row or any
        /// descendant uses Manual; once true, the || short-circuit skips the remaining children's
        /// checks.
        /// </summary>
        public bool HasManualSpreading()
        {
            if (!SpreadVisible.GetValue() || IsTotalItem.GetValue() || !ShowControls.GetValue())
            {
                return false;
            }
            bool result = SpreadMethod.GetValue() == Interfaces.SpreadMethods.Manual;
            foreach (cDevCashflowItem c in Children)
            {
                result = result || c.HasManualSpreading();
            }
            return result;
        }

        /// <summary>
        /// The from date is computed before the to date because ComputeFromDate may raise
        /// SpreadingToMonth, which ComputeToDate then reads.
        /// </summary>
        public void UpdateUnitProps()
        {
            SetSpreadMethodName();
            ComputeFromDate();
            ComputeToDate();
        }

        /// <summary>
        /// Recomputes a leaf row: regenerates column values for Curve or ByPercent, then derives
        /// Total, the forecast balance, the earliest and last non-zero dates and the earlier/later
        /// totals. Items with children stop after base.Recalculate.
        /// </summary>
        public override void Recalculate()
        {
            base.Recalculate();

            if (HasChildren)
            {
                return;
            }
            SetSpreadMethodName();

            // Columns are zeroed when the cashflow has no start date or when the start comes after
            // the end. fromDate and toDate hold the values read here, before the Compute calls
            // below fill in missing ones.
            bool resetZeros = false;
            DateTime? startDate = (Cashflow as cDevCashflow).StartDate.GetValue();
            DateTime? fromDate = FromDate.GetValue();
            DateTime? toDate = ToDate.GetValue();

            if (startDate == null)
            {
                resetZeros = true;
            }
            else
            {
                try
                {
                    if (fromDate == null)
                    {
                        ComputeFromDate();
                    }
                    if (toDate == null)
                    {
                        ComputeToDate();
                    }

                    // A comparison between nullable dates is false when either is null, so a
                    // missing date does not cause a reset at this point.
                    if (fromDate > toDate)
                    {
                        resetZeros = true;
                    }
                }
                catch (Exception ex)
                {
                    ex.Writeline();
                }
            }

            if (!resetZeros)
            {
                // Only Curve and ByPercent rewrite the columns; Manual and other methods keep the
                // values already in them.
                switch (SpreadMethod.GetValue())
                {
                    case SpreadMethods.Curve:
                        spreadByCurve(startDate.Value);
                        break;
                    case SpreadMethods.ByPercent:
                        spreadByPercent(startDate.Value);
                        break;
                }
            }

            if (resetZeros)
            {
                ResetToZeros();
            }

            // Sums the columns while recording the first and last column with a non-zero value;
            // columns [0, 0, 5, 0, 7] give a Total of 12 with indexes 2 and 4.
            decimal localTotal = 0;
            int minNonZeroIndex = int.MaxValue;
            int maxNonZeroIndex = int.MinValue;
            const decimal overflowBound = 39614081257132168796771975168m;

            for (int i = 0; i < Count; i++)
            {
                decimal localValue = this[i].Value.GetValue();

                // Don't waste time doing anything
                if (localValue == Decimal.Zero)
                {
                    continue;
                }

                if (minNonZeroIndex > i)
                {
                    minNonZeroIndex = i;
                }
                if (maxNonZeroIndex < i)
                {
                    maxNonZeroIndex = i;
                }

                // Don't waste time calculating overflows.
                if (localTotal > overflowBound || localValue > overflowBound || localTotal < -overflowBound || localValue < -overflowBound)
                {
                    // Returning here skips Total, the dates and the earlier/later totals, leaving
                    // their previous values in place.
                    return;
                }

                localTotal += localValue;
            }
            Total.SetValue(localTotal);

            CalculateBalanceToForecast();

            // Column i stands for the month i months after the cashflow start, so with the example
            // above the earliest date is the start plus two months and the last date the start
            // plus four; an all-zero row clears both.
            if (startDate != null && minNonZeroIndex < int.MaxValue)
            {
                EarliestDateValue.SetValue(startDate.Value.AddMonths(minNonZeroIndex));
            }
            else
            {
                EarliestDateValue.SetValue(null);
            }

            if (startDate != null && maxNonZeroIndex > int.MinValue)
            {
                LastDateValue.SetValue(startDate.Value.AddMonths(maxNonZeroIndex));
            }
            else
            {
                LastDateValue.SetValue(null);
            }

            CalculateEarlierAndLaterTotals();
        }

        /// <summary>
        /// Takes the earliest non-null EarliestDateValue among the children. When no child has one,
        /// the current value is left as it is rather than cleared, and the appraisal is not
        /// updated.
        /// </summary>
        [DependsOn(401002, 401045)] // Earliest date changed
        public void SetEarliestDateValueParent()
        {
            DateTime min = DateTime.MaxValue;

            foreach (cDevCashflowItem c in Children)
            {
                DateTime? current = c.EarliestDateValue.GetValue();
                if (current != null && min > current.Value)
                {
                    min = current.Value;
                }
            }

            if (min != DateTime.MaxValue)
            {
                EarliestDateValue.SetValue(min);
                (Cashflow as cDevCashflow).UpdateAppraisal();
            }
        }

        /// <summary>
        /// Mirror of SetEarliestDateValueParent: the latest child LastDateValue, left unchanged
        /// when no child has one.
        /// </summary>
        [DependsOn(401002, 401042)] // Last date changed
        public void SetLatestDateValueParent()
        {
            DateTime max = DateTime.MinValue;

            foreach (cDevCashflowItem c in Children)
            {
                DateTime? current = c.LastDateValue.GetValue();
                if (current != null && max < current.Value)
                {
                    max = current.Value;
                }
            }

            if (max != DateTime.MinValue)
            {
                LastDateValue.SetValue(max);
                (Cashflow as cDevCashflow).UpdateAppraisal();
            }
        }

        //-----------------------------------------------------------------------------------
        private bool canSpread()
        {
            // Fills in missing dates on demand and reports whether both ends of the spread are
            // known afterwards.
            if (FromDate.GetValue() == null)
            {
                ComputeFromDate();
            }

            if (ToDate.GetValue() == null)
            {
                ComputeToDate();
            }

            return (FromDate.GetValue() != null && ToDate.GetValue() != null);
        }

        //-----------------------------------------------------------------------------------
        private void spreadByPercent(DateTime startDate)
        {
            // Starts from zero columns and refreshes the date labels of this row's and its
            // parent's percentage rows before placing anything; a zero budget leaves every column
            // at zero.
            ResetToZeros();

            SpreadingByPercentageFromMonthChanged();
            if(this.ParentElement is cDevCashflowItem)
            {
                (this.ParentElement as cDevCashflowItem).SpreadingByPercentageFromMonthChanged();    
                
            }
            if (BudgetValue.GetValue() == 0)
            {
                return;
            }

            // Each non-zero row adds its share of the budget to a single column, and rows landing
            // on the same column add up. With a budget of 1000, a 0.25 row at FromMonth 2 and a
            // 0.75 row whose milestone has Months 6 put 250 in column 2 and 750 in column 5.
            foreach (cDevCashflowItemPercentage spreadingByPercentage in Percentages)
            {
                if (spreadingByPercentage.Percentage.GetValue() == Decimal.Zero)
                {
                    continue;
                }

                // FromMonth is zero-based and clamped at 0; a milestone, when present, overrides
                // it.
                int index = Math.Max(0, spreadingByPercentage.FromMonth.GetValue());
                cMilestone milestone = spreadingByPercentage.GetMilestone();
                if (milestone != null)
                {
                    if (milestone.Months.GetValue() == null)
                    {
                        // Not calculated yet.
                        (Cashflow as cDevCashflow).Appraisal.DevCashflow.Milestones.ComputeDatesAndMonths();
                    }
                    // Months is one-based, hence the minus one; if Months is still null after the
                    // milestones are computed, the null result becomes index 0.
                    index = (milestone.Months.GetValue() - 1) ?? default(int);
                }
                // Shares whose index falls outside the row's columns are not placed anywhere.
                if (Count > index && index >= 0)
                {
                    this[index].Value.SetValue(this[index].Value.GetValue()
                                                + (spreadingByPercentage.Percentage.GetValue()
                                                    * BudgetValue.GetValue()
                                                    ).GetValueOrDefault()
                                                );
                }
            }
        }

        //-----------------------------------------------------------------------------------
        private int spreadByCurve_getMonth(SpreadingDateOptions option, int month, cMilestone milestone, int spreadMonth)
        {
            // Turns a from/to setting into a zero-based column index. Event uses the milestone's
            // Months minus one, keeping the passed month when the milestone or its months are
            // missing; Month uses the one-based spreadMonth minus one; Date and other options keep
            // the passed FromMonth or ToMonth. The result is clamped to the columns: with 24
            // columns, spreadMonth 30 gives 23 and a negative month gives 0.
            switch (option)
            {
                case SpreadingDateOptions.Event:
                    if (milestone != null && milestone.Months.GetValue() != null)
                    {
                        month = milestone.Months.GetValue().Value - 1;
                    }
                    break;
                case SpreadingDateOptions.Month:
                    month = spreadMonth - 1;
                    break;
            }
            if (month < 0)
            {
                return 0;
            }
            if (month >= this.Count())
            {
                return Math.Max(0, this.Count() - 1);
            }

            return month;
        }

        //-----------------------------------------------------------------------------------
        private void spreadByCurve(DateTime startDate)
        {
            // Zeroes the columns first, so a missing date or curve, or an exception, leaves the
            // row at zero or partly filled.
            ResetToZeros();
            try
            {
                if (!canSpread())
                {
                    return;
                }

                int fromIndex = spreadByCurve_getMonth(
                    SpreadingFromOption.GetValue(),
                    FromMonth.GetValue(),
                    SpreadingFromMilestone.GetValue(),
                    SpreadingFromMonth.GetValue()
                    );

                int toIndex = spreadByCurve_getMonth(
                    SpreadingToOption.GetValue(),
                    ToMonth.GetValue(),
                    SpreadingToMilestone.GetValue(),
                    SpreadingToMonth.GetValue());

                ICurve curve = CurrentCurve.GetValue();
                if (curve == null)
                {
                    return;
                }

                // fromIndex and toIndex are both inclusive, so columns 2 to 5 give four spread
                // months.
                int spreadDevelopmentMonths = toIndex - fromIndex + 1;

                // The S-Curve weights month i of n by sin(pi·i/(n+1)), which is positive across
                // the range and peaks in the middle; every other curve goes through the Bezier
                // branch.
                if (curve.cName.Trim() == "S-Curve")
                {
                    int i = 0;
                    decimal sum = 0;
                    // One weight slot per column, zero outside the from-to range.
                    decimal[] floatingAmounts = new decimal[Count];
                    decimal realised = 0;
                    for (int c = 0; c < Count; c++)
                    {
                        if (c >= fromIndex && c <= toIndex)
                        {
                            i++;
                            decimal value = (decimal)Math.Sin(Math.PI / (1 + spreadDevelopmentMonths) * i);
                            sum += value;
                            floatingAmounts[c] = value;
                        }
                        else
                        {
                            floatingAmounts[c] = 0m;
                        }
                    }
                    // Each column gets the floor of its weight times budget over the weight sum,
                    // and whatever the floors drop is added to the toIndex column, so the columns
                    // add up to the budget. For n = 3 and a budget of 1000 the weights 0.7071, 1
                    // and 0.7071 give 292, 414 and 292, and the last column gets 2 more, ending at
                    // 294.
                    if (sum != 0)
                    {
                        for (int m = 0; m < Count; m++)
                        {
                            cbColumn item = this[m];

                            if (floatingAmounts.Length >= m)
                            {
                                decimal unrounded = floatingAmounts[m] * BudgetValue.GetValue().GetValueOrDefault() / sum;
                                decimal rounded = Math.Floor(unrounded);
                                realised += rounded;
                                item.Value.SetValue(rounded);
                            }
                        }
                    }
                    // When the range is empty the sum is zero, no column is written above, and the
                    // whole budget lands in the toIndex column.
                    if (Count > toIndex && toIndex >= 0)
                    {
                        this[toIndex].Value.SetValue(this[toIndex].Value.GetValue() + BudgetValue.GetValue().GetValueOrDefault() - realised);
                    }
                }
                else
                {
                    // The curve's points, sorted by X, are interleaved as x,y pairs and sampled
                    // into one point per spread month; as read here resultArray holds x,y pairs,
                    // and only the y values are kept as weights.
                    BezierCurve b = new BezierCurve();
                    // http://www.google.de/url?sa=t&rct=j&q=bezier%20curve%20asc&source=web&cd=9&ved=0CGgQFjAI&url=http%3A%2F%2Fwww.researchgate.net%2Fpublication%2F237180480_Parametric_Curve_Implementation_For_The_Bezier_Curve_Theory_Using_ASC_AutoLISP%2Ffile%2F5046351cf360a1fb9e.pdf&ei=kaUiU6yBBIGUywOtgYLIAg&usg=AFQjCNH9a_oGqgQ-1ZEEzzEzaTPXapnN9Q&bvm=bv.62578216,d.ZG4&cad=rja
                    double[] inputValues = curve.Points
                        .OrderBy(pp => pp.X)
                        .Select(pp => pp.X)
                        .ToArray();
                    double[] inputValues2 = curve.Points
                        .OrderBy(pp => pp.X)
                        .Select(pp => pp.Y)
                        .ToArray();

                    double[] inputPoints = new double[inputValues.Length * 2];
                    for (int i = 0; i < inputValues.Length; i++)
                    {
                        inputPoints[2 * i] = inputValues[i];
                        inputPoints[2 * i + 1] = inputValues2[i];
                    }
                    double[] resultArray = new double[spreadDevelopmentMonths * 2];
                    b.Bezier2D(inputPoints, (int)spreadDevelopmentMonths, resultArray);

                    double[] onlyYValues = new double[(int)spreadDevelopmentMonths];
                    for (int i = 0; i < (int)spreadDevelopmentMonths; i++)
                    {
                        onlyYValues[i] = resultArray[i * 2 + 1];
                    }

                    double[] outputValues = onlyYValues;
                    double sum = outputValues.Sum();
                    // value is the budget divided by the weight sum, so multiplying a weight by it
                    // turns the weight into an amount.
                    double value = (double)Converter.Divide(BudgetValue.GetValue(), (decimal?)(decimal)sum).GetValueOrDefault();
                    int other = 0;

                    decimal realised = 0;
                    // Columns from fromIndex up to but not including toIndex get floored amounts,
                    // toIndex gets the rest of the budget, and all others are set to zero. Weights
                    // 1, 2 and 1 with a budget of 1000 give 250, 500 and a final 250, because the
                    // last sample's own weight is replaced by the remainder.
                    foreach (cbColumn c in this)
                    {
                        if (other >= fromIndex && other < toIndex)
                        {
                            decimal val = Math.Floor((decimal)(outputValues[other - fromIndex] * value));
                            realised += val;
                            c.Value.SetValue(val);
                        }
                        else if (other == toIndex)
                        {
                            c.Value.SetValue(BudgetValue.GetValue().GetValueOrDefault() - realised);
                        }
                        else
                        {
                            c.Value.SetValue(0);
                        }
                        other++;
                    }
                }

            }
            catch (ArgumentOutOfRangeException ex)
            {
                // Out-of-range errors are logged with the offending value and parameter name;
                // other exceptions are logged too, and neither is rethrown, so the row keeps
                // whatever was written before the failure.
                Converter.WriteToLog(() => ex.ToString());
                string.Format("{0} is out of range for {1}", (ex as ArgumentOutOfRangeException).ActualValue, ex.ParamName).Writeline();
                DebugOnlyBase.Break(ex);
            }
            catch (Exception ex)
            {
                DebugOnlyBase.Break();
                Converter.WriteToLog(() => ex.ToString());
            }
        }

        #region methods for section columns


        /// <summary>
        /// Resolves the milestone named by abbreviation in the appraisal's development cashflow;
        /// SpreadingFromMilestoneChanged does the reverse, writing the abbreviation back from the
        /// milestone.
        /// </summary>
        [DependsOn(401524)] // SpreadingFromMilestoneName
        public void CalculateFromMilestone()
        {
            cMilestone milestone = (Cashflow as cDevCashflow).Appraisal.DevCashflow.Milestones.Where(m => m.Abbreviation.GetValue() == SpreadingFromMilestoneName.GetValue()).GetFirst();
            SpreadingFromMilestone.SetValue(milestone);
        }

        /// <summary>
        /// Same lookup for the end milestone, paired with SpreadingToMilestoneChanged.
        /// </summary>
        [DependsOn(401533)] // SpreadingToMilestoneName
        public void CalculateToMilestone()
        {
            cMilestone milestone = (Cashflow as cDevCashflow).Appraisal.DevCashflow.Milestones.Where(m => m.Abbreviation.GetValue() == SpreadingToMilestoneName.GetValue()).GetFirst();
            SpreadingToMilestone.SetValue(milestone);
        }
        #endregion

        /// <summary>
        /// Its DependsOn list covers the spreading inputs, budget and percentages. Children are
        /// spread first, outside this row's lock. An edited parent then copies its settings to each
        /// child, a leaf requests a calculation through SetCalcSignal, and an edited row turns its
        /// parent into Different and clears the parent's from/to options, milestones and dates,
        /// leaving the months alone.
        /// </summary>
        [DependsOn(401504)] // SpreadMethod
        [DependsOn(401506)] // FromMonth
        [DependsOn(401507)] // ToMonth
        [DependsOn(401523)] // SpreadingFromMilestone
        [DependsOn(401532)] // SpreadingToMilestone
        [DependsOn(401519)] // SpreadingFromOption
        [DependsOn(401528)] // SpreadingToOption
        [DependsOn(401502)] // CurrentCurve
        [DependsOn(401546)] // NotifySpread
        [DependsOn(401021)] // Budget
        [DependsOn(401536)] // Percentages
        public void Spread()
        {

            foreach (cbBase b in Children)
            {
                (b as cDevCashflowItem).Spread();
            }
            lock (this)
            {
                if (HasChildren.GetValue() && IsBeingEdited.GetValue())
                {

                    lock (Children)
                    {
                        foreach (cbBase item in Children)
                        {
                            (item as cDevCashflowItem).SetProperties(this);
                        }
                    }
                }
                else if (!HasChildren.GetValue())
                {
                    SetCalcSignal();
                }

                // ParentElement may be the parent item itself or the Children collection that
                // holds this row; in the second case the collection's own ParentElement is the
                // item.
                cDevCashflowItem parent = null;
                if (ParentElement as cDevCashflowItem != null)
                {
                    parent = ParentElement as cDevCashflowItem;
                }
                else if (ParentElement as ThreadSafeCollection<cbBase> != null)
                {
                    parent = (ParentElement as ThreadSafeCollection<cbBase>).ParentElement as cDevCashflowItem;
                }

                if (parent != null && IsBeingEdited.GetValue())
                {
                    parent.SpreadMethod.SetValue(Interfaces.SpreadMethods.Different);
                    parent.SpreadingFromOption.SetValue(Interfaces.SpreadingDateOptions.None);
                    parent.SpreadingFromMilestone.SetValue(null);
                    parent.SpreadingFromDate.SetValue(null);

                    parent.SpreadingToOption.SetValue(Interfaces.SpreadingDateOptions.None);
                    parent.SpreadingToMilestone.SetValue(null);
                    parent.SpreadingToDate.SetValue(null);
                }
            }
        }

        /// <summary>
        /// Keeps the one-based months ordered, then derives FromDate and FromMonth for a leaf and
        /// lets its parent recompute its earliest date.
        /// </summary>
        [DependsOn(401519)] // SpreadingFromOption
        [DependsOn(401523)] // SpreadingFromMilestone
        [DependsOn(401525)] // SpreadingFromMonth 
        [DependsOn(401526)] // SpreadingFromDate
        public void ComputeFromDate()
        {
            // A negative start month becomes 0, and the end month is raised to match a larger
            // start month.
            if (SpreadingFromMonth.GetValue() < 0)
            {
                SpreadingFromMonth.SetValue(0);
            }
            if (SpreadingToMonth.GetValue() < SpreadingFromMonth.GetValue())
            {
                SpreadingToMonth.SetValue(SpreadingFromMonth.GetValue());
            }

            // An edited parent only passes its settings to its children and returns; a parent that
            // is not being edited falls through both branches and changes nothing.
            if (HasChildren.GetValue() && IsBeingEdited.GetValue())
            {
                foreach (cbBase child in Children)
                {
                    (child as cDevCashflowItem).SetProperties(this);
                }

                return;
            }
            if (!HasChildren.GetValue())
            {
                bool resetValues = false;
                if(!((Cashflow as cDevCashflow).StartDate.GetValue().HasValue))
                {
                    resetValues = true;
                }
                else
                {
                    // For Date and Event, FromMonth is the count MonthsDifferenceStrict gives from
                    // the start to the chosen date. For Month, SpreadingFromMonth 3 gives a
                    // FromDate two months after the start and FromMonth 2.
                    DateTime start = (Cashflow as cDevCashflow).StartDate.GetValue().Value;

                    switch (SpreadingFromOption.GetValue())
                    {
                        case SpreadingDateOptions.Date:
                            if(!(SpreadingFromDate.GetValue().HasValue))
                            {
                                resetValues = true;
                                break;
                            }
                            FromDate.SetValue(SpreadingFromDate.GetValue());
                            FromMonth.SetValue(start.MonthsDifferenceStrict(SpreadingFromDate.GetValue().Value));
                            break;
                        case SpreadingDateOptions.Event:
                            DateTime? milestoneDate = null;
                            if (SpreadingFromMilestone.GetValue() != null)
                            {
                                milestoneDate = SpreadingFromMilestone.GetValue().Date.GetValue();
                            }
                            if (milestoneDate == null)
                            {
                                resetValues = true;
                                break;
                            }
                            FromDate.SetValue(milestoneDate);
                            FromMonth.SetValue(start.MonthsDifferenceStrict(milestoneDate.Value));
                            break;
                        case SpreadingDateOptions.Month:
                            FromDate.SetValue(start.AddMonths(SpreadingFromMonth.GetValue() - 1));
                            FromMonth.SetValue(SpreadingFromMonth.GetValue()-1);
                            break;
                        default:
                            resetValues = true;
                            break;
                    }
                }

                // Any missing input, whether no start date, no chosen date, a milestone without a
                // date or an unrecognised option, clears FromDate and sets FromMonth to 0.
                if(resetValues)
                {
                    FromDate.SetValue(null);
                    FromMonth.SetValue(0);
                }



               // The parent then recomputes its FromDate as the earliest of its children's.
               if (ParentElement is cDevCashflowItem)
                    {
                        (ParentElement as cDevCashflowItem).UpdateFromDate();
                    }
            }
        }

        /// <summary>
        /// Counterpart of ComputeFromDate for the end of the spread, with the parent taking the
        /// latest child ToDate.
        /// </summary>
        [DependsOn(401528)] // SpreadingToOption
        [DependsOn(401532)] // SpreadingToMilestone
        [DependsOn(401534)] // SpreadingToMonth
        [DependsOn(401535)] // SpreadingToDate
        public void ComputeToDate()
        {
            // When the end month is below the start month it is raised, and this call returns
            // without deriving ToDate or ToMonth.
            if(SpreadingToMonth.GetValue() < SpreadingFromMonth.GetValue())
            {
                SpreadingToMonth.SetValue(SpreadingFromMonth.GetValue());
                return;
            }

            // An edited parent copies its settings to each child and then returns, skipping the
            // leaf logic below.
            if (HasChildren.GetValue() && IsBeingEdited.GetValue())
            {
                foreach (cDevCashflowItem child in Children)
                {
                    child.SetProperties(this);
                    FromDate.SetValue(child.FromDate);
                    ToDate.SetValue(child.ToDate);                    
                }

                return;
            }
            if (!HasChildren.GetValue())
            {
                bool resetValues = false;                
                if(!((Cashflow as cDevCashflow).StartDate.GetValue().HasValue))
                {
                    resetValues = true;
                }
                else
                {
                    DateTime start = (Cashflow as cDevCashflow).StartDate.GetValue().Value;

                    switch (SpreadingToOption.GetValue())
                    {
                        case SpreadingDateOptions.Date:
                            if(!(SpreadingToDate.GetValue().HasValue))
                            {
                                resetValues = true;
                                break;
                            }
                            ToMonth.SetValue(start.MonthsDifferenceStrict(SpreadingToDate.GetValue().Value));
                            ToDate.SetValue(SpreadingToDate.GetValue());
                            break;
                        case SpreadingDateOptions.Event:
                            DateTime? milestoneToDate = null;
                            if (SpreadingToMilestone.GetValue() != null)
                            {
                                milestoneToDate = SpreadingToMilestone.GetValue().Date.GetValue();
                            }
                            if (milestoneToDate == null)
                            {
                                resetValues = true;
                                break;
                            }
                            ToMonth.SetValue(start.MonthsDifferenceStrict(milestoneToDate.Value));
                            ToDate.SetValue(milestoneToDate);
                            break;
                        // SpreadingToMonth 12 gives ToMonth 11 and a ToDate eleven months after
                        // the start.
                        case SpreadingDateOptions.Month:
                            ToDate.SetValue(start.AddMonths(SpreadingToMonth.GetValue() - 1));
                            ToMonth.SetValue(SpreadingToMonth.GetValue()-1);
                            break;
                        default:
                            resetValues = true;
                            break;
                    }
                }

                if (resetValues)
                {
                    ToMonth.SetValue(0);
                    ToDate.SetValue(null);
                }

               if (ParentElement is cDevCashflowItem)
                    {
                        (ParentElement as cDevCashflowItem).UpdateToDate();
                    }


            }            
        }

        /// <summary>
        /// Post-order walk: every child has its dates before this item computes its own, and the
        /// from date is computed before the to date.
        /// </summary>
        public void ComputeDates()
        {
            foreach (cbBase child in Children)
            {
                (child as cDevCashflowItem).ComputeDates();
            }
            ComputeFromDate();
            ComputeToDate();
        }

        /// <summary>
        /// Earliest non-null child FromDate; unlike SetEarliestDateValueParent, the value becomes
        /// null when no child has a date.
        /// </summary>
        public void UpdateFromDate()
        {
            DateTime min = DateTime.MaxValue;
            foreach (cDevCashflowItem child in Children)
            {
                if (child.FromDate.GetValue() != null && min > child.FromDate.GetValue().Value)
                {
                    min = child.FromDate.GetValue().Value;
                }
            }
            if (min != DateTime.MaxValue)
            {
                FromDate.SetValue(min);
            }
            else
            {
                FromDate.SetValue(null);
            }
        }

        /// <summary>
        /// Latest non-null child ToDate, null when no child has one.
        /// </summary>
        public void UpdateToDate()
        {
            DateTime max = DateTime.MinValue;
            foreach (cDevCashflowItem child in Children)
            {
                if (child.ToDate.GetValue() != null && max < child.ToDate.GetValue().Value)
                {
                    max = child.ToDate.GetValue().Value;
                }
            }
            if (max != DateTime.MinValue)
            {
                ToDate.SetValue(max);
            }
            else
            {
                ToDate.SetValue(null);
            }
        }
        //-----------------------------------------------------------------------------------
        [DependsOn(401021)] // Budget
        [DependsOn(401510)] // Total
        public void CalculateBalanceToForecast()
        {
            // Forecast is the budget left to spend: budget 1000 with a total of 800 gives 200, and
            // a total of 1200 gives -200; a missing budget counts as zero.
            ForecastValue.SetValue((decimal)-1 * (Total.GetValue() - BudgetValue.GetValue().GetValueOrDefault()));
        }

        [DependsOn(401512)] // ShowControls
        [DependsOn(401511)] // IsTotalItem
        public void ShowControlsChanged()
        {
            // Hiding the controls also drops the spread method to None; total rows stay read-only
            // whatever ShowControls says, because IsTotalItem is checked last.
            if (ShowControls.GetValue() == false)
            {
                SpreadMethod.SetValue(Interfaces.SpreadMethods.None);
            }
            ReadOnly.SetValue(!ShowControls.GetValue());

            if (IsTotalItem.GetValue())
            {
                ReadOnly.SetValue(true);
            }
        }

        /// <summary>
        /// Calculate the totals for earlier, and later columns based
        /// If users have scrolled the columns - set the opacity
        /// of columns in fading column to 0.5
        /// </summary>
        [DependsOn(401030)] // EarlierTotalValue
        [DependsOn(401510)] // Total
        [DependsOn(401516)] // ColumnsActualWidth
        [DependsOn(401514)] // ColumnsHorizontalScrollOffset
        [DependsOn(401515)] // ColumnsTotalWidth
        public void CalculateEarlierAndLaterTotals()
        {
            // When the configured month limit is positive and exceeded, trailing columns are
            // popped until the count fits, and the method returns without computing totals in this
            // call.
            if (cAppraisalSharedProperies.Configuration.MaxDevelopmentMonths > 0 && Count > cAppraisalSharedProperies.Configuration.MaxDevelopmentMonths)
            {
                DebugOnlyBase.Break("Too many columns");
                while (Count > cAppraisalSharedProperies.Configuration.MaxDevelopmentMonths)
                {
                    PopWithoutNotify();
                }
                return;
            }
            // A column counts as earlier when at least half of it lies left of the scroll offset,
            // and as later when its left edge is within one column width of the window's right end
            // (offset plus visible width plus 2). With 100-wide columns, scroll 250 and visible
            // width 300, columns 0 to 2 are earlier, 3 and 4 visible, and column 5 (at 500, past
            // 452) later. Columns outside the window get opacity 0.5, visible ones 1.
            decimal sentinelTotal = 0;
            decimal otherTotal = 0;
            double scrollOffset = ColumnsHorizontalScrollOffset.GetValue();
            double otherTotalWidth = scrollOffset + ColumnsActualWidth.GetValue() + 2;
            double currentOffset = 0;

            for (int i = 0; i < Count; i++)
            {
                cbColumn column = this[i];

                if (currentOffset <= (scrollOffset - column.Width.GetValue() / 2) * 1)
                {
                    sentinelTotal += column.Value.GetValue();
                    column.Opacity.SetValue(0.5d);
                }
                else if (currentOffset >= (otherTotalWidth - column.Width.GetValue()) * 1)
                {
                    otherTotal += column.Value.GetValue();
                    column.Opacity.SetValue(0.5d);
                }
                else
                {
                    column.Opacity.SetValue(1d);
                }
                currentOffset += column.Width.GetValue();
            }
            // Both totals are written even when zero, and the appraisal is told to update
            // afterwards.
            EarlierTotalValue.SetValue(sentinelTotal);
            LaterTotalValue.SetValue(otherTotal);
            (Cashflow as cDevCashflow).UpdateAppraisal();
        }

        /// <summary>
        /// Same recursion as SetColumnVisibilities: this row and every descendant raise the
        /// cashflow's column-width signal.
        /// </summary>
        public void UpdateColumnsVisibility()
        {
            ColumnsWidthChanged();
            foreach (ProValCashflow.cLightCashflowItemInfo child in Children)
            {
                (child as cDevCashflowItem).UpdateColumnsVisibility();
            }
        }

        /// <summary>
        /// Only raises the cashflow's column-width signal; the width work itself belongs to
        /// cDevCashflow.
        /// </summary>
        [DependsOn(401516)] // ColumnsActualWidth
        [DependsOn(401515)] // ColumnsTotalWidth
        public void ColumnsWidthChanged()
        {
            (Cashflow as cDevCashflow).SetUpdateColumnWidthsSignal();
        }

        public void SetColumnVisibilities()
        {
            ColumnsWidthChanged();
            foreach (ProValCashflow.cLightCashflowItemInfo child in Children)
            {
                (child as cDevCashflowItem).SetColumnVisibilities();
            }
        }

        #region Percentages and their methods

        /// <summary>
        /// Follows the AddPercentageItem flag but acts only while this row is being edited.
        /// </summary>
        [DependsOn(401537)] // AddPercentageItem
        public void AddingPercentageItem()
        {
            AddingPercentageItem(IsBeingEdited.GetValue());
        }

        /// <summary>
        /// The new row takes the unallocated share, 1 minus the existing rows: after 0.3 and 0.5 it
        /// gets 0.2. When the rows already add up to exactly 1, the last row is halved and the new
        /// row takes the other half, so 0.6 and 0.4 become 0.6, 0.2 and 0.2.
        /// </summary>
        public void AddingPercentageItem(bool execute)
        {
            if (!execute)
            {
                return;
            }

            decimal percentage = 1;

            foreach (cDevCashflowItemPercentage spreading in Percentages)
            {
                percentage -= spreading.Percentage.GetValue();
            }

            if (percentage == Decimal.Zero)
            {
                cDevCashflowItemPercentage spreading = Percentages.LastOrDefault();
                if (spreading == null)
                {
                    return;
                }
                percentage = spreading.Percentage.GetValue() / 2;
                spreading.Percentage.SetValue(percentage);
            }

            cDevCashflowItemPercentage newSpreadingByPercentage = new cDevCashflowItemPercentage(this, 6637);
            newSpreadingByPercentage.Percentage.SetValue(percentage);

            Percentages.Add(newSpreadingByPercentage);

            // Each child receives rows until it has as many as this row; a child's new rows take
            // shares computed from that child's own rows, not copies of this row's values.
            if (HasChildren.GetValue())
            {
                foreach (cDevCashflowItem c in Children)
                {
                    while (c.Percentages.Count < Percentages.Count)
                    {
                        c.AddingPercentageItem(execute);
                    }
                }
            }
        }

        /// <summary>
        /// Only sets each row's Delete flag; removal is left to the methods that follow Delete,
        /// such as DeletingPercentageItem and SpreadingByPercentageDeleteChanged.
        /// </summary>
        private void DeleteAllPercentages()
        {
            foreach (cDevCashflowItemPercentage p in Percentages)
            {
                p.Delete.SetValue(true);
            }
        }

        /// <summary>
        /// Removes only the first row flagged for deletion per call, after flagging the row at the
        /// same index in each child. If rows 0 and 2 are flagged, only row 0 goes now and the old
        /// row 2 moves to index 1.
        /// </summary>
        [DependsOn(401536, 6642)] // Percentages, DeleteChanged
        public void DeletingPercentageItem()
        {
            for (int i = 0; i < Percentages.Count; i++)
            {
                if (Percentages[i].Delete.GetValue())
                {
                    if (HasChildren.GetValue())
                    {
                        foreach (cDevCashflowItem c in Children)
                        {
                            if (c.Percentages.Count > i)
                            {
                                c.Percentages[i].Delete.SetValue(true);
                            }
                        }
                    }

                    Percentages.RemoveAt(i);

                    return;
                }
            }
        }


        /// <summary>
        /// Pre-order walk that refreshes milestone-based percentage months and labels for this row
        /// and all descendants.
        /// </summary>
        public void UpdateDates()
        {
            SpreadingByPercentageFromMilestoneChanged();

            foreach (cDevCashflowItem child in Children)
            {
                child.UpdateDates();
            }
        }

        /// <summary>
        /// For rows tied to a milestone whose months are known, FromMonth becomes the one-based
        /// Months minus one and Date the milestone date formatted as month and year; other rows are
        /// left untouched.
        /// </summary>
        [DependsOn(6639)] // SpreadingByPercentageMilestone
        public void SpreadingByPercentageFromMilestoneChanged()
        {
            foreach (cDevCashflowItemPercentage p in Percentages)
            {
                cMilestone milestone = p.GetMilestone();
                if (milestone != null)
                {
                    if (milestone.Months.GetValue() != null)
                    {
                        p.FromMonth.SetValue(milestone.Months.GetValue().Value - 1);
                        p.Date.SetValue(milestone.Date.GetValue().HasValue ? milestone.Date.GetValue().Value.ToString("MMM yyyy") : null);
                    }
                }
            }
        }

        /// <summary>
        /// Date labels follow the zero-based FromMonth: 0 shows the start month, 2 the month two
        /// later. Without a cashflow start date every label is cleared.
        /// </summary>
        [DependsOn(6641)] // SpreadingByPercentageFromMonth
        public void SpreadingByPercentageFromMonthChanged()
        {
            foreach (cDevCashflowItemPercentage p in Percentages)
            {
                DateTime? start = (Cashflow as cDevCashflow).StartDate.GetValue();
                int month = p.FromMonth.GetValue();

                if (start != null)
                {
                    p.Date.SetValue(string.Format("{0:MMM yyyy}", start.Value.AddMonths(month)));
                }
                else
                {
                    p.Date.SetValue(null);
                }
            }
        }

        /// <summary>
        /// Removes every flagged row at once, iterating over a copy so removal does not disturb the
        /// loop; unlike DeletingPercentageItem it does not touch the children.
        /// </summary>
        [DependsOn(6642)] // SpreadingByPercentageDelete
        public void SpreadingByPercentageDeleteChanged()
        {
            foreach (cDevCashflowItemPercentage item in Percentages.ToList())
            {
                if (item.Delete.GetValue())
                {
                    Percentages.Remove(item);
                }
            }
        }

        /// <summary>
        /// For a parent, only the row being edited acts: when it has percentage rows it copies its
        /// settings through SetProperties into children that already have some, then returns. A
        /// leaf with a cashflow start date requests a calculation; without one, ResetMe wipes its
        /// whole spreading setup and sets the method back to Manual. Errors are logged before
        /// CalculationException.Throw.
        /// </summary>
        [DependsOn(401536)] // Percentages
        [DependsOn(6639)] // SpreadingByPercentageMilestone
        [DependsOn(6641)] // SpreadingByPercentageFromMonth
        [DependsOn(6638)] // SpreadingByPercentageMilestoneToBudgetLineItem
        [DependsOn(6623)] // SpreadingByPercentageBudgetLineItem
        public void CalculatePercentages()
        {
            lock (this)
            {
                try
                {
                    if (HasChildren.GetValue())
                    {
                        if (!IsBeingEdited.GetValue())
                        {
                            return;
                        }

                        for (int i = 0; i < Percentages.Count; i++)
                        {
                            foreach (cDevCashflowItem c in Children)
                            {
                                if (c.Percentages.Count > i)
                                {
                                    c.SetProperties(this);
                                }
                            }
                        }

                        return;
                    }
                    else
                    {
                        bool resetMe = false;
                        if(!((Cashflow as cDevCashflow).StartDate.GetValue().HasValue))
                        {
                            resetMe = true;
                        }
                        else
                        {                            
                            SetCalcSignal();
                        }

                        if(resetMe)
                        {
                            ResetMe();
                        }
                    }
                }
                catch (Exception ex)
                {
                    DebugOnlyBase.Break(ex);
                    Converter.WriteToLog(() => ex.ToString());
                    CalculationException.Throw();
                }
            }
        }


    
        #endregion


        /// <summary>
        /// Calls the base ResetMe directly, bypassing the override below, so only what the base
        /// reset clears is reset and the spreading settings stay.
        /// </summary>
        protected void ResetToZeros()
        {
            base.ResetMe();
        }


        /// <summary>
        /// Full reset: zeroes the columns, flags every percentage row for deletion, clears curve,
        /// milestones and dates, sets months to 0 and both options to Date, and finally sets the
        /// method to Manual.
        /// </summary>
        protected override void ResetMe()
        {
            ResetToZeros();  
             

            lock (this)
            {
               
                DeleteAllPercentages();
                CurrentCurve.SetValue(null);
                CurrentCurveName.SetValue(null);
                this.SpreadingFromDate.SetValue(null);
                this.SpreadingFromMilestone.SetValue(null);
                this.SpreadingFromMilestoneName.SetValue(null);
                this.SpreadingFromMonth.SetValue(0);
                this.SpreadingFromOption.SetValue(Interfaces.SpreadingDateOptions.Date);
                this.SpreadingToDate.SetValue(null);
                this.SpreadingToMilestone.SetValue(null);
                this.SpreadingToMilestoneName.SetValue(null);
                this.SpreadingToMonth.SetValue(0);
                this.SpreadingToOption.SetValue(Interfaces.SpreadingDateOptions.Date);

                SpreadMethod.SetValue(Interfaces.SpreadMethods.Manual);
            }
        }

        public override void Reset()
        {
            base.Reset();
        }

        #region From and To Milestone
        /// <summary>
        /// Keeps the serialised abbreviation in step with the chosen milestone; a null milestone
        /// clears the name.
        /// </summary>
        [DependsOn(401523)] // SpreadingFromMilestone
        public void SpreadingFromMilestoneChanged()
        {
            if (SpreadingFromMilestone.GetValue() == null)
            {
                SpreadingFromMilestoneName.SetValue(null);
            }
            else
            {
                SpreadingFromMilestoneName.SetValue(SpreadingFromMilestone.GetValue().Abbreviation.GetValue());
            }
        }

        /// <summary>
        /// Same for the end milestone.
        /// </summary>
        [DependsOn(401532)] // SpreadingToMilestone
        public void SpreadingToMilestoneChanged()
        {
            if (SpreadingToMilestone.GetValue() == null)
            {
                SpreadingToMilestoneName.SetValue(null);
            }
            else
            {
                SpreadingToMilestoneName.SetValue(SpreadingToMilestone.GetValue().Abbreviation.GetValue());
            }
        }
        #endregion

        #region Curves
        /// <summary>
        /// Keeps CurrentCurveName equal to the curve's cName; a null curve clears the name.
        /// </summary>
        [DependsOn(401502)] // CurrentCurve
        public void CurrentCurveChanged()
        {         
            if (CurrentCurve.GetValue() == null)
            {
                CurrentCurveName.SetValue(null);
            }
            else
            {
                CurrentCurveName.SetValue(CurrentCurve.GetValue().cName);
            }
        }

        /// <summary>
        /// Reverse direction: an empty name clears the curve, and an unknown name also leaves it
        /// null because FirstOrDefault finds nothing in the cashflow's Curves. Setting either side
        /// settles, since a found curve's cName equals the name.
        /// </summary>
        [DependsOn(401503)] // CurrentCurveName
        public void CurrentCurveNameChanged()
        {
            if(string.IsNullOrEmpty(CurrentCurveName.GetValue()))
            {
                CurrentCurve.SetValue(null);
                return;
            }

            ICurve localCurve = (Cashflow as cDevCashflow).Curves.FirstOrDefault(c => c.cName == CurrentCurveName.GetValue());

            CurrentCurve.SetValue(localCurve);
        }


        #endregion

        #region Serialisation

        /// <summary>
        /// When serialising develompent costings sections, only serialise columns that have their Month number set.
        /// </summary>
        /// <returns></returns>
        private IEnumerable<cDevCashflowItemColumn> GetAllValidColumnsInOrder()
        {
            // Have to do this because if an Amanda user launches a sheared appraisal, imports an old appraisal, saves it,
            // then launches a Landscape user w/ the same appraisal, the cDevCostSectionItem.Columns have moved around from 
            // sharding, and we have to get them back into order or else we can't tell which ones are out of position, for
            // filling out with empties (Since if we're at the POCOCalc stage right now, there is in fact no longer any type discrimination
            // between 
            var list = this.Where(c => c is cDevCashflowItemColumn && !c.IsDisposed).ToList();

            // Only undisposed cDevCashflowItemColumn instances are considered, ordered by Month
            // with null months sorted as 0. They are yielded lazily, skipping any beyond the
            // configured limit when that limit is positive and any without a Month: months 3, 1,
            // null and 2 with a limit of 2 yield the columns for 1 and 2.
            var ordered = list.OrderBy(c => (c as cDevCashflowItemColumn).Month?.GetValue() ?? 0);            

            foreach (cDevCashflowItemColumn c in ordered)
            {
                if (cAppraisalSharedProperies.Configuration.MaxDevelopmentMonths > 0 && c.Month > cAppraisalSharedProperies.Configuration.MaxDevelopmentMonths)
                {
                    continue;
                }

                if (c.Month != null)
                {
                    yield return c;
                }
            }
        }

        /// <summary>
        /// Writes this row's columns as one collection element, each under its type name; only
        /// columns from GetAllValidColumnsInOrder are written, in month order.
        /// </summary>
        protected override void Serialize(DRABETRO_XmlWriter writer)
        {
            // Code common to cDevCostSectionItem Serialize(), and base class SaveCashFlowItems().   9-12-11
            writer.WriteStartElement(ThreadSafeCollection<cbColumn>._CollectionItemsTag);

            foreach (cDevCashflowItemColumn col in GetAllValidColumnsInOrder())
            {
                col.Serialize(writer, col.GetType().Name);
            }

            writer.WriteEndElement();
        }


        protected override void SortProperties(List<PropertyInfo> before, List<PropertyInfo> after)
        {
            // Columns MUST be loaded before children, so that when the Total event handlers magically fire before an actual 'Total' value
            // is loaded... they can at least find somewhere to put what will become the child items totals.
            PropertyInfo children = before.FirstOrDefault(p => p.Name == "Children");
            // When no property named Children is found, both lists are left unchanged and
            // DebugOnlyBase.Break is called.
            if (children != null)
            {
                before.Remove(children);
                after.Add(children);
            }
            else
            {
                DebugOnlyBase.Break();
            }
        }
        #endregion

        /// <summary>
        /// Undo is not recorded for this item: the override only writes a log line.
        /// </summary>
        public override void AddUndoAction(System.Reflection.PropertyInfo prop, object oldValue, object newValue)
        {
            Converter.WriteToLog(() => "add undo");
        }
    }
}

#pragma warning restore 1591
#pragma warning restore 0108
