/*
 * Carries one user row as LINQ to SQL returns it: an identity number and a GUID, name and log-on
 * name, a binary password column, a status code, a security identifier, an address, a language,
 * two byte-sized settings and a machine name. Each property is mapped by ColumnAttribute to its
 * private field. The setters only store a differing value and raise no notifications, so the
 * object is a plain data holder with no tracking.
 */
namespace Landscape.Data
{
	using System.Data;
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System;
	using Landscape.Helper;

	public class GetUserResult
	{
		
		private int _Identity_;
		
		private System.Guid _uID;
		
		private string _uName;
		
		private string _uLogOnName;
		
		private System.Data.Linq.Binary _uPassword;
		
		private char _uStatus;
		
		private string _uWinSecurityId;
		
		private System.Nullable<System.Guid> _uAddressID;
		
		private string _uLanguage;
		
		private byte _uUnitArea;
		
		private byte _uSiteArea;
		
		private string _uMachineName;
		
		public GetUserResult()
		{
		}
		
		/// <summary>
		/// Identity_ is a separate integer column next to the GUID uID. Both are NOT NULL and are
		/// held in non-nullable types.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Identity_", DbType="Int NOT NULL", CanBeNull=false)]
		public int Identity_
		{
			get
			{
				return this._Identity_;
			}
			set
			{
				if ((this._Identity_ != value))
				{
					this._Identity_ = value;
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_uID", DbType="UniqueIdentifier NOT NULL", CanBeNull=false)]
		public System.Guid uID
		{
			get
			{
				return this._uID;
			}
			set
			{
				if ((this._uID != value))
				{
					this._uID = value;
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_uName", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string uName
		{
			get
			{
				return this._uName;
			}
			set
			{
				if ((this._uName != value))
				{
					this._uName = value;
				}
			}
		}
		
		/// <summary>
		/// Unlike uName, the log-on name column allows NULL, so callers must expect a null string
		/// here.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_uLogOnName", DbType="NVarChar(50)")]
		public string uLogOnName
		{
			get
			{
				return this._uLogOnName;
			}
			set
			{
				if ((this._uLogOnName != value))
				{
					this._uLogOnName = value;
				}
			}
		}
		
		/// <summary>
		/// Binary(16) is a fixed 16-byte column held as System.Data.Linq.Binary. It allows NULL,
		/// and the setter's != uses Binary's equality operator, which compares the wrapped bytes
		/// rather than the references.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_uPassword", DbType="Binary(16)")]
		public System.Data.Linq.Binary uPassword
		{
			get
			{
				return this._uPassword;
			}
			set
			{
				if ((this._uPassword != value))
				{
					this._uPassword = value;
				}
			}
		}
		
		/// <summary>
		/// A single NOT NULL character, so it is held in a non-nullable char rather than a string.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_uStatus", DbType="Char(1) NOT NULL", CanBeNull=false)]
		public char uStatus
		{
			get
			{
				return this._uStatus;
			}
			set
			{
				if ((this._uStatus != value))
				{
					this._uStatus = value;
				}
			}
		}
		
		/// <summary>
		/// The security identifier and the address below are both optional columns, so each can
		/// come back null independently of the other.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_uWinSecurityId", DbType="NVarChar(64)")]
		public string uWinSecurityId
		{
			get
			{
				return this._uWinSecurityId;
			}
			set
			{
				if ((this._uWinSecurityId != value))
				{
					this._uWinSecurityId = value;
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_uAddressID", DbType="UniqueIdentifier")]
		public System.Nullable<System.Guid> uAddressID
		{
			get
			{
				return this._uAddressID;
			}
			set
			{
				if ((this._uAddressID != value))
				{
					this._uAddressID = value;
				}
			}
		}
		
		/// <summary>
		/// Char(5) is fixed length, so SQL Server pads shorter values with trailing spaces. For
		/// example, a three-character value comes back with two spaces appended, and comparisons
		/// against the unpadded text will not match.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_uLanguage", DbType="Char(5)")]
		public string uLanguage
		{
			get
			{
				return this._uLanguage;
			}
			set
			{
				if ((this._uLanguage != value))
				{
					this._uLanguage = value;
				}
			}
		}
		
		/// <summary>
		/// TinyInt maps to byte, so uUnitArea and the following uSiteArea range from 0 to 255 and
		/// can never be null.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_uUnitArea", DbType="TinyInt NOT NULL", CanBeNull=false)]
		public byte uUnitArea
		{
			get
			{
				return this._uUnitArea;
			}
			set
			{
				if ((this._uUnitArea != value))
				{
					this._uUnitArea = value;
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_uSiteArea", DbType="TinyInt NOT NULL", CanBeNull=false)]
		public byte uSiteArea
		{
			get
			{
				return this._uSiteArea;
			}
			set
			{
				if ((this._uSiteArea != value))
				{
					this._uSiteArea = value;
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_uMachineName", DbType="NVarChar(50)")]
		public string uMachineName
		{
			get
			{
				return this._uMachineName;
			}
			set
			{
				if ((this._uMachineName != value))
				{
					this._uMachineName = value;
				}
			}
		}
	}
}
