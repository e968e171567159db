/*
 * Covers users, roles, privileges, role attributes, feature security codes, invitations, devices,
 * external sign-in providers, browser details, audits and role dashboards against the one database
 * shared by the "database" collection. Because that database persists across tests, each test
 * builds its own rows from a distinct number (10010, 10020, and so on) put into names, addresses,
 * ids and tokens, and filters its reads by that number so rows from other tests cannot interfere.
 * Several tests first assert that the start step they depend on is missing from fixture.Failures.
 * NewUser builds an approved user whose unique fields all derive from n.
 */
using System.IO;
using System.Diagnostics;
using System;
using System.Collections.Generic;
using System.Linq;
using ValtaTo.DataLayer;
using ValtaTo.DataTransferObjects;
using Xunit;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataLayer.Tests
{
    [Collection("database")]
    public class UsersSecurityTests
    {
        private readonly StandInFixture fixture;

        public UsersSecurityTests(StandInFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// Email, EmailGuid and ExternalUserId all include n, so the lookups by each of them find
        /// exactly this user; PrimaryRole carries only the role id.
        /// </summary>
        private static DTO_User NewUser(int n, int roleId) => new DTO_User
        {
            EmailAddress = $"j5user{n}@example.org", EmailGuid = $"j5guid-{n}", FirstName = "Jay" + n, LastName = "Five",
            UserStatusId = UserStatus.Approved, PrimaryRole = new DTO_Role { Id = roleId }, UserTypeNum = UserType.ValtaTo,
            CreatedOn = DateTime.Now, LastUpdatedOn = DateTime.Now, ExternalUserId = $"j5ext-{n}",
        };

        [Fact]
        public void UserIsCreatedThenReadByIdEmailGuidAndTokenAndUpdated()
        {
            Assert.DoesNotContain("UserDAL", fixture.Failures.Keys);
            // The role is created first because the new user needs its id.
            int roleId = RoleDAL.CreateRole(new DTO_Role { Name = "J5Role10010" });
            int userId = UserDAL.CreateNewUser(NewUser(10010, roleId), "pw10010");

            DTO_User user = UserDAL.GetUserInfo(userId, forcerefreshCache: true);
            // A tuple comparison checks four fields in one assert; the role name comes back filled
            // in even though NewUser set only the role id.
            Assert.Equal(("j5user10010@example.org", roleId, "J5Role10010", UserStatus.Approved), (user.EmailAddress, user.RoleId, user.PrimaryRole.Name, user.UserStatusId));
            Assert.Equal(userId, UserDAL.GetUserInfo_Email("j5user10010@example.org").Id);
            Assert.Equal(userId, UserDAL.GetUserInfo_EmailGuid("j5guid-10010").Id);
            Assert.Equal(userId, UserDAL.GetUserInfo_ExternalSSO("j5ext-10010", forceDB: true).Id);
            Assert.True(UserDAL.AddAuthToken("j5token-10010", userId));
            Assert.Equal(userId, UserDAL.GetUserInfoByAuthToken("j5token-10010").Id);
            Assert.Equal(new List<string> { "j5token-10010" }, UserDAL.GetUserTokensById(userId));
            // Removing a token removes all the user's tokens, from the cache too.
            Assert.True(UserDAL.AddAuthToken("j5token-10010b", userId));
            UserDAL.RemoveAuthToken("j5token-10010", userId);
            Assert.Null(UserDAL.GetUserInfoByAuthToken("j5token-10010b"));

            // The later sign-in uses this new address, so it fails unless the update took effect.
            Assert.Equal(1, UserDAL.UpdateUserEmailAddress(userId, "j5user10010b@example.org"));
            // With IsAdminChangePassword true the user is flagged to change the password; the
            // plain call further down clears the flag.
            Assert.Equal(1, UserDAL.UserSetNewPassword(userId, DateTime.Now, "pw10010b", IsAdminChangePassword: true));
            // The first argument is the expected user status; it must match the stored status for
            // the sign-in to succeed.
            DTO_User signedIn = UserDAL.ValidateUserSignInCredentials("Approved", "j5user10010b@example.org", "pw10010b");
            Assert.Equal(userId, signedIn.Id);
            Assert.True(signedIn.ForceUserToChangePassword);
            Assert.Equal(1, UserDAL.UserSetNewPassword(userId, DateTime.Now, "pw10010c"));
            // Read without forcerefreshCache, so the cached user must already show the cleared
            // flag.
            Assert.False(UserDAL.GetUserInfo(userId).ForceUserToChangePassword);
            Assert.Equal(new List<int> { userId }, UserDAL.GetUsers_RoleList(roleId));
            Assert.Contains(UserDAL.GetSimpleFilteredUserList("Jay10010 Five"), u => u.Id == userId);

            // Deleting marks the user Deleted instead of removing the row, so the user can still
            // be read and drops out of role lists.
            Assert.Equal(1, UserDAL.DeleteUser(userId, DateTime.Now, "gone"));
            Assert.Equal(UserStatus.Deleted, UserDAL.GetUserInfo(userId, forcerefreshCache: true).UserStatusId);
            Assert.Empty(UserDAL.GetUsers_RoleList(roleId));
        }

        [Fact]
        public void UserRulesRejectWrongCredentialsUnknownUsersAndStalePasswordLinks()
        {
            int roleId = RoleDAL.CreateRole(new DTO_Role { Name = "J5Role10020" });
            int userId = UserDAL.CreateNewUser(NewUser(10020, roleId), "pw10020");
            // A wrong password and a status that does not match the user's each give null rather
            // than an exception.
            Assert.Null(UserDAL.ValidateUserSignInCredentials("Approved", "j5user10020@example.org", "wrong"));
            Assert.Null(UserDAL.ValidateUserSignInCredentials("Registered", "j5user10020@example.org", "pw10020"));
            Assert.False(UserDAL.ValidateUserPassword("j5user10020@example.org", "wrong"));
            // The user was created as Approved, so confirming registration affects no rows.
            Assert.Equal(0, UserDAL.UserRegistrationConfirmed(userId, DateTime.Now));
            Assert.Null(UserDAL.GetUserInfo_Email("j5nobody10020@example.org"));
            // Adding a token for the unknown user 19999 throws exactly Exception, the only type
            // Assert.Throws accepts here.
            Assert.Throws<Exception>(() => UserDAL.AddAuthToken("j5token-10021", 19999));
            Assert.Null(UserDAL.GetUserInfoByAuthToken("j5token-10022"));

            // Two upserts for one user leave a single row holding the latest AppGUID, which the
            // direct count query confirms.
            UserDAL.UpsertUserPassDetails(new DTO_UserPassDetails { AppGUID = "j5link-10020a", userId = userId });
            UserDAL.UpsertUserPassDetails(new DTO_UserPassDetails { AppGUID = "j5link-10020b", userId = userId });
            Assert.Equal("j5link-10020b", UserDAL.GetUserPassDetails(new DTO_UserPassDetails { userId = userId }).AppGUID);
            Assert.Equal(1, BaseDAL.Query<int>("SELECT COUNT(*) FROM UserPassDetails WHERE UserId = @UserId", new Dictionary<string, object> { { "UserId", userId } }).Single());
            // After the delete, lookup by user id gives null.
            UserDAL.DeleteUserPassDetails(new DTO_UserPassDetails { userId = userId });
            Assert.Null(UserDAL.GetUserPassDetails(new DTO_UserPassDetails { userId = userId }));
        }

        [Fact]
        public void RoleIsCreatedWithPrivilegesAndAttributes()
        {
            Assert.DoesNotContain("RoleDAL", fixture.Failures.Keys);
            int roleId = RoleDAL.CreateRole(new DTO_Role { Name = "J5Role10030", AutoApprove = true });
            Assert.Equal(roleId, RoleDAL.GetRoleInfo("J5Role10030"));
            Assert.Equal("J5Role10030", RoleDAL.GetRoleName(roleId));
            // Neither role 0 nor "Nurse" is created by this test; the expected name and id 4 must
            // already be in the database.
            Assert.Equal(("FoundationsSystemAdmin", 4), (RoleDAL.GetRoleName(0), RoleDAL.GetRoleInfo("Nurse")));

            RoleDAL.AddPrivilege_Role(roleId, FeatureSecurityDAL.GetFeatureSecurityObject(HLOperation.ManageUsers));
            // Adding a list returns how many privileges it added, here 2.
            Assert.Equal(2, RoleDAL.AddPrivileges_Role(roleId, new List<DTO_FeatureSecurity> { FeatureSecurityDAL.GetFeatureSecurityObject(HLOperation.DrillThru), FeatureSecurityDAL.GetFeatureSecurityObject(HLOperation.Find) }));
            DTO_Role role = RoleDAL.GetRole(roleId);
            // Sequence is never set by the test, so 500 is the value the role is expected to get
            // on creation.
            Assert.Equal(("J5Role10030", 500, true), (role.Name, role.Sequence, role.AutoApprove));
            // Ordering by enum name makes the check independent of the order the privileges are
            // stored in.
            Assert.Equal(new[] { HLOperation.DrillThru, HLOperation.Find, HLOperation.ManageUsers }, role.RoleSecurityCodes.Select(c => c.SecEnum).OrderBy(e => e.ToString()));
            Assert.Contains(roleId, RoleDAL.getRoleIDsByPrivilege(HLOperation.Find));

            // Metadata id 10031 is attached with the implicit filter on, so it shows in both the
            // plain and the implicit-filter lists.
            RoleDAL.AddAttribute_Role(10031, roleId, isImplicitFilter: true);
            Assert.Equal(new[] { 10031 }, RoleDAL.GetRoleAttributes(roleId).Select(a => a.MetadataId));
            Assert.Equal(new[] { 10031 }, RoleDAL.GetRoleAttributesWithImplicitFilter(roleId));
            // "Locat" is a partial name; FieldKey 110 must be among the matching attributes
            // already in the database.
            Assert.Contains(110, RoleDAL.GetFilteredAttributes("Locat").Select(a => a.FieldKey));
            // Turning the implicit filter off keeps the attribute but drops it from the
            // implicit-filter list, which RoleDashBoardDAL also sees.
            Assert.Equal(1, RoleDAL.UpdateAttribute_Role(10031, roleId, false));
            Assert.Empty(RoleDAL.GetRoleAttributesWithImplicitFilter(roleId));
            Assert.False(new RoleDashBoardDAL().GetRoleAttribute(roleId).Single().ImplicitFilter);
            Assert.Equal(1, RoleDAL.DeleteAllAttributes_Role(roleId));
            Assert.Empty(RoleDAL.GetRoleAttributes(roleId));
        }

        [Fact]
        public void SecurityCodeHoldersAreFoundByRoleAndIncludeAttributeLessExcluded()
        {
            int plainRole = RoleDAL.CreateRole(new DTO_Role { Name = "J5Role10060" });
            int findRole = RoleDAL.CreateRole(new DTO_Role { Name = "J5Role10061" });
            RoleDAL.AddPrivilege_Role(findRole, FeatureSecurityDAL.GetFeatureSecurityObject(HLOperation.Find));
            int codeKey = (int)HLOperation.Find; // AppSecurityCodes._key starts at 0, as securityenum does
            int included = UserDAL.CreateNewUser(NewUser(10060, plainRole), "pw");
            int byRole = UserDAL.CreateNewUser(NewUser(10061, findRole), "pw");
            int excluded = UserDAL.CreateNewUser(NewUser(10062, findRole), "pw");
            UserDAL.SetUserAttributeTable(73, included, codeKey);
            // byRole's only attribute row uses neither 73 nor 74, so its inclusion rests on the
            // role privilege alone.
            UserDAL.SetUserAttributeTable(10061, byRole, 1);
            UserDAL.SetUserAttributeTable(74, excluded, codeKey);

            List<int> holders = UserDAL.GetUsers_SecurityCode(HLOperation.Find).Select(u => u.Id).ToList();
            Assert.Contains(included, holders);
            Assert.Contains(byRole, holders);
            Assert.DoesNotContain(excluded, holders);
        }

        [Fact]
        public void RoleLookupsGiveTheirNotFoundAnswers()
        {
            var ex = Assert.Throws<Exception>(() => RoleDAL.GetRole(19998));
            Assert.Equal("Role not found for RoleId: 19998", ex.Message);
            Assert.Equal(-1, RoleDAL.GetRoleInfo("J5NoRole10040"));
            Assert.Equal(string.Empty, RoleDAL.GetRoleName(19998));
            Assert.Equal(0, RoleDAL.UpdateImplicitFilterAttribute_Role(new List<int>(), 19998, true));
        }

        [Fact]
        public void FeatureSecurityCodesAreSeededLoadedAndSearched()
        {
            Assert.DoesNotContain("FeatureSecurityDAL", fixture.Failures.Keys);
            Assert.Equal("ManageUsers", FeatureSecurityDAL.GetFeatureSecurityObject(HLOperation.ManageUsers).SecCode);
            Assert.Null(FeatureSecurityDAL.GetFeatureSecurityObject(HLOperation.AllowExportPDF));

            // The lowercase search text still matches the mixed-case codes, and the results come
            // back in alphabetical order with the matching enum value set.
            List<DTO_FeatureSecurity> found = FeatureSecurityDAL.GetFilteredSecurities("drillthru_s", null);
            Assert.Equal(new[] { "DrillThru_SetDefault", "DrillThru_SetDefaultColumnOrder", "DrillThru_Switch" }, found.Select(f => f.SecCode));
            Assert.Equal(HLOperation.DrillThru_Switch, found[2].SecEnum);
            Assert.Empty(FeatureSecurityDAL.GetFilteredSecurities("ViewStackTrace", null));
        }

        [Fact]
        public void FeatureSecurityCodesMatchTheOperationEnum()
        {
            var log = new StringWriter();
            var listener = new TextWriterTraceListener(log);
            Trace.Listeners.Add(listener);
            try
            {
                FeatureSecurityDAL.Initialize("");
            }
            finally
            {
                // Flushing before removal makes sure all written text reaches the StringWriter;
                // removal in finally stops the global listener list from keeping it for other
                // tests.
                listener.Flush();
                Trace.Listeners.Remove(listener);
            }
            Assert.DoesNotContain("SecurityCodes OutOfSync", log.ToString());
        }

        [Fact]
        public void InvitationIsSentReinvitedAndFound()
        {
            var invites = new InviteDAL();
            var invite = new InviteDetails { EmailAddress = "j5invite10060@example.org", FirstName = "In", LastName = "Vee" };
            // A new invite returns a positive id and gets a non-empty EmailGuid; reads by 10060
            // find exactly this one invitee.
            Assert.True(invites.SendInvite(10060, invite, "Sent") > 0);
            DTO_Invitee sent = invites.GetInvitees(10060).Single();
            Assert.Equal(("j5invite10060@example.org", "Sent"), (sent.EmailAddress, sent.Status));
            Assert.NotEqual(Guid.Empty, sent.EmailGuid);

            // Re-inviting updates the status of the existing row instead of adding a second one,
            // as Single() below confirms.
            Assert.Equal(1, invites.ReInvite(10060, invite, "Resent"));
            Assert.Equal("Resent", invites.GetInvitees(10060).Single().Status);
            // The lookup returns 10060 when that number matches the invite and 0 when it does not.
            Assert.Equal(10060, invites.GetInviteDetails(10060, invite));
            Assert.Equal(0, invites.GetInviteDetails(10061, invite));
            Assert.Equal(1, invites.UpdateInviteeStatus("j5invite10060@example.org", "Joined"));
            Assert.Equal("Joined", invites.GetInvitees(10060).Single().Status);
        }

        [Fact]
        public void DeviceIsRegisteredMovedAndDeregistered()
        {
            Assert.DoesNotContain("DeviceDAL", fixture.Failures.Keys);
            var device = new DTO_Device { DeviceId = "j5device-10070", DeviceType = 2, RegisteredTo = 10070, GcmId = "gcm", AppVersion = "1.0" };
            // Registering the same DeviceId again updates the existing row, moving the device to
            // user 10071 with the new GcmId and AppVersion.
            Assert.True(DeviceDAL.RegisterDevice(device));
            device.RegisteredTo = 10071;
            device.GcmId = "gcm2";
            device.AppVersion = "1.1";
            Assert.True(DeviceDAL.RegisterDevice(device));

            DTO_Device stored = DeviceDAL.GetDeviceByDeviceId("j5device-10070");
            Assert.Equal((10071, 2, "gcm2", "1.1"), (stored.RegisteredTo, stored.DeviceType, stored.GcmId, stored.AppVersion));
            Assert.Empty(DeviceDAL.getDevicesForUser(10070));
            Assert.True(DeviceDAL.IsDeviceRegisteredToUser("j5device-10070", 10071));
            Assert.False(DeviceDAL.IsDeviceRegisteredToUser("j5device-10070", 10070));
            // Deregistering returns true only when a registration existed, so the second call
            // gives false.
            Assert.True(DeviceDAL.DeregisterDevice("j5device-10070"));
            Assert.False(DeviceDAL.DeregisterDevice("j5device-10070"));
            Assert.Null(DeviceDAL.GetDeviceByDeviceId("j5device-10070"));
        }

        [Fact]
        public void OpenIdProvidersListsOnlyAvailableOnes()
        {
            Assert.DoesNotContain("ExternalAuthenticationDAL", fixture.Failures.Keys);
            // Rows are inserted directly with SQL; the "j5client-" prefix filter ignores any other
            // providers, and only the row with Available = 1 should come back.
            BaseDAL.Execute("INSERT INTO OpenIDSSOConfig (OpenIdClientId, OpenIDProvider, Available) VALUES ('j5client-10080', 'J5On', 1), ('j5client-10081', 'J5Off', 0)");
            List<DTO_OpenIDProvider> providers = ExternalAuthenticationDAL.GetOpenIDProviders().Where(p => p.OpenIdClientId.StartsWith("j5client-")).ToList();
            Assert.Equal("J5On", providers.Single().OpenIDProvider);
            Assert.True(providers[0]._key > 0);
        }

        [Fact]
        public void BrowserDetailsAreStoredAndRefreshed()
        {
            var details = new DTO_UserBrowserDetails { UserAgent = "agent", UserId = 10090, IsMobile = "false", ScreenResolution = "1920x1080", Fingerprint = 1009012345, BrowserName = "b", Engine = "e", BrowserMajorVersion = 9, BrowserVersion = "9.1", OSName = "os", OSVersion = "1" };
            Assert.False(UserActivityDAL.CheckUserDetailsExistsInUserBrowserDetails(10090, 1009012345));
            // The same details are passed twice and both are inserted, so the count is 2; .Result
            // blocks on the returned task.
            Assert.Equal(2, UserActivityDAL.CreateBrowserDetails(new List<DTO_UserBrowserDetails> { details, details }).Result);
            Assert.True(UserActivityDAL.CheckUserDetailsExistsInUserBrowserDetails(10090, 1009012345));
            // The refresh touches both rows, and an empty list inserts nothing.
            Assert.Equal(2, UserActivityDAL.UpdateCreatedOnBrowserDetails(details).Result);
            Assert.Equal(0, UserActivityDAL.CreateBrowserDetails(new List<DTO_UserBrowserDetails>()).Result);
        }

        [Fact]
        public void AuditAndActivityAreLoggedFilteredAndCleanedUp()
        {
            Assert.DoesNotContain("AuditDAL", fixture.Failures.Keys);
            // The two audits get consecutive ids, the first dated two days back and the second
            // now.
            int first = AuditDAL.AddAudit(new DTO_Audit { UserId = 10100, IPAddress = "10.0.0.1", AuditedOn = DateTime.Now.AddDays(-2), AuditType = "SignIn", AuditMessage = "j5 audit 10100 old" });
            int second = AuditDAL.AddAudit(new DTO_Audit { UserId = 10100, SessionId = "s10100", IPAddress = "10.0.0.1", AuditedOn = DateTime.Now, AuditType = "SignOut", AuditMessage = "j5 audit 10100 new" });
            Assert.Equal(first + 1, second);

            List<DTO_AuditDetails> all = new AuditDAL().GetAuditData(new DTO_AuditFilter { AuditUser = 10100, AuditMessage = "j5 audit" });
            // Results are expected newest first, and the audit saved without a SessionId reads
            // back as the text "null".
            Assert.Equal(new[] { second, first }, all.Select(a => a.Id));
            Assert.Equal(("null", "SignIn"), (all[1].SessionId, all[1].AuditType));
            // A cutoff of one day ago splits the two audits: AuditFrom keeps only the new one,
            // AuditTo only the old one.
            Assert.Equal(new[] { second }, new AuditDAL().GetAuditData(new DTO_AuditFilter { AuditUser = 10100, AuditFrom = DateTime.Now.AddDays(-1) }).Select(a => a.Id));
            Assert.Equal(new[] { first }, new AuditDAL().GetAuditData(new DTO_AuditFilter { AuditUser = 10100, AuditTo = DateTime.Now.AddDays(-1) }).Select(a => a.Id));

            // AddActivity returns a task, waited on so the rows exist before cleanup.
            AuditDAL.AddActivity(new List<DTO_ActivityAudit>
            {
                new DTO_ActivityAudit { UserId = 10101, AuditedOn = DateTime.Now.AddDays(-40), ActivityMessage = "old" },
                new DTO_ActivityAudit { UserId = 10101, AuditedOn = DateTime.Now, ActivityMessage = "new" },
            }, "v10101").Wait();
            // Cleanup with 30 days removes the 40-day-old row and keeps the new one.
            Assert.True(AuditDAL.CleanupActivityLogsTable(30));
            Assert.Equal(new List<string> { "new" }, BaseDAL.Query<string>("SELECT ActivityMessage FROM Activity WHERE UserId = 10101 AND DeploymentVersion = 'v10101'"));
        }

        [Fact]
        public void RoleDashboardIsAssignedListedAndRemoved()
        {
            int roleId = RoleDAL.CreateRole(new DTO_Role { Name = "J5Role10110" });
            int userId = UserDAL.CreateNewUser(NewUser(10110, roleId), "pw10110");
            int dashBoardId = DashBoardDAL.CreateNewDashBoard(new DTO_DashBoard { Name = "J5Board10110", Description = "d", LastUpdatedByUserId = userId, CreatedByUserId = userId, CreatedOn = DateTime.Now, LastUpdatedOn = DateTime.Now, DashBoardGuid = string.Empty });
            // The new dashboard is offered for the role before it is assigned and no longer
            // offered afterwards.
            Assert.Contains(dashBoardId, new RoleDashBoardDAL().GetRoleDashBoardsToAdd(roleId));

            // The instance carries RoleId and DashBoardId for the add and delete calls on it.
            var assignment = new RoleDashBoardDAL { RoleId = roleId, DashBoardId = dashBoardId };
            Assert.True(assignment.AddRoleDashBoard() > 0);
            Assert.Equal(new List<int> { dashBoardId }, RoleDashBoardDAL.GetRoleDashBoards(roleId));
            Assert.Equal(new List<int> { dashBoardId }, new RoleDashBoardDAL().GetRoleDashBoardsIDs(roleId));
            Assert.Equal("J5Role10110", new RoleDashBoardDAL().GetRolesForDashBoard(dashBoardId).Single().Name);
            DTO_RoleDashBoardDetails details = new RoleDashBoardDAL().GetRoleDashBoards_Details(roleId).Single();
            // The detail row is matched by the assignment's Id, the dashboard name and the first
            // name of the creating user.
            Assert.Equal((assignment.Id, "J5Board10110", "Jay10110"), (details.Id, details.Name, details.FirstName));
            Assert.DoesNotContain(dashBoardId, new RoleDashBoardDAL().GetRoleDashBoardsToAdd(roleId));

            // Deleting returns one affected row, after which the role has no dashboards.
            Assert.Equal(1, assignment.DeleteRoleDashBoard());
            Assert.Empty(RoleDashBoardDAL.GetRoleDashBoards(roleId));
        }
    }
}
