/*
 * Recalculation handlers for the business appraisal, each re-deriving one group of values from the
 * appraisal's shared state (AllCosts, UnitTypes, AllUnits and the development and combined
 * cashflows). Most handlers either force a recalculation of the costs whose InputType matches a
 * keyword, or copy a changed setting down to unit types, loans and cashflows. The DependsOn,
 * Affects and ExternalDependency attributes tie each handler to numbered questions and data links.
 * CalculateLatLongXYAsync is the one handler that goes outside the appraisal: it looks up the site
 * postcode through SGDHelper to set the latitude, longitude and BRMA, and it keeps the full BRMA
 * list cached on the appraisal. Interest totals all pass through CalculateUnitInterest, which
 * picks either the combined-cashflow route or the development-cashflow route.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.ExceptionServices;
using System.Security.Policy;
using System.Threading.Tasks;
using System.Windows.Controls;
using Microsoft.VisualBasic;
using Newtonsoft.Json;
using ProValCashflow;
using DRABETRO.BL.Core;

namespace ProValLS.BusinessRules
{
    public partial class cBusinessAppraisal : cAppraisalSharedProperies, ILogImbalanceError, ICashflowCellChanged
    {
        /// <summary>
        /// Rebuilds the sensitivity data from scratch instead of adjusting it, so every input
        /// listed here leads to the same full reinitialisation.
        /// </summary>
        [DependsOn(5312)]
        [DependsOn(5312, 6121)]
        [DependsOn(5312, 5782)]
        public void RecalcSensitivity()
        {
            Sensitivity.Initialise();
        }

        [DependsOn(5788)]
        [Affects(5540)]
        [Affects(5583)]
        [Affects(5710)]
        [Affects(5711)]
        [ExternalDependency(ExternalDependency.Sources.Base, idForNoJobExisting: DataLinkEnum.Questions.SGDBaseUrl)]
        [ExternalDependency(ExternalDependency.Sources.ProVal, idForNoJobExisting: DataLinkEnum.Questions.ProvalSharedGeographyDatabase)]
        [ExternalDependency(ExternalDependency.Sources.ProVal, idForNoJobExisting: DataLinkEnum.Questions.ProvalSharedGeographyDatabasePort)]
        public void CalculateLatLongXY()
        {
            // Blocks for at most 60,000 ms (one minute). If the lookup takes longer, Wait returns
            // false, this call returns, and the task carries on by itself.
            CalculateLatLongXYAsync().Wait(60000);
        }

        public async Task CalculateLatLongXYAsync()
        {
            // A configuration switch turns the whole lookup off, which leaves latitude, longitude,
            // BRMA and the BRMA lists untouched.
            if (Configuration.DisableBRMALookup)
            {
                return;
            }

            // The postcode is recorded before any network work, so it is stored even when the
            // lookup below fails.
            this._oldPostcode = this.SiteAddressPostCode.GetValue();

            bool raise = false;
            try
            {
                string databaseLocation = Configuration.SharedGeographyDatabase;

                using (var webClient =
                       new LandscapeHelper.LoggingWebClient("BRMA", null))
                {
                    try
                    {
                        // Proxy setup is best-effort: if the configured address is invalid, the
                        // error is logged and the request goes out without a proxy.
                        if (!string.IsNullOrWhiteSpace(Configuration.ProxyServer))
                        {
                            webClient.Proxy = new WebProxy(Configuration.ProxyServer);
                        }
                    }
                    catch (Exception e)
                    {
                        LandscapeHelper.DebugOnlyBase.Break();
                        Converter.WriteToLog(() => e.ToString());
                    }

                    // The client sends the current Windows credentials, with the shared geography
                    // database location as the referer.
                    webClient.UseDefaultCredentials = true;
                    webClient.Headers.Add(HttpRequestHeader.UserAgent, "Mozilla/5.0");
                    webClient.Headers.Add(HttpRequestHeader.Referer, databaseLocation);
                    webClient.Headers.Add(HttpRequestHeader.Accept, "*/*");


                    // The full BRMA list is fetched only once per appraisal instance. If this
                    // fetch throws, AllBRMAs stays null and the next call tries again.
                    if (this.AllBRMAs == null)
                    {
                        List<cBRMA> allBRMAs = new List<cBRMA>();
                        // Every BRMA built in this pass gets the same date stamp: today's date,
                        // with no time part.
                        DateTime? dateStamp = DateTime.Today;

                        var allBrmas = await SGDHelper.GetBRMAs();

                        foreach (var b in allBrmas)
                        {
                            // Missing room and bedroom rates become 0 through GetValueOrDefault,
                            // so a BRMA with a gap is still added to the list.
                            SetupBRMA(b.Country, b.Name, b.Room.GetValueOrDefault(),
                                b.OneBed.GetValueOrDefault(), b.TwoBed.GetValueOrDefault(),
                                b.ThreeBed.GetValueOrDefault(), b.FourBed.GetValueOrDefault(), allBRMAs, dateStamp);
                        }

                        // The cached list is built in order of BRMA name, so callers that show
                        // AllBRMAs see it sorted alphabetically.
                        this.AllBRMAs = new List<cBRMA>();
                        foreach (var item in allBRMAs.OrderBy(b => b.Name.GetValue()))
                        {
                            this.AllBRMAs.Add(item);
                        }
                    }

                    // The candidate list is emptied before the postcode lookup. The fallback
                    // further down relies on this to tell whether anything repopulated it.
                    this.BRMAS.Clear();
                    try
                    {
                        string postCode = this.SiteAddressPostCode.GetValue();
                        if (!string.IsNullOrEmpty(postCode))
                        {
                            // The postcode is upper-cased before the lookup. Apart from that it is
                            // sent exactly as typed.
                            postCode = postCode.ToUpper();

                            var postcode = await SGDHelper.GetPostcode(postCode);

                            // When several records match, only the first one is used.
                            if (postcode != null && postcode.Count() > 0)
                            {
                                var firstPostcode = postcode.ElementAt(0);
                                // Calling .Value throws if the record has no coordinate. The inner
                                // catch then absorbs that, and the latitude and longitude stay as
                                // they were.
                                this.Latitude.SetValue((decimal)firstPostcode.Latitude.Value);
                                this.Longitude.SetValue((decimal)firstPostcode.Longitude.Value);

                                // The BRMA answer is set only when the lookup returns a non-blank
                                // name. Otherwise the previous answer stays.
                                if (!string.IsNullOrWhiteSpace(firstPostcode.BRMA?.Name))
                                {
                                    BRMA.SetValue(firstPostcode.BRMA?.Name);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Lookup failures are swallowed at this level, so the fallback and
                        // CalculateBMRA below still run.
                        LandscapeHelper.DebugOnlyBase.Break(ex);
                    }
                }

                // If nothing has put BRMAs back into the list since it was cleared, every known
                // BRMA is offered. This needs AllBRMAs to have been loaded earlier in the method.
                if (this.BRMAS.Count == 0)
                {
                    foreach (var item in this.AllBRMAs)
                    {
                        this.BRMAS.Add(item);
                    }
                }

                this.CalculateBMRA();
            }
            catch (TaskCanceledException ex)
            {
                // A timeout from the geography service ends up here. The BRMA calculation is then
                // skipped for this run and no error reaches the caller.
                LandscapeHelper.DebugOnlyBase.Break("SGD times out.");
            }
            catch (Exception ex)
            {
                LandscapeHelper.DebugOnlyBase.Break(ex);
            }
            finally
            {
                // raise starts out false, so this only throws through CalculationException if a
                // step above has set it.
                if (raise)
                {
                    CalculationException.Throw();
                }
            }
        }

        /// <summary>
        /// Copies the completeness flag from the development cashflow. When the appraisal sits
        /// inside a consolidation, it also has the consolidation recompute its peak development
        /// cashflow.
        /// </summary>
        [DependsOn(5315, 6662)]
        public void CalculateDevCashflowIsComplete()
        {
            IsDevCashflowComplete.SetValue(DevCashflow.IsComplete.GetValue());
            if (ParentElement is cConsolidation)
            {
                (ParentElement as cConsolidation).CalculatePeakDevCashflow();
            }
        }


        /// <summary>
        /// Forces a recalculation of every cost whose InputType mentions an area unit. A cost with
        /// an empty InputType is never touched.
        /// </summary>
        [DependsOn(5498)]
        [DependsOn(5312)]
        [DependsOn(5330)]
        [DependsOn(5332)]
        [DependsOn(5312, 6049)]
        [DependsOn(5331)]
        [DependsOn(5333)]
        [DependsOn(5312, 5090)]
        public void RecalculateCalculateAreaCosts()
        {
            foreach (cCostBase item in this.AllCosts)
            {
                if (!string.IsNullOrEmpty(item.InputType.GetValue()))
                {
                    // The match on "m²" is a case-sensitive substring test, so any InputType that
                    // contains the symbol qualifies (for example "per m² GIA").
                    if (item.InputType.GetValue().Contains("m²"))
                    {
                        item.ForceRecalculate();
                    }

                    if (item.InputType.GetValue().Contains("m?"))
                    {
                        item.ForceRecalculate();
                    }
                }
            }
        }

        /// <summary>
        /// Selects only costs whose InputType is exactly "per person", ignoring case. "Per Person"
        /// matches, but "per person per year" does not.
        /// </summary>
        [DependsOn(5876)]
        [DependsOn(5312)]
        [DependsOn(5312, 6086)]
        [DependsOn(5330)]
        [DependsOn(5312, 6049)]
        [DependsOn(5332)]
        [DependsOn(5331)]
        [DependsOn(5333)]
        public void RecalculateCalculatePersonCosts()
        {
            foreach (cCostBase item in this.AllCosts)
            {
                if (!string.IsNullOrEmpty(item.InputType.GetValue())
                    && item.InputType.GetValue().Equals("per person", StringComparison.InvariantCultureIgnoreCase))
                {
                    item.ForceRecalculate();
                }
            }
        }

        /// <summary>
        /// Matches on a lower-cased substring, so "Per Hab Room" and "habitable" both match "hab".
        /// </summary>
        [DependsOn(5860)]
        [DependsOn(5312)]
        [DependsOn(5312, 6013)]
        [DependsOn(5330)]
        [DependsOn(5312, 6049)]
        [DependsOn(5332)]
        [DependsOn(5331)]
        [DependsOn(5333)]
        public void RecalculateCalculateHabRoomCosts()
        {
            foreach (cCostBase item in this.AllCosts)
            {
                if (!string.IsNullOrEmpty(item.InputType.GetValue())
                    && item.InputType.GetValue().ToLower().Contains("hab"))
                {
                    item.ForceRecalculate();
                }
            }
        }

        /// <summary>
        /// Any InputType that contains "bed" after lower-casing is recalculated, for example "Per
        /// Bedroom" or "per bed space".
        /// </summary>
        [DependsOn(5847)]
        [DependsOn(5312)]
        [DependsOn(5312, 5991)]
        [DependsOn(5312, 6027)]
        [DependsOn(5330)]
        [DependsOn(5312, 6049)]
        [DependsOn(5332)]
        [DependsOn(5331)]
        [DependsOn(5333)]

        public void RecalculateCalculateBedroomCosts()
        {
            foreach (cCostBase item in this.AllCosts)
            {
                if (!string.IsNullOrEmpty(item.InputType.GetValue())
                    && item.InputType.GetValue().ToLower().Contains("bed"))
                {
                    item.ForceRecalculate();
                }
            }
        }

        /// <summary>
        /// Filters on AppliesTo instead of InputType: every cost that is tied to any product (that
        /// is, with a non-empty AppliesTo) is recalculated.
        /// </summary>
        [DependsOn(5312)]
        [DependsOn(5312, 6049)]
        [DependsOn(5312, 6121)]
        [DependsOn(5312, 5360)]
        [DependsOn(5330)]
        [DependsOn(5332)]
        [DependsOn(5331)]
        [DependsOn(5333)]
        [DependsOn(5475)]
        [DependsOn(5490)]
        [DependsOn(5479)]
        [DependsOn(5477)]
        [DependsOn(5492)]
        [DependsOn(5481)]
        public void RecalculateCalculateProductCosts()
        {
            foreach (cCostBase item in this.AllCosts)
            {
                if (!string.IsNullOrEmpty(item.AppliesTo.GetValue()))
                {
                    item.ForceRecalculate();
                }
            }
        }

        /// <summary>
        /// Passes null event args, where OnTotalSubsidyChanged passes a new EventArgs, so listeners
        /// can tell the two triggers apart.
        /// </summary>
        [DependsOn(5312)]
        [DependsOn(5312, 5360)]
        [DependsOn(5312, 6358)]
        public void RecalculateSchemeSubsidyTable()
        {
            this.NotifySubsidyChanged(null);
        }


        /// <summary>
        /// Selects works-based costs with the same "wks" or "works" substring test that
        /// RecalculateCalculatePercentWksCosts uses, but it is tied to a different set of
        /// questions.
        /// </summary>
        [DependsOn(5144)]
        [DependsOn(5841)]
        [DependsOn(5312)]
        [DependsOn(5312, 5239)]
        [DependsOn(5330)]
        [DependsOn(5312, 6049)]
        [DependsOn(5332)]
        [DependsOn(5331)]
        [DependsOn(5333)]
        public void RecalculateCalculatePercentAcqAndWksCosts()
        {
            foreach (cCostBase item in this.AllCosts)
            {
                if (!string.IsNullOrEmpty(item.InputType.GetValue()))
                {
                    if (item.InputType.GetValue().ToLower().Contains("wks")
                        || item.InputType.GetValue().ToLower().Contains("works"))
                    {
                        item.ForceRecalculate();
                    }
                }
            }
        }

        /// <summary>
        /// Both spellings are checked because "acq" does not contain "aq". This catches "% of acq"
        /// as well as "% of aq" style labels, in any case.
        /// </summary>
        [DependsOn(5475)]
        [DependsOn(5312)]
        [DependsOn(5312, 6145)]
        [DependsOn(5330)]
        [DependsOn(5312, 6049)]
        [DependsOn(5332)]
        [DependsOn(5331)]
        [DependsOn(5333)]
        public void RecalculateCalculatePercentAcqCosts()
        {
            foreach (cCostBase item in this.AllCosts)
            {
                if (!string.IsNullOrEmpty(item.InputType.GetValue()))
                {
                    if (item.InputType.GetValue().ToLower().Contains("aq") || item.InputType.GetValue().ToLower().Contains("acq"))
                    {
                        item.ForceRecalculate();
                    }
                }
            }
        }

        [DependsOn(5490)]
        [DependsOn(5312)]
        [DependsOn(5312, 6152)]
        [DependsOn(5330)]
        [DependsOn(5312, 6049)]
        [DependsOn(5332)]
        [DependsOn(5331)]
        [DependsOn(5333)]
        public void RecalculateCalculatePercentWksCosts()
        {
            foreach (cCostBase item in this.AllCosts)
            {
                if (!string.IsNullOrEmpty(item.InputType.GetValue()))
                {
                    if (item.InputType.GetValue().ToLower().Contains("wks")
                        || item.InputType.GetValue().ToLower().Contains("works"))
                    {
                        item.ForceRecalculate();
                    }
                }
            }
        }

        /// <summary>
        /// The substring test on "fee" also matches "fees" and "% of fees".
        /// </summary>
        [DependsOn(5479)]
        [DependsOn(5312)]
        [DependsOn(5312, 6146)]
        [DependsOn(5330)]
        [DependsOn(5312, 6049)]
        [DependsOn(5332)]
        [DependsOn(5331)]
        [DependsOn(5333)]
        public void RecalculateCalculatePercentFeesCosts()
        {
            foreach (cCostBase item in this.AllCosts)
            {
                if (!string.IsNullOrEmpty(item.InputType.GetValue())
                    && item.InputType.GetValue().ToLower().Contains("fee"))
                {
                    item.ForceRecalculate();
                }
            }
        }

        /// <summary>
        /// Requires the whole label to equal "% of tsc", ignoring case, so longer labels that
        /// contain it are not recalculated.
        /// </summary>
        [DependsOn(5150)]
        [DependsOn(5888)]
        [DependsOn(5312)]
        [DependsOn(5312, 6149)]
        [DependsOn(5330)]
        [DependsOn(5312, 6049)]
        [DependsOn(5332)]
        [DependsOn(5331)]
        [DependsOn(5333)]
        public void RecalculateCalculatePercentTscCosts()
        {
            foreach (cCostBase item in this.AllCosts)
            {
                if (!string.IsNullOrEmpty(item.InputType.GetValue())
                    && item.InputType.GetValue().Equals("% of tsc", StringComparison.InvariantCultureIgnoreCase))
                {
                    item.ForceRecalculate();
                }
            }
        }

        /// <summary>
        /// Exact match on "% of msv", ignoring case, in the same way as the TSC handler above.
        /// </summary>
        [DependsOn(5871)]
        [DependsOn(5312)]
        [DependsOn(5330)]
        [DependsOn(5332)]
        [DependsOn(5331)]
        [DependsOn(5333)]
        public void RecalculateCalculatePercentMsvCosts()
        {
            foreach (cCostBase item in this.AllCosts)
            {
                if (!string.IsNullOrEmpty(item.InputType.GetValue())
                    && item.InputType.GetValue().Equals("% of msv", StringComparison.InvariantCultureIgnoreCase))
                {
                    item.ForceRecalculate();
                }
            }
        }

        /// <summary>
        /// Runs in two stages: first the appraisal-level costs based on site area, then each unit's
        /// own site-area costs through CalculateAllUnits.
        /// </summary>
        [DependsOn(5316, 6319)]
        public void RecalculateAreaCosts()
        {
            foreach (cCostBase item in this.AllCosts)
            {
                if (!string.IsNullOrEmpty(item.InputType.GetValue()) && item.IsBasedOnSiteArea)
                {
                    item.ForceRecalculate();
                }
            }

            this.CalculateAllUnits(u => u.RecalculateSiteAreaCosts());
        }

        /// <summary>
        /// Raises the change event on each unit type's unit count and recomputes its local housing
        /// allowance. Only after every unit type is done is the products summary rebuilt.
        /// </summary>
        [DependsOn(5312)]
        public void OnUnitsChanged()
        {
            foreach (var u in this.UnitTypes)
            {
                u.Units.Value.RaiseChangedEvent();
                u.CalculateLocalHousingAllowance();
            }

            this.ProductsSummaryItems.NotifyRebuild();
        }

        [DependsOn(6315)]
        public void CashflowStartDateChanged()
        {
            // With no start date, the development cashflow falls back to its milestone handling,
            // and none of the start dates below are changed.
            if (!this.CashflowStartDate.GetValue().HasValue)
            {
                this.DevCashflow.MilestoneDate_StartDateChanged();
            }

            if (this.CashflowStartDate.GetValue().HasValue)
            {
                // The development cashflow and its milestones always take the new start date. The
                // combined cashflow and the child cashflows take it only when the combined view is
                // shown.
                this.DevCashflow.StartDate.SetValue(this.CashflowStartDate.Value);
                this.DevCashflow.Milestones.StartDate.SetValue(this.CashflowStartDate.Value);

                if (this.ShowCombinedCashflow)
                {
                    this.Cashflow.StartDate = this.CashflowStartDate.GetValue().Value;

                    // Loans and unit types copy the start date from the combined cashflow after it
                    // has been set, so all of them end up in line with it. Loans and units that
                    // have no cashflow are skipped.
                    foreach (var item in this.LoansWithCashflows)
                    {
                        if (item.Cashflow != null)
                        {
                            item.Cashflow.StartDate = this.Cashflow.StartDate;
                        }
                    }

                    foreach (var item in this.UnitTypes)
                    {
                        if (item.Cashflow != null)
                        {
                            item.Cashflow.StartDate = this.Cashflow.StartDate;
                        }
                    }
                }
            }
        }

        [DependsOn(5388)]
        public void DevelopmentCostsOccurAtStartOfMonthChanged()
        {
            // This does nothing unless the combined cashflow is shown. In that case the flag and
            // the first handover date are pushed to the combined cashflow, each loan cashflow and
            // each unit-type cashflow, and to every month of each.
            if (this.ShowCombinedCashflow)
            {
                this.Cashflow.FirstHandover = (DateTime)this.FirstHandoverDate;
                this.Cashflow.DevelopmentCostsOccurAtStartOfMonth =
                    this.DevelopmentCostsOccurAtStartOfMonth.GetValue();
                foreach (CashflowMonth item in this.Cashflow.Months)
                {
                    item.DevelopmentCostsOccurAtStartOfMonth = this.DevelopmentCostsOccurAtStartOfMonth.GetValue();
                }

                foreach (var item in this.LoansWithCashflows)
                {
                    if (item.Cashflow != null)
                    {
                        item.Cashflow.FirstHandover = (DateTime)this.FirstHandoverDate;
                        item.Cashflow.DevelopmentCostsOccurAtStartOfMonth =
                            this.DevelopmentCostsOccurAtStartOfMonth.GetValue();
                        foreach (CashflowMonth month in item.Cashflow.Months)
                        {
                            month.DevelopmentCostsOccurAtStartOfMonth =
                                this.DevelopmentCostsOccurAtStartOfMonth.GetValue();
                        }
                    }
                }

                foreach (var item in this.UnitTypes)
                {
                    if (item.Cashflow != null)
                    {
                        item.Cashflow.FirstHandover = (DateTime)this.FirstHandoverDate;
                        item.Cashflow.DevelopmentCostsOccurAtStartOfMonth =
                            this.DevelopmentCostsOccurAtStartOfMonth.GetValue();
                        foreach (CashflowMonth month in item.Cashflow.Months)
                        {
                            month.DevelopmentCostsOccurAtStartOfMonth =
                                this.DevelopmentCostsOccurAtStartOfMonth.GetValue();
                        }
                    }
                }

                // The combined cashflow is rebuilt only after every child cashflow and month
                // carries the new flag, so the rebuild works from consistent inputs.
                this.CalculateCombinedCashflow(true);
            }
        }

        [DependsOn(5899)]
        public void OnTotalSubsidyChanged()
        {
            this.NotifySubsidyChanged(new EventArgs());
        }

        [DependsOn(6812)]
        [ExternalDependency(ExternalDependency.Sources.ProVal,
            idForNoJobExisting: DataLinkEnum.Questions.TCIMaxValue)]
        public void UseCalculatedTCIChanged()
        {
            // With TCI turned off in configuration, changing the answer has no effect at all,
            // including no notification.
            if (Configuration.UseTCI)
            {
                if (this.UseCalculatedTCI)
                {
                    // Added a subsidy for TCI if it's not already there
                    foreach (cUnitType u in this.UnitTypes)
                    {
                        if (!u.UnitGrantInput.Any(i => i.Source == "TCI"))
                        {
                            // Each unit type gets at most one TCI subsidy, added as "Per Unit" at
                            // that unit type's TCIGrant. Turning the option off does not remove
                            // subsidies that were added earlier.
                            u.AddSubsidy("TCI", "Per Unit", u.TCIGrant);
                        }
                    }
                }

                this.onUseCalculatedTCIHasChanged();
            }
        }

        internal void MilestoneDatesChanged()
        {
            // The NPV milestones are reset before each unit recomputes its NPV start date from
            // them. After that, each cost group and then its spreading is told, with null entries
            // skipped.
            this.ResetNpvMilestones();
            foreach (var unit in this.AllUnits)
            {
                unit.CalculateNpvStartDate();
            }

            foreach (var acqCost in this.BusinessAcquisitionCosts)
            {
                acqCost?.MilestoneDatesChanged();
            }

            this.AcquisitionSpreading?.MilestoneDatesChanged();

            foreach (var worksCost in this.BusinessWorksCosts)
            {
                worksCost?.MilestoneDatesChanged();
            }

            this.WorksSpreading?.MilestoneDatesChanged();

            foreach (var feesCost in this.BusinessFeeCosts)
            {
                feesCost?.MilestoneDatesChanged();
            }

            this.FeesSpreading?.MilestoneDatesChanged();

            foreach (var otherCost in this.BusinessOtherCosts)
            {
                otherCost?.MilestoneDatesChanged();
            }

            this.OtherCostSpreading?.MilestoneDatesChanged();
        }

        [DependsOn(5097)]
        [DependsOn(5099)]
        [DependsOn(5100)]
        [DependsOn(5101)]
        [DependsOn(5102)]
        [DependsOn(5103)]
        [DependsOn(5098)]
        [DependsOn(5316, 5509)]
        public void UpdateInflationBaseYears()
        {
            // Appends any of the currently available base-year labels that the list lacks. It
            // never removes a label, so labels that have dropped out of the window stay in the
            // list.
            if (this.InflationBaseYears2 == null)
            {
                return;
            }

            foreach (var yr in this.InflationBaseYears2)
            {
                if (!this.InflationBaseYears.Contains(yr))
                {
                    this.InflationBaseYears.Add(yr);
                }
            }
        }

        public void ClearRentLists()
        {
            foreach (var unit in this.AllUnits)
            {
                unit.ClearRentLists();
            }
        }

        [DependsOn(5830)]
        public void TargetInterestCoverChanged()
        {
            foreach (var unit in this.UnitTypes)
            {
                unit.TargetInterestCover.SetValue(this.TargetInterestCover.GetValue());
            }
        }

        [DependsOn(5749)]
        public void InflationBaseYearsChanged()
        {
            // The first entry is taken as the reference. If the list is null or empty, newest
            // stays at int.MinValue, the newest > 0 test fails and no unit is changed.
            var newest = int.MinValue;
            if (this.InflationBaseYears != null && this.InflationBaseYears.Count > 0)
            {
                newest = Helper.GetFundingYearEnd(this.InflationBaseYears[0]);
            }

            if (newest > 0)
            {
                foreach (var unit in this.UnitTypes)
                {
                    // A unit's base year is cleared when its funding year ends before that of the
                    // first listed base year. Each of the four cost groups is checked on its own.
                    if (!String.IsNullOrEmpty((string)unit.UnitAcqCostBaseYear)
                        && Helper.GetFundingYearEnd((string)unit.UnitAcqCostBaseYear) < newest)
                    {
                        unit.UnitAcqCostBaseYear.SetValue(null);
                    }

                    if (!String.IsNullOrEmpty((string)unit.UnitWksCostBaseYear)
                        && Helper.GetFundingYearEnd((string)unit.UnitWksCostBaseYear) < newest)
                    {
                        unit.UnitWksCostBaseYear.SetValue(null);
                    }

                    if (!String.IsNullOrEmpty((string)unit.UnitFeesCostBaseYear)
                        && Helper.GetFundingYearEnd((string)unit.UnitFeesCostBaseYear) < newest)
                    {
                        unit.UnitFeesCostBaseYear.SetValue(null);
                    }

                    if (!String.IsNullOrEmpty((string)unit.UnitOtherCostsBaseYear)
                        && Helper.GetFundingYearEnd((string)unit.UnitOtherCostsBaseYear) < newest)
                    {
                        unit.UnitOtherCostsBaseYear.SetValue(null);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a window of seven financial-year labels that ends at the later of the earliest
        /// development milestone and the funding year that contains today.
        /// </summary>
        public string[] InflationBaseYears2
        {
            get
            {
                int today = DateTime.Today.Year;
                int availableRange = 6;
                // Years are held as offsets from 2000. Without a development cashflow or
                // milestones, the window ends at the current calendar year.
                int ultimate = today - 2000;

                if (this.DevCashflow != null && this.DevCashflow.Milestones != null)
                {
                    int devmilestone = Int32.MaxValue;
                    DateTime? earliest = this.DevCashflow.Milestones.GetEarliestDate();
                    if (earliest.HasValue)
                    {
                        devmilestone = earliest.Value.Year - 2000;
                    }
                    else
                    {
                        // When there are no milestone dates, the header's funding year end stands
                        // in for the earliest milestone.
                        devmilestone = (int)this.Header.FundingYearEnd - 2000;
                    }

                    int fundingYearForToday = GetFundingYear(DateTime.Today) - 2000;
                    ultimate = Math.Max(devmilestone, fundingYearForToday);
                }

                // With ultimate = 25, startYear = 19 and the loop produces seven labels from i =
                // 19 to 25. i = 19 gives "2019/20", made of i + 2000 and i + 1 with at least two
                // digits.
                int startYear = ultimate - availableRange;

                List<string> result = new List<string>();
                for (int i = startYear; i <= ultimate; i++)
                {
                    result.Add(string.Format("{0:####}/{1:0#}", i + 2000, i + 1));
                }

                return result.ToArray();
            }
        }

        [DependsOn(5312)]
        [DependsOn(5312, 6057)]
        [Affects(5701)]
        public void CalculateNPVRanks()
        {
            // Ranks the units by NPV in the order that reverse: false gives. The ranking is stored
            // first, and then each unit calculates its own rank.
            this.NPVRanks = this.Rank(unit => unit.NetPresentValue, reverse: false);
            CalculateAllUnits(unit => unit.CalculateNetPresentValueRank());
        }

        [DependsOn(5312)]
        [DependsOn(5312, 6114)]
        [Affects(5328)]
        public void CalculateRLVRanks()
        {
            this.RLVRanks = this.Rank(unit => unit.RLV_RLVPerAcre, reverse: false);
            CalculateAllUnits(unit => unit.CalculateRLV_Rank());
        }

        [DependsOn(5312)]
        [DependsOn(5312, 6207)]
        [Affects(5324)]
        public void CalculateIRRRanks()
        {
            this.IRRRanks = this.Rank(unit => unit.UnitIRR, reverse: false);
            CalculateAllUnits(unit => unit.CalculateUnitIRRRank());
        }

        /// <summary>
        /// This is a separate entry point with its own trigger set. All it does is rerun the shared
        /// interest calculation.
        /// </summary>
        [DependsOn(5312)]
        [DependsOn(5312, 6014)]
        [DependsOn(5312, 6149)]
        [DependsOn(5312, 6182)]
        [Affects(5215)]
        public void CalculateSumAllInterestWeights()
        {
            this.CalculateUnitInterest();
        }

        [DependsOn(5315, 6651)]
        [DependsOn(6337)]
        public void CalculateTotalUnitInterest()
        {
            this.CalculateUnitInterest();
        }

        [Affects(5865)]
        [ExternalDependency(ExternalDependency.Sources.ProVal,
            idForNoJobExisting: DataLinkEnum.Questions.Appraisal_Drawdown_Funding_Source)]
        [ExternalDependency(ExternalDependency.Sources.ProVal,
            idForNoJobExisting: DataLinkEnum.Questions.Appraisal_Drawdown_Occurs)]
        [ExternalDependency(ExternalDependency.Sources.General,
            idForNoJobExisting: DataLinkEnum.Questions.General_Appraisal_InterestRate)]
        public void CalculateUnitInterest()
        {
            // The combined cashflow route is used when it is shown. Otherwise interest comes from
            // the development cashflow.
            if (this.ShowCombinedCashflow)
            {
                CalculateUnitInterestFromSingleCashflow();
            }
            else
            {
                CalculateUnitInterestFromDevCashflow();
            }
        }

        public void CalculateUnitInterestFromSingleCashflow()
        {
            // Each valid unit works out its own interest first, and the total is then built from
            // those results.
            foreach (var unit in this.ValidUnits)
            {
                unit.CalculateDevelopmentInterestFromSingleCashflow();
            }

            // The total weights each unit's interest by its SafeUnits count. For example, 10 units
            // at 500 plus 4 units at 1,000 gives 9,000.
            this.TotalInterest.SetValue(
                this.ValidUnits.Sum(unit => unit.SafeUnits * unit.TotalInterest.GetValue()));
        }
    }
}
