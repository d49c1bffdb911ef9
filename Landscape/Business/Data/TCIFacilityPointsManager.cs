/*
 * Loads the facility point groups and their points with two raw queries and builds one editable
 * row per group, each holding its points in a nested row list. Edits are turned back into SQL:
 * each group writes its own upsert followed by its points' SQL, and deleting a group deletes its
 * points first. After a save, Saved is passed to each group's point list as well as to the groups,
 * so both levels are marked as saved.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Landscape.Data;

namespace Landscape.Business.Data
{
	/// <summary>
	/// The TCI facility point groups (dbo.PointGroups) and their points (dbo.Points).
	/// </summary>
	public class TCIFacilityPointsManager : TCIRowsManager<TCIFacilityPointGroupsData>
	{
		public TCIFacilityPointsManager()
		{
			// Both queries are sorted by their order column, so groups and each group's points
			// load in display order.
			DataTable tGroup = Connection.GetDataTable(@"Select pgID, pgName, pgMultiSelect, pgOrder from PointGroups order by pgOrder;");
			DataTable tData = Connection.GetDataTable(@"Select pID, pGroup, pName, pInternalPoints, pOfficialPoints, pPer, pNotes, pOrder from Points order by pOrder;");

			foreach (DataRow group in tGroup.Rows)
			{
				var gr = new TCIFacilityPointGroupsData((Guid)group.ItemArray[0])
				{
					Name = (string)group.ItemArray[1],
					Multiselect = (bool)group.ItemArray[2],
					Order = (int)group.ItemArray[3],
				};
				// Every point row is scanned for each group. A point whose pGroup matches no
				// loaded group is never loaded.
				foreach (DataRow item in tData.Rows)
				{
					if ((Guid)item.ItemArray[1] != gr.ID) continue;
					// Per and Notes may be NULL and then become null. The other columns are cast
					// directly, so they must hold values of the cast types.
					gr.Points.Load(new TCIFacilityPointsData((Guid)item.ItemArray[0], gr.ID)
					{
						Name = (string)item.ItemArray[2],
						InternalPoints = (double)item.ItemArray[3],
						OfficialPoints = (double)item.ItemArray[4],
						Per = item.ItemArray[5] is DBNull ? null : (string)item.ItemArray[5],
						Notes = item.ItemArray[6] is DBNull ? null : (string)item.ItemArray[6],
						Order = (int)item.ItemArray[7],
					});
				}
				AddLoaded(gr);
			}
		}

		protected override TCIFacilityPointGroupsData CreateRow()
		{
			// A new group gets a fresh ID and a default name, and keeps Multiselect false and
			// Order 0 until edited.
			return new TCIFacilityPointGroupsData(Guid.NewGuid()) { Name = "New Group" };
		}

		internal override void Saved()
		{
			// The base handles the groups' own state first, then each group's point list is
			// handled.
			base.Saved();
			foreach (var group in this)
				group.Points.Saved();
		}
	}

	public class TCIFacilityPointGroupsData : TCIRowData, ISortable
	{
		string _Name;
		bool _Multiselect;
		int _Order;

		public TCIFacilityPointGroupsData(Guid id)
		{
			ID = id;
			Points = new TCIFacilityPointsCollection(this);
		}

		public Guid ID { get; }
		public string Name { get => _Name; set => Set(ref _Name, value); }
		public bool Multiselect { get => _Multiselect; set => Set(ref _Multiselect, value); }
		public int Order { get => _Order; set => Set(ref _Order, value); }

		/// <summary>The points of the group.</summary>
		public TCIFacilityPointsCollection Points { get; }

		public TCIFacilityPointsData AddNew()
		{
			return Points.AddNew();
		}

		public void Delete(TCIFacilityPointsData point)
		{
			Points.Delete(point);
		}

		internal override string ToSql_Delete()
		{
			// The points are deleted before their group row within the same batch.
			return $"Delete dbo.Points where pGroup = {LandscapeDBDataContext.ToSql(ID)};\r\nDelete dbo.PointGroups where pgID = {LandscapeDBDataContext.ToSql(ID)};";
		}

		internal override string ToSql_UpdateOrInsert()
		{
			// The group upsert comes before its points' SQL, so the group row exists when its
			// points are written.
			return $"Exec Upsert_PointGroups {LandscapeDBDataContext.ToSql(ID)}, {LandscapeDBDataContext.ToSql(Name)}, {LandscapeDBDataContext.ToSql(Multiselect)}, {LandscapeDBDataContext.ToSql(Order)};\r\n"
				+ Points.ToSql();
		}
	}

	public class TCIFacilityPointsCollection : TCIRowsManager<TCIFacilityPointsData>
	{
		/// <summary>
		/// The owning group, whose ID new points take as their group ID.
		/// </summary>
		readonly TCIFacilityPointGroupsData _group;

		internal TCIFacilityPointsCollection(TCIFacilityPointGroupsData group)
		{
			_group = group;
		}

		internal void Load(TCIFacilityPointsData point)
		{
			AddLoaded(point);
		}

		protected override TCIFacilityPointsData CreateRow()
		{
			// A new point gets a fresh ID and the owner's group ID, so it is saved under that
			// group.
			return new TCIFacilityPointsData(Guid.NewGuid(), _group.ID) { Name = "New Point" };
		}
	}

	public class TCIFacilityPointsData : TCIRowData, ISortable
	{
		string _Name;
		double _InternalPoints;
		double _OfficialPoints;
		string _Per;
		string _Notes;
		int _Order;

		public TCIFacilityPointsData(Guid id, Guid groupID)
		{
			ID = id;
			GroupID = groupID;
		}

		public Guid ID { get; }
		public Guid GroupID { get; }
		public string Name { get => _Name; set => Set(ref _Name, value); }
		public double InternalPoints { get => _InternalPoints; set => Set(ref _InternalPoints, value); }
		public double OfficialPoints { get => _OfficialPoints; set => Set(ref _OfficialPoints, value); }
		public string Per { get => _Per; set => Set(ref _Per, value); }
		public string Notes { get => _Notes; set => Set(ref _Notes, value); }
		public int Order { get => _Order; set => Set(ref _Order, value); }

		internal override string ToSql_Delete()
		{
			return $"Delete dbo.Points where pID = {LandscapeDBDataContext.ToSql(ID)};";
		}

		internal override string ToSql_UpdateOrInsert()
		{
			return $"Exec Upsert_Points {LandscapeDBDataContext.ToSql(ID)}, {LandscapeDBDataContext.ToSql(GroupID)}, {LandscapeDBDataContext.ToSql(Name)}, {LandscapeDBDataContext.ToSql(InternalPoints)}, {LandscapeDBDataContext.ToSql(OfficialPoints)}, {LandscapeDBDataContext.ToSql(Per)}, {LandscapeDBDataContext.ToSql(Notes)}, {LandscapeDBDataContext.ToSql(Order)};";
		}
	}
}
