/*
 * Shows an appraisal's sensitivity scenarios as a grid and lets the user recalculate them or open
 * a report. Each question gets its value minus a variation, its current value, and its value plus
 * a variation. Setting Appraisal moves the Sensitivity.Changed subscription to the new appraisal
 * and refills the scenario combo box. That, each sensitivity change and each combo selection
 * rebuild the grid through Load, which redraws everything from scratch. A running row counter
 * keeps the header, scenario titles and addRow output in step with the row definitions added. Each
 * label is hidden while its scenario is computing, and a loading animation takes the question's
 * place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using SelleRia;
using Interfaces;
using ProValLS.BusinessRules;
using LandscapeHelper;
using System.Collections.ObjectModel;

namespace ProValPlugin
{
    /// <summary>
    /// Interaction logic for SensitivityTab.xaml
    /// </summary>
    public partial class SensitivityTab : UserControl
    {
        /// <summary>
        /// Items for cbScenario. The first entry is the sentinel that ActiveScenarios treats as
        /// selecting every scenario, and ListScenarios refills this same instance in place.
        /// </summary>
        private ObservableCollection<string> AllScenarios = new ObservableCollection<string>( new List<string>() { "All Scenarios" } );
        public SensitivityTab()
        {
            InitializeComponent();
        }

        public Landscape.Plugin.IPlugin Plugin { get; set; }

        #region Appraisal
        /// <summary>
        /// Registered as an attached property but read and written through the Appraisal wrapper
        /// below; every change goes through OnAppraisalChanged.
        /// </summary>
        public static readonly DependencyProperty AppraisalProperty =
            DependencyProperty.RegisterAttached("Appraisal", typeof(cAppraisalSharedProperies), typeof(SensitivityTab), new PropertyMetadata(OnAppraisalChanged));

        public cAppraisalSharedProperies Appraisal
        {
            get { return (cAppraisalSharedProperies)GetValue(AppraisalProperty); }
            set { SetValue(AppraisalProperty, value); }
        }

        static void OnAppraisalChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as SensitivityTab).OnAppraisalChange(e);
        }
        public void OnAppraisalChange(DependencyPropertyChangedEventArgs e)
        {
            // Unhooking the old appraisal's handler before hooking the new one stops a replaced
            // appraisal from still triggering reloads of this tab. Only a cBusinessAppraisal
            // carries a Sensitivity, so any other value subscribes nothing.
            if (e.OldValue is cBusinessAppraisal)
                (e.OldValue as cBusinessAppraisal).Sensitivity.Changed -= Sensitivity_Changed;
            if (e.NewValue is cBusinessAppraisal)
                (e.NewValue as cBusinessAppraisal).Sensitivity.Changed += Sensitivity_Changed;
            ListScenarios();
        }
        #endregion

        private void Sensitivity_Changed(object sender, EventArgs e)
        {
            // BeginInvoke queues Load on this control's dispatcher, so the grid is rebuilt on the
            // thread that owns it, whichever thread raises Changed.
            this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    Load();
                }));
        }
        #region CurrentScenario
        public static readonly DependencyProperty CurrentScenarioProperty =
            DependencyProperty.Register("CurrentScenario", typeof(string), typeof(SensitivityTab), new PropertyMetadata("All Scenarios"));

        public string CurrentScenario
        {
            get { return (string)GetValue(CurrentScenarioProperty); }
            set { SetValue(CurrentScenarioProperty, value); }
        }
        #endregion
        /// <summary>
        /// Null when no appraisal is set or it is not a cBusinessAppraisal; ListScenarios then does
        /// nothing.
        /// </summary>
        protected cSensitivity CurrentSensitivity
        {
            get
            {
                if (Appraisal is cBusinessAppraisal)
                    return (Appraisal as cBusinessAppraisal).Sensitivity;
                return null;
            }
        }
        private void ListScenarios()
        {
            var c = CurrentSensitivity;
            if (c == null)
                return;

            // Clear Scenario List and Scenario Sensitivity List
            AllScenarios.Clear();
            // The sentinel is re-added first so it stays at index 0, ahead of the scenario names
            // in their Sensitivity order.
            AllScenarios.Add( "All Scenarios" );

            // Populate Scenario List
            foreach (var scenario in c.Scenarios)
                this.AllScenarios.Add( scenario.Name.GetValue() );
            cbScenario.ItemsSource = AllScenarios;
            Load();
        }

        /// <summary>
        /// fix a build warning
        /// </summary>
        new private void Load()
        {
            // Make sure we start with a clean slate
            var g = PART_Grid;
            // Children, columns and rows are all cleared because every call rebuilds the whole
            // grid; otherwise rows and bindings from an earlier appraisal or selection would
            // remain.
            g.Children.Clear();
            g.ColumnDefinitions.Clear();
            g.RowDefinitions.Clear();

            var s = (Appraisal is cBusinessAppraisal) ? (Appraisal as cBusinessAppraisal).Sensitivity : null;
            if (s == null)
                return;

            // Populate Column Definitions
            for (int colIndex = 0; colIndex < 4; colIndex++)
                g.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.25, GridUnitType.Star) });

            // Add Header Labels
            var rowIndex = 0;
            // Row 0 holds the bold headers over four equal star columns: question, value minus
            // variation, current value, and value plus variation.
            g.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            var l = new Label() { FontWeight = FontWeights.Bold, Content = International.LocalisedWithComment("Input / Output", "sensitivity: question header") };
            g.Children.Add(l);
            Grid.SetRow(l, rowIndex);
            Grid.SetColumn(l, 0);

            l = new Label() { FontWeight = FontWeights.Bold,
                Content = International.LocalisedWithComment("Value - Variation", "sensitivity: minus variation header"),
                HorizontalAlignment = HorizontalAlignment.Right
            };
            g.Children.Add(l);
            Grid.SetRow(l, rowIndex);
            Grid.SetColumn(l, 1);
            l = new Label() { FontWeight = FontWeights.Bold,
                Content = International.LocalisedWithComment("Value", "sensitivity: current value header"),
                HorizontalAlignment = HorizontalAlignment.Right
            };
            g.Children.Add(l);
            Grid.SetRow(l, rowIndex);
            Grid.SetColumn(l, 2);
            l = new Label() { FontWeight = FontWeights.Bold,
                Content = International.LocalisedWithComment("Value + Variation", "sensitivity: plus variation header"),
                HorizontalAlignment = HorizontalAlignment.Right
            };
            g.Children.Add(l);
            Grid.SetRow(l, rowIndex);
            Grid.SetColumn(l, 3);
            rowIndex++;

            // A notice is shown under the headers in place of scenario rows. A 10-pixel spacer row
            // comes first, and rowIndex is bumped after each added row definition so it always
            // names the next free row.
            if (s.Scenarios.Count == 0)
            {
                // This case should never occur, but the code here is defensive in case business rules are changed.
                g.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(10) }); rowIndex++;
                g.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                var noScenarios = new Label()
                {
                    FontWeight = FontWeights.Bold,
                    Content = String.Format(International.LocalisedWithComment("There are no Sensitivity Scenarios that match this appraisal's Product Types. \r\nPlease ask an administrator to set up Sensitivity Scenarios in the Administration menu.", ""))
                };
                g.Children.Add(noScenarios);
                Grid.SetRow(noScenarios, rowIndex);
                // A span of 10 is wider than the four columns; WPF clamps it, so the label
                // stretches across the whole grid.
                Grid.SetColumnSpan(noScenarios, 10);
                rowIndex++;
            }

            // Populate Rows
            foreach (var scenario in ActiveScenarios)
            {
                var foundIn = false;
                var foundOut = false;

                // Add scenario title
                g.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(10) }); rowIndex++;
                // Each scenario starts with a 10-pixel spacer and then its title row. For example,
                // the first scenario after the header uses row 1 as spacer and row 2 as title, so
                // its first question lands on row 3.
                g.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                l = new Label()
                {
                    FontWeight = FontWeights.Bold,
                    Content = String.Format(International.LocalisedWithComment("Scenario: {0}", "title of sensitivity page: 0=scenario name"), scenario.Name.GetValue())
                };
                g.Children.Add(l);
                Grid.SetRow(l, rowIndex);
                Grid.SetColumnSpan(l, 10);
                rowIndex++;
                // The scenario type sets the order: GoalSeek lists outputs above inputs, and
                // Forward lists inputs above outputs. Any other type throws
                // NotImplementedException and stops the rebuild partway.
                switch (scenario.Type.GetValue())
                {
                    case SensitivityScenarioTypes.GoalSeek:
                        // Add Outputs
                        foreach (var ioo in scenario.Outputs.Where(ii => ii.Question != null))
                        {
                            foundOut = true;
                            // addRow returns the last row index it filled, and the increment moves
                            // on to the next free row.
                            rowIndex = addRow(g, scenario, ioo, rowIndex);
                            rowIndex++;
                        }
                        // Add inputs
                        foreach (var iii in scenario.Inputs.Where(ii => ii.Question != null))
                        {
                            foundIn = true;
                            rowIndex = addRow(g, scenario, iii, rowIndex);
                            rowIndex++;
                        }
                        break;
                    case SensitivityScenarioTypes.Forward:
                        // Add Inputs
                        foreach (var iii in scenario.Inputs.Where(ii => ii.Question != null))
                        {
                            foundIn = true;
                            rowIndex = addRow(g, scenario, iii, rowIndex);
                            rowIndex++;
                        }
                        // Add outputs
                        foreach (var ioo in scenario.Outputs.Where(ii => ii.Question != null))
                        {
                            foundOut = true;
                            rowIndex = addRow(g, scenario, ioo, rowIndex);
                            rowIndex++;
                        }
                        break;
                    default:
                        throw new NotImplementedException();
                }
                // Each notice takes a single row. It also appears when every input or output has a
                // null Question, since those are filtered out above.
                if (!foundIn)
                {
                    g.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                    var noIn = new Label()
                    {
                        FontWeight = FontWeights.Bold,
                        Content = String.Format(International.LocalisedWithComment("No valid inputs have been found in this scenario.", "sensitivity"))
                    };
                    g.Children.Add(noIn);
                    Grid.SetRow(noIn, rowIndex);
                    Grid.SetColumnSpan(noIn, 10);
                    rowIndex++;
                }
                if (!foundOut)
                {
                    g.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                    var noOut = new Label()
                    {
                        FontWeight = FontWeights.Bold,
                        Content = String.Format(International.LocalisedWithComment("No valid outputs have been found in this scenario.", "sensitivity"))
                    };
                    g.Children.Add(noOut);
                    Grid.SetRow(noOut, rowIndex);
                    Grid.SetColumnSpan(noOut, 10);
                    rowIndex++;
                }
            }
        }
        /// <summary>
        /// Lazily yields the scenarios that match the combo box text. A blank text or the sentinel
        /// selects all of them; otherwise only scenarios whose name equals the text are yielded,
        /// all of them if names repeat. A sensitivity must exist when this is enumerated, which
        /// Load checks first.
        /// </summary>
        protected IEnumerable<cSensitivityScenario> ActiveScenarios
        {
            get
            {
                foreach (var scenario in CurrentSensitivity.Scenarios)
                    if ((string)scenario.Name == cbScenario.Text || String.IsNullOrWhiteSpace(cbScenario.Text) || (cbScenario.Text == "All Scenarios"))
                        yield return scenario;
            }
        }
        /// <summary>
        /// Writes the question row for one input or output and returns the last row index used. The
        /// question label and a loading animation share column 0 and are bound to IsComputing in
        /// opposite ways, so only one shows at a time. With zero or one item, the values go on the
        /// question row and the index comes back unchanged. With several items, each gets its own
        /// row, e.g. three items at rowIndex 5 use rows 6 to 8 and return 8.
        /// </summary>
        private int addRow(Grid grid, cSensitivityScenario scenario, cSensitivityScenarioInputOutput io, int rowIndex)
        {
            var q = io.Question.GetValue();
            if (q == null)
                return rowIndex;

            grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            var l = new Label() { ToolTip = q, Content = q };
            addHighlightBorder(grid, rowIndex, l);
            grid.Children.Add(l);
            Grid.SetRow(l, rowIndex);
            Grid.SetColumn(l, 0);
            l.SetBinding(VisibilityProperty, BindingHelper.CreateBinding("IsComputing", scenario, System.Windows.Data.BindingMode.OneWay, new MibeTo.Converters.BoolToVisibilityInverseConverter()));

            var v = new Viewbox() { Child = new MibeTo.LoadingAnimation(), Width = 20, Height = 20, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            v.SetBinding(VisibilityProperty, BindingHelper.CreateBinding("IsComputing", scenario, System.Windows.Data.BindingMode.OneWay, new MibeTo.Converters.BoolToVisibilityConverter()));
            grid.Children.Add(v);
            Grid.SetRow(v, rowIndex);
            Grid.SetColumn(v, 0);

            if (io.Count == 0)
                addRow(grid, rowIndex, null, scenario);
            else if (io.Count == 1)
                addRow(grid, rowIndex, io[0], scenario);
            else
            {
                var i = 0;
                // Items with an empty Header are labelled with this sign and their 1-based
                // position, such as "№ 2".
                char Nested = '№';
                foreach (var index in io)
                {
                    i++;
                    // One row definition per item keeps the grid's row count equal to the indices
                    // used, since rows from rowIndex + 1 onward are new.
                    grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                    l = new Label()
                    {
                        ToolTip = q,
                        Content = string.IsNullOrEmpty(index.Header.GetValue()) ?
                        string.Format(Nested+" {0}", i) :
                        index.Header.GetValue()
                    };
                    l.SetBinding(VisibilityProperty, BindingHelper.CreateBinding("IsComputing", scenario, System.Windows.Data.BindingMode.OneWay, new MibeTo.Converters.BoolToVisibilityInverseConverter()));
                    grid.Children.Add(l);
                    Grid.SetRow(l, rowIndex + i);
                    Grid.SetColumn(l, 0);
                    addRow(grid, rowIndex + i, index, scenario);
                }
                rowIndex += i;
            }
            return rowIndex;
        }
        /// <summary>
        /// Puts a border behind a row, spanning all four columns, whose background follows the
        /// target's IsMouseOver through HighlightConverter. Later children draw on top, so
        /// inserting the border at index 0 of Children keeps it beneath every label. Hovering any
        /// label shades its whole row.
        /// </summary>
        private void addHighlightBorder(Grid grid, int rowIndex, FrameworkElement target)
        {
            var b = new Border();
            Grid.SetRow(b, rowIndex);
            Grid.SetColumnSpan(b, 4);
            Grid.SetColumn(b, 0);
            grid.Children.Insert(0, b);

            b.SetBinding(Border.BackgroundProperty, BindingHelper.CreateBinding("IsMouseOver", target, System.Windows.Data.BindingMode.OneWay, new HighlightConverter()));
        }
        /// <summary>
        /// Fills columns 1 to 3 for one item. A null item shows "N/A" in each; otherwise the labels
        /// are bound to ValueMinusOne, Value and ValuePlusOne. The format comes from the item's
        /// parent question, passes through cSensitivity.sanitiseFormat, and goes to
        /// SimpleFormatConverter as its parameter. A null question leaves the columns empty.
        /// </summary>
        private void addRow(Grid grid, int rowIndex, cSensitivityScenarioInputOutputItem io, cSensitivityScenario scenario)
        {
            if (io == null)
            {
                createRowLabel(grid, rowIndex, 1, scenario, "N/A");
                createRowLabel(grid, rowIndex, 2, scenario, "N/A");
                createRowLabel(grid, rowIndex, 3, scenario, "N/A");
                return;
            }

            var q = io._Parent_.Question.GetValue();
            if (q == null)
                return;
            var format = cSensitivity.sanitiseFormat(q.Format);

            createRowLabel(grid, rowIndex, 1, scenario).SetBinding(ContentProperty, BindingHelper.CreateBinding("ValueMinusOne", io, System.Windows.Data.BindingMode.OneWay, new SimpleFormatConverter(), format, null));
            createRowLabel(grid, rowIndex, 2, scenario).SetBinding(ContentProperty, BindingHelper.CreateBinding("Value", io, System.Windows.Data.BindingMode.OneWay, new SimpleFormatConverter(), format, null));
            createRowLabel(grid, rowIndex, 3, scenario).SetBinding(ContentProperty, BindingHelper.CreateBinding("ValuePlusOne", io, System.Windows.Data.BindingMode.OneWay, new SimpleFormatConverter(), format, null));
        }
        /// <summary>
        /// Adds a right-aligned label at the given cell, hidden while the scenario is computing and
        /// given its own highlight border. The label is returned so the caller can bind its
        /// Content.
        /// </summary>
        private Label createRowLabel(Grid grid, int rowIndex, int columnIndex, cSensitivityScenario scenario, string content = null)
        {
            var l = new Label()
            {
                HorizontalContentAlignment = HorizontalAlignment.Right,
                Content = content
            };
            l.SetBinding(VisibilityProperty, BindingHelper.CreateBinding("IsComputing", scenario, System.Windows.Data.BindingMode.OneWay, new MibeTo.Converters.BoolToVisibilityInverseConverter()));
            grid.Children.Add(l);
            Grid.SetRow(l, rowIndex);
            Grid.SetColumn(l, columnIndex);
            addHighlightBorder(grid, rowIndex, l);
            return l;
        }
        #region UI Events
        private void btnReport_Click(object sender, RoutedEventArgs e)
        {
            System.Converter.WriteToLog(() => string.Format("{0}.{1} clicked", this, "btnReport"));

            // The report is found by its rName. If it is missing, or no Plugin is set, a message
            // is shown and nothing else happens.
            var rep = Landscape.ProVal.Plugin.AllReports.FirstOrDefault(r => r.rName == "Sensitivity");
            if (rep == null)
            {
                LandscapeHelper.International.MessageBox.Show("Sensitivity report does not exist. Please contact Northwind Software.", "ProVal LS", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            if (Plugin == null)
            {
                LandscapeHelper.International.MessageBox.Show("Error generating sensitivity report.", "ProVal LS", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            else
            {
                // The appraisal is saved and the thread pauses for half a second. The XML report
                // is then built from the appraisal and shown through the plugin's container under
                // a new Guid.
                Appraisal.Save();
                System.Threading.Thread.Sleep(500);

                var content = new ContentControl()
                {
                    Content = Plugin.XMLReport(Appraisal, rep.rID, string.Format("{0} - {1}", Appraisal.SchemeName.GetValue(), rep.Name))
                };

                Plugin.Container.ShowControl(string.Format("{0} - {1}", Appraisal.Appraisal.Name, rep.rName), null, false, Guid.NewGuid(), content, Plugin);
            }
        }
        private void btnRecalc_Click(object sender, RoutedEventArgs e)
        {
            // Hides the getting-started panel and passes the combo box text, which may be the
            // sentinel, to Compute.
            gettingStarted.Visibility = Visibility.Collapsed;
            if (Appraisal is cBusinessAppraisal)
                (Appraisal as cBusinessAppraisal).Sensitivity.Compute(cbScenario.Text);
        }
        private void cbScenario_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Load is queued rather than run here, and it reads cbScenario.Text through
            // ActiveScenarios only when the queued call runs.
            this.Dispatcher.BeginInvoke(new Action(() => Load()));
        }
        #endregion
    }
}
