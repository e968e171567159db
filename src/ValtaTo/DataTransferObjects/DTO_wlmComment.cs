using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A comment on a workload request, as returned by vw_wlmComments.
    /// </summary>
    public class DTO_wlmComment
    {
        public int id { get; set; }
        public int requestId { get; set; }
        public int postedById { get; set; }
        public bool isDeleted { get; set; }
        public string Comment { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string EmailAddress { get; set; }
        public DateTime ts_creationDateTime { get; set; }
    }
}
