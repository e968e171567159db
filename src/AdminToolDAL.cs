/*
 * Serves admin tools, each a stored procedure described by a row in the AdminTools table, to users
 * according to their permissions. The read methods require AdminTools_NonRestricted or
 * AdminTools_All; a user holding only NonRestricted sees just tools with AccessType above 1.
 * GetAdminToolByGuid also reads the procedure's parameter list from SQL Server catalog views.
 * RunAdminProcedure then executes a procedure with converted, positional parameter values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using Helper = ValtaTo.Utilities.Helper;
using System.Data;

namespace ValtaTo.DataLayer
{
    public class AdminToolDAL: BaseDAL
    {
        public int Id { get; set; }
        public Guid Guid { get; set; }
        public string ToolSPName { get; set; }
        public string ToolDescription { get; set; }
        public char Available { get; set; }
        /// <summary>
        /// Description to help users understand what kind of information will be returned by the Console utility
        /// after the Discover procedure is run.
        /// </summary>
        public string DiscoverHelpText { get; set; }

        public static void Initialize()
        {
            SchemaInitDAL.Initialize_AdminToolsSchema();
            SchemaInitDAL.ModifyAdminToolsTable();
        }

        /// <summary>
        /// Returns an empty list when userContext is null or holds neither permission. Otherwise
        /// returns tools with Available = 1, ordered by DisplayName.
        /// </summary>
        public List<DTO_AdminTool> GetAllAdminTools(DTO_User userContext)
        {
            List<DTO_AdminTool> tools = new List<DTO_AdminTool>();

            if (userContext != null && (userContext.IsFeatureAllowed(Helper.HLOperation.AdminTools_NonRestricted) || 
                userContext.IsFeatureAllowed(Helper.HLOperation.AdminTools_All)))
            {
                string query = "";
                
                // Users without AdminTools_All see only tools whose AccessType is above 1;
                // AdminTools_All shows all available tools.
                if(userContext.IsFeatureAllowed(Helper.HLOperation.AdminTools_NonRestricted) && !userContext.IsFeatureAllowed(Helper.HLOperation.AdminTools_All))
                {
                    query = " AND AccessType>1 ";
                }

                // Only the fixed AccessType clause is formatted into the SQL; it contains no
                // caller input.
                string sql = string.Format( @"SELECT CAST(Id AS int) AS Id, Guid, ToolSPName, ToolDescription, Available, CAST(AccessType AS int) AS AccessType, DiscoverHelpText, DisplayName FROM AdminTools
							WHERE Available = 1
                            {0}
                            ORDER BY DisplayName ", query);

                tools = Query<DTO_AdminTool>(sql);
            }
            return tools;
        }
        /// <summary>
        /// Returns a new empty DTO when the user lacks both permissions, and null when no available
        /// tool, within the user's access, has this Guid.
        /// </summary>
        public DTO_AdminTool GetAdminToolByGuid(Guid guid, DTO_User userContext)
        {
            DTO_AdminTool tool = new DTO_AdminTool();
            if (userContext != null && (userContext.IsFeatureAllowed(Helper.HLOperation.AdminTools_NonRestricted) || 
                userContext.IsFeatureAllowed(Helper.HLOperation.AdminTools_All)))
            {
                string query = "";

                if (userContext.IsFeatureAllowed(Helper.HLOperation.AdminTools_NonRestricted) && !userContext.IsFeatureAllowed(Helper.HLOperation.AdminTools_All))
                {
                    query = " AND AccessType>1 ";
                }

                string sql = string.Format(@"SElECT CAST(Id AS int) AS Id, Guid, ToolSPName, ToolDescription, Available, CAST(AccessType AS int) AS AccessType, DiscoverHelpText, DisplayName FROM AdminTools 
							WHERE Available = 1 
							AND Guid = @Guid {0}", query);
                var paramList = new Dictionary<string, object>();
                paramList["Guid"] = guid;

                tool = Query<DTO_AdminTool>(sql, paramList).FirstOrDefault();

                //adding param definitions
                if (tool!=null)
                {
                    // Reads the procedure's parameters in declaration order. The 'sysname' filter
                    // is needed because sysname shares its system_type_id with nvarchar, so the
                    // join would otherwise return each nvarchar parameter twice. Procedures are
                    // matched by name only, in any schema.
                    string sqlParams = @"SELECT 
						p.parameter_id as Position,
                        p.name AS Name,
                        t.name AS _DataType
                    FROM 
                        sys.parameters p
                    INNER JOIN 
                        sys.procedures pr ON p.object_id = pr.object_id
                    INNER JOIN 
                        sys.types t ON p.system_type_id = t.system_type_id
                    WHERE 
                        pr.name = @storedProcName  
                        AND t.name != 'sysname'
                    ORDER BY 
                        p.parameter_id";
                    // The Guid entry is removed so only @storedProcName is bound.
                    paramList.Clear();
                    paramList["storedProcName"]=tool.ToolSPName;
                    tool.ParamList = Query<DTO_AdminToolParam>(sqlParams, paramList);
                }
            }

            return tool;
        }

        /// <summary>
        /// Copies each DDTO_AdminToolParam into a new DTO_AdminToolParam, keeping list order.
        /// </summary>
        private static List<DTO_AdminToolParam> FillDtoAdminToolParams(List<DDTO_AdminToolParam> paramList)
        {
            List<DTO_AdminToolParam> ParamList = new List<DTO_AdminToolParam>();
            foreach(DDTO_AdminToolParam p in paramList)
            {
                DTO_AdminToolParam param = new DTO_AdminToolParam();
                param.Position = p.Position;
                param.Name = p.Name;
                param.Value = p.Value;
                param.DataType = p.DataType;
                param.IsNull = p.IsNull;

                ParamList.Add(param);
            }
            return ParamList;
        }

        public DataSet RunAdminProcedure(string storedProcName, List<DTO_AdminToolParam> storedProcParams)
        {
            DataSet dSet;
            // Doubling ']' keeps the whole name inside one bracketed identifier. A null name
            // becomes "EXEC dbo.[] ".
            string sql = "EXEC dbo.[" + storedProcName?.Replace("]", "]]") + "] ";
            var paramList = new Dictionary<string, object>();
            int paramIndex = 0;
            foreach (DTO_AdminToolParam param in storedProcParams)
            {
                if (param.IsNull)
                {
                    sql += "null,";
                    continue;
                }

                string paramName = "p" + paramIndex++;
                // Converts the value by its declared type; String, AnsiString and any unlisted
                // type are sent as strings.
                switch (param.DataType)
                {
                    case DbType.Boolean:
                        paramList[paramName] = Helper.ConvertToBool(param.Value);
                        break;
                    case DbType.DateTime:
                        paramList[paramName] = Helper.ConvertToDateTime(param.Value);
                        break;
                    case DbType.Decimal:
                        paramList[paramName] = Helper.ConvertToDecimal(param.Value);
                        break;
                    case DbType.Double:
                        paramList[paramName] = Helper.ConvertToDouble(param.Value);
                        break;
                    case DbType.Int32:
                        paramList[paramName] = Helper.ConvertToInt32(param.Value);
                        break;
                    case DbType.Int64:
                        paramList[paramName] = Helper.ConvertToLong(param.Value);
                        break;
                    case DbType.String:
                    case DbType.AnsiString:
                    default:
                        paramList[paramName] = Helper.ConvertToString(param.Value);
                        break;
                }
                sql += "@" + paramName + ",";
            }

            // Drops the trailing comma. With no parameters it drops the space after "]" instead,
            // leaving "EXEC dbo.[name]".
            sql = sql.Remove(sql.Length - 1);
            System.Diagnostics.Stopwatch dbPerf = new System.Diagnostics.Stopwatch();
            dbPerf.Start();
            dSet = Query(sql, paramList);
            dbPerf.Stop();
            // Logs the elapsed query time together with the procedure name.
            TracerHelper.DBPerf(string.Format("Dur-{0}:SP-{1}", dbPerf.Elapsed.ToString(), storedProcName), "Platform", "RunAdminProcedure");

            return dSet;
        }
    }
}
