/*
 * Reads metadata-driven lookup values, value counts and aggregate definitions from SQL Server and
 * maps them into DTOs. GetMetaDataValueList and GetMetaDataValueListCount first read one field's
 * configuration (column, table, join key, alias, extra filter, data type) from MetaDataField,
 * MetaDataPaletteConfiguration and MetadataTable. They then build a second query: string-typed
 * fields read their own dimension table, and other types read rows of that data type from
 * vwMetaDataFilter. GetMetaDataLookUp returns similar configuration through ref parameters, and
 * GetMetaDataValue uses it to turn one stored filter id back into a display value. The remaining
 * methods read aggregate definitions, copy row values into DTO_MetaData and find filter ids by
 * pattern.
 */
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using Microsoft.Data.SqlClient;
using System.Data;
using System.Text.RegularExpressions;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataLayer;

public partial class MetaDataDAL : BaseDAL
{
    #region MetaData
    /// <summary>
    /// Builds and runs a two-step query that returns the selectable values for field key
    /// metaDataId. Optional search text adds LIKE conditions and, for string types, relevance
    /// ordering. AdditionalCondition is appended verbatim only in the string-type branch, directly
    /// after the filter with no separator, so it must supply its own leading space and AND.
    /// </summary>
    public static List<DTO_MetaDataValue> GetMetaDataValueList(int metaDataId, HLMetaDataValueType metaDataValueType, string filterValueList, string AdditionalCondition)
    {
        // If no configuration row is found these stay null, so the string-type test below fails
        // and the query falls back to vwMetaDataFilter with DataType = '' (null concatenates as
        // empty).
        string tablename = null;
        string hlDataType = null;
        string colname = null;
        string sqlfilter = null;
        string aliasname = null;


        string keyColumn = null;

        // DimensionTableJoinKey falls back to the table's PrimaryKeyName through isnull, and
        // tables are matched ignoring case and surrounding spaces; top 1 means only one
        // configuration row is ever used.
        string tablename_dimensiontablejoinkey = @"select distinct top 1 
                                        LTRIM(RTRIM(mdf.ColumnName)) as columnname, 
                                        LTRIM(RTRIM(isnull(mdf.DimensionTableJoinKey, mt.PrimaryKeyName))) as dimensiontablejoinkey, 
                                        LTRIM(RTRIM(mdf.TableName)) as tablename, 
                                        LTRIM(RTRIM(mdf.AliasName)) as aliasName, 
                                        mdf.SqlFilter as SqlControlFilter,
                                        m.DataType as datatype 
                                        from MetaDataField mdf 
                                        inner join MetaDataPaletteConfiguration m on m.Fieldkey = mdf.Fieldkey 
                                        inner join MetadataTable mt on UPPER(LTRIM(RTRIM(mt.TableName))) = UPPER(LTRIM(RTRIM(mdf.TableName)))
                                        where mdf.DeletedOn is null  AND m.DeletedOn is null and m.FieldKey=@fieldkey";


        var args = new Dictionary<string, object> { { "fieldkey", metaDataId } };
        var tablenameList = new List<DTO_MetaDataValueTableName>();
        tablenameList = Query<DTO_MetaDataValueTableName>(tablename_dimensiontablejoinkey, args);

        // Only the first configuration row is read, and every value is trimmed before it is
        // spliced into SQL text.
        if (tablenameList.Count() > 0)
        {
            tablename = Helper.ConvertToString(tablenameList[0].tablename).Trim();
            aliasname = Helper.ConvertToString(tablenameList[0].aliasName).Trim();
            hlDataType = Helper.ConvertToString(tablenameList[0].datatype).Trim();
            colname = Helper.ConvertToString(tablenameList[0].columnname).Trim();
            sqlfilter = Helper.ConvertToString(tablenameList[0].SqlControlFilter).Trim();
            keyColumn = Helper.ConvertToString(tablenameList[0].dimensiontablejoinkey).Trim();


        }
        string tablenameSql = string.Empty;

        // String types select straight from the dimension table, under the configured alias or dm
        // when none is set. DisplayOrder is the constant 0 here, so these rows are later ordered
        // by DisplayText instead.
        if (hlDataType == HLDataType.HLUnicodeStringValue.ToString() || hlDataType == HLDataType.HLStringValue.ToString())
        {
            tablenameSql = "select  '" + hlDataType + "' as DataType ," + colname + " as DisplayText , 0 as DisplayOrder ," + keyColumn + " as KeyValue" +
                " " + " from " + tablename + " " + (IsNullOrEmpty(aliasname) ? "dm" : aliasname) + "  where Available=1 " + (sqlfilter != string.Empty ? "AND " + sqlfilter : "") + AdditionalCondition;
        }
        else
        {
            // Non-string types overwrite the configured column, table and key so that the query
            // reads the shared vwMetaDataFilter view, and any search below matches DisplayText.
            colname = "DisplayText";
            tablename = "vwMetaDataFilter";
            keyColumn = "Id";

            tablenameSql = " select  dm.DataType as DataType, dm." + colname + " as DisplayText , dm.DisplayOrder as DisplayOrder, dm." + keyColumn + " as KeyValue " +
                " from " + tablename + " dm where dm.Available = 1 and dm.DataType = '" + hlDataType + "' and HideInPalette=0 ";
        }
        // Collects the parameters for both the search conditions and the ordering; it is passed as
        // null when nothing was added.
        var orderArgs = new Dictionary<string, object>();
        // Search text containing a comma is split into comma-separated phrases; otherwise it is
        // split into space-separated words. Each piece becomes its own %piece% parameter, and the
        // pieces are ORed. Example: "north east, west" gives the patterns %north east% and %west%,
        // while "north east" gives %north% OR %east%.
        if (!string.IsNullOrWhiteSpace(filterValueList))
        {
            tablenameSql += " AND ( ";
            var likeConditions = string.Empty;
            var filterIndex = 0;
            var wordFilterConditionList = filterValueList.Trim().Split(',').ToList();
            if (wordFilterConditionList.Count > 1)
            {
                foreach (var filterValue in wordFilterConditionList)
                {
                    var filterParam = "filterValue" + filterIndex++;
                    orderArgs[filterParam] = "%" + filterValue.Trim() + "%";
                    likeConditions += HelperDAL.SuffixString(likeConditions, " OR ");
                    // The column is qualified with the configured alias or with dm, which must
                    // match the alias used in the FROM clause built above.
                    likeConditions += " ( " + (IsNullOrEmpty(aliasname) ? "dm." : (aliasname + ".")) + colname;
                    likeConditions += " LIKE @" + filterParam + " ";
                    likeConditions += " ) ";
                };
            }
            else
            {
                var filterValues = filterValueList.Trim().Split(' ').ToList();
                foreach (var filterValue in filterValues)
                {
                    var filterParam = "filterValue" + filterIndex++;
                    orderArgs[filterParam] = "%" + filterValue.Trim() + "%";
                    likeConditions += HelperDAL.SuffixString(likeConditions, " OR ");
                    likeConditions += " ( " + (IsNullOrEmpty(aliasname) ? "dm." : (aliasname + ".")) + colname;
                    likeConditions += " LIKE @" + filterParam + " ";
                    likeConditions += " ) ";
                };
            }
            tablenameSql += likeConditions + " ) ";
        }

        // For user filters on string types a synthetic row with the fixed text and key 900001 is
        // added, but only when the field's palette configuration has ShowUserSettingsFilter = 'Y'.
        // That row has its own WHERE clause, so the search conditions do not remove it. UNION
        // drops duplicate rows.
        if (metaDataValueType == HLMetaDataValueType.UserFilter)
        {
            if (hlDataType == HLDataType.HLUnicodeStringValue.ToString() || hlDataType == HLDataType.HLStringValue.ToString())
            {
                tablenameSql += @" UNION 
                        SELECT M.Datatype, '- personalized via user setting -' as DisplayText, 
                        0 as DisplayOrder, '900001' as KeyValue 
                        FROM MetaDataPaletteConfiguration M
	                        WHERE M.DeletedOn is null AND FieldKey = " + metaDataId.ToString() + " AND ShowUserSettingsFilter = 'Y'";
            }
        }
        // String types with search text are wrapped in a derived table fl so the combined result,
        // including any UNION row, can be ranked by relevance.
        if (hlDataType == HLDataType.HLUnicodeStringValue.ToString() || hlDataType == HLDataType.HLStringValue.ToString())
        {
            // The capture group keeps the separators in the split result; the whitespace ones are
            // removed, but commas survive, and that is how the next line detects comma input.
            var wordFilterCondition = string.IsNullOrWhiteSpace(filterValueList) ? new List<string>() : Regex.Split(filterValueList.Trim(), @"(\s|,)").Where(x => !string.IsNullOrWhiteSpace(x)).ToList();
            if (wordFilterCondition.Count > 0)
            {
                // When a comma was present the raw comma split is used instead, so phrases stay
                // whole as in the filter above. These pieces are not trimmed.
                wordFilterCondition = wordFilterCondition.Contains(",") ? filterValueList.Trim().Split(',').ToList() : wordFilterCondition;
                tablenameSql = "select * from ( " + tablenameSql + " ) fl ORDER BY CASE";
                // Rank 1 is an exact match on the terms joined with ", "; for "north east" that is
                // DisplayText = "north, east". Rank 2 requires both of the first two terms, rank 3
                // either one, rank 4 everything else, and ties are ordered by DisplayText.
                orderArgs["orderAll"] = string.Join(", ", wordFilterCondition);
                tablenameSql += " WHEN DisplayText = @orderAll THEN 1";
                if (wordFilterCondition.Count > 1)
                {
                    orderArgs["orderFirst"] = "%" + wordFilterCondition[0] + "%";
                    orderArgs["orderSecond"] = "%" + wordFilterCondition[1] + "%";
                    tablenameSql += " WHEN DisplayText LIKE @orderFirst AND DisplayText LIKE @orderSecond THEN 2";
                }
                // This uses the same guard as the block above, so @orderFirst and @orderSecond are
                // only referenced when they have been added; with a single term only ranks 1 and 4
                // apply.
                if (wordFilterCondition.Count > 1)
                    tablenameSql += " WHEN DisplayText LIKE @orderFirst OR DisplayText LIKE @orderSecond THEN 3";
                tablenameSql += " ELSE 4 END, DisplayText";

            }
            else
            {
                tablenameSql += " ORDER BY DisplayText ";
            }
        }
        else
        {
            // Non-string types keep the view's configured DisplayOrder; the dm alias is valid here
            // because the UNION row is only added for string types.
            tablenameSql += " order by dm.DisplayOrder ";
        }


        var returnValue = new List<DTO_MetaDataValue>();
        // Only DisplayText and KeyValue are read from each result row. MetaDataId is set to the
        // requested field key rather than read from the data.
        foreach (DataRow reader in Helper.GetDataSetRows(Query(tablenameSql, orderArgs.Count > 0 ? orderArgs : null)))
        {
            var oDO_MetaDataValue = new DTO_MetaDataValue();
            oDO_MetaDataValue.MetaDataId = metaDataId;
            oDO_MetaDataValue.DisplayText = Helper.ConvertToString(Helper.GetDataRowFieldValue(reader, "DisplayText")).Trim();
            oDO_MetaDataValue.KeyValue = Helper.ConvertToInt32(Helper.GetDataRowFieldValue(reader, "KeyValue"));
            returnValue.Add(oDO_MetaDataValue);
        };
        return returnValue;
    }

    /// <summary>
    /// Counts the distinct values that GetMetaDataValueList would offer for the same field. Unlike
    /// the list method, it always uses the alias dm, ignores AdditionalCondition, and matches the
    /// whole search text as one substring without splitting it into words.
    /// </summary>
    public static int GetMetaDataValueListCount(int metaDataId, HLMetaDataValueType metaDataValueType, string filterValueList)
    {
        string tablename = null;
        string hlDataType = null;
        string colname = null;
        string sqlfilter = null;
        string tablename_dimensiontablejoinkey = @"select distinct top 1 
                                        LTRIM(RTRIM(mdf.ColumnName)) as columnname, 
                                        LTRIM(RTRIM(isnull(mdf.DimensionTableJoinKey, mt.PrimaryKeyName))) as dimensiontablejoinkey, 
                                        LTRIM(RTRIM(mdf.TableName)) as tablename, 
                                        mdf.SqlFilter as SqlControlFilter,
                                        m.DataType as datatype 
                                        from MetaDataField mdf 
                                        inner join MetaDataPaletteConfiguration m on m.Fieldkey = mdf.Fieldkey 
                                        inner join MetadataTable mt on UPPER(LTRIM(RTRIM(mt.TableName))) = UPPER(LTRIM(RTRIM(mdf.TableName)))
                                        where mdf.DeletedOn is null  AND m.DeletedOn is null and m.FieldKey=@fieldkey";

        var args = new Dictionary<string, object> { { "fieldkey", metaDataId } };
        var tablenameList = new List<DTO_MetaDataValueTableName>();
        tablenameList = Query<DTO_MetaDataValueTableName>(tablename_dimensiontablejoinkey, args);

        if (tablenameList.Count() > 0)
        {
            // tablename, datatype and columnname are trimmed directly, so the configuration row
            // must have non-null values for them.
            tablename = tablenameList[0].tablename.Trim();

            hlDataType = tablenameList[0].datatype.Trim();
            colname = tablenameList[0].columnname.Trim();
            sqlfilter = Helper.ConvertToString(tablenameList[0].SqlControlFilter).Trim();
        }


        var tablenameSql = string.Empty;

        if (hlDataType == HLDataType.HLUnicodeStringValue.ToString() || hlDataType == HLDataType.HLStringValue.ToString())
        {
            tablenameSql = "select count(  distinct dm." + colname + " ) as listcount  from " + tablename + " dm where dm.Available=1 " + (sqlfilter != string.Empty ? "AND " + sqlfilter : "");
        }
        else
        {
            colname = "DisplayText";
            tablename = "vwMetaDataFilter";
            tablenameSql = " select count ( distinct dm." + colname + " ) as listcount  from " + tablename + " dm where dm.Available = 1 and dm.DataType = '" + hlDataType + "' and HideInPalette = 0 ";
        }
        var countArgs = new Dictionary<string, object>();
        // Any non-empty text, including whitespace only, becomes one %text% pattern on the value
        // column.
        if (!string.IsNullOrEmpty(filterValueList))
        {
            countArgs["filterValue"] = "%" + filterValueList + "%";
            tablenameSql += " AND dm." + colname + " LIKE @filterValue ";
        }

        // UNION ALL keeps both counts even when they are equal, because plain UNION would
        // collapse, for example, 1 and 1 into one row. Summing then adds one for the synthetic
        // user-setting row when the flag is 'Y'; for example, 12 distinct values plus the flagged
        // row gives 13.
        if (metaDataValueType == HLMetaDataValueType.UserFilter)
        {
            if (hlDataType == HLDataType.HLUnicodeStringValue.ToString() || hlDataType == HLDataType.HLStringValue.ToString())
            {
                tablenameSql = "select sum(listcount) as listcount from ( " + tablenameSql + @" UNION ALL 
                        SELECT count(*) as listcount 
                        FROM MetaDataPaletteConfiguration M
	                        WHERE FieldKey = " + metaDataId.ToString() + " AND ShowUserSettingsFilter = 'Y' ) lc";
            }
        }

        var tablenameCount = Query(tablenameSql, countArgs.Count > 0 ? countArgs : null);
        // The count is read from the listcount column of the returned data set.
        int count = Helper.ConvertToInt32(Helper.GetDataSetFieldValue(tablenameCount, "listcount"));
        return count;
    }


    /// <summary>
    /// Loads a field's lookup configuration into the ref arguments. It searches by fieldname when
    /// that is non-empty and by fieldkey otherwise, and returns true when a row was found. When no
    /// row is found it returns false and leaves every ref argument unchanged. The three
    /// fact-related outputs are only assigned when Get_filterfromFact is set.
    /// </summary>
    public static bool GetMetaDataLookUp(int fieldkey, string fieldname, ref string tablename, ref string colname, ref string pkname, ref string sqlrestrictfilter, ref string datatype, ref bool isFilterFromFact, ref string FilterFromFact, ref string FactTableName, ref string FactTableJoinKey, ref string aliasname)
    {
        bool returnValue = true;
        // The palette configuration is left-joined, so a lookup by key still matches fields
        // without a configuration row, because the joined m.DeletedOn is then null. A lookup by
        // name needs m.FieldName and so requires a configuration row.
        string _metaDataLookUpForValues =
                                 @" select distinct m.datatype, LTRIM(RTRIM(mdf.tablename)) as tablename, LTRIM(RTRIM(mt.PrimaryKeyName)) as PrimaryKeyName, LTRIM(RTRIM(mdf.ColumnName)) as ColumnName, LTRIM(RTRIM(mdf.SqlFilter)) as SqlFilter 
                                    , mdf.Get_filterfromFact as Get_filterfromFactBool, LTRIM(RTRIM(mdf.Fact_Filter)) as Fact_Filter, 
                                    LTRIM(RTRIM(isnull(mdf.Facttablename, mdf.TableName))) as Facttablename, LTRIM(RTRIM(isnull(mdf.FactTableJoinKey, mt.PrimaryKeyName))) as FactTableJoinKey,
                                    mdf.aliasname as aliasname
                                    from metadatatable mt 
                                    inner join metadatafield mdf on UPPER(LTRIM(RTRIM(mdf.TableName))) = UPPER(LTRIM(RTRIM(mt.TableName)))
                                    left join MetaDataPaletteConfiguration m on m.fieldkey = mdf.Fieldkey " + (string.IsNullOrEmpty(fieldname) ?
" where mdf.DeletedOn is null  AND m.DeletedOn is null and mdf.FieldKey = @fieldkey " :
" where mdf.DeletedOn is null  AND m.DeletedOn is null and m.FieldName = @fieldname ");
        // Both parameters are always supplied, although the chosen WHERE clause references only
        // one of them.
        var args = new Dictionary<string, object> { { "fieldkey", fieldkey }, { "fieldname", fieldname } };
        var tablenameList = Query<DTO_MetaDataLookUp>(_metaDataLookUpForValues, args);
        if (tablenameList.Count > 0)
        {
            datatype = Helper.ConvertToString(tablenameList[0].datatype).Trim();
            tablename = Helper.ConvertToString(tablenameList[0].tablename).Trim();
            pkname = Helper.ConvertToString(tablenameList[0].PrimaryKeyName).Trim();
            colname = Helper.ConvertToString(tablenameList[0].ColumnName).Trim();
            sqlrestrictfilter = Helper.ConvertToString(tablenameList[0].SqlFilter).Trim();
            isFilterFromFact = tablenameList[0].Get_filterfromFact;
            // aliasname is not trimmed, unlike the other outputs.
            aliasname = Helper.ConvertToString(tablenameList[0].aliasname);

            if (isFilterFromFact)
            {
                FilterFromFact = Helper.ConvertToString(tablenameList[0].Fact_Filter).Trim();
                FactTableName = Helper.ConvertToString(tablenameList[0].Facttablename).Trim();
                FactTableJoinKey = Helper.ConvertToString(tablenameList[0].FactTableJoinKey).Trim();

            }
            returnValue = true;
        }
        else returnValue = false;
        return returnValue;
    }

    /// <summary>
    /// Resolves the stored filter id _internal_types_filterlookup into its display value, returning
    /// null when the id is 0. String types look up their dimension table by field name and match
    /// the id against the table's primary key. Other types read the id from vwMetadataFilter, which
    /// also returns its SqlFilterCondition.
    /// </summary>
    public static DTO_MetaDataValue GetMetaDataValue(DTO_VisualUnitDetail adetail)
    {

        if (adetail._internal_types_filterlookup == 0) return null;


        var tablenameList = new List<DTO_MetaDataValue>();
        string sqlParent = string.Empty;
        string tablenameSql = string.Empty;
        if (adetail.MetaData.DataType == HLDataType.HLUnicodeStringValue || adetail.MetaData.DataType == HLDataType.HLStringValue)
        {
            string tablename = string.Empty;
            string colname = string.Empty;
            string pkname = string.Empty;
            string sqlrestrictfilter = string.Empty;
            string datatype = string.Empty;
            bool isFilterFromFact = false;
            string FilterFromFact = string.Empty;
            string FactTableName = string.Empty;
            string FactTableJoinKey = string.Empty;
            string aliasname = string.Empty;


            // Passing -1 as the key means the lookup goes by FieldName; the boolean result is not
            // checked, so on a miss the ref strings keep their empty initial values.
            GetMetaDataLookUp(-1, adetail.MetaData.FieldName,
                ref tablename, ref colname, ref pkname, ref sqlrestrictfilter
            , ref datatype, ref isFilterFromFact, ref FilterFromFact, ref FactTableName, ref FactTableJoinKey, ref aliasname);


            // For string types the returned SqlFilter is the SQL literal '''', a one-character
            // string holding a single quote, not a stored filter condition.
            tablenameSql = "select distinct dname." + colname + " as FriendlyName, dname." + pkname + "  as KeyValue, '''' as SqlFilter " +
               " from " + tablename + " dname\r\n" +
               "where dname.Available = 1 AND dname." + pkname + " = @_id " + (sqlrestrictfilter != string.Empty ? "AND " + sqlrestrictfilter : "") +
               " order by FriendlyName";
            var lookupArgs = new Dictionary<string, object> { { "_id", adetail._internal_types_filterlookup } };
            tablenameList = Query<DTO_MetaDataValue>(tablenameSql, lookupArgs);
        }
        else
        {
            tablenameSql = "select DisplayText as FriendlyName, Id as KeyValue, SqlFilterCondition as SqlFilter from vwMetadataFilter where Id = @_id";
            var args = new Dictionary<string, object> { { "_id", adetail._internal_types_filterlookup } };
            tablenameList = Query<DTO_MetaDataValue>(tablenameSql, args);
        }


        // If several rows match, the last one in the returned order wins; with no rows the method
        // returns null.
        DTO_MetaDataValue returnValue = null;
        foreach (var reader in tablenameList)
        {
            returnValue = reader;
        }
        return returnValue;
    }
    #endregion
    /// <summary>
    /// Returns every aggregate defined for one data type, ordered by function name. The enum name
    /// is embedded as a quoted literal, and DataType and DefaultFunction are returned under the
    /// names DataTypeString and DefaultChar.
    /// </summary>
    public static List<DTO_MetaDataAggregate> GetMetaDataAggregateList(HLDataType hlDataType)
    {
        string tablenameSql = @"SELECT Id,
                            DataType as DataTypeString,
                            AggregateFunction,
                            SQLAggregateFunction,
                            DefaultFunction as DefaultChar,
                            AggregationType

                                FROM vwMetaDataAggregate
                                WHERE DataType = '" + hlDataType.ToString() + "'  ORDER BY AggregateFunction";
        var returnValue = new List<DTO_MetaDataAggregate>();
        returnValue = Query<DTO_MetaDataAggregate>(tablenameSql, null);
        return returnValue;
    }

    /// <summary>
    /// Returns the single aggregate for a data type and function, both passed as enum-name
    /// parameters. Its column aliases (…toString) differ from those in GetMetaDataAggregateList, so
    /// the two methods fill different DTO properties. It never returns null: on no match it returns
    /// a newly constructed DTO_MetaDataAggregate.
    /// </summary>
    public static DTO_MetaDataAggregate GetMetaDataAggregate(HLDataType hlDataType, HLAggregateFunction aggregateFunction)
    {
        string tablenameSql = @"SELECT Id,
                            DataType as DataTypeString,
                            AggregateFunction as AggregateFunctiontoString,
                            SQLAggregateFunction as SqlAggregateFunctiontoString,
                            DefaultFunction as DefaultChar,
                             AggregationType as AggregationTypetoString

                                FROM vwMetaDataAggregate
                                WHERE DataType = @hlDataType
                                and AggregateFunction = @aggregateFunction
                                ORDER BY AggregateFunction";
        var args = new Dictionary<string, object>
        {
            { "hlDataType", hlDataType.ToString() },
            { "aggregateFunction", aggregateFunction.ToString() },
        };
        var returnValue = Query<DTO_MetaDataAggregate>(tablenameSql, args);
        var aderowDefault = new DTO_MetaDataAggregate();
        if (returnValue.Count > 0)
        {
            return returnValue[0];
        }
        else return aderowDefault;
    }

    /// <summary>
    /// Copies a master row into DTO_MetaData. ScaleId falls back to the field's own key when it
    /// converts to 0; for example, ScaleId null with FieldKey 42 gives ScaleId 42. FunctionName is
    /// stored as FunctionName_forhavingclause.
    /// </summary>
    public static DTO_MetaData GetMetaDataFromReader(DTO_VisualUnitDetail_Master result)
    {
        var returnValue = new DTO_MetaData();
        returnValue.FieldKey = result.FieldKey;
        returnValue.CategoryName = result.CategoryName;
        returnValue.FieldName = result.FieldName;
        returnValue.FieldDesc = result.FieldDesc;
        int scaleId = Helper.ConvertToInt32(result.ScaleId);
        returnValue.ScaleId = scaleId != 0 ? scaleId : returnValue.FieldKey;
        returnValue.RankOrganizer = result.RankOrganizer;
        returnValue.DataType = Helper.EnumParse<HLDataType>(result.DataType, true);
        returnValue.FunctionName_forhavingclause = Helper.ConvertToString(result.FunctionName).Trim();
        returnValue.FunctionNameText = Helper.ConvertToString(result.FunctionNameText).Trim();
        returnValue.DisplayInPalette = Helper.ConvertToBool(result.DisplayInPalette);
        return returnValue;
    }
    /// <summary>
    /// Builds a DTO_MetaData with column, table and fact-table details from a DataRow. Each string
    /// is trimmed, and the alias names are also upper-cased. ScaleId uses the same FieldKey
    /// fallback as GetMetaDataFromReader.
    /// </summary>
    public static DTO_MetaData GetMetaDataWithColumnDetailsFromReader(DataRow reader)
    {
        var returnValue = new DTO_MetaData();
        returnValue.FieldKey = Helper.ConvertToInt32(Helper.GetDataRowFieldValue(reader, "FieldKey"));
        returnValue.CategoryName = Helper.ConvertToString(Helper.GetDataRowFieldValue(reader, "CategoryName")).Trim();
        returnValue.FieldName = Helper.ConvertToString(Helper.GetDataRowFieldValue(reader, "FieldName")).Trim();
        returnValue.FieldDesc = Helper.ConvertToString(Helper.GetDataRowFieldValue(reader, "FieldDesc")).Trim();

        int scaleId = Helper.ConvertToInt32(Helper.GetDataRowFieldValue(reader, "ScaleId"));
        returnValue.ScaleId = scaleId != 0 ? scaleId : returnValue.FieldKey;

        returnValue.RankOrganizer = Helper.ConvertToInt32(Helper.GetDataRowFieldValue(reader, "RankOrganizer"));
        returnValue.DataType = Helper.EnumParse<HLDataType>(Helper.GetDataRowFieldValue(reader, "DataType"), true);
        returnValue.SqlColumnFunction = Helper.ConvertToString(Helper.GetDataRowFieldValue(reader, "FunctionName")).Trim();
        returnValue.FunctionNameText = Helper.ConvertToString(Helper.GetDataRowFieldValue(reader, "FunctionNameText")).Trim();
        // FunctionNameText is stored both as FunctionNameText and as SqlColumnFunctionText.
        returnValue.SqlColumnFunctionText = returnValue.FunctionNameText;
        returnValue.DrillThruType = Helper.ConvertToString(Helper.GetDataRowFieldValue(reader, "DrillThruType")).Trim();
        returnValue.DrillThruDefault = Helper.ConvertToString(Helper.GetDataRowFieldValue(reader, "DrillThruDefault")).Trim();

        // Count and string fields get the distinct keyword for their column; every other data type
        // gets an empty string.
        switch (returnValue.DataType)
        {
            case HLDataType.HLCount:
            case HLDataType.HLStringValue:
            case HLDataType.HLUnicodeStringValue:
                returnValue.SqlColumnName1_distinct = "distinct";
                break;
            default:
                returnValue.SqlColumnName1_distinct = "";
                break;
        }
        returnValue.SqlColumnName1 = Helper.ConvertToString(Helper.GetDataRowFieldValue(reader, "ColumnName")).Trim();
        returnValue.SqlTableName1 = Helper.ConvertToString(Helper.GetDataRowFieldValue(reader, "TableName")).Trim();
        returnValue.SqlTableName1_PK = Helper.ConvertToString(Helper.GetDataRowFieldValue(reader, "PrimaryKeyName")).Trim();
        returnValue.SqlAliasName1 = Helper.ConvertToString(Helper.GetDataRowFieldValue(reader, "AliasName")).Trim().ToUpper();

        returnValue.SqlFactTableName = Helper.ConvertToString(Helper.GetDataRowFieldValue(reader, "FactTableName")).Trim();
        returnValue.SqlFactTableName_PK = Helper.ConvertToString(Helper.GetDataRowFieldValue(reader, "FactTableName_PK")).Trim();
        returnValue.SqlFactGroupName = Helper.ConvertToString(Helper.GetDataRowFieldValue(reader, "FactDrillGroup")).Trim();
        returnValue.SqlFactTableJoinKey = Helper.ConvertToString(Helper.GetDataRowFieldValue(reader, "FactTableJoinKey")).Trim();
        returnValue.SqlFactTableAliasName = Helper.ConvertToString(Helper.GetDataRowFieldValue(reader, "FactTableAliasName")).Trim().ToUpper();

        // The field name is FactDrillGroup + TableName + FieldKey with no separators; for example,
        // group "G", table "Region" and key 7 give "GRegion7".
        returnValue.SqlFieldName = returnValue.SqlFactGroupName + returnValue.SqlTableName1.ToString().Trim() + returnValue.FieldKey.ToString();
        returnValue.SqlFilter = Helper.ConvertToString(Helper.GetDataRowFieldValue(reader, "SqlFilter")).Trim();
        returnValue.FactFilter = Helper.ConvertToString(Helper.GetDataRowFieldValue(reader, "Fact_Filter")).Trim();
        returnValue.TableType = Helper.ConvertToString(Helper.GetDataRowFieldValue(reader, "TableType")).Trim();

        returnValue.IsFactColNonNullable = Helper.ConvertToBool(Helper.GetDataRowFieldValue(reader, "IsFactColNonNullable"));

        return returnValue;
    }

    /// <summary>
    /// Selects the metadata that is offered by default for a new visual unit. 'M' adds the
    /// Measurable = 'Y' condition, 'X', 'Y' and 'D' exclude HLCount, and every call requires
    /// AddNewVUDefault = 'Y'. Each appended condition starts with "and", so metaDataSqlWithColNames
    /// must end inside a WHERE clause.
    /// </summary>
    public List<DTO_MetaData> GetAddNewVUMetaData(char fieldType)
    {
        string measurable = fieldType == 'M' ? " and Measurable = 'Y' " : "";
        string dataType = ((fieldType == 'X') || (fieldType == 'Y') || (fieldType == 'D')) ? " and DataType <> 'HLCount' " : "";
        string tablenameSql = metaDataSqlWithColNames + measurable + dataType + " and AddNewVUDefault = 'Y'";
        var returnValue = new List<DTO_MetaData>();
        returnValue = Query<DTO_MetaData>(tablenameSql, null);
        return returnValue;

    }

    /// <summary>
    /// Returns at most one id (top 1): the available, non-hidden vwMetaDataFilter row of the given
    /// data type with the lowest DisplayOrder whose DisplayText matches. The list is empty when
    /// nothing matches. Pattern is inserted verbatim after "like", so the caller must pass a
    /// complete quoted SQL literal such as '%abc%'.
    /// </summary>
    public List<int> GetFilterforDataType(string datatype, string Pattern)
    {
        var returnvalue = new List<int>();
        var tablenameSql = " SELECT top 1 dm.Id as _internal_types_filterlookup " +
            " FROM vwMetaDataFilter dm WHERE dm.Available = 1 AND dm.DataType = @datatype " +
            "   AND dm.DisplayText like " + Pattern + " and HideInPalette=0 " +
            " ORDER BY dm.DisplayOrder ";
        var args = new Dictionary<string, object> { { "datatype", datatype } };
        returnvalue = Query<int>(tablenameSql, args);
        return returnvalue;
    }
}
