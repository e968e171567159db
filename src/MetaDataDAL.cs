/*
 * Holds the SQL text used to read and write field metadata: palette entries, their column and
 * table mappings, table and relation lists, and filter definitions. It also creates the
 * MapDefaultFilters table and keeps a per-key cache of closure lists. Nothing in this file runs
 * the query constants, so whatever executes them must bind every @name placeholder they contain.
 * Several SELECTs end in a trailing space after their WHERE clause, so text appended directly
 * still has a separator. The closure methods share MetadataClosureMap: a list must be added for a
 * key before it can be read back, and the first list stored for a key stays there.
 */
using System.Collections.Generic;
using Microsoft.Data.SqlClient;
using ValtaTo.DataTransferObjects;
using Microsoft.Extensions.Configuration;
using ValtaTo.DataTransferObjects;
using System.Linq;


namespace ValtaTo.DataLayer
{
    public partial class MetaDataDAL : BaseDAL
    {
#region SQL SELECT and UPDATE строки

        /// <summary>
        /// Returns only palette entries shown in the palette: DisplayInPalette must be 'Y',
        /// Available must be 1 and DeletedOn must be null. LTRIM(RTRIM()) strips spaces at both
        /// ends, so padded text comes back bare. Several aliases differ from their column names
        /// (DataTypeString, FunctionNameTextString, ScaleIdSmallInt, DisplayInPaletteString), so a
        /// reader filling objects from this result must look up the alias names.
        /// </summary>
        private const string metaDataPaletteSql = @"SELECT     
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
                                    WHERE DisplayInPalette = 'Y' AND m.Available = 1 AND m.DeletedOn is null";

        /// <summary>
        /// Selects the same columns with the same aliases as metaDataPaletteSql but drops the
        /// DisplayInPalette = 'Y' test. Entries hidden from the palette are returned too, as long
        /// as they are available and not soft-deleted.
        /// </summary>
        private const string metaDataSql = @"SELECT     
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
                                    WHERE m.Available = 1 AND m.DeletedOn is null ";

        /// <summary>
        /// The inner join to MetaDataField drops palette entries that have no field row. The join
        /// to MetaDataTable compares trimmed, upper-cased names, so 'Sales ' matches 'sales'. The
        /// left joins keep fields that lack a fact table, fact group or drill-through type, and the
        /// isnull fallbacks fill the gaps. For example, with fk_factTable null, MTF is null, so
        /// FactTableName becomes MF.TableName, FactTableName_PK becomes MT.PrimaryKeyName and
        /// FactDrillGroup is NULL. DISTINCT collapses only rows that agree on every selected
        /// column.
        /// </summary>
        private const string metaDataSqlWithColNames = @"SELECT DISTINCT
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
                                    WHERE M.Available = 1 AND M.DeletedOn is null AND MF.DeletedOn is null ";

        /// <summary>
        /// Uses the same joins, filters and isnull fallbacks as metaDataSqlWithColNames, but
        /// without DISTINCT, so identical rows are kept. Several aliases also differ: DataType,
        /// ScaleId, FunctionNameText, TableName and PrimaryKeyName here stand where the other query
        /// has DataTypeString, ScaleIdSmallInt, FunctionNameTextString, SqlTableName1 and
        /// SqlTableName1_pk. A mapper written for one query will not fill those properties from the
        /// other.
        /// </summary>
        private const string metaDataSqlWithColNames1 = @"SELECT 
                                        MT.TableType as TableType,
                                        M.FieldKey,
                                        LTRIM(RTRIM(M.CategoryName)) as CategoryName, 
                                        LTRIM(RTRIM(M.FieldName)) as FieldName, 
                                        LTRIM(RTRIM(FieldDesc)) as FieldDesc, 
                                        LTRIM(RTRIM(M.DataType)) as DataType,
                                        --M.FieldType,
                                        M.ScaleId ,
                                        M.RankOrganizer,
                                        M.ShowInUserSettings as ShowInUserSettingsString,
                                        M.ShowUserSettingsFilter as ShowUserSettingsFilterString,
                                        LTRIM(RTRIM(M.FunctionName)) as FunctionName,
                                        LTRIM(RTRIM(M.FunctionNameText)) as FunctionNameText,
                                        LTRIM(RTRIM(MF.ColumnName)) as ColumnName,
                                        LTRIM(RTRIM(MT.TableName)) as TableName,
                                        LTRIM(RTRIM(MT.PrimaryKeyName)) as PrimaryKeyName, LTRIM(RTRIM(isnull(MF.AliasName,MT.AliasName))) as AliasName, 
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
                                    WHERE M.Available = 1 AND M.DeletedOn is null AND MF.DeletedOn is null ";
        /// <summary>
        /// Builds the CREATE TABLE script for MapDefaultFilters and hands it, with the table name,
        /// to SchemaInitDAL.check_create_table. Takes no input and returns nothing, so any outcome
        /// comes only from that call.
        /// </summary>
        public static void Initialize_DefaultFiltersSchema()
        {
            // Id is an identity column starting at 1 and stepping by 1, and it is the clustered
            // primary key. MeasureMetaDataId and FilterMetaDataId are required.
            // fk_MetadataFilterId and FilterValue may be null, and Available becomes 1 when an
            // insert leaves it out. SQL Server requires constraint names to be unique within a
            // schema, so PK_Id cannot also name another constraint in dbo.
            string ct_sql = @"SET ANSI_NULLS ON
                                            CREATE TABLE [dbo].[MapDefaultFilters](
                                                [Id] [int] IDENTITY(1,1) NOT NULL,
                                                [MeasureMetaDataId] [int] NOT NULL,
                                                [Available] [bit] DEFAULT (1),
                                                [fk_MetadataFilterId] [int],
                                                [FilterMetaDataId] [int] NOT NULL,
                                                [FilterValue] [nvarchar](4000),
                                                CONSTRAINT [PK_Id] PRIMARY KEY CLUSTERED 	
                                                 (	
 	                                                [Id] ASC	
                                                 )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]	
                                                 ) ON [PRIMARY]	";

            // The name passed here and the table named inside ct_sql must change together if
            // either is renamed.
            SchemaInitDAL.check_create_table("MapDefaultFilters", ct_sql);
        }

        /// <summary>
        /// Returns every palette entry that has a MetaDataField row, including entries with
        /// Available = 0 and entries not shown in the palette. Only DeletedOn on the palette row is
        /// tested; MF.DeletedOn is not. M.[FieldKey] and M.[Available] are qualified because
        /// FieldKey appears in both joined tables. There is no join to MetaDataTable by name, so a
        /// field whose TableName matches no table is still returned. The fact group is reached
        /// through the fact table row MTF, whose own columns are not selected.
        /// </summary>
        private const string sqlMetadataValues = @"SELECT [_internalkey]
                                  ,M.[FieldKey]
                                  ,LTRIM(RTRIM([CategoryName])) as CategoryName
                                  ,LTRIM(RTRIM([FieldName])) as FieldName
                                  ,LTRIM(RTRIM([FieldDesc])) as FieldDesc
                                  ,[DataType] as DataTypeString
                                  ,[DisplayInPalette] as DisplayInPaletteString
                                  ,M.[Available] As Available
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
                                  ,MF.[ColumnName] As SqlColumnName1
								  ,MF.[TableName] As SqlTableName1
								  ,MF.[AliasName] As SqlAliasName1
								  ,MF.[SqlFilter] 
								  ,MF.[FactTableName] as SqlFactTableName
								  ,MF.[FactTableJoinKey] as SqlFactTableJoinKey
								  ,LTRIM(RTRIM(MDFG.FactGroupName)) as SqlFactGroupName
								  ,MF.[DrillThruDefault] 
								  ,MDTT.[DrillThruType]
								  ,MF.[DimensionTableJoinKey]
								  ,MF.[Get_filterfromFact]
								  ,MF.[Fact_Filter] as FactFilter
                              FROM MetaDataPaletteConfiguration M
                              INNER JOIN  MetaDataField MF 
                              
                              ON MF.FieldKey = M.FieldKey
                              left join MetaDataTable MTF on  MTF.Id = MF.fk_factTable
                              left join MetaDataFactGroup MDFG on MTF.fk_FactGroup = MDFG._key
                              left join MetaDataDrillThruType MDTT on MDTT._key = MF.fk_DrillThruTypeId
                              Where M.DeletedOn is null";

        private const string sqlUpdateMetaDataField = @"UPDATE [MetaDataField]
                           SET 
                              [FieldKey] = @fieldKey
                              ,[ColumnName] = @columnName
                              ,[TableName] = @tableName
                              ,[AliasName] = @aliasName
                              ,[SqlFilter] = @sqlFilter
                              ,[FactTableName] = @factTableName
                              ,[FactTableJoinKey] = @factTableJoinKey
                              ,[FactGroupName] = @factGroupName
                              ,[DrillThruDefault] = @drillThruDefault
                              ,[DrillThruType] = @drillThruType
                              ,[DimensionTableJoinKey] = @dimensionTableJoinKey
                              ,[Get_filterfromFact] = @get_filterfromFact
                              ,[Fact_Filter] = @fact_Filter
                              ,[fk_DrillThruTypeId]=@fk_DrillThruTypeId
                              ,[fk_FactGroupId] = @fk_FactGroupId
                            WHERE _idKey = @idKey";

        /// <summary>
        /// Matches on FieldKey and never changes it, so the key itself cannot be renamed through
        /// this statement. Unlike sqlCreateMetaDataEntry, it also writes Cardinality, DisplayRows
        /// and isClosureSetParent. A FieldKey with no row updates nothing, and the statement does
        /// not fail.
        /// </summary>
        private const string sqlUpdateMetaData = @"UPDATE MetaDataPaletteConfiguration
                                SET [CategoryName] = @categoryName 
                              ,[FieldName] = @fieldName
                              ,[FieldDesc] = @fieldDesc
                              ,[DataType] = @dataType
                              ,[DisplayInPalette] = @displayInPalette
                              ,[Available] = @available
                              ,[Filterable] = @filterable
                              ,[Measurable] = @measurable
                              ,[FunctionNameText] = @functionNameText
                              ,[CategoryDisplayOrder] = @categoryDisplayOrder
                              ,[FieldDisplayOrder] = @fieldDisplayOrder
                              ,[ShowInUserSettings] = @showInUserSettings
                              ,[ShowUserSettingsFilter] = @showUserSettingsFilter
                              ,[AddNewVUDefault] = @addNewVUDefault
                              ,[ScaleId] = @scaleId
                              ,[RankOrganizer] = @rankOrganizer
                              ,[FunctionName] = @functionName
                              ,[Cardinality] = @cardinality
                              ,[DisplayRows] = @displayRows
                              ,[IsPii] = @isPii
                              ,[fk_CategoryId]=@fk_CategoryId
                              ,[isClosureSetParent] = @isClosureSetParent
                         WHERE [FieldKey] = @fieldKey";

        /// <summary>
        /// Supplies twenty columns, FieldKey included. Cardinality, DisplayRows,
        /// isClosureSetParent, DeletedOn and _internalkey are not listed, so those columns get
        /// whatever the table defines for an omitted value. The caller chooses the FieldKey, and it
        /// is the value sqlUpdateMetaData matches on later.
        /// </summary>
        private const string sqlCreateMetaDataEntry = @"INSERT INTO MetaDataPaletteConfiguration
                                       ([FieldKey]
                                       ,[CategoryName]
                                       ,[FieldName]
                                       ,[FieldDesc]
                                       ,[DataType]
                                       ,[DisplayInPalette]
                                       ,[Available]
                                       ,[Filterable]
                                       ,[Measurable]
                                       ,[FunctionNameText]
                                       ,[CategoryDisplayOrder]
                                       ,[FieldDisplayOrder]
                                       ,[ShowInUserSettings]
                                       ,[ShowUserSettingsFilter]
                                       ,[AddNewVUDefault]
                                       ,[ScaleId]
                                       ,[RankOrganizer]
                                       ,[FunctionName]
                                       ,[IsPii]
                                       ,[fk_CategoryId])
                                 VALUES
                                       (@fieldKey
                                       ,@categoryName
                                       ,@fieldName
                                       ,@fieldDesc
                                       ,@dataType
                                       ,@displayInPalette
                                       ,@available
                                       ,@filterable
                                       ,@measurable
                                       ,@functionNameText
                                       ,@categoryDisplayOrder
                                       ,@fieldDisplayOrder
                                       ,@showInUserSettings
                                       ,@showUserSettingsFilter
                                       ,@addNewVUDefault
                                       ,@scaleId
                                       ,@rankOrganizer
                                       ,@functionName
                                       ,@isPii
                                       ,@fk_CategoryId)";

        private const string sqlCreateMetadataField = @"INSERT INTO [MetaDataField]
                                                       ([FieldKey]
                                                       ,[ColumnName]
                                                       ,[TableName]
                                                       ,[AliasName]
                                                       ,[SqlFilter]
                                                       ,[FactTableName]
                                                       ,[FactTableJoinKey]
                                                       ,[FactGroupName]
                                                       ,[DrillThruDefault]
                                                       ,[DrillThruType]
                                                       ,[DimensionTableJoinKey]
                                                       ,[Get_filterfromFact]
                                                       ,[Fact_Filter]
                                                       ,[fk_DrillThruTypeId]
                                                       ,[fk_FactGroupId])
                                                 VALUES
                                                       (@fieldKey
                                                       ,@columnName
                                                       ,@tableName
                                                       ,@aliasName
                                                       ,@sqlFilter
                                                       ,@factTableName
                                                       ,@factTableJoinKey
                                                       ,@factGroupName
                                                       ,@drillThruDefault
                                                       ,@drillThruType
                                                       ,@dimensionTableJoinKey
                                                       ,@get_filterfromFact
                                                       ,@fact_Filter
                                                       ,@fk_DrillThruTypeId
                                                       ,@fk_FactGroupId)";

        private const string sqlGetMetaDataField = @"SELECT [_idkey] as FieldId
                            ,[FieldKey] ,[ColumnName] ,[TableName]
                            ,[AliasName] ,[SqlFilter] ,[FactTableName]
                            ,[FactTableJoinKey] ,[FactGroupName] 
                            ,[DrillThruType]
                            ,[DimensionTableJoinKey] 
                            ,[DrillThruDefault] As DrillThruDefaultString
                           ,[Get_filterfromFact] as GetFilterfromFact
                            ,[Fact_Filter],[fk_DrillThruTypeId],[fk_FactGroupId]
                                FROM [MetaDataField] WHERE DeletedOn is null ";

        /// <summary>
        /// Reads palette entries alone, with no join, so entries without a MetaDataField row are
        /// included. So are unavailable entries and entries hidden from the palette; only
        /// soft-deleted rows are dropped. Unlike sqlMetadataValues, it returns fk_CategoryId.
        /// </summary>
        private const string sqlSelectMetadataPaletteConfigurations = @"SELECT [_internalkey]
                                  ,[FieldKey]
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
                                  ,LTRIM(RTRIM([FunctionName])) as FunctionName
                                  ,[Cardinality]
                                  ,[DisplayRows]
                                  ,[IsPii]
                                  ,[fk_CategoryId]
                              FROM  MetaDataPaletteConfiguration WHERE DeletedOn is null ";

        /// <summary>
        /// Turns each relation's two table ids into table names. Both joins are left joins, so a
        /// relation whose id matches no table still comes back, with a null name on that side.
        /// There is no WHERE clause, so every relation row is returned.
        /// </summary>
        private const string sqlSelectMetadataTableRelation = @"Select MDT_t.TableName as TableName
                                                                        ,MDR.FK_Name
                                                                        ,MDT_r.TableName as RelatedTableName
                                                                from MetaDataTableRelation MDR left join MetadataTable MDT_t on MDR.fk_TableName=MDT_t.Id
                                                                left join MetadataTable MDT_r on MDR.fk_RelatedTableName=MDT_r.Id";

        /// <summary>
        /// Returns every MetaDataTable row with no filter; this query has no DeletedOn test.
        /// </summary>
        private const string sqlSelectMetadataTable = @"SELECT [Id] ,[TableName] ,[PrimaryKeyName] 
                                        ,[AliasName],[TableType] FROM [MetaDataTable]";

        /// <summary>
        /// Adds one filter definition from seven parameters, all of which must be bound. The table
        /// is schema-qualified as dbo.MetaDataFilter, so it does not depend on the connection's
        /// default schema.
        /// </summary>
        private const string sqlInsertMetaDataFilter = @"insert into dbo.MetaDataFilter(DataType, FilterCondition, DisplayText, 
                                                    Available, KeyValue, DisplayOrder, SqlFilterCondition)
                                 values (@dataType, @filterCondition, @displayText, 
                                        @available, @keyValue, @displayOrder, @sqlFilterCondition)";

#endregion

#region Closure Map Methods

        /// <summary>
        /// Caches the closure list for a metadata key in MetadataClosureMap. Only the first list
        /// stored for a key is kept: after AddToClosureMap(5, A) and then AddToClosureMap(5, B),
        /// GetClosureListForMetadata(5) returns A.
        /// </summary>
        public static void AddToClosureMap(int mkey, List<DTO_MetaData> clist)
        {
            // This test keeps a repeated key from reaching Add, so a second list for the same key
            // is dropped rather than replacing or merging with the first.
            if (!MetadataClosureMap.ContainsKey(mkey))
            {
                MetadataClosureMap.Add(mkey, clist);
            }
        }

        /// <summary>
        /// Looks up the list stored for mkey by AddToClosureMap.
        /// </summary>
        public static List<DTO_MetaData> GetClosureListForMetadata(int mkey)
        {
            // Declared without a value because TryGetValue always assigns it.
            List<DTO_MetaData> cclist;
            // The bool result is not used. When mkey was never added, TryGetValue sets cclist to
            // null, and callers receive null rather than an empty list, so they must check for it.
            MetadataClosureMap.TryGetValue(mkey, out cclist);
            return cclist;
        }

#endregion

    }
}
