/*
 * Derives unit-level cost, loan, subsidy, grant, major-repair and rent figures for a unit type.
 * Each Calculate method reads other fields through GetValue and writes its result through
 * SetValue. The attributes chain the methods: an Affects id on one method shows up as a DependsOn
 * id on another, for example 6168 is written by the fee gross total and read by the fee total.
 * Results feed each other inside this file: gross totals feed the totals, TotalSchemeCost and
 * NetLoan feed the ratio methods, and UnitGrantValRcvd feeds the grant ratios. Lifted nullable
 * arithmetic makes a sum or product null when any operand is null, unless the code substitutes 0
 * with ??.
 */
using System;
using System.Linq;
using DRABETRO.BL.Core;
using ProValCashflow;
using SelleRia;
using System.Text.RegularExpressions;
using LandscapeHelper;
using static ProValLS.BusinessRules.Helper;

namespace ProValLS.BusinessRules
{
	public partial class cUnitType : cPreviewUnitType, Interfaces.IHandoverOffset
    {
		#region Shared Ownership

		[DependsOn(6326)]
		[DependsOn(6169)]
		[DependsOn(6177)]
		[Affects(6168)]
		public void CalculateUnitFeesCost_GrossTotal()
		{
			// Unit fees are computed only when unit fees are enabled and no appraisal-level
			// override is set; otherwise the gross total is cleared. Example: inflated 1000, VAT
			// 0.2, delta 5 gives 5 + Math.Round(1200) = 1205. With no inflated cost, a zero delta
			// becomes null rather than 0. Math.Round on decimal rounds midpoints to even.
			if (Appraisal.UseUnitFees.GetValue() && Appraisal.FeesOverride.GetValue() == null)
				UnitFeesCost_GrossTotal.SetValue(UnitFeesCost_Inflated.GetValue() == null ? 
					(UnitFeesDelta.GetValue() != 0 ? UnitFeesDelta.GetValue() : (decimal?)null) : 
					UnitFeesDelta.GetValue() + Math.Round(UnitFeesCost_Inflated.GetValue().Value * (1 + UnitFeesVAT.GetValue())));
			else
				UnitFeesCost_GrossTotal.SetValue(null);
		}

		[DependsOn(5959)]
		[DependsOn(6168)]
		[Affects(6146)]
		public void CalculateTotalFeesCost()
		{
			// A missing allocated or unit fee counts as 0, so this total is never null.
			TotalFeesCost.SetValue((AllocatedFeesCost.GetValue() ?? 0) + (UnitFeesCost_GrossTotal.GetValue() ?? 0));
		}

		#endregion

		#region Other Unit Costs

		[DependsOn(6216)]
		[Affects(6217)]
		public void CalculateUnitOtherCostBaseYearEnd()
		{
			// A null or empty base year clears the year end instead of passing it to
			// GetFundingYearEnd.
			if (string.IsNullOrEmpty(UnitOtherCostsBaseYear.GetValue()))
				UnitOtherCostsBaseYearEnd.SetValue((short?)null);
			else
				UnitOtherCostsBaseYearEnd.SetValue((short?)Helper.GetFundingYearEnd(UnitOtherCostsBaseYear.GetValue()));
		}

		[DependsOn(6218)]
		[DependsOn(6219)]
		[Affects(6214)]
		public void CalculateUnitOtherCosts_Total()
		{
			// GetUnitCostExVat turns the raw input into an ex-VAT total according to the selected
			// input type.
			UnitOtherCosts_Total.SetValue(GetUnitCostExVat(UnitOtherCostsInput.GetValue(), UnitOtherCostsInputType.GetValue()));
		}

		[DependsOn(6214)]
		[DependsOn(6217)]
		[DependsOn(6221)]
		[DependsOn(6222)]
		[Affects(6213)]
		public void CalculateUnitOtherCost_Inflated()
		{
			if (UnitOtherCosts_Total.GetValue() != null)
			{
				// Inflation works in double, so the result is converted back to decimal? and may
				// carry floating-point rounding.
				var unitOtherCost = LandscapeHelper.Inflation.Inflate((double)UnitOtherCosts_Total.GetValue().Value, (double)UnitOtherInflationRate.GetValue(), UnitOtherInflationYears);
				UnitOtherCosts_Inflated.SetValue((decimal?)unitOtherCost);
			}
			else
				UnitOtherCosts_Inflated.SetValue((decimal?)null);
		}

		[DependsOn(6213)]
		[DependsOn(6220)]
		[Affects(6215)]
		public void CalculateUnitOtherCosts_VatAmount()
		{
			// Lifted multiplication: a null inflated cost or null VAT rate gives a null VAT
			// amount.
			UnitOtherCosts_VatAmount.SetValue(UnitOtherCosts_Inflated.GetValue() * UnitOtherCostsVAT.GetValue());
		}

		[DependsOn(6327)]
		[DependsOn(6213)]
		[DependsOn(6220)]
		[Affects(6212)]
		public void CalculateUnitOtherCosts_GrossTotal()
		{
			// An appraisal-level override suppresses the unit-level gross total completely. The
			// remaining branches match the unit fee calculation: a delta alone when there is no
			// inflated cost, otherwise delta plus rounded VAT-inclusive cost.
			if (Appraisal.OtherCostsOverride.GetValue() != null)
				UnitOtherCosts_GrossTotal.SetValue((decimal?)null);
			else if (UnitOtherCosts_Inflated.GetValue() == null)
				UnitOtherCosts_GrossTotal.SetValue(UnitOtherCostsDelta.GetValue() != 0 ? UnitOtherCostsDelta.GetValue() : (decimal?)null);
			else
				UnitOtherCosts_GrossTotal.SetValue(UnitOtherCostsDelta.GetValue() + Math.Round(UnitOtherCosts_Inflated.GetValue().Value * (1 + UnitOtherCostsVAT.GetValue())));
		}

		[DependsOn(5967)]
		[DependsOn(6212)]
		[Affects(6148)]
		public void CalculateTotalOtherCosts()
		{
			// A missing allocated or unit other cost counts as 0, so this total is never null.
			TotalOtherCosts.SetValue((AllocatedOtherCost.GetValue() ?? 0) + (UnitOtherCosts_GrossTotal.GetValue() ?? 0));
		}

		#endregion

		[DependsOn(6152)]
		[DependsOn(6145)]
		[Affects(5239)]
		public void CalculateTotalAcqWksCost()
		{
			// Lifted addition: if either the acquisition cost or the works cost is null, the
			// combined total is null.
			TotalAcqWksCost.SetValue(TotalAcquisitionCost.GetValue() + TotalWorksCost.GetValue());
		}
		
		[DependsOn(5240)]
		[Affects(5241)]
		public void CalculateTotalInterestCost()
		{
			// Interest cost is stored as the negation of TotalInterest.
			TotalInterestCost.SetValue(-TotalInterest.GetValue());
		}

		[DependsOn(6149)]
		[DependsOn(6183)]
		[DependsOn(6023)]
		[DependsOn(5960)]
		[DependsOn(5961)]
		[Affects(6150)]
		public void CalculateNetLoan()
		{
			// All four deductions sit inside one lifted sum, so a null subsidy, sale, adjustment
			// or contribution makes the whole net loan null.
			NetLoan.SetValue(TotalSchemeCost.GetValue() - (TotalSubsidy.GetValue() + InitialSales.GetValue() + LoanAdjustment.GetValue() + AdditionalCapitalContribution.GetValue()));
		}

		[DependsOn(5964)]
		[DependsOn(6210)]
		[DependsOn(6017)]
		[Affects(6151)]
		public void CalculateDiscountedOpeningLoan()
		{
			// A missing NPV discount rate is treated as 0 before the opening loan is discounted
			// over the handover offset.
			decimal dol = DiscountMonths(
				AllocatedOpeningLoan.GetValue(),
				UnitNPVDiscountRate.GetValue() ?? 0,
				HandOverOffset.GetValue());

			DiscountedOpeningLoan.SetValue(dol);
		}

		[DependsOn(6149)]
		[DependsOn(6183)]
		[Affects(6191)]
		public void CalculateTotalSubsidyPerTSC()
		{
			// A null result from Divide falls back to 0, here and in the two subsidy ratios below.
			TotalSubsidyPerTSC.SetValue(Divide(TotalSubsidy.GetValue(),TotalSchemeCost.GetValue()) ?? 0);
		}

		[DependsOn(6055)]
		[DependsOn(6183)]
		[Affects(6190)]
		public void CalculateTotalSubsidyPerM2()
		{
			TotalSubsidyPerM2.SetValue(Divide(TotalSubsidy.GetValue(),NetFloorAreaM2.GetValue()) ?? 0);
		}

		[DependsOn(6086)]
		[DependsOn(6183)]
		[Affects(6189)]
		public void CalculateTotalSubsidyPerPerson()
		{
			TotalSubsidyPerPerson.SetValue(Divide(TotalSubsidy.GetValue(),Persons.GetValue()) ?? 0);
		}

		[DependsOn(6149)]
		[DependsOn(6049)]
		[Affects(6087)]
		public void CalculateRatioTotalSchemeCostMarketSalesValue()
		{
			// A missing market value is passed as 0, and a null quotient is stored as 0.
			RatioTotalSchemeCostMarketSalesValue.SetValue(Divide(TotalSchemeCost.GetValue(), MarketValue.GetValue() ?? 0) ?? 0);
		}

		[DependsOn(6145)]
		[DependsOn(6152)]
		[DependsOn(6146)]
		[DependsOn(6148)]
		[DependsOn(5240)]
		[Affects(6149)]
		public void CalculateTotalSchemeCost()
		{
			// A unit type with no units, or a null unit count, has a scheme cost of 0. Otherwise
			// interest is subtracted from the ex-interest cost.
			if (Units.GetValue() > 0)
				TotalSchemeCost.SetValue(TotalSchemeCostExInterest - TotalInterest.GetValue());
			else
				TotalSchemeCost.SetValue(0);
		}

		[DependsOn(6049)]
		[DependsOn(6150)]
		[Affects(6054)]
		public void CalculateMSVOverNetLoan()
		{
			// This ratio and the next two divide a value by NetLoan and keep Divide's result as
			// is, null included.
			MSVOverNetLoan.SetValue(Divide(MarketValue.GetValue(),(decimal)NetLoan));
		}

		[DependsOn(6063)]
		[DependsOn(6150)]
		[Affects(6078)]
		public void CalculateNPVOverNetLoan()
		{
			NPVOverNetLoan.SetValue(Divide(NetPresentValueOfNetRent.GetValue(),(decimal)NetLoan));
		}

		[DependsOn(6237)]
		[DependsOn(6150)]
		[Affects(6238)]
		public void CalculateUSVOverNetLoan()
		{
			USVOverNetLoan.SetValue(Divide(UserSpecifiedValue.GetValue(),(decimal)NetLoan));
		}

		[DependsOn(6149)]
		[DependsOn(6049)]
		[Affects(6153)]
		public void CalculateTSCpcMSV()
		{
			// Unlike the subsidy ratios, a null result here is stored as null.
			TSCpcMSV.SetValue(Divide(TotalSchemeCost.GetValue(),MarketValue.GetValue()));
		}

		[DependsOn(6182)]
		[DependsOn(5294)]
		[Affects(5244)]
		public void CalculateUnitGrantValRcvd()
		{
			int yearDifference = 0;
			if (yearDifference > Appraisal.Header.FundingYearEnd.GetValue())
			{
				yearDifference -= Appraisal.Header.FundingYearEnd.GetValue();
			}
			UnitGrantValRcvd.SetValue(UnitGrantTotal.GetValue() * (decimal)Math.Pow((double)(1 + UnitGrantInflateAt.GetValue()), yearDifference));
		}

		[DependsOn(5244)]
		[DependsOn(6086)]
		[DependsOn(5997)]
		[Affects(5177)]
		public void CalculateUnitGrantPerPerson()
		{
			// Commercial units have no per-person grant.
			UnitGrantPerPerson.SetValue(Commercial.GetValue() ? (decimal?)null : Divide(UnitGrantValRcvd.GetValue(),Persons.GetValue()));
		}

		[DependsOn(6086)]
		[DependsOn(6004)]
		[Affects(6086)]
		public void CalculatePersons()
		{
			// Persons both feeds and is written by this method, so a value the user enters is kept
			// and only a missing or zero count is derived.
			int? p = Persons.GetValue();

			// Flip negative to positive
			if (p < 0)
				Persons.SetValue(-p);

			// don't update answer if the user specified an answer
			if (p > 0)
				return;

			// Without a dwelling description there is nothing to parse, and the count stays as it
			// is.
			string desc = DwellingDescription;
			if (string.IsNullOrEmpty(desc))
				return;

			// If fails then return. The answers remains null/zero
			Match m = Regex.Match(desc, @"(\d+)\s*[pP]");
			// The regex takes the first run of digits followed by optional whitespace and a P. For
			// example, "2B 4P house" gives 4, because "2" is followed by "B".
			if (m.Success == false)
				return;

			// If succeeds then update the answer
			p = int.Parse(m.Groups[1].Value);
			Persons.SetValue(p);
		}

		[DependsOn(5244)]
		[DependsOn(6149)]
		[Affects(5295)]
		public void CalculateUnitGrantPcOfResTSC()
		{
			// Commercial units have no grant-to-cost percentage.
			UnitGrantPcOfResTSC.SetValue(Commercial.GetValue() ? (decimal?)null : Divide(UnitGrantValRcvd.GetValue(),TotalSchemeCost.GetValue()));
		}



		#region Calculate Major Repairs




		[DependsOn(6044)]
		[DependsOn(6044, 6384)]
		[DependsOn(6044, 6383)]
		[DependsOn(6043)]
		[DependsOn(6042)]
		[Affects(5140)]
		public void CalculateMajorRepairsDescription()
		{
			// The description is built from the calculation method and the year-ordered input
			// values, for example "100 ... 250 per unit, from year 3".
			string calcMethod = MajorRepairsCalculationMethod.GetValue();
			string NotPercentageStringFormat = "{0:n0}";
			string result = "";

			// A null method clears the description. "None" and "Life Cycle Costings", in any case,
			// are written back in that fixed spelling.
			if (calcMethod == null)
			{
				MajorRepairsDescription.SetValue(null);
				return;
			}
			else if (string.Equals(calcMethod, "None", StringComparison.InvariantCultureIgnoreCase))
			{
				MajorRepairsDescription.SetValue("None");
				return;
			}
			else if (string.Equals(calcMethod, "Life Cycle Costings", StringComparison.InvariantCultureIgnoreCase))
			{
				MajorRepairsDescription.SetValue("Life Cycle Costings");
				return;
			}

			// A method containing '%' switches the format to a one-decimal percentage, so 0.05
			// prints as "5.0%". The '%' itself is later replaced by a space in the suffix.
			if (calcMethod.Contains('%'))
			{
				NotPercentageStringFormat = "{0:0.0%}";
			}

			if (MajorRepairsInputValue.Count >= 1)
			{
				var firstYearValue = MajorRepairsInputValue.OrderBy(i => i.Year.GetValue()).First();

				// A single input whose value is 0 leaves result empty, so the stored description
				// is an empty string, not null.
				if (MajorRepairsInputValue.Count > 1 || firstYearValue.Value.GetValue() != 0)
				{
					result = string.Format(NotPercentageStringFormat, firstYearValue.Value.GetValue());
				}
			}

			if (!string.IsNullOrEmpty(result))
			{
				if (MajorRepairsInputValue.Count >= 2)
				{
					// With two or more inputs, the lowest-year value and the highest-year value
					// are joined by " ... ".
					result = result + " ... " + string.Format(NotPercentageStringFormat, MajorRepairsInputValue.OrderBy(i => i.Year.GetValue()).Last().Value.GetValue());
				}

				result = result + " " + calcMethod.Replace('%', ' ');

				// A missing defer year counts as 1, and only a start after year 1 adds the "from
				// year" clause.
				if ((MajorRepairsDeferStartToYear.GetValue() ?? 1) > 1)
				{
					result = SelleRia.International.LocalisedFormat(
						"{0}, from year {1}",
						result,
						MajorRepairsDeferStartToYear.GetValue());
				}
			}
			
			MajorRepairsDescription.SetValue(result);
		}

		[DependsOn(6042)]
		[Affects(6043)]
		public void CalculateMajorRepairsDeferStartToYear()
		{
			// The defer year is cleared when there is no method, when it is 0, or when the method
			// contains "life cycle costings" in any case. The null check runs first, so ToLower is
			// never called on null.
			if (MajorRepairsCalculationMethod.GetValue() == null || 
				(MajorRepairsDeferStartToYear.GetValue() == 0 || MajorRepairsCalculationMethod.GetValue().ToLower().Contains("life cycle costings")))
			{
				MajorRepairsDeferStartToYear.SetValue(null);
			}
		}

		[DependsOn(6152)]
		[DependsOn(6145)]
		[DependsOn(6045)]
		[DependsOn(6044)]
		[DependsOn(6044, 6383)]
		[DependsOn(6044, 6384)]
		[DependsOn(6043)]
		[DependsOn(6042)]
		[DependsOn(6039)]
		[DependsOn(6041)]
		[Affects(6046)]
		public void CalculateMajorRepairsTotalAtYear1()
		{
			// This is the major repairs allowance for year 1, regardless of any deferral.
			MajorRepairsTotalAtYear1.SetValue(GetAllowanceForYear(1, Allowances.MajorRepairs));
		}

		[DependsOn(6152)]
		[DependsOn(6145)]
		[DependsOn(6045)]
		[DependsOn(6044)]
		[DependsOn(6044, 6383)]
		[DependsOn(6044, 6384)]
		[DependsOn(6043)]
		[DependsOn(6042)]
		[DependsOn(6039)]
		[DependsOn(6041)]
		[Affects(5281)]
		public void CalculateMajorRepairsTotalAtYearX()
		{
			// This is the allowance at the deferred start year, defaulting to 1. The year is
			// narrowed to byte for GetAllowanceForYear.
			MajorRepairsTotalAtYearX.SetValue(GetAllowanceForYear((byte)(MajorRepairsDeferStartToYear.GetValue() ?? 1), Allowances.MajorRepairs));
		}

		/// <summary>
		/// Set default values before tables entry appears.
		/// </summary>
		[DependsOn(6042)]
		public void ChangeMajorsRepairsCalculationMethod()
		{
			// Only the PC_OF_USR_INPUT_SUM method, compared after trimming and ignoring case,
			// seeds the inputs.
			if (MajorRepairsCalculationMethod.GetValue() != null &&
				MajorRepairsCalculationMethod.GetValue().Trim().Equals(PC_OF_USR_INPUT_SUM, StringComparison.InvariantCultureIgnoreCase) &&
				MajorRepairsInputValue != null)
			{
				// An empty table gets a single value of 1 at MAX_LTCF_YEARS. A lone entry of 0 is
				// raised to 1, and longer tables are left alone.
				if (MajorRepairsInputValue.Count == 0)
				{
					MajorRepairsInputValue.SetValueForYear(Helper.MAX_LTCF_YEARS, (decimal?)1);
				}
				else if (MajorRepairsInputValue.Count == 1)
				{
					if (MajorRepairsInputValue[0].Value.GetValue() == 0)
					{
						MajorRepairsInputValue[0].Value.SetValue((decimal?)1);
					}
				}
			}
		}

		[DependsOn(6039)]
		[DependsOn(6041)]
		[DependsOn(6042)]
		[Affects(5027)]
		public void CalculateLifeCycleCostDetails() 
		{
			// Without a selected life cycle cost item, the existing details are left unchanged.
			if (MajorRepairs_LifeCycleCostItem.GetValue() != null)
			{
				for (byte i = 1; i <= Helper.MAX_LTCF_YEARS; i++)
				{
					CalculateLifeCycleCostDetailsForYear(i);
				}
			}
		}

		private void CalculateLifeCycleCostDetailsForYear(byte year)
		{
			ToYear LifeCycleCostDetailsToYear = null;
			// When the list holds no more than year entries, a new entry tagged 6381 is appended
			// for that year. Otherwise the existing entry for the year is reused.
			if (LifeCycleCostDetails.Count <= year)
			{
				LifeCycleCostDetailsToYear = new ToYear(LifeCycleCostDetails, 6381);
				LifeCycleCostDetailsToYear.Year.SetValue((short)year);
				LifeCycleCostDetails.Add(LifeCycleCostDetailsToYear);
			}
			else
			{
				LifeCycleCostDetailsToYear = LifeCycleCostDetails.GetToYearForYear(year);
			}

			// Each year's detail is the multiplier times the item's cost for that year.
			LifeCycleCostDetailsToYear.Value.SetValue(MajorRepairs_LifeCycleCostMultiplier.GetValue() * MajorRepairs_LifeCycleCostItem.GetValue().GetCostByYear(year));
		}

		protected decimal GetNPV(decimal rate)
		{
			// The three present values are summed and the opening loan including sales is
			// subtracted; the null first argument is passed through to the helpers unchanged.
			return GetNetPresentValueOfNetRent(null, rate) + GetNPVCapReceipts(null, rate) + GetNPVAssetValue(rate) - AllocatedOpeningLoanIncSales;
		}

		[DependsOn(6098)]
		[DependsOn(6098, 6668)]
		public void CalculateNeedsJan99Value()
		{
			bool result = false;

			foreach (cRent rent in ResRentPerWeek)
			{
				string calcMethod = rent.CalcMethod.GetValue();
				// The comparison is exact and case-sensitive, and the loop stops at the first rent
				// row whose method is "% Target".
				if (!string.IsNullOrEmpty(calcMethod) && calcMethod == "% Target")
				{
					result = true;
					break;
				}
			}

			NeedsJan99Value.SetValue(result);
		}

		[DependsOn(5997)]// TenureType
		[DependsOn(6028)]// RentInflationRatePctNI
		[DependsOn(6027)]// RentInflationRateBasisTarget
		[DependsOn(6120)]// RentInflationRateBasisInput
		[DependsOn(5360)]// RentTimeLagPctTar
		[DependsOn(5991)]// RentTimeLagBasis
		[DependsOn(6027)]// RentInflationRateBasisTarget
		[DependsOn(6014)]// RentDifferentialForIncomeMix
		[DependsOn(6143)]// RentDiffInflationRate
		[DependsOn(6246)]// RentDiffBaseYear
		[Affects(6142)]// TargetRent
		[ExternalDependency(ExternalDependency.Sources.Questions, DataLinkEnum.Questions.RgnRuralUrban)]
		[ExternalDependency(ExternalDependency.Sources.Questions, DataLinkEnum.Questions.AbrevParishNonParish)]
		[ExternalDependency(ExternalDependency.Sources.Questions, DataLinkEnum.Questions.NDSEssexHertAdjustment)]
		[ExternalDependency(ExternalDependency.Sources.Questions, DataLinkEnum.Questions.ServicingChargeStandForPSAForMixing)]
		public void CalculateTargetRent()
		{
			TargetRent.SetValue(GetTargetRentPerUnitPerWeek());
		}

		[DependsOn(6241)]
		[DependsOn(5997)]//TenureType
		[DependsOn(6242)]//Year1GrossRent
		[DependsOn(6098)]//RentPerWeek
		[DependsOn(6098, 6384)]
		[Affects(6100)]//Year1GrossRent5218
		public void CalculateYear1GrossRent5218()
		{
			// Commercial units keep Year1GrossRent as their annual figure. Residential units
			// rebuild it from the year 1 weekly rent times weeks per year.
			decimal? grossRentPerUnitPerWeek = Year1GrossRent.GetValue();
			if (!Commercial.GetValue())
			{
				cRent rentPerWeek = ResRentPerWeek.GetValueForYear(1);
				// A residential unit with no year 1 rent row gets a null result.
				if (rentPerWeek == null)
				{
					Year1GrossRent5218.SetValue(null);
					return;
				}

				//Perform the calc
				var weeksPerYear = Appraisal.WeeksPerYear.GetValue();
				var rentPWInflationRate = rentPerWeek.Value.GetValue();
				grossRentPerUnitPerWeek = rentPWInflationRate == null ? (decimal?)null : (weeksPerYear * rentPWInflationRate);
			}

			// The annual rent is divided by 52.18. Example: 100 per week over 52 weeks gives 5200
			// / 52.18 ≈ 99.65.
			Year1GrossRent5218.SetValue(Divide(grossRentPerUnitPerWeek, 52.18m));
		}

		[DependsOn(6241)]
		[DependsOn(5997)]//TenureType
		[DependsOn(5998)]//Year1GrossRentCommSelected
		[DependsOn(5998, 6384)]
		[DependsOn(6098)]//Year1GrossResidentialRentCommSelected
		[DependsOn(6098, 6384)]
		[Affects(6242)]//Year1GrossRent
		public void CalulateYear1GrossRent()
		{
			// Year 1 gross rent comes from the commercial or the residential rent source,
			// depending on the tenure flag.
			if (Commercial.GetValue())
			{
				Year1GrossRent.SetValue(GetCommercialRentForYear(1, false, false));
			}
			else
			{
				Year1GrossRent.SetValue(GetResidentialRentForYear(1, false));
			}
		}

		[DependsOn(5997)]// TenureType
		[DependsOn(6028)]// RentInflationRatePctNI
		[DependsOn(6027)]// RentInflationRateBasisTarget
		[DependsOn(5991)]// RentTimeLagBasis
		[DependsOn(6014)]// RentDifferentialForIncomeMix
		[DependsOn(6142)]// TargetRent
		[Affects(6089)]// RentCap
		public void CalculateRentCap()
		{
			decimal? targetRent = TargetRent.GetValue();
			// A rent cap is computed only when a non-zero target rent exists; otherwise it is
			// cleared.
			if (targetRent != null && targetRent != 0.0M)
				RentCap.SetValue(GetRentCapPerUnitPerWeek());
			else
				RentCap.SetValue(null);
		}

		[DependsOn(5997)]// TenureType
		[DependsOn(5251)]// Year1CostRentIncServiceCost
		[Affects(5182)]// ResidentialCostRent
		public void CalculateResidentialCostRent()
		{
			// Commercial units carry a residential cost rent of 0.
			ResidentialCostRent.SetValue(Commercial.GetValue() ? 0.0M : Year1CostRentIncServiceCost.GetValue());
		}

		[DependsOn(5182)]// ResidentialCostRent
		[Affects(6097)]// ResidentialCostRentPerWeek
		public void CalculateResidentialCostRentPerWeek()
		{
			// Both weekly cost rents fall back to 0 when Divide returns null.
			ResidentialCostRentPerWeek.SetValue(Divide(ResidentialCostRent.GetValue(), Appraisal.WeeksPerYear.GetValue()) ?? 0.0M);
		}

		[DependsOn(6240)]//Year1CostRentExServiceCost
		[Affects(5999)]// CostRentPerWeekExServiceCosts
		public void CalculateCostRentPerWeekExServiceCosts()
		{
			CostRentPerWeekExServiceCosts.SetValue(Divide(Year1CostRentExServiceCost.GetValue(), Appraisal.WeeksPerYear.GetValue()) ?? 0.0M);
		}
		#endregion
	}
}
