using System;

using System.Xml.Serialization;
using Newtonsoft.Json;
using DRABETRO.BL.Core;


namespace ProValLS.BusinessRules
{
	public class cHeader : cProValBase
	{
		/// <summary>
		/// The appraisal that owns this Header object.
		/// </summary>
		public cAppraisalSharedProperies Appraisal;

		public QueueNode QueueNode_CalculateAcres { get; set; }
		public QueueNode QueueNode_CalculateSiteArea { get; set; }

		public cHeader(ICalculator parent, Int32 propID) :
			this(parent, null, propID)
		{ }

		public cHeader(ICalculator parent, System.Reflection.PropertyInfo parentProperty, Int32 propID) :
			base(parent, parentProperty, propID)
		{ }

		protected override void PrepareInitialisation(ICalculator parent)
		{
			// A parent of any other type leaves Appraisal null and only logs. It does not throw,
			// so members that use Appraisal check it first.
			Appraisal = parent as cAppraisalSharedProperies;
			if (Appraisal == null) {
				Converter.WriteToLog(() => "I expected \"parent\" to be a cBusinessAppraisal.");
			}
		}

		[PropID(6319)]
		public Answer<decimal> Acres { get; internal set; }

		// NOTE: This one is a result of the Site Area and Site Description. So no setter!
		[XmlIgnore]
		[JsonIgnore]
		public decimal Hectares => (decimal)Acres * ONEACRETOHECTARE;

		[XmlIgnore]
		[JsonIgnore]
		public decimal SquareMetres => (decimal)Acres * ONEACRETOSQM;

		[PropID(5507)]
		[cConsolidationBehaviour(cConsolidationBehaviourTypes.None)]
		[IgnoreDefault]
		public Answer<DateTime?> AppraisalDate { get; internal set; }

		[IgnoreDefault]
		[PropID(5515)]
		public Answer<string> SchemeAddress { get; internal set; }

		[PropID(5510)]
		public Answer<int> FundingYearEnd { get; internal set; }

		[PropID(5516)]
		public Answer<string> SchemeDescription { get; internal set; }

		[PropID(5509)]
		public Answer<string> FundingYear { get; internal set; }

		/// <summary>
		/// The file reference number for the project.
		/// </summary>
		[PropID(5514)]
		public Answer<string> ProjectFileRef { get; internal set; }

		/// <summary>
		/// The structure of the value is:
		/// "organisation, user(ABC/BCD...), timestamp(DD-MM-YY hh:mm:ss)".
		/// For example: ORG;ABC;05-12-2007;14:10:37
		/// </summary>
		[IgnoreDefault]
		[PropID(5506)]
		[cConsolidationBehaviour(cConsolidationBehaviourTypes.None)]
		public Answer<string> AppraisalBy { get; internal set; }

		[PropID(5520)]
		public Answer<string> SketchDrawingNo { get; internal set; }

		/// <summary>
		/// When the AreaDescription changes the value of the total site area must also change!
		/// </summary>
		[PropID(5519)]
		public Answer<Decimal> SiteAreaValue { get; internal set; }

		[PropID(5518)]
		public Answer<string> SiteAreaDescription { get; internal set; }

		[PropID(5517)]
		public Answer<string> Seller { get; internal set; }

		[IgnoreDefault]
		[PropID(5508)]
		[cConsolidationBehaviour(cConsolidationBehaviourTypes.None)]
		public Answer<string> AppraisalVersion { get; internal set; }

		[PropID(5511)]
		public Answer<string> HcBidProjectNo { get; internal set; }

		[PropID(5521)]
		public Answer<string> UserDescription { get; internal set; }

		public override void Dispose()
		{
			// The reference is dropped before base disposal so the header no longer points at its
			// appraisal.
			Appraisal = null;
			base.Dispose();
		}

		/// <summary>
		/// Returns the current calendar year when fundingYear is null, cannot be parsed, or splits
		/// on '/' into more than three parts.
		/// </summary>
		internal static int GetFundingYearEnd(string fundingYear, int yearEndMonth)
		{
			// If there's no date then assume this calendar year
			int FundingYearEnd = DateTime.Today.Year;

			if (fundingYear != null) {
				string[] fundingYearParts = fundingYear.Trim().Split('/');
				if (fundingYearParts.Length == 2) // Example is MYOI/12
				{
					Int32 aFundingYear = 0;
					if (Int32.TryParse(fundingYearParts[1], out aFundingYear)) {
						FundingYearEnd = aFundingYear;
					}
					// Don't forget to convert it to a longer than 2 digit number
					if (FundingYearEnd < Helper.MAX_LTCF_YEARS) {
						FundingYearEnd += 2000;
					}
				} else if (fundingYearParts.Length == 3) // Example is 31/01/2012
				{
					if (DateTime.TryParse(fundingYear, out DateTime FundingDate)) {
						// A date before yearEndMonth falls in that year's funding year, otherwise
						// the next one. With yearEndMonth 4, 31/01/2012 gives 2012 and 15/06/2012
						// gives 2013. Parsing uses the current culture.
						if (FundingDate.Month < yearEndMonth) {
							FundingYearEnd = FundingDate.Year;
						} else {
							FundingYearEnd = FundingDate.Year + 1;
						}
					}
				} else if (fundingYearParts.Length == 1) // Example is 2012
				{

					Int32 aFundingYear = 0;
					if (Int32.TryParse(fundingYearParts[0], out aFundingYear)) {
						FundingYearEnd = aFundingYear;
					}

					if (FundingYearEnd < Helper.MAX_LTCF_YEARS) {
						FundingYearEnd += 2000;
					}
				}
			}

			return FundingYearEnd;
		}

		#region Calculations

		[DependsOn(5518)]
		[DependsOn(5519)]
		public void CalculateAcres()
		{
			// Only exact "Sqm" or "Hectares" convert here. Any other description leaves the value
			// as acres. For example, 8093.71284 Sqm gives 2 acres.
			if (SiteAreaDescription.GetValue().IsEquivalentTo("Sqm", StringComparison.InvariantCulture)) {
				Acres.SetValue(SiteAreaValue.GetValue().Divide(ONEACRETOSQM).GetValueOrDefault());
			} else if (SiteAreaDescription.GetValue().IsEquivalentTo("Hectares", StringComparison.InvariantCulture)) {
				Acres.SetValue(SiteAreaValue.GetValue().Divide(ONEACRETOHECTARE).GetValueOrDefault());
			} else {
				Acres.SetValue(SiteAreaValue.GetValue());
			}

			// Area costs must be recalculated after Acres is set, because they depend on it.
			if (Appraisal is cBusinessAppraisal business) {
				business.RecalculateAreaCosts();
			}
		}

		public const Decimal ONEACRETOHECTARE = 0.404685642M;
		public const Decimal ONEACRETOSQM = 4046.856420000M;
		static bool _AdjustAreaWhenDescriptionChanges = false;
		string _PreviousSiteAreaDescription;

		[DependsOn(5518)]
		public void CalculateSiteArea()
		{
			// The flag is static, so while it stays false this returns at once for every cHeader.
			if (!_AdjustAreaWhenDescriptionChanges)
				return;

			if (_PreviousSiteAreaDescription == SiteAreaDescription.GetValue()) {
				// Description hasn't changed so no need to adjust value
				return;
			}
			// The first description seen is only recorded. The value already entered is taken to
			// be in that unit.
			if (string.IsNullOrEmpty(_PreviousSiteAreaDescription)) {
				_PreviousSiteAreaDescription = SiteAreaDescription.GetValue();
				// If we didn't have a description and now do then we don't need to adjust the value
				return;
			}

			// Else we're changing the description and so we need to compensate for the change of unit
			if (SiteAreaValue != 0) {
				var basedDescription = (_PreviousSiteAreaDescription ?? "").ToLower();
				// Unlike CalculateAcres, this matches on substrings, and the square-metre tests
				// run before "ha".
				if (basedDescription.Contains("sqm") || basedDescription.Contains("met") || basedDescription.Contains("m²") || basedDescription.Contains("m?"))  // sqm stored as Answer<decimal> while legacy has "met²" as enum
				{
					// SiteArea in Sqm so convert it into Acres
					Acres.SetValue(SiteAreaValue.GetValue().Divide(ONEACRETOSQM).GetValueOrDefault());
				} else if (basedDescription.ToLower().Contains("hectares") || basedDescription.ToLower().Contains("ha"))   // Hectares stored as Answer<decimal> while legacy has "hectares" as enum
				{
					// SiteArea in Hectares so convert it into Acres
					Acres.SetValue(SiteAreaValue.GetValue().Divide(ONEACRETOHECTARE).GetValueOrDefault());
				} else {
					Acres.SetValue(SiteAreaValue.GetValue());
				}

			}
			_PreviousSiteAreaDescription = SiteAreaDescription;

			{
				var description = SiteAreaDescription.GetValue().ToLower();
				if (description.Contains("sqm") || description.Contains("met") || description.Contains("m²") || description.Contains("m?"))  // sqm stored as Answer<decimal> while legacy has "met²" as enum
				{
					SiteAreaValue.SetValue(SquareMetres);
				} else if (description.ToLower().Contains("hectares") || description.ToLower().Contains("ha"))   // Hectares stored as Answer<decimal> while legacy has "hectares" as enum
				{
					SiteAreaValue.SetValue(Hectares);
				} else {
					SiteAreaValue.SetValue(Acres.GetValue());
				}
			}

		}

		#endregion

		public override string ToString()
		{
			// Falls back to the base text when there is no owning appraisal.
			if (Appraisal != null) {
				return Appraisal.ToString();
			} else {
				return base.ToString();
			}
		}

		public override ICalculatorBase saxDeserialiseElement(string name)
		{
			var result = base.saxDeserialiseElement(name);

			if (result != null) {
				return result;
			}

			return null;
		}

		public override string saxGetElementPropertyName(string name)
		{
			string result = base.saxGetElementPropertyName(name);

			if (!string.IsNullOrEmpty(result)) {
				return result;
			}

			return null;
		}
	}
}
