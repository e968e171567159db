/*
 * Reads and writes user accounts, sign-in tokens, password-link tokens and per-user attribute rows
 * in SQL, and keeps two process-wide caches: user_cache keyed by user id and auth_cache keyed by
 * token string. Initialize must run before anything else. It binds DTO_User's lazy loaders to this
 * class, creates or extends the tables, purges old password-link rows and creates both caches,
 * which most methods use without a null check. Lookups try a cache first, then query Users and map
 * the row through SetUserInfo, which also puts the mapped object into user_cache. Writers update
 * the database and then either patch the cached object in place or evict it, so the next lookup
 * rebuilds it.
 */
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;
using System.Diagnostics;
using System.Linq;

namespace ValtaTo.DataLayer
{
    /// <summary>
    /// Most members are static and share the two caches. GetAllAdministrators,
    /// GetUsers_UserStatusList, GetUsers_Role, EditUser, UpdateSettingsUserAccount and
    /// ClearUserAttributeTable are instance methods, so callers need a UserDAL object for those,
    /// which the empty public constructor provides.
    /// </summary>
    public class UserDAL : BaseDAL
    {
        /// <summary>
        /// Maps user id to the DTO_User object handed to callers. Callers share these objects, so
        /// the in-place edits made by the update methods are visible to every holder. The
        /// dictionary is created in Initialize, and most readers assume it exists.
        /// </summary>
        protected static ConcurrentDictionary<int, DTO_User> user_cache;
        /// <summary>
        /// Maps an auth token to the DTO_User it resolved to when it was first cached. SetUserInfo
        /// puts new objects into user_cache, so an entry here can point at an earlier object than
        /// user_cache holds for the same id.
        /// </summary>
        protected static ConcurrentDictionary<string, DTO_User> auth_cache;
        const string CreateNewUser_sql = @"INSERT INTO Users (EmailAddress, EmailGuid, FirstName, LastName, Password, UserStatus, 
							 RoleId, UserTypeId, NationalProviderID, OrganizationName, CreatedOn, ConfirmedOn, 
							 ApprovedOn, ApprovedComment, RejectedOn, RejectedComment, DeletedOn, DeletedComment, 
							 LastUpdatedOn, LastSignInOn, ProviderId, LastNotificationVisitOn, AllowDataExport, LastPasswordUpdatedOn,
                             AllowPatientLookup, AllowDataFix, AllowUserNote, AllowActivePanel,ExternalUserId,ExternalUserEmail,secId,samAccountName) 
							 VALUES ( 
							 @Emailaddress, @EmailGuid, @FirstName, @LastName, @Password, @UserStatus, 
							 @RoleId, @UserTypeId, @NationalProviderID, @OrganizationName, @CreatedOn, @ConfirmedOn, 
							 @ApprovedOn, @ApprovedComment, @RejectedOn, @RejectedComment, @DeletedOn, @DeletedComment, 
							 @LastUpdatedOn, @LastSignInOn, @ProviderId, @LastNotificationVisitOn, @AllowDataExport, @LastPasswordUpdatedOn, 
                             @AllowPatientLookup, @AllowDataFix, @AllowUserNote, @AllowActivePanel,@ExternalUserId,@ExternalUserEmail,@secId,@samAccountName); SELECT CAST(scope_identity() AS INT)";

        public UserDAL() { }

        /// <summary>
        /// The steps must run in this order: delegates first, then schema, then the password-link
        /// purge (which needs its table), then the caches.
        /// </summary>
        public static void Initialize(string moreinfo)
        {
            // Stores this class's loaders in DTO_User's static delegate fields, so a DTO_User can
            // obtain its attribute list, feature-security set and full role list through them.
            DTO_User.deferredbindinggogetualist = ForceGetUserAttributes;
            DTO_User.deferredbindingGetFeatureSecurity = ForceGetUserFeatureSecurity;
            DTO_User.deferredbindingGetAllUserRoles = ForceGetUserAllRoles;

            // Each schema call creates its table only when missing, so Initialize can run against
            // an existing database.
            SchemaInitDAL.CreateUserTypeTable();
            SchemaInitDAL.Initialize_UsersSchema();
            SchemaInitDAL.Initialize_LocationSchema();
            SchemaInitDAL.CreateInviteTable();
            MetaDataDAL.Initialize_DefaultFiltersSchema();
            CreateAuthTokenTable();
            // UserPassDetails has to exist before ClearUserPassDetails runs its DELETE on the next
            // line.
            UserPasswordLink();
            ClearUserPassDetails();
            // The null checks mean a repeated Initialize keeps the current cache contents instead
            // of discarding them.
            if (user_cache == null)
            {
                
                user_cache = new ConcurrentDictionary<int, DTO_User>();
            }
            if (auth_cache == null)
            {
                auth_cache = new ConcurrentDictionary<string, DTO_User>();
            }
            
        }
        
                
        /// <summary>
        /// Creates the UserAuthTokens table, if needed.
        /// </summary>
        public static void CreateAuthTokenTable()
        {
            // check_create_table receives the table name and the full CREATE script. Available is
            // part of the CREATE, so the check_add_column calls below only change tables created
            // without those columns.
            SchemaInitDAL.check_create_table("UserAuthTokens", @"
                SET ANSI_NULLS ON
                SET QUOTED_IDENTIFIER ON
                CREATE TABLE [dbo].[UserAuthTokens](
	                [_key] [int] IDENTITY(1,1) NOT NULL,
	                [AuthToken] [nvarchar](4000) NOT NULL,
	                [UserId] [int] NOT NULL,
                    [Available] [bit] NOT NULL DEFAULT (1),
                	[ts_created] [datetime] NOT NULL DEFAULT (getdate())
                ) ON [PRIMARY]
                ");
            string addscript = @"ALTER TABLE [dbo].[UserAuthTokens]
                                      ADD [Available] bit NOT NULL default((1));";
            SchemaInitDAL.check_add_column("UserAuthTokens", "Available", addscript);

            addscript = @"ALTER TABLE [dbo].[UserAuthTokens]
                                      ADD [DeletedOn] DateTime NULL;";
            SchemaInitDAL.check_add_column("UserAuthTokens", "DeletedOn", addscript);
        }

        /// <summary>
        /// Holds one token per row with its user, creation time and Available flag. Upsert, Get,
        /// Delete and Clear below are the only readers and writers in this class.
        /// </summary>
        public static void UserPasswordLink()
        {

            SchemaInitDAL.check_create_table("UserPassDetails", " CREATE TABLE [dbo].[UserPassDetails]" +
                                  @"( [Id] [int] IDENTITY(1,1) NOT NULL,
                                 [Token] [nvarchar](1000) NOT NULL,
                                 [UserId] [int] NOT NULL,
                                 [CreatedOn] [datetime] NOT NULL DEFAULT (getdate()),
                                 [Available] [bit] NOT NULL  
                                  )");
        }

        /// <summary>
        /// Looks for the user's row with the expiry check turned off, so an expired row is
        /// overwritten rather than duplicated. An existing row gets the new token and a fresh
        /// CreatedOn, which restarts the 48-hour window GetUserPassDetails applies. Available is
        /// left unchanged on update, so a row found here (the lookup itself requires Available = 1)
        /// stays available. The method returns true whenever Execute does not throw.
        /// </summary>
        public static bool UpsertUserPassDetails(DTO_UserPassDetails upd)
        {
            DTO_UserPassDetails userDetail = GetUserPassDetails(upd, false);
            if (userDetail == null)
            {
                // The SQL names parameters @token, @userid, @createdOn and @available, while the
                // Args keys use other casing. Binding relies on parameter names matching
                // case-insensitively.
                string sql = $@" INSERT INTO[dbo].[UserPassDetails] ([Token],[UserId],[CreatedOn],[Available]) 
                        VALUES (@token, @userid,@createdOn,@available)  ";
                Dictionary<string, object> Args = new Dictionary<string, object>();
                Args["token"] = upd.AppGUID;
                Args["UserId"] = upd.userId;
                // CreatedOn comes from the application clock (DateTime.Now), but the expiry test
                // uses the database's GETDATE(). The 48-hour and 20-day windows therefore assume
                // both clocks agree.
                Args["CreatedOn"] = DateTime.Now;
                Args["Available"] = true;
                Execute(sql, Args);
            }
            else
            {
                string sql = $@" Update UserPassDetails set Token=@token,CreatedOn=@CreatedOn where UserId=@UserId ";
                Dictionary<string, object> Args = new Dictionary<string, object>();
                Args["token"] = upd.AppGUID;
                Args["CreatedOn"] = DateTime.Now;
                Args["UserId"] = upd.userId;
                Execute(sql, Args);
            }

            return true;
        }

        /// <summary>
        /// Builds the filter step by step. Only rows with Available = 1 match. A userId of -1 drops
        /// the user filter, so any user's row can be returned. With checkExpiry, only rows created
        /// within the last 48 hours by the database clock are kept. The token itself is never
        /// compared here; callers get AppGUID back and compare it themselves. Returns null when
        /// nothing matches.
        /// </summary>
        public static DTO_UserPassDetails GetUserPassDetails(DTO_UserPassDetails upd, bool checkExpiry = true)
        {
            string sql = @"Select Token as AppGUID, UserId as UserId  From UserPassDetails where Available=@Available ";

            Dictionary<string, object> Args = new Dictionary<string, object>() { { "Available", true } };

            if (upd.userId != -1)
            {
                sql += " AND UserId = @UserId";
                Args["UserId"] = upd.userId;
            }
            
            if(checkExpiry)
            {
                sql += " AND CreatedOn >= DATEADD(HOUR, -48, GETDATE()) ";
            } 

            // Only the first row is returned. With userId -1 and several candidate rows, which one
            // comes first is unspecified because the query has no ORDER BY.
            return Query<DTO_UserPassDetails>(sql, Args).FirstOrDefault();
        }

        /// <summary>
        /// Removes every UserPassDetails row for the user, whatever its Available or age. The
        /// method returns true unless Execute throws.
        /// </summary>
        public static bool DeleteUserPassDetails(DTO_UserPassDetails upd)
        {
            string sql = @$" Delete  From UserPassDetails  where UserId=@UserId";

            Dictionary<string, object> Args = new Dictionary<string, object>() {{ "UserId", upd.userId } };
 
            Execute(sql, Args);

            return true;
        }
        /// <summary>
        /// Deletes rows created more than 20 days ago by the database clock. Initialize runs it at
        /// startup.
        /// </summary>
        public static bool ClearUserPassDetails()
        {
            string sql = @$" Delete  From UserPassDetails  where CreatedOn < DATEADD(DAY, -20, GETDATE())";
            
            Execute(sql);

            return true;
        }
        /// <summary>
        /// Turns one Users row into a DTO_User. It resolves the primary role through RoleDAL,
        /// parses the status and type enums, normalises loose numeric and boolean columns, and
        /// loads preferences. It then replaces the user's entry in user_cache. Every call therefore
        /// costs a role lookup and a preference lookup, and any method that maps rows through here
        /// also refreshes the cache.
        /// </summary>
        public static DTO_User SetUserInfo(DTO_UserTable userInfo)
        {
            DTO_User userContext = new DTO_User();
            userContext.Id = userInfo.Id;
            userContext.EmailAddress = userInfo.EmailAddress;
            userContext.EmailGuid = userInfo.EmailGuid;
            userContext.FirstName = userInfo.FirstName;
            userContext.LastName = userInfo.LastName;
            userContext.PrimaryRole = RoleDAL.GetRole(userInfo.RoleId);
            // RoleId is copied from the resolved role rather than from the row, so RoleDAL.GetRole
            // must return a role object for the stored RoleId.
            userContext.RoleId = userContext.PrimaryRole.Id;
            // UserStatus is stored as text, and UserTypeId goes through EnumParse with an extra
            // false argument. Both end up as enum values on the object.
            userContext.UserStatusId = EnumParse<UserStatus>(userInfo.UserStatus);
            userContext.UserTypeNum = EnumParse<UserType>(userInfo.UserTypeId, false);
            userContext.NationalProviderID = userInfo.NationalProviderID;
            userContext.OrganizationName = userInfo.OrganizationName;
            userContext.CreatedOn = userInfo.CreatedOn;
            userContext.ConfirmedOn = userInfo.ConfirmedOn;
            userContext.ApprovedOn = userInfo.ApprovedOn;
            userContext.ApprovedComment = userInfo.ApprovedComment;
            userContext.RejectedOn = userInfo.RejectedOn;
            userContext.RejectedComment = userInfo.RejectedComment;
            userContext.DeletedOn = userInfo.DeletedOn;
            userContext.DeletedComment = userInfo.DeletedComment;
            userContext.LastUpdatedOn = userInfo.LastUpdatedOn;
            userContext.LastSignInOn = userInfo.LastSignInOn;
            userContext.ProviderId = ConvertToInt32(userInfo.ProviderId);
            userContext.LastNotificationVisitOn = userInfo.LastNotificationVisitOn;
            userContext.AllowDataExport = ConvertToBool(userInfo.AllowDataExport);
            userContext.AllowPatientLookup = ConvertToBool(userInfo.AllowPatientLookup);
            userContext.AllowDataFix = ConvertToBool(userInfo.AllowDataFix);
            userContext.AllowUserNote = ConvertToBool(userInfo.AllowUserNote);
            userContext.AllowActivePanel = ConvertToBool(userInfo.AllowActivePanel);
            userContext.DomainSlashUserid = userInfo.DomainSlashUserid;
            userContext.ExternalUserEmail = userInfo.ExternalUserEmail;
            userContext.ExternalUserId = userInfo.ExternalUserId;
            userContext.secId = userInfo.secId;
            userContext.samAccountName = userInfo.samAccountName;
            userContext.ForceUserToChangePassword = userInfo.ForceUserToChangePassword;
            // The stored integer is cast straight to DisplayMode. An out-of-range value becomes an
            // unnamed enum value rather than an error.
            userContext.DisplayMode = (DisplayMode)userInfo.DisplayMode;
            userContext.userprefs = UserPreferencesDAL.GetUserPreferenceObject(userContext.Id);
            userContext.Location = userInfo.Location;
            userContext.AllowUserProxy = userInfo.AllowUserProxy;
            // Personalization is reset on every fresh mapping and is not carried over from the
            // previous cache entry.
            userContext.personalizationInfo = null;
            userContext.ReleasePopupShown = userInfo.ReleasePopupShown;
            userContext.LockedTime = userInfo.LockedTime;
            userContext.FailedLoginAttempts = userInfo.FailedLoginAttempts;


            // The old cache entry is removed first so its proxyMasterUserName can be carried into
            // the new object. This keeps a user who is being proxied marked as such when their row
            // is reloaded.
            DTO_User looksforproxy = null;
            user_cache.TryRemove(userContext.Id, out looksforproxy);
            userContext.proxyMasterUserName = looksforproxy != null ? looksforproxy.proxyMasterUserName : userContext.proxyMasterUserName;
            // TryAdd does nothing if another thread inserted the same id between the remove and
            // this add. In that case the returned object is not the one held in the cache.
            user_cache.TryAdd(userContext.Id, userContext);

            return userContext;
        }

        /// <summary>
        /// A null search returns every Approved user. Otherwise the trimmed text must appear
        /// anywhere in FirstName or LastName, or equal DisplayName exactly. Only Id, FirstName,
        /// LastName and EmailAddress are selected, and the results are not cached. Example: " ann "
        /// becomes "ann" and matches "Joanna" or "Hannah". An all-space search trims to "", which
        /// LIKE '%%' treats as matching every non-null name.
        /// </summary>
        public static List<DTO_User> GetSimpleFilteredUserList(string searchstring)
        {
            string sql = null;
            Dictionary<string, object> Args = null;
            if (searchstring != null)
            {
                searchstring = searchstring.Trim();
                sql =
                           @" SELECT Id, FirstName, LastName, EmailAddress
                                                         FROM  Users 
                                                         WHERE UserStatus = 'Approved' AND (FirstName LIKE '%' + @searchstring + '%' OR LastName LIKE '%' + @searchstring + '%'  OR DisplayName=@searchstring) ORDER BY LastName, FirstName ";
                Args = new Dictionary<string, object>() { { "searchstring", searchstring } };
            }
            else {

                sql =
                          @" SELECT Id, FirstName, LastName, EmailAddress
                                                         FROM  Users 
                                                         WHERE UserStatus = 'Approved' ORDER BY LastName, FirstName ";
            }
            List<DTO_User> userInfoTable = Query<DTO_User>(sql, Args);


            return userInfoTable;
        }

        /// <summary>
        /// Unless forcerefreshCache is set, a cached user is returned without touching the
        /// database. On a miss, the row is read by id and mapped through SetUserInfo, which caches
        /// it. An id with no row yields null and is not cached, so repeated misses query again each
        /// time. The shallow argument does not change what this method does.
        /// </summary>
        public static DTO_User GetUserInfo(int userId, bool forcerefreshCache = false, bool shallow = true)
        {
            DTO_User userContext = null;

            // attempting to retrieve userContext from the cache
            if (!forcerefreshCache)
            {
                bool foundincache = user_cache.TryGetValue(userId, out userContext);
                if (foundincache)
                    return userContext;
            }

            // Since unable to retrieve userContext from cache, access the user table to
            // retrieve the user information
            string sql = @"SELECT * FROM Users
							WHERE Id = @Id";

            Dictionary<string, object> Args = new Dictionary<string, object>()
			{
				{ "Id", userId }
			};
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            DTO_UserTable userInfo = Query<DTO_UserTable>(sql, Args).FirstOrDefault();
            stopwatch.Stop();
            userContext = null;
            if (userInfo != null)
            {
                userContext = SetUserInfo(userInfo);
            }
            return userContext;
        }
      

        /// <summary>
        /// Finds cached users whose primary role, or any role in GetAllRoles, has RoleId. It clears
        /// their attribute and feature-security caches so both are rebuilt on next use. Users who
        /// are not cached are unaffected. Nothing is written to the database here, and the fsList
        /// and addFeature arguments do not change which users are reset.
        /// </summary>
        public static void UpdateUserCachePrivileges_ByRoleId(int RoleId, List<DTO_FeatureSecurity> fsList, bool addFeature)
        {
            try
            {
                if (user_cache != null)
                {

                    // && binds tighter than ||, so a user matches if (roles is non-null and any
                    // role has RoleId) or the primary role has RoleId. Example: primary role 3
                    // with extra roles [5, 8] matches RoleId 5 through the first test and RoleId 3
                    // through the second. GetAllRoles is evaluated twice per user.
                    List<DTO_User> foundUsers = user_cache.Values.Where(user => user != null && (user.GetAllRoles() != null && user.GetAllRoles().Any(role => role != null && role.Id == RoleId) || (user.PrimaryRole != null && user.PrimaryRole.Id == RoleId))).ToList();

                    foreach (DTO_User user in foundUsers)
                    {
                        user.SetUserAttributes(null);
                        user.SetFeatureSecurity(null);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// A cache hit returns immediately without consulting UserAuthTokens. A token deleted or
        /// marked in the database keeps resolving until it is removed from auth_cache. On a miss,
        /// the token must exist with Available = 1. The user is then loaded through GetUserInfo
        /// (cache first) and remembered under the token. A null authkey throws from TryGetValue.
        /// </summary>
        public static DTO_User GetUserInfoByAuthToken(string authkey)
        {
           
            DTO_User user = null;

            if (auth_cache != null)
                if (auth_cache.TryGetValue(authkey, out user))
                {
                    return user;
                }

            string sql = @" SELECT UserId FROM UserAuthTokens WHERE AuthToken = @AuthToken and Available=1";
            Dictionary<string, object> param = new Dictionary<string, object>()
			{
				{ "AuthToken", authkey }
			};

            // The query returns a single int column. An empty result gives FirstOrDefault's 0,
            // which the next check treats as "token not found".
            int userId = Query<int>(sql, param).FirstOrDefault();
            user = null;

            if (userId != 0)
            {
                user = GetUserInfo(userId);
                // If GetUserInfo finds no user row, user is null and the null is cached under this
                // token. Later calls then return null from the cache without querying.
                if (auth_cache != null)
                    auth_cache.TryAdd(authkey, user);
            }

            return user;
        }

        /// <summary>
        /// Refuses unknown users by throwing before any insert. The new row takes its Available = 1
        /// and ts_created defaults from the table. The token is cached only when the insert reports
        /// at least one row; zero affected rows throws. TryAdd leaves an existing cache entry for
        /// the same token untouched.
        /// </summary>
        public static bool AddAuthToken(string authkey, int userId)
        {
            DTO_User userContext = GetUserInfo(userId);
            if (userContext == null)
            {
                Exception ex = new Exception("Cannot Retrieve User Context for userid " + userId.ToString());
                throw ex;
            }
            string sql = @" INSERT INTO[dbo].[UserAuthTokens] ([AuthToken],[UserId]) VALUES (@authtoken, @userid) ";
            Dictionary<string, object> Args = new Dictionary<string, object>()
			{
				{ "authtoken", authkey },
				{ "userid", userId }
			};
            if (Execute(sql, Args) > 0)
            {
                if (auth_cache != null)
                    auth_cache.TryAdd(authkey, userContext);
            }
            else
                throw new Exception("Cannot assign authentication token to user id +" + userId.ToString());
            return true;
        }

        /// <summary>
        /// The OR in the DELETE removes this token and also every other token belonging to userId,
        /// which ends all of that user's sessions. The cache is then purged by token key and also
        /// by every entry whose user has the same id.
        /// </summary>
        public static void RemoveAuthToken(string authkey, int userId)
        {
            string sql = @" Delete from USerAuthTokens where AuthToken = @authtoken or UserId = @userid ";
            Dictionary<string, object> Args = new Dictionary<string, object>()
			{
				{ "authtoken", authkey },
				{ "userid", userId }
			};
            Execute(sql, Args);
            if (auth_cache != null)
            {
                auth_cache.TryRemove(authkey, out _);
                // The matching keys are copied with ToList before removal, so the cache is not
                // modified while the query over it is being enumerated.
                foreach (string key in auth_cache.Where(item => item.Value != null && item.Value.Id == userId).Select(item => item.Key).ToList())
                    auth_cache.TryRemove(key, out _);
            }
        }

        /// <summary>
        /// By default the token is only stamped with DeletedOn. The row keeps Available = 1 and the
        /// cache entry stays, so the token still resolves until CleanupAuthTokens removes it after
        /// five minutes. With forceSignOut, and only when auth_cache exists, the token is evicted
        /// at once and its row is deleted outright.
        /// </summary>
        public static void RemoveToken(string authkey, bool forceSignOut = false)
        {
            string sql = @" Update UserAuthTokens set DeletedOn = GetDate() from UserAuthTokens where AuthToken = @authtoken ";
            Dictionary<string, object> Args = new Dictionary<string, object>()
             {
                 { "authtoken", authkey }
             };
            if (forceSignOut && auth_cache != null)
            {
                auth_cache.TryRemove(authkey, out _);
                sql = @" Delete from UserAuthTokens where AuthToken = @authtoken";

            }
            Execute(sql, Args);

        }

        /// <summary>
        /// Collects tokens whose DeletedOn is more than five minutes old, evicts them from the
        /// cache, then deletes their rows in one statement. Nothing is executed when no token
        /// qualifies.
        /// </summary>
        public static void CleanupAuthTokens()
        {
            string sql = @" select AuthToken from UserAuthTokens where DeletedOn is not NULL and DeletedOn < DATEADD(minute, -5, GETDATE()) ";
            List<string> tokensToRemove = Query<string>(sql, null);

            // Builds a quoted IN list with single quotes doubled inside each token. Example:
            // tokens abc and x'y become 'abc','x''y'. An empty list yields "", which skips the
            // DELETE below.
            string strtokensToRemove = tokensToRemove.Count > 0 ? "'" + string.Join("','", tokensToRemove.Select(token => token.Replace("'", "''"))) + "'" : "";
            if (auth_cache != null)
            {
                tokensToRemove.ForEach(authkey =>
                {
                    auth_cache.TryRemove(authkey, out _);
                });
            }
            if (!string.IsNullOrEmpty(strtokensToRemove))
            {
                sql = @" Delete from UserAuthTokens where AuthToken IN(" + strtokensToRemove + ")";
                Execute(sql, null);
            }
        }

        /// <summary>
        /// Empties only the in-memory token cache; UserAuthTokens rows are untouched, so tokens
        /// still marked Available resolve again from the database on next lookup. It dereferences
        /// auth_cache directly, so Initialize must have run.
        /// </summary>
        public static void RemoveAllToken()
        {
            auth_cache.Clear();
        }

        /// <summary>
        /// Delegates to the user object, from the cache or freshly loaded through GetUserInfo,
        /// which also caches it. The user must exist: a missing row leaves userContext null and the
        /// second branch dereferences it. A specificmetadataid of 0 asks for all attributes.
        /// </summary>
        public static List<DTO_UserAttribute> GetUserAttributes(int userId, int specificmetadataid = 0)
        {
            DTO_User userContext = null;
            bool bfoundcached = user_cache.TryGetValue(userId, out userContext);
            if (bfoundcached)
            {
                return userContext.GetUserAttributes(specificmetadataid);
            }
            else
            {
                userContext = GetUserInfo(userId, forcerefreshCache: false, shallow: true);
                return userContext.GetUserAttributes(specificmetadataid);
            }
        }

        /// <summary>
        /// Retrieves a list of values for a specific metadataid(MetaDataId) associated with user (UserId)
        /// </summary>
        /// <param name="userId">Retrieves the Userid</param>
        /// <returns>list of user attributes</returns>
        public static List<DTO_UserAttribute> ForceGetUserAttributes(int userId, int specificmetadataid = 0)
        {
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            string sql = @" SELECT DISTINCT ua.MetaDataId as MetaDataId, ua.KeyValue as KeyValue, m.FieldName as FieldName, m.ShowInManagerUserSettings as ShowInManagerUserSettings_bool,m.ShowInUserSettings as ShowInUserSettingsBool
                                        FROM UserAttributes ua
                                        inner join Metadata m on m.Fieldkey = ua.MetaDataId
			WHERE UserId = @Id";
            // Appends a synthetic row for the StaffMetadata id, carrying the user's own id as
            // KeyValue. Because that second SELECT has no FROM, the union always returns at least
            // one row. UNION also removes duplicate rows, takes its column names from the first
            // SELECT, and applies the ORDER BY to the combined result.
            sql = $" {sql} UNION SELECT { (int)Helper.MetaData.StaffMetadata} as MetaDataId, {userId } as KeyValue, 'Audited User' as FieldName, 'N' as ShowInManagerUserSettings,'Y' as ShowInUserSettings ORDER BY MetaDataId, KeyValue ";

            Dictionary<string, object> Args = new Dictionary<string, object>() { { "Id", userId } };
            int metaDataId = 0;
            int resultMetaDataId = 0;
            string metaDataName = string.Empty;
            DTO_UserAttribute attribute = null;
            DTO_UserAttribute dto_attribute = null;

            List<DTO_UserAttribute> attributeList = new List<DTO_UserAttribute>();


            List<DTO_MetaData> submetadataitems = null;

            // Because of the synthetic row, the Count > 0 branch below is always entered.
            List<DTO_UserAttributeRow> userAttributes = Query<DTO_UserAttributeRow>(sql, Args);
            if (userAttributes.Count > 0)
            {
                foreach (DTO_UserAttributeRow p in userAttributes)
                {
                    resultMetaDataId = p.MetaDataId;
                    metaDataName = p.FieldName;

                    // The closure is looked up for metaDataId, which still holds the previous
                    // group's id at this point. Its items are only used on the row where the id
                    // changes.
                    submetadataitems = MetaDataDAL.GetClosureListForMetadata(metaDataId);
                    if (metaDataId != resultMetaDataId)
                    {
                        if (submetadataitems != null)
                        {
                            submetadataitems.ForEach(submetadata =>
                            {
                                dto_attribute = new DTO_UserAttribute();
                                dto_attribute.MetaDataId = submetadata.FieldKey;
                                dto_attribute.FieldName = submetadata.FieldName;
                                // The closure copy shares the same List<int> instance as the
                                // finished group, not a copy. Changing either list later changes
                                // both.
                                dto_attribute.KeyValues = attribute.KeyValues;

                                attributeList.Add(dto_attribute);
                            });
                        }
                        // A new group starts here: its MetaDataId, FieldName and visibility flags
                        // come from the first row of the group, and later rows only add key
                        // values.
                        attribute = new DTO_UserAttribute();
                        attribute.MetaDataId = resultMetaDataId;
                        attribute.FieldName = metaDataName;
                        attribute.KeyValues = new List<int>();

                        attribute.managerAttribute = ConvertToBool(p.ShowInManagerUserSettings_bool);
                        attribute.showInUserSettings = ConvertToBool(p.ShowInUserSettingsBool);
                        attributeList.Add(attribute);
                        metaDataId = resultMetaDataId;
                    }
                    // Every row, including the first of its group, adds its KeyValue to the
                    // current attribute's list as an int.
                    attribute.KeyValues.Add(Convert.ToInt32(p.KeyValue));
                }
                // The loop only expands the previous group's closure on an id change, so the final
                // group's closure is added here after the loop.
                submetadataitems = MetaDataDAL.GetClosureListForMetadata(metaDataId);
                if (submetadataitems != null)
                {
                    submetadataitems.ForEach(submetadata =>
                    {
                        dto_attribute = new DTO_UserAttribute();
                        dto_attribute.MetaDataId = submetadata.FieldKey;
                        dto_attribute.FieldName = submetadata.FieldName;
                        dto_attribute.KeyValues = attribute.KeyValues;

                        attributeList.Add(dto_attribute);
                    });
                }

            }

            foreach (DTO_UserAttribute ua in attributeList)
            {
                // Display text is resolved for every attribute, including the closure copies, from
                // its own metadata id and key values.
                ua.displaytextandkeyset = MetaDataDAL.GetDisplayTextFromKeySet(ua.MetaDataId, "", ua.KeyValues);
            }

            List<DTO_UserAttribute> list;
            // Filtering by specificmetadataid happens only after the full list is built, so a
            // filtered call does the same database work as an unfiltered one. Only the unfiltered
            // path logs its timing.
            if (specificmetadataid == 0)
            {
                stopwatch.Stop();
                TracerHelper.Info($"Force GET UserAttributes TimeTaken-stop clock {stopwatch.Elapsed.ToString()}:UserId {userId.ToString()}:MetadataId {specificmetadataid.ToString()}", userId.ToString());
                list = attributeList;
            }
            else list = attributeList.Where(attr => attr.MetaDataId == specificmetadataid).ToList();
            return list;
        }


        /// <summary>
        /// Retrieve the data associated with a specific metadataid
        /// </summary>
        /// <param name="userId">User for which to retrieve the data</param>
        /// <param name="specificmetadataid">metadataid </param>
        /// <returns></returns>
        public static List<DTO_FilterValue> GetAttributeValuesForMetadataId(int userId, int specificmetadataid = 0)
        {
            string sql;
            sql = @"SELECT Distinct  MetaDataId as MetaDataId, KeyValue as KeyValue
                                        FROM UserAttributes WHERE MetadataId = @MetadataId and
                                         UserId = @Id";
            
            Dictionary<string, object> Args = new Dictionary<string, object>() { { "Id", userId } , { "MetadataId", specificmetadataid } };
            List<DTO_FilterValue> listOfFilterValues = null;
           
            
            List<DTO_UserAttributeRow> userAttributes = Query<DTO_UserAttributeRow>(sql, Args);
            if (userAttributes != null && userAttributes.Count > 0)
            {
                // Each row's KeyValue is cast to int. Select keeps the row count, so the list is
                // non-empty whenever the rows were.
                List<int> setOfKeyValues = userAttributes.Select(x => (int)x.KeyValue).ToList();
                if(setOfKeyValues != null && setOfKeyValues.Count > 0)
              
                return MetaDataDAL.GetDisplayTextFromKeySet(specificmetadataid, "", setOfKeyValues);
            }
            return null;
            
        }

        /// <summary>
        /// Scans every cached user for an exact EmailGuid match, which is a linear walk over the
        /// cache. Enumerating a ConcurrentDictionary is allowed while other threads modify it, but
        /// may miss concurrent changes. On a miss, the Users row is read and mapped through
        /// SetUserInfo, which caches it.
        /// </summary>
        public static DTO_User GetUserInfo_EmailGuid(string emailGuid)
        {
            DTO_User userFound = user_cache.Where(item => item.Value.EmailGuid == emailGuid).Select(item => item.Value).FirstOrDefault();

            if (userFound != null)
                return userFound;
            string sql = @"SELECT * FROM Users 
							WHERE EmailGuid = @EmailGuid";

            Dictionary<string, object> Args = new Dictionary<string, object>()
			{
				{ "EmailGuid", emailGuid }
			};
            DTO_UserTable userRow = Query<DTO_UserTable>(sql, Args).FirstOrDefault();
            DTO_User userdata = null;
            if (userRow != null)
            {
                userdata = SetUserInfo(userRow);
            }
            return userdata;
        }

        /// <summary>
        /// Builds the set of permitted operations. Users of type ValtaTo start with every
        /// HLOperation except Proxy; everyone else starts with the union of the codes of all their
        /// roles. Include values are then added and exclude values removed, so an exclude wins over
        /// both. Example: roles grant {A,B}, include [C], exclude [B] gives {A,C}.
        /// </summary>
        public static HashSet<HLOperation> ForceGetUserFeatureSecurity(DTO_User usercontext)
        {
            HashSet<HLOperation> hsSet = new HashSet<HLOperation>();
            if (usercontext.UserTypeNum == UserType.ValtaTo)
            {
                // Enum.GetValues lists every defined HLOperation. Proxy is skipped here, but an
                // include attribute below can still add it.
                var list = Enum.GetValues(typeof(HLOperation)).Cast<HLOperation>().ToList();
                foreach (HLOperation code in list)
                {
                    // Backward compatibility patch 
                    if (!hsSet.Contains(code) && code != HLOperation.Proxy)
                        hsSet.Add(code);
                }
            }
            else
            {
                // GetAllRoles puts the primary role first, as ForceGetUserAllRoles builds it. Each
                // role in the list must be non-null and carry a non-null RoleSecurityCodes
                // collection.
                List<DTO_Role> roles = usercontext.GetAllRoles();
                foreach (var role in roles)
                {
                    foreach (DTO_FeatureSecurity code in role.RoleSecurityCodes)
                    {
                        if (!hsSet.Contains(code.SecEnum))
                        {
                            hsSet.Add(code.SecEnum);
                        }

                    }
                }
                if (!hsSet.Contains(HLOperation.Dashboard_Customize))
                    hsSet.Contains(HLOperation.Dashboard_Customize);
            }

            // The include and exclude lists are attribute values under the metadata ids held in
            // the IncludeSecurityMetadata and ExcludeSecurityMetadata app settings. Reading them
            // can load the user into the cache through GetUserAttributes. Each value is cast to
            // HLOperation without checking that it names a defined member.
            DTO_UserAttribute includeAttribute = GetUserAttributes(usercontext.Id, ConvertToInt32(AppSettingDAL.AppSettingValue("IncludeSecurityMetadata", "73", false)))
                                                 .FirstOrDefault();
            if (includeAttribute != null)
            {
                foreach (int internalscid in includeAttribute.KeyValues)
                {
                    hsSet.Add((HLOperation)internalscid);
                }
            }

            DTO_UserAttribute excludeAttribute = GetUserAttributes(usercontext.Id, ConvertToInt32(AppSettingDAL.AppSettingValue("ExcludeSecurityMetadata", "74", false)))
                                                 .FirstOrDefault();
            if (excludeAttribute != null)
            {
                foreach (int internalscid in excludeAttribute.KeyValues)
                {
                    hsSet.Remove((HLOperation)internalscid);
                }
            }

            return hsSet;
        }

        /// <summary>
        /// The list always starts with the primary role, followed by one RoleDAL.GetRole result per
        /// value of the additional-role attribute, whose metadata id comes from the
        /// AdditionalRoleMetadata app setting. No deduplication is done, so a role listed in the
        /// attribute that equals the primary role appears twice.
        /// </summary>
        public static List<DTO_Role> ForceGetUserAllRoles(DTO_User usercontext)
        {
            DTO_UserAttribute roleattr = usercontext.GetUserAttributes(ConvertToInt32(AppSettingDAL.AppSettingValue("AdditionalRoleMetadata", ((int)MetaData.RoleMetadata).ToString(), false)))
                                    .FirstOrDefault();
            List<DTO_Role> userRoles = new List<DTO_Role>();
            userRoles.Add(usercontext.PrimaryRole);
            if (roleattr != null)
            {
                foreach (int roleId in roleattr.KeyValues)
                {
                    userRoles.Add(RoleDAL.GetRole(roleId));
                }
            }
            return userRoles;
        }



        /// <summary>
        /// The cache check compares EmailAddress with exact, case-sensitive string equality, while
        /// the SQL comparison follows the column's collation. An address that differs only in
        /// letter case therefore misses the cache and is read from the database. Count() makes an
        /// empty cache skip the scan.
        /// </summary>
        public static DTO_User GetUserInfo_Email(string emailAddress)
        {

            DTO_User userFound = user_cache.Count() == 0 ? null :
                user_cache.Where(item => item.Value.EmailAddress == emailAddress).Select(item => item.Value).FirstOrDefault();

            if (userFound != null)
                return userFound;

            string sql = @"SELECT * FROM Users 
							WHERE EmailAddress = @EmailAddress";

            Dictionary<string, object> Args = new Dictionary<string, object>()
			{
				{ "EmailAddress", emailAddress }
			};
            DTO_UserTable userRow = Query<DTO_UserTable>(sql, Args).FirstOrDefault();

            DTO_User userdata = null;
            if (userRow != null)
            {
                userdata = SetUserInfo(userRow);
            }

            return userdata;
        }

        /// <summary>
        /// forceDB skips the cache scan and always reads the row. A row that is found, with or
        /// without forceDB, replaces the cached object through SetUserInfo.
        /// </summary>
        public static DTO_User GetUserInfo_ExternalSSO(string externalUserId, bool forceDB = false)
        {
            DTO_User userFound = !forceDB ? user_cache.Where(item => item.Value.ExternalUserId == externalUserId).Select(item => item.Value).FirstOrDefault() : null;

            if (userFound != null)
                return userFound;

            string sql = @"SELECT * FROM Users 
							WHERE ExternalUserId = @ExternalUserId";

            Dictionary<string, object> Args = new Dictionary<string, object>()
			{
				{ "ExternalUserId", externalUserId }
			};
            DTO_UserTable userRow = Query<DTO_UserTable>(sql, Args).FirstOrDefault();

            DTO_User userdata = null;
            if (userRow != null)
            {
                userdata = SetUserInfo(userRow);
            }

            return userdata;
        }



        /// <summary>
        /// Retrieves all the users from the database user table.
        /// </summary>
        /// <returns>List of user object</returns>
        public static List<DTO_User> GetAllUsers()
        {
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            string sql = @"SELECT * FROM Users 
						 ORDER BY FirstName, LastName ";
            List<DTO_UserTable> userInfoTable = Query<DTO_UserTable>(sql, null);
            List<DTO_User> listOfUsers = new List<DTO_User>();

            foreach (DTO_UserTable userInfo in userInfoTable)
            {
                listOfUsers.Add(SetUserInfo(userInfo));
            }
            stopwatch.Stop();
            TracerHelper.Info($"GetAllUsers:TimeTaken-{stopwatch.Elapsed.ToString()}");
            return listOfUsers;
        }
        /// <summary>
        /// Returns the raw rows as a DataSet. Nothing is mapped or cached, which makes it cheaper
        /// than GetAllUsers.
        /// </summary>
        public static DataSet GetAllUsersDataset()
        {
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            string sql = @"SELECT * FROM Users 
						 ORDER BY FirstName, LastName ";
            DataSet ds = Query(sql, null);
            stopwatch.Stop();
            TracerHelper.Info($"GetAllUsersDataSet:TimeTaken-{stopwatch.Elapsed.ToString()}");
            return ds;
        }

        /// <summary>
        /// Combines users whose primary role is the role named CustomerAdmin with users holding
        /// that role id in the role attribute whose metadata id comes from the RoleMetaData app
        /// setting. Concat does not remove duplicates, so a user matched both ways appears twice.
        /// </summary>
        public List<DTO_User> GetAllAdministrators()
        {
            int customerRoleId = RoleDAL.GetRoleInfo("CustomerAdmin");
            List<DTO_User> userInfo = GetUsers_Role(customerRoleId);
            string roleMetaData = AppSettingDAL.AppSettingValue("RoleMetaData", Convert.ToString(Convert.ToInt32(MetaData.RoleMetadata)), true);
            List<DTO_User> userInfoSecondary = GetUsers_AndRole(customerRoleId, roleMetaData);
            userInfo = userInfo.Concat(userInfoSecondary).ToList();
            return userInfo;
        }

        /// <summary>
        /// The inner query picks user ids by status. With searchLocationId &gt; 0, the inner join
        /// also requires an attribute with MetaDataId = metadatafieldkey and KeyValue =
        /// searchLocationId. The outer query adds the role name and applies the optional role and
        /// text filters, newest id first. Results are raw rows and are not cached.
        /// </summary>
        public List<DTO_UserTable> GetUsers_UserStatusList(int metadatafieldkey, string userStatus, int? roleid = null, string strsearch = null, string searchByField = null, int searchLocationId = -1)
        {
            string key = string.Empty, value = string.Empty, text = string.Empty, table = string.Empty, sortBy = string.Empty;
            bool orderByNum = false;
            string valuenonumber = string.Empty, subFieldType = string.Empty, metadataFilters = string.Empty, assumedUserAttributeValue = string.Empty;
            MetaDataDAL objmeta = new MetaDataDAL();
            MetaDataDAL.GetMetaDataLookUp(metadatafieldkey, null, ref key, ref value, ref text, ref sortBy, ref table, ref orderByNum, ref valuenonumber, ref subFieldType, ref metadataFilters, ref assumedUserAttributeValue);

            string sql = @" select uouter.*, router.Name as rolename from Users uouter 
                                    inner join Roles router on router.Id = uouter.RoleId 
                        where uouter.Id in (";

            sql += @"SELECT distinct u.Id FROM Users u 
                            left  join 
                            (
                                    select u.Id as Id, r.Name as rolename from Users u 
                                    inner join Roles r on u.RoleId = r.Id
                                    inner join UserAttributes ua on ua.UserId = u.Id ) 
                            tu on u.Id = tu.Id";

            // Only the two integers are written into the SQL text. The join uses tu.Id, which is
            // null for users without any attribute row, so such users cannot match a location
            // search.
            sql += searchLocationId > 0 ? $" inner join UserAttributes uas on uas.UserId = tu.Id AND uas.MetaDataId = {metadatafieldkey} AND uas.KeyValue = {searchLocationId}" : "";
            sql += @" WHERE UserStatus = @UserStatus) ";
            if (roleid.HasValue)
                sql += " AND RoleId=@roleid ";
            // searchByField is placed into the SQL as a column expression, so it is accepted only
            // if every character is a letter, digit, '_' or '.'. Otherwise the text filter is
            // silently dropped. Example: field "uouter.LastName" with search "ann" adds AND
            // ((uouter.LastName like @strsearch)) with @strsearch = "%ann%".
            if (!string.IsNullOrEmpty(strsearch) && !string.IsNullOrEmpty(searchByField)
                && searchByField.All(ch => char.IsLetterOrDigit(ch) || ch == '_' || ch == '.'))
                sql += $" AND ( ({searchByField} like @strsearch) )";

            sql += " ORDER BY uouter.Id DESC ";
            Dictionary<string, object> Args = new Dictionary<string, object>() { { "UserStatus", userStatus } };
            if (roleid.HasValue)
                Args["roleid"] = roleid;
            if (!string.IsNullOrEmpty(strsearch))
            {
                strsearch = "%" + strsearch + "%";
                Args["strsearch"] = strsearch;
            }
            List<DTO_UserTable> userInfoTable = Query<DTO_UserTable>(sql, Args);

            return userInfoTable;
        }

        /// <summary>
        /// Retrieves the UserInformation from the database user table by using user role id
        /// </summary>
        /// <param name="roleId">roleid</param>
        /// <returns></returns>
        public List<DTO_User> GetUsers_Role(int roleId)
        {
            Dictionary<string, object> Args = new Dictionary<string, object>() { { "RoleId", roleId } };
            string sql = @"SELECT * FROM Users 
						 WHERE RoleId = @RoleId  and UserStatus='Approved'
						 ORDER BY Id DESC ";
            List<DTO_UserTable> userInfoTable = Query<DTO_UserTable>(sql, Args);
            List<DTO_User> listOfUsers = new List<DTO_User>();
            foreach (DTO_UserTable userInfo in userInfoTable)
            {
                listOfUsers.Add(SetUserInfo(userInfo));
            }
            return listOfUsers;
        }

        /// <summary>
        /// Retrieves the approved users that hold the role as an additional role attribute.
        /// </summary>
        /// <returns>List of user object</returns>
        public static List<DTO_User> GetUsers_AndRole(int roleId, string roleMetaData)
        {
            List<DTO_User> listOfUsers = new List<DTO_User>();
            try
            {
                string sql = @"select U.Id, U.EmailAddress, U.EmailGuid, U.FirstName, U.LastName, U.Password, U.UserStatus, U.RoleId, U.UserTypeId,
                                U.NationalProviderID, U.OrganizationName, U.CreatedOn, U.ConfirmedOn, U.ApprovedOn, U.ApprovedComment, U.RejectedOn, 
                                U.RejectedComment, U.DeletedOn, U.DeletedComment, U.LastUpdatedOn, U.LastSignInOn, U.ProviderId, 
                                U.LastNotificationVisitOn, U.AllowDataExport, U.LastPasswordUpdatedOn, U.AllowPatientLookup, U.AllowDataFix, U.AllowUserNote, 
                                U.AllowActivePanel, U.DomainSlashUserid, U.LastAccessedOn, U.Available, U.DisplayName, U.ExternalUserId, U.ExternalUserEmail, 
                                U.dur_lastsignin_to_today, U.ForceUserToChangePassword, U.DisplayMode 
                                from Users U 
                                join UserAttributes UA on UA.UserId = U.Id 
                                where UA.MetaDataId = @roleMetaData and UA.KeyValue = @RoleId 
                                      and  U.UserStatus='Approved'";
                // roleMetaData is passed as a string parameter and compared with the MetaDataId
                // column, so it must contain a numeric id.
                Dictionary<string, object> Args = new Dictionary<string, object>() { { "roleMetaData", roleMetaData }, { "RoleId", roleId } };
                List<DTO_UserTable> userInfoTableEntries = Query<DTO_UserTable>(sql, Args);
                foreach (DTO_UserTable userInfo in userInfoTableEntries)
                {
                    listOfUsers.Add(SetUserInfo(userInfo));
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return listOfUsers;
        }

        /// <summary>
        /// Returns only the ids of Approved users whose primary role is role; nothing is mapped or
        /// cached.
        /// </summary>
        public static List<int> GetUsers_RoleList(int role)
        {
            List<int> userIDs = new List<int>();
            try
            {
                string sql = @"select u.Id as id
                                    from Users u 
                                    where u.RoleId = @Role
                                    AND u.UserStatus = 'Approved'";
                Dictionary<string, object> Args = new Dictionary<string, object>() { { "Role", role } };
                userIDs = Query<int>(sql, Args);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return userIDs;
        }

        /// <summary>
        /// The union has two branches. The first accepts users whose primary role maps to the code
        /// in AppRoleSecMap and who have no exclude attribute for this code's AppSecurityCodes key.
        /// The second accepts users whose include attribute points to an available AppSecurityCodes
        /// row with this enum. A userStatus of "ANY" turns off the status filter in both branches;
        /// the parameter is still passed.
        /// </summary>
        public static List<DTO_User> GetUsers_SecurityCode(HLOperation operation, bool isAvailable = true, string userStatus = "ANY", bool skipUserDetails = true)
        {
            // Because the first branch's WHERE tests ar and ua columns, a user needs a matching
            // AppRoleSecMap row and at least one UserAttributes row whose MetaDataValueId differs
            // from the exclude id. Users without such rows can qualify only through the include
            // branch.
            string sql = $@" DECLARE @includeMetadata INT;
                            DECLARE @excludeMetadata INT;
                            DECLARE @secCodeKey INT;

                            --We can compute these outside, but lets assume that database is going to cache them, anyway.
                            SET @secCodeKey =
                            (
                                SELECT _key
                                FROM AppSecurityCodes
                                WHERE securityenum = @securityenum
                            );
                            SET @includeMetadata =
                            (
                                SELECT Value
                                FROM AppSettings
                                WHERE Name = 'IncludeSecurityMetadata'
                            );
                            SET @excludeMetadata =
                            (
                                SELECT Value
                                FROM AppSettings
                                WHERE Name = 'ExcludeSecurityMetadata'
                            );
                            SELECT distinct(u.Id) AS Id
                            FROM Users u
                                 LEFT JOIN AppRoleSecMap ar ON u.RoleId = ar.fk_role
                                 LEFT JOIN UserAttributes ua ON ua.UserId = u.Id
                                 LEFT JOIN AppSecurityCodes ascodes ON ua.KeyValue = ascodes._key AND ascodes.available = 1 
                            WHERE ar.secenum = @securityenum
                                  AND ua.MetaDataValueId !=@excludeMetadata
	                              and u.id not in (
	                              select userid from UserAttributes where MetaDataId=@excludeMetadata
	                              and KeyValue=@secCodeKey)
                                  {(userStatus == "ANY" ? "" : " AND u.UserStatus = @userStatus ")}
                            UNION 
                            SELECT u.Id AS Id
                            FROM UserAttributes ua
                                 INNER JOIN Users u ON ua.UserId = u.Id
                                 INNER JOIN AppSecurityCodes ascodes ON ua.KeyValue = ascodes._key AND ascodes.available = 1
                            WHERE ascodes.securityenum = @securityenum
                                  {(userStatus == "ANY" ? "" : " AND u.UserStatus = @userStatus ")}
                                  AND ua.MetaDataId = @includeMetadata;";
            Dictionary<string, object> Args = new Dictionary<string, object>();
            Args["securityenum"] = (int)operation;
            Args["userStatus"] = userStatus;
            // UNION removes duplicate ids, so each user appears at most once.
            List<int> userIds = Query<int>(sql, Args);
            List<DTO_User> listOfUsers = new List<DTO_User>();
            foreach (int userId in userIds)
            {
                // With skipUserDetails, each result is a new DTO_User with only Id set and the
                // cache is not touched. Otherwise each id goes through GetUserInfo, which uses or
                // fills the cache.
                if (skipUserDetails)
                {
                    DTO_User user = new DTO_User();
                    user.Id = userId;
                    listOfUsers.Add(user);
                }
                else listOfUsers.Add(GetUserInfo(userId));
            }
            return listOfUsers;
        }

        /// <summary>
        /// Creates a new user in the database
        /// </summary>
        /// <param name="userObject"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public static int CreateNewUser(DTO_User userObject, string password)
        {
            int userid = -1;


            Dictionary<string, object> Args = new Dictionary<string, object>()
			{
				{ "EmailAddress", userObject.EmailAddress },
				{ "EmailGuid", userObject.EmailGuid },
				{ "FirstName", userObject.FirstName },
				{ "LastName", userObject.LastName },
				{ "Password", password }
			};
            Args.Add("UserStatus", userObject.UserStatusId.ToString());
            Args.Add("RoleId", userObject.PrimaryRole.Id);
            Args.Add("UserTypeId", (int)userObject.UserTypeNum);
            Args.Add("NationalProviderID", userObject.NationalProviderID);
            Args.Add("OrganizationName", userObject.OrganizationName == null ? "" : userObject.OrganizationName);
            Args.Add("CreatedOn", userObject.CreatedOn);
            Args.Add("ConfirmedOn", !userObject.ConfirmedOn.HasValue ? DBNull.Value : (object)userObject.ConfirmedOn);
            Args.Add("ApprovedOn", !userObject.ApprovedOn.HasValue ? DBNull.Value : (object)userObject.ApprovedOn);
            Args.Add("ApprovedComment", (userObject.ApprovedComment == null ? DBNull.Value : (object)userObject.ApprovedComment));
            Args.Add("RejectedOn", !userObject.RejectedOn.HasValue ? DBNull.Value : (object)userObject.RejectedOn);
            Args.Add("RejectedComment", (userObject.RejectedComment == null ? DBNull.Value : (object)userObject.RejectedComment));
            Args.Add("DeletedOn", !userObject.DeletedOn.HasValue ? DBNull.Value : (object)userObject.DeletedOn);
            Args.Add("DeletedComment", (userObject.DeletedComment == null ? DBNull.Value : (object)userObject.DeletedComment));
            Args.Add("LastUpdatedOn", userObject.LastUpdatedOn);
            Args.Add("LastSignInOn", !userObject.LastSignInOn.HasValue ? DBNull.Value : (object)userObject.LastSignInOn);
            Args.Add("ProviderId", userObject.ProviderId);
            Args.Add("LastNotificationVisitOn", !userObject.LastNotificationVisitOn.HasValue ? DBNull.Value : (object)userObject.LastNotificationVisitOn);
            Args.Add("AllowDataExport", userObject.AllowDataExport);
            Args.Add("LastPasswordUpdatedOn", DateTime.Now);
            Args.Add("AllowPatientLookup", userObject.AllowPatientLookup);
            Args.Add("AllowDataFix", userObject.AllowDataFix);
            Args.Add("AllowUserNote", userObject.AllowUserNote);
            Args.Add("AllowActivePanel", userObject.AllowActivePanel);
            Args.Add("ExternalUserId", userObject.ExternalUserId == null ? DBNull.Value : (object)userObject.ExternalUserId);
            Args.Add("ExternalUserEmail", userObject.ExternalUserEmail);
            Args.Add("secId", !string.IsNullOrEmpty(userObject.secId) ? userObject.secId : DBNull.Value );
            Args.Add("samAccountName", !string.IsNullOrEmpty(userObject.samAccountName) ? userObject.samAccountName : DBNull.Value);
            userid = ExecuteAndReturnIdentity(CreateNewUser_sql, Args);
            userObject.Id = userid;
            return userid;
        }

        /// <summary>
        /// Replaces the user's editable attributes. First it deletes every attribute row except
        /// those whose metadata ids are protected: the caller's list plus the StaffMetadata
        /// setting. Then it inserts one row per key value for attributes that are not manager
        /// attributes and are shown in user settings. Finally it updates the cached copy. The
        /// method returns true unless a call throws.
        /// </summary>
        public static bool UpdateUserAttributes(int userid, List<DTO_UserAttribute> UserAttributes, List<int> donotdeletethesemetadataitems = null)
        {

            int staffmetadataId = ConvertToInt32(AppSettingDAL.AppSettingValue("StaffMetadata", "-1", false));
            donotdeletethesemetadataitems = donotdeletethesemetadataitems != null ? donotdeletethesemetadataitems : new List<int>();
            // The StaffMetadata id is added to the caller's own list when one is passed, so that
            // list is modified. After this line the list is never empty.
            donotdeletethesemetadataitems.Add(staffmetadataId);
            string sqlClearUserAttributes = "DELETE FROM UserAttributes WHERE UserId = @UserId ";
            if (donotdeletethesemetadataitems != null && donotdeletethesemetadataitems.Count > 0)
            {
                // The ids are joined as plain integers. Example: caller list [12] with
                // StaffMetadata 7 gives "and MetadataId not in ( 12,7) ". If the setting is
                // missing its fallback is -1, which protects nothing real.
                sqlClearUserAttributes += " and MetadataId not in ( " + string.Join(",",donotdeletethesemetadataitems) + ") ";
            }
            Dictionary<string, object> Args3 = new Dictionary<string, object>() { { "UserId", userid } };
            Execute(sqlClearUserAttributes, Args3); // Clear out all the user attributes and insert  new Ones.
            

            if (UserAttributes.Count > 0)
            { // Only add new attributes

                string sql = "";
                foreach (DTO_UserAttribute attr in UserAttributes)
                {
                    // Only attributes that are not manager attributes and are shown in user
                    // settings are written back. Other attributes in the list are deleted above
                    // (unless protected) and are not re-inserted.
                    if (!attr.managerAttribute && attr.showInUserSettings)
                    {
                        foreach (int attrId in attr.KeyValues)
                        {
                            // One INSERT per key value is appended into a single batch with
                            // MetaDataValueId -1, and the batch runs in one Execute call.
                            sql += $"INSERT INTO UserAttributes (UserId, MetaDataId, KeyValue, MetaDataValueId) VALUES ({userid}, {attr.MetaDataId}, {attrId}, -1);";
                        }
                    }
                }
                if (!string.IsNullOrEmpty(sql))
                {
                    Execute(sql);
                }
                DTO_User inuseruser = null;
                if (user_cache.TryGetValue(userid, out inuseruser))
                {
                    // The cached user receives the whole list passed in, including attributes that
                    // were filtered out of the inserts, and its feature-security set is left
                    // unchanged on this path.
                    inuseruser.SetUserAttributes(UserAttributes);
                }
            }
            else
            {
                DTO_User inuseruser = null;
                if (user_cache.TryGetValue(userid, out inuseruser))
                {
                    // With no attributes supplied, the cached attribute and feature-security sets
                    // are both cleared, so the next read rebuilds them.
                    inuseruser.SetUserAttributes(null);
                    inuseruser.SetFeatureSecurity(null);
                }
            }


            return true;
        }

        /// <summary>
        /// Uses three metadata ids from app settings: ManagerMetadata, StaffMetadata and
        /// ProviderId. Example: user U holds provider value 500 and manager attribute [42]. Every
        /// StaffMetadata row whose value is 500 is deleted. The user holding provider value 42 is
        /// found as M. M then gets StaffMetadata rows with U's provider values, e.g. (M, staff,
        /// 500). Cached attribute lists of U, M and previously linked approved users are cleared.
        /// </summary>
        public static void UpdateManagerUserAttributes(int userid)
        {
            string sql = "";
            int managerMetaDataId = ConvertToInt32(AppSettingDAL.AppSettingValue("ManagerMetadata", "-1", false));
            int staffLocationMetaDataId = ConvertToInt32(AppSettingDAL.AppSettingValue("StaffMetadata", "-1", false));
            int providerMetaDataId = ConvertToInt32(AppSettingDAL.AppSettingValue("ProviderId", "-1", false));
            List<int> deletedmetadataitems = new List<int>();
            DTO_UserAttribute managerAttr = GetUserAttributes(userid, managerMetaDataId).FirstOrDefault();
            DTO_UserAttribute staffProviderAttr = GetUserAttributes(userid, providerMetaDataId).FirstOrDefault();
            List<int> changedusers = new List<int>();
    
            DTO_User inuseruser = null;
            // Nothing is changed unless the user has at least one provider value and StaffMetadata
            // is configured (greater than 0). Only the first provider value is used to find and
            // delete existing staff links.
            if (staffProviderAttr != null && staffProviderAttr.KeyValues.Count > 0 && staffLocationMetaDataId > 0)
            {
                string staffInsertsql = "";

                deletedmetadataitems.Add(staffLocationMetaDataId);
                Dictionary<string, object> deleteParams = new Dictionary<string, object>()
				{
					{ "metadataId", staffLocationMetaDataId },
					{ "userId", staffProviderAttr.KeyValues.First() }
				};
                // The affected approved users are read before the DELETE, because once the rows
                // are gone they can no longer be found.
                List<int> updatedUsers = GetUserFromAttributes(deleteParams);
                sql = $"DELETE FROM UserAttributes WHERE MetaDataId = @metadataId and  KeyValue=@userId";
                Execute(sql, deleteParams);
                // The delete can change other users' attribute sets, so their cached lists are
                // cleared.
                updatedUsers.ForEach(id =>
                {
                    inuseruser = null;
                    if (user_cache.TryGetValue(id, out inuseruser))
                    {
                        inuseruser.SetUserAttributes(null);
                    }
                });

                if (managerMetaDataId > 0 && managerAttr != null)
                {
                    foreach (int managerId in managerAttr.KeyValues)
                    {
                        sql = "SELECT DISTINCT ua.UserId as UserId, ua.MetaDataId as MetaDataId, ua.KeyValue as KeyValue, m.FieldName as FieldName, m.ShowInManagerUserSettings, m.ShowInUserSettings as ShowInUserSettingsBool " +
                                       "FROM UserAttributes ua inner join Metadata m on m.Fieldkey = ua.MetaDataId WHERE ua.MetaDataId = @mId and ua.KeyValue = @kValue";
                        Dictionary<string, object> Args = new Dictionary<string, object>()
						{
							{ "mId", providerMetaDataId },
							{ "kValue", managerId }
						};
                        // Each manager id is looked up as a provider value under the ProviderId
                        // metadata. The first matching row's UserId is taken as that manager's
                        // user.
                        var row = Query<DTO_UserAttributeRow>(sql, Args).FirstOrDefault();
                        if (row != null)
                        {
                            if (staffProviderAttr != null)
                            {
                                foreach (int staffId in staffProviderAttr.KeyValues)
                                {
                                    staffInsertsql += $"INSERT INTO UserAttributes (UserId, MetaDataId, KeyValue, MetaDataValueId) VALUES ({row.UserId}, {staffLocationMetaDataId}, {staffId}, -1);";
                                }
                            }
                            changedusers.Add(row.UserId);
                        }
                    }
                }
                if (!string.IsNullOrEmpty(staffInsertsql))
                {
                    Execute(staffInsertsql);
                }
            }
            // The edited user's cached attributes are cleared whether or not anything was changed
            // above.
            inuseruser = null;
            if (user_cache.TryGetValue(userid, out inuseruser))
            {
                inuseruser.SetUserAttributes(null);
            }
            changedusers.ForEach(id =>
            {
                inuseruser = null;
                if (user_cache.TryGetValue(id, out inuseruser))
                {
                    inuseruser.SetUserAttributes(null);
                }


            });

        }

        public static List<int> GetUserFromAttributes(Dictionary<string, object> deleteParams)
        {
            string sql = @"SELECT DISTINCT ua.UserId as UserId
                                       FROM UserAttributes ua
									   join Users u on ua.userid=u.Id
									   
									   WHERE u.UserStatus='Approved' and 
									   MetaDataId = @metadataId and  KeyValue=@userId  ";
            return Query<int>(sql, deleteParams).ToList();
        }


        /// <summary>
        /// Validates the user sign in credentials, and retrieves the UserInformation object associated with this user.
        /// </summary>
        /// <param name="regStatus">Confirmed, Approved, Rejected, or Deleted</param>
        /// <param name="emailaddress">user's email address</param>
        /// <param name="password">user's password</param>
        /// <returns>ultimately we receive the user object back. at which point we can decode  </returns>
        /// 
        public static DTO_User ValidateUserSignInCredentials(string regStatus, string emailaddress, string password)
        {
            string sql = @"SELECT * FROM Users 
						 WHERE UserStatus = @UserStatus 
						 AND EmailAddress = @EmailAddress 
						 AND Password = @Password ";

            Dictionary<string, object> Args = new Dictionary<string, object>()
			{
				{ "UserStatus", regStatus },
				{ "EmailAddress", emailaddress},
				{ "Password", password }
			};

            DTO_UserTable userInfo = Query<DTO_UserTable>(sql, Args).FirstOrDefault();
            DTO_User userContext = null;
            if (userInfo != null)
            {
                userContext = SetUserInfo(userInfo);
                // The eager loads run in a fixed order. Roles are read from the user's attributes,
                // and feature security is built from both the roles and the attributes. So
                // attributes come first, then roles, then security.
                userContext.SetUserAttributes(ForceGetUserAttributes(userContext.Id));
                userContext.SetAllRoles(ForceGetUserAllRoles(userContext));
                userContext.SetFeatureSecurity(ForceGetUserFeatureSecurity(userContext));
            }
            return userContext;

        }


        /// <summary>
        /// Updates the user email address
        /// </summary>
        /// <param name="userid">Id of user to change email address</param>
        /// <param name="newemailaddress">New email address for user</param>
        /// <returns>Number of affected rows in database, which is 1 if the query succeeds</returns>
        public static int UpdateUserEmailAddress(int userid, string newemailaddress)
        {
            Dictionary<string, object> Args = new Dictionary<string, object>()
			{
				{ "NewEmailAddress", newemailaddress },
				{ "Id", userid }
			};
            int recs = Execute(@"UPDATE Users SET 
						 EmailAddress = @NewEmailAddress
						 WHERE Id = @Id ", Args);
            DTO_User userextracted = null;
            if (recs != 0 && user_cache.TryGetValue(userid, out userextracted))
            {
                userextracted.EmailAddress = newemailaddress;
            }
            return recs;
        }

        /// <summary>
        /// Updates the user registration confirmation time
        /// </summary>
        /// <param name="userid">Id of user to confirm registration</param>
        /// <param name="ts_when">Timestamp of the confirmation</param>
        /// <returns>Number of affected rows in database, which is 1 if the query succeeds</returns>
        public static int UserRegistrationConfirmed(int userid, DateTime ts_when)
        {
            Dictionary<string, object> Args = new Dictionary<string, object>()
			{
				{ "ConfirmedOn", ts_when },
				{ "LastUpdatedOn", ts_when },
				{ "UserStatus", "Confirmed" },
				{ "Id", userid }
			};
            int recs = Execute(@"UPDATE Users SET 
						 ConfirmedOn = @ConfirmedOn, 
						 LastUpdatedOn = @LastUpdatedOn,
						 UserStatus = @UserStatus 
						 WHERE Id = @Id AND UserStatus = 'Registered'", Args);
            DTO_User usercontext = null;
            if (user_cache.TryGetValue(userid, out usercontext))
            {
                usercontext.ConfirmedOn = ts_when;
                usercontext.LastUpdatedOn = ts_when;
                usercontext.UserStatusId = UserStatus.Confirmed;
            }

            return recs;
        }


        /// <summary>
        /// Renews User Password
        /// </summary>
        /// <param name="userid"></param>
        /// <param name="ts_when"></param>
        /// <param name="newpassword"></param>
        /// <returns></returns>
        public static int UserSetNewPassword(int userid, DateTime ts_when, string newpassword, bool IsAdminChangePassword = false)
        {
            // if (IsAdminChangePassword = true) then ForceUserToChangePassword flag will be set to 1 else 0 
            string sqlStr = string.Empty;
            // The flag is chosen from the boolean alone, so sqlStr only ever holds one of these
            // two fixed fragments.
            if (IsAdminChangePassword)
            {
                sqlStr = " ,ForceUserToChangePassword = 1 ";
            }
            else
            {
                sqlStr = " ,ForceUserToChangePassword = 0 ";
            }

            string sql = @"UPDATE Users SET 
						 LastUpdatedOn = @LastUpdatedOn,
						 LastPasswordUpdatedOn = @LastPasswordUpdatedOn,
						 Password = @Password
                         " + sqlStr + "  WHERE Id = @Id ";

            Dictionary<string, object> Args = new Dictionary<string, object>()
			{
				{ "LastUpdatedOn", ts_when },
				{ "LastPasswordUpdatedOn", DateTime.Now },
				{ "Password", newpassword },
				{ "Id", userid }
			};


            int recs = Execute(sql, Args);

            // TryGetValue sets userContext to null on a miss, replacing the new object created
            // here. The null check therefore skips users who are not cached. Only
            // ForceUserToChangePassword is refreshed in the cache; the timestamps are not.
            DTO_User userContext = new DTO_User();
            if(user_cache != null)
            {
                user_cache.TryGetValue(userid, out userContext);

                if(userContext != null)
                {
                    userContext.ForceUserToChangePassword = IsAdminChangePassword;
                }
            }
          

            return recs;
        }

        /// <summary>
        /// Saves User's Last Sign In Settings
        /// </summary>
        /// <param name="user">DTO_User object</param>
        /// <returns>Number of affected rows in database, which is 1 if the query succeeds</returns>
        public static int UpdateSignInSettings(DTO_User user, int selectedRole = 0)
        {
            Dictionary<string, object> Args = new Dictionary<string, object>();
            if (selectedRole > 0)
            {
                Args["Id"] = user.Id;
                Args["roleId"] = selectedRole;
                Execute(@"UPDATE Users SET 
						 RoleId = @roleId
						  WHERE Id = @Id", Args);
            }
            string sql = @"UPDATE Users SET 
						 LastSignInOn = @LastSignInOn,
                         SessionId = @SessionId 
						 WHERE Id = @Id ";

            Args["LastSignInOn"] = user.LastSignInOn;
            Args["SessionId"] = user.sessionKey;
            
            Args["Id"] = user.Id;
            int recs = Execute(sql, Args);

            sql = @"UPDATE Users SET 
						 secId = @secId, 
						 samAccountName = @samAccountName
						 WHERE Id = @Id and secId is not NULL";
            if (!string.IsNullOrEmpty(user.secId))
            {
                Args["secId"] = user.secId;
                Args["samAccountName"] = user.samAccountName;
                Args["Id"] = user.Id;
                Execute(sql, Args);
            }

            return recs;

        }


        /// <summary>
        /// Clears the stored SessionId, then removes the token with forceSignOut. That deletes the
        /// token row and evicts it from the cache when auth_cache exists. The cached user is
        /// evicted unless proxyMasterUserName is set, so a user under proxy stays cached.
        /// </summary>
        public static int UpdateSignOutSettings(string authToken, int userid)
        {

            Dictionary<string, object> Args = new Dictionary<string, object>()
			{
				{ "Id", userid }
			};
            int recs = Execute(@"UPDATE Users SET 
            SessionId = null 
            WHERE Id = @Id ", Args);

            UserDAL.RemoveToken(authToken, true);
            if (user_cache.ContainsKey(userid) && string.IsNullOrEmpty(user_cache[userid].proxyMasterUserName))
            {
                user_cache.TryRemove(userid, out _);
            }
            return recs;
        }

        /// <summary>
        /// Rejects the user application
        /// </summary>
        /// <param name="useridtoreject">ID of user to reject</param>
        /// <param name="rejectcomment">Reason of the rejection</param>
        /// <returns>Number of affected rows in database, which is 1 if the query succeeds</returns>
        public static int RejectUser(int useridtoreject, string rejectcomment)
        {
            DateTime ts_when = DateTime.Now;
            Dictionary<string, object> Args = new Dictionary<string, object>()
			{
				{ "RejectedOn", ts_when },
				{ "RejectedComment", rejectcomment },
				{ "UserStatus", "Rejected" },
				{ "LastUpdatedOn", ts_when },
				{ "Id", useridtoreject }
			};
            int recs = Execute(@"UPDATE Users SET 
						 RejectedOn = @RejectedOn, 
						 RejectedComment = @RejectedComment, 
						 UserStatus = @UserStatus, 
						 LastUpdatedOn = @LastUpdatedOn 
						 WHERE Id = @Id ", Args);
            DTO_User usercontext = null;
            if (user_cache.TryGetValue(useridtoreject, out usercontext))
            {
                usercontext.RejectedComment = rejectcomment;
                usercontext.RejectedOn = ts_when;
                usercontext.UserStatusId = UserStatus.Rejected;
                usercontext.LastUpdatedOn = ts_when;
            }


            return recs;
        }

        /// <summary>
        /// Updates the role, permissions and status of a user
        /// </summary>
        /// <param name="userObject">User with the new values</param>
        /// <returns>Number of affected rows in database, which is 1 if the query succeeds</returns>
        public int EditUser(DTO_User userObject)
        {
            string sql = @"UPDATE Users SET 
						 RoleId = @RoleId, 
						 
						 NationalProviderID = @NationalProviderID,
						 ProviderId = @ProviderId, 
						 UserTypeId = @UserTypeId, 
						 LastUpdatedOn = @LastUpdatedOn,
                         AllowDataExport = @AllowDataExport, 
                         AllowPatientLookup = @AllowPatientLookup,
                         AllowDataFix = @AllowDataFix,
                         AllowUserNote = @AllowUserNote,
                         AllowActivePanel = @AllowActivePanel,
						 UserStatus = @UserStatus, 
						 ApprovedOn = @ApprovedOn,
                         ApprovedComment =IsNull (@ApprovedComment,ApprovedComment)  
                         WHERE Id = @Id ";

            Dictionary<string, object> Args = new Dictionary<string, object>()
			{
				{ "RoleId", userObject.PrimaryRole.Id },
				{ "NationalProviderID", userObject.NationalProviderID },
				{ "ProviderId", userObject.ProviderId },
				{ "UserTypeId", (int) userObject.UserTypeNum },
				{ "LastUpdatedOn", userObject.LastUpdatedOn },
				{ "AllowDataExport", userObject.AllowDataExport},
				{ "AllowPatientLookup", userObject.AllowPatientLookup},
				{ "AllowDataFix", userObject.AllowDataFix},
				{ "AllowUserNote", userObject.AllowUserNote},
				{ "AllowActivePanel", userObject.AllowActivePanel},
				{ "UserStatus", userObject.UserStatusId.ToString() },
				{ "ApprovedOn", userObject.ApprovedOn },
				{ "ApprovedComment", userObject.ApprovedComment == null? " ": userObject.ApprovedComment },
				{ "Id", userObject.Id }
			};
            int recs = Execute(sql, Args);
            // Update cache attributes

            DTO_User usercontext = null;
            if (user_cache.TryGetValue(userObject.Id, out usercontext))
            {
                usercontext.PrimaryRole = userObject.PrimaryRole;
                usercontext.NationalProviderID = userObject.NationalProviderID;
                usercontext.UserTypeNum = userObject.UserTypeNum;
                usercontext.LastUpdatedOn = userObject.LastUpdatedOn;
                usercontext.AllowDataExport = userObject.AllowDataExport;
                usercontext.AllowPatientLookup = userObject.AllowPatientLookup;
                usercontext.AllowDataFix = userObject.AllowDataFix;
                usercontext.AllowUserNote = userObject.AllowUserNote;
                usercontext.AllowActivePanel = userObject.AllowActivePanel;
                usercontext.UserStatusId = userObject.UserStatusId;
                usercontext.ApprovedOn = userObject.ApprovedOn;
                usercontext.ApprovedComment = userObject.ApprovedComment;
            }

            return recs;
        }

        /// <summary>
        /// Updates the deleting status of a user
        /// </summary>
        /// <param name="userid">User's Id</param>
        /// <param name="ts_when">Timestamp of the deletion</param>
        /// <param name="deletedcomment">Reason for the deletion</param>
        /// <returns>Number of affected rows in database, which is 1 if the query succeeds</returns>
        public static int DeleteUser(int userid, DateTime ts_when, string deletedcomment)
        {
            Dictionary<string, object> Args = new Dictionary<string, object>()
			{
				{ "DeletedOn", ts_when },
				{ "DeletedComment", deletedcomment },
				{ "UserStatus", "Deleted" },
				{ "LastUpdatedOn", ts_when },
				{ "Id", userid }
			};
            int recs = Execute(@"UPDATE Users SET 
						 DeletedOn = @DeletedOn, 
						 DeletedComment = @DeletedComment, 
						 UserStatus = @UserStatus, 
						 LastUpdatedOn = @LastUpdatedOn
						 WHERE Id = @Id ", Args);

            DTO_User usercontext = null;
            if (user_cache.TryGetValue(userid, out usercontext))
            {
                usercontext.DeletedOn = ts_when;
                usercontext.DeletedComment = deletedcomment;
                usercontext.UserStatusId = UserStatus.Deleted;
                usercontext.LastUpdatedOn = ts_when;
            }


            return recs;
        }

        /// <summary>
        /// Returns true only when exactly one row has this address and password; zero or several
        /// matches give false. The user's status is not checked here.
        /// </summary>
        public static bool ValidateUserPassword(string emailaddress, string password)
        {
            Dictionary<string, object> Args = new Dictionary<string, object>()
			{
				{ "EmailAddress", emailaddress},
				{ "Password", password }
			};

            int status = Query<int>(@"SELECT COUNT(Id) FROM Users 
						 WHERE EmailAddress = @EmailAddress 
						 AND Password = @Password ", Args).FirstOrDefault();

            if (status == 1)
                return true;
            else
                return false;

        }

        /// <summary>
        /// Updates the user account settings
        /// </summary>
        /// <param name="userid">User's Id</param>
        /// <param name="firstname">User's first name</param>
        /// <param name="lastname">User's last name</param>
        /// <param name="npi">User's national provider identifier (NPI)</param>
        /// <param name="org">User's organization</param>
        /// <param name="ts_when">Timestamp of the last updated</param>
        /// <param name="displayMode">User's selected display mode</param>
        /// <returns>Number of affected rows in database, which is 1 if the query succeeds</returns>
        public int UpdateSettingsUserAccount(int userid, string firstname, string lastname, string npi, string org, string provid, DateTime ts_when, DisplayMode displayMode)
        {
            Dictionary<string, object> Args = new Dictionary<string, object>()
			{
				{ "FirstName", firstname },
				{ "LastName", lastname },
				{ "NationalProviderID", npi },
				{ "OrganizationName", org },
				{ "ProviderId", -1 },
				{ "LastUpdatedOn", ts_when },
				{ "DisplayMode", (int)displayMode },
				{ "Id", userid }
			};
            int recs = Execute(@"UPDATE Users SET 
						 FirstName = @FirstName, 
						 LastName = @LastName, 
						 NationalProviderID = @NationalProviderID, 
						 OrganizationName = @OrganizationName, 
						 ProviderId = @ProviderId, 
						 LastUpdatedOn = @LastUpdatedOn,
                         DisplayMode=@DisplayMode
						 WHERE Id = @Id ", Args);
            DTO_User usercontext = null;
            if (user_cache.TryGetValue(userid, out usercontext))
            {
                usercontext.FirstName = firstname;
                usercontext.LastName = lastname;
                usercontext.NationalProviderID = npi;
                usercontext.OrganizationName = org;
                usercontext.LastUpdatedOn = ts_when;
                usercontext.DisplayMode = displayMode;
            }


            return recs;
        }

        /// <summary>
        /// A metadataId of -1 deletes all of the user's attributes except the ids in the exclusion
        /// list. Any other value deletes only that metadata id, and the exclusion list is ignored.
        /// The cache is not touched, so cached attribute lists stay as they were.
        /// </summary>
        public void ClearUserAttributeTable(int UserId, int metadataId, List<int> donotdeletethesemetadataitems = null)
        {
            string sql = "delete from UserAttributes where UserId = @userId";
            if (metadataId != -1)
            {
                sql += " AND MetaDataId=@metadataId";
            }
            else
            {
                if (donotdeletethesemetadataitems != null && donotdeletethesemetadataitems.Count > 0)
                {
                    sql += " and MetadataId not in ( " + string.Join(",", donotdeletethesemetadataitems) + ") ";
                }
            }
            Dictionary<string, object> Args = new Dictionary<string, object>()
            {
                { "userId", UserId },
                { "metadataId", metadataId }
            };
            Execute(sql, Args);
        }

        /// <summary>
        /// Updates the user's user attribute table
        /// </summary>
        /// <param name="metaData">Key of the metadata, see tbmetadata table for more information</param>
        /// <param name="userId">User's Id</param>
        /// <param name="value">User's value associated with the metadata</param>
        /// <returns>Number of affected rows in database, which is 1 if the query succeeds</returns>
        public static int SetUserAttributeTable(int metaData, int userId, int value)
        {
            Dictionary<string, object> Args = new Dictionary<string, object>()
            {
                { "userId", userId },
                { "metadataId", metaData },
                { "value", value },
            };
          
            return Execute(@"if not exists(select * from UserAttributes ua where 
                            ua.UserId = @userId 
                            and ua.MetaDataId = @metadataId 
                            and ua.MetaDataValueId = -1 
                            and ua.Keyvalue = @value)
                            begin
                                INSERT INTO UserAttributes([UserId], [MetaDataId], [MetaDataValueId], [KeyValue])
                                                    Values(@userId,@metadataId,-1,@value)
                            end;", Args);
        }

        /// <summary>
        /// Returns only the ids of Approved users with the given UserTypeId.
        /// </summary>
        public static List<int> GetUsers_UserType(int userType)
        {
            List<int> userIDs = new List<int>();
            try
            {
                string sql = @"select u.Id as id
                                    from Users u 
                                    where u.UserTypeId = @UserType
                                    AND u.UserStatus = 'Approved'";
                Dictionary<string, object> Args = new Dictionary<string, object>() { { "UserType", userType } };
                userIDs = Query<int>(sql, Args);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return userIDs;
        }

        /// <summary>
        /// Returns one id per Invite row for this address. A user who sent several invites to the
        /// same address appears several times.
        /// </summary>
        public static List<int> GetInviterList(string emailAddress)
        {
            List<int> inviterList = new List<int>();
            try
            {

                string sql = @"SELECT Users.Id
                              FROM Invite
                              INNER JOIN Users
                              ON Invite.UserId = Users.Id
                              where Invite.EmailAddress = @EmailAddress";
                Dictionary<string, object> Args = new Dictionary<string, object>() { { "EmailAddress", emailAddress } };
                inviterList = Query<int>(sql, Args);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return inviterList;
        }

        /// <summary>
        /// Updates, for every user, the seconds elapsed since the last sign in
        /// </summary>
        public static void UpdateLastSignedIn()
        {

            string sql = "update Users set dur_lastsignin_to_today= (datediff(second,LastSignInOn,getdate()));";


            Execute(sql);
        }

        /// <summary>
        /// With a positive userId, the flag is set for that user only. The user is evicted from
        /// user_cache, and the token from auth_cache if given, so the next lookup rebuilds the user
        /// with the new flag. Without a positive userId, the flag is reset to 0 for every user, but
        /// cached objects keep their old value.
        /// </summary>
        public static void UpdateReleasePopupFlag(int userId = -1, string authToken = null)
        {
            string sql = "update Users set  ";
            Dictionary<string, object> Args = null;
            if (userId > 0)
            {
                Args = new Dictionary<string, object>()
                {
                    { "Id", userId },
                };
                sql += " ReleasePopupShown= 1 WHERE Id = @Id ";
                if (authToken != null)
                    auth_cache.TryRemove(authToken, out _);
                user_cache.TryRemove(userId, out _);
            }
            else
                sql += " ReleasePopupShown= 0 ";

            Execute(sql, Args);
        }

        /// <summary>
        /// Links the logged-on user to the proxy target and stamps the target with the master's
        /// full name. Both cache entries are then replaced with these objects. SetUserInfo carries
        /// this name over on reload, and UpdateSignOutSettings keeps marked users cached.
        /// </summary>
        public static void EnterProxyMode(DTO_User proxyUser, DTO_User loggedonUser)
        {
            loggedonUser.SetProxyUser(proxyUser);
            proxyUser.proxyMasterUserName = loggedonUser.FullName;
            user_cache.TryRemove(proxyUser.Id, out _);
            user_cache.TryAdd(proxyUser.Id, proxyUser);
            user_cache.TryRemove(loggedonUser.Id, out _);
            user_cache.TryAdd(loggedonUser.Id, loggedonUser);
        }

        /// <summary>
        /// Blanks the proxy marker and puts both objects back into the cache. Any exception is
        /// logged with the proxy user's name, and false is returned instead of throwing.
        /// </summary>
        public static bool ClearProxy(DTO_User proxyUser, DTO_User masterUser)
        {
            try
            {
                TracerHelper.Info($"Leaving proxy ({masterUser.FullName}) for {proxyUser.FullName}");
                proxyUser.proxyMasterUserName = "";
                user_cache.TryRemove(proxyUser.Id, out _);
                user_cache.TryAdd(proxyUser.Id, proxyUser);
                user_cache.TryRemove(masterUser.Id, out _);
                user_cache.TryAdd(masterUser.Id, masterUser);
                return true;
            }
            catch (Exception err)
            {
                ErrorHandler.AppHandleError(err, $"{proxyUser.FirstName} {proxyUser.LastName}", "");
                return false;
            }
        }

        /// <summary>
        /// Loads and re-caches every user through GetAllUsers, then keeps the Approved ones in
        /// memory. This costs more than the SQL-filtered methods.
        /// </summary>
        public static List<DTO_User> GetApprovedUsersList()
        {
            List<DTO_User> AllUsers = GetAllUsers();
            List<DTO_User> ApprovedUsers = AllUsers.Where(x => x.UserStatusId == UserStatus.Approved).ToList();
            return ApprovedUsers;
        }

        /// <summary>
        /// Deletes a single attribute value. The cache is not changed, and true is returned unless
        /// Execute throws.
        /// </summary>
        public static bool DeleteUserAttributes(int userid, int metadataId, int securityCodeId)
        {
            string sqlClearUserAttributes = "DELETE FROM UserAttributes WHERE UserId = @UserId  and MetadataId = @MetadataId " +
                                            "and KeyValue = @SecurityCodeId";

            Dictionary<string, object> Args = new Dictionary<string, object>()
			{
				{ "UserId", userid },
				{ "MetadataId", metadataId },
				{ "SecurityCodeId", securityCodeId },

			};
            Execute(sqlClearUserAttributes, Args);
            return true;
        }

        /// <summary>
        /// Approved users of one type as full objects; each passes through SetUserInfo and
        /// refreshes its cache entry.
        /// </summary>
        public static List<DTO_User> GetUsersByUserType(int userType)
        {
            string sql = @"SELECT * FROM Users
						 WHERE UserTypeId = @UserType and UserStatus = 'Approved'";

            Dictionary<string, object> Args = new Dictionary<string, object>()
			{
				{ "UserType", userType }
			};


            List<DTO_UserTable> userInfoTable = Query<DTO_UserTable>(sql, Args);
            List<DTO_User> listOfUsers = new List<DTO_User>();

            foreach (DTO_UserTable userInfo in userInfoTable)
            {
                listOfUsers.Add(SetUserInfo(userInfo));
            }

            return listOfUsers;
        }

        public static List<DTO_User> GetAllUsersList()
        {
            return GetAllUsers();
        }

        /// <summary>
        /// Returns tokens with Available = 1, including ones only soft-deleted by RemoveToken,
        /// since DeletedOn is not checked.
        /// </summary>
        public static List<string> GetUserTokensById(int userId)
        {
            string sql = @"SELECT AuthToken FROM [UserAuthTokens] 
						where UserId = @userId and Available=1";

            Dictionary<string, object> Args = new Dictionary<string, object>()
			{
				{ "userId", userId }
			};
            return Query<string>(sql, Args);
        }

        public static List<DTO_EmailPatterns> GetEmailPatterns()
        {
            // Only rows with Available = 1, returned with their key and friendly name; the Args
            // dictionary is empty because the query has no parameters.
            string sql = $@"  select _key,FriendlyName from dim_emailpatterns where Available=1";

            Dictionary<string, object> Args = new Dictionary<string, object> ();
            List<DTO_EmailPatterns> emailPatterns = Query<DTO_EmailPatterns>(sql, Args);
            return emailPatterns;
        }

        /// <summary>
        /// Writes the failed-attempt counter and lock time exactly as held on the object. Nothing
        /// is changed in the caches.
        /// </summary>
        public static int UpdateUserLoginState(DTO_User user)
        {
            Dictionary<string, object> Args = new Dictionary<string, object>()
			{
				{ "FailedLoginAttempts", user.FailedLoginAttempts },
				{ "LockedTime", user.LockedTime },
				{ "Id", user.Id },
			};
            int recs = Execute(@"UPDATE Users
                         SET FailedLoginAttempts = @FailedLoginAttempts,
                             LockedTime = @LockedTime
                         WHERE Id = @Id", Args);
            return recs;
        }

    }

}
