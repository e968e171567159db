/*
 * Stores report definitions in the VisualUnit table and its detail, code, dashboard and
 * performance tables, and runs and times those reports. Reads go through GetVisualUnitFromFlatDTO
 * into DTO_VisualUnit objects that are kept in the static vu_cache. Update and
 * UpdateDefaultViewerType change cached entries in place, and several delete methods drop them, so
 * later reads see the same state. RunVisualUnitWithParams hands each run to VisualUnit_QueryEngine
 * and puts a timing record on the static perf_queue, which a background thread drains about once a
 * minute through SaveVUPerf into the query and VU_Perf tables. Until Initialize runs, the deferred
 * report getter is not bound and queued timing records are not written. The remaining methods are
 * lookups and cleanup queries over reports, dashboards, app mappings and old performance data.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using Microsoft.Data.SqlClient;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using System.Linq;
using System.Security.Cryptography;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataLayer
{
    /// <summary>
    /// Most members are static and share vu_cache and perf_queue. The instance methods (Update, the
    /// user and dashboard lookups, the deletes and RunVisualUnitWithParams) need an object but
    /// touch the same static state, so two instances never hold separate caches.
    /// </summary>
    public class VisualUnitDAL : BaseDAL
    {
        /// <summary>
        /// Per-process cache keyed by report Id, shared by every instance. Entries come from
        /// database reads; Update and UpdateDefaultViewerType change a cached entry in place and
        /// cache nothing on a miss, so no entry lacks what a database read would fill.
        /// </summary>
        protected static ConcurrentDictionary<int, DTO_VisualUnit> vu_cache = new ConcurrentDictionary<int, DTO_VisualUnit>();
        /// <summary>
        /// Filled by RunVisualUnitWithParams once per run, whether it succeeds, fails or returns no
        /// data, and drained by PerfLogger_Thread. Because it is a concurrent queue, request
        /// threads and the logger thread can enqueue and dequeue without taking a lock.
        /// </summary>
        protected static ConcurrentQueue<DDTO_VUPerf> perf_queue = new ConcurrentQueue<DDTO_VUPerf>();
        /// <summary>
        /// The single background writer that Initialize starts; the null check there keeps a second
        /// Initialize call on the same thread from starting another one.
        /// </summary>
        private static Thread PerfLogger;
        /// <summary>
        /// Inserts one report row and ends with SELECT CAST(scope_identity() AS INT), so the
        /// statement returns the new Id as a single value, which Create reads through
        /// ExecuteAndReturnIdentity.
        /// </summary>
        private static readonly string Create_VU_sql = @"INSERT INTO VisualUnit (Name, Description, AppGuid, ViewerType, UserId, Deleted, Preview, RefreshInterval, PrivacyLock, AllowDrillThru,UpdatedByUserId,EnableAutoNavigation,DrillthruPageSize) 
						 VALUES (@Name, @Description, @AppGuid, @ViewerType, @UserId, @Deleted, @Preview, @RefreshInterval, @PrivacyLock, @AllowDrillThru, @UpdatedByUserId,@EnableAutoNavigation,@DrillthruPageSize); SELECT CAST(scope_identity() AS INT)";
        private static readonly string Create_VUDetail_M_F_sql = @"INSERT [dbo].[VisualUnitDetail] ([VisualUnitId], [MetaDataId], [AxisType], [MetaDataFilterId], [FilterValue], 
                                                 [FilterValueType], [FilterValueListId], [DisplayOrder], [AggregateFunction_], [MetaDataBinId], [RubricId], 
                                                [FilterDisplayText], [DrillThruSetId], [DefaultTargetId], [AxisSubType], [BusinessParameterId], [SingleValueReportId], [AggregateFunction], [MeasureSetId]) 
                                                VALUES (@vuID, @metadataId, N'M', 0, NULL, N'IGNORE', 0, 0, NULL, 0, 0, NULL, -1, 0, 0, 0, 0, N'Total', -1),    
                                                (@vuID, 76003, N'F', -1, N'[INCLUDE] [ANY] [Amended__Signed__Unknown__Unsigned]', N'IGNORE', 0, 0, NULL, 0, 0, N'Include any of [Amended; Signed; Unknown; Unsigned]', -1, 0, 0, 0, 0, N'None', -1)";





        private static readonly string Update_VU_sql = @"UPDATE VisualUnit SET 
						Name = @Name, 
						Description = @Description,
                        ViewerType = @ViewerType,
						LastUpdatedOn = @LastUpdatedOn, 
						RefreshInterval = @RefreshInterval,
                        PrivacyLock = @PrivacyLock,
                        AllowDrillThru = @AllowDrillThru,
                        UpdatedByUserId = @UpdatedByuserId,
                        EnableAutoNavigation=@EnabledAutoNavigation ,
                        DrillthruPageSize=@DrillthruPageSize,
                        AppGuid=@Appguid
						WHERE Id = @Id ";

        /// <summary>
        /// Writes the viewer type and every chart, table and chart-switch column for one report.
        /// UpdateDefaultViewerType turns each flag into a 'Y' or 'N' character before binding.
        /// </summary>
        private static readonly string UpdateDefaultViewerType_vu_sql = @"UPDATE VisualUnit SET 
						ViewerType = @ViewerType,
                        ChartSortOrder = @ChartSortOrder,
                        ShowChartAnimation = @ShowChartAnimation,
                        ShowChartDataLabel = @ShowChartDataLabel,
                        ShowPercentageTrend = @ShowPercentageTrend,
                        ShowChartZeroValue = @ShowChartZeroValue,
                        ShowChartSummation = @ShowChartSummation,
                        CategoryMetaDataId = @CategoryMetaDataId,
                        FilterMetaDataId = @FilterMetaDataId,
                        SeriesMetaDataId = @SeriesMetaDataId,
                        CategoryMetaDataBinId = @CategoryMetaDataBinId,
                        FilterMetaDataBinId = @FilterMetaDataBinId,
                        SeriesMetaDataBinId = @SeriesMetaDataBinId,
                        ShowGrandTotals = @ShowGrandTotals,
                        ShowTablePercentages = @ShowTablePercentages,
                        ShowTableZeroValues = @ShowTableZeroValues,
                        ShowRepeatedRows = @ShowRepeatedRows,
                        ShowSubTotals = @ShowSubTotals,
                        ShowStacked=@ShowStacked,
                        ShowNullOrEmpty=@ShowNullOrEmpty,
                        ShowGrandTotalCol=@ShowGrandTotalCol,
                        ShowGrandTotalRow=@ShowGrandTotalRow
						WHERE Id = @Id ";




        /// <summary>
        /// Finds users through their dashboards: report to DashBoardDetail rows, to those
        /// dashboards, to UserDashBoard rows. DISTINCT makes a user who has the report on three
        /// dashboards appear once.
        /// </summary>
        private static readonly string GetUsersUsingVisualUnit_sql = @"SELECT DISTINCT UserId FROM UserDashBoard
							WHERE DashBoardId IN 
								(SELECT DashBoardId FROM DashBoardDetail
								WHERE VisualUnitId = @VisualUnitId)";

        private static readonly string GetBriefAllVisualUnits_sql = @"SELECT Name as name, Id as id, ViewerType as viewerType, Description as description FROM VisualUnit vu
						WHERE (Deleted = 'N')  
						AND (Preview = 'N') 
                        AND (PrivacyLock < @privacylock OR ( UpdatedByUserId = @who) ) ";

        /// <summary>
        /// Returns one Id per DashBoardDetail row with no DISTINCT, so a dashboard that holds the
        /// report twice is listed twice.
        /// </summary>
        private static readonly string GetDashBoardsUsingVisualUnit_sql = @"SELECT DashBoardId FROM DashBoardDetail
							WHERE VisualUnitId = @VisualUnitId";


        /// <summary>
        /// The left join keeps reports that have no VisualUnitCode row, and CustomSQL is then null.
        /// When a report has several code rows, top 1 with order by vuc._key desc returns the one
        /// with the highest key. The sort order column comes back under the name
        /// ChartSortOrderConv, not ChartSortOrder. Deleted is selected but not filtered on, so
        /// soft-deleted reports are returned.
        /// </summary>
        private static readonly string GetVisualUnit_sql = @"SELECT top 1
                    Id,  
                    Name,
                    Description,
                    ViewerType, 
					UserId,
					Deleted, 
					Preview, 
					CreatedOn,
					LastUpdatedOn,
					RefreshInterval,
					PrivacyLock,
					UpdatedByUserId,
                    AppGUID,
                    AllowDrillThru,
                    ChartSortOrder as ChartSortOrderConv,
                    ShowChartAnimation,
                    ShowChartDataLabel,
                    ShowPercentageTrend,
                    ShowChartZeroValue,
                    ShowChartSummation,
                    CategoryMetaDataId,
                    FilterMetaDataId,
                    SeriesMetaDataId,
                    CategoryMetaDataBinId,
                    FilterMetaDataBinId,
                    SeriesMetaDataBinId,
                    ShowGrandTotals,
                    ShowRepeatedRows,
                    ShowSubTotals,
                    ShowTablePercentages,
                    ShowTableZeroValues,
                    vuc.CustomSQL, vuc.CustomDTSSQL,
                    EnableAutoNavigation,
                    ShowGrandTotalRow,
                    ShowGrandTotalCol,
                    ShowNullOrEmpty,
                    ShowStacked,
                    DrillthruPageSize
                FROM VisualUnit vu
                left join VisualUnitCode vuc on vuc.fk_vu = vu.Id
                WHERE Id = @Id order by vuc._key desc";

        /// <summary>
        /// Same columns and code-row choice as GetVisualUnit_sql, matched on Name. The only
        /// ordering is vuc._key, so when several reports share a name the query itself does not
        /// decide which report's row comes first.
        /// </summary>
        private static readonly string GetVisualUnit_sql_by_name = @"SELECT top 1
                    Id,  
                    Name,
                    Description,
                    ViewerType, 
					UserId,
					Deleted, 
					Preview, 
					CreatedOn,
					LastUpdatedOn,
					RefreshInterval,
					PrivacyLock,
					UpdatedByUserId,
                    AppGUID,
                    AllowDrillThru,
                    ChartSortOrder as ChartSortOrderConv,
                    ShowChartAnimation,
                    ShowChartDataLabel,
                    ShowPercentageTrend,
                    ShowChartZeroValue,
                    ShowChartSummation,
                    CategoryMetaDataId,
                    FilterMetaDataId,
                    SeriesMetaDataId,
                    CategoryMetaDataBinId,
                    FilterMetaDataBinId,
                    SeriesMetaDataBinId,
                    ShowGrandTotals,
                    ShowRepeatedRows,
                    ShowSubTotals,
                    ShowTablePercentages,
                    ShowTableZeroValues,
                    vuc.CustomSQL, vuc.CustomDTSSQL,
                    EnableAutoNavigation,
                    ShowGrandTotalRow,
                    ShowGrandTotalCol,
                    ShowNullOrEmpty,
                    ShowStacked,
                    DrillthruPageSize
                FROM VisualUnit vu
                left join VisualUnitCode vuc on vuc.fk_vu = vu.Id
                WHERE Name = @Name order by vuc._key desc";

        /// <summary>
        /// Same columns and code-row choice as GetVisualUnit_sql, matched on AppGuid, with the same
        /// ordering rule when several reports share a GUID.
        /// </summary>
        private static readonly string GetVisualUnit_sql_by_guid = @"SELECT top 1
                    Id,  
                    Name,
                    Description,
                    ViewerType, 
					UserId,
					Deleted, 
					Preview, 
					CreatedOn,
					LastUpdatedOn,
					RefreshInterval,
					PrivacyLock,
					UpdatedByUserId,
                    AppGUID,
                    AllowDrillThru,
                    ChartSortOrder as ChartSortOrderConv,
                    ShowChartAnimation,
                    ShowChartDataLabel,
                    ShowPercentageTrend,
                    ShowChartZeroValue,
                    ShowChartSummation,
                    CategoryMetaDataId,
                    FilterMetaDataId,
                    SeriesMetaDataId,
                    CategoryMetaDataBinId,
                    FilterMetaDataBinId,
                    SeriesMetaDataBinId,
                    ShowGrandTotals,
                    ShowRepeatedRows,
                    ShowSubTotals,
                    ShowTablePercentages,
                    ShowTableZeroValues,
                    vuc.CustomSQL, vuc.CustomDTSSQL,
                    EnableAutoNavigation,
                    ShowGrandTotalRow,
                    ShowGrandTotalCol,
                    ShowNullOrEmpty,
                    ShowStacked,
                    DrillthruPageSize
                FROM VisualUnit vu
                left join VisualUnitCode vuc on vuc.fk_vu = vu.Id
                WHERE AppGuid = @AppGUID order by vuc._key desc";




        /// <summary>
        /// Soft delete: the row and its details stay, and only the flag changes. GetDeletedReports
        /// later picks up such rows once LastUpdatedOn is more than 90 days old.
        /// </summary>
        private static readonly string DeleteVisualUnit_sql = @"UPDATE VisualUnit 
                        SET Deleted = 'Y' 
						WHERE Id = @Id";

        /// <summary>
        /// Removes one user's link to the report and leaves the report and other users' links
        /// alone.
        /// </summary>
        private static readonly string DeleteUserVisualUnit_sql = @"DELETE FROM UserVisualUnit WHERE VisualUnitId = @VisualUnitId and UserId= @UserId";

        private static readonly string DeleteVisualUnitPreview_VUDETAIL_sql = @"DELETE FROM VisualUnitDetail 
                    WHERE VisualUnitId IN (
						SELECT Id FROM VisualUnit 
						WHERE Preview = 'Y' 
						AND UserId = @UserId AND DATEADD(HOUR, -1, GETDATE()) > CreatedOn)";

        /// <summary>
        /// Same preview, owner and one-hour condition as the detail delete, applied to the report
        /// rows themselves.
        /// </summary>
        private static readonly string DeleteVisualUnitPreview_VU_sql = @"DELETE FROM VisualUnit 
                    WHERE Preview = 'Y' 
					AND UserId = @UserId AND DATEADD(HOUR, -1, GETDATE()) > CreatedOn";

        /// <summary>
        /// Startup hook for this layer: binds the deferred getter, prepares the schema, normalizes
        /// viewer types and starts the timing writer. The moreinfo and defaultDatabase arguments
        /// are not read in the body.
        /// </summary>
        public static void Initialize(string moreinfo, string defaultDatabase)
        {
            // Points DTO_UserVisualUnit's deferred getter at GetVisualUnit, so lookups made
            // through that delegate use this class's cache and query.
            DTO_UserVisualUnit.deferredbindingGetVisualUnit = GetVisualUnit;
            // The schema calls run before the UPDATE below, which reads VisualUnit and
            // VisualUnitDetail columns.
            SchemaInitDAL.Initialize_VisualUnitSchema();
            SchemaInitDAL.Initialize_VUPerformanceSchema();
            SchemaInitDAL.UpdateSchema_VisualUnit();
            // Sets viewer type 2 on every report that has no detail row on axis X, Y or D, except
            // reports whose viewer type is 999 or 11. It runs on each Initialize, so it is applied
            // again at every start.
            string sql = @" update vu set vu.viewertype = 2
                                                from VisualUnit vu where vu.Id not in 
                                                (select vud.VisualUnitId from VisualUnitDetail vud where vud.AxisType in ('X', 'Y', 'D') 
                                                ) AND vu.ViewerType != 999 AND vu.ViewerType != 11";
            Execute(sql, null,0);



            // IsBackground lets the process exit while the thread is still in its endless loop;
            // any records still queued at that point are not written.
            if (PerfLogger == null)
            {
                PerfLogger = new Thread(PerfLogger_Thread) { IsBackground = true };
                PerfLogger.Start();
            }
        }
        
        /// <summary>
        /// Maps one flat query row to the nested DTO and creates new TableSettings, ChartSettings
        /// and ChartSwitch objects every time. Read results therefore never have null settings,
        /// which UpdateDefaultViewerType requires when such an object is passed back.
        /// </summary>
        private static DTO_VisualUnit GetVisualUnitFromFlatDTO(DTO_FlatVisualUnit fvu)
        {
            DTO_VisualUnit dtoVisualUnit = new DTO_VisualUnit();
            dtoVisualUnit.VisualUnitId = fvu.Id;
            dtoVisualUnit.Name = fvu.Name;
            dtoVisualUnit.Description = fvu.Description;
            // Plain casts from int do not check the range, so a number with no matching enum
            // member becomes an undefined enum value rather than an error.
            dtoVisualUnit.ViewerType = (Helper.VisualUnitViewerType)fvu.ViewerType;
            dtoVisualUnit.Preview = fvu.Preview;
            dtoVisualUnit.RefreshInterval = fvu.RefreshInterval;
            dtoVisualUnit.PrivacyLock = (Helper.PrivacyLock)fvu.PrivacyLock;
            dtoVisualUnit.AllowDrillThru = fvu.AllowDrillThru;
            dtoVisualUnit.UserId = fvu.UserId;
            dtoVisualUnit.UpdatedByUserId = fvu.UpdatedByUserId.ConvertToInt32();
            dtoVisualUnit.CreatedOn = fvu.CreatedOn;
            dtoVisualUnit.LastUpdatedOn = fvu.LastUpdatedOn;
            dtoVisualUnit.AppGUID = fvu.AppGUID.ConvertToString();

            dtoVisualUnit.TableSettings = new DTO_TableSettings();
            dtoVisualUnit.TableSettings.ShowGrandTotals = fvu.ShowGrandTotals.ConvertToBool();
            dtoVisualUnit.TableSettings.ShowRepeatedRows = fvu.ShowRepeatedRows.ConvertToBool();
            dtoVisualUnit.TableSettings.ShowSubTotals = fvu.ShowSubTotals.ConvertToBool();
            dtoVisualUnit.TableSettings.ShowTablePercentages = fvu.ShowTablePercentages.ConvertToBool();
            dtoVisualUnit.TableSettings.ShowTableZeroValues = fvu.ShowTableZeroValues.ConvertToBool();
            dtoVisualUnit.TableSettings.ShowGrandTotalCol = fvu.ShowGrandTotalCol.ConvertToBool();
            dtoVisualUnit.TableSettings.ShowGrandTotalRow = fvu.ShowGrandTotalRow.ConvertToBool();
            dtoVisualUnit.TableSettings.ShowNullOrEmpty = fvu.ShowNullOrEmpty.ConvertToBool();

            dtoVisualUnit.ChartSettings = new DTO_ChartSettings();
            dtoVisualUnit.ChartSettings.ChartSortOrder = Helper.EnumParse<Helper.SortOrder>(fvu.ChartSortOrder);
            dtoVisualUnit.ChartSettings.ShowChartAnimation = fvu.ShowChartAnimation.ConvertToBool();
            dtoVisualUnit.ChartSettings.ShowChartDataLabel = fvu.ShowChartDataLabel.ConvertToBool();
            dtoVisualUnit.ChartSettings.showPercentageTrend = fvu.ShowPercentageTrend.ConvertToBool();
            dtoVisualUnit.ChartSettings.ShowChartZeroValue = fvu.ShowChartZeroValue.ConvertToBool();
            dtoVisualUnit.ChartSettings.ShowChartSummation = fvu.ShowChartSummation.ConvertToBool();
            dtoVisualUnit.ChartSettings.ShowStacked=fvu.ShowStacked.ConvertToBool();

            dtoVisualUnit.ChartSwitch = new DTO_ChartSwitch();
            dtoVisualUnit.ChartSwitch.CategoryMetaDataId = fvu.CategoryMetaDataId;
            dtoVisualUnit.ChartSwitch.FilterMetaDataId = fvu.FilterMetaDataId;
            dtoVisualUnit.ChartSwitch.SeriesMetaDataId = fvu.SeriesMetaDataId;
            dtoVisualUnit.ChartSwitch.CategoryMetaDataBinId = fvu.CategoryMetaDataBinId;
            dtoVisualUnit.ChartSwitch.FilterMetaDataBinId = fvu.FilterMetaDataBinId;
            dtoVisualUnit.ChartSwitch.SeriesMetaDataBinId = fvu.SeriesMetaDataBinId;

            // Custom SQL decides drill-through. With empty custom SQL both SQL fields become null
            // and AllowDrillThru keeps the stored value. With custom SQL present, AllowDrillThru
            // is overridden: "Y" when custom drill-through SQL exists and "N" when it is empty,
            // whatever the column held.
            dtoVisualUnit.CustomSQL = fvu.CustomSQL.ConvertToString();
            if (string.IsNullOrEmpty(dtoVisualUnit.CustomSQL))
            {
                dtoVisualUnit.CustomSQL = null;
                dtoVisualUnit.CustomDTSQL = null;
            }
            else
            {
                dtoVisualUnit.CustomDTSQL = fvu.CustomDTSSQL.ConvertToString();
                if(string.IsNullOrEmpty(dtoVisualUnit.CustomDTSQL))
                    dtoVisualUnit.AllowDrillThru = "N";
                else
                    dtoVisualUnit.AllowDrillThru = "Y";
            }

            dtoVisualUnit.IsEnabledAutoNavigation = fvu.EnableAutoNavigation;
            dtoVisualUnit.DrillthruPageSize = fvu.DrillthruPageSize;
            return dtoVisualUnit;
        }

        /// <summary>
        /// Endless loop: sleep one minute, then write every queued record through SaveVUPerf. If a
        /// save throws, that dequeued record is not written again, and the rest stay queued; after
        /// the error is logged the thread sleeps one minute in the catch and another at the top of
        /// the loop, so the next drain starts about two minutes later.
        /// </summary>
        private static void PerfLogger_Thread()
        {
            int sleepMins = 1;
            while(true)
            {
                try
                {
                    Thread.Sleep(sleepMins*60*1000);
                    DDTO_VUPerf vuperf = new DDTO_VUPerf();
                    // TryDequeue overwrites vuperf on each pass and returns false once the queue
                    // is empty; records enqueued during the drain are written in the same pass.
                    while(perf_queue.TryDequeue(out vuperf))
                    {
                        SaveVUPerf(vuperf);
                    }
                    sleepMins = 1;
                }
                catch (Exception Ex)
                {
                    // Reports the failure and keeps the thread alive; without this catch one
                    // failed save would end the thread and nothing after it would be written.
                    ErrorHandler.AppHandleError(Ex, "exception in Perf Processor Thread: ",  "");
                    Thread.Sleep(sleepMins*60*1000);
                }
            }
        }

        /// <summary>
        /// Deletes old visual unit performance data
        /// </summary>
        /// <param name="daystokeep">The days to keep. default 90</param>
        /// <returns>nothing </returns>
        public static void DeleteOldVUPErfData(int daystokeep = 90)
        {
            // The retention comes from the VUPerfDaysToKeep setting, default "90", negated so
            // DATEADD counts backwards: a setting of 30 gives -30, and rows whose ts_start is more
            // than 30 days old are removed.
            daystokeep = (-1)*Helper.ConvertToInt32( AppSettingDAL.AppSettingValue("VUPerfDaysToKeep", "90", false));
            // Both deletes run in one transaction. Timing rows go first, so the second delete can
            // find query rows that no timing row references any more. Several timing rows can
            // share one query row, so a query text is removed only after its last timing row is
            // gone.
            string cleanupSql = @"Begin Transaction
                            delete from vu_perf where ts_start < DateAdd(day, " + daystokeep.ToString() + @" , getdate())
                            delete from query where _key in (
	                            select q._key 
	                            from query q
	                            left join vu_perf vp on vp.fk_query = q._key
	                            where vp._key is null
                            )
                            Commit
                            ";
            BaseDAL.Execute(cleanupSql, null,0);
        }
        

        /// <summary>
        /// Creates the specified visual unit data transfer object.
        /// </summary>
        /// <param name="dtoVisualUnit">The visual unit data transfer object.</param>
        /// <param name="name">The name</param>
        /// <returns></returns>
        public static int Create(DTO_VisualUnit dtoVisualUnit, string name = null)
        {

            int id = -1;

            // A non-empty name argument replaces dtoVisualUnit.Name in the insert only. For
            // example, Create(dto, "Copy") stores "Copy" while dto.Name keeps its old value.
            Dictionary<string, object> sqlParams = new Dictionary<string, object>()
            {
                {"Name", name != null && name != "" ? name : dtoVisualUnit.Name},
                {"Description", dtoVisualUnit.Description},
                {"AppGuid", dtoVisualUnit.AppGUID},
                {"ViewerType", dtoVisualUnit.ViewerType},
                {"UserId", dtoVisualUnit.UserId},
                {"Deleted", dtoVisualUnit.Deleted},
                {"Preview", dtoVisualUnit.Preview},
                {"RefreshInterval", dtoVisualUnit.RefreshInterval},
                {"PrivacyLock", dtoVisualUnit.PrivacyLock},
                {"AllowDrillThru", dtoVisualUnit.AllowDrillThru},
                {"UpdatedByUserId", dtoVisualUnit.UpdatedByUserId},
                {"EnableAutoNavigation", dtoVisualUnit.IsEnabledAutoNavigation},
                {"DrillthruPageSize", dtoVisualUnit.DrillthruPageSize}
            };

            // The value read here is the Id returned by the trailing SELECT in Create_VU_sql.
            id = ExecuteAndReturnIdentity(Create_VU_sql, sqlParams);
            // Writes the new Id back into the caller's object, so the caller can use it for
            // follow-up calls such as CreateVUDetail.
            dtoVisualUnit.VisualUnitId = id;
            // Not cached here: the row gets its settings from the table's defaults, so the first
            // GetVisualUnit reads and caches it whole.

            return id;
        }

        /// <summary>
        /// Returns the highest display order on a dashboard, or 5 when the dashboard has no detail
        /// rows, because isnull replaces the null max. ExecuteAndReturnIdentity serves here as a
        /// reader of the single value the statement returns.
        /// </summary>
        public static int getmaxDisplayorder(int DashBoardId)
        {
            string strSQL = "select isnull(max(displayorder),5) from dashboarddetail where dashboardid = @DashBoardId";
            Dictionary<string, object> sqlParams;
            sqlParams = new Dictionary<string, object>() {
                        {"DashBoardId", DashBoardId}
                        };
            return ExecuteAndReturnIdentity(strSQL, sqlParams);
        }
        /// <summary>
        /// Adds the two detail rows of Create_VUDetail_M_F_sql to report vu. The cache is left
        /// alone; GetVisualUnit does not load detail rows.
        /// </summary>
        public static void CreateVUDetail(int vu, int metadataId)
        {
            Dictionary<string, object> sqlParams;
            sqlParams = new Dictionary<string, object>() {
                        {"vuID", vu},
                        {"metadataId", metadataId}
                        };
            // here is where we create the required visual unitdetail for the new visual unit;
            BaseDAL.Execute(Create_VUDetail_M_F_sql, sqlParams, 0);
        }


        /// <summary>
        /// Updates the specified visual unit data transfer object.
        /// </summary>
        /// <param name="dtoVisualUnit">The visual unit data transfer object.</param>
        /// <returns></returns>
        public int Update(DTO_VisualUnit dtoVisualUnit)
        {
            // The keys must match the parameter names in Update_VU_sql, including the spelling
            // "EnabledAutoNavigation" and "Appguid".
            Dictionary<string, object> sqlParams = new Dictionary<string, object>()
            {
                {"Name", dtoVisualUnit.Name},
                {"Description", dtoVisualUnit.Description},
                {"ViewerType", dtoVisualUnit.ViewerType},
                {"LastUpdatedOn", dtoVisualUnit.LastUpdatedOn},
                {"RefreshInterval", dtoVisualUnit.RefreshInterval},
                {"PrivacyLock", dtoVisualUnit.PrivacyLock},
                {"AllowDrillThru", dtoVisualUnit.AllowDrillThru},
                {"UpdatedByUserId", dtoVisualUnit.UpdatedByUserId},
                {"Id", dtoVisualUnit.VisualUnitId},
                {"EnabledAutoNavigation", dtoVisualUnit.IsEnabledAutoNavigation},
                {"DrillthruPageSize", dtoVisualUnit.DrillthruPageSize},
                {"Appguid", dtoVisualUnit.AppGUID}

            };
            // The count returned to the caller comes from this statement; the count from
            // UpdateDefaultViewerType below is not added to it.
            int count = Execute(Update_VU_sql, sqlParams,0);
            // update cache
            DTO_VisualUnit lean = null;
            // A cached entry is changed in place, so other holders of the same object see the new
            // values at once. On a miss nothing is cached; the next GetVisualUnit reads the row.
            if(vu_cache.TryGetValue(dtoVisualUnit.VisualUnitId, out lean))
            {
                lean.Name = dtoVisualUnit.Name;
                lean.Description = dtoVisualUnit.Description;
                lean.ViewerType = dtoVisualUnit.ViewerType;
                lean.LastUpdatedOn = dtoVisualUnit.LastUpdatedOn;
                lean.RefreshInterval = dtoVisualUnit.RefreshInterval;
                lean.PrivacyLock = dtoVisualUnit.PrivacyLock;
                lean.AllowDrillThru = dtoVisualUnit.AllowDrillThru;
                lean.UpdatedByUserId = dtoVisualUnit.UpdatedByUserId;
                lean.IsEnabledAutoNavigation = dtoVisualUnit.IsEnabledAutoNavigation;
                lean.DrillthruPageSize = dtoVisualUnit.DrillthruPageSize;
            }
            // Also writes the viewer type and display settings, so ChartSettings, TableSettings
            // and ChartSwitch must not be null.
            UpdateDefaultViewerType(dtoVisualUnit);

            return count;


        }

        /// <summary>
        /// Gets the reports with the specified business parameters
        /// </summary>
        /// <param name="id">The business parameter identifier.</param>
        /// <returns></returns>
        public static List<string> GetReportsWithBusinessParameter(int id)
        {
            // A report matches in one of three ways: a detail row with this BusinessParameterId;
            // an 'F' axis row with InputFilterType 1 whose FilterValue contains "{id}"; or a
            // target with TargetInputType 1 and TargetValue id. For id 12 the pattern is '%{12}%',
            // which matches "{12}" but not "{123}". distinct returns each report name once.
            string strSQL = @" select distinct(vu.Name) as Name
                            from visualunitdetail vud
                            join VisualUnit vu on vu.id=vud.visualunitid
                            where BusinessParameterId=@id or ( InputFilterType=1 and AxisType='F' 
                            and FilterValue  LIKE '%{' + @bpid+ '}%')
                            or (vu.Id in (select VisualUnitId from Target tv 
                            join UserVisualUnitTarget utv on tv.Id=utv.TargetId
                            where TargetInputType=1 AND TargetValue=@id))";

            Dictionary<string, object> sqlParams = new Dictionary<string, object>();
            sqlParams["id"] = id;
            // Passed as text, so the + in '%{' + @bpid + '}%' joins strings; with an int
            // parameter, SQL Server would try to add the operands as numbers instead.
            sqlParams["bpid"] = id.ToString();

            List<string> reports = new List<string>();
            reports = Query<string>(strSQL, sqlParams);
            return reports;
        }

        /// <summary>
        /// Updates the default viewer type and display settings of the specified visual unit.
        /// </summary>
        /// <param name="request">The visual unit data transfer object.</param>
        /// <returns></returns>
        public static int UpdateDefaultViewerType(DTO_VisualUnit request)
        {
            // Each flag becomes 'Y' only when it equals true; any other value is written as 'N'.
            // Only ViewerType is cast to int here, and ChartSortOrder is passed as the enum value
            // itself. ChartSettings, ChartSwitch and TableSettings are dereferenced, so none of
            // them may be null.
            Dictionary<string, object> sqlParams = new Dictionary<string, object>()
            {
                {"ViewerType", (int)request.ViewerType},
                {"Id", request.VisualUnitId},
                {"ShowChartDataLabel", request.ChartSettings.ShowChartDataLabel == true ? 'Y' : 'N'},
                {"ShowPercentageTrend", request.ChartSettings.showPercentageTrend== true ? 'Y' : 'N'},
                {"ShowChartZeroValue", request.ChartSettings.ShowChartZeroValue== true ? 'Y' : 'N'},
                {"ShowChartAnimation", request.ChartSettings.ShowChartAnimation== true ? 'Y' : 'N'},
                {"ShowChartSummation", request.ChartSettings.ShowChartSummation== true ? 'Y' : 'N'},
                {"ChartSortOrder",request.ChartSettings.ChartSortOrder},
                {"CategoryMetaDataId", request.ChartSwitch.CategoryMetaDataId},
                {"FilterMetaDataId", request.ChartSwitch.FilterMetaDataId},
                {"SeriesMetaDataId", request.ChartSwitch.SeriesMetaDataId},
                {"CategoryMetaDataBinId", request.ChartSwitch.CategoryMetaDataBinId},
                {"FilterMetaDataBinId", request.ChartSwitch.FilterMetaDataBinId},
                {"SeriesMetaDataBinId", request.ChartSwitch.SeriesMetaDataBinId},
                {"ShowGrandTotals", request.TableSettings.ShowGrandTotals== true ? 'Y' : 'N'},
                {"ShowRepeatedRows", request.TableSettings.ShowRepeatedRows== true ? 'Y' : 'N'},
                {"ShowSubTotals", request.TableSettings.ShowSubTotals== true ? 'Y' : 'N'},
                {"ShowTablePercentages", request.TableSettings.ShowTablePercentages== true ? 'Y' : 'N'},
                {"ShowTableZeroValues", request.TableSettings.ShowTableZeroValues== true ? 'Y' : 'N'},
                {"ShowStacked",request.ChartSettings.ShowStacked == true ? 'Y' : 'N'},
                {"ShowNullOrEmpty", request.TableSettings.ShowNullOrEmpty == true ? 'Y' : 'N'},
                {"ShowGrandTotalCol", request.TableSettings.ShowGrandTotalCol == true ? 'Y' : 'N'},
                {"ShowGrandTotalRow", request.TableSettings.ShowGrandTotalRow == true ? 'Y' : 'N'},
            };

            int count = Execute(UpdateDefaultViewerType_vu_sql, sqlParams, 0);
            // update cache
            DTO_VisualUnit lean = null;
            // Only the viewer type and settings are refreshed. On a cache miss nothing is cached;
            // the next GetVisualUnit reads the row.
            if(vu_cache.TryGetValue(request.VisualUnitId, out lean))
            {
                // The cached entry receives the request's settings objects as they are, and the
                // other cached fields keep their values.
                lean.ViewerType = request.ViewerType;
                lean.TableSettings = request.TableSettings;
                lean.ChartSettings = request.ChartSettings;
                lean.ChartSwitch = request.ChartSwitch;
            }

            return count;


        }

        /// <summary>
        /// Dropping an entry makes the next GetVisualUnit read the row again; an Id that is not
        /// cached is simply ignored.
        /// </summary>
        public static void DeCacheVisualUnit(int visualUnitId)
        {
            if (vu_cache != null)
            {
                DTO_VisualUnit x = null;
                vu_cache.TryRemove(visualUnitId, out x);
            }
        }
        /// <summary>
        /// Get a visual unit by ID
        /// </summary>
        /// <param name="visualUnitId">The visual unit identifier.</param>
        /// <returns></returns>
        public static DTO_VisualUnit GetVisualUnit(int visualUnitId, bool ignoreVuCache = false)
        {
            // Cache-first lookup. The returned object is the cached instance, so callers share it,
            // and Update and UpdateDefaultViewerType changes show up in it.
            DTO_VisualUnit dtoVisualUnit = null;

            // With ignoreVuCache true the lookup is skipped and the row is always read, but TryAdd
            // below leaves an existing entry in place. The caller then gets the fresh object while
            // the cache keeps the one it already had.
            if (ignoreVuCache == false)
            {
                if (vu_cache.TryGetValue(visualUnitId, out dtoVisualUnit))
                {
                    return dtoVisualUnit;
                }

            }
            Dictionary<string, object> sqlParams = new Dictionary<string, object>();
            sqlParams["Id"] = visualUnitId;
            DTO_FlatVisualUnit fvu = new DTO_FlatVisualUnit();
            // FirstOrDefault yields null when no row has this Id; the method then returns null and
            // nothing is cached.
            fvu = Query<DTO_FlatVisualUnit>(GetVisualUnit_sql, sqlParams).FirstOrDefault();

            if (fvu != null)
            {
                dtoVisualUnit = GetVisualUnitFromFlatDTO(fvu);
            }
            if (dtoVisualUnit != null)
                vu_cache.TryAdd(dtoVisualUnit.VisualUnitId, dtoVisualUnit);

            return dtoVisualUnit;
        }


        /// <summary>
        /// Get a visual unit by Name
        /// </summary>
        /// <param name="visualUnitName">The visual unit Name.</param>
        /// <returns></returns>
        public static DTO_VisualUnit GetVisualUnitByName(string visualUnitName)
        {
            // Always queries the database, with no cache lookup, but still caches the result under
            // its Id, where TryAdd keeps any entry that is already there.
            DTO_VisualUnit dtoVisualUnit = null;

            Dictionary<string, object> sqlParams = new Dictionary<string, object>();
            sqlParams["Name"] = visualUnitName;
            DTO_FlatVisualUnit fvu = new DTO_FlatVisualUnit();
            fvu = Query<DTO_FlatVisualUnit>(GetVisualUnit_sql_by_name, sqlParams).FirstOrDefault();

            if (fvu != null)
            {
                dtoVisualUnit = GetVisualUnitFromFlatDTO(fvu);
            }
            if (dtoVisualUnit != null)
                vu_cache.TryAdd(dtoVisualUnit.VisualUnitId, dtoVisualUnit);

            return dtoVisualUnit;
        }


        /// <summary>
        /// Get a visual unit by guid
        /// </summary>
        /// <param name="guid">The visual unit guid.</param>
        /// <returns></returns>
        public static DTO_VisualUnit GetVisualUnitByGuid(string guid)
        {
            // Same pattern as GetVisualUnitByName, matched on AppGuid: the read always goes to the
            // database and the result is added to the cache only when that Id has no entry yet.
            DTO_VisualUnit dtoVisualUnit = null;

            Dictionary<string, object> sqlParams = new Dictionary<string, object>();
            sqlParams["AppGUID"] = guid;
            DTO_FlatVisualUnit fvu = new DTO_FlatVisualUnit();
            fvu = Query<DTO_FlatVisualUnit>(GetVisualUnit_sql_by_guid, sqlParams).FirstOrDefault();

            if (fvu != null)
            {
                dtoVisualUnit = GetVisualUnitFromFlatDTO(fvu);
            }
            if (dtoVisualUnit != null)
                vu_cache.TryAdd(dtoVisualUnit.VisualUnitId, dtoVisualUnit);

            return dtoVisualUnit;
        }


        /// <summary>
        /// Gets All visual units
        /// </summary>
        /// <returns></returns>
        private static List<DTO_BriefVisualUnitInfo> GetAllVisualUnits(PrivacyLock privacylock, VisualUnitViewerType viewertype, string searchstring, int who = 0)
        {
            // Builds the filter text by appending to the base query; each piece relies on the
            // trailing space of the one before it.
            string strSQL = GetBriefAllVisualUnits_sql;
            // PowerBI works as "no viewer filter": the viewer-type clause is left out and reports
            // of every type are returned. The @viewerType parameter is still supplied either way.
            if (viewertype != VisualUnitViewerType.PowerBI)
                strSQL += " and viewerType = @viewerType ";

            // The search text is used as given here, without FormatSearchStringForSQL, so '%' and
            // '[' typed by the caller act as pattern characters. A null search becomes "", and the
            // pattern '%%' then matches every non-null Name or Description.
            strSQL +=  "AND(vu.Name LIKE '%' + @searchstring + '%' ESCAPE'[' OR vu.Description LIKE '%' + @searchstring + '%' ESCAPE'[')   ";

            strSQL += " order by Name ";

            Dictionary<string, object> sqlParams = new Dictionary<string, object>()
            {
                {"privacylock", (int)privacylock},
                {"viewerType", (int)viewertype},
                {"who", who},
                {"searchstring", searchstring ?? ""}
            };

            List<DTO_BriefVisualUnitInfo> briefvisualunitList = Query<DTO_BriefVisualUnitInfo>(strSQL, sqlParams);
            return briefvisualunitList;
        }



        /// <summary>
        /// Gets All filtered visual units
        /// </summary>
        /// <returns></returns>
        public static List<DTO_FilteredVUList> GetFilteredVisualUnits(PrivacyLock privacylock, string searchstring, DTO_User user)
        {
            // Escapes the search text so '[' and '%' typed by the user match literally under
            // ESCAPE '['. A null searchstring throws from Trim inside FormatSearchStringForSQL.
            searchstring = FormatSearchStringForSQL(searchstring);


            // Same visibility rules as GetBriefAllVisualUnits_sql, but it returns every VisualUnit
            // column for the DTO_FilteredVUList mapping.
            string strSQL = @"SELECT vu.* FROM VisualUnit vu
						WHERE (Deleted = 'N')  
						AND (Preview = 'N') 
                        AND ((PrivacyLock < @privacylock) OR ( UpdatedByUserId = @userId))
                        AND (vu.Name LIKE '%' + @searchstring + '%' ESCAPE'[' OR vu.Description LIKE '%' + @searchstring + '%' ESCAPE'[')  ORDER BY Name ";
            Dictionary<string, object> sqlParams = new Dictionary<string, object>();
            sqlParams["privacylock"] = privacylock;
            sqlParams["userId"] = user.Id;
            sqlParams["searchstring"] = searchstring;


            var list = new List<DTO_FilteredVUList>();
            list = Query<DTO_FilteredVUList>(strSQL, sqlParams);

            return list;
        }

        /// <summary>
        /// Trims the text and prepares it for LIKE ... ESCAPE '['. '[' is doubled before '%' is
        /// prefixed; in the reverse order the '[' added before '%' would be doubled too. Example: "
        /// a[b% " becomes "a[b%", then "a[[b%", then "a[[b[%".
        /// </summary>
        private static string FormatSearchStringForSQL(string searchstring)
        {
            searchstring = searchstring.Trim();

            if (searchstring.Contains('['))
                searchstring = searchstring.Replace("[", "[[");

            if (searchstring.Contains('%'))
                searchstring = searchstring.Replace("%", "[%");

            return searchstring;
        }








        /// <summary>
        /// Gets the visual unit list.
        /// </summary>
        /// <returns></returns>
        public static IEnumerable<DTO_BriefVisualUnitInfo> GetBriefVisualUnitList(PrivacyLock privacylock, VisualUnitViewerType viewertype, string searchstring, DTO_User user)
        {
            // Thin wrapper that passes the user's Id as the "who" that may see its own locked
            // reports.
            return GetAllVisualUnits(privacylock, viewertype,searchstring, user.Id);
        }

        
        /// <summary>
        /// Gets visual unit brief info from data row.
        /// </summary>
        /// <param name="dr">The dr.</param>
        /// <returns></returns>
        protected static DTO_BriefVisualUnitInfo GetBriefVisualUnitFromDataRow(DataRow dr)
        {
            DTO_BriefVisualUnitInfo dtoBriefVisualUnit = new DTO_BriefVisualUnitInfo();
            dtoBriefVisualUnit.id = Helper.ConvertToInt32(Helper.GetDataRowFieldValue(dr, "Id"));
            dtoBriefVisualUnit.name = Helper.ConvertToString(Helper.GetDataRowFieldValue(dr, "Name"));
            dtoBriefVisualUnit.description = Helper.ConvertToString(Helper.GetDataRowFieldValue(dr, "Description"));
            Helper.VisualUnitViewerType viewerType = (Helper
                .VisualUnitViewerType)Helper.ConvertToInt32(Helper.GetDataRowFieldValue(dr, "ViewerType"));
            if(viewerType == VisualUnitViewerType.DbTableSummary)
                dtoBriefVisualUnit.isSummary = true;
            
            dtoBriefVisualUnit.viewerType = (int)viewerType;
            dtoBriefVisualUnit.privacyLock = Helper.ConvertToInt32(Helper.GetDataRowFieldValue(dr, "PrivacyLock"));
            dtoBriefVisualUnit.userId = Helper.ConvertToInt32(Helper.GetDataRowFieldValue(dr, "UserId"));
            dtoBriefVisualUnit.updatedByUserId = Helper.ConvertToInt32(Helper.GetDataRowFieldValue(dr, "UpdatedByUserId"));
            dtoBriefVisualUnit.createdOn = Helper.ConvertToDateTime(Helper.GetDataRowFieldValue(dr, "CreatedOn"));
            dtoBriefVisualUnit.lastUpdatedOn = Helper.ConvertToDateTime(Helper.GetDataRowFieldValue(dr, "LastUpdatedOn"));


            return dtoBriefVisualUnit;
        }

        /// <summary>
        /// Get Users using the visual unit
        /// </summary>
        /// <param name="visualUnitId">The visual unit identifier.</param>
        /// <returns></returns>
        public List<int> GetUsersUsingVisualUnit(int visualUnitId)
        {
            Dictionary<string, object> sqlParams = new Dictionary<string, object>();
            sqlParams["VisualUnitId"] = visualUnitId;



            // Returns one entry per user, because of the DISTINCT in GetUsersUsingVisualUnit_sql.
            List<int> users = Query<int>(GetUsersUsingVisualUnit_sql, sqlParams);
            return users;
        }

        /// <summary>
        /// List all DashBoards containing a particular visual unit
        /// </summary>
        /// <param name="visualUnitId">The visual unit identifier.</param>
        /// <returns></returns>

        public List<int> GetDashBoardsUsingVisualUnit(int visualUnitId)
        {
            Dictionary<string, object> sqlParams = new Dictionary<string, object>();
            sqlParams["VisualUnitId"] = visualUnitId;


            // The list can hold the same dashboard Id more than once; see
            // GetDashBoardsUsingVisualUnit_sql.
            List<int> dashboards = Query<int>(GetDashBoardsUsingVisualUnit_sql, sqlParams);
            return dashboards;

        }

        public int DeleteVisualUnit(int visualUnitId)
        {
            Dictionary<string, object> sqlParams = new Dictionary<string, object>();
            sqlParams["Id"] = visualUnitId;
            // The cache entry is dropped before the soft delete, so a later GetVisualUnit reads
            // the row again, now with Deleted = 'Y'.
            DeCacheVisualUnit(visualUnitId);
            return Execute(DeleteVisualUnit_sql, sqlParams,0);
        }

        /// <summary>
        /// Deletes the visual units in the list permanently.
        /// </summary>
        /// <param name="vuIDsToBeDeleted">The visual unit identifiers.</param>
        /// 

        public static void DeleteVisualUnitList(List<int> vuIDsToBeDeleted)
        {
            // A null or empty list returns at once; without this check the joined list would be
            // empty and "in ()" would fail in SQL.
            if (vuIDsToBeDeleted == null || vuIDsToBeDeleted.Count == 0)
                return;

            // The ids are ints, so the joined text holds only digits, minus signs and commas; for
            // example, [3, 7] becomes "3,7" and the statements read "in (3,7)".
            string csvList = String.Join(",", vuIDsToBeDeleted);

            // Permanent delete of the report and its details, perf rows and code rows, after the
            // reports are dropped from the cache. Each statement runs separately, with no
            // transaction across them.
            foreach (int vuId in vuIDsToBeDeleted)
                DeCacheVisualUnit(vuId);
            // Removes the report rows themselves, not a soft delete; each statement below commits
            // on its own, so a failure midway leaves the earlier deletes in place.
            string vuQuery = "Delete from VisualUnit where id in (" + csvList + ");";
            BaseDAL.Execute(vuQuery,null, 0);


            vuQuery = "Delete from VisualUnitDetail where Visualunitid in (" + csvList + ");";
            BaseDAL.Execute(vuQuery,null, 0);

            string vuPerfquery = "Delete from VU_Perf where fk_vuId in (" + csvList + ");";
            BaseDAL.Execute(vuPerfquery,null, 0);

            string vuCodeQuery = "Delete from visualUnitCode where fk_vu in (" + csvList + ");";
            BaseDAL.Execute(vuCodeQuery,null, 0);
            
        }

        public int DeleteUserVisualUnit(int visualUnitId, int userId)
        {
            Dictionary<string, object> sqlParams = new Dictionary<string, object>()
            {
                {"VisualUnitId", visualUnitId},
                {"UserId", userId}
            };
            // The whole report is dropped from the cache even though only one user's link is
            // removed; the next GetVisualUnit reloads it.
            DeCacheVisualUnit(visualUnitId);
            return Execute(DeleteUserVisualUnit_sql, sqlParams,0);
        }

        public int DeleteVisualUnitPreview(int userId)
        {
           Dictionary<string, object> sqlParams = new Dictionary<string, object>()
            {
                {"UserId", userId}
            };

            // Detail rows go first, because the detail statement finds its reports through the
            // VisualUnit rows the second statement deletes. The value returned is the report-row
            // count only.
            Execute(DeleteVisualUnitPreview_VUDETAIL_sql, sqlParams,0);
            
            return Execute(DeleteVisualUnitPreview_VU_sql, sqlParams,0);
        }



        public DDTO_RunVisualUnitResult RunVisualUnitWithParams(DTO_User userObject, DDTO_VisualUnit 
        ddtoVisualUnitDef , int dtMeasureId, 
            bool isDrillThru, int drillThruSetId = -1, string searchText = "", bool disableSort = false, 
            List<SearchColumnValues> InputSearchList = null, bool skipFetchRowCount = false, string sortColumns="")
        {
            // Runs the report through the query engine and records one timing entry on perf_queue
            // for every outcome, including failures. The entry is written later by
            // PerfLogger_Thread, not here.
            VisualUnit_QueryEngine vueng = new VisualUnit_QueryEngine();
            DDTO_VUPerf vuperf = new DDTO_VUPerf();
            // A null user is recorded as user -1.
            vuperf.UserId = userObject!=null?userObject.Id:-1;
            vuperf.VUId = ddtoVisualUnitDef.Id;
                
            
            DDTO_RunVisualUnitResult runvisualUnitResult = null;
            try
            {
                runvisualUnitResult = vueng.RunVU_Query(userObject, ddtoVisualUnitDef,  dtMeasureId, 
                isDrillThru, drillThruSetId,  searchText,  disableSort, InputSearchList,  skipFetchRowCount,sortColumns);
            }
            catch(Exception Ex)
            {
                // On failure the entry gets status 2, an end time of now and the query text the
                // engine stored in Ex.Data["querystring"], if any. It is queued before the
                // exception is rethrown, so failed runs are still logged.
                vuperf.ts_end = System.DateTime.Now;
                vuperf.status = 2;
                vuperf.QueryString = Ex.Data["querystring"]?.ToString();
                perf_queue.Enqueue(vuperf);

                throw Ex;
            }


            // A null result gets a zero duration and a fixed marker in place of the query text.
            // Its status is not set here, so it keeps the value DDTO_VUPerf starts with.
            if(runvisualUnitResult == null)
            {
                vuperf.dur_runtime = 0;
                vuperf.QueryString = "ERROR: VU Result NULL";

            }else if(runvisualUnitResult.VisualUnitData == null)
            {

                // A result without data gets status 3, start and end times of now and an empty
                // query text.
                vuperf.ts_end = System.DateTime.Now;
                vuperf.ts_start = System.DateTime.Now;
                vuperf.QueryString = "";
                vuperf.status = 3;
                
            }
            else
            {
                // Normal runs take their times, database duration and SQL text from the engine's
                // result.
                vuperf.ts_start = runvisualUnitResult.Ts_startime;
                vuperf.ts_end = runvisualUnitResult.Ts_endtime;
                vuperf.dur_runtime = runvisualUnitResult.DbTimeInMillisecs;
                vuperf.QueryString = runvisualUnitResult.SqlString;   
                
            }
            perf_queue.Enqueue(vuperf);
            return runvisualUnitResult;
        }

        /// <summary>
        /// Hashes the text as ASCII and returns the 16-byte MD5 as Base64, always 24 characters.
        /// ASCII encoding turns each non-ASCII character into '?', so texts that differ only in
        /// such characters get the same hash.
        /// </summary>
        private static string CreateMD5(string input)
        {
            // Use input string to calculate MD5 hash
            using (MD5 md5 = System.Security.Cryptography.MD5.Create())
            {
                byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(input);
                byte[] hashBytes = md5.ComputeHash(inputBytes);

                return Convert.ToBase64String(hashBytes);
            }
        }

        public static int SaveVUPerf(DDTO_VUPerf perf)
        {
            // perf.QueryString must not be null: Encoding.ASCII.GetBytes throws on a null string,
            // and inside PerfLogger_Thread that exception ends the current drain.
            string md5hash = CreateMD5(perf.QueryString);

            // Deduplicates query texts by hash. The first sighting inserts the text and OUTPUT
            // returns its new _key; later sightings select the existing _key. Either branch
            // returns one value for ExecuteAndReturnIdentity to read.
            string query0 = @"IF NOT EXISTS
                    (
					    SELECT _key
					    FROM query
					    WHERE query.md5hash = @md5hash
					)
					INSERT INTO query(querystring, md5hash)
					OUTPUT inserted._key
					VALUES(@querystring , @md5hash)

					ELSE
					SELECT _key
					FROM query
					WHERE query.md5hash = @md5hash";
            Dictionary<string, object> queryParams = new Dictionary<string, object>()
            {
                {"md5hash", md5hash },
                {"querystring", perf.QueryString }
            };
            int qkey = ExecuteAndReturnIdentity(query0, queryParams);

            // Each run becomes one VU_Perf row that points to the shared query row through
            // fk_query; DeleteOldVUPErfData relies on this link when it removes query rows that no
            // timing row uses.
            string query = @"Insert into VU_Perf ( fk_userId, fk_vuId, dur_runtime, fk_query, ts_start, ts_end, fk_Status, fk_AutoTestRun )
                                VALUES (@userid, @vuid, @time, @query, @ts_start, @ts_end, @status, @fk_AutoTestRun)";
            Dictionary<string, object> perfdata = new Dictionary<string, object>()
            {
                {"userid", perf.UserId },
                {"vuid", perf.VUId },
                {"time", perf.dur_runtime },
                {"query", qkey },
                {"ts_start", perf.ts_start },
                {"ts_end", perf.ts_end },
                {"status", perf.status},
                {"fk_AutoTestRun", perf.fk_AutoTestRun}
            };

            return Execute(query, perfdata,0);
        }

        /// <summary>
        /// Resolves an application type and name through AppGuidMap to one report Id and its
        /// DTSetId. Only the first row is used, with no ORDER BY to decide which, and (0, 0) comes
        /// back when nothing matches.
        /// </summary>
        public static Tuple<int,int> GetVisualUnitByApp(string app, string name)
        {
            int VUResult = 0;
            int DTSResult = 0;
            Dictionary<string, object> parameters = new Dictionary<string, object>()
            {
                {"app", app },
                {"name", name}
            };
            List<DTO_VisualUnitbyApp> vulist = new List<DTO_VisualUnitbyApp>();
            vulist = BaseDAL.Query<DTO_VisualUnitbyApp>(@"select vu.Id as Id, agm.DTSetId as DTSid
                            from VisualUnit vu
                            inner join AppGuidMap agm on agm.appGuid = vu.AppGUID
                            where agm.ApplicationType = @app and agm.name = @name", parameters );
            
            foreach(DTO_VisualUnitbyApp vu in vulist)
            {
                VUResult = vu.Id;
                DTSResult = vu.DTSid;
                break;
            }
            
            return Tuple.Create(VUResult, DTSResult);
        }


        public static List<int> GetDeletedReports()
        {


            Dictionary<string, object> parameters = new Dictionary<string, object>()
            {
                {"expireddate", System.DateTime.Now.AddDays(-90) }
            };

            // Soft-deleted reports last updated more than 90 days before now, by the application
            // clock, are returned unless any detail row names them as its SingleValueReportId. The
            // > 0 filter also keeps NULLs out of the NOT IN list; a single NULL there would make
            // NOT IN return no rows.
            List<int> vuids = BaseDAL.Query<int>(@"SELECT Id  FROM VisualUnit
  							where 
  							    VisualUnit.Deleted = 'Y'
  							    AND LastUpdatedOn < @expireddate
                                And Id not in (select SingleValueReportId from VisualUnitDetail
								where SingleValueReportId>0);
                               ", parameters);

            return vuids;
        }


        public static List<int> GetOrphanReports()
        {

            // Reports with no AppGuid (null or ''), no positive MyFav on the joined link, last
            // updated more than 90 days ago, on no dashboard and not used as a single-value
            // report. The left join gives one row per user link, hence DISTINCT; the MyFav test is
            // applied to each joined row.
            string vsqlstring = @"SELECT DISTINCT
                            vu.Id
                            FROM Visualunit vu
                   LEFT  JOIN UserVisualUnit ON vu.Id = UserVisualUnit.VisualUnitId
                    WHERE (AppGuid IS NULL OR AppGUID = '') AND ( MyFav IS NULL OR MyFav <= 0 )  and LastUpdatedOn < @expireddate 
                    AND vu.Id NOT IN
                    (
                        SELECT DISTINCT
                        VisualUnitId
                        FROM DashBoardDetail
                    )
                AND vu.Id not in (select SingleValueReportId from VisualUnitDetail
								where SingleValueReportId>0) ;";

            Dictionary<string, object> parameters = new Dictionary<string, object>()
            {
                {"expireddate", System.DateTime.Now.AddDays(-90) }
            };


            List<int> vuids = BaseDAL.Query<int>(vsqlstring, parameters);

            return vuids;
        }

        /// <summary>
        /// Like GetVisualUnitByApp, but it matches on FormSection and returns every matching report
        /// with its DTSetId, in the order the query returns them; an empty list means no match.
        /// </summary>
        public static List<Tuple<int, int>> GetVisualUnitByAppSection(string app, string section)
        {
            int VUResult = 0;
            int DTSResult = 0;
            Dictionary<string, object> parameters = new Dictionary<string, object>()
            {
                {"app", app },
                {"name", section}
            };
            List<DTO_VisualUnitbyApp> vulist = new List<DTO_VisualUnitbyApp>();
            vulist = BaseDAL.Query<DTO_VisualUnitbyApp>(@"select vu.Id as Id, agm.DTSetId as DTSid
                            from VisualUnit vu
                            inner join AppGuidMap agm on agm.appGuid = vu.AppGUID
                            --OR agm.SubSection_1_AppGuid = vu.AppGUID
                            where agm.ApplicationType = @app and agm.FormSection = @name", parameters );
            
            List<Tuple<int, int>> vuidlist = new List<Tuple<int, int>>();
            foreach(DTO_VisualUnitbyApp vu in vulist)
            {
                VUResult = vu.Id;
                DTSResult = vu.DTSid;
                vuidlist.Add(Tuple.Create(VUResult, DTSResult));
            }
            
            return vuidlist;
        }



        /// <summary>
        /// Returns the FieldName of the first PII-flagged metadata used on the report's X or Y
        /// axis, or string.Empty when there is none. Any exception also yields string.Empty, so
        /// callers cannot tell a failed query from a report without PII fields.
        /// </summary>
        public static string IsExistPIIMetadata(int visualUnitId)
        {
            try
            {
                string strSql = "select md.FieldName as MetadataName from visualunitdetail vud " +
                            "join MetaData md on vud.MetaDataId=md.FieldKey " +
                            "where  md.IsPii=1 and vud.VisualUnitId=" + visualUnitId.ToString() 
                            +" and vud.AxisType in ('X','Y');";

                List<string> metadataNames = BaseDAL.Query<string>(strSql, null);

                return metadataNames.Count() > 0 ? metadataNames[0] : string.Empty;
            }
            catch(Exception)
            {
                return string.Empty;
            }
        }

/// <summary>
/// Looks up a filter Id by its display text. FirstOrDefault on ints gives 0 when nothing matches,
/// and with several matches the first row returned wins.
/// </summary>
public static int GetFilterIdWithFilterValue(string filterValue)
{
string strSQL = @"SELECT [Id]
                              FROM [dbo].[vwMetadataFilter]
                              where DisplayText = @filterValue";
 Dictionary<string, object> parameters = new Dictionary<string, object>()
            {
                {"filterValue", filterValue }
            };
            int filterid = BaseDAL.Query<int>(strSQL, parameters).FirstOrDefault();


            return filterid;
}

/// <summary>
/// True when any non-deleted report has an 'M' axis detail row whose SingleValueReportId is this
/// report's Id, meaning another live report uses this one as its single-value source.
/// </summary>
public static bool IsVUExistAsSingleValueReport(int visualunitId)
{
    string strSQL = " select vu.Id from VisualUnit vu\r\n" +
                            " inner join VisualUnitDetail vud on vud.VisualUnitId = vu.Id\r\n" +
                            " where vu.Deleted = 'N' and vud.AxisType = 'M'\r\n" +
                            " and vud.SingleValueReportId = @checkthisvu ";

    Dictionary<string, object> parameters = new Dictionary<string, object>()
            {
                {"checkthisvu", visualunitId }
            };
    var reports = BaseDAL.Query<int>(strSQL, parameters).ToList();

    if(reports.Count>0)
        return true;
        else return false;

}



    }
}
