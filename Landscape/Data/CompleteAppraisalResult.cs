/*
 * Holds one result column, vwAppraisalID, which LINQ to SQL fills through the ColumnAttribute
 * mapping. The setter only stores a value that differs and raises no change notification.
 */
namespace Landscape.Data
{
	using System.Data;
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System;
	using Landscape.Helper;

	public class CompleteAppraisalResult
	{
		
		private System.Guid _vwAppraisalID;
		
		public CompleteAppraisalResult()
		{
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_vwAppraisalID", DbType="UniqueIdentifier NOT NULL", CanBeNull=false)]
		public System.Guid vwAppraisalID
		{
			get
			{
				return this._vwAppraisalID;
			}
			set
			{
				if ((this._vwAppraisalID != value))
				{
					this._vwAppraisalID = value;
				}
			}
		}
	}
}
