/*
 * Sets up and serves a leave-request store in SQL Server. The Initialize methods create the
 * request and comment tables, the shift-capacity tables, the drill-through metadata rows and three
 * stored procedures that take a JSON payload. Each create or insert sits behind a SchemaInitDAL
 * check on a table, column, row or procedure name. The remaining methods read, check, create and
 * update requests. When a request is written, the first attached comment goes through
 * CreateLeaveComment so that it carries the request's Id. The Get*StoredProc lookups find the
 * App_DataMapperTools rows registered by InitializeLMSStoredProcs through the same Guid strings,
 * so the two places must agree.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Data.Common;
using System.Data;

using System.Dynamic;
using ValtaTo.DataTransferObjects;


namespace ValtaTo.DataLayer
{
    /// <summary>
    /// Every member is static and runs its SQL through BaseDAL, so the class holds no state between
    /// calls.
    /// </summary>
    public class LeaveManagerDAL : BaseDAL
    {
        /// <summary>
        /// Creates the leave requests and their comments. The shift tables, drill-throughs and
        /// stored procedures are set up by the InitializeLMS methods below.
        /// </summary>
        public static void Initialize()
        {
            // RequesterId, UserId, ModifiedByUserId and ApproverUserId are separate user columns.
            // CheckifLeaveExists matches on UserId, and the drill-through relation links
            // RequesterId to Users. fk_RequestStatus holds LeaveRequestStatus values cast to int.
            SchemaInitDAL.check_create_table("LMS_Request", @"
                                   CREATE TABLE [dbo].[LMS_Request](
	                                [Id] [int] IDENTITY(1,1) NOT NULL PRIMARY KEY,
	                                [RequesterId] [int] NOT NULL,
	                                [fk_VacationType] [int] NOT NULL,
	                                [fk_RequestStatus] [int] NOT NULL,
	                                [ts_StartingDateTime] [datetime] NOT NULL,
	                                [ts_EndingDateTime] [datetime] NOT NULL,
	                                [ts_CreationDateTime] [datetime] NOT NULL,
	                                [ts_ModificationDateTime] [datetime] NOT NULL,
	                                [ModifiedByUserId] [int] NULL,
	                                [ApproverUserId] [int] NULL,
	                                [UserId] [int] NOT NULL,
	                                [fk_dutyLocation] [int] NULL
                                ) ON [PRIMARY]");

            // Comments point at LMS_Request.Id through fk_RequestId by value only, because no
            // constraint is declared. A comment row can therefore outlive or precede its request.
            SchemaInitDAL.check_create_table("LMS_RequestComments", @"
                                   CREATE TABLE [dbo].[LMS_RequestComments](
	                                [Id] [int] IDENTITY(1,1) NOT NULL PRIMARY KEY,
	                                [fk_RequestId] [int] NOT NULL,
	                                [ts_CreationDateTime] [datetime] NOT NULL,
	                                [PostedById] [int] NULL,
	                                [Comment] [nvarchar](max) NULL,
	                                [UserId] [int] NULL
                                ) ON [PRIMARY]");
        }
        /// <summary>
        /// Creates the capacity tables that the stored procedures in InitializeLMSStoredProcs join
        /// against. Those procedures fail at run time, not at creation, if these tables are
        /// missing.
        /// </summary>
        public static void InitializeLMSShiftsSchema()
        {
            // z_availableslots
            string createAvailableSlots = @"
                                   CREATE TABLE [dbo].[z_availableslots](
	                                [Shiftdt] [varchar](12) NULL,
	                                [slotname] [varchar](25) NULL,
	                                [availableslots] [float] NULL
                                ) ON [PRIMARY]";

            SchemaInitDAL.check_create_table("z_availableslots",
                createAvailableSlots
                );

            //z_availweekly10hrshifts
            string createz_availweekly10hrshifts = @"
                                  CREATE TABLE [dbo].[z_availweekly10hrshifts](
	                                [nyear] [int] NULL,
	                                [nWeekno] [int] NULL,
	                                [rweektotal] [float] NULL,
	                                [availweek10hrshifts] [float] NULL
                                ) ON [PRIMARY]";

            // The spare-capacity column is added in its own step, so a z_availweekly10hrshifts
            // table that already exists without it still gets it. Rows are matched to shifts by
            // year and week number.
            SchemaInitDAL.check_create_table("z_availweekly10hrshifts",
                createz_availweekly10hrshifts
                );
            // The slots procedures read each week's spare capacity from WeeklySpareCapacity.
            SchemaInitDAL.check_add_column("z_availweekly10hrshifts", "WeeklySpareCapacity",
                "ALTER TABLE [dbo].[z_availweekly10hrshifts] ADD [WeeklySpareCapacity] [float] NULL");

            //z_dim_holiday_LUT
            string createz_dim_holiday_LUT = @"
                                 CREATE TABLE [dbo].[z_dim_holiday_LUT](
	                                [Holiday] [varchar](125) NULL,
	                                [loadmultiplier] [float] NULL
                                ) ON [PRIMARY]";

            SchemaInitDAL.check_create_table("z_dim_holiday_LUT",
                createz_dim_holiday_LUT
                );

            // z_dim_slots
            string createz_dim_slots = @"
                               CREATE TABLE [dbo].[z_dim_slots](
	                            [_key] [int] IDENTITY(1,1) NOT NULL,
	                            [slotname] [varchar](25) NOT NULL,
	                            [Starttime] [varchar](25) NOT NULL,
	                            [endtime] [varchar](25) NOT NULL,
	                            [divisionfactor] [int] NOT NULL
                            ) ON [PRIMARY]";

            SchemaInitDAL.check_create_table("z_dim_slots",
                createz_dim_slots
                );

            // z_LMSLUT
            string createz_LMSLUT = @"
                               CREATE TABLE [dbo].[z_LMSLUT](
	                            [dayoftheweek] [nvarchar](30) NULL,
	                            [halfhour] [varchar](26) NULL,
	                            [feebasiscapacity] [float] NOT NULL,
	                            [hybridfeebasiscapacity] [float] NOT NULL,
	                            [productivity] [float] NULL
                            ) ON [PRIMARY]";

            SchemaInitDAL.check_create_table("z_LMSLUT",
                createz_LMSLUT
                );

        }
        /// <summary>
        /// Registers the LMS tables in the metadata catalogue and adds two drill-through sets, each
        /// with its display columns. allMDSSet must hold at least one set, and it describes the
        /// sets as they stood before this call.
        /// </summary>
        public static void InitializeLMSDrillthrus(List<DTO_MetadataDrillThruSet> allMDSSet, DTO_MetaDataField providerMetadata)
        {
            // The new set Ids continue from the highest existing Id. For example, a top Id of 41
            // gives 42 to 'LMS Requests' and, after the increment below, 43 to 'LMS Manage
            // Requests'.
            int id = allMDSSet.OrderByDescending(x => x.Id).FirstOrDefault().Id + 1;
            var insertReqTable = @"INSERT INTO [dbo].[MetaDataTable]
                     ([TableName],[PrimaryKeyName],[AliasName],[TableType])
                     VALUES('LMS_Request', 'Id', 'lms', 'Fact')";
            // Each catalogue row is keyed on TableName, so a table that is already registered
            // keeps its existing alias and type.
            SchemaInitDAL.check_insert_row_exist("MetaDataTable", "TableName", "LMS_Request", insertReqTable);

            var insertReqsTable = @"INSERT INTO [dbo].[MetaDataTable]
                     ([TableName],[PrimaryKeyName],[AliasName],[TableType])
                     VALUES('LMS_dim_requeststatus', '_key', 'reqs', 'Dimension')";
            SchemaInitDAL.check_insert_row_exist("MetaDataTable", "TableName", "LMS_dim_requeststatus", insertReqsTable);

            var insertVacTable = @"INSERT INTO [dbo].[MetaDataTable]
                     ([TableName],[PrimaryKeyName],[AliasName],[TableType])
                     VALUES('LMS_dim_vacationtype', '_key', 'vac', 'Dimension')";
            SchemaInitDAL.check_insert_row_exist("MetaDataTable", "TableName", "LMS_dim_vacationtype", insertVacTable);


            // The RequesterId-to-Users relation is added only when provider metadata is supplied.
            // The existence check looks only at TableName 'LMS_Request', so any relation row
            // already present for that table stops this insert.
            if (providerMetadata != null)
            {
                var insertRelation = @"INSERT INTO [dbo].MetadataTableRelation([TableName],[FK_Name],[RelatedTableName])
      values('LMS_Request','RequesterId','Users')";
                SchemaInitDAL.check_insert_row_exist("MetadataTableRelation", "TableName", "LMS_Request", insertRelation);
            }


            //check if lms list drill thru exists
            var insertReqListDrilLThru = @"insert into dbo.Metadatadrillthruset(Id, HLSysType, Name, FactGroupName, DrillThruType, FromTableQuery, DefaultAliasName, isDefault, CreatedOn, LastUpdatedOn, SortColumns, RenderMode, AdditionalButtons, IsSearchAllowed, Visible, DeletedOn, isColumnSearchAllowed)
                        values (" + id.ToString() + @", 'LMS List', 'LMS Requests', 'Leaves', 'Leaves', 'LMS_Request', null, 0, '2022-09-20 12:09:42.430', '2022-09-20 12:09:42.430', null, 1, null, 1, 1, null, null)
                        ";

            // The set is looked up by Name, not by Id. If a set with this name already exists, no
            // row is added, but id has still been taken from allMDSSet.
            SchemaInitDAL.check_insert_row_exist("MetaDataDrillThruSet", "Name", "LMS Requests", insertReqListDrilLThru);

            // The column rows depend on the caller's list, not on the database. The comparison
            // ignores case, so a set named 'LMS REQUESTS' also counts as present.
            var currentMds = allMDSSet.Where(x => x.Name.ToLower().Equals("lms requests")).FirstOrDefault();
            if (currentMds == null)
            {
                // Each row points at a field key from the 'LMS' palette, and DisplayOrder runs
                // from 1 to 6. The last row has no MetaDataId. It shows the literal 'View' and
                // calls 'APPLMSJSTarget' with parameters that refer to the 'Request Id' field name
                // used by the first row.
                string insertSetColumnReqListDrillthru = " insert into dbo.MetaDataDrillThruSetColumn(MetaDataDrillThruSetId, MetaDataId, DataType, ColumnName, FieldName, TableName, DisplayOrder, CreatedOn, LastUpdatedOn, EmptyColor, JavascriptTarget, JavascriptTargetParams, hideInDrillThru, storedProcedureToFetchTargetObject, APIContext, EncryptforMDSCId, AllowedPrivileges, IsNavigationAllowed, fk_ocvid, DeletedOn, DisplayTruncateColumn)\r\n                    values \r\n                     (" + id.ToString() + ", " + MetaDataDAL.GetFieldKeyOfMetaDataPaletteColumn("LMS", "Request Count").ToString() + @", null, null, 'Request Id', null, 1, '2022-09-20 12:10:11.360', '2022-09-20 12:10:11.360', null, null, null, null, null, null, null, null, 0, -1, null, 1)
                    ,(" + id.ToString() + "," + MetaDataDAL.GetFieldKeyOfMetaDataPaletteColumn("LMS", "Request Date").ToString() + @", null, null, 'Requested Date', null, 2, '2022-09-20 12:10:11.360', '2022-09-20 12:10:11.360', null, null, null, null, null, null, null, null, 0, -1, null, 1)
                    ,(" + id.ToString() + "," + MetaDataDAL.GetFieldKeyOfMetaDataPaletteColumn("LMS", "Request Status").ToString() + @", null, null, 'Request Status', null, 3, '2022-09-20 12:10:11.360', '2022-09-20 12:10:11.360', null, null, null, null, null, null, null, null, 0, -1, null, 1)
                    ,(" + id.ToString() + "," + MetaDataDAL.GetFieldKeyOfMetaDataPaletteColumn("LMS", "Last Modified Date").ToString() + @", null, null, 'Modified Date', null, 4, '2022-09-20 12:10:11.360', '2022-09-20 12:10:11.360', null, null, null, null, null, null, null, null, 0, -1, null, 1)
                    ,(" + id.ToString() + "," + MetaDataDAL.GetFieldKeyOfMetaDataPaletteColumn("LMS", "Last Modified By").ToString() + @", null, null, 'Modified By', null, 5, '2022-09-20 12:10:11.360', '2022-09-20 12:10:11.360', null, null, null, null, null, null, null, null, 0, -1, null, 1)
                    ,(" + id.ToString() + @",null, 'HLText', '''View''', 'View', null, 6, '2022-09-20 12:10:11.360', '2022-09-20 12:10:11.360', null, 'APPLMSJSTarget', '{""id"": $Request Id$}', null, null, null, null, null, 0, -1, null, 1)";

                // Keyed on the set Id, so the whole multi-row insert is skipped if any column row
                // already exists for that set.
                SchemaInitDAL.check_insert_row_exist("MetaDataDrillThruSetColumn", "MetaDataDrillThruSetId", id.ToString(), insertSetColumnReqListDrillthru);
            }


            // The manage set takes the next Id. It is the only one of the two inserted with
            // isDefault = 1.
            id++;
            string insertReqManageDrilLThru = "insert into dbo.Metadatadrillthruset(Id, HLSysType, Name, FactGroupName, DrillThruType, FromTableQuery, DefaultAliasName, isDefault, CreatedOn, LastUpdatedOn, SortColumns, RenderMode, AdditionalButtons, IsSearchAllowed, Visible, DeletedOn, isColumnSearchAllowed)\r\n                    values (" + id.ToString() + ", 'LMS List', 'LMS Manage Requests', 'Leaves', 'Leaves', 'LMS_Request', null, 1, '2022-09-20 12:09:42.430', '2022-10-31 21:50:59.200', null, 1, null, 1, 1, null, null)\r\n                        ";
            SchemaInitDAL.check_insert_row_exist("MetaDataDrillThruSet", "Name", "LMS Manage Requests", insertReqManageDrilLThru);

            currentMds = allMDSSet.Where(x => x.Name.ToLower().Equals("lms manage requests")).FirstOrDefault();

            if (currentMds == null)
            {
                // Nine columns. This set adds Requester, Leave Start Date and Leave Type, and it
                // labels the 'Request Date' field 'Submission Date'.
                string insertSetColumnReqManageDrillthru = " insert into dbo.MetaDataDrillThruSetColumn(MetaDataDrillThruSetId, MetaDataId, DataType, ColumnName, FieldName, TableName, DisplayOrder, CreatedOn, LastUpdatedOn, EmptyColor, JavascriptTarget, JavascriptTargetParams, hideInDrillThru, storedProcedureToFetchTargetObject, APIContext, EncryptforMDSCId, AllowedPrivileges, IsNavigationAllowed, fk_ocvid, DeletedOn, DisplayTruncateColumn)\r\n                values \r\n                 (" + id.ToString() + ", " + MetaDataDAL.GetFieldKeyOfMetaDataPaletteColumn("LMS", "Request Count").ToString() + @", null, null, 'Request Id', null, 1, '2022-09-20 12:10:11.360', '2022-09-20 12:10:11.360', null, null, null, null, null, null, null, null, 0, -1, null, 1)
                ,(" + id.ToString() + ", " + MetaDataDAL.GetFieldKeyOfMetaDataPaletteColumn("LMS", "Request Date").ToString() + @", null, null, 'Submission Date', null, 2, '2022-09-20 12:10:11.360', '2022-09-20 12:10:11.360', null, null, null, null, null, null, null, null, 0, -1, null, 1)
                ,(" + id.ToString() + ", " + MetaDataDAL.GetFieldKeyOfMetaDataPaletteColumn("LMS", "LMS Created By").ToString() + @", null, null, 'Requester', null, 3, '2022-09-20 12:10:11.360', '2022-09-20 12:10:11.360', null, null, null, null, null, null, null, null, 0, -1, null, 1)                
                ,(" + id.ToString() + ", " + MetaDataDAL.GetFieldKeyOfMetaDataPaletteColumn("LMS", "Request Status").ToString() + @", null, null, 'Request Status', null, 4, '2022-09-20 12:10:11.360', '2022-09-20 12:10:11.360', null, null, null, null, null, null, null, null, 0, -1, null, 1)
                ,(" + id.ToString() + ", " + MetaDataDAL.GetFieldKeyOfMetaDataPaletteColumn("LMS", "Leave Start Date").ToString() + @", null, null, 'Leave Start Date', null, 5, '2022-09-20 12:10:11.360', '2022-09-20 12:10:11.360', null, null, null, null, null, null, null, null, 0, -1, null, 1)
                ,(" + id.ToString() + ", " + MetaDataDAL.GetFieldKeyOfMetaDataPaletteColumn("LMS", "Leave Type").ToString() + @", null, null, 'Leave Type', null, 6, '2022-09-20 12:10:11.360', '2022-09-20 12:10:11.360', null, null, null, null, null, null, null, null, 0, -1, null, 1)
                ,(" + id.ToString() + ", " + MetaDataDAL.GetFieldKeyOfMetaDataPaletteColumn("LMS", "Last Modified By").ToString() + @", null, null, 'Modified By', null, 7, '2022-09-20 12:10:11.360', '2022-09-20 12:10:11.360', null, null, null, null, null, null, null, null, 0, -1, null, 1)
                ,(" + id.ToString() + ", " + MetaDataDAL.GetFieldKeyOfMetaDataPaletteColumn("LMS", "Last Modified Date").ToString() + @", null, null, 'Modified Date', null, 8, '2022-09-20 12:10:11.360', '2022-09-20 12:10:11.360', null, null, null, null, null, null, null, null, 0, -1, null, 1)
                ,(" + id.ToString() + @", null, 'HLText', '''View''', 'View', null, 9, '2022-09-20 12:10:11.360', '2022-09-20 12:10:11.360', null, 'APPLMSJSTarget', '{""id"": $Request Id$}', null, null, null, null, null, 0, -1, null, 1)
                ";

                SchemaInitDAL.check_insert_row_exist("MetaDataDrillThruSetColumn", "MetaDataDrillThruSetId", id.ToString(), insertSetColumnReqManageDrillthru);
            }
        }
        /// <summary>
        /// Registers three stored procedures in App_DataMapperTools, only when that table exists,
        /// and then creates each procedure if it is absent. A procedure that already exists is left
        /// as it is, so changes to the SQL text below do not reach it.
        /// </summary>
        public static void InitializeLMSStoredProcs()
        {

            var table_exists = SchemaInitDAL.check_table_exist("App_DataMapperTools");
            if (table_exists)
            {
                var insertAppDataMapperToolsRecommendation = @"
                INSERT INTO App_DataMapperTools (Guid, Name, Description, StoredProc,Available, AccessType,isHidden)
		        VALUES('F07EA203-D8DB-4F27-811C-B50294CD6154', 'LMS Shift Details', 'LMS Shift Details',
'DataMapperTools_LMSShifts',   '1', 1,1);";
                // Registration is keyed on the StoredProc name. The Guid in this row is the one
                // that GetShiftStoredProc searches for.
                SchemaInitDAL.check_insert_row_exist("App_DataMapperTools", "StoredProc", "DataMapperTools_LMSShifts", insertAppDataMapperToolsRecommendation);

                var insertAppDataMapperTools = @"
                INSERT INTO App_DataMapperTools (Guid, Name, Description, StoredProc,Available, AccessType,isHidden)
		        VALUES('17289E06-4892-453D-978E-448434B42098', 'LMS Available Slots', 'LMS Available Slots',
'DataMapperTools_AvailableSlots',   '1', 1,1);";
                SchemaInitDAL.check_insert_row_exist("App_DataMapperTools", "StoredProc", "DataMapperTools_AvailableSlots", insertAppDataMapperTools);

                var insertAppDataMapperUpdateShift = @"
                INSERT INTO App_DataMapperTools (Guid, Name, Description, StoredProc,Available, AccessType,isHidden)
		        VALUES('F250416B-A12A-4E4B-AF6A-D13F3D1AE481', 'LMS Mark Shift Dirty', 'LMS Mark Shifts Dirty',
'DataMapperTools_LMSShiftsupdate',   '1', 1,1);";
                SchemaInitDAL.check_insert_row_exist("App_DataMapperTools", "StoredProc", "DataMapperTools_LMSShiftsupdate", insertAppDataMapperUpdateShift);

            }
            // The procedures are created even when App_DataMapperTools is absent and nothing has
            // been registered above.
            bool exists_1 = SchemaInitDAL.check_sub_procedure_exist("DataMapperTools_LMSShifts");

            // The payload's top level carries key, action and userId, and its data object carries
            // requesterId, startDateTime and endDateTime. Only the action 'read', in any letter
            // case, does any work. It returns a one-row section header, then a parent-field list
            // containing requesterId, then the data rows.
            if (!exists_1)
            {
                // For each of the provider's shifts that starts in the range at a location with
                // isradonduty = 1, the data gives the hours and a recommendation. The
                // recommendation is -1 for a Saturday or Sunday start. Otherwise it is 3 when an
                // overlapping slot has availableslots <= 0 and the week's average spare capacity
                // is negative, 2 when only one of those holds, and 1 when neither does. A 'total'
                // row adds up the hours of all the provider's shifts in the range, with no
                // location filter.
                string p4 = @"CREATE PROCEDURE [dbo].[DataMapperTools_LMSShifts] 
	                @payLoad nvarchar(MAX)
                AS
                BEGIN
	                create table #tmp_proc(_key int,[Action] nvarchar(1024),[UserId] int,requesterId varchar(1024),startDateTime varchar(1024),endDateTime varchar(1024))
	                INSERT #tmp_proc (_key, [Action],[UserId],requesterId, startDateTime, endDateTime) 
					SELECT * FROM OpenJson(@payLoad)
                WITH (_key VARCHAR(100) '$.key',
                [Action] nvarchar(1024) '$.action',
				[UserId] nvarchar(1024) '$.userId',
                requesterId varchar(100) '$.data.requesterId',
                startDateTime varchar(1024) '$.data.startDateTime',
                endDateTime varchar(1024) '$.data.endDateTime'
               
                ) As jsonValues


				Declare @action as varchar(48)
				Declare @userId as varchar(48)
                
                Declare @requesterId as varchar(48)
                Declare @startDateTime as varchar(1024)
                Declare @endDateTime as varchar(1024)
				
                Declare @Error as varchar(1024)



                select @action=tp.[Action],@userId=tp.UserId, @requesterId=tp.requesterId, @startDateTime=tp.startDateTime,@endDateTime=tp.endDateTime from #tmp_proc tp

                if LOWER(@action) = 'read'
                begin
					select 'AttributeList,ParentFields,Data'
					declare @parentField table([Column] varchar(48))
               
					insert into @parentField values('requesterId')
					select * from @parentField


					--select @startDateTime as tpstart,@endDateTime;
					declare @providerId int = @requesterid;
					--set @providerId= (select KeyValue from UserAttributes where metadataid=2076 and UserId=4336);
					
	
					select shiftname,DutyStartDateTime,DutyEndDateTime,hrs,recommendation from(
					--select @userId as UserId,@requesterId as [Provider],@startDateTime as ShiftStart,@endDateTime as ShiftEnd
						select 1 as tt, shiftname, DutyStartDateTime, DutyEndDateTime,datediff(MINUTE, DutyStartDateTime,DutyEndDateTime)/60.0 as hrs, 
						case when datename(dw, DutyStartDateTime )  in ('Saturday','Sunday') then -1
							when (sum(case when availableslots <=0 then 1 else 0 end) >0 and avg(WeeklySpareCapacity) <0 ) then 3
							when sum(case when availableslots <=0 then 1 else 0 end) >0 or  avg(WeeklySpareCapacity) <0 then 2 else 1
						end  recommendation  
						--select pds.shiftdt, ProviderKey, shiftname, DutyStartDateTime,DutyEndDateTime,datediff(MINUTE, DutyStartDateTime,DutyEndDateTime)/60.0 ,nyear,nweekno
						from (
						select providerkey,dutystartdatekey, 1 as tt, location as shiftname, DutyStartDateTime, DutyEndDateTime,datediff(MINUTE, DutyStartDateTime,DutyEndDateTime)/60.0 as hrs,
							convert(int,CAST(DATEPART(hour, DutyStartDateTime) * 100 + DATEPART(MINUTE, DutyStartDateTime) 
							/ 30 * 30 AS varchar(20))) as starttimeslot,
							convert(int,CAST(DATEPART(hour, DutyEndDateTime) * 100 + DATEPART(MINUTE, DutyEndDateTime) 
							/ 30 * 30 AS varchar(20)) ) as endtimeslot,
							CONVERT(varchar(12), DutyStartDateTime, 101) shiftdt,location
						--select *
						from hl_va_data..providerdutyschedule) pds 
						join HL_VA_DATA.dbo.z_dim_staffdutyshift  zds on zds.ETLMatchValue = pds.Location and isradonduty =1
						join (select sa.slotname,sa.shiftdt, s.Starttime,s.endtime,availableslots from z_availableslots sa  
						 join z_dim_slots s on s.slotname = sa.slotname) slt on slt.shiftdt = pds.shiftdt and
						 ((pds.starttimeslot between convert(int,substring(slt.Starttime,1,CHARINDEX('-',slt.Starttime)-1))
						and convert(int,substring(slt.endtime,1,CHARINDEX('-',slt.endtime)-1))) or 
						 (pds.endtimeslot between convert(int,substring(slt.Starttime,1,CHARINDEX('-',slt.Starttime)-1))
						and convert(int,substring(slt.endtime,1,CHARINDEX('-',slt.endtime)-1))) or 
						(convert(int,substring(slt.Starttime,1,CHARINDEX('-',slt.Starttime)-1)) between pds.starttimeslot and pds.endtimeslot
						and convert(int,substring(slt.endtime,1,CHARINDEX('-',slt.endtime)-1)) between pds.starttimeslot and pds.endtimeslot))
						join z_availweekly10hrshifts ws on datepart(year,DutyStartDateTime) = nyear and datepart(week,DutyStartDateTime) = nweekno
						where ProviderKey = @providerId
										and DutyStartDateTime between CONVERT(datetime, @startDateTime) and CONVERT(datetime, @endDateTime)
						group by pds.shiftdt, ProviderKey, shiftname, DutyStartDateTime,DutyEndDateTime,datediff(MINUTE, DutyStartDateTime,DutyEndDateTime)/60.0 ,nyear,nweekno
					--order by DutyStartDateTime asc
					union
						select 2 as tt, 'total' as shiftname,  CONVERT(datetime, @startDateTime) as DutyStartDateTime , CONVERT(datetime, @endDateTime) as DutyEndDateTime,
						sum(datediff(MINUTE, DutyStartDateTime,DutyEndDateTime)/60.0) as hrs,null recommendation
						--select * 
						from hl_va_data..providerdutyschedule where ProviderKey = @providerId
						and DutyStartDateTime between CONVERT(datetime, @startDateTime) and CONVERT(datetime, @endDateTime)
					)  tmp
				return
                end


                END";

                // In p4 a time becomes a half-hour slot number as hour*100 + minute/30*30 in
                // integer arithmetic; for example, 14:45 gives 1400 + 30 = 1430. A slot matches
                // when the shift's start or end slot falls within the slot's bounds, or when the
                // slot lies wholly inside the shift. UNION drops duplicate rows, and no ORDER BY
                // is given, so row order is not fixed.
                BaseDAL.Execute(p4);
            }

            bool exists_2 = SchemaInitDAL.check_sub_procedure_exist("DataMapperTools_AvailableSlots");

            // DataMapperTools_AvailableSlots reads the same payload shape and also answers only
            // 'read'. It returns z_availableslots for the date range, pivoted to one row per
            // shiftdt and one column per slot name, plus the matching week's WeeklySpareCapacity.
            if (!exists_2)
            {

                // The pivot column list is built from the distinct slot names, each bracketed with
                // QUOTENAME and ordered by the number before the hyphen; for example, '1300-1330'
                // and '0700-0730' give [0700-0730],[1300-1330]. The dates are rewritten in style
                // 126 (ISO 8601) before they are embedded in the dynamic SQL. The result goes
                // through the global temp table ##returntable, which is dropped first if it
                // exists.
                string p3 = @"CREATE PROCEDURE [dbo].[DataMapperTools_AvailableSlots]
                    @payLoad nvarchar(MAX)
                AS
                BEGIN
	                create table #tmp_proc(_key int,[Action] nvarchar(1024),[UserId] int,requesterId varchar(1024),startDateTime varchar(1024),endDateTime varchar(1024))
	                INSERT #tmp_proc (_key, [Action],[UserId],requesterId, startDateTime, endDateTime) 
					SELECT * FROM OpenJson(@payLoad)
                WITH (_key VARCHAR(100) '$.key',
                [Action] nvarchar(1024) '$.action',
				[UserId] nvarchar(1024) '$.userId',
                requesterId varchar(100) '$.data.requesterId',
                startDateTime varchar(1024) '$.data.startDateTime',
                endDateTime varchar(1024) '$.data.endDateTime'
               
                ) As jsonValues


				Declare @action as varchar(48)
				Declare @userId as varchar(48)
                
                Declare @requesterId as varchar(48)
                Declare @startDateTime as varchar(1024)
                Declare @endDateTime as varchar(1024)
				
                Declare @Error as varchar(1024)



                select @action=tp.[Action],@userId=tp.UserId, @requesterId=tp.requesterId, @startDateTime=tp.startDateTime,@endDateTime=tp.endDateTime from #tmp_proc tp

                if LOWER(@action) = 'read'
                begin
				select 'AttributeList,ParentFields,Data'
					declare @parentField table([Column] varchar(48))
               
					insert into @parentField values('requesterId')
					select * from @parentField

					if col_length('tempdb..##returntable', 'shiftdt') is not null
					drop table ##returntable

					DECLARE @pivotslotname varchar(max)= '';

					select @pivotslotname = string_agg(
						QUOTENAME( slotname), ','
					) within group (order by convert(int,substring(slotname,1,CHARINDEX('-',slotname)-1))) 
					from (SELECT DISTINCT 
							   slotname
						FROM z_availableslots
					) s 

					print @pivotslotname

					set @startdatetime = convert(varchar(30), convert(datetime, @startdatetime), 126)
					set @enddatetime = convert(varchar(30), convert(datetime, @enddatetime), 126)

					exec ('select * into ##returntable from (select * from z_availableslots
						 pivot(avg(availableslots) for slotname in ('+@pivotslotname+') )as p ) y  
						 where convert(datetime, shiftdt) between convert(datetime, '''+ @startdatetime +''') and convert(datetime,'''+@enddatetime+''') order by shiftdt');
					
					select r.*,s.WeeklySpareCapacity as [weekly delta capacity] from ##returntable r
					join z_availweekly10hrshifts s on datepart(year,parse(shiftdt as date)) = nyear and datepart(week, parse(shiftdt as date)) = nweekno
					order by parse(shiftdt as date)

				return
                end
                END";
                // The final join parses shiftdt again to find the year and week, so each shiftdt
                // value must be text that PARSE can read as a date.
                BaseDAL.Execute(p3);
            }

            // The update procedure's payload also carries data.lmsaction. Its work runs only under
            // the 'read' action, like the other two procedures.
            bool exists_3 = SchemaInitDAL.check_sub_procedure_exist("DataMapperTools_LMSShiftsupdate");
            if (!exists_3)
            {
                // The update procedure adds a vacationhold column to providerdutyschedule when it
                // is missing. It then sets vacationhold on the provider's non-holiday shifts in
                // the range, to 1 when lmsaction is 1 and to 0 otherwise. Last, it reruns
                // lms_calculateAvailableSlots so the slot figures reflect the change.
                string p5 = @"CREATE PROCEDURE [dbo].[DataMapperTools_LMSShiftsupdate] 
	                @payLoad nvarchar(MAX)
                AS
                BEGIN
	                create table #tmp_proc(_key int,[Action] nvarchar(1024),[UserId] int,requesterId varchar(1024),startDateTime varchar(1024),endDateTime varchar(1024),lmsaction varchar(20))
	                INSERT #tmp_proc (_key, [Action],[UserId],requesterId, startDateTime, endDateTime,lmsaction) 
					SELECT * FROM OpenJson(@payLoad)
                WITH (_key VARCHAR(100) '$.key',
                [Action] nvarchar(1024) '$.action',
				[UserId] nvarchar(1024) '$.userId',
                requesterId varchar(100) '$.data.requesterId',
                startDateTime varchar(1024) '$.data.startDateTime',
                endDateTime varchar(1024) '$.data.endDateTime',
                lmsAction varchar(20) '$.data.lmsaction'
                ) As jsonValues


				Declare @action as varchar(48)
				Declare @userId as varchar(48)
                
                Declare @requesterId as varchar(48)
                Declare @startDateTime as varchar(1024)
                Declare @endDateTime as varchar(1024)
				
                Declare @Error as varchar(1024)
				Declare @lmsaction as varchar(20)



                select @action=tp.[Action],@userId=tp.UserId, @requesterId=tp.requesterId, @startDateTime=tp.startDateTime,@endDateTime=tp.endDateTime, @lmsaction = tp.lmsaction from #tmp_proc tp

                if LOWER(@action) = 'read'
                begin
					select 'AttributeList,ParentFields,Data'
					declare @parentField table([Column] varchar(48))
               
					insert into @parentField values('requesterId')
					select * from @parentField


					--select @startDateTime as tpstart,@endDateTime;
					declare @providerId int;
					set @providerId=  @requesterId;
					
					if COL_LENGTH('providerdutyschedule','vacationhold') is null 
					begin
					alter table providerdutyschedule add vacationhold bit default(0)
					end

					update pds
					set vacationhold = case when @lmsaction = 1 then 1 else 0 end
						from hl_va_data..providerdutyschedule pds 
						where ProviderKey = @providerId
										and DutyStartDateTime between CONVERT(datetime, @startDateTime) and CONVERT(datetime, @endDateTime) and holiday = 0

					exec HL_VA_DATA.[dbo].[lms_calculateAvailableSlots]					
				return
                end


                END
";


                BaseDAL.Execute(p5);
            }
        }
        /// <summary>
        /// Returns null when no request has this Id. Otherwise it attaches every comment row for
        /// the request, which can be an empty list, in no set order.
        /// </summary>
        public static DTO_LeaveApplication GetLeaveDetails(int requestId)
        {
            var query = "select * from LMS_Request where Id=@requestId;";
            Dictionary<string, dynamic> param = new Dictionary<string, dynamic>() { { "requestId", requestId } };
            var result = BaseDAL.Query<DTO_LeaveApplication>(query, param).FirstOrDefault();

            if (result != null)
            {
                query = "select * from LMS_RequestComments where  fk_RequestId=@requestId;";
                param = new Dictionary<string, dynamic>() { { "requestId", requestId } };
                result.Comments = BaseDAL.Query<DTO_LeaveComments>(query, param).ToList();

            }

            return result;

        }

        /// <summary>
        /// Reports a duplicate only when a request has the same UserId, exactly the same start and
        /// end times, and submitted status. A request that overlaps without matching, or one in
        /// another status, is not caught.
        /// </summary>
        public static bool CheckifLeaveExists(DTO_LeaveApplication request)
        {
            var query = "select * from LMS_Request where Userid=@Userid and ts_StartingDateTime= @ts_StartingDateTime\r\nand ts_EndingDateTime=@ts_EndingDateTime and   fk_RequestStatus=@fk_RequestStatus";


            // The status parameter is always submitted, whatever status the incoming request
            // carries.
            Dictionary<string, dynamic> param = new Dictionary<string, dynamic>() { { "Userid", request.UserId }, { "ts_StartingDateTime", request.ts_StartingDateTime }, { "ts_EndingDateTime", request.ts_EndingDateTime }, { "fk_RequestStatus", (int)LeaveRequestStatus.submitted } };
            var result = BaseDAL.Query<DTO_LeaveApplication>(query, param).FirstOrDefault();

            if (result != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Inserts one comment and returns the new identity value. The creation time comes from the
        /// server's local clock, so any timestamp already on the DTO is ignored.
        /// </summary>
        public static int CreateLeaveComment(DTO_LeaveComments comment)
        {
            var query = @" INSERT INTO [dbo].[LMS_RequestComments]
           ([fk_RequestId],[ts_CreationDateTime],[PostedById],[Comment],[UserId])
     VALUES  (@requestId, @ts_creationDateTime,@postedById,@Comment,@userId)
                         ";


            Dictionary<string, dynamic> param = new Dictionary<string, dynamic>() { { "requestId", comment.fk_RequestId }, { "ts_creationDateTime", DateTime.Now }, { "postedById", comment.PostedById }, { "Comment", comment.Comment }, { "userId", comment.UserId } };
            int newRecordCreatedId = BaseDAL.ExecuteAndReturnIdentity(query, param);
            return newRecordCreatedId;
        }

        /// <summary>
        /// Inserts the request, writes the new Id back into the same object and returns that
        /// object. Creation and modification times both come from DateTime.Now, read in two
        /// separate calls.
        /// </summary>
        public static DTO_LeaveApplication CreateLeaveRequest(DTO_LeaveApplication leaveApplication)
        {
            var query = @" INSERT INTO [dbo].[LMS_Request]
           ([RequesterId],[fk_VacationType],[fk_RequestStatus],[ts_StartingDateTime],[ts_EndingDateTime]
           ,[ts_CreationDateTime],[ts_ModificationDateTime],[ModifiedByUserId],[ApproverUserId],[UserId],[fk_dutyLocation])
     VALUES
           (@actualRequesterId,@vacationType ,@requestStatus,@startingDateTime,@endingDateTime 
		   ,@ts_creationDateTime,@ts_modificationDateTime,@modifiedByUserId,@approverUserId,@userId,@fk_dutyLocation)
                         ";

            Dictionary<string, dynamic> param = new Dictionary<string, dynamic>() { { "actualRequesterId", leaveApplication.RequesterId }, { "vacationType", leaveApplication.fk_VacationType }, { "requestStatus", leaveApplication.fk_RequestStatus }, { "startingDateTime", leaveApplication.ts_StartingDateTime }, { "endingDateTime", leaveApplication.ts_EndingDateTime }, { "ts_creationDateTime", DateTime.Now }, { "ts_modificationDateTime", DateTime.Now }, { "modifiedByUserId", leaveApplication.ModifiedByUserId }, { "approverUserId", leaveApplication.ApproverUserId }, { "userId", leaveApplication.UserId }, { "fk_dutyLocation", leaveApplication.fk_DutyLocation } };
            int newRecordCreatedId = BaseDAL.ExecuteAndReturnIdentity(query, param);
            leaveApplication.Id = newRecordCreatedId;

            // Only the first comment in the list is stored, and the rest are ignored. It is linked
            // to the new Id before insertion, and its own Id is filled in afterwards.
            if (leaveApplication.Comments != null)
            {
                var comment = leaveApplication.Comments.FirstOrDefault();
                if (comment != null)
                {
                    comment.fk_RequestId = newRecordCreatedId;
                    comment.Id = CreateLeaveComment(comment);
                }


            }

            return leaveApplication;
        }

        /// <summary>
        /// Uses an optimistic check. The row changes only if its stored ts_ModificationDateTime is
        /// earlier than lastReadByCurrentUser; if another save at time T2 comes after this user's
        /// read at T1, the condition fails and 0 rows change. UserId and fk_dutyLocation are never
        /// updated. ts_CreationDateTime is overwritten with the caller's value, so the caller must
        /// carry the original value through.
        /// </summary>
        public static int UpdateLeaveRequest(DTO_LeaveApplication leaveApplication)
        {
            var query = @" update LMS_Request set RequesterId=@actualRequesterId
                        ,fk_VacationType=@vacationType,fk_RequestStatus=@requestStatus,ts_StartingDateTime=@startingDateTime
                        ,ts_EndingDateTime=@endingDateTime,ts_CreationDateTime=@ts_creationDateTime,
                        ts_ModificationDateTime=@ts_modificationDateTime,ModifiedByUserId=@modifiedByUserId,
                        ApproverUserId=@approverUserId where Id=@requestId AND ts_ModificationDateTime < @lastReadByCurrentUser;
                         ";

            Dictionary<string, dynamic> param = new Dictionary<string, dynamic>() { { "actualRequesterId", leaveApplication.RequesterId }, { "vacationType", leaveApplication.fk_VacationType }, { "requestStatus", leaveApplication.fk_RequestStatus }, { "startingDateTime", leaveApplication.ts_StartingDateTime }, { "endingDateTime", leaveApplication.ts_EndingDateTime }, { "ts_creationDateTime", leaveApplication.ts_CreationDateTime }, { "ts_modificationDateTime", DateTime.Now }, { "modifiedByUserId", leaveApplication.ModifiedByUserId }, { "approverUserId", leaveApplication.ApproverUserId }, { "requestId", leaveApplication.Id }, { "lastReadByCurrentUser", leaveApplication.lastReadByCurrentUser } };
            int rowsAffected = BaseDAL.Execute(query, param, 0);

            // A comment is saved only when the update took effect. A stale or unknown Id returns 0
            // and adds no comment.
            if (rowsAffected > 0)
            {
                if (leaveApplication.Comments != null)
                {
                    var comment = leaveApplication.Comments.FirstOrDefault();
                    if (comment != null)
                    {
                        comment.fk_RequestId = leaveApplication.Id;
                        comment.Id = CreateLeaveComment(comment);
                    }


                }

            }
            return rowsAffected;
        }

        /// <summary>
        /// Returns the registered Id of DataMapperTools_LMSShifts, or 0 when no row has that Guid.
        /// </summary>
        public static int GetShiftStoredProc()
        {
            string query = "Select Id from App_DataMapperTools where Guid='F07EA203-D8DB-4F27-811C-B50294CD6154';";
            Dictionary<string, dynamic> param = new Dictionary<string, dynamic>() { };
            var result = BaseDAL.Query<int>(query, param).FirstOrDefault();
            return result;
        }

        /// <summary>
        /// Returns the registered Id of DataMapperTools_AvailableSlots, or 0 when that row is
        /// missing.
        /// </summary>
        public static int GetRecommendationsStoredProc()
        {
            string query = "Select Id from App_DataMapperTools where Guid='17289E06-4892-453D-978E-448434B42098';";
            Dictionary<string, dynamic> param = new Dictionary<string, dynamic>() { };
            var result = BaseDAL.Query<int>(query, param).FirstOrDefault();
            return result;
        }
        /// <summary>
        /// Returns the registered Id of DataMapperTools_LMSShiftsupdate, or 0 when that row is
        /// missing.
        /// </summary>
        public static int GetUpdateShiftStoredProc()
        {
            string query = "Select Id from App_DataMapperTools where Guid='F250416B-A12A-4E4B-AF6A-D13F3D1AE481';";
            Dictionary<string, dynamic> param = new Dictionary<string, dynamic>() { };
            var result = BaseDAL.Query<int>(query, param).FirstOrDefault();
            return result;
        }

        /// <summary>
        /// tableName and columnName are placed into the SQL text as they are, so they must be valid
        /// names in the database. Only providerkey is passed as a parameter. Returns the first
        /// matching row, or null when none matches.
        /// </summary>
        public static DTO_ProviderDetails GetProviderDetails(string tableName, string columnName, int providerkey)
        {
            string query = "select * from   " + tableName + " where " + columnName + "=@providerkey;";
            Dictionary<string, dynamic> param = new Dictionary<string, dynamic>() { { "providerkey", providerkey } };
            var result = BaseDAL.Query<DTO_ProviderDetails>(query, param).FirstOrDefault();
            return result;
        }

        /// <summary>
        /// Returns every row of the metadata's table with ROLE 'RAD' and Available = 1. The table
        /// name is taken from metadata.TableName, and the result list may be empty.
        /// </summary>
        public static List<DTO_ProviderDetails> GetAllProviders(DTO_MetaDataField metadata)
        {
            string query = "select *  from  " + metadata.TableName + " where ROLE = 'RAD' and Available=1;";
            Dictionary<string, dynamic> param = new Dictionary<string, dynamic>() { };
            var result = BaseDAL.Query<DTO_ProviderDetails>(query, param).ToList();
            return result;
        }
    }
}
