using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// Viewer types of reports that notification emails treat apart.
    /// </summary>
    public enum HLViewerType
    {
        SurgeonReport
    }
}
