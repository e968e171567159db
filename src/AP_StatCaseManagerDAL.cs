/*
 * Provides data access for stat cases kept in tmp_Worklist. It creates and updates cases, reads
 * one case or a filtered list, changes a case's state, and pulls pending rows from an inbound view
 * and marks them processed. Each create, and each update that touches exactly one row, also writes
 * a case note and a linked workflow-state row, then by default places the case in a static
 * concurrent queue. When the node configuration flags the node as a patient locator node,
 * Initialize starts one background thread. That thread drains the queue into the configured
 * outbound table and stamps each case with per-site flags. The queue and the thread are static, so
 * every caller in the process shares them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using System.Collections.Concurrent;
using System.Threading;

namespace ValtaTo.DataLayer
{
    public class AP_StatCaseManagerDAL : BaseDAL
    {

        /// <summary>
        /// Source for GetCasesTobeProcessed. GetCaseFromDataSet_TOBEPROCESSED reads columns such as
        /// qitemid, dt_ts_action, actiontxt, newsitecode3 and the actiontaker fields from this
        /// view's rows by name.
        /// </summary>
        static private string GetCasesTobeProcessedsql = "   select * from HL_VA_DATA.dbo.vw_StatPortal_InBoundQueue ";

        /// <summary>
        /// The table name comes from the OutboundQueueName setting and is read once, when this
        /// static field is initialized. A changed setting is therefore not seen until the process
        /// restarts. The parameter list is the SetValues keys plus Nexgen_stat and Nexgen_routine,
        /// which the processing loop adds.
        /// </summary>
        static private string ProcessOutboundQueuesql = "INSERT INTO  " + AppSettingDAL.AppSettingValue("OutboundQueueName", "", false) + "  (accessionnumber, studyinfo, imagecount, priorscount, doctorsname, doctorsphone, doctorspager, technotes, priority, superstat, submitteddatetime, lastupdateddatetime, recordageminutes, submittedbyuserid, claimedbyuserid, state, submittingsitecode, fk_location,PatientLocation ,RadTechPhone,nexgen_stat,nexgen_routine) VALUES (@accessionnumber, @studyinfo, @imagecount, @priorscount, @doctorsname, @doctorsphone, @doctorspager, @technotes, @priority, @superstat, @submitteddatetime, @lastupdateddatetime, @recordageminutes, @submittedbyuserid, @claimedbyuserid, @state, @submittingsitecode, @fk_location,@patientlocation,@RadTechPhone,@Nexgen_stat,@Nexgen_routine); SELECT CAST(scope_identity() AS INT)";



        /// <summary>
        /// Keyed only by accessionnumber, and it sets hl7sent back to 0 on every update.
        /// UpdateStatCase counts the call as a success only when exactly one row is affected.
        /// </summary>
        private const string UpdateStatCasesql = "UPDATE tmp_Worklist SET  studyinfo = @studyinfo, imagecount = @imagecount, priorscount = @priorscount, doctorsname = @doctorsname  , doctorsphone = @doctorsphone, doctorspager = @doctorspager, technotes = @technotes, priority = @priority, superstat = @superstat  , lastupdateddatetime = @lastupdateddatetime, recordageminutes = @recordageminutes, claimedbyuserid = @claimedbyuserid, state = @state  , hl7sent = 0, fk_location = @fk_location , PatientLocation =@patientlocation,RadTechPhone=@RadTechPhone , submitteddatetime = @submitteddatetime  WHERE accessionnumber = @accessionnumber "; 

        /// <summary>
        /// Single-case read used by GetStatCase. anumber_external is the stored accession number
        /// when the site's WhenCerner date is already past. Otherwise it is VistaSitePrefix, a
        /// dash, and the number from its fifth character on, all upper-cased; for example prefix
        /// "abc" and number "wxyz123" give "ABC-123". The inner join means a case whose site code
        /// has no dim_SiteCode row returns nothing. The left joins turn missing users into
        /// 'Unknown'.
        /// </summary>
        private const string getworklist_preppedsql = @" 
                select
                        UPPER(case 
                                when dsc.WhenCerner < getdate() then wkl.accessionnumber
                                else dsc.VistaSitePrefix + '-' + Substring(wkl.accessionnumber, 5, LEN(wkl.accessionnumber))
                         end
                        ) as anumber_external,

                    wkl.accessionnumber,wkl.studyinfo,wkl.imagecount,wkl.priorscount,wkl.doctorsname,wkl.doctorsphone,
                wkl.doctorspager,wkl.technotes,wkl.priority,wkl.superstat,wkl.submitteddatetime,wkl.lastupdateddatetime as lastupdateddatetime,
                wkl.submittedbyuserid,wkl.claimedbyuserid,wkl.state,wkl.fk_location,wkl.PatientLocation, wkl.RadTechphone,
                wkl.submittingsitecode,
                    (case 	when usub.FirstName is not null then usub.FirstName + ' ' + usub.LastName   else 'Unknown' end) as SubmittedByUserName  ,
                    (case 	when usub.EmailAddress is not null then usub.EmailAddress else 'Unknown Email' end) as SubmittedByEmail ,
                    (case 	when uclaim.FirstName is not null then uclaim.FirstName + ' ' + uclaim.LastName else 'Unknown' end) as ClaimedByUserName
                    , dsc.WhenCerner, dsc.FriendlyName as submittingsitefriendlyname
                from tmp_Worklist wkl
                inner join dim_SiteCode dsc on dsc.Code = wkl.submittingsitecode
                left join Users usub on usub.Id = wkl.submittedbyuserid
                left join Users uclaim on uclaim.Id = wkl.claimedbyuserid 
                where wkl.accessionnumber=@accessionnumber  "; 

        /// <summary>
        /// Base of the list query. It ends in where (1=1), so GetStatCaseList can append " AND ..."
        /// clauses without checking whether a clause came first. The NOLOCK hint reads without
        /// shared locks. The aliases here are SubmittedBy and ClaimedBy, not the ...UserName
        /// aliases of the single-case query, and the site key is exposed as submittingsite_key.
        /// </summary>
        private const string GetStatCaseListsql = @"
                                    select 
                                    UPPER(case 
                                            when dsc.WhenCerner < getdate() then  wkl.accessionnumber
                                            else dsc.VistaSitePrefix + '-' + Substring(wkl.accessionnumber, 5, LEN(wkl.accessionnumber))
                                        end
                                    ) as anumber_external
                                    , wkl.*, 
                                 
                                 (case 	when usub.FirstName is not null then usub.FirstName + ' ' + usub.LastName	else 'Unknown' end) as SubmittedBy ,
                                 (case when usub.EmailAddress is not null then usub.EmailAddress else 'unknown' end) as SubmittedByEmail,
                                (case 	when uclaim.FirstName is not null then uclaim.FirstName + ' ' + uclaim.LastName	else 'Unknown' end) as ClaimedBy ,
                                
                                dsc.WhenCerner, dsc.FriendlyName as submittingsitefriendlyname,
                                dsc._Key as submittingsite_key
                            from tmp_Worklist wkl WITH (NOLOCK)
                            inner join dim_SiteCode dsc on dsc.Code = wkl.submittingsitecode
                            left join Users usub on usub.Id = wkl.submittedbyuserid
                            left join Users uclaim on uclaim.Id = wkl.claimedbyuserid 
                            
                            where (1=1)";
        /// <summary>
        /// Returns the new identity through scope_identity cast to int. CreateStatCase treats a
        /// result of 0 as a failed insert.
        /// </summary>
        private const string CreateStatCasesql = "INSERT INTO tmp_Worklist (accessionnumber, studyinfo, imagecount, priorscount, doctorsname, doctorsphone, doctorspager, technotes, priority, superstat, submitteddatetime, lastupdateddatetime, recordageminutes, submittedbyuserid, claimedbyuserid, state, submittingsitecode, fk_location,PatientLocation ,RadTechPhone) VALUES (@accessionnumber, @studyinfo, @imagecount, @priorscount, @doctorsname, @doctorsphone, @doctorspager, @technotes, @priority, @superstat, @submitteddatetime, @lastupdateddatetime, @recordageminutes, @submittedbyuserid, @claimedbyuserid, @state, @submittingsitecode, @fk_location,@patientlocation,@RadTechPhone); SELECT CAST(scope_identity() AS INT)";


        /// <summary>
        /// fnGetDateKey and fnGetTimeKey turn the passed DateTime values into date and time keys
        /// inside the database. The returned identity becomes fk_casenote in the workflow-state
        /// row.
        /// </summary>
        private const string cninsert = "INSERT INTO CaseNotes  (ReviewDateKey, ReviewTimeKey, ReviewDateTime, ReviewedBy, Comment, CreatedOn, LastUpdatedOn, ProcedureKey, UserId, NoteType, anumber) "
                + " VALUES  ([dbo].fnGetDateKey(@rdkey), [dbo].fnGetTimeKey(@rtkey), @rdt, @reviewedby, @note, @cr, @up, @prokey, @userid, @notetype, @anumber) SELECT CAST(scope_identity() AS INT)";

        private const string twstatesql = "INSERT INTO tmp_wkflow_state  (accessionnumber, workflowstate, ts_state, fk_user, fk_provider, fk_casenote) "
                + " VALUES  (@anumber, @es, @now, @fk_user, @providerkey, @cnkey) SELECT CAST(scope_identity() AS INT)";


        /// <summary>
        /// UpdateStatCaseState may append one more condition, so this text must end with the where
        /// clause.
        /// </summary>
        private const string UpdateStatCaseStatesql = "UPDATE tmp_Worklist SET state=@targetstate, hl7sent = 0 " 
                + " , claimedbyuserid = @claimedbyuserid " 
                + " where accessionnumber=@accessionnumber ";

        /// <summary>
        /// Shared between request threads, which enqueue through RunSyncupProcedures, and the
        /// single outbound thread, which consumes. Items are the same DTO objects that
        /// CreateStatCase and UpdateStatCase return to their callers. The consumer later sets
        /// Nexgen_stat and Nexgen_routine on those same objects.
        /// </summary>
        static ConcurrentQueue<DTO_AP_StatCase> outqueue = new ConcurrentQueue<DTO_AP_StatCase>();

        /// <summary>
        /// Zero or a negative value means the default 60000 ms pause. The loop re-reads
        /// OutboundQueueThreadSleep after each pause, so a new value applies from the following
        /// cycle.
        /// </summary>
        static private int threadsleep_msec = 0;
        static System.Threading.Thread out_queuethread = null;
        /// <summary>
        /// Returns true on every path. The outbound thread starts only when the node's
        /// IsPatientLocatorNode setting converts to true.
        /// </summary>
        public static bool Initialize(string moreinfo)
        {
            // is this  node a patient locator node?  is so, start the processing thread.
            bool outthreadenable = Helper.ConvertToBool(
                    Helper.GetNodeConfigurationAppSetting(Helper.AppSetting.IsPatientLocatorNode)
                );

            if (outthreadenable)
            {
                // The thread is created only while the field is still null, so a later call after
                // the thread exists does not start another one.
                if (out_queuethread == null)
                {
                    out_queuethread = new System.Threading.Thread(ProcessOutboundQueue);
                    out_queuethread.Start();
                }

            }
            return true;
        }


        /// <summary>
        /// Static stopwatch reused by every GetCasesTobeProcessed call. It times the view query and
        /// then the processed-mark update.
        /// </summary>
        static Stopwatch GetCasesTobeProcessed_sw = new Stopwatch();


        /// <summary>
        /// Body of the outbound thread, which never returns. After a start-up delay it reads the
        /// location settings and loads the two site lists once. Site flag changes are therefore not
        /// seen until restart. Each cycle sleeps, re-reads the sleep setting and the node flag, and
        /// then drains the queue case by case. Exceptions are caught at two levels, so the thread
        /// keeps looping.
        /// </summary>
        private static void ProcessOutboundQueue()
        {
            // thiscasetotransmit holds the peeked head item. notused receives the item actually
            // removed, so the two can be compared.
            DTO_AP_StatCase thiscasetotransmit, notused;
            TracerHelper.Info("started ProcessOutboundQueue thread, this should appear only once", "Platform", "ProcessOutboundQueue");
            Thread.Sleep(30550); // wait 30 seconds for things to settle
            Stopwatch sw = new Stopwatch();
            sw.Start();
            string locfieldname = AppSettingDAL.AppSettingValue("LocationFieldName", "Locations", false);
            string loctablename = AppSettingDAL.AppSettingValue("LocationTableName", "dim_SiteCode", false);
            string locPKname = AppSettingDAL.AppSettingValue("LocationPKName", "_key", false);
            // An empty primary-key setting falls back to "Id".
            if (string.IsNullOrEmpty(locPKname))
                locPKname = "Id";// legacy.id is now _key;
            // Both lists are matched on KeyValue against each case's submittingsite_key for every
            // case the thread sends.
            List<DTO_Dimension> stasite_stat = DimensionDAL.GetDimension(locfieldname, loctablename, "nexgen_stat");
            List<DTO_Dimension> stasite_routine = DimensionDAL.GetDimension(locfieldname, loctablename, "nexgen_routine");
            bool proceedprocessing = false;

            bool queuethreadenable = Helper.ConvertToBool(
                    AppSettingDAL.AppSettingValue("OutboundQueueThread_ENABLE", "OutboundQueueThread_ENABLE", false)
                );

            while (true)
            {
                // we are going to check every 60 seconds
                try
                {
                    // Sleeps before doing any work. For example, a setting of 15000 gives
                    // 15-second cycles from the next cycle on, and 0 gives 60 seconds.
                    Thread.Sleep(threadsleep_msec <= 0 ? 60000 : threadsleep_msec);
                    threadsleep_msec = Helper.ConvertToInt32(
                         AppSettingDAL.AppSettingValue("OutboundQueueThreadSleep", "0", false)
                      );
                    // Checked every cycle. When the node is no longer a patient locator, the cycle
                    // skips the queue entirely, and queued cases stay where they are until the
                    // flag returns.
                    proceedprocessing = Helper.ConvertToBool(
                             Helper.GetNodeConfigurationAppSetting(Helper.AppSetting.IsPatientLocatorNode)
                          );
                    if (!proceedprocessing)
                    {
                        continue;
                    }

                    // An exception inside this block ends draining for the current cycle. Because
                    // the head case is only peeked until its insert finishes, a case whose insert
                    // throws stays at the head and is tried again next cycle.
                    try
                    {

                        int newaccesskey = -1;
                        // Peek instead of dequeue, so a case leaves the queue only after it has
                        // been handled. There is only one consumer thread, so the peeked item is
                        // normally the one dequeued below.
                        while (outqueue.TryPeek(out thiscasetotransmit))
                        {

                            sw.Restart();

                            // Re-read for every case, so switching OutboundQueueThread_ENABLE off
                            // takes effect at the next queued case. While it is off, cases are
                            // still dequeued below without any insert, so they leave the queue
                            // unsent.
                            queuethreadenable = Helper.ConvertToBool(
                                   AppSettingDAL.AppSettingValue("OutboundQueueThread_ENABLE", "false", false)
                                );
                            if (queuethreadenable)
                            {
                                // A flag is true only when the site is found and its flag equals
                                // true. A missing site or a null flag gives false.
                                var site_stat = stasite_stat.Where(x => x.KeyValue == thiscasetotransmit.submittingsite_key).FirstOrDefault();
                                thiscasetotransmit.Nexgen_stat = (site_stat != null && site_stat.Nexgen_stat == true) ? true : false;
                                var site_routine = stasite_routine.Where(x => x.KeyValue == thiscasetotransmit.submittingsite_key).FirstOrDefault();
                                thiscasetotransmit.Nexgen_routine = (site_routine != null && site_routine.Nexgen_routine == true) ? true : false;

                                // SetValues also truncates studyinfo and technotes on the queued
                                // object itself.
                                Dictionary<string, object> sqlParams = new Dictionary<string, object>();
                                SetValues(sqlParams, thiscasetotransmit);
                                sqlParams["Nexgen_stat"] = thiscasetotransmit.Nexgen_stat;
                                sqlParams["Nexgen_routine"] = thiscasetotransmit.Nexgen_routine;
                                TracerHelper.Info("DEBUG- in the outqueueprocessing thread case number: " + thiscasetotransmit.accessionnumber, "Platform", "ProcessOutboundQueue");

                                newaccesskey = ExecuteAndReturnIdentity(ProcessOutboundQueuesql, sqlParams);
                            }

                            // Runs whether or not the insert ran. A dequeued case with a different
                            // accession number is reported through ErrorHandler, and the loop
                            // continues rather than throwing.
                            outqueue.TryDequeue(out notused);
                            if (notused.accessionnumber != thiscasetotransmit.accessionnumber)  // something has gone wrong, but don't crash
                            {
                                Exception ex = new Exception("OUTBOUND QUEUE ERROR " + thiscasetotransmit.accessionnumber);
                                ErrorHandler.AppHandleError(ex, thiscasetotransmit.accessionnumber, "");
                            }
                            sw.Stop();
                            TracerHelper.DBPerf(string.Format("Method Outbound QueueProcessor | Location 1 | {0} | {1}", sw.Elapsed.ToString(), thiscasetotransmit.accessionnumber), "Platform", "ProcessOutboundQueue");
                        }
                    }
                    catch (Exception ex)
                    {
                        // Reports the failure and ends this drain pass. The outer loop continues
                        // with the next sleep.
                        ErrorHandler.AppHandleError(ex, "OutboundQueueProcessor - a case did not get submitted to outbound queue", "");
                    }
                }
                catch (Exception ex)
                {
                    // Catches failures outside the drain, such as settings reads, so the thread
                    // survives and sleeps again.
                    ErrorHandler.AppHandleError(ex, "OutboundQueueProcessor outerloop", "");
                }
            }
        }

        /// <summary>
        /// Inserts the case and, when the insert yields a non-zero identity, writes the case note
        /// and workflow row, then queues the case unless addtooutqueue is false. The returned
        /// object is the argument itself, including any truncation SetValues applied. An identity
        /// of 0 returns null, and no note is written and nothing is queued.
        /// </summary>
        public static DTO_AP_StatCase CreateStatCase(DTO_AP_StatCase newcase, DTO_User userContext, bool addtooutqueue = true)
        {
            int newaccesskey;

            Dictionary<string, object> sqlParams = new Dictionary<string, object>();
            SetValues(sqlParams, newcase);
            Stopwatch sw = new Stopwatch();
            sw.Start();
            newaccesskey = ExecuteAndReturnIdentity(CreateStatCasesql, sqlParams);
            sw.Stop();
            TracerHelper.Info("DEBUG- (increate statcase case number: " + newcase.accessionnumber, "Platform", "CreateStatCase");
            if (newaccesskey == 0) return null;
            else
            {
                UpdateMainTables(ref newcase, userContext);
                RunSyncupProcedures(ref newcase, addtooutqueue);
                return newcase;
            }
        }

        /// <summary>
        /// Always returns 1. Its only effect is queuing the case for the outbound thread; the ref
        /// argument is never reassigned.
        /// </summary>
        protected static int RunSyncupProcedures(ref DTO_AP_StatCase neworupdatecase, bool addtoqueue = true)
        {
            if (addtoqueue)
                outqueue.Enqueue(neworupdatecase);
            return 1;
        }



        /// <summary>
        /// Writes a case note and then a workflow-state row that references it, both derived from
        /// the case's state. The method always returns 1, and the workflow row's identity is
        /// discarded.
        /// </summary>
        protected static int UpdateMainTables(ref DTO_AP_StatCase neworupdatecase, DTO_User userContext)
        {
            Dictionary<string, object> casenoteParams = new Dictionary<string, object>();
            // Each DateTime.Now is read separately, so these values may differ by a few ticks.
            casenoteParams["rdkey"] = DateTime.Now;
            casenoteParams["rtkey"] = DateTime.Now;
            casenoteParams["rdt"] = DateTime.Now;
            // For example, SubmittedBy "A B", ClaimedBy "C D" and state 3 give "Submit: A B
            // Rejected: C D". State 2 uses " Accepted: ", and any other state uses " Claimed: ".
            casenoteParams["reviewedby"] = "Submit: " + neworupdatecase.SubmittedBy
                            + ((neworupdatecase.state == 2) ? " Accepted: " : ((neworupdatecase.state == 3) ? " Rejected: " : " Claimed: ")) +
                            neworupdatecase.ClaimedBy;
            casenoteParams["note"] = neworupdatecase.technotes;
            casenoteParams["cr"] = DateTime.Now;
            casenoteParams["up"] = DateTime.Now;
            // prokey, userid and notetype are constants here; they do not depend on the case.
            casenoteParams["prokey"] = -1;
            casenoteParams["userid"] = -1;
            casenoteParams["notetype"] = 3;
            casenoteParams["anumber"] = neworupdatecase.accessionnumber;

            int newcn = ExecuteAndReturnIdentity(cninsert, casenoteParams);

            Dictionary<string, object> workflowParams = new Dictionary<string, object>();
            workflowParams["anumber"] = neworupdatecase.accessionnumber;
            // State 0 maps to "IC", 2 to "RY" and 3 to "CX". Any other state, including 1, maps to
            // "ON".
            workflowParams["es"] = (neworupdatecase.state == 0) ? "IC" :
                                            ((neworupdatecase.state == 2) ? "RY" : ((neworupdatecase.state == 3) ? "CX" : "ON"));
            workflowParams["now"] = DateTime.Now;
            // State 0 records the submitter and the submitter's provider key. Every other state
            // records the claimer and the claimer's provider key.
            workflowParams["fk_user"] = (neworupdatecase.state == 0) ?
                    neworupdatecase.submittedbyuserid : neworupdatecase.claimedbyuserid;
            workflowParams["providerkey"] = (neworupdatecase.state == 0) ? neworupdatecase.submittedproviderkey :
                                                                neworupdatecase.claimedproviderkey;
            workflowParams["cnkey"] = newcn;

            ExecuteAndReturnIdentity(twstatesql, workflowParams);

            return 1;
        }

        /// <summary>
        /// Fills sqlParams from the case and returns the same dictionary it was given. It also
        /// changes the case itself: studyinfo longer than 100 characters is cut to its first 100
        /// (120 characters become 100), and technotes is cut to 500. Both strings must be non-null,
        /// because their Length is read.
        /// </summary>
        protected static Dictionary<string, object> SetValues(Dictionary<string, object> sqlParams, DTO_AP_StatCase newcase)
        {
            sqlParams["accessionnumber"] = newcase.accessionnumber;
            if (newcase.studyinfo.Length > 100)
                newcase.studyinfo = newcase.studyinfo.Substring(0, 100);
            sqlParams["studyinfo"] = newcase.studyinfo;
            sqlParams["imagecount"] = newcase.imagecount;
            sqlParams["priorscount"] = newcase.priorscount;
            sqlParams["doctorsname"] = newcase.doctorsname;
            sqlParams["doctorsphone"] = newcase.doctorsphone;
            sqlParams["doctorspager"] = newcase.doctorspager;
            sqlParams["RadTechPhone"] = newcase.RadTechphone;
            sqlParams["PatientLocation"] = newcase.PatientLocation;
            if (newcase.technotes.Length > 500)
                newcase.technotes = newcase.technotes.Substring(0, 500);
            sqlParams["technotes"] = newcase.technotes;
            sqlParams["priority"] = newcase.priority;
            sqlParams["superstat"] = newcase.superstat;
            sqlParams["submitteddatetime"] = newcase.submitteddatetime;
            // The DTO field lastupdatedtime feeds the lastupdateddatetime column.
            sqlParams["lastupdateddatetime"] = newcase.lastupdatedtime;
            sqlParams["recordageminutes"] = newcase.recordageminutes;
            sqlParams["submittedbyuserid"] = newcase.submittedbyuserid;
            sqlParams["claimedbyuserid"] = newcase.claimedbyuserid;
            sqlParams["state"] = newcase.state;
            sqlParams["submittingsitecode"] = newcase.submittingsitecode;
            // fk_location is filled from submittingsite_key; GetCaseFromDataSet maps it back the
            // same way.
            sqlParams["fk_location"] = newcase.submittingsite_key;

            return sqlParams;
        }

        /// <summary>
        /// Maps one row of getworklist_preppedsql into a case. It depends on that query's aliases
        /// SubmittedByUserName, ClaimedByUserName, submittingsitefriendlyname and anumber_external.
        /// Each value passes through a Helper conversion.
        /// </summary>
        protected static DTO_AP_StatCase GetCaseFromDataSet(DataRow ds)
        {
            DTO_AP_StatCase getcase = new DTO_AP_StatCase();
            getcase.accessionnumber = Helper.ConvertToString(Helper.GetDataRowFieldValue(ds, "accessionnumber"));
            getcase.studyinfo = Helper.ConvertToString(Helper.GetDataRowFieldValue(ds, "studyinfo"));
            getcase.imagecount = Helper.ConvertToInt32(Helper.GetDataRowFieldValue(ds, "imagecount"));
            getcase.priorscount = Helper.ConvertToInt32(Helper.GetDataRowFieldValue(ds, "priorscount"));
            getcase.doctorsname = Helper.ConvertToString(Helper.GetDataRowFieldValue(ds, "doctorsname"));
            getcase.doctorsphone = Helper.ConvertToString(Helper.GetDataRowFieldValue(ds, "doctorsphone"));
            getcase.RadTechphone = Helper.ConvertToString(Helper.GetDataRowFieldValue(ds, "RadTechphone"));
            getcase.PatientLocation = Helper.ConvertToString(Helper.GetDataRowFieldValue(ds, "PatientLocation"));
            getcase.doctorspager = Helper.ConvertToString(Helper.GetDataRowFieldValue(ds, "doctorspager"));
            getcase.technotes = Helper.ConvertToString(Helper.GetDataRowFieldValue(ds, "technotes"));
            getcase.priority = Helper.ConvertToInt32(Helper.GetDataRowFieldValue(ds, "priority"));
            getcase.superstat = Helper.ConvertToBool(Helper.GetDataRowFieldValue(ds, "superstat"));
            getcase.submitteddatetime = Helper.ConvertToDateTime(Helper.GetDataRowFieldValue(ds, "submitteddatetime"));
            getcase.lastupdatedtime = Helper.ConvertToDateTime(Helper.GetDataRowFieldValue(ds, "lastupdateddatetime"));
            getcase.submittedbyuserid = Helper.ConvertToInt32(Helper.GetDataRowFieldValue(ds, "submittedbyuserid"));
            getcase.claimedbyuserid = Helper.ConvertToInt32(Helper.GetDataRowFieldValue(ds, "claimedbyuserid"));
            getcase.state = Helper.ConvertToInt32(Helper.GetDataRowFieldValue(ds, "state"));
            getcase.submittingsite_key = Helper.ConvertToInt32(Helper.GetDataRowFieldValue(ds, "fk_location"));
            getcase.SubmittedBy = Helper.ConvertToString(Helper.GetDataRowFieldValue(ds, "SubmittedByUserName"));
            getcase.SubmittedByEmail = Helper.ConvertToString(Helper.GetDataRowFieldValue(ds,
                                                                 "SubmittedByEmail"));
            getcase.ClaimedBy = Helper.ConvertToString(Helper.GetDataRowFieldValue(ds, "ClaimedByUserName"));
            getcase.submittingsitefriendlyname = Helper.ConvertToString(Helper.GetDataRowFieldValue(ds, "submittingsitefriendlyname"));
            getcase.WhenCerner= Helper.ConvertToDateTime_AllowNull(Helper.GetDataRowFieldValue(ds, "WhenCerner"));
            // True only when WhenCerner is non-null and earlier than the current local time.
            getcase.IsCerner = (getcase.WhenCerner != null && getcase.WhenCerner < DateTime.Now) ? true : false;
            getcase.anumber_external = Helper.ConvertToString(Helper.GetDataRowFieldValue(ds, "anumber_external"));

            return getcase;
        }


        /// <summary>
        /// Maps one inbound-view row, including the fields GetCasesTobeProcessed needs to mark the
        /// row processed.
        /// </summary>
        protected static DTO_AP_StatCase_TOBEPROCESSEd GetCaseFromDataSet_TOBEPROCESSED(DataRow ds)
        {

            //  this is for data passed through the inbound processor and may be from an external site.
            DTO_AP_StatCase_TOBEPROCESSEd getcase = new DTO_AP_StatCase_TOBEPROCESSEd();
            // Upper-cased here, unlike in GetCaseFromDataSet, which keeps the stored case.
            getcase.accessionnumber = Helper.ConvertToString(Helper.GetDataRowFieldValue(ds, "accessionnumber")).ToUpper();
            getcase.studyinfo = Helper.ConvertToString(Helper.GetDataRowFieldValue(ds, "studyinfo"));
            getcase.imagecount = Helper.ConvertToInt32(Helper.GetDataRowFieldValue(ds, "imagecount"));
            getcase.priorscount = Helper.ConvertToInt32(Helper.GetDataRowFieldValue(ds, "priorscount"));
            getcase.doctorsname = Helper.ConvertToString(Helper.GetDataRowFieldValue(ds, "doctorsname"));
            getcase.doctorsphone = Helper.ConvertToString(Helper.GetDataRowFieldValue(ds, "doctorsphone"));
            getcase.doctorspager = Helper.ConvertToString(Helper.GetDataRowFieldValue(ds, "doctorspager"));
            getcase.technotes = Helper.ConvertToString(Helper.GetDataRowFieldValue(ds, "technotes"));
            getcase.priority = Helper.ConvertToInt32(Helper.GetDataRowFieldValue(ds, "priority"));
            getcase.RadTechphone = Helper.ConvertToString(Helper.GetDataRowFieldValue(ds, "RadTechphone"));
            getcase.PatientLocation = Helper.ConvertToString(Helper.GetDataRowFieldValue(ds, "PatientLocation"));
            getcase.superstat = Helper.ConvertToBool(Helper.GetDataRowFieldValue(ds, "superstat"));
            getcase.submitteddatetime = Helper.ConvertToDateTime(Helper.GetDataRowFieldValue(ds, "submitteddatetime"));
            getcase.IsCerner = false;

            // If any of these reads throws, lastupdatedtime falls back to lastupdateddatetime and
            // the fallback is traced. WhenCerner and IsCerner keep whatever was assigned before
            // the throw; IsCerner stays false when the WhenCerner read fails.
            try
            {
                getcase.WhenCerner = Helper.ConvertToDateTime_AllowNull(Helper.GetDataRowFieldValue(ds, "WhenCerner"));
                getcase.IsCerner = (getcase.WhenCerner != null && getcase.WhenCerner < DateTime.Now) ? true : false;
                getcase.lastupdatedtime = Helper.ConvertToDateTime(Helper.GetDataRowFieldValue(ds, "dt_ts_action"));
            }
            catch (Exception ex)
            {
                string debuginfo = "error in time stamp look at column dt_ts_action " + ex.ToString();
                getcase.lastupdatedtime = Helper.ConvertToDateTime(Helper.GetDataRowFieldValue(ds, "lastupdateddatetime"));
                TracerHelper.Info(debuginfo + " :: picked up alternate timestamp" + getcase.lastupdatedtime, "Platform", "GetCaseFromDataSet_TOBEPROCESSED");
            }
            getcase.submittedbyuserid = Helper.ConvertToInt32(Helper.GetDataRowFieldValue(ds, "submittedbyuserid"));
            getcase.claimedbyuserid = Helper.ConvertToInt32(Helper.GetDataRowFieldValue(ds, "claimedbyuserid"));
            getcase.state = Helper.ConvertToInt32(Helper.GetDataRowFieldValue(ds, "state"));
            getcase.submittingsite_key = Helper.ConvertToInt32(Helper.GetDataRowFieldValue(ds, "fk_location"));
            getcase.SubmittedBy = Helper.ConvertToString(Helper.GetDataRowFieldValue(ds, "SubmittedByUserName"));
            getcase.ClaimedBy = Helper.ConvertToString(Helper.GetDataRowFieldValue(ds, "ClaimedByUserName"));

            // transfer elements the type stat case needs
            getcase.sitecode3 = Helper.ConvertToString(Helper.GetDataRowFieldValue(ds, "newsitecode3"));
            getcase.datecode6digit = Helper.ConvertToString(Helper.GetDataRowFieldValue(ds, "DateCode6Digit"));
            getcase.rawcasenumber = Helper.ConvertToString(Helper.GetDataRowFieldValue(ds, "RawCaseNumber"));

            // action taker object, supports agent assist transferred cases
            getcase.actiontakerobject = new DTO_User();
            getcase.actiontakerobject.FirstName = Helper.ConvertToString(Helper.GetDataRowFieldValue(ds, "actiontakerfirst"));
            getcase.actiontakerobject.LastName = Helper.ConvertToString(Helper.GetDataRowFieldValue(ds, "actiontakerlast"));
            getcase.actiontakerobject.Id = Helper.ConvertToInt32(Helper.GetDataRowFieldValue(ds, "actiontakeruserid"));
            getcase.actiontakerobject.ProviderId = Helper.ConvertToInt32(Helper.GetDataRowFieldValue(ds, "actiontakerkey"));
            getcase.newaccessionnumber = Helper.ConvertToString(Helper.GetDataRowFieldValue(ds, "new_accessionnumber"));
            // The inbound queue row Id. GetCasesTobeProcessed collects it to mark the row
            // processed.
            getcase.deleterkey = Helper.ConvertToInt32(Helper.GetDataRowFieldValue(ds, "qitemid"));
            getcase.action = Helper.ConvertToString(Helper.GetDataRowFieldValue(ds, "actiontxt"));
            getcase.reason = Helper.ConvertToString(Helper.GetDataRowFieldValue(ds, "new_reason"));

            return getcase;
        }


        /// <summary>
        /// Looks up by accession number only. It maps every returned row but returns the first, or
        /// null when none match.
        /// </summary>
        public static DTO_AP_StatCase GetStatCase(DTO_AP_StatCase getcasefilterfields)
        {

            Dictionary<string, object> sqlParams = new Dictionary<string, object>
            {
                {"accessionnumber", getcasefilterfields.accessionnumber}
            };
            List<DTO_AP_StatCase> caselist = new List<DTO_AP_StatCase>();
            Stopwatch sw = new Stopwatch();
            sw.Start();
            DataSet ds = Query(getworklist_preppedsql, sqlParams, 0);
            if (ds != null && ds.Tables.Count > 0)
            {
                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    DTO_AP_StatCase thiscase = GetCaseFromDataSet(row);

                    caselist.Add(thiscase);
                }
            }
            sw.Stop();
            if (caselist.Count() > 0)
            {
                // set isCerner and return first item in list
                caselist[0].IsCerner = (caselist[0].WhenCerner != null && caselist[0].WhenCerner < DateTime.Now) ? true : false;
                return caselist[0];
            }
            else return null;

        }

        /// <summary>
        /// Fills the four ref strings from the location row whose Id equals the case's site key and
        /// returns 1. When no row matches it returns 0 and leaves the ref arguments untouched. An
        /// empty ToLabel becomes the facility's FriendlyName plus " NTP TEAM", and an empty
        /// FromAddress or FromLabel gets a fixed default.
        /// </summary>
        public static int GetSiteCodeConfiguration(DTO_AP_StatCase acase, ref string fromaddress, ref string fromlabel, ref string toaddress,
                                                                                        ref string tolabel)
        {
            string facility;
            string locationtablename = AppSettingDAL.AppSettingValue("LocationTableName", "dim_location", false);

            // Throws when LocationTableName is configured as empty.
            if (locationtablename == string.Empty) throw new Exception("Internal Error-Configure Location Access");

            // The table name is concatenated into the SQL because it comes from configuration; the
            // site key is passed as a parameter. The default table name here differs from the one
            // the outbound thread uses.
            string sql = " select * from " + locationtablename + " where Id = @sitekey ";
            Dictionary<string, object> sqlParams = new Dictionary<string, object>
            {
                {"sitekey", acase.submittingsite_key}
            };

            Stopwatch sw = new Stopwatch();
            sw.Start();
            List<DTO_APSiteCodeConfiguration> ds = Query<DTO_APSiteCodeConfiguration>(sql, sqlParams);
            if (ds.Count() > 0)
            {
                facility = ds[0].FriendlyName;
                toaddress = ds[0].ToAddress;
                tolabel = ds[0].ToLabel;
                if (string.IsNullOrEmpty(tolabel)) tolabel = facility + " NTP TEAM";
                fromaddress = ds[0].FromAddress;
                if (string.IsNullOrEmpty(fromaddress)) fromaddress = "statsupport@portal.example";
                fromlabel = ds[0].FromLabel;
                if (string.IsNullOrEmpty(fromlabel)) fromlabel = "Stat Portal Support";
                sw.Stop();
                return 1;
            }
            else return 0;

        }

        /// <summary>
        /// Runs the update and, only when exactly one row changes, writes the case note and
        /// workflow row and queues the case. Zero rows, for example an unknown accession number,
        /// return null with nothing else written.
        /// </summary>
        public static DTO_AP_StatCase UpdateStatCase(DTO_AP_StatCase updatecase, DTO_User userContext, bool addtooutqueue = true)
        {
            Dictionary<string, object> sqlParams = new Dictionary<string, object>();
            SetValues(sqlParams, updatecase);
            Stopwatch sw = new Stopwatch();
            sw.Start();
            int rowcount = Execute(UpdateStatCasesql, sqlParams, 0);
            sw.Stop();
            if (rowcount==1)
            {
                UpdateMainTables(ref updatecase, userContext);
                RunSyncupProcedures(ref updatecase, addtooutqueue);
                return updatecase;
            }
            else return null;

        }

        /// <summary>
        /// Reads all pending inbound rows, maps them, and marks those rows processed with the
        /// current time. It returns the mapped list, or null when the view returned nothing.
        /// </summary>
        public static List<DTO_AP_StatCase_TOBEPROCESSEd> GetCasesTobeProcessed()
        {

            List<DTO_AP_StatCase_TOBEPROCESSEd> caselisttobeprocessed = new List<DTO_AP_StatCase_TOBEPROCESSEd>();
            GetCasesTobeProcessed_sw.Restart();
            DataSet dsll = Query(GetCasesTobeProcessedsql, null, 0);
            GetCasesTobeProcessed_sw.Stop();
            // Builds an Id list. For ids 12 and 15 it becomes "(12,15,"; the trailing comma is
            // then dropped and ")" added, giving "where Id in (12,15)".
            string qitemids = "(";
            if (dsll != null && dsll.Tables.Count > 0)
            {
                foreach (DataRow row in dsll.Tables[0].Rows)
                {
                    DTO_AP_StatCase_TOBEPROCESSEd thiscase = GetCaseFromDataSet_TOBEPROCESSED(row);
                    caselisttobeprocessed.Add(thiscase);

                    try
                    {
                        qitemids = qitemids + thiscase.deleterkey.ToString() + ",";
                    }
                    catch (Exception ex)
                    {
                        ErrorHandler.AppHandleError(ex, "Inbound Processor error", "");
                    }
                }
            }

            if (caselisttobeprocessed.Count() > 0)
            {
                // mark them as processed, roll it out into a method 
                if (qitemids.Length > 1)
                {
                    string inboundqueuename = AppSettingDAL.AppSettingValue("InboundQueueName", "", false);
                    string sqlup = string.Empty;
                    // The update text is built only when InboundQueueName is set.
                    if (inboundqueuename != string.Empty)
                        sqlup = " update " + inboundqueuename + " set processed=@now " +
                                        " where Id in " + qitemids.Substring(0, qitemids.Length - 1) + ")";
                    Dictionary<string, object> sqlParams = new Dictionary<string, object>
                {
                    {"now", DateTime.Now}
                };
                    GetCasesTobeProcessed_sw.Restart();
                    int rowcount = Execute(sqlup, sqlParams, 0);
                    GetCasesTobeProcessed_sw.Stop();
                }
                return caselisttobeprocessed;
            }
            else return null;

        }

        public static List<DTO_AP_StatCase> GetStatCaseList(DTO_AP_StatCase getcasefilterfields, DTO_User userContext, int metadatafieldkey = -1)
        {
            Stopwatch openfuncsw = new Stopwatch();
            openfuncsw.Start();
            int lookbackhours = 36;
            // 0 = inprocess, 1 = readytoread, 2=read later, 3 = cancelled
            string sql = GetStatCaseListsql;

            string fromclause_section = string.Empty;
            string activecasewhere = " AND ( wkl.claimedbyuserid = @claimedbyuserid ) ";
            string authorizedsitewhere = " AND ( wkl.fk_location in (   @submittingsite_key1  ) ) ";
            string orderby = " ORDER BY priority desc, submitteddatetime, state ";

            DateTime lookbackfrom = DateTime.Now.AddHours(-lookbackhours);

            switch (getcasefilterfields.state)
            {
                case 0:
                    fromclause_section = " AND (state < 2) AND ( claimedbyuserid != @signinuserid ) ";
                    break;
                case 1:
                    fromclause_section = " AND (state = @state) ";
                    break;
                case 2:
                    fromclause_section = " AND (state = 2) AND (lastupdateddatetime > @submitteddatetime) ";
                    orderby = " ORDER BY state desc, lastupdateddatetime desc ";
                    break;
                case 3:
                    fromclause_section = " AND (state > 2) AND (lastupdateddatetime > @submitteddatetime) ";
                    orderby = " ORDER BY state desc, lastupdateddatetime desc ";
                    break;
            }

            sql = sql + fromclause_section;

            // A non-zero claimedbyuserid restricts the list to that claimer.
            if (getcasefilterfields.claimedbyuserid != 0)
                sql = sql + activecasewhere;

            string inplaceholders = string.Empty;
            string indatatoflatten = string.Empty;
            int keycount = 0;
            // Collects site keys from the user's attributes whose MetaDataId equals
            // metadatafieldkey. With the default -1, or with no matching attribute, no site
            // restriction is added.
            if (metadatafieldkey > -1)
            {
                List<DTO_UserAttribute> userattributes = userContext.GetUserAttributes(0);
                if (userattributes == null) userattributes = new List<DTO_UserAttribute>();
                foreach (var attrib in userattributes)
                {

                    if (attrib.MetaDataId == metadatafieldkey)
                    {

                        foreach (int thisvalue in attrib.KeyValues)
                        {
                            inplaceholders = inplaceholders + ((inplaceholders == string.Empty) ? "@" + keycount.ToString() : ", @" + keycount.ToString());
                            // Values are ints inlined as text. For example, keys 4 and 9 give "4,
                            // 9", so the clause becomes "wkl.fk_location in ( 4, 9 )".
                            indatatoflatten = indatatoflatten + ((indatatoflatten == string.Empty) ? thisvalue.ToString() : ", " + thisvalue.ToString());
                        }
                    }

                }
            }

            if (indatatoflatten != string.Empty)
            {
                authorizedsitewhere = authorizedsitewhere.Replace("@submittingsite_key1", indatatoflatten);
                sql = sql + authorizedsitewhere;
            }
            sql = sql + orderby;

            // state and signinuserid are always passed. The claimer and lookback parameters are
            // added only under the same conditions as the clauses that use them.
            Dictionary<string, object> sqlParams = new Dictionary<string, object>
            {
                {"state", getcasefilterfields.state},
                {"signinuserid", userContext.Id}

            };
            if (getcasefilterfields.claimedbyuserid != 0)
                sqlParams["claimedbyuserid"] = getcasefilterfields.claimedbyuserid;
            // The lookback is 36 hours before now. For state 2 or 3 it bounds lastupdateddatetime,
            // even though the parameter is named submitteddatetime.
            if (getcasefilterfields.state >= 2)
                sqlParams["submitteddatetime"] = lookbackfrom;

            List<DTO_AP_StatCase> caselist = new List<DTO_AP_StatCase>();
            Stopwatch dbquery = new Stopwatch();
            dbquery.Start();
            caselist = Query<DTO_AP_StatCase>(sql, sqlParams);
            openfuncsw.Stop();
            // Traces the query time, the method's overall time and the signed-in user's name for
            // each call.
            TracerHelper.Info("GetStatCaseList how long is this taking? " +
                    "db<query>: " + dbquery.ElapsedMilliseconds.ToString() +
                    " overall method " + openfuncsw.ElapsedMilliseconds.ToString() +                    
                    " " + userContext.FirstName + " " + userContext.LastName, "Platform", "GetStatCaseList");
            return caselist;
        }

        /// <summary>
        /// Sets the case's state to targetstate and resets hl7sent. Any target above 0 sets the
        /// claimer to the signed-in user, and target 0 sets the claimer to 0. No case note is
        /// written and nothing is queued. The argument is returned unchanged whatever the row
        /// count; its state and claimer fields are not updated here.
        /// </summary>
        public static DTO_AP_StatCase UpdateStatCaseState(DTO_AP_StatCase updatecasestate, int targetstate, DTO_User userContext)
        {

            string caseisnotinreadystate = " and state <> 1 ";
            int forcetoclaimedbyuserid = 0;
            string sql = UpdateStatCaseStatesql;
            if (targetstate > 0)
            {
                // user claims the case
                forcetoclaimedbyuserid = userContext.Id;
            }

            if (targetstate == 1)
            {
                // For target 1 the update also requires the current state to differ from 1. If two
                // users claim the same case, the second update therefore matches no row.
                sql = sql + caseisnotinreadystate; //super safe release.
            }

            Dictionary<string, object> sqlParams = new Dictionary<string, object>
            {
                {"accessionnumber",updatecasestate.accessionnumber},
                {"claimedbyuserid",forcetoclaimedbyuserid},
                { "targetstate", targetstate } // 1 = claim  0 = release
            };

            Stopwatch sw = new Stopwatch();
            sw.Start();
            int rowcount = Execute(sql, sqlParams, 0);
            sw.Stop();
            return updatecasestate;
        }


    }
}
