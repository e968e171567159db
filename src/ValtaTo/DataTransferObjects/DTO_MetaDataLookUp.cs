using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// The lookup table, key, column, filters and fact-table join of a metadata field; Get_filterfromFactBool fills Get_filterfromFact.
    /// </summary>
    public class DTO_MetaDataLookUp
    {
        public string datatype { get; set; }
        public string tablename { get; set; }
        public string PrimaryKeyName { get; set; }
        public string ColumnName { get; set; }
        public string SqlFilter { get; set; }
        public bool Get_filterfromFact { get; set; }
        public bool Get_filterfromFactBool { get { return Get_filterfromFact; } set { Get_filterfromFact = value; } }
        public string Fact_Filter { get; set; }
        public string Facttablename { get; set; }
        public string FactTableJoinKey { get; set; }
        public string aliasname { get; set; }
    }
}
