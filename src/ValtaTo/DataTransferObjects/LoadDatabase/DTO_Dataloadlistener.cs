using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A listener as a row of the load database's DataLoadListener table.
    /// </summary>
    public class DTO_Dataloadlistener
    {
        public int? Id { get; set; }
        public string Guid { get; set; }
        public string Available { get; set; }
    }
}
