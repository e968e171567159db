/*
 * Integration tests that drive several data-access classes against one shared database and check
 * what they store and return. Each test writes rows, either through a DAL call or directly with
 * BaseDAL.Execute, then reads them back through DAL getters or raw BaseDAL.Query calls. Most tests
 * first assert that fixture.Failures has no key for the DAL under test, so a problem the fixture
 * recorded shows up as a failed precondition rather than a confusing later error. Because every
 * test sees the same data, each tags its rows with its own numbers and names and filters on them
 * instead of counting whole tables. NewUser supplies a real user for the help-request tests.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Microsoft.Data.SqlClient;
using ValtaTo.DataLayer;
using ValtaTo.DataTransferObjects;
using Xunit;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataLayer.Tests
{
    /// <summary>
    /// xUnit runs classes in the same named collection one at a time, never in parallel, and
    /// injects the one shared StandInFixture instance through the constructor.
    /// </summary>
    [Collection("database")]
    public class OtherServicesTests
    {
        /// <summary>
        /// Read only through its Failures dictionary, which is keyed by DAL class name.
        /// </summary>
        private readonly StandInFixture fixture;

        public OtherServicesTests(StandInFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// Creates an approved user with a fresh EmailGuid and returns the id from CreateNewUser.
        /// The help-request tests pass a distinct address each time, and one of them later expects
        /// that address back on the request it files.
        /// </summary>
        private static int NewUser(string email)
        {
            var user = new DTO_User
            {
                EmailAddress = email, EmailGuid = Guid.NewGuid().ToString(), FirstName = "Jo", LastName = "Help",
                UserStatusId = UserStatus.Approved, PrimaryRole = new DTO_Role { Id = 45900 }, UserTypeNum = UserType.ValtaTo,
                CreatedOn = DateTime.Now, LastUpdatedOn = DateTime.Now,
            };
            return UserDAL.CreateNewUser(user, "pw");
        }

        [Fact]
        public void NodeMonitorFindsRegisteredNodeAndStoresItsStatistics()
        {
            MasterNodeMonitorDAL.initialize(true);
            Guid node = Guid.NewGuid();
            // The node row is inserted directly with a fresh Guid, so the DAL lookup that follows
            // can match no other row.
            BaseDAL.Execute("INSERT INTO NodeDiscovery (nodeid, nodename, nodeip, nodetype, ts_ping) VALUES (@nodeid, 'node45001', '10.45.0.1', 'worker', GETDATE())",
                new Dictionary<string, object> { { "nodeid", node } });

            // Assert.Single returns the only element. The lookup with the other IP address must
            // come back empty, so the test expects DiscoverNode to match on both the Guid and the
            // IP address.
            DTO_NodeDetails found = Assert.Single(MasterNodeMonitorDAL.DiscoverNode(node, "10.45.0.1"));
            Assert.Equal(node, found.nodeid);
            Assert.Equal("node45001", found.nodename);
            Assert.Empty(MasterNodeMonitorDAL.DiscoverNode(node, "10.45.0.2"));

            // The statistic is keyed by found.ID, the row key, not by the nodeid Guid. The raw
            // read of val_CPU by fk_node then proves that CPUUsage lands in that column.
            Assert.True(MasterNodeMonitorDAL.AddNodeResourceStatistic(new DTO_NodeStatistics { ID = found.ID, ts_event = DateTime.Now, CPUUsage = 45.5, MemoryUsage = 12, Disk1Usage = 3 }));
            Assert.Equal(45.5, BaseDAL.Query<double>("SELECT val_CPU FROM NodeMonitorData WHERE fk_node = @id", new Dictionary<string, object> { { "id", found.ID } }).Single());
        }

        [Fact]
        public void AutoTestRunAndReportResultAreRecordedAndClosed()
        {
            Assert.DoesNotContain("AutoTestDAL", fixture.Failures.Keys);
            // InsertRun returns the new key. The run is then read back by key and by name, and the
            // name lookup must yield the same _key.
            int runId = AutoTestDAL.InsertRun(new DTO_RunDetail { Guid = Guid.NewGuid().ToString(), RunName = "run45002", fk_userId = 45002, ts_start = DateTime.Now, fk_statusId = (int)AutoTestStatus.InProgress, fk_scopeId = 1 });
            Assert.Equal("run45002", AutoTestDAL.GetRunDetailById(runId).RunName);
            Assert.Equal(runId, AutoTestDAL.GetRunDetailByName("run45002")._key);

            // The returned key identifies the mapping row. The update below sends only _key,
            // status and error message, yet the read-back expects ts_end to be set, so the update
            // is expected to stamp the end time itself.
            int key = AutoTestDAL.InsertRunReportMapping(new DTO_RunReportMapping { fk_runId = runId, fk_reportId = 45003, fk_statusId = (int)AutoTestStatus.InProgress, fk_userId = 45002, fk_drillThruId = -1, fk_runtypeId = 2, ts_start = DateTime.Now });
            Assert.Equal(1, AutoTestDAL.UpdateRunReportMapping(new DTO_RunReportMapping { _key = key, fk_statusId = (int)AutoTestStatus.Failure, errormessage = "no rows" }));
            DTO_RunReportMapping mapping = Assert.Single(AutoTestDAL.GetRunReportMappings(runId));
            Assert.Equal(45003, mapping.fk_reportId);
            Assert.Equal("no rows", mapping.errormessage);
            Assert.NotNull(mapping.ts_end);

            // Both update calls return the affected-row count, so 1 means exactly one row matched.
            Assert.Equal(1, AutoTestDAL.UpdateRunDetail(runId, AutoTestStatus.Failure));
            DTO_RunDetail run = AutoTestDAL.GetRunDetailById(runId);
            Assert.Equal((int)AutoTestStatus.Failure, run.fk_statusId);
            Assert.NotNull(run.ts_end);
            // GetRuns(0) must still include this run. A later test checks how a positive count
            // limits the list.
            Assert.Contains(AutoTestDAL.GetRuns(0), r => r._key == runId);
        }

        [Fact]
        public void DfxChangeIsLogged()
        {
            Assert.DoesNotContain("DFXDAL", fixture.Failures.Keys);
            // The user id and the context key are both 45004, so the raw query can find this entry
            // by fk_user alone. Cast plus Single fails if the log holds more than one matching
            // row.
            DFXDAL.insertDFXLogEntry(new DTO_User { Id = 45004 }, new DTO_DFXLogContext { Subjectcontextstring = "patient", Subjectcontextkey = "45004" }, "old", "new");

            DataTable table = BaseDAL.Query("SELECT Subjectcontextkey, oldvalue, newvalue FROM z_DFX_ChangeLog WHERE fk_user = 45004").Tables[0];
            Assert.Equal("45004", table.Rows.Cast<DataRow>().Single()["Subjectcontextkey"]);
            Assert.Equal("new", table.Rows[0]["newvalue"]);
        }

        [Fact]
        public void UrlIsLookedUpByKeyAndContext()
        {
            Assert.DoesNotContain("URLLookupSettingsDAL", fixture.Failures.Keys);
            // Relies on a settings row already in the database. The returned DTO must echo both
            // lookup arguments as well as the stored URL.
            DTO_URLLookupSetting url = URLLookupSettingsDAL.getURL("com.valtato.innovacare", "MobileAppBaseURL");
            Assert.Equal("https://qa.portal.example/cm/", url.URL);
            Assert.Equal("com.valtato.innovacare", url.lookupKey);
            Assert.Equal("MobileAppBaseURL", url.lookupContext);
        }

        [Fact]
        public void MaintenanceProcedureIsCreatedAndRuns()
        {
            Assert.DoesNotContain("CleanUpDAL", fixture.Failures.Keys);
            Assert.True(SchemaInitDAL.check_sub_procedure_exist("SP_HLMaintenance"));
            // A failure would only be logged through Trace.
            var log = new System.IO.StringWriter();
            // The listener gathers all Trace output during the call. Removing it in finally keeps
            // later output out of this log even when ExecuteHLMaintenance throws.
            var listener = new System.Diagnostics.TextWriterTraceListener(log);
            System.Diagnostics.Trace.Listeners.Add(listener);
            try { CleanUpDAL.ExecuteHLMaintenance(); }
            finally { System.Diagnostics.Trace.Listeners.Remove(listener); }
            Assert.DoesNotContain("HLMaintenance", log.ToString());
        }

        [Fact]
        public void AdminToolsAreListedByPermission()
        {
            Assert.DoesNotContain("AdminToolDAL", fixture.Failures.Keys);
            // Three users differ only in their feature security: full admin tools, non-restricted
            // tools, or none.
            var tools = new AdminToolDAL();
            var all = new DTO_User { Id = 45005 };
            all.SetFeatureSecurity(new HashSet<HLOperation> { HLOperation.AdminTools_All });
            var restricted = new DTO_User { Id = 45006 };
            restricted.SetFeatureSecurity(new HashSet<HLOperation> { HLOperation.AdminTools_NonRestricted });
            var none = new DTO_User { Id = 45007 };
            none.SetFeatureSecurity(new HashSet<HLOperation>());

            // With full access the generate-record tool is listed once, available, with AccessType
            // 1.
            List<DTO_AdminTool> listed = tools.GetAllAdminTools(all);
            DTO_AdminTool generate = Assert.Single(listed, t => t.ToolSPName == "AdminTools_GeneratePatientRecord");
            Assert.True(generate.Available);
            Assert.Equal(1, generate.AccessType);
            // The restricted user sees no tool with AccessType 1 or below, and the user without
            // either operation sees none at all.
            Assert.DoesNotContain(tools.GetAllAdminTools(restricted), t => t.AccessType <= 1);
            Assert.Empty(tools.GetAllAdminTools(none));

            // An unknown Guid gives null. A known Guid without permission gives a DTO whose
            // ToolSPName is null, so callers must check both cases.
            Assert.Null(tools.GetAdminToolByGuid(Guid.NewGuid(), all));
            Assert.Null(tools.GetAdminToolByGuid(Guid.Parse(generate.Guid), none).ToolSPName);
            // The procedure's parameters come from sys.parameters.
            Assert.Equal(new[] { "1 @MarkPatientNcdrQualified bit", "2 @PatientId varchar" },
                tools.GetAdminToolByGuid(Guid.Parse(generate.Guid), all).ParamList.Select(p => p.Position + " " + p.Name + " " + p._DataType));
            // With no parameters, the invalidation procedure returns two result sets. Afterwards
            // no UserAuthTokens row may still have Available = 1.
            DataSet run = tools.RunAdminProcedure("AdminTools_InvalidateAllLoggedInSession", new List<DTO_AdminToolParam>());
            Assert.True(Convert.ToBoolean(run.Tables[0].Rows[0]["InvalidationSuccess"]));
            Assert.Equal("Invalidation Succesfull", run.Tables[1].Rows[0]["Success"]);
            Assert.Equal(0, BaseDAL.Query<int>("SELECT COUNT(*) FROM UserAuthTokens WHERE Available = 1").Single());

            // The integrity check (0 = validate) gives one result set a check.
            DataSet integrity = tools.RunAdminProcedure("AdminTools_ReferentialIntegrity", new List<DTO_AdminToolParam> { new DTO_AdminToolParam { Value = "0", _DataType = "int" } });
            // In validate mode the first of the seven result sets carries the overall message.
            Assert.Equal(7, integrity.Tables.Count);
            Assert.Equal("All fk_columns are present and no Discrepancies Found", integrity.Tables[0].Rows[0]["Message"]);

            // Fix mode (1) deletes a table entered twice down to one entry and ends with its message.
            BaseDAL.Execute("INSERT INTO MetaDataTable (TableName, PrimaryKeyName, AliasName, TableType) VALUES ('z_d_pick', '_key', 'dpk', 'Dimension'), ('z_d_pick', '_key', 'dpk', 'Dimension')");
            // In fix mode the second result set names the duplicated table and the last one
            // carries the closing message, whatever the set count. The count query then proves
            // that one row is left.
            DataSet fix = tools.RunAdminProcedure("AdminTools_ReferentialIntegrity", new List<DTO_AdminToolParam> { new DTO_AdminToolParam { Value = "1", _DataType = "int" } });
            Assert.Equal("z_d_pick", fix.Tables[1].Rows[0]["TableName"]);
            Assert.Equal("MetaData Fks have been Updated Successfully", fix.Tables[fix.Tables.Count - 1].Rows[0]["Message"]);
            Assert.Equal(1, BaseDAL.Query<int>("SELECT COUNT(*) FROM MetaDataTable WHERE TableName = 'z_d_pick'").Single());
            // Running validate mode again must report in its third result set that no duplicates
            // remain.
            integrity = tools.RunAdminProcedure("AdminTools_ReferentialIntegrity", new List<DTO_AdminToolParam> { new DTO_AdminToolParam { Value = "0", _DataType = "int" } });
            Assert.Equal("No Duplicate table entries Found in MetadataTable", integrity.Tables[2].Rows[0]["Message"]);
        }

        [Fact]
        public void PipelineProceduresAreReadAndOnlyAvailableOnesFound()
        {
            Assert.DoesNotContain("PipelineDAL", fixture.Failures.Keys);
            // One available and one unavailable config row, each with its own delay value, so the
            // two can be told apart.
            BaseDAL.Execute("INSERT INTO PipelineConfig (ProcedureName, ThreadDelay, Available) VALUES ('Pipe45008', 45008, 1), ('Pipe45009', 45009, 0)");

            // The full list includes unavailable entries. The single lookup returns null for an
            // unavailable name rather than the row.
            Assert.Contains(PipelineDAL.GetPipelineProcedures(), p => p.ProcedureName == "Pipe45009" && !p.Available);
            Assert.Equal(45008, PipelineDAL.GetPipelineProcedure("Pipe45008").ThreadDelay);
            Assert.Null(PipelineDAL.GetPipelineProcedure("Pipe45009"));
            // No stored procedure with this name exists, so the SqlException message shows that
            // the config name itself is executed as the procedure name.
            Assert.Equal("Could not find stored procedure 'Pipe45008'.", Assert.Throws<SqlException>(() => PipelineDAL.RunPipelineStoredProcedure("Pipe45008")).Message);
        }

        [Fact]
        public void HelpRequestIsFiledUpdatedWatchedAndCommented()
        {
            Assert.DoesNotContain("HelpRequestDAL", fixture.Failures.Keys);
            // Its last statement keys fields 807, 811 and 815-817 to their tables through UPDATE .. FROM with LEFT JOINs.
            Assert.Equal(0, BaseDAL.Query<int>("SELECT COUNT(*) FROM MetaDataField WHERE FieldKey IN (807, 811, 815, 816, 817) AND (fk_TableName IS NULL OR fk_facttable IS NULL)").Single());
            int userId = NewUser("help45010@example.org");
            var creator = new DTO_User { Id = userId };
            // AddHelpRequest returns the new id, which keys every later call. No assignee is
            // given, so the read-back expects -1.
            int id = HelpRequestDAL.AddHelpRequest(new DTO_HelpRequest { CreatorId = userId, Subject = "s45010", Description = "d", CurrTime = DateTime.Now, status = 1, functionalArea = 3, helpRequestGuid = Guid.NewGuid().ToString(), priority = 2, typeOfRequest = 1 }, creator);

            DTO_HelpRequest hr = HelpRequestDAL.GetSingularHelpRequest(id, creator);
            Assert.Equal("s45010", hr.Subject);
            Assert.Equal(-1, hr.assignedTo);
            Assert.Equal("help45010@example.org", hr.EmailAddress);

            // Changing status to 2 and saving must fill dur_create_close. A later test shows that
            // saving without a status change leaves it null.
            hr.Subject = "closed45010";
            hr.status = 2;
            hr.estimatedHours = 4;
            Assert.True(HelpRequestDAL.UpdateHelpRequest(hr, creator));
            Assert.Equal("closed45010", HelpRequestDAL.GetSingularHelpRequest(id, creator).Subject);
            Assert.NotNull(BaseDAL.Query<long?>("SELECT dur_create_close FROM HelpRequest WHERE Id = " + id).Single());

            // Adding the same watcher twice returns the same key. After a delete, adding again
            // still returns that key, so the watcher row is reused and not duplicated.
            int watch = HelpRequestDAL.addHelpRequestWatcher(id, 45011);
            Assert.Equal(watch, HelpRequestDAL.addHelpRequestWatcher(id, 45011));
            Assert.Equal(new List<int> { 45011 }, HelpRequestDAL.getWatchingUsers(id));
            Assert.True(HelpRequestDAL.deleteHelpRequestWatcher(id, 45011));
            Assert.Empty(HelpRequestDAL.getWatchingUsers(id));
            Assert.Equal(watch, HelpRequestDAL.addHelpRequestWatcher(id, 45011));
            Assert.Equal(new List<int> { 45011 }, HelpRequestDAL.getWatchingUsers(id));

            string noteGuid = Guid.NewGuid().ToString();
            // The comment is typed as a request attachment. Reading it back by id must keep that
            // type, and CheckNoteType returns its answer as a string.
            DTO_HelpComment note = HelpCommentDAL.CreateNewHelpRequestComment(new DTO_HelpComment { NoteGuid = noteGuid, HelpRequestId = id, UserId = userId, Note = "first", CreatedOn = DateTime.Now, noteType = NoteType.RequestAttachment }, creator);
            Assert.Equal("first", Assert.Single(HelpCommentDAL.GetHelpRequestNotes(id, creator)).Note);
            Assert.Equal(NoteType.RequestAttachment, HelpCommentDAL.GetHelpRequestNoteById(note.Id).noteType);
            Assert.Equal("2", HelpCommentDAL.CheckNoteType(noteGuid));
            // Deleting by note Guid returns the deleted note's id. With no notes left,
            // GetHelpRequestNotes returns null rather than an empty list.
            Assert.Equal(note.Id, HelpCommentDAL.DeleteHelpRequestNote(id, noteGuid, creator));
            Assert.Null(HelpCommentDAL.GetHelpRequestNotes(id, creator));
            Assert.Null(HelpCommentDAL.GetHelpRequestNoteById(note.Id));
            // The log must hold exactly these two actions in Id order, so the update, watcher and
            // delete calls above add no log entries.
            Assert.Equal(new List<string> { "created a help Request", "created a help note" },
                BaseDAL.Query<string>("SELECT Action FROM HelpRequestTransactionLog WHERE RequestId = " + id + " ORDER BY Id"));
        }

        [Fact]
        public void ContactSupportMessageIsStored()
        {
            Assert.DoesNotContain("ContactSupportDAL", fixture.Failures.Keys);
            // AddContactSupport returns the new row id, used to read the stored address back.
            int id = new ContactSupportDAL().AddContactSupport(new DTO_ContactSupport { CreatedOn = DateTime.Now, FullName = "Jo 45012", EmailAddress = "jo45012@example.org", Message = "help" });
            Assert.Equal("jo45012@example.org", BaseDAL.Query<string>("SELECT EmailAddress FROM ContactSupport WHERE Id = " + id).Single());
        }

        [Fact]
        public void ContentGuideAuditIsStoredAndGuideChaptersAreRead()
        {
            Assert.DoesNotContain("ContentGuideAuditDAL", fixture.Failures.Keys);
            int auditId = ContentGuideAuditDAL.AddContentGuideAudit(new DTO_ContentGuideAudit { UserId = "45013", Source = "guide", AuditedOn = DateTime.Now, AuditType = "open", AuditMessage = "m" });
            // No SessionId was given, and the column then holds the text "null", not a database
            // NULL.
            Assert.Equal("null", BaseDAL.Query<string>("SELECT SessionId FROM ContentGuideAudit WHERE Id = " + auditId).Single());
            // Reads a palette configuration already in the database by key and checks its data
            // type and filterable flag.
            DTO_MetaDataPaletteConfiguration sectionName = MetaDataDAL.GetMetaDataPaletteConfiguration(6102);
            Assert.Equal(HLDataType.HLSearchList, sectionName.DataType);
            Assert.True(sectionName.Filterable);

            // Builds one guide with a live section that has a translated label and a deleted
            // section. Both sections link to one chapter, which gets two data rows: one without a
            // translation key and one with key 7.
            int guide = BaseDAL.ExecuteAndReturnIdentity("INSERT INTO ContentGuide (Name) VALUES ('guide45014')");
            int label = BaseDAL.ExecuteAndReturnIdentity("INSERT INTO Translations (en, es) VALUES ('Heart', 'Corazon')");
            int section = BaseDAL.ExecuteAndReturnIdentity("INSERT INTO ContentGuideSection (Name, fk_contentGuide, label, color) VALUES ('s', @g, @l, 'red')", new Dictionary<string, object> { { "g", guide }, { "l", label } });
            int deleted = BaseDAL.ExecuteAndReturnIdentity("INSERT INTO ContentGuideSection (Name, fk_contentGuide, deleted_on) VALUES ('gone', @g, GETDATE())", new Dictionary<string, object> { { "g", guide } });
            int chapter = BaseDAL.ExecuteAndReturnIdentity("INSERT INTO ContentGuideChapter (Name) VALUES ('chapter45014')");
            var ids = new Dictionary<string, object> { { "s", section }, { "d", deleted }, { "c", chapter } };
            BaseDAL.Execute("INSERT INTO ContentGuideSectionChapterLookup (SectionId, ChapterId) VALUES (@s, @c), (@d, @c)", ids);
            BaseDAL.Execute("INSERT INTO ContentGuideChapterEAVData (EntityId, EAVId, translation_key, value) VALUES (@c, 45015, NULL, 'plain'), (@c, 45016, 7, 'keyed')", ids);

            // The chapter is returned once even though two sections link to it. Asking through the
            // deleted section returns nothing.
            Assert.Equal(chapter, Assert.Single(FoundationsGuideDAL.GetChaptersforFoundationsGuide(guide)).ChapterId);
            Assert.Equal(section, Assert.Single(FoundationsGuideDAL.GetChaptersForContentGuideAndSection(guide, section)).SectionId);
            Assert.Empty(FoundationsGuideDAL.GetChaptersForContentGuideAndSection(guide, deleted));
            // The section list still counts the deleted section, unlike the chapter lookups.
            Assert.Equal(2, FoundationsGuideDAL.GetFoundationsGuideSections(guide).Count);
            Assert.Equal("Corazon", FoundationsGuideDAL.GetLabelTranslations(label).es);
            // A null label key returns null instead of throwing.
            Assert.Null(FoundationsGuideDAL.GetLabelTranslations(null));
            // Data rows split by translation_key: the simple list holds the row without a key, the
            // complex list the row with one.
            Assert.Equal("plain", Assert.Single(FoundationsGuideDAL.GetSimpleEAVData(chapter)).value);
            Assert.Equal(7, Assert.Single(FoundationsGuideDAL.GetComplexEAVData(chapter)).translation_key);
        }

        [Fact]
        public void AutoTestRunsAreLimitedByCountAndEmptyErrorIsStoredAsNull()
        {
            for (int i = 0; i < 2; i++)
            {
                // Two runs with only a name, a Guid and an end time are enough to test the count
                // limit.
                AutoTestDAL.InsertRun(new DTO_RunDetail { Guid = Guid.NewGuid().ToString(), RunName = "limit45020", ts_end = DateTime.Now });
            }
            // GetRuns(1) returns exactly one run, while GetRuns(-1) returns at least the two just
            // added, so -1 applies no limit.
            Assert.Single(AutoTestDAL.GetRuns(1));
            Assert.True(AutoTestDAL.GetRuns(-1).Count >= 2);
            Assert.Null(AutoTestDAL.GetRunDetailById(-45020));

            // The mapping points at a run id that doesn't exist, and insert, update and read still
            // work by that id.
            int key = AutoTestDAL.InsertRunReportMapping(new DTO_RunReportMapping { fk_runId = -45021, fk_runtypeId = 1, errormessage = "" });
            AutoTestDAL.UpdateRunReportMapping(new DTO_RunReportMapping { _key = key, fk_statusId = (int)AutoTestStatus.Success, errormessage = "" });
            DTO_RunReportMapping mapping = Assert.Single(AutoTestDAL.GetRunReportMappings(-45021));
            // An empty error message passed to the update is stored and read back as null.
            Assert.Null(mapping.errormessage);
            Assert.Equal((int)AutoTestStatus.Success, mapping.fk_statusId);
        }

        [Fact]
        public void RestrictedAdminSeesOnlyToolsAboveAccessTypeOne()
        {
            // A tool with AccessType 2 is inserted directly, above the restricted user's
            // threshold.
            BaseDAL.Execute("INSERT INTO AdminTools (Guid, ToolSPName, ToolDescription, Available, AccessType, DisplayName) VALUES ('00000000-0000-0000-0000-000000045030', 'Tool45030', 'd', 1, 2, 'Tool45030')");
            var restricted = new DTO_User { Id = 45030 };
            restricted.SetFeatureSecurity(new HashSet<HLOperation> { HLOperation.AdminTools_NonRestricted });
            var tools = new AdminToolDAL();

            Assert.Contains(tools.GetAllAdminTools(restricted), t => t.ToolSPName == "Tool45030");
            // This fixed Guid lookup returns null for the restricted user.
            Assert.Null(tools.GetAdminToolByGuid(Guid.Parse("0C6108A1-07CE-41C6-A5E9-5FD85AAE732B"), restricted));
        }

        [Fact]
        public void HelpRequestAttachmentsBecomeNotesAndUnmatchedCallsChangeNothing()
        {
            int userId = NewUser("help45040@example.org");
            var creator = new DTO_User { Id = userId };
            string file = Guid.NewGuid().ToString();
            // CreateObject registers an object named by the attachment Guid plus ".png". The
            // request expects that Guid to resolve to this object and to become a note whose text
            // comes from attachmentNotes.
            int objectId = AbstractionDAL.CreateObject(file + ".png", "N", "None");
            int id = HelpRequestDAL.AddHelpRequest(new DTO_HelpRequest { CreatorId = userId, Subject = "s45040", Description = "d", CurrTime = DateTime.Now, status = 1, helpRequestGuid = Guid.NewGuid().ToString(), attachmentGuids = new[] { file }, attachmentNotes = new[] { "screen" } }, creator);

            DTO_HelpComment note = Assert.Single(HelpCommentDAL.GetHelpRequestNotes(id, creator));
            Assert.Equal("screen", note.Note);
            Assert.Equal(objectId, note.ALObjectId);
            Assert.Contains("created a help note with attachment", BaseDAL.Query<string>("SELECT Action FROM HelpRequestTransactionLog WHERE RequestId = " + id));

            DTO_HelpRequest hr = HelpRequestDAL.GetSingularHelpRequest(id, creator);
            // Saving with the status unchanged succeeds but leaves dur_create_close null.
            Assert.True(HelpRequestDAL.UpdateHelpRequest(hr, creator));
            Assert.Null(BaseDAL.Query<long?>("SELECT dur_create_close FROM HelpRequest WHERE Id = " + id).Single());
            // An id with no matching row makes the update return false. Deleting a watcher that
            // was never added still returns true.
            hr.Id = -45040;
            Assert.False(HelpRequestDAL.UpdateHelpRequest(hr, creator));
            Assert.True(HelpRequestDAL.deleteHelpRequestWatcher(id, 45041));
            // An unknown note Guid gives "0" rather than null.
            Assert.Equal("0", HelpCommentDAL.CheckNoteType(Guid.NewGuid().ToString()));

            // The delete overload that takes the note id returns 1, not the id.
            Assert.Equal(1, HelpCommentDAL.DeleteHelpRequestNote(id, note.Id, creator));
            Assert.Null(HelpCommentDAL.GetHelpRequestNotes(id, creator));
        }

        [Fact]
        public void HeatmapGivesAnEmptyMap()
        {
            // With a query that returns a single constant, the FIPS heatmap comes back empty.
            Assert.Empty(HeatmapDAL.GetFIPSforHeatmap("select 1"));
        }
    }
}
