using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A row of MapDefaultFilters: a default filter value applied to a measure; fk_MetadataFilterId fills MetaDataFilterId and FilterValue fills _FilterValue.
    /// </summary>
    public class DTO_MetaDataMapDefaultFilter
    {
        public int Id { get; set; }
        public bool Available { get; set; }
        public int? MetaDataFilterId { get; set; }
        public int MeasureMetaDataId { get; set; }
        public int FilterMetaDataId { get; set; }
        public string _FilterValue { get; set; }
    }
}
