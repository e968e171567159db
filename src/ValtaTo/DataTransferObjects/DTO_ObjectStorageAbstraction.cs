using System;
using ValtaTo.Utilities;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A stored object (ALObjects row); the file name is a GUID plus an extension.
    /// </summary>
    public class DTO_ObjectStorageAbstraction
    {
        public int Id { get; set; }
        public string filename { get; set; }
        public string fromFile { get; set; }
        public long originalFileSize { get; set; }
        public Guid guid { get; set; }
        public Helper.FunctionalModule functionalmodule { get; set; }
        public string functionalmodulestring { get; set; }
    }
}
