/*
 * Edits multiplier groups and the multiplier rows inside them. Picking a group sets
 * SelectedMultiplierGroupChildren to one of its row sets. That is DataSingle, or the first
 * DataCollection entry when the group is split by build type, in which case the build-type
 * selector is shown and clicking a tagged Border picks another entry. The control listens for
 * SplitByBuildType changes on each selected group so that the shown set and the selector follow
 * the flag. ImportFile reads a CSV, selecting or creating groups by name as the first column
 * changes. It adds or updates rows by name in the first set and, for rows with an All value, in
 * the second.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Landscape.Business.Data;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;

namespace Landscape
{
    /// <summary>
    /// Interaction logic for TCIMultipliers.xaml
    /// </summary>
    public partial class TCIMultipliers : UserControl
    {
        /// <summary>
        /// Set in the constructor. Group lookups, additions, deletions and saves go through it.
        /// </summary>
        public static readonly DependencyProperty ManagerProperty = DependencyProperty.Register("Manager", typeof(TCIMultipliersManager), typeof(TCIMultipliers));

        /// <summary>
        /// Changing the selection subscribes to the new group's PropertyChanged and picks its row
        /// set.
        /// </summary>
        public static readonly DependencyProperty SelectedMultiplierGroupProperty = DependencyProperty.Register(nameof(SelectedMultiplierGroup), typeof(TCIMultiplierGroupsData), typeof(TCIMultipliers), new FrameworkPropertyMetadata(default(TCIMultiplierGroupsData), FrameworkPropertyMetadataOptions.None, OnSelectedMultiplierGroupChanged));
        /// <summary>
        /// The row set being edited; its BuildType decides which build-type Border is highlighted.
        /// </summary>
        public static readonly DependencyProperty SelectedMultiplierGroupChildrenProperty = DependencyProperty.Register(nameof(SelectedMultiplierGroupChildren), typeof(TCIMultiplierGroupsDataChildren), typeof(TCIMultipliers), new FrameworkPropertyMetadata(default(TCIMultiplierGroupsDataChildren), FrameworkPropertyMetadataOptions.None, OnSelectedMultiplierGroupChildrenChanged));

        public TCIMultipliersManager Manager
        {
            get { return (TCIMultipliersManager)GetValue(ManagerProperty); }
            set { SetValue(ManagerProperty, value); }
        }

        public TCIMultiplierGroupsData SelectedMultiplierGroup
        {
            get { return (TCIMultiplierGroupsData)GetValue(SelectedMultiplierGroupProperty); }
            set { SetValue(SelectedMultiplierGroupProperty, value); }
        }

        private static void OnSelectedMultiplierGroupChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TCIMultipliers)d).OnSelectedMultiplierGroupChange(e);
        }

        /// <summary>
        /// When the new selection is null, the row set keeps its previous value and only the
        /// build-type selector is collapsed. For a split group, DataCollection[0] is the set shown
        /// first.
        /// </summary>
        public void OnSelectedMultiplierGroupChange(DependencyPropertyChangedEventArgs e)
        {
            if (SelectedMultiplierGroup != null)
            {
                SelectedMultiplierGroup.PropertyChanged += SelectedMultiplierGroup_PropertyChanged;
                SelectedMultiplierGroupChildren = SelectedMultiplierGroup.SplitByBuildType ? SelectedMultiplierGroup.DataCollection[0] : SelectedMultiplierGroup.DataSingle;
            }
            updateBuildTypeVisibility();
        }

        /// <summary>
        /// Reacts only to SplitByBuildType. Toggling it shows or hides the selector and switches
        /// between DataCollection[0] and DataSingle. It reads SelectedMultiplierGroup rather than
        /// sender, so it acts on the current selection.
        /// </summary>
        private void SelectedMultiplierGroup_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(TCIMultiplierGroupsData.SplitByBuildType))
            {
                updateBuildTypeVisibility();
                SelectedMultiplierGroupChildren = SelectedMultiplierGroup.SplitByBuildType ? SelectedMultiplierGroup.DataCollection[0] : SelectedMultiplierGroup.DataSingle;
            }
        }

        private void updateBuildTypeVisibility()
        {
            // A null group counts as not split, so the selector is collapsed.
            PART_BuildType.Visibility = ((SelectedMultiplierGroup?.SplitByBuildType ?? false) ? Visibility.Visible : Visibility.Collapsed);
        }

        public TCIMultiplierGroupsDataChildren SelectedMultiplierGroupChildren
        {
            get { return (TCIMultiplierGroupsDataChildren)GetValue(SelectedMultiplierGroupChildrenProperty); }
            set { SetValue(SelectedMultiplierGroupChildrenProperty, value); }
        }

        private static void OnSelectedMultiplierGroupChildrenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TCIMultipliers)d).OnSelectedMultiplierGroupChildrenChange(e);
        }

        /// <summary>
        /// Resets every Border to LightGray, then highlights the one whose Tag text equals the
        /// set's BuildType. A null set or an empty BuildType leaves none highlighted.
        /// </summary>
        public void OnSelectedMultiplierGroupChildrenChange(DependencyPropertyChangedEventArgs e)
        {
            foreach (var child in PART_BuildType.Children)
                if (child is Border)
                    (child as Border).Background = Brushes.LightGray;
            if (SelectedMultiplierGroupChildren != null && !string.IsNullOrEmpty(SelectedMultiplierGroupChildren.BuildType))
            {
                foreach (var child in PART_BuildType.Children)
                  if (child is Border && (child as Border).Tag.ToString() == SelectedMultiplierGroupChildren.BuildType)
                        (child as Border).Background = Brushes.LightSalmon;
            }
        }

        public TCIMultipliers()
        {
            InitializeComponent();
            Manager = new TCIMultipliersManager();
        }

        private void btnAddNewMultiplierGroup_Click(object sender, RoutedEventArgs e)
        {
            Manager.AddNew("New Category");
        }

        private void btnDeleteMultiplierGroup_Click(object sender, RoutedEventArgs e)
        {
            var multiplierGroup = (sender as Button).Tag as TCIMultiplierGroupsData;
            Manager.Delete(multiplierGroup);
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            Manager.Save();
        }

        /// <summary>
        /// Passes the Order of the last item, not the largest, as the third argument to AddNew. An
        /// empty set gives 0, and with no set nothing is added.
        /// </summary>
        private void btnAddNewMultiplier_Click(object sender, RoutedEventArgs e)
        {
            int maxOrder = 0;
            if (SelectedMultiplierGroupChildren != null && SelectedMultiplierGroupChildren.Any())
                maxOrder = SelectedMultiplierGroupChildren.Last().Order;
            SelectedMultiplierGroupChildren?.AddNew("New item", 0, maxOrder);
        }

        private void btnDeleteMultiplier_Click(object sender, RoutedEventArgs e)
        {
            var multiplier = (sender as Button).Tag as TCIMultiplierData;
            SelectedMultiplierGroupChildren?.Delete(multiplier);
        }

        /// <summary>
        /// Moves by 15 against the spacing of 10 that import leaves: with orders 10, 20 and 30,
        /// moving 30 up gives 15, which lies between 10 and 20.
        /// </summary>
        private void btnUp_Click(object sender, RoutedEventArgs e)
        {
            var item = (sender as Button).Tag as ISortable;
            item.Order -= 15;
        }

        private void btnDown_Click(object sender, RoutedEventArgs e)
        {
            var item = (sender as Button).Tag as ISortable;
            item.Order += 15;
        }

        /// <summary>
        /// Without a group, the row set is cleared. For a split group, the Border's Tag text picks
        /// the DataCollection entry with that BuildType, or null if none matches. An unsplit group
        /// always gets DataSingle.
        /// </summary>
        private void btnBuildCategory_Click(object sender, MouseButtonEventArgs e)
        {
            if (SelectedMultiplierGroup == null)
                SelectedMultiplierGroupChildren = null;
            else if (SelectedMultiplierGroup.SplitByBuildType)
            {
                var buildType = (sender as Border)?.Tag?.ToString();
                SelectedMultiplierGroupChildren = SelectedMultiplierGroup.DataCollection.FirstOrDefault(i => i.BuildType == buildType);
            }
            else
                SelectedMultiplierGroupChildren = SelectedMultiplierGroup.DataSingle;
        }

        private void btnImport_Click(object sender, RoutedEventArgs e)
        {
            var openFileDialog = new System.Windows.Forms.OpenFileDialog() { DefaultExt = "csv" };
            var result = openFileDialog.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
                ImportFile(openFileDialog.FileName);
        }

        /// <summary>
        /// The clear prompt appears only when a row set is selected, and Yes empties only that set.
        /// Other sets and groups in the file are merged into.
        /// </summary>
        private void ImportFile(string path)
        {
            if (SelectedMultiplierGroupChildren != null)
            {
                MessageBoxResult button = MessageBox.Show("Do you want to clear all existing data first?", "Import data", MessageBoxButton.YesNoCancel);
                if (button == MessageBoxResult.Cancel)
                    return;
                else if (button == MessageBoxResult.Yes)
                {
                    SelectedMultiplierGroupChildren.DeleteAll();
                }
            }
                
            try
            {
                IEnumerable<string> lines = System.IO.File.ReadLines(path);
                foreach (string line in lines)
                {
                    string[] values = System.Converter.SplitCSV(line, ',');
                    // MAX is 22, the full column count including ALL, so shorter rows are skipped.
                    if (values.Length < (int)FileColumns.MAX) continue;
                    string groupName = values[(int)FileColumns.GROUP];
                    // Rows whose group cell starts with # are passed over.
                    if (groupName.StartsWith("#")) continue;
                    double id = 0;

                    // Rows are expected grouped by name. On a change, the group is found by name
                    // or created, the previous group is saved, and selecting the new one picks its
                    // row set through the change callback.
                    if(SelectedMultiplierGroup == null || (groupName != SelectedMultiplierGroup.Name))
                    {
                        var availableGroup = Manager.FirstOrDefault(multiplierGroup => multiplierGroup.Name == groupName);
                        if (availableGroup == null)
                            availableGroup = Manager.AddNew(groupName);

                        if (SelectedMultiplierGroup != null)
                             SelectedMultiplierGroup.Save();
                         SelectedMultiplierGroup = availableGroup;
                        // A nonblank All cell on the first row of a group whose current set is
                        // empty marks the group as split. The set is picked again just below, so
                        // this works even without a change notification.
                        if (!string.IsNullOrWhiteSpace(values[(int)FileColumns.ALL]) && !SelectedMultiplierGroupChildren.Any())
                            SelectedMultiplierGroup.SplitByBuildType = true;
                    }

                    if (SelectedMultiplierGroup == null) continue;

                    // Re-picked on each row, because an earlier row with an All value may have
                    // left the second set selected.
                    SelectedMultiplierGroupChildren = SelectedMultiplierGroup.SplitByBuildType ? SelectedMultiplierGroup.DataCollection[0] : SelectedMultiplierGroup.DataSingle;

                    // A1 must parse; rows where it does not, such as a header, are skipped before
                    // anything is written.
                    if (!double.TryParse(values[(int)FileColumns.A1], out id)) continue;
                    string name = values[(int)FileColumns.NAME];
                    
                    // Rows are matched by name within the set, so reimporting updates existing
                    // rows instead of duplicating them.
                    TCIMultiplierData l = SelectedMultiplierGroupChildren.FirstOrDefault(item => item.Name == name);
                    if (l == null)
                    {
                        l = SelectedMultiplierGroupChildren.AddNew(name, 0, 0);
                        l.Name = name;
                    }
                    // A blank LINE cell gives 0, and the cast drops any fraction.
                    l.LineNumber = (int)ParseColumn(values, (int)FileColumns.LINE, "Line", 0);

                    // A1, B1 and so on up to F1 have no default and throw on a blank cell; the 2
                    // and 3 columns become 0 when blank.
                    l.A1 = ParseColumn(values, (int)FileColumns.A1, nameof(FileColumns.A1));
                    l.A2 = ParseColumn(values, (int)FileColumns.A2, nameof(FileColumns.A2), 0);
                    l.A3 = ParseColumn(values, (int)FileColumns.A3, nameof(FileColumns.A3), 0);
                    
                    l.B1 = ParseColumn(values, (int)FileColumns.B1, nameof(FileColumns.B1));
                    l.B2 = ParseColumn(values, (int)FileColumns.B2, nameof(FileColumns.B2), 0);
                    l.B3 = ParseColumn(values, (int)FileColumns.B3, nameof(FileColumns.B3), 0);
                    
                    l.C1 = ParseColumn(values, (int)FileColumns.C1, nameof(FileColumns.C1));
                    l.C2 = ParseColumn(values, (int)FileColumns.C2, nameof(FileColumns.C2), 0);
                    l.C3 = ParseColumn(values, (int)FileColumns.C3, nameof(FileColumns.C3), 0);

                    l.D1 = ParseColumn(values, (int)FileColumns.D1, nameof(FileColumns.D1));
                    l.D2 = ParseColumn(values, (int)FileColumns.D2, nameof(FileColumns.D2), 0);
                    l.D3 = ParseColumn(values, (int)FileColumns.D3, nameof(FileColumns.D3), 0);

                    l.E1 = ParseColumn(values, (int)FileColumns.E1, nameof(FileColumns.E1));
                    l.E2 = ParseColumn(values, (int)FileColumns.E2, nameof(FileColumns.E2), 0);
                    l.E3 = ParseColumn(values, (int)FileColumns.E3, nameof(FileColumns.E3), 0);

                    l.F1 = ParseColumn(values, (int)FileColumns.F1, nameof(FileColumns.F1));
                    l.F2 = ParseColumn(values, (int)FileColumns.F2, nameof(FileColumns.F2), 0);
                    l.F3 = ParseColumn(values, (int)FileColumns.F3, nameof(FileColumns.F3), 0);

                    // Max includes this row, so each imported row, new or updated, moves to the
                    // end: with orders 10 and 20 it gets 30.
                    l.Order = SelectedMultiplierGroupChildren.Max(item => item.Order) + 10;

                    // For split groups, a nonblank All value goes into the same-named row of
                    // DataCollection[1], which is created if missing. The ternary below always
                    // takes its first branch, because SplitByBuildType was just checked. The set
                    // stays on that entry until the next row resets it.
                    if (SelectedMultiplierGroup.SplitByBuildType && !string.IsNullOrWhiteSpace(values[(int)FileColumns.ALL]))
                    {
                        SelectedMultiplierGroupChildren = SelectedMultiplierGroup.SplitByBuildType ? SelectedMultiplierGroup.DataCollection[1] : SelectedMultiplierGroup.DataSingle;
                        l = SelectedMultiplierGroupChildren.FirstOrDefault(item => item.Name == name);
                        if (l == null)
                        {
                            l = SelectedMultiplierGroupChildren.AddNew(name, 0, 0);
                            l.Name = name;
                        }
                        l.LineNumber = (int)ParseColumn(values, (int)FileColumns.LINE, "Line", 0);

                        // All is required here; a non-numeric value throws and ends the import.
                        l.All = ParseColumn(values, (int)FileColumns.ALL, "All");

                        l.Order = SelectedMultiplierGroupChildren.Max(item => item.Order) + 10;

                    }
                }

                // Saves only the group that is current at the end, since earlier ones were saved
                // on switching. An exception skips this and shows its message instead.
                SelectedMultiplierGroup.Save();
                MessageBox.Show("Data imported");
            }
            catch (Exception eh)
            {
                MessageBox.Show(eh.Message);
            }
        }

        /// <summary>
        /// A blank cell returns defaultValue when one is given. Otherwise the text is parsed with
        /// the current culture, and a failure throws with the label and raw text. Example: a blank
        /// A2 yields 0, while a blank A1 throws "Column A1: should be a number".
        /// </summary>
        private static double ParseColumn(string[] values, int columnIndex, string columnName, double? defaultValue = null)
        {
            double value;
            string str = values[columnIndex];

            if (string.IsNullOrWhiteSpace(str) && defaultValue.HasValue)
                return defaultValue.Value;
            if (!double.TryParse(str, out value))
            {
                throw new Exception("Column " + columnName + ":" + str + " should be a number");
            }
            return value;
        }

        /// <summary>
        /// File column positions: group, name, line, the six lettered triples in order A to F, then
        /// All; MAX is the count, 22.
        /// </summary>
        private enum FileColumns
        {
            GROUP,
            NAME,
            LINE,
            A1,
            A2,
            A3,
            B1,
            B2,
            B3,
            C1,
            C2,
            C3,
            D1,
            D2,
            D3,
            E1,
            E2,
            E3,
            F1,
            F2,
            F3,
            ALL,
            MAX
        }
    }
}
