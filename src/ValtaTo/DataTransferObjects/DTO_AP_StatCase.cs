/*
 * Carries one worklist case between the data layer and its callers. The case's last-update time
 * can be set or read under two names, lastupdateddatetime and lastupdatedtime, and both give the
 * same value. WhenCerner is the only date that can hold null.
 */
using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A stat case of the worklist (tmp_Worklist); lastupdateddatetime is the column name of lastupdatedtime.
    /// </summary>
    public class DTO_AP_StatCase
    {
        public string accessionnumber { get; set; }
        public string anumber_external { get; set; }
        public string studyinfo { get; set; }
        public int imagecount { get; set; }
        public int priorscount { get; set; }
        public string doctorsname { get; set; }
        public string doctorsphone { get; set; }
        public string doctorspager { get; set; }
        public string RadTechphone { get; set; }
        public string PatientLocation { get; set; }
        public string technotes { get; set; }
        public int priority { get; set; }
        public bool superstat { get; set; }
        public DateTime submitteddatetime { get; set; }
        public DateTime lastupdatedtime { get; set; }
        /// <summary>
        /// Has no storage of its own. Reading or writing it goes straight to lastupdatedtime, so
        /// setting either name to 09:15 makes both read 09:15.
        /// </summary>
        public DateTime lastupdateddatetime { get { return lastupdatedtime; } set { lastupdatedtime = value; } }
        public int recordageminutes { get; set; }
        public int submittedbyuserid { get; set; }
        public int claimedbyuserid { get; set; }
        public int submittedproviderkey { get; set; }
        public int claimedproviderkey { get; set; }
        public int state { get; set; }
        public string submittingsitecode { get; set; }
        public int submittingsite_key { get; set; }
        public string submittingsitefriendlyname { get; set; }
        public string SubmittedBy { get; set; }
        public string SubmittedByEmail { get; set; }
        public string ClaimedBy { get; set; }
        /// <summary>
        /// Nullable, unlike submitteddatetime and lastupdatedtime, so a case with no value here
        /// reads null instead of DateTime.MinValue.
        /// </summary>
        public DateTime? WhenCerner { get; set; }
        public bool IsCerner { get; set; }
        public bool Nexgen_stat { get; set; }
        public bool Nexgen_routine { get; set; }
        public string sitecode3 { get; set; }
        public string datecode6digit { get; set; }
        public string rawcasenumber { get; set; }
    }
}
