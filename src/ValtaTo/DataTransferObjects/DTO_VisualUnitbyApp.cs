using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A report mapped to an application page, with its drill-through set (AppGuidMap.DTSetId).
    /// </summary>
    public class DTO_VisualUnitbyApp
    {
        public int Id { get; set; }
        public int DTSid { get; set; }
    }
}
