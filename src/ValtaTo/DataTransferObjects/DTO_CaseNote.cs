using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A note on a patient's case, sent to the AddCaseNote procedure.
    /// </summary>
    public class DTO_CaseNote
    {
        public string patientMRN { get; set; }
        public int patientkey { get; set; }
        public string accessionnumber { get; set; }
        public string notetype { get; set; }
        public string note { get; set; }
        public int whoid { get; set; }
        public DateTime whenproper { get; set; }
        public bool ack { get; set; }
    }
}
