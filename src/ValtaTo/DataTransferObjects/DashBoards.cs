namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// The special dashboard ids: -1 authoring, -2 My Stuff, -4 Shared with me.
    /// </summary>
    public enum DashBoards
    {
        MY_AUTHORED_DASHBOARD = -1,
        MY_STUFF = -2,
        SHARED_WITH_ME = -4
    }
}
