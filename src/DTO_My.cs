/*
 * Carries a workspace in a flatter shape than DTO_DataWorkspace. Privacy is a plain int, and
 * sharing is reduced to the two counts and a share type. LatestVisited is added. It has no
 * behaviour, and VUs stays null until assigned.
 */
using System;
using System.Collections.Generic;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
namespace ValtaTo.DataLayer
{
    public class DTO_My
    {
        public int WorkspaceId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int NumberOfVUs { get; set; }
        public DateTime LastUpdatedOn { get; set; }
        public DateTime CreatedOn { get; set; }
        public int Privacy { get; set; }
        public List<DTO_VisualUnit> VUs { get; set; }
        public string wsid { get; set; }
        public string Type { get; set; }
        public object AdditionalData { get; set; }
        public string rgborname_color { get; set; }
        public string ProfilePic { get; set; }
        public DTO_User CreatedBy { get; set; }
        public DTO_User LastUpdatedByUser { get; set; }
        public int SharedRolesCount { get; set; }
        public int SharedUsersCount { get; set; }
        public int LatestVisited { get; set; }
        public Helper.DashBoardShareType ShareType { get; set; }
    }
}
