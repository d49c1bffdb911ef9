/*
 * Pairs an optional identifier with an integer permission value for one result row, mapped column
 * by column by LINQ to SQL. The setters only store values that differ.
 */
namespace Landscape.Data
{
	using System.Data;
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System;
	using Landscape.Helper;

	public class GetUserPermissionsResult
	{
		
		private System.Nullable<System.Guid> _whatID;
		
		private int _permission;
		
		public GetUserPermissionsResult()
		{
		}
		
		/// <summary>
		/// Nullable because the column allows NULL, so a row can carry a permission value without
		/// any whatID.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_whatID", DbType="UniqueIdentifier")]
		public System.Nullable<System.Guid> whatID
		{
			get
			{
				return this._whatID;
			}
			set
			{
				if ((this._whatID != value))
				{
					this._whatID = value;
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_permission", DbType="Int NOT NULL", CanBeNull=false)]
		public int permission
		{
			get
			{
				return this._permission;
			}
			set
			{
				if ((this._permission != value))
				{
					this._permission = value;
				}
			}
		}
	}
}
