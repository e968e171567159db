/*
 * Reads and writes snapshot rows, each tying a user to a visual unit and addressed by its guid.
 * Rows are never removed: DeleteSnapshot sets Deleted to 'Y', and every read here keeps only
 * Deleted = 'N'. Instance properties act as the row to insert, and CreateNewSnapshot writes the
 * new identity back into Id. The feed and search queries also filter on visual unit state (not
 * deleted, not preview, privacy lock) and return distinct unit and guid pairs for one user.
 */
using ValtaTo.DataLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ValtaTo.DataLayer
{
    public class SnapshotDAL : BaseDAL
    {
        public int Id { get; set; }
        public Guid SnapshotGuid { get; set; }
        public int VisualUnitId { get; set; }
        public int UserId { get; set; }
        /// <summary>
        /// Flag text: deletes write 'Y' and reads match 'N', so an insert must carry 'N' for the
        /// row to be listed.
        /// </summary>
        public string Deleted { get; set; }
        public DateTime CreatedOn { get; set; }
        public DateTime LastUpdatedOn { get; set; }

        /// <summary>
        /// Static; hands snapshot schema setup to SchemaInitDAL.
        /// </summary>
        public static void Initialize()
        {
            SchemaInitDAL.Initialize_SnapshotSchema();
        }

        /// <summary>
        /// The batch ends with the scope_identity() select, so ExecuteAndReturnIdentity gets the
        /// identity of this insert, which is kept in Id and returned; the timestamps come from the
        /// properties, not the clock.
        /// </summary>
        public int CreateNewSnapshot()
        {
            string sql = "INSERT INTO Snapshots (SnapshotGuid, VisualUnitId, UserId, Deleted, CreatedOn, LastUpdatedOn) \r\n\t\t\t\t\t\t VALUES (@SnapshotGuid, @VisualUnitId, @UserId, @Deleted, @CreatedOn, @LastUpdatedOn); SELECT CAST(scope_identity() AS INT)";

            //Build the parameters
            Dictionary<string, object> parms = new Dictionary<string, object>()
                { { "SnapshotGuid", SnapshotGuid}, { "VisualUnitId", VisualUnitId}, { "UserId", UserId}, 
                { "Deleted", Deleted}, { "CreatedOn", CreatedOn}, { "LastUpdatedOn", LastUpdatedOn} };

            Id = ExecuteAndReturnIdentity(sql, parms);

            return Id;
        }

        /// <summary>
        /// Sets only LastUpdatedOn to local DateTime.Now; the WHERE checks just the guid, so
        /// soft-deleted snapshots are stamped too.
        /// </summary>
        public int UpdateSnapshotLastUpdatedOn(Guid snapshotGuid)
        {
            string sql = "UPDATE Snapshots SET \r\n                            LastUpdatedOn = @LastUpdatedOn  \r\n\t\t\t\t\t\t\tWHERE SnapshotGuid = @SnapshotGuid ";

            //Build the parameters
            Dictionary<string, object> parms = new Dictionary<string, object>()
                { { "SnapshotGuid", snapshotGuid}, { "LastUpdatedOn", DateTime.Now},
                };


            int resultCount = Execute(sql, parms);

            return resultCount;
        }

        /// <summary>
        /// Soft delete; the snapshot's notes stay as they are unless
        /// SnapshotNoteDAL.DeleteSnapshotAllNotes is also called.
        /// </summary>
        public int DeleteSnapshot(Guid snapshotGuid)
        {
            string sql = "UPDATE Snapshots SET \r\n\t\t\t\t\t\t\tDeleted = 'Y',\r\n                            LastUpdatedOn = @LastUpdatedOn  \r\n\t\t\t\t\t\t\tWHERE SnapshotGuid = @SnapshotGuid ";

            //Build the parameters
            Dictionary<string, object> parms = new Dictionary<string, object>()
                { { "SnapshotGuid", snapshotGuid}, { "LastUpdatedOn", DateTime.Now} };


            int resultCount = Execute(sql, parms);

            return resultCount;
        }

        /// <summary>
        /// Lists live snapshots of one visual unit with the author's name and e-mail, oldest first;
        /// a null userId returns every user's snapshots, a value returns only that user's. The
        /// comma join drops snapshots whose UserId has no Users row.
        /// </summary>
        public List<DTO_SnapshotForFeed> GetSnapshots(int visualUnitId, int? userId)
        {
            string sql = "SELECT S.SnapshotGuid as Guid, S.VisualUnitId, S.UserId, S.Deleted, \r\n                            S.CreatedOn, S.LastUpdatedOn, U.EmailAddress, U.FirstName, U.LastName\r\n                            FROM Snapshots S, Users U\r\n\t\t\t\t\t\t\tWHERE S.UserId = U.Id \r\n\t\t\t\t\t\t\tAND S.Deleted = 'N' \r\n\t\t\t\t\t\t\tAND S.VisualUnitId = @VisualUnitId ";

            // The clause and the parameter share the HasValue guard, so placeholders and
            // dictionary keys match: visualUnitId 7 with userId 3 ends the SQL with AND
            // S.VisualUnitId = @VisualUnitId AND U.Id = @UserId ORDER BY S.CreatedOn.
            if (userId.HasValue)
            {
                sql += " AND U.Id = @UserId ";
            }

            sql += " ORDER BY S.CreatedOn ";

            Dictionary<string, object> parms = new Dictionary<string, object>();
            parms["VisualUnitId"] = visualUnitId;

            if (userId.HasValue)
            {
                parms["UserId"] = userId;
            }

            return Query<DTO_SnapshotForFeed>(sql, parms);
        }

        /// <summary>
        /// The guid arrives as a string; a missing, deleted or other-unit snapshot gives
        /// FirstOrDefault's default. S.Id is selected here, and it is the key that notes reference.
        /// </summary>
        public DTO_SnapShot GetSnapshot(int visualUnitId, string snapshotGuid)
        {
            string sql = "SELECT S.Id, S.SnapshotGuid, S.VisualUnitId, S.UserId, S.Deleted, \r\n                            S.CreatedOn, S.LastUpdatedOn, U.EmailAddress, U.FirstName, U.LastName\r\n                            FROM Snapshots S, Users U\r\n                            WHERE S.UserId = U.Id \r\n                            AND S.Deleted = 'N' \r\n                            AND S.VisualUnitId = @VisualUnitId \r\n                            AND S.SnapshotGuid = @SnapshotGuid \r\n                            ORDER BY S.CreatedOn ";


            Dictionary<string, object> parms = new Dictionary<string, object>();
            parms["VisualUnitId"] = visualUnitId;
            parms["SnapshotGuid"] = snapshotGuid;

            return Query<DTO_SnapShot>(sql, parms).FirstOrDefault();
        }

        /// <summary>
        /// Returns one user's live snapshots on live, non-preview units that sit below privacyLock
        /// or belong to the user. With privacyLock 3, a lock-2 unit qualifies, and a lock-3 unit
        /// qualifies only when VU.UserId equals userId.
        /// </summary>
        public List<DTO_SnapshotForFeed> GetSnapshotsForFeed(int privacyLock, int userId)
        {
            string sql = "SELECT distinct S.VisualUnitId, S.SnapshotGuid as Guid\r\n" +
                           "FROM VisualUnit VU \r\n" +
                           "JOIN Snapshots S ON (S.VisualUnitId = VU.Id)\r\n" +
                           "WHERE VU.Deleted = 'N'  \r\n" +
                           "AND VU.Preview = 'N'\r\n" +
                           "AND (VU.PrivacyLock < @PrivacyLock OR VU.UserId=@UserId)\r\n" +
                           "AND S.Deleted = 'N'\r\n" +
                           "AND S.UserId = @UserId\r\n" +
                            "and VU.Id not in (select vud.VisualUnitId from VisualUnitDetail vud where vud.FilterValue like '%persona%')" +
                            "--ORDER BY S.LastUpdatedOn\r\n" +
                            "";

            Dictionary<string, object> parms = new Dictionary<string, object>()
            {
                            { "PrivacyLock", privacyLock},
                            { "UserId", userId}
            };

            // Units with any VisualUnitDetail FilterValue containing 'persona' are excluded; the
            // leading -- makes the ORDER BY an SQL comment, so rows come back in no set order.
            return Query<DTO_SnapshotForFeed>(sql, parms);
        }

        /// <summary>
        /// Works like the feed but has no owner exception to the lock, and the inner join to
        /// SnapshotNotes keeps only snapshots with a live note. A snapshot matches when the pattern
        /// fits the unit name or description, a note's text, or the unit owner, snapshot user or
        /// note author (UsersCTE: approved users by first name, last name or e-mail). DISTINCT
        /// folds the per-note rows to one per snapshot, oldest update first.
        /// </summary>
        public List<DTO_SnapshotForFeed> SearchSnapshotsFeed(int privacyLock, string searchText, int userId)
        {

            string sql = "WITH UsersCTE AS (\r\n\t                            SELECT Id FROM Users \r\n\t                            WHERE (UserStatus = 'Approved')\r\n\t                            AND \r\n\t                            (\r\n\t\t                            (FirstName LIKE @SearchTextA)\r\n\t\t                            OR \r\n\t\t                            (LastName LIKE @SearchTextB)\r\n\t\t                            OR \r\n\t\t                            (EmailAddress LIKE @SearchTextC)\r\n\t                            )\r\n                            )\r\n\r\n                            SELECT DISTINCT S.VisualUnitId, S.SnapshotGuid as Guid, S.LastUpdatedOn\r\n                            FROM VisualUnit VU \r\n                            JOIN Snapshots S ON (S.VisualUnitId = VU.Id)\r\n                            JOIN SnapshotNotes SN ON (S.Id = SN.SnapshotId)\r\n                            WHERE VU.Deleted = 'N'  \r\n                            AND VU.Preview = 'N'\r\n                            AND VU.PrivacyLock < @PrivacyLock\r\n                            AND S.Deleted = 'N'\r\n                            AND S.UserId = @userId\r\n                            AND SN.Deleted = 'N'\r\n                            AND (\r\n\t\t                            (VU.Id IN (SELECT Id FROM VisualUnit WHERE \r\n\t\t\t                            (Name LIKE @SearchTextD) \r\n\t\t\t                            OR \r\n\t\t\t                            (Description LIKE @SearchTextE))\r\n\t\t                            )\r\n\t\t                            OR \r\n\t\t                            (SN.Id IN (SELECT Id FROM SnapshotNotes\r\n\t\t\t                            WHERE (Note LIKE @SearchTextF)\r\n\t\t\t                            AND (Deleted = 'N'))\r\n\t\t                            )\r\n\t\t                            OR \r\n\t\t                            (VU.UserId IN (SELECT Id FROM UsersCTE))\r\n\t\t                            OR \r\n\t\t                            (S.UserId IN (SELECT Id FROM UsersCTE))\r\n\t\t                            OR \r\n\t\t                            (SN.UserId IN (SELECT Id FROM UsersCTE))\r\n\t                            )\r\n                            ORDER BY S.LastUpdatedOn ";

            // Helper.Replace in Wildcard mode runs first, then % on both sides lets LIKE match
            // anywhere: a Replace result of 'ann' becomes '%ann%'.
            searchText = "%" + Helper.Replace(searchText, Helper.ReplaceType.Wildcard) + "%";

            // Each LIKE has its own placeholder, so six keys carry one pattern; the keys must
            // match the SQL names, including the lower-case userId.
            Dictionary<string, object> parms = new Dictionary<string, object>()
            {
                            { "PrivacyLock", privacyLock},
                            { "SearchTextA", searchText},
                            { "SearchTextB", searchText},
                            { "SearchTextC", searchText},
                            {"SearchTextD", searchText},
                            {"SearchTextE", searchText},
                            {"SearchTextF", searchText},
                            {"userId", userId}
            };

            return Query<DTO_SnapshotForFeed>(sql, parms);
        }




    }
}
