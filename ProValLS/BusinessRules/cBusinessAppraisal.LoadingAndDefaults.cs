/*
 * Builds the summary figures that reports and the API read from an appraisal's units, subsidies
 * and cashflows, and drives how an appraisal is loaded from XML and filled with defaults.
 * Deserialize hands off to deserialize, which marks loading as unfinished and opens a global
 * update. It then checks the file's version, trims the XML to its root node and deserialises it.
 * Next it runs ApplyDefaultData, post-processes each unit type and triggers the long-term and
 * combined cashflow calculations. The update is closed in a finally block, and only after that are
 * milestone dates, cost indexes and inflation base years refreshed. ResetAllCostAndSubsidy works
 * in two ways depending on ShowCombinedCashflow, the same switch GetLastAcqPayment uses.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Timers;
using System.Windows;
using ProValCashflow;
using LandscapeHelper;
using DRABETRO.BL.Core;
using Helper = ProValLS.BusinessRules.Helper;

// ReSharper disable CheckNamespace
namespace ProValLS.BusinessRules
// ReSharper restore CheckNamespace
{
    /// <summary>
    /// Helper business rules for the appraisal and utility methods for things like
    /// IRR and NPV for a set of costs and sales.
    /// 
    /// Phasable object allows it to generate all the phase/rate changes and handles
    /// marking items as changed that need recalculation etc.
    /// </summary>
    public partial class cBusinessAppraisal
    : cAppraisalSharedProperies, IPhasable,
      IProVal, IHaveAppraisal, ICashflowCellChanged
    {
        /// <summary>
        /// Gives the date of the last acquisition payment. In the separate dev cashflow it is the
        /// last date held on the acquisition section. In the combined cashflow it is the latest
        /// month whose Acquisition is below zero, so months at zero are skipped, and the result is
        /// null when no month qualifies.
        /// </summary>
        public DateTime? GetLastAcqPayment()
        {
            if (!ShowCombinedCashflow)
            {
                return DevCashflow[DevCashSections.AcquistionCosts].LastDateValue.GetValue();
            }
            return Cashflow.Months.LastOrDefault(year => year.Acquisition < 0)?.Date;
        }

        /// <summary>
        /// Gets the string used to identify the scheme type for the API
        /// </summary>
        /// <returns></returns>
        public string GetSchemeType()
        {
            // This is a fixed label, so it never depends on the appraisal's state.
            return "Scheme Appraisal";
        }

        public DateTime GetProValVersionDate()
        {
            // The version should always be set. If not, it is a ApplicationException
            if (string.IsNullOrWhiteSpace(CurrentVersion))
            {
                // A null, empty or whitespace-only version fails here, before any splitting is
                // tried.
                throw new ApplicationException("ProVal version has not been set");
            }

            // Version format is like this 22.4.09.1, Peel off the build number
            string[] versionSplit = CurrentVersion.Split('.');

            // It should have atleast MAJOR.MINOR.BUILD format. if not, OOPS!
            if (versionSplit.Length < 3)
            {
                // A value like "22.4" has only two parts and is rejected; any parts after the
                // third are ignored.
                throw new ApplicationException("ProVal version is formatted incorrectly");
            }

            // ProVal Version for the sake of caching is calculated only till the date
            // so that the cache will not expire as soon as the user hits a rebuild
            int year = int.Parse(versionSplit[0]);
            // int.Parse throws on a part that is not numeric, and the DateTime constructor throws
            // if the month is outside 1 to 12 or the day is not valid for that month.
            int month = int.Parse(versionSplit[1]);
            int day = int.Parse(versionSplit[2]);

            return new DateTime(year, month, day);
        }

        /// <summary>
        /// Adds SafeUnits times ActualSales over the valid non-commercial units. For example, 3
        /// units at 100000 and 2 at 150000 give 600000, and an empty list gives 0.
        /// </summary>
        public decimal GetResSales()
        {
            return ValidUnits.Where(unit => !unit.Commercial).Sum(unit => unit.SafeUnits * unit.ActualSales);
        }

        /// <summary>
        /// This is the commercial counterpart of GetResSales, so together the two split ValidUnits
        /// on the Commercial flag.
        /// </summary>
        public decimal GetComSales()
        {
            return ValidUnits.Where(unit => unit.Commercial).Sum(unit => unit.SafeUnits * unit.ActualSales);
        }

        /// <summary>
        /// Looks the subsidy total up by its configured grant name; a null entry or a null value
        /// both come back as 0.
        /// </summary>
        public decimal GetRcgf()
        {
            return BusinessSubsidyPerUnitTotals[Configuration.RCGFGrantName]?.Value.GetValue() ?? 0m;
        }

        /// <summary>
        /// Uses the same lookup-or-zero pattern as GetRcgf, keyed by the LA and HC grant names.
        /// </summary>
        public decimal GetLaSubsidy() { return BusinessSubsidyPerUnitTotals[Configuration.LAGrantName]?.Value.GetValue() ?? 0m; }
        public decimal GetHcSubsidy() { return BusinessSubsidyPerUnitTotals[Configuration.HCGrantName]?.Value.GetValue() ?? 0m; }

        public decimal GetOtherPublicSubsidy() { return BusinessSubsidyPerUnitTotals[Configuration.OtherGrantName]?.Value.GetValue() ?? 0m; }

        /// <summary>
        /// This is a calculated answer that is the total subsidy minus the RCGF, LA, HC and the other public subsidies
        /// </summary>
        /// <returns></returns>
        public decimal GetOtherGrant()
        {
            // The remainder after the four named subsidies. For example, a total of 1000 minus 200
            // + 100 + 50 + 150 gives 500; it goes negative if the named parts add up to more than
            // TotalSubsidy.
            return (decimal)TotalSubsidy - (GetRcgf() + GetLaSubsidy() + GetHcSubsidy() + GetOtherPublicSubsidy());
        }

        /// <summary>
        /// Each of these counts sums SafeUnits over the valid units that carry one flag, and
        /// returns 0 when no unit matches.
        /// </summary>
        public int GetNumberOfRentToHomebuyUnits()
        {
            return ValidUnits.Where(unit => unit.IsRentToHomebuy).Sum(unit => unit.SafeUnits);
        }

        public int GetNumberOfComRentedUnits()
        {
            return ValidUnits.Where(unit => unit.IsComRented).Sum(unit => unit.SafeUnits);
        }

        public int GetNumberOfComSalesUnits()
        {
            return ValidUnits.Where(unit => unit.IsComSales).Sum(unit => unit.SafeUnits);
        }

        public int GetNumberOfResSaleUnits()
        {
            return ValidUnits.Where(unit => unit.IsResSales).Sum(unit => unit.SafeUnits);
        }

        public int GetNumberOfLchoUnits()
        {
            return ValidUnits.Where(unit => unit.IsLcho).Sum(unit => unit.SafeUnits);
        }

        public decimal GetFirstYearIncomeLessInterest()
        {
            // Year 1 net income, with null taken as 0, minus the interest for long-term year 1.
            // That year is read with GetYear1MonthsOffset, so it lines up with the offset start of
            // year 1.
            return Year1NetIncome.GetValue().GetValueOrDefault() - GetLTCF().GetLongTermYear(1, GetYear1MonthsOffset()).GetLongTermInterest();
        }

        public DateTime GetEarliestCashflowDate()
        {
            // Falls back from the dev cashflow's earliest date to the cashflow start date, and
            // then to today, so a date is always returned.
            return DevCashflow.EarliestDate.GetValue() ?? CashflowStartDate.GetValue() ?? DateTime.Today;
        }

        public DateTime GetLatestCashflowDate()
        {
            // Uses the same fallback chain as GetEarliestCashflowDate, but starts from the latest
            // dev cashflow date.
            return DevCashflow.LatestDate.GetValue() ?? CashflowStartDate.GetValue() ?? DateTime.Today;
        }

        /// <summary>
        /// Yields the four cost sections and the Subsidy section in a fixed order; Sales is left
        /// out. The name search and the non-combined reset both walk the sections in this order.
        /// </summary>
        private static IEnumerable<DevCashSections> AllSections
        {
            get
            {
                yield return DevCashSections.AcquistionCosts;
                yield return DevCashSections.WorksCosts;
                yield return DevCashSections.FeeCosts;
                yield return DevCashSections.OtherCosts;
                yield return DevCashSections.Subsidy;
            }
        }

        public Interfaces.ICashflowItem FindFirstCashflowItemByName(string name)
        {
            // Sections are searched in AllSections order and the first hit wins, so when two
            // sections share a name the earlier one is returned; null means no section has that
            // name.
            foreach (DevCashSections section in AllSections)
            {
                Interfaces.ICashflowItem item = FindFirstCashflowItemByName(section, name);
                if (item != null)
                {
                    return item;
                }
            }
            return null;
        }

        private Interfaces.ICashflowItem FindFirstCashflowItemByName(DevCashSections section, string name)
        {
            return DevCashflow[section].ChildrenByName(name).FirstOrDefault();
        }

        public IEnumerable<Interfaces.ICashflowItem> GetCashflowItemsBySection(DevCashSections section)
        {
            // For Sales the section node itself is yielded before its children. For every other
            // section only the children are yielded.
            if (section == DevCashSections.Sales)
            {
                yield return DevCashflow[section];
            }

            foreach (Interfaces.ICashflowItem item in DevCashflow[section].Children)
            {
                yield return item;
            }
        }

        /// <summary>
        /// Resets all costs, subsidies and sales back to their original values (typically due to a stage change)
        /// </summary>
        public void ResetAllCostAndSubsidy()
        {
            // The combined cashflow keeps its own per-month values, so it needs every cost list,
            // the subsidy totals and the month values cleared. The separate dev cashflow only
            // needs its sections reset.
            if (ShowCombinedCashflow)
            {
                // Reset everything in the combined cashflow
                foreach (cAcquisitionCost c in BusinessAcquisitionCosts)
                {
                    c.Reset();
                }
                foreach (cWorkCost c in BusinessWorksCosts)
                {
                    c.Reset();
                }
                foreach (cFeeCost c in BusinessFeeCosts)
                {
                    c.Reset();
                }
                foreach (cOtherCost c in BusinessOtherCosts)
                {
                    c.Reset();
                }
                // Update subsidies
                foreach (cSubsidyTotalPerUnit s in BusinessSubsidyPerUnitTotals)
                {
                    // Subsidy totals are reset along with the costs so the whole appraisal returns
                    // to its starting figures together.
                    s.Reset();
                }

                // Also need to reset all our the loops to -- yuk!
                foreach (CashflowMonth m in Cashflow.Months)
                {
                    // Reset all spending first
                    foreach (CombinedCashflowItemSettings<decimal> c in m.AcquisitionValues)
                    {
                        c.Value = 0;
                    }
                    foreach (CombinedCashflowItemSettings<decimal> c in m.WorksValues)
                    {
                        c.Value = 0;
                    }
                    foreach (CombinedCashflowItemSettings<decimal> c in m.FeesValues)
                    {
                        c.Value = 0;
                    }
                    foreach (CombinedCashflowItemSettings<decimal> c in m.OtherCostsValues)
                    {
                        c.Value = 0;
                    }
                    foreach (CombinedCashflowItemSettings<decimal> c in m.SubsidyValues)
                    {
                        c.Value = 0;
                    }
                }

                // Re-add our manual spreads and recreate our combined cashflow
                GenerateManualSpreadingData(null);
                
            }
            else
            {
                foreach (DevCashSections section in AllSections)
                {
                    // The spread method is forced to OnCompletion before Reset, on the section and
                    // on each child item, so each reset starts from that method.
                    DevCashflow[section].SpreadMethod.SetValue(Interfaces.SpreadMethods.OnCompletion);
                    DevCashflow[section].Reset();
                    foreach (cDevCashflowItem item in DevCashflow[section].Children)
                    {
                        item.SpreadMethod.SetValue(Interfaces.SpreadMethods.OnCompletion);
                        item.Reset();
                    }
                }
            }
        }

        /// <summary>
        /// If true then the appraisal is being imported which might need a recalcuation due to
        /// loan assumptions changing between versons causing NPV's etc to change.
        /// </summary>
        public bool IsImporting { get; set; }

        /// <summary>
        /// Static, so every appraisal shares it. The first read loads the percentage from
        /// Configuration, and the getter returns it as a fraction, so 50 becomes 0.5. The setter
        /// stores the raw percentage, so setting 30 makes the getter return 0.3.
        /// </summary>
        public static decimal MaxIRR
        {
            get
            {
                if (!_maxIRR.HasValue)
                {
                    _maxIRR = Configuration.MaxIRR;
                }
                return _maxIRR.Value / 100.0m;
            }
            set { _maxIRR = value; }
        }

        public bool IsUsingProductType(string name)
        {
            foreach (cUnitType ut in UnitTypes)
            {
                // The product type object is worked out on demand when it is missing, and the
                // names are then compared exactly.
                if (ut.DrabetroProductTypeObject.GetValue() == null)
                {
                    ut.CalculateDrabetroProductTypeObject();
                }
                Interfaces.IProductType product = ut.DrabetroProductTypeObject.GetValue();
                if (product != null)
                {
                    if (product.ptName == name)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public void RecalculateInflatedCosts()
        {
            // Recalculate the inflated costs if the costs index has changed
            foreach (cCostBase cost in AllCosts)
            {
                // Only costs with an InflateTo target are recalculated. The inflated applied total
                // is worked out before the gross total, which is computed from it.
                if (!string.IsNullOrEmpty(cost.InflateTo))
                {
                    cost.CalculateInflatedAppliedTotal();
                    cost.CalculateGrossTotal();
                }
            }
            // Unit values
            CalculateAllUnits(u => u.CalculateUnitAcquisitionCost_Inflated());
            // Each unit's inflated cost per section is refreshed after the cost totals have been
            // updated.
            CalculateAllUnits(u => u.CalculateUnitWorksCost_Inflated());
            CalculateAllUnits(u => u.CalculateUnitFeesCost_Inflated());
            CalculateAllUnits(u => u.CalculateUnitOtherCost_Inflated());
        }

        /// <summary>
        /// Re-Calculates all custom NPV values after new event milestones and call when resumnig calculations or
        /// when new milestones added.
        /// </summary>
        public void RecalculateCustomNPV()
        {
            try
            {
                // Any exception is logged and not rethrown, so a failure here does not stop the
                // caller.
                CalculateAllUnits(u => u.CalculateNpvAtCustomMilestone());
            }
            catch (Exception ex)
            {
                Converter.WriteToLog(ex.ToString);
            }
        }

        public void CheckCostIndex()
        {
            // When any cost in a list has no Index, the whole list is renumbered from 0 in its
            // current order. The counter is a byte, so more than 256 items would wrap back to 0.
            if (BusinessAcquisitionCosts.Any(x => x.Index == null))
            {
                byte index = 0;
                foreach (cAcquisitionCost item in BusinessAcquisitionCosts)
                {
                    item.Index.SetValue(index);
                    index++;
                }
            }

            if (BusinessWorksCosts.Any(x => x.Index == null))
            {
                byte index = 0;
                foreach (cWorkCost item in BusinessWorksCosts)
                {
                    item.Index.SetValue(index);
                    index++;
                }
            }

            if (BusinessFeeCosts.Any(x => x.Index == null))
            {
                byte index = 0;
                foreach (cFeeCost item in BusinessFeeCosts)
                {
                    item.Index.SetValue(index);
                    index++;
                }
            }

            if (BusinessOtherCosts.Any(x => x.Index == null))
            {
                byte index = 0;
                foreach (cOtherCost item in BusinessOtherCosts)
                {
                    item.Index.SetValue(index);
                    index++;
                }
            }
        }

        public override bool IsInstantiating
        {
            get
            {
                // Stays true until loading has finished, so anything that checks it treats the
                // whole load as instantiation.
                return base.IsInstantiating || !FinishedLoading;
            }
        }

        public void Deserialize(string xml, bool startSaveWorker = true, int minVersion = 0)
        {
            try
            {
                // Empty or null XML counts as an upgrade. Parsing is skipped, but defaults are
                // still applied and milestone month counts are recalculated later.
                bool isUpgrading = string.IsNullOrEmpty(xml);
                deserialize(xml, isUpgrading, startSaveWorker, minVersion);
            }
            catch (Exception e)
            {
                // The exception is logged and then thrown again to the caller.
                Converter.WriteToLog(e.ToString);
                throw e;
            }
        }

        private void deserialize(string xml, bool isUpgrading, bool startSaveWorker, int minVersion)
        {
            try
            {
                // Clearing FinishedLoading makes IsInstantiating true for the rest of the load.
                // GlobalBeginUpdate is paired with GlobalEndUpdate in the finally block.
                FinishedLoading = false;
                GlobalBeginUpdate();

                if (!string.IsNullOrEmpty(xml))
                {
                    // This is in here to check for an XML record before trying to process
                    xml = xml.Trim();

                    // The version is checked on the raw XML before the root node is trimmed, so a
                    // file that is too old fails before any parsing.
                    CheckXmlVersion(xml, minVersion);
                    xml = EnsureXmlHasCorrectRootNode(xml);

                    base.Deserialise(xml);
                }

                // Runs even when no XML was given, so a blank appraisal still gets its standard
                // milestones, loans and sample costs.
                ApplyDefaultData();

                if (startSaveWorker)
                {
                    StartSaveWorker();
                }

                // Each unit type finishes its own deserialisation before its product-type validity
                // and rent inflation base date are worked out.
                foreach (cUnitType ut in UnitTypes)
                {
                    ut.AfterDeserialize();
                    ut.CalculateIsValidProductType();
                    ut.CalculateRentInflationBaseDate();
                }

                // Once we have our cLongTermFinance object, we can calculate the total
                TriggerLTCFCalculation();

                TriggerCombinedCashflowCalculation();
            }
            finally
            {
                // Incase any exceptions etc below
                FinishedLoading = true;

                // This should not be changed from now on
                CanLoadManualSpreading = true;
                
                HasFinishedDeserialising = true;

                GlobalEndUpdate();
            }

            // These steps run only when nothing above threw, and they run after the global update
            // has ended.
            DevCashflow.MilestoneDate_DatesChanged();
            CheckCostIndex();

            if (isUpgrading)
            {
                // A calculatino run got a divide by zero. Looks to me like we can have
                // milestones with May Months settings but no months so we get a zero day
                // months span
                DevCashflow.Milestones.CalculateMonthsNumber();
            }
            // This is the last step of loading, after milestone dates and months are settled.
            UpdateInflationBaseYears();
        }

        private static string EnsureXmlHasCorrectRootNode(string xml, string startingNodeName = "cBusinessAppraisal")
        {
            // A bare unit-type export is wrapped as a full appraisal. For example, "<cUnitType>…"
            // becomes
            // "<cBusinessAppraisal><UnitTypes><cUnitType>…</UnitTypes></cBusinessAppraisal>". Only
            // an exact "<cUnitType>" prefix with no attributes matches.
            if (xml.StartsWith("<cUnitType>"))
            {
                // special case for older units import
                return @"<" + startingNodeName + "><UnitTypes>" + xml + "</UnitTypes>" + "</" + startingNodeName + ">";
            }

            // The opening tag is matched without its closing bracket, so a root element that
            // carries attributes is still found.
            int startAt = xml.IndexOf("<" + startingNodeName);
            if (startAt < 0)
                throw new ApplicationException("This does not appear to be an appraisal. Unable to find <" + startingNodeName + "> node");

            int endAt = xml.IndexOf("</" + startingNodeName + ">", startAt);
            if (endAt < 0)
                throw new ApplicationException("This does not appear to be a complete appraisal. Unable to find closing </" + startingNodeName + "> node");

            // Any text before the root, such as an XML declaration, is cut off along with anything
            // after the closing tag. When the root is already at position 0, the string is
            // returned unchanged.
            if (startAt > 0)
            {
                return xml.Substring(startAt, endAt - startAt + ("</" + startingNodeName + ">").Length);
            }
            return xml;
        }

        private static int CheckXmlVersion(string xml, int minimumAllowedVersion)
        {
            Dictionary<string, string> data = LandscapeHelper.Helper.GetXMLAttributes("cBusinessAppraisal", xml, new[] {"Version", "MinimumClientVersion"});

            string versionText = data["Version"];
            // A Version that is missing or not a number skips every check and returns 0.
            int? version = versionText == null ? (int?)null : Converter.TryParseInt(versionText);
            if (!version.HasValue)
                return 0;
            
            // A file whose Version is lower than the caller's minimum is refused.
            if (version < minimumAllowedVersion)
                throw new ProValVersionTooOldException(version.ToString(), minimumAllowedVersion.ToString());

            string clientVersionText = data["MinimumClientVersion"];
            int? clientVersion = clientVersionText == null ? (int?)null : Converter.TryParseInt(clientVersionText);
            if (!clientVersion.HasValue)
                return 0;

            // The file's MinimumClientVersion is compared with this build's
            // AppraisalVersionForSQL, and a file that needs a newer client is refused. int.Parse
            // throws if that value is not numeric.
            int actualVersion = int.Parse(AppraisalVersionForSQL);
            if (actualVersion < clientVersion.Value)
                throw new ProValVersionTooOldException(actualVersion.ToString(), clientVersion.ToString());

            return clientVersion.Value;
        }
        public void ApplyDefaultData()
        {
            try
            {
                // The order matters here. Subsidy sources and the dev cashflow come first, then
                // loans per product type, milestones, units and subsidies, then sample costs, and
                // finally the long-term and combined calculations.
                SubsidySources.UpdateSourcesFromDB();

                CalculateAnalyseFees();

                ApplyDefaultDevCashflowData();

                // Zero is taken to mean unset and is replaced with 52.18 weeks per year.
                if (WeeksPerYear.GetValue() == 0)
                {
                    WeeksPerYear.SetValue((decimal)52.18);
                }
                if (DiscountPeriod.GetValue() == 0)
                {
                    // An unset discount period defaults to one less than the maximum number of
                    // long-term years.
                    DiscountPeriod.SetValue(Helper.MAX_LTCF_YEARS - 1);
                }

                ApplyDefaultProductTypeData();
                ApplyDefaultLoanData();

                DevCashflow.Milestones.CreateStandardMilestones();

                ApplyDefaultUnitData();

                PrivateFinances.Update();
                AddAllSubsidies();

                // Runs after AddAllSubsidies, so duplicate checks and per-unit gap filling see the
                // complete set of sources.
                CheckSubsidy();//setts ids

                AddSampleCostItems();

                foreach (cMilestone m in DevCashflow.Milestones)
                {
                    m.AbbreviationChanged();
                }

                // Runs after the loans have been defaulted, because each loan's cashflow is sized
                // here as well.
                ApplyDefaultLTCFData();

                // Triggers our lat long
                CalculateLatLongXYAsync();

                // Build our inflations by product type
                BuildProductTypeInflations();

                TriggerLTCFCalculation();

                TriggerCombinedCashflowCalculation();
            }
            finally
            {
                // Set even on failure. deserialize also sets it in its own finally block.
                FinishedLoading = true;
            }
        }

        #region ApplyDefaultProductTypeData

        private void ApplyDefaultProductTypeData()
        {
            // The allowed product types are taken once into a list before any loans are changed.
            var allowedProductTypes = AllowedProductTypes.ToList();

            foreach (Interfaces.IProductType prodType in allowedProductTypes)
            {
                ApplyDefaultProductTypeData(prodType);
            }

            foreach (cUnitType unit in AllUnits)
            {
                string id = unit.DrabetroProductType.GetValue();

                // A unit whose product id is unknown gets a TempProduct, which is registered in
                // the data shared through cProValBase and given a loan like any other product.
                if (!cProValBase.AllProductData.Keys.Contains(id))
                {
                    Interfaces.IProductType product = new Landscape.ProVal.BusinessRules.New.TempProduct(id);
                    cProValBase.AllProductData[id] = product;
                    ApplyDefaultProductTypeData(product);
                }
            }
        }

        private void ApplyDefaultProductTypeData(Interfaces.IProductType product)
        {
            // Nothing happens when a loan already matches both the ID and the name. A loan
            // matching only the ID is renamed. A loan matching only the name is traced and left as
            // it is. When neither matches, a new loan is added with the product's ID.
            if (!Loans.Any(loan => loan.ID == product.ptID && loan.Name == product.ptName))
            {
                if (Loans.Any(loan => loan.ID == product.ptID))
                {
                    //Rename the loan to the correct name
                    cLoan loan = Loans[product.ptID];
                    loan?.Name.SetValue(product.ptName);

                }
                else if (Loans.Any(loan => loan.Name == product.ptName))
                {
                    //There is a loan with the same name but a different ID - we cannot add this product as it would result in the same loan being added twice
                    Trace.WriteLine(
                        $"Loan {product.ptName} has a different ID ");
                }
                else
                {
                    //Add the new loan
                    Loans.AddNewLoan(product.ptName).ID.SetValue(product.ptID);
                }
            }
        }

        #endregion
        #region LTCF Data

        private void ApplyDefaultLTCFData()
        {
            // When the long-term cashflow is hidden, neither it nor the loan cashflows are
            // resized.
            if (HideLongTermCashflow)
                return;
            cLTCFBase longTermCashflowBase = GetLTCFBase();
            longTermCashflowBase.EnsureCashflowHasCorrectNumberOfYears();

            // Each loan's cashflow is sized to the same number of years as the scheme cashflow.
            foreach (var loan in (longTermCashflowBase as cSchemeLTCF).Loans)
            {
                loan.EnsureCashflowHasCorrectNumberOfYears();
            }
        }
        #endregion LTCF Data
        #region UnitData

        private void ApplyDefaultUnitData()
        {
            foreach (cUnitType unit in UnitTypes)
            {
                // The product type is worked out before validity, because validity is checked
                // against it.
                unit.CalculateProductType();
                unit.CalculateIsValid();
            }
        }

        #endregion UnitData
        #region Sample items

        private void AddSampleCostItems()
        {
            // Add some default costs if the appraisal is first built
            if (BusinessAcquisitionCosts.Count < 1)
            {
                cAcquisitionCost cost = CreateAcquisitionCost(null);
                cost.Description.SetValue("Land cost");
            }
            BusinessAcquisitionCosts.NotifyRebuild();

            if (!BusinessAcquisitionCosts.FirstItem.InputValue.GetValue().HasValue)
            {
                BusinessAcquisitionCosts.FirstItem.InputValue.SetValue(0);
            }

            if (BusinessWorksCosts.Count < 1)
            {
                cWorkCost cost = CreateWorksCost(null);
                cost.Description.SetValue("Build cost");
                cost.InputType.SetValue("Per m²");
            }
            BusinessWorksCosts.NotifyRebuild();

            if (!BusinessWorksCosts.FirstItem.InputValue.GetValue().HasValue)
            {
                BusinessWorksCosts.FirstItem.InputValue.SetValue(0);
            }

            if (BusinessOtherCosts.Count < 1)
            {
                cOtherCost cost = CreateOtherCost(null);
                cost.Description.SetValue("Additional allowance for on-costs");
                cost.InputType.SetValue("Per Unit");
            }
            BusinessOtherCosts.NotifyRebuild();

            if (!BusinessOtherCosts.FirstItem.InputValue.GetValue().HasValue)
            {
                BusinessOtherCosts.FirstItem.InputValue.SetValue(0);
            }
        }

        #endregion Sample items

        #region Dev Cashflow data

        /// <summary>
        /// The sections are fed from the cost lists and the detail dates are updated before
        /// Recalculate. Spreading data is then copied from the recalculated dev cashflow.
        /// </summary>
        private void ApplyDefaultDevCashflowData()
        {
            // Ensure any stuff in calculated properites is done
            DevCashflow.AfterDeserialize();

            DevCashflow.UpdateSection(BusinessAcquisitionCosts, DevCashSections.AcquistionCosts);
            DevCashflow.UpdateSection(BusinessWorksCosts, DevCashSections.WorksCosts);
            DevCashflow.UpdateSection(BusinessFeeCosts, DevCashSections.FeeCosts);
            DevCashflow.UpdateSection(BusinessOtherCosts, DevCashSections.OtherCosts);
            DevCashflow.UpdateDetailDates();

            ResRentInflationMargin.AfterDeserialize();
            ComRentInflationMargin.AfterDeserialize();
            GroundRentInflationMargin.AfterDeserialize();
            ServicesInflationMargin.AfterDeserialize();
            ComMsvMargin.AfterDeserialize();
            ResMsvMargin.AfterDeserialize();
            ManagementMargin.AfterDeserialize();
            MaintenanceMargin.AfterDeserialize();
            ReinstatementMargin.AfterDeserialize();
            OtherAllowanceMargin.AfterDeserialize();
            MajorRepairsMargin.AfterDeserialize();

            DevCashflow.Recalculate();

            CopySpreadingDataFromDevCashflow(false);
        }

        #endregion Dev Cashflow data
        #region Loan Data

        private void ApplyDefaultLoanData()
        {
            // Iterates over a copy of the loans, so the list can change while each loan is being
            // defaulted.
            foreach (cLoan loan in Loans.ToList())
            {
                ApplyDefaultLoanData(loan);
            }
            CalculateVisibleLoans();
        }

        private void ApplyDefaultLoanData(cLoan loan)
        {
            loan.CalculateIsTermVisible();
            // A loan matches a product by ID or by name. A loan with no matching product may be
            // deleted, and its colour is then set to null.
            Interfaces.IProductType prodType = AllowedProductTypes.FirstOrDefault(product => product.ptID == loan.ID.GetValue() || product.ptName == loan.Name);

            loan.IsDeleteVisible.SetValue(prodType == null);

            if (loan.Colour == null)
            {
                loan.Colour = new Bindable<System.Windows.Media.Brush>(this, 6376);
            }

            loan.Colour.Value = prodType?.BackgroundColour;
        }

        #endregion Loan Data
        #region SubsidySources and SubsidyValues

        private void CheckSubsidy()
        {
            var sourcesIds = new Dictionary<Guid, string>();
            // Identify any duplicate name sources being added
            foreach (cSubsidySource source in this.SubsidySources)
            {
                // A repeated name is checked before a repeated ID. The duplicate is pointed at
                // whichever source the name lookup returns, and the entry is then overwritten with
                // the latest name for that ID.
                if (sourcesIds.ContainsValue( source.Source ))
                {
                    Converter.WriteToLog(() => $"Duplicate subsidy name found: {source.Source}");
                    source.DuplicateOf = SubsidySources[source.Source];
                    // Duplicate subsidy name found, somewhere this might be assumed to be an error
                    DebugOnlyBase.Break();
                }
                else if (sourcesIds.ContainsKey(source.ID))
                {
                    Converter.WriteToLog(() => $"Duplicate subsidy source found ID: {source.ID} Name: {SubsidySources[source.Source]}/{source.Source}");
                    // Duplicate subsidy source found, there are two names with the same ID
                    DebugOnlyBase.Break();
                }
                sourcesIds[source.ID] = source.Source;
            }

            // Adding all old PER UNIT subsidies that may have been lost
            //  -- first gather up the sources and their types the unit is using
            var prunedSourceTypes = new List<SubsidyCheckerHelper>();
            // Gathers every distinct source and type pair used by any unit's grant inputs.
            foreach (cUnitType ut in UnitTypes)
            {
                foreach (cSubsidyValue grant in ut.UnitGrantInput)
                {
                    if (prunedSourceTypes.Any(l => l.Source == grant.Source.GetValue() && l.Type == grant.Type.GetValue()))
                    {
                        // already flagged
                        continue;
                    }

                    prunedSourceTypes.Add(new SubsidyCheckerHelper
                    {
                        Source = grant.Source.GetValue(), 
                        Type = grant.Type.GetValue()
                    });
                }
            }

            //  -- now do an addition of every unit and make sure it has it
            foreach (var item in prunedSourceTypes)
            {
                // Each unit that lacks a pair gets it with a value of 0, so every unit ends up
                // with the same set of source and type entries.
                foreach (cUnitType ut in UnitTypes)
                {
                    if (ut.UnitGrantInput.Any(u => u.Source.GetValue() == item.Source && u.Type.GetValue() == item.Type))
                    {
                        continue;
                    }
                    
                    // This source/type doesn't exist in this unit, create it as a 0
                    ut.AddSubsidy(item.Source, item.Type, 0);
                }
            }
        }

        #endregion
    }
}
