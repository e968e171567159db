using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// One row of DashBoard as listed through the API; Id fills WorkspaceId and DashBoardGuid fills wsid.
    /// </summary>
    public class DTO_Workspace
    {
        public int WorkspaceId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int LastUpdatedByUserId { get; set; }
        public string Deleted { get; set; }
        public DateTime CreatedOn { get; set; }
        public DateTime LastUpdatedOn { get; set; }
        public string wsid { get; set; }
        public int privacyLock { get; set; }
        public int CreatedByUserId { get; set; }
        public int dashboardType { get; set; }
        public string additionalData { get; set; }
        public string profilePic { get; set; }
        public string rgborname_color { get; set; }
    }
}
