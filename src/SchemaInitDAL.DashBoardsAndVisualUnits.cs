
/*
 * Creates and extends the SQL Server tables that store dashboards, their visual units, and
 * per-user and per-role settings for both, using four static methods of the shared SchemaInitDAL
 * partial class. Each method pairs a full CREATE TABLE script, given to check_create_table with
 * the table name, with later ALTER scripts given to check_add_column with the table and column
 * names. This lets the same call serve an empty database and a table that lacks some listed
 * columns. Some statements always run, such as the ALTER COLUMN, the MERGE and the final Execute
 * in Initialize_UVUSchema. Those must stay valid when repeated.
 */
namespace ValtaTo.DataLayer
{
    public partial class SchemaInitDAL : BaseDAL
    {
        /// <summary>
        /// Sets up the dashboard layout tables. A single check_create_table call, keyed on the
        /// DashBoardDetail name, carries the scripts for two tables.
        /// </summary>
        public static void Initialize_DashboardDetailSchema()
        {
            // The script holds two CREATE TABLE statements separated by a semicolon. RoleDashBoard
            // gets no check of its own here, so it is only created through this DashBoardDetail
            // script.
            check_create_table("DashBoardDetail", @"SET ANSI_NULLS ON
                                            SET QUOTED_IDENTIFIER ON
                                            CREATE TABLE [dbo].[DashBoardDetail](
	                                            [Id] [int] IDENTITY(1,1) NOT NULL,
	                                            [DashBoardId] [int] NOT NULL,
	                                            [VisualUnitId] [int] NOT NULL,
	                                            [DisplayOrder] [int] NOT NULL,
                                             CONSTRAINT [PK_DashBoardDetails] PRIMARY KEY CLUSTERED 
                                            (
	                                            [Id] ASC
                                            )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
                                            ) ON [PRIMARY]
                                            ;
                                            CREATE TABLE [dbo].[RoleDashBoard](
	                                            [Id] [int] IDENTITY(1,1) NOT NULL,
	                                            [RoleId] [int] NOT NULL,
	                                            [DashBoardId] [int] NOT NULL,
                                             CONSTRAINT [PK_RoleDashBoard] PRIMARY KEY CLUSTERED 
                                            (
	                                            [Id] ASC
                                            )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
                                            ) ON [PRIMARY]");
         

        }
        /// <summary>
        /// Creates UserDashBoard, then adds two columns that a table built from a shorter
        /// definition may lack. The first goes through check_add_column and the second through an
        /// explicit existence check.
        /// </summary>
        public static void Initialize_UserDashboardSchema()
        {
            // The create script already includes rgborname_color and RoleId. On a newly created
            // table, the column steps below therefore find both columns present.
            check_create_table("UserDashBoard", @"   SET ANSI_NULLS ON
                                        SET QUOTED_IDENTIFIER ON
                                        CREATE TABLE [dbo].[UserDashBoard](
	                                        [Id] [int] IDENTITY(1,1) NOT NULL,
	                                        [UserId] [int] NOT NULL,
	                                        [DashBoardId] [int] NOT NULL,
	                                        [DisplayOrder] [int] NOT NULL,
	                                        [ShareType] [nvarchar](15) NOT NULL,
	                                        [SharedBy] [int] NOT NULL,
	                                        [SharedOn] [datetime] NOT NULL,
	                                        [LastAccessedOn] [datetime] NULL,
                                            [rgborname_color] [varchar](128) NULL,
                                              [RoleId] int not null default -1
                                         CONSTRAINT [PK_UserDashBoard] PRIMARY KEY CLUSTERED 
                                        (
	                                        [Id] ASC
                                        )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
                                        ) ON [PRIMARY]");

            // SQL Server rejects ADD for a column name that already exists. This statement is
            // therefore handed over together with the table and column names rather than run
            // directly.
            var addcol = @"ALTER TABLE [dbo].[UserDashBoard] ADD rgborname_color VARCHAR(128);";
            check_add_column("UserDashBoard", "rgborname_color", addcol);

            // RoleId is guarded inline with check_column_exist instead of check_add_column.
            // Because the column is NOT NULL with a default, SQL Server fills every existing row
            // with -1 when it is added.
            if (!check_column_exist("UserDashBoard", "RoleId"))
            {
                // Adding a NOT NULL column to a table that has rows works only because of the
                // default. Without "default -1", the ALTER would fail on any non-empty
                // UserDashBoard.
                string sqlc2 = @"Alter table UserDashBoard
                    Add RoleId  int not null default -1;";

                Execute(sqlc2);
            }
        }

        /// <summary>
        /// Creates VisualUnit, VisualUnitCode and VisualUnitDetail in that order. After each
        /// create, it adds the columns that an existing table might be missing.
        /// </summary>
        public static void Initialize_VisualUnitSchema()
        {
            // Available is a computed column and is never written. Preview 'Y' gives 0, while 'N'
            // gives 1. A NULL Preview also gives 1, because NULL='Y' is not true and falls to the
            // ELSE branch.
            var createsql = @"SET ANSI_NULLS ON
                                    SET QUOTED_IDENTIFIER ON
                                    SET ANSI_PADDING ON
                                    CREATE TABLE [dbo].[VisualUnit](
	                                    [Id] [int] IDENTITY(1,1) NOT NULL,
	                                    [Name] [varchar](100) NULL,
	                                    [Description] [varchar](255) NOT NULL,
	                                    [ViewerType] [int] NOT NULL,
	                                    [UserId] [int] NOT NULL,
	                                    [Deleted] [char](1) NOT NULL,
	                                    [Preview] [char](1) NULL,
	                                    [CreatedOn] [datetime] NOT NULL,
	                                    [LastUpdatedOn] [datetime] NOT NULL,
	                                    [RefreshInterval] [int] NOT NULL,
	                                    [PrivacyLock] [int] NOT NULL,
	                                    [UpdatedByUserId] [int] NULL,
	                                    [AppGUID] [varchar](200) NULL,
	                                    [AllowDrillThru] [varchar](5) NOT NULL,
	                                    [Available]  AS (case when [Preview]='Y' then (0) else (1) end),
	                                    [ChartSortOrder] [smallint] NOT NULL,
	                                    [ShowChartAnimation] [char](1) NOT NULL,
	                                    [ShowChartDataLabel] [char](1) NOT NULL DEFAULT ('N'),
                                        [ShowChartZeroValue] [char](1) NOT NULL DEFAULT ('N'),
	                                    [ShowChartSummation] [char](1) NOT NULL,
	                                    [CategoryMetaDataId] [int] NOT NULL,
	                                    [FilterMetaDataId] [int] NOT NULL,
	                                    [SeriesMetaDataId] [int] NOT NULL,
	                                    [CategoryMetaDataBinId] [int] NOT NULL,
	                                    [FilterMetaDataBinId] [int] NOT NULL,
	                                    [SeriesMetaDataBinId] [int] NOT NULL,
	                                    [ShowGrandTotals] [char](1) NOT NULL,
	                                    [ShowTablePercentages] [char](1) NOT NULL,
	                                    [ShowTableZeroValues] [char](1) NOT NULL,
                                        [ShowRepeatedRows] [char](1) NOT NULL, 
                                        [ShowSubTotals] [char](1) NOT NULL, 
                                        [ShowPercentageTrend] [char](1) NULL,
                                        DrillthruPageSize int NOT NULL default 10
                                     CONSTRAINT [PK_VisualUnit] PRIMARY KEY CLUSTERED 
                                    (
	                                    [Id] ASC
                                    )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
                                    ) ON [PRIMARY]
                                    SET ANSI_PADDING OFF
                                    ALTER TABLE [dbo].[VisualUnit] ADD  CONSTRAINT [DF_VisualUnit_Deleted]  DEFAULT ('N') FOR [Deleted]
                                    ALTER TABLE [dbo].[VisualUnit] ADD  CONSTRAINT [DF_VisualUnit_Preview]  DEFAULT ('N') FOR [Preview]
                                    ALTER TABLE [dbo].[VisualUnit] ADD  CONSTRAINT [DF_VisualUnit_CreatedOn]  DEFAULT (getdate()) FOR [CreatedOn]
                                    ALTER TABLE [dbo].[VisualUnit] ADD  CONSTRAINT [DF_VisualUnit_LastUpdatedOn]  DEFAULT (getdate()) FOR [LastUpdatedOn]
                                    ALTER TABLE [dbo].[VisualUnit] ADD  CONSTRAINT [DF_VisualUnit_PrivacyLock]  DEFAULT ((0)) FOR [PrivacyLock]
                                    ALTER TABLE [dbo].[VisualUnit] ADD  CONSTRAINT [DF_VisualUnit_AllowDrillThru]  DEFAULT ('Y') FOR [AllowDrillThru]
                                    ALTER TABLE [dbo].[VisualUnit] ADD  DEFAULT ((3)) FOR [ChartSortOrder]
                                    ALTER TABLE [dbo].[VisualUnit] ADD  DEFAULT ('N') FOR [ShowChartAnimation]
                                    ALTER TABLE [dbo].[VisualUnit] ADD  DEFAULT ('N') FOR [ShowChartSummation]
                                    ALTER TABLE [dbo].[VisualUnit] ADD  DEFAULT ((-1)) FOR [CategoryMetaDataId]
                                    ALTER TABLE [dbo].[VisualUnit] ADD  DEFAULT ((-1)) FOR [FilterMetaDataId]
                                    ALTER TABLE [dbo].[VisualUnit] ADD  DEFAULT ((-1)) FOR [SeriesMetaDataId]
                                    ALTER TABLE [dbo].[VisualUnit] ADD  DEFAULT ((-1)) FOR [CategoryMetaDataBinId]
                                    ALTER TABLE [dbo].[VisualUnit] ADD  DEFAULT ((-1)) FOR [FilterMetaDataBinId]
                                    ALTER TABLE [dbo].[VisualUnit] ADD  DEFAULT ((-1)) FOR [SeriesMetaDataBinId]
                                    ALTER TABLE [dbo].[VisualUnit] ADD  DEFAULT ('Y') FOR [ShowGrandTotals]
                                    ALTER TABLE [dbo].[VisualUnit] ADD  DEFAULT ('N') FOR [ShowTablePercentages]
                                    ALTER TABLE [dbo].[VisualUnit] ADD  DEFAULT ('Y') FOR [ShowTableZeroValues]
                                    ALTER TABLE [dbo].[VisualUnit] ADD  DEFAULT ('N') FOR [ShowRepeatedRows]
                                    ALTER TABLE [dbo].[VisualUnit] ADD  DEFAULT ('N') FOR [ShowSubTotals]
                               ;";

            // On a fresh table the create script already defines DrillthruPageSize but not
            // EnableAutoNavigation. Only the latter is new in the steps below.
            check_create_table("VisualUnit", createsql);

            // The inline "default 1" creates a default constraint with a system-generated name.
            // Because the column is NOT NULL, existing rows are set to 1 when it is added.
            var addcol = @"ALTER TABLE [dbo].[VisualUnit] ADD  EnableAutoNavigation bit NOT NULL default 1";
            check_add_column("VisualUnit", "EnableAutoNavigation", addcol);
            // SQL Server allows one default constraint per column. The named
            // defaultEnableAutoNavigation constraint in this script therefore cannot coexist with
            // the unnamed one from the ADD above. The expected default text "1" is passed so that
            // an existing default can be compared first.
            UpdateConstraint("VisualUnit", "EnableAutoNavigation", "1", "ALTER TABLE dbo.VisualUnit ADD CONSTRAINT defaultEnableAutoNavigation DEFAULT 1 FOR [EnableAutoNavigation];");

            // Existing VisualUnit rows receive 10 when this column is added, because it is NOT
            // NULL with a default.
            addcol = @"ALTER TABLE [dbo].[VisualUnit] ADD  DrillthruPageSize int NOT NULL default 10";
            check_add_column("VisualUnit", "DrillthruPageSize", addcol);

            // VisualUnitCode holds the varchar(max) SQL text. TEXTIMAGE_ON places those large
            // values on the PRIMARY filegroup. Rows point at VisualUnit through fk_vu, but no
            // foreign key or primary key is declared here.
            var createcodesql = @"CREATE TABLE [dbo].[VisualUnitCode](
	                                    [_key] [int] IDENTITY(1,1) NOT NULL,
	                                    [fk_vu] [int] NOT NULL,
	                                    [CustomSQL] [varchar](max) NULL,
	                                    [CustomDTSSQL] [varchar](max) NULL
                                    ) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]";

            check_create_table("VisualUnitCode", createcodesql);

            // Several columns here are NOT NULL with defaults that are added only after the
            // CREATE: AxisSubType 0, BusinessParameterId 0, SingleValueReportId 0 and MeasureSetId
            // -1. Inserts that omit them depend on those ALTERs having run in the same script.
            var vud = @"
                        SET ANSI_NULLS ON
                        SET QUOTED_IDENTIFIER ON
                        SET ANSI_PADDING ON
                        CREATE TABLE[dbo].[VisualUnitDetail](
                        [Id][int] IDENTITY(1,1) NOT NULL,
                        [VisualUnitId] [int] NOT NULL,
                        [MetaDataId] [int] NOT NULL,
                        [AxisType] [char](1) NOT NULL,
                        [MetaDataFilterId] [int] NULL,
                        [FilterValue] [nvarchar](max) NULL,
                        [FilterValueType] [varchar](10) NULL,
                        [FilterValueListId] [int] NULL,
                        [DisplayOrder] [int] NOT NULL,
                        [AggregateFunction] [varchar](128) NULL,
                        [MetaDataBinId] [int] NULL,
                        [RubricId] [int] NULL,
                        [FilterDisplayText] [nvarchar](max) NULL,
                        [DrillThruSetId] [int] NULL,
                        [DefaultTargetId] [int] NOT NULL,
                        [AxisSubType] [tinyint] NOT NULL,
                        [BusinessParameterId] [int] NOT NULL,
                        [SingleValueReportId] [int] NOT NULL,
                        [AggregateFunction_] [varchar](128) NULL,
                        [MeasureSetId] [int] NOT NULL,
                        [availableForRefinement] [bit] DEFAULT (0),
                        [InputFilterType] [int] NOT NULL DEFAULT(0),
                        [SortColumns] [varchar](1024) NULL,
                        CONSTRAINT[PK_VisualUnitDetails] PRIMARY KEY CLUSTERED
                        (
                            [Id] ASC
                        )WITH(PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON[PRIMARY]
                        ) ON[PRIMARY] TEXTIMAGE_ON[PRIMARY]
                        SET ANSI_PADDING OFF
                        ALTER TABLE[dbo].[VisualUnitDetail] ADD DEFAULT((0)) FOR[AxisSubType]
                        ALTER TABLE[dbo].[VisualUnitDetail] ADD DEFAULT((0)) FOR[BusinessParameterId]
                        ALTER TABLE[dbo].[VisualUnitDetail] ADD CONSTRAINT[DF_VisualUnitDetail_SingleValueReportId]  DEFAULT((0)) FOR[SingleValueReportId]
                        ALTER TABLE[dbo].[VisualUnitDetail] ADD CONSTRAINT[DF_VisualUnitDetail_MeasureSetId]  DEFAULT((-1)) FOR[MeasureSetId]
                    ";

            // The table is created with availableForRefinement, InputFilterType and SortColumns
            // already present. The three add steps below matter only for a VisualUnitDetail table
            // that lacks them.
            check_create_table("VisualUnitDetail", vud);

            // This column is nullable. Adding it with DEFAULT(0) and no WITH VALUES leaves
            // existing rows NULL, and only rows inserted later get 0.
            var addvudcol = @"ALTER TABLE [dbo].[VisualUnitDetail] ADD availableForRefinement bit DEFAULT(0)";
            check_add_column("VisualUnitDetail", "availableForRefinement", addvudcol);

            // Unlike availableForRefinement, this column is NOT NULL. Adding it therefore sets
            // every existing row's InputFilterType to 0.
            addvudcol = @"ALTER TABLE [dbo].[VisualUnitDetail] ADD InputFilterType int not null DEFAULT(0)";
            check_add_column("VisualUnitDetail", "InputFilterType", addvudcol);
            // A nullable column with no default, so existing rows get NULL SortColumns.
            addvudcol = @"ALTER TABLE [dbo].[VisualUnitDetail] ADD  SortColumns [varchar](1024) NULL";
            check_add_column("VisualUnitDetail", "SortColumns", addvudcol);
        }

        /// <summary>
        /// Builds the per-user visual unit tables, brings UserVisualUnit up to its full column set,
        /// converts stacked charts once, and seeds missing UserVisualUnit rows from
        /// UserVisualUnitDetail. The order matters: the ShowStacked existence flag is read before
        /// that column is added, and the MERGE relies on the defaults declared for UserVisualUnit.
        /// </summary>
        public static void Initialize_UVUSchema()
        {
            // The three *MetaDataBinId columns are NOT NULL and get their -1 defaults only from
            // the ALTERs at the end of this script. The MERGE below inserts just UserId and
            // VisualUnitId, so those defaults must exist for it to succeed.
            string sql = @"SET ANSI_NULLS ON
                            SET QUOTED_IDENTIFIER ON
                            SET ANSI_PADDING ON
                            CREATE TABLE [dbo].[UserVisualUnit](
	                            [Id] [int] IDENTITY(1,1) NOT NULL,
	                            [UserId] [int] NOT NULL,
	                            [VisualUnitId] [int] NOT NULL,
	                            [ViewerType] [int] NULL,
	                            [Collapsed] [char](1) NULL,
	                            [CategoryMetaDataId] [int] NULL,
	                            [SeriesMetaDataId] [int] NULL,
	                            [FilterMetaDataId] [int] NULL,
	                            [IncludeInEmail] [char](1) NULL,
	                            [CategoryMetaDataBinId] [int] NOT NULL,
	                            [SeriesMetaDataBinId] [int] NOT NULL,
	                            [FilterMetaDataBinId] [int] NOT NULL,
	                            [ShowChartSummation] [varchar](5) NULL,
	                            [ChartSortOrder] [smallint] NULL,
	                            [ShowChartAnimation] [char](1) NULL,
	                            [ShowChartDataLabel] [char](1) NULL,
                                [ShowChartZeroValue] [char](1) NULL,
	                            [ShowTableZeroValues] [char](1) NULL,
	                            [ShowTablePercentages] [char](1) NULL,
                                [ShowStacked] [char](1) NULL,
	                            [ShowGrandTotals] [char](1) NULL,   
                                [ShowRepeatedRows] [char](1) NULL,
                                [ShowSubTotals] [char](1) NULL,
	                            [MyFav] [int] NULL,
                                [ShowGrandTotalRow] [char](1),
                                [ShowGrandTotalCol] [char](1),
                                [ShowNullOrEmpty] [char](1),
                                [ShowPercentageTrend] [char](1) NULL,
                                CONSTRAINT [PK_UserVisualUnit] PRIMARY KEY CLUSTERED 
                            (
	                            [Id] ASC
                            )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
                            ) ON [PRIMARY]
                            SET ANSI_PADDING OFF
                            ALTER TABLE [dbo].[UserVisualUnit] ADD  CONSTRAINT [DF_UserVisualUnit_CategoryMetaDataBinId]  DEFAULT ((-1)) FOR [CategoryMetaDataBinId]
                            ALTER TABLE [dbo].[UserVisualUnit] ADD  CONSTRAINT [DF_UserVisualUnit_SeriesMetaDataBinId]  DEFAULT ((-1)) FOR [SeriesMetaDataBinId]
                            ALTER TABLE [dbo].[UserVisualUnit] ADD  CONSTRAINT [DF_UserVisualUnit_FilterMetaDataBinId]  DEFAULT ((-1)) FOR [FilterMetaDataBinId]
                            ALTER TABLE [dbo].[UserVisualUnit] ADD  CONSTRAINT [DF_UserVisualUnit_ShowChartSummation]  DEFAULT ('N') FOR [ShowChartSummation]
                            ALTER TABLE [dbo].[UserVisualUnit] ADD  CONSTRAINT [DF_UserVisualUnit_ChartSortOrder]  DEFAULT ((3)) FOR [ChartSortOrder]
                            ALTER TABLE [dbo].[UserVisualUnit] ADD  DEFAULT ('N') FOR [ShowChartAnimation]
                            ALTER TABLE [dbo].[UserVisualUnit] ADD  DEFAULT ('Y') FOR [ShowTableZeroValues]
                            ALTER TABLE [dbo].[UserVisualUnit] ADD  DEFAULT ('N') FOR [ShowTablePercentages]
                            ALTER TABLE [dbo].[UserVisualUnit] ADD  DEFAULT ('Y') FOR [ShowGrandTotals]
                            ALTER TABLE [dbo].[UserVisualUnit] ADD  DEFAULT ('N') FOR [ShowRepeatedRows]
                            ALTER TABLE [dbo].[UserVisualUnit] ADD  DEFAULT ('N') FOR [ShowSubTotals]
                            ALTER TABLE [dbo].[UserVisualUnit] ADD  DEFAULT ('N') FOR [ShowStacked]
                            ALTER TABLE [dbo].[UserVisualUnit] ADD  DEFAULT (NULL) FOR [MyFav]
                            ALTER TABLE [dbo].[UserVisualUnit] ADD  DEFAULT ('Y') FOR [ShowGrandTotalRow]
                            ALTER TABLE [dbo].[UserVisualUnit] ADD  DEFAULT ('Y') FOR [ShowGrandTotalCol]
                            ALTER TABLE [dbo].[UserVisualUnit] ADD  DEFAULT ('Y') FOR [ShowNullOrEmpty]
                            ALTER TABLE [dbo].[UserVisualUnit] ADD  DEFAULT ('N') FOR [ShowPercentageTrend]";

            // The table is created with every column the add steps below name, including
            // ShowStacked. On a newly created table the stacked-chart conversion is therefore
            // skipped.
            check_create_table("UserVisualUnit", sql);

            // Passes the expected default "('N')" and a script for a named default. One default
            // per column is allowed, so the named constraint can only be added when no other
            // default is on ShowRepeatedRows.
            UpdateConstraint("UserVisualUnit", "ShowRepeatedRows", "('N')", "ALTER TABLE dbo.UserVisualUnit ADD CONSTRAINT defaultRepeatedRowsUVU DEFAULT ('N') FOR [ShowRepeatedRows];");
            // This step works on VisualUnit from inside the user method. It relies on that table,
            // created by Initialize_VisualUnitSchema, already being present when this runs.
            UpdateConstraint("VisualUnit", "ShowRepeatedRows", "('N')", "ALTER TABLE dbo.VisualUnit ADD CONSTRAINT defaultRepeatedRowsVU DEFAULT ('N') FOR [ShowRepeatedRows];");

            // NOT FOR REPLICATION on the identity lets replication agents insert explicit Id
            // values without moving the identity seed.
            var sql3 = @"    CREATE TABLE [dbo].[UserVisualUnitDetail](
	                    [Id] [int] IDENTITY(1,1) NOT FOR REPLICATION NOT NULL,
	                    [UserId] [int] NOT NULL,
	                    [VisualUnitId] [int] NOT NULL,
	                    [MetaDataId] [int] NOT NULL,
	                    [AxisType] [char](1) NOT NULL,
	                    [RubricId] [int] NOT NULL,
                        [AggregateFunction][nvarchar](64),
                        CONSTRAINT [PK_UserVisualUnitDetail] PRIMARY KEY CLUSTERED 
                        (
	                        [Id] ASC
                        )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
                        ) ON [PRIMARY]; ";

            check_create_table("UserVisualUnitDetail", sql3);

            // AggregateFunction is in the create script. The ADD is only for a
            // UserVisualUnitDetail table that lacks it, and it adds a nullable nvarchar(64).
            var sql5 = @"ALTER TABLE UserVisualUnitDetail ADD AggregateFunction nvarchar(64)";
            check_add_column("UserVisualUnitDetail", "AggregateFunction", sql5);

            // SubVisualUnitId uses -1 as its default. The same value is used when the column is
            // added to an existing table further down.
            var sql4 = @"    CREATE TABLE [dbo].[UserVisualUnitTarget](
	                    [Id] [int] IDENTITY(1,1) NOT NULL,
	                    [UserId] [int] NOT NULL,
	                    [VisualUnitId] [int] NOT NULL,
	                    [MetaDataId] [int] NOT NULL,
	                    [AggregateFunction] [nvarchar](24) NOT NULL,
	                    [TargetId] [int] NOT NULL,
                        [SubVisualUnitId] [int] NOT NULL default (-1) 
                        
                        CONSTRAINT [PK_UserVisualUnitTarget] PRIMARY KEY CLUSTERED 
                    (
	                    [Id] ASC
                    )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
                    ) ON [PRIMARY]";

            check_create_table("UserVisualUnitTarget", sql4);

            // Nullable with a NULL default, so rows present when the column is added keep MyFav
            // NULL.
            string addcol_line_myfav = @"ALTER TABLE UserVisualUnit ADD MyFav INT DEFAULT NULL";

            check_add_column("UserVisualUnit", "MyFav", addcol_line_myfav);

            // A bare "char" in a column definition means char(1). Here the column is NOT NULL with
            // 'Y', so existing rows become 'Y'. In the create script the same column is nullable
            // with a 'Y' default.
            string addcol_line = @"alter table UserVisualUnit add ShowGrandTotals char NOT NULL DEFAULT ('Y')";

            check_add_column("UserVisualUnit", "ShowGrandTotals", addcol_line);

            // Added as a nullable char(1) with no default. The ALTER COLUMN at the end of the
            // method restates the same type and nullability.
            string addcol_line1 = @"alter table UserVisualUnit add ShowChartDataLabel char(1) NULL";

            check_add_column("UserVisualUnit", "ShowChartDataLabel", addcol_line1);
            // Existing rows get 'N' because the column is NOT NULL with a default. The same
            // applies to ShowChartZeroValue just below.
            string addcol_line2 = @"alter table UserVisualUnit add ShowPercentageTrend char NOT NULL DEFAULT ('N')";

            check_add_column("UserVisualUnit", "ShowPercentageTrend", addcol_line2);

            string addcol_line3 = @"alter table UserVisualUnit add ShowChartZeroValue char NOT NULL DEFAULT ('N')";

            check_add_column("UserVisualUnit", "ShowChartZeroValue", addcol_line3);

            // ShowStacked is added as NOT NULL with 'N'. Right after the add, every existing
            // UserVisualUnit row reads 'N', until the conversion below changes some of them.
            string addcol_line4 = @"alter table UserVisualUnit add ShowStacked char NOT NULL DEFAULT ('N')";
            // z is read before check_add_column, so it records whether ShowStacked existed before
            // this call. It is false only when the column is about to be introduced here, and it
            // is true on a fresh table or on any later run.
            var z = check_column_exist("UserVisualUnit", "ShowStacked");
            check_add_column("UserVisualUnit", "ShowStacked", addcol_line4);

            // This runs on every call without a check. If the column is already nvarchar(24) NOT
            // NULL, as the create script makes it, the statement changes nothing. On other data,
            // SQL Server refuses the change if any row holds NULL, or a value that nvarchar(24)
            // cannot hold.
            sql5 = @"alter table UserVisualUnitTarget ALTER COLUMN AggregateFunction nvarchar(24) NOT NULL";
            runsql(sql5);

            // Existing target rows receive -1 for SubVisualUnitId when the column is added.
            var addcol_line5 = @"alter table UserVisualUnitTarget add SubVisualUnitId int NOT NULL default (-1)";
            check_add_column("UserVisualUnitTarget", "SubVisualUnitId", addcol_line5);

            // The conversion is tied to the run that first adds ShowStacked. Rows that had just
            // been given 'N' can then be switched before anything else writes to the column.
            if (z == false)
            {
                // For example, a row with ViewerType 4 and the new default ShowStacked 'N' becomes
                // ViewerType 7 with ShowStacked 'Y'. Rows with any other ViewerType keep 'N'.
                var str = "UPDATE UserVisualUnit SET ViewerType = 7, ShowStacked = 'Y' WHERE ViewerType = 4";
                check_insert_row_exist("UserVisualUnit", "ViewerType", "-1", str);
            }

            // Existing rows get 'N' for ShowRepeatedRows, and the same holds for ShowSubTotals
            // next. Both are NOT NULL with an 'N' default.
            string addcol_line7 = @"alter table UserVisualUnit add ShowRepeatedRows char NOT NULL DEFAULT ('N')";
            check_add_column("UserVisualUnit", "ShowRepeatedRows", addcol_line7);

            string addcol_line6 = @"alter table UserVisualUnit add ShowSubTotals char NOT NULL DEFAULT ('N')";
            check_add_column("UserVisualUnit", "ShowSubTotals", addcol_line6);

            // Builds the distinct (UserId, VisualUnitId) pairs from detail rows whose RubricId
            // matches a Rubric Id, and inserts only pairs with no UserVisualUnit row yet. For
            // example, details (5,12,rubric 1), (5,12,rubric 2) and (5,13,no such rubric) yield
            // only (5,12). That pair is inserted once, and a second run matches it and inserts
            // nothing. Every other column is filled from its default or left NULL.
            string mergesql = @"MERGE INTO UserVisualUnit AS target
                    USING (
                        SELECT DISTINCT UVD.UserId, UVD.VisualUnitId
                        FROM UserVisualUnitDetail AS UVD
                        INNER JOIN Rubric  RD ON RD.Id = UVD.RubricId 
                    ) AS source
                    ON target.UserId = source.UserId AND target.VisualUnitId = source.VisualUnitId
                    WHEN NOT MATCHED THEN
                        INSERT (UserId, VisualUnitId)
                        VALUES (source.UserId, source.VisualUnitId);";
            // This runs on every call. It needs a Rubric table with an Id column to be present in
            // the database when it executes.
            runsql(mergesql);

            // Applied unconditionally at the end. It leaves ShowChartDataLabel as a nullable
            // char(1) whichever way the column was first created.
            sql = @"alter table UserVisualUnit  alter column ShowChartDataLabel char(1) null";

            Execute(sql);
        }
    }
}
