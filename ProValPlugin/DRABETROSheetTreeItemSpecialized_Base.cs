/*
 * A tree item for sheet rows that belong to one appraisal question; it keeps its child rows in
 * step with a list of "to" values and reacts when unit types are added or removed. The constructor
 * stores the plugin host, the question and the units flag, then calls Init, which subscribes to
 * the host's UnitTypes collection. When that collection changes, each added or removed unit type
 * goes to AddListener or RemoveListener with the question's qualified name, minus "UnitType.", and
 * the control is rebuilt once. The base AddListener and RemoveListener throw, so a subclass must
 * override them before any unit type changes. CheckNumberOfRows inserts, appends or trims child
 * rows so their count matches the list it is given, and gives each new row a ToYearPanel header.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Xml.Serialization;
using System.Collections.Specialized;

using System.Windows.Controls;
using System.Windows.Media;

using LandscapeHelper;

using Landscape.Data;
using ProValLS.BusinessRules;
using MibeTo;
using ProValPlugin.Sections;

namespace ProValPlugin
{
    public class DRABETROSheetTreeItemSpecialized_Base : DRABETROSheetTreeItem
    {
        public DRABETROSheetTreeItemSpecialized_Base(IProVal proVal, AppraisalQuestion question, bool hasUnits)
        {
            ProVal = proVal;
            Question = question;
            HasUnits = hasUnits;

            // Init reads ProVal.UnitTypes, so it can only run after ProVal has been assigned.
            Init();
        }

        [XmlIgnore]
        internal IProVal ProVal { get; set; }

        [XmlIgnore]
        internal bool HasUnits { get; set; }

        internal string FqName
        {
            get
            {
                // Goes through ProperQuestion, so the name comes from the context's entity rather
                // than from the object held in Question.
                var question = ProperQuestion;
                if (question == null)
                    return null;
                // Replace removes every occurrence of "UnitType.", not only a leading one;
                // "UnitType.Area" becomes "Area".
                return question.aqFqName.Replace("UnitType.", string.Empty);
            }
        }

        internal AppraisalQuestion ProperQuestion
        {
            get
            {
                // Returns null when Question is not an AppraisalQuestion; otherwise it returns the
                // single entity in Connection.Context whose aqFqName matches Question's.
                var q = Question as AppraisalQuestion;
                if (q == null)
                    return null;
                return Connection.Context.AppraisalQuestions.SingleEntity(qq => qq.aqFqName == q.aqFqName);
            }
        }

        internal virtual void Init()
        {
            ProVal.UnitTypes.CollectionChanged += UnitTypes_CollectionChanged;
        }

        internal virtual void CheckNumberOfRows(List<short> toyears)
        {
            var question = ProperQuestion;
            if (question == null)
                return;

            // An empty list still leads to one row, which gets a panel with no ToValue set.
            int count = toyears.Count;
            if (count == 0)
                count = 1;

            // First pass walks the existing rows in order and stops at the first missing row or at
            // a header that is not a ToYearPanel. Where a panel's ToValue is greater than the list
            // value at the same index, a row carrying that value is inserted before it. For
            // example, rows [10, 15] with a list of [5, 10, 15] get a row for 5 inserted at index
            // 0; the later rows then line up and nothing more is inserted.
            for (int i = 0; i < count; i++)
            {
                if (Children.Count <= i || Children[i] == null)
                    break;

                var panel = Children[i].Header as ToYearPanel;
                if (panel == null)
                    break;

                if (i < toyears.Count && panel.ToValue > toyears[i])
                {
                    // The index is cast to byte, so it wraps above 255.
                    DRABETROSheetTreeItem row = InsertChildren(i, (byte)i);
                    row.Question = question;
                    var newPanel = new ToYearPanel() { Question = question, ToValue = toyears[i] };
                    newPanel.RowItem = row;
                    row.Header = newPanel;
                    // A new row is locked and greyed when the question is always read-only, when
                    // the section is a read-only AppraisalSection, or when the appraisal is a
                    // consolidation.
                    if (question.IsAlwaysReadOnly || (Section is AppraisalSection && (Section as AppraisalSection).ReadOnly || ProVal.Appraisal.IsConsolidation))
                    {
                        newPanel.cb_to.IsReadOnly = true;
                        newPanel.ForceReadOnly = true;
                        newPanel.cb_to.Background = Brushes.LightGray;
                    }
                }
            }

            // Second pass adds rows until the count is reached; when no insertion position is
            // found, the row is appended at the end and its panel gets no ToValue.
            while (Children.Count < count)
            {
                DRABETROSheetTreeItem row = null;
                for (int i = 0; i < count; i++)
                {
                    if (Children.Count >= i || Children[i] == null)
                        break;

                    var panel = Children[i].Header as ToYearPanel;
                    if (panel == null)
                        break;

                    if (panel.ToValue > toyears[i])
                        row = InsertChildren(i, (byte)i);
                }

                if (row == null)
                    row = InsertChildren();

                row.Question = question;
                var newPanel = new ToYearPanel() { Question = question };
                newPanel.RowItem = row;
                row.Header = newPanel;
                if (question.IsAlwaysReadOnly || ProVal.Appraisal.IsConsolidation || Section is AppraisalSection && (Section as AppraisalSection).ReadOnly)
                {
                    newPanel.cb_to.IsReadOnly = true;
                    newPanel.ForceReadOnly = true;
                    newPanel.cb_to.Background = Brushes.LightGray;
                }
            }

            // Extra rows are removed from the end backwards, so the remaining indexes stay valid
            // during removal.
            if (Children.Count > count)
            {
                for (int i = Children.Count - 1; i >= count; i--)
                    Children.RemoveAt(i);
            }
        }

        internal virtual void AddListener(cUnitType unit, string colName)
        {
            throw new Exception("This method should be overriden!");
        }

        internal virtual void RemoveListener(cUnitType unit, string colName)
        {
            throw new Exception("This method should be overriden!");
        }

        /// <summary>
        /// Handles only Add and Remove; Replace, Move and Reset leave changed false and trigger no
        /// rebuild.
        /// </summary>
        private void UnitTypes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var question = ProperQuestion;
            if (question == null)
                return;

            bool changed = false;
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (cUnitType unit in e.NewItems)
                    {
                        AddListener(unit, question.aqFqName.Replace("UnitType.", string.Empty));
                    }
                    changed = true;
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (cUnitType unit in e.OldItems)
                    {
                        RemoveListener(unit, question.aqFqName.Replace("UnitType.", string.Empty));
                    }
                    changed = true;
                    break;
            }

            // Rebuilds once per event, after every listener for the batch has been attached or
            // detached.
            if (changed)
                RebuildControl();
        }
    }
}
