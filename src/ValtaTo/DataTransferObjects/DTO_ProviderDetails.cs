using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A provider row read from the provider table named by the metadata.
    /// </summary>
    public class DTO_ProviderDetails
    {
        public string ROLE { get; set; }
        public bool Available { get; set; }
    }
}
