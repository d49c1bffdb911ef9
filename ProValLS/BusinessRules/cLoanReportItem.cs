/*
 * Holds one row of the loan report: a link to a loan plus the computed summary figures, each an
 * Answer tagged with a PropID that cLoanReport watches. It must be created with a cLoanReport as
 * parent, otherwise initialisation throws. Whenever Loan changes, LoanChanged copies the loan's
 * name into LoanName.
 */
using LandscapeHelper;
using Newtonsoft.Json;
using DRABETRO.BL.Core;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml.Serialization;

namespace ProValLS.BusinessRules
{
    public class cLoanReportItem : cProValBase
    {
        /// <summary>
        /// Parent report, set in PrepareInitialisation and cleared on Dispose.
        /// </summary>
        private cLoanReport LoanReport;
        public QueueNode QueueNode_LoanChanged { get; set; }

        public cLoanReportItem(ICalculator parent, int propID)
          : this(parent, (PropertyInfo)null, propID)
        {
        }

        public cLoanReportItem(ICalculator parent, PropertyInfo parentProperty, int propID)
          : base(parent, parentProperty, propID, (CalculationWorker)null, (Dictionary<int, object>)null)
        {
        }

        /// <summary>
        /// Unlike cLoanReport, a wrong parent type throws here rather than only logging.
        /// </summary>
        protected override void PrepareInitialisation(ICalculator parent)
        {
            this.LoanReport = parent as cLoanReport;
            if (this.LoanReport == null)
                throw new ArgumentException("I expected \"parent\" to be a cLoanReport.");
        }

        /// <summary>
        /// Kept out of XML and JSON; a change to this property runs LoanChanged and the report's
        /// ItemChanged.
        /// </summary>
        [CrossLinkPointer]
        [XmlIgnore]
        [JsonIgnore]
        [PropID(6574)]
        public cLoan Loan { get; set; }

        [PropID(6576)]
        public Answer<string> LoanName { get; internal set; }

        [PropID(6575)]
        public Answer<int?> LoanRepaidByYear { get; internal set; }

        /// <summary>
        /// Three-section format set by cLoanReport; its zero section is the label shown when
        /// LoanRepaidByYear is 0.
        /// </summary>
        [PropID(6577)]
        public Answer<string> LoanRepaymentYearFormat { get; internal set; }

        [PropID(6578)]
        public Answer<Decimal?> PeakLoanAmount { get; internal set; }

        [PropID(6579)]
        public Answer<int?> PeakLoanAmountOccursInYear { get; internal set; }

        [PropID(6580)]
        public Answer<Decimal?> PeakLoanAsPercentageOfMaximumFacility { get; internal set; }

        [PropID(6581)]
        public Answer<Decimal?> MaximumLoanToValueRatio { get; internal set; }

        [PropID(6582)]
        public Answer<int?> MaximumLoanToValueRatioOccursInYear { get; internal set; }

        [PropID(6583)]
        public Answer<Decimal?> MaximumLoanToValueRatioExcessOverLendersMaximum { get; internal set; }

        [PropID(6584)]
        public Answer<Decimal?> MaximumLoanToCostRatio { get; internal set; }

        [PropID(6585)]
        public Answer<int?> MaximumLoanToCostRatioOccursInYear { get; internal set; }

        [PropID(6586)]
        public Answer<Decimal?> MaximumLoanToCostRatioExcessOverLendersMaximum { get; internal set; }

        [PropID(6587)]
        public Answer<Decimal?> GrantTotal { get; internal set; }

        /// <summary>
        /// Base is disposed before the loan and report references are cleared.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            this.Loan = (cLoan)null;
            this.LoanReport = (cLoanReport)null;
        }

        /// <summary>
        /// A null Loan clears LoanName, so the name stays in step with the loan; cLoanReport also
        /// matches rows by this name.
        /// </summary>
        [DependsOn(new int[] { 6574 })]
        public void LoanChanged()
        {
            if (this.Loan != null)
                this.LoanName.SetValue(this.Loan.Name.GetValue());
            else
                this.LoanName.SetValue((string)null);
        }
    }
}
