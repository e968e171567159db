/*
 * Reads data-load listener settings, listener programs and the latest process row, and records and
 * lists uploaded files, each for one listener id at a time. The constructor resolves one
 * connection string from the node's app settings. Each method then builds a new FoundationsContext
 * from that string and passes a parameterised SQL string and a name-to-value dictionary to the
 * inherited Query or ExecuteAndReturnIdentity helpers. No method needs another to be called first,
 * and the connection string is the only shared state.
 */
using ValtaTo.DataTransferObjects;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using ValtaTo.Utilities;

namespace ValtaTo.DataLayer
{
    public class ListenerDAL : BaseDAL
    {
        /// <summary>
        /// Set once in the constructor and reused by every method, so every query here goes to the
        /// same database.
        /// </summary>
        private string connectionString;

        public ListenerDAL()
        {
            // The lookup has two steps: the app setting named by
            // FoundationsDatabaseConnectionString gives a connection-string name, and
            // GetConnectionString turns that name into the actual string.
            connectionString = Helper.GetAppConfig().GetConnectionString(Helper.GetNodeConfigurationAppSetting(Helper.AppSetting.FoundationsDatabaseConnectionString));
        }

        /// <summary>
        /// Gets a DataLoadListener based on the listener id
        /// </summary>
        /// <param name="listenerId">Id of listener to get</param>
        /// <returns></returns>
        public DTO_Dataloadlistener GetListener(int listenerId)
        {
            // FirstOrDefault below replaces this empty instance, so when no row matches, the
            // caller gets that call's default value, not an empty DTO.
            var listener = new DTO_Dataloadlistener();

            using (IDbConnection cnn = new SqlConnection(connectionString))
            {
                cnn.Open();

                //Get Listener info
                string query = @"SELECT * FROM DataLoadListener 
							WHERE Id = @Id 
							AND Available = 'Y' ";
                Dictionary<string, object> sqlParams = new Dictionary<string, object>
				{
					{ "Id", listenerId }
				};

                listener = Query<DTO_Dataloadlistener>(new FoundationsContext(connectionString), query, sqlParams).FirstOrDefault();
            }

            return listener;
        }

        /// <summary>
        /// Gets a default DataLoadListenerProgram for a listener
        /// </summary>
        /// <param name="listenerId">Listener Id to get default program for</param>
        /// <returns></returns>
        public DTO_DataLoadListenerProgram GetDefaultListenerProgram(int listenerId)
        {
            var listenerProgram = new DTO_DataLoadListenerProgram();

            using (IDbConnection cnn = new SqlConnection(connectionString))
            {
                cnn.Open();

                //Get Listener info
                string query = @"SELECT * FROM DataLoadListenerProgram 
							WHERE ListenerId = @ListenerId 
							AND Available = 'Y' 
							AND IsDefault = 'Y' ";
                Dictionary<string, object> sqlParams = new Dictionary<string, object>
				{
					{ "ListenerId", listenerId }
				};

                listenerProgram = Query<DTO_DataLoadListenerProgram>(new FoundationsContext(connectionString), query, sqlParams).FirstOrDefault();
            }

            return listenerProgram;
        }

        /// <summary>
        /// Gets the first available program for a listener
        /// </summary>
        /// <param name="listenerId">Listener id for which to get available programs</param>
        /// <returns></returns>
        public DTO_DataLoadListenerProgram GetListenerPrograms(int listenerId)
        {
            var listenerProgram = new DTO_DataLoadListenerProgram();

            using (IDbConnection cnn = new SqlConnection(connectionString))
            {
                cnn.Open();

                //Get Listener info
                string query = @"SELECT * FROM DataLoadListenerProgram 
							WHERE ListenerId = @ListenerId 
							AND Available = 'Y' 
							ORDER BY Id ";
                Dictionary<string, object> sqlParams = new Dictionary<string, object>
				{
					{ "ListenerId", listenerId }
				};

                listenerProgram = Query<DTO_DataLoadListenerProgram>(new FoundationsContext(connectionString), query, sqlParams).FirstOrDefault();
            }

            return listenerProgram;
        }

        /// <summary>
        /// Gets the latest Process info for a listener
        /// </summary>
        /// <param name="listenerId">Listener id for which to get latest Process info</param>
        /// <returns></returns>
        public DTO_DataLoadProcess GetLatestProcessInfo(int listenerId)
        {
            var loadProcess = new DTO_DataLoadProcess();

            using (IDbConnection cnn = new SqlConnection(connectionString))
            {
                cnn.Open();

                //Get Process info
                string query = @"SELECT TOP 1 * FROM DataLoadProcess 
							WHERE ListenerId = @ListenerId
							ORDER BY StartedOn DESC ";
                Dictionary<string, object> sqlParams = new Dictionary<string, object>
				{
					{ "ListenerId", listenerId }
				};

                loadProcess = Query<DTO_DataLoadProcess>(new FoundationsContext(connectionString), query, sqlParams).FirstOrDefault();
            }

            return loadProcess;
        }

        /// <summary>
        /// Adds a record for a new DataLoadUploadFile
        /// </summary>
        /// <param name="uploadFile">Upload file info to add</param>
        /// <returns></returns>
        public int AddNewUploadFile(DTO_UploadFile uploadFile)
        {
            // This value is returned only if the using block ends without assigning fileId;
            // normally it is overwritten with the new identity.
            int fileId = -1;

            using (IDbConnection cnn = new SqlConnection(connectionString))
            {
                cnn.Open();

                // The batch inserts the row and then selects scope_identity cast to INT, so the
                // new row's Id comes back in the same round trip and is limited to identities
                // created in this insert's scope.
                string query = @"INSERT INTO DataLoadUploadFile (UserId, ListenerId, UploadedOn, OriginalFileName, OriginalFileModifiedDate, LoadFileName, ProcessId, FileNumber, Status) 
							VALUES (@UserId, @ListenerId, @UploadedOn, @OriginalFileName, @OriginalFileModifiedDate, @LoadFileName, @ProcessId, @FileNumber, @Status); SELECT CAST(scope_identity() AS INT)";

                Dictionary<string, object> sqlParams = new Dictionary<string, object>
				{
					{ "UserId", uploadFile.UserId },
					{ "ListenerId", uploadFile.ListenerId },
					{ "UploadedOn", DateTime.Now },
					{ "OriginalFileName", uploadFile.OriginalFileName },
					{ "OriginalFileModifiedDate", uploadFile.OriginalFileModifiedDate },
					{ "LoadFileName", uploadFile.LoadFileName },
					{ "ProcessId", uploadFile.ProcessId },
					{ "FileNumber", uploadFile.FileNumber },
					{ "Status", uploadFile.Status }
				};

                fileId = ExecuteAndReturnIdentity(new FoundationsContext(connectionString), query, sqlParams);
            }

            return fileId;
        }

        /// <summary>
        /// Gets uploaded file list
        /// </summary>
        /// <returns></returns>
        public List<DTO_UploadedFile> GetUploadedFiles(int listenerId)
        {
            var uploadedFiles = new List<DTO_UploadedFile>();

            using (IDbConnection cnn = new SqlConnection(connectionString))
            {
                cnn.Open();

                //Get Files info
                string query = @"SELECT F.ProcessId, F.FileNumber, F.StartedOn, F.EndedOn, F.Status, 
							UF.Id AS UploadFileId, UF.UserId, UF.UploadedOn, UF.OriginalFileName, UF.LoadFileName
							FROM DataLoadUploadFile UF LEFT OUTER JOIN DataLoadFile F
							ON F.LoadFileName = UF.LoadFileName
							WHERE UF.ListenerId = @ListenerId
							ORDER BY UF.UploadedOn DESC ";
                Dictionary<string, object> sqlParams = new Dictionary<string, object>
				{
					{ "ListenerId", listenerId }
				};

                // Unlike the single-row getters, this returns the whole list, newest upload first.
                uploadedFiles = Query<DTO_UploadedFile>(new FoundationsContext(connectionString), query, sqlParams);
            }

            return uploadedFiles;
        }
    }
}
