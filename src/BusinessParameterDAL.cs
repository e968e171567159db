/*
 * Reads and writes rows of the BusinessParameters table through the inherited BaseDAL helpers
 * ExecuteAndReturnIdentity, Execute and Query, always passing values as a dictionary whose keys
 * match the SQL placeholders without the @. Rows are inserted with an identity returned, edited
 * and soft-deleted by Guid, and read by Id or Guid, with reads keeping only rows whose Available
 * flag is 'Y'. Read queries alias columns such as Id to _Id and Scope to _Scope so each result
 * column lands on the DTO_BusinessParameter member of that name. The static members need no
 * instance: an expiry listing with day offsets and labels, a list filtered by data type and
 * secured flag, a single lookup by Id, and conversion of Time values into seconds.
 */
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace ValtaTo.DataLayer
{
    public class BusinessParameterDAL : BaseDAL
    {
        #region Private Properties        
        /// <summary>
        /// Set by CreateNewBusinessParameter to whatever ExecuteAndReturnIdentity returned for the
        /// last insert made through this instance.
        /// </summary>
        private Int32 Id { get; set; }

        #endregion

        #region Initialize Database        
        /// <summary>
        /// Schema setup for business parameters is delegated to SchemaInitDAL.Initialize_BPSchema.
        /// </summary>
        public static void Initialize(string defaultDatabase)
        {
            SchemaInitDAL.Initialize_BPSchema();
        }
        #endregion

        #region Create, Update & Delete Methods
        public int CreateNewBusinessParameter(DTO_BusinessParameter BParam, Int32 userId)
        {
            //Returns the identity (Id) of the record created on success -1 on failure
            Int32 retVal = -1;
            // The batch runs the insert and then SELECT CAST(scope_identity() AS INT), so the one
            // command hands back the new row's identity as an int, taken from this scope only and
            // not from rows inserted by triggers.
            string query = @"INSERT INTO BusinessParameters (Guid, SourceId, Scope, Name, Description, CreatedBy, CreatedOn, LastUpdatedOn, Available, ForDepartmentId, ForUserId, DataType, DataTypeLength, BPValue, ValidUntil,IsSecured, ScopeName) 
						 VALUES (@Guid, @SourceId, @Scope, @Name, @Description, @CreatedBy, @CreatedOn, @LastUpdatedOn, @Available, @ForDepartmentId, @ForUserId, @DataType, @DataTypeLength, @BPValue, @ValidUntil,@IsSecured,@ScopeName); SELECT CAST(scope_identity() AS INT)";

            // CreatedBy comes from the userId argument rather than the DTO, and DataTypeLength is
            // always stored as 0. An empty Available becomes "Y", while a null one is not equal to
            // "" and is passed on as null. Null department and user ids are sent as DBNull.Value,
            // and CreatedOn and LastUpdatedOn come from two separate reads of the application
            // clock.
            Dictionary<string, object> parms = new Dictionary<string, object>
            {
              {"Guid",BParam.Guid},
              {"SourceId",BParam.SourceId},
              { "Scope", BParam._Scope },
              { "Name", BParam.Name },
              { "Description", BParam.Description },              
              { "CreatedBy", userId },              
              { "CreatedOn", DateTime.Now },
              { "LastUpdatedOn", DateTime.Now },
              { "Available", (BParam.Available != "" ? BParam.Available : "Y") },
              { "ForDepartmentId", BParam.ForDepartmentId ?? (object) DBNull.Value},
              { "ForUserId", BParam.ForUserId ?? (object) DBNull.Value},
              { "DataType", BParam.DataType },
              { "DataTypeLength", 0 },
              { "BPValue", BParam.BPValue },
              { "ValidUntil", BParam.ValidUntil },
              {"IsSecured",BParam.IsSecured},
              {"ScopeName",BParam.ScopeName }
            };

            retVal = ExecuteAndReturnIdentity(query, parms);
            // Kept so the instance remembers the identity of the row it created.
            Id = retVal;
            return retVal;
        }
        #endregion

        #region Get Methods
        public List<DTO_BusinessParameter> GetAllBusinessParameters(Int32? bpId)
        {
            // The inner UNION has one branch per scope: Scope 1 joined to dim_Department for
            // DepartmentName, Scope 2 joined to Users for UserFullName, and Scope 0 with no
            // department or user. Each branch needs a dim_BPSource row and Available = 'Y', and
            // the outer join to Users drops rows whose creator is missing. UsedIn adds references
            // from non-deleted, non-preview visual units to targets of input type 1, reading an
            // absent count as 0. For example, 3 visual-unit references and no target references
            // give 3.
            string query = @"SELECT T.*, U.FirstName, U.LastName, (ISNULL(bpRefCount.bpRefCounter, 0) + ISNULL(BpTrgtRefCount.BpTrgtRefCounter, 0)) as UsedIn
                            FROM
                            (
	                            SELECT BP.[Id] AS [_Id], BP.[Guid] AS [Guid], BP.[Name] AS [Name], BP.[Description] AS [Description], BP.[Scope] AS [_Scope], BP.[CreatedBy] AS [_CreatedBy], BP.[CreatedOn] AS [_CreatedOn], BP.[LastUpdatedOn] AS [_LastUpdatedOn], 
			                            BP.[SourceId] AS [SourceId], BP.[DataType] AS [_DataType], BP.[DataTypeLength] AS [DataTypeLength], BP.[BPValue] AS [BPValue], BP.[ValidUntil] AS [ValidUntil],BP.[IsSecured] AS [IsSecured],BP.[ScopeName] As [ScopeName], BPS.FriendlyName as SourceName, 
	                            D.FriendlyName as DepartmentName, NULL as UserFullName
	                            FROM BusinessParameters BP 
		                            JOIN dim_Department D ON (BP.Scope = 1 AND BP.ForDepartmentId = D._key)
		                            JOIN dim_BPSource BPS ON (BP.SourceId = BPS.Id)
	                            AND BP.ForDepartmentId IS NOT NULL
	                            AND BP.Available = 'Y'
	                            UNION
	                            SELECT BP.[Id] AS [_Id], BP.[Guid] AS [Guid], BP.[Name] AS [Name], BP.[Description] AS [Description], BP.[Scope] AS [_Scope], BP.[CreatedBy] AS [_CreatedBy], BP.[CreatedOn] AS [_CreatedOn], BP.[LastUpdatedOn] AS [_LastUpdatedOn], 
			                            BP.[SourceId] AS [SourceId], BP.[DataType] AS [_DataType], BP.[DataTypeLength] AS [DataTypeLength], BP.[BPValue] AS [BPValue], BP.[ValidUntil] AS [ValidUntil],BP.[IsSecured] AS [IsSecured], BP.[ScopeName] As [ScopeName], BPS.FriendlyName as SourceName,
	                            NULL as DepartmentName, U.FirstName + ' ' + U.LastName as UserFullName
	                            FROM BusinessParameters BP 
		                            JOIN Users U ON (BP.Scope = 2 AND BP.ForUserId = U.Id)
		                            JOIN dim_BPSource BPS ON (BP.SourceId = BPS.Id)
	                            AND BP.ForUserId IS NOT NULL
	                            AND BP.Available = 'Y'  
	                            UNION
	                            SELECT BP.[Id] AS [_Id], BP.[Guid] AS [Guid], BP.[Name] AS [Name], BP.[Description] AS [Description], BP.[Scope] AS [_Scope], BP.[CreatedBy] AS [_CreatedBy], BP.[CreatedOn] AS [_CreatedOn], BP.[LastUpdatedOn] AS [_LastUpdatedOn], 
			                            BP.[SourceId] AS [SourceId], BP.[DataType] AS [_DataType], BP.[DataTypeLength] AS [DataTypeLength], BP.[BPValue] AS [BPValue], BP.[ValidUntil] AS [ValidUntil],BP.[IsSecured] AS [IsSecured],BP.[ScopeName] As [ScopeName], BPS.FriendlyName as SourceName,
	                            NULL as DepartmentName, NULL as UserFullName
	                            FROM BusinessParameters BP 
		                            JOIN dim_BPSource BPS ON (BP.SourceId = BPS.Id)
	                            AND BP.Scope = 0
	                            AND BP.ForDepartmentId IS NULL AND BP.ForUserId IS NULL
	                            AND BP.Available = 'Y'
                            ) T
                            JOIN Users U ON (T._CreatedBy = U.Id) 
                            LEFT JOIN (
								SELECT bp.Guid, COUNT(VUD.VisualUnitId) as bprefcounter
								FROM VisualUnit VU 
								INNER JOIN VisualUnitDetail VUD ON (VU.Id = VUD.VisualUnitId) 
								INNER JOIN BusinessParameters BP ON (BP.Id = VUD.BusinessParameterId) 
								WHERE VU.Deleted = 'N' AND VU.Preview = 'N'
								GROUP BY bp.Guid                          
								) bpRefCount on bpRefCount.Guid = T.Guid
                            LEFT JOIN (
                                SELECT BP.Guid, Count(*) as BpTrgtRefCounter 
                                FROM BusinessParameters BP
                                INNER JOIN Target TR ON (TR.TargetValue = BP.ID)
                                INNER JOIN UserVisualUnitTarget UVUT ON (UVUT.TargetId = TR.Id)
                                WHERE TR.TargetInputType = 1 
                                GROUP BY BP.Guid
                                ) BpTrgtRefCount on BpTrgtRefCount.Guid = T.Guid
                            WHERE (1 = 1) ";

            // WHERE (1 = 1) lets this optional filter begin with AND whether or not it is added.
            if (bpId != null)
            {
                query += " AND T._Id = @BPId ";
            }


            // Sorted by name, with creation time breaking ties between equal names.
            query += " ORDER BY T.Name, T._CreatedOn  ";

            Dictionary<string, object> parms = new Dictionary<string, object>();
            // The parameter is added only when the filter clause is, keeping the query and
            // dictionary in step.
            if (bpId != null)
            {
                parms["BPID"] = bpId.Value;
            }


            return Query<DTO_BusinessParameter>(query, parms);
        }

        /// <summary>
        /// Returns a list that is empty when no available row has this Guid. Unlike the Id lookups,
        /// this query also selects ScopeName.
        /// </summary>
        public List<DTO_BusinessParameter> GetBusinessParameterByGuid(Guid guid)
        {

            string query = @"SELECT 
                        bp.[Id] AS [_Id], 
                        bp.[Guid] AS [Guid], 
                        bp.[SourceId] AS [SourceId], 
                        bp.[Scope] AS [_Scope], 
                        bp.[Name] AS [Name], 
                        bp.[CreatedBy] AS [_CreatedBy], 
                        bp.[CreatedOn] AS [_CreatedOn], 
                        bp.[LastUpdatedOn] AS [_LastUpdatedOn], 
                        bp.[Available] AS [Available], 
                        bp.[DataType] AS [_DataType], 
                        bp.[DataTypeLength] AS [DataTypeLength], 
                        bp.[Description] AS [Description], 
                        bp.[ForDepartmentId] AS [ForDepartmentId], 
                        bp.[ForUserId] AS [ForUserId], 
                        bp.[BPValue] AS [BPValue], 
                        bp.[ValidUntil] AS [ValidUntil], 
                        bp.[IsSecured] AS [IsSecured],
                        bp.[ScopeName] As [ScopeName]
                        FROM [BusinessParameters] AS bp
                        WHERE Available = 'Y'  
						AND Guid = @Guid";

            Dictionary<string, object> parms = new Dictionary<string, object>
            {
                { "Guid", guid}
            };

            return Query<DTO_BusinessParameter>(query, parms);
        }

        /// <summary>
        /// Soft-deleted rows (Available other than 'Y') are not returned, so an empty list can mean
        /// a deleted parameter as well as an unknown Id.
        /// </summary>
        public List<DTO_BusinessParameter> GetBusinessParameterById(int id)
        {

            string query = @"SELECT 
                        bp.[Id] AS [_Id], 
                        bp.[Guid] AS [Guid], 
                        bp.[SourceId] AS [SourceId], 
                        bp.[Scope] AS [_Scope], 
                        bp.[Name] AS [Name], 
                        bp.[CreatedBy] AS [_CreatedBy], 
                        bp.[CreatedOn] AS [_CreatedOn], 
                        bp.[LastUpdatedOn] AS [_LastUpdatedOn], 
                        bp.[Available] AS [Available], 
                        bp.[DataType] AS [_DataType], 
                        bp.[DataTypeLength] AS [DataTypeLength], 
                        bp.[Description] AS [Description], 
                        bp.[ForDepartmentId] AS [ForDepartmentId], 
                        bp.[ForUserId] AS [ForUserId], 
                        bp.[BPValue] AS [BPValue], 
                        bp.[ValidUntil] AS [ValidUntil], 
                        bp.[IsSecured] AS [IsSecured]
                        FROM [BusinessParameters] AS bp
                        WHERE Available = 'Y'  
						AND Id = @Id";

            Dictionary<string, object> parms = new Dictionary<string, object>
            {
                { "Id", id}
            };

            return Query<DTO_BusinessParameter>(query, parms);
        }

        public int EditBusinessParameter(DTO_BusinessParameter BParam, Int32 userId)
        {
            // Only name, description, data type, value, expiry and secured flag change. Scope,
            // owner, source, creator and Available stay as they were, and the row is matched by
            // Guid without checking Available. LastUpdatedOn takes the database server's
            // GETDATE(), whereas CreateNewBusinessParameter stamps times from the application
            // clock.
            string query = @"UPDATE BusinessParameters SET 
							Name = @Name, 
                            Description = @Description, 
                            DataType = @DataType,
                            BPValue = @BPValue, 
                            ValidUntil = @ValidUntil,
                            IsSecured=@isSecured,
                            LastUpdatedOn=GETDATE()
                            WHERE Guid = @Guid ";

            // A null ValidUntil is sent as DBNull.Value, which clears any expiry. The Guid string
            // is turned into a Guid through Helper.ConvertToGuid before binding.
            Dictionary<string, object> parms = new Dictionary<string, object>()
            {
                { "Name", BParam.Name },
                { "Description", BParam.Description },              
                { "DataType", BParam.DataType },
                { "BPValue", BParam.BPValue },
                { "ValidUntil", BParam.ValidUntil ?? (object)DBNull.Value},
              { "Guid",Helper.ConvertToGuid(BParam.Guid)},
              {"isSecured",BParam.IsSecured}
            };

            return Execute(query, parms);
        }

        /// <summary>
        /// Counts visual-unit detail rows that point at this parameter in visual units not marked
        /// deleted. Unlike UsedIn in GetAllBusinessParameters, preview units count here and target
        /// references do not.
        /// </summary>
        public bool IsBusinessParameterReferenced(Guid guid)
        {
            string query = @"SELECT COUNT(VUD.VisualUnitId) 
                            FROM VisualUnit VU 
                            INNER JOIN VisualUnitDetail VUD ON (VU.Id = VUD.VisualUnitId) 
                            INNER JOIN BusinessParameters BP ON (BP.Id = VUD.BusinessParameterId) 
                            WHERE VU.Deleted = 'N'
                            AND BP.Guid = @Guid ";

            Dictionary<string, object> parms = new Dictionary<string, object>() { { "Guid", guid } };

            // COUNT always yields one row, so FirstOrDefault reads that count, and any value above
            // 0 means the parameter is referenced.
            int refCount = (Query<int>(query, parms)).FirstOrDefault();

            if (refCount > 0) { return true; };
            return false;
        }

        public int DeleteBusinessParameter(Guid guid)
        {
            //This procedure only "soft" deletes the BusinessParameter record

            string query = @"UPDATE BusinessParameters SET 
							Available = 'N'  
							WHERE Guid = @Guid ";

            Dictionary<string, object> parms = new Dictionary<string, object>()
            {
              { "Guid", guid}
            };

            return Execute(query, parms);
        }

        

        #endregion

        #region Static methods

        public static List<DTO_BusinessParameterEmailInfos> GetBusinessParameterEmailList()
        {
            // df is DATEDIFF in days from ValidUntil to today, so a negative value is days still
            // left and a positive value is days since expiry. A ValidUntil of tomorrow gives df =
            // -1 and the label '-1day', while one a week ago gives df = 7 and '1week'. df of 14 or
            // more is labelled '2week' only when DATENAME reports 'Monday', and any other df
            // leaves ExpirationText NULL. Only available rows with a ValidUntil are considered.
            string query = @"DECLARE @today DATE= CAST(GETDATE() AS DATE);
SELECT Name AS BPName, df,
       ValidUntil,
       [Id] AS [_Id],
       CASE
           WHEN df = 0
           THEN 'today'
           WHEN df = -1
           THEN '-1day'
           WHEN df = 1
           THEN '1day'
           WHEN df = 7
           THEN '1week'
           WHEN df = -7
           THEN '-1week'
           WHEN df = -14
           THEN '-2week'
           WHEN df >= 14
                AND DATEName(DW, @today) = 'Monday'
           THEN '2week'
       END ExpirationText
FROM
(
    SELECT Name, 
           DATEDIFF(dd,  validuntil,@today) AS df, 
           ValidUntil, 
           Id
    FROM BusinessParameters
    WHERE ValidUntil IS NOT NULL
    AND Available = 'Y'
) t;";

            var res = Query<DTO_BusinessParameterEmailInfos>(query, null);
            var bpList = new List<DTO_BusinessParameterEmailInfos>();
            // A null or empty result gives back an empty list rather than null.
            if(res!=null && res.Count > 0)
            {
                foreach(var obj in res)
                {
                    // Each row is copied into a new DTO, with Id and ValidUntil passed through the
                    // Helper converters.
                    var bpitm = new DTO_BusinessParameterEmailInfos();
                    bpitm.Id = Helper.ConvertToInt32(obj.Id);
                    bpitm.BPName = obj.BPName;
                    bpitm.Df = obj.Df;
                    bpitm.EmailType = obj.EmailType;
                    bpitm.ValidUntil = Helper.ConvertToDateTime(obj.ValidUntil);
                    bpitm.ExpirationType = obj.ExpirationType;
                    bpList.Add(bpitm);
                }
            }
            return bpList;
        }

       public static List<DTO_BusinessParameter> GetBusinessParametersList(string dataType, bool isSecured)
        {
            // LOWER on both sides makes the DataType match case-insensitive. The OR branch matches
            // rows with a NULL DataType when dataType is null, since '=' never matches NULL.
            // LOWER(Available) = 'y' accepts either case, and IsSecured must equal the flag
            // exactly.
            string query = @"SELECT 
                        bp.[Id] AS [_Id], 
                        bp.[Guid] AS [Guid], 
                        bp.[SourceId] AS [SourceId], 
                        bp.[Scope] AS [_Scope], 
                        bp.[Name] AS [Name], 
                        bp.[CreatedBy] AS [_CreatedBy], 
                        bp.[CreatedOn] AS [_CreatedOn], 
                        bp.[LastUpdatedOn] AS [_LastUpdatedOn], 
                        bp.[Available] AS [Available], 
                        bp.[DataType] AS [_DataType], 
                        bp.[DataTypeLength] AS [DataTypeLength], 
                        bp.[Description] AS [Description], 
                        bp.[ForDepartmentId] AS [ForDepartmentId], 
                        bp.[ForUserId] AS [ForUserId], 
                        bp.[BPValue] AS [BPValue], 
                        bp.[ValidUntil] AS [ValidUntil], 
                        bp.[IsSecured] AS [IsSecured]
                        FROM [BusinessParameters] AS bp
                        WHERE (((LOWER(bp.[DataType])) = (LOWER(@dataType))) OR ((LOWER(bp.[DataType]) IS NULL)
                     AND (LOWER(@dataType) IS NULL))) AND ((LOWER(bp.[Available]) = 'y' )) 
                        AND (bp.[IsSecured] = @isSecured)";

            Dictionary<string, object> parms = new Dictionary<string, object>
            {
                { "dataType", dataType},
                {"isSecured", isSecured }
            };

            var data =  Query<DTO_BusinessParameter>(query, parms);

            return data;
        }

        /// <summary>
        /// Returns the first available row whose Id equals the float id, or null when none matches.
        /// Like the instance overload, it does not select ScopeName.
        /// </summary>
        public static DTO_BusinessParameter GetBusinessParameterById(float id)
        {

            string query = @"SELECT 
                        bp.[Id] AS [_Id], 
                        bp.[Guid] AS [Guid], 
                        bp.[SourceId] AS [SourceId], 
                        bp.[Scope] AS [_Scope], 
                        bp.[Name] AS [Name], 
                        bp.[CreatedBy] AS [_CreatedBy], 
                        bp.[CreatedOn] AS [_CreatedOn], 
                        bp.[LastUpdatedOn] AS [_LastUpdatedOn], 
                        bp.[Available] AS [Available], 
                        bp.[DataType] AS [_DataType], 
                        bp.[DataTypeLength] AS [DataTypeLength], 
                        bp.[Description] AS [Description], 
                        bp.[ForDepartmentId] AS [ForDepartmentId], 
                        bp.[ForUserId] AS [ForUserId], 
                        bp.[BPValue] AS [BPValue], 
                        bp.[ValidUntil] AS [ValidUntil], 
                        bp.[IsSecured] AS [IsSecured]
                        FROM [BusinessParameters] AS bp
                        WHERE Available = 'Y'  
						AND Id = @Id";

            Dictionary<string, object> parms = new Dictionary<string, object>
            {
                { "Id", id}
            };

            var data = Query<DTO_BusinessParameter>(query, parms).FirstOrDefault();

            return data;
        }

        public static string ConvertBPValue(DTO_BusinessParameter bpData)
        {
            // walk through list of datatype and convert any data that needs to be converted
            var value = bpData.BPValue;
            // Only the Time data type is converted; every other type returns BPValue unchanged.
            var vdt = Helper.EnumParse<Helper.HLDataType>(bpData.DataType, false);

            switch (vdt)
            {
                case Helper.HLDataType.Time:
                    // Accepts colon-separated parts in the fixed order days, hours, minutes,
                    // seconds, each followed by its unit letter in either case. The value may
                    // start at any unit and stop early, e.g. "3h:15m". Days take one to three
                    // digits, hours 0 to 23, and minutes and seconds 0 to 59. A value that fails
                    // to match, such as "90s", is returned as is.
                    var m = Regex.Match(value.ToString(), @"^(?:(?<days>[0-9]{1,3})[dD](?::(?<hours>[01]?\d|2[0-3])[hH](?::(?<minutes>[0-5]?\d)[mM](?::(?<seconds>[0-5]?\d)[sS])?)?)?|(?<hours>[01]?\d|2[0-3])[hH](?::(?<minutes>[0-5]?\d)[mM](?::(?<seconds>[0-5]?\d)[sS])?)?|(?<minutes>[0-5]?\d)[mM](?::(?<seconds>[0-5]?\d)[sS])?|(?<seconds>[0-5]?\d)[sS])$", RegexOptions.IgnoreCase);
                    if (m.Success)
                    {
                        var days = Helper.ConvertToInt32(m.Groups["days"].Value);
                        var hours = Helper.ConvertToInt32(m.Groups["hours"].Value);
                        var minutes = Helper.ConvertToInt32(m.Groups["minutes"].Value);
                        var seconds = Helper.ConvertToInt32(m.Groups["seconds"].Value);
                        // The parts are summed into total seconds: "1d:2h:3m:4s" gives 86400 +
                        // 7200 + 180 + 4 = 93784.
                        value = (days * 24 * 60 * 60 + hours * 60 * 60 + minutes * 60 + seconds).ToString();
                    }
                    break;
            }
            return value;
        }


        #endregion
    }
}
