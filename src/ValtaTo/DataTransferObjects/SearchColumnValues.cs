using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A search value typed for one drill-through column.
    /// </summary>
    public class SearchColumnValues
    {
        public int MetadataId { get; set; }
        public string InputValue { get; set; }
    }
}
