/*
 * Builds a tree for one appraisal section of one appraisal type. Each node holds its input and
 * output questions, and its own collection items are the child sections. The constructor creates
 * the question collections and a UDQQuestionsInSections list, then sets Type and Sequence and
 * calls Initialise, which needs both. A question goes to OutputQuestions when its
 * aqReadOnlyFormula contains "true" in any letter case, and to InputQuestions otherwise.
 * AddSequenceToList and DeleteSequenceFromList search the tree depth first and stop at the first
 * match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Landscape.Data;
using Landscape.Helper.ThreadedCollections.old;
using LandscapeHelper;
using SelleRia;

namespace Landscape.Business.Data
{
	public class UDQAppraisalSection : ThreadSafeCollection<UDQAppraisalSection>, UDQidentifier, IID
	{
		#region Properties

		/// <summary>
		/// Numbered from 0, so MySelf is 0, the propID this class passes to its base.
		/// </summary>
		public enum Props
		{
			MySelf,
			Type,
			InputQuestions,
			OutputQuestions,
			Sequence,
			QuestionsInSections
		}

		private UDQAppraisalType _Type;
		[PropID((int)Props.Type)]
		public UDQAppraisalType Type
		{
			get { return _Type; }
			set
			{
				if (_Type == value)
					return;
				_Type = value;
				OnChange((int)Props.Type, value);
			}
		}

		private AppraisalQuestionSequence _Sequence;
		[PropID((int)Props.Sequence)]
		public AppraisalQuestionSequence Sequence
		{
			get { return _Sequence; }
			set
			{
				if (_Sequence == value)
					return;
				_Sequence = value;
				OnChange((int)Props.Sequence, value);
			}
		}

		private UDQInputQuestions _InputQuestions;
		[PropID((int)Props.InputQuestions)]
		public UDQInputQuestions InputQuestions
		{
			get { return _InputQuestions; }
			set
			{
				if (_InputQuestions == value)
					return;
				_InputQuestions = value;
				OnChange((int)Props.InputQuestions, value);
			}
		}

		private UDQOutputQuestions _OutputQuestions;
		[PropID((int)Props.OutputQuestions)]
		public UDQOutputQuestions OutputQuestions
		{
			get { return _OutputQuestions; }
			set
			{
				if (_OutputQuestions == value)
					return;
				_OutputQuestions = value;
				OnChange((int)Props.OutputQuestions, value);
			}
		}

		private UDQQuestionsInSections _QuestionsInSections;
		[PropID((int)Props.QuestionsInSections)]
		public UDQQuestionsInSections QuestionsInSections
		{
			get { return _QuestionsInSections; }
			set
			{
				if (_QuestionsInSections == value)
					return;
				_QuestionsInSections = value;
				OnChange((int)Props.QuestionsInSections, value);
			}
		}
		#endregion

		public void SetQuestionVisibility(bool showSystemQuestions)
		{
			// Recurses through every child section, so one call on the root updates the whole
			// tree.
			InputQuestions.SetQuestionVisibility(showSystemQuestions);
			OutputQuestions.SetQuestionVisibility(showSystemQuestions);
			foreach (UDQAppraisalSection section in this)
				section.SetQuestionVisibility(showSystemQuestions);
		}

		/// <summary>
		/// Initialise reads Type and Sequence, so the order below matters: both are set before it
		/// is called.
		/// </summary>
		public UDQAppraisalSection(UDQAppraisalType type, AppraisalQuestionSequence sequence)
			: base(type, 0)
		{
			_ID = Guid.NewGuid();
			ID = Guid.NewGuid();

			InputQuestions = new UDQInputQuestions(this, (int)Props.InputQuestions);
			OutputQuestions = new UDQOutputQuestions(this, (int)Props.OutputQuestions);
			// Reads the arguments directly, because Type and Sequence are not yet set. It uses
			// Connection.Context rather than Type.Types.Context, and it is not loaded here.
			QuestionsInSections = new UDQQuestionsInSections(sequence.AppraisalSection, type.Type, Connection.Context, this);
			Type = type;
			Sequence = sequence;
			Initialise();
		}

        private void Initialise()
        {
            // Finds this section's questions for this type, in aqsOrder. Rows with an empty
            // question id are section rows, so they are excluded here.
            var sqnc = Type.Types.Context.AppraisalQuestionSequences.Filter(aqs => aqs.aqsTypeID == Type.Type.atID && aqs.aqsSectionID == Sequence.aqsSectionID && aqs.aqsQuestionID != Guid.Empty).OrderBy(aqs => aqs.aqsOrder).ToList();
            foreach (AppraisalQuestionSequence item in sqnc)
            {
                AddQuestion(item);
            }

            // Section rows whose section's parent is this section become child nodes. Each child's
            // constructor runs Initialise again, so the recursion ends at sections with no
            // children.
            sqnc = Type.Types.Context.AppraisalQuestionSequences.Filter(aqs => aqs.aqsTypeID == Type.Type.atID && aqs.aqsQuestionID == Guid.Empty && aqs.AppraisalSection.asParentID == Sequence.aqsSectionID).OrderBy(aqs => aqs.aqsOrder).ToList();
            foreach (AppraisalQuestionSequence item in sqnc)
            {
                AddSection(item);
            }
        }

        private void AddSection(AppraisalQuestionSequence sequence)
		{
			Add(new UDQAppraisalSection(Type, sequence));
		}

        public void ReorderQuestions()
        {
            List<UDQAppraisalQuestion> itemsToMove = new List<UDQAppraisalQuestion>();
            foreach (UDQAppraisalQuestion item in InputQuestions)
            {
                // The check is a case-insensitive substring test, so "True" and "TRUE" both match.
                if (!String.IsNullOrEmpty(item.Sequence.AppraisalQuestion.aqReadOnlyFormula) && item.Sequence.AppraisalQuestion.aqReadOnlyFormula.ToLower().Contains("true"))
                {
                    itemsToMove.Add(item);
                }
            }
            // Moving items after the loop avoids changing InputQuestions while it is being
            // enumerated.
            foreach (UDQAppraisalQuestion item in itemsToMove)
            {
                InputQuestions.Remove(item);
                item.IsInput = false;
                OutputQuestions.Add(item);
            }
            itemsToMove = new List<UDQAppraisalQuestion>();
            // This is the exact opposite test, so an item moved in the first pass is never moved
            // back in the second.
            foreach (UDQAppraisalQuestion item in OutputQuestions)
            {
                if (String.IsNullOrEmpty(item.Sequence.AppraisalQuestion.aqReadOnlyFormula) || !item.Sequence.AppraisalQuestion.aqReadOnlyFormula.ToLower().Contains("true"))
                {
                    itemsToMove.Add(item);
                }
            }
            foreach (UDQAppraisalQuestion item in itemsToMove)
            {
                OutputQuestions.Remove(item);
                item.IsInput = true;
                InputQuestions.Add(item);
            }
        }

        private void AddQuestion(AppraisalQuestionSequence question)
        {
            if (String.IsNullOrEmpty(question.AppraisalQuestion.aqReadOnlyFormula) || !question.AppraisalQuestion.aqReadOnlyFormula.ToLower().Contains("true"))
            {
                InputQuestions.Add(new UDQAppraisalQuestion(this, question, true));
            }
            else
            {
                OutputQuestions.Add(new UDQAppraisalQuestion(this, question, false));
            }
        }

        public bool AddSequenceToList(AppraisalQuestionSequence sequence)
        {
            // Matches on type and section ids only. The first node whose section matches takes the
            // question, and the search stops.
            if (this.Sequence.aqsTypeID == sequence.aqsTypeID && this.Sequence.aqsSectionID == sequence.aqsSectionID)
            {
                this.AddQuestion(sequence);
                return true;
            }
            foreach (UDQAppraisalSection item in this)
            {
                if (item.AddSequenceToList(sequence)) return true;
            }
            return false;
        }

        public bool DeleteSequenceFromList(AppraisalQuestionSequence sequence)
        {
            // Iterates a ToList snapshot so the match can be removed inside the loop. Only the
            // first item matching all three ids is removed, and child sections are searched only
            // if none is found here.
            foreach (UDQAppraisalQuestion item in InputQuestions.ToList())
            {
                if (item.Sequence.aqsTypeID == sequence.aqsTypeID && item.Sequence.aqsSectionID == sequence.aqsSectionID && item.Sequence.aqsQuestionID == sequence.aqsQuestionID)
                {
                    InputQuestions.Remove(item);
                    return true;
                }
            }
            foreach (UDQAppraisalQuestion item in OutputQuestions.ToList())
            {
                if (item.Sequence.aqsTypeID == sequence.aqsTypeID && item.Sequence.aqsSectionID == sequence.aqsSectionID && item.Sequence.aqsQuestionID == sequence.aqsQuestionID)
                {
                    OutputQuestions.Remove(item);
                    return true;
                }
            }
            foreach (UDQAppraisalSection item in this)
            {
                if (item.DeleteSequenceFromList(sequence)) return true;
            }
            return false;
        }

        public Guid AddQuestion()
        {
            // The question is created and submitted first; the sequence that refers to it is
            // created and submitted second. The tree is updated after both.
            AppraisalQuestion question = AppraisalQuestion.Create(International.LocalisedWithComment("New Question", "Default name for a new input/output"), this.Type.Types.Context);
            Connection.SubmitChanges(Type.Types.Context, true);

            AppraisalQuestionSequence sequence = AppraisalQuestionSequence.Create(this.Type.Type, this.Sequence.AppraisalSection, question, this.Type.Types.Context);
            Connection.SubmitChanges(Type.Types.Context, true);

            Type.AddSequenceToList(sequence);
            return question.aqID;
        }

        public void DeleteQuestion(UDQAppraisalQuestion question)
        {
            // The sequence is deleted and submitted before the question it refers to. The tree
            // lookup afterwards still works from the ids held in question.Sequence.
            this.Type.Types.Context.DeleteOnSubmit(question.Sequence);
            Connection.SubmitChanges(Type.Types.Context, true);
            this.Type.Types.Context.DeleteOnSubmit(question.Sequence.AppraisalQuestion);
            Connection.SubmitChanges(Type.Types.Context, true);
            Type.DeleteSequenceFromList(question.Sequence);
        }

        #region --- Interface ---------------------
		public Guid ID { get; internal set; }
		public Guid _ID { get; private set; }
		#endregion

        public override string ToString()
        {
            // Throws if Sequence or its section is null.
            return this.Sequence.AppraisalSection.LocalisedName;
        }
    }
}
