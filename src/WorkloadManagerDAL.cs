/*
 * Reads and writes workload requests and their comments through the BaseDAL query helpers, and
 * supplies fixed lookup lists for status, priority, request type and modality. Creating and
 * updating a request both bind their values through addParams, so the INSERT and UPDATE texts
 * share one set of parameter names. UpdateWlmRecord chooses between insert and update by the
 * item's id and writes a newly created identity back onto the item. GetWlmList builds its filter
 * into the SQL text over vw_wlmList and turns each returned DataRow into a request through
 * GetDTOFromDataSet. A capacity model refresh runs on a thread-pool task and takes a machine-wide
 * named mutex without waiting, so a run is skipped when another holder already owns it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Microsoft.Data.SqlClient;
using ValtaTo.DataTransferObjects;
using System.Data;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using ValtaTo.Utilities;

namespace ValtaTo.DataLayer
{
    public class WorkloadManagerDAL : BaseDAL
    {
        /// <summary>
        /// Opens, or creates unowned, the same named system mutex "WaitCapacityModel" that
        /// UpdateCapacityModelsAsync opens for each run; a named mutex is shared by every handle
        /// and process that uses the name.
        /// </summary>
        private static Mutex wait_capacitymodel = new Mutex(false, "WaitCapacityModel");

        public static void Initialize(string moreinfo)
        {
            //This static method needs to make sure databases needed by the DAL are up and running.
            SchemaInitDAL.Initialize_WorkloadManagerSchema();

        }
        /// <summary>
        /// Returns the selectable sites with a placeholder entry first; both parameters are bound
        /// on either branch, and the manager query simply does not reference them.
        /// </summary>
        public static List<DTO_PermittedSite> GetPermittedSites(DTO_User userObj, int locationMetadata, bool isWorkloadManager)
        {
            //isWorkloadManager True: Will show list of all the sites from "dim_sitecode" which are avaialble.
            //isWorkloadManager False: will show list of all user permitted locations for the given userId and metaData Location
            var sql = isWorkloadManager ? "SELECT distinct dim.Id, dim.FriendlyName as SiteName, dim.TZCode as TzCode FROM dim_SiteCode dim\r\n" +
                                    "                                    WHERE dim.available=1 ORDER BY FriendlyName" :
                              "SELECT distinct dim.Id, dim.FriendlyName as SiteName, dim.TZCode as TzCode FROM dim_SiteCode dim\r\n" +
                              "                              inner join UserAttributes ua on dim.Id = ua.KeyValue\r\n" +
                               "            WHERE dim.available=1 And ua.MetaDataId=@metaData and ua.UserId=@userId  ORDER BY FriendlyName ";

            var param = new Dictionary<string, object>() { { "metaData", locationMetadata }, { "userId", userObj.Id } };

            List<DTO_PermittedSite> siteList = new List<DTO_PermittedSite>();
            // The placeholder has Id 0 and TzCode "NoSite" so a caller can tell "nothing chosen"
            // apart from a real site.
            DTO_PermittedSite item = new DTO_PermittedSite();
            item.Id = 0;
            item.SiteName = "Select Site";
            item.TzCode = "NoSite";
            siteList = Query<DTO_PermittedSite>(sql, param);
            // Inserting at index 0 keeps the placeholder ahead of the FriendlyName ordering: two
            // sites from the query give a three-item list with "Select Site" first.
            siteList.Insert(0, item);

            return siteList;
        }
        /// <summary>
        /// Fixed status ids 1 to 4; GetWlmList treats status 1 (Submitted) and status 3 (Approved)
        /// specially, so these ids must stay in step with the requestStatus values stored in the
        /// database.
        /// </summary>
        public static List<DTO_WlmStatus> GetWlmStatusList()
        {
            List<DTO_WlmStatus> statusList = new List<DTO_WlmStatus>();
            DTO_WlmStatus item = new DTO_WlmStatus();
            item.id = 1;
            item.status = "Submitted";
            statusList.Add(item);
            item = new DTO_WlmStatus();
            item.id = 2;
            item.status = "InReview";
            statusList.Add(item);
            item = new DTO_WlmStatus();
            item.id = 3;
            item.status = "Approved";
            statusList.Add(item);
            item = new DTO_WlmStatus();
            item.id = 4;
            item.status = "Declined";
            statusList.Add(item);
            return statusList;
        }
        /// <summary>
        /// Priority 1 is "STAT" and 2 is "Routine"; GetDTOFromDataSet derives priorityName the same
        /// way, mapping 1 to STAT and any other value to Routine.
        /// </summary>
        public static List<DTO_WlmPriorities> GetPrioritiesList()
        {
            List<DTO_WlmPriorities> prioritiesList = new List<DTO_WlmPriorities>();
            DTO_WlmPriorities item = new DTO_WlmPriorities();
            item.id = 1;
            item.priorityName = "STAT";
            prioritiesList.Add(item);
            item = new DTO_WlmPriorities();
            item.id = 2;
            item.priorityName = "Routine";
            prioritiesList.Add(item);
            return prioritiesList;
        }
        /// <summary>
        /// Request type ids 1 and 2 are handed to callers as they are and are not checked against
        /// the database here.
        /// </summary>
        public static List<DTO_WlmRequestType> GetRequestTypeList()
        {
            List<DTO_WlmRequestType> reqtypeList = new List<DTO_WlmRequestType>();
            DTO_WlmRequestType item = new DTO_WlmRequestType();
            item.id = 1;
            item.requestType = "MOU";
            reqtypeList.Add(item);
            item = new DTO_WlmRequestType();
            item.id = 2;
            item.requestType = "AdHoc";
            reqtypeList.Add(item);
            return reqtypeList;
        }
        /// <summary>
        /// The modality list starts at id 0 "Unknown", so 0 is a real entry here and not a "none"
        /// marker.
        /// </summary>
        public static List<DTO_WlmModality> GetWlmModalityList()
        {
            List<DTO_WlmModality> modalityList = new List<DTO_WlmModality>();
            DTO_WlmModality item = new DTO_WlmModality();
            item.id = 0;
            item.modality = "Unknown";
            modalityList.Add(item);
            item = new DTO_WlmModality();
            item.id = 1;
            item.modality = "DX";
            modalityList.Add(item);
            item = new DTO_WlmModality();
            item.id = 2;
            item.modality = "CT";
            modalityList.Add(item);
            item = new DTO_WlmModality();
            item.id = 3;
            item.modality = "MR";
            modalityList.Add(item);
            item = new DTO_WlmModality();
            item.id = 4;
            item.modality = "US";
            modalityList.Add(item);
            return modalityList;
        }

        /// <summary>
        /// A negative statusCode or a null siteIds list drops the status and site filters, leaving
        /// only non-deleted rows in no set order, except that status 3 still keeps its date window.
        /// </summary>
        public static List<DTO_WorkloadRequest> GetWlmList(List<int> siteIds, int statusCode)
        {
            string ordering = "desc";
            string sql = "SELECT wl.* FROM vw_wlmList wl where ";
            // DATEDIFF in days counts date boundaries crossed, so an Approved request stays listed
            // while fewer than three boundaries have passed since its ending date, and requests
            // ending in the future give a negative difference and also stay.
            if (statusCode == 3)
            {
                sql += " DATEDIFF(day, wl.endingDateTime, GETDATE()) < 3 AND ";
            }
            // Submitted requests are listed oldest start first; every other filtered status is
            // listed newest start first.
            if (statusCode == 1)
            {
                ordering = "asc";
            }
            if (statusCode >= 0 && siteIds != null)
            {
                // Example with statusCode 3 and siteIds [4, 7]: the text becomes the date window,
                // then "wl.requestStatus= 3 AND wl.siteId IN (4,7) AND wl.isDeleted=0 order by
                // startingDateTime desc".
                sql += "wl.requestStatus= " + statusCode.ToString() + " AND wl.siteId IN ({0}) AND wl.isDeleted=0 order by startingDateTime " + ordering;
            }
            else
            {
                sql += "wl.isDeleted=0";
            }
            List<int> sIds = new List<int>();
            if (siteIds != null)
            {
                foreach (int sId in siteIds) { sIds.Add(sId); }
            }
            // An empty but non-null siteIds list fills the placeholder with NULL, and "IN (NULL)"
            // matches no row, so the result is empty; when the else branch ran there is no {0} and
            // the argument is ignored.
            sql = string.Format(sql, sIds.Count > 0 ? string.Join(",", sIds) : "NULL");
            DataSet requestListDS = Query(sql, null, 0);
            // Only the first result set of the returned DataSet is read.
            DataTable dataTable = requestListDS.Tables[0];
            List<DTO_WorkloadRequest> wlmlist = dataTable.AsEnumerable().Select(row => GetDTOFromDataSet(row)).ToList();
            return wlmlist;

        }
        public static DTO_WorkloadRequest GetWlmList(int requestId)
        {
            DTO_WorkloadRequest requestObj = new DTO_WorkloadRequest();
            return requestObj;

        }

        /// <summary>
        /// Returns null when no row has the id; if the view gave several rows, the loop would leave
        /// the last one.
        /// </summary>
        public static DTO_WorkloadRequest GetWlmRecord(int requestId)
        {
            string sql = "SELECT wl.* FROM vw_wlmList wl where wl.id=@requestId";
            var param = new Dictionary<string, object>() { { "requestId", requestId } };
            DTO_WorkloadRequest wlm = new DTO_WorkloadRequest();
            wlm = null;

            List<DTO_WorkloadRequest> wrList = Query<DTO_WorkloadRequest>(sql, param);
            foreach (DTO_WorkloadRequest w in wrList)
            {
                wlm = w;
            }
            return wlm;

        }


        /// <summary>
        /// Inserts a request and returns the id produced by the trailing scope_identity() select,
        /// as handed back by ExecuteAndReturnIdentity.
        /// </summary>
        public static int CreateWorkloadRequest(DTO_WorkloadRequest item)
        {
            // isDeleted is written as a literal 0, so a new row is never created deleted whatever
            // the item says; @PF to @MG feed the *_Count columns, and @ts_modelprocessed is always
            // DBNull from addParams.
            var sql = "INSERT INTO wlm_List\r\n           "
                + "([actualRequesterId]\r\n           "
                + ",[siteId]\r\n           "
                + ",[priority]\r\n           "
                + ",[requestType]\r\n           "
                + ",[examType]\r\n           "
                + ",[requestStatus]\r\n           "
                + ",[startingDateTime]\r\n           "
                + ",[endingDateTime]\r\n           "
                + ",[ts_creationDateTime]\r\n           "
                + ",[ts_modificationDateTime]\r\n           "
                + ",[modifiedByUserId]\r\n           "
                + ",[isDeleted]\r\n           "
                + ",[approverUserId]\r\n           "
                + ",[requestSummary]\r\n           "
                + ",[comment]\r\n           "
                + ",[effectiveRequesterId]\r\n           "
                + ",[callbackNumber]\r\n           "
                + ",[reqMon]\r\n           "
                + ",[reqTue]\r\n           "
                + ",[reqWed]\r\n           "
                + ",[reqThu]\r\n           "
                + ",[reqFri]\r\n           "
                + ",[reqSat]\r\n           "
                + ",[reqSun]\r\n"
                + "\r\n            ,[PF_Count]\r\n            ,[CT_Count]\r\n            ,[MR_Count]\r\n            ,[US_Count]\r\n            ,[OT_Count]\r\n            ,[MG_Count]\r\n"
                + "\r\n            ,[ts_modelprocessed]\r\n        )\r\n     VALUES\r\n           (@actualRequesterId, @siteId, "
                + "@priority,@requestType, @examType, @requestStatus, @startingDateTime, \r\n            @endingDateTime, @ts_creationDateTime, @ts_modificationDateTime, @modifiedByUserId, 0, \r\n            "
                + "@approverUserId, @requestSummary, @comment, @effectiveRequesterId, @callbackNumber,\r\n"
                + "            @reqMon, @reqTue, @reqWed, @reqThu, @reqFri, @reqSat, @reqSun,\r\n"
                + "            @PF, @CT, @MR, @US, @OT, @MG, @ts_modelprocessed) ;SELECT CAST(scope_identity() AS INT)";

            Dictionary<string, dynamic> param = addParams(item);
            int retVal = ExecuteAndReturnIdentity(sql, param);
            return retVal;
        }
        /// <summary>
        /// An id of zero or less means the request has no row yet: it is inserted and the new
        /// identity is stored on the item so the caller sees it.
        /// </summary>
        public static void UpdateWlmRecord(DTO_WorkloadRequest item)
        {
            if (!(item.id > 0))
            {
                item.id =    CreateWorkloadRequest(item);
            }
            else
            {
                // When Helper.IsNullOrEmpty reports the comment as empty, the [comment] assignment
                // is left out so the stored comment keeps its value; the fragment starts with its
                // own comma, so the SET list is valid either way.
                string comment = Helper.IsNullOrEmpty(item.comment) ? "" : ",[comment] = @comment";
                // Every other column is overwritten from the item, ts_creationDateTime included,
                // and ts_modelprocessed is set back to NULL on each update.
                var sql = " UPDATE wlm_List\r\n " +
                                  "                 SET \r\n" +
                                  "                     [actualRequesterId] = @actualRequesterId\r\n" +
                                  "                    ,[siteId] = @siteId\r\n" +
                                  "                    ,[priority] = @priority\r\n" +
                                  "                    ,[requestType] = @requestType\r\n" +
                                  "                    ,[examType] = @examType\r\n" +
                                  "                    ,[requestStatus] = @requestStatus\r\n" +
                                  "                    ,[startingDateTime] =@startingDateTime\r\n" +
                                  "                    ,[endingDateTime] =  @endingDateTime\r\n" +
                                  "                    ,[ts_creationDateTime] = @ts_creationDateTime\r\n" +
                                  "                    ,[ts_modificationDateTime] = @ts_modificationDateTime\r\n" +
                                  "                    ,[modifiedByUserId] = @modifiedByUserId\r\n" +
                                  "                    ,[isDeleted] = @isDeleted\r\n" +
                                  "                    ,[approverUserId] = @approverUserId\r\n" +
                                  "                    ,[requestSummary] =  @requestSummary\r\n" +
                                  "                   " + comment + ",[effectiveRequesterId] = @effectiveRequesterId\r\n" +
                                  "                    ,[callbackNumber] =@callbackNumber\r\n" +
                                  "                   ,[reqMon] =  @reqMon\r\n" +
                                  "                    ,[reqTue] =  @reqTue\r\n" +
                                  "                    ,[reqWed] =  @reqWed\r\n" +
                                  "                    ,[reqThu] =  @reqThu\r\n" +
                                  "                    ,[reqFri] =  @reqFri\r\n" +
                                  "                    ,[reqSat] =  @reqSat\r\n" +
                                  "                    ,[reqSun] =  @reqSun\r\n" +
                                  "                    ,[PF_Count] = @PF\r\n" +
                                  "                    ,[CT_Count] = @CT\r\n" +
                                  "                    ,[MR_Count] = @MR\r\n" +
                                  "                    ,[US_Count] = @US\r\n" +
                                  "                    ,[OT_Count] = @OT\r\n" +
                                  "                    ,[MG_Count] = @MG\r\n" +
                                  "                      , [ts_modelprocessed] = @ts_modelprocessed\r\n" +
                                  "               WHERE [id]=@itemId ";

                Dictionary<string, dynamic> param = addParams(item);
                // addParams has no key for the row id, so the WHERE parameter is added separately;
                // the same dictionary would otherwise serve both statements.
                param["itemId"] = item.id;

                Execute(sql, param, 0);
              
                
            }
        }
        /// <summary>
        /// Builds the shared parameter set for insert and update; null requestSummary, comment and
        /// callbackNumber become empty strings, so those columns receive "" rather than NULL.
        /// </summary>
        public static Dictionary<string, dynamic> addParams(DTO_WorkloadRequest item)
        {
            Dictionary<string, dynamic> param = new Dictionary<string, dynamic>()
                { { "actualRequesterId", item.actualRequesterId },
                    { "siteId", item.siteId },
                    { "priority", item.priority },
                    { "requestType", item.requestType },
                    { "examType", item.examTypeCode },
                    { "requestStatus", item.requestStatus },
                    { "startingDateTime", item.startingDateTime },
                    { "endingDateTime", item.endingDateTime },
                    { "ts_creationDateTime", item.ts_creationDateTime },
                    { "ts_modificationDateTime", item.ts_modificationDateTime },
                    { "modifiedByUserId", item.modifiedByUserId },
                    { "isDeleted", item.isDeleted },
                    { "approverUserId", item.approverUserId },
                    { "requestSummary", (item.requestSummary == null ? "" : item.requestSummary) },
                    { "comment", (item.comment == null ? "" : item.comment) },
                    { "effectiveRequesterId", item.effectiveRequesterId },
                    { "callbackNumber", item.callbackNumber == null ? "" : item.callbackNumber },
                    { "reqMon", item.reqMon },
                    { "reqTue", item.reqTue },
                    { "reqWed", item.reqWed },
                    { "reqThu", item.reqThu },
                    { "reqFri", item.reqFri },
                    { "reqSat", item.reqSat },
                    { "reqSun", item.reqSun },
                    { "PF", item.PF_Count },
                    { "CT", item.CT_Count },
                    { "MR", item.MR_Count },
                    { "US", item.US_Count },
                    { "OT", item.OT_Count },
                    { "MG", item.MG_Count },
                    { "ts_modelprocessed", DBNull.Value }
                };
            
            return param;

        }

        /// <summary>
        /// Hands the capacity model run to a thread-pool task and returns at once; the caller
        /// neither waits for it nor sees its exceptions.
        /// </summary>
        public static async void UpdateCapacityModel(int worklistidupdated)
        {
            Task.Run(() =>
            {
                UpdateCapacityModelsAsync(worklistidupdated);
            });
        }

        /// <summary>
        /// Runs the capacity modeler stored procedure for one worklist id, but only if the named
        /// mutex can be taken immediately; otherwise it returns having done nothing.
        /// </summary>
        private static void UpdateCapacityModelsAsync(int worklistidupdated)  
        {
            Mutex m = new Mutex(false, "WaitCapacityModel");
            try
            {
                Thread.Sleep(100);
                // WaitOne(0) tests the mutex without blocking, so a second request arriving while
                // another run holds it is skipped rather than queued.
                if (m != null && m.WaitOne(0))  // released in Exception if exist
                {
                    // The stored procedure name comes from the "CapacityModeler" application
                    // setting; when that value is empty no procedure is run.
                    string workername = AppSettingDAL.AppSettingValue("CapacityModeler", "", false);
                    if (!string.IsNullOrEmpty(workername))
                    {
                        string proc = workername;
                        // flagForce is passed as false, together with the id of the worklist that
                        // changed.
                        var param = new Dictionary<string, dynamic>() { { "flagForce", false }, { "worklistid", worklistidupdated} };
                        RunStoredProcedure(proc, param);
                        if (m != null)
                        {
                            try
                            {
                                // A mutex can only be released by the thread that acquired it;
                                // this whole method runs on the one task thread, so the release
                                // happens on the owning thread.
                                m.ReleaseMutex();
                            }
                            catch (Exception ex)
                            {
                                TracerHelper.Info("CapacityModel Mutex error loc1 " + ex.ToString(), "Platform", "UpdateCapacityModelsAsync");
                            }


                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (m != null)
                {
                    try
                    {
                        // If the failure came before the mutex was acquired, ReleaseMutex throws
                        // because this thread does not own it; the inner catch logs that and lets
                        // the original error still be reported.
                        m.ReleaseMutex();
                    }
                    catch (Exception ex2)
                    {
                        TracerHelper.Error("CapacityModel Mutex error loc2 " + ex2.ToString(), "Platform", "UpdateCapacityModelsAsync");
                    }
                }
                TracerHelper.Error("Exception in Capacity Modeler SP " + ex.ToString(), "Platform", "UpdateCapacityModelsAsync");
                // After logging, the original exception is also passed to the application error
                // handler, and nothing is rethrown to the task.
                ValtaTo.Utilities.ErrorHandler.AppHandleError(ex, "Capacity Modeler SP", "");
            }
        }

        #region Comments

        /// <summary>
        /// Adds a non-deleted comment stamped with the server's local time from DateTime.Now.
        /// </summary>
        public static void AddComment(int requestId, int userId, string comment )
        {
            var sql = "INSERT INTO wlm_Comments ([requestId]\r\n           "
                     + ",[ts_creationDateTime]\r\n           "
                     + ",[postedById]\r\n           "
                     + ",[isDeleted]\r\n           "
                     + ",[Comment])\r\n     VALUES\r\n           "
                     + "(@requestId,@ts_creationDateTime,@userId, 0, @comment)";
            var param = new Dictionary<string, dynamic>() { { "comment", comment }, { "ts_creationDateTime", DateTime.Now }, { "UserId", userId }, { "requestId", requestId } };
            Execute(sql, param, 0);
        }
        /// <summary>
        /// Returns the request's comments from vw_wlmComments, newest first, exactly as Query
        /// returns them.
        /// </summary>
        public static List<DTO_wlmComment> GetWlmComments(int requestId)
        {
            List<DTO_wlmComment> commentsList = null;
            string sql = "SELECT wlc.* FROM vw_wlmComments wlc where requestId=@requestId order by ts_creationDateTime DESC";
            var param = new Dictionary<string, dynamic>() { { "requestId", requestId } };
            commentsList = Query<DTO_wlmComment>(sql, param);
            return commentsList;

        }
        #endregion

        /// <summary>
        /// Maps one vw_wlmList row to a request; Convert.ToInt32, ToDateTime and ToBoolean throw on
        /// DBNull, while Convert.ToString turns DBNull into an empty string, so only the text
        /// columns tolerate NULL.
        /// </summary>
        public static DTO_WorkloadRequest GetDTOFromDataSet(DataRow row)
        {
            // priorityName is derived from the same column as priority: 1 gives "STAT", while 2, 0
            // or any other value gives "Routine".
            DTO_WorkloadRequest item = new DTO_WorkloadRequest()
            {
                id = Convert.ToInt32(row["id"]), //This is also known as "RequestId"
                actualRequesterId = Convert.ToInt32(row["actualRequesterId"]),
                siteId = Convert.ToInt32(row["siteId"]),
                priority = Convert.ToInt32(row["priority"]),
                priorityName = Convert.ToInt32(row["priority"]) == 1 ? "STAT" : "Routine",
                requestType = Convert.ToInt32(row["requestType"]),
                examTypeCode = Convert.ToInt32(row["examTypeCode"]),
                approverUserId = Convert.ToInt32(row["approverUserId"]),
                effectiveRequesterId = Convert.ToInt32(row["effectiveRequesterId"]),
                requestStatus = Convert.ToInt32(row["requestStatus"]),
                ts_creationDateTime = Convert.ToDateTime(row["ts_creationDateTime"]),
                ts_modificationDateTime = Convert.ToDateTime(row["ts_modificationDateTime"]),
                startingDateTime = Convert.ToDateTime(row["startingDateTime"]),
                endingDateTime = Convert.ToDateTime(row["endingDateTime"]),
                isDeleted = Convert.ToBoolean(row["isDeleted"]),
                modifiedByUserId = Convert.ToInt32(row["modifiedByUserId"]),
                siteName = Convert.ToString(row["siteName"]),
                actualReqesterFirstName = Convert.ToString(row["actualReqesterFirstName"]),
                effectiveReqesterFirstName = Convert.ToString(row["effectiveReqesterFirstName"]),
                ModifierFirstName = Convert.ToString(row["ModifierFirstName"]),
                ModifierLastName = Convert.ToString(row["ModifierLastName"]),
                ApproverFirstName = Convert.ToString(row["ApproverFirstName"]),
                effectiveRequesterLastName = Convert.ToString(row["effectiveRequesterLastName"]),
                ApproverLastName = Convert.ToString(row["ApproverLastName"]),
                actualRequesterLastName = Convert.ToString(row["actualRequesterLastName"]),
                requestSummary = Convert.ToString(row["requestSummary"]),
                comment = Convert.ToString(row["comment"]),
                callbackNumber = Convert.ToString(row["callbackNumber"]),
                reqMon = Convert.ToBoolean(row["reqMon"]),
                reqTue = Convert.ToBoolean(row["reqTue"]),
                reqWed = Convert.ToBoolean(row["reqWed"]),
                reqThu = Convert.ToBoolean(row["reqThu"]),
                reqFri = Convert.ToBoolean(row["reqFri"]),
                reqSat = Convert.ToBoolean(row["reqSat"]),
                reqSun = Convert.ToBoolean(row["reqSun"]),
                TZCode = Convert.ToString(row["TZCode"]),
                PF_Count = Helper.ConvertToInt32(row["PF_Count"]),
                CT_Count = Helper.ConvertToInt32(row["CT_Count"]),
                MR_Count = Helper.ConvertToInt32(row["MR_Count"]),
                US_Count = Helper.ConvertToInt32(row["US_Count"]),
                OT_Count = Helper.ConvertToInt32(row["OT_Count"]),
                MG_Count = Helper.ConvertToInt32(row["MG_Count"]),

            };
            return item;
        }
    }

}
