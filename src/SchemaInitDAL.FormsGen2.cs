/*
 * Builds or upgrades the SQL Server objects behind the forms engine in one static method that runs
 * a fixed sequence of DDL and seed statements, most of them gated on a check of what the database
 * already holds. It lays down the form metadata tables, then brings existing MetaDataForms,
 * MetaDataFormsFields and MetaDataFormsLayout tables up to the current column set. Next it
 * installs three read procedures that assemble form metadata into JSON-shaped text rows. When
 * App_DataMapperTools exists it registers two tools and creates the procedures that read and save
 * field values through a field map table. It finishes by seeding the multiselect lookup table and
 * repointing old drill-through targets to the newer forms route.
 */
using ValtaTo.Utilities;
using System;

namespace ValtaTo.DataLayer
{
    public partial class SchemaInitDAL : BaseDAL
    {
      
        /// <summary>
        /// This method will initialize the db tables for the Formsgen2 design.
        /// </summary>
        public static void Initialize_FormsGen2Schema()
        {
            // z_dim_audit_message clusters on the identity column _key, while Id is a separate
            // value supplied on insert and kept unique by its own constraint; each row holds three
            // 100-character messages, one for a true, one for a false and one for an unknown
            // outcome.
            string sql = @"CREATE TABLE [dbo].[z_dim_audit_message](
	                                [_key] [bigint] IDENTITY(1,1) NOT NULL,
	                                [Id] [bigint] UNIQUE NOT NULL,
	                                [TrueMessage] varchar(100) NOT NULL,
	                                [FalseMessage] varchar(100) NOT NULL,
	                                [UnknownMessage] varchar(100) NOT NULL,
	                                CONSTRAINT [PK_z_dim_audit_message] PRIMARY KEY CLUSTERED 
	                                (
	                                [_key] ASC
	                                )
	                                WITH (FILLFACTOR = 90) ON [PRIMARY]
	                                ) ON [PRIMARY]";
            // Every table below is handed to check_create_table the same way, its name together
            // with the full CREATE text; the column additions that follow some of them run their
            // own existence checks instead.
            check_create_table("z_dim_audit_message", sql);


            // The clustered primary key is _FormConfigId rather than the identity _id, so each
            // insert must supply a distinct _FormConfigId, and the other form tables refer to a
            // form by that value through their fk_FormConfigId columns. FieldMapTable and
            // FieldAuditsTable default to the shared map and audit tables but may name other
            // tables. IsGlobal defaults to 1 and IsSingleton to 0.
            sql = @"CREATE TABLE [dbo].[MetaDataForms](
                                    [_id] [int] IDENTITY(1,1) NOT NULL,
	                                [_FormConfigId] [int] NOT NULL,
	                                [FormName] [varchar](50) NOT NULL,
	                                [TableName] [varchar](50) NOT NULL,
	                                [Description] [varchar](2000) NULL,
	                                [StatusTable_fk] [varchar](50) NULL,
	                                [WorkFlowTable] [varchar](50) NULL,
                                    [FilterOn] [varchar](50) NULL,
                                    [FieldMapTable] [varchar](50) DEFAULT ('z_fact_formfieldMap') NOT NULL,
	                                [FieldAuditsTable] [varchar](50) DEFAULT ('z_fact_formfieldMapAudits') NOT NULL,
	                                [SQLHelper] [varchar](3000) NULL,
                                    [AdditionalJsFiles][varchar](max) DEFAULT ('[]') NOT NULL,
                                    [IsGlobal] BIT not null default((1)),
                                    [IsSingleton] BIT not null default((0)),
	                                CONSTRAINT [PK_MetaDataForms] PRIMARY KEY CLUSTERED 
	                                (
	                                [_FormConfigId] ASC
	                                )
	                                WITH (FILLFACTOR = 90) ON [PRIMARY]
	                                ) ON [PRIMARY]";

            // The CREATE above already carries every column the ALTER blocks below add, so on a
            // table made by it each check finds the column present and nothing runs; the blocks
            // only act on a MetaDataForms table that lacks some of them.
            check_create_table("MetaDataForms", sql);

            // sqlAlter, tableName and columnName are reused by every check below; tableName stays
            // MetaDataForms until it is switched to MetaDataFormsLayout for the TitleBgColor
            // column.
            string sqlAlter;
            string tableName = "MetaDataForms";
            string columnName = "FieldMapTable";
            // A column is added only when check_column_exist reports it absent, which keeps a
            // rerun from failing on a duplicate column name.
            if (!check_column_exist(tableName, columnName))
            {
                // Adding a NOT NULL column with a DEFAULT fills every existing row with that
                // default, so forms already stored point at z_fact_formfieldMap without a separate
                // UPDATE.
                sqlAlter = $"ALTER TABLE {tableName} ADD {columnName} [varchar](50) DEFAULT ('z_fact_formfieldMap') NOT NULL";
                runsql(sqlAlter);
            }

            columnName = "FieldAuditsTable";
            if (!check_column_exist(tableName, columnName))
            {
                // Same pattern as FieldMapTable: rows already present receive
                // z_fact_formfieldMapAudits.
                sqlAlter = $"ALTER TABLE {tableName} ADD {columnName} [varchar](50) DEFAULT ('z_fact_formfieldMapAudits') NOT NULL";
                runsql(sqlAlter);
            }

            // alter column SQLHelper
            columnName = "SQLHelper";
            if (!check_column_exist(tableName, columnName))
            {
                // SQLHelper is nullable with no default, so existing rows read NULL once it is
                // added.
                sqlAlter = $"ALTER TABLE {tableName} ADD {columnName} [varchar](3000) NULL";
                runsql(sqlAlter);
            }

            // Alter Column AdditionalJsFiles
            columnName = "AdditionalJsFiles";
            if (!check_column_exist(tableName, columnName))
            {
                // Existing rows receive the text [], an empty JSON array, so AdditionalJsFiles is
                // never NULL, including on rows that were already in the table.
                sqlAlter = $"ALTER TABLE {tableName} ADD {columnName} [varchar](max) DEFAULT ('[]') NOT NULL";
                runsql(sqlAlter);
            }

            // Alter columns isGlobal and Singleton
            columnName = "IsGlobal";
            // IsGlobal and IsSingleton are checked one at a time, so a table that already has one
            // of them still gets the other. Existing forms become global with 1, and
            // DataMapperTools_PostFormsData narrows its delete to the posting user only when a
            // form's IsGlobal is 0.
            if (!check_column_exist(tableName, columnName))
            {
                sqlAlter = $"ALTER TABLE {tableName} ADD {columnName} BIT not null default((1))";
                runsql(sqlAlter);
            }

            columnName = "IsSingleton";
            if (!check_column_exist(tableName, columnName))
            {
                // Existing forms receive IsSingleton 0, the same value the CREATE default gives
                // new rows.
                sqlAlter = $"ALTER TABLE {tableName} ADD {columnName} BIT not null default((0))";
                runsql(sqlAlter);
            }

            // Each button row ties a form (fk_FormConfigId) to a status and a workflow; Available
            // defaults to 1 and displayorder to -1, so a row inserted with only the three keys is
            // available and carries order -1.
            sql = @"CREATE TABLE [dbo].[MetaDataFormsButtons](
	                         [_id] [int] IDENTITY(1,1) NOT NULL,
	                         [fk_FormConfigId] [int] NOT NULL,
	                         [fk_formStatusId] [int] NOT NULL,
                             [fk_workflow] [int] NOT NULL,
	                         [Available] [bit] DEFAULT ((1)) NOT NULL,
                             [displayorder] [int] DEFAULT ((-1)) NOT NULL,
	                         CONSTRAINT [PK_MetaDataFormsButtons] PRIMARY KEY CLUSTERED 
	                         (
	                         [_id] ASC
	                         )
	                         WITH (FILLFACTOR = 90) ON [PRIMARY]
	                         ) ON [PRIMARY]";
            check_create_table("MetaDataFormsButtons", sql);

     
            // One row per field placed on a form. fk_MetaDataField is the field id the procedures
            // below return and accept, fk_Widget selects the widget type from
            // MetaDataFormsWidgets, and fk_formsection, when set, places the field in a section.
            // Speciality is the value Forms_GetFormConfigById matches against a dimension table's
            // Speciality to pick the field's choices. fk_FormConfigId and DisplayOrder default to
            // -1, Audit and multiple to 0.
            sql = @"CREATE TABLE [dbo].[MetaDataFormsFields](
                        		 [_FieldId] [INT] IDENTITY(1,1) NOT NULL
	                            ,[fk_FormConfigId] [INT] DEFAULT ((-1)) NOT NULL
	                            ,[fk_MetaDataField] [INT] NOT NULL
	                            ,[fk_Widget] [INT] NOT NULL
	                            ,[FieldName] [VARCHAR](100) NOT NULL
	                            ,[fk_formsection] [INT] NULL
	                            ,[DefaultValue] [VARCHAR](2048) NULL
	                            ,[Validator] [VARCHAR](50) NULL
	                            ,[Required] [BIT] NOT NULL
	                            ,[Help] [VARCHAR](2048) NULL
	                            ,[Audit] [BIT]  DEFAULT ((0)) NULL
	                            ,[emptyfield] [VARCHAR](50) NULL
	                            ,[multiple] [BIT]  DEFAULT ((0)) NOT NULL
	                            ,[DisplayOrder] [INT]  DEFAULT ((-1)) NOT NULL
	                            ,[Speciality] [VARCHAR](100) NULL
                        	 CONSTRAINT [PK_MetaDataFormsFields] PRIMARY KEY CLUSTERED 
                             (
                             [_FieldId] ASC
                             )
                             WITH (FILLFACTOR = 90) ON [PRIMARY]
                             ) ON [PRIMARY]";
            // Forms_GetFormConfigById joins this table to MetaDataFormsWidgets with an inner join,
            // so a field whose fk_Widget has no widget row does not appear in that procedure's
            // output.
            check_create_table("MetaDataFormsFields", sql);
            // DataMapperTools_PostFormsData saves only the fields that are not read-only.
            sql = @"ALTER TABLE [dbo].[MetaDataFormsFields] ADD [readonly] [BIT] DEFAULT ((0)) NOT NULL";
            // readonly is not in the CREATE text above, so this ALTER is what gives it to new and
            // existing tables alike; NOT NULL with DEFAULT 0 leaves every field already stored
            // with readonly 0.
            check_add_column("MetaDataFormsFields", "readonly", sql);

            // Each layout row names a Template for one form by fk_FormConfigId, under an identity
            // key.
            sql = @"CREATE TABLE [dbo].[MetaDataFormsLayout](
	                         [_FormLayoutId] [int] IDENTITY(1,1) NOT NULL,
	                         [fk_FormConfigId] [int] NOT NULL,
	                         [Template] [varchar](50) NOT NULL,
	                         CONSTRAINT [PK_MetaDataFormsLayout] PRIMARY KEY CLUSTERED 
	                         (
	                         [_FormLayoutId] ASC
	                         )
	                         WITH (FILLFACTOR = 90) ON [PRIMARY]
	                         ) ON [PRIMARY]";
            check_create_table("MetaDataFormsLayout", sql);

            //alter the colum on "MetaDataFormsLayout" table
            tableName = "MetaDataFormsLayout";
            // TitleBgColor is not in the CREATE text for MetaDataFormsLayout and arrives only
            // through this ALTER; it is nullable, so existing layouts read NULL.
            columnName = "TitleBgColor"; ;
            if (!check_column_exist(tableName, columnName))
            {
                sqlAlter = $"ALTER TABLE {tableName} ADD {columnName} nvarchar(128) NULL";
                runsql(sqlAlter);
            }


            // Pairs a form's fk_FormConfigId with an fk_ocvId, one pair per identity row.
            sql = @"CREATE TABLE [dbo].[MetaDataFormsOCVMap](
	                         [_id] [int] IDENTITY(1,1) NOT NULL,
	                         [fk_FormConfigId] [int] NOT NULL,
	                         [fk_ocvId] [int] NOT NULL,
	                         CONSTRAINT [PK_MetaDataFormsOCVMap] PRIMARY KEY CLUSTERED 
	                         (
	                         [_id] ASC
	                         )
	                         WITH (FILLFACTOR = 90) ON [PRIMARY]
	                         ) ON [PRIMARY]";
            check_create_table("MetaDataFormsOCVMap", sql);

            // The clustered key is _sectionId, not the identity _Id, so section ids are supplied
            // on insert and must be unique across all forms. ParentFieldKey is matched against
            // fields' fk_MetaDataField by Forms_GetFormSectionGroupsById, which also leaves out
            // sections with Default_section set.
            sql = @"CREATE TABLE [dbo].[MetaDataFormsSections](
                               	 [_Id] [INT] IDENTITY(1,1) NOT NULL
	                            ,[_sectionId] [INT] NOT NULL
	                            ,[ParentFieldKey] [INT] NULL
	                            ,[fk_FormConfigId] [INT] NOT NULL
	                            ,[DisplayOrder] [INT] NOT NULL
	                            ,[Default_section] [BIT] NOT NULL
                                CONSTRAINT [PK_MetaDataFormsSections] PRIMARY KEY CLUSTERED 
                                (
                                [_sectionId] ASC
                                )
                                WITH (FILLFACTOR = 90) ON [PRIMARY]
                                ) ON [PRIMARY]";
            check_create_table("MetaDataFormsSections", sql);

            // The seed INSERT travels in the same batch as the CREATE, so the widget list is
            // written whenever that batch runs; IDENTITY(1,1) gives the 19 rows _WidgetId values 1
            // through 19 on a new table. Several Type strings, such as radio, checkbox,
            // checkBoxGroup, single-select-dropdown and multi-select-dropdown, are tested
            // literally in Forms_GetFormConfigById, so renaming one here changes how that
            // procedure treats its fields.
            sql = @"CREATE TABLE [dbo].[MetaDataFormsWidgets](
	                         [_WidgetId] [int] IDENTITY(1,1) NOT NULL,
	                         [Type] [varchar](50) NOT NULL,
	                         CONSTRAINT [PK_MetaDataFormsWidgets] PRIMARY KEY CLUSTERED 
	                         (
	                         [_WidgetId] ASC
	                         )
	                         WITH (FILLFACTOR = 90) ON [PRIMARY]
	                         ) ON [PRIMARY]
                             INSERT into dbo.MetaDataFormsWidgets(Type)
                             values 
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
                             ,('radioselect')
                             ,('date')";
            check_create_table("MetaDataFormsWidgets", sql);

            // Each workflow row names a stored procedure; Available defaults to 0, so a workflow
            // inserted without that column starts at 0.
            sql = @"CREATE TABLE [dbo].[MetaDataFormsWorkflows](
	                         [_id] [int] IDENTITY(1,1) NOT NULL,
	                         [WorkflowName] [varchar](100) NOT NULL,
                             [StoredProcedure] [varchar](100) NOT NULL,
                             [Available] [bit] DEFAULT ((0)) NOT NULL,
	                         CONSTRAINT [PK_MetaDataFormsWorkflows] PRIMARY KEY CLUSTERED 
	                         (
	                         [_id] ASC
	                         )
	                         WITH (FILLFACTOR = 90) ON [PRIMARY]
	                         ) ON [PRIMARY]";
            check_create_table("MetaDataFormsWorkflows", sql);



            // Maps a role (fk_RoleId) to a workflow status (fk_WorkflowStatus), one pair per
            // identity row.
            sql = @"CREATE TABLE [dbo].[MetaDataFormsRolesButtonMap](
	                   	     [_id] [int] IDENTITY(1,1) NOT NULL,
	                         [fk_RoleId] [int] NOT NULL,
	                         [fk_WorkflowStatus] [int] NOT NULL,
	                         CONSTRAINT [PK_MetaDataFormsRolesButtonMap] PRIMARY KEY CLUSTERED 
	                         (
	                         [_id] ASC
	                         )
	                         WITH (FILLFACTOR = 90) ON [PRIMARY]
	                         ) ON [PRIMARY]";
            check_create_table("MetaDataFormsRolesButtonMap", sql);

            // The unique constraint spans fk_status_current, fk_status_blocking and fk_ImagingType
            // but not fk_site, so a given current and blocking pair for one imaging type can be
            // stored only once whatever its site; a second row repeating that triple for another
            // site is rejected.
            sql = @"create table [dbo].[MetaDataFormsWorkflowRules](
                            [Id] INT identity(1,1) not null 
                            ,[fk_status_current] INT not null 
                            ,[fk_status_blocking] INT not null 
                            ,[fk_site] INT not null 
                            ,[fk_ImagingType] INT not null 
	                        ,constraint [PK_MetaDataFormsWorkflowRules] primary key clustered ([Id] ) with (fillfactor=90)
	                        ,constraint [UQ_MetaDataFormsWorkflowRules] unique nonclustered ([fk_status_current] ,[fk_status_blocking] ,[fk_ImagingType] ) with (fillfactor=90)) ; ";
            check_create_table("MetaDataFormsWorkflowRules", sql);

            // create the stored procedures:
            sql = "Forms_GetFormConfigById";
            // Each procedure is created only when check_procedure_exist returns false, so an
            // existing definition stays as it is even if the text below differs.
            if (!check_procedure_exist(sql))
            {
                // NOString and YESString form the fixed two-entry domain returned for
                // checkBoxGroup and checkbox widgets; the domain CASE reaches it for checkBoxGroup
                // too, because its first branch lists only multi-select-dropdown,
                // single-select-dropdown and radio.
                string NOString = "{ \"\"key\"\": \"\"NO\"\", \"\"value\"\": \"\"NO\"\"}";
                string YESString = "{ \"\"key\"\": \"\"YES\"\", \"\"value\"\": \"\"YES\"\" }";
                // The single quotes inside this fragment close and reopen the surrounding T-SQL
                // literal so each #DomainValues row's _key and FriendlyName are concatenated in.
                // FOR XML PATH joins the rows as ', {entry} ' pieces and STUFF removes the first
                // character, so rows A and B become ' {A} , {B} ', which the select wraps in
                // brackets.
                string domainformatstring = "{\"\"key\"\":\"\"' + dv._key + '\"\", \"\"value\"\":\"\"' + FriendlyName + '\"\"}";

                // Keys each entry by the letter s plus the row's FormSection, so FormSection 4
                // with FriendlyName Left yields an entry keyed s4. This list fills
                // multiSelectSections only for a single-select-dropdown, multi-select-dropdown or
                // checkBoxGroup field with a dimension table and a non-null fk_formsection; the
                // same kind of field without a section gets the domain list, and every other field
                // gets its DefaultValue.
                string sectionstring = "{\"\"key\"\":\"\"s' + CAST(FormSection as nvarchar(10)) + '\"\", \"\"value\"\":\"\"' + FriendlyName + '\"\"}";
                // A cursor first visits each distinct field of form @FormID whose widget is
                // multi-select-dropdown, checkBoxGroup, single-select-dropdown or radio and,
                // through dynamic SQL against the table named in MetaDataField.TableName, copies
                // that table's rows with _key above 0, Available 1 and Speciality equal to the
                // field's Speciality into #DomainValues. The final select then returns one row per
                // form field, and two CROSS APPLYs fold the field's #DomainValues rows into its
                // domain and section lists, ordered by DisplayOrder then FriendlyName.
                sql = @"CREATE Procedure [dbo].[Forms_GetFormConfigById]   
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
			MDFW.Type in ('checkBoxGroup', 'checkbox') THEN '[ 
            { " + NOString + "," + YESString + @"}
             ]' ELSE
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
        select stuff((select ', " + domainformatstring + @" '
            from #DomainValues dv 
			--left join z_Dim_Protocol_SiteMap dsm on dsm.dim_key = dv._key

            where dv.FieldKey = MD.FieldKey
            --and(dsm.siteCode <> @siteCode OR dsm.dim_key is NULL)

            order by dv.DisplayOrder, dv.FriendlyName
            for xml path(''), type).value('.', 'NVARCHAR(MAX)'),1,1,'') as dom
	) as dom(domstr)
            cross apply(
        select stuff((select ', " + sectionstring + @" '
            from #DomainValues dv 
			--left join z_Dim_Protocol_SiteMap dsm on dsm.dim_key = dv._key

            where dv.FieldKey = MD.FieldKey
            --and(dsm.siteCode <> @siteCode OR dsm.dim_key is NULL)

            order by dv.DisplayOrder, dv.FriendlyName
            for xml path(''), type).value('.', 'NVARCHAR(MAX)'),1,1,'') as section
	) as section(sec_str)
    where MDF._FormConfigId = @FormID
end;";
                // CREATE PROCEDURE has to be the only statement in its batch, so each procedure
                // text is sent on its own through Query with no parameters.
                Query(sql, null);
            }

            // Forms_GetFormValidatorsById
            sql = "Forms_GetFormValidatorsById";
            // Returns one text row per field of @FormId that has a section, built from tmpString.
            if (!check_procedure_exist(sql))
            {
                // For fk_MetaDataField 12 in fk_formsection 3 the row reads as an object with id
                // 12, parent s3 and condx YES; the procedure's WHERE drops fields with no section,
                // whose NULL section would otherwise turn the whole text NULL.
                string tmpString = "{\"\"id\"\":\"\"' + CONVERT(VARCHAR(10), MDFF.fk_MetaDataField) + '\"\", \"\"parent\"\":\"\"s' + CONVERT(VARCHAR(10), MDFF.fk_formsection) + '\"\", \"\"condx\"\": \"\"YES\"\"}";
                sql = @"CREATE Procedure [dbo].[Forms_GetFormValidatorsById]   
                            @FormId int
                            as begin  
                            select '" + tmpString + @"'
                            as FormValidators
                            from MetaDataFormsFields MDFF where fk_FormConfigId = @FormId and fk_formsection is not null
                            end;";
                Query(sql, null);
            }

            sql = "Forms_GetFormSectionGroupsById";
            if (!check_procedure_exist(sql))
            {
                // Pairs a parent field's fk_MetaDataField with dom.domstr, the comma list of its
                // non-default section ids built in the CROSS APPLY.
                string tmpString = "{\"\"key\"\":\"\"' +  CONVERT(VARCHAR(10),MD.fk_MetaDataField) + '\"\", \"\"values\"\":\"\"' + dom.domstr + '\"\"}";
                // The join to MetaDataFormsSections yields one row per section under a parent
                // field, hence the DISTINCT. For field 12 owning section 3 with Default_section 1
                // and sections 5 and 7 with 0, the inner select gives ,s5,s7, STUFF drops the
                // leading comma, and the row pairs key 12 with s5,s7.
                sql = @"CREATE procedure [dbo].[Forms_GetFormSectionGroupsById]   
	                        @FormId int
                        as begin  
	                        select  DISTINCT ' " + tmpString + @"' as sectionGroups
                            from MetaDataFormsFields MD join MetaDataFormsSections MDF on MDF.ParentFieldKey = MD.fk_MetaDataField
                                cross apply(
                                select stuff((select ',s' + CONVERT(VARCHAR(10), _sectionId) + ''
                                    from MetaDataFormsSections mdfs
                                    where mdfs.ParentFieldKey = MD.fk_MetaDataField and mdfs.Default_section = 0
                                    for xml path('')),1,1,'') as dom
	                        ) as dom(domstr)
                             where MD.fk_FormConfigId = @FormId
                        end;";
                Query(sql, null);
            }


            // App_DataMapperTools gates the whole block, so a database without it gets neither the
            // HelpText column, the two tool rows nor the two DataMapperTools procedures.
            if (check_table_exist("App_DataMapperTools"))
            {
                // Add HelpText column:
                sql = @"ALTER TABLE [dbo].[App_DataMapperTools]
                                      ADD HelpText nvarchar(max) null;";
                // HelpText is nullable, so existing tool rows read NULL.
                check_add_column("App_DataMapperTools", "HelpText", sql);

                // Insert new tools:
                sql = @"SET IDENTITY_INSERT App_DataMapperTools ON;
                INSERT INTO App_DataMapperTools (Id,Guid, Name, Description, StoredProc,Available, AccessType,isHidden)
		        VALUES(" + 99 + @",'EC66A1B9-626D-4BAA-BB72-CCE1856FC33F', 'FormsEngine Get Forms Data', 'Get Forms Data','DataMapperTools_GetFormsData', 
                        '1', 1,0);SET IDENTITY_INSERT App_DataMapperTools OFF;";
                // IDENTITY_INSERT is turned on only around this INSERT so the explicit Id 99 can
                // be written, and off again in the same batch; the existence check is keyed on the
                // StoredProc value DataMapperTools_GetFormsData, not on the Id.
                check_insert_row_exist("App_DataMapperTools", "StoredProc", "DataMapperTools_GetFormsData", sql);

                // Same shape for the saving tool with explicit Id 100, checked by its StoredProc
                // value DataMapperTools_PostFormsData.
                sql = @"SET IDENTITY_INSERT App_DataMapperTools ON;
                INSERT INTO App_DataMapperTools (Id,Guid, Name, Description, StoredProc,Available, AccessType,isHidden)
		        VALUES(" + 100 + @",'F9B20E73-D629-4C04-9A33-9919341F0C34', 'FormsEngine Post Forms Data', 'Post Forms Data','DataMapperTools_PostFormsData',
                        '1',1,0);SET IDENTITY_INSERT App_DataMapperTools OFF;";
                check_insert_row_exist("App_DataMapperTools", "StoredProc", "DataMapperTools_PostFormsData", sql);
                // Add Stored procedures:
                if (!check_sub_procedure_exist("DataMapperTools_GetFormsData"))
                {
                    // Only the read action returns anything: OPENJSON parses the payload's key,
                    // action and data fields into #tmp_proc, whose SELECT * fills the seven listed
                    // columns by position, and the values are copied into variables. The form's
                    // fields are joined to MetaDataPaletteConfiguration, MetaDataField and
                    // MetaDataTable into #tmp_Metadata, and a cursor builds one dynamic query per
                    // field. The result is a marker row AttributeList,Data, then FieldId,
                    // FieldName and FieldValue per field. A FieldMapTable name that OBJECT_ID
                    // cannot resolve leaves @FieldMapObject NULL.
                    sql = @"CREATE PROCEDURE [dbo].[DataMapperTools_GetFormsData] 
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

                Declare @FieldMapObject as nvarchar(300) = QUOTENAME(OBJECT_SCHEMA_NAME(OBJECT_ID(@FieldMapTable))) + '.' + QUOTENAME(OBJECT_NAME(OBJECT_ID(@FieldMapTable)))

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

						set @FactColumnName = case when @DataType='HLDate' then ('CONVERT(varchar,FORMAT ('+@AliasName+'.'+@ColumnName+',''yyyy-MM-dd hh:mm:ss tt''))' ) else 'CONVERT(varchar,'+@AliasName+'.'+@ColumnName+')' end
						
						--select @FactColumnName
		                set @sql = N'SELECT @FieldValue=STUFF(('+'SELECT distinct '',''+'+@FactColumnName+'  FROM '+@TableName+' '+@AliasName+
                                      ' inner join '+@FactTableName+' filteralias on filteralias.'+@FactTableJoinKey+'  = '+@AliasName+ '.' + @PrimaryKeyName+
                                        ' WHERE '+ISNULL(@SqlFilter,'') +@and + @AliasName + '.'+'Available = 1' +
						
                                              ' And filteralias.' + @FactTableName_PK+'=@FilterOn FOR XML PATH(''''), TYPE).value(''.'', ''VARCHAR(MAX)''),1,1,'''')'


						--select @sql   FOR XML PATH(''), TYPE).value('.', 'VARCHAR(MAX)'),1,1,'')
		                set @dimsql = N'SELECT @FieldValue=STUFF(('+'SELECT distinct ''|''+'+@AliasName+'.'+@ColumnName+' FROM '+@TableName+' '+@AliasName+' WHERE '+ISNULL(@SqlFilter,'') +@and + @AliasName + '.'+'Available = 1' +' And ' +@AliasName  + '.' +@PrimaryKeyName+' IN (SELECT keyValue from  '+@FieldMapObject+'  MDFFM where MDFFM.fk_ObjectLocator=@FilterOn And MDFFM.metaDataId='+@FieldKey+')FOR XML PATH(''''), TYPE).value(''.'', ''VARCHAR(MAX)''),1,1,'''')'
		

		                set @sql = case when @TableType != 'dimension' OR @FactTableName != @TableName then @sql else @dimsql END;

		                --print 'SQL:';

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
                    // Per field, the map-table query joining values with a bar is used only when
                    // TableType is dimension and FactTableName equals TableName; otherwise the
                    // fact-table query joining with commas runs, matching FilterOn against the
                    // fact table's key. For map rows with keys 4 and 9 whose columns read A and B,
                    // STUFF drops the leading bar and FieldValue becomes A|B. An empty AliasName
                    // becomes dm, an empty SqlFilter leaves @and empty so WHERE starts at the
                    // Available = 1 test, and HLDate values are formatted with a 12-hour clock and
                    // AM/PM marker.
                    Execute(sql);
                }
                // Add Stored procedures:
                if (!check_sub_procedure_exist("DataMapperTools_PostFormsData"))
                {
                    // OPENJSON expands data.formFields per field and each field's FieldName and
                    // FieldValue arrays again, so one row is kept per name and value pair; because
                    // SELECT * fills #tmp_ffields by position, the single FieldValue array element
                    // lands in its FieldValue column, and a field posted with values A and B
                    // yields two rows. FilterOn and formId both come from data.formId. On post,
                    // map rows for FilterOn with deleted 0 are removed first, limited by AND
                    // fk_user=42 when IsGlobal is 0 and userId is 42, and only submitted fields
                    // with readonly 0 enter #tmp_Metadata.
                    sql = @"CREATE OR ALTER   PROCEDURE [dbo].[DataMapperTools_PostFormsData] 

	                    @payLoad nvarchar(MAX)

                    AS

                    /**********************************************************************************************************************

	                    Modification Hisotry

	                    Ini Date		Notes

	                    ---	----------	---------------------------------------------------------------------------------------------------

	                    XA	02/01/2022	Initial version created.

	                    XA	05/20/2022	Global Vs. Personalized form saving

	                    XA	06/09/2022	DE-2140 Neuro patientflow forms were broken.Text fields were not saving

	                    XA	07/22/2022	DE-2395 Do not update read only fields such as consult number

	                    XA	10/21/2022	DE-2632 V23 and other sites Protocols with apostrophe does not save data

	                    XB	11/10/2023	DE-4115 Adding a condition to restrict the update of consult number

                    **********************************************************************************************************************/

                    BEGIN

	                    create table #tmp_ffields(_key int,[Action] nvarchar(1024),[formConfigId] int,[formId] int, [formStatus] nvarchar(1024),[formComment] nvarchar(1024),FieldMapTable nvarchar(1024),TableName nvarchar(1024),FieldAuditsTable nvarchar(1024),FilterOn varchar(1024),userId int, ffields nvarchar(max),FieldId int,FieldDatatype nvarchar(1024), fname nvarchar(max), FieldName nvarchar(max), val nvarchar(MAX),Fieldvalue nvarchar(MAX))

	                    INSERT #tmp_ffields (_key, [Action],[formConfigId],[formId], [formStatus],[formComment],[FieldMapTable],TableName,FieldAuditsTable,FilterOn,userId,ffields,FieldId,FieldDatatype, fname,val,FieldName,FieldValue)  SELECT * FROM OpenJson(@payLoad)

                    WITH (_key VARCHAR(100) '$.key',

                    [Action] nvarchar(1024) '$.action',

                    [formConfigId] int '$.data.formMetadata.FormConfigId',

                    [formId] varchar(100) '$.data.formId',

                    [formStatus] nvarchar(1024) '$.data.formStatus',

                    [formComment] nvarchar(1024) '$.data.formComment',

                    FieldMapTable nvarchar(1024) '$.data.formMetadata.FieldMapTable',

                    TableName nvarchar(1024) '$.data.formMetadata.TableName',

                    FieldAuditsTable nvarchar(1024) '$.data.formMetadata.FieldAuditsTable',

                    FilterOn varchar(1024) '$.data.formId',

                    userId int '$.data.userId',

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

                    Declare @FieldName as nvarchar(MAX)

                    Declare @FieldValue as nvarchar(max)

                    Declare @sql as nvarchar(max)

                    Declare @deletesql as nvarchar(max)

					DECLARE @IsGlobal varchar(48);

					declare @isglobalQuery varchar(1024)

                    select @action=tp.[Action],@userId=tp.userId,@formConfigId=tp.formConfigId,@formId=tp.formId, @formStatus=tp.formStatus,@formComment=tp.formComment,@FieldMapTable=tp.FieldMapTable ,@TableName=tp.TableName,@FieldAuditsTable=tp.FieldAuditsTable, @FilterOn=tp.FilterOn from #tmp_ffields tp

                    Declare @FieldMapObject as nvarchar(300) = QUOTENAME(OBJECT_SCHEMA_NAME(OBJECT_ID(@FieldMapTable))) + '.' + QUOTENAME(OBJECT_NAME(OBJECT_ID(@FieldMapTable)))

                    Declare @FieldAuditsObject as nvarchar(300) = QUOTENAME(OBJECT_SCHEMA_NAME(OBJECT_ID(@FieldAuditsTable))) + '.' + QUOTENAME(OBJECT_NAME(OBJECT_ID(@FieldAuditsTable)))

                    begin

                    select 'AttributeList,Data'

                    if LOWER(@action) = 'post'

                    BEGIN

					Select @IsGlobal=IsGlobal from MetaDataForms where _FormConfigId=@formConfigId

					set @isglobalQuery = case when @IsGlobal = '0' then ' AND fk_user='+CONVERT(varchar(48),@userId) else '' end

                    SET @deletesql= N'Delete from '+@FieldMapObject+' where fk_ObjectLocator=@FilterOn'+@isglobalQuery+' and deleted = 0'

					--select @deletesql

					--return

					EXEC sp_executesql @deletesql, N'@FilterOn varchar(48)', @FilterOn

                    END

                    --declare @parentField table([Column] varchar(48))

                    --insert into @parentField values('FieldName')

                    --Select [fk_MetaDataField] as FieldId,[FieldName],[DefaultValue] from MetaDataFormsFields MDFF where MDFF.fk_FormConfigId=@formConfigId

                    create table #tmp_Metadata(FieldKey varchar(48),DataType varchar(48), TableType nvarchar(1024),DefaultValue nvarchar(1024), FieldName nvarchar(1024),ColumnName nvarchar(1024),TableName nvarchar(1024),PrimaryKeyName nvarchar(1024),AliasName nvarchar(1024)

                    ,FactTableName nvarchar(1024),FactTableName_PK nvarchar(1024),FactTableAliasName nvarchar(1024),FactTableJoinKey nvarchar(1024),SqlFilter nvarchar(1024),DimensionTableJoinKey nvarchar(1024),Fval nvarchar(max),UserId varchar(48)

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

                                                        WHERE MDFF.fk_FormConfigId=@formConfigId and MDFF.readonly=0

		                    --select * from #tmp_Metadata tpm


		                    create table #tmp_GetForms(FormObject int, FieldId varchar(48),FieldName varchar(MAX),Fval nvarchar(MAX),UserId varchar(48))
 
		                    DECLARE @FieldKey varchar(48);

		                    DECLARE @FieldValues as nvarchar(MAX);

		                    DECLARE @FVal as nvarchar(MAX);

		                    DECLARE @FieldNames varchar(MAX);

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

		                    declare @tmpFieldValue table(FieldValue nvarchar(MAX))

							declare @singleQuote int =0

							insert into @tmpFieldValue values(@FVal)

							set @singleQuote = (select  count(*) from @tmpFieldValue where FieldValue like '%''%')

							delete from @tmpFieldValue

		                    set @sql = N'SELECT distinct '+@AliasName+'.'+@PrimaryKeyName+'  FROM '+@TableName+' '+@AliasName+

                                          ' inner join '+@FactTableName+' filteralias on filteralias.'+@FactTableJoinKey+'  = '+@AliasName+ '.' + @PrimaryKeyName+

                                            ' WHERE '+@AliasName+ '.' + @ColumnName +'='''+@fieldValue+''' '+

                                                  ' And filteralias.' + @FactTableName_PK+'=@FilterOn'


							--select @singleQuote

							set @FVal = case when @singleQuote > 0 then REPLACE(@FVal,'''', '''''') else @FVal end

		                    set @dimsql = N'SELECT @FieldValues='+@AliasName+'.'+@PrimaryKeyName+' FROM '+@TableName+' '+@AliasName+' WHERE '+ISNULL(@SqlFilter,'') +@and + +@AliasName+ '.' + @ColumnName +'='''+@FVal+''' AND '+@AliasName + '.'+'Available = 1 '
 


		                    set @selectsql = case when @TableType != 'dimension' OR @FactTableName != @TableName then @sql else @dimsql END;

		                    EXEC sp_executesql @selectsql ,N'@FieldValues NVARCHAR(MAX) OUTPUT, @FilterOn varchar(48)',@FieldValue out, @FilterOn

		                    --EXEC sp_executesql @sql

		                    --print @selectsql;

		                    --exec @FieldValue=@selectsql

		                    --select @FieldValue

		                    -- If we are inserting into Fact table instead of FieldMap table:

							--select @FactTableName,@TableName,@TableType,@ColumnName

		                    if @TableType != 'dimension' OR @FactTableName != @TableName

		                    Begin

								--select @FactTableName,'inside'

                                --SET @Fval = replace(@Fval,'''','')

								set @Fval = case when @Fval IN('','NULL') then 'NULL'  when @Fval is NULL then 'NULL' else CONCAT('''',@Fval,'''') end

			                    set @dimsql = N'UPDATE filteralias SET filteralias.'+@FactTableJoinKey+'= (SELECT '+@AliasName+'.'+@PrimaryKeyName+ ' From '+@TableName+' '+@AliasName+ ' WHERE '+@AliasName+ '.' + @ColumnName +'= '+@Fval+')'+

											' From '+@FactTableName+' filteralias WHERE ' +ISNULL(@SqlFilter,'') +@and +'filteralias.' + @FactTableName_PK+'=@FilterOn'

			                    if @DataType='HLDate'

			                    Begin

				                    SET NOCOUNT ON;

									--select @Fval 

									--set @Fval = case when @Fval IN('','NULL') then 'NULL'  when @Fval is NULL then 'NULL' else CONCAT('''',@Fval,'''') end

									--select @Fval

				                    set @dimsql = N'UPDATE filteralias SET filteralias.'+@ColumnName+'= '+@Fval+' From '+@FactTableName+' filteralias WHERE ' +ISNULL(@SqlFilter,'') +@and +'filteralias.' + @FactTableName_PK+'=@FilterOn'

			                    END

								--select  @dimsql,'---',@DataType,@ColumnName,@Fval,@FactTableName,@SqlFilter,@and,@FactTableName_PK,@FilterOn

								EXEC sp_executesql @dimsql, N'@FilterOn varchar(48)', @FilterOn


		                    End

		                    ELSE

		                    BEGIN

			                    -- Insert Text dimension first and then insert values

		                    if @DataType='HLText' and ISNULL(@FVal,'')<>''

		                    Begin

							set @FVal= replace (@fval,'''''','''')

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


							--select Hashbytes('MD5','samplename')


		                    --select @FieldValue

	                    --	select @FieldMapTable

		                    if LOWER(@action) = 'post' and @FieldValue IS NOT null

		                    BEGIN		

		                    --exec(@selectsql)

							--select @FilterOn+','+@FieldKey+','+@FieldValue+','+@UserId

		                    --exec(@selectsql)

		                    set @sql = 'INSERT into '+@FieldMapObject+' (fk_ObjectLocator,metaDataId, keyValue, fk_user) select @FilterON,'+@FieldKey+','+@FieldValue+','+@UserId

		                    --select @sql

							EXEC sp_executesql @sql, N'@FilterOn varchar(48)', @FilterOn

		                    END

		                    ELSE

		                    BEGIN

		                    if @FieldValue IS NOT null

		                    begin

		                    set @sql = N'INSERT '+@FieldAuditsObject+' (fk_ObjectLocator,metaDataId, keyValue, fk_user) select @FilterOn,'+@FieldKey+','+@FieldValue+','+@UserId

		                    EXEC sp_executesql @sql, N'@FilterOn varchar(48)', @FilterOn

		                    --print @sql

		                    eND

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
                    // Per value, the loop doubles any single quote so O'Brien is embedded as
                    // O''Brien, then branches. Fact fields update the fact row keyed by FilterOn,
                    // with an empty, NULL or literal NULL value written as SQL NULL and HLDate
                    // values stored in the column directly. Dimension fields look up the matching
                    // key with Available 1; an HLText value with no match is added to
                    // z_dim_Forms_Text with its MD5 hash and ETLOutputKey set to its own new key.
                    // A found key is inserted into the field map table on post, or the audit table
                    // for other actions; @FieldValue resets each pass, so an unmatched value
                    // inserts nothing.
                    Execute(sql);
                }
            }

            #region Create MultiSelect Fields Table
            // Creating or seeding z_dim_Form_multiselectFields is wrapped so a failure is logged
            // before it propagates; the rethrow means the drill-through update after this region
            // does not run once this step fails.
            try
            {
                sql = string.Empty;
                // ANSI_NULLS and QUOTED_IDENTIFIER are set ahead of the CREATE in the same batch.
                // IDENTITY(-1,1) makes the first key issued -1 and the next 0, the same numbers
                // the Unknown and Reserved seed rows carry in ETLOutputKey.
                sql = @"SET ANSI_NULLS ON
                        SET QUOTED_IDENTIFIER ON
                        CREATE TABLE [dbo].[z_dim_Form_multiselectFields](
                            [_key] [int] IDENTITY(-1,1) NOT NULL,
                            [FriendlyName] [nvarchar](128) NULL,
                            [ETLMatchValue] [nvarchar](128) NULL,
                            [ETLOutputKey] [int] NULL,
                            [Available] [bit] NULL
                        ) ON [PRIMARY]";
                // Check for existence of z_dim_Form_multiselectFields
                check_create_table("z_dim_Form_multiselectFields", sql);

                // Insert unknown and reserved values:
                sql = @"
                        INSERT INTO z_dim_Form_multiselectFields (FriendlyName, ETLMatchValue, ETLOutputKey, Available)
                    VALUES  ('Unknown', 'Unknown', '-1', '0'),
                                ('Reserved', 'Reserved', '0', '0'),
                                ('operatorsList', 'dim_staff', '1', '1'),
                                ('proceduresList', 'dim_procedurename', '2', '1'),
                                ('zipcodeList', 'z_dim_ProviderZip', '3', '1'),
                                ('cityList', 'z_dim_ProviderCity', '3', '1'), 
                                ('countyList', 'z_dim_ProviderCounty', '3', '1'),
                                ('specialtyList', 'z_dim_ProviderSpecialty', '3', '1'),
                                ('providerTypeList', 'z_dim_ProviderType', '3', '1')";
                // The single probe is a row whose FriendlyName is proceduresList, and all nine
                // rows go in as one INSERT; the quoted ETLOutputKey and Available values are
                // converted by SQL Server to the int and bit column types.
                check_insert_row_exist("z_dim_Form_multiselectFields", "FriendlyName", "proceduresList", sql);
            }
            catch (Exception ex)
            {
                // The message names this bootstrap step so the log shows where schema setup
                // stopped.
                ErrorHandler.AppHandleError(ex, "exception in SchemaInitDAL MultiSelectFields Table Bootstrap: " , "");
                // Rethrowing hands the exception to whoever called Initialize_FormsGen2Schema.
                throw ex;
            }
            #endregion

            //Add report dependencies

            //First check if there are any urls that will need to be updated:
            sql = @"select count(*) from [MetaDataDrillThruSetColumn] 
                             where [JavascriptTarget] =  '$baseurl/FormsEngine/FormsGen2.aspx'";
            // runsql_returnValue yields the count from the query above; the UPDATE runs only when
            // at least one drill-through column still targets the FormsGen2.aspx page, so a
            // database with none makes no write.
            if (runsql_returnValue(sql) > 0)
            {
                // Each matching JavascriptTarget is replaced with the index.html FormsEngine route
                // under the $baseurlux placeholder; rows with any other target are untouched.
                sql = @"UPDATE [MetaDataDrillThruSetColumn] 
                                SET   [JavascriptTarget] = '$baseurlux/index.html#FormsEngine'  
                                where [JavascriptTarget] = '$baseurl/FormsEngine/FormsGen2.aspx'";
                runsql(sql);
            }

        }
    }
}
