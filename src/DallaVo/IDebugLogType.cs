namespace DallaVo
{
    /// <summary>
    /// Marks a type as a source of debug log entries.
    /// </summary>
    public interface IDebugLogType
    {
    }
}
