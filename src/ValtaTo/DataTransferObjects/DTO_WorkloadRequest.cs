/*
 * Carries one workload request together with the names and email addresses of the people tied to
 * it, the site, the status text, the requested weekdays and per-type counts. It is a plain
 * property bag with no logic.
 */
using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A workload request (a wlm_List row) with the user, status and site columns of vw_wlmList.
    /// </summary>
    public class DTO_WorkloadRequest
    {
        public int id { get; set; }
        /// <summary>
        /// The actual requester, effective requester, approver and modifier are separate users,
        /// each with its own id, name and email members, so they can differ on one request.
        /// </summary>
        public int actualRequesterId { get; set; }
        public int siteId { get; set; }
        /// <summary>
        /// Numeric priority, with its display text in priorityName.
        /// </summary>
        public int priority { get; set; }
        public string priorityName { get; set; }
        public int requestType { get; set; }
        public int examTypeCode { get; set; }
        /// <summary>
        /// Non-nullable, so an unset date reads as DateTime.MinValue.
        /// </summary>
        public DateTime startingDateTime { get; set; }
        public DateTime endingDateTime { get; set; }
        public DateTime ts_creationDateTime { get; set; }
        public DateTime ts_modificationDateTime { get; set; }
        public int modifiedByUserId { get; set; }
        public bool isDeleted { get; set; }
        public int approverUserId { get; set; }
        public string actualReqesterFirstName { get; set; }
        public string actualRequesterLastName { get; set; }
        public string ApproverFirstName { get; set; }
        public string ApproverLastName { get; set; }
        public string Status { get; set; }
        public string requestSummary { get; set; }
        public string comment { get; set; }
        public string actualRequesterEmailAddress { get; set; }
        public string ApproveEmailAddress { get; set; }
        public string siteName { get; set; }
        public string ModifierLastName { get; set; }
        public string ModifierEmailAddress { get; set; }
        public string ModifierFirstName { get; set; }
        /// <summary>
        /// Numeric status, with its display text in Status.
        /// </summary>
        public int requestStatus { get; set; }
        public int effectiveRequesterId { get; set; }
        public string effectiveRequesterEmailAddress { get; set; }
        public string effectiveReqesterFirstName { get; set; }
        public string effectiveRequesterLastName { get; set; }
        public string callbackNumber { get; set; }
        /// <summary>
        /// One flag per weekday, each independent of the others.
        /// </summary>
        public bool reqMon { get; set; }
        public bool reqTue { get; set; }
        public bool reqWed { get; set; }
        public bool reqThu { get; set; }
        public bool reqFri { get; set; }
        public bool reqSat { get; set; }
        public bool reqSun { get; set; }
        public string TZCode { get; set; }
        /// <summary>
        /// The counts are ints, 0 when not set.
        /// </summary>
        public int PF_Count { get; set; }
        public int CT_Count { get; set; }
        public int MR_Count { get; set; }
        public int US_Count { get; set; }
        public int OT_Count { get; set; }
        public int MG_Count { get; set; }
    }
}
