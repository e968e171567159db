using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A drill-through set as listed for picking, with its fact group and drill-through type names.
    /// </summary>
    public class DTO_MDSTable
    {
        public int _idkey { get; set; }
        public int Id { get; set; }
        public string HLSysType { get; set; }
        public string Name { get; set; }
        public string FactGroupName { get; set; }
        public string DrillThruType { get; set; }
        public string FromTableQuery { get; set; }
        public string DefaultAliasName { get; set; }
        public int isDefault { get; set; }
        public DateTime? CreatedOn { get; set; }
        public DateTime? LastUpdatedOn { get; set; }
        public string SortColumns { get; set; }
        public bool Visible { get; set; }
        public int RenderMode { get; set; }
        public string AdditionalButtons { get; set; }
        public bool? IsSearchAllowed { get; set; }
        public bool? IsColumnSearchAllowed { get; set; }
    }
}
