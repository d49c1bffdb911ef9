using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using Landscape.Data;

namespace Landscape.Business.Data
{
	/// <summary>
	/// A TCI multiplier group (dbo.MultiplierGroups) of the <see cref="TCIMultipliersManager"/>, with its multipliers
	/// (dbo.TCIMultipliers) either in one list (<see cref="DataSingle"/>) or split by build type (<see cref="DataCollection"/>).
	/// </summary>
	public class TCIMultiplierGroupsData : TCIRowData, ISortable
	{
		/// <summary>The build types (tmBuildCategory) of a group split by build type, the page's two tabs, before those of the rows loaded.</summary>
		static readonly string[] BuildTypes = { "NB", "RH" };

		Guid _ID;
		string _Name;
		bool _Multiselect;
		int _Order;
		bool _SplitByBuildType;

		public TCIMultiplierGroupsData(TCIMultipliersManager manager)
		{
			Manager = manager;
			// Each group starts with a fresh ID, which the ID setter can replace when loading a
			// stored group.
			_ID = Guid.NewGuid();
			// The single list uses "" as its build type.
			DataSingle = new TCIMultiplierGroupsDataChildren(this, "");
			// Union keeps "NB" and "RH" first, then the manager's other build types, without
			// duplicates. For manager types "RH" and "XX" the tabs are NB, RH, XX.
			DataCollection = new ObservableCollection<TCIMultiplierGroupsDataChildren>(BuildTypes.Union(manager.BuildTypes).Select(b => new TCIMultiplierGroupsDataChildren(this, b)));
		}

		public TCIMultipliersManager Manager { get; }

		public Guid ID { get => _ID; set => Set(ref _ID, value); }
		public string Name { get => _Name; set => Set(ref _Name, value); }
		public bool Multiselect { get => _Multiselect; set => Set(ref _Multiselect, value); }
		public int Order { get => _Order; set => Set(ref _Order, value); }
		public bool SplitByBuildType { get => _SplitByBuildType; set => Set(ref _SplitByBuildType, value); }

		/// <summary>The multipliers when the group is not split by build type.</summary>
		public TCIMultiplierGroupsDataChildren DataSingle { get; }

		/// <summary>The multipliers of each build type when the group is split by build type.</summary>
		public ObservableCollection<TCIMultiplierGroupsDataChildren> DataCollection { get; }

		internal override string ToSql_Delete()
		{
			// The multipliers are deleted before the group that they refer to by tmGroup.
			return $"Delete dbo.TCIMultipliers where tmGroup = {LandscapeDBDataContext.ToSql(ID)};\r\nDelete dbo.MultiplierGroups where mgID = {LandscapeDBDataContext.ToSql(ID)};";
		}

		internal override string ToSql_UpdateOrInsert()
		{
			// Only the group row is written here; Save adds the multipliers.
			return $"Exec Upsert_MultiplierGroups {LandscapeDBDataContext.ToSql(ID)}, {LandscapeDBDataContext.ToSql(Name)}, {LandscapeDBDataContext.ToSql(Multiselect)}, {LandscapeDBDataContext.ToSql(Order)};";
		}

		/// <summary>Writes the group and its multipliers (those of the build types in use, or of the single list); returns the SQL that rewrites the multipliers.</summary>
		public string Save()
		{
			var sb = new StringBuilder();
			// All the group's multipliers are deleted, then only those of the mode in use are
			// rewritten. Switching from split to single drops the NB and RH rows.
			sb.AppendLine($"Delete dbo.TCIMultipliers where tmGroup = {LandscapeDBDataContext.ToSql(ID)};");
			foreach (var children in SplitByBuildType ? DataCollection.ToArray() : new[] { DataSingle })
				sb.Append(children.ToSql());
			// The group upsert comes first so the rewritten multipliers refer to an existing
			// group. Both are sent in one batch.
			Connection.ExecuteNonQuery(ToSql_UpdateOrInsert() + Environment.NewLine + sb);
			return sb.ToString();
		}
	}

	/// <summary>The multipliers of a group for one build type ("" when the group is not split).</summary>
	public class TCIMultiplierGroupsDataChildren : TCIRowsManager<TCIMultiplierData>
	{
		public TCIMultiplierGroupsDataChildren(TCIMultiplierGroupsData group, string buildType)
		{
			Group = group;
			BuildType = buildType;
		}

		public TCIMultiplierGroupsData Group { get; }

		public string BuildType { get; }

		public TCIMultiplierData AddNew(string name, int lineNumber, int order)
		{
			// Unlike CreateRow, the caller supplies the name, line number and order.
			var data = new TCIMultiplierData(this) { Name = name, LineNumber = lineNumber, Order = order };
			AddLoaded(data);
			return data;
		}

		protected override TCIMultiplierData CreateRow()
		{
			return new TCIMultiplierData(this) { Name = "New item" };
		}
	}

	/// <summary>A line of multipliers: one value per cost group (A1 to F3) and one for all cost groups.</summary>
	public class TCIMultiplierData : TCIRowData, ISortable
	{
		/// <summary>
		/// A value's index is its column. AllColumn must stay the index of "All".
		/// </summary>
		static readonly string[] CostGroups = { "A1", "A2", "A3", "B1", "B2", "B3", "C1", "C2", "C3", "D1", "D2", "D3", "E1", "E2", "E3", "F1", "F2", "F3", "All" };
		const int AllColumn = 18;

		/// <summary>
		/// Both arrays are sized from CostGroups, so index i means the same cost group in each.
		/// </summary>
		readonly double[] _values = new double[CostGroups.Length];
		readonly Guid[] _ids = new Guid[CostGroups.Length];
		readonly TCIMultiplierGroupsDataChildren _owner;
		string _Name;
		int _LineNumber;
		int _Order;

		public TCIMultiplierData(TCIMultiplierGroupsDataChildren owner)
		{
			_owner = owner;
		}

		public string Name { get => _Name; set => Set(ref _Name, value); }
		public int LineNumber { get => _LineNumber; set => Set(ref _LineNumber, value); }
		public int Order { get => _Order; set => Set(ref _Order, value); }

		public double A1 { get => _values[0]; set => Set(ref _values[0], value); }
		public double A2 { get => _values[1]; set => Set(ref _values[1], value); }
		public double A3 { get => _values[2]; set => Set(ref _values[2], value); }
		public double B1 { get => _values[3]; set => Set(ref _values[3], value); }
		public double B2 { get => _values[4]; set => Set(ref _values[4], value); }
		public double B3 { get => _values[5]; set => Set(ref _values[5], value); }
		public double C1 { get => _values[6]; set => Set(ref _values[6], value); }
		public double C2 { get => _values[7]; set => Set(ref _values[7], value); }
		public double C3 { get => _values[8]; set => Set(ref _values[8], value); }
		public double D1 { get => _values[9]; set => Set(ref _values[9], value); }
		public double D2 { get => _values[10]; set => Set(ref _values[10], value); }
		public double D3 { get => _values[11]; set => Set(ref _values[11], value); }
		public double E1 { get => _values[12]; set => Set(ref _values[12], value); }
		public double E2 { get => _values[13]; set => Set(ref _values[13], value); }
		public double E3 { get => _values[14]; set => Set(ref _values[14], value); }
		public double F1 { get => _values[15]; set => Set(ref _values[15], value); }
		public double F2 { get => _values[16]; set => Set(ref _values[16], value); }
		public double F3 { get => _values[17]; set => Set(ref _values[17], value); }
		public double All { get => _values[AllColumn]; set => Set(ref _values[AllColumn], value); }

		/// <summary>
		/// The ID setters bypass Set, so recording a stored row ID raises no change.
		/// </summary>
		public Guid ID_A1 { get => _ids[0]; set => _ids[0] = value; }
		public Guid ID_A2 { get => _ids[1]; set => _ids[1] = value; }
		public Guid ID_A3 { get => _ids[2]; set => _ids[2] = value; }
		public Guid ID_B1 { get => _ids[3]; set => _ids[3] = value; }
		public Guid ID_B2 { get => _ids[4]; set => _ids[4] = value; }
		public Guid ID_B3 { get => _ids[5]; set => _ids[5] = value; }
		public Guid ID_C1 { get => _ids[6]; set => _ids[6] = value; }
		public Guid ID_C2 { get => _ids[7]; set => _ids[7] = value; }
		public Guid ID_C3 { get => _ids[8]; set => _ids[8] = value; }
		public Guid ID_D1 { get => _ids[9]; set => _ids[9] = value; }
		public Guid ID_D2 { get => _ids[10]; set => _ids[10] = value; }
		public Guid ID_D3 { get => _ids[11]; set => _ids[11] = value; }
		public Guid ID_E1 { get => _ids[12]; set => _ids[12] = value; }
		public Guid ID_E2 { get => _ids[13]; set => _ids[13] = value; }
		public Guid ID_E3 { get => _ids[14]; set => _ids[14] = value; }
		public Guid ID_F1 { get => _ids[15]; set => _ids[15] = value; }
		public Guid ID_F2 { get => _ids[16]; set => _ids[16] = value; }
		public Guid ID_F3 { get => _ids[17]; set => _ids[17] = value; }
		public Guid ID_All { get => _ids[AllColumn]; set => _ids[AllColumn] = value; }

		/// <summary>
		/// The SQL that inserts the line's stored and non-zero values (its "All" value when it has none),
		/// each as a dbo.TCIMultipliers row.
		/// </summary>
		internal override string ToSql_UpdateOrInsert()
		{
			var sb = new StringBuilder();
			// A column is written when it was stored before or is non-zero, so unstored zeros are
			// skipped. A line with no such column still writes its All column so the line itself
			// persists. With only B2 = 1.5 set, one row is written.
			var columns = Enumerable.Range(0, CostGroups.Length).Where(i => _ids[i] != Guid.Empty || _values[i] != 0).ToList();
			if (columns.Count == 0)
				columns.Add(AllColumn);
			foreach (int i in columns)
			{
				// The All column is written with a null cost group letter.
				char? letter = i == AllColumn ? (char?)null : TCIMultiplier.GetLetterFromCostGroup(CostGroups[i]);
				sb.AppendLine($"Exec Upsert_TCIMultipliers {LandscapeDBDataContext.ToSql(StoredID(ref _ids[i]))}, {LandscapeDBDataContext.ToSql(_owner.Group.ID)}, {LandscapeDBDataContext.ToSql(Name)}, {LandscapeDBDataContext.ToSql(_owner.BuildType)}, {LandscapeDBDataContext.ToSql(letter)}, {LandscapeDBDataContext.ToSql(_values[i])}, {LandscapeDBDataContext.ToSql(LineNumber)}, {LandscapeDBDataContext.ToSql(Order)};");
			}
			return sb.ToString();
		}

		internal override string ToSql_Delete()
		{
			var sb = new StringBuilder();
			// Only columns with a stored row are deleted.
			foreach (var id in _ids.Where(id => id != Guid.Empty))
				sb.AppendLine($"Delete dbo.TCIMultipliers where tmID = {LandscapeDBDataContext.ToSql(id)};");
			return sb.ToString();
		}
	}
}
