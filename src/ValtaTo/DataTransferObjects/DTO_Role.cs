using System;
using System.Collections.Generic;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A user role (a row of Roles) with its permissions; the AutoApproveBool alias fills AutoApprove
    /// and a RoleId column fills Id.
    /// </summary>
    public class DTO_Role
    {
        public int Id { get; set; }
        public int RoleId { get { return Id; } set { Id = value; } }
        public string Name { get; set; }
        public int Sequence { get; set; }
        public bool AutoApprove { get; set; }
        public bool AutoApproveBool { get { return AutoApprove; } set { AutoApprove = value; } }
        public bool IsRestrictedBool { get; set; }
        public List<DTO_FeatureSecurity> RoleSecurityCodes { get; set; }
    }
}
