/*
 * Represents one percentage entry of a spreadable cash-flow item, tied to a named milestone that
 * sets the month the entry starts from. Initialisation binds Item to the parent or the parent's
 * parent, and one of them must be an ISpreadable. When FromMilestone changes, the milestone is
 * looked up on the top-level business appraisal, and its month and date are copied into FromMonth
 * and Date. When Percentage changes, the owning cDevCashflowItem is told through PercentageChange.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

using Newtonsoft.Json;

using DRABETRO.BL.Core;

namespace ProValLS.BusinessRules
{
    [Attributes.DefaultGenericType(typeof(cDevCashflowItemPercentage))]
    public class cDevCashflowItemPercentage : cProValBase
    {
        public QueueNode QueueNode_FromMilestoneChanged { get; set; }
        public QueueNode QueueNode_CalculatePercentage { get; set; }
        public QueueNode QueueNode_CalculateFromMonth { get; set; }
        [XmlIgnore]
        [JsonIgnore]
        public Interfaces.ISpreadable Item { get; set; }

        public cDevCashflowItemPercentage(ICalculator parent, int propID) : this(parent, null, propID) { }
        public cDevCashflowItemPercentage(ICalculator parent, PropertyInfo parentProperty, int propID) : 
            base(parent, parentProperty, propID, null, null) { }
        /// <summary>
        /// Checks the direct parent first and then one level up; no higher ancestor is tried.
        /// </summary>
        protected override void PrepareInitialisation(ICalculator parent)
        {
            Item = parent as Interfaces.ISpreadable;
            if (Item == null) Item = parent.ParentElement as Interfaces.ISpreadable;
            if (Item == null) throw new ArgumentException("I expected \"parent\" to be a ISpreadable.");
        }

        [PropID(6638)]
        public AnswerLight<decimal> Percentage { get; internal set; }

        [PropID(6639)]
        public AnswerLight<string> FromMilestone { get; internal set; }

        /// <summary>
        /// Returns null when the top parent is not a cBusinessAppraisal. Otherwise the milestone is
        /// found in DevCashflow.Milestones using the FromMilestone text.
        /// </summary>
        public cMilestone GetMilestone()
        {
            if (TopParentElement is cBusinessAppraisal)
            {
                return (TopParentElement as cBusinessAppraisal).DevCashflow.Milestones[(string)FromMilestone];
            }
            return null;
        }

        /// <summary>
        /// Tagged with PropID 6639, which is the ID of FromMilestone. FromMonth is stored one less
        /// than the milestone's month, so milestone month 5 gives FromMonth 4. When the milestone
        /// has no month, nothing is updated, including Date.
        /// </summary>
        [DependsOn(6639)]
        public void FromMilestoneChanged()
        {
            var Milestone = GetMilestone();
            if (Milestone != null)
            {
                if (Milestone.Months.GetValue().HasValue)
                {
                    FromMonth.SetValue(Milestone.Months.GetValue().Value - 1);
                    Date.SetValue(Milestone.Date.GetValue().HasValue ? Milestone.Date.GetValue().Value.ToString("MMM yyyy") : null);
                }
            }
        }

        [PropID(6640)]
        public AnswerLight<string> Date { get; internal set; }		//formatted as "MMM yyyy" (Month and Year only)

        [PropID(6641)]
        public AnswerLight<int> FromMonth { get; internal set; }

        [PropID(6642)]
        public AnswerLight<bool> Delete { get; internal set; }

        public override bool saxDeferDeserilisationAttribute(string name)
        {
            List<string> ignore = new List<string>();

            return ignore.Contains(name);
        }

        [DRABETRO.BL.Core.DependsOn(6638)]
        public void CalculatePercentage()
        {
            if (ParentElement is cDevCashflowItem)
            {
                (ParentElement as cDevCashflowItem).PercentageChange();
            }
        }

        public override void Dispose()
        {
            Item = null;
            base.Dispose();
        }

    } // end class cDevCashflowItemPercentage
}
