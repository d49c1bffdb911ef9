/*
 * Editing screen listing every KeyOutput from the shared context as BSRows rows. Add creates a new
 * output with the Actual input basis. Cancel closes the current tab. Close submits pending changes
 * and tells the user a restart is needed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using LandscapeHelper;
using Landscape.Data;
using Landscape.Plugin;
using MibeTo;
namespace Landscape
{
    /// <summary>
    /// Interaction logic for PPBenchmarkingSensitivity.xaml
    /// </summary>
    public partial class PPBenchmarkingSensitivity : UserControl, IClose
    {
        public static readonly DependencyProperty BSRowsProperty = DependencyProperty.Register("BSRows", typeof(BSRows), typeof(PPBenchmarkingSensitivity), new UIPropertyMetadata(null));
        public BSRows BSRows
        {
            get { return (BSRows)GetValue(BSRowsProperty); }
            set { SetValue(BSRowsProperty, value); }
        }

        public PPBenchmarkingSensitivity()
        {
            InitializeComponent();
            Initialise();
        }

        private void Initialise()
        {
            BSRows rows = new BSRows();
            foreach (KeyOutput ko in Connection.Context.KeyOutputs)
                rows.AddNew(ko);
            BSRows = rows;
            // Runs after the rows are bound, flagging duplicates once more with the full list in
            // place.
            rows.CheckDuplicates();



        }

             

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Converter.WriteToLog(() => string.Format("{0}.{1} clicked", this, "btnCancel"));
            Application.App.CloseCurrentTab(false);
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            Converter.WriteToLog(() => string.Format("{0}.{1} clicked", this, "btnAdd"));
            // Skips adding if the rows were never assigned.
            if (BSRows != null)
                BSRows.AddNew(Interfaces.InputBasis.Actual, Connection.Context);
        }

        public void Close()
        {
            // Submits whatever the rows changed before the restart message is shown.
            Connection.SubmitChanges(Connection.Context, false);
            LandscapeHelper.International.MessageBox.Show("ProVal LS must be re-started for the changes to take effect.");
        }
    }
}
