/*
 * Models one appraisal type as a bindable collection of its top-level sections, built once at
 * construction from the parent collection's data context. Sections come from the type's question
 * sequences that have an empty question ID and whose section has no parent, taken in aqsOrder
 * order. Visibility changes and sequence additions or removals are passed down to the sections.
 * The constructor must set Types and Type before Initialise, because the query reads Types.Context
 * and Type.atID.
 */
using System;
using System.Linq;
using Landscape.Data;
using Landscape.Helper.ThreadedCollections.old;
using LandscapeHelper;

namespace Landscape.Business.Data
{
	public class UDQAppraisalType : ThreadSafeCollection<UDQAppraisalSection>, IID
	{
		private UDQAppraisalTypes _Types;
		private AppraisalType _Type;

		public UDQAppraisalType(UDQAppraisalTypes types, AppraisalType type) : base(types)
		{
			// Each wrapper gets a fresh ID of its own, unrelated to the wrapped type's ID.
			_ID = Guid.NewGuid();
			Types = types;
			Type = type;
			Initialise();
		}

		public Guid _ID { get; private set; }

		[PropID((int) Props.Types)]
		public UDQAppraisalTypes Types
		{
			get => _Types;
			set
			{
				if (_Types == value) return;
				_Types = value;
				OnChange((int) Props.Types, value);
			}
		}

		[PropID((int) Props.Type)]
		public AppraisalType Type
		{
			get => _Type;
			set
			{
				if (_Type == value) return;
				_Type = value;
				OnChange((int) Props.Type, value);
			}
		}

		public void SetQuestionVisibility(bool showSystemQuestions)
		{
			foreach (UDQAppraisalSection section in this) section.SetQuestionVisibility(showSystemQuestions);
		}

		private void Initialise()
		{
			foreach (
				AppraisalQuestionSequence aqs in
					Types.Context.AppraisalQuestionSequences.Filter(
						aqs => aqs.aqsTypeID == Type.atID && aqs.aqsQuestionID == Guid.Empty && aqs.AppraisalSection.asParentID == null)
						 .OrderBy(aqs => aqs.aqsOrder).ToList()) AddSection(aqs);
		}

		private void AddSection(AppraisalQuestionSequence sequence)
		{
			Add(new UDQAppraisalSection(this, sequence));
		}

		public void AddSequenceToList(AppraisalQuestionSequence sequence)
		{
			// Offers the sequence to each section in turn and stops at the first that returns
			// true, so at most one section takes it; if none accepts it, nothing happens.
			foreach (UDQAppraisalSection section in this)
				if (section.AddSequenceToList(sequence))
					return;
		}

		public void DeleteSequenceFromList(AppraisalQuestionSequence sequence)
		{
			foreach (UDQAppraisalSection section in this)
				if (section.DeleteSequenceFromList(sequence))
					return;
		}

		public enum Props
		{
			MySelf = 0,
			Types,
			Type
		}
	}
}
