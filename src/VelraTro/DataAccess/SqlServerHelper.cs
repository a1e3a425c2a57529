/*
 * DBHelperBase over Microsoft.Data.SqlClient, creating a new SqlConnection from the connection
 * string for each call.
 */
using Microsoft.Data.SqlClient;

namespace VelraTro.DataAccess
{
    [Database(DatabaseType.SqlServer)]
    public class SqlServerHelper : DBHelperBase
    {
        public SqlServerHelper(string connectionString)
            : base(() => new SqlConnection(connectionString))
        {
        }
    }
}
