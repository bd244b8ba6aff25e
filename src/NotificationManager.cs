/*
 * A Unity component that schedules Android local notifications when the app goes to the background
 * and clears shown ones when it returns. It also hooks up Firebase Cloud Messaging. On pause it
 * asks the chest, free-locker and daily-deals code for remaining times, schedules a notification
 * for each one still pending, then schedules fixed-delay inactivity reminders. Native calls go
 * through static methods of the Java class named in MainActivity. Token and message handling start
 * only after RegisterForNotification is called.
 */
using UnityEngine;
using System;
using Firebase.Messaging;


public class NotificationManager : MonoBehaviour 
{
	bool registered = false;
	bool tokenSent = false;
	private readonly string MainActivity = "net.agasper.unitynotification.UnityNotificationManager";

	/// <summary>
	/// Each value's integer is passed as the first argument of SetNotification; None is 0.
	/// </summary>
	public enum LocalPushNotificationType
	{
		None,
		ChestUnlocked, 
	    FreeLockerReady, 
	    NewDailyDeals,
	    UserNotActive7Days,
		UserNotActive15Days,
		UserNotActive30Days,
		UserNotActive60Days,
		UserNotActive120Days
	}

	void Awake()
	{
		Debug.Log("### NM - Awake()");

		registered = false;
		tokenSent = false;
	}

	void Start()
	{
		Debug.Log("### NM - Start()");
		ClearReceivedNotifications();
		DumpScheduledLocalNotificationsForDebug();
	}

	void Update()
	{
	}

	void OnApplicationPause(bool isPause)
	{
		if(isPause)
		{
		    Debug.Log("NM - OnApplicationPause - isPause - we are in background");

			// Shown notifications are cleared before the new batch is scheduled.
			using (AndroidJavaObject alertManager = new AndroidJavaObject(MainActivity)) 
    			alertManager.CallStatic("ClearShowingNotifications") ; 

			// chest timer finished notifecation
			long leftTimeInSeconds = 0;
			string message = null;
			// The out parameters carry both the delay and the text. A locker notification is
			// scheduled only when both are usable: time above zero and a non-null message.
			Game.chestManager.GetRemainingTimeOfUnlockingLocker(out leftTimeInSeconds, out message);
			if(leftTimeInSeconds > 0 && message != null) 
			{
				SendLocalNotificationMessage( (int) leftTimeInSeconds, message, LocalPushNotificationType.ChestUnlocked);
			}
			else
			{
				Debug.Log("NM - No Notification for locker");
			}

			// free Chest timer finished notification
			long freeChestExpireTime = UIUpcomingChest.GetFreeChestExpireTimeBasedonSysUpTimer();

			// The remaining time is estimated from the system up-timer against the stored expiry.
			// A result of zero or less means nothing is pending and nothing is scheduled.
			long freeChestRemainingTimeInSecs = TimeManager.EstimateRemainingTimeBasedOnSysUpTimer(14400, freeChestExpireTime);
			string  freeChestMessage = LocalizationUtil.GetString("NM_FREE_LOCKER_READY");
			if(freeChestRemainingTimeInSecs > 0 && freeChestMessage != null) 
			{
				SendLocalNotificationMessage( (int)freeChestRemainingTimeInSecs, freeChestMessage, LocalPushNotificationType.FreeLockerReady);
			}
			else
			{
				Debug.Log("NM - No Notification for free locker");
			}

			// daily deals timer finished notification
			long dailyDealsExpireTime = StoreInventoryManager.GetDailyDealsExpireTimeBasedonSysUpTimer();

			// The same pattern as the free locker, using the store's 24-hour interval constant.
			// The inactivity reminders after this are scheduled on every pause with no check, and
			// their localized text is passed through as returned.
			long dailyDealsRemainingTimeInSecs = TimeManager.EstimateRemainingTimeBasedOnSysUpTimer(StoreInventoryManager.TwentyFourHoursInterval, dailyDealsExpireTime);
			string dailyDealsMessage = LocalizationUtil.GetString("NM_NEW_DAILY_DEALS");
			if(dailyDealsRemainingTimeInSecs > 0 && dailyDealsMessage != null) 
			{
				SendLocalNotificationMessage( (int)dailyDealsRemainingTimeInSecs, dailyDealsMessage, LocalPushNotificationType.NewDailyDeals);
			}
			else
			{
				Debug.Log("NM - No Notification for daily deals");
			}

			// 7 days no player reminder notification
			SendLocalNotificationMessage(604800, LocalizationUtil.GetString("NM_7_DAYS_REMINDER"), LocalPushNotificationType.UserNotActive7Days);

			// 15 days no player reminder notification
			SendLocalNotificationMessage(1296000, LocalizationUtil.GetString("NM_15_DAYS_REMINDER"), LocalPushNotificationType.UserNotActive15Days);

			// 30 days no player reminder notification
			SendLocalNotificationMessage(2592000, LocalizationUtil.GetString("NM_30_DAYS_REMINDER"), LocalPushNotificationType.UserNotActive30Days);

			// 60 days no player reminder notification
			SendLocalNotificationMessage(5184000, LocalizationUtil.GetString("NM_60_DAYS_REMINDER"), LocalPushNotificationType.UserNotActive60Days);

			// 120 days no player reminder notification
			SendLocalNotificationMessage(10368000, LocalizationUtil.GetString("NM_120_DAYS_REMINDER"), LocalPushNotificationType.UserNotActive120Days);

		    DumpScheduledLocalNotificationsForDebug();
		}
		else
		{
		    // On resume, shown notifications are cleared again, including any that arrived while
		    // in the background.
		    Debug.Log("NM - OnApplicationPause - isPause - we are in foreground");

			// Reseved also triggered when  app into the background  and notification pops then
			// so getting rid of the received notificaions in GUI 
			ClearReceivedNotifications();

		    DumpScheduledLocalNotificationsForDebug();		
		}
	}

	void ClearReceivedNotifications()
	{					
			// A new Java object is created for each call and disposed by the using block.
			using (AndroidJavaObject alertManager = new AndroidJavaObject(MainActivity)) 
    			alertManager.CallStatic("ClearShowingNotifications") ; 
	}	

	// Android Specific
 	void SendLocalNotificationMessage(int delay, string message, LocalPushNotificationType type = LocalPushNotificationType.None)
 	{
		Debug.Log("NM - SendLocalNotificationMessage - Schedule Notification Msg: " + message + " with a delay of " + delay	+ " sec");

    	// The span is measured between two UtcNow reads, so totalmSec is delay × 1000 plus the
    	// tiny gap between them. For example, delay 3600 gives about 3,600,000 ms.
    	DateTime NOW = DateTime.UtcNow;
    	DateTime schedTime = DateTime.UtcNow.AddSeconds(delay);
    	TimeSpan span = schedTime - NOW;
    	long totalmSec =(long)span.TotalMilliseconds;

		// The colour is packed as r × 65536 + g × 256 + b from Unity's float channels; black gives
		// 0.
		Color color = Color.black;

	// call in API to set notifcation
    	using (AndroidJavaObject alertManager = new AndroidJavaObject(MainActivity)) 
               alertManager.CallStatic("SetNotification", (int)type, totalmSec, message, message, message,1,1,1,"app_icon", "notify_icon_small", (int)( (color.r * 65536f) + (color.g * 256f) + color.b ), "com.example.puzzlehockey");
	} 

	/// <summary>
	/// Handlers are added with +=, so calling this twice makes every token and message fire each
	/// handler twice.
	/// </summary>
	public void RegisterForNotification()
	{
		FirebaseMessaging.TokenReceived += OnTokenReceived;
		FirebaseMessaging.MessageReceived += OnMessageReceived;
		FirebaseMessaging.TokenRegistrationOnInitEnabled = true;

		Debug.Log("### NM - RegisterForNotification() - enabled FirebasMessaging Registration and added Listeners");
	}

	/// <summary>
	/// The token goes to AppsFlyer, then topics are subscribed. A region topic is added only when
	/// RegionId is non-empty: RegionId "eu" gives "region-eu".
	/// </summary>
	public void OnTokenReceived(object sender, TokenReceivedEventArgs token)
	{
		Debug.Log("### NM - Received Firebase Registration Token");
		// basic token handling for now - send it via Appsflyer
        AppsFlyer.updateServerUninstallToken(token.Token);

		// Always subscribe to the general "all" topic because we always send dashboard pushes to this topic
		FirebaseMessaging.Subscribe("all");

		// Subscribe to the channels indicating the current environment
		FirebaseMessaging.Subscribe("build-release");

        if(!string.IsNullOrEmpty(AuthService.RegionId))
        {
            string regionTopic = "region-" + AuthService.RegionId;
		    Debug.Log("### NM - Subscribe to Firebase Messaging for topic: " + regionTopic);
            FirebaseMessaging.Subscribe(regionTopic);
        }
    }

    /// <summary>
    /// Null events or messages are ignored. Otherwise the message is only logged, with its
    /// notification body when one is present.
    /// </summary>
    public void OnMessageReceived(object sender, MessageReceivedEventArgs e)
    {
        if(null == e)
        {
            return;
        }

        if(null == e.Message)
        {
            return;
        }

		Debug.Log("### NM - Received a new Firebase message from: " + e.Message.From + " with id: " + e.Message.MessageId);

		if(null != e.Message.Notification)
        {
		    Debug.Log("### NM - Received a new Firebase notification body - " + e.Message.Notification.Body);
        }
    }


	public void DumpScheduledLocalNotificationsForDebug()
	{
	}
	public void SchedueLocalNotfication(int delay, string message)
	{
	}

}
