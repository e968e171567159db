using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A label's translations (a Translations row).
    /// </summary>
    public class DTO_FoundationsGuideLabel
    {
        public int id { get; set; }
        public string en { get; set; }
        public string es { get; set; }
    }
}
