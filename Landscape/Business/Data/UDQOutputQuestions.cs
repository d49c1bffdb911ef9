/*
 * Holds the output questions of one UDQAppraisalSection, and passes a visibility change on to each
 * question. It is created with the section as parent and the section's OutputQuestions prop id.
 * Its ToString names the collection after the section's localised name.
 */
using System;
using Landscape.Data;
using Landscape.Helper.ThreadedCollections.old;
using LandscapeHelper;
using SelleRia;

namespace Landscape.Business.Data
{
	public class UDQOutputQuestions : ThreadSafeCollection<UDQAppraisalQuestion>, IID
	{
		#region Properties

		public UDQOutputQuestions(UDQAppraisalSection parent, int propID)
			: base(parent, propID)
		{
			// Each instance gets a new Guid.
			_ID = Guid.NewGuid();
			Section = parent;
		}

		public UDQAppraisalSection Section { get; set; }

		public void SetQuestionVisibility(bool showSystemQuestions)
		{
			foreach (UDQAppraisalQuestion question in this)
				question.SetQuestionVisibility(showSystemQuestions);
		}
		#endregion

		#region --- Interface ---------------------
		public Guid _ID { get; private set; }
		#endregion

		public override string ToString()
		{
			// Reads Section.Sequence, which the section sets only after creating this collection,
			// so this fails if called before that.
			return string.Format(International.LocalisedWithComment("OutputQuestions for {0}", "User defined questions: 0=Section"), Section.Sequence.AppraisalSection.LocalisedName);
		}
	}
}
