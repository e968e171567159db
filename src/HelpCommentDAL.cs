/*
 * Stores notes on help requests in the HelpComments table and reads them back. Creating a note
 * inserts the row, then writes a transaction log entry through HelpRequestDAL that carries the new
 * note id, and then updates the parent HelpRequest's ts_updated. Deleting never removes rows: both
 * delete overloads set flag_deleted = 1, and the two note-reading queries filter on flag_deleted =
 * 0, so deleted notes drop out of them. All members are static and use the BaseDAL helpers,
 * keeping no state between calls.
 */
using System.Transactions;
using ValtaTo.DataTransferObjects;

namespace ValtaTo.DataLayer
{
    public class HelpCommentDAL : BaseDAL
    {
        /// <summary>
        /// Creates new comment object created by user
        /// </summary>
        /// <param name="hc">HelpComment object</param>
        /// <param name="uc">User object</param>
        /// <returns>returns HelpComment object</returns>
        public static DTO_HelpComment CreateNewHelpRequestComment(DTO_HelpComment hc,DTO_User uc)
        {
            // Starts at -1 and is replaced by the id the insert reports; hc.Id receives whatever
            // value that is.
            int helpCommentId = -1;
            string SQL = "";
                
            // The batch inserts the note and then selects scope_identity() cast to int, so the id
            // of the row just inserted comes back in the same round trip.
            SQL = @"INSERT INTO HelpComments (NoteGuid, fk_helprequest, fk_user, Note, flag_deleted, 
                                                            ts_createdon, ts_updated,NoteType, ALObjectId) 
						    VALUES (@NoteGuid, @fk_helprequest, @fk_user, @Note, @flag_deleted, 
                                                                @ts_createdon, @ts_updated,@NoteType, @ALObjectId); SELECT CAST(scope_identity() AS INT)";

            // ts_updated is stamped from the local clock here, while ts_createdon comes from the
            // caller's object, so the two can differ.
            Dictionary<string, object> param = new()
            {
                { "NoteGuid", hc.NoteGuid },
                { "fk_helprequest", hc.HelpRequestId },
                { "fk_user", hc.UserId },
                { "Note", hc.Note },
                { "flag_deleted", hc.Deleted },
                { "ts_createdon", hc.CreatedOn },
                { "ts_updated", DateTime.Now },
                { "NoteType", hc.noteType },
                { "ALObjectId", hc.ALObjectId }
            };
            // The insert must run before logging because each log entry references the new note
            // id.
            helpCommentId = ExecuteAndReturnIdentity(SQL, param);
            // A note whose ALObjectId has a value is logged as having an attachment; a null
            // ALObjectId gives the plain message.
            if (hc.ALObjectId.HasValue)
            {
                HelpRequestDAL.LogTransaction(new DTO_HelpRequestTransactionLogItem(hc.HelpRequestId, hc.UserId, "created a help note with attachment", helpCommentId));
            }
            else
            {
                HelpRequestDAL.LogTransaction(new DTO_HelpRequestTransactionLogItem(hc.HelpRequestId, hc.UserId, "created a help note", helpCommentId));
            }
               
            // The caller's own object receives the new id and is returned as the same instance.
            hc.Id = helpCommentId;

            // Touches the parent request's ts_updated so that adding a note counts as activity on
            // the request; it runs as its own statement after the insert and the log entry.
            SQL = @"UPDATE [HelpRequest]
                        SET ts_updated=@ts_updated WHERE Id=@Id";

            Dictionary<string, object> paramId = new()
            {
                 { "Id", hc.HelpRequestId},
                 { "ts_updated", DateTime.Now}
            };
            Execute(SQL, paramId);
            return hc;
        }

        /// <summary>
        /// Gets note details
        /// </summary>
        /// <param name="requestId">Help request Id</param>
        /// <param name="user">User object</param>
        /// <returns>returns List of HelpComment object</returns>
        public static List<DTO_HelpComment> GetHelpRequestNotes(int requestId, DTO_User user)
        {
            string SQL = "";

            // Returns only notes whose own row and parent request both have flag_deleted = 0,
            // joined to Users for the author's name and email, highest Id first. Aliases rename
            // columns to the DTO_HelpComment members used elsewhere, such as UserId, HelpRequestId
            // and noteType.
            SQL = @"SELECT DISTINCT HC.Id as Id, HC.NoteGuid as NoteGuid, HC.fk_user as UserId, HC.Note as Note, HC.flag_deleted as Deleted, HC.fk_helprequest as HelpRequestId,
                        HC.ts_createdon as CreatedOn, HC.ts_updated as LastUpdatedOn,HC.NoteType as noteType, U.EmailAddress, U.FirstName as FirstName, U.LastName as LastName, HC.ALObjectId as ALObjectId
                        FROM HelpRequest HR, HelpComments HC, Users U
                        WHERE HC.fk_user = U.Id 
                        AND HR.Id = HC.fk_helprequest
                        AND HR.flag_deleted = 0  
                        AND HC.fk_helprequest = @fk_helprequest
                        AND HC.flag_deleted = 0 
                        ORDER BY HC.Id DESC ";

            Dictionary<string, object> param = new()
            {
                { "fk_helprequest", requestId }
            };

            List<DTO_HelpComment> comments = new();
            comments = Query<DTO_HelpComment>(SQL, param);

            // An empty result comes back as null rather than an empty list, so callers must check
            // for null.
            return comments.Count > 0 ? comments : null;
        }

        /// <summary>
        /// Gets note details by noteId
        /// </summary>
        /// <param name="commentId">Help note Id</param>
        /// <returns>returns HelpComment object</returns>
        public static DTO_HelpComment GetHelpRequestNoteById(int commentId)
        {
            string SQL = "";
            DTO_HelpComment comment = new();

            // Unlike the list query, this one neither joins Users nor checks the parent request,
            // so author fields are not selected and a note under a deleted request is still found.
            SQL = @"SELECT DISTINCT HC.Id, HC.NoteGuid, HC.fk_user as UserId, HC.Note, HC.flag_deleted as Deleted, HC.fk_helprequest as HelpRequestId,
                        HC.ts_createdon as CreatedOn, HC.ts_updated as LastUpdatedOn,HC.NoteType as noteType, HC.ALObjectId
                        FROM HelpComments HC 
                        WHERE HC.Id = @commentId
                        AND HC.flag_deleted = 0 ";

            Dictionary<string, object> param = new()
            {
                { "commentId", commentId }
            };

            // FirstOrDefault gives null when no note has this id or the note is soft-deleted.
            comment = Query<DTO_HelpComment>(SQL, param).FirstOrDefault();

            return comment;
        }

        /// <summary>
        /// Removes a help note
        /// </summary>
        /// <param name="hrid">Help request Id</param>
        /// <param name="noteGuid">Help note Guid</param>
        /// <param name="uc">User object</param>
        /// <returns>returns int Id</returns>
        public static int DeleteHelpRequestNote(int hrid, String noteGuid, DTO_User uc)
        {
            // Soft delete by GUID. OUTPUT deleted.Id emits the Id of each updated row (its
            // pre-update values, in which Id is unchanged), and the result of
            // ExecuteAndReturnIdentity on that output is returned.
            string SQL = @"UPDATE HelpComments 
				SET flag_deleted = 1,
                    ts_updated = @ts_updated 
                    OUTPUT deleted.Id 
				WHERE NoteGuid = @NoteGuid ";

            Dictionary<string, object> param = new()
            {
                { "NoteGuid", noteGuid },
                { "ts_updated", DateTime.Now}
            };

            return ExecuteAndReturnIdentity(SQL, param);
        }

        public static int DeleteHelpRequestNote(int hrid, int noteId, DTO_User uc)
        {
            // Soft delete by numeric Id: the row stays in the table but the note-reading queries
            // above stop returning it. The method returns Execute's result, not the note id.
            string SQL = @"UPDATE HelpComments 
					SET flag_deleted = 1,
                        ts_updated = @ts_updated 
					WHERE Id = @noteId ";

            Dictionary<string, object> param = new()
            {
                { "noteId", noteId },
                { "ts_updated", DateTime.Now}
            };

            return Execute(SQL, param);
        }

        public static string CheckNoteType(string noteGuid)
        {
            // No flag_deleted filter here, so a soft-deleted note still reports its type.
            string SQL = @"Select NoteType 
						From HelpComments
						WHERE NoteGuid = @NoteGuid ";

            Dictionary<string, object> param = new()
            {
                { "NoteGuid", noteGuid }
            };

            // NoteType is read as an int and turned into a string; when no note has the GUID,
            // FirstOrDefault yields 0 and the method returns "0".
            return Query<int>(SQL, param).FirstOrDefault().ToString();
        }
    }
}
