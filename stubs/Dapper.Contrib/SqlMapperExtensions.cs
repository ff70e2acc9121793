/*
 * Stand-in for the Dapper.Contrib package, which no registry here serves. It holds only what the
 * project calls: [Computed] to keep a property out of the table, and Insert and Update extension
 * methods that write an object to the table named after its type plus "s" (Game to games), keyed
 * on its Id property, through Dapper.
 */
using System;
using System.Data;
using System.Linq;
using System.Reflection;

namespace Dapper.Contrib.Extensions
{
    [AttributeUsage(AttributeTargets.Property)]
    public class ComputedAttribute : Attribute
    {
    }

    public static class SqlMapperExtensions
    {
        private static string[] Columns(Type type)
        {
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.CanWrite && p.Name != "Id" && p.GetCustomAttribute<ComputedAttribute>() == null)
                .Select(p => p.Name).ToArray();
        }

        /// <summary>
        /// Inserts the row without its key, sets the key on the object and returns it.
        /// </summary>
        public static long Insert<T>(this IDbConnection connection, T entity) where T : class
        {
            string[] columns = Columns(typeof(T));
            string sql = $"INSERT INTO {typeof(T).Name}s ({string.Join(", ", columns)}) VALUES ({string.Join(", ", columns.Select(c => "@" + c))}); SELECT last_insert_rowid();";
            long id = connection.ExecuteScalar<long>(sql, entity);
            PropertyInfo key = typeof(T).GetProperty("Id");
            if (key != null && key.CanWrite) key.SetValue(entity, Convert.ChangeType(id, key.PropertyType));
            return id;
        }

        /// <summary>
        /// Writes every column of the row with the object's Id; true when a row changed.
        /// </summary>
        public static bool Update<T>(this IDbConnection connection, T entity) where T : class
        {
            string[] columns = Columns(typeof(T));
            string sql = $"UPDATE {typeof(T).Name}s SET {string.Join(", ", columns.Select(c => c + " = @" + c))} WHERE Id = @Id";
            return connection.Execute(sql, entity) > 0;
        }
    }
}
