/*
 * Builds and migrates the SQL Server schema behind invites, OpenID SSO settings, token logging and
 * the metadata palette by sending T-SQL strings to helpers such as check_create_table,
 * check_add_column, runsql and BaseDAL.Execute. Many steps first test whether a table, column,
 * synonym or constraint is present, either directly or by passing its name to a check_ helper
 * along with the SQL, so a database that already has part of the schema is extended rather than
 * rebuilt. Initialize_MetaDataAndSupportingTablesSchema creates the metadata tables, and
 * Initialize_MetaDataSchema then migrates them in a fixed order. In that order
 * UpdateMetadataTables runs before UpdateAvailableToBit, so the palette's Available column may
 * still be char when the first reads it. Initialize_TokenVendorSchema creates TokenLog and inserts
 * rows into the metadata tables, so those tables need to exist before it runs.
 */
using ValtaTo.DataTransferObjects;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ValtaTo.DataLayer
{
    public partial class SchemaInitDAL: BaseDAL
    {
        
        /// <summary>
        /// Creates the Invite table, keyed by an identity Id. Status defaults to 'Invited', and
        /// CreatedOn and LastUpdatedOn default to getdate(), so an insert that supplies only
        /// UserId, EmailAddress, EmailGuid, FirstName and LastName still fills every NOT NULL
        /// column. The three named default constraints are added by ALTER statements after the
        /// CREATE, in the same script.
        /// </summary>
        public static void CreateInviteTable()
        {
            check_create_table(
                "Invite"
                , @"SET ANSI_NULLS ON
                                            SET QUOTED_IDENTIFIER ON
                                            SET ANSI_PADDING ON
                                            CREATE TABLE [dbo].[Invite](
	                                            [Id] [int] IDENTITY(1,1) NOT NULL,
	                                            [UserId] [int] NOT NULL,
	                                            [EmailAddress] [nvarchar](100) NOT NULL,
	                                            [EmailGuid] [uniqueidentifier] NOT NULL,
	                                            [FirstName] [nvarchar](50) NOT NULL,
	                                            [LastName] [nvarchar](50) NOT NULL,
	                                            [Status] [varchar](15) NOT NULL,
	                                            [CreatedOn] [datetime] NOT NULL,
	                                            [LastUpdatedOn] [datetime] NOT NULL,
                                             CONSTRAINT [PK_Invite] PRIMARY KEY CLUSTERED 
                                            (
	                                            [Id] ASC
                                            )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
                                            ) ON [PRIMARY]

                                            SET ANSI_PADDING OFF
                                            ALTER TABLE [dbo].[Invite] ADD  CONSTRAINT [DF_Invite_Status]  DEFAULT ('Invited') FOR [Status]
                                            ALTER TABLE [dbo].[Invite] ADD  CONSTRAINT [DF_Invite_CreatedOn]  DEFAULT (getdate()) FOR [CreatedOn]
                                            ALTER TABLE [dbo].[Invite] ADD  CONSTRAINT [DF_Invite_LastUpdatedOn]  DEFAULT (getdate()) FOR [LastUpdatedOn]
                                            "
                );
        }


        /// <summary>
        /// Creates OpenIDSSOConfig with an identity _key and one column per OpenID setting:
        /// endpoints, scope, client id and secret, provider and issuer. Every column except
        /// Available is nullable, and Available defaults to 1, so a row inserted with no values is
        /// stored as available with nothing configured.
        /// </summary>
        public static void Initialize_OpenIDSSOSchema()
        {
            check_create_table("OpenIDSSOConfig", @"CREATE TABLE [dbo].[OpenIDSSOConfig](
                [_key] [int] IDENTITY(1,1) NOT NULL,
                [OpenIdLoginURL] [nvarchar](1024) NULL,
                [OpenIdScope] [nvarchar](1024) NULL,
                [OpenIdClientId] [nvarchar](1024) NULL,
                [OpenIdClientSecret] [nvarchar](1024) NULL,
                [OpenIdRedirectURL] [nvarchar](1024) NULL,
                [OpenIdProfileURL] [nvarchar](1024) NULL,
                [OpenIdTokenURL] [nvarchar](1024) NULL,
                [OpenIDProvider] [nvarchar](256) NULL,
                [OpenIDISS] [nvarchar](1024) NULL,
                [Available] [bit] NOT NULL DEFAULT ((1)))");
        }

        /// <summary>
        /// Creates TokenLog and describes it in the metadata tables. It adds a MetadataTable row
        /// with alias 'tlog' and type 'Fact', a palette entry and a MetaDataField row under
        /// FieldKey 111, and drill-through set 100 with columns over RequestedOn and RequestStatus.
        /// The numbers tie these rows together: 111 is the palette key, the field's FieldKey and
        /// the MetadataId of the first drill-through column. DrillThruType 'TokenReport' appears on
        /// both the field and the set.
        /// </summary>
        public static void Initialize_TokenVendorSchema()
        {
            // token log table
            CreateTokenLogTable();

            // token metadata
            string sql = @"Insert into MetadataTable (TableName, PrimaryKeyName, AliasName, TableType)
                                Values  ('TokenLog', 'Id', 'tlog', 'Fact')";
            check_insert_row_exist("MetaDataTable", "TableName", "TokenLog", sql);


            // token metadata (on Palette)
            sql = @"";
            DTO_MetaDataPaletteConfiguration md = new DTO_MetaDataPaletteConfiguration();
            // The DTO carries FieldKey 111, the same key the MetaDataField insert and the first
            // drill-through column use below. Its FunctionNameText counts distinct values of
            // [AliasName].[ColumnName], written with bracketed field names rather than a concrete
            // alias and column.
            md = MetaDataDAL.load_MetaDataPaletteConfiguration(
                111			// FieldKey,
                , "System"  // [CategoryName],
                , "Token Count" // [FieldName],
                , "DOES THIS WORK? Number of Tokens, related to user authentication" //[FieldDesc],
                , "HLCount" // [DataType],
                , true  //isavailable
                , "N"  // [Filterable],
                , "Count(distinct [AliasName].[ColumnName])"   // [FunctionNameText],
                , 999 // [FieldDisplayOrder],
                , 5 // [CategoryDisplayOrder],
                , "N"   // [ShowInUserSettings],
                , "N"   // [ShowUserSettingsFilter],
                , "N"
                , 0
                , 0
                , null
                , "Y"
                , "N");
            // Writes the palette entry for field 111 through MetaDataDAL rather than through a raw
            // SQL insert like the other rows in this method.
            MetaDataDAL.create_metadataEntry(md);

            // token metadata field
            sql = @"";
            // Maps field 111 to column Id of TokenLog and names TokenLog as its fact table, join
            // key and fact group. DrillThruDefault 'N' and DrillThruType 'TokenReport' link it to
            // the drill-through set inserted next.
            sql = @"INSERT INTO [dbo].[MetaDataField](
                            [FieldKey], [ColumnName], [TableName], [AliasName], [SqlFilter], 
                            [FactTableName], [FactTableJoinKey], [FactGroupName], [DrillThruDefault], [DrillThruType],
                            [DimensionTableJoinKey], [Get_filterfromFact], [Fact_Filter] )
                        Values
                      (111, 'Id', 'TokenLog', NULL, NULL, 
                            'TokenLog', 'Id', 'TokenLog', 'N', 'TokenReport', 
                            NULL, NULL, NULL)";

            check_insert_row_exist("MetaDataField", "FieldKey", "111", sql);

            // metadata drill thru
            sql = @"Insert into MetaDataDrillThruSet (Id, HLSysType, Name, FactGroupName, FromTableQuery, DrillThruType, DefaultAliasName, isDefault, SortColumns)
                                               Values (100, 'token', 'Overview', 'TokenLog', 'TokenLog', 'TokenReport', NULL, 1, NULL);";
            // The insert gives Id 100 explicitly because the drill-through columns below refer to
            // the set by that number. The set has HLSysType 'token' and FactGroupName 'TokenLog',
            // and isDefault is 1.
            check_insert_row_exist("MetaDataDrillThruSet", "Id", "100", sql);

            // DisplayOrder 300 and 310 put 'Requested on' before 'Request Status'. The bracketed
            // column names match the RequestedOn and RequestStatus columns created in
            // CreateTokenLogTable.
            sql = @"Insert into MetadataDrillThruSetColumn (MetadataDrillThruSetId, MetadataId, Datatype, FieldName, DisplayOrder, TableName, ColumnName, EmptyColor)
                                                        Values 
                                                            (100, 111, 'HLDate', 'Requested on', 300, 'TokenLog', '[RequestedOn]', NULL),
                                                            (100, 112, 'HLText', 'Request Status', 310, 'TokenLog', '[RequestStatus]', NULL)";

            // The check is on MetaDataDrillThruSetId 100 alone, which is one key value for a
            // statement that inserts two rows.
            check_insert_row_exist("MetaDataDrillThruSetColumn", "MetaDataDrillThruSetId", "100", sql);


        }

        /// <summary>
        /// Creates TokenLog. RequestedOn defaults to getdate() through a constraint declared inline
        /// with the column, RequestStatus is required, and every other column is nullable.
        /// TEXTIMAGE_ON [PRIMARY] names the filegroup that holds large-value data such as the
        /// nvarchar(max) AWSSessionToken.
        /// </summary>
        private static void CreateTokenLogTable()
        {
            string sql = @"SET ANSI_NULLS ON
                SET QUOTED_IDENTIFIER ON
                CREATE TABLE [dbo].[TokenLog](
	                [Id] [int] IDENTITY(1,1) NOT NULL,
	                [RequestedOn] [datetime] NOT NULL CONSTRAINT [DF_TokenLog_RequestedOn]  DEFAULT (getdate()),
	                [RequestStatus] [nvarchar](20) NOT NULL,
	                [IPAddress] [nvarchar](100) NULL,
	                [CustomerGuid] [nvarchar](50) NULL,
	                [SiteGuid] [nvarchar](50) NULL,
	                [ServerGuid] [nvarchar](50) NULL,
	                [AWSAccessKeyId] [nvarchar](100) NULL,
	                [AWSSecretAccessKey] [nvarchar](100) NULL,
	                [AWSSessionToken] [nvarchar](max) NULL,
	                [AWSExpiresOn] [datetime] NULL,
                 CONSTRAINT [PK_TokenLog] PRIMARY KEY CLUSTERED 
                (
	                [Id] ASC
                )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
                ) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]";
            check_create_table("TokenLog", sql);
        }


        /// <summary>
        /// Migrates an existing metadata schema in a set order. UpdateMetadataTables runs first and
        /// alters MetaDataDrillThruSet, MetaDataTable and MetadataTableRelation as well as the
        /// palette and field tables, so the tables made by
        /// Initialize_MetaDataAndSupportingTablesSchema are expected to be in place before this
        /// runs. UpdateAvailableToBit comes later, which is why the DisplayInPalette backfill
        /// accepts Available as either char or bit.
        /// </summary>
        public static void Initialize_MetaDataSchema()
        {
            UpdateMetadataTables();
            UpdateMetadataDrillThruTables();
            CreateMetadataSSOMap();
            CreateMetadataTimelineTable();
            PopulateMetadataTables();
            UpdateAvailableToBit();
            UpdateUserPreference();

        }

        /// <summary>
        /// Ensures that UserPreferences.UserFavWorkspace exists, defaults to 'home' and holds no
        /// NULL or empty values. If the column is missing, one ALTER adds it as NOT NULL with that
        /// default, and SQL Server writes the default into every existing row. If it is present, a
        /// default constraint is added only when check_userdefined_constraint_exists returns no
        /// names, and blanks are then rewritten. Example: a row holding '' becomes 'home' on the
        /// second branch.
        /// </summary>
        public static void UpdateUserPreference()
        {
            bool b = check_column_exist("UserPreferences", "UserFavWorkspace");
            if (!b)
            {
                string sql = @"Alter table UserPreferences
                    Add UserFavWorkspace nvarchar(100) NOT NULL DEFAULT 'home';";

                BaseDAL.Execute(sql);
            }
            else
            {
                // An empty list is taken to mean the column has no constraint, and only then is
                // df_UserFavWorkspace added.
                List<string> l = check_userdefined_constraint_exists("UserPreferences", "UserFavWorkspace");
                if (l.Count == 0)
                {
                    string sql = @"ALTER TABLE UserPreferences ADD CONSTRAINT df_UserFavWorkspace DEFAULT 'home' FOR UserFavWorkspace;";
                    BaseDAL.Execute(sql);
                }
                // Runs whether or not a default was just added, because a default applies only to
                // new inserts and leaves existing NULL or '' rows unchanged.
                string sql1 = @"UPDATE UserPreferences SET UserFavWorkspace = 'home' WHERE UserFavWorkspace IS NULL OR UserFavWorkspace = ''";
                BaseDAL.Execute(sql1);
            }            
        }

        /// <summary>
        /// Creates the metadata tables in this order: first the palette and field tables, then the
        /// supporting tables, then the drill-through tables. Initialize_MetaDataSchema's migrations
        /// work on the tables this produces.
        /// </summary>
        public static void Initialize_MetaDataAndSupportingTablesSchema()
        {
            CreateMetadataTables();
            CreateMetadataSupportingTables();
            CreateMetadataDrillThruTables();
        }

        /// <summary>
        /// Converts MetaDataPaletteConfiguration.Available from a char flag to a bit in place. It
        /// reads the column's type from information_schema and acts only when that type is char. It
        /// adds a bit column, copies the values, drops the constraints, drops the old column and
        /// renames the new one to Available. The copy must come before the old column is dropped,
        /// and the constraint drops must also come first, since SQL Server will not drop a column
        /// that still has a default or check constraint bound to it.
        /// </summary>
        private static void UpdateAvailableToBit()
        {
            string sql = @" SELECT  data_type
                                    FROM information_schema.columns
                                    WHERE table_name = 'MetaDataPaletteConfiguration'  and COLUMN_NAME ='Available'";
            List<string> types = new List<string>();
            // If the table or column is absent, no row comes back, and the Count check below
            // leaves the method doing nothing.
            types = Query<string>(sql);
            if (types.Count > 0)
            {
                string t = types[0];
                // ToLower makes 'CHAR' match as well as 'char'. Any other type, such as bit or
                // varchar, skips the conversion.
                if (t.ToLower().Equals("char"))
                {
                    sql = @"Alter table MetaDataPaletteConfiguration
                    Add Available_bool bit not null default 1;";

                    // The later steps run only when check_add_column returns true. On false,
                    // Available keeps its char type.
                    bool b = check_add_column("MetaDataPaletteConfiguration", "Available_bool", sql);

                    if (b)
                    {
                        // set the new column's values
                        sql = @"update MetaDataPaletteConfiguration set
                                Available_bool = (case when Available = 'Y' then 1 else 0 end);";
                        // Only 'Y' maps to 1, so 'N', NULL and any other value become 0. Example:
                        // rows holding 'Y', 'N' and NULL get 1, 0 and 0.
                        BaseDAL.Execute(sql);

                        // drop the constraints
                        List<string> l = check_userdefined_constraint_exists("MetaData", "Available");
                        if (l != null && l.Count > 0)
                        {
                            l.ForEach(x => {
                                // Each returned name is placed into its own DROP CONSTRAINT
                                // statement against MetaDataPaletteConfiguration, with one Execute
                                // per name.
                                sql = "ALTER TABLE MetaDataPaletteConfiguration DROP CONSTRAINT " + x + ";";
                                Execute(sql);
                            });
                        }
                        // drop the char column
                        sql = "ALTER TABLE MetaDataPaletteConfiguration DROP COLUMN Available; ";
                        Execute(sql);

                        //change the new column name
                        sql = "EXEC sp_rename 'MetaDataPaletteConfiguration.Available_bool', 'Available', 'COLUMN';";
                        // sp_rename takes the table-qualified old name, the bare new name and
                        // 'COLUMN', so the bit column ends up named Available and queries keep
                        // using the same column name.
                        Execute(sql);
                    }
                }
            }
        }

        /// <summary>
        /// Creates MetaDataSSOMap, then passes ALTERs for val_ClaimString, Role, RoleId and
        /// ImplicitFilter to check_add_column, each under its own name. The defaults 'PLEASE
        /// CONFIGURE', -1 and 0 exist only in those ALTER statements, so a column created by the
        /// CREATE itself has no default.
        /// </summary>
        private static void CreateMetadataSSOMap()
        {
            // create MetaDataSSOMap
            string sql = @"  SET ANSI_NULLS ON
                                        SET QUOTED_IDENTIFIER ON
                                        SET ANSI_PADDING ON
                                        CREATE TABLE [dbo].[MetaDataSSOMap](
	                                            [_internalkey] [int] IDENTITY(1,1) NOT NULL,
	                                            [Role] [varchar](48) NOT NULL,
	                                            [MetadataId] [int] NOT NULL,
	                                            [RoleId] [int] NOT NULL,
	                                            [val_ClaimString] [varchar](48) ,
	                                            [ImplicitFilter] [bit] NULL
	                                        )
                                        ";
            check_create_table("MetaDataSSOMap", sql);

            sql = @"ALTER TABLE [dbo].[MetaDataSSOMap]
                            ADD [val_ClaimString] [varchar](48)  DEFAULT ('PLEASE CONFIGURE')";
            check_add_column("MetaDataSSOMap", "val_ClaimString", sql);

            sql = @"ALTER TABLE [dbo].[MetaDataSSOMap]
                            ADD [Role] [varchar](48)";
            check_add_column("MetaDataSSOMap", "Role", sql);

            sql = @"ALTER TABLE [dbo].[MetaDataSSOMap]
                                      ADD [RoleId] int default(-1);";
            check_add_column("MetaDataSSOMap", "RoleId", sql);

            sql = @"ALTER TABLE [dbo].[MetaDataSSOMap]
                                      ADD [ImplicitFilter] bit  default(0);";
            check_add_column("MetaDataSSOMap", "ImplicitFilter", sql);

            sql = @"ALTER TABLE [dbo].[MetaDataSSOMap]
                                      ALTER COLUMN [val_ClaimString] [varchar](48);";
            // Runs on every call rather than through a check_ helper, and sets val_ClaimString to
            // varchar(48) whatever length it had before.
            runsql(sql);
        }
        
        private static void PopulateMetadataTables()
        {
        }

        private static void CreateMetadataSupportingTables()
        {
            CreateMetadataAggregateTable();
            CreateMetadataFilterTable();
            CreateMetadataTableTable();
            CreateMetadataTableRelation();
            CreateMetadataMeasureSet();
            CreateMetadataBinTableSet();

        }


        /// <summary>
        /// Sets up the palette and field tables. If a table called Metadata exists, it is renamed
        /// to MetaDataPaletteConfiguration and keeps its current columns, which
        /// UpdateMetadataTables extends later. Otherwise the palette table is created with its full
        /// column set and FieldKey as the clustered primary key. In both cases the MetaData synonym
        /// is created next, and then MetaDataField is created and given its extra columns and four
        /// leading-space CHECK constraints.
        /// </summary>
        private static void CreateMetadataTables()
        {
            string sql = string.Empty;

            bool b_metadata = check_table_exist("Metadata");

            if (b_metadata)
            {
                // sp_rename keeps the table's rows, columns and constraints, including the
                // PK_MetaData name.
                string _sql = string.Format("EXEC sp_rename 'MetaData', '{0}'", "MetaDataPaletteConfiguration");

                Execute(_sql);
            }
            else
            {
                // The CHECK on FieldName rejects values that begin with a space: ' Sales' fails,
                // while 'Sales ' and 'Sales' pass. The flag columns are CHAR(1) 'Y'/'N' with
                // defaults, while Available and IsPii are already bit in this fresh table.
                sql = @"  create table [dbo].[MetaDataPaletteConfiguration](
                                        [_internalkey] INT identity(1,1) not null 
                                        ,[FieldKey] INT not null 
                                        ,[CategoryName] VARCHAR(50) not null 
                                        ,[FieldName] VARCHAR(50) not null check (NOT [FieldName] like ' %')
                                        ,[FieldDesc] VARCHAR(250) null 
                                        ,[DataType] VARCHAR(20) null 
                                        ,[DisplayInPalette] CHAR(1) not null default('N')
                                        ,[Filterable] CHAR(1) not null default('Y')
                                        ,[Measurable] CHAR(1) not null default('Y')
                                        ,[FunctionNameText] VARCHAR(50) null 
                                        ,[CategoryDisplayOrder] INT null 
                                        ,[FieldDisplayOrder] INT null 
                                        ,[ShowInUserSettings] CHAR(1) not null default('N')
                                        ,[ShowUserSettingsFilter] CHAR(1) null default('N')
                                        ,[AddNewVUDefault] CHAR(1) null 
                                        ,[ScaleId] SMALLINT not null default((0))
                                        ,[RankOrganizer] INT not null default((0))
                                        ,[FunctionName] VARCHAR(2048) null 
                                        ,[Cardinality] INT not null default((-1))
                                        ,[DisplayRows] INT not null default((50))
                                        ,[Available] BIT not null default((1))
                                        ,[IsPii] BIT not null default((0))
                                        ,[DeletedOn] DATETIME null 
                                        ,[fk_CategoryId] INT null 
                                        ,[ShowInManagerUserSettings] CHAR(1) not null default('N')
                                         CONSTRAINT [PK_MetaData] PRIMARY KEY CLUSTERED 
                                        (
                                            [FieldKey] ASC
                                        ) WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
                                        ) ON [PRIMARY]
                                        ";
                check_create_table("MetaDataPaletteConfiguration", sql);

                // required because createTable does not support adding check constraints for now
                string sql1 = @"IF NOT EXISTS (
                            SELECT   co.name AS columnname,
                                'CHECK on column ' + co.name AS [constraint],
                                cc.definition AS constraint_definition,
                                'CHECK' AS constraint_type,cc.name as constraint_name,tb.name as tablename
                            FROM sys.check_constraints cc
                            JOIN sys.columns co ON cc.parent_column_id = co.column_id
                            JOIN sys.tables tb ON tb.object_id=co.object_id and cc.parent_object_id=tb.object_id
                            where tb.name ='MetaDataPaletteConfiguration' and co.name='FieldName')
                            BEGIN
	                            ALTER TABLE MetaDataPaletteConfiguration WITH CHECK ADD CONSTRAINT CK_metadatapaletteconfiguration_FieldName  CHECK (NOT [FieldName] like ' %')
                            END";

                // The IF NOT EXISTS looks for any check constraint on FieldName in this table. It
                // adds CK_metadatapaletteconfiguration_FieldName only when none is found, whatever
                // an existing one tests.
                runsql(sql1);

            }
            // Runs after the rename or create so that the MetaData synonym never clashes with a
            // table of the same name, since object names must be unique within a schema.
            CreateMetaDataSynonym();

            // MetaDataField shares FieldKey with the palette entries and stores table, alias, fact
            // and drill-through settings. Four text columns carry inline CHECKs that reject a
            // leading space.
            sql = @"CREATE TABLE [dbo].[MetaDataField](
                                            [_idkey] [int] IDENTITY(1,1) NOT NULL,
	                                        [FieldKey] [int] NOT NULL,
	                                        [ColumnName] [varchar](50) NULL CHECK (ColumnName not like ' %'),
	                                        [TableName] [varchar](150) NOT NULL CHECK (TableName not like ' %'),
	                                        [AliasName] [varchar](5) NULL,
	                                        [SqlFilter] [varchar](1000) NULL,
	                                        [FactTableName] [varchar](50) NULL CHECK (FactTableName not like ' %'),
	                                        [FactTableJoinKey] [varchar](150) NULL CHECK (FactTableJoinKey not like ' %'),
	                                        [FactGroupName] [varchar](50) NULL,
                                            [DrillThruDefault] [char](1) NULL,
	                                        [DrillThruType] [varchar](20) NULL,
	                                        [DimensionTableJoinKey] [varchar](50) NULL,
	                                        [Get_filterfromFact] [bit] NULL,
	                                        [Fact_Filter] [varchar](2048) NULL,
                                            [IsFactColNonNullable] [bit] NOT NULL DEFAULT(0),
                                            [DeletedOn] [datetime] NULL,
                                            [fk_DrillThruTypeId] [int] NULL,
                                            [fk_FactGroupId] [int] NULL,
                                            [fk_FactTable] [int] NULL,
                                            [fk_TableName] [int] NULL
                                        ) ON [PRIMARY]
                                    ";
            check_create_table("MetadataField", sql);

            // The three ALTERs name columns that the CREATE above already includes, and each is
            // passed to check_add_column under its own column name.
            sql = "Alter table MetaDataField Add fk_factgroupid int NULL";
            check_add_column("MetaDataField", "fk_factgroupid", sql);

            // add default to fk column
            sql = "Alter table MetaDataField Add fk_FactTable int NULL default((- 1))";
            // In this ALTER fk_FactTable defaults to -1, while the CREATE gives it no default.
            check_add_column("MetaDataField", "fk_FactTable", sql);

            sql = "Alter table MetaDataField Add fk_TableName int NULL";
            check_add_column("MetaDataField", "fk_TableName", sql);

            // required because createTable does not support adding check constraints for now
            string sql12 = @"IF NOT EXISTS (
                    SELECT   co.name AS columnname,
                        'CHECK on column ' + co.name AS [constraint],
                        cc.definition AS constraint_definition,
                        'CHECK' AS constraint_type,cc.name as constraint_name,tb.name as tablename
                    FROM sys.check_constraints cc
                    JOIN sys.columns co ON cc.parent_column_id = co.column_id
                    JOIN sys.tables tb ON tb.object_id=co.object_id and cc.parent_object_id=tb.object_id
                    where tb.name ='metadatafield' and co.name='ColumnName')
                    BEGIN
	                    ALTER TABLE Metadatafield WITH CHECK ADD CONSTRAINT CK_metadatafield_ColumnName  CHECK (NOT [ColumnName] like ' %')
                    END";
            // Follows the same guard as the palette's FieldName check: any existing check
            // constraint on ColumnName, matched by table and column name, stops another from being
            // added.
            runsql(sql12);

            string sql13 = @"IF NOT EXISTS (
                    SELECT   co.name AS columnname,
                        'CHECK on column ' + co.name AS [constraint],
                        cc.definition AS constraint_definition,
                        'CHECK' AS constraint_type,cc.name as constraint_name,tb.name as tablename
                    FROM sys.check_constraints cc
                    JOIN sys.columns co ON cc.parent_column_id = co.column_id
                    JOIN sys.tables tb ON tb.object_id=co.object_id and cc.parent_object_id=tb.object_id
                    where tb.name ='metadatafield' and co.name='TableName')
                    BEGIN
	                    ALTER TABLE Metadatafield WITH CHECK ADD CONSTRAINT CK_metadatafield_TableName  CHECK (NOT [TableName] like ' %')
                    END";
            // Follows the same guard for TableName.
            runsql(sql13);

            string sql14 = @"IF NOT EXISTS (
                    SELECT   co.name AS columnname,
                        'CHECK on column ' + co.name AS [constraint],
                        cc.definition AS constraint_definition,
                        'CHECK' AS constraint_type,cc.name as constraint_name,tb.name as tablename
                    FROM sys.check_constraints cc
                    JOIN sys.columns co ON cc.parent_column_id = co.column_id
                    JOIN sys.tables tb ON tb.object_id=co.object_id and cc.parent_object_id=tb.object_id
                    where tb.name ='metadatafield' and co.name='FactTableName')
                    BEGIN
	                    ALTER TABLE Metadatafield WITH CHECK ADD CONSTRAINT CK_metadatafield_FactTableName  CHECK (NOT [FactTableName] like ' %')
                    END";
            // Follows the same guard for FactTableName.
            runsql(sql14);

            string sql15 = @"IF NOT EXISTS (
                    SELECT   co.name AS columnname,
                        'CHECK on column ' + co.name AS [constraint],
                        cc.definition AS constraint_definition,
                        'CHECK' AS constraint_type,cc.name as constraint_name,tb.name as tablename
                    FROM sys.check_constraints cc
                    JOIN sys.columns co ON cc.parent_column_id = co.column_id
                    JOIN sys.tables tb ON tb.object_id=co.object_id and cc.parent_object_id=tb.object_id
                    where tb.name ='metadatafield' and co.name='FactTableJoinKey')
                    BEGIN
	                    ALTER TABLE Metadatafield WITH CHECK ADD CONSTRAINT CK_metadatafield_FactTableJoinKey  CHECK (NOT [FactTableJoinKey] like ' %')
                    END";
            // Follows the same guard for FactTableJoinKey.
            runsql(sql15);





        }
        /// <summary>
        /// Points a MetaData synonym at MetaDataPaletteConfiguration, so SQL that still names
        /// MetaData reaches the renamed table. The lookup returns 1 or 0. FirstOrDefault turns an
        /// empty result into 0 as well, which also leads to creating the synonym.
        /// </summary>
        private static void CreateMetaDataSynonym()
        {
            string sql = @"	if exists (SELECT * FROM [sys].[synonyms] 
                                 WHERE [name]=N'MetaData')
                                            select 1 
                                                else select 0";
            int i = Query<int>(sql).FirstOrDefault();
            if (i == 0)
            {
                sql = @"CREATE SYNONYM MetaData  
                            FOR MetaDataPaletteConfiguration";
                Execute(sql);
            }
        }

        /// <summary>
        /// Adds columns to the metadata tables and rewrites some of their data. Most steps pass an
        /// ALTER and the column name to check_add_column. A few are first wrapped in
        /// check_column_exist, so that a backfill runs only in the call that adds the column. The
        /// data UPDATEs run on every call. The added fk_FactTable, fk_FactGroup, fk_TableName and
        /// fk_RelatedTableName columns default to -1.
        /// </summary>
        public static void UpdateMetadataTables()
        {

            // Removes FieldType by passing its name, along with the DROP, to check_Delete_column.
            string sql = "alter table MetaDataPaletteConfiguration drop column [FieldType]";
            check_Delete_column("MetaDataPaletteConfiguration", "FieldType", sql);

            // Tying the backfill to the call that adds DisplayInPalette means palette choices made
            // later are not reset on the next run.
            if (!check_column_exist("MetaDataPaletteConfiguration", "DisplayInPalette"))
            {
                sql = @"alter table MetaDataPaletteConfiguration add DisplayInPalette char NOT NULL DEFAULT ('N')";
                check_add_column("MetaDataPaletteConfiguration", "DisplayInPalette", sql);

                // At this point only available rows are shown in the palette; every other row keeps
                // the default 'N'. Available may still be the legacy char 'Y'/'N' here, or bit.
                sql = @"update MetaDataPaletteConfiguration set DisplayinPalette = 'Y' where CAST(Available AS varchar(1)) in ('1', 'Y')";
                runsql(sql);
            }

            if (!check_column_exist("MetaDataPaletteConfiguration", "DeletedOn"))
            {
                sql = @"alter table MetaDataPaletteConfiguration add [DeletedOn] [datetime] NULL";
                check_add_column("MetaDataPaletteConfiguration", "DeletedOn", sql);
            }

            // Adding an IDENTITY column to a table that already has rows gives each existing row a
            // _internalkey value.
            sql = @"ALTER TABLE MetaDataPaletteConfiguration ADD [_internalkey] [int] IDENTITY (1,1) NOT NULL";
            check_add_column("MetaDataPaletteConfiguration", "_internalkey", sql);

            // Cardinality defaults to -1 and DisplayRows to 50, the same values the CREATE in
            // CreateMetadataTables uses.
            sql = "Alter table MetaDataPaletteConfiguration  Add Cardinality int not null default -1;";
            check_add_column("MetaDataPaletteConfiguration", "Cardinality", sql);

            sql = "Alter table MetaDataPaletteConfiguration  Add DisplayRows int not null default 50;";
            check_add_column("MetaDataPaletteConfiguration", "DisplayRows", sql);

            sql = "alter table MetaDataPaletteConfiguration add IsPii bit NOT NULL DEFAULT(0)";
            check_add_column("MetaDataPaletteConfiguration", "IsPii", sql);

            sql = "alter table MetaDataPaletteConfiguration add ShowInManagerUserSettings char NOT NULL DEFAULT('N')";
            check_add_column("MetaDataPaletteConfiguration", "ShowInManagerUserSettings", sql);

            // isClosureSetParent is not part of the palette CREATE and is added only by this
            // ALTER.
            sql = "alter table MetaDataPaletteConfiguration add isClosureSetParent bit NOT NULL DEFAULT((0))";
            check_add_column("MetaDataPaletteConfiguration", "isClosureSetParent", sql);

            sql = "alter table MetaDataField add IsFactColNonNullable bit NOT NULL DEFAULT(0)";
            check_add_column("MetaDataField", "IsFactColNonNullable", sql);

            sql = "alter table MetaDataField add [DeletedOn] [datetime] NULL";
            check_add_column("MetaDataField", "DeletedOn", sql);

            sql = "Alter table MetaDataField  Add fk_FactTable int default((-1))";
            check_add_column("MetaDataField", "fk_FactTable", sql);

            sql = "Alter table MetaDataDrillThruSet  Add fk_FactTable int default((-1))";
            check_add_column("MetaDataDrillThruSet", "fk_FactTable", sql);

            sql = "Alter table MetaDataTable  Add fk_FactGroup int default((-1))";
            check_add_column("MetaDataTable", "fk_FactGroup", sql);

            sql = "Alter table MetaDataField Add fk_TableName int default((-1))";
            check_add_column("MetaDataField", "fk_TableName", sql);

            sql = "Alter table MetaDataDrillThruSetColumn Add fk_TableName int default((-1))";
            check_add_column("MetaDataDrillThruSetColumn", "fk_TableName", sql);

            sql = "Alter table MetadataTableRelation  Add fk_TableName int default((-1))";
            check_add_column("MetadataTableRelation", "fk_TableName", sql);

            sql = "Alter table MetadataTableRelation  Add fk_RelatedTableName int default((-1))";
            check_add_column("MetadataTableRelation", "fk_RelatedTableName", sql);

            // Runs on every call and sets the field named 'role name' to filterable and not
            // measurable, overwriting any other values.
            sql = @"Update MetaDataPaletteConfiguration set Filterable = 'Y', Measurable = 'N' where FieldName = 'role name'";
            runsql(sql);

            // On every call, the Id and CreatedOn fields on Users get Users as their fact table.
            sql = @"Update MetaDataField set FactTableName = 'Users' where TableName = 'Users' and ColumnName in ('Id','CreatedOn')";
            runsql(sql);

            // The two AppSettings updates run in this order, so the second one wins. Fields listed
            // under StaffMetadata or ManagerMetadata first get ShowInManagerUserSettings 'Y',
            // ShowInUserSettings 'N' and ShowUserSettingsFilter 'Y'. Those under ManagerMetadata
            // then get ShowInUserSettings set back to 'Y'. Example: a FieldKey under
            // ManagerMetadata ends with both Show flags 'Y', while one under StaffMetadata only
            // ends with ShowInUserSettings 'N'.
            sql = @"Update md set md.ShowInManagerUserSettings='Y',md.ShowInUserSettings='N',md.ShowUserSettingsFilter='Y' from MetaDataPaletteConfiguration md where FieldKey IN (select [value] from AppSettings where [Name] in ('StaffMetadata','ManagerMetadata'))";
            runsql(sql);

            sql = @"Update md set md.ShowInUserSettings='Y' from MetaDataPaletteConfiguration md where FieldKey IN (select [value] from AppSettings where [Name] in ('ManagerMetadata'))";
            runsql(sql);

            // The category backfill runs only in the call that adds fk_CategoryId. The join
            // compares CategoryName with MetaDataCategory.Category after lowercasing both.
            if (!check_column_exist("MetaDataPaletteConfiguration", "fk_CategoryId"))
            {
                sql = "alter table MetaDataPaletteConfiguration add [fk_CategoryId] [int] NULL";
                check_add_column("MetaDataPaletteConfiguration", "fk_CategoryId", sql);

                sql = @"UPDATE MetaDataPaletteConfiguration
                                SET [fk_CategoryId] = MDC._key 
                                FROM MetaDataPaletteConfiguration MDP 
                                    INNER JOIN  [MetaDataCategory] MDC 
                                    ON LOWER(MDP.CategoryName) = LOWER(MDC.Category) ";
                runsql(sql);

            }

            // Added as a nullable column with no backfill.
            if (!check_column_exist("MetaDataField", "fk_DrillThruTypeId"))
            {
                sql = "alter table MetaDataField add [fk_DrillThruTypeId] [int] NULL";
                check_add_column("MetaDataField", "fk_DrillThruTypeId", sql);

            }

            // Added as a nullable column with no backfill.
            if (!check_column_exist("MetaDataDrillThruSet", "fk_DrillThruType"))
            {
                sql = "alter table MetaDataDrillThruSet add [fk_DrillThruType] [int] NULL";
                check_add_column("MetaDataDrillThruSet", "fk_DrillThruType", sql);

            }
            // fk_FactGroupId is backfilled from the fact group name, ignoring case, on every run
            // where it is still NULL, as CreateMetadataTables may have added the column without
            // data. Fields with no matching group, or a NULL name, stay NULL.
            if (!check_column_exist("MetaDataField", "fk_FactGroupId"))
            {
                sql = "alter table MetaDataField add [fk_FactGroupId] [int] NULL";
                check_add_column("MetaDataField", "fk_FactGroupId", sql);
            }
            sql = @"UPDATE MetaDataField
                        SET fk_FactGroupId = MDFT._key 
                        FROM MetaDataField MDF 
                        INNER JOIN  MetaDataFactGroup MDFT 
                            ON  LOWER(MDF.FactGroupName) = LOWER(MDFT.FactGroupName)
                        WHERE MDF.fk_FactGroupId IS NULL ";
            runsql(sql);

        }



    }
}
