/*
 * Builds three spreadsheet views of an appraisal's funding amounts (total, per unit and per
 * person), with one row per funding source and one column per used product type, plus a notes
 * column. ReCalculateSubsidySourcesTable sums the grant inputs of valid units into three shared
 * dictionaries, which RebuildGrid and the FundingCell objects read through GetTotalSource,
 * GetTotalProduct and GetFundingAmount. RecalculateAndRebuild runs the recalculation, the grid
 * rebuild and the HasSubsidy refresh, in that order, on the dispatcher captured in Loaded, so that
 * path does nothing before the control has loaded. Appraisal, header, subsidy and TCI changes and
 * source combo edits drive these rebuilds, and combo and cell interactions are passed on through
 * ElementChanged.
 */
#pragma warning restore 1591

namespace ProValPlugin.Sections
{
    using MibeTo;
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Media;
    using System.Windows.Threading;
    using Interfaces;
    using LandscapeHelper;
    using SelleRia;
    using ProValLS.BusinessRules;
    using DRABETRO.BL.Core;

    /// <summary>
    /// This is a Funding sheet, it will show up on your user control.
    /// </summary>
    public partial class Funding : UserControl
    {
        /// <summary>
        /// Parameterless delegate used to wrap methods for Dispatcher.Invoke.
        /// </summary>
        private delegate void ReCalc();
        /// <summary>
        /// Maps a product type name to a map from funding source to summed amount;
        /// ReCalculateSubsidySourcesTable rebuilds it and GetFundingAmount reads it.
        /// </summary>
        private Dictionary<string, Dictionary<string, decimal>> dkd;
        /// <summary>
        /// Maps a funding source to its total across all product types. It is null until the first
        /// recalculation, and RebuildGrid reads it for the notes column, so RecalculateAndRebuild
        /// fills it before rebuilding.
        /// </summary>
        Dictionary<string, decimal> totalOfSources;
        /// <summary>
        /// Maps a product type name to its total across all sources; the total row reads it through
        /// GetTotalProduct.
        /// </summary>
        Dictionary<string, decimal> totalOfProducts;

        /// <summary>
        /// Assigning Appraisal calls OnAppraisalChanged, which runs Initialise to subscribe to the
        /// appraisal's events and recalculate.
        /// </summary>
        public static readonly DependencyProperty AppraisalProperty =
            DependencyProperty.Register("Appraisal", typeof(cBusinessAppraisal), typeof(Funding),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnAppraisalChanged));

        /// <summary>
        /// Set by RecalcHasSubsidy after each rebuild, from whether any source has a total entry.
        /// </summary>
        public static readonly DependencyProperty HasSubsidyProperty =
            DependencyProperty.Register("HasSubsidy", typeof(bool), typeof(Funding), new UIPropertyMetadata(false));

        /// <summary>
        /// The default heading is the localised text, evaluated once when the property is
        /// registered.
        /// </summary>
        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header", typeof(string), typeof(Funding),
                new UIPropertyMetadata("Funding Analysis".LocalisedWithComment("title")));

        
        /// <summary>
        /// Raised when a source combo gets focus or a mouse up, and when a cell's combo changes;
        /// the event arguments carry the element involved.
        /// </summary>
        public event ElementChanged ElementChanged;

        /// <summary>
        /// Raises ElementChanged only when at least one handler is attached.
        /// </summary>
        private void NotifyElementChanged(object sender, ElementChangedEventArgs e)
        {
            if (ElementChanged != null)
            {
                ElementChanged(sender, e);
            }
        }

        /// <summary>
        /// Initialises a new instance of the Funding class.
        /// </summary>
        public Funding()
        {
            // Loads the XAML-defined sheets (sheetTotal, sheetPerUnit, sheetPerPerson) used by
            // RebuildGrid.
            this.InitializeComponent();
            // The dispatcher and the first build wait for Loaded, because the sheets must exist
            // before they are filled.
            this.Loaded += Funding_Loaded;
        }

        private void Funding_Loaded(object sender, RoutedEventArgs e)
        {
            // Captures the dispatcher of the thread raising Loaded. RecalculateAndRebuild and the
            // TCI handler return early while this is still null.
            CurrentDispatcher = Dispatcher.CurrentDispatcher;
            sheetTotal.TotalColumnHeaderText = "Total".LocalisedWithComment("Column header");
            // First full build once the control is in the visual tree.
            RecalculateAndRebuild();
        }
        
        /// <summary>
        /// A block of landscape business rules.
        /// </summary>
        public cBusinessAppraisal Appraisal
        {
            get
            {
                return (cBusinessAppraisal)GetValue(AppraisalProperty);
            }

            set
            {
                SetValue(AppraisalProperty, value);
            }
        }

        /// <summary>
        /// Called by WPF whenever the Appraisal value changes, including when
        /// ReCalculateSubsidySourcesTable sets it from DataContext.
        /// </summary>
        private static void OnAppraisalChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Funding)d).Initialise();
        }

        public bool HasSubsidy
        {
            get
            {
                return (bool)GetValue(HasSubsidyProperty);
            }
            set
            {
                SetValue(HasSubsidyProperty, value);
            }
        }

        /// <summary>
        /// A block of text to act as the heading.
        /// </summary>
        public string Header
        {
            get { return (string)GetValue(HeaderProperty); }
            set
            {
                SetValue(HeaderProperty, value);
                // Changing the heading also re-runs Initialise, which does nothing while no
                // appraisal is set.
                Initialise();
            }
        }

        /// <summary>
        /// Gives the appraisal-wide divisor for a view: 1 for Total, the appraisal's SumUnits for
        /// Unit and its TotalPersons for Person. Any other type, such as Notes, or a missing
        /// appraisal yields 1. For example, a source total of 60000 with SumUnits of 20 shows as
        /// 3000 in the per-unit sheet.
        /// </summary>
        public decimal DivisorValue(AnalysisType divisor)
        {
            if (Appraisal == null) return 1M;

            switch (divisor)
            {                
                case AnalysisType.Total:
                    return 1M;
                case AnalysisType.Unit:
                    return Appraisal.SumUnits;
                case AnalysisType.Person:
                    return Appraisal.TotalPersons;
            }

            return 1M;
        }

        public void Initialise()
        {
            // Without an appraisal there is nothing to subscribe to or calculate.
            if (Appraisal == null) return;
            Appraisal.SubsidyChanged += Appraisal_SubsidyChanged;
            Appraisal.UseCalculatedTCIHasChanged += Appraisal_UseCalculatedTCIHasChanged;
            // Recalculates straight away, so the dictionaries are filled even when the control has
            // not loaded yet and RecalculateAndRebuild below returns early.
            this.CalculateSubsidySourcesTable();
            this.RecalculateAndRebuild();
        }

        private void Appraisal_UseCalculatedTCIHasChanged(object sender, EventArgs e)
        {
            // Before Loaded there is no dispatcher and no grid to update.
            if (CurrentDispatcher == null) return;

            // A TCI change only affects which TCI cells are read-only, so the grid is rebuilt
            // without recalculating the dictionaries.
            CurrentDispatcher.Invoke(new ReCalc(RebuildGrid));
        }

        private void Appraisal_SubsidyChanged(object sender, EventArgs e)
        {


            RecalculateAndRebuild();
        }

        Dispatcher CurrentDispatcher { get; set; }

        /// <summary>
        /// Recalculates and rebuilds only for the subsidy, unit and person properties listed,
        /// ignoring all other property changes.
        /// </summary>
        private void Funding_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "TotalSubsidy"
                || e.PropertyName == "SumUnits"
                || e.PropertyName == "TotalPersons"
                || e.PropertyName == "TriggerSubsidyUpdate"
                )
            {
                RecalculateAndRebuild();
            }
        }

        internal void RecalcHasSubsidy()
        {
            // Sources whose grant values were all null never get an entry in totalOfSources, so
            // they do not count towards HasSubsidy.
            HasSubsidy = (totalOfSources != null && totalOfSources.Count > 0);
        }

        internal void RecalculateAndRebuild()
        {
            // Before Loaded there is no dispatcher to marshal onto, and no built grid.
            if (CurrentDispatcher == null) {
                return;
            }
            // Invoke runs each step synchronously in order: the recalculation fills the
            // dictionaries, the rebuild reads them, and RecalcHasSubsidy reads totalOfSources
            // last.
            CurrentDispatcher.Invoke(new ReCalc(this.RecalculateAll));
            CurrentDispatcher.Invoke(new ReCalc(this.RebuildGrid));
            CurrentDispatcher.Invoke(new ReCalc(this.RecalcHasSubsidy));

        }
        private void UsedFundingSources_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RecalculateAndRebuild();
        }

        private void RecalculateAll()
        {
            this.CalculateSubsidySourcesTable();
        }

        private void UsedProductTypes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RecalculateAndRebuild();
        }

        internal void RebuildGrid()
        {
            if (Appraisal == null) return;
            // Runs before the three sheets are built, since each of them reads AllFundingSources
            // and UsedProductTypes from the appraisal.
            Appraisal.CalculateUsedFundingSources();

            RebuildGrid(sheetTotal, AnalysisType.Total);
            RebuildGrid(sheetPerUnit, AnalysisType.Unit);
            RebuildGrid(sheetPerPerson, AnalysisType.Person);
        }

        /// <summary>
        /// Both focus and mouse up on a header combo report the combo through ElementChanged.
        /// </summary>
        private void hookupComboChanged(DRABETROCombo cb)
        {
            cb.GotFocus += cb_GotFocus;
           cb.MouseUp += cb_MouseUp;
        }

        private void cb_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            NotifyElementChanged(this, new ElementChangedEventArgs(sender));
        }

        private void cb_GotFocus(object sender, RoutedEventArgs e)
        {
            NotifyElementChanged(this, new ElementChangedEventArgs(sender));
           
        }

        /// <summary>
        /// Overload for grid cells: the cell's own combo change event is passed on with the cell as
        /// sender.
        /// </summary>
        private void hookupComboChanged(Cell cell)
        {
            cell.DRABETROComboChanged += this.cell_DRABETROComboChanged;
        }

        private void cell_DRABETROComboChanged(object sender, EventArgs e)
        {
            NotifyElementChanged(sender, new ElementChangedEventArgs(sender));
        }

        /// <summary>
        /// Rebuilds one sheet from scratch. It adds a row per AllFundingSources entry, then a count
        /// row at the top for the Unit and Person views, then a total row at the bottom. Columns
        /// are the used product types plus notes, next to the sheet's own total column. Example:
        /// with 3 sources, 2 product types and Unit, there are 3 columns and 5 rows: Units, the 3
        /// sources, and Total.
        /// </summary>
        internal void RebuildGrid(DRABETROSheet sheet, AnalysisType divisor)
        {
            // Clears the rows so repeated rebuilds do not stack duplicates.
            sheet.Rows = 0;
            sheet.Columns = this.Appraisal.UsedProductTypes.Count + 1;

            if (sheet.Columns == 0)
            {
                return;
            }

            for (int i = 0; i < Appraisal.AllFundingSources.Count; i++)
            {
                string fundingSource = Appraisal.AllFundingSources[i];

                // add the row
                MibeTo.DRABETROSheetTreeItem row = sheet.Sheet.InsertRowInPosition(i);

                // format the row
                ContentControl cc = row.Header;
                // Rows follow the appraisal's read-only mode; the cells below copy this flag.
                row.IsRowReadOnly = Appraisal.Appraisal.OpenInReadOnlyMode;

                //create editable header cell content:
                // stackpanel
                //   button
                //   combobox

                DRABETROCombo sdscb = new DRABETROCombo
                {
                    Value = fundingSource,
                    MinWidth = 40.0,
                };

                // The header combo reports focus and clicks through ElementChanged like the grid
                // cells do.
                hookupComboChanged(sdscb);

                // The combo offers the appraisal's unique subsidy source names.
                sdscb.ItemsSource = Appraisal.SubsidySources.UniqueSources;

                StackPanel sp = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Margin = new Thickness(-36.0, 0.0, 0.0, 0.0),
                    VerticalAlignment = VerticalAlignment.Center
                };
               
                // The spread button appears only when the combined cashflow is shown. Its Tag
                // carries the per-source spreader, which Spread_Click passes to the popup.
                if (Appraisal.ShowCombinedCashflow)
                {
                    SpreadableBase spreader = Appraisal.BusinessSubsidyPerUnitTotals[fundingSource];
                    var spreadbutton = SpreaderHelper.createSpreadButton(spreader);

                    ToggleButton spreadButton = new ToggleButton
                    {
                        Tag = spreader,
                        ToolTip = "Spread".LocalisedWithComment("Spread costs"),
                        Width = 50.0,
                        Height = 25.0,
                        VerticalAlignment = VerticalAlignment.Center,
                        Content = spreadbutton
                    };
    
                    spreadButton.Click += Spread_Click;

                    sp.Children.Add(spreadButton);
                }

                
                // The negative left margin on the panel shifts the header content left within the
                // row header.
                cc.FontSize = 12.0;
                sp.Children.Add(sdscb);
                cc.Content = sp;

                //end item

                sdscb.Tag = sdscb.Text;
                // Tag keeps the combo's text from when the row was built, and
                // sourceCombo_ValueChanged treats it as the previous source name.
                sdscb.ValueChanged += sourceCombo_ValueChanged;
               
                //the total column

                Cell totalCell = row.Total as Cell;
                // The total column is used only when it is a Cell; it shows the source total
                // divided by the view's appraisal-wide divisor.
                if (totalCell != null) 
                {
                    totalCell.IsReadOnly = true;
                    totalCell.Format = "c0";
                    totalCell.TextAlignment = TextAlignment.Right;
                    totalCell.Foreground = SystemColors.ControlTextBrush;
                    totalCell.FontWeight = FontWeights.Bold;
                    totalCell.DefaultBackground = Application.Current.Resources["Default_Cell_Background"] as Brush;
                    // Example: a source total of 90000 shows as 90000 in Total, and as 4500 in per
                    // unit when the appraisal has 20 units.
                    totalCell.Value = Converter.DivideWithPrecision(GetTotalSource(fundingSource), DivisorValue(divisor));
                }
                                
                for (int j = 0; j < Appraisal.UsedProductTypes.Count; j++)
                {
                    Cell c = row.RowContainer.Cells[j];
                    c.TextAlignment = TextAlignment.Right;
                    c.IsReadOnly = row.IsRowReadOnly;

                    // When the appraisal uses a calculated TCI, the TCI row is locked even when
                    // the row itself is editable; the name match ignores case.
                    if (string.Equals("TCI", fundingSource, StringComparison.InvariantCultureIgnoreCase) && Appraisal.UseCalculatedTCI)
                    {
                        c.IsReadOnly = true;
                    }

                    c.Format = "c0";
                    // The cell background follows the product type's ptName through the
                    // string-to-brush converter.
                    c.SetOneWayBinding(Cell.DefaultBackgroundProperty, Appraisal.UsedProductTypes[j], "ptName", new QuestionGrid.StringToBrushConverter());

                    switch (divisor)
                    {
                        case AnalysisType.Unit:
                            decimal unitTypeCount = (decimal)this.SumUnits(Appraisal.UsedProductTypes[j].ptName);
                            break;
                        case AnalysisType.Person:
                        {
                            decimal personCount = (decimal)this.SumPersons(Appraisal.UsedProductTypes[j].ptName);
                            break;
                        }
                    }
                    // Each amount cell gets its own storage and a FundingCell that knows its
                    // product type and source, and CalculateValue is asked to fill it for this
                    // view's divisor.
                    LightSubsidy source = new LightSubsidy(c);
                  
                    c.Storage = source;

                    FundingCell fc = new FundingCell(Appraisal)
                    {
                        Funding = this,
                        Cell = c,
                        ProductType = Appraisal.UsedProductTypes[j].ptName,
                        FundingSource = fundingSource
                    };

                    hookupComboChanged(fc.Cell);
                    fc.CalculateValue(divisor);
                    c.ValueChanged += cell_ValueChanged;
                }

                // The notes column sits right after the product columns, at index Count.
                int x = Appraisal.UsedProductTypes.Count;

                // notes column
                Cell notesCell = row.RowContainer.Cells[x];
                notesCell.TextAlignment = TextAlignment.Left;

                // Notes can be edited only when the source has a non-zero total and the row is not
                // read-only; the background shows which case applies.
                bool nonZerovalue = totalOfSources.ContainsKey(fundingSource) ? totalOfSources[fundingSource] != 0 : false;
                notesCell.IsReadOnly = row.IsRowReadOnly || !nonZerovalue;

                notesCell.DefaultBackground = notesCell.IsReadOnly ? Application.Current.Resources["ReadOnly_Cell_Background"] as Brush :
                                              Application.Current.Resources["Default_Cell_Background"] as Brush;

                LightSubsidy notesSource = new LightSubsidy(notesCell);
                notesCell.Storage = notesSource;

                // The notes entry uses the localised "Notes" text as its product type and is
                // calculated with AnalysisType.Notes.
                FundingCell notesEntry = new FundingCell(Appraisal)
                {
                    Funding = this,
                    Cell = notesCell,
                    ProductType = "Notes".LocalisedWithComment(""),
                    FundingSource = Appraisal.AllFundingSources[i]
                };

                hookupComboChanged(notesEntry.Cell);
                notesEntry.CalculateValue(AnalysisType.Notes);
                notesCell.ValueChanged += cell_ValueChanged;
            }

            // The count rows are inserted at position 0 after the source rows exist, so they end
            // up above them; TopFrozenRows later pins them.
            switch (divisor)
            {
                case AnalysisType.Unit:
                    {
                        // unit count row - in sepparate loop so they are at the top
                        MibeTo.DRABETROSheetTreeItem row = sheet.Sheet.InsertRowInPosition(0);
                        row.Header.Content = "Units".LocalisedWithComment("The total number of properties");

                        for (int i = 0; i < Appraisal.UsedProductTypes.Count; i++)
                        {
                            Cell c = row.RowContainer.Cells[i];
                            hookupComboChanged(c);
                            c.TextAlignment = TextAlignment.Right;
                            c.IsReadOnly = true;
                            c.DefaultBackground = Application.Current.Resources["ReadOnly_Cell_Background"] as Brush;
                            // Units for this product type alone; the cell is display-only.
                            c.Value = SumUnits(Appraisal.UsedProductTypes[i].ptName);
                        }

                        // blank cell in notes column
                        row.RowContainer.Cells[Appraisal.UsedProductTypes.Count].IsReadOnly = true;

                        Cell totalCell = row.Total as Cell;
                        if (totalCell != null)
                        {
                            totalCell.IsReadOnly = true;
                            totalCell.Format = "0";
                            totalCell.TextAlignment = TextAlignment.Right;
                            totalCell.Foreground = SystemColors.ControlTextBrush;
                            totalCell.FontWeight = FontWeights.Bold;
                            totalCell.DefaultBackground = Application.Current.Resources["ReadOnly_Cell_Background"] as Brush;
                            // SumUnits(null) counts the units of all valid unit types.
                            totalCell.Value = this.SumUnits(null);
                        }

                    }
                    break;

                case AnalysisType.Person:
                    {
                        // units person count row - in sepparate loop so they are at the top
                        MibeTo.DRABETROSheetTreeItem row = sheet.Sheet.InsertRowInPosition(0);
                        row.Header.Content = "Persons";

                        for (int i = 0; i < Appraisal.UsedProductTypes.Count; i++)
                        {
                            Cell c = row.RowContainer.Cells[i];
                            hookupComboChanged(c);
                           
                            c.TextAlignment = TextAlignment.Right;
                            c.IsReadOnly = true;
                            c.DefaultBackground = Application.Current.Resources["ReadOnly_Cell_Background"] as Brush;
                            // Persons for this product type are units times persons per unit,
                            // summed over its valid unit types.
                            c.Value = SumPersons(Appraisal.UsedProductTypes[i].ptName);

                        }
                        // blank cell in notes column
                         Cell notesCell = row.RowContainer.Cells[Appraisal.UsedProductTypes.Count];
                         notesCell.IsReadOnly = true;
                         notesCell.DefaultBackground = Application.Current.Resources["ReadOnly_Cell_Background"] as Brush;

                        Cell totalCell = row.Total as Cell;
                        if (totalCell != null)
                        {
                            totalCell.IsReadOnly = true;
                            totalCell.Format = "0";
                            totalCell.TextAlignment = TextAlignment.Right;
                            totalCell.Foreground = SystemColors.ControlTextBrush;
                            totalCell.FontWeight = FontWeights.Bold;
                            totalCell.DefaultBackground = Application.Current.Resources["ReadOnly_Cell_Background"] as Brush;
                            // SumPersons(null) covers all valid unit types.
                            totalCell.Value = this.SumPersons(null);
                        }
                    }
                    break;

            }

            {
                // Add total row - in separate loop to make sure it is at the end
                MibeTo.DRABETROSheetTreeItem row = sheet.Sheet.InsertRowInPosition(sheet.Rows);
                // Row inserted at the current row count, so it always follows the source and count
                // rows.
                ContentControl totalHeaderCell = row.Header;

              

                StackPanel sp = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Margin = new Thickness(-36.0, 0.0, 0.0, 0.0),
                    VerticalAlignment = VerticalAlignment.Center
                };

                // The total row's spread button works on the appraisal-wide SubsidySpreading. When
                // its popup closes, ParentSpread_Click's handler copies that spreading to every
                // per-unit spreader.
                if (Appraisal.ShowCombinedCashflow)
                {
                    SpreadableBase spreadableBase = Appraisal.SubsidySpreading;
                    var spreadbutton = SpreaderHelper.createSpreadButton(spreadableBase);

                    ToggleButton spreadButton = new ToggleButton
                    {
                        Tag = spreadableBase,
                        ToolTip = "Spread".LocalisedWithComment("Spread costs"),
                        Width = 50.0,
                        Height = 25.0,
                        VerticalAlignment = VerticalAlignment.Center,
                        Content = spreadbutton
                    };

               

                    spreadButton.Click += ParentSpread_Click;
                    sp.Children.Add(spreadButton);
                   
                }


                TextBlock conBlock = new TextBlock
                {
                    Text = "Total".LocalisedWithComment(""),
                    TextWrapping = TextWrapping.Wrap
                };

                // The label names the view; Total keeps the plain text.
                if (divisor == AnalysisType.Person)
                {
                    conBlock.Text = "Total per Person".LocalisedWithComment("");
                }

                if (divisor == AnalysisType.Unit)
                {
                    conBlock.Text = "Total per Unit".LocalisedWithComment("");
                }

                sp.Children.Add(conBlock);
                totalHeaderCell.Content = sp;


                // The same loop also sets each product column header to the product type name.
                for (int i = 0; i < Appraisal.UsedProductTypes.Count; i++)
                {
                    string str = Appraisal.UsedProductTypes[i].ptName;

                    sheet.GetColumnElement(i).Content = new TextBlock
                    {
                        Text = str,
                        TextWrapping = TextWrapping.Wrap,
                        FontSize = 14.0
                    };

                    Cell c = row.RowContainer.Cells[i];

                    hookupComboChanged(c);

                    c.TextAlignment = TextAlignment.Right;
                    c.IsReadOnly = true;
                    c.DefaultBackground = Application.Current.Resources["ReadOnly_Cell_Background"] as Brush;
                    c.Format = "c0";
                    // The per-product divisor is 1 in Total, and that product's own unit or person
                    // count in the other views.
                    decimal divisorValue = 1;

                    switch (divisor)
                    {
                        case AnalysisType.Unit:
                            divisorValue = SumUnits(Appraisal.UsedProductTypes[i].ptName);
                            break;
                        case AnalysisType.Person:
                            divisorValue = SumPersons(Appraisal.UsedProductTypes[i].ptName);
                            break;
                    }
                    // A product with no units or persons gets an empty cell instead of a division
                    // by zero.
                    if (divisorValue == 0)
                    {
                        c.Value = null;
                    }
                    else 
                    { 
                        // Example: a product total of 50000 over 10 units shows as 5000 per unit.
                        c.Value = Converter.DivideWithPrecision(GetTotalProduct(Appraisal.UsedProductTypes[i].ptName), divisorValue);
                    }
                }


                // The notes column has no total.
                row.RowContainer.Cells[Appraisal.UsedProductTypes.Count].IsReadOnly = true;


                int y = Appraisal.UsedProductTypes.Count;
                sheet.GetColumnElement(y).Content = new TextBlock
                {
                    Text = "Notes".LocalisedWithComment(""),
                    TextWrapping = TextWrapping.Wrap,
                    FontSize = 14.0
                };

                // The grand total comes from the appraisal's TotalSubsidy rather than from the
                // source dictionaries, divided by the view's appraisal-wide divisor.
                Cell totalRowTotalCell = row.Total as Cell;
                totalRowTotalCell.TextAlignment = TextAlignment.Right;
                totalRowTotalCell.IsReadOnly = true;
                totalRowTotalCell.DefaultBackground = Application.Current.Resources["ReadOnly_Cell_Background"] as Brush;
                totalRowTotalCell.Format = "c0"; 
                totalRowTotalCell.Value = Converter.DivideWithPrecision(this.Appraisal.TotalSubsidy.GetValue(), DivisorValue(divisor));
            }

            // Only the Unit and Person views have a count row to keep frozen at the top.
            if (divisor == AnalysisType.Total)
            {
                sheet.TopFrozenRows = 0;
            }
            else
            {
                sheet.TopFrozenRows = 1;
            }
            // The total row stays visible at the bottom in every view.
            sheet.BottomFrozenRows = 1;


        }

        /// <summary>
        /// Opens or closes the spreading popup for a spread button. It reuses the Popup already
        /// held in the button's parent panel or creates one around a cLightCashflowSpreadPopup. It
        /// then toggles the open state, marks the spreader as being edited while open, and binds
        /// IsOpen both ways to the content.
        /// </summary>
        private Popup generateSpreadPopup(ToggleButton button)
        {
            Converter.WriteToLog(() => { return "Spread clicked"; });

            // Returns null for a non-button sender, or a button whose Tag is not a spreader, so
            // callers must check the result.
            if (button == null)
            {
                return null;
            }

            var spreader = button.Tag as SpreadableBase;

            if (spreader == null)
            {
                return null;
            }

            Panel owner = button.Parent as Panel;
            Popup popUp = null;

            // The first popup child found is reused, so repeated clicks toggle the same popup.
            foreach (var child in owner.Children)
            {
                if (child is Popup)
                {
                    popUp = child as Popup;
                    break;
                }
            }

            if (popUp == null)
            {
                popUp = new Popup();
                var content = new cLightCashflowSpreadPopup
                {
                    DataContext = spreader
                };
                popUp.Child = content;
                owner.Children.Add(popUp);
            }

            var contents = popUp.Child as cLightCashflowSpreadPopup;




            // The spreader is set again every time, so the content always shows the clicked
            // button's data.
            contents.Data = spreader;
            // The content's flag, the popup and the spreader's IsBeingEdited all take the toggled
            // state.
            contents.IsPopupOpen = !contents.IsPopupOpen;
            popUp.IsOpen = contents.IsPopupOpen;
            spreader.IsBeingEdited.SetValue(contents.IsPopupOpen);
            // The two-way binding keeps IsOpen and the content's IsPopupOpen in step when either
            // side closes the popup.
            popUp.SetBinding(Popup.IsOpenProperty, new Binding("IsPopupOpen") { Source = popUp.Child, Mode = BindingMode.TwoWay });

            // Closing the popup triggers the appraisal's combined cashflow calculation.
            popUp.Closed += Popup_Closed;

            return popUp;
        }

        private void Popup_Closed(object sender, EventArgs e)
        {
            // Does nothing when no appraisal is set.
            Appraisal?.TriggerCombinedCashflowCalculation();
        }

        private void ParentSpread_Click(object sender, RoutedEventArgs e)
        {
            Popup popup = generateSpreadPopup(sender as ToggleButton);

            if (popup != null)
            { 
                // The parent popup also gets the handler that copies the total spreading down to
                // the per-unit totals.
                popup.Closed += SpreadPopup_Closed;
            }

        }

        private void SpreadPopup_Closed(object sender, EventArgs e)
        {

            // Ignores senders that are not popups.
            if (sender is Popup == false) return;

            SpreadableBase parentSpread = Appraisal.SubsidySpreading;
            cSubsidyTotalPerUnits perUnitSpreads = Appraisal.BusinessSubsidyPerUnitTotals;

            // Without a parent spreading there is nothing to copy.
            if (parentSpread == null)
            {
                return;
            }

            if (perUnitSpreads != null)
            {
                // Each per-unit total takes over the parent's spreading through CopyFrom; a null
                // collection is skipped.
                foreach (cSubsidyTotalPerUnit totalPerUnitSpread in perUnitSpreads)
                {
                    totalPerUnitSpread.CopyFrom(parentSpread);
                }
            }
        }

        private void Spread_Click(object sender, RoutedEventArgs e)
        {
            // Per-source buttons only toggle the popup; nothing is copied when it closes.
            generateSpreadPopup(sender as ToggleButton);
            
            
        }

        private void cell_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            Cell c = sender as Cell;
            // Ignores senders that are not cells.
            if (c == null)
            {
                return;
            }
            var binding = c.GetBindingExpression(Cell.ValueProperty);
            object obj = binding.DataItem;
         }

        private void sourceCombo_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            // A cleared combo leaves the data and grid unchanged.
            if (e.NewValue == null) return;

            //Everytime the subsidy source is changed, we basically need to delete all the cells in that row and re-add all the source values 
            //the sources of the ui are not bound directly, rather there is an observable collection so to change the underlying model
            //we can do this the source combo changes.

            string oldSource = (sender as DRABETROCombo).Tag as string;
            string newSource = e.NewValue.ToString();

            // Renames the source on every grant input, in all units, that matched the old name.
            // ToList takes a snapshot before the values change. Example: renaming "Grant A" to
            // "Grant B" moves every "Grant A" amount to "Grant B".
            if (oldSource != newSource)
            {
                foreach (cUnitType unit in Appraisal.AllUnits)
                {
                    foreach (cSubsidyValue sourceValue in unit.UnitGrantInput.Where(i => i.Source.GetValue() == oldSource).ToList())
                    {
                        sourceValue.Source.SetValue(newSource);
                    }
                }
            }

            // Rebuilds the grid without rerunning ReCalculateSubsidySourcesTable.
            RebuildGrid();
        }
                
        private decimal GetTotalSource(string source)
        {
            // Returns 0 for a null source or a source with no entry.
            if ((source != null) && totalOfSources.ContainsKey(source))
            {
                return totalOfSources[source];
            }

            return 0;
        }

        private decimal GetTotalProduct(string product)
        {
            // Returns 0 for a product type with no entry.
            if (totalOfProducts.ContainsKey(product))
            {
                return totalOfProducts[product];
            }

            return 0;
        }

        internal int SumUnits(string productType)
        {
            // A null or empty product type sums the units of all valid unit types; a null unit
            // count counts as 0.
            if (String.IsNullOrEmpty(productType))
            {
                return Appraisal.ValidUnits.Sum(u => (u.Units.GetValue() ?? 0));
            }
            // Otherwise only unit types whose product type name matches exactly are summed.
            return Appraisal.ValidUnits.Where(u => u.DrabetroProductTypeObject.GetValue().ptName == productType).Sum(u => (u.Units.GetValue() ?? 0));
        }
        
        internal int SumPersons(string productType)
        {
            // Persons are units times persons per unit, with nulls as 0. Example: 4 units of 3
            // persons plus 2 units of 2 persons gives 16.
            if (String.IsNullOrEmpty(productType))
            {
                return Appraisal.ValidUnits.Sum(u => (u.Units.GetValue() ?? 0) * (u.Persons.GetValue() ?? 0));
            }
            return Appraisal.ValidUnits.Where(u => u.DrabetroProductTypeObject.GetValue().ptName == productType).Sum(u => (u.Units.GetValue() ?? 0) * (u.Persons.GetValue() ?? 0));
        }



        internal void CalculateSubsidySourcesTable()
        {
                // Delegates to ReCalculateSubsidySourcesTable.
                ReCalculateSubsidySourcesTable();
        }

       

        /// <summary>
        /// Rebuilds the three dictionaries from scratch. For each used product type it sums, per
        /// source, units times the grant amount of each valid unit type. Example: a unit type with
        /// 10 units and a grant of 5000 from "Grant A" adds 50000 to that product's "Grant A"
        /// entry, to the "Grant A" source total and to the product total.
        /// </summary>
        internal void ReCalculateSubsidySourcesTable()
        {
            try
            {
                lock (this)
                {
                    // With the divisor fixed to Total, divisorVal is 1 whenever the product has a
                    // valid unit type. The amount loop walks the same unit types, so it never runs
                    // while divisorVal is still 0.
                    AnalysisType divisor = AnalysisType.Total;
                    // Fresh dictionaries on every run, so removed sources or products disappear.
                    this.dkd = new Dictionary<string, Dictionary<string, decimal>>();
                    totalOfProducts = new Dictionary<string, decimal>();
                    totalOfSources = new Dictionary<string, decimal>();

                    if (Appraisal == null)
                    {
                        // Assigning Appraisal here fires OnAppraisalChanged, which runs
                        // Initialise.
                        Appraisal = DataContext as cBusinessAppraisal;
                    }

                    foreach (IProductType product in Appraisal.UsedProductTypes)
                    {

                        Dictionary<string, decimal> dk = new Dictionary<string, decimal>();

                        // A product type name that repeats in UsedProductTypes is processed only
                        // once.
                        if (!this.dkd.ContainsKey(product.ptName))
                        {
                            this.dkd.Add(product.ptName, dk);

                            // GET DIVISOR FOR FUNDING
                            decimal divisorVal = 0.0M;

                            foreach (cUnitType unit in Appraisal.ValidUnits.Where(u => u.DrabetroProductTypeObject.GetValue().ptName == product.ptName))
                            {
                                switch (divisor)
                                {
                                    case AnalysisType.Total:
                                        divisorVal = 1;
                                        break;
                                    case AnalysisType.Unit:
                                        divisorVal += unit.Units.GetValue() ?? 0M;
                                        break;
                                    case AnalysisType.Person:
                                        divisorVal += (unit.Units.GetValue() ?? 0M) * (unit.Persons.GetValue() ?? 0M);
                                        break;
                                }

                            }

                            decimal total = 0.0M;

                            foreach (cUnitType unit in Appraisal.ValidUnits.Where(u => u.DrabetroProductTypeObject.GetValue().ptName == product.ptName))
                            {
                                foreach (cSubsidyValue val in unit.UnitGrantInput)
                                {
                                    string source = "";

                                    // Grant inputs without a source are grouped under the
                                    // localised "Other".
                                    if (val.Source.GetValue() == null) source = "Other".LocalisedWithComment("");
                                    else source = val.Source.GetValue();

                                    decimal? value = ((unit.Units.GetValue() ?? 0M)) * Converter.DivideWithPrecision(val.Amount.GetValue(), divisorVal);

                                    // A new source key is added only for a non-null value; later
                                    // null values add 0 to an existing key.
                                    if (dk.ContainsKey(source))
                                    {
                                        dk[source] += value ?? 0M;
                                    }
                                    else
                                    {
                                        if (value != null)
                                        {
                                            dk.Add(source, (decimal)value);
                                        }
                                    }

                                    if (totalOfSources.ContainsKey(source))
                                    {
                                        // The amount is scaled by divisorVal, which is 1 here, so
                                        // the source total matches the product-level amounts.
                                        totalOfSources[source] += divisorVal * (value ?? 0M);
                                    }
                                    else
                                    {
                                        if (value != null)
                                        {
                                            totalOfSources.Add(source, divisorVal * (decimal)value);
                                        }

                                    }

                                    // The product total collects every source's amount for this
                                    // product type.
                                    total += value ?? 0M;
                                }
                            }
                            if (totalOfProducts.ContainsKey(product.ptName))
                            {
                                totalOfProducts[product.ptName] += total;
                            }
                            else
                            {
                                totalOfProducts.Add(product.ptName, total);
                            }
                        }

                    }
                }
            }
            catch (Exception exception)
            {
                // Any failure is passed to Break and not rethrown, leaving whatever the
                // dictionaries held at that point.
                exception.Break();
            }
        }

                
        /// <summary>
        /// Returns the summed amount for a product type and source, or null when either name is
        /// null or has no entry. It relies on a recalculation having created dkd.
        /// </summary>
        internal decimal? GetFundingAmount(string source, string product)
         {
             decimal? returnValue = null;
             if (product != null && this.dkd.ContainsKey(product) && source != null)
             {
                 if (this.dkd[product].ContainsKey(source))
                 {
                     returnValue = this.dkd[product][source];
                 }
             }
             return returnValue;
         }
                         
        internal string GetFundingNotes(string source)
         {
            string notes = "";

            // Scans all units, not only the valid ones, for grant inputs whose source matches and
            // has a comment.
            foreach (cUnitType unit in Appraisal.AllUnits) {
                foreach (cSubsidyValue val in unit.UnitGrantInput) {
                    if (Converter.IsEquivalentTo(source, val.Source.GetValue(), StringComparison.InvariantCulture) && !string.IsNullOrWhiteSpace((string)val.Source.Comments)) {
                        // A comment already contained in the collected text, even as a substring,
                        // is skipped. Each added comment is followed by a space, so "A" twice
                        // gives "A ".
                        if (notes.Contains(val.Source.Comments.Value ?? "") == false) {
                            notes = notes + val.Source.Comments.Value + " ";
                        }
                    }
                }
            }
            return notes;
         }


    }
}
#pragma warning restore 1591
