using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// The lookup table, column, join key and filter of a metadata field's values.
    /// </summary>
    public class DTO_MetaDataValueTableName
    {
        public string columnname { get; set; }
        public string dimensiontablejoinkey { get; set; }
        public string tablename { get; set; }
        public string aliasName { get; set; }
        public string SqlControlFilter { get; set; }
        public string datatype { get; set; }
    }
}
