/*
 * Schedules and cancels Android local notifications from a singleton that persists across scenes.
 * Pausing the app schedules a reminder for the next free chest, and resuming cancels every pending
 * notification. The come-back reminder replaces all pending notifications with a single one set a
 * day ahead. Each scheduled notification gets a distinct id from a static counter.
 */
#pragma warning disable 219
#pragma warning disable 414


using System;
using Area730.Notifications;
using UnityEngine;

public class NotificationManager : MonoBehaviour
{
	/// <summary>
	/// Incremented on every Schedule call; it starts again at zero each time the process starts.
	/// </summary>
	private static int _androidId = 0;
	private static NotificationManager s_Instance = null;
	public static string m_NotificationToken = string.Empty;

	public static NotificationManager Instance
	{
		get { return s_Instance; }
	}

	//   Create the instance of the script if not already existing
	
	private bool CreateSingleton()
	{
		// A second copy destroys its whole game object, and Awake then stops, so the first
		// instance stays in place.
		if (s_Instance != null)
		{
			Destroy(gameObject);
			return false;
		}

		ToolKit.DontDestroyOnLoad(gameObject);

		s_Instance = this;

		return true;
	}

	
	private void Awake()
	{
		if(!CreateSingleton())
		{
			return;
		}
	}

	public void ScheduleComeBackNotifications ()
	{
		// Everything pending is cancelled first, so a chest reminder set earlier is dropped; one
		// day is 86400 seconds.
		CancelScheduledNotifications();
		Schedule(GetDaysInSeconds(1), "Come back today to get double XP for a day!", "NONE", 1);
		UnityEngine.Debug.Log("ComeBackNotifications local notification scheduled");
	}

	public void ScheduleAllLocalNotifications(bool clear)
	{
		if (clear)
		{
			CancelScheduledNotifications();
		}
		ScheduleFreeChestLocalNotification();
	}

	public void ScheduleFreeChestLocalNotification()
	{
		TimeSpan nextChestTime = FreeChestManager.GetChestNotificationSchedule();
		// Only a chest time in the future is scheduled; a past or zero time means no reminder.
		if (nextChestTime.TotalSeconds > 0 && nextChestTime != TimeSpan.Zero)
		{
			Schedule((Int32)nextChestTime.TotalSeconds, "Free chests available, Sir!", "NONE", 1);
		}
	}

	void OnApplicationPause(bool bPause)
	{
		if (bPause)
		{
			TimeSpan nextChestTime = FreeChestManager.nextChestReceiveTime - DateTime.UtcNow;
			if (nextChestTime.TotalSeconds > 0)
			{
				Schedule((Int32)nextChestTime.TotalSeconds, "Free chest available", "NONE", 1);
			}
		}
		else
		{
			// Resuming removes all pending notifications, including the chest reminder set when
			// the app paused.
			Instance.CancelScheduledNotifications();
		}
	}

	private int GetDaysInSeconds(int days)
	{
		return days*24*60*60;
	}
	
	private void OnDestroy()
	{
		if (s_Instance == this)
		{
			s_Instance = null;
		}
	}

	public void Schedule(Int32 seconds, string text, string group = "NONE", int badgecount = 1)
	{
		string notificationTitle = Application.productName;
		string notificationMessage = text;
		// The seconds become the delay; for example, 3700 gives 1 hour 1 minute 40 seconds.
		var timespan = new TimeSpan(0, 0, seconds);
		var builder = new NotificationBuilder(_androidId++, notificationTitle, notificationMessage);
		builder
				.setTicker("New notification arrived!")
				.setDefaults(1)
				.setAlertOnlyOnce(true)
				.setDelay(timespan)
				.setRepeating(false)
				.setAutoCancel(true)
				.setSmallIcon("notify_icon_small")
				.setLargeIcon("notify_icon_large");

		var notification = builder.build();
		AndroidNotifications.scheduleNotification(notification);
		UnityEngine.Debug.Log("NOTIFICATION - Schedule notification: Scheduled notification " + seconds + "s from now. Group: " + group + ". Text: " + text);
	}

	private void ResetIconBadgeNumber ()
	{
	}

	public void CancelScheduledNotifications()
	{
		AndroidNotifications.cancelAll();
		UnityEngine.Debug.Log("NOTIFICATION - Cancelled all scheduled local notifications");
	}
	
	public void AddScheduledNotifications()
	{
	   ScheduleComeBackNotifications(); 
	}

	public void CancelScheduledNotificationsByGroup(string group)
	{
	}

	public void ClearReceivedNotifications()
	{
		UnityEngine.Debug.Log("NOTIFICATION - " + name + ": Clearing all received notifications");
		// This clears notifications that were already shown, whereas CancelScheduledNotifications
		// drops pending ones.
		AndroidNotifications.clearAll();
		UnityEngine.Debug.Log("NOTIFICATION - " + name + ": Cleared all received notifications");
	}
}
