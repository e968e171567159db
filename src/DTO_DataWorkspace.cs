/*
 * Holds one workspace as it passes between layers: identity, text, timestamps, report list,
 * creator, last editor and sharing details. It has no behaviour of its own. Privacy appears twice,
 * as the int dashBoardPrivacy and as the DTO_PrivacyLock object Privacy.
 */
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using System;
using System.Collections.Generic;

namespace ValtaTo.DataLayer
{
    public class DTO_DataWorkspace
    {
        public int WorkspaceId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int NumberOfVUs { get; set; }
        public DateTime LastUpdatedOn { get; set; }
        public DateTime CreatedOn { get; set; }
        public int dashBoardPrivacy { get; set; }
        public DTO_PrivacyLock Privacy { get; set; }
        /// <summary>
        /// The list properties have no initializer, so VUs, SharedUsersInfo and RolesForWorkSpace
        /// stay null until assigned.
        /// </summary>
        public List<DTO_VisualUnit> VUs { get; set; }
        public string wsid { get; set; }
        public string Type { get; set; }
        public object AdditionalData { get; set; }
        public string ProfilePic { get; set; }
        public DTO_User CreatedBy { get; set; }
        public DTO_User LastUpdatedByUser { get; set; }
        /// <summary>
        /// These counts default to 0 when a source leaves them unset.
        /// </summary>
        public int SharedRolesCount { get; set; }
        public int SharedUsersCount { get; set; }
        public string rgborname_color { get; set; }
        public List<DTO_ShareUserInfo> SharedUsersInfo { get; set; }
        public Helper.DashBoardShareType ShareType { get; set; }
        public Helper.UserType UserTypeNum { get; set; }
        public List<DTO_Role> RolesForWorkSpace { get; set; }
        public Boolean allowEdit { get; set; }
        public string AppGUID { get; set; }
    }
}
