/*
 * Sets up and serves the database side of a metadata-driven forms engine.
 * FormsWidgetMasterDALInitialize creates the forms tables when they are missing, seeds one sample
 * form named Test_Form with its fields, widgets, buttons and lookup rows, and installs the stored
 * procedures that the runtime methods call. The runtime methods query those tables and procedures,
 * so they depend on that setup having run. GetForms supplies form definitions. getReportStatus,
 * isReadOnly and ToggleReadOnly splice a form's table and column names into SQL about one form
 * object's row, and updateWorkflowStatus hands a status change to a workflow procedure. The static
 * formFieldCache is the only in-memory state shared between calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Newtonsoft.Json.Linq;

using Microsoft.Data.SqlClient;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;

namespace ValtaTo.DataLayer
{
    /// <summary>
    /// Extends BaseDAL, and the Query and Execute calls throughout come from it. Query called with
    /// SQL alone, or with SQL and a parameter dictionary, returns a DataSet. Query&lt;T&gt; returns
    /// a typed list, and Execute returns an int. GetList and GetForms are instance members, so
    /// callers need an object for those two; every other member is static.
    /// </summary>
    public class FormsGen2DAL :  BaseDAL
    {
        /// <summary>
        /// Process-wide map from an int key to a list of form fields, created when the type loads.
        /// Both Initialize and ClearFormFieldCache replace it with a new dictionary instead of
        /// clearing it in place, so code still holding a reference to the old instance keeps seeing
        /// the old entries.
        /// </summary>
        static Dictionary<int, List<DTO_FormField>>  formFieldCache = new Dictionary<int, List<DTO_FormField>>();
        /// <summary>
        /// Runs the schema setup in SchemaInitDAL first and only then looks at the cache. The cache
        /// is assigned only when the field is null, so a cache that already holds entries survives
        /// repeated calls to Initialize with its contents intact.
        /// </summary>
        public static void Initialize() {
            // If this setup call throws, the exception leaves Initialize before the cache check
            // runs.
            SchemaInitDAL.Initialize_FormsGen2Schema();
            if (formFieldCache == null) {
                formFieldCache= new Dictionary<int, List<DTO_FormField>>();
            }
        }

         /// <summary>
         /// Installs the forms engine in a form that can be run again. Every statement is guarded
         /// by an existence check, either in SQL (object_id, sys.indexes, NOT EXISTS) or through a
         /// SchemaInitDAL check. The order matters: tables first, then later columns, then seed
         /// rows that name those columns, then the App_DataMapperTools rows, then the procedures. A
         /// procedure is created only when it is absent, so editing its text here does not change a
         /// database where it already exists.
         /// </summary>
         public static void FormsWidgetMasterDALInitialize() {
            //  schema
            {
               // One variable holds each batch in turn: the table script, the column ALTERs, the
               // seed script and every procedure body.
               string qry;
                // Each table is created only when object_id returns null. Each primary key, unique
                // constraint or index is added only when sys.indexes has no entry of that name on
                // that table. An existing table is therefore never altered here, even if its
                // columns differ from this text, and new columns need a separate guarded ALTER
                // like the two below. Because of the $@ prefix, any literal brace added to this
                // SQL must be doubled, and each double quote written twice.
                // z_dim_FormReport_status and z_sys_bootstrap_tester get no key or index in this
                // batch.
                qry = $@"
                                        if object_id('[dbo].[MetaDataForms]') is null begin
                                        create table [dbo].[MetaDataForms](
                                            [_id] INT identity(1,1) not null 
                                            ,[_FormConfigId] INT not null 
                                            ,[FormName] VARCHAR(50) not null 
                                            ,[TableName] VARCHAR(50) not null 
                                            ,[Description] VARCHAR(2000) null 
                                            ,[StatusTable_fk] VARCHAR(50) null 
                                            ,[WorkFlowTable] VARCHAR(50) null 
                                            ,[FilterOn] VARCHAR(50) null 
                                            ,[FieldMapTable] VARCHAR(50) not null default('Z_FACT_FORMFIELDMAP')
                                            ,[FieldAuditsTable] VARCHAR(50) not null default('Z_FACT_FORMFIELDMAPAUDITS')
                                            ,[SQLHelper] VARCHAR(3000) null 
                                            ,[AdditionalJsFiles] VARCHAR(max) not null default('[]')
                                            ,[IsGlobal] bit not null default((0))
                                        ) ; 
                                        end; --
                                        
                                        if not exists (select 1 from sys.indexes i where i.name = 'PK_MetaDataForms' and object_name(i.object_id) = 'MetaDataForms')
                                            alter table dbo.MetaDataForms add constraint [PK_MetaDataForms] primary key clustered ([_FormConfigId] ) with (fillfactor=90);
                                        
                                        if object_id('[dbo].[MetaDataFormsButtons]') is null begin
                                        create table [dbo].[MetaDataFormsButtons](
                                            [_id] INT identity(1,1) not null 
                                            ,[fk_FormConfigId] INT not null 
                                            ,[fk_formStatusId] INT not null 
                                            ,[fk_workflow] INT not null 
                                            ,[Available] BIT not null default((1))
                                            ,[displayorder] INT not null default((-1))
                                        ) ; 
                                        end; --
                                        
                                        if not exists (select 1 from sys.indexes i where i.name = 'PK_MetaDataFormsButtons' and object_name(i.object_id) = 'MetaDataFormsButtons')
                                            alter table dbo.MetaDataFormsButtons add constraint [PK_MetaDataFormsButtons] primary key clustered ([_id] ) with (fillfactor=90);
                                        
                                        if object_id('[dbo].[MetaDataFormsFields]') is null begin
                                        create table [dbo].[MetaDataFormsFields](
                                            [_FieldId] INT identity(1,1) not null 
                                            ,[fk_FormConfigId] INT not null default((-1))
                                            ,[fk_MetaDataField] INT not null 
                                            ,[fk_Widget] INT not null 
                                            ,[FieldName] VARCHAR(100) not null 
                                            ,[fk_formsection] INT null 
                                            ,[DefaultValue] VARCHAR(2048) null 
                                            ,[Validator] VARCHAR(50) null 
                                            ,[Required] BIT not null 
                                            ,[Help] VARCHAR(2048) null 
                                            ,[Audit] BIT null default((0))
                                            ,[emptyfield] VARCHAR(50) null 
                                            ,[multiple] BIT not null default((0))
                                            ,[DisplayOrder] INT not null default((-1))
                                            ,[Speciality] VARCHAR(100) null 
                                        ) ; 
                                        end; --
                                        
                                        if not exists (select 1 from sys.indexes i where i.name = 'PK_MetaDataFormsFields' and object_name(i.object_id) = 'MetaDataFormsFields')
                                            alter table dbo.MetaDataFormsFields add constraint [PK_MetaDataFormsFields] primary key clustered ([_FieldId] ) with (fillfactor=90);
                                        
                                        if object_id('[dbo].[MetaDataFormsLayout]') is null begin
                                        create table [dbo].[MetaDataFormsLayout](
                                            [_FormLayoutId] INT identity(1,1) not null 
                                            ,[fk_FormConfigId] INT not null 
                                            ,[Template] VARCHAR(50) not null 
                                            ,[TitleBgColor] NVARCHAR(128) null 
                                        ) ; 
                                        end; --
                                        
                                        if not exists (select 1 from sys.indexes i where i.name = 'PK_MetaDataFormsLayout' and object_name(i.object_id) = 'MetaDataFormsLayout')
                                            alter table dbo.MetaDataFormsLayout add constraint [PK_MetaDataFormsLayout] primary key clustered ([_FormLayoutId] ) with (fillfactor=90);
                                        
                                        if object_id('[dbo].[MetaDataFormsOCVMap]') is null begin
                                        create table [dbo].[MetaDataFormsOCVMap](
                                            [_id] INT identity(1,1) not null 
                                            ,[fk_FormConfigId] INT not null 
                                            ,[fk_ocvId] INT not null 
                                        ) ; 
                                        end; --
                                        
                                        if not exists (select 1 from sys.indexes i where i.name = 'PK_MetaDataFormsOCVMap' and object_name(i.object_id) = 'MetaDataFormsOCVMap')
                                            alter table dbo.MetaDataFormsOCVMap add constraint [PK_MetaDataFormsOCVMap] primary key clustered ([_id] ) with (fillfactor=90);
                                        
                                        if object_id('[dbo].[MetaDataFormsRolesButtonMap]') is null begin
                                        create table [dbo].[MetaDataFormsRolesButtonMap](
                                            [_id] INT identity(1,1) not null 
                                            ,[fk_RoleId] INT not null 
                                            ,[fk_WorkflowStatus] INT not null 
                                        ) ; 
                                        end; --
                                        
                                        if not exists (select 1 from sys.indexes i where i.name = 'PK_MetaDataFormsRolesButtonMap' and object_name(i.object_id) = 'MetaDataFormsRolesButtonMap')
                                            alter table dbo.MetaDataFormsRolesButtonMap add constraint [PK_MetaDataFormsRolesButtonMap] primary key clustered ([_id] ) with (fillfactor=90);
                                        
                                        if object_id('[dbo].[MetaDataFormsSections]') is null begin
                                        create table [dbo].[MetaDataFormsSections](
                                            [_Id] INT identity(1,1) not null 
                                            ,[_sectionId] INT not null 
                                            ,[ParentFieldKey] INT null 
                                            ,[fk_FormConfigId] INT not null 
                                            ,[DisplayOrder] INT not null 
                                            ,[Default_section] BIT not null 
                                        ) ; 
                                        end; --
                                        
                                        if not exists (select 1 from sys.indexes i where i.name = 'PK_MetaDataFormsSections' and object_name(i.object_id) = 'MetaDataFormsSections')
                                            alter table dbo.MetaDataFormsSections add constraint [PK_MetaDataFormsSections] primary key clustered ([_sectionId] ) with (fillfactor=90);
                                        
                                        if object_id('[dbo].[MetaDataFormsWidgets]') is null begin
                                        create table [dbo].[MetaDataFormsWidgets](
                                            [_WidgetId] INT identity(1,1) not null 
                                            ,[Type] VARCHAR(50) not null 
                                        ) ; 
                                        end; --
                                        
                                        if not exists (select 1 from sys.indexes i where i.name = 'PK_MetaDataFormsWidgets' and object_name(i.object_id) = 'MetaDataFormsWidgets')
                                            alter table dbo.MetaDataFormsWidgets add constraint [PK_MetaDataFormsWidgets] primary key clustered ([_WidgetId] ) with (fillfactor=90);
                                        
                                        if object_id('[dbo].[MetaDataFormsWorkflows]') is null begin
                                        create table [dbo].[MetaDataFormsWorkflows](
                                            [_id] INT identity(1,1) not null 
                                            ,[WorkflowName] VARCHAR(100) not null 
                                            ,[StoredProcedure] VARCHAR(100) not null 
                                            ,[Available] BIT not null default((0))
                                        ) ; 
                                        end; --
                                        
                                        if not exists (select 1 from sys.indexes i where i.name = 'PK_MetaDataFormsWorkflows' and object_name(i.object_id) = 'MetaDataFormsWorkflows')
                                            alter table dbo.MetaDataFormsWorkflows add constraint [PK_MetaDataFormsWorkflows] primary key clustered ([_id] ) with (fillfactor=90);
                                        
                                       
                                        if object_id('[dbo].[z_dim_FormReport_status]') is null begin
                                        create table [dbo].[z_dim_FormReport_status](
                                            [_key] INT identity(-1,1) not null 
                                            ,[FriendlyName] NVARCHAR(128) null 
                                            ,[ETLMatchValue] NVARCHAR(128) null 
                                            ,[ETLOutputKey] INT null 
                                            ,[Available] BIT null 
                                            ,[Description] NVARCHAR(1000) null 
                                            ,[ReassignButton] BIT not null default((0))
                                            ,[FormType] INT not null default((0))
                                            ,[ts_RowCreated] DATETIME not null default(SYSDATETIME())
                                        ) ; 
                                        end; --
                                        
                                        
                                        if object_id('[dbo].[z_dim_Forms_Text]') is null begin
                                        create table [dbo].[z_dim_Forms_Text](
                                            [_key] INT identity(-1,1) not null 
                                            ,[FriendlyName] NVARCHAR(MAX) null 
                                            ,[HashedFriendlyName] VARBINARY(64) null 
                                            ,[ETLMatchValue] NVARCHAR(MAX) null 
                                            ,[ETLOutputKey] INT null 
                                            ,[NextSection] INT null 
                                            ,[Available] BIT not null default((-1))
                                            ,[DisplayOrder] INT not null default((-1))
                                            ,[ts_RowCreated] DATETIME not null default(SYSDATETIME())
                                        ) ; 
                                        end; --
                                        
                                        if not exists (select 1 from sys.indexes i where i.name = 'UQz_dim_Forms_Text' and object_name(i.object_id) = 'z_dim_Forms_Text')
                                            alter table dbo.z_dim_Forms_Text add constraint [UQz_dim_Forms_Text] unique nonclustered ([HashedFriendlyName] ) with (fillfactor=90);
                                        
                                        if object_id('[dbo].[z_dim_Test_ProtocolList]') is null begin
                                        create table [dbo].[z_dim_Test_ProtocolList](
                                            [_key] INT identity(-1,1) not null 
                                            ,[FriendlyName] NVARCHAR(128) null 
                                            ,[ETLMatchValue] NVARCHAR(128) null 
                                            ,[ETLOutputKey] INT null 
                                            ,[FormSection] INT null 
                                            ,[Speciality] VARCHAR(100) null 
                                            ,[Available] BIT not null default((1))
                                            ,[DisplayOrder] INT not null default((10))
                                            ,[ts_RowCreated] DATETIME not null default(SYSDATETIME())
                                        ) ; 
                                        end; --
                                        
                                        if not exists (select 1 from sys.indexes i where i.name = 'PK_z_dim_Test_ProtocolList' and object_name(i.object_id) = 'z_dim_Test_ProtocolList')
                                            alter table dbo.z_dim_Test_ProtocolList add constraint [PK_z_dim_Test_ProtocolList] primary key clustered ([_key] ) with (fillfactor=90);
                                        
                                        if object_id('[dbo].[z_fact_form_workflow]') is null begin
                                        create table [dbo].[z_fact_form_workflow](
                                            [_formworkflowkey] BIGINT identity(1,1) not null 
                                            ,[fk_patient] BIGINT not null default((-1))
                                            ,[fk_consult] BIGINT null default((-1))
                                            ,[fk_case] BIGINT not null default((-1))
                                            ,[fk_workflow] INT not null 
                                            ,[ts_when] DATETIME not null default(GETDATE())
                                            ,[ts_updated] DATETIME not null default(GETDATE())
                                            ,[fk_user] INT not null default((-1))
                                            ,[fk_comment] INT not null default((-1))
                                        ) ; 
                                        end; --
                                        
                                        if not exists (select 1 from sys.indexes i where i.name = 'IXC_z_fact_form_workflow' and object_name(i.object_id) = 'z_fact_form_workflow')
                                            create unique clustered index [IXC_z_fact_form_workflow] on dbo.z_fact_form_workflow ([_formworkflowkey] ) with (fillfactor=95);
                                        if not exists (select 1 from sys.indexes i where i.name = 'Ix_z_fact_form_workflow_FKUser' and object_name(i.object_id) = 'z_fact_form_workflow')
                                            create  nonclustered index [Ix_z_fact_form_workflow_FKUser] on dbo.z_fact_form_workflow ([fk_user] ,[fk_workflow] ) with (fillfactor=95);
                                        
                                        if object_id('[dbo].[z_fact_formfieldMap]') is null begin
                                        create table [dbo].[z_fact_formfieldMap](
                                            [_id] INT identity(1,1) not null 
                                            ,[fk_ObjectLocator] INT not null 
                                            ,[metadataId] INT not null 
                                            ,[keyValue] INT not null 
                                            ,[fk_user] INT not null 
                                            ,[ts_RowCreated] DATETIME not null default(SYSDATETIME())
                                            ,[deleted] BIT not null default((0))
                                        ) ; 
                                        end; --
                                        
                                        if not exists (select 1 from sys.indexes i where i.name = 'PK_z_fact_formfieldMap' and object_name(i.object_id) = 'z_fact_formfieldMap')
                                            alter table dbo.z_fact_formfieldMap add constraint [PK_z_fact_formfieldMap] primary key clustered ([_id] ) with (fillfactor=90);
                                        
                                        if object_id('[dbo].[z_fact_formfieldMapAudits]') is null begin
                                        create table [dbo].[z_fact_formfieldMapAudits](
                                            [_auditId] INT identity(1,1) not null 
                                            ,[fk_ObjectLocator] INT not null 
                                            ,[metadataId] INT not null 
                                            ,[keyValue] INT not null 
                                            ,[fk_user] INT not null 
                                            ,[ts_RowCreated] DATETIME not null default(SYSDATETIME())
                                            ,[fk_BigKey] INT null 
                                        ) ; 
                                        end; --
                                        
                                        if not exists (select 1 from sys.indexes i where i.name = 'PK_z_fact_formfieldMapAudits' and object_name(i.object_id) = 'z_fact_formfieldMapAudits')
                                            alter table dbo.z_fact_formfieldMapAudits add constraint [PK_z_fact_formfieldMapAudits] primary key clustered ([_auditId] ) with (fillfactor=90);
                                        
                                        if object_id('[dbo].[z_map_Protocol_Site]') is null begin
                                        create table [dbo].[z_map_Protocol_Site](
                                            [_key] INT identity(1,1) not null 
                                            ,[siteCode] INT not null 
                                            ,[fk_protocol_item] INT not null 
                                            ,[FieldKey] INT not null 
                                            ,[ts_rowcreated] DATETIME not null default(SYSDATETIME())
                                        ) ; 
                                        end; --
                                        
                                        if not exists (select 1 from sys.indexes i where i.name = 'PK_z_map_Protocol_Site' and object_name(i.object_id) = 'z_map_Protocol_Site')
                                            alter table dbo.z_map_Protocol_Site add constraint [PK_z_map_Protocol_Site] primary key clustered ([_key] ) with (fillfactor=90);
                                        
                                        if object_id('[dbo].[z_sys_bootstrap_tester]') is null begin
                                        create table [dbo].[z_sys_bootstrap_tester](
                                            [_bigkey] BIGINT identity(1,1) not null 
                                            ,[ts_rowcreated] DATETIME not null default(GETDATE())
                                            ,[val1_decimal] FLOAT(53) null 
                                            ,[val1_money] MONEY null 
                                            ,[val1_integer] INT null 
                                            ,[val1_string] VARCHAR(128) null 
                                            ,[fk_val1_string] INT null 
                                            ,[val1_dateonly] DATE null 
                                            ,[val1_timeonly] TIME null 
                                            ,[val1_timestamp] DATETIME null 
                                            ,[fk_metadataid] INT null 
                                            ,[val_measureval_hlcount] BIGINT null 
                                            ,[val_measureval_hlnumber] INT null 
                                            ,[val_measureval_hlmoney] MONEY null 
                                            ,[val_measureval_hldecimal] FLOAT(53) null 
                                            ,[val_measureval_hlduration] BIGINT null 
                                            ,[val_measureval_hlage] INT null 
                                            ,[val_measureval_hlpercentage] FLOAT(53) null 
                                            ,[val_measureval_hlagedays] INT null 
                                            ,[val1_hlbooleanTF] BIT null 
                                            ,[val1_hlbooleanYesNo] BIT null 
                                            ,[ts_rowupdated] DATETIME null 
                                            ,[fk_updatedrow] BIGINT null 
                                            ,[FormName] VARCHAR(128) null 
                                            ,[Available] INT not null default((1))
                                            ,[ts_last_modified] DATETIME null 
                                            ,[fk_formreport_status] INT null 
                                            ,[fk_lastupdatedby] INT null 
                                            ,[flag_readonly] BIT not null default((0))
                                            ,[fk_latest_comment] VARCHAR(max) null 
                                            ,[fk_BigKey] INT null 
                                        ) ; 
                                        end; --
                                        
                                        
                                        if object_id('[dbo].[z_dim_comments]') is null begin
                                        create table [dbo].[z_dim_comments](
                                            [_key] INT identity(-1,1) not null 
                                            ,[FriendlyName] VARCHAR(MAX) null 
                                            ,[ETLMatchValue] VARCHAR(MAX) null 
                                            ,[ETLOutputKey] INT null 
                                            ,[Available] BIT null 
                                            ,[IsHighlighted] BIT not null default((0))
                                        ) ; 
                                        end; --
                                        
                                        if not exists (select 1 from sys.indexes i where i.name = 'PK_z_dim_comments' and object_name(i.object_id) = 'z_dim_comments')
                                            alter table dbo.z_dim_comments add constraint [PK_z_dim_comments] primary key clustered ([_key] ) with (fillfactor=95);
                                        




                                        ";
                // The whole table script goes to the database as one command. It has to finish
                // before the ALTERs below inspect MetaDataForms and before the seed script inserts
                // into these tables.
                Query(qry);

               // IsGlobal is already part of the CREATE above, so this ALTER only does anything on
               // a MetaDataForms table that exists without that column.
               if (!SchemaInitDAL.check_column_exist("MetaDataForms", "IsGlobal")) {
                    // NOT NULL with a default lets SQL Server add the column to a table that
                    // already has rows, and those rows get 0.
                    qry = "ALTER TABLE MetaDataForms ADD IsGlobal bit not null default((0))";
                    Execute(qry);
                }

                // IsSingleton is not in the CREATE statement, so on a new database this ALTER is
                // what adds it. GetForms selects MDF.IsSingleton, so that query depends on this
                // step having run.
                if (!SchemaInitDAL.check_column_exist("MetaDataForms", "IsSingleton")) {
                    // Same NOT NULL plus default pattern: any existing form rows get 0 for
                    // IsSingleton.
                    qry = "ALTER TABLE MetaDataForms ADD IsSingleton BIT not null default((0))";
                    Execute(qry);
                }

                // Seed script for the sample form. Each INSERT reads from a VALUES list and keeps
                // only rows for which NOT EXISTS finds no match, so a rerun adds nothing. The
                // match key differs per table: FieldKey alone for palette rows, FieldKey plus
                // ColumnName plus TableName for MetaDataField, FormName for the tester row,
                // FriendlyName for status and protocol rows. The script also writes into tables
                // that the DDL batch above does not create, such as MetaDataField, MetaDataTable
                // and OCVSettings, so those must exist first. Because this is a $@ string, the
                // doubled braces in the drill-through column row reach SQL as single braces.
                qry = $@"
--Insert records into DBO.METADATAFACTGROUP
insert into dbo.MetaDataFactGroup(FactGroupName, Available)
select * from(values ('Platform', 1))as data (FactGroupName, Available)
where not exists(select * from DBO.METADATAFACTGROUP where data.FactGroupName=DBO.METADATAFACTGROUP.FactGroupName);

--Insert records into DBO.METADATADRILLTHRUTYPE
insert into dbo.MetaDataDrillThruType(DrillThruType, Available)
select * from( values ('FormsTest', 1))as data (DrillThruType, Available)
where not exists(select * from DBO.METADATADRILLTHRUTYPE where data.DrillThruType=DBO.METADATADRILLTHRUTYPE.DrillThruType);

--Insert records into DBO.METADATACATEGORY
insert into dbo.MetaDataCategory(Category, Available)
SELECT * from(values ('Platform', 1))as data(Category, Available)
where not exists(select * from dbo.MetaDataCategory where data.Category=DBO.METADATACATEGORY.Category);

--Insert records into DBO.METADATATABLE
insert into dbo.MetaDataTable(TableName, PrimaryKeyName, AliasName, TableType, fk_FactGroup)
select * from(values 
 ('z_sys_bootstrap_tester', '_bigkey', 'zbt', 'Fact', NULL)
,('z_dim_Test_ProtocolList', '_key', 'dtp', 'Dimension', NULL)
,('z_dim_FormReport_status', '_key', 'zdps', 'Dimension', NULL)
,('z_fact_form_workflow', '_formworkflowkey', 'fwkf', 'Fact', NULL)
,('z_fact_formfieldMap', '_id', 'zfm', 'Fact', NULL)
,('z_dim_Forms_Text', '_key', 'zdft', 'Dimension', NULL))
as data(TableName, PrimaryKeyName, AliasName, TableType, fk_FactGroup)
where not exists(select * from DBO.METADATATABLE where data.tablename=DBO.METADATATABLE.TableName);

--Insert records into DBO.METADATATABLERELATION
insert into dbo.MetadataTableRelation(TableName, FK_Name, RelatedTableName,fk_TableName, fk_RelatedTableName)
select * from (values
 ('z_fact_form_workflow', 'fk_consult', 'z_sys_bootstrap_tester',10, 10)
,('z_sys_bootstrap_tester', 'fk_ObjectLocator', 'z_consults_patient_flow',10, 10)
,('z_fact_formfieldMap', 'fk_ObjectLocator', 'z_sys_bootstrap_tester', 10, 10))
as data(TableName, FK_Name, RelatedTableName,fk_TableName, fk_RelatedTableName)
where not exists(select * from DBO.METADATATABLERELATION where data.TableName=DBO.METADATATABLERELATION.TableName and data.RelatedTableName=DBO.METADATATABLERELATION.RelatedTableName);

--Insert records into DBO.METADATAFIELD
insert into dbo.MetaDataField(FieldKey, ColumnName, TableName, AliasName, SqlFilter, FactTableName, FactTableJoinKey, FactGroupName, DrillThruDefault, DrillThruType, DimensionTableJoinKey, Get_filterfromFact, Fact_Filter, IsFactColNonNullable, DeletedOn, fk_DrillThruTypeId, fk_FactGroupId, fk_FactTable, fk_TableName)
select * from(
values (50100, '_bigkey', 'z_sys_bootstrap_tester', 'zbt', null, null, null, 'Platform', 'N', 'FormsTest', null, null, null, 0, null, 13, 13, 34, 34)
,(50101, 'ts_rowcreated', 'z_sys_bootstrap_tester', 'zbt', null, null, null, 'Platform', 'N', 'FormsTest', null, null, null, 0, null, 13, 13, 34, 34)
,(50102, 'val1_decimal', 'z_sys_bootstrap_tester', 'zbt', null, null, null, 'Platform', 'N', 'FormsTest', null, null, null, 0, null, 13, 13, 34, 34)
,(50103, 'val1_money', 'z_sys_bootstrap_tester', 'zbt', null, null, null, 'Platform', 'N', 'FormsTest', null, null, null, 0, null, 13, 13, 34, 34)
,(50104, 'val1_integer', 'z_sys_bootstrap_tester', 'zbt', null, null, null, 'Platform', 'N', 'FormsTest', null, null, null, 0, null, 13, 13, 34, 34)
,(50105, 'val1_string', 'z_sys_bootstrap_tester', 'zbt', null, null, null, 'Platform', 'N', 'FormsTest', null, null, null, 0, null, 13, 13, 34, 34)
,(50106, 'fk_val1_string', 'z_sys_bootstrap_tester', 'zbt', null, null, null, 'Platform', 'N', 'FormsTest', null, null, null, 0, null, 13, 13, 34, 34)
,(50107, 'val1_dateonly', 'z_sys_bootstrap_tester', 'zbt', null, null, null, 'Platform', 'N', 'FormsTest', null, null, null, 0, null, 13, 13, 34, 34)
,(50108, 'val1_timeonly', 'z_sys_bootstrap_tester', 'zbt', null, null, null, 'Platform', 'N', 'FormsTest', null, null, null, 0, null, 13, 13, 34, 34)
,(50109, 'val1_timestamp', 'z_sys_bootstrap_tester', 'zbt', null, null, null, 'Platform', 'N', 'FormsTest', null, null, null, 0, null, 13, 13, 34, 34)
,(50110, 'fk_metadataid', 'z_sys_bootstrap_tester', 'zbt', null, null, null, 'Platform', 'N', 'FormsTest', null, null, null, 0, null, 13, 13, 34, 34)
,(50111, 'val_measureval_hlcount', 'z_sys_bootstrap_tester', 'zbt', null, null, null, 'Platform', 'N', 'FormsTest', null, null, null, 0, null, 13, 13, 34, 34)
,(50112, 'val_measureval_hlnumber', 'z_sys_bootstrap_tester', 'zbt', null, null, null, 'Platform', 'N', 'FormsTest', null, null, null, 0, null, 13, 13, 34, 34)
,(50113, 'val_measureval_hlmoney', 'z_sys_bootstrap_tester', 'zbt', null, null, null, 'Platform', 'N', 'FormsTest', null, null, null, 0, null, 13, 13, 34, 34)
,(50114, 'val_measureval_hldecimal', 'z_sys_bootstrap_tester', 'zbt', null, null, null, 'Platform', 'N', 'FormsTest', null, null, null, 0, null, 13, 13, 34, 34)
,(50115, 'val_measureval_hlduration', 'z_sys_bootstrap_tester', 'zbt', null, null, null, 'Platform', 'N', 'FormsTest', null, null, null, 0, null, 13, 13, 34, 34)
,(50116, 'val_measureval_hlage', 'z_sys_bootstrap_tester', 'zbt', null, null, null, 'Platform', 'N', 'FormsTest', null, null, null, 0, null, 13, 13, 34, 34)
,(50117, 'val_measureval_hlpercentage', 'z_sys_bootstrap_tester', 'zbt', null, null, null, 'Platform', 'N', 'FormsTest', null, null, null, 0, null, 13, 13, 34, 34)
,(50118, 'val_measureval_hlagedays', 'z_sys_bootstrap_tester', 'zbt', null, null, null, 'Platform', 'N', 'FormsTest', null, null, null, 0, null, 13, 13, 34, 34)
,(50119, 'val1_hlbooleanTF', 'z_sys_bootstrap_tester', 'zbt', null, null, null, 'Platform', 'N', 'FormsTest', null, null, null, 0, null, 13, 13, 34, 34)
,(50120, 'val1_hlbooleanYesNo', 'z_sys_bootstrap_tester', 'zbt', null, null, null, 'Platform', 'N', 'FormsTest', null, null, null, 0, null, 13, 13, 34, 34)
,(50121, 'ts_rowupdated', 'z_sys_bootstrap_tester', 'zbt', null, null, null, 'Platform', 'N', 'FormsTest', null, null, null, 0, null, 13, 13, 34, 34)
,(50122, 'fk_updatedrow', 'z_sys_bootstrap_tester', 'zbt', null, null, null, 'Platform', 'N', 'FormsTest', null, null, null, 0, null, 13, 13, 34, 34)
,(50123, 'FormName', 'z_sys_bootstrap_tester', 'zbt', null, null, null, 'Platform', 'N', 'FormsTest', null, null, null, 0, null, 13, 13, 34, 34)
,(50125, 'FriendlyName', 'z_dim_Forms_Text', null, null, null, null, 'Platform', 'N', 'FormsTest', null, null, null, 0, null, 13, 13, 39, 39)
,(50126, 'val1_timeonly', 'z_sys_bootstrap_tester', null, null, null, null, 'Platform', 'N', 'FormsTest', null, null, null, 0, null, 13, 13, 34, 34)
,(50127, 'val1_timestamp', 'z_sys_bootstrap_tester', null, null, null, null, 'Platform', 'N', 'FormsTest', null, null, null, 0, null, 13, 13, 34, 34)
,(50128, 'FriendlyName', 'z_dim_Forms_Text', null, null, null, null, 'Platform', 'N', 'FormsTest', null, null, null, 0, null, 13, 13, 39, 39)
,(50129, 'FriendlyName', 'z_dim_Test_ProtocolList', null, 'Speciality = ''Test_SingleSelect''', null, null, 'Platform', 'N', 'FormsTest', null, null, null, 0, null, 13, 13, 35, 35)
,(50124, 'FriendlyName', 'z_dim_Test_ProtocolList', null, 'Speciality = ''Test_radio''', null, null, 'Platform', 'N', 'FormsTest', null, null, null, 0, null, 13, 13, 35, 35)
,(50130, 'FriendlyName', 'z_dim_Test_ProtocolList', null, 'Speciality = ''Test_MulltiSelect''', null, null, 'Platform', 'N', 'FormsTest', null, null, null, 0, null, 13, 13, 35, 35)
)as data(FieldKey, ColumnName, TableName, AliasName, SqlFilter, FactTableName, FactTableJoinKey, FactGroupName, DrillThruDefault, DrillThruType, DimensionTableJoinKey, Get_filterfromFact, Fact_Filter, IsFactColNonNullable, DeletedOn, fk_DrillThruTypeId, fk_FactGroupId, fk_FactTable, fk_TableName)
where not exists(select * from DBO.METADATAFIELD where data.FieldKey=DBO.METADATAFIELD.FieldKey and data.ColumnName=DBO.METADATAFIELD.ColumnName and data.TableName=DBO.METADATAFIELD.TableName);


--Insert records into DBO.METADATAPALETTECONFIGURATION
insert into dbo.MetaDataPaletteConfiguration(FieldKey, CategoryName, FieldName, FieldDesc, DataType, DisplayInPalette, Available, Filterable, Measurable, FunctionNameText, CategoryDisplayOrder, FieldDisplayOrder, ShowInUserSettings, ShowUserSettingsFilter, ShowInManagerUserSettings, AddNewVUDefault, ScaleId, RankOrganizer, FunctionName, Cardinality, DisplayRows, IsPii, DeletedOn, fk_CategoryId)
select * from( 
values (50100, 'Platform', 'Total Count', 'Count of Records', 'HLCount', 'Y', 1, 'N', 'Y', null, 999, 1, 'N', 'N', 'N', 'N', 0, 0, null, -1, 50, 0, null, 6)
,(50101, 'Platform', 'ts_Rowcreated', 'RowCreated TimeStamp', 'HLDate', 'Y', 1, 'Y', 'N', null, 999, 1, 'N', 'N', 'N', 'N', 0, 0, null, -1, 50, 0, null, 6)
,(50102, 'Platform', 'val1_decimal', 'val1_decimal', 'HLDecimal', 'Y', 1, 'Y', 'N', null, 999, 1, 'N', 'N', 'N', 'N', 0, 0, null, -1, 50, 0, null, 6)
,(50103, 'Platform', 'val1_money', 'val1_money', 'HLMoney', 'Y', 1, 'Y', 'N', null, 999, 1, 'N', 'N', 'N', 'N', 0, 0, null, -1, 50, 0, null, 6)
,(50104, 'Platform', 'val1_integer', 'val1_integer', 'HLNumber', 'Y', 1, 'Y', 'N', null, 999, 1, 'N', 'N', 'N', 'N', 0, 0, null, -1, 50, 0, null, 6)
,(50105, 'Platform', 'val1_string', 'val1_string', 'HLSearchList', 'Y', 1, 'Y', 'N', null, 999, 1, 'N', 'N', 'N', 'N', 0, 0, null, -1, 50, 0, null, 6)
,(50106, 'Platform', 'fk_val1_string', 'fk_val1_string', 'HLSearchList', 'Y', 1, 'Y', 'N', null, 999, 1, 'N', 'N', 'N', 'N', 0, 0, null, -1, 50, 0, null, 6)
,(50107, 'Platform', 'val1_dateonly', 'val1_dateonly', 'HLDate', 'Y', 1, 'Y', 'N', null, 999, 1, 'N', 'N', 'N', 'N', 0, 0, null, -1, 50, 0, null, 6)
,(50108, 'Platform', 'val1_timeonly', 'val1_timeonly', 'HLDate', 'Y', 1, 'Y', 'N', null, 999, 1, 'N', 'N', 'N', 'N', 0, 0, null, -1, 50, 0, null, 6)
,(50109, 'Platform', 'val1_timestamp', 'val1_timestamp', 'HLDate', 'Y', 1, 'Y', 'N', null, 999, 1, 'N', 'N', 'N', 'N', 0, 0, null, -1, 50, 0, null, 6)
,(50110, 'Platform', 'fk_metadataid', 'fk_metadataid', 'HLSearchList', 'Y', 1, 'Y', 'N', null, 999, 1, 'N', 'N', 'N', 'N', 0, 0, null, -1, 50, 0, null, 6)
,(50111, 'Platform', 'val_measureval_hlcount', 'val_measureval_hlcount', 'HLSearchList', 'Y', 1, 'Y', 'N', null, 999, 1, 'N', 'N', 'N', 'N', 0, 0, null, -1, 50, 0, null, 6)
,(50112, 'Platform', 'val_measureval_hlnumber', 'val_measureval_hlnumber', 'HLNumber', 'Y', 1, 'Y', 'N', null, 999, 1, 'N', 'N', 'N', 'N', 0, 0, null, -1, 50, 0, null, 6)
,(50113, 'Platform', 'val_measureval_hlmoney', 'val_measureval_hlmoney', 'HLMoney', 'Y', 1, 'Y', 'N', null, 999, 1, 'N', 'N', 'N', 'N', 0, 0, null, -1, 50, 0, null, 6)
,(50114, 'Platform', 'val_measureval_hldecimal', 'val_measureval_hldecimal', 'HLDecimal', 'Y', 1, 'Y', 'N', null, 999, 1, 'N', 'N', 'N', 'N', 0, 0, null, -1, 50, 0, null, 6)
,(50115, 'Platform', 'val_measureval_hlduration', 'val_measureval_hlduration', 'HLDuration', 'Y', 1, 'Y', 'N', null, 999, 1, 'N', 'N', 'N', 'N', 0, 0, null, -1, 50, 0, null, 6)
,(50116, 'Platform', 'val_measureval_hlage', 'val_measureval_hlage', 'HLAge', 'Y', 1, 'Y', 'N', null, 999, 1, 'N', 'N', 'N', 'N', 0, 0, null, -1, 50, 0, null, 6)
,(50117, 'Platform', 'val_measureval_hlpercentage', 'val_measureval_hlpercentage', 'HLNumber', 'Y', 1, 'Y', 'N', null, 999, 1, 'N', 'N', 'N', 'N', 0, 0, null, -1, 50, 0, null, 6)
,(50118, 'Platform', 'val_measureval_hlagedays', 'val_measureval_hlagedays', 'HLSearchList', 'Y', 1, 'Y', 'N', null, 999, 1, 'N', 'N', 'N', 'N', 0, 0, null, -1, 50, 0, null, 6)
,(50119, 'Platform', 'val1_hlbooleanTF', 'val1_hlbooleanTF', 'HLSearchList', 'Y', 1, 'Y', 'N', null, 999, 1, 'N', 'N', 'N', 'N', 0, 0, null, -1, 50, 0, null, 6)
,(50120, 'Platform', 'val1_hlbooleanYesNo', 'val1_hlbooleanYesNo', 'HLSearchList', 'Y', 1, 'Y', 'N', null, 999, 1, 'N', 'N', 'N', 'N', 0, 0, null, -1, 50, 0, null, 6)
,(50121, 'Platform', 'ts_rowupdated', 'ts_rowupdated', 'HLDate', 'Y', 1, 'Y', 'N', null, 999, 1, 'N', 'N', 'N', 'N', 0, 0, null, -1, 50, 0, null, 6)
,(50122, 'Platform', 'fk_updatedrow', 'fk_updatedrow', 'HLSearchList', 'Y', 1, 'Y', 'N', null, 999, 1, 'N', 'N', 'N', 'N', 0, 0, null, -1, 50, 0, null, 6)
,(50123, 'Platform', 'FormName', 'FormName', 'HLSearchList', 'Y', 1, 'Y', 'N', null, 999, 1, 'N', 'N', 'N', 'N', 0, 0, null, -1, 50, 0, null, 6)
,(50124, 'Platform', 'Radio Butons', 'Radio Butons', 'HLSearchList', 'Y', 1, 'Y', 'N', null, 999, 1, 'N', 'N', 'N', 'N', 0, 0, null, -1, 50, 0, null, 6)
,(50125, 'Platform', 'Text Widget', 'Text Widget', 'HLText', 'Y', 1, 'Y', 'N', null, 999, 1, 'N', 'N', 'N', 'N', 0, 0, null, -1, 50, 0, null, 6)
,(50126, 'Platform', 'Time Widget', 'Time Widget', 'HLDate', 'Y', 1, 'Y', 'N', null, 999, 1, 'N', 'N', 'N', 'N', 0, 0, null, -1, 50, 0, null, 6)
,(50127, 'Platform', 'DateTime Widget', 'DateTime Widget', 'HLDate', 'Y', 1, 'Y', 'N', null, 999, 1, 'N', 'N', 'N', 'N', 0, 0, null, -1, 50, 0, null, 6)
,(50128, 'Platform', 'Text Area Widget', 'Text Area Widget', 'HLText', 'Y', 1, 'Y', 'N', null, 999, 1, 'N', 'N', 'N', 'N', 0, 0, null, -1, 50, 0, null, 6)
,(50129, 'Platform', 'Single Select Widget', 'Parent Widget', 'HLList', 'Y', 1, 'Y', 'N', null, 999, 1, 'N', 'N', 'N', 'N', 0, 0, null, -1, 50, 0, null, 6)
,(50130, 'Platform', 'Multi Select Widget', 'Parent Widget', 'HLList', 'Y', 1, 'Y', 'N', null, 999, 1, 'N', 'N', 'N', 'N', 0, 0, null, -1, 50, 0, null, 6)
)as data(FieldKey, CategoryName, FieldName, FieldDesc, DataType, DisplayInPalette, Available, Filterable, Measurable, FunctionNameText, CategoryDisplayOrder, FieldDisplayOrder, ShowInUserSettings, ShowUserSettingsFilter, ShowInManagerUserSettings, AddNewVUDefault, ScaleId, RankOrganizer, FunctionName, Cardinality, DisplayRows, IsPii, DeletedOn, fk_CategoryId)
where not exists(select * from DBO.METADATAPALETTECONFIGURATION where data.FieldKey=DBO.METADATAPALETTECONFIGURATION.FieldKey);


--Insert records into DBO.METADATADRILLTHRUSET
insert into dbo.MetaDataDrillThruSet(Id, HLSysType, Name, FactGroupName, DrillThruType, FromTableQuery, DefaultAliasName, isDefault, CreatedOn, LastUpdatedOn, SortColumns, Visible, RenderMode, AdditionalButtons, isSearchAllowed, isColumnSearchAllowed, DeletedOn, fk_FactTable)
select * from (values 
(50100, 'DTForms', 'FormsTest Drill', 'Platform', 'FormsTest', 'z_sys_bootstrap_tester', null, 1,  GETDATE(), GETDATE(), 'zbt.[_bigkey] desc', 1, 1, null, 0, 1, null, 34))
as data(Id, HLSysType, Name, FactGroupName, DrillThruType, FromTableQuery, DefaultAliasName, isDefault, CreatedOn, LastUpdatedOn, SortColumns, Visible, RenderMode, AdditionalButtons, isSearchAllowed, isColumnSearchAllowed, DeletedOn, fk_FactTable)
where not exists(select * from dbo.MetaDataDrillThruSet where data.Id=dbo.MetaDataDrillThruSet.Id and data.name=dbo.MetaDataDrillThruSet.name)

--Insert records into DBO.METADATADRILLTHRUSETCOLUMN
insert into dbo.MetaDataDrillThruSetColumn(MetaDataDrillThruSetId, MetaDataId, DataType, FieldName, DisplayOrder, CreatedOn, LastUpdatedOn, TableName, ColumnName, EmptyColor, hideInDrillThru, storedProcedureToFetchTargetObject, APIContext, JavascriptTarget, JavascriptTargetParams, EncryptforMDSCId, AllowedPrivileges, DisplayTruncateColumn, fk_ocvid, DeletedOn, fk_TableName)
select * from(values 
 (50100, 50101, null, 'ts_Rowcreated', 5,  GETDATE(), GETDATE(), null, null, null, null, null, null, null, null, null, null, 1, -1, null, 34)
,(50100, 50123, null, 'FormName', 10,  GETDATE(), GETDATE(), null, null, null, null, null, null, '$baseurl/ux/index.html#FormsEngine', 'formName=$FormName$&dataObjectId=1', null, null, 0, -1, null, 34)
,(50100, 50102, null, 'val1_decimal', 15,  GETDATE(), GETDATE(), null, null, null, null, null, null, null, null, null, null, 1, -1, null, 34)
,(50100, 50103, null, 'val1_money', 20,  GETDATE(), GETDATE(), null, null, null, null, null, null, null, null, null, null, 1, -1, null, 34)
,(50100, 50104, null, 'val1_integer', 25,  GETDATE(), GETDATE(), null, null, null, null, null, null, null, null, null, null, 1, -1, null, 34)
,(50100, 50105, null, 'val1_string', 30,  GETDATE(), GETDATE(), null, null, null, null, null, null, null, null, null, null, 1, -1, null, 34)
,(50100, 50106, null, 'fk_val1_string', 35,  GETDATE(), GETDATE(), null, null, null, null, null, null, null, null, null, null, 1, -1, null, 34)
,(50100, 50107, null, 'val1_dateonly', 40,  GETDATE(), GETDATE(), null, null, null, null, null, null, null, null, null, null, 1, -1, null, 34)
,(50100, 50108, null, 'val1_timeonly', 45,  GETDATE(), GETDATE(), null, null, null, null, null, null, null, null, null, null, 1, -1, null, 34)
,(50100, 50109, null, 'val1_timestamp', 50,  GETDATE(), GETDATE(), null, null, null, null, null, null, null, null, null, null, 1, -1, null, 34)
,(50100, 50110, null, 'fk_metadataid', 55,  GETDATE(), GETDATE(), null, null, null, null, null, null, null, null, null, null, 1, -1, null, 34)
,(50100, 50111, null, 'val_measureval_hlcount', 60,  GETDATE(), GETDATE(), null, null, null, null, null, null, null, null, null, null, 1, -1, null, 34)
,(50100, 50112, null, 'val_measureval_hlnumber', 65,  GETDATE(), GETDATE(), null, null, null, null, null, null, null, null, null, null, 1, -1, null, 34)
,(50100, 50113, null, 'val_measureval_hlmoney', 70,  GETDATE(), GETDATE(), null, null, null, null, null, null, null, null, null, null, 1, -1, null, 34)
,(50100, 50114, null, 'val_measureval_hldecimal', 75,  GETDATE(), GETDATE(), null, null, null, null, null, null, null, null, null, null, 1, -1, null, 34)
,(50100, 50115, null, 'val_measureval_hlduration', 80,  GETDATE(), GETDATE(), null, null, null, null, null, null, null, null, null, null, 1, -1, null, 34)
,(50100, 50116, null, 'val_measureval_hlage', 85,  GETDATE(), GETDATE(), null, null, null, null, null, null, null, null, null, null, 1, -1, null, 34)
,(50100, 50117, null, 'val_measureval_hlpercentage', 90,  GETDATE(), GETDATE(), null, null, null, null, null, null, null, null, null, null, 1, -1, null, 34)
,(50100, 50118, null, 'val_measureval_hlagedays', 95,  GETDATE(), GETDATE(), null, null, null, null, null, null, null, null, null, null, 1, -1, null, 34)
,(50100, 50119, null, 'val1_hlbooleanTF', 100,  GETDATE(), GETDATE(), null, null, null, null, null, null, null, null, null, null, 1, -1, null, 34)
,(50100, 50120, null, 'val1_hlbooleanYesNo', 105,  GETDATE(), GETDATE(), null, null, null, null, null, null, null, null, null, null, 1, -1, null, 34)
,(50100, 50121, null, 'ts_rowupdated', 110,  GETDATE(), GETDATE(), null, null, null, null, null, null, null, null, null, null, 1, -1, null, 34)
,(50100, 50122, null, 'fk_updatedrow', 115,  GETDATE(), GETDATE(), null, null, null, null, null, null, null, null, null, null, 1, -1, null, 34)
,(50100, 50100, null, '_bigkey', 0,  GETDATE(), GETDATE(), 'z_sys_bootstrap_tester', '_bigKey', null, null, null, null, 'FoundationsJSTargetGenericObjectViewer', '{{""key"": $_BigKey$, ""title"": ""Test Form Details""}}', null, null, 1, 6, null, 34)
)as data(MetaDataDrillThruSetId, MetaDataId, DataType, FieldName, DisplayOrder, CreatedOn, LastUpdatedOn, TableName, ColumnName, EmptyColor, hideInDrillThru, storedProcedureToFetchTargetObject, APIContext, JavascriptTarget, JavascriptTargetParams, EncryptforMDSCId, AllowedPrivileges, DisplayTruncateColumn, fk_ocvid, DeletedOn, fk_TableName)
where not exists(select * from dbo.MetaDataDrillThruSetColumn where data.MetaDataId=dbo.MetaDataDrillThruSetColumn.MetaDataId and data.FieldName=dbo.MetaDataDrillThruSetColumn.FieldName and data.MetaDataDrillThruSetId=dbo.MetaDataDrillThruSetColumn.MetaDataDrillThruSetId);


--Insert records into DBO.OCVSETTINGS
insert into dbo.OCVSettings(Name, Description, StoredProcedure, AllowedPrivileges, StoredProcParams, IsSearchable, MenuDisplayOrder)
select * from(values 
 ('TestForm', 'Test Form', 'Forms_OCV_Test_Forms', null, null, 0, -1)
,('GetFormDetails', 'FormDetails', 'GetFormDetails', null, null, 0, -1)
,('FindForm', 'Find Form', 'FindForm', null, null, 0, -1))
as data(Name, Description, StoredProcedure, AllowedPrivileges, StoredProcParams, IsSearchable, MenuDisplayOrder)
where not exists(select * from DBO.OCVSETTINGS where data.name=DBO.OCVSETTINGS.Name and data.StoredProcedure=DBO.OCVSETTINGS.StoredProcedure);



--Insert records into DBO.METADATAFORMS FP-9257 adding Isglobal insertion in script

insert into dbo.MetaDataForms(_FormConfigId, FormName, TableName, Description, StatusTable_fk, WorkFlowTable, FilterOn, FieldMapTable, FieldAuditsTable, SQLHelper, AdditionalJsFiles,IsGlobal)
select * from(values 
 (1, 'Test_Form', 'z_sys_bootstrap_tester', 'Test Protocol Form', 'fk_formreport_status', 'z_fact_form_workflow', 'formId', 'z_fact_formfieldMap', 'z_fact_formfieldMapAudits', null, '[]',1)
) as Data(_FormConfigId, FormName, TableName, Description, StatusTable_fk, WorkFlowTable, FilterOn, FieldMapTable, FieldAuditsTable, SQLHelper, AdditionalJsFiles,IsGlobal)
where not exists(select * from dbo.MetaDataForms where data._FormConfigId=dbo.MetaDataForms._FormConfigId );





--Insert records into DBO.METADATAFORMSFIELDS

insert into dbo.MetaDataFormsFields(fk_FormConfigId, fk_MetaDataField, fk_Widget, FieldName, fk_formsection, DefaultValue, Validator, Required, Help, Audit, emptyfield, multiple, DisplayOrder, Speciality)
select * from(values
 (1, 50124, 2, 'Radio Butons', null, null, null, 0, null, 0, null, 0, 10, 'Test_radio')
,(1, 50100, 19, 'Key', null, null, null, 0, null, 0, null, 0, -1, null)
,(1, 50125, 1, 'Text Widget', null, null, null, 0, null, 0, null, 0, 15, null)
,(1, 50126, 3, 'Time Widget', null, null, null, 0, null, 0, null, 0, 20, null)
,(1, 50127, 4, 'DateTime Widget', null, null, null, 0, null, 0, null, 0, 25, null)
,(1, 50128, 5, 'TextArea Widget', null, null, null, 0, null, 0, null, 0, 30, null)
,(1, 50129, 8, 'Single Select Widget', null, null, null, 0, null, 1, null, 0, 35, 'Test_SingleSelect')
,(1, 50130, 9, 'Multi Select Widget', null, null, null, 0, null, 1, null, 0, 40, 'Test_MulltiSelect')) 
as data(fk_FormConfigId, fk_MetaDataField, fk_Widget, FieldName, fk_formsection, DefaultValue, Validator, Required, Help, Audit, emptyfield, multiple, DisplayOrder, Speciality)
where not exists(select * from dbo.MetaDataFormsFields where data.fk_FormConfigId=dbo.MetaDataFormsFields.fk_FormConfigId and data.fk_MetaDataField=dbo.MetaDataFormsFields.fk_MetaDataField)
;

--Insert records into dbo.MetaDataFormsLayout
insert into dbo.MetaDataFormsLayout(fk_FormConfigId, Template, TitleBgColor)
select * from(values
 (1, 'ProtocolForm', 'orange'))
 as data(fk_FormConfigId, Template, TitleBgColor)
 where not exists(select * from dbo.MetaDataFormsLayout where data.fk_FormConfigId=dbo.MetaDataFormsLayout.fk_FormConfigId)
;


--Insert records into DBO.METADATAFORMSOCVMAP

insert into dbo.MetaDataFormsOCVMap(fk_FormConfigId, fk_ocvId)
select * from(values
 (1, 4))
 as data(fk_FormConfigId, fk_ocvId)
 where not exists(select * from dbo.MetaDataFormsOCVMap where data.fk_FormConfigId=dbo.MetaDataFormsOCVMap.fk_FormConfigId)
;




--Insert records into DBO.METADATAFORMSWIDGETS

insert into dbo.MetaDataFormsWidgets(Type)
select * from(values 
 ('text')
,('radio')
,('time')
,('datetime-local')
,('textarea')
,('checkBoxGroup')
,('separator')
,('single-select-dropdown')
,('multi-select-dropdown')
,('custom')
,('checkbox')
,('note')
,('select')
,('range')
,('readonly')
,('generic_button')
,('custom_button')
,('radioselect'))
as data(Type)
where not exists(select * from dbo.MetaDataFormsWidgets where data.Type=dbo.MetaDataFormsWidgets.Type)

;

--Insert records into DBO.METADATAFORMSWORKFLOWS

insert into dbo.MetaDataFormsWorkflows( WorkflowName, StoredProcedure, Available)
select * from(values
 ('Default', 'Forms_Workflow_Default', 1))
 as data( WorkflowName, StoredProcedure, Available)
where not exists(select * from dbo.MetaDataFormsWorkflows where data.WorkflowName=dbo.MetaDataFormsWorkflows.WorkflowName and data.StoredProcedure=dbo.MetaDataFormsWorkflows.StoredProcedure)
;




--Insert records into DBO.OCVDISPLAYCONFIG

insert into dbo.OCVDisplayConfig(fk_ocvid, OCVType, SectionDisplayOrder, SectionName, ProcName, ProcPars, Available, FixedSection, LastUpdated, Comments)
select * from(values 
 (-1, 'TestForm', 10, 'TestForm Details', 'GetFormDetails', null, 1, 1, GETDATE(), null))
 as data(fk_ocvid, OCVType, SectionDisplayOrder, SectionName, ProcName, ProcPars, Available, FixedSection, LastUpdated, Comments)
 where not exists(select * from dbo.OCVDisplayConfig where data.OCVType=dbo.OCVDisplayConfig.OCVType and data.ProcName=dbo.OCVDisplayConfig.ProcName)
;


--Insert records into DBO.Z_DIM_FORMREPORT_STATUS

set identity_insert z_dim_FormReport_status on
insert into dbo.z_dim_FormReport_status(_key,FriendlyName, ETLMatchValue, ETLOutputKey, Available, Description, ReassignButton, FormType, ts_RowCreated)
select * from(values  
 (1,'Button 1', 'Button 1', 1, 1, null, 0, 0, GETDATE())
,(2,'Button 2', 'Button 2', 2, 1, null, 0, 0, GETDATE()))
as data(_key,FriendlyName, ETLMatchValue, ETLOutputKey, Available, Description, ReassignButton, FormType, ts_RowCreated)
where not exists(select * from dbo.z_dim_FormReport_status where data.FriendlyName=dbo.z_dim_FormReport_status.FriendlyName)
set identity_insert z_dim_FormReport_status off
;

Declare @button1 int = (Select _key from z_dim_FormReport_status where FriendlyName = 'Button 1')
Declare @button2 int = (Select _key from z_dim_FormReport_status where FriendlyName = 'Button 2')

Update z_dim_FormReport_status
	set ETLOutputKey = _key

--Insert records into DBO.METADATAFORMSBUTTONS

insert into dbo.MetaDataFormsButtons(fk_FormConfigId, fk_formStatusId, fk_workflow, Available, displayorder)
select * from(values 
 (1, @button1, 1, 1, 1)
,(1, @button2, 1, 1, 2)) as data(fk_FormConfigId, fk_formStatusId, fk_workflow, Available, displayorder)
where not exists(select * from dbo.MetaDataFormsButtons where data.fk_FormConfigId=dbo.MetaDataFormsButtons.fk_FormConfigId and data.fk_formStatusId=dbo.MetaDataFormsButtons.fk_formStatusId)
;


--Insert records into DBO.METADATAFORMSROLESBUTTONMAP

insert into dbo.MetaDataFormsRolesButtonMap(fk_RoleId, fk_WorkflowStatus)
select * from(values
 (0, @button1)
,(0, @button2)) as data(fk_RoleId, fk_WorkflowStatus)
where not exists(select * from dbo.MetaDataFormsRolesButtonMap where data.fk_RoleId=dbo.MetaDataFormsRolesButtonMap.fk_RoleId and data.fk_WorkflowStatus=dbo.MetaDataFormsRolesButtonMap.fk_WorkflowStatus)

;
--Insert records into DBO.Z_DIM_TEST_PROTOCOLLIST

insert into dbo.z_dim_Test_ProtocolList(FriendlyName, ETLMatchValue, ETLOutputKey, FormSection, Speciality, Available, DisplayOrder, ts_RowCreated)
select * from(values 
 ('Unknown', 'Unknown', -1, null, null, 1, -1, GETDATE())
,('Reserved', 'Reserved', 0, null, null, 1, 0,  GETDATE())
,('Radio Button 1', 'Radio Button 1', 1, null, 'Test_radio', 1, 10, GETDATE())
,('Radio Button 2', 'Radio Button 2', 2, null, 'Test_radio', 1, 20, GETDATE())
,('A', 'A', 3, null, 'Test_SingleSelect', 1, 1,   GETDATE())
,('B', 'B', 4, null, 'Test_SingleSelect', 1, 2,   GETDATE())
,('C', 'C', 5, null, 'Test_SingleSelect', 1, 2,   GETDATE())
,('AA', 'AA', 6, null, 'Test_MulltiSelect', 1, 1, GETDATE())
,('BB', 'BB', 7, null, 'Test_MulltiSelect', 1, 2, GETDATE())
,('CC', 'CC', 8, null, 'Test_MulltiSelect', 1, 3, GETDATE()))
as data(FriendlyName, ETLMatchValue, ETLOutputKey, FormSection, Speciality, Available, DisplayOrder, ts_RowCreated)
where not exists(select * from dbo.z_dim_Test_ProtocolList where data.FriendlyName=dbo.z_dim_Test_ProtocolList.FriendlyName)
;


--Insert records into DBO.Z_MAP_PROTOCOL_SITE

insert into dbo.z_map_Protocol_Site(siteCode, fk_protocol_item, FieldKey, ts_rowcreated)
select * from(values 
 (999, 1, 50124, GETDATE())
,(999, 2, 50124, GETDATE())
,(999, 3, 50129, GETDATE())
,(999, 4, 50129, GETDATE())
,(999, 5, 50129, GETDATE())
,(999, 6, 50130, GETDATE())
,(999, 7, 50130, GETDATE())
,(999, 8, 50130, GETDATE()))
as data(siteCode, fk_protocol_item, FieldKey, ts_rowcreated)
where not exists(select * from dbo.z_map_Protocol_Site where data.siteCode=dbo.z_map_Protocol_Site.siteCode and data.fk_protocol_item=dbo.z_map_Protocol_Site.fk_protocol_item and data.FieldKey=dbo.z_map_Protocol_Site.FieldKey)
;

--Insert records into DBO.Z_SYS_BOOTSTRAP_TESTER
insert into dbo.z_sys_bootstrap_tester(ts_rowcreated, val1_decimal, val1_money, val1_integer, val1_string, fk_val1_string, val1_dateonly, val1_timeonly, val1_timestamp, fk_metadataid, val_measureval_hlcount, val_measureval_hlnumber, val_measureval_hlmoney, val_measureval_hldecimal, val_measureval_hlduration, val_measureval_hlage, val_measureval_hlpercentage, val_measureval_hlagedays, val1_hlbooleanTF, val1_hlbooleanYesNo, ts_rowupdated, fk_updatedrow, FormName, Available, ts_last_modified, fk_formreport_status, fk_lastupdatedby, flag_readonly, fk_latest_comment, fk_BigKey)
select * from(values  
 (GETDATE(), null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, 'Test_Form', 1, GETDATE(), 1, 1, 0, '31', null))
 as data(ts_rowcreated, val1_decimal, val1_money, val1_integer, val1_string, fk_val1_string, val1_dateonly, val1_timeonly, val1_timestamp, fk_metadataid, val_measureval_hlcount, val_measureval_hlnumber, val_measureval_hlmoney, val_measureval_hldecimal, val_measureval_hlduration, val_measureval_hlage, val_measureval_hlpercentage, val_measureval_hlagedays, val1_hlbooleanTF, val1_hlbooleanYesNo, ts_rowupdated, fk_updatedrow, FormName, Available, ts_last_modified, fk_formreport_status, fk_lastupdatedby, flag_readonly, fk_latest_comment, fk_BigKey)
where not exists(select * from dbo.z_sys_bootstrap_tester where data.FormName=dbo.z_sys_bootstrap_tester.FormName)
;

";
                // Runs the seed after IsGlobal is known to exist, since the MetaDataForms insert
                // names that column. Inside the script, the status rows are written with
                // IDENTITY_INSERT on and explicit keys 1 and 2. The unfiltered UPDATE then sets
                // ETLOutputKey equal to _key on every status row. Button and role-map rows take
                // their keys from @button1 and @button2, which are read back by FriendlyName, so
                // they point at the real rows even when those rows already existed under other
                // keys. getReportStatus and Forms_SubProc_Workflow both match statuses on
                // ETLOutputKey.
                Query(qry);

                // App_DataMapperTools is touched only when that table exists. Without it, the two
                // forms-data tools are not registered, but the procedures they name are still
                // created below.
                if (SchemaInitDAL.check_table_exist("App_DataMapperTools"))
                {
                    // ALTER text handed to check_add_column together with the table and column it
                    // is meant for.
                    string qry1 = @"ALTER TABLE [dbo].[App_DataMapperTools]
                                      ADD HelpText nvarchar(max) null;";

                    SchemaInitDAL.check_add_column("App_DataMapperTools", "HelpText", qry1);
                    // Registers the read tool with an explicit Id of 99. An identity column
                    // accepts an explicit value only between SET IDENTITY_INSERT ON and OFF, so
                    // both statements sit in the same string. The last three values fill
                    // Available, AccessType and isHidden.
                    string qry2 = "SET IDENTITY_INSERT App_DataMapperTools ON;\r\n" +
                "                INSERT INTO App_DataMapperTools (Id,Guid, Name, Description, StoredProc,Available, AccessType,isHidden)\r\n" +
              "\t\t        VALUES(" + 99 + ",'EC66A1B9-626D-4BAA-BB72-CCE1856FC33F', 'FormsEngine Get Forms Data', 'Get Forms Data'," +
              "'DataMapperTools_GetFormsData', \r\n" +
                        "                        '1', 1, 0);SET IDENTITY_INSERT App_DataMapperTools OFF;";
                    // The duplicate check is keyed on StoredProc. An existing row for
                    // DataMapperTools_GetFormsData blocks this insert whatever Id that row has.
                    SchemaInitDAL.check_insert_row_exist("App_DataMapperTools", "StoredProc", "DataMapperTools_GetFormsData", qry2);
                  // Same pattern for the write tool, reusing qry2 with Id 100 and
                  // DataMapperTools_PostFormsData.
                  qry2 = "SET IDENTITY_INSERT App_DataMapperTools ON;\r\n" +
                "                INSERT INTO App_DataMapperTools (Id,Guid, Name, Description, StoredProc,Available, AccessType,isHidden)\r\n" +
              "\t\t        VALUES(" + 100 + ",'F9B20E73-D629-4C04-9A33-9919341F0C34', 'FormsEngine Post Forms Data', 'Post Forms Data'," +
              "'DataMapperTools_PostFormsData',\r\n" +
                        "                        '1',1,0);SET IDENTITY_INSERT App_DataMapperTools OFF;";
                    // Matched on its own StoredProc value, so the two rows are checked
                    // independently and either can be inserted without the other.
                    SchemaInitDAL.check_insert_row_exist("App_DataMapperTools", "StoredProc", "DataMapperTools_PostFormsData", qry2);                  
                }

                // For each field, GetFormsData picks one of two queries. When the field's table is
                // not a dimension, or its resolved fact table differs from its own table, it joins
                // the field table to the fact table on FactTableJoinKey. It then reads the
                // converted column for the newest tester row and joins the values with commas.
                // Otherwise it reads the column from dimension rows whose keys appear in
                // FieldMapTable under fk_ObjectLocator = FilterOn and metaDataId = the field, and
                // joins those with pipes. STUFF(...,1,1,'') drops the leading separator, so ,a,b
                // becomes a,b.
                if (!SchemaInitDAL.check_sub_procedure_exist("DataMapperTools_GetFormsData"))
                {
                    // Read side of the data-mapper tool. OPENJSON turns @payLoad into a row
                    // holding key, action, data.FormConfigId, data.FieldMapTable and
                    // data.FilterOn, and the procedure acts only when action is read in any letter
                    // case. It first returns a one-row set containing AttributeList,Data. It then
                    // joins the form's fields to palette, field and table metadata, runs one
                    // dynamic query per field, and returns FieldId, FieldName and the concatenated
                    // FieldValue. Fact values come from the row with the largest _bigkey in
                    // z_sys_bootstrap_tester, not from a key in the payload.
                    qry = @"CREATE PROCEDURE [dbo].[DataMapperTools_GetFormsData] 
	                @payLoad nvarchar(MAX)
                AS
                BEGIN
	                create table #tmp_proc(_key int,[Action] nvarchar(1024),[formConfigId] int, siteName nvarchar(1024),modality nvarchar(1024),FieldMapTable nvarchar(1024),FilterOn varchar(1024))
	                INSERT #tmp_proc (_key, [Action],[formConfigId],[siteName], [modality], [FieldMapTable],FilterOn)  SELECT * FROM OpenJson(@payLoad)
                WITH (_key VARCHAR(100) '$.key',
                [Action] nvarchar(1024) '$.action',
                [formConfigId] varchar(100) '$.data.FormConfigId',
                [StatusTable_fk] nvarchar(1024) '$.data.StatusTable_fk',
                [WorkFlowTable] nvarchar(1024) '$.data.WorkFlowTable',
                FieldMapTable nvarchar(1024) '$.data.FieldMapTable',
                FilterOn varchar(1024) '$.data.FilterOn'
                ) As jsonValues

                Declare @formConfigId as int
                Declare @action as varchar(48)
                Declare @siteName as varchar(48)
                Declare @Modality as varchar(48)
                Declare @FilterOn as varchar(48)
                Declare @FieldMapTable as varchar(48)
                Declare @ProtocolType as varchar(48)
                Declare @Error as varchar(1024)



                select @action=tp.[Action],@formConfigId=tp.[formConfigId], @siteName=tp.[siteName],@Modality=tp.modality,@FieldMapTable=tp.FieldMapTable ,@FilterOn=tp.FilterOn from #tmp_proc tp

                if LOWER(@action) = 'read'
                begin
                select 'AttributeList,Data'
                --declare @parentField table([Column] varchar(48))
                --insert into @parentField values('FieldName')

                --Select [fk_MetaDataField] as FieldId,[FieldName],[DefaultValue] from MetaDataFormsFields MDFF where MDFF.fk_FormConfigId=@formConfigId

                create table #tmp_Metadata(FieldKey varchar(48),DataType varchar(48),TableType nvarchar(1024),DefaultValue nvarchar(1024), FieldName nvarchar(1024),ColumnName nvarchar(1024),TableName nvarchar(1024),PrimaryKeyName nvarchar(1024),AliasName nvarchar(1024)
                ,FactTableName nvarchar(1024),FactTableName_PK nvarchar(1024),FactTableAliasName nvarchar(1024),FactTableJoinKey nvarchar(1024),SqlFilter nvarchar(1024),DimensionTableJoinKey nvarchar(1024)
                )
	                INSERT #tmp_Metadata (FieldKey,DataType,TableType ,DefaultValue , FieldName ,ColumnName ,TableName ,PrimaryKeyName ,AliasName 
                ,FactTableName ,FactTableName_PK ,FactTableAliasName ,FactTableJoinKey ,SqlFilter ,DimensionTableJoinKey
                )

                SELECT distinct
                                       
                                                        MDFF.fk_MetaDataField as FieldKey,
														LTRIM(RTRIM(M.DataType)) as DataType,
										                 MT.TableType as TableType,
										                MDFF.DefaultValue,
                                                        LTRIM(RTRIM(MDFF.FieldName)) as FieldName, 
                                                        LTRIM(RTRIM(MF.ColumnName)) as ColumnName,
                                                        LTRIM(RTRIM(MT.TableName)) as TableName,
                                                        LTRIM(RTRIM(MT.PrimaryKeyName)) as PrimaryKeyName, 

                                                        LTRIM(RTRIM(isnull(MF.AliasName,MT.AliasName))) as AliasName,
                                                       LTRIM(RTRIM(isnull(MTF.TableName, MF.TableName))) as FactTableName,
	                                                    LTRIM(RTRIM(isnull(MTF.PrimaryKeyName, MT.PrimaryKeyName))) as FactTableName_PK,
                                                        LTRIM(RTRIM(isnull(MTF.AliasName, MT.AliasName))) as FactTableAliasName,
	                                                    LTRIM(RTRIM(isnull(MF.FactTableJoinKey, MT.PrimaryKeyName))) as FactTableJoinKey,
                                                        LTRIM(RTRIM(MF.SqlFilter)) as SqlFilter,

                                        
                                                        LTRIM(RTRIM(isnull(MF.DimensionTableJoinKey, MT.PrimaryKeyName))) as DimensionTableJoinKey
                                                        FROM MetaDataFormsFields MDFF 
														                Left join MetaDataPaletteConfiguration M on M.FieldKey= MDFF.fk_MetaDataField 
                                                    left join MetaDataField MF  on MF.FieldKey = M.FieldKey
                                                    left join MetaDataTable MT on UPPER(LTRIM(RTRIM(MT.TableName))) = UPPER(LTRIM(RTRIM(MF.TableName)))
                                                    left join MetaDataTable MTF on UPPER(LTRIM(RTRIM(MTF.TableName))) = UPPER(LTRIM(RTRIM(MF.FactTableName)))
										
                                                    WHERE MDFF.fk_FormConfigId=@formConfigId

		                --select * from #tmp_Metadata tpm

		                create table #tmp_GetForms(FieldId varchar(48),FieldName varchar(1024),FieldValue nvarchar(MAX))
	
		
		                DECLARE @FieldKey varchar(48);
		                DECLARE @FieldValue as nvarchar(MAX);
		                DECLARE @FieldName varchar(1024);
		                DECLARE @TableType varchar(48);
						DECLARE @DataType varchar(48);
		                DECLARE @AliasName varchar(48);

		                DECLARE @ColumnName varchar(48);

						DECLARE @FactColumnName varchar(2096);
		                DECLARE @TableName varchar(48);

		                DECLARE @FactTableName varchar(48);
		                DECLARE @FactTableJoinKey varchar(48);
		                DECLARE @PrimaryKeyName varchar(48);

		                DECLARE @SqlFilter nvarchar(1024);
		                DECLARE @FactTableName_PK varchar(48);

		                Declare @sql nvarchar(max)
		                Declare @dimsql nvarchar(max)
						Declare @FilterOnNew int = (Select max(_bigkey) from z_sys_bootstrap_tester)

		                declare @and varchar(8)
		                DECLARE load_cursor CURSOR LOCAL FOR 
		                select FieldKey, DataType, FieldName, TableType, AliasName, ColumnName, TableName, FactTableName, FactTableJoinKey, PrimaryKeyName, SQLFilter,FactTableName_PK from #tmp_Metadata tpm

		                OPEN load_cursor 
		                FETCH NEXT FROM load_cursor INTO @FieldKey,@DataType,@FieldName,@TableType, @AliasName, @ColumnName, @TableName, @FactTableName, @FactTableJoinKey, @PrimaryKeyName, @SQLFilter,@FactTableName_PK
		                WHILE @@FETCH_STATUS = 0
		                BEGIN

		                --select @FieldKey,@TableType, @AliasName, @ColumnName, @TableName, @FactTableName, @FactTableJoinKey, @PrimaryKeyName, @SQLFilter,@FactTableName_PK
		                set @AliasName= case when @AliasName='' then 'dm' else @AliasName END 
			

		                set @and = case when ISNULL(@SqlFilter,'') != '' then ' and ' else ''  END 

		                declare @FieldValue1 table(FieldValue nvarchar(MAX))


						set @FactColumnName = case when @ColumnName = 'val1_timeonly' and @DataType='HLDate' then ('CONVERT(varchar(5),'+@AliasName+'.'+@ColumnName+',127)')	
													when @DataType='HLDate' then ('CONVERT(varchar,FORMAT ('+@AliasName+'.'+@ColumnName+',''yyyy-MM-dd hh:mm:ss tt''))' ) 
													else 'CONVERT(varchar,'+@AliasName+'.'+@ColumnName+')' end
	--					set @FactColumnName = case when @DataType='HLNumber' then ('CONVERT(varchar,FORMAT ('+@AliasName+'.'+@ColumnName+',''hh:mm''))' ) else 'CONVERT(varchar,'+@AliasName+'.'+@ColumnName+')' end
						
						--select @FactColumnName
		                set @sql = N'SELECT @FieldValue=STUFF(('+'SELECT distinct '',''+'+@FactColumnName+'  FROM '+@TableName+' '+@AliasName+
                                      ' inner join '+@FactTableName+' filteralias on filteralias.'+@FactTableJoinKey+'  = '+@AliasName+ '.' + @PrimaryKeyName+
                                        ' WHERE '+ISNULL(@AliasName+'.'+@SqlFilter,'') +@and + @AliasName + '.'+'Available = 1' +
						
                                              ' And filteralias.' + @FactTableName_PK+'='+cast(@FilterOnNew as varchar(150))+' FOR XML PATH(''''), TYPE).value(''.'', ''VARCHAR(MAX)''),1,1,'''')'


						--select @sql   FOR XML PATH(''), TYPE).value('.', 'VARCHAR(MAX)'),1,1,'')
		                set @dimsql = N'SELECT @FieldValue=STUFF(('+'SELECT distinct ''|''+'+@AliasName+'.'+@ColumnName+' FROM '+@TableName+' '+@AliasName+' WHERE '+ISNULL(@SqlFilter,'') +@and + @AliasName + '.'+'Available = 1' +' And ' +@AliasName  + '.' +@PrimaryKeyName+' IN (SELECT keyValue from  '+QUOTENAME(@FieldMapTable)+'  MDFFM where MDFFM.fk_ObjectLocator=@FilterOn And MDFFM.metaDataId='+@FieldKey+')FOR XML PATH(''''), TYPE).value(''.'', ''VARCHAR(MAX)''),1,1,'''')'
		

		                set @sql = case when @TableType != 'dimension' OR @FactTableName != @TableName then @sql else @dimsql END;

		         --       print @sql;

						--select @sql,@tableType

		                EXEC sp_executesql @sql,N'@FieldValue nvarchar(MAX) OUTPUT, @FilterOn varchar(48)',@FieldValue=@FieldValue OUT, @FilterOn=@FilterOn
		                --print @sql;
		
		                --exec (@sql)
	                --	select @FieldValue
	                --	select @FieldValue
		                INSERT #tmp_GetForms (FieldId,FieldName,FieldValue)
		                SELECT @FieldKey , @FieldName,@FieldValue
						
						set @FieldValue= NULL
		                FETCH NEXT FROM load_cursor INTO @FieldKey,@DataType,@FieldName, @TableType, @AliasName, @ColumnName, @TableName, @FactTableName, @FactTableJoinKey, @PrimaryKeyName, @SQLFilter,@FactTableName_PK
		
		                END

		                select * from #tmp_GetForms

		                drop table #tmp_GetForms
		                drop table #tmp_Metadata

                return
                end


                END";
                    // Worked cases from the seed data. Field 50100 lives in
                    // z_sys_bootstrap_tester, marked Fact, so it takes the comma path, joined to
                    // itself on _bigkey. Field 50129 lives in z_dim_Test_ProtocolList, marked
                    // Dimension with no FactTableName, so its fact table falls back to the same
                    // table and it takes the pipe path. HLDate values are formatted as yyyy-MM-dd
                    // hh:mm:ss tt. val1_timeonly keeps the first five characters of style 127, so
                    // 14:05:30 becomes 14:05. An alias equal to the empty string becomes dm.
                    Query(qry);
                }

                // Per field, PostFormsData first looks up a key for the submitted value. Fact-side
                // fields update the fact table's join column to the key of the row whose column
                // equals the value; for HLDate fields the value is written directly into the
                // newest tester row instead. Before that, single quotes are stripped from the
                // value, and an empty string, the text NULL or a real NULL all become the SQL
                // literal NULL. Dimension fields look up the key by value among rows with
                // Available = 1.
                if (!SchemaInitDAL.check_sub_procedure_exist("DataMapperTools_PostFormsData"))
                {
                    // Write side of the data-mapper tool. OPENJSON expands the payload into one
                    // row per field value: formFields is opened as an array, and each field's
                    // FieldName and FieldValue arrays are opened again with OUTER APPLY. A
                    // FieldValue array with three entries therefore yields three rows for that
                    // field, and a field with no values still yields one. On action post, the
                    // procedure deletes the object's rows with deleted = 0 from FieldMapTable and
                    // stamps ts_rowupdated on the newest tester row. It then inserts a new tester
                    // row whose fk_bigkey points back at that row; @bigkey was read before the
                    // insert, so it still names the older row.
                    qry = @"CREATE PROCEDURE [dbo].[DataMapperTools_PostFormsData] 
                             @payLoad nvarchar(MAX)
                            AS

                            BEGIN

                                create table #tmp_ffields(_key int,[Action] nvarchar(1024),[formConfigId] int,[formId] int, [formStatus] nvarchar(1024),[formComment] nvarchar(1024),FieldMapTable nvarchar(1024),TableName nvarchar(1024),FieldAuditsTable nvarchar(1024),FilterOn varchar(1024),userId int, ffields nvarchar(max),FieldId int,FieldDatatype nvarchar(1024), fname nvarchar(max), FieldName nvarchar(max), val nvarchar(MAX),Fieldvalue nvarchar(MAX))
	                            INSERT #tmp_ffields (_key, [Action],[formConfigId],[formId], [formStatus],[formComment],[FieldMapTable],TableName,FieldAuditsTable,FilterOn,userId,ffields,FieldId,FieldDatatype, fname,val,FieldName,FieldValue)  SELECT * FROM OpenJson(@payLoad)
	                            WITH (_key VARCHAR(100) '$.key',
	                            [Action] nvarchar(1024) '$.action',
	                            [formConfigId] int '$.data.formMetadata.FormConfigId',
	                            [formId] varchar(100) '$.data.dataObjectId',
	                            [formStatus] nvarchar(1024) '$.data.formStatus',
	                            [formComment] nvarchar(1024) '$.data.formComment',
	                            FieldMapTable nvarchar(1024) '$.data.formMetadata.FieldMapTable',
	                            TableName nvarchar(1024) '$.data.formMetadata.TableName',
	                            FieldAuditsTable nvarchar(1024) '$.data.formMetadata.FieldAuditsTable',
	                            FilterOn varchar(1024) '$.data.dataObjectId',
	                            userId int '$.data.user.Id',
	                            ffields nvarchar(max) '$.data.formFields' AS JSON
	                            ) 
	                            OUTER APPLY OPENJSON(ffields)
	                            WITH (FieldId nvarchar(1024) '$.FieldId',
	                            FieldDatatype varchar(100) '$.FieldDatatype',
	                            FieldName nvarchar(MAX) '$.FieldName' AS JSON,
	                            FieldValue nvarchar(MAX) '$.FieldValue'  AS JSON)
	                            OUTER APPLY OPENJSON(FieldName)
	                            WITH (fname NVARCHAR(MAX) '$')
	                            OUTER APPLY OPENJSON(FieldValue)
	                            WITH (val NVARCHAR(MAX) '$')
	                            As jsonValues;
	

                            Declare @formConfigId as int
                            Declare @formId as int
                            Declare @UserId as varchar(48)
                            Declare @action as varchar(48)
                            Declare @formStatus as varchar(48)
                            Declare @formComment as varchar(48)
                            Declare @FilterOn as varchar(48)
                            Declare @ffields as nvarchar(max)
                            Declare @FieldMapTable as varchar(48)
                            Declare @FieldAuditsTable as varchar(48)
                            Declare @TableName as varchar(48)
                            Declare @ProtocolType as varchar(48)
                            Declare @Error as varchar(1024)
                            Declare @FieldId as int
                            Declare @FieldDatatype as varchar(48)
                            Declare @FieldName as nvarchar(2048)
                            Declare @FieldValue as nvarchar(max)
                            Declare @sql as nvarchar(max)
                            Declare @deletesql as nvarchar(max)
                            Declare @bigkey int = (SELECT TOP 1 _bigkey FROM z_sys_bootstrap_tester ORDER BY _bigkey DESC)


                            select @action=tp.[Action],@userId=tp.userId,@formConfigId=tp.formConfigId,@formId=tp.formId, @formStatus=tp.formStatus,@formComment=tp.formComment,@FieldMapTable=tp.FieldMapTable ,@TableName=tp.TableName,@FieldAuditsTable=tp.FieldAuditsTable, @FilterOn=tp.FilterOn from #tmp_ffields tp



	                            begin
	
	                            select 'AttributeList,Data'	
	                            if LOWER(@action) = 'post'
	
		                            BEGIN	
			                            SET @deletesql= N'Delete from '+QUOTENAME(@FieldMapTable)+' where fk_ObjectLocator=@FilterOn AND deleted=0'	
			                            exec sp_executesql @deletesql, N'@FilterOn varchar(48)', @FilterOn=@FilterOn
	                            --		print @deletesql --vvv

                            /* To update the z_sys_bootstrap_tester in SCD Type 2 for QA forms testing */
			                            update z_sys_bootstrap_tester
				                            set ts_rowupdated = GETDATE()
			                            where _bigkey = @bigkey

			                            Insert into z_sys_bootstrap_tester (fk_bigkey,FormName) values
			                            (@bigkey,'Test_Form')


		                            END
		
	                            Declare @FilterOnNew int = (Select max(_bigkey) from z_sys_bootstrap_tester)

	                            create table #tmp_Metadata(FieldKey varchar(48),DataType varchar(48), TableType nvarchar(1024),DefaultValue nvarchar(1024), FieldName nvarchar(1024),ColumnName nvarchar(1024),TableName nvarchar(1024),PrimaryKeyName nvarchar(1024),AliasName nvarchar(1024)
	                            ,FactTableName nvarchar(1024),FactTableName_PK nvarchar(1024),FactTableAliasName nvarchar(1024),FactTableJoinKey nvarchar(1024),SqlFilter nvarchar(1024),DimensionTableJoinKey nvarchar(1024),Fval nvarchar(1024),UserId varchar(48)
	                            )
	                              INSERT #tmp_Metadata (FieldKey,DataType,TableType ,DefaultValue , FieldName ,ColumnName ,TableName ,PrimaryKeyName ,AliasName 
	                            ,FactTableName ,FactTableName_PK ,FactTableAliasName ,FactTableJoinKey ,SqlFilter ,DimensionTableJoinKey,Fval,UserId
	                            )
	
	                            SELECT 
					                            MDFF.fk_MetaDataField as FieldKey,
	                                            LTRIM(RTRIM(M.DataType)) as DataType,
	                                            MT.TableType as TableType,
	                                            MDFF.DefaultValue,
	                                            LTRIM(RTRIM(MDFF.FieldName)) as FieldName, 
	                                            LTRIM(RTRIM(MF.ColumnName)) as ColumnName,
	                                            LTRIM(RTRIM(MT.TableName)) as TableName,
	                                            LTRIM(RTRIM(MT.PrimaryKeyName)) as PrimaryKeyName,
						                            LTRIM(RTRIM(isnull(MF.AliasName,MT.AliasName))) as AliasName,
	                                            LTRIM(RTRIM(isnull(MTF.TableName, MF.TableName))) as FactTableName,
	                                            LTRIM(RTRIM(isnull(MTF.PrimaryKeyName, MT.PrimaryKeyName))) as FactTableName_PK,
	                                            LTRIM(RTRIM(isnull(MTF.AliasName, MT.AliasName))) as FactTableAliasName,
	                                            LTRIM(RTRIM(isnull(MF.FactTableJoinKey, MT.PrimaryKeyName))) as FactTableJoinKey,
	                                            LTRIM(RTRIM(MF.SqlFilter)) as SqlFilter,
	                                            LTRIM(RTRIM(isnull(MF.DimensionTableJoinKey, MT.PrimaryKeyName))) as DimensionTableJoinKey,
	                                            LTRIM(RTRIM(tff.Fieldvalue)) as Fval
	                                            ,tff.userId as UserId
	                                            FROM MetaDataFormsFields MDFF
	                                            inner join #tmp_ffields tff on tff.FieldId = MDFF.fk_MetaDataField
						                            Left join MetaDataPaletteConfiguration M on M.FieldKey= MDFF.fk_MetaDataField 
	                                            left join MetaDataField MF  on MF.FieldKey = M.FieldKey
	                                            left join MetaDataTable MT on UPPER(LTRIM(RTRIM(MT.TableName))) = UPPER(LTRIM(RTRIM(MF.TableName)))
	                                            left join MetaDataTable MTF on UPPER(LTRIM(RTRIM(MTF.TableName))) = UPPER(LTRIM(RTRIM(MF.FactTableName)))
						                            WHERE MDFF.fk_FormConfigId=@formConfigId
	
	                                    --select * from #tmp_Metadata tpm
	
	                                    create table #tmp_GetForms(FormObject int, FieldId varchar(48),FieldName varchar(1024),Fval nvarchar(MAX),UserId varchar(48))
	
	                                    DECLARE @FieldKey varchar(48);
	                                    DECLARE @FieldValues as nvarchar(MAX);
	                                    DECLARE @FVal as nvarchar(MAX);
	                                    DECLARE @FieldNames varchar(1024);
	                                    DECLARE @TableType varchar(48);
	                                    DECLARE @DataType varchar(48);
	                                    DECLARE @AliasName varchar(48);
	                                    DECLARE @ColumnName varchar(48);
	                                    DECLARE @FactTableName varchar(48);
	                                    DECLARE @FactTableJoinKey varchar(48);
	                                    DECLARE @PrimaryKeyName varchar(48);
	                                    DECLARE @SqlFilter nvarchar(1024);
	                                    DECLARE @FactTableName_PK varchar(48);
	                                    Declare @dimsql nvarchar(max)
	                                    Declare @selectsql nvarchar(max)
	                                    Declare @datesql nvarchar(max)
	                                    Declare @returnedId int
	                                    declare @and varchar(8)
	                                    declare @val  int
	                                    DECLARE load_cursor CURSOR LOCAL FOR 
	
	                                    select FieldKey,DataType, FieldName, TableType, AliasName, ColumnName, TableName, FactTableName, FactTableJoinKey, PrimaryKeyName, SQLFilter,FactTableName_PK,Fval,UserId from #tmp_Metadata tpm
	
	                                    OPEN load_cursor 
	                                    FETCH NEXT FROM load_cursor INTO @FieldKey,@DataType,@FieldName,@TableType, @AliasName, @ColumnName, @TableName, @FactTableName, @FactTableJoinKey, @PrimaryKeyName, @SQLFilter,@FactTableName_PK,@FVal,@UserId
	                                    WHILE @@FETCH_STATUS = 0
	                                    BEGIN
	                                    --select @FieldKey,@TableType, @AliasName, @ColumnName, @TableName, @FactTableName, @FactTableJoinKey, @PrimaryKeyName, @SQLFilter,@FactTableName_PK,@fieldValue
	                                    set @AliasName= case when @AliasName='' then 'dm' else @AliasName END 
	                                    set @and = case when ISNULL(@SqlFilter,'') != '' then ' and ' else ''  END
	                                    declare @FieldValue1 table(FieldValue nvarchar(MAX))
	
	                                    set @sql = N'SELECT distinct '+@AliasName+'.'+@PrimaryKeyName+'  FROM '+@TableName+' '+@AliasName+
	                                                  ' inner join '+@FactTableName+' filteralias on filteralias.'+@FactTableJoinKey+'  = '+@AliasName+ '.' + @PrimaryKeyName+
	                                                    ' WHERE '+@AliasName+ '.' + @ColumnName +'='''+@fieldValue+''' '+
                                                          ' And filteralias.' + @FactTableName_PK+'='''+@FilterOn+''
	
	                                    set @dimsql = N'SELECT @FieldValues='+@AliasName+'.'+@PrimaryKeyName+' FROM '+@TableName+' '+@AliasName+' WHERE '+ISNULL(@SqlFilter,'') +@and + +@AliasName+ '.' + @ColumnName +'=@FVal AND '+@AliasName + '.'+'Available = 1 '
	
	                                    set @selectsql = case when @TableType != 'dimension' OR @FactTableName != @TableName then @sql else @dimsql END;
	
	                                    EXEC sp_executesql @selectsql ,N'@FieldValues NVARCHAR(MAX) OUTPUT, @FVal NVARCHAR(MAX)',@FieldValue out, @FVal
	                            --		print @selectsql --vvv
	
	                                    if @TableType != 'dimension' OR @FactTableName != @TableName
		                                    Begin
	                                        SET @Fval = replace(@Fval,'''','')
	                                        set @Fval = case when @Fval IN('','NULL') then 'NULL'  when @Fval is NULL then 'NULL' else CONCAT('''',@Fval,'''') end
	
			                            set @dimsql = N'UPDATE filteralias SET filteralias.'+@FactTableJoinKey+'= (SELECT '+@AliasName+'.'+@PrimaryKeyName+ ' From '+@TableName+' '+@AliasName+ ' WHERE '+@AliasName+ '.' + @ColumnName +'= '+@Fval+')'+
	                                                    ' From '+@FactTableName+' filteralias WHERE ' +ISNULL(@SqlFilter,'') +@and +'filteralias.' + @FactTableName_PK+'='+@FilterOn
	
	                                        if @DataType='HLDate'
	                                        Begin
	                                            SET NOCOUNT ON;
	                                            set @dimsql = N'UPDATE filteralias SET filteralias.'+@ColumnName+'= '+@Fval+' From '+@FactTableName+' filteralias WHERE ' +ISNULL(@SqlFilter,'') +@and +'filteralias.' + @FactTableName_PK+'='+cast(@FilterOnNew as varchar(150))
	
	                                        END
	
				                            EXEC sp_executesql @dimsql
	                            --			print @dimsql --vvv
	                                  End
	                                    ELSE
	
	                                    BEGIN
		                                 -- Insert Text dimension first and then insert values
	
	                                    if @DataType='HLText' and ISNULL(@FVal,'')<>''
		                                Begin
		                                    SET NOCOUNT ON;
		                                    if @fieldValue is NULL
		                                    BEGIN
		                                        INSERT INTO z_dim_Forms_Text(FriendlyName, HashedFriendlyName ,ETLMatchValue, ETLOutputKey, NextSection, Available, DisplayOrder)
		                                        VALUES
		                                             (@FVal, Hashbytes('MD5',@FVal), @FVal, null, null, 1, -1)
				                                        SET @fieldValue= SCOPE_IDENTITY()
				                                Update z_dim_Forms_Text set ETLOutputKey=@fieldValue where _key=@fieldValue
				                            END
	
		                             END
	
	                                    if LOWER(@action) = 'post' and @FieldValue IS NOT null
	                                    BEGIN        

	                                    set @sql = 'INSERT into '+@FieldMapTable+' (fk_ObjectLocator,metaDataId, keyValue, fk_user) select '+@FilterOn+','+@FieldKey+','+@FieldValue+','+@UserId
	                                    --select @sql
	                                    EXEC sp_executesql @sql
	                            --		print @sql --vvv
	                                    END

	                                    ELSE
	
	                                    BEGIN
	                                    if @FieldValue IS NOT null
	
	                                    begin

	                                    set @sql = N'INSERT '+@FieldAuditsTable+' (fk_ObjectLocator,metaDataId, keyValue, fk_user,fk_BigKey) select '+@FilterOn+','+@FieldKey+','+@FieldValue+','+@UserId+','+cast(@bigkey as varchar(250))
	
	                                    exec sp_executesql @sql
	                            --      print @sql
		

	                                   END
	                                    END	
	                                    END
	                                    set @FieldValue=null
	
	                                    FETCH NEXT FROM load_cursor INTO @FieldKey,@DataType,@FieldName, @TableType, @AliasName, @ColumnName, @TableName, @FactTableName, @FactTableJoinKey, @PrimaryKeyName, @SQLFilter,@FactTableName_PK,@Fval,@UserId

		                            END
		
		                                --select * from #tmp_GetForms
	
		                                drop table #tmp_GetForms
	                                    drop table #tmp_Metadata
	
	
	
	                            return


	                            end




                            END";
                    // Map and audit rows are written only for dimension fields whose key was
                    // found. On action post, (object, field, key, user) goes into FieldMapTable.
                    // Any other action writes the same values plus @bigkey into FieldAuditsTable
                    // instead. An HLText value with no existing match is first inserted into
                    // z_dim_Forms_Text with its MD5 hash, and its SCOPE_IDENTITY key becomes both
                    // ETLOutputKey and the stored key. The unique index on HashedFriendlyName is
                    // why the insert comes only after the lookup finds no equal text. CREATE
                    // PROCEDURE must be the first statement of its batch, so each body is sent in
                    // its own Query call.
                    Query(qry);
                }

                // FindForm is called with the key of a form object and fills in the TestForm
                // sections configured in OCVDisplayConfig.
                if (!SchemaInitDAL.check_sub_procedure_exist("FindForm"))
                {
                    // FindForm first returns the names and order of the available TestForm
                    // sections. It then runs each section's procedure in the same order, passing
                    // @Key equal to @ID. With the seeded configuration, FindForm 11 returns one
                    // section, TestForm Details, and then executes GetFormDetails @Key= 11. An
                    // error inside the TRY block comes back as a single row of error number,
                    // message, procedure, state, severity and line instead of being raised.
                    qry = @"create   PROCEDURE [dbo].[FindForm]   
                             @ID bigint = null -- This parameter is passed from DrillThru procs  
                            AS  
                            BEGIN  
                            /**********************************************************************************************************************  
                             Modification Hisotry  
                             Ini Date  Notes  
                             --- ---------- ---------------------------------------------------------------------------------------------------  
                             exec [FindForm] 11
                            **********************************************************************************************************************/  
  
 
                              Begin  
                               Begin Try  
  
                                select SectionName, SectionDisplayOrder from dbo.OCVDisplayConfig where OCVType = 'TestForm' and Available=1 order by SectionDisplayOrder;  
          
                                declare @sql varchar(500), @ProcName varchar(125)  
                                declare RenCur cursor local for   
                                 select ProcName from dbo.OCVDisplayConfig where OCVType = 'TestForm' and Available=1 order by SectionDisplayOrder;  
                                open RenCur;  
                                fetch next from RenCur into @ProcName;  
                                while @@fetch_status = 0 begin  
                                 select @sql = @ProcName + ' @Key= ' + convert(varchar(10), @ID);  
                                 exec(@sql);  
  
                                 fetch next from RenCur into @ProcName;  
                                end;  
                                close RenCur;  
                                deallocate RenCur;  
  
                               End Try  
                               Begin Catch  
                                Select   
                                 ERROR_Number() as ErrorNumber,  
                                 ERROR_Message() as ErrorMessage,  
                                 ERROR_Procedure() as ErrorProcedure,  
                                 ERROR_State() as ErrorState,  
                                 ERROR_Severity() as ErrorSeverity,  
                                 ERROR_Line() as ErrorLine  
                               End Catch  
                              END  
                            END";
                    Query(qry);
                }

                // Forms_GetFormConfigById feeds getWidgets. It returns one row per field of the
                // form, carrying the widget type, default value, the required and audit flags, and
                // two list columns, domain and multiSelectSections, built from #DomainValues.
                if (!SchemaInitDAL.check_sub_procedure_exist("Forms_GetFormConfigById"))
                {
                    // Label fragments for checkbox-style widgets. They live in ordinary C#
                    // literals and are spliced into the procedure text by Replace, so their quotes
                    // need only C# escaping, not the doubling a verbatim string requires.
                    string sitecodelabel = "{ \"key\": \"NO\", \"value\": \"NO\"}";
                    // Second label, placed after the first inside the checkbox domain literal, so
                    // the two read NO then YES.
                    string yeslabel = "{ \"key\": \"YES\", \"value\": \"YES\" }";
                    // This is SQL, not JSON: after Replace it becomes a string expression
                    // evaluated for each #DomainValues row. A row with _key 3 and FriendlyName A
                    // produces {"key":"3", "value":"A"}.
                    string samplespecial = "{\"key\":\"' + dv._key + '\", \"value\":\"' + FriendlyName + '\"}";
                    // Same idea for section lists, but the key is the letter s followed by
                    // FormSection, so FormSection 7 gives s7. That prefix matches the parent ids
                    // emitted by Forms_GetFormValidatorsById and the values emitted by
                    // Forms_GetFormSectionGroupsById.
                    string sectionSpecial = "{\"key\":\"s' + CAST(FormSection as nvarchar(10)) + '\", \"value\":\"' + FriendlyName + '\"}";
                    // The cursor collects domain rows only for fields whose widget type is
                    // multi-select-dropdown, checkBoxGroup, single-select-dropdown or radio. For
                    // each, it copies rows from the field's MetaDataField table that have _key >
                    // 0, Available = 1 and the field's Speciality. In the final select, domain
                    // holds that list for dropdowns and radio when the field has a table, the
                    // fixed NO/YES labels for checkBoxGroup and checkbox, and [] otherwise.
                    // multiSelectSections holds the section list when fk_formsection is set, else
                    // the domain list, else DefaultValue. Items are ordered by DisplayOrder, then
                    // FriendlyName.
                    qry = @"
                            CREATE  PROCEDURE [dbo].[Forms_GetFormConfigById]   
	                        @FormID int, @formName varchar(100) -- (CT-674)
                        as begin 

                           declare @imagingType varchar(20) = @formName -- comment once sitecode is enabled.
                           --declare @siteCode int
                           --select @imagingType = substring(@formName,1,charindex('-',@formName)-1), @siteCode=convert(int, substring(@formName,charindex('-',@formName)+1, len(@formName)))

                        -- DROP table #DomainValues
	                        create table #DomainValues(domain varchar(100), FieldKey int, FriendlyName nvarchar(256), ETLMatchValue nvarchar(256), _key nvarchar(10), DisplayOrder int, FormSection int)
	                        declare @domain varchar(100), @dimTable varchar(100), @sql varchar(max), @FieldKey varchar(10)
	                        declare cur cursor local for
		                        select distinct convert(varchar(10),mdff.fk_MetaDataField) as FieldKey, mdff.Speciality as Domain, md.TableName AS dimTable 
		                        from MetaDataFormsFields mdff 
		                        join MetaDataFormsWidgets MDFW on mdff.fk_Widget = MDFW._WidgetId 
		                        join MetaDataForms MDF on MDF._FormConfigId = mdff.fk_FormConfigId 
		                        left join MetaDataField MD on MD.FieldKey = mdff.fk_MetaDataField
		                        where MDF._FormConfigId = @FormID and MDFW.Type in ('multi-select-dropdown', 'checkBoxGroup', 'single-select-dropdown','radio');
	                        open cur;
	                        fetch next from cur into @FieldKey,@domain, @dimTable;
	                        while (@@fetch_status = 0) begin
		                        select @sql = 'insert into #DomainValues (Domain,FieldKey, FriendlyName, ETLMatchValue, _key, DisplayOrder, FormSection)
		                        select dom = '''+ @domain + ''', ' + @FieldKey + ', FriendlyName, ETLMatchValue, _key, DisplayOrder, FormSection from '+ @dimTable +' zdmp where 
		                        _key > 0 and Available = 1 and  zdmp.Speciality = '''+ @domain+'''';

		                        exec(@sql);
		                        print @sql;
		                        fetch next from cur into @FieldKey,@domain, @dimTable;
	                        end;
	                        close cur;
	                        deallocate cur;
	
	                        --select * from #DomainValues
	                        select distinct
		                        CAST(MDFF.fk_MetaDataField as VARCHAR) as id
		                        ,MDFF.FieldName as name
		                        ,MDFF.DisplayOrder as displayOrder
		                        ,MDFW.Type as type
		                        ,MDFF.DefaultValue 
		                        as value
		                        ,CASE 
		                        WHEN MD.TableName IS NOT NULL and MDFW.Type in ('single-select-dropdown', 'multi-select-dropdown','checkBoxGroup') AND MDFF.fk_formsection IS NOT NULL  THEN '['+ section.sec_str +']' 
		                        WHEN MD.TableName IS NOT NULL and MDFW.Type in ('single-select-dropdown', 'multi-select-dropdown','checkBoxGroup') THEN '['+ dom.domstr  +']' 
		                        ELSE MDFF.DefaultValue 
		                        END as multiSelectSections
		                        ,MDFF.Required as required
		                        ,MD.TableName as dmmatch
		                        ,CASE WHEN MD.TableName IS NOT NULL and MDFW.Type in ('multi-select-dropdown', 'single-select-dropdown','radio') THEN 
			                        '['+ dom.domstr +']'
			                        WHEN
			                        MDFW.Type in ('checkBoxGroup', 'checkbox') THEN'[ 
            { SITECODELABELREPLACEHOLDER,YESLABELREPLACEHOLDER}
             ]'
                                    ELSE
                                    '[]' END AS domain
		                        ,MDFF.emptyfield as empty
		                        ,MDFF.Validator as validator
		                        ,MDFF.Help as help
		                        ,MDFF.Audit as audit
                            from MetaDataFormsFields MDFF join MetaDataFormsWidgets MDFW
                            on mdff.fk_Widget = MDFW._WidgetId
                            JOIN MetaDataForms MDF on MDF._FormConfigId = MDFF.fk_FormConfigId
                            left join MetaDataField MD on MD.FieldKey = mdff.fk_MetaDataField
                            cross apply(
                                select stuff((select ', SAMPLESPECIALREPLACEHOLDER '
                                    from #DomainValues dv 
			                        --left join z_Dim_Protocol_SiteMap dsm on dsm.dim_key = dv._key

                                    where dv.FieldKey = MD.FieldKey
                                    --and(dsm.siteCode <> @siteCode OR dsm.dim_key is NULL)

                                    order by dv.DisplayOrder, dv.FriendlyName
                                    for xml path(''), type).value('.', 'NVARCHAR(MAX)'),1,1,'') as dom
	                        ) as dom(domstr)
                                    cross apply(
                                select stuff((select ', SECTIONSPECIALREPLACEHOLDER '
                                    from #DomainValues dv 
			                        --left join z_Dim_Protocol_SiteMap dsm on dsm.dim_key = dv._key

                                    where dv.FieldKey = MD.FieldKey
                                    --and(dsm.siteCode <> @siteCode OR dsm.dim_key is NULL)

                                    order by dv.DisplayOrder, dv.FriendlyName
                                    for xml path(''), type).value('.', 'NVARCHAR(MAX)'),1,1,'') as section
	                        ) as section(sec_str)
                            where MDF._FormConfigId = @FormID
                        end";

                    // No placeholder text appears inside another placeholder or inside any
                    // fragment, so these four Replace calls give the same result in any order.
                    qry = qry.Replace("SAMPLESPECIALREPLACEHOLDER",samplespecial);
                    // The section fragment sits inside ', SECTIONSPECIALREPLACEHOLDER ' in the
                    // same way and becomes the per-row expression of the second CROSS APPLY.
                    qry = qry.Replace("SECTIONSPECIALREPLACEHOLDER", sectionSpecial);
                    // The two checkbox labels fill the braces of the checkBoxGroup and checkbox
                    // literal. That literal is not built per row, so it is identical for every
                    // such field.
                    qry = qry.Replace("SITECODELABELREPLACEHOLDER", sitecodelabel);
                    qry = qry.Replace("YESLABELREPLACEHOLDER", yeslabel);

                    Query(qry);
                }

                // Forms_GetFormSectionGroupsById returns one text row per form field that appears
                // as ParentFieldKey in MetaDataFormsSections. The field id is the key, and the
                // values are that parent's non-default section ids, each prefixed with s and
                // joined by commas. STUFF removes the leading comma, so sections 3 and 4 give
                // s3,s4. Sections with Default_section = 1 are left out, and DISTINCT collapses
                // the one row per section that the join produces.
                if (!SchemaInitDAL.check_sub_procedure_exist("Forms_GetFormSectionGroupsById"))
                {
                    qry = @"CREATE  PROCEDURE [dbo].[Forms_GetFormSectionGroupsById]   
	                        @FormId int
                        as begin  
	                        select  DISTINCT ' {""key"":""' +  CONVERT(VARCHAR(10),MD.fk_MetaDataField) + '"", ""values"":""' + dom.domstr + '""}' as sectionGroups
                            from MetaDataFormsFields MD join MetaDataFormsSections MDF on MDF.ParentFieldKey = MD.fk_MetaDataField
                                cross apply(
                                select stuff((select ',s' + CONVERT(VARCHAR(10), _sectionId) + ''
                                    from MetaDataFormsSections mdfs
                                    where mdfs.ParentFieldKey = MD.fk_MetaDataField and mdfs.Default_section = 0
                                    for xml path('')),1,1,'') as dom
	                        ) as dom(domstr)
                             where MD.fk_FormConfigId = @FormId
                        end";
                    Query(qry);
                }

                // Forms_GetFormValidatorsById emits one text row per field of the form that has
                // fk_formsection set. Field 50129 in section 5 yields {"id":"50129",
                // "parent":"s5", "condx": "YES"}. Fields without a section produce no row, so for
                // the seeded form, whose fields all have a null section, the result is empty.
                if (!SchemaInitDAL.check_sub_procedure_exist("Forms_GetFormValidatorsById"))
                {
                    qry = @"CREATE OR ALTER PROCEDURE [dbo].[Forms_GetFormValidatorsById]   
                            @FormId int
                            as begin  
                            select '{""id"":""' + CONVERT(VARCHAR(10), MDFF.fk_MetaDataField) + '"", ""parent"":""s' + CONVERT(VARCHAR(10), MDFF.fk_formsection) + '"", ""condx"": ""YES""}'
                            as FormValidators
                            from MetaDataFormsFields MDFF where fk_FormConfigId = @FormId and fk_formsection is not null
                            end";
                    Query(qry);

                }

                // Forms_OCV_Test_Forms builds the multi-result-set layout for the test form's
                // object viewer. The first set lists section names, and the next maps each later
                // section to a LayoutHint and Render position. After those come, in the same order
                // as the names, the user header, the user's primary role, the protocol text, the
                // workflow history and the buttons. Columns named layout with the values row or
                // separator are interleaved among the user columns as markers.
                if (!SchemaInitDAL.check_sub_procedure_exist("Forms_OCV_Test_Forms"))
                {
                    // The form config id used for the buttons is looked up from @formName, while
                    // the protocol section always passes the fixed name Test_Form and form id 1.
                    // Any error in the TRY block returns GetErrorInfo's row instead.
                    qry = @"CREATE     Procedure [dbo].[Forms_OCV_Test_Forms] @key bigint = 1, @formName varchar(25), @userId int = 1
                                as  
                                begin 

                                /**********************************************************************************************************************
	                                Modification Hisotry
	                                Ini Date		Notes
	                                ---	----------	---------------------------------------------------------------------------------------------------
	                                VS  28/08/2022  Prototype OCV proc. for a given Modality
	
	                                EXEC [Forms_OCV_Test_Forms] 5, 'Test_Form', 1 
                                **********************************************************************************************************************/
                                Begin Try

	                                declare  @formconfigId int;
	                                select @formconfigId = _FormConfigId from  MetaDataForms where FormName = @formName


                                -- Give the Table Name and Order
	                                SELECT * FROM
	                                (VALUES
	                                ('Layout'),
                                --	('BannerText'),
	                                ('UserMangement'),
	                                ('Roles'),
	                                ('Test Protocol'),
	                                ('Workflow'),
	                                ('FormButtons')
	                                )tList(t); 


                                ---------------------------------------------------------------------------------
                                -- Layout Configuration
                                ---------------------------------------------------------------------------------
                                 declare @Query nvarchar(max);
                                 set @Query=
                                'SELECT 
                                ''{""LayoutHint"": ""header"", ""Render"":""top""}'' as ''UserMangement'',
                                ''{""LayoutHint"": ""table"", ""Render"":""left""}'' as ''Roles'',
                                ''{""LayoutHint"": ""list"", ""Render"":""center""}'' as ''Test Protocol'',
                                ''{""LayoutHint"": ""fixedtable"", ""Render"":""center""}'' as ''Workflow'',
                                ''{""LayoutHint"": ""buttons"", ""Render"":""buttons""}'' as ''FormButtons'''
                                EXEC (@Query)

                                --------------------------------
                                -- Header
                                ----------------------------------
                                Select 
                                usr.Id AS 'User Id'
                                ,usr.displayname AS 'Display Name'
                                ,usr.firstname AS 'First Name'
                                ,'row' as layout
                                ,usr.lastname AS 'Last Name'
                                ,usr.emailaddress AS 'Email Address'
                                ,'separator' as layout
                                ,usr.userstatus AS 'User Status'
                                ,rol.name AS 'Role'
                                ,'separator' as layout
                                ,Case usr.UserTypeId when 0 Then 'InvalidUser'
					                                when 1 Then 'SystemAdmin'
					                                when 2 Then 'CustomerAdmin'
					                                when 3 Then 'PowerUser'
					                                when 4 Then 'SimpleUser'
					                                End AS 'User Type'
                                ,'row' as layout
                                ,ISNULL(NULLIF(usr.OrganizationName,''),'N/A') AS 'OrganizationName'
                                ,usr.CreatedOn AS 'Created On'
                                ,'row' as layout
                                ,usr.LastSignInOn AS 'Last SignIn On'
                                ,'separator' as layout
                                ,usr.LastPasswordUpdatedOn AS 'Last Password Updated On'
                                from USERS usr
                                join Roles rol on usr.RoleId = rol.Id
                                where usr.Id = @userid

                                ---------------------------------------------------------------------------------
                                -- Roles Data - Table - left
                                ---------------------------------------------------------------------------------
                                Select rol.Name AS [Primary Role]
                                from USERS usr
                                join Roles rol on usr.Roleid = rol.ID
                                where usr.Id = @userId

                                ---------------------------------------------------------------------------------
                                -- Protocol As Status
                                ---------------------------------------------------------------------------------
                                EXEC [dbo].[Forms_SubProc_Protocol] @patientkey = NULL, @key = @key, @formName = 'Test_Form', @formId = 1

                                ---------------------------------------------------------------------------------
                                -- WorkFlow Table Section Layout - Table - center
                                ---------------------------------------------------------------------------------
                                EXEC [dbo].[Forms_SubProc_Workflow] @key 

                                ---------------------------------------------------------------------------------
                                -- Status Buttons - Layout - buttons
                                ---------------------------------------------------------------------------------
                                EXEC [dbo].[Forms_SubProc_Buttons] @formconfigId, @userId


                                End Try
                                Begin Catch
	                                exec GetErrorInfo
                                End Catch

                                End";
                    // A UserTypeId outside 0 to 4 matches no CASE branch and shows as NULL under
                    // User Type. Both the header and the role sets use an inner join to Roles, so
                    // a user without a matching role returns no rows in either.
                    Query(qry);
                }

                // Forms_SubProc_Buttons lists the status buttons a user may press on a form. A row
                // qualifies when the button, its status and its workflow are all available. The
                // status must also be mapped in MetaDataFormsRolesButtonMap to a role the user
                // holds, taken either from Users.RoleId or from UserAttributes rows with
                // MetaDataId 71. The seeded map lists role 0 for both test buttons.
                if (!SchemaInitDAL.check_sub_procedure_exist("Forms_SubProc_Buttons"))
                {
                    // Id returns the status's ETLOutputKey and is returned together with the
                    // workflow's StoredProcedure. Rows are ordered by workflow group, then
                    // displayorder.
                    qry = @"CREATE  PROCEDURE [dbo].[Forms_SubProc_Buttons] @formId int, @userId int
                            as  
                            begin 
                            /**********************************************************************************************************************
	                            Modification Hisotry
	                            Ini Date		Notes
	                            ---	----------	---------------------------------------------------------------------------------------------------
	                            VB  11/08/2021  Form Buttons by formid and user Id
	
                            **********************************************************************************************************************/
                            Begin Try

		                            SELECT DISTINCT S.ETLOutputKey as 'Id'
			                            ,S.ETLMatchValue as 'FormStatus'
			                            ,S.Description as 'FormStatusDescription'
			                            ,MDFB.displayorder 
			                            ,WF._id as 'WorkflowGroup'
			                            ,WF.StoredProcedure
	                            from MetaDataFormsButtons MDFB 
	                            join z_dim_FormReport_status S on MDFB.fk_formStatusId = S._key 
	                            join metadataformsworkflows WF on WF._id = MDFB.fk_workflow
	                            join MetaDataFormsRolesButtonMap RM on RM.fk_WorkflowStatus = S._key
	                            where fk_FormConfigId = @formId 
	                            and MDFB.Available = 1 
	                            and S.Available = 1 
	                            and WF.Available = 1 
	                            and RM.fk_RoleId in
	                            (select top 1 RoleId from Users where Id = @userId 
		                            UNION
		                            select distinct KeyValue from UserAttributes where UserId = @userId and MetaDataId = 71)
	                             order by WorkflowGroup, displayorder	

	                             End Try
                            Begin Catch
	                            exec GetErrorInfo
                            End Catch

                            End";
                    Query(qry);
                }
                // Forms_SubProc_Protocol builds one HTML snippet summarising the saved answers of
                // a form object. For names matching %_Protocol-618 it takes the modality from the
                // form name: CT_Protocol-618 becomes CT.Protocol.618 after the two REPLACE calls,
                // and PARSENAME part 3 of that is CT. The modality then selects a per-modality
                // list table for the join. Any other name becomes the modality as it stands, and
                // the join uses z_dim_PatientFlowList instead.
                if (!SchemaInitDAL.check_sub_procedure_exist("Forms_SubProc_Protocol"))
                {
                    // Rows reach #temprecords1 from two queries. Flag 0 rows are saved answers
                    // from the form's FieldMapTable for fk_ObjectLocator = @key, sorted by the
                    // list row's formsection, else the field's section, else its DisplayOrder.
                    // Flag 1 rows are the form's widgets with fk_widget 3 or 4, read against
                    // z_consults_patient_flow for consult @key. The cursor then resolves text for
                    // each row. Flag 0 reads FriendlyName from the field's MetaDataField table by
                    // _key, and flag 1 reads the field's own column from z_consults_patient_flow.
                    qry = @"CREATE OR ALTER     PROCEDURE [dbo].[Forms_SubProc_Protocol]

                            @patientkey INT,
                            @key BIGINT,
                            @formName VARCHAR(20),
                            @formId INT,
                            @fk_contrast_allergy INT = NULL
                        AS  
                        BEGIN
                        /**********************************************************************************************************************
                            Modification History
                            Ini Date        Notes
                            ---    ----------    ---------------------------------------------------------------------------------------------------
                            VS    05/18/2023  DE-4083 Initial Version
	                        NK	  12/02/2023  DE-4488 -  Updated the FieldValue variables to hold Max charactors.
	                        DS	  12/12/2023  DE-4532 - to exclude Shrapnel location, type of device, model #, documentation, machine to show up in the center protocol AS section
	                        DS	  09/01/2023  DE-4646 - to add Send to NTP widget to the CT protocol form it should be bold and continues while saving in ProtocolAs


                            EXEC [Forms_SubProc_Protocol] 27065, 1007738, 'ANI', 2
                            EXEC [dbo].[Forms_SubProc_Protocol] 41128, 1003758, 'CT_Protocol-618', 8, 6
                            EXEC [dbo].[Forms_SubProc_Protocol] 20706, 1004264, 'VAS_Protocol-618', 7

                        **********************************************************************************************************************/

                            BEGIN TRY
                                DECLARE @tablename VARCHAR(100);
                                DECLARE @Sql NVARCHAR(MAX);
                                DECLARE @Modality VARCHAR(10);
                                DECLARE @FieldMapTable NVARCHAR(50);
                                DECLARE @Sql1 NVARCHAR(MAX);

                                IF (@formName LIKE '%_Protocol-618')
                                BEGIN
                                    SELECT @Modality = PARSENAME(REPLACE(REPLACE(mdf.FormName, '-', '.'), '_', '.'), 3) 
                                    FROM MetaDataForms mdf
                                    WHERE _formconfigId = @formId AND FormName = @formName;
                                END
                                ELSE 
                                    SET @Modality = @formName;

                                SELECT @tablename = CASE
                                                        WHEN @Modality = 'MRI' THEN 'z_dim_MRI_ProtocolList'
                                                        WHEN @Modality = 'CT' THEN 'z_dim_CT_ProtocolList'
                                                        WHEN @Modality = 'ANI' THEN 'z_dim_ANI_ProtocolList'
                                                        WHEN @Modality = 'Dexa' THEN 'z_dim_Dexa_ProtocolList'
                                                        WHEN @Modality = 'MAM' THEN 'z_dim_MAM_ProtocolList'
                                                        WHEN @Modality = 'RAD' THEN 'z_dim_RAD_ProtocolList'
                                                        WHEN @Modality = 'NM' THEN 'z_dim_NM_ProtocolList'
                                                        WHEN @Modality = 'US' THEN 'z_dim_US_ProtocolList'
                                                        WHEN @Modality = 'VAS' THEN 'z_dim_US_ProtocolList'
                                                        ELSE 'z_dim_Gen_ProtocolList'
                                                    END;

                                SET @FieldMapTable = (SELECT FieldMapTable FROM MetaDataforms WHERE FormName = @formname);

                                IF (@formName LIKE '%_Protocol-618')
                                BEGIN
                                    SET @Sql1 = 'LEFT JOIN ' + CAST(@tablename AS VARCHAR) + ' dsp ON MDFM.keyValue = dsp._Key AND dsp.Speciality = MDFF.Speciality';
                                END
                                ELSE 
                                    SET @Sql1 = 'LEFT JOIN z_dim_PatientFlowList dsp ON MDFM.keyValue = dsp._Key AND dsp.Speciality = MDFF.Speciality';

                                CREATE TABLE #temprecords1 (
                                    MetadataID INT,
                                    KeyValue INT,
                                    TableName NVARCHAR(50),
                                    FieldName NVARCHAR(50),
                                    ColumnName VARCHAR(50),
                                    fk_formsection INT,
                                    DisplayOrder INT,
                                    dsp INT,
                                    flag INT
                                );

                                SET @Sql = N'SELECT DISTINCT MDFM.metadataId, MDFM.keyValue, mdf.TableName, mdff.FieldName, MDF.ColumnName, MDFF.fk_formsection, MDFF.DisplayOrder,
                                    ISNULL(ISNULL(dsp.formsection, MDFF.fk_formsection), MDFF.DisplayOrder) AS dsp, 0 AS flag
                                    FROM ' + @FieldMapTable + N' MDFM  
                                    JOIN MetaDataFormsFields MDFF ON MDFF.fk_MetaDataField = MDFM.metadataId
                                    LEFT JOIN MetaDataField MDF ON MDF.FieldKey = MDFM.metadataId 
                                    ' + @Sql1 + '
                                    WHERE MDFM.fk_ObjectLocator = ' + CAST(@Key AS VARCHAR) + N' AND MDFF.fk_FormConfigId = ' + CAST(@formID AS VARCHAR) +  N' 
                                    ';

                                PRINT @Sql;

                                INSERT INTO #temprecords1 (MetadataID, KeyValue, TableName, FieldName, ColumnName, fk_formsection, DisplayOrder, dsp, flag)
                                EXEC (@Sql);

                                -- DateTime stamp related
                                SET @Sql = N'SELECT mdff.fk_metaDatafield, dsp._patientflowkey AS keyValue, mdf.TableName, mdff.FieldName, MDF.ColumnName, MDFF.fk_formsection, MDFF.DisplayOrder,
                                    ISNULL(MDFF.fk_formsection, MDFF.DisplayOrder) AS dsp, 1 AS flag
                                    FROM MetaDataformsfields mdff
                                    LEFT JOIN Metadatafield mdf ON mdff.fk_metadataField = mdf.Fieldkey
                                    LEFT JOIN z_consults_patient_flow dsp ON dsp.fk_consult = ' + CAST(@Key AS VARCHAR) + N'
                                    WHERE mdff.fk_widget IN (3, 4) AND mdff.fk_formconfigId = ' + CAST(@formID AS VARCHAR);

                                PRINT @Sql;

                                INSERT INTO #temprecords1 (MetadataID, KeyValue, TableName, FieldName, ColumnName, fk_formsection, DisplayOrder, dsp, flag)
                                EXEC (@Sql);

                                CREATE TABLE #Values (
                                    fieldKey INT,
                                    FriendlyName VARCHAR(Max),
                                    keyValue VARCHAR(10),
                                    FieldName VARCHAR(100)
                                );

                                DECLARE @table VARCHAR(100);
                                DECLARE @keyValue VARCHAR(10);
                                DECLARE @string VARCHAR(MAX);
                                DECLARE @FieldKey VARCHAR(10);
                                DECLARE @FriendlyName NVARCHAR(Max);
                                DECLARE @FieldName NVARCHAR(100);
                                DECLARE @fk_formsection NVARCHAR(50);
                                DECLARE @DisplayOrder NVARCHAR(50);
                                DECLARE @dsp NVARCHAR(50);
                                DECLARE @flag NVARCHAR(5);
                                DECLARE @col VARCHAR(50);

                                DECLARE cur CURSOR LOCAL FOR
                                    SELECT *
                                    FROM #temprecords1
                                    ORDER BY dsp, DisplayOrder;

                                OPEN cur;

                                FETCH NEXT FROM cur INTO @FieldKey, @keyValue, @table, @FieldName, @col, @fk_formsection, @DisplayOrder, @dsp, @flag;

                                WHILE (@@FETCH_STATUS = 0)
                                BEGIN
                                    IF @flag = 0
                                    BEGIN
                                        SET @Sql = N'INSERT INTO #Values (fieldKey, FriendlyName, keyValue, FieldName)
                                                     SELECT ' + @FieldKey + N', FriendlyName, ' + @keyValue + N', ''' + @FieldName + N'''
                                                     FROM ' + @table + N' WHERE _key > 0 AND _key = ' + @keyValue;
                                    END

                                    IF @flag = 1
                                    BEGIN
                                        SET @Sql = N'INSERT INTO #Values (fieldKey, FriendlyName, keyValue, FieldName)
                                                     SELECT ' + @FieldKey + N', ' + @col + N', ' + @keyValue + N', ''' + @FieldName + N'''
                                                     FROM z_consults_patient_flow WHERE _patientflowkey = ' + @keyValue;
                                    END

                                    EXECUTE sp_executesql @Sql;
                                    PRINT @Sql;

                                    FETCH NEXT FROM cur INTO @FieldKey, @keyValue, @table, @FieldName, @col, @fk_formsection, @DisplayOrder, @dsp, @flag;
                                END;

                                CLOSE cur;
                                DEALLOCATE cur;

                                IF EXISTS (SELECT TOP 1 * FROM #Values)
                                BEGIN
                                    SET @string = N'<b>' + @Modality + N'</b>';
                                END

                                DECLARE cur CURSOR LOCAL FOR
                                    SELECT fieldKey, FriendlyName, keyValue, FieldName
                                    FROM #Values
                                    WHERE fieldkey NOT IN (400101,400250,400251,400252,400253,400254) AND FriendlyName IS NOT NULL;

                                OPEN cur;
                                FETCH NEXT FROM cur INTO @FieldKey, @FriendlyName, @keyValue, @FieldName;

                                WHILE (@@FETCH_STATUS = 0)
                                BEGIN
                                    SET @Sql = N'<b>' + @FieldName + N':</b> ' + @FriendlyName;

                                    SET @Sql = CONCAT(N' <br> ', @Sql);

                                    SET @string = CONCAT(@string, @Sql);

                                    FETCH NEXT FROM cur INTO @FieldKey, @FriendlyName, @keyValue, @FieldName;
                                END;

                                CLOSE cur;
                                DEALLOCATE cur;
                        /*** DE-4646 Start**/
		                        If @string like '%Send to%'
			                        Begin
				                        Set @String = REPLACE(@string,'Send to:</b> NTP','Send to NTP</b>')
			                        END
                        /*** DE-4646 End**/		
		
		                        If @string like '%Contrast Allergy:</b> Contrast Allergy%'
			                        Begin
				                        Select REPLACE(@string,'Contrast Allergy:</b> Contrast Allergy','Patient has a ""Contrast Allergy""</b>')
			                        END
		                        Else If @string like '%Contrast Allergy:</b> No Contrast Allergy%'
			                        Begin
				                        Select REPLACE(@string,'Contrast Allergy:</b> No Contrast Allergy','Patient has ""No Contrast Allergy""</b>')
			                        END
		                        Else
			                        Select @string


                            END TRY
                            BEGIN CATCH
                                EXEC GetErrorInfo;
                            END CATCH;
                        END";
                    // The text starts with the modality in bold. Each value then adds <br>
                    // followed by the bold FieldName with a colon and the FriendlyName, skipping a
                    // fixed list of field keys and NULL names. With no values at all, @string
                    // stays NULL and the final SELECT returns NULL. Send to:</b> NTP is then
                    // rewritten as Send to NTP</b>. The two Contrast Allergy phrases are turned
                    // into a Patient has sentence, but only the first matching phrase, since the
                    // checks form an IF, ELSE IF chain.
                    Query(qry);
                }

                // Forms_SubProc_Workflow lists the workflow history for consult @key: the signer's
                // display name, the status FriendlyName matched on ETLOutputKey, the comment and
                // the time.
                if (!SchemaInitDAL.check_sub_procedure_exist("Forms_SubProc_Workflow"))
                {
                    // The comment is wrapped in a bold yellow span when it is flagged
                    // IsHighlighted or the signer's role name contains radiologist. It is blank
                    // when fk_comment is -1, and plain text otherwise. These tests run in that
                    // order, so a highlighted row keeps its span even when fk_comment is -1. Time
                    // Stamp is style 120 text, yyyy-mm-dd hh:mi:ss, so sorting that text in
                    // descending order also puts the newest entries first.
                    qry = @" create  Procedure [dbo].[Forms_SubProc_Workflow] @key int
                            as  
                            begin 
                            /**********************************************************************************************************************
	                            Modification Hisotry
	                            Ini Date		Notes
	                            ---	----------	---------------------------------------------------------------------------------------------------
	                            VS  08/07/2023  Initial version

                            **********************************************************************************************************************/
                            Begin Try

	                             select distinct us.DisplayName as [Protocol Form Signer]
	                             ,d_w.FriendlyName as [Form Status]
	                             ,(CASE 
	                                  WHEN  (d_c.IsHighlighted = 1 OR rl.Name like '%radiologist%') THEN '<span style=""font-weight:bold;padding:7px;background-color:yellow;"">'+ISNULL(d_c.FriendlyName,'')+'</span>' 
		                              WHEN  (f_w.fk_comment = -1) THEN ''
		                              ELSE
		                              ISNULL(d_c.FriendlyName,'')
		                              END) as [Comment] 
	                             ,isnull(convert(varchar(30),f_w.ts_when,120),'') as [Time Stamp]
	                            from z_fact_form_workflow f_w 
	                            inner join Users us on us.Id = f_w.fk_user
	                            inner join Roles rl on us.RoleId = rl.Id
	                            inner join z_dim_FormReport_status d_w on d_w.ETLOutputKey = f_w.fk_workflow 
	                            inner join z_dim_comments d_c on d_c._key = f_w.fk_comment
	                            Where (f_w.fk_consult = @key)							
	                            order by [Time Stamp] desc

	                             End Try
                            Begin Catch
	                            exec GetErrorInfo
                            End Catch

                            End";
                    // Every join here is an inner join. A workflow row appears only when its user,
                    // that user's role, its status and its comment key all have matching rows; for
                    // fk_comment -1 that means a z_dim_comments row with _key -1.
                    Query(qry);
                }

                // Forms_WorkFlow_Default applies one status change. It updates the status column
                // on the form's table, stores the comment, records a workflow row and points the
                // form row at the new comment. The table, workflow table, status column and form
                // name come from MetaDataForms for @formConfigId. @formTablePrimaryKey names the
                // key column on the form table, and @fk_to_formTable names the form-reference
                // column on the workflow table. A @formStatus of 0 keeps the current status, read
                // from z_consults_patient_flow for PatientFlowForm layouts and from z_consults
                // otherwise.
                if (!SchemaInitDAL.check_sub_procedure_exist("Forms_Workflow_Default"))
                {
                    // Worked case: @formStatus 2, @formId 5 and @updated_by 1 against the seeded
                    // Test_Form, whose table is z_sys_bootstrap_tester, status column
                    // fk_formreport_status and key _bigkey. The first statement reads Update
                    // z_sys_bootstrap_tester SET fk_formreport_status = 2, ts_last_modified =
                    // GETDATE(), fk_lastupdatedby = 1 where _bigkey = 5;. For ANI_Protocol-618 and
                    // MAM_Protocol-618 on z_consults_patient_flow, a second update sets the same
                    // status on z_consults. Single quotes in the comment are replaced by backticks
                    // first.
                    qry = @"CREATE OR ALTER     Procedure [dbo].[Forms_WorkFlow_Default] 
                             @formStatus int 
                            ,@formId varchar(100)
                            ,@updated_by int
                            ,@formConfigId int
                            ,@comment varchar(max)
                            ,@formTablePrimaryKey varchar(100)
                            ,@fk_to_formTable varchar(100)
                            ,@commentHighlight bit
                            as  
                            begin 

                            declare @sql varchar(max)
                            declare @tableName varchar(100); 
                            declare @workflowTableName varchar(100);
                            DECLARE @fk_ColumnName varchar(100);
                            DECLARE @form_name varchar(100);

                            --declare @newformStatus int 
                            --SET @newformStatus = @formStatus;
                            if(@formStatus = 0)
	                            BEGIN
		                            IF ((select Template from MetaDataFormsLayout where fk_FormConfigId = @formConfigId) = 'PatientFlowForm')
				                            SET @formStatus = (select fk_formreport_status from z_consults_patient_flow where fk_consult = CONVERT(int, @formId))
		                            ELSE
				                            SET @formStatus = (select fk_formreport_status from z_consults where _consultkey = CONVERT(int, @formId))
	                            END
		

                            --SET @formStatus = '11';

                            SET @comment = REPLACE(@comment, '''', '`');

                            Select @tableName = MDF.TableName, 
                            @workflowTableName = MDF.WorkFlowTable,
                            @fk_ColumnName = MDF.StatusTable_fk,
                            @form_name = MDF.FormName
                            from MetaDataForms MDF where MDF._FormConfigId=@formConfigId

                            -- Workflow for FormsEngine designed generic table schemas
                             set @sql = 'Update  '+ @tableName +' SET '+ @fk_ColumnName+' = '+  CONVERT(varchar,@formStatus) +', ts_last_modified = GETDATE(), fk_lastupdatedby = '+ CONVERT(varchar,@updated_by) + ' where '+ @formTablePrimaryKey + ' = '+@formId+';' 

                             if(@tableName = 'z_consults_patient_flow' and (@form_name = 'ANI_Protocol-618' OR @form_name = 'MAM_Protocol-618'))
	                            BEGIN
		                            set @sql = @sql + ' Update  z_consults SET fk_formreport_status = '+  CONVERT(varchar,@formStatus) +', ts_last_modified = GETDATE(), fk_lastupdatedby = '+ CONVERT(varchar,@updated_by) + ' where _consultkey = '+@formId+';' 
	                            END
                             print @sql;
                             exec(@sql);

                             Insert into z_dim_comments (FriendlyName, ETLMatchValue, IsHighlighted) values (@comment,@comment, CONVERT(varchar,@commentHighlight)) 

                             set @sql = 'Declare @fk_latest_comment as INT = (SELECT @@Identity); '+
			                            'Insert into '+ @workflowTableName +' ('+ @fk_to_formTable + ', fk_workflow, fk_user, fk_comment, ts_when) values ('+@formId+','+ CONVERT(varchar,@formStatus)+','+ CONVERT(varchar,@updated_by)+',@fk_latest_comment, GETDATE());' +
			                            'Update '+ @tableName +' SET '+ @fk_ColumnName+' = '+ CONVERT(varchar,@formStatus) +', ts_last_modified = GETDATE(), fk_latest_comment = @fk_latest_comment, fk_lastupdatedby = '+ CONVERT(varchar,@updated_by) + ' where '+ @formTablePrimaryKey + ' = '+@formId+';'
                             print @sql;
                             exec (@sql);
                             END";
                    // The comment INSERT must stay directly before the second exec. That batch
                    // reads @@IDENTITY, the last identity generated in the session, to get the new
                    // z_dim_comments key for both the workflow row and fk_latest_comment.
                    // @commentHighlight is stored in IsHighlighted, which Forms_SubProc_Workflow
                    // uses to style the comment.
                    Query(qry);
                }

                // GetErrorInfo returns one row built from the ERROR_* functions. Outside a CATCH
                // block they all return NULL, so its output is meaningful only when it is called
                // from a CATCH block, as the procedures above do.
                if (!SchemaInitDAL.check_sub_procedure_exist("GetErrorInfo"))
                {
                    qry = @"CREATE PROCEDURE [dbo].[GetErrorInfo]  
                            AS  
                            SELECT  
                                ERROR_NUMBER() AS ErrorNumber  
                                ,ERROR_SEVERITY() AS ErrorSeverity  
                                ,ERROR_STATE() AS ErrorState  
                                ,ERROR_PROCEDURE() AS ErrorProcedure  
                                ,ERROR_LINE() AS ErrorLine  
                                ,ERROR_MESSAGE() AS ErrorMessage  ";
                    // GetErrorInfo is created after the procedures that call it. SQL Server
                    // resolves a called procedure when the call runs, not when the caller is
                    // created, so the creation order of these blocks does not matter.
                    Query(qry);
                }

                // GetFormDetails is the section procedure that FindForm runs for the seeded
                // TestForm configuration, and it shows the audited answers recorded against one
                // tester row.
                if (!SchemaInitDAL.check_sub_procedure_exist("GetFormDetails"))
                {
                    // For @Key, the procedure joins z_fact_formfieldMapAudits on fk_bigkey, the
                    // form field for the widget name, and Users for the user who wrote the audit
                    // row. It resolves keyValue to a protocol-list FriendlyName when the field's
                    // speciality matches, or to a z_dim_Forms_Text FriendlyName, and COALESCE
                    // prefers the first. When the tester table has no rows at all, one No Data row
                    // comes back. When it has rows but none match @Key, the result is empty.
                    qry = @"CREATE   procedure [dbo].[GetFormDetails]  
                             @Key bigint null  
                            as begin  

                            /**********************************************************************************************************************  
                             Modification Hisotry  
                             Ini Date  Notes  
                             --- ---------- ---------------------------------------------------------------------------------------------------  
                             VS	08/09/2023 Initial Version

                             exec [GetFormDetails] 11
                            **********************************************************************************************************************/  

                            if exists (Select 1 from z_sys_bootstrap_tester) begin  
	                             Select distinct zbt._bigKey as BigKey
		                            ,aud.metadataId as MetaDataId
		                            ,mdff.FieldName as WidgetName	
		                            ,COALESCE(tpl.FriendlyName,ft.FriendlyName) as KeyValue
		                            ,zbt.ts_RowCreated as RowCreated
		                            ,ISNULL(Convert(varchar(10),zbt.ts_rowupdated),'') as RowUpdated
	                            --	,zbt.val1_timeonly as TimeOnly
	                            --	,zbt.val1_dateonly as Dateonly
	                            --	,zbt.val1_timestamp as [DateTime]
		                            ,ISNULL(Convert(varchar(10),zbt.fk_formreport_status),'') as FormReportStatus
		                            ,usr.DisplayName as LastUpdatedBy
		                            ,cmt.FriendlyName as LatestComment	
	                            --	,aud.keyValue as KeyValue
	
	                            from z_sys_bootstrap_tester zbt
	                            join z_fact_formfieldMapAudits aud on zbt._bigkey = aud.fk_bigkey
	                            join MetaDataFormsFields mdff on aud.metadataId = mdff.fk_MetaDataField
	                            join Users usr on usr.Id = aud.fk_user
	                            left join z_dim_Test_ProtocolList tpl on tpl.speciality = mdff.speciality and tpl._key = aud.keyValue
	                            left join z_dim_Forms_Text ft on ft._key = aud.keyvalue and aud.metadataId = mdff.fk_MetaDataField
	                            left join z_dim_comments cmt on cmt._key = zbt.fk_latest_comment
	                            where zbt._bigkey = @Key
                            end 
                            else begin  
                              Select 'No Data' as [Forms]
                             end  
                            End";
                    // Only audit rows feed this view. PostFormsData writes audit rows only for
                    // actions other than post, with fk_bigkey set to the newest tester key read at
                    // the start of that call.
                    Query(qry);
                }

                // sp_ScriptTable prints or returns a guarded CREATE TABLE script for an existing
                // table. The script uses the same if object_id ... is null begin, end; -- and if
                // not exists (select 1 from sys.indexes ...) shapes as the table script at the top
                // of this method.
                if (!SchemaInitDAL.check_sub_procedure_exist("sp_ScriptTable"))
                {

                    // Column lines come from INFORMATION_SCHEMA.COLUMNS joined to sys.columns and
                    // sys.identity_columns, and only the first line has no leading comma.
                    // Character columns get (n), or (max) when the length is -1, and decimal and
                    // float get their precision. Identity is kept unless @RemoveIdentity = 1, and
                    // defaults are added when @IncludeConstraints = 1. Foreign keys and check
                    // constraints follow inside the table. Each enabled index or key then becomes
                    // its own guarded statement, with a fill factor of 0 or 100 written as 95.
                    // @NewTableName renames the target, and the schema defaults to dbo.
                    qry = @"CREATE PROCEDURE [dbo].[sp_ScriptTable]    
                                (    
                                    @TableName SYSNAME,    
                                    @NewTableName SYSNAME = NULL,    
                                    @IncludeConstraints BIT = 1,    
                                    @IncludeIndexes BIT = 1,    
                                    @UseSystemDataTypes BIT = 0,  
                                    @RemoveIdentity bit = 0,   
                                    @ResultsToText bit = 1   
                                )    
                                AS    
                                BEGIN    
                                 set nocount on ;   
                                 set statistics IO off;  
                                 set statistics time off ;  
   
                                    DECLARE @MainDefinition TABLE (FieldValue VARCHAR(MAX))   ;  
                                    DECLARE @DBName VARCHAR(1000)   
                                 declare @schema varchar(30) = 'dbo';  
                                    DECLARE @TableSchema VARCHAR(1000) ;  
                                 declare @lf char(1) = CHAR(10);  
                                    SET @DBName = DB_NAME(DB_ID())    
                                    SELECT @TableName = name FROM sysobjects WHERE id = OBJECT_ID(@TableName)    
                                    declare @TblNameWSchema VARCHAR(250) ;  
                                    DECLARE @ShowFields TABLE (    
                                        FieldID INT IDENTITY(1,1),    
                                        DatabaseName VARCHAR(1000),    
                                        TableOwner VARCHAR(1000),    
                                        TableName VARCHAR(1000),    
                                        FieldName VARCHAR(1000),    
                                        ColumnPosition INT,    
                                        ColumnDefaultValue VARCHAR(1000),    
                                        ColumnDefaultName varchar(1000),    
                                        IsNullable BIT,    
                                        DataType VARCHAR(1000),    
                                        MaxLength INT,    
                                        NumericPrecision INT,    
                                        NumericScale INT,    
                                        DomainName VARCHAR(1000),  
                                        FieldListingName varchar(1000),    
                                        FieldDefinition CHAR(1),    
                                        IdentityColumn BIT,    
                                        IdentitySeed INT,    
                                        IdentityIncrement INT,    
                                        IsCharColumn BIT    
                                    ) ;    
                                    DECLARE @Definition TABLE(    
                                        DefinitionID SMALLINT IDENTITY(1,1),    
                                        FieldValue VARCHAR(MAX)    
                                    ) ;  
                                    declare @MaxFieldId int ;  
      
                                    INSERT INTO @ShowFields(           
                                        DatabaseName,    
                                        TableOwner,    
                                        TableName,    
                                        FieldName,    
                                        ColumnPosition,    
                                        ColumnDefaultValue,    
                                        ColumnDefaultName,    
                                        IsNullable,    
                                        DataType,    
                                        MaxLength,    
                                        NumericPrecision,    
                                        NumericScale,    
                                        DomainName,   
                                        FieldListingName,   
                                        FieldDefinition,    
                                        IdentityColumn,    
                                        IdentitySeed,    
                                        IdentityIncrement,    
                                        IsCharColumn    
                                    )    
                                    SELECT    
                                        DB_NAME(),    
                                        TABLE_SCHEMA,    
                                        TABLE_NAME,    
                                        COLUMN_NAME,    
                                        CAST(ORDINAL_POSITION AS INT),    
                                        COLUMN_DEFAULT,    
                                        dobj.name AS ColumnDefaultName,    
                                        CASE WHEN c.IS_NULLABLE = 'YES' THEN 1 ELSE 0 END,    
                                        DATA_TYPE,    
                                        CAST(CHARACTER_MAXIMUM_LENGTH AS INT),    
                                        CAST(NUMERIC_PRECISION AS INT),    
                                        CAST(NUMERIC_SCALE AS INT),    
                                        DOMAIN_NAME,    
                                        COLUMN_NAME + ',',  
                                        '' AS FieldDefinition,    
                                        CASE WHEN ic.object_id IS NULL THEN 0 ELSE 1 END AS IdentityColumn,    
                                        CAST(ISNULL(ic.seed_value,0) AS INT) AS IdentitySeed,    
                                        CAST(ISNULL(ic.increment_value,0) AS INT) AS IdentityIncrement,    
                                        CASE WHEN st.collation_name IS NOT NULL THEN 1 ELSE 0 END AS IsCharColumn    
                                    FROM    
                                        INFORMATION_SCHEMA.COLUMNS c    
                                        JOIN sys.columns sc ON  c.TABLE_NAME = OBJECT_NAME(sc.object_id) AND c.COLUMN_NAME = sc.Name    
                                        LEFT JOIN sys.identity_columns ic ON c.TABLE_NAME = OBJECT_NAME(ic.object_id) AND c.COLUMN_NAME = ic.Name    
                                        JOIN sys.types st ON COALESCE(c.DOMAIN_NAME,c.DATA_TYPE) = st.name    
                                        LEFT OUTER JOIN sys.objects dobj ON dobj.object_id = sc.default_object_id AND dobj.type = 'D'    
                                    WHERE c.TABLE_NAME = @TableName  
                                    ORDER BY c.TABLE_NAME, c.ORDINAL_POSITION ;  
       
                                    SELECT TOP 1 @TableSchema = TableOwner    
                                    FROM @ShowFields ;  
                                    SELECT @MaxFieldId = MAX(FieldID) FROM @ShowFields ;   
  
                                 if @NewTableName is not null begin  
                                  select @schema=isnull(parsename(@NewTableName,2), 'dbo'), @NewTableName=parsename(@NewTableName,1);  
                                  select @TblNameWSchema = quotename(@schema) + '.' + quotename(@NewTableName)  
                                 end else begin  
                                  select @schema=isnull(parsename(@TableName,2), 'dbo'), @TableName=parsename(@TableName,1);  
                                  select @TblNameWSchema = quotename(@schema) + '.' + quotename(@TableName)  
                                 end;  
      
                                 insert into @Definition(FieldValue)  
                                 values('if object_id(''' + @TblNameWSchema + ''') is null begin');  
  
                                    INSERT INTO @Definition(FieldValue)    
                                    VALUES('create table ' + @TblNameWSchema + '(');  
        
                                    INSERT INTO @Definition(FieldValue)    
                                        SELECT    
                                           CHAR(13) + space(4) +   
                                     CASE WHEN FieldID = 1 THEN '' ELSE ',' END +  
                                     quotename(FieldName) + ' ' +    
                                               CASE    
                                                   WHEN DomainName IS NOT NULL AND @UseSystemDataTypes = 0 THEN   
                                                        DomainName + CASE WHEN IsNullable = 1 THEN ' NULL ' ELSE ' NOT NULL ' END    
                                                   ELSE UPPER(DataType) +   
                                       CASE WHEN UPPER(DataType) = 'decimal' OR UPPER(DataType) = 'float' THEN '(' + CONVERT(varchar(10), NumericPrecision) + iif(NumericScale is null, '', ',' + CONVERT(varchar(10), isnull(NumericScale,0)) )  + ')' ELSE '' END +  
                                                      CASE WHEN IsCharColumn = 1 THEN '(' + case when MaxLength = '-1' Then 'max' else CAST(MaxLength AS VARCHAR(10)) end + ')' ELSE '' END +    
                                                      CASE WHEN (@RemoveIdentity = 0 and IdentityColumn = 1) THEN   
                                                                ' identity(' + CAST(IdentitySeed AS VARCHAR(5))+ ',' + CAST(IdentityIncrement AS VARCHAR(5)) + ')' ELSE '' END +    
                                                      CASE WHEN IsNullable = 1 THEN ' null ' ELSE ' not null ' END +    
                                                      /*CASE WHEN ColumnDefaultName IS NOT NULL AND @IncludeConstraints = 1 THEN  
                                                                'CONSTRAINT [' + ColumnDefaultName + '] DEFAULT' + UPPER(ColumnDefaultValue) ELSE '' END */   
                                                      CASE WHEN ColumnDefaultValue IS NOT NULL AND @IncludeConstraints = 1 THEN  
                                                                'default' + UPPER(ColumnDefaultValue) ELSE '' END    
                                                   END   
                                        FROM    @ShowFields ;  
             
                                        IF @IncludeConstraints = 1    
                                        BEGIN    
                                            INSERT INTO @Definition(FieldValue)    
                                            SELECT space(4) +   
                                    ',constraint [' + name + '] foreign key (' + ParentColumns + ') references [' + ReferencedObject + '](' + ReferencedColumns + ')'    
                                            FROM    
                                            (    
                                                SELECT    
                                                ReferencedObject = OBJECT_NAME(fk.referenced_object_id), ParentObject = OBJECT_NAME(parent_object_id),fk.name,    
                                                REVERSE(SUBSTRING(REVERSE((    
                                                SELECT cp.name + ','    
                                                FROM    
                                                sys.foreign_key_columns fkc    
                                                JOIN sys.columns cp ON fkc.parent_object_id = cp.object_id AND fkc.parent_column_id = cp.column_id    
                                                WHERE fkc.constraint_object_id = fk.object_id    
                                                FOR XML PATH('')    
                                                )), 2, 8000)) ParentColumns,    
                                                REVERSE(SUBSTRING(REVERSE((    
                                                SELECT cr.name + ','    
                                                FROM    
                                                sys.foreign_key_columns fkc    
                                                JOIN sys.columns cr ON fkc.referenced_object_id = cr.object_id AND fkc.referenced_column_id = cr.column_id    
                                                WHERE fkc.constraint_object_id = fk.object_id    
                                                FOR XML PATH('')    
                                                )), 2, 8000)) ReferencedColumns    
                                                FROM sys.foreign_keys fk    
                                            ) a    
                                            WHERE ParentObject = @TableName ;  
                
                                            INSERT INTO @Definition(FieldValue)    
                                            SELECT space(4) + ',constraint [' + name + '] check ' + definition FROM sys.check_constraints    
                                            WHERE OBJECT_NAME(parent_object_id) = @TableName ;  
  
                                  END  -- Include Constraints  
    
                                        insert into @Definition(FieldValue)    
                                        values(') ; ') ;  
  
                                        insert into @Definition(FieldValue)    
                                        values('end; --') ;  
  
                                        insert into @Definition(FieldValue)    
                                        values('go') ;  
    
                                        IF @IncludeIndexes = 1    
                                        BEGIN    
                                            INSERT INTO @Definition(FieldValue)    
                                   SELECT   
                                    altstatement = CASE   
                                     when i.is_primary_key = 1 then  
                                     'if not exists (select 1 from sys.indexes i where i.name = ''' + i.name + ''' and object_name(i.object_id) = ''' + object_name(o.object_id) + ''')' + @lf +  
                                     '    alter table ' + schema_name(o.schema_id) + '.' + object_name(o.object_id) + ' add constraint '+ QUOTENAME(pk.name) + ' primary key ' + case when i.[type] = 2 then 'nonclustered' when i.[type] = 1 then 'clustered' end + ' ('+ISNULL(ckey.cols,ikey
                                .cols)+')'   
                                     when i.is_unique_constraint =  1 then  
                                     'if not exists (select 1 from sys.indexes i where i.name = ''' + i.name + ''' and object_name(i.object_id) = ''' + object_name(o.object_id) + ''')' + @lf +  
                                     '    alter table ' + schema_name(o.schema_id) + '.' + object_name(o.object_id) + ' add constraint '+ quotename(uk.name) + ' unique ' + case when i.[type] = 2 then 'nonclustered' when i.[type] = 1 then 'clustered' end + ' ('+isnull(ckey.cols,ikey.cols
                                )+')'   
                                     when i.index_id = 1 and i.is_primary_key = 0 then  
                                     'if not exists (select 1 from sys.indexes i where i.name = ''' + i.name + ''' and object_name(i.object_id) = ''' + object_name(o.object_id) + ''')' + @lf +  
                                     '    create '+ case when i.is_unique = 1 then 'unique' else '' end+' clustered index '+quotename(i.name)+ ' on ' + schema_name(o.schema_id) + '.' + object_name(o.object_id) + ' ('+ckey.cols+')'  
                                     + case when i.has_filter = 1 then ' where ' + i.filter_definition else '' end   
                                     when i.type = 6 then  
                                     'create nonclustered columnstore index ' + quotename(i.name) + ' on ' + schema_name(o.schema_id) + '.' + object_name(o.object_id) + ' ('+ikey.cols+') ;'  
                                     when i.index_id <> 1 then   
                                     'if not exists (select 1 from sys.indexes i where i.name = ''' + i.name + ''' and object_name(i.object_id) = ''' + object_name(o.object_id) + ''')' + @lf +  
                                     '    create '+case when i.is_unique = 1 then 'unique' else '' end+' nonclustered index '+quotename(i.name)+ ' on ' + schema_name(o.schema_id) + '.' + object_name(o.object_id) + ' ('+ckey.cols+')'+isnull(' include ('+ikey.cols+')','')  
                                     + case when i.has_filter = 1 then ' where ' + i.filter_definition else '' end   
                                    END +  
                                    case when i.type in (0,1,2) then   
                                     ' with (fillfactor=' + case when i.fill_factor = 0 or i.fill_factor = 100 then '95' else convert(varchar(3),i.fill_factor) end +  
                                     case when i.ignore_dup_key=1 then ',ignore_dup_key=on' else '' end +  
                                     ');' else ''  
                                    end  
                                   FROM sys.indexes i join sys.objects o on i.object_id = o.object_id and (o.type = 'U' or o.type = 'V')  
                                    LEFT JOIN sys.objects pk ON pk.parent_object_id = i.object_id AND pk.[type] = 'pk'  
                                    LEFT JOIN sys.objects uk ON uk.parent_object_id = i.object_id AND uk.[type] = 'uq'  
                                    OUTER APPLY  
                                     (  
                                     SELECT STUFF((SELECT ',' + QUOTENAME(c.name) + ' ' + CASE is_descending_key WHEN 1 THEN 'DESC' ELSE '' END  
                                     FROM sys.index_columns ic  
                                      INNER JOIN sys.all_columns c ON c.column_id = ic.column_id AND c.object_id = ic.object_id  
                                     WHERE ic.index_id = i.index_id   
                                      AND ic.object_id = i.object_id  
                                      AND ic.is_included_column = 0 --this column is not included  
                                     ORDER BY ic.key_ordinal --order by the why it was entered  
                                     FOR XML PATH('')),1,1,'')  
                                     ) ckey(cols)  
                                    OUTER APPLY  
                                     (  
                                     SELECT STUFF((SELECT ',' + QUOTENAME(c.name)  
                                     FROM sys.index_columns ic  
                                      INNER JOIN sys.all_columns c ON c.column_id = ic.column_id AND c.object_id = ic.object_id  
                                     WHERE ic.index_id = i.index_id  
                                      AND ic.object_id = i.object_id  
                                      AND ic.is_included_column = 1 --column is included  
                                     ORDER BY ic.key_ordinal --order by way it was entered  
                                     FOR XML PATH('')),1,1,'')  
                                     ) ikey(cols)  
                                   WHERE i.object_id = OBJECT_ID(@tableName)  
                                    AND i.[type] > 0 --Not a heap ""index  
                                    AND i.is_disabled = 0 --Index is not disabled  
  
                                        END;  -- Include Indexes   
          
                                        insert into @Definition(FieldValue)    
                                        values('go') ;  
  
                                  if (@ResultsToText = 1) begin  
                                   declare @line varchar(max) ;  
                                   declare cLines cursor for   
                                    select FieldValue from @Definition Order by DefinitionId ;  
                                   open cLines ;  
                                   Fetch Next From cLines into @line ;  
                                   while (@@Fetch_Status = 0) begin  
      
                                    print replace(@line, char(13), '') ;  
                                    Fetch Next From cLines into @line ;  
                                   end ;  
                                   close cLines ;  
                                   deallocate cLines ;   
                                  end else begin  
                                   INSERT INTO @MainDefinition(FieldValue)    
                                   SELECT FieldValue FROM @Definition    
                                   ORDER BY DefinitionID ASC    
           
                                   SELECT * FROM @MainDefinition  ;  
                                  end ;          
                                END";
                    // With @ResultsToText = 1, the default, each line is PRINTed with carriage
                    // returns removed; otherwise the lines come back as one result set in
                    // DefinitionID order. The go lines are batch separators for client tools
                    // rather than T-SQL, so the output is meant to be run from such a tool, not
                    // passed to EXEC.
                    Query(qry);
                }

            }
        }

        /// <summary>
        /// Finds the object-viewer procedure for a form and runs it. It reads fk_ocvId from
        /// MetaDataFormsOCVMap for the form named in storedProcParams. It continues only when that
        /// id is above -1 and OCVSettingsDAL returns a setting for it. The setting's
        /// StoredProcedure and the same parameter object then go to GenericObjectViewerDAL. Every
        /// other case returns null, so callers have to handle null.
        /// </summary>
        public static StoredProcResults GetFormOCV(JObject storedProcParams, DTO_User userContext)
        {
            try
            {
                string qry = "select fk_ocvId from MetaDataForms MDF join MetaDataFormsOCVMap MDFO on MDFO.fk_FormConfigId = MDF._FormConfigId where MDF.FormName = @formName";
                // storedProcParams must carry a formName entry. Its value is cast to string and
                // bound as @formName, and the whole object is forwarded to the viewer procedure
                // later.
                Dictionary<string, object> param = new Dictionary<string, object>
                    {
                        { "formName", (string)storedProcParams["formName"]}
                    };

                List<int> results = new List<int>();
                // The empty list created on the line before is replaced by the query result.
                results = BaseDAL.Query<int>(qry, param);

                if (results.Count > 0)
                {
                    // The query has no ORDER BY, so when a form has several map rows, the database
                    // decides which id comes first, and only that one is used.
                    int OCVId = results[0];

                    // An id of -1 or lower skips the settings lookup and falls through to the null
                    // return.
                    if (OCVId > -1)
                    {
                        DTO_OCVSettings ocvSetting = OCVSettingsDAL.GetOCVSettingFromId(OCVId);
                        if (ocvSetting != null)
                        {
                            // storedProcParams is passed through unchanged, so the viewer
                            // procedure receives formName and any other keys the caller set.
                            return GenericObjectViewerDAL.getFormDataFromStoredProcedure(ocvSetting.StoredProcedure, storedProcParams);
                        }
                    }
                }

                return null;
            }
            catch (Exception exp)
            {
                // Logs the exception under the caller's FullName before it leaves this method.
                ErrorHandler.AppHandleError(exp, userContext.FullName, "");
                // throw; rethrows the same exception object with its stack trace intact, so
                // callers see the original failure after it has been logged.
                throw;
            }
        }

        /// <summary>
        /// Reads the current status of one form object from the form's own table, named by
        /// formObject.TableName. The result includes the status text from z_dim_FormReport_status,
        /// the last updater's display name, the last modification time and the read-only flag. Only
        /// the first returned row is used.
        /// </summary>
        public static DTO_FormsEngineResponse_Status getReportStatus(DTO_FormsEngineFormStatus formData, DTO_FormsEngineForm formObject, string formTablePrimaryKey)
        {

            List<Response_Form_Status> resultList = new List<Response_Form_Status>();
            DTO_FormsEngineResponse_Status response_Status = new DTO_FormsEngineResponse_Status();

            string qry = string.Empty;

            // The table, its status column and the key column are spliced into the SQL text, while
            // the key value is bound as @formId. The status join matches ETLOutputKey, which the
            // seed script sets equal to _key. Both joins are LEFT joins, so a row with an unknown
            // status or user still returns, with NULLs in those columns.
            qry = @"select distinct zdim._key as StatusId, zdim.FriendlyName as ReportStatus, u.DisplayName as LastUpdatedBy, z.ts_last_modified as LastUpdatedOn, z.flag_readonly as IsReadOnly
                           from " + formObject.TableName + @" z LEFT JOIN z_dim_FormReport_status zdim on z." + formObject.StatusTable_fk + @" = zdim.ETLOutputKey
                           LEFT JOIN users u on z.fk_lastupdatedby = u.Id
                           where z." + formTablePrimaryKey + "= @formId";

            // dataObjectId is the only bound value; the rest of the query's variable parts are
            // identifiers.
            Dictionary<string, object> parameters = new Dictionary<string, object> {
                { "formId", formData.dataObjectId }
            };

            resultList = Query<Response_Form_Status>(qry, parameters);
            // When no row matches, nothing is copied, and the returned object keeps its default
            // StatusId, texts and flag.
            if (resultList != null && resultList.Count > 0)
            {
                response_Status.StatusId = resultList[0].StatusId;
                // Status text and user name fall back to (Unknown) both for NULL, which an
                // unmatched LEFT JOIN gives, and for an empty string.
                response_Status.LastUpdatedBy = (String.IsNullOrEmpty(resultList[0].LastUpdatedBy)) ? "(Unknown)" : resultList[0].LastUpdatedBy;
                response_Status.ReportStatus = (String.IsNullOrEmpty(resultList[0].ReportStatus)) ? "(Unknown)" : resultList[0].ReportStatus;
                response_Status.IsReadOnly = resultList[0].IsReadOnly;

                // HH gives a 24-hour clock, so a time of 2:05:09 PM is written as 14:05:09 after
                // the date part.
                response_Status.LastUpdatedOn = resultList[0].LastUpdatedOn.ToString("yyyy-MM-dd HH:mm:ss");
            }



            return response_Status;
        }

        /// <summary>
        /// Sends one status change to a workflow procedure and returns the int from Execute.
        /// Besides Forms_WorkFlow_Default, any procedure named in workflowProcName must accept the
        /// same eight named parameters.
        /// </summary>
        public static int updateWorkflowStatus(DTO_FormsEngineFormStatus formData, DTO_FormsEngineForm formObject, string formTablePrimaryKey, string fk_to_formTable)
        {
            bool isCommentHighlight = false;
            // A comment is highlighted only when the flag converts to true and comment text is
            // present. A highlight request with an empty comment sends false.
            if (Helper.ConvertToBool(formData.commentHighLight) && !String.IsNullOrEmpty(formData.formComment))
            {
                isCommentHighlight = true;
            }

            // EXEC @workflowProcName runs the procedure whose name the variable holds, so the name
            // travels as a parameter, like every value, instead of being spliced into the text.
            string qry = "EXEC @workflowProcName @formStatus=@formStatus, @formId=@formId, @updated_by=@updated_by, @formConfigId=@formConfigId, @comment=@comment, @commentHighlight=@commentHighlight, @formTablePrimaryKey=@formTablePrimaryKey, @fk_to_formTable=@fk_to_formTable";

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            // Null strings are sent as empty strings here and in the lines below, never as NULL.
            parameters["workflowProcName"] = formData.workflowProcName ?? string.Empty;
            // With Forms_WorkFlow_Default, a formStatus of 0 makes the procedure read the current
            // status back from z_consults_patient_flow or z_consults instead of setting a new one.
            parameters["formStatus"] = formData.formStatus;
            // Sent as text to match the varchar(100) @formId of Forms_WorkFlow_Default, which
            // concatenates it into its dynamic UPDATE.
            parameters["formId"] = Convert.ToString(formData.dataObjectId) ?? string.Empty;
            // formUser has to be set; its Id becomes fk_lastupdatedby on the form row and fk_user
            // on the workflow row.
            parameters["updated_by"] = formData.formUser.Id;
            // Selects the MetaDataForms row from which the procedure reads the table name,
            // workflow table, status column and form name.
            parameters["formConfigId"] = formObject.FormConfigId;
            parameters["comment"] = formData.formComment ?? string.Empty;
            parameters["commentHighlight"] = isCommentHighlight;
            // This value and the next one name columns, not values: the key column of the form
            // table and the form-reference column of the workflow table.
            parameters["formTablePrimaryKey"] = formTablePrimaryKey ?? string.Empty;
            parameters["fk_to_formTable"] = fk_to_formTable ?? string.Empty;

            return Execute(qry, parameters);
        }

        /// <summary>
        /// Writes isReadOnly into flag_readonly on one row of the form's table; isReadOnly and
        /// getReportStatus read the same column back. The table and key column names are spliced
        /// into the SQL, while the flag and the key value are bound.
        /// </summary>
        public static int ToggleReadOnly(DTO_FormsEngineFormStatus formData, DTO_FormsEngineForm formObject, string formTablePrimaryKey)
        {
            string qry = "Update " + formObject.TableName + " SET  flag_readonly = @IsReadOnly where " + formTablePrimaryKey + " = @formId;";

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters["IsReadOnly"] = formData.isReadOnly;
            parameters["formId"] = formData.dataObjectId;

            return Execute(qry, parameters);
        }

        /// <summary>
        /// Builds a list query over a lookup table. It returns _key plus selectColumn as Value, and
        /// optionally additionalSelColumn as Value1, for rows with _key &gt; 0 and available = 1
        /// and an optional extra filter. Rows are sorted ascending by displayOrderColumn, or by
        /// ETLOutputKey when that argument is the empty string. Example: z_dim_Test_ProtocolList,
        /// FriendlyName, no extra column, DisplayOrder and the filter Speciality = 'Test_radio'
        /// return Radio Button 1 then Radio Button 2, with DisplayOrder 10 and 20.
        /// </summary>
        public List<DTO_FormsEngineTable> GetList(string tableName, string selectColumn, string additionalSelColumn, string displayOrderColumn, string filter)
        {

            // All arguments are spliced into the SQL as they stand. filter is appended after AND,
            // so it must be a complete SQL condition.
            string qry = "SELECT _key, " + selectColumn + " As Value" + (!String.IsNullOrEmpty(additionalSelColumn) ? ", " + additionalSelColumn + " AS Value1" : "") 
                + " FROM " + tableName + " where _key > 0 And available = 1 " + (String.IsNullOrEmpty(filter) ? "" : "AND " + filter) 
                + " order by " + (displayOrderColumn != "" ? displayOrderColumn : "ETLOutputKey") + " ASC";

            List<DTO_FormsEngineTable> resultList = new List<DTO_FormsEngineTable>();
            resultList = Query<DTO_FormsEngineTable>(qry);
            return resultList;
        }

        /// <summary>
        /// Returns every form that has a layout row. The inner join to MetaDataFormsLayout drops
        /// forms without one, and lists a form once per layout row when it has several.
        /// </summary>
        public List<DTO_FormsEngineForm> GetForms()
        {
            // AdditionalJsFiles is returned under the alias AdditionalJsFilestoList. Selecting
            // IsSingleton requires the column added in FormsWidgetMasterDALInitialize.
            string qry = @"Select 
                MDF._FormConfigId as FormConfigId
                , MDFL.Template as Template
                , MDFL.TitleBgColor as TitleBgColor
                , MDF.FormName as FormName
                , MDF.TableName as TableName
                , MDF.Description as Description
                , MDF.StatusTable_fk as StatusTable_fk
                , MDF.WorkFlowTable as WorkFlowTable
                , MDF.FilterOn as FilterOn
                , MDF.FieldMapTable as FieldMapTable
                , MDF.FieldAuditsTable as FieldAuditsTable
                , MDF.SQLHelper as SQLHelper
                , MDF.AdditionalJsFiles as AdditionalJsFilestoList
                , MDF.IsGlobal as IsGlobal
                ,MDF.IsSingleton as IsSingleton
                from MetaDataFormsLayout MDFL JOIN MetaDataForms MDF on MDF._FormConfigId = MDFL.fk_FormConfigId";

            List<DTO_FormsEngineForm> resultList = Query<DTO_FormsEngineForm>(qry);

            return resultList;
        }

        /// <summary>
        /// Loads every row of z_dim_audit_message into a dictionary keyed by Id as text, so Id 12
        /// is stored under the key 12. Dictionary.Add throws ArgumentException for a repeated key,
        /// so two rows with the same Id make the whole call fail.
        /// </summary>
        public static Dictionary<string, ResponseCheckboxAuditMessage> GetAuditMessages()
        {
            Dictionary<string, ResponseCheckboxAuditMessage> DedupAuditMessages = new Dictionary<string, ResponseCheckboxAuditMessage>();
            string qry = @"select Id, TrueMessage, FalseMessage, UnknownMessage
                          from z_dim_audit_message";
            // The table is queried again on every call; the dictionary is built fresh each time
            // and not kept.
            List<ResponseCheckboxAuditMessage> AuditCheckboxMessageResultList = Query<ResponseCheckboxAuditMessage>(qry);
            foreach (ResponseCheckboxAuditMessage auditMessageItem in AuditCheckboxMessageResultList)
            {
                DedupAuditMessages.Add(auditMessageItem.Id.ToString(), auditMessageItem);
            }

            return DedupAuditMessages;
        }




        /// <summary>
        /// Runs Forms_GetFormValidatorsById for the form and joins the first column of every row
        /// with a comma and a space, giving all validator objects as one text. No rows give an
        /// empty string, as for the seeded form. The form id is appended to the EXEC text as an int
        /// rather than bound.
        /// </summary>
        public static string GetFormValidators(DTO_FormsEngineForm form)
        {
            string qry = "EXEC Forms_GetFormValidatorsById " + form.FormConfigId.ToString();
            DataSet results = Query(qry);
            // Tables[0] is the single result set that the procedure's SELECT produces, even when
            // it has no rows.
            DataTable dt = results == null ? null : results.Tables[0];

            // OfType<DataRow> turns the untyped row collection into a sequence that Select can
            // map.
            return string.Join(", ",
            dt.Rows.OfType<DataRow>().Select(r => r[0].ToString()));
        }

        /// <summary>
        /// Same pattern for Forms_GetFormSectionGroupsById. Each row holds one parent field's
        /// section list, so two parent fields give two key/values objects separated by a comma and
        /// a space.
        /// </summary>
        public static string GetFormSectionGroups(DTO_FormsEngineForm form)
        {
            string qry = "EXEC Forms_GetFormSectionGroupsById " + form.FormConfigId.ToString();
            DataSet results = Query(qry);
            DataTable dt = results == null ? null : results.Tables[0];
            return string.Join(", ",
            dt.Rows.OfType<DataRow>().Select(r => r[0].ToString()));
        }


        /// <summary>
        /// Turns Forms_GetFormConfigById rows into widget objects for one form. The names read here
        /// (id, name, displayOrder, type, value, multiSelectSections, required, domain, validator,
        /// help, audit) must keep matching the aliases in that procedure's final SELECT.
        /// </summary>
        public static IList<DTO_FormsEngineWidget> getWidgets(DTO_FormsEngineForm form)
        {
            // Both values are bound. A null FormName is sent as the empty string, and the
            // procedure selects rows by FormID alone.
            string qry = "EXEC Forms_GetFormConfigById @FormID, @formName";

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters["FormID"] = form.FormConfigId;
            parameters["formName"] = form.FormName ?? string.Empty;

            DataSet results = Query(qry, parameters);
            // Only the first table of the DataSet is mapped; the procedure's last statement is the
            // select that produces it.
            DataTable dt = results == null ? null : results.Tables[0];

            // A readonly widget is sent as type custom with custom set to readonly; every other
            // type passes through with custom null. multiple is true only for
            // multi-select-dropdown and is derived from the type alone, not from the multiple
            // column of MetaDataFormsFields.
            IList<DTO_FormsEngineWidget> items = dt.AsEnumerable().Select(row =>
            new DTO_FormsEngineWidget
            {
                id = row.Field<string>("id"),
                name = row.Field<string>("name"),
                displayOrder = row.Field<int>("displayOrder"),
                type = row.Field<string>("type") == "readonly" ? "custom" : row.Field<string>("type"),
                custom = row.Field<string>("type") == "readonly" ? "readonly" : null,
                value = row.Field<string>("value"),
                multiSelectSections = row.Field<string>("multiSelectSections"),
                multiple = row.Field<string>("type") == "multi-select-dropdown",
                required = row.Field<bool>("required"),
                domain = row.Field<string>("domain"),
                validator = row.Field<string>("validator"),
                help = row.Field<string>("help"),
                audit = row.Field<bool>("audit")

            }).ToList();
            return items;
        }

        /// <summary>
        /// Reads flag_readonly for one row of the named table. FirstOrDefault yields false when no
        /// row matches, so a missing object reads as editable.
        /// </summary>
        public static bool isReadOnly(DTO_FormsEngineFormStatus formData, string TableName, string formTablePrimaryKey ) {


            // Table and key column names are spliced into the SQL, while the key value is bound as
            // @dataObjectId.
            string qry = "Select flag_readonly From " + TableName + "  where " + formTablePrimaryKey + " = @dataObjectId;";

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters["dataObjectId"] = formData.dataObjectId;


            return Helper.ConvertToBool(Query<bool>(qry, parameters).FirstOrDefault());
        }


        /// <summary>
        /// Replaces the cache with a new empty dictionary, but only when it currently holds
        /// entries. A null or empty cache is left as it is, so creating a missing cache stays with
        /// Initialize.
        /// </summary>
        public static void ClearFormFieldCache() {
            // Because of this check, clearing an already empty cache keeps the same dictionary
            // instance.
            if (((formFieldCache!=null) && (formFieldCache.Count>0))) {
                formFieldCache= new Dictionary<int, List<DTO_FormField>>();
            }
        }
    }
}
