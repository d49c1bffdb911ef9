/*
 * One row of the benchmarking sensitivity grid, wrapping a KeyOutput record. Properties notify
 * through OnChange under their Props ID. The constructor must set ParentCol before QName, because
 * the QName setter reads the parent's question list. A PropertyChanged handler on the wrapped
 * KeyOutput keeps the benchmarking and sensitivity sequence numbers distinct across the parent
 * collection. It also rechecks duplicate questions when the question ID changes and recalculates
 * the format when the input basis changes. Setting Delete to true removes the record from the
 * database and the row from its collection.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using LandscapeHelper;
using Landscape.Helper;
using Landscape.Helper.ThreadedCollections.old;
using System.Windows;
using Landscape.Data;
using Interfaces;

namespace Landscape
{
    /// <summary>
    /// One row in the benchmarking sensitivity output
    /// </summary>
    public class BSRow : LightBindingSource
    {

        /// <summary>
        /// Each value is cast to int as the ID passed to PropID and OnChange.
        /// </summary>
        public enum Props
        {
            Data,
            Delete,
            ParentCol,
            QName,
            IsDuplicate

        }



        BSRows _ParentCol;
        [PropID((int)Props.ParentCol)]
        public BSRows ParentCol
        {
            get { return _ParentCol; }
            set
            {
                if (_ParentCol == value) return;
                _ParentCol = value;

                OnChange((int)Props.ParentCol, value);
            }
        }

        KeyOutput _Data;
        [PropID((int)Props.Data)]
        public KeyOutput Data
        {
            get { return _Data; }
            set
            {
                if (_Data == value) return;
                _Data = value;

                OnChange((int)Props.Data, value);
            }
        }

        string _QName;
        /// <summary>
        /// We couldn't do binding directly on the kodata. We need to create a property that gets and sets the parameter on the AppraisalQuestion for the BSRow
        /// </summary>
        [PropID((int)Props.QName)]
        public string QName
        {
            get { return _QName; }
            set
            {
                if (_QName == value) return;
                _QName = value;

                // If the text differs from the current question's ToString, the setter picks the
                // first question in the parent's list with that exact text.
                if (Data != null && Data.AppraisalQuestion.ToString() != value)
                    Data.AppraisalQuestion = ParentCol.Questions.Where(q => q.ToString() == value).GetFirst();

                Data.CalculateFormat();
                OnChange((int)Props.QName, value);
            }
        }

        /// <summary>
        /// Reads and writes straight through to Data without raising OnChange; the setter also
        /// recalculates the format.
        /// </summary>
        public AppraisalQuestion Question
        {
            get
            {
                return Data.AppraisalQuestion;
            }
            set
            {
                Data.AppraisalQuestion = value;
                Data.CalculateFormat();
            }
        }


        public BSRow(BSRows parent, KeyOutput ko)
        {
            // ParentCol is assigned before QName because the QName setter looks up
            // ParentCol.Questions.
            ParentCol = parent;
            Data = ko;

            // Uses the same "question (fq name)" format that BSRows uses to build QuestionNames.
            QName = string.Format("{0} ({1})", Data.AppraisalQuestion.LocalisedQuestion, Data.AppraisalQuestion.aqFqName);
            Data.PropertyChanged += new PropertyChangedEventHandler(Data_PropertyChanged);
        }

        void Data_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The first pass only detects a clash, and the second pass shifts. For example, with
            // sequences 1, 2, 3, setting the third row to 2 clashes with the second row, so every
            // other row at 2 or above gets +1 and the second row becomes 3. With 1, 2, 4, setting
            // one row to 3 clashes with nothing, so nothing moves.
            if (e.PropertyName == "koBenchmarkingSequence")
            {
                bool hasDuplicates = false;
                //if the new sequence is the same as the sequence of another row, increase the sequence of all subsequent rows
                foreach (BSRow row in this.ParentCol)
                {
                    if (row.Data.koID != Data.koID && row.Data.koBenchmarkingSequence == Data.koBenchmarkingSequence)
                    {
                        hasDuplicates = true;
                        break;
                    }
                }

                if (hasDuplicates)
                {
                    foreach (BSRow row in this.ParentCol)
                    {
                        if (row.Data.koID != Data.koID && row.Data.koBenchmarkingSequence >= Data.koBenchmarkingSequence)
                        {
                            row.Data.koBenchmarkingSequence = row.Data.koBenchmarkingSequence + 1;
                        }
                    }
                }
            }
            else if (e.PropertyName == "koSensivitySequence")
            {
                // Follows the same shifting rule as the benchmarking sequence, applied separately
                // to koSensivitySequence.
                bool hasDuplicates = false;
                //if the new sequence is the same as the sequence of another row, increase the sequence of all subsequent rows
                foreach (BSRow row in this.ParentCol)
                {
                    if (row.Data.koID != Data.koID && row.Data.koSensivitySequence == Data.koSensivitySequence)
                    {
                        hasDuplicates = true;
                        break;
                    }
                }
                if (hasDuplicates)
                {
                    foreach (BSRow row in this.ParentCol)
                    {
                        if (row.Data.koID != Data.koID && row.Data.koSensivitySequence >= Data.koSensivitySequence)
                        {
                            row.Data.koSensivitySequence = row.Data.koSensivitySequence + 1;
                        }
                    }
                }
            }
            else if (e.PropertyName == "koAppraisalQuestionID")
            {
                // Changing the question can create or clear duplicates on other rows, so all rows
                // are flagged again.
                ParentCol.CheckDuplicates();
            }
            else if (e.PropertyName == "koInputBasis")
            {
                this.Data.CalculateFormat();
            }
        }

        bool _IsDuplicate;
        [PropID((int)Props.IsDuplicate)]
        public bool IsDuplicate
        {
            get { return _IsDuplicate; }
            set
            {
                if (_IsDuplicate == value) return;
                _IsDuplicate = value;

                OnChange((int)Props.IsDuplicate, value);
            }
        }

        bool _Delete;
        [PropID((int)Props.Delete)]
        public bool Delete
        {
            get { return _Delete; }
            set
            {
                if (_Delete == value) return;
                _Delete = value;
                // DeleteChanged runs before listeners are told about the change; setting Delete
                // back to false does nothing.
                DeleteChanged();
                OnChange((int)Props.Delete, value);
            }
        }

        [DependsOn((int)Props.Delete)]
        public void DeleteChanged()
        {
            if (Delete)
            {
                // Deletes and submits at once, then removes the row from the parent collection,
                // whose CollectionChanged handler rechecks duplicates.
                Data.DeleteOnSubmit(Connection.Context);
                Connection.SubmitChanges(Connection.Context, false);
                ParentCol.Remove(this);
            }
        }
    }
}
