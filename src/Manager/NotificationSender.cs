/*
 * Keeps a single scene-persistent object that schedules and cancels local Android notifications
 * through the SimpleAndroidNotifications plugin. ScheduleNotification does nothing while the
 * settings popup reports notifications switched off. Each notification gets a random id and fires
 * after the given delay in seconds. It plays a sound without vibration or light and shows a green
 * bell small icon plus the app icon.
 */
using System;
using Assets.SimpleAndroidNotifications;
using DG.Tweening;
using UI;
using UnityEngine;
using UnityEngine.UI;
using NotificationManager = Assets.SimpleAndroidNotifications.NotificationManager;

namespace Manager
{
    public class NotificationSender : MonoBehaviour
    {
        public static NotificationSender Instance;

        private string nTitle;
        private string nBody;
        private int nWaitSeconds;

        /// <summary>
        /// The first instance persists across scenes; duplicates destroy themselves.
        /// </summary>
        void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
                DontDestroyOnLoad(Instance.gameObject);
            }
            else
            {
                Destroy(gameObject);
            }
        }

        public void ScheduleNotification(string title, string message, int seconds)
        {
	        if(SettingsPopup.IsNotificationsOff)
		        return;
	        
            var notificationParams = new NotificationParams
            {
                Id = UnityEngine.Random.Range(0, Int32.MaxValue),
                Delay = TimeSpan.FromSeconds(seconds),
                Title = title,
                Message = message,
                Ticker = message,
                Sound = true,
                Vibrate = false,
                Light = false,
                SmallIcon = NotificationIcon.Bell,
                SmallIconColor = new Color(0, 0.5f, 0),
                LargeIcon = "app_icon"
            };
            NotificationManager.SendCustom(notificationParams);
        }

        /// <summary>
        /// Cancels every notification sent through the plugin, including ones not yet shown.
        /// </summary>
        public void ClearNotifications()
        {
	        NotificationManager.CancelAll();
        }
    }
}
