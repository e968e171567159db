using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A form row's report status as read from the database.
    /// </summary>
    public class Response_Form_Status
    {
        public int StatusId { get; set; }
        public string ReportStatus { get; set; }
        public string LastUpdatedBy { get; set; }
        public DateTime LastUpdatedOn { get; set; }
        public bool IsReadOnly { get; set; }
    }
}
