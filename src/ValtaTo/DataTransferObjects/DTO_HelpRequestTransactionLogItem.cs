/*
 * Records one change to a help request; the only constructor requires request, user and action,
 * and leaves note id, field and old and new values null unless they are passed.
 */
using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// An entry of a help request's history (a HelpRequestTransactionLog row).
    /// </summary>
    public class DTO_HelpRequestTransactionLogItem
    {
        public int RequestId { get; set; }
        public int fk_user { get; set; }
        public string Action { get; set; }
        public int? NoteId { get; set; }
        public string field { get; set; }
        public string oldData { get; set; }
        public string newData { get; set; }

        public DTO_HelpRequestTransactionLogItem(int requestId, int userId, string action, int? noteId = null, string field = null, string oldData = null, string newData = null)
        {
            RequestId = requestId;
            fk_user = userId;
            Action = action;
            NoteId = noteId;
            // this. is needed because these parameters share the property names; without it each
            // parameter would be assigned to itself and the property would stay null.
            this.field = field;
            this.oldData = oldData;
            this.newData = newData;
        }
    }
}
