/*
 * Builds and extends the SQL Server schema for drill-through metadata, object-view settings,
 * notifications and the dimension-loading procedures, by handing T-SQL scripts to shared helpers
 * of the base data-access layer. CreateMetadataDrillThruTables sends full CREATE TABLE scripts.
 * UpdateMetadataDrillThruTables pairs each column with its own ALTER TABLE ADD and a
 * check_add_column call naming that table and column, and it also creates the two OCV tables. The
 * notification methods go through check_table_exist and BaseDAL.Execute, and the lookup table is
 * refilled from the NotificationObjectType enum on every call. Initialize_subproc_dimensionalize
 * installs three stored procedures only when check_sub_procedure_exist reports each missing, so a
 * procedure already in the database keeps its current body.
 */
using System;
using Microsoft.Data.SqlClient;
using System.Collections.Generic;
using static ValtaTo.Utilities.Helper;


namespace ValtaTo.DataLayer
{
    public partial class SchemaInitDAL: BaseDAL
    {
        /// <summary>
        /// Sends the CREATE scripts for the drill-through set table and its column table. Each
        /// script ends with two ALTER statements that attach getdate() defaults to CreatedOn and
        /// LastUpdatedOn. The set table is keyed on Id, which has no identity, so inserts must
        /// supply it, while _idkey is only an identity. The column table is keyed on its own
        /// identity Id and names its set through MetaDataDrillThruSetId, with no foreign key
        /// declared. IsNavigationAllowed is not in these scripts and comes only from
        /// UpdateMetadataDrillThruTables.
        /// </summary>
        private static void CreateMetadataDrillThruTables()
        {
            // ANSI_PADDING is turned on before CREATE TABLE because the setting in effect when a
            // varchar column is created decides whether trailing blanks are stored. It is turned
            // off again after the table is built. The default-constraint names include the table
            // name, so the two tables' defaults do not clash.
            string sql = @"SET ANSI_NULLS ON
                                            SET QUOTED_IDENTIFIER ON
                                            SET ANSI_PADDING ON
                                            CREATE TABLE [dbo].[MetaDataDrillThruSet](
                                                    [_idkey] [int] IDENTITY (1,1) NOT NULL,
	                                            [Id] [int] NOT NULL,
	                                            [HLSysType] [nvarchar](50) NOT NULL,
	                                            [Name] [nvarchar](50) NOT NULL,
	                                            [FactGroupName] [nvarchar](50) NULL,
	                                            [DrillThruType] [nvarchar](20) NULL,
	                                            [FromTableQuery] [nvarchar](300) NULL,
	                                            [DefaultAliasName] [nvarchar](10) NULL,
	                                            [isDefault] [tinyint] NOT NULL,
	                                            [CreatedOn] [datetime] NULL,
	                                            [LastUpdatedOn] [datetime] NULL,
	                                            [SortColumns] [varchar](1024) NULL,
                                                [Visible] bit not null default 1,
                                                [RenderMode] [tinyint],
                                                [AdditionalButtons] [varchar](1024),
                                                [isSearchAllowed] [bit] NOT NULL DEFAULT((0)),
                                                [isColumnSearchAllowed] [bit]  NOT NULL DEFAULT((1)),
                                                [DeletedOn] [datetime] NULL
                                                CONSTRAINT [PK_MetaDataDrillThruSet] PRIMARY KEY CLUSTERED 
                                            (
	                                            [Id] ASC
                                            )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
                                            ) ON [PRIMARY]

                                            SET ANSI_PADDING OFF
                                            ALTER TABLE [dbo].[MetaDataDrillThruSet] ADD  CONSTRAINT [DF_MetaDataDrillThruSet_CreatedOn]  DEFAULT (getdate()) FOR [CreatedOn]
                                            ALTER TABLE [dbo].[MetaDataDrillThruSet] ADD  CONSTRAINT [DF_MetaDataDrillThruSet_LastUpdatedOn]  DEFAULT (getdate()) FOR [LastUpdatedOn]
                                            ";
            // The batch itself has no IF NOT EXISTS guard, so any skipping of an existing table
            // depends on check_create_table, which receives the table name alongside the script.
            check_create_table("MetadataDrillThruSet", sql);

            // DisplayOrder is the one required display field without a default. fk_ocvid is NOT
            // NULL with a default of -1, and DisplayTruncateColumn defaults to 1, so inserts may
            // leave both out. IsSortable is the last column before the primary-key constraint.
            sql = @"SET ANSI_NULLS ON
                                SET QUOTED_IDENTIFIER ON
                                SET ANSI_PADDING ON
                                CREATE TABLE [dbo].[MetaDataDrillThruSetColumn](
	                                [Id] [int] IDENTITY(1,1) NOT NULL,
	                                [MetaDataDrillThruSetId] [int] NULL,
	                                [MetaDataId] [int] NULL,
	                                [DataType] [varchar](20) NULL,
	                                [FieldName] [varchar](100) NULL,
	                                [DisplayOrder] [int] NOT NULL,
	                                [CreatedOn] [datetime] NULL,
	                                [LastUpdatedOn] [datetime] NULL,
	                                [TableName] [varchar](150) NULL,
	                                [ColumnName] [varchar](2048) NULL,
	                                [EmptyColor] [varchar](128) NULL,
                                    [hideInDrillThru] [bit] NULL,
                                    [storedProcedureToFetchTargetObject] [varchar](50) NULL,
                                    [APIContext] [varchar](128) NULL,
                                    [JavascriptTarget] [varchar](128) NULL,
                                    [JavascriptTargetParams] [varchar](128) NULL,
                                    [EncryptforMDSCId] [int] NULL,
                                    [AllowedPrivileges] [varchar](1024) NULL,
                                    [DisplayTruncateColumn] bit not null default 1,
                                    [fk_ocvid] [int] NOT NULL default -1,
                                    [DeletedOn] [datetime] NULL,
                                    IsSortable  [bit] NOT NULL DEFAULT((0))
                                 CONSTRAINT [PK_MetaDataDrillThruSetColumn] PRIMARY KEY CLUSTERED 
                                (
	                                [Id] ASC
                                )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
                                ) ON [PRIMARY]

                                SET ANSI_PADDING OFF
                                ALTER TABLE [dbo].[MetaDataDrillThruSetColumn] ADD  CONSTRAINT [DF_MetaDataDrillThruSetColumn_CreatedOn]  DEFAULT (getdate()) FOR [CreatedOn]
                                ALTER TABLE [dbo].[MetaDataDrillThruSetColumn] ADD  CONSTRAINT [DF_MetaDataDrillThruSetColumn_LastUpdatedOn]  DEFAULT (getdate()) FOR [LastUpdatedOn]
                                ";
            check_create_table("MetadataDrillThruSetColumn", sql);
        }

        /// <summary>
        /// Adds columns one at a time, each through check_add_column with its table and column
        /// name. This lets the method work both on a table built by CreateMetadataDrillThruTables,
        /// which already lists most of these columns, and on a table that lacks some of them. It
        /// also creates OCVSettings and OCVDisplayConfig. Two UPDATE statements in the middle run
        /// unconditionally on every call, so the drill-through set table must already exist before
        /// this method runs.
        /// </summary>
        public static void UpdateMetadataDrillThruTables()
        {
            // The API and JavaScript target columns are nullable varchar(128) with no default, so
            // existing rows read NULL in them after the add.
            string sql = @"ALTER TABLE [dbo].[MetaDataDrillThruSetColumn]
                                      ADD APIContext VARCHAR(128);";
            check_add_column("MetaDataDrillThruSetColumn", "APIContext", sql);

            sql = @"ALTER TABLE [dbo].[MetaDataDrillThruSetColumn]
                                      ADD JavascriptTarget VARCHAR(128);";
            check_add_column("MetaDataDrillThruSetColumn", "JavascriptTarget", sql);

            sql = @"ALTER TABLE [dbo].[MetaDataDrillThruSetColumn]
                                      ADD JavascriptTargetParams VARCHAR(128);";
            check_add_column("MetaDataDrillThruSetColumn", "JavascriptTargetParams", sql);

            // RenderMode and AdditionalButtons are added as nullable columns without defaults, so
            // existing sets get NULL in both.
            sql = @"ALTER TABLE [dbo].[MetaDataDrillThruSet]
                                      ADD RenderMode tinyint;";
            check_add_column("MetaDataDrillThruSet", "RenderMode", sql);

            sql = @"ALTER TABLE [dbo].[MetaDataDrillThruSet]
                                      ADD AdditionalButtons varchar(1024);";
            check_add_column("MetaDataDrillThruSet", "AdditionalButtons", sql);

            // Added here as a nullable bit with no default, whereas the CREATE script declares it
            // NOT NULL DEFAULT 0. The UPDATE statements further down set it to 0 on rows whose
            // column-search flag is 1.
            sql = @"ALTER TABLE [dbo].[MetaDataDrillThruSet]
                                      ADD IsSearchAllowed bit;";
            check_add_column("MetaDataDrillThruSet", "IsSearchAllowed", sql);

            // Because the new column is NOT NULL with a default, SQL Server fills every existing
            // row with 1 when it is added. The NULL fill below can therefore only change rows in a
            // table where this column is nullable.
            sql = @"ALTER TABLE [dbo].[MetaDataDrillThruSet]
                                      ADD isColumnSearchAllowed bit NOT NULL DEFAULT((1));";
            check_add_column("MetaDataDrillThruSet", "IsColumnSearchAllowed", sql);

            sql = @"ALTER TABLE [dbo].[MetaDataDrillThruSetColumn]
                                      ADD EncryptforMDSCId int;";
            check_add_column("MetaDataDrillThruSetColumn", "EncryptforMDSCId", sql); 

            // Visible is NOT NULL with a default of 1, so every existing set becomes visible when
            // the column is added.
            sql = @"ALTER TABLE [dbo].[MetaDataDrillThruSet]
                                      ADD Visible bit not null default 1;";
            check_add_column("MetaDataDrillThruSet", "Visible", sql);

            // Fills NULL column-search flags with 1. It must run before the next statement, which
            // selects rows by IsColumnSearchAllowed = 1, so that rows that were NULL are caught
            // there as well. For example, a row with NULL and IsSearchAllowed 1 ends with column
            // search 1 and search 0. It is sent through runsql on every call, with no existence
            // check.
            sql = @" Update MetaDataDrillThruSet set IsColumnSearchAllowed = 1
                    where IsColumnSearchAllowed is NULL";
            runsql(sql);

            // Clears IsSearchAllowed on every row where column search is on, so afterwards no row
            // has both flags at 1. Rows whose column-search flag is 0 keep their IsSearchAllowed
            // value.
            sql = @" Update MetaDataDrillThruSet set IsSearchAllowed = 0
                    where IsColumnSearchAllowed=1";
            runsql(sql);

            sql = @"ALTER TABLE [dbo].[MetaDataDrillThruSetColumn]
                                      ADD AllowedPrivileges varchar(1024);";
            check_add_column("MetaDataDrillThruSetColumn", "AllowedPrivileges", sql);


            sql = @"ALTER TABLE [dbo].[MetaDataDrillThruSetColumn]
                                      ADD DisplayTruncateColumn bit not null default 1;";
            check_add_column("MetaDataDrillThruSetColumn", "DisplayTruncateColumn", sql);

            // DeletedOn is added as nullable to both drill-through tables, so existing rows read
            // NULL there until they are marked.
            sql = @"ALTER TABLE [dbo].[MetaDataDrillThruSet]
                                      ADD DeletedOn datetime null;";
            check_add_column("MetaDataDrillThruSet", "DeletedOn", sql);

            sql = @"ALTER TABLE [dbo].[MetaDataDrillThruSetColumn]
                                      ADD DeletedOn datetime null;";
            check_add_column("MetaDataDrillThruSetColumn", "DeletedOn", sql);

            // fk_ocvid is NOT NULL with a default of -1, so existing column rows receive -1 when
            // it is added. OCVDisplayConfig.fk_ocvid uses the same default.
            sql = @"ALTER TABLE [dbo].[MetaDataDrillThruSetColumn]
                                      ADD fk_ocvid int not null default -1;";
            check_add_column("MetaDataDrillThruSetColumn", "fk_ocvid", sql);

            // OCVSettings is created inside this update method. Its script already contains
            // StoredProcParams, IsSearchable and MenuDisplayOrder, and the three ALTERs below add
            // them to a table that lacks them. IsSearchable defaults to 0 and MenuDisplayOrder to
            // -1.
            string tableSql = @"
                                        CREATE TABLE [dbo].[OCVSettings](
	                                        [Id] [int] IDENTITY(1,1) NOT NULL,
	                                        [Name] [nvarchar](100) NOT NULL,
	                                        [Description] [nvarchar](2048) NULL,
	                                        [StoredProcedure] [varchar](50) NULL,
	                                        [AllowedPrivileges] [varchar](1024) NULL,
                                            [StoredProcParams] [varchar](128) NULL,
                                            [IsSearchable] [bit] NOT NULL DEFAULT 0,
                                            [MenuDisplayOrder] [int] NOT NULL Default -1,
                                         CONSTRAINT [PK_OCVSettings] PRIMARY KEY CLUSTERED 
                                        (
	                                        [Id] ASC
                                        )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
                                        ) ON [PRIMARY];";
            check_create_table("OCVSettings", tableSql);

            sql = @"ALTER TABLE [dbo].[OCVSettings]
                                      ADD StoredProcParams varchar(128) null;";
            check_add_column("OCVSettings", "StoredProcParams", sql);

            sql = @"ALTER TABLE [dbo].[OCVSettings]
                                      ADD IsSearchable bit not null default 0;";
            check_add_column("OCVSettings", "IsSearchable", sql);

            sql = @"ALTER TABLE [dbo].[OCVSettings]
                                      ADD MenuDisplayOrder [int] NOT NULL Default -1;";
            check_add_column("OCVSettings", "MenuDisplayOrder", sql);

            // OCVDisplayConfig is clustered on (OCVType, id), so rows of one type are stored
            // together. The unique key on (OCVType, ProcName) rejects a second row naming the same
            // procedure for the same type, while different types may share a procedure. Both
            // indexes use FILLFACTOR = 95, leaving 5% of each page free.
            string tableSql2 = @" CREATE TABLE [dbo].[OCVDisplayConfig] (
	                                     [id] [int] IDENTITY(1, 1) NOT NULL
	                                    ,[fk_ocvid] [int] DEFAULT((-1)) NOT NULL
	                                    ,[OCVType] [varchar](20) NOT NULL
	                                    ,[SectionDisplayOrder] [int] NOT NULL
	                                    ,[SectionName] [varchar](100) NOT NULL
	                                    ,[ProcName] [varchar](125) NOT NULL
	                                    ,[ProcPars] [varchar](250) NULL
	                                    ,[Available] [bit] DEFAULT((1)) NOT NULL
                                        ,[FixedSection] [bit] DEFAULT((0)) NOT NULL
	                                    ,[LastUpdated] [datetime] DEFAULT(getdate()) NULL
	                                    ,[Comments] [varchar](200) NULL CONSTRAINT [PK_OCVDisplayConfig] PRIMARY KEY CLUSTERED (
	                                    	[OCVType] ASC
	                                    	,[id] ASC
	                                    	) WITH (FILLFACTOR = 95) ON [PRIMARY]
	                                    ,CONSTRAINT [UQ_OCVDisplayConfig] UNIQUE NONCLUSTERED (
	                                    	[OCVType] ASC
	                                    	,[ProcName] ASC
	                                    	) WITH (FILLFACTOR = 95) ON [PRIMARY]
	                                    ) ON [PRIMARY];";
            check_create_table("OCVDisplayConfig", tableSql2);

            // FixedSection and fk_ocvid are NOT NULL with defaults of 0 and -1, so existing
            // configuration rows are filled with those values when the columns are added.
            sql = @"ALTER TABLE [dbo].[OCVDisplayConfig]
                                      ADD FixedSection [bit] DEFAULT((0)) NOT NULL;";
            check_add_column("OCVDisplayConfig", "FixedSection", sql);

            sql = @"ALTER TABLE [dbo].[OCVDisplayConfig]
                                      ADD fk_ocvid [int] DEFAULT((-1)) NOT NULL;";
            check_add_column("OCVDisplayConfig", "fk_ocvid", sql);

            sql = @"ALTER TABLE [dbo].[MetaDataDrillThruSetColumn]
                                      ADD IsSortable  [bit] NOT NULL DEFAULT((0));";
            check_add_column("MetaDataDrillThruSetColumn", "IsSortable", sql); 

            // IsNavigationAllowed appears only here and not in the CREATE script for
            // MetaDataDrillThruSetColumn, so the column exists only after this method has run. Its
            // NOT NULL default fills existing rows with 0.
            sql = @"ALTER TABLE [dbo].[MetaDataDrillThruSetColumn]
                                      ADD IsNavigationAllowed  [bit] NOT NULL DEFAULT((0));";
            check_add_column("MetaDataDrillThruSetColumn", "IsNavigationAllowed", sql);
        }




        /// <summary>
        /// Keeps the NotificationObjectType table in line with the enum of the same name. When the
        /// table is absent it is created; otherwise it is emptied with TRUNCATE. Both branches then
        /// refill it through PopulateNotificationObjectTypes, so rows added by any other means are
        /// lost on each call.
        /// </summary>
        public static void CreateNotificationObjectType()
        {
            bool bExists = check_table_exist("NotificationObjectType");
            if (!bExists)
            {
                // ObjectTypeId has no identity because its values are the enum's numeric values,
                // and the primary key keeps them unique.
                string sql = @"
                            SET ANSI_NULLS ON
                            SET QUOTED_IDENTIFIER ON
                            CREATE TABLE [dbo].[NotificationObjectType](
	                        [ObjectTypeId] [int] NOT NULL,
	                        [ObjectTypeValue] [varchar](128) NULL,
                            PRIMARY KEY CLUSTERED 
                                (
	                                [ObjectTypeId] ASC
                                )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
                            ) ON [PRIMARY]
                 ";

                BaseDAL.Execute(sql);
                // The new table is filled immediately after creation, so the enum rows are present
                // from the first call onward.
                PopulateNotificationObjectTypes();
            }
            else
            {
                // TRUNCATE removes every row in one statement. SQL Server refuses it if another
                // table references this one through a foreign key.
                string sql = @"
                            TRUNCATE TABLE [dbo].[NotificationObjectType]";
                BaseDAL.Execute(sql);
                PopulateNotificationObjectTypes();
            }
        }
        /// <summary>
        /// Populate NotificationObjectType with the values of the NotificationObjectType enum
        /// </summary>
        protected static void PopulateNotificationObjectTypes()
        {
            // Enum.GetValues returns one entry per named constant, so two names sharing a value
            // lead to two insert attempts with the same ObjectTypeId.
            Array values = Enum.GetValues(typeof(NotificationObjectType));
            foreach (object val in values)
            {
                // Each insert has its own try/catch with an empty handler. A failing row, such as
                // that duplicate ObjectTypeId hitting the primary key, is skipped without notice,
                // and the loop continues with the next value.
                try
                {
                    string sql = @"INSERT INTO [dbo].[NotificationObjectType]
                               ([ObjectTypeId]
                               ,[ObjectTypeValue]
                              )
                             VALUES
                               (@ObjectTypeId
                               ,@ObjectTypeValue
                             )";
                    // Convert.ToInt32 turns the boxed enum value into its number for ObjectTypeId,
                    // and ToString gives the constant's name for ObjectTypeValue. For example, a
                    // constant named A with value 3 produces the row (3, 'A'). Values are passed
                    // as parameters rather than pasted into the SQL text.
                    var parms = new Dictionary<string, object>() { { "ObjectTypeId", Convert.ToInt32(val) }, { "ObjectTypeValue", val.ToString() } };
                    BaseDAL.Execute(sql, parms);

                }
                catch (Exception)
                {
                }
            }

        }
        /// <summary>
        /// Creates KMI_Notification only when check_table_exist reports it missing; an existing
        /// table is left as it is, and no columns are added to it. Apart from the identity Id, only
        /// LowValue, HighValue and Message are nullable. Because no defaults are declared, every
        /// insert must supply UserId, RubricId, VisualUnitId, RangeType, CurrentValue, Processed,
        /// CreatedOn and ExpiredBy.
        /// </summary>
        public static void CreateKMINotificationTable()
        {
            bool bExists = check_table_exist("KMI_Notification");
            if (!bExists)
            {
                string sql = @"
                            SET ANSI_NULLS ON
                            SET QUOTED_IDENTIFIER ON
                            CREATE TABLE [dbo].[KMI_Notification](
	                            [Id]  [int] IDENTITY(1,1) NOT NULL,
	                            [UserId] [int] NOT NULL,
                                [RubricId] [int] NOT NULL,
                                [VisualUnitId] [int] NOT NULL,
                                [RangeType] [int] NOT NULL,
                                [CurrentValue] [float] NOT NULL,
                                [LowValue] [float],
                                [HighValue] [float],
                                [Processed] [bit] NOT NULL,
                                [CreatedOn] [datetime] NOT NULL,
                                [ExpiredBy] [datetime] NOT NULL,
                                [Message] [varchar](128),
                                PRIMARY KEY CLUSTERED
                            (
	                            [Id] ASC
                            )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
                            ) ON [PRIMARY]
                 ";

                BaseDAL.Execute(sql);
            }
            
        }

        /// <summary>
        /// Installs subproc_dimensionalize, createdimension, and dimensionalize as a wrapper, each
        /// only when check_sub_procedure_exist reports it missing. subproc_dimensionalize is
        /// created before createdimension even though it calls it. SQL Server resolves called
        /// procedure names at run time, so the creation succeeds and only the call needs
        /// createdimension to exist. Because scripts are sent only for missing procedures, editing
        /// a body here does not change a procedure already in the database.
        /// </summary>
        public static void Initialize_subproc_dimensionalize()
        {
            string sql = "";
            // Dimensionalize creation
            bool bProcExists = check_sub_procedure_exist("subproc_dimensionalize");
            if (!bProcExists)
            {
                // Builds a MERGE as text, using the placeholders ::replacenamedim::,
                // ::replacenamefield:: and ::replacenamesourcetable::, which REPLACE later swaps
                // for the three name parameters. The source is the distinct non-null field values
                // cast to nvarchar(128), excluding 'NUL', 'NULL' and the empty string. A @fileId
                // above 0 adds a fileId filter, and a non-empty @sourcefilter is appended after
                // 'and'. Values with no row whose ETLMatchValue equals them are inserted with
                // Available 1, plus FriendlyName unless @spaceoptimized is 1. OUTPUT copies the
                // new keys into #diminserted.
                sql = @"CREATE PROCEDURE [dbo].[subproc_dimensionalize] 
		                @dimname varchar(max), 
		                @sourcefieldname varchar(max), 
		                @sourcetablename varchar(max), 
		                @spaceoptimized int = 0,
		                @fileId int = 0, 
		                @sourcefilter varchar(1024) = ''
		
                AS
                BEGIN

                declare @status varchar(20)
                declare @startedOn datetime

                declare @mergesqltemplate varchar(max) = ''

                ---below create a template for the dimensionalizer

                set @mergesqltemplate = 'Merge ::replacenamedim:: dimname 
	                Using ( 
		                Select distinct cast(::replacenamefield:: as nvarchar(128))
		                as FieldValue from ::replacenamesourcetable:: 
		                where (1=1) and ::replacenamefield:: is not null and ::replacenamefield:: <> ''NUL'' and ::replacenamefield:: <> ''NULL'' and ::replacenamefield:: <> '''' '
                if (@fileId > 0)
                BEGIN
                set @mergesqltemplate = @mergesqltemplate  + 'and  fileId = ' + cast (@fileId as varchar(15))
                END
                if (@sourcefilter <> '')
                BEGIN
                set @mergesqltemplate = @mergesqltemplate  + 'and  '
                set @mergesqltemplate = @mergesqltemplate + @sourcefilter + ' '
                END
                set @mergesqltemplate = @mergesqltemplate +-- ')T  
	                ') 
	                Source on dimname.ETLMatchValue = Source.FieldValue 
	                when not matched then'
	                if(@spaceoptimized =1)
	                set @mergesqltemplate += 	' insert (Available, ETLMatchValue) Values( 1, Source.FieldValue) 
		                output INSERTED._key,'''', INSERTED.ETLMatchValue INTO #diminserted;'	
	                else	
	                set @mergesqltemplate += 	' insert (FriendlyName, Available, ETLMatchValue) Values(Source.FieldValue, 1, Source.FieldValue) 
		                output INSERTED._key, INSERTED.FriendlyName, INSERTED.ETLMatchValue INTO #diminserted;'

	                set @mergesqltemplate += '	
	                update
		                ::replacenamedim:: 
		                set ::replacenamedim::.ETLOutputKey = #diminserted._key 
			                from #diminserted 
			                where #diminserted._key = ::replacenamedim::._key
	                '




                ---- above created the template for dimensionalizer
                -----
                declare @execsql varchar(max) = ''

                declare @namedim varchar (50) = '::replacenamedim::'
                declare @namefield varchar (50) = '::replacenamefield::'
                declare @sourcetable varchar (50) = '::replacenamesourcetable::'

                set @execsql = REPLACE(@mergesqltemplate, @namedim, @dimname)
                set @execsql = REPLACE(@execsql, @namefield, @sourcefieldname)
                set @execsql = REPLACE(@execsql, @sourcetable, @sourcetablename)

                set @startedOn = GETDATE()

                exec createdimension @dimname, 'Y', @spaceoptimized

                CREATE TABLE #diminserted
                    (_key int,
                     FriendlyName nvarchar(max),
                     ETLMatchValue nvarchar(256),
                    );

                if (@fileId < 0)
                BEGIN
                    print @execsql
                END
                else
                BEGIN
                    exec (@execsql)
                END
                --print @execsql
                if @@error <> 0 set @status = 'FAILURE' else set @status = 'SUCCESS' 

                if @status = 'SUCCESS'
                begin
	                declare @dName varchar(20)
	                declare @dataInserted varchar(350)
	                declare @dataInserted1 varchar(30), @dataInserted2 varchar(30), @dataInserted3 varchar(30);
	                declare @count int=0
	                select @count=count(_key) from #diminserted
	                if @count=1
	                begin
		                select top 1 @dataInserted1=ETLMatchValue from #diminserted order by _key;
		                set @dataInserted = @dataInserted1+'.'
		                end
	                else if @count=2
	                begin
		                select top 1 @dataInserted1=ETLMatchValue from #diminserted order by _key;
		                select top 1 @dataInserted2 = ETLMatchValue from #diminserted where ETLMatchValue in (select top 2 ETLMatchValue from #diminserted order by _key) order by _key desc;
		                set @dataInserted = @dataInserted1+', '+@dataInserted2+'.'
		                end
	                else
	                begin
		                select top 1 @dataInserted1=ETLMatchValue from #diminserted order by _key;
		                select top 1 @dataInserted2 = ETLMatchValue from #diminserted where ETLMatchValue in (select top 2 ETLMatchValue from #diminserted order by _key) order by _key desc;
		                select top 1 @dataInserted3 = ETLMatchValue from #diminserted where ETLMatchValue in (select top 3 ETLMatchValue from #diminserted order by _key) order by _key desc;
		                set @dataInserted = @dataInserted1+', '+@dataInserted2+', '+@dataInserted3+',and more...'
		                end
	                set @dName = @dimname

	                end

                set @startedOn = GETDATE()

                set @execsql = ''

                drop table #diminserted
                --truncate table #diminserted	
                if @@error <> 0 set @status = 'FAILURE' else set @status = 'SUCCESS' 


                END
                ";
                // The batch then sets ETLOutputKey = _key for each inserted row. With
                // createdimension's seed rows at -1 and 0, the first merged value therefore gets
                // _key 1 and ETLOutputKey 1. createdimension runs first so the table exists.
                // #diminserted is created before exec so the dynamic batch can see it. A negative
                // @fileId prints the SQL instead of running it. Afterwards, the first three
                // inserted values by _key are joined into @dataInserted: keys 5, 6, 7, 8 give the
                // values for 5, 6 and 7 followed by ',and more...'.
                BaseDAL.Execute(sql);
            }

            // Create Dimension Sub Procedure
            bProcExists = check_sub_procedure_exist("createdimension");
            if (!bProcExists)
            {
                // createdimension creates @fulltabName only when OBJECT_ID returns NULL, using
                // _key IDENTITY(-1,1) so that numbering starts at -1; the space-optimized form has
                // no FriendlyName column. When @addindex is 'Y', it adds ix_ETL on ETLMatchValue,
                // the MERGE match column, including ETLOutputKey. It also adds ix_ETL_KEY on _key,
                // which includes FriendlyName only when that column exists.
                sql = @"create PROCEDURE [dbo].[createdimension] @fulltabName varchar(max), @addindex char = 'Y', @Spaceoptimized int =0
                        AS
                        BEGIN

	                        declare @status varchar(20)
	                        declare @startedOn datetime

	                        declare @checktablesql varchar(max) = ''
	                        set @checktablesql = @fulltabName
	                        declare @replacenamtable varchar(max) = '::replacenametable::'
	                        declare @execsql varchar(max) = ''
	                        declare @indexsql varchar(max) = ''
	                        IF object_id(@checktablesql) is  null
	                        --IF  NOT EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(@checktablesql) AND type in (N'U'))
	                        BEGIN
	                        if @Spaceoptimized =1
	                        set @execsql = 'CREATE TABLE ::replacenametable:: (
		                        [_key] [int] IDENTITY(-1,1) NOT NULL,
                        --		[FriendlyName] [nvarchar](128) NULL,
		                        [ETLMatchValue] [nvarchar](128) NULL,
		                        [ETLOutputKey] [int] NULL,
		                        [Available] [bit] NULL
		                ) ON [PRIMARY]'
	                        else

		                        set @execsql = 'CREATE TABLE ::replacenametable:: (
		                        [_key] [int] IDENTITY(-1,1) NOT NULL,
		                        [FriendlyName] [nvarchar](128) NULL,
		                        [ETLMatchValue] [nvarchar](128) NULL,
		                        [ETLOutputKey] [int] NULL,
		                        [Available] [bit] NULL
		                ) ON [PRIMARY]'

		                        set @execsql = REPLACE(@execsql, @replacenamtable, @fulltabName)
		                        set @startedOn = GETDATE()

		                        exec (@execsql)
		
		                        if @@error <> 0 set @status = 'FAILURE' else set @status = 'SUCCESS' 
		                        --exec dbo.LogMessage 0, 'Create Dimension', @fulltabName, @status, @startedOn

		                        IF (@addindex = 'Y')
		                        BEGIN
			                        set @indexsql = 'CREATE NONCLUSTERED INDEX [ix_ETL] ON ::replacenametable:: (	[ETLMatchValue] ASC)
								                        INCLUDE ( [ETLOutputKey]) 
								                        WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, SORT_IN_TEMPDB = OFF, IGNORE_DUP_KEY = OFF, 
								                        DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]'
			                        set @indexsql = REPLACE(@indexsql, @replacenamtable, @fulltabName)
			                        set @startedOn = GETDATE()
			                        exec (@indexsql)
			                        if @@error <> 0 set @status = 'FAILURE' else set @status = 'SUCCESS' 

			                        set @indexsql = 'CREATE NONCLUSTERED INDEX [ix_ETL_KEY] ON ::replacenametable:: (	[_key] ASC)'
			                        if @Spaceoptimized =1 set @indexsql += ' 'else		set @indexsql += ' INCLUDE ( [friendlyname]) '
			                        set @indexsql += ' WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, SORT_IN_TEMPDB = OFF, IGNORE_DUP_KEY = OFF, 
								                        DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]'
			                        set @indexsql = REPLACE(@indexsql, @replacenamtable, @fulltabName)
			                        set @startedOn = GETDATE()
			                        print(@indexsql)
			                        exec (@indexsql)
			                        if @@error <> 0 set @status = 'FAILURE' else set @status = 'SUCCESS' 

			                        --exec HL_MONF_LOAD.dbo.LogMessage 0, 'Create Index', @fulltabName, @status, @startedOn
			
			                        -- add index on ETLMatchValue
			                        -- Add index on FriendlyName
			                        -- Id not need an index, already indexes
		                        END		

	                        END
	                        declare @sql nvarchar (1024) =  N'select @cnt=count(*) from ' +  @fulltabName	
	                        declare @cnt int =0
	                        exec sp_executesql @sql, N'@cnt int output', @cnt output;
	                        if @cnt =0
	                        begin	
	                            if @Spaceoptimized =1	 
		                        set @execsql = 'INSERT INTO ::replacenametable::
			                            ( -- [FriendlyName],
			                            [ETLMatchValue]
			                            ,[ETLOutputKey]
			                            ,[Available])
		                            VALUES
			                            (''Unknown'',-1,1), (''Reserved'',0,0) '
	                            else 
		                        set @execsql = 'INSERT INTO ::replacenametable::
			                            ([FriendlyName]
			                            ,[ETLMatchValue]
			                            ,[ETLOutputKey]
			                            ,[Available])
		                            VALUES
			                            (''Unknown'',null,-1,1), (''Reserved'',null,0,0) '



			                        set @execsql = REPLACE(@execsql, @replacenamtable, @fulltabName)
			                        set @startedOn = GETDATE()
			                        print @execsql
			                        exec (@execsql)
			                        if @@error <> 0 set @status = 'FAILURE' else set @status = 'SUCCESS' 
		                        end
                        END";
                // Whether the table is new or already existed, the procedure counts its rows
                // through sp_executesql with an output parameter. Only when the count is 0 does it
                // seed 'Unknown' with ETLOutputKey -1 and 'Reserved' with ETLOutputKey 0 and
                // Available 0; on a fresh table these get _key -1 and 0, matching their output
                // keys. In the space-optimized form the labels go into ETLMatchValue, so a source
                // value 'Unknown' or 'Reserved' matches them in the MERGE. Otherwise they go into
                // FriendlyName with a NULL ETLMatchValue, which no source value equals.
                BaseDAL.Execute(sql);
            }

            // Dimensionalize procedure
            bProcExists = check_sub_procedure_exist("dimensionalize");
            if (!bProcExists)
            {
                // dimensionalize takes the same six parameters with the same defaults and passes
                // them on positionally to subproc_dimensionalize, so both procedures must keep
                // their parameters in the same order.
                sql = @"create PROCEDURE [dbo].[dimensionalize] 
		                @dimname varchar(max), 
		                @sourcefieldname varchar(max), 
		                @sourcetablename varchar(max), 
		                @spaceoptimized int = 0,
		                @fileId int = 0, 
		                @sourcefilter varchar(1024) = ''
		
                AS
                BEGIN

                EXEC	[dbo].[subproc_dimensionalize]	@dimname,@sourcefieldname,	@sourcetablename ,	@spaceoptimized ,@fileId ,	@sourcefilter
                END
                ";
                BaseDAL.Execute(sql);
            }
        }
    }
}
