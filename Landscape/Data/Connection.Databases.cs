using System;
using System.Data.SqlClient;
using System.Threading.Tasks;
using DRABETRO.BL.Core;

namespace Landscape.Data
{
	public static partial class Connection
	{
		/// <summary>
		/// The databases of a server that the login can open and that hold a ProVal LS database (a dbo.Globals table).
		/// The collection comes back at once and fills in the background, as the server answers; without a login of
		/// the session yet, Windows authentication asks.
		/// </summary>
		public static ThreadSafeBasicCollection<string> EnumerateDRABETRODatabasesOnServer(string server)
		{
			// Returned before it is filled, so callers see it grow. On failure the error is logged
			// and the collection stays as far as it got, possibly empty.
			var result = new ThreadSafeBasicCollection<string>();
			// Keeps the current login but points it at master. Without a current connection string
			// it starts from an empty one.
			var connection = new fcSqlConnectionString(CurrentConnectionString?.ConnectionString ?? "") { Server = server, Database = "master" };
			if (UseSSPI || string.IsNullOrEmpty(connection.UserName))
				connection.TrustedConnection = true;
			Task.Run(() =>
			{
				try
				{
					using (var sql = new SqlConnection(connection.ConnectionString))
					using (var command = new SqlCommand(@"
Select	name
from	sys.databases
where	HAS_DBACCESS(name) = 1
	and	OBJECT_ID(QUOTENAME(name) + '.dbo.Globals') is not null
order by name", sql))
					{
						sql.Open();
						using (var reader = command.ExecuteReader())
							while (reader.Read())
								result.Add(reader.GetString(0));
					}
				}
				catch (Exception e)
				{
					Converter.WriteToLog(e);
				}
			});
			return result;
		}
	}
}
