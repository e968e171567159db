/*
 * Creates or extends SQL Server tables for users, site locations, business parameters, rubrics,
 * targets, snapshots and contact forms, plus a user-to-location view, and records several of them
 * in the metadata tables. Each static method builds T-SQL as string text and passes it, with the
 * table, column or row value it concerns, to helpers such as check_add_column, check_create_table
 * and check_insert_row_exist. The methods share no fields; the database is their only shared
 * state. Initialize_UsersSchema ends by calling Populate_UserMetadata, and
 * Initialize_LocationSchema ends by calling Populate_LocationMetaData, so each metadata step runs
 * after the schema it describes.
 */
using System;
using System.Linq;
using ValtaTo.DataTransferObjects;

namespace ValtaTo.DataLayer
{
    public partial class SchemaInitDAL : BaseDAL
    {

        /// <summary>
        /// Builds the Users schema in a fixed order. CreateUserTable runs first because every ALTER
        /// script below targets dbo.Users. Then each new column gets its own script, and the view
        /// and metadata rows come last. The one local variable holds each script in turn.
        /// </summary>
        public static void Initialize_UsersSchema()
        {

            CreateUserTable();

            // DisplayName is a computed column, so it is not stored by inserts. Under SQL Server's
            // default CONCAT_NULL_YIELDS_NULL setting, a NULL FirstName or LastName makes the
            // whole DisplayName NULL. For example, 'Ann' and NULL give NULL, not 'Ann '.
            string scriptDisplayName = @"BEGIN TRANSACTION
                            ALTER TABLE dbo.Users ADD DisplayName AS [FirstName]+' '+[LastName]
                            ALTER TABLE dbo.Users SET (LOCK_ESCALATION = TABLE)
                            COMMIT";

            check_add_column("Users", "DisplayName", scriptDisplayName);
            // This one script adds two columns, ExternalUserId and ExternalUserEmail, but only
            // ExternalUserId is passed to check_add_column. ExternalUserEmail therefore rides on
            // that column's check.
            scriptDisplayName = @"BEGIN TRANSACTION
                            ALTER TABLE dbo.Users ADD ExternalUserId VARCHAR(48), ExternalUserEmail VARCHAR(48)
                            ALTER TABLE dbo.Users SET (LOCK_ESCALATION = TABLE)
                            COMMIT";

            check_add_column("Users", "ExternalUserId", scriptDisplayName);

            scriptDisplayName = @"BEGIN TRANSACTION
                            ALTER TABLE dbo.Users ADD dur_lastsignin_to_today int  null
                            ALTER TABLE dbo.Users SET (LOCK_ESCALATION = TABLE)
                            COMMIT";

            check_add_column("Users", "dur_lastsignin_to_today", scriptDisplayName);
            // Because the column is NOT NULL with DEFAULT(0), SQL Server fills existing user rows
            // with 0 when it is added. DisplayMode below works the same way with 1.
            scriptDisplayName = @"BEGIN TRANSACTION
                            ALTER TABLE dbo.Users ADD ForceUserToChangePassword bit not null DEFAULT(0)
                            ALTER TABLE dbo.Users SET (LOCK_ESCALATION = TABLE)
                            COMMIT";

            check_add_column("Users", "ForceUserToChangePassword", scriptDisplayName);

            scriptDisplayName = @"BEGIN TRANSACTION
                            ALTER TABLE dbo.Users ADD DisplayMode int not null DEFAULT(1)
                            ALTER TABLE dbo.Users SET (LOCK_ESCALATION = TABLE)
                            COMMIT";
            check_add_column("Users", "DisplayMode", scriptDisplayName);
            scriptDisplayName = @"BEGIN TRANSACTION
                            ALTER TABLE dbo.Users ADD secId varchar(1048)
                            ALTER TABLE dbo.Users SET (LOCK_ESCALATION = TABLE)
                            COMMIT";
            check_add_column("Users", "secId", scriptDisplayName);
            scriptDisplayName = @"BEGIN TRANSACTION
                            ALTER TABLE dbo.Users ADD samAccountName varchar(1048)
                            ALTER TABLE dbo.Users SET (LOCK_ESCALATION = TABLE)
                            COMMIT";
            check_add_column("Users", "samAccountName", scriptDisplayName);



            // The view maps each UserAttributes row whose MetaDataId equals the AppSettings value
            // named 'LocationMetadata' to a user/location pair. The scalar subquery fails at query
            // time if more than one AppSettings row has that name. If there is none, the
            // comparison is with NULL and the view returns no rows.
            scriptDisplayName = @"Create View [dbo].[vwUserLocation] as 
                           select ROW_NUMBER() OVER( ORDER BY UserId ) AS Id, UserId as fk_userId,KeyValue as fk_locationId from UserAttributes 
                            where MetaDataId=(select Value from AppSettings where Name ='LocationMetadata');";

            check_drop_create_view("vwUserLocation", scriptDisplayName);
            // This runs after the view is created because it registers vwUserLocation and its
            // relations in the metadata tables.
            Populate_UserMetadata();

        }
        /// <summary>
        /// Creates dim_SiteCode only when check_table_exist reports it absent, runs the full script
        /// directly through BaseDAL.Execute, and then adds the nexgen columns through the column
        /// check. Location metadata is registered at the end.
        /// </summary>
        public static void Initialize_LocationSchema()

        {
            bool exists = check_table_exist("dim_SiteCode");
            string script0;
            if (!exists)
            {
                // The NOT NULL columns available, val_hours_from_UTC, val_hours_from_Pacific and
                // IsCerner all get defaults below. That is why the seed INSERT can name only
                // FriendlyName and Available. On the freshly created table, IDENTITY(1,1) gives
                // the 'Default' row Id 1.
                script0 = @"
                    CREATE TABLE [dbo].[dim_SiteCode](
	                [Id] [int] IDENTITY(1,1) NOT NULL,
	                [Code] [nvarchar](10) NULL,
	                [FriendlyName] [nvarchar](50) NULL,
	                [SiteZipCode] [nvarchar](12) NULL,
	                [ToAddress] [nvarchar](50) NULL,
	                [ToLabel] [nvarchar](50) NULL,
	                [FromAddress] [nvarchar](50) NULL,
	                [FromLabel] [nvarchar](50) NULL,
	                [GatewayIPAddress] [nvarchar](25) NULL,
	                [SharedGateway] [bit] NULL,
	                [Port_DICOMSCP] [int] NULL,
	                [Port_HL7ORMORU] [int] NULL,
	                [Port_HL7ADT] [int] NULL,
	                [SiteMainPhone] [nvarchar](15) NULL,
	                [SiteITContact] [nvarchar](50) NULL,
	                [SiteAccountingContact] [nvarchar](50) NULL,
	                [SiteBusinessContact] [nvarchar](50) NULL,
	                [SiteClinicalHead] [nvarchar](50) NULL,
	                [SiteChiefTechnologist] [nvarchar](50) NULL,
	                [Test_ToAddress] [nvarchar](50) NULL,
	                [HL7Version] [varchar](5) NULL,
	                [CodeSeparator] [char](1) NULL,
	                [VistaSitePrefix] [nvarchar](5) NULL,
	                [VistaParentSitePrefix] [nvarchar](5) NULL,
	                [FacilityDesignator] [nvarchar](8) NULL,
	                [VisnNumber] [tinyint] NULL,
	                [available] [bit] NOT NULL,
	                [CaseTypes] [varchar](2048) NULL,
	                [TZCode] [varchar](64) NULL,
	                [FY14Complx] [varchar](4) NULL,
	                [RuralUrban] [varchar](4) NULL,
	                [FacilityCodeBilling] [varchar](8) NULL,
	                [VisnNumberString] [varchar](4) NULL,
	                [tz_code_formal] [varchar](256) NULL,
	                [val_hours_from_UTC] [smallint] NOT NULL,
	                [val_hours_from_Pacific] [smallint] NOT NULL,
	                [_Key]  AS ([Id]),
	                [WhenCerner] [date] NULL,
	                [IsCerner] [bit] NOT NULL,
	                [CernerSitePrefix] [nvarchar](5) NULL
                    ) ON [PRIMARY]
                    ALTER TABLE [dbo].[dim_SiteCode] ADD  CONSTRAINT [DF_dim_SiteCode_available]  DEFAULT ((1)) FOR [available]
                    ALTER TABLE [dbo].[dim_SiteCode] ADD  CONSTRAINT [DF_dim_SiteCode_va_hours_from_UTC]  DEFAULT ((0)) FOR [val_hours_from_UTC] 
                    ALTER TABLE [dbo].[dim_SiteCode] ADD  CONSTRAINT [DF_dim_SiteCode_val_hours_from_Pacific]  DEFAULT ((0)) FOR [val_hours_from_Pacific]
                    ALTER TABLE [dbo].[dim_SiteCode] ADD  CONSTRAINT [DF_dim_SiteCode_IsCerner]  DEFAULT ((0)) FOR [IsCerner]

                    CREATE NONCLUSTERED INDEX ix_friendlyname
                    ON dbo.dim_SiteCode
                    (_key ASC, FriendlyName ASC, Available ASC)
                      WITH
                    (PAD_INDEX=OFF, STATISTICS_NORECOMPUTE=OFF, SORT_IN_TEMPDB=OFF, DROP_EXISTING=OFF, ONLINE=OFF, ALLOW_ROW_LOCKS=ON, ALLOW_PAGE_LOCKS=ON)
                    ON [PRIMARY];
                    INSERT INTO [dbo].[dim_SiteCode]([FriendlyName],[Available])
                    VALUES ('Default',	1)";
                BaseDAL.Execute(script0);
            }
            // These two bit columns are added outside the create block, so they reach a
            // dim_SiteCode table whether it was just created or already existed. NOT NULL with
            // default 0 fills the existing site rows with 0.
            string script = @"ALTER TABLE [dbo].[dim_SiteCode]
                                      ADD nexgen_stat bit  NOT NULL default 0;";

            check_add_column("dim_SiteCode", "nexgen_stat", script);
            script = @"ALTER TABLE [dbo].[dim_SiteCode]
                                      ADD nexgen_routine bit  NOT NULL default 0;";

            check_add_column("dim_SiteCode", "nexgen_routine", script);

            Populate_LocationMetaData();

        }

        /// <summary>
        /// Registers dim_SiteCode in MetaDataField and MetadataTable, each guarded by a TableName
        /// lookup. It then builds a palette configuration and stores it through MetaDataDAL. The
        /// palette id 110 matches the FieldKey '110' inserted here.
        /// </summary>
        public static void Populate_LocationMetaData()
        { 

            // The alias LC, the group 'Patient' and the join key '_key' tie this field to the
            // computed _Key column of dim_SiteCode.
            string scriptMetaDataField = @"INSERT INTO [dbo].[MetaDataField]
                    ([FieldKey],[ColumnName],[TableName],[AliasName],[SqlFilter],[FactTableName],[FactTableJoinKey],[FactGroupName],[DrillThruDefault],[DrillThruType],[DimensionTableJoinKey],[Get_filterfromFact],[Fact_Filter])
                VALUES('110',  'FriendlyName', 'dim_SiteCode', NULL,NULL,Null,Null,'Patient','N','Patient','_key',NULL,NULL)";

            check_insert_row_exist("MetaDataField", "TableName", "dim_SiteCode", scriptMetaDataField);


            scriptMetaDataField = @"Insert into MetadataTable (TableName, PrimaryKeyName, AliasName, TableType)
                            Values  ('dim_SiteCode', 'Id', 'LC', 'Dimension')";

            check_insert_row_exist("MetaDataTable", "TableName", "dim_SiteCode", scriptMetaDataField);

           
            DataTransferObjects.DTO_MetaDataPaletteConfiguration mdpConfig = new DataTransferObjects.DTO_MetaDataPaletteConfiguration();
            // The positional arguments follow the parameter order of
            // load_MetaDataPaletteConfiguration. The returned object replaces the one constructed
            // just above before it is used.
            mdpConfig = MetaDataDAL.load_MetaDataPaletteConfiguration(110, "System", "Location", "DOES THIS WORK?", "HLList", true, "Y",
                null, 999, 0,
                    "Y", "Y", "N", 0, 0, null, "N", "N"); ;
            MetaDataDAL.create_metadataEntry(mdpConfig);

    }
    /// <summary>
    /// Records Users and vwUserLocation as dimension tables, then adds two relation rows. These
    /// link the view to Users through fk_UserId and to dim_SiteCode through fk_locationId. The
    /// PrimaryKeyName 'Id' for the view refers to its ROW_NUMBER column.
    /// </summary>
    public static void Populate_UserMetadata()
    {
            string scriptMetaDataField = @"Insert into MetadataTable (TableName, PrimaryKeyName, AliasName, TableType)
                                Values  ('Users', 'Id', 'usr', 'Dimension')";

            check_insert_row_exist("MetaDataTable", "TableName", "Users", scriptMetaDataField);

            scriptMetaDataField = @"Insert into MetadataTable (TableName, PrimaryKeyName, AliasName, TableType)
                                Values  ('vwUserLocation', 'Id', 'vwul', 'Dimension')";

            check_insert_row_exist("MetaDataTable", "TableName", "vwUserLocation", scriptMetaDataField);

            scriptMetaDataField = @"INSERT INTO [dbo].MetadataTableRelation([TableName],[FK_Name],[RelatedTableName])
      values('vwUserLocation','fk_UserId','Users')";
            check_insert_row_exist("MetadataTableRelation", "TableName", "vwUserLocation", scriptMetaDataField);

            scriptMetaDataField = @"INSERT INTO [dbo].MetadataTableRelation([TableName],[FK_Name],[RelatedTableName])
      values('vwUserLocation','fk_locationId','dim_SiteCode')";
            // Both relation rows carry TableName 'vwUserLocation'. So this check keys on FK_Name
            // with the value fk_locationId, which only this second row has, instead of on
            // TableName, which the first row already matches.
            check_insert_row_exist("MetadataTableRelation", "FK_Name", "fk_locationId", scriptMetaDataField);

        }

    /// <summary>
    /// Sets up the business-parameter tables and two lookup tables with seed rows. It then stores
    /// two palette entries and inserts the MetaDataField and MetaDataTable rows that describe the
    /// computed facts. The palette ids 1 and 2 match FieldKey 1 and 2 in the field insert.
    /// </summary>
    public static void Initialize_BPSchema()
        {
          

            // The create script already includes IsSecured and ScopeName. The separate add-column
            // steps below are for a BusinessParameters table that exists without them. The SET
            // options at the top apply to the session that runs the create.
            string tableScript = @"SET ANSI_NULLS ON
                                            SET QUOTED_IDENTIFIER ON
                                            SET ANSI_PADDING ON
                                            CREATE TABLE [dbo].[BusinessParameters](
	                                            [Id] [bigint] IDENTITY(1,1) NOT NULL,
	                                            [Guid] [nvarchar](50) NOT NULL,
	                                            [SourceId] [int] NOT NULL,
	                                            [Scope] [int] NOT NULL,
	                                            [Name] [nvarchar](50) NOT NULL,
	                                            [Description] [nvarchar](128) NULL,
	                                            [CreatedBy] [int] NOT NULL,
	                                            [CreatedOn] [datetime] NOT NULL,
	                                            [LastUpdatedOn] [datetime] NOT NULL,
	                                            [Available] [char](1) NOT NULL,
	                                            [ForDepartmentId] [int] NULL,
	                                            [ForUserId] [int] NULL,
	                                            [DataType] [varchar](20) NOT NULL,
	                                            [DataTypeLength] [int] NOT NULL,
	                                            [BPValue] [nvarchar](50) NULL,
	                                            [ValidUntil] [datetime] NULL,
                                                [ScopeName] [nvarchar](24) NOT NULL default 'Company Wide',
                                                IsSecured bit  NOT NULL default 0,
                                            ) ON [PRIMARY] ";

            check_create_table("BusinessParameters", tableScript);




            // Adding a NOT NULL column with a default fills every existing row. For example,
            // existing parameters get IsSecured 0 and ScopeName 'Company Wide'.
            string scriptAlterTable = @"ALTER TABLE [dbo].[BusinessParameters]
                                      ADD IsSecured bit  NOT NULL default 0;";

            check_add_column("BusinessParameters", "IsSecured", scriptAlterTable);

            scriptAlterTable = @"ALTER TABLE [dbo].[BusinessParameters]
                                      ADD ScopeName  nvarchar(24)  NOT NULL default 'Company Wide';";

            check_add_column("BusinessParameters", "ScopeName", scriptAlterTable);


            // The seed INSERT is part of the same script as CREATE TABLE, so the six source rows
            // are written together with the table. On a new table, IDENTITY(1,1) numbers them 1
            // through 6 in the order listed.
            tableScript = @"SET ANSI_NULLS ON
                                SET QUOTED_IDENTIFIER ON
                                CREATE TABLE [dbo].[dim_BPSource](
	                                [Id] [int] IDENTITY(1,1) NOT NULL,
	                                [FriendlyName] [nvarchar](50) NULL,
	                                [StandardCode] [nvarchar](10) NULL,
	                                [ETLMatchValue] [nvarchar](50) NULL,
	                                [ETLOutputKey] [int] NULL,
	                                [Available] [bit] NULL
                                ) ON [PRIMARY]

                                Insert into dim_BPSource (FriendlyName, Available)
                                Values  ('Customer Specific',  1),
	                                   ('Foundations Community',  1),
	                                   ('ACC',  1),
	                                   ('ACR',  1),
	                                   ('CMS',  1),
	                                   ('Add more', 1)
                                ";
            check_create_table("dim_BPSource", tableScript);

            // IDENTITY(-1,1) starts the key at -1, so the four seed rows get _key -1, 0, 1 and 2.
            // These match the ETLOutputKey values given for Unknown, Reserved, Cardiology and
            // Radiology. Unknown and Reserved are marked Available 0.
            tableScript = @" CREATE TABLE [dbo].[dim_department](
	                                [_key] [int] IDENTITY(-1,1) NOT NULL,
	                                [FriendlyName] [nvarchar](128) NULL,
	                                [ETLMatchValue] [nvarchar](128) NULL,
	                                [ETLOutputKey] [int] NULL,
	                                [Available] [bit] NULL
                                ) ON [PRIMARY]

                                Insert into dim_Department (FriendlyName, ETLMatchValue, ETLOutputKey, Available)
                                Values ('Unknown', 'Unknown', -1, 0),
	                                   ('Reserved', 'Reserved', 0, 0),
	                                   ('Cardiology', 'Cardiology', 1, 1),
	                                   ('Radiology', 'Radiology', 2, 1) ";
            check_create_table("dim_department", tableScript);



            DataTransferObjects.DTO_MetaDataPaletteConfiguration mdpConfig = new DataTransferObjects.DTO_MetaDataPaletteConfiguration();
            // The positional arguments follow the parameter order of
            // load_MetaDataPaletteConfiguration. The fact name passed here, BPCOmputed, is written
            // differently from the BPComputed table named in the inserts below.
            mdpConfig = MetaDataDAL.load_MetaDataPaletteConfiguration(1, "Business Parameters", "Business Parameter", "Reference values, budgets, target an such", "HLBusinessParameter", true, "N",
                "BPCOmputed", 900, 1, "N", "N", "N", 0, 0, null, "Y", "Y");
            MetaDataDAL.create_metadataEntry(mdpConfig);

            mdpConfig = MetaDataDAL.load_MetaDataPaletteConfiguration(2, "Business Parameters", "Summary Report Value", "Use the first measure of another summary report", "HLSingleValueReport", true, "N",
                "SVRComputed", 900, 1, "N", "N", "N", 0, 0, null, "Y", "Y");
            MetaDataDAL.create_metadataEntry(mdpConfig);

            tableScript = "";
            // One INSERT ... SELECT UNION ALL writes both field rows, FieldKey 1 and 2, in a
            // single statement. The guard below checks only FieldKey 1, so the pair is added or
            // skipped as a unit.
            tableScript = @"INSERT INTO [dbo].[MetaDataField](
                             [FieldKey], [ColumnName], [TableName], [AliasName], [SqlFilter], [FactTableName], [FactTableJoinKey], [DrillThruDefault], [FactGroupName], [DrillThruType], [DimensionTableJoinKey], [Get_filterfromFact], [Fact_Filter])
                      SELECT 1, N'Business Parameter', N'BPComputed', N'BP', NULL,  N'BPComputed', NULL, N'N', N'IGNORE', NULL, NULL, NULL, NULL UNION ALL
                      SELECT 2, N'HLSingleValueReport', N'SingleValueReport', N'SVU', NULL, N'BPComputed', NULL, N'N', N'IGNORE', NULL, NULL, NULL, NULL";

            check_insert_row_exist("MetaDataField", "FieldKey", "1", tableScript);

            // All three fact rows go in together. The guard looks only for TableName 'BPComputed',
            // so the presence of that row decides for SingleValueReport and computed as well.
            tableScript = @"INSERT INTO[dbo].[MetaDataTable]( [TableName], [PrimaryKeyName], [AliasName], [TableType])
            VALUES( 'BPComputed', 'ignore', 'BP', 'Fact' ),
                  ('SingleValueReport','ignore', 'SVU', 'Fact'),
                  ('computed',	'ignore',	'XC',	'Fact')";
            check_insert_row_exist("MetaDataTable", "TableName", "BPComputed", tableScript); 

        }
    /// <summary>
    /// Creates the Rubric table, forces AggregateFunction to NOT NULL on every run, and then adds
    /// the later columns through the column check. A Rubric table built by the create script
    /// already has LastNotifiedOn, EmailNotify and TargetId.
    /// </summary>
    public static void Initialize_RubricSchema()
    {
            string scriptDirector = null;

            // CreatedOn and LastUpdatedOn are NOT NULL, and the constraints at the end default
            // both to getdate(). Inserts may therefore leave them out.
            string tableScript = @"SET ANSI_NULLS ON
                            SET QUOTED_IDENTIFIER ON
                            CREATE TABLE [dbo].[Rubric](
	                            [Id] [int] IDENTITY(1,1) NOT NULL,
	                            [Name] [nvarchar](50) NULL,
	                            [UserId] [int] NOT NULL,
	                            [MetaDataId] [int] NULL,
	                            [DataType] [nvarchar](20) NULL,
	                            [AggregateFunction] [nvarchar](24) NULL,
	                            [CreatedOn] [datetime] NOT NULL,
	                            [LastUpdatedOn] [datetime] NOT NULL,
	                            [NotifyRangeChange] [bit] NULL,
                                [EmailNotify] [bit] NOT NULL DEFAULT 0,
                                [LastNotifiedOn] [datetime] NULL,
                                [TargetId] [int] not NULL Default -1,
                             CONSTRAINT [PK_Rubric] PRIMARY KEY CLUSTERED 
                            (
	                            [Id] ASC
                            )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
                            ) ON [PRIMARY]
                            ALTER TABLE [dbo].[Rubric] ADD  CONSTRAINT [DF_Rubric_CreatedOn]  DEFAULT (getdate()) FOR [CreatedOn]
                            ALTER TABLE [dbo].[Rubric] ADD  CONSTRAINT [DF_Rubric_LastUpdatedOn]  DEFAULT (getdate()) FOR [LastUpdatedOn]
                            ";

            check_create_table("Rubric", tableScript);
            // This ALTER runs unconditionally through runsql, not through a check helper. SQL
            // Server rejects it while any Rubric row holds NULL in AggregateFunction.
            scriptDirector = "alter table Rubric ALTER COLUMN AggregateFunction nvarchar(24) NOT NULL";
            runsql(scriptDirector);

            tableScript = @"ALTER TABLE [dbo].[Rubric]
                                      ADD  LastNotifiedOn datetime NULL;";

            check_add_column("Rubric", "LastNotifiedOn", tableScript);

            tableScript = @"ALTER TABLE [dbo].[Rubric]
                                        ADD EmailNotify bit NOT NULL DEFAULT 0;";

            check_add_column("Rubric", "EmailNotify", tableScript);

            // A TargetId of -1 is the value that rows receive when none is given, including
            // existing rows at the moment the column is added.
            tableScript = @"ALTER TABLE [dbo].[Rubric]
                                        ADD TargetId int NOT NULL DEFAULT -1;";

            check_add_column("Rubric", "TargetId", tableScript);
        }
    /// <summary>
    /// Creates the Target table, then adds TargetInputType through the column check for a Target
    /// table that exists without it. The create script already includes that column.
    /// </summary>
    public static void Initialize_TargetsSchema()
    {
            // The constraints at the end default CreatedOn and LastUpdatedOn to getdate(), so both
            // NOT NULL dates may be omitted on insert.
            string tableScript = @"SET ANSI_NULLS ON
                            SET QUOTED_IDENTIFIER ON
                            CREATE TABLE [dbo].[Target](
	                            [Id] [int] IDENTITY(1,1) NOT NULL,
	                            [TargetType] [int] NOT NULL,
	                            [TargetValue] [float] NOT NULL,
	                            [CreatedOn] [datetime] NOT NULL,
	                            [LastUpdatedOn] [datetime] NOT NULL,
                                [TargetInputType] [int] NOT NULL DEFAULT (0)
                             CONSTRAINT [PK_Target] PRIMARY KEY CLUSTERED 
                            (
	                            [Id] ASC
                            )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
                            ) ON [PRIMARY]
                            ALTER TABLE [dbo].[Target] ADD  CONSTRAINT [DF_Target_CreatedOn]  DEFAULT (getdate()) FOR [CreatedOn]
                            ALTER TABLE [dbo].[Target] ADD  CONSTRAINT [DF_Target_LastUpdatedOn]  DEFAULT (getdate()) FOR [LastUpdatedOn]";

            check_create_table("Target", tableScript);

            check_add_column("Target", "TargetInputType", " alter table Target add TargetInputType int NOT NULL DEFAULT (0) ");
        }
    /// <summary>
    /// Creates the Snapshots and SnapshotNotes tables. These scripts are regular strings with \r\n
    /// and \t escapes rather than verbatim strings, so the line breaks are written out explicitly.
    /// </summary>
    public static void Initialize_SnapshotSchema()
    {
            // ANSI_PADDING is ON when the table is created, so its varchar column keeps that
            // padding behaviour. It is set back OFF before the constraint is added. SnapshotGuid
            // defaults to newid(), which SQL Server converts to its 36-character text form in the
            // varchar(256) column.
            string tableScript = " SET ANSI_NULLS ON\r\n                            SET QUOTED_IDENTIFIER ON\r\n                            SET ANSI_PADDING ON\r\n                            CREATE TABLE [dbo].[Snapshots](\r\n\t                            [Id] [int] IDENTITY(1,1) NOT NULL,\r\n\t                            [VisualUnitId] [int] NOT NULL,\r\n\t                            [UserId] [int] NOT NULL,\r\n\t                            [Deleted] [char](1) NOT NULL,\r\n\t                            [CreatedOn] [datetime] NOT NULL,\r\n\t                            [LastUpdatedOn] [datetime] NOT NULL,\r\n\t                            [SnapshotGuid] [varchar](256) NOT NULL,\r\n                             CONSTRAINT [PK_Snapshots] PRIMARY KEY CLUSTERED \r\n                            (\r\n\t                            [Id] ASC\r\n                            )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]\r\n                            ) ON [PRIMARY]\r\n                            SET ANSI_PADDING OFF\r\n                            ALTER TABLE [dbo].[Snapshots] ADD  CONSTRAINT [DF_Snapshots_SnapshotGuid_]  DEFAULT (newid()) FOR [SnapshotGuid]\r\n                            ";

            check_create_table("Snapshots", tableScript);

            // Note uses the legacy text type, which is why the table declares TEXTIMAGE_ON
            // [PRIMARY]. NoteGuid gets a newid() default in the same way as SnapshotGuid.
            tableScript = "SET ANSI_NULLS ON\r\n                    SET QUOTED_IDENTIFIER ON\r\n                    SET ANSI_PADDING ON\r\n                    CREATE TABLE [dbo].[SnapshotNotes](\r\n\t                    [Id] [int] IDENTITY(1,1) NOT NULL,\r\n\t                    [SnapshotId] [int] NOT NULL,\r\n\t                    [UserId] [int] NOT NULL,\r\n\t                    [Note] [text] NOT NULL,\r\n\t                    [Deleted] [char](1) NOT NULL,\r\n\t                    [CreatedOn] [datetime] NOT NULL,\r\n\t                    [LastUpdatedOn] [datetime] NOT NULL,\r\n\t                    [NoteGuid] [varchar](256) NOT NULL,\r\n                     CONSTRAINT [PK_SnapshotNotes] PRIMARY KEY CLUSTERED \r\n                    (\r\n\t                    [Id] ASC\r\n                    )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]\r\n                    ) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]\r\n                    SET ANSI_PADDING OFF\r\n                    ALTER TABLE [dbo].[SnapshotNotes] ADD  CONSTRAINT [DF_SnapshotNotes_NoteGuid__]  DEFAULT (newid()) FOR [NoteGuid]\r\n                    ";

            check_create_table("SnapshotNotes", tableScript);
        }

    /// <summary>
    /// Creates the ContactRequest and ContactSupport tables. They have nearly the same columns but
    /// differ in how Id is assigned and in whether Organization may be NULL.
    /// </summary>
    public static void Initialize_SchemaContactSupport()
    {
            // Id here has no IDENTITY, so every insert must supply its own unique Id. Organization
            // is NOT NULL.
            string tableScript = @"SET ANSI_NULLS ON
                                            SET QUOTED_IDENTIFIER ON
                                            CREATE TABLE [dbo].[ContactRequest](
	                                            [Id] [int] NOT NULL,
	                                            [RequestOn] [datetime] NOT NULL,
	                                            [FullName] [nvarchar](100) NOT NULL,
	                                            [EmailAddress] [nvarchar](100) NOT NULL,
	                                            [PhoneNumber] [nvarchar](50) NULL,
	                                            [Organization] [nvarchar](50) NOT NULL,
	                                            [Message] [ntext] NOT NULL,
                                             CONSTRAINT [PK_ContactRequest] PRIMARY KEY CLUSTERED 
                                            (
	                                            [Id] ASC
                                            )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
                                            ) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY] ";

            check_create_table("ContactRequest", tableScript);


            // Unlike ContactRequest, Id here is IDENTITY(1,1) and is generated by the server, and
            // Organization may be NULL. CreatedOn has no default, so inserts must supply it.
            tableScript = @" CREATE TABLE [dbo].[ContactSupport](
	                                            [Id] [int] IDENTITY(1,1) NOT NULL,
	                                            [CreatedOn] [datetime] NOT NULL,
	                                            [FullName] [nvarchar](100) NOT NULL,
	                                            [EmailAddress] [nvarchar](100) NOT NULL,
	                                            [PhoneNumber] [nvarchar](50) NULL,
	                                            [Organization] [nvarchar](50) NULL,
	                                            [Message] [ntext] NOT NULL,
                                             CONSTRAINT [PK_ContactSupport] PRIMARY KEY CLUSTERED 
                                            (
	                                            [Id] ASC
                                            )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
                                            ) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY] ";

            check_create_table("ContactSupport", tableScript);
       
        }
    }

}
