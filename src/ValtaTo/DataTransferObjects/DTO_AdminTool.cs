using System;
using System.Collections.Generic;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// An admin tool (an AdminTools row) with the parameters of its stored procedure.
    /// </summary>
    public class DTO_AdminTool
    {
        public int Id { get; set; }
        public string Guid { get; set; }
        public string ToolSPName { get; set; }
        public string ToolDescription { get; set; }
        public bool Available { get; set; }
        public int AccessType { get; set; }
        public string DiscoverHelpText { get; set; }
        public string DisplayName { get; set; }
        public List<DTO_AdminToolParam> ParamList { get; set; }
    }
}
