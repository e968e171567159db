/*
 * Creates and seeds the metadata support tables, views and default rows for aggregates, filters,
 * table aliases, table relations, measure sets and bins, each as a static step on SchemaInitDAL.
 * Each step builds CREATE TABLE, CREATE VIEW or INSERT text as a verbatim string and hands it to
 * the class's shared helpers, passing a table name and, for inserts, a key column and value. Seed
 * rows carry tokens such as __MEASURENAME__, [AliasName1].[[ColumnName1]], [val1] and [FieldName],
 * which are stored as text and not resolved here. Some steps chain: CreateMetadataFilterTable ends
 * by calling Populate_MetadataFilterTable, and CreateMetadataBinTableSet calls
 * LoadMetadataBinTable only when the bin table was absent at the start of the call.
 */
using ValtaTo.DataTransferObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using Amazon.Runtime.Internal.Util;

namespace ValtaTo.DataLayer
{
    public partial class SchemaInitDAL : BaseDAL
    {
        /// <summary>
        /// Rebuilds the aggregate lookup. It drops the table if found, recreates it, seeds the SQL
        /// aggregate text for each data type and publishes the rows through vwMetadataAggregate.
        /// </summary>
        private static void CreateMetadataAggregateTable()
        {
            string sSQL = "";
            // Of the tables set up here, only MetadataAggregate is dropped when found. Its seed
            // rows therefore come from the literals below on each call rather than carrying over
            // from an earlier run.
            if (check_table_exist("MetadataAggregate", null))
            {
                drop_table("MetadataAggregate");
            }
            // DefaultFunction is char(1) and defaults to 'N'; the seed rows mark the preselected
            // aggregate with 'Y'. SQLAggregateFunction is 1024 characters wide so it can hold the
            // whole window expressions seeded below, not just a function name.
            sSQL = @"SET ANSI_NULLS ON
                                        SET QUOTED_IDENTIFIER ON
                                        SET ANSI_PADDING ON
                                        CREATE TABLE [dbo].[MetadataAggregate](
	                                        [Id] [int] IDENTITY(1,1) NOT NULL,
	                                        [DataType] [varchar](64) NULL,
	                                        [DefaultFunction] [char](1) NOT NULL,
	                                        [AggregateFunction] [varchar](64) NULL,
	                                        [SQLAggregateFunction] [varchar](1024) NULL,
	                                        [AggregationType] [varchar](64) NULL
                                        ) ON [PRIMARY]
                                        SET ANSI_PADDING OFF
                                        ALTER TABLE [dbo].[MetadataAggregate] ADD  CONSTRAINT [DF_MetadataAggregate_DefaultFunction]  DEFAULT ('N') FOR [DefaultFunction]
                                        ";
            check_create_table("MetadataAggregate", sSQL);

            // One statement seeds three counting types, HLCount, HLSearchList and HLList, each
            // with Total mapped to Count as its default function.
            sSQL = @"Insert into MetadataAggregate(DataType,DefaultFunction,AggregateFunction,SQLAggregateFunction,AggregationType)
                    Values    ('HLCount', 'Y', 'Total', 'Count', NULL)
                            , ('HLSearchList', 'Y', 'Total', 'Count', NULL)
                            , ('HLList', 'Y', 'Total', 'Count', NULL)";
            // Only HLCount is passed as the key value. The HLSearchList and HLList rows ride along
            // in the same statement and have no key of their own.
            check_insert_row_exist("MetadataAggregate", "DataType", "HLCount", sSQL);


            // Seeds twelve functions for HLDuration, with Average as the only default. Plain rows
            // give a bare aggregate name such as Avg or Sum. Rows typed 'window' give a
            // PERCENTILE_CONT ... OVER (PARTITION BY ...) expression whose fraction sets the cut:
            // .25 for FirstQuartile, .5 for Median, .90 for Percentile90th. WeightedAverage reads
            // Sum(m * w) / sum(w) once the measure and its weight are put in for __MEASURENAME__
            // and __WTMEASURENAME__.
            sSQL = @"Insert into MetadataAggregate(DataType	,DefaultFunction	,AggregateFunction	,SQLAggregateFunction	,AggregationType)
                    Values
                     ('HLDuration', 'N', 'FirstQuartile', 'PERCENTILE_CONT(.25) within group (order by __MEASURENAME__) over (partition by __GROUPBY__)', 'window')
                    ,('HLDuration',	'Y' ,'Average'  ,'Avg'  ,NULL)
                    ,('HLDuration', 'N', 'WeightedAverage', 'Sum(__MEASURENAME__ * __WTMEASURENAME__) / sum(__WTMEASURENAME__)', NULL)
                    ,('HLDuration',	'N' ,'Maximum'  ,'Max'  ,NULL)
                    ,('HLDuration',	'N' ,'Median'       ,'PERCENTILE_CONT(.5) within group (order by __MEASURENAME__) over (partition by __GROUPBY__)'  ,'window')
                    ,('HLDuration',	'N' ,'Minimum'  ,'Min'  ,NULL)
                    ,('HLDuration',	'N' ,'Percentile10th'   ,'PERCENTILE_CONT(.10) within group (order by __MEASURENAME__) over (partition by __GROUPBY__)' ,'window')
                    ,('HLDuration',	'N' ,'Percentile90th'   ,'PERCENTILE_CONT(.90) within group (order by __MEASURENAME__) over (partition by __GROUPBY__)' ,'window')
                    ,('HLDuration',	'N' ,'STDEV'    ,'stdev'    ,NULL)
                    ,('HLDuration',	'N' ,'STDEVP'   ,'stdevp'   ,NULL)
                    ,('HLDuration',	'N' ,'ThirdQuartile'    ,'PERCENTILE_CONT(.75) within group (order by __MEASURENAME__) over (partition by __GROUPBY__)' ,'window')
                    ,('HLDuration',	'N' ,'Total'    ,'Sum'  ,NULL)";
            // Keyed on HLDuration. The text of this statement is then reused by the three Replace
            // calls that follow.
            check_insert_row_exist("MetadataAggregate", "DataType", "HLDuration", sSQL);

            //same setting for HLDecimal
            sSQL = sSQL.Replace("HLDuration", "HLDecimal");
            // The Replace calls chain, each rewriting the previous result. This text is the
            // HLDuration insert with every HLDuration turned into HLDecimal; the next call turns
            // HLDecimal into HLNumber, and the last turns HLNumber into HLMoney. Searching for
            // HLDuration at a later step would find no match and insert the previous type's rows
            // under the new key. Replace is ordinal and no function expression contains these
            // tokens, so only the DataType values change and each type gets the same twelve rows.
            check_insert_row_exist("MetadataAggregate", "DataType", "HLDecimal", sSQL);
            //same setting for HLNumber
            sSQL = sSQL.Replace("HLDecimal", "HLNumber");
            check_insert_row_exist("MetadataAggregate", "DataType", "HLNumber", sSQL);

            //same setting for HLMoney
            sSQL = sSQL.Replace("HLNumber", "HLMoney");
            check_insert_row_exist("MetadataAggregate", "DataType", "HLMoney", sSQL);

            // HLAge gets nine functions, leaving out Average, WeightedAverage and Total. No row is
            // marked 'Y', so this type has no default aggregate in the seed.
            sSQL = @"Insert into MetadataAggregate(DataType	,DefaultFunction	,AggregateFunction	,SQLAggregateFunction	,AggregationType)
                    Values
                     ('HLAge',  'N', 'FirstQuartile', 'PERCENTILE_CONT(.25) within group (order by __MEASURENAME__) over (partition by __GROUPBY__)', 'window')
                    ,('HLAge',	'N' ,'Maximum'  ,'Max'  ,NULL)
                    ,('HLAge',	'N' ,'Median'       ,'PERCENTILE_CONT(.5) within group (order by __MEASURENAME__) over (partition by __GROUPBY__)'  ,'window')
                    ,('HLAge',	'N' ,'Minimum'  ,'Min'  ,NULL)
                    ,('HLAge',	'N' ,'Percentile10th'   ,'PERCENTILE_CONT(.10) within group (order by __MEASURENAME__) over (partition by __GROUPBY__)' ,'window')
                    ,('HLAge',	'N' ,'Percentile90th'   ,'PERCENTILE_CONT(.90) within group (order by __MEASURENAME__) over (partition by __GROUPBY__)' ,'window')
                    ,('HLAge',	'N' ,'STDEV'    ,'stdev'    ,NULL)
                    ,('HLAge',	'N' ,'STDEVP'   ,'stdevp'   ,NULL)
                    ,('HLAge',	'N' ,'ThirdQuartile'    ,'PERCENTILE_CONT(.75) within group (order by __MEASURENAME__) over (partition by __GROUPBY__)' ,'window')
                    ";
            check_insert_row_exist("MetadataAggregate", "DataType", "HLAge", sSQL);

            //same setting for HLPercentage
            sSQL = sSQL.Replace("HLAge", "HLPercentage");
            // HLPercentage reuses the HLAge text through the same Replace step, so it also has the
            // nine functions and no default.
            check_insert_row_exist("MetadataAggregate", "DataType", "HLPercentage", sSQL);

            //Create view
            sSQL = @"Create View [dbo].[vwMetadataAggregate] as 
                            Select Id, DataType, DefaultFunction, AggregateFunction, SQLAggregateFunction, AggregationType
	                            from MetaDataAggregate
                            GO";
            // The view passes every column of MetaDataAggregate through unchanged and is handed to
            // the drop-and-create helper by name.
            check_drop_create_view("vwMetadataAggregate", sSQL);
      }

        /// <summary>
        /// Creates MetaDataFilter and makes sure HideInPalette exists. It then runs
        /// CreateMetaDataFilterFunctions, seeds eight comparison filters for HLDate and HLNumber,
        /// and hands off to Populate_MetadataFilterTable for the view.
        /// </summary>
        private static void CreateMetadataFilterTable()
        {
            // Ids start at 9000. Columns left out of an insert fall back to DisplayText 'NOT
            // CONFIGURED', Available 0 and KeyValue -1, so a row stays out of vwMetadataFilter
            // unless it sets Available to 1.
            string sSQL = @"  SET ANSI_NULLS ON
                                        SET QUOTED_IDENTIFIER ON
                                        SET ANSI_PADDING ON

                                        CREATE TABLE [dbo].[MetaDataFilter](
	                                        [Id] [int] IDENTITY(9000,1) NOT NULL,
	                                        [DataType] [varchar](20) NOT NULL,
	                                        [FilterCondition] [varchar](30) NOT NULL,
	                                        [DisplayText] [varchar](1024) NOT NULL,
	                                        [Available] [bit] NOT NULL,
	                                        [KeyValue] [bigint] NOT NULL,
	                                        [DisplayOrder] [int] NULL,
	                                        [SqlFilterCondition] [varchar](2048) NULL,
                                            [HideInPalette] bit NOT NULL DEFAULT 0,
                                         CONSTRAINT [PK_MetaDataFilter] PRIMARY KEY CLUSTERED 
                                        (
	                                        [Id] ASC
                                        )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
                                        ) ON [PRIMARY]
                                        SET ANSI_PADDING OFF
                                        ALTER TABLE [dbo].[MetaDataFilter] ADD  CONSTRAINT [DF_MetaDataFilter_DisplayText]  DEFAULT ('NOT CONFIGURED') FOR [DisplayText]
                                        ALTER TABLE [dbo].[MetaDataFilter] ADD  CONSTRAINT [DF_MetaDataFilter_Available]  DEFAULT ((0)) FOR [Available]
                                        ALTER TABLE [dbo].[MetaDataFilter] ADD  CONSTRAINT [DF_MetaDataFilter_KeyValue]  DEFAULT ((-1)) FOR [KeyValue]
                                        ";
            check_create_table("MetadataFilter", sSQL);
            sSQL = "ALTER TABLE [dbo].[MetaDataFilter] ADD  HideInPalette bit NOT NULL DEFAULT 0";
            // HideInPalette is also in the CREATE text; it is named here again so that a
            // MetaDataFilter that already exists without the column gets it through the add-column
            // helper.
            check_add_column("MetaDataFilter", "HideInPalette", sSQL);
            CreateMetaDataFilterFunctions();
            // Each seed filter stores a condition template: [AliasName1].[[ColumnName1]] marks the
            // column and [val1] the value. In the verbatim string, ''[val1]'' is two quote
            // characters, which the SQL literal reads as one. The stored HLDate text is therefore
            // ([AliasName1].[[ColumnName1]] <= '[val1]'), with the date quoted. All eight rows
            // share FilterCondition 'IGNORE', Available 1, KeyValue -1, DisplayOrder 1 and
            // HideInPalette 1.
            sSQL = @"INSERT INTO [dbo].[MetaDataFilter]([DataType],[FilterCondition] ,[DisplayText],[Available],[KeyValue],[DisplayOrder],[SqlFilterCondition],[HideInPalette])
     VALUES ('HLDate','IGNORE','Smaller Than or Equal To',1,-1,1,'([AliasName1].[[ColumnName1]] <= ''[val1]'')',1)";

            // First guard: look up an existing row by DataType and DisplayText before inserting.
            string sSQL2 = @"select Id from MetaDataFilter where DataType='HLDate' and DisplayText='Smaller Than or Equal To'";
            Int64 filterId = runsql_returnValue(sSQL2);
            // Any result not above zero lets the insert go ahead. Ids here start at 9000, so a
            // found row's Id is positive and skips the insert.
            if (!(filterId > 0))
            {
                // A second check, keyed on SqlFilterCondition, is handed to the insert helper. The
                // key value is passed with the doubled quotes exactly as they appear in the
                // statement's literal.
                check_insert_row_exist("MetaDataFilter", "SqlFilterCondition", "([AliasName1].[[ColumnName1]] <= ''[val1]'')", sSQL);
            }

            // Same pattern for the >= filter, differing only in operator and DisplayText.
            sSQL = @"INSERT INTO [dbo].[MetaDataFilter]([DataType],[FilterCondition],[DisplayText],[Available],[KeyValue],[DisplayOrder],[SqlFilterCondition],[HideInPalette])
     VALUES ('HLDate','IGNORE','Greater Than or Equal To',1,-1,1,'([AliasName1].[[ColumnName1]] >= ''[val1]'')',1)";

            sSQL2 = @"select Id from MetaDataFilter where DataType='HLDate' and DisplayText='Greater Than or Equal To'";
            filterId = runsql_returnValue(sSQL2);
            if (!(filterId > 0))
            {
                check_insert_row_exist("MetaDataFilter", "SqlFilterCondition", "([AliasName1].[[ColumnName1]] >= ''[val1]'')", sSQL);
            }
                // The strict comparisons follow. DisplayText must stay distinct within a DataType,
                // because that pair is what the first guard looks up.
                sSQL = @"INSERT INTO [dbo].[MetaDataFilter]([DataType],[FilterCondition] ,[DisplayText],[Available],[KeyValue],[DisplayOrder],[SqlFilterCondition],[HideInPalette])
     VALUES ('HLDate','IGNORE','Smaller Than',1,-1,1,'([AliasName1].[[ColumnName1]] < ''[val1]'')',1)";
            sSQL2 = @"select Id from MetaDataFilter where DataType='HLDate' and DisplayText='Smaller Than'";
            filterId = runsql_returnValue(sSQL2);
            if (!(filterId > 0))
            {
                check_insert_row_exist("MetaDataFilter", "SqlFilterCondition", "([AliasName1].[[ColumnName1]] < ''[val1]'')", sSQL);
            }
                sSQL = @"INSERT INTO [dbo].[MetaDataFilter]([DataType],[FilterCondition],[DisplayText],[Available],[KeyValue],[DisplayOrder],[SqlFilterCondition],[HideInPalette])
     VALUES ('HLDate','IGNORE','Greater Than',1,-1,1,'([AliasName1].[[ColumnName1]] > ''[val1]'')',1)";
            sSQL2 = @"select Id from MetaDataFilter where DataType='HLDate' and DisplayText='Greater Than'";
            filterId = runsql_returnValue(sSQL2);
            if (!(filterId > 0))
            {
                check_insert_row_exist("MetaDataFilter", "SqlFilterCondition", "([AliasName1].[[ColumnName1]] > ''[val1]'')", sSQL);
            }
            //dataType = 'HLNumber'
            sSQL = @"INSERT INTO [dbo].[MetaDataFilter]([DataType],[FilterCondition] ,[DisplayText],[Available],[KeyValue],[DisplayOrder],[SqlFilterCondition],[HideInPalette])
            VALUES ('HLNumber','IGNORE','Greater Than',1,-1,1,'([AliasName1].[[ColumnName1]] > [val1])',1)";
            // Unlike the HLDate rows, [val1] has no quotes here, so a value put in for it stays a
            // numeric literal, such as > 10 rather than > '10'.
            sSQL2 = @"select Id from MetaDataFilter where DataType='HLNumber' and DisplayText='Greater Than'";
            filterId = runsql_returnValue(sSQL2);
            if (!(filterId > 0))
            {
                check_insert_row_exist("MetaDataFilter", "SqlFilterCondition", "([AliasName1].[[ColumnName1]] > [val1])", sSQL);
            }

                sSQL = @"INSERT INTO [dbo].[MetaDataFilter]([DataType],[FilterCondition] ,[DisplayText],[Available],[KeyValue],[DisplayOrder],[SqlFilterCondition],[HideInPalette])
        VALUES ('HLNumber','IGNORE','Smaller Than',1,-1,1,'([AliasName1].[[ColumnName1]] < [val1])',1)";
            sSQL2 = @"select Id from MetaDataFilter where DataType='HLNumber' and DisplayText='Smaller Than'";
            filterId = runsql_returnValue(sSQL2);
            if (!(filterId > 0))
            {
                check_insert_row_exist("MetaDataFilter", "SqlFilterCondition", "([AliasName1].[[ColumnName1]] < [val1])", sSQL);
            }
                sSQL = @"INSERT INTO [dbo].[MetaDataFilter]([DataType],[FilterCondition] ,[DisplayText],[Available],[KeyValue],[DisplayOrder],[SqlFilterCondition],[HideInPalette])
     VALUES ('HLNumber','IGNORE','Greater Than or Equal To',1,-1,1,'([AliasName1].[[ColumnName1]] >= [val1])',1)";
            sSQL2 = @"select Id from MetaDataFilter where DataType='HLNumber' and DisplayText='Greater Than or Equal To'";
            filterId = runsql_returnValue(sSQL2);
            if (!(filterId > 0))
            {
                check_insert_row_exist("MetaDataFilter", "SqlFilterCondition", "([AliasName1].[[ColumnName1]] >= [val1])", sSQL);
            }
                sSQL = @"INSERT INTO [dbo].[MetaDataFilter]([DataType],[FilterCondition] ,[DisplayText],[Available],[KeyValue],[DisplayOrder],[SqlFilterCondition],[HideInPalette])
     VALUES ('HLNumber','IGNORE','Smaller Than or Equal To',1,-1,1,'([AliasName1].[[ColumnName1]] <= [val1])',1)";
            sSQL2 = @"select Id from MetaDataFilter where DataType='HLNumber' and DisplayText='Smaller Than or Equal To'";
            filterId = runsql_returnValue(sSQL2);
            if (!(filterId > 0))
            {
                check_insert_row_exist("MetaDataFilter", "SqlFilterCondition", "([AliasName1].[[ColumnName1]] <= [val1])", sSQL);
            }
            // The view is defined only after all seed rows are written.
            Populate_MetadataFilterTable();
        }

        /// <summary>
        /// Adds no rows. It defines vwMetadataFilter as the available filters drawn from two
        /// MetaDataFilter tables.
        /// </summary>
        private static void Populate_MetadataFilterTable()
        {
            // The first branch reads the table in the database given by the three-part name and
            // forces HideInPalette to 0. The second reads the local dbo table with its own
            // HideInPalette. Both keep only rows whose Available bit equals '1'. UNION drops rows
            // that match in every column, so a filter present in both places appears twice when
            // its local HideInPalette is 1, since the forced 0 differs.
            string sSQL = @" CREATE View [dbo].[vwMetadataFilter] as
                            SELECT [Id]
                                  ,[DataType]
                                  ,[FilterCondition]
                                  ,[DisplayText]
                                  ,[Available]
                                  ,[KeyValue]
                                  ,[DisplayOrder]
                                  ,[SqlFilterCondition],
                                      0 as HideInPalette
                              FROM [HL_Customer].[dbo].[MetaDataFilter] where Available = '1'
                              Union
                              SELECT [Id]
                                  ,[DataType]
                                  ,[FilterCondition]
                                  ,[DisplayText]
                                  ,[Available]
                                  ,[KeyValue]
                                  ,[DisplayOrder]
                                  ,[SqlFilterCondition],    
                                    [HideInPalette]
                              FROM [dbo].[MetaDataFilter] where Available = '1'";
            string view_name = "vwMetadataFilter";
          
            // The view is created only when none exists. A view already present keeps its earlier
            // definition even if the text above changes.
            if (!check_view_exists(view_name))
                check_drop_create_view(view_name, sSQL);

        }

        /// <summary>
        /// Creates MetaDataTable, then adds a letters-and-digits check on AliasName to both
        /// MetadataField and MetadataTable.
        /// </summary>
        private static void CreateMetadataTableTable()
        {
            // AliasName is at most five characters, and the check added below limits it to letters
            // and digits.
            string sSQL = @"  SET ANSI_NULLS ON
                                        SET QUOTED_IDENTIFIER ON
                                        SET ANSI_PADDING ON
                                        CREATE TABLE [dbo].[MetaDataTable](
	                                        [Id] [int] IDENTITY(1,1) NOT NULL,
	                                        [TableName] [varchar](150) NOT NULL,
	                                        [PrimaryKeyName] [varchar](50) NOT NULL,
	                                        [AliasName] [varchar](5) NOT NULL,
	                                        [TableType] [varchar](50) NULL,
                                         CONSTRAINT [PK_MetaDataTable_new] PRIMARY KEY CLUSTERED 
                                        (
	                                        [Id] ASC
                                        )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
                                        ) ON [PRIMARY]

                                        SET ANSI_PADDING OFF";
            check_create_table("MetadataTable", sSQL);
            string constraintSQL = "";

            // The helper takes the table and column and returns a list of constraint names. A null
            // result skips adding the check entirely. Names are lowered before the compare, so a
            // constraint stored as ck_Numbers_Alphabets_mf still matches.
            List<string> constraintName =check_userdefined_constraint_exists("MetadataField", "AliasName");
            if ((constraintName != null) && (!constraintName.ConvertAll(x => x.ToLower()).Contains("ck_numbers_alphabets_mf")))
            {
                // NOT LIKE '%[^0-9A-Za-z]%' rejects any value containing a character other than a
                // digit or letter. For example, 'A1' passes, 'a_b' fails at the underscore, and an
                // empty string passes because it has no character to match. WITH NOCHECK applies
                // the rule only to later inserts and updates and leaves existing rows unchecked.
                constraintSQL = "ALTER TABLE MetadataField WITH NOCHECK ADD CONSTRAINT ck_Numbers_Alphabets_mf CHECK (AliasName NOT LIKE '%[^0-9A-Za-z]%');";
                runsql(constraintSQL);
            }
            constraintName = check_userdefined_constraint_exists("Metadatatable", "AliasName");
            if ((constraintName != null) && (!constraintName.ConvertAll(x => x.ToLower()).Contains("ck_numbers_alphabets_md")))
            {
                // Same rule on MetadataTable under its own name, suffixed md rather than mf, so
                // the two constraint names do not clash.
                constraintSQL = "ALTER TABLE Metadatatable  WITH NOCHECK ADD CONSTRAINT ck_Numbers_Alphabets_md CHECK (AliasName NOT LIKE '%[^0-9A-Za-z]%');";
                runsql(constraintSQL);
            }

        }

        /// <summary>
        /// Creates MetadataTableRelation, which holds one TableName, FK_Name and RelatedTableName
        /// per row.
        /// </summary>
        private static void CreateMetadataTableRelation()
        {
            // The table has no primary key; _id is only an identity column. fk_TableName and
            // fk_RelatedTableName default to -1 when an insert leaves them out.
            string sSQL = @"  
                                    SET ANSI_NULLS ON
                                    SET QUOTED_IDENTIFIER ON
                                    SET ANSI_PADDING ON
                                    CREATE TABLE [dbo].[MetadataTableRelation](
	                                    [TableName] [varchar](64) NOT NULL,
	                                    [FK_Name] [varchar](64) NOT NULL,
	                                    [RelatedTableName] [varchar](64) NOT NULL,
	                                    [_id] [int] IDENTITY(1,1) NOT NULL,
                                        [fk_TableName] int NOT NULL Default ((-1)),
                                        [fk_RelatedTableName] int NOT NULL Default ((-1)) 
                                    ) ON [PRIMARY]
                                    SET ANSI_PADDING OFF ";
            check_create_table("MetadataTableRelation", sSQL);
        }

        /// <summary>
        /// The measure sets that MetaDataDAL.GetMeasureSets lists; only Available ones are listed.
        /// </summary>
        private static void CreateMetadataMeasureSet()
        {
            // Unlike the other CREATE texts here, this one sets no ANSI options. Guid, CreatedOn
            // and Available fill themselves from newid(), getdate() and 1 when omitted, so an
            // insert needs only Name and, optionally, Description.
            string sSQL = @"
                                    CREATE TABLE [dbo].[MetaDataMeasureSet](
	                                    [MeasureSetKey] [int] IDENTITY(1,1) NOT NULL,
	                                    [Name] [varchar](150) NOT NULL,
	                                    [Description] [varchar](1024) NULL,
	                                    [Guid] [uniqueidentifier] NOT NULL DEFAULT (newid()),
	                                    [CreatedOn] [datetime] NOT NULL DEFAULT (getdate()),
	                                    [Available] [bit] NOT NULL DEFAULT ((1))
                                    ) ON [PRIMARY]";
            check_create_table("MetaDataMeasureSet", sSQL);
        }

        /// <summary>
        /// Creates MetaDataBin, seeds its default bins when the table is first created, then
        /// creates MetaDataBinDetail and MetaDataBinMap.
        /// </summary>
        private static void CreateMetadataBinTableSet()
        {
            // This is read before the CREATE call; read after it, the table would already exist
            // and the defaults would never load. Defaults therefore load only in the run that
            // first creates MetadataBin. An existing bin table, even an empty one, gets none.
            bool bLoadDefaultBins = (!check_table_exist("MetadataBin", null));
            // Ids start at 9000. Each bin holds a display expression (SqlColumn) and an optional
            // grouping expression (SqlGroupNumber), each up to 4096 characters.
            // DefaultMatchDataType, DefaultBin, IgnoreNULLs, CanDrillThru and BinType take
            // defaults when omitted.
            string sSQL = @"  SET ANSI_NULLS ON
                                        SET QUOTED_IDENTIFIER ON
                                        SET ANSI_PADDING ON
                                        CREATE TABLE [dbo].[MetaDataBin](
	                                        [Id] [int] IDENTITY(9000, 1) NOT NULL,
	                                        [Name] [varchar](50) NOT NULL,
	                                        [Description] [varchar](150) NOT NULL,
                                        	[DefaultMatchDataType] [nvarchar](64) NOT NULL DEFAULT('HLIGNORE'),
                                            [DataType] [varchar](20) NOT NULL,
	                                        [DefaultBin] [char](1) NOT NULL DEFAULT ('N'),
	                                        [SqlDataType] [varchar](20) NOT NULL,
	                                        [SqlColumnText] [varchar](200) NULL,
	                                        [IgnoreNULLs] [char](1) NOT NULL DEFAULT('N'),
	                                        [SortOrder] [varchar](20) NULL,
	                                        [SqlColumn] [varchar](4096) NULL,
	                                        [SqlGroupNumber] [varchar](4096) NULL,
	                                        [CanDrillThru] [char](1) NOT NULL DEFAULT('Y'),
	                                        [BinType] [varchar](20) NOT NULL DEFAULT('HLCaseSplit'),
                                        ) ON [PRIMARY]

                                        SET ANSI_PADDING OFF
                                        ";
            check_create_table("MetadataBin", sSQL);
            if (bLoadDefaultBins) LoadMetadataBinTable();

            // MetaDataBinDetail rows point at a bin through MetaDataBinId with no foreign-key
            // constraint declared, so the database does not tie a detail row's lifetime to its
            // bin.
            sSQL = @"SET ANSI_NULLS ON
                                SET QUOTED_IDENTIFIER ON
                                SET ANSI_PADDING ON
                                CREATE TABLE [dbo].[MetaDataBinDetail](
	                                [Id] [int] IDENTITY(1,1) NOT NULL,
	                                [MetaDataBinId] [int] NOT NULL,
	                                [GroupNumber] [int] NOT NULL,
	                                [DisplayText] [varchar](30) NOT NULL,
	                                [SqlFilter] [varchar](250) NULL,
	                                [CanDrillThru] [char](1) NOT NULL DEFAULT ('Y'),
                                 CONSTRAINT [PK_MetaDataBinDetail] PRIMARY KEY CLUSTERED 
                                (
	                                [Id] ASC
                                )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
                                ) ON [PRIMARY]
                                SET ANSI_PADDING OFF
                                ";
            check_create_table("MetadataBinDetail", sSQL);

            // MetaDataBinMap links a MetaDataId to a MetaDataBinId with a DefaultBin flag that
            // defaults to 'N'. It has no primary key or unique constraint; _Id is only an identity
            // column.
            sSQL = @"SET ANSI_NULLS ON
                                SET QUOTED_IDENTIFIER ON
                                SET ANSI_PADDING ON
                                CREATE TABLE [dbo].[MetaDataBinMap](
	                                [MetaDataId] [int] NOT NULL,
	                                [MetaDataBinId] [int] NOT NULL,
	                                [DefaultBin] [char](1) NOT NULL,
	                                [_Id] [int] IDENTITY(1,1) NOT NULL
                                ) ON [PRIMARY]

                                SET ANSI_PADDING OFF
                                ALTER TABLE [dbo].[MetaDataBinMap] ADD  CONSTRAINT [DF_MetaDataBinMap_DefaultBin]  DEFAULT ('N') FOR [DefaultBin]
                                ";
            check_create_table("MetadataBinMap", sSQL);

        }

        /// <summary>
        /// Seeds thirteen date bins, all matching HLDate and typed HLCaseSplit, with 'Trend:
        /// Year-Month' as the only DefaultBin 'Y'. SqlColumn gives the label, and SqlGroupNumber,
        /// when present, gives a key that orders labels chronologically. For example, a date in
        /// March 2024 shows '2024 - March', while DATEDIFF(MM,0,date) gives 1490 (months since 1
        /// January 1900), so March sorts after February rather than alphabetically. Hour-Chronology
        /// is the only row with IgnoreNULLs 'Y'; its key is hours from now, such as -3 for three
        /// hours ago.
        /// </summary>
        private static void LoadMetadataBinTable()
        {
            // The key value dummycheck is not the Name of any row below; the caller runs this
            // method only when MetadataBin was missing. Week Number zero-pads its key, so week 7
            // becomes '07' and text order matches week order. With DATEFIRST at its default of 7,
            // its label steps back 2 - dw days to Monday and forward 8 - dw days to Sunday. For a
            // Wednesday (dw 4) that is -2 and +4, giving text like 'Wk:11 Mar-11 - Mar-17'.
            check_insert_row_exist("MetadataBin", "Name", "dummycheck",
            @"insert into MetadataBin([Name],
                                            [Description],[DefaultMatchDataType],[DataType],[DefaultBin],[SqlDataType],[SqlColumnText],[IgnoreNULLs],[SortOrder],
                                            [SqlColumn],[SqlGroupNumber],[CanDrillThru],[BinType])
                    values
            ('Valid / InValid Dates','Useful for data quality checks','HLDate','HLText','N','Text', NULL,'N','Ascending', NULL, NULL,'Y',
            'HLCaseSplit'),
            ('Trend: Year-Month','','HLDate','HLText','Y','Text','[FieldName] Year Month','N','Descending',
            'cast(DATENAME(year,[AliasName1].[[ColumnName1]]) as varchar)  + '' - '' +  DateName(MM,[AliasName1].[[ColumnName1]])',
            'cast(DATEDIFF(MM,0,[AliasName1].[[ColumnName1]]) as varchar)','Y','HLCaseSplit'),
            ('Trend: Year-Quarter','','HLDate','HLText','N','Text','[FieldName] Year Quarter','N','Descending',
            'cast(DATENAME(year,[AliasName1].[[ColumnName1]]) as varchar)  + '' Q'' +  cast(DatePart(QQ,[AliasName1].[[ColumnName1]]) as varchar)',NULL,'Y','HLCaseSplit'
            ),
            ('Date Chronology','','HLDate','HLDate','N','Date','[FieldName] Sequence','N','Descending','cast([AliasName1].[[ColumnName1]] as date)',NULL,'Y','HLCaseSplit'),
            ('Date Chronology w/ Day Of Week','','HLDate','HLText','N','Text','[FieldName] with Day Of Week','N','Descending','convert(varchar(12), [AliasName1].[[ColumnName1]], 101) + '' '' + DATENAME(dw, [AliasName1].[[ColumnName1]])','cast(DATEDIFF(dd,0,[AliasName1].[[ColumnName1]]) as varchar)','Y','HLCaseSplit'),
            ('Day Of Week','','HLDate','HLText','N','Text','[FieldName] Day Of Week','N','Ascending',
            'DATENAME(dw,[AliasName1].[[ColumnName1]])','cast(DATEPART(dw,[AliasName1].[[ColumnName1]]) as varchar(2))','Y','HLCaseSplit'),
            ('Hour','','HLDate','HLText','N','Text','[FieldName] Hour','N',NULL,
            'cast(DATEPART(Hour,[AliasName1].[[ColumnName1]]) as varchar(3))',
            'cast (DATEPART(Hour,[AliasName1].[[ColumnName1]]) as varchar(3))','Y','HLCaseSplit'),
            ('Hour-Chronology','Usually used for real-time relative time range reports','HLDate','HLNumber','N','Int',
            '[FieldName] Hour','Y',NULL,'cast(DATEPART(Hour,[AliasName1].[[ColumnName1]]) as varchar(33))',
            'CAST(DATEDIFF(Hour, getdate(), [AliasName1].[[ColumnName1]]) AS VARCHAR(3))','Y','HLCaseSplit'),
            ('Day Of Month','','HLDate','HLNumber','N','Int','[FieldName] Day Of Month','N','Descending',
            'DATEPART(DD,[AliasName1].[[ColumnName1]]) ',NULL,'Y','HLCaseSplit'),
            ('Week Number','','HLDate','HLText','N','Text','[FieldName] Week Number','N','Descending',
            '''Wk:''+cast(DATEPART(wk,[AliasName1].[[ColumnName1]]) as varchar(2)) + '' '' + 
                            LEFT(DATENAME(MONTH, (DATEADD(dd, 2 - DATEPART(dw,[AliasName1].[[ColumnName1]]),[AliasName1].[[ColumnName1]]))),3) + ''-'' + DATENAME(DD, (DATEADD(dd, 2 - DATEPART(dw, [AliasName1].[[ColumnName1]]), [AliasName1].[[ColumnName1]]))) + '' - ''+LEFT(DATENAME(MONTH, (DATEADD(dd, 8 - DATEPART(dw, [AliasName1].[[ColumnName1]]), [AliasName1].[[ColumnName1]]))),3) +''-''+ DATENAME(DD, (DATEADD(dd, 8 - DATEPART(dw, [AliasName1].[[ColumnName1]]), [AliasName1].[[ColumnName1]])))',
            'cast (case when DATEPART(wk,[AliasName1].[[ColumnName1]]) < 10 then ''0''+cast(DATEPART(wk,[AliasName1].[[ColumnName1]]) as varchar(2)) else cast(DATEPART(wk,[AliasName1].[[ColumnName1]]) as varchar(2)) end as varchar(2))','Y','HLCaseSplit'),
            ('Year','','HLDate','HLNumber','N','Int','[FieldName] Year','N','Descending','DATEPART(year,[AliasName1].[[ColumnName1]])',NULL,'Y','HLCaseSplit'),
            ('Month','','HLDate','HLText','N','Text','[FieldName] Month','N','Descending','DATENAME(mm,[AliasName1].[[ColumnName1]])',
            'cast(DATEPART(m,[AliasName1].[[ColumnName1]]) as varchar(24))','Y','HLCaseSplit'),
            ('Quarter','','HLDate','HLNumber','N','Int','[FieldName] Quarter','N','Descending','DATEPART(qq,[AliasName1].[[ColumnName1]])',NULL,'Y','HLCaseSplit')
                        ", null);
        }
    }

}
