/*
 * Plain holder of a report run's output, filled by the code that runs reports. Properties stay
 * null, zero or false until that code sets them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using ValtaTo.Utilities;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// The result of running a report: its data, SQL, timings and drill-through column details.
    /// </summary>
    public class DDTO_RunVisualUnitResult
    {
        /// <summary>
        /// A DataSet property may hold several result tables, one per result set.
        /// </summary>
        public DataSet DimensionValues { get; set; }
        public DataSet VisualUnitData { get; set; }
        public long DbTimeInMillisecs { get; set; }
        public string VURunMessage { get; set; }
        public string SortColumns { get; set; }
        public bool FilterEmpty { get; set; }
        public string SqlString { get; set; }
        public string SearchString { get; set; }
        /// <summary>
        /// Left unset, these two stay at DateTime.MinValue.
        /// </summary>
        public DateTime Ts_startime { get; set; }
        public DateTime Ts_endtime { get; set; }
        public List<Helper.HLDataType> DrillThruColumns_DataTypes { get; set; }
        public List<string> DrillThruColumns_EmptyColor { get; set; }
        public List<string> DrillThruColumns_JavascriptTarget { get; set; }
        public List<int> DrillThruColumns_DisplayOrder { get; set; }
        public List<int> DrillThruColumns_FieldKey { get; set; }
    }
}
