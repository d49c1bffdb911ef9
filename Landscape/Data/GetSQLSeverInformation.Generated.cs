/*
 * Maps rows of dbo.GetSQLSeverInformation, seven strings describing a SQL Server and Windows
 * installation, for LINQ to SQL and renders a row as T-SQL text. Each property setter stores its
 * field and reports the change through OnChange, using the same number as its PropID attribute,
 * but only when the value differs. The Script methods append Delete, Exec Upsert or Update
 * statements to a caller's StringBuilder, with every value formatted by
 * LandscapeDBDataContext.ToSql. Insert and update first let OverrideScriptInsert or
 * OverrideScriptUpdate take over. Update copies all seven values from another instance through the
 * setters, so each changed one is reported.
 */
using Landscape.Data;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Text;
using Landscape.Helper.ThreadedCollections.old;
using Landscape;


namespace Landscape.Data
{
	[Table(Name = "dbo.GetSQLSeverInformation")]
	public partial class GetSQLSeverInformation : LightBindingDataSource, IDeletable, 
		IScriptUpdate
	{
		#region internal fields


		private string _SQL_SERVER_MAJOR_VERSION;
		private string _SQL_SERVER_VERSION;
		private string _SQL_SERVER_PLATFORM;
		private string _SQL_SERVER_EDITION;
		private string _WINDOWS_VERSION;
		private string _WINDOWS_BUILD;
		private string _WINDOWS_SERVICE_PACK;

		#endregion
		#region Script updates


		public void ScriptDelete(StringBuilder output)
		{
			output.AppendFormat(@"
Delete	dbo.GetSQLSeverInformation 
where	");
		}

		public void ScriptInsert(StringBuilder output)
		{
			// When OverrideScriptInsert returns true, nothing else is appended, so the override's
			// output stands in place of the generated Exec line.
			if (OverrideScriptInsert(output))
				return;
				
			// Dropping the four-character prefix "dbo." turns dbo.GetSQLSeverInformation into
			// GetSQLSeverInformation. The call then reads Exec Upsert_GetSQLSeverInformation
			// followed by the seven values in column order.
			string insertProcedureNameEnding = "dbo.GetSQLSeverInformation".Substring(4);
			output.AppendFormat(@"
	Exec Upsert_{0} {1}, {2}, {3}, {4}, {5}, {6}, {7}", 
				insertProcedureNameEnding, LandscapeDBDataContext.ToSql(SQL_SERVER_MAJOR_VERSION), 
					LandscapeDBDataContext.ToSql(SQL_SERVER_VERSION), LandscapeDBDataContext.ToSql(SQL_SERVER_PLATFORM), 
					LandscapeDBDataContext.ToSql(SQL_SERVER_EDITION), LandscapeDBDataContext.ToSql(WINDOWS_VERSION), 
					LandscapeDBDataContext.ToSql(WINDOWS_BUILD), LandscapeDBDataContext.ToSql(WINDOWS_SERVICE_PACK));
		}

		public void ScriptUpdate(StringBuilder output)
		{
			if (OverrideScriptUpdate(output))
				return;
				
			// Placeholders 0 to 6 follow the same column order as the insert arguments, since no
			// procedure name occupies slot 0 here.
			output.AppendFormat(@"
Update	dbo.GetSQLSeverInformation
	set		SQL_SERVER_MAJOR_VERSION = {0}, SQL_SERVER_VERSION = {1}, SQL_SERVER_PLATFORM = {2}, SQL_SERVER_EDITION = {3}, WINDOWS_VERSION = {4}, WINDOWS_BUILD = {5}, WINDOWS_SERVICE_PACK = {6}
	where	", 
					LandscapeDBDataContext.ToSql(SQL_SERVER_MAJOR_VERSION), LandscapeDBDataContext.ToSql(SQL_SERVER_VERSION), 
					LandscapeDBDataContext.ToSql(SQL_SERVER_PLATFORM), LandscapeDBDataContext.ToSql(SQL_SERVER_EDITION), 
						LandscapeDBDataContext.ToSql(WINDOWS_VERSION), LandscapeDBDataContext.ToSql(WINDOWS_BUILD), LandscapeDBDataContext.ToSql(WINDOWS_SERVICE_PACK));
		}
		#endregion

		public void DeleteOnSubmit(LandscapeDBDataContext context)
		{
			// References are handled first, then this row is queued for deletion on the context's
			// next submit.
			DeleteReferences(context);
			context.DeleteOnSubmit(this);
		}
		
		public override void Update(LightBindingDataSource other)
		{

			// The cast throws InvalidCastException when other is another type. Assigning through
			// the properties rather than the fields raises OnChange for each value that differs.
			var source = (GetSQLSeverInformation)other;
			SQL_SERVER_MAJOR_VERSION = source.SQL_SERVER_MAJOR_VERSION;
			SQL_SERVER_VERSION = source.SQL_SERVER_VERSION;
			SQL_SERVER_PLATFORM = source.SQL_SERVER_PLATFORM;
			SQL_SERVER_EDITION = source.SQL_SERVER_EDITION;
			WINDOWS_VERSION = source.WINDOWS_VERSION;
			WINDOWS_BUILD = source.WINDOWS_BUILD;
			WINDOWS_SERVICE_PACK = source.WINDOWS_SERVICE_PACK;

		}


		#region Constructors

		public GetSQLSeverInformation() : this(true)
        {

		}

		public GetSQLSeverInformation(bool subscribeToChanges)
            : base()
		{	


		}

		public override void Dispose()
		{
			base.Dispose();
		}

		#endregion Constructors

		[PropID(261)]
		[Column(Storage="_SQL_SERVER_MAJOR_VERSION", DbType="VarChar(40)")]
		public string SQL_SERVER_MAJOR_VERSION
		{
			get { return _SQL_SERVER_MAJOR_VERSION; }
			set
			{
				// String != compares content, so assigning an equal string raises no change. The
				// number passed to OnChange matches the PropID above it, as in each property
				// below.
				if (_SQL_SERVER_MAJOR_VERSION != value)
				{
					_SQL_SERVER_MAJOR_VERSION = value;
					OnChange(261, value);
				}
			}
		}

		[PropID(262)]
		[Column(Storage="_SQL_SERVER_VERSION", DbType="VarChar(20)")]
		public string SQL_SERVER_VERSION
		{
			get { return _SQL_SERVER_VERSION; }
			set
			{
				if (_SQL_SERVER_VERSION != value)
				{
					_SQL_SERVER_VERSION = value;
					OnChange(262, value);
				}
			}
		}

		[PropID(263)]
		[Column(Storage="_SQL_SERVER_PLATFORM", DbType="VarChar(20)")]
		public string SQL_SERVER_PLATFORM
		{
			get { return _SQL_SERVER_PLATFORM; }
			set
			{
				if (_SQL_SERVER_PLATFORM != value)
				{
					_SQL_SERVER_PLATFORM = value;
					OnChange(263, value);
				}
			}
		}

		[PropID(264)]
		[Column(Storage="_SQL_SERVER_EDITION", DbType="VarChar(30)")]
		public string SQL_SERVER_EDITION
		{
			get { return _SQL_SERVER_EDITION; }
			set
			{
				if (_SQL_SERVER_EDITION != value)
				{
					_SQL_SERVER_EDITION = value;
					OnChange(264, value);
				}
			}
		}

		[PropID(265)]
		[Column(Storage="_WINDOWS_VERSION", DbType="VarChar(20)")]
		public string WINDOWS_VERSION
		{
			get { return _WINDOWS_VERSION; }
			set
			{
				if (_WINDOWS_VERSION != value)
				{
					_WINDOWS_VERSION = value;
					OnChange(265, value);
				}
			}
		}

		[PropID(266)]
		[Column(Storage="_WINDOWS_BUILD", DbType="VarChar(20)")]
		public string WINDOWS_BUILD
		{
			get { return _WINDOWS_BUILD; }
			set
			{
				if (_WINDOWS_BUILD != value)
				{
					_WINDOWS_BUILD = value;
					OnChange(266, value);
				}
			}
		}

		[PropID(267)]
		[Column(Storage="_WINDOWS_SERVICE_PACK", DbType="VarChar(30)")]
		public string WINDOWS_SERVICE_PACK
		{
			get { return _WINDOWS_SERVICE_PACK; }
			set
			{
				if (_WINDOWS_SERVICE_PACK != value)
				{
					_WINDOWS_SERVICE_PACK = value;
					// The ids 261 to 267 run consecutively across the seven properties, and
					// XmlData continues with 268.
					OnChange(267, value);
				}
			}
		}

	}
}
