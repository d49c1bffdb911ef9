/*
 * Wraps one appraisal question sequence as a bindable node inside a UDQAppraisalSection, and
 * raises OnChange with its Props number whenever a property's value really changes. The
 * constructor fills Options from the question's own options. It fills Sequences from every
 * sequence in the context that ties the same question to the section's appraisal type. AddOption,
 * DeleteOption, AddSequence and DeleteSequence each stage an insert or delete on
 * Section.Type.Types.Context, submit it through Connection.SubmitChanges, and only then update the
 * in-memory collection. The two sequence methods also keep the type's section tree in step.
 */
using Landscape.Data;
using Landscape.Helper.ThreadedCollections.old;
using LandscapeHelper;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Landscape.Business.Data
{
	public class UDQAppraisalQuestion : LightBindingSource, UDQidentifier, IID
	{
		#region Properties

		/// <summary>
		/// These numbers are the ids used in PropID and OnChange; Options and Sequences also pass
		/// theirs as the propID of the collections they create.
		/// </summary>
		public enum Props
		{
			Section = 0,
			Sequence = 1,
			IsInput = 2,
			IsVisible = 3,
			Options = 4,
			Sequences = 5,
		}

		private UDQAppraisalSection _Section;
		[PropID((int)Props.Section)]
		public UDQAppraisalSection Section
		{
			get { return _Section; }
			set
			{
				if (_Section == value)
					return;
				_Section = value;
				OnChange((int)Props.Section, value);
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

		private bool _IsInput;
		[PropID((int)Props.IsInput)]
		public bool IsInput
		{
			get { return _IsInput; }
			set
			{
				if (_IsInput == value)
					return;
				_IsInput = value;
				OnChange((int)Props.IsInput, value);
			}
		}

		private bool _IsVisible;
		[PropID((int)Props.IsVisible)]
		public bool IsVisible
		{
			get { return _IsVisible; }
			set
			{
				if (_IsVisible == value)
					return;
				_IsVisible = value;
				// Unlike the other setters here, this passes this as the first argument of
				// OnChange.
				OnChange(this, (int)Props.IsVisible, value);
			}
		}

        private ThreadSafeCollection<AppraisalQuestionOption> _Options;
        [PropID((int)Props.Options)]
        public ThreadSafeCollection<AppraisalQuestionOption> Options
        {
            get { return _Options; }
            set
            {
                if (_Options == value) return;
                _Options = value;
                OnChange((int)Props.Options, value);
            }
        }

        private ThreadSafeCollection<AppraisalQuestionSequence> _Sequences;
		[PropID((int)Props.Sequences)]
        public ThreadSafeCollection<AppraisalQuestionSequence> Sequences
		{
			get {return _Sequences;}
			set
			{
			if ( _Sequences == value) return;
				_Sequences = value;
			OnChange((int)Props.Sequences, value);
			}
		}
		#endregion

		public void SetQuestionVisibility(bool showSystemQuestions)
		{
			// Only a protected question is ever hidden, and only when showSystemQuestions is
			// false. For example, with false and aqProtected true the question is hidden; with no
			// sequence or no question it stays visible.
			IsVisible = showSystemQuestions || Sequence == null || Sequence.AppraisalQuestion == null || !Sequence.AppraisalQuestion.aqProtected;
		}

		public UDQAppraisalQuestion(UDQAppraisalSection section, AppraisalQuestionSequence sequence, bool isInput)
		{
			// ID and _ID each get their own new Guid, so the two values differ.
			_ID = Guid.NewGuid();
			ID = Guid.NewGuid();
			IsInput = isInput;
			IsVisible = true;
			Section = section;
			Sequence = sequence;
			// Sequence must already be set here, because the loop below reads
			// Sequence.AppraisalQuestion. A null sequence throws.
			Options = new ThreadSafeCollection<AppraisalQuestionOption>(this, (int)Props.Options);
			foreach (AppraisalQuestionOption option in Sequence.AppraisalQuestion.AppraisalQuestionOptions)
				Options.Add(option);
			Sequences = new ThreadSafeCollection<AppraisalQuestionSequence>(this, (int)Props.Sequences);
			// Keeps every sequence with this section's type atID and this question's id, ordered
			// by section name. This lists each section where the question appears for the type,
			// including this one.
			var sAndQ = Section.Type.Types.Context.AppraisalQuestionSequences.Filter(aqs => aqs.aqsTypeID == Section.Type.Type.atID && aqs.aqsQuestionID == Sequence.aqsQuestionID).OrderBy(aqs => aqs.AppraisalSection.asName).ToList();
			foreach (var item in sAndQ)
				Sequences.Add(item);


		}

		public AppraisalQuestionOption AddOption()
		{
			// This is a count of the question's existing options, used as the next order. For
			// example, with three options the new one gets aqoOrder 3.
			int maxOrder = Section.Type.Types.Context.AppraisalQuestionOptions.Filter(o => o.aqoAppraisalQuestionID == Sequence.aqsQuestionID).Count();
			AppraisalQuestionOption option = new AppraisalQuestionOption()
			{
				aqoID = Guid.NewGuid(),
				AppraisalQuestion = Sequence.AppraisalQuestion,
				aqoDisplay = "display",
				aqoOrder = maxOrder,
				aqoValue = null
			};
			// Options is only updated after SubmitChanges returns, so the list follows what was
			// submitted.
			Section.Type.Types.Context.InsertOnSubmit(option);
			Connection.SubmitChanges(Section.Type.Types.Context, false);
			Options.Add(option);
			return option;
		}

		public void DeleteOption(AppraisalQuestionOption option)
		{
			Section.Type.Types.Context.DeleteOnSubmit(option);
			Connection.SubmitChanges(Section.Type.Types.Context, false);
			Options.Remove(option);

		}
		public void AddSequence(AppraisalSection section)
		{
			// Creates a sequence linking this type, the given section and this question. It is
			// submitted with true as the second argument, where the option methods pass false.
			AppraisalQuestionSequence sequence = AppraisalQuestionSequence.Create(Section.Type.Type, section, Sequence.AppraisalQuestion, Section.Type.Types.Context);
			Connection.SubmitChanges(Section.Type.Types.Context, true);
			Sequences.Add(sequence);
			// Lets the type's tree add the question under the target section as well.
			Section.Type.AddSequenceToList(sequence);
		}
		public void DeleteSequence(AppraisalQuestionSequence sequence)
		{
			Section.Type.Types.Context.DeleteOnSubmit(sequence);
			Connection.SubmitChanges(Section.Type.Types.Context, false);
			Sequences.Remove(sequence);
			Section.Type.DeleteSequenceFromList(sequence);

		}

		#region --- Interface ---------------------
		public Guid ID { get; internal set; }
		public Guid _ID { get; private set; }
		#endregion

		public override string ToString()
		{
			// Throws if Sequence or its question is null.
			return Sequence.AppraisalQuestion.aqFqName;
		}
	}
}
