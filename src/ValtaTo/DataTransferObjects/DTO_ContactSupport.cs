using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A contact support message (a ContactSupport row).
    /// </summary>
    public class DTO_ContactSupport
    {
        public DateTime CreatedOn { get; set; }
        public string FullName { get; set; }
        public string EmailAddress { get; set; }
        public string PhoneNumber { get; set; }
        public string Organization { get; set; }
        public string Message { get; set; }
    }
}
