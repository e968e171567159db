using System;
using System.Collections.Generic;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// The notification texts gathered for one user's email, with the subject to send them under.
    /// </summary>
    public class DTO_NotificationList
    {
        public List<string> Message { get; set; }
        public string Subject { get; set; }
    }
}
