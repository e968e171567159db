/*
 * Integration tests that drive the data-layer classes against one shared database and check what
 * each call writes and reads back. Most tests first assert that the fixture's Failures map has no
 * entry under the name of the class they exercise. They then insert their own rows with ids in the
 * 40000 range, call the library, and query the tables directly to confirm the effect. Ids such as
 * 44999, which no test here inserts, stand for absent rows. Tables from other databases come from
 * MakeTable, and drill-through columns come from Column. Some calls reach objects this database
 * lacks, so they are expected to throw SqlException, and the rows written before the throw are
 * then checked.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Microsoft.Data.SqlClient;
using Newtonsoft.Json.Linq;
using ValtaTo.DataLayer;
using ValtaTo.DataTransferObjects;
using Xunit;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataLayer.Tests
{
    /// <summary>
    /// xUnit gives every class in the "database" collection the same collection fixture and does
    /// not run them in parallel with each other. The tests therefore share one database and must
    /// keep their rows apart by their own ids.
    /// </summary>
    [Collection("database")]
    public class ServicesTests
    {
        /// <summary>
        /// The collection's fixture. Its Failures keys are checked at the start of most tests, so a
        /// test stops at once when the fixture holds an entry under the name of the class it uses.
        /// </summary>
        private readonly StandInFixture fixture;

        /// <summary>
        /// xUnit passes the fixture in because the class belongs to the database collection; this
        /// class neither creates nor disposes of it.
        /// </summary>
        public ServicesTests(StandInFixture fixture)
        {
            this.fixture = fixture;
        }

        // Tables of the other databases (customer, load, stat portal, leave manager) that the
        // library reads but does not create.
        private static void MakeTable(string name, string columns)
        {
            // check_create_table gets the name separately from the CREATE text. Two tests here ask
            // for the same tables (DataLoadListener, tmp_Worklist) in whatever order xUnit runs
            // them, so the call is relied on when the table is already there.
            SchemaInitDAL.check_create_table(name, "CREATE TABLE [dbo].[" + name + "](" + columns + ")");
        }

        [Fact]
        public void FormsEngineListsFormsTogglesReadOnlyAndReadsAuditMessages()
        {
            // Two fixture entries are checked, the class's own and its widgets one, since the test
            // also uses the seeded form 1 and its widgets.
            Assert.DoesNotContain("FormsGen2DAL", fixture.Failures.Keys);
            Assert.DoesNotContain("FormsGen2DAL widgets", fixture.Failures.Keys);
            // Form 40001 points at its own data table z_form40001 and workflow table z_wf40001,
            // and names fk_status as its status column, which is why z_form40001 below has a
            // column of that name.
            BaseDAL.Execute("INSERT INTO MetaDataForms (_FormConfigId, FormName, TableName, IsGlobal, WorkFlowTable, StatusTable_fk) VALUES (40001, 'form40001', 'z_form40001', 0, 'z_wf40001', 'fk_status')");
            // Field 7 sits in section 3 and field 8 has no section. GetFormValidators later
            // returns only field 7, with s3 as its parent, so the sectionless field yields no
            // entry.
            BaseDAL.Execute("INSERT INTO MetaDataFormsFields (fk_FormConfigId, fk_MetaDataField, fk_Widget, FieldName, Required, fk_formsection) VALUES (40001, 7, 1, 'f7', 0, 3), (40001, 8, 1, 'f8', 0, NULL)");
            BaseDAL.Execute("INSERT INTO MetaDataFormsLayout (fk_FormConfigId, Template, TitleBgColor) VALUES (40001, 'tpl', 'red')");
            BaseDAL.Execute("INSERT INTO z_dim_audit_message (Id, TrueMessage, FalseMessage, UnknownMessage) VALUES (40001, 'yes', 'no', 'n/a')");
            // z_form40001 is keyed by formId. It carries flag_readonly, which isReadOnly reads and
            // ToggleReadOnly flips, and the columns updateWorkflowStatus sets: fk_status,
            // fk_lastupdatedby and fk_latest_comment.
            MakeTable("z_form40001", "[formId] INT NOT NULL, [flag_readonly] BIT NOT NULL, [fk_status] INT, [ts_last_modified] DATETIME, [fk_lastupdatedby] INT, [fk_latest_comment] INT");
            MakeTable("z_wf40001", "[fk_form] INT, [fk_workflow] INT, [fk_user] INT, [fk_comment] INT, [ts_when] DATETIME");
            // The one data row, 40002, starts writable.
            BaseDAL.Execute("INSERT INTO z_form40001 (formId, flag_readonly) VALUES (40002, 0)");

            // Both the seeded form 1 and form 40001 are expected in the same list.
            List<DTO_FormsEngineForm> forms = new FormsGen2DAL().GetForms();
            Assert.Equal("z_sys_bootstrap_tester", forms.Single(f => f.FormConfigId == 1).TableName); // the widgets seed's test form
            DTO_FormsEngineForm form = forms.Single(f => f.FormConfigId == 40001);
            Assert.Equal("z_form40001", form.TableName);
            Assert.Equal("tpl", form.Template);
            // Form 40001 was inserted with IsGlobal 0 and must not report IsSingleton.
            Assert.False(form.IsSingleton);

            // The DTO says read-only, but the first check must return false, because the answer
            // comes from the row's flag_readonly (0), not the DTO. ToggleReadOnly must then return
            // 1 and leave the row read-only, so the same check turns true.
            var status = new DTO_FormsEngineFormStatus { dataObjectId = 40002, isReadOnly = true };
            Assert.False(FormsGen2DAL.isReadOnly(status, form.TableName, "formId"));
            Assert.Equal(1, FormsGen2DAL.ToggleReadOnly(status, form, "formId"));
            Assert.True(FormsGen2DAL.isReadOnly(status, form.TableName, "formId"));

            // Audit messages come back keyed by the Id as a string, so row 40001 is found under
            // "40001".
            Assert.Equal("no", FormsGen2DAL.GetAuditMessages()["40001"].FalseMessage);
            // Even with null passed, the list must include the forms read tool that this test
            // calls further down.
            Assert.Contains(new AppDimensionDAL().GetAvailableDataMapperTools(null), t => t.StoredProc == "DataMapperTools_GetFormsData");

            // The validators string escapes quotes by doubling them, and swapping each doubled
            // pair for a single quote gives a readable expected value. The whole string must equal
            // one entry: field 7, parent 's' plus section 3, condx YES.
            Assert.Equal("{'id':'7', 'parent':'s3', 'condx': 'YES'}", FormsGen2DAL.GetFormValidators(form).Replace("\"\"", "'"));
            // A single workflow step: status 5 by user 40003, with a comment that holds an
            // apostrophe, naming Forms_WorkFlow_Default as its procedure.
            var step = new DTO_FormsEngineFormStatus { workflowProcName = "Forms_WorkFlow_Default", formStatus = 5, dataObjectId = 40002, formUser = new DTO_User { Id = 40003 }, formComment = "it's ok" };
            // formId is the key column of the form table, and fk_form is the form column of the
            // workflow table.
            FormsGen2DAL.updateWorkflowStatus(step, form, "formId", "fk_form");
            // The comment is stored in z_dim_comments with its apostrophe turned into a backtick,
            // so "it's ok" is found as "it`s ok".
            int comment = BaseDAL.Query<int>("SELECT _key FROM z_dim_comments WHERE FriendlyName = 'it`s ok'").Single();
            // The form row must now carry status 5, user 40003 and the new comment's key.
            Assert.Equal(comment, BaseDAL.Query<int>("SELECT fk_latest_comment FROM z_form40001 WHERE formId = 40002 AND fk_status = 5 AND fk_lastupdatedby = 40003").Single());
            // The workflow table must also gain a row for the same form and user, with fk_workflow
            // 5 and the same comment key, passed as the @c parameter.
            Assert.Equal(5, BaseDAL.Query<int>("SELECT fk_workflow FROM z_wf40001 WHERE fk_form = 40002 AND fk_user = 40003 AND fk_comment = @c", new Dictionary<string, object> { { "c", comment } }).Single());

            // The seeded test form: its widgets with their domains, its section groups, and its field values stored and read back.
            DTO_FormsEngineForm testForm = forms.Single(f => f.FormConfigId == 1);
            // Widget 50124 of the seeded form must list "Radio Button 2" in its domain.
            Assert.Contains("Radio Button 2", FormsGen2DAL.getWidgets(testForm).Single(w => w.id == "50124").domain);
            // Three sections of form 1 sit under parent field 50129, and 40043 is the one marked
            // as default.
            BaseDAL.Execute("INSERT INTO MetaDataFormsSections (_sectionId, ParentFieldKey, fk_FormConfigId, DisplayOrder, Default_section) VALUES (40041, 50129, 1, 1, 0), (40042, 50129, 1, 2, 0), (40043, 50129, 1, 3, 1)");
            // The group text must end its list with s40041,s40042 and the doubled-quote closing,
            // so the default section 40043 does not follow them.
            Assert.Contains("s40041,s40042\"\"}", FormsGen2DAL.GetFormSectionGroups(testForm));
            var tools = new AppDimensionDAL();
            // A post writes two values of the seeded form: single field 50129 set to B, and multi
            // field 50130 set to AA and CC. The formMetadata carries form 1's table names.
            tools.AppDataMapperToolAction("DataMapperTools_PostFormsData", "{'key':1,'action':'post','data':{'formId':1,'userId':1,'formMetadata':{'FormConfigId':1,'FieldMapTable':'z_fact_formfieldMap','TableName':'z_sys_bootstrap_tester','FieldAuditsTable':'z_fact_formfieldMapAudits'},"
                + "'formFields':[{'FieldId':'50129','FieldName':['Single'],'FieldValue':['B']},{'FieldId':'50130','FieldName':['Multi'],'FieldValue':['AA','CC']}]}}".Replace('\'', '"'));
            // The read tool returns a dictionary whose Data entry is a list of row dictionaries;
            // here it reads form 1's field map with FilterOn set to 1.
            var read = (List<Dictionary<string, object>>)((Dictionary<string, object>)tools.AppDataMapperToolAction("DataMapperTools_GetFormsData", "{\"key\":1,\"action\":\"read\",\"data\":{\"FormConfigId\":1,\"FieldMapTable\":\"z_fact_formfieldMap\",\"FilterOn\":\"1\"}}"))["Data"];
            // The multi field comes back as one value with its parts joined by '|': AA and CC read
            // as "AA|CC".
            Assert.Equal("AA|CC", read.Single(r => (string)r["FieldId"] == "50130")["FieldValue"]);

            // The test form's object view: its result sets; the protocol call runs to its own error row (no start makes z_dim_PatientFlowList), then the workflow and buttons sets follow.
            BaseDAL.Execute("INSERT INTO MetaDataFormsOCVMap (fk_FormConfigId, fk_ocvId) VALUES (40001, @o)", new Dictionary<string, object> { { "o", OCVSettingsDAL.InsertOCV("Forms_OCV_Test_Forms", "") } });
            StoredProcResults ocv = FormsGen2DAL.GetFormOCV(JObject.Parse("{'key':1,'formName':'form40001','userId':1}"), new DTO_User { Id = 1 });
            // Result sets are keyed by position as item0, item1 and so on. There must be seven
            // sets, the first holding six rows.
            Assert.Equal(6, ocv["item0"].Count);
            Assert.Equal(7, ocv.Count);
            Assert.Contains("z_dim_PatientFlowList", (string)ocv["item4"].Single()["ErrorMessage"]);
        }

        [Fact]
        public void GenericObjectViewerFindsTheColumnsSettingAndCallsItsProcedure()
        {
            Assert.DoesNotContain("GenericObjectViewerDAL", fixture.Failures.Keys);
            // An unknown column id gives null, not an empty result.
            Assert.Null(GenericObjectViewerDAL.getObject(44999, "1"));

            // The library's report-details column calls ReportInfoObjectFetcher with the report id.
            VisualUnitDAL.SaveVUPerf(new DDTO_VUPerf { QueryString = "select 40010", VUId = 40010, UserId = 40010, dur_runtime = 12 });
            // Set 101, metadata 105 is a seeded column; the test only looks up its Id.
            int reportColumn = BaseDAL.Query<int>("SELECT Id FROM MetaDataDrillThruSetColumn WHERE MetaDataDrillThruSetId = 101 AND MetaDataId = 105").Single();
            // getObject returns result sets by title. Each set is a pair of column names (Item1)
            // and rows (Item2).
            var report = GenericObjectViewerDAL.getObject(reportColumn, "40010")["Report Details"];
            // The columns must be querystring, ts_end and dur_runtime in that order, and the
            // single row must start with the saved query text.
            Assert.Equal(new List<string> { "querystring", "ts_end", "dur_runtime" }, report.Item1);
            Assert.Equal("select 40010", Assert.Single(report.Item2)[0]);

            int ocvId = OCVSettingsDAL.InsertOCV("HelpRequestHistoryObjectFetcher", "");
            // These are the same steps as the Column helper below, written out in place: a column
            // in drill-through set 40001 is bound to the help-history view, then its Id is found
            // by field name.
            BaseDAL.Execute("INSERT INTO MetaDataDrillThruSetColumn (MetaDataDrillThruSetId, FieldName, DisplayOrder, fk_ocvId) VALUES (40001, 'f40001', 1, @ocv)",
                new Dictionary<string, object> { { "ocv", ocvId } });
            int columnId = BaseDAL.Query<int>("SELECT Id FROM MetaDataDrillThruSetColumn WHERE FieldName = 'f40001'").Single();
            // AddHelpRequest returns the new request's id, which becomes part of the object
            // locator below.
            int help = HelpRequestDAL.AddHelpRequest(new DTO_HelpRequest { CreatorId = 40011, Subject = "s40011", Description = "d", CurrTime = DateTime.Now, status = 1, functionalArea = 3, helpRequestGuid = Guid.NewGuid().ToString(), priority = 2, typeOfRequest = 1 }, new DTO_User { Id = 40011 });
            // The locator is the request id followed by "|str"; request 17, for example, is asked
            // for as 17|str.
            var history = GenericObjectViewerDAL.getObject(columnId, help + "|str")["Ticket History"];
            // The one history row's text must begin with a space before "created a help Request
            // on".
            Assert.StartsWith(" created a help Request on ", Assert.Single(history.Item2)[0].ToString());

            // The report search finds a report by part of its name, or says that none matched.
            VisualUnitDAL.Create(new DTO_VisualUnit { Name = "J40 revenue report", Description = "d40", ViewerType = VisualUnitViewerType.Chart, UserId = 1, UpdatedByUserId = 1, RefreshInterval = 5, AppGUID = Guid.NewGuid().ToString() });
            int search = Column("f40040", OCVSettingsDAL.InsertOCV("ReportDetailsObjectFetcher", ""));
            // The search reads its parameters from a JObject. The fragment "40 reven" matches J40
            // revenue report, and the row's first two cells must be its name and description.
            var found = GenericObjectViewerDAL.getSmartObjectData(search, JObject.Parse("{'name':'40 reven','baseurl':'http://host','userId':1}"))["Search Details for Report"];
            Assert.Equal(new object[] { "J40 revenue report", "d40" }, Assert.Single(found.Item2).Take(2));
            // A fragment that matches no report still yields one row, whose first cell is "No
            // Report Found".
            Assert.Equal("No Report Found", GenericObjectViewerDAL.getSmartObjectData(search, JObject.Parse("{'name':'zz40','baseurl':'','userId':1}"))["Search Details for Report"].Item2.Single()[0]);

            // FindForm gives the test form's sections, each from its own procedure.
            var sections = GenericObjectViewerDAL.getObject(Column("f40041", OCVSettingsDAL.InsertOCV("FindForm", "")), "1");
            Assert.Contains("WidgetName", sections["TestForm Details"].Item1);
        }

        /// <summary>
        /// Adds a column to drill-through set 40001 bound to the given object view and returns its
        /// Id, found again by field name. Single throws if the name repeats, so each call passes
        /// its own f400xx name.
        /// </summary>
        private static int Column(string name, int ocvId)
        {
            BaseDAL.Execute("INSERT INTO MetaDataDrillThruSetColumn (MetaDataDrillThruSetId, FieldName, DisplayOrder, fk_ocvId) VALUES (40001, @name, 1, @ocv)",
                new Dictionary<string, object> { { "name", name }, { "ocv", ocvId } });
            return BaseDAL.Query<int>("SELECT Id FROM MetaDataDrillThruSetColumn WHERE FieldName = @name", new Dictionary<string, object> { { "name", name } }).Single();
        }

        [Fact]
        public void WorkloadRequestIsCreatedUpdatedListedAndCommented()
        {
            Assert.DoesNotContain("WorkloadManagerDAL", fixture.Failures.Keys);
            // A new request has id 0. Exam type 3, reqMon and CT_Count 4 are checked again after
            // the read-back.
            var request = new DTO_WorkloadRequest
            {
                actualRequesterId = 40001, siteId = 40001, priority = 1, requestType = 2, examTypeCode = 3, requestStatus = 1,
                startingDateTime = DateTime.Now, endingDateTime = DateTime.Now.AddDays(1), ts_creationDateTime = DateTime.Now,
                ts_modificationDateTime = DateTime.Now, modifiedByUserId = 40001, approverUserId = 40002, requestSummary = "summary",
                reqMon = true, CT_Count = 4
            };
            // UpdateWlmRecord must both insert this new request and write its new id back into
            // request.id.
            WorkloadManagerDAL.UpdateWlmRecord(request);
            Assert.True(request.id > 0);

            DTO_WorkloadRequest stored = WorkloadManagerDAL.GetWlmRecord(request.id);
            Assert.Equal(3, stored.examTypeCode);
            Assert.True(stored.reqMon);
            Assert.Equal(4, stored.CT_Count);

            // Calling again on the same object must update the row under that id rather than add
            // one, since the list below must hold a single match.
            request.requestStatus = 2;
            request.comment = "looked at";
            WorkloadManagerDAL.UpdateWlmRecord(request);
            // Listing site 40001 with status 2 must find exactly this request.
            DTO_WorkloadRequest listed = WorkloadManagerDAL.GetWlmList(new List<int> { 40001 }, 2).Single();
            Assert.Equal(request.id, listed.id);
            // Priority 1 is listed under the name STAT.
            Assert.Equal("STAT", listed.priorityName);
            Assert.Equal("looked at", listed.comment);

            // The comment posted here must be the request's only comment, with 40001 as its
            // poster.
            WorkloadManagerDAL.AddComment(request.id, 40001, "first comment");
            DTO_wlmComment comment = WorkloadManagerDAL.GetWlmComments(request.id).Single();
            Assert.Equal("first comment", comment.Comment);
            Assert.Equal(40001, comment.postedById);
        }

        [Fact]
        public void LeaveRequestIsCreatedFoundUpdatedWithItsComments()
        {
            Assert.DoesNotContain("LeaveManagerDAL", fixture.Failures.Keys);
            // The shift procedure lookup must return a non-zero value.
            Assert.NotEqual(0, LeaveManagerDAL.GetShiftStoredProc());
            // A fixed start gives a known range for CheckifLeaveExists to find.
            DateTime start = new DateTime(2030, 1, 2, 8, 0, 0);
            var leave = new DTO_LeaveApplication
            {
                RequesterId = 40001, UserId = 40001, fk_VacationType = 2, fk_RequestStatus = (int)LeaveRequestStatus.submitted,
                ts_StartingDateTime = start, ts_EndingDateTime = start.AddDays(2), ApproverUserId = 40002, ModifiedByUserId = 40001,
                Comments = new List<DTO_LeaveComments> { new DTO_LeaveComments { Comment = "holiday", PostedById = 40001, UserId = 40001 } }
            };
            // CreateLeaveRequest writes the new id into leave.Id and stores the request's one
            // comment with it.
            LeaveManagerDAL.CreateLeaveRequest(leave);
            Assert.True(leave.Id > 0);
            Assert.True(LeaveManagerDAL.CheckifLeaveExists(leave));

            DTO_LeaveApplication read = LeaveManagerDAL.GetLeaveDetails(leave.Id);
            Assert.Equal(2, read.fk_VacationType);
            Assert.Equal("holiday", read.Comments.Single().Comment);

            read.fk_VacationType = 3;
            // A read time one minute ahead of now is later than the request's last change, so the
            // update is accepted with 1. The refused-update test sets it an hour back and gets 0.
            read.lastReadByCurrentUser = DateTime.Now.AddMinutes(1);
            // The new list holds only one comment, yet the stored request ends with two, so
            // UpdateLeaveRequest adds comments rather than replacing them.
            read.Comments = new List<DTO_LeaveComments> { new DTO_LeaveComments { Comment = "changed", PostedById = 40002, UserId = 40001 } };
            Assert.Equal(1, LeaveManagerDAL.UpdateLeaveRequest(read));
            DTO_LeaveApplication updated = LeaveManagerDAL.GetLeaveDetails(leave.Id);
            Assert.Equal(3, updated.fk_VacationType);
            Assert.Equal(2, updated.Comments.Count);
            // An unknown id gives null.
            Assert.Null(LeaveManagerDAL.GetLeaveDetails(44999));

            // The slots tool: the days in the range, one column a slot, with the week's spare capacity.
            BaseDAL.Execute("INSERT INTO z_availableslots VALUES ('2031-01-07', '800-1800', 3), ('2031-01-07', '1000-2000', 1), ('2031-01-08', '800-1800', 2), ('2031-02-01', '800-1800', 9)");
            // Spare capacity 4 is set for week 2, the week of the first two days.
            BaseDAL.Execute("INSERT INTO z_availweekly10hrshifts (nyear, nWeekno, WeeklySpareCapacity) VALUES (2031, 2, 4)");
            var slots = (Dictionary<string, object>)new AppDimensionDAL().AppDataMapperToolAction("DataMapperTools_AvailableSlots",
                "{\"key\":1,\"action\":\"read\",\"userId\":1,\"data\":{\"requesterId\":\"1\",\"startDateTime\":\"2031-01-01\",\"endDateTime\":\"2031-01-31\"}}");
            var days = (List<Dictionary<string, object>>)slots["Data"];
            // Each day is one dictionary: its date under Shiftdt, then one key per slot name, then
            // the week's spare capacity under "weekly delta capacity".
            Assert.Equal(new[] { "Shiftdt", "800-1800", "1000-2000", "weekly delta capacity" }, days[0].Keys);
            // Counts come back as doubles, so the first day reads 3, 1 and the week's 4.
            Assert.Equal(new object[] { "2031-01-07", 3.0, 1.0, 4.0 }, days[0].Values);
            // Only the two days with slot rows inside the range are listed; the row in the next
            // month lies outside it.
            Assert.Equal(2, days.Count);
            // A second call drops the first call's ##returntable before it makes its own; a day of a week without capacity is left out.
            slots = (Dictionary<string, object>)new AppDimensionDAL().AppDataMapperToolAction("DataMapperTools_AvailableSlots",
                "{\"key\":1,\"action\":\"read\",\"userId\":1,\"data\":{\"requesterId\":\"1\",\"startDateTime\":\"2031-01-08\",\"endDateTime\":\"2031-03-01\"}}");
            // The range now starts on the second day, which leaves the first day out, and runs
            // past the next month's row. Only the second day remains.
            Assert.Equal("2031-01-08", ((List<Dictionary<string, object>>)slots["Data"]).Single()["Shiftdt"]);
        }

        [Fact]
        public void StatCaseIsStoredThenItsNoteNeedsTheReportingFunctions()
        {
            Assert.DoesNotContain("AP_StatCaseManagerDAL", fixture.Failures.Keys);
            // tmp_Worklist holds the cases. Its studyinfo column is 100 characters wide, which the
            // second stat-case test depends on.
            MakeTable("tmp_Worklist", "[Id] INT IDENTITY(1,1) NOT NULL, [accessionnumber] VARCHAR(50), [studyinfo] VARCHAR(100), [imagecount] INT, [priorscount] INT, [doctorsname] VARCHAR(50), [doctorsphone] VARCHAR(50), [doctorspager] VARCHAR(50), [technotes] VARCHAR(500), [priority] INT, [superstat] BIT, [submitteddatetime] DATETIME, [lastupdateddatetime] DATETIME, [recordageminutes] INT, [submittedbyuserid] INT, [claimedbyuserid] INT, [state] INT, [submittingsitecode] VARCHAR(10), [fk_location] INT, [PatientLocation] VARCHAR(50), [RadTechPhone] VARCHAR(50), [hl7sent] BIT");
            // Site S40001 has prefix X; its friendly name and key are read back with the case.
            BaseDAL.Execute("INSERT INTO dim_SiteCode (Code, FriendlyName, VistaSitePrefix, available, val_hours_from_UTC, val_hours_from_Pacific, IsCerner) VALUES ('S40001', 'Site 40001', 'X', 1, 0, 0, 0)");
            int siteKey = BaseDAL.Query<int>("SELECT Id FROM dim_SiteCode WHERE Code = 'S40001'").Single();
            var user = new DTO_User { Id = 40001, FirstName = "Stat", LastName = "Reader" };
            var newCase = new DTO_AP_StatCase
            {
                accessionnumber = "ABCD40001", studyinfo = "chest", technotes = "urgent", priority = 2, state = 0,
                submittedbyuserid = 40002, submittingsitecode = "S40001", submittingsite_key = siteKey,
                submitteddatetime = DateTime.Now, lastupdatedtime = DateTime.Now
            };

            // The case row is written; the case note then calls the reporting database's
            // fnGetDateKey, which only a real SQL Server with that database has.
            Assert.Throws<SqlException>(() => AP_StatCaseManagerDAL.CreateStatCase(newCase, user, false));
            // The case is found by accession number alone.
            DTO_AP_StatCase stored = AP_StatCaseManagerDAL.GetStatCase(new DTO_AP_StatCase { accessionnumber = "ABCD40001" });
            // The external number joins the site prefix and the case number: prefix X with
            // accession ABCD40001 gives X-40001.
            Assert.Equal("X-40001", stored.anumber_external);
            Assert.Equal("Site 40001", stored.submittingsitefriendlyname);
            Assert.Equal(siteKey, stored.submittingsite_key);

            // Moving to state 1 as this user claims the case.
            AP_StatCaseManagerDAL.UpdateStatCaseState(stored, 1, user);
            // The filter DTO asks for state 1 cases claimed by 40001, and this case must be among
            // them.
            DTO_AP_StatCase claimed = AP_StatCaseManagerDAL.GetStatCaseList(new DTO_AP_StatCase { state = 1, claimedbyuserid = 40001 }, user)
                .Single(c => c.accessionnumber == "ABCD40001");
            Assert.Equal(40001, claimed.claimedbyuserid);
        }

        [Fact]
        public void PatientLookupRunsTheLookupProcedure()
        {
            // Every patient call runs a stored procedure of the reporting database.
            var patients = new PatientDAL();
            // The call is expected to fail inside SQL Server, with an error message that names the
            // LookupPatientAndFillerOrder procedure.
            var ex = Assert.Throws<SqlException>(() => patients.PatientLookup("MRN40001", null, 40001, 0));
            Assert.Contains("LookupPatientAndFillerOrder", ex.Message);
            // Without the reporting database's tables, the timeline says what it did not find.
            DataSet timeline = patients.PatientTimeline(40001, null, null);
            // Each of the first two tables carries a single message cell instead of data.
            Assert.Equal("No VitalNames", timeline.Tables[0].Rows[0][0]);
            Assert.Equal("No Vital Data", timeline.Tables[1].Rows[0][0]);
        }

        [Fact]
        public void AbstractionObjectIsCreatedReadAndSoftDeleted()
        {
            Assert.DoesNotContain("AbstractionDAL", fixture.Failures.Keys);
            string guid = Guid.NewGuid().ToString();
            // ReadObject must return the fifth argument later, and the record must keep the source
            // name as fromFile and 40001 as originalFileSize; the new id is returned.
            int id = AbstractionDAL.CreateObject(guid + ".pdf", "N", "None", true, "secret40001", "source40001.zip", 40001);
            Assert.True(id > 0);

            Assert.Equal("secret40001", AbstractionDAL.ReadObject(guid + ".pdf"));
            // The file name's stem is the guid, so the record's guid parses back from it.
            DTO_ObjectStorageAbstraction byName = AbstractionDAL.ReadALObjectFromDBUsingFileName(guid + ".pdf");
            Assert.Equal(id, byName.Id);
            Assert.Equal(Guid.Parse(guid), byName.guid);
            Assert.Equal(40001, byName.originalFileSize);
            Assert.Equal("source40001.zip", AbstractionDAL.ReadALObjectFromDBUsingId(id).fromFile);
            // The lookup uses the guid alone, without the .pdf ending.
            Assert.Equal(id, AbstractionDAL.ReadALObjectWithoutFileType(guid).Id);

            // Exactly one row is updated.
            Assert.Equal(1, AbstractionDAL.UpdateOnCloudStatus(guid + ".pdf", "Y"));
            // The first delete by source name touches the one object. A second call finds none
            // left, so deleted objects are not counted again.
            Assert.Equal(1, AbstractionDAL.DeleteObjectsBySourceFilename("source40001.zip"));
            Assert.Equal(0, AbstractionDAL.DeleteObjectsBySourceFilename("source40001.zip"));
        }

        [Fact]
        public void FormLockIsAcquiredFoundRefreshedAndReleased()
        {
            Assert.DoesNotContain("LocksDAL", fixture.Failures.Keys);
            // The lock is on row 40001 of z_form40001 and held by user 40001.
            var formLock = new DTO_Locks { LockGuid = "lock40001", Fk_TableName = "z_form40001", Fk_ObjectLocatorId = "40001", LockedById = 40001, LockedAt = DateTime.Now };
            LocksDAL.AcquireNewLock(formLock);
            // A second lock on the same table and row by another user must throw.
            Assert.ThrowsAny<Exception>(() => LocksDAL.AcquireNewLock(new DTO_Locks { LockGuid = "lock40002", Fk_TableName = "z_form40001", Fk_ObjectLocatorId = "40001", LockedById = 40002, LockedAt = DateTime.Now }));

            var find = new Dictionary<string, object> { { "tableName", "z_form40001" }, { "rowId", "40001" } };
            DTO_Locks found = LocksDAL.GetLockDetails(find);
            Assert.Equal("lock40001", found.LockGuid);
            Assert.Equal(40001, found.LockedById);
            Assert.Equal("z_form40001", found.Fk_TableName);
            // With userId 40002 added, the same lookup finds nothing.
            find["userId"] = 40002;
            Assert.Null(LocksDAL.GetLockDetails(find));

            // Backdating LockedAt by two hours and saving it makes the lock old enough for
            // DeleteExpiredLocks(30) to remove.
            formLock.LockedAt = DateTime.Now.AddHours(-2);
            LocksDAL.UpdateLockDetails(formLock);
            LocksDAL.DeleteExpiredLocks(30);
            // The userId entry is dropped first; otherwise the null below would hold even with the
            // lock still present.
            find.Remove("userId");
            Assert.Null(LocksDAL.GetLockDetails(find));
        }

        [Fact]
        public void TokenVendorChecksCustomerAndListenersAndLogsTheRequest()
        {
            Assert.DoesNotContain("TokenVendorDAL", fixture.Failures.Keys);
            // Available is a Y/N character. The customer row supplies the bucket and IAM user name
            // that the token must carry.
            MakeTable("Customer", "[Id] INT IDENTITY(1,1) NOT NULL, [Guid] VARCHAR(50), [Available] CHAR(1), [BucketName] VARCHAR(50), [IAMUserName] VARCHAR(50)");
            MakeTable("Listener", "[Id] INT IDENTITY(1,1) NOT NULL, [Guid] VARCHAR(50), [Name] VARCHAR(50), [CustomerGuid] VARCHAR(50), [Available] CHAR(1), [CreatedOn] DATETIME, [Crypto] BIT");
            MakeTable("DataLoadListener", "[Id] INT IDENTITY(1,1) NOT NULL, [Guid] VARCHAR(50), [Available] CHAR(1)");
            MakeTable("DataLoadListenerProgram", "[Id] INT IDENTITY(1,1) NOT NULL, [ListenerId] INT, [IsDefault] CHAR(1), [Available] CHAR(1), [LoadProgramPath] VARCHAR(100), [LoadFileDownloadPath] VARCHAR(100), [LoadFileSourcePath] VARCHAR(100), [LoadLogFileDownloadPath] VARCHAR(100), [LoadLogFileSourcePath] VARCHAR(100), [LoadTempExtractPath] VARCHAR(100)");
            BaseDAL.Execute("INSERT INTO Customer (Guid, Available, BucketName, IAMUserName) VALUES ('cust40001', 'Y', 'bucket40001', 'iam40001')");
            BaseDAL.Execute("INSERT INTO Listener (Guid, Name, CustomerGuid, Available, CreatedOn, Crypto) VALUES ('lis40001', 'Listener 40001', 'cust40001', 'Y', GETDATE(), 1)");
            // The load listener shares the guid lis40001 with the Listener row, which is how the
            // two rows line up in this data.
            BaseDAL.Execute("INSERT INTO DataLoadListener (Guid, Available) VALUES ('lis40001', 'Y')");
            int loadId = BaseDAL.Query<int>("SELECT Id FROM DataLoadListener WHERE Guid = 'lis40001'").Single();
            // The default program's program path is /load40001, its download path is 'in' relative
            // to that, and its source path is /abs/src.
            BaseDAL.Execute("INSERT INTO DataLoadListenerProgram (ListenerId, IsDefault, Available, LoadProgramPath, LoadFileDownloadPath, LoadFileSourcePath) VALUES (@id, 'Y', 'Y', '/load40001', 'in', '/abs/src')",
                new Dictionary<string, object> { { "id", loadId } });

            // A statuscode of 1 means success here, and the listener's Crypto bit becomes
            // token.crypto.
            DTO_TokenHelper token = TokenVendorDAL.getTemporaryToken(new DTO_HLClientInfo { CustomerGuid = "cust40001", ListenerGuid = "lis40001", IPAddress = "10.0.40.1" });
            Assert.Equal(1, token.statuscode);
            Assert.Equal("bucket40001", token.bucket);
            Assert.Equal("iam40001", token.username);
            Assert.True(token.crypto);
            // The token request logs one STARTED row for the client's address.
            Assert.Equal(1, BaseDAL.Query<int>("SELECT COUNT(*) FROM TokenLog WHERE IPAddress = '10.0.40.1' AND RequestStatus = 'STARTED'").Single());
            // An unknown listener gives statuscode 0.
            Assert.Equal(0, TokenVendorDAL.getTemporaryToken(new DTO_HLClientInfo { CustomerGuid = "cust40001", ListenerGuid = "lis44999" }).statuscode);

            DTO_TokenHelper download = TokenVendorDAL.getDownloadTemporaryToken(new DtoSend { customerGuid = "cust40001", ip = "10.0.40.2" });
            DTO_Listener listener = download.listenerinfo.Single();
            // ListenerGuid is expected to hold the listener's Name.
            Assert.Equal("Listener 40001", listener.ListenerGuid);
            // The base path is the program path with a backslash added, so /load40001 becomes
            // /load40001\.
            Assert.Equal("/load40001\\", listener.LoadFileBasePath);
            // The expected value is built with Path.Combine too, so the assertion holds whatever
            // directory separator the host uses.
            Assert.Equal(System.IO.Path.Combine("/load40001\\", "in"), listener.LoadFileDownloadPath);
            // The source path comes back as stored.
            Assert.Equal("/abs/src", listener.LoadFileSourcePath);

            var customers = new CustomerDAL();
            Assert.True(customers.IsValidCustomer("cust40001") > 0);
            // An unknown customer gives -1 rather than 0.
            Assert.Equal(-1, customers.IsValidCustomer("cust44999"));
            Assert.True(customers.IsValidListener("lis40001", 0, "cust40001") > 0);
            Assert.Equal("lis40001", customers.GetListeners("cust40001", "Y").Single().Guid);
            // The second argument filters by the Available flag, and no listener has N.
            Assert.Empty(customers.GetListeners("cust40001", "N"));
        }

        [Fact]
        public void ListenerProgramsAndUploadedFilesAreRead()
        {
            // These are the same tables as in the token test; whichever test runs first creates
            // them.
            MakeTable("DataLoadListener", "[Id] INT IDENTITY(1,1) NOT NULL, [Guid] VARCHAR(50), [Available] CHAR(1)");
            MakeTable("DataLoadListenerProgram", "[Id] INT IDENTITY(1,1) NOT NULL, [ListenerId] INT, [IsDefault] CHAR(1), [Available] CHAR(1), [LoadProgramPath] VARCHAR(100), [LoadFileDownloadPath] VARCHAR(100), [LoadFileSourcePath] VARCHAR(100), [LoadLogFileDownloadPath] VARCHAR(100), [LoadLogFileSourcePath] VARCHAR(100), [LoadTempExtractPath] VARCHAR(100)");
            MakeTable("DataLoadProcess", "[Id] INT IDENTITY(1,1) NOT NULL, [ListenerId] INT, [StartedOn] DATETIME");
            MakeTable("DataLoadUploadFile", "[Id] INT IDENTITY(1,1) NOT NULL, [UserId] INT, [ListenerId] INT, [UploadedOn] DATETIME, [OriginalFileName] VARCHAR(100), [OriginalFileModifiedDate] DATETIME, [LoadFileName] VARCHAR(100), [ProcessId] INT, [FileNumber] INT, [Status] VARCHAR(20)");
            MakeTable("DataLoadFile", "[Id] INT IDENTITY(1,1) NOT NULL, [ProcessId] INT, [FileNumber] INT, [StartedOn] DATETIME, [EndedOn] DATETIME, [Status] VARCHAR(20), [LoadFileName] VARCHAR(100)");
            BaseDAL.Execute("INSERT INTO DataLoadListener (Guid, Available) VALUES ('lis40002', 'Y')");
            int listenerId = BaseDAL.Query<int>("SELECT Id FROM DataLoadListener WHERE Guid = 'lis40002'").Single();
            var p = new Dictionary<string, object> { { "id", listenerId } };
            // Two programs: /first, not default, is added before /default, which is the default.
            BaseDAL.Execute("INSERT INTO DataLoadListenerProgram (ListenerId, IsDefault, Available, LoadProgramPath) VALUES (@id, 'N', 'Y', '/first'), (@id, 'Y', 'Y', '/default')", p);
            BaseDAL.Execute("INSERT INTO DataLoadProcess (ListenerId, StartedOn) VALUES (@id, '2020-01-01'), (@id, '2021-01-01')", p);

            var listeners = new ListenerDAL();
            Assert.Equal("lis40002", listeners.GetListener(listenerId).Guid);
            Assert.Equal("/default", listeners.GetDefaultListenerProgram(listenerId).LoadFileBasePath);
            // GetListenerPrograms returns a single program, here the non-default /first.
            Assert.Equal("/first", listeners.GetListenerPrograms(listenerId).LoadFileBasePath);
            // A listener id with no process gives null.
            Assert.Null(listeners.GetLatestProcessInfo(44999));

            // The upload is added with ProcessId 1, yet the file listed below reports none.
            int fileId = listeners.AddNewUploadFile(new DTO_UploadFile { UserId = 40001, ListenerId = listenerId, OriginalFileName = "a.csv", OriginalFileModifiedDate = DateTime.Now, LoadFileName = "load40001.csv", ProcessId = 1, FileNumber = 1, Status = "NEW" });
            Assert.True(fileId > 0);
            // The listener is new, so this upload is its only row.
            DTO_UploadedFile uploaded = listeners.GetUploadedFiles(listenerId).Single();
            Assert.Equal(fileId, uploaded.UploadFileId);
            Assert.Equal("a.csv", uploaded.OriginalFileName);
            Assert.Null(uploaded.ProcessId);
        }

        [Fact]
        public void WorkloadListKeepsRecentApprovedRequestsOrdersSubmittedOnesAndKeepsAnUnsentComment()
        {
            // Builds a request for user 40003 with the comment "kept"; only the site, status,
            // start and end vary.
            DTO_WorkloadRequest Make(int site, int status, DateTime start, DateTime end) => new DTO_WorkloadRequest
            {
                actualRequesterId = 40003, siteId = site, requestStatus = status, startingDateTime = start, endingDateTime = end,
                ts_creationDateTime = DateTime.Now, ts_modificationDateTime = DateTime.Now, modifiedByUserId = 40003, approverUserId = 40003, comment = "kept"
            };
            // There are two status-3 requests on site 40003, one that ended five days ago and one
            // that ended yesterday. There are also two status-1 requests on site 40004, saved
            // later-start first.
            var old = Make(40003, 3, DateTime.Now.AddDays(-9), DateTime.Now.AddDays(-5));
            var recent = Make(40003, 3, DateTime.Now.AddDays(-2), DateTime.Now.AddDays(-1));
            var later = Make(40004, 1, DateTime.Now.AddDays(2), DateTime.Now.AddDays(3));
            var sooner = Make(40004, 1, DateTime.Now.AddDays(1), DateTime.Now.AddDays(3));
            foreach (var r in new[] { old, recent, later, sooner }) WorkloadManagerDAL.UpdateWlmRecord(r);

            // The status-3 list keeps only the request that ended yesterday and leaves out the one
            // that ended five days ago.
            Assert.Equal(new[] { recent.id }, WorkloadManagerDAL.GetWlmList(new List<int> { 40003 }, 3).Select(r => r.id));
            // Status-1 requests come back by start time: sooner (one day out) before later (two
            // days out), even though later was saved first.
            Assert.Equal(new[] { sooner.id, later.id }, WorkloadManagerDAL.GetWlmList(new List<int> { 40004 }, 1).Select(r => r.id));
            // Null sites with status -1 still include the old request.
            Assert.Contains(WorkloadManagerDAL.GetWlmList(null, -1), r => r.id == old.id);

            // Saving with a null comment leaves the stored comment as "kept".
            sooner.comment = null;
            WorkloadManagerDAL.UpdateWlmRecord(sooner);
            Assert.Equal("kept", WorkloadManagerDAL.GetWlmRecord(sooner.id).comment);
            Assert.Null(WorkloadManagerDAL.GetWlmRecord(44999));

            // With true as the last argument, the first permitted site is an entry with Id 0 and
            // TzCode NoSite.
            DTO_PermittedSite first = WorkloadManagerDAL.GetPermittedSites(new DTO_User { Id = 40003 }, 0, true)[0];
            Assert.Equal(0, first.Id);
            Assert.Equal("NoSite", first.TzCode);
        }

        [Fact]
        public void LeaveUpdateIsRefusedWhenTheRequestChangedAfterItWasRead()
        {
            DateTime start = new DateTime(2031, 3, 4, 8, 0, 0);
            // The request is created with no comments, vacation type or status, and
            // CreateLeaveRequest returns the DTO carrying its id.
            var leave = LeaveManagerDAL.CreateLeaveRequest(new DTO_LeaveApplication { RequesterId = 40005, UserId = 40005, ts_StartingDateTime = start, ts_EndingDateTime = start.AddDays(1) });
            // No comments gives an empty list, not null.
            Assert.Empty(LeaveManagerDAL.GetLeaveDetails(leave.Id).Comments);
            // The same user and start with an end one day later than the stored one is not
            // reported as existing.
            Assert.False(LeaveManagerDAL.CheckifLeaveExists(new DTO_LeaveApplication { UserId = 40005, ts_StartingDateTime = start, ts_EndingDateTime = start.AddDays(2) }));

            DTO_LeaveApplication read = LeaveManagerDAL.GetLeaveDetails(leave.Id);
            // A read time an hour back is older than the request's creation, so the update must be
            // refused with 0.
            read.lastReadByCurrentUser = DateTime.Now.AddHours(-1);
            read.fk_VacationType = 9;
            read.Comments = new List<DTO_LeaveComments> { new DTO_LeaveComments { Comment = "stale" } };
            Assert.Equal(0, LeaveManagerDAL.UpdateLeaveRequest(read));
            // Neither the vacation type nor the comment was written.
            DTO_LeaveApplication stored = LeaveManagerDAL.GetLeaveDetails(leave.Id);
            Assert.Equal(0, stored.fk_VacationType);
            Assert.Empty(stored.Comments);
        }

        [Fact]
        public void AbstractionObjectsAgeIntoDeletionAndCleanup()
        {
            // Two objects are created; the first is later backdated 40 days.
            string oldName = Guid.NewGuid() + ".txt", newName = Guid.NewGuid() + ".txt";
            AbstractionDAL.CreateObject(oldName, "Y", "None");
            AbstractionDAL.CreateObject(newName, "Y", "None");
            // An object created without content reads back as an empty string.
            Assert.Equal("", AbstractionDAL.ReadObject(oldName));
            BaseDAL.Execute("UPDATE ALObjects SET CreatedOn = DATEADD(day, -40, GETDATE()) WHERE Filename = @f", new Dictionary<string, object> { { "f", oldName } });

            // 40 days is past the 30-day limit. The count is checked with >= because old rows from
            // other tests in the shared table may be marked too.
            Assert.True(AbstractionDAL.DeleteObjectsOlderThanDays(30) >= 1);
            // Reads the Deleted flag of one file name.
            string Deleted(string f) => BaseDAL.Query<string>("SELECT Deleted FROM ALObjects WHERE Filename = @f", new Dictionary<string, object> { { "f", f } }).Single();
            Assert.Equal("Y", Deleted(oldName));
            Assert.Equal("N", Deleted(newName));

            // Just marked, the old object is not yet among Cleanup's names.
            Assert.DoesNotContain(oldName, AbstractionDAL.Cleanup().Values.SelectMany(v => v.Cast<string>()));
            // Backdating DeletedOn by 31 days makes it due. Cleanup's keys are storage kinds, here
            // None, the third argument given at creation.
            BaseDAL.Execute("UPDATE ALObjects SET DeletedOn = DATEADD(day, -31, GETDATE()) WHERE Filename = @f", new Dictionary<string, object> { { "f", oldName } });
            // Deleting the new object now gives it a fresh deletion, so it must stay out of the
            // list.
            AbstractionDAL.DeleteObject(newName);
            var toDelete = AbstractionDAL.Cleanup()["None"].Cast<string>().ToList();
            Assert.Contains(oldName, toDelete);
            Assert.DoesNotContain(newName, toDelete);
        }

        [Fact]
        public void TokenLogRowIsCompletedByTheLaterUpdateAndOldRowsAreCleanedUp()
        {
            // Starts a log row for customer cust40009 at a known address.
            TokenVendorDAL.CreateTokenLog(new DTO_HLClientInfo { CustomerGuid = "cust40009", IPAddress = "10.0.40.9" });
            // updateTokenLog receives only the credentials, yet the row created just before must
            // end up with the access key id and SUCCESS.
            TokenVendorDAL.updateTokenLog(new Amazon.SecurityToken.Model.Credentials { AccessKeyId = "key40009abcdefghij", SecretAccessKey = "s", SessionToken = "t", Expiration = DateTime.Now.AddHours(1) });
            Assert.Equal("SUCCESS", BaseDAL.Query<string>("SELECT RequestStatus FROM TokenLog WHERE AWSAccessKeyId = 'key40009abcdefghij' AND IPAddress = '10.0.40.9'").Single());
            // The secret key and session token are not stored.
            Assert.Equal(1, BaseDAL.Query<int>("SELECT COUNT(*) FROM TokenLog WHERE IPAddress = '10.0.40.9' AND AWSSecretAccessKey IS NULL AND AWSSessionToken IS NULL").Single());

            // Moving the rows 21 days back makes them old enough for Cleanup, which must return
            // true and remove them.
            BaseDAL.Execute("UPDATE TokenLog SET RequestedOn = DATEADD(day, -21, GETDATE()) WHERE IPAddress = '10.0.40.9'");
            Assert.True(TokenVendorDAL.Cleanup());
            Assert.Equal(0, BaseDAL.Query<int>("SELECT COUNT(*) FROM TokenLog WHERE IPAddress = '10.0.40.9'").Single());
        }

        [Fact]
        public void StatCaseClaimIsNotTakenOverAndSiteMailSettingsGetDefaults()
        {
            // This is the same tmp_Worklist shape as in the first stat-case test.
            MakeTable("tmp_Worklist", "[Id] INT IDENTITY(1,1) NOT NULL, [accessionnumber] VARCHAR(50), [studyinfo] VARCHAR(100), [imagecount] INT, [priorscount] INT, [doctorsname] VARCHAR(50), [doctorsphone] VARCHAR(50), [doctorspager] VARCHAR(50), [technotes] VARCHAR(500), [priority] INT, [superstat] BIT, [submitteddatetime] DATETIME, [lastupdateddatetime] DATETIME, [recordageminutes] INT, [submittedbyuserid] INT, [claimedbyuserid] INT, [state] INT, [submittingsitecode] VARCHAR(10), [fk_location] INT, [PatientLocation] VARCHAR(50), [RadTechPhone] VARCHAR(50), [hl7sent] BIT");
            BaseDAL.Execute("INSERT INTO dim_SiteCode (Code, FriendlyName, VistaSitePrefix, available, val_hours_from_UTC, val_hours_from_Pacific, IsCerner) VALUES ('S40006', 'Site 40006', 'Y', 1, 0, 0, 0)");
            int siteKey = BaseDAL.Query<int>("SELECT Id FROM dim_SiteCode WHERE Code = 'S40006'").Single();
            // studyinfo is 130 characters, 30 more than the column holds, and the user is empty.
            var statCase = new DTO_AP_StatCase { accessionnumber = "ABCD40006", studyinfo = new string('s', 130), technotes = "", submittingsitecode = "S40006", submittingsite_key = siteKey, submitteddatetime = DateTime.Now, lastupdatedtime = DateTime.Now };
            // The case row is written before the call fails.
            Assert.Throws<SqlException>(() => AP_StatCaseManagerDAL.CreateStatCase(statCase, new DTO_User(), false));
            // The stored studyinfo is cut to the column's 100 characters.
            Assert.Equal(100, AP_StatCaseManagerDAL.GetStatCase(statCase).studyinfo.Length);
            Assert.Null(AP_StatCaseManagerDAL.GetStatCase(new DTO_AP_StatCase { accessionnumber = "ABCD44999" }));

            // User 40006 claims the case, and the later claim by 40007 must not take it over.
            AP_StatCaseManagerDAL.UpdateStatCaseState(statCase, 1, new DTO_User { Id = 40006 });
            AP_StatCaseManagerDAL.UpdateStatCaseState(statCase, 1, new DTO_User { Id = 40007 });
            Assert.Equal(40006, AP_StatCaseManagerDAL.GetStatCase(statCase).claimedbyuserid);
            // State 0 by the claimer releases the case, leaving claimedbyuserid 0.
            AP_StatCaseManagerDAL.UpdateStatCaseState(statCase, 0, new DTO_User { Id = 40006 });
            Assert.Equal(0, AP_StatCaseManagerDAL.GetStatCase(statCase).claimedbyuserid);

            // Points the LocationTableName setting at dim_SiteCode before the mail settings are
            // read.
            AppSettingDAL.CheckAndUpdateAppSetting("LocationTableName", "dim_SiteCode");
            string fromAddress = null, fromLabel = null, toAddress = null, toLabel = null;
            // A found site gives 1 and fills the ref strings: the to-label is the friendly name
            // plus " NTP TEAM", and the from-label is Stat Portal Support.
            Assert.Equal(1, AP_StatCaseManagerDAL.GetSiteCodeConfiguration(statCase, ref fromAddress, ref fromLabel, ref toAddress, ref toLabel));
            Assert.Equal("Site 40006 NTP TEAM", toLabel);
            Assert.Equal("Stat Portal Support", fromLabel);
            // An unknown site key gives 0.
            Assert.Equal(0, AP_StatCaseManagerDAL.GetSiteCodeConfiguration(new DTO_AP_StatCase { submittingsite_key = 44999 }, ref fromAddress, ref fromLabel, ref toAddress, ref toLabel));
        }
    }
}
