/*
 * Reads and writes automated test run records: RunDetail rows for runs, and RunReportMapping rows
 * linking a run to reports. InsertRun creates a run and InsertRunReportMapping creates its
 * mappings. Update methods later close both by setting a status id and stamping ts_end with the
 * database server's current time. The read methods look up runs by key or name, fetch a run's
 * mappings, or list the most recent runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataLayer
{
    public class AutoTestDAL : BaseDAL
    {
        public static void Initialize()
        {
            SchemaInitDAL.Initialize_AutoTestRunSchema();
        }

        public static int UpdateRunDetail(int runId, AutoTestStatus qaStatus)
        {
            // ts_end comes from GetDate() on the database server, not from the application clock.
            // The status enum is stored as its integer value.
            string query = @"Update RunDetail set fk_statusId=@qaStatus,ts_end=GetDate() where _key=@runId";
            Dictionary<string, object?> sqlParams = new Dictionary<string, object?>()
                           {
                               { "qaStatus", (int)qaStatus },
                               { "runId", runId }

                           };
            return Execute(query, sqlParams, 0);
        }

        public static DTO_RunDetail GetRunDetailById(int runId)
        {
            string query = "Select * from RunDetail where _key=@runId";
            Dictionary<string, object?> sqlParams = new Dictionary<string, object?>
            {
                { "runId", runId }
            };
            // FirstOrDefault yields the type's default when no row has this key.
            var runDetail = Query<DTO_RunDetail>(query, sqlParams).FirstOrDefault();
            return runDetail;
        }

        public static DTO_RunDetail GetRunDetailByName(string runName)
        {
            string query = "Select * from RunDetail where RunName =@runName";
            Dictionary<string, object?> sqlParams = new Dictionary<string, object?>
            {
                { "runName", runName }
            };
            // With no ORDER BY, if several runs share a name, the database decides which one comes
            // first.
            var runDetail = Query<DTO_RunDetail>(query, sqlParams).FirstOrDefault();
            return runDetail;
        }

        public static List<DTO_RunReportMapping> GetRunReportMappings(int runId)
        {
            // The interpolated string has no holes; runId is bound as a parameter.
            string query = $"select * from RunReportMapping where fk_runId=@runId";
            Dictionary<string, object?> sqlParams = new Dictionary<string, object?>
            {
                { "runId", runId }
            };
            var runReport = Query<DTO_RunReportMapping>(query,sqlParams);
            return runReport;
        }

        public static List<DTO_RunDetail> GetRuns(int count)
        {
            string query = "Select * from RunDetail order by ts_end desc";
            // A count of zero or less returns every run; otherwise only the latest count runs by
            // ts_end. The count is an int, so only digits enter the SQL text, and 10 gives "Select
            // top 10 * ...".
            if(count > 0)
            {
                query = $"Select top {count} * from RunDetail order by ts_end desc";
            }
            // Null is passed for the parameters because neither query has placeholders.
            var runDetails = Query<DTO_RunDetail>(query, null);
            return runDetails;
        }

        public static int InsertRun(DTO_RunDetail runDetail)
        {
            string query = @"INSERT INTO [dbo].[RunDetail]
                           ([Guid]
                           ,[RunName]
                           ,[fk_userId]
                           ,[ts_start]
                           ,[ts_end]
                           ,[fk_statusId]
                           ,[fk_scopeId])
                     VALUES
                           (@Guid
                           ,@RunName
                           ,@fk_userId
                           ,@ts_start
                           ,@ts_end
                           ,@fk_statusId
                           ,@fk_scopeId)";

            Dictionary<string, object?> sqlParams = new Dictionary<string, object?>()
                           {
                               { "Guid", runDetail.Guid },
                               { "RunName", runDetail.RunName },
                               { "fk_userId", runDetail.fk_userId },
                               { "ts_start", runDetail.ts_start },
                               { "ts_end", runDetail.ts_end },
                               { "fk_statusId", runDetail.fk_statusId },
                               { "fk_scopeId", runDetail.fk_scopeId }

                           };
            // ts_end is written from the DTO here, and UpdateRunDetail later overwrites it with
            // the server time.
            int runId = ExecuteAndReturnIdentity(query, sqlParams);
            return runId;
        }

        public static int UpdateRunReportMapping(DTO_RunReportMapping runReportMapping)
        {
            string query = @"Update RunReportMapping set fk_statusId=@qaStatus,ts_end=GETDATE(),errormessage=
                            @errormessage where _key=@key";

            // A null or empty error message is stored as SQL NULL through SqlString.Null, so this
            // method never writes an empty string to the column.
            Dictionary<string, object?> sqlParams = new Dictionary<string, object?>()
                           {
                               { "qaStatus", runReportMapping.fk_statusId},
                               { "key", runReportMapping._key},
                               { "errormessage", (string.IsNullOrEmpty(runReportMapping.errormessage) ? System.Data.SqlTypes.SqlString.Null : runReportMapping.errormessage) }

                           };
            return Execute(query, sqlParams, 0);
        }

        public static int InsertRunReportMapping(DTO_RunReportMapping runReportMapping)
        {
            // No ts_end is written at insert time; UpdateRunReportMapping sets it when the mapping
            // is finished.
            string query = @"
                        INSERT INTO [dbo].[RunReportMapping]
                                   ([fk_runId]
                                   ,[fk_reportId]
                                   ,[fk_statusId]
                                   ,[fk_userId]
                                   ,[fk_drillThruId]
                                   ,[fk_runtypeId]
                                   ,[ts_start]
                                   ,[errormessage])
                             VALUES
                                   (@fk_runId
                                   ,@fk_reportId
                                   ,@fk_statusId
                                   ,@fk_userId
                                   ,@fk_drillThruId
                                   ,@fk_runtypeId
                                   ,@ts_start
                                   ,@errormessage)";

            // The error message follows the same rule as in UpdateRunReportMapping: null or empty
            // becomes SQL NULL.
            Dictionary<string, object> sqlParams = new Dictionary<string, object>()
                           {
                               { "fk_runId", runReportMapping.fk_runId },
                               { "fk_reportId", runReportMapping.fk_reportId },
                               { "fk_statusId", runReportMapping.fk_statusId },
                               { "fk_userId", runReportMapping.fk_userId },
                               { "fk_drillThruId", runReportMapping.fk_drillThruId },
                               { "fk_runtypeId", runReportMapping.fk_runtypeId },
                               { "ts_start", runReportMapping.ts_start },
                               { "errormessage", (string.IsNullOrEmpty(runReportMapping.errormessage) ? System.Data.SqlTypes.SqlString.Null : runReportMapping.errormessage) }

                           };
            int resultId = ExecuteAndReturnIdentity(query, sqlParams);
            return resultId;
        }

    }
}
