/*
 * Writes audit and activity records and reads audit records back, passing named parameter
 * dictionaries to the BaseDAL helpers. AddAudit stores one row and returns its new identity.
 * AddActivity splits activity entries into multi-row INSERT batches. CleanupActivityLogsTable
 * deletes old activity rows. GetAuditData builds a filtered SELECT whose clauses and parameters
 * are added under matching conditions.
 */
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ValtaTo.DataLayer
{
    public class AuditDAL : BaseDAL
    {
        public static void Initialize()
        {
            SchemaInitDAL.Initialize_AuditSchema();
        }
        public static int AddAudit(DTO_Audit audit)
        {
            int ret = 0;
            // The statement ends by selecting scope_identity() cast to INT, so the query itself
            // yields the Id of the row just inserted.
            string query = @"INSERT INTO Audit (UserId, SessionId, IPAddress, AuditedOn, AuditType, AuditMessage, fk_AutoTestRun) 
                            VALUES (@UserId, @SessionId, @IPAddress, @AuditedOn, @AuditType, @AuditMessage, @fk_AutoTestRun); SELECT CAST(scope_identity() AS INT)";

            // A null SessionId is sent as the text "null", not as a database NULL, and AuditType
            // is stored as its enum name.
            Dictionary<string, object?> sqlParams = new Dictionary<string, object?>
{
    { "UserId", audit.UserId },
    { "SessionId", audit.SessionId == null ? "null" : audit.SessionId },
    { "IPAddress", audit.IPAddress },
    { "AuditedOn", audit.AuditedOn },
    { "AuditType", audit.AuditType.ToString() },
    { "AuditMessage", audit.AuditMessage},
    { "fk_AutoTestRun", audit.fk_AutoTestRun}
};
            if (sqlParams.Count > 0)
            {
                ret = ExecuteAndReturnIdentity(query, sqlParams);
            }
            return ret;
        }

        /// <summary>
        /// Writes entries in multi-row INSERTs of up to maxRowsPerInsert rows each, so one failing
        /// row fails its whole batch.
        /// </summary>
        public static async Task AddActivity(List<DTO_ActivityAudit> activity, string deploymentversion)
        {
            var paramsStr = string.Empty;
            var sqlParams = new Dictionary<string, object?>();
            var sql = @"INSERT INTO Activity (UserId, SessionId, IPAddress, AuditedOn, fk_Activity, ActivityMessage, Dur_millis, DeploymentVersion) 
                                        VALUES  ";

            // The server accepts at most 2100 parameters per command: seven per row plus one shared.
            const int maxRowsPerInsert = (2100 - 1) / 7;
            // i counts the rows in the current batch and also suffixes each row's parameter names,
            // so row 2 uses @UserId2; it restarts at 0 for each batch because each batch is a
            // separate command.
            int i = 0;
            foreach (var x in activity)
            {
                // Every row shares the one @DeploymentVersion parameter, so only seven parameters
                // per row count toward the limit.
                var row = $"(@UserId{i}, @SessionId{i}, @IPAddress{i}, @AuditedOn{i}, @fk_Activity{i}, @ActivityMessage{i}, @Dur_millis{i}, @DeploymentVersion)";
                if (string.IsNullOrEmpty(paramsStr))
                    paramsStr = row;
                else
                    paramsStr += "," + row;

                sqlParams[$"UserId{i}"] = x.UserId;
                sqlParams[$"SessionId{i}"] = x.SessionId ?? string.Empty;
                sqlParams[$"IPAddress{i}"] = x.IPAddress ?? string.Empty;
                sqlParams[$"AuditedOn{i}"] = x.AuditedOn;
                sqlParams[$"fk_Activity{i}"] = (int)x.ActivityType;
                sqlParams[$"ActivityMessage{i}"] = x.ActivityMessage ?? string.Empty;
                sqlParams[$"Dur_millis{i}"] = x.ApiActiveTime;
                i++;
                // maxRowsPerInsert is 2099 / 7 = 299, so 700 entries go out as two batches of 299
                // inside the loop and 102 rows after it.
                if (i == maxRowsPerInsert)
                {
                    // The shared parameter is added just before each send because the dictionary
                    // is replaced after every batch.
                    sqlParams["DeploymentVersion"] = deploymentversion ?? string.Empty;
                    var batchSql = sql + paramsStr;
                    var batchParams = sqlParams;
                    // Each batch is awaited before the buffers are reset, so batches run one at a
                    // time in list order.
                    await Task<int>.Run(() => ExecuteAndReturnIdentity(batchSql, batchParams));
                    paramsStr = string.Empty;
                    sqlParams = new Dictionary<string, object?>();
                    i = 0;
                }
            }
            // Rows left over, fewer than 299, form the final batch. An empty list, or a count that
            // is an exact multiple of 299, leaves none.
            sqlParams["DeploymentVersion"] = deploymentversion ?? string.Empty;

            sql += paramsStr;

            // No remaining rows leaves "VALUES" with no rows, which is invalid SQL, so nothing is
            // sent.
            if (!string.IsNullOrEmpty(paramsStr))
            {
                int affected = await Task<int>.Run(() => ExecuteAndReturnIdentity(sql, sqlParams));

                //IGNORE Affected
            }
        }

        /// <summary>
        /// Used to cleanup the activity logs in intervals.
        /// </summary>
        /// <param name="olderThanDays">It will delete activity logs older than N days.</param>
        /// <returns>Successful if true</returns>
        public static bool CleanupActivityLogsTable(int olderThanDays)
        {
            try
            {
                // CONVERT(date, ...) drops the time of day. With olderThanDays 30 the parameter is
                // -30, and rows before midnight 30 days ago are deleted.
                string query = @"DELETE FROM Activity WHERE AuditedOn < DATEADD(day, @olderThanDays, CONVERT (date, SYSDATETIME()))";
                Dictionary<string, object?> sqlParams = new Dictionary<string, object?>
                {
                    { "olderThanDays", -1 * olderThanDays }
                };

                Execute(query, sqlParams, 0);
            }
            catch (Exception ex)
            {
                // Any failure is reported to ErrorHandler and returned as false instead of being
                // thrown.
                ErrorHandler.AppHandleError(ex, "CleanupBL - AuditDAL", "");
                return false;
            }
            return true;
        }

        public List<DTO_AuditDetails> GetAuditData(DTO_AuditFilter filter)
        {
            // At most 500 rows come back, newest first. The LEFT JOIN keeps audit rows with no
            // matching user and leaves their name and email null. WHERE 1 = 1 lets every filter
            // begin with AND.
            string query = @"SELECT TOP 500 A.*,
							U.FirstName, U.LastName, U.EmailAddress
							FROM Audit A LEFT JOIN Users U 
							ON A.UserId = U.Id 
							WHERE 1 = 1 ";

            if (filter.AuditFrom != null && filter.AuditTo != null)
            {
                query += @" AND A.AuditedOn >= @AuditedFrom AND A.AuditedOn <= @AuditTo ";
            }
            else if (filter.AuditFrom != null && filter.AuditTo == null)
            {
                query += @" AND A.AuditedOn >= @AuditedFrom ";
            }
            else if (filter.AuditFrom == null && filter.AuditTo != null)
            {
                query += @" AND A.AuditedOn <= @AuditTo ";
            }

            // A user id of zero or less means no user filter.
            if (filter.AuditUser > 0)
            {
                query += @" AND A.UserId = @AuditUser ";
            }

            if (!string.IsNullOrEmpty(filter.AuditMessage))
            {
                query += @" AND A.AuditMessage LIKE @AuditMessage ";
            }

            query += @" ORDER BY A.AuditedOn DESC ";

            // Parameters are added under the same conditions as the clauses above, so every
            // placeholder gets a value.
            var sqlParams = new Dictionary<string, object?>();
            if (filter.AuditFrom != null && filter.AuditTo != null)
            {
                sqlParams["AuditedFrom"] = filter.AuditFrom;
                sqlParams["AuditTo"] = filter.AuditTo;
            }
            else if (filter.AuditFrom != null && filter.AuditTo == null)
            {
                sqlParams["AuditedFrom"] = filter.AuditFrom;
            }
            else if (filter.AuditFrom == null && filter.AuditTo != null)
                sqlParams["AuditTo"] = filter.AuditTo;

            if (filter.AuditUser > 0)
            {
                sqlParams["AuditUser"] = filter.AuditUser;
            }

            if (!string.IsNullOrEmpty(filter.AuditMessage))
            {
                // Wrapping the text in % makes a substring match, so "login" matches "Failed login
                // attempt". Any % or _ the caller types also act as LIKE wildcards.
                sqlParams["AuditMessage"] = "%" + filter.AuditMessage + "%";
            }

            return Query<DTO_AuditDetails>(query, sqlParams);
        }
    }
}
