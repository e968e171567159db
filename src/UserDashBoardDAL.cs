/*
 * Reads and writes the UserDashBoard table, which links users to dashboards, and also runs a few
 * user-search and count queries. Every method is static: it builds SQL text and a parameter
 * dictionary and hands both to the inherited Execute, Query or ExecuteAndReturnIdentity helpers.
 * ShareType is written as the name of a Helper.DashBoardShareType member, and several queries
 * compare against those names or against the literal 'ByRole', so renaming enum members changes
 * which rows match. A roleId of -1 means no role: inserts store -1, and the deletes that take a
 * role add no role filter. Methods that return user dashboards make one extra
 * DashBoardDAL.GetDashBoard call per row to fill the db property.
 */
using System;
using System.Collections.Generic;
using ValtaTo.DataTransferObjects;
using System.Diagnostics;
using ValtaTo.Utilities;
using System.Linq;
using ValtaTo.DataLayer;

namespace ValtaTo.DataLayer
{
    public class UserDashBoardDAL : BaseDAL
    {
        #region userDashBoard CRUD operations
        //------------------------------------------------------------------
        // User Dash Board CRUD OPERATIONS
        //------------------------------------------------------------------
        public static int AddUserDashBoard(DTO_UserDashBoard item, int dashid, int roleId = -1)
        {
            // Stays -1 only if ExecuteAndReturnIdentity does not overwrite it. The SQL ends with
            // SELECT CAST(scope_identity() AS INT), so the id of the new row is what that helper
            // is given to return.
            int result = -1;

            // Only DashBoardId and roleId come from the arguments. Every other column is read from
            // item, and ShareType is stored as the enum member name.
            string sql = @"INSERT INTO UserDashBoard (UserId, DashBoardId, DisplayOrder, ShareType, SharedBy, SharedOn, LastAccessedOn, rgborname_color,roleId) 
							VALUES (@UserId, @DashBoardId, @DisplayOrder, @ShareType, @SharedBy, @SharedOn, @LastAccessedOn, @rgborname_color,@roleId); SELECT CAST(scope_identity() AS INT)";

            Dictionary<string, object> sqlParams = new Dictionary<string, object>();
            sqlParams.Add("UserId", item.userId);
            sqlParams.Add("DashBoardId", dashid);
            sqlParams.Add("DisplayOrder", item.DisplayOrder);
            sqlParams.Add("ShareType", item.HowShared.ToString());
            sqlParams.Add("SharedBy", item.SharedBy);
            sqlParams.Add("SharedOn", item.SharedOn);
            sqlParams.Add("LastAccessedOn", item.LastAccessedOn);
            sqlParams.Add("rgborname_color", item.rgborname_color);
            sqlParams.Add("roleId", roleId);

            result = ExecuteAndReturnIdentity(sql, sqlParams);

            return result;
        }

        /// <summary>
        /// Allows the adding of user dash boards that have different configurations. Used mainly for default boards in add or update user.
        /// </summary>
        /// <param name="userDashBoards"></param>
        /// <param name="dashid"></param>
        /// <returns></returns>
        public static int AddUserDashBoard(List<DTO_UserDashBoard> userDashBoards, int dashid, int roleId = -1)
        {
            string sql = string.Empty;
            int counter = 0;
            int result = -1;
            Dictionary<string, object> sqlParams = new Dictionary<string, object>();

            // One multi-row VALUES statement is built. Each row uses its own parameter names with
            // the row index appended, so the names cannot collide in the shared dictionary. For
            // two items the text becomes (@UserId0, …, @roleId0),(@UserId1, …, @roleId1).
            string baseSql = @"INSERT INTO UserDashBoard (UserId, DashBoardId, DisplayOrder, ShareType, SharedBy, SharedOn, LastAccessedOn, rgborname_color,roleId) Values ";

            foreach (DTO_UserDashBoard userDB in userDashBoards)
            {
                // The first tuple gets no leading comma. Every later tuple is prefixed with one.
                if (string.IsNullOrEmpty(sql))
                {
                    sql = @"(@UserId" + counter.ToString() + ", @DashBoardId" + counter.ToString() + ", @DisplayOrder" + counter.ToString() + ", @ShareType" + counter.ToString() + ", @SharedBy" + counter.ToString() +
                           ", @SharedOn" + counter.ToString() + ", @LastAccessedOn" + counter.ToString() + ", @rgborname_color" + counter.ToString() + ", @roleId" + counter.ToString() + ")";
                }
                else
                {
                    sql = sql + @",(@UserId" + counter.ToString() + ", @DashBoardId" + counter.ToString() + ", @DisplayOrder" + counter.ToString() + ", @ShareType" + counter.ToString() + ", @SharedBy" + counter.ToString() +
                               ", @SharedOn" + counter.ToString() + ", @LastAccessedOn" + counter.ToString() + ", @rgborname_color" + counter.ToString() + ", @roleId" + counter.ToString() + ")";
                }

                // sql is non-empty here after the branch above, so parameters are added and
                // counter advances once per item. This keeps the suffixes in step with the tuple
                // just appended.
                if (!string.IsNullOrEmpty(sql))
                {
                    sqlParams.Add("UserId" + counter.ToString(), userDB.userId);
                    sqlParams.Add("DashBoardId" + counter.ToString(), dashid);
                    sqlParams.Add("DisplayOrder" + counter.ToString(), userDB.DisplayOrder);
                    sqlParams.Add("ShareType" + counter.ToString(), userDB.HowShared.ToString());
                    sqlParams.Add("SharedBy" + counter.ToString(), userDB.SharedBy);
                    sqlParams.Add("SharedOn" + counter.ToString(), userDB.SharedOn);
                    sqlParams.Add("LastAccessedOn" + counter.ToString(), userDB.LastAccessedOn);
                    sqlParams.Add("rgborname_color" + counter.ToString(), userDB.rgborname_color);
                    sqlParams.Add("roleId" + counter.ToString(), roleId);

                    counter++;
                }
            }

            // This insert has no scope_identity select, unlike the single-row overload.
            sql = baseSql + sql;

            // With an empty list no tuple or parameter is added, so nothing runs and -1 is
            // returned.
            if (sqlParams.Count > 0)
            {
                result = ExecuteAndReturnIdentity(sql, sqlParams);
            }

            return result;
        }

        public static int DeleteUserDashBoard_ShareType(int userId, string shareType, int roleId = -1)
        {
            string sql = @"DELETE FROM UserDashBoard 
							WHERE UserId = @UserId 
							AND ShareType = @ShareType ";
            if (roleId > -1)
            {
                sql += " and roleId=@roleId";
            }

            Dictionary<string, object> sqlParams = new Dictionary<string, object>();
            sqlParams.Add("UserId", userId);
            sqlParams.Add("ShareType", shareType);
            // Uses the indexer rather than Add. The dictionary holds no roleId key yet, so the
            // effect is the same.
            if (roleId > -1)
                sqlParams["roleId"] = roleId;

            return Execute(sql, sqlParams, 0);
        }

        /// <summary>
        /// Same role convention as DeleteUserDashBoard_ShareType, but keyed on one dashboard
        /// instead of a share type.
        /// </summary>
        public static int DeleteUserDashBoard_DashBoard(int userId, int dashBoardId, int roleId = -1)
        {
            string sql = @"DELETE FROM UserDashBoard 
							WHERE UserId = @UserId 
							AND DashBoardId = @DashBoardId ";
            if (roleId > -1)
                sql += " and roleId=@roleId;";
            Dictionary<string, object> sqlParams = new Dictionary<string, object>();
            sqlParams.Add("UserId", userId);
            sqlParams.Add("DashBoardId", dashBoardId);
            if (roleId > -1)
            {
                sqlParams.Add("roleId", roleId);
            }

            return Execute(sql, sqlParams, 0);
        }

        /// <summary>
        /// Keeps rows whose SharedBy is -1 and rows shared 'ByRole', and deletes the rest for the
        /// dashboard. Rows with NULL SharedBy or ShareType also survive, because != with NULL is
        /// never true in SQL.
        /// </summary>
        public static int DeleteAllSharedUsers_Dashboard(int dashBoardId)
        {
            Dictionary<string, object> sqlParams = new Dictionary<string, object>();
            sqlParams.Add("DashBoardId", dashBoardId);

            return Execute(@"DELETE FROM UserDashBoard 
							WHERE SharedBy != -1 
                            AND ShareType != 'ByRole'
							AND DashBoardId = @DashBoardId ", sqlParams, 0);
        }

        /// <summary>
        /// Deletes every user link to the dashboard regardless of share type or role.
        /// </summary>
        public static int DeleteDashBoardFromAllUserAccounts(int dashBoardId)
        {
            Dictionary<string, object> sqlParams = new Dictionary<string, object>();
            sqlParams.Add("DashBoardId", dashBoardId);

            return Execute(@" DELETE FROM UserDashBoard 
							WHERE DashBoardId = @DashBoardId ", sqlParams, 0);
        }

        /// <summary>
        /// Deletes 'ByRole' rows for the dashboard only when RoleDashBoard still ties that
        /// dashboard to the role. A user is covered if the role is their primary Users.RoleId, or
        /// if a UserAttributes row with MetaDataId = roleMetaData holds the role id as KeyValue.
        /// The final RoleId filter keeps rows granted through other roles.
        /// </summary>
        public static int DeleteUserDashBoard_Role(int roleId, int dashBoardId, string roleMetaData)
        {
            Dictionary<string, object> sqlParams = new Dictionary<string, object>();
            sqlParams.Add("RoleId", roleId);
            sqlParams.Add("DashBoardId", dashBoardId);
            sqlParams.Add("roleMetaData", roleMetaData);

            return Execute(@"DELETE FROM UserDashBoard
							WHERE ShareType = 'ByRole' 
                            AND DashBoardId IN 
							            (
                                            SELECT DashBoardId FROM RoleDashBoard rd
							                WHERE rd.RoleId = @RoleId AND rd.DashBoardId = @DashBoardId 
                                        )
                            AND UserId in 
							            (
                                        select Id as UserId from Users u where RoleId = @RoleId
                                        UNION
                                        select U.Id from Users U join UserAttributes UA on UA.UserId = U.Id  where MetaDataId = @roleMetaData and KeyValue = @RoleId
                                        ) 
                              and RoleId=@RoleId", sqlParams, 0);
        }
        #endregion

        #region Get DashBoard Detail info
        /// <summary>
        /// Lists the visual units placed on a dashboard through DashboardDetail, each with its own
        /// AppGUID and the dashboard's AppGUID, sorted by unit name.
        /// </summary>
        public static List<DTO_DashBoardVisualUnits> GetDashBoardVisualUnits(int dashBoardId)
        {
            Dictionary<string, object> sqlParams = new Dictionary<string, object>();
            sqlParams.Add("DashBoardId", dashBoardId);
            List<DTO_DashBoardVisualUnits> dashBoardVisualUnits = Query<DTO_DashBoardVisualUnits>(@"SELECT DBD.VisualUnitId AS vuId, VU.Name, VU.AppGUID AS VisualUnitAppGuid, DB.AppGUID AS DashboardAppGuid
                                                        FROM VisualUnit VU
                                                        JOIN DashboardDetail DBD ON DBD.VisualUnitId = VU.Id
                                                        JOIN Dashboard DB ON DB.Id = DBD.DashboardId
                                                        WHERE DBD.DashboardId = @DashboardId
                                                        ORDER BY VU.Name;", sqlParams);
            return dashBoardVisualUnits;
        }

        /// <summary>
        /// Projects GetUsers_Share to plain user ids, limited to SpecificUser shares.
        /// </summary>
        public static List<int> GetSharedUsersIds_Dashboard(int dashBoardId)
        {
            List<DTO_ShareUserInfo> users = UserDashBoardDAL.GetUsers_Share(dashBoardId, Helper.DashBoardShareType.SpecificUser);

            List<int> ids = new List<int>();

            foreach (DTO_ShareUserInfo item in users)
            {
                ids.Add(item.UserId);
            }
            return ids;
        }

        /// <summary>
        /// Returns the users holding a UserDashBoard row for the dashboard, ordered by last then
        /// first name. The WHERE on UDB.ShareType discards users with no joined row, so the left
        /// join acts like an inner join here.
        /// </summary>
        public static List<DTO_ShareUserInfo> GetUsers_Share(int dashBoardId,
            Helper.DashBoardShareType sharetype = Helper.DashBoardShareType.Not_Set)
        {
            string sql = " SELECT U.Id as UserId, U.FirstName, U.LastName, U.EmailAddress,\r\n\t\t\t    UDB.SharedBy as sharedbyint, UDB.ShareType, UDB.DashBoardId, UDB.rgborname_color \r\n\t\t\t    FROM Users U\r\n\t\t\t    LEFT OUTER JOIN \r\n\t\t\t    (SELECT * FROM UserDashBoard \r\n\t\t\t\t    WHERE DashBoardId = @DashBoardId ) UDB \r\n\t\t\t    ON U.Id = UDB.UserId ";
            // A specific share type matches only that name. Not_Set matches both SpecificUser and
            // Individually rows.
            if (sharetype != Helper.DashBoardShareType.Not_Set)
            {
                // The enum name is placed into the SQL as a quoted literal, matching how
                // AddUserDashBoard stores HowShared.ToString().
                sql += " where UDB.ShareType = '" + sharetype.ToString() + "' ";
            }
            else
            {
                sql += " where UDB.ShareType = '" + Helper.DashBoardShareType.SpecificUser.ToString() + "' OR UDB.ShareType =  '" + Helper.DashBoardShareType.Individually.ToString() + "' ";
            }
            sql += " ORDER BY U.LastName, U.FirstName ";

            Dictionary<string, object> sqlParams = new Dictionary<string, object>();
            sqlParams.Add("DashBoardId", dashBoardId);
            // Query time is sent to TracerHelper.DBPerf with the method name, a line number and
            // the elapsed time.
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            List<DTO_ShareUserInfo> user = Query<DTO_ShareUserInfo>(sql, sqlParams);
            stopwatch.Stop();
            TracerHelper.DBPerf(string.Format("Method {0} | DAL {1} | {2} | {3}", Helper.GetCurrentMethod(), Helper.GetLineNumber(), stopwatch.Elapsed.ToString(), ""), "Platform", "GetUsers_Share");
            return user;
        }

        /// <summary>
        /// Searches approved users only.
        /// </summary>
        public static List<DTO_ShareUserInfo> GetFilteredUsers_Share(string searchstring)
        {
            string sql = null;
            Dictionary<string, object> sqlParams = null;
            // A null search returns every approved user and passes a null parameter dictionary to
            // Query. A non-null search is trimmed first. It matches substrings of FirstName or
            // LastName, or an exact DisplayName. A blank search trims to "", and LIKE '%%' then
            // matches every non-null name.
            if (searchstring != null)
            {
                searchstring = searchstring.Trim();
                sql = " SELECT Id as UserId, FirstName, LastName, EmailAddress"
                                                        + " FROM  Users "
                                                        + " WHERE UserStatus = 'Approved' AND (FirstName LIKE '%' + @search + '%' OR LastName LIKE '%' + @search + '%'  OR DisplayName = @search) ORDER BY LastName, FirstName ";
                sqlParams = new Dictionary<string, object>();
                sqlParams.Add("search", searchstring);
            }
            else
            {
                sql = " SELECT Id as UserId, FirstName, LastName, EmailAddress"
                                                        + " FROM  Users "
                                                        + " WHERE UserStatus = 'Approved' ORDER BY LastName, FirstName ";
            }

            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            List<DTO_ShareUserInfo> user = Query<DTO_ShareUserInfo>(sql, sqlParams);
            stopwatch.Stop();
            TracerHelper.DBPerf(string.Format("Method {0} | DAL {1} | {2} | {3}", Helper.GetCurrentMethod(), Helper.GetLineNumber(), stopwatch.Elapsed.ToString(), ""), "Platform", "GetFilteredUsers_Share");
            return user;
        }

        /// <summary>
        /// Finds approved users other than userId whose first or last name contains the search
        /// text, each with the name of their role.
        /// </summary>
        public static List<DTO_ProxyUser> GetFilteredUsers_Proxy(string searchstring, int userType, int userId)
        {
            string whereUserType = "";
            // Callers whose user type is not ValtaTo see only users with UserTypeId above 1. The
            // extra condition is spliced into the query through string.Format placeholder {0}.
            if (userType != (int)Helper.UserType.ValtaTo)
            {
                whereUserType = " AND  U.UserTypeId > 1 ";
            }
            // The comma join with Roles on R.Id=U.RoleId drops users whose RoleId has no Roles
            // row.
            string sql = string.Format(@" SELECT U.Id as id, U.FirstName as firstName, U.LastName as lastName, U.EmailAddress as email, R.Name AS role
                                                         FROM  Users U, Roles R 
                                                         WHERE U.UserStatus = 'Approved' AND (U.FirstName LIKE '%' + @search + '%' OR U.LastName LIKE '%' + @search + '%')  {0} AND U.Id != @UserId AND R.Id=U.RoleId ORDER BY U.LastName, U.FirstName ", whereUserType);

            Dictionary<string, object> sqlParams = new Dictionary<string, object>();

            sqlParams.Add("UserId", userId);
            // A null search is bound as "", so it matches every user with a non-null first or last
            // name.
            sqlParams.Add("search", searchstring ?? "");

            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            List<DTO_ProxyUser> user = Query<DTO_ProxyUser>(sql, sqlParams);
            stopwatch.Stop();
            TracerHelper.DBPerf(string.Format("Method {0} | DAL {1} | {2} | {3}", Helper.GetCurrentMethod(), Helper.GetLineNumber(), stopwatch.Elapsed.ToString(), ""), "Platform", "GetFilteredUsers_Proxy");
            return user;
        }
        #endregion

        #region Get User DashBoards


        /// <summary>
        /// Base query for GetUserDashBoard: the user's links to non-deleted dashboards plus
        /// dashboard columns. Callers append a filter and an ORDER BY.
        /// </summary>
        private const string GetUserDashBoards_Full_sql = @" SELECT distinct UDB.Id, UDB.DashBoardId as DashBoardId, 
        UDB.DisplayOrder, UDB.ShareType, UDB.SharedBy as sharedbyint, UDB.rgborname_color,
                UDB.LastAccessedOn, 
				DB.Name, DB.Description, DB.LastUpdatedByUserId, DB.CreatedOn, DB.PrivacyLock, DB.LastUpdatedOn, 
				DB.DashBoardGuid , DB.CreatedByUserId
				FROM UserDashBoard UDB, DashBoard DB 
				WHERE UDB.UserId = @UserId
				AND UDB.DashBoardId = DB.Id 
				AND DB.Deleted = 'N' ";

        private const string GetFilteredDashBoards_sql = @" SELECT distinct DB.Id as DashBoardId, DB.Name,
                      DB.Description,UDB.SharedBy as sharedbyint ,UDB.ShareType, UDB.rgborname_color,
                    DB.PrivacyLock,DB.LastUpdatedByUserId, DB.AppGUID
                    FROM DashBoard DB
        left join UserDashBoard UDB on UDB.DashBoardId = DB.Id
        WHERE DB.Deleted = 'N' ";

        /// <summary>
        /// The WHERE on UDB.UserId makes the left join behave as an inner join. Only dashboards
        /// linked to the user come back, sorted by DisplayOrder and then Name. ShareType is aliased
        /// to dbstring_howshared for the DTO mapping.
        /// </summary>
        private const string GetUserDashBoards_sql_displayordernew = @" SELECT distinct UDB.UserId as userId, 
                DB.Name, UDB.DashBoardId as DashBoardId, 
                UDB.DisplayOrder as DisplayOrder, UDB.LastAccessedOn as LastAccessedOn,
                UDB.SharedBy as sharedbyint,
                UDB.ShareType as dbstring_howshared, UDB.rgborname_color as rgborname_color
                FROM DashBoard DB
				left join UserDashBoard UDB on UDB.DashBoardId = DB.Id
				WHERE DB.Deleted = 'N' and UDB.UserId = @UserId 
                ORDER BY UDB.DisplayOrder, DB.Name ";

        private const string GetUserDashBoards_sql_multiple_roles = @"SELECT distinct DB.Id as DashBoardId, DB.Name,DB.Description
               
                FROM DashBoard DB
				left join UserDashBoard UDB on UDB.DashBoardId = DB.Id       
				WHERE DB.Deleted = 'N' and UDB.UserId = @UserId and UDB.ShareType!='ByRole' 
                ";

        /// <summary>
        /// Only userContext.Id is used. Each returned row is then enriched with a full dashboard
        /// from DashBoardDAL.GetDashBoard, which costs one extra call per row.
        /// </summary>
        public static List<DTO_UserDashBoard> GetUserDashBoards(DTO_User userContext)
        {
            string sql = GetUserDashBoards_sql_displayordernew;

            Dictionary<string, object> sqlParams = new Dictionary<string, object>();
            sqlParams.Add("UserId", userContext.Id);
            List<DTO_UserDashBoard> ud = Query<DTO_UserDashBoard>(sql, sqlParams);

            foreach (DTO_UserDashBoard item in ud)
            {
                item.db = DashBoardDAL.GetDashBoard(item.DashBoardId);
            }
            return ud;
        }

        /// <summary>
        /// This will only return dasboards that belong to you. UserId = X
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="userContext"></param>
        /// <param name="searchstring"></param>
        /// <returns></returns>
        public static List<DTO_UserDashBoard> GetFilteredDashBoards(int userId, DTO_User userContext, string searchstring, bool forceall = false)
        {
            // ** when forcing all dashboards (via the manage dashboards feature) the where clause must not have UserDashBoard.UserId in it [it will not be used]
            //  else the value will include only the results for the account that UserDashBoard.UserId matches!  

            string sql = string.Empty;
            // With forceall, every non-deleted dashboard whose name or description contains the
            // search text is returned. No user filter applies, and the @UserId binding goes
            // unused. Because DISTINCT also spans the joined UserDashBoard columns, a dashboard
            // linked with different share data can appear once per distinct combination.
            if (forceall)
            {
                sql = @" SELECT distinct DB.Id as DashBoardId, DB.Name,
                      DB.Description,UDB.SharedBy as sharedbyint ,UDB.ShareType, UDB.rgborname_color,
                    DB.PrivacyLock,DB.LastUpdatedByUserId, DB.AppGUID
                    FROM DashBoard DB
        left join UserDashBoard UDB on UDB.DashBoardId = DB.Id
        WHERE DB.Deleted = 'N' AND (DB.Name LIKE '%' + @search + '%'  OR DB.Description LIKE '%' + @search + '%' )  ORDER BY DB.Name ";
            }
            else
            {
                // Without forceall, only rows linked to userContext.Id match, ordered by
                // DisplayOrder. The userId argument does not enter either query.
                sql = @"SELECT distinct DB.Id as DashBoardId, DB.Name,  UDB.ShareType, DB.Description , UDB.DisplayOrder, UDB.LastAccessedOn,  UDB.SharedBy as SharedBy FROM DashBoard DB left join UserDashBoard UDB on UDB.DashBoardId = DB.Id WHERE DB.Deleted = 'N' and UDB.UserId = @UserId AND (DB.Name LIKE '%' + @search + '%' OR DB.Description LIKE '%' + @search + '%' ) ORDER BY UDB.DisplayOrder  ";

            }
            Dictionary<string, object> sqlParams = new Dictionary<string, object>();
            sqlParams.Add("UserId", userContext.Id);
            // A null search becomes "", which matches any non-null name or description.
            sqlParams.Add("search", searchstring ?? "");

            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            List<DTO_UserDashBoard> ud = Query<DTO_UserDashBoard>(sql, sqlParams);
            stopwatch.Stop();
            TracerHelper.DBPerf(string.Format("Method GetFilteredUserDashBoards| {0}", stopwatch.Elapsed.ToString()), "Platform", "GetFilteredDashBoards");
            // The full SQL text is also written to the Info trace on each call.
            TracerHelper.Info("Select sql statement:" + sql, "Platform", "GetFilteredDashBoards");

            foreach (DTO_UserDashBoard item in ud)
            {
                item.db = DashBoardDAL.GetDashBoard(item.DashBoardId);
            }
            return ud;
        }

        /// <summary>
        /// Returns the user's link to a single dashboard, or null if none matches.
        /// </summary>
        public static DTO_UserDashBoard GetUserDashBoard(int dashBoardId, DTO_User userContext, string dashguid = null)
        {
            string sql = GetUserDashBoards_Full_sql;
            // A positive id wins over the guid. With no id and no guid, no filter is added, and
            // the first of all the user's dashboards by DisplayOrder and then Name is returned.
            // For example, id 0 with a guid filters on DashBoardGuid instead.
            if (dashBoardId > 0)
            {
                sql += @" AND DB.Id = @dashid ";
            }
            else if (!string.IsNullOrEmpty(dashguid))
            {
                sql += @" AND DB.DashBoardGuid = @dashguid ";
            }
            sql += @" ORDER BY UDB.DisplayOrder, DB.Name ";

            // All three parameters are bound every time, even when the SQL does not reference
            // them.
            Dictionary<string, object> sqlParams = new Dictionary<string, object>();
            sqlParams.Add("UserId", userContext.Id);
            sqlParams.Add("dashid", dashBoardId);
            sqlParams.Add("dashguid", dashguid);
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            List<DTO_UserDashBoard> ud = Query<DTO_UserDashBoard>(sql, sqlParams);
            stopwatch.Stop();
            TracerHelper.DBPerf(string.Format("Method GetUserDashBoard| {0} ", stopwatch.Elapsed.ToString()), "Platform", "GetUserDashBoard");
            DTO_UserDashBoard ud2 = null;
            if (ud.Count > 0)
            {
                ud2 = ud[0];
                // Only the first row gets its full dashboard loaded.
                ud2.db = DashBoardDAL.GetDashBoard(ud2.DashBoardId);
            }
            return ud2;
        }

        #endregion

        /// <summary>
        /// Counts the distinct visual units the user has marked MyFav or set to one of the listed
        /// IncludeInEmail codes. The count comes back through ExecuteAndReturnIdentity rather than
        /// Query.
        /// </summary>
        public static int GetFavVUCount(int userId)
        {
            int result = 0;
            Dictionary<string, object> sqlParams = new Dictionary<string, object>();
            sqlParams.Add("UserId", userId);
            result = ExecuteAndReturnIdentity(@"SELECT COUNT (DISTINCT VisualUnitId) FROM UserVisualUnit
							   WHERE (MyFav = 1 OR IncludeInEmail in ('Y', 'D', 'W', 'M')) AND UserId = @UserId ", sqlParams);
            return result;
        }

        /// <summary>
        /// True when any user, of any share type, is still linked to the dashboard.
        /// </summary>
        public static bool ReferenceFound_DeleteUserDashBoards(int dashBoardId)
        {
            Dictionary<string, object> sqlParams = new Dictionary<string, object>();
            sqlParams.Add("DashBoardId", dashBoardId);
            int count = ExecuteAndReturnIdentity(@"SELECT COUNT(Id) FROM UserDashBoard 
							WHERE DashBoardId = @DashBoardId ", sqlParams);

            if (count >= 1)
            { return true; }
            return false;
        }

        /// <summary>
        /// Lists every other user's link to the dashboard with its share type, leaving out userId's
        /// own row.
        /// </summary>
        public static List<DTO_ShareUserInfo> GetDeleteUserDashBoardsReference(int dashBoardId, int userId)
        {
            string sql = @"SELECT UserId, ShareType FROM UserDashBoard 
							WHERE DashBoardId = @DashBoardId 
							AND UserId <> @UserId ";

            Dictionary<string, object> sqlParams = new Dictionary<string, object>();
            sqlParams.Add("DashBoardId", dashBoardId);
            sqlParams.Add("UserId", userId);

            List<DTO_ShareUserInfo> reference = Query<DTO_ShareUserInfo>(sql, sqlParams);

            return reference;
        }

        #region dashboard changes operations
        /// <summary>
        /// Assigns display orders from 10 upward in list order, with one UPDATE per entry. For
        /// example, ["7","3"] gives dashboard 7 order 10 and dashboard 3 order 11.
        /// </summary>
        public static bool ReorderUserDashBoards(int userId, List<string> dashBoardIds)
        {
            string sql = string.Empty;
            int order = 10;
            foreach (string dashid in dashBoardIds)
            {
                sql = @"UPDATE UserDashBoard SET 
						DisplayOrder = @DisplayOrder 
						WHERE UserId = @UserId 
						AND DashBoardId = @DashBoardId ";

                Dictionary<string, object> sqlParams = new Dictionary<string, object>();
                sqlParams.Add("DisplayOrder", order);
                sqlParams.Add("UserId", userId);
                // "NaN" is bound as null. DashBoardId = NULL matches no row, but the entry still
                // consumes an order number.
                sqlParams.Add("DashBoardId", dashid == "NaN" ? null : dashid);

                Execute(sql, sqlParams, 0);
                order++;
            }

            // Returns true once the loop finishes, whatever row counts Execute reported.
            return true;
        }

        /// <summary>
        /// Update last accessed on.
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="dashBoardId"></param>
        /// <param name="lastAccessedOn"></param>
        /// <returns></returns>
        public static int SetUserDashBoardLastAccessedOn(int userId, int dashBoardId, DateTime lastAccessedOn)
        {
            Dictionary<string, object> sqlParams = new Dictionary<string, object>();
            sqlParams.Add("UserId", userId);
            sqlParams.Add("DashBoardId", dashBoardId);
            sqlParams.Add("LastAccessedOn", lastAccessedOn);

            int num = Execute(@"UPDATE UserDashBoard 
                            SET LastAccessedOn = @LastAccessedOn								
							WHERE UserId = @UserId
							AND DashBoardId = @DashBoardId ", sqlParams, 0);
            return num;
        }

        /// <summary>
        /// Update Dashboard by any additional roles.
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="roles"></param>
        /// <returns></returns>
        public static bool UpdateDashboardsByAdditionalRoles(int userId, List<int> roles, DTO_User userContext)
        {
            bool success = false;
            try
            {
                string sql = string.Empty;
                // A null or empty role list runs no SQL and still returns true.
                if (roles != null && roles.Count > 0)
                {
                    foreach (int roleid in roles)
                    {
                        // The NOT IN check covers every existing row of the user, of any share
                        // type. It is re-evaluated per statement, so a dashboard added for an
                        // earlier role in the list is skipped for later roles.
                        sql = @"Insert into dbo.UserDashBoard(UserId, DashBoardId, DisplayOrder, ShareType, SharedBy, SharedOn, LastAccessedOn,roleId)
                        select @UserId, DashBoardId, 999 , 'ByRole', @SharedBy , GETDATE(), NULL,@roleId
                        from RoleDashBoard where DashBoardId not in (select DashBoardId from UserDashBoard where UserId = @UserId) and RoleId=@roleId;";

                        Dictionary<string, object> sqlParams = new Dictionary<string, object>();
                        sqlParams.Add("UserId", userId);
                        sqlParams.Add("SharedBy", userContext.Id);
                        sqlParams.Add("roleId", roleid);
                        Stopwatch stopwatch = new Stopwatch();
                        stopwatch.Start();
                        Execute(sql, sqlParams, 0);
                        stopwatch.Stop();
                        TracerHelper.DBPerf(string.Format("Method UpdateDashboardsByAdditionalRoles| {0}", stopwatch.Elapsed.ToString()), "Platform", "UpdateDashboardsByAdditionalRoles");
                    }
                }
                success = true;
            }
            catch (Exception ex)
            {
                // Any exception is logged and turned into a false return. Inserts already executed
                // for earlier roles are not undone here.
                ErrorHandler.AppHandleError(ex, "Userid ->" + userId.ToString() + "<-");
                TracerHelper.DBPerf(string.Format("exception UpdateDashboardsByAdditionalRoles for UserId: {0} failed. | Exp: {1}", userId, ex.ToString()), "Platform", "UpdateDashboardsByAdditionalRoles");
            }

            return success;
        }

        /// <summary>
        /// verify that the user has access to the worksapce.
        /// </summary>
        /// <param name="wsid"></param>
        /// <returns></returns>
        public static bool CheckIfWorkSpacesIsAccessible(string wsid,int userId)
        {
            //lets verify that user has access to the worksapce.
                string sql = @"SELECT COUNT(*)                                         
                         FROM UserDashBoard UDB
                         INNER JOIN DashBoard DB ON UDB.DashBoardId = DB.Id
                         WHERE UDB.UserId = @UserId
                         AND DB.DashBoardGuid = @DashBoardGUID
                         AND DB.Deleted = 'N'";

            Dictionary<string, object> sqlParams = new Dictionary<string, object>();
            sqlParams.Add("DashBoardGUID",wsid);
            sqlParams.Add("UserId", userId);

            List<int> result = Query<int>(sql, sqlParams);
            // FirstOrDefault yields 0 if Query returns no rows, which also gives false.
            int found = result.FirstOrDefault();
            if (found > 0) return true;
            
            return false;
        }
        #endregion


    }
}
