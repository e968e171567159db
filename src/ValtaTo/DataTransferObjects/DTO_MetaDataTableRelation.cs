using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A row of MetadataTableRelation: the foreign key that joins a table to a related table; the _id column fills _Id.
    /// </summary>
    public class DTO_MetaDataTableRelation
    {
        public int _Id { get; set; }
        public string TableName { get; set; }
        public string FK_Name { get; set; }
        public string RelatedTableName { get; set; }
    }
}
