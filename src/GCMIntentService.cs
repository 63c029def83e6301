/*
 * Runs the C2DM push flow. It asks the platform service to register or unregister the app and
 * handles the intents that come back. GCMBroadcastReceiver passes each received intent to Run,
 * which acquires a shared partial wake lock and redirects the intent to this service.
 * OnHandleIntent then passes registration results to Settings and turns incoming messages into
 * status-bar notifications, releasing the lock in a finally block. Each Run is matched by one
 * OnHandleIntent, so acquisitions and releases balance.
 */
using System;
using System.Linq;
using System.Text;

using Android.App;
using Android.Content;
using Android.Runtime;
using Android.OS;

namespace com.evrenia.roedroid
{
	class GCMIntentService : IntentService
	{
		private static object LOCK = new GCMIntentService();
		/// <summary>
		/// This one lock is shared by every Run and OnHandleIntent call: it is created once under
		/// LOCK, acquired once per delivered intent and released once per handled intent.
		/// </summary>
		private static PowerManager.WakeLock wakeLock;

		public static void RegisterForNotifications(Context context, bool on)
		{
			if (on)
			{
				Register(context);
			}
			else
			{
				Unregister(context);
			}
		}

		private static void Register(Context context)
		{
			Log.Info("ROEIntentService", "Register");
			
			Intent reg = new Intent("com.google.android.c2dm.intent.REGISTER");
			// The app extra is a PendingIntent that the platform uses to identify the calling
			// application.
			reg.PutExtra("app", PendingIntent.GetBroadcast(context, 0, new Intent(), PendingIntentFlags.OneShot));
			reg.PutExtra("sender", CONFIG.SENDER_ID);
			context.StartService(reg);
		}

		private static void Unregister(Context context)
		{
			Log.Info("ROEIntentService", "Unregister");
			
			Intent reg = new Intent("com.google.android.c2dm.intent.UNREGISTER");
			reg.PutExtra("app", PendingIntent.GetBroadcast(context, 0, new Intent(), 0));
			context.StartService(reg);
		}

		/// <summary>
		/// LOCK guards only the creation of the wake lock; Acquire runs after the lock block.
		/// </summary>
		public static void Run(Context context, Intent intent)
		{
			lock (LOCK)
			{
				if (wakeLock == null)
				{
					// This is where we initialize the wake lock as necessary.
					var pm = (PowerManager)context.GetSystemService(Context.PowerService);
					
					wakeLock = pm.NewWakeLock(WakeLockFlags.Partial, "roe_wakelock");
				}
			}

			wakeLock.Acquire();
			// Points the same intent at this service by its full type name, so its action and
			// extras reach OnHandleIntent unchanged.
			intent.SetClassName(context, typeof(GCMIntentService).ToString());
			context.StartService(intent);
		}

		/// <summary>
		/// Actions other than REGISTRATION and RECEIVE are ignored, but the wake lock is still
		/// released.
		/// </summary>
		protected override void OnHandleIntent(Intent intent)
		{
			Log.Info("ROEDroid", string.Format("OnHandleIntent:{0}", intent.Action));
			try {
				var action = intent.Action;
				
				if(action.Equals("com.google.android.c2dm.intent.REGISTRATION"))
				{
					this.HandleRegistration(intent);        
				}
				else if(action.Equals("com.google.android.c2dm.intent.RECEIVE"))
				{
					this.HandleMessage(intent);
				}
			}
			finally
			{
				lock (LOCK)
				{
					wakeLock.Release();
				}
			}
		}
		
		/// <summary>
		/// The three extras are checked separately, so one intent can trigger more than one branch;
		/// a registration id is stored through Settings.SetNotifications(true, id).
		/// </summary>
		void  HandleRegistration(Intent intent)
		{
			string registration = intent.GetStringExtra("registration_id");
			string error = intent.GetStringExtra("error");
			string unregistered = intent.GetStringExtra("unregistered");
			
			if(registration != null)
			{
				Log.Toast(string.Format("Registered: {0}", registration));
				Log.Event(Log.EventTypeEnum.NOTIF, this, string.Format("Registered: id:{0}",registration));
				Settings.SetNotifications(true, registration);
			}
			if(unregistered != null)
			{
				Log.Toast("Unregistered");
				Settings.SetNotifications(false, "");
				Log.Event(Log.EventTypeEnum.NOTIF, this, "Unregistered");
				Settings.SetNotifications(false, "");
			}
			if(error != null)
			{
				Log.Error(Log.ErrorClassEnum.NOTIF, this, "HandleRegistration", string.Format("Registration Failed: {0}", error));
				Log.Toast(string.Format("Registration Failed: {0}", error));
			}
		}
		
		/// <summary>
		/// A missing or malformed id gives id 0, and a missing or malformed sound gives no sound.
		/// Only errors from GenerateNotification are caught here.
		/// </summary>
		void HandleMessage(Intent intent)
		{
			// Extract the payload from the message
			string time = intent.GetStringExtra("time");  // current system time of cloud
			string title = intent.GetStringExtra("title");
			// Uses the ROE string resource as the title when the message has none.
			if (title == null) title = this.GetString(Resource.String.ROE);
			string msg = intent.GetStringExtra("msg");     // notification message
			string action = intent.GetStringExtra("action");
			int id; int.TryParse(intent.GetStringExtra("id"), out id);
			// Boolean.TryParse accepts "true" in any letter case, so "TRUE" turns sound on.
			bool sound; Boolean.TryParse(intent.GetStringExtra("sound"), out sound);
			string attacktime = intent.GetStringExtra("attacktime");
			try
			{
				GenerateNotification(action, id, title, msg, sound, attacktime);
			}
			catch (System.Exception ex)
			{
				Log.Error(Log.ErrorClassEnum.NOTIF, this, "GenerateNotification", ex);
			}
		}
		
		/// <summary>
		/// Builds a notification that opens MainActivity with the message's action and attacktime,
		/// then posts it under the given id.
		/// </summary>
		void GenerateNotification(string action, int id, string title, string text, bool sound, string attacktime)
		{
			Log.Info(this,
			         string.Format("GenerateNotification: action:{0} id:{1} title:{2} text:{3} sound:{4} attacktime:{5}",
			               action,
			               id,
			               title,
			               text,
			               sound,
			               attacktime
			         )
			);
			int icon = Resource.Drawable.icon;     // icon from resources
			// Milliseconds since the Unix epoch in UTC, the form Notification expects for its
			// time.
			TimeSpan ts = DateTime.UtcNow - new DateTime(1970,1,1,0,0,0);
			long when = (long)ts.TotalMilliseconds;
			
			var notificationManager            = (NotificationManager)GetSystemService(Context.NotificationService);
			Notification notification          = new Notification(icon, text, when);

			// intent to be launched when the user clicks the expanded notification
			Intent notificationIntent          = new Intent(this, typeof(MainActivity));
			// SingleTop with ClearTop brings an existing MainActivity to the front instead of
			// stacking a new one, and the action and extra carry the message's data to it.
			notificationIntent.SetFlags(ActivityFlags.SingleTop | ActivityFlags.ClearTop);
			notificationIntent.SetAction(action);
			notificationIntent.PutExtra("attacktime", attacktime);
			// One PendingIntent per notification id, and UpdateCurrent gives it this message's extras.
			PendingIntent contentIntent        = PendingIntent.GetActivity(this, id, notificationIntent, PendingIntentFlags.UpdateCurrent);

			notification.SetLatestEventInfo(this, title, text, contentIntent);
			// AutoCancel removes the notification once the user taps it.
			notification.Flags |= NotificationFlags.AutoCancel | NotificationFlags.ShowLights;

			if (sound)
			{
				// Defaults.All turns on the default sound, vibration and lights; with sound false,
				// none of these defaults is set.
				notification.Defaults = NotificationDefaults.All;
			}
			// Posting under an id that is already shown replaces that notification, so messages
			// with a missing id all share id 0 and overwrite one another.
			notificationManager.Notify(id, notification);
		}
	}
}
