using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A listener of a customer, as a row of the Listener table.
    /// </summary>
    public class DTO_DataLoadListener
    {
        public int Id { get; set; }
        public string Guid { get; set; }
        public string Name { get; set; }
        public string CustomerGuid { get; set; }
        public string Available { get; set; }
        public DateTime CreatedOn { get; set; }
        public bool Crypto { get; set; }
    }
}
