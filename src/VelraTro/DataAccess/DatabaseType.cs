/*
 * Database engines the helper factory and the [Database] attribute choose between.
 */
namespace VelraTro.DataAccess
{
    public enum DatabaseType
    {
        SqlServer,
        MySql
    }
}
