/*
 * Defines a shared base for cost and subsidy items that spread an amount over the development
 * cashflow. An item spreads by percentages tied to milestones, by a curve, by a from/to window, or
 * by hand-entered monthly values. Pairs of DependsOn methods keep each milestone and curve object
 * in step with its stored name, so whichever side is set, the other follows. The owning
 * cBusinessAppraisal is found in PrepareInitialisation, and its cashflow is used for milestone
 * lookups and for manual spreading. GenerateManualSpreadingData and LoadManualSpreading copy
 * monthly values between ManualSpreading and this item's row in the combined cashflow grid, in
 * opposite directions.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using System.Xml.Serialization;

using DRABETRO.BL.Core;
using Interfaces;
using ProValCashflow;
using Attributes;

using Newtonsoft.Json;

namespace ProValLS.BusinessRules
{
    public class SpreadableBase : cProValBase, ISpreadable, IManualSpreadingItem
    {
        /// <summary>
        /// Set by PrepareInitialisation and cleared by Dispose. Cashflow, GetCurves and both
        /// manual-spreading methods read through it, so those members cannot be used before
        /// initialisation or after disposal.
        /// </summary>
        internal cBusinessAppraisal Appraisal;
        public QueueNode QueueNode_AddingPercentageItem { get; set; }
        public QueueNode QueueNode_SpreadingFromMilestoneChanged { get; set; }
        public QueueNode QueueNode_SpreadingToMilestoneChanged { get; set; }
        public QueueNode QueueNode_CurrentCurveChanged { get; set; }
        public QueueNode QueueNode_CurrentCurveNameChanged { get; set; }
        public QueueNode QueueNode_DeletingPercentageItem { get; set; }
        public QueueNode QueueNode_CalculateFromMilestone { get; set; }
        public QueueNode QueueNode_CalculateToMilestone { get; set; }

        public SpreadableBase(ICalculator parent, PropertyInfo parentProperty, int propID)
            : base(parent, parentProperty, propID, null, null)
        { }

        public SpreadableBase(ICalculator parent, int propID)
            : base(parent, propID, null, null)
        { }

        /// <summary>
        /// Re-anchors each percentage item to its milestone's current timing. FromMonth becomes the
        /// milestone's month count minus one, so a milestone at month 12 gives FromMonth 11. Date
        /// becomes the milestone date as a three-letter month and four-digit year, or null if the
        /// milestone has no date. Items with no milestone, or whose milestone has no month count,
        /// are left unchanged.
        /// </summary>
        public void MilestoneDatesChanged()
        {
            foreach (cDevCashflowItemPercentage item in this.Percentages)
            {
                cMilestone mile = item.GetMilestone();
                if (mile != null)
                {
                    if (mile.Months.GetValue().HasValue)
                    {
                        item.FromMonth.SetValue(mile.Months.GetValue().Value - 1);
                        item.Date.SetValue(mile.Date.GetValue().HasValue ? mile.Date.GetValue().Value.ToString("MMM yyyy") : null);
                    }
                }
            }
        }

        [PropID(5395)]
        public Answer<string> Description { get; internal set; }
        public virtual string GetName()
        { return this.Description.GetValue(); }

        /// <summary>
        /// True as soon as any one of the seven spreading settings differs from its empty state:
        /// method zero, both names empty, both options zero, and both milestones null.
        /// </summary>
        public bool HasDataDefined
        {
            get
            {
                return !(this.SpreadMethod.GetValue() == 0 &&
                    string.IsNullOrEmpty(this.SpreadingToMilestoneName) &&
                    string.IsNullOrEmpty(this.SpreadingFromMilestoneName) &&
                    this.SpreadingFromOption.GetValue() == 0 &&
                    this.SpreadingToOption.GetValue() == 0 &&
                    this.SpreadingFromMilestone.GetValue() == null && 
                    this.SpreadingToMilestone.GetValue() == null);
            }
        }

        /// <summary>
        /// Uses the parent's ParentElement when there is one, and otherwise the parent itself.
        /// Whichever is chosen must be a cBusinessAppraisal, or construction fails with an
        /// ArgumentException.
        /// </summary>
        protected override void PrepareInitialisation(ICalculator parent)
        {
            this.Appraisal = (parent.ParentElement ?? parent) as cBusinessAppraisal;
            if (Appraisal == null)
            {
                throw new ArgumentException("I expected \"parent\" to be a cBusinessAppraisal.");
            }
        }

        /// <summary>
        /// Copies every spreading setting from another item, and does nothing when it is null. The
        /// method is copied first, so the GetSpreadMethod check below sees the copied method rather
        /// than this item's old one.
        /// </summary>
        public void CopyFrom(SpreadableBase from)
        {
            if (from == null) { return; }
            
            this.SpreadMethod.SetValue((SpreadMethods)from.SpreadMethod);

            // Percentages are copied only for percent spreading. For other methods this item's
            // percentage list is left as it was.
            if (this.GetSpreadMethod() == SpreadMethods.ByPercent)
            {
                // A list of a different length is cleared and refilled with new items up to the
                // source count. The index loop that follows therefore never reads past the end of
                // the source list.
                if (Percentages.Count != from.Percentages.Count)
                {
                    Percentages.Clear();
                }
                while (this.Percentages.Count < from.Percentages.Count)
                {
                    this.Percentages.Add(new cDevCashflowItemPercentage(this, 6637));
                }
                for (int i = 0; i < this.Percentages.Count; i++)
                {
                    this.Percentages[i].Percentage.SetValue(from.Percentages[i].Percentage.GetValue());
                    this.Percentages[i].FromMonth.SetValue(from.Percentages[i].FromMonth.GetValue());
                    this.Percentages[i].FromMilestone.SetValue(from.Percentages[i].FromMilestone.GetValue());
                }
            }
            
            // These values are read through the source's Answer objects and then cast.
            // CurrentCurve is taken with GetValue instead.
            this.CurrentCurve.SetValue(from.CurrentCurve.GetValue());
            this.SpreadingFromOption.SetValue((SpreadingDateOptions)from.SpreadingFromOption);
            this.SpreadingFromMilestone.SetValue((cMilestone)from.SpreadingFromMilestone);
            this.SpreadingFromMonth.SetValue((int)from.SpreadingFromMonth);
            this.SpreadingToOption.SetValue((SpreadingDateOptions)from.SpreadingToOption);
            this.SpreadingToMilestone.SetValue((cMilestone)from.SpreadingToMilestone);
            this.SpreadingToMonth.SetValue((int)from.SpreadingToMonth);
        }
        
        [PropID(5416)]
        public Answer<SpreadMethods> SpreadMethod { get; internal set; }
        [PropID(5417)]
        public Answer<int> SpreadingFromMonth { get; internal set; }
        [PropID(5429)]
        public Answer<SpreadingDateOptions> SpreadingFromOption { get; internal set; }
        [PropID(5428)]
        public Answer<SpreadingDateOptions> SpreadingToOption { get; internal set; }
        [PropID(5418)]
        public Answer<int> SpreadingToMonth { get; internal set; }
        [PropID(5420)]
        public Answer<string> SpreadingFromMilestoneName { get; internal set; }
        [PropID(5419)]
        [XmlIgnore]
        [JsonIgnore]
        public Answer<cMilestone> SpreadingFromMilestone { get; internal set; }
        [PropID(5422)]
        public Answer<string> SpreadingToMilestoneName { get; internal set; }
        [XmlIgnore]
        [JsonIgnore]
        [PropID(5421)]
        public Answer<cMilestone> SpreadingToMilestone { get; internal set; }
        [XmlIgnore]
        [JsonIgnore]
        [PropID(5423)]
        public Answer<ICurve> CurrentCurve { get; internal set; }
        [PropID(5424)]
        public Answer<string> CurrentCurveName { get; internal set; }

        public SpreadMethods GetSpreadMethod()
        {
            return this.SpreadMethod.GetValue();
        }

        public IEnumerable<ICurve> GetCurves()
        {
            return this.Appraisal.DevCashflow.Curves;
        }

        /// <summary>
        /// Returns the curve object. If it is not set yet, it is resolved from CurrentCurveName
        /// first, so a curve that was stored only by name is found on first use.
        /// </summary>
        public ICurve GetCurrentCurve()
        {
            ICurve curve = this.CurrentCurve.GetValue();
            if (curve == null)
            {
                this.CurrentCurveNameChanged();
                curve = this.CurrentCurve.GetValue();
            }
            return curve;
        }

        /// <summary>
        /// Resolves the from-milestone object from its stored name before returning the option, so
        /// callers also see a current SpreadingFromMilestone.
        /// </summary>
        public SpreadingDateOptions GetSpreadingFromOption()
        {
            this.CalculateFromMilestone();
            return this.SpreadingFromOption.GetValue();
        }

        /// <summary>
        /// Mirrors GetSpreadingFromOption for the to-side: the to-milestone is resolved from its
        /// name before the option is returned.
        /// </summary>
        public SpreadingDateOptions GetSpreadingToOption()
        {
            this.CalculateToMilestone();
            return this.SpreadingToOption.GetValue();
        }

        public void SetSpreadMethod(SpreadMethods method)
        {
            this.SpreadMethod.SetValue(method);
        }

        public void SetCurrentCurve(ICurve curve)
        {
            this.CurrentCurve.SetValue(curve);
        }

        public void SetSpreadingFromOption(SpreadingDateOptions option)
        {
            this.SpreadingFromOption.SetValue(option);
        }

        public void SetSpreadingToOption(SpreadingDateOptions option)
        {
            this.SpreadingToOption.SetValue(option);
        }

        [XmlIgnore]
        [JsonIgnore]
        public cDevCashflow Cashflow
        {
            get
            {
                return this.Appraisal.DevCashflow;
            }
        }

        [PropID(5426)]
        [XmlIgnore]
        [JsonIgnore]
        public AnswerLight<bool> AddPercentageItem { get; internal set; }

        [PropID(5427)]
        [XmlIgnore]
        [JsonIgnore]
        public AnswerLight<bool> IsBeingEdited { get; internal set; }

        /// <summary>
        /// Marked as depending on AddPercentageItem's PropID. It adds an item only while
        /// IsBeingEdited is true, and discards the item that was created.
        /// </summary>
        [DependsOn(5426)]
        public void AddingPercentageItem()
        {
            this.AddingPercentageItem(this.IsBeingEdited.GetValue());
        }

        /// <summary>
        /// Adds a percentage item holding whatever share of 100% is still unassigned, where 1m
        /// means 100%. For example, items of 0.6 and 0.3 leave 0.1, so the new item gets 0.1.
        /// Returns null when execute is false.
        /// </summary>
        public cDevCashflowItemPercentage AddingPercentageItem(bool execute)
        {
            if (!execute) { return null; }

            decimal remainder = 1.0m; // 1m = 100%, 0.5m = 50%
            foreach (cDevCashflowItemPercentage item in this.Percentages)
            {
                remainder -= item.Percentage.GetValue();
            }

            // When the items already total exactly 100%, the last item is halved and the new item
            // takes the other half, so the total stays at 100%. For example, 0.5 and 0.5 become
            // 0.5, 0.25 and 0.25. An empty list cannot total 1, so it never reaches this branch
            // and gets a single item of 1.
            if (remainder == 0)
            {
                //"back down" adding percentages - halve the last value and add the remainder from this process.
                cDevCashflowItemPercentage lastPercebtage = this.Percentages.LastOrDefault();
                if (lastPercebtage == null) { return null; }

                remainder = lastPercebtage.Percentage.GetValue() / 2.0m;
                lastPercebtage.Percentage.SetValue(remainder);
            }

            //add a new item with the "remainder" as the value
            cDevCashflowItemPercentage newPercent = new cDevCashflowItemPercentage(this, 6637);
            newPercent.Percentage.SetValue(remainder);
            this.Percentages.Add(newPercent);
            return newPercent;
        }

        /// <summary>
        /// Only flags each item for deletion. Items are removed from the list only when
        /// DeletingPercentageItem runs.
        /// </summary>
        private void DeleteAllPercentages()
        {
            foreach (cDevCashflowItemPercentage item in this.Percentages)
            {
                item.Delete.SetValue(true);
            }
        }

        /// <summary>
        /// Keeps the stored name equal to the abbreviation of the selected from-milestone. Clearing
        /// the milestone clears the name.
        /// </summary>
        [DependsOn(5419)]
        public void SpreadingFromMilestoneChanged()
        {
            if (this.SpreadingFromMilestone.GetValue() == null)
            {
                this.SpreadingFromMilestoneName.SetValue(null); return;
            }
            this.SpreadingFromMilestoneName.SetValue(this.SpreadingFromMilestone.GetValue().Abbreviation.GetValue());
        }

        /// <summary>
        /// Same as SpreadingFromMilestoneChanged, for the to-milestone and its name.
        /// </summary>
        [DependsOn(5421)]
        public void SpreadingToMilestoneChanged()
        {
            if (this.SpreadingToMilestone.GetValue() == null)
            {
                this.SpreadingToMilestoneName.SetValue(null); return;
            }
            this.SpreadingToMilestoneName.SetValue(this.SpreadingToMilestone.GetValue().Abbreviation.GetValue());
        }

        /// <summary>
        /// The reverse of SpreadingFromMilestoneChanged: it looks up a milestone by the stored
        /// name. When the lookup yields nothing, the current milestone object is kept, not cleared.
        /// </summary>
        [DependsOn(5420)]
        public void CalculateFromMilestone()
        {
            cMilestone mile = this.Cashflow.Milestones[this.SpreadingFromMilestoneName];
            if (mile != null)
            {
                this.SpreadingFromMilestone.SetValue(mile);
            }
        }

        /// <summary>
        /// Same as CalculateFromMilestone, for the to-side name and milestone.
        /// </summary>
        [DependsOn(5422)]
        public void CalculateToMilestone()
        {
            cMilestone mile = this.Cashflow.Milestones[this.SpreadingToMilestoneName];
            if (mile != null)
            {
                this.SpreadingToMilestone.SetValue(mile);
            }
        }

        /// <summary>
        /// Keeps CurrentCurveName equal to the selected curve's cName, and sets it to null when the
        /// curve is cleared.
        /// </summary>
        [DependsOn(5423)]
        public void CurrentCurveChanged()
        {
            if (this.CurrentCurve.GetValue() == null)
            {
                this.CurrentCurveName.SetValue(null); return;
            }
            this.CurrentCurveName.SetValue(this.CurrentCurve.GetValue().cName);
        }

        /// <summary>
        /// Resolves the curve by name from the static AllCurveData on cProValBase. An empty name,
        /// or a name it does not resolve, leaves CurrentCurve unchanged.
        /// </summary>
        [DependsOn(5424)]
        public void CurrentCurveNameChanged()
        {
            if (!string.IsNullOrEmpty(this.CurrentCurveName.GetValue()))
            {
                ICurve curve = cProValBase.AllCurveData[this.CurrentCurveName];
                if (curve != null)
                {
                    this.CurrentCurve.SetValue(curve);
                }
            }
        }

        [PropID(5425)]
        [DefaultGenericType(typeof(cDevCashflowItemPercentage))]
        public cDevCashflowItemPercentages Percentages { get; internal set; }

        /// <summary>
        /// Removes the first item flagged for deletion and then returns. Each call removes at most
        /// one flagged item, so any others stay in the list until later calls.
        /// </summary>
        [DependsOn(5425, 6642)]
        [DependsOn(6642)]
        public void DeletingPercentageItem()
        {
            for (int i = 0; i < this.Percentages.Count; i++)
            {
                if (this.Percentages[i].Delete.GetValue())
                {
                    this.Percentages.RemoveAt(i);
                    return;
                }
            }
        }

        /// <summary>
        /// A variable to store whether this instance has been "reset" because often spreading is reset but the profile still is called after
        /// </summary>
        public bool HasBeenReset { get; set; }

        /// <summary>
        /// Returns every spreading setting to its empty state while holding a lock on this
        /// instance. Both date options are set to the value -1 rather than zero. The method becomes
        /// Manual and HasBeenReset is set to true; nothing shown here sets it back to false.
        /// </summary>
        public virtual void Reset()
        {
            lock (this)
            {
                this.DeleteAllPercentages();
                this.CurrentCurve.SetValue(null);
                this.CurrentCurveName.SetValue(null);
                this.SpreadingFromMilestone.SetValue(null);
                this.SpreadingFromMilestoneName.SetValue(null);
                this.SpreadingFromMonth.SetValue(0);
                this.SpreadingFromOption.SetValue((SpreadingDateOptions)(-1));
                this.SpreadingToMilestone.SetValue(null);
                this.SpreadingToMilestoneName.SetValue(null);
                this.SpreadingToMonth.SetValue(0);
                this.SpreadingToOption.SetValue((SpreadingDateOptions)(-1));
                this.SpreadMethod.SetValue(SpreadMethods.Manual);
                this.ManualSpreading.Clear();
                this.HasBeenReset = true;
            }
        }

        public override void Dispose()
        {
            this.Appraisal = null;
            base.Dispose();
        }

        [PropID(5391)]
        public ManualSpreadingData ManualSpreading { get; internal set; }

        /// <summary>
        /// Always reports GetName. Assigning a value throws an ApplicationException.
        /// </summary>
        public string SourceName { 
            get {
                return this.GetName();
            } 
            set {
                throw new ApplicationException("SourceName is read-only");
            }
        }

        /// <summary>
        /// Fills ManualSpreading with one item per cashflow month, in year, quarter, month order,
        /// taken from this item's row in the combined cashflow. It does nothing until the appraisal
        /// has finished deserialising. For any method other than Manual, it clears ManualSpreading
        /// and stops.
        /// </summary>
        public void GenerateManualSpreadingData()
        {
            if (!this.Appraisal.HasFinishedDeserialising) { return; }

            lock (this.ManualSpreading)
            {
                if (this.SpreadMethod.GetValue() != SpreadMethods.Manual)
                {
                    this.ManualSpreading.Clear();
                    return;
                }

                this.ManualSpreading.Reset();
                CombinedCashflow cashflow = this.Appraisal.Cashflow;

                // The row list is chosen from this item's type. Other types fall through to a
                // search of every list by ID, and the first list containing a matching row is
                // used.
                MTObservableCollection<CombinedCashflowItemSettings<string>> list = null;
                // Identify the list that contains the source SpreadableBase instance
                if (this is cAcquisitionCost) { list = cashflow.AcqItems; }
                else if (this is cWorkCost) { list = cashflow.WksItems; }
                else if (this is cFeeCost) { list = cashflow.FeesItems; }
                else if (this is cOtherCost) { list = cashflow.OtherCostsItems; }
                else if (this is cSubsidyTotalPerUnit) { list = cashflow.SubsidySources; }

                CombinedCashflowItemSettings<string> source = null;
                if (list != null) //quick lookup with a known list
                {
                    source = list.FirstOrDefault(settingItem => settingItem.ID == this.GetID());
                }
                else //we don't know the list therefore let's do a search of all lists to find a match for the ID
                {
                    MTObservableCollection<CombinedCashflowItemSettings<string>>[] allLists = new MTObservableCollection<CombinedCashflowItemSettings<string>>[]
                    { cashflow.AcqItems, cashflow.WksItems, cashflow.FeesItems, cashflow.OtherCostsItems, cashflow.SubsidySources }; //array of lists to check
                    foreach (MTObservableCollection<CombinedCashflowItemSettings<string>> itemList in allLists)
                    {
                        source = itemList.FirstOrDefault(settingItem => settingItem.ID == this.GetID());
                        if (source != null) //once found set the list we need and break out of the loop
                        {
                            list = itemList;
                            break;
                        }
                    }
                }
                // The row must exist and its text must equal this item's name, or spreading stops
                // with an exception. The row's position is then used as the index into every
                // month's value collection.
                if (list == null || source == null || !string.Equals(source.Value, this.GetName()))
                {
                    throw new Exception("Spreading aborted because lists are out of sync.");
                }
                int index = list.IndexOf(source);

                int monthCount = 0;
                foreach (CashflowYear year in cashflow)
                {
                    foreach (CashflowQuarter quarter in year.Children)
                    {
                        foreach (CashflowMonth month in quarter.Children)
                        {
                            MTObservableCollection<CombinedCashflowItemSettings<decimal>> monthValues = this.findCollection(month);
                            if (monthValues == null)
                            {
                                throw new Exception("Spreading aborted because lists are out of sync.");
                            }
                            CombinedCashflowItemSettings<decimal> list_item = monthValues[index];

                            // Existing items are reused by position. Missing ones are appended
                            // with Month set to their zero-based position, so the list keeps
                            // exactly one item per month index.
                            ManualSpreadingItem item = null;
                            if (this.ManualSpreading.Count > monthCount)
                            {
                                item = this.ManualSpreading[monthCount];
                            }
                            else
                            {
                                item = new ManualSpreadingItem(this.ManualSpreading, 5391);
                                item.Month.SetValue(this.ManualSpreading.Count);
                                this.ManualSpreading.Add(item);
                            }

                            // Only values larger than 0.1 in magnitude are written. For example, a
                            // month holding 0.05 is skipped, and that item keeps whatever value it
                            // already had.
                            if (Math.Abs(list_item.Value) > 0.1m)
                            {
                                item.Value.SetValue(list_item.Value);
                            }
                            monthCount++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns Guid.Empty here. Subclasses that return their own ID let the lookups above find
        /// their row in the combined cashflow.
        /// </summary>
        public virtual Guid GetID()
        {
            return System.Guid.Empty;
        }

        /// <summary>
        /// The reverse of GenerateManualSpreadingData: it writes ManualSpreading values into this
        /// item's month cells, then rebuilds the quarter and year totals from them. It returns
        /// early when there are no manual items or the method is not Manual.
        /// </summary>
        public virtual void LoadManualSpreading()
        {
            if (this.ManualSpreading.Count == 0)
            {
                //eject if there is no manual spreading to be loaded
                return;
            }

            if (this.SpreadMethod.GetValue() != SpreadMethods.Manual)
            {
                return;
            }

            lock (this.ManualSpreading)
            {
                CombinedCashflow cashflow = this.Appraisal.Cashflow;

                MTObservableCollection<CombinedCashflowItemSettings<string>> list = null;
                // Identify the list that contains the source SpreadableBase instance
                if (this is cAcquisitionCost) { list = cashflow.AcqItems; }
                else if (this is cWorkCost) { list = cashflow.WksItems; }
                else if (this is cFeeCost) { list = cashflow.FeesItems; }
                else if (this is cOtherCost) { list = cashflow.OtherCostsItems; }
                else if (this is cSubsidyTotalPerUnit) { list = cashflow.SubsidySources; }

                CombinedCashflowItemSettings<string> source = null;
                if (list != null) //quick lookup with a known list
                {
                    source = list.FirstOrDefault(settingItem => settingItem.ID == this.GetID());
                }
                else //we don't know the list therefore let's do a search of all lists to find a match for the ID
                {
                    MTObservableCollection<CombinedCashflowItemSettings<string>>[] allLists = new MTObservableCollection<CombinedCashflowItemSettings<string>>[]
                    { cashflow.AcqItems, cashflow.WksItems, cashflow.FeesItems, cashflow.OtherCostsItems, cashflow.SubsidySources }; //array of lists to check
                    foreach (MTObservableCollection<CombinedCashflowItemSettings<string>> itemList in allLists)
                    {
                        source = itemList.FirstOrDefault(settingItem => settingItem.ID == this.GetID());
                        if (source != null) //once found set the list we need and break out of the loop
                        {
                            list = itemList;
                            break;
                        }
                    }
                }
                if (list == null || source == null || !string.Equals(source.Value, this.GetName()))
                {
                    throw new Exception("Spreading aborted because lists are out of sync.");
                }
                int index = list.IndexOf(source);

                // Starts at -1 because it is incremented before each month is used, so the first
                // month reads manual item 0.
                int manualCount = -1;
                foreach (CashflowYear year in cashflow)
                {
                    decimal yearValue = 0;
                    foreach (CashflowQuarter quarter in year.Children)
                    {
                        decimal quarterValue = 0;
                        foreach (CashflowMonth month in quarter.Children)
                        {
                            ++manualCount;
                            MTObservableCollection<CombinedCashflowItemSettings<decimal>> monthValues = this.findCollection(month);
                            if (monthValues == null)
                            {
                                throw new Exception("Spreading aborted because lists are out of sync.");
                            }
                            CombinedCashflowItemSettings<decimal> list_item = monthValues[index];
                            // Once the manual items run out, the rest of the months in that
                            // quarter are skipped. Later quarters also skip at their first month,
                            // because the counter keeps rising.
                            if (manualCount >= this.ManualSpreading.Count)
                            {
                                break;
                            }
                            decimal? possibleValue = this.ManualSpreading[manualCount].Value.GetValue();
                            // A month cell is overwritten only when the manual value is set and
                            // differs from the month's own Value. Either way, the cell's resulting
                            // value goes into the quarter total.
                            if (possibleValue.HasValue && month.Value != possibleValue.Value)
                            {
                                list_item.Value = possibleValue.Value;
                            }
                            quarterValue += list_item.Value;
                        }
                        // Totals are written only when they are non-zero. For example, months of
                        // 100, 0 and 50 write a quarter total of 150, while an all-zero quarter
                        // keeps its previous cell value.
                        if (quarterValue != 0)
                        {
                            MTObservableCollection<CombinedCashflowItemSettings<decimal>> quarterValues = this.findCollection(quarter);
                            if (quarterValues == null)
                            {
                                throw new Exception("Spreading aborted because lists are out of sync.");
                            }
                            quarterValues[index].Value = quarterValue;
                        }
                        // The year total is built from the three quarter totals, including
                        // quarters whose cells were not written because their total was zero.
                        yearValue += quarterValue;
                    }
                    if (yearValue != 0)
                    {
                        MTObservableCollection<CombinedCashflowItemSettings<decimal>> yearValues = this.findCollection(year);
                        if (yearValues == null)
                        {
                            throw new Exception("Spreading aborted because lists are out of sync.");
                        }
                        yearValues[index].Value = yearValue;
                    }
                }
            }
        }

        /// <summary>
        /// Find the collection of CombinedCashflowItemSettings<decimal> instances owned by the passed in cashflow item
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        protected virtual MTObservableCollection<CombinedCashflowItemSettings<decimal>> findCollection(CashflowItem item)
        {
            // Chooses the value collection by this item's type, or by a matching cashflow name
            // constant. When nothing matches, this base version returns null, and both callers
            // treat that as an out-of-sync error.
            MTObservableCollection<CombinedCashflowItemSettings<decimal>> localValues = null;
            if (this is cAcquisitionCost || this.GetName() == cDevCashflow._UnitAcquisitionCostsName) { localValues = item.AcquisitionValues; }
            else if (this is cWorkCost || this.GetName() == cDevCashflow._UnitWorksCostsName) { localValues = item.WorksValues; }
            else if (this is cFeeCost || this.GetName() == cDevCashflow._UnitFeesName || this.GetName() == cDevCashflow._AssumptionFeesName) { localValues = item.FeesValues; }
            else if (this is cOtherCost || this.GetName() == cDevCashflow._UnitOtherCostsName) { localValues = item.OtherCostsValues; }
            return localValues;
        }
    }
}
