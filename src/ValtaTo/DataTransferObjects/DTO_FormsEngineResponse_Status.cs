using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A form row's report status as returned to the client; LastUpdatedOn is formatted text.
    /// </summary>
    public class DTO_FormsEngineResponse_Status
    {
        public int StatusId { get; set; }
        public string ReportStatus { get; set; }
        public string LastUpdatedBy { get; set; }
        public string LastUpdatedOn { get; set; }
        public bool IsReadOnly { get; set; }
    }
}
