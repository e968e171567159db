/*
 * Reads dimension tables and database metadata through the inherited Query helpers. The dimension
 * reads keep only rows whose _key is above zero and whose available flag is 1, sort them ascending
 * by _key or by a caller-given column, and return either a string map or typed objects. The
 * metadata reads list stored procedures, databases and table names.
 */
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataLayer
{
    public class UtilityDAL : BaseDAL
    {
        public static Dictionary<string, string> getDimDictionary(string dimension, string column, string orderBy = "")
        {
	       
            Dictionary<string, string> result = new Dictionary<string, string>();
            string sql = "";

            // Example: dimension "dim_color" and column "name" with no orderBy give "SELECT _key,
            // name as column FROM dim_color where _key > 0 And available = 1 order by _key ASC".
            sql = "SELECT _key, " + column + " as column" + " FROM " + dimension
                + " where _key > 0" + " And " + "available = 1"
                + " order by " + (Helper.IsNullOrEmpty(orderBy) ? "_key" : orderBy) + " ASC";

            List<DTO_DimDictionary> dimList = new List<DTO_DimDictionary>();
            dimList = Query<DTO_DimDictionary>(sql);

            foreach (DTO_DimDictionary dim in dimList)
            {
                // Keys are stringified. A duplicate key is overwritten, so the row that comes
                // later in the sort order wins.
                result[Helper.ConvertToString(dim._key)] = dim.column;
            } // for each

            return result;
        }

        public static void Initialize(string defaultDatabase)
        {
        }

        public static List<string> GetAllStoredProcedures(string connectionString)
        {
            List<string> resultList = new List<string>();

            string sql = "SELECT name FROM sys.procedures";

            // Stored procedures are read through a context opened on the given connection string.
            // The using block disposes that context once the query returns.
            using (FoundationsContext context = new FoundationsContext(connectionString))
            {
                resultList = Query<string>(context, sql);
            }
            return resultList;
        }

        public static List<string> GetAllDatabases()
        {
            List<string> resultList = new List<string>();
            string sql = "SELECT name FROM sys.databases";

            // This call passes no context, unlike GetAllStoredProcedures.
            resultList = Query<string>(sql);
            return resultList;
        }

        public static List<string> GetAllTables()
        {
            List<string> resultList = new List<string>();

            string sql = $@"SELECT 
                                DISTINCT TABLE_NAME
                            FROM
                                INFORMATION_SCHEMA.TABLES;";

            resultList = Query<string>(sql);
            return resultList;
        }

        public static List<T> GetDimensionAsObjectList<T>(string dimTable, string orderBy = "") where T : new()
        {
            DataTable result = null;
            List<T> list = new List<T>();
            List<T> resultList;

            try
            {
                string sql = "";
                sql = "SELECT * FROM " + dimTable + " where _key > 0" 
                    + " And " + "available = 1" + " order by " + (Helper.IsNullOrEmpty(orderBy) ? "_key" : orderBy) 
                    + " ASC";

                resultList = Query<T>(sql);
            }
            catch(ValtaTo.Utilities.FoundationsException)
            {
                throw;
            }
            catch (Exception ex)
            {
                ValtaTo.Utilities.ErrorHandler.AppHandleError(ex, "API User", "");
                resultList = list;
            } 
            
            return resultList;
        }

       

    } // class
} // namespace
