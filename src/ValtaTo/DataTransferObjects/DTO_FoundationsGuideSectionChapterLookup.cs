using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A link between a guide section and a chapter.
    /// </summary>
    public class DTO_FoundationsGuideSectionChapterLookup
    {
        public int Id { get; set; }
        public int SectionId { get; set; }
        public int ChapterId { get; set; }
    }
}
