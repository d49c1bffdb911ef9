/*
 * Extends the appraisal question entity for IQuestion. It holds the cache slots of the question's
 * formulas and exposes its format, its fully qualified name split into header and property, and
 * its localised texts and options. It also builds the item list for list answers. Options are
 * queried from the session context, ordered by aqoOrder. Create queues a new question, and
 * DeleteReferences queues removal of the rows that point to one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Interfaces;
using SelleRia;

namespace Landscape.Data
{
	public partial class AppraisalQuestion : IQuestion
	{
		#region Compiled formulas (kept by the calculation engine)

		/// <summary>
		/// Each formula kind has a delegate slot and a hash slot, and these properties only store
		/// what they are given.
		/// </summary>
		public Delegate _formula_delegate { get; set; }
		public int _formula_hash { get; set; }
		public Delegate _format_formula_delegate { get; set; }
		public int _format_formula_hash { get; set; }
		public Delegate _readonly_formula_delegate { get; set; }
		public int _readonly_formula_hash { get; set; }
		public Delegate _visibility_formula_delegate { get; set; }
		public int _visibility_formula_hash { get; set; }
		public Delegate _compulsory_formula_delegate { get; set; }
		public int _compulsory_formula_hash { get; set; }
		public Delegate _validation_formula_delegate { get; set; }
		public int _validation_formula_hash { get; set; }

		#endregion

		public override string ToString()
		{
			return string.Format("{0} ({1})", LocalisedQuestion, aqFqName);
		}

		public string Format
		{
			get { return aqFormat; }
		}

		public string FqName
		{
			get { return aqFqName; }
		}

		/// <summary>
		/// A question whose read-only formula is the constant "=true".
		/// </summary>
		public bool IsAlwaysReadOnly
		{
			// Case and surrounding spaces are ignored, so " =TRUE " counts, but "= true" or "=1"
			// does not.
			get { return !string.IsNullOrEmpty(aqReadOnlyFormula) && aqReadOnlyFormula.Trim().ToLower() == "=true"; }
		}

		public AnswerType AnswerType
		{
			// A null stored type reads as AnswerType value 0, and the setter stores the value as a
			// byte.
			get { return (AnswerType)(aqAnswerType ?? 0); }
			set { aqAnswerType = (byte)value; }
		}

		public string LocalisedQuestion
		{
			get { return aqQuestion.LocalisedWithComment("Appraisal question"); }
		}

		public string LocalisedHelp
		{
			get { return aqComments.LocalisedWithComment("Help for an appraisal question"); }
		}

		public string LocalisedValidation
		{
			get { return aqValidationMessage.LocalisedWithComment("Validation message of an appraisal question"); }
		}

		/// <summary>
		/// The object part of the fully qualified name ("Header.Property").
		/// </summary>
		public string FqNameHeader
		{
			get
			{
				// The name is split at the last dot, so "Site.Plot.Area" gives header "Site.Plot";
				// a name with no dot, or null, gives "".
				int dot = aqFqName == null ? -1 : aqFqName.LastIndexOf('.');
				return dot < 0 ? "" : aqFqName.Substring(0, dot);
			}
		}

		/// <summary>
		/// The property part of the fully qualified name ("Header.Property").
		/// </summary>
		public string FqNameProperty
		{
			get
			{
				// The split is the same, so "Site.Plot.Area" gives "Area"; a name with no dot
				// comes back whole, and null stays null.
				int dot = aqFqName == null ? -1 : aqFqName.LastIndexOf('.');
				return dot < 0 ? aqFqName : aqFqName.Substring(dot + 1);
			}
		}

		public IEnumerable<AppraisalQuestionOption> AppraisalQuestionOptions
		{
			get
			{
				// Queried from the session context on each read, not cached.
				return Connection.Context.AppraisalQuestionOptions
					.Filter(o => o.aqoAppraisalQuestionID == aqID)
					.OrderBy(o => o.aqoOrder);
			}
		}

		/// <summary>
		/// The items of a list question: the list the property of <paramref name="itemsSource"/> (the appraisal) holds when its
		/// only option names one, else the displays of its options (null when it has none).
		/// </summary>
		public object getComboItems(object itemsSource)
		{
			var options = AppraisalQuestionOptions.ToList();
			if (options.Count == 0)
				return null;
			// For example, one option whose display is "Regions", with an itemsSource that has a
			// public Regions property, returns that property's value; otherwise the result is the
			// display texts, one per option.
			if (options.Count == 1 && itemsSource != null && !string.IsNullOrEmpty(options[0].aqoDisplay)
				&& itemsSource.GetType().GetProperty(options[0].aqoDisplay) != null)
				return itemsSource.GetType().GetProperty(options[0].aqoDisplay).GetValue(itemsSource, null);
			return options.Select(o => o.aqoDisplay).ToList();
		}

		public bool IsValidationEnabled()
		{
			// Both the flag and a non-empty formula are needed.
			return aqEnableValidation && !string.IsNullOrEmpty(aqValidationFormula);
		}

		public Guid GetID()
		{
			return aqID;
		}

		/// <summary>
		/// A new question under the name (fully qualified name and text), inserted in the context.
		/// </summary>
		public static AppraisalQuestion Create(string name, LandscapeDBDataContext context)
		{
			// The name fills both the fully qualified name and the question text; the flags start
			// false and the measurement unit at 0.
			var question = new AppraisalQuestion
			{
				aqID = Guid.NewGuid(),
				aqFqName = name,
				aqQuestion = name,
				aqProtected = false,
				aqMeasurementUnit = 0,
				aqAnswerVariesByYear = false,
				aqIsKeyPreview = false,
				aqIsKeySummary = false,
			};
			// Only queued: the row is written when the context submits.
			context.InsertOnSubmit(question);
			return question;
		}

		public override void DeleteReferences(LandscapeDBDataContext db)
		{
			foreach (var option in db.AppraisalQuestionOptions.Filter(o => o.aqoAppraisalQuestionID == aqID))
				option.DeleteOnSubmit(db);
			foreach (var sequence in db.AppraisalQuestionSequences.Filter(s => s.aqsQuestionID == aqID))
				sequence.DeleteOnSubmit(db);
			foreach (var output in db.KeyOutputs.Filter(k => k.koAppraisalQuestionID == aqID))
				output.DeleteOnSubmit(db);
			foreach (var inputOutput in db.SensitivityScenariosInputOutputs.Filter(io => io.ssioAppraisalQuestionID == aqID))
				inputOutput.DeleteOnSubmit(db);
			// A security row is removed when it names this question in either sAppraisalQuestionID
			// or sWhatID.
			foreach (var security in db.Securities.Filter(s => s.sAppraisalQuestionID == aqID || s.sWhatID == aqID))
				security.DeleteOnSubmit(db);
			foreach (var log in db.SecurityLogs.Filter(s => s.DataID == aqID))
				log.DeleteOnSubmit(db);
		}
	}
}
