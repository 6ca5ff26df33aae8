/*
 * Schedules a local Android notification whenever the app is paused and cancels all pending ones
 * when it resumes; the object persists across scene loads.
 */
using UnityEngine;
using System;
using Assets.SimpleAndroidNotifications;

public class Notify : MonoBehaviour
{
	/// <summary>
	/// Seconds from the pause until the notification fires.
	/// </summary>
	public double delay = 10;

	void Awake()
	{
		DontDestroyOnLoad(gameObject);
	}

	void OnApplicationPause(bool pause)
	{
		if(pause)
			Send();
		else
			Cancel();
	}

	void Send()
	{
		NotificationManager.SendWithAppIcon(TimeSpan.FromSeconds(delay), Localisation.GetString("t.notify.title"), Localisation.GetString("t.notify.message"), Color.white, NotificationIcon.Event);
	}

	public static void Cancel()
	{
		NotificationManager.CancelAll();
	}
}
