namespace DallaVo.NotificationManagement
{
    /// <summary>
    /// A message that the notification manager schedules or sends.
    /// </summary>
    public interface INotification
    {
    }
}
