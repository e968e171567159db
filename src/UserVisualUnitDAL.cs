/*
 * Keeps each user's display state for visual units in the UserVisualUnit table, and per-user
 * rubric rows in UserVisualUnitDetail. Initialize prepares the schema: a one-time cleanup gated by
 * an app setting, then adding any missing table-option columns. The readers build SQL around a
 * dashboard id, then turn flat rows into nested DTOs through ExtractUserVisualUnitFromDataSet.
 * Writers that target one user's row call CheckAndInsertDefaultRow first, so the UPDATE that
 * follows has a row to change.
 */
using System;
using System.Collections.Generic;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using Newtonsoft.Json.Linq;



namespace ValtaTo.DataLayer
{
    /// <summary>
    /// Instance properties carry one user's edits into UpdateUserVisualUnit. Every other member is
    /// static and takes its ids as arguments.
    /// </summary>
    public class UserVisualUnitDAL : BaseDAL
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public int VisualUnitId { get; set; }
        /// <summary>
        /// Written to the ViewerType column on every UpdateUserVisualUnit call, in both per-user
        /// and all-users mode.
        /// </summary>
        public Helper.VisualUnitViewerType ViewerType { get; set; }
        /// <summary>
        /// Kept as the raw column text. Queries treat 'Y' as collapsed, and the Initialize cleanup
        /// keeps rows where it is 'Y'.
        /// </summary>
        public string Collapsed { get; set; }
        public DTO_ChartSwitch ChartSwitch { get; set; }
        /// <summary>
        /// Raw column text. The sharing queries treat 'Y', 'D', 'W' and 'M' as included. A null or
        /// empty value leaves the column unchanged on update.
        /// </summary>
        public string IncludeInEmail { get; set; }
        public DTO_ChartSettings ChartSettings { get; set; }
        public DTO_TableSettings TableSettings { get; set; }
        /// <summary>
        /// Only the value 1 has meaning here. UpdateUserVisualUnit sets the column to 1 when MyFav
        /// is 1, and otherwise leaves it alone.
        /// </summary>
        public int MyFav { get; set; }
        

        /// <summary>
        /// The -1 ids mark an unset instance. The three settings objects are created here so the
        /// null checks in UpdateUserVisualUnit reach their Apply flags. A fresh instance still
        /// writes IncludeInEmail 'N', because "N" is not empty.
        /// </summary>
        public UserVisualUnitDAL()
        {
            UserId = -1;
            VisualUnitId = -1;
            ViewerType = Helper.VisualUnitViewerType.Chart;
            Collapsed = "N";
            IncludeInEmail = "N";
            ChartSwitch = new DTO_ChartSwitch();
            ChartSettings = new DTO_ChartSettings();
            TableSettings = new DTO_TableSettings();
        }
        /// <summary>
        /// Used by AddToFavVisualUnit. It sets the flag on the row for one user and unit, and
        /// assumes that row already exists.
        /// </summary>
        private static string UpdateMyFavFlag_sql = @"UPDATE UserVisualUnit SET
                        MyFav = 1
                        WHERE VisualUnitId= @VisualUnitId AND UserId= @UserId";

        /// <summary>
        /// Brings the UserVisualUnit table to the layout the queries below expect. It runs the base
        /// schema step, then a one-time cleanup, then adds each missing option column.
        /// </summary>
        public static void Initialize()
        {
            // Called outside the try block, so a failure here reaches the caller instead of being
            // logged by the handler below.
            SchemaInitDAL.Initialize_UVUSchema();

            try
            {
                string AppSettingKey = "UserVisualUnitTableCleaned";

                // The cleanup runs only while the app setting does not convert to true. Once it
                // has run and the setting is stored, later calls skip it.
                if (!Helper.ConvertToBool(AppSettingDAL.AppSettingValue(AppSettingKey, "", false)))
                {
                    // Makes the override columns nullable first, so a NULL can stand for "no user
                    // override" and readers can fall back to the VisualUnit value.
                    BaseDAL.Execute(fixuvutablesql);
                    // Removes rows that carry none of the states worth keeping. For example, a row
                    // with Collapsed 'N', IncludeInEmail 'N' and MyFav NULL matches none of the
                    // three tests and is deleted.
                    string cleanupsql = @" delete from UserVisualUnit where Id not in (
                                                            select Id from UserVisualUnit
                                                            where(IncludeInEmail in ('Y', 'D', 'W', 'M') OR Collapsed = 'Y' Or MyFav = 1) ) ";

                    BaseDAL.Execute(cleanupsql);
                    // The setting is stored only after both statements succeed. If either throws,
                    // the catch below logs it, the key stays unset, and the next call runs the
                    // cleanup again.
                    AppSettingDAL.CheckAndUpdateAppSetting(AppSettingKey, "true");
                }



                // Each column is checked and added on its own, so a partly upgraded table gets
                // only the columns it lacks. The default is added as a separate constraint after
                // the nullable column, so existing rows keep NULL and only later inserts get the
                // default.
                if (!SchemaInitDAL.check_column_exist("UserVisualUnit", "ShowGrandTotalRow"))
                {
                    string createcolumnsql = @"ALTER TABLE [dbo].[UserVisualUnit] ADD [ShowGrandTotalRow] [char](1)
                                       ALTER TABLE [dbo].[UserVisualUnit] ADD  DEFAULT ('Y') FOR [ShowGrandTotalRow]";
                    BaseDAL.Execute(createcolumnsql);
                }

                if (!SchemaInitDAL.check_column_exist("UserVisualUnit", "ShowGrandTotalCol"))
                {
                    string createcolumnsql = @"ALTER TABLE [dbo].[UserVisualUnit] ADD [ShowGrandTotalCol] [char](1)
                                       ALTER TABLE [dbo].[UserVisualUnit] ADD  DEFAULT ('Y') FOR [ShowGrandTotalCol]
";
                    BaseDAL.Execute(createcolumnsql);
                }


                // Same pattern as the grand-total columns. New rows default to 'Y' here, while
                // ShowRepeatedRows and ShowSubTotals below default to 'N'.
                if (!SchemaInitDAL.check_column_exist("UserVisualUnit", "ShowNullOrEmpty"))
                {
                    string createcolumnsql = @"ALTER TABLE [dbo].[UserVisualUnit] ADD [ShowNullOrEmpty] [char](1)
                                       ALTER TABLE [dbo].[UserVisualUnit] ADD  DEFAULT ('Y') FOR [ShowNullOrEmpty]
";
                    BaseDAL.Execute(createcolumnsql);
                }

                if (!SchemaInitDAL.check_column_exist("UserVisualUnit", "ShowRepeatedRows"))
                {
                    string createcolumnsql = @"ALTER TABLE [dbo].[UserVisualUnit] ADD [ShowRepeatedRows] [char](1)
                                       ALTER TABLE [dbo].[UserVisualUnit] ADD  DEFAULT ('N') FOR [ShowRepeatedRows]
";
                    BaseDAL.Execute(createcolumnsql);
                }

                if (!SchemaInitDAL.check_column_exist("UserVisualUnit", "ShowSubTotals"))
                {
                    string createcolumnsql = @"ALTER TABLE [dbo].[UserVisualUnit] ADD [ShowSubTotals] [char](1)
                                       ALTER TABLE [dbo].[UserVisualUnit] ADD  DEFAULT ('N') FOR [ShowSubTotals]
";
                    BaseDAL.Execute(createcolumnsql);
                }
            }
            catch (Exception e)
            {
                // Failures anywhere in the try block are logged and not rethrown. Column checks
                // after the failing statement are skipped until the next call.
                ErrorHandler.AppHandleError(e, "Failure to Initialize column 'ShowGrandTotals' in table UserVisualUnit.", "");
            }
        }

        /// <summary>
        /// Drops NOT NULL from every per-user override column. GetUserVisualUnit relies on NULL
        /// here to pick the VisualUnit value through ISNULL.
        /// </summary>
        private static string fixuvutablesql = @"
                                        ALTER TABLE [UserVisualUnit] ALTER COLUMN  [ViewerType] [int] NULL;
                                        ALTER TABLE [UserVisualUnit] ALTER COLUMN  [Collapsed] [char](1) NULL;
                                        ALTER TABLE [UserVisualUnit] ALTER COLUMN [IncludeInEmail] [char](1) NULL;
                                        ALTER TABLE [UserVisualUnit] ALTER COLUMN [MyFav] [int] NULL;

                                        ALTER TABLE [UserVisualUnit] ALTER COLUMN  [CategoryMetaDataId] [int] NULL;
                                        ALTER TABLE [UserVisualUnit] ALTER COLUMN [SeriesMetaDataId] [int] NULL;
                                        ALTER TABLE [UserVisualUnit] ALTER COLUMN [FilterMetaDataId] [int] NULL;

                                        ALTER TABLE [UserVisualUnit] ALTER COLUMN [ShowChartSummation] [varchar](5) NULL;
                                        ALTER TABLE [UserVisualUnit] ALTER COLUMN [ChartSortOrder] [smallint] NULL;
                                        ALTER TABLE [UserVisualUnit] ALTER COLUMN [ShowChartAnimation] [char](1) NULL;
                                        ALTER TABLE [UserVisualUnit] ALTER COLUMN [ShowChartDataLabel] [char](1) NULL;
                                        ALTER TABLE [UserVisualUnit] ALTER COLUMN [ShowChartZeroValue] [char](1) NULL;
                                        ALTER TABLE [UserVisualUnit] ALTER COLUMN [ShowPercentageTrend] [char](1) NULL;
                
                                        ALTER TABLE [UserVisualUnit] ALTER COLUMN [ShowTableZeroValues] [char](1) NULL;
                                        ALTER TABLE [UserVisualUnit] ALTER COLUMN [ShowTablePercentages] [char](1) NULL;
                                        ALTER TABLE [UserVisualUnit] ALTER COLUMN [ShowGrandTotals] [char](1) NULL;
                                        ALTER TABLE [UserVisualUnit] ALTER COLUMN [ShowRepeatedRows] [char](1) NULL;
                                        ALTER TABLE [UserVisualUnit] ALTER COLUMN [ShowSubTotals] [char](1) NULL;
                            ";

        /// <summary>
        /// Returns only visual unit ids for one dashboard view. The inner join on UserVisualUnit
        /// keeps just the units that have a row for this user, and deleted units are excluded.
        /// </summary>
        public static List<int> GetBriefUVUIdList(int userId,
            int dashBoardId)
           {

            string selectStatement = @"  SELECT distinct UV.VisualUnitId as vuId
						     FROM VisualUnit V ";

            // -1 value is an Authoring Dashboard, -2 is "MyStuff" dashboard, -4 is "Shared with me"
            selectStatement += @"   inner join UserVisualUnit UV on UV.VisualUnitID = V.Id AND UV.UserId = @UserId ";


            // A real dashboard, or the authoring one, joins its detail rows before the WHERE. The
            // display order is selected too, since DISTINCT needs every ORDER BY column listed.
            if (dashBoardId != (int)DashBoards.MY_STUFF && dashBoardId != (int)DashBoards.SHARED_WITH_ME)
            {
                // This edits the select list after it was written, by matching the literal text
                // "as vuId". If that alias text changes, DisplayOrder silently disappears from the
                // list while the ORDER BY below still uses it.
                selectStatement = selectStatement.Replace("as vuId", "as vuId, DD.DisplayOrder");
                // Limits the join to the requested dashboard, so only units listed on that
                // dashboard's detail rows remain.
                selectStatement += " inner join DashBoardDetail DD on DD.VisualUnitId = V.Id AND DD.DashBoardId = @DashBoardId ";
            }

            selectStatement += @"   WHERE V.Deleted = 'N' ";

            // The cases here must match the if above: the two special ids get no DashBoardDetail
            // join, and every other id gets one and is ordered by DD.DisplayOrder.
            switch (dashBoardId)
            {
                case (int)DashBoards.MY_STUFF:
                    {
                        // The favourites view keeps only rows pinned with MyFav = 1. NULL and any
                        // other value are left out.
                        selectStatement += " AND (UV.MyFav = 1) ";
                        selectStatement += " ORDER BY UV.VisualUnitId desc ";
                        break;
                    }
                case (int)DashBoards.SHARED_WITH_ME:
                    {
                        // A unit counts as shared when its email flag is one of the four values,
                        // or when this user has a rubric detail row for it. The subquery's inner
                        // joins require matching Rubric, VisualUnit and Users rows, and the unit
                        // must not be deleted.
                        selectStatement += @" AND (UV.IncludeInEmail in ('Y', 'D', 'W', 'M') 
                                   OR V.Id in (SELECT uvd.VisualUnitId 
                                                FROM Rubric rd 
                                                JOIN UserVisualUnitDetail uvd ON uvd.RubricId = rd.Id 
                                                JOIN VisualUnit vu on vu.Id = uvd.VisualUnitId 
                                                JOIN Users u on u.Id = uvd.UserId 
                                                WHERE vu.Deleted = 'N' AND u.Id = @UserId)
                                    ) ";

                        selectStatement += " ORDER BY UV.VisualUnitId desc ";
                        break;
                    }
                case (int)DashBoards.MY_AUTHORED_DASHBOARD:
                // The authoring dashboard and any ordinary dashboard id share this branch. They
                // are sorted by their position on the dashboard, with the unit id breaking ties.
                default:
                    {
                        selectStatement += " ORDER BY DD.DisplayOrder, UV.VisualUnitId ";
                        break;
                    }
            }

            // Both parameters are always supplied. DashBoardId appears in the SQL only when the
            // DashBoardDetail join was added.
            Dictionary<string, object> parms = new Dictionary<string, object>() {
                                 {"UserId",userId},
                                  {"DashBoardId",dashBoardId }
                             };

            List<int> data = BaseDAL.Query<int>(selectStatement, parms);

            return data;
        }

        /// <summary>
        /// Returns full settings for each unit in a dashboard view. It reads the raw UserVisualUnit
        /// columns (UV.*) without the ISNULL fallback GetUserVisualUnit uses, so a NULL override
        /// reaches ExtractUserVisualUnitFromDataSet as NULL.
        /// </summary>
        public static List<DTO_UserVisualUnit> GetUserVisualUnitsInfo(int userId,
                                                                int dashBoardId)
        {
            bool isMyStuff = false;
            bool isShared = false;

            // V.Id is selected separately as vuId because, under the left join, the UV columns are
            // NULL for units this user never touched.
            string selectStatement = @"  SELECT V.Id as vuId,
            		                UV.*
                                    FROM VisualUnit V ";

            // -1 value is an Authoring Dashboard, -2 is "MyStuff" dashboard, -4 is "Shared with me"


            switch (dashBoardId)
            {
                case (int)DashBoards.MY_STUFF:
                    {
                        isMyStuff = true;
                        break;
                    }
                case (int)DashBoards.SHARED_WITH_ME:
                    {
                        isShared = true;
                        break;
                    }
                case (int)DashBoards.MY_AUTHORED_DASHBOARD:
                default:
                    {
                        // This join is added before the left join text. Its dashboard filter is
                        // applied later in the WHERE clause, not in the join condition.
                        selectStatement += " inner join DashBoardDetail DD on DD.VisualUnitId = V.Id ";
                        isMyStuff = false;
                        isShared = false;
                        break;
                    }
            }
            // The left join keeps dashboard units without a user row. For the favourites and
            // shared views, the UV conditions in the WHERE clause drop those rows anyway.
            selectStatement += @"   left join UserVisualUnit UV on UV.VisualUnitID = V.Id and UV.UserId = @UserId
                        WHERE V.Deleted = 'N'   ";
            if (isMyStuff)
            {
                selectStatement += " AND (UV.MyFav = 1)";
                selectStatement += " ORDER BY UV.VisualUnitId desc ";
            }
            else if (isShared)
            {
                // The same sharing rule as in GetBriefUVUIdList, written on one line.
                selectStatement += " AND (UV.IncludeInEmail in ('Y', 'D', 'W', 'M')  OR V.Id in    (SELECT uvd.VisualUnitId FROM Rubric rd JOIN UserVisualUnitDetail uvd ON uvd.RubricId = rd.Id JOIN VisualUnit vu on vu.Id = uvd.VisualUnitId JOIN Users u on u.Id = uvd.UserId WHERE vu.Deleted = 'N' AND u.Id = @UserId)) ";
                selectStatement += " ORDER BY UV.VisualUnitId desc ";
            }
            else
            {
                selectStatement += " AND DD.DashBoardId = @DashBoardId ";
                // Sorts by V.Id rather than UV.VisualUnitId, since UV columns can be NULL for
                // units without a user row.
                selectStatement += " ORDER BY DD.DisplayOrder, V.Id ";
            }

            Dictionary<string, object> parms = new Dictionary<string, object>() {
                                 {"UserId",userId},
                                  {"DashBoardId",dashBoardId }
                             };

            List<DTO_UserVisualUnit_Flat> data = BaseDAL.Query<DTO_UserVisualUnit_Flat>(selectStatement, parms);

            List<DTO_UserVisualUnit> uvuFactsList = new List<DTO_UserVisualUnit>();

            // One DTO per row, in query order. A row that fails to map still yields a partly
            // filled DTO, because the extractor catches its own errors.
            foreach (DTO_UserVisualUnit_Flat row in data)
            {
                DTO_UserVisualUnit uvuFacts = ExtractUserVisualUnitFromDataSet(row);
                uvuFactsList.Add(uvuFacts);
            }

            return uvuFactsList;
        }

        /// <summary>
        /// Merges one user's overrides with the unit's own settings, column by column: ISNULL takes
        /// the user value when present. The bin ids use -1 instead of NULL to mean "no override".
        /// If the user value is -1, or no user row exists (so the value is NULL and NULL != -1 is
        /// not true), the CASE falls to vu's bin id.
        /// </summary>
        public static DTO_UserVisualUnit GetUserVisualUnit(int userId,
                                                            int visualUnitId)
        {
            string selectStatement = @" SELECT vu.Id as vuId, 
uvu.UserId,
uvu.VisualUnitId,
ISNULL(uvu.ViewerType,vu.ViewerType) as ViewerType,
uvu.Collapsed,
uvu.IncludeInEmail,
uvu.MyFav,CategoryMetaDataBinId= (case when 
uvu.CategoryMetaDataBinId!=-1 then uvu.CategoryMetaDataBinId else vu.CategoryMetaDataBinId end),
ISNULL(uvu.CategoryMetaDataId,vu.CategoryMetaDataId) as CategoryMetaDataId ,
ISNULL(uvu.SeriesMetaDataId,vu.SeriesMetaDataId) as SeriesMetaDataId ,
ISNULL(uvu.FilterMetaDataId,vu.FilterMetaDataId) as FilterMetaDataId ,
FilterMetaDataBinId= (case when uvu.FilterMetaDataBinId!=-1 then uvu.FilterMetaDataBinId else vu.FilterMetaDataBinId end)  ,
SeriesMetaDataBinId= (case when uvu.SeriesMetaDataBinId!=-1 then uvu.SeriesMetaDataBinId else vu.SeriesMetaDataBinId end)  ,
ISNULL(uvu.ShowChartSummation,vu.ShowChartSummation) as ShowChartSummation ,
 ISNULL(uvu.ChartSortOrder,vu.ChartSortOrder) as ChartSortOrder ,
  ISNULL(uvu.ShowChartAnimation,vu.ShowChartAnimation) as ShowChartAnimation,
  ISNULL(uvu.ShowChartDataLabel,vu.ShowChartDataLabel) as ShowChartDataLabel ,
 ISNULL(uvu.ShowPercentageTrend,vu.ShowPercentageTrend) as ShowPercentageTrend ,
ISNULL(uvu.ShowChartZeroValue,vu.ShowChartZeroValue) as ShowChartZeroValue ,
 ISNULL(uvu.ShowGrandTotals,vu.ShowGrandTotals) as ShowGrandTotals ,
 ISNULL(uvu.ShowTablePercentages,vu.ShowTablePercentages) as ShowTablePercentages ,
 ISNULL(uvu.ShowTableZeroValues,vu.ShowTableZeroValues) as ShowTableZeroValues,
  ISNULL(uvu.ShowRepeatedRows,vu.ShowRepeatedRows) as ShowRepeatedRows ,
 ISNULL(uvu.ShowSubTotals,vu.ShowSubTotals) as ShowSubTotals ,
  ISNULL(uvu.ShowStacked,vu.ShowStacked) as ShowStacked,
 ISNULL(uvu.ShowNullOrEmpty,vu.ShowNullOrEmpty) as ShowNullOrEmpty,
 ISNULL(uvu.ShowGrandTotalCol,vu.ShowGrandTotalCol) as ShowGrandTotalCol,
 ISNULL(uvu.ShowGrandTotalRow,vu.ShowGrandTotalRow) as ShowGrandTotalRow
   FROM VisualUnit vu
left join UserVisualUnit uvu 
	on uvu.VisualUnitId = vu.Id  
							and uvu.UserId = @UserId 
                            WHERE vu.Id = @VisualUnitId";

            // The left join keeps the unit even when this user has no UserVisualUnit row. In that
            // case every ISNULL returns the VisualUnit value.
            Dictionary<string, object> parms = new Dictionary<string, object>() {
                                 {"UserId",userId},
                                 {"VisualUnitId", visualUnitId}
                             };

            List<DTO_UserVisualUnit_Flat> data = BaseDAL.Query<DTO_UserVisualUnit_Flat>(selectStatement, parms);

            // When no VisualUnit row has this id, the method returns a fresh DTO rather than null,
            // so its fields hold their defaults.
            if (data.Count > 0)
                return ExtractUserVisualUnitFromDataSet(data[0]);
            else
                return new DTO_UserVisualUnit();
        }

        /// <summary>
        /// Maps a flat query row into a DTO_UserVisualUnit with three nested groups. Each group is
        /// replaced only when its marker column holds a non-empty value. Otherwise the group keeps
        /// whatever DTO_UserVisualUnit's constructor set.
        /// </summary>
        protected static DTO_UserVisualUnit ExtractUserVisualUnitFromDataSet(DTO_UserVisualUnit_Flat userVUInfo)
        {
            DTO_UserVisualUnit uvuFacts = new DTO_UserVisualUnit();

            try
            {
                uvuFacts._internal_vuid = Helper.ConvertToInt32(userVUInfo.vuId);
                uvuFacts.IncludeInEmail = Helper.ConvertToString(userVUInfo.IncludeInEmail);
                uvuFacts.Collapsed = Helper.ConvertToBool(userVUInfo.Collapsed);
                // A NULL ViewerType, as UV.* can give for a unit without a user row, maps to
                // Chart.
                uvuFacts.ViewerType = Helper.EnumParse<Helper.VisualUnitViewerType>(userVUInfo.ViewerType ?? (int)Helper.VisualUnitViewerType.Chart);
                uvuFacts.MyFav = Helper.ConvertToInt32(userVUInfo.MyFav);

                string ShowTableZeroValues_flag = Helper.ConvertToString(userVUInfo.ShowTableZeroValues);
                // ShowTableZeroValues is the marker for the whole table group. If it is empty,
                // none of the other table flags on the row are read.
                if (ShowTableZeroValues_flag != "")
                {
                    DTO_TableSettings ddtoTableSettings = new DTO_TableSettings();
                    ddtoTableSettings.ShowTableZeroValues = Helper.ConvertToBool(userVUInfo.ShowTableZeroValues);
                    ddtoTableSettings.ShowTablePercentages = Helper.ConvertToBool(userVUInfo.ShowTablePercentages);
                    ddtoTableSettings.ShowGrandTotals = Helper.ConvertToBool(userVUInfo.ShowGrandTotals);
                    ddtoTableSettings.ShowGrandTotalRow = Helper.ConvertToBool(userVUInfo.ShowGrandTotalRow);
                    ddtoTableSettings.ShowGrandTotalCol = Helper.ConvertToBool(userVUInfo.ShowGrandTotalCol);
                    ddtoTableSettings.ShowNullOrEmpty = Helper.ConvertToBool(userVUInfo.ShowNullOrEmpty);
                    ddtoTableSettings.ShowRepeatedRows = Helper.ConvertToBool(userVUInfo.ShowRepeatedRows);
                    ddtoTableSettings.ShowSubTotals = Helper.ConvertToBool(userVUInfo.ShowSubTotals);

                    uvuFacts.TableSettings = ddtoTableSettings;
                }

                // CategoryMetaDataId is the marker for the chart switch group. All six ids and bin
                // ids are copied together.
                string CategoryMetaDataId_flag = Helper.ConvertToString(userVUInfo.CategoryMetaDataId);
                if (CategoryMetaDataId_flag != "")
                {
                    DTO_ChartSwitch ddtoChartSwitch = new DTO_ChartSwitch();
                    ddtoChartSwitch.CategoryMetaDataId = Helper.ConvertToInt32(userVUInfo.CategoryMetaDataId);
                    ddtoChartSwitch.CategoryMetaDataBinId = Helper.ConvertToInt32(userVUInfo.CategoryMetaDataBinId);
                    ddtoChartSwitch.SeriesMetaDataId = Helper.ConvertToInt32(userVUInfo.SeriesMetaDataId);
                    ddtoChartSwitch.SeriesMetaDataBinId = Helper.ConvertToInt32(userVUInfo.SeriesMetaDataBinId);
                    ddtoChartSwitch.FilterMetaDataId = Helper.ConvertToInt32(userVUInfo.FilterMetaDataId);
                    ddtoChartSwitch.FilterMetaDataBinId = Helper.ConvertToInt32(userVUInfo.FilterMetaDataBinId);

                    uvuFacts.ChartSwitch = ddtoChartSwitch;
                }

                // ShowChartSummation is the marker for the chart settings group. Unlike the table
                // flags, these flags compare exactly with "Y", so 'y', 'N', NULL or any other text
                // gives false.
                string ShowChartSummation_flag = Helper.ConvertToString(userVUInfo.ShowChartSummation);
                if (ShowChartSummation_flag != "")
                {
                    DTO_ChartSettings ddtoChartSettings = new DTO_ChartSettings();
                    ddtoChartSettings.ShowChartSummation = (userVUInfo.ShowChartSummation == "Y") ? true : false;
                    // The stored smallint is turned into the SortOrder enum through
                    // Helper.EnumParse.
                    ddtoChartSettings.ChartSortOrder = Helper.EnumParse<Helper.SortOrder>(userVUInfo.ChartSortOrder);
                    ddtoChartSettings.ShowChartAnimation = (userVUInfo.ShowChartAnimation == "Y") ? true : false;
                    ddtoChartSettings.ShowChartDataLabel = (userVUInfo.ShowChartDataLabel == "Y") ? true : false;
                    ddtoChartSettings.ShowChartZeroValue = (userVUInfo.ShowChartZeroValue == "Y") ? true : false;
                    ddtoChartSettings.showPercentageTrend = (userVUInfo.ShowPercentageTrend == "Y") ? true : false;
                    ddtoChartSettings.ShowStacked = (userVUInfo.ShowStacked == "Y") ? true : false;

                    uvuFacts.ChartSettings = ddtoChartSettings;
                }
            }
            catch (Exception e)
            {
                // Any exception is logged, and the partly built DTO is returned. Fields and groups
                // set before the failing line keep their values.
                ErrorHandler.AppHandleError(e, "Failure to extract info in table UserVisualUnit.", "");
            }
            return uvuFacts;
        }

        /// <summary>
        /// Per-user mode ensures the row exists, then writes only the groups whose Apply flags are
        /// set, plus IncludeInEmail and MyFav, for this user. All-users mode writes every group on
        /// all rows for the unit and sets most override columns to NULL. Readers then fall back to
        /// the VisualUnit values. It reads members of ChartSwitch, ChartSettings and TableSettings,
        /// so all three must be non-null in that mode.
        /// </summary>
        public int UpdateUserVisualUnit(bool updateAllUsers = false)
        {
            int rowsCount = -1;

            // All-users mode only changes rows that already exist, so no default row is inserted
            // for it.
            if (!updateAllUsers)
                CheckAndInsertDefaultRow(UserId, VisualUnitId);

            string updateURVUSql = @"UPDATE UserVisualUnit SET 
						ViewerType = @ViewerType ";
            // The three group conditions here are repeated in the parameter block below. The SET
            // text and the parameter keys must be kept in step, or a placeholder would have no
            // value.
            if (updateAllUsers ||
                ChartSwitch != null && ChartSwitch.ApplySwitchValues)
            {
                updateURVUSql += @", CategoryMetaDataId = @CategoryMetaDataId, 
						    CategoryMetaDataBinId = @CategoryMetaDataBinId, 
						    SeriesMetaDataId = @SeriesMetaDataId, 
						    SeriesMetaDataBinId = @SeriesMetaDataBinId, 
						    FilterMetaDataId = @FilterMetaDataId, 
						    FilterMetaDataBinId = @FilterMetaDataBinId ";
            }
            if (updateAllUsers ||
                ChartSettings != null && ChartSettings.ApplySettings)
            {
                updateURVUSql += @", ShowChartSummation = @ShowChartSummation,
                            
                            ChartSortOrder = @ChartSortOrder,
                            ShowChartAnimation = @ShowChartAnimation,
                            ShowChartDataLabel = @ShowChartDataLabel,
                            ShowChartZeroValue = @ShowChartZeroValue,
                            ShowStacked = @ShowStacked,
                            ShowPercentageTrend = @ShowPercentageTrend";
            }
            if (updateAllUsers ||
                TableSettings != null && TableSettings.ApplySettings)
            {
                updateURVUSql += @", ShowTableZeroValues = @ShowTableZeroValues,
                            ShowTablePercentages = @ShowTablePercentages,
                            ShowGrandTotals = @ShowGrandTotals,
                            ShowGrandTotalRow = @ShowGrandTotalRow,
                            ShowGrandTotalCol = @ShowGrandTotalCol,
                            ShowNullOrEmpty = @ShowNullOrEmpty,
                            ShowRepeatedRows = @ShowRepeatedRows,
                            ShowSubTotals = @ShowSubTotals";
            }
            // Null or empty IncludeInEmail leaves the stored value unchanged. All-users mode never
            // touches this column.
            if (!updateAllUsers && !String.IsNullOrEmpty(IncludeInEmail))
            {
                updateURVUSql += @", IncludeInEmail = @IncludeInEmail";
            }
            // MyFav can only be set to 1 here, never cleared. RemoveMyFavVUFromDashBoard is the
            // method that clears it.
            if (!updateAllUsers && MyFav==1)
            {
                updateURVUSql += @", MyFav = 1";
            }

            updateURVUSql += @" WHERE VisualUnitId = @VisualUnitId ";
            // Without this filter, the UPDATE changes the row of every user for the visual unit.
            if (!updateAllUsers)
                updateURVUSql += @" AND UserId = @UserId ";


            Dictionary<string, object> paramValues = new Dictionary<string, object>();
            paramValues.Add("ViewerType", ViewerType);
            paramValues.Add("UserId", UserId);
            paramValues.Add("VisualUnitId", VisualUnitId);

            if (updateAllUsers ||
                ChartSwitch != null && ChartSwitch.ApplySwitchValues)
            {
                // In all-users mode the metadata ids become NULL, but the bin ids take the
                // ChartSwitch values. For example, with CategoryMetaDataBinId -1,
                // GetUserVisualUnit then returns both vu.CategoryMetaDataId and vu's bin id
                // through ISNULL and the -1 CASE.
                paramValues.Add("CategoryMetaDataId", updateAllUsers ? DBNull.Value : (object)ChartSwitch.CategoryMetaDataId);
                paramValues.Add("CategoryMetaDataBinId", ChartSwitch.CategoryMetaDataBinId);
                paramValues.Add("SeriesMetaDataId", updateAllUsers ? DBNull.Value : (object)ChartSwitch.SeriesMetaDataId);
                paramValues.Add("SeriesMetaDataBinId", ChartSwitch.SeriesMetaDataBinId);
                paramValues.Add("FilterMetaDataId", updateAllUsers ? DBNull.Value : (object)ChartSwitch.FilterMetaDataId);
                paramValues.Add("FilterMetaDataBinId", ChartSwitch.FilterMetaDataBinId);
            }

            if (updateAllUsers ||
                ChartSettings != null && ChartSettings.ApplySettings)
            {
                // Flags are stored as the chars 'Y' and 'N'. In all-users mode these four become
                // NULL instead.
                paramValues.Add("ShowChartSummation", updateAllUsers ? DBNull.Value : (object)(ChartSettings.ShowChartSummation ? 'Y' : 'N'));
                paramValues.Add("ChartSortOrder", updateAllUsers ? DBNull.Value : (object)ChartSettings.ChartSortOrder);
                paramValues.Add("ShowChartAnimation", updateAllUsers ? DBNull.Value : (object)(ChartSettings.ShowChartAnimation ? 'Y' : 'N'));
                paramValues.Add("ShowChartDataLabel", updateAllUsers ? DBNull.Value : (object)(ChartSettings.ShowChartDataLabel ? 'Y' : 'N'));
                // These three chart flags always take the instance value, even in all-users mode.
                // They are written to every user's row rather than cleared.
                paramValues.Add("ShowPercentageTrend", (object)(ChartSettings.showPercentageTrend ? 'Y' : 'N'));
                paramValues.Add("ShowChartZeroValue", (object)(ChartSettings.ShowChartZeroValue ? 'Y' : 'N'));
                paramValues.Add("ShowStacked", (object)(ChartSettings.ShowStacked ? 'Y' : 'N'));
            }

            if (updateAllUsers ||
                TableSettings != null && TableSettings.ApplySettings)
            {
                paramValues.Add("ShowTableZeroValues", updateAllUsers ? DBNull.Value : (object)(TableSettings.ShowTableZeroValues ? 'Y' : 'N'));
                paramValues.Add("ShowTablePercentages", updateAllUsers ? DBNull.Value : (object)(TableSettings.ShowTablePercentages ? 'Y' : 'N'));
                paramValues.Add("ShowGrandTotals", updateAllUsers ? DBNull.Value : (object)(TableSettings.ShowGrandTotals ? 'Y' : 'N'));
                paramValues.Add("ShowGrandTotalRow", updateAllUsers ? DBNull.Value : (object)(TableSettings.ShowGrandTotalRow ? 'Y' : 'N'));
                paramValues.Add("ShowGrandTotalCol", updateAllUsers ? DBNull.Value : (object)(TableSettings.ShowGrandTotalCol ? 'Y' : 'N'));
                paramValues.Add("ShowNullOrEmpty", updateAllUsers ? DBNull.Value : (object)(TableSettings.ShowNullOrEmpty ? 'Y' : 'N'));
                // As with the three chart flags above, repeated rows and subtotals keep the
                // instance value in all-users mode.
                paramValues.Add("ShowRepeatedRows", (object)(TableSettings.ShowRepeatedRows ? 'Y' : 'N'));
                paramValues.Add("ShowSubTotals", (object)(TableSettings.ShowSubTotals ? 'Y' : 'N'));
            }
            if (!updateAllUsers && !String.IsNullOrEmpty(IncludeInEmail))
            {
                paramValues.Add("IncludeInEmail", IncludeInEmail);
            }

            // Returns the affected row count. In per-user mode that is normally 1 once the default
            // row exists. In all-users mode it is the number of users with a row for the unit.
            rowsCount = Execute(updateURVUSql, paramValues);

            return rowsCount;
        }

        /// <summary>
        /// Adds one rubric detail row and returns its new Id, which the trailing SELECT reads from
        /// scope_identity.
        /// </summary>
        public int InsertUserVisualUnitDetail(DTO_UserVisualUnitDetail ddtoUserVUDetail)
        {
            string insertSql = @"INSERT INTO UserVisualUnitDetail (UserId, VisualUnitId, MetaDataId, AxisType, RubricId, AggregateFunction) 
							VALUES (@UserId, @VisualUnitId, @MetaDataId, @AxisType, @RubricId, @AggregateFunction); SELECT CAST(scope_identity() AS INT)";
            Dictionary<string, object> setStatementValues = new Dictionary<string, object>() {
                                 {"UserId",ddtoUserVUDetail.UserId},
                                 {"VisualUnitId",ddtoUserVUDetail.VisualUnitId},
                                 {"MetaDataId",ddtoUserVUDetail.MetaDataId},
                                 {"AxisType",ddtoUserVUDetail.AxisType},
                                 {"RubricId", ddtoUserVUDetail.RubricId},
                                 { "AggregateFunction",ddtoUserVUDetail.AggregateFunction}
                             };

            return BaseDAL.ExecuteAndReturnIdentity(insertSql, setStatementValues);
        }

        /// <summary>
        /// Changes only the rubric of the detail row matched by user, unit, metadata id and
        /// aggregate function. AggregateFunction must be non-null, since ToString is called on it.
        /// </summary>
        public int UpdateUserVisualUnitDetail(int userId, int visualUnitId, int metaDataId, int rubricId, string AggregateFunction)
        {
            string updateUserVUDetailSql = @"UPDATE UserVisualUnitDetail SET 
							RubricId = @RubricId 
							WHERE UserId = @UserId 
							AND VisualUnitId = @VisualUnitId 
							AND MetaDataId = @MetaDataId 
                            AND AggregateFunction = @AggregateFunction";

            Dictionary<string, object> paramValues = new Dictionary<string, object>();
            paramValues.Add("RubricId", rubricId);
            paramValues.Add("UserId", userId);
            paramValues.Add("VisualUnitId", visualUnitId);
            paramValues.Add("MetaDataId", metaDataId);
            paramValues.Add("AggregateFunction", AggregateFunction.ToString());

            // Returns 0 when no detail row matches. Nothing is inserted in that case.
            int rowsCount = Execute(updateUserVUDetailSql, paramValues);

            return rowsCount;
        }

        /// <summary>
        /// Returns every detail row for the user and unit, or an empty list when there are none.
        /// </summary>
        public List<DTO_UserVisualUnitDetail> GetSpecificUserVisualUnitDetailInfo(int userId, int visualUnitId)
        {
            string selectStatement = @"SELECT * FROM UserVisualUnitDetail 
							WHERE UserId = @UserId 
							AND VisualUnitId = @VisualUnitId ";

            Dictionary<string, object> parms = new Dictionary<string, object>() {
                                 {"UserId",userId},
                                 {"VisualUnitId", visualUnitId}
                             };

            List<DTO_UserVisualUnitDetail> data = BaseDAL.Query<DTO_UserVisualUnitDetail>(selectStatement, parms);

            return data;
        }

        /// <summary>
        /// Collects users tied to a unit in three ways: a rubric detail row, a dashboard that lists
        /// the unit, or a UserVisualUnit row. UNION removes duplicates across the three, so each
        /// user id appears once.
        /// </summary>
        public static List<int> GetAllUsersUsingVU(int visualUnitId)
        {
            string query = @"select distinct uvu.UserId from UserVisualUnitDetail uvu 
                        join Rubric r on uvu.RubricId=r.Id
                        where uvu.VisualUnitId=@VisualUnitId
                        union 
                        select distinct UserId from UserDashBoard udb 
                        join DashBoardDetail  dd on udb.DashBoardId=dd.DashBoardId
                        where   VisualUnitId=@VisualUnitId
                        union
                        select distinct UserId from UserVisualUnit 
                        where   VisualUnitId=@VisualUnitId ";

            Dictionary<string, object> parms = new Dictionary<string, object>() {
                                 {"VisualUnitId",visualUnitId}
                             };

            List<int> data = BaseDAL.Query<int>(query, parms);

            return data;
        }

        /// <summary>
        /// Reads the COUNT as a single int. Any count of 1 or more gives true.
        /// </summary>
        public static bool CheckIfDefaultRowExists(int userId,
                                     int vuId)
        {
            string checkExistsSql = @"SELECT COUNT(Id) FROM UserVisualUnit  
				WHERE UserId = @UserId  
				AND VisualUnitId = @VisualUnitId ";

            Dictionary<string, object> setStatementValues = new Dictionary<string, object>() {
                                 {"UserId",userId},
                                 {"VisualUnitId",vuId}
                             };

            int data = BaseDAL.ExecuteAndReturnIdentity(checkExistsSql, setStatementValues);

            if (data == 0)
                return false;
            else
                return true;
        }


        /// <summary>
        /// Returns true only when it inserted a row. The new row sets just UserId and VisualUnitId,
        /// and every other column takes its table default or NULL.
        /// </summary>
        public static bool CheckAndInsertDefaultRow(int userid,
                                     int vuid)
        {
            if (!CheckIfDefaultRowExists(userid, vuid))
            {
                string insertSql = @"INSERT INTO UserVisualUnit (UserId, VisualUnitId) 
						VALUES (@UserId, @VisualUnitId); SELECT CAST(scope_identity() AS INT)";

                Dictionary<string, object> setStatementValues = new Dictionary<string, object>() {
                                 {"UserId",userid},
                                 {"VisualUnitId",vuid}
                             };

                BaseDAL.Execute(insertSql, setStatementValues);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Stores Toggle as given. The sharing queries treat 'Y', 'D', 'W' and 'M' as shared, and
        /// any other value as not shared.
        /// </summary>
        public static int ToggleIncludeInEmail(int userId,
                                       int VisualUnitId,
                                       string Toggle)
        {
            CheckAndInsertDefaultRow(userId, VisualUnitId);

            string updateUserVUDetailSql = @"UPDATE UserVisualUnit SET 
						IncludeInEmail = @IncludeInEmail 
						WHERE UserId = @UserId 
						AND VisualUnitId = @VisualUnitId ";

            Dictionary<string, object> paramValues = new Dictionary<string, object>();
            paramValues.Add("IncludeInEmail", Toggle);
            paramValues.Add("UserId", userId);
            paramValues.Add("VisualUnitId", VisualUnitId);

            int rowsCount = Execute(updateUserVUDetailSql, paramValues);

            return rowsCount;
        }

        /// <summary>
        /// Stores the Collapsed text as given. Only 'Y' keeps a row through the Initialize cleanup.
        /// </summary>
        public static int UpdateUserVisualUnit_Collapsed(int userid,
                                               int VisualUnitId,
                                               string Collapsed)
        {
            CheckAndInsertDefaultRow(userid, VisualUnitId);

            string updateUserVUDetailSql = @"UPDATE UserVisualUnit SET 
						Collapsed = @Collapsed 
						WHERE UserId = @UserId 
						AND VisualUnitId = @VisualUnitId ";

            Dictionary<string, object> paramValues = new Dictionary<string, object>();
            paramValues.Add("Collapsed", Collapsed);
            paramValues.Add("UserId", userid);
            paramValues.Add("VisualUnitId", VisualUnitId);

            int rowsCount = Execute(updateUserVUDetailSql, paramValues);

            return rowsCount;
        }
        /// <summary>
        /// The default row is created first, because UpdateMyFavFlag_sql only updates and would
        /// change nothing for a user who has no row yet.
        /// </summary>
        public static int AddToFavVisualUnit(int userid, int visualUnitId)
        {
            CheckAndInsertDefaultRow(userid, visualUnitId);

            Dictionary<string, object> paramValues = new Dictionary<string, object>();
            paramValues.Add("VisualUnitId", visualUnitId);
            paramValues.Add("UserId", userid);

            int rowsCount = Execute(UpdateMyFavFlag_sql, paramValues);

            return rowsCount;
        }

        /// <summary>
        /// No default row is inserted here, so a user without a row gets 0 back. NULL and 0 behave
        /// the same in the queries, since both fail MyFav = 1.
        /// </summary>
        public static int RemoveMyFavVUFromDashBoard(int userid,
                                       int visualunitid)
        {
            Dictionary<string, object> paramValues = new Dictionary<string, object>();
            paramValues.Add("VisualUnitId", visualunitid);
            paramValues.Add("UserId", userid);
            //Unpin sets it back to normal state
            return Execute($@"UPDATE UserVisualUnit SET
                            MyFav = NULL
							WHERE VisualUnitId = @VisualUnitId AND UserId = @UserId", paramValues);
        }


        /// <summary>
        /// Ids are joined with commas into the IN list. User rows are deleted first, then detail
        /// rows, as two separate statements.
        /// </summary>
        public static void DeleteUserVUList(List<int> vuIDsToBeDeleted)
        {
            string vuIDlist = String.Join(",", vuIDsToBeDeleted);
            string delete = "Delete from UserVisualUnit where VisualUnitId in (" + vuIDlist + ");";
            Execute(delete);
            string deleteDetail = "Delete from UserVisualUnitDetail where VisualUnitId in (" + vuIDlist + ");";
            Execute(deleteDetail);
        }

        /// <summary>
        /// Single mode deletes the one detail row matching unit, metadata, user and rubric. Bulk
        /// mode deletes every detail row that uses a rubric of the target, then those rubrics, so
        /// no detail row is left pointing at a removed rubric.
        /// </summary>
        public static void DeleteUserRubric(DTO_ModifyVURubric request,int userId,bool bulkDelete)
        {
            string deleteSql = @"Delete from UserVisualUnitDetail where 
VisualUnitId=@VisualUnitId and MetadataId=@MetadataId and UserId=@UserId and RubricId=@RubricId;";
            if (bulkDelete)
            {
                deleteSql = @"Delete from UserVisualUnitDetail
                                            where RubricId in 
                                            (select Id from Rubric where TargetId=@TargetId)
                                            Delete from Rubric where TargetId=@TargetId
                                            ";
            }
            Dictionary<string, object> paramValues = new Dictionary<string, object>();
            paramValues.Add("VisualUnitId", request.VisualUnitId);
            paramValues.Add("UserId", userId);
            paramValues.Add("MetadataId", request.MetaDataId);
            paramValues.Add("RubricId", request.UserRubricId);
            if (bulkDelete)
            {
                // Bulk mode replaces the dictionary so that only TargetId, the one parameter its
                // SQL uses, is passed.
                paramValues = new Dictionary<string, object>();
                paramValues.Add("TargetId", request.TargetId);
            }
            int rowsCount = Execute(deleteSql, paramValues);
        }
    }
}
