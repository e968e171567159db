/*
 * Creates and extends the SQL Server tables for query timing records, VisualUnit display settings
 * and notifications. It does this by handing fixed T-SQL text to the shared SchemaInitDAL helpers,
 * together with the table, column or marker value each helper needs.
 * Initialize_VUPerformanceSchema builds the timing tables and seeds the status lookup and the
 * metadata rows that expose timing data to reporting. Only when the ReportInfoObjectFetcher
 * procedure is absent does it also create that procedure, register it and point a drill-through
 * column at it. The methods share no state, but inside the first one the metadata rows refer to
 * each other through the keys 101 to 109, so those numbers must stay aligned.
 */
namespace ValtaTo.DataLayer;

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;

public partial class SchemaInitDAL : BaseDAL
{
    /// ValtaTo 4.2Q common data initialization includes
    /// All Query Timing related stuff
    public static void Initialize_VUPerformanceSchema()
    {
        // One command buffer is reused for every step below; each assignment replaces the previous
        // statement completely.
        string sqlCmdTxt = string.Empty;

        
        // fk_query defaults to -1 and fk_status defaults to 1, so a timing row inserted without
        // them points at status key 1, which is Success in the seed below.
        sqlCmdTxt = @"CREATE TABLE [dbo].[VU_Perf](
	                    [_key] [int] IDENTITY(1,1) NOT NULL,
						[fk_userId] [int] NULL,
						[dur_runtime] [float] NOT NULL,
						[fk_vuId] [int] NULL,
						[ts_start] [datetime] NOT NULL DEFAULT (getdate()),
						[ts_end] [datetime] NOT NULL DEFAULT (getdate()),
						[fk_query] [int] NOT NULL CONSTRAINT [DF_VU_Perf_fk_query]  DEFAULT ((-1)),
						[fk_status] [smallint] NOT NULL CONSTRAINT [DF_VU_Perf_fk_status]  DEFAULT ((1)),
                        [fk_AutoTestRun] [int] NOT NULL DEFAULT((-1))
                        )
                    ";
        check_create_table("VU_Perf", sqlCmdTxt);

        // The create script above already declares fk_AutoTestRun; this separate statement is
        // handed to check_add_column with the column name it concerns.
        string sqlCmdTxtAlter = "alter table VU_Perf Add [fk_AutoTestRun] [int] NOT NULL DEFAULT((-1))";       
        check_add_column("VU_Perf", "fk_AutoTestRun", sqlCmdTxtAlter);

        // The query text table keeps querystring as varchar(max); VU_Perf.fk_query holds its _key,
        // and the ReportInfoObjectFetcher join depends on that link.
        sqlCmdTxt = @"
                        CREATE TABLE [dbo].[Query](
						[_key] [int] IDENTITY(1,1) NOT NULL,
						[querystring] [varchar](max) NULL
						) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]
                        ";
        check_create_table("query", sqlCmdTxt);

        sqlCmdTxtAlter = "alter table query Add [md5hash] [varchar](512) NULL ";
        check_add_column("query", "md5hash", sqlCmdTxtAlter);

        // The identity seed of -1 with step 1 numbers the five seeded rows -1, 0, 1, 2, 3 when
        // they take keys in listed order, matching their ETLOutputKey values.
        sqlCmdTxt = @"SET ANSI_NULLS ON
                        SET QUOTED_IDENTIFIER ON
                        CREATE TABLE [dbo].[z_dim_query_status](
	                        [_key] [int] IDENTITY(-1,1) NOT NULL,
	                        [FriendlyName] [nvarchar](128) NULL,
	                        [ETLMatchValue] [nvarchar](128) NULL,
	                        [ETLOutputKey] [int] NULL,
	                        [Available] [bit] NULL
                        ) ON [PRIMARY]";
        check_create_table("z_dim_query_status", sqlCmdTxt);


        
        // The numeric values are written as quoted strings; SQL Server converts '-1' and '0'
        // implicitly to the int and bit columns. Only Success, Failure and InputError are marked
        // Available.
        sqlCmdTxt = @"
                        INSERT INTO z_dim_query_status (FriendlyName, ETLMatchValue, ETLOutputKey, Available)
		                VALUES  ('Unknown', 'Unknown', '-1', '0'),
                                ('Reserved', 'Reserved', '0', '0'),
                                ('Success', 'Success', '1', '1'),
                                ('Failure', 'Failure', '2', '1'),
                                ('InputError', 'InputError', '3', '1')";
        // The whole five-row batch is tied to a single marker, FriendlyName = 'Success', which is
        // one of the batch's own rows.
        check_insert_row_exist("z_dim_query_status", "FriendlyName", "Success", sqlCmdTxt);

        // The aliases given here are reused later; zdqs reappears as the AliasName of
        // MetaDataField row 104.
        sqlCmdTxt = @"
                        INSERT INTO MetaDataTable (TableName, PrimaryKeyName, AliasName, TableType)
		                VALUES  ('vu_perf', '_key', 'vuprf', 'Fact'), 
                                ('VisualUnit', 'Id', 'vu', 'Dimension'), 
                                ('z_dim_query_status', '_key', 'zdqs', 'Dimension') ";
        check_insert_row_exist("MetaDataTable", "TableName", "VisualUnit", sqlCmdTxt);


        // FieldKeys 101 to 109 must match the MetaDataField rows inserted next. FunctionNameText
        // is stored as literal text with its [AliasName].[ColumnName] placeholders. Report Id
        // (105) is the one row set to Available 0.
        sqlCmdTxt = @"
                    INSERT INTO MetaDataPaletteConfiguration ([FieldKey], [CategoryName], [FieldName], [FieldDesc], [DataType], [Available], [Filterable], [Measurable], [FunctionNameText], [CategoryDisplayOrder], [FieldDisplayOrder], [ShowInUserSettings], [ShowUserSettingsFilter], [AddNewVUDefault], [ScaleId], [RankOrganizer], [FunctionName])
					SELECT 101, N'System', N'Report Views', N'Total Numbers of Report views', N'HLCount', 1, N'N', N'Y', N'Count(distinct [AliasName].[ColumnName])', 999, 1, N'N', N'N', N'N', 0, 0, NULL UNION ALL
					SELECT 102, N'System', N'Report Start times', N'Start time for reports',  N'HLDate', 1, N'Y', N'N', NULL, 999, 3, N'N', N'N', N'N', 0, 0, NULL UNION ALL
					SELECT 103, N'System', N'Report Load times', N'Load times for reports',  N'HLNumber', 1, N'Y', N'Y', NULL, 999, 4, N'N', N'N', N'N', 0, 0, NULL UNION ALL
					SELECT 104, N'System', N'Report Status', N'If the report succeeded or not',  N'HLList', 1, N'Y', N'N', NULL, 999, 5, N'N', N'N', N'N', 0, 0, NULL UNION ALL
					SELECT 105, N'System', N'Report Id', N'Report ID',  N'HLList', 0, N'N', N'N', NULL, 999, 5, N'N', N'N', N'N', 0, 0, NULL UNION ALL
					SELECT 106, N'System', N'Number of Distinct Users', N'Number of Distinct Users',  N'HLCount', 1, N'N', N'Y', N'Count(distinct [AliasName].[ColumnName])', 999, 5, N'N', N'N', N'N', 0, 0, NULL UNION ALL
                    SELECT 107, N'System', N'Report Name', N'Report Name', N'HLSearchList', 1, N'Y', N'Y', NULL, 999, 5, N'N', N'N', N'N', 0, 0, NULL UNION ALL
                    SELECT 108, N'System', N'Report Created Date', N'When the report was created', N'HLDate', 1, N'Y', N'Y', NULL, 999, 5, N'N', N'N', N'N', 0, 0, NULL UNION ALL
                    SELECT 109, N'System', N'Report Last Updated', N'Most recent update timestamp', N'HLDate', 1, N'Y', N'Y', NULL, 999, 5, N'N', N'N', N'N', 0, 0, NULL
                ";
        // The nine palette rows are tied to the marker FieldKey 101.
        check_insert_row_exist("MetaDataPaletteConfiguration", "FieldKey", "101", sqlCmdTxt);

        // Each FieldKey maps to a physical column. For example, 104 reads FriendlyName from
        // z_dim_query_status by joining vu_perf.fk_status to its _key, and 108 and 109 reach
        // VisualUnit through vu_perf.fk_vuId.
        sqlCmdTxt = @"INSERT INTO [dbo].[MetaDataField]([FieldKey], [ColumnName], [TableName], [AliasName], [SqlFilter],
 [FactTableName], [FactTableJoinKey], [DrillThruDefault], [FactGroupName], [DrillThruType], [DimensionTableJoinKey], [Get_filterfromFact], [Fact_Filter])
                    SELECT 101, N'_key', N'vu_perf', NULL, NULL, NULL, NULL, N'N', N'VUPerf', NULL, NULL, NULL, NULL UNION ALL
				 	SELECT 102, N'ts_start', N'vu_perf', NULL, NULL, N'vu_perf', N'_key', N'N', N'VUPerf', N'Report', NULL, NULL, NULL UNION ALL
					SELECT 103, N'dur_runtime', N'vu_perf', NULL, NULL,  N'vu_perf', N'_key', N'N', N'VUPerf', N'Report', N'_key', NULL, NULL UNION ALL
				    SELECT 104, N'FriendlyName', N'z_dim_query_status', N'zdqs', NULL,  N'vu_perf', N'fk_status', N'N', N'VUPerf', NULL, N'_key', NULL, NULL UNION ALL
				    SELECT 105, N'fk_vuId', N'vu_perf', NULL, NULL, N'vu_perf', N'_Key', N'N', N'VUPerf', N'Report', N'_key', NULL, NULL UNION ALL
					SELECT 106, N'fk_userId', N'vu_perf', NULL, NULL,  N'vu_perf', N'_Key', N'N', N'VUPerf', NULL, NULL, NULL, NULL UNION ALL
					SELECT 107, N'Name', N'VisualUnit', NULL, NULL,  NULL, NULL, N'N',  N'VUPerf', N'Report', NULL, NULL, NULL UNION ALL
					SELECT 108, N'CreatedOn', N'VisualUnit', NULL, NULL,  N'vu_perf', N'fk_vuId', N'N', N'VUPerf',  N'Report', N'_key', NULL, NULL UNION ALL
					SELECT 109, N'LastUpdatedOn', N'VisualUnit', NULL, NULL, N'vu_perf', N'fk_vuId', N'N', N'VUPerf', N'Report', N'_key', NULL, NULL";
        check_insert_row_exist("MetaDataField", "FieldKey", "101", sqlCmdTxt);

        // For FieldKey 107 this clears the fact-table join settings, so Report Name carries no
        // join path to vu_perf. The statement is tied to marker FieldKey 101, not 107.
        sqlCmdTxt = @"UPDATE MetaDataField
                        SET FactTableName = NULL, FactTableJoinKey=NULL, DimensionTableJoinKey = NULL
                        WHERE FieldKey = 107";
        check_update_row_exist("MetaDataField", "FieldKey", "101", sqlCmdTxt);
      
        // This records vu_perf.fk_vuId as the link to VisualUnit, the same key that MetaDataField
        // rows 108 and 109 join on.
        sqlCmdTxt = @"INSERT INTO [dbo].MetadataTableRelation([TableName],[FK_Name],[RelatedTableName])
                                values('vu_perf','fk_vuId','VisualUnit')";
        check_insert_row_exist("MetadataTableRelation", "TableName", "vu_perf", sqlCmdTxt);

        // Drill-through set 101 uses FactGroupName VUPerf and DrillThruType Report, the same pair
        // carried by the MetaDataField rows typed Report.
        sqlCmdTxt = @"
                INSERT INTO [dbo].[MetaDataDrillThruSet]([Id], [HLSysType], [Name], [FactGroupName], [DrillThruType], [FromTableQuery], [DefaultAliasName], [isDefault], [CreatedOn], [LastUpdatedOn], [SortColumns])
				SELECT 101, N'DTReport', N'Report Info', N'VUPerf', N'Report', N'VU_Perf', NULL, 1, '20160428 15:22:37.170', '20160428 15:22:37.170', NULL
                ";
        check_insert_row_exist("MetaDataDrillThruSet", "Id", "101", sqlCmdTxt);
        // The set's columns reuse MetaDataField keys 105, 107, 108 and 109 as MetaDataId, and each
        // DisplayOrder equals its key. Row 105 is the one updated later with the object-viewer
        // target.
        sqlCmdTxt = @"
                    INSERT INTO [dbo].[MetaDataDrillThruSetColumn]([MetaDataDrillThruSetId], [MetaDataId], [DataType], [FieldName], [DisplayOrder], [CreatedOn], [LastUpdatedOn], [TableName], [ColumnName], [EmptyColor])
					SELECT 101, 105, N'HLText', N'Report ID', 105, '20160428 15:36:50.440', '20160428 15:36:50.440', NULL, NULL, NULL UNION ALL
					SELECT 101, 107, N'HLSearchList', N'Report Name', 107, '20160428 15:43:20.537', '20160428 15:43:20.537', NULL, NULL, NULL UNION ALL
					SELECT 101, 108, N'HLDate', N'Created On', 108, '20160428 16:20:32.420', '20160428 16:20:32.420', NULL, NULL, NULL UNION ALL
					SELECT 101, 109, N'HLDate', N'Last Updated On', 109, '20160428 16:20:57.267', '20160428 16:20:57.267', NULL, NULL, NULL
                ";
        check_insert_row_exist("MetaDataDrillThruSetColumn", "MetaDataDrillThruSetId", "101", sqlCmdTxt);
        // OCV portion
        // first OCV sp

        if (!check_procedure_exist("ReportInfoObjectFetcher"))
        {
            // The procedure returns two result sets. The first is a one-row, one-column heading,
            // 'Report Details'. The second lists query text, end time and runtime for every
            // VU_Perf row whose fk_vuId equals @key, newest first.
            sqlCmdTxt = @"CREATE PROCEDURE [dbo].[ReportInfoObjectFetcher] @key int
                        AS
                             SET NOCOUNT ON;
							    SELECT *
                             FROM(VALUES('Report Details')) tList(t);
                          
							 select q.querystring,vu.ts_end,vu.dur_runtime from query q inner join VU_Perf vu 
							 on vu.fk_query=q._key   where fk_vuId=@key order by ts_end desc;
                        ";
            // Creation, registration and the drill-through update all sit inside this block, so
            // none of them run once the procedure exists.
            runsql(sqlCmdTxt);
            // register the OCV settings
            sqlCmdTxt = @" INSERT INTO [dbo].[OCVSettings]([Name],[Description],[StoredProcedure]) 
                VALUES('OCV_ReportInfoObjectFetcher','OCV for Reports information'
                    ,'ReportInfoObjectFetcher')
                ";
            // Registration is keyed on the StoredProcedure column, while the lookup below searches
            // by Name; both refer to the same row inserted here.
            check_insert_row_exist("OCVSettings", "StoredProcedure", "ReportInfoObjectFetcher", sqlCmdTxt);

            // update the default DrillThru
            sqlCmdTxt = @"SELECT Id FROM OCVSettings WHERE Name=@name";

            // The name is passed as a parameter rather than concatenated into the lookup text.
            string strname = "OCV_ReportInfoObjectFetcher";
           var dicParams = new Dictionary<string, object>() { {"name",strname} };
            int usersSettingKey = -1;
            // FirstOrDefault yields 0 when no OCVSettings row has this name, so the initial -1 is
            // overwritten either way and the check below fails on a missing row.
            usersSettingKey = Query<int>(sqlCmdTxt,dicParams).FirstOrDefault();

            // Ids of zero or below mean the lookup found nothing, so the drill-through column is
            // left without an object-viewer link.
            if (usersSettingKey > 0)
            {
                // Only the column with set 101 and MetaDataId 105 is linked. Its $Report ID$ token
                // names the FieldName given to that column, and the Id found above is appended as
                // plain integer text for fk_ocvid.
                sqlCmdTxt = @"update MetaDataDrillThruSetColumn set JavascriptTarget='FoundationsJSTargetGenericObjectViewer',JavascriptTargetParams='{{""key"": $Report ID$, ""title"": ""Report Query""}}',fk_ocvid="+ usersSettingKey.ToString() + " where MetaDataDrillThruSetId=101 and metadataid=105;";
                                              
                runsql(sqlCmdTxt);
            }            
        }
    }

    /// <summary>
    /// Each display setting is added as its own column, one statement per call to check_add_column.
    /// Yes/no flags are CHAR(1) with 'Y' or 'N' defaults, and metadata and bin references default
    /// to -1.
    /// </summary>
    public static void UpdateSchema_VisualUnit()
    {
        string sqlCmdTxt = string.Empty;

        // Available
        sqlCmdTxt = "ALTER TABLE VisualUnit ADD Available AS (case when [Preview]='Y' then (0) else (1) end)";
        check_add_column("VisualUnit", "Available", sqlCmdTxt);


        // Because these columns are NOT NULL with a default, SQL Server fills existing VisualUnit
        // rows with the default when the column is added; ChartSortOrder starts at 3.
        sqlCmdTxt = "ALTER TABLE VisualUnit ADD ChartSortOrder smallint NOT NULL DEFAULT ((3))";
        check_add_column("VisualUnit", "ChartSortOrder", sqlCmdTxt);


        sqlCmdTxt = "ALTER TABLE VisualUnit ADD ShowChartAnimation CHAR(1) NOT NULL DEFAULT (('N'))";
        check_add_column("VisualUnit", "ShowChartAnimation", sqlCmdTxt);

        sqlCmdTxt = "ALTER TABLE VisualUnit ADD ShowChartDataLabel CHAR(1) NOT NULL DEFAULT (('N'))";
        check_add_column("VisualUnit", "ShowChartDataLabel", sqlCmdTxt);


        // Visual Options
        sqlCmdTxt = "ALTER TABLE VisualUnit ADD ShowPercentageTrend CHAR(1) NOT NULL DEFAULT (('N'))";
        check_add_column("VisualUnit", "ShowPercentageTrend", sqlCmdTxt);


        sqlCmdTxt = "ALTER TABLE VisualUnit ADD ShowChartZeroValue CHAR(1) NOT NULL DEFAULT (('N'))";
        check_add_column("VisualUnit", "ShowChartZeroValue", sqlCmdTxt);


        sqlCmdTxt = "ALTER TABLE VisualUnit ADD ShowChartSummation CHAR(1) NOT NULL DEFAULT (('N'))";
        check_add_column("VisualUnit", "ShowChartSummation", sqlCmdTxt);

        // The six category, filter and series references below all default to -1, which is the
        // value existing rows receive.
        sqlCmdTxt = "ALTER TABLE VisualUnit ADD CategoryMetaDataId INT NOT NULL DEFAULT ((-1))";
        check_add_column("VisualUnit", "CategoryMetaDataId", sqlCmdTxt);

        sqlCmdTxt = "ALTER TABLE VisualUnit ADD FilterMetaDataId INT NOT NULL DEFAULT ((-1))";
        check_add_column("VisualUnit", "FilterMetaDataId", sqlCmdTxt);

        sqlCmdTxt = "ALTER TABLE VisualUnit ADD SeriesMetaDataId INT NOT NULL DEFAULT ((-1))";
        check_add_column("VisualUnit", "SeriesMetaDataId", sqlCmdTxt);

        sqlCmdTxt = "ALTER TABLE VisualUnit ADD CategoryMetaDataBinId INT NOT NULL DEFAULT ((-1))";
        check_add_column("VisualUnit", "CategoryMetaDataBinId", sqlCmdTxt);

        sqlCmdTxt = "ALTER TABLE VisualUnit ADD FilterMetaDataBinId INT NOT NULL DEFAULT ((-1))";
        check_add_column("VisualUnit", "FilterMetaDataBinId", sqlCmdTxt);

        sqlCmdTxt = "ALTER TABLE VisualUnit ADD SeriesMetaDataBinId INT NOT NULL DEFAULT ((-1))";
        check_add_column("VisualUnit", "SeriesMetaDataBinId", sqlCmdTxt);


        // Table Settings
        sqlCmdTxt = "ALTER TABLE VisualUnit ADD ShowGrandTotals CHAR(1) NOT NULL DEFAULT (('Y'))";
        check_add_column("VisualUnit", "ShowGrandTotals", sqlCmdTxt);

        sqlCmdTxt = "ALTER TABLE VisualUnit ADD ShowTablePercentages CHAR(1) NOT NULL DEFAULT (('N'))";
        check_add_column("VisualUnit", "ShowTablePercentages", sqlCmdTxt);

        sqlCmdTxt = "ALTER TABLE VisualUnit ADD ShowTableZeroValues CHAR(1) NOT NULL DEFAULT (('Y'))";
        check_add_column("VisualUnit", "ShowTableZeroValues", sqlCmdTxt);


        // DataTable Settings
        sqlCmdTxt = "ALTER TABLE VisualUnit ADD ShowRepeatedRows CHAR(1) NOT NULL DEFAULT (('N'))";
        check_add_column("VisualUnit", "ShowRepeatedRows", sqlCmdTxt);

        sqlCmdTxt = "ALTER TABLE VisualUnit ADD ShowSubTotals CHAR(1) NOT NULL DEFAULT (('N'))";
        check_add_column("VisualUnit", "ShowSubTotals", sqlCmdTxt);

        sqlCmdTxt = "ALTER TABLE VisualUnit ADD ShowGrandTotalRow CHAR(1) NOT NULL DEFAULT (('Y'))";
        check_add_column("VisualUnit", "ShowGrandTotalRow", sqlCmdTxt);

        sqlCmdTxt = "ALTER TABLE VisualUnit ADD ShowGrandTotalCol CHAR(1) NOT NULL DEFAULT (('Y'))";
        check_add_column("VisualUnit", "ShowGrandTotalCol", sqlCmdTxt);

        sqlCmdTxt = "ALTER TABLE VisualUnit ADD ShowNullOrEmpty CHAR(1) NOT NULL DEFAULT (('Y'))";
        check_add_column("VisualUnit", "ShowNullOrEmpty", sqlCmdTxt);

        // Stacked Settings
        sqlCmdTxt = "ALTER TABLE VisualUnit ADD ShowStacked CHAR(1) NOT NULL DEFAULT (('N'))";
        check_add_column("VisualUnit", "ShowStacked", sqlCmdTxt);
    }

    /// <summary>
    /// Need to evaluate notification framework tables:
    /// 1. The current New_notification table require pre-determine receipient (push)
    /// 2. The new table NotificationInstance is a more comprehensive approach
    ///    but it has the capability to allow pull model
    /// </summary>
    public static void Initialize_NotificationsSchema()
    {
        // Processed, ObjectId, the issuer and recipient fields and Action are NOT NULL with no
        // default, so inserts must supply them. CreatedOn and ExpiredBy both default to getdate(),
        // so an omitted expiry equals the creation time.
        string sqlCmdTxt = @"SET ANSI_NULLS ON
                                        SET QUOTED_IDENTIFIER ON
                                        SET ANSI_PADDING ON
                                        CREATE TABLE [dbo].[New_Notifications](
	                                        [_key] [bigint] IDENTITY(1,1) NOT NULL,
	                                        [Processed] [bit] NOT NULL,
	                                        [ObjectId] [bigint] NOT NULL,
	                                        [ObjectType] [int] NOT NULL,
	                                        [Action] [int] NOT NULL,
	                                        [IssuerId] [int] NOT NULL,
	                                        [IssuerType] [int] NOT NULL,
	                                        [RecipientId] [int] NOT NULL,
	                                        [RecipientType] [int] NOT NULL,
	                                        [CreatedOn] [datetime] NOT NULL,
	                                        [ExpiredBy] [datetime] NOT NULL,
	                                        [Message] [varchar](350) NULL,
                                            [Subject] [varchar](350) NULL,
	                                        [IncludeInEmail] [char](1) NOT NULL,
                                             EmailAddress nvarchar(max) null
                                        ) ON [PRIMARY]
                                        SET ANSI_PADDING OFF
                                        ALTER TABLE [dbo].[New_Notifications] ADD  CONSTRAINT [DF_New_Notifications_CreatedOn]  DEFAULT (getdate()) FOR [CreatedOn]
                                        ALTER TABLE [dbo].[New_Notifications] ADD  CONSTRAINT [DF_New_Notifications_ExpiredBy]  DEFAULT (getdate()) FOR [ExpiredBy]
                                        ALTER TABLE [dbo].[New_Notifications] ADD  DEFAULT ('N') FOR [IncludeInEmail]
                                        ";
        // The create script is paired with the table name New_Notifications for
        // check_create_table.
        check_create_table("New_Notifications", sqlCmdTxt);


        // DeliveredToUser and ReadByUser are NOT NULL bits with no default, so every insert must
        // set them. Id is int here, unlike the bigint key of New_Notifications.
        sqlCmdTxt = @" SET ANSI_NULLS ON
                            SET QUOTED_IDENTIFIER ON
                            SET ANSI_PADDING ON
                            CREATE TABLE [dbo].[NotificationInstance](
	                            [Id] [int] IDENTITY(1,1) NOT NULL,
	                            [UserId] [int] NOT NULL,
	                            [TargetText] [varchar](256) NOT NULL,
                                [Subject] [varchar](350) NULL,
	                            [DeliveredToUser] [bit] NOT NULL,
	                            [ReadByUser] [bit] NOT NULL,
	                            [CreatedOn] [datetime] NOT NULL,
	                            [TemplateUsed] [int] NULL,
	                            [ExpiredBy] [datetime] NOT NULL,
	                            [IncludeInEmail] [char](1) NOT NULL
                            ) ON [PRIMARY]
                            SET ANSI_PADDING OFF
                            ALTER TABLE [dbo].[NotificationInstance] ADD  CONSTRAINT [DF_NotificationInstance_CreatedOn]  DEFAULT (getdate()) FOR [CreatedOn]
                            ALTER TABLE [dbo].[NotificationInstance] ADD  CONSTRAINT [DF_NotificationInstance_ExpiredBy]  DEFAULT (getdate()) FOR [ExpiredBy]
                            ALTER TABLE [dbo].[NotificationInstance] ADD  DEFAULT ('N') FOR [IncludeInEmail]
                            ";
        check_create_table("NotificationInstance", sqlCmdTxt);


        // char without a length is char(1) in SQL Server, the same width the create script uses
        // for IncludeInEmail.
        sqlCmdTxt = "alter table New_Notifications add IncludeInEmail char NOT NULL DEFAULT ('N')";
        check_add_column("New_Notifications", "IncludeInEmail", sqlCmdTxt);


        // The Subject, IncludeInEmail and EmailAddress statements repeat columns that are already
        // in the create scripts; each is paired with its column name for check_add_column.
        sqlCmdTxt = "alter table New_Notifications add Subject varchar(350) NULL";
        check_add_column("New_Notifications", "Subject", sqlCmdTxt);

        sqlCmdTxt = "alter table NotificationInstance add IncludeInEmail char NOT NULL DEFAULT ('N')";
        check_add_column("NotificationInstance", "IncludeInEmail", sqlCmdTxt);

        sqlCmdTxt = "alter table NotificationInstance add Subject varchar(350) NULL";
        check_add_column("NotificationInstance", "Subject", sqlCmdTxt);

        // This runs after the create step above, so a newly created table also has Message widened
        // from its declared varchar(350).
        var bexist = check_table_exist("New_Notifications");
        if (bexist)
        {
            // The statement runs through Execute every time the table exists, with no column
            // check, and restating NULL keeps Message nullable after the type change.
            sqlCmdTxt = "ALTER TABLE [dbo].[New_Notifications] ALTER COLUMN [Message] [varchar](MAX) NULL";
            Execute(sqlCmdTxt);
        }

        // EmailAddress is nullable and has no default, so existing notification rows get NULL.
        sqlCmdTxt = @"ALTER TABLE [dbo].[New_Notifications]
                                      ADD EmailAddress nvarchar(max) null;";
        check_add_column("New_Notifications", "EmailAddress", sqlCmdTxt);
    }


}
