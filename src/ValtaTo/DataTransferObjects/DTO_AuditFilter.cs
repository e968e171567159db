using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// Filter for the audit list: date range, user (0 for any) and message text.
    /// </summary>
    public class DTO_AuditFilter
    {
        public DateTime? AuditFrom { get; set; }
        public DateTime? AuditTo { get; set; }
        public int AuditUser { get; set; }
        public string AuditMessage { get; set; }
    }
}
