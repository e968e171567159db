/*
 * Holds one leave request's fields and its comment list as plain settable properties; nothing here
 * computes or checks values.
 */
using System;
using System.Collections.Generic;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A leave request (an LMS_Request row) with its comments; lastReadByCurrentUser is when the user read it.
    /// </summary>
    public class DTO_LeaveApplication
    {
        public int Id { get; set; }
        public int RequesterId { get; set; }
        public int fk_VacationType { get; set; }
        public int fk_RequestStatus { get; set; }
        public DateTime ts_StartingDateTime { get; set; }
        public DateTime ts_EndingDateTime { get; set; }
        public DateTime ts_CreationDateTime { get; set; }
        public DateTime ts_ModificationDateTime { get; set; }
        public int ModifiedByUserId { get; set; }
        public int ApproverUserId { get; set; }
        public int UserId { get; set; }
        public int fk_DutyLocation { get; set; }
        /// <summary>
        /// Not nullable, so a request never read or never assigned here keeps DateTime.MinValue.
        /// </summary>
        public DateTime lastReadByCurrentUser { get; set; }
        /// <summary>
        /// Starts as null, not an empty list, so code must assign a list before adding comments.
        /// </summary>
        public List<DTO_LeaveComments> Comments { get; set; }
    }
}
