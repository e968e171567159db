using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A selectable value of a metadata field; the FriendlyName column fills DisplayText.
    /// </summary>
    public class DTO_MetaDataValue
    {
        public int MetaDataId { get; set; }
        public string DisplayText { get; set; }
        public string FriendlyName { get { return DisplayText; } set { DisplayText = value; } }
        public int KeyValue { get; set; }
        public string SqlFilter { get; set; }
    }
}
