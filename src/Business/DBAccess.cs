/*
 * Keeps one PostgreSQL connection. The first Command opens it from the DBServer, DBName, DBUser
 * and DBPassword settings, and every later command shares it, as does every object made through
 * Create. Query and Execute both go through Command. Dispose closes and clears the connection,
 * after which the next Command opens a fresh one.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Npgsql;
using JALVINO.Mall.Service.Model;

namespace JALVINO.Mall.Service.Business
{
    /// <summary>
    /// 数据库访问（PostgreSQL）：首次使用时打开连接，Dispose 关闭后仍可再次使用
    /// </summary>
    public class DBAccess : IDisposable
    {
        private NpgsqlConnection _connection;

        /// <summary>
        /// 创建使用本连接的业务对象
        /// </summary>
        public T Create<T>()
        {
            // T must have a public constructor taking a DBAccess, as LotteryV3Biz and PosBiz do;
            // otherwise Activator throws MissingMethodException.
            return (T)Activator.CreateInstance(typeof(T), this);
        }

        /// <summary>
        /// 创建命令，参数依次为 @p0、@p1 …
        /// </summary>
        public NpgsqlCommand Command(string sql, params object[] values)
        {
            if (_connection == null)
            {
                var builder = new NpgsqlConnectionStringBuilder();
                builder.Host = MSConfig.Settings["DBServer"];
                builder.Database = MSConfig.Settings["DBName"];
                builder.Username = MSConfig.Settings["DBUser"];
                builder.Password = MSConfig.Settings["DBPassword"];
                _connection = new NpgsqlConnection(builder.ConnectionString);
                _connection.Open();
            }
            var command = new NpgsqlCommand(sql, _connection);
            for (int i = 0; i < values.Length; i++)
            {
                // Values bind by position: Command(sql, "A", null) sets @p0 to A and @p1 to SQL
                // NULL through DBNull.Value.
                command.Parameters.AddWithValue("p" + i, values[i] ?? DBNull.Value);
            }
            return command;
        }

        /// <summary>
        /// 查询，每列赋给同名属性（不分大小写）
        /// </summary>
        public List<T> Query<T>(string sql, params object[] values) where T : new()
        {
            var list = new List<T>();
            using (var command = Command(sql, values))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    var item = new T();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        // Matching ignores case, so a column named flow_no needs an alias like
                        // flowno to reach FlowNo; unmatched columns are skipped and NULLs leave
                        // the property's default.
                        var property = typeof(T).GetProperty(reader.GetName(i), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                        if (property != null && !reader.IsDBNull(i))
                        {
                            // ChangeType lets a bigint value fill an int property; a value outside
                            // the int range throws OverflowException.
                            property.SetValue(item, Convert.ChangeType(reader.GetValue(i), property.PropertyType));
                        }
                    }
                    list.Add(item);
                }
            }
            return list;
        }

        /// <summary>
        /// 执行不返回结果的语句
        /// </summary>
        public int Execute(string sql, params object[] values)
        {
            using (var command = Command(sql, values))
            {
                return command.ExecuteNonQuery();
            }
        }

        public void Dispose()
        {
            if (_connection != null)
            {
                _connection.Dispose();
                _connection = null;
            }
        }
    }
}
