using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// An EAV value of a guide chapter (a ContentGuideChapterEAVData row).
    /// </summary>
    public class DTO_FoundationsGuideEAVData
    {
        public int Id { get; set; }
        public int EntityId { get; set; }
        public int EAVId { get; set; }
        public int? translation_key { get; set; }
        public string value { get; set; }
    }
}
