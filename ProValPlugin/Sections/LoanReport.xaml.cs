/*
 * Builds a read-only grid that compares the loans of a business appraisal side by side, with one
 * column per loan and one row per loan measure. The labels of the twelve rows sit in a fixed-width
 * left grid, sheetHeaders, and the loan values sit in a right grid, sheet, whose row heights match
 * so the two line up. InitialiseSection subscribes to the appraisal's loan report Rebuild event
 * and draws the grid once. Each later Rebuild event queues RebuildGrid on a dispatcher, and
 * RebuildGrid discards every element and definition in both grids and builds them again from the
 * current cLoanReport items. Dispose empties both grids before the base section tears down.
 */
using ProValLS.BusinessRules;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Landscape.Data;
using SelleRia;
using Landscape.Helper;

namespace ProValPlugin.Sections
{
    /// <summary>
    /// Interaction logic for LoanReport.xaml
    /// </summary>
    public partial class LoanReport : CustomSection
    {
        #region Properties

        /// <summary>
        /// Fixed identity of this section type, kept as text and parsed into a Guid on demand.
        /// </summary>
        private const string SECTIONID = "84F6B84F-49E4-4127-8B7E-D08D3F1BFBAC";

        /// <summary>
        /// Each read parses SECTIONID into a new Guid, so every call returns an equal value but
        /// never a shared instance.
        /// </summary>
        public static Guid SectionID
        {
            get { return new Guid(SECTIONID); }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// InitializeComponent loads the XAML part of this partial class, which creates the
        /// sheetHeaders and sheet grids that RebuildGrid and Dispose work on, so nothing may touch
        /// them before this call.
        /// </summary>
        public LoanReport() : base()
        {
            InitializeComponent();
        }

        #endregion



        /// <summary>
        /// Binds the section to an appraisal, hooks its loan report's Rebuild event, and renders
        /// the first grid straight away, on the caller's thread.
        /// </summary>
        public override void InitialiseSection(IProVal proVal, Landscape.Data.AppraisalSection section)
        {
            // The base call must run first: RebuildGrid reads the ProVal property rather than the
            // parameter, so the appraisal has to be stored on the section before any grid is
            // built.
            base.InitialiseSection(proVal, section);



            // Only a cBusinessAppraisal carries a LoanReport, so any other IProVal is reported
            // through SomethingWentWrong.
            if (!(proVal is cBusinessAppraisal))
            {
                SomethingWentWrong();
            }

            ((proVal as cBusinessAppraisal)).LoanReport.Rebuild += new EventHandler(LoanReport_Rebuild);
           
            // The first draw is synchronous; every later redraw comes through LoanReport_Rebuild
            // and is queued on a dispatcher instead.
            RebuildGrid();

        }

        /// <summary>
        /// Handler for the loan report's Rebuild event. It does no drawing itself and only
        /// schedules RebuildGrid.
        /// </summary>
        void LoanReport_Rebuild(object sender, EventArgs e)
        {
            // The lambda wraps RebuildGrid in the private parameterless delegate type so it can be
            // passed to Dispatcher.BeginInvoke.
            RebuildGridDelegate del = new RebuildGridDelegate(() => RebuildGrid()); 
            // BeginInvoke queues the rebuild and returns at once, so the event raiser never waits
            // for the grid. The grid work then runs on the thread that owns LightBindingSource's
            // dispatcher, the thread WPF requires for touching these elements. Several events in
            // quick succession each queue a full rebuild.
            Landscape.Helper.ThreadedCollections.old.LightBindingSource.Dispatcher.BeginInvoke(del);
        }

        /// <summary>
        /// Parameterless delegate type used only to hand RebuildGrid to the dispatcher.
        /// </summary>
        private delegate void RebuildGridDelegate();
        /// <summary>
        /// Rebuilds both grids from scratch. It clears them, adds one 150-pixel sheet column per
        /// loan report item and twelve 18-pixel rows to each grid, then fills the rows in order
        /// from 0 (name) to 11 (total). Each row follows the same pattern: a grey label cell in
        /// sheetHeaders column 0, then one cell per loan in sheet, where the loop index is the
        /// column. Any exception is logged and the method stops, which can leave a partly built
        /// grid on screen.
        /// </summary>
        private void RebuildGrid()
        {
            try
            {
                // Both grids are emptied of children, columns and rows first, because each rebuild
                // adds new definitions and cells. Without this a second rebuild would stack
                // duplicate rows, columns and overlapping cells on top of the old ones.
                sheetHeaders.Children.Clear();
                sheetHeaders.ColumnDefinitions.Clear();
                sheetHeaders.RowDefinitions.Clear();
                sheet.Children.Clear();
                sheet.ColumnDefinitions.Clear();
                sheet.RowDefinitions.Clear();

                // Cast again here because RebuildGrid also runs from the dispatcher, long after
                // InitialiseSection.
                var appraisal = ProVal as cBusinessAppraisal;
                
                // Without a business appraisal there is nothing to draw. The method breaks into
                // the debugger (through the helper's debug-only Break) and leaves both grids
                // empty.
                if (appraisal == null)
                {
                    LandscapeHelper.DebugOnlyBase.Break();
                    return;
                }

                // The report is enumerated once per row section below, and it must give the same
                // items in the same order each time. Otherwise a loan's cells would land in
                // different columns from row to row.
                cLoanReport loanReport = appraisal.LoanReport;

            

                #region Column definitions

                // sheetHeaders has a single 250-pixel label column, while sheet gets exactly
                // loanReport.Count columns. With an empty report, sheet has no columns, no loop
                // below adds cells, and only the labels show.
                sheetHeaders.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(250, GridUnitType.Pixel) });

                for (int i = 0; i < loanReport.Count; i++)
                {
                    sheet.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(150, GridUnitType.Pixel) });
                }

                #endregion

                #region Row definitions

                // The count of 12 must equal the number of row sections below, which use rows 0 to
                // 11. Adding a row section without raising this count would place its cells in a
                // row that does not exist, and WPF would draw them in the last row instead. Both
                // grids get identical 18-pixel rows so that labels and values line up
                // horizontally.
                for (int i = 0; i < 12; i++)
                {
                    sheetHeaders.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(18) });
                    sheet.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(18) });
                }

                #endregion
                // border and sheetHeader are reused for every cell. Each assignment creates a new
                // element and then adds it to a grid, so the reuse does not share elements between
                // cells.
                Border border;
                Label sheetHeader;
                // Header label cells use a fixed light-grey, rounded background. Loan cells
                // instead take a colour keyed by the loan's name.
                border = new Border() { CornerRadius = new CornerRadius(5), Background = Brushes.LightGray, Margin = new Thickness(1), BorderThickness = new Thickness(0), BorderBrush = Brushes.Transparent/* highlighting not applicable to headers */};
                sheetHeader = new Label() { Content = International.LocalisedWithComment("Name", "Loan report"), FontWeight = FontWeights.Bold, Margin = new Thickness(1), Background = Brushes.Transparent };
                border.Child = sheetHeader;
                sheetHeaders.Children.Add(border);
                // Grid.SetRow and Grid.SetColumn are attached properties. Setting them after the
                // element is added still places it, because WPF lays out the grid afterwards.
                Grid.SetRow(border, 0); Grid.SetColumn(border, 0);

                #region Name
                {

                    // loanNum is the column index and grows by one per item in enumeration order,
                    // so the first loan is column 0 and the third is column 2.
                    int loanNum = 0;

                    foreach (cLoanReportItem loanReportItem in loanReport)
                    {
                        // A blank loan name (null, empty or whitespace) is overwritten on the loan
                        // model itself with the report item's LoanName. This writes back to the
                        // data during rendering, and it makes the colour lookups in later rows,
                        // which use Loan.Name, see the same name as the header cell.
                        if (string.IsNullOrWhiteSpace(loanReportItem.Loan.Name.GetValue()))
                        {
                            loanReportItem.Loan.Name.SetValue(loanReportItem.LoanName);
                        }
                        
                        // The background colour comes from ProductType.GetBackgroundColour, keyed
                        // on the loan's name. The same key is used in every row, so all cells of
                        // one loan share a colour. Here a null name falls back to LoanName,
                        // whereas the later rows fall back to an empty string.
                        border = new Border() { CornerRadius = new CornerRadius(5), Background = ProductType.GetBackgroundColour((loanReportItem.Loan.Name.GetValue() ?? loanReportItem.LoanName).ToString()), Margin = new Thickness(1),  BorderThickness = new Thickness(0), BorderBrush = Brushes.Transparent /* highlighting not applicable to headers */};
                        // The header cell shows the loan's name after the write-back above, in
                        // bold and with narrower right padding than the right-aligned value cells
                        // below.
                        sheetHeader = new Label() { Padding = new Thickness(2, 0, 2, 0), Content = loanReportItem.Loan.Name.GetValue(), FontWeight = FontWeights.Bold, Background = Brushes.Transparent, Margin = new Thickness(1)};
                        border.Child = sheetHeader;
                        sheet.Children.Add(border);
                        Grid.SetRow(border, 0); Grid.SetColumn(border, loanNum);

                        loanNum++;
                    }
                }
                #endregion

                #region Loan Repaid By Year
                {
                    // Row 1 shows the year by which each loan is repaid.
                    border = new Border() { CornerRadius = new CornerRadius(5), Background = Brushes.LightGray, Margin = new Thickness(1), BorderThickness = new Thickness(0), BorderBrush = Brushes.Transparent };
                    sheetHeader = new Label() { Content = International.LocalisedWithComment("Loan repaid by year", "Loan report"), FontWeight = FontWeights.Bold, Margin = new Thickness(1), Background = Brushes.Transparent};
                    border.Child = sheetHeader;
                    sheetHeaders.Children.Add(border);
                    Grid.SetRow(border, 1); Grid.SetColumn(border, 0);

                    int loanNum = 0;
                    string cellViewValue;
                    foreach (cLoanReportItem loanReportItem in loanReport)
                    {
                        cellViewValue = string.Empty;
                        // A null value leaves the cell text empty, but the coloured cell is still
                        // added so the column stays complete.
                        if (loanReportItem.LoanRepaidByYear.GetValue() != null)
                        {
                            // Two cases get the item's own LoanRepaymentYearFormat: a year of 0
                            // and a year beyond Helper.MAX_LTCF_YEARS. Every other year is shown
                            // as a plain grouped integer.
                            if (loanReportItem.LoanRepaidByYear.GetValue() == 0 || loanReportItem.LoanRepaidByYear.GetValue() > ProValLS.BusinessRules.Helper.MAX_LTCF_YEARS)
                            {
                                // The item's format string is spliced into a composite format, so
                                // for these two cases that string alone decides the text shown.
                                cellViewValue = string.Format("{0:" + loanReportItem.LoanRepaymentYearFormat.GetValue() + "}", loanReportItem.LoanRepaidByYear.GetValue().Value);
                            }
                            else
                            {
                                // "#,0" gives a whole number with group separators and no
                                // decimals, so a value of 12 shows as "12".
                                cellViewValue = string.Format("{0:#,0}", loanReportItem.LoanRepaidByYear.GetValue().Value);
                            }
                        }
                        // The colour key falls back to an empty string when the name is null, so
                        // the call gets a string to convert.
                        border = new Border() { CornerRadius = new CornerRadius(5), Background = ProductType.GetBackgroundColour((loanReportItem.Loan.Name.GetValue() ?? "").ToString()), Margin = new Thickness(1), BorderThickness = new Thickness(0), BorderBrush = Brushes.Transparent /* highlighting not applicable to headers */};

                        // Value cells are right-aligned with 10 pixels of right padding so the
                        // numbers line up in each column, and unlike header cells they are not
                        // bold.
                        sheetHeader = new Label() { Padding = new Thickness(2, 0, 10, 0), HorizontalContentAlignment = HorizontalAlignment.Right, Content = cellViewValue, Background = Brushes.Transparent, Margin = new Thickness(1) };
                        border.Child = sheetHeader;
                        sheet.Children.Add(border);
                        Grid.SetRow(border, 1); Grid.SetColumn(border, loanNum);

                        loanNum++;
                    }
                }
                #endregion

                #region Peak loan amount
                {
                    border = new Border() { CornerRadius = new CornerRadius(5), Background = Brushes.LightGray, Margin = new Thickness(1), BorderThickness = new Thickness(0), BorderBrush = Brushes.Transparent/* highlighting not applicable to headers */ };
                    sheetHeader = new Label() { Content = International.LocalisedWithComment("Peak loan amount", "Loan report"), FontWeight = FontWeights.Bold, Margin = new Thickness(1), Background = Brushes.Transparent };
                    border.Child = sheetHeader;
                    sheetHeaders.Children.Add(border);
                    Grid.SetRow(border, 2); Grid.SetColumn(border, 0);

                    int loanNum = 0;
                    string cellViewValue;
                    foreach (cLoanReportItem loanReportItem in loanReport)
                    {
                        cellViewValue = string.Empty;
                        // Row 2 holds the peak loan amount. A null value gives an empty cell.
                        if (loanReportItem.PeakLoanAmount.GetValue() != null)
                        {
                            // "c0" formats the value as currency in the current culture with no
                            // decimals, so 125000.6 shows as the culture's symbol followed by
                            // 125,001.
                            cellViewValue = string.Format("{0:c0}", loanReportItem.PeakLoanAmount.GetValue().Value);
                        }
                        border = new Border() { CornerRadius = new CornerRadius(5), Background = ProductType.GetBackgroundColour((loanReportItem.Loan.Name.GetValue() ?? "").ToString()), Margin = new Thickness(1), BorderThickness = new Thickness(0), BorderBrush = Brushes.Transparent /* highlighting not applicable to headers */};
                        
                        sheetHeader = new Label() { Padding = new Thickness(2, 0, 10, 0), HorizontalContentAlignment = HorizontalAlignment.Right, Content = cellViewValue, Background = Brushes.Transparent, Margin = new Thickness(1) };
                        border.Child = sheetHeader;
                        sheet.Children.Add(border);
                        Grid.SetRow(border, 2); Grid.SetColumn(border, loanNum);

                        loanNum++;
                    }
                }
                #endregion

                #region Peak occurs in year
                {
                    border = new Border() { CornerRadius = new CornerRadius(5), Background = Brushes.LightGray, Margin = new Thickness(1), BorderThickness = new Thickness(0), BorderBrush = Brushes.Transparent/* highlighting not applicable to headers */ };
                    // The leading ellipsis marks this label as continuing the row above: row 3
                    // gives the year in which the peak of row 2 occurs.
                    sheetHeader = new Label() { Content = International.LocalisedWithComment("... occurs in year", "Loan report"), FontWeight = FontWeights.Bold, Margin = new Thickness(1), Background = Brushes.Transparent };
                    border.Child = sheetHeader;
                    sheetHeaders.Children.Add(border);
                    Grid.SetRow(border, 3); Grid.SetColumn(border, 0);

                    int loanNum = 0;
                    string cellViewValue;
                    foreach (cLoanReportItem loanReportItem in loanReport)
                    {
                        cellViewValue = string.Empty;
                        if (loanReportItem.PeakLoanAmountOccursInYear.GetValue() != null)
                        {
                            // The nullable value is passed without .Value. Boxing a non-null
                            // nullable boxes the value inside it, so the "#,0" integer format
                            // still applies.
                            cellViewValue = string.Format("{0:#,0}", loanReportItem.PeakLoanAmountOccursInYear.GetValue());
                        }
                        border = new Border() { CornerRadius = new CornerRadius(5), Background = ProductType.GetBackgroundColour((loanReportItem.Loan.Name.GetValue() ?? "").ToString()), Margin = new Thickness(1), BorderThickness = new Thickness(0), BorderBrush = Brushes.Transparent /* highlighting not applicable to headers */};

                        sheetHeader = new Label() { Padding = new Thickness(2, 0, 10, 0), HorizontalContentAlignment = HorizontalAlignment.Right, Content = cellViewValue, Background = Brushes.Transparent, Margin = new Thickness(1) };
                        border.Child = sheetHeader;
                        sheet.Children.Add(border);
                        Grid.SetRow(border, 3); Grid.SetColumn(border, loanNum);

                        loanNum++;
                    }
                }
                #endregion

                #region Peak loan as % of maximum facility
                {
                    border = new Border() { CornerRadius = new CornerRadius(5), Background = Brushes.LightGray, Margin = new Thickness(1), BorderThickness = new Thickness(0), BorderBrush = Brushes.Transparent/* highlighting not applicable to headers */ };
                    sheetHeader = new Label() { Content = International.LocalisedWithComment("Peak loan as % of maximum facility", "Loan report"), FontWeight = FontWeights.Bold, Margin = new Thickness(1), Background = Brushes.Transparent };
                    border.Child = sheetHeader;
                    sheetHeaders.Children.Add(border);
                    Grid.SetRow(border, 4); Grid.SetColumn(border, 0);

                    int loanNum = 0;
                    string cellViewValue;
                    foreach (cLoanReportItem loanReportItem in loanReport)
                    {
                        cellViewValue = string.Empty;
                        // Row 4 shows the peak loan as a fraction of the maximum facility. The
                        // stored value is a ratio, not a percentage.
                        if (loanReportItem.PeakLoanAsPercentageOfMaximumFacility.GetValue() != null)
                        {
                            // The "%" in the format multiplies by 100 and adds the sign, so a
                            // stored 0.853 shows as "85.3 %" and 1.2 shows as "120.0 %".
                            cellViewValue = string.Format("{0:#,0.0 %}", loanReportItem.PeakLoanAsPercentageOfMaximumFacility.GetValue().Value);
                        }
                        border = new Border() { CornerRadius = new CornerRadius(5), Background = ProductType.GetBackgroundColour((loanReportItem.Loan.Name.GetValue() ?? "").ToString()), Margin = new Thickness(1), BorderThickness = new Thickness(0), BorderBrush = Brushes.Transparent/* highlighting not applicable to headers */};

                        sheetHeader = new Label() { Padding = new Thickness(2, 0, 10, 0), HorizontalContentAlignment = HorizontalAlignment.Right, Content = cellViewValue, Background = Brushes.Transparent, Margin = new Thickness(1) };
                        border.Child = sheetHeader;
                        // A ratio above 1, meaning the peak exceeds the facility, turns the text
                        // red. A value of exactly 1 (100.0 %) keeps the default colour.
                        if (loanReportItem.PeakLoanAsPercentageOfMaximumFacility.GetValue() != null)
                        {
                            if (loanReportItem.PeakLoanAsPercentageOfMaximumFacility.GetValue() > 1) { sheetHeader.Foreground = Brushes.Red; }

                        }
                        sheet.Children.Add(border);
                        Grid.SetRow(border, 4); Grid.SetColumn(border, loanNum);

                        loanNum++;
                    }
                }
                #endregion

                #region Maximum loan to value ratio
                {
                    border = new Border() { CornerRadius = new CornerRadius(5), Background = Brushes.LightGray, Margin = new Thickness(1), BorderThickness = new Thickness(0), BorderBrush = Brushes.Transparent/* highlighting not applicable to headers */ };
                    sheetHeader = new Label() { Content = International.LocalisedWithComment("Maximum loan to value ratio", "Loan report"), FontWeight = FontWeights.Bold, Margin = new Thickness(1), Background = Brushes.Transparent };
                    border.Child = sheetHeader;
                    sheetHeaders.Children.Add(border);
                    Grid.SetRow(border, 5); Grid.SetColumn(border, 0);

                    int loanNum = 0;
                    string cellViewValue;
                    foreach (cLoanReportItem loanReportItem in loanReport)
                    {
                        cellViewValue = string.Empty;
                        if (loanReportItem.MaximumLoanToValueRatio.GetValue() != null)
                        {
                            // Row 5 shows the highest loan-to-value ratio, formatted as a
                            // percentage in the same way as row 4 but never coloured red.
                            cellViewValue = string.Format("{0:#,0.0 %}", loanReportItem.MaximumLoanToValueRatio.GetValue());
                        }
                        border = new Border() { CornerRadius = new CornerRadius(5), Background =ProductType.GetBackgroundColour((loanReportItem.Loan.Name.GetValue() ?? "").ToString()), Margin = new Thickness(1), BorderThickness = new Thickness(0), BorderBrush = Brushes.Transparent /* highlighting not applicable to headers */};

                        sheetHeader = new Label() { Padding = new Thickness(2, 0, 10, 0), HorizontalContentAlignment = HorizontalAlignment.Right, Content = cellViewValue, Background = Brushes.Transparent, Margin = new Thickness(1) };
                        border.Child = sheetHeader;
                        sheet.Children.Add(border);
                        Grid.SetRow(border, 5); Grid.SetColumn(border, loanNum);

                        loanNum++;
                    }
                }
                #endregion

                #region Maximum LTV ratio occurs in year
                {
                    border = new Border() { CornerRadius = new CornerRadius(5), Background = Brushes.LightGray, Margin = new Thickness(1), BorderThickness = new Thickness(0), BorderBrush = Brushes.Transparent /* highlighting not applicable to headers */};
                    // Row 6 gives the year in which row 5's maximum occurs, formatted as a grouped
                    // integer.
                    sheetHeader = new Label() { Content = International.LocalisedWithComment("...occurs in year", "Loan report"), FontWeight = FontWeights.Bold, Margin = new Thickness(1), Background = Brushes.Transparent };
                    border.Child = sheetHeader;
                    sheetHeaders.Children.Add(border);
                    Grid.SetRow(border, 6); Grid.SetColumn(border, 0);

                    int loanNum = 0;
                    string cellViewValue;
                    foreach (cLoanReportItem loanReportItem in loanReport)
                    {
                        cellViewValue = string.Empty;
                        if (loanReportItem.MaximumLoanToValueRatioOccursInYear.GetValue() != null)
                        {
                            cellViewValue = string.Format("{0:#,0}", loanReportItem.MaximumLoanToValueRatioOccursInYear.GetValue());
                        }
                        border = new Border() { CornerRadius = new CornerRadius(5), Background = ProductType.GetBackgroundColour((loanReportItem.Loan.Name.GetValue() ?? "").ToString()), Margin = new Thickness(1), BorderThickness = new Thickness(0), BorderBrush = Brushes.Transparent/* highlighting not applicable to headers */ };
                        
                        sheetHeader = new Label() { Padding = new Thickness(2, 0, 10, 0), HorizontalContentAlignment = HorizontalAlignment.Right, Content = cellViewValue, Background = Brushes.Transparent, Margin = new Thickness(1) };
                        border.Child = sheetHeader;
                        sheet.Children.Add(border);
                        Grid.SetRow(border, 6); Grid.SetColumn(border, loanNum);

                        loanNum++;
                    }
                }
                #endregion

                #region LTV ratio excess over lenders maximum
                {
                    border = new Border() { CornerRadius = new CornerRadius(5), Background = Brushes.LightGray, Margin = new Thickness(1), BorderThickness = new Thickness(0), BorderBrush = Brushes.Transparent/* highlighting not applicable to headers */ };
                    sheetHeader = new Label() { Content = International.LocalisedWithComment("...excess over lender's maximum", "Loan report"), FontWeight = FontWeights.Bold, Margin = new Thickness(1), Background = Brushes.Transparent/* highlighting not applicable to headers */ };
                    border.Child = sheetHeader;
                    sheetHeaders.Children.Add(border);
                    Grid.SetRow(border, 7); Grid.SetColumn(border, 0);

                    int loanNum = 0;
                    string cellViewValue;
                    foreach (cLoanReportItem loanReportItem in loanReport)
                    {
                        cellViewValue = string.Empty;
                        if (loanReportItem.MaximumLoanToValueRatioExcessOverLendersMaximum.GetValue() != null)
                        {
                            // The format has three sections, for positive, negative and zero
                            // values. Negative and zero values use a single space, so only a
                            // positive excess shows: 0.05 shows as "5.0 %", while 0 and -0.02 show
                            // blank.
                            cellViewValue = string.Format("{0:#,0.0 %; ; }", loanReportItem.MaximumLoanToValueRatioExcessOverLendersMaximum.GetValue());
                        }
                        border = new Border() { CornerRadius = new CornerRadius(5), Background = ProductType.GetBackgroundColour((loanReportItem.Loan.Name.GetValue() ?? "").ToString()), Margin = new Thickness(1), BorderThickness = new Thickness(0), BorderBrush = Brushes.Transparent /* highlighting not applicable to headers */};

                        sheetHeader = new Label() { Padding = new Thickness(2, 0, 10, 0), HorizontalContentAlignment = HorizontalAlignment.Right, Content = cellViewValue, Background = Brushes.Transparent, Margin = new Thickness(1) };
                        border.Child = sheetHeader;
                        if (loanReportItem.MaximumLoanToValueRatioExcessOverLendersMaximum.GetValue() != null)
                        {
                            // The text turns red only when the excess ratio is above 1, that is,
                            // more than 100 percentage points over the maximum. Any smaller
                            // positive excess keeps the default colour.
                            if (loanReportItem.MaximumLoanToValueRatioExcessOverLendersMaximum.GetValue() > 1) { sheetHeader.Foreground = Brushes.Red; }

                        }
                        sheet.Children.Add(border);
                        Grid.SetRow(border, 7); Grid.SetColumn(border, loanNum);

                        loanNum++;
                    }
                }
                #endregion

                #region Maximum loan to cost (A&W only)
                {
                    border = new Border() { CornerRadius = new CornerRadius(5), Background = Brushes.LightGray, Margin = new Thickness(1), BorderThickness = new Thickness(0), BorderBrush = Brushes.Transparent/* highlighting not applicable to headers */ };
                    // Rows 8 to 10 repeat the pattern of rows 5 to 7 for the loan-to-cost ratio.
                    sheetHeader = new Label() { Content = International.LocalisedWithComment("Maximum loan to cost (A&W only)", "Loan report"), FontWeight = FontWeights.Bold, Margin = new Thickness(1), Background = Brushes.LightGray };
                    border.Child = sheetHeader;
                    sheetHeaders.Children.Add(border);
                    Grid.SetRow(border, 8); Grid.SetColumn(border, 0);

                    int loanNum = 0;
                    string cellViewValue;
                    foreach (cLoanReportItem loanReportItem in loanReport)
                    {
                        cellViewValue = string.Empty;
                        // A null loan-to-cost ratio leaves the cell blank. Any other value is
                        // shown as a percentage with one decimal place.
                        if (loanReportItem.MaximumLoanToCostRatio.GetValue() != null)
                        {
                            cellViewValue = string.Format("{0:#,0.0 %}", loanReportItem.MaximumLoanToCostRatio.GetValue());
                        }
                        border = new Border() { CornerRadius = new CornerRadius(5), Background = ProductType.GetBackgroundColour((loanReportItem.Loan.Name.GetValue() ?? "").ToString()), Margin = new Thickness(1), BorderThickness = new Thickness(0), BorderBrush = Brushes.Transparent /* highlighting not applicable to headers */ };
                        
                        sheetHeader = new Label() { Padding = new Thickness(2, 0, 10, 0), HorizontalContentAlignment = HorizontalAlignment.Right, Content = cellViewValue, Background = Brushes.Transparent, Margin = new Thickness(1) };
                        border.Child = sheetHeader;
                        sheet.Children.Add(border);
                        Grid.SetRow(border, 8); Grid.SetColumn(border, loanNum);

                        loanNum++;
                    }
                }
                #endregion

                #region Maximum Loan to Cost Ratio occurs in year
                {
                    border = new Border() { CornerRadius = new CornerRadius(5), Background = Brushes.LightGray, Margin = new Thickness(1), BorderThickness = new Thickness(0), BorderBrush = Brushes.Transparent/* highlighting not applicable to headers */};
                    sheetHeader = new Label() { Content = International.LocalisedWithComment("...occurs in year", "Loan report"), FontWeight = FontWeights.Bold, Margin = new Thickness(1), Background = Brushes.LightGray };
                    border.Child = sheetHeader;
                    sheetHeaders.Children.Add(border);
                    Grid.SetRow(border, 9); Grid.SetColumn(border, 0);

                    int loanNum = 0;
                    string cellViewValue;
                    foreach (cLoanReportItem loanReportItem in loanReport)
                    {
                        cellViewValue = string.Empty;
                        if (loanReportItem.MaximumLoanToCostRatioOccursInYear.GetValue() != null)
                        {
                            cellViewValue = string.Format("{0:#,0}", loanReportItem.MaximumLoanToCostRatioOccursInYear.GetValue());
                        }
                        border = new Border() { CornerRadius = new CornerRadius(5), Background = ProductType.GetBackgroundColour((loanReportItem.Loan.Name.GetValue() ?? "").ToString()), Margin = new Thickness(1), BorderThickness = new Thickness(0), BorderBrush = Brushes.Transparent /* highlighting not applicable to headers */};

                        sheetHeader = new Label() { Padding = new Thickness(2, 0, 10, 0), HorizontalContentAlignment = HorizontalAlignment.Right, Content = cellViewValue, Background = Brushes.Transparent, Margin = new Thickness(1) };
                        border.Child = sheetHeader;
                        sheet.Children.Add(border);
                        Grid.SetRow(border, 9); Grid.SetColumn(border, loanNum);

                        loanNum++;
                    }
                }
                #endregion

                #region LTC ratio excess over lenders maximum
                {
                    border = new Border() { CornerRadius = new CornerRadius(5), Background = Brushes.LightGray, Margin = new Thickness(1), BorderThickness = new Thickness(0), BorderBrush = Brushes.Transparent/* highlighting not applicable to headers */};
                    sheetHeader = new Label() { Content = International.LocalisedWithComment("...excess over lender's maximum", "Loan report"), FontWeight = FontWeights.Bold, Margin = new Thickness(1), Background = Brushes.LightGray };
                    border.Child = sheetHeader;
                    sheetHeaders.Children.Add(border);
                    Grid.SetRow(border, 10); Grid.SetColumn(border, 0);

                    int loanNum = 0;
                    string cellViewValue;
                    foreach (cLoanReportItem loanReportItem in loanReport)
                    {
                        cellViewValue = string.Empty;
                        if (loanReportItem.MaximumLoanToCostRatioExcessOverLendersMaximum.GetValue() != null)
                        {
                            // The same three-section format as row 7, so a zero or negative
                            // loan-to-cost excess shows as a blank.
                            cellViewValue = string.Format("{0:#,0.0 %; ; }", loanReportItem.MaximumLoanToCostRatioExcessOverLendersMaximum.GetValue());
                        }
                        border = new Border() { CornerRadius = new CornerRadius(5), Background = ProductType.GetBackgroundColour((loanReportItem.Loan.Name.GetValue() ?? "").ToString()), Margin = new Thickness(1), BorderThickness = new Thickness(0), BorderBrush = Brushes.Transparent/* highlighting not applicable to headers */};

                        sheetHeader = new Label() { Padding = new Thickness(2, 0, 10, 0), HorizontalContentAlignment = HorizontalAlignment.Right, Content = cellViewValue, Background = Brushes.Transparent, Margin = new Thickness(1) };
                        border.Child = sheetHeader;
                        if (loanReportItem.MaximumLoanToCostRatioExcessOverLendersMaximum.GetValue() != null)
                        {
                            // Red text again needs an excess ratio above 1; a positive value at or
                            // below 1 is shown in the default colour.
                            if (loanReportItem.MaximumLoanToCostRatioExcessOverLendersMaximum.GetValue() > 1) { sheetHeader.Foreground = Brushes.Red; }

                        }
                        sheet.Children.Add(border);
                        Grid.SetRow(border, 10); Grid.SetColumn(border, loanNum);

                        loanNum++;
                    }
                }
                #endregion

                #region Grant total
                {
                    border = new Border() { CornerRadius = new CornerRadius(5), Background = Brushes.LightGray, Margin = new Thickness(1), BorderThickness = new Thickness(0), BorderBrush = Brushes.Transparent/* highlighting not applicable to headers */ };
                    // Row 11 shows each item's GrantTotal under the localised "Total Subsidy"
                    // label.
                    sheetHeader = new Label() { Content = International.LocalisedWithComment("Total Subsidy", "Loan report"), FontWeight = FontWeights.Bold, Margin = new Thickness(1), Background = Brushes.LightGray };
                    border.Child = sheetHeader;
                    sheetHeaders.Children.Add(border);
                    Grid.SetRow(border, 11); Grid.SetColumn(border, 0);

                    int loanNum = 0;
                    string cellViewValue;
                    foreach (cLoanReportItem loanReportItem in loanReport)
                    {
                        cellViewValue = string.Empty;
                        if (loanReportItem.GrantTotal.GetValue() != null)
                        {
                            // The total is shown as a grouped whole number without a currency
                            // sign, unlike row 2, so 1500 shows as "1,500".
                            cellViewValue = string.Format("{0:#,0}", loanReportItem.GrantTotal.GetValue());
                        }
                        border = new Border() { CornerRadius = new CornerRadius(5), Background = ProductType.GetBackgroundColour((loanReportItem.Loan.Name.GetValue() ?? "").ToString()), Margin = new Thickness(1), BorderThickness = new Thickness(0), BorderBrush = Brushes.Transparent /* highlighting not applicable to headers */};

                        sheetHeader = new Label() { Padding = new Thickness(2, 0, 10, 0), HorizontalContentAlignment = HorizontalAlignment.Right, Content = cellViewValue, Background = Brushes.Transparent, Margin = new Thickness(1) };
                        border.Child = sheetHeader;
                        sheet.Children.Add(border);
                        Grid.SetRow(border, 11); Grid.SetColumn(border, loanNum);

                        loanNum++;
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                // The lambda passes the exception text to the logger. The debug break follows, and
                // the method then returns with whatever cells were already added.
                System.Converter.WriteToLog(() => ex.ToString());
                LandscapeHelper.DebugOnlyBase.Break();
            }
        }

        #region CustomSection Members


        /// <summary>
        /// This section reports no missing questions, so the host never flags it as incomplete.
        /// </summary>
        public override bool ShowMissingQuestions()
        {
            return false;
        }

        #endregion

        /// <summary>
        /// Empties both grids so the cell elements built by RebuildGrid are released before the
        /// base section is disposed.
        /// </summary>
        public override void Dispose()
        {
            // dispose of sheet content
            sheetHeaders.Children.Clear();
            // The grids are emptied in the same way RebuildGrid empties them, but here the rows
            // are cleared before the columns. The order does not matter because every child is
            // already removed.
            sheetHeaders.RowDefinitions.Clear();
            sheetHeaders.ColumnDefinitions.Clear();
            sheet.Children.Clear();
            sheet.RowDefinitions.Clear();
            sheet.ColumnDefinitions.Clear();

            // dispose of elements on control itself (must be last)
            base.Dispose();
        }
    }
}
