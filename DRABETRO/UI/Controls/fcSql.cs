using System.Data;
using System.Data.SqlClient;

namespace DRABETRO.UI.Controls {
    /// <summary>
    /// A connection string that runs a query: the rows that an SQL statement returns.
    /// </summary>
    public class fcSql : fcSqlConnectionString {
        public fcSql(string connectionString)
            : base(connectionString) {
        }

        /// <summary>
        /// Fill opens and closes the connection itself. The rows belong to a detached table and
        /// stay usable after the connection is disposed.
        /// </summary>
        public DataRowCollection GetRows(string sql) {
            var table = new DataTable();
            using (var connection = new SqlConnection(ConnectionString))
            using (var adapter = new SqlDataAdapter(sql, connection)) {
                adapter.Fill(table);
            }
            return table.Rows;
        }
    }
}
