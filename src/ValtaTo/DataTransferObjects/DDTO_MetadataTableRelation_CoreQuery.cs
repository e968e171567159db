using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A table-to-table join used while building a report query; used marks a join already written.
    /// </summary>
    public class DDTO_MetadataTableRelation_CoreQuery
    {
        public string TableName { get; set; }
        public string TableName_Alias { get; set; }
        public string TableName_FK { get; set; }
        public string RelatedTable { get; set; }
        public string RelatedPK { get; set; }
        public string RelatedTable_Alias { get; set; }
        public bool used { get; set; }
        public string TableType { get; set; }
    }
}
