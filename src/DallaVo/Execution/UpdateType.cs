namespace DallaVo.Execution
{
    /// <summary>
    /// The frame phase that a manager registers for.
    /// </summary>
    public enum UpdateType
    {
        Update
    }

    /// <summary>
    /// What an update reports: go on updating, or done (no more updates).
    /// </summary>
    public enum UpdateState
    {
        Updating,
        Done
    }
}
