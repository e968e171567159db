/*
 * A lightweight report summary with lowercase member names. viewerType and privacyLock are plain
 * ints rather than enum types.
 */
using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// Short report info for lists.
    /// </summary>
    public class DTO_BriefVisualUnitInfo
    {
        public int id { get; set; }
        public string name { get; set; }
        public string description { get; set; }
        public int viewerType { get; set; }
        public bool isSummary { get; set; }
        public int privacyLock { get; set; }
        public int userId { get; set; }
        public int updatedByUserId { get; set; }
        public DateTime createdOn { get; set; }
        public DateTime lastUpdatedOn { get; set; }
    }
}
