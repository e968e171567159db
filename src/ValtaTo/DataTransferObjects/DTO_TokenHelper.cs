using System;
using System.Collections.Generic;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// The answer to a token request; statuscode 1 means success, 0 failure.
    /// </summary>
    public class DTO_TokenHelper
    {
        public int statuscode { get; set; }
        public string bucket { get; set; }
        public string username { get; set; }
        public bool crypto { get; set; }
        public List<DTO_Listener> listenerinfo { get; set; }
    }
}
