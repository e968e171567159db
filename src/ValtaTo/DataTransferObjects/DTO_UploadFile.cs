using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A file uploaded to a listener, to be written to DataLoadUploadFile.
    /// </summary>
    public class DTO_UploadFile
    {
        public int UserId { get; set; }
        public int ListenerId { get; set; }
        public string OriginalFileName { get; set; }
        public DateTime OriginalFileModifiedDate { get; set; }
        public string LoadFileName { get; set; }
        public int ProcessId { get; set; }
        public int FileNumber { get; set; }
        public string Status { get; set; }
    }
}
