/*
 * Carries one user's row as plain settable properties with no logic of its own. Nullable members
 * keep a database NULL apart from zero, false or DateTime.MinValue, so code reading a row must
 * check HasValue before using them.
 */
using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A row of Users as stored.
    /// </summary>
    public class DTO_UserTable
    {
        public int Id { get; set; }
        public string EmailAddress { get; set; }
        public string EmailGuid { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Password { get; set; }
        /// <summary>
        /// Text of a Helper.UserStatus name. Helper.EnumParse&lt;Helper.UserStatus&gt; ignores
        /// case, and for null or unknown text it returns Registered, the member with value 0.
        /// </summary>
        public string UserStatus { get; set; }
        public int RoleId { get; set; }
        /// <summary>
        /// A Helper.UserType value as a number, for example 1 for ValtaTo.
        /// </summary>
        public int UserTypeId { get; set; }
        public string NationalProviderID { get; set; }
        public string OrganizationName { get; set; }
        public DateTime CreatedOn { get; set; }
        /// <summary>
        /// Null when the column is NULL. ApprovedOn, RejectedOn and DeletedOn each have their own
        /// comment string beside them.
        /// </summary>
        public DateTime? ConfirmedOn { get; set; }
        public DateTime? ApprovedOn { get; set; }
        public string ApprovedComment { get; set; }
        public DateTime? RejectedOn { get; set; }
        public string RejectedComment { get; set; }
        public DateTime? DeletedOn { get; set; }
        public string DeletedComment { get; set; }
        public DateTime? LastUpdatedOn { get; set; }
        public DateTime? LastSignInOn { get; set; }
        public string SessionId { get; set; }
        public int? ProviderId { get; set; }
        public DateTime? LastNotificationVisitOn { get; set; }
        /// <summary>
        /// The Allow flags are bool?, so a null stays distinct from false, and GetValueOrDefault()
        /// turns that null into false.
        /// </summary>
        public bool? AllowDataExport { get; set; }
        /// <summary>
        /// Unlike most timestamps here this is non-nullable, as CreatedOn is, so a missing value
        /// leaves DateTime.MinValue.
        /// </summary>
        public DateTime LastPasswordUpdatedOn { get; set; }
        public bool? AllowPatientLookup { get; set; }
        public bool? AllowDataFix { get; set; }
        public bool? AllowUserNote { get; set; }
        public bool? AllowActivePanel { get; set; }
        public string DomainSlashUserid { get; set; }
        public DateTime? LastAccessedOn { get; set; }
        public bool Available { get; set; }
        public string DisplayName { get; set; }
        public string ExternalUserId { get; set; }
        public string ExternalUserEmail { get; set; }
        public int? dur_lastsignin_to_today { get; set; }
        public bool ForceUserToChangePassword { get; set; }
        public int DisplayMode { get; set; }
        public int FailedLoginAttempts { get; set; }
        public DateTime? LockedTime { get; set; }
        public bool ReleasePopupShown { get; set; }
        public string secId { get; set; }
        public string samAccountName { get; set; }
        public string rolename { get; set; }
        public string Location { get; set; }
        public bool AllowUserProxy { get; set; }
    }
}
