/*
 * Tests user preferences and per-device auth tokens against the shared database, receiving the
 * StandInFixture through the constructor. Its Failures map, keyed by the name of each start step
 * that failed, is checked first so a failed setup step shows up as a clear assertion. Users 501,
 * 502 and 601 are used only here.
 */
using System.Collections.Generic;
using System.Linq;
using ValtaTo.DataLayer;
using ValtaTo.DataTransferObjects;
using Xunit;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataLayer.Tests
{
    [Collection("database")]
    public class SetupTests
    {
        private readonly StandInFixture fixture;

        public SetupTests(StandInFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void UserPreferencesAreCreatedWithDefaultsAndUpdated()
        {
            // If the UserDAL start step had failed, the preference calls below would fail for an
            // unrelated reason.
            Assert.DoesNotContain("UserDAL", fixture.Failures.Keys);
            // User 501 has no stored preferences yet, so this call is expected to create the row.
            DTO_UserPreference created = UserPreferencesDAL.GetUserPreferenceObject(501);
            Assert.Equal(501, created.UserId);

            Assert.Equal(1, UserPreferencesDAL.SetUserPreference(501, UserPreference.UserFavWorkspace, "reports"));
            Assert.Equal("reports", UserPreferencesDAL.GetPreference(501, UserPreference.UserFavWorkspace));
            DTO_UserPreference stored = UserPreferencesDAL.GetUserPreferenceObject(501);
            Assert.Equal(501, stored.UserId);
            // Setting one preference leaves the others at their defaults, here "Y".
            Assert.Equal("Y", stored.ShowFirstTimeHelpWorkspace);
            // No preference row exists for user 502, so the lookup gives null rather than a
            // default.
            Assert.Null(UserPreferencesDAL.GetPreference(502, UserPreference.UserFavWorkspace));
        }

        [Fact]
        public void DeviceAuthTokenIsAddedThenReplaced()
        {
            Assert.True(AuthTokenDAL.AddAuthToken(new DTO_AuthToken { UserId = 601, DeviceId = 3, AuthTokenString = "first" }) > 0);
            // A second token for the same user and device returns 0 yet replaces the stored token,
            // as the read below shows.
            Assert.Equal(0, AuthTokenDAL.AddAuthToken(new DTO_AuthToken { UserId = 601, DeviceId = 3, AuthTokenString = "second" }));

            DTO_AuthToken token = AuthTokenDAL.GetAuthToken(601, 3);
            Assert.Equal("second", token.AuthTokenString);
            Assert.Equal(601, token.UserId);
            // Tokens are kept per device, so device 4 of the same user has none.
            Assert.Null(AuthTokenDAL.GetAuthToken(601, 4));
        }
    }
}
