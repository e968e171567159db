/*
 * Exercises the data-access classes for workspaces, the reports placed on them, user and role
 * shares, snapshots and their notes, targets, rubrics and notifications against the database held
 * by the shared fixture. Each test builds its own rows through three helpers that create a user, a
 * report and a workspace, then calls the DAL methods in the order a feature uses them and checks
 * what later reads return. Rows from one test stay for the next, so each test puts its own numbers
 * into names and ids to keep its rows apart. Most tests first assert that the fixture recorded no
 * failure for the DAL they use.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using ValtaTo.DataLayer;
using ValtaTo.DataTransferObjects;
using Xunit;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataLayer.Tests
{
    /// <summary>
    /// xUnit runs every class in the "database" collection one at a time and gives each the same
    /// fixture instance, so no two tests touch the database at once.
    /// </summary>
    [Collection("database")]
    public class DashboardsTests
    {
        /// <summary>
        /// Kept only so tests can read its Failures keys before using a DAL.
        /// </summary>
        private readonly StandInFixture fixture;

        public DashboardsTests(StandInFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// Builds an approved user whose email is the name plus a fixed domain, with a fresh
        /// EmailGuid and a primary role id (0 unless given), and saves it with the password "pw".
        /// The tests read Id from the returned object after this call, so they rely on
        /// CreateNewUser to set it.
        /// </summary>
        private static DTO_User NewUser(string name, int roleId = 0)
        {
            var user = new DTO_User
            {
                EmailAddress = name + "@j7b.example", EmailGuid = Guid.NewGuid().ToString(), FirstName = name, LastName = "J7B",
                UserStatusId = UserStatus.Approved, PrimaryRole = new DTO_Role { Id = roleId }, UserTypeNum = UserType.ValtaTo,
                CreatedOn = DateTime.Now, LastUpdatedOn = DateTime.Now,
            };
            UserDAL.CreateNewUser(user, "pw");
            return user;
        }

        /// <summary>
        /// The same user is recorded as owner and last updater, and the viewer defaults to Chart;
        /// the id comes from VisualUnitDAL.Create.
        /// </summary>
        private static int NewReport(string name, int userId, VisualUnitViewerType viewer = VisualUnitViewerType.Chart)
        {
            return VisualUnitDAL.Create(new DTO_VisualUnit { Name = name, Description = name, ViewerType = viewer, UserId = userId, UpdatedByUserId = userId });
        }

        /// <summary>
        /// DashBoardGuid is passed empty; the first test reads the guid back from GetDashBoard and
        /// finds the workspace by it.
        /// </summary>
        private static int NewWorkspace(string name, int userId)
        {
            return DashBoardDAL.CreateNewDashBoard(new DTO_DashBoard
            {
                Name = name, Description = name + " description", DashBoardGuid = string.Empty, LastUpdatedByUserId = userId,
                CreatedByUserId = userId, CreatedOn = DateTime.Now, LastUpdatedOn = DateTime.Now,
            });
        }

        [Fact]
        public void WorkspaceIsCreatedReadEditedGivenReportsAndDeleted()
        {
            // If the fixture recorded a failure for DashBoardDAL, the test stops here rather than
            // failing on a later DAL call.
            Assert.DoesNotContain("DashBoardDAL", fixture.Failures.Keys);
            int id = NewWorkspace("J7B workspace 35001", 35001);
            Assert.True(id > 0);
            // With id 0 the name counts as taken. With the workspace's own id it does not, so that
            // id is left out of the check, as a rename of the same workspace needs.
            Assert.True(DashBoardDAL.DashBoardNameExists(0, "J7B workspace 35001"));
            Assert.False(DashBoardDAL.DashBoardNameExists(id, "J7B workspace 35001"));

            // Called before the first read so the result does not rest on anything cached earlier
            // for this id.
            DashBoardDAL.ClearDashboardCache(id);
            DTO_DashBoard read = DashBoardDAL.GetDashBoard(id);
            Assert.Equal("J7B workspace 35001", read.Name);
            // A workspace with no user or role shares reads back as Individually.
            Assert.Equal(DashBoardShareType.Individually, read.ShareType);
            Assert.Equal(id, DashBoardDAL.GetDashBoardByGuid(read.DashBoardGuid).DashBoardId);

            read.Name = "J7B workspace 35001 renamed";
            read.LastUpdatedOn = DateTime.Now;
            // EditDashBoard returns the number of rows changed, so a single rename gives 1.
            Assert.Equal(1, DashBoardDAL.EditDashBoard(read));
            Assert.Equal(id, DashBoardDAL.GetDashBoardByName("J7B workspace 35001 renamed").DashBoardId);

            int first = NewReport("J7B report 35002", 35001), second = NewReport("J7B report 35003", 35001);
            Assert.True(DashBoardDAL.AddVisualUnitToDashBoard(id, first, 1) > 0);
            Assert.True(DashBoardDAL.AddVisualUnitToDashBoard(id, second, 2) > 0);
            // Adding a report that is already on the workspace returns 0 and adds nothing, so
            // numberofVU stays 2 on the next line.
            Assert.Equal(0, DashBoardDAL.AddVisualUnitToDashBoard(id, second, 3));
            Assert.Equal(2, DashBoardDAL.GetDashBoard(id).numberofVU);
            // The list gives the new order front to back: second is now shown before first.
            Assert.True(DashBoardDAL.ReorderDashBoardVUs(id, new List<int> { second, first }));
            Assert.Equal(new[] { second, first }, DashBoardDAL.GetDashBoardVisualUnits(id).Select(v => v.VisualUnitId));
            Assert.Equal(1, DashBoardDAL.RemoveVisualUnitFromDashBoard(id, second));
            // UserDashBoardDAL lists the same placements, and after the removal only the first
            // report is left.
            Assert.Equal("J7B report 35002", UserDashBoardDAL.GetDashBoardVisualUnits(id).Single().Name);
            // One result is expected both with a cached entry and after the cache is cleared on
            // the next lines.
            Assert.Single(DashBoardDAL.GetDashBoardsByIds(new HashSet<int> { id }));
            DashBoardDAL.ClearDashboardCache(id);
            Assert.Single(DashBoardDAL.GetDashBoardsByIds(new HashSet<int> { id }));
            // The count reflects the removal: two added, one removed, 1 left.
            Assert.Equal(1, DashBoardDAL.GetDashBoard(id).numberofVU);

            // After the delete removes one row, GetDashBoard returns null instead of an empty
            // object.
            Assert.Equal(1, DashBoardDAL.DeleteDashBoard(id));
            Assert.Null(DashBoardDAL.GetDashBoard(id));
        }

        [Fact]
        public void UserWorkspacesAreSharedListedReorderedAndRemoved()
        {
            Assert.DoesNotContain("DashBoardDAL", fixture.Failures.Keys);
            DTO_User owner = NewUser("owner35010"), other = NewUser("other35011");
            int id = NewWorkspace("J7B workspace 35010", owner.Id);
            int id2 = NewWorkspace("J7B workspace 35012", owner.Id);
            // The single-object overload gives the owner two rows, with display orders 1 and 2, as
            // unshared workspaces: SharedBy is -1.
            UserDashBoardDAL.AddUserDashBoard(new DTO_UserDashBoard { userId = owner.Id, DisplayOrder = 1, HowShared = DashBoardShareType.Individually, SharedBy = -1, SharedOn = DateTime.Now }, id);
            UserDashBoardDAL.AddUserDashBoard(new DTO_UserDashBoard { userId = owner.Id, DisplayOrder = 2, HowShared = DashBoardShareType.Individually, SharedBy = -1, SharedOn = DateTime.Now }, id2);
            // The list overload records the share to the other user, with the owner as sharer.
            UserDashBoardDAL.AddUserDashBoard(new List<DTO_UserDashBoard>
            {
                new DTO_UserDashBoard { userId = other.Id, DisplayOrder = 1, HowShared = DashBoardShareType.SpecificUser, SharedBy = owner.Id, SharedOn = DateTime.Now },
            }, id);

            // Only the other user is expected, so the owner's own Individually row is not reported
            // as a share.
            Assert.Equal(new[] { other.Id }, UserDashBoardDAL.GetSharedUsersIds_Dashboard(id));
            // ShareType in this result is the enum's name as text, not the enum.
            Assert.Equal(DashBoardShareType.SpecificUser.ToString(), UserDashBoardDAL.GetUsers_Share(id).Single(u => u.UserId == other.Id).ShareType);
            Assert.True(UserDashBoardDAL.CheckIfWorkSpacesIsAccessible(DashBoardDAL.GetDashBoard(id).DashBoardGuid, other.Id));

            // Ids are passed as strings in the wanted order, and the next read lists them in that
            // order.
            Assert.True(UserDashBoardDAL.ReorderUserDashBoards(owner.Id, new List<string> { id2.ToString(), id.ToString() }));
            List<DTO_UserDashBoard> mine = UserDashBoardDAL.GetUserDashBoards(owner);
            Assert.Equal(new[] { id2, id }, mine.Select(u => u.DashBoardId));
            Assert.Equal(DashBoardShareType.Individually, mine[0].HowShared);
            Assert.Equal("J7B workspace 35012", mine[0].db.Name);
            Assert.Equal(id, UserDashBoardDAL.GetUserDashBoard(id, other).DashBoardId);
            // The filter runs per user. Workspaces from other tests may also contain this text,
            // but only the owner's two count.
            Assert.Equal(2, UserDashBoardDAL.GetFilteredDashBoards(0, owner, "J7B workspace 350").Count);
            Assert.Equal(1, UserDashBoardDAL.SetUserDashBoardLastAccessedOn(other.Id, id, DateTime.Now));
            // The padded text still finds exactly one user, so the spaces around the search text
            // do not stop the match.
            Assert.Equal(other.Id, UserDashBoardDAL.GetFilteredUsers_Share(" other35011 ").Single().UserId);

            // Only the other user's share row is removed; the owner's Individually row remains, so
            // the checks below still find a reference.
            Assert.Equal(1, UserDashBoardDAL.DeleteAllSharedUsers_Dashboard(id));
            Assert.False(UserDashBoardDAL.CheckIfWorkSpacesIsAccessible(DashBoardDAL.GetDashBoard(id).DashBoardGuid, other.Id));
            // True while any user row still points at the workspace; after the owner's row is
            // deleted on the next line it turns false.
            Assert.True(UserDashBoardDAL.ReferenceFound_DeleteUserDashBoards(id));
            Assert.Equal(1, UserDashBoardDAL.DeleteUserDashBoard_DashBoard(owner.Id, id));
            Assert.False(UserDashBoardDAL.ReferenceFound_DeleteUserDashBoards(id));
        }

        [Fact]
        public void SnapshotsAreTakenListedInTheFeedAndDeleted()
        {
            Assert.DoesNotContain("SnapshotDAL", fixture.Failures.Keys);
            DTO_User user = NewUser("snap35020");
            int report = NewReport("J7B report 35021", user.Id);
            Guid guid = Guid.NewGuid();
            // CreateNewSnapshot returns the new id and also stores it in Id on the same instance,
            // as the next assertion checks.
            var snapshot = new SnapshotDAL { SnapshotGuid = guid, VisualUnitId = report, UserId = user.Id, Deleted = "N", CreatedOn = DateTime.Now, LastUpdatedOn = DateTime.Now };
            int id = snapshot.CreateNewSnapshot();
            Assert.Equal(id, snapshot.Id);

            var dal = new SnapshotDAL();
            // The snapshot is looked up by report id and the guid as text. The result includes the
            // creating user's email, so the read reaches the user row.
            DTO_SnapShot read = dal.GetSnapshot(report, guid.ToString());
            Assert.Equal(id, read.Id);
            Assert.Equal(user.EmailAddress, read.EmailAddress);
            // Compared ignoring case because the stored guid text may differ in case from
            // Guid.ToString, which is lower case.
            Assert.Equal(guid.ToString(), dal.GetSnapshots(report, user.Id).Single().Guid, ignoreCase: true);
            // Page 1 of this new user's feed holds just this snapshot.
            Assert.Single(dal.GetSnapshotsForFeed(1, user.Id));
            Assert.Equal(1, dal.UpdateSnapshotLastUpdatedOn(guid));

            Assert.Equal(1, dal.DeleteSnapshot(guid));
            Assert.Null(dal.GetSnapshot(report, guid.ToString()));
            // With a null user id the list covers every user, and after the delete it is empty.
            Assert.Empty(dal.GetSnapshots(report, null));
        }

        [Fact]
        public void SnapshotNotesAreAddedReadAndDeleted()
        {
            Assert.DoesNotContain("SnapshotDAL", fixture.Failures.Keys);
            DTO_User user = NewUser("note35030");
            int report = NewReport("J7B report 35031", user.Id);
            Guid guid = Guid.NewGuid();
            int snapshotId = new SnapshotDAL { SnapshotGuid = guid, VisualUnitId = report, UserId = user.Id, Deleted = "N", CreatedOn = DateTime.Now, LastUpdatedOn = DateTime.Now }.CreateNewSnapshot();
            Guid noteGuid = Guid.NewGuid();
            var note = new SnapshotNoteDAL { NoteGuid = noteGuid, SnapshotId = snapshotId, UserId = user.Id, Note = "J7B note 35032", Deleted = "N", CreatedOn = DateTime.Now, LastUpdatedOn = DateTime.Now };
            Assert.True(note.CreateNewSnapshotNote() > 0);
            new SnapshotNoteDAL { NoteGuid = Guid.NewGuid(), SnapshotId = snapshotId, UserId = user.Id, Note = "J7B note 35033", Deleted = "N", CreatedOn = DateTime.Now, LastUpdatedOn = DateTime.Now }.CreateNewSnapshotNote();

            var dal = new SnapshotNoteDAL();
            // Notes are found by report id and snapshot guid, not by snapshot id.
            Assert.Equal(2, dal.GetSnapshotNotes(report, guid).Count);
            // The feed search matches on note text: "35033" appears only in the second note.
            Assert.Single(new SnapshotDAL().SearchSnapshotsFeed(1, "35033", user.Id));
            Assert.Equal(1, dal.DeleteSnapshotNote(noteGuid));
            Assert.Equal("J7B note 35033", dal.GetSnapshotNotes(report, guid).Single().Note);
            // Expects 2 although one note was deleted above, so DeleteSnapshotNote leaves that row
            // where DeleteSnapshotAllNotes still counts it.
            Assert.Equal(2, dal.DeleteSnapshotAllNotes(guid));
            Assert.Empty(dal.GetSnapshotNotes(report, guid));
        }

        [Fact]
        public void DeletingAllNotesOfOneSnapshotLeavesOtherSnapshotsNotes()
        {
            DTO_User user = NewUser("note35035");
            int report = NewReport("J7B report 35036", user.Id);
            Guid first = Guid.NewGuid(), second = Guid.NewGuid();
            // Two snapshots of the same report, each with one note whose text holds its snapshot's
            // guid.
            foreach (Guid guid in new[] { first, second })
            {
                int snapshotId = new SnapshotDAL { SnapshotGuid = guid, VisualUnitId = report, UserId = user.Id, Deleted = "N", CreatedOn = DateTime.Now, LastUpdatedOn = DateTime.Now }.CreateNewSnapshot();
                new SnapshotNoteDAL { NoteGuid = Guid.NewGuid(), SnapshotId = snapshotId, UserId = user.Id, Note = "J7B note " + guid, Deleted = "N", CreatedOn = DateTime.Now, LastUpdatedOn = DateTime.Now }.CreateNewSnapshotNote();
            }

            var dal = new SnapshotNoteDAL();
            // Only the first snapshot's single note is counted; the second keeps its note.
            Assert.Equal(1, dal.DeleteSnapshotAllNotes(first));
            Assert.Empty(dal.GetSnapshotNotes(report, first));
            Assert.Single(dal.GetSnapshotNotes(report, second));
            // An unknown snapshot guid affects no rows and returns 0 rather than throwing.
            Assert.Equal(0, dal.DeleteSnapshotAllNotes(Guid.NewGuid()));
        }

        [Fact]
        public void TargetsAreInsertedFilledUpdatedAndDeleted()
        {
            Assert.DoesNotContain("TargetDAL", fixture.Failures.Keys);
            var dal = new TargetDAL();
            // The target types are cast from plain numbers. Input type 0 makes GetTargetInputValue
            // return the stored value unchanged, as the check with 35.5 below shows.
            int id = dal.InsertTarget(new DTO_Target { TargetType = (TargetType)2, TargetValue = 35.5f, TargetInputType = 0 });
            DTO_Target target = dal.FillTarget(id);
            Assert.Equal(id, target.Id);
            Assert.Equal((TargetType)2, target.TargetType);
            Assert.Equal(35.5f, target.TargetValue);
            Assert.Equal(35.5f, TargetDAL.GetTargetInputValue(target.TargetInputType, target.TargetValue));

            target.TargetValue = 36f;
            target.TargetType = (TargetType)3;
            // Both the value and the type are written back: 35.5 becomes 36, and the type changes
            // from 2 to 3.
            Assert.Equal(1, dal.UpdateTarget(target));
            Assert.Equal(36f, dal.FillTarget(id).TargetValue);
            Assert.Equal((TargetType)3, dal.FillTarget(id).TargetType);

            Assert.Equal(1, dal.DeleteTarget(id));
            // After the delete GetTargetInfo returns null, while FillTarget on a missing id
            // returns an empty object (see the later test).
            Assert.Null(dal.GetTargetInfo(id));
        }

        [Fact]
        public void UserReportTargetOverrideIsInsertedReadAndDeleted()
        {
            Assert.DoesNotContain("TargetDAL", fixture.Failures.Keys);
            var dal = new TargetDAL();
            int targetId = dal.InsertTarget(new DTO_Target { TargetType = (TargetType)1, TargetValue = 5f });
            dal.InsertUserVisualUnitTarget(new DTO_UserVisualUnitTarget { UserId = 35040, VisualUnitId = 35041, MetaDataId = 35042, AggregateFunction = "Total", TargetId = targetId, SubVisualUnitId = 0 });
            // The read takes the aggregate as an enum, while the insert stored it as the text
            // "Total".
            DTO_VisualUnitTarget read = dal.GetUserVisualUnitTargetInfo(35040, 35041, 35042, HLAggregateFunction.Total, 0);
            Assert.Equal(targetId, read.TargetId);
            // The delete takes the report id before the user id, the reverse of the read above.
            Assert.Equal(1, dal.DeleteUserVisualUnitTarget(35041, 35040, 35042, "Total", 0));
            Assert.Null(dal.GetUserVisualUnitTargetInfo(35040, 35041, 35042, HLAggregateFunction.Total, 0));
        }

        [Fact]
        public void RubricsAreAddedReadUpdatedAndDeleted()
        {
            Assert.DoesNotContain("RubricDAL", fixture.Failures.Keys);
            var dal = new RubricDAL();
            int id = dal.AddNewRubric(new DTO_Rubric { UserId = 35050, MetaDataId = 35051, _AggregateFunction = HLAggregateFunction.Total, TargetId = 35052, emailnotify = true });
            DTO_Rubric read = dal.GetRubricDetail(id);
            Assert.Equal(35051, read.MetaDataId);
            Assert.Equal(HLAggregateFunction.Total, read._AggregateFunction);
            Assert.True(read.emailnotify);
            Assert.Equal(id, RubricDAL.GetRubricByTargetAndUser(35052, 35050).Id);

            RubricDAL.UpdateRubricLastNotified(id);
            // UpdateRubricLastNotified sets the time, so the read with 0 as second argument finds
            // it non-null.
            Assert.NotNull(dal.GetRubricLastNotifiedTime(id, 0).LastNotifiedOn);
            // A range update clears LastNotifiedOn and writes emailnotify and TargetId, which the
            // checks below expect.
            RubricDAL.UpdateRubricRange(new DTO_Rubric { Id = id, emailnotify = false, TargetId = 35053 });
            read = dal.GetRubricDetail(id);
            Assert.Null(read.LastNotifiedOn);
            Assert.False(read.emailnotify);
            Assert.Equal(35053, read.TargetId);

            Assert.Equal(1, dal.DeleteRubric(id));
            Assert.Null(dal.GetRubricDetail(id));
        }

        [Fact]
        public void NotificationsAreQueuedProcessedIntoInstancesDeliveredAndEmailed()
        {
            Assert.DoesNotContain("NotificationDAL_New", fixture.Failures.Keys);
            var dal = new NotificationDAL_New();
            dal.CreateNewNotification(new DTO_NewNotification { ObjectId = 35060, ObjectType = 1, Action = 1, IssuerId = 35061, RecipientId = 35062, CreatedOn = DateTime.Now, ExpiredBy = DateTime.Now.AddDays(5), Message = "J7B message 35060", Subject = "J7B subject", IncludeInEmail = "Y" });
            // The queue holds rows from other tests too, so this notification is picked out by its
            // ObjectId.
            DTO_NewNotification queued = NotificationDAL_New.GetUnprocessedNotifications().Single(n => n.ObjectId == 35060);
            Assert.Equal("J7B message 35060", queued.Message);

            Assert.True(dal.CreateNotificationInstance(35062, queued));
            // Once marked processed, the notification drops out of the unprocessed list on the
            // next line.
            Assert.True(NotificationDAL_New.MarkNotificationProcessed(queued));
            Assert.DoesNotContain(NotificationDAL_New.GetUnprocessedNotifications(), n => n.ObjectId == 35060);

            var emails = new ConcurrentDictionary<int, DTO_NotificationList>();
            // Fills the dictionary keyed by recipient id with that recipient's message list and
            // subject for the email.
            NotificationDAL_New.loadNotificationList(ref emails);
            Assert.Equal(new[] { "J7B message 35060" }, emails[35062].Message);
            Assert.Equal("J7B subject", emails[35062].Subject);
            Assert.True(NotificationDAL_New.MarkNoficationSent(35062));

            // The new count is 1 before GetNotifications and 0 after it, so reading the list marks
            // the instances as seen.
            Assert.Equal(1, dal.GetNewNotificationCount(35062));
            DTO_NotificationInstance instance = dal.GetNotifications(35062).Single();
            Assert.Equal("J7B message 35060", instance.TargetText);
            Assert.Equal(0, dal.GetNewNotificationCount(35062));
        }

        [Fact]
        public void EmailNotificationListsUsersAndTheirEmailedReports()
        {
            Assert.DoesNotContain("DashBoardDAL", fixture.Failures.Keys);
            DTO_User user = NewUser("mail35070");
            UserPreferencesDAL.GetUserPreferenceObject(user.Id);
            UserPreferencesDAL.SetUserPreference(user.Id, UserPreference.EmailSummaryReport, "Y");
            Assert.Contains(EmailNotificationDAL.getUsersForNotifications(), u => u.Id == user.Id && u.EmailSummaryReport == "Y");

            // The report's viewer type is cast from the HLViewerType value through int.
            int report = NewReport("J7B report 35071", user.Id, (VisualUnitViewerType)(int)HLViewerType.SurgeonReport);
            int id = NewWorkspace("J7B workspace 35072", user.Id);
            DashBoardDAL.AddVisualUnitToDashBoard(id, report, 1);
            UserDashBoardDAL.AddUserDashBoard(new DTO_UserDashBoard { userId = user.Id, DisplayOrder = 1, HowShared = DashBoardShareType.Individually, SharedBy = -1, SharedOn = DateTime.Now }, id);
            // "W" is the code that the include list below must name for this report to be picked.
            UserVisualUnitDAL.ToggleIncludeInEmail(user.Id, report, "W");

            var dal = new EmailNotificationDAL();
            // The include codes go in as one text of quoted, comma-separated values. The single
            // match carries "W" and a BlockSequence of 2.
            DTO_VUNotification vu = dal.getVUsForNotification(user, EmailNotificationDAL.NotificationType_Everything, "'D','W'").Single();
            Assert.Equal(report, vu.Id);
            Assert.Equal("W", vu.IncludeInEmail);
            Assert.Equal(2, vu.BlockSequence);
            // The AUTOQA type with a null code list still finds the report, and reports the
            // workspace it sits on.
            Assert.Equal(id, dal.getVUsForNotification(user, EmailNotificationDAL.NotificationType_AUTOQA, null).Single().DashBoardId);
        }

        [Fact]
        public void WorkspaceShareTypeFollowsItsRoleAndDirectUserShares()
        {
            // The owner's primary role is 35083, the role linked to the workspace further down.
            DTO_User owner = NewUser("owner35080", 35083), other = NewUser("other35081");
            int id = NewWorkspace("J7B workspace 35082", owner.Id);
            DashBoardDAL.ClearDashboardCache(id);
            Assert.Equal(DashBoardShareType.Individually, DashBoardDAL.GetDashBoard(id).ShareType);

            // One direct share switches the type to SpecificUser with one shared user and no
            // roles.
            UserDashBoardDAL.AddUserDashBoard(new List<DTO_UserDashBoard> { new DTO_UserDashBoard { userId = other.Id, HowShared = DashBoardShareType.SpecificUser, SharedBy = owner.Id, SharedOn = DateTime.Now } }, id);
            DashBoardDAL.ClearDashboardCache(id);
            DTO_DashBoard shared = DashBoardDAL.GetDashBoard(id);
            Assert.Equal(DashBoardShareType.SpecificUser, shared.ShareType);
            Assert.Equal(1, shared.SharedUsersCount);
            Assert.Equal(0, shared.SharedRolesCount);

            new RoleDashBoardDAL { RoleId = 35083, DashBoardId = id }.AddRoleDashBoard();
            // A second identical call must also return true and add nothing: the owner still has a
            // single row and the user count stays 1.
            Assert.True(UserDashBoardDAL.UpdateDashboardsByAdditionalRoles(owner.Id, new List<int> { 35083 }, other));
            Assert.True(UserDashBoardDAL.UpdateDashboardsByAdditionalRoles(owner.Id, new List<int> { 35083 }, other));
            DashBoardDAL.ClearDashboardCache(id);
            DTO_DashBoard byRole = DashBoardDAL.GetDashBoard(id);
            // With a role link and a user share, the role wins: the type is ByRole while
            // SharedUsersCount remains 1.
            Assert.Equal(DashBoardShareType.ByRole, byRole.ShareType);
            Assert.Equal(1, byRole.SharedRolesCount);
            Assert.Equal(1, byRole.SharedUsersCount);
            // The owner's row is changed to ByRole, with the user passed as the third argument
            // recorded as sharer.
            DTO_UserDashBoard ownerRow = UserDashBoardDAL.GetUserDashBoards(owner).Single();
            Assert.Equal(DashBoardShareType.ByRole, ownerRow.HowShared);
            Assert.Equal(other.Id, ownerRow.SharedBy);
            // Removes the owner's role-based row, the one row affected, so the owner has no
            // workspaces left.
            Assert.Equal(1, UserDashBoardDAL.DeleteUserDashBoard_Role(35083, id, "35084"));
            Assert.Empty(UserDashBoardDAL.GetUserDashBoards(owner));
        }

        [Fact]
        public void AllWorkspacesAreSearchedByNameOrDescriptionAndPaged()
        {
            foreach (string name in new[] { "J7B paged 35090 a", "J7B paged 35090 b", "J7B paged 35090 c" })
            {
                NewWorkspace(name, 35090);
            }
            // A By condition matches its text inside the workspace name.
            var byName = new List<Conditions> { new Conditions { conditionTypeEnum = APIConditionType.By, conditionData = new List<string> { "paged 35090" } } };
            // A page size of 0 returns every match: all 3.
            Assert.Equal(3, DashBoardDAL.GetALLDashboards(null, byName, 0, 0).Count);
            Assert.Equal(2, DashBoardDAL.GetALLDashboards(null, byName, 0, 2).Count);
            // Pages count from 0. With 3 matches and size 2, page 0 holds a and b, and page 1
            // holds only c.
            Assert.Equal("J7B paged 35090 c", DashBoardDAL.GetALLDashboards(null, byName, 1, 2).Single().Name);
            // Conditions combine: only b has both the name text and "35090 b description" in its
            // description, so a single row is left.
            byName.Add(new Conditions { conditionTypeEnum = APIConditionType.By, conditionData = new List<string> { "35090 b description" } });
            Assert.Equal("J7B paged 35090 b", DashBoardDAL.GetALLDashboards(null, byName, 0, 0).Single().Name);
        }

        [Fact]
        public void NotificationsListNewestFiftyUnlessMoreAreUndeliveredAndExpiredOnesArePurged()
        {
            var dal = new NotificationDAL_New();
            for (int i = 0; i < 51; i++)
            {
                dal.CreateNotificationInstance(35100, new DTO_NewNotification { Message = "J7B " + i, CreatedOn = DateTime.Now, ExpiredBy = DateTime.Now.AddDays(1), IncludeInEmail = "N" });
            }
            // All 51 undelivered instances come back on the first read. Once they are delivered,
            // the second read is capped at the newest 50.
            Assert.Equal(51, dal.GetNotifications(35100).Count);
            Assert.Equal(50, dal.GetNotifications(35100).Count);

            dal.CreateNotificationInstance(35101, new DTO_NewNotification { Message = "J7B expired", CreatedOn = DateTime.Now, ExpiredBy = DateTime.Now.AddDays(-1), IncludeInEmail = "N" });
            dal.CreateNotificationInstance(35101, new DTO_NewNotification { Message = "J7B current", CreatedOn = DateTime.Now, ExpiredBy = DateTime.Now.AddDays(1), IncludeInEmail = "N" });
            // The expired instance is still listed on its first read, since it was not yet
            // delivered.
            Assert.Equal(2, dal.GetNotifications(35101).Count);
            dal.CreateNotificationInstance(35101, new DTO_NewNotification { Message = "J7B undelivered", CreatedOn = DateTime.Now, ExpiredBy = DateTime.Now.AddDays(-1), IncludeInEmail = "N" });
            // The purge removes the expired instance that was already delivered. It keeps the
            // expired one not yet delivered and the current one, listed newest first.
            NotificationDAL_New.DeleteExpiredNotificationInstances();
            Assert.Equal(new[] { "J7B undelivered", "J7B current" }, dal.GetNotifications(35101).Select(n => n.TargetText));
            // Returns false for a recipient with nothing to mark.
            Assert.False(NotificationDAL_New.MarkNoficationSent(35102));
        }

        [Fact]
        public void SnapshotRecipientsAreUsersHoldingItsReportOnAWorkspace()
        {
            DTO_User holder = NewUser("holder35110"), outsider = NewUser("outsider35111");
            int report = NewReport("J7B report 35112", holder.Id);
            int id = NewWorkspace("J7B workspace 35113", holder.Id);
            DashBoardDAL.AddVisualUnitToDashBoard(id, report, 1);
            UserDashBoardDAL.AddUserDashBoard(new DTO_UserDashBoard { userId = holder.Id, HowShared = DashBoardShareType.Individually, SharedBy = -1, SharedOn = DateTime.Now }, id);
            // Both users get a report row, but only the holder has the report on a workspace, so
            // only the holder is expected as recipient.
            UserVisualUnitDAL.CheckAndInsertDefaultRow(holder.Id, report);
            UserVisualUnitDAL.CheckAndInsertDefaultRow(outsider.Id, report);
            int snapshotId = new SnapshotDAL { SnapshotGuid = Guid.NewGuid(), VisualUnitId = report, UserId = holder.Id, Deleted = "N", CreatedOn = DateTime.Now, LastUpdatedOn = DateTime.Now }.CreateNewSnapshot();

            var dal = new NotificationDAL_New();
            Assert.Equal(new[] { holder.Id }, dal.GetUsersfromSnapshotId(snapshotId));
            Assert.Equal("J7B report 35112", dal.GetReportNamefromSnapshotId(snapshotId));
            // An unknown snapshot id gives an empty user list and a null report name rather than
            // an error.
            Assert.Empty(dal.GetUsersfromSnapshotId(-35114));
            Assert.Null(dal.GetReportNamefromSnapshotId(-35114));
        }

        [Fact]
        public void TargetRulesForMissingTargetsBusinessParametersAndReportDefaults()
        {
            var dal = new TargetDAL();
            // FillTarget on a missing id returns an object with Id 0, not null.
            DTO_Target missing = dal.FillTarget(-35120);
            Assert.NotNull(missing);
            Assert.Equal(0, missing.Id);
            // For the business-parameter input type the result is -1 here, not the value passed,
            // unlike input type 0 above.
            Assert.Equal(-1f, TargetDAL.GetTargetInputValue((int)CalculationInputType.BusinessParameter, 35121));

            int report = NewReport("J7B report 35122", 35122);
            // Gives the report a measure detail row for metadata 35123, which the target update
            // below works on.
            new VisualUnitDetailDAL().Create(new DTO_VisualUnitDetail { MetaDataId = 35123, AxisType = "M", AggregateFunction = HLAggregateFunction.Total, MetaDataBin = new DTO_MetaDataBin() }, report);
            int targetId = dal.InsertTarget(new DTO_Target { TargetType = (TargetType)1, TargetValue = 7f });
            // With -1 as last argument the report's own detail row is updated (1 row). With 35124
            // nothing matches (0), and the default target stays set.
            Assert.Equal(1, dal.UpdateVisualUnitTarget(report, 35123, "Total", targetId, -1));
            Assert.Equal(0, dal.UpdateVisualUnitTarget(report, 35123, "Total", targetId, 35124));
            Assert.Equal(targetId, new VisualUnitDetailDAL().GetVisualUnitDetails(report).Single().DefaultTargetId);
        }

        [Fact]
        public void DueRubricsSkipUnsetTargetsAndOrphanRubricsAreDeletedWithTheirReports()
        {
            DTO_User user = NewUser("rubric35130");
            int report = NewReport("J7B report 35131", user.Id);
            var dal = new RubricDAL();
            // One rubric with a real target and one with -1, the unset value the due list must
            // skip.
            int due = dal.AddNewRubric(new DTO_Rubric { UserId = user.Id, MetaDataId = 35132, _AggregateFunction = HLAggregateFunction.Total, TargetId = 35133 });
            int unset = dal.AddNewRubric(new DTO_Rubric { UserId = user.Id, MetaDataId = 35134, _AggregateFunction = HLAggregateFunction.Total, TargetId = -1 });
            foreach (var (rubric, metadata) in new[] { (due, 35132), (unset, 35134) })
            {
                // Each rubric is tied to the report through a user detail row for its metadata id.
                new UserVisualUnitDAL().InsertUserVisualUnitDetail(new DTO_UserVisualUnitDetail { UserId = user.Id, VisualUnitId = report, MetaDataId = metadata, AxisType = "M", RubricId = rubric, AggregateFunction = "Total" });
            }

            // Only the rubric with a set target is listed for this report.
            DTO_Rubric listed = dal.GetAllDueKMIRubricDetailsNew().Single(r => r.VisualUnitId == report);
            Assert.Equal(due, listed.Id);
            Assert.Equal(user.Id, listed.UserId);

            // The empty list must run without error before the real call, which deletes both
            // rubrics along with the report.
            RubricDAL.DeleteOrphanVuRubric(new List<int>());
            RubricDAL.DeleteOrphanVuRubric(new List<int> { report });
            Assert.Null(dal.GetRubricDetail(due));
            Assert.Null(dal.GetRubricDetail(unset));
        }
    }
}
