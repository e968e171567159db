/*
 * Data-access methods for field, palette-configuration and table metadata, built on BaseDAL's
 * Query, Execute and ExecuteAndReturnIdentity helpers. Writes put every value into a parameter
 * dictionary, keyed by parameter name without the @, and run a named SQL statement defined
 * elsewhere in the partial class. Reads use inline parameterized SQL and map rows onto DTOs by
 * column alias. Across the writes, empty optional strings become SqlString.Null and the rest are
 * trimmed, flags become "Y" or "N" text, and missing nullable ints become SqlInt32.Null. Some
 * reads first ask sys.synonyms where a table really lives, then query that database's catalog
 * views.
 */
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using System.Data;
using System.Data.SqlTypes;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataLayer
{
    public partial class MetaDataDAL : BaseDAL
    {
        /// <summary>
        /// Updates an existing MetaDataField row and returns the same instance that was passed in,
        /// not a re-read copy. It returns null when Execute reports zero rows.
        /// </summary>
        public static DTO_MetaDataField UpdateMetaDataField(DTO_MetaDataField metaDataField)
        {
            // The row is addressed by FieldId through the idKey parameter, while FieldKey is sent
            // as ordinary data. For Get_FilterfromFact, a present value is passed as the nullable
            // itself and an absent one as SqlBoolean.Null.
            Dictionary<String, Object?> parameters = new Dictionary<string, object?>
            {
                { "fieldKey", metaDataField.FieldKey },
                { "columnName", metaDataField.ColumnName },
                { "tableName", metaDataField.TableName },
                { "aliasName", string.IsNullOrEmpty(metaDataField.AliasName) ? SqlString.Null :metaDataField.AliasName.Trim() },
                {"sqlFilter",string.IsNullOrEmpty(metaDataField.SqlFilter) ?SqlString.Null : metaDataField.SqlFilter.Trim()},
                {"factTableName", string.IsNullOrEmpty(metaDataField.FactTableName) ? SqlString.Null : metaDataField.FactTableName.Trim()},
                {"factTableJoinKey", string.IsNullOrEmpty(metaDataField.FactTableJoinKey) ? SqlString.Null : metaDataField.FactTableJoinKey.Trim()},
                {"factGroupName",string.IsNullOrEmpty(metaDataField.FactGroupName)?SqlString.Null : metaDataField.FactGroupName.Trim()},
                {"drillThruDefault", metaDataField.DrillThruDefault ? "Y" : "N"},
                {"drillThruType", string.IsNullOrEmpty(metaDataField.DrillThruType)?SqlString.Null :metaDataField.DrillThruType.Trim()},
                {"dimensionTableJoinKey", string.IsNullOrEmpty(metaDataField.DimensionTableJoinKey) ?SqlString.Null :metaDataField.DimensionTableJoinKey.Trim()},
                {"get_filterfromFact", metaDataField.Get_FilterfromFact.HasValue? metaDataField.Get_FilterfromFact : SqlBoolean.Null},
                {"fact_Filter", string.IsNullOrEmpty(metaDataField.FactFilter)?SqlString.Null :metaDataField.FactFilter.Trim()},
                {"idKey",  metaDataField.FieldId},
                {"fk_DrillThruTypeId", metaDataField.Fk_DrillThruTypeId.HasValue? metaDataField.Fk_DrillThruTypeId.Value:SqlInt32.Null},
                {"fk_FactGroupId", metaDataField.Fk_FactGroupId.HasValue? metaDataField.Fk_FactGroupId.Value: SqlInt32.Null},

            };
            int result = Execute(sqlUpdateMetaDataField, parameters);
            // A positive count from Execute is taken as success. Zero, for example an idKey with
            // no matching row, gives null to the caller.
            return result > 0 ? metaDataField : null;
        }
        /// <summary>
        /// Updates the palette-configuration row for a field and returns the input instance, or
        /// null when no row was affected.
        /// </summary>
        public static DTO_MetaDataPaletteConfiguration UpdateMetaData(DTO_MetaDataPaletteConfiguration metaData)
        {
            // Only some flags are turned into "Y"/"N". Available, IsPii and isClosureSetParent go
            // through as raw values, as do ScaleId, RankOrganizer, Cardinality and DisplayRows.
            // Cardinality, DisplayRows and isClosureSetParent appear here but not in
            // create_metadataEntry, so an insert cannot set them.
            Dictionary<String, Object?> parameters = new Dictionary<string, object?>
            {
                { "categoryName", metaData.CategoryName },
                { "fieldName", metaData.FieldName },
                { "fieldDesc", metaData.FieldDesc },
                { "dataType", metaData.DataType.ToString() },
                {"displayInPalette",metaData.DisplayInPalette ? "Y" : "N"},
                {"available", metaData.Available},
                {"filterable", metaData.Filterable ? "Y" : "N"},
                {"measurable", metaData.Measurable ? "Y" : "N"},
                {"functionNameText",string.IsNullOrEmpty(metaData.FunctionNameText)?SqlString.Null :metaData.FunctionNameText.Trim()},
                {"categoryDisplayOrder", metaData.CategoryDisplayOrder.HasValue ?Helper.ConvertToInt32(metaData.CategoryDisplayOrder) :SqlInt32.Null},
                {"fieldDisplayOrder",   metaData.FieldDisplayOrder.HasValue ? Helper.ConvertToInt32(metaData.FieldDisplayOrder) :SqlInt32.Null},
                {"showInUserSettings", metaData.ShowInUserSettings ? "Y" : "N"},
                {"showUserSettingsFilter", metaData.ShowUserSettingsFilter ? "Y" : "N"},
                {"addNewVUDefault", metaData.AddNewVUDefault ? "Y" : "N"},
                {"scaleId", metaData.ScaleId},
                {"rankOrganizer", metaData.RankOrganizer},
                {"functionName", string.IsNullOrEmpty(metaData.FunctionName) ?SqlString.Null :metaData.FunctionName.Trim()},
                {"cardinality", metaData.Cardinality},
                {"displayRows", metaData.DisplayRows},
                {"isPii", metaData.IsPii},
                { "fieldKey", metaData.FieldKey },
                {"fk_CategoryId",metaData.Fk_CategoryId.HasValue ? metaData.Fk_CategoryId.Value :SqlInt32.Null},
                {"isClosureSetParent", metaData.isClosureSetParent}
            };
            // The update statement is sqlUpdateMetaData, defined elsewhere, and fieldKey is the
            // only identifying value in this dictionary.
            int result = Execute(sqlUpdateMetaData, parameters);
            return result > 0 ? metaData : null;
        }
        /// <summary>
        /// Looks up one MetaDataTable row by exact table name and returns null when nothing
        /// matches.
        /// </summary>
        public static DTO_MetaDataTable GetMetaDataTable(string tableName)
        {
            string strSql = @"SELECT [Id] ,[TableName] ,[PrimaryKeyName] 
                                        ,[AliasName],[TableType] FROM [MetaDataTable] WHERE[TableName] = @tableName";
            Dictionary<String, Object> parameters = new Dictionary<string, Object>()
            {
                    {"tableName",  tableName}
            };
            // FirstOrDefault means that if several rows share the name, only the first one
            // returned is used.
            DTO_MetaDataTable result = Query<DTO_MetaDataTable>(strSql, parameters).FirstOrDefault();
            return result;
        }
        /// <summary>
        /// Returns the base_object_name of a synonym with this name in the current database, or
        /// null when no synonym has that name.
        /// </summary>
        public static String CheckIfTableNameIsSynonym(string tableName)
        {
            string strSql = "select base_object_name from sys.synonyms where name = @tableName";
            Dictionary<String, Object> parameters = new Dictionary<string, Object>()
            {
                    {"tableName",  tableName}
            };
            String result = Query<String>(strSql, parameters).FirstOrDefault();
            return result;
        }
        /// <summary>
        /// Lists foreign-key relations in which the named table is the source, resolving both table
        /// ids to names.
        /// </summary>
        public static List<DTO_MetaDataTableRelation> GetMetaDataTableRelation(string tableName)
        {
            // Both joins are left joins, yet the WHERE on MDT_t.TableName drops any relation whose
            // source id has no MetaDataTable row. RelatedTableName can still be null when
            // fk_RelatedTableName matches nothing.
            string strSql = @"Select MDT_t.TableName as TableName
                                                                        ,MDR.FK_Name
                                                                        ,MDT_r.TableName as RelatedTableName
                                                                from MetaDataTableRelation MDR left join MetadataTable MDT_t on MDR.fk_TableName=MDT_t.Id
                                                                left join MetadataTable MDT_r on MDR.fk_RelatedTableName=MDT_r.Id WHERE MDT_t.[TableName] = @tableName";
            Dictionary<String, Object> parameters = new Dictionary<string, Object>()
            {
                    {"tableName",  tableName}
            };
            List<DTO_MetaDataTableRelation> result = Query<DTO_MetaDataTableRelation>(strSql, parameters);
            return result;
        }
        /// <summary>
        /// Runs the shared sqlSelectMetadataTable statement with an empty parameter dictionary.
        /// </summary>
        public static List<DTO_MetaDataTable> GetMetaDataTables()
        {
            return BaseDAL.Query<DTO_MetaDataTable>(sqlSelectMetadataTable, new Dictionary<string, object>());

        }

        /// <summary>
        /// Finds the database behind a synonym, then lists the column names of the table with the
        /// same name in that database.
        /// </summary>
        public static List<String> GetMDTColumns(string table)
        {
            Dictionary<String, Object> parameters = new Dictionary<string, Object>()
            {
                    {"table",  table}
            };
            // ParseName with part 3 takes the database part of a multi-part name, so a base object
            // of Sales.dbo.Orders gives Sales.
            string strSql = "select ParseName(base_object_name,3) from sys.synonyms where name = @table";
            String database = Query<String>(strSql, parameters).FirstOrDefault();
            // The one parameter dictionary is reused, so @table here matches TABLE_NAME against
            // the synonym's own name, not its base object name. The database name can't be a
            // parameter, so it is joined into the SQL text.
            strSql = "SELECT COLUMN_NAME FROM " + database + ".INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = @table";
            return Query<string>(strSql, parameters);
        }
        /// <summary>
        /// Same columns as GetMetaDataTable, but limited to rows where both TableType and TableName
        /// are set.
        /// </summary>
        public static List<DTO_MetaDataTable> GetNonNullTableTypeMetaDataTables()
        {
            string strSql = @"SELECT [Id] ,[TableName] ,[PrimaryKeyName] 
                                        ,[AliasName],[TableType] FROM [MetaDataTable] WHERE TableType is not null and TableName is not null";
            return BaseDAL.Query<DTO_MetaDataTable>(strSql, new Dictionary<string, object>());

        }
        /// <summary>
        /// Reads one MetaDataField by its _idkey and returns null if the row is missing or
        /// soft-deleted (DeletedOn set).
        /// </summary>
        public static DTO_MetaDataField GetMetaDataField(int fieldId)
        {
            // Columns are aliased to DTO property names. DrillThruDefault comes back as raw text
            // into DrillThruDefaultString rather than as a bool.
            string strSql = @"SELECT [_idkey] as FieldId
                            ,[FieldKey] ,[ColumnName] ,[TableName]
                            ,[AliasName] ,[SqlFilter] ,[FactTableName]
                            ,[FactTableJoinKey] ,[FactGroupName] 
                            ,[DrillThruType]
                            ,[DimensionTableJoinKey] 
                            ,[DrillThruDefault] As DrillThruDefaultString
                           ,[Get_filterfromFact] as GetFilterfromFact
                            ,[Fact_Filter],[fk_DrillThruTypeId],[fk_FactGroupId]
                                FROM [MetaDataField] WHERE DeletedOn is null  AND [_idkey] = @fieldId";
            Dictionary<String, Object> parameters = new Dictionary<string, Object>()
            {
                    {"fieldId",  fieldId}
            };
            var result = Query<DTO_MetaDataField>(strSql, parameters).FirstOrDefault();
            return result;
        }
        /// <summary>
        /// Returns every non-deleted field, each with its palette configuration attached when one
        /// exists. The conditions argument is not read.
        /// </summary>
        public static List<DTO_MetaDataField> GetMetaDataFieldsWithMetadata(List<Conditions>? conditions = null)
        {

            try
            {
                Dictionary<String, Object> parameters = new Dictionary<string, Object>();
                // Palette configuration is joined on FieldKey. The fact group is reached through
                // the field's fact table (MDF.fk_factTable to MetaDataTable.fk_FactGroup), so
                // FactGroupName and fk_FactGroupId come from that path and not from the field's
                // own fk_FactGroupId column. MD.DeletedOn is null also holds for fields with no
                // palette row, because the left join fills MD's columns with nulls, so those
                // fields are kept.
                String strSql = @"SELECT [_idkey] as FieldId
                            ,MDF.[FieldKey],MDF.[ColumnName]   ,MDF.[TableName]
                            ,MDF.[AliasName] ,[SqlFilter] ,[FactTableName]
                            ,[FactTableJoinKey] ,MDFG.[FactGroupName] 
                            ,MDTT.[DrillThruType]
                            ,[DimensionTableJoinKey] 
                            ,[DrillThruDefault] As DrillThruDefaultString
                           ,[Get_filterfromFact] as GetFilterfromFact
						   ,MD.[FieldKey] as MD_FieldKey
                                  ,LTRIM(RTRIM([CategoryName])) as CategoryName
                                  ,LTRIM(RTRIM([FieldName])) as FieldName
                                  ,LTRIM(RTRIM([FieldDesc])) as FieldDesc
                                  ,[DataType] as DataTypeString
                                  ,[DisplayInPalette] as DisplayInPaletteString
                                  ,MD.[Available] As Available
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
                                  ,LTRIM(RTRIM([FunctionName])) as FunctionName
                                  ,[Cardinality]
                                  ,[DisplayRows]
                                  ,[IsPii]
                                  ,[Fact_Filter]
                                  ,[fk_DrillThruTypeId]
                                  ,MDFG.[_key] as fk_FactGroupId    
                                  ,[fk_CategoryId]
                                  ,[fk_factTable] as fk_FactTable
									FROM [MetaDataField] MDF
									left join MetaDataPaletteConfiguration MD
                                                    on MDF.FieldKey =  MD.FieldKey 
                                                    left join MetaDataTable MTF on  MTF.Id = MDF.fk_factTable
                                                    left join MetaDataFactGroup MDFG on MTF.fk_FactGroup = MDFG._key 
                                                    left join MetaDataDrillThruType MDTT on MDTT._key = MDF.fk_DrillThruTypeId
                                                    WHERE MDF.DeletedOn is null  AND MD.DeletedOn is null ";

                // Rows first land in the flat DTO_Metadata_MetaDataField shape and are then split
                // into a field object plus a nested metadata object.
                List<DTO_Metadata_MetaDataField> data = BaseDAL.Query<DTO_Metadata_MetaDataField>(strSql, parameters);
                // A null result from Query becomes an empty list.
                var result = data != null ? data.Select(m => new DTO_MetaDataField
                {
                    AliasName = m.AliasName,
                    FieldKey = m.FieldKey,
                    FieldId = m.FieldId,
                    ColumnName = m.ColumnName,
                    TableName = m.TableName,
                    DimensionTableJoinKey = m.DimensionTableJoinKey,
                    DrillThruDefault = m.DrillThruDefault,
                    DrillThruType = m.DrillThruType,
                    FactFilter = m.FactFilter,
                    FactGroupName = m.FactGroupName,
                    FactTableJoinKey = m.FactTableJoinKey,
                    FactTableName = m.FactTableName,
                    Get_FilterfromFact = m.Get_FilterfromFact,
                    SqlFilter = m.SqlFilter,
                    Fk_FactGroupId=m.Fk_FactGroupId,
                    Fk_DrillThruTypeId=m.Fk_DrillThruTypeId,
                    DataType=m.DataType,
                    fk_FactTable = m.fk_FactTable,
                    MetaData = m.MD_FieldKey == null ? null : new DTO_MetaData
                    {
                        FieldKey = m.MD_FieldKey ?? 0,
                        CategoryName = m.CategoryName,
                        FieldName = m.FieldName,
                        FieldDesc = m.FieldDesc,
                        DataType = m.DataType ?? 0,
                        DisplayInPalette = m.DisplayInPalette ?? false,
                        Available = m.Available ?? false,
                        Measurable = m.Measurable ?? false,
                        Filterable = m.Filterable ?? false,
                        FunctionNameText = m.FunctionNameText,
                        CategoryDisplayOrder = m.CategoryDisplayOrder,
                        FieldDisplayOrder = m.FieldDisplayOrder,
                        ShowInUserSettings = m.ShowInUserSettings ?? false,
                        ShowUserSettingsFilter = m.ShowUserSettingsFilter ?? false,
                        AddNewVUDefault = m.AddNewVUDefault ?? false,
                        ScaleId = m.ScaleId ?? 0,
                        RankOrganizer = m.RankOrganizer ?? 0,
                        Cardinality = m.Cardinality ?? -1,
                        DisplayRows = m.DisplayRows ?? 50,
                        IsPii = m.IsPii ?? false,
                        Fk_CategoryId=m.Fk_CategoryId                    }
                }).ToList() : new List<DTO_MetaDataField>();
                return result;
            }
            catch (Exception ex)
            {
                // The error is logged with a fixed message before being rethrown, so callers still
                // see the failure.
                ErrorHandler.AppHandleError(ex, "Error in fetching MetadaFields in GetMetaDataFieldsWithMetadata", "");
                throw ex;
            }
        }

        /// <summary>
        /// Counts tables with this name in the current database's sys.tables. 0 means none. The
        /// count can exceed 1 when the same name exists in more than one schema, because schema is
        /// not filtered.
        /// </summary>
        public static int CheckIfTableExists(string tableName)
        {
            string strSql = @"Select count(object_id)
                                from sys.tables
                                where [name] = @tableName";
            Dictionary<String, Object> parameters = new Dictionary<string, Object>()
            {
                    {"tableName",  tableName}
            };
            return Query<int>(strSql, parameters).FirstOrDefault();
        }


        /// <summary>
        /// Same count as CheckIfTableExists, but against the catalog of the named data database.
        /// </summary>
        public static int CheckIfTableExistsinDataDb(string tableName, string dataDb)
        {
            // Leading and trailing brackets are stripped, any inner ] is doubled, and the result
            // is wrapped in brackets, so "[Sales]" becomes "[Sales]" and "my]db" becomes
            // "[my]]db]". Null or empty is left as it is.
            string safeDataDb = string.IsNullOrEmpty(dataDb) ? dataDb : "[" + dataDb.Trim('[', ']').Replace("]", "]]") + "]";
            string strSql = $@"Select count(object_id)
                                from {safeDataDb}.sys.tables
                                where [name] = @tableName";
            Dictionary<String, Object> parameters = new Dictionary<string, Object>()
            {
                    {"tableName",  tableName}
            };
            return Query<int>(strSql, parameters).FirstOrDefault();
        }
        /// <summary>
        /// Inserts a palette-configuration row only when SchemaInitDAL.check_row_exist reports no
        /// row with this fieldKey. It returns the input instance on success and null otherwise.
        /// </summary>
        public static DTO_MetaDataPaletteConfiguration create_metadataEntry(DTO_MetaDataPaletteConfiguration metaData)
        {
            // Starts at -1 so that a skipped insert falls through to the null return below.
            int result = -1;
            // The key is compared as its string form because check_row_exist takes the value as a
            // string.
            if (!SchemaInitDAL.check_row_exist("MetaDataPaletteConfiguration", "fieldKey", metaData.FieldKey.ToString()))
            {
                // Display orders and the category id are cast to SqlInt32 explicitly so both
                // branches of each conditional share one type.
                Dictionary<String, Object?> parameters = new Dictionary<string, object?>
                {
                { "categoryName", metaData.CategoryName },
                { "fieldName", metaData.FieldName },
                { "fieldDesc", metaData.FieldDesc },
                { "dataType", metaData.DataType.ToString() },
                {"displayInPalette",metaData.DisplayInPalette ? "Y" : "N"},
                {"available", metaData.Available},
                {"filterable", metaData.Filterable ? "Y" : "N"},
                {"measurable", metaData.Measurable ? "Y" : "N"},
                {"functionNameText",string.IsNullOrEmpty(metaData.FunctionNameText)?SqlString.Null :metaData.FunctionNameText.Trim()},
                {"categoryDisplayOrder", metaData.CategoryDisplayOrder.HasValue?(SqlInt32)Helper.ConvertToInt32(metaData.CategoryDisplayOrder) :SqlInt32.Null},
                {"fieldDisplayOrder", metaData.FieldDisplayOrder.HasValue?(SqlInt32)Helper.ConvertToInt32(metaData.FieldDisplayOrder) :SqlInt32.Null},
                {"showInUserSettings", metaData.ShowInUserSettings ? "Y" : "N"},
                {"showUserSettingsFilter", metaData.ShowUserSettingsFilter ? "Y" : "N"},
                {"addNewVUDefault", metaData.AddNewVUDefault ? "Y" : "N"},
                {"scaleId", metaData.ScaleId},
                {"rankOrganizer", metaData.RankOrganizer},
                {"functionName", string.IsNullOrEmpty(metaData.FunctionName) ?SqlString.Null :metaData.FunctionName.Trim()},
                {"isPii", metaData.IsPii},
                { "fieldKey", metaData.FieldKey },
                {"fk_CategoryId",metaData.Fk_CategoryId.HasValue? (SqlInt32)metaData.Fk_CategoryId.Value :SqlInt32.Null}
                };
                // The identity that comes back only decides success and is not copied onto
                // metaData.
                result = ExecuteAndReturnIdentity(sqlCreateMetaDataEntry, parameters);
            }
            return result > 0 ? metaData : null;

        }
        /// <summary>
        /// Inserts a MetaDataField row and returns it as re-read from the database by its new
        /// identity.
        /// </summary>
        public static DTO_MetaDataField create_metadataField(DTO_MetaDataField metaDataField)
        {

            // Unlike UpdateMetaDataField there is no idKey, since the database assigns it. The
            // other values are normalised the same way.
            Dictionary<String, Object?> parameters = new Dictionary<string, object?>
            {
                { "columnName", metaDataField.ColumnName },
                { "tableName", metaDataField.TableName },
                { "aliasName", string.IsNullOrEmpty(metaDataField.AliasName) ? SqlString.Null :metaDataField.AliasName.Trim() },
                {"sqlFilter",string.IsNullOrEmpty(metaDataField.SqlFilter) ?SqlString.Null : metaDataField.SqlFilter.Trim()},
                {"factTableName", string.IsNullOrEmpty(metaDataField.FactTableName) ? SqlString.Null : metaDataField.FactTableName.Trim()},
                {"factTableJoinKey", string.IsNullOrEmpty(metaDataField.FactTableJoinKey) ? SqlString.Null : metaDataField.FactTableJoinKey.Trim()},
                {"factGroupName",string.IsNullOrEmpty(metaDataField.FactGroupName)?SqlString.Null : metaDataField.FactGroupName.Trim()},
                {"drillThruDefault", metaDataField.DrillThruDefault ? "Y" : "N"},
                {"drillThruType", string.IsNullOrEmpty(metaDataField.DrillThruType)?SqlString.Null :metaDataField.DrillThruType.Trim()},
                {"dimensionTableJoinKey", string.IsNullOrEmpty(metaDataField.DimensionTableJoinKey) ?SqlString.Null :metaDataField.DimensionTableJoinKey.Trim()},
                {"get_filterfromFact", metaDataField.Get_FilterfromFact.HasValue? metaDataField.Get_FilterfromFact : SqlBoolean.Null},
                {"fact_Filter", string.IsNullOrEmpty(metaDataField.FactFilter)?SqlString.Null :metaDataField.FactFilter.Trim()},
                {"fieldKey",  metaDataField.FieldKey},
                {"fk_DrillThruTypeId", metaDataField.Fk_DrillThruTypeId.HasValue? metaDataField.Fk_DrillThruTypeId.Value:SqlInt32.Null},
                {"fk_FactGroupId", metaDataField.Fk_FactGroupId.HasValue? metaDataField.Fk_FactGroupId.Value: SqlInt32.Null}
            };

            int result = ExecuteAndReturnIdentity(sqlCreateMetadataField, parameters);
            // The re-read uses GetMetaDataField, which returns null if no non-deleted row has that
            // identity.
            return GetMetaDataField(result);
        }

        /// <summary>
        /// Returns each distinct pair of claim string and metadata id from the SSO mapping table,
        /// sorted by claim string, passing null instead of a parameter dictionary.
        /// </summary>
        public static List<DTO_MetaDataSSOProvider> GetMetaDataFromSSOProvider()
        {
            string strSql = @"SELECT distinct val_ClaimString,MetadataId FROM MetaDataSSOMap mds order by val_ClaimString";
            return BaseDAL.Query<DTO_MetaDataSSOProvider>(strSql, null);
        }
    }
}
