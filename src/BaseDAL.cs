/*
 * Static helpers that every DAL class uses to run SQL. Each call without a context builds a new
 * FoundationsContext from the connection string, turns the parameter dictionary into
 * SqlParameters, and either hands the SQL to SqlQuery<T> to read results or runs a DbCommand for
 * statements that return none. The overloads taking a context let a caller run several statements
 * on one context it owns and disposes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EntityFrameworkCore.RawSQLExtensions.SqlQuery;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using ValtaTo.Utilities;

namespace ValtaTo.DataLayer
{
    /// <summary>
    /// Base of every DAL class: runs SQL on the Foundations database through FoundationsContext, with
    /// the values passed as parameters (each dictionary key feeds the @ placeholder of the same name).
    /// </summary>
    public class BaseDAL
    {
        /// <summary>
        /// Seconds, as for any ADO.NET CommandTimeout. Every method uses it unless the caller
        /// passes another value.
        /// </summary>
        public const int DefaultCommandTimeout = 30;

        public static string ConnectionString
        {
            get
            {
                // Resolved on every read in two steps: the node app setting gives a
                // connection-string name, and that name is looked up as a connection string.
                return Helper.GetAppConfig().GetConnectionString(Helper.GetNodeConfigurationAppSetting(Helper.AppSetting.FoundationsDatabaseConnectionString));
            }
        }

        public static FoundationsContext GetContext()
        {
            // Returns a new context on each call; the caller owns it, and this file's callers
            // dispose it with using.
            return new FoundationsContext(ConnectionString);
        }

        private static SqlParameter[] ToSqlParameters(Dictionary<string, object> parameters)
        {
            if (parameters == null)
            {
                // A null dictionary gives no parameters, so the SQL must then have no @
                // placeholders.
                return new SqlParameter[0];
            }
            // Keys with or without a leading @ map to the same name, so "Id" and "@Id" both become
            // "@Id". A null value is sent as DBNull.Value, so SQL sees NULL.
            return parameters.Select(p => new SqlParameter("@" + p.Key.TrimStart('@'), p.Value ?? DBNull.Value)).ToArray();
        }

        private static ISqlQuery<T> SqlQuery<T>(FoundationsContext context, string query, Dictionary<string, object> parameters, int commandTimeout)
        {
            return new SqlQuery<T>(context, query, ToSqlParameters(parameters), commandTimeout);
        }

        #region Query

        public static List<T> Query<T>(string query, Dictionary<string, object> parameters = null, int commandTimeout = DefaultCommandTimeout)
        {
            using (FoundationsContext context = GetContext())
            {
                return Query<T>(context, query, parameters, commandTimeout);
            }
        }

        public static List<T> Query<T>(FoundationsContext context, string query, Dictionary<string, object> parameters = null, int commandTimeout = DefaultCommandTimeout)
        {
            // The outer ToList copies SqlQuery's IList into a List<T>.
            return SqlQuery<T>(context, query, parameters, commandTimeout).ToList().ToList();
        }

        public static DataSet Query(string query, Dictionary<string, object> parameters = null, int commandTimeout = DefaultCommandTimeout)
        {
            using (FoundationsContext context = GetContext())
            {
                // Each result set of the batch becomes one table of the DataSet.
                return SqlQuery<object>(context, query, parameters, commandTimeout).toDataSet();
            }
        }

        #endregion

        #region Execute

        public static int Execute(string query, Dictionary<string, object> parameters = null, int commandTimeout = DefaultCommandTimeout)
        {
            using (FoundationsContext context = GetContext())
            {
                // Runs on the context's own connection rather than through SqlQuery. It returns
                // ExecuteNonQuery's affected-row count, which is -1 for statements such as CREATE
                // TABLE.
                var connection = context.Database.GetDbConnection();
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = query;
                    command.CommandTimeout = commandTimeout;
                    command.Parameters.AddRange(ToSqlParameters(parameters));
                    return command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Runs the statement, then SCOPE_IDENTITY() in the same batch, and returns the first value that
        /// the batch selects: the new row's id, or what the statement itself selects first.
        /// </summary>
        public static int ExecuteAndReturnIdentity(string query, Dictionary<string, object> parameters = null, int commandTimeout = DefaultCommandTimeout)
        {
            using (FoundationsContext context = GetContext())
            {
                return ExecuteAndReturnIdentity(context, query, parameters, commandTimeout);
            }
        }

        public static int ExecuteAndReturnIdentity(FoundationsContext context, string query, Dictionary<string, object> parameters = null, int commandTimeout = DefaultCommandTimeout)
        {
            // Joined with ";\n" so SCOPE_IDENTITY runs in the same batch and scope as the
            // statement. Results with no columns are skipped, so the first result that selects
            // anything wins. Rows[0] throws if that result has no rows.
            string sql = query + ";\n" + HelperDAL.ScopeIdentitySql;
            return Helper.ConvertToInt(SqlQuery<object>(context, sql, parameters, commandTimeout).toDataSet().Tables.Cast<DataTable>()
                .First(t => t.Columns.Count > 0).Rows[0][0]);
        }

        #endregion

        #region Stored procedures

        /// <summary>
        /// Calls the stored procedure with the given parameters; each result set comes back as "item0", "item1", ...
        /// </summary>
        public static StoredProcResults RunStoredProcedure(string procedureName, Dictionary<string, object> parameters = null, int commandTimeout = DefaultCommandTimeout)
        {
            // Keys "UserId" and "@Mode" for procedure usp_X give "EXEC usp_X @UserId = @UserId,
            // @Mode = @Mode". With no parameters the text ends after the procedure name and a
            // space.
            string sql = "EXEC " + procedureName + " " + string.Join(", ", (parameters ?? new Dictionary<string, object>()).Keys.Select(k => "@" + k.TrimStart('@') + " = @" + k.TrimStart('@')));
            using (FoundationsContext context = GetContext())
            {
                return SqlQuery<object>(context, sql, parameters, commandTimeout).toStoredProcResults();
            }
        }

        #endregion
    }
}
