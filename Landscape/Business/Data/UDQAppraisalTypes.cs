/*
 * Builds the root of the appraisal-type tree: every visible appraisal type in the data context,
 * sorted by name, is wrapped in a UDQAppraisalType. That constructor loads its own sections, so
 * building this collection loads the whole tree. The show-system-questions flag lives here, and
 * its setter pushes each new value through every type down to its sections before announcing the
 * change.
 */
using System;
using System.Linq;
using Landscape.Data;
using Landscape.Helper.ThreadedCollections.old;
using LandscapeHelper;

namespace Landscape.Business.Data
{
	public class UDQAppraisalTypes : ThreadSafeCollection<UDQAppraisalType>, IID
	{
		private LandscapeDBDataContext _Context;
		private bool _ShowSystemQuestions;

		public UDQAppraisalTypes(ILightBindingSource parent, LandscapeDBDataContext ctx) : base(parent)
		{
			_ID = Guid.NewGuid();
			Context = ctx;
			// This runs before Initialise, while the collection is still empty, so the first
			// visibility pass reaches no types.
			ShowSystemQuestions = true;
			Initialise();
		}

		public Guid _ID { get; private set; }

		[PropID((int) Props.Context)]
		public LandscapeDBDataContext Context
		{
			get => _Context;
			set
			{
				if (_Context == value) return;
				_Context = value;
				OnChange((int) Props.Context, value);
			}
		}

		[PropID((int) Props.ShowSystemQuestions)]
		public bool ShowSystemQuestions
		{
			get => _ShowSystemQuestions;
			set
			{
				if (_ShowSystemQuestions == value) return;
				_ShowSystemQuestions = value;
				SetQuestionVisibility(value);
				OnChange((int) Props.ShowSystemQuestions, value);
			}
		}

		public void SetQuestionVisibility(bool showSystemQuestions)
		{
			foreach (UDQAppraisalType type in this) type.SetQuestionVisibility(showSystemQuestions);
		}

		private void Initialise()
		{
			foreach (AppraisalType type in Context.AppraisalTypes.Filter(at => at.atIsVisible).OrderBy(at => at.atName)) AddType(type);
		}

		private void AddType(AppraisalType type)
		{
			Add(new UDQAppraisalType(this, type));
		}

		public enum Props
		{
			MySelf = 0,
			Context,
			ShowSystemQuestions
		}
	}
}
