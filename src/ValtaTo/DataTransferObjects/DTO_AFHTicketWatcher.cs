using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A user watching a help request (an AFH_Ticket_Watchers row); DeletedOn is set when the watch ended.
    /// </summary>
    public class DTO_AFHTicketWatcher
    {
        public int _key { get; set; }
        public int AFH_TicketId { get; set; }
        public int userId { get; set; }
        public DateTime CreatedOn { get; set; }
        public DateTime? DeletedOn { get; set; }
    }
}
