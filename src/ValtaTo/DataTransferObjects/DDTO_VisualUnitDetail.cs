using System;
using System.Collections.Generic;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A report detail ready to run, with user-setting values and any single-value report it uses.
    /// </summary>
    public class DDTO_VisualUnitDetail : DTO_VisualUnitDetail
    {
        public List<DTO_MetaDataUserAttribute> MetaDataUserAttribute { get; set; }
        public DTO_MetaDataValue MetaDataValue { get; set; }
        public DTO_VisualUnit SVUName { get; set; }
        public DDTO_RunVisualUnitResult SVUResult { get; set; }
    }
}
