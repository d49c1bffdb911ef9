/*
 * Edits grant-rate rows for one cost group at a time, chosen from the fixed groups A to F.
 * Selecting a group, by clicking a tagged Border or by importing, recolours the selector and
 * replaces Manager with a new TCIGrantRatesCostGroupManager for that group. The add, delete and
 * save buttons then act on that manager. ImportFile reads a CSV row by row and switches group
 * whenever the first column changes, saving the previous group first. It adds or updates rows
 * keyed by their numeric Highest value.
 */
using Landscape.Business.Data;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows.Media;
using System.Linq;

namespace Landscape
{
    /// <summary>
    /// Interaction logic for TCIGrantRates.xaml
    /// </summary>
    public partial class TCIGrantRates : UserControl
    {
        public TCIGrantRates()
        {
            // InitializeComponent must run first, because setting SelectedCostGroup below fires
            // the change callback, which walks PART_CostGroupSelector.
            InitializeComponent();
            CostGroups = new ObservableCollection<string>(new List<string> { "A", "B", "C", "D", "E", "F" });
            // Changing the value from null to "A" fires OnSelectedCostGroupChanged, so the control
            // starts with group A highlighted and a Manager for it.
            SelectedCostGroup = CostGroups.FirstOrDefault();
        }

        /// <summary>
        /// Holds the data for the selected cost group only, and is replaced rather than updated
        /// when the group changes.
        /// </summary>
        public static readonly DependencyProperty ManagerProperty = DependencyProperty.Register("Manager", typeof(TCIGrantRatesCostGroupManager), typeof(TCIGrantRates));
        public TCIGrantRatesCostGroupManager Manager
        {
            get { return (TCIGrantRatesCostGroupManager)GetValue(ManagerProperty); }
            set { SetValue(ManagerProperty, value); }
        }

        public static readonly DependencyProperty CostGroupsProperty = DependencyProperty.Register(nameof(CostGroups), typeof(ObservableCollection<string>), typeof(TCIGrantRates));
        public ObservableCollection<string> CostGroups
        {
            get { return (ObservableCollection<string>)GetValue(CostGroupsProperty); }
            set { SetValue(CostGroupsProperty, value); }
        }

        /// <summary>
        /// The property system calls OnSelectedCostGroupChanged only when the value actually
        /// changes, so setting the same group again does not rebuild Manager.
        /// </summary>
        public static readonly DependencyProperty SelectedCostGroupProperty = DependencyProperty.Register(nameof(SelectedCostGroup), typeof(string), typeof(TCIGrantRates), new FrameworkPropertyMetadata(default(string), FrameworkPropertyMetadataOptions.None, OnSelectedCostGroupChanged));
        public string SelectedCostGroup
        {
            get { return (string)GetValue(SelectedCostGroupProperty); }
            set { SetValue(SelectedCostGroupProperty, value); }
        }

        private static void OnSelectedCostGroupChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TCIGrantRates)d).OnSelectedCostGroupChange(e);
        }

        /// <summary>
        /// Recolours each Border child of the selector: the one whose Tag text equals the selected
        /// group turns LightSalmon and the rest turn LightGray; other children are left alone. It
        /// then builds a fresh manager for the group, and nothing here saves the one it replaces.
        /// </summary>
        public void OnSelectedCostGroupChange(DependencyPropertyChangedEventArgs e)
        {
            foreach (var child in PART_CostGroupSelector.Children)
            {
                var element = child as Border;
                if (element != null)
                {
                    if (element.Tag.ToString() == SelectedCostGroup)
                        element.Background = Brushes.LightSalmon;
                    else
                        element.Background = Brushes.LightGray;
                }
            }
            Manager = new TCIGrantRatesCostGroupManager(SelectedCostGroup);
        }

        private void btnAddNew_Click(object sender, RoutedEventArgs e)
        {
            Manager.AddNew();
        }

        private void btnImport_Click(object sender, RoutedEventArgs e)
        {
            var openFileDialog = new System.Windows.Forms.OpenFileDialog() { DefaultExt = "csv" };
            var result = openFileDialog.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
                ImportFile(openFileDialog.FileName);
        }

        /// <summary>
        /// Yes deletes only the rows of the group selected when the import starts. Groups reached
        /// later in the file are merged into their existing rows. Cancel returns before the file is
        /// read.
        /// </summary>
        private void ImportFile(string path)
        {
            MessageBoxResult button = MessageBox.Show("Do you want to clear all existing data first?", "Import data", MessageBoxButton.YesNoCancel);
            if (button == MessageBoxResult.Cancel)
                return;
            else if (button == MessageBoxResult.Yes)
            {
                Manager.DeleteAll();
            }
            try
            {
                IEnumerable<string> lines = System.IO.File.ReadLines(path);
                foreach (string line in lines)
                {
                    string[] values = System.Converter.SplitCSV(line, ',');
                    // MAX equals the required column count (11), so shorter rows are skipped
                    // instead of being indexed out of range.
                    if (values.Length < (int)FileColumns.MAX)continue;
                    string groupName = values[0];
                    var highest = 0.0;
                    string name = values[1];
                    // The second column is the numeric Highest key; rows where it does not parse,
                    // such as a header, are skipped.
                    if (!double.TryParse(values[1], out highest)) continue;

                    // Rows are expected grouped by cost group. For example, with A selected, a row
                    // starting "B,1000" saves A, switches to B and then looks up Highest 1000 in
                    // B.
                    if ((SelectedCostGroup != groupName))
                    {
                        if (Manager != null)
                            Manager.Save();
                        SelectedCostGroup = groupName;
                        Manager = new TCIGrantRatesCostGroupManager(SelectedCostGroup);
                    }
                    // Rows are matched by exact equality of Highest, so a reimport updates them in
                    // place; otherwise a new row is added with that key.
                    TCIGrantRatesCostGroupData av = Manager.FirstOrDefault(item => item.Highest == highest);
                    if (av == null)
                    {
                        av = Manager.AddNew();
                        av.Highest = highest;
                    }
                    // Columns 2 to 10 fill the nine category values. Any non-numeric cell throws,
                    // which ends the import with a message naming that column's label.
                    av.BuildCategory1Value = ParseColumn(values, (int)FileColumns.CAT1, "NB GN* SC");
                    av.BuildCategory2Value = ParseColumn(values, (int)FileColumns.CAT2, "RH/RI/ESP GN SC CAT 1/2*");
                    av.BuildCategory3Value = ParseColumn(values, (int)FileColumns.CAT3, "NB CAT 1*");
                    av.BuildCategory4Value = ParseColumn(values, (int)FileColumns.CAT4, "NB CAT 2*");
                    av.BuildCategory5Value = ParseColumn(values, (int)FileColumns.CAT5, "NB GN SHD");
                    av.BuildCategory6Value = ParseColumn(values, (int)FileColumns.CAT6, "RH GN SHD");
                    av.BuildCategory7Value = ParseColumn(values, (int)FileColumns.CAT7, "NB SH SC");
                    av.BuildCategory8Value = ParseColumn(values, (int)FileColumns.CAT8, "RH/RI SH SC");
                    av.BuildCategory9Value = ParseColumn(values, (int)FileColumns.CAT9, "NB/RH/RI SH SHD");
                }

                // Only the last group is saved here, because earlier groups were saved when the
                // import switched away from them. An exception skips this Save.
                Manager.Save();
                MessageBox.Show("Data imported");
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Parses the cell as a double with the current culture. A blank or non-numeric cell throws
        /// with the label and the raw text.
        /// </summary>
        private static double ParseColumn(string[] values, int columnIndex, string columnName)
        {
            double value;
            string str = values[columnIndex];

            if (!double.TryParse(str, out value))
            {
                throw new Exception("Column " + columnName + ":" + str + " should be a number");
            }
            return value;
        }

        /// <summary>
        /// Column positions in the import file; MAX is the number of required columns.
        /// </summary>
        private enum FileColumns
        {
            GROUP,
            NAME,
            CAT1,
            CAT2,
            CAT3,
            CAT4,
            CAT5,
            CAT6,
            CAT7,
            CAT8,
            CAT9,
            MAX
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            // Each row's delete button carries its data item in Tag.
            var tciGrantRate = (sender as Button).Tag as TCIGrantRatesCostGroupData;
            Manager.Delete(tciGrantRate);
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            Manager.Save();
        }

        private void btnCostGroup_Click(object sender, MouseButtonEventArgs e)
        {
            // Each selector Border's Tag holds its group letter; setting the group triggers the
            // recolour and the manager switch.
            SelectedCostGroup = (sender as Border).Tag.ToString();
        }
    }
}
