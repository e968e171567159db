/*
 * Holds a dimension's settings plus its field list. FilterSQL and SortBySQL are kept as raw SQL
 * text, and DisplayRows is a plain row count.
 */
using System;
using System.Collections.Generic;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A row of App_DimensionList: a table editable as a dimension, with its fields.
    /// </summary>
    public class DTO_AppDimension
    {
        public int Id { get; set; }
        public string Guid { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string TableName { get; set; }
        public bool Available { get; set; }
        public int AccessType { get; set; }
        public DateTime CreatedOn { get; set; }
        public DateTime LastUpdatedOn { get; set; }
        public string FilterSQL { get; set; }
        public string SortBySQL { get; set; }
        public int DisplayRows { get; set; }
        /// <summary>
        /// Stays null until a caller assigns it; nothing in this class creates the list.
        /// </summary>
        public List<DTO_AppDimensionField> AppDimensionFields { get; set; }
    }
}
