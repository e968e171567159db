using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A comment on a leave request (an LMS_RequestComments row).
    /// </summary>
    public class DTO_LeaveComments
    {
        public int Id { get; set; }
        public int fk_RequestId { get; set; }
        public DateTime ts_CreationDateTime { get; set; }
        public int PostedById { get; set; }
        public string Comment { get; set; }
        public int UserId { get; set; }
    }
}
