using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A URL looked up by key and context in URLLookupSettings.
    /// </summary>
    public class DTO_URLLookupSetting
    {
        public int Id { get; set; }
        public string URL { get; set; }
        public string lookupKey { get; set; }
        public string lookupContext { get; set; }
    }
}
