/*
 * Builds and seeds the admin-tool part of the database schema by sending T-SQL text through the
 * BaseDAL helpers in a fixed sequence. A single static method creates the AdminTools and
 * App_DataMapperTools tables and adds two columns to App_DataMapperTools. It registers three tool
 * rows in AdminTools, each keyed by stored procedure name, and creates four stored procedures.
 * Every step is either passed to a check_ helper, guarded by check_sub_procedure_exist, or written
 * as CREATE OR ALTER, so the sequence can run against a database that already holds some of these
 * objects. The only state shared between steps is the two local script strings, each reassigned
 * before it is used.
 */
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using System;
using System.Runtime.CompilerServices;

namespace ValtaTo.DataLayer
{
    public partial class SchemaInitDAL : BaseDAL
    {
        /// <summary>
        /// Runs every schema step in order on each call. Later steps depend on earlier ones: each
        /// AdminTools INSERT needs the table created at the top. Nothing here catches exceptions,
        /// so any exception thrown by a BaseDAL call propagates to the caller and the remaining
        /// steps do not run.
        /// </summary>
        public static void Initialize_AdminToolsSchema()
        {
            var sql = "";

            // Id is a smallint identity starting at 1, which limits the table to 32,767 generated
            // ids. Guid is stored as nvarchar(50) text rather than uniqueidentifier.
            // DiscoverHelpText is the only nullable column; as nvarchar(max), it is the column the
            // TEXTIMAGE_ON clause places. No primary key or unique constraint is declared, so
            // nothing in the table itself stops two rows from sharing a ToolSPName.
            sql = @"SET ANSI_NULLS ON
                                SET QUOTED_IDENTIFIER ON
                                SET ANSI_PADDING ON
                                CREATE TABLE [dbo].[AdminTools](
	                                [Id] [smallint] IDENTITY(1,1) NOT NULL,
	                                [Guid] [nvarchar](50) NOT NULL,
	                                [ToolSPName] [nvarchar](50) NOT NULL,
	                                [ToolDescription] [nvarchar](100) NOT NULL,
	                                [Available] [bit] NOT NULL,
	                                [AccessType] [tinyint] NOT NULL,
	                                [DiscoverHelpText] [nvarchar](max) NULL,
                                    [DisplayName] [nvarchar](50) NOT NULL
                                ) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]
                                SET ANSI_PADDING OFF";
            // The table name is passed separately from the CREATE text, and nothing in this method
            // ties the two together, so both must be changed together.
            check_create_table("AdminTools", sql);

            //Insert required values
            sql = @"
                INSERT INTO AdminTools (Guid, ToolSPName, ToolDescription, Available, AccessType, DiscoverHelpText, DisplayName)
		        VALUES('0C6108A1-07CE-41C6-A5E9-5FD85AAE732B', 'AdminTools_GeneratePatientRecord', 'Generate Patient Record for Various Purposes', 1, 
                        '1', NULL, 'Generate Patient record')";
            // The lookup column and value given to check_insert_row_exist are ToolSPName and the
            // same procedure name the INSERT writes. AccessType is given as the string '1', which
            // SQL Server converts implicitly to the tinyint 1. AdminTools declares no foreign key,
            // so this row can be inserted before AdminTools_GeneratePatientRecord exists; that
            // procedure is created further down.
            check_insert_row_exist("AdminTools", "ToolSPName", "AdminTools_GeneratePatientRecord", sql);

            // Build App_DataMapperTools tbale
            string tableSql = @"SET ANSI_NULLS ON
                   SET QUOTED_IDENTIFIER ON
                   SET ANSI_PADDING ON
                   CREATE TABLE [dbo].[App_DataMapperTools](
	                [Id] [int] IDENTITY(1,1) NOT NULL,
	                [Guid] [nvarchar](50) NOT NULL,
	                [Name] [nvarchar](100) NOT NULL,
	                [Description] [nvarchar](255) NOT NULL,
                    [HelpText] [nvarchar](max) NULL,
	                [StoredProc] [nvarchar](50) NOT NULL,
	                [Available] [char](1) NOT NULL,
	                [AccessType] [int] NOT NULL,
	                [CreatedOn] [datetime] NOT NULL DEFAULT (getdate()),
	                [LastUpdatedOn] [datetime] NOT NULL DEFAULT (getdate()),
	                [DisplayRows] [int] NOT NULL DEFAULT ((50)),
	                [DimNotify] [bit] NOT NULL DEFAULT ((0)),
                    [isHidden] [bit] NOT NULL DEFAULT((0))
                ) ON [PRIMARY]
                SET ANSI_PADDING OFF";
            // Create the table
            check_create_table("App_DataMapperTools", tableSql);
            //Add HelpText Column

            tableSql = @"ALTER TABLE [dbo].[App_DataMapperTools]
                                  Add  HelpText [nvarchar](max) NULL;";
            // The CREATE above already declares HelpText, so this ALTER only matters for an
            // existing App_DataMapperTools table that lacks the column. The column name argument
            // must match the one the ALTER adds.
            check_add_column("App_DataMapperTools", "HelpText", tableSql);

            // isHidden is added as NOT NULL with DEFAULT 0. When a NOT NULL column with a default
            // is added, SQL Server fills existing rows with that default; without the DEFAULT, the
            // ALTER would fail on a table that already holds rows. The value matches DEFAULT((0))
            // in the CREATE, so both paths produce the same column.
            tableSql = @"ALTER TABLE App_DataMapperTools
                                  ADD isHidden BIT NOT NULL DEFAULT 0;";
            // The column argument is the unbracketed name isHidden, spelled exactly as in the
            // CREATE script and the ALTER.
            check_add_column("App_DataMapperTools", "isHidden", tableSql);

            // CREATE PROCEDURE fails if a procedure with that name already exists, so each of the
            // three plain CREATE scripts below is sent only when the check returns false; the one
            // flag is reused for all three checks. An existing procedure therefore keeps its
            // current body even if the script text here changes. AdminTools_ReferentialIntegrity
            // at the end is different: it uses CREATE OR ALTER.
            bool sp_exists = check_sub_procedure_exist("AdminTools_InvalidateAllLoggedInSession");
            // The procedure sets Available to 0 on every UserAuthTokens row, with no filter. It
            // then writes one Audit row with UserId -1, session '-internal-', an empty IP address
            // and fk_AutoTestRun -1. Both statements sit inside TRY, so an error in either moves
            // to CATCH, which sets the flag to 0 instead of re-raising. It returns two result
            // sets: a single-bit InvalidationSuccess column, then one text row whose column is
            // named Success or Failure depending on that bit.
            if (!sp_exists)
            {
                //Build the InvalidateAllLoggedInSession sub proc
                sql = @"CREATE PROCEDURE [dbo].[AdminTools_InvalidateAllLoggedInSession]               
					AS
					BEGIN
                        SET NOCOUNT ON;
                        DECLARE @InvalidationSuccess BIT = 0;
                    BEGIN TRY
                        UPDATE UAT SET UAT.Available = 0
                        FROM UserAuthTokens UAT;
                        INSERT INTO Audit (UserId, SessionId, IPAddress, AuditedOn, AuditType, AuditMessage, fk_AutoTestRun) 
                        VALUES (-1, '-internal-', '', GETDATE(), 'InvalidateAllSessions', 'Admin ran AdminTools_InvalidateAllLoggedInSession to force all users to sign in again', -1);
                        SET @InvalidationSuccess = 1;

                    END TRY 
                    BEGIN CATCH
                        SET @InvalidationSuccess = 0;
                    END CATCH;

                     SELECT CAST(@InvalidationSuccess AS BIT) AS InvalidationSuccess;
	                    if (@InvalidationSuccess = 1)
	                        begin
		                        Select 'Invalidation Succesfull' as Success
	                        end
	                    else
	                        begin
		                        select 'Invalidation UnSuccesfull' as Failure
		                    end
                END
                    ";
                // The whole CREATE PROCEDURE text is sent as one batch. CREATE PROCEDURE must be
                // the first statement in its batch, which is why this script has no SET lines in
                // front of it, unlike the table scripts.
                BaseDAL.Execute(sql);
            }            


            //Insert required values
            sql = @"
                INSERT INTO AdminTools (Guid, ToolSPName, ToolDescription, Available, AccessType, DiscoverHelpText, DisplayName)
		        VALUES('B7871951-B693-4DAF-A4BC-2C7F560FAEC1', 'AdminTools_InvalidateAllLoggedInSession', 'Invalidate all logged in Sessions. It will force users to sign in again with new userTokens', 1, 
                        '1', NULL, 'Invalidate all Logged In Sessions')";
            // Uses the same lookup pair as the first row: ToolSPName and the procedure name the
            // INSERT writes. Here the procedure is created before its row, the reverse of the
            // order used for AdminTools_GeneratePatientRecord. With no foreign key on AdminTools,
            // the order makes no difference to the insert.
            check_insert_row_exist("AdminTools", "ToolSPName", "AdminTools_InvalidateAllLoggedInSession", sql);

            // Same existence guard as above, this time for the procedure named by the first
            // AdminTools row.
            sp_exists = check_sub_procedure_exist("AdminTools_GeneratePatientRecord");
            // The procedure derives one random number and reuses it in all three identifiers.
            // rand() lies in [0,1), so after scaling by 8999999 and adding 1000000, @Id is a
            // seven-digit value. For example, rand() = 0 gives TESTP1000000, TESTC1000000 and
            // TESTE1000000. @PatientId is replaced only when it is NULL or an empty string,
            // because NULLIF turns '' into NULL; any other value is used exactly as passed.
            if (!sp_exists)
            {
                //Build the Generate Patient Record sub proc
                sql = @"CREATE PROCEDURE [dbo].[AdminTools_GeneratePatientRecord]
                        @MarkPatientNcdrQualified bit,
						@PatientId varchar(20)
					AS
					BEGIN
						declare @Id varchar(20) = CONVERT(numeric(12,0),rand() * 8999999) + 1000000

						IF NULLIF(@PatientId, '') IS NULL
							SET @PatientId = 'TESTP'+ CONVERT(varchar, @Id)

						declare @Case varchar(20) = 'TESTC'+ CONVERT(varchar, @Id)
						declare @Encounter varchar(20) = 'TESTE' + CONVERT(varchar, @Id)
							
						INSERT INTO [dbo].[z_patient]([PatientMRN])
						VALUES(@PatientId);
							
						declare @PatientKey int = (select SCOPE_IDENTITY())
							
						INSERT INTO dbo.z_encounter(encounter_id, fk_patient)
						VALUES (@Encounter, @PatientKey);
							
						DECLARE @EncounterKey INT= (SELECT SCOPE_IDENTITY());
							
						INSERT INTO dbo.Exam_CQI(fk_patient, fk_encounter, anumber)
						VALUES(@PatientKey, @EncounterKey, @Case);
							
						DECLARE @CaseKey INT= (SELECT SCOPE_IDENTITY());

						INSERT INTO dbo.z_cathpci(fk_patient, fk_encounter, fk_case, CaseNumber)
						VALUES(@PatientKey, @EncounterKey, @CaseKey, @Case);

						    IF NULLIF(@MarkPatientNcdrQualified, '') IS NOT NULL
							UPDATE dbo.z_cathpci
							SET fk_cathpci_registrystatus = 1
							WHERE fk_patient = @PatientKey
							   
						select @PatientId as 'Patient ID', @Case as 'Case Id', @Encounter as 'Encounter Id'
						select 'Test Patient Added' as Result
						--
					END
					";

                // The inserts form a chain, each reading SCOPE_IDENTITY() from the one before it.
                // The z_patient key feeds z_encounter, both feed Exam_CQI, and all three feed
                // z_cathpci, so the statements cannot be reordered. The case number is written to
                // both Exam_CQI.anumber and z_cathpci.CaseNumber. A @MarkPatientNcdrQualified of 1
                // sets fk_cathpci_registrystatus to 1 on the new row. NULL is skipped, and so is
                // 0, because '' converts to bit 0 and NULLIF returns NULL. Callers get two result
                // sets: the three ids, then a 'Test Patient Added' row.
                BaseDAL.Execute(sql);
            }

            // Guarded like the two procedures above. Unlike them, AdminTools_DeidentifyDataSet
            // gets no AdminTools row in this method.
            sp_exists = check_sub_procedure_exist("AdminTools_DeidentifyDataSet");
            // The procedure rewrites and prunes data in place. It first empties five tables with
            // TRUNCATE TABLE. It then overwrites Users rows with Id above 61 whose email is not
            // yet on the placeholder domain, building the email and first name from Id (Id 75
            // becomes User75) and setting the last name to 'Lastname'; the domain test makes a
            // repeat run leave those rows alone. dim_staff names are rebuilt from _key, and
            // DisplayName is then derived from the new names through dbo.fnCamelCase, so these two
            // updates must stay in this order.
            if (!sp_exists)
            {

                //Build the Deidentify Data Set sub proc
                sql = @"CREATE PROCEDURE [dbo].[AdminTools_DeidentifyDataSet] 
                    @startDateTime datetime, 
                    @endDateTime datetime 
                    AS 
                
                    BEGIN 

                        truncate table [audit] 
                        truncate table Invite 
                        truncate table ContactSupport 
                        truncate table ContactRequest 
                        truncate table applicationlog 

                        update u set 
                        EmailAddress =  'user'+cast(u.Id as varchar(200)) +'@staff.example' 
                        , u.FirstName = 'User'+cast(u.Id as varchar(200)) 
                        , u.LastName = 'Lastname' 
                        from Users u where Id > 61 AND u.EmailAddress NOT LIKE '%@staff.example'

                        --select * from dim_staff 
                        update dim_staff set FirstName = 'Staff-'+cast(_key as varchar(200)), LastName='Lastname' 
                        update dim_staff set DisplayName = dbo.fnCamelCase(FirstName) + ' ' + dbo.fnCamelCase(lastname)  from dim_staff 

                        --update z_patient set [PatientMRN] =CONCAT('demoMRN',CAST(PatientKey AS nvarchar ) ) from z_patient;
                        
                        --select * from VisualUnit where DEleted = 'Y' 
                        delete from VisualUnit where Deleted = 'Y' 
                        delete from VisualUnit where Preview = 'Y' 
                        delete from VisualUnit where name like 'New Report%' 

                        --select * 
                        delete from VisualUnit where DEscription like '%harlow%' 
                        --select * 
                        delete from VisualUnit where DEscription like '%owen%' 
                        --select * 
                        delete from VisualUnit where DEscription like '%liam%' 
                        --select * 
                        delete from VisualUnit where DEscription like '%reid%' 

                        delete from VisualUnit where Name like '%harlow%' 
                        delete from VisualUnit where Name like '%owen%' 
                        delete from VisualUnit where Name like '%liam%' 
                        delete from VisualUnit where Name like '%reid%' 

                        update dim_staffrole set Available = 0 where _key in (133, 125, 128, 132, 113, 131, 126, 124, 111, 137, 136, 135, 134, 129, 127, 122, 106, 105 
                        , 104, 103, 102, 101, 100, 99, 98, 97) 

                        update dim_staffrole set Friendlyname = 'role-'+cast(_key as varchar(100)) where _key in (133, 125, 128, 132, 113, 131, 126, 124, 111, 137, 136, 135, 134, 129, 127, 122, 106, 105 
                        , 104, 103, 102, 101, 100, 99, 98, 97) 

                        update dim_staffrole set ETLMatchValue = FriendlyName 

                        delete from DashBoard where deleted = 'Y' 
                        delete from DashBoard where id in (82, 83, 84, 86, 99, 118, 120, 119, 122, 123, 124, 126, 132) 
                        --select * from DashBoard 
                        delete from DashBoardDetail where DashBoardId not in (select Id from DashBoard) 
                        --select * from VisualUnit where id in (select VisualUnitId from Dashboarddetail where VisualUnitId not in (select Id from VisualUnit)) 
                        delete from Dashboarddetail where VisualUnitId not in (select Id from VisualUnit) 
                        delete from VisualUnitDetail where VisualUnitId not in (select Id from VisualUnit) 
                        delete from UserVisualUnit where VisualUnitId not in (select Id from VisualUnit) 
                        delete from UserVisualUnitDetail where VisualUnitId not in (select Id from VisualUnit) 

                        delete from fact_staff where fk_staffrole in (113, 131, 126, 124, 111, 137, 136, 135, 134, 129, 127, 122, 106, 105 
                        , 104, 103, 102, 101, 100, 99, 98, 97) 

                        declare @sql varchar(max) = '' 

                        set @sql = ' select * from AppSettings ' 
                        exec (@sql) 
                        --inner join New_Patient p on p.PatientKey = s.patientkey 

                        select 1 as Result 
                    END ";

                // Inside the procedure, VisualUnit and DashBoard rows are deleted first, by flag,
                // by a fixed id list and by four fixed name or description substrings. Only after
                // that are DashBoardDetail, VisualUnitDetail, UserVisualUnit and
                // UserVisualUnitDetail rows removed when their parent id no longer exists; running
                // those orphan deletes first would miss rows orphaned by the earlier deletes.
                // Listed dim_staffrole keys are disabled and renamed role-<key>, and ETLMatchValue
                // is then copied from FriendlyName on all roles. The procedure ends by returning
                // the AppSettings rows, then a Result 1 row.
                BaseDAL.Execute(sql);
            }


            // AccessType is passed here as the number 1 rather than the string '1' used in the
            // other two rows; both reach the tinyint column as 1. The description documents the
            // procedure's @payLoad values: 0 reports, 1 repairs.
            sql = @"
                INSERT INTO AdminTools (Guid, ToolSPName, ToolDescription, Available, AccessType, DiscoverHelpText, DisplayName)
		        VALUES('0C15CD5C-F716-4BDC-AA46-1158D9163855', 'AdminTools_ReferentialIntegrity', 'Metadata Referential Integrity Checker. Pass (0) to validate issues. Pass (1) to fix issues', 1, 
                        1, NULL, 'Metadata Referential Integrity Checker')";
            // Registered before the procedure exists, using the same ToolSPName lookup pair as the
            // other rows.
            check_insert_row_exist("AdminTools", "ToolSPName", "AdminTools_ReferentialIntegrity", sql);
        
            // CREATE OR ALTER replaces the body on every run, so this procedure always matches the
            // text below and needs no existence guard. #Columns lists nine table, column, type and
            // default entries and is used by both modes. @payLoad defaults to 0, which reports
            // seven checks. Each check is written into a temp table and returns either its rows or
            // a one-row 'No ... Found' message, so each check yields exactly one result set. The
            // relation check inner-joins MetaDataTable, so relations naming absent tables are not
            // listed. Values other than 0 or 1 run neither block and return nothing.
            sql= @"CREATE OR ALTER   Procedure [dbo].[AdminTools_ReferentialIntegrity] 
	                        @payLoad int = 0	
				                        --0 validation
				                        --1 Fix the Integrity
                        AS
                        BEGIN

	                        CREATE TABLE #Columns (
                            TableName NVARCHAR(128),
                            ColumnName NVARCHAR(128),
                            DataType NVARCHAR(50),
                            DefaultValue NVARCHAR(50)
	                        );

	                        INSERT INTO #Columns (TableName, ColumnName, DataType, DefaultValue)
	                        VALUES
	                            ('MetaDataTable', 'fk_FactGroup', 'int', 'NULL'),
	                            ('MetaDataField', 'fk_drillthrutypeId', 'int', 'NULL'),
	                            ('MetaDataField', 'fk_factTable', 'int', 'NULL'),
	                            ('MetaDataField', 'fk_tableName', 'int', 'NULL'),
	                            ('MetaDataPaletteConfiguration', 'fk_categoryId', 'int', 'NULL'),
	                            ('MetaDataDrillthruSet', 'fk_factTable', 'int', 'NULL'),
	                            ('MetaDataDrillthruSetColumn', 'fk_TableName', 'INT', '(-1)'),
	                            ('MetaDataTableRelation', 'fk_TableName', 'INT', '(-1)'),
	                            ('MetaDataTableRelation', 'fk_RelatedTableName', 'INT', '(-1)')

	                        If @payLoad = 0
	                        BEGIN
	                        /* To check if columns are present or not */

		                        ;WITH MissingColumns AS (
		                            SELECT
		                                ctc.TableName,
		                                ctc.ColumnName
		                            FROM #Columns ctc
		                            LEFT JOIN Information_Schema.Columns isc ON ctc.TableName = isc.Table_Name AND ctc.ColumnName = isc.Column_Name
		                            WHERE isc.Table_Name IS NULL
		                        )
		                        Select * into #MissingColumns from MissingColumns

		                        IF EXISTS (Select * from #MissingColumns)
		                        BEGIN
			                        SELECT
				                        mc.TableName + ' : ' + mc.ColumnName + ' is not present' AS Message
			                        FROM #MissingColumns mc	
		                        END
		                        Else
		                        SELECT 'All fk_columns are present and no Discrepancies Found' AS [Message] 
                        --		    'Column ' + mc.ColumnName + ' in ' + mc.TableName + ' is not present' AS Message

                        /* Metadatafield */				
	                        /* To check if there is any existing Discrepancies */
                        ;with mdf as
                        (
                            SELECT distinct
                                'MetaDataField' AS [Table],
				                        CASE WHEN mdf.fk_drillthrutypeid IS NULL AND mddt1._key IS NULL THEN 'DrilThruType missmatched'
			                        WHEN mdf.fk_tablename IS NULL AND mdtt1.id IS NULL THEN 'TableName entry is missing'
			                        WHEN mdf.fk_FactTable IS NULL or mdf.fk_FactTable=-1 AND mdt1.id IS NULL THEN 'factTable entry is missing'
			                        WHEN mdf.fk_facttable != mdt1.id THEN 'fact Table key is not matching with FactTableName'
									WHEN mdf.fk_tablename != mdtt1.id THEN 'Dim Table key is not matching with TableName'

			                        END AS [Comments],
                                mdf.FieldKey,
		                        mdpc.FieldName as [FieldName],
		                        mdpc.CategoryName as [CategoryName],
                                mdf.fk_drillthrutypeid AS [Current_ID_DrillthruType],
                                mddt.DrillthruType AS [CurrentValue_DrillthruType],
		                        mddt1._Key AS [Expected_ID_DrillthruType],
		                        mdf.DrillthruType AS [ExpectedValue_DrillthruType],
		                        mdf.fk_FactGroupId AS [Current_ID_FactGroup],
		                        mfg1.FactGroupName AS [CurrentValue_FactGroup],
		                        mfg1._key AS [Expected_ID_FactGroup],
		                        mdf.FactGroupName AS [ExpectedValue_FactGroup],
		                        mdf.fk_factTable AS [Current_ID_FactTable],
		                        mdt.TableName AS [CurrentValue_FactTable],
		                        ISNULL(mdt1.Id,mdf.fk_factTable) AS [Expected_ID_FactTable],
		                        ISNULL(mdf.FactTableName,mdf.TableName) AS [ExpectedValue_FactTable],
		                        mdf.fk_TableName AS [Current_ID_TableName],
		                        mdtt.TableName AS [CurrentValue_TableName],
		                        mdtt1.Id AS [Expected_ID_TableName],
		                        mdf.TableName AS [ExpectedValue_TableName]

                            FROM Metadatafield mdf
                            LEFT JOIN metadatadrillthrutype mddt ON mddt._Key = mdf.fk_drillthrutypeid
	                        LEFT JOIN MetaDataDrillthruType mddt1 on mddt1.DrillthruType = mdf.DrillthruType
	                        LEFT JOIN MetaDataFactGroup mfg1 on mfg1.FactGroupName = mdf.FactGroupName
	                        LEFT JOIN MetaDataTable mdt on mdt.Id = mdf.fk_FactTable
	                        LEFT JOIN MetaDataTable mdt1 on mdt1.TableName = mdf.FactTableName
	                        LEFT JOIN MetaDataTable mdtt on mdtt.Id = mdf.fk_TableName
	                        LEFT JOIN MetaDataTable mdtt1 on mdtt1.TableName = mdf.TableName
	                        LEFT JOIN MetaDataPaletteConfiguration mdpc on mdf.FieldKey = mdpc.FieldKey
                            WHERE 
                                mdf.fk_drillthrutypeid != mddt1._key
                                OR mdf.fk_facttable != mdt1.id
                                OR mdf.fk_tablename != mdtt1.id
                                OR ISNULL(mdf.fk_facttable,-1) <=0
                                OR ISNULL(mdf.fk_tablename,-1) <=0

                        )
                        Select * into #temp_Metadatafield from mdf
                        If Exists(Select * from #temp_Metadatafield)
                        Begin
	                        Select * from #temp_Metadatafield
                        End
                        Else
	                        SELECT 'No Discrepancies Found in MetaDataField' AS [Message] 
						
						 /* MetaDataTable */				
		                        
                       
						;with mtt as (
							select distinct 'MetadataTable' AS [Table],TableName,'Duplicate Table entries' as Comment,count(TableName) as count from MetaDataTable group by TableName having count(TableName) > 1
						)Select * into #temp_MetaDataTable from mtt
                        If Exists(Select * from #temp_MetaDataTable)
                        Begin
							 
	                        Select * from #temp_MetaDataTable
                        End
                        Else
	                        SELECT 'No Duplicate table entries Found in MetadataTable' AS [Message] 

						;with mtt as (
							select distinct 'MetadataTable' AS [Table],'FactGroup Missmatch' as Comment,
							 mdf.FieldKey,mt.TableName, mdf.FactGroupName as [MetadataField FactGroup],mdfg.FactGroupName as [MetadataTable FactGroup] from MetaDataTable mt 
							inner join MetaDataField mdf on mdf.fk_FactTable = mt.Id
							inner join MetaDataFactGroup mdfg on mdfg._key=mt.fk_FactGroup
							where mdf.FactGroupName!=mdfg.FactGroupName

						)Select * into #temp_MetaDataTable1 from mtt
                        If Exists(Select * from #temp_MetaDataTable1)
                        Begin
							 
	                        Select * from #temp_MetaDataTable1
                        End
                        Else
	                        SELECT 'No Factgroup descrepancies found in MetadataTable' AS [Message] 
                     

                       
                        /* MetaDataDrillthruSet */		
                        ;with mdts as
                        (
	                        SELECT distinct
		                        'MetaDataDrillthruSet' AS [Table],
		                        case when mdt1.Id IS NULL then 'FromTable Table entry is missing from MetadataTable'
						when mdt1.Id != mdts.fk_Facttable then 'From table entry is not matching with fk key'
						end
						AS [Comments],
		                        mdts.Name AS [Drill View Name],
		                        mdts.fk_Facttable AS [Current_ID],
		                        mdt.TableName AS [CurrentValue_FromTableQuery],
		                        mdt1.ID AS [Expected_ID],
		                        mdts.FromTableQuery AS [ExpectedValue_FromTableQuery]
	                        FROM MetaDataDrillthruSet mdts
	                        LEFT JOIN MetaDataTable mdt ON mdt.Id = mdts.fk_Facttable
	                        LEFT JOIN MetaDataTable mdt1 on mdt1.TableName = mdts.FromTableQuery
	                        where mdt1.Id != mdts.fk_Facttable
	                        or mdts.fk_Facttable IS NULL
                        )
                        Select * into #temp_MetaDataDrillthruSet from mdts
                        If Exists(Select * from #temp_MetaDataDrillthruSet)
                        Begin
	                        Select * from #temp_MetaDataDrillthruSet
                        End
                        Else
	                        SELECT 'No Discrepancies Found in MetaDataDrillthruSet' AS [Message] 

                        /* MetaDataDrillthruSetColumn */		
                        ;with mds as
                        (
                            SELECT distinct
		                        'MetaDataDrillthruSetColumn' AS [Table],
		                        CASE WHEN mds.TableName != mdt.TableName AND mds.TableName IS  NOT NULL THEN 'Table Name missmatch'
		                        WHEN mds.fk_TableName != mdt.Id AND
	                        mds.fk_TableName IS NOT NULL THEN 'fk_table fk key validation failed with table name'
		                        ELSE 'Mismatched'
		                        END AS [Comments],
		                        mdts.Name AS [Drill View Name],
		                        mds.MetadataDrillthrusetId,
		                        mds.MetaDataId,
		                        mds.fk_TableName AS [Current_ID],
		                        mds.TableName AS [CurrentValue_TableName],
		                        mdt.ID AS [Expected_ID],
		                        mdt.TableName AS [ExpectedValue_TableName]
	                        FROM MetaDataDrillthruSetColumn mds
	                        JOIN MetaDataDrillthruSet mdts on mds.MetaDataDrillthruSetId = mdts.Id
	                        LEFT JOIN MetaDataField mdf ON mdf.Fieldkey = mds.MetaDataId 
	                        LEFT JOIN MetaDataTable mdt ON mdt.TableName = mds.TableName 
	                        WHERE (mds.TableName != mdt.TableName AND mds.TableName IS  NOT NULL) OR
                            (mds.fk_TableName != mdt.Id AND
	                        mds.fk_TableName IS NOT NULL)
                        )
                        Select * into #temp_MetaDataDrillthruSetColumn from mds
                        If Exists(Select * from #temp_MetaDataDrillthruSetColumn)
                        Begin
	                        Select * from #temp_MetaDataDrillthruSetColumn
                        End
                        Else
	                        SELECT 'No Discrepancies Found in MetaDataDrillthruSetColumn' AS [Message] 

                        /* MetaDataTableRelation */				
                        ;with mdtr as
                        (
                            SELECT distinct
		                        'MetaDataTableRelation' as [Table],
		                        CASE WHEN fk_TableName IS NULL or mdt.Id IS NULL or fk_TableName != mdt.Id THEN 'TableName missmatch'
		                        WHEN fk_RelatedTableName IS NULL or mdtt.Id IS NULL or fk_RelatedTableName != mdtt.Id THEN 'Related Tablename missmatch'
		                        ELSE 'Mismatched'
		                        END AS [Comments],
		                        fk_TableName AS [Current_ID_TableName],
		                        mdtr.TableName AS [CurrentValue_TableName],
		                        mdt.Id AS [Expected_ID_TableName],
		                        mdt.TableName AS [ExpectedValue_TableName],
		                        fk_RelatedTableName AS [Current_ID_RelatedTableName],
		                        mdtr.RelatedTableName AS [[CurrentValue_RelatedTableName],
		                        mdtt.Id AS [Expected_ID_RelatedTableName],
		                        mdtt.TableName AS [ExpectedValue_RelatedTableName]
	                        FROM MetaDataTableRelation mdtr
	                        JOIN MetaDataTable mdt ON mdt.TableName = mdtr.TableName
	                        JOIN MetaDataTable mdtt ON mdtt.TableName = mdtr.RelatedTableName
	                        WHERE fk_TableName != mdt.Id OR
                            fk_RelatedTableName != mdtt.Id 
	                        OR fk_TableName IS NULL
	                        OR fk_RelatedTableName IS NULL
                        )
                        Select * into #temp_MetaDataTableRelation from mdtr
                        If Exists(Select * from #temp_MetaDataTableRelation)
                        Begin
	                        Select * from #temp_MetaDataTableRelation
                        End
                        Else
	                        SELECT 'No Discrepancies Found in MetaDataTableRelation' AS [Message]               

							drop table #temp_Metadatafield
	                        --drop table #temp_MetaDataPaletteConfiguration
	                        --drop table #temp_MetaDataTable
	                        drop table #temp_MetaDataDrillthruSet
	                        drop table #temp_MetaDataDrillthruSetColumn
	                        drop table #temp_MetaDataTableRelation
	                        drop table #MissingColumns
							drop table #temp_MetaDataTable
							drop table #temp_MetaDataTable1
	                        END
							
	                        If @payLoad = 1
	                        BEGIN
		                        DECLARE @Sql NVARCHAR(MAX) = ''

	                        /* Checking and creating Columns */
		                        SELECT @Sql +=
			                        'IF col_length ('''+TableName+''','''+ColumnName+''') IS NULL '+--CHAR(13) +
			                        'BEGIN' +--CHAR(13) +
                                        '    Select ''Adding Column: '+TableName+'.'+ColumnName+''' as [Message]' +--CHAR(13) +
			                        '    ALTER TABLE '+TableName+' ADD '+ColumnName+' '+DataType+' Default '+DefaultValue+'; ' +--CHAR(13) +
			                        'END' + CHAR(13)
		                        FROM #Columns;
	                        --	PRINT (@Sql);
                                
		                        EXEC sp_executesql @Sql;

	                        /* Update scripts to update all columns related ReferentialIntegrity */
							
                            UPDATE MDF SET fk_DrillThruTypeId = MDDTT._key 
                                        FROM MetaDataField MDF
                                        INNER JOIN  MetaDataDrillThruType MDDTT 
                                        ON MDF.DrillThruType = MDDTT.DrillThruType where ISNULL(MDF.fk_DrillThruTypeId,-1) <=0

                             UPDATE MDS SET fk_DrillThruType = MDDTT._key 
                                        FROM MetaDataDrillThruSet MDS
                                        INNER JOIN  MetaDataDrillThruType MDDTT 
                                        ON MDS.DrillThruType = MDDTT.DrillThruType where ISNULL(MDS.fk_DrillThruType,-1) <=0
														
                            Update MTR set MTR.fk_TableName=mt.Id from MetadataTableRelation MTR inner join MetadataTable MT on MTR.TableName=MT.TableName 
                            where ISNULL(MTR.fk_TableName,-1) <=0

                            Update MTR set MTR.fk_RelatedTableName=mt.Id from MetadataTableRelation MTR inner join MetadataTable MT on MTR.RelatedTableName=MT.TableName 
                            where ISNULL(MTR.fk_RelatedTableName,-1) <=0 
                            /* MetadataTable */
                            Select  'Deleting Duplicate Table entries' as  [Message]
                            
                            Select distinct TableName,count(TableName) as count from MetaDataTable group by TableName having count(TableName) > 1
							While Exists(select distinct TableName,count(TableName) as count from MetaDataTable group by TableName having count(TableName) > 1)
							Begin
							 ;with mtt as (
							select distinct 'MetadataTable' AS [Table],TableName,'Duplicate Table entries' as Comment,count(TableName) as count from MetaDataTable group by TableName having count(TableName) > 1
						)Select * into #temp_MetaDataTableDrop from mtt						
                            DELETE top (1) FROM MetadataTable FROM MetadataTable mt join #temp_MetaDataTableDrop tmt on mt.TableName = tmt.TableName
							drop table #temp_MetaDataTableDrop
							
							End
						                         
							
                            /* MetadataField */
                            Select 'Fixing MetadataField missmatch' as [Message] 
                            Select mdf.FieldKey,mdf.drillthrutype as [Current DrillThruType], mddt.drillthrutype as [New DrillThruType]
                            , mdf.factgroupname as [Current FactGroup],mfg.FactGroupName as [New FactGroup]
                            , mdf.facttablename as [Current FactTable],CASE WHEN mdf.facttablename IS NULL THEN mdt.tablename ELSE mdtf.tablename END as [New FactTable] 
                            , mdf.tablename as [Current TableName],mdt.TableName as [New TableName]

                            FROM Metadatafield mdf
		                        LEFT JOIN metadatatable mdt ON mdf.tablename = mdt.tablename
		                        LEFT JOIN metadatatable mdtf ON mdf.facttablename = mdtf.tablename
		                        LEFT JOIN metadatadrillthrutype mddt ON mddt.drillthrutype = mdf.drillthrutype
		                        LEFT JOIN metadatafactgroup mfg ON mfg.factgroupname = mdf.factgroupname
		                        
                                 Where ISNULL(fk_facttable,-1)<=0 OR ISNULL(fk_tablename,-1)<=0 

                            UPDATE mdf
		                        SET
		                            fk_drillthrutypeid = mddt._key,
		                            fk_FactGroupId = mfg._key,
		                            fk_facttable = CASE WHEN mdf.facttablename IS NULL THEN mdt.id ELSE mdtf.id END,
		                            fk_tablename = mdt.id
                        --		    mdf.AliasName = mdt.AliasName
		                        FROM Metadatafield mdf
		                        LEFT JOIN metadatatable mdt ON mdf.tablename = mdt.tablename
		                        LEFT JOIN metadatatable mdtf ON mdf.facttablename = mdtf.tablename
		                        LEFT JOIN metadatadrillthrutype mddt ON mddt.drillthrutype = mdf.drillthrutype
		                        LEFT JOIN metadatafactgroup mfg ON mfg.factgroupname = mdf.factgroupname

                                Where  ISNULL(fk_facttable,-1)<=0 OR ISNULL(fk_tablename,-1)<=0

		                        -- Update metadatapaletteconfiguration

                                Select 'Updating MetaDataPaletteConfiguration fk_categoryid' as [Message]

                                Select mdpc.FieldKey,mdpc.FieldName, mdc.category as [Category]
                                
                                FROM metadatapaletteconfiguration mdpc
		                        JOIN metadatacategory mdc ON mdc.category = mdpc.categoryname and mdc.Available=1 
                                where ISNULL(fk_categoryid,-1) <= 0

		                        UPDATE mdpc
		                        SET 
			                        fk_categoryid = mdc._key
		                        FROM metadatapaletteconfiguration mdpc
		                        JOIN metadatacategory mdc ON mdc.category = mdpc.categoryname and mdc.Available=1
                                where ISNULL(fk_categoryid,-1) <= 0

		                        -- Update MetaDataTable
                        /*
		                        UPDATE mdt
		                        SET 
			                        fk_FactGroup = mfg._key
		                        FROM MetaDataTable mdt
		                        JOIN Metadatafield mdf ON mdf.tablename = mdt.tablename
		                        JOIN metadatafactgroup mfg ON mfg.factgroupname = mdf.factgroupname
                        */

                            Select 'Fixing FactGroup Missmatch' as [Message]
                            Select mt.TableName,mdfg.FactGroupName as [Current FactGroup],mdfgg.FactGroupName as [New FactGroup]
							from MetadataTable mt  inner join MetaDataField mdf on mdf.fk_FactTable = mt.Id
							inner join MetaDataFactGroup mdfg on mdfg._key=mt.fk_FactGroup
							left join MetaDataFactGroup mdfgg on mdfgg.FactGroupName = mdf.FactGroupName
							where mdf.FactGroupName!=mdfg.FactGroupName
							
                            Update MT set MT.fk_FactGroup=MDFG._key from MetaDataField MDF 
                            inner join MetaDataTable MT on MDF.FactTableName=MT.TableName 
                            inner join [dbo].[MetaDataFactGroup] MDFG on MDFG.FactGroupName= MDF.FactGroupName
                            where ISNULL(MT.fk_FactGroup,-1)<=0

                             Update MDF set MDF.FactGroupName =MDFG.FactGroupName from MetaDataField MDF 
                            inner join MetaDataTable MT on MDF.fk_facttable=MT.Id 
                            inner join [dbo].[MetaDataFactGroup] MDFG on MDFG._key= MT.fk_FactGroup

		                        -- Update MetaDataDrillthruSet

                                Select 'Updating MetaDataDrillthruSet fk_FactTable' as [Message]
                                Select mdts.Name,mdts.FromTableQuery as [FromTableQuery]
                                FROM MetaDataDrillthruSet mdts
                                JOIN MetaDataTable mdt ON mdt.TableName = mdts.FromTableQuery
                                where ISNULL(fk_FactTable,-1) <= 0
                                
		                        UPDATE mdts
		                        SET 
			                        fk_FactTable = mdt.Id
		                        FROM MetaDataDrillthruSet mdts
		                        JOIN MetaDataTable mdt ON mdt.TableName = mdts.FromTableQuery
                                WHERE mdts.FromTableQuery IS NOT NULL and ISNULL(fk_FactTable,-1) <= 0

		                        -- Update MetaDataDrillthruSetColumn
                                Select 'Updating MetaDataDrillthruSetColumn fk_TableName' as [Message]
                                Select mds.MetadataDrillthruSetId,mds.MetaDataId,mds.TableName as [TableName]
                                FROM MetaDataDrillthruSetColumn mds
                                JOIN MetaDataTable mdt ON mdt.TableName = mds.TableName
                                where ISNULL(fk_TableName,-1) <= 0 and mds.TableName IS NOT NULL

		                        UPDATE mds
		                        SET
		                            fk_TableName = mdt.Id
		                        FROM MetaDataDrillthruSetColumn mds
		                        JOIN MetaDataTable mdt ON mdt.TableName = mds.TableName where mds.TableName is not null 
                                And ISNULL(fk_TableName,-1) <= 0
		                       
                                -- MetaDataTableRelation
                                Select 'Updating MetaDataTableRelation fk_TableName And fk_RelatedTableName' as [Message]
                                Select mdtr.TableName,mdtr.RelatedTableName as [RelatedTableName]
                                FROM MetaDataTableRelation mdtr
                                JOIN MetaDataTable mdt ON mdt.TableName = mdtr.TableName
                                JOIN MetaDataTable mdtt ON mdtt.TableName = mdtr.RelatedTableName
                                where ISNULL(fk_TableName,-1) <= 0 and ISNULL(fk_RelatedTableName,-1) <= 0

		                        UPDATE mdtr
		                        SET
		                            fk_TableName = mdt.Id,
		                            fk_RelatedTableName = mdtt.Id
		                        FROM MetaDataTableRelation mdtr
		                        JOIN MetaDataTable mdt ON mdt.TableName = mdtr.TableName
		                        JOIN MetaDataTable mdtt ON mdtt.TableName = mdtr.RelatedTableName
                                where ISNULL(fk_TableName,-1) <= 0 and ISNULL(fk_RelatedTableName,-1) <= 0

		                        Select 'MetaData Fks have been Updated Successfully' AS Message
	                        END


	                        Drop table #Columns

                        END
					";

            // In repair mode (@payLoad 1), the procedure first builds one dynamic batch from
            // #Columns. For example, the entry MetaDataTableRelation, fk_TableName, INT, (-1)
            // emits IF col_length('MetaDataTableRelation','fk_TableName') IS NULL BEGIN ... ALTER
            // TABLE MetaDataTableRelation ADD fk_TableName INT Default (-1); END. The updates then
            // treat a key as unset when ISNULL(key,-1) <= 0, so NULL, 0 and negative values are
            // all refilled by matching on name columns. Duplicate MetaDataTable names lose one row
            // per loop pass, so a name present three times takes two passes.
            // MetaDataField.FactGroupName is finally overwritten from its table's fact group.
            BaseDAL.Execute(sql);
        }
    }
}
