namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// Status of an automated test run or report; each value is the status's _key in z_dim_autotest_status.
    /// </summary>
    public enum AutoTestStatus
    {
        Unknown = -1,
        Reserved = 0,
        InProgress = 1,
        Success = 2,
        Failure = 3
    }
}
