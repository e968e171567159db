using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A row of MetaDataDrillThruType.
    /// </summary>
    public class DTO_MetaDataDrillThruType
    {
        public int _key { get; set; }
        public string DrillThruType { get; set; }
        public bool Available { get; set; }
    }
}
