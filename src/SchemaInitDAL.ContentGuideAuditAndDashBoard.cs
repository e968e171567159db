/*
 * Builds the SQL Server tables and reporting metadata for content guides and their audit log, a
 * table for external authentication tokens, and the DashBoard table. Every step pairs a T-SQL
 * string with a table name, a column name or a key value and passes both to one of the class's
 * check_ helpers, or, for palette entries, to MetaDataDAL. The helper argument and the SQL text
 * must name the same table, column or key. Content-guide setup runs in a fixed order: tables,
 * added columns, MetaDataTable rows, palette entries, MetaDataField rows, a drill-through set,
 * then its columns. Field keys 501–505, 6001–6004, 6101–6104 and 6201–6204, and set ids 500, 6000,
 * 6100 and 6200, tie those rows together.
 */
using System;
using Microsoft.Data.SqlClient;
using ValtaTo.Utilities;
using ValtaTo.DataTransferObjects;
using System.Collections.Generic;

namespace ValtaTo.DataLayer
{
    public partial class SchemaInitDAL : BaseDAL 
    {

        /// <summary>
        /// Creates the content-guide tables, adds columns, then registers metadata rows for the
        /// audit log, guides, sections and digital assets. It is static and keeps no state between
        /// calls; all results live in the database. Order matters. Each drill-through column row
        /// names a set id and field keys that earlier steps in the same block insert. The UPDATE
        /// near the end needs the palette entry created just before it.
        /// </summary>
        internal static void Initialize_ContentGuideAuditSchema()
        {
            // The audit table gets a clustered primary key on its identity Id. The trailing ALTER
            // makes Available default to 1, so an insert that omits it stores 1. TEXTIMAGE_ON
            // places the nvarchar(max) AuditMessage data on the PRIMARY filegroup with the rest of
            // the table.
            string create_table_sql = @"SET ANSI_NULLS ON
                                            SET QUOTED_IDENTIFIER ON
                                            CREATE TABLE [dbo].[ContentGuideAudit](
	                                            [Id] [int] IDENTITY(1,1) NOT NULL,
	                                            [UserId] [nvarchar] (50) NOT NULL,
	                                            [SessionId] [nvarchar](250) NOT NULL,
	                                            [Source] [nvarchar](50) NOT NULL,
	                                            [AuditedOn] [datetime] NOT NULL,
	                                            [AuditType] [nvarchar](50) NOT NULL,
	                                            [Available] [bit] NOT NULL,
	                                            [AuditMessage] [nvarchar](max) NULL,
                                             CONSTRAINT [PK_ContentGuideAudit] PRIMARY KEY CLUSTERED 
                                            (
	                                            [Id] ASC
                                            )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
                                            ) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]
                                            ALTER TABLE [dbo].[ContentGuideAudit] ADD  CONSTRAINT [DF_ContentGuideAudit_Available]  DEFAULT ((1)) FOR [Available]"; 
            // The first argument must match the table named in the CREATE statement above,
            // ContentGuideAudit.
            check_create_table("ContentGuideAudit",  create_table_sql);


            // ContentGuide is created without published_on and fk_publishedALObjectId. Those two
            // columns come only from the ALTER steps further down, so removing those steps leaves
            // the table without them.
            string contentguide_sql = @"SET ANSI_NULLS ON
                                                            SET QUOTED_IDENTIFIER ON
                                                            CREATE TABLE [dbo].[ContentGuide](
	                                                            [Id] [int] IDENTITY(1,1) NOT NULL,
	                                                            [Name] [nvarchar](50) NOT NULL,
	                                                            [created_on] [datetime] NULL,
	                                                            [modified_on] [datetime] NULL,
	                                                            [label] [int] NULL
                                                            ) ON [PRIMARY]
                                                            ";
            // Unlike the audit table, this statement declares no primary key or constraints. The
            // same holds for the other content-guide tables below.
            check_create_table("ContentGuide", contentguide_sql);

            // A chapter row holds no reference to a section or guide. The pairing is stored as
            // SectionId and ChapterId in ContentGuideSectionChapterLookup, created below.
            string contentguidechapter_sql = @"SET ANSI_NULLS ON
                                                    SET QUOTED_IDENTIFIER ON
                                                    CREATE TABLE [dbo].[ContentGuideChapter](
	                                                    [Id] [int] IDENTITY(1,1) NOT NULL,
	                                                    [Name] [varchar](256) NOT NULL,
	                                                    [Label] [int] NULL,
	                                                    [created_on] [datetime] NULL,
	                                                    [modified_on] [datetime] NULL,
                                                        [deleted_on] [datetime] NULL
                                                    ) ON [PRIMARY]";
            // Chapter names may be up to 256 characters, while section names are limited to 50 by
            // the statement that follows.
            check_create_table("ContentGuideChapter", contentguidechapter_sql);

            // A section points at its guide through fk_contentGuide, a plain NOT NULL int with no
            // declared foreign key. deleted_on is declared here and is also named by an ALTER step
            // below.
            string contentguidessection_sql = @"SET ANSI_NULLS ON
                                                    SET QUOTED_IDENTIFIER ON
                                                    CREATE TABLE [dbo].[ContentGuideSection](
	                                                    [Id] [int] IDENTITY(1,1) NOT NULL,
	                                                    [Name] [varchar](50) NOT NULL,
	                                                    [fk_contentGuide] [int] NOT NULL,
	                                                    [created_on] [datetime] NULL,
	                                                    [modified_on] [datetime] NULL,
	                                                    [label] [int] NULL,
	                                                    [profilepic] [varchar](1024) NULL,
	                                                    [color] [varchar](16) NULL,
                                                        [deleted_on] [datetime] NULL
                                                    ) ON [PRIMARY]";
            check_create_table("ContentGuideSection", contentguidessection_sql);

            // Each row links one section to one chapter. Nothing in the statement stops the same
            // pair from being stored twice.
            string contentguidessectionchapterlookup_sql = @"SET ANSI_NULLS ON
                                                    SET QUOTED_IDENTIFIER ON
                                                    CREATE TABLE [dbo].[ContentGuideSectionChapterLookup](
	                                                    [Id] [int] IDENTITY(1,1) NOT NULL,
	                                                    [SectionId] [int] NOT NULL,
	                                                    [ChapterId] [int] NOT NULL
                                                    ) ON [PRIMARY]";
            check_create_table("ContentGuideSectionChapterLookup", contentguidessectionchapterlookup_sql);

            // type and json_key are NOT NULL, so every row must supply both. fk_contentguide is
            // nullable, and no constraint links it to ContentGuide; any link is kept by the code
            // that writes rows.
            string contentguideeavmastersql = @"SET ANSI_NULLS ON
                                                    SET QUOTED_IDENTIFIER ON
                                                    CREATE TABLE [dbo].[ContentGuideEAVMaster](
	                                                    [Id] [int] IDENTITY(1,1) NOT NULL,
	                                                    [label] [int] NULL,
	                                                    [is_translated] [smallint] NULL,
	                                                    [type] [varchar](50) NOT NULL,
	                                                    [sort_order] [int] NULL,
	                                                    [json_key] [varchar](50) NOT NULL,
                                                        [fk_contentguide] [int] NULL
                                                    ) ON [PRIMARY]";
            check_create_table("ContentGuideEAVMaster", contentguideeavmastersql);

            // EntityId and EAVId are NOT NULL ints with no declared constraints. translation_key
            // is an int, the same type as the id of Translations and the translation_key of
            // ContentGuideTranslation. value is capped at varchar(256).
            string contentguideeavdatasql = @"SET ANSI_NULLS ON
                                                    SET QUOTED_IDENTIFIER ON
                                                    CREATE TABLE [dbo].[ContentGuideChapterEAVData](
	                                                    [Id] [int] IDENTITY(1,1) NOT NULL,
	                                                    [EntityId] [int] NOT NULL,
	                                                    [EAVId] [int] NOT NULL,
	                                                    [translation_key] [int] NULL,
	                                                    [value] [varchar](256) NULL
                                                    ) ON [PRIMARY]";
            check_create_table("ContentGuideChapterEAVData", contentguideeavdatasql);

            // The en and es columns use the text type. SQL Server does not allow text columns to
            // be compared with = or used in ORDER BY.
            string translationssql = @"SET ANSI_NULLS ON
                                                    SET QUOTED_IDENTIFIER ON
                                                    CREATE TABLE [dbo].[Translations](
	                                                    [id] [int] IDENTITY(1,1) NOT NULL,
	                                                    [en] [text] NULL,
	                                                    [es] [text] NULL
                                                    ) ON [PRIMARY]";
            check_create_table("Translations", translationssql);

            // Created_On is NOT NULL with no default, so every insert must supply it. FileType
            // allows only 8 characters.
            string contentguidedigitalassetssql = @"SET ANSI_NULLS ON
                                                    SET QUOTED_IDENTIFIER ON
                                                    CREATE TABLE [dbo].[ContentGuideDigitalAssets](
	                                                    [Id] [int] IDENTITY(1,1) NOT NULL,
	                                                    [FilePath] [varchar](256) NOT NULL,
	                                                    [FileType] [varchar](8) NOT NULL,
	                                                    [Created_On] [datetime] NOT NULL,
                                                        [deleted_on] [datetime] NULL,
                                                        [ALObjectID] [int] NULL
                                                    ) ON [PRIMARY]
                                                    ";
            check_create_table("ContentGuideDigitalAssets", contentguidedigitalassetssql);

            // user_can_edit defaults to 0 when an insert omits it. Created_On has no default and
            // must be supplied.
            string contentguidetranslationsSQL = @"SET ANSI_NULLS ON
                                                    SET QUOTED_IDENTIFIER ON
                                                    CREATE TABLE [dbo].[ContentGuideTranslation](
	                                                    [Id] [int] IDENTITY(1,1) NOT NULL,
	                                                    [attribute] [varchar](256) NOT NULL,
	                                                    [translation_key] [int] NOT NULL,
                                                        [user_can_edit] [tinyint] DEFAULT 0,
	                                                    [Created_On] [datetime] NOT NULL
                                                    ) ON [PRIMARY]
                                                    ";
            check_create_table("ContentGuideTranslation", contentguidetranslationsSQL);


            
            // Each ALTER step passes the table, the column the statement adds and the statement
            // itself. The first two add ContentGuide columns that its CREATE above lacks. The
            // later ones name columns that the CREATE statements already declare (deleted_on,
            // ALObjectID, fk_contentguide), so on tables built by this method those columns exist
            // before the ALTER is reached.
            string contentguidepublishedSQL = @"ALTER TABLE [dbo].[ContentGuide] ADD published_on datetime ";
            check_add_column("ContentGuide", "published_on", contentguidepublishedSQL);

            // Without this step the ContentGuide table built above has no fk_publishedALObjectId
            // column. DEFAULT NULL gives the same value a nullable column stores when an insert
            // omits it.
            contentguidepublishedSQL = @"ALTER TABLE [dbo].[ContentGuide] ADD fk_publishedALObjectId [int] DEFAULT NULL";
            check_add_column("ContentGuide", "fk_publishedALObjectId", contentguidepublishedSQL);

            contentguidepublishedSQL = @"ALTER TABLE [dbo].[ContentGuideSection] ADD deleted_on datetime ";
            check_add_column("ContentGuideSection", "deleted_on", contentguidepublishedSQL);
            
            contentguidepublishedSQL = @"ALTER TABLE [dbo].[ContentGuideChapter] ADD deleted_on datetime ";
            check_add_column("ContentGuideChapter", "deleted_on", contentguidepublishedSQL);
            
            contentguidepublishedSQL = @"ALTER TABLE [dbo].[ContentGuideDigitalAssets] ADD deleted_on datetime ";
            check_add_column("ContentGuideDigitalAssets", "deleted_on", contentguidepublishedSQL);
            
            contentguidepublishedSQL = @"ALTER TABLE [dbo].[ContentGuideDigitalAssets] ADD ALObjectID [int] ";
            check_add_column("ContentGuideDigitalAssets", "ALObjectID", contentguidepublishedSQL);
        
            // The ALTER adds fk_contentguide as nullable, matching its declaration in the
            // ContentGuideEAVMaster CREATE above.
            contentguidepublishedSQL = @"ALTER TABLE [dbo].[ContentGuideEAVMaster] ADD fk_contentguide [int] NULL";
            check_add_column("ContentGuideEAVMaster", "fk_contentguide", contentguidepublishedSQL);

            // Registers ContentGuideAudit in MetadataTable with primary key Id, alias cgaud and
            // type Fact. The value passed for the check is the TableName.
            string sql = @"Insert into MetadataTable (TableName, PrimaryKeyName, AliasName, TableType)
                                Values  ('ContentGuideAudit', 'Id', 'cgaud', 'Fact')";
            check_insert_row_exist("MetaDataTable", "TableName", "ContentGuideAudit", sql);

            

            // One statement inserts three roles with sequences 20, 25 and 30, all with AutoApprove
            // 0 and Available 1.
            sql = @"INSERT INTO Roles (Name, Sequence, AutoApprove, Available)
                                                     VALUES
                                                           ('ContentGuideViewer', 20, 0, 1),
                                                           ('ContentGuideEditor', 25, 0, 1),
                                                           ('ContentGuidePublisher', 30, 0, 1)";

            // Only ContentGuideViewer is passed as the value to look for. The editor and publisher
            // rows travel in the same statement and are not checked by their own names.
            check_insert_row_exist("Roles", "Name", "ContentGuideViewer", sql);

            // Palette entries go through MetaDataDAL. load_MetaDataPaletteConfiguration builds the
            // DTO from positional arguments, and create_metadataEntry stores it. The first
            // argument is the field key that the MetaDataField and drill-through column rows below
            // reuse. This file wraps these calls in no check_ helper.
            DTO_MetaDataPaletteConfiguration md = new DTO_MetaDataPaletteConfiguration();
            // Key 501 passes HLCount with false as the sixth argument, as all audit entries do.
            // The guide, section and asset entries from 6001 on pass true.
            md = MetaDataDAL.load_MetaDataPaletteConfiguration(501, "ContentGuide", "App Audit Count", "Number of Audit Records", "HLCount", false, "N", null, 999, 1,
                                                                "N", "N", "N", 0, 0, null, "Y", "N");
            MetaDataDAL.create_metadataEntry(md);

            // Key 502 uses HLSearchList and passes 4 as the tenth argument. Key 501 passes 1
            // there.
            md = MetaDataDAL.load_MetaDataPaletteConfiguration(502, "ContentGuide", "App Audit Type", "SignedIn, RanReport, etc,", "HLSearchList", false, "Y", null, 999, 4,
                                                                "N", "N", "N", 0, 0, null, "N", "N");
            MetaDataDAL.create_metadataEntry(md);

            // Key 503 is the only audit entry of type HLDate. Its MetaDataField row maps it to
            // AuditedOn.
            md = MetaDataDAL.load_MetaDataPaletteConfiguration(503, "ContentGuide", "App Audit Date", "Timestamp of Activity", "HLDate", false, "Y", null, 999, 8,
                                                                "N", "N", "N", 0, 0, null, "N", "N");
            MetaDataDAL.create_metadataEntry(md);

            // Keys 504 and 505 differ from 502 only in name, description and the tenth argument,
            // which is 8 for both.
            md = MetaDataDAL.load_MetaDataPaletteConfiguration(504, "ContentGuide", "App Audit Detail", "Audit Message", "HLSearchList", false, "Y", null, 999, 8,
                                                                "N", "N", "N", 0, 0, null, "N", "N");
            MetaDataDAL.create_metadataEntry(md);

            md = MetaDataDAL.load_MetaDataPaletteConfiguration(505, "ContentGuide", "App User", "App Audited Username, external user", "HLSearchList", false, "Y", null, 999, 8,
                                                                "N", "N", "N", 0, 0, null, "N", "N");
            MetaDataDAL.create_metadataEntry(md);


            sql = "";
            // Each row maps a field key to a ContentGuideAudit column. Only 502 joins the fact on
            // AuditType; the others join on Id. Key 501 is the only row with no
            // DimensionTableJoinKey. For example, key 504 reads AuditMessage, joins the fact on Id
            // and names AuditMessage as its dimension key.
            sql = @"INSERT INTO [dbo].[MetaDataField](
                            [FieldKey], [ColumnName], [TableName], [AliasName], [SqlFilter], 
                            [FactTableName], [FactTableJoinKey], [FactGroupName], [DrillThruDefault], [DrillThruType],
                            [DimensionTableJoinKey], [Get_filterfromFact], [Fact_Filter]   )
                        Values
                      (501, 'Id', 'ContentGuideAudit', NULL, NULL, 
                            'ContentGuideAudit', 'Id', 'ContentGuideAudit', 'N', 'ContentGuideAudit', 
                            NULL, NULL, NULL),
                      (502, 'AuditType', 'ContentGuideAudit', NULL, NULL, 
                            'ContentGuideAudit', 'AuditType', 'ContentGuideAudit', 'N', 'ContentGuideAudit', 
                            'AuditType', NULL, NULL),
                      (503, 'AuditedOn', 'ContentGuideAudit', NULL, NULL, 
                            'ContentGuideAudit', 'Id', 'ContentGuideAudit', 'N', 'ContentGuideAudit', 
                            'AuditedOn', NULL, NULL),
                      (504, 'AuditMessage', 'ContentGuideAudit', NULL, NULL, 
                            'ContentGuideAudit', 'Id', 'ContentGuideAudit', 'N', 'ContentGuideAudit', 
                            'AuditMessage', NULL, NULL),
                      (505, 'UserId', 'ContentGuideAudit', NULL, NULL, 
                            'ContentGuideAudit', 'Id', 'ContentGuideAudit', 'N', 'ContentGuideAudit', 
                            'UserId', NULL, NULL)";
            // All five field rows are inserted in one statement, and the check is given FieldKey
            // 501 only.
            check_insert_row_exist("MetaDataField", "FieldKey", "501", sql);


            // Creates drill-through set 500, with HLSysType DTContentGuideAudit and isDefault 1.
            // The column rows below refer to this Id.
            sql = @"Insert into MetaDataDrillThruSet (Id, HLSysType, Name, FactGroupName, FromTableQuery, DrillThruType, DefaultAliasName, isDefault, SortColumns)
                        Values (500, 'DTContentGuideAudit', 'Content Guide Audit List', 'ContentGuideAudit', 'ContentGuideAudit', 'ContentGuideAudit', NULL, 1, NULL);";
            check_insert_row_exist("MetaDataDrillThruSet", "Id", "500", sql);


            // Adds five columns to set 500, one for each field key from 501 to 505, with
            // DisplayOrder 10 to 30 in steps of 5. Only 504 and 505 set Datatype HLText and a
            // bracketed ColumnName. Key 502 leaves FieldName NULL.
            sql = @"Insert into MetadataDrillThruSetColumn (MetadataDrillThruSetId, MetadataId, Datatype, FieldName, DisplayOrder, TableName, ColumnName, EmptyColor)
                        Values 
                            (500, 501, NULL, 'AuditKey', 10, NULL, NULL, NULL),
                            (500, 502, NULL, NULL    , 15, NULL, NULL, NULL),
                            (500, 503, NULL, 'Audited On', 20, NULL, NULL, NULL),
                            (500, 504, 'HLText', 'Audit Text', 25, NULL, '[AuditMessage]', NULL),
                            (500, 505, 'HLText', 'User', 30, NULL, '[UserId]', NULL)";
            // The check uses set Id 500, so all five column rows share one test.
            check_insert_row_exist("MetaDataDrillThruSetColumn", "MetaDataDrillThruSetId", "500", sql);

            // Registers ContentGuide in MetadataTable with key Id, alias cg and type Fact. Its
            // palette and field rows use keys 6001–6004.
            sql = @"Insert into MetadataTable (TableName, PrimaryKeyName, AliasName, TableType)
                                Values  ('ContentGuide', 'Id', 'cg', 'Fact')";
            check_insert_row_exist("MetaDataTable", "TableName", "ContentGuide", sql);

            
            // The guide entries pass 1, 6, 11 and 16 as the tenth argument for keys 6001 to 6004.
            md = MetaDataDAL.load_MetaDataPaletteConfiguration(6001, "ContentGuide", "Guides Count", "Number of Guides", "HLCount", true, "N", null, 999, 1,
                                                                "N", "N", "N", 0, 0, null, "Y", "N");
            MetaDataDAL.create_metadataEntry(md);

            // Key 6002 is the only guide entry of type HLSearchList. Its MetaDataField row maps it
            // to the name column.
            md = MetaDataDAL.load_MetaDataPaletteConfiguration(6002, "ContentGuide", "Guide Name", "Name of guide", "HLSearchList", true, "Y", null, 999, 6,
                                                                "N", "N", "N", 0, 0, null, "N", "N");
            MetaDataDAL.create_metadataEntry(md);

            md = MetaDataDAL.load_MetaDataPaletteConfiguration(6003, "ContentGuide", "Created On", "Date of Creation", "HLDate", true, "Y", null, 999, 11,
                                                                "N", "N", "N", 0, 0, null, "N", "N");
            MetaDataDAL.create_metadataEntry(md);

            md = MetaDataDAL.load_MetaDataPaletteConfiguration(6004, "ContentGuide", "Modified On", "Last modification date", "HLDate", true, "Y", null, 999, 16,
                                                                "N", "N", "N", 0, 0, null, "N", "N");
            MetaDataDAL.create_metadataEntry(md);

            sql = "";
            // Rows 6001–6004 map ContentGuide columns. Key 6002 uses name as both the fact and the
            // dimension join key. Keys 6003 and 6004 join the fact on Id and use their own column
            // as the dimension key.
            sql = @"INSERT INTO [dbo].[MetaDataField](
                            [FieldKey], [ColumnName], [TableName], [AliasName], [SqlFilter], 
                            [FactTableName], [FactTableJoinKey], [FactGroupName], [DrillThruDefault], [DrillThruType],
                            [DimensionTableJoinKey], [Get_filterfromFact], [Fact_Filter]   )
                        Values
                      (6001, 'Id', 'ContentGuide', NULL, NULL, 
                            'ContentGuide', 'Id', 'ContentGuide', 'N', 'ContentGuide', 
                            NULL, NULL, NULL),
                      (6002, 'name', 'ContentGuide', NULL, NULL, 
                            'ContentGuide', 'name', 'ContentGuide', 'N', 'ContentGuide', 
                            'name', NULL, NULL),
                      (6003, 'created_on', 'ContentGuide', NULL, NULL, 
                            'ContentGuide', 'Id', 'ContentGuide', 'N', 'ContentGuide', 
                            'created_on', NULL, NULL),
                      (6004, 'modified_on', 'ContentGuide', NULL, NULL, 
                            'ContentGuide', 'Id', 'ContentGuide', 'N', 'ContentGuide', 
                            'modified_on', NULL, NULL)";
            // All four rows are inserted in one statement, and the check is given FieldKey 6001.
            check_insert_row_exist("MetaDataField", "FieldKey", "6001", sql);


            // Creates set 6000 for the guide list. The four column rows below refer to this Id.
            sql = @"Insert into MetaDataDrillThruSet (Id, HLSysType, Name, FactGroupName, FromTableQuery, DrillThruType, DefaultAliasName, isDefault, SortColumns)
                        Values (6000, 'DTContentGuide', 'Content Guide List', 'ContentGuide', 'ContentGuide', 'ContentGuide', NULL, 1, NULL);";
            check_insert_row_exist("MetaDataDrillThruSet", "Id", "6000", sql);


            // Key 6004 is the only guide column with Datatype HLText. The columns appear in
            // DisplayOrder 10, 15, 20 and 25.
            sql = @"Insert into MetadataDrillThruSetColumn (MetadataDrillThruSetId, MetadataId, Datatype, FieldName, DisplayOrder, TableName, ColumnName, EmptyColor)
                        Values 
                            (6000, 6001, NULL, 'Id', 10, NULL, NULL, NULL),
                            (6000, 6002, NULL, 'Name'    , 15, NULL, NULL, NULL),
                            (6000, 6003, NULL, 'Created On', 20, NULL, NULL, NULL),
                            (6000, 6004, 'HLText', 'Modified On', 25, NULL, NULL, NULL)";
            check_insert_row_exist("MetaDataDrillThruSetColumn", "MetaDataDrillThruSetId", "6000", sql);


            // Registers ContentGuideSection with alias cgs. Its field rows below use ContentGuide
            // as FactGroupName.
            sql = @"Insert into MetadataTable (TableName, PrimaryKeyName, AliasName, TableType)
                                Values  ('ContentGuideSection', 'Id', 'cgs', 'Fact')";
            check_insert_row_exist("MetaDataTable", "TableName", "ContentGuideSection", sql);


            // The section entries 6101–6104 all pass 1 as the tenth argument.
            md = MetaDataDAL.load_MetaDataPaletteConfiguration(6101, "ContentGuide", "Sections Count", "Number of Sections", "HLCount", true, "N", null, 999, 1,
                                                                "N", "N", "N", 0, 0, null, "Y", "N");
            MetaDataDAL.create_metadataEntry(md);

            md = MetaDataDAL.load_MetaDataPaletteConfiguration(6102, "ContentGuide", "Sections Name", "Name of section", "HLSearchList", true, "Y", null, 999, 1,
                                                                "N", "N", "N", 0, 0, null, "N", "N");
            MetaDataDAL.create_metadataEntry(md);

            md = MetaDataDAL.load_MetaDataPaletteConfiguration(6103, "ContentGuide", "Section Created On", "Date of Creation", "HLDate", true, "Y", null, 999, 1,
                                                                "N", "N", "N", 0, 0, null, "N", "N");
            MetaDataDAL.create_metadataEntry(md);

            md = MetaDataDAL.load_MetaDataPaletteConfiguration(6104, "ContentGuide", "Section Modified On", "Last modification date", "HLDate", true, "Y", null, 999, 1,
                                                                "N", "N", "N", 0, 0, null, "N", "N");
            MetaDataDAL.create_metadataEntry(md);


            sql = "";
            // The section fields leave FactTableName, FactTableJoinKey and DimensionTableJoinKey
            // NULL. They set FactGroupName to ContentGuide and DrillThruType to
            // ContentGuideSection.
            sql = @"INSERT INTO [dbo].[MetaDataField](
                            [FieldKey], [ColumnName], [TableName], [AliasName], [SqlFilter], 
                            [FactTableName], [FactTableJoinKey], [FactGroupName], [DrillThruDefault], [DrillThruType],
                            [DimensionTableJoinKey], [Get_filterfromFact], [Fact_Filter]   )
                        Values
                      (6101, 'Id', 'ContentGuideSection', NULL, NULL, 
                            NULL, NULL, 'ContentGuide', 'N', 'ContentGuideSection', 
                            NULL, NULL, NULL),
                      (6102, 'name', 'ContentGuideSection', NULL, NULL, 
                            NULL, NULL, 'ContentGuide', 'N', 'ContentGuideSection', 
                            NULL, NULL, NULL),
                      (6103, 'created_on', 'ContentGuideSection', NULL, NULL, 
                            NULL, NULL, 'ContentGuide', 'N', 'ContentGuideSection', 
                            NULL, NULL, NULL),
                      (6104, 'modified_on', 'ContentGuideSection', NULL, NULL, 
                            NULL, NULL, 'ContentGuide', 'N', 'ContentGuideSection', 
                            NULL, NULL, NULL)";
            // The check is given FieldKey 6102, not 6101, the first key in this statement.
            check_insert_row_exist("MetaDataField", "FieldKey", "6102", sql);


            // Creates set 6100, with HLSysType DTContentGuideSections.
            sql = @"Insert into MetaDataDrillThruSet (Id, HLSysType, Name, FactGroupName, FromTableQuery, DrillThruType, DefaultAliasName, isDefault, SortColumns)
                        Values (6100, 'DTContentGuideSections', 'Content Guide Section List', 'ContentGuideSection', 'ContentGuideSection', 'ContentGuideSection', NULL, 1, NULL);";
            check_insert_row_exist("MetaDataDrillThruSet", "Id", "6100", sql);


            sql = @"Insert into MetadataDrillThruSetColumn (MetadataDrillThruSetId, MetadataId, Datatype, FieldName, DisplayOrder, TableName, ColumnName, EmptyColor)
                        Values 
                            (6100, 6101, NULL, 'Id', 10, NULL, NULL, NULL),
                            (6100, 6102, NULL, 'Name'    , 15, NULL, NULL, NULL),
                            (6100, 6103, NULL, 'Section Created On', 20, NULL, NULL, NULL),
                            (6100, 6104, 'HLText', 'Section Modified On', 25, NULL, NULL, NULL)";
            check_insert_row_exist("MetaDataDrillThruSetColumn", "MetaDataDrillThruSetId", "6100", sql);


            // This must run after create_metadataEntry for key 6101 so that the row exists. An
            // UPDATE that matches no row changes nothing and raises no error. It goes through
            // runsql with no check, so it runs on every call of this method.
            sql = @"UPDATE MetaDataPaletteConfiguration SET [AddNewVUDefault] = 'N'
                        WHERE [FieldKey] = 6101";
            runsql(sql);


            // Registers ContentGuideDigitalAssets with alias cgda.
            sql = @"Insert into MetadataTable (TableName, PrimaryKeyName, AliasName, TableType)
                                Values  ('ContentGuideDigitalAssets', 'Id', 'cgda', 'Fact')";
            check_insert_row_exist("MetaDataTable", "TableName", "ContentGuideDigitalAssets", sql);

                        
            // Palette entries exist for keys 6201–6203 only. Key 6204 (FilePath) appears in
            // MetaDataField and in the drill-through columns below but has no palette entry in
            // this method.
            md = MetaDataDAL.load_MetaDataPaletteConfiguration(6201, "ContentGuide", "Assets Count", "Number of Assets", "HLCount", true, "N", null, 999, 1,
                                                                "N", "N", "N", 0, 0, null, "Y", "N");
            MetaDataDAL.create_metadataEntry(md);

            // Keys 6202 and 6203 both pass 6 as the tenth argument.
            md = MetaDataDAL.load_MetaDataPaletteConfiguration(6202, "ContentGuide", "Asset Type", "Type of Asset (img/pdf)", "HLSearchList", true, "Y", null, 999, 6,
                                                                "N", "N", "N", 0, 0, null, "N", "N");
            MetaDataDAL.create_metadataEntry(md);
                        
            md = MetaDataDAL.load_MetaDataPaletteConfiguration(6203, "ContentGuide", "Asset Date", "Asset Created On Date", "HLDate", true, "Y", null, 999, 6,
                                                                "N", "N", "N", 0, 0, null, "N", "N");
            MetaDataDAL.create_metadataEntry(md);


            sql = "";
            // Key 6201 is the only field in this file with DrillThruDefault Y. DrillThruType here
            // is ContentGuideAssets while FactGroupName is ContentGuideDigitalAssets, and the set
            // row below uses the same pair.
            sql = @"INSERT INTO [dbo].[MetaDataField](
                            [FieldKey], [ColumnName], [TableName], [AliasName], [SqlFilter], 
                            [FactTableName], [FactTableJoinKey], [FactGroupName], [DrillThruDefault], [DrillThruType],
                            [DimensionTableJoinKey], [Get_filterfromFact], [Fact_Filter]   )
                        Values
                      (6201, 'Id', 'ContentGuideDigitalAssets', NULL, NULL, 
                            NULL, NULL, 'ContentGuideDigitalAssets', 'Y', 'ContentGuideAssets', 
                            NULL, NULL, NULL),
                      (6202, 'FileType', 'ContentGuideDigitalAssets', NULL, NULL, 
                            NULL, NULL, 'ContentGuideDigitalAssets', 'N', 'ContentGuideAssets', 
                            NULL, NULL, NULL),
                      (6203, 'Created_On', 'ContentGuideDigitalAssets', NULL, NULL, 
                            NULL, NULL, 'ContentGuideDigitalAssets', 'N', 'ContentGuideAssets', 
                            NULL, NULL, NULL),
                      (6204, 'FilePath', 'ContentGuideDigitalAssets', NULL, NULL, 
                            NULL, NULL, 'ContentGuideDigitalAssets', 'N', 'ContentGuideAssets', 
                            NULL, NULL, NULL)";
            // All four rows are inserted in one statement, and the check is given FieldKey 6201.
            check_insert_row_exist("MetaDataField", "FieldKey", "6201", sql);


            // Creates set 6200. Its DrillThruType, ContentGuideAssets, matches the field rows
            // above.
            sql = @"Insert into MetaDataDrillThruSet (Id, HLSysType, Name, FactGroupName, FromTableQuery, DrillThruType, DefaultAliasName, isDefault, SortColumns)
                        Values (6200, 'DTContentGuideDigitalAssets', 'Content Guide Digital Assets List', 'ContentGuideDigitalAssets', 'ContentGuideDigitalAssets', 'ContentGuideAssets', NULL, 1, NULL);";
            check_insert_row_exist("MetaDataDrillThruSet", "Id", "6200", sql);


            // Adds three columns: 6201, 6203 and 6204. Key 6202 (FileType) has no column. The rows
            // are written with DisplayOrder 10, 25 and 15, so sorting by that value places File
            // between Id and Created On.
            sql = @"Insert into MetadataDrillThruSetColumn (MetadataDrillThruSetId, MetadataId, Datatype, FieldName, DisplayOrder, TableName, ColumnName, EmptyColor)
                        Values 
                            (6200, 6201, NULL, 'Id', 10, NULL, NULL, NULL),
                            (6200, 6203, NULL, 'Created On', 25, NULL, NULL, NULL),
                            (6200, 6204, NULL, 'File', 15, NULL, NULL, NULL)";
            check_insert_row_exist("MetaDataDrillThruSetColumn", "MetaDataDrillThruSetId", "6200", sql);
        }

        /// <summary>
        /// Creates the ExternalAuthenticationTokens table with a clustered primary key on its
        /// identity Id. The trailing ALTER makes Available default to 1. Token is nvarchar(250), so
        /// longer values do not fit. CreatedOn has no default and must be supplied.
        /// </summary>
        internal static void Initialize_ExternalAuthenticationSchema()
        {           
            string create_table_sql = @"SET ANSI_NULLS ON
                                            SET QUOTED_IDENTIFIER ON
                                            CREATE TABLE [dbo].[ExternalAuthenticationTokens](
	                                            [Id] [int] IDENTITY(1,1) NOT NULL,
	                                            [UserId] [nvarchar] (50) NOT NULL,
	                                            [Token] [nvarchar](250) NOT NULL,
	                                            [Source] [nvarchar](50) NOT NULL,
	                                            [CreatedOn] [datetime] NOT NULL,
	                                            [Available] [bit] NOT NULL,
                                             CONSTRAINT [PK_ExternalAuthenticationTokens] PRIMARY KEY CLUSTERED 
                                            (
	                                            [Id] ASC
                                            )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
                                            ) ON [PRIMARY] 
                                            ALTER TABLE [dbo].[ExternalAuthenticationTokens] ADD  CONSTRAINT [DF_ExternalAuthenticationTokens_Available]  DEFAULT ((1)) FOR [Available]";
            // The first argument must match the table named in the statement above.
            check_create_table("ExternalAuthenticationTokens", create_table_sql);
        }        
                
        /// <summary>
        /// Public, unlike the other two initializers. Creates DashBoard with all of its columns,
        /// then runs four ALTER steps, each passed with a column name. On a table made by the
        /// CREATE here, every column those ALTERs add is already present.
        /// </summary>
        public static void Initialize_DashBoardSchema()
        {
            //Create Dashboard Table     
            string dashboard_sql = @"SET ANSI_NULLS ON
                                        SET QUOTED_IDENTIFIER ON
                                        SET ANSI_PADDING ON
                                        CREATE TABLE [dbo].[DashBoard](
	                                        [Id] [int] IDENTITY(1,1) NOT NULL,
	                                        [Name] [varchar](50) NOT NULL,
	                                        [Description] [varchar](255) NOT NULL,
	                                        [LastUpdatedByUserId] [int] NOT NULL,
	                                        [Deleted] [char](1) NULL,
	                                        [CreatedOn] [datetime] NOT NULL,
	                                        [LastUpdatedOn] [datetime] NOT NULL,
	                                        [DashBoardGuid] [varchar](250) NOT NULL,
	                                        [PrivacyLock] [int] NULL,
	                                        [CreatedByUserId] [int] NOT NULL,
                                            [dashboardType] [tinyint],
                                            [additionalData] [varchar](MAX),
                                            [profilePic] [varchar](512),
                                            [rgborname_color] [varchar] (128) NULL,
                                            [javascriptprocessor] [varchar] (128) NULL DEFAULT NULL,
                                            [AppGUID] [varchar] (200) NULL DEFAULT NULL
                
                                         CONSTRAINT [PK_DashBoard] PRIMARY KEY CLUSTERED 
                                        (
	                                        [Id] ASC
                                        )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
                                        ) ON [PRIMARY]
                                        SET ANSI_PADDING OFF
                                        ALTER TABLE [dbo].[DashBoard] ADD  CONSTRAINT [DF_DashBoard_CreatedByUserId]  DEFAULT ((-1)) FOR [CreatedByUserId]
                                        ";
            // The statement sets ANSI_PADDING ON before the CREATE, so the char and varchar
            // columns are defined under that setting, and sets it OFF afterwards. CreatedByUserId
            // defaults to -1. LastUpdatedByUserId, Name, Description and DashBoardGuid have no
            // default and must be supplied.
            check_create_table("DashBoard", dashboard_sql);


            // One ALTER adds three columns, dashboardType, additionalData and profilePic. The
            // check is given dashboardType alone as the column name.
            string sql = @"ALTER TABLE [dbo].[Dashboard]
                                            ADD dashboardType  TINYINT,
                                                additionalData VARCHAR(MAX),
                                                profilePic     VARCHAR(512);";
            check_add_column("Dashboard", "dashboardType", sql);

            // Adds rgborname_color as a nullable varchar(128), the same definition as in the
            // CREATE above.
            sql = @"ALTER TABLE [dbo].[Dashboard] ADD rgborname_color VARCHAR(128);";

            check_add_column("Dashboard", "rgborname_color", sql);

            // DEFAULT NULL creates a default constraint whose value equals what an omitted
            // nullable column gets anyway. The same pattern is used for AppGUID below.
            sql = @"ALTER TABLE [dbo].[Dashboard] ADD javascriptprocessor VARCHAR(128) DEFAULT NULL;";

            check_add_column("Dashboard", "javascriptprocessor", sql);

            // AppGUID is varchar(200), matching its definition in the CREATE statement.
            sql = @"ALTER TABLE [dbo].[Dashboard] ADD AppGUID VARCHAR(200) DEFAULT NULL;";

            check_add_column("Dashboard", "AppGUID", sql);
        }
    }
}
