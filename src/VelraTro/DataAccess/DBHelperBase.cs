/*
 * Builds SQL for an entity type by reflection and runs it through Dapper. Each call opens a new
 * connection from the factory and disposes of it afterwards. Property names serve as both column
 * and parameter names, so Insert and Update bind their values straight from the entity object.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data;
using System.Linq;
using System.Reflection;
using Dapper;
using VelraTro.Model;

namespace VelraTro.DataAccess
{
    /// <summary>
    /// Maps an entity to its [Table], its [Key] and its public read-write properties that are not
    /// [NotMapped]; every value goes in as a parameter.
    /// </summary>
    public abstract class DBHelperBase : IDBHelper
    {
        private readonly Func<IDbConnection> _connect;

        protected DBHelperBase(Func<IDbConnection> connect)
            => _connect = connect;

        /// <summary>
        /// A type without [Table] throws here, because the attribute lookup returns null.
        /// </summary>
        public string GetTableName<T>()
            => typeof(T).GetCustomAttribute<TableAttribute>().Name;

        public int Execute(string sql, object param)
        {
            using (var connection = _connect())
                return connection.Execute(sql, param);
        }

        public TResult Get<TKey, T, TResult>(TKey key)
        {
            using (var connection = _connect())
                return connection.QueryFirstOrDefault<TResult>($"SELECT * FROM {GetTableName<T>()} WHERE {KeyName<T>()}=@key", new { key });
        }

        public void Insert<TKey, T>(T entity) where T : IDataEntity<TKey>
        {
            var columns = Columns<T>();
            // For example, properties Id and Name give INSERT INTO t (Id,Name) VALUES (@Id,@Name);
            // a read-write key property is inserted too.
            Execute($"INSERT INTO {GetTableName<T>()} ({string.Join(",", columns)}) VALUES (@{string.Join(",@", columns)})", entity);
        }

        public void Update<T>(T entity)
            => Execute($"UPDATE {GetTableName<T>()} SET {string.Join(",", Columns<T>().Select(c => $"{c}=@{c}"))} WHERE {KeyName<T>()}=@{KeyName<T>()}", entity);

        public void Delete<T>(object key)
            => Execute($"DELETE FROM {GetTableName<T>()} WHERE {KeyName<T>()}=@key", new { key });

        private static string[] Columns<T>()
            => typeof(T).GetProperties()
                .Where(p => p.CanRead && p.CanWrite && p.GetCustomAttribute<NotMappedAttribute>() == null)
                .Select(p => p.Name).ToArray();

        private static string KeyName<T>()
            => typeof(T).GetProperties().First(p => p.GetCustomAttribute<KeyAttribute>() != null).Name;
    }
}
