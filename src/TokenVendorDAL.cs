/*
 * Records and answers temporary credential requests at the database level. Each request first
 * writes a STARTED row to TokenLog. It then looks up the customer's bucket and user name, then the
 * listener data, and returns all of it in a DTO_TokenHelper whose statuscode is 1 on success and 0
 * when a lookup fails. The id of the newest log row lives in one static field that every caller
 * shares and that updateTokenLog reads back. Initialize must run first because it sets the two
 * connection strings all queries here use.
 */
using System;
using System.Data;
using System.Collections.Generic;
using Microsoft.Data.SqlClient;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using System.Text.Json;
using System.IO;
using Amazon.SecurityToken.Model;

namespace ValtaTo.DataLayer
{
    public class TokenVendorDAL : BaseDAL
	{
		/// <summary>
		/// Id of the TokenLog row inserted by the latest CreateTokenLog call from any thread; each
		/// call overwrites it.
		/// </summary>
		private static int tokenLogId;
		/// <summary>
		/// Connection strings for the customer and load databases, read from the node's app
		/// settings by Initialize and null until it runs.
		/// </summary>
		private static string customerDbConn;
		private static string loadDbConn;

		/// <summary>
		/// Runs the token vendor schema setup, then resolves both connection strings from
		/// configuration.
		/// </summary>
		public static void Initialize()
        {
			SchemaInitDAL.Initialize_TokenVendorSchema();
			customerDbConn = Helper.GetAppConfig().GetConnectionString(Helper.GetNodeConfigurationAppSetting(Helper.AppSetting.Foundations_Customer));
			loadDbConn = Helper.GetAppConfig().GetConnectionString(Helper.GetNodeConfigurationAppSetting(Helper.AppSetting.Foundations_Load));
        }

		/// <summary>
		/// Checks that the customer and the named listener are both available and reports whether
		/// the listener has crypto enabled. The log row is written before any check, so rejected
		/// requests also leave a STARTED row.
		/// </summary>
		public static DTO_TokenHelper getTemporaryToken(DTO_HLClientInfo info)
        {
			List<DTO_TokenHelper> listCust = new List<DTO_TokenHelper>();
			DTO_TokenHelper res = new DTO_TokenHelper();
			DTO_Listener listener = new DTO_Listener();
			Dictionary<string,object> p = new Dictionary<string,object>();
            string sql = string.Empty;

			CreateTokenLog(info);

			listCust = GetToken(info.CustomerGuid);

			// With no available customer the result has statuscode 0 and no bucket or username.
			if (listCust.Count <= 0)
			{
				TracerHelper.Info("[Error] Customer is invalid or not available", "Platform", "getTemporaryToken");
				res.statuscode = 0;
				return res;
			}

			// If several rows share the Guid, only the first customer row is used.
			res.bucket = listCust[0].bucket;
			res.username = listCust[0].username;

            using (IDbConnection dbCustomer = new SqlConnection(customerDbConn))
            {
                dbCustomer.Open();

                sql = @"SELECT Crypto FROM Listener
						WHERE CustomerGuid = @CustomerGuid 
                        AND Guid = @ListenerGuid
						AND Available = 'Y' ";

                p.Clear();
                p["CustomerGuid"] = info.CustomerGuid;
                p["ListenerGuid"] = info.ListenerGuid;

                // The listener must belong to the same customer; FirstOrDefault yields null when
                // the pair does not match or the listener is unavailable.
                listener = Query<DTO_Listener>(new FoundationsContext(customerDbConn), sql, p).FirstOrDefault();
            }

            if (listener == null)
			{
				TracerHelper.Info("[Error] Listener is invalid or not available", "Platform", "getTemporaryToken");
				res.statuscode = 0;
				return res;
			}

			res.crypto = listener.IsCryptoEnabled;

			res.statuscode = 1;
			return res;
		}

		/// <summary>
		/// Returns every available listener of the customer, each filled with file paths from its
		/// default program in the load database. The DtoSend fields are copied into a
		/// DTO_HLClientInfo so the request can be logged like the other token call.
		/// </summary>
		public static DTO_TokenHelper getDownloadTemporaryToken(DtoSend info)
		{
			DTO_TokenHelper res = new DTO_TokenHelper();
			List<DTO_Listener> listenerList = new List<DTO_Listener>();
			Dictionary<string, object> p = new Dictionary<string, object>();
			string customerGuid = info.customerGuid;
			string sql = string.Empty;

			DTO_HLClientInfo hLClientInfo = new DTO_HLClientInfo();
			hLClientInfo.CustomerGuid = info.customerGuid;
			hLClientInfo.IPAddress = info.ip;
			CreateTokenLog(hLClientInfo);

			List<DTO_TokenHelper> custRes = GetToken(info.customerGuid);

			if(custRes.Count <= 0)
			{
				TracerHelper.Info("[Error] Customer is invalid or not available.", "Platform", "getDownloadTemporaryToken");
				res.statuscode = 0;
				return res;
			}

			res.bucket = custRes[0].bucket;
			res.username = custRes[0].username;

			using (IDbConnection db = new SqlConnection(customerDbConn))
			{
				db.Open();

				// Name is also returned as ListenerGuid, and ordering by Id gives the caller the
				// listeners in a stable order.
				sql = @"SELECT *, Name as ListenerGuid FROM Listener
						WHERE CustomerGuid = @CustomerGuid 
						AND Available = 'Y' 
						ORDER BY Id ";

				p.Clear();
				p["CustomerGuid"] = customerGuid;

				listenerList = Query<DTO_Listener>(new FoundationsContext(customerDbConn), sql, p);
			}

			if (listenerList.Count <= 0)
			{
				TracerHelper.Info("[Error] No listeners available (in Customers database).", "Platform", "getDownloadTemporaryToken");
				res.statuscode = 0;
				return res;
			}

			// A listener with no matching load listener or no default program is skipped with a
			// log line, but it stays in the result with its path fields unset.
			foreach(DTO_Listener listener in listenerList)
			{
				int listenerId = -1;
				List<DTO_Dataloadlistener> dataLoadListenerRes = new List<DTO_Dataloadlistener>();
				List<DTO_DataLoadListenerProgram> dataLoadResult = new List<DTO_DataLoadListenerProgram>();

				using (IDbConnection db = new SqlConnection(loadDbConn))
				{
					db.Open();
					
					// The load database row is matched to the customer's listener by the same
					// Guid.
					sql = @"SELECT * FROM DataLoadListener WHERE Guid = @Guid AND Available = 'Y' ";

					p.Clear();
					p["Guid"] = listener.Guid;

					dataLoadListenerRes = Query<DTO_Dataloadlistener>(new FoundationsContext(loadDbConn), sql, p);
					if(dataLoadListenerRes.Count<=0)
                    {
						TracerHelper.Info("[Error] Listener is invalid or not available (in Load database).", "Platform", "getDownloadTemporaryToken");
						continue;
                    }

					// Only the first matching load listener's Id is used to find its program.
					listenerId = dataLoadListenerRes[0].Id.Value;

					sql = @"SELECT LoadFileDownloadPath, LoadFileSourcePath, LoadLogFileDownloadPath, LoadLogFileSourcePath, LoadTempExtractPath, LoadProgramPath as LoadFileBasePath  FROM DataLoadListenerProgram
							WHERE ListenerId = @ListenerId 
							AND IsDefault = 'Y' 
							AND Available = 'Y' ";

					p.Clear();
					p["ListenerId"] = listenerId;

					dataLoadResult = Query<DTO_DataLoadListenerProgram>(new FoundationsContext(loadDbConn), sql, p);
				}

				if(dataLoadResult.Count<=0)
				{
					TracerHelper.Info("[Error] Listener program is invalid or not available (in Load database).", "Platform", "getDownloadTemporaryToken");
					continue;
				}

				// Adds a trailing backslash so the base reads as a folder, e.g. D:\Load becomes
				// D:\Load\.
				if (!string.IsNullOrEmpty(dataLoadResult[0].LoadFileBasePath) && !dataLoadResult[0].LoadFileBasePath.EndsWith("\\"))
					dataLoadResult[0].LoadFileBasePath += "\\";

				// A base that is empty or not rooted becomes an empty string, e.g. Prog\ gives "",
				// so later combines leave relative paths relative.
				listener.LoadFileBasePath = !(dataLoadResult[0].LoadFileBasePath.IsNullOrEmpty() || !Path.IsPathRooted(dataLoadResult[0].LoadFileBasePath)) ? dataLoadResult[0].LoadFileBasePath : "";

				// Relative paths are joined to the base and rooted ones kept: with base D:\Load\,
				// a download path of In becomes D:\Load\In, while E:\In stays as it is.
				listener.LoadFileDownloadPath = dataLoadResult[0].LoadFileDownloadPath;
				if (!listener.LoadFileDownloadPath.IsNullOrEmpty() && !Path.IsPathRooted(listener.LoadFileDownloadPath))
				{
					listener.LoadFileDownloadPath = Path.Combine(listener.LoadFileBasePath, listener.LoadFileDownloadPath);
				}
				listener.LoadFileSourcePath = dataLoadResult[0].LoadFileSourcePath;
				if (!listener.LoadFileSourcePath.IsNullOrEmpty() && !Path.IsPathRooted(listener.LoadFileSourcePath))
				{
					listener.LoadFileSourcePath = Path.Combine(listener.LoadFileBasePath, listener.LoadFileSourcePath);
				}
				listener.LoadLogFileDownloadPath = dataLoadResult[0].LoadLogFileDownloadPath;
				if (!listener.LoadLogFileDownloadPath.IsNullOrEmpty() && !Path.IsPathRooted(listener.LoadLogFileDownloadPath))
				{
					listener.LoadLogFileDownloadPath = Path.Combine(listener.LoadFileBasePath, listener.LoadLogFileDownloadPath);
				}
				listener.LoadLogFileSourcePath = dataLoadResult[0].LoadLogFileSourcePath;
				if (!listener.LoadLogFileSourcePath.IsNullOrEmpty() && !Path.IsPathRooted(listener.LoadLogFileSourcePath))
				{
					listener.LoadLogFileSourcePath = Path.Combine(listener.LoadFileBasePath, listener.LoadLogFileSourcePath);
				}
				listener.LoadTempExtractPath = dataLoadResult[0].LoadTempExtractPath;
				if (!listener.LoadTempExtractPath.IsNullOrEmpty() && !Path.IsPathRooted(listener.LoadTempExtractPath))
				{
					listener.LoadTempExtractPath = Path.Combine(listener.LoadFileBasePath, listener.LoadTempExtractPath);
				}
			}

			// statuscode is 1 even if every listener was skipped.
			res.listenerinfo = listenerList;
			res.statuscode = 1;
			return res;

		}

		/// <summary>
		/// Deletes TokenLog rows requested more than 20 days before the database server's current
		/// time. Any exception is traced and returned as false instead of being thrown.
		/// </summary>
		public static bool Cleanup()
		{
			try
			{
				string sql = @"DELETE FROM TokenLog where RequestedOn < DATEADD(day, -20, GETDATE())";
				Execute(sql);
				return true;
			}
			catch (Exception ex)
			{
				TracerHelper.Error("Error during token cleanup: " + ex?.ToString(),"Platform","Cleanup");

				return false;
			}

		}

		/// <summary>
		/// Marks the row from the last CreateTokenLog as SUCCESS and stores the issued access key id
		/// and its expiry; the secret key and session token are not kept. It must follow
		/// CreateTokenLog.
		/// </summary>
		public static void updateTokenLog(Amazon.SecurityToken.Model.Credentials credentials)
        {
			string sqlUpdate = @"UPDATE TokenLog SET 
						RequestStatus = @RequestStatus,
						AWSAccessKeyId = @AWSAccessKeyId,
						AWSSecretAccessKey = @AWSSecretAccessKey,
						AWSSessionToken = @AWSSessionToken,
						AWSExpiresOn = @AWSExpiresOn 
						WHERE Id = @Id ";

			Dictionary<string, object> p = new Dictionary<string, object>()
			{
				{"RequestStatus", "SUCCESS"},
				{"AWSAccessKeyId", credentials.AccessKeyId},
				{"AWSSecretAccessKey", null},
				{"AWSSessionToken", null},
				{"AWSExpiresOn", credentials.Expiration},
				{"Id", TokenVendorDAL.tokenLogId}
			};

			Execute(sqlUpdate, p);
		}

		/// <summary>
		/// Inserts a STARTED row with the local time, caller IP and customer, and keeps the
		/// returned identity in tokenLogId for a later updateTokenLog. The statement from
		/// TokenHelper.ScopeIdentitySql runs in the same batch as the insert.
		/// </summary>
		public static void CreateTokenLog(DTO_HLClientInfo info)
		{
			string sql = @"INSERT INTO TokenLog (RequestedOn, RequestStatus, IPAddress, CustomerGuid ) 
						VALUES (@RequestedOn, @RequestStatus, @IPAddress, @CustomerGuid); " + TokenHelper.ScopeIdentitySql();

			Dictionary<string, object> p = new Dictionary<string, object>()
			{
				{"RequestedOn" , DateTime.Now},
				{"RequestStatus", "STARTED"},
				{"IPAddress" , info.IPAddress },
				{"CustomerGuid", info.CustomerGuid }
			};

			tokenLogId = ExecuteAndReturnIdentity(sql, p);

		}

		/// <summary>
		/// Looks up bucket and IAM user name for an available customer by Guid. An unknown or
		/// unavailable customer gives an empty list, which both token methods treat as failure.
		/// </summary>
		public static List<DTO_TokenHelper> GetToken(string CustomerGuid)
		{
			List<DTO_TokenHelper> list = new List<DTO_TokenHelper>();

			using (IDbConnection dbCustomer = new SqlConnection(customerDbConn))
			{
				dbCustomer.Open();

				string sql = @"SELECT BucketName as bucket, IAMUserName as username FROM Customer
						WHERE Guid = @Guid 
						AND Available = 'Y' ";

				Dictionary<string, object> p = new Dictionary<string, object>();
				p["Guid"] = CustomerGuid;

				list = Query<DTO_TokenHelper>(new FoundationsContext(customerDbConn), sql, p);
			}

			return list;
		}
	}
}
