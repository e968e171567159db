using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A status change posted for one form row (dataObjectId) by formUser.
    /// </summary>
    public class DTO_FormsEngineFormStatus
    {
        public int dataObjectId { get; set; }
        public int formStatus { get; set; }
        public string formComment { get; set; }
        public string commentHighLight { get; set; }
        public string workflowProcName { get; set; }
        public DTO_User formUser { get; set; }
        public bool isReadOnly { get; set; }
    }
}
