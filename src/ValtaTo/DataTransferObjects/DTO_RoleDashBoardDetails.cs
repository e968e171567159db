using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A dashboard assigned to a role, with its creator's name.
    /// </summary>
    public class DTO_RoleDashBoardDetails
    {
        public int Id { get; set; }
        public int DashBoardId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int LastUpdatedByUserId { get; set; }
        public DateTime LastUpdatedOn { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
    }
}
