using System.Data;
using System.Net;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using Microsoft.Data.SqlClient;
using Newtonsoft.Json.Linq;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataLayer;
/// <summary>
/// Every public fetch returns a map from table name to columns, rows, a one-item hidden flag list
/// and a one-item CCA flag list.
/// </summary>
public class GenericObjectViewerDAL : BaseDAL
{
    /// <summary>
    /// Initialize the schemas necessary
    /// </summary>
    public static void Initialize()
    {
        SchemaInitDAL.Initialize_GenericObjectViewer();
    }

    /// <summary>
    /// Returns smart objects from the database for the calling function
    /// What gets returned by this is a map of datatables to names and hide/iscc-a indicators.
    /// </summary>
    /// <param name="mdsColumnID"></param>
    /// <param name="storedProcParams"></param>
    /// <returns>Returns a map of data tables where the key is the table name and the list is the columns</returns>
    public static Dictionary<string, Tuple<List<String>, List<List<Object>>, List<Int32>, List<Int32>>> getSmartObjectData(int mdsColumnID, JObject storedProcParams)
    {
        // Only the first drill-through setting id above -1 that resolves to a setting is used; the
        // rest are ignored.
        string sql = "SELECT fk_ocvId FROM MetaDataDrillThruSetColumn mdsc WHERE mdsc.Id = @mdsColumnID;";
        Dictionary<string, object> param = new Dictionary<string, object>();
        param["mdsColumnID"] = mdsColumnID;

        List<Int32> ocvSettingIds = null;

        ocvSettingIds = GenericObjectViewerDAL.Query<Int32>(sql, param);

        foreach (var ocvSettingId in ocvSettingIds)
        {
            if (ocvSettingId > -1)
            {
                DTO_OCVSettings newSetting = OCVSettingsDAL.GetOCVSettingFromId(ocvSettingId);

                if (newSetting != null)
                {
                    return getSmartDataFromStoredProcedure(newSetting.StoredProcedure, storedProcParams);
                }
            }
        }

        // Null means no usable setting was found, not that the procedure returned nothing.
        return null;
    }

    /// <summary>
    /// Same lookup as getSmartObjectData, but passes a single key instead of a JSON parameter set.
    /// </summary>
    public static Dictionary<string, Tuple<List<String>, List<List<Object>>, List<Int32>, List<Int32>>> getObject(int mdsColumnID, Object key)
    {
        string sql = "SELECT fk_ocvId FROM MetaDataDrillThruSetColumn mdsc WHERE mdsc.Id = @mdsColumnID;";
        Dictionary<string, object> param = new Dictionary<string, object>();
        param["mdsColumnID"] = mdsColumnID;

        List<Int32> ocvSettingIds = null;

        ocvSettingIds = GenericObjectViewerDAL.Query<Int32>(sql, param);

        foreach (var ocvSettingId in ocvSettingIds)
        {
            if (ocvSettingId > -1)
            {
                DTO_OCVSettings newSetting = OCVSettingsDAL.GetOCVSettingFromId(ocvSettingId);

                if (newSetting != null)
                {
                    return getDataFromStoredProcedure(newSetting.StoredProcedure, key);
                }
            }
        }

    return null;
    }

    /// <summary>
    /// This gets the data from the specified stored procedure
    /// </summary>
    /// <param name="storedProcedure"></param>
    /// <param name="key"></param>
    /// <returns></returns>
    public static Dictionary<string, Tuple<List<String>, List<List<Object>>, List<Int32>, List<Int32>>> getDataFromStoredProcedure(string storedProcedure, Object key)
    {
        string sql = "Exec " + storedProcedure + " ";
        string keyStr = key.ToString();
        Dictionary<string, object> param = new Dictionary<string, object>();

        // An empty key executes the procedure with no arguments.
        if (!string.IsNullOrEmpty(keyStr))
        {
            // Removes every "|str" marker from the key; for example "42|str" becomes "42".
            keyStr = keyStr.Replace("|str", "");
            sql += "@key";
            param["key"] = keyStr;
        }
        else
        {
            sql += keyStr;
        }

        try
        {
            DataSet ds = Query(sql, param);
            return getDictionaryFromDataset(ds);
        }
        catch (Exception ex)
        {
            ErrorHandler.AppHandleError(ex, "OCV User (Unknown)", "");
            throw ex;
        }
    }

    /// <summary>
    /// This gets the data from the specified stored procedure
    /// </summary>
    /// <param name="storedProcedure"></param>
    /// <param name="storedProcParams"></param>
    /// <returns></returns>
    /// <exception cref="FoundationsException"></exception>
    public static Dictionary<string, Tuple<List<String>, List<List<Object>>, List<Int32>, List<Int32>>> getSmartDataFromStoredProcedure(string storedProcedure, JObject storedProcParams)
    {
        // String values become numbered parameters p0, p1 and so on; integer values are written
        // into the SQL text; other token types are skipped.
        string sql = $"EXEC {storedProcedure} ";
        Dictionary<string, object> param = new Dictionary<string, object>();
        int paramIndex = 0;

        foreach (JProperty prop in storedProcParams.Properties())
        {
            switch (prop.Value.Type)
            {
                case JTokenType.String:
                    string paramName = "p" + paramIndex++;
                    sql = sql + "@" + paramName + ",";
                    param[paramName] = prop.Value?.ToString();
                    break;
                case JTokenType.Integer:
                    sql = sql + prop.Value?.ToString() + ",";
                    break;
            }
        }

        // Drops the trailing comma; with no usable properties it drops the space after the
        // procedure name instead.
        sql = sql.Substring(0, sql.Length - 1);

        try
        {
            DataSet ds = Query(sql, param);
            return getDictionaryFromDataset(ds);
        }
        catch (SqlException ex)
        {
            ErrorHandler.AppHandleError(ex, SafeToString(storedProcedure));

            // Handle case where stored procedure error - the sql message would be 248 (for numeric issues) or 245 for incorrect key value types
            if ((ex.Number == 248) || ex.Number == 245)
            {
                throw new FoundationsException("Invalid Data", $" : The key entered is either not valid or is out of range. Please enter valid data");
            }
            else
            {
                throw new FoundationsException("SQL WITH BAD DATA", ex.Message);
            }
        }
        catch (Exception ex)
        {
            ErrorHandler.AppHandleError(ex, "OCV User (Unknown)", "");
            throw;
        }
    }

    /// <summary>
    /// Gets data for forms from a stored procedure that recieves key , userId and form name as inputs and returns the form dats
    /// </summary>
    /// <param name="storedProcedure"></param>
    /// <param name="storedProcParams"></param>
    /// <returns></returns>
    /// <exception cref="FoundationsException"></exception>
    public static StoredProcResults getFormDataFromStoredProcedure(string storedProcedure, JObject storedProcParams)
    {
        try
        {
            Dictionary<string, Object> param = new Dictionary<string, Object>();

            // Each of key, formName and userId must be present in the JSON, or the ToString call
            // throws and reaches the general catch.
            param["key"] = ((object)storedProcParams["key"]).ToString();
            param["formName"] = ((object)storedProcParams["formName"]).ToString();
            param["userId"] = ((object)storedProcParams["userId"]).ToString();

            StoredProcResults results = RunStoredProcedure(storedProcedure, param);
            return results;
        }
        catch (SqlException ex)
        {
            // Handle case where stored procedure error - the sql message would be 248 (for numeric issues) or 245 for incorrect key value types
            if ((ex.Number == 248) || ex.Number == 245)
            {
                throw new FoundationsException("Invalid Data", " : The key entered is either not valid or is out of range. Please enter valid data");
            }
            else
            {
                throw new FoundationsException("SQL WITH BAD DATA", ex.Message);
            }
        }
        catch (Exception ex)
        {
            ErrorHandler.AppHandleError(ex, "OCV User (Unknown)", "");
            throw;
        }
    }

    /// <summary>
    /// Private helper used in both actual and smart SP calls.
    /// Returns a map of data tables where the key is the table name and the value is a List<Str,Str> that is the columns and list of values
    /// </summary>
    /// <param name="dataSet"></param>
    /// <returns></returns>
    /// <exception cref="FoundationsException"></exception>
    private static Dictionary<string, Tuple<List<String>, List<List<Object>>, List<Int32>, List<Int32>>> getDictionaryFromDataset(DataSet dataSet)
    {
        Dictionary<string, Tuple<List<String>, List<List<Object>>, List<Int32>, List<Int32>>> bigMap = new Dictionary<string, Tuple<List<String>, List<List<Object>>, List<Int32>, List<Int32>>>();
        int i = 0;

        // The first table describes the following ones: row n holds the name, hidden and
        // isCCDASection values for table n plus one.
        if (dataSet.Tables.Count > 0)
        {
            DataTable objectData = dataSet.Tables[0];

            // i tracks the table position, so objectData.Rows[i - 1] is the describing row for the
            // current table.
            foreach (DataTable dt in dataSet.Tables)
            {
                // First table contains OCV data 
                if (i == 0)
                {
                    i++;
                    continue;
                }

                List<String> columnHeaders = new List<String>();

                foreach (DataColumn col in dt.Columns)
                {
                    columnHeaders.Add(col.Caption);
                }

                List<List<Object>> rows = new List<List<Object>>();

                foreach (DataRow dataRow in dt.Rows)
                {
                    rows.Add(new List<Object>(dataRow.ItemArray));
                }

                int isHidden = 0;
                // Flags compare case-insensitively to "yes"; a missing field defaults to "no",
                // giving 0.
                if (Helper.SafeGetDataRowFieldValue(objectData.Rows[i - 1], "hidden", "no").ToLower() == "yes")
                {
                    isHidden = 1;
                }
                var HideList = new List<int>();
                HideList.Add(isHidden);


                // are these smart objects cc-a sections
                int isCCA = 0;
                if (Helper.SafeGetDataRowFieldValue(objectData.Rows[i - 1], "isCCDASection", "no").ToLower() == "yes")
                {
                    isCCA = 1;
                }
                var iscca = new List<int>();
                iscca.Add(isCCA);


                // The table name comes from the first column of the describing row; a repeated
                // name overwrites the earlier entry.
                bigMap[(string)objectData.Rows[i - 1].ItemArray[0]] = new Tuple<List<String>, List<List<Object>>, List<Int32>, List<Int32>>(columnHeaders, rows, HideList, iscca);
                i++;
            }
            return bigMap;
        }
        else
        {
            // An empty data set is raised as a server error rather than returned as an empty map.
            throw new FoundationsException(HttpStatusCode.InternalServerError, "Object Viewer did not fetch any data.", "Please contact Foundations Admin to configure OCV.");
        }
    }
}
