/*
 * DBHelperBase over MySqlConnector, opening a new MySqlConnection from the connection string for
 * each call.
 */
using MySqlConnector;

namespace VelraTro.DataAccess
{
    [Database(DatabaseType.MySql)]
    public class MySqlHelper : DBHelperBase
    {
        public MySqlHelper(string connectionString)
            : base(() => new MySqlConnection(connectionString))
        {
        }
    }
}
