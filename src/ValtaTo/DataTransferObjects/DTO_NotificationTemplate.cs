using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// The template a notification is written from.
    /// </summary>
    public class DTO_NotificationTemplate
    {
        public int Id { get; set; }
    }
}
