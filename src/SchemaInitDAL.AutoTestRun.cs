/*
 * Builds the database objects behind automated test runs. It creates the run tables RunDetail and
 * RunReportMapping, three lookup tables seeded with fixed rows, and the vwAutoTestTool view, then
 * records all of them in the metadata tables MetaDataTable, MetaDataField, MetaDataDrillThruSet,
 * MetadataDrillThruSetColumn and MetaDataPaletteConfiguration. Initialize_AutoTestRunSchema runs
 * every step in a fixed order, reusing one sql string and passing each script to a helper together
 * with a table, a column and a value tied to that script. Keys for new MetaDataField and
 * MetaDataDrillThruSet rows are computed from current maximums and carried in local counters, so
 * later inserts point at keys chosen earlier in the same call. Update_AutoTestRunSchema records
 * RunReportMapping in MetaDataTable and points one given MetaDataField row at it.
 */
namespace ValtaTo.DataLayer
{
    public partial class SchemaInitDAL : BaseDAL
    {
        /// <summary>
        /// This function is invoked to Initialize the Schema with tables,Data,views that are required for automated test runs
        /// </summary>
        public static void Initialize_AutoTestRunSchema()
        {
            string sql = "";
 
              // The batch both creates RunDetail and adds a named default of -1 for fk_userId. The
              // inline defaults of 0 for fk_statusId and fk_scopeId match the _key of the
              // 'Reserved' row in the status and scope lookup tables seeded below.
              sql = @" CREATE TABLE [dbo].[RunDetail](
	                                    [_key] [int] IDENTITY(1,1) NOT NULL PRIMARY KEY,
                                        [Guid] [nvarchar](50) NOT NULL,
                                        [RunName] [nvarchar](128) NOT NULL,
	                                    [fk_userId] [int] NULL,
	                                    [ts_start] [datetime] NULL,
	                                    [ts_end] [datetime] NULL,
                                        [fk_statusId] [int] NOT NULL DEFAULT 0,
                                        [fk_scopeId] [int] NOT NULL DEFAULT 0,
                                        ) ON [PRIMARY]
                                        
                                        ALTER TABLE [dbo].[RunDetail] ADD  CONSTRAINT [DF_RunDetail_fk_userId]  DEFAULT ((-1)) FOR [fk_userId]
                                        
                                        ";
            check_create_table("RunDetail", sql);


            // Each row maps one report (fk_reportId) or drill-thru (fk_drillThruId) to a run
            // (fk_runId). The -1 defaults match the 'Unknown' lookup key. fk_runtypeId has no
            // default, so every insert must supply it.
            sql = @" CREATE TABLE [dbo].[RunReportMapping](
	                            [_key] [int] IDENTITY(1,1) NOT NULL PRIMARY KEY,
	                            [fk_runId] [int] NOT NULL DEFAULT -1,
	                            [fk_reportId] [int] NOT NULL DEFAULT -1,
	                            [fk_statusId] [int] NOT NULL DEFAULT 0,
	                            [fk_userId] [int] NOT NULL DEFAULT -1,
                                [fk_drillThruId] [int] NOT NULL DEFAULT -1,
                                [fk_runtypeId] [int] NOT NULL,
	                            [ts_start] [datetime] NULL,
	                            [ts_end] [datetime] NULL, 
                                [errormessage] varchar(1000) NULL,
                                [Available] [bit] NULL,
                                ) ON [PRIMARY]
                                ";
            check_create_table("RunReportMapping", sql);

            // dimension tables
            sql = @"CREATE TABLE [dbo].[z_dim_autotest_status](
	                        [_key] [int] IDENTITY(-1,1) NOT NULL PRIMARY KEY,
	                        [FriendlyName] [nvarchar](128) NULL,
	                        [ETLMatchValue] [nvarchar](128) NULL,
	                        [ETLOutputKey] [int] NULL,
	                        [Available] [bit] NULL
                        ) ON [PRIMARY]";
            check_create_table("z_dim_autotest_status", sql);


            // Trace on an empty table: Unknown gets _key -1, Reserved 0, InProgress 1, Success 2,
            // Failure 3. Reserved is the only row with Available set to 0.
            sql = @"
                        INSERT INTO z_dim_autotest_status (FriendlyName, ETLMatchValue, ETLOutputKey, Available)
		                VALUES  ('Unknown', 'Unknown', '-1', '1'),
                                ('Reserved', 'Reserved', '0', '0'),
                                ('InProgress', 'InProgress', '1', '1'),
                                ('Success', 'Success', '2', '1'),
                                ('Failure', 'Failure', '3', '1');";
            // The arguments give InProgress, one of the five rows this script adds, as the
            // FriendlyName value to look for. The whole multi-row insert is tied to that single
            // value.
            check_insert_row_exist("z_dim_autotest_status", "FriendlyName", "InProgress", sql);

            // dimension tables
            sql = @"CREATE TABLE [dbo].[z_dim_autotest_scope](
	                [_key] [int] IDENTITY(-1,1) NOT NULL PRIMARY KEY,
	                [FriendlyName] [nvarchar](128) NULL,
	                [ETLMatchValue] [nvarchar](128) NULL,
	                [ETLOutputKey] [int] NULL,
	                [Available] [bit] NULL
                ) ON [PRIMARY]";
            check_create_table("z_dim_autotest_scope", sql);

            // Same key layout as the status table: Unknown -1, Reserved 0, Global 1, User 2, Role
            // 3 when the table starts empty. RunDetail.fk_scopeId joins to these keys in
            // vwAutoTestTool.
            sql = @"
                        INSERT INTO z_dim_autotest_scope (FriendlyName, ETLMatchValue, ETLOutputKey, Available)
		                VALUES  ('Unknown', 'Unknown', '-1', '1'),
                                ('Reserved', 'Reserved', '0', '0'),
                                ('Global', 'Global', '1', '1'),
                                ('User', 'User', '2', '1'),
                                ('Role', 'Role', '3', '1');";
            check_insert_row_exist("z_dim_autotest_scope", "FriendlyName", "Global", sql);

            // dimension tables
            sql = @"CREATE TABLE [dbo].[z_dim_runtype](
	                [_key] [int] IDENTITY(-1,1) NOT NULL PRIMARY KEY,
	                [FriendlyName] [nvarchar](128) NULL,
	                [ETLMatchValue] [nvarchar](128) NULL,
	                [ETLOutputKey] [int] NULL,
	                [Available] [bit] NULL
                ) ON [PRIMARY]";
            check_create_table("z_dim_runtype", sql);

            // Only four rows here, so on an empty table D gets _key 1 and R gets _key 2. This
            // table is the lookup for RunReportMapping.fk_runtypeId.
            sql = @"
                        INSERT INTO z_dim_runtype (FriendlyName, ETLMatchValue, ETLOutputKey, Available)
		                VALUES  ('Unknown', 'Unknown', '-1', '1'),
                                ('Reserved', 'Reserved', '0', '0'),
                                ('D', 'D', '1', '1'),
                                ('R', 'R', '2', '1');";
            check_insert_row_exist("z_dim_runtype", "FriendlyName", "D", sql);

            //InsertintoMetadataTableRelation

            sql = @"INSERT INTO [dbo].MetadataTableRelation([TableName],[FK_Name],[RelatedTableName])
      values('RunReportMapping','fk_runId','RunDetail')";
            check_insert_row_exist("MetadataTableRelation", "TableName", "RunReportMapping", sql);

            //InsertintoMetaDataTable

            sql = @"INSERT INTO [dbo].[MetaDataTable]
                     ([TableName],[PrimaryKeyName],[AliasName],[TableType])
                     VALUES('z_dim_runtype', '_key', 'rty', 'Dimension')";
            check_insert_row_exist("MetaDataTable", "TableName", "z_dim_runtype", sql);

            // MetaDataDrillThruSet is registered as a Fact table keyed on Id. Its own rows are
            // added further down.
            sql = @"INSERT INTO [dbo].[MetaDataTable]
                     ([TableName],[PrimaryKeyName],[AliasName],[TableType])
                     VALUES('MetaDataDrillThruSet', 'Id', 'mds1', 'Fact')";
            check_insert_row_exist("MetaDataTable", "TableName", "MetaDataDrillThruSet", sql);

            //INesert into MetaDataField

            sql = "SELECT MAX(FieldKey) FROM [dbo].[MetaDataField]";
            // The new MetaDataField keys continue from the current maximum but never start below
            // 50500. For example, a maximum of 50612 gives 50613, and any result of 50500 or less
            // gives 50500.
            int startkey = runsql_returnValue(sql);
            int next_fieldkey = startkey > 50500 ? startkey + 1 : 50500;

            // Looks for a drill-thru set already tagged DTAutoTest. Everything up to the end of
            // the following block runs only when this query returns 0 or less.
            sql = "select Id from MetaDataDrillThruSet where HLSysType='DTAutoTest';";
            int detailkey = runsql_returnValue(sql);
            if(detailkey<=0)
            { 
            
            // MetaDataDrillThruSet Ids are assigned here, not generated by the database. For
            // example, a current maximum of 12 makes detailkey 13 and detailkey2 14.
            sql = "SELECT MAX(Id) FROM [dbo].[MetaDataDrillThruSet]";
            detailkey = runsql_returnValue(sql);
            detailkey++;

            // First set, 'AutoTest Reports' with DrillThruType AutoTest. Its Id is also the value
            // handed to the helper, so the helper looks for this exact Id.
            sql = @"Insert into MetaDataDrillThruSet (Id, HLSysType, Name, FactGroupName, FromTableQuery, DrillThruType, DefaultAliasName, isDefault, SortColumns,RenderMode,isSearchAllowed,isColumnSearchAllowed)
                                               Values (" + detailkey.ToString() + ", 'DTAutoTest', 'AutoTest Reports', 'AutoTest', 'RunDetail', 'AutoTest', NULL, 1, NULL,1,1,1);";

            check_insert_row_exist("MetaDataDrillThruSet", "Id", detailkey.ToString(), sql);

            int detailkey2 = detailkey + 1;
            // Second set, 'AutoTest DrillThrus' with DrillThruType AutoTestDrill. It shares
            // FactGroupName and FromTableQuery with the first set.
            sql = @"Insert into MetaDataDrillThruSet (Id, HLSysType, Name, FactGroupName, FromTableQuery, DrillThruType, DefaultAliasName, isDefault, SortColumns,RenderMode,isSearchAllowed,isColumnSearchAllowed)
                                               Values (" + detailkey2.ToString() + ", 'DTAutoTest', 'AutoTest DrillThrus', 'AutoTest', 'RunDetail', 'AutoTestDrill',NULL, 1, NULL,1,1,1);";
            check_insert_row_exist("MetaDataDrillThruSet", "Id", detailkey2.ToString(), sql);

            // Each field below follows the same pattern: insert a MetaDataField row with
            // next_fieldkey, add columns that use that key to one or both drill-thru sets, then
            // increment. Six fields are added, so a start of 50500 uses 50500 through 50505 and
            // leaves the counter at 50506. This one shows VisualUnit.Name, joined from
            // RunReportMapping.fk_reportId to VisualUnit.Id.
            sql = @"INSERT INTO [dbo].[MetaDataField](
                            [FieldKey], [ColumnName], [TableName], [AliasName], [SqlFilter], 
                            [FactTableName], [FactTableJoinKey], [FactGroupName], [DrillThruDefault], [DrillThruType],
                            [DimensionTableJoinKey], [Get_filterfromFact], [Fact_Filter]   )
                        Values
                      (" + next_fieldkey.ToString() + @", 'Name', 'VisualUnit', NULL, NULL, 
                            'RunReportMapping', 'fk_reportId', 'AutoTest', 'N', 'AutoTest', 
                            'Id', NULL, NULL)";
            check_insert_row_exist("MetaDataField", "FieldKey", next_fieldkey.ToString(), sql);

            // This column goes only into the first set (detailkey), at DisplayOrder 0.
            sql = @"Insert into MetadataDrillThruSetColumn (MetadataDrillThruSetId, MetadataId, Datatype, FieldName, DisplayOrder, TableName, ColumnName, EmptyColor)
                                Values 
                                    (" + detailkey.ToString() + ", " + next_fieldkey.ToString() + ", NULL, 'Report Name', 0, NULL, NULL, NULL)";
            check_insert_row_exist("MetaDataDrillThruSetColumn", "MetaDataId", next_fieldkey.ToString(), sql);
            next_fieldkey++;

            // Shows the drill-thru set's Name, joined from RunReportMapping.fk_drillThruId to
            // MetaDataDrillThruSet.Id.
            sql = @"INSERT INTO [dbo].[MetaDataField](
                            [FieldKey], [ColumnName], [TableName], [AliasName], [SqlFilter], 
                            [FactTableName], [FactTableJoinKey], [FactGroupName], [DrillThruDefault], [DrillThruType],
                            [DimensionTableJoinKey], [Get_filterfromFact], [Fact_Filter]   )
                        Values
                      (" + next_fieldkey.ToString() + @", 'Name', 'MetaDataDrillThruSet', NULL, NULL, 
                            'RunReportMapping', 'fk_drillThruId', 'AutoTest', 'N', 'AutoTest', 
                            'Id', NULL, NULL)";
            check_insert_row_exist("MetaDataField", "FieldKey", next_fieldkey.ToString(), sql);



            // This column goes only into the second set (detailkey2), also at DisplayOrder 0. Each
            // set therefore opens with its own name column.
            sql = @"Insert into MetadataDrillThruSetColumn (MetadataDrillThruSetId, MetadataId, Datatype, FieldName, DisplayOrder, TableName, ColumnName, EmptyColor)
                                Values 
                                    (" + detailkey2.ToString() + ", " + next_fieldkey.ToString() + ", NULL, 'Drill Thru Name', 0, NULL, NULL, NULL)";
            check_insert_row_exist("MetaDataDrillThruSetColumn", "MetaDataId", next_fieldkey.ToString(), sql);
            next_fieldkey++;

            // Reads errormessage from RunReportMapping with RunDetail as the fact table.
            sql = @"INSERT INTO [dbo].[MetaDataField](
                            [FieldKey], [ColumnName], [TableName], [AliasName], [SqlFilter], 
                            [FactTableName], [FactTableJoinKey], [FactGroupName], [DrillThruDefault], [DrillThruType],
                            [DimensionTableJoinKey], [Get_filterfromFact], [Fact_Filter]   )
                        Values
                      (" + next_fieldkey.ToString() + @", 'errormessage', 'RunReportMapping', NULL, NULL, 
                            'RunDetail', 'fk_reportId', 'AutoTest', 'N', 'AutoTest', 
                            '_key', NULL, NULL)";
            check_insert_row_exist("MetaDataField", "FieldKey", next_fieldkey.ToString(), sql);

            // From here on, each field is added to both sets with the same label and DisplayOrder.
            // Orders 1 to 5 follow the opening column at 0.
            sql = @"Insert into MetadataDrillThruSetColumn (MetadataDrillThruSetId, MetadataId, Datatype, FieldName, DisplayOrder, TableName, ColumnName, EmptyColor)
                                Values 
                                    (" + detailkey.ToString() + ", " + next_fieldkey.ToString() + ", NULL, 'Failure Detail', 1, NULL, NULL, NULL), (" + detailkey2.ToString() + ", " + next_fieldkey.ToString() + ", NULL, 'Failure Detail', 1, NULL, NULL, NULL)";
            check_insert_row_exist("MetaDataDrillThruSetColumn", "MetaDataId", next_fieldkey.ToString(), sql);
            next_fieldkey++;

            // Shows Users.DisplayName under alias uat, joined from RunReportMapping.fk_userId to
            // Users.Id.
            sql = @"INSERT INTO [dbo].[MetaDataField](
                            [FieldKey], [ColumnName], [TableName], [AliasName], [SqlFilter], 
                            [FactTableName], [FactTableJoinKey], [FactGroupName], [DrillThruDefault], [DrillThruType],
                            [DimensionTableJoinKey], [Get_filterfromFact], [Fact_Filter]   )
                        Values
                      (" + next_fieldkey.ToString() + @", 'DisplayName', 'Users', 'uat', NULL, 
                            'RunReportMapping', 'fk_userId', 'AutoTest', 'N', 'AutoTest', 
                            'Id', NULL, NULL)";
            check_insert_row_exist("MetaDataField", "FieldKey", next_fieldkey.ToString(), sql);

            sql = @"Insert into MetadataDrillThruSetColumn (MetadataDrillThruSetId, MetadataId, Datatype, FieldName, DisplayOrder, TableName, ColumnName, EmptyColor)
                                Values 
                                    (" + detailkey.ToString() + ", " + next_fieldkey.ToString() + ", NULL, 'Run as', 2, NULL, NULL, NULL), (" + detailkey2.ToString() + ", " + next_fieldkey.ToString() + ", NULL, 'Run as', 2, NULL, NULL, NULL)";
            check_insert_row_exist("MetaDataDrillThruSetColumn", "MetaDataId", next_fieldkey.ToString(), sql);
            next_fieldkey++;

            // ts_start and ts_end leave the fact table and join columns NULL, because they are
            // read straight from RunReportMapping.
            sql = @"INSERT INTO [dbo].[MetaDataField](
                            [FieldKey], [ColumnName], [TableName], [AliasName], [SqlFilter], 
                            [FactTableName], [FactTableJoinKey], [FactGroupName], [DrillThruDefault], [DrillThruType],
                            [DimensionTableJoinKey], [Get_filterfromFact], [Fact_Filter]   )
                        Values
                      (" + next_fieldkey.ToString() + @", 'ts_start', 'RunReportMapping', NULL, NULL, 
                            NULL, NULL, 'AutoTest', 'N', 'AutoTest', 
                            NULL, NULL, NULL)";
            check_insert_row_exist("MetaDataField", "FieldKey", next_fieldkey.ToString(), sql);

            sql = @"Insert into MetadataDrillThruSetColumn (MetadataDrillThruSetId, MetadataId, Datatype, FieldName, DisplayOrder, TableName, ColumnName, EmptyColor)
                                Values 
                                    (" + detailkey.ToString() + ", " + next_fieldkey.ToString() + ", NULL, 'Start Time', 3, NULL, NULL, NULL),  (" + detailkey2.ToString() + ", " + next_fieldkey.ToString() + ", NULL, 'Start Time', 3, NULL, NULL, NULL)";
            check_insert_row_exist("MetaDataDrillThruSetColumn", "MetaDataId", next_fieldkey.ToString(), sql);
            next_fieldkey++;

            sql = @"INSERT INTO [dbo].[MetaDataField](
                            [FieldKey], [ColumnName], [TableName], [AliasName], [SqlFilter], 
                            [FactTableName], [FactTableJoinKey], [FactGroupName], [DrillThruDefault], [DrillThruType],
                            [DimensionTableJoinKey], [Get_filterfromFact], [Fact_Filter]   )
                        Values
                      (" + next_fieldkey.ToString() + @", 'ts_end', 'RunReportMapping', NULL, NULL, 
                            NULL, NULL, 'AutoTest', 'N', 'AutoTest', 
                            NULL, NULL, NULL)";
            check_insert_row_exist("MetaDataField", "FieldKey", next_fieldkey.ToString(), sql);

            sql = @"Insert into MetadataDrillThruSetColumn (MetadataDrillThruSetId, MetadataId, Datatype, FieldName, DisplayOrder, TableName, ColumnName, EmptyColor)
                                Values 
                                    (" + detailkey.ToString() + ", " + next_fieldkey.ToString() + ", NULL, 'End Time', 4, NULL, NULL, NULL), (" + detailkey2.ToString() + ", " + next_fieldkey.ToString() + ", NULL, 'End Time', 4, NULL, NULL, NULL)";
            check_insert_row_exist("MetaDataDrillThruSetColumn", "MetaDataId", next_fieldkey.ToString(), sql);
            next_fieldkey++;

            // Shows the status name, joined from RunReportMapping.fk_statusId to
            // z_dim_autotest_status._key.
            sql = @"INSERT INTO [dbo].[MetaDataField](
                            [FieldKey], [ColumnName], [TableName], [AliasName], [SqlFilter], 
                            [FactTableName], [FactTableJoinKey], [FactGroupName], [DrillThruDefault], [DrillThruType],
                            [DimensionTableJoinKey], [Get_filterfromFact], [Fact_Filter]   )
                        Values
                      (" + next_fieldkey.ToString() + @", 'FriendlyName', 'z_dim_autotest_status', NULL, NULL, 
                            'RunReportMapping', 'fk_statusId', 'AutoTest', 'N', 'AutoTest', 
                            '_key', NULL, NULL)";
            check_insert_row_exist("MetaDataField", "FieldKey", next_fieldkey.ToString(), sql);

            sql = @"Insert into MetadataDrillThruSetColumn (MetadataDrillThruSetId, MetadataId, Datatype, FieldName, DisplayOrder, TableName, ColumnName, EmptyColor)
                                Values 
                                    (" + detailkey.ToString() + ", " + next_fieldkey.ToString() + ", NULL, 'Status', 5, NULL, NULL, NULL), (" + detailkey2.ToString() + ", " + next_fieldkey.ToString() + ", NULL, 'Status', 5, NULL, NULL, NULL)";
            check_insert_row_exist("MetaDataDrillThruSetColumn", "MetaDataId", next_fieldkey.ToString(), sql);
            // After this increment the counter is one past the last key used in the block. The
            // palette section below takes its keys from that value. If the block was skipped, the
            // counter is still the value computed from the MetaDataField maximum.
            next_fieldkey++;
            }


            // views

            sql = @"Create View [dbo].[vwAutoTestTool] as 
                        select rd.RunName + ' ('+sc.FriendlyName +' by '+ us.DisplayName+ ')' as AutoTestName,
                         st.FriendlyName +' (' + CONVERT(VARCHAR,rd.ts_start,22) + '-'+
                         CONVERT(VARCHAR,rd.ts_end,22)+')' as AutoTestStatus, rd._key,rd.fk_statusId
                        from rundetail rd
                        left join Users us on rd.fk_userId=us.Id 
                        left join z_dim_autotest_scope sc on rd.fk_scopeId= sc._key
                        left join z_dim_autotest_status st on rd.fk_statusId=st._key";
            check_drop_create_view("vwAutoTestTool", sql);

            // Registers the view as a Dimension table keyed on _key so that MetaDataField rows can
            // name it as their TableName.
            sql = @"INSERT INTO [dbo].[MetaDataTable]
                     ([TableName],[PrimaryKeyName],[AliasName],[TableType])
                     VALUES('vwAutoTestTool', '_key', 'vwau', 'Dimension')";
            check_insert_row_exist("MetaDataTable", "TableName", "vwAutoTestTool", sql);

            sql = @"INSERT INTO [dbo].[MetaDataTable]
                     ([TableName],[PrimaryKeyName],[AliasName],[TableType])
                     VALUES('z_dim_autotest_scope', '_key', 'sco', 'Dimension')";
            check_insert_row_exist("MetaDataTable", "TableName", "z_dim_autotest_scope", sql);

            sql = @"INSERT INTO [dbo].[MetaDataTable]
                     ([TableName],[PrimaryKeyName],[AliasName],[TableType])
                     VALUES('z_dim_autotest_status', '_key', 'astu', 'Dimension')";
            check_insert_row_exist("MetaDataTable", "TableName", "z_dim_autotest_status", sql);


            // A second guard, independent of the drill-thru one. The palette fields are added only
            // when no undeleted AutoTest 'Run Name' entry is found.
            sql = "SELECT FieldKey FROM MetaDataPaletteConfiguration where  DeletedOn is null and FieldName='Run Name' and CategoryName='AutoTest';";
            int runNameFieldKey = runsql_returnValue(sql);
            if (runNameFieldKey <= 0)
            { 
            // The palette entry and the MetaDataField row inserted just after it share the same
            // FieldKey. For example, with a counter of 50506 both get 50506, and the Status pair
            // below gets 50507.
            sql = @"Insert into MetaDataPaletteConfiguration (  [FieldKey],[CategoryName],[FieldName],[FieldDesc],[DataType],[DisplayInPalette],
                    [Available],[Filterable],[Measurable],[FunctionNameText],[CategoryDisplayOrder],[FieldDisplayOrder],
                    [ShowInUserSettings],[ShowUserSettingsFilter],[AddNewVUDefault],[ScaleId],[RankOrganizer],[FunctionName])	

                values(" + next_fieldkey.ToString() + ",'AutoTest','Run Name',NULL,'HLSearchList','N',1,'N','Y',NULL,999,8,'N','N','N',0,0,NULL)";
            check_insert_row_exist("MetaDataPaletteConfiguration", "FieldKey", next_fieldkey.ToString(), sql);



            // Gives AutoTestName from the view, with RunDetail as the fact table joined on _key.
            sql = @"INSERT INTO [dbo].[MetaDataField](
                            [FieldKey], [ColumnName], [TableName], [AliasName], [SqlFilter], 
                            [FactTableName], [FactTableJoinKey], [FactGroupName], [DrillThruDefault], [DrillThruType],
                            [DimensionTableJoinKey], [Get_filterfromFact], [Fact_Filter]   )
                        Values
                      (" + next_fieldkey.ToString() + @", 'AutoTestName', 'vwAutoTestTool', NULL, NULL, 
                            'RunDetail', '_key', 'AutoTest', 'N', 'AutoTest', 
                            '_key', NULL, NULL)";
            check_insert_row_exist("MetaDataField", "FieldKey", next_fieldkey.ToString(), sql);

            // Moves to the next key, so the Status palette entry and its field do not reuse the
            // Run Name key.
            next_fieldkey++;

            // Same settings as the Run Name entry, including FieldDisplayOrder 8; only the
            // FieldName and the key differ.
            sql = @"Insert into MetaDataPaletteConfiguration (  [FieldKey],[CategoryName],[FieldName],[FieldDesc],[DataType],[DisplayInPalette],
                    [Available],[Filterable],[Measurable],[FunctionNameText],[CategoryDisplayOrder],[FieldDisplayOrder],
                    [ShowInUserSettings],[ShowUserSettingsFilter],[AddNewVUDefault],[ScaleId],[RankOrganizer],[FunctionName])	

                values(" + next_fieldkey.ToString() + ",'AutoTest','Status',NULL,'HLSearchList','N',1,'N','Y',NULL,999,8,'N','N','N',0,0,NULL)";
            check_insert_row_exist("MetaDataPaletteConfiguration", "FieldKey", next_fieldkey.ToString(), sql);


            // AutoTestStatus is the second view column, with the same fact and join setup as
            // AutoTestName. The counter is not incremented after this row.
            sql = @"INSERT INTO [dbo].[MetaDataField](
                            [FieldKey], [ColumnName], [TableName], [AliasName], [SqlFilter], 
                            [FactTableName], [FactTableJoinKey], [FactGroupName], [DrillThruDefault], [DrillThruType],
                            [DimensionTableJoinKey], [Get_filterfromFact], [Fact_Filter]   )
                        Values
                      (" + next_fieldkey.ToString() + @", 'AutoTestStatus', 'vwAutoTestTool', NULL, NULL, 
                            'RunDetail', '_key', 'AutoTest', 'N', 'AutoTest', 
                            '_key', NULL, NULL)";
            check_insert_row_exist("MetaDataField", "FieldKey", next_fieldkey.ToString(), sql);

            }
        }


        /// <summary>
        /// Takes the FieldKey of an existing MetaDataField row and sets that row's fk_tablename and
        /// fk_facttable to the MetaDataTable id of RunReportMapping.
        /// </summary>
        public static void Update_AutoTestRunSchema(int fieldkey)
        {
            //table in MetadataTable
            string str = "insert into dbo.MetaDataTable([TableName], [PrimaryKeyName], [AliasName], [TableType], [fk_FactGroup]) values \r\n                            ('RunReportMapping', '_key', 'rem', 'Fact', null)";
            // Unlike the other calls, this one passes the column as [TableName] and uses the
            // returned row id. RunReportMapping is registered as a Fact table with alias rem and
            // no fact group.
            int runReportMappingTableId = check_insert_row_exist_return_rowid("MetaDataTable", "[TableName]", "RunReportMapping", str);


            //update metadataField

            str = "update MetaDataField set fk_tablename = "+runReportMappingTableId.ToString()+",fk_facttable = "+runReportMappingTableId.ToString()+" where FieldKey = " + fieldkey.ToString();
            // runReportMappingTableId is used whether the row was just inserted or was already there. The update
            // then sets fk_tablename and fk_facttable to the same table.
            runsql(str);
        }
    }
}
