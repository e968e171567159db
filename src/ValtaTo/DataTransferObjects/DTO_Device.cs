using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A mobile device registered to a user (a row of Device).
    /// </summary>
    public class DTO_Device
    {
        public int Id { get; set; }
        public string DeviceId { get; set; }
        public int DeviceType { get; set; }
        public int RegisteredTo { get; set; }
        public string GcmId { get; set; }
        public string AppVersion { get; set; }
    }
}
