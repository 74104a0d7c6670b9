using System;
using UnityEngine;

/// <summary>
/// Defaults for notification info
/// </summary>
[Serializable]
public class NotificationInfoDefaults
{

	/// <summary>
	/// Notification timing and percentage structure class.
	/// </summary>
	[Serializable]
	public class NotificationInfo
	{
		/// <summary>
		/// Trigger time (in minutes).
		/// </summary>
		public int triggerTimeInMinutes;
		/// <summary>
		/// The trigger percentage (as a percentage ie 0-100).
		/// </summary>
		public int triggerPercentage;

		/// <summary>
		/// Creates an instance of the notification info.
		/// </summary>
		/// <param name="triggerTimeInMinutes">Trigger time (in minutes).</param>
		/// <param name="triggerPercentage">The trigger percentage (as a percentage ie 0-100).</param>
		public NotificationInfo(int triggerTimeInMinutes, int triggerPercentage)
		{
			// Neither value is clamped, so a negative time or a percentage outside 0-100 is kept
			// as passed. The defaults below fire at 1, 2 and 5 hours, then at 1, 2, 5, 7, 14, 30
			// and 90 days, each at 30 percent. Day entries are days * 60 * 24 minutes: one day is
			// 1440 and 90 days is 129600. Field initialisers only set values for new instances;
			// values already serialised on an asset replace them when it loads.
			this.triggerTimeInMinutes = triggerTimeInMinutes;
			this.triggerPercentage = triggerPercentage;
		}
	}

	/// <summary>
	/// 1st Notification Info
	/// </summary>
	public NotificationInfo notification01
		= new NotificationInfo(60, 30);

	/// <summary>
	/// 2nd Notification Info
	/// </summary>
	public NotificationInfo notification02
	 = new NotificationInfo(120, 30);

	/// <summary>
	/// 3rd Notification Info
	/// </summary>
	public NotificationInfo notification03
		= new NotificationInfo(300, 30);

	/// <summary>
	/// 4th Notification Info
	/// </summary>
	public NotificationInfo notification04
		= new NotificationInfo(1 * 60 * 24, 30);

	/// <summary>
	/// 5th Notification Info
	/// </summary>
	public NotificationInfo notification05
	  = new NotificationInfo(2 * 60 * 24, 30);

	/// <summary>
	/// 6th Notification Info
	/// </summary>
	public NotificationInfo notification06
	  = new NotificationInfo(5 * 60 * 24, 30);

	/// <summary>
	/// 7th Notification Info
	/// </summary>
	public NotificationInfo notification07
	  = new NotificationInfo(7 * 60 * 24, 30);

	/// <summary>
	/// 8th Notification Info
	/// </summary>
	public NotificationInfo notification08
	  = new NotificationInfo(14 * 60 * 24, 30);

	/// <summary>
	/// 9th Notification Info
	/// </summary>
	public NotificationInfo notification09
	  = new NotificationInfo(30 * 60 * 24, 30);

	/// <summary>
	/// 10th Notification Info
	/// </summary>
	public NotificationInfo notification10
	  = new NotificationInfo(90 * 60 * 24, 30);

}
