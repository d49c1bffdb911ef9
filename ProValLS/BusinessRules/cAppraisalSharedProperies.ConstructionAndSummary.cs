/*
 * Part of an abstract appraisal class that handles construction, worker and thread lifetime,
 * totals over unit types, upkeep of the error and warning lists, and the rebuild of the product
 * summary tree, along with year-1 rent figures read from the long-term cashflow. The full
 * constructor can start workers, adds the instance to the static _AppraisalsOpened list and looks
 * up CalculateProductsSummaryItems by reflection. RegisterSummaryItems later uses that handle to
 * register dependencies. CalculateSummary fills a cUnitSummaryData collection at appraisal,
 * product and unit level. SaverWorker polls _AppraisalsOpened every 250 ms and saves each open
 * appraisal when calculation goes from busy to idle. TRACE is defined so that the Trace.Write call
 * in CalculateSummary is compiled in.
 */
#define TRACE
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Newtonsoft.Json;
using System.Reflection;
using System.ComponentModel;
using System.Xml.Serialization;
using DRABETRO.BL.Core;
using ProValCashflow;
using System.Threading;
using System.Windows.Media;
using LandscapeHelper;
using Interfaces;

namespace ProValLS.BusinessRules {
    public abstract partial class cAppraisalSharedProperies : cProValBase,  IHasCashflow {

        // Setteable through various configuration files
        [XmlIgnore][JsonIgnoreAttribute]public bool ShowAllLoans { get { if (!_showAllLoans.HasValue) _showAllLoans = Configuration.ShowAllLoans; return _showAllLoans.GetValueOrDefault(); } }

        /// <summary>
        /// Sets IsVisible on each loan: a loan shows when all loans are configured to show, when
        /// there are no units, or when it matches a product type in use.
        /// </summary>
        [DependsOn(5312), DependsOn(5829), DependsOn(5312, 6358), DependsOn(5312, 5360)]
        public void CalculateVisibleLoans() {
            // UsedProductTypes recalculates its contents on every read, so it is copied to a list
            // once instead of being rebuilt for each loan.
            var usedUsageTypes = UsedProductTypes.ToList();
            foreach (var loan in Loans) {
                // A loan matches a used product type by its name (invariant-culture comparison) or
                // by an equal Guid ID, so either link is enough.
                var anyPt = usedUsageTypes.Any(pt => (pt.ptName.IsEquivalentTo((string)loan.Name, StringComparison.InvariantCulture)) || (pt.ptID == (Guid)loan.ID));
                // A zero SumUnits makes every loan visible; for example, with ShowAllLoans false
                // and 10 units, only loans that match a product type stay visible.
                var isVisible = ShowAllLoans || this.SumUnits.GetValue() == 0 || anyPt;
                loan.IsVisible.SetValue(isVisible);
                // The count includes the loan itself, so a value above 1 means at least one other
                // loan has the same name; only then is the delete button set visible here.
                if (this.Loans.Count(l => l.Name.GetValue() == loan.Name.GetValue()) > 1)
                    loan.IsDeleteVisible.SetValue(true);
            }
            // After visibility changes, a scheme long-term cashflow is asked to rebuild its loan
            // repayments; other cashflow types are not notified.
            if (this.GetLTCF() is cSchemeLTCF)
                ((this.GetLTCF() as cSchemeLTCF)).OnChange("RebuildLoanRepayments");

        }

        /// <remarks>This should be ThreadSafe</remarks>
        [XmlIgnore][JsonIgnoreAttribute]
        public ThreadSafeLinkedList<Interfaces.IProductType> UsedProductTypes { get { CalculateUsedProductTypes(); return this.productTypeCollection; } }

        /// <summary>
        /// Initializes a new instance of the <see cref="cAppraisalSharedProperies"/> class
        /// </summary>
        #region Constructor
        public cAppraisalSharedProperies(ICalculator parent, int propID, CalculationWorker calculationWorker = null, Dictionary<int, object> attributes = null)
        :
            this(parent, null, propID, true, calculationWorker, attributes) {
        }

        /// <summary>
        /// Signal which is set when the combined LTCF has been calculated
        /// </summary>
        protected cManualResetEvent LtcfSignal = new cManualResetEvent(false);
        /// <summary>
        /// Created unset, like LtcfSignal; they are manual-reset events, so once set they stay set
        /// until reset.
        /// </summary>
        protected cManualResetEvent CombinedCashflowSignal = new cManualResetEvent(false);
        protected cManualResetEvent ProductSummarySignal = new cManualResetEvent(false);
        /// <summary>
        /// Volatile, so a write on one thread is seen by reads on other threads without a lock; it
        /// starts as true.
        /// </summary>
        internal volatile bool FinishedLoading = true;

        /// <summary>
        /// Runs only the base constructor. It does not start workers, does not add the instance to
        /// _AppraisalsOpened (so SaverWorker never saves it) and does not set
        /// productSummaryCalculatorMethod.
        /// </summary>
        public cAppraisalSharedProperies(
            ICalculator parent,
            PropertyInfo parentProperty,
            int propID,
            CalculationWorker calculationWorker = null,
            Dictionary<int, object> attributes = null
        )
        : base(parent, parentProperty, propID, calculationWorker, attributes) {

        }

        /// <summary>
        /// Both the short constructor (with startWorkers true and no parent property) and derived
        /// types come through here.
        /// </summary>
        public cAppraisalSharedProperies(
            ICalculator parent,
            PropertyInfo parentProperty,
            int propID,
            bool startWorkers,
            CalculationWorker calculationWorker = null,
            Dictionary<int, object> attributes = null)
        :
            base(parent, parentProperty, propID, calculationWorker, attributes) {
            // Workers start before the instance is registered or configured below.
            if (startWorkers) StartWorkers();

            // Joining the static open list is what lets SaverWorker save this appraisal; Dispose
            // removes it again.
            _AppraisalsOpened.Add(this);
            OrganisationsList = AllOrganisations;

            this.SerializeForComparison = false;

            // The reflective lookup runs only while the field is unset, and it resolves against
            // the runtime type. If no public method of that name exists, method is null and
            // RegisterSummaryItems stops early.
            if (productSummaryCalculatorMethod == null)
                productSummaryCalculatorMethod = new MethodInstance() { method = this.GetType().GetMethod("CalculateProductsSummaryItems") };
        }
        #endregion

        #region Workers
        /// <summary>
        /// Uses the worker from getCalculationWorker if there is one; otherwise it picks from
        /// workerQueue in round-robin order. With 3 queued workers, successive calls take indexes
        /// 0, 1, 2, 0. With an empty queue and no worker, _calculationWorker becomes null.
        /// </summary>
        public override void assignWorker() {
            var work = getCalculationWorker();
            if (work == null)
                if (workerQueue.Count() > 0)
                    work = workerQueue[nextWorkerQueue++ % workerQueue.Count()];
            _calculationWorker = work;
        }

        /// <summary>
        /// The PropertyChanged handler is detached before Appraisal is cleared, because after that
        /// the old publisher can no longer be reached to unsubscribe.
        /// </summary>
        public override void Dispose() {
            if (Appraisal is INotifyPropertyChanged) (Appraisal as INotifyPropertyChanged).PropertyChanged -= value_PropertyChanged;

            this.Appraisal = null;

            // Removal from the open list comes before base disposal, so SaverWorker stops saving
            // this instance. A full collection and a wait for finalizers follow.
            _AppraisalsOpened.Remove(this);
            base.Dispose();
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// Sets quit, then disposes both pools and nulls them. After this, StartSaveWorker does
        /// nothing because it checks savePool for null.
        /// </summary>
        public override void StopThreads() {
            base.StopThreads();
            quit = true;
            if (savePool != null) savePool.Dispose();
            if (saverPool != null) saverPool.Dispose();
            savePool = null;
            saverPool = null;
        }

        /// <summary>
        /// Recalculates this object and its summary items after loading. Appraisals that are part
        /// of a consolidation get no save worker and no summary dependency registration.
        /// </summary>
        public override void AfterDeserialize() {
            base.AfterDeserialize();
            base.RecalcAll(false);
            ((CalculatorBase)SummaryItems).RecalcAll(false);
            if (!IsPartOfConsolidation) {
                StartSaveWorker();
                RegisterSummaryItems();
            }
        }

        /// <summary>
        /// Does nothing when savePool is null, for example after StopThreads.
        /// </summary>
        internal void StartSaveWorker() {
            if (savePool != null) {
                savePool.StartBackgroundJob("Save Worker", SaveWorker);
            }
        }
        #endregion

        #region Unit Types

        /// <summary>
        /// A lazy iterator that is re-evaluated on each enumeration. A null UnitTypes gives an
        /// empty sequence, and commercial units are left out. It reads all UnitTypes, not
        /// ValidUnits.
        /// </summary>
        [XmlIgnore]
        [Newtonsoft.Json.JsonIgnoreAttribute]
        public IEnumerable<cUnitType> ResidentialUnits {
            get {
                if (UnitTypes == null)
                    yield break;
                foreach (var item in UnitTypes) {
                    if (!item.Commercial.GetValue()) yield return item;
                }
            }
        }

        /// <summary>
        /// Three overloads sum a chosen value over ValidUnits that pass the predicate; the type the
        /// selector returns picks the overload, and an empty match gives 0. The int overload uses
        /// Enumerable.Sum, which throws OverflowException on overflow.
        /// </summary>
        public decimal ConditionalTotal(Func<cUnitType, bool> predicate, Func<cUnitType, decimal> sumFunction) {
            return ValidUnits.Where(predicate).Sum(sumFunction);
        }
        public int ConditionalTotal(Func<cUnitType, bool> predicate, Func<cUnitType, int> sumFunction) {
            return ValidUnits.Where(predicate).Sum(sumFunction);
        }
        public double ConditionalTotal(Func<cUnitType, bool> predicate, Func<cUnitType, double> sumFunction) {
            return ValidUnits.Where(predicate).Sum(sumFunction);
        }
        /// <summary>
        /// Adds Persons times Units for sales units only; a null product counts as 0. For example,
        /// 2 persons times 10 units plus 3 times 4 gives 32.
        /// </summary>
        protected int TotalSalesPersons {
            get {
                int sum = 0;
                foreach (var item in ValidUnits) {
                    if (item.IsSales) sum += (item.Persons.GetValue() * item.Units.GetValue()).GetValueOrDefault();
                }
                return sum;
            }
        }

        #endregion

        #region Sanity Checks

        /// <summary>
        /// Runs at most once successfully, guarded by loaded. Only summary items without a custom
        /// function are registered, each against the CalculateProductsSummaryItems handle, for up
        /// to four question names.
        /// </summary>
        public void RegisterSummaryItems() {
            if (loaded) return;

            if (productSummaryCalculatorMethod.method == null) {
                LandscapeHelper.DebugOnlyBase.Break("Unable to find CalculateProductsSummaryItems method");
                return;
            }

            try {
                // Each item has its own try, so one bad item is logged and the rest still
                // register. loaded is set only after the whole enumeration finishes, so a failure
                // in the outer block leaves it false and a later call tries again.
                foreach (ISummaryItem summaryItem in AllSummaryItems.Values.Where(summaryItem => string.IsNullOrWhiteSpace(summaryItem.siCustomFunction))) {
                    try {
                        // Items in the "Appraisal summary" section use the appraisal lookup, which
                        // can fall back to Header; all other sections go through
                        // RegisterProductSummaryDependency.
                        if (summaryItem.siSectionName == "Appraisal summary") {
                            RegisterAppraisalSummaryDependency(productSummaryCalculatorMethod, summaryItem.siNumerator1QuestionName);
                            RegisterAppraisalSummaryDependency(productSummaryCalculatorMethod, summaryItem.siDivisor1QuestionName);
                            RegisterAppraisalSummaryDependency(productSummaryCalculatorMethod, summaryItem.siNumerator2QuestionName);
                            RegisterAppraisalSummaryDependency(productSummaryCalculatorMethod, summaryItem.siDivisor2QuestionName);
                        }
                        else {
                            RegisterProductSummaryDependency(productSummaryCalculatorMethod, summaryItem.siNumerator1QuestionName);
                            RegisterProductSummaryDependency(productSummaryCalculatorMethod, summaryItem.siDivisor1QuestionName);
                            RegisterProductSummaryDependency(productSummaryCalculatorMethod, summaryItem.siNumerator2QuestionName);
                            RegisterProductSummaryDependency(productSummaryCalculatorMethod, summaryItem.siDivisor2QuestionName);
                        }
                    }
                    catch (Exception e) {
                        HelperFuncs.Writeline(e);
                    }
                }
                loaded = true;
            }
            catch (Exception e) {
                DebugOnlyBase.Break();
                Converter.WriteToLog(() => e.ToString());
            }
        }

        /// <summary>
        /// Resolves a question name to a PropID and registers it. Null or empty names are ignored.
        /// </summary>
        private void RegisterAppraisalSummaryDependency(MethodInstance calculator, string questionName) {
            if (!string.IsNullOrEmpty(questionName)) {
                int src = 0;
                // The property is looked up first on the runtime type. If it is not found there,
                // it is looked up on Header's type, and the source passed to RegisterDependency
                // changes from 0 to 5316.
                PropertyInfo qPropInfo = GetType().GetProperty(questionName);
                if (qPropInfo == null) {
                    qPropInfo = Header.GetType().GetProperty(questionName);
                    src = 5316;
                }
                // The PropID attribute is read with inheritance enabled. When there is no property
                // or no attribute, the name is logged and nothing is registered.
                var propIDAttr = qPropInfo == null ? null : qPropInfo.GetCustomAttributes(typeof(PropIDAttribute), true).FirstOrDefault() as PropIDAttribute;
                if (propIDAttr != null) {
                    RegisterDependency(src, propIDAttr.ID, calculator);
                }
                else {
                    string error = $"cAppraisalSharedProperties.LoadSummaryItems - cannot register dependency for {GetType().Name}.{questionName}. PropID does not exist.";
                    Converter.WriteToLog(() => error);
                }
            }

        }

        /// <summary>
        /// Adds an answer to, or removes it from, ErrorsCollection or WarningsCollection by type.
        /// Any type other than Error goes to the warnings list.
        /// </summary>
        public override void CalcValidation(ValidationAction action, ValidationType type, AnswerBase answer) {
            if (action == ValidationAction.Add) {
                // An Add for a text-only validation with no question returns here, so such answers
                // never reach either list.
                if (answer.__Question == null && !String.IsNullOrEmpty(answer.ValidationText.Value) && answer.ValidationReason == ValidationReason.TextOnly) {
                    
                    if (answer.IsDisposed == false && answer.ParentElement.IsDisposed == false && answer.ParentElement is CalculatorBase) {
                        var _ = (answer.ParentElement as CalculatorBase).IsDisposing;
                    }
                    return;
                }
                // An Add also returns when the question's validation is disabled, unless the
                // answer has a benchmark error or warning.
                if (answer.__Question != null && !answer.__Question.IsValidationEnabled() && answer.HasBenchmarkErrorOrWarning == false)
                    return;
            }
            if (this.ErrorsCollection == null || this.WarningsCollection == null) return;

            // Add the answer to the errors lists
            if (type == ValidationType.Error) {
                // The Contains check keeps an answer from being listed twice.
                if ((action == ValidationAction.Add) && (!ErrorsCollection.Contains(answer))) {
                    ErrorsCollection.Add(answer);
                }
                else if (action == ValidationAction.Delete && ErrorsCollection != null && ErrorsCollection.Contains(answer)) {
                    // The parent is captured before Remove and assigned back afterwards, so the
                    // answer keeps its ParentElement whatever the removal does to it.
                    var parent = answer.ParentElement;
                    ErrorsCollection.Remove(answer);
                    answer.ParentElement = parent;
                }
            }
            else {
                if ((action == ValidationAction.Add) && (!WarningsCollection.Contains(answer))) {
                    WarningsCollection.Add(answer);
                }
                else if (action == ValidationAction.Delete && WarningsCollection != null && WarningsCollection.Contains(answer)) {
                    var parent = answer.ParentElement;
                    WarningsCollection.Remove(answer);
                    answer.ParentElement = parent;
                }
            }
        }

        #region Calculate Product Summary


        /// <summary>
        /// Rebuilds the summary collection in place. Existing entries are reset and filtered, an
        /// Appraisal entry is ensured, product entries are added for product types in use, each
        /// summary is filled, and then unit-level children are built and pruned.
        /// </summary>
        new internal void CalculateSummary(IEnumerable<ISummaryItem> summaryItems, cProductSummaryItems collection) {
            Stopwatch lockTimer = null;
            using (var lockResult = Lock.TryLock(this, "CalculateProductSummaryList", 1)) {
                if (!lockResult.Locked) {
                    lockTimer = new Stopwatch();
                    lockTimer.Start();
                }
            if (lockTimer != null) lockTimer.Stop();
            try {

                var productSummariesToRemove = new List<cUnitSummaryData>();
                var productSummaryCache = new Dictionary<string, cUnitSummaryData>();
                // An existing entry is kept if it is the first entry titled "Appraisal"
                // (case-insensitive) or the first whose title matches a valid unit's product type.
                // Duplicates and stale entries are queued for removal.
                foreach (var productSummary in collection) {
                    productSummary.ResetAllProperties();
                    if (!productSummaryCache.ContainsKey(productSummary.Title.GetValue()))
                        if (productSummary.Title.GetValue().IsEquivalentTo("Appraisal", StringComparison.InvariantCultureIgnoreCase))
                            productSummaryCache.Add(productSummary.Title.GetValue(), productSummary);
                        else {
                            bool found = false;
                            foreach (var vu in this.ValidUnits) {
                                if (vu.DrabetroProductType.GetValue().IsEquivalentTo(productSummary.Title.GetValue(), StringComparison.CurrentCultureIgnoreCase))
                                    found = true;
                            }
                            if (!found) {
                                productSummariesToRemove.Add(productSummary);
                            }
                            else {
                                productSummaryCache.Add(productSummary.Title.GetValue(), productSummary);
                            }
                        }
                    else
                        productSummariesToRemove.Add(productSummary);
                }
                // Removal is done after the loop, because changing the collection while
                // enumerating it would throw.
                foreach (var psToRemove in productSummariesToRemove) {
                    collection.Remove(psToRemove);
                }
                cUnitSummaryData appraisalSummary = null;
                string title = "Appraisal";
                // When no Appraisal entry survived, a hidden one is created with no product type
                // and cached under the exact title "Appraisal".
                if (!productSummaryCache.ContainsKey(title)) {
                    appraisalSummary = new cUnitSummaryData(null, 5365, this);
                    appraisalSummary.IsAppraisalSummary = true;
                    appraisalSummary.ProductTypeID.SetValue(null);
                    appraisalSummary.Title.SetValue(title);
                    appraisalSummary.KindOfSummary = cSummaryBase.SummaryKind.Appraisal;
                    appraisalSummary.IsVisible.SetValue(false);
                    collection.Add(appraisalSummary);
                    productSummaryCache.Add(title, appraisalSummary);
                }
                else {
                    appraisalSummary = productSummaryCache[title];
                }

                // The appraisal summary is filled from all valid units together.
                foreach (var summaryItem in summaryItems) {
                    appraisalSummary.Summarise(summaryItem, this.ValidUnits);
                }


                // A product entry is created or reused only for units that have a product type and
                // a unit count that is set and non-zero. A unit with a null or zero count does not
                // create a product entry.
                foreach (var unit in this.ValidUnits) {
                    if (unit.DrabetroProductType.GetValue() != null) {
                        if (unit.Units.GetValue().HasValue) {
                            if (unit.Units.GetValue().Value != 0) {
                                cUnitSummaryData productSummary;
                                if (!productSummaryCache.ContainsKey((string)unit.DrabetroProductType)) {
                                    productSummary = new cUnitSummaryData(null, 5365, this);
                                    productSummary.Title.SetValue((string)unit.DrabetroProductType);
                                    productSummary.KindOfSummary = cSummaryBase.SummaryKind.Product;
                                    productSummary.ProductTypeID.SetValue(unit.DrabetroProductType.GetValue());
                                    var pt = unit.DrabetroProductTypeObject.GetValue();
                                    // The colour is taken from the product type's background only
                                    // when a product type object exists; otherwise Colour stays as
                                    // it was.
                                    if (pt != null) {
                                        if (productSummary.Colour == null)
                                            productSummary.Colour = new Bindable<System.Windows.Media.Brush>(productSummary);
                                        if (pt == null) productSummary.Colour.Value = Brushes.Transparent;
                                        else productSummary.Colour.Value = pt.BackgroundColour;
                                    }

                                    collection.Add(productSummary);
                                    productSummaryCache.Add((string)unit.DrabetroProductType, productSummary);
                                    productSummary.ResetAllProperties(); // Make sure the product's summary items are there otherwise calling summarise will cause an enumeration error
                                }
                                else {
                                    productSummary = productSummaryCache[(string)unit.DrabetroProductType];
                                }
                                // Reused entries are marked visible too, since the reset at the
                                // start may have changed their visibility.
                                productSummary.IsVisible.SetValue(true); // Ensure that the summary is visible
                            }
                        }
                    }
                }


                // Every entry except Appraisal is filled here, including any entries kept from the
                // first pass, and each is given the full ValidUnits list.
                foreach (var productSummary in collection.Where(psi => psi.Title.GetValue() != "Appraisal")) {
                    foreach (var summaryItem in summaryItems) {
                        productSummary.Summarise(summaryItem, this.ValidUnits);
                    }
                }

                // Builds one child per unit under its product entry, matched by unit name. Units
                // whose product type has no cached entry are skipped.
                foreach (var unit in this.ValidUnits) {
                    if (unit.DrabetroProductType.GetValue() != null) {
                        cUnitSummaryData productSummary;
                        if (!productSummaryCache.TryGetValue((string)unit.DrabetroProductType, out productSummary)) continue;
                        string unitName = unit.GetName();
                        var childSummary = productSummary.Children.FirstOrDefault(child => (string)child.Title == unitName);
                        if (childSummary == null) {
                            childSummary = new cUnitSummaryData(null, 5365, this);
                            productSummary.Children.Add(childSummary);
                        }
                        childSummary.Title.SetValue(unitName);
                        childSummary.KindOfSummary = cSummaryBase.SummaryKind.Unit;
                        childSummary.ProductTypeID.SetValue(null);
                        foreach (var summaryItem in summaryItems) {
                            // Each child is summarised over a one-element array, so its figures
                            // cover only that unit, and SummaryUnits is fixed at 1.
                            childSummary.Summarise(summaryItem, new[] { unit });
                            childSummary.SummaryUnits.SetValue(1);
                        }
                    }
                }

                // Drops children whose title no longer matches any valid unit name. A summary left
                // with no children is removed from ProductsSummaryItems by matching title.
                foreach (var productSummary in productSummaryCache.Values) {
                    var psToRemove = new List<cUnitSummaryData>();
                    foreach (var child in productSummary.Children) {
                        if (!ValidUnits.Any(unit => (string)child.Title == unit.GetName())) {
                            psToRemove.Add(child);
                        }
                    }
                    foreach (var child in psToRemove) {
                        productSummary.Children.Remove(child);
                    }
                    if (productSummary.Children.Count == 0) {
                        var listItem = ProductsSummaryItems.FirstOrDefault(summary => summary.Title == productSummary.Title);
                        ProductsSummaryItems.Remove(listItem, false);
                    }
                }
            }
            catch (Exception e) {
                // A failure part-way is logged and traced, not rethrown, and NotifyChanged still
                // runs, so listeners see whatever state was reached.
                DebugOnlyBase.Break(e);
                Trace.Write(e.ToString());
            }
            collection.NotifyChanged();
            }
        }
        #endregion

        /// <summary>
        /// Adds each unit's allowance for the year times its unit count, for units with a positive
        /// count. For example, 3 units at 50 and 2 units at 100 give 350.
        /// </summary>
        public virtual decimal GetAllowanceForYear(byte year, Allowances allowance) {
            decimal sum = 0;
            foreach (var unit in ValidUnits) {
                if (unit.Units.GetValue() > 0) {
                    sum += unit.GetAllowanceForYear(year, allowance) * (unit.Units.GetValue() ?? 0);
                }
            }
            return sum;
        }
        #endregion

        #region Long Term Cashflow
        /// <summary>
        /// Values above 255 are taken as full calendar years and become 1-based offsets from the
        /// cashflow start year: the start year maps to 1 and the next year to 2. Smaller values
        /// pass through as offsets. The byte cast has no range check, so a result outside 0–255
        /// wraps.
        /// </summary>
        internal byte GetLongTermYear(int year) {
            if (year > 255) {
                // year is given in full years
                return (byte)(1 + year - this.LongTermCashflowStart.GetValue().Year);
            }
            else
                return (byte)year;
        }

        /// <summary>
        /// Normalises the year, then asks the cashflow for that year's item, shifted by the year-1
        /// month offset.
        /// </summary>
        public ILTCFItem GetLongTermYearItem(int year) {
            year = GetLongTermYear(year);
            return GetLTCF().GetLongTermYear((byte)year, GetYear1MonthsOffset());
        }

        [DependsOn(5387), DependsOn(5739), DependsOn(5739, 6383), DependsOn(5739, 6384)]
        public void CalculateInflatedMarketRent() {
            foreach (cUnitType unit in ValidUnits) {
                unit.CalculateInflatedMarketRent();
            }
        }

        [DependsOn(6248), DependsOn(5806), DependsOn(5834), DependsOn(5748), DependsOn(5387), DependsOn(5450), DependsOn(5450, 6383), DependsOn(5450, 6384), DependsOn(5739), DependsOn(5739, 6383), DependsOn(5739, 6384), DependsOn(5449), DependsOn(5449, 6383), DependsOn(5449, 6384), DependsOn(5738), DependsOn(5738, 6383), DependsOn(5738, 6384), DependsOn(5783), DependsOn(5783, 6383), DependsOn(5783, 6384)]
        [Affects(5729)]
        public void CalculateRentList() {
            CalculateAllUnits(u => u.CalculateRentList());
        }

        [DependsOn(5473), DependsOn(6811)]
        [Affects(5312, 6270)]
        public void CalculateRentInflationBaseDate() {
            CalculateAllUnits(u => u.CalculateRentInflationBaseDate());
        }

        /// <summary>
        /// Invokes the action on every entry of UnitTypes; a null UnitTypes means no calls.
        /// </summary>
        protected void CalculateAllUnits(System.Action<cUnitType> action) {
            if (UnitTypes == null) return;

            foreach (cUnitType unit in UnitTypes) {
                action.Invoke(unit);
            }
        }

        /// <summary>
        /// Uses the same null guard on UnitTypes but iterates ValidUnits, so only valid units get
        /// the action.
        /// </summary>
        protected void CalculateValidUnits(System.Action<cUnitType> action) {
            if (UnitTypes == null) return;

            foreach (cUnitType unit in ValidUnits) {
                action.Invoke(unit);
            }
        }

        [DependsOn(6248)]
        public void CalculateLocalHousingAllowance() {
            CalculateAllUnits(u => u.CalculateLocalHousingAllowance());
        }

        [DependsOn(5585, 5267)]
        [Affects(5122)]
        public void CalculateYear1GrossRent() {
            // When the cashflow has no year-1 item, the figure is set to null so an older value
            // does not remain. The two methods below follow the same pattern for residential and
            // commercial rent.
            var year1 = GetLTCF().GetYear1(GetYear1MonthsOffset()) as ILTCFItem;
            if (year1 != null) {
                Year1GrossRent.SetValue(year1.GetGrossIncome());
            }
            else {
                Year1GrossRent.SetValue(null);
            }
        }

        [DependsOn(5829), DependsOn(5585, 5759)]
        [Affects(5127)]
        public void CalculateYear1GrossRentResidential() {
            var year1 = GetLTCF().GetYear1(GetYear1MonthsOffset()) as ILTCFItem;
            if (year1 != null) {
                Year1GrossRentResidential.SetValue(year1.GetGrossResidentialRent());
            }
            else {
                Year1GrossRentResidential.SetValue((decimal?)null);
            }
        }

        [DependsOn(5585, 5259)]
        [Affects(5123)]
        public void CalculateYear1GrossRentCommercial() {
            var year1 = GetLTCF().GetYear1(GetYear1MonthsOffset()) as ILTCFItem;
            if (year1 != null) {
                Year1GrossRentCommercial.SetValue(year1.GetGrossCommercialRent());
            }
            else {
                Year1GrossRentCommercial.SetValue((decimal?)null);
            }
        }
        #endregion

        #region Private helper functions

        /// <summary>
        /// The short year is cast to byte for each unit, so values above 255 or below 0 wrap.
        /// </summary>
        internal decimal GetInflatedMarketValue(short year) {
            decimal totalInflatedMarketValue = 0;
            foreach (var unit in ValidUnits) {
                totalInflatedMarketValue += unit.GetInflatedMarketValueForYear((byte)year);
            }
            return totalInflatedMarketValue;
        }
        #endregion

        #region Some GetX functions
        /// <summary>
        /// Adds unit count times gross area; units with no count set are skipped.
        /// </summary>
        protected decimal GetGrossArea() {
            decimal returnVal = 0.0M;
            foreach (var unit in ValidUnits) {
                if (unit.Units.GetValue().HasValue) {
                    returnVal += (unit.Units.GetValue().Value * unit.GrossArea.GetValue());
                }
            }
            return returnVal;
        }

        /// <summary>
        /// Residential units only; isGross chooses gross area or net floor area in square metres. A
        /// null product adds 0.
        /// </summary>
        protected decimal GetResidentialFloorArea(bool isGross) {
            decimal returnVal = 0.0M;
            foreach (var unit in ValidUnits) {
                if (!unit.Commercial.GetValue()) {
                    if (unit.Units.GetValue().HasValue) {
                        returnVal += (((decimal)unit.Units.GetValue().Value) * (isGross ? unit.GrossArea.GetValue() : unit.NetFloorAreaM2.GetValue())).GetValueOrDefault();
                    }
                }
            }
            return returnVal;
        }

        /// <summary>
        /// Like the overload above, but the unit must also match devType and be flagged as a flat.
        /// </summary>
        protected decimal GetResidentialFloorArea(bool isGross, int devType) {
            decimal returnVal = 0.0M;
            foreach (var unit in ValidUnits) {
                if (unit.DevelopmentType.GetValue() == devType && !unit.Commercial.GetValue()) {
                    if (unit.Units.GetValue().HasValue && unit.Flat.GetValue()) {
                        returnVal += (((decimal)unit.Units.GetValue().Value) * (isGross ? unit.GrossArea.GetValue() : unit.NetFloorAreaM2.GetValue())).GetValueOrDefault();
                    }
                }
            }
            return returnVal;
        }

        /// <summary>
        /// A static poll shared by all open appraisals. It saves each open appraisal once, on the
        /// poll where no open appraisal is still calculating but one was on the previous poll. For
        /// example, busy, busy, then idle triggers one save round on the idle poll, and another
        /// idle poll does nothing.
        /// </summary>
        private static void SaverWorker(JobPool.JobArguments e) {
            bool calculating = false;
            foreach (var app in _AppraisalsOpened) {
                if (app is CalculatorBase && (app as CalculatorBase)._IsCalculating) {
                    calculating = (app as CalculatorBase)._IsCalculating;
                    break;
                }
            }
            // The open list is copied with ToList before saving, so appraisals opened or disposed
            // during Save do not disturb the loop.
            if (wasCalculating && !calculating)
                foreach (var app in _AppraisalsOpened.ToList())
                    if (app is cAppraisalSharedProperies) {
                        (app as cAppraisalSharedProperies).Save();
                    }

            wasCalculating = calculating;
            // The job runs again after 250, which sets the rate at which calculation state is
            // sampled.
            e.NextInterval = 250;
        }
        #endregion
    }
}
