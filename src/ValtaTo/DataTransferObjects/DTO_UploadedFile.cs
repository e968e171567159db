using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// An uploaded file with its processing state; the processing columns are null until the file is loaded.
    /// </summary>
    public class DTO_UploadedFile
    {
        public int? ProcessId { get; set; }
        public int? FileNumber { get; set; }
        public DateTime? StartedOn { get; set; }
        public DateTime? EndedOn { get; set; }
        public string Status { get; set; }
        public int UploadFileId { get; set; }
        public int UserId { get; set; }
        public DateTime UploadedOn { get; set; }
        public string OriginalFileName { get; set; }
        public string LoadFileName { get; set; }
    }
}
