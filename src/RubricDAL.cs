/*
 * Reads and writes rows of the Rubric table through BaseDAL's Query and Execute helpers. Each
 * method pairs a SQL string with a dictionary whose keys match its @ placeholders without the @
 * sign. Lookups return the first matching row or the default value, inserts return the new
 * identity, and updates write their changes. DeleteOrphanVuRubric first selects the rubric ids
 * linked to the given visual units, then deletes them all in one statement.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Data.SqlTypes;
using System.Linq;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;

namespace ValtaTo.DataLayer
{
    public class RubricDAL : BaseDAL
    {
        
        public static void Initialize()
        {
            SchemaInitDAL.Initialize_RubricSchema();
        }
        public DTO_Rubric GetRubricDetail(int rubricId)
        {
            string sql = @"Select * FROM Rubric
							WHERE Id = @RubricId";

            var parameters = new Dictionary<string, object>
            {
                { "RubricId", rubricId }
            };
            // FirstOrDefault gives the default value when no rubric has this id, so callers must
            // handle that case.
            return Query<DTO_Rubric>(sql, parameters).FirstOrDefault();
        }

        public static DTO_Rubric GetRubricByTargetAndUser(int targetId, int UserId)
        {
            string sql = @"Select * FROM Rubric
							WHERE TargetId = @TargetId AND UserId = @UserId";

            var parameters = new Dictionary<string, object>
            {
                { "TargetId", targetId },
                { "UserId", UserId }
            };
            // When several rubrics share a target and user, only the first row returned is used,
            // and without an ORDER BY the query does not fix which one that is.
            return Query<DTO_Rubric>(sql, parameters).FirstOrDefault();
        }
        public DTO_Rubric GetRubricLastNotifiedTime(int rubricId, int rangeType)
        {
            const string sql = @"Select * FROM Rubric
                            WHERE Id = @RubricId";

            var parameters = new Dictionary<string, object>
            {
                { "RubricId", rubricId }
            };
            return Query<DTO_Rubric>(sql, parameters).FirstOrDefault();
        }

        public List<DTO_Rubric> GetAllDueKMIRubricDetailsNew()
        {
            // Returns one row per linked user visual-unit detail, so a rubric tied to several
            // details appears several times. Rubrics whose TargetId is -1, visual units not marked
            // Deleted='N', and users whose status is Rejected, Deleted or Registered are all
            // excluded.
            string sql = $@"  SELECT uvd.VisualUnitId, 
                               uvd.MetaDataId,
                                uvd.AggregateFunction,
                               uvd.UserId, 
                               rd.Id, rd.LastNotifiedOn, rd.EmailNotify,rd.TargetId
                        FROM Rubric rd 
                             JOIN UserVisualUnitDetail uvd ON uvd.RubricId = rd.Id
	                         JOIN VisualUnit vu on vu.Id=uvd.VisualUnitId
	                         JOIN Users u on u.Id=uvd.UserId
                        WHERE  vu.Deleted='N' and rd.TargetId!=-1 and 
	                          (u.UserStatus!='Rejected' and u.UserStatus!='Deleted' and u.UserStatus!='Registered')";
            var rangeDetails = Query<DTO_Rubric>(sql);
            return rangeDetails;
        }
        public int AddNewRubric(DTO_Rubric rubric)
        {
            int rubricId = -1;

            // The trailing SELECT CAST(scope_identity() AS INT) returns the Id generated by this
            // insert in the same batch, which ExecuteAndReturnIdentity hands back.
            string sql = $@"INSERT INTO Rubric (Name, UserId, MetaDataId, DataType, AggregateFunction, CreatedOn, LastUpdatedOn,TargetId,EmailNotify) 
							VALUES (@Name, @UserId, @MetaDataId, @DataType, @AggregateFunction, @CreatedOn, @LastUpdatedOn,@TargetId,@EmailNotify); SELECT CAST(scope_identity() AS INT)";

            var parameters = new Dictionary<string, Object>
            {
                { "Name", SqlString.Null },
                { "UserId", rubric.UserId },
                { "MetaDataId", rubric.MetaDataId },
                { "DataType", rubric._DataType.ToString() },
                { "AggregateFunction", rubric._AggregateFunction.ToString() },
                { "CreatedOn", DateTime.Now },
                { "LastUpdatedOn", DateTime.Now },
                { "TargetId", rubric.TargetId },
                { "EmailNotify", rubric.emailnotify }
            };

            rubricId = BaseDAL.ExecuteAndReturnIdentity(sql, parameters);

            return rubricId;
        }

        public int DeleteRubric(int rubricId)
        {
            string sql = @"DELETE FROM Rubric 
							WHERE Id = @Id ";

            var parameters = new Dictionary<string, object>
            {
                { "Id", rubricId }
            };
            return BaseDAL.Execute(sql, parameters);
        }
        public static void DeleteOrphanVuRubric(List<int> vuIDsToBeDeleted)
        {
            // A null or empty list returns early, because otherwise the statement would contain an
            // empty "in ()" list, which SQL Server rejects.
            if (vuIDsToBeDeleted == null || vuIDsToBeDeleted.Count == 0)
            {
                return;
            }
            // Builds the IN list text, for example [4, 9] becomes "4,9".
            string vuIds = String.Join(",", vuIDsToBeDeleted);
            List<int> rubricIds = new List<int>();
            List<int> deletedIds = new List<int>();
            // DISTINCT lists a rubric once even when it is linked to several of the given visual
            // units.
            string selectRubricIdsSql = @"select distinct ru.Id as Id from UserVisualUnitDetail uvu  right join 
                                        Rubric ru on uvu.RubricId=ru.Id
                                        where uvu.VisualUnitId in  (" + vuIds + ")";
            var sw = new System.Diagnostics.Stopwatch();

            sw.Start();
            var ids = Query<int>(selectRubricIdsSql);
            if (ids.Count() > 0)
            {
                foreach (var item in ids)
                {
                    var rubricId = item;
                    // Only positive ids are kept for deletion.
                    if (rubricId > 0)
                    {
                        rubricIds.Add(rubricId);
                    }
                }
            }

            // The delete is skipped when no ids were kept, for the same empty IN list reason.
            if (rubricIds.Count > 0)
            {
                // For example, kept ids 3 and 7 produce "Delete from Rubric where Id in (3,7);".
                string deleteQuery = "Delete from Rubric where Id in (" + String.Join(",", rubricIds) + ");";
                BaseDAL.Execute(deleteQuery);
            }
        }

        public static void UpdateRubricRange(DTO_Rubric rubricRange)
        {
            // Every call clears LastNotifiedOn to NULL while also setting EmailNotify and TargetId
            // from the DTO.
            const string sql = @"update Rubric set LastNotifiedOn = @LastNotifiedOn, EmailNotify = @EmailNotify,TargetId=@TargetId WHERE Id = @RubricId ";

            var parameters = new Dictionary<string, object>
            {
                { "RubricId", rubricRange.Id},
                { "LastNotifiedOn", DBNull.Value},
                { "EmailNotify", rubricRange.emailnotify},
                { "TargetId", rubricRange.TargetId}
            };
            BaseDAL.Execute(sql, parameters, 0);
        }
        public static void UpdateRubricLastNotified(int rubricDetailId)
        {
            // Stamps LastNotifiedOn with the current local time for the given rubric id.
            const string sql = @"update Rubric  set LastNotifiedOn  = @Date where Id=@Id";

            var parameters = new Dictionary<string, object>
            {
                { "Date", DateTime.Now},
                { "Id", rubricDetailId }
            };
            BaseDAL.Execute(sql, parameters,0);
        }
    }
}
