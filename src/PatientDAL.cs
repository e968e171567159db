/*
 * Passes patient, procedure, case-note and financial data to SQL Server stored procedures through
 * EXEC statements, returning DataSets from Query or an int from Execute. Text arguments pass
 * through TextValue so that a null becomes an empty string, and every Query call passes 1200 as
 * its third argument. Two public EnqueueNotification overloads map a case note or a financial
 * transaction onto the protected overload, which calls HandleNotification_PatientLevel.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.Data.SqlClient;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;

namespace ValtaTo.DataLayer
{
    public class PatientDAL : BaseDAL
    {
        /// <summary>
        /// A null becomes string.Empty so the parameter always carries a value, and any non-null
        /// object passes through unchanged.
        /// </summary>
        private static object TextValue(object value)
        {
            return value ?? string.Empty;
        }

        public DataSet PatientLookup(string patientMRN, string accessionNumber, int patientKey, int contextKey, Helper.ModelContext context = Helper.ModelContext.PatientEvent)
        {
            string query;
            query = "EXEC LookupPatientAndFillerOrder @patientmrn = @patientmrn,@accessionNumber = @accessionNumber,@patientKey = @patientKey,@contextKey = @contextKey";
            Dictionary<string, Object> parms = new Dictionary<string, Object>() { { "patientmrn", TextValue(patientMRN) }, { "accessionNumber", TextValue(accessionNumber) }, { "patientKey", patientKey }, { "contextKey", contextKey } };
            return Query(query, parms, 1200);
        }

        /// <summary>
        /// Runs the same LookupPatientAndFillerOrder call with the same parameters as
        /// PatientLookup.
        /// </summary>
        public DataSet PatientLookupGetFinancialTransactions(string patientMRN, string accessionNumber, int patientKey, int contextKey)
        {
            string query;
            query = "EXEC LookupPatientAndFillerOrder @patientmrn = @patientmrn,@accessionNumber = @accessionNumber,@patientKey = @patientKey,@contextKey = @contextKey";
            Dictionary<string, Object> parms = new Dictionary<string, Object>() { { "patientmrn", TextValue(patientMRN) }, { "accessionNumber", TextValue(accessionNumber) }, { "patientKey", patientKey }, { "contextKey", contextKey } };
            return Query(query, parms, 1200);
        }

        /// <summary>
        /// patientMRN is always sent as an empty string, so accessionNumber is the only identifying
        /// value passed. xsactionamount goes as tQuant and xsactionunitvalue as tunitprice.
        /// </summary>
        public DataSet ProcedureAddFinancialTransaction(string patientMRN, string accessionNumber, string xsactiontype, int xsactionamount, float xsactionunitvalue, string xsactioncode, string xsactiondescription)
        {
            string query;
            query = "EXEC AddFinancialTransaction @patientMRN = @patientMRN,@accessionNumber = @accessionNumber,@tdesc = @tdesc,@ttypestring = @ttypestring,@tQuant = @tQuant,@tunitprice = @tunitprice";
            Dictionary<string, Object> parms = new Dictionary<string, Object>() { { "patientMRN", string.Empty }, { "accessionNumber", TextValue(accessionNumber) }, { "tdesc", TextValue(xsactiondescription) }, { "ttypestring", TextValue(xsactiontype) }, { "tQuant", xsactionamount }, { "tunitprice", xsactionunitvalue } };
            return Query(query, parms, 1200);
        }



        public DataSet AddCaseNote(DTO_CaseNote cn)
        {
            string query;
            query = "EXEC AddCaseNote @patientMRN = @patientMRN,@accessionNumber = @accessionNumber,@ttypestring = @ttypestring,@tnotetext = @tnotetext,@notemakeruserid = @notemakeruserid,@twhen = @twhen,@tack = @tack ";
            // ack is converted with Helper.ConvertToInt32 before being sent as tack, while whoid
            // and whenproper go as they are.
            Dictionary<string, Object> parms = new Dictionary<string, Object>() { { "patientMRN", TextValue(cn.patientMRN) }, { "accessionNumber", TextValue(cn.accessionnumber) }, { "ttypestring", TextValue(cn.notetype) }, { "tnotetext", TextValue(cn.note) }, { "notemakeruserid", cn.whoid }, { "twhen", cn.whenproper }, { "tack", Utilities.Helper.ConvertToInt32(cn.ack) } };
            return Query(query, parms, 1200);
        }

        public int UpdatePatientProcedure(DTO_Procedure proc, DTO_User userContext)
        {
            string query;
            // The procedure name comes from the DataFixProcedure app setting and falls back to
            // UpdatePatientProcedure when that setting is null or empty. The name is placed in the
            // statement text, while the values travel as parameters.
            string procname = AppSettingDAL.AppSettingValue("DataFixProcedure", "", false);
            if (string.IsNullOrEmpty(procname)) procname = "UpdatePatientProcedure";
            query = "EXEC " + procname + " @patientMRN = @patientMRN,@patientkey = @patientkey,@procedureid = @procedureid,@fieldname = @fieldname,@fieldvalue = @fieldvalue,@who = @who,@when = @when";
            // proc.newkey is sent as fieldvalue, and when is this process's local DateTime.Now.
            Dictionary<string, Object> parms = new Dictionary<string, Object>() { { "patientMRN", string.Empty }, { "patientkey", TextValue(proc.patientkey) }, { "procedureid", TextValue(proc.procedureid) }, { "fieldname", TextValue(proc.fieldname) }, { "fieldvalue", TextValue(proc.newkey) }, { "who", userContext.Id }, { "when", System.DateTime.Now } };
            int result = Execute(query, parms);
            return result;
        }

        /// <summary>
        /// Shared target of both public overloads, and procedureid reaches the procedure as
        /// procedurenumber.
        /// </summary>
        protected DataSet EnqueueNotification(string mrn, int pkey, string procedureid, string infotype, int whomadeupdate, DateTime when, int signedinuserid)
        {
            string query;
            query = "EXEC HandleNotification_PatientLevel @patientMRN = @patientMRN,@patientKey = @patientKey,@procedurenumber = @procedurenumber,@actionuser = @actionuser,@signedinuser = @signedinuser";
            Dictionary<string, Object> parms = new Dictionary<string, Object>() { { "patientMRN", TextValue(mrn) }, { "patientKey", pkey }, { "procedurenumber", TextValue(procedureid) }, { "actionuser", whomadeupdate }, { "signedinuser", signedinuserid } };
            return Query(query, parms, 1200);
        }

        public DataSet EnqueueNotification(DTO_CaseNote cn, int signedinuserid)
        {
            return EnqueueNotification(cn.patientMRN, cn.patientkey, cn.accessionnumber, cn.notetype, cn.whoid, cn.whenproper, signedinuserid);
        }

        public DataSet EnqueueNotification(DTO_FinancialTransaction fn, int signedinuserid)
        {
            // A financial transaction supplies no MRN or patient key here, so "" and 0 are sent.
            // The signed-in user is passed as both the acting user and the signed-in user.
            return EnqueueNotification("", 0, fn.accessionnumber, fn.transactiontype, signedinuserid, DateTime.Now, signedinuserid);
        }

        /// <summary>
        /// startTime and endTime are sent as strings, empty when null.
        /// </summary>
        public DataSet PatientTimeline(int patientKey, string startTime, string endTime)
        {
            string query;
            query = "EXEC TimelineDataFiller @patientkey = @patientkey,@startTime = @startTime,@endTime = @endTime";
            Dictionary<string, Object> parms = new Dictionary<string, Object>() { { "patientkey", patientKey }, { "startTime", TextValue(startTime) }, { "endTime", TextValue(endTime) } };
            return Query(query, parms, 1200);
        }
    }
}
