/*
 * Manages target rows (type, value, input type) and their links to visual units. A default target
 * sits on VisualUnitDetail, and per-user overrides live in UserVisualUnitTarget, keyed by user,
 * unit, metadata, aggregate function and sub unit. Targets are hard-deleted, unlike the flagged
 * snapshot and note rows. FillTarget turns the raw Target row into a typed DTO_Target.
 * GetTargetInputValue turns a stored value into the number to use, reading a business parameter
 * when the input type calls for one. DeleteUserRubric removes per-user rubric rows from
 * UserVisualUnitDetail.
 */
using ValtaTo.DataLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataLayer
{
    public class TargetDAL : BaseDAL
    {
        public static void Initialize()
        {
            SchemaInitDAL.Initialize_TargetsSchema();
        }

        /// <summary>
        /// Reads the raw Target row by Id; FirstOrDefault gives the type's default when no row has
        /// that Id.
        /// </summary>
        public Target_DTO GetTargetInfo(int targetId)
        {
            string sql = "SELECT * FROM Target\r\n" +
                            "WHERE Id = @Id ";

            Dictionary<string, object> parms = new Dictionary<string, object>();
            parms["Id"] = targetId;

            return Query<Target_DTO>(sql, parms).FirstOrDefault();
        }

        /// <summary>
        /// Converts the raw row into DTO_Target field by field through Helper conversions; when no
        /// row exists, the fresh DTO_Target is returned with its default values rather than null.
        /// </summary>
        public DTO_Target FillTarget(int targetId)
        {
            DTO_Target dtoTarget = new DTO_Target();

            TargetDAL dal = new TargetDAL();

            Target_DTO targetInfo = dal.GetTargetInfo(targetId);

            if (targetInfo != null)
            {
                dtoTarget.Id = Helper.ConvertToInt32(targetInfo.Id);
                dtoTarget.TargetType = Helper.EnumParse<TargetType>(targetInfo.TargetType, false);
                dtoTarget.TargetValue = Helper.ConvertToFloat(targetInfo.TargetValue);
                dtoTarget.CreatedOn = Helper.ConvertToDateTime(targetInfo.CreatedOn);
                // Read from targetInfo, like the other fields.
                dtoTarget.LastUpdatedOn = Helper.ConvertToDateTime(targetInfo.LastUpdatedOn);
                dtoTarget.TargetInputType = Helper.ConvertToInt32(targetInfo.TargetInputType);




            }

            return dtoTarget;
        }


        /// <summary>
        /// Resolves the effective target number. For input type BusinessParameter, TargetValue
        /// holds a business parameter id: TargetValue 12 loads parameter 12 and returns
        /// ConvertBPValue's text parsed by float.Parse, which uses the current culture and throws
        /// on non-numeric text. If parameter 12 is missing, -1 is returned. Any other input type
        /// returns TargetValue unchanged.
        /// </summary>
        public static float GetTargetInputValue(int TargetInputType, float TargetValue)
        {
            DTO_BusinessParameter businessParameter = new DTO_BusinessParameter();
            float TargetBPValue = -1;
            if (TargetInputType == (int)CalculationInputType.BusinessParameter)
            {
                businessParameter = BusinessParameterDAL.GetBusinessParameterById(TargetValue);

                if (businessParameter != null)
                {
                    TargetBPValue = float.Parse(BusinessParameterDAL.ConvertBPValue(businessParameter));
                    return TargetBPValue;
                }
            }
            else
                TargetBPValue = TargetValue;


            return TargetBPValue;
        }

        public int InsertTarget(DTO_Target target)
        {
            string sql = "INSERT INTO Target (TargetType, TargetValue, CreatedOn, LastUpdatedOn,TargetInputType) \r\n" +
                            "VALUES (@TargetType, @TargetValue, @CreatedOn, @LastUpdatedOn,@InputTargetType); SELECT CAST(scope_identity() AS INT)";

            Dictionary<string, object> parms = new Dictionary<string, object>()
            {
                {"TargetType", (int)target.TargetType},
                {"TargetValue", target.TargetValue},
                { "CreatedOn", DateTime.Now},
                { "LastUpdatedOn", DateTime.Now},
                { "InputTargetType",target.TargetInputType }
            };

            int resultCount = ExecuteAndReturnIdentity(sql, parms);

            return resultCount;
        }

        /// <summary>
        /// Changes type, value and input type only; CreatedOn and LastUpdatedOn keep their stored
        /// values.
        /// </summary>
        public int UpdateTarget(DTO_Target target)
        {
            string sql = "UPDATE Target SET \r\n" +
                            "TargetType = @TargetType, \r\n" +
                            "TargetValue = @TargetValue,\r\n" +
                            "TargetInputType=@InputTargetType\r\n" +
                            "WHERE Id = @Id ";

            Dictionary<string, object> parms = new Dictionary<string, object>()
            {
                  {"TargetType", target.TargetType},
                {"TargetValue", target.TargetValue},
                {"Id", target.Id},
                 {"InputTargetType", target.TargetInputType }
            };

            int resultCount = Execute(sql, parms);

            return resultCount;
        }

        public int DeleteTarget(int targetId)
        {
            string sql = "DELETE FROM Target \r\n" +
                            "WHERE Id = @Id ";

            Dictionary<string, object> parms = new Dictionary<string, object>()
            { { "Id", targetId} };

            int resultCount = Execute(sql, parms);

            return resultCount;
        }
        /// <summary>
        /// Issues the same single-row delete by Id as DeleteTarget.
        /// </summary>
        public int DeleteRubricTarget(int targetId)
        {
            string sql = "Delete from target where Id  =@Id;";

            Dictionary<string, object> parms = new Dictionary<string, object>()
            { {"Id", targetId } };

            int resultCount = Execute(sql, parms);

            return resultCount;
        }

        /// <summary>
        /// Looks up one per-user override by all five keys. The aggregate function is compared as
        /// the enum member's name via ToString, and subVisualunitId is matched as given, with no
        /// mapping of values at or below zero. Gives the type's default when nothing matches.
        /// </summary>
        public DTO_VisualUnitTarget GetUserVisualUnitTargetInfo(int userId, int visualUnitId, int metadataid, HLAggregateFunction aggrfunc, int subVisualunitId)
        {
            string sql = "SELECT * FROM UserVisualUnitTarget \r\n" +
                            "WHERE UserId = @UserId \r\n" +
                            "AND VisualUnitId = @VisualUnitId \r\n" +
                            "AND MetaDataId = @MetaDataId\r\n" +
                            "AND AggregateFunction = @AggrFunc\r\n" +
                            "AND subVisualunitId=@subVisualunitId";

            Dictionary<string, object> parms = new Dictionary<string, object>();
            parms["UserId"] = userId;
            parms["VisualUnitId"] = visualUnitId;
            parms["MetaDataId"] = metadataid;
            parms["AggrFunc"] = aggrfunc.ToString();
            parms["subVisualunitId"] = subVisualunitId;

            return Query<DTO_VisualUnitTarget>(sql, parms).FirstOrDefault();
        }

        /// <summary>
        /// Sets the default target on every VisualUnitDetail row matching the visual unit,
        /// metadata, aggregate function and sub unit; the sub unit id is compared with
        /// SingleValueReportId.
        /// </summary>
        public int UpdateVisualUnitTarget(int visualUnitId, int metaDataId, string aggregateFunction, int targetId, int subVisualunitid)
        {
            string sql = "UPDATE VisualUnitDetail SET \r\n" +
                            "DefaultTargetId = @DefaultTargetId \r\n" +
                            "WHERE VisualUnitId = @VisualUnitId \r\n" +
                            "AND MetaDataId = @MetaDataId \r\n" +
                            "AND AggregateFunction = @AggregateFunction \r\n" +
                            "and SingleValueReportId=@SingleValueReportId";

            // A subVisualunitid of zero or less is replaced by (int)SubVisualUnitType.None: 0 and
            // -1 both become that value, while 5 stays 5.
            Dictionary<string, object> parms = new Dictionary<string, object>()
            {
                { "DefaultTargetId", targetId},
                { "VisualUnitId", visualUnitId},
                { "MetaDataId", metaDataId},
                { "AggregateFunction", aggregateFunction},
                { "SingleValueReportId",(subVisualunitid <= 0 ? (int)SubVisualUnitType.None : subVisualunitid)}
            };

            int resultCount = Execute(sql, parms);

            return resultCount;
        }
        /// <summary>
        /// Calls UserVisualUnitDAL.CheckAndInsertDefaultRow for the same user and visual unit
        /// before inserting the override, then returns the new identity. AggregateFunction is
        /// stored as given, but GetUserVisualUnitTargetInfo compares against the enum name, so the
        /// stored text must take that form for the row to be found again.
        /// </summary>
        public int InsertUserVisualUnitTarget(DTO_UserVisualUnitTarget dtoUserVUTarget)
        {
            UserVisualUnitDAL.CheckAndInsertDefaultRow(dtoUserVUTarget.UserId, dtoUserVUTarget.VisualUnitId);

            // insert the userVU targetId for the userVU
            string sql = "INSERT INTO UserVisualUnitTarget (UserId, VisualUnitId, MetaDataId, AggregateFunction, TargetId,SubVisualUnitId) \r\n" +
                            "VALUES (@UserId, @VisualUnitId, @MetaDataId, @AggregateFunction, @TargetId,@SubVisualUnitId); SELECT CAST(scope_identity() AS INT)";

            Dictionary<string, object> parms = new Dictionary<string, object>()
            {
                { "UserId", dtoUserVUTarget.UserId},
                { "VisualUnitId", dtoUserVUTarget.VisualUnitId},
                { "MetaDataId", dtoUserVUTarget.MetaDataId},
                { "AggregateFunction", dtoUserVUTarget.AggregateFunction},
                { "TargetId", dtoUserVUTarget.TargetId},
                { "SubVisualUnitId", dtoUserVUTarget.SubVisualUnitId}
            };

            int resultCount = ExecuteAndReturnIdentity(sql, parms);

            return resultCount;
        }

        /// <summary>
        /// Deletes every override row matching all five keys; as in the lookup, subVisualunitId is
        /// used as given.
        /// </summary>
        public int DeleteUserVisualUnitTarget(int visualUnitId, int userId, int metaDataId, string aggregateFunction, int subVisualunitId)
        {
            string sql = "DELETE UserVisualUnitTarget \r\n" +
                            "WHERE VisualUnitId = @VisualUnitId \r\n" +
                            "AND MetaDataId = @MetaDataId \r\n" +
                            "AND AggregateFunction = @AggregateFunction\r\n" +
                            "AND UserId = @UserId\r\n" +
                            "AND SubVisualunitId=@subVisualunitId";

            Dictionary<string, object> parms = new Dictionary<string, object>()
            {
                { "VisualUnitId", visualUnitId},
                { "MetaDataId", metaDataId},
                { "AggregateFunction", aggregateFunction},
                { "UserId", userId},
                {"subVisualunitId", subVisualunitId}
            };

            int resultCount = Execute(sql, parms);

            return resultCount;
        }

        /// <summary>
        /// Static, and discards Execute's count, so callers cannot tell how many rows went.
        /// request.UserRubricId is matched to the RubricId column, and the user comes from the
        /// userId argument, not the request.
        /// </summary>
        public static void DeleteUserRubric(DTO_ModifyVURubric request, int userId)
        {
            string sql = "Delete from UserVisualUnitDetail where \r\n" +
                "VisualUnitId=@VisualUnitId and MetadataId=@MetadataId and UserId=@UserId and RubricId=@RubricId;";

            Dictionary<string, object> parms = new Dictionary<string, object>()
            {
                { "VisualUnitId", request.VisualUnitId},
                { "UserId", userId},
                { "MetadataId", request.MetaDataId},
                { "RubricId", request.UserRubricId}



            };

            var resultCount = Execute(sql, parms);
        }
    }
}
