using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A row of MetaDataTable: a catalogued table with its primary key, alias and type.
    /// </summary>
    public class DTO_MetaDataTable
    {
        public int Id { get; set; }
        public string TableName { get; set; }
        public string PrimaryKeyName { get; set; }
        public string AliasName { get; set; }
        public string TableType { get; set; }
    }
}
