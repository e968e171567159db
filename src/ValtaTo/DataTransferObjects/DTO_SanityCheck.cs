using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A table, view or synonym that set-up found, with the database that holds it.
    /// </summary>
    public class DTO_SanityCheck
    {
        public string TableName { get; set; }
        public string DatabaseName { get; set; }
    }
}
