/*
 * Describes a form field for display with lowercase member names. id and value are strings, and
 * multiple, required and audit are bools that default to false.
 */
using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// One field widget of a form as configured for display.
    /// </summary>
    public class DTO_FormsEngineWidget
    {
        public string id { get; set; }
        public string name { get; set; }
        /// <summary>
        /// Reads 0 when unset.
        /// </summary>
        public int displayOrder { get; set; }
        public string type { get; set; }
        public string custom { get; set; }
        public string value { get; set; }
        public string multiSelectSections { get; set; }
        public bool multiple { get; set; }
        public bool required { get; set; }
        public string domain { get; set; }
        public string validator { get; set; }
        public string help { get; set; }
        public bool audit { get; set; }
    }
}
