/*
 * Holds the TCI rent multipliers, one row per year end, in an observable collection whose base
 * class tracks edits. Rows are read in year-end order and registered through AddLoaded. The base
 * Save sends one batch: deletes of removed rows first, then an upsert of every remaining row.
 */
using System;
using System.Data;
using Landscape.Data;

namespace Landscape.Business.Data
{
	/// <summary>
	/// The TCI rent multipliers by year (dbo.TCIRentMultipliers).
	/// </summary>
	public class TCIRentMultipliersManager : TCIRowsManager<TCIRentMultiplierData>
	{
		public TCIRentMultipliersManager()
		{
			// Values are read back by position, so this column order must match the ItemArray
			// indexes below.
			DataTable table = Connection.GetDataTable(@"Select trmID, trmYearEnd, trmInternalRentMultiplier, trmOfficialRentMultiplier from TCIRentMultipliers order by trmYearEnd;");
			foreach (DataRow row in table.Rows)
			{
				// Unboxing needs exact types, so a NULL column or a multiplier column that isn't
				// float throws InvalidCastException.
				AddLoaded(new TCIRentMultiplierData((Guid)row.ItemArray[0])
				{
					YearEnd = (int)row.ItemArray[1],
					InternalRentMultiplier = (double)row.ItemArray[2],
					OfficialRentMultiplier = (double)row.ItemArray[3],
				});
			}
		}

		protected override TCIRentMultiplierData CreateRow()
		{
			// New rows start at the current year, and both multipliers stay 0 until set.
			return new TCIRentMultiplierData(Guid.NewGuid()) { YearEnd = DateTime.Today.Year };
		}
	}

	public class TCIRentMultiplierData : TCIRowData
	{
		int _YearEnd;
		double _InternalRentMultiplier;
		double _OfficialRentMultiplier;

		public TCIRentMultiplierData(Guid id)
		{
			ID = id;
		}

		public Guid ID { get; }
		public int YearEnd { get => _YearEnd; set => Set(ref _YearEnd, value); }
		public double InternalRentMultiplier { get => _InternalRentMultiplier; set => Set(ref _InternalRentMultiplier, value); }
		public double OfficialRentMultiplier { get => _OfficialRentMultiplier; set => Set(ref _OfficialRentMultiplier, value); }

		internal override string ToSql_Delete()
		{
			return $"Delete dbo.TCIRentMultipliers where trmID = {LandscapeDBDataContext.ToSql(ID)};";
		}

		internal override string ToSql_UpdateOrInsert()
		{
			// Arguments follow the procedure's parameter order: ID, year end, internal, official.
			return $"Exec Upsert_TCIRentMultipliers {LandscapeDBDataContext.ToSql(ID)}, {LandscapeDBDataContext.ToSql(YearEnd)}, {LandscapeDBDataContext.ToSql(InternalRentMultiplier)}, {LandscapeDBDataContext.ToSql(OfficialRentMultiplier)};";
		}
	}
}
