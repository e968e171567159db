using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A row of MetaDataCategory.
    /// </summary>
    public class DTO_MetaDataCategory
    {
        public int _key { get; set; }
        public string Category { get; set; }
        public bool Available { get; set; }
    }
}
