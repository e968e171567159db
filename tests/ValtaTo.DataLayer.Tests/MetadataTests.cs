/*
 * Exercises the metadata data access: palette entries, table and field mappings, bins,
 * drill-through sets, app dimensions, dimension lists, business parameters, OCV settings, measure
 * sets and categories. Many tests create a small dimension table by raw SQL through BaseDAL,
 * register it as a metadata field, and check how values are looked up, searched and filtered by
 * availability. Field keys in the 20000s keep each test's rows apart in the shared database. The
 * last test checks that categories are still there after MetaDataDAL.Initialize runs again.
 */
using System.Collections.Generic;
using System.Linq;
using ValtaTo.DataLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using Xunit;

namespace ValtaTo.DataLayer.Tests
{
    /// <summary>
    /// Joins the same serial collection and shared fixture as the other database tests.
    /// </summary>
    [Collection("database")]
    public class MetadataTests
    {
        /// <summary>
        /// Read only for its Failures keys.
        /// </summary>
        private readonly StandInFixture fixture;

        public MetadataTests(StandInFixture fixture)
        {
            this.fixture = fixture;
        }

        // A dimension table j6_color_<n> with its metadata table, palette row and field row.
        private static string MakeColorField(int fieldKey)
        {
            // For key 20010 the table is j6_color_20010.
            string table = "j6_color_" + fieldKey;
            BaseDAL.Execute("CREATE TABLE " + table + " (_key int, FriendlyName nvarchar(50), Available bit)");
            // Keys follow the field key: for 20010 they are 20011 Red, 20012 Green and 20013 Blue,
            // and Blue is the only unavailable row.
            BaseDAL.Execute("INSERT INTO " + table + " VALUES (" + (fieldKey + 1) + ",'Red',1),(" + (fieldKey + 2) + ",'Green',1),(" + (fieldKey + 3) + ",'Blue',0)");
            // Registers the table, then a string palette entry, then maps the field to its
            // FriendlyName column, so lookups by field key reach this table.
            MetaDataDAL.create_metadataTableEntry(new DTO_MetaDataTable { TableName = table, PrimaryKeyName = "_key", AliasName = "jc", TableType = "Dimension" });
            Assert.NotNull(MetaDataDAL.create_metadataEntry(new DTO_MetaDataPaletteConfiguration { FieldKey = fieldKey, CategoryName = "J6 Colors", FieldName = "J6 Color " + fieldKey, FieldDesc = "c", DataType = Helper.HLDataType.HLStringValue, DisplayInPalette = true, Available = true, Filterable = true }));
            MetaDataDAL.create_metadataField(new DTO_MetaDataField { FieldKey = fieldKey, ColumnName = "FriendlyName", TableName = table });
            return table;
        }

        [Fact]
        public void PaletteFieldTableAndCategoryAreCreatedReadUpdatedAndDeleted()
        {
            Assert.DoesNotContain("MetaDataDAL", fixture.Failures.Keys);
            Assert.NotNull(MetaDataDAL.create_metadataEntry(new DTO_MetaDataPaletteConfiguration { FieldKey = 20001, CategoryName = "J6 Cat", FieldName = "J6 Field", FieldDesc = "d", DataType = Helper.HLDataType.String, DisplayInPalette = true, Available = true, Filterable = true, CategoryDisplayOrder = 3 }));
            // A second entry with the same field key returns null instead of adding a row.
            Assert.Null(MetaDataDAL.create_metadataEntry(new DTO_MetaDataPaletteConfiguration { FieldKey = 20001, CategoryName = "J6 Cat", FieldName = "Again", DataType = Helper.HLDataType.String }));
            DTO_MetaDataTable table = MetaDataDAL.create_metadataTableEntry(new DTO_MetaDataTable { TableName = "j6_dim20001", PrimaryKeyName = "_key", AliasName = "j6d", TableType = "Dimension" });
            // The alias " j6a " is stored trimmed as "j6a".
            DTO_MetaDataField field = MetaDataDAL.create_metadataField(new DTO_MetaDataField { FieldKey = 20001, ColumnName = "FriendlyName", TableName = "j6_dim20001", AliasName = " j6a ", DrillThruDefault = true });
            Assert.Equal("j6a", field.AliasName);
            Assert.True(field.DrillThruDefault);
            Assert.Equal(table.Id, MetaDataDAL.GetMetaDataTable("j6_dim20001").Id);
            // getPrimaryKey reads the key from the registered table entry, while
            // GetPrimaryKeyOfTable reads a real table by schema, here MetaDataField in dbo.
            Assert.Equal("_key", MetaDataDAL.getPrimaryKey("j6_dim20001"));
            Assert.Equal("_idkey", MetaDataDAL.GetPrimaryKeyOfTable("MetaDataField", "dbo"));
            // The name "MetaData" resolves to the bracketed name of the table it stands for.
            Assert.Equal("[MetaDataPaletteConfiguration]", MetaDataDAL.CheckIfTableNameIsSynonym("MetaData"));

            DTO_MetaData forTable = Assert.Single(MetaDataDAL.GetMetaDataForTable("j6_dim20001"));
            Assert.Equal("FriendlyName", forTable.SqlColumnName1);
            DTO_MetaDataPaletteConfiguration palette = MetaDataDAL.GetMetaDataPaletteConfiguration(20001);
            Assert.Equal(Helper.HLDataType.String, palette.DataType);
            // Cardinality reads -1 when it was never set.
            Assert.Equal(-1, palette.Cardinality);
            palette.FieldName = "J6 Renamed";
            palette.Cardinality = 7;
            Assert.NotNull(MetaDataDAL.UpdateMetaData(palette));
            Assert.Equal(7, MetaDataDAL.GetMetaDataPaletteConfiguration(20001).Cardinality);
            Assert.Equal("J6 Renamed", MetaDataDAL.GetMetaDataFieldsWithMetadata().Single(f => f.FieldKey == 20001).MetaData.FieldName);
            // New keys start at 50000 or above, clear of the 200xx keys these tests use.
            Assert.True(MetaDataDAL.GetNewMetaDataFieldKey() >= 50000);

            MetaDataDAL.create_metadataTableRelation(new DTO_MetaDataTableRelation { TableName = "j6_fact", FK_Name = "fk_dim", RelatedTableName = "j6_dim20001" });
            Assert.Equal("fk_dim", MetaDataDAL.getFK_NamebyTableandRelatedTableName("j6_fact", "j6_dim20001"));
            DTO_MetaDataCategory category = MetaDataDAL.CreateMetadataCategory(new DTO_MetaDataCategory { Category = "J6 Category", Available = true });
            Assert.Contains(MetaDataDAL.GetMetaDataCategories(), c => c._key == category._key && c.Category == "J6 Category");

            Assert.True(MetaDataDAL.DeleteMetaDataPaletteConfiguration(20001));
            Assert.Null(MetaDataDAL.GetMetaDataPaletteConfiguration(20001));
        }

        [Fact]
        public void MetadataValuesAndKeySetsComeFromTheFieldsDimensionTable()
        {
            MakeColorField(20010);
            DTO_MetaData metaData = MetaDataDAL.GetMetaData(20010);
            Assert.Equal("J6 Color 20010", metaData.FieldName);
            Assert.Equal(Helper.HLDataType.HLStringValue, metaData.DataType);
            Assert.Equal("FriendlyName", MetaDataDAL.GetMetaDataWithColumnDetails(20010).Single().SqlColumnName1);
            // Values are filtered by the dictionary's column name and value.
            Assert.Single(MetaDataDAL.GetAllMetaDataValues(new Dictionary<string, object> { { "FieldKey", 20010 } }));

            // The key set 20011 and 20012 comes back sorted by text: Green before Red.
            List<DTO_FilterValue> texts = MetaDataDAL.GetDisplayTextFromKeySet(20010, "", new List<int> { 20011, 20012 });
            Assert.Equal(new[] { "Green", "Red" }, texts.Select(t => t.DisplayText));
            // The text is used as a LIKE pattern, so "Gr%" finds only Green, returned with its key
            // as text.
            DTO_FilterValue key = Assert.Single(MetaDataDAL.GetKeySetFromDisplayText(20010, "Gr%"));
            Assert.Equal("20012", key.KeyValue);

            // A second field, an Integer one, on the same table and column, used for the search
            // below.
            Assert.NotNull(MetaDataDAL.create_metadataEntry(new DTO_MetaDataPaletteConfiguration { FieldKey = 20015, CategoryName = "J6 Colors", FieldName = "J6 Count", DataType = Helper.HLDataType.Integer, Available = true }));
            MetaDataDAL.create_metadataField(new DTO_MetaDataField { FieldKey = 20015, ColumnName = "FriendlyName", TableName = "j6_color_20010" });
            var found = new List<DTO_FilterValue>();
            // "ee" alone matches no Red row, so the search text is split at the comma into two
            // terms; matches are added to the ref list.
            new MetaDataDAL().GetFilterSearchListMetaDataValue(20015, "ee,R", new List<string>(), -1, ref found);
            Assert.Equal(new[] { "Red", "Green" }, found.Select(f => f.DisplayText)); // nearest match first

            // A text field's values, filtered and ordered, and their count beside the user-setting row.
            Assert.Equal(new[] { "Green" }, MetaDataDAL.GetMetaDataValueList(20010, Helper.HLMetaDataValueType.UserFilter, "Gr", "").Select(v => v.DisplayText));
            // The three-row table gives 2, so the unavailable Blue row is not counted.
            Assert.Equal(2, MetaDataDAL.GetMetaDataValueListCount(20010, Helper.HLMetaDataValueType.UserFilter, ""));
        }

        [Fact]
        public void MatchBinsForAFieldIncludeTheInternalBinsOfItsDataType()
        {
            Assert.NotNull(MetaDataDAL.create_metadataEntry(new DTO_MetaDataPaletteConfiguration { FieldKey = 20030, CategoryName = "J6 Bins", FieldName = "J6 Common", DataType = Helper.HLDataType.Common, Available = true }));
            MetaDataDAL.create_metadataField(new DTO_MetaDataField { FieldKey = 20030, ColumnName = "FriendlyName", TableName = "j6_bins20030" });
            List<DTO_MetaDataBin> bins = MetaDataDAL.GetMetaDataBinList(20030);
            // A Common-type field is offered the internal bin 90905, and every bin in the list
            // carries the field's own data type.
            Assert.Contains(bins, b => b.Id == 90905 && b.Name == "Available/Missing");
            Assert.All(bins, b => Assert.Equal(Helper.HLDataType.Common, b.DataType));

            // A date field with no default bin gets Available/Missing as its default, the shared bin stays as it was.
            Assert.NotNull(MetaDataDAL.create_metadataEntry(new DTO_MetaDataPaletteConfiguration { FieldKey = 20031, CategoryName = "J6 Bins", FieldName = "J6 Date", DataType = Helper.HLDataType.Date, Available = true }));
            MetaDataDAL.create_metadataTableEntry(new DTO_MetaDataTable { TableName = "j6_dates20031", PrimaryKeyName = "_key", AliasName = "jd", TableType = "Dimension" });
            MetaDataDAL.create_metadataField(new DTO_MetaDataField { FieldKey = 20031, ColumnName = "VisitDate", TableName = "j6_dates20031" });
            Assert.True(MetaDataDAL.GetMetaDataBinList(20031).Single(b => b.Id == 40905).Default);
            Assert.False(MetaDataDAL.GetMetaDataBin(40905, 20031).Default);

            // A stored bin mapped to an HLDate field: its suffix is the column text less [FieldName].
            Assert.NotNull(MetaDataDAL.create_metadataEntry(new DTO_MetaDataPaletteConfiguration { FieldKey = 20032, CategoryName = "J6 Bins", FieldName = "J6 Visit Date", DataType = Helper.HLDataType.HLDate, Available = true }));
            // Maps the bin by name with direct SQL, since no DAL call in this test adds the
            // mapping.
            BaseDAL.Execute("INSERT INTO MetaDataBinMap (MetaDataId, MetaDataBinId) SELECT 20032, Id FROM MetaDataBin WHERE Name = 'Day Of Week'");
            Assert.Equal(" Day Of Week", MetaDataDAL.GetMetaDataBinList(20032).Single(b => b.Name == "Day Of Week").FieldNameSuffix);
        }

        [Fact]
        public void DrillThruSetAndItsColumnsAreStoredAndRead()
        {
            Assert.DoesNotContain("MetadataDrillThruDAL", fixture.Failures.Keys);
            Assert.DoesNotContain("MetadataDrillThruColumnDAL", fixture.Failures.Keys);
            DTO_MetaDataFactGroup group = MetaDataDAL.CreateMetadataFactGroup(new DTO_MetaDataFactGroup { FactGroupName = "J6Group", Available = true });
            DTO_MetaDataTable fact = MetaDataDAL.create_metadataTableEntry(new DTO_MetaDataTable { TableName = "j6_fact20020", PrimaryKeyName = "_key", AliasName = "jf", TableType = "Fact" });
            // The fact table is tied to the group with parameterised SQL, named by the dictionary
            // keys.
            BaseDAL.Execute("UPDATE MetaDataTable SET fk_FactGroup = @group WHERE Id = @id", new Dictionary<string, object> { { "group", group._key }, { "id", fact.Id } });
            // newInsertMDS returns the number of rows added, 1.
            Assert.Equal(1, MetadataDrillThruDAL.newInsertMDS(new DTO_MetadataDrillThruSet { Id = 20020, HLSysType = "J6Sys", Name = "J6 set", Visible = true, IsSearchAllowed = true, IsColumnSearchAllowed = false, fk_FactTable = fact.Id }));
            DTO_MetadataDrillThruSet set = MetadataDrillThruDAL.GetMetadataDrillThruSet(20020);
            Assert.Equal("J6 set", set.Name);
            Assert.Equal("J6Sys", set.HLSysType);
            // The read joins the fact group's name and gives the fact table's name as
            // FromTableQuery.
            Assert.Equal("J6Group", set.FactGroupName);
            Assert.Equal("j6_fact20020", set.FromTableQuery);

            Assert.NotNull(MetadataDrillThruDAL.InsertMetadataDrillThruSetColumn(new DTO_MetadataDrillThruColumn { MetaDataDrillThruSetId = 20020, MetaDataId = 20099, FieldName = "Color", DisplayOrder = 4, ColumnName = "FriendlyName", fk_ocvid = -1, JavascriptTarget = "FoundationsJSTargetGenericObjectViewer" }));
            DTO_MetadataDrillThruColumn column = Assert.Single(MetadataDrillThruDAL.GetMetadataDrillThruColumns(20020));
            Assert.Equal("Color", column.FieldName);
            // A column stored with fk_ocvid -1 reads back with navigation turned off.
            Assert.False(Assert.Single(MetadataDrillThruDAL.newGetMetadataDrillThruColumns(20020)).IsNavigationAllowed);
            // Gives the display order of the set's one column, 4, and 0 for a set with no columns.
            Assert.Equal(4, MetadataDrillThruColumnDAL.GetMDSDisplayOrder(20020));
            Assert.Equal(0, MetadataDrillThruColumnDAL.GetMDSDisplayOrder(20021));
            // Set 101 must exist already, and its CreatedOn must come back exactly, down to the
            // milliseconds.
            Assert.Equal(new System.DateTime(2016, 4, 28, 15, 22, 37, 170), MetadataDrillThruDAL.GetAllMds().Single(m => m.Id == 101).CreatedOn);
        }

        [Fact]
        public void AppDimensionIsCreatedOnceAndItsRowsAreLookedUp()
        {
            Assert.DoesNotContain("AppDimensionDAL", fixture.Failures.Keys);
            string table = MakeColorField(20040);
            var dimension = new DTO_AppDimension { Guid = "j6-20040", Name = "J6Colors20040", Description = "d", TableName = table, Available = true, AccessType = 1, AppDimensionFields = new List<DTO_AppDimensionField>() };
            // The first create returns a positive id; the same dimension again returns 0 and adds
            // nothing.
            Assert.True(AppDimensionDAL.CreateAppDimension(dimension) > 0);
            Assert.Equal(0, AppDimensionDAL.CreateAppDimension(dimension));
            // Looks up by the dimension's name, not its table: key 20042 is Green (MakeColorField
            // gave 20041 Red and 20042 Green).
            Assert.Equal("Green", DimensionDAL.GetAttributeValue("J6Colors20040", "_key", "20042", "FriendlyName"));
            var row = new List<DDTO_AppDimensionField> { new() { Name = "_key", Value = "20044" }, new() { Name = "FriendlyName", Value = "Pink" }, new() { Name = "Available", Value = "1" } };
            Assert.Equal(0, new AppDimensionDAL().AddAppDimensionRow(table, row, "_key", null)); // no identity column: SCOPE_IDENTITY() is NULL
            Assert.Equal("Pink", BaseDAL.Query<string>("SELECT FriendlyName FROM " + table + " WHERE _key = 20044 AND Available = 1").Single());
            Assert.Empty(new AppDimensionDAL().GetAllAppDimensions(null));

            // A computed field is set after the insert; the new row's identity is still returned.
            BaseDAL.Execute("CREATE TABLE j6_sized20045 (_key int IDENTITY(1,1), FriendlyName nvarchar(50), Size int NULL); INSERT INTO j6_sized20045 (FriendlyName) VALUES ('Small')");
            // The computed Size is set from LEN(FriendlyName) after the insert: 'Big' gives 3.
            // 'Small' took identity 1, so the new row gets 2.
            int rowId = new AppDimensionDAL().AddAppDimensionRow("j6_sized20045", new List<DDTO_AppDimensionField> { new() { Name = "FriendlyName", Value = "Big" }, new() { Name = "Size", Computed = true, ComputedValue = "LEN(FriendlyName)" } }, "_key", null);
            Assert.Equal(2, rowId);
            Assert.Equal(3, BaseDAL.Query<int>("SELECT Size FROM j6_sized20045 WHERE _key = 2").Single());
        }

        [Fact]
        public void DimensionListsHoldOnlyAvailableRows()
        {
            Assert.DoesNotContain("DimensionDAL", fixture.Failures.Keys);
            Assert.DoesNotContain("UtilityDAL", fixture.Failures.Keys);
            string table = MakeColorField(20050);
            List<DTO_Dimension> dimension = DimensionDAL.GetDimension("J6 Color 20050", table);
            // Blue is left out as unavailable, and the rows come back sorted by name: Green
            // (20052), then Red (20051).
            Assert.Equal(new[] { 20052, 20051 }, dimension.Select(d => d.KeyValue));
            // Keys and names as text, again without the unavailable Blue row.
            Assert.Equal(new Dictionary<string, string> { { "20051", "Red" }, { "20052", "Green" } }, UtilityDAL.getDimDictionary(table, "FriendlyName"));
            Assert.Equal(new[] { "Red", "Green" }, UtilityDAL.GetDimensionAsObjectList<DTO_Dimension>(table).Select(d => d.FriendlyName));
        }

        [Fact]
        public void BusinessParametersAreListedByTypeAndSecurity()
        {
            Assert.DoesNotContain("BusinessParameterDAL", fixture.Failures.Keys);
            // ExecuteAndReturnIdentity runs the insert and returns the new row's id. IsSecured is
            // 0, so only the unsecured listing should show it.
            int id = BaseDAL.ExecuteAndReturnIdentity("INSERT INTO BusinessParameters (Guid, SourceId, Scope, Name, Description, CreatedBy, CreatedOn, LastUpdatedOn, Available, DataType, DataTypeLength, BPValue, IsSecured) VALUES ('j6-bp', 1, 1, 'J6 Limit', 'd', 20000, GETDATE(), GETDATE(), 'Y', 'J6Type', 10, '42', 0)");
            // The type "j6type" matches the stored "J6Type", so the type compare ignores case.
            DTO_BusinessParameter parameter = Assert.Single(BusinessParameterDAL.GetBusinessParametersList("j6type", false));
            Assert.Equal("42", parameter.BPValue);
            Assert.Equal(id, parameter.Id);
            // Asking for secured parameters of the same type finds none.
            Assert.Empty(BusinessParameterDAL.GetBusinessParametersList("J6Type", true));
            Assert.Equal("J6 Limit", BusinessParameterDAL.GetBusinessParameterById(id).Name);
        }

        [Fact]
        public void OcvSettingIsInsertedOnceAndFoundByProcedure()
        {
            Assert.DoesNotContain("OCVSettingsDAL", fixture.Failures.Keys);
            int id = OCVSettingsDAL.InsertOCV("J6_Fetcher", "Admin");
            // A second insert with the same procedure returns the existing id instead of a new
            // row.
            Assert.Equal(id, OCVSettingsDAL.InsertOCV("J6_Fetcher", "Admin"));
            DTO_OCVSettings setting = OCVSettingsDAL.GetOCVSettingFromId(id);
            // The name is built from the procedure: "OCV_Name_" plus "J6_Fetcher". The setting is
            // not searchable.
            Assert.Equal("OCV_Name_J6_Fetcher", setting.Name);
            Assert.False(setting.IsSearchable);
            int searchable = OCVSettingsDAL.InsertOCV(new DTO_OCVSettings { Name = "J6 Search", StoredProcedure = "J6_Search", IsSearchable = true });
            // With true, the list holds searchable settings only: the new one, and not the first.
            Assert.Contains(OCVSettingsDAL.GetAllOCVSettings(true), o => o.Id == searchable);
            Assert.DoesNotContain(OCVSettingsDAL.GetAllOCVSettings(true), o => o.Id == id);
        }

        [Fact]
        public void OnlyAvailableMeasureSetsAreListedByName()
        {
            // Two available sets and one unavailable set.
            BaseDAL.Execute("INSERT INTO MetaDataMeasureSet (Name, Description, Available) VALUES ('J6 Zeta', 'z', 1), ('J6 Alpha', 'a', 1), ('J6 Hidden', 'h', 0)");
            // Seeded sets may exist, so only this test's names are kept.
            List<DTO_MeasureSet> sets = MetaDataDAL.GetMeasureSets(null).Where(m => m.Name.StartsWith("J6 ")).ToList();
            // Sorted by name, with the unavailable set left out.
            Assert.Equal(new[] { "J6 Alpha", "J6 Zeta" }, sets.Select(m => m.Name));
            Assert.True(sets[0].Id > 0);
            // A Guid is set and read back even though the insert gave none.
            Assert.NotEqual(System.Guid.Empty, sets[0].Guid);
        }

        [Fact]
        public void MetadataCategoriesSurviveARestart()
        {
            DTO_MetaDataCategory category = MetaDataDAL.CreateMetadataCategory(new DTO_MetaDataCategory { Category = "J6 Kept", Available = true });
            // Runs initialization again on the catalog named in BaseDAL.ConnectionString, with an
            // empty first argument; the category created before it must still be listed.
            MetaDataDAL.Initialize("", new Microsoft.Data.SqlClient.SqlConnectionStringBuilder(BaseDAL.ConnectionString).InitialCatalog);
            Assert.Contains(MetaDataDAL.GetMetaDataCategories(), c => c._key == category._key && c.Category == "J6 Kept");
        }
    }
}
