/*
 * Backs an editor for user-defined appraisal questions, working directly on Connection.Context.
 * Construction loads every question sorted by localised text. CalculateCurrentQuestion, marked as
 * depending on CurrentQuestion, rebuilds that question's options and its Scheme Appraisal
 * sequences as fresh collections. Each Add and Delete method first changes the data context and
 * submits, then mirrors the change in the matching in-memory collection, so a list changes only
 * after the submit has returned.
 */
using System;
using System.Linq;
using Landscape.Data;
using Landscape.Helper.ThreadedCollections.old;
using LandscapeHelper;
using SelleRia;

namespace Landscape.Business.Data
{
	public class UserDefinedQuestions : LightBindingSource
	{
		private ThreadSafeCollection<AppraisalQuestion> _Questions;
		private AppraisalQuestion _CurrentQuestion;
		private ThreadSafeCollection<AppraisalQuestionOption> _CurrentOptions;
		private AppraisalQuestionOption _CurrentQuestionOption;
		private ThreadSafeCollection<AppraisalQuestionSequence> _CurrentSequences;
		private AppraisalQuestionSequence _CurrentSequence;

		/// <summary>
		/// LoadQuestions runs here so that Questions, CurrentOptions and CurrentSequences are all
		/// set before any other call.
		/// </summary>
		public UserDefinedQuestions()
		{
			LoadQuestions();
		}

		[PropID((int) Props.Questions)]
		public ThreadSafeCollection<AppraisalQuestion> Questions
		{
			get => _Questions;
			set
			{
				if (_Questions == value) return;
				_Questions = value;
				OnChange((int) Props.Questions, value);
			}
		}

		[PropID((int) Props.CurrentQuestion)]
		public AppraisalQuestion CurrentQuestion
		{
			get => _CurrentQuestion;
			set
			{
				if (_CurrentQuestion == value) return;
				_CurrentQuestion = value;
				OnChange((int) Props.CurrentQuestion, value);
			}
		}

		[DependsOn((int) Props.CurrentQuestion)]
		public void CalculateCurrentQuestion()
		{
			// With no selected question, the previous options and sequences are left as they are.
			if (CurrentQuestion == null) return;
			ThreadSafeCollection<AppraisalQuestionOption> questionOptions = new ThreadSafeCollection<AppraisalQuestionOption>();
			foreach (
				AppraisalQuestionOption option in
					Connection.Context.AppraisalQuestionOptions.Filter(o => o.aqoAppraisalQuestionID == CurrentQuestion.aqID)
						.OrderBy(o => o.aqoOrder)
						.ToList()) questionOptions.Add(option);
			// Sequences are limited to the appraisal type named "Scheme Appraisal", looked up by
			// name on each call, and are sorted by section name.
			AppraisalType type = Connection.Context.AppraisalTypes.SingleEntity(at => at.atName == "Scheme Appraisal");
			ThreadSafeCollection<AppraisalQuestionSequence> questionSequences = new ThreadSafeCollection<AppraisalQuestionSequence>();
			foreach (
				AppraisalQuestionSequence sequence in
					Connection.Context.AppraisalQuestionSequences.Filter(s => s.AppraisalType == type && s.aqsQuestionID == CurrentQuestion.aqID)
						.OrderBy(s => s.AppraisalSection.asName)
						.ToList()) questionSequences.Add(sequence);
			// Both lists are replaced with new collections rather than cleared, so bindings see a
			// property change instead of item changes.
			CurrentOptions = questionOptions;
			CurrentSequences = questionSequences;
		}

		[PropID((int) Props.CurrentOptions)]
		public ThreadSafeCollection<AppraisalQuestionOption> CurrentOptions
		{
			get => _CurrentOptions;
			set
			{
				if (_CurrentOptions == value) return;
				_CurrentOptions = value;
				OnChange((int) Props.CurrentOptions, value);
			}
		}

		[PropID((int) Props.CurrentQuestionOption)]
		public AppraisalQuestionOption CurrentQuestionOption
		{
			get => _CurrentQuestionOption;
			set
			{
				if (_CurrentQuestionOption == value) return;
				_CurrentQuestionOption = value;
				OnChange((int) Props.CurrentQuestionOption, value);
			}
		}

		[PropID((int) Props.CurrentSequences)]
		public ThreadSafeCollection<AppraisalQuestionSequence> CurrentSequences
		{
			get => _CurrentSequences;
			set
			{
				if (_CurrentSequences == value) return;
				_CurrentSequences = value;
				OnChange((int) Props.CurrentSequences, value);
			}
		}

		[PropID((int) Props.CurrentSequence)]
		public AppraisalQuestionSequence CurrentSequence
		{
			get => _CurrentSequence;
			set
			{
				if (_CurrentSequence == value) return;
				_CurrentSequence = value;
				OnChange((int) Props.CurrentSequence, value);
			}
		}

		public void LoadQuestions()
		{
			ThreadSafeCollection<AppraisalQuestion> questions = new ThreadSafeCollection<AppraisalQuestion>();
			foreach (AppraisalQuestion q in Connection.Context.AppraisalQuestions.OrderBy(q => q.LocalisedQuestion))
				questions.Add(q);
			Questions = questions;
			// These empty collections keep CurrentOptions and CurrentSequences non-null before any
			// question is selected, since AddOption and AddSequence add to them directly.
			CurrentOptions = new ThreadSafeCollection<AppraisalQuestionOption>();
			CurrentSequences = new ThreadSafeCollection<AppraisalQuestionSequence>();
		}

		public AppraisalQuestionOption AddOption()
		{
			if (CurrentQuestion == null) return null;
			// The new option's order is the number of options already stored for the question,
			// counted before the insert: with three stored options, the new one gets order 3.
			int count = Connection.Context.AppraisalQuestionOptions.Filter(o => o.aqoAppraisalQuestionID == CurrentQuestion.aqID).Count();
			AppraisalQuestionOption option = new AppraisalQuestionOption
											 {
												 aqoID = Guid.NewGuid(),
												 AppraisalQuestion = CurrentQuestion,
												 aqoDisplay = "display",
												 aqoOrder = count,
												 aqoValue = null
											 };
			Connection.Context.InsertOnSubmit(option);
			Save();
			CurrentOptions.Add(option);
			return option;
		}

		public void DeleteOption()
		{
			if (CurrentQuestionOption == null) return;
			Connection.Context.DeleteOnSubmit(CurrentQuestionOption);
			Save();
			// The option is removed from the list before the selection is cleared, because Remove
			// needs the still-set reference.
			CurrentOptions.Remove(CurrentQuestionOption);
			CurrentQuestionOption = null;
		}

		public AppraisalQuestion AddQuestion()
		{
			AppraisalQuestion question = new AppraisalQuestion
									{
										aqID = Guid.NewGuid(),
										aqQuestion = International.LocalisedWithComment("New Question", "Default name for a new input/ouput"),
										aqProtected = false,
										aqMeasurementUnit = (byte) 0,
										aqAnswerVariesByYear = false,
										aqIsKeyPreview = false,
										aqIsKeySummary = false
									};
			Connection.Context.InsertOnSubmit(question);
			Save();
			Questions.Add(question);
			// Selecting the new question changes CurrentQuestion, the property that
			// CalculateCurrentQuestion is marked to depend on.
			CurrentQuestion = question;
			return question;
		}

		public void DeleteQuestion()
		{
			Connection.Context.DeleteOnSubmit(CurrentQuestion);
			Save();
			Questions.Remove(CurrentQuestion);
			CurrentQuestion = null;
		}

		public AppraisalQuestionSequence AddSequence(AppraisalSection section)
		{
			AppraisalType appraisalType = Connection.Context.AppraisalTypes.SingleEntity(t => t.atName == "Scheme Appraisal");
			// Returns null without touching the database if no question is selected or the Scheme
			// Appraisal type is not found.
			if (CurrentQuestion == null || appraisalType == null) return null;
			AppraisalQuestionSequence last = Connection.Context.AppraisalQuestionSequences
														.Filter(s => s.AppraisalSection == section && s.AppraisalType == appraisalType)
														.OrderByDescending(s => s.aqsOrder).FirstOrDefault();
			// Orders leave gaps of ten: the first sequence in a section for this type gets 100,
			// and if the highest is 130, the new one gets 140.
			int order = 100;
			if (last != null) order = last.aqsOrder + 10;
			AppraisalQuestionSequence sequence = new AppraisalQuestionSequence
												 {
													 AppraisalType = appraisalType,
													 AppraisalSection = section,
													 AppraisalQuestion = CurrentQuestion,
													 aqsOrder = order,
													 aqsFrequency = 5,
												 };
			Connection.Context.InsertOnSubmit(sequence);
			// This is the same submit that Save performs.
			Connection.SubmitChanges(Connection.Context);
			CurrentSequences.Add(sequence);
			return sequence;
		}

		public void DeleteSequence()
		{
			if (CurrentSequence == null) return;
			Connection.Context.DeleteOnSubmit(CurrentSequence);
			Save();
			CurrentSequences.Remove(CurrentSequence);
			// The selection is cleared only after Remove, which needs the selected reference.
			CurrentSequence = null;
		}

		public void Save()
		{
			Connection.SubmitChanges(Connection.Context);
		}

		public enum Props
		{
			Questions = 43253453,
			CurrentQuestion,
			CurrentOptions,
			CurrentQuestionOption,
			CurrentSequences,
			CurrentSequence,
			ShowSystemQuestions
		}
	}
}
