/*
 * The int-typed alias properties cast to and from the enum members. This lets an int column fill
 * PrivacyLock or ShareType without a separate mapping step.
 */
using System;
using System.Collections.Generic;
using ValtaTo.Utilities;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A workspace (row of DashBoard) with its report count and share counts; the ...toEnum columns
    /// fill PrivacyLock, ShareType and dashboardType, and Id fills DashBoardId.
    /// </summary>
    public class DTO_DashBoard
    {
        /// <summary>
        /// Static, so one value is shared by every instance. It is null until some caller assigns a
        /// function, and this class never calls it.
        /// </summary>
        public static Func<int, Helper.DashBoardShareType, List<DTO_ShareUserInfo>> deferredbindingGetDashboardShareList { get; set; }
        public int DashBoardId { get; set; }
        public int Id { get { return DashBoardId; } set { DashBoardId = value; } }
        public string DashBoardGuid { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int LastUpdatedByUserId { get; set; }
        public string Deleted { get; set; }
        public DateTime CreatedOn { get; set; }
        public DateTime LastUpdatedOn { get; set; }
        public Helper.PrivacyLock PrivacyLock { get; set; }
        /// <summary>
        /// Casts without a range check: setting 99 stores (Helper.PrivacyLock)99 even if no such
        /// member exists, and the getter returns 99 again.
        /// </summary>
        public int PrivacyLocktoEnum { get { return (int)PrivacyLock; } set { PrivacyLock = (Helper.PrivacyLock)value; } }
        public int CreatedByUserId { get; set; }
        public int dashboardType { get; set; }
        /// <summary>
        /// A plain int pass-through, because dashboardType has no enum type here.
        /// </summary>
        public int dashboardTypetoEnum { get { return dashboardType; } set { dashboardType = value; } }
        public string additionalData { get; set; }
        public string profilePic { get; set; }
        public string rgborname_color { get; set; }
        public string javascriptprocessor { get; set; }
        public string AppGUID { get; set; }
        public int numberofVU { get; set; }
        public int SharedRolesCount { get; set; }
        public int SharedUsersCount { get; set; }
        public Helper.DashBoardShareType ShareType { get; set; }
        /// <summary>
        /// Uses the same unchecked cast as PrivacyLocktoEnum, applied to ShareType.
        /// </summary>
        public int ShareTypeToEnum { get { return (int)ShareType; } set { ShareType = (Helper.DashBoardShareType)value; } }
        public int SharedBy { get; set; }
    }
}
