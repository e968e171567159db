using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// The audit messages of a checkbox for its true, false and unknown values (z_dim_audit_message).
    /// </summary>
    public class ResponseCheckboxAuditMessage
    {
        public long Id { get; set; }
        public string TrueMessage { get; set; }
        public string FalseMessage { get; set; }
        public string UnknownMessage { get; set; }
    }
}
