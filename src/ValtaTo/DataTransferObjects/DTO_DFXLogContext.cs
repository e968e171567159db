using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// The subject of a change written to z_DFX_ChangeLog.
    /// </summary>
    public class DTO_DFXLogContext
    {
        public string Subjectcontextstring { get; set; }
        public string Subjectcontextkey { get; set; }
    }
}
