using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// An Audit row with the name and address of the user it belongs to.
    /// </summary>
    public class DTO_AuditDetails
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public string SessionId { get; set; }
        public string IPAddress { get; set; }
        public DateTime AuditedOn { get; set; }
        public string AuditType { get; set; }
        public bool Available { get; set; }
        public string AuditMessage { get; set; }
        public int fk_AutoTestRun { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string EmailAddress { get; set; }
    }
}
