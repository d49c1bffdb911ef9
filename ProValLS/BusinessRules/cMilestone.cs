/*
 * Models one milestone inside a cMilestones collection: its abbreviation, name, month, date and a
 * formula that places it relative to another milestone. Monitor methods carry DependsOn with the
 * PropID of the answer they follow. SplitFormula parses Formula into the referenced milestone
 * (FormulaAbbreviation) and a month offset (FormulaOffset). BuildFormula joins those two back into
 * Formula, which is why it is marked Affects(6549). The parent collection, held in Milestones from
 * PrepareInitialisation until Dispose, is used for every abbreviation lookup. On load,
 * FormulaAbbreviation is deferred and then matched by abbreviation among the loaded milestones.
 */
using Newtonsoft.Json;
using DRABETRO.BL.Core;
using SelleRia;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using Newtonsoft.Json.Linq;

using DateTime = System.DateTime;
using InvalidOperationException = System.InvalidOperationException;
using NotSupportedException = System.NotSupportedException;
using Math = System.Math;
using TimeSpan = System.TimeSpan;
using Type = System.Type;
using ArgumentException = System.ArgumentException;
using Regex = System.Text.RegularExpressions.Regex;
using GroupCollection = System.Text.RegularExpressions.GroupCollection;
using DivideByZeroException = System.DivideByZeroException;
using String = System.String;
using Text = System.Text.RegularExpressions;

namespace ProValLS.BusinessRules
{
    public class cMilestone : cProValBase
    {
        /// <summary>
        /// These abbreviations are copied from configuration once, when the type is initialised.
        /// Later edits to the configuration do not reach them, and the Abbreviation comparisons
        /// below use these copied values.
        /// </summary>
        public static string FS = cAppraisalSharedProperies.Configuration.FirstSaleMiletone;
        public static string LS = cAppraisalSharedProperies.Configuration.LastSaleMilestone;
        public static string CS = cAppraisalSharedProperies.Configuration.CashflowStartMilestone;
        public static string PC = cAppraisalSharedProperies.Configuration.PracticalCompletionMilestone;
        public static string EoC = cAppraisalSharedProperies.Configuration.ExchangeOfContractsMilestone;
        public static string LCL = cAppraisalSharedProperies.Configuration.LegalCompletionMilestone;
        public static string SoS = cAppraisalSharedProperies.Configuration.StartOnSiteMilestone;
        public static string FH = cAppraisalSharedProperies.Configuration.FirstHandoverMilestone;
        public static string R = cAppraisalSharedProperies.Configuration.RetentionMilestone;

        /// <summary>
        /// SplitFormula treats any formula that contains this text as having no referenced
        /// milestone.
        /// </summary>
        public const string NotDefinedEvent = "Not Defined";

        public QueueNode QueueNode_FormulaAbbreviationNameChanged { get; set; }
        public QueueNode QueueNode_FormulaAbbreviationChanged { get; set; }
        public QueueNode QueueNode_AbbreviationChanged { get; set; }
        public QueueNode QueueNode_MonthChanged { get; set; }
        public QueueNode QueueNode_FormuaOffsetChanged { get; set; }
        public QueueNode QueueNode_RenameAbbr { get; set; }
        public QueueNode QueueNode_MilestoneNameChanged { get; set; }
        public QueueNode QueueNode_SplitFormula { get; set; }
        public QueueNode QueueNode_BuildFormula { get; set; }
        public QueueNode QueueNode_SetIsCashflowStart { get; set; }
        public QueueNode QueueNode_SetValue { get; set; }

        [XmlIgnore, JsonIgnore]
        public cMilestones Milestones { get; protected set; }

        /// <summary>
        /// Chains to the full base constructor with no parent property.
        /// </summary>
        public cMilestone(ICalculator parent, int propID)
            : this(parent, null, propID)
        { }

        public cMilestone(ICalculator parent, System.Reflection.PropertyInfo parentProperty, int propID)
            : base(parent, parentProperty, propID)
        {

            // Every new milestone gets a fresh Guid here. The constructor that takes an id
            // overwrites it afterwards.
            ID.SetValue(Guid.NewGuid());
            // The resource comment describes three sections: positive offsets, negative offsets
            // and zero.
            FormulaOffset.SetFormat(International.LocalisedWithComment("# month(s) after;# month(s) before; same as ", "format for milestone formulae: +ve numbers;-ve numbers;zero"));
        }

        public cMilestone(ICalculator parent,
                          System.Reflection.PropertyInfo parentProperty,
                          int propID,
                          Guid id,
                          string name,
                          string abbrev,
                          string defaultFormula,
                          bool isProtected) : this(parent, parentProperty, propID)
        {
            // These run after the chained constructor, so the given id replaces the random Guid it
            // set.
            ID.SetValue(id);
            EventName.SetValue(name);
            Abbreviation.SetValue(abbrev);
            Formula.SetValue(defaultFormula);
            IsProtected.SetValue(isProtected);
        }


        protected override void PrepareInitialisation(ICalculator parent)
        {
            // A milestone can only live under a cMilestones collection. Any other parent throws
            // here, because later lookups go through Milestones.
            Milestones = parent as cMilestones;
            if (Milestones == null) throw new ArgumentException("I expected \"parent\" to be a cMilestones.");
        }

        public override void AfterDeserialize()
        {
            base.AfterDeserialize();
        }

        [PropIDAttribute(6544)]
        public AnswerLight<Guid> ID { get; internal set; }
        [PropIDAttribute(6546)]
        public Answer<string> Abbreviation { get; internal set; }
        [PropIDAttribute(6547)]
        public Answer<string> Value { get; internal set; }
        [PropIDAttribute(6548)]
        public Answer<string> EventName { get; internal set; }
        [PropIDAttribute(6549)]
        public Answer<string> Formula { get; internal set; }
        [PropIDAttribute(6550)]
        public Answer<DateTime?> Date { get; internal set; }
        [PropIDAttribute(6551)]
        public Answer<int?> Months { get; internal set; }
        [PropIDAttribute(6552)]
        public Answer<cMilestone> FormulaAbbreviation { get; internal set; }
        [PropIDAttribute(6553)]
        public Answer<string> FormulaAbbreviationName { get; internal set; }

        //For Monitor
        [DependsOn(6553)]
        public void FormulaAbbreviationNameChanged()
        {
            // Turns the typed abbreviation into the milestone object. FormulaAbbreviationChanged
            // writes the name back from the object, which keeps the two answers paired.
            FormulaAbbreviation.SetValue(Milestones.GetMilestoneByAbbreviation(FormulaAbbreviationName.GetValue()));

        }
        [PropIDAttribute(6554)] public Answer<int?> FormulaOffset { get; internal set; }
        [PropIDAttribute(6555)] public AnswerLight<string> Warning { get; internal set; }
        [PropIDAttribute(6556)] public AnswerLight<string> Notes { get; internal set; }

        [XmlIgnore, JsonIgnore, PropIDAttribute(6557)]
        public AnswerLight<bool> IsCashflowStart { get; internal set; }
        [PropIDAttribute(6558)]
        public AnswerLight<bool> IsProtected { get; internal set; }
        [XmlIgnore, JsonIgnore, PropIDAttribute(6559)]
        public AnswerLight<bool> IsReadOnlyMilestone { get; internal set; }

        //For Monitor
        [DependsOn(6552)]
        public void FormulaAbbreviationChanged()
        {
            // Clearing the reference to null leaves FormulaAbbreviationName as it was.
            if(FormulaAbbreviation.GetValue() != null)
            {
                FormulaAbbreviationName.SetValue(FormulaAbbreviation.GetValue().Abbreviation.GetValue());
            }

        }

        //For Monitor 
        [DependsOn(6546)]
        public void AbbreviationChanged()
        {
            // Only FS, LS, PC and CS make a milestone read-only. The other configured
            // abbreviations leave it editable.
            if (Abbreviation.GetValue() == FS || Abbreviation.GetValue() == LS
                || Abbreviation.GetValue() == PC || Abbreviation.GetValue() == CS)
            {
                IsReadOnlyMilestone.SetValue(true);
            }
            else
            {
                IsReadOnlyMilestone.SetValue(false);
            }
        }

        //For Monitor
        [DependsOn(6551)]
        public void MonthChanged()
        {
            // A null Months compares false and changes nothing. For example, Months = 0 resets the
            // formula to CS with offset 0, which pins the milestone to the cashflow start.
            if (Months.GetValue() < 1)
            {
                Formula.SetValue(CS);
                FormulaOffset.SetValue(0);
            }

            CheckMaxDevelopmentMonthsWarning();
        }

        /// <summary>
        /// Check if the Milestone month is bigger than the configured maximum development months
        /// </summary>
        internal void CheckMaxDevelopmentMonthsWarning()
        {
            // A null month compares false, so no warning is set. A configured maximum of 0 or less
            // also suppresses the warning.
            if (Months.GetValue() > cAppraisalSharedProperies.Configuration.MaxDevelopmentMonths)
            {
                if (cAppraisalSharedProperies.Configuration.MaxDevelopmentMonths > 0)
                    this.Warning.SetValue(International.LocalisedWithComment(String.Format("The development cashflow is limited to {0} months.", cAppraisalSharedProperies.Configuration.MaxDevelopmentMonths), "Milestone too late warning"));
            }
        }

        //For Monitor
        [DependsOn(6554)]
        public void FormuaOffsetChanged()
        {
            // Editable milestones keep offsets only within -120..120 months. For example, 121
            // becomes 0 while -120 is kept. Read-only milestones and a null offset are left
            // untouched.
            if (!IsReadOnlyMilestone.GetValue() && (FormulaOffset.GetValue() < -120 || FormulaOffset.GetValue() > 120))
            {
                FormulaOffset.SetValue(0);
            }
        }

        //For Monitor
        [DependsOn(6546)]
        public void RenameAbbr()
        {
            // A case-insensitive clash with another milestone appends "1" and stops the loop. For
            // example, "PC" next to an existing "pc" becomes "PC1". Otherwise, each other
            // milestone whose reference is checked against this ID gets its formula rebuilt with
            // the new abbreviation.
            foreach (cMilestone milestone in Milestones)
            {
                if (milestone.ID.GetValue() != this.ID.GetValue())
                {
                    if (String.Equals(milestone.Abbreviation.GetValue(), this.Abbreviation.GetValue(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        this.Abbreviation.SetValue(string.Format("{0}1", this.Abbreviation.GetValue()));
                        return;
                    }

                    var w = milestone.FormulaAbbreviation.GetValue();
                    if (w != null && w.ID == this.ID.GetValue())
                        milestone.BuildFormula();
                }
            }
        }

        //For Monitor
        [DependsOn(6548)]
        public void MilestoneNameChanged()
        {
            // Any change of name resets the NPV milestones on the owning appraisal, reached
            // through the collection's cashflow.
            this.Milestones.Cashflow.Appraisal.ResetNpvMilestones();
        }

        //For Monitor
        [DependsOn(6549)]
        public void SplitFormula()
        {
            // An empty formula leaves the current reference and offset as they are.
            if (String.IsNullOrEmpty(Formula.GetValue()))
                return;

            if (Formula.GetValue().Contains(NotDefinedEvent))
            {
                this.FormulaAbbreviation.SetValue(null);
                this.FormulaOffset.SetValue(0);
                return;
            }
            // The optional first group is a letter followed by letters or digits. The second group
            // is an optional sign and digits. For example, "PC+3" gives "PC" and 3, "PC-2" gives
            // "PC" and -2, and "PC" alone has an empty second group, so TryParse fails and the
            // offset becomes 0.
            Regex regMilestoneFormula = new Regex(@"([A-Za-z][A-Za-z0-9]*)?([+-]?[0-9]*)");
            GroupCollection gcMilestone = regMilestoneFormula.Match(Formula.GetValue()).Groups;
            if (gcMilestone.Count > 1)
            {
                this.FormulaAbbreviationName.SetValue(gcMilestone[1].Value);
                this.FormulaAbbreviation.SetValue(this.Milestones.GetMilestoneByAbbreviation(this.FormulaAbbreviationName.GetValue()));
            }
            int offset;
            if (gcMilestone.Count > 2 && int.TryParse(gcMilestone[2].Value, out offset))
            {
                this.FormulaOffset.SetValue(offset);
            }
            else
            {
                this.FormulaOffset.SetValue(0);
            }
        }
        //BuildFormula() is called by changes to FormulaOffset and FormulaAbbreviation, combines them into
        //the formula string
        //causes SplitFormula() to be run afterwards
        //For Monitor
        [DependsOn(6552)]
        [DependsOn(6554)]
        [Affects(6549)]
        public void BuildFormula()
        {
            // ToString on the referenced milestone returns its abbreviation, or an empty string.
            String sMilestoneString = string.Empty;
            if (this.FormulaAbbreviation.GetValue() != null)
                sMilestoneString = this.FormulaAbbreviation.GetValue().ToString();

            //checking for cyclic references
            if (this.Abbreviation.GetValue() == sMilestoneString)
            {
                this.FormulaAbbreviation.SetValue(null);
                return;
            }
            // The offset picks the layout. For example, with "PC": 0 gives "PC", -2 gives "PC-2"
            // (the sign comes from the number), and 3 gives "PC+3".
            if (this.FormulaOffset.GetValue() == 0)
            {
                this.Formula.SetValue(sMilestoneString.ToString());
                return;
            }
            else if (this.FormulaOffset.GetValue() < 0)
            {
                this.Formula.SetValue(string.Format("{0}{1}", sMilestoneString, this.FormulaOffset.GetValue()));
                return;
            }
            this.Formula.SetValue(string.Format("{0}+{1}", sMilestoneString, this.FormulaOffset.GetValue()));
        }

        /// <summary>
        /// Builds the same strings as BuildFormula but only returns them. It skips the
        /// self-reference check and does not write Formula.
        /// </summary>
        public string buildFormula()
        {
            String sMilestoneString = string.Empty;
            if (this.FormulaAbbreviation.GetValue() != null)
                sMilestoneString = this.FormulaAbbreviation.GetValue().ToString();
            if (this.FormulaOffset.GetValue() == 0)
                return sMilestoneString.ToString();
            else if (this.FormulaOffset.GetValue() < 0)
                return string.Format("{0}{1}", sMilestoneString, this.FormulaOffset.GetValue());
            return string.Format("{0}+{1}", sMilestoneString, this.FormulaOffset.GetValue());
        }

        //For Monitor
        [DependsOn(6546)]
        public void SetIsCashflowStart()
        {
            // True only for a non-empty abbreviation equal to the configured CS.
            if (!string.IsNullOrEmpty(Abbreviation.GetValue()) && Abbreviation.GetValue() == CS)
                IsCashflowStart.SetValue(true);
            else
                IsCashflowStart.SetValue(false);

        }

        //For Monitor
        [DependsOn(6546)]
        public void SetValue()
        {
            // Value always mirrors the abbreviation.
            Value.SetValue(Abbreviation.GetValue());
        }


        public override string ToString()
        {
            string result = null;
            // Checks the answer object itself, which may not be created yet, before reading it.
            if (this.Abbreviation != null)
                result = Abbreviation.GetValue();

            return result ?? string.Empty;
        }

        public override bool saxDeferDeserilisationAttribute(string name)
        {
            // FormulaAbbreviation holds another milestone, saved as that milestone's abbreviation,
            // so it has to wait until the siblings exist.
            List<string> deferredDeserialisations = new List<string>{
                "FormulaAbbreviation"
            };
            return deferredDeserialisations.Contains(name);
        }

        public override void saxFinishDeferredSerialisation(string name, string value)
        {
            if (name == "FormulaAbbreviation")
            {
                // The match is exact and case-sensitive on the stored abbreviation. No match sets
                // the reference to null.
                var formulaMilestone = this.Milestones
                        .FirstOrDefault(m => m.Abbreviation.GetValue() == value);

                this.FormulaAbbreviation
                    .SetValue(formulaMilestone);
            }
        }

        public override void Dispose()
        {
            // Drops the back-reference to the collection before the base class disposes its
            // answers.
            Milestones = null;
            base.Dispose();
        }
    }
}
