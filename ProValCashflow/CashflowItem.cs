/*
 * Holds one period of a cashflow as a set of decimal figures and works out its totals. Each figure
 * raises PropertyChanged only when its value changes. CalculateTotals first builds the
 * pre-interest totals from the cost, subsidy, sales and rent lines. It then adds interest, lets a
 * subclass size the loan repayment through CalculateLoanRepayment, and rolls the development and
 * long-term balances forward. SumFrom and Summarise build a quarter or year by summing other
 * periods through reflection over the writable decimal properties. The ILTCFItem accessors present
 * the owed balances as positive amounts and map long-term cashflow terms onto these properties.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Interfaces;
using DRABETRO.BL.Core;

namespace ProValCashflow
{
    /// <summary>
    /// One period of a combined cashflow (a month, or a quarter/year made of months). Costs, allowances and
    /// the development/long-term balances are negative when money goes out or is owed; receipts are positive.
    /// </summary>
    public abstract class CashflowItem : INotifyPropertyChanged, IDisposable, ILTCFItem
    {
        /// <summary>
        /// Raised with the property's name by Set, by OnChange and by the setters that check for a
        /// change themselves.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Public, so other code can raise a notification for a value it knows has changed.
        /// </summary>
        public void OnChange(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Writes the field and notifies only when the value differs, so setting the same figure
        /// again raises nothing; CallerMemberName supplies the calling property's name.
        /// </summary>
        protected void Set(ref decimal field, decimal value, [CallerMemberName] string propertyName = null)
        {
            if (field != value)
            {
                field = value;
                OnChange(propertyName);
            }
        }

        /// <summary>
        /// Each subclass defines what the index selects.
        /// </summary>
        public abstract CashflowItem this[int index] { get; }

        /// <summary>The period before this one (months are linked by their cashflow).</summary>
        public CashflowItem Previous { get; set; }

        DateTime date;
        public DateTime Date
        {
            get { return date; }
            set
            {
                // A change of date goes through the virtual OnDateChanged, so a subclass can react
                // to it; setting the same date again does nothing.
                if (date != value)
                {
                    date = value;
                    OnDateChanged();
                }
            }
        }

        /// <summary>
        /// The base version only raises the Date notification; an override that still wants that
        /// notification must call it.
        /// </summary>
        public virtual void OnDateChanged()
        {
            OnChange("Date");
        }

        string title, longTitle;
        /// <summary>
        /// Unlike the decimal figures, both titles notify on every set, even when the text is
        /// unchanged.
        /// </summary>
        public string Title { get { return title; } set { title = value; OnChange("Title"); } }
        public string LongTitle { get { return longTitle; } set { longTitle = value; OnChange("LongTitle"); } }

        #region Cost and subsidy lines (one value for each line of the cashflow's settings)
        public readonly object SubsidyValuesLock = new object();
        /// <summary>
        /// Each collection holds one value per line. CalculateMidMonthTotals sums each collection
        /// into one figure, and SumFrom adds them up line by line across periods.
        /// </summary>
        public MTObservableCollection<CombinedCashflowItemSettings<decimal>> SubsidyValues { get; } = new MTObservableCollection<CombinedCashflowItemSettings<decimal>>();
        public MTObservableCollection<CombinedCashflowItemSettings<decimal>> AcquisitionValues { get; } = new MTObservableCollection<CombinedCashflowItemSettings<decimal>>();
        public MTObservableCollection<CombinedCashflowItemSettings<decimal>> WorksValues { get; } = new MTObservableCollection<CombinedCashflowItemSettings<decimal>>();
        public MTObservableCollection<CombinedCashflowItemSettings<decimal>> FeesValues { get; } = new MTObservableCollection<CombinedCashflowItemSettings<decimal>>();
        public MTObservableCollection<CombinedCashflowItemSettings<decimal>> OtherCostsValues { get; } = new MTObservableCollection<CombinedCashflowItemSettings<decimal>>();
        #endregion

        #region Capital
        decimal capital, subsidy, sales, initialSale, staircasing, setAside, groundRentSales, acquisition, works, fees, otherCosts, otherReceipts;
        public decimal Capital { get { return capital; } set { Set(ref capital, value); } }
        public decimal Subsidy { get { return subsidy; } set { Set(ref subsidy, value); } }
        public decimal Sales { get { return sales; } set { Set(ref sales, value); } }
        public decimal InitialSale { get { return initialSale; } set { Set(ref initialSale, value); } }
        public decimal Staircasing { get { return staircasing; } set { Set(ref staircasing, value); } }
        public decimal SetAside { get { return setAside; } set { Set(ref setAside, value); } }
        public decimal GroundRentSales { get { return groundRentSales; } set { Set(ref groundRentSales, value); } }
        public decimal Acquisition { get { return acquisition; } set { Set(ref acquisition, value); } }
        public decimal Works { get { return works; } set { Set(ref works, value); } }
        public decimal Fees { get { return fees; } set { Set(ref fees, value); } }
        public decimal OtherCosts { get { return otherCosts; } set { Set(ref otherCosts, value); } }
        public decimal OtherReceipts { get { return otherReceipts; } set { Set(ref otherReceipts, value); } }
        #endregion

        #region Revenue
        decimal revenue, rent, grossResidentialRent, grossCommercialRent, serviceCharge, groundRent, otherIncome;
        decimal allowances, management, maintenance, managingAgent, reinstatement, otherAllowance, majorRepairs, serviceCost, voids;
        public decimal Revenue { get { return revenue; } set { Set(ref revenue, value); } }
        public decimal Rent { get { return rent; } set { Set(ref rent, value); } }
        public decimal GrossResidentialRent { get { return grossResidentialRent; } set { Set(ref grossResidentialRent, value); } }
        public decimal GrossCommercialRent { get { return grossCommercialRent; } set { Set(ref grossCommercialRent, value); } }
        public decimal ServiceCharge { get { return serviceCharge; } set { Set(ref serviceCharge, value); } }
        public decimal GroundRent { get { return groundRent; } set { Set(ref groundRent, value); } }
        public decimal OtherIncome { get { return otherIncome; } set { Set(ref otherIncome, value); } }
        public decimal Allowances { get { return allowances; } set { Set(ref allowances, value); } }
        public decimal Management { get { return management; } set { Set(ref management, value); } }
        public decimal Maintenance { get { return maintenance; } set { Set(ref maintenance, value); } }
        public decimal ManagingAgent { get { return managingAgent; } set { Set(ref managingAgent, value); } }
        public decimal Reinstatement { get { return reinstatement; } set { Set(ref reinstatement, value); } }
        public decimal OtherAllowance { get { return otherAllowance; } set { Set(ref otherAllowance, value); } }
        public decimal MajorRepairs { get { return majorRepairs; } set { Set(ref majorRepairs, value); } }
        public decimal ServiceCost { get { return serviceCost; } set { Set(ref serviceCost, value); } }
        public decimal Voids { get { return voids; } set { Set(ref voids, value); } }
        #endregion

        #region Interest, loan and balances
        decimal interest, loanInterest, developmentInterest, longTermInterest, netRent, rentReceiptsAndInterest, crossSubsidy, loanRepayment, handovers;
        decimal capitalRevenueXSubsidy, capitalRevenueXSubsidyLoan, cumulativePostDevCF, openingCumulativePostDevCF, cumulativeCashflow, openingCumulativeCashflow;
        decimal openingLongTermBalance, closingLongTermBalance, openingDevelopmentBalance, closingDevelopmentBalance;
        decimal cashflowBeforeInterest, cashflowIncInterest, maximumPayable, minimumLoanRepayment, minimumSalesRepayment, availableLoanRepayment, surplus, deficit;
        decimal? interestCover;
        public decimal Interest { get { return interest; } set { Set(ref interest, value); } }
        public decimal LoanInterest { get { return loanInterest; } set { Set(ref loanInterest, value); } }
        public decimal DevelopmentInterest { get { return developmentInterest; } set { Set(ref developmentInterest, value); } }
        public decimal LongTermInterest { get { return longTermInterest; } set { Set(ref longTermInterest, value); } }
        public decimal NetRent { get { return netRent; } set { Set(ref netRent, value); } }
        public decimal RentReceiptsAndInterest { get { return rentReceiptsAndInterest; } set { Set(ref rentReceiptsAndInterest, value); } }
        public decimal? InterestCover { get { return interestCover; } set { if (interestCover != value) { interestCover = value; OnChange("InterestCover"); } } }
        public decimal CrossSubsidy { get { return crossSubsidy; } set { Set(ref crossSubsidy, value); } }
        public decimal LoanRepayment { get { return loanRepayment; } set { Set(ref loanRepayment, value); } }
        public decimal Handovers { get { return handovers; } set { Set(ref handovers, value); } }
        public decimal CapitalRevenueXSubsidy { get { return capitalRevenueXSubsidy; } set { Set(ref capitalRevenueXSubsidy, value); } }
        public decimal CapitalRevenueXSubsidyLoan { get { return capitalRevenueXSubsidyLoan; } set { Set(ref capitalRevenueXSubsidyLoan, value); } }
        public decimal CumulativePostDevCF { get { return cumulativePostDevCF; } set { Set(ref cumulativePostDevCF, value); } }
        public decimal OpeningCumulativePostDevCF { get { return openingCumulativePostDevCF; } set { Set(ref openingCumulativePostDevCF, value); } }
        public decimal CumulativeCashflow { get { return cumulativeCashflow; } set { Set(ref cumulativeCashflow, value); } }
        public decimal OpeningCumulativeCashflow { get { return openingCumulativeCashflow; } set { Set(ref openingCumulativeCashflow, value); } }
        public decimal OpeningLongTermBalance { get { return openingLongTermBalance; } set { Set(ref openingLongTermBalance, value); } }
        public decimal ClosingLongTermBalance { get { return closingLongTermBalance; } set { Set(ref closingLongTermBalance, value); } }
        public decimal OpeningDevelopmentBalance { get { return openingDevelopmentBalance; } set { Set(ref openingDevelopmentBalance, value); } }
        public decimal ClosingDevelopmentBalance { get { return closingDevelopmentBalance; } set { Set(ref closingDevelopmentBalance, value); } }
        public decimal CashflowBeforeInterest { get { return cashflowBeforeInterest; } set { Set(ref cashflowBeforeInterest, value); } }
        public decimal CashflowIncInterest { get { return cashflowIncInterest; } set { Set(ref cashflowIncInterest, value); } }
        public decimal MaximumPayable { get { return maximumPayable; } set { Set(ref maximumPayable, value); } }
        public decimal MinimumLoanRepayment { get { return minimumLoanRepayment; } set { Set(ref minimumLoanRepayment, value); } }
        public decimal MinimumSalesRepayment { get { return minimumSalesRepayment; } set { Set(ref minimumSalesRepayment, value); } }
        public decimal AvailableLoanRepayment { get { return availableLoanRepayment; } set { Set(ref availableLoanRepayment, value); } }
        public decimal Surplus { get { return surplus; } set { Set(ref surplus, value); } }
        public decimal Deficit { get { return deficit; } set { Set(ref deficit, value); } }
        /// <summary>
        /// PRA raises no notification. Being a writable decimal, it is still summed by SumFrom and
        /// written by SerializeBody.
        /// </summary>
        public decimal PRA { get; set; }

        /// <summary>The repayment the loan asks for: what its terms ask for and what the sales free.</summary>
        public decimal MinimumRepayment => MinimumLoanRepayment + MinimumSalesRepayment;

        /// <summary>What is owed at the start of the period (development and long-term balances; negative when owed).</summary>
        public decimal OpeningLoan => OpeningDevelopmentBalance + OpeningLongTermBalance;

        /// <summary>
        /// Uses the same sign as OpeningLoan, so a debt gives a negative value.
        /// </summary>
        public decimal ClosingLoan => ClosingDevelopmentBalance + ClosingLongTermBalance;
        #endregion

        #region Calculations
        /// <summary>
        /// The base version computes nothing. CalculateEndOfMonthTotals reads DevelopmentInterest
        /// and LongTermInterest, so these must be set before it runs.
        /// </summary>
        public virtual void CalculateInterest()
        {
        }

        /// <summary>
        /// The mid-month totals must come first, because the end-of-month step reads Subsidy, the
        /// costs, Sales and NetRent. No first handover is passed here, so every period is treated
        /// as after the development.
        /// </summary>
        public virtual void CalculateTotals()
        {
            CalculateMidMonthTotals();
            CalculateEndOfMonthTotals();
        }

        /// <summary>
        /// The totals that stand before interest: the cost and subsidy lines, sales, capital, rent and allowances.
        /// </summary>
        public void CalculateMidMonthTotals()
        {
            // An empty collection sums to 0.
            Subsidy = SubsidyValues.Sum(v => v.Value);
            Acquisition = AcquisitionValues.Sum(v => v.Value);
            Works = WorksValues.Sum(v => v.Value);
            Fees = FeesValues.Sum(v => v.Value);
            OtherCosts = OtherCostsValues.Sum(v => v.Value);

            // set aside receipts are held back from the sales (as in the long term cashflow's receipts)
            Sales = InitialSale + Staircasing + GroundRentSales - SetAside;
            // Costs are negative and receipts positive, so Capital is the net capital flow. For
            // example, subsidy 50, costs of -200 and sales of 115 give -35 (with no other
            // receipts).
            Capital = Subsidy + Acquisition + Works + Fees + OtherCosts + Sales + OtherReceipts;

            Rent = GrossResidentialRent + GrossCommercialRent + ServiceCharge + GroundRent + OtherIncome;
            // Allowances are negative, so Revenue is the rent net of them, and NetRent copies it.
            Allowances = Management + Maintenance + ManagingAgent + Reinstatement + OtherAllowance + MajorRepairs + ServiceCost + Voids;
            Revenue = Rent + Allowances;
            NetRent = Revenue;

            // Takes the subsidy back out. In the example above, with Revenue 30, this gives -35 +
            // 30 - 50 = -55.
            CapitalRevenueXSubsidy = Capital + Revenue - Subsidy;
        }

        /// <summary>
        /// Set by CalculateEndOfMonthTotals and read later by GetReceipts, so receipts, income and
        /// cashflow depend on the flag from the last end-of-month calculation (false until one is
        /// given a handover date).
        /// </summary>
        bool developmentPeriod;

        /// <summary>
        /// The totals after interest: the loan repayment, the closing balances, surplus/deficit and the interest cover.
        /// Before <paramref name="firstHandover"/> (the development) the costs stay on the development balance;
        /// from then on the period's income goes to the long-term balance.
        /// </summary>
        public void CalculateEndOfMonthTotals(DateTime? firstHandover = null)
        {
            // Interest is signed: a charge is negative and interest earned on a positive long-term
            // balance is positive.
            Interest = DevelopmentInterest + LongTermInterest;
            // Only charged long-term interest counts as loan interest. For example, development
            // interest of -10 with long-term interest of +4 gives Interest -6 and LoanInterest
            // -10; with -4 it gives -14.
            LoanInterest = DevelopmentInterest + Math.Min(0, LongTermInterest);
            // Set before CalculateLoanRepayment runs, so an override that calls GetReceipts or
            // GetTotalIncome sees the right treatment of other receipts.
            developmentPeriod = firstHandover.HasValue && Date < firstHandover.Value;

            // the loan takes what is available of the income, up to what is owed
            CalculateLoanRepayment();
            // Negative availability becomes 0, and MaximumPayable is applied last, so it caps the
            // result. For example, 500 available against a maximum of 300 gives 300; -20 available
            // gives 0 when the maximum is not negative.
            LoanRepayment = Math.Min(MaximumPayable, Math.Max(0, AvailableLoanRepayment));

            // the development balance holds the costs, subsidy and adjustments until they are handed over to the long term
            decimal developmentFlows = Subsidy + Acquisition + Works + Fees + OtherCosts + (developmentPeriod ? OtherReceipts : 0);
            // Handovers are added here and subtracted from the long-term balance. A handover of
            // 1000 raises the development balance by 1000 and lowers the long-term one by 1000,
            // which leaves ClosingLoan unchanged.
            ClosingDevelopmentBalance = OpeningDevelopmentBalance + developmentFlows + Handovers + DevelopmentInterest;
            // The repayment is positive and the debt negative, so a repayment moves the long-term
            // balance towards zero.
            ClosingLongTermBalance = OpeningLongTermBalance - Handovers + LongTermInterest + LoanRepayment;

            // what is left of the income once the loan is repaid
            CashflowIncInterest = GetCashflow();
            // Removes only the interest earned on a positive balance; interest that is charged is
            // not part of the income.
            CashflowBeforeInterest = CashflowIncInterest - GetInterestOnBalance();
            CapitalRevenueXSubsidyLoan = CapitalRevenueXSubsidy + LoanInterest;
            // LongTermInterest is added with its sign, so charged interest lowers this figure and
            // earned interest raises it.
            RentReceiptsAndInterest = NetRent + GetReceipts() + LongTermInterest;

            // Exactly one of the two is non-zero. For example, a cashflow of -40 gives surplus 0
            // and deficit 40; a cashflow of 25 gives 25 and 0.
            Surplus = Math.Max(CashflowIncInterest, 0);
            Deficit = -Math.Min(CashflowIncInterest, 0);
            CalculateInterestCover();
        }

        /// <summary>
        /// The base version leaves AvailableLoanRepayment and MaximumPayable at whatever values
        /// they already hold.
        /// </summary>
        public virtual void CalculateLoanRepayment()
        {
        }

        public virtual LoanRepaymentMethods? GetThisMonthsRepaymentStrategy()
        {
            // The base period has no strategy of its own, so it returns null.
            return null;
        }

        /// <summary>
        /// The base period returns 0, and its setter below ignores the value, so Summarise has no
        /// effect on annuities unless a subclass overrides both.
        /// </summary>
        public virtual decimal GetAnnuityPayment()
        {
            return 0;
        }

        public virtual void SetAnnuityPayment(decimal value)
        {
        }

        public void CalculateInterestCover()
        {
            // The initial sale is excluded from the income that covers the interest.
            decimal balance = NetRent + (GetReceipts() - InitialSale);
            // LoanInterest is negative when charged, so interestDue is positive when there is
            // interest to pay.
            decimal interestDue = -LoanInterest;
            if (interestDue <= 0)
            {
                // With no interest due, a positive balance counts as unlimited cover and anything
                // else as no cover figure at all.
                InterestCover = balance > 0 ? decimal.MaxValue : (decimal?)null;
            }
            else
            {
                // For example, net rent of 300 with no other receipts and LoanInterest of -100
                // gives cover of 3.
                InterestCover = balance / interestDue;
            }
        }

        public void CalculateMaximumLoan()
        {
            // Loans are negative, so each is negated to the amount owed. For example, an opening
            // loan of -500 and a closing loan of -700 give 700.
            MaximumLoan = Math.Max(-OpeningLoan, -ClosingLoan);
        }
        #endregion

        #region Long term cashflow values (ILTCFItem of the years)
        public decimal MaximumLoan { get; set; }

        /// <summary>The year of a long term cashflow (1 for the first), for the summary years.</summary>
        public byte Year { get; set; }
        /// <summary>
        /// The ILTCFItem accessors below read and write the properties above; a setter's change
        /// notification still fires through Set.
        /// </summary>
        public byte GetYear() => Year;
        public void SetYear(byte value) { Year = value; }
        public decimal GetPRA() => PRA;
        public void SetPRA(decimal value) { PRA = value; }

        public decimal GetNetRent() => NetRent;
        public decimal GetNetRentReceiptsAndInterest() => RentReceiptsAndInterest;
        public decimal GetGrossIncome() => Rent;
        public DateTime? GetCashflowYear() => Date;
        /// <summary>
        /// Negated so the long term cashflow sees what is owed as a positive amount.
        /// </summary>
        public decimal GetOpeningLoan() => -OpeningLoan;
        /// <summary>
        /// The whole change goes onto the long-term balance and the development balance is kept.
        /// For example, a value of 800 with a development balance of -300 sets the long-term
        /// balance to -500, so GetOpeningLoan returns 800.
        /// </summary>
        public void SetOpeningLoan(decimal value) { OpeningLongTermBalance = -value - OpeningDevelopmentBalance; }
        public decimal GetHandoverFromDevCashflow() => Handovers;
        public decimal GetDeficit() => Deficit;
        public void SetDeficit(decimal value) { Deficit = value; }
        public decimal GetSurplus() => Surplus;
        public void SetSurplus(decimal value) { Surplus = value; }
        public decimal GetLongTermInterest() => LongTermInterest;
        public void SetLongTermInterest(decimal value) { LongTermInterest = value; }
        public decimal GetOtherCapitalReceipts() => OtherReceipts;
        public void SetOtherCapitalReceipts(decimal value) { OtherReceipts = value; }
        public decimal GetSalesReceipts() => InitialSale;
        public void SetSalesReceipts(decimal value) { InitialSale = value; }
        public decimal GetStaircasingReceipts() => Staircasing;
        public void SetStaircasingReceipts(decimal value) { Staircasing = value; }
        public decimal GetGroundRentSalesReceipts() => GroundRentSales;
        public decimal GetSetAsideReceipts() => SetAside;
        public void SetSetAsideReceipts(decimal value) { SetAside = value; }
        /// <summary>
        /// Removes the interest charged from the repayment. For example, a repayment of 500 with
        /// LoanInterest of -120 gives 380, and SetCapitalLoanRepayment(380) gives back 500.
        /// </summary>
        public decimal GetCapitalLoanRepayment() => LoanRepayment - Math.Max(0, -LoanInterest);
        public void SetCapitalLoanRepayment(decimal value) { LoanRepayment = value + Math.Max(0, -LoanInterest); }
        public decimal GetLoanRepaymentTotal() => LoanRepayment;
        public void SetLoanRepaymentTotal(decimal value) { LoanRepayment = value; }
        public decimal GetCrossSubsidy() => CrossSubsidy;
        public void SetCrossSubsidy(decimal value) { CrossSubsidy = value; }
        public decimal GetInterestOnBalance() => Math.Max(0, LongTermInterest);
        public decimal GetClosingLoan() => -ClosingLoan;
        /// <summary>
        /// Mirrors SetOpeningLoan for the closing balances.
        /// </summary>
        public void SetClosingLoan(decimal value) { ClosingLongTermBalance = -value - ClosingDevelopmentBalance; }
        /// <summary>Sales and other receipts (during the development the other receipts stay on the development balance).</summary>
        public decimal GetReceipts() => Sales + (developmentPeriod ? 0 : OtherReceipts);
        public decimal GetGrossResidentialRent() => GrossResidentialRent;
        public void SetGrossResidentialRent(decimal value) { GrossResidentialRent = value; }
        public decimal GetGrossCommercialRent() => GrossCommercialRent;
        public void SetGrossCommercialRent(decimal value) { GrossCommercialRent = value; }
        public decimal GetVoids() => Voids;
        public decimal GetAnotherAllowance() => OtherAllowance;
        /// <summary>The period's income left after the loan is repaid.</summary>
        public decimal GetCashflow() => GetTotalIncome() - LoanRepayment;
        public void SetCashflow(decimal value) { LoanRepayment = GetTotalIncome() - value; }
        /// <summary>Net rent, receipts, cross subsidy and interest earned on a positive balance.</summary>
        public decimal GetTotalIncome() => NetRent + GetReceipts() + CrossSubsidy + GetInterestOnBalance();
        public decimal? GetInterestCover() => InterestCover;
        public void SetInterestCover(decimal? value) { InterestCover = value; }
        public decimal GetTotalInitialSale() => InitialSale;
        public void SetTotalInitialSale(decimal value) { InitialSale = value; }
        public decimal GetCumulativeBalance() => CumulativeCashflow;
        public decimal GetCumulativePostDevBalance() => CumulativePostDevCF;
        public void SetCumulativeBalance(decimal value) { CumulativeCashflow = value; }
        /// <summary>
        /// A cumulative balance above -0.5, such as -0.4, already counts as broken even.
        /// </summary>
        public bool GetHasBrokeEven() => CumulativeCashflow > -0.5m;
        public decimal GetMaximumLoan() => MaximumLoan;
        public void SetMaximumLoan(decimal value) { MaximumLoan = value; }
        #endregion

        /// <summary>
        /// Cached on first use and shared by all instances. Only properties declared on
        /// CashflowItem are included, so subclass properties are not summed. Read-only totals such
        /// as OpeningLoan, and the nullable InterestCover, are left out.
        /// </summary>
        static System.Reflection.PropertyInfo[] flowProperties;

        /// <summary>
        /// Makes this period the total of <paramref name="items"/>, each cost and subsidy line by its position. Items
        /// that follow each other (<paramref name="inSequence"/>, in date order) give their flows summed, the opening
        /// balances of the first and the closing and cumulative ones of the last; items side by side give all summed,
        /// each times its <paramref name="weights"/> (1 where none are given).
        /// </summary>
        protected internal void SumFrom(System.Collections.Generic.IList<CashflowItem> items, bool inSequence = true, System.Collections.Generic.IList<decimal> weights = null)
        {
            // Returning early on an empty list leaves every figure unchanged and keeps First() in
            // SumLines from failing.
            if (items.Count == 0)
            {
                return;
            }
            if (flowProperties == null)
            {
                flowProperties = typeof(CashflowItem).GetProperties().Where(p => p.PropertyType == typeof(decimal) && p.CanWrite && p.GetIndexParameters().Length == 0).ToArray();
            }
            var all = Enumerable.Range(0, items.Count).ToList();
            foreach (var property in flowProperties)
            {
                // For example, three months in sequence give OpeningDevelopmentBalance from the
                // first, ClosingDevelopmentBalance and CumulativeCashflow from the last, and Works
                // summed over all three. Names starting with Opening include the opening
                // cumulative figures.
                var indexes = !inSequence ? all
                    : property.Name.StartsWith("Opening") ? all.Take(1)
                    : property.Name.StartsWith("Closing") || property.Name.StartsWith("Cumulative") ? all.Skip(items.Count - 1)
                    : all;
                // Setting through reflection goes through each setter, so changed figures raise
                // PropertyChanged.
                property.SetValue(this, indexes.Sum(i => (decimal)property.GetValue(items[i]) * (weights?[i] ?? 1)));
            }
            if (inSequence)
            {
                // MaximumLoan is also a writable decimal, so the loop summed it. In sequence the
                // largest of the periods replaces that sum; side by side the weighted sum stays.
                MaximumLoan = items.Max(item => item.MaximumLoan);
            }
            SumLines(SubsidyValues, items.Select(item => item.SubsidyValues));
            SumLines(AcquisitionValues, items.Select(item => item.AcquisitionValues));
            SumLines(WorksValues, items.Select(item => item.WorksValues));
            SumLines(FeesValues, items.Select(item => item.FeesValues));
            SumLines(OtherCostsValues, items.Select(item => item.OtherCostsValues));
            // Interest cover is a ratio and cannot be summed, so it is worked out again from the
            // summed figures.
            CalculateInterestCover();
        }

        /// <summary>Makes this (summary) period year <paramref name="year"/> of a long term cashflow, the total of its months.</summary>
        public void Summarise(System.Collections.Generic.IList<CashflowItem> months, byte year)
        {
            // Summed in sequence, so the year opens with its first month's balances and closes
            // with its last month's.
            SumFrom(months);
            Year = year;
            // The year takes its first month's date, which goes through the Date setter and so
            // through OnDateChanged.
            Date = months[0].Date;
            SetAnnuityPayment(months.Sum(month => month.GetAnnuityPayment()));
        }

        /// <summary>
        /// Lines are matched by position, and a source with fewer lines adds 0 for the lines it
        /// lacks.
        /// </summary>
        static void SumLines(MTObservableCollection<CombinedCashflowItemSettings<decimal>> target, System.Collections.Generic.IEnumerable<MTObservableCollection<CombinedCashflowItemSettings<decimal>>> sources)
        {
            // Never empty here, because SumFrom has already returned on an empty list.
            var longest = sources.OrderByDescending(lines => lines.Count).First();
            // The target only grows: new lines copy the longest source's item, ID and editability.
            // Lines beyond every source keep their place and are set to 0.
            while (target.Count < longest.Count)
            {
                var line = longest[target.Count];
                target.Add(new CombinedCashflowItemSettings<decimal>(null, line.Item) { ID = line.ID, IsEditable = line.IsEditable });
            }
            for (int i = 0; i < target.Count; i++)
            {
                // a total is no value typed into the cashflow: it does not go back to the line's cost or subsidy
                target[i].SetValueQuietly(sources.Sum(lines => i < lines.Count ? lines[i].Value : 0));
            }
        }

        public virtual void SerializeBody(DRABETRO_XmlWriter writer)
        {
            // The "s" format writes the date in the sortable ISO 8601 form.
            writer.WriteAttribute("Date", Date.ToString("s"));
            writer.WriteAttribute("Title", Title);
            // Unlike SumFrom, this reads the runtime type's properties and does not require a
            // setter, so subclass figures and read-only totals such as OpeningLoan are written
            // too; the nullable InterestCover is not.
            foreach (var property in GetType().GetProperties().Where(p => p.PropertyType == typeof(decimal) && p.GetIndexParameters().Length == 0))
            {
                writer.WriteAttribute(property.Name, property.GetValue(this));
            }
            WriteValues(writer, "SubsidyValues", SubsidyValues);
            WriteValues(writer, "AcquisitionValues", AcquisitionValues);
            WriteValues(writer, "WorksValues", WorksValues);
            WriteValues(writer, "FeesValues", FeesValues);
            WriteValues(writer, "OtherCostsValues", OtherCostsValues);
        }

        /// <summary>
        /// Writes one element per collection, holding each line's own serialized form in collection
        /// order.
        /// </summary>
        static void WriteValues(DRABETRO_XmlWriter writer, string name, MTObservableCollection<CombinedCashflowItemSettings<decimal>> values)
        {
            writer.WriteStartElement(name);
            foreach (var value in values)
            {
                value.Serialize(writer);
            }
            writer.WriteEndElement();
        }

        public virtual void Dispose()
        {
            SubsidyValues.Dispose();
            AcquisitionValues.Dispose();
            WorksValues.Dispose();
            FeesValues.Dispose();
            OtherCostsValues.Dispose();
            // Clears the link to the previous period so the chain no longer holds it.
            Previous = null;
        }
    }
}
