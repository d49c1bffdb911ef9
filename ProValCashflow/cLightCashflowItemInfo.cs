/*
 * Models one row of a light cashflow. The row is itself a thread-safe collection of
 * cLightCashflowColumnInfo cells, carries header, total and visibility answers tagged with PropID
 * values, and can own child rows in Children to form a drill-down tree. On initialisation the row
 * finds its owning cLightCashflowInfo by climbing the parent chain, and child changes and cell
 * changes are reported to it through SetCalcSignal. Recalculate walks the tree bottom-up and, for
 * rows with TotalizeChildren set, overwrites each cell and the five summary values with the sums
 * over the children. The visibility setters and Reset also recurse through Children, while the
 * spreading members throw until a derived row overrides them.
 */
using Interfaces;
using LandscapeHelper;
using Newtonsoft.Json;
using DRABETRO.BL.Core;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Xml.Serialization;
using static ProValCashflow.cLightCashflowColumnInfo;
using static ProValCashflow.cLightCashflowItemInfo;

namespace ProValCashflow
{
    /// <summary>
    /// Information about a cashflow
    /// </summary>
    public abstract class cLightCashflowItemInfo : ThreadSafeCollection<cLightCashflowColumnInfo>, ISpreadable, ICashflowItem
    {
        #region Props enum

        /// <summary>
        ///Any new properties should be added to the end of this enum and assigned a new number 
        ///The corresponding properties should be decorated with PropID(ENUM_VALUE_GOES_HERE) to enable them to be calced and dependancies made
        /// </summary>
        public enum Props
        {

            // Non calc props
            //
            MySelf = 401000,
            Cashflow = 401001,
            Children = 401002,
            HasChildren = 401003,
            DummyWidth = 401004, // used to widen first column by 1 pixel when it has children so the item border shows above and below the first column
            InitialDummyWidth = 401005,
            ReadOnly = 401006,
            IsVisible = 401007,
            IsContentVisible = 401008,
            HelpText = 401009,

            // Calc props
            // 
            HeaderValue = 401010,
            HeaderWidth = 401011,
            HeaderVisible = 401012,

            SpreadWidth = 401013,
            SpreadVisible = 401014,
            IsIncomeValue = 401015,
            IsIncomeWidth = 401016,
            IsIncomeVisible = 401017,
            IsCashValue = 401018,
            IsCashWidth = 401019,
            IsCashVisible = 401020,
            BudgetValue = 401021,
            BudgetWidth = 401022,
            BudgetVisible = 401023,
            LatestEstimateValue = 401024,
            LatestEstimateWidth = 401025,
            LatestEstimateVisible = 401026,
            SpentValue = 401027,
            SpentWidth = 401028,
            SpentVisible = 401029,
            ForecastValue = 401030,
            ForecastWidth = 401031,
            ForecastVisible = 401032,
            RetentionValue = 401033,
            RetentionWidth = 401034,
            RetentionVisible = 401035,
            EarlierTotalValue = 401036,
            EarlierTotalWidth = 401037,
            EarlierTotalVisible = 401038,
            LaterTotalValue = 401039,
            LaterTotalWidth = 401040,
            LaterTotalVisible = 401041,
            LastDateValue = 401042,
            LastDateWidth = 401043,
            LastDateVisible = 401044,
            EarliestDateValue = 401045,

            // From the instance
            ID = 401046
        }

        #endregion

        #region "Proterties"

        /// <summary>
        /// Owning cashflow, found in PrepareInitialisation. SetCalcSignal does nothing while it is
        /// null.
        /// </summary>
        [JsonIgnore]
        [XmlIgnore]
        public cLightCashflowInfo Cashflow
        {
            get;
            set;
        }

        #endregion

        #region "Constructors"

        public cLightCashflowItemInfo(ICalculator parent, PropertyInfo parentProperty, int propID)
                                                                : base(parent,
                                                                    parentProperty,
                                                                    propID)
        {
            // Content starts visible. The subscription relies on Children already existing after
            // the base constructor, and Dispose removes it again.
            IsContentVisible.SetValue(true);

            Children.CollectionChanged += Children_CollectionChanged;
        }

        #endregion

        #region Private methods



        /// <summary>
        /// Looks for the cashflow at the parent and then up to four ParentElement steps above it,
        /// so a row can sit at most five levels below its cashflow. Example: a child row whose
        /// parent is a row placed directly in the cashflow finds it on the second check. If no
        /// level matches, it calls DebugOnlyBase.Break and then throws ArgumentException.
        /// </summary>
        protected override void PrepareInitialisation(ICalculator parent)
        {
            Cashflow = parent as cLightCashflowInfo;

            if (Cashflow == null)
            {
                Cashflow = ((ICalculatorBase)parent).ParentElement as cLightCashflowInfo;

                if (Cashflow == null)
                {
                    Cashflow = ((ICalculatorBase)(((ICalculatorBase)parent).ParentElement)).ParentElement as cLightCashflowInfo;

                    if (Cashflow == null)
                    {
                        Cashflow = ((ICalculatorBase)(((ICalculatorBase)(((ICalculatorBase)parent).ParentElement)).ParentElement)).ParentElement as cLightCashflowInfo;

                        if (Cashflow == null)
                        {

                            Cashflow = ((ICalculatorBase)(((ICalculatorBase)(((ICalculatorBase)(((ICalculatorBase)parent).ParentElement)).ParentElement)).ParentElement)).ParentElement as cLightCashflowInfo;

                            if (Cashflow == null)
                            {

                                DebugOnlyBase.Break();

                                throw new ArgumentException(@"I expected ""parent"" to be a LightCashflow.");
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region "ISpreadable implementation"

        /// <summary>
        /// Each ISpreadable member throws NotImplementedException here, so a derived row that is
        /// spread must override every member it uses.
        /// </summary>
        public virtual SpreadMethods GetSpreadMethod()
        {
            throw new NotImplementedException("GetSpreadMethod");
        }

        public virtual ICurve GetCurrentCurve()
        {
            throw new NotImplementedException("GetCurrentCurve");
        }

        public virtual IEnumerable<ICurve> GetCurves()
        {
            throw new NotImplementedException("GetCurves");
        }

        public virtual SpreadingDateOptions GetSpreadingFromOption()
        {
            throw new NotImplementedException("GetSpreadingFromOption");
        }

        public virtual SpreadingDateOptions GetSpreadingToOption()
        {
            throw new NotImplementedException("GetSpreadingToOption");
        }

        #endregion

        #region "Properties"

        /// <summary>
        /// ID carries a PropID and is written to JSON and XML, while Id is excluded from both.
        /// </summary>
        [PropID((int)Props.ID)]
        public AnswerLight<Guid> ID
        {
            get;
            set;
        }

        [JsonIgnore]
        [XmlIgnore]
        public int Id
        {
            get;
            set;
        }

        /// <summary>
        /// When false, this row's cells and summary values are not derived from its children.
        /// Recalculate still recalculates the children themselves.
        /// </summary>
        [JsonIgnore]
        [XmlIgnore]
        public bool TotalizeChildren
        {
            get;
            set;
        }


        #endregion

        #region Calculated properties

        [JsonIgnore]
        [XmlIgnore]
        public Thickness BorderThickness
        {
            get;
            set;
        }


        [PropID((int)Props.HeaderValue)]
        public AnswerLight<string> HeaderValue
        {
            get;
            internal set;
        }

        [XmlIgnore]
        [JsonIgnore]
        [PropID((int)Props.HeaderWidth)]
        public AnswerLight<double> HeaderWidth
        {
            get;
            internal set;
        }

        [JsonIgnore]
        [XmlIgnore]
        [PropID((int)Props.HeaderVisible)]
        public AnswerLight<bool> HeaderVisible
        {
            get;
            internal set;
        }

        [XmlIgnore]
        [JsonIgnore]
        [PropID((int)Props.DummyWidth)]
        public AnswerLight<double> DummyWidth
        {
            get;
            internal set;
        }

        [XmlIgnore]
        [JsonIgnore]
        [PropID((int)Props.InitialDummyWidth)]
        public AnswerLight<double> InitialDummyWidth
        {
            get;
            internal set;
        }

        [XmlIgnore]
        [JsonIgnore]
        [PropID((int)Props.SpreadWidth)]
        public AnswerLight<double> SpreadWidth
        {
            get;
            internal set;
        }

        [XmlIgnore]
        [JsonIgnore]
        [PropID((int)Props.SpreadVisible)]
        public AnswerLight<bool> SpreadVisible
        {
            get;
            internal set;
        }

        [PropID((int)Props.IsIncomeValue)]
        public AnswerLight<bool> IsIncomeValue
        {
            get;
            internal set;
        }

        [XmlIgnore]
        [JsonIgnore]
        [PropID((int)Props.IsIncomeWidth)]
        public AnswerLight<double> IsIncomeWidth
        {
            get;
            internal set;
        }

        [JsonIgnore]
        [XmlIgnore]
        [PropID((int)Props.IsIncomeVisible)]
        public AnswerLight<bool> IsIncomeVisible
        {
            get;
            internal set;
        }

        [PropID((int)Props.IsCashValue)]
        public AnswerLight<bool> IsCashValue
        {
            get;
            internal set;
        }

        [XmlIgnore]
        [JsonIgnore]
        [PropID((int)Props.IsCashWidth)]
        public AnswerLight<double> IsCashWidth
        {
            get;
            internal set;
        }

        [JsonIgnore]
        [XmlIgnore]
        [PropID((int)Props.IsCashVisible)]
        public AnswerLight<bool> IsCashVisible
        {
            get;
            internal set;
        }

        /// <summary>
        /// BudgetValue is the only nullable amount. GetBudget and the totals in Recalculate count a
        /// null budget as 0.
        /// </summary>
        [PropID((int)Props.BudgetValue)]
        public AnswerLight<decimal?> BudgetValue
        {
            get;
            internal set;
        }

        [XmlIgnore]
        [JsonIgnore]
        [PropID((int)Props.BudgetWidth)]
        public AnswerLight<double> BudgetWidth
        {
            get;
            internal set;
        }

        [JsonIgnore]
        [XmlIgnore]
        [PropID((int)Props.BudgetVisible)]
        public AnswerLight<bool> BudgetVisible
        {
            get;
            internal set;
        }

        [PropID((int)Props.LatestEstimateValue)]
        public AnswerLight<decimal> LatestEstimateValue
        {
            get;
            internal set;
        }

        [XmlIgnore]
        [JsonIgnore]
        [PropID((int)Props.LatestEstimateWidth)]
        public AnswerLight<double> LatestEstimateWidth
        {
            get;
            internal set;
        }

        [JsonIgnore]
        [XmlIgnore]
        [PropID((int)Props.LatestEstimateVisible)]
        public AnswerLight<bool> LatestEstimateVisible
        {
            get;
            internal set;
        }

        [PropID((int)Props.SpentValue)]
        public AnswerLight<decimal> SpentValue
        {
            get;
            internal set;
        }

        [XmlIgnore]
        [JsonIgnore]
        [PropID((int)Props.SpentWidth)]
        public AnswerLight<double> SpentWidth
        {
            get;
            internal set;
        }

        [JsonIgnore]
        [XmlIgnore]
        [PropID((int)Props.SpentVisible)]
        public AnswerLight<bool> SpentVisible
        {
            get;
            internal set;
        }

        [PropID((int)Props.ForecastValue)]
        public AnswerLight<decimal> ForecastValue
        {
            get;
            internal set;
        }

        [XmlIgnore]
        [JsonIgnore]
        [PropID((int)Props.ForecastWidth)]
        public AnswerLight<double> ForecastWidth
        {
            get;
            internal set;
        }

        [JsonIgnore]
        [XmlIgnore]
        [PropID((int)Props.ForecastVisible)]
        public AnswerLight<bool> ForecastVisible
        {
            get;
            internal set;
        }

        [PropID((int)Props.RetentionValue)]
        public AnswerLight<decimal> RetentionValue
        {
            get;
            internal set;
        }

        [XmlIgnore]
        [JsonIgnore]
        [PropID((int)Props.RetentionWidth)]
        public AnswerLight<double> RetentionWidth
        {
            get;
            internal set;
        }

        [JsonIgnore]
        [XmlIgnore]
        [PropID((int)Props.RetentionVisible)]
        public AnswerLight<bool> RetentionVisible
        {
            get;
            internal set;
        }

        /// <summary>
        /// Unlike the other value answers, the earlier and later totals are excluded from JSON and
        /// XML.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        [PropID((int)Props.EarlierTotalValue)]
        public AnswerLight<decimal> EarlierTotalValue
        {
            get;
            internal set;
        }

        [XmlIgnore]
        [JsonIgnore]
        [PropID((int)Props.EarlierTotalWidth)]
        public AnswerLight<double> EarlierTotalWidth
        {
            get;
            internal set;
        }
        [JsonIgnore]
        [XmlIgnore]
        [PropID((int)Props.EarlierTotalVisible)]
        public AnswerLight<bool> EarlierTotalVisible
        {
            get;
            internal set;
        }

        [XmlIgnore]
        [JsonIgnore]
        [PropID((int)Props.LaterTotalValue)]
        public AnswerLight<decimal> LaterTotalValue
        {
            get;
            internal set;
        }

        [XmlIgnore]
        [JsonIgnore]
        [PropID((int)Props.LaterTotalWidth)]
        public AnswerLight<double> LaterTotalWidth
        {
            get;
            internal set;
        }

        [JsonIgnore]
        [XmlIgnore]
        [PropID((int)Props.LaterTotalVisible)]
        public AnswerLight<bool> LaterTotalVisible
        {
            get;
            internal set;
        }

        [PropID((int)Props.EarliestDateValue)]
        public AnswerLight<DateTime?> EarliestDateValue
        {
            get;
            internal set;
        }

        [PropID((int)Props.LastDateValue)]
        public AnswerLight<DateTime?> LastDateValue
        {
            get;
            internal set;
        }

        [XmlIgnore]
        [JsonIgnore]
        [PropID((int)Props.LastDateWidth)]
        public AnswerLight<double> LastDateWidth
        {
            get;
            internal set;
        }

        [JsonIgnore]
        [XmlIgnore]
        [PropID((int)Props.LastDateVisible)]
        public AnswerLight<bool> LastDateVisible
        {
            get;
            internal set;
        }

        /// <summary>
        /// Children used to create drill-down tree
        /// </summary>
        /// 
        [PropID((int)Props.Children)]
        public virtual ThreadSafeCollection<cLightCashflowItemInfo> Children
        {
            get;
            set;
        }

        [XmlIgnore]
        [JsonIgnore]
        [PropID((int)Props.HasChildren)]
        public AnswerLight<bool> HasChildren
        {
            get;
            internal set;
        }


        [XmlIgnore]
        [JsonIgnore]
        [PropID((int)Props.IsVisible)]
        public AnswerLight<bool> IsVisible
        {
            get;
            internal set;
        }

        [XmlIgnore]
        [JsonIgnore]
        [PropID((int)Props.IsContentVisible)]
        public AnswerLight<bool> IsContentVisible
        {
            get;
            internal set;
        }

        [XmlIgnore]
        [JsonIgnore]
        [PropID((int)Props.ReadOnly)]
        public AnswerLight<bool> ReadOnly
        {
            get;
            internal set;
        }

        [XmlIgnore]
        [JsonIgnore]
        [PropID((int)Props.HelpText)]
        public AnswerLight<string> HelpText
        {
            get;
            internal set;
        }

        #endregion

        #region ICalculator overrides


        /// <summary>
        /// Recording undo is a no-op for this row unless a derived class overrides it.
        /// </summary>
        public virtual void AddUndoAction(PropertyInfo prop, object oldValue, object newValue)
        {

        }

        #endregion ICalculator overrides


        #region Calculation Methods

        /// <summary>
        /// Any change to Children recomputes HasChildren from the count, so removing the last child
        /// sets it to false. The row then asks the cashflow to recalculate.
        /// </summary>
        private void Children_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (Children.Count > 0)
            {
                HasChildren.SetValue(true);
            }
            else
            {
                HasChildren.SetValue(false);
            }

            SetCalcSignal();
        }

        /// <summary>
        /// Cells reach this through their Item, so both cell changes and child changes end up as a
        /// signal on the owning cashflow.
        /// </summary>
        public void SetCalcSignal()
        {
            if (Cashflow != null)
            {
                Cashflow.SetCalcSignal();
            }
        }

        /// <summary>
        /// The first attribute names Children, and each further one pairs Children with one of the
        /// summed value properties. The method sums nothing itself: a totalizing row with at least
        /// one child only raises the calculation signal, and the sums are produced by Recalculate.
        /// </summary>
        [DependsOn((int)Props.Children)]
        [DependsOn((int)Props.Children, (int)Props.BudgetValue)]
        [DependsOn((int)Props.Children, (int)Props.LatestEstimateValue)]
        [DependsOn((int)Props.Children, (int)Props.SpentValue)]
        [DependsOn((int)Props.Children, (int)Props.ForecastValue)]
        [DependsOn((int)Props.Children, (int)Props.RetentionValue)]
        public void CalculateTotals()
        {
            if (TotalizeChildren == false)
            {
                return;
            }

            if (Children == null || Children.Count==0)
            {
                return;
            }

            SetCalcSignal();
        }

        /// <summary>
        /// Works in post-order: every child is recalculated before this row reads its values, so
        /// totals over several levels are built up from the leaves. The recursion runs even when
        /// this row does not totalize. A row without children returns at once and keeps whatever
        /// values it holds.
        /// </summary>
        public virtual void Recalculate()
        {
            if (Children == null || Children.Count == 0)
                return;

            foreach(cLightCashflowItemInfo item in Children)
            {
                item.Recalculate();
            }

            if (TotalizeChildren == false)
                return;

            // The cells are totalled first, then the five summary values below.
            CalculateTotalizeChildrenSynch();



            Decimal budgetValue = 0;
            Decimal latestEstValue = 0;
            Decimal spentValue = 0;
            Decimal forecastValue = 0;
            Decimal retentionValue = 0;

            foreach (cLightCashflowItemInfo item in Children)
            {
                // A null budget on a child counts as 0. Example: child budgets of 100, null and 50
                // give a row budget of 150.
                budgetValue += item.BudgetValue.GetValue().GetValueOrDefault();
                latestEstValue += item.LatestEstimateValue.GetValue();
                spentValue += item.SpentValue.GetValue();
                forecastValue += item.ForecastValue.GetValue();
                retentionValue += item.RetentionValue.GetValue();
            }

            BudgetValue.SetValue(budgetValue);
            LatestEstimateValue.SetValue(latestEstValue);
            SpentValue.SetValue(spentValue);
            ForecastValue.SetValue(forecastValue);
            RetentionValue.SetValue(retentionValue);
        }

        /// <summary>
        /// Sums the children column by column into this row's cells, using this row's own cell
        /// count as the number of columns.
        /// </summary>
        void CalculateTotalizeChildrenSynch()
        {
            if (TotalizeChildren == false)
            {
                return;
            }

            if (Children == null)
            {
                return;
            }

            if (Children.Count == 0)
            {
                return;
            }

            try
            {
                for (Int32 i = 0; i < this.Count; i++)
                {
                    Decimal valueTotal = 0;

                    // The order of the children does not change the sum. Null children, children
                    // with fewer cells and null cells are skipped. Example: this row has 3 cells,
                    // child A holds 1, 2, 3 and child B holds 10, 20, so the totals become 11, 22
                    // and 3.
                    for (Int32 j = Children.Count - 1; j >= 0; j--)
                    {
                        cLightCashflowItemInfo child = Children[j];

                        if (child == null)
                        {
                            continue;
                        }

                        if (child.Count <= i)
                        {
                            continue;
                        }

                        cLightCashflowColumnInfo foreignChildColumn = child[i];

                        if (foreignChildColumn == null)
                        {
                            continue;
                        }

                        valueTotal += foreignChildColumn.Value.GetValue();
                    }

                    // The cell is written even when every child was skipped, so such a column
                    // becomes 0.
                    this[i].Value.SetValue(valueTotal);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed. Columns written before the failure keep
                // their new totals, and later columns keep their old values.
                HelperFuncs.Writeline(ex);
            }
        }

        /// <summary>
        /// The DependsOn attributes tie this method to HasChildren and InitialDummyWidth.
        /// </summary>
        [DependsOn((int)Props.InitialDummyWidth)]
        [DependsOn((int)Props.HasChildren)]
        public void HasChildrenChanged()
        {
            // Example: with an InitialDummyWidth of 20, a row with children gets a DummyWidth of
            // 21 and a leaf row gets 20. Only the branch for a row with children sets ReadOnly,
            // and it sets it to true.
            Double itemBorderWidth = 1;

            if (HasChildren.GetValue() == true)
            {
                ReadOnly.SetValue(true);
                DummyWidth.SetValue(InitialDummyWidth.GetValue() + itemBorderWidth);
            }
            else
            {
                DummyWidth.SetValue(InitialDummyWidth.GetValue());
            }
        }

        /// <summary>
        /// Empty hook that derived rows may override.
        /// </summary>
        public virtual void HasChildrenHasChanged()
        {
        }

        /// <summary>
        /// Clears all cells in the item / row of child items
        /// </summary>
        protected virtual void ResetMe()
        {
            // Holds the lock on the row itself while zeroing each of its cells.
            lock (this)
            {
                foreach (cLightCashflowColumnInfo cell in this)
                {
                    cell.Value.SetValue(0);
                }
            }
        }
        /// <summary>
        /// A row with children does not zero its own cells. It resets each child recursively, so
        /// only leaf rows are cleared directly. This row's lock stays held while each child takes
        /// its own lock.
        /// </summary>
        public virtual void Reset()
        {
            lock (this)
            {
                if (HasChildren.GetValue() == true)
                {
                    foreach (cLightCashflowItemInfo item in Children)
                    {
                        item.Reset();
                    }
                }
                else
                {
                    ResetMe();
                }
            }
        }

        /// <summary>
        /// This method and the three below apply the flag to this row and then to every descendant,
        /// so the whole subtree ends up with the same setting.
        /// </summary>
        public void SetLastDateVisibility(Boolean isVisible)
        {
            LastDateVisible.SetValue(isVisible);

            foreach (cLightCashflowItemInfo item in Children)
            {
                item.SetLastDateVisibility(isVisible);
            }
        }

        public void SetLaterTotalVisibility(Boolean isVisible)
        {
            LaterTotalVisible.SetValue(isVisible);

            foreach (cLightCashflowItemInfo item in Children)
            {
                item.SetLaterTotalVisibility(isVisible);
            }
        }


        public void SetEarlierTotalVisibility(Boolean isVisible)
        {
            EarlierTotalVisible.SetValue(isVisible);

            foreach (cLightCashflowItemInfo item in Children)
            {
                item.SetEarlierTotalVisibility(isVisible);
            }
        }

        public void SetForecastVisibility(Boolean isVisible)
        {
            ForecastVisible.SetValue(isVisible);

            foreach (cLightCashflowItemInfo item in Children)
            {
                item.SetForecastVisibility(isVisible);
            }
        }

        #endregion

        #region "Util methods"

        /// <summary>
        /// Leave it to the derived classes to handle this
        /// </summary>
        /// <param name="method"></param>
        public virtual void SetSpreadMethod(SpreadMethods method)
        {
            throw new NotImplementedException("Override this");
        }

        /// <summary>
        /// Leave it to the derived classes to handle this
        /// </summary>
        /// <param name="curve"></param>
        public virtual void SetCurrentCurve(ICurve curve)
        {
            throw new NotImplementedException("Override this");
        }

        /// <summary>
        /// Leave it to the derived classes to handle this
        /// </summary>
        /// <param name="option"></param>
        public virtual void SetSpreadingFromOption(SpreadingDateOptions option)
        {
            throw new NotImplementedException("Override this");
        }

        /// <summary>
        /// Like the other spreading setters, this throws unless a derived row overrides it.
        /// </summary>
        public virtual void SetSpreadingToOption(SpreadingDateOptions option)
        {
            throw new NotImplementedException("Override this");
        }

        /// <summary>
        /// A row's months are its cells, so index selects a column through the base collection.
        /// </summary>
        public ICashflowMonth GetCashflowMonth(Int32 index)
        {
            return base.GetItem(index);
        }

        public IEnumerable<ICashflowMonth> GetCashflowMonths()
        {
            // Returns the row itself, since its cells implement ICashflowMonth.
            return this;
        }

        public decimal GetBudget()
        {
            // A null budget reads as 0.
            return BudgetValue.GetValue() ?? 0;
        }

        public string GetName()
        {
            // The row's name is its header text.
            return HeaderValue.GetValue();
        }

        #endregion

        #region "IDisposable Implementation"

        /// <summary>
        /// The Children handler is unhooked before the base disposal runs.
        /// </summary>
        public override void Dispose()
        {
            if (Children != null)
            {
                Children.CollectionChanged -= Children_CollectionChanged;
            }


            base.Dispose();
        }

        #endregion
    }
}
