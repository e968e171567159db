/*
 * Reads and writes drill-through set definitions (MetaDataDrillThruSet rows) and their display
 * columns (MetaDataDrillThruSetColumn rows). Each method builds SQL text plus a name-to-value
 * parameter dictionary and hands both to BaseDAL.Query or BaseDAL.Execute. Most readers append a
 * WHERE clause to one of the shared SELECT constants, and methods prefixed "new" pair with the
 * constants prefixed "new", which also carry foreign keys such as fk_FactTable, fk_DrillThruType
 * and fk_TableName. Every set insert and update first calls CheckAndUpdateIsDefaultForDTS, so a
 * set saved as default clears the flag on the other sets of its drill-through type. Deletes are
 * soft: rows get a DeletedOn stamp that the column readers filter on, and deleting a set also
 * detaches it from VisualUnitDetail rows.
 */
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;

namespace ValtaTo.DataLayer
{
    /// <summary>
    /// Holds only static methods and constant SQL text, so no state carries over between calls.
    /// Each method opens its own round trip through BaseDAL, and a sequence of calls such as
    /// delete-set-then-delete-columns runs as separate statements.
    /// </summary>
    public class MetadataDrillThruDAL : BaseDAL
    {
        /// <summary>
        /// Base SELECT for drill-through sets; callers append their own WHERE clause, which is why
        /// the set columns are aliased MDS. The INNER JOINs drop any set whose fk_FactTable has no
        /// MetadataTable row, or whose table has no fact group. The LEFT JOIN keeps sets that have
        /// no type row and leaves DrillThruType NULL for them. FactGroupName and FromTableQuery are
        /// taken from the joined group name and table name, not from the columns of the same name
        /// stored on the set row.
        /// </summary>
        private const string sqlSelectMetadataDrillThruSet = @"SELECT [_idkey]
                                                  ,MDS.[Id]
                                                  ,[HLSysType]
                                                  ,[Name]
                                                  ,MDFG.[FactGroupName]
                                                  ,MDTT.[DrillThruType]
                                                  ,MT.TableName as FromTableQuery
                                                  ,[DefaultAliasName]
                                                  ,[isDefault]
                                                  ,[CreatedOn]
                                                  ,[LastUpdatedOn]
                                                  ,[SortColumns]
                                                  ,[Visible]
                                                  ,[RenderMode]
                                                  ,[AdditionalButtons]
                                                  ,[isSearchAllowed]
                                                  ,[isColumnSearchAllowed]
                                              FROM [MetaDataDrillThruSet] MDS INNER JOIN MetadataTable MT on MDS.fk_FactTable=MT.Id 
                                                    Inner join MetaDataFactGroup MDFG on MDFG._key=MT.fk_FactGroup 
                                                    Left join MetaDataDrillThruType MDTT on MDTT._key = MDS.fk_DrillthruType";

        /// <summary>
        /// Uses the same joins and row rules as the base set SELECT and also returns the raw
        /// fk_FactTable and fk_DrillThruType keys. Those keys are what
        /// newUpdateMetadataDrillThruSet writes back, so a read-edit-save cycle through the
        /// new-prefixed methods keeps them intact.
        /// </summary>
        private const string newsqlSelectMetadataDrillThruSet = @"SELECT [_idkey]
                                                  ,MDS.[Id]
                                                  ,[HLSysType]
                                                  ,[Name]
                                                  ,MDFG.[FactGroupName]
                                                  ,MDTT.[DrillThruType]
                                                  ,MT.TableName as FromTableQuery
                                                  ,[DefaultAliasName]
                                                  ,[isDefault]
                                                  ,[CreatedOn]
                                                  ,[LastUpdatedOn]
                                                  ,[SortColumns]
                                                  ,[Visible]
                                                  ,[RenderMode]
                                                  ,[AdditionalButtons]
                                                  ,[isSearchAllowed]
                                                  ,[isColumnSearchAllowed]
                                                  ,[fk_FactTable]
                                                  ,[fk_DrillThruType]
                                              FROM [MetaDataDrillThruSet] MDS INNER JOIN MetadataTable MT on MDS.fk_FactTable=MT.Id 
                                                    Inner join MetaDataFactGroup MDFG on MDFG._key=MT.fk_FactGroup 
                                                    Left join MetaDataDrillThruType MDTT on MDTT._key = MDS.fk_DrillthruType";

        /// <summary>
        /// Base SELECT for columns; callers append the WHERE clause. Each ISNULL lets a column row
        /// override DataType, FieldName or ColumnName. When the row leaves one NULL, the value of
        /// the linked Metadata or MetaDataField row is used, so a row with FieldName NULL whose
        /// Metadata FieldName is 'Amount' reads back as 'Amount'. The correlated subquery turns
        /// EncryptforMDSCId, which holds another column row's Id, into that row's MetaDataId. It
        /// yields NULL when EncryptforMDSCId is NULL or points at nothing. The LEFT JOINs keep
        /// columns that have no MetaDataId, with the joined values left NULL.
        /// </summary>
        private const string sqlSelectMetadataDrillThruSetColumns = @"SELECT DISTINCT  MDS.Id
                                                                      ,[MetaDataDrillThruSetId]
                                                                      ,[MetaDataId]
                                                                      ,ISNULL(MDS.DataType,MD.DataType) as DataType
                                                                      ,ISNULL(MDS.FieldName,MD.FieldName) as FieldName
                                                                      ,[DisplayOrder]
                                                                      ,[CreatedOn]
                                                                      ,[LastUpdatedOn]
                                                                      ,MT.[TableName]
                                                                      ,ISNULL(MDS.[ColumnName],MDF.[ColumnName])  as ColumnName
                                                                      ,[EmptyColor]
                                                                      ,[hideInDrillThru]
                                                                      ,[storedProcedureToFetchTargetObject]
                                                                      ,[APIContext]
                                                                      ,[JavascriptTarget]
                                                                      ,[JavascriptTargetParams]
                                                                      ,[EncryptforMDSCId]
                                                                       ,[DisplayTruncateColumn]
                                                                      ,(select [MetaDataId] from [MetaDataDrillThruSetColumn]
																								where Id = MDS.[EncryptforMDSCId]) MetadataIdForEncryptforMDSCId
                                                                      ,[AllowedPrivileges]
                                                                      ,[fk_ocvid],
                                                                        MDS.IsSortable
                                                                        , ISNULL( MDF.AliasName, MT.AliasName) as SqlAliasName1
                                                                  FROM MetaDataDrillThruSetColumn MDS
                                                                    LEFT JOIN MetaDataField MDF On MDF.FieldKey = MDS.MetaDataId 
                                                                    LEFT JOIN MetadataTable MT on MDF.fk_TableName=MT.Id
                                                                    LEFT JOIN Metadata MD on MD.FieldKey=mdf.FieldKey";

        /// <summary>
        /// Same column SELECT as above, with IsNavigationAllowed and the column row's own
        /// fk_TableName added. This is the read shape that matches
        /// newInsertMetadataDrillThruSetColumn and newUpdateMetadataDrillThruSetColumn.
        /// </summary>
        private const string newsqlSelectMetadataDrillThruSetColumns = @"SELECT DISTINCT  MDS.Id
                                                                      ,[MetaDataDrillThruSetId]
                                                                      ,[MetaDataId]
                                                                      ,ISNULL(MDS.DataType,MD.DataType) as DataType
                                                                      ,ISNULL(MDS.FieldName,MD.FieldName) as FieldName
                                                                      ,[DisplayOrder]
                                                                      ,[CreatedOn]
                                                                      ,[LastUpdatedOn]
                                                                      ,MT.[TableName]
                                                                      ,ISNULL(MDS.[ColumnName],MDF.[ColumnName])  as ColumnName
                                                                      ,[EmptyColor]
                                                                      ,[hideInDrillThru]
                                                                      ,[storedProcedureToFetchTargetObject]
                                                                      ,[APIContext]
                                                                      ,[JavascriptTarget]
                                                                      ,[JavascriptTargetParams]
                                                                      ,[EncryptforMDSCId]
                                                                      ,[DisplayTruncateColumn]
                                                                      ,(select [MetaDataId] from [MetaDataDrillThruSetColumn]
																								where Id = MDS.[EncryptforMDSCId]) MetadataIdForEncryptforMDSCId
                                                                      ,[AllowedPrivileges]
                                                                      ,[fk_ocvid]
                                                                      ,[IsSortable]
                                                                      ,[IsNavigationAllowed]
                                                                      ,mds.[fk_TableName]
                                                                      ,ISNULL( MDF.AliasName, MT.AliasName) as SqlAliasName1
                                                                  FROM MetaDataDrillThruSetColumn MDS
                                                                    LEFT JOIN MetaDataField MDF On MDF.FieldKey = MDS.MetaDataId 
                                                                    LEFT JOIN MetadataTable MT on MDF.fk_TableName=MT.Id
                                                                    LEFT JOIN Metadata MD on MD.FieldKey=mdf.FieldKey";

        private const string sqlDeleteMetadataDrillThruSetColumn = @"DELETE FROM [MetaDataDrillThruSetColumn]
                                                                    WHERE [Id] = @id";

        /// <summary>
        /// Inserts one column row with only the listed fields. CreatedOn, DataType, TableName,
        /// EncryptforMDSCId, IsSortable and fk_TableName are not written, so they take whatever
        /// default or NULL the table gives them.
        /// </summary>
        private const string sqlInsertMetadataDrillThruSetColumn = @"INSERT INTO [MetaDataDrillThruSetColumn]
                                                                   ([MetaDataDrillThruSetId]
                                                                   ,[MetaDataId]
                                                                   ,[FieldName]
                                                                   ,[DisplayOrder]
                                                                   ,[LastUpdatedOn]
                                                                   ,[EmptyColor]
                                                                   ,[hideInDrillThru]
                                                                   ,[storedProcedureToFetchTargetObject]
                                                                   ,[APIContext]
                                                                   ,[JavascriptTarget]
                                                                   ,[JavascriptTargetParams]
                                                                   ,[AllowedPrivileges]
                                                                   ,[fk_ocvid]
                                                                   ,[ColumnName]
                                                                   ,[DisplayTruncateColumn])
                                                             VALUES
                                                                   (@metaDataDrillThruSetId
                                                                   ,@metaDataId
                                                                   ,@fieldName
                                                                   ,@displayOrder
                                                                   ,@lastUpdatedOn
                                                                   ,@emptyColor
                                                                   ,@hideInDrillThru
                                                                   ,@storedProcedureToFetchTargetObject
                                                                   ,@apiContext
                                                                   ,@javascriptTarget
                                                                   ,@javascriptTargetParams
                                                                   ,@allowedPrivileges
                                                                   ,@fk_ocvid
                                                                   ,@columnName
                                                                   ,@DisplayTruncateColumn)";


        /// <summary>
        /// Fuller column insert that also writes DataType, CreatedOn, TableName, fk_TableName and
        /// IsSortable. EncryptforMDSCId is still absent; it is filled in afterwards by
        /// UpdateEncryptforMDSCId or by one of the column update statements.
        /// </summary>
        private const string newsqlInsertMetadataDrillThruSetColumn = @"INSERT INTO [MetaDataDrillThruSetColumn]
                                                                   ([MetaDataDrillThruSetId]
                                                                   ,[MetaDataId]
                                                                   ,[DataType]
                                                                   ,[FieldName]
                                                                   ,[DisplayOrder]
                                                                   ,[CreatedOn]
                                                                   ,[LastUpdatedOn]
                                                                   ,[TableName]
                                                                   ,[EmptyColor]
                                                                   ,[hideInDrillThru]
                                                                   ,[storedProcedureToFetchTargetObject]
                                                                   ,[APIContext]
                                                                   ,[JavascriptTarget]
                                                                   ,[JavascriptTargetParams]
                                                                   ,[AllowedPrivileges]
                                                                   ,[fk_ocvid]
                                                                   ,[ColumnName]
                                                                   ,[DisplayTruncateColumn]
                                                                   ,[fk_TableName]
                                                                   ,[IsSortable])
                                                             VALUES
                                                                   (@metaDataDrillThruSetId
                                                                   ,@metaDataId
                                                                   ,@dataType
                                                                   ,@fieldName
                                                                   ,@displayOrder
                                                                   ,@createdOn
                                                                   ,@lastUpdatedOn
                                                                   ,@tableName
                                                                   ,@emptyColor
                                                                   ,@hideInDrillThru
                                                                   ,@storedProcedureToFetchTargetObject
                                                                   ,@apiContext
                                                                   ,@javascriptTarget
                                                                   ,@javascriptTargetParams
                                                                   ,@allowedPrivileges
                                                                   ,@fk_ocvid
                                                                   ,@columnName
                                                                   ,@DisplayTruncateColumn
                                                                   ,@fk_TableName
                                                                   ,@isSortable)";

        /// <summary>
        /// Overwrites every editable field of the column row whose Id matches, including
        /// MetaDataDrillThruSetId, so the same statement can move a column to another set.
        /// IsSortable, fk_TableName, CreatedOn and DeletedOn are left as they are.
        /// </summary>
        private const string sqlUpdateMetadataDrillThruSetColumn = @"UPDATE [MetaDataDrillThruSetColumn]
                               SET 
                                  [DataType] = @dataType
                                  ,[FieldName] = @fieldName
                                  ,[DisplayOrder] = @displayOrder
                                  ,[LastUpdatedOn] = @lastUpdatedOn
                                  ,[TableName] = @tableName
                                  ,[ColumnName] = @columnName
                                  ,[DisplayTruncateColumn] = @DisplayTruncateColumn
                                  ,[EmptyColor] = @emptyColor
                                  ,[hideInDrillThru] = @hideInDrillThru
                                  ,[storedProcedureToFetchTargetObject] = @storedProcedureToFetchTargetObject
                                  ,[APIContext] = @apiContext
                                  ,[JavascriptTarget] = @javascriptTarget
                                  ,[JavascriptTargetParams] = @javascriptTargetParams
                                  ,[EncryptforMDSCId] =@encryptforMDSCId
                                  ,[AllowedPrivileges] = @allowedPrivileges
                                  ,[fk_ocvid] = @fk_ocvid
                                    , [MetaDataDrillThruSetId] = @metaDataDrillThruSetId
                                    ,  [MetaDataId] = @metaDataId 
                                    WHERE Id = @id";

        /// <summary>
        /// Same overwrite as the statement above, with fk_TableName and IsSortable written as well.
        /// </summary>
        private const string newsqlUpdateMetadataDrillThruSetColumn = @"UPDATE [MetaDataDrillThruSetColumn]
                               SET 
                                  [DataType] = @dataType
                                  ,[FieldName] = @fieldName
                                  ,[DisplayOrder] = @displayOrder
                                  ,[LastUpdatedOn] = @lastUpdatedOn
                                  ,[TableName] = @tableName
                                  ,[ColumnName] = @columnName
                                  ,[DisplayTruncateColumn] = @DisplayTruncateColumn
                                  ,[EmptyColor] = @emptyColor
                                  ,[hideInDrillThru] = @hideInDrillThru
                                  ,[storedProcedureToFetchTargetObject] = @storedProcedureToFetchTargetObject
                                  ,[APIContext] = @apiContext
                                  ,[JavascriptTarget] = @javascriptTarget
                                  ,[JavascriptTargetParams] = @javascriptTargetParams
                                  ,[EncryptforMDSCId] =@encryptforMDSCId
                                  ,[AllowedPrivileges] = @allowedPrivileges
                                  ,[fk_ocvid] = @fk_ocvid
                                  ,[MetaDataDrillThruSetId] = @metaDataDrillThruSetId
                                  ,[MetaDataId] = @metaDataId 
                                  ,[fk_TableName] = @fk_TableName
                                  ,[IsSortable] = @IsSortable
                                    WHERE Id = @id";

        public static void Initialize()
        {
            CreateDrillThruSetMetadatas();
        }

        /// <summary>
        /// Finds the default set (isDefault = 1) whose fact table belongs to the named fact group,
        /// by joining through MetadataTable to MetaDataFactGroup. FirstOrDefault on an int list
        /// gives 0 when nothing matches, so 0 means no default set. If several defaults match, the
        /// query has no ORDER BY and returns whichever row comes first.
        /// </summary>
        public static int GetMDSIdUsingFactGroup(string factGroup)
        {
            var sqlTxt = $@"select MDS.Id from MetaDataDrillThruSet MDS Inner join MetadataTable MT on MDS.fk_FactTable=MT.Id
                           Inner join MetaDataFactGroup MDFG on MDFG._key=MT.fk_factGroup where 
							MDFG.FactGroupName=@factGroup and MDS.isDefault=1";

            var parms2 = new Dictionary<string, object>
            {
                { "factGroup", factGroup }
            };
            int mds = BaseDAL.Query<int>(sqlTxt, parms2).FirstOrDefault();
            return mds;
        }

        /// <summary>
        /// Reads the set table directly, without the joins, so FactGroupName and FromTableQuery are
        /// the stored values. With the default skipDefault = true every row is returned,
        /// soft-deleted ones included. Passing false keeps only rows with isDefault = 1.
        /// </summary>
        public static List<DTO_MetadataDrillThruSet> GetAllMds(bool skipDefault = true)
        {
            string sqlTxt = $"select * from MetaDataDrillThruSet";
            if (!skipDefault)
            {
                sqlTxt += $" where  isDefault=1";
            }


            List<DTO_MetadataDrillThruSet> mds = BaseDAL.Query<DTO_MetadataDrillThruSet>(sqlTxt, null);
            return mds;
        }

        /// <summary>
        /// Returns the set with the given Id through the base SELECT, or null when no row matches.
        /// The INNER JOINs mean a set whose fact table or fact group link is missing is not found.
        /// Passing skipDefault = false also returns null unless the set is the default. DeletedOn
        /// is not tested, so a soft-deleted set is still returned.
        /// </summary>
        public static DTO_MetadataDrillThruSet GetMetadataDrillThruSet(int id, bool skipDefault = true)
        {
            string sqlTxt = sqlSelectMetadataDrillThruSet + $" WHERE MDS.Id = @id";
            if (!skipDefault)
            {
                sqlTxt += $" and  isDefault=1";
            }

            var parms2 = new Dictionary<string, object>
            {
                { "id", id }
            };
            var drillThruSet = BaseDAL.Query<DTO_MetadataDrillThruSet>(sqlTxt, parms2).FirstOrDefault();
            return drillThruSet;
        }

        /// <summary>
        /// Same lookup and null rules as GetMetadataDrillThruSet, but through the SELECT that also
        /// returns fk_FactTable and fk_DrillThruType.
        /// </summary>
        public static DTO_MetadataDrillThruSet newGetMetadataDrillThruSet(int id, bool skipDefault = true)
        {
            string sqlTxt = newsqlSelectMetadataDrillThruSet + $" WHERE MDS.Id = @id";
            if (!skipDefault)
            {
                sqlTxt += $" and  isDefault=1";
            }

            var parms2 = new Dictionary<string, object>
            {
                { "id", id }
            };
            var drillThruSet = BaseDAL.Query<DTO_MetadataDrillThruSet>(sqlTxt, parms2).FirstOrDefault();
            return drillThruSet;
        }

        /// <summary>
        /// Returns the live columns of one set. The test MDF.DeletedOn is null also holds when the
        /// LEFT JOIN found no field row. Columns with no MetaDataId therefore stay in the result,
        /// while columns whose linked field was soft-deleted drop out. An unknown set Id yields an
        /// empty list.
        /// </summary>
        public static List<DTO_MetadataDrillThruColumn> GetMetadataDrillThruColumns(int id)
        {
            string sqlTxt = sqlSelectMetadataDrillThruSetColumns + $" WHERE MDS.[MetaDataDrillThruSetID] = @id AND MDS.DeletedOn is null AND MDF.DeletedOn is null";

            var parms2 = new Dictionary<string, object>
            {
                { "id", id }
            };
            var drillThruSet = BaseDAL.Query<DTO_MetadataDrillThruColumn>(sqlTxt, parms2);
            return drillThruSet;
        }

        /// <summary>
        /// Same filter as GetMetadataDrillThruColumns, using the wider column list with
        /// IsNavigationAllowed and fk_TableName.
        /// </summary>
        public static List<DTO_MetadataDrillThruColumn> newGetMetadataDrillThruColumns(int id)
        {
            string sqlTxt = newsqlSelectMetadataDrillThruSetColumns + $" WHERE MDS.[MetaDataDrillThruSetID] = @id AND MDS.DeletedOn is null AND MDF.DeletedOn is null";

            var parms2 = new Dictionary<string, object>
            {
                { "id", id }
            };
            var drillThruSet = BaseDAL.Query<DTO_MetadataDrillThruColumn>(sqlTxt, parms2);
            return drillThruSet;
        }

        /// <summary>
        /// Returns every live column in any set that references the given field key. Unlike the
        /// set-scoped readers, it does not test the linked field's DeletedOn.
        /// </summary>
        public static List<DTO_MetadataDrillThruColumn> GetMetadataDrillThruColumnsForMetaDataId(int fieldKey)
        {
            string sqlTxt = sqlSelectMetadataDrillThruSetColumns + @" WHERE [MetaDataId] = @fieldKey AND MDS.DeletedOn is null";

            var parms2 = new Dictionary<string, object>
            {
                { "fieldKey", fieldKey }
            };
            var drillThruSet = BaseDAL.Query<DTO_MetadataDrillThruColumn>(sqlTxt, parms2);
            return drillThruSet;
        }

        /// <summary>
        /// Inserts a set row with an Id supplied by the caller, since [Id] is written explicitly.
        /// Returns the value from BaseDAL.Execute. It returns 0 when the argument is null, and also
        /// when an exception is caught and reported through ErrorHandler.
        /// </summary>
        public static int InsertNewMDS(DTO_MetadataDrillThruSet metaDataDrillThru)
        {
            try
            {
                if (metaDataDrillThru != null)
                {
                    var sqlTxt = @"INSERT INTO [dbo].[MetaDataDrillThruSet]
                       ([Id],[HLSysType],[Name],[FactGroupName],[DrillThruType],[FromTableQuery], [DefaultAliasName]
                       ,[isDefault] ,[CreatedOn],[LastUpdatedOn] ,[SortColumns],[RenderMode],[AdditionalButtons],[IsSearchAllowed],[IsColumnSearchAllowed], [Visible] ) VALUES
                       (@Id,@HLSysType,@Name ,@FactGroupName,@DrillThruType,@FromTableQuery, @DefaultAliasName
		               ,@isDefault ,@CreatedOn,@LastUpdatedOn,@SortColumns, @RenderMode ,@AdditionalButtons,@IsSearchAllowed,@isColumnSearchAllowed, @visible)";

                    // Must run before the INSERT. The clearing UPDATE matches on DrillThruType,
                    // and the new row carries that same type. Running it after the INSERT would
                    // reset the new row's own isDefault to 0.
                    CheckAndUpdateIsDefaultForDTS(metaDataDrillThru);

                    // Null or empty strings become SqlString.Null. HLSysType, Name,
                    // DefaultAliasName and SortColumns are trimmed; AdditionalButtons is not.
                    // FactGroupName, DrillThruType and FromTableQuery go in exactly as given.
                    // Nullable booleans with no value become SqlBoolean.Null.
                    var parms2 = new Dictionary<string, object>
                    {
                    { "Id", metaDataDrillThru.Id},
                    { "HLSysType", Helper.IsNullOrEmpty(metaDataDrillThru.HLSysType)  ? SqlString.Null : (SqlString)metaDataDrillThru.HLSysType.Trim() }, // Set HLSysType to the String.Null .NET Framework type.
                    { "Name", Helper.IsNullOrEmpty(metaDataDrillThru.Name)  ? SqlString.Null : (SqlString)metaDataDrillThru.Name.Trim() }, // Set Name to the String.Null .NET Framework type.
                    { "FactGroupName", metaDataDrillThru.FactGroupName },                    
                    { "DrillThruType", metaDataDrillThru.DrillThruType},                    
                    { "FromTableQuery", metaDataDrillThru.FromTableQuery },                    
                    { "isDefault", metaDataDrillThru.isDefault },
                    { "CreatedOn", metaDataDrillThru.CreatedOn},
                    { "LastUpdatedOn", metaDataDrillThru.LastUpdatedOn},
                    { "DefaultAliasName", Helper.IsNullOrEmpty(metaDataDrillThru.DefaultAliasName)  ? SqlString.Null : (SqlString)metaDataDrillThru.DefaultAliasName.Trim() },
                    { "SortColumns", Helper.IsNullOrEmpty(metaDataDrillThru.SortColumns)  ? SqlString.Null : (SqlString)metaDataDrillThru.SortColumns.Trim() }, // Set SortColumns to the String.Null .NET Framework type.
                    { "RenderMode", metaDataDrillThru.RenderMode},
                    { "AdditionalButtons", Helper.IsNullOrEmpty(metaDataDrillThru.AdditionalButtons)  ? SqlString.Null : (SqlString)metaDataDrillThru.AdditionalButtons}, // Set AdditionalButtons to the String.Null .NET Framework type.
                    { "IsSearchAllowed", metaDataDrillThru.IsSearchAllowed.HasValue ? (SqlBoolean)metaDataDrillThru.IsSearchAllowed.Value : SqlBoolean.Null },
                    { "isColumnSearchAllowed", metaDataDrillThru.IsColumnSearchAllowed.HasValue ? (SqlBoolean)metaDataDrillThru.IsColumnSearchAllowed.Value : SqlBoolean.Null },
                    { "visible", metaDataDrillThru.Visible},
                };

                    var result = BaseDAL.Execute(sqlTxt, parms2);
                    return result;
                }

            }
            catch (Exception ex)
            {
                ErrorHandler.AppHandleError(ex, "exception in InsertNewMDS method while creating MetadataDrillthruset" + metaDataDrillThru.Name + ": ", "");
            }
            return 0;
        }

        /// <summary>
        /// Same insert as InsertNewMDS, but also writes fk_FactTable and fk_DrillThruType.
        /// HLSysType and Name are passed as given, without trimming or empty-to-NULL conversion.
        /// Returns the Execute value, or 0 for a null argument or a caught exception.
        /// </summary>
        public static int newInsertMDS(DTO_MetadataDrillThruSet metaDataDrillThru)
        {
            try
            {
                if (metaDataDrillThru != null)
                {
                    var sqlTxt = @"INSERT INTO [dbo].[MetaDataDrillThruSet]
                       ([Id],[HLSysType],[Name],[FactGroupName],[DrillThruType],[FromTableQuery], [DefaultAliasName]
                       ,[isDefault] ,[CreatedOn],[LastUpdatedOn] ,[SortColumns],[RenderMode],[AdditionalButtons],[IsSearchAllowed],[IsColumnSearchAllowed], [Visible], [fk_FactTable], [fk_DrillThruType] ) VALUES
                       (@Id,@HLSysType,@Name ,@FactGroupName,@DrillThruType,@FromTableQuery, @DefaultAliasName
		               ,@isDefault ,@CreatedOn,@LastUpdatedOn,@SortColumns, @RenderMode ,@AdditionalButtons,@IsSearchAllowed,@isColumnSearchAllowed, @visible, @fk_FactTable, @fk_DrillThruType)";

                    // Clears the default flag on sets of the same type before the INSERT, for the
                    // same reason as in InsertNewMDS.
                    CheckAndUpdateIsDefaultForDTS(metaDataDrillThru);

                    var parms2 = new Dictionary<string, object>
                    {
                    { "Id", metaDataDrillThru.Id},
                    { "HLSysType", metaDataDrillThru.HLSysType},
                    { "Name", metaDataDrillThru.Name},
                    { "FactGroupName", metaDataDrillThru.FactGroupName },
                    { "DrillThruType", metaDataDrillThru.DrillThruType},
                    { "FromTableQuery", metaDataDrillThru.FromTableQuery },
                    { "isDefault", metaDataDrillThru.isDefault },
                    { "CreatedOn", metaDataDrillThru.CreatedOn},
                    { "LastUpdatedOn", metaDataDrillThru.LastUpdatedOn},
                    { "DefaultAliasName", Helper.IsNullOrEmpty(metaDataDrillThru.DefaultAliasName)  ? SqlString.Null : (SqlString)metaDataDrillThru.DefaultAliasName.Trim() },
                    { "SortColumns", Helper.IsNullOrEmpty(metaDataDrillThru.SortColumns)  ? SqlString.Null : (SqlString)metaDataDrillThru.SortColumns.Trim() },
                    { "RenderMode", metaDataDrillThru.RenderMode},
                    { "AdditionalButtons", Helper.IsNullOrEmpty(metaDataDrillThru.AdditionalButtons)  ? SqlString.Null : (SqlString)metaDataDrillThru.AdditionalButtons},
                    { "IsSearchAllowed", metaDataDrillThru.IsSearchAllowed.HasValue ? (SqlBoolean)metaDataDrillThru.IsSearchAllowed.Value : SqlBoolean.Null },
                    { "isColumnSearchAllowed", metaDataDrillThru.IsColumnSearchAllowed.HasValue ? (SqlBoolean)metaDataDrillThru.IsColumnSearchAllowed.Value : SqlBoolean.Null },
                    { "visible", metaDataDrillThru.Visible},
                    { "fk_FactTable", metaDataDrillThru.fk_FactTable},
                    { "fk_DrillThruType", metaDataDrillThru.fk_DrillThruType}
                };

                    var result = BaseDAL.Execute(sqlTxt, parms2);
                    return result;
                }

            }
            catch (Exception ex)
            {
                ErrorHandler.AppHandleError(ex, "exception in InsertNewMDS method while creating MetadataDrillthruset" + metaDataDrillThru.Name + ": ", "");
            }
            return 0;
        }



        /// <summary>
        /// Rewrites the set row that matches the DTO's Id. CreatedOn is kept, LastUpdatedOn becomes
        /// the local DateTime.Now, and RenderMode is always written as 1 whatever the DTO holds.
        /// Returns the argument when at least one row changed, otherwise null. The returned object
        /// does not reflect the new LastUpdatedOn or RenderMode.
        /// </summary>
        public static DTO_MetadataDrillThruSet UpdateMetadataDrillThruSet(DTO_MetadataDrillThruSet metaDataDrillThru)
        {
            string sqlTxt = @"UPDATE [MetaDataDrillThruSet]
                               SET 
                                   [HLSysType] = @hLSysType
                                  ,[Name] = @name
                                  ,[FactGroupName] = @factGroupName
                                  ,[DrillThruType] = @drillThruType
                                  ,[FromTableQuery] = @fromTableQuery
                                  ,[DefaultAliasName] = @defaultAliasName
                                  ,[isDefault] = @isDefault
                                  ,[LastUpdatedOn] = @lastUpdatedOn
                                  ,[SortColumns] = @sortColumns
                                  ,[Visible] = @visible
                                  ,[RenderMode] = @renderMode
                                  ,[AdditionalButtons] = @additionalButtons
                                  ,[isSearchAllowed] = @isSearchAllowed
                                  ,[isColumnSearchAllowed] = @isColumnSearchAllowed
                             WHERE Id= @id";

            // The clearing UPDATE can also reset this same row when it already has the same type.
            // The UPDATE that follows then writes the DTO's isDefault back, so the order cannot be
            // swapped.
            CheckAndUpdateIsDefaultForDTS(metaDataDrillThru);

            // Null or empty strings become NULL. HLSysType, Name, FactGroupName, DrillThruType and
            // FromTableQuery are trimmed, while DefaultAliasName, SortColumns and
            // AdditionalButtons are stored untrimmed.
            var parms2 = new Dictionary<string, object>
            {
                { "hLSysType", Helper.IsNullOrEmpty(metaDataDrillThru.HLSysType) ? SqlString.Null : (SqlString)metaDataDrillThru.HLSysType.Trim() },
                { "name", Helper.IsNullOrEmpty(metaDataDrillThru.Name) ? SqlString.Null : (SqlString)metaDataDrillThru.Name.Trim() },
                { "factGroupName", Helper.IsNullOrEmpty(metaDataDrillThru.FactGroupName) ? SqlString.Null : (SqlString)metaDataDrillThru.FactGroupName.Trim() },
                { "drillThruType", Helper.IsNullOrEmpty(metaDataDrillThru.DrillThruType) ? SqlString.Null : (SqlString)metaDataDrillThru.DrillThruType.Trim() },
                { "fromTableQuery", Helper.IsNullOrEmpty(metaDataDrillThru.FromTableQuery) ? SqlString.Null : (SqlString)metaDataDrillThru.FromTableQuery.Trim() },
                { "defaultAliasName", Helper.IsNullOrEmpty(metaDataDrillThru.DefaultAliasName) ? SqlString.Null : (SqlString)metaDataDrillThru.DefaultAliasName },
                { "isDefault", metaDataDrillThru.isDefault },
                { "lastUpdatedOn", DateTime.Now},
                { "sortColumns", Helper.IsNullOrEmpty(metaDataDrillThru.SortColumns) ? SqlString.Null : (SqlString)metaDataDrillThru.SortColumns },
                { "visible", metaDataDrillThru.Visible},
                { "renderMode", 1},
                { "additionalButtons", Helper.IsNullOrEmpty(metaDataDrillThru.AdditionalButtons) ? SqlString.Null : (SqlString)metaDataDrillThru.AdditionalButtons},
                { "isSearchAllowed", metaDataDrillThru.IsSearchAllowed.HasValue ? (SqlBoolean)metaDataDrillThru.IsSearchAllowed.Value : SqlBoolean.Null },
                { "isColumnSearchAllowed", metaDataDrillThru.IsColumnSearchAllowed.HasValue ? (SqlBoolean)metaDataDrillThru.IsColumnSearchAllowed.Value : SqlBoolean.Null },
                { "id", metaDataDrillThru.Id}
            };


            int result = BaseDAL.Execute(sqlTxt, parms2);
            return (result > 0) ? metaDataDrillThru : null;
        }

        /// <summary>
        /// Same update as UpdateMetadataDrillThruSet, except HLSysType is not written, so it keeps
        /// its stored value. It also writes fk_FactTable and fk_DrillThruType. The same rules
        /// apply: RenderMode is forced to 1, LastUpdatedOn becomes now, and the argument is
        /// returned when a row changed, otherwise null.
        /// </summary>
        public static DTO_MetadataDrillThruSet newUpdateMetadataDrillThruSet(DTO_MetadataDrillThruSet metaDataDrillThru)
        {
            string sqlTxt = @"UPDATE [MetaDataDrillThruSet]
                               SET 
                                  [Name] = @name
                                  ,[FactGroupName] = @factGroupName
                                  ,[DrillThruType] = @drillThruType
                                  ,[FromTableQuery] = @fromTableQuery
                                  ,[DefaultAliasName] = @defaultAliasName
                                  ,[isDefault] = @isDefault
                                  ,[LastUpdatedOn] = @lastUpdatedOn
                                  ,[SortColumns] = @sortColumns
                                  ,[Visible] = @visible
                                  ,[RenderMode] = @renderMode
                                  ,[AdditionalButtons] = @additionalButtons
                                  ,[isSearchAllowed] = @isSearchAllowed
                                  ,[isColumnSearchAllowed] = @isColumnSearchAllowed
                                  ,[fk_FactTable] = @fk_FactTable
                                  ,[fk_DrillThruType] = @fk_DrillThruType
                             WHERE Id= @id";
            CheckAndUpdateIsDefaultForDTS(metaDataDrillThru);
            var parms2 = new Dictionary<string, object>
            {
                { "name", Helper.IsNullOrEmpty(metaDataDrillThru.Name) ? SqlString.Null : (SqlString)metaDataDrillThru.Name.Trim() },
                { "factGroupName", Helper.IsNullOrEmpty(metaDataDrillThru.FactGroupName) ? SqlString.Null : (SqlString)metaDataDrillThru.FactGroupName.Trim() },
                { "drillThruType", Helper.IsNullOrEmpty(metaDataDrillThru.DrillThruType) ? SqlString.Null : (SqlString)metaDataDrillThru.DrillThruType.Trim() },
                { "fromTableQuery", Helper.IsNullOrEmpty(metaDataDrillThru.FromTableQuery) ? SqlString.Null : (SqlString)metaDataDrillThru.FromTableQuery.Trim() },
                { "defaultAliasName", Helper.IsNullOrEmpty(metaDataDrillThru.DefaultAliasName) ? SqlString.Null : (SqlString)metaDataDrillThru.DefaultAliasName },
                { "isDefault", metaDataDrillThru.isDefault },
                { "lastUpdatedOn", DateTime.Now},
                { "sortColumns", Helper.IsNullOrEmpty(metaDataDrillThru.SortColumns) ? SqlString.Null : (SqlString)metaDataDrillThru.SortColumns },
                { "visible", metaDataDrillThru.Visible},
                { "renderMode", 1},
                { "additionalButtons", Helper.IsNullOrEmpty(metaDataDrillThru.AdditionalButtons) ? SqlString.Null : (SqlString)metaDataDrillThru.AdditionalButtons},
                { "isSearchAllowed", metaDataDrillThru.IsSearchAllowed.HasValue ? (SqlBoolean)metaDataDrillThru.IsSearchAllowed.Value : SqlBoolean.Null },
                { "isColumnSearchAllowed", metaDataDrillThru.IsColumnSearchAllowed.HasValue ? (SqlBoolean)metaDataDrillThru.IsColumnSearchAllowed.Value : SqlBoolean.Null },
                { "fk_FactTable", metaDataDrillThru.fk_FactTable},
                { "fk_DrillThruType", metaDataDrillThru.fk_DrillThruType},
                { "id", metaDataDrillThru.Id}
            };


            int result = BaseDAL.Execute(sqlTxt, parms2);
            return (result > 0) ? metaDataDrillThru : null;
        }

        /// <summary>
        /// Only acts when isDefault is 1; 0 or any other value changes nothing. It sets isDefault =
        /// 0 on every set whose trimmed DrillThruType equals the DTO's, including soft-deleted sets
        /// and the set about to be saved. Only the stored side is trimmed, so a DTO value of ' Grid
        /// ' does not match a stored 'Grid'. A NULL DrillThruType makes the equality match nothing,
        /// so no flag is cleared. The row count returned by the UPDATE is not used.
        /// </summary>
        public static void CheckAndUpdateIsDefaultForDTS(DTO_MetadataDrillThruSet metaDataDrillThru)
        {
            if (metaDataDrillThru.isDefault == 1)
            {
                var sqlTxtUpd = $@"Update metadatadrillthruset 
                                    set isDefault = 0 where (LTRIM(RTRIM(DrillThruType))) = @drillThruType";
                var parms = new Dictionary<string, object>
                {
                    { "drillThruType", metaDataDrillThru.DrillThruType }
                };
                var result = BaseDAL.Execute(sqlTxtUpd, parms);
            }
        }

        /// <summary>
        /// Inserts a column through the short INSERT and returns the argument when a row was
        /// written, otherwise null. The new Id is not read back into the object, so a caller that
        /// needs it must re-read the set's columns. LastUpdatedOn is taken from DateTime.Now.
        /// </summary>
        public static DTO_MetadataDrillThruColumn InsertMetadataDrillThruSetColumn(DTO_MetadataDrillThruColumn column)
        {

            string sqlTxt = sqlInsertMetadataDrillThruSetColumn;

            // Null or empty strings become NULL, and most of them are trimmed;
            // storedProcedureToFetchTargetObject and ColumnName are not. hideInDrillThru with no
            // value is stored as NULL, but DisplayTruncateColumn with no value is stored as false.
            var parms2 = new Dictionary<string, object>
            {
                { "fieldName", Helper.IsNullOrEmpty(column.FieldName)  ? SqlString.Null : (SqlString)column.FieldName.Trim()},
                { "displayOrder", column.DisplayOrder },
                { "lastUpdatedOn", DateTime.Now},
                { "emptyColor", Helper.IsNullOrEmpty(column.EmptyColor)  ? SqlString.Null : (SqlString)column.EmptyColor.Trim() },
                { "hideInDrillThru", (column.hideInDrillThru.HasValue) ? (SqlBoolean)column.hideInDrillThru.Value : SqlBoolean.Null},
                { "storedProcedureToFetchTargetObject", Helper.IsNullOrEmpty(column.storedProcedureToFetchTargetObject) ? SqlString.Null : (SqlString)column.storedProcedureToFetchTargetObject },
                { "apiContext", Helper.IsNullOrEmpty(column.APIContext) ? SqlString.Null : (SqlString)column.APIContext.Trim() },
                { "javascriptTarget", Helper.IsNullOrEmpty(column.JavascriptTarget)  ? SqlString.Null : (SqlString)column.JavascriptTarget.Trim()},
                { "javascriptTargetParams", Helper.IsNullOrEmpty(column.javascriptTargetParams)  ? SqlString.Null : (SqlString)column.javascriptTargetParams.Trim()},
                { "allowedPrivileges", Helper.IsNullOrEmpty(column.AllowedPrivileges)  ? SqlString.Null : (SqlString)column.AllowedPrivileges.Trim()},
                { "fk_ocvid", column.fk_ocvid},
                { "metaDataDrillThruSetId", column.MetaDataDrillThruSetId},
                { "metaDataId", (column.MetaDataId.HasValue) ? (SqlInt32)column.MetaDataId.Value : SqlInt32.Null },
                { "columnName", Helper.IsNullOrEmpty(column.ColumnName)  ? SqlString.Null : (SqlString)column.ColumnName },
                { "DisplayTruncateColumn", column.DisplayTruncateColumn.HasValue ? (SqlBoolean)column.DisplayTruncateColumn.Value : SqlBoolean.False },
            };


            int result = BaseDAL.Execute(sqlTxt, parms2);
            return (result > 0) ? column : null;
        }

        /// <summary>
        /// Inserts through the fuller INSERT and returns the argument when a row was written,
        /// otherwise null, without reading back the new Id. CreatedOn and LastUpdatedOn each come
        /// from their own DateTime.Now call. DataType, IsSortable and fk_TableName are passed as
        /// given, without empty-to-NULL conversion.
        /// </summary>
        public static DTO_MetadataDrillThruColumn newInsertMetadataDrillThruSetColumn(DTO_MetadataDrillThruColumn column)
        {

            string sqlTxt = newsqlInsertMetadataDrillThruSetColumn;

            var parms2 = new Dictionary<string, object>
            {
                { "metaDataDrillThruSetId", column.MetaDataDrillThruSetId},
                { "metaDataId", column.MetaDataId.HasValue ? (SqlInt32)column.MetaDataId.Value : SqlInt32.Null },
                { "dataType", column.DataType},
                { "fieldName", Helper.IsNullOrEmpty(column.FieldName)  ? SqlString.Null : (SqlString)column.FieldName.Trim()},
                { "displayOrder", column.DisplayOrder },
                { "createdOn", DateTime.Now},
                { "lastUpdatedOn", DateTime.Now},
                { "TableName", column.TableName},
                { "columnName", Helper.IsNullOrEmpty(column.ColumnName)  ? SqlString.Null : (SqlString)column.ColumnName },
                { "emptyColor", Helper.IsNullOrEmpty(column.EmptyColor)  ? SqlString.Null : (SqlString)column.EmptyColor.Trim() },
                { "javascriptTarget", Helper.IsNullOrEmpty(column.JavascriptTarget)  ? SqlString.Null : (SqlString)column.JavascriptTarget.Trim()},
                { "javascriptTargetParams", Helper.IsNullOrEmpty(column.javascriptTargetParams)  ? SqlString.Null : (SqlString)column.javascriptTargetParams.Trim()},
                { "hideInDrillThru", (column.hideInDrillThru.HasValue) ? (SqlBoolean)column.hideInDrillThru.Value : SqlBoolean.Null},
                { "storedProcedureToFetchTargetObject", Helper.IsNullOrEmpty(column.storedProcedureToFetchTargetObject) ? SqlString.Null : (SqlString)column.storedProcedureToFetchTargetObject },
                { "apiContext", Helper.IsNullOrEmpty(column.APIContext) ? SqlString.Null : (SqlString)column.APIContext.Trim() },
                { "allowedPrivileges", Helper.IsNullOrEmpty(column.AllowedPrivileges)  ? SqlString.Null : (SqlString)column.AllowedPrivileges.Trim()},
                { "fk_ocvid", column.fk_ocvid},
                { "DisplayTruncateColumn", column.DisplayTruncateColumn.HasValue ? (SqlBoolean)column.DisplayTruncateColumn.Value : SqlBoolean.False },
                { "isSortable",  column.IsSortable},
                { "fk_TableName",  column.fk_TableName}
            };


            int result = BaseDAL.Execute(sqlTxt, parms2);
            return (result > 0) ? column : null;
        }

        /// <summary>
        /// Overwrites every field listed in the update statement from the DTO. A field left null or
        /// empty in the object becomes NULL in the row, except DisplayTruncateColumn, which becomes
        /// false. Callers therefore need a fully loaded column before saving. A null
        /// EncryptforMDSCId clears the encryption link. Returns the argument when the Id matched a
        /// row, otherwise null.
        /// </summary>
        public static DTO_MetadataDrillThruColumn UpdateMetadataDrillThruSetColumn(DTO_MetadataDrillThruColumn column)
        {
            var parms2 = new Dictionary<string, object>
            {
                { "dataType", Helper.IsNullOrEmpty(column.DataType)  ? SqlString.Null : (SqlString)column.DataType.Trim()},
                { "fieldName", Helper.IsNullOrEmpty(column.FieldName)  ? SqlString.Null : (SqlString)column.FieldName.Trim()},
                { "tableName", Helper.IsNullOrEmpty(column.TableName)  ? SqlString.Null : (SqlString)column.TableName.Trim()},
                { "columnName", Helper.IsNullOrEmpty(column.ColumnName)  ? SqlString.Null : (SqlString)column.ColumnName.Trim()},
                { "displayOrder", column.DisplayOrder },
                { "lastUpdatedOn", DateTime.Now},
                { "emptyColor", Helper.IsNullOrEmpty(column.EmptyColor)  ? SqlString.Null : (SqlString)column.EmptyColor.Trim() },
                { "hideInDrillThru", (column.hideInDrillThru.HasValue) ? (SqlBoolean)column.hideInDrillThru.Value : SqlBoolean.Null},
                { "storedProcedureToFetchTargetObject", Helper.IsNullOrEmpty(column.storedProcedureToFetchTargetObject) ? SqlString.Null : (SqlString)column.storedProcedureToFetchTargetObject },
                { "apiContext", Helper.IsNullOrEmpty(column.APIContext) ? SqlString.Null : (SqlString)column.APIContext.Trim() },
                { "javascriptTarget", Helper.IsNullOrEmpty(column.JavascriptTarget)  ? SqlString.Null : (SqlString)column.JavascriptTarget.Trim()},
                { "javascriptTargetParams", Helper.IsNullOrEmpty(column.javascriptTargetParams)  ? SqlString.Null : (SqlString)column.javascriptTargetParams.Trim()},
                { "encryptforMDSCId", (column.EncryptforMDSCId.HasValue) ? (SqlInt32)column.EncryptforMDSCId.Value : SqlInt32.Null},
                { "allowedPrivileges", Helper.IsNullOrEmpty(column.AllowedPrivileges)  ? SqlString.Null : (SqlString)column.AllowedPrivileges.Trim()},
                { "fk_ocvid", column.fk_ocvid},
                { "metaDataDrillThruSetId", column.MetaDataDrillThruSetId},
                { "id", column.Id},
                { "metaDataId", (column.MetaDataId.HasValue) ? (SqlInt32)column.MetaDataId.Value : SqlInt32.Null },
                { "DisplayTruncateColumn", column.DisplayTruncateColumn.HasValue ? (SqlBoolean)column.DisplayTruncateColumn.Value : SqlBoolean.False },

            };


            int result = BaseDAL.Execute(sqlUpdateMetadataDrillThruSetColumn, parms2);
            return (result > 0) ? column : null;
        }

        /// <summary>
        /// Same overwrite and return rules as UpdateMetadataDrillThruSetColumn, and it also writes
        /// fk_TableName and IsSortable from the DTO.
        /// </summary>
        public static DTO_MetadataDrillThruColumn newUpdateMetadataDrillThruSetColumn(DTO_MetadataDrillThruColumn column)
        {
            var parms2 = new Dictionary<string, object>
            {
                { "dataType", Helper.IsNullOrEmpty(column.DataType)  ? SqlString.Null : (SqlString)column.DataType.Trim()},
                { "fieldName", Helper.IsNullOrEmpty(column.FieldName)  ? SqlString.Null : (SqlString)column.FieldName.Trim()},
                { "tableName", Helper.IsNullOrEmpty(column.TableName)  ? SqlString.Null : (SqlString)column.TableName.Trim()},
                { "columnName", Helper.IsNullOrEmpty(column.ColumnName)  ? SqlString.Null : (SqlString)column.ColumnName.Trim()},
                { "displayOrder", column.DisplayOrder },
                { "lastUpdatedOn", DateTime.Now},
                { "emptyColor", Helper.IsNullOrEmpty(column.EmptyColor)  ? SqlString.Null : (SqlString)column.EmptyColor.Trim() },
                { "hideInDrillThru", (column.hideInDrillThru.HasValue) ? (SqlBoolean)column.hideInDrillThru.Value : SqlBoolean.Null},
                { "storedProcedureToFetchTargetObject", Helper.IsNullOrEmpty(column.storedProcedureToFetchTargetObject) ? SqlString.Null : (SqlString)column.storedProcedureToFetchTargetObject },
                { "apiContext", Helper.IsNullOrEmpty(column.APIContext) ? SqlString.Null : (SqlString)column.APIContext.Trim() },
                { "javascriptTarget", Helper.IsNullOrEmpty(column.JavascriptTarget)  ? SqlString.Null : (SqlString)column.JavascriptTarget.Trim()},
                { "javascriptTargetParams", Helper.IsNullOrEmpty(column.javascriptTargetParams)  ? SqlString.Null : (SqlString)column.javascriptTargetParams.Trim()},
                { "encryptforMDSCId", (column.EncryptforMDSCId.HasValue) ? (SqlInt32)column.EncryptforMDSCId.Value : SqlInt32.Null},
                { "allowedPrivileges", Helper.IsNullOrEmpty(column.AllowedPrivileges)  ? SqlString.Null : (SqlString)column.AllowedPrivileges.Trim()},
                { "fk_ocvid", column.fk_ocvid},
                { "metaDataDrillThruSetId", column.MetaDataDrillThruSetId},
                { "id", column.Id},
                { "metaDataId", (column.MetaDataId.HasValue) ? (SqlInt32)column.MetaDataId.Value : SqlInt32.Null },
                { "DisplayTruncateColumn", column.DisplayTruncateColumn.HasValue ? (SqlBoolean)column.DisplayTruncateColumn.Value : SqlBoolean.False },
                { "fk_Tablename", column.fk_TableName},
                { "isSortable", column.IsSortable },

            };


            int result = BaseDAL.Execute(newsqlUpdateMetadataDrillThruSetColumn, parms2);
            return (result > 0) ? column : null;
        }

        public static int SetDrillthruView(List<DTO_MetadataDrillThruColumn> drillThruSetColumns)
        {
            int index = 0;
            string sqlTxt = "";
            Dictionary<string, object> parms = new Dictionary<string, object>();
            foreach (DTO_MetadataDrillThruColumn column in drillThruSetColumns)
            {
                // The index suffix keeps each statement's parameter names unique within the one
                // shared dictionary. Without it, a later column would overwrite the parameter
                // values of an earlier one.
                sqlTxt += $@" UPDATE [MetaDataDrillThruSetColumn]
                               SET  [DisplayOrder] = {"@displayOrder" + index.ToString()} WHERE Id = {"@id" + index.ToString()};";
                parms["displayOrder" + index.ToString()] = column.DisplayOrder;
                parms["id" + index.ToString()] = column.Id;
                index++;
            }
            // An empty list builds no SQL, so 0 is returned without touching the database.
            if (!string.IsNullOrEmpty(sqlTxt))
            {
                int result = BaseDAL.Execute(sqlTxt, parms);
                return result;
            }
            return 0;
        }

        /// <summary>
        /// Runs one UPDATE per DTO and returns the sum of their Execute results. Rows are chosen by
        /// MetaDataId and set Id rather than by row Id, so every column in that set with that
        /// MetaDataId is changed. EncryptforMDSCId receives the Id of the column in the same set
        /// whose MetaDataId equals MetadataIdForEncryptforMDSCId. This is the reverse of the
        /// subquery in the column SELECT. The subquery must find at most one row; when it finds
        /// none, the link becomes NULL.
        /// </summary>
        public static int UpdateEncryptforMDSCId(List<DTO_MetadataDrillThruColumn> encryptedid)
        {
            int result = 0;
            foreach (DTO_MetadataDrillThruColumn drillthrucolumn in encryptedid)
            {
                string sqlTxt = @" UPDATE MetaDataDrillThruSetColumn
                                SET EncryptforMDSCId = (SELECT id from MetaDataDrillThruSetColumn 
                                                            where MetaDataId = @metadataIdForEncryptforMDSCId 
                                                           and MetaDataDrillThruSetId = @metaDataDrillThruSetId)
                                where MetaDataId = @metaDataId and MetaDataDrillThruSetId = @metaDataDrillThruSetId ";

                var parms2 = new Dictionary<string, object>
                {
                     { "metadataIdForEncryptforMDSCId", drillthrucolumn.MetadataIdForEncryptforMDSCId},
                    { "metaDataId", drillthrucolumn.MetaDataId},
                    { "metaDataDrillThruSetId", drillthrucolumn.MetaDataDrillThruSetId},
                };

                result = result + BaseDAL.Execute(sqlTxt, parms2);
            }
            return result;
        }


        /// <summary>
        /// Looks up field metadata for keys of the form table name followed directly by column
        /// name, with no separator, so "Orders" + "Amount" is matched by "OrdersAmount". Only
        /// fields that have a MetaDataPaletteConfiguration row and a NULL SqlFilter are returned.
        /// Each DTO fills only MetaDataId, DataType (taken from the palette configuration),
        /// TableName, ColumnName and fk_TableName.
        /// </summary>
        public static List<DTO_MetadataDrillThruColumn> GetDefaultMDSCEntries(List<string> PrimaryKeys)
        {
            // SQL IN takes in a ( in (@pk0,@pk1) ) format
            string sqlTableCols = "(";
            var parms2 = new Dictionary<string, object>();
            int index = 0;
            foreach (string column in PrimaryKeys)
            {
                sqlTableCols = sqlTableCols + "@pk" + index.ToString() + ",";
                parms2["pk" + index.ToString()] = column;
                index++;
            }
            // Drops the trailing comma and closes the list, turning "(@pk0,@pk1," into
            // "(@pk0,@pk1)".
            sqlTableCols = sqlTableCols.Substring(0, sqlTableCols.Length - 1) + ")";

            string sqlTxt = @"Select mdf.FieldKey as MetaDataId, mpc.DataType, mdf.TableName, mdf.ColumnName, mdf.fk_TableName
                        from metadatafield mdf
                        inner join MetaDataPaletteConfiguration mpc on mpc.FieldKey = mdf.FieldKey
                        where Concat(tablename, ColumnName) in " + sqlTableCols + " and SqlFilter is null";

            var metadataSelectColumns = BaseDAL.Query<DTO_MetadataDrillThruColumn>(sqlTxt, parms2);
            return metadataSelectColumns;
        }

        private static void CreateDrillThruSetMetadatas()
        {
        }

        /// <summary>
        /// Soft-deletes one column by stamping DeletedOn with the database server's getdate(), not
        /// the application's DateTime.Now used elsewhere. It also sets DisplayOrder to 99999. The
        /// column readers then skip the row because of their DeletedOn test. Returns the number of
        /// rows affected.
        /// </summary>
        public static int UpdateDeletedOnForSingleMDSC(int id)
        {
            string sqlTxt = @"UPDATE MetaDataDrillThruSetColumn
                                                      SET DeletedOn = getdate(),
                                                          DisplayOrder = 99999
                                                        WHERE Id = @id";

            var parms2 = new Dictionary<string, object>
            {
                { "id", id },
            };

            int rowsAffected = BaseDAL.Execute(sqlTxt, parms2);
            return rowsAffected;
        }

        /// <summary>
        /// Soft-deletes a set: it stamps DeletedOn and sets Visible to 0. It also sets isDefault to
        /// 0, so GetMDSIdUsingFactGroup and GetAllMds(false) no longer pick it. The set's columns
        /// are not marked here; UpdateDeletedOnForMDSC does that as a separate call.
        /// </summary>
        public static int DeleteMetadataDrillThruSet(int id)
        {
            string sqlTxt = @"UPDATE MetaDataDrillThruSet
                                                      SET DeletedOn = getdate(),
                                                            Visible = 0,
                                                            isDefault = 0
                                                        WHERE id = @id";

            var parms2 = new Dictionary<string, object>
            {
                { "id", id },
            };

            int rowsAffected = BaseDAL.Execute(sqlTxt, parms2);
            
            //remove the drillthrusetid in visualunitdetail table if the drillthru deleted
            if (rowsAffected > 0 )
            {
                // Runs only when the set row was actually updated. The count returned to the
                // caller is the set's own row count, not the number of VisualUnitDetail rows
                // changed.
                UpdateDrillThruSetIdForVU(id );
            }
            
            return rowsAffected;
        }

        /// <summary>
        /// Resets DrillThruSetId to -1 on every VisualUnitDetail row that points at the given set
        /// and returns how many rows changed. It can also be called on its own, outside
        /// DeleteMetadataDrillThruSet.
        /// </summary>
        public static int UpdateDrillThruSetIdForVU(int id)
        {
            string sqlTxt = @"UPDATE VisualUnitDetail
                                                      SET DrillThruSetId = -1
                                                        WHERE DrillThruSetId = @id";

            var parms2 = new Dictionary<string, object>
            {
                { "id", id },
            };

            return BaseDAL.Execute(sqlTxt, parms2);

        }

        /// <summary>
        /// Soft-deletes every column of a set, stamping DeletedOn and setting DisplayOrder to
        /// 99999. There is no DeletedOn test in the WHERE, so columns that were already deleted get
        /// a fresh timestamp. Returns the number of rows affected.
        /// </summary>
        public static int UpdateDeletedOnForMDSC(int id)
        {
            string sqlTxt = @"UPDATE MetaDataDrillThruSetColumn
                                                      SET DeletedOn = getdate(),
                                                          DisplayOrder = 99999
                                                        WHERE MetaDataDrillThruSetId = @id";

            var parms2 = new Dictionary<string, object>
            {
                { "id", id },
            };

            int rowsAffected = BaseDAL.Execute(sqlTxt, parms2);
            return rowsAffected;
        }

        public static System.Data.DataSet GetNextRow(string drillthruSQL, string searchText)
        {
            if (!string.IsNullOrEmpty(searchText))
            {
                drillthruSQL = drillthruSQL.Replace("@holderSearchString", searchText.Replace("'", "''"));
            }

            return BaseDAL.Query(drillthruSQL);
        }  

        /// <summary>
        /// Filters sets by a substring of Name. A null mdsName becomes empty, giving '%%', which
        /// matches every set whose Name is not NULL. Any % or _ inside mdsName acts as a wildcard.
        /// The optional fact group test uses the stored MDS.FactGroupName, while the FactGroupName
        /// returned in each row comes from the joined MetaDataFactGroup. Results are mapped to
        /// DTO_MDSTable rather than the set DTO.
        /// </summary>
        public static List<DTO_MDSTable> GetFilteredMetadataDrillThruSets(string mdsName, string factGroup)
        {
            string sqlTxt = sqlSelectMetadataDrillThruSet + " WHERE MDS.Name like '%' + @mdsName + '%'";
            var parms2 = new Dictionary<string, object>
            {
                { "mdsName", mdsName ?? string.Empty }
            };
            if (!Helper.IsNullOrEmpty(factGroup))
            {
                sqlTxt = sqlTxt + " AND MDS.FactGroupName = @factGroup";
                parms2["factGroup"] = factGroup;
            }

            List<DTO_MDSTable> mdsDroplist = new List<DTO_MDSTable>();

            mdsDroplist = BaseDAL.Query<DTO_MDSTable>(sqlTxt, parms2);

            return mdsDroplist;
        }
    }
}
