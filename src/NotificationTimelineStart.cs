/*
 * Notification object marking a timeline's start, carrying that timeline's id.
 */
using DallaVo.NotificationManagement;

public class NotificationTimelineStart : INotification {

	public string timelineId;

	public NotificationTimelineStart( string id ) {
		timelineId = id;
	}
}
