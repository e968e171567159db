using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A drill-through set offered for a measure.
    /// </summary>
    public class DDTO_DrillThruSetForPresentation
    {
        public int Id { get; set; }
        public string SetName { get; set; }
        public string DrillThruType { get; set; }
        public int isDefault { get; set; }
    }
}
