/*
 * Loads the on-cost rows, groups them by name into editable lines, and writes each line back as
 * one upsert per column. Each column of a line holds one stored value and its row ID. The shared
 * manager reads every row and asks its subclass which column, if any, a row's build category and
 * cost group fall into. One subclass keeps rows with a cost group and no build category; the other
 * keeps rows with a build category and no cost group.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Landscape.Data;

namespace Landscape.Business.Data
{
	/// <summary>
	/// One on-cost row of dbo.TCIOnCosts per name, with one stored value per column.
	/// </summary>
	public abstract class TCIOnCostData : TCIRowData, ISortable
	{
		/// <summary>
		/// Parallel to _values: slot i holds the row ID of column i, or an empty Guid when that
		/// column has no stored row.
		/// </summary>
		readonly Guid[] _ids;
		protected readonly double[] _values;
		string _Name;
		int _Order;

		protected TCIOnCostData(int columns)
		{
			_ids = new Guid[columns];
			_values = new double[columns];
		}

		public string Name { get => _Name; set => Set(ref _Name, value); }
		public int Order { get => _Order; set => Set(ref _Order, value); }

		/// <summary>The build category (tocBuildCategory) and cost group (tocCostGroup) of a column.</summary>
		protected abstract string BuildCategory(int column);
		protected abstract char? CostGroup(int column);

		internal void SetValue(int column, Guid id, double value)
		{
			_ids[column] = id;
			_values[column] = value;
		}

		internal override string ToSql_Delete()
		{
			var sb = new StringBuilder();
			foreach (var id in _ids.Where(id => id != Guid.Empty))
				sb.AppendLine($"Delete dbo.TCIOnCosts where tocID = {LandscapeDBDataContext.ToSql(id)};");
			return sb.ToString();
		}

		internal override string ToSql_UpdateOrInsert()
		{
			var sb = new StringBuilder();
			// Every column is written, whether stored or not. IDs are passed by reference, so
			// StoredID can write a new one back.
			for (int i = 0; i < _values.Length; i++)
				sb.AppendLine($"Exec Upsert_TCIOnCosts {LandscapeDBDataContext.ToSql(StoredID(ref _ids[i]))}, {LandscapeDBDataContext.ToSql(Name)}, {LandscapeDBDataContext.ToSql(BuildCategory(i))}, {LandscapeDBDataContext.ToSql(CostGroup(i))}, {LandscapeDBDataContext.ToSql(_values[i])}, {LandscapeDBDataContext.ToSql(Order)};");
			return sb.ToString();
		}
	}

	/// <summary>
	/// Loads the on-cost rows of dbo.TCIOnCosts that a manager keeps, one data row per name.
	/// </summary>
	public abstract class TCIOnCostsManager<T> : TCIRowsManager<T> where T : TCIOnCostData
	{
		/// <summary>
		/// The constructor calls the abstract Column and CreateRow before a subclass constructor
		/// body runs, so overrides may use only static data, as both shown here do.
		/// </summary>
		protected TCIOnCostsManager()
		{
			DataTable table = Connection.GetDataTable(@"Select tocID, tocName, tocBuildCategory, tocCostGroup, tocValue, tocOrder from TCIOnCosts order by tocOrder;");
			// Keyed by name, so rows with the same name but different columns join one line.
			var rows = new Dictionary<string, T>();
			foreach (DataRow row in table.Rows)
			{
				// A NULL build category becomes "", which both subclasses treat as having no
				// category.
				var buildCategory = row.ItemArray[2] is DBNull ? "" : (string)row.ItemArray[2];
				var costGroup = row.ItemArray[3] is DBNull ? (char?)null : ((string)row.ItemArray[3])[0];
				int column = Column(buildCategory, costGroup);
				// Rows the subclass does not keep are skipped before any line is created for them.
				if (column < 0) continue;
				var name = (string)row.ItemArray[1];
				T data;
				if (!rows.TryGetValue(name, out data))
				{
					data = CreateRow();
					data.Name = name;
					// A line's order comes from its first row. Since rows arrive sorted by
					// tocOrder, that is the lowest order.
					data.Order = (int)row.ItemArray[5];
					rows.Add(name, data);
					AddLoaded(data);
				}
				data.SetValue(column, (Guid)row.ItemArray[0], (double)row.ItemArray[4]);
			}
		}

		/// <summary>The column of a stored row, or -1 for a row this manager does not keep.</summary>
		protected abstract int Column(string buildCategory, char? costGroup);
	}

	/// <summary>
	/// The key on-costs of each build type by cost group A to F (no build category).
	/// </summary>
	public class TCIOnCostsByCostGroupManager : TCIOnCostsManager<TCIOnCostByCostGroupData>
	{
		protected override int Column(string buildCategory, char? costGroup)
		{
			// A blank build category with a cost group maps to that group's position in "ABCDEF".
			// For example, ("", 'C') gives 2, while 'G' or any non-blank build category gives -1.
			return string.IsNullOrWhiteSpace(buildCategory) && costGroup.HasValue ? TCIOnCostByCostGroupData.CostGroups.IndexOf(costGroup.Value) : -1;
		}

		protected override TCIOnCostByCostGroupData CreateRow()
		{
			return new TCIOnCostByCostGroupData { Name = "New On Cost" };
		}
	}

	public class TCIOnCostByCostGroupData : TCIOnCostData
	{
		internal const string CostGroups = "ABCDEF";

		public TCIOnCostByCostGroupData() : base(CostGroups.Length) { }

		public double A { get => _values[0]; set => Set(ref _values[0], value); }
		public double B { get => _values[1]; set => Set(ref _values[1], value); }
		public double C { get => _values[2]; set => Set(ref _values[2], value); }
		public double D { get => _values[3]; set => Set(ref _values[3], value); }
		public double E { get => _values[4]; set => Set(ref _values[4], value); }
		public double F { get => _values[5]; set => Set(ref _values[5], value); }

		protected override string BuildCategory(int column) => "";
		/// <summary>
		/// Column 0 is written as cost group 'A', and each column is written with an empty build
		/// category.
		/// </summary>
		protected override char? CostGroup(int column) => CostGroups[column];
	}

	/// <summary>
	/// The supplementary on-costs by build category (no cost group), as the unit types of ProVal look them up.
	/// </summary>
	public class TCIOnCostsByBuildCategoryManager : TCIOnCostsManager<TCIOnCostByBuildCategoryData>
	{
		protected override int Column(string buildCategory, char? costGroup)
		{
			// Rows with a cost group are skipped. Other rows match a category name ignoring case,
			// so "works only and re-improvements" gives 1 and an unknown name gives -1.
			return costGroup.HasValue ? -1 : Array.FindIndex(TCIOnCostByBuildCategoryData.BuildCategories, c => string.Equals(c, buildCategory, StringComparison.InvariantCultureIgnoreCase));
		}

		protected override TCIOnCostByBuildCategoryData CreateRow()
		{
			return new TCIOnCostByBuildCategoryData { Name = "New On Cost" };
		}
	}

	public class TCIOnCostByBuildCategoryData : TCIOnCostData
	{
		internal static readonly string[] BuildCategories = { "Acquisition and works", "Works Only and Re-improvements", "Off-the-shelf ESPs" };

		public TCIOnCostByBuildCategoryData() : base(BuildCategories.Length) { }

		public double AcqAndWork { get => _values[0]; set => Set(ref _values[0], value); }
		public double WorksOnly { get => _values[1]; set => Set(ref _values[1], value); }
		public double ESPs { get => _values[2]; set => Set(ref _values[2], value); }

		protected override string BuildCategory(int column) => BuildCategories[column];
		/// <summary>
		/// Columns carry no cost group, which matches the filter in Column.
		/// </summary>
		protected override char? CostGroup(int column) => null;
	}
}
