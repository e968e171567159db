using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// Table display settings of a report; ApplySettings asks for them to be saved.
    /// </summary>
    public class DTO_TableSettings
    {
        public bool ShowGrandTotals { get; set; }
        public bool ShowRepeatedRows { get; set; }
        public bool ShowSubTotals { get; set; }
        public bool ShowTablePercentages { get; set; }
        public bool ShowTableZeroValues { get; set; }
        public bool ShowGrandTotalCol { get; set; }
        public bool ShowGrandTotalRow { get; set; }
        public bool ShowNullOrEmpty { get; set; }
        public bool ApplySettings { get; set; }
    }
}
