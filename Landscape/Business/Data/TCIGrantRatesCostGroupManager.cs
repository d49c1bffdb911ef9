/*
 * Loads the grant rates of one cost group and pivots them into lines, one per highest multiplier.
 * Each line holds nine values by build category, together with the stored row ID of each value.
 * Saving a line writes nine upserts, one per build category. Deleting a line removes only the rows
 * it holds stored IDs for.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Interfaces;
using Landscape.Data;

namespace Landscape.Business.Data
{
	/// <summary>
	/// The TCI grant rates (dbo.TCIGrantRates) of one cost group: one row per highest multiplier, one value per build category.
	/// </summary>
	public class TCIGrantRatesCostGroupManager : TCIRowsManager<TCIGrantRatesCostGroupData>
	{
		public TCIGrantRatesCostGroupManager(string costGroup)
		{
			// Only the first character is kept, so "A2" becomes 'A'. A null or empty argument
			// selects the rows whose cost group is NULL.
			CostGroup = string.IsNullOrEmpty(costGroup) ? (char?)null : costGroup[0];
			DataTable table = Connection.GetDataTable(@"Select tgrID, tgrCostGroup, tgrMaxMultiplier, tgrBuildCategory, tgrValue from TCIGrantRates order by tgrMaxMultiplier;");
			var rows = new Dictionary<double, TCIGrantRatesCostGroupData>();
			foreach (DataRow row in table.Rows)
			{
				var group = row.ItemArray[1] is DBNull ? (char?)null : ((string)row.ItemArray[1])[0];
				// Every grant rate row is read, and rows of other cost groups are dropped here in
				// code.
				if (group != CostGroup) continue;
				var highest = (double)row.ItemArray[2];
				TCIGrantRatesCostGroupData data;
				// Rows that share a highest multiplier join one line. For example, rows at 1.5 for
				// two categories and one row at 2.0 give two lines. Because the query is sorted,
				// lines load in ascending multiplier order.
				if (!rows.TryGetValue(highest, out data))
				{
					data = CreateRow();
					data.Highest = highest;
					rows.Add(highest, data);
					AddLoaded(data);
				}
				data.SetValue((string)row.ItemArray[3], (Guid)row.ItemArray[0], (double)row.ItemArray[4]);
			}
		}

		public char? CostGroup { get; }

		protected override TCIGrantRatesCostGroupData CreateRow()
		{
			return new TCIGrantRatesCostGroupData(CostGroup);
		}
	}

	public class TCIGrantRatesCostGroupData : TCIRowData
	{
		/// <summary>The build categories of the columns BuildCategory1Value to BuildCategory9Value.</summary>
		static readonly string[] BuildCategories =
		{
			TCIBuildCategories.BuildCategory1, TCIBuildCategories.BuildCategory2, TCIBuildCategories.BuildCategory3,
			TCIBuildCategories.BuildCategory4, TCIBuildCategories.BuildCategory5, TCIBuildCategories.BuildCategory6,
			TCIBuildCategories.BuildCategory7, TCIBuildCategories.BuildCategory8, TCIBuildCategories.BuildCategory9,
		};

		readonly char? _costGroup;
		/// <summary>
		/// An empty Guid marks a category value that has no stored row.
		/// </summary>
		readonly Guid[] _ids = new Guid[9];
		readonly double[] _values = new double[9];
		double _Highest;

		public TCIGrantRatesCostGroupData(char? costGroup)
		{
			_costGroup = costGroup;
		}

		public double Highest { get => _Highest; set => Set(ref _Highest, value); }

		public double BuildCategory1Value { get => _values[0]; set => Set(ref _values[0], value); }
		public double BuildCategory2Value { get => _values[1]; set => Set(ref _values[1], value); }
		public double BuildCategory3Value { get => _values[2]; set => Set(ref _values[2], value); }
		public double BuildCategory4Value { get => _values[3]; set => Set(ref _values[3], value); }
		public double BuildCategory5Value { get => _values[4]; set => Set(ref _values[4], value); }
		public double BuildCategory6Value { get => _values[5]; set => Set(ref _values[5], value); }
		public double BuildCategory7Value { get => _values[6]; set => Set(ref _values[6], value); }
		public double BuildCategory8Value { get => _values[7]; set => Set(ref _values[7], value); }
		public double BuildCategory9Value { get => _values[8]; set => Set(ref _values[8], value); }

		internal void SetValue(string buildCategory, Guid id, double value)
		{
			// The category is matched against the nine names ignoring case. An unknown category
			// leaves the line unchanged, although the line itself was already created.
			int i = Array.FindIndex(BuildCategories, c => string.Equals(c, buildCategory, StringComparison.InvariantCultureIgnoreCase));
			if (i < 0) return;
			_ids[i] = id;
			_values[i] = value;
		}

		internal override string ToSql_Delete()
		{
			var sb = new StringBuilder();
			// Only values that have a stored row produce a delete.
			foreach (var id in _ids.Where(id => id != Guid.Empty))
				sb.AppendLine($"Delete dbo.TCIGrantRates where tgrID = {LandscapeDBDataContext.ToSql(id)};");
			return sb.ToString();
		}

		internal override string ToSql_UpdateOrInsert()
		{
			var sb = new StringBuilder();
			for (int i = 0; i < BuildCategories.Length; i++)
				sb.AppendLine($"Exec Upsert_TCIGrantRates {LandscapeDBDataContext.ToSql(StoredID(ref _ids[i]))}, {LandscapeDBDataContext.ToSql(_costGroup)}, {LandscapeDBDataContext.ToSql(Highest)}, {LandscapeDBDataContext.ToSql(BuildCategories[i])}, {LandscapeDBDataContext.ToSql(_values[i])};");
			return sb.ToString();
		}
	}
}
