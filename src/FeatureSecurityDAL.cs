/*
 * Keeps the application's feature-permission codes in step between a hard-coded factory list and
 * the AppSecurityCodes table, and serves them at run time. Initialize must run first: it ensures
 * the table and its Restricted column exist, renames the VisualUnit_Add and VisualUnit_Edit rows
 * and marks Workspace_AddVisualUnit unavailable, then PopulateFeatureSecurityFactorySettingList
 * offers each factory entry for insert by securitycode and forces a fixed set of codes
 * unavailable, both in the table and in the factory objects. LoadFeatureSecurityFromDatabase then
 * fills the shared static RuntimeSecurityList from rows with Available = 1. ValidateAppsecurity
 * compares that list with the factory list and, on a mismatch, Initialize sends a critical email
 * rather than throwing. GetFeatureSecurityObject reads the loaded list, while
 * GetFilteredSecurities searches the table directly.
 */
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataLayer
{
    /// <summary>
    /// All state sits in static members, so one factory list, one runtime list and one newSecCodes
    /// list are shared by every caller in the process. BaseDAL's Execute and Query are called
    /// statically rather than through an instance.
    /// </summary>
    public class FeatureSecurityDAL:BaseDAL
    {
        /// <summary>
        /// Factory definition of every security code, keyed by HLOperation. ValidateAppsecurity
        /// requires as many entries here as HLOperation has names, so a new enum member needs an
        /// entry here too. The populate pass reads each entry's Available and Restricted flags when
        /// writing rows. Entries are reference objects, since the populate loop assigns Available
        /// through its foreach variable, so that change to blocked codes stays on these objects for
        /// the rest of the process.
        /// </summary>
        private static Dictionary<HLOperation, DTO_FeatureSecurity> FactorySettingSecurityList = new Dictionary<HLOperation, DTO_FeatureSecurity>()
        {
            { HLOperation.None, new DTO_FeatureSecurity(false, HLOperation.None, "", "", false) },
            { HLOperation.AdminTasks, new DTO_FeatureSecurity(true, HLOperation.AdminTasks, "Gives users access to \"Admin Tasks\" menu item which enables access to various admin tools or functions.", "", false) },
            { HLOperation.RunSQLQuery, new DTO_FeatureSecurity(true, HLOperation.RunSQLQuery, "Users can access \"Run SQL Query\" feature in Admin Tasks and they can type and run any sql query using the provided text area.", "", true) },
            { HLOperation.ManageUsers, new DTO_FeatureSecurity(true, HLOperation.ManageUsers, "Users can access all the user accounts and they can approve / reject new registration requests or can edit or delete the user accounts as required.", "", false) },
            { HLOperation.ManageRoles, new DTO_FeatureSecurity(true, HLOperation.ManageRoles, "Enables users configure securities and workspaces for a specific role using \"Manage Roles\" feature in Admin Tasks.", "", false) },
            { HLOperation.MetadataManager, new DTO_FeatureSecurity(true, HLOperation.MetadataManager, "Users can access the Metadata Manager tool in Admin tasks to create their own metadata or update the existing one.", "", false) },
            { HLOperation.Workspace_Create, new DTO_FeatureSecurity(true, HLOperation.Workspace_Create, "Users will be able to add a new workspace and can also find a specific workspace using the search feature. Users will also be able to refresh the workspace and expand or collapse reports and can email the workspace as pdf.", "", false) },
            { HLOperation.Workspace_Update, new DTO_FeatureSecurity(true, HLOperation.Workspace_Update, "Enables users to edit the workspace. Details like Name, Description and Access Level can be updated. It also enables users to assign a color to the workspace from available palette of colors.", "", false) },
            { HLOperation.Workspace_Delete, new DTO_FeatureSecurity(true, HLOperation.Workspace_Delete, "This privilege gives permission to delete the workspace.", "", false) },
            { HLOperation.Workspace_Share, new DTO_FeatureSecurity(true, HLOperation.Workspace_Share, "Users can access the \"Share Workspace\" feature to share the workspace with other Foundations users.", "", false) },
            { HLOperation.Workspace_AddVisualUnit, new DTO_FeatureSecurity(false, HLOperation.Workspace_AddVisualUnit, "Users can add a new report from the workspace action. It also gives users access to the \"Copy report\" feature so that they can create a copy of a specific report from a workspace action.", "", true) },
            { HLOperation.Workspace_DetachVisualUnit, new DTO_FeatureSecurity(true, HLOperation.Workspace_DetachVisualUnit, "Allows users to detach the reports from a workspace using \"Detach report from workspace\" option in Reports action menu.", "", false) },
            { HLOperation.Workspace_Notes, new DTO_FeatureSecurity(false, HLOperation.Workspace_Notes, "", "", false) },
            { HLOperation.Workspace_ReorderVisualUnits, new DTO_FeatureSecurity(true, HLOperation.Workspace_ReorderVisualUnits, "Users will be able to reorder the reports in the workspace so that they can arrange the reports in a workspace in any order they want.", "", false) },
            { HLOperation.Workspace_Detach, new DTO_FeatureSecurity(true, HLOperation.Workspace_Detach, "Allows users to detach or release the workspace from their account. The detached workspace will not be visible in the dashboard.", "", false) },
            { HLOperation.VisualUnit_Create, new DTO_FeatureSecurity(true, HLOperation.VisualUnit_Create, "Users can add a new report using Workspace actions or link in the empty workspace. It also gives users access to the \"Copy report\" feature so that they can create a copy of a specific report from Report action. ", "", false) },
            { HLOperation.VisualUnit_Update, new DTO_FeatureSecurity(true, HLOperation.VisualUnit_Update, "Users can edit the report.", "", false) },
            { HLOperation.VisualUnit_Delete, new DTO_FeatureSecurity(true, HLOperation.VisualUnit_Delete, "Allows users to delete the specific report using  \"Delete report\" option in report action menu.", "", false) },
            { HLOperation.VisualUnit_Snapshot, new DTO_FeatureSecurity(true, HLOperation.VisualUnit_Snapshot, "Users can capture the snapshot of the report which is saved in the snapshots of that report and can be viewed later.", "", false) },
            { HLOperation.SnapshotFeed, new DTO_FeatureSecurity(true, HLOperation.SnapshotFeed, "Users can view their own snapshots created for all the reports in all the workspaces in the snapshot feed. This option is available in the Workspace action.", "", false) },
            { HLOperation.VisualUnit_Share, new DTO_FeatureSecurity(false, HLOperation.VisualUnit_Share, "", "", false) },
            { HLOperation.VisualUnit_Filter, new DTO_FeatureSecurity(true, HLOperation.VisualUnit_Filter, "", "", false) },
            { HLOperation.VisualUnit_Comments, new DTO_FeatureSecurity(false, HLOperation.VisualUnit_Comments, "", "", false) },
            { HLOperation.DrillThru_ExportCsv, new DTO_FeatureSecurity(true, HLOperation.DrillThru_ExportCsv, "On launching the drill thru for a report, users will be able to export the drill thru data in csv format.", "", false) },
            { HLOperation.Find, new DTO_FeatureSecurity(true, HLOperation.Find, "This enables the Find option in the header menu. Users can find patient, orders, cases or reports using the Find menu option.", "", false) },
            { HLOperation.OCV_Update, new DTO_FeatureSecurity(true, HLOperation.OCV_Update, "This privilege allows users to modify the data in the OCV.", "", false) },
            { HLOperation.AllowMDSColsCustomConfig, new DTO_FeatureSecurity(true, HLOperation.AllowMDSColsCustomConfig, "", "", false) },
            { HLOperation.StatCasePortal, new DTO_FeatureSecurity(true, HLOperation.StatCasePortal, "Users can access the Stat case portal where they can access and manage the Stat cases.", "", false) },
            { HLOperation.ShowTutorial, new DTO_FeatureSecurity(true, HLOperation.ShowTutorial, "This enables users to access the help tutorials using \"Show Tutorial\" option. ", "", false) },
            { HLOperation.Settings_Read, new DTO_FeatureSecurity(true, HLOperation.Settings_Read, "", "", false) },
            { HLOperation.Settings_Update, new DTO_FeatureSecurity(true, HLOperation.Settings_Update, "", "", false) },
            { HLOperation.Dashboard_Customize, new DTO_FeatureSecurity(false, HLOperation.Dashboard_Customize, "", "", false) },
            { HLOperation.VisualUnit_SetDefaultView, new DTO_FeatureSecurity(false, HLOperation.VisualUnit_SetDefaultView, "In case of shared report, the users with whom the report is shared, can select another chart type and can assign this view as a default view for this report for themselves so that every time they open this report, they will be able to view the report with the same default view. The users who shares the report will be able to view their own chart settings.", "", false) },
            { HLOperation.DrillThru_SetDefault, new DTO_FeatureSecurity(true, HLOperation.DrillThru_SetDefault, "On launching the drill thru for a report, users can assign the selected drill thru as a default drill thru for the selected measure for that report so that they can view the same drill thru set every time they open that report.", "", false) },
            { HLOperation.DrillThru_SetDefaultColumnOrder, new DTO_FeatureSecurity(true, HLOperation.DrillThru_SetDefaultColumnOrder, "On launching the drill thru for a report, users can re-order the drill thru columns and can set the view as a default view so that every time they open the report, they can view the same.", "", false) },
            { HLOperation.AskForHelp, new DTO_FeatureSecurity(true, HLOperation.AskForHelp, "Allows users to request assistance by providing access to the \"Ask for help\" feature, visible in the user action menu.", "", false) },
            { HLOperation.AskForHelp_Update, new DTO_FeatureSecurity(true, HLOperation.AskForHelp_Update, "Allows user to edit any existing help requests. ", "", false) },
            { HLOperation.ManageDimensions, new DTO_FeatureSecurity(true, HLOperation.ManageDimensions, "Users can access the Manage Dimensions tool in Admin tasks so that they can access all the dimensions e.g. AppSettings, Location, User Roles etc. and can add, remove or edit the . This is enabled from database on request.", "", false) },
            { HLOperation.HelpRequestModule, new DTO_FeatureSecurity(false, HLOperation.HelpRequestModule, "Allows access to Help module", "", false) },
            { HLOperation.HelpRequestCreate, new DTO_FeatureSecurity(false, HLOperation.HelpRequestCreate, "Allows user to request help", "", false) },
            { HLOperation.HelpRequestRead, new DTO_FeatureSecurity(false, HLOperation.HelpRequestRead, "Enables user to view Help requests and lists", "", false) },
            { HLOperation.HelpRequestUpdate, new DTO_FeatureSecurity(true, HLOperation.HelpRequestUpdate, "Enables user to edit Help Requests", "", false) },
            { HLOperation.HelpRequestDelete, new DTO_FeatureSecurity(false, HLOperation.HelpRequestDelete, "Enables user to delete Help Requests", "", false) },
            { HLOperation.Forms_Read, new DTO_FeatureSecurity(true, HLOperation.Forms_Read, "In case the users have access to the forms, the users are given permission to view the form.", "", false) },
            { HLOperation.Forms_Update, new DTO_FeatureSecurity(true, HLOperation.Forms_Update, "Once the form is launched, this privilege enables users to edit the details on the form.", "", false) },
            { HLOperation.VisualUnit_Refine, new DTO_FeatureSecurity(false, HLOperation.VisualUnit_Refine, "Allows certain users to Refine reports", "", false) },
            { HLOperation.WorkloadManager_Respond, new DTO_FeatureSecurity(true, HLOperation.WorkloadManager_Respond, "Allows user to accept/decline request in Workload Manager", "", false) },
            { HLOperation.WorkloadManager_Create, new DTO_FeatureSecurity(true, HLOperation.WorkloadManager_Create, "Allows user to create request in Workload Manager", "", false) },
            { HLOperation.Proxy, new DTO_FeatureSecurity(true, HLOperation.Proxy, "Allows registered users to proxy as another user and operate on behalf of that user. The user will be given access to all the features which are enabled for the user being proxied.", "", true) },
            { HLOperation.DrillThru, new DTO_FeatureSecurity(true, HLOperation.DrillThru, "Users can launch the drill thru by clicking on the specific record in the report and can dig into more details related to the measure for which the report is created.", "", false) },
            { HLOperation.ApproveProtocolForms, new DTO_FeatureSecurity(true, HLOperation.ApproveProtocolForms, "Allows users to approve protocol forms", "", false) },
            { HLOperation.AllowExportPDF, new DTO_FeatureSecurity(false, HLOperation.AllowExportPDF, "Allows users to export the PDF", "", false) },
            { HLOperation.AllowExportJSON, new DTO_FeatureSecurity(false, HLOperation.AllowExportJSON, "Allows users to export the JSON", "", false) },
            { HLOperation.AllowExportExcel, new DTO_FeatureSecurity(true, HLOperation.AllowExportExcel, "Allows users to export the Excel", "", false) },
            { HLOperation.EnforceRoleDataAccess, new DTO_FeatureSecurity(true, HLOperation.EnforceRoleDataAccess, "Forces users access to data as defined by the role configuration. See role configuration for more information. E.g. restricting users access to data to a specific location(s) .", "", false) },
            { HLOperation.Workspace_SearchAll, new DTO_FeatureSecurity(true, HLOperation.Workspace_SearchAll, "Users can search for all the open as well as locked workspaces.", "", false) },
            { HLOperation.WorkListView, new DTO_FeatureSecurity(true, HLOperation.WorkListView, "Allows work list view", "", false) },
            { HLOperation.DrillThruSetManager, new DTO_FeatureSecurity(true, HLOperation.DrillThruSetManager, "This gives admin users access to the drill thru set management tool which is used to create drill thru sets as required.", "", false) },
            { HLOperation.DrillThru_Switch, new DTO_FeatureSecurity(true, HLOperation.DrillThru_Switch, "Allows users to switch drillthrus in case of multiple drill thru sets for a measure. If this is not provided, users will be able to view only the default drill thru set. ", "", false) },
            { HLOperation.AdminTools, new DTO_FeatureSecurity(true, HLOperation.AdminTools, "Allows user to enable admin tools in Admin tasks", "", false) },
            { HLOperation.ViewSQLQuery, new DTO_FeatureSecurity(true, HLOperation.ViewSQLQuery, "Users can view the SQL query when hovered on the information icon for reports. It enables users to quickly check query which can be used for troubleshooting. ", "", false) },
            { HLOperation.AddAssignee, new DTO_FeatureSecurity(true, HLOperation.AddAssignee, "Allows users to add new users to the \"Assignee\" list.", "", false) },
            { HLOperation.AllowVisualUnitLockedFilterExplore, new DTO_FeatureSecurity(false, HLOperation.AllowVisualUnitLockedFilterExplore, "", "", false) },
            { HLOperation.RestrictBusinessParameters, new DTO_FeatureSecurity(true, HLOperation.RestrictBusinessParameters, "Restricts users from creating new business parameters or setting up the KMI target on the business parameter. Users can still create reports based on the business parameter measure.", "", false) },
            { HLOperation.SpecialityGroups, new DTO_FeatureSecurity(true, HLOperation.SpecialityGroups, "Allow users to see speciality group buttons.", "", false) },
            { HLOperation.AutoRefreshWorkspace, new DTO_FeatureSecurity(true, HLOperation.AutoRefreshWorkspace, "Using this privilege, users can access the workspace having auto refresh reports without being logged out. This provides an uninterrupted access to the workspace with auto refresh reports.", "", false) },
            { HLOperation.FormsReportAddendum, new DTO_FeatureSecurity(true, HLOperation.FormsReportAddendum, "Allow Forms Report Addendum", "", false) },
            { HLOperation.VacationManager, new DTO_FeatureSecurity(true, HLOperation.VacationManager, "Users gets access to the Vacation Manager so that they can approve or reject the leave requests submitted by other users.", "", false) },
            { HLOperation.Workspace_LockAllReports, new DTO_FeatureSecurity(false, HLOperation.Workspace_LockAllReports, "User can bulk lock all the reports in that particular workspace.", "", false) },
            { HLOperation.AllowSendNotification, new DTO_FeatureSecurity(false, HLOperation.AllowSendNotification, "Allow user to use send notification module.", "", false) },
            { HLOperation.BusinessParameterExpiryNotification, new DTO_FeatureSecurity(true, HLOperation.BusinessParameterExpiryNotification, "This privilege enables users to receive the business parameter expiration related email notifications. An email notification is sent every 24 hours about the business parameters which are about to expire or are already expired. It considers the time span of 2 weeks prior to expiration or post 2 weeks of expiration.", "", false) },
            { HLOperation.DataSourceFileUpload, new DTO_FeatureSecurity(true, HLOperation.DataSourceFileUpload, "Allows users to upload files for data source listeners. Useful in admin tools. ", "", false) },
            { HLOperation.VisualUnit_SearchAll, new DTO_FeatureSecurity(true, HLOperation.VisualUnit_SearchAll, "Users can access all open / locked reports created by them or other users so that they can attach/copy the reports.", "", false) },
            { HLOperation.DataSourceActivityNotification, new DTO_FeatureSecurity(true, HLOperation.DataSourceActivityNotification, "Users can view the option of \"Data Sources Activity\" in settings page for the email notification preferences. By selecting the Data Sources activity, it enables users to receive the email notifications about the listener activities.", "", false) },
            { HLOperation.UpdatePresetTarget, new DTO_FeatureSecurity(true, HLOperation.UpdatePresetTarget, "Users can set the global preset measure target using the checkbox in the KMI screen. ", "", false) },
            { HLOperation.CustomerAdmin, new DTO_FeatureSecurity(true, HLOperation.CustomerAdmin, "Allow simple user with customer admin role to have a Admin access for few features like Proxy, Workspace privacy.", "", true) },
            { HLOperation.LeaveRequestNotification, new DTO_FeatureSecurity(true, HLOperation.LeaveRequestNotification, "Allow users to receive Leave request notifications.", "", false) },
            { HLOperation.AdminTools_NonRestricted, new DTO_FeatureSecurity(true, HLOperation.AdminTools_NonRestricted, "Allows user to access the admin tools and data mapper tools which are non restricted.", "", false) },
            { HLOperation.AdminTools_All, new DTO_FeatureSecurity(true, HLOperation.AdminTools_All, "Allows user to access the all admin tools and data mapper tools which irrespective whether they are restricted and non restricted.", "", true) },
            { HLOperation.ViewStackTrace, new DTO_FeatureSecurity(true, HLOperation.ViewStackTrace, "Provides ability to view the stack trace in case of errors. This will help system admins in troubleshooting.", "", true) },
            { HLOperation.Workspace_AttachVisualUnit, new DTO_FeatureSecurity(true, HLOperation.Workspace_AttachVisualUnit, "Users can attach an existing report from Workspace menu.", "", false) }
        };

        /// <summary>
        /// Codes loaded from rows with Available = 1, keyed by SecEnum. It stays null until
        /// LoadFeatureSecurityFromDatabase runs, so GetFeatureSecurityObject needs Initialize to
        /// have run first.
        /// </summary>
        public static Dictionary<HLOperation, DTO_FeatureSecurity> RuntimeSecurityList = null;

        /// <summary>
        /// Filled by each populate pass with the factory entries whose securitycode had no row when
        /// that pass began and which are not Restricted. A fresh list replaces the previous one on
        /// every pass.
        /// </summary>
        public static List<DTO_FeatureSecurity> newSecCodes = null;
         
        /// <summary>
        /// The order of steps matters. The table and its Restricted column must exist before any
        /// row check. The renames run before the populate pass so that its lookup by securitycode
        /// finds VisualUnit_Create and VisualUnit_Update under their new names instead of treating
        /// them as new codes. The runtime list is loaded only after the blocked codes are written
        /// as unavailable. Validation needs both the factory and runtime lists filled.
        /// </summary>
        public static void Initialize(string moreinfo) {

            bool bSecurityTableExist = SchemaInitDAL.check_table_exist(tname:"AppSecurityCodes");

            // _key starts at 0 and rises by 1 per row. Available defaults to 1 and Restricted to
            // 0, so a row inserted without those columns is available and unrestricted. The
            // description and help text defaults are placeholder sentences used when no value is
            // given.
            string q_createSecurityTable = @"   SET ANSI_NULLS ON                          
                        SET QUOTED_IDENTIFIER ON 
                        CREATE TABLE [dbo].[AppSecurityCodes](
                     [_key] [int] IDENTITY(0,1) NOT NULL,
                     [securityenum] int NOT NULL,
                     [securitycode] [varchar](64) NOT NULL,
                     [securitydescription] [varchar](4000) NOT NULL CONSTRAINT [DF_AppSecurityCodes_secdescription]  DEFAULT ('Description must be configured for security codes.'),
                     [helptext] [varchar](4000) NULL CONSTRAINT [DF_AppSecurityCodes_helptext]  DEFAULT ('Help text must be configured for security codes.'),
                     [imagepointer] [varchar](1024) NULL,
                     [Available] [bit] NOT NULL DEFAULT ((1)),
                     [Restricted] [bit] NOT NULL DEFAULT ((0))
                    ) ON [PRIMARY] ";

            // Hands the CREATE statement to SchemaInitDAL's table check for AppSecurityCodes, so
            // the statement above is tied to that table name.
            bool bCreateTable = SchemaInitDAL.check_create_table(tname:"AppSecurityCodes", createtablesql:q_createSecurityTable);
            // The ALTER adds Restricted as NOT NULL with default 0. SQL Server fills that default
            // into every row already in the table, so existing codes read as unrestricted until
            // changed.
            SchemaInitDAL.check_add_column(tname: "AppSecurityCodes", cname: "Restricted",sql:
                                                " Alter table AppSecurityCodes Add  [Restricted] [bit] NOT NULL DEFAULT ((0)) ");

            //Changes for UpdateSecurity
            string q = string.Empty;
            // Renames the VisualUnit_Add row in place to VisualUnit_Create and replaces its
            // description. Its securityenum and Available values stay as stored, and
            // ValidateAppsecurity later checks that stored securityenum against the enum value the
            // code gives VisualUnit_Create.
            if (SchemaInitDAL.check_row_exist("AppSecurityCodes", "securitycode", "VisualUnit_Add"))
            {
                q = "update AppSecurityCodes set securitycode='VisualUnit_Create',securitydescription='Users can add a new report using Workspace actions or link in the empty workspace. It also gives users access to the \"Copy report\" feature so that they can create a copy of a specific report from Report action.' where securitycode='VisualUnit_Add'";
                BaseDAL.Execute(query: q, null);
            }

            // Same in-place rename for VisualUnit_Edit to VisualUnit_Update; only securitycode and
            // securitydescription change.
            if (SchemaInitDAL.check_row_exist("AppSecurityCodes", "securitycode", "VisualUnit_Edit"))
            {
                q = "update AppSecurityCodes set securitycode='VisualUnit_Update',securitydescription='Users can edit the report.' where securitycode='VisualUnit_Edit'";
                BaseDAL.Execute(query: q, null);
            }

            // Sets Available = 0 on the Workspace_AddVisualUnit row, so the loader skips it and
            // GetFeatureSecurityObject returns null for that operation.
            if (SchemaInitDAL.check_row_exist("AppSecurityCodes", "securitycode", "Workspace_AddVisualUnit"))
            {
                q = "update AppSecurityCodes set Available=0 where securitycode='Workspace_AddVisualUnit'";
                BaseDAL.Execute(query: q, null);
            }


            // Writes the factory entries and forces the blocked codes to Available = 0. The same
            // pass sets Available false on the matching factory objects, which ValidateAppsecurity
            // then leaves out of its expected count.
            PopulateFeatureSecurityFactorySettingList(FactorySettingSecurityList);

            LoadFeatureSecurityFromDatabase();
            // A failed validation only sends a critical email. Startup carries on with whatever
            // RuntimeSecurityList holds, so a mismatch does not stop the application.
            if (!ValidateAppsecurity()) ErrorHandler.SendCriticalEmail(exservice: "SecurityCodes OutOfSync", errormessage: "Security Codes validation failed, one or more Security codes were not found or enum didnt match");
        }

        /// <summary>
        /// Returns true only when three checks pass. First, the factory list has as many entries as
        /// HLOperation has names. Second, the number of factory and runtime pairs matched by
        /// securitycode equals the number of factory entries still marked Available. Third, every
        /// matched pair agrees on the enum value. The first failed check returns false at once.
        /// </summary>
        private static bool ValidateAppsecurity()
        {
            // Counts the enum's names, not its distinct values, and compares that count with the
            // number of dictionary entries.
            int operationCount = Enum.GetNames(typeof(HLOperation)).Count();
            // Inner join on SecCode: factory entries without a loaded row, and loaded rows without
            // a factory entry, drop out. Each pair keeps the table's securityenum as dbvalue and
            // the code's as incodevalue. The query is deferred and is evaluated by the Count and
            // the foreach below.
            var securityDifference = FactorySettingSecurityList.Values.Join(inner: RuntimeSecurityList.Values, outerKeySelector: security => security.SecCode, innerKeySelector: runSecurity => runSecurity.SecCode,
                                                    resultSelector: (security, runSecurity) => new { dbvalue = runSecurity.SecEnum, incodevalue = security.SecEnum });
            // Example: an enum with one more name than the factory dictionary has entries fails
            // here, before any table data is compared.
            if (operationCount != FactorySettingSecurityList.Count())
            {
                return false;
            }
            // Available here already reflects the populate pass, so blocked codes such as
            // AllowExportExcel are expected on neither side. Their rows are 0 in the table and
            // therefore not loaded.
            var securityCount = FactorySettingSecurityList.Values.Where(securityobj => securityobj.Available == true).Count();

            // Example: 60 available factory entries but only 59 joined pairs means one available
            // code has no Available = 1 row under the same securitycode, and validation fails. A
            // securitycode loaded twice would instead push the pair count above the expected
            // count.
            if (securityDifference.Count() != securityCount)
            {
                return false;
            }
            else
            {
                // A row whose stored securityenum differs from the integer value of its code's
                // HLOperation fails here. A renamed row that kept an enum value no longer matching
                // its new code would fail this way.
                foreach (var security in securityDifference)
                {
                    if (security.dbvalue != security.incodevalue)
                    {
                        return false;
                    }
                }
            }
            // Reached only when the counts match and every pair agrees.
            return true;

        }

        /// <summary>
        /// For each entry, builds one VALUES tuple by text substitution into a template and records
        /// whether the code is new. It then passes the insert to a check keyed on securitycode and
        /// finally forces the blocked codes unavailable. The parameter is the dictionary to write,
        /// and Initialize passes FactorySettingSecurityList.
        /// </summary>
        protected static void PopulateFeatureSecurityFactorySettingList(Dictionary<HLOperation, DTO_FeatureSecurity> mseclist)
        {
            // Reset on every call, so it lists only codes absent when this pass began.
            newSecCodes = new List<DTO_FeatureSecurity>();

            // Insert prefix; one tuple built from q_list is appended per entry, so each entry
            // becomes its own single-row statement.
            string q = @" insert into AppSecurityCodes (securityenum, securitycode, securitydescription, helptext, imagepointer, Available,Restricted) Values    ";
            // Template whose placeholder words are swapped for values; the quoted ones become SQL
            // string literals and the others bare numbers. Example: an entry with code Find,
            // Available true and Restricted false gives (n, 'Find', '<its description>', '', '',
            // 1,0), where n is the enum's integer value and '' comes from the empty help text and
            // image pointer.
            string q_list = @" (securityenum, 'securitycode', 'securitydescription', 'helptext', 'imagepointer', Available,Restricted) ";
            // Parameterized, unlike the insert, so the code value is passed as @securitycode and
            // @available rather than spliced into the text.
            string q_Update_Available_flag = "UPDATE AppSecurityCodes SET Available = @available WHERE securitycode = @securitycode";
            // Codes forced to Available = 0 on every run, after their row is offered for insert.
            // This happens whatever the factory entry says and whatever value the table held
            // before. Only Contains is read, so names listed twice have no extra effect.
            var securityCodesToBeUpdated = new List<string>() {

                //Blocked export, lock, notes and refine options
                "AllowExportPDF",
                "AllowExportExcel",
                "Workspace_LockAllReports",
                "Workspace_Notes",
                "VisualUnit_Refine",
                "AllowExportExcel",
                "AllowExportPDF",
                //Blocked the help tutorials default option
                "HelpRequestModule",
                "HelpRequestCreate",
                "HelpRequestRead",
                "HelpRequestDelete",
                //  Blocked this permission
                "AllowVisualUnitLockedFilterExplore",
                // Block the set a global preset measure target in the KMI page
                "UpdatePresetTarget",
                //Block the fields in the report's MDS columns
                "AllowMDSColsCustomConfig",
                //Block the send notification module
                "AllowSendNotification"
        };
            string sVal = "";

            // Each entry is handled on its own; nothing carries over from one iteration to the
            // next except newSecCodes.
            foreach (DTO_FeatureSecurity msec in mseclist.Values)
            {
                // Starts from the untouched template each time; sVal is reassigned, not appended
                // to.
                sVal = q_list;

                // Casting to int writes the enum's numeric value, the same value
                // ValidateAppsecurity later compares as dbvalue.
                sVal = sVal.Replace(oldValue: "securityenum", newValue: ((int)msec.SecEnum).ToString());
                // Bit columns take 1 or 0. Example: Available=true becomes 1. They go in before
                // the texts, so a code or description holding these words keeps them.
                sVal = sVal.Replace(oldValue: "Available", newValue: (msec.Available ? 1 : 0).ToString());
                sVal = sVal.Replace(oldValue: "Restricted", newValue: (msec.Restricted ? 1 : 0).ToString());
                // The template keeps single quotes around this placeholder, so the code lands as a
                // string literal. The description and help text placeholders are replaced after
                // it.
                sVal = sVal.Replace(oldValue: "securitycode", newValue: msec.SecCode.ToString());
                sVal = sVal.Replace(oldValue: "securitydescription", newValue: msec.SecDescription.ToString());
                sVal = sVal.Replace(oldValue: "helptext", newValue: msec.SecHelpText.ToString());
                // The image pointer column always receives an empty string literal, not NULL.
                sVal = sVal.Replace(oldValue: "imagepointer", newValue: "");

                // Checked before the insert call so that newSecCodes catches codes absent at the
                // start of this pass. Restricted codes are never added, even when new.
                if (!SchemaInitDAL.check_row_exist(tname:"AppSecurityCodes", cname:"securitycode", value: msec.SecCode) && !msec.Restricted)
                    newSecCodes.Add(msec);
               
                // Passes the full statement, prefix plus this entry's tuple, with securitycode as
                // the lookup key. Because Initialize renames rows beforehand, renamed codes are
                // looked up under their new names.
                SchemaInitDAL.check_insert_row_exist(tname:"AppSecurityCodes", cname:"securitycode",
                                                      value: msec.SecCode, sql: q + sVal);

                // Modify the availability flags sent from code
                if (securityCodesToBeUpdated.Contains(msec.SecCode))
                {
                    // Changes the shared factory object, so ValidateAppsecurity's count of
                    // available entries leaves this code out.
                    msec.Available = false;
                    // Parameter names match the @available and @securitycode markers in
                    // q_Update_Available_flag.
                    var param = new Dictionary<string, object>()
                            {
                                {"available",msec.Available},
                                {"securitycode",msec.SecCode}
                            };
                    // Runs after the insert, so a code added in this same pass also ends with
                    // Available = 0. Its row then falls outside LoadFeatureSecurityFromDatabase's
                    // Available = 1 filter.
                    BaseDAL.Execute(q_Update_Available_flag, parameters: param, 0);
                }
            }
        }

        /// <summary>
        /// Adds to RuntimeSecurityList without clearing it and reads only rows with Available = 1.
        /// The Available column itself is not selected.
        /// </summary>
        protected static void LoadFeatureSecurityFromDatabase()
        {
            // Creates the dictionary only when it is null; a second call adds onto the entries
            // already there.
            if (FeatureSecurityDAL.RuntimeSecurityList == null)
                FeatureSecurityDAL.RuntimeSecurityList = new Dictionary<HLOperation, DTO_FeatureSecurity>();

            // Column aliases line the result up with the DTO's SecCode, SecDescription and
            // SecHelpText members.
            string q = @" SELECT securityenum, securitycode as SecCode, securitydescription as SecDescription, helptext as SecHelpText, imagepointer,Restricted 
                                                                     FROM  AppSecurityCodes 
                                                                     WHERE Available = 1 ";
            // The filter is fixed text, so no parameters are passed.
            List<DTO_FeatureSecurity> sl = BaseDAL.Query<DTO_FeatureSecurity>(q, (Dictionary<string, object>)null);

            foreach (DTO_FeatureSecurity s in sl)
            {
                try
                {
                    // Keyed by SecEnum. A repeated key, whether from two rows with the same
                    // securityenum or from loading twice, makes Add throw. The first object stays
                    // in the dictionary.
                    FeatureSecurityDAL.RuntimeSecurityList.Add(s.SecEnum, s);
                }
                catch (Exception ex)
                {
                    // Logs and continues, so one failing row does not stop the remaining rows from
                    // loading.
                    ErrorHandler.AppHandleError(ex, "Critical Error - cannot add security object to dictionary");
                }
            }
        }

        //Users will be given rights opeartion specfic, but the underlying identifying labels will be value objects DTO_featuresecurity
        public static DTO_FeatureSecurity GetFeatureSecurityObject(HLOperation op)
        {
            // TryGetValue leaves osecurity at its default when op is absent. Operations whose row
            // is unavailable, missing or not loaded therefore return null, and callers must handle
            // that. Calling this before the runtime list exists throws, because
            // RuntimeSecurityList is still null.
            FeatureSecurityDAL.RuntimeSecurityList.TryGetValue(key: op, value: out var osecurity);
            return osecurity;
        }

        /// <summary>
        /// Queries the table on every call instead of reading RuntimeSecurityList. Returns codes
        /// that are available and unrestricted and whose code or description contains the search
        /// text, sorted by securitycode.
        /// </summary>
        public static List<DTO_FeatureSecurity> GetFilteredSecurities(string searchstring, DTO_User userContext)
        {
            var filteredsl = new List<DTO_FeatureSecurity>();
            // Fixed text added to every search, so Restricted codes never appear in the results.
            var q_permissioncheck = " AND Restricted=0 ";
            // The same parameter feeds both LIKE tests, so a row matches when either column
            // contains the text.
            string q = $@" SELECT securityenum, securitycode as SecCode, securitydescription as SecDescription, helptext as SecHelpText, imagepointer,Restricted 
                                                         FROM  AppSecurityCodes 
                                                         WHERE Available = 1 AND (securitycode LIKE @paramsearchstring
                                                                      OR securitydescription LIKE @paramsearchstring ) 
                                                            {q_permissioncheck}  ORDER BY securitycode ";

            // Wraps the escaped text in % wildcards for a contains match. Example: searching
            // DrillThru gives %DrillThru%, which matches DrillThru, DrillThru_Switch and
            // DrillThruSetManager when their rows are available. The value travels as a parameter,
            // not as part of the SQL text.
            string fuzzyfiedString = $"%{Helper.Replace(searchstring, ReplaceType.escape_quotes)}%";
            Dictionary<string, object> param = new()
            { { "paramsearchstring",fuzzyfiedString } };

            filteredsl = BaseDAL.Query<DTO_FeatureSecurity>(q, param);

            return filteredsl;
        }

        

        public static void MergeRefreshAppSecurityCodes(Dictionary<HLOperation, DTO_FeatureSecurity> MasterFeatureSecurityList) 
        { 
            
        }
    }
}
