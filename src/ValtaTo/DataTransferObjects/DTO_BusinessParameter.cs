/*
 * Each alias property has no storage and reads and writes one backing member. A value set under
 * one name is therefore seen under every other name for it.
 */
using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A named value in BusinessParameters (global, department or user scope); the underscored
    /// members are filled by the aliases of the queries, the others read the same values.
    /// </summary>
    public class DTO_BusinessParameter
    {
        /// <summary>
        /// Id and _Id share this storage, so setting Id to 7 makes _Id read 7.
        /// </summary>
        public int _Id { get; set; }
        public int Id { get { return _Id; } set { _Id = value; } }
        public string Guid { get; set; }
        public int SourceId { get; set; }
        public string SourceName { get; set; }
        public int _Scope { get; set; }
        public string ScopeName { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int _CreatedBy { get; set; }
        public DateTime _CreatedOn { get; set; }
        /// <summary>
        /// Both date aliases wrap _CreatedOn and _LastUpdatedOn. A query that returns either column
        /// name fills the same value.
        /// </summary>
        public DateTime _createdOnDate { get { return _CreatedOn; } set { _CreatedOn = value; } }
        public DateTime _LastUpdatedOn { get; set; }
        public DateTime _lastUpdatedOnDate { get { return _LastUpdatedOn; } set { _LastUpdatedOn = value; } }
        /// <summary>
        /// A string flag here, not a bool.
        /// </summary>
        public string Available { get; set; }
        public int? ForDepartmentId { get; set; }
        public int? ForUserId { get; set; }
        public string DataType { get; set; }
        /// <summary>
        /// _DataType and _dataTypeString both forward to DataType, giving three names for one
        /// string.
        /// </summary>
        public string _DataType { get { return DataType; } set { DataType = value; } }
        public string _dataTypeString { get { return DataType; } set { DataType = value; } }
        public int DataTypeLength { get; set; }
        public string BPValue { get; set; }
        public DateTime? ValidUntil { get; set; }
        /// <summary>
        /// Nullable like ValidUntil itself, so null passes through and reads back as null rather
        /// than a default date.
        /// </summary>
        public DateTime? _validUntilDate { get { return ValidUntil; } set { ValidUntil = value; } }
        public bool IsSecured { get; set; }
        public string DepartmentName { get; set; }
        public string UserFullName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public int UsedIn { get; set; }
    }
}
