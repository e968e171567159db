namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// Status of a leave request, stored as a number in LMS_Request.fk_RequestStatus.
    /// </summary>
    public enum LeaveRequestStatus
    {
        submitted
    }
}
