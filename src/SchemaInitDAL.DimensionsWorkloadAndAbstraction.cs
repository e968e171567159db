/*
 * Builds and upgrades the SQL Server schema for three areas: the dimension catalog
 * (App_DimensionList, App_DimensionFields, AppGuidMap), workload requests (the wlm_ tables, two
 * views and five VisualUnit rows), and the ALObjects table. Each public static method runs its
 * statements in a fixed order. It creates a table, then seeds or alters it, passing each script to
 * a check_ helper along with the table, column or key value involved, or running it directly
 * through BaseDAL.Execute. Rows seeded into App_DimensionList are read back by Guid or TableName
 * to get their identity Id, and that Id keys the App_DimensionFields rows. Several ALTER
 * statements repeat column definitions already in the CREATE scripts, so the two must be edited
 * together.
 */
using ValtaTo.DataTransferObjects;

namespace ValtaTo.DataLayer;

public partial class SchemaInitDAL : BaseDAL
{
    #region dim Schema
    /// <summary>
    /// Later steps read the Ids of rows inserted by earlier steps, so the blocks cannot be
    /// reordered freely. For example, the field rows for the project dimension need its
    /// App_DimensionList row to exist first.
    /// </summary>
    public static void Initialize_DimensionSchema()
    {
        // This script already declares Available as bit, plus DisplayRows with the named default
        // df_displayrowsdefault and DimNotify. Keep it in step with the ALTER statements further
        // down that add those columns, compare that constraint name and convert Available to bit.
        string sqlQuery = @" SET ANSI_NULLS ON
                            SET QUOTED_IDENTIFIER ON
                            SET ANSI_PADDING ON
                            CREATE TABLE [dbo].[App_DimensionList](
	                            [Id] [int] IDENTITY(1,1) NOT NULL,
	                            [Guid] [nvarchar](50) NOT NULL,
	                            [Name] [nvarchar](100) NOT NULL,
	                            [Description] [nvarchar](255) NOT NULL,
	                            [TableName] [nvarchar](50) NOT NULL,
	                            [Available] [bit] NOT NULL DEFAULT 1,
	                            [AccessType] [tinyint] NOT NULL,
	                            [CreatedOn] [datetime] NOT NULL,
	                            [LastUpdatedOn] [datetime] NOT NULL,
	                            [FilterSQL] [nvarchar](255) NULL,
	                            [SortBySQL] [nvarchar](255) NULL,
                                DisplayRows int not null,
                                DimNotify bit not null default 0,
                            ) ON [PRIMARY]
                            SET ANSI_PADDING OFF
                            ALTER TABLE [dbo].[App_DimensionList] ADD  CONSTRAINT [DF_App_DimensionList_CreatedOn]  DEFAULT (getdate()) FOR [CreatedOn]
                            ALTER TABLE [dbo].[App_DimensionList] ADD  CONSTRAINT [DF_App_DimensionList_UpdatedOn]  DEFAULT (getdate()) FOR [LastUpdatedOn]
                            ALTER TABLE [dbo].[App_DimensionList] ADD  CONSTRAINT [df_displayrowsdefault]  DEFAULT -1 FOR [DisplayRows]
                            ";

        // The inserts below assume App_DimensionList exists once this call returns.
        check_create_table("App_DimensionList", sqlQuery);

        // Seeds the project dimension under a fixed Guid literal. The Id lookup further down
        // searches for the same literal, so the two strings must stay identical.
        sqlQuery = @"INSERT INTO [dbo].[App_DimensionList]([Guid],
	                            [Name] ,
	                            [Description],
	                            [TableName],
	                            [Available],
	                            [AccessType],
	                            [CreatedOn],
	                            [LastUpdatedOn],
	                            [FilterSQL],
	                            [SortBySQL]) Values ('16E208D2-6169-4E9A-98B1-C87A873F1300','AFH - Project','Add or Edit AFH-Project Dropdown','dim_functionalarea',1,3,'2018-11-09 01:16:22.550','2018-11-09 01:16:22.550','(Available = 1)',NULL)";
        // The key passed to the existence check is TableName = dim_functionalarea, not the Guid.
        check_insert_row_exist("App_DimensionList", "TableName", "dim_functionalarea", sqlQuery);

        // Guid.NewGuid produces a new value each time this string is built, so this row's Guid
        // differs between databases. That is why the later lookup for it goes by
        // TableName='Metadata'. Inside the verbatim string ''Y'' is an escaped SQL quote, so
        // FilterSQL gets the text (Available = 'Y'), which an update further down replaces.
        sqlQuery = @"INSERT INTO [dbo].[App_DimensionList]([Guid],
	                            [Name] ,
	                            [Description],
	                            [TableName],
	                            [Available],
	                            [AccessType],
	                            [CreatedOn],
	                            [LastUpdatedOn],
	                            [FilterSQL],
	                            [SortBySQL]) Values ('" + Guid.NewGuid().ToString() + "','Metadatas','Editing MetaData Description, availability etc','Metadata',1,3,getdate(),getdate(),'(Available = ''Y'')',NULL)";
        check_insert_row_exist("App_DimensionList", "TableName", "Metadata", sqlQuery);

        // The flag columns are char(1) holding 'Y' or 'N'. FieldOrder is tinyint, so orders must
        // stay within 0–255. UpdateFilters and FetchSQL appear here and also in the ALTER
        // statements below.
        sqlQuery = @"SET ANSI_NULLS ON
                    SET QUOTED_IDENTIFIER ON
                    SET ANSI_PADDING ON
                    CREATE TABLE [dbo].[App_DimensionFields](
	                    [Id] [int] IDENTITY(1,1) NOT NULL,
	                    [AppDimensionId] [int] NOT NULL,
	                    [FieldName] [nvarchar](100) NOT NULL,
	                    [FieldDescription] [nvarchar](255) NOT NULL,
	                    [FieldOrder] [tinyint] NOT NULL,
	                    [FieldType] [nvarchar](30) NOT NULL,
	                    [Available] [char](1) NOT NULL,
	                    [PrimaryKey] [char](1) NOT NULL,
	                    [ViewableInUI] [char](1) NOT NULL,
	                    [Editable] [char](1) NOT NULL,
	                    [Sortable] [char](1) NOT NULL,
	                    [DefaultValue] [nvarchar](100) NULL,
	                    [AllowEmptyOrNullValue] [char](1) NOT NULL,
	                    [AllowDuplicates] [char](1) NOT NULL,
	                    [Computed] [char](1) NOT NULL,
	                    [ComputeSQL] [nvarchar](255) NULL,
	                    [ComputeSQLExt] [nvarchar](255) NULL,
                        [UpdateFilters] [bit] NOT NULL DEFAULT(0),
	                    [CreatedOn] [datetime] NOT NULL,
	                    [LastUpdatedOn] [datetime] NOT NULL,
                        [FetchSQL] [varchar](1024) DEFAULT('')
                    ) ON [PRIMARY]
                    SET ANSI_PADDING OFF
                    ALTER TABLE [dbo].[App_DimensionFields] ADD  CONSTRAINT [DF_App_DimensionFields_Available]  DEFAULT ('Y') FOR [Available]
                    ALTER TABLE [dbo].[App_DimensionFields] ADD  CONSTRAINT [DF_App_DimensionFields_Editable]  DEFAULT ('N') FOR [Editable]
                    ALTER TABLE [dbo].[App_DimensionFields] ADD  CONSTRAINT [DF_App_DimensionFields_CreatedOn]  DEFAULT (getdate()) FOR [CreatedOn]
                    ALTER TABLE [dbo].[App_DimensionFields] ADD  CONSTRAINT [DF_App_DimensionFields_LastUpdatedOn]  DEFAULT (getdate()) FOR [LastUpdatedOn]
                    ";
        check_create_table("App_DimensionFields", sqlQuery);
        // Add new column
        sqlQuery = "alter table App_DimensionFields Add  [UpdateFilters] [bit] NOT NULL DEFAULT(0) ";
        // NOT NULL with DEFAULT(0) lets SQL Server fill existing rows with 0 when the column is
        // added to a populated table. Without the default, that ALTER would fail on a table that
        // has rows.
        check_add_column("App_DimensionFields", "UpdateFilters", sqlQuery);

        // Fills FilterSQL only when it is empty or NULL, so a filter already set survives repeated
        // runs. The AppSettings row is inserted further down, so on a database without it this
        // statement matches no rows.
        sqlQuery = "UPDATE App_DimensionList SET FilterSQL = 'IsRestricted = 0' where [Name] = 'AppSettings' AND [TableName] = 'AppSettings' AND (FilterSQL = '' OR FilterSQL IS NULL);";
        BaseDAL.Execute(sqlQuery, null);

        // Add new column for dynamic fetch
        sqlQuery = "alter table App_DimensionFields Add FetchSQL varchar(1024) DEFAULT('') ";
        // FetchSQL is nullable here, and a DEFAULT without WITH VALUES leaves existing rows NULL.
        // New inserts that omit the column get '' instead.
        check_add_column("App_DimensionFields", "FetchSQL", sqlQuery);

        // Add default primary keys for dimensions
        sqlQuery = "SELECT Id FROM App_DimensionList WHERE Guid=@guidVal";
        // The same Guid literal as the project insert above; the two must match for the field rows
        // to be attached.
        string ProjectGuid = "16E208D2-6169-4E9A-98B1-C87A873F1300";
        // paramsDict is reused below. It is cleared and refilled with id for the Metadata updates,
        // then cleared again for the Available conversion.
        Dictionary<string, object> paramsDict = new Dictionary<string, object>
            {
                { "guidVal", ProjectGuid }
            };
        var dimKey = -1;
        // FirstOrDefault on an empty int result gives 0, replacing the -1 initializer. Identity
        // Ids start at 1, so the > 0 test skips the field inserts whenever the project row is
        // absent.
        dimKey = BaseDAL.Query<int>(sqlQuery, paramsDict).FirstOrDefault();
        if (dimKey > 0)
        {
            // Five rows in one multi-row VALUES list, each supplying the 14 listed columns in
            // order. FieldOrder values 0, 10, 20, 30 and 99 leave gaps for later fields. Only _key
            // is PrimaryKey 'Y', and ETLOutputKey is Available 'N' with DefaultValue -1.
            sqlQuery = @"INSERT INTO [dbo].[App_DimensionFields](AppDimensionId,FieldName,FieldDescription,
                    FieldOrder,FieldType,Available, [PrimaryKey] , [ViewableInUI], [Editable] ,
	                    [Sortable] ,[DefaultValue] ,[AllowEmptyOrNullValue] , [AllowDuplicates],
	                    [Computed] ) Values 
                        (" + dimKey + ",'_key','Dimension Key',0,'Integer','Y','Y','N','N','N',NULL,'N','N','N'),"
                        + "(" + dimKey + ",'FriendlyName','Friendly Name',10,'Text','Y','N','Y','Y','Y',NULL,'N','Y','N'),"
                        + "(" + dimKey + ",'ETLMatchValue','Source Value',20,'Text','Y','N','Y','Y','Y',NULL,'N','Y','N'),"
                        + "(" + dimKey + ",'ETLOutputKey','Standard Key',30,'Integer','N','N','N','N','N',-1,'N','Y','N'),"
                        + "(" + dimKey + ",'Available','Available',99,'Boolean','Y','N','N','N','N',1,'N','Y','N')";
            // The check is keyed on AppDimensionId as a whole rather than on each FieldName, and
            // all five rows travel in one INSERT statement.
            check_insert_row_exist("App_DimensionFields", "AppDimensionId", dimKey.ToString(), sqlQuery); 
        }

        sqlQuery = "SELECT Id FROM App_DimensionList WHERE TableName='Metadata'";
        var metaDataKey = -1;
        // Same pattern as above: no Metadata row yields 0, and the inserts and filter updates
        // below are skipped.
        metaDataKey = BaseDAL.Query<int>(sqlQuery).FirstOrDefault();
        if (metaDataKey > 0)
        {
            // FieldName and Available are seeded with Computed 'Y', and DisplayInPalette uses the
            // 'Pulldown' type. The update below resets Available's Computed flag.
            sqlQuery = @"INSERT INTO [dbo].[App_DimensionFields](AppDimensionId,FieldName,FieldDescription,
                    FieldOrder,FieldType,Available, [PrimaryKey] , [ViewableInUI], [Editable] ,
	                    [Sortable] ,[DefaultValue] ,[AllowEmptyOrNullValue] , [AllowDuplicates],
	                    [Computed] ) Values 
                        (" + metaDataKey + ",'FieldKey','Dimension Key',0,'Integer','Y','Y','N','N','N',NULL,'N','N','N'),"
                        + "(" + metaDataKey + ",'FieldName','Metadata Field Name',10,'Text','Y','N','Y','N','Y',NULL,'N','Y','Y'),"
                        + "(" + metaDataKey + ",'FieldDesc','Metadata Field Description',20,'Text','Y','N','Y','Y','Y',NULL,'N','Y','N'),"
                        + "(" + metaDataKey + ",'Available','Available',30,'Boolean','Y','N','Y','Y','Y',1,'N','Y','Y'),"
                        + "(" + metaDataKey + ",'DisplayInPalette','Display In Palette',40,'Pulldown','Y','N','Y','Y','Y',NULL,'N','Y','N')";
            check_insert_row_exist("App_DimensionFields", "AppDimensionId", metaDataKey.ToString(), sqlQuery);
        }
        // add filters
        if (metaDataKey > 0)
        {
            // Runs on every call while the Metadata row exists and overwrites FilterSQL without
            // condition. This turns the seeded text (Available = 'Y') into (Available = 1), which
            // matches the bit column.
            sqlQuery = "update app_dimensionlist set FilterSQL='(Available = 1)' where id=@id;";
            // The dictionary now holds only id, and both updates below use it.
            paramsDict.Clear();
            paramsDict.Add("id", metaDataKey);
            BaseDAL.Execute(sqlQuery, paramsDict);

            // Forces the Available field of this dimension to Boolean with default 1 and Computed
            // 'N'. This overrides the Computed 'Y' from the seed insert above, or whatever an
            // older row with that FieldName held.
            sqlQuery = @"update app_dimensionfields set FieldType='Boolean',DefaultValue=1,Computed='N' 
                            where AppDimensionId=@id and FieldName='Available';";
            BaseDAL.Execute(sqlQuery, paramsDict);
        }

        // Inserted with FilterSQL NULL. The UPDATE near the top that sets IsRestricted = 0 reaches
        // this row only on a call made after the row exists.
        sqlQuery = @"INSERT INTO [dbo].[App_DimensionList]([Guid],
	                            [Name] ,
	                            [Description],
	                            [TableName],
	                            [Available],
	                            [AccessType],
	                            [CreatedOn],
	                            [LastUpdatedOn],
	                            [FilterSQL],
	                            [SortBySQL]) Values ('13dceb31-9597-48ec-b038-f6e1a874eba4','AppSettings','Add or edit Appsettings','AppSettings',1,3,GETDATE(),GETDATE(),NULL,NULL)";
        check_insert_row_exist("App_DimensionList", "TableName", "AppSettings", sqlQuery);
        sqlQuery = "SELECT Id FROM App_DimensionList WHERE TableName='AppSettings'";
        // metaDataKey now holds the AppSettings Id; the Metadata Id it held is not used past this
        // point.
        metaDataKey = -1;
        metaDataKey = BaseDAL.Query<int>(sqlQuery).FirstOrDefault();
        if (metaDataKey > 0)
        {
            // Only Description allows empty or null values, Id and Name are the two rows with
            // AllowDuplicates 'N', and none of these fields is Sortable.
            sqlQuery = @"INSERT INTO [dbo].[App_DimensionFields](AppDimensionId,FieldName,FieldDescription,
                    FieldOrder,FieldType,Available, [PrimaryKey] , [ViewableInUI], [Editable] ,
	                    [Sortable] ,[DefaultValue] ,[AllowEmptyOrNullValue] , [AllowDuplicates],
	                    [Computed] ) Values 
                        (" + metaDataKey + ",'Id','Key',0,'Integer','Y','Y','N','N','N',NULL,'N','N','N'),"
                        + "(" + metaDataKey + ",'Name','Name',10,'Text','Y','N','Y','Y','N',NULL,'N','N','N'),"
                        + "(" + metaDataKey + ",'Value','Value',20,'Text','Y','N','Y','Y','N',NULL,'N','Y','N'),"
                        + "(" + metaDataKey + ",'DefaultValue','DefaultValue',30,'Text','Y','N','Y','Y','N',NULL,'N','Y','N'),"
                        + "(" + metaDataKey + ",'Description','Description',40,'Text','Y','N','Y','Y','N',NULL,'Y','Y','N')";
            check_insert_row_exist("App_DimensionFields", "AppDimensionId", metaDataKey.ToString(), sqlQuery);
        }

        // New rows get AppGuid 'PLEASE CONFIGURE', DTSetId -1 and zero subsections unless given
        // values. There is a single pair of subsection columns, for subsection 1.
        sqlQuery = @"SET ANSI_NULLS ON
                SET QUOTED_IDENTIFIER ON
                SET ANSI_PADDING ON
                CREATE TABLE [dbo].[AppGuidMap](
	                [_key] [int] IDENTITY(1,1) NOT NULL,
	                [ApplicationType] [varchar](32) NOT NULL,
	                [Name] [varchar](32) NOT NULL,
	                [AppGuid] [varchar](128) NOT NULL,
	                [DTSetId] [int] NOT NULL,
	                [FormSection] [varchar](32) NULL,
	                [HasFormSubSections] [bit] NOT NULL,
	                [NumOfSubSection] [smallint] NOT NULL,
	                [SubSection_1_AppGuid] [varchar](128) NULL,
	                [SubSection_1_DTSetId] [int] NULL
                ) ON [PRIMARY]
                SET ANSI_PADDING OFF

                ALTER TABLE [dbo].[AppGuidMap] ADD  CONSTRAINT [DF_AppGuidMap_AppGuid_]  DEFAULT ('PLEASE CONFIGURE') FOR [AppGuid]
                ALTER TABLE [dbo].[AppGuidMap] ADD  CONSTRAINT [DF_AppGuidMap_DTSetId]  DEFAULT ((-1)) FOR [DTSetId]
                ALTER TABLE [dbo].[AppGuidMap] ADD  CONSTRAINT [DF_AppGuidMap_HasFromSubSection]  DEFAULT ((0)) FOR [HasFormSubSections]
                ALTER TABLE [dbo].[AppGuidMap] ADD  CONSTRAINT [DF_AppGuidMap_NumOfSubSection]  DEFAULT ((0)) FOR [NumOfSubSection]
                ";
        check_create_table("AppGuidMap", sqlQuery);

        sqlQuery = @"ALTER TABLE App_DimensionList ADD DisplayRows int not null default -1";
        // When this ALTER adds the column to an older table, its unnamed default gets a name
        // generated by SQL Server, which the constraint lookup below detects.
        check_add_column("App_DimensionList", "DisplayRows", sqlQuery);

        // default value for DisplayRows never applied to existing rows SO adding the default constraint separately
        sqlQuery = @"Select SysObjects.[Name] As [ContraintName] 
                               From SysObjects Inner Join (Select [Name],[ID] From SysObjects Where XType = 'U') As Tab
                               On Tab.[ID] = Sysobjects.[Parent_Obj]
                               Inner Join sysconstraints On sysconstraints.Constid = Sysobjects.[ID]
                               Inner Join SysColumns Col On Col.[ColID] = sysconstraints.[ColID] And Col.[ID] = Tab.[ID]
                               where Tab.[Name] ='App_DimensionList' and Col.[Name]='DisplayRows' order by Col.[Name];";
        // The query reads, from the sysobjects and sysconstraints catalog views, the name of a
        // constraint on App_DimensionList.DisplayRows. FirstOrDefault returns null when there is
        // none.
        var tableConstraints = string.Empty;
        tableConstraints = BaseDAL.Query<string>(sqlQuery).FirstOrDefault();
        // Example: a system-generated default name triggers the drop and re-add as
        // df_displayrowsdefault. A constraint already named df_displayrowsdefault, or no
        // constraint at all (null or empty), skips the block. string.Equals here is ordinal and
        // case-sensitive.
        if (!string.IsNullOrEmpty(tableConstraints) && !tableConstraints.Equals("df_displayrowsdefault") )
        {
            // The drop must come before the add because SQL Server allows only one default
            // constraint per column.
            sqlQuery = "ALTER TABLE App_DimensionList DROP CONSTRAINT " + tableConstraints + ";"; 
            BaseDAL.Execute(sqlQuery);

            sqlQuery = @"alter table App_DimensionList 
                    add constraint df_displayrowsdefault
                    default -1 for DisplayRows;";
            BaseDAL.Execute(sqlQuery);
        }

        sqlQuery = @"ALTER TABLE [dbo].[App_DimensionList]
                                      ADD DimNotify bit not null default 0;";
        // NOT NULL with default 0 fills existing rows with 0 when the column is added.
        check_add_column("App_DimensionList", "DimNotify", sqlQuery);

        // Available column changed from char to bit server data type
        if (GetColumnType("app_dimensionlist", "Available") != "bit")
        {
            // GetColumnType's result is compared to lowercase "bit" with an ordinal !=. The ADD
            // runs in its own Execute call because SQL Server compiles a batch before running it.
            // An UPDATE naming Available1 in the same batch as its ADD would fail with an invalid
            // column name.
            sqlQuery = @" Alter table App_DimensionList
                    Add [Available1] [bit] NOT NULL DEFAULT 1";
            paramsDict.Clear();
            BaseDAL.Execute(sqlQuery, paramsDict);
            // 'Y' and '1' map to 1 and every other value maps to 0, so 'N', blanks and any other letters
            // all become unavailable. NOT NULL DEFAULT 1 on Available1 fills existing rows before
            // this update overwrites them.
            sqlQuery = @"update App_DimensionList
                        set Available1 = case when Available in ('Y', '1') 
                    then 1 
                    else 0
                end

                ALTER TABLE App_DimensionList
                DROP COLUMN Available;

                EXEC sp_RENAME 'App_DimensionList.Available1', 'Available', 'COLUMN'";
            // The update, drop and rename then run as one batch. After sp_rename the column is
            // called Available again, so the seed inserts above, which pass 1 for Available,
            // target a bit column, and the type check finds "bit" on the next call.
            paramsDict.Clear();
            BaseDAL.Execute(sqlQuery, paramsDict);
        }
    }
    #endregion

    #region workload management database
    /// <summary>
    /// Creates the three wlm_ tables, then two views that select from them, then registers five
    /// VisualUnit rows by AppGUID. The views must come after the tables they read.
    /// </summary>
    public static void Initialize_WorkloadManagerSchema()
    {
        // A regular string with \r\n escapes rather than a verbatim literal; the SQL is the same.
        // Comment is a TEXT column defaulting to '', and isDeleted is a flag defaulting to 0.
        string sqlTable = "CREATE TABLE [dbo].[wlm_Comments] ([id] INT IDENTITY (1, 1) NOT NULL,\r\n                           [requestId] INT NOT NULL,\r\n                           [ts_creationDateTime] DATETIME CONSTRAINT[DF_wlm_Comments_creationDateTime] DEFAULT(getdate()) NOT NULL,\r\n                            [postedById]    INT NOT NULL,\r\n                            [isDeleted] BIT CONSTRAINT[DF_wlm_Comments_isDeleted] DEFAULT((0)) NOT NULL,\r\n                            [Comment]   TEXT CONSTRAINT[DF_wlm_Comments_Comment] DEFAULT('') NOT NULL,\r\n                            CONSTRAINT[PK_wlm_Comments] PRIMARY KEY CLUSTERED([id] ASC) );";

        check_create_table("wlm_Comments", sqlTable);

        // Requester, site, type, status and the six count columns default to 0, while
        // modifiedByUserId and approverUserId have no default and must be supplied on insert. The
        // seven req* bits hold one flag per weekday. ts_modelprocessed is the only nullable
        // column.
        sqlTable = @"CREATE TABLE [dbo].[wlm_List] (
                    [id]                      INT           IDENTITY (1, 1) NOT NULL,
                    [actualRequesterId]       INT           CONSTRAINT [DF_wlm_List_requesterId] DEFAULT ((0)) NOT NULL,
                    [siteId]                  INT           CONSTRAINT [DF_wlm_List_siteId] DEFAULT ((0)) NOT NULL,
                    [priority]                INT           CONSTRAINT [DF_wlm_List_priority] DEFAULT ((0)) NOT NULL,
                    [requestType]             INT           CONSTRAINT [DF_wlm_List_requestType] DEFAULT ((0)) NOT NULL,
                    [examType]                INT           CONSTRAINT [DF_wlm_List_examType] DEFAULT ((0)) NOT NULL,
                    [requestStatus]           INT           CONSTRAINT [DF_wlm_List_requesetStatus] DEFAULT ((0)) NOT NULL,
                    [startingDateTime]        DATETIME      CONSTRAINT [DF_wlm_List_startingDateTime] DEFAULT (getdate()) NOT NULL,
                    [endingDateTime]          DATETIME      CONSTRAINT [DF_wlm_List_endingDateTime] DEFAULT (getdate()) NOT NULL,
                    [ts_creationDateTime]     DATETIME      CONSTRAINT [DF_wlm_List_creationDateTime] DEFAULT (getdate()) NOT NULL,
                    [ts_modificationDateTime] DATETIME      CONSTRAINT [DF_wlm_List_modificationDateTime] DEFAULT (getdate()) NOT NULL,
                    [modifiedByUserId]        INT           NOT NULL,
                    [isDeleted]               BIT           CONSTRAINT [DF_wlm_List_isDeleted] DEFAULT ((0)) NOT NULL,
                    [approverUserId]          INT           NOT NULL,
                    [requestSummary]          VARCHAR (140) CONSTRAINT [DF_wlm_List_requestSummary] DEFAULT ('') NOT NULL,
                    [comment]                 VARCHAR (140) CONSTRAINT [DF_wlm_List_comment] DEFAULT ('') NOT NULL,
                    [effectiveRequesterId]    INT           CONSTRAINT [DF_wlm_List_effectiveRequesterId] DEFAULT ((0)) NOT NULL,
                    [callbackNumber]          VARCHAR (20)  CONSTRAINT [DF_wlm_List_callbackNumber] DEFAULT ('') NOT NULL,
                    [reqMon]                  BIT           CONSTRAINT [DF_wlm_List_reqMonday] DEFAULT ((0)) NOT NULL,
                    [reqTue]                  BIT           CONSTRAINT [DF_wlm_List_reqTuesday] DEFAULT ((0)) NOT NULL,
                    [reqWed]                  BIT           CONSTRAINT [DF_wlm_List_reqWednesday] DEFAULT ((0)) NOT NULL,
                    [reqThu]                  BIT           CONSTRAINT [DF_wlm_List_reqThu] DEFAULT ((0)) NOT NULL,
                    [reqFri]                  BIT           CONSTRAINT [DF_wlm_List_reqFri] DEFAULT ((0)) NOT NULL,
                    [reqSat]                  BIT           CONSTRAINT [DF_wlm_List_reqSat] DEFAULT ((0)) NOT NULL,
                    [reqSun]                  BIT           CONSTRAINT [DF_wlm_List_reqSun] DEFAULT ((0)) NOT NULL,

                    [PF_Count]                INT           CONSTRAINT [DF_wlm_List_PF_Count] DEFAULT ((0)) NOT NULL,
                    [CT_Count]                INT           CONSTRAINT [DF_wlm_List_CT_Count] DEFAULT ((0)) NOT NULL,
                    [MR_Count]                INT           CONSTRAINT [DF_wlm_List_MR_Count] DEFAULT ((0)) NOT NULL,
                    [US_Count]                INT           CONSTRAINT [DF_wlm_List_US_Count] DEFAULT ((0)) NOT NULL,
                    [OT_Count]                INT           CONSTRAINT [DF_wlm_List_OT_Count] DEFAULT ((0)) NOT NULL,
                    [MG_Count]                INT           CONSTRAINT [DF_wlm_List_MG_Count] DEFAULT ((0)) NOT NULL,

                    [ts_modelprocessed]     DATETIME        NULL

                    CONSTRAINT [PK_wlm_List] PRIMARY KEY CLUSTERED ([id] ASC) ); ";

        check_create_table("wlm_List", sqlTable);

        // Status ids come from IDENTITY starting at 1, so no status row ever has id 0.
        sqlTable = @"CREATE TABLE [dbo].[wlm_Status] (
                    [id]     INT IDENTITY(1,1) NOT NULL,
                    [Status] VARCHAR (20) CONSTRAINT [DF_wlm_Status_Status] DEFAULT ('') NOT NULL,
                    CONSTRAINT [PK_wlm_Status] PRIMARY KEY CLUSTERED ([id] ASC) );";

        check_create_table("wlm_Status", sqlTable);

        sqlTable = @" CREATE VIEW [dbo].[vw_wlmComments]
                    AS
                    SELECT C.id, C.requestId, C.postedById, C.isDeleted, C.Comment, U.FirstName, U.LastName, U.EmailAddress, C.ts_creationDateTime
                    FROM dbo.wlm_Comments AS C 
                    LEFT OUTER JOIN dbo.Users AS U ON C.postedById = U.Id ";
        // A LEFT OUTER JOIN keeps comments whose postedById has no matching user, with NULL name
        // and email.
        check_create_view("vw_wlmComments", sqlTable);


        // Every join is LEFT OUTER, so requests without a matching user, status or site still
        // appear with NULL in the joined columns. Example: requestStatus defaults to 0 and status
        // ids start at 1, so a request inserted with the default status shows a NULL Status.
        // examType is exposed as examTypeCode, and ts_modelprocessed is not selected.
        sqlTable = @" CREATE VIEW dbo.vw_wlmList
                    AS
                    SELECT  L.id, L.actualRequesterId, L.siteId, L.priority,L.requestType, L.examType AS examTypeCode, 
                            L.startingDateTime, L.endingDateTime, L.ts_creationDateTime, L.ts_modificationDateTime, 
                            L.modifiedByUserId, L.isDeleted, L.approverUserId, 
                            UR.FirstName AS actualReqesterFirstName, UR.LastName AS actualRequesterLastName, 
                            UA.FirstName AS ApproverFirstName, UA.LastName AS ApproverLastName, ST.Status, 
                            L.requestSummary, L.comment, 
                            UR.EmailAddress AS actualRequesterEmailAddress, UA.EmailAddress AS ApproveEmailAddress,
                            SC.FriendlyName AS siteName, UM.LastName AS ModifierLastName, 
                            UM.EmailAddress AS ModifierEmailAddress, 
                            UM.FirstName AS ModifierFirstName, L.requestStatus, L.effectiveRequesterId, 
                            UE.EmailAddress AS effectiveRequesterEmailAddress, UE.FirstName AS effectiveReqesterFirstName, 
                            UE.LastName AS effectiveRequesterLastName, L.callbackNumber, 
                            L.reqMon, L.reqTue, L.reqWed, L.reqThu, L.reqFri, L.reqSat, L.reqSun, SC.TZCode,
                            L.PF_Count, L.CT_Count, L.MR_Count, L.US_Count, L.OT_Count, L.MG_Count
                    FROM dbo.wlm_List AS L 
                        LEFT OUTER JOIN dbo.Users AS UR ON L.actualRequesterId = UR.Id 
                        LEFT OUTER JOIN dbo.Users AS UA ON L.approverUserId = UA.Id 
                        LEFT OUTER JOIN dbo.Users AS UM ON L.modifiedByUserId = UM.Id 
                        LEFT OUTER JOIN dbo.Users AS UE ON L.effectiveRequesterId = UE.Id
                        LEFT OUTER JOIN dbo.wlm_Status AS ST ON L.requestStatus = ST.id
                        LEFT OUTER JOIN dbo.dim_SiteCode AS SC ON L.siteId = SC.Id ";
        check_create_view("vw_wlmList", sqlTable);

        // One DTO instance serves all five rows. ViewerType is set once to urlonly, and each block
        // overwrites Name, Description and AppGUID before calling Create.
        DTO_VisualUnit vObj = new DTO_VisualUnit();
        vObj.ViewerType = ValtaTo.Utilities.Helper.VisualUnitViewerType.urlonly;
        // Each row is guarded on its own AppGUID, so a database missing only some of the five gets
        // just those.
        if (!check_row_exist("VisualUnit", "AppGUID", "guidfor_workloadrequestform"))
        {
            vObj.Name = "MySite - Workload Request Form";
            vObj.Description = "workload request manager form";
            vObj.AppGUID = "guidfor_workloadrequestform";
            VisualUnitDAL.Create(vObj, vObj.Name);
        }
        if (!check_row_exist("VisualUnit", "AppGUID", "guidfor_workloadopenlist"))
        {
            vObj.Name = "MySite - Workload Open Requests";
            vObj.Description = "workload request-open list";
            vObj.AppGUID = "guidfor_workloadopenlist";
            VisualUnitDAL.Create(vObj, vObj.Name);
        }
        if (!check_row_exist("VisualUnit", "AppGUID", "guidfor_workloadpending"))
        {
            vObj.Name = "MySite - Workload In Review Requests";
            vObj.Description = "workload request-pending";
            vObj.AppGUID = "guidfor_workloadpending";
            VisualUnitDAL.Create(vObj, vObj.Name);
        }
        if (!check_row_exist("VisualUnit", "AppGUID", "guidfor_workloadapproved"))
        {
            vObj.Name = "MySite - Workload Approved Requests";
            vObj.Description = "workload request-approved";
            vObj.AppGUID = "guidfor_workloadapproved";
            VisualUnitDAL.Create(vObj, vObj.Name);
        }
        if (!check_row_exist("VisualUnit", "AppGUID", "guidfor_workloaddeclined"))
        {
            vObj.Name = "MySite - Workload Declined Requests";
            vObj.Description = "workload requests-declined";
            vObj.AppGUID = "guidfor_workloaddeclined";
            VisualUnitDAL.Create(vObj, vObj.Name);
        }
    }
    #endregion

    #region AL schemas
    #region AL Object Schema
    /// <summary>
    /// Creates ALObjects, then adds OriginalFileSize to tables that predate that column. The CREATE
    /// script already includes it, so keep both definitions the same.
    /// </summary>
    public static void Initialize_AbstractionLayerSchema()
    {
        // Deleted and Encrypted are nchar(1) flags. DeletedOn, FileToken, FromFile and
        // OriginalFileSize are nullable, and Id is the clustered primary key.
        string sqlQuery = "SET ANSI_NULLS ON\r\n                    SET QUOTED_IDENTIFIER ON\r\n                    CREATE TABLE [dbo].[ALObjects](\r\n\t                    [Id] [int] IDENTITY(1,1) NOT NULL,\r\n\t                    [Filename] [nvarchar](200) NOT NULL,\r\n\t                    [CreatedOn] [datetime] NOT NULL,\r\n\t                    [OnCloud] [nvarchar](10) NOT NULL,\r\n                        [Deleted] [nchar](1) NOT NULL,\r\n                        [DeletedOn] [datetime],\r\n                        [FunctionalModule] [nvarchar](50) NOT NULL,\r\n                        [Encrypted] [nchar](1) NOT NULL,\r\n                        [FileToken] [nvarchar](200),\r\n                        [FromFile] [nvarchar](200),\r\n                        [OriginalFileSize] [bigint]\r\n                     CONSTRAINT [PK_ALObjects] PRIMARY KEY CLUSTERED \r\n                    (\r\n\t                    [Id] ASC\r\n                    )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]\r\n                    ) ON [PRIMARY]\r\n                    ";
        // Built before the create call but used only after it. Adding a nullable bigint leaves
        // existing rows NULL.
        var sqlAddColumn = "ALTER TABLE [dbo].[ALObjects] ADD OriginalFileSize bigint";
        check_create_table("ALObjects", sqlQuery);
        //add new columns
        check_add_column("ALObjects", "OriginalFileSize", sqlAddColumn);
    }
    #endregion
    #endregion
}
