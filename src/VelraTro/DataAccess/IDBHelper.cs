/*
 * Contract for DBHelperBase's operations: table naming, raw SQL execution, and key-based get,
 * insert, update and delete of entities.
 */
using VelraTro.Model;

namespace VelraTro.DataAccess
{
    public interface IDBHelper
    {
        string GetTableName<T>();

        int Execute(string sql, object param);

        TResult Get<TKey, T, TResult>(TKey key);

        void Insert<TKey, T>(T entity) where T : IDataEntity<TKey>;

        void Update<T>(T entity);

        void Delete<T>(object key);
    }
}
