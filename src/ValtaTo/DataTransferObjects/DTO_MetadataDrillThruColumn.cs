/*
 * Carries one column of a drill-through set: the set it belongs to through MetaDataDrillThruSetId,
 * its display order and options, and the SQL table, alias, key and fact-table join names used to
 * select it. The Sql... members have the same names as those in DTO_MetaData.
 */
using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A column of a drill-through set (MetaDataDrillThruSetColumn), with the table, alias and join
    /// details used to build the drill-through query.
    /// </summary>
    public class DTO_MetadataDrillThruColumn
    {
        public int Id { get; set; }
        public int MetaDataDrillThruSetId { get; set; }
        /// <summary>
        /// Nullable, so a column need not be tied to a metadata field.
        /// </summary>
        public int? MetaDataId { get; set; }
        public string DataType { get; set; }
        public string FieldName { get; set; }
        public int DisplayOrder { get; set; }
        public DateTime? CreatedOn { get; set; }
        public DateTime? LastUpdatedOn { get; set; }
        public string TableName { get; set; }
        public string ColumnName { get; set; }
        public string EmptyColor { get; set; }
        /// <summary>
        /// This and the other nullable bools keep 'not set' apart from false, so a check such as ==
        /// true treats null as false.
        /// </summary>
        public bool? hideInDrillThru { get; set; }
        public string storedProcedureToFetchTargetObject { get; set; }
        public string APIContext { get; set; }
        public string JavascriptTarget { get; set; }
        public string javascriptTargetParams { get; set; }
        public int? EncryptforMDSCId { get; set; }
        public bool? DisplayTruncateColumn { get; set; }
        public int? MetadataIdForEncryptforMDSCId { get; set; }
        public string AllowedPrivileges { get; set; }
        /// <summary>
        /// fk_ocvid and fk_TableName are plain ints, so a missing key arrives as 0, not null.
        /// </summary>
        public int fk_ocvid { get; set; }
        public bool IsSortable { get; set; }
        public bool IsNavigationAllowed { get; set; }
        public int fk_TableName { get; set; }
        public string SqlAliasName1 { get; set; }
        public string SqlTableName1 { get; set; }
        public string SqlColumnName1 { get; set; }
        public string SqlTableName1_PK { get; set; }
        public string SqlFactTableName { get; set; }
        public string SqlFactTableAliasName { get; set; }
        public string SqlFactTableJoinKey { get; set; }
        public bool IsFactColNonNullable { get; set; }
        public int MDSColumnId { get; set; }
    }
}
