/*
 * Works out a unit type's PRA figures, depreciation and the loan, surplus and shortfall figures
 * built on them. The Calculate methods stop early when the configuration's UsePRA flag is off.
 * Their attributes list numeric ids they depend on or affect. A depreciation set is found by name
 * and spread into per-year DepreciationDetails. CalculatePRADetails reads those rows together with
 * LTCF rent and interest to fill PRADetails and the summary counts. Supportable loan, economic
 * value and the investment surplus chain off scheme cost, subsidy and sales. The shortfall at
 * target PRA comes from a bracketing and bisection search that replays the loan month by month for
 * each trial cost.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FinancialCalculations;
using Interfaces;
using ProValCashflow;
using DRABETRO.BL.Core;
using static DRABETRO.BL.Core.ExternalDependency;

namespace ProValLS.BusinessRules
{
  public partial class cUnitType : cPreviewUnitType, IPhasable, IWarningSource, IHasCashflow, IComparable, IComparable<cUnitType>, IHandoverOffset
  {
    /// <summary>
    /// Finds the set named by DepreciationSetName in AllDepreciationData and records whether that
    /// name is valid. It stores the set in DepreciationSet and raises the changed event only when
    /// the stored reference changes.
    /// </summary>
    [DependsOn(5037)]
    [Affects(5038)]
    [ExternalDependency(Sources.Scheme, (DataLinkEnum.Questions)7000006)]
    [ExternalDependency(Sources.Unit, (DataLinkEnum.Questions)7000037)]
    public void CalculateDepreciationSet()
    {
      if (! cAppraisalSharedProperies.Configuration.UsePRA)
      {
        return;
      }

      // A null name becomes empty and is trimmed, so a name of only whitespace falls into the
      // no-set branch.
      string depreciationSetName = (DepreciationSetName.GetValue() ?? "").Trim();
      // A blank name, "Build Only" and "None" all mean no named set. CalculateDepreciationDetails
      // handles "Build Only" on its own with a straight-line spread.
      if (string.IsNullOrWhiteSpace(depreciationSetName) 
          || HelperFuncs.isEquivalentTo("Build Only", depreciationSetName) 
          || HelperFuncs.isEquivalentTo("None", depreciationSetName))
      {
        DepreciationSetName.HasErrors.Value = false;
        DepreciationSetName.ValidationText.Value = "";
        DepreciationSet.SetValue(null);
        // Here the event is raised even if DepreciationSet was already null.
        DepreciationSet.Value.RaiseChangedEvent();
        return;
      }

      IDepreciationSet ds = cProValBase.AllDepreciationData[depreciationSetName];
      // When the lookup gives null, the name is flagged as an error and DepreciationSet is still
      // cleared below, so an earlier set is not kept.
      if (ds == null)
      {
        DepreciationSetName.HasErrors.Value = true;
        DepreciationSetName.ValidationText.Value = "Depreciation set does not exist";
      }
      else
      {
        DepreciationSetName.HasErrors.Value = false;
        DepreciationSetName.ValidationText.Value = "";
      }

      // This compares references, so setting the same set again raises no change notification.
      if (DepreciationSet.GetValue() != ds)
      {
        DepreciationSet.SetValue(ds);
        DepreciationSet.Value.RaiseChangedEvent();
      }
    }

    /// <summary>
    /// Each of these wrappers returns the subsidy total stored under the source name that the
    /// configuration gives for that kind of subsidy.
    /// </summary>
    internal decimal GetTotalLandSubsidy()
    {
      return GetTotalSubsidy(cAppraisalSharedProperies.Configuration.LandSubsidyName);
    }

    internal decimal GetTotalConversions()
    {
      return GetTotalSubsidy(cAppraisalSharedProperies.Configuration.ConversionFundName);
    }

    internal decimal GetTotalHCA()
    {
      return GetTotalSubsidy(cAppraisalSharedProperies.Configuration.HCGrantName);
    }

    internal decimal GetTotalScottishSubsidy()
    {
      return GetTotalSubsidy(cAppraisalSharedProperies.Configuration.ScottishSubsidyName);
    }

    /// <summary>
    /// Scans every subsidy source and returns the total for the first one whose name matches and
    /// whose id has an entry in TotalSubsidyBy. A name that matches but has no entry goes on to the
    /// next source. Returns 0 when TotalSubsidyBy is null or nothing matches.
    /// </summary>
    private decimal GetTotalSubsidy(string source)
    {
      foreach (var ss in cProValBase.AllSubsidySources.Values)
      {
        if (Converter.IsEquivalentTo(ss.ssName, source, StringComparison.InvariantCulture)
            && TotalSubsidyBy != null && TotalSubsidyBy.ContainsKey(ss.ssID))
        {
          return TotalSubsidyBy[ss.ssID];
        }
      }
      return 0;
    }

    /// <summary>
    /// Supportable loan is scheme cost minus subsidy and initial sales, plus investment surplus
    /// (null counts as zero). Example: 200,000 − (50,000 + 30,000) + (−10,000) = 110,000.
    /// Market-sale and shared-equity units get zero.
    /// </summary>
    [DependsOn(6195)]
    [DependsOn(6149)]
    [DependsOn(6183)]
    [DependsOn(6023)]
    [Affects(5053)]
    [ExternalDependency(Sources.Scheme, (DataLinkEnum.Questions)7000006)]
    public void CalculateSupportableLoan()
    {
      if (! cAppraisalSharedProperies.Configuration.UsePRA)
      {
        return;
      }
      if ((bool)(IsPFPMarketSale || IsSharedEquity))
      {
        SupportableLoan.SetValue(0);
        return;
      }
      decimal value = TotalSchemeCost.GetValue() - (TotalSubsidy.GetValue() + PFPValueOrSales) + (InvestmentSurplus.GetValue() ?? 0);
      SupportableLoan.SetValue(value);
    }

    public decimal PFPValueOrSales
    {
      get { return InitialSales.GetValue(); }
    }

    /// <summary>
    /// Economic value is subsidy plus initial sales plus supportable loan, minus the target net
    /// margin. For a unit that is neither market sale nor shared equity the margin is zero. With a
    /// current SupportableLoan this works out to scheme cost plus investment surplus.
    /// </summary>
    [DependsOn(5055)]
    [DependsOn(6232)]
    [DependsOn(6183)]
    [DependsOn(6023)]
    [DependsOn(5053)]
    [DependsOn(6197)]
    [Affects(5054)]   // Economic Value
    [ExternalDependency(Sources.Scheme, (DataLinkEnum.Questions)7000018)]
    [ExternalDependency(Sources.Scheme, (DataLinkEnum.Questions)7000019)]
    [ExternalDependency(Sources.Scheme, (DataLinkEnum.Questions)7000006)]
    public void CalculateEconomicValue()
    {
      if (! cAppraisalSharedProperies.Configuration.UsePRA)
      {
        return;
      }
      decimal value = (decimal)TotalSubsidy + PFPValueOrSales + (decimal)SupportableLoan - GetTargetNetMargin();
      EconomicValue.SetValue(value);
    }

    /// <summary>
    /// PRA is net rent minus loan interest, minus the mortgage times the amortization rate, minus
    /// depreciation. Example: 10,000 − 4,000 − (100,000 × 0.02 + 1,500) = 2,500.
    /// </summary>
    static internal decimal GetPRA(decimal netRent, decimal loanInterest, decimal mortgage, decimal amortization, decimal depreciation)
    {
      return (netRent - loanInterest) - (((mortgage * amortization) + depreciation));
    }

    /// <summary>
    /// Computes one PRA per year over the deficit analysis period and writes it to PRADetails and
    /// to the LTCF items. It also fills year-1 PRA, the cumulative PRA to the summary year, the
    /// leading run of deficit or surplus years and the peak deficit year. Then it asks the
    /// appraisal to recalculate its own deficit years.
    /// </summary>
    [DependsOn(5357)]
    [DependsOn(5964)]
    [DependsOn(6258)]
    [DependsOn(5044)]
    [DependsOn(6003)]
    [DependsOn(5039)]
    [DependsOn(5039, 6384)]
    [DependsOn(5039, 6383)]
    [DependsOn(5050)]
    [DependsOn(5045)]
    [DependsOn(5046)]
    [DependsOn(5051)]
    [Affects(5041)]
    [Affects(5048)]
    [Affects(5047)]
    [Affects(5052)]
    [ExternalDependency(Sources.Scheme, (DataLinkEnum.Questions)7000006)]
    public void CalculatePRADetails()
    {
      if (! cAppraisalSharedProperies.Configuration.UsePRA)
      {
        return;
      }

      // Without LTCF there are no rents or interest, so the earlier results are left as they were.
      if (LTCF == null)
      {
        return;
      }
      int yearOffset = GetYear1MonthsOffset();
      int countOfYearsInDeficit = 0;
      int countOfYearsInSurplus = 0;
      // Starting at MinValue guarantees that the first deficit year becomes the peak.
      decimal peakPRA = decimal.MinValue;
      int peakPRAYear = 0;
      decimal notationalCumulativePRA = 0;
      decimal notationalCumulativePRAFromSummaryYear = 0;
      decimal firstYearPRA = 0;
      bool endTracking = false; // once we get a sign flip, ignore subsequent values

      // An analysis period below 1 falls back to the full discount period.
      int maxYears = PRADeficitAnalysisPeriod.GetValue();
      if (maxYears < 1)
      {
        maxYears = DiscountPeriod.GetValue();
      }
      for (byte yearIndex = 0; yearIndex < maxYears; yearIndex++)
      {
        // Uses the matching DepreciationDetails row, with null or missing rows counting as zero.
        // CalculateDepreciationDetails must run first for depreciation to be included.
        decimal depreciation = DepreciationDetails.Count > yearIndex ? DepreciationDetails[yearIndex].Value.GetValue() ?? 0.0M : 0;
        ToYear pra;
        // PRADetails grows on demand and existing rows are reused. Rows beyond maxYears from an
        // earlier, longer run are not removed.
        if (PRADetails.Count <= yearIndex)
        {
          pra = new ToYear(PRADetails, 6381);
          pra.Year.SetValue((short)yearIndex);
          PRADetails.Add(pra);
        }
        else
        {
          pra = PRADetails[yearIndex];
        }
        decimal currentPRA = 0;
        // LTCF years are numbered from 1, hence the +1. When no item exists, the row keeps its
        // previous value and the year is left out of the tracking.
        ILTCFItem ltcfItem = LTCF.GetLongTermYear((byte)(yearIndex + 1), yearOffset);
        if (ltcfItem != null)
        {
          decimal netRent = ltcfItem.GetNetRent();
          decimal loanInterest = ltcfItem.GetLongTermInterest();
		  // The mortgage is the same every year, so the amortization charge is constant across
		  // years.
		  decimal mortgage = AllocatedOpeningLoanIncSales;
          currentPRA = GetPRA(netRent, loanInterest, mortgage, Amortization.GetValue(), depreciation);

          if (LTCF.InternalItemsCount > yearIndex + 1) // Dont display last year in RTF due to not enough room for value
          {
            ltcfItem.SetPRA(currentPRA);
          }
          pra.Value.SetValue(currentPRA);
          if (yearIndex == 0)
          {
            firstYearPRA = currentPRA;
          }
          notationalCumulativePRA += currentPRA;
          // When the summary year lies outside 1 to DiscountPeriod, the cumulative figure stays
          // zero. Otherwise the running total is captured at that year. Example: PRAs of −3,000,
          // −1,000 and 2,000 with summary year 2 give −4,000.
          if (PRASummaryYear < 1 || PRASummaryYear > DiscountPeriod.GetValue())
          {
            notationalCumulativePRAFromSummaryYear = 0;
          }
          else
          {
            if ((yearIndex + 1) == PRASummaryYear.GetValue())
            {
              notationalCumulativePRAFromSummaryYear = notationalCumulativePRA;
            }
          }

          // Only the first unbroken run of one sign is counted, and a zero PRA counts as surplus.
          // Example: −5, −8, +2, −1 gives 2 deficit years, 0 surplus years and peak year 2. The +2
          // ends the tracking, so the later −1 is ignored.
          if (currentPRA < 0)
          {
            if (endTracking || countOfYearsInSurplus > 0 || yearIndex >= maxYears)
            {
              endTracking = true;
            }
            else
            {
              countOfYearsInDeficit++;
              if (-currentPRA > peakPRA)
              {
                peakPRA = -currentPRA;
                peakPRAYear = yearIndex + 1;
              }
            }
          }
          else
          {
            if (endTracking || countOfYearsInDeficit > 0 || yearIndex >= maxYears)
            {
              endTracking = true;
            }
            else
            {
              countOfYearsInSurplus++;
            }
          }
        }
      }

      // Clears stale PRA values in LTCF years past the analysis period. It stops before the last
      // item, matching the guard on the display write above.
      for (byte yearIndex = (byte)maxYears; yearIndex < LTCF.InternalItemsCount - 1; yearIndex++)
      {
        LTCF.GetLongTermYear((byte)(yearIndex + 1), yearOffset).SetPRA(0);
      }

      Year1PRA.SetValue(firstYearPRA);
      CumulativePRASummaryYear.SetValue(notationalCumulativePRAFromSummaryYear);
      PRAYearsInDeficit.SetValue(countOfYearsInDeficit);
      PRAYearsInSurplus.SetValue(countOfYearsInSurplus);
      // A peak year of 0 means the leading run held no deficit year.
      PRAPeakDeficitYear.SetValue(peakPRAYear);
      Appraisal.CalculatePRAYearsInDeficit();
    }

    /// <summary>
    /// With UseSiteTenureForDepreciation on, freehold means the appraisal's site tenure equals
    /// "Freehold". Otherwise it means the unit is not leasehold.
    /// </summary>
    internal bool IsDepreciationFreehold
    {
       get
       {
		if (cAppraisalSharedProperies.Configuration.UseSiteTenureForDepreciation)
		{
	          return Converter.IsEquivalentTo(Appraisal.SiteTenure.GetValue(), "Freehold", StringComparison.InvariantCulture);
		}

		return !IsLeasehold.GetValue();
	}
    }

    /// <summary>
    /// Fills DepreciationDetails for every year up to MAX_LTCF_YEARS and sets Year1Depreciation.
    /// "Build Only" spreads a build cost evenly across the years, a named set supplies each year
    /// through GetTotalByYear, and with neither the rows are cleared.
    /// </summary>
    [DependsOn(5037)]
    [DependsOn(6149)]
    [DependsOn(6183)]
    [DependsOn(6182)]
    [DependsOn(5040)]
    [DependsOn(5038)]
    [Affects(5039)]
    [ExternalDependency(Sources.Scheme, (DataLinkEnum.Questions)7000020)]
    [ExternalDependency(Sources.Scheme, (DataLinkEnum.Questions)7000021)]
    [ExternalDependency(Sources.Scheme, (DataLinkEnum.Questions)7000006)]
    [ExternalDependency(Sources.Unit, (DataLinkEnum.Questions)7000038)]
    public void CalculateDepreciationDetails()
    {
      if (! cAppraisalSharedProperies.Configuration.UsePRA)
      {
        return;
      }
      var depreciationSetName = (DepreciationSetName.GetValue() ?? "").Trim();
      // We don't create the depreciation set object if no depreciation has been selected, so we must trap for this scenario here as well
      var isBuildOnly = String.Equals(depreciationSetName, "Build Only", StringComparison.InvariantCultureIgnoreCase);
      if (! (string.IsNullOrWhiteSpace(depreciationSetName)
             || HelperFuncs.isEquivalentTo("None", depreciationSetName)
             || HelperFuncs.isEquivalentTo("Build Only", depreciationSetName)))
      {
        // Resolves the set again if it is missing or its dsName differs from the chosen name, so
        // this method can run before CalculateDepreciationSet.
        if (DepreciationSet.GetValue() == null || DepreciationSetName.GetValue() != DepreciationSet.GetValue().dsName)
        {
          this.CalculateDepreciationSet();
        }
      }
      if (isBuildOnly || DepreciationSet.GetValue() != null)
      {
        bool isFreehold = IsDepreciationFreehold;
        decimal acquisitionCost = TotalAcquisitionCost.GetValue();
        decimal schemeCost = TotalSchemeCost.GetValue();
        decimal subsidyCost = TotalSubsidy.GetValue();
        decimal conversionCost = GetTotalConversions();
        // Build cost is scheme cost minus acquisition cost and the conversion fund subsidy.
        decimal buildOnlyCost = TotalSchemeCost.GetValue() - TotalAcquisitionCost.GetValue() - conversionCost;
        decimal salesCostAtOutset = subsidyCost;
        // Example: a build cost of 1,000,000 with SalesPercentAtOutset 0.25 and subsidy 100,000
        // gives outgoings of 350,000. The remaining 650,000 is split equally across
        // MAX_LTCF_YEARS, and a null quotient becomes zero.
        decimal totalOutgoing = (SalesPercentAtOutset.GetValue() * buildOnlyCost) + salesCostAtOutset;
        decimal amountToSpread = buildOnlyCost - totalOutgoing;
        int maxYears = Helper.MAX_LTCF_YEARS;
        decimal depreciation = Converter.Divide(amountToSpread, maxYears).GetValueOrDefault();

        for (byte yearIndex = 0; yearIndex < Helper.MAX_LTCF_YEARS; yearIndex++)
        {
          ToYear ds;
          if (DepreciationDetails.Count <= yearIndex)
          {
            ds = new ToYear(DepreciationDetails, 6381);
            ds.Year.SetValue((short)yearIndex);
            DepreciationDetails.Add(ds);
          }
          else
          {
            ds = DepreciationDetails[yearIndex];
          }
          // A named set replaces the straight-line amount with its own figure for each year.
          if (! isBuildOnly && DepreciationSet.GetValue() != null)
          {
            depreciation = DepreciationSet.GetValue().GetTotalByYear(yearIndex, isFreehold, subsidyCost, schemeCost, acquisitionCost);
          }
          ds.Value.SetValue(depreciation);

          if (yearIndex == 0)
          {
            Year1Depreciation.SetValue(depreciation);
          }
        }
      }
      else
      {
        // With no set, the rows are removed, so CalculatePRADetails then reads zero depreciation.
        DepreciationDetails.Clear();
        Year1Depreciation.SetValue(0);
      }
    }

	/// <summary>
	/// Shared equity gets zero margin when the configuration ignores sales margin for the scheme's
	/// country. Otherwise a market-sale or shared-equity unit's margin is (HCA + Scottish subsidy +
	/// initial sales) × TargetSalesMargin, for example (20,000 + 0 + 80,000) × 0.05 = 5,000. All
	/// other units get 0.
	/// </summary>
	public decimal GetTargetNetMargin()
    {
	if (Appraisal.IsScotland && cAppraisalSharedProperies.Configuration.IgnoreSalesMarginForScottishSchemes && IsSharedEquity)
	{
		return 0;
	}

	if (!Appraisal.IsScotland && cAppraisalSharedProperies.Configuration.IgnoreSalesMarginForEnglishSchemes && IsSharedEquity)
	{
		return 0;
	}

      if (IsPFPMarketSale || IsSharedEquity)
      {
		return (GetTotalHCA() + GetTotalScottishSubsidy() + (decimal)InitialSales) * (decimal)TargetSalesMargin;
      }
      return 0;
    }

    public decimal Year1UnsoldEquity
    {
      get
      {
        // When the initial sale is deferred, the whole market value counts as unsold in year 1.
        if (DeferInitialSaleYears.GetValue() > 0)
        {
          return (MarketValue.GetValue() ?? 0);
        } 
        return (decimal)UnsoldEquity; 
      }
    }

    /// <summary>
    /// Shortfall plus target surplus, minus scheme cost net of sales, recoverable grant and
    /// subsidy. Example: 10,000 − (200,000 − 150,000 − 0 − 30,000) = −10,000. The Scottish version
    /// nets InitialSales and the English version nets MarketValue.
    /// </summary>
    public decimal GetSharedEquityScotlandInvestmentSurplus()
    {
      var salesSubsidyCosts = (-InitialSales.GetValue()) - RecoverableGrant.GetValue() - TotalSubsidy.GetValue();
      return (InvestmentShortfall.GetValue().GetValueOrDefault() + TargetSurplus.GetValue().GetValueOrDefault()) - (TotalSchemeCost.GetValue() + salesSubsidyCosts);
    }

    public decimal GetSharedEquityEnglandInvestmentSurplus()
    {
      var salesSubsidyCosts = (-MarketValue.GetValue().GetValueOrDefault()) - RecoverableGrant.GetValue() - TotalSubsidy.GetValue();
      return (InvestmentShortfall.GetValue().GetValueOrDefault() + TargetSurplus.GetValue().GetValueOrDefault()) - (TotalSchemeCost.GetValue() + salesSubsidyCosts);
    }

    /// <summary>
    /// Null shortfall or null target surplus counts as zero.
    /// </summary>
    public decimal GetStandardInvestmentSurplus()
    {
      return (InvestmentShortfall.GetValue().GetValueOrDefault() + TargetSurplus.GetValue().GetValueOrDefault() - NetLoan.GetValue());
    }

    /// <summary>
    /// Chooses the surplus formula by unit type and country and stores the result in
    /// InvestmentSurplus.
    /// </summary>
    [DependsOn(6198)]
    [DependsOn(6120)]
    [DependsOn(6150)]
    [DependsOn(6023)]
    [DependsOn(6183)]
    [DependsOn(6149)]
    [DependsOn(6049)]
    [DependsOn(6194)]
    [DependsOn(6196)]
    [Affects(6195)]
    [ExternalDependency(Sources.Scheme, (DataLinkEnum.Questions)7000006)]
    public void CalculateInvestmentSurplus()
    {
      if (! cAppraisalSharedProperies.Configuration.UsePRA)
      {
        return;
      }

      decimal? value = null;
      
      if (IsSharedEquity)
      {
        if (Appraisal.IsScotland)
        {
          value = GetSharedEquityScotlandInvestmentSurplus();
        }
        else
        {
          value = GetSharedEquityEnglandInvestmentSurplus();
        }
      }
      else
      {
        value = GetStandardInvestmentSurplus();
      }

      InvestmentSurplus.SetValue(value);
    }

    /// <summary>
    /// Uses the same country rules for ignoring margin as GetTargetNetMargin. A market-sale unit
    /// gets the negative margin on market value, for example −0.05 × 200,000 = −10,000. Every other
    /// unit gets zero.
    /// </summary>
    [DependsOn(6242)]
    [DependsOn(6023)]
    [DependsOn(6049)]
    [DependsOn(5055)]
    [DependsOn(5055)]
    [Affects(6198)] 
    [ExternalDependency(Sources.Scheme, (DataLinkEnum.Questions)7000006)]
    [ExternalDependency(Sources.Scheme, (DataLinkEnum.Questions)7000018)]
    [ExternalDependency(Sources.Scheme, (DataLinkEnum.Questions)7000019)]
    public void CalculateTargetSurplus()
    {
      if (! cAppraisalSharedProperies.Configuration.UsePRA)
      {
        return;
      }
      decimal unsoldEquity = MarketValue.GetValue() ?? 0;
	  if (Appraisal.IsScotland && cAppraisalSharedProperies.Configuration.IgnoreSalesMarginForScottishSchemes && IsSharedEquity)
	  {
  		TargetSurplus.SetValue(0);
  		return;
	  }

	if (!Appraisal.IsScotland && cAppraisalSharedProperies.Configuration.IgnoreSalesMarginForEnglishSchemes && IsSharedEquity)
	  {
  		TargetSurplus.SetValue(0);
  		return;
	  }


      if (IsPFPMarketSale)
      {
        TargetSurplus.SetValue(-TargetSalesMargin.GetValue() * unsoldEquity);
      }
      else
      {
        TargetSurplus.SetValue(0);
      }
    }

    /// <summary>
    /// Unsold equity is market value above initial sales, with a floor of zero. When market value
    /// is at least the initial sales, the test reduces to year-1 rent being zero. Example: rent 0,
    /// MV 200,000 and sales 120,000 give unsold 80,000 and a sum of 0, so the result is true.
    /// </summary>
    public bool IsPFPMarketSale
    {
      get
      {
        decimal rent = Year1GrossRent.GetValue();
        decimal initialSales = InitialSales.GetValue();
        decimal marketValue = MarketValue.GetValue() ?? 0;

        decimal unsoldEquity = marketValue > initialSales ? marketValue - initialSales : 0;

        return Converter.IsEquivalentTo(0, rent + unsoldEquity + initialSales - marketValue);
      }
    }

    /// <summary>
    /// Null when no target IRR is set. Otherwise NPV at the target IRR minus the residual loan.
    /// </summary>
    [DependsOn(6200)]
    [DependsOn(6199)]
    [DependsOn(6197)]
    [Affects(6204)]
    [ExternalDependency(Sources.Scheme, (DataLinkEnum.Questions)7000006)]
    public void CalculateInvestmentShortfallAtTargetIRR()
    {
      if (! cAppraisalSharedProperies.Configuration.UsePRA)
      {
        return;
      }
      if (TargetIRR.GetValue() != null)
      {
        InvestmentShortfallAtTargetIRR.SetValue(NPVAtTargetIRR - ResidualLoan);
      }
      else
      {
        InvestmentShortfallAtTargetIRR.SetValue(null);
      }
    }

    /// <summary>
    /// Gives (MV − cost) − margin × MV − residual loan. Example: (250,000 − 220,000) − 0.04 ×
    /// 250,000 = 20,000 before the residual loan is taken off. A null market value carries through
    /// to a null result.
    /// </summary>
    [DependsOn(5055)]
    [DependsOn(6049)]
    [DependsOn(6149)]
    [DependsOn(6023)]
    [DependsOn(6197)]
    [Affects(6203)]
    [ExternalDependency(Sources.Scheme, (DataLinkEnum.Questions)7000006)]
    public void CalculateInvestmentShortfallAtTargetSalesMargin()
    {
      if (! cAppraisalSharedProperies.Configuration.UsePRA)
      {
        return;
      }

      if (TargetSalesMargin.GetValue() != 0 && InitialSales.GetValue() > 0)
      {
        var marketValue = MarketValue.GetValue();
        var tsc = TotalSchemeCost.GetValue();
        var tsm = TargetSalesMargin.GetValue();
        var leftPart = (marketValue - tsc) - (tsm * marketValue);
        var rightPart = leftPart - ResidualLoan;
        InvestmentShortfallAtTargetSalesMargin.SetValue(rightPart);
      }
      else
      {
        InvestmentShortfallAtTargetSalesMargin.SetValue(null);
      }
    }

    /// <summary>
    /// Estimates the change in cost that would bring cumulative PRA to the summary year up to the
    /// target PRA. It reports that change minus the residual loan.
    /// </summary>
    [DependsOn(6258)]
    [DependsOn(5042)]
    [DependsOn(5044)]
    [DependsOn(6201)]
    [DependsOn(6197)]
    [DependsOn(5040)]
    [DependsOn(5964)]
    [DependsOn(6241)]
    [DependsOn(5050)]
    [DependsOn(5038)]
    [DependsOn(5017)]
    [Affects(6196)]
    [ExternalDependency(Sources.Scheme, (DataLinkEnum.Questions)7000006)]
    public void CalculateInvestmentShortfallAtTargetPRA()
    {
      if (! cAppraisalSharedProperies.Configuration.UsePRA)
      {
        return;
      }

      // Without LTCF or its year 1, the earlier value is left unchanged.
      if (LTCF == null || LTCF.GetYear1(GetYear1MonthsOffset()) == null)
      {
        return;
      }
	
      if (HelperFuncs.isEquivalentTo(AllocatedOpeningLoan.GetValue(), 0) || PRASummaryYear.GetValue() < 1 || TargetPRA.GetValue() == null)
      {
        InvestmentShortfallAtTargetPRA.SetValue(null);
        return;
      }

      // Year-1 rent less year-1 depreciation.
      decimal rentPerYear = GetRentPerYear(1, true) - Year1Depreciation.GetValue();

      // The starting guess is the loan that the rent above target PRA could carry at the year-1
      // rate less amortization, minus the allocated loan. Example: 10,000 / (0.05 − 0.01) −
      // 200,000 = 50,000. A null quotient yields a zero guess.
      decimal initialGuess = (Converter.Divide(rentPerYear - TargetPRA, GetLoanRate(1) - Amortization.GetValue()) - AllocatedOpeningLoan).GetValueOrDefault();

      // Doubling zero never widens the bracket, so a zero guess gives null.
      if (initialGuess == 0)
      {
        InvestmentShortfallAtTargetPRA.SetValue(null);
        return;
      }

      decimal deltaCost = FindCostDeltaPRA(initialGuess);


      InvestmentShortfallAtTargetPRA.SetValue((deltaCost) - ResidualLoan);
    }

    /// <summary>
    /// The search treats PRA as falling when the cost delta rises. positiveDelta is doubled until
    /// PRA reaches the target or below, and negativeDelta until it reaches the target or above. The
    /// search then bisects between the two until they lie within 0.5, the result matches the
    /// target, or the iteration cap is reached.
    /// </summary>
    private decimal FindCostDeltaPRA(decimal initialGuess)
    {
      if (! cAppraisalSharedProperies.Configuration.UsePRA)
      {
        return 0;
      }

      // Bounds the doubling, so the bracketing loops end even when the target is never crossed.
      const decimal deltaLimit = 39614081257132168796771975168M;
      decimal targetPRA = TargetPRA.GetValue() ?? 0;

      decimal positiveDelta = Math.Abs(initialGuess);
      decimal negativeDelta = -positiveDelta;
      decimal result = 0;
      do {
        positiveDelta *= 2;
        result = GetDeltaPRA(positiveDelta, PRASummaryYear.GetValue());
      } while (result > targetPRA && positiveDelta < deltaLimit);

      do {
        negativeDelta *= 2;
        result = GetDeltaPRA(negativeDelta, PRASummaryYear.GetValue());
      } while (result < targetPRA && negativeDelta > -deltaLimit);

      // Halving each bound before adding keeps the sum inside the decimal range when the bounds
      // are near the limit.
      decimal check = (negativeDelta/2) + (positiveDelta/2);

      int nIterations = 0;
      while (nIterations++ < MAX_PRA_ITERATIONS ||
             Converter.IsEquivalentTo(result, targetPRA))
      {
        result = GetDeltaPRA(check, PRASummaryYear.GetValue());
        if (HelperFuncs.isEquivalentTo(positiveDelta, negativeDelta, 0.5M)
            || HelperFuncs.isEquivalentTo(result, targetPRA))
        {
          break;
        }
        // Below the target means too much cost, so the upper bound moves down to check. Above the
        // target raises the lower bound.
        if (result < targetPRA)
        {
          positiveDelta = check;
        }
        else if (result > targetPRA)
        {
          negativeDelta = check;
        }
        check = (positiveDelta/2) + (negativeDelta/2);
      }
      return check;
    }

    /// <summary>
    /// Cumulative PRA over years 1 to `years` with the loan raised by costDelta. Each month adds
    /// interest at that year's rate and repays one twelfth of the rent, and staircasing receipts
    /// come off at year end. The result is total rent less interest, less depreciation and less
    /// amortization. Example amortization: (200,000 + 50,000) × 0.01 × 3 = 7,500.
    /// </summary>
    private decimal GetDeltaPRA(decimal costDelta, int years)
    {
      if (! cAppraisalSharedProperies.Configuration.UsePRA)
      {
        return 0;
      }

      decimal delta1 = GetDeltaDepreciation(costDelta, years);
      decimal loanBalance = (decimal)NetLoan + costDelta;
      decimal interest = 0;
      decimal totalRent = 0;
      for (byte yearIndex = 1; yearIndex <= years; yearIndex++)
      {
        decimal monthInterestRate = FinancialCalculations.Cashflow.GetMonthlyRate(GetLoanRates().GetValueForYear((short)yearIndex));
        decimal rent = GetRentPerYear(yearIndex, true);
        totalRent += rent;
        for (int monthIndex = 0; monthIndex < 12; monthIndex++)
        {
          // A negative balance earns no interest.
          decimal interestComponent = (loanBalance < 0) ? 0 : (loanBalance * monthInterestRate);
          interest += interestComponent;
          loanBalance += (interestComponent - (rent/12));
        }
        loanBalance -= GetStaircasingReceipts(yearIndex);
      }
      decimal amortization = (((decimal)NetLoan + costDelta) * (decimal)Amortization) * years;
      return totalRent - interest - delta1 - amortization;
    }


    /// <summary>
    /// Runs the same loan replay through maxYears, so earlier repayments shape the balance. It
    /// keeps only praYear's rent and interest and takes one year's depreciation and amortization.
    /// </summary>
    private decimal GetDeltaPRAForYear(decimal costDelta, byte praYear, int maxYears)
    {
      if (! cAppraisalSharedProperies.Configuration.UsePRA)
      {
        return 0;
      }

      decimal delta1 = GetDeltaDepreciationForYear(costDelta, praYear);
      decimal loanBalance = (decimal)NetLoan + costDelta;
      decimal interest = 0;
      decimal totalRent = 0;
      for (byte yearIndex = 1; yearIndex <= maxYears; yearIndex++)
      {
        decimal monthInterestRate = FinancialCalculations.Cashflow.GetMonthlyRate(GetLoanRates().GetValueForYear((short)yearIndex));
        decimal rent = GetRentPerYear(yearIndex, true);
        if (yearIndex == praYear)
        {
          totalRent += rent;
        }
        for (int monthIndex = 0; monthIndex < 12; monthIndex++)
        {
          decimal interestComponent = (loanBalance < 0) ? 0 : (loanBalance * monthInterestRate);
          if (yearIndex == praYear)
          {
            interest += interestComponent;
          }
          loanBalance += (interestComponent - (rent/12));
        }
        loanBalance -= GetStaircasingReceipts(yearIndex);
      }
      decimal amortization = ((decimal)NetLoan + costDelta) * (decimal)Amortization;
      return totalRent - interest - delta1 - amortization;
    }

    /// <summary>
    /// Depreciation for one year, with the scheme cost raised by the delta. With no set, including
    /// "Build Only", this is zero.
    /// </summary>
    internal decimal GetDeltaDepreciationForYear(decimal acqDelta, byte year)
    {
      if (! cAppraisalSharedProperies.Configuration.UsePRA)
      {
        return 0;
      }

      decimal delta1 = 0;
      if (DepreciationSet.GetValue() != null)
      {
        delta1 = DepreciationSet.GetValue().GetTotalByYear(year, IsDepreciationFreehold, TotalSubsidy, acqDelta + TotalSchemeCost, TotalAcquisitionCost);
      }
      return delta1;
    }

    /// <summary>
    /// Adds the per-year depreciation for year numbers 1 to `years`.
    /// </summary>
    internal decimal GetDeltaDepreciation(decimal costDelta, int years)
    {
      if (! cAppraisalSharedProperies.Configuration.UsePRA)
      {
        return 0;
      }

      decimal delta1 = 0;
      for (byte yearIndex = 1; yearIndex <= years; yearIndex++)
      {
        delta1 += GetDeltaDepreciationForYear(costDelta, yearIndex);
      }
      return delta1;
    }

    /// <summary>
    /// Runs the PRA steps that read the cashflow, in this order.
    /// </summary>
    public void CalculateCashflowDependantPraResults()
    {
      CalculatePRADetails();
      CalculateInvestmentShortfallAtTargetPRA();
      CalculateInvestmentShortfallAtTargetPRADeficitYears();
    }

  }
}
