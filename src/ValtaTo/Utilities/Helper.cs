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

        #endregion

        #region Conversions

        public static bool IsNullOrEmpty(object value)
        {
            return value == null || value == DBNull.Value || string.IsNullOrEmpty(value.ToString());
        }

        public static string ConvertToString(object value)
        {
            return IsNullOrEmpty(value) ? string.Empty : value.ToString();
        }

        public static int ConvertToInt(object value)
        {
            if (IsNullOrEmpty(value)) return 0;
            if (value is bool b) return b ? 1 : 0;
            return int.TryParse(value.ToString(), out int result) ? result : (int)ConvertToDouble(value);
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

        public static T EnumParse<T>(string value) where T : struct
        {
            return Enum.TryParse(value, true, out T result) ? result : default(T);
        }

        #endregion

        #region Data sets

        public static object GetDataRowFieldValue(this DataRow row, string fieldName)
        {
            return row != null && row.Table.Columns.Contains(fieldName) ? row[fieldName] : null;
        }

        public static object GetDataRowFieldValue(DataSet ds, string fieldName)
        {
            return GetDataRowFieldValue(GetDataSetRows(ds).FirstOrDefault(), fieldName);
        }

        public static string SafeGetDataRowFieldValue(DataRow row, string fieldName, string defaultValue)
        {
            object value = GetDataRowFieldValue(row, fieldName);
            return IsNullOrEmpty(value) ? defaultValue : value.ToString();
        }

        public static object GetDataSetFieldValue(DataSet ds, string fieldName)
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
}
