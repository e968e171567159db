/*
 * Reads and inserts rows of the OCVSettings table and lists drill-through columns that have no OCV
 * yet. Both InsertOCV overloads first look up a row by StoredProcedure and return its Id when it
 * is positive. A new row is therefore inserted only when no match exists, and the value
 * ExecuteAndReturnIdentity gives is then returned. Single-value lookups use FirstOrDefault, so a
 * missing Id comes back as 0 and a missing settings row as null. Initialize only stores a database
 * name in a static property.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlTypes;
using ValtaTo.DataTransferObjects;

namespace ValtaTo.DataLayer
{
    public class OCVSettingsDAL : BaseDAL
    {
        /// <summary>
        /// Static, so one value is shared by every caller, and it is set only through Initialize.
        /// </summary>
        private static string defaultDatabase { get; set; }
        public static void Initialize(string defaultdatabase)
        {
            defaultDatabase = defaultdatabase;
        }


        //Method returning the drill-through columns that target the object viewers and have no OCV assigned
        public static List<DTO_DataMetadataDrillThruColumn> GetMDSColumns()
        {
            var stopwatch = new System.Diagnostics.Stopwatch();
            stopwatch.Start();
            var mdsColumnsnext = new List<DTO_DataMetadataDrillThruColumn>();
            // A column qualifies only when fk_ocvid is -1 and JavascriptTarget equals one of the
            // two viewer names passed below.
            string query = "SELECT * FROM MetaDataDrillThruSetColumn \r\n                    WHERE (JavascriptTarget =@jsGeneric\r\n                    or JavascriptTarget = @jsSmart) and fk_ocvid = @ocvid;";

            Dictionary<string, Object> parms = new Dictionary<string, Object> { {"jsGeneric", "FoundationsJSTargetGenericObjectViewer"},
                {"jsSmart", "FoundationsJSTargetSmartObjectViewer"},
            { "ocvid",-1}
            };
            mdsColumnsnext = Query<DTO_DataMetadataDrillThruColumn>(query, parms);
            stopwatch.Stop();
            return mdsColumnsnext;
        }


        //Method returning all OCV settings, or only those with isSearchable flag true ordered by menu display order
        public static List<DTO_OCVSettings> GetAllOCVSettings(bool searchablesOnly = false)
        {
            try
            {
                List<DTO_OCVSettings> ocvs = new List<DTO_OCVSettings>();
                
                string query = "select * from OCVSettings ";

                // Without the flag the statement has no ORDER BY, so row order is left to the
                // server. Only the searchable branch sorts by MenuDisplayOrder.
                if (searchablesOnly)
                {
                    query = query + " WHERE isSearchable = 1 order by MenuDisplayOrder";
                }

                ocvs = Query<DTO_OCVSettings>(query);
                return ocvs;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }




        //Finds and returns OCVSetting id for given stored procedure     
        public static int GetOCVSetting(string storedProcedureName)
        {
           // The -1 start value is overwritten once the query runs. FirstOrDefault on an empty int
           // list gives 0, so a missing procedure yields 0 and callers test for > 0.
           int ocvSettingId = -1;

            string query =
                                   @"select Id from OCVSettings where StoredProcedure=
                                        @storedprocedure;";

            Dictionary<string, Object> parms = new Dictionary<string, Object> { { "storedprocedure", storedProcedureName } };

            try
            {
                ocvSettingId = Query<int>(query, parms).FirstOrDefault();
                return ocvSettingId;
            }
            catch(Exception ex)
            {
                throw ex;
            }
        }


        public static DTO_OCVSettings GetOCVSettingFromId(int ocvId)
        {

            string query =
                                    @"select * from OCVSettings where Id=
                                        @id;";

            Dictionary<string, Object> parms = new Dictionary<string, Object> { { "id", ocvId } };

            try
            {
                DTO_OCVSettings settings = new DTO_OCVSettings();
                // Null when no row has this Id.
                settings = Query<DTO_OCVSettings>(query, parms).FirstOrDefault();
                return settings;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }



        #pragma warning disable 618    //warning disable pragma directive to disable the deprecated warning for this method
        /// <summary>
        /// The lookup uses the trimmed name, while the inserted Name, Description and
        /// StoredProcedure use storedprocname exactly as given, and a null name throws at Trim.
        /// Example: "MyProc" produces Name "OCV_Name_MyProc" and Description "OCV_Desc_MyProc",
        /// with IsSearchable sent as the string "false" for SQL Server to convert.
        /// </summary>
        public static int InsertOCV(string storedprocname,string allowedPrivileges)
        {
            try
            {
                var ocvSettingId = GetOCVSetting(storedprocname.Trim());
                if (ocvSettingId > 0)
                    return ocvSettingId;

                string commandText = @"INSERT INTO [dbo].[OCVSettings]
                                       ([Name]
                                       ,[Description]
                                       ,[IsSearchable]
                                       ,[StoredProcedure]
                                       ,[AllowedPrivileges])
                                        VALUES
                                       (@name
                                       ,@description
                                       ,@isSearchable
                                       ,@storedProcedure
                                       ,@allowedPrivileges)";
                Dictionary<string, Object> parms = new Dictionary<string, Object>{
                {"name","OCV_Name_"+storedprocname},
            { "description", "OCV_Desc_"+storedprocname },
            { "isSearchable", "false" },
            { "storedProcedure", storedprocname },
            { "allowedPrivileges", (string.IsNullOrEmpty(allowedPrivileges))? SqlString.Null:allowedPrivileges }
            };

                int id = ExecuteAndReturnIdentity(commandText, parms);
                return id;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// If a row already exists for settings.StoredProcedure, its Id is returned after the
        /// report fetcher row is reset. Otherwise every field of settings is inserted, including
        /// StoredProcParams and IsSearchable, and the new identity is returned.
        /// </summary>
        public static int InsertOCV(DTO_OCVSettings settings)
        {
            try
            {
                string query =
                                   @"select Id from OCVSettings where StoredProcedure=
                                        @storedprocedure;";

                Dictionary<string, Object> parms1 = new Dictionary<string, Object>{
            { "storedProcedure", settings.StoredProcedure }};

                int ocvSettingId = Query<int>(query, parms1).FirstOrDefault();


                if (ocvSettingId > 0)
                {
                    // This runs on every existing match, whichever procedure matched, and sets the
                    // ReportDetailsObjectFetcher row's IsSearchable to 1 and its Name to 'Report'.
                    UpdateSearchableFlagForFindReport(true);    //Resetting it every time an existing report is inserted again
                    return ocvSettingId;
                }

                string commandText = @"INSERT INTO [OCVSettings]
                                       ([Name]
                                       ,[Description]
                                       ,[StoredProcedure]
                                       ,[AllowedPrivileges]
                                       ,[StoredProcParams]
                                       ,[IsSearchable])
                                        VALUES
                                       (@name
                                       ,@description
                                       ,@storedProcedure
                                       ,@allowedPrivileges
                                       ,@storedProcParams
                                       ,@isSearchable)";

                Dictionary<string, Object> parms = new Dictionary<string, Object>{
                {"name", settings.Name },
            { "description", settings.Description },
            { "storedProcedure", settings.StoredProcedure },
            { "allowedPrivileges", (string.IsNullOrEmpty(settings.AllowedPrivileges))? SqlString.Null:settings.AllowedPrivileges },
            {"storedProcParams",settings.StoredProcParams },
            {"isSearchable",settings.IsSearchable }
            };

                int id = ExecuteAndReturnIdentity(commandText, parms);
                return id;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Touches only the row whose StoredProcedure is 'ReportDetailsObjectFetcher'. The flag
        /// comes from the argument, while Name is always overwritten with 'Report'.
        /// </summary>
        private static int UpdateSearchableFlagForFindReport(bool IsSearchable)
        {
            string commandText = @"UPDATE [OCVSettings]
                                       Set
                                       [IsSearchable] = @isSearchable,
                                        [Name]='Report'
                                        WHERE  StoredProcedure = 'ReportDetailsObjectFetcher' ";

            Dictionary<string, Object> parms = new Dictionary<string, object>{
            { "isSearchable", IsSearchable }};

            int numberOfUpdatedRows = Execute(commandText, parms);
            return numberOfUpdatedRows;
        }
    }
}
