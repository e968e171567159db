/*
 * Tests the reporting data layer against a shared database. It covers creating, reading, updating
 * and deleting visual units and their detail rows, per-user settings and favourites, building and
 * running report SQL and Elastic SQL, choosing drill-through sets, searching report lists, and
 * removing old perf data. Many tests first call StoreMetadata, which inserts a small
 * fact/dimension schema with four rows of data once per process. Detail and ChargesByClinic build
 * in-memory visual units from that stored metadata, so StoreMetadata must run before them.
 * Expected SQL strings are compared character for character, so any change in spacing breaks them.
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
    /// xUnit runs test classes in the same collection one after another and gives them one shared
    /// collection fixture, so these tests never touch the database at the same time.
    /// </summary>
    [Collection("database")]
    public class ReportsTests
    {
        /// <summary>
        /// Its Failures keys name setup steps that failed. Some tests assert their DAL is absent
        /// from them, so a failed setup shows up as a clear assertion instead of a confusing later
        /// error.
        /// </summary>
        private readonly StandInFixture fixture;
        /// <summary>
        /// Guards the check-and-insert in StoreMetadata so the metadata is written by only one
        /// caller.
        /// </summary>
        private static readonly object setupLock = new object();
        /// <summary>
        /// Static because xUnit builds a new instance for each test, and the metadata must be
        /// inserted only once per process.
        /// </summary>
        private static bool metadataStored;
        /// <summary>
        /// Identity of the J7AVisitList drill-through type, shared by field 30101 and both drill
        /// sets.
        /// </summary>
        private static int drillThruTypeKey;

        /// <summary>
        /// xUnit passes in the collection fixture.
        /// </summary>
        public ReportsTests(StandInFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// Stores the test's own metadata once: a fact table J7AVisit (group J7AVisits) related to a
        /// dimension table J7AClinic, palette fields 30101 (charges), 30102 (clinic) and 30103
        /// (status), a drill-through type and set 30201, and a few rows in both tables.
        /// </summary>
        private static void StoreMetadata()
        {
            lock (setupLock)
            {
                // Later calls return here. A second run would insert duplicate metadata rows and
                // fail on CREATE TABLE for tables that already exist.
                if (metadataStored) return;
                // Identity of the J7AVisits fact group, which the J7AVisit fact table row points
                // to.
                int group = BaseDAL.ExecuteAndReturnIdentity("INSERT INTO MetaDataFactGroup (FactGroupName) VALUES ('J7AVisits')");
                int visit = BaseDAL.ExecuteAndReturnIdentity("INSERT INTO MetaDataTable (TableName, PrimaryKeyName, AliasName, TableType, fk_FactGroup) VALUES ('J7AVisit', 'VisitId', 'JV', 'Fact', @g)", new Dictionary<string, object> { { "g", group } });
                int clinic = BaseDAL.ExecuteAndReturnIdentity("INSERT INTO MetaDataTable (TableName, PrimaryKeyName, AliasName, TableType) VALUES ('J7AClinic', 'ClinicId', 'JC', 'Dimension')");
                // This relation becomes the join "left join J7AClinic JC on JC.ClinicId =
                // JV.ClinicId" in the SQL that the run test expects.
                BaseDAL.Execute("INSERT INTO MetadataTableRelation (TableName, FK_Name, RelatedTableName, fk_TableName, fk_RelatedTableName) VALUES ('J7AVisit', 'ClinicId', 'J7AClinic', @v, @c)", new Dictionary<string, object> { { "v", visit }, { "c", clinic } });
                drillThruTypeKey = BaseDAL.ExecuteAndReturnIdentity("INSERT INTO MetaDataDrillThruType (DrillThruType) VALUES ('J7AVisitList')");
                BaseDAL.Execute(@"INSERT INTO MetaDataPaletteConfiguration (FieldKey, CategoryName, FieldName, DataType) VALUES
                    (30101, 'J7A', 'J7A Charges', 'HLNumber'), (30102, 'J7A', 'J7A Clinic', 'String'), (30103, 'J7A', 'J7A Status', 'String'), (30104, 'J7A', 'J7A Visit Date', 'HLDate')");
                // Only 30101 gets a drill-through type, so only the charges measure offers drill
                // sets. 30102 lives on the clinic table and reaches the fact table through
                // ClinicId.
                BaseDAL.Execute(@"INSERT INTO MetaDataField (FieldKey, ColumnName, TableName, FactTableJoinKey, fk_FactTable, fk_DrillThruTypeId) VALUES
                    (30101, 'Charges', 'J7AVisit', NULL, @v, @t), (30102, 'ClinicName', 'J7AClinic', 'ClinicId', @v, NULL), (30103, 'Status', 'J7AVisit', NULL, @v, NULL), (30104, 'VisitDate', 'J7AVisit', NULL, @v, NULL)",
                    new Dictionary<string, object> { { "v", visit }, { "t", drillThruTypeKey } });
                // Two sets of the same type: 30201 is the default and has a sort column, and 30202
                // is not the default. The drill test expects only 30201 to be listed and chosen
                // for -1, while 30202 can still be fetched by its id.
                BaseDAL.Execute(@"INSERT INTO MetaDataDrillThruSet (Id, HLSysType, Name, FactGroupName, FromTableQuery, isDefault, Visible, SortColumns, fk_DrillThruType) VALUES
                    (30201, 'HLSysType', 'J7A visits', 'J7AVisits', 'J7AVisit', 1, 0, 'JV.VisitId', @t), (30202, 'HLSysType', 'J7A hidden', 'J7AVisits', 'J7AVisit', 0, 0, NULL, @t)",
                    new Dictionary<string, object> { { "t", drillThruTypeKey } });
                // A separate fact group and the hyphenated index table j7a-visits feed the Elastic
                // SQL test. Its expected SQL quotes that name.
                int elastic = BaseDAL.ExecuteAndReturnIdentity("INSERT INTO MetaDataFactGroup (FactGroupName) VALUES ('Elastic')");
                int index = BaseDAL.ExecuteAndReturnIdentity("INSERT INTO MetaDataTable (TableName, PrimaryKeyName, AliasName, TableType, fk_FactGroup) VALUES ('j7a-visits', 'VisitId', 'JI', 'Fact', @g)", new Dictionary<string, object> { { "g", elastic } });
                BaseDAL.Execute("INSERT INTO MetaDataPaletteConfiguration (FieldKey, CategoryName, FieldName, DataType) VALUES (30111, 'J7A', 'J7A Index Charges', 'HLNumber'), (30112, 'J7A', 'J7A Index Status', 'String')");
                BaseDAL.Execute("INSERT INTO MetaDataField (FieldKey, ColumnName, TableName, fk_FactTable) VALUES (30111, 'charges', 'j7a-visits', @i), (30112, 'status', 'j7a-visits', @i)", new Dictionary<string, object> { { "i", index } });
                // The physical tables are created after their metadata. StoreMetadata writes
                // metadata first, then tables, then rows.
                BaseDAL.Execute("CREATE TABLE J7AClinic (ClinicId int NOT NULL, ClinicName varchar(20) NOT NULL)");
                BaseDAL.Execute("CREATE TABLE J7AVisit (VisitId int NOT NULL, ClinicId int NOT NULL, Charges int NOT NULL, Status varchar(10) NOT NULL, VisitDate datetime NULL)");
                BaseDAL.Execute("INSERT INTO J7AClinic VALUES (1, 'North'), (2, 'South')");
                // Worked data: the Done visits give North 10+15=25 and South 7, and the Open visit
                // of 100 is filtered out. With a last-7-days filter, visit 2 (30 days back) drops
                // out, leaving North 10 and South 7.
                BaseDAL.Execute("INSERT INTO J7AVisit VALUES (1, 1, 10, 'Done', GETDATE()), (2, 1, 15, 'Done', DATEADD(day, -30, GETDATE())), (3, 2, 7, 'Done', DATEADD(day, -2, GETDATE())), (4, 2, 100, 'Open', GETDATE())");
                // The flag is set only after every step succeeds.
                metadataStored = true;
            }
        }

        /// <summary>
        /// Single() throws unless the field key resolves to exactly one metadata row, so
        /// StoreMetadata must have run. Measures ("M") get the Total aggregate for the field's data
        /// type, and every other axis gets an empty aggregate.
        /// </summary>
        private static DDTO_VisualUnitDetail Detail(int fieldKey, string axisType, string filterValue = null)
        {
            DTO_MetaData metaData = MetaDataDAL.GetMetaDataWithColumnDetails(fieldKey).Single();
            return new DDTO_VisualUnitDetail
            {
                MetaDataId = fieldKey,
                AxisType = axisType,
                FilterValue = filterValue,
                MetaData = metaData,
                MetaDataAggregate = axisType == "M" ? MetaDataDAL.GetMetaDataAggregate(metaData.DataType, HLAggregateFunction.Total) : new DTO_MetaDataAggregate()
            };
        }

        /// <summary>Charges by clinic of the visits whose status is Done.</summary>
        private static DDTO_VisualUnit ChargesByClinic(int id)
        {
            // The clinic name goes on the X axis, the Status filter "[INCLUDE] [ANY] [Done]"
            // becomes IN ('Done') in the generated SQL, and charges are summed as the measure.
            var vu = new DDTO_VisualUnit { Id = id, Name = "J7A charges by clinic" };
            vu.XAxisList.Add(Detail(30102, "X"));
            vu.FilterableList.Add(Detail(30103, "F", "[INCLUDE] [ANY] [Done]"));
            vu.MeasureList.Add(Detail(30101, "M"));
            return vu;
        }

        [Fact]
        public void VisualUnitIsCreatedReadUpdatedDeletedAndTimed()
        {
            // Fails early if the fixture recorded a failed VisualUnitDAL setup step.
            Assert.DoesNotContain("VisualUnitDAL", fixture.Failures.Keys);
            // A fresh GUID per run lets GetVisualUnitByGuid find only this unit.
            string guid = Guid.NewGuid().ToString();
            var created = new DTO_VisualUnit { Name = "J7A report", Description = "first", ViewerType = VisualUnitViewerType.Chart, UserId = 30001, UpdatedByUserId = 30001, RefreshInterval = 5, AppGUID = guid };
            // Create returns the new identity and also writes it into created.VisualUnitId.
            int id = VisualUnitDAL.Create(created);
            Assert.Equal(id, created.VisualUnitId);
            // A newly created unit reads back with ChartSettings even though none were given.
            Assert.NotNull(VisualUnitDAL.GetVisualUnit(id).ChartSettings);

            DTO_VisualUnit read = VisualUnitDAL.GetVisualUnit(id, true);
            Assert.Equal("J7A report", read.Name);
            Assert.Equal(30001, read.UpdatedByUserId);
            Assert.Equal(5, read.RefreshInterval);
            Assert.Equal(id, VisualUnitDAL.GetVisualUnitByGuid(guid).VisualUnitId);

            read.Description = "second";
            read.LastUpdatedOn = DateTime.Now;
            read.ChartSettings.ShowStacked = true;
            read.TableSettings.ShowSubTotals = true;
            VisualUnitDAL.DeCacheVisualUnit(id);
            // Update returns the affected row count, 1 here.
            Assert.Equal(1, new VisualUnitDAL().Update(read));
            Assert.Equal("J7A report", VisualUnitDAL.GetVisualUnit(id).Name);
            VisualUnitDAL.DeCacheVisualUnit(id);
            // Read by name after a second DeCacheVisualUnit, so the changed description and both
            // settings flags must come back from the update.
            DTO_VisualUnit updated = VisualUnitDAL.GetVisualUnitByName("J7A report");
            Assert.Equal("second", updated.Description);
            Assert.True(updated.ChartSettings.ShowStacked);
            Assert.True(updated.TableSettings.ShowSubTotals);

            var user = new DTO_User { Id = 30001 };
            // With viewer type PowerBI the list is not narrowed by viewer type (compare the Chart
            // call in the list test). The text "J7A rep" matches this unit's name.
            Assert.Equal(id, VisualUnitDAL.GetBriefVisualUnitList(PrivacyLock.Locked, VisualUnitViewerType.PowerBI, "J7A rep", user).Single().id);
            // The delete returns 1, and the same search then finds nothing.
            Assert.Equal(1, new VisualUnitDAL().DeleteVisualUnit(id));
            Assert.Empty(VisualUnitDAL.GetBriefVisualUnitList(PrivacyLock.Locked, VisualUnitViewerType.PowerBI, "J7A rep", user));

            // SaveVUPerf still records rows for the deleted id. Two saves with the same query text
            // share one row in the query table but add two VU_Perf rows, as the counts show.
            Assert.Equal(1, VisualUnitDAL.SaveVUPerf(new DDTO_VUPerf { UserId = 30001, VUId = id, dur_runtime = 12, QueryString = "select 30001" }));
            Assert.Equal(1, VisualUnitDAL.SaveVUPerf(new DDTO_VUPerf { UserId = 30001, VUId = id, dur_runtime = 13, QueryString = "select 30001" }));
            Assert.Equal(1, BaseDAL.Query<int>("SELECT COUNT(*) FROM query WHERE querystring = 'select 30001'").Single());
            Assert.Equal(2, BaseDAL.Query<int>("SELECT COUNT(*) FROM VU_Perf WHERE fk_vuId = " + id).Single());
        }
        /// <summary>
        /// Creates a minimal chart unit owned and updated by userId and returns its identity.
        /// </summary>
        private static int NewReport(string name, int userId)
        {
            return VisualUnitDAL.Create(new DTO_VisualUnit { Name = name, Description = name, ViewerType = VisualUnitViewerType.Chart, UserId = userId, UpdatedByUserId = userId });
        }

        [Fact]
        public void VisualUnitDetailsAreCreatedReadWithTheirMetadataReorderedAndDeleted()
        {
            StoreMetadata();
            int vu = NewReport("J7A details", 30003);
            var dal = new VisualUnitDetailDAL();
            // DrillThruSetId -1 is used for "no explicit set". DisplayOrder 2 puts this measure
            // after the axis created next.
            int measure = dal.Create(new DTO_VisualUnitDetail { MetaDataId = 30101, AxisType = "M", AggregateFunction = HLAggregateFunction.Total, MetaDataBin = new DTO_MetaDataBin(), DisplayOrder = 2, DrillThruSetId = -1 }, vu);
            int axis = dal.Create(new DTO_VisualUnitDetail { MetaDataId = 30102, AxisType = "X", AggregateFunction = HLAggregateFunction.Count, MetaDataBin = new DTO_MetaDataBin(), DisplayOrder = 1, DrillThruSetId = -1, SortColumns = "JC.ClinicName" }, vu);
            // The test relies on the two identities being consecutive.
            Assert.Equal(measure + 1, axis);

            List<DTO_VisualUnitDetail> rows = dal.GetVisualUnitDetails(vu);
            // GetVisualUnitDetails gives no order guarantee that the test relies on, so the ids
            // are sorted before comparing.
            Assert.Equal(new[] { measure, axis }, rows.Select(d => d.DetailId).OrderBy(i => i));
            DTO_VisualUnitDetail row = rows.Single(d => d.DetailId == measure);
            Assert.Equal("M", row.AxisType);
            Assert.Equal(HLAggregateFunction.Total, row.AggregateFunction);
            // A detail saved without a filter value reads back with FilterValueType "IGNORE" and
            // MeasureSetId -1.
            Assert.Equal("IGNORE", row.FilterValueType);
            Assert.Equal(-1, row.MeasureSetId);

            // The static reader returns rows in DisplayOrder (axis 1, then measure 2), each joined
            // with its field metadata. FactTableName for the clinic field is its own table,
            // J7AClinic.
            List<DTO_VisualUnitDetail> details = VisualUnitDetailDAL.GetVisualUnitDetail(vu);
            Assert.Equal(new[] { axis, measure }, details.Select(d => d.DetailId));
            Assert.Equal("J7A Clinic", details[0].MetaData.FieldName);
            Assert.Equal("J7AClinic", details[0].FactTableName);
            Assert.Equal("JC.ClinicName", details[0].SortColumns);
            Assert.Equal(HLAggregateFunction.Total, details[1].AggregateFunction);
            Assert.Equal(HLDataType.HLNumber, details[1].MetaData.DataType);
            Assert.Equal(30101, details[1].MetaDataId);

            // Moving the axis to DisplayOrder 3 puts it after the measure (2).
            Assert.Equal(1, VisualUnitDetailDAL.UpdateVisualUnitDetails(axis, 3));
            Assert.Equal(new[] { measure, axis }, VisualUnitDetailDAL.GetVisualUnitDetail(vu).Select(d => d.DetailId));
            int copy = NewReport("J7A details copy", 30003);
            int copied = dal.Create(new DTO_VisualUnitDetail { MetaDataId = 30101, AxisType = "M", AggregateFunction = HLAggregateFunction.Total, MetaDataBin = new DTO_MetaDataBin(), DrillThruSetId = -1 }, copy);
            // Given the copy's id and a detail id from the original unit, the test expects the
            // copy's matching detail, which has the same field and axis.
            Assert.Equal(copied, VisualUnitDetailDAL.GetVisualUnitDetailfromPreview(copy, measure).DetailId);

            // Returns the number of rows removed, here both details.
            Assert.Equal(2, dal.DeleteVisualUnitDetails(vu));
            Assert.Empty(dal.GetVisualUnitDetails(vu));
        }

        [Fact]
        public void UserVisualUnitSettingsAndFavouritesAreKeptPerUser()
        {
            // Fails early if the fixture recorded a failed UserVisualUnitDAL setup step.
            Assert.DoesNotContain("UserVisualUnitDAL", fixture.Failures.Keys);
            int vu = NewReport("J7A favourite", 30004);
            // The start's MERGE back-fills a row for each user and unit whose detail rows name a rubric.
            int rubric = new RubricDAL().AddNewRubric(new DTO_Rubric { UserId = 30008, MetaDataId = 30101, _AggregateFunction = HLAggregateFunction.Total, TargetId = 30009 });
            int rubricVu = NewReport("J7A back-fill", 30004);
            new UserVisualUnitDAL().InsertUserVisualUnitDetail(new DTO_UserVisualUnitDetail { UserId = 30008, VisualUnitId = rubricVu, MetaDataId = 30101, AxisType = "M", RubricId = rubric, AggregateFunction = "Total" });
            // Initialize is run twice, and the count below stays 1, so repeating the back-fill
            // does not duplicate rows.
            UserVisualUnitDAL.Initialize();
            UserVisualUnitDAL.Initialize();
            // The back-filled row carries CategoryMetaDataBinId -1.
            Assert.Equal(1, BaseDAL.Query<int>($"SELECT COUNT(*) FROM UserVisualUnit WHERE UserId = 30008 AND VisualUnitId = {rubricVu} AND CategoryMetaDataBinId = -1").Single());

            // A favourite shows in the owner's MY_STUFF list with MyFav 1.
            Assert.Equal(1, UserVisualUnitDAL.AddToFavVisualUnit(30004, vu));
            Assert.Contains(vu, UserVisualUnitDAL.GetBriefUVUIdList(30004, (int)DashBoards.MY_STUFF));
            Assert.Equal(1, UserVisualUnitDAL.GetUserVisualUnitsInfo(30004, (int)DashBoards.MY_STUFF).Single(u => u._internal_vuid == vu).MyFav);

            // Settings are stored per user and unit. This user's viewer type and table flags
            // differ from the unit's own.
            var settings = new UserVisualUnitDAL { UserId = 30004, VisualUnitId = vu, ViewerType = VisualUnitViewerType.DbTableSummary, IncludeInEmail = "W" };
            settings.TableSettings.ApplySettings = true;
            settings.TableSettings.ShowSubTotals = true;
            Assert.Equal(1, settings.UpdateUserVisualUnit());
            DTO_UserVisualUnit mine = UserVisualUnitDAL.GetUserVisualUnit(30004, vu);
            Assert.Equal(VisualUnitViewerType.DbTableSummary, mine.ViewerType);
            Assert.Equal("W", mine.IncludeInEmail);
            Assert.True(mine.TableSettings.ShowSubTotals);
            Assert.Equal(1, mine.MyFav);
            // Another user with no settings row gets the unit's own Chart viewer type and MyFav 0.
            DTO_UserVisualUnit other = UserVisualUnitDAL.GetUserVisualUnit(30005, vu);
            Assert.Equal(VisualUnitViewerType.Chart, other.ViewerType);
            Assert.Equal(0, other.MyFav);

            // After removing the favourite, the unit leaves the owner's MY_STUFF list and appears
            // under SHARED_WITH_ME.
            Assert.Equal(1, UserVisualUnitDAL.RemoveMyFavVUFromDashBoard(30004, vu));
            Assert.DoesNotContain(vu, UserVisualUnitDAL.GetBriefUVUIdList(30004, (int)DashBoards.MY_STUFF));
            Assert.Contains(vu, UserVisualUnitDAL.GetBriefUVUIdList(30004, (int)DashBoards.SHARED_WITH_ME));
            Assert.Equal(new List<int> { 30004 }, UserVisualUnitDAL.GetAllUsersUsingVU(vu));
            // A real dashboard id passed in place of a DashBoards value lists only the units added
            // to that dashboard.
            int workspace = DashBoardDAL.CreateNewDashBoard(new DTO_DashBoard { Name = "J7A workspace", Description = "", DashBoardGuid = string.Empty, CreatedByUserId = 30004, LastUpdatedByUserId = 30004, CreatedOn = DateTime.Now, LastUpdatedOn = DateTime.Now });
            DashBoardDAL.AddVisualUnitToDashBoard(workspace, vu, 1);
            Assert.Equal(new List<int> { vu }, UserVisualUnitDAL.GetBriefUVUIdList(30004, workspace));
        }

        [Fact]
        public void VisualUnitQueryIsBuiltFromItsMetadataAndRun()
        {
            StoreMetadata();
            int vu = NewReport("J7A charges by clinic", 30006);
            // Expected SQL shape: a CTE per fact group wraps a distinct, grouped inner select.
            // Column aliases join group, table and field key and end in _d for dimensions and _m
            // for measures. The outer select renames them to field names, prefixing measures with
            // the aggregate name.
            DDTO_RunVisualUnitResult result = new VisualUnitDAL().RunVisualUnitWithParams(new DTO_User { Id = 30006 }, ChargesByClinic(vu), -1, false);

            Assert.Equal("SET DATEFIRST 7;  with  cteJ7AVisits as ( select inner__tmp_J7AVisits.J7AVisitsJ7AClinic30102_30102_d,inner__tmp_J7AVisits.Total_J7AVisitsJ7AVisit30101_30101_m from   "
                + "( Select distinct  JC.ClinicName as J7AVisitsJ7AClinic30102_30102_d ,  Sum(  JV.Charges ) as Total_J7AVisitsJ7AVisit30101_30101_m  from  J7AVisit JV   WITH (NOLOCK)  "
                + "left join J7AClinic JC on JC.ClinicId = JV.ClinicId   where JV.[Status]  IN ('Done') AND ( (1 = 1))  group by JC.ClinicName   ) as inner__tmp_J7AVisits  )    "
                + "Select   J7AVisitsJ7AClinic30102_30102_d as [J7A Clinic],Total_J7AVisitsJ7AVisit30101_30101_m as [Total J7A Charges] from  cteJ7AVisits        ", result.SqlString);
            DataTable table = result.VisualUnitData.Tables[0];
            Assert.Equal(new[] { "J7A Clinic", "Total J7A Charges" }, table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            // Sums traced from the seeded rows: North 10+15=25 and South 7. The Open visit is
            // excluded.
            Assert.Equal(new[] { "North:25", "South:7" }, table.Rows.Cast<DataRow>().Select(r => r[0] + ":" + Convert.ToInt32(r[1])).OrderBy(r => r));

            // "Last 7 days": the filter's SQL calls the library's dbo.fnDateTimeGetBoundary_Back.
            DDTO_VisualUnit lastWeek = ChargesByClinic(vu);
            // The filter value "[7]" fills [val1], and the alias and column placeholders are
            // filled from field 30104's metadata.
            DDTO_VisualUnitDetail date = Detail(30104, "F", "[7]");
            date.MetaDataValue = new DTO_MetaDataValue { SqlFilter = "([AliasName1].[[ColumnName1]] >= dbo.fnDateTimeGetBoundary_Back('today', [val1], 'days', 'now'))" };
            lastWeek.FilterableList.Add(date);
            result = new VisualUnitDAL().RunVisualUnitWithParams(new DTO_User { Id = 30006 }, lastWeek, -1, false);
            // Checks only up to the opening quote of the fourth argument.
            Assert.Contains("dbo.fnDateTimeGetBoundary_Back('today', 7, 'days', '", result.SqlString);
            // Visit 2 (30 days back) drops out, so North falls to 10, and South stays 7 from the
            // visit two days back.
            Assert.Equal(new[] { "North:10", "South:7" }, result.VisualUnitData.Tables[0].Rows.Cast<DataRow>().Select(r => r[0] + ":" + Convert.ToInt32(r[1])).OrderBy(r => r));
        }

        [Fact]
        public void ScalarFunctionsInFiltersAreTakenOutAndEvaluated()
        {
            // A filter with no dbo function call comes back unchanged, and so does one calling
            // dbo.fnConvertDuration.
            Assert.Equal("JV.Charges > 3", SQLScalarToCSharpProcessor.GetProcessedFilter("JV.Charges > 3"));
            Assert.Equal("dbo.fnConvertDuration(JV.Charges) > 3", SQLScalarToCSharpProcessor.GetProcessedFilter("dbo.fnConvertDuration(JV.Charges) > 3"));
            // Index 9 is the "(" after "dbo.fnJ7A". The method returns the text from index 0
            // through the matching ")", and an empty string when the brackets never balance.
            Assert.Equal("dbo.fnJ7A()", SQLScalarToCSharpProcessor.GetBalancedString(0, 9, "dbo.fnJ7A() > 1"));
            Assert.Equal("", SQLScalarToCSharpProcessor.GetBalancedString(0, 9, "dbo.fnJ7A(( > 1"));
            // dbo.fnJ7ANow was never created: the evaluating SELECT fails and the call's key stays in the filter.
            Assert.Equal("JV.VisitDate >  result_0 ", SQLScalarToCSharpProcessor.GetProcessedFilter("JV.VisitDate > dbo.fnJ7ANow()"));
        }

        [Fact]
        public void ElasticSqlIsBuiltForAVisualUnitWithoutRunningIt()
        {
            StoreMetadata();
            var vu = new DDTO_VisualUnit { Id = 30007, Name = "J7A index" };
            vu.XAxisList.Add(Detail(30112, "X"));
            vu.FilterableList.Add(Detail(30112, "F", "[INCLUDE] [ANY] [Done]"));
            vu.MeasureList.Add(Detail(30111, "M"));
            // Replaces the Total aggregate from Detail with AVG, which the Elastic SQL writes as
            // AVG(charges).
            vu.MeasureList[0].MetaDataAggregate = new DTO_MetaDataAggregate { AggregateFunction = "AVG" };
            DDTO_RunVisualUnitResult result = ElasticSearchDAL.ComputeElasticSQL(new DTO_User { Id = 30007 }, vu, -1, false, IsElasticMeasure: true);
            // Elastic SQL double-quotes the aliases and the index name and groups by the bare
            // column. The filter still uses the JI alias.
            Assert.Equal("Select status as  \"J7A Index Status\" ,  AVG(charges) as  \"AVG J7A Index Charges\" from \"j7a-visits\" where JI.[status]  IN ('Done') AND ( (1 = 1))  group by status", result.SqlString);
            // This call only builds the SQL, so no data table comes back.
            Assert.Null(result.VisualUnitData);
            Assert.Equal("AVG([ColumnName])", ElasticSearchDAL.ComputeElasticFunction(HLAggregateFunction.AVG));
            Assert.Equal("Count([ColumnName])", ElasticSearchDAL.ComputeElasticFunction(HLAggregateFunction.Count));
            // Total has no Elastic function form and maps to an empty string.
            Assert.Equal("", ElasticSearchDAL.ComputeElasticFunction(HLAggregateFunction.Total));
        }

        [Fact]
        public void DrillThruSetsOfAMeasureAreListedAndOneIsChosen()
        {
            StoreMetadata();
            var dal = new VisualUnitDrillThruDAL();
            // Only set 30201 is offered for the charges field.
            DDTO_DrillThruSetForPresentation offered = dal.GetDrillThruSets(30101).Single();
            Assert.Equal(30201, offered.Id);
            Assert.Equal("J7A visits", offered.SetName);
            Assert.Equal("J7AVisitList", offered.DrillThruType);
            // The clinic field has no drill-through type, so no sets are listed.
            Assert.Empty(dal.GetDrillThruSets(30102));

            // -1 picks the default set. Its fact table name comes back upper-cased, and its key
            // and alias come from the J7AVisit table metadata.
            DDTO_DrillThruSet byDefault = VisualUnitDrillThruDAL.GetDrillThruSet(-1, 30101);
            Assert.Equal(30201, byDefault.Id);
            Assert.Equal("J7AVISIT", byDefault.DeepestFactTable);
            Assert.Equal("VisitId", byDefault.FromTableQuery_PK);
            Assert.Equal("JV", byDefault.DeepestFactTable_Alias);
            Assert.Equal("JV.VisitId", byDefault.SortColumns);
            // An explicit id returns that set even though it is not the default.
            Assert.Equal(30202, VisualUnitDrillThruDAL.GetDrillThruSet(30202, 30101).Id);

            int vu = NewReport("J7A drill", 30008);
            int detail = new VisualUnitDetailDAL().Create(new DTO_VisualUnitDetail { MetaDataId = 30101, AxisType = "M", MetaDataBin = new DTO_MetaDataBin(), DrillThruSetId = -1, SortColumns = "JV.Charges" }, vu);
            // Choosing a set stores its id on the detail and clears the detail's SortColumns,
            // which were "JV.Charges".
            Assert.Equal(1, dal.SetDrillThruSetDefaultForMeasure(detail, 30201));
            DTO_VisualUnitDetail saved = new VisualUnitDetailDAL().GetVisualUnitDetails(vu).Single();
            Assert.Equal(30201, saved.DrillThruSetId);
            Assert.Null(saved.SortColumns);
        }
        [Fact]
        public void RunningAVisualUnitStopsWithoutFiltersBuildsOnlyWhenAskedAndRaisesSqlErrors()
        {
            StoreMetadata();
            var dal = new VisualUnitDAL();
            var user = new DTO_User { Id = 30011 };
            DDTO_VisualUnit unfiltered = ChargesByClinic(30011);
            // With no filters, the run stops with a message and returns no data.
            unfiltered.FilterableList.Clear();
            DDTO_RunVisualUnitResult stopped = dal.RunVisualUnitWithParams(user, unfiltered, -1, false);
            Assert.StartsWith("Please add at least one filter", stopped.VURunMessage);
            Assert.Null(stopped.VisualUnitData);

            DDTO_VisualUnit buildOnly = ChargesByClinic(30011);
            // BuildQuery returns the generated SQL without running it.
            buildOnly.BuildQuery = true;
            DDTO_RunVisualUnitResult built = dal.RunVisualUnitWithParams(user, buildOnly, -1, false);
            Assert.StartsWith("SET DATEFIRST 7;  with  cteJ7AVisits", built.SqlString);
            Assert.Null(built.VisualUnitData);

            DDTO_VisualUnit custom = ChargesByClinic(30011);
            // CustomSQL replaces the generated query and is prefixed with "SET DATEFIRST 7; ".
            custom.CustomSQL = "select ClinicName from J7AClinic where ClinicId = 2";
            DDTO_RunVisualUnitResult ran = dal.RunVisualUnitWithParams(user, custom, -1, false);
            Assert.Equal("SET DATEFIRST 7; select ClinicName from J7AClinic where ClinicId = 2", ran.SqlString);
            Assert.Equal("South", ran.VisualUnitData.Tables[0].Rows.Cast<DataRow>().Single()[0]);

            custom.CustomSQL = "select * from J7ANoSuchTable";
            // SQL errors reach the caller as SqlException, with the query text stored under
            // Data["querystring"].
            SqlException failed = Assert.Throws<SqlException>(() => dal.RunVisualUnitWithParams(user, custom, -1, false));
            Assert.Contains("J7ANoSuchTable", failed.Data["querystring"].ToString());
        }

        [Fact]
        public void ReportListsHideOthersLockedReportsAndMatchSearchTextLiterally()
        {
            // The % in this name lets the last test show that the search text is matched
            // literally. "J7A 100" matches both names.
            int locked = VisualUnitDAL.Create(new DTO_VisualUnit { Name = "J7A 100% locked", Description = "x", ViewerType = VisualUnitViewerType.Chart, UserId = 30012, UpdatedByUserId = 30012, PrivacyLock = PrivacyLock.Locked });
            int open = VisualUnitDAL.Create(new DTO_VisualUnit { Name = "J7A 1000 open", Description = "x", ViewerType = VisualUnitViewerType.DbTableSummary, UserId = 30012, UpdatedByUserId = 30012 });
            var owner = new DTO_User { Id = 30012 };
            var other = new DTO_User { Id = 30013 };

            Assert.Equal(new[] { locked, open }, VisualUnitDAL.GetBriefVisualUnitList(PrivacyLock.Locked, VisualUnitViewerType.PowerBI, "J7A 100", owner).Select(v => v.id));
            // Another user does not see the owner's locked unit.
            Assert.Equal(new[] { open }, VisualUnitDAL.GetBriefVisualUnitList(PrivacyLock.Locked, VisualUnitViewerType.PowerBI, "J7A 100", other).Select(v => v.id));
            // Viewer type Chart narrows the list to chart units.
            Assert.Equal(new[] { locked }, VisualUnitDAL.GetBriefVisualUnitList(PrivacyLock.Locked, VisualUnitViewerType.Chart, "J7A 100", owner).Select(v => v.id));

            // The search text is trimmed, and "%" matches only a literal percent sign, so "J7A
            // 1000 open" is not found. Another user gets nothing because the only match is locked.
            Assert.Equal(new[] { locked }, VisualUnitDAL.GetFilteredVisualUnits(PrivacyLock.Locked, " J7A 100% ", owner).Select(v => v.Id));
            Assert.Empty(VisualUnitDAL.GetFilteredVisualUnits(PrivacyLock.Locked, "J7A 100%", other));
            Assert.Equal(new[] { open }, VisualUnitDAL.GetFilteredVisualUnits(PrivacyLock.Locked, "J7A 1000", other).Select(v => v.Id));
        }
        [Fact]
        public void ReportCodeOverridesDrillThroughAndPermanentDeleteRemovesEverythingOfTheReport()
        {
            int vu = NewReport("J7A coded", 30014);
            // CreateVUDetail adds two details for the field: a filter ("F") and a measure ("M").
            VisualUnitDAL.CreateVUDetail(vu, 30101);
            Assert.Equal(new[] { "F", "M" }, new VisualUnitDetailDAL().GetVisualUnitDetails(vu).Select(d => d.AxisType).OrderBy(a => a));
            BaseDAL.Execute("INSERT INTO VisualUnitCode (fk_vu, CustomSQL, CustomDTSSQL) VALUES (@vu, 'select 1', NULL), (@vu, 'select 2', 'select 3')", new Dictionary<string, object> { { "vu", vu } });
            // With two code rows, the test expects the second row's CustomSQL and AllowDrillThru
            // "Y".
            DTO_VisualUnit coded = VisualUnitDAL.GetVisualUnit(vu, true);
            Assert.Equal("select 2", coded.CustomSQL);
            Assert.Equal("Y", coded.AllowDrillThru);

            // A start time 100 days back makes this perf row old enough for the cleanup below.
            VisualUnitDAL.SaveVUPerf(new DDTO_VUPerf { UserId = 30014, VUId = vu, QueryString = "select 30014 old", ts_start = DateTime.Now.AddDays(-100) });
            VisualUnitDAL.SaveVUPerf(new DDTO_VUPerf { UserId = 30014, VUId = vu, QueryString = "select 30014 new" });
            // Removes the old perf row and its query row, keeping the new one.
            VisualUnitDAL.DeleteOldVUPErfData();
            Assert.Equal(new List<string> { "select 30014 new" }, BaseDAL.Query<string>("SELECT q.querystring FROM VU_Perf p JOIN query q ON q._key = p.fk_query WHERE p.fk_vuId = " + vu));
            Assert.Empty(BaseDAL.Query<int>("SELECT _key FROM query WHERE querystring = 'select 30014 old'"));

            // Permanent delete removes the unit, its details, its perf rows and its code rows.
            VisualUnitDAL.DeleteVisualUnitList(new List<int> { vu });
            Assert.Null(VisualUnitDAL.GetVisualUnit(vu));
            Assert.Empty(new VisualUnitDetailDAL().GetVisualUnitDetails(vu));
            Assert.Equal(0, BaseDAL.Query<int>("SELECT COUNT(*) FROM VU_Perf WHERE fk_vuId = " + vu).Single() + BaseDAL.Query<int>("SELECT COUNT(*) FROM VisualUnitCode WHERE fk_vu = " + vu).Single());
        }
    }
}
