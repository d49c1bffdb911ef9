/*
 * Shows a combined cashflow as a WPF user control and, when the user presses Ctrl+C, copies it to
 * the clipboard as comma-separated text. The text has three tables: by year, by quarter and by
 * month. The parameterless ExportData walks the year, quarter and month hierarchy and hands each
 * item to the per-item overload. That overload adds one column title and appends one cell per
 * listed property into shared row builders, which ConcatenateExportedData then writes out in the
 * fixed field order. The rest of the file registers dependency properties for data, expand flags,
 * key collections and totals, plus a whole-number converter and two shared format strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using ProValCashflow;

namespace ExpandableCashflow
{
    /// <summary>
    /// Interaction logic for CashflowControl.xaml
    /// </summary>
    public partial class CashflowControl : UserControl
    {
        public CashflowControl()
        {
            InitializeComponent();
            // KeyDown is a bubbling routed event, so the handler also runs for key presses whose
            // focus is on an element inside this control, not only on the control itself.
            KeyDown += new KeyEventHandler(CashflowControl_KeyDown);
        }

        void CashflowControl_KeyDown(object sender, KeyEventArgs e)
        {
            // Only the left Ctrl key is tested, so Ctrl+C with the right Ctrl key copies nothing.
            // The Data null check stops the export from enumerating a cashflow that has not been
            // set.
            if ((e.Key == Key.C) && Keyboard.IsKeyDown(Key.LeftCtrl) && Data != null)
            {
                // We're COPYING INTO the clipboard
                Clipboard.SetText(ExportData());
            }
        }

        /// <summary>
        /// Builds the clipboard text as three sections that share one layout: a title line, a
        /// header line of item titles, then one line per field, followed by blank separator lines.
        /// Each section gets fresh row and column collections so that year, quarter and month cells
        /// never mix in one row.
        /// </summary>
        private string ExportData()
        {
            var cf = Data;
            StringBuilder builder = new StringBuilder();

            // The order of this list fixes the order of rows in every section. Each name is
            // matched against a public property of the item's runtime type; names the type lacks
            // are skipped, and list-valued properties expand into numbered rows.
            List<string> listOfFields = new List<string> { "OpeningLoan", "Capital", "Subsidy", "SubsidyValues", "Sales", "InitialSale", "Staircasing", "SetAside", "GroundRentSales", "Acquisition", "AcquisitionValues", "Works", "WorksValues", "Fees", "FeesValues", "OtherCosts", "OtherCostsValues", "OtherReceipts", "Revenue", "Rent", "GrossResidentialRent", "GrossCommercialRent", "ServiceCharge", "GroundRent", "OtherIncome", "Allowances", "Management", "Maintenance", "ManagingAgent", "Reinstatement", "OtherAllowance", "MajorRepairs", "ServiceCost", "Voids", "Interest", "LoanInterest", "DevelopmentInterest", "LongTermInterest", "NetRent", "RentReceiptsAndInterest", "InterestCover", "CrossSubsidy", "LoanRepayment", "ClosingLoan", "Handovers", "CapitalRevenueXSubsidy", "CapitalRevenueXSubsidyLoan", "CumulativePostDevCF", "OpeningLongTermBalance", "ClosingLongTermBalance", "OpeningDevelopmentBalance", "ClosingDevelopmentBalance", "MaximumPayable", "MinimumRepayment", "AvailableLoanRepayment", "Surplus", "Deficit" };

            // Keys are either a field name or a field name with a zero-based index, such as
            // "WorksValues0". Each builder gathers ",value" cells in the order items are visited,
            // which matches the order of titles in columns.
            Dictionary<string, StringBuilder> rows = new Dictionary<string, StringBuilder>();
            List<string> columns = new List<string>();

            // Cashflow by Year
            foreach (CashflowYear cfYear in cf)
            {
                // Years are visited in the order the cashflow enumerates them, so that order
                // becomes the column order of the first table.
                ExportData(cfYear, rows, columns, listOfFields);
            }

            builder.AppendLine("Cashflow by Year");
            builder.AppendLine(ConcatenateExportedData(rows, columns, listOfFields));
            builder.AppendLine();
            builder.AppendLine();
            builder.AppendLine();

            // Starting new collections here keeps the year cells out of the quarter table; reusing
            // the old builders would append quarter cells after the year cells on the same rows.
            rows = new Dictionary<string, StringBuilder>();
            columns = new List<string>();

            // Cashflow by Quarter
            foreach (CashflowYear cfYear in cf)
            {
                // A foreach with an explicit element type casts each child, so a child that is not
                // a CashflowQuarter throws InvalidCastException during the export.
                foreach (CashflowQuarter cfQuarter in cfYear.Children)
                {
                    ExportData(cfQuarter, rows, columns, listOfFields);
                }
            }

            builder.AppendLine("Cashflow by Quarter");
            builder.AppendLine(ConcatenateExportedData(rows, columns, listOfFields));
            builder.AppendLine();
            builder.AppendLine();
            builder.AppendLine();

            rows = new Dictionary<string, StringBuilder>();
            columns = new List<string>();

            // Cashflow by Month
            foreach (CashflowYear cfYear in cf)
            {
                foreach (CashflowQuarter cfQuarter in cfYear.Children)
                {
                    // The month table flattens all years and quarters into one run of columns, in
                    // year, then quarter, then month order.
                    foreach (CashflowMonth cfMonth in cfQuarter.Children)
                    {
                        ExportData(cfMonth, rows, columns, listOfFields);
                    }
                }
            }

            builder.AppendLine("Cashflow by Month");
            builder.AppendLine(ConcatenateExportedData(rows, columns, listOfFields));
            builder.AppendLine();
            builder.AppendLine();
            builder.AppendLine();

            return builder.ToString();
        }

        /// <summary>
        /// Adds one column for the item and one cell to each row whose field exists on the item.
        /// The rows and columns passed in are filled in place, so the caller must keep passing the
        /// same pair for every item of one section.
        /// </summary>
        private void ExportData(CashflowItem item, IDictionary<string, StringBuilder> rows, List<string> columns, List<string> listOfFields)
        {
            // Each branch records the item's LongTitle, so the header text is the same kind of
            // value for months, quarters and years.
            if (item is CashflowMonth)
            {
                columns.Add(item.LongTitle);
            }
            else if (item is CashflowQuarter)
            {
                columns.Add(item.LongTitle);
            }
            else
            {
                columns.Add(item.LongTitle);
            }

            foreach (string fieldName in listOfFields)
            {
                // Looks up the property on the runtime type, so a subclass can supply fields that
                // the CashflowItem base does not declare.
                System.Reflection.PropertyInfo pi = item.GetType().GetProperty(fieldName);

                if (pi == null) continue;

                // List-valued properties become one row per element index. For example, a
                // SubsidyValues list of two entries fills rows "SubsidyValues0" and
                // "SubsidyValues1", with one cell each for this item.
                if (typeof(System.Collections.IList).IsAssignableFrom(pi.PropertyType))
                {
                    System.Collections.IList list = pi.GetValue(item) as System.Collections.IList;

                    // A null list adds no cells for this item, so those numbered rows get no entry
                    // for its column.
                    if (list != null)
                    {
                        for (int i = 0; i < list.Count; i++)
                        {
                            string key = string.Format("{0}{1}", fieldName, i);
                            StringBuilder builder = null;
                            // The first item that has this index creates the row; later items
                            // append to the same builder.
                            if (rows.ContainsKey(key))
                            {
                                builder = rows[key];
                            }
                            else
                            {
                                builder = new StringBuilder();
                                rows.Add(key, builder);
                            }

                            // The element is formatted through string.Format with the current
                            // culture, and a null element gives an empty cell. For example, an
                            // element of 1200.5 appends ",1200.5".
                            builder.Append(string.Format(",{0}", list[i]));
                        }
                    }
                }
                else
                {
                    // Scalar properties follow the same pattern as list elements but use the bare
                    // field name as the row key.
                    StringBuilder builder = null;
                    if (rows.ContainsKey(fieldName))
                    {
                        builder = rows[fieldName];
                    }
                    else
                    {
                        builder = new StringBuilder();
                        rows.Add(fieldName, builder);
                    }

                    // The property value is read by reflection for every field and item, and a
                    // null value gives an empty cell, as above.
                    builder.Append(string.Format(",{0}", pi.GetValue(item)));
                }
            }
        }

        /// <summary>
        /// Writes the header line and then the rows in listOfFields order. For example, columns
        /// ["Y1","Y2"] and a Capital row of ",100,200" give the lines ",Y1,Y2" and
        /// "Capital,100,200".
        /// </summary>
        private string ConcatenateExportedData(IDictionary<string, StringBuilder> rows, List<string> columns, List<string> listOfFields)
        {
            StringBuilder builder = new StringBuilder();

            foreach (string column in columns)
            {
                // The leading comma leaves the first header cell empty, so each title sits above
                // the value cells, which come after the field-name cell.
                builder.Append("," + column);
            }
            builder.AppendLine();

            foreach (string fieldName in listOfFields)
            {
                // A field's scalar row, if present, comes before its numbered rows. Fields found
                // on no item produce no line at all.
                if (rows.ContainsKey(fieldName))
                {
                    builder.Append(fieldName + rows[fieldName].ToString());
                    builder.AppendLine();
                }

                // The loop stops at the first missing index, so numbered rows must run without
                // gaps from 0. ExportData creates them from index 0 upward, which keeps them
                // contiguous as long as some item had every lower index.
                for (int i = 0; rows.ContainsKey(string.Format("{0}{1}", fieldName, i)); i++)
                {
                    string key = string.Format("{0}{1}", fieldName, i);
                    builder.Append(key + rows[key].ToString());
                    builder.AppendLine();
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Holds the combined cashflow that the export enumerates as CashflowYear items. It
        /// defaults to null, and in that case Ctrl+C does nothing.
        /// </summary>
        public CombinedCashflow Data
        {
            get { return (CombinedCashflow)GetValue(DataProperty); }
            set { SetValue(DataProperty, value); }
        }

        // Using a DependencyProperty as the backing store for cashflow.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty DataProperty =
           DependencyProperty.Register("Data", typeof(CombinedCashflow), typeof(CashflowControl), new PropertyMetadata(null));

        /// <summary>
        /// Expand flags default to false, so each section starts collapsed until a binding or a
        /// caller sets its flag.
        /// </summary>
        public bool ExpandCapital
        {
            get { return (bool)GetValue(ExpandCapitalProperty); }
            set { SetValue(ExpandCapitalProperty, value); }
        }
        public static readonly DependencyProperty ExpandCapitalProperty =
            DependencyProperty.Register("ExpandCapital", typeof(bool), typeof(CashflowControl), new PropertyMetadata(false));

        public bool ExpandSubsidy
        {
            get { return (bool)GetValue(ExpandSubsidyProperty); }
            set { SetValue(ExpandSubsidyProperty, value); }
        }
        public static readonly DependencyProperty ExpandSubsidyProperty =
            DependencyProperty.Register("ExpandSubsidy", typeof(bool), typeof(CashflowControl), new PropertyMetadata(false));

        /// <summary>
        /// The default is null rather than a collection instance, so no collection is shared across
        /// controls through the registration default; each control needs its own collection
        /// assigned.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<CombinedCashflowItemSettings<string>> SubsidyKeys
        {
            get { return (System.Collections.ObjectModel.ObservableCollection<CombinedCashflowItemSettings<string>>)GetValue(SubsidyKeysProperty); }
            set { SetValue(SubsidyKeysProperty, value); }
        }
        public static readonly DependencyProperty SubsidyKeysProperty =
            DependencyProperty.Register("SubsidyKeys", typeof(System.Collections.ObjectModel.ObservableCollection<CombinedCashflowItemSettings<string>>), typeof(CashflowControl), new PropertyMetadata(null));

        public System.Collections.ObjectModel.ObservableCollection<CombinedCashflowItemSettings<decimal>> BalanceToForecastSubsidy
        {
            get { return (System.Collections.ObjectModel.ObservableCollection<CombinedCashflowItemSettings<decimal>>)GetValue(BalanceToForecastSubsidyProperty); }
            set { SetValue(BalanceToForecastSubsidyProperty, value); }
        }
        public static readonly DependencyProperty BalanceToForecastSubsidyProperty =
            DependencyProperty.Register("BalanceToForecastSubsidy", typeof(System.Collections.ObjectModel.ObservableCollection<CombinedCashflowItemSettings<decimal>>), typeof(CashflowControl), new PropertyMetadata(null));

        /// <summary>
        /// Decimal totals register decimal.Zero as their default because WPF requires the default
        /// to match the property type exactly; an int literal such as 0 would fail at registration.
        /// </summary>
        public decimal TotalBalanceToForecastCapital
        {
            get { return (decimal)GetValue(TotalBalanceToForecastCapitalProperty); }
            set { SetValue(TotalBalanceToForecastCapitalProperty, value); }
        }
        public static readonly DependencyProperty TotalBalanceToForecastCapitalProperty =
            DependencyProperty.Register("TotalBalanceToForecastCapital", typeof(decimal), typeof(CashflowControl), new PropertyMetadata(decimal.Zero));

        public decimal TotalBalanceToForecastSubsidy
        {
            get { return (decimal)GetValue(TotalBalanceToForecastSubsidyProperty); }
            set { SetValue(TotalBalanceToForecastSubsidyProperty, value); }
        }
        public static readonly DependencyProperty TotalBalanceToForecastSubsidyProperty =
            DependencyProperty.Register("TotalBalanceToForecastSubsidy", typeof(decimal), typeof(CashflowControl), new PropertyMetadata(decimal.Zero));

        public decimal TotalBalanceToForecastAcquisition
        {
            get { return (decimal)GetValue(TotalBalanceToForecastAcquisitionProperty); }
            set { SetValue(TotalBalanceToForecastAcquisitionProperty, value); }
        }
        public static readonly DependencyProperty TotalBalanceToForecastAcquisitionProperty =
            DependencyProperty.Register("TotalBalanceToForecastAcquisition", typeof(decimal), typeof(CashflowControl), new PropertyMetadata(decimal.Zero));

        /// <summary>
        /// This total is nullable. The boxed decimal.Zero default is a valid value for a decimal?
        /// property, and the getter returns null once null is assigned.
        /// </summary>
        public decimal? TotalBalanceToForecastWorks
        {
            get { return (decimal?)GetValue(TotalBalanceToForecastWorksProperty); }
            set { SetValue(TotalBalanceToForecastWorksProperty, value); }
        }
        public static readonly DependencyProperty TotalBalanceToForecastWorksProperty =
            DependencyProperty.Register("TotalBalanceToForecastWorks", typeof(decimal?), typeof(CashflowControl), new PropertyMetadata(decimal.Zero));

        public decimal TotalBalanceToForecastFees
        {
            get { return (decimal)GetValue(TotalBalanceToForecastFeesProperty); }
            set { SetValue(TotalBalanceToForecastFeesProperty, value); }
        }
        public static readonly DependencyProperty TotalBalanceToForecastFeesProperty =
            DependencyProperty.Register("TotalBalanceToForecastFees", typeof(decimal), typeof(CashflowControl), new PropertyMetadata(decimal.Zero));

        public decimal TotalBalanceToForecastOtherCosts
        {
            get { return (decimal)GetValue(TotalBalanceToForecastOtherCostsProperty); }
            set { SetValue(TotalBalanceToForecastOtherCostsProperty, value); }
        }
        public static readonly DependencyProperty TotalBalanceToForecastOtherCostsProperty =
            DependencyProperty.Register("TotalBalanceToForecastOtherCosts", typeof(decimal), typeof(CashflowControl), new PropertyMetadata(decimal.Zero));
    

    /// <summary>
    /// Like the other expand flags, this is a plain bool with a false default; setting it raises
    /// dependency-property change notification for any binding on it.
    /// </summary>
    public bool ExpandSales
        {
            get { return (bool)GetValue(ExpandSalesProperty); }
            set { SetValue(ExpandSalesProperty, value); }
        }
        public static readonly DependencyProperty ExpandSalesProperty =
            DependencyProperty.Register("ExpandSales", typeof(bool), typeof(CashflowControl), new PropertyMetadata(false));

        public bool ExpandRevenue
        {
            get { return (bool)GetValue(ExpandRevenueProperty); }
            set { SetValue(ExpandRevenueProperty, value); }
        }
        public static readonly DependencyProperty ExpandRevenueProperty =
            DependencyProperty.Register("ExpandRevenue", typeof(bool), typeof(CashflowControl), new PropertyMetadata(false));

        public bool ExpandRent
        {
            get { return (bool)GetValue(ExpandRentProperty); }
            set { SetValue(ExpandRentProperty, value); }
        }
        public static readonly DependencyProperty ExpandRentProperty =
            DependencyProperty.Register("ExpandRent", typeof(bool), typeof(CashflowControl), new PropertyMetadata(false));

        public bool ExpandAllowances
        {
            get { return (bool)GetValue(ExpandAllowancesProperty); }
            set { SetValue(ExpandAllowancesProperty, value); }
        }
        public static readonly DependencyProperty ExpandAllowancesProperty =
            DependencyProperty.Register("ExpandAllowances", typeof(bool), typeof(CashflowControl), new PropertyMetadata(false));

        public bool ExpandInterest
        {
            get { return (bool)GetValue(ExpandInterestProperty); }
            set { SetValue(ExpandInterestProperty, value); }
        }
        public static readonly DependencyProperty ExpandInterestProperty =
            DependencyProperty.Register("ExpandInterest", typeof(bool), typeof(CashflowControl), new PropertyMetadata(false));

        public bool ExpandAcquisition
        {
            get { return (bool)GetValue(ExpandAcquisitionProperty); }
            set { SetValue(ExpandAcquisitionProperty, value); }
        }
        public static readonly DependencyProperty ExpandAcquisitionProperty =
            DependencyProperty.Register("ExpandAcquisition", typeof(bool), typeof(CashflowControl), new PropertyMetadata(false));

        public bool ExpandIndicators
        {
            get { return (bool)GetValue(ExpandIndicatorsProperty); }
            set { SetValue(ExpandIndicatorsProperty, value); }
        }
        public static readonly DependencyProperty ExpandIndicatorsProperty =
            DependencyProperty.Register("ExpandIndicators", typeof(bool), typeof(CashflowControl), new PropertyMetadata(false));

        public bool ExpandNetRent
        {
            get { return (bool)GetValue(ExpandNetRentProperty); }
            set { SetValue(ExpandNetRentProperty, value); }
        }
        public static readonly DependencyProperty ExpandNetRentProperty =
            DependencyProperty.Register("ExpandNetRent", typeof(bool), typeof(CashflowControl), new PropertyMetadata(false));

        public bool ExpandFinancialForensics
        {
            get { return (bool)GetValue(ExpandFinancialForensicsProperty); }
            set { SetValue(ExpandFinancialForensicsProperty, value); }
        }
        public static readonly DependencyProperty ExpandFinancialForensicsProperty =
            DependencyProperty.Register("ExpandFinancialForensics", typeof(bool), typeof(CashflowControl), new PropertyMetadata(false));

        /// <summary>
        /// The key collections and the balance-to-forecast collections come in pairs per cost area
        /// (acquisition, works, fees and other costs), each with a null default, as with the
        /// subsidy pair above.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<CombinedCashflowItemSettings<string>> AcquisitionKeys
        {
            get { return (System.Collections.ObjectModel.ObservableCollection<CombinedCashflowItemSettings<string>>)GetValue(AcquisitionKeysProperty); }
            set { SetValue(AcquisitionKeysProperty, value); }
        }
        public static readonly DependencyProperty AcquisitionKeysProperty =
            DependencyProperty.Register("AcquisitionKeys", typeof(System.Collections.ObjectModel.ObservableCollection<CombinedCashflowItemSettings<string>>), typeof(CashflowControl), new PropertyMetadata(null));

        public System.Collections.ObjectModel.ObservableCollection<CombinedCashflowItemSettings<decimal>> BalanceToForecastAcquisition
        {
            get { return (System.Collections.ObjectModel.ObservableCollection<CombinedCashflowItemSettings<decimal>>)GetValue(BalanceToForecastAcquisitionProperty); }
            set { SetValue(BalanceToForecastAcquisitionProperty, value); }
        }
        public static readonly DependencyProperty BalanceToForecastAcquisitionProperty =
            DependencyProperty.Register("BalanceToForecastAcquisition", typeof(System.Collections.ObjectModel.ObservableCollection<CombinedCashflowItemSettings<decimal>>), typeof(CashflowControl), new PropertyMetadata(null));



        /// <summary>
        /// The works flag follows the same pattern: false by default, and paired with the WorksKeys
        /// and BalanceToForecastWorks collections below.
        /// </summary>
        public bool ExpandWorks
        {
            get { return (bool)GetValue(ExpandWorksProperty); }
            set { SetValue(ExpandWorksProperty, value); }
        }
        public static readonly DependencyProperty ExpandWorksProperty =
            DependencyProperty.Register("ExpandWorks", typeof(bool), typeof(CashflowControl), new PropertyMetadata(false));

        public System.Collections.ObjectModel.ObservableCollection<CombinedCashflowItemSettings<string>> WorksKeys
        {
            get { return (System.Collections.ObjectModel.ObservableCollection<CombinedCashflowItemSettings<string>>)GetValue(WorksKeysProperty); }
            set { SetValue(WorksKeysProperty, value); }
        }
        public static readonly DependencyProperty WorksKeysProperty =
            DependencyProperty.Register("WorksKeys", typeof(System.Collections.ObjectModel.ObservableCollection<CombinedCashflowItemSettings<string>>), typeof(CashflowControl), new PropertyMetadata(null));

        public System.Collections.ObjectModel.ObservableCollection<CombinedCashflowItemSettings<decimal>> BalanceToForecastWorks
        {
            get { return (System.Collections.ObjectModel.ObservableCollection<CombinedCashflowItemSettings<decimal>>)GetValue(BalanceToForecastWorksProperty); }
            set { SetValue(BalanceToForecastWorksProperty, value); }
        }
        public static readonly DependencyProperty BalanceToForecastWorksProperty =
            DependencyProperty.Register("BalanceToForecastWorks", typeof(System.Collections.ObjectModel.ObservableCollection<CombinedCashflowItemSettings<decimal>>), typeof(CashflowControl), new PropertyMetadata(null));



        public bool ExpandFees
        {
            get { return (bool)GetValue(ExpandFeesProperty); }
            set { SetValue(ExpandFeesProperty, value); }
        }
        public static readonly DependencyProperty ExpandFeesProperty =
            DependencyProperty.Register("ExpandFees", typeof(bool), typeof(CashflowControl), new PropertyMetadata(false));

        public System.Collections.ObjectModel.ObservableCollection<CombinedCashflowItemSettings<string>> FeesKeys
        {
            get { return (System.Collections.ObjectModel.ObservableCollection<CombinedCashflowItemSettings<string>>)GetValue(FeesKeysProperty); }
            set { SetValue(FeesKeysProperty, value); }
        }
        public static readonly DependencyProperty FeesKeysProperty =
            DependencyProperty.Register("FeesKeys", typeof(System.Collections.ObjectModel.ObservableCollection<CombinedCashflowItemSettings<string>>), typeof(CashflowControl), new PropertyMetadata(null));

        public System.Collections.ObjectModel.ObservableCollection<CombinedCashflowItemSettings<decimal>> BalanceToForecastFees
        {
            get { return (System.Collections.ObjectModel.ObservableCollection<CombinedCashflowItemSettings<decimal>>)GetValue(BalanceToForecastFeesProperty); }
            set { SetValue(BalanceToForecastFeesProperty, value); }
        }
        public static readonly DependencyProperty BalanceToForecastFeesProperty =
            DependencyProperty.Register("BalanceToForecastFees", typeof(System.Collections.ObjectModel.ObservableCollection<CombinedCashflowItemSettings<decimal>>), typeof(CashflowControl), new PropertyMetadata(null));




        /// <summary>
        /// The other-costs group repeats the same three members: an expand flag, a key collection
        /// and a balance collection.
        /// </summary>
        public bool ExpandOtherCosts
        {
            get { return (bool)GetValue(ExpandOtherCostsProperty); }
            set { SetValue(ExpandOtherCostsProperty, value); }
        }
        public static readonly DependencyProperty ExpandOtherCostsProperty =
            DependencyProperty.Register("ExpandOtherCosts", typeof(bool), typeof(CashflowControl), new PropertyMetadata(false));

        public System.Collections.ObjectModel.ObservableCollection<CombinedCashflowItemSettings<string>> OtherCostsKeys
        {
            get { return (System.Collections.ObjectModel.ObservableCollection<CombinedCashflowItemSettings<string>>)GetValue(OtherCostsKeysProperty); }
            set { SetValue(OtherCostsKeysProperty, value); }
        }
        public static readonly DependencyProperty OtherCostsKeysProperty =
            DependencyProperty.Register("OtherCostsKeys", typeof(System.Collections.ObjectModel.ObservableCollection<CombinedCashflowItemSettings<string>>), typeof(CashflowControl), new PropertyMetadata(null));

        public System.Collections.ObjectModel.ObservableCollection<CombinedCashflowItemSettings<decimal>> BalanceToForecastOtherCosts
        {
            get { return (System.Collections.ObjectModel.ObservableCollection<CombinedCashflowItemSettings<decimal>>)GetValue(BalanceToForecastOtherCostsProperty); }
            set { SetValue(BalanceToForecastOtherCostsProperty, value); }
        }
        public static readonly DependencyProperty BalanceToForecastOtherCostsProperty =
            DependencyProperty.Register("BalanceToForecastOtherCosts", typeof(System.Collections.ObjectModel.ObservableCollection<CombinedCashflowItemSettings<decimal>>), typeof(CashflowControl), new PropertyMetadata(null));

    }

    /// <summary>
    /// Turns either a decimal-valued settings item or a plain decimal into whole-number text with
    /// group separators, and returns an empty string for values that round to nothing and for other
    /// input.
    /// </summary>
    public class BalanceToForecastConverter : System.Windows.Data.IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is ProValCashflow.CombinedCashflowItemSettings<decimal>)
            {
                var _val = (ProValCashflow.CombinedCashflowItemSettings<decimal>)value;
                // The test is strict, so values whose magnitude is 0.5 or less show blank. For
                // example, 0.4 and 0.5 give "", 0.6 gives "1" and -1234.5 gives "-1,235".
                if (Math.Abs(_val.Value) > .5m)
                {
                    // ToString is called without a provider, so the group separator comes from the
                    // current thread culture, not from the culture argument.
                    return _val.Value.ToString("#,0");
                }
            }
            else if (value is decimal)
            {
                var _val = (decimal)value;
                if (Math.Abs(_val) > .5m)
                {
                    return _val.ToString("#,0");
                }
            }
            // Null, other types and small values all end here and give an empty string.
            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Converting back always throws, so any binding that uses this converter must be
            // one-way.
            throw new NotSupportedException();
        }

        #endregion
    }


    public class ExpandableCashflowHelper
    {
        public ExpandableCashflowHelper()
        {
        }

        /// <summary>
        /// The text after "0:" is a three-section custom numeric format for positive, negative and
        /// zero values. The zero section is a single space, so zero shows as blank; for example,
        /// 1234.6 gives "1,235" and -50 gives "-50".
        /// </summary>
        public static string SingleCashflowFormat = "0:#,##0;-#,##0; ";
        /// <summary>
        /// Uses the same three sections with "%", which multiplies the value by 100 before
        /// formatting. For example, 0.125 gives "12.5%" and zero again shows as a space.
        /// </summary>
        public static string SingleCashflowPercentageFormat = "0:#,##0.0%;-#,##0.0%; ";

    }


}
