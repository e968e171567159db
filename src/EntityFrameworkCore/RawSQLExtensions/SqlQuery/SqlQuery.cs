/*
 * Runs one raw SQL command on a DbContext's connection and turns the reader into a typed list, a
 * DataSet, a DataTable or named result sets. Every reading method goes through Run. Run opens the
 * connection only when it is closed and closes it only when it opened it, so a connection the
 * caller already opened stays open. Parameters are stored once and cloned for each run, so one
 * instance can execute repeatedly. The async methods run the synchronous ones on the thread pool.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;

namespace EntityFrameworkCore.RawSQLExtensions.SqlQuery
{
    /// <summary>
    /// Runs one raw SQL command on the context's connection. A simple type (int, string, DateTime, ...)
    /// takes the first column; any other type is filled member by member from the columns of the same name.
    /// </summary>
    public class SqlQuery<T> : ISqlQuery<T>
    {
        private readonly DbContext context;
        private readonly string sql;
        private readonly SqlParameter[] parameters;
        private readonly int commandTimeout;

        public SqlQuery(DbContext context, string sql, SqlParameter[] parameters, int commandTimeout = 30)
        {
            this.context = context;
            this.sql = sql;
            // A null array becomes empty so Run can always Select over it.
            this.parameters = parameters ?? new SqlParameter[0];
            this.commandTimeout = commandTimeout;
        }

        public int getCommandTimeOut()
        {
            return commandTimeout;
        }

        private TResult Run<TResult>(Func<DbDataReader, TResult> read)
        {
            DbConnection connection = context.Database.GetDbConnection();
            // Records whether this call did the opening, so the finally block below leaves a
            // caller's open connection untouched.
            bool opened = connection.State != ConnectionState.Open;
            if (opened)
            {
                connection.Open();
            }
            try
            {
                using DbCommand command = connection.CreateCommand();
                command.CommandText = sql;
                command.CommandTimeout = commandTimeout;
                // Clones are needed because a SqlParameter already held by one command's parameter
                // collection cannot be added to another.
                command.Parameters.AddRange(parameters.Select(p => ((ICloneable)p).Clone()).ToArray());
                using DbDataReader reader = command.ExecuteReader();
                // The reader is disposed once read returns, so each read delegate must copy out
                // everything it needs first.
                return read(reader);
            }
            finally
            {
                if (opened)
                {
                    connection.Close();
                }
            }
        }

        public IList<T> ToList()
        {
            return Run(reader =>
            {
                var list = new List<T>();
                // Built once from the first result's column names before the first Read, then
                // applied to every row.
                Func<DbDataReader, T> map = RowMapper(reader);
                while (reader.Read())
                {
                    list.Add(map(reader));
                }
                return list;
            });
        }

        private static Func<DbDataReader, T> RowMapper(DbDataReader reader)
        {
            // Nullable<T> is unwrapped first, so int? counts as a simple type. Simple types read
            // column 0 and ignore any other columns. An object target returns the raw column
            // value.
            Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(Guid) || type == typeof(object))
            {
                return r => (T)ConvertValue(r.IsDBNull(0) ? null : r.GetValue(0), typeof(T));
            }
            var members = new List<(int ordinal, MemberInfo member, Type memberType)>();
            for (int i = 0; i < reader.FieldCount; i++)
            {
                // Column names match public properties or fields ignoring case, with a property
                // preferred: column "userid" fills UserId. Read-only properties and columns with
                // no matching member are skipped. If two columns match one member, the later
                // column's value wins.
                MemberInfo member = (MemberInfo)type.GetProperty(reader.GetName(i), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase)
                    ?? type.GetField(reader.GetName(i), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (member is PropertyInfo property && property.CanWrite)
                {
                    members.Add((i, property, property.PropertyType));
                }
                else if (member is FieldInfo field)
                {
                    members.Add((i, field, field.FieldType));
                }
            }
            return r =>
            {
                // Needs a public parameterless constructor; members with no matching column keep
                // whatever that constructor set.
                T item = Activator.CreateInstance<T>();
                foreach (var (ordinal, member, memberType) in members)
                {
                    object value = ConvertValue(r.IsDBNull(ordinal) ? null : r.GetValue(ordinal), memberType);
                    if (member is PropertyInfo property)
                    {
                        property.SetValue(item, value);
                    }
                    else
                    {
                        ((FieldInfo)member).SetValue(item, value);
                    }
                }
                return item;
            };
        }

        /// <summary>
        /// Worked cases: NULL to int gives 0, NULL to int? gives null, and 3 to AutoTestStatus
        /// gives Failure. A string to bool gives true only for "1" or any-case "true", so "yes"
        /// gives false. A DateTime to string keeps milliseconds. Anything else goes to
        /// Convert.ChangeType, which throws on overflow or an unsupported pair.
        /// </summary>
        public static object ConvertValue(object value, Type target)
        {
            Type type = Nullable.GetUnderlyingType(target) ?? target;
            if (value == null)
            {
                return type.IsValueType && Nullable.GetUnderlyingType(target) == null ? Activator.CreateInstance(type) : null;
            }
            if (type.IsInstanceOfType(value))
            {
                return value;
            }
            if (type.IsEnum)
            {
                return value is string name ? Enum.Parse(type, name, true) : Enum.ToObject(type, Convert.ToInt64(value));
            }
            if (type == typeof(Guid))
            {
                return value is byte[] bytes ? new Guid(bytes) : Guid.Parse(value.ToString());
            }
            if (type == typeof(bool) && value is string text)
            {
                return text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase);
            }
            if (type == typeof(string))
            {
                return value is DateTime date ? date.ToString("yyyy-MM-dd HH:mm:ss.fff") : Convert.ToString(value);
            }
            return Convert.ChangeType(value, type);
        }

        public DataSet toDataSet()
        {
            return Run(reader =>
            {
                var dataSet = new DataSet();
                int index = 0;
                // DataTable.Load moves the reader to the next result set and closes it after the
                // last one, which ends this loop. Tables are named "Table", "Table1", "Table2" and
                // so on.
                while (!reader.IsClosed)
                {
                    var table = new DataTable(index == 0 ? "Table" : "Table" + index);
                    table.Load(reader);
                    dataSet.Tables.Add(table);
                    index++;
                }
                return dataSet;
            });
        }

        public ValtaTo.DataLayer.StoredProcResults toStoredProcResults()
        {
            // Read from the reader itself: a column without a name keeps its empty name, as the
            // data mapper tools expect; a repeated name gets a number, as in a DataTable.
            return Run(reader =>
            {
                var results = new ValtaTo.DataLayer.StoredProcResults();
                int index = 0;
                // A do/while records the first result set even when it has no rows, so a procedure
                // with one empty result still yields "item0".
                do
                {
                    var rows = new List<Dictionary<string, object>>();
                    while (reader.Read())
                    {
                        var row = new Dictionary<string, object>();
                        for (int c = 0; c < reader.FieldCount; c++)
                        {
                            string name = reader.GetName(c), key = name;
                            // Columns Id, Id, Id give keys Id, Id1 and Id2. DBNull is stored as
                            // null.
                            for (int n = 1; row.ContainsKey(key); n++) key = name + n;
                            row[key] = reader.IsDBNull(c) ? null : reader.GetValue(c);
                        }
                        rows.Add(row);
                    }
                    results["item" + index++] = rows;
                }
                while (reader.NextResult());
                return results;
            });
        }

        public DataTable ToDataTable()
        {
            DataSet dataSet = toDataSet();
            // A batch with no result sets gives an empty DataTable rather than null.
            return dataSet.Tables.Count > 0 ? dataSet.Tables[0] : new DataTable();
        }

        /// <summary>
        /// Each of these reads the whole result before choosing: First throws on no rows, and
        /// Single throws on more than one.
        /// </summary>
        public T First() { return ToList().First(); }
        public T FirstOrDefault() { return ToList().FirstOrDefault(); }
        public T Single() { return ToList().Single(); }
        public T SingleOrDefault() { return ToList().SingleOrDefault(); }
        public Task<IList<T>> ToListAsync() { return Task.Run(ToList); }
        public Task<T> FirstAsync() { return Task.Run(First); }
        public Task<T> FirstOrDefaultAsync() { return Task.Run(FirstOrDefault); }
        public Task<T> SingleAsync() { return Task.Run(Single); }
        public Task<T> SingleOrDefaultAsync() { return Task.Run(SingleOrDefault); }
        public Task<DataTable> ToDataTableAsync() { return Task.Run(ToDataTable); }
    }
}
