using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// The metadata and bins a chart is organized by; -1 means none. ApplySwitchValues asks for them to be saved.
    /// </summary>
    public class DTO_ChartSwitch
    {
        public int CategoryMetaDataId { get; set; } = -1;
        public int FilterMetaDataId { get; set; } = -1;
        public int SeriesMetaDataId { get; set; } = -1;
        public int CategoryMetaDataBinId { get; set; } = -1;
        public int FilterMetaDataBinId { get; set; } = -1;
        public int SeriesMetaDataBinId { get; set; } = -1;
        public bool ApplySwitchValues { get; set; }
    }
}
