/*
 * Carries one user's link to a workspace along with the workspace's own columns. The alias
 * properties have no storage: ShareType and dbstring_howshared both read and write HowShared, and
 * sharedbyint reads and writes SharedBy, so whichever name is set last wins.
 */
using System;
using ValtaTo.Utilities;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A user's link to a workspace (row of UserDashBoard) with the workspace in db; ShareType and
    /// dbstring_howshared fill HowShared, sharedbyint fills SharedBy.
    /// </summary>
    public class DTO_UserDashBoard
    {
        /// <summary>
        /// Static, so one delegate is shared by every instance. It takes an int and a string and
        /// returns a workspace.
        /// </summary>
        public static Func<int, string, DTO_DashBoard> deferredbindingGetDashboard { get; set; }
        public int Id { get; set; }
        public int userId { get; set; }
        public int DashBoardId { get; set; }
        public int DisplayOrder { get; set; }
        public Helper.DashBoardShareType HowShared { get; set; }
        public Helper.DashBoardShareType ShareType { get { return HowShared; } set { HowShared = value; } }
        public Helper.DashBoardShareType dbstring_howshared { get { return HowShared; } set { HowShared = value; } }
        public int SharedBy { get; set; }
        public int sharedbyint { get { return SharedBy; } set { SharedBy = value; } }
        public DateTime SharedOn { get; set; }
        public DateTime? LastAccessedOn { get; set; }
        public string rgborname_color { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int LastUpdatedByUserId { get; set; }
        public DateTime CreatedOn { get; set; }
        public int PrivacyLock { get; set; }
        public DateTime LastUpdatedOn { get; set; }
        public string DashBoardGuid { get; set; }
        public int CreatedByUserId { get; set; }
        public string AppGUID { get; set; }
        public DTO_DashBoard db { get; set; }
    }
}
