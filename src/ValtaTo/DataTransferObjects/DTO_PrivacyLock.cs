using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A workspace's resolved privacy setting.
    /// </summary>
    public class DTO_PrivacyLock
    {
    }
}
