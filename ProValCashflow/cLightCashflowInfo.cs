/*
 * Models a cashflow grid as a collection of item rows split into frozen top rows, scrolling main
 * rows and frozen bottom rows, plus left and right column header collections built from visibility
 * flags. The handler registered in the constructor reruns PlaceItems whenever the collection
 * changes, so the three partitions follow changes to the contents, and Dispose removes that
 * handler. After deserialization, and whenever one of four visibility flags changes, the header
 * collections are rebuilt from scratch and announced through RecalcDependents. The flags are
 * AnswerLight values keyed by the Props enum and excluded from XML and JSON serialization.
 */
using System;
using System.Linq;
using DRABETRO.BL;
using DRABETRO.BL.Core;
using System.Windows;
using System.Windows.Media;
using System.Xml.Serialization;
using System.Reflection;
using SelleRia;
using System.Collections.Specialized;
using Newtonsoft.Json;

namespace ProValCashflow
{
    public class cLightCashflowInfo : cLightCashflowItemInfos
    {
        #region Constructors

        /// <summary>
        /// Subscribes to its own CollectionChanged so that any add, remove or reset repartitions
        /// the rows, and presets the horizontal scroll group to the text "Cashflow".
        /// </summary>
        public cLightCashflowInfo(ICalculator parent, PropertyInfo parentProperty, int propID)
            : base(parent, parentProperty, propID)
        {
            CollectionChanged += LightCashflowInfo_CollectionChanged;
            ScrollGroupHorizontal.SetValue("Cashflow");
        }

        #endregion //Constructors

        #region Properties

        /// <summary>
        /// MySelf is 400000 and each later member is one higher, so ItemsTop is 400001, ItemsBottom
        /// 400002 and ContextMenuVisible 400033. The PropID and DependsOn attributes use these
        /// numbers, so inserting or reordering members shifts every ID after that point.
        /// </summary>
        public enum Props
        {
            MySelf = 400000,
            ItemsTop,
            ItemsBottom,
            ItemsMain,
            SeparationLineColor,
            VerticalSeparationLineThickness,
            HorizontalSeparationLineThickness,
            HorizontalScrollPosition,
            HorizontalExtentWidth,
            TopFrozenRows,
            BottomFrozenRows,
            IsReadOnly,
            IsTopFrozenLineSeparatorVisible,
            IsBottomFrozenLineSeparatorVisible,
            BodyWidth,
            LeftColumnHeaders,
            MainColumnHeaders,
            RightColumnHeaders,
            HeaderVisible,
            SpreadVisible,
            IsIncomeVisible,
            IsCashVisible,
            BudgetVisible,
            LatestEstimateVisible,
            SpentVisible,
            ForecastVisible,
            RetentionVisible,
            EarlierTotalVisible,
            LaterTotalVisible,
            LastDateVisible,
            AutoHideColumns,
            ScrollGroupHorizontal,
            AreThereHiddenColumns,
            ContextMenuVisible
        }

        /// <summary>
        /// Every AnswerLight and collection property here carries its Props value and is excluded
        /// from both XML and JSON serialization, so deserialization does not restore the header
        /// collections and AfterDeserialize rebuilds them.
        /// </summary>
        [XmlIgnore, JsonIgnore, PropID((int)Props.IsReadOnly)]
        public AnswerLight<bool> IsReadOnly { get; internal set; }

        [XmlIgnore, JsonIgnore, PropID((int)Props.SeparationLineColor)]
        public AnswerLight<Brush> SeparationLineColor { get; internal set; }

        [XmlIgnore, JsonIgnore, PropID((int)Props.VerticalSeparationLineThickness)]
        public AnswerLight<Thickness> VerticalSeparationLineThickness { get; internal set; }

        [XmlIgnore, JsonIgnore, PropID((int)Props.HorizontalSeparationLineThickness)]
        public AnswerLight<Thickness> HorizontalSeparationLineThickness { get; internal set; }

        [XmlIgnore, JsonIgnore, PropID((int)Props.IsTopFrozenLineSeparatorVisible)]
        public AnswerLight<bool> IsTopFrozenLineSeparatorVisible { get; internal set; }

        [XmlIgnore, JsonIgnore, PropID((int)Props.IsBottomFrozenLineSeparatorVisible)]
        public AnswerLight<bool> IsBottomFrozenLineSeparatorVisible { get; internal set; }

        [XmlIgnore, JsonIgnore, PropID((int)Props.HorizontalScrollPosition)]
        public AnswerLight<double> HorizontalScrollPosition { get; internal set; }

        [XmlIgnore, JsonIgnore, PropID((int)Props.HorizontalExtentWidth)]
        public AnswerLight<double> HorizontalExtentWidth { get; internal set; }

        /// <summary>
        /// Number of leading rows that PlaceItems puts into ItemsTop; it is read again on every
        /// pass.
        /// </summary>
        [XmlIgnore, JsonIgnore, PropID((int)Props.TopFrozenRows)]
        public AnswerLight<int> TopFrozenRows { get; internal set; }

        /// <summary>
        /// Number of trailing rows that PlaceItems puts into ItemsBottom, counted back from the end
        /// of the whole collection.
        /// </summary>
        [XmlIgnore, JsonIgnore, PropID((int)Props.BottomFrozenRows)]
        public AnswerLight<int> BottomFrozenRows { get; internal set; }

        /// <summary>
        /// ItemsTop, ItemsMain and ItemsBottom hold the items of this collection as partitioned by
        /// PlaceItems; they are cleared and refilled on each pass, so edits made directly to them
        /// are overwritten by the next collection change.
        /// </summary>
        [XmlIgnore, JsonIgnore, PropID((int)Props.ItemsTop)]
        public cLightCashflowItemInfos ItemsTop { get; internal set; }

        [XmlIgnore, JsonIgnore, PropID((int)Props.ItemsMain)]
        public cLightCashflowItemInfos ItemsMain { get; internal set; }

        [XmlIgnore, JsonIgnore, PropID((int)Props.ItemsBottom)]
        public cLightCashflowItemInfos ItemsBottom { get; internal set; }

        [XmlIgnore, JsonIgnore, PropID((int)Props.LeftColumnHeaders)]
        public cLightCashflowColumnHeaderInfos LeftColumnHeaders { get; internal set; }

        /// <summary>
        /// Unlike the left and right header collections, this one has a public setter and is not
        /// built by LoadLeftAndRightHeaders.
        /// </summary>
        [XmlIgnore, JsonIgnore, PropID((int)Props.MainColumnHeaders)]
        public cLightCashflowColumnHeaderInfos MainColumnHeaders { get; set; }

        [XmlIgnore, JsonIgnore, PropID((int)Props.RightColumnHeaders)]
        public cLightCashflowColumnHeaderInfos RightColumnHeaders { get; internal set; }

        /// <summary>
        /// HeaderVisible is bound to the Description header, which is always created; the flags
        /// below it decide, when LoadLeftAndRightHeaders runs, whether a header for that column
        /// exists at all.
        /// </summary>
        [XmlIgnore, JsonIgnore, PropID((int)Props.HeaderVisible)]
        public AnswerLight<bool> HeaderVisible { get; internal set; }
        [XmlIgnore, JsonIgnore, PropID((int)Props.SpreadVisible)]
        public AnswerLight<bool> SpreadVisible { get; internal set; }
        [XmlIgnore, JsonIgnore, PropID((int)Props.IsIncomeVisible)]
        public AnswerLight<bool> IsIncomeVisible { get; internal set; }
        [XmlIgnore, JsonIgnore, PropID((int)Props.IsCashVisible)]
        public AnswerLight<bool> IsCashVisible { get; internal set; }
        [XmlIgnore, JsonIgnore, PropID((int)Props.BudgetVisible)]
        public AnswerLight<bool> BudgetVisible { get; internal set; }
        [XmlIgnore, JsonIgnore, PropID((int)Props.LatestEstimateVisible)]
        public AnswerLight<bool> LatestEstimateVisible { get; internal set; }
        [XmlIgnore, JsonIgnore, PropID((int)Props.SpentVisible)]
        public AnswerLight<bool> SpentVisible { get; internal set; }
        [XmlIgnore, JsonIgnore, PropID((int)Props.ForecastVisible)]
        public AnswerLight<bool> ForecastVisible { get; internal set; }
        [XmlIgnore, JsonIgnore, PropID((int)Props.RetentionVisible)]
        public AnswerLight<bool> RetentionVisible { get; internal set; }
        [XmlIgnore, JsonIgnore, PropID((int)Props.EarlierTotalVisible)]
        public AnswerLight<bool> EarlierTotalVisible { get; internal set; }
        [XmlIgnore, JsonIgnore, PropID((int)Props.LaterTotalVisible)]
        public AnswerLight<bool> LaterTotalVisible { get; internal set; }
        [XmlIgnore, JsonIgnore, PropID((int)Props.LastDateVisible)]
        public AnswerLight<bool> LastDateVisible { get; internal set; }
        [XmlIgnore, JsonIgnore, PropID((int)Props.AutoHideColumns)]
        public AnswerLight<bool> AutoHideColumns { get; internal set; }

        [XmlIgnore, JsonIgnore, PropID((int)Props.BodyWidth)]
        public AnswerLight<double> BodyWidth { get; internal set; }

        [XmlIgnore, JsonIgnore, PropID((int)Props.ScrollGroupHorizontal)]
        public AnswerLight<String> ScrollGroupHorizontal { get; internal set; }

        [XmlIgnore, JsonIgnore, PropID((int)Props.AreThereHiddenColumns)]
        public AnswerLight<bool> AreThereHiddenColumns { get; internal set; }

        [XmlIgnore, JsonIgnore, PropID((int)Props.ContextMenuVisible)]
        public AnswerLight<bool> ContextMenuVisible { get; internal set; }

        /// <summary>
        /// Plain bool with no PropID attribute, unlike the surrounding properties.
        /// </summary>
        [XmlIgnore, JsonIgnore]
        public bool IsSettingAutomaticVisibilities { get; set; }
                
        #endregion //Properties

        #region Methods

        /// <summary>
        /// Splits the items in order: the first TopFrozenRows go to ItemsTop, the last
        /// BottomFrozenRows go to ItemsBottom and the rest go to ItemsMain. With 10 items, 2 top
        /// and 3 bottom, items 0–1 go top, 2–6 go main (cnt &lt; 7) and 7–9 go bottom. The top test
        /// runs first, so overlapping counts favour the top: with 4 items, 3 top and 3 bottom,
        /// items 0–2 go top, item 3 goes bottom and main stays empty. With both counts zero, every
        /// item goes to main.
        /// </summary>
        public void PlaceItems()
        {
            // cnt is the position of the current item in the whole collection, while
            // ItemsTop.Count tracks how many top rows have been taken so far.
            int cnt = 0;
            // Clearing first makes every call a full rebuild, so repeated calls from
            // CollectionChanged never duplicate rows.
            ItemsTop.Clear();
            ItemsMain.Clear();
            ItemsBottom.Clear();

            foreach (cLightCashflowItemInfo item in this)
            {
                if (ItemsTop.Count < TopFrozenRows.GetValue())
                    ItemsTop.Add(item);
                else if (cnt < Count - BottomFrozenRows.GetValue())
                    ItemsMain.Add(item);
                else
                    ItemsBottom.Add(item);

                cnt++;
            }
        }

        /// <summary>
        /// Runs on every change to this collection and repartitions all items, not only the changed
        /// ones.
        /// </summary>
        void LightCashflowInfo_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            PlaceItems();
        }
        #endregion //Methods

        #region Virtual & Overriden methods

        public virtual void SetCalcSignal()
        {
        }
        #endregion //Virtual & Overriden methods

        #region Static methods and properties
        /// <summary>
        /// Static, so the value is shared by every instance.
        /// </summary>
        public static bool ShowBorders = false;
        #endregion //Static methods and properties

        #region Events

        #endregion //Events

        #region TreeOfKnowledgeMethods

        /// <summary>
        /// Headers are not serialized, so they are rebuilt from the current visibility flags once
        /// deserialization has finished.
        /// </summary>
        public override void AfterDeserialize()
        {
            LoadLeftAndRightHeaders();
        }

        /// <summary>
        /// Builds new left and right header collections on every call instead of editing the
        /// existing ones. The left side always starts with Description (width 170), then adds
        /// Spread (60) and the other columns (80 each) in a fixed order, but only those whose flag
        /// reads true at that moment. The right side holds at most Later Total and Latest Date.
        /// With only SpreadVisible and BudgetVisible true, the left headers are Description, Spread
        /// and Budget, 310 wide in total.
        /// </summary>
        public virtual void LoadLeftAndRightHeaders()
        {
            cLightCashflowColumnHeaderInfos leftHeaders;
            leftHeaders = new cLightCashflowColumnHeaderInfos(this, null, (int)Props.LeftColumnHeaders);
            
            cLightCashflowColumnHeaderInfo header;
            
            // Every header here is created with the same ID, 403000, and a null parent property.
            header = new cLightCashflowColumnHeaderInfo(leftHeaders, null, 403000);
            header.Value.SetValue( International.LocalisedWithComment("Description", "Development Cashflow headers"));
            header.Width.SetValue(170);
            // Each header's Visible value is tied to its flag through BindOneWay before the header
            // is added.
            HeaderVisible.Value.BindOneWay(() => header.Visible.Value.Value);
            leftHeaders.Add(header);
            
            // A flag that is false when this runs leaves no header at all, so turning it on later
            // only adds the column once this method runs again.
            if (SpreadVisible.GetValue())
            {
                header = new cLightCashflowColumnHeaderInfo(leftHeaders, null, 403000);
                header.Value.SetValue(International.LocalisedWithComment("Spread", "Development Cashflow headers"));
                header.Width.SetValue(60);
                SpreadVisible.Value.BindOneWay(() => header.Visible.Value.Value);
                leftHeaders.Add(header);
            }

            if (IsIncomeVisible.GetValue())
            {
                header = new cLightCashflowColumnHeaderInfo(leftHeaders, null, 403000);
                header.Value.SetValue(International.LocalisedWithComment("Is Income?", "Development Cashflow headers"));
                header.Width.SetValue(80);
                IsIncomeVisible.Value.BindOneWay(() => header.Visible.Value.Value);
                leftHeaders.Add(header);
            }

            if (IsCashVisible.GetValue())
            {
                header = new cLightCashflowColumnHeaderInfo(leftHeaders, null, 403000);
                header.Value.SetValue(International.LocalisedWithComment("Is Cash?", "Development Cashflow headers"));
                header.Width.SetValue(80);
                IsCashVisible.Value.BindOneWay(() => header.Visible.Value.Value);
                leftHeaders.Add(header);
            }

            if (BudgetVisible.GetValue())
            {
                header = new cLightCashflowColumnHeaderInfo(leftHeaders, null, 403000);
                header.Value.SetValue(International.LocalisedWithComment("Budget", "Development Cashflow headers"));
                header.Width.SetValue(80);
                BudgetVisible.Value.BindOneWay(() => header.Visible.Value.Value);
                leftHeaders.Add(header);
            }

            if (LatestEstimateVisible.GetValue())
            {
                header = new cLightCashflowColumnHeaderInfo(leftHeaders, null, 403000);
                header.Value.SetValue(International.LocalisedWithComment("Latest Estimate", "Development Cashflow headers"));
                header.Width.SetValue(80);
                LatestEstimateVisible.Value.BindOneWay(() => header.Visible.Value.Value);
                leftHeaders.Add(header);
            }

            if (SpentVisible.GetValue())
            {
                header = new cLightCashflowColumnHeaderInfo(leftHeaders, null, 403000);
                header.Value.SetValue("Spent");
                header.Width.SetValue(80);
                SpentVisible.Value.BindOneWay(() => header.Visible.Value.Value);
                leftHeaders.Add(header);
            }

            if (ForecastVisible.GetValue())
            {
                header = new cLightCashflowColumnHeaderInfo(leftHeaders, null, 403000);
                header.Value.SetValue(International.LocalisedWithComment("Balance To Forecast", "Development Cashflow headers"));
                header.Width.SetValue(80);
                ForecastVisible.Value.BindOneWay(() => header.Visible.Value.Value);
                leftHeaders.Add(header);
            }

            if (RetentionVisible.GetValue())
            {
                header = new cLightCashflowColumnHeaderInfo(leftHeaders, null, 403000);
                header.Value.SetValue("Retention");
                header.Width.SetValue(80);
                RetentionVisible.Value.BindOneWay(() => header.Visible.Value.Value);
                leftHeaders.Add(header);
            }

            if (EarlierTotalVisible.GetValue())
            {
                header = new cLightCashflowColumnHeaderInfo(leftHeaders, null, 403000);
                header.Value.SetValue(International.LocalisedWithComment("Earlier Total", "Development Cashflow headers"));
                header.Width.SetValue(80);
                EarlierTotalVisible.Value.BindOneWay(() => header.Visible.Value.Value);
                leftHeaders.Add(header);
            }

            // The collection is assigned before RecalcDependents is called with the property name,
            // so anything reacting to that call sees the new headers.
            LeftColumnHeaders = leftHeaders;
            RecalcDependents("LeftColumnHeaders");

            // The right side starts empty and stays empty if both of its flags are false.
            cLightCashflowColumnHeaderInfos rightHeaders = new cLightCashflowColumnHeaderInfos(this, null, (int)Props.RightColumnHeaders);

            if (LaterTotalVisible.GetValue())
            {
                header = new cLightCashflowColumnHeaderInfo(rightHeaders, null, 403000);
                header.Value.SetValue(International.LocalisedWithComment("Later Total", "Development Cashflow headers"));
                header.Width.SetValue(80);
                LaterTotalVisible.Value.BindOneWay(() => header.Visible.Value.Value);
                rightHeaders.Add(header);
            }

            if (LastDateVisible.GetValue())
            {
                header = new cLightCashflowColumnHeaderInfo(rightHeaders, null, 403000);
                header.Value.SetValue(International.LocalisedWithComment("Latest Date", "Development Cashflow headers"));
                header.Width.SetValue(80);
                LastDateVisible.Value.BindOneWay(() => header.Visible.Value.Value);
                rightHeaders.Add(header);
            }

            RightColumnHeaders = rightHeaders;
            RecalcDependents("RightColumnHeaders");
        }

        /// <summary>
        /// Marked DependsOn with the EarlierTotalVisible prop ID. It pushes the flag to every item,
        /// then rebuilds both header collections so the column appears or disappears. Of the
        /// visibility flags, only this one and the Forecast, LaterTotal and LastDate flags have
        /// such handlers in this class.
        /// </summary>
        [DependsOn((int)Props.EarlierTotalVisible)]
        public void EarlierTotalVisibleChanged()
        {
            foreach (var item in this)
            {
                item.SetEarlierTotalVisibility(EarlierTotalVisible);
            }
            LoadLeftAndRightHeaders();
        }

        /// <summary>
        /// Same pattern for the forecast column: each item is updated before the headers are
        /// rebuilt.
        /// </summary>
        [DependsOn((int)Props.ForecastVisible)]
        public void ForecastVisibleChanged()
        {
            foreach (cLightCashflowItemInfo item in this)
            {
                item.SetForecastVisibility(ForecastVisible);
            }
            LoadLeftAndRightHeaders();
        }

        /// <summary>
        /// Same pattern for the later-total column, whose header sits in the right-hand collection.
        /// </summary>
        [DependsOn((int)Props.LaterTotalVisible)]
        public void LaterTotalVisibleChanged()
        {
            foreach (var item in this)
            {
                item.SetLaterTotalVisibility(LaterTotalVisible);
            }
            LoadLeftAndRightHeaders();
        }

        /// <summary>
        /// Same pattern for the last-date column, also on the right-hand side.
        /// </summary>
        [DependsOn((int)Props.LastDateVisible)]
        public void LastDateVisibleChanged()
        {
            foreach (var item in this)
            {
                item.SetLastDateVisibility(LastDateVisible);
            }
            LoadLeftAndRightHeaders();
        }

        /// <summary>
        /// Asks each item to recalculate itself, in collection order; nothing is combined across
        /// items at this level.
        /// </summary>
        public virtual void Recalculate()
        {
            foreach (cLightCashflowItemInfo item in this)
            {
                item.Recalculate();
            }
        }

        /// <summary>
        /// Removes the CollectionChanged handler before base disposal, so a disposed object stops
        /// repartitioning rows on later collection changes.
        /// </summary>
        public override void Dispose()
        {
            CollectionChanged -= LightCashflowInfo_CollectionChanged;
            base.Dispose();
        }

        #endregion //TreeOfKnowledgeMethods        
    }
}
