/*
 * Holds a single IDBHelper; the tests register one with a chosen helper.
 */
namespace VelraTro.DataAccess
{
    public interface IDataAccessContext
    {
        IDBHelper DB { get; }
    }
}
