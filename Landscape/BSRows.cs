/*
 * Holds the rows of the benchmarking sensitivity grid, together with lookup lists loaded once from
 * the shared context. Those lists are every appraisal question sorted by localised text, the
 * appraisal types named "scheme appraisal" or "consolidation" (ignoring case), and display names
 * for the questions. Every change to the collection reruns CheckDuplicates. The first AddNew
 * overload wraps an existing KeyOutput. The second creates and submits a new one before wrapping
 * it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using LandscapeHelper;
using Landscape.Helper;
using Landscape.Helper.ThreadedCollections.old;
using System.IO;
using System.Windows;
using Landscape.Data;
using Interfaces;
using io = System.IO;
namespace Landscape
{
    /// <summary>
    /// Collection of all BSRows 
    /// </summary>
    public class BSRows : ThreadSafeCollection<BSRow>
    {
        public enum Props
        {
            MySelf,
            Questions,
            AppraisalTypes,
            QuestionNames
        }

        public BSRows()
            : base(null)
        {

            Questions = Connection.Context.AppraisalQuestions.ToList().OrderBy(q => q.LocalisedQuestion).ToList();
            AppraisalTypes = new List<AppraisalType>();
            // select only Scheme Appraisals and consolidated types
            foreach (AppraisalType t in Connection.Context.AppraisalTypes.OrderBy(t => t.atName).ToList())
                if (t.atName.ToLower() == "scheme appraisal" ||
                    t.atName.ToLower() == "consolidation")
                    AppraisalTypes.Add(t);
            // The names use the same "{question} ({fq name})" format as BSRow.QName, so the row's
            // text matches an entry here.
            QuestionNames = new List<string>();
            foreach (var q in Questions)
                QuestionNames.Add(String.Format("{0} ({1})", q.LocalisedQuestion, q.aqFqName));
            // Because Add inside addNew raises CollectionChanged, each new row triggers a full
            // duplicate check.
            CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(BSRows_CollectionChanged);
        }

        void BSRows_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            CheckDuplicates();
        }

        List<AppraisalQuestion> _Questions;
        [PropID((int)Props.Questions)]
        public List<AppraisalQuestion> Questions
        {
            get { return _Questions; }
            set
            {
                if (_Questions == value) return;
                _Questions = value;

                OnChange((int)Props.Questions, value);
            }
        }

        List<string> _QuestionNames;
        [PropID((int)Props.QuestionNames)]
        public List<string> QuestionNames
        {
            get { return _QuestionNames; }
            set
            {
                if (_QuestionNames == value) return;
                _QuestionNames = value;

                OnChange((int)Props.QuestionNames, value);
            }
        }

        List<AppraisalType> _AppraisalTypes;
        [PropID((int)Props.AppraisalTypes)]
        public List<AppraisalType> AppraisalTypes
        {
            get { return _AppraisalTypes; }
            set
            {
                if (_AppraisalTypes == value) return;
                _AppraisalTypes = value;

                OnChange((int)Props.AppraisalTypes, value);
            }
        }

        public void AddNew(KeyOutput ko)
        {
            // Looks up the output's question and type objects by ID in the cached lists.
            ko.AppraisalQuestion = LandscapeHelper.Helper.GetFirst<AppraisalQuestion>(Questions.Where(q => q.aqID == ko.koAppraisalQuestionID));
            ko.AppraisalType = LandscapeHelper.Helper.GetFirst<AppraisalType>(AppraisalTypes.Where(t => t.atID == ko.koAppraisalTypeID));
            addNew(ko);
        }
        public void AddNew(InputBasis input, LandscapeDBDataContext ctx)
        {
            // A new output gets the first type whose lowercase name contains "scheme", the first
            // question in sorted order, and the input basis as a short. It is submitted before the
            // row is added.
            KeyOutput ko = KeyOutput.Create(
                LandscapeHelper.Helper.GetFirst<AppraisalType>(AppraisalTypes.Where(at => at.atName.ToLower().Contains("scheme"))),
                LandscapeHelper.Helper.GetFirst<AppraisalQuestion>(Questions),
                (short)input,
                ctx);
            Connection.SubmitChanges(Connection.Context, true);
            addNew(ko);
        }

        private void addNew(KeyOutput ko)
        {
            BSRow bsr = new BSRow(this, ko);
            Add(bsr);
        }

        /// <summary>
        /// Iterates all rows and checks for duplicate questions, flagging each accordingly.
        /// </summary>
        public void CheckDuplicates()
        {

            // Compares each row with every other row, so the cost grows with the square of the row
            // count. For example, rows with question IDs 5, 5 and 7 give true, true and false.
            foreach (BSRow row in this)
            {
                row.IsDuplicate = checkDuplicate(row);
            }


        }
        /// <summary>
        /// Returns true if the given row has a user-selected question that is already listed in the collection.
        /// </summary>
        /// <param name="row">The row to check</param>
        /// <returns>Duplicate status</returns>
        private bool checkDuplicate(BSRow row)
        {
            foreach (BSRow r in this)
            {
                // Rows are compared by reference, so a row never counts as a duplicate of itself.
                if (r == row)
                    continue;
                if (r.Data.koAppraisalQuestionID == row.Data.koAppraisalQuestionID)
                    return true;
            }
            return false;
        }


    }
}
