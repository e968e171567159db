using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Microsoft.Extensions.Configuration;

namespace ValtaTo.Utilities
{
    /// <summary>
    /// Conversions, settings and the shared enums of the data layer.
    /// </summary>
    public static partial class Helper
    {
        #region Settings

        /// <summary>
        /// The names under NodeConfiguration in appsettings.json; each gives the name of the setting
        /// (such as a connection string) that this node uses.
        /// </summary>
        public enum AppSetting
        {
            FoundationsDatabaseConnectionString,
            Foundations_Customer,
            Foundations_Load,
            ConnectionStringFileType,
            ReportTimeout,
            IsPatientLocatorNode
        }

        private static IConfiguration appConfig;

        public static IConfiguration GetAppConfig()
        {
            if (appConfig == null)
            {
                appConfig = new ConfigurationBuilder()
                    .SetBasePath(AppContext.BaseDirectory)
                    .AddJsonFile("appsettings.json", optional: false, reloadOnChange: false)
                    .Build();
            }
            return appConfig;
        }

        public static string GetNodeConfigurationAppSetting(AppSetting setting)
        {
            return GetAppConfig()["NodeConfiguration:" + setting.ToString()];
        }

        #endregion

        #region Enums

        /// <summary>
        /// Each member is spelled like its column in UserPreferences.
        /// </summary>
        public enum UserPreference
        {
            ShowFirstTimeHelpWorkspace,
            CurrentDashBoardId,
            TempVUNumber,
            EmailSummaryReport,
            EmailNewNotes,
            EmailNewDictValues,
            EmailListenerActivity,
            MostRecentSiteCode,
            UserFavWorkspace,
            DeveloperMode
        }

        /// <summary>
        /// The look-up values of the request dimensions (dim_requestpriority, dim_tor, dim_progress,
        /// dim_functionalarea); each name is stored with '_' as a space, after Unknown and Reserved.
        /// </summary>
        public enum RequestPriority
        {
        }

        public enum TypeOfRequest
        {
        }

        public enum StatusOfRequests
        {
        }

        public enum FunctionalArea
        {
        }

        /// <summary>
        /// The kinds of object a notification points at; each becomes a row of NotificationObjectType.
        /// </summary>
        public enum NotificationObjectType
        {
        }

        #endregion

        /// <summary>
        /// The module a stored object belongs to; ALObjects keeps it by name.
        /// </summary>
        public enum FunctionalModule
        {
            None
        }

        public enum ModelContext
        {
            PatientEvent
        }

        /// <summary>
        /// The kind of a help request note, stored in HelpComments.NoteType.
        /// </summary>
        public enum NoteType
        {
            RequestAttachment = 2
        }

        /// <summary>
        /// VisualUnit.ViewerType; start-up resets reports with no axis rows to 2 but leaves 11 and 999.
        /// </summary>
        public enum VisualUnitViewerType
        {
            Chart = 1,
            DbTableSummary = 2,
            PowerBI = 11,
            urlonly = 999
        }

        /// <summary>
        /// VisualUnit.PrivacyLock; a report shows to callers whose level is above it.
        /// </summary>
        public enum PrivacyLock
        {
            OpenUnlocked = 0,
            Locked = 2
        }

        /// <summary>
        /// VisualUnitDetail.AxisSubType; 0 is a plain detail.
        /// </summary>
        public enum AxisSubType
        {
            BusinessParameter = 1,
            SingleValueReport = 2
        }

        public static bool IsComputed(string sqlColumnFunctionText)
        {
            return string.Equals(sqlColumnFunctionText, "Computed", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// How a user holds a workspace; stored by name in UserDashBoard.ShareType.
        /// </summary>
        public enum DashBoardShareType
        {
            Not_Set = 0,
            Individually = 1,
            ByRole = 2,
            SpecificUser = 3
        }

        public enum APIConditionType
        {
            By
        }

        public enum TargetType
        {
        }

        /// <summary>
        /// What Target.TargetValue holds: the value itself (0) or a business parameter id.
        /// </summary>
        public enum CalculationInputType
        {
            BusinessParameter = 1
        }

        public enum SubVisualUnitType
        {
            None = 0
        }

        /// <summary>
        /// Feature permission codes; AppSecurityCodes.securityenum holds the value and securitycode the name.
        /// </summary>
        public enum HLOperation
        {
            None,
            AdminTasks,
            RunSQLQuery,
            ManageUsers,
            ManageRoles,
            MetadataManager,
            Workspace_Create,
            Workspace_Update,
            Workspace_Delete,
            Workspace_Share,
            Workspace_AddVisualUnit,
            Workspace_DetachVisualUnit,
            Workspace_Notes,
            Workspace_ReorderVisualUnits,
            Workspace_Detach,
            VisualUnit_Create,
            VisualUnit_Update,
            VisualUnit_Delete,
            VisualUnit_Snapshot,
            SnapshotFeed,
            VisualUnit_Share,
            VisualUnit_Filter,
            VisualUnit_Comments,
            DrillThru_ExportCsv,
            Find,
            OCV_Update,
            AllowMDSColsCustomConfig,
            StatCasePortal,
            ShowTutorial,
            Settings_Read,
            Settings_Update,
            Dashboard_Customize,
            VisualUnit_SetDefaultView,
            DrillThru_SetDefault,
            DrillThru_SetDefaultColumnOrder,
            AskForHelp,
            AskForHelp_Update,
            ManageDimensions,
            HelpRequestModule,
            HelpRequestCreate,
            HelpRequestRead,
            HelpRequestUpdate,
            HelpRequestDelete,
            Forms_Read,
            Forms_Update,
            VisualUnit_Refine,
            WorkloadManager_Respond,
            WorkloadManager_Create,
            Proxy,
            DrillThru,
            ApproveProtocolForms,
            AllowExportPDF,
            AllowExportJSON,
            AllowExportExcel,
            EnforceRoleDataAccess,
            Workspace_SearchAll,
            WorkListView,
            DrillThruSetManager,
            DrillThru_Switch,
            AdminTools,
            ViewSQLQuery,
            AddAssignee,
            AllowVisualUnitLockedFilterExplore,
            RestrictBusinessParameters,
            SpecialityGroups,
            AutoRefreshWorkspace,
            FormsReportAddendum,
            VacationManager,
            Workspace_LockAllReports,
            AllowSendNotification,
            BusinessParameterExpiryNotification,
            DataSourceFileUpload,
            VisualUnit_SearchAll,
            DataSourceActivityNotification,
            UpdatePresetTarget,
            CustomerAdmin,
            LeaveRequestNotification,
            AdminTools_NonRestricted,
            AdminTools_All,
            ViewStackTrace,
            Workspace_AttachVisualUnit
        }

        /// <summary>
        /// Users.UserTypeId, as seeded in UserTypes.
        /// </summary>
        public enum UserType
        {
            ValtaTo = 1
        }

        /// <summary>
        /// Users.UserStatus, stored by name.
        /// </summary>
        public enum UserStatus
        {
            Registered,
            Confirmed,
            Approved,
            Rejected,
            Deleted
        }

        /// <summary>
        /// Users.DisplayMode, stored as a number (1 by default).
        /// </summary>
        public enum DisplayMode
        {
        }

        /// <summary>
        /// Built-in metadata field keys.
        /// </summary>
        public enum MetaData
        {
            StaffMetadata = 14,
            RoleMetadata = 71
        }

        /// <summary>
        /// How Replace escapes a text; dbEscape doubles single quotes for a SQL string literal.
        /// </summary>
        public enum ReplaceType
        {
            dbEscape,
            escape_quotes,
            DoubleQuotes,
            Wildcard,
            Sql
        }

        public static string Replace(string value, ReplaceType type)
        {
            if (type == ReplaceType.Wildcard) return value?.Replace("[", "[[]").Replace("%", "[%]").Replace("_", "[_]");
            return type == ReplaceType.dbEscape || type == ReplaceType.Sql ? value?.Replace("'", "''") : value;
        }

        /// <summary>
        /// DBNull.Value for a null or empty value, else the value itself.
        /// </summary>
        public static object GetDBNullableValue(object value)
        {
            return IsNullOrEmpty(value) ? DBNull.Value : value;
        }

        /// <summary>
        /// A metadata field's data type; stored by name in DataType columns.
        /// </summary>
        public enum HLDataType
        {
            Common, Age, Date, Numeric, Units, Decimal, Percentage, Alpha, User, Integer,
            HLUnicodeStringValue, HLStringValue, HLCount, HLString, HLInteger, Time, Matrix, Geometry,
            KeyInteger, Nominal, Description, Text, Measure, MeasureName, String, CHAR, NCHAR,
            HLText, HLList, HLSearchList, HLDuration, HLDate, HLNumber, HLAge, HLDecimal, HLMoney,
            HLPercentage, HLSysType, HLBusinessParameter, HLSingleValueReport
        }

        /// <summary>
        /// An aggregate function; stored by name in MetadataAggregate.AggregateFunction.
        /// </summary>
        public enum HLAggregateFunction
        {
            AVG, Count, Total, FirstQuartile, Average, WeightedAverage, Maximum, Median, Minimum,
            Percentile10th, Percentile90th, STDEV, STDEVP, ThirdQuartile
        }

        /// <summary>
        /// What a list of metadata values is for.
        /// </summary>
        public enum HLMetaDataValueType
        {
            UserFilter
        }

        /// <summary>
        /// How a bin's groups are sorted; stored by name in MetaDataBin.SortOrder.
        /// </summary>
        public enum SortOrder
        {
            Alpha, Numeric, Ascending, Descending
        }

        /// <summary>
        /// How a bin splits values; stored by name in MetaDataBin.BinType.
        /// </summary>
        public enum BinType
        {
            Even, Normal, HLCaseSplit
        }

        /// <summary>
        /// Bin ids with a meaning of their own; None is no bin.
        /// </summary>
        public enum BinsByName
        {
            None = 0
        }

        #region Conversions

        public static bool IsNullOrEmpty(object value)
        {
            return value == null || value == DBNull.Value || string.IsNullOrEmpty(value.ToString());
        }

        public static string ConvertToString(object value)
        {
            return IsNullOrEmpty(value) ? string.Empty : value.ToString();
        }

        public static string SafeToString(object value)
        {
            return ConvertToString(value);
        }

        public static int ConvertToInt(object value)
        {
            if (IsNullOrEmpty(value)) return 0;
            if (value is bool b) return b ? 1 : 0;
            return int.TryParse(value.ToString(), out int result) ? result : (int)ConvertToDouble(value);
        }

        public static int ConvertToInt32(object value)
        {
            return ConvertToInt(value);
        }

        public static long ConvertToLong(object value)
        {
            return IsNullOrEmpty(value) ? 0 : long.TryParse(value.ToString(), out long result) ? result : 0;
        }

        public static double ConvertToDouble(object value)
        {
            return IsNullOrEmpty(value) ? 0 : double.TryParse(value.ToString(), out double result) ? result : 0;
        }

        public static float ConvertToFloat(object value)
        {
            return (float)ConvertToDouble(value);
        }

        public static decimal ConvertToDecimal(object value)
        {
            return IsNullOrEmpty(value) ? 0 : decimal.TryParse(value.ToString(), out decimal result) ? result : 0;
        }

        /// <summary>
        /// True for true, 1, yes, y and on, in any case; false for anything else.
        /// </summary>
        public static bool ConvertToBool(object value)
        {
            string text = ConvertToString(value).Trim().ToLower();
            return text == "true" || text == "1" || text == "yes" || text == "y" || text == "on";
        }

        public static DateTime ConvertToDateTime(object value)
        {
            return ConvertToDateTime_AllowNull(value) ?? DateTime.MinValue;
        }

        public static DateTime? ConvertToDateTime_AllowNull(object value)
        {
            if (value is DateTime date) return date;
            return DateTime.TryParse(ConvertToString(value), out DateTime result) ? result : null;
        }

        public static Guid ConvertToGuid(object value)
        {
            if (value is Guid guid) return guid;
            return Guid.TryParse(ConvertToString(value), out Guid result) ? result : Guid.Empty;
        }

        public static T EnumParse<T>(object value, bool ignoreCase = true) where T : struct
        {
            return Enum.TryParse(ConvertToString(value), ignoreCase, out T result) ? result : default(T);
        }

        #endregion

        #region Data sets

        public static string GetDataRowFieldValue(DataRow row, string fieldName)
        {
            return row != null && row.Table.Columns.Contains(fieldName) ? ConvertToString(row[fieldName]) : null;
        }

        public static string GetDataRowFieldValue(DataSet ds, string fieldName)
        {
            return GetDataRowFieldValue(GetDataSetRows(ds).FirstOrDefault(), fieldName);
        }

        public static string SafeGetDataRowFieldValue(DataRow row, string fieldName, string defaultValue)
        {
            string value = GetDataRowFieldValue(row, fieldName);
            return IsNullOrEmpty(value) ? defaultValue : value;
        }

        public static string GetDataSetFieldValue(DataSet ds, string fieldName)
        {
            return GetDataRowFieldValue(ds, fieldName);
        }

        public static List<DataRow> GetDataSetRows(DataSet ds)
        {
            return ds != null && ds.Tables.Count > 0 ? ds.Tables[0].Rows.Cast<DataRow>().ToList() : new List<DataRow>();
        }

        public static int GetDataSetRowCount(DataSet ds)
        {
            return GetDataSetRows(ds).Count;
        }

        #endregion

        #region Tracing

        public static string GetCurrentMethod([CallerMemberName] string memberName = "")
        {
            return memberName;
        }

        public static int GetLineNumber([CallerLineNumber] int lineNumber = 0)
        {
            return lineNumber;
        }

        #endregion
    }
    /// <summary>
    /// The Helper conversions as extension methods, for value.ConvertToString() and the like.
    /// </summary>
    public static class HelperExtensions
    {
        public static bool IsNullOrEmpty(this object value) { return Helper.IsNullOrEmpty(value); }
        public static string GetDataRowFieldValue(this DataRow row, string fieldName) { return Helper.GetDataRowFieldValue(row, fieldName); }
        public static string ConvertToString(this object value) { return Helper.ConvertToString(value); }
        public static bool ConvertToBool(this object value) { return Helper.ConvertToBool(value); }
        public static int ConvertToInt32(this object value) { return Helper.ConvertToInt32(value); }
        public static T EnumParse<T>(this object value, bool ignoreCase = true) where T : struct { return Helper.EnumParse<T>(value, ignoreCase); }
        public static DataRowCollection GetDataSetRows(this DataSet ds) { return ds != null && ds.Tables.Count > 0 ? ds.Tables[0].Rows : new DataTable().Rows; }
    }
}
