using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A form edit lock (z_Form_Locks) on one row of a table.
    /// </summary>
    public class DTO_Locks
    {
        public int Id { get; set; }
        public string LockGuid { get; set; }
        public string Fk_TableName { get; set; }
        public string Fk_ObjectLocatorId { get; set; }
        public int LockedById { get; set; }
        public DateTime LockedAt { get; set; }
    }
}
