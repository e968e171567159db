/*
 * Schema and seed-data setup for a SQL Server database, plus a listing of its tables and synonyms.
 * Each initializer sends hand-built SQL through base-class helpers. The helpers create a table,
 * add a column or insert a row after an existence check on a given table, column and value. The
 * metadata initializers find the next free key by reading the current MAX key and raising it to a
 * fixed floor. They then insert palette, field and drill-thru rows that point at each other
 * through those keys. Initialize_GenericObjectViewer adds the hideInDrillThru and
 * storedProcedureToFetchTargetObject columns, and initialize_metadatadrillthruMetaData inserts
 * into both, so the column step must run first.
 */
using System;
using System.Collections.Generic;
using ValtaTo.DataTransferObjects;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.Data.SqlClient;
using System.Transactions;
using ValtaTo.Utilities;

namespace ValtaTo.DataLayer
{
    public partial class SchemaInitDAL : BaseDAL
    {
        /// <summary>
        /// Creates the PipelineConfig table if it is absent and seeds one row. The row's procedure
        /// name and delay come from app settings, with fallbacks when the settings are empty or
        /// non-positive.
        /// </summary>
        public static void Initialize_PipelineProceduresSchema()
        {
            // The table has no key or identity column, so uniqueness of rows rests only on the
            // existence check before the seed insert.
            string query = @"SET ANSI_NULLS ON

                                    CREATE TABLE [dbo].[PipelineConfig](
	                                    [ProcedureName] [varchar](100) NOT NULL DEFAULT ('Please Fill'),
	                                    [ThreadDelay] [int] NOT NULL  DEFAULT (60000),
	                                    [Available] [bit] NOT NULL DEFAULT ((1))
                                    ) ON [PRIMARY]
                                    ";

            check_create_table("PipelineConfig", query);


            // An empty or null setting value is replaced on the next line by a fixed procedure
            // name, so the seeded ProcedureName is never blank.
            string breakoutFunc = AppSettingDAL.AppSettingValue("WorklistSyncBackgroundTask", "LoadDataFromStaging", false);
            string breakoutFuncParam = string.IsNullOrEmpty(breakoutFunc) ? "LoadExamFlatFromWorkList" : breakoutFunc;
            
            // The setting arrives as a string and is converted to int. Any result of zero or below
            // becomes 60000, so "-5" or "0" gives 60000 while "120000" is kept.
            int delayInMilliseconds = Helper.ConvertToInt32(AppSettingDAL.AppSettingValue("DataSyncProceduresThreadSleep", "120000", false));
            delayInMilliseconds = delayInMilliseconds <= 0 ? 60000 : delayInMilliseconds;


            // The procedure name is pasted into a SQL string literal, so each single quote is
            // doubled first. For example, a name containing ab'c is written as 'ab''c'. The delay
            // is an int and goes in as plain digits.
            string PK = @"INSERT INTO PipelineConfig (ProcedureName, ThreadDelay, Available)
            VALUES ( '" + breakoutFuncParam.Replace("'", "''") + "'," + delayInMilliseconds + @",1)";

            // The existence check is keyed on the resolved procedure name. A later change of the
            // setting to a different name inserts a second row and leaves the first one in place.
            check_insert_row_exist("PipelineConfig", "ProcedureName", breakoutFuncParam,
                                        PK);
        }
        /// <summary>
        /// Adds two nullable columns to MetaDataDrillThruSetColumn, each guarded by a check on the
        /// column name. The metadata drill-thru setup below writes both columns.
        /// </summary>
        public static void Initialize_GenericObjectViewer()
        {
            string query;
            
            // BIT with no default, so existing rows get NULL rather than 0.
            query = "ALTER TABLE MetaDataDrillThruSetColumn ADD hideInDrillThru BIT";
            check_add_column("MetaDataDrillThruSetColumn", "hideInDrillThru", query);
            query = "ALTER TABLE MetaDataDrillThruSetColumn ADD storedProcedureToFetchTargetObject varchar(50)";
            check_add_column("MetaDataDrillThruSetColumn", "storedProcedureToFetchTargetObject", query);
        }
        /// <summary>
        /// Creates the URLLookupSettings table and seeds mobile-app base URL rows keyed by
        /// LookupKey and LookupContext.
        /// </summary>
        public static void Initialize_URLLookupSettings()
        {
            // Id is an IDENTITY starting at 1 and stepping by 1, which the Id-based checks below
            // depend on.
            check_create_table("URLLookupSettings", @"SET ANSI_NULLS ON
                                            SET QUOTED_IDENTIFIER ON
                                            CREATE TABLE [dbo].[URLLookupSettings](
	                                            [Id] [int] IDENTITY(1,1) NOT NULL,
	                                            [LookupKey] [nvarchar] (64) NOT NULL,
	                                            [LookupContext] [nvarchar](64) NOT NULL,
	                                            [URL] [nvarchar](256) NOT NULL)");

            string query;
            query = @"INSERT INTO URLLookupSettings (LookupKey, LookupContext, URL) VALUES ('com.valtato.innovacare', 'MobileAppBaseURL', 'https://qa.portal.example/cm/')";
            // The first four inserts are guarded by Id values 1 to 4. This matches only if the
            // identity assigned those numbers in this order, as it does on a fresh table.
            check_insert_row_exist("URLLookupSettings", "Id", "1", query);
            query = @"INSERT INTO URLLookupSettings (LookupKey, LookupContext, URL) VALUES ('com.innovacarehealth.innovamd.mmm', 'MobileAppBaseURL', 'https://qa.portal.example/cm/')";
            check_insert_row_exist("URLLookupSettings", "Id", "2", query);
            // This row repeats the LookupKey and LookupContext of the row guarded by Id 2, with a
            // different URL, so lookups on that pair can see two rows.
            query = @"INSERT INTO URLLookupSettings (LookupKey, LookupContext, URL) VALUES ('com.innovacarehealth.innovamd.mmm', 'MobileAppBaseURL', 'https://f.portal.example/pp/')";
            check_insert_row_exist("URLLookupSettings", "Id", "3", query);
            query = @"INSERT INTO URLLookupSettings (LookupKey, LookupContext, URL) VALUES ('com.innovacarehealth.innovamd.mmmProviderApp', 'MobileAppBaseURL', 'https://f.portal.example/pp/')";
            check_insert_row_exist("URLLookupSettings", "Id", "4", query);
            query = @"INSERT INTO URLLookupSettings (LookupKey, LookupContext, URL) VALUES ('com.innovacarehealth.innovamd.mmm.florida', 'MobileAppBaseURL', 'https://foundations.portal.example/flpp/')";
            // The last row is guarded by its LookupKey instead of an Id.
            check_insert_row_exist("URLLookupSettings", "LookupKey", "com.innovacarehealth.innovamd.mmm.florida", query);
        }

        public static void Initialize_ContentGuideSchema()
        {
        }

        /// <summary>
        /// Registers a MetaData fact table and two palette entries and three metadata fields. It
        /// also adds a drill-thru set with three columns and creates the MetaDataObjectFetcher
        /// procedure. The palette row "Metadata Count" marks the work as done. Everything after
        /// that check runs inside one TransactionScope built from the caller's options, so enlisted
        /// work is rolled back unless Complete is reached.
        /// </summary>
        public static void initialize_metadatadrillthruMetaData(TransactionOptions transactionOption)
        {
            try
            {
                // Checked before the scope opens, so a second call returns without touching
                // anything else.
                if(check_row_exist("MetaDataPaletteConfiguration", "FieldName", "Metadata Count"))
                {
                    return;
                }
                using (TransactionScope ts = new TransactionScope(TransactionScopeOption.Required, transactionOption))
                {
                    string query;
                    query = @"Insert into MetadataTable (TableName, PrimaryKeyName, AliasName, TableType)
                                Values  ('MetaData', 'FieldKey', 'md', 'Fact')";

                    // Registers MetaData with primary key FieldKey and alias md, as a Fact table,
                    // unless a MetaDataTable row for it already exists.
                    check_insert_row_exist("MetaDataTable", "TableName", "MetaData",
                                        query);

                    // MetaDataPaletteConfiguration keys are assigned here rather than by the
                    // database, so the next free key is read first.
                    query = "SELECT MAX(FieldKey) FROM MetaDataPaletteConfiguration";

                    int fieldKey = runsql_returnValue(query);

                    // The new keys start at the floor or just past the current maximum. A maximum
                    // of 49990 gives 50000, and a maximum of 50007 gives 50008.
                    int metaDatakeyBase = fieldKey > 50000 ? fieldKey + 1 : 50000;
                    
                    // First palette entry at the base key: a non-filterable HLCount field named
                    // Metadata Count under the Platform category.
                    query = @"INSERT INTO MetaDataPaletteConfiguration
                (   [FieldKey], [CategoryName], [FieldName], [FieldDesc],

                           [DataType], [Available], [Filterable], [FunctionNameText],

                           [CategoryDisplayOrder], [FieldDisplayOrder], [ShowInUserSettings], [ShowUserSettingsFilter],

                           [AddNewVUDefault], [ScaleId], [RankOrganizer], [FunctionName])
                   Values
                       (
			                        " + metaDatakeyBase.ToString()
                                     + @", 'Platform', 'Metadata Count', 'Number of Metadatas',
                            'HLCount', 1, 'N', NULL,
                            999, 1, 'N', 'N',
                            'N', 0, 0, NULL

                       )";

                    runsql(query);

                    // The second entry takes base+1 as a filterable HLNumber field. With a base of
                    // 50000 the two rows are 50000 and 50001.
                    metaDatakeyBase++;
                    query = @"INSERT INTO MetaDataPaletteConfiguration
                (   [FieldKey], [CategoryName], [FieldName], [FieldDesc],

                           [DataType], [Available], [Filterable], [FunctionNameText],

                           [CategoryDisplayOrder], [FieldDisplayOrder], [ShowInUserSettings], [ShowUserSettingsFilter],

                           [AddNewVUDefault], [ScaleId], [RankOrganizer], [FunctionName])
                   Values
                       (
			                        " + metaDatakeyBase.ToString()
                                     + @", 'Platform', 'Metadata Id', 'Metadata Id',
                            'HLNumber', 1, 'Y', NULL,
                            999, 1, 'N', 'N',
                            'N', 0, 0, NULL

                       )";

                    runsql(query);

                    // MetaDataField has its own key range, found the same way as the palette keys.
                    query = "SELECT MAX(FieldKey) FROM [dbo].[MetaDataField]";

                    int maxMetadataFieldKey = runsql_returnValue(query);

                    int metadatafieldKeyBase = maxMetadataFieldKey > 50000 ? maxMetadataFieldKey + 1 : 50000;

                    // The first field key is kept before the base is incremented. The drill-thru
                    // columns below reach the three fields as this value plus 0, 1 and 2.
                    int metadatafieldKeyUserForMDKey = metadatafieldKeyBase;

                    // The three MetaData fields are FieldKey, _internalKey and FieldName, in that
                    // order. If the current maximum is 50020 they get 50021, 50022 and 50023.
                    query = @"INSERT INTO [dbo].[MetaDataField](
                            [FieldKey], [ColumnName], [TableName], [AliasName], [SqlFilter], 
                            [FactTableName], [FactTableJoinKey], [FactGroupName], [DrillThruDefault], [DrillThruType],
                            [DimensionTableJoinKey], [Get_filterfromFact], [Fact_Filter]   )
                        Values
                      (" + metadatafieldKeyBase.ToString()
                            + @", 'FieldKey', 'MetaData', NULL, NULL, 
                            'MetaData', 'FieldKey', 'Platform', 'N', 'Metadata', 
                            NULL, NULL, NULL)";

                    runsql(query);
                    metadatafieldKeyBase++;
                    query = @"INSERT INTO [dbo].[MetaDataField](
                            [FieldKey], [ColumnName], [TableName], [AliasName], [SqlFilter], 
                            [FactTableName], [FactTableJoinKey], [FactGroupName], [DrillThruDefault], [DrillThruType],
                            [DimensionTableJoinKey], [Get_filterfromFact], [Fact_Filter]   )
                        Values
                      (" + metadatafieldKeyBase.ToString()
                            + @", '_internalKey', 'MetaData', NULL, NULL, 
                            'MetaData', 'FieldKey', 'Platform', 'N', 'MetaData', 
                            NULL, NULL, NULL)";

                    runsql(query);
                    metadatafieldKeyBase++;

                     query = @"INSERT INTO [dbo].[MetaDataField](
                            [FieldKey], [ColumnName], [TableName], [AliasName], [SqlFilter], 
                            [FactTableName], [FactTableJoinKey], [FactGroupName], [DrillThruDefault], [DrillThruType],
                            [DimensionTableJoinKey], [Get_filterfromFact], [Fact_Filter]   )
                        Values
                      (" + metadatafieldKeyBase.ToString()
                            + @", 'FieldName', 'MetaData', NULL, NULL, 
                            'MetaData', 'FieldKey', 'Platform', 'N', 'MetaData', 
                            NULL, NULL, NULL)";

                    runsql(query);

                    query = "SELECT MAX(Id) FROM [dbo].[MetaDataDrillThruSet]";

                    // The drill-thru set Id is also assigned by hand.
                    int metadatadrillThruKey = runsql_returnValue(query);

                    // This test uses >= where the key tests above use >. A maximum of exactly
                    // 50000 gives 50001 here, and a maximum of 49000 gives 50000.
                    int metadataDrillThruKeyBase = metadatadrillThruKey >= 50000 ? metadatadrillThruKey + 1 : 50000;

                    // The set is marked isDefault = 1 and reads from MetaData. Its type name,
                    // Metadata, matches the DrillThruType of the first field.
                    query = @"Insert into MetaDataDrillThruSet (Id, HLSysType, Name, FactGroupName, FromTableQuery, DrillThruType, DefaultAliasName, isDefault, SortColumns, RenderMode)
                        Values (" + metadataDrillThruKeyBase.ToString() + ", 'DTMetadata', 'Metadata List', 'MetaData', 'MetaData', 'Metadata', NULL, 1, NULL, 1);";

                    runsql(query);

                    // The first column links the set to the FieldKey field (base+0), shown as
                    // MetadataKey.
                    query = @"Insert into MetadataDrillThruSetColumn (MetadataDrillThruSetId, MetadataId, Datatype, FieldName, DisplayOrder, TableName, ColumnName, EmptyColor)
                        Values 
                            (" + metadataDrillThruKeyBase.ToString() + ", " 
                                + metadatafieldKeyUserForMDKey.ToString()
                                + @", NULL, 'MetadataKey', 10, NULL, NULL, NULL)";

                    runsql(query);

                    // The second column points at _internalKey (base+1) and sets hideInDrillThru
                    // to 1. This is one of the columns added by Initialize_GenericObjectViewer.
                    query = @"Insert into MetadataDrillThruSetColumn (MetadataDrillThruSetId, MetadataId, Datatype, FieldName, DisplayOrder, TableName, ColumnName, EmptyColor, hideInDrillThru)
                        Values 
                            (" + metadataDrillThruKeyBase.ToString() + ", " 
                                + (metadatafieldKeyUserForMDKey+1).ToString()
                                + @", NULL, 'Metadata FieldKey', 10, NULL, NULL, NULL, 1)";

                    runsql(query);

                    // A JSON template whose $MetadataKey$ and $Metadata FieldName$ placeholders
                    // have the same names as the FieldName values of the first and third
                    // drill-thru columns.
                    string javascriptParam = @"{""key"": $MetadataKey$, ""title"": ""$Metadata FieldName$""}";

                    // store json into params dictionary 
                    var @params = new Dictionary<string, object>
                    {
                        { "JavascriptTargetParams", javascriptParam },
                    };
                    // The third column points at FieldName (base+2). It names a JavaScript target
                    // and the fetcher procedure created below. The JSON goes in as the
                    // @JavascriptTargetParams parameter, so its double quotes need no escaping in
                    // the SQL text.
                    query = @"Insert into MetadataDrillThruSetColumn (MetadataDrillThruSetId, MetadataId, Datatype, FieldName, DisplayOrder, TableName, ColumnName, EmptyColor, JavascriptTarget, storedProcedureToFetchTargetObject, JavascriptTargetParams)
                        Values 
                            (" + metadataDrillThruKeyBase.ToString() + ", "
                                + (metadatafieldKeyUserForMDKey + 2).ToString()
                                + @", NULL, 'Metadata FieldName', 10, NULL, NULL, NULL, 'FoundationsJSTargetGenericObjectViewer', 'MetaDataObjectFetcher', @JavascriptTargetParams)";

                    BaseDAL.Execute(query, @params, commandTimeout: 0);

                    // CREATE PROCEDURE must be the only statement in its batch, so it goes through
                    // its own runsql call. With @key it returns five result sets: a fixed list of
                    // section titles, the palette row, the non-deleted reports using it, the
                    // drill-thru sets and columns referring to it, and other palette rows in the
                    // same category.
                    query = @"CREATE PROCEDURE [dbo].[MetaDataObjectFetcher] @key NVARCHAR(50)
                        AS
                             SET NOCOUNT ON;

                             SELECT *
                             FROM(VALUES('MetaData Details'), ('Reports using this MetaData'), ('MetaDatDrillThruSets using this MetaData'), ('Related MetaDatas')) tList(t);

                             SELECT *
                             FROM MetaDataPaletteConfiguration
                             WHERE FieldKey = @key;

                             SELECT v.Id as reportId, v.Name as report_name
                             FROM VisualUnit v
                                  LEFT JOIN VisualUnitDetail vd ON v.Id = vd.VisualUnitId
                                  LEFT JOIN MetaDataPaletteConfiguration m ON vd.MetaDataId = m.FieldKey
                             WHERE m.FieldKey = @key AND v.Deleted != 'Y';


	                         SELECT mds.Name, mdsc.FieldName 
	                         FROM MetaDataPaletteConfiguration m LEFT JOIN MetaDataDrillThruSetColumn mdsc ON m.FieldKey = mdsc.MetaDataId LEFT JOIN MetaDataDrillThruSet mds ON mdsc.MetaDataDrillThruSetId = mds.Id WHERE m.FieldKey = @key

                             SELECT *
                             FROM MetaDataPaletteConfiguration m
                             WHERE m.CategoryName IN
                             (
                                 SELECT m1.CategoryName
                                 FROM MetaDataPaletteConfiguration m1
                                 WHERE m1.FieldKey = @key
                             )
                                   AND m.FieldKey != @key;
                        ";
                    runsql(query);

                    // Commits the scope only after every insert and the procedure creation have
                    // run without an exception.
                    ts.Complete();
                }

            }
            catch (Exception e)
            {
                // The error is logged with the method name and then thrown again, so the caller
                // still sees the failure.
                ErrorHandler.AppHandleError(e, "exception in SchemaInitDAL initialize_metadatadrillthruMetaData: ", "");
                throw e;
            }
        }

        


        /// <summary>
        /// Returns every table and view from INFORMATION_SCHEMA.TABLES with its catalog, plus every
        /// synonym with the database named in its target. All names are lowercased and trimmed so
        /// callers can compare them without regard to case or padding.
        /// </summary>
        public static List<DTO_SanityCheck> SanityCheck()
        {
            List<DTO_SanityCheck> obj = new List<DTO_SanityCheck>();
            string query = "SELECT TABLE_NAME AS TableName, TABLE_CATALOG AS DatabaseName FROM INFORMATION_SCHEMA.TABLES;";
            obj = BaseDAL.Query<DTO_SanityCheck>(query);

            // A synonym target written as one bracketed name, such as [x], yields x. Otherwise
            // PARSENAME part 3 takes the database part, so db.dbo.t gives db, and a two-part name
            // such as dbo.t gives NULL.
            query = @"SELECT 
                    name AS TableName, 
                    CASE 
                        WHEN CHARINDEX('[', base_object_name) = 1 AND CHARINDEX(']', base_object_name) = LEN(base_object_name) THEN SUBSTRING(base_object_name, 2, LEN(base_object_name) - 2)
                        ELSE PARSENAME(base_object_name, 3) 
                    END AS DatabaseName 
                FROM 
                    sys.synonyms;";
            List<DTO_SanityCheck> obj2 = BaseDAL.Query<DTO_SanityCheck>(query);

            // Synonym rows are appended only when the second query returned some.
            if (obj2 != null && obj2.Count > 0)
            {
                obj.AddRange(obj2);
            }

            // Normalizes each row in place. A name the IsNullOrEmpty extension reports as empty is
            // left as it is.
            obj.ForEach(table =>
            {
                if(!table.TableName.IsNullOrEmpty())
                    table.TableName = table.TableName.ToLower().Trim();
                if (!table.DatabaseName.IsNullOrEmpty())
                    table.DatabaseName = table.DatabaseName.ToLower().Trim();
            });
            
            return obj;
        }
        
        /// <summary>
        /// Builds a "Users Drill" drill-thru set over the Users dimension. Its Id and Role columns
        /// use the field keys the caller passes in. Five new MetaDataField rows are added, each
        /// followed by a drill-thru column that points at it. The set name marks the work as done.
        /// Unlike the metadata setup, these statements are not wrapped in a TransactionScope.
        /// </summary>
        public static void Initialize_UserMetadataDrillThru(int roleFieldKey, int userIdFieldKey)
        {
            if (check_row_exist("MetaDataDrillThruSet", "Name", "Users Drill"))
            {
                return;
            }

            string query;
            query = @"Insert into MetadataTable (TableName, PrimaryKeyName, AliasName, TableType)
                                Values  ('Users', 'Id', 'usr', 'Dimension')";

            // Registers Users with primary key Id and alias usr, as a Dimension table, unless a
            // MetaDataTable row for it already exists.
            check_insert_row_exist("MetaDataTable", "TableName", "Users",
                                        query);

            query = "SELECT MAX(Id) FROM [dbo].[MetaDataDrillThruSet]";

            int metadatadrillThruKey = runsql_returnValue(query);

            // Same Id rule as the metadata drill-thru set. If that set already took 50000, this
            // one gets 50001.
            int metadataDrillThruKeyBase = metadatadrillThruKey >= 50000 ? metadatadrillThruKey + 1 : 50000;

            // Unlike the metadata set, this one also sets IsSearchAllowed and
            // isColumnSearchAllowed to 1.
            query = @"Insert into MetaDataDrillThruSet (Id, HLSysType, Name, FactGroupName, FromTableQuery, DrillThruType, DefaultAliasName, isDefault, SortColumns, RenderMode,
                    IsSearchAllowed,isColumnSearchAllowed) Values (" + metadataDrillThruKeyBase.ToString() + ", 'DTUsers', 'Users Drill', 'Users', 'Users', 'Users', NULL, 1, NULL, 1,1,1);";

            runsql(query);

            // The caller's keys are used as given, with no check here that the fields exist. Id
            // takes display order 0 and Role takes display order 5.
            query = @"Insert into MetadataDrillThruSetColumn (MetadataDrillThruSetId, MetadataId, Datatype, FieldName, DisplayOrder, TableName, ColumnName, EmptyColor)
                        Values 
                            (" + metadataDrillThruKeyBase.ToString() + ", " 
                                + userIdFieldKey.ToString()
                                + @", NULL, 'Id', 0, NULL, NULL, NULL)";

            runsql(query);

            query = @"Insert into MetadataDrillThruSetColumn (MetadataDrillThruSetId, MetadataId, Datatype, FieldName, DisplayOrder, TableName, ColumnName, EmptyColor)
                        Values 
                            (" + metadataDrillThruKeyBase.ToString() + ", "
                                + roleFieldKey.ToString()
                                + @", NULL, 'Role', 5, NULL, NULL, NULL)";

            runsql(query);



            query = "SELECT MAX(FieldKey) FROM [dbo].[MetaDataField]";
            int maxMetadataFieldKey = runsql_returnValue(query);

            // The floor here is 50500, not 50000. A maximum of 50023 gives 50500 to 50504 for the
            // five fields, and a maximum of 50600 gives 50601 to 50605.
            int metadatafieldKeyBase = maxMetadataFieldKey > 50500 ? maxMetadataFieldKey + 1 : 50500;

            query = @"INSERT INTO [dbo].[MetaDataField](
                            [FieldKey], [ColumnName], [TableName], [AliasName], [SqlFilter], 
                            [FactTableName], [FactTableJoinKey], [FactGroupName], [DrillThruDefault], [DrillThruType],
                            [DimensionTableJoinKey], [Get_filterfromFact], [Fact_Filter]   )
                        Values
                      (" + metadatafieldKeyBase.ToString()
                            + @", 'FirstName', 'Users', NULL, NULL, 
                            NULL, NULL, 'Users', 'N', 'Users', 
                            NULL, NULL, NULL)";

            runsql(query);
            
            // Each new field is followed at once by its drill-thru column, which reuses the same
            // key before the base is incremented, so the field and the column always share a key.
            query = @"Insert into MetadataDrillThruSetColumn (MetadataDrillThruSetId, MetadataId, Datatype, FieldName, DisplayOrder, TableName, ColumnName, EmptyColor)
                        Values 
                            (" + metadataDrillThruKeyBase.ToString() + ", "
                                + metadatafieldKeyBase.ToString()
                                + @", NULL, 'First Name', 1, NULL, NULL, NULL)";

            runsql(query);

            // The increment comes after each column insert, so five fields use base through
            // base+4.
            metadatafieldKeyBase++;

            query = @"INSERT INTO [dbo].[MetaDataField](
                            [FieldKey], [ColumnName], [TableName], [AliasName], [SqlFilter], 
                            [FactTableName], [FactTableJoinKey], [FactGroupName], [DrillThruDefault], [DrillThruType],
                            [DimensionTableJoinKey], [Get_filterfromFact], [Fact_Filter]   )
                        Values
                      (" + metadatafieldKeyBase.ToString()
                            + @", 'LastName', 'Users', NULL, NULL, 
                            NULL, NULL, 'Users', 'N', 'Users', 
                            NULL, NULL, NULL)";

            runsql(query);

            query = @"Insert into MetadataDrillThruSetColumn (MetadataDrillThruSetId, MetadataId, Datatype, FieldName, DisplayOrder, TableName, ColumnName, EmptyColor)
                        Values 
                            (" + metadataDrillThruKeyBase.ToString() + ", "
                                + metadatafieldKeyBase.ToString()
                                + @", NULL, 'Last Name', 2, NULL, NULL, NULL)";

            runsql(query);

            metadatafieldKeyBase++;

            query = @"INSERT INTO [dbo].[MetaDataField](
                            [FieldKey], [ColumnName], [TableName], [AliasName], [SqlFilter], 
                            [FactTableName], [FactTableJoinKey], [FactGroupName], [DrillThruDefault], [DrillThruType],
                            [DimensionTableJoinKey], [Get_filterfromFact], [Fact_Filter]   )
                        Values
                      (" + metadatafieldKeyBase.ToString()
                            + @", 'EmailAddress', 'Users', NULL, NULL, 
                            NULL, NULL, 'Users', 'N', 'Users', 
                            NULL, NULL, NULL)";

            runsql(query);

            // Display orders run 1 to 4 for the first four fields. The Role column's 5 sits
            // between User Status and Organization.
            query = @"Insert into MetadataDrillThruSetColumn (MetadataDrillThruSetId, MetadataId, Datatype, FieldName, DisplayOrder, TableName, ColumnName, EmptyColor)
                        Values 
                            (" + metadataDrillThruKeyBase.ToString() + ", "
                                + metadatafieldKeyBase.ToString()
                                + @", NULL, 'Email Address', 3, NULL, NULL, NULL)";

            runsql(query);

            metadatafieldKeyBase++;

            query = @"INSERT INTO [dbo].[MetaDataField](
                            [FieldKey], [ColumnName], [TableName], [AliasName], [SqlFilter], 
                            [FactTableName], [FactTableJoinKey], [FactGroupName], [DrillThruDefault], [DrillThruType],
                            [DimensionTableJoinKey], [Get_filterfromFact], [Fact_Filter]   )
                        Values
                      (" + metadatafieldKeyBase.ToString()
                            + @", 'UserStatus', 'Users', NULL, NULL, 
                            NULL, NULL, 'Users', 'N', 'Users', 
                            NULL, NULL, NULL)";

            runsql(query);

            query = @"Insert into MetadataDrillThruSetColumn (MetadataDrillThruSetId, MetadataId, Datatype, FieldName, DisplayOrder, TableName, ColumnName, EmptyColor)
                        Values 
                            (" + metadataDrillThruKeyBase.ToString() + ", "
                                + metadatafieldKeyBase.ToString()
                                + @", NULL, 'User Status', 4, NULL, NULL, NULL)";

            runsql(query);

            metadatafieldKeyBase++;

            query = @"INSERT INTO [dbo].[MetaDataField](
                            [FieldKey], [ColumnName], [TableName], [AliasName], [SqlFilter], 
                            [FactTableName], [FactTableJoinKey], [FactGroupName], [DrillThruDefault], [DrillThruType],
                            [DimensionTableJoinKey], [Get_filterfromFact], [Fact_Filter]   )
                        Values
                      (" + metadatafieldKeyBase.ToString()
                            + @", 'OrganizationName', 'Users', NULL, NULL, 
                            NULL, NULL, 'Users', 'N', 'Users', 
                            NULL, NULL, NULL)";

            runsql(query);

            // Organization takes display order 6, after the Role column's 5, which makes it the
            // last column of the set.
            query = @"Insert into MetadataDrillThruSetColumn (MetadataDrillThruSetId, MetadataId, Datatype, FieldName, DisplayOrder, TableName, ColumnName, EmptyColor)
                        Values 
                            (" + metadataDrillThruKeyBase.ToString() + ", "
                                + metadatafieldKeyBase.ToString()
                                + @", NULL, 'Organization', 6, NULL, NULL, NULL)";

            runsql(query);

        }
    }
}
