/*
 * Holds a region identifier and a date for one result row, each mapped by ColumnAttribute for LINQ
 * to SQL. The setters store only differing values and raise no notifications.
 */
namespace Landscape.Data
{
	using System.Data;
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System;
	using Landscape.Helper;

	public class VatRatePivotResult
	{
		
		private System.Guid _rvrRegionID;
		
		private System.DateTime _rvrDate;
		
		public VatRatePivotResult()
		{
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_rvrRegionID", DbType="UniqueIdentifier NOT NULL", CanBeNull=false)]
		public System.Guid rvrRegionID
		{
			get
			{
				return this._rvrRegionID;
			}
			set
			{
				if ((this._rvrRegionID != value))
				{
					this._rvrRegionID = value;
				}
			}
		}
		
		/// <summary>
		/// SmallDateTime keeps only minute precision, so a value read into rvrDate has its seconds
		/// at zero.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_rvrDate", DbType="SmallDateTime NOT NULL", CanBeNull=false)]
		public System.DateTime rvrDate
		{
			get
			{
				return this._rvrDate;
			}
			set
			{
				if ((this._rvrDate != value))
				{
					this._rvrDate = value;
				}
			}
		}
	}
}
