/*
 * Holds the TCI size points, one row per maximum floor area, in an observable collection whose
 * base class tracks edits and deletions and saves them in one SQL batch. Rows load in ascending
 * MaxArea order through AddLoaded.
 */
using System;
using System.Data;
using Landscape.Data;

namespace Landscape.Business.Data
{
	/// <summary>
	/// The TCI size points by maximum floor area (dbo.SizePoints).
	/// </summary>
	public class TCISizePointsManager : TCIRowsManager<TCISizePointData>
	{
		public TCISizePointsManager()
		{
			// The selected columns are read back by index, so their order here fixes the ItemArray
			// positions.
			DataTable table = Connection.GetDataTable(@"Select spID, spMaxArea, spInternalPoints, spOfficialPoints from SizePoints order by spMaxArea;");
			foreach (DataRow row in table.Rows)
			{
				AddLoaded(new TCISizePointData((Guid)row.ItemArray[0])
				{
					MaxArea = (double)row.ItemArray[1],
					InternalPoints = (double)row.ItemArray[2],
					OfficialPoints = (double)row.ItemArray[3],
				});
			}
		}

		protected override TCISizePointData CreateRow()
		{
			// Only a fresh ID is set, so the area and both point values start at 0.
			return new TCISizePointData(Guid.NewGuid());
		}
	}

	public class TCISizePointData : TCIRowData
	{
		double _MaxArea;
		double _InternalPoints;
		double _OfficialPoints;

		public TCISizePointData(Guid id)
		{
			ID = id;
		}

		public Guid ID { get; }
		public double MaxArea { get => _MaxArea; set => Set(ref _MaxArea, value); }
		public double InternalPoints { get => _InternalPoints; set => Set(ref _InternalPoints, value); }
		public double OfficialPoints { get => _OfficialPoints; set => Set(ref _OfficialPoints, value); }

		internal override string ToSql_Delete()
		{
			return $"Delete dbo.SizePoints where spID = {LandscapeDBDataContext.ToSql(ID)};";
		}

		internal override string ToSql_UpdateOrInsert()
		{
			// Arguments follow the stored procedure's parameter order: ID, MaxArea, internal,
			// official. LandscapeDBDataContext.ToSql formats each one as a SQL literal.
			return $"Exec Upsert_SizePoints {LandscapeDBDataContext.ToSql(ID)}, {LandscapeDBDataContext.ToSql(MaxArea)}, {LandscapeDBDataContext.ToSql(InternalPoints)}, {LandscapeDBDataContext.ToSql(OfficialPoints)};";
		}
	}
}
