/*
 * Builds and upgrades the SQL Server tables behind auditing and activity logging, and registers
 * them in the metadata tables. It creates the Audit and Activity tables and the dim_ActivityType
 * lookup, seeds that lookup from the ActivityType enum, and adds metadata rows that expose Audit
 * as a fact table with a drill-through list. Each script is handed to a check_ helper together
 * with the table, column or key value that the helper is given to test. Order matters: the lookup
 * is filled before Activity rows are remapped to its keys, and the old ActivityType column is
 * dropped only after that remap has read it.
 */
namespace ValtaTo.DataLayer
{
    using DataTransferObjects;
    using Microsoft.Data.SqlClient;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public partial class SchemaInitDAL : BaseDAL
    {
        #region Audit Creation
        public static void Initialize_AuditSchema()
        {
            // The Audit table gets an identity Id as its clustered key. Available defaults to 1
            // through a named constraint, and fk_AutoTestRun defaults to -1.
            check_create_table("Audit", @"SET ANSI_NULLS ON
                                            SET QUOTED_IDENTIFIER ON
                                            CREATE TABLE [dbo].[Audit](
	                                            [Id] [int] IDENTITY(1,1) NOT NULL,
	                                            [UserId] [int] NOT NULL,
	                                            [SessionId] [nvarchar](250) NOT NULL,
	                                            [IPaddress] [nvarchar](50) NOT NULL,
	                                            [AuditedOn] [datetime] NOT NULL,
	                                            [AuditType] [nvarchar](50) NOT NULL,
	                                            [Available] [bit] NOT NULL,
	                                            [AuditMessage] [nvarchar](2048) NULL,
                                                [fk_AutoTestRun] [int] NOT NULL DEFAULT((-1))
                                             CONSTRAINT [PK_Audit] PRIMARY KEY CLUSTERED 
                                            (
	                                            [Id] ASC
                                            )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
                                            ) ON [PRIMARY] -- TEXTIMAGE_ON [PRIMARY] commenting this caluse beacuse its failing bootstrap.
                                            ALTER TABLE [dbo].[Audit] ADD  CONSTRAINT [DF_Audit_Available]  DEFAULT ((1)) FOR [Available]");

            // The same column is in the create script above; this separate add covers an Audit
            // table that already exists without it. Because the column is NOT NULL with a default,
            // SQL Server fills every existing row with -1.
            string col_command = "alter table Audit Add [fk_AutoTestRun] [int] NOT NULL DEFAULT((-1))";
            check_add_column("Audit", "fk_AutoTestRun", col_command);

            string insert_command = @"Insert into MetadataTable (TableName, PrimaryKeyName, AliasName, TableType)
                                Values  ('Audit', 'Id', 'aud', 'Fact')";
            // The check is keyed on TableName 'Audit', and the row registers Audit as a Fact table
            // with alias 'aud' and primary key Id.
            check_insert_row_exist("MetaDataTable", "TableName", "Audit", insert_command);
            insert_command = "";

            insert_command = @"Insert into MetaDataDrillThruSet (Id, HLSysType, Name, FactGroupName, FromTableQuery, DrillThruType, DefaultAliasName, isDefault, SortColumns)
                        Values (102, 'DTAudit', 'Audit List', 'Audit', 'Audit', 'Audit', NULL, 1, NULL);";
            // Set 102 is the id that the drill-through column rows below refer to, so the two
            // inserts must keep using the same number.
            check_insert_row_exist("MetaDataDrillThruSet", "Id", "102", insert_command);

            insert_command = @"Insert into MetadataDrillThruSetColumn (MetadataDrillThruSetId, MetadataId, Datatype, FieldName, DisplayOrder, TableName, ColumnName, EmptyColor)
                        Values 
                            (102, 11, NULL, 'AuditKey', 10, NULL, NULL, NULL),
                            (102, 12, NULL, NULL    , 15, NULL, NULL, NULL),
                            (102, 13, NULL, 'Audit Date', 20, NULL, NULL, NULL),
                            (102, 11, 'HLText', 'Audit Text', 25, NULL, '[AuditMessage]', NULL)";
            // The helper is given only the set id 102, not each row, so all four column rows go
            // through one check as a single unit.
            check_insert_row_exist("MetaDataDrillThruSetColumn", "MetaDataDrillThruSetId", "102", insert_command);

            // With IDENTITY(-1, 1), the first key handed out in a fresh table is -1, which is the
            // same value fk_activity defaults to in Activity.
            string create_command = @"SET ANSI_NULLS ON
                        CREATE TABLE [dbo].[dim_ActivityType]
                        	([_key] [int] IDENTITY(-1, 1) NOT NULL PRIMARY KEY,
	                        [FriendlyName] [nvarchar](128),
	                        [ETLMatchValue] [nvarchar](128),
                        	[ETLOutputKey] [int], 
                        	[Available] [bit])";

            check_create_table("dim_ActivityType", create_command);

            create_command = @"INSERT INTO dim_ActivityType (
	                [FriendlyName],
	                [ETLMatchValue], 
	                [Available]) ";
            // Both seed rows go in one statement, and the check looks only for 'Unknown'.
            create_command += " VALUES ('Unknown', 'Unknown', '1' ), ('Reserved', 'Reserved', '1') ";
            check_insert_row_exist("dim_ActivityType", "FriendlyName", "Unknown", create_command);


            // Each enum name is stored with underscores turned into spaces, as both FriendlyName
            // and ETLMatchValue. For example, API_Access becomes 'API Access'. The remap CASE
            // below matches those spaced forms.
            foreach (var item in Enum.GetNames(typeof(ActivityType)))
            {
                create_command = @"INSERT INTO dim_ActivityType (
	                [FriendlyName],
	                [ETLMatchValue], 
	                [Available]) VALUES ( '" + item.Replace('_', ' ') + "', '" + item.Replace('_', ' ') + "', '1' ) ";
                // The check runs per name, using the same spaced text that is inserted.
                check_insert_row_exist("dim_ActivityType", "FriendlyName", item.Replace('_', ' '), create_command);
            }

            // Activity mirrors Audit, but UserId is text here, and the activity kind is held as an
            // int key into dim_ActivityType, defaulting to -1.
            create_command = @"SET ANSI_NULLS ON
                                            SET QUOTED_IDENTIFIER ON
                                            CREATE TABLE [dbo].[Activity](
	                                            [Id] [int] IDENTITY(1,1) NOT NULL,
	                                            [UserId] [nvarchar](50) NOT NULL,
	                                            [SessionId] [nvarchar](250) NOT NULL,
	                                            [IPaddress] [nvarchar](50) NOT NULL,
	                                            [AuditedOn] [datetime] NOT NULL,
	                                            [fk_activity] [int] NOT NULL DEFAULT (-1),
	                                            [Available] [bit] NOT NULL,
	                                            [ActivityMessage] [nvarchar](max) NULL,
                                                [Dur_millis] [int],
                                                [DeploymentVersion] [nvarchar](50),
                                             CONSTRAINT [PK_Activity] PRIMARY KEY CLUSTERED 
                                            (
	                                            [Id] ASC
                                            )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
                                            ) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]
                                            ALTER TABLE [dbo].[Activity] ADD  CONSTRAINT [DF_Activity_Available]  DEFAULT ((1)) FOR [Available]";

            check_create_table("Activity", create_command);

            //Add new column (2024-06-25)
            col_command = @"ALTER TABLE [dbo].[Activity] ADD Dur_millis int ";
            // This and the next two adds bring an Activity table created from an earlier script up
            // to the columns that the create script above already contains.
            check_add_column("Activity", "Dur_millis", col_command);

            //Add new column (2024-10-29)
            col_command = @"ALTER TABLE [dbo].[Activity] ADD DeploymentVersion [nvarchar](50) ";
            check_add_column("Activity", "DeploymentVersion", col_command);

            col_command = @"Alter table [dbo].[Activity] ADD fk_activity int not null default -1";
            // NOT NULL with default -1 gives every row that already exists the value -1 when the
            // column is added.
            check_add_column("Activity", "fk_activity", col_command);

            // The old text column ActivityType is only present on tables created before
            // fk_activity existed, so the remap runs only for those tables.
            bool res = check_column_exist("Activity", "ActivityType");
            if (res) // Update the FK based on old ActivityType
            {
                // Each old enum text is turned into a lookup key by matching ETLMatchValue. For
                // example, 'PACS_Order_launch' finds the row whose ETLMatchValue is 'PACS Order
                // launch'. Any text not listed keeps its current fk_activity, which is -1 after
                // the add above.
                col_command = @"Update Activity set fk_activity =
                    Case
                    	when ActivityType = 'Unknown' Then (Select _Key from dim_activityType where ETLmatchValue = 'Unknown')
                    	When ActivityType = 'None' Then (Select _Key from dim_activityType where ETLmatchValue = 'None')
                    	When ActivityType = 'AppearedOnList' Then (Select _Key from dim_activityType where ETLmatchValue = 'AppearedOnList')
                    	When ActivityType = 'DetailedView' Then (Select _Key from dim_activityType where ETLmatchValue = 'DetailedView')
                    	when ActivityType = 'API_Access' Then (Select _Key from dim_activityType where ETLmatchValue = 'API Access')
                    	When ActivityType = 'API_Access_Minimal' Then (Select _Key from dim_activityType where ETLmatchValue = 'API Access Minimal')
                    	When ActivityType = 'Auto_Refresh_ReportView' Then (Select _Key from dim_activityType where ETLmatchValue = 'Auto Refresh ReportView')
                    	When ActivityType = 'PACS_Order_launch' Then (Select _Key from dim_activityType where ETLmatchValue = 'PACS Order launch')
                    	when ActivityType = 'PACS_Order_close' Then (Select _Key from dim_activityType where ETLmatchValue = 'PACS Order close')
                    	When ActivityType = 'PACS_Viewer_shutdown' Then (Select _Key from dim_activityType where ETLmatchValue = 'PACS Viewer shutdown')
                    	When ActivityType = 'PACS_MISC' Then (Select _Key from dim_activityType where ETLmatchValue = 'PACS MISC')
                    	When ActivityType = 'ClientData' Then (Select _Key from dim_activityType where ETLmatchValue = 'ClientData')
                    	when ActivityType = 'Auto_Refresh_DrillThruView' Then (Select _Key from dim_activityType where ETLmatchValue = 'Auto Refresh DrillThruView')
                    	Else fk_activity
                    End";
                Execute(col_command, null, 0);
            }
            //Delete old column (2024-11-07)
            col_command = @"Alter table Activity Drop Column ActivityType";
            // The drop has to come after the remap, because the UPDATE reads ActivityType.
            check_Delete_column("Activity", "ActivityType", col_command);


            //Change metadata for ActivityType
            string updateSql = @"Update metadatafield set FactTableJoinKey = 'fk_activity' where FactTableJoinKey = 'ActivityType'";
            // Metadata fields that joined the fact table on the dropped ActivityType column are
            // repointed to fk_activity, so joins name a column that still exists.
            check_update_row_exist("metadatafield", "FactTableJoinKey", "ActivityType", updateSql);

            updateSql = @"update MetaDataPaletteConfiguration set FieldName = 'Activity Timestamp' where FieldName = 'Activity Audited On'";
            // This only renames the palette field label and changes no table data.
            check_update_row_exist("MetaDataPaletteConfiguration", "FieldName", "Activity Audited On", updateSql);
        }
        #endregion // Audit Creation
    }
}
