/*
 * Registers metadata for user roles and security codes. Three palette configurations are built and
 * stored through MetaDataDAL. Then MetaDataField and MetaDataTable rows are written through
 * check_insert_row_exist, each call given the target table, the key column, the key value and a
 * raw INSERT statement. The field rows tie palette entries to the Roles and AppSecurityCodes
 * tables, and the table rows register both tables as dimensions. migrate_data wraps its body in a
 * try block that reports any exception and rethrows it.
 */
using ValtaTo.Utilities;
using Microsoft.EntityFrameworkCore;
using System;
using System.Security.Cryptography;

namespace ValtaTo.DataLayer
{
    public partial class SchemaInitDAL: BaseDAL
    {
        public static void CreateRolesMetadata()
        {
            ValtaTo.DataTransferObjects.DTO_MetaDataPaletteConfiguration metaDataRolesConfig = new ValtaTo.DataTransferObjects.DTO_MetaDataPaletteConfiguration();
            // The palette key is the RoleMetadata enum value cast to int, while keys 73 and 74
            // below are literals; all three entries share the same arguments after the
            // description.
            metaDataRolesConfig = MetaDataDAL.load_MetaDataPaletteConfiguration((int)Helper.MetaData.RoleMetadata, "System", "Additional Role", "Role assigned to user", "HLList", true, "N", null, 999, 1, "Y", "Y", "N", 0, 0, null, "N", "N");
            MetaDataDAL.create_metadataEntry(metaDataRolesConfig);
            // The SQL hardcodes FieldKey '71', maps it to Roles.Name and uses Id as the dimension
            // join key, while the next call passes the enum value as text for the key.
            string insert_row = "INSERT INTO [dbo].[MetaDataField]\r\n                    ([FieldKey],[ColumnName],[TableName],[AliasName],[SqlFilter],[FactTableName],[FactTableJoinKey],[FactGroupName],[DrillThruDefault],[DrillThruType],[DimensionTableJoinKey],[Get_filterfromFact],[Fact_Filter])\r\n                VALUES ('71',  'Name', 'Roles', NULL,NULL,Null,Null,'User','N','User','Id',NULL,NULL)";
            check_insert_row_exist("MetaDataField", "FieldKey", ((int)Helper.MetaData.RoleMetadata).ToString(), insert_row, null);
            insert_row = "";
            metaDataRolesConfig = MetaDataDAL.load_MetaDataPaletteConfiguration(73, "System", "Additional Security Codes", "Additional Security Codes assigned to User", "HLList", true, "N", null, 999, 1, "Y", "Y", "N", 0, 0, null, "N", "N");
            MetaDataDAL.create_metadataEntry(metaDataRolesConfig);
            metaDataRolesConfig = MetaDataDAL.load_MetaDataPaletteConfiguration(74, "System", "Exclude Security Codes", "Force remove these security codes from user account", "HLList", true, "N", null, 999, 1, "Y", "Y", "N", 0, 0, null, "N", "N");
            MetaDataDAL.create_metadataEntry(metaDataRolesConfig);
            insert_row = "";
            // One statement inserts both the 73 and 74 field rows, each pointing at
            // AppSecurityCodes.securitycode, and only 73 is passed as the key value.
            insert_row = "INSERT INTO [dbo].[MetaDataField]\r\n                    ([FieldKey],[ColumnName],[TableName],[AliasName],[SqlFilter],[FactTableName],[FactTableJoinKey],[FactGroupName],[DrillThruDefault],[DrillThruType],[DimensionTableJoinKey],[Get_filterfromFact],[Fact_Filter])\r\n                VALUES ('73',  'securitycode', 'AppSecurityCodes', NULL,NULL,Null,Null,'User','N','User',NULL, NULL,NULL), ('74',  'securitycode', 'AppSecurityCodes', NULL,NULL,Null,Null,'User','N','User',NULL, NULL,NULL)";
            check_insert_row_exist("MetaDataField", "FieldKey", "73", insert_row, null);
            insert_row = "";
            // Declares Id as the primary key of Roles, the same column named as
            // DimensionTableJoinKey in the role field row.
            insert_row = "Insert into MetadataTable (TableName, PrimaryKeyName, AliasName, TableType)\r\n                                Values  ('Roles', 'Id', 'role', 'Dimension')";
            check_insert_row_exist("MetaDataTable", "TableName", "Roles", insert_row, null);
            insert_row = "";
            insert_row = "Insert into MetadataTable (TableName, PrimaryKeyName, AliasName, TableType)\r\n                                Values  ('AppSecurityCodes', 'securityenum', 'vwsec', 'Dimension')";
            check_insert_row_exist("MetaDataTable", "TableName", "AppSecurityCodes", insert_row, null);
        }

        public static void migrate_data()
        {
            try
            {
                string sql = "";
            }
            catch (Exception ex)
            {
                // The exception is reported with a method-specific prefix and then rethrown, so
                // callers still see the failure.
                ErrorHandler.AppHandleError(ex, "exception in SchemaInitDAL migrate_data: ", "");
                throw ex;
            }
           
        }
    }
}
