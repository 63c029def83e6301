// Stand-in for Android's application framework (Android.App, Android.Content, Android.Content.PM):
// activities, services, receivers, intents, dialogs, notifications and shared preferences, all run
// by the stand-in device (StandIn.Device).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Android.OS;
using Android.Views;
using Android.Widget;
using StandIn;

namespace Android.App
{
	[AttributeUsage (AttributeTargets.Class)]
	public class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public string Icon { get; set; }
		public string Theme { get; set; }
		public bool MainLauncher { get; set; }
		public bool NoHistory { get; set; }
		public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }
		public Android.Content.PM.LaunchMode LaunchMode { get; set; }
	}

	public enum Result { Canceled = 0, Ok = -1, FirstUser = 1 }

	public class Application : Android.Content.Context
	{
		public static Android.Content.Context Context { get; internal set; }
	}

	public class Activity : Android.Content.Context
	{
		public Android.Content.Intent Intent { get; set; }
		public string Title { get; set; }
		public bool IsFinishing { get; private set; }
		internal bool Resumed;
		internal View Content;
		internal Activity Caller;
		internal int Request = -1;
		internal Result ResultCode = Result.Canceled;
		internal Android.Content.Intent ResultData;
		internal Menu OptionsMenu;

		protected virtual void OnCreate (Bundle savedInstanceState) { }
		protected virtual void OnResume () { }
		protected virtual void OnPause () { }
		protected virtual void OnDestroy () { }
		protected virtual void OnNewIntent (Android.Content.Intent intent) { }
		protected virtual void OnActivityResult (int requestCode, Result resultCode, Android.Content.Intent data) { }
		public virtual bool OnCreateOptionsMenu (IMenu menu) { return true; }
		public virtual bool OnOptionsItemSelected (IMenuItem item) { return false; }
		public virtual bool OnKeyDown (Keycode keyCode, KeyEvent e) { return false; }

		/// <summary>
		/// OnCreate always gets a null bundle here, even after Recreate, whereas Android hands a
		/// recreated activity the state saved before it was destroyed.
		/// </summary>
		internal void DoCreate () { OnCreate (null); }
		internal void DoResume () { Resumed = true; OnResume (); }
		internal void DoPause () { if (Resumed) { Resumed = false; OnPause (); } }
		internal void DoDestroy () { OnDestroy (); }
		internal void DoNewIntent (Android.Content.Intent intent) { OnNewIntent (intent); }
		internal void DoActivityResult (int request, Result code, Android.Content.Intent data) { OnActivityResult (request, code, data); }

		public LayoutInflater LayoutInflater { get { return new LayoutInflater (this); } }
		public MenuInflater MenuInflater { get { return new MenuInflater (this); } }

		public void SetContentView (int layoutResID)
		{
			Content = LayoutInflater.Inflate (layoutResID, null);
		}

		public T FindViewById<T> (int id) where T : View
		{
			return Content?.FindViewById<T> (id);
		}

		public void StartActivityForResult (Type type, int requestCode)
		{
			Device.Current.StartActivity (this, new Android.Content.Intent (this, type), requestCode);
		}

		public void SetResult (Result resultCode) { ResultCode = resultCode; }

		public void SetResult (Result resultCode, Android.Content.Intent data)
		{
			ResultCode = resultCode;
			ResultData = data;
		}

		public void Finish ()
		{
			IsFinishing = true;
			Device.Current.Post (() => Device.Current.Remove (this));
		}

		public void Recreate ()
		{
			Device.Current.Post (() => Device.Current.Recreate (this));
		}

		public void RunOnUiThread (Java.Lang.IRunnable action)
		{
			if (Device.Current.IsMainThread) action.Run ();
			else Device.Current.Post (action.Run);
		}

		/// <summary>
		/// Does nothing here, so no context menu is ever shown, whereas Android shows the
		/// activity's context menu on a long press of the view.
		/// </summary>
		public void RegisterForContextMenu (View view) { }

		public void InvalidateOptionsMenu () { OptionsMenu = null; }
	}

	public abstract class Service : Android.Content.Context { }

	public abstract class IntentService : Service
	{
		protected abstract void OnHandleIntent (Android.Content.Intent intent);

		internal void HandleIntent (Android.Content.Intent intent) { OnHandleIntent (intent); }
	}

	public class DialogClickEventArgs : EventArgs
	{
		public DialogClickEventArgs (int which) { Which = which; }
		public int Which { get; private set; }
	}

	public class AlertDialog : Java.Lang.Object
	{
		public string Title, Message;
		public int Icon;
		public Activity Owner;
		public (string Text, EventHandler<DialogClickEventArgs> Handler) Positive, Negative;

		public class Builder
		{
			readonly AlertDialog _dialog = new AlertDialog ();

			public Builder (Android.Content.Context context) { _dialog.Owner = context as Activity; }
			public Builder SetMessage (string message) { _dialog.Message = message; return this; }
			public Builder SetTitle (string title) { _dialog.Title = title; return this; }
			public Builder SetIcon (int iconId) { _dialog.Icon = iconId; return this; }

			public Builder SetPositiveButton (string text, EventHandler<DialogClickEventArgs> handler)
			{
				_dialog.Positive = (text, handler);
				return this;
			}

			public Builder SetNegativeButton (string text, EventHandler<DialogClickEventArgs> handler)
			{
				_dialog.Negative = (text, handler);
				return this;
			}

			public AlertDialog Show ()
			{
				Device.Current.Dialogs.Add (_dialog);
				Device.Current.Print (string.Format ("AlertDialog: \"{0}\" {1}", _dialog.Title, _dialog.Message));
				return _dialog;
			}
		}
	}

	[Flags]
	public enum PendingIntentFlags { OneShot = 0x40000000, CancelCurrent = 0x10000000, UpdateCurrent = 0x8000000 }

	public class PendingIntent : Java.Lang.Object, IParcelable
	{
		public bool Activity { get; private set; }
		public int RequestCode { get; private set; }
		public Android.Content.Intent Intent { get; private set; }

		public static PendingIntent GetBroadcast (Android.Content.Context context, int requestCode, Android.Content.Intent intent, PendingIntentFlags flags)
		{
			return Get (false, requestCode, intent, flags);
		}

		public static PendingIntent GetActivity (Android.Content.Context context, int requestCode, Android.Content.Intent intent, PendingIntentFlags flags)
		{
			return Get (true, requestCode, intent, flags);
		}

		/// <summary>An existing PendingIntent for an equal intent (extras aside) is returned as it is.</summary>
		static PendingIntent Get (bool activity, int requestCode, Android.Content.Intent intent, PendingIntentFlags flags)
		{
			var all = Device.Current.PendingIntents;
			lock (all) {
				var found = all.FirstOrDefault (p => p.Activity == activity && p.RequestCode == requestCode && p.Intent.FilterEquals (intent));
				// UpdateCurrent here drops the existing PendingIntent and returns a new one,
				// whereas Android keeps the existing one and replaces its extras. OneShot is
				// ignored, so a PendingIntent can be sent any number of times.
				if (found != null && (flags & (PendingIntentFlags.UpdateCurrent | PendingIntentFlags.CancelCurrent)) == 0) return found;
				all.Remove (found);
				found = new PendingIntent { Activity = activity, RequestCode = requestCode, Intent = intent };
				all.Add (found);
				return found;
			}
		}

		public void Send ()
		{
			if (Activity) Device.Current.StartActivity (null, Intent, -1);
			else Device.Current.SendBroadcast (Intent);
		}
	}

	[Flags]
	public enum NotificationFlags { ShowLights = 1, OngoingEvent = 2, AutoCancel = 16 }

	[Flags]
	public enum NotificationDefaults { All = -1, Sound = 1, Vibrate = 2, Lights = 4 }

	public class Notification : Java.Lang.Object
	{
		public int Icon;
		public string TickerText, Title, Text;
		public long When;
		public PendingIntent ContentIntent;
		public NotificationFlags Flags;
		public NotificationDefaults Defaults;

		public Notification (int icon, string tickerText, long when)
		{
			Icon = icon;
			TickerText = tickerText;
			When = when;
		}

		public void SetLatestEventInfo (Android.Content.Context context, string contentTitle, string contentText, PendingIntent contentIntent)
		{
			Title = contentTitle;
			Text = contentText;
			ContentIntent = contentIntent;
		}
	}

	public class NotificationManager : Java.Lang.Object
	{
		public void Notify (int id, Notification notification)
		{
			lock (Device.Current.Notifications) Device.Current.Notifications[id] = notification;
			Device.Current.Print (string.Format ("NotificationManager: notify {0} \"{1}\" {2}", id, notification.Title, notification.Text));
		}
	}
}

namespace Android.Content
{
	public enum FileCreationMode { Private = 0 }

	[Flags]
	public enum ActivityFlags { ClearTop = 0x4000000, SingleTop = 0x20000000 }

	public abstract class Context : Java.Lang.Object
	{
		public const string ConnectivityService = "connectivity";
		public const string PowerService = "power";
		public const string NotificationService = "notification";

		public Context ApplicationContext { get { return Android.App.Application.Context; } }
		public string PackageName { get { return Device.Current.Package; } }
		public PM.ApplicationInfo ApplicationInfo { get { return new PM.ApplicationInfo { PackageName = PackageName }; } }
		public PM.PackageManager PackageManager { get { return new PM.PackageManager (); } }
		public ContentResolver ContentResolver { get { return new ContentResolver (); } }

		public Java.Lang.Object GetSystemService (string name) { return Device.Current.SystemService (name); }
		public string GetString (int resId) { return Device.Current.GetString (resId); }
		public void StartService (Intent service) { Device.Current.StartService (service); }
		public void StartActivity (Intent intent) { Device.Current.StartActivity (this, intent, -1); }
		public void StartActivity (Type type) { StartActivity (new Intent (this, type)); }

		public Java.IO.File GetDir (string name, FileCreationMode mode)
		{
			return new Java.IO.File (Directory.CreateDirectory (Path.Combine (Device.Current.DataDir, "app_" + name)).FullName);
		}

		public ISharedPreferences GetSharedPreferences (string name, FileCreationMode mode)
		{
			// Preferences are stored as JSON in shared_prefs/name.json and read from disk on every
			// get, whereas Android keeps an XML file and one cached instance per name.
			return new SharedPreferences (Path.Combine (Directory.CreateDirectory (Path.Combine (Device.Current.DataDir, "shared_prefs")).FullName, name + ".json"));
		}
	}

	public class ContentResolver : Java.Lang.Object { }

	public class ActivityNotFoundException : Java.Lang.Throwable
	{
		public ActivityNotFoundException (string message) : base (message) { }
	}

	public class Intent : Java.Lang.Object, IParcelable
	{
		public const string ActionView = "android.intent.action.VIEW";
		public const string ExtraShortcutIntent = "android.intent.extra.shortcut.INTENT";
		public const string ExtraShortcutName = "android.intent.extra.shortcut.NAME";
		public const string ExtraShortcutIconResource = "android.intent.extra.shortcut.ICON_RESOURCE";

		public string Action { get; set; }
		public Android.Net.Uri Data { get; set; }
		public Type Component { get; set; }
		public string ClassName { get; private set; }
		public ActivityFlags Flags { get; set; }
		public Bundle Extras { get; } = new Bundle ();

		public Intent () { }
		public Intent (string action) { Action = action; }
		public Intent (string action, Android.Net.Uri uri) { Action = action; Data = uri; }
		public Intent (Context packageContext, Type type) { Component = type; }

		public Intent PutExtra (string name, string value) { Extras.Put (name, value); return this; }
		public Intent PutExtra (string name, IParcelable value) { Extras.Put (name, value); return this; }
		public string GetStringExtra (string name) { return Extras.Get (name) as string; }
		public Intent SetFlags (ActivityFlags flags) { Flags = flags; return this; }
		public Intent SetAction (string action) { Action = action; return this; }
		public Intent SetClassName (Context packageContext, string className) { ClassName = className; return this; }

		public bool FilterEquals (Intent other)
		{
			return other != null && Action == other.Action && Data?.ToString () == other.Data?.ToString () && Component == other.Component && ClassName == other.ClassName;
		}

		public override string ToString ()
		{
			return string.Format ("Intent {{ act={0} dat={1} cmp={2} flg={3} extras={4} }}", Action, Data, Component?.Name ?? ClassName, Flags, Extras);
		}

		public class ShortcutIconResource : Java.Lang.Object, IParcelable
		{
			public string PackageName { get; set; }
			public string ResourceName { get; set; }

			public static ShortcutIconResource FromContext (Context context, int resourceId)
			{
				return new ShortcutIconResource { PackageName = context.PackageName, ResourceName = context.PackageName + ":drawable/" + Device.Current.Name (resourceId) };
			}
		}
	}

	public abstract class BroadcastReceiver : Java.Lang.Object
	{
		public abstract void OnReceive (Context context, Intent intent);

		/// <summary>Only ordered broadcasts carry a result, and the device sends none.</summary>
		public void SetResult (Android.App.Result code, string data, Bundle extras) { }
	}

	public interface ISharedPreferencesEditor
	{
		ISharedPreferencesEditor PutString (string key, string value);
		ISharedPreferencesEditor PutBoolean (string key, bool value);
		ISharedPreferencesEditor PutFloat (string key, float value);
		bool Commit ();
	}

	public interface ISharedPreferences
	{
		ISharedPreferencesEditor Edit ();
		string GetString (string key, string defValue);
		bool GetBoolean (string key, bool defValue);
		float GetFloat (string key, float defValue);
	}

	/// <summary>Preferences kept as JSON in a file under the device's data folder.</summary>
	class SharedPreferences : ISharedPreferences, ISharedPreferencesEditor
	{
		static readonly object Lock = new object ();
		readonly string _file;
		readonly Dictionary<string, object> _changes = new Dictionary<string, object> ();

		public SharedPreferences (string file) { _file = file; }

		Dictionary<string, JsonElement> Read ()
		{
			lock (Lock)
				return File.Exists (_file) ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>> (File.ReadAllText (_file)) : new Dictionary<string, JsonElement> ();
		}

		JsonElement? Value (string key) { return Read ().TryGetValue (key, out var v) ? v : (JsonElement?)null; }

		public ISharedPreferencesEditor Edit () { return new SharedPreferences (_file); }
		public string GetString (string key, string defValue) { return Value (key)?.GetString () ?? defValue; }
		public bool GetBoolean (string key, bool defValue) { return Value (key)?.GetBoolean () ?? defValue; }
		public float GetFloat (string key, float defValue) { return Value (key)?.GetSingle () ?? defValue; }
		public ISharedPreferencesEditor PutString (string key, string value) { _changes[key] = value; return this; }
		public ISharedPreferencesEditor PutBoolean (string key, bool value) { _changes[key] = value; return this; }
		public ISharedPreferencesEditor PutFloat (string key, float value) { _changes[key] = value; return this; }

		/// <summary>
		/// Always returns true or throws on a write error, whereas Android's commit returns false
		/// when the write fails.
		/// </summary>
		public bool Commit ()
		{
			lock (Lock) {
				var all = Read ().ToDictionary (p => p.Key, p => (object)p.Value);
				foreach (var c in _changes)
					if (c.Value == null) all.Remove (c.Key); else all[c.Key] = c.Value;
				File.WriteAllText (_file, JsonSerializer.Serialize (all));
			}
			return true;
		}
	}
}

namespace Android.Content.PM
{
	public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1 }

	public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }

	[Flags]
	public enum PackageInfoFlags { MetaData = 128 }

	public class ApplicationInfo : Java.Lang.Object
	{
		public string PackageName { get; set; }
	}

	public class PackageInfo : Java.Lang.Object
	{
		public string VersionName { get; set; }
	}

	public class PackageManager : Java.Lang.Object
	{
		public PackageInfo GetPackageInfo (string packageName, PackageInfoFlags flags)
		{
			// An unknown package throws a plain Throwable whose message names
			// NameNotFoundException, whereas Android throws PackageManager.NameNotFoundException,
			// so a catch of that type never matches here.
			if (packageName != Device.Current.Package) throw new Java.Lang.Throwable ("NameNotFoundException: " + packageName);
			return new PackageInfo { VersionName = Device.Current.VersionName };
		}
	}
}
