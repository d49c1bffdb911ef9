/*
 * Code-behind for a control with two on-cost tables, one by cost group and one by build category,
 * each with its own manager created in the constructor. Both tables support add, delete, reorder
 * and save, and each can be filled from a CSV file picked in a dialog or dropped onto the control.
 * Both import methods follow one flow: ask whether to clear, read each line, skip rows that are
 * too short or whose first number fails to parse, update the row with a matching name or add one,
 * then save once. ParseColumn throws on a bad number, which the import catches and shows.
 */
using Landscape.Business.Data;
using System;
using System.Linq;
using System.Security.RightsManagement;
using System.Windows;
using System.Windows.Controls;

namespace Landscape
{
	/// <summary>
	/// Interaction logic for TCIOnCosts.xaml
	/// </summary>
	public partial class TCIOnCosts : UserControl
	{
		public static readonly DependencyProperty ManagerByCostGroupProperty =
			DependencyProperty.Register("ManagerByCostGroup", typeof(TCIOnCostsByCostGroupManager), typeof(TCIOnCosts),
			new UIPropertyMetadata(null));

		public static readonly DependencyProperty ManagerByBuildCategoryProperty =
			DependencyProperty.Register("ManagerByBuildCategory", typeof(TCIOnCostsByBuildCategoryManager), typeof(TCIOnCosts),
			new UIPropertyMetadata(null));

		public TCIOnCosts()
		{
			InitializeComponent();

			ManagerByCostGroup = new TCIOnCostsByCostGroupManager();
			ManagerByBuildCategory = new TCIOnCostsByBuildCategoryManager();
		}
		public TCIOnCostsByCostGroupManager ManagerByCostGroup
		{
			get { return (TCIOnCostsByCostGroupManager)GetValue(ManagerByCostGroupProperty); }
			set { SetValue(ManagerByCostGroupProperty, value); }
		}

		public TCIOnCostsByBuildCategoryManager ManagerByBuildCategory
		{
			get { return (TCIOnCostsByBuildCategoryManager)GetValue(ManagerByBuildCategoryProperty); }
			set { SetValue(ManagerByBuildCategoryProperty, value); }
		}

		private void btnAddNewCostGroup_Click(object sender, RoutedEventArgs e)
		{
			ManagerByCostGroup.AddNew();
		}

		private void btnAddNewBuildCategory_Click(object sender, RoutedEventArgs e)
		{
			ManagerByBuildCategory.AddNew();
		}

		private void btnDeleteCostGroup_Click(object sender, RoutedEventArgs e)
		{
			TCIOnCostByCostGroupData data = (sender as Button).Tag as TCIOnCostByCostGroupData;
			ManagerByCostGroup.Delete(data);
		}

		private void btnUp_Click(object sender, RoutedEventArgs e)
		{
			ISortable d = (sender as Button).Tag as ISortable;
			// Each click lowers Order by 15; btnDown_Click raises it by the same step.
			d.Order -= 15;
		}

		private void btnDown_Click(object sender, RoutedEventArgs e)
		{
			ISortable d = (sender as Button).Tag as ISortable;
			d.Order += 15;
		}

		private void btnDeleteBuildCategory_Click(object sender, RoutedEventArgs e)
		{
			TCIOnCostByBuildCategoryData data = (sender as Button).Tag as TCIOnCostByBuildCategoryData;
			ManagerByBuildCategory.Delete(data);
		}

		private void btnSaveByBuildCategory_Click(object sender, RoutedEventArgs e)
		{
			ManagerByBuildCategory.Save();
		}

		private void btnSaveByCostGroup_Click(object sender, RoutedEventArgs e)
		{
			ManagerByCostGroup.Save();
		}
		private void btnImportKeyOnCosts_Click(object sender, RoutedEventArgs e)
		{
			// Only DefaultExt is set, with no filter, so every file type is listed.
			var fd = new System.Windows.Forms.OpenFileDialog()
			{
				DefaultExt = "csv",
			};


			var result = fd.ShowDialog();

			// A cancelled dialog leaves the table untouched.
			if (result == System.Windows.Forms.DialogResult.OK)
				ImportKeyOnCosts(fd.FileName);
		}

		private void btnImportSupplementaryOnCosts_Click(object sender, RoutedEventArgs e)
		{
			var fd = new System.Windows.Forms.OpenFileDialog()
			{
				DefaultExt = "csv",
			};


			var result = fd.ShowDialog();

			if (result == System.Windows.Forms.DialogResult.OK)
				ImportSupplementaryOnCosts(fd.FileName);
		}


		private void SupplementaryOnCosts_Drop(object sender, DragEventArgs e)
		{
			// Nothing happens unless files were dropped; only the first of several is imported.
			var data = e.Data.GetData(DataFormats.FileDrop) as string[];
			if (data == null || data.Length == 0)
				return;
			var path = data[0];

			ImportSupplementaryOnCosts(path);
		}

		private void KeyOnCosts_Drop(object sender, DragEventArgs e)
		{
			var data = e.Data.GetData(DataFormats.FileDrop) as string[];
			if (data == null || data.Length == 0)
				return;
			var path = data[0];

			ImportKeyOnCosts(path);
		}

		private void ImportSupplementaryOnCosts(string path)
		{
			// Yes clears the table before importing, No merges into existing rows, and Cancel
			// stops before the file is read.
			var result = MessageBox.Show("Do you want to clear all existing data first?", "Import data", MessageBoxButton.YesNoCancel);
			if (result == MessageBoxResult.Cancel)
				return;

			if (result == MessageBoxResult.Yes)
			{
				// Clearing happens before the file is opened, so it stays in effect even if
				// reading then fails.
				ManagerByBuildCategory.DeleteAll();
			}

			try
			{
				// ReadLines reads lazily, so file errors surface inside the loop and are caught
				// below.
				var lines = System.IO.File.ReadLines(path);

				foreach (var line in lines)
				{
					var values = Converter.SplitCSV(line, ',');
					// Rows with fewer than four values are skipped, e.g. Name,1,2 has only three.
					if (values.Length < (int)FileTypeColumns.MAX)
						continue;

					var dbl = 0.0;
					var name = values[(int)FileTypeColumns.NAME];

					// A row whose AcqAndWork value is not a number, such as a text header line, is
					// skipped without error.
					if (!double.TryParse(values[(int)FileTypeColumns.AcqAndWork], out dbl))
						continue;


					// Rows match by exact, case-sensitive Name: a match is updated, otherwise a
					// new row is added, so a name repeated in the file ends with its last row's
					// values.
					var data = ManagerByBuildCategory.Where(item => item.Name == name).FirstOrDefault();
					if (data == null)
					{
						data = ManagerByBuildCategory.AddNew();
						data.Name = name;
					}

					// A bad WorksOnly or ESP value throws here, ending the import before Save;
					// rows already applied stay changed in the manager.
					data.AcqAndWork = ParseColumn(values, (int)FileTypeColumns.AcqAndWork, nameof(FileTypeColumns.AcqAndWork));
					data.WorksOnly = ParseColumn(values, (int)FileTypeColumns.WorksOnly, nameof(FileTypeColumns.WorksOnly));
					data.ESPs = ParseColumn(values, (int)FileTypeColumns.ESP, "ESPs");
				}

				ManagerByBuildCategory.Save();
				MessageBox.Show("Data imported");
			}
			catch (Exception e)
			{
				MessageBox.Show(e.Message);
			}
		}

		/// <summary>
		/// A blank cell returns defaultValue only when one is supplied; every call here passes
		/// none, so a blank cell throws too. The message names the column and its text, e.g. Column
		/// B:abc should be a number.
		/// </summary>
		private static double ParseColumn(string[] values, int columnIndex, string columnName, double? defaultValue = null)
		{
			double parsedValue;

			string sval = values[columnIndex];
			if (string.IsNullOrWhiteSpace(sval) && defaultValue.HasValue)
				return defaultValue.Value;

			if (!double.TryParse(sval, out parsedValue))
			{
				throw new Exception($"Column {columnName}:{sval} should be a number");
			}

			return parsedValue;
		}

		private void ImportKeyOnCosts(string path)
		{
			var result = MessageBox.Show("Do you want to clear all existing data first?", "Import data", MessageBoxButton.YesNoCancel);
			if (result == MessageBoxResult.Cancel)
				return;

			if (result == MessageBoxResult.Yes)
			{
				ManagerByCostGroup.DeleteAll();
			}

			try
			{
				var lines = System.IO.File.ReadLines(path);

				foreach (var line in lines)
				{
					var values = Converter.SplitCSV(line, ',');
					// Key on-cost rows need seven values: the name followed by A to F.
					if (values.Length < (int)FileGroupColumns.MAX)
						continue;

					var dbl = 0.0;
					var name = values[(int)FileGroupColumns.NAME];

					if (!Double.TryParse(values[(int)FileGroupColumns.A], out dbl))
						continue;


					var data = ManagerByCostGroup.Where(item => item.Name == name).FirstOrDefault();
					if (data == null)
					{
						data = ManagerByCostGroup.AddNew();
						data.Name = name;
					}

					data.A = ParseColumn(values, (int)FileGroupColumns.A, nameof(FileGroupColumns.A));
					data.B = ParseColumn(values, (int)FileGroupColumns.B, nameof(FileGroupColumns.B));
					data.C = ParseColumn(values, (int)FileGroupColumns.C, nameof(FileGroupColumns.C));
					data.D = ParseColumn(values, (int)FileGroupColumns.D, nameof(FileGroupColumns.D));
					data.E = ParseColumn(values, (int)FileGroupColumns.E, nameof(FileGroupColumns.E));
					data.F = ParseColumn(values, (int)FileGroupColumns.F, nameof(FileGroupColumns.F));
				}

				// Save runs once after every line is applied; any exception skips it and shows
				// only the message.
				ManagerByCostGroup.Save();
				MessageBox.Show("Data imported");
			}
			catch (Exception e)
			{
				MessageBox.Show(e.Message);
			}
		}

		/// <summary>
		/// Column positions in a key on-cost row; MAX equals the column count, 7.
		/// </summary>
		enum FileGroupColumns
		{
			NAME,
			A,
			B,
			C,
			D,
			E,
			F,
			MAX
		}

		/// <summary>
		/// Column positions in a supplementary row; MAX is 4, and the ESP column fills the ESPs
		/// property.
		/// </summary>
		enum FileTypeColumns
		{
			NAME,
			AcqAndWork,
			WorksOnly,
			ESP,
			MAX
		}
	}
}
