/*
 * Holds the milestones of a development cashflow and turns each milestone's formula into a date
 * counted from a start date. ComputeDatesAndMonths resolves every formula through CalculateDate
 * and GetKeyDate, which follow references to other milestones by abbreviation and use a shared
 * stack to stop loops. UpdateWarnings then copies the standard milestones' dates into the Date
 * properties and flags standard milestones that fall out of order. UpdateDates works out the end
 * date, passes the start and end dates to the owning cashflow and runs the appraisal
 * recalculations. The parent must be a cDevCashflow, because almost every method goes through
 * Cashflow.
 */
using DRABETRO.BL.Core;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using ProValCashflow;
using Attributes;
using static LandscapeHelper.DebugOnlyBase;
using LandscapeHelper;
using Newtonsoft.Json;
using System.Xml.Serialization;
using Interfaces;
using SelleRia;
using FinancialCalculations;

namespace ProValLS.BusinessRules
{
    [DefaultGenericType(typeof(cMilestone))]
    public class cMilestones : ThreadSafeCollection<cMilestone>
    {
        public QueueNode QueueNode_UpdateDates
        {
            get;
            set;
        }

        public QueueNode QueueNode_ComputeDatesAndMonths
        {
            get;
            set;
        }

        public QueueNode QueueNode_Sort
        {
            get;
            set;
        }
        public QueueNode QueueNode_CalculateMonthsNumber
        {
            get;
            set;
        }


        public QueueNode QueueNode_EndDateChanged
        {
            get;
            set;
        }
        public QueueNode QueueNode_MonthsNumberChanged
        {
            get;
            set;
        }

        /// <summary>
        /// Set only in PrepareInitialisation. It is left out of XML and JSON output, so a
        /// deserialised collection gets it back only through initialisation.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public cDevCashflow Cashflow { get; protected set; }
        /// <summary>
        /// Chains to the full constructor with no parent property.
        /// </summary>
        public cMilestones(ICalculator parent, int propID) : this(parent, null, propID) { }
        public cMilestones(ICalculator parent, System.Reflection.PropertyInfo parentProperty, int propID) : base(parent, parentProperty, propID) { }

        /// <summary>
        /// Formulas are split for every milestone before the dates are refreshed, and sorting runs
        /// last on the dates as they then stand.
        /// </summary>
        public override void AfterDeserialize()
        {
            base.AfterDeserialize();

            foreach (cMilestone milestone in this)
            {
                milestone.SplitFormula();
                milestone.AbbreviationChanged();
            }
            UpdateDates();
            Sort();
        }


        /// <summary>
        /// Throws ArgumentException when the parent is not a cDevCashflow, because the later
        /// methods rely on its cashflow-specific members. Break() runs before the throw.
        /// </summary>
        protected override void PrepareInitialisation(ICalculator parent)
        {
            // We reference the parent cashflow item directly because we not only need any old cashflow-item, 
            // but we need access to special methods which do spreading sums and things


            Cashflow = parent as cDevCashflow;

            if (Cashflow == null)
            {
                Break();

                throw new ArgumentException("I expected \"parent\" to be a cDevCashflow.");
            }
        }

        #region Properties

        /// <summary>
        /// The PropID numbers 6561 to 6571 on these properties are the numbers used in the
        /// DependsOn and Affects attributes on the methods below. For example, UpdateDates lists
        /// Affects(6562), which is EndDate.
        /// </summary>
        [PropID(6561)]
        public AnswerLight<DateTime?> StartDate { get; internal set; }


        [PropID(6562)]
        public AnswerLight<DateTime?> EndDate { get; internal set; }

        [PropID(6563)]
        public AnswerLight<DateTime?> DateFirstHandover { get; internal set; }

        [PropID(6564)]
        public Answer<DateTime?> DatePracticalCompletion { get; internal set; }

        [PropID(6565)]
        public AnswerLight<DateTime?> DateStartOnSite { get; internal set; }

        [PropID(6566)]
        public AnswerLight<DateTime?> DateExchangeOfContracts { get; internal set; }

        [PropID(6567)]
        public AnswerLight<DateTime?> DateLegalCompletion { get; internal set; }

        [PropID(6568)]
        public AnswerLight<DateTime?> DateFirstSale { get; internal set; }

        [PropID(6569)]
        public AnswerLight<DateTime?> DateLastSale { get; internal set; }

        [PropID(6570)]
        public AnswerLight<DateTime?> DateRetention { get; internal set; }

        /// <summary>
        /// Written by CalculateMonthsNumber as the inclusive count of months from StartDate to
        /// EndDate, or null when either date is unusable.
        /// </summary>
        [PropID(6571)]
        public AnswerLight<int?> MonthsNumber { get; internal set; }
        #endregion

        #region Indexer methods

        /// <summary>
        /// Returns the first milestone, in collection order, whose abbreviation or event name
        /// equals the key, or null if none matches. GetMilestoneByAbbreviation, by contrast,
        /// matches abbreviations only.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public cMilestone this[string abbreviation]
        {
            get
            {
                foreach (cMilestone item in this)
                    if (item.Abbreviation.GetValue() == abbreviation || item.EventName.GetValue() == abbreviation)
                        return item;
                return null;
            }
        }
        #endregion



        /// <summary>
        /// Each of the nine standard milestones is added only when the indexer finds nothing under
        /// its abbreviation or name, so repeated calls create no duplicates. Each one gets a fixed
        /// Guid and a formula that chains it to an earlier milestone: FH and EoC follow CS, LCL
        /// follows EoC, SoS follows LCL, PC and FS follow FH, LS follows FS, and R follows PC.
        /// </summary>
        internal void CreateStandardMilestones()
        {
            // The formula "0" is read by CalculateDate as an integer month offset, so Cashflow
            // Start resolves to StartDate plus zero months.
            if (this[cMilestone.CS] == null)
                Add(new cMilestone(this, null, 6543, csID, "Cashflow Start".LocalisedWithComment("Milestone"), cMilestone.CS, "0", true));
            if (this[cMilestone.FH] == null)
                Add(new cMilestone(this, null, 6543, fhID, "First Handover".LocalisedWithComment("Milestone"), cMilestone.FH, "CS", true));

            if (this[cMilestone.EoC] == null)
                Add(new cMilestone(this, null, 6543, eocID, "Exchange of Contracts (Land)".LocalisedWithComment("Milestone"), cMilestone.EoC, cMilestone.CS, true));
            if (this[cMilestone.LCL] == null)
                Add(new cMilestone(this, null, 6543, lclID, "Legal Completion (Land)".LocalisedWithComment("Milestone"), cMilestone.LCL, cMilestone.EoC, true));
            if (this[cMilestone.SoS] == null)
                Add(new cMilestone(this, null, 6543, sosID, "Start on Site".LocalisedWithComment("Milestone"), cMilestone.SoS, cMilestone.LCL, true));

            if (this[cMilestone.PC] == null)
                Add(new cMilestone(this, null, 6543, pcID, "Practical Completion (Last Handover)".LocalisedWithComment("Milestone"), cMilestone.PC, cMilestone.FH, true));

            if (this[cMilestone.FS] == null)
                Add(new cMilestone(this, null, 6543, fsID, "First Sale".LocalisedWithComment("Milestone"), cMilestone.FS, cMilestone.FH, true));
            if (this[cMilestone.LS] == null)
                Add(new cMilestone(this, null, 6543, lsID, "Last Sale".LocalisedWithComment("Milestone"), cMilestone.LS, cMilestone.FS, true));

            // "PC+12" is split on '+' by CalculateDate: PC's date is resolved first and twelve
            // months are added. If PC cannot be resolved, Retention gets no date.
            if (this[cMilestone.R] == null)
                Add(new cMilestone(this, null, 6543, rID, "Retention".LocalisedWithComment("Milestone"), cMilestone.R, cMilestone.PC + "+12", true));

            // Formulas are split after all the additions, so the milestones that already existed
            // are split again too.
            SplitAllFormulae();

        }


        //So we have to store guids to be able to identify standard milestones 
        private static Guid sosID = new Guid("1C206053-339D-41DE-9FF8-2C0B3B70CE0F");
        private static Guid fhID = new Guid("8F5A45AA-13EA-4312-9C4A-791632A25713");
        private static Guid eocID = new Guid("7BA0A648-DBD6-444A-A839-0FD285849D9D");
        private static Guid lclID = new Guid("E080CC5E-0233-4422-861C-473E607FDF47");
        private static Guid pcID = new Guid("CA08DE7E-046A-4C9B-9842-9558CDD91D02");
        private static Guid csID = new Guid("8B975DC1-BFC7-46A1-9242-83574EDDE07A");
        private static Guid fsID = new Guid("B4E024A9-9EAE-4B6E-957B-B9174BE93BE0");
        private static Guid lsID = new Guid("6838CEE7-9271-485B-AD26-28D4CCB7598C");
        private static Guid rID = new Guid("7383FE5D-B58E-4520-9B73-39BD6F12C503");
        /// <summary>
        /// Calls SplitFormula on every milestone. ComputeDatesAndMonths relies on buildFormula,
        /// which may depend on this step having run.
        /// </summary>
        public void SplitAllFormulae()
        {
            foreach (cMilestone item in this)
            {
                item.SplitFormula();
            }
        }

        /// <summary>
        /// DateTime.MaxValue is the starting point, so the first dated milestone always replaces
        /// it. If no milestone has a date, the value is still MaxValue and null is returned.
        /// </summary>
        public DateTime? GetEarliestDate()
        {
            var earlyDate = DateTime.MaxValue;

            foreach (cMilestone item in this)
            {
                if (item.Date.GetValue().HasValue)
                {
                    if (item.Date.GetValue().Value < earlyDate)
                    {
                        earlyDate = item.Date.GetValue().Value;
                    }
                }
            }

            return earlyDate == DateTime.MaxValue ? (DateTime?)null : earlyDate;
        }


        /// <summary>
        /// Warnings are refreshed first, which also copies the standard dates and calls
        /// Cashflow.UpdateDates. Next the end date is recalculated and a non-null StartDate is
        /// copied to the cashflow. Only then is the cashflow asked to compute its dates and the
        /// appraisal to recalculate handover, inflated costs, NPV and loans, so each step works on
        /// values the earlier steps have set.
        /// </summary>
        [DependsOn(6647)]
        [DependsOn(6647, 6550)]
        [Affects(6566)]
        [Affects(6563)]
        [Affects(6568)]
        [Affects(6569)]
        [Affects(6567)]
        [Affects(6564)]
        [Affects(6565)]
        [Affects(6562)]
        public void UpdateDates()
        {
            var parent = ParentElement.ParentElement;

            //OK, in this case, we just want to display anything that's wrong directley
            UpdateWarnings();

            //OK, just update the cashflow end date

            UpdateCashflowEndDate();
            //Just ensure we pass this to the cashflow
            if (StartDate.GetValue() != null)
                Cashflow.StartDate.SetValue(StartDate.GetValue());
            //now just push this to the cashflow and then we'll let it do the rest
            Cashflow.ComputeDates();
            // The appraisal start date is overwritten only when the appraisal exposes that answer
            // and this collection has a start date. A null StartDate leaves both the cashflow and
            // the appraisal start dates as they were.
            Cashflow.Appraisal.CalculateHandOverDate();
            if (Cashflow.Appraisal.CashflowStartDate != null)
            {
                if (StartDate.GetValue() != null)
                    Cashflow.Appraisal.CashflowStartDate.SetValue(StartDate.GetValue());
            }

            Cashflow.Appraisal.RecalculateInflatedCosts();
            Cashflow.Appraisal.RecalculateCustomNPV();
            Cashflow.Appraisal.LoansChanged2();
        }




        /// <summary>
        /// Takes the latest milestone date. If no milestone is dated, DateTime.MinValue is written
        /// to both EndDate and Cashflow.EndDate. CalculateMonthsNumber treats that value as having
        /// no end date.
        /// </summary>
        public void UpdateCashflowEndDate()
        {
            DateTime date = DateTime.MinValue;

            foreach (cMilestone item in this)
            {
                if (item.Date.GetValue().HasValue)
                {
                    if (item.Date.GetValue() > date)
                    {
                        date = item.Date.GetValue().Value;
                    }
                }
            }
            //Just ensure we pass this to the cashflow
            EndDate.SetValue(date);

            Cashflow.EndDate.SetValue(date);
        }

        /// <summary>
        /// Every warning is cleared first, so one that no longer applies, for example after a
        /// milestone is deleted, does not linger. The standard checks and then the per-milestone
        /// month checks set fresh warnings.
        /// </summary>
        private void UpdateWarnings()
        {
            //Need  to reset warnings just in case for some reason the user deletes a bad milestone or adds a new milestone that helps
            ResetWarnings();
            CheckStandardWarnings();
            CheckMaxDevelopmentMonthsWarnings();
        }

        private void CheckMaxDevelopmentMonthsWarnings()
        {
            foreach (cMilestone item in this)
            {
                item.CheckMaxDevelopmentMonthsWarning();               
            }          
        }

        /// <summary>
        /// Each standard date property gets the matching milestone's date, or null when that
        /// milestone is absent. Each order check fires only when both milestones exist and both
        /// have dates. Each milestone holds a single warning, so when several checks hit the same
        /// milestone the later one replaces the earlier one.
        /// </summary>
        private void CheckStandardWarnings()
        {
            var sos = this[cMilestone.SoS];
            DateStartOnSite.SetValue(sos == null ? null : sos.Date.GetValue());
            var fh = this[cMilestone.FH];
            DateFirstHandover.SetValue(fh == null ? null : fh.Date.GetValue());
            var eoc = this[cMilestone.EoC];
            DateExchangeOfContracts.SetValue(eoc == null ? null : eoc.Date.GetValue());
            var lcl = this[cMilestone.LCL];
            DateLegalCompletion.SetValue(lcl == null ? null : lcl.Date.GetValue());
            var pc = this[cMilestone.PC];
            DatePracticalCompletion.SetValue(pc == null ? null : pc.Date.GetValue());
            var fs = this[cMilestone.FS];
            DateFirstSale.SetValue(fs == null ? null : fs.Date.GetValue());
            var ls = this[cMilestone.LS];
            DateLastSale.SetValue(ls == null ? null : ls.Date.GetValue());
            var r = this[cMilestone.R];
            DateRetention.SetValue(r == null ? null : r.Date.GetValue());

            if (lcl != null && eoc != null && lcl.Date.GetValue() != null && eoc.Date.GetValue() != null &&
                lcl.Date.GetValue() < eoc.Date.GetValue())
            {
                lcl.Warning.SetValue("LCL can not be before EoC");
            }

            if (sos != null && lcl != null && sos.Date.GetValue() != null && lcl.Date.GetValue() != null &&
                sos.Date.GetValue() < lcl.Date.GetValue())
            {
                sos.Warning.SetValue("SoS can not be before LC");
            }

            if (sos != null && fh != null && fh.Date.GetValue() != null && sos.Date.GetValue() != null &&
                fh.Date.GetValue() < sos.Date.GetValue())
            {
                fh.Warning.SetValue("FH can not be before SoS");
            }

            if (fs != null && fh != null && fs.Date.GetValue() != null && fh.Date.GetValue() != null &&
                fs.Date.GetValue() < fh.Date.GetValue())
            {
                fs.Warning.SetValue("FS can not be before FH");
            }

            if (pc != null && sos != null && pc.Date.GetValue() != null && sos.Date.GetValue() != null &&
                pc.Date.GetValue() < sos.Date.GetValue())
            {
                pc.Warning.SetValue("PC can not be before SoS");
            }

            // When PC is before both SoS and FH, this message replaces the "PC can not be before
            // SoS" one set just above.
            if (pc != null && fh != null && pc.Date.GetValue() != null && fh.Date.GetValue() != null &&
                pc.Date.GetValue() < fh.Date.GetValue())
            {
                pc.Warning.SetValue("PC can not be before FH");
            }

            if (ls != null && fs != null && ls.Date.GetValue() != null && fs.Date.GetValue() != null &&
                ls.Date.GetValue() < fs.Date.GetValue())
            {
                ls.Warning.SetValue("LS can not be before FS");
            }

            // Runs after the standard Date properties are filled, so the cashflow reads the new
            // values.
            Cashflow.UpdateDates();
        }


        /// <summary>
        /// Does nothing when StartDate is null, because every month count is measured from it.
        /// </summary>
        [DependsOn(6561)]
        [DependsOn(6647)]
        [DependsOn(6647, 6552)]
        [DependsOn(6647, 6554)]
        public void ComputeDatesAndMonths()
        {

            if (this.StartDate.GetValue() != null)
            {
                ComputeDatesAndMonths(StartDate.GetValue().Value);
            }
        }

        private void ResetWarnings()
        {
            foreach (cMilestone item in this)
            {
                item.Warning.SetValue(null);
            }
        }

        /// <summary>
        /// Each milestone's formula comes from buildFormula. When that is empty, the abbreviation
        /// is used instead, and GetKeyDate resolves it to the milestone's own Formula. Each
        /// milestone starts with a fresh stack. Months is the month difference plus one, so a
        /// milestone whose difference from the start is 0 gets month 1. A ParseException puts its
        /// message in the milestone's Warning, and any other exception is logged, so one bad
        /// milestone does not stop the loop.
        /// </summary>
        private void ComputeDatesAndMonths(DateTime startDate)
        {
            foreach (cMilestone item in this)
            {
                try
                {
                    var fString = item.buildFormula();
                    if (string.IsNullOrEmpty(fString))
                    {
                        fString = item.Abbreviation.GetValue();
                    }
                    if (!string.IsNullOrEmpty(fString))
                    {
                        try
                        {
                            // The result is stored even when it is null, so a milestone that
                            // cannot be resolved loses its previous date, and its Months value is
                            // then left unchanged.
                            item.Date.SetValue(CalculateDate(fString, new List<string>()));
                            if (item.Date.GetValue() != null)
                                item.Months.SetValue(startDate.MonthsDifference(item.Date.GetValue().Value) + 1);
                        }
                        catch (ParseException pe)
                        {
                            Break();
                            item.Warning.SetValue(pe.Message);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Break();
                    HelperFuncs.Writeline(ex);
                }

            }

            // Warnings are rebuilt after all dates are set, and then the appraisal is told the
            // milestone dates changed.
            UpdateWarnings();

            Cashflow.Appraisal.MilestoneDatesChanged();
        }





        /// <summary>
        /// Tries each form in turn: a depth guard, empty or placeholder text, a key already on the
        /// stack, a literal date, an integer month offset, "KEY+n", "KEY-n", and finally a bare
        /// key. The order matters: a date written with hyphens is caught by DateTime.TryParse, and
        /// "-3" by int.TryParse, before the split on '-' could misread them. So "-3" means three
        /// months before StartDate, and "3" means three months after it.
        /// </summary>
        private DateTime? CalculateDate(string p, List<string> stack)
        {

            //So first firstly, check the the stack to check we aren't going manically deep
            if (stack.Count > base.Count)
            {
                // The stack cannot validly grow deeper than the number of milestones, so deeper
                // recursion is reported as a failure rather than carried on.
                throw new ParseException("Unable to calculate a date for this milestone".LocalisedWithComment("Milestones"), stack.Count());

            }

            if (string.IsNullOrEmpty(p) || p.Contains("Not Defined") || p.Trim() == "+")
            {
                return StartDate;
            }


            // A formula that is exactly a key already visited is a loop, except for CS, which
            // stands for the cashflow start date. For example, milestone X with formula "X" is
            // pushed by GetKeyDate, comes back here as "X", and throws.
            if (stack.Contains(p))
            {
                //Hmm, Start Date should refer to the cashflow start date
                if (p == cMilestone.CS)
                {
                    return StartDate;
                }
                throw new ParseException("Self referencing loop detected".LocalisedWithComment("Milestones"), stack.Count());
            }

            DateTime d;

            //Is this a date then ?
            if (DateTime.TryParse(p, out d))
            {
                return d;
            }


            //Ok, first check if its a month offset

            int i = 0;
            if (int.TryParse(p, out i))
            {
                if (StartDate.GetValue() != null)
                {
                    return StartDate.GetValue().Value.AddMonths(i);
                }
                return null;
            }

            if (string.IsNullOrEmpty(p))
            {
                return StartDate.GetValue();
            }

            try
            {
                // '+' is checked before '-', so a formula containing both is read as an addition.
                // An offset that does not parse counts as 0, so "FH+abc" gives FH's own date.
                var ws = p.Split('+');
                var ds = p.Split('-');
                if (ws.Length > 1)
                {
                    var kd = GetKeyDate(ws[0], stack);
                    if (kd == null)
                    {
                        return null;
                    }

                    int k = 0;
                    int.TryParse(ws[1], out k);

                    return kd.Value.AddMonths(k);
                }
                else if (ds.Length > 1)
                {
                    var kd = GetKeyDate(ds[0], stack);
                    if (kd == null)
                    {
                        return null;
                    }

                    int k = 0;
                    int.TryParse(ds[1], out k);

                    return kd.Value.AddMonths(0 - k);
                }
                else
                {
                    return GetKeyDate(p, stack);
                }

            }
            catch (ParseException pe)
            {
                throw pe;
            }
            catch (Exception ex)
            {
                Break();
                HelperFuncs.Writeline(ex);
                return null;
            }
        }


        /// <summary>
        /// Looks up the first milestone whose abbreviation equals the trimmed key. An unknown key
        /// gives null, not an error. The key is pushed onto the shared stack before the recursion
        /// into that milestone's stored Formula, so a chain such as A to B to A is found when A
        /// comes round again.
        /// </summary>
        private DateTime? GetKeyDate(string p, List<string> stack)
        {
            var item = this.Where(av => av.Abbreviation.GetValue() == p.Trim()).GetFirst();

            if (item == null)
            {
                return null;
            }

            if (stack == null)
            {
                stack = new List<string>();
            }

            if (stack.Contains(p))
            {
                throw new ParseException("Loop Detected".LocalisedWithComment("Milestones"), stack.Count());
            }

            stack.Add(p);
            return CalculateDate(item.Formula.GetValue(), stack);

        }


        /// <summary>
        /// The sort key is the date formatted from year down to ticks, followed by the
        /// abbreviation, so milestones are ordered by date and then by name. Undated milestones are
        /// keyed by abbreviation alone. Identical keys are logged and made unique with trailing '~'
        /// characters, so no milestone is dropped.
        /// </summary>
        [DependsOn(6647)]
        [DependsOn(6647, 6550)]
        public void Sort()
        {
            var nuSort = new SortedDictionary<string, cMilestone>();


            foreach (var item in this)
            {
                var nuK = string.Format("{0}{1}", item.Date.GetValue().HasValue ? item.Date.GetValue().Value.ToString("yyyyMMddHHmmssfffffff") : "", item.Abbreviation.GetValue());
                if (nuSort.ContainsKey(nuK))
                {
                    HelperFuncs.Writeline("Milestones are not consistent. Duplicates exist.");
                    while (nuSort.ContainsKey(nuK))
                    {
                        nuK += "~";
                    }
                }

                nuSort.Add(nuK, item);
            }

            bool changed = false;

            var vals = nuSort.Values.ToList();

            // Each item is moved to its index in the sorted list of values. A single Reset
            // notification is raised afterwards if anything moved.
            for (int i = 0; i < Count; i++)
            {
                //search for where we believe this item should be
                int indexOf = vals.IndexOf(this[i]);

                if (i != indexOf)
                {
                    changed = true;
                    Move(i, indexOf);
                }
            }


            if (changed)
            {
                OnChange(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));

            }



            //now lets check for a quick sanity check
            DateTime lastDate = DateTime.MinValue;

            // A final pass confirms that the dates never decrease. If they do, the whole sort runs
            // again.
            foreach (var item in this)
            {
                var date = item.Date.GetValue();
                if (date != null)
                {
                    if (lastDate > date)
                    {
                        Sort(); //lets try again
                        return;
                    }
                    lastDate = date.Value;
                }
            }

        }

        /// <summary>
        /// Gives an inclusive month count: if MonthsDifference gives 11, MonthsNumber is 12. A
        /// missing start date, a missing end date or the DateTime.MinValue end left by
        /// UpdateCashflowEndDate all give null.
        /// </summary>
        [DependsOn(6561)]
        [DependsOn(6562)]
        public void CalculateMonthsNumber()
        {
            if (StartDate.GetValue() == null)
            {
                MonthsNumber.SetValue(null);
                return;
            }
            else if (EndDate.GetValue() == null || EndDate.GetValue() == DateTime.MinValue)
            {
                MonthsNumber.SetValue(null);
                return;
            }
            else
            {
                MonthsNumber.SetValue(StartDate.GetValue().Value.MonthsDifference(EndDate.GetValue().Value) + 1);
            }
        }

        /// <summary>
        /// Uses propID 6544, while the standard milestones use 6543. The default abbreviation is
        /// not checked for uniqueness, so after two additions the indexer returns only the first of
        /// them.
        /// </summary>
        public void AddNewMilestone()
        {
            var nuMil = new cMilestone(this, 6544);

            nuMil.Abbreviation.SetValue("NE".LocalisedWithComment("Default short name for a new milestone"));
            nuMil.EventName.SetValue("New Event".LocalisedWithComment("Default name for a new milestone"));
            Add(nuMil);
        }

        /// <summary>
        /// Exact match on abbreviation only. Null or empty input returns null without a search.
        /// </summary>
        public cMilestone GetMilestoneByAbbreviation(string abbreviation)
        {
            if (string.IsNullOrEmpty(abbreviation))
            {
                return null;
            }
            foreach (cMilestone item in this)
            {
                if (item.Abbreviation.GetValue() == (abbreviation))
                {
                    return item;
                }
            }

            return null;
        }





        /// <summary>
        /// Copies EndDate to the appraisal's Milestones_EndDate.
        /// </summary>
        [DependsOn(6562)]
        public void EndDateChanged()
        {
            Cashflow.Appraisal.Milestones_EndDate.SetValue(EndDate.GetValue());
        }

        /// <summary>
        /// Copies MonthsNumber to the appraisal's Milestones_NumberOfMonths.
        /// </summary>
        [DependsOn(6571)]
        public void MonthsNumberChanged()
        {
            Cashflow.Appraisal.Milestones_NumberOfMonths.SetValue(MonthsNumber.GetValue());
        }

        /// <summary>
        /// Before removal, every top-level cashflow item that spreads from or to this milestone,
        /// matched by ID, is switched to Manual spreading and its milestone reference is cleared.
        /// Its children are checked the same way. Children are inspected only when their parent
        /// item matched. Removal comes last, so no cleared item is left pointing at a removed
        /// milestone. A null milestone does nothing.
        /// </summary>
        public void DeleteMilestone(cMilestone milestone)
        {

            if (milestone == null)
            {
                return;
            }

            foreach (cDevCashflowItem item in Cashflow)
            {
                if (item.SpreadingFromMilestone.GetValue() != null && item.SpreadingFromMilestone.GetValue().ID.GetValue() == milestone.ID.GetValue())
                {
                    item.SpreadMethod.SetValue(Interfaces.SpreadMethods.Manual);

                    foreach (cDevCashflowItem child in item.Children)
                    {
                        if (child.SpreadingFromMilestone.GetValue() != null && child.SpreadingFromMilestone.GetValue().ID.GetValue() == milestone.ID.GetValue())
                        {
                            child.SpreadMethod.SetValue(Interfaces.SpreadMethods.Manual);
                            child.SpreadingFromMilestone.SetValue(null);
                        }
                    }
                    item.SpreadingFromMilestone.SetValue(null);


                }

                if (item.SpreadingToMilestone.GetValue() != null && item.SpreadingToMilestone.GetValue().ID.GetValue() == milestone.ID.GetValue())
                {
                    item.SpreadMethod.SetValue(Interfaces.SpreadMethods.Manual);
                    foreach (cDevCashflowItem child in item.Children)
                    {
                        if (child.SpreadingToMilestone.GetValue() != null && child.SpreadingToMilestone.GetValue().ID.GetValue() == milestone.ID.GetValue())
                        {
                            child.SpreadMethod.SetValue(Interfaces.SpreadMethods.Manual);
                            child.SpreadingToMilestone.SetValue(null);
                        }
                    }
                    item.SpreadingToMilestone.SetValue(null); ;
                }

            }




            Remove(milestone);
        }

    }
}
