using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// Base of the objects returned through the API.
    /// </summary>
    public class DTO_Api
    {
    }
}
