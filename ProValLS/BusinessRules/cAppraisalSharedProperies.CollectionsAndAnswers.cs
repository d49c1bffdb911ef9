/*
 * Partial class part of the appraisal base that holds many answer properties: error and warning
 * collections, loans, headers, cost totals, interest-cover and cashflow outputs. It also supplies
 * fixed lists of localised input options and sums per-unit capital value into one scheme total.
 * SaveWorker is a timed job callback that uses the LastSaved, HasChanges and pending-calculation
 * state to decide whether to save now, wait or stop. Serialize_AddMoreAttributes writes extra XML
 * attributes, including version strings that GetSQLVersion packs into fixed-width digits, and then
 * the combined cashflow.
 */
using LandscapeHelper;
using Newtonsoft.Json;
using ProValCashflow;
using DRABETRO.BL.Core;
using static DRABETRO.BL.Core.JobPool;
using SelleRia;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using ConfigurationSettings;
using Interfaces;
using System.Windows;
using System.Windows.Media;

namespace ProValLS.BusinessRules
{
    public abstract partial class cAppraisalSharedProperies : cProValBase
    {

        /// <summary>
        /// Gets the errors collection.
        /// </summary>
        [PropID(5309)]
        [XmlIgnore]
        [JsonIgnore]
        public AnswerCollection ErrorsCollection { get; internal set; }

        /// <summary>
        /// Gets the warnings collection.
        /// </summary>
        [PropID(5310)]
        [XmlIgnore]
        [JsonIgnore]
        public AnswerCollection WarningsCollection { get; internal set; }

        /// <summary>
        /// Unlike the error and warning collections above, this property carries no XmlIgnore or
        /// JsonIgnore attribute, so the XML and JSON serialisers do not skip it.
        /// </summary>
        [PropID(5345)]
        public cSubsidyTotalPerUnits BusinessSubsidyPerUnitTotals { get; internal set; }

        /// <summary>
        /// Gets the loan reports.
        /// </summary>
        [PropID(5016)]
        public cLoanReport LoanReport { get; internal set; }

        /// <summary>
        /// Gets the loans.
        /// </summary>
        [PropID(5013)]
        public cLoans Loans { get; internal set; }

        /// <summary>
        /// Gets the header.
        /// </summary>
        [PropID(5316)]
        public cHeader Header { get; internal set; }

        /// <summary>
        ///  I don't know why we have this as a proprerty. It always returns the same list.
        /// </summary>
        public string[] RentInflationFromOptions
        {
            // A new array is built on every read, so callers may change their copy freely. It has
            // 14 entries: the two non-month choices at indexes 0 and 1, then January to December
            // at indexes 2 to 13. Each entry goes through LocalisedWithComment with a context
            // string.
            get
            {
                return new string[] { "Handover month".LocalisedWithComment("Rent inflation options"), "Occupancy month".LocalisedWithComment("Rent inflation options"), "January".LocalisedWithComment("month"), "February".LocalisedWithComment("month"), "March".LocalisedWithComment("month"), "April".LocalisedWithComment("month"), "May".LocalisedWithComment("month"), "June".LocalisedWithComment("month"), "July".LocalisedWithComment("month"), "August".LocalisedWithComment("month"), "September".LocalisedWithComment("month"), "October".LocalisedWithComment("month"), "November".LocalisedWithComment("month"), "December".LocalisedWithComment("month") };
            }
        }
        /// <summary>
        /// Eleven entries, in the same order as the first eleven of OtherInputTypes, which adds "%
        /// of Fees ex Tax" as a twelfth.
        /// </summary>
        public string[] FeeInputTypes
        {
            get
            {
                // PER_UNIT, PER_PERSON and "Per Bedroom" are added as they stand, with no
                // LocalisedWithComment call, while the other entries in this array are localised.
                return new string[] { "Per m²".LocalisedWithComment("Cost Input Type"), "Per Res. m²".LocalisedWithComment("Cost Input Type"), "Per Com. m²".LocalisedWithComment("Cost Input Type"),
                    cProValBase.PER_UNIT, cProValBase.PER_PERSON, "Per Bedroom",
                    "Per Hab Room".LocalisedWithComment("Cost Input Type"),
                    "% of Acq & Wks ex Tax".LocalisedWithComment("Cost Input Type"), "% of Acquisition ex Tax".LocalisedWithComment("Cost Input Type"),
                    "% of Works ex Tax".LocalisedWithComment("Cost Input Type"),"% of MSV".LocalisedWithComment("Cost Input Type") };
            }
        }
        /// <summary>
        /// Twelve entries: the eleven fee input types in the same order, plus "% of Fees ex Tax" at
        /// the end. Here PER_UNIT and PER_PERSON are also passed through LocalisedWithComment.
        /// </summary>
        public string[] OtherInputTypes
        {
            get
            {
                return new string[] { "Per m²".LocalisedWithComment("Cost Input Type"), "Per Res. m²".LocalisedWithComment("Cost Input Type"), "Per Com. m²".LocalisedWithComment("Cost Input Type"),
                    cProValBase.PER_UNIT.LocalisedWithComment("Cost Input Type"), cProValBase.PER_PERSON.LocalisedWithComment("Cost Input Type"), "Per Bedroom",
                    "Per Hab Room".LocalisedWithComment("Cost Input Type"),
                    "% of Acq & Wks ex Tax".LocalisedWithComment("Cost Input Type"), "% of Acquisition ex Tax".LocalisedWithComment("Cost Input Type"),
                    "% of Works ex Tax".LocalisedWithComment("Cost Input Type"),
                    "% of MSV".LocalisedWithComment("Cost Input Type"), "% of Fees ex Tax".LocalisedWithComment("Cost Input Type") };
            }
        }

        /// <summary>
        /// Ten entries. This list has no percentage-of-acquisition, works or fees options, keeps "%
        /// of MSV", and ends with per-acre and per-hectare options.
        /// </summary>
        public string[] InputTypes
        {
            get
            {
                return new string[] { "Per m²".LocalisedWithComment("Cost Input Type"), "Per Res. m²".LocalisedWithComment("Cost Input Type"), "Per Com. m²".LocalisedWithComment("Cost Input Type"),
                    cProValBase.PER_UNIT, cProValBase.PER_PERSON, "Per Bedroom".LocalisedWithComment("Cost Input Type"),
                    "Per Hab Room".LocalisedWithComment("Cost Input Type"), "% of MSV".LocalisedWithComment("Cost Input Type"),
                    "Per Acre".LocalisedWithComment("Cost Input Type"),"Per Hectare".LocalisedWithComment("Cost Input Type") };
            }
        }

        /// <summary>
        /// Gets the capital value at the end of the project life.
        /// </summary>
        [PropID(6187)]
        public Answer<decimal> CapitalValueAtEndOfLife { get; internal set; }

        /// <summary>
        /// Work out the capital value at end of the project life
        /// </summary>
        [DependsOn(5312)]
        [DependsOn(5312, 6186)]
        public void CalculateCapitalValueAtEndOfLife()
        {
            // The accumulator starts at zero, so a scheme with no valid unit types still stores 0
            // rather than leaving the previous value in place.
            decimal CapitalValue = 0;
            // Each valid unit type adds its unit count times its own end-of-life value. For
            // example, 10 units at 150,000 plus 4 units at 200,000 give 1,500,000 + 800,000 =
            // 2,300,000.
            foreach (cUnitType UnitType in this.ValidUnits)
            {
                // SafeUnits is cast to decimal, so the product and the running total use decimal
                // arithmetic.
                CapitalValue += ((decimal)UnitType.SafeUnits * UnitType.CapitalValueAtEndOfLife.GetValue());
            }
            CapitalValueAtEndOfLife.SetValue(CapitalValue);
        }

        /// <summary>
        /// Gets or sets the appraisal by.
        /// </summary>
        [PropID(5506)]
        [IgnoreDefault]
        [cConsolidationBehaviour(cConsolidationBehaviourTypes.None)]
        public Answer<string> AppraisalBy
        {
            // The value comes only from the header and is null when there is no header. The setter
            // is empty, so any assignment through this property has no effect.
            get
            {
                if (this.Header != null)
                {
                    return this.Header.AppraisalBy;
                }
                return null;
            }
            set
            {
            }
        }

        /// <summary>
        /// Job callback that reschedules itself through e.NextInterval and ends through e.Stop.
        /// When quitting, it saves once and stops. Otherwise it waits one second while
        /// deserialising or while calculations are pending, does nothing when LastSaved is null,
        /// and in any other case sets a ten-second interval and saves only if there are changes.
        /// </summary>
        private void SaveWorker(JobArguments e)
        {
            try
            {
                if (quit)
                {
                    // Save is called before Stop is set and without checking HasChanges, so the
                    // final run always writes the appraisal.
                    Save();
                    e.Stop = true;
                }
                else
                {
                    // While deserialising is not finished, the job retries after 1000 and never
                    // reaches the change check.
                    if (!HasFinishedDeserialising)
                    {
                        // we don't want to AutoSave till we've finished deserialising and made the dates sensible
                        e.NextInterval = 1000;
                        return;
                    }
                    // This branch returns without touching NextInterval, so the next run uses
                    // whatever interval the job arguments already carry.
                    if (this.LastSaved == null)
                    {
                        return;
                    }
                    else if (this.HasPendingCalculations)
                    {
                        // Pending calculations delay the save by the short 1000 interval, so the
                        // save never happens part-way through a recalculation.
                        e.NextInterval = 1000;
                        return;
                    }
                    else
                    {
                        // 1000 * 10 gives an interval ten times the short retry used above. It is
                        // set before saving, so it applies even when there is nothing to save.
                        e.NextInterval = 1000 * 10;
                        // The lock on the LastSaved object makes the check of HasChanges and the
                        // save one step with respect to any other code that locks the same object.
                        lock (this.LastSaved)
                        {
                            if (this.HasChanges)
                            {
                                // HasChanges is cleared before Save, not after. A change flagged
                                // while Save runs therefore stays set and is picked up by the next
                                // run.
                                this.HasChanges = false;
                                Save();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from Save, is caught here, so it never leaves the
                // job callback. Break is called and the exception is written out.
                LandscapeHelper.DebugOnlyBase.Break();
                HelperFuncs.Writeline(ex);
            }
        }

        #region Saving and Loading Methods

        /// <summary>
        /// When true, Serialize_AddMoreAttributes leaves out the file path, user, database, version
        /// and ShowCombinedCashflow attributes.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public bool SerializeForComparison { get; set; }

        /// <summary>
        /// This value is written out only as the sanitised "FilePath" attribute in
        /// Serialize_AddMoreAttributes, because the property itself is excluded from XML and JSON.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public string FilePath { get; set; }

        [XmlIgnore]
        [JsonIgnore]
        public string DatabaseName { get; set; }

        /// <summary>
        /// This property is excluded from attribute-driven serialisation, but
        /// Serialize_AddMoreAttributes writes the cashflow explicitly when SerializeCashflows is
        /// set.
        /// </summary>
        [PropID(4)]
        [XmlIgnore]
        [JsonIgnore]
        public CombinedCashflow Cashflow
        {
            get; internal set;
        }

        /// <summary>
        /// Every read returns WPF's shared LightGray brush.
        /// </summary>
        public System.Windows.Media.Brush Background
        {
            get { return System.Windows.Media.Brushes.LightGray; }
        }

        /// <summary>
        /// SerialiseAsDefault is set before the base call because the serialiser reads it there. It
        /// is false when there is no Appraisal. The cashflow is written last, after all attributes.
        /// </summary>
        protected override void Serialize_AddMoreAttributes(DRABETRO_XmlWriter writer)
        {
            //this is needed by the serialiser
            writer.SerialiseAsDefault = this.Appraisal != null ? this.Appraisal.aIsDefault : false;
            base.Serialize_AddMoreAttributes(writer);

            // Comparison output drops these attributes, so two serialisations of the same data
            // made by different users, on different databases or from different file paths can
            // still match.
            if (!this.SerializeForComparison)
            {
                // The file path goes through Sanitise twice, while the user name and database name
                // go through it once.
                writer.WriteAttributeString("FilePath", HelperFuncs.Sanitise(HelperFuncs.Sanitise(this.FilePath, true), true));
                writer.WriteAttributeString("CurrentUser", HelperFuncs.Sanitise(CalculatorBase.CurrentUsername, true));
                writer.WriteAttributeString("Database", HelperFuncs.Sanitise(this.DatabaseName, true));
                // Both version attributes are in the packed form from GetSQLVersion. Reading
                // AppraisalVersionForSQL throws if no current version is set.
                writer.WriteAttributeString("Version", AppraisalVersionForSQL);
                writer.WriteAttributeString("MinimumClientVersion", GetSQLVersion(Configuration.MinimumClientVersion));
                writer.WriteAttribute("ShowCombinedCashflow", ShowCombinedCashflow.GetValue());
            }

            // The cashflow is written only when both conditions hold. A null Cashflow is skipped
            // silently rather than raising an error.
            if ((SerializeCashflows) && (this.Cashflow != null))
                this.Cashflow.Serialize(writer);
        }

        static string GetSQLVersion(string version)
        {
            if (!string.IsNullOrEmpty(version))
            {
                var s = version.Split('.');
                if (s.Length > 2)
                {
                    version = string.Format("{0:D3}{1:D3}{2:D3}", int.Parse(s[0]), int.Parse(s[1]), int.Parse(s[2]));
                }
            }

            return version;
        }
        #endregion

        /// <summary>
        /// Gets the name of the appraisal.
        /// </summary>
        /// <returns></returns>
        public string GetName()
        {
            // The appraisal's name takes priority. The scheme name is used only when no Appraisal
            // is attached.
            if (this.Appraisal != null)
                return this.Appraisal.Name;
            return this.SchemeName.GetValue();
        }


        /// <summary>
        /// Use this string to decide which version of cBusinessAppraisal is compatible with the
        /// current appraisal (can save back and forth + old dlls can load new xml).
        /// 
        /// if you need  to change the format of the xml you should update the version so
        /// that we are not left with some subsidies set by percentage and others by amount
        /// if you didn't a user could install ProVal SP3 on its own (no SP2) and that would
        /// still load SP4 appraisals. versions could differe in the way existing properties
        /// are displayed or calculated.
        /// </summary>
        public static string AppraisalVersionForSQL
        {
            get
            {
                // A null, empty or whitespace CurrentVersion throws an ApplicationException
                // instead of returning an unpacked or empty version.
                if (string.IsNullOrWhiteSpace(cBusinessAppraisal.CurrentVersion))
                    throw new ApplicationException("While testing, cBusinessAppraisal.CurrentVersion needs to be set");
                return GetSQLVersion(cBusinessAppraisal.CurrentVersion);
            }
        }

        /// <summary>
        /// Hash of shared properties driving after the sensitivity update has been run
        /// Allows any changes to the appraisal post sensitivity update to be detected
        /// </summary>
        [PropID(5440)]
        public Answer<DateTime?> SensitivityTimestamp { get; internal set; }
        /// <summary>
        /// These sensitivity answers sit next to SensitivityTimestamp. Nothing in this part of the
        /// class reads or sets them.
        /// </summary>
        [PropID(5441)]
        public Answer<string> SensitivityChecksum { get; internal set; }
        [PropID(5442)]
        public Answer<bool> SensitivityNeedsRecalc { get; internal set; }

        /// <summary>
        /// Outputs
        /// </summary>
        [PropID(5430)]
        public Answer<decimal> Year1Depreciation { get; internal set; }                               // Depreciation 
        [PropID(5431)]
        public Answer<decimal> Year1PRA { get; internal set; }                               // Operational PRA / Financing Shortfall

        [PropID(5432)]
        public Answer<int> PRAPeakDeficitYear { get; internal set; }                      // PRA LOCATOR / PEAK YEAR / FIRST YEAR
        [PropID(5433)]
        public Answer<int> PRAYearsInDeficit { get; internal set; }                       // YEARS IN DEFICIT
        [PropID(5434)]
        public Answer<int> PRASummaryYear { get; internal set; }                          // OUT SCR!D8 =IF($D$9 = E1,0, IF ($D$9 = 3, START - 1,IF(ISERROR(START2), 60,START2)))
        [PropID(5435)]
        public Answer<decimal> CumulativePRASummaryYear { get; internal set; }            // PRA SUMMARY - CUMULATIVE AMOUNT
        [PropID(5436)]
        public Answer<decimal?> IRRLessRPI { get; internal set; }                          // RESID VALUE & RETURN: 'IRR_LESS_RPI'!G59/11
        [PropID(5437)]
        public Answer<decimal?> NetYieldOverLoan { get; internal set; }                       // 'IRR_LESS_RPI'!G61/11
        [PropID(5438)]
        public Answer<decimal> ResidualValue { get; internal set; }                       // ResidualValue['Residual Value'].Table['Value'].Question"]).GetValue()
        [PropID(5439)]
        public Answer<decimal?> AssetValueAtYear1 { get; internal set; }                 // AssetValue['SHARED OWNERSHIP'].Table['TOTAL £'].Question"])
        [PropID(1)]
        public Answer<bool> HideDevelopmentCashflow { get; internal set; }
        [PropID(2)]
        public Answer<bool> HideLongTermCashflow { get; internal set; }
        [PropID(3)]
        public Answer<bool> ShowCombinedCashflow { get; internal set; }

        /// <summary>
        /// This value is derived from ShowCombinedCashflow through an explicit bool conversion of
        /// the answer, and it is not serialised itself.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public bool UseCashflowForNpvCalculations
        {
            get { return (bool)this.ShowCombinedCashflow; }
        }


        [PropID(5346)]
        public cSubsidySources SubsidySources { get; internal set; } // business appraisal car

        /// <summary>
        /// lists all the unit types and length of stay
        /// </summary>
        [PropID(5002)]
        public cPrivateFinances PrivateFinances { get; internal set; }

        /// <summary>
        /// The products summary items is a list of values and ratios used to display product data
        /// in the client, featured initially on the Business Appraisal Products Summary page
        /// </summary>
        [PropID(5365)]
        public cProductSummaryItems ProductsSummaryItems { get; internal set; }

        /// <summary>
        /// Summary items are a fixed list used to display summary data in a consistant format in client
        /// </summary>
        [PropID(5343)]
        [XmlIgnore]
        [JsonIgnore]
        public cAppraisalSummary SummaryItems { get; internal set; }

        /// <summary>
        /// section E items
        /// </summary>
        [PropID(5366)]
        public cProductSummaryItems SectionE { get; internal set; }

        // custom organisation list for selected organisations. Section E6 / E7
        [PropID(5704)]
        public Answer<string> Organisation { get; internal set; }

        /// <summary>
        /// Excluded from XML and JSON, unlike the Organisation answer above it.
        /// </summary>
        [PropID(5703)]
        [XmlIgnore]
        [JsonIgnore]
        public List<string> OrganisationsList { get; internal set; }

        [PropID(5697)]
        public Answer<decimal?> NPVOfReceipts { get; internal set; }             // NPV of Receipts
        [PropID(5698)]
        public Answer<decimal?> NPVOfStaircasing { get; internal set; }             // NPV of Staircasing Receipts
        [PropID(6351)]
        public Answer<decimal?> InterestCoverAtYear1 { get; internal set; }
        [PropID(6352)]
        public Answer<decimal?> InterestCoverAtEndOfScheme { get; internal set; }
        [PropID(5672)]
        public Answer<decimal?> MinInterestCover { get; internal set; }
        [PropID(5673)]
        public Answer<int> MinInterestCoverYear { get; internal set; }
        [PropID(5831)]
        public Answer<int?> TargetInterestCoverFirstMetYear { get; internal set; }
        [PropID(5832)]
        public AnswerLight<bool> TriggerSubsidyUpdate { get; internal set; }
        [PropID(5080)]
        public AnswerLight<int?> YearsInterestCoverIsMet { get; internal set; }
        [PropID(6562)]
        public Answer<DateTime?> Milestones_EndDate { get; internal set; }
        [PropID(5081)]
        public Answer<int?> Milestones_NumberOfMonths { get; internal set; }
        [PropID(5082)]
        public Answer<decimal?> Milestones_PeakCumulativeCashflow { get; internal set; }

        [PropID(5095)]
        public Answer<DateTime?> SoldOn { get; internal set; }

        [PropID(5094)] public Answer<decimal> ActualSales { get; internal set; }

        [PropID(5541)] public Answer<int> LeaseholdTerm { get; internal set; }

        [PropID(5582)] public Answer<string> LocalGovernmentArea { get; internal set; }
        [PropID(5579)] public Answer<string> LocalAuthorityName { get; internal set; }
        [PropID(5580)] public AnswerLight<string> LocalAuthorityCounty { get; internal set; }
        [PropID(5581)] public AnswerLight<int> LocalAuthorityHCCode { get; internal set; }

        [PropID(5469)]
        public Answer<decimal> EUVSHDiscountRate { get; internal set; }                  // DISCOUNT RATE
        [PropID(5470)]
        public Answer<int> EUVSHDuration { get; internal set; }                  // AFTER CASHFLOW
        [PropID(6354)]
        public Answer<decimal> Year1GrossCommercialRent { get; internal set; }
        [PropID(5746)]
        public Answer<string> SchemeCostAdjustmentReason { get; internal set; }
        [PropID(5471)]
        public Answer<decimal?> EUVSHValue { get; internal set; }                        // 'DEVELOPMENT VALUE'!J34 - ESH BLOCK LAST ROW - 'DEVELOPMENT VALUE'!J23 BEFORE LOG
        [PropID(11)]
        public Answer<string> CostGroup { get; internal set; }

        [PropID(5)]
        public AnswerLight<decimal?> AverageOnCostAllowance { get; internal set; }    // BUSINESS PLAN ONLY
        [PropID(6)]
        public AnswerLight<decimal> TotalStandardOnCosts { get; internal set; } // TOTAL %
        [PropID(7)]
        public AnswerLight<decimal> TotalDiscountOnCosts { get; internal set; }   // TOTAL £
        [PropID(8)]
        public AnswerLight<decimal> TotalNotionalSchemeCost { get; internal set; }    // BUSINESS PLAN ONLY
        [PropID(9)]
        public AnswerLight<decimal> TotalOnCostSurplus { get; internal set; } // BUSINESS PLAN ONLY
        [PropID(10)]
        public AnswerLight<decimal> ActualOnCosts { get; internal set; }              // BUSINESS PLAN ONLY
        [PropID(5387)]
        public Answer<decimal> BaseRate { get; internal set; }                  // AOC BASE RATE BUSINESS PLAN ONLY
        [PropID(6678)]
        public Answer<bool> AllowProductTypeRates { get; set; }
        [PropID(6679)]
        public ProductTypeInflations ProductTypeInflations { get; set; }
        [PropID(5151)]
        public AnswerLight<decimal> NotionalGrantByEUVSH { get; internal set; }
        [PropID(6247)]
        public AnswerLight<string> VersionDescr { get; internal set; }
        [PropID(5472)]
        public AnswerLight<string> FeesMechanism { get; internal set; }
        [PropID(5078)]
        public AnswerLight<bool> UseUnitFees { get; internal set; }
        [PropID(5079)]
        public AnswerLight<bool> UseFeesAssumption { get; internal set; }
        [PropID(5084)]
        public AnswerLight<bool> AnalyseFees { get; internal set; }
        [PropID(6809)]
        public AnswerLight<decimal> DevCashClosingBalance { get; internal set; }
        [PropID(6812)]
        public Answer<bool> UseCalculatedTCI { get; internal set; }

        /// <summary>
        /// Raised by onUseCalculatedTCIHasChanged, with this object as sender and empty event
        /// arguments.
        /// </summary>
        public event EventHandler UseCalculatedTCIHasChanged;
        internal void onUseCalculatedTCIHasChanged()
        {
            // The null check means that, with no subscribers, the call does nothing instead of
            // throwing.
            if (UseCalculatedTCIHasChanged != null)
                UseCalculatedTCIHasChanged(this, new EventArgs());
        }


        #region Acq / Wks / Fees moved from cCommonAppraisalData

        /// <summary>
        /// These acquisition answers, and the works and fees answers below, are only declared here.
        /// No method in this part of the class calculates them.
        /// </summary>
        [PropID(5813)]
        public Answer<decimal?> SubTotalAcquisitionCosts_GrossTotal { get; internal set; }
        [PropID(6328)]
        public AnswerLight<decimal?> AcqCostsOverride { get; internal set; }
        [PropID(6333)]
        public AnswerLight<decimal> SchemeAcqCostsDelta { get; internal set; }
        [PropID(5815)]
        public AnswerLight<decimal> SubTotalAcquisitionCosts_Total { get; internal set; }
        [PropID(5814)]
        public AnswerLight<decimal?> SubTotalAcquisitionCosts_Inflated { get; internal set; }
        [PropID(5816)]
        public AnswerLight<decimal?> SubTotalAcquisitionCosts_VatAmount { get; internal set; }
        [PropID(5933)]
        public Answer<decimal?> UnitTotalAcquisitionCosts_GrossTotal { get; internal set; }
        [PropID(5935)]
        public AnswerLight<decimal?> UnitTotalAcquisitionCosts_Total { get; internal set; }
        [PropID(5934)]
        public AnswerLight<decimal?> UnitTotalAcquisitionCosts_Inflated { get; internal set; }
        [PropID(5937)]
        public AnswerLight<decimal?> UnitTotalAcquisitionCosts_VatAmount { get; internal set; }
        [PropID(5936)]
        public AnswerLight<string> UnitTotalAcquisitionCosts_AccountCode { get; internal set; }
        [PropID(5475)]
        public AnswerLight<decimal?> GrandTotalAcquisitionCosts_GrossTotal { get; internal set; }
        [PropID(5477)]
        public AnswerLight<decimal?> GrandTotalAcquisitionCosts_Total { get; internal set; }
        [PropID(5476)]
        public AnswerLight<decimal?> GrandTotalAcquisitionCosts_Inflated { get; internal set; }
        [PropID(5478)]
        public AnswerLight<decimal?> GrandTotalAcquisitionCosts_VatAmount { get; internal set; }
        [PropID(5846)]
        public AnswerLight<decimal?> TotalAcqCostPerUnit { get; internal set; }
        [PropID(5845)]
        public AnswerLight<decimal?> TotalAcqCostPerPerson { get; internal set; }
        [PropID(5843)]
        public AnswerLight<decimal?> TotalAcqCostPcMSV { get; internal set; }
        [PropID(5844)]
        public AnswerLight<decimal?> TotalAcqCostPcTSC { get; internal set; }
        [PropID(5061)]
        public AnswerLight<decimal?> TotalAcqCostPerM2 { get; internal set; }
        [PropID(5062)]
        public AnswerLight<decimal?> TotalAcqCostPerHabRoom { get; internal set; }
        /// <summary>
        /// The works costs repeat the pattern used for acquisition: gross, total, inflated and VAT
        /// subtotals, unit and grand totals, an override with a scheme delta, and per-unit,
        /// per-person, per-m², per-habitable-room and percentage ratios.
        /// </summary>
        [PropID(5824)]
        public Answer<decimal> SubTotalWorksCosts_GrossTotal { get; internal set; }
        [PropID(6329)]
        public AnswerLight<decimal?> WorksCostsOverride { get; internal set; }
        [PropID(6334)]
        public AnswerLight<decimal> SchemeWorksCostsDelta { get; internal set; }
        [PropID(5826)]
        public AnswerLight<decimal> SubTotalWorksCosts_Total { get; internal set; }
        [PropID(5825)]
        public AnswerLight<decimal> SubTotalWorksCosts_Inflated { get; internal set; }
        [PropID(5214)]
        public AnswerLight<decimal> SubTotalWorksCosts_VatAmount { get; internal set; }
        [PropID(5223)]
        public Answer<decimal?> UnitTotalWorksCosts_GrossTotal { get; internal set; }
        [PropID(5225)]
        public AnswerLight<decimal?> UnitTotalWorksCosts_Total { get; internal set; }
        [PropID(5224)]
        public AnswerLight<decimal> UnitTotalWorksCosts_Inflated { get; internal set; }
        [PropID(5227)]
        public AnswerLight<decimal> UnitTotalWorksCosts_VatAmount { get; internal set; }
        [PropID(5226)]
        public AnswerLight<string> UnitTotalWorksCosts_AccountCode { get; internal set; }
        [PropID(5490)]
        public AnswerLight<decimal?> GrandTotalWorksCosts_GrossTotal { get; internal set; }
        [PropID(5492)]
        public Answer<decimal?> GrandTotalWorksCosts_Total { get; internal set; }
        [PropID(5491)]
        public Answer<decimal?> GrandTotalWorksCosts_Inflated { get; internal set; }
        [PropID(5171)]
        public Answer<decimal?> GrandTotalWorksCosts_VatAmount { get; internal set; }
        [PropID(5911)]
        public AnswerLight<decimal?> TotalWksCostPerUnit { get; internal set; }
        [PropID(5910)]
        public AnswerLight<decimal?> TotalWksCostPerPerson { get; internal set; }
        [PropID(5906)]
        public AnswerLight<decimal?> TotalWksCostPcMSV { get; internal set; }
        [PropID(5909)]
        public AnswerLight<decimal?> TotalWksCostPcTSC { get; internal set; }
        [PropID(5063)]
        public AnswerLight<decimal?> TotalWksCostPerM2 { get; internal set; }
        [PropID(5064)]
        public AnswerLight<decimal?> TotalWksCostPerHabRoom { get; internal set; }
        [PropID(5817)]
        public AnswerLight<decimal?> SubTotalFeesCosts_GrossTotal { get; internal set; }
        /// <summary>
        /// The fees group holds the assumption-based answers, FeesAssumption and TotalAssumedFees,
        /// alongside the same override and scheme-delta pair used for acquisition and works.
        /// </summary>
        [PropID(5827)]
        public Answer<decimal?> FeesAssumption { get; internal set; }
        [PropID(5828)]
        public Answer<decimal?> TotalAssumedFees { get; internal set; }
        [PropID(6330)]
        public AnswerLight<decimal?> FeesOverride { get; internal set; }
        [PropID(6335)]
        public AnswerLight<decimal> SchemeFeesDelta { get; internal set; }

        #endregion

    }
}
