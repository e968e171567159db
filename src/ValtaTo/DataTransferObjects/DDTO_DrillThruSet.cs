using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A drill-through set with its source table, key, alias and sort; isDefault comes back as systemdefault.
    /// </summary>
    public class DDTO_DrillThruSet
    {
        public int Id { get; set; }
        public string SetName { get; set; }
        public string DrillThruType { get; set; }
        public string FromTableQuery { get; set; }
        public string DeepestFactTable { get; set; }
        public string FromTableQuery_PK { get; set; }
        public string DeepestFactTable_Alias { get; set; }
        public int systemdefault { get; set; }
        public string SortColumns { get; set; }
        public string sortcolumn { get { return SortColumns; } set { SortColumns = value; } }
        public string FactGroupName { get; set; }
    }
}
