/*
 * Models a capital receipt cost item: the entered Amount is copied to InputValue and, when the
 * item applies to a valid unit, inflated to its year of receipt to give AmountReceived. GrossTotal
 * follows the inflated AmountReceived, while Total follows the uninflated InputValue. DependsOn
 * and Affects attributes link these methods to properties by their PropID numbers.
 */
using System.Reflection;
using DRABETRO.BL.Core;
using Interfaces;
using ProValLS.BusinessRules;

namespace ProValLS.BusinessRules
{
    public class cCapitalReceipt : cCostBase
    {
        #region Dependency Queue Nodes
        public QueueNode QueueNode_CalculateYearOfReceipt { get; set; }
        public QueueNode QueueNode_CalculateAmountReceived { get; set; }
        #endregion

        #region Constructors

        public cCapitalReceipt(ICalculator parent, int propID)
            : this(parent, null, propID)
        {
        }
        public cCapitalReceipt(ICalculator parent, PropertyInfo parentProperty, int propID)
            : base(parent, parentProperty, propID)
        {
        }

        #endregion

        #region Answers
        [PropID(5012)]
        public Answer<decimal?> AmountReceived { get; internal set; }

        [PropID(5008)]
        public Answer<decimal?> Amount { get; internal set; }
        #endregion

        public override string GetCacheID()
        {
            return typeof(cCapitalReceipt).FullName;
        }

        #region Dependency Methods
        [DependsOn(5008)]
        [DependsOn(5406)]
        [DependsOn(5413)]
        [DependsOn(5394)]
        [Affects(5012)]
        public void CalculateAmountReceived()
        {
            // If no unit in Appraisal.ValidUnits applies to AppliesTo, AmountReceived becomes
            // zero.
            bool valid = false;
            foreach (cUnitType unitType in Appraisal.ValidUnits)
                if (unitType.Applies(AppliesTo.GetValue()))
                {
                    valid = true;
                    break;
                }

            // This runs before any early return, so InputValue carries the raw Amount whether or
            // not the item applies.
            InputValue.SetValue(Amount.GetValue());

            if (valid)
            {
                decimal? inflationRate = InflationRate.GetValue();
                if (inflationRate != null)
                {
                    // A missing year counts as year 1, and values below 1 are raised to 1.
                    int yearOfReceipt = YearOfReceipt.GetValue() ?? 1;
                    if (yearOfReceipt < 1)
                    {
                        yearOfReceipt = 1;
                    }
                    // A year above MAX_LTCF_YEARS is read as a calendar year and turned into an
                    // offset from the long-term cashflow start year, e.g. start year S and value
                    // S+4 give 4.
                    if (yearOfReceipt > Helper.MAX_LTCF_YEARS)
                    {
                        yearOfReceipt -= Appraisal.LongTermCashflowStart.GetValue().Year;
                    }
                    // An offset still outside 0 to MAX_LTCF_YEARS gives a null result.
                    if (yearOfReceipt < 0 || yearOfReceipt > Helper.MAX_LTCF_YEARS)
                    {
                        AmountReceived.SetValue(null);
                        return;
                    }
                    // Year 1 and offset 0 inflate over 0 periods and year 3 over 2; a null Amount
                    // is inflated as 0.
                    AmountReceived.SetValue(cBusinessAppraisal.Inflate(Amount.GetValue() ?? 0, (decimal)inflationRate, (byte)System.Math.Max(0, yearOfReceipt - 1)));
                }
                else
                {
                    AmountReceived.SetValue(Amount.GetValue());
                    return;
                }
            }
            else
            {
                AmountReceived.SetValue(0M);
                return;
            }
        }

        [DependsOn(5012)]
        [Affects(5396)]
        public override void CalculateGrossTotal()
        {
            // GrossTotal takes the inflated amount, unlike Total below.
            GrossTotal.SetValue(AmountReceived.GetValue());
        }

        [DependsOn(5408)]
        [Affects(5409)]
        public override void CalculateTotal()
        {
            Total.SetValue(InputValue.GetValue());
        }

        #endregion

        /// <summary>
        /// Reading or writing UserInput reads or writes Amount.
        /// </summary>
        public override decimal? UserInput
        {
            get { return Amount.GetValue(); }
            set { Amount.SetValue(value); }
        }
    }
}
