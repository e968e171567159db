/*
 * Metadata access methods: they read metadata fields, lookup lists and filters, soft-delete
 * fields, count rows to check names and keys, insert lookup rows, and build key lists for
 * dimension filters. Each method builds SQL text and a name-to-value parameter dictionary. It then
 * passes them to Query, Execute or ExecuteAndReturnIdentity from BaseDAL. The create methods
 * report any exception through ErrorHandler and then rethrow it, so callers still see the failure.
 * CreateLocationMetadata ties several of these together: it builds a palette DTO with
 * load_MetaDataPaletteConfiguration, then writes the palette entry and the field row in that
 * order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;

namespace ValtaTo.DataLayer;

public partial class MetaDataDAL : BaseDAL
{

    private static Dictionary<int, List<DTO_MetaData>> MetadataClosureMap = new Dictionary<int, List<DTO_MetaData>>();  

    /// <summary>
    /// IsPromotedToPalette is 1 when a palette row joins on FieldKey. AliasName falls back to the
    /// fact table's alias and is trimmed at both ends. The WHERE on MDP.DeletedOn keeps fields that
    /// have no palette row, because their joined DeletedOn is NULL. It drops a field whose only
    /// palette row is soft-deleted, instead of returning it with 0. A field with two live palette
    /// rows comes back twice.
    /// </summary>
    public static List<DTO_MetaDataField> GetMetaDataFields()
    {
        string sql = @"SELECT [_idkey] as FieldId
                            ,MDF.[FieldKey] 
							,[ColumnName] 
	                        ,MDF.[TableName]
                            ,LTRIM(RTRIM(isnull(MDF.AliasName,MTF.AliasName))) as AliasName
							,[SqlFilter] 
							,MTF.TableName as FactTableName
                            ,[FactTableJoinKey] 
							,MDFG.[FactGroupName] 
                            ,MDTT.[DrillThruType]
                            ,[DimensionTableJoinKey] 
                            ,[DrillThruDefault] As DrillThruDefaultString
                            ,[Get_filterfromFact] as GetFilterfromFact
							,[Fact_Filter] as FactFilter
                            ,[fk_DrillThruTypeId]
                            ,[fk_FactGroupId]
                            ,[fk_FactTable]
							 ,CASE  
								WHEN (MDP.FieldKey IS NULL) THEN 0 ELSE 1  
							 END AS IsPromotedToPalette
							 FROM [MetaDataField] MDF
							  LEFT JOIN MetaDataPaletteConfiguration MDP
							  ON MDF.FieldKey = MDP.FieldKey
                              left join MetaDataTable MTF on  MTF.Id = MDF.fk_factTable
                              left join MetaDataFactGroup MDFG on MTF.fk_FactGroup = MDFG._key
                              left join MetaDataDrillThruType MDTT on MDTT._key = MDF.fk_drillthruTypeid
                               WHERE MDF.DeletedOn IS NULL AND MDP.DeletedOn IS NULL";
        List<DTO_MetaDataField> MetaDataFieldList = Query<DTO_MetaDataField>(sql);
        return MetaDataFieldList;
    }

    /// <summary>
    /// Soft delete that stamps DeletedOn instead of removing the row. There is no DeletedOn filter,
    /// so a field that is already deleted matches again and still returns true. It returns false
    /// only when no row has this key.
    /// </summary>
    public static bool  DeleteMetaDataField(int fieldKey){

        string sqlDeleteMetadataField = @"UPDATE MetaDataField 
                            set DeletedOn = GETDATE()
                                WHERE fieldKey = @fieldKey";
        Dictionary<string, object> parameters = new Dictionary<string, object>() { 
            {"fieldKey",fieldKey},
         };

        int deleteCount = Execute(sqlDeleteMetadataField, parameters);

        return (deleteCount> 0);

    }

    /// <summary>
    /// Returns how many live palette rows already use this name. A positive fieldKey is the field
    /// being edited, and its own row is excluded, so keeping the same name is not a clash. For
    /// example, editing field 12 named "Age" gives 0 when only field 12 uses "Age". A fieldKey of 0
    /// or less counts every live row with the name.
    /// </summary>
    public static int CheckIfFieldNameExistsInMetadata(string fieldName, int fieldKey)
    {
        string sql = @"Select count(FieldName) from MetaDataPaletteConfiguration
                            where FieldName = @fieldName  and DeletedOn is NULL ";
        Dictionary<string, object> parameters = new Dictionary<string, object>() { 
            {"fieldName",fieldName },
        };

        if (fieldKey > 0) {
            sql += " and FieldKey!=@fieldKey ";
            parameters.Add("fieldKey",fieldKey);
        }

        // COUNT always returns one row, so FirstOrDefault yields the count itself. It would yield
        // 0 only if no row came back.
        int fieldNameCount = Query<int>(sql, parameters).FirstOrDefault();
        return fieldNameCount;
        
    }

    /// <summary>
    /// Only rows with Available = 1 are returned. The drill-through type and category readers below
    /// follow the same rule.
    /// </summary>
    public static List<DTO_MetaDataFactGroup> GetMetaDataFactGroups()
        {
            string sql = @"SELECT [_key]
                                ,[FactGroupName]
                                ,[Available]
                                FROM [MetaDataFactGroup]
                                WHERE Available = 1";


            List<DTO_MetaDataFactGroup> FactGroupList = Query<DTO_MetaDataFactGroup>(sql);
            return FactGroupList;
        }

    public static List<DTO_MetaDataDrillThruType> GetMetaDataDrillThruTypes()
        {
            string sql = @"SELECT [_key]
                            ,[DrillThruType]
                            ,[Available]
                           FROM [MetaDataDrillThruType]
                            WHERE Available = 1";


            List<DTO_MetaDataDrillThruType> DrillThruTypeList = Query<DTO_MetaDataDrillThruType>(sql);
            return DrillThruTypeList;
        }

    public static List<DTO_MetaDataCategory> GetMetaDataCategories()
        {
            string sql = @"SELECT [_key]
                            ,[Category]
                            ,[Available]
                           FROM [MetaDataCategory]
                            WHERE Available = 1";


            List<DTO_MetaDataCategory> CategoryList = Query<DTO_MetaDataCategory>(sql);
            return CategoryList;
        }

        /// <summary>
        /// Counts live drill-through set columns whose MetaDataId is this field key. A nonzero
        /// result means a drill-through set still refers to the field.
        /// </summary>
        public static int CheckIfFieldKeyInUse(int fieldKey)
        {
            string sql = @"SELECT COUNT(Id) FROM MetaDataDrillThruSetColumn
                                    WHERE [MetaDataId] = @fieldKey AND DeletedOn IS NULL";

            Dictionary<string, object> parameters = new Dictionary<string, object>() {
                {"fieldKey",fieldKey}
            };

            int count = Query<int>(sql, parameters).FirstOrDefault();
            return count;
        }

        /// <summary>
        /// Counts live MetaDataField rows that share this FieldKey. The caller decides what count
        /// is acceptable.
        /// </summary>
        public static int CheckIfMoreThanOneFieldKeyExists(int fieldKey)
        {
            string sql = @"SELECT COUNT(FieldKey) FROM MetaDataField
                            WHERE FieldKey = @fieldKey AND DeletedOn IS NULL";
            Dictionary<string, object> parameters = new Dictionary<string, object>() {
                {"fieldKey",fieldKey}
            };
            int count = Query<int>(sql, parameters).FirstOrDefault();
            return count;
        }



        /// <summary>
        /// Shared base query that ends inside its WHERE clause, so callers append more conditions
        /// with AND. FilterValue is aliased to _FilterValue to match the DTO property.
        /// </summary>
        private static string sqlGetMetaDataDefaultFilters = @"SELECT [Id]
                                                    ,[Available]
                                                    ,[fk_MetadataFilterId] AS MetaDataFilterId
                                                    ,MeasureMetaDataId
                                                    ,FilterMetaDataId
                                                    ,FilterValue as _FilterValue
                                                        FROM [MapDefaultFilters]
                                                        WHERE Available = 1 ";

        /// <summary>
        /// Matches on the measure side of the mapping: it returns the default filters that apply
        /// when this field is used as the measure.
        /// </summary>
        public static List<DTO_MetaDataMapDefaultFilter> GetDefaultFilterForFieldKey(int fieldKey)
        {
            string sql = sqlGetMetaDataDefaultFilters + @" AND  MeasureMetaDataId = @fieldKey";

            Dictionary<string, object> parameters = new Dictionary<string, object>() { 
                {"fieldKey",fieldKey },
            };

            List<DTO_MetaDataMapDefaultFilter> metaDataDefaultFilters = Query<DTO_MetaDataMapDefaultFilter>(sql, parameters);

            return metaDataDefaultFilters;
        }

        /// <summary>
        /// Reads from the vwMetadataFilter view. DataType comes back as DataTypeString for the DTO
        /// to convert.
        /// </summary>
        private static string sqlGetMetaDataFilters = @"SELECT [Id]
                                                      ,[DataType] as DataTypeString
                                                      ,[FilterCondition]
                                                      ,[DisplayText]
                                                      ,[Available]
                                                      ,[KeyValue]
                                                      ,[DisplayOrder]
                                                      ,[SqlFilterCondition]
                                                      ,[HideInPalette]
                                                  FROM [vwMetadataFilter] 
                                                    WHERE Available = 1";
        
        /// <summary>
        /// Returns a list, which is empty when no available filter has this Id.
        /// </summary>
        public static List<DTO_MetaDataFilter> GetMetaDataFilter(int filterId)
        {
            string sql = sqlGetMetaDataFilters + @" AND  Id = @filterId";

            Dictionary<string, object> parameters = new Dictionary<string, object>() { 
                {"filterId",filterId },
            };

            List<DTO_MetaDataFilter> metaDataFilters = Query<DTO_MetaDataFilter>(sql, parameters);

            return metaDataFilters;
        }

        private static List<DTO_MetaDataBin> _internaldefaultmatchbinlist = null;


        /// <summary>
        /// The same DTO that was passed in is returned, with _key set to the new identity value, so
        /// the caller's object is changed in place. The two create methods below follow the same
        /// pattern.
        /// </summary>
        public static DTO_MetaDataCategory CreateMetadataCategory(DTO_MetaDataCategory category)
        {
            try
            {
                string sql = @"INSERT INTO [dbo].[MetaDataCategory]
                                               ([Category]
                                               ,[Available])
                                                 VALUES
                                               (@category, @available)";

                Dictionary<string, object> parameters = new Dictionary<string, object>() {
                    {"category",category.Category },
                    {"available", category.Available }
                };

                // The identity comes from the single row inserted by this statement. The Available
                // value is taken from the DTO, not from the column default.
                int newKey = ExecuteAndReturnIdentity(sql, parameters);
                category._key = newKey;
                return category;

            }
            catch (Exception ex)
            {
                ErrorHandler.AppHandleError(ex, "Exception in CreateMetadataCategory");
                throw ex;
            }


        }



        public static DTO_MetaDataDrillThruType CreateMetadataDrillThruType(DTO_MetaDataDrillThruType drillthrutype)
        {
            try
            {
                string sql = @"INSERT INTO [MetaDataDrillThruType]
                                               ([DrillThruType]
                                               ,[Available])
                                                 VALUES
                                               (@drillThruType, @available)";

                Dictionary<string, object> parameters = new Dictionary<string, object>() {
                    {"drillThruType",drillthrutype.DrillThruType },
                    {"available", drillthrutype.Available }
                };

                int newKey = ExecuteAndReturnIdentity(sql, parameters);
                drillthrutype._key = newKey;
                return drillthrutype;

            }
            catch (Exception ex)
            {
                ErrorHandler.AppHandleError(ex, "Exception in CreateMetadataDrillThruType");
                throw ex;
            }


        }

        public static DTO_MetaDataFactGroup CreateMetadataFactGroup(DTO_MetaDataFactGroup factgroup)
        {
            try
            {
                string sql = @"INSERT INTO [MetaDataFactGroup]
                                               ([FactGroupName]
                                               ,[Available])
                                                 VALUES
                                               (@factGroupName, @available)";

                Dictionary<string, object> parameters = new Dictionary<string, object>() {
                    {"factGroupName",factgroup.FactGroupName },
                    {"available", factgroup.Available }
                };

                int newKey = ExecuteAndReturnIdentity(sql, parameters);
                factgroup._key = newKey;
                return factgroup;

            }
            catch (Exception ex)
            {
                ErrorHandler.AppHandleError(ex, "Exception in CreateMetadataFactGroup");
                throw ex;
            }


        }

        /// <summary>
        /// Reads the primary key column from INFORMATION_SCHEMA by table name only. It returns null
        /// when the table is missing or has no primary key. For a composite key only one column
        /// comes back, and there is no ORDER BY, so which one is not fixed.
        /// </summary>
        public static string GetPrimaryKeyColumnForTable(string tableName)
        {
            try
            {
                string sql = @"select C.COLUMN_NAME FROM
                                    INFORMATION_SCHEMA.TABLE_CONSTRAINTS T
                                    JOIN INFORMATION_SCHEMA.CONSTRAINT_COLUMN_USAGE C
                                    ON C.CONSTRAINT_NAME = T.CONSTRAINT_NAME
                                    WHERE
                                    C.TABLE_NAME = @tableName
                                    and T.CONSTRAINT_TYPE = 'PRIMARY KEY'";

                Dictionary<string, object> parameters = new Dictionary<string, object>() {
                    {"tableName",tableName }
                };

                string priKey = Query<string>(sql, parameters).FirstOrDefault();

                return priKey;
            }
            catch (Exception ex)
            {
                ErrorHandler.AppHandleError(ex, "Exception in GetPrimaryKeyColumnForTable");
                throw ex;
            }
        }
        /// <summary>
        /// Stores a table-to-table relation through a named foreign key and writes the new identity
        /// into table._Id.
        /// </summary>
        public static DTO_MetaDataTableRelation CreateAPIMetaDataTableRelation(DTO_MetaDataTableRelation table)
        {
            try
            {
                string sql = @"INSERT INTO [MetadataTableRelation]
                                                   ([TableName]
                                                   ,[FK_Name]
                                                   ,[RelatedTableName])
                                             VALUES
                                                   (@tableName
                                                   ,@fk_Name
                                                   ,@relatedTableName)";

                Dictionary<string, object> parameters = new Dictionary<string, object>() {
                    {"tableName",table.TableName },
                    {"fk_Name",table.FK_Name },
                    {"relatedTableName",table.RelatedTableName }
                };

                int newKey = ExecuteAndReturnIdentity(sql, parameters);
                table._Id = newKey;
                return table;

            }
            catch (Exception ex)
            {
                ErrorHandler.AppHandleError(ex, "Exception in CreateAPIMetaDataTableRelation");
                throw ex;
            }
        }

        /// <summary>
        /// Each flag argument becomes true only when it is exactly "Y", so "y", "N", null or an
        /// empty string all give false. dataType is parsed into Helper.HLDataType by name.
        /// available is already a bool and is copied as it is.
        /// </summary>
        public static DTO_MetaDataPaletteConfiguration load_MetaDataPaletteConfiguration(int fieldKey, string categoryName, string FieldName, string fieldDesc, string dataType, bool available, string filterable, string functionNameText, int CategoryDisplayOrder, int FieldDisplayOrder, string showInUserSettings, string ShowUserSettingsFilter, string addNewVUDefault, int scaleId, int rankOrganizer, string functionName, string measurable, string displayInPalette)
        {
            DTO_MetaDataPaletteConfiguration metaData = new DTO_MetaDataPaletteConfiguration();
            metaData.FieldKey = fieldKey; metaData.CategoryName = categoryName; metaData.FieldName = FieldName;
            metaData.FieldDesc = fieldDesc; metaData.DataType = Helper.EnumParse<Helper.HLDataType>(dataType);
            metaData.Available = available; metaData.Filterable = (filterable == "Y") ? true : false; metaData.FunctionNameText = functionNameText;
            metaData.CategoryDisplayOrder = CategoryDisplayOrder; metaData.FieldDisplayOrder = FieldDisplayOrder; metaData.ShowInUserSettings = (showInUserSettings == "Y") ? true : false;
            metaData.ShowUserSettingsFilter = (ShowUserSettingsFilter == "Y") ? true : false; metaData.AddNewVUDefault = (addNewVUDefault == "Y") ? true : false; metaData.ScaleId = scaleId;
            metaData.RankOrganizer = rankOrganizer; metaData.FunctionName = functionName;
            metaData.Measurable = (measurable == "Y") ? true : false; metaData.DisplayInPalette = (displayInPalette == "Y") ? true : false;
            return metaData;
        }
       
        /// <summary>
        /// Counts distinct live palette field keys on this table that are marked as closure set
        /// parents. The result tells how many parent fields the table has.
        /// </summary>
        public static int ClosureMetadataValidation(string TableName) {
            string sqlClosureMetadataValidation = @"SELECT COUNT(distinct M.FieldKey) FROM MetaDataPaletteConfiguration M  inner join MetaDataField mf on mf.FieldKey=m.FieldKey  WHERE TableName = @TableName AND isClosureSetParent=1 AND M.DeletedOn IS NULL ";

            Dictionary<string, object> parameters = new Dictionary<string, object>() { 
                {"TableName",TableName },
            };

            int ClosureMetadataValidation = Query<int>(sqlClosureMetadataValidation, parameters).FirstOrDefault();
            return ClosureMetadataValidation;
        }
        
        /// <summary>
        /// Starts from the shared sqlMetadataValues query and narrows it by the parent flag. It
        /// always keeps only rows with ShowInManagerUserSettings 'N'. A null tableName leaves the
        /// table unrestricted.
        /// </summary>
        public static List<DTO_MetaData> GetMetaDataForClosureSets(bool closureSetParent = false, string tableName = null)
        {
            string sql = sqlMetadataValues;

            sql += " AND isClosureSetParent= @closureSetParent  AND ShowInManagerUserSettings = 'N' " ;

            Dictionary<string, object> parameters = new Dictionary<string, object>() { 
                {"closureSetParent", closureSetParent},
            };
            
            if (tableName != null)
            {
                sql += " AND MF.TableName=@tableName";
                parameters.Add("tableName", tableName);
            }

            List<DTO_MetaData> metaDataList = Query<DTO_MetaData>(sql, parameters);

            return metaDataList;
        }

        /// <summary>
        /// The source field key comes from the "LocationMetadata" app setting, or "110" when the
        /// setting is unset. The new field is created only when that source field exists with a
        /// positive key and no field 101010 exists yet. This makes a repeated call a no-op once the
        /// field is in place.
        /// </summary>
        public static void CreateLocationMetadata()
        {
           int fieldKeyForLocationDefinition = Helper.ConvertToInt32(AppSettingDAL.AppSettingValue("LocationMetadata", "110"));
           DTO_MetaData singleLocationField = MetaDataDAL.GetMetaDataWithColumnDetails(fieldKeyForLocationDefinition).FirstOrDefault();

           DTO_MetaData timeZoneField = MetaDataDAL.GetMetaDataWithColumnDetails(101010).FirstOrDefault();

           if (singleLocationField != null && singleLocationField.FieldKey > 0 && timeZoneField == null)
           {
               int newFieldKey = 101010; //Hard code, but ok, there is not more than one database 

               DTO_MetaDataPaletteConfiguration metaDataPalleteConfiguration = new DTO_MetaDataPaletteConfiguration();
               // The new palette entry copies the location field's category and uses display order
               // 999 and data type HLList. Only Filterable and ShowUserSettingsFilter are set to
               // "Y", and all the other flags are "N".
               metaDataPalleteConfiguration = load_MetaDataPaletteConfiguration(newFieldKey, singleLocationField.CategoryName, "TZCode", "Users timezone as per location", "HLList", true , "Y",null, 999  , 0 , "N", "Y", "N", 0, 0, null, "N", "N");
               // The palette entry is written first, then the MetaDataField row. The field row
               // reuses the source field's table, fact table, join key, fact group and
               // drill-through type, and sets "_key" as its dimension join key.
               create_metadataEntry(metaDataPalleteConfiguration);

               create_metadataField(newFieldKey, "TZCode", singleLocationField.SqlTableName1, null, null, 
                                    singleLocationField.SqlFactTableName, singleLocationField.SqlFactTableJoinKey, singleLocationField.SqlFactGroupName, 
                                    "N", singleLocationField.DrillThruType, "_key", null, null);
           }

        }

        /// <summary>
        /// Returns the first relation between the two tables, or null when none is recorded.
        /// </summary>
        public static DTO_MetaDataTableRelation GetMetadataTableRelation(string tablename,  string relatedtablename)
        {
            string sql = @"select  mtr.TableName, mtr.FK_Name, mtr.RelatedTableName
                        FROM MetadataTableRelation mtr
                        WHERE TableName = @tablename
                        and RelatedTableName = @relatedtablename";

            Dictionary<string, object> parameters = new Dictionary<string, object>() { 
                {"TableName", tablename},
                {"RelatedTableName", relatedtablename},
            };

            DTO_MetaDataTableRelation jointablerows = Query<DTO_MetaDataTableRelation>(sql, parameters).FirstOrDefault();

            return jointablerows;
        }

        /// <summary>
        /// Only string and integer fields are handled, and any other data type returns an empty
        /// list. ISNULL maps a NULL primary key to 0 in the results.
        /// </summary>
        public static List<int> GetDimension_KeySet(Helper.HLDataType datatype, string dim_tablename, string pkname, string columnname, string matchoperator, string filterValueList, string filterCondition)
        {
            List<int> keysetlist = new List<int>();
            if ( datatype == Helper.HLDataType.HLString || datatype == Helper.HLDataType.HLInteger  )
            {
                string dim_sql = "";
                Dictionary<string, object> parameters = new Dictionary<string, object>();
                // A non-empty filterCondition is used as the whole WHERE text, and then
                // filterValueList is not read at all.
                if (filterCondition != null && filterCondition  != "")
                {
                    dim_sql = "select ISNULL(" + pkname + ", 0) from " + dim_tablename + " where " + filterCondition;
                } 
                else
                {
                    // Each value of the list, e.g. 'O''Hara' or 5, goes in as a parameter without its quotes.
                    string[] filterValues = filterValueList.Split(',');
                    // If any value is "(unknown)", the WHERE becomes IS NULL and the Tag
                    // parameters are still filled but go unused. Otherwise "'A', 5" gives "column
                    // in ( @Tag0,@Tag1 )" with Tag0 = A and Tag1 = 5.
                    dim_sql = "select ISNULL(" + pkname + ", 0) from " + dim_tablename + " where " + columnname + " " + (filterValueList.Contains("(unknown)") ? " is NULL " : " in ( " + string.Join(",", filterValues.Select((s, i) => "@Tag" + i.ToString())) + " ) ");
                    for (int i = 0; i < filterValues.Length; i++)
                    {
                        string value = filterValues[i].Trim();
                        // A value counts as quoted only when it is longer than one character and
                        // both starts and ends with a single quote. Anything else is passed
                        // through trimmed.
                        parameters["Tag" + i.ToString()] = value.Length > 1 && value.StartsWith("'") && value.EndsWith("'") ? value.Substring(1, value.Length - 2).Replace("''", "'") : value;
                    }
                }
                keysetlist = Query<int>(dim_sql, parameters);
            }
            return keysetlist;
        }

        // get all table names, primary keys & columns to query
        public static List<string> GetPrimaryKeysforTables(List<int> MetadataIds, string MDSTable)
        {
            // Field keys are integers and are written straight into the IN list. For each field,
            // its fact table name is taken when present, otherwise its own table name.
            string sql = "Select distinct ISNULL(FactTableName,TableName) from metadatafield where Fieldkey in ";

            string list = "(";

            foreach (int s in MetadataIds)
            {
                list = list + s.ToString() + ",";
            }
            // Substring drops the trailing comma. For example, keys [3, 7] build "(3,7," and
            // become "(3,7)".
            list = list.Substring(0, list.Length - 1) + ")";

            sql = sql + "" + list;

            List<string> tablenames = Query<string>(sql);
            // MDSTable is added after the first query, so it is looked up even when no field
            // refers to it. If a field already named it, it appears twice.
            tablenames.Add(MDSTable);

            // Table names go in as @table0, @table1 and so on. Each result is the table name
            // joined directly to its key column name, with no separator between them.
            sql = "Select CONCAT(TableName, PrimaryKeyName) from metadatatable where TableName in ";

             list = "(";

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            int index = 0;
            foreach (string s in tablenames)
            {
                list = list + "@table" + index + ",";
                parameters.Add("table" + index, s);
                index++;
            }
            // The trailing comma is removed in the same way, so "(@table0,@table1," becomes
            // "(@table0,@table1)".
            list = list.Substring(0, list.Length - 1) + ")";

            sql = sql + "" + list;
            List<string> primarykeys = Query<string>(sql, parameters);
            return primarykeys;
        }
}
