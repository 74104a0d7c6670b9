/*
 * Notification object marking a timeline's end, carrying that timeline's id.
 */
using DallaVo.NotificationManagement;

public class NotificationTimelineEnd : INotification {

	public string timelineId;

	public NotificationTimelineEnd( string id ) {
		timelineId = id;
	}
}
