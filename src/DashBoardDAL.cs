/*
 * Reads and writes dashboard rows and their report links in SQL tables through the BaseDAL
 * helpers, and keeps a static in-memory cache of dashboards keyed by Id. Initialize must run
 * first: it wires the DTO callbacks, prepares the schema and creates the cache, which most methods
 * then use without a null check. GetDashBoard is the only read that fills the cache, and it stores
 * the full row with report and share counts. Create and edit store the caller's object, adding and
 * removing a report adjusts the cached count in place, and delete and ClearDashboardCache evict
 * entries. Workspace listings and report locking go straight to the database.
 */
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace ValtaTo.DataLayer
{
    public class DashBoardDAL : BaseDAL
    {
        /// <summary>
        /// Shared by all callers and threads. Values are the same objects handed out to callers, so
        /// changes a caller makes to a returned dashboard show in the cache.
        /// </summary>
        protected static ConcurrentDictionary<int, DTO_DashBoard> dashboard_cache;

        /// <summary>
        /// The batch inserts and then selects scope_identity in the same scope, so the value
        /// returned is this row's new Id.
        /// </summary>
        const string CreateNewDashBoard_sql = @"INSERT INTO DashBoard (Name, Description, LastUpdatedByUserId, Deleted, CreatedOn, LastUpdatedOn, DashBoardGuid, PrivacyLock, CreatedByUserId, rgborname_color) 
							VALUES (@Name, @Description, @LastUpdatedByUserId, @Deleted, @CreatedOn, @LastUpdatedOn, @DashBoardGuid, @PrivacyLock, @CreatedByUserId, @rgborname_color); SELECT CAST(scope_identity() AS INT)";
        public static bool Initialize(string moreinfo)
        {
            // Hands the DTO classes delegates into this layer so they can fetch share lists and
            // dashboards on demand.
            DTO_DashBoard.deferredbindingGetDashboardShareList = UserDashBoardDAL.GetUsers_Share;
            DTO_UserDashBoard.deferredbindingGetDashboard = GetDashBoard;
            SchemaInitDAL.Initialize_DashBoardSchema();
            SchemaInitDAL.Initialize_DashboardDetailSchema();
            SchemaInitDAL.Initialize_UserDashboardSchema();          
            // Creates the cache only once, so calling Initialize again keeps the entries already
            // cached.
            if (dashboard_cache == null)
            {
                dashboard_cache = new ConcurrentDictionary<int, DTO_DashBoard>();
            }
            return true;
        }
        public static int CreateNewDashBoard(DTO_DashBoard newitem)
        {
            int dashboardid = -1;
            // Only an empty string triggers a new Guid; a null guid is passed through unchanged.
            if (newitem.DashBoardGuid == string.Empty)
                newitem.DashBoardGuid = Guid.NewGuid().ToString();
            string sql = CreateNewDashBoard_sql;
            // Deleted is always stored as 'N', and a null colour is stored as '#fff'.
            var parms = new Dictionary<string, Object>
            {
                { "Name", newitem.Name },
                { "Description", newitem.Description },
                { "LastUpdatedByUserId", newitem.LastUpdatedByUserId },
                { "Deleted", "N" },
                {"CreatedOn", newitem.CreatedOn },
                {"LastUpdatedOn", newitem.LastUpdatedOn },
                {"DashBoardGuid", newitem.DashBoardGuid },
                {"PrivacyLock", newitem.PrivacyLock },
                {"CreatedByUserID", newitem.CreatedByUserId },
                {"rgborname_color", newitem.rgborname_color == null ? "#fff" : newitem.rgborname_color }
            };
            dashboardid = BaseDAL.ExecuteAndReturnIdentity(sql, parms);
            newitem.DashBoardId = dashboardid;
            // Caches the caller's own object, so its counts are whatever the caller set. TryAdd
            // leaves an existing entry for the same Id untouched.
            dashboard_cache.TryAdd(newitem.DashBoardId, newitem);
            return dashboardid;

        }

        public static int EditDashBoard(DTO_DashBoard dashb)
        {
            var parms = new Dictionary<string, Object>
            {
                { "Name", dashb.Name },
                { "Description", dashb.Description },
                { "LastUpdatedOn", dashb.LastUpdatedOn },
                { "PrivacyLock", dashb.PrivacyLock },
                { "LastUpdatedByUserId", dashb.LastUpdatedByUserId },
                { "Id", dashb.DashBoardId },
                { "rgborname_color", dashb.rgborname_color }
            };
            // Guid, creator and CreatedOn are not part of the update.
            int result = Execute(@"UPDATE DashBoard SET
							Name = @Name, 
							Description = @Description, 
							LastUpdatedOn = @LastUpdatedOn,
							PrivacyLock = @PrivacyLock,
							LastUpdatedByUserId = @LastUpdatedByUserId,
                            rgborname_color = @rgborname_color
                            WHERE Id = @Id ", parms);
            // The cache is touched only when exactly one row changed; an unknown Id leaves it
            // alone.
            if (result == 1)
            {
                DTO_DashBoard dashboard;
                if (dashboard_cache.TryGetValue(dashb.DashBoardId, out dashboard))
                {
                    // TryUpdate replaces the entry only if it still equals the value just read, so
                    // a concurrent replacement wins over this one. The cached value becomes the
                    // caller's object.
                    dashboard_cache.TryUpdate(dashb.DashBoardId, dashb, dashboard);
                }
                else
                {
                    dashboard_cache.TryAdd(dashb.DashBoardId, dashb);
                }
            }
            return result;
        }

        public static bool DashBoardNameExists(int dashBoardId, string dashBoardName)
        {
            var parms = new Dictionary<string, Object>();
            parms["Name"] = dashBoardName;
            parms["Id"] = dashBoardId;
            // Excluding the given Id lets a dashboard keep its own name on edit, while an Id
            // matching no row checks every live dashboard. Deleted dashboards never clash.
            int count = Query<DTO_DashBoard>(@"SELECT Id FROM DashBoard
							WHERE Name = @Name AND Deleted = 'N'
							AND Id <> @Id", parms).Count();
            if (count >= 1) return true;

            else
                return false;
        }
        public static DTO_DashBoard GetDashBoardById(int dashboardid)
        {
            return GetDashBoard(dashboardid);
        }

        /// <summary>
        /// Returns cached entries first and reads only the missing Ids from the database. Ids that
        /// are deleted or unknown are left out, so the result can be shorter than the input. An
        /// empty set returns an empty list. Rows read here lack the report and share counts, so
        /// they are not cached: GetDashBoard caches the full row.
        /// </summary>
        public static List<DTO_DashBoard> GetDashBoardsByIds(HashSet<int> ids)
        {
            var result = new List<DTO_DashBoard>();
            string idStr = string.Empty;
            if (ids.Count() > 0)
            {
                foreach (var id in ids)
                {
                    DTO_DashBoard dash;
                    if (dashboard_cache.TryGetValue(id, out dash))
                        result.Add(dash);
                    else
                        idStr += Helper.ConvertToString(id) + ",";
                }

                // Every id was cached, so no query runs.
                if (idStr.Length == 0)
                    return result;
                idStr = idStr.Substring(0, idStr.Length - 1);
                // The share fields are constant zeros here. The IN list is built from integer ids
                // formatted by the helper.
                string sql = @" SELECT d.Id as DashBoardId, 0 as ShareType, 0 as SharedBy, 0 as dashboardType, d.Name,d.Description,d.LastUpdatedByUserId,d.Deleted,
                          d.CreatedOn,d.LastUpdatedOn,d.DashBoardGuid,d.PrivacyLock as PrivacyLocktoEnum,d.CreatedByUserId,d.dashboardType as dashboardTypetoEnum,
                          d.additionalData,d.profilePic,d.rgborname_color,d.javascriptprocessor, d.AppGUID 
                            FROM DashBoard d WHERE Deleted = 'N'  AND Id in (" + idStr + ")  ";
                result.AddRange(Query<DTO_DashBoard>(sql, null));
            }
            return result;
        }
        public static DTO_DashBoard GetDashBoard(int dashBoardId, string guid = "")
        {
            DTO_DashBoard ds = null;
            // A positive id is a key lookup; otherwise every cached value is scanned for a
            // matching guid.
            if (dashBoardId > 0)
            {
                dashboard_cache.TryGetValue(dashBoardId, out ds);
            }
            else
            {
#pragma warning disable CS8601 // Possible null reference assignment.
                // With no match, FirstOrDefault gives a default pair whose Value is null, so the
                // database is read.
                ds = dashboard_cache.Where(item => item.Value != null && item.Value.DashBoardGuid == guid).FirstOrDefault().Value;
#pragma warning restore CS8601 // Possible null reference assignment.
            }
            if (ds != null)
            {
                return ds;
            }
            // Counts distinct reports, distinct roles and distinct users not shared by role for
            // each dashboard. ShareTypeToEnum is 2 when any role is assigned, 3 when only users
            // share it, and otherwise 1; for example, 0 roles and 2 users gives 3. Unlike the role
            // count, SharedUsersCount stays NULL when no user rows exist.
            string sql = @" SELECT d.Id as DashBoardId, d.DashBoardGuid, d.Name,d.rgborname_color, d.Description, d.AppGUID,
                          ddetail.numberofVU as numberofVU, d.PrivacyLock as PrivacyLocktoEnum 
						, isnull(rworkspace.CountRolesAssigned,0) as SharedRolesCount
						, userworkspace.CountUsersShared as SharedUsersCount,
						case 
							when rworkspace.CountRolesAssigned > 0 then 2
							when userworkspace.CountUsersShared > 0 and isnull(rworkspace.CountRolesAssigned,0) <=0 then 3
							else 1
						end as ShareTypeToEnum
                        FROM DashBoard d
                        left join(select dd.DashBoardId, count(distinct dd.VisualUnitId) as numberofVU from
                        DashBoardDetail dd  group by dd.DashBoardId
						) ddetail on ddetail.DashBoardId = d.Id
						left join 
						(select rd.DashBoardId, count (Distinct rd.RoleId) as CountRolesAssigned 
						from  RoleDashBoard rd group by rd.DashBoardId) rworkspace
						on rworkspace.DashBoardId = d.Id
						left join 
						(select ud.DashBoardId, count (Distinct ud.UserId) as CountUsersShared 
						from  UserDashBoard ud where ShareType != 'ByRole' group by ud.DashBoardId) userworkspace
						on userworkspace.DashBoardId = d.Id
						WHERE Deleted = 'N'   ";
            // A non-empty guid picks the query filter even when a positive id was passed and used
            // for the cache lookup.
            if (guid != string.Empty)
            {
                sql += " AND DashBoardGuid = @guid ";
            }
            else
            {
                sql += " AND Id = @Id  ";
            }
            var parms = new Dictionary<string, object>();
            if (guid != string.Empty)
            {
                parms["guid"] = guid;
            }
            else
            {
                parms["Id"] = dashBoardId;
            }

            ds = Query<DTO_DashBoard>(sql, parms).FirstOrDefault();
            if (ds != null)
                dashboard_cache.AddOrUpdate(ds.DashBoardId, ds, (key, oldValue) => ds);
            return ds;
        }

        public static DTO_DashBoard GetDashBoardByGuid(string dashBoardGuid)
        {
            // Passing -1 skips the key lookup and selects the guid path.
            return GetDashBoard(-1, dashBoardGuid);
        }
        public static List<DTO_VisualUnit> GetFavVisualUnits(int dashBoardId)
        {
            List<DTO_VisualUnit> items = new List<DTO_VisualUnit>();
            // Returns distinct reports marked as a favourite or carrying one of the listed email
            // flags, with no user filter.
            items = Query<DTO_VisualUnit>(@"SELECT DISTINCT VisualUnitId, Collapsed as collapseBool FROM UserVisualUnit 
                                    WHERE MyFav = 1 OR IncludeInEmail in ('Y', 'D', 'W', 'M') ", null);
            return items;
        }
        public static List<DTO_VisualUnit> GetDashBoardVisualUnits(int dashBoardId)
        {
            var parms = new Dictionary<string, object>();
            parms["DashBoardId"] = dashBoardId;
            // The inner join drops links to deleted reports, and rows come back in DisplayOrder.
            List<DTO_VisualUnit> items = Query<DTO_VisualUnit>(
                                    @"SELECT distinct DBD.Id, DBD.DashBoardId, DBD.VisualUnitId, DBD.DisplayOrder
                                    FROM DashBoardDetail DBD
                                    inner join VisualUnit vu on vu.Id = DBD.VisualUnitId
                                    WHERE DBD.DashBoardId = @DashBoardId
                                    AND VU.Deleted = 'N'
                                    ORDER BY DBD.DisplayOrder", parms);
            return items;
        }
        public static int DeleteDashBoard(int dashBoardId)
        {
            var parms = new Dictionary<string, Object>
            {
                { "Id", dashBoardId }
            };
            // Soft delete: the row stays with Deleted = 'Y', which every DashBoard query here
            // filters out. Its DashBoardDetail rows are left in place.
            int result = Execute(@"UPDATE DashBoard SET 
							Deleted = 'Y' 
							WHERE Id = @Id ", parms);
            if (result > 0)
            {
                DTO_DashBoard dashboard = null;
                dashboard_cache.TryRemove(dashBoardId, out dashboard);
                // A deleted dashboard that was not cached is reported through the error handler,
                // even though the database update succeeded.
                if (dashboard == null)
                    ErrorHandler.AppHandleError(new Exception("Workspace Cache Error - cannot remove a deleted item"), "DAL"); ;
            }
            return result;
        }

        /// <summary>
        /// The NOT EXISTS guard makes a repeat of the same workspace and report a no-op. The
        /// identity is then 0, the method returns 0, and the cached count is left alone.
        /// </summary>
        public static int AddVisualUnitToDashBoard(int DashBoardId, int VisualUnitId, int DisplayOrder)
        {   //added to address duplicate entries
            string sql = @"INSERT INTO DashBoardDetail (DashBoardId, VisualUnitId, DisplayOrder) 
							select @DashBoardId, @VisualUnitId, @DisplayOrder
                            where not exists (select 1 from DashBoardDetail dd where dd.DashBoardId = @DashBoardId and dd.VisualUnitId =  @VisualUnitId); SELECT CAST(scope_identity() AS INT)";

            var parms = new Dictionary<string, Object>
            {
                { "DashBoardId", DashBoardId },
                {"VisualUnitId", VisualUnitId },
                { "DisplayOrder", DisplayOrder }
            };
            int? identity = ExecuteAndReturnIdentity(sql, parms);
            if (identity != null && identity > 0)
            {
                DTO_DashBoard dashboard = null;
                if (dashboard_cache.TryGetValue(DashBoardId, out dashboard))
                {
                    // Only a cached entry is adjusted, in place; an uncached dashboard gets its
                    // count when GetDashBoard next reads it.
                    dashboard.numberofVU++;
                }

            }
            // A null identity maps to 0, the same as the no-op case.
            return identity == null ? 0 : identity.Value;
        }

        public static int RemoveVisualUnitFromDashBoard(int DashBoardId, int VisualUnitId)
        {
            var parms = new Dictionary<string, Object>
            {
                { "DashBoardId", DashBoardId },
                {"VisualUnitId", VisualUnitId }
            };
            // Deletes every link for the pair, and the cached count drops by one whenever any row
            // was removed.
            int result = Execute(@"DELETE FROM DashBoardDetail 
							WHERE DashBoardId = @DashBoardId 
							AND VisualUnitId = @VisualUnitId ", parms);
            if (result > 0)
            {
                DTO_DashBoard dashboard = null;
                if (dashboard_cache.TryGetValue(DashBoardId, out dashboard))
                {
                    dashboard.numberofVU--;
                }
            }
            return result;
        }

        public static int DeleteDashBoardDetail(int did)
        {
            var parms = new Dictionary<string, Object>
            {
                { "DashBoardId", did }
            };
            // Removes all report links of the dashboard; the cached numberofVU is not adjusted
            // here.
            return Execute(@" DELETE FROM DashBoardDetail 
							WHERE DashBoardId = @DashBoardId  ", parms);
        }

        public static void DeleteDashBoardDetailList(List<int> vuIDsToBeDeleted)
        {
            // Removes the given reports from every dashboard; for example, ids [3, 8] give "in
            // (3,8)". No cache entry is adjusted.
            string vuIdList = String.Join(",", vuIDsToBeDeleted);
            var sqlString = "Delete from DashBoardDetail where VisualUnitId in (" + vuIdList + ");";
            var res = Execute(sqlString);
        }

        public static DTO_DashBoard GetDashBoardByName(string dashboardName)
        {
            // The share fields are constant zeros, and only the first live row with that name is
            // returned.
            string sql = @"SELECT d.Id as DashBoardId, 0 as ShareType, 0 as SharedBy, d.* FROM DashBoard d
							WHERE Deleted = 'N'  AND name = @name ";
            var parms = new Dictionary<string, object>
            {
                { "name", dashboardName },
            };
            var ds = Query<DTO_DashBoard>(sql, parms).FirstOrDefault();
            // Creates the cache lazily, before Initialize has run. The row lacks the report and
            // share counts, so it is not cached: GetDashBoard caches the full row.
            if (dashboard_cache == null)
            {
                dashboard_cache = new ConcurrentDictionary<int, DTO_DashBoard>();
            }
            return ds;
        }


        public static bool ReorderDashBoardVUs(int dashBoardId, List<int> vuIds)
        {
            string sql = string.Empty;
            // Orders start at 10 and step by one, so vuIds [7, 3, 9] get 10, 11 and 12. One UPDATE
            // runs per id, and an id not linked to the dashboard updates nothing. The method
            // returns true either way.
            int displayOrder = 10;
            foreach (int vu in vuIds)
            {
                sql = @"UPDATE DashBoardDetail SET 
						DisplayOrder = @DisplayOrder 
						WHERE DashBoardId = @DashBoardId 
						AND VisualUnitId = @VisualUnitId ";
                var parms = new Dictionary<string, Object>
                {
                    {"DisplayOrder", displayOrder },
                    {"DashBoardId", dashBoardId },
                    {"VisualUnitId", vu }
                };
                Execute(sql, parms);
                displayOrder++;
            }
            return true;
        }


        public static List<DTO_Workspace> GetALLDashboards(DTO_User user, List<Conditions> condition, int pageNumber, int pageSize)
        {
            Dictionary<string, Object> parms = new Dictionary<string, object>();
            string sql = @"SELECT [Id] as WorkspaceId
                          ,[Name]
                          ,[Description]
                          ,[LastUpdatedByUserId]
                          ,[Deleted]
                          ,[CreatedOn]
                          ,[LastUpdatedOn]
                          ,[DashBoardGuid] as wsid
                          ,[PrivacyLock] as privacyLock
                          ,[CreatedByUserId]
                          ,[dashboardType] 
                          ,[additionalData]
                          ,[profilePic]
                          ,[rgborname_color]
                      FROM [DashBoard] WHERE Deleted = 'N' ";
            // Each By condition that has data adds an AND filter; other condition types are
            // ignored.
            foreach (Conditions con in condition)
            {
                switch (con.conditionTypeEnum)
                {
                    case Helper.APIConditionType.By:
                        // Only the first data value is used, wrapped in % for a contains match on
                        // name or description.
                        string condata = con.conditionData.FirstOrDefault();
                        if (!Helper.IsNullOrEmpty(condata))
                        {
                            // Naming parameters by the current count keeps them unique: the first
                            // filter uses @search0 and the second @search1.
                            string searchParam = "search" + parms.Count;
                            parms[searchParam] = "%" + condata + "%";
                            sql += string.Format("AND ( Name like @{0} OR Description like @{0} ) ", searchParam);
                        }
                        break;
                    default:
                        break;
                }
            }
            // pageNumber is zero-based: page 2 with size 20 skips 40 rows and returns rows 41 to
            // 60. With a pageSize of 0 or less, all rows return with no ORDER BY.
            if (pageSize > 0)
            {
                parms.Add("pageNumber", pageNumber);
                parms.Add("pageSize", pageSize);
                sql += @"  ORDER BY CreatedOn
                            OFFSET (@pageNumber * @pageSize)
                            ROWS FETCH NEXT @pageSize ROWS ONLY";
            }
            return Query<DTO_Workspace>(sql, parms);
        }
        public static int LockReport(List<DTO_VisualUnit> listOfReports)
        {
            List<int> reportIds = listOfReports.Select(e => e.VisualUnitId).ToList();
            string vUnits = string.Join(",", reportIds);
            // Sets every listed live report to the Locked value in one statement, with the IN list
            // built from the integer report Ids.
            string sql = @"UPDATE VisualUnit SET
							PrivacyLock = " + ((int)Helper.PrivacyLock.Locked).ToString() + " WHERE Deleted = 'N' AND Id in (" + vUnits + ")";
            int result = Execute(sql);
            // Evicts each report from the VisualUnitDAL cache so later reads see the new lock;
            // this runs even when no row changed.
            foreach (var vu in reportIds)
            {
                VisualUnitDAL.DeCacheVisualUnit(vu);
            }
            return result;
        }
        public static void ClearDashboardCache(int dashboardId)
        {
            DTO_DashBoard dashboard = null;
            // Eviction only: the next GetDashBoard call rereads the row with fresh counts. A
            // missing Id is ignored.
            dashboard_cache.TryRemove(dashboardId, out dashboard);
        }
    }
}
