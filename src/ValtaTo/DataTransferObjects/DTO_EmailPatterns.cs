using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// An available e-mail pattern from dim_emailpatterns.
    /// </summary>
    public class DTO_EmailPatterns
    {
        public int _key { get; set; }
        public string FriendlyName { get; set; }
    }
}
