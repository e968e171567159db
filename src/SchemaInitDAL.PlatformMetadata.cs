/*
 * Seeds reporting metadata for the Platform category in three steps. The T-SQL body of a stored
 * procedure is kept as a C# string, sent to the server to create or replace that procedure, and
 * the procedure is then called by name. The two calls share only that name and must run in that
 * order. Inside the procedure, palette rows and field-mapping rows are paired by FieldKey. The
 * field-mapping rows are inserted with -1 in their fk_ columns, and later joins on table,
 * drill-through type and fact-group names fill those columns in.
 */
using System;
using ValtaTo.Utilities;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.Design;
using System.Data.Common;
using System.Security.Cryptography;

namespace ValtaTo.DataLayer
{
    /// <summary>
    /// This class seeds the built-in 'Platform' reporting metadata. It covers palette entries,
    /// field-to-column mappings and table relations for the audit, user, report, token and log
    /// tables. It does this through a stored procedure that it defines and runs at startup. The
    /// seeding depends on other rows already being present in MetaDataTable, MetaDataDrillThruType
    /// and MetaDataFactGroup. The procedure only looks those rows up by name and never creates
    /// them. If one of them is missing, the matching fk_ columns simply stay unresolved and no
    /// error is raised.
    /// </summary>
    public partial class SchemaInitDAL : BaseDAL
    {
        /// <summary>
        /// Creates the required procedure on every bootstraping on the server and then runs it
        /// </summary>
        public static void InitPlatformMetadata()
        {
            // Both the definition and the run sit inside one try block. A failure in either step
            // is caught below, so this method never throws to its caller. The caller therefore
            // cannot tell from the return whether the seeding succeeded.
            try
            {
                // The empty starting value is never used, because the next statement replaces it
                // with the full procedure text before Execute receives it.
                var sp_PlatformMetadata = "";

                // The verbatim string keeps the SQL's line breaks, and the -- comment line inside
                // it needs them to end before the next IF. Each insert is skipped when its
                // FieldKey already exists, though the later updates still rewrite CategoryName and
                // FactGroupName. Each FieldKey here appears in a palette insert, a MetadataField
                // insert and both IN lists. For example, FieldKey 12 is stored with DrillThruType
                // 'Audit' and fk_DrillThruTypeId -1. ISNULL(-1,-1) <= 0 holds, so the later join
                // sets the key to the matching MetaDataDrillThruType._key, and with no matching
                // row it stays -1.
                sp_PlatformMetadata = @"CREATE OR ALTER   PROCEDURE [dbo].[SP_PlatformMetadata]
            AS
            /**********************************************************************************************************************
	            Modification Hisotry
	            Ini Date		Notes
	            ---	----------	---------------------------------------------------------------------------------------------------
	            JD	05/02/2025	Initial version created.

	            This Procedure is auto-generated. Do not modify it directly.
	            All the modification of this procedure must go through platform otherwise your changes will get replaced on the next bootstrap.
            **********************************************************************************************************************/

            BEGIN


            /* MetaDataPaletteConfiguration */

            IF NOT EXISTS (SELECT * FROM MetaDataPaletteConfiguration WHERE FieldKey = 11) 
            BEGIN 
            insert into dbo.MetaDataPaletteConfiguration([FieldKey], [CategoryName], [FieldName], [FieldDesc], [DataType], [DisplayInPalette], [Filterable], [Measurable], [FunctionNameText], [CategoryDisplayOrder], [FieldDisplayOrder], [ShowInUserSettings], [ShowUserSettingsFilter], [AddNewVUDefault], [ScaleId], [RankOrganizer], [FunctionName], [Cardinality], [DisplayRows], [Available], [IsPii], [DeletedOn], [fk_CategoryId], [ShowInManagerUserSettings], [isClosureSetParent])
            values 
             (11, 'Platform', 'Audit Count', '', 'HLCount', 'N', 'N', 'Y', null, 999, 1, 'N', 'N', 'N', 0, 0, null, -1, 50, 1, 0, null, 37, 'N', 0)
            END

            IF NOT EXISTS (SELECT * FROM MetaDataPaletteConfiguration WHERE FieldKey = 12) 
            BEGIN 
            insert into dbo.MetaDataPaletteConfiguration([FieldKey], [CategoryName], [FieldName], [FieldDesc], [DataType], [DisplayInPalette], [Filterable], [Measurable], [FunctionNameText], [CategoryDisplayOrder], [FieldDisplayOrder], [ShowInUserSettings], [ShowUserSettingsFilter], [AddNewVUDefault], [ScaleId], [RankOrganizer], [FunctionName], [Cardinality], [DisplayRows], [Available], [IsPii], [DeletedOn], [fk_CategoryId], [ShowInManagerUserSettings], [isClosureSetParent])
            values 
            (12, 'Platform', 'Audit Type', '', 'HLSearchList', 'N', 'Y', 'N', null, 999, 4, 'N', 'N', 'N', 0, 0, null, 32, 50, 1, 0, null, 37, 'N', 0)
            END


            IF NOT EXISTS (SELECT * FROM MetaDataPaletteConfiguration WHERE FieldKey = 13) 
            BEGIN 
            insert into dbo.MetaDataPaletteConfiguration([FieldKey], [CategoryName], [FieldName], [FieldDesc], [DataType], [DisplayInPalette], [Filterable], [Measurable], [FunctionNameText], [CategoryDisplayOrder], [FieldDisplayOrder], [ShowInUserSettings], [ShowUserSettingsFilter], [AddNewVUDefault], [ScaleId], [RankOrganizer], [FunctionName], [Cardinality], [DisplayRows], [Available], [IsPii], [DeletedOn], [fk_CategoryId], [ShowInManagerUserSettings], [isClosureSetParent])
            values 
            (13, 'Platform', 'Audit Date', '', 'HLDate', 'N', 'Y', 'N', null, 999, 8, 'N', 'N', 'N', 0, 0, null, -1, 50, 1, 0, null, 37, 'N', 0)
            END


            IF NOT EXISTS (SELECT * FROM MetaDataPaletteConfiguration WHERE FieldKey = 14) 
            BEGIN 
            insert into dbo.MetaDataPaletteConfiguration([FieldKey], [CategoryName], [FieldName], [FieldDesc], [DataType], [DisplayInPalette], [Filterable], [Measurable], [FunctionNameText], [CategoryDisplayOrder], [FieldDisplayOrder], [ShowInUserSettings], [ShowUserSettingsFilter], [AddNewVUDefault], [ScaleId], [RankOrganizer], [FunctionName], [Cardinality], [DisplayRows], [Available], [IsPii], [DeletedOn], [fk_CategoryId], [ShowInManagerUserSettings], [isClosureSetParent])
            values 
            (14, 'Platform', 'Audit User', 'From the Audit table', 'HLSearchList', 'N', 'Y', 'N', null, 999, 8, 'Y', 'Y', 'N', 0, 0, null, 569, 50, 1, 0, null, 37, 'N', 1)
            END


            IF NOT EXISTS (SELECT * FROM MetaDataPaletteConfiguration WHERE FieldKey = 15) 
            BEGIN 
            insert into dbo.MetaDataPaletteConfiguration([FieldKey], [CategoryName], [FieldName], [FieldDesc], [DataType], [DisplayInPalette], [Filterable], [Measurable], [FunctionNameText], [CategoryDisplayOrder], [FieldDisplayOrder], [ShowInUserSettings], [ShowUserSettingsFilter], [AddNewVUDefault], [ScaleId], [RankOrganizer], [FunctionName], [Cardinality], [DisplayRows], [Available], [IsPii], [DeletedOn], [fk_CategoryId], [ShowInManagerUserSettings], [isClosureSetParent])
            values 
            (15, 'Platform', 'User Type', '', 'HLSearchList', 'N', 'Y', 'N', null, 999, 8, 'N', 'Y', 'N', 0, 0, null, 4, 50, 1, 0, null, 37, 'N', 0)
            END


            IF NOT EXISTS (SELECT * FROM MetaDataPaletteConfiguration WHERE FieldKey = 16) 
            BEGIN 
            insert into dbo.MetaDataPaletteConfiguration([FieldKey], [CategoryName], [FieldName], [FieldDesc], [DataType], [DisplayInPalette], [Filterable], [Measurable], [FunctionNameText], [CategoryDisplayOrder], [FieldDisplayOrder], [ShowInUserSettings], [ShowUserSettingsFilter], [AddNewVUDefault], [ScaleId], [RankOrganizer], [FunctionName], [Cardinality], [DisplayRows], [Available], [IsPii], [DeletedOn], [fk_CategoryId], [ShowInManagerUserSettings], [isClosureSetParent])
            values 
            (16, 'Platform', 'Role Id', '', 'HLSearchList', 'N', 'Y', 'N', null, 999, 8, 'N', 'Y', 'N', 0, 0, null, 24, 50, 1, 0, null, 37, 'N', 0)
            END


            IF NOT EXISTS (SELECT * FROM MetaDataPaletteConfiguration WHERE FieldKey = 17) 
            BEGIN 
            insert into dbo.MetaDataPaletteConfiguration([FieldKey], [CategoryName], [FieldName], [FieldDesc], [DataType], [DisplayInPalette], [Filterable], [Measurable], [FunctionNameText], [CategoryDisplayOrder], [FieldDisplayOrder], [ShowInUserSettings], [ShowUserSettingsFilter], [AddNewVUDefault], [ScaleId], [RankOrganizer], [FunctionName], [Cardinality], [DisplayRows], [Available], [IsPii], [DeletedOn], [fk_CategoryId], [ShowInManagerUserSettings], [isClosureSetParent])
            values 
            (17, 'Platform', 'LastSign-InOn', 'Last Sign-In On', 'HLDate', 'N', 'Y', 'N', null, 999, 8, 'N', 'Y', 'N', 0, 0, null, -1, 50, 1, 0, null, 37, 'N', 0)
            END

            IF NOT EXISTS (SELECT * FROM MetaDataPaletteConfiguration WHERE FieldKey = 18) 
            BEGIN 
            insert into dbo.MetaDataPaletteConfiguration([FieldKey], [CategoryName], [FieldName], [FieldDesc], [DataType], [DisplayInPalette], [Filterable], [Measurable], [FunctionNameText], [CategoryDisplayOrder], [FieldDisplayOrder], [ShowInUserSettings], [ShowUserSettingsFilter], [AddNewVUDefault], [ScaleId], [RankOrganizer], [FunctionName], [Cardinality], [DisplayRows], [Available], [IsPii], [DeletedOn], [fk_CategoryId], [ShowInManagerUserSettings], [isClosureSetParent])
            values 
            (18, 'Platform', 'Last-Sign-in-today', '', 'HLDuration', 'N', 'Y', 'Y', null, 999, 8, 'N', 'Y', 'N', 0, 0, null, -1, 50, 1, 0, null, 37, 'N', 0)
            END


            IF NOT EXISTS (SELECT * FROM MetaDataPaletteConfiguration WHERE FieldKey = 71) 
            BEGIN 
            insert into dbo.MetaDataPaletteConfiguration([FieldKey], [CategoryName], [FieldName], [FieldDesc], [DataType], [DisplayInPalette], [Filterable], [Measurable], [FunctionNameText], [CategoryDisplayOrder], [FieldDisplayOrder], [ShowInUserSettings], [ShowUserSettingsFilter], [AddNewVUDefault], [ScaleId], [RankOrganizer], [FunctionName], [Cardinality], [DisplayRows], [Available], [IsPii], [DeletedOn], [fk_CategoryId], [ShowInManagerUserSettings], [isClosureSetParent])
            values 
            (71, 'Platform', 'Additional Role', '', 'HLList', 'N', 'N', 'N', null, 999, 1, 'Y', 'Y', 'N', 0, 0, null, -1, 50, 1, 0, null, 37, 'N', 0)
            END


            IF NOT EXISTS (SELECT * FROM MetaDataPaletteConfiguration WHERE FieldKey = 73) 
            BEGIN 
            insert into dbo.MetaDataPaletteConfiguration([FieldKey], [CategoryName], [FieldName], [FieldDesc], [DataType], [DisplayInPalette], [Filterable], [Measurable], [FunctionNameText], [CategoryDisplayOrder], [FieldDisplayOrder], [ShowInUserSettings], [ShowUserSettingsFilter], [AddNewVUDefault], [ScaleId], [RankOrganizer], [FunctionName], [Cardinality], [DisplayRows], [Available], [IsPii], [DeletedOn], [fk_CategoryId], [ShowInManagerUserSettings], [isClosureSetParent])
            values 
            (73, 'Platform', 'Additional Security Codes', '', 'HLList', 'N', 'N', 'N', null, 999, 1, 'Y', 'Y', 'N', 0, 0, null, -1, 50, 1, 0, null, 37, 'N', 0)
            END


            IF NOT EXISTS (SELECT * FROM MetaDataPaletteConfiguration WHERE FieldKey = 74) 
            BEGIN 
            insert into dbo.MetaDataPaletteConfiguration([FieldKey], [CategoryName], [FieldName], [FieldDesc], [DataType], [DisplayInPalette], [Filterable], [Measurable], [FunctionNameText], [CategoryDisplayOrder], [FieldDisplayOrder], [ShowInUserSettings], [ShowUserSettingsFilter], [AddNewVUDefault], [ScaleId], [RankOrganizer], [FunctionName], [Cardinality], [DisplayRows], [Available], [IsPii], [DeletedOn], [fk_CategoryId], [ShowInManagerUserSettings], [isClosureSetParent])
            values 
            (74, 'Platform', 'Exclude Security Codes', '', 'HLList', 'N', 'N', 'N', null, 999, 1, 'Y', 'Y', 'N', 0, 0, null, -1, 50, 1, 0, null, 37, 'N', 0)
            END


            IF NOT EXISTS (SELECT * FROM MetaDataPaletteConfiguration WHERE FieldKey = 101) 
            BEGIN 
            insert into dbo.MetaDataPaletteConfiguration([FieldKey], [CategoryName], [FieldName], [FieldDesc], [DataType], [DisplayInPalette], [Filterable], [Measurable], [FunctionNameText], [CategoryDisplayOrder], [FieldDisplayOrder], [ShowInUserSettings], [ShowUserSettingsFilter], [AddNewVUDefault], [ScaleId], [RankOrganizer], [FunctionName], [Cardinality], [DisplayRows], [Available], [IsPii], [DeletedOn], [fk_CategoryId], [ShowInManagerUserSettings], [isClosureSetParent])
            values 
            (101, 'Platform', 'Report Views', 'Total Numbers of Report views', 'HLCount', 'N', 'N', 'Y', 'Count(distinct [AliasName].[ColumnName])', 999, 1, 'N', 'N', 'N', 0, 0, null, -1, 50, 1, 0, null, 37, 'N', 0)
            END

            IF NOT EXISTS (SELECT * FROM MetaDataPaletteConfiguration WHERE FieldKey = 102) 
            BEGIN 
            insert into dbo.MetaDataPaletteConfiguration([FieldKey], [CategoryName], [FieldName], [FieldDesc], [DataType], [DisplayInPalette], [Filterable], [Measurable], [FunctionNameText], [CategoryDisplayOrder], [FieldDisplayOrder], [ShowInUserSettings], [ShowUserSettingsFilter], [AddNewVUDefault], [ScaleId], [RankOrganizer], [FunctionName], [Cardinality], [DisplayRows], [Available], [IsPii], [DeletedOn], [fk_CategoryId], [ShowInManagerUserSettings], [isClosureSetParent])
            values 
            (102, 'Platform', 'Report Start times', 'Start time for reports', 'HLDate', 'N', 'Y', 'N', null, 999, 3, 'N', 'N', 'N', 0, 0, null, -1, 50, 1, 0, null, 37, 'N', 0)
            END

            IF NOT EXISTS (SELECT * FROM MetaDataPaletteConfiguration WHERE FieldKey = 103) 
            BEGIN 
            insert into dbo.MetaDataPaletteConfiguration([FieldKey], [CategoryName], [FieldName], [FieldDesc], [DataType], [DisplayInPalette], [Filterable], [Measurable], [FunctionNameText], [CategoryDisplayOrder], [FieldDisplayOrder], [ShowInUserSettings], [ShowUserSettingsFilter], [AddNewVUDefault], [ScaleId], [RankOrganizer], [FunctionName], [Cardinality], [DisplayRows], [Available], [IsPii], [DeletedOn], [fk_CategoryId], [ShowInManagerUserSettings], [isClosureSetParent])
            values 
            (103, 'Platform', 'Report Load times', 'Load times for reports', 'HLNumber', 'N', 'Y', 'Y', null, 999, 4, 'N', 'N', 'N', 0, 0, null, -1, 50, 1, 0, null, 37, 'N', 0)
            END

            IF NOT EXISTS (SELECT * FROM MetaDataPaletteConfiguration WHERE FieldKey = 104) 
            BEGIN 
            insert into dbo.MetaDataPaletteConfiguration([FieldKey], [CategoryName], [FieldName], [FieldDesc], [DataType], [DisplayInPalette], [Filterable], [Measurable], [FunctionNameText], [CategoryDisplayOrder], [FieldDisplayOrder], [ShowInUserSettings], [ShowUserSettingsFilter], [AddNewVUDefault], [ScaleId], [RankOrganizer], [FunctionName], [Cardinality], [DisplayRows], [Available], [IsPii], [DeletedOn], [fk_CategoryId], [ShowInManagerUserSettings], [isClosureSetParent])
            values 
            (104, 'Platform', 'Report Status', 'If the report succeeded or not', 'HLList', 'N', 'Y', 'N', null, 999, 5, 'N', 'N', 'N', 0, 0, null, -1, 50, 1, 0, null, 37, 'N', 0)
            END

            IF NOT EXISTS (SELECT * FROM MetaDataPaletteConfiguration WHERE FieldKey = 105) 
            BEGIN 
            insert into dbo.MetaDataPaletteConfiguration([FieldKey], [CategoryName], [FieldName], [FieldDesc], [DataType], [DisplayInPalette], [Filterable], [Measurable], [FunctionNameText], [CategoryDisplayOrder], [FieldDisplayOrder], [ShowInUserSettings], [ShowUserSettingsFilter], [AddNewVUDefault], [ScaleId], [RankOrganizer], [FunctionName], [Cardinality], [DisplayRows], [Available], [IsPii], [DeletedOn], [fk_CategoryId], [ShowInManagerUserSettings], [isClosureSetParent])
            values 
            (105, 'Platform', 'Report Id', 'Report ID', 'HLList', 'N', 'N', 'N', null, 999, 5, 'N', 'N', 'N', 0, 0, null, -1, 50, 0, 0, null, 37, 'N', 0)
            END

            IF NOT EXISTS (SELECT * FROM MetaDataPaletteConfiguration WHERE FieldKey = 106) 
            BEGIN 
            insert into dbo.MetaDataPaletteConfiguration([FieldKey], [CategoryName], [FieldName], [FieldDesc], [DataType], [DisplayInPalette], [Filterable], [Measurable], [FunctionNameText], [CategoryDisplayOrder], [FieldDisplayOrder], [ShowInUserSettings], [ShowUserSettingsFilter], [AddNewVUDefault], [ScaleId], [RankOrganizer], [FunctionName], [Cardinality], [DisplayRows], [Available], [IsPii], [DeletedOn], [fk_CategoryId], [ShowInManagerUserSettings], [isClosureSetParent])
            values 
            (106, 'Platform', 'Number of Distinct Report Users', 'Number of Distinct Report Users (VuPerf)', 'HLCount', 'N', 'N', 'Y', 'Count(distinct [AliasName].[ColumnName])', 999, 5, 'N', 'N', 'N', 0, 0, null, -1, 50, 0, 0, null, 37, 'N', 0)
            END

            IF NOT EXISTS (SELECT * FROM MetaDataPaletteConfiguration WHERE FieldKey = 107) 
            BEGIN 
            insert into dbo.MetaDataPaletteConfiguration([FieldKey], [CategoryName], [FieldName], [FieldDesc], [DataType], [DisplayInPalette], [Filterable], [Measurable], [FunctionNameText], [CategoryDisplayOrder], [FieldDisplayOrder], [ShowInUserSettings], [ShowUserSettingsFilter], [AddNewVUDefault], [ScaleId], [RankOrganizer], [FunctionName], [Cardinality], [DisplayRows], [Available], [IsPii], [DeletedOn], [fk_CategoryId], [ShowInManagerUserSettings], [isClosureSetParent])
            values 
            (107, 'Platform', 'Report Name', 'Visual Unit Name', 'HLSearchList', 'N', 'Y', 'N', null, 999, 5, 'N', 'N', 'N', 0, 0, null, 12823, 50, 1, 0, null, 37, 'N', 0)
            END

            IF NOT EXISTS (SELECT * FROM MetaDataPaletteConfiguration WHERE FieldKey = 108) 
            BEGIN 
            insert into dbo.MetaDataPaletteConfiguration([FieldKey], [CategoryName], [FieldName], [FieldDesc], [DataType], [DisplayInPalette], [Filterable], [Measurable], [FunctionNameText], [CategoryDisplayOrder], [FieldDisplayOrder], [ShowInUserSettings], [ShowUserSettingsFilter], [AddNewVUDefault], [ScaleId], [RankOrganizer], [FunctionName], [Cardinality], [DisplayRows], [Available], [IsPii], [DeletedOn], [fk_CategoryId], [ShowInManagerUserSettings], [isClosureSetParent])
            values 
            (108, 'Platform', 'Report Created Date', 'Report Created Date', 'HLDate', 'N', 'Y', 'N', null, 999, 5, 'N', 'N', 'N', 0, 0, null, 11690, 50, 1, 0, null, 37, 'N', 0)
            END

            IF NOT EXISTS (SELECT * FROM MetaDataPaletteConfiguration WHERE FieldKey = 109) 
            BEGIN 
            insert into dbo.MetaDataPaletteConfiguration([FieldKey], [CategoryName], [FieldName], [FieldDesc], [DataType], [DisplayInPalette], [Filterable], [Measurable], [FunctionNameText], [CategoryDisplayOrder], [FieldDisplayOrder], [ShowInUserSettings], [ShowUserSettingsFilter], [AddNewVUDefault], [ScaleId], [RankOrganizer], [FunctionName], [Cardinality], [DisplayRows], [Available], [IsPii], [DeletedOn], [fk_CategoryId], [ShowInManagerUserSettings], [isClosureSetParent])
            values 
            (109, 'Platform', 'Report Updated Date', 'Report Updated Date', 'HLDate', 'N', 'Y', 'N', null, 999, 5, 'N', 'N', 'N', 0, 0, null, 11690, 50, 1, 0, null, 37, 'N', 0)
            END

            IF NOT EXISTS (SELECT * FROM MetaDataPaletteConfiguration WHERE FieldKey = 111) 
            BEGIN 
            insert into dbo.MetaDataPaletteConfiguration([FieldKey], [CategoryName], [FieldName], [FieldDesc], [DataType], [DisplayInPalette], [Filterable], [Measurable], [FunctionNameText], [CategoryDisplayOrder], [FieldDisplayOrder], [ShowInUserSettings], [ShowUserSettingsFilter], [AddNewVUDefault], [ScaleId], [RankOrganizer], [FunctionName], [Cardinality], [DisplayRows], [Available], [IsPii], [DeletedOn], [fk_CategoryId], [ShowInManagerUserSettings], [isClosureSetParent])
            values 
            (111, 'Platform', 'Token Count', '', 'HLCount', 'N', 'N', 'Y', 'Count(distinct [AliasName].[ColumnName])', 999, 5, 'N', 'N', 'N', 0, 0, null, -1, 50, 1, 0, null, 37, 'N', 0)
            END

            IF NOT EXISTS (SELECT * FROM MetaDataPaletteConfiguration WHERE FieldKey = 114) 
            BEGIN 
            insert into dbo.MetaDataPaletteConfiguration([FieldKey], [CategoryName], [FieldName], [FieldDesc], [DataType], [DisplayInPalette], [Filterable], [Measurable], [FunctionNameText], [CategoryDisplayOrder], [FieldDisplayOrder], [ShowInUserSettings], [ShowUserSettingsFilter], [AddNewVUDefault], [ScaleId], [RankOrganizer], [FunctionName], [Cardinality], [DisplayRows], [Available], [IsPii], [DeletedOn], [fk_CategoryId], [ShowInManagerUserSettings], [isClosureSetParent])
            values 
            (114, 'Platform', 'Report Count', 'No. Of Reports', 'HLCount', 'N', 'N', 'Y', null, 999, 5, 'N', 'N', 'N', 0, 0, null, 11690, 50, 1, 0, null, 37, 'N', 0)
            END


            IF NOT EXISTS (SELECT * FROM MetaDataPaletteConfiguration WHERE FieldKey = 116) 
            BEGIN 
            insert into dbo.MetaDataPaletteConfiguration([FieldKey], [CategoryName], [FieldName], [FieldDesc], [DataType], [DisplayInPalette], [Filterable], [Measurable], [FunctionNameText], [CategoryDisplayOrder], [FieldDisplayOrder], [ShowInUserSettings], [ShowUserSettingsFilter], [AddNewVUDefault], [ScaleId], [RankOrganizer], [FunctionName], [Cardinality], [DisplayRows], [Available], [IsPii], [DeletedOn], [fk_CategoryId], [ShowInManagerUserSettings], [isClosureSetParent])
            values 
            (116, 'Platform', 'Report Auto Refresh Interval', 'Auto Refresh Interval', 'HLNumber', 'Y', 'Y', 'N', null, 999, 4, 'N', 'N', 'N', 0, 0, null, -1, 50, 1, 0, null, 37, 'N', 0)
            END

            IF NOT EXISTS (SELECT * FROM MetaDataPaletteConfiguration WHERE FieldKey = 117) 
            BEGIN 
            insert into dbo.MetaDataPaletteConfiguration([FieldKey], [CategoryName], [FieldName], [FieldDesc], [DataType], [DisplayInPalette], [Filterable], [Measurable], [FunctionNameText], [CategoryDisplayOrder], [FieldDisplayOrder], [ShowInUserSettings], [ShowUserSettingsFilter], [AddNewVUDefault], [ScaleId], [RankOrganizer], [FunctionName], [Cardinality], [DisplayRows], [Available], [IsPii], [DeletedOn], [fk_CategoryId], [ShowInManagerUserSettings], [isClosureSetParent])
            values 
            (117, 'Platform', 'Platform Log Count', 'Platform Logs', 'HLCount', 'N', 'N', 'Y', null, 999, 4, 'N', 'N', 'N', 0, 0, null, -1, 50, 1, 0, null, 37, 'N', 0)
            END

            IF NOT EXISTS (SELECT * FROM MetaDataPaletteConfiguration WHERE FieldKey = 118) 
            BEGIN 
            insert into dbo.MetaDataPaletteConfiguration([FieldKey], [CategoryName], [FieldName], [FieldDesc], [DataType], [DisplayInPalette], [Filterable], [Measurable], [FunctionNameText], [CategoryDisplayOrder], [FieldDisplayOrder], [ShowInUserSettings], [ShowUserSettingsFilter], [AddNewVUDefault], [ScaleId], [RankOrganizer], [FunctionName], [Cardinality], [DisplayRows], [Available], [IsPii], [DeletedOn], [fk_CategoryId], [ShowInManagerUserSettings], [isClosureSetParent])
            values 
            (118, 'Platform', 'Log DateTime', 'Platform log time', 'HLDate', 'N', 'Y', 'N', null, 999, 8, 'N', 'N', 'N', 0, 0, null, -1, 50, 1, 0, null, 37, 'N', 0)
            END

            IF NOT EXISTS (SELECT * FROM MetaDataPaletteConfiguration WHERE FieldKey = 119) 
            BEGIN 
            insert into dbo.MetaDataPaletteConfiguration([FieldKey], [CategoryName], [FieldName], [FieldDesc], [DataType], [DisplayInPalette], [Filterable], [Measurable], [FunctionNameText], [CategoryDisplayOrder], [FieldDisplayOrder], [ShowInUserSettings], [ShowUserSettingsFilter], [AddNewVUDefault], [ScaleId], [RankOrganizer], [FunctionName], [Cardinality], [DisplayRows], [Available], [IsPii], [DeletedOn], [fk_CategoryId], [ShowInManagerUserSettings], [isClosureSetParent])
            values 
            (119, 'Platform', 'Log Type', 'Platform log Type (Error,Info)', 'HLList', 'N', 'Y', 'N', null, 999, 8, 'N', 'N', 'N', 0, 0, null, -1, 50, 1, 0, null, 37, 'N', 0)
            END

            IF NOT EXISTS (SELECT * FROM MetaDataPaletteConfiguration WHERE FieldKey = 120) 
            BEGIN 
            insert into dbo.MetaDataPaletteConfiguration([FieldKey], [CategoryName], [FieldName], [FieldDesc], [DataType], [DisplayInPalette], [Filterable], [Measurable], [FunctionNameText], [CategoryDisplayOrder], [FieldDisplayOrder], [ShowInUserSettings], [ShowUserSettingsFilter], [AddNewVUDefault], [ScaleId], [RankOrganizer], [FunctionName], [Cardinality], [DisplayRows], [Available], [IsPii], [DeletedOn], [fk_CategoryId], [ShowInManagerUserSettings], [isClosureSetParent])
            values 
            (120, 'Platform', 'Platform Method', 'Platform Method', 'HLList', 'N', 'Y', 'N', null, 999, 8, 'N', 'N', 'N', 0, 0, null, -1, 50, 1, 0, null, 37, 'N', 0)
            END


            IF NOT EXISTS (SELECT * FROM MetaDataPaletteConfiguration WHERE FieldKey = 49998) 
            BEGIN 
            insert into dbo.MetaDataPaletteConfiguration([FieldKey], [CategoryName], [FieldName], [FieldDesc], [DataType], [DisplayInPalette], [Filterable], [Measurable], [FunctionNameText], [CategoryDisplayOrder], [FieldDisplayOrder], [ShowInUserSettings], [ShowUserSettingsFilter], [AddNewVUDefault], [ScaleId], [RankOrganizer], [FunctionName], [Cardinality], [DisplayRows], [Available], [IsPii], [DeletedOn], [fk_CategoryId], [ShowInManagerUserSettings], [isClosureSetParent])
            values 
            (49998, 'Platform', 'Last Report Editor', 'Last report editor', 'HLSearchList', 'N', 'Y', 'N', null, 999, 5, 'N', 'Y', 'N', 0, 0, null, 11690, 50, 1, 0, null, 37, 'N', 0)
            END

            IF NOT EXISTS (SELECT * FROM MetaDataPaletteConfiguration WHERE FieldKey = 49999) 
            BEGIN 
            insert into dbo.MetaDataPaletteConfiguration([FieldKey], [CategoryName], [FieldName], [FieldDesc], [DataType], [DisplayInPalette], [Filterable], [Measurable], [FunctionNameText], [CategoryDisplayOrder], [FieldDisplayOrder], [ShowInUserSettings], [ShowUserSettingsFilter], [AddNewVUDefault], [ScaleId], [RankOrganizer], [FunctionName], [Cardinality], [DisplayRows], [Available], [IsPii], [DeletedOn], [fk_CategoryId], [ShowInManagerUserSettings], [isClosureSetParent])
            values 
            (49999, 'Platform', 'Report Creator', 'Who Created this report', 'HLSearchList', 'N', 'Y', 'N', null, 999, 5, 'N', 'Y', 'N', 0, 0, null, 11690, 50, 1, 0, null, 37, 'N', 0)
            END

            IF NOT EXISTS (SELECT * FROM MetaDataPaletteConfiguration WHERE FieldKey = 50000) 
            BEGIN 
            insert into dbo.MetaDataPaletteConfiguration([FieldKey], [CategoryName], [FieldName], [FieldDesc], [DataType], [DisplayInPalette], [Filterable], [Measurable], [FunctionNameText], [CategoryDisplayOrder], [FieldDisplayOrder], [ShowInUserSettings], [ShowUserSettingsFilter], [AddNewVUDefault], [ScaleId], [RankOrganizer], [FunctionName], [Cardinality], [DisplayRows], [Available], [IsPii], [DeletedOn], [fk_CategoryId], [ShowInManagerUserSettings], [isClosureSetParent])
            values 
            (50000, 'Platform', 'Metadata Count', 'Number of Metadatas', 'HLCount', 'N', 'N', 'Y', null, 999, 1, 'N', 'N', 'N', 0, 0, null, -1, 50, 1, 0, null, 37, 'N', 0)
            END

            IF NOT EXISTS (SELECT * FROM MetaDataPaletteConfiguration WHERE FieldKey = 50001) 
            BEGIN 
            insert into dbo.MetaDataPaletteConfiguration([FieldKey], [CategoryName], [FieldName], [FieldDesc], [DataType], [DisplayInPalette], [Filterable], [Measurable], [FunctionNameText], [CategoryDisplayOrder], [FieldDisplayOrder], [ShowInUserSettings], [ShowUserSettingsFilter], [AddNewVUDefault], [ScaleId], [RankOrganizer], [FunctionName], [Cardinality], [DisplayRows], [Available], [IsPii], [DeletedOn], [fk_CategoryId], [ShowInManagerUserSettings], [isClosureSetParent])
            values 
            (50001, 'Platform', 'Metadata Name', 'Metadata Name', 'HLSearchList', 'N', 'Y', 'N', null, 999, 1, 'N', 'N', 'N', 0, 0, null, -1, 50, 1, 0, null, 37, 'N', 0)
            END

            IF NOT EXISTS (SELECT * FROM MetaDataPaletteConfiguration WHERE FieldKey = 50003) 
            BEGIN 
            insert into dbo.MetaDataPaletteConfiguration([FieldKey], [CategoryName], [FieldName], [FieldDesc], [DataType], [DisplayInPalette], [Filterable], [Measurable], [FunctionNameText], [CategoryDisplayOrder], [FieldDisplayOrder], [ShowInUserSettings], [ShowUserSettingsFilter], [AddNewVUDefault], [ScaleId], [RankOrganizer], [FunctionName], [Cardinality], [DisplayRows], [Available], [IsPii], [DeletedOn], [fk_CategoryId], [ShowInManagerUserSettings], [isClosureSetParent])
            values 
            (50003, 'Platform', 'Allowed Admin tools', '', 'HLList', 'N', 'N', 'N', null, 999, 1, 'Y', 'Y', 'N', 0, 0, null, -1, 50, 1, 0, null, 37, 'N', 0)
            END


            IF NOT EXISTS (SELECT * FROM MetaDataPaletteConfiguration WHERE FieldKey = 50006) 
            BEGIN 
            insert into dbo.MetaDataPaletteConfiguration([FieldKey], [CategoryName], [FieldName], [FieldDesc], [DataType], [DisplayInPalette], [Filterable], [Measurable], [FunctionNameText], [CategoryDisplayOrder], [FieldDisplayOrder], [ShowInUserSettings], [ShowUserSettingsFilter], [AddNewVUDefault], [ScaleId], [RankOrganizer], [FunctionName], [Cardinality], [DisplayRows], [Available], [IsPii], [DeletedOn], [fk_CategoryId], [ShowInManagerUserSettings], [isClosureSetParent])
            values 
            (50006, 'Platform', 'User Created', 'When was the user account registered/created', 'HLDate', 'N', 'Y', 'N', null, 999, 1, 'N', 'Y', 'N', 0, 0, null, -1, 50, 1, 0, null, 37, 'N', 0)
            END
            IF NOT EXISTS (SELECT * FROM MetaDataPaletteConfiguration WHERE FieldKey = 50007) 
            BEGIN 
            insert into dbo.MetaDataPaletteConfiguration([FieldKey], [CategoryName], [FieldName], [FieldDesc], [DataType], [DisplayInPalette], [Filterable], [Measurable], [FunctionNameText], [CategoryDisplayOrder], [FieldDisplayOrder], [ShowInUserSettings], [ShowUserSettingsFilter], [AddNewVUDefault], [ScaleId], [RankOrganizer], [FunctionName], [Cardinality], [DisplayRows], [Available], [IsPii], [DeletedOn], [fk_CategoryId], [ShowInManagerUserSettings], [isClosureSetParent])
            values 
            (50007, 'Platform', 'Role Name', '', 'HLSearchList', 'N', 'Y', 'N', null, 999, 1, 'N', 'N', 'N', 0, 0, null, 31, 50, 1, 0, null, 37, 'N', 0)
            END
            IF NOT EXISTS (SELECT * FROM MetaDataPaletteConfiguration WHERE FieldKey = 50016) 
            BEGIN 
            insert into dbo.MetaDataPaletteConfiguration([FieldKey], [CategoryName], [FieldName], [FieldDesc], [DataType], [DisplayInPalette], [Filterable], [Measurable], [FunctionNameText], [CategoryDisplayOrder], [FieldDisplayOrder], [ShowInUserSettings], [ShowUserSettingsFilter], [AddNewVUDefault], [ScaleId], [RankOrganizer], [FunctionName], [Cardinality], [DisplayRows], [Available], [IsPii], [DeletedOn], [fk_CategoryId], [ShowInManagerUserSettings], [isClosureSetParent])
            values 
            (50016, 'Platform', 'User Status', 'Approved,Registered', 'HLList', 'N', 'Y', 'N', null, 999, 1, 'N', 'Y', 'N', 0, 0, null, -1, 50, 1, 0, null, 38, 'N', 0)
            END
            IF NOT EXISTS (SELECT * FROM MetaDataPaletteConfiguration WHERE FieldKey = 50050) 
            BEGIN 
            insert into dbo.MetaDataPaletteConfiguration([FieldKey], [CategoryName], [FieldName], [FieldDesc], [DataType], [DisplayInPalette], [Filterable], [Measurable], [FunctionNameText], [CategoryDisplayOrder], [FieldDisplayOrder], [ShowInUserSettings], [ShowUserSettingsFilter], [AddNewVUDefault], [ScaleId], [RankOrganizer], [FunctionName], [Cardinality], [DisplayRows], [Available], [IsPii], [DeletedOn], [fk_CategoryId], [ShowInManagerUserSettings], [isClosureSetParent])
            values 
            (50050, 'Platform', 'User location', 'user location', 'HLList', 'N', 'Y', 'N', null, 999, 1, 'N', 'Y', 'N', 0, 0, null, -1, 50, 1, 0, null, 37, 'N', 0)
            END
            IF NOT EXISTS (SELECT * FROM MetaDataPaletteConfiguration WHERE FieldKey = 50051) 
            BEGIN 
            insert into dbo.MetaDataPaletteConfiguration([FieldKey], [CategoryName], [FieldName], [FieldDesc], [DataType], [DisplayInPalette], [Filterable], [Measurable], [FunctionNameText], [CategoryDisplayOrder], [FieldDisplayOrder], [ShowInUserSettings], [ShowUserSettingsFilter], [AddNewVUDefault], [ScaleId], [RankOrganizer], [FunctionName], [Cardinality], [DisplayRows], [Available], [IsPii], [DeletedOn], [fk_CategoryId], [ShowInManagerUserSettings], [isClosureSetParent])
            values 
            (50051, 'Platform', 'User Names', 'User name', 'HLSearchList', 'N', 'Y', 'N', null, 999, 1, 'N', 'Y', 'N', 0, 0, null, 569, 50, 1, 0, null, 37, 'N', 0)
            END
            IF NOT EXISTS (SELECT * FROM MetaDataPaletteConfiguration WHERE FieldKey = 50052) 
            BEGIN 
            insert into dbo.MetaDataPaletteConfiguration([FieldKey], [CategoryName], [FieldName], [FieldDesc], [DataType], [DisplayInPalette], [Filterable], [Measurable], [FunctionNameText], [CategoryDisplayOrder], [FieldDisplayOrder], [ShowInUserSettings], [ShowUserSettingsFilter], [AddNewVUDefault], [ScaleId], [RankOrganizer], [FunctionName], [Cardinality], [DisplayRows], [Available], [IsPii], [DeletedOn], [fk_CategoryId], [ShowInManagerUserSettings], [isClosureSetParent])
            values 
            (50052, 'Platform', 'User Count', 'Number of Users satisfying criteria expressed', 'HLCount', 'N', 'N', 'Y', null, 999, 1, 'N', 'Y', 'N', 0, 0, null, -1, 50, 1, 0, null, 37, 'N', 0)
            END
            IF NOT EXISTS (SELECT * FROM MetaDataPaletteConfiguration WHERE FieldKey = 50053) 
            BEGIN 
            insert into dbo.MetaDataPaletteConfiguration([FieldKey], [CategoryName], [FieldName], [FieldDesc], [DataType], [DisplayInPalette], [Filterable], [Measurable], [FunctionNameText], [CategoryDisplayOrder], [FieldDisplayOrder], [ShowInUserSettings], [ShowUserSettingsFilter], [AddNewVUDefault], [ScaleId], [RankOrganizer], [FunctionName], [Cardinality], [DisplayRows], [Available], [IsPii], [DeletedOn], [fk_CategoryId], [ShowInManagerUserSettings], [isClosureSetParent])
            values 
            (50053, 'Platform', 'Report Name', 'Visual Unit report name', 'HLSearchList', 'N', 'Y', 'N', null, 999, 1, 'N', 'N', 'N', 0, 0, null, 12823, 50, 0, 0, null, 37, 'N', 0)
            END

            /**** MetadataField ****/
            --Insert records into DBO.METADATAFIELD

            IF NOT EXISTS (SELECT * FROM MetadataField WHERE FieldKey = 11) 
            BEGIN 
            insert into dbo.MetadataField([FieldKey], [ColumnName], [TableName], [AliasName], [SqlFilter], [FactTableName], [FactTableJoinKey], [FactGroupName], [DrillThruDefault], [DrillThruType], [DimensionTableJoinKey], [Get_filterfromFact], [Fact_Filter], [IsFactColNonNullable], [DeletedOn], [fk_DrillThruTypeId], [fk_FactGroupId], [fk_FactTable], [fk_TableName])
            values 
            (11, 'Id', 'Audit', null, null, 'Audit', 'Id', 'Platform', 'N', 'Audit', null, null, null, 0, null, -1, -1, -1, -1)

            END

            IF NOT EXISTS (SELECT * FROM MetadataField WHERE FieldKey = 12) 
            BEGIN 
            insert into dbo.MetadataField([FieldKey], [ColumnName], [TableName], [AliasName], [SqlFilter], [FactTableName], [FactTableJoinKey], [FactGroupName], [DrillThruDefault], [DrillThruType], [DimensionTableJoinKey], [Get_filterfromFact], [Fact_Filter], [IsFactColNonNullable], [DeletedOn], [fk_DrillThruTypeId], [fk_FactGroupId], [fk_FactTable], [fk_TableName])
            values 
            (12, 'AuditType', 'Audit', null, null, 'Audit', 'AuditType', 'Platform', 'N', 'Audit', 'AuditType', null, null, 0, null, -1, -1, -1, -1)
            END


            IF NOT EXISTS (SELECT * FROM MetadataField WHERE FieldKey = 13) 
            BEGIN 
            insert into dbo.MetadataField([FieldKey], [ColumnName], [TableName], [AliasName], [SqlFilter], [FactTableName], [FactTableJoinKey], [FactGroupName], [DrillThruDefault], [DrillThruType], [DimensionTableJoinKey], [Get_filterfromFact], [Fact_Filter], [IsFactColNonNullable], [DeletedOn], [fk_DrillThruTypeId], [fk_FactGroupId], [fk_FactTable], [fk_TableName])
            values 
            (13, 'AuditedOn', 'Audit', null, null, 'Audit', 'Id', 'Platform', 'N', 'Audit', 'Id', null, null, 0, null, -1, -1, -1, -1)
            END


            IF NOT EXISTS (SELECT * FROM MetadataField WHERE FieldKey = 14) 
            BEGIN 
            insert into dbo.MetadataField([FieldKey], [ColumnName], [TableName], [AliasName], [SqlFilter], [FactTableName], [FactTableJoinKey], [FactGroupName], [DrillThruDefault], [DrillThruType], [DimensionTableJoinKey], [Get_filterfromFact], [Fact_Filter], [IsFactColNonNullable], [DeletedOn], [fk_DrillThruTypeId], [fk_FactGroupId], [fk_FactTable], [fk_TableName])
            values 
            (14, 'DisplayName', 'Users', null, null, null, null, 'Platform', 'N', 'Users', null, null, null, 0, null, -1, -1, -1, -1)
            END


            IF NOT EXISTS (SELECT * FROM MetadataField WHERE FieldKey = 15) 
            BEGIN 
            insert into dbo.MetadataField([FieldKey], [ColumnName], [TableName], [AliasName], [SqlFilter], [FactTableName], [FactTableJoinKey], [FactGroupName], [DrillThruDefault], [DrillThruType], [DimensionTableJoinKey], [Get_filterfromFact], [Fact_Filter], [IsFactColNonNullable], [DeletedOn], [fk_DrillThruTypeId], [fk_FactGroupId], [fk_FactTable], [fk_TableName])
            values 
            (15, 'UserTypeId', 'Users', null, null, null, null, 'Platform', 'N', 'Users', null, null, null, 0, null, -1, -1, -1, -1)
            END


            IF NOT EXISTS (SELECT * FROM MetadataField WHERE FieldKey = 16) 
            BEGIN 
            insert into dbo.MetadataField([FieldKey], [ColumnName], [TableName], [AliasName], [SqlFilter], [FactTableName], [FactTableJoinKey], [FactGroupName], [DrillThruDefault], [DrillThruType], [DimensionTableJoinKey], [Get_filterfromFact], [Fact_Filter], [IsFactColNonNullable], [DeletedOn], [fk_DrillThruTypeId], [fk_FactGroupId], [fk_FactTable], [fk_TableName])
            values 
            (16, 'RoleId', 'Users', null, null, 'Audit', 'UserId', 'Platform', 'N', 'Audit', 'Id', null, null, 0, null, -1, -1, -1, -1)
            END


            IF NOT EXISTS (SELECT * FROM MetadataField WHERE FieldKey = 17) 
            BEGIN 
            insert into dbo.MetadataField([FieldKey], [ColumnName], [TableName], [AliasName], [SqlFilter], [FactTableName], [FactTableJoinKey], [FactGroupName], [DrillThruDefault], [DrillThruType], [DimensionTableJoinKey], [Get_filterfromFact], [Fact_Filter], [IsFactColNonNullable], [DeletedOn], [fk_DrillThruTypeId], [fk_FactGroupId], [fk_FactTable], [fk_TableName])
            values 
            (17, 'LastSignInOn', 'Users', null, null, null, null, 'Platform', 'N', 'Users', null, null, null, 0, null, -1, -1, -1, -1)
            END

            IF NOT EXISTS (SELECT * FROM MetadataField WHERE FieldKey = 18) 
            BEGIN 
            insert into dbo.MetadataField([FieldKey], [ColumnName], [TableName], [AliasName], [SqlFilter], [FactTableName], [FactTableJoinKey], [FactGroupName], [DrillThruDefault], [DrillThruType], [DimensionTableJoinKey], [Get_filterfromFact], [Fact_Filter], [IsFactColNonNullable], [DeletedOn], [fk_DrillThruTypeId], [fk_FactGroupId], [fk_FactTable], [fk_TableName])
            values 
            (18, 'dur_lastsignin_to_today', 'Users', null, null, null, null, 'Platform', 'N', 'Users', null, null, null, 0, null, -1, -1, -1, -1)
            END


            IF NOT EXISTS (SELECT * FROM MetadataField WHERE FieldKey = 71) 
            BEGIN 
            insert into dbo.MetadataField([FieldKey], [ColumnName], [TableName], [AliasName], [SqlFilter], [FactTableName], [FactTableJoinKey], [FactGroupName], [DrillThruDefault], [DrillThruType], [DimensionTableJoinKey], [Get_filterfromFact], [Fact_Filter], [IsFactColNonNullable], [DeletedOn], [fk_DrillThruTypeId], [fk_FactGroupId], [fk_FactTable], [fk_TableName])
            values 
            (71, 'Name', 'Roles', null, null, 'Roles', 'RoleId', 'Platform', 'N', 'Users', null, null, null, 0, null, -1, -1, -1, -1)
            END


            IF NOT EXISTS (SELECT * FROM MetadataField WHERE FieldKey = 73) 
            BEGIN 
            insert into dbo.MetadataField([FieldKey], [ColumnName], [TableName], [AliasName], [SqlFilter], [FactTableName], [FactTableJoinKey], [FactGroupName], [DrillThruDefault], [DrillThruType], [DimensionTableJoinKey], [Get_filterfromFact], [Fact_Filter], [IsFactColNonNullable], [DeletedOn], [fk_DrillThruTypeId], [fk_FactGroupId], [fk_FactTable], [fk_TableName])
            values 
            (73, 'securitycode', 'AppSecurityCodes', null, null, null, null, 'Platform', 'N', 'User', null, null, null, 0, null, -1, -1, -1, -1)
            END


            IF NOT EXISTS (SELECT * FROM MetadataField WHERE FieldKey = 74) 
            BEGIN 
            insert into dbo.MetadataField([FieldKey], [ColumnName], [TableName], [AliasName], [SqlFilter], [FactTableName], [FactTableJoinKey], [FactGroupName], [DrillThruDefault], [DrillThruType], [DimensionTableJoinKey], [Get_filterfromFact], [Fact_Filter], [IsFactColNonNullable], [DeletedOn], [fk_DrillThruTypeId], [fk_FactGroupId], [fk_FactTable], [fk_TableName])
            values 
            (74, 'securitycode', 'AppSecurityCodes', null, null, null, null, 'Platform', 'N', 'User', null, null, null, 0, null, -1, -1, -1, -1)
            END


            IF NOT EXISTS (SELECT * FROM MetadataField WHERE FieldKey = 101) 
            BEGIN 
            insert into dbo.MetadataField([FieldKey], [ColumnName], [TableName], [AliasName], [SqlFilter], [FactTableName], [FactTableJoinKey], [FactGroupName], [DrillThruDefault], [DrillThruType], [DimensionTableJoinKey], [Get_filterfromFact], [Fact_Filter], [IsFactColNonNullable], [DeletedOn], [fk_DrillThruTypeId], [fk_FactGroupId], [fk_FactTable], [fk_TableName])
            values 
            (101, '_key', 'vu_perf', null, null, null, null, 'Platform', 'N', 'Report', null, null, null, 0, null, -1, -1, -1, -1)
            END

            IF NOT EXISTS (SELECT * FROM MetadataField WHERE FieldKey = 102) 
            BEGIN 
            insert into dbo.MetadataField([FieldKey], [ColumnName], [TableName], [AliasName], [SqlFilter], [FactTableName], [FactTableJoinKey], [FactGroupName], [DrillThruDefault], [DrillThruType], [DimensionTableJoinKey], [Get_filterfromFact], [Fact_Filter], [IsFactColNonNullable], [DeletedOn], [fk_DrillThruTypeId], [fk_FactGroupId], [fk_FactTable], [fk_TableName])
            values 
            (102, 'ts_start', 'vu_perf', null, null, 'vu_perf', '_key', 'Platform', 'N', 'Report', null, null, null, 0, null, -1, -1, -1, -1)
            END

            IF NOT EXISTS (SELECT * FROM MetadataField WHERE FieldKey = 103) 
            BEGIN 
            insert into dbo.MetadataField([FieldKey], [ColumnName], [TableName], [AliasName], [SqlFilter], [FactTableName], [FactTableJoinKey], [FactGroupName], [DrillThruDefault], [DrillThruType], [DimensionTableJoinKey], [Get_filterfromFact], [Fact_Filter], [IsFactColNonNullable], [DeletedOn], [fk_DrillThruTypeId], [fk_FactGroupId], [fk_FactTable], [fk_TableName])
            values 
            (103, 'dur_runtime', 'vu_perf', null, null, 'vu_perf', '_key', 'Platform', 'N', 'Report', '_key', null, null, 0, null, -1, -1, -1, -1)
            END

            IF NOT EXISTS (SELECT * FROM MetadataField WHERE FieldKey = 104) 
            BEGIN 
            insert into dbo.MetadataField([FieldKey], [ColumnName], [TableName], [AliasName], [SqlFilter], [FactTableName], [FactTableJoinKey], [FactGroupName], [DrillThruDefault], [DrillThruType], [DimensionTableJoinKey], [Get_filterfromFact], [Fact_Filter], [IsFactColNonNullable], [DeletedOn], [fk_DrillThruTypeId], [fk_FactGroupId], [fk_FactTable], [fk_TableName])
            values 
            (104, 'FriendlyName', 'z_dim_query_status', 'zdqs', null, 'vu_perf', 'fk_status', 'Platform', 'N', null, '_key', null, null, 1, null, -1, -1, -1, -1)
            END

            IF NOT EXISTS (SELECT * FROM MetadataField WHERE FieldKey = 105) 
            BEGIN 
            insert into dbo.MetadataField([FieldKey], [ColumnName], [TableName], [AliasName], [SqlFilter], [FactTableName], [FactTableJoinKey], [FactGroupName], [DrillThruDefault], [DrillThruType], [DimensionTableJoinKey], [Get_filterfromFact], [Fact_Filter], [IsFactColNonNullable], [DeletedOn], [fk_DrillThruTypeId], [fk_FactGroupId], [fk_FactTable], [fk_TableName])
            values 
            (105, 'fk_vuId', 'vu_perf', null, null, 'vu_perf', '_Key', 'Platform', 'N', 'Report', '_key', null, null, 0, null, -1, -1, -1, -1)
            END

            IF NOT EXISTS (SELECT * FROM MetadataField WHERE FieldKey = 106) 
            BEGIN 
            insert into dbo.MetadataField([FieldKey], [ColumnName], [TableName], [AliasName], [SqlFilter], [FactTableName], [FactTableJoinKey], [FactGroupName], [DrillThruDefault], [DrillThruType], [DimensionTableJoinKey], [Get_filterfromFact], [Fact_Filter], [IsFactColNonNullable], [DeletedOn], [fk_DrillThruTypeId], [fk_FactGroupId], [fk_FactTable], [fk_TableName])
            values 
            (106, 'fk_userId', 'vu_perf', null, null, 'vu_perf', '_Key', 'Platform', 'N', null, null, null, null, 0, null, -1, -1, -1, -1)
            END

            IF NOT EXISTS (SELECT * FROM MetadataField WHERE FieldKey = 107) 
            BEGIN 
            insert into dbo.MetadataField([FieldKey], [ColumnName], [TableName], [AliasName], [SqlFilter], [FactTableName], [FactTableJoinKey], [FactGroupName], [DrillThruDefault], [DrillThruType], [DimensionTableJoinKey], [Get_filterfromFact], [Fact_Filter], [IsFactColNonNullable], [DeletedOn], [fk_DrillThruTypeId], [fk_FactGroupId], [fk_FactTable], [fk_TableName])
            values 
            (107, 'Name', 'VisualUnit', null, null, null, null, 'Platform', 'N', 'Report', null, null, null, 0, null,-1, -1, -1, -1)
            END

            IF NOT EXISTS (SELECT * FROM MetadataField WHERE FieldKey = 108) 
            BEGIN 
            insert into dbo.MetadataField([FieldKey], [ColumnName], [TableName], [AliasName], [SqlFilter], [FactTableName], [FactTableJoinKey], [FactGroupName], [DrillThruDefault], [DrillThruType], [DimensionTableJoinKey], [Get_filterfromFact], [Fact_Filter], [IsFactColNonNullable], [DeletedOn], [fk_DrillThruTypeId], [fk_FactGroupId], [fk_FactTable], [fk_TableName])
            values 
            (108, 'CreatedOn', 'VisualUnit', null, null, null, null, 'Platform', 'N', 'Report', null, null, null, 0, null, -1, -1, -1, -1)
            END

            IF NOT EXISTS (SELECT * FROM MetadataField WHERE FieldKey = 109) 
            BEGIN 
            insert into dbo.MetadataField([FieldKey], [ColumnName], [TableName], [AliasName], [SqlFilter], [FactTableName], [FactTableJoinKey], [FactGroupName], [DrillThruDefault], [DrillThruType], [DimensionTableJoinKey], [Get_filterfromFact], [Fact_Filter], [IsFactColNonNullable], [DeletedOn], [fk_DrillThruTypeId], [fk_FactGroupId], [fk_FactTable], [fk_TableName])
            values 
            (109, 'LastUpdatedOn', 'VisualUnit', null, null, null, null, 'Platform', 'N', 'Report', null, null, null, 0, null, -1, -1, -1, -1)
            END

            IF NOT EXISTS (SELECT * FROM MetadataField WHERE FieldKey = 111) 
            BEGIN 
            insert into dbo.MetadataField([FieldKey], [ColumnName], [TableName], [AliasName], [SqlFilter], [FactTableName], [FactTableJoinKey], [FactGroupName], [DrillThruDefault], [DrillThruType], [DimensionTableJoinKey], [Get_filterfromFact], [Fact_Filter], [IsFactColNonNullable], [DeletedOn], [fk_DrillThruTypeId], [fk_FactGroupId], [fk_FactTable], [fk_TableName])
            values 
            (111, 'Id', 'TokenLog', null, null, 'TokenLog', 'Id', 'TokenLog', 'N', 'TokenReport', null, null, null, 0, null, -1, -1, -1, -1)
            END

            IF NOT EXISTS (SELECT * FROM MetadataField WHERE FieldKey = 114) 
            BEGIN 
            insert into dbo.MetadataField([FieldKey], [ColumnName], [TableName], [AliasName], [SqlFilter], [FactTableName], [FactTableJoinKey], [FactGroupName], [DrillThruDefault], [DrillThruType], [DimensionTableJoinKey], [Get_filterfromFact], [Fact_Filter], [IsFactColNonNullable], [DeletedOn], [fk_DrillThruTypeId], [fk_FactGroupId], [fk_FactTable], [fk_TableName])
            values 
            (114, 'Id', 'VisualUnit', null, null, null, null, 'Platform', 'N', 'Report', null, null, null, 0, null, -1, -1, -1, -1)
            END


            IF NOT EXISTS (SELECT * FROM MetadataField WHERE FieldKey = 116) 
            BEGIN 
            insert into dbo.MetadataField([FieldKey], [ColumnName], [TableName], [AliasName], [SqlFilter], [FactTableName], [FactTableJoinKey], [FactGroupName], [DrillThruDefault], [DrillThruType], [DimensionTableJoinKey], [Get_filterfromFact], [Fact_Filter], [IsFactColNonNullable], [DeletedOn], [fk_DrillThruTypeId], [fk_FactGroupId], [fk_FactTable], [fk_TableName])
            values 
            (116, 'RefreshInterval', 'VisualUnit', null, null, null, null, 'Platform', 'N', 'Report', null, null, null, 0, null, -1, -1, -1, -1)
            END

            IF NOT EXISTS (SELECT * FROM MetadataField WHERE FieldKey = 117) 
            BEGIN 
            insert into dbo.MetadataField([FieldKey], [ColumnName], [TableName], [AliasName], [SqlFilter], [FactTableName], [FactTableJoinKey], [FactGroupName], [DrillThruDefault], [DrillThruType], [DimensionTableJoinKey], [Get_filterfromFact], [Fact_Filter], [IsFactColNonNullable], [DeletedOn], [fk_DrillThruTypeId], [fk_FactGroupId], [fk_FactTable], [fk_TableName])
            values 
            (117, 'Id', 'App_TracerLogs', null, null, 'App_TracerLogs', 'Id', 'Platform', 'Y', 'TracerLogs', null, null, null, 0, null, -1, -1, -1, -1)
            END

            IF NOT EXISTS (SELECT * FROM MetadataField WHERE FieldKey = 118) 
            BEGIN 
            insert into dbo.MetadataField([FieldKey], [ColumnName], [TableName], [AliasName], [SqlFilter], [FactTableName], [FactTableJoinKey], [FactGroupName], [DrillThruDefault], [DrillThruType], [DimensionTableJoinKey], [Get_filterfromFact], [Fact_Filter], [IsFactColNonNullable], [DeletedOn], [fk_DrillThruTypeId], [fk_FactGroupId], [fk_FactTable], [fk_TableName])
            values 
            (118, 'ts_when', 'App_TracerLogs', null, null, 'App_TracerLogs', 'Id', 'Platform', 'N', null, 'Id', null, null, 0, null, -1, -1, -1, -1)
            END

            IF NOT EXISTS (SELECT * FROM MetadataField WHERE FieldKey = 119) 
            BEGIN 
            insert into dbo.MetadataField([FieldKey], [ColumnName], [TableName], [AliasName], [SqlFilter], [FactTableName], [FactTableJoinKey], [FactGroupName], [DrillThruDefault], [DrillThruType], [DimensionTableJoinKey], [Get_filterfromFact], [Fact_Filter], [IsFactColNonNullable], [DeletedOn], [fk_DrillThruTypeId], [fk_FactGroupId], [fk_FactTable], [fk_TableName])
            values 
            (119, 'Info', 'App_TracerLogs', null, null, 'App_TracerLogs', 'Info', 'Platform', 'N', null, 'Info', null, null, 0, null, -1, -1, -1, -1)
            END

            IF NOT EXISTS (SELECT * FROM MetadataField WHERE FieldKey = 120) 
            BEGIN 
            insert into dbo.MetadataField([FieldKey], [ColumnName], [TableName], [AliasName], [SqlFilter], [FactTableName], [FactTableJoinKey], [FactGroupName], [DrillThruDefault], [DrillThruType], [DimensionTableJoinKey], [Get_filterfromFact], [Fact_Filter], [IsFactColNonNullable], [DeletedOn], [fk_DrillThruTypeId], [fk_FactGroupId], [fk_FactTable], [fk_TableName])
            values 
            (120, 'Method', 'App_TracerLogs', null, null, 'App_TracerLogs', 'Method', 'Platform', 'N', null, 'Method', null, null, 0, null, -1, -1, -1, -1)
            END


            IF NOT EXISTS (SELECT * FROM MetadataField WHERE FieldKey = 49998) 
            BEGIN 
            insert into dbo.MetadataField([FieldKey], [ColumnName], [TableName], [AliasName], [SqlFilter], [FactTableName], [FactTableJoinKey], [FactGroupName], [DrillThruDefault], [DrillThruType], [DimensionTableJoinKey], [Get_filterfromFact], [Fact_Filter], [IsFactColNonNullable], [DeletedOn], [fk_DrillThruTypeId], [fk_FactGroupId], [fk_FactTable], [fk_TableName])
            values 
            (49998, 'DisplayName', 'Users', null, null, 'VisualUnit', 'UpdatedByUserId', 'Platform', 'N', 'Report', null, null, null, 0, null,-1, -1, -1, -1)
            END

            IF NOT EXISTS (SELECT * FROM MetadataField WHERE FieldKey = 49999) 
            BEGIN 
            insert into dbo.MetadataField([FieldKey], [ColumnName], [TableName], [AliasName], [SqlFilter], [FactTableName], [FactTableJoinKey], [FactGroupName], [DrillThruDefault], [DrillThruType], [DimensionTableJoinKey], [Get_filterfromFact], [Fact_Filter], [IsFactColNonNullable], [DeletedOn], [fk_DrillThruTypeId], [fk_FactGroupId], [fk_FactTable], [fk_TableName])
            values 
            (49999, 'DisplayName', 'Users', null, null, 'VisualUnit', 'UserId', 'Platform', 'N', 'Report', null, null, null, 0, null, -1, -1, -1, -1)
            END

            IF NOT EXISTS (SELECT * FROM MetadataField WHERE FieldKey = 50000) 
            BEGIN 
            insert into dbo.MetadataField([FieldKey], [ColumnName], [TableName], [AliasName], [SqlFilter], [FactTableName], [FactTableJoinKey], [FactGroupName], [DrillThruDefault], [DrillThruType], [DimensionTableJoinKey], [Get_filterfromFact], [Fact_Filter], [IsFactColNonNullable], [DeletedOn], [fk_DrillThruTypeId], [fk_FactGroupId], [fk_FactTable], [fk_TableName])
            values 
            (50000, 'FieldKey', 'MetaData', null, null, 'MetaData', 'FieldKey', 'Platform', 'N', 'Metadata', null, null, null, 0, null, -1, -1, -1, -1)
            END

            IF NOT EXISTS (SELECT * FROM MetadataField WHERE FieldKey = 50001) 
            BEGIN 
            insert into dbo.MetadataField([FieldKey], [ColumnName], [TableName], [AliasName], [SqlFilter], [FactTableName], [FactTableJoinKey], [FactGroupName], [DrillThruDefault], [DrillThruType], [DimensionTableJoinKey], [Get_filterfromFact], [Fact_Filter], [IsFactColNonNullable], [DeletedOn], [fk_DrillThruTypeId], [fk_FactGroupId], [fk_FactTable], [fk_TableName])
            values 
            (50001, 'FieldName', 'MetaData', null, null, null, null, 'Platform', 'N', 'MetaData', null, null, null, 0, null, -1, -1, -1, -1)
            END

            IF NOT EXISTS (SELECT * FROM MetadataField WHERE FieldKey = 50003) 
            BEGIN 
            insert into dbo.MetadataField([FieldKey], [ColumnName], [TableName], [AliasName], [SqlFilter], [FactTableName], [FactTableJoinKey], [FactGroupName], [DrillThruDefault], [DrillThruType], [DimensionTableJoinKey], [Get_filterfromFact], [Fact_Filter], [IsFactColNonNullable], [DeletedOn], [fk_DrillThruTypeId], [fk_FactGroupId], [fk_FactTable], [fk_TableName])
            values 
            (50003, 'DisplayName', 'AdminTools', null, '(AccessType>=2)', null, null, null, 'N', null, null, null, null, 0, null, -1, -1, -1, -1)
            END


            IF NOT EXISTS (SELECT * FROM MetadataField WHERE FieldKey = 50006) 
            BEGIN 
            insert into dbo.MetadataField([FieldKey], [ColumnName], [TableName], [AliasName], [SqlFilter], [FactTableName], [FactTableJoinKey], [FactGroupName], [DrillThruDefault], [DrillThruType], [DimensionTableJoinKey], [Get_filterfromFact], [Fact_Filter], [IsFactColNonNullable], [DeletedOn], [fk_DrillThruTypeId], [fk_FactGroupId], [fk_FactTable], [fk_TableName])
            values 
            (50006, 'CreatedOn', 'Users', null, null, 'Users', null, 'Platform', 'N', 'Users', null, null, null, 0, null,-1, -1, -1, -1)
            END
            IF NOT EXISTS (SELECT * FROM MetadataField WHERE FieldKey = 50007) 
            BEGIN 
            insert into dbo.MetadataField([FieldKey], [ColumnName], [TableName], [AliasName], [SqlFilter], [FactTableName], [FactTableJoinKey], [FactGroupName], [DrillThruDefault], [DrillThruType], [DimensionTableJoinKey], [Get_filterfromFact], [Fact_Filter], [IsFactColNonNullable], [DeletedOn], [fk_DrillThruTypeId], [fk_FactGroupId], [fk_FactTable], [fk_TableName])
            values 
            (50007, 'Name', 'Roles', null, null, 'Users', 'RoleId', 'Platform', 'N', 'Users', 'Id', null, null, 0, null,-1, -1, -1, -1)
            END
            IF NOT EXISTS (SELECT * FROM MetadataField WHERE FieldKey = 50016) 
            BEGIN 
            insert into dbo.MetadataField([FieldKey], [ColumnName], [TableName], [AliasName], [SqlFilter], [FactTableName], [FactTableJoinKey], [FactGroupName], [DrillThruDefault], [DrillThruType], [DimensionTableJoinKey], [Get_filterfromFact], [Fact_Filter], [IsFactColNonNullable], [DeletedOn], [fk_DrillThruTypeId], [fk_FactGroupId], [fk_FactTable], [fk_TableName])
            values 
            (50016, 'UserStatus', 'Users', null, null, null, null, 'Platform', 'N', 'Users', null, null, null, 0, null, -1, -1, -1, -1)
            END
            IF NOT EXISTS (SELECT * FROM MetadataField WHERE FieldKey = 50050) 
            BEGIN 
            insert into dbo.MetadataField([FieldKey], [ColumnName], [TableName], [AliasName], [SqlFilter], [FactTableName], [FactTableJoinKey], [FactGroupName], [DrillThruDefault], [DrillThruType], [DimensionTableJoinKey], [Get_filterfromFact], [Fact_Filter], [IsFactColNonNullable], [DeletedOn], [fk_DrillThruTypeId], [fk_FactGroupId], [fk_FactTable], [fk_TableName])
            values 
            (50050, 'FriendlyName', 'z_dim_Location', null, null, 'UserAttributes', 'KeyValue', 'Platform', 'N', 'Users', null, null, '(usa.MetadataId=110)', 0, null, -1, -1, -1, -1)
            END
            IF NOT EXISTS (SELECT * FROM MetadataField WHERE FieldKey = 50051) 
            BEGIN 
            insert into dbo.MetadataField([FieldKey], [ColumnName], [TableName], [AliasName], [SqlFilter], [FactTableName], [FactTableJoinKey], [FactGroupName], [DrillThruDefault], [DrillThruType], [DimensionTableJoinKey], [Get_filterfromFact], [Fact_Filter], [IsFactColNonNullable], [DeletedOn], [fk_DrillThruTypeId], [fk_FactGroupId], [fk_FactTable], [fk_TableName])
            values 
            (50051, 'DisplayName', 'Users', null, null, null, null, 'Platform', 'N', 'Users', null, null, null, 0, null, -1, -1, -1, -1)
            END
            IF NOT EXISTS (SELECT * FROM MetadataField WHERE FieldKey = 50052) 
            BEGIN 
            insert into dbo.MetadataField([FieldKey], [ColumnName], [TableName], [AliasName], [SqlFilter], [FactTableName], [FactTableJoinKey], [FactGroupName], [DrillThruDefault], [DrillThruType], [DimensionTableJoinKey], [Get_filterfromFact], [Fact_Filter], [IsFactColNonNullable], [DeletedOn], [fk_DrillThruTypeId], [fk_FactGroupId], [fk_FactTable], [fk_TableName])
            values 
            (50052, 'Id', 'Users', null, null, 'Users', null, 'Platform', 'N', 'Users', null, null, null, 0, null, -1, -1, -1, -1)
            END
            IF NOT EXISTS (SELECT * FROM MetadataField WHERE FieldKey = 50053) 
            BEGIN 
            insert into dbo.MetadataField([FieldKey], [ColumnName], [TableName], [AliasName], [SqlFilter], [FactTableName], [FactTableJoinKey], [FactGroupName], [DrillThruDefault], [DrillThruType], [DimensionTableJoinKey], [Get_filterfromFact], [Fact_Filter], [IsFactColNonNullable], [DeletedOn], [fk_DrillThruTypeId], [fk_FactGroupId], [fk_FactTable], [fk_TableName])
            values 
            (50053, 'Name', 'VisualUnit', null, null, null, null, 'Platform', 'N', 'Users', null, null, null, 0, null, -1, -1, -1, -1)
            END

            /*Update MetaDataPaletteConfiguration */

            Update MetaDataPaletteConfiguration set CategoryName = 'Platform' where FieldKey IN (11,
            12,
            13,
            14,
            15,
            16,
            17,
            18,
            71,
            73,
            74,
            101,
            102,
            103,
            104,
            105,
            106,
            107,
            108,
            109,
            111,
            114,
            116,
            117,
            118,
            119,
            120,
            49998,
            49999,
            50000,
            50001,
            50003,
            50006,
            50007,
            50016,
            50050,
            50051,
            50052,
            50053)

            IF NOT EXISTS (SELECT * FROM MetadataTableRelation WHERE TableName = 'Users' And RelatedTableName='Roles') 
            BEGIN 
            insert into dbo.MetadataTableRelation(TableName, FK_Name, RelatedTableName)
            values 
             ('Users', 'RoleId', 'Roles')
            END

            IF NOT EXISTS (SELECT * FROM MetadataTableRelation WHERE TableName = 'Audit' And RelatedTableName='Users') 
            BEGIN 
            insert into dbo.MetadataTableRelation(TableName, FK_Name, RelatedTableName)
            values 
            ('Audit', 'UserId', 'Users')
            END

            IF NOT EXISTS (SELECT * FROM MetadataTableRelation WHERE TableName = 'UserAttributes' And RelatedTableName='Users') 
            BEGIN 
            insert into dbo.MetadataTableRelation(TableName, FK_Name, RelatedTableName)
            values 
            ('UserAttributes', 'UserId', 'Users')
            END

            IF NOT EXISTS (SELECT * FROM MetadataTableRelation WHERE TableName = 'VisualUnitDetail' And RelatedTableName='VisualUnit') 
            BEGIN 
            insert into dbo.MetadataTableRelation(TableName, FK_Name, RelatedTableName)
            values 
            ('VisualUnitDetail', 'VisualUnitId', 'VisualUnit')
            END

            IF NOT EXISTS (SELECT * FROM MetadataTableRelation WHERE TableName = 'vu_perf' And RelatedTableName='Users') 
            BEGIN 
            insert into dbo.MetadataTableRelation(TableName, FK_Name, RelatedTableName)
            values 
            ('vu_perf', 'fk_userId', 'Users')
            END

            IF NOT EXISTS (SELECT * FROM MetadataTableRelation WHERE TableName = 'VisualUnitDetail' And RelatedTableName='MetaData') 
            BEGIN 
            insert into dbo.MetadataTableRelation(TableName, FK_Name, RelatedTableName)
            values 
            ('VisualUnitDetail', 'MetaDataId', 'MetaData')
            END

            /* Update Various Keys **/

            Update MetadataField set FactGroupName = 'Platform' where FactTableName IN ('Audit','Users','vu_perf','TokenLog','App_TracerLogs','MetaData','UserAttributes') or FieldKey IN (11,
            12,
            13,
            14,
            15,
            16,
            17,
            18,
            71,
            73,
            74,
            101,
            102,
            103,
            104,
            105,
            106,
            107,
            108,
            109,
            111,
            114,
            116,
            117,
            118,
            119,
            120,
            49998,
            49999,
            50000,
            50001,
            50003,
            50006,
            50007,
            50016,
            50050,
            50051,
            50052,
            50053)

            Update MDF set MDF.fk_FactTable=MT.Id from MetaDataField MDF 
                                inner join MetaDataTable MT on MDF.FactTableName=MT.TableName where ISNULL(MDF.fk_FactTable,-1) <=0

					
            Update MDF set MDF.fk_FactTable=MT.Id from MetaDataField MDF 
                                inner join MetaDataTable MT on MDF.TableName=MT.TableName where ISNULL(MDF.fk_FactTable,-1) <=0 AND MDF.FactTableName is NULL

            Update mdf set mdf.fk_TableName=mt.Id from MetaDataField mdf inner join MetadataTable MT on mdf.TableName=MT.TableName where ISNULL(mdf.fk_TableName,-1) <=0

            UPDATE MDF SET fk_DrillThruTypeId = MDDTT._key 
                                                    FROM MetaDataField MDF
                                                    INNER JOIN  MetaDataDrillThruType MDDTT 
                                                    ON MDF.DrillThruType = MDDTT.DrillThruType where ISNULL(MDF.fk_DrillThruTypeId,-1) <=0

            UPDATE MDS SET fk_DrillThruType = MDDTT._key 
                                                    FROM MetaDataDrillThruSet MDS
                                                    INNER JOIN  MetaDataDrillThruType MDDTT 
                                                    ON MDS.DrillThruType = MDDTT.DrillThruType where ISNULL(MDS.fk_DrillThruType,-1) <=0
										
            
            UPDATE MD set CategoryName='Platform' from MetaDataPaletteConfiguration MD inner join MetaDataField MDF on MD.FieldKey=MDF.FieldKey where MDF.FactTableName IN ('Audit','Users','vu_perf','TokenLog','App_TracerLogs','MetaData','UserAttributes')
            
            UPDATE MD set CategoryName='Platform' from MetaDataPaletteConfiguration MD inner join MetaDataField MDF on MD.FieldKey=MDF.FieldKey where MDF.FactTableName is NULL and MDF.TableName IN ('Audit','Users','vu_perf','TokenLog','App_TracerLogs','MetaData','UserAttributes')

            UPDATE MDF set FactGroupName='Platform' from MetaDataPaletteConfiguration MD inner join MetaDataField MDF on MD.FieldKey=MDF.FieldKey where MD.CategoryName 
            IN ('Platform')


            Update MT set MT.fk_FactGroup=MDFG._key from MetaDataField MDF 
                                inner join MetaDataTable MT on MDF.FactTableName=MT.TableName 
                                inner join [dbo].[MetaDataFactGroup] MDFG on MDFG.FactGroupName= MDF.FactGroupName where ISNULL(MT.fk_FactGroup,-1) <=0 or MDF.FactGroupName='Platform'
					
            Update MT set MT.fk_FactGroup=MDFG._key from MetaDataField MDF 
                                inner join MetaDataTable MT on MDF.TableName=MT.TableName 
                                inner join [dbo].[MetaDataFactGroup] MDFG on MDFG.FactGroupName= MDF.FactGroupName where MDF.FactTableName is NULL AND ISNULL(MT.fk_FactGroup,-1) <=0 or MDF.FactGroupName='Platform'

            Update MTR set MTR.fk_TableName=mt.Id from MetadataTableRelation MTR inner join MetadataTable MT on MTR.TableName=MT.TableName where ISNULL(MTR.fk_TableName,-1) <=0

            Update MTR set MTR.fk_RelatedTableName=mt.Id from MetadataTableRelation MTR inner join MetadataTable MT on MTR.RelatedTableName=MT.TableName where ISNULL(MTR.fk_RelatedTableName,-1) <=0

            END
            ";

                // This runs the CREATE OR ALTER text as a plain command, which only defines or
                // replaces the stored procedure and does not insert any metadata yet. It must come
                // before the run below, because on a new database the procedure does not exist
                // until this statement completes. On an existing database it replaces the old
                // body, so the run below always executes the text in this file. That is also why
                // the header inside the SQL warns that direct edits in the database are
                // overwritten at the next startup. If this call throws, for example because of a
                // syntax error in the SQL text or missing permission to create procedures, control
                // jumps to the catch. The procedure is then not run, and any earlier definition of
                // it stays as it was.
                Execute(sp_PlatformMetadata);

                // This executes the procedure just created, by name. The name given here must
                // match the one in the CREATE OR ALTER header above, including the dbo schema it
                // was created in. If the two names drift apart, this call either fails or runs an
                // older procedure that happens to carry this name. The run happens on every
                // startup, not only the first, so everything in the body must stay safe to repeat.
                // The IF NOT EXISTS guards and the <= 0 checks provide that for the inserts and
                // the key links. The CategoryName and FactGroupName updates are repeatable too,
                // because they always write the same value.
                BaseDAL.RunStoredProcedure("SP_PlatformMetadata");
            }
            catch (Exception ex)
            {
                // Any exception from either step ends up here. It is logged and not rethrown, so
                // server startup carries on even if the metadata was only partly seeded or not
                // seeded at all. The procedure body opens no transaction, so statements that
                // completed before a failure keep their effect, and this catch does not undo them.
                // Because every insert is guarded and every key update only touches unresolved or
                // listed rows, the next startup can run the whole procedure again over that
                // partial state. The log entry passes only fixed text, so the cause of the failure
                // has to be found from the database side or by stepping through this method.
                TracerHelper.Error("Platform Metadata Creation Error on Bootstrap", "Platform", "InitPlatformMetadata");
            }
        }
    }
}
