using System;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using LandscapeHelper;
using DRABETRO.BL.Core;
using ProValLS;
using Newtonsoft.Json;

namespace ProValLS.BusinessRules
{
    /// <summary>
    /// Class to contain a consolidation long-term cashflow - working out the LTCF for the appraisal given its schemes' LTCFs.
    /// </summary>
    public class cConsolidationLTCF : cSchemeLTCF
    {
        #region constructors

        public cConsolidationLTCF(ICalculator parent, int propID)
            : this(parent, null, propID) { }

        public cConsolidationLTCF(ICalculator parent, PropertyInfo parentProperty, int propID)
            : base(parent, parentProperty, propID) { }
        #endregion constructors
        /// <summary>
        /// Overriden as this may have been initialised to the parent. In the constructor, it is initialised before there is anywhere that the Appraisal could have possibly have been set.
        /// Hence, this overridden code now relies on the PeakLineItem (which the parent) having having been created after the scheme itself being created.
        /// </summary>
        /// <param name="parent"></param>
        protected override void PrepareInitialisation(ICalculator parent)
        {
            // 'as' gives null for any parent that is not a cConsolidation, so the check below
            // turns that into an ArgumentException.
            this.Appraisal = parent as cConsolidation;
            if (Appraisal == null)
            {
                DebugOnlyBase.Break();
                throw new ArgumentException("I expected \"parent\" to be a cConsolidation.");
            }
        }

        [XmlIgnore, JsonIgnore]
        internal override cAppraisalSharedProperies TopLevelCashflow
        {
            get
            {
                // This can be null; the debug break does not stop it, so callers receive null.
                var topParent = this.Appraisal.TopParentElement as cAppraisalSharedProperies;

                if (topParent == null)
                {
                    DebugOnlyBase.Break();
                }
                return topParent;
            }
        }

        /// <summary>
        /// Performs any calculations relevant to this Item LTCF. This is done after the whole appraisal LTCF is recalculated to allow the parent's calculations to be performed first where necessary.
        /// </summary>
        public override void Recalculate()
        {
            try
            {
                var consolidation = this.Appraisal as cConsolidation;
                // The handover date is worked out before the cashflow arrays and loans are
                // rebuilt.
                consolidation.CalculateHandOverDate();

                if (this.StartMonthlyCashflow == null)
                {
                    // Arrays hold (YEARS + 1) * 12 + 1 monthly slots; for YEARS = 2 that is 37.
                    StartMonthlyCashflow = new decimal[(YEARS + 1) * 12 + 1];
                    EndMonthlyCashflow = new decimal[(YEARS + 1) * 12 + 1];
                }
                else
                {
                    // Existing arrays are reused, so they are cleared to stop the previous run's
                    // values leaking in.
                    StartMonthlyCashflow.Clear();
                    EndMonthlyCashflow.Clear();
                }

                this.LoanRepaymentMonth = null;
                this.Name.SetValue(Appraisal.SchemeName);

                // With no loans yet, Update runs first to give them a chance to be populated
                // before the count is checked.
                if (Loans.Count == 0)
                {
                    Update();
                }
                var validLoans = this.Loans.Count();
                // Still no loans: reset and stop, leaving the derived figures below unchanged.
                if (validLoans == 0)
                {
                    Reset();
                    return;
                }
                // Update, then capital receipts, then Reset must all finish before the per-year
                // loop reads their results.
                Update();
                consolidation.UpdateCapitalReceipts();
                Reset();

                byte peakLoanYear;

                // Years run from 1 to YEARS inclusive; year 0 is never recalculated.
                for (byte year = 1; year <= YEARS; year++)
                {
                    RecalculateYear(year);
                }

                // Everything from here is derived from the finished yearly figures, so it must
                // follow the loop.
                Appraisal.CalculateCapNetRevenueDeficit();
                peakLoanYear = 0;
                this.Appraisal.PeakLoan.SetValue(this.GetPeakLoan(out peakLoanYear));
                this.Appraisal.PeakLoanYear.SetValue(peakLoanYear);
                CalculateMaxAnnualDeficitYear();
                this.Appraisal.RevenueFirstExceedsCosts.SetValue(this.CalculateRevenueFirstExceedsCosts());
                this.CalculateIRR();
                this.CalculateTotalInterest();
                this.CalculateTotalSetAside();
                this.CalculateMinInterestCoverYear();
                this.Appraisal.CalculateLoanRepaymentDate();
                this.Appraisal.CalculateLoanRepaidBy();
                this.Appraisal.CalculateTargetInterestCoverFirstMetYear();
                this.Appraisal.CalculateCumulativeBreakevenData();
                this.Appraisal.CalculateLastCumulativeBreakevenDate();
                this.Appraisal.CalculateYear1GrossRent();
                this.Appraisal.CalculateYear1GrossRentResidential();
                this.Appraisal.CalculateYear1GrossRentCommercial();
            }
            catch (OverflowException)
            {
            }
            catch (Exception e)
            {
                Converter.WriteToLog(() => e.ToString());
                DebugOnlyBase.Break(e);
                if (Appraisal != null)
                {
                    // A failed run is logged and another LTCF calculation is requested on the
                    // appraisal.
                    Appraisal.TriggerLTCFCalculation();
                }
            }
        }
    }
}
