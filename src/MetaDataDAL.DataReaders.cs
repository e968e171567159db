/*
 * Reads metadata palette configuration and its table and field mappings from the database,
 * returning them as DTO lists or single DTOs. Most methods build a SQL string, sometimes by
 * appending a fixed filter and ORDER BY to a shared base query field, then pass named values in a
 * dictionary to Query and map the rows onto DTOs. GetKeySet first calls
 * GetMetaDataLookUpWithColumnName to resolve the table, display column and key column, and only
 * then queries that table. GetMetaDataUserAttribute resolves a field's mapping, then fetches the
 * user's stored key values through UserDAL, and then builds a second query from both. Values pass
 * between these steps through ref parameters and local variables.
 */
#region References

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using System.Diagnostics;
#endregion References

namespace ValtaTo.DataLayer
{
    /// <summary>
    /// Data access class for metadata palette configuration.
    /// </summary>
    public partial class MetaDataDAL : BaseDAL
    {
        #region DataReader methods.

        /// <summary>
        /// Finds the key value for the drill-through column given by displayOrder and columnName
        /// whose display text matches filtervalue. The match uses LIKE, so any wildcards in
        /// filtervalue are applied by SQL Server. The result holds at most one DTO_FilterValue with
        /// only KeyValue set, trimmed, because the loop stops after the first row. A null or empty
        /// filtervalue gives an empty list, although the metadata lookup still runs first.
        /// </summary>
        public static List<DTO_FilterValue> GetKeySet(int displayOrder, string columnName, string filtervalue)
        {
            string sqlQuery = string.Empty;
            List<DTO_FilterValue> listKeySet = new List<DTO_FilterValue>();
            List<DTO_FilterValue> keySet = new List<DTO_FilterValue>();
            string tablename = string.Empty;
            string colname = string.Empty;
            string datatype = string.Empty;
            string pkname = string.Empty;
            string sqlrestrictfilter = string.Empty;
            bool isFilterFromFact = false;
            string FilterFromFact = string.Empty;
            string factTablename = string.Empty;
            string factTableJonKey = string.Empty;
            // The bool result is not checked. When no metadata row matches, tablename, colname and
            // pkname keep their empty initial values.
            GetMetaDataLookUpWithColumnName(0,null, ref tablename, ref colname, ref pkname, ref sqlrestrictfilter, ref datatype, ref isFilterFromFact, ref FilterFromFact, ref factTablename, ref factTableJonKey, displayOrder, columnName);

            if (!string.IsNullOrEmpty(filtervalue))
            {
                // The table and column names come from metadata and are joined into the text as
                // identifiers. Only filtervalue is passed as a bound parameter.
                sqlQuery = "SELECT distinct " + colname + " as DisplayText, " + pkname + " as _keyvalue FROM " + tablename + " dm " +
                    " WHERE " + colname + " like (@filtervalue) ";

                Dictionary<string, object> pars = new Dictionary<string, object>
                {
                    { "filtervalue", filtervalue }
                };

                System.Diagnostics.Stopwatch outerStopWatch = new System.Diagnostics.Stopwatch();
                outerStopWatch.Start();

                // The column is read by its alias "_keyvalue", so the name must match the alias in
                // the SELECT above.
                foreach (DataRow drKeyset in Helper.GetDataSetRows(BaseDAL.Query(sqlQuery, pars)))
                {

                    DTO_FilterValue keysetDTO = new DTO_FilterValue();
                    keysetDTO.KeyValue = Helper.ConvertToString(Helper.GetDataRowFieldValue(drKeyset, @"_keyvalue")).Trim();
                    listKeySet.Add(keysetDTO);
                    displayOrder = displayOrder + 1;
                    break;
                }

                outerStopWatch.Stop();
            }
            return listKeySet;
        }
        /// <summary>
        /// Fills the ref outputs from the first row of a metadata lookup keyed by displayOrder and
        /// columnName. Returns true when a row exists. Returns false when none does, leaving every
        /// ref value as the caller passed it. FilterFromFact, FactTableName and FactTableJoinKey
        /// are written only when Get_filterfromFact is true; otherwise they also keep the caller's
        /// values.
        /// </summary>
        private static bool GetMetaDataLookUpWithColumnName(int fieldkey ,
            string fieldname,
            ref string tablename,
            ref string colname,
            ref string pkname,
            ref string sqlrestrictfilter,
            ref string datatype,
            ref bool isFilterFromFact,
            ref string FilterFromFact,
            ref string FactTableName,
            ref string FactTableJoinKey,
             int displayOrder = -2,
            string columnName = "")
        {
            // The subquery is compared with "=", so the DISTINCT MetadataId values for the display
            // order and field name must be a single value. SQL Server raises an error if the
            // subquery returns more than one. m is LEFT JOINed, so a field with no palette row
            // still passes "m.DeletedOn is null" and comes back with a null datatype.
            string sql = @"SELECT DISTINCT
                              LTRIM(RTRIM(m.datatype)),
                              LTRIM(RTRIM(mt_t.TableName)),
                              LTRIM(RTRIM(mt_t.PrimaryKeyName)),
                              LTRIM(RTRIM(mdf.ColumnName)),
                              LTRIM(RTRIM(mdf.SqlFilter)),
                              mdf.Get_filterfromFact,
                              LTRIM(RTRIM(mdf.Fact_Filter)),
                              LTRIM(RTRIM(mt_f.TableName)) as Facttablename,
                              LTRIM(RTRIM(mdf.FactTableJoinKey))
                       FROM metadatatable mdf
                            INNER JOIN MetadataTable mt_t ON LTRIM(RTRIM(mdf.fk_TableName)) = LTRIM(RTRIM(mt_t.Id))
                            INNER JOIN MetadataTable mt_f ON LTRIM(RTRIM(mdf.fk_FactTable)) = LTRIM(RTRIM(mt_f.Id))
                            LEFT JOIN MetaDataPaletteConfiguration m ON m.fieldkey = mdf.Fieldkey
                       WHERE 
                            mdf.DeletedOn is null  AND m.DeletedOn is null AND
                            mdf.FieldKey = (select distinct MetadataId from
                       MetaDataDrillThruSetColumn where
                       DisplayOrder = @displayorder and 
                       FieldName = @columnName)";

            Dictionary<string, object> pars = new Dictionary<string, object>
            {
                { "displayorder", displayOrder },
                { "columnName", columnName }
            };

            List<DTO_MetaDataLookUp> drMetaData = BaseDAL.Query<DTO_MetaDataLookUp>(sql, pars);

            // DISTINCT can still return several rows when the joined tables differ. Only the first
            // row is used, and with no ORDER BY, which row comes first is not fixed.
            if (drMetaData.Count > 0)
            {
                datatype = drMetaData[0].datatype;
                tablename = drMetaData[0].tablename;
                pkname = drMetaData[0].PrimaryKeyName;
                colname = drMetaData[0].ColumnName;
                sqlrestrictfilter = drMetaData[0].SqlFilter;
                isFilterFromFact = drMetaData[0].Get_filterfromFact;
                if (isFilterFromFact)
                {
                    FilterFromFact = drMetaData[0].Fact_Filter;
                    FactTableName = drMetaData[0].Facttablename;
                    FactTableJoinKey = drMetaData[0].FactTableJoinKey;
                }
            }
            else
            {
                return false;
            }

            return true;

        }

        /// <summary>
        /// Picks the full metadata query or the palette-only query and keeps rows with Measurable =
        /// 'Y'. The appended text starts with "and", so both base queries must end inside a WHERE
        /// clause.
        /// </summary>
        public static List<DTO_MetaData> GetMetaDataMeasureList(DTO_User userContext, bool allavailable = false)
        {
            string sql = allavailable ? metaDataSql : metaDataPaletteSql;
            // The filter has to come before ORDER BY, which is why both are appended in a single
            // string.
            sql += @" and Measurable = 'Y' ORDER BY CategoryDisplayOrder, FieldDisplayOrder ";

            return GetMetaDataList(sql);
        }

        /// <summary>
        /// Gets list of metadata which can be used in dimension.
        /// </summary>
        /// <param name="userContext">Context of current user.</param>
        /// <returns></returns>
        public static List<DTO_MetaData> GetMetaDataDimensionList(DTO_User userContext, bool allavailable = false)
        {
            // Keeps every data type except HLCount. In SQL, a row whose DataType is NULL also
            // fails the "<>" test, so such rows are dropped too.
            string sql = allavailable ? metaDataSql : metaDataPaletteSql;
            sql += @" and (DataType <> 'HLCount') ORDER BY CategoryDisplayOrder, FieldDisplayOrder";

            return GetMetaDataList(sql);
        }

        /// <summary>
        /// Gets list of metadata which can be used in filters.
        /// </summary>
        /// <param name="userContext">Context of current user.</param>
        /// <returns></returns>
        public static List<DTO_MetaData> GetMetaDataFilterableList(DTO_User userContext, bool allavailable = false)
        {
            string sql = allavailable ? metaDataSql : metaDataPaletteSql;
            // Same pattern as the measure list, but keeps rows flagged Filterable = 'Y'.
            sql += @" AND Filterable = 'Y' ORDER BY CategoryDisplayOrder, FieldDisplayOrder";

            return GetMetaDataList(sql);
        }

        /// <summary>
        /// Method to check if a field exists in metadata.
        /// </summary>
        /// <param name="fieldKey">Field key to check with Metadata. </param>
        /// <returns>Number of matching metadata entries; 0-otherwise.</returns>
        public static int CheckIfFieldKeyExistsInMetadata(int fieldKey)
        {
            // Counts every palette row with this key, including soft-deleted ones, because there
            // is no DeletedOn condition. COUNT always returns one row, so the result is 0 when the
            // key is absent.
            string sqlQuery = @"Select count( FieldKey ) from MetaDataPaletteConfiguration
                            where FieldKey = @fieldKey";

            Dictionary<string, object> pars = new Dictionary<string, object>
            {
                { "fieldKey", fieldKey }
            };

            return Query<int>(sqlQuery, pars).FirstOrDefault();
        }

        /// <summary>
        /// Get key of field identified by category and fieldname in palette.
        /// </summary>
        /// <param name="categoryName"></param>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        public static int GetFieldKeyOfMetaDataPaletteColumn(string categoryName, string fieldName)
        {
            // Matches on category and field name together. With no match, FirstOrDefault on int
            // gives 0. If several rows match, which key comes back is not fixed, since there is no
            // ORDER BY.
            string sql = @"select FieldKey FROM dbo.MetaDataPaletteConfiguration where CategoryName = @categoryName AND FieldName = @fieldName";

            Dictionary<string, object> pars = new Dictionary<string, object> { { @"categoryName", categoryName }, { @"fieldName", fieldName } };
            return Query<int>(sql, pars).FirstOrDefault();
        }

        public static DTO_MeasureSet GetMeasureSet(int measuresetid, int metadataid)
        {
            // Builds the DTO from measuresetid alone through its constructor. This method runs no
            // query itself.
            return new DTO_MeasureSet(measuresetid);
        }

        public static List<DTO_MeasureSet> GetMeasureSets(DTO_User userContext)
        {
            // Returns only available measure sets, sorted by name. MeasureSetKey is aliased to Id
            // so that it fills the DTO's Id member.
            List<DTO_MeasureSet> measureSets = Query<DTO_MeasureSet>(@"select MeasureSetKey AS Id, Name, Description, Guid, CreatedOn from MetaDataMeasureSet where Available = 1 order by Name ", null);
            return measureSets;
        }

        public static List<DTO_MetaData> GetMetaDataUserAttributesList()
        {
            // Keeps fields that are available, not soft-deleted and flagged ShowInUserSettings =
            // 'Y'. Aliases such as DataTypeString and ScaleIdSmallInt name the DTO_MetaData
            // members that receive the raw column values.
            string sql = @"SELECT     
                                        FieldKey,
                                         LTRIM(RTRIM(CategoryName)) as CategoryName, 
                                         LTRIM(RTRIM(FieldName)) as FieldName, 
                                         LTRIM(RTRIM(FieldDesc)) as FieldDesc, 
                                         LTRIM(RTRIM(DataType)) as DataTypeString,
                                       
                                         LTRIM(RTRIM(FunctionName)) as FunctionName,
                                         LTRIM(RTRIM(FunctionNameText)) as FunctionNameTextString,
                                        ScaleId as ScaleIdSmallInt,
                                        RankOrganizer,
                                        DisplayInPalette as  DisplayInPaletteString
                                    FROM MetaDataPaletteConfiguration m 
                                    WHERE m.Available = 1 AND m.DeletedOn is null  AND ShowInUserSettings = 'Y' ORDER BY CategoryDisplayOrder, FieldDisplayOrder";

            return GetMetaDataList(sql);
        }

        /// <summary>
        /// Returns the display values of the dimension rows a user is restricted to for one
        /// metadata field. Each DTO carries the user id, the value converted to varchar, and
        /// metadataId. The result is an empty list when the user has no attribute record for the
        /// field or the record has no key values.
        /// </summary>
        public static List<DTO_MetaDataUserAttribute> GetMetaDataUserAttribute(int metadataId, int userId)
        {
            string tablename = null;
            string AliasName = null;
            string fieldtype = null;
            string fieldname = null;
            string sqlFilter = null;
            string dimensiontablejoinkey = null;
            Dictionary<string, object> pars = new Dictionary<string, object>
            {
                { "fieldkey", metadataId }
            };
            List<DTO_MetaDataField> mdfList = new List<DTO_MetaDataField>();

            // TOP 1 limits the result to at most one mapping row. The join key falls back to the
            // table's primary key when DimensionTableJoinKey is null. The table-name join ignores
            // case and surrounding spaces.
            mdfList = Query<DTO_MetaDataField>(@"select distinct top 1 
                                        LTRIM(RTRIM(mdf.ColumnName)) as columnname, 
                                        LTRIM(RTRIM(isnull(mdf.DimensionTableJoinKey, mt.PrimaryKeyName))) as dimensiontablejoinkey, 
                                        LTRIM(RTRIM(mdf.TableName)) as tablename, 
                                        LTRIM(RTRIM(mdf.AliasName)) as AliasName, 
                                        LTRIM(RTRIM(mdf.SqlFilter)) as SqlFilter,
                                        LTRIM(RTRIM(m.DataType)) as DataTypeString
                                        from MetaDataField mdf 
                                        inner join MetaDataPaletteConfiguration m on m.Fieldkey = mdf.Fieldkey 
                                        inner join MetadataTable mt on UPPER(LTRIM(RTRIM(mt.TableName))) = UPPER(LTRIM(RTRIM(mdf.TableName)))
                                        where mdf.DeletedOn is null  AND m.DeletedOn is null AND m.FieldKey=@fieldkey", pars);

            // Copies the single mapping row into locals. When no row came back, they stay null,
            // and C# concatenation treats null as an empty string in the SQL built below.
            foreach (var row in mdfList)
            {
                tablename = row.TableName;
                AliasName = row.AliasName;
                fieldtype = Helper.ConvertToString(row.DataType);
                fieldname = row.ColumnName;
                sqlFilter = row.SqlFilter;
                dimensiontablejoinkey = row.DimensionTableJoinKey;
            }
            List<DTO_MetaDataUserAttribute> dt = new List<DTO_MetaDataUserAttribute>();
            DTO_UserAttribute userAttributeValues = UserDAL.GetUserAttributes(userId, metadataId).FirstOrDefault();
            if (userAttributeValues != null && userAttributeValues.KeyValues.Count > 0)
            {
                // Makes one placeholder per stored key value. For example, three values give
                // "@Tag0,@Tag1,@Tag2" inside the IN list, so each value is bound as a parameter
                // rather than written into the text.
                string[] paramNames = userAttributeValues.KeyValues.Select((s, i) => "@Tag" + i.ToString()).ToArray();
                // The alias falls back to "dm" when AliasName is empty. The same alias prefixes
                // the selected column, the table and the join key. sqlFilter is appended as-is
                // after AND, so it has to use that same alias.
                string sqlSelect = @"select U.Id as UserId, CONVERT(varchar," + (Helper.IsNullOrEmpty(AliasName) ? "dm" : AliasName) + "." + fieldname +
                    ") as FilterValue from Users U " +
                            @" inner join " + tablename + " " + (Helper.IsNullOrEmpty(AliasName) ? "dm" : AliasName) +
                            @"  on U.Id = @userId AND " + (Helper.IsNullOrEmpty(AliasName) ? "dm" : AliasName) + "." + dimensiontablejoinkey + @" IN (" + string.Join(",", paramNames) + " ) "
                            + (Helper.IsNullOrEmpty(sqlFilter) ? "" : " AND " + sqlFilter)
                            ;


                // The dictionary is reused, so it is cleared first. This drops the fieldkey entry
                // from the first query, leaving only the names the new statement uses.
                pars.Clear();
                pars["userId"] = userId;
                for (int i = 0; i < paramNames.Length; i++)
                {
                    // Entry "Tag" + i binds to placeholder @Tag{i}, so the order of KeyValues and
                    // the placeholders stays aligned.
                    pars["Tag" + i] = userAttributeValues.KeyValues[i];
                }

                List<DTO_MetaDataUserAttribute> dr = new List<DTO_MetaDataUserAttribute>();
                dr = Query<DTO_MetaDataUserAttribute>(sqlSelect
                        , pars);

                if (dr.Count() > 0)
                {
                    foreach (DTO_MetaDataUserAttribute drRows in dr)
                    {
                        // The query does not select MetaDataId, so each row is stamped with the
                        // requested metadataId here.
                        drRows.MetaDataId = metadataId;
                        dt.Add(drRows);
                    }

                }

            }
            return dt;
        }

        /// <summary>
        /// Shared runner for the list methods: executes the finished SQL with no parameters and
        /// maps every row to DTO_MetaData.
        /// </summary>
        private static List<DTO_MetaData> GetMetaDataList(string sql)
        {
            List<DTO_MetaData> metaDataList = Query<DTO_MetaData>(sql, null);
         return metaDataList;
        }
        public static List<DTO_MetaData> GetAllMetaDataValues(Dictionary<string, object> sqlFilters)
        {
            string sqlQuery = @"SELECT M.[FieldKey]
                                  ,LTRIM(RTRIM([CategoryName])) as CategoryName
                                  ,LTRIM(RTRIM([FieldName])) as FieldName
                                  ,LTRIM(RTRIM([FieldDesc])) as FieldDesc
                                  ,[DataType] as DataTypeString
                                  ,[DisplayInPalette] as DisplayInPaletteString
                                  ,[Available] As Available
                                  ,[Filterable] as FilterableString
                                  ,[Measurable] as MeasurableString
                                  ,LTRIM(RTRIM([FunctionNameText])) as FunctionNameText
                                  ,[CategoryDisplayOrder]
                                  ,[FieldDisplayOrder]
                                  ,[ShowInUserSettings] as ShowInUserSettingsString
                                  ,[ShowUserSettingsFilter] as ShowUserSettingsFilterString
                                  ,[AddNewVUDefault] as AddNewVUDefaultString
                                  ,[ScaleId] As ScaleIdSmallInt
                                  ,[RankOrganizer]
                                  ,[IsPii]
                                  ,LTRIM(RTRIM([FunctionName])) as FunctionName
                                  ,[_internalkey]
                                  ,[DisplayRows]
                                  ,[Cardinality]
                                  ,M.[DeletedOn]						  
                              FROM MetaDataPaletteConfiguration M                           
                              Where M.DeletedOn is null";

            Dictionary<string, object> paramDict = new Dictionary<string, object>();

            if (sqlFilters != null)
            {
                foreach (KeyValuePair<string, object> item in sqlFilters)
                {
                    sqlQuery = sqlQuery + " AND M." + item.Key + " = @" + item.Key;
                    paramDict.Add(item.Key, item.Value);
                }
            }
            List<DTO_MetaData> listMetaData = Query<DTO_MetaData>(sqlQuery, paramDict);

            return listMetaData;
        }
/// <summary>
/// Gets metadata with its field and table details for the given field key.
/// </summary>
/// <param name="Id"></param>
/// <returns></returns>
        public static DTO_MetaData GetMetaData(int Id)
        { string sqlText = @"SELECT DISTINCT
                                        MT.TableType as TableType,
                                        M.FieldKey,
                                        LTRIM(RTRIM(M.CategoryName)) as CategoryName, 
                                        LTRIM(RTRIM(M.FieldName)) as FieldName, 
                                        LTRIM(RTRIM(FieldDesc)) as FieldDesc, 
                                        LTRIM(RTRIM(M.DataType)) as DataTypeString,
                                        --M.FieldType,
                                        M.ScaleId as ScaleIdSmallInt ,
                                        M.RankOrganizer,
                                        M.ShowInUserSettings as ShowInUserSettingsString,
                                        M.ShowUserSettingsFilter as ShowUserSettingsFilterString,
                                        LTRIM(RTRIM(M.FunctionName)) as FunctionName,
                                        LTRIM(RTRIM(M.FunctionNameText)) as FunctionNameTextString,
                                        LTRIM(RTRIM(MF.ColumnName)) as ColumnName,
                                        LTRIM(RTRIM(MT.TableName)) as SqlTableName1,
                                        LTRIM(RTRIM(MT.PrimaryKeyName)) as SqlTableName1_pk, LTRIM(RTRIM(isnull(MF.AliasName,MT.AliasName))) as AliasName, 
                                       LTRIM(RTRIM(isnull(MTF.TableName, MF.TableName))) as FactTableName,
	                                    LTRIM(RTRIM(isnull(MTF.PrimaryKeyName, MT.PrimaryKeyName))) as FactTableName_PK,
                                        LTRIM(RTRIM(isnull(MTF.AliasName, MT.AliasName))) as FactTableAliasName,
	                                    LTRIM(RTRIM(isnull(MF.FactTableJoinKey, MT.PrimaryKeyName))) as FactTableJoinKey,
                                        LTRIM(RTRIM(MDFG.FactGroupName)) as FactDrillGroup,
                                        LTRIM(RTRIM(MF.SqlFilter)) as SqlFilter,

                                        MF.Get_FilterfromFact as Get_FilterfromFact,
                                        LTRIM(RTRIM(MF.Fact_Filter)) as Fact_Filter,

                                        --MF.SqlFieldName, 
                                        MF.DrillThruDefault,
                                        MDTT.DrillThruType as DrillThruType,
                                        LTRIM(RTRIM(isnull(MF.DimensionTableJoinKey, MT.PrimaryKeyName))) as DimensionTableJoinKey,
                                    	MF.IsFactColNonNullable
                                        FROM MetaDataPaletteConfiguration M	 
                                    inner join MetaDataField MF  on MF.FieldKey = M.FieldKey
                                    inner join MetaDataTable MT on UPPER(LTRIM(RTRIM(MT.TableName))) = UPPER(LTRIM(RTRIM(MF.TableName)))
                                    left join MetaDataTable MTF on  MTF.Id = MF.fk_factTable
                                    left join MetaDataFactGroup MDFG on MTF.fk_FactGroup = MDFG._key
                                    left join MetaDataDrillThruType MDTT on MDTT._key = MF.fk_DrillThruTypeId
                                    -- left join MetaDataTable MTF on UPPER(LTRIM(RTRIM(MTF.TableName))) = UPPER(LTRIM(RTRIM(MF.FactTableName)))
                                    WHERE M.Available = 1 AND M.DeletedOn is null AND MF.DeletedOn is null  AND M.FieldKey = " + Id;

            DTO_MetaData dtoMetaData = null;


            // DISTINCT over several joins can still give more than one row for a key. Only the
            // first row is kept.
            dtoMetaData = Query<DTO_MetaData>(sqlText, null).FirstOrDefault();



            // An unknown, unavailable or soft-deleted key gives a new, default DTO_MetaData
            // instead of null, so callers always receive an object.
            if (dtoMetaData == null)
            {
                dtoMetaData = new DTO_MetaData();
            }

            return dtoMetaData;
        }


        /// <summary>
        /// Gets complete all columns of MetaData.
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public static List<DTO_MetaData> GetMetaDataWithColumnDetails(int Id = -1, bool isDrillThrough = false)
        {
            // An Id above zero narrows the result to one field key; the default -1, or 0, returns
            // every field. isDrillThrough keeps fields whose DrillThruDefault is NULL, 'Y' or 'N'.
            // Both additions start with AND, so the base query must already end inside a WHERE
            // clause.
            string sqlQuery = metaDataSqlWithColNames1 + (Id > 0 ? " AND M.FieldKey = " + Id : "") +
                              (isDrillThrough ? " AND (MF.DrillThruDefault IS NULL OR MF.DrillThruDefault IN ('Y','N'))" : "");

            List<DTO_MetaData> metaData = new List<DTO_MetaData>();
            DTO_MetaData dtoMetaData = new DTO_MetaData();
 

            // Each row is turned into a DTO by GetMetaDataWithColumnDetailsFromReader and added in
            // the order the query returns it.
            foreach (DataRow dr in Helper.GetDataSetRows(BaseDAL.Query(sqlQuery, null)))
            {
                dtoMetaData = GetMetaDataWithColumnDetailsFromReader(dr);
                metaData.Add(dtoMetaData);
            }
            return metaData;
        }


        #endregion DataReader methods.




    }
}
