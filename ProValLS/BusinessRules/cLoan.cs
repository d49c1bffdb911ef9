/*
 * A loan within an appraisal holds the user's answers (repayment method, term, rate table,
 * facility and LTV/LTC limits, cross-subsidy, milestone) and maintains a combined cashflow for the
 * units that draw on it. DependsOn attributes keyed by PropID numbers wire answers to
 * calculations. A repayment method change recomputes term visibility, a rate table change
 * refreshes APR, and most other inputs run LoanChanged. LoanChanged finds the business appraisal
 * two parents up (cLoans, then cBusinessAppraisal) and rebuilds the cashflow's loan info from the
 * appraisal's units. It then asks the appraisal to recalculate its long-term and combined
 * cashflows. The cashflow exists only while the appraisal's IsUsingProductType accepts this loan's
 * name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Media;
using System.Xml.Serialization;
using DRABETRO.BL.Core;
using Interfaces;
using ProValCashflow;
using Newtonsoft.Json;

namespace ProValLS.BusinessRules
{
    [PriorityQueue(PriorityQueues.HIGH)]
    public class cLoan : cProValBase, IHasCashflow, ILoan
    {

        #region private fields

        /// <summary>
        /// Backing store for the yearly rate table; CalculateLoanRates reads its year 1 entry into
        /// APR.
        /// </summary>
        private ToYears _LoanRates;
        /// <summary>
        /// Created lazily by the Cashflow getter or by InitialiseCashflow; the Cashflow setter
        /// disposes the previous instance before replacing it.
        /// </summary>
        private CombinedCashflow _Cashflow;

        public const string MINIMUMREPAYMENTMODEL_NONE      = "None";
        public const string MINIMUMREPAYMENTMODEL_LTV       = "Maintain LTV";
        public const string MINIMUMREPAYMENTMODEL_PERCENT   = "Sales % = Loan %";

        #endregion

        #region IDisposable overrides

        /// <summary>
        /// Do iDispose stuff first
        /// </summary>
        public override void Dispose()
        {
            // Tests the field rather than the property so that disposal never makes the lazy
            // getter build a cashflow only to dispose it.
            if (_Cashflow != null)
            {
                Cashflow.Dispose();
                Cashflow = null;
            }
            // The four sequence dictionaries are emptied and released before base disposal.
            if (ValueSequence != null)
            {
                ValueSequence.Clear();
                ValueSequence = null;
            }
            if (LoanToValueSequence != null)
            {
                LoanToValueSequence.Clear();
                LoanToValueSequence = null;
            }
            if (CostSequence != null)
            {
                CostSequence.Clear();
                CostSequence = null;
            }
            if (LoanToCostSequence != null)
            {
                LoanToCostSequence.Clear();
                LoanToCostSequence = null;
            }
            base.Dispose();
        }

        #endregion

        #region Constructor(s)

        public QueueNode QueueNode_CalculateIsTermVisible { get; set; }
        public QueueNode QueueNode_CalculateLoanRates { get; set; }
        public QueueNode QueueNode_LoanChanged { get; set; }


        public Dictionary<byte, decimal> ValueSequence { get; set; } // Store ValueSequence of Data That Comes From crM
        public Dictionary<byte, decimal> LoanToValueSequence { get; set; } // Store LoanToValueSequence of Data That Comes From crM
        public Dictionary<byte, decimal> CostSequence { get; set; } // Store costSequence of Data That Comes From crM
        public Dictionary<byte, decimal> LoanToCostSequence { get; set; } // Store LoanToCostSequence of Data That Comes From crM

        /// <summary>
        /// Only this constructor defaults the repayment method to interest only. The
        /// deserialisation constructor leaves it unset so the loaded value applies.
        /// </summary>
        public cLoan(ICalculator parent, int propID) : this(parent, null, propID)
        {
            RepaymentMethod.SetValue(LoanRepaymentMethods.InterestOnly);
        }

        // This constructor is what gets used by DESERIALISATION and CALCULATION
        public cLoan(ICalculator parent, PropertyInfo parentProperty, int propID) : base(parent, parentProperty, propID, null, null)
        {
            // Every instance starts with a fresh Guid as its key value (ID is marked KeyID).
            ID.SetValue(Guid.NewGuid());
        }


        /// <summary>
        /// Falls back to month 4 when the loan is not inside a cLoans collection; otherwise the
        /// owning appraisal decides.
        /// </summary>
        private int GetFinancialYearStartMonth()
        {
            int financialYearEnd = 4;

            if (ParentElement is cLoans)
            {
                cLoans c = ParentElement as cLoans;
                cBusinessAppraisal parentAppraisal = c.ParentElement as cBusinessAppraisal;
                financialYearEnd = parentAppraisal.GetFinancialYearStartMonth();
            }

            return financialYearEnd;
        }

        /// <summary>
        /// Called from finishDeserialisation (after all properties have been deserialised) and ChangePlDevelopment
        /// </summary>
        public override void AfterDeserialize()
        {
            base.AfterDeserialize();

            // IsTermVisible is not serialised (XmlIgnore/JsonIgnore), so it has to be recomputed
            // from the restored repayment method.
            CalculateIsTermVisible();
        }

        #endregion Constructor(s)

        #region Answers and Conclusions

        [PropID(6359), KeyID]
        public AnswerLight<Guid> ID { get; internal set; }

        [PropID(6360)]
        public Answer<string> Name { get; internal set; }

        [PropID(6376)]
        public Bindable<Brush> Colour { get; set; }

        [PropID(6361)]
        public Answer<LoanRepaymentMethods> RepaymentMethod { get; internal set; }

        [PropID(6363)]
        public Answer<int> Term { get; internal set; }

        [PropID(6362)]
        public Answer<decimal?> APR { get; internal set; }

        [PropID(6379)]
        public Answer<decimal?> InterestRateOnPositiveBalance { get; internal set; }

        [PropID(6378)]
        public Answer<decimal?> InterestRateOnSurpluses { get; internal set; }

        [PropID(6364)]
        public ToYears LoanRates
        {
            get { return _LoanRates; }
            internal set { _LoanRates = value; }
        }

        [PropID(6365)]
        public Answer<decimal?> MaximumFacility { get; internal set; }

        [PropID(6366)]
        public Answer<decimal?> MaximumLoanVal { get; internal set; }

        [PropID(6367)]
        public Answer<decimal?> MaximumLoanCost { get; internal set; }

        [PropID(6368)]
        public AnswerLight<int> Order { get; internal set; }

        [PropID(6369)]
        public Answer<bool> CrossSubsidy { get; internal set; }

        [PropID(6370)]
        public Answer<string> Milestone { get; internal set; }

        /// <summary>
        /// This and the visibility flags below are excluded from XML and JSON, so they are display
        /// state rebuilt by calculations rather than saved.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        [PropID(6844)]
        public AnswerLight<decimal> RowHeight { get; internal set; }
  
        /// <summary>
        /// The row and column controlling the Term (when the Loan is selected) should be visible,
        /// whereas the Maturity columns with visible instead and medium/long term loans that are selected.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        [PropID(6371)]

        public AnswerLight<bool> IsTermVisible { get; internal set; }

        [XmlIgnore]
        [JsonIgnore]
        [PropID(6372)]
        public AnswerLight<bool> IsDeleteVisible { get; internal set; }

        [XmlIgnore]
        [JsonIgnore]
        [PropID(6373)]
        public AnswerLight<bool> IsVisible { get; internal set; }

        [XmlIgnore]
        [JsonIgnore]
        [PropID(6374)]
        public AnswerLight<bool> IsReadOnly { get; internal set; }


        [XmlIgnore]
        [JsonIgnore]
        [PropID(6380)]
        public CombinedCashflow Cashflow
        {
            get
            {
                // While disposing, the getter returns null so it cannot recreate a cashflow.
                if (IsDisposing)
                {
                    return null;
                }

                // Lazy creation happens only under a cLoans parent whose appraisal uses this
                // product type; in every other case callers get null and must handle it.
                if (_Cashflow is null && ParentElement is cLoans cL)
                {
                    cBusinessAppraisal ba = cL.ParentElement as cBusinessAppraisal;

                    if (ba.IsUsingProductType(Name))
                    {
                        _Cashflow = new CombinedCashflow(GetFinancialYearStartMonth(), false);
                        _Cashflow.FirstHandover = ba.FirstHandoverDate;
                        _Cashflow.DevelopmentCostsOccurAtStartOfMonth = ba.DevelopmentCostsOccurAtStartOfMonth;
                    }
                }
                return _Cashflow;
            }
            internal set
            {
                // Assigning null or a new cashflow disposes the old one, so an instance must not
                // be used after it has been replaced.
                if (_Cashflow != null)
                {
                    _Cashflow.Dispose();
                }
                _Cashflow = value;
            }
        }

        // A convenience method for use with the visualisation
        public Brush Background
        {
            // Colour is a Bindable<Brush> and converts to Brush here.
            get { return Colour; }
        }

        /// <summary>
        /// Null-propagating chain: the result is null when the loan has no cLoans parent, the
        /// parent has no appraisal, or the appraisal has no development cashflow.
        /// </summary>
        public DateTime? GetCashflowDate(string cashflowEvent) => ((ParentElement as cLoans)?.ParentElement as cBusinessAppraisal)?.DevCashflow?.GetCashflowDate(cashflowEvent);



        /// <summary>
        /// The method as selected by the user is used to establish the behaviour of the loan.
        /// </summary>
        [PropID(6377)]
        public Answer<MinRepaymentMethods> MinimumRepaymentModel { get; internal set; }


        #endregion Answers and Conclusions

        #region Calculations

        /// <summary>
        /// Determines whether the Term should be displayed.
        /// For maturity loans, shows Maturity instead.
        /// </summary>
        [DependsOn(6361)]
        public void CalculateIsTermVisible()
        {
            // Interest-only, repay-at-completion and retain-block loans never show a term.
            // Maturity loans show it only when the configuration hides the maturity column.
            // Annuity, DMSTerm and any other value always show it.
            switch (RepaymentMethod.GetValue())
            {
                case LoanRepaymentMethods.InterestOnly:
                case LoanRepaymentMethods.RepayAtCompletion:
                case LoanRepaymentMethods.RetainBlock:
                    IsTermVisible.SetValue(false);
                    break;
                case LoanRepaymentMethods.Maturity:
                    IsTermVisible.SetValue(!cAppraisalSharedProperies.Configuration.ShowMaturityLoan);
                    break;
                case LoanRepaymentMethods.Annuity:
                case LoanRepaymentMethods.DMSTerm:
                default:
                    IsTermVisible.SetValue(true);
                    break;
            }
        }

        [DependsOn(6364)]
        [DependsOn(6364, 6383)]
        [DependsOn(6364, 6384)]
        public void CalculateLoanRates()
        {
            // APR mirrors the year 1 rate; a missing rate table makes APR null.
            APR.SetValue(LoanRates?.GetValueForYear(1));
            APR.Value.RaiseChangedEvent();
        }



        /// <summary>
        /// The paired DependsOn entries on 6364 react to changes inside the rate table as well as
        /// replacement of the table itself.
        /// </summary>
        [DependsOn(6361)]
        [DependsOn(6360)]
        [DependsOn(6363)]
        [DependsOn(6365)]
        [DependsOn(6366)]
        [DependsOn(6364)]
        [DependsOn(6364, 6383)]
        [DependsOn(6364, 6384)]
        [DependsOn(6370)]
        [DependsOn(6369)]
        [DependsOn(6378)]
        [DependsOn(6367)]
        public void LoanChanged()
        {
            // A loan outside a cLoans/cBusinessAppraisal chain changes nothing.
            cBusinessAppraisal ba = (ParentElement as cLoans)?.ParentElement as cBusinessAppraisal;
            if (ba is null)
            {
                return;
            }
            // Loan info must be pushed into the cashflow before the appraisal recalculates,
            // otherwise the recalculation would read stale loan settings.
            InitialiseCashflow(ba);
            ba.TriggerLTCFCalculation();
            ba.TriggerCombinedCashflowCalculation();
        }

        public void InitialiseCashflow(cBusinessAppraisal appraisal)
        {
            // When the product type is not in use, the setter disposes any existing cashflow.
            if (!appraisal.IsUsingProductType(Name))
	        {
		        Cashflow = null;
		        return;
	        }
            if (Cashflow is null)
            {
                Cashflow = new CombinedCashflow(GetFinancialYearStartMonth(), false)
                {
                    FirstHandover = appraisal.FirstHandoverDate,
                    DevelopmentCostsOccurAtStartOfMonth = appraisal.DevelopmentCostsOccurAtStartOfMonth
                };
            }
	        // Locks the cashflow instance so that the title, years and loan info are updated
	        // together against other code holding the same lock.
	        lock (Cashflow)
            {
                Cashflow.Title = Name;

                // build the cashflow years
                if (Cashflow.Count < Helper.MAX_LTCF_YEARS)
                {
                    // Tops the cashflow up to MAX_LTCF_YEARS; existing years are kept, and each
                    // added year's date is one year after the previous added year's date. The
                    // first added year uses the cashflow start date, or today when that is unset.
                    DateTime date = appraisal.CashflowStartDate.GetValue() ?? DateTime.Today;
                    for (int y = Cashflow.Count; y < Helper.MAX_LTCF_YEARS; y++)
                    {
                        Cashflow.Add(CashflowYear.New(Cashflow, date));
                        date = date.AddYears(1);
                    }
                }

                // get the remaining information
                int monthOffsetDueToMilestone = appraisal.GetYear1MonthsOffsetForMilestone(this);
                // This is a deferred query, so it is re-evaluated by each of the aggregates below.
                IEnumerable<cUnitType> usingUnits = appraisal.ValidUnits.Where(unit => unit.LongTermLoanSource == this);
                // True when no using unit has less than 100% sold at outset, which includes the
                // case of no using units at all.
                Cashflow.Is100PercentSales = !(usingUnits.Any(unit => unit.SalesPercentAtOutset < 1M));
                int unitCount = usingUnits.Sum(unit => unit.SafeUnits);
                decimal marketValue = usingUnits.Sum(unit => unit.SafeUnits * unit.MarketValue.GetValue().GetValueOrDefault());
                decimal initialSalesValue = usingUnits.Sum(unit => unit.SafeUnits * unit.Month1Sales);
                decimal initialLoan = usingUnits.Sum(unit => unit.SafeUnits * unit.AllocatedOpeningLoanIncSales);
                // Unit-weighted average unsold equity. For example, 2 units at 0.5 and 3 at 0.25
                // give (1 + 0.75) / 5 = 0.35. A null result from Divide becomes 0.
                decimal initialUnsoldEquity = Converter.Divide(usingUnits.Sum(unit => unit.SafeUnits * unit.UnsoldEquityShare.GetValue()), unitCount).GetValueOrDefault();

                // For example, a market value of 1,000,000 with 250,000 of month-1 sales gives an
                // InitialValue of 750,000.
                LoanInfo myLoan = new LoanInfo()
                {
                    RepaymentMethod = RepaymentMethod,
                    MarketValue = marketValue,
                    InitialEquityPercent = initialUnsoldEquity,
                    InitialValue = marketValue - initialSalesValue, // this will be adjusted to the "minimum value" on ANY INPUT CHANGES by the cashflow calc.
                    MinRepaymentModel = MinimumRepaymentModel,
                    InitialLoan = initialLoan,
                };

                // The term is stored in years and passed as months; for example, 25 years becomes
                // 300.
                Cashflow.SetLoanInfo(myLoan, monthOffsetDueToMilestone, Term.GetValue() * 12);
                Cashflow.AllowCrossSubsidy = CrossSubsidy;
            }
        }

        #endregion Calculations

        #region Serialisation etc

        /// <summary>
        /// The cashflow is written with the loan only while the static flag is on; a null cashflow
        /// writes nothing.
        /// </summary>
        protected override void Serialize_AddMoreAttributes(DRABETRO_XmlWriter writer)
        {
            base.Serialize_AddMoreAttributes(writer);
            if (SerializeCashflows)
            {
                Cashflow?.Serialize(writer);
            }
        }

        // Some cashflow things are deferred, to be constructed after first deserialisation of NetCashflow, Facility, etc {ProVal 8.0.1 bug fix}
        public override void saxFinishDeferredSerialisation()
        {
            // Once deferred items such as the cashflow are loaded, LoanChanged rebuilds the loan
            // info and triggers the appraisal recalculation.
            base.saxFinishDeferredSerialisation();
            LoanChanged();
        }

        // Can be set to false to skip cashflow serialisation, for testing speed
        public static bool SerializeCashflows = true;

        #endregion Serialisation etc   

        /// <summary>
        /// Determines if use of this loan allows overpayment.
        /// </summary>
        public static bool CanOverpay(LoanRepaymentMethods method)
        {
            // Annuity, maturity and DMSTerm loans cannot be overpaid. Interest-only,
            // repay-at-completion and retain-block loans can. Any other value throws rather than
            // guessing.
            switch (method)
            {
                case LoanRepaymentMethods.Annuity:
                case LoanRepaymentMethods.Maturity:
                case LoanRepaymentMethods.DMSTerm:
                    return false;

                case LoanRepaymentMethods.InterestOnly:
                case LoanRepaymentMethods.RepayAtCompletion:
                case LoanRepaymentMethods.RetainBlock:
                    return true;

                default:
                    throw new ArgumentException($"Do not know whether {method} can be overpaid");
            }
        }

        /// <summary>
        /// Name converts from Answer&lt;string&gt; to string here; the interface getters below rely
        /// on the same conversions from their answer types.
        /// </summary>
        public override string ToString() => Name;
      
        /// <summary>
        /// Gets the repayment method; i.e. how the loan is repaid.
        /// </summary>
        public LoanRepaymentMethods GetRepaymentMethod() => RepaymentMethod;

        /// <summary>
        /// Gets the maximum facility of the loan.
        /// </summary>
        public decimal? GetMaximumfacility() => MaximumFacility;

        /// <summary>
        /// Gets the maximum LTV of the loan.
        /// </summary>
        public decimal? GetMaximumLTV() => MaximumLoanVal;

        /// <summary>
        /// Gets the maximum LTC of the loan.
        /// </summary>
        public decimal? GetMaximumLTC() => MaximumLoanCost;

        /// <summary>
        /// Gets the term (in years) of the loan.
        /// </summary>
        public int GetTerm() => Term;

        public MinRepaymentMethods GetMinimumRepaymentModel() => MinimumRepaymentModel;

    }
}
