using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A group of a bin (MetaDataBinDetail); the SqlFilter column comes back as SqlFiltertoEmpty, which stores null as empty.
    /// </summary>
    public class DTO_MetaDataBinDetail
    {
        public int Id { get; set; }
        public int MetaDataBinId { get; set; }
        public int GroupNumber { get; set; }
        public string DisplayText { get; set; }
        public string SqlFilter { get; set; }
        public string SqlFiltertoEmpty { get { return SqlFilter; } set { SqlFilter = value ?? string.Empty; } }
        public string CanDrillThru { get; set; }
    }
}
