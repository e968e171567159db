using System;
using System.Collections.Generic;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A user's values for one metadata field, with their display texts.
    /// </summary>
    public class DTO_UserAttribute
    {
        public int MetaDataId { get; set; }
        public string FieldName { get; set; }
        public List<int> KeyValues { get; set; }
        public bool managerAttribute { get; set; }
        public bool showInUserSettings { get; set; }
        public List<DTO_FilterValue> displaytextandkeyset { get; set; }
    }
}
