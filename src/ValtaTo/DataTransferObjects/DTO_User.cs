/*
 * Holds a user's profile and settings, plus three collections that are loaded lazily: attributes,
 * roles and allowed operations. Each Get method calls its static delegate only while its private
 * cache field is null, then keeps the result. Each Set method replaces the cache directly and
 * skips the delegate. The static delegates are shared by every instance and must be assigned
 * before a Get runs on an empty cache, since invoking a null delegate throws
 * NullReferenceException. IsFeatureAllowed reads through GetFeatureSecurity, so it can trigger
 * that load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A signed-in or listed user; attributes, roles and permissions load on first use through the
    /// deferred bindings that UserDAL sets.
    /// </summary>
    public class DTO_User
    {
        /// <summary>
        /// Called as (Id, 0), so the full attribute list is loaded once and any filtering by
        /// metadata id happens in memory.
        /// </summary>
        public static Func<int, int, List<DTO_UserAttribute>> deferredbindinggogetualist;
        public static Func<DTO_User, HashSet<HLOperation>> deferredbindingGetFeatureSecurity;
        public static Func<DTO_User, List<DTO_Role>> deferredbindingGetAllUserRoles;

        private List<DTO_UserAttribute> userAttributes;
        private HashSet<HLOperation> featureSecurity;
        private List<DTO_Role> allRoles;
        private DTO_User proxyUser;

        public int Id { get; set; }
        public string EmailAddress { get; set; }
        public string EmailGuid { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        /// <summary>
        /// Plain concatenation turns a null part into empty text. For example, FirstName "Ann" with
        /// a null LastName gives "Ann " with a trailing space.
        /// </summary>
        public string FullName { get { return FirstName + " " + LastName; } }
        public string TimeZone { get; set; }
        public DTO_Role PrimaryRole { get; set; }
        public int RoleId { get; set; }
        public UserStatus UserStatusId { get; set; }
        public UserType UserTypeNum { get; set; }
        public string NationalProviderID { get; set; }
        public string OrganizationName { get; set; }
        public DateTime CreatedOn { get; set; }
        public DateTime? ConfirmedOn { get; set; }
        public DateTime? ApprovedOn { get; set; }
        public string ApprovedComment { get; set; }
        public DateTime? RejectedOn { get; set; }
        public string RejectedComment { get; set; }
        public DateTime? DeletedOn { get; set; }
        public string DeletedComment { get; set; }
        public DateTime? LastUpdatedOn { get; set; }
        public DateTime? LastSignInOn { get; set; }
        public int ProviderId { get; set; }
        public DateTime? LastNotificationVisitOn { get; set; }
        public bool AllowDataExport { get; set; }
        public bool AllowPatientLookup { get; set; }
        public bool AllowDataFix { get; set; }
        public bool AllowUserNote { get; set; }
        public bool AllowActivePanel { get; set; }
        public string DomainSlashUserid { get; set; }
        public string ExternalUserEmail { get; set; }
        public string ExternalUserId { get; set; }
        public string secId { get; set; }
        public string samAccountName { get; set; }
        public bool ForceUserToChangePassword { get; set; }
        public DisplayMode DisplayMode { get; set; }
        public DTO_UserPreference userprefs { get; set; }
        public string Location { get; set; }
        public bool AllowUserProxy { get; set; }
        public object personalizationInfo { get; set; }
        public bool ReleasePopupShown { get; set; }
        public DateTime? LockedTime { get; set; }
        public int FailedLoginAttempts { get; set; }
        public string proxyMasterUserName { get; set; }
        public string sessionKey { get; set; }

        /// <summary>
        /// With the default 0, the cached list itself is returned, so a caller's changes to it
        /// change the cache. Any other id gives a new filtered list: for example, 12 returns only
        /// attributes whose MetaDataId is 12, possibly none.
        /// </summary>
        public List<DTO_UserAttribute> GetUserAttributes(int specificmetadataid = 0)
        {
            if (userAttributes == null)
                userAttributes = deferredbindinggogetualist(Id, 0);
            return specificmetadataid == 0 ? userAttributes : userAttributes.Where(a => a.MetaDataId == specificmetadataid).ToList();
        }

        /// <summary>
        /// Passing null empties the cache, so the next GetUserAttributes call loads again through
        /// the delegate.
        /// </summary>
        public void SetUserAttributes(List<DTO_UserAttribute> attributes)
        {
            userAttributes = attributes;
        }

        /// <summary>
        /// The delegate receives the whole user, not only Id. A null result leaves the cache empty,
        /// so the next call asks again.
        /// </summary>
        public List<DTO_Role> GetAllRoles()
        {
            if (allRoles == null)
                allRoles = deferredbindingGetAllUserRoles(this);
            return allRoles;
        }

        public void SetAllRoles(List<DTO_Role> roles)
        {
            allRoles = roles;
        }

        public HashSet<HLOperation> GetFeatureSecurity()
        {
            if (featureSecurity == null)
                featureSecurity = deferredbindingGetFeatureSecurity(this);
            return featureSecurity;
        }

        public void SetFeatureSecurity(HashSet<HLOperation> features)
        {
            featureSecurity = features;
        }

        /// <summary>
        /// A hash set lookup. The first call on an instance may load the set through
        /// GetFeatureSecurity.
        /// </summary>
        public bool IsFeatureAllowed(HLOperation operation)
        {
            return GetFeatureSecurity().Contains(operation);
        }

        public void SetProxyUser(DTO_User user)
        {
            proxyUser = user;
        }
    }
}
