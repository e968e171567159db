using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A change of one field of a patient's procedure; newkey is the new value.
    /// </summary>
    public class DTO_Procedure
    {
        public string patientkey { get; set; }
        public string procedureid { get; set; }
        public string fieldname { get; set; }
        public string newkey { get; set; }
    }
}
