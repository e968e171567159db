/*
 * Tests the schema bootstrap helpers of SchemaInitDAL. It checks that each create-table,
 * add-column and insert-row step runs its SQL only when the target is missing, and reports whether
 * the target exists afterwards. It also checks the metadata drill-through seed and its procedure,
 * and how platform metadata links fields and relations made through MetaDataDAL. The last test
 * shows what each check returns when the given SQL creates something other than what was named.
 * Two tests first assert that the fixture recorded no failure for their setup step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Data.SqlClient;
using ValtaTo.DataLayer;
using ValtaTo.DataTransferObjects;
using Xunit;

namespace ValtaTo.DataLayer.Tests
{
    [Collection("database")]
    public class SchemaTests
    {
        private readonly StandInFixture fixture;

        public SchemaTests(StandInFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void SchemaStepsCreateTableColumnAndRowOnlyWhenMissing()
        {
            Assert.DoesNotContain("SchemaInitDAL metadata tables", fixture.Failures.Keys);
            // The second call with different DDL still returns true and leaves the table as first
            // made: the structure below has no Other column.
            Assert.True(SchemaInitDAL.check_create_table("J5Schema10001", "CREATE TABLE [dbo].[J5Schema10001]([_key] [int] IDENTITY(1,1) NOT NULL, [Name] [varchar](50) NOT NULL)"));
            Assert.True(SchemaInitDAL.check_create_table("J5Schema10001", "CREATE TABLE [dbo].[J5Schema10001]([Other] [int] NULL)"));

            Assert.False(SchemaInitDAL.check_column_exist("J5Schema10001", "Size"));
            // The column is added once, and the repeat call finds it and returns true.
            Assert.True(SchemaInitDAL.check_add_column("J5Schema10001", "Size", "ALTER TABLE [dbo].[J5Schema10001] ADD [Size] [int] NULL"));
            Assert.True(SchemaInitDAL.check_add_column("J5Schema10001", "Size", "ALTER TABLE [dbo].[J5Schema10001] ADD [Size] [int] NULL"));

            string insert = "INSERT INTO J5Schema10001 (Name, Size) VALUES ('alpha', 10001)";
            // The insert runs only when no row has Name 'alpha', so the count stays 1 after two
            // calls.
            Assert.True(SchemaInitDAL.check_insert_row_exist("J5Schema10001", "Name", "alpha", insert));
            Assert.True(SchemaInitDAL.check_insert_row_exist("J5Schema10001", "Name", "alpha", insert));
            Assert.Equal(1, SchemaInitDAL.runsql_returnValue("SELECT COUNT(*) FROM J5Schema10001"));
            // The second value is given as text, "10001", for the int column Size.
            Assert.True(SchemaInitDAL.check_row_combo_exist("J5Schema10001", "Name", "alpha", "Size", "10001"));
            Assert.False(SchemaInitDAL.check_row_exist("J5Schema10001", "Name", "beta"));

            string structure = SchemaInitDAL.GetTableStructure("J5Schema10001");
            // GetTableStructure returns one line per column that starts with the column name, in
            // column order.
            Assert.Equal(new[] { "_key", "Name", "Size" }, structure.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries).Select(l => l.Split(' ')[0]));
            // SanityCheck lists this table under its lower-cased name.
            Assert.Contains(SchemaInitDAL.SanityCheck(), t => t.TableName == "j5schema10001");
        }

        [Fact]
        public void MetadataDrillThruSeedFetchesMetadataThroughItsProcedure()
        {
            Assert.DoesNotContain("SchemaInitDAL metadata drill-through", fixture.Failures.Keys);
            // The seeded drill-through set's id is 50000 or higher.
            int drillThruSetId = SchemaInitDAL.check_Id_DrillThruSet("DTMetadata");
            Assert.True(drillThruSetId >= 50000);
            // The three seeded columns come back in Id order.
            Assert.Equal(new[] { "MetadataKey", "Metadata FieldKey", "Metadata FieldName" }, BaseDAL.Query<string>(
                "SELECT FieldName FROM MetaDataDrillThruSetColumn WHERE MetaDataDrillThruSetId = @id ORDER BY Id", new Dictionary<string, object> { { "id", drillThruSetId } }));
            Assert.Contains(MetadataDrillThruDAL.GetMetadataDrillThruColumns(drillThruSetId), c => c.storedProcedureToFetchTargetObject == "MetaDataObjectFetcher");
            // Target parameters name other columns between $ signs.
            Assert.Equal("{\"key\": $MetadataKey$, \"title\": \"$Metadata FieldName$\"}", BaseDAL.Query<string>(
                "SELECT JavascriptTargetParams FROM MetaDataDrillThruSetColumn WHERE MetadataDrillThruSetId = @id AND FieldName = 'Metadata FieldName'", new Dictionary<string, object> { { "id", drillThruSetId } }).Single());

            Assert.True(SchemaInitDAL.check_procedure_exist("MetaDataObjectFetcher"));
        }

        [Fact]
        public void PlatformMetadataLinksTheTablesOfFieldsAndRelationsMadeThroughTheDal()
        {
            MetaDataDAL.create_metadataTableEntry(new DTO_MetaDataTable { TableName = "j4_visit", PrimaryKeyName = "Id", AliasName = "j4v", TableType = "Fact" });
            MetaDataDAL.create_metadataTableEntry(new DTO_MetaDataTable { TableName = "j4_ward", PrimaryKeyName = "Id", AliasName = "j4w", TableType = "Dimension" });
            BaseDAL.Execute("INSERT INTO MetaDataFactGroup (FactGroupName) VALUES ('J4Visits')");
            // Creates field 10010 on the ward table, tied to the j4_visit fact table and the
            // J4Visits group.
            MetaDataDAL.create_metadataField(10010, "Name", "j4_ward", null, null, "j4_visit", "WardId", "J4Visits", "N", "", "Id", null, null);
            MetaDataDAL.create_metadataTableRelation(new DTO_MetaDataTableRelation { TableName = "j4_visit", FK_Name = "WardId", RelatedTableName = "j4_ward" });

            // After InitPlatformMetadata, the field reports its fact table and group, and the
            // platform's own VisualUnitDetail-to-VisualUnit relation is present.
            SchemaInitDAL.InitPlatformMetadata();
            Assert.Equal("j4_ward", Assert.Single(MetaDataDAL.GetMetaDataTableRelation("j4_visit")).RelatedTableName);
            DTO_MetaDataField field = MetaDataDAL.GetMetaDataFields().Single(f => f.FieldKey == 10010);
            Assert.Equal("j4_visit", field.FactTableName);
            Assert.Equal("J4Visits", field.FactGroupName);
            Assert.Equal("VisualUnitId", MetaDataDAL.GetMetadataTableRelation("VisualUnitDetail", "VisualUnit").FK_Name);

            // The field was made after its column: the next upgrade fills its fact group id.
            SchemaInitDAL.UpdateMetadataTables();
            Assert.Equal(BaseDAL.Query<int>("SELECT _key FROM MetaDataFactGroup WHERE FactGroupName = 'J4Visits'").Single(), MetaDataDAL.GetMetaDataFields().Single(f => f.FieldKey == 10010).Fk_FactGroupId);
        }

        [Fact]
        public void SchemaChecksReportWhatTheGivenSqlFailedToDo()
        {
            // The DDL creates J5Schema10003 instead of J5Schema10002, so the named table is still
            // missing and the check throws the bootstrap error.
            var ex = Assert.Throws<Exception>(() => SchemaInitDAL.check_create_table("J5Schema10002", "CREATE TABLE [dbo].[J5Schema10003]([Id] [int] NULL)"));
            Assert.StartsWith("BOOTSTRAP ERROR STOP STOP - Cannot Create Table J5Schema10002", ex.Message);
            // The ALTER adds Size2, not Size, so the check returns false. Size2 is then dropped
            // below.
            Assert.False(SchemaInitDAL.check_add_column("J5Schema10003", "Size", "ALTER TABLE [dbo].[J5Schema10003] ADD [Size2] [int] NULL"));
            // The inserted row has Id 10004, so no row with Id 10003 exists and the check returns
            // false.
            Assert.False(SchemaInitDAL.check_insert_row_exist("J5Schema10003", "Id", "10003", "INSERT INTO J5Schema10003 (Id) VALUES (10004)"));
            // Dropping Size2 returns true, and the column is then gone.
            Assert.True(SchemaInitDAL.check_Delete_column("J5Schema10003", "Size2", "ALTER TABLE J5Schema10003 DROP COLUMN Size2"));
            Assert.False(SchemaInitDAL.check_column_exist("J5Schema10003", "Size2"));
        }
    }
}
