/*
 * Keeps static start times per event name for AnalyticsTracker's duration fields, holds the
 * previous scene name across scene loads, and starts DevToDev with an app ID, a secret and the
 * application version.
 */
using DevToDev;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Manager
{
	public class DevToDevController : MonoBehaviour
	{
		private static readonly Dictionary<string, DateTime> EventStartTimes = new Dictionary<string, DateTime>();
		public static string PrevSceneName = "none";

		public static void StartTrackTimeFor(string eventName)
		{
			if(!EventStartTimes.ContainsKey(eventName))
				EventStartTimes.Add(eventName, DateTime.Now);
		}

		public static string GetTimeFor(string eventName)
		{
			if(EventStartTimes.ContainsKey(eventName))
			{
				TimeSpan interval = DateTime.Now.Subtract(EventStartTimes[eventName]);
				// Removing the entry makes each timing read once, after which the same name can be
				// started again.
				EventStartTimes.Remove(eventName);
				return string.Format("{0:D2} : {1:D2}", (int) interval.TotalMinutes, interval.Seconds);
			}

			return "00 : 00";
		}

		public static void Init()
		{
			Analytics.Initialize("YOUR_DEVTODEV_APP_ID", "YOUR_DEVTODEV_SECRET");
			Analytics.ApplicationVersion = Application.version;
		}
	}
}
