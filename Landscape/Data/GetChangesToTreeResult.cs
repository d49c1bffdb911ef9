/*
 * Describes one row of a change listing that LINQ to SQL fills through the ColumnAttribute
 * mappings: a timestamp, a one-character action code, a table name, one or two row identifiers and
 * a user name. The class only carries data. Each setter stores a differing value and raises no
 * notification, so nothing can observe edits made to these objects after they are read.
 */
namespace Landscape.Data
{
	using System.Data;
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System;
	using Landscape.Helper;

	public class GetChangesToTreeResult
	{
		
		private System.DateTime __ts;
		
		private char _action;
		
		private string _tableName;
		
		private System.Guid _dataID;
		
		private System.Nullable<System.Guid> _data2ID;
		
		private string _userName;
		
		public GetChangesToTreeResult()
		{
		}
		
		/// <summary>
		/// Storage names the private field __ts, while Name maps the property to the column _ts,
		/// written in brackets as a quoted SQL identifier. Renaming either side without the other
		/// breaks the mapping.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="__ts", Name="[_ts]", DbType="DateTime NOT NULL", CanBeNull=false)]
		public System.DateTime _ts
		{
			get
			{
				return this.__ts;
			}
			set
			{
				if ((this.__ts != value))
				{
					this.__ts = value;
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_action", DbType="Char(1) NOT NULL", CanBeNull=false)]
		public char action
		{
			get
			{
				return this._action;
			}
			set
			{
				if ((this._action != value))
				{
					this._action = value;
				}
			}
		}
		
		/// <summary>
		/// VarChar(47) is non-Unicode and limited to 47 characters, unlike the NVarChar(64)
		/// userName column below.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_tableName", DbType="VarChar(47) NOT NULL", CanBeNull=false)]
		public string tableName
		{
			get
			{
				return this._tableName;
			}
			set
			{
				if ((this._tableName != value))
				{
					this._tableName = value;
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_dataID", DbType="UniqueIdentifier NOT NULL", CanBeNull=false)]
		public System.Guid dataID
		{
			get
			{
				return this._dataID;
			}
			set
			{
				if ((this._dataID != value))
				{
					this._dataID = value;
				}
			}
		}
		
		/// <summary>
		/// This is the only nullable column in the row, so a row may carry just dataID and leave
		/// data2ID null.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_data2ID", DbType="UniqueIdentifier")]
		public System.Nullable<System.Guid> data2ID
		{
			get
			{
				return this._data2ID;
			}
			set
			{
				if ((this._data2ID != value))
				{
					this._data2ID = value;
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_userName", DbType="NVarChar(64) NOT NULL", CanBeNull=false)]
		public string userName
		{
			get
			{
				return this._userName;
			}
			set
			{
				if ((this._userName != value))
				{
					this._userName = value;
				}
			}
		}
	}
}
