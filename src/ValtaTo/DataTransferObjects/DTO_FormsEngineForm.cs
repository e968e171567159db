using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A form's configuration (MetaDataForms) with its layout; AdditionalJsFilestoList is the JSON list of extra script files.
    /// </summary>
    public class DTO_FormsEngineForm
    {
        public int FormConfigId { get; set; }
        public string Template { get; set; }
        public string TitleBgColor { get; set; }
        public string FormName { get; set; }
        public string TableName { get; set; }
        public string Description { get; set; }
        public string StatusTable_fk { get; set; }
        public string WorkFlowTable { get; set; }
        public string FilterOn { get; set; }
        public string FieldMapTable { get; set; }
        public string FieldAuditsTable { get; set; }
        public string SQLHelper { get; set; }
        public string AdditionalJsFilestoList { get; set; }
        public bool IsGlobal { get; set; }
        public bool IsSingleton { get; set; }
    }
}
