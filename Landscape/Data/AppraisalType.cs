/*
 * Extends the appraisal type entity with lookups of the default, scheme and consolidation types
 * and of a type's top-level sections, plus cleanup of the rows that refer to a type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Landscape.Data
{
	public partial class AppraisalType
	{
		public override string ToString()
		{
			return atName;
		}

		/// <summary>
		/// The type that new appraisals take.
		/// </summary>
		[XmlIgnore]
		public static AppraisalType Default
		{
			// Connection picks the first visible type that is not a consolidation, by atOrder, so
			// this can be null.
			get { return Connection.DefaultAppraisalType; }
		}

		[XmlIgnore]
		public static AppraisalType SchemeAppraisal
		{
			get { return Connection.Context.AppraisalTypes.SingleEntity(t => t.atName == "Scheme Appraisal"); }
		}

		[XmlIgnore]
		public static AppraisalType Consolidation
		{
			// When there are several consolidation types, the one with the lowest atOrder wins;
			// the result is null when there are none.
			get { return Connection.Context.AppraisalTypes.Where(t => t.atIsConsolidation).OrderBy(t => t.atOrder).FirstOrDefault(); }
		}

		/// <summary>
		/// The sequence entries of the type's sections that stand at the top of the tree, in their order.
		/// </summary>
		public IEnumerable<AppraisalQuestionSequence> TopLevelSequences
		{
			get
			{
				// Entries with an empty question ID stand for sections, and a section without a
				// parent is at the top of the tree.
				return Connection.Context.AppraisalQuestionSequences[atID]
					.Filter(s => s.aqsTypeID == atID && s.aqsQuestionID == Guid.Empty && s.AppraisalSection != null && s.AppraisalSection.asParentID == null)
					.OrderBy(s => s.aqsOrder);
			}
		}

		public IEnumerable<AppraisalSection> TopLevelSections
		{
			get { return TopLevelSequences.Select(s => s.AppraisalSection); }
		}

		public override void DeleteReferences(LandscapeDBDataContext db)
		{
			foreach (var sequence in db.AppraisalQuestionSequences.Filter(s => s.aqsTypeID == atID))
				sequence.DeleteOnSubmit(db);
			foreach (var output in db.KeyOutputs.Filter(k => k.koAppraisalTypeID == atID))
				output.DeleteOnSubmit(db);
			foreach (var log in db.SecurityLogs.Filter(s => s.DataID == atID))
				log.DeleteOnSubmit(db);
		}
	}
}
