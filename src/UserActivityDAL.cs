/*
 * Keeps per-user browser details in the UserBrowserDetails table. Setup creates the table when it
 * is missing and adds the Available column to tables that lack it. After that, rows for a user and
 * browser fingerprint can be checked for, inserted in one batch, or have their CreatedOn
 * refreshed. Inserts mark each row available, while the existence check counts rows whatever their
 * Available value.
 */
using System;
using System.Collections.Generic;
using ValtaTo.Utilities;
using ValtaTo.DataTransferObjects;
using System.Linq;
using Microsoft.Data.SqlClient;
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace ValtaTo.DataLayer
{
    public class UserActivityDAL : BaseDAL
    {
        protected static ConcurrentDictionary<int, DTO_User> user_cache = null;
        protected static ConcurrentDictionary<string, DTO_User> session_cache;
        protected static ConcurrentDictionary<string, DTO_User> auth_cache;

        #region User Browser Details Database
        /// <summary>
        /// Passes the table name and full CREATE TABLE script to SchemaInitDAL.check_create_table.
        /// Id is an identity starting at 1 and the clustered primary key, and every other column is
        /// NOT NULL.
        /// </summary>
        public static void Initialize_UserBrowserDetailsSchema()
        {
            string createSql = @"SET ANSI_NULLS ON
                                            CREATE TABLE [dbo].[UserBrowserDetails](
                                                [Id] [int] IDENTITY(1,1), 
                                                [UserAgent] [nvarchar](256) NOT NULL,
                                                [UserId] [int] NOT NULL,
                                                [IsMobile] [nvarchar](10) NOT NULL,
                                                [ScreenResolution] [nvarchar](32) NOT NULL,
                                                [Fingerprint] [float] NOT NULL,
                                                [BrowserName] [nvarchar](32) NOT NULL,
                                                [Engine] [nvarchar](32) NOT NULL,
                                                [BrowserMajorVersion] [int] NOT NULL,
                                                [BrowserVersion] [nvarchar](32) NOT NULL,
                                                [OSName] [nvarchar](32) NOT NULL,
                                                [OSVersion] [nvarchar](32) NOT NULL,
                                                [CreatedOn] [datetime] NOT NULL,
                                                [Available] [bit] NOT NULL,
                                                CONSTRAINT [PK_BrowserDetails] PRIMARY KEY CLUSTERED 	
                                                 (	
 	                                                [Id] ASC	
                                                 )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]	
                                                 ) ON [PRIMARY]	";

            SchemaInitDAL.check_create_table("UserBrowserDetails", createSql);
        }
        #endregion

        /// <summary>
        /// Adds Available as a NOT NULL bit with default 1 only when the column is missing, so rows
        /// already in the table read as available. Calling it again does nothing.
        /// </summary>
        public static void UpdateBrowserDetailsTWithAvailable() {
            bool bcolumnExist = SchemaInitDAL.check_column_exist("UserBrowserDetails", "Available");
            if (!bcolumnExist)
            {
                string sqlAlter = @"ALTER TABLE dbo.UserBrowserDetails ADD Available bit NOT NULL DEFAULT(1)";
                Execute(sqlAlter);
            }
        }

        public static async Task<int> CreateBrowserDetails(List<DTO_UserBrowserDetails> UBD)
        {
            string paramsStr = string.Empty;
            int index = 0;
            int affected = 0;
            Dictionary<string, object> sqlParams = new Dictionary<string, object>();
            string sql = @"INSERT INTO [UserBrowserDetails]
                                                                   ([UserAgent]
                                                                   ,[UserId]
                                                                   ,[IsMobile]
                                                                   ,[ScreenResolution]
                                                                   ,[Fingerprint]
                                                                   ,[BrowserName]
                                                                   ,[Engine]
                                                                   ,[BrowserMajorVersion]
                                                                   ,[BrowserVersion]
                                                                   ,[OSName]
                                                                   ,[OSVersion]
                                                                   ,[CreatedOn]
                                                                   ,[Available])
                                                                   
                                                             VALUES ";

            foreach (DTO_UserBrowserDetails UserBrowserDetails in UBD)
            {
                // The first tuple has no leading comma and later ones get one, which keeps the
                // VALUES list well formed.
                if (string.IsNullOrEmpty(paramsStr))
                {
                    paramsStr = @"(@UserAgent" + index + ", @UserId" + index + ", @IsMobile" + index + ", @ScreenResolution" + index + ", @Fingerprint" + index + ", @BrowserName" + index + ", @Engine" + index + ", @BrowserMajorVersion" + index + ", @BrowserVersion" + index + ", @OSName" + index + ", @OSVersion" + index + ", @CreatedOn" + index
                                                + ",1)";
                }
                else
                {
                    paramsStr += @",(@UserAgent" + index + ", @UserId" + index + ", @IsMobile" + index + ", @ScreenResolution" + index + ", @Fingerprint" + index + ", @BrowserName" + index + ", @Engine" + index + ", @BrowserMajorVersion" + index + ", @BrowserVersion" + index + ", @OSName" + index + ", @OSVersion" + index + ", @CreatedOn" + index
                                                + ",1)";
                }

                // index advances only after an item's parameters are added, so every suffix
                // matches the tuple just appended.
                if (!string.IsNullOrEmpty(paramsStr))
                {
                    sqlParams.Add("UserAgent" + index, UserBrowserDetails.UserAgent);
                    sqlParams.Add("UserId" + index, UserBrowserDetails.UserId);
                    sqlParams.Add("IsMobile" + index, UserBrowserDetails.IsMobile);
                    // ScreenResolution, BrowserName and OSName are sent as DBNull when null; the
                    // other values are passed as they are.
                    sqlParams.Add("ScreenResolution" + index, (object)UserBrowserDetails.ScreenResolution ?? DBNull.Value);
                    sqlParams.Add("Fingerprint" + index, UserBrowserDetails.Fingerprint);
                    sqlParams.Add("BrowserName" + index, (object)UserBrowserDetails.BrowserName ?? DBNull.Value);
                    sqlParams.Add("Engine" + index, UserBrowserDetails.Engine);
                    sqlParams.Add("BrowserMajorVersion" + index, UserBrowserDetails.BrowserMajorVersion);
                    sqlParams.Add("BrowserVersion" + index, UserBrowserDetails.BrowserVersion);
                    sqlParams.Add("OSName" + index, (object)UserBrowserDetails.OSName ?? DBNull.Value);
                    sqlParams.Add("OSVersion" + index, UserBrowserDetails.OSVersion);
                    // CreatedOn takes the application host's clock here, while
                    // UpdateCreatedOnBrowserDetails uses the database server's getdate().
                    sqlParams.Add("CreatedOn" + index, DateTime.Now);

                    index++;
                }

            }

            sql += paramsStr;

            // An empty list leaves no tuples and no parameters, so the unfinished statement is not
            // executed and 0 is returned.
            if (sqlParams.Count > 0)
            {
                affected = Execute(sql, sqlParams);
            }

            return affected;
        }

        /// <summary>
        /// Sets CreatedOn to the server time on every row for this user and fingerprint and returns
        /// how many rows changed, where 0 means no such row. Runs synchronously despite the Task
        /// return type.
        /// </summary>
        public static async Task<int> UpdateCreatedOnBrowserDetails(DTO_UserBrowserDetails UBD)
        {
            string sql = sqlUpdateBrowserHistoryColumn;
            Dictionary<string, object> sqlParams = new Dictionary<string, object>()
            {
                { "UserId", UBD.UserId},
                { "Fingerprint", UBD.Fingerprint}
            };

            int affected = Execute(sql, sqlParams);

            return affected;
        }

        private const string sqlUpdateBrowserHistoryColumn = @"UPDATE [UserBrowserDetails] SET
                                                                   [CreatedOn] = getdate() WHERE [UserId] = @UserId AND [Fingerprint] = @Fingerprint";

        /// <summary>
        /// Counts matching rows whatever their Available value. FirstOrDefault gives 0 if no value
        /// comes back, which counts as not found.
        /// </summary>
        public static bool CheckUserDetailsExistsInUserBrowserDetails(int userId, long fingerprint)
        {
            string sqlCheck = @"Select count(Id) from dbo.UserBrowserDetails 
                                            where UserId = @userId AND Fingerprint = @fingerprint";
            Dictionary<string, object> sqlParams = new Dictionary<string, object>()
            {
                { "userId", userId },
                { "fingerprint", fingerprint }
            };

            int result = Query<int>(sqlCheck, sqlParams).FirstOrDefault();

            if (result > 0)
            {
                // Record found 
                return true;
            }
            else
            {
                // Record not found
                return false;
            }

        }
    }
}
