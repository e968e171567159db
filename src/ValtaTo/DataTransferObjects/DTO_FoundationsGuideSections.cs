using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A section of a guide; label is the id of its Translations row.
    /// </summary>
    public class DTO_FoundationsGuideSections
    {
        public int Id { get; set; }
        public int? label { get; set; }
        public string profilepic { get; set; }
        public string color { get; set; }
    }
}
