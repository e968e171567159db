/*
 * Creates the database tables and the reporting metadata for help requests in one long sequence.
 * It creates HelpRequest, HelpComments and HelpRequestTransactionLog, five lookup tables and a
 * watchers table, and seeds the lookup tables from enum names. It then registers palette entries,
 * field mappings, table records, table relations and two drill-through sets that describe these
 * tables for reporting. The metadata rows point at each other by number: palette FieldKey,
 * MetaDataField FieldKey and drill-through MetaDataId share the keys 804 to 840, and drill-through
 * columns point to sets 40 and 45. Most inserts go through check_ helpers that are handed a table,
 * a key column and the value to test. The closing UPDATE resolves id columns from names, so it
 * needs the MetaDataTable rows inserted before it.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using Microsoft.Data.SqlClient;

using ValtaTo.Utilities;


namespace ValtaTo.DataLayer
{
    using ValtaTo.DataTransferObjects;
    using static ValtaTo.Utilities.Helper;
    public partial class SchemaInitDAL : BaseDAL
    {

        /// <summary>
        /// The method takes no parameters and returns nothing; all its work is a fixed series of
        /// SQL strings passed to helpers. The order matters: the lookup and log tables are created
        /// before rows are seeded into them, and the closing UPDATE comes after the MetaDataTable
        /// rows it joins on. The raw UPDATE statements restate values by key, so they leave the
        /// same result whether a row was just inserted or was already present.
        /// </summary>
        public static void Initialize_HelpRequestSchema()
        {
            //added as a prerequisite
            string dml = @"SET ANSI_NULLS ON	
                                             CREATE TABLE [dbo].[HelpRequest](	
                                                    [Id] [int] IDENTITY(1,1) NOT NULL,
                                                    [fk_user] [int] NOT NULL DEFAULT (-1),
                                                    [Subject] [nvarchar](100) NOT NULL,
                                                    [Description] [nvarchar](4000) NOT NULL,
                                                    [ts_createdon] [datetime] NOT NULL DEFAULT(getdate()) ,
                                                    [enum_nextaction] [int] NOT NULL DEFAULT(-1) ,
                                                    [ts_updated] [datetime] NOT NULL,
                                                    [flag_deleted] bit NOT NULL DEFAULT (0),
                                                    [fk_assignedto] [int] NOT NULL DEFAULT (-1),
                                                    [enum_functionalarea] [int] NOT NULL DEFAULT (-1),
                                                    [enum_priority] [int] NOT NULL DEFAULT (-1),
                                                    [enum_typeofrequest] [int] NOT NULL DEFAULT (-1),
                                                    [BTId] [varchar](64) NULL,
                                                    [RequestGuid] [varchar](256) NOT NULL,
                                                    [ts_requestedcompletion] [datetime] NULL,
                                                    [ts_estimatedcompletion] [datetime] NULL,
                                                    [dur_create_now]  AS (datediff(second,[ts_createdon],getdate())),
                                                    [dur_lastupdate_now]  AS (datediff(second,[ts_updated],getdate())),
                                                    [dur_create_close] [bigint] NULL,
                                                    [ts_estimatedhours] [int] NULL,
                                                    [dur_now_estimatedcompletion]  AS (datediff(second,getdate(),[ts_estimatedcompletion])),
                                                    [ts_actualcompletion] [datetime] NULL,
                                                    [ts_actualhours] [int] NULL,
                                                    [percentage_completion] [int] NULL,
                                                    [Available] [bit] NOT NULL DEFAULT (1),
                                              CONSTRAINT [PK_HelpRequest] PRIMARY KEY CLUSTERED 	
                                             (	
 	                                            [Id] ASC	
                                             )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]	
                                             ) ON [PRIMARY]	";

            // Only the table name is given as the value to test; the DDL string is the statement
            // that creates the table.
            check_create_table("HelpRequest", dml);



            // Each note row links to its request through fk_helprequest. NoteType is NOT NULL with
            // no default, so every insert has to set it. The history procedure below reads
            // NoteType 1 as a plain note and 2 as an attachment, whose file name comes through
            // ALObjectId. Here flag_deleted is a nullable bit with default 0, unlike the NOT NULL
            // flag on HelpRequest.
            dml = @"SET ANSI_NULLS ON	
                                                CREATE TABLE [dbo].[HelpComments](
                                                    [Id] [int] IDENTITY(1,1) NOT NULL,
                                                    [fk_helprequest] [int] NOT NULL,
                                                    [fk_user] [int] NOT NULL,
                                                    --[flag_deleted] [char](1) NOT NULL,
                                                    [flag_deleted] bit DEFAULT (0),
                                                    [ts_createdon] [datetime] NOT NULL default(GETDATE()),
                                                    [ts_updated] [datetime] NOT NULL,
                                                    [Note] [nvarchar](4000) NULL,
                                                    [NoteGuid] [varchar](256) NULL,
                                                    [FileType] [nvarchar](20) NULL,
                                                    [Available] [bit] NOT NULL DEFAULT (1),
                                                    [ALObjectId] [int] NULL,
                                                    [NoteType] [int] NOT NULL,
	                                            CONSTRAINT [PK_HelpComments] PRIMARY KEY CLUSTERED 
                                                (
	                                             [Id] ASC
                                                )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
                                                ) ON [PRIMARY] 
                                                SET ANSI_PADDING OFF
                                             ;	";

            check_create_table("HelpComments", dml);



            // Gives Description the same nvarchar(4000) NOT NULL type as the CREATE above, so a
            // HelpRequest table that already existed with another definition for this column ends
            // up with the same one. Under SQL Server rules, the ALTER fails if any existing row
            // holds NULL in Description or a value longer than the new size.
            dml = @"ALTER TABLE [dbo].[HelpRequest] 
                    ALTER COLUMN [Description] [nvarchar](4000) NOT NULL;";

            runsql(dml);


            DTO_MetaDataPaletteConfiguration cf = new DTO_MetaDataPaletteConfiguration();

            // Palette entries are built one per FieldKey by load_MetaDataPaletteConfiguration and
            // stored by create_metadataEntry. The same number comes back as MetaDataField.FieldKey
            // and as MetaDataDrillThruSetColumn.MetaDataId below, and that shared number is what
            // ties the three tables together. The values come in the same order as the raw palette
            // INSERT for key 840 further down, where the columns are named. In that order the
            // seventh value sits at Filterable and the last two at Measurable and
            // DisplayInPalette.
            cf = MetaDataDAL.load_MetaDataPaletteConfiguration(804, "Help", "Created Date", "Help Request Creation Date",
                                "HLDate", true, "Y", null, 999, 8, "N", "N", "N", 0, 0, null, "N", "Y");
            MetaDataDAL.create_metadataEntry(cf);

            // Created with "N", "N" as its last two values, so it is hidden from the palette and
            // not measurable. The UPDATE further down restates that and also forces Filterable to
            // 'Y', sets DataType to 'HLSearchList' and clears the function names.
            cf = MetaDataDAL.load_MetaDataPaletteConfiguration(805, "Help", "Help Request Id", "Search for a Help ticket by Id",
                              "HLSearchList", true, "Y", null, 999, 8, "N", "N", "N", 0, 0, null, "N", "N");
            MetaDataDAL.create_metadataEntry(cf);

            cf = MetaDataDAL.load_MetaDataPaletteConfiguration(806, "Help", "Last Update", "Latest update of any type to a ticket",
                            "HLDate", true, "Y", null, 999, 8, "N", "N", "N", 0, 0, null, "N", "Y");
            MetaDataDAL.create_metadataEntry(cf);

            // 807 through 810 are HLList entries. Their MetaDataField rows further down resolve
            // them through lookup tables (dim_progress, dim_tor, dim_functionalarea,
            // dim_requestpriority) instead of reading a raw HelpRequest column.
            cf = MetaDataDAL.load_MetaDataPaletteConfiguration(807, "Help", "Next Action", "To Be Reviewed, Deployed etc",
                            "HLList", true, "Y", null, 999, 8, "N", "N", "N", 0, 0, null, "N", "Y");
            MetaDataDAL.create_metadataEntry(cf);

            cf = MetaDataDAL.load_MetaDataPaletteConfiguration(808, "Help", "Request Type", "Project, Feature Request, Bug Fix",
                                  "HLList", true, "Y", null, 999, 8, "N", "N", "N", 0, 0, null, "N", "Y");
            MetaDataDAL.create_metadataEntry(cf);

            cf = MetaDataDAL.load_MetaDataPaletteConfiguration(809, "Help", "Project", "Customer specific, e.g. SSO, Financials",
                                  "HLList", true, "Y", null, 999, 8, "N", "N", "N", 0, 0, null, "N", "Y");
            MetaDataDAL.create_metadataEntry(cf);

            cf = MetaDataDAL.load_MetaDataPaletteConfiguration(810, "Help", "Priority", "STAT, High, Med, Low",
                                  "HLList", true, "Y", null, 999, 8, "N", "N", "N", 0, 0, null, "N", "Y");
            MetaDataDAL.create_metadataEntry(cf);

            // 811 is the count entry. It points at the same HelpRequest.Id column as 805, but uses
            // DataType HLCount and passes "Y" for Measurable, so the palette data type decides
            // whether Id is counted or searched.
            cf = MetaDataDAL.load_MetaDataPaletteConfiguration(811, "Help", "Help Request Count", "",
                                  "HLCount", true, "N", null, 999, 8, "N", "N", "N", 0, 0, null, "Y", "Y");
            MetaDataDAL.create_metadataEntry(cf);

            // Restates the name and the two 'Y' flags for key 811 by FieldKey, so a row already
            // present with other values ends up matching the call above.
            dml = @"Update MetaDataPaletteConfiguration set FieldName = 'Help Request Count',  DisplayInPalette = 'Y', Measurable = 'Y'
                      where FieldKey = 811";

            runsql(dml);


            // Sets every field of 805 that the palette row depends on and nulls FunctionName and
            // FunctionNameText, so its final state does not depend on what the entry held before
            // this run.
            dml = @" Update MetaDataPaletteConfiguration set FieldName = 'Help Request Id',FieldDesc = 'Search for a Help ticket by Id',
                      DisplayInPalette = 'N',Filterable = 'Y',  Measurable = 'N',  DataType = 'HLSearchList',
                      FunctionName = NULL,  FunctionNameText = NULL  where FieldKey = 805";
            runsql(dml);

            // 812 to 814 are HLDuration entries that pass "Y" for Measurable. Their MetaDataField
            // rows map them to the dur_ columns of HelpRequest: the stored dur_create_close and
            // the two computed columns.
            cf = MetaDataDAL.load_MetaDataPaletteConfiguration(812, "Help", "Create-to-Closed", "Duration from Request Creation to Close",
                                  "HLDuration", true, "Y", null, 999, 8, "N", "N", "N", 0, 0, null, "Y", "Y");
            MetaDataDAL.create_metadataEntry(cf);

            cf = MetaDataDAL.load_MetaDataPaletteConfiguration(813, "Help", "Last-Update-to-Now", "Duration from last update to current time",
                                  "HLDuration", true, "Y", null, 999, 8, "N", "N", "N", 0, 0, null, "Y", "Y");
            MetaDataDAL.create_metadataEntry(cf);

            cf = MetaDataDAL.load_MetaDataPaletteConfiguration(814, "Help", "Create-to-Now", "Duration from request creation to current time",
                                  "HLDuration", true, "Y", null, 999, 8, "N", "N", "N", 0, 0, null, "Y", "Y");
            MetaDataDAL.create_metadataEntry(cf);

            cf = MetaDataDAL.load_MetaDataPaletteConfiguration(815, "Help", "Created By", "User who filed Help Request",
                                  "HLSearchList", true, "Y", null, 999, 8, "N", "N", "N", 0, 0, null, "N", "Y");
            MetaDataDAL.create_metadataEntry(cf);

            cf = MetaDataDAL.load_MetaDataPaletteConfiguration(816, "Help", "Assigned To", "",
                                  "HLList", true, "Y", null, 999, 8, "N", "N", "N", 0, 0, null, "N", "Y");
            MetaDataDAL.create_metadataEntry(cf);

            cf = MetaDataDAL.load_MetaDataPaletteConfiguration(817, "Help", "Due Date", "Estimated completion date",
                                  "HLDate", true, "Y", null, 999, 8, "N", "N", "N", 0, 0, null, "N", "Y");
            MetaDataDAL.create_metadataEntry(cf);

            cf = MetaDataDAL.load_MetaDataPaletteConfiguration(818, "Help", "Estimated Hours", "Estimated effort in hours",
                                  "HLNumber", true, "Y", null, 999, 8, "N", "N", "N", 0, 0, null, "N", "Y");
            MetaDataDAL.create_metadataEntry(cf);

            cf = MetaDataDAL.load_MetaDataPaletteConfiguration(819, "Help", "Note Type", "Attachment, comment",
                                  "HLList", true, "Y", null, 999, 8, "N", "N", "N", 0, 0, null, "N", "Y");
            MetaDataDAL.create_metadataEntry(cf);

            // Maps to the computed column dur_now_estimatedcompletion, which is datediff(second,
            // now, due date). A request due 2 hours from now reads 7200, one due 2 hours ago reads
            // -7200, and a request with no ts_estimatedcompletion reads NULL.
            cf = MetaDataDAL.load_MetaDataPaletteConfiguration(820, "Help", "Now-to-DueDate", "less than zero means past due, greater than zero means future",
                                  "HLDuration", true, "Y", null, 999, 8, "N", "N", "N", 0, 0, null, "Y", "Y");
            MetaDataDAL.create_metadataEntry(cf);

            cf = MetaDataDAL.load_MetaDataPaletteConfiguration(821, "Help", "Actual Completion", "Help Request Close Date",
                                  "HLDate", true, "Y", null, 999, 8, "N", "N", "N", 0, 0, null, "N", "Y");
            MetaDataDAL.create_metadataEntry(cf);

            cf = MetaDataDAL.load_MetaDataPaletteConfiguration(822, "Help", "Actual Hours", "Actual Effort spent in hours",
                                  "HLNumber", true, "Y", null, 999, 8, "N", "N", "N", 0, 0, null, "N", "Y");
            MetaDataDAL.create_metadataEntry(cf);

            // 822 was created with Measurable "N". This UPDATE makes it 'Y' and Available 1, and
            // because it runs after the create, the UPDATE's values are what remain.
            dml = @"UPDATE MetaDataPaletteConfiguration SET Available = 1, Measurable = 'Y' WHERE FieldKey = 822;";
            runsql(dml);

            cf = MetaDataDAL.load_MetaDataPaletteConfiguration(823, "Help", "Percentage Completion", "Percentage of task completed",
                                  "HLNumber", true, "Y", null, 999, 8, "N", "N", "N", 0, 0, null, "N", "Y");
            MetaDataDAL.create_metadataEntry(cf);

            // Restates Measurable for the four duration entries, including rows that existed
            // before with another value.
            dml = @"Update MetaDataPaletteConfiguration
                    set [Measurable] = 'Y'
                    where FieldKey in (812,813,814,820)";

            runsql(dml);

            //helprequest Id (ColumnName=HelpRequest.Id)
            dml = @"INSERT INTO MetaDataDrillThruSetColumn(MetaDataDrillThruSetId, MetaDataId, FieldName, DisplayOrder)
                Values(40, 811, 'Help Request Id', 5)";

            check_insert_row_exist("MetaDataDrillThruSetColumn", "MetaDataId", "811", dml);

            //created date
            //helprequest creation timstamp (ColumnName=HelpRequest.ts_createdon)
            dml = @"INSERT INTO MetaDataDrillThruSetColumn(MetaDataDrillThruSetId, MetaDataId, DisplayOrder)
                Values (40, 804, 10)";

            // DisplayOrder 10 here is later changed to 85 by an UPDATE below.
            check_insert_row_exist("MetaDataDrillThruSetColumn", "MetaDataId", "804", dml);

            //helprequest lastupdate timestamp (ColumnName=HelpRequest.ts_updated)
            dml = @"INSERT INTO MetaDataDrillThruSetColumn(MetaDataDrillThruSetId, MetaDataId, DisplayOrder)
                Values(40, 806, 15)";

            check_insert_row_exist("MetaDataDrillThruSetColumn", "MetaDataId", "806", dml);

            //helprequest priority (ColumnName=dim_requestpriority.FriendlyName)
            dml = @" INSERT INTO MetaDataDrillThruSetColumn(MetaDataDrillThruSetId, MetaDataId, DisplayOrder)
                Values(40, 810, 20)";

            check_insert_row_exist("MetaDataDrillThruSetColumn", "MetaDataId", "810", dml);

            //helprequest nextaction (ColumnName=dim_progress.FriendlyName)
            dml = @"INSERT INTO MetaDataDrillThruSetColumn(MetaDataDrillThruSetId, MetaDataId, DisplayOrder)
                Values(40, 807, 30)";

            // DisplayOrder 30 here is later changed to 10 by an UPDATE below.
            check_insert_row_exist("MetaDataDrillThruSetColumn", "MetaDataId", "807", dml);

            //user who requested help (ColumnName=Users.DisplayName)
            dml = @" INSERT INTO MetaDataDrillThruSetColumn(MetaDataDrillThruSetId, MetaDataId, DisplayOrder)
                Values(40, 815, 35)";

            check_insert_row_exist("MetaDataDrillThruSetColumn", "MetaDataId", "815", dml);


            //duration elapsed since updated/now (ColumnName=HelpRequest.dur_lastupdate_now)
            dml = @"INSERT INTO MetaDataDrillThruSetColumn(MetaDataDrillThruSetId, MetaDataId, DisplayOrder)
                Values(40, 813, 40)";

            check_insert_row_exist("MetaDataDrillThruSetColumn", "MetaDataId", "813", dml);

            //helprequest estimated completion date (ColumnName= HelpRequest.ts_estimatedcompletion)
            dml = @" INSERT INTO MetaDataDrillThruSetColumn(MetaDataDrillThruSetId, MetaDataId, DisplayOrder)
                Values(40, 817, 45)";

            check_insert_row_exist("MetaDataDrillThruSetColumn", "MetaDataId", "817", dml);


            //helprequest estimated hours (ColumnName=HelpRequest.ts_estimatedhours)
            dml = @"INSERT INTO MetaDataDrillThruSetColumn(MetaDataDrillThruSetId, MetaDataId, DisplayOrder)
                Values(40, 818, 50)";

            check_insert_row_exist("MetaDataDrillThruSetColumn", "MetaDataId", "818", dml);

            //duration elapsed since duedate/now (ColumnName =HelpRequest.dur_now_estimatedcompletion)
            dml = @"INSERT INTO MetaDataDrillThruSetColumn(MetaDataDrillThruSetId, MetaDataId, DisplayOrder)
                 Values
                    (40, 820,  50)";

            check_insert_row_exist("MetaDataDrillThruSetColumn", "MetaDataId", "820", dml);


            //request type

            dml = @"INSERT INTO MetaDataDrillThruSetColumn(MetaDataDrillThruSetId, MetaDataId, DisplayOrder)
            Values(40, 808, 25)";

            check_insert_row_exist("MetaDataDrillThruSetColumn", "MetaDataId", "808", dml);


            //assigned to
            dml = @"INSERT INTO MetaDataDrillThruSetColumn(MetaDataDrillThruSetId, MetaDataId, DisplayOrder)
            Values(40, 816,9)";

            check_insert_row_exist("MetaDataDrillThruSetColumn", "MetaDataId", "816", dml);

            //percentage completion
            //prior to function area creation, is was 45 and sometimes caused an issue with overlap
            dml = @"INSERT INTO MetaDataDrillThruSetColumn(MetaDataDrillThruSetId, MetaDataId, DisplayOrder)
            Values(40, 823,45)";

            check_insert_row_exist("MetaDataDrillThruSetColumn", "MetaDataId", "823", dml);


            // Renames only the 811 rows whose DataType is 'HLCount'; the DataType condition keeps
            // other rows with MetaDataId 811 unchanged.
            dml = @"Update MetaDataDrillThruSetColumn set FieldName = 'Help Request Id'
                    where MetaDataId = 811 and DataType = 'HLCount'";

            runsql(dml);

            // After these UPDATEs, set 40 reads in this order: Id 5, Subject 8, Assigned To 9,
            // Next Action 10, Last Update 15, Priority 20, Request Type 25, Functional Area and
            // Project 30 and 30, Created By 35, Last-Update-to-Now 40, Due Date and Percentage 45
            // and 45, Estimated Hours and Now-to-DueDate 50 and 50, Actual Hours 51. Created Date
            // moves to 85, after every other column listed here.
            dml = @"Update MetaDataDrillThruSetColumn set DisplayOrder = 9
                    where MetaDataId = 816";

            runsql(dml);

            dml = @"Update MetaDataDrillThruSetColumn set DisplayOrder = 85
                    where MetaDataId = 804";

            runsql(dml);

            dml = @"Update MetaDataDrillThruSetColumn set DisplayOrder = 10
                    where MetaDataId = 807";

            runsql(dml);

            //for the transaction table
            dml = @"INSERT INTO MetaDataDrillThruSet (Id, HLSysType, Name, FactGroupName, FromTableQuery, DrillThruType, DefaultAliasName, isDefault, SortColumns)
                  values (45,'help','View Help Transactions Logs','Help','HelpRequestTransactionLog','HelpTransaction',NULL, 1, NULL)";

            check_insert_row_exist("MetaDataDrillThruSet", "Id", "45", dml);

            // The first of two set 45 rows with MetaDataId 829; this one is the transaction Id
            // column, placed at DisplayOrder 10.
            dml = @"INSERT INTO MetaDataDrillThruSetColumn(MetaDataDrillThruSetId, MetaDataId,DisplayOrder,FieldName)
                    Values(45, 829,10, 'Help Transaction Id' )";

            check_insert_row_exist("MetaDataDrillThruSetColumn", "MetaDataId", "829", dml);


            //Request id
            dml = @"INSERT INTO MetaDataDrillThruSetColumn(MetaDataDrillThruSetId, MetaDataId, FieldName, DisplayOrder, ColumnName)
                    Values(45, 829, 'Help Request Id', 5, '[RequestId]')";

            check_insert_row_exist("MetaDataDrillThruSetColumn", "ColumnName", "[RequestId]", dml);



            //Transaction Action
            dml = @"INSERT INTO MetaDataDrillThruSetColumn(MetaDataDrillThruSetId, MetaDataId, FieldName, DisplayOrder)
                    Values(45, 830,'Transaction Action', 20)";

            check_insert_row_exist("MetaDataDrillThruSetColumn", "MetaDataId", "830", dml);


            //Transacted by user
            dml = @"INSERT INTO MetaDataDrillThruSetColumn(MetaDataDrillThruSetId, MetaDataId, FieldName, DisplayOrder)
                    Values(45, 832, 'Action By', 35)";

            check_insert_row_exist("MetaDataDrillThruSetColumn", "MetaDataId", "832", dml);

            //Transaction Date
            dml = @"INSERT INTO MetaDataDrillThruSetColumn(MetaDataDrillThruSetId, MetaDataId,FieldName, DisplayOrder)
                    Values(45, 833,'Log Date', 10)";

            check_insert_row_exist("MetaDataDrillThruSetColumn", "MetaDataId", "833", dml);

            //Subject
            dml = @"INSERT INTO MetaDataDrillThruSetColumn(MetaDataDrillThruSetId, MetaDataId,FieldName, DisplayOrder)
                    Values(40, 835,'Subject', 8)";

            check_insert_row_exist("MetaDataDrillThruSetColumn", "MetaDataId", "835", dml);

            //Add javascript handler to open ticket viewer on clicking on request Id in drillthru grid
            dml = @"UPDATE MetaDataDrillThruSetColumn SET JavascriptTarget='FoundationsJSTargetAFHTicketViewer', JavascriptTargetParams='$Help Request Id$' WHERE Id in 
                                                                                                                                            (SELECT Id FROM MetaDataDrillThruSetColumn WHERE MetaDataId=811 AND MetaDataDrillThruSetId=40 ORDER BY Id OFFSET 0 ROWS FETCH NEXT 1 ROWS ONLY)
                                                                                                                                             AND JavascriptTarget IS NULL";
            runsql(dml);

            // show elapsed time taken after close
            dml = @"INSERT INTO MetaDataDrillThruSetColumn(MetaDataDrillThruSetId, MetaDataId, DisplayOrder)
                    Values(40, 822, 51)";

            check_insert_row_exist("MetaDataDrillThruSetColumn", "MetaDataId", "822", dml);


            //add AdditionalButtons column using raw SQL due to bug in ORM which prevents updating newly added column on live DB
            dml = @"Insert into MetaDataDrillThruSet (Id, HLSysType, Name, FactGroupName, FromTableQuery, DrillThruType, DefaultAliasName, isDefault, SortColumns, RenderMode,AdditionalButtons) Values (40, 'help', 'View Help Requests', 'Help', 'HelpRequest', 'Help', NULL, 1, 'HRT.[ts_updated] DESC', 1,'{""buttonsList"" : [{""buttonType"": ""FoundationsJSButtonAddNewHelpRequest"", ""title"": ""Add New Help Request"", ""parentElem"": "".ui-dialog-buttonset"", ""additionalClasses"": ""ui-button ui-widget ui-state-default ui-corner-all ui-button-text-only app-button"", ""additionalStyles"": ""float:right !important;""}]}');";
            // Uses the separate check_row_exist / Query pair, where the other steps use
            // check_insert_row_exist; the insert for set 40 runs only when the test for Id 40
            // returns false.
            if(!check_row_exist("MetaDataDrillThruSet", "Id", "40"))
            {
                Query(dml, null, 0);
            }

            dml = @"INSERT INTO MetaDataDrillThruSet (Id, HLSysType, Name, FactGroupName, FromTableQuery, DrillThruType, DefaultAliasName, isDefault, SortColumns)
                  values (45,'help','View Help Transactions Logs','Help','HelpRequestTransactionLog','HelpTransaction',NULL, 1, NULL)";

            check_insert_row_exist("MetaDataDrillThruSet", "Id", "45", dml);


            //helprequest creation timestamp (ColumnName=HelpRequest.ts_createdon)
            dml = @"INSERT INTO [dbo].[MetaDataField](
                            [FieldKey], [ColumnName], [TableName], [AliasName], [SqlFilter], 
                            [FactTableName], [FactTableJoinKey], [FactGroupName], [DrillThruDefault], [DrillThruType],
                            [DimensionTableJoinKey], [Get_filterfromFact], [Fact_Filter])
                        Values
                      (804, 'ts_createdon', 'HelpRequest', NULL, NULL, 'HelpRequest', 'Id', 
                            'Help', NULL, 'Help', 'Id', NULL, NULL
                        )";
            check_insert_row_exist("MetaDataField", "FieldKey", "804", dml);


            //helprequest Id (ColumnName=HelpRequest.Id)
            dml = @"INSERT INTO [dbo].[MetaDataField](
                            [FieldKey], [ColumnName], [TableName], [AliasName], [SqlFilter], 
                            [FactTableName], [FactTableJoinKey], [FactGroupName], [DrillThruDefault], [DrillThruType],
                            [DimensionTableJoinKey], [Get_filterfromFact], [Fact_Filter])
                        Values
            (805, 'Id', 'HelpRequest', NULL, NULL, 
                             'HelpRequest', 'Id', 'Help', 
                            NULL, 'Help', NULL, NULL, NULL)";

            check_insert_row_exist("MetaDataField", "FieldKey", "805", dml);


            //helprequest update timestamp (ColumnName=HelpRequest.ts_updated)
            dml = @"INSERT INTO [dbo].[MetaDataField](
                            [FieldKey], [ColumnName], [TableName], [AliasName], [SqlFilter], 
                            [FactTableName], [FactTableJoinKey], [FactGroupName], [DrillThruDefault], [DrillThruType],
                            [DimensionTableJoinKey], [Get_filterfromFact], [Fact_Filter])
                        Values


                      (806, 'ts_updated', 'HelpRequest', NULL, NULL, 'HelpRequest', 'Id', 
                            'Help', NULL, 'Help', 'Id', NULL, NULL
                        )";
            check_insert_row_exist("MetaDataField", "FieldKey", "806", dml);


            //helprequest nextaction (ColumnName=dim_progress.FriendlyName)
            dml = @"INSERT INTO [dbo].[MetaDataField](
                            [FieldKey], [ColumnName], [TableName], [AliasName], [SqlFilter], 
                            [FactTableName], [FactTableJoinKey], [FactGroupName], [DrillThruDefault], [DrillThruType],
                            [DimensionTableJoinKey], [Get_filterfromFact], [Fact_Filter])
                        Values
                      (807, 'FriendlyName', 'dim_progress', 'dpro', NULL, 'HelpRequest', 'enum_nextaction', 
                            'Help', NULL, 'Help', '_key', NULL, NULL
                        )";
            check_insert_row_exist("MetaDataField", "FieldKey", "807", dml);

            //helprequest typeofrequest (ColumnName=dim_tor.FriendlyName)
            dml = @"INSERT INTO [dbo].[MetaDataField](
                            [FieldKey], [ColumnName], [TableName], [AliasName], [SqlFilter], 
                            [FactTableName], [FactTableJoinKey], [FactGroupName], [DrillThruDefault], [DrillThruType],
                            [DimensionTableJoinKey], [Get_filterfromFact], [Fact_Filter])
                        Values
                      (808, 'FriendlyName', 'dim_tor', 'dtor', NULL, 'HelpRequest', 'enum_typeofrequest', 
                            'Help', NULL, 'Help', '_key', NULL, NULL
                        )";
            check_insert_row_exist("MetaDataField", "FieldKey", "808", dml);



            //helprequest functional area (ColumnName=dim_functionalarea.FriendlyName)
            dml = @"INSERT INTO [dbo].[MetaDataField](
                            [FieldKey], [ColumnName], [TableName], [AliasName], [SqlFilter], 
                            [FactTableName], [FactTableJoinKey], [FactGroupName], [DrillThruDefault], [DrillThruType],
                            [DimensionTableJoinKey], [Get_filterfromFact], [Fact_Filter])
                        Values
                      (809, 'FriendlyName', 'dim_functionalarea', 'dfunc', NULL,  'HelpRequest', 'enum_functionalarea', 
                            'Help', NULL, 'Help', '_key', NULL, NULL
                        )";
            check_insert_row_exist("MetaDataField", "FieldKey", "809", dml);


            //helprequest priority (ColumnName=dim_requestpriority.FriendlyName)
            dml = @"INSERT INTO [dbo].[MetaDataField](
                            [FieldKey], [ColumnName], [TableName], [AliasName], [SqlFilter], 
                            [FactTableName], [FactTableJoinKey], [FactGroupName], [DrillThruDefault], [DrillThruType],
                            [DimensionTableJoinKey], [Get_filterfromFact], [Fact_Filter])
                        Values
                      (810, 'FriendlyName', 'dim_requestpriority', 'dreqp', NULL, 'HelpRequest', 'enum_priority', 
                            'Help', NULL, 'Help', '_key', NULL, NULL
                        )";
            check_insert_row_exist("MetaDataField", "FieldKey", "810", dml);


            //helprequest Id count (ColumnName=HelpRequest.Id)
            dml = @"INSERT INTO [dbo].[MetaDataField](
                            [FieldKey], [ColumnName], [TableName], [AliasName], [SqlFilter], 
                            [FactTableName], [FactTableJoinKey], [FactGroupName], [DrillThruDefault], [DrillThruType],
                            [DimensionTableJoinKey], [Get_filterfromFact], [Fact_Filter])
                        Values
                      (811, 'Id', 'HelpRequest', NULL, NULL, 
                            'HelpRequest', 'Id', 'Help', 
                            NULL, 'Help', NULL, NULL, NULL)";
            check_insert_row_exist("MetaDataField", "FieldKey", "811", dml);


            //create to close duration (ColumnName=HelpRequest.dur_create_close)
            dml = @"INSERT INTO [dbo].[MetaDataField](
                            [FieldKey], [ColumnName], [TableName], [AliasName], [SqlFilter], 
                            [FactTableName], [FactTableJoinKey], [FactGroupName], [DrillThruDefault], [DrillThruType],
                            [DimensionTableJoinKey], [Get_filterfromFact], [Fact_Filter])
                        Values
                      (812, 'dur_create_close', 'HelpRequest', NULL, NULL, NULL, NULL, 
                            'Help', NULL, 'Help', 'Id', NULL, NULL
                        )";
            check_insert_row_exist("MetaDataField", "FieldKey", "812", dml);


            //last update to now duration (ColumnName=HelpRequest.dur_lastupdate_now)
            dml = @"INSERT INTO [dbo].[MetaDataField](
                            [FieldKey], [ColumnName], [TableName], [AliasName], [SqlFilter], 
                            [FactTableName], [FactTableJoinKey], [FactGroupName], [DrillThruDefault], [DrillThruType],
                            [DimensionTableJoinKey], [Get_filterfromFact], [Fact_Filter])
                        Values
                      (813, 'dur_lastupdate_now', 'HelpRequest', NULL, NULL, NULL, NULL, 
                            'Help', NULL, 'Help', 'Id', NULL, NULL
                        )";
            check_insert_row_exist("MetaDataField", "FieldKey", "813", dml);


            //create to now duration (ColumnName = HelpRequest.dur_create_now)
            dml = @"INSERT INTO [dbo].[MetaDataField](
                            [FieldKey], [ColumnName], [TableName], [AliasName], [SqlFilter], 
                            [FactTableName], [FactTableJoinKey], [FactGroupName], [DrillThruDefault], [DrillThruType],
                            [DimensionTableJoinKey], [Get_filterfromFact], [Fact_Filter])
                        Values
                      (814, 'dur_create_now', 'HelpRequest', NULL, NULL, NULL, NULL, 
                            'Help', NULL, 'Help', 'Id', NULL, NULL
                        )";
            check_insert_row_exist("MetaDataField", "FieldKey", "814", dml);

            // Clears the fact-table join for the three duration fields. In the closing fix-up
            // query, a NULL FactTableName makes fk_facttable fall back to the field's own table.
            dml = @"Update [dbo].MetaDataField
                      set [FactTableName] = NULL,
                      [FactTableJoinKey] = NULL
                      where FieldKey in (812, 813, 814)";

            runsql(dml);


            //user when filed helprequest (ColumnName=users.DisplayName)
            dml = @"INSERT INTO [dbo].[MetaDataField](
                            [FieldKey], [ColumnName], [TableName], [AliasName], [SqlFilter], 
                            [FactTableName], [FactTableJoinKey], [FactGroupName], [DrillThruDefault], [DrillThruType],
                            [DimensionTableJoinKey], [Get_filterfromFact], [Fact_Filter])
                        Values
                      (815, 'DisplayName', 'Users', 'users', NULL, 'HelpRequest', 'fk_user', 
                            'Help', NULL, 'Help', 'Id', NULL, NULL)";

            check_insert_row_exist("MetaDataField", "FieldKey", "815", dml);


            //user assigned to working on help request (ColumnName = Users.DisplayName)
            dml = @"INSERT INTO [dbo].[MetaDataField](
                            [FieldKey], [ColumnName], [TableName], [AliasName], [SqlFilter], 
                            [FactTableName], [FactTableJoinKey], [FactGroupName], [DrillThruDefault], [DrillThruType],
                            [DimensionTableJoinKey], [Get_filterfromFact], [Fact_Filter])
                        Values
                      (816, 'DisplayName', 'Users', 'usrs', NULL, 'HelpRequest', 'fk_assignedto', 
                            'Help', NULL, 'Help', 'Id', NULL, NULL)";

            check_insert_row_exist("MetaDataField", "FieldKey", "816", dml);


            //estimated completion date (ColumnName=HelpRequest.ts_estimatedcompletion)
            dml = @"INSERT INTO [dbo].[MetaDataField](
                            [FieldKey], [ColumnName], [TableName], [AliasName], [SqlFilter], 
                            [FactTableName], [FactTableJoinKey], [FactGroupName], [DrillThruDefault], [DrillThruType],
                            [DimensionTableJoinKey], [Get_filterfromFact], [Fact_Filter])
                        Values
                      (817, 'ts_estimatedcompletion', 'HelpRequest', NULL, NULL, 'HelpRequest', 'Id', 
                            'Help', NULL, 'Help', 'Id', NULL, NULL
                        )";

            check_insert_row_exist("MetaDataField", "FieldKey", "817", dml);


            //estimated hours (ColumnName = HelpRequest.ts_estimatedhours)
            dml = @"INSERT INTO [dbo].[MetaDataField](
                            [FieldKey], [ColumnName], [TableName], [AliasName], [SqlFilter], 
                            [FactTableName], [FactTableJoinKey], [FactGroupName], [DrillThruDefault], [DrillThruType],
                            [DimensionTableJoinKey], [Get_filterfromFact], [Fact_Filter])
                        Values
                      (818, 'ts_estimatedhours', 'HelpRequest', NULL, NULL, 'HelpRequest', 'Id', 
                            'Help', NULL, 'Help', 'Id', NULL, NULL
                        )";

            check_insert_row_exist("MetaDataField", "FieldKey", "818", dml);


            //helprequest attachment (ColumnName= HelpComments.FileType)
            dml = @"INSERT INTO [dbo].[MetaDataField]
                ([FieldKey],[ColumnName],[TableName],[AliasName],[SqlFilter],[FactTableName],[FactTableJoinKey],
             [FactGroupName],[DrillThruDefault],[DrillThruType],[DimensionTableJoinKey],
                [Get_filterfromFact],[Fact_Filter])
        values
        (	819,    'FileType', 'HelpComments', NULL, NULL,   'HelpRequestTransactionLog',    'NoteId',
	        'Help', NULL,   'HelpTransaction', NULL, NULL, NULL)";

            check_insert_row_exist("MetaDataField", "FieldKey", "819", dml);

            //Duration now to EstimatedCompletion Date
            dml = @"INSERT INTO dbo.[MetaDataField]( [FieldKey] ,[ColumnName] ,[TableName] ,[AliasName] ,[SqlFilter] ,[FactTableName],[FactTableJoinKey]  
	      ,[FactGroupName],[DrillThruDefault] ,[DrillThruType] ,[DimensionTableJoinKey] ,[Get_filterfromFact]  ,[Fact_Filter])
 		  VALUES
            (	820,    'dur_now_estimatedcompletion',  'HelpRequest', NULL, NULL,   'HelpRequest',  'Id',
                'Help', NULL,   'Help', 'Id', NULL, NULL)";

            check_insert_row_exist("MetaDataField", "FieldKey", "820", dml);

            //add actual completion
            dml = @" INSERT INTO[dbo].[MetaDataField]
                     ( [FieldKey], [ColumnName], [TableName], [AliasName], [SqlFilter],    
                       [FactTableName], [FactTableJoinKey], [FactGroupName], [DrillThruDefault], [DrillThruType],    
                       [DimensionTableJoinKey], [Get_filterfromFact], [Fact_Filter])
                     Values
                          (821, 'ts_actualcompletion', 'HelpRequest', NULL, NULL, NULL, NULL,
                                'Help', NULL, 'Help', 'Id', NULL, NULL    
                            )";
            check_insert_row_exist("MetaDataField", "FieldKey", "821", dml);

            dml = @"INSERT INTO[dbo].[MetaDataField]
                        ( [FieldKey], [ColumnName], [TableName], [AliasName], [SqlFilter],
                           [FactTableName], [FactTableJoinKey], [FactGroupName], [DrillThruDefault], [DrillThruType],
                           [DimensionTableJoinKey], [Get_filterfromFact], [Fact_Filter])
                       Values
                     (822, 'ts_actualhours', 'HelpRequest', NULL, NULL, NULL, NULL,
                            'Help', NULL, 'Help', 'Id', NULL, NULL

                       )";
            check_insert_row_exist("MetaDataField", "FieldKey", "822", dml);


            //add percentage completion
            dml = @" INSERT INTO[dbo].[MetaDataField]
                      (  [FieldKey], [ColumnName], [TableName], [AliasName], [SqlFilter],
                           [FactTableName], [FactTableJoinKey], [FactGroupName], [DrillThruDefault], [DrillThruType],
                           [DimensionTableJoinKey], [Get_filterfromFact], [Fact_Filter])
                       Values
                     (823, 'percentage_completion', 'HelpRequest', NULL, NULL, NULL, NULL,
                            'Help', NULL, 'Help', 'Id', NULL, NULL
                       )";
            check_insert_row_exist("MetaDataField", "FieldKey", "823", dml);


            // Restates FactTableName for 811 as HelpRequest, matching its insert, so a row that
            // already existed without it still gets the value.
            dml = @" Update MetaDataField set FactTableName = 'HelpRequest'
                    where FieldKey = 811";
            runsql(dml);

            // Restates alias usrs for 816, so a row that already existed with another alias ends
            // up distinct from the users alias of 815.
            dml = @"Update dbo.MetaDataField set AliasName = 'usrs' where FieldKey = 816";
            runsql(dml);





            //Metadata table relationships
            dml = @"INSERT INTO [dbo].MetadataTableRelation([TableName],[FK_Name],[RelatedTableName])
      values('HelpRequestTransactionLog','RequestId','HelpRequest')";
            check_insert_row_exist("MetadataTableRelation", "TableName", "HelpRequestTransactionLog", dml);


            //helpcomments belongs to helprequest via key fk_helprequest
            dml = @"INSERT INTO [dbo].MetadataTableRelation([TableName], [FK_Name], [RelatedTableName])
      values('HelpComments','fk_helprequest','HelpRequest')";

            check_insert_row_exist("MetadataTableRelation", "TableName", "HelpComments", dml);



            // HelpRequestTransactionLog
            dml = @"SET ANSI_NULLS ON	
                                             CREATE TABLE [dbo].[HelpRequestTransactionLog](	
                                                [Id] [int] IDENTITY(1,1) NOT NULL,
                                                [RequestId] [int] NOT NULL,
                                                [fk_user] [int] NOT NULL,
                                                [Action] [nvarchar](4000) NOT NULL,
                                                [Date] [datetime] NOT NULL,
                                                [Available] [bit] NOT NULL DEFAULT(1),
                                                [NoteId] [int] NULL,
                                                [field] [nvarchar](64) NULL,
                                                [oldData] [nvarchar](512) NULL,
                                                [newData] [nvarchar](512) NULL,
                                              CONSTRAINT [PK_HelpRequestTransactionLog] PRIMARY KEY CLUSTERED 	
                                             (	
 	                                            [Id] ASC	
                                             )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]	
                                             ) ON [PRIMARY]	";

            check_create_table("HelpRequestTransactionLog", dml);


            CreateOCVSettingsForReportDetails();


            //stored procedure to show the particular object history:
            if (!check_procedure_exist("HelpRequestHistoryObjectFetcher"))
            {
                // Returns two result sets: a single-row title 'Ticket History', then the history
                // of one request, newest first by log Id. History joins the user name, the action
                // and the date. Details depends on Action; for an edit of field Priority from High
                // to Low it reads 'Priority: High => Low'. Actions that match no WHEN get NULL
                // Details. Because of LEFT JOIN, a missing user still returns the row, and CONCAT
                // treats the NULL name as empty. The CREATE only runs when check_procedure_exist
                // returns false, and this method has no ALTER for the procedure.
                dml = @"
                        CREATE PROCEDURE [dbo].[HelpRequestHistoryObjectFetcher] @key NVARCHAR(50)
                        AS
                                SET NOCOUNT ON;
                                SELECT *
                                FROM(VALUES('Ticket History')) tList(t);
                                SELECT CONCAT(CONCAT(u.DisplayName, ' ', hrtl.ACTION), ' on ', hrtl.Date) AS History,
                                    CASE
                                        WHEN hrtl.ACTION = 'edited a help request'
                                        THEN CONCAT(hrtl.field, ': ', CONCAT(hrtl.oldData, ' => ', hrtl.newData))
                                        WHEN hrtl.ACTION = 'created a help note' AND hc.NoteType = 1
                                        THEN hc.Note
				                        WHEN hrtl.ACTION = 'created a help note with attachment' AND hc.NoteType = 2
                                        THEN CONCAT('Uploaded Attachment: ', alo.FromFile)
				                        WHEN hrtl.Action = 'created a help Request'
				                        THEN ''
                                    END AS Details
                                FROM HelpRequestTransactionLog hrtl
                                    LEFT JOIN Users u ON hrtl.fk_user = u.Id
                                    LEFT JOIN HelpComments hc ON hrtl.NoteId = hc.Id
				                    LEFT JOIN ALObjects alo ON hc.ALObjectId = alo.Id
                                WHERE RequestId = @key
			                    ORDER BY hrtl.Id DESC;
                        ";
                runsql(dml);
            }


            // Runs on every pass and sets Available to 1 on all log rows, with no filter.
            dml = @"Update HelpRequestTransactionLog set Available = 1";

            runsql(dml);

            // Registers the log table as a fact table under alias htran, with Id as its key.
            dml = @"Insert into MetaDataTable (TableName, PrimaryKeyName, AliasName, TableType) values('HelpRequestTransactionLog','Id','htran', 'Fact')";

            check_insert_row_exist("MetaDataTable", "TableName", "HelpRequestTransactionLog", dml);


            //Help Transaction Count (ColumnName=HelpRequestTransactionLog.Id)
            cf = MetaDataDAL.load_MetaDataPaletteConfiguration(829, "Help", "Help Transaction Count", "Number of Help Request Transactions",
                                "HLCount", true, "Y", null, 999, 8, "N", "N", "N", 0, 0, null, "Y", "Y");
            MetaDataDAL.create_metadataEntry(cf);

            //Transaction Action
            cf = MetaDataDAL.load_MetaDataPaletteConfiguration(830, "Help", "Transaction Action", "Created, added a note, edited the ticket, etc",
                                "HLList", true, "Y", null, 999, 8, "N", "N", "N", 0, 0, null, "N", "Y");
            MetaDataDAL.create_metadataEntry(cf);

            //Transaction done by user
            cf = MetaDataDAL.load_MetaDataPaletteConfiguration(832, "Help", "Transacting User Name", "Help Ticket Transactions, comments, changes, made by a user",
                                "HLSearchList", true, "Y", null, 999, 8, "N", "N", "N", 0, 0, null, "N", "Y");
            MetaDataDAL.create_metadataEntry(cf);

            //Transaction Date
            cf = MetaDataDAL.load_MetaDataPaletteConfiguration(833, "Help", "Help Transaction Date", "Help Request Transactions by Created Date",
                                "HLDate", true, "Y", null, 999, 8, "N", "N", "N", 0, 0, null, "N", "Y");
            MetaDataDAL.create_metadataEntry(cf);

            //Subject
            cf = MetaDataDAL.load_MetaDataPaletteConfiguration(835, "Help", "Subject", "Subject of Ticket",
                                "HLText", false, "Y", null, 999, 8, "N", "N", "N", 0, 0, null, "N", "N");
            MetaDataDAL.create_metadataEntry(cf);


            // Overrides the HLList type that 816 was created with, so Assigned To ends up as a
            // search list like Created By.
            dml = @" Update MetaDataPaletteConfiguration set DataType = 'HLSearchList'
                        where FieldKey in (816, 831)";
            runsql(dml);


            //Transaction Id (ColumnName=HelpRequestTransactionLog.Id)
            dml = @"Insert into MetaDataField (
                            [FieldKey],[ColumnName]  ,[TableName]  ,[AliasName],
                            [SqlFilter] ,[FactTableName],[FactTableJoinKey],[FactGroupName] ,[DrillThruDefault],
                            [DrillThruType] ,[DimensionTableJoinKey] ,[Get_filterfromFact] ,[Fact_Filter])
                    values
            (829, 'Id', 'HelpRequestTransactionLog', NULL, NULL, NULL, NULL, 'Help', NULL, 'HelpTransaction', NULL, NULL, NULL)";

            check_insert_row_exist("MetaDataField", "FieldKey", "829", dml);


            //Transaction Action (ColumnName=HelpRequestTransactionLog.Action)
            dml = @"Insert into MetaDataField (
                            [FieldKey],[ColumnName]  ,[TableName]  ,[AliasName],
                            [SqlFilter] ,[FactTableName],[FactTableJoinKey],[FactGroupName] ,[DrillThruDefault],
                            [DrillThruType] ,[DimensionTableJoinKey] ,[Get_filterfromFact] ,[Fact_Filter])
                    values(830,'Action','HelpRequestTransactionLog',NULL, NULL, NULL, NULL,'Help',NULL,'HelpTransaction',NULL,NULL,NULL)";

            check_insert_row_exist("MetaDataField", "FieldKey", "830", dml);


            //Transaction User (ColumnName=Users.DisplayName)
            dml = @"Insert into MetaDataField (
                               [FieldKey],[ColumnName]  ,[TableName]  ,[AliasName],
                            [SqlFilter] ,[FactTableName],[FactTableJoinKey],[FactGroupName] ,[DrillThruDefault],
                            [DrillThruType] ,[DimensionTableJoinKey] ,[Get_filterfromFact] ,[Fact_Filter])
                  values(832,'DisplayName','Users',NULL,NULL,'HelpRequestTransactionLog','fk_user','Help',NULL,'HelpTransaction',NULL,NULL,NULL)";

            check_insert_row_exist("MetaDataField", "FieldKey", "832", dml);


            //Transaction Date (ColumnName=HelpRequestTransactionLog.Date)
            dml = @"Insert into MetaDataField (
                              [FieldKey],[ColumnName]  ,[TableName]  ,[AliasName],
                            [SqlFilter] ,[FactTableName],[FactTableJoinKey],[FactGroupName] ,[DrillThruDefault],
                            [DrillThruType] ,[DimensionTableJoinKey] ,[Get_filterfromFact] ,[Fact_Filter])
                 values(833,'Date','HelpRequestTransactionLog',NULL, NULL, NULL, NULL,'Help',NULL,'HelpTransaction',NULL,NULL,NULL)";

            check_insert_row_exist("MetaDataField", "FieldKey", "833", dml);



            //Subject
            dml = @"Insert into MetaDataField (
                              [FieldKey],[ColumnName]  ,[TableName]  ,[AliasName],
                            [SqlFilter] ,[FactTableName],[FactTableJoinKey],[FactGroupName] ,[DrillThruDefault],
                            [DrillThruType] ,[DimensionTableJoinKey] ,[Get_filterfromFact] ,[Fact_Filter])
                 values(835,'Subject','HelpRequest',NULL, NULL, NULL, NULL,NULL,NULL,NULL,NULL,NULL,NULL)";

            check_insert_row_exist("MetaDataField", "FieldKey", "835", dml);




            //Add new dimension tables for the workloadhelp
            dml = @"SET ANSI_NULLS ON
                        CREATE TABLE [dbo].[dim_progress]
                        	([_key] [int] IDENTITY(-1, 1) NOT NULL PRIMARY KEY,
	                        [FriendlyName] [nvarchar](128),
	                        [ETLMatchValue] [nvarchar](128),
                        	[ETLOutputKey] [int], 
                        	[Available] [bit])";

            check_create_table("dim_progress", dml);





            // dim_requestdone has no column on HelpRequest pointing at it in this DDL; its only
            // other use here is its MetaDataTable entry, alias dreqd.
            dml = @"SET ANSI_NULLS ON
                        CREATE TABLE [dbo].[dim_requestdone]
                        	([_key] [int] IDENTITY(-1, 1) NOT NULL PRIMARY KEY,
	                        [FriendlyName] [nvarchar](128),
	                        [ETLMatchValue] [nvarchar](128),
                        	[ETLOutputKey] [int], 
                        	[Available] [bit])";

            check_create_table("dim_requestdone", dml);



            dml = @"SET ANSI_NULLS ON
                        CREATE TABLE [dbo].[dim_functionalarea]
                        	([_key] [int] IDENTITY(-1, 1) NOT NULL PRIMARY KEY,
	                        [FriendlyName] [nvarchar](128),
	                        [ETLMatchValue] [nvarchar](128),
                        	[ETLOutputKey] [int], 
                        	[Available] [bit])";

            check_create_table("dim_functionalarea", dml);


            dml = @"SET ANSI_NULLS ON
                        CREATE TABLE [dbo].[dim_tor]
                        	([_key] [int] IDENTITY(-1, 1) NOT NULL PRIMARY KEY,
	                        [FriendlyName] [nvarchar](128),
	                        [ETLMatchValue] [nvarchar](128),
                        	[ETLOutputKey] [int], 
                        	[Available] [bit])";

            check_create_table("dim_tor", dml);

            dml = @"SET ANSI_NULLS ON
                        CREATE TABLE [dbo].[dim_requestpriority]
                        	([_key] [int] IDENTITY(-1, 1) NOT NULL PRIMARY KEY,
	                        [FriendlyName] [nvarchar](128),
	                        [ETLMatchValue] [nvarchar](128),
                        	[ETLOutputKey] [int], 
                        	[Available] [bit])";

            check_create_table("dim_requestpriority", dml);


            // request priority dimension
            dml = @"INSERT INTO dim_requestpriority (
	                [FriendlyName],
	                [ETLMatchValue], 
	                [Available]) ";
            dml += " VALUES ('Unknown', 'Unknown', '1' ), ('Reserved', 'Reserved', '1') ";


            check_insert_row_exist("dim_requestpriority", "FriendlyName", "Unknown", dml);

            // Underscores in each enum name become spaces for both FriendlyName and ETLMatchValue.
            // A member named Feature_Request would be stored as 'Feature Request'. The guard is
            // given the same converted text, so the value it tests matches what the insert writes.
            // On a fresh table, these rows take keys from 1 upward in the order GetNames returns
            // them.
            foreach (string p in Enum.GetNames(typeof(Helper.RequestPriority)))
            {
                dml = @"INSERT INTO dim_requestpriority (
	                [FriendlyName],
	                [ETLMatchValue], 
	                [Available]) VALUES ( '" + p.Replace('_', ' ') + "', '" + p.Replace('_', ' ') + "', '1' ) ";

                check_insert_row_exist("dim_requestpriority", "FriendlyName", p.Replace("_", " "), dml);
            }

            // Request types follow the same seed-then-enum pattern, using Helper.TypeOfRequest.
            dml = @"INSERT INTO dim_tor (
	                    [FriendlyName],
	                    [ETLMatchValue], 
	                    [Available]) ";
            dml += " VALUES ('Unknown', 'Unknown', '1' ), ('Reserved', 'Reserved', '1') ";


            check_insert_row_exist("dim_tor", "FriendlyName", "Unknown", dml);
            foreach (string p in Enum.GetNames(typeof(Helper.TypeOfRequest)))
            {
                dml = @"INSERT INTO dim_tor (
	                    [FriendlyName],
	                    [ETLMatchValue], 
	                    [Available]) VALUES ( '" + p.Replace('_', ' ') + "', '" + p.Replace('_', ' ') + "', '1' ) ";

                check_insert_row_exist("dim_tor", "FriendlyName", p.Replace("_", " "), dml);
            }


            // Progress values, the targets of enum_nextaction, come from Helper.StatusOfRequests.
            dml = @"INSERT INTO dim_progress (
	                    [FriendlyName],
	                    [ETLMatchValue], 
	                    [Available]) ";
            dml += " VALUES ('Unknown', 'Unknown', '1' ), ('Reserved', 'Reserved', '1') ";


            check_insert_row_exist("dim_progress", "FriendlyName", "Unknown", dml);
            foreach (string p in Enum.GetNames(typeof(Helper.StatusOfRequests)))
            {
                dml = @"INSERT INTO dim_progress (
	                    [FriendlyName],
	                    [ETLMatchValue], 
	                    [Available]) VALUES ( '" + p.Replace('_', ' ') + "', '" + p.Replace('_', ' ') + "', '1' ) ";

                check_insert_row_exist("dim_progress", "FriendlyName", p.Replace("_", " "), dml);
            }

            // Functional areas come from Helper.FunctionalArea.
            dml = @"INSERT INTO dim_functionalarea (
	                    [FriendlyName],
	                    [ETLMatchValue], 
	                    [Available]) ";
            dml += " VALUES ('Unknown', 'Unknown', '1' ), ('Reserved', 'Reserved', '1') ";


            check_insert_row_exist("dim_functionalarea", "FriendlyName", "Unknown", dml);
            foreach (string p in Enum.GetNames(typeof(Helper.FunctionalArea)))
            {
                dml = @"INSERT INTO dim_functionalarea (
	                    [FriendlyName],
	                    [ETLMatchValue], 
	                    [Available]) VALUES ( '" + p.Replace('_', ' ') + "', '" + p.Replace('_', ' ') + "', '1' ) ";

                check_insert_row_exist("dim_functionalarea", "FriendlyName", p.Replace("_", " "), dml);
            }

            // dim_requestdone gets no enum loop: its four rows (Unknown, Reserved, No, Yes) go in
            // as one statement. The guard is given only 'Unknown', so all four are written
            // together or none.
            dml = @"INSERT INTO dim_requestdone (
	                    [FriendlyName],
	                    [ETLMatchValue], 
	                    [Available]) ";
            dml += " VALUES ('Unknown', 'Unknown', '1' ), ('Reserved', 'Reserved', '1') ";
            dml += ", ( 'No', 'No', '1' ),  ( 'Yes', 'Yes', '1' ) ";


            check_insert_row_exist("dim_requestdone", "FriendlyName", "Unknown", dml);


            //helprequest
            dml = @"Insert into MetadataTable (TableName, PrimaryKeyName, AliasName, TableType)
                                Values  ('HelpRequest', 'Id', 'hrt', 'Fact')";
            check_insert_row_exist("MetaDataTable", "TableName", "HelpRequest", dml);


            //progress
            dml = @"Insert into MetadataTable (TableName, PrimaryKeyName, AliasName, TableType)
                                Values  ('dim_progress', '_key', 'dhrp', 'Dimension')";
            check_insert_row_exist("MetaDataTable", "TableName", "dim_progress", dml);



            //request priority
            dml = @"Insert into MetadataTable (TableName, PrimaryKeyName, AliasName, TableType)
                                Values  ('dim_requestpriority', '_key', 'dreqp', 'Dimension')";
            check_insert_row_exist("MetaDataTable", "TableName", "dim_requestpriority", dml);


            //type of request
            dml = @"Insert into MetadataTable (TableName, PrimaryKeyName, AliasName, TableType)
                                Values  ('dim_tor', '_key', 'dtor', 'Dimension')";
            check_insert_row_exist("MetaDataTable", "TableName", "dim_tor", dml);


            //request functional area
            dml = @"Insert into MetadataTable (TableName, PrimaryKeyName, AliasName, TableType)
                                Values  ('dim_functionalarea', '_key', 'dfunc', 'Dimension')";
            check_insert_row_exist("MetaDataTable", "TableName", "dim_functionalarea", dml);

            //helprequest done
            dml = @"Insert into MetadataTable (TableName, PrimaryKeyName, AliasName, TableType)
                                Values  ('dim_requestdone', '_key', 'dreqd', 'Dimension')";
            check_insert_row_exist("MetaDataTable", "TableName", "dim_requestdone", dml);
            //help comments
            dml = @" INSERT INTO MetaDataTable ([TableName],[PrimaryKeyName] ,[AliasName] ,[TableType]) values
                            ('HelpComments','Id','hc','Dimension')";
            check_insert_row_exist("MetaDataTable", "TableName", "HelpComments", dml);

            // One Guid is made per run and used in both the AppGuidMap and the VisualUnit insert,
            // so when both rows are written in the same run they carry the same AppGuid.
            // AppGuidMap also ties that Guid to drill-through set 40.
            Guid newAppGuid = Guid.NewGuid();
            dml = @"Insert into AppGuidMap (ApplicationType, Name, AppGuid, DTSetId) VALUES ('help', 'Help Requests', '" + newAppGuid.ToString() + "' ,  40) ";
            check_insert_row_exist("AppGuidMap", "Name", "Help Requests", dml);


            // The UserId and UpdatedByUserId values are -1, the same value HelpRequest uses as its
            // default user key. AllowDrillThru 'Y' goes with the drill-through set mapped in
            // AppGuidMap.
            dml = @"INSERT INTO VisualUnit (Name, Description, ViewerType, UserId, Deleted, Preview, RefreshInterval, PrivacyLock, UpdatedByUserId, AppGUID, AllowDrillThru)
VALUES ('Help Request Drill Thru', 'Drill thru for help request', 999, -1, 'N', 'N', 0, 2, -1, '" + newAppGuid.ToString() + "', 'Y')";
            check_insert_row_exist("VisualUnit", "Name", "Help Request Drill Thru", dml);


            //add functional area
            dml = @"INSERT INTO MetaDataPaletteConfiguration
                         (   [FieldKey], [CategoryName], [FieldName], [FieldDesc],	
                             [DataType], [Available], [Filterable], [FunctionNameText], 	
                             [CategoryDisplayOrder], [FieldDisplayOrder], [ShowInUserSettings], [ShowUserSettingsFilter], 	
                             [AddNewVUDefault], [ScaleId], [RankOrganizer], [FunctionName], [Measurable], [DisplayInPalette])	
                     Values	
                        (	
 					        840, 'Help', 'Functional Area', 'Sub project/activity',	
                             'HLList', 1, 'Y', NULL, 	
                             999, 8, 'N', 'N', 	
                             'N', 0, 0, NULL, 'N', 'Y'
                         )";

            check_insert_row_exist("MetaDataPaletteConfiguration", "FieldKey", "840", dml);




            // Functional Area takes DisplayOrder 30 in set 40, the same value Next Action held
            // before it was moved to 10.
            dml = @"INSERT INTO MetaDataDrillThruSetColumn(MetaDataDrillThruSetId, MetaDataId, DisplayOrder)
                Values(40, 840, 30)";

            check_insert_row_exist("MetaDataDrillThruSetColumn", "MetaDataId", "840", dml);


            // Maps 840 to dim_functionalarea.FriendlyName through enum_functionalarea, like 809,
            // but under alias dhfa.
            dml = @"INSERT INTO [dbo].[MetaDataField](
                            [FieldKey], [ColumnName], [TableName], [AliasName], [SqlFilter], 
                            [FactTableName], [FactTableJoinKey], [FactGroupName], [DrillThruDefault], [DrillThruType],
                            [DimensionTableJoinKey], [Get_filterfromFact], [Fact_Filter])
                        Values
                      (840, 'FriendlyName', 'dim_functionalarea', 'dhfa', NULL, 'HelpRequest', 'enum_functionalarea', 
                            'Help', NULL, 'Help', '_key', NULL, NULL
                        )";
            check_insert_row_exist("MetaDataField", "FieldKey", "840", dml);



            // The table has a CreatedOn default, added by a named constraint, and a nullable
            // DeletedOn. It has no primary key or identity-based constraint beyond the IDENTITY on
            // _key, so nothing in this DDL stops the same AFH_TicketId and userId pair from
            // appearing twice.
            dml = @"SET ANSI_NULLS ON
                    SET QUOTED_IDENTIFIER ON
                    CREATE TABLE [dbo].[AFH_Ticket_Watchers](
	                    [_key] [int] IDENTITY(1,1) NOT NULL,
	                    [AFH_TicketId] [int] NOT NULL,
	                    [userId] [int] NOT NULL,
	                    [CreatedOn] [datetime] NOT NULL,
	                    [DeletedOn] [datetime] NULL
                    ) ON [PRIMARY]

                    ALTER TABLE [dbo].[AFH_Ticket_Watchers] ADD  CONSTRAINT [DF_AFH_Ticket_Watchers_CreatedOn]  DEFAULT (getdate()) FOR [CreatedOn]
                    ";
            check_create_table("AFH_Ticket_Watchers", dml);



            //cleanup and inconsistent cache tables fix items below

            //fixed is 
            //All metatdata fields has corresponding entry in MetaDataFactGoup, MetaDataDrillThruType and MetaDataTable

            string fix_metadataInconsistencies = @"update MetaDataField
        set fk_drillthrutypeid=MetaDataDrillThruType._key
        ,fk_FactGroupId =MetaDataFactGroup._key
        ,fk_facttable= case when MetaDataField.facttablename is null then metadatatable.id else mdtf.id end
        ,fk_tablename=metadatatable.id
         from 
       Metadatafield  
        left join metadatatable  on MetaDataField.tablename=metadatatable.tablename
        left join metadatatable mdtf on MetaDataField.facttablename=mdtf.tablename
        left join metadatadrillthrutype on MetaDataDrillThruType.drillthrutype=MetaDataField.drillthrutype
        left join metadatafactgroup on MetaDataFactGroup.factgroupname=MetaDataField.factgroupname
		where fieldkey in  (807,811,816,817,815)";

            runsql(fix_metadataInconsistencies);

        }
    }
}
