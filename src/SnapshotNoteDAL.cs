/*
 * Stores notes attached to snapshots in the same way as the snapshot code: properties hold the row
 * to insert, deletes only set Deleted to 'Y', and reads keep rows whose note and snapshot are both
 * 'N'. A note points at its snapshot by the integer SnapshotId, so callers need the snapshot's Id
 * (from CreateNewSnapshot or GetSnapshot). Reads and the bulk delete find the snapshot by guid.
 */
using ValtaTo.DataLayer;
using ValtaTo.DataTransferObjects;
using System;
using System.Collections.Generic;

namespace ValtaTo.DataLayer
{
    public class SnapshotNoteDAL : BaseDAL
    {
        public int Id { get; set; }
        public Guid NoteGuid { get; set; }
        public int SnapshotId { get; set; }
        public int UserId { get; set; }
        public string Note { get; set; }
        public string Deleted { get; set; }
        public DateTime CreatedOn { get; set; }
        public DateTime LastUpdatedOn { get; set; }

        /// <summary>
        /// Inserts one note and returns the identity from the batch's scope_identity() select, also
        /// stored in Id; SnapshotId, Deleted and both timestamps must be set beforehand, since
        /// nothing here fills them.
        /// </summary>
        public int CreateNewSnapshotNote()
        {
            int noteId = -1;

            string sql = "INSERT INTO SnapshotNotes (NoteGuid, SnapshotId, UserId, Note, Deleted, CreatedOn, LastUpdatedOn) \r\n\t\t\t\t\t\t VALUES (@NoteGuid, @SnapshotId, @UserId, @Note, @Deleted, @CreatedOn, @LastUpdatedOn); SELECT CAST(scope_identity() AS INT)";

            //Build the parameters
            Dictionary<string, object> parms = new Dictionary<string, object>()
                { { "NoteGuid", NoteGuid},{ "SnapshotId", SnapshotId}, { "UserId", UserId}, { "Note", Note},
                { "Deleted", Deleted}, { "CreatedOn", CreatedOn}, { "LastUpdatedOn", LastUpdatedOn} };

            noteId = ExecuteAndReturnIdentity(sql, parms);

            this.Id = noteId;

            return noteId;
        }


        /// <summary>
        /// Soft-deletes one note by its guid and stamps LastUpdatedOn with local DateTime.Now.
        /// </summary>
        public int DeleteSnapshotNote(Guid snapshotNoteGuid)
        {
            string sql = "UPDATE SnapshotNotes \r\n\t\t\t\t\t\tSET Deleted = 'Y',\r\n                            LastUpdatedOn = @LastUpdatedOn \r\n\t\t\t\t\t\tWHERE NoteGuid = @NoteGuid ";

            //Build the parameters
            Dictionary<string, object> parms = new Dictionary<string, object>()
                { { "NoteGuid", snapshotNoteGuid},{ "LastUpdatedOn", DateTime.Now} };


            int resultCount = Execute(sql, parms);

            return resultCount;
        }

        /// <summary>
        /// Returns the live notes of a live snapshot, found by visual unit and guid, with the
        /// author's name and e-mail from Users; a deleted or missing snapshot yields no rows.
        /// </summary>
        public List<DTO_SnapshotNote_Details> GetSnapshotNotes(int visualUnitId, Guid snapshotGuid)
        {
            string sql = "SELECT SN.Id, SN.NoteGuid, SN.UserId, SN.Note, SN.Deleted, \r\n                            SN.CreatedOn, SN.LastUpdatedOn, U.EmailAddress, U.FirstName, U.LastName\r\n                            FROM Snapshots S, SnapshotNotes SN, Users U\r\n                            WHERE SN.UserId = U.Id \r\n                            AND S.Deleted = 'N' \r\n                            AND S.VisualUnitId = @VisualUnitId \r\n                            AND S.SnapshotGuid = @SnapshotGuid \r\n                            AND S.Id = SN.SnapshotId\r\n                            AND SN.Deleted = 'N' \r\n                            ORDER BY S.CreatedOn ";


            Dictionary<string, object> parms = new Dictionary<string, object>();
            parms["VisualUnitId"] = visualUnitId;
            parms["SnapshotGuid"] = snapshotGuid;

            return Query<DTO_SnapshotNote_Details>(sql, parms);
        }

        public int DeleteSnapshotAllNotes(Guid snapshotGuid)
        {
            // UPDATE ... FROM form: the updated table itself is joined to Snapshots (a second alias
            // of SnapshotNotes would flag every note), picking notes by snapshot guid; the count
            // returned is the number of notes flagged.
            string sql = "UPDATE SnapshotNotes\r\n                            SET Deleted = 'Y',\r\n                                LastUpdatedOn = @LastUpdatedOn\r\n                            FROM Snapshots S\r\n                            WHERE S.Id = SnapshotNotes.SnapshotId\r\n                            AND S.SnapshotGuid = @SnapshotGuid ";

            //Build the parameters
            Dictionary<string, object> parms = new Dictionary<string, object>()
                {{ "SnapshotGuid", snapshotGuid},{ "LastUpdatedOn", DateTime.Now}};

            // Does not check S.Deleted, so it also flags notes of an already soft-deleted
            // snapshot; calling it before or after SnapshotDAL.DeleteSnapshot gives the same
            // result.
            int resultCount = Execute(sql, parms);

            return resultCount;
        }


    }
}
