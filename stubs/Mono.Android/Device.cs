// Stand-in for an Android device: boots one app assembly with a data folder, reads its manifest and
// resources, runs its main (UI) thread and worker threads, keeps the activity stack, the screen
// (views, dialogs, toasts, notifications, sounds), the browser and Play Store, the push service,
// and takes a person's touches, the page's script and the push server's messages.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Webkit;
using Android.Widget;

namespace StandIn
{
	public class Device
	{
		public static Device Current { get; private set; }
		public static readonly XNamespace A = "http://schemas.android.com/apk/res/android";

		public Assembly App { get; private set; }
		public string AppDir { get; private set; }
		public string DataDir { get; private set; }
		public string Package { get; private set; }
		public string VersionName { get; private set; }
		public Type ResourceType { get; private set; }
		public bool Online = true;
		public bool PlayStore = true;
		public readonly List<Activity> Stack = new List<Activity> ();
		public readonly List<AlertDialog> Dialogs = new List<AlertDialog> ();
		public readonly List<string> Toasts = new List<string> ();
		public readonly List<string> Opened = new List<string> ();
		public readonly List<string> Sounds = new List<string> ();
		public readonly List<string> Logcat = new List<string> ();
		public readonly List<Exception> Crashes = new List<Exception> ();
		public readonly SortedDictionary<int, Notification> Notifications = new SortedDictionary<int, Notification> ();
		public readonly List<PendingIntent> PendingIntents = new List<PendingIntent> ();
		public readonly Dictionary<string, Dictionary<string, string>> Cookies = new Dictionary<string, Dictionary<string, string>> ();
		public readonly PowerManager Power = new PowerManager ();
		public Android.Media.MediaPlayer Music;
		public (Result Code, Intent Data) HostResult;

		readonly Dictionary<int, (string Kind, string Name)> _ids = new Dictionary<int, (string, string)> ();
		readonly Dictionary<string, string> _strings = new Dictionary<string, string> ();
		readonly List<(string Name, string Kind, string[] Actions)> _components = new List<(string, string, string[])> ();
		readonly BlockingCollection<Action> _queue = new BlockingCollection<Action> ();
		readonly Thread _main;
		int _pending;
		int _registrations;
		int _soundsShown;

		#region Boot

		public static Device Boot (Assembly app, string dataDir)
		{
			Current?.Shutdown ();
			return Current = new Device (app, dataDir);
		}

		Device (Assembly app, string dataDir)
		{
			App = app;
			AppDir = Path.GetDirectoryName (app.Location);
			DataDir = Directory.CreateDirectory (dataDir).FullName;
			var manifest = XDocument.Load (Path.Combine (AppDir, "Properties", "AndroidManifest.xml")).Root;
			Package = (string)manifest.Attribute ("package");
			VersionName = (string)manifest.Attribute (A + "versionName");
			foreach (var c in manifest.Descendants ().Where (e => e.Name == "receiver" || e.Name == "service" || e.Name == "activity"))
				_components.Add (((string)c.Attribute (A + "name"), c.Name.LocalName,
					c.Descendants ("action").Select (e => (string)e.Attribute (A + "name")).ToArray ()));
			ResourceType = app.GetType (Package + ".Resource");
			foreach (var kind in ResourceType.GetNestedTypes ())
				foreach (var f in kind.GetFields ().Where (f => f.FieldType == typeof (int)))
					_ids[(int)f.GetValue (null)] = (kind.Name.ToLowerInvariant (), f.Name);
			foreach (var s in XDocument.Load (Path.Combine (AppDir, "Resources", "values", "Strings.xml")).Root.Elements ("string"))
				_strings[(string)s.Attribute ("name")] = s.Value;
			_main = new Thread (Loop) { IsBackground = true, Name = "main" };
			_main.Start ();
			Application.Context = new Application ();
		}

		public void Shutdown ()
		{
			if (_queue.IsAddingCompleted) return;
			Run (() => { while (Top != null) Remove (Top); });
			_queue.CompleteAdding ();
		}

		#endregion

		#region Threads

		void Loop ()
		{
			foreach (var action in _queue.GetConsumingEnumerable ())
				Guard ("main", action);
		}

		void Guard (string thread, Action action)
		{
			try {
				action ();
			} catch (Exception e) {
				// A crash is recorded and printed, and the thread moves on to its next action,
				// whereas on Android an uncaught exception ends the app's process.
				if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
				lock (Crashes) Crashes.Add (e);
				Print (string.Format ("E/AndroidRuntime: FATAL EXCEPTION: {0}: {1}", thread, e));
			} finally {
				Interlocked.Decrement (ref _pending);
			}
		}

		public bool IsMainThread { get { return Thread.CurrentThread == _main; } }

		public void Post (Action action)
		{
			Interlocked.Increment (ref _pending);
			_queue.Add (action);
		}

		public void Worker (string name, Action action)
		{
			Interlocked.Increment (ref _pending);
			new Thread (() => Guard (name, action)) { IsBackground = true, Name = name }.Start ();
		}

		/// <summary>Waits until the main thread's queue and every worker are done.</summary>
		public void Idle (int timeoutMs = 20000)
		{
			var sw = System.Diagnostics.Stopwatch.StartNew ();
			while (Volatile.Read (ref _pending) > 0 && sw.ElapsedMilliseconds < timeoutMs)
				Thread.Sleep (5);
		}

		public void Run (Action action)
		{
			Post (action);
			Idle ();
		}

		public void Print (string line)
		{
			lock (Logcat) {
				Logcat.Add (line);
				Console.WriteLine (line);
			}
		}

		#endregion

		#region Resources

		public string Name (int id)
		{
			// Throws a plain Throwable with the NotFoundException text, whereas Android throws
			// Resources.NotFoundException.
			if (!_ids.TryGetValue (id, out var n)) throw new Java.Lang.Throwable (string.Format ("android.content.res.Resources$NotFoundException: Resource ID #0x{0:x}", id));
			return n.Name;
		}

		public int Id (string kind, string name)
		{
			return _ids.First (p => p.Value.Kind == kind && p.Value.Name == name).Key;
		}

		public string GetString (int id)
		{
			return _strings[Name (id)];
		}

		/// <summary>"@string/x" gives the string x, "@+id/x" the name x, anything else stays.</summary>
		public string Resolve (string value)
		{
			if (value == null || !value.StartsWith ("@")) return value;
			var name = value.Substring (value.IndexOf ('/') + 1);
			return value.StartsWith ("@string/") ? _strings[name] : name;
		}

		public string RawPath (int id)
		{
			var name = Name (id);
			var dir = Path.Combine (AppDir, "Resources", "raw");
			return Directory.GetFiles (dir, name + ".*").FirstOrDefault ()
				?? throw new Java.Lang.Throwable ("android.content.res.Resources$NotFoundException: raw/" + name);
		}

		public XElement Xml (string folder, int id)
		{
			var dir = Path.Combine (AppDir, "Resources", folder);
			return XDocument.Load (Directory.GetFiles (dir, Name (id) + ".*").Single ()).Root;
		}

		public string AndroidId {
			get {
				var file = Path.Combine (DataDir, "android_id");
				lock (_strings)
					if (!File.Exists (file)) File.WriteAllText (file, Guid.NewGuid ().ToString ("N").Substring (0, 16));
				return File.ReadAllText (file);
			}
		}

		#endregion

		#region Activities

		public Activity Top { get { return Stack.LastOrDefault (); } }

		/// <summary>Starts the launcher activity, or brings the running app to the front.</summary>
		public void Launch ()
		{
			if (Stack.Count > 0) {
				Resume ();
				return;
			}
			var launcher = App.GetTypes ().Single (t => t.GetCustomAttribute<ActivityAttribute> ()?.MainLauncher == true);
			StartActivity (null, new Intent (Application.Context, launcher), -1);
		}

		public void StartActivity (Context from, Intent intent, int request)
		{
			var type = intent.Component;
			if (type == null) {
				var url = intent.Data?.ToString ();
				// An intent with no component is never matched against the app's intent filters.
				// Only a VIEW with a URL opens, in the browser or Play Store, whereas Android
				// resolves the intent against every installed activity's filters.
				if (intent.Action != Intent.ActionView || url == null || url.StartsWith ("market:") && !PlayStore)
					throw new ActivityNotFoundException ("No Activity found to handle " + intent);
				lock (Opened) Opened.Add (url);
				Print ((url.StartsWith ("market:") ? "Play Store" : "Browser") + " opened: " + url);
				return;
			}
			Post (() => Start (from as Activity, intent, request, type));
		}

		void Start (Activity caller, Intent intent, int request, Type type)
		{
			var attr = type.GetCustomAttribute<ActivityAttribute> ();
			// SingleTask and SingleInstance start a new instance just as Multiple does, whereas
			// Android brings an existing instance to the front.
			var singleTop = attr?.LaunchMode == Android.Content.PM.LaunchMode.SingleTop || intent.Flags.HasFlag (ActivityFlags.SingleTop);
			var existing = Stack.LastOrDefault (a => a.GetType () == type);
			// With ClearTop but without SingleTop, the existing activity stays and a new instance
			// is started above it, whereas Android finishes the existing one and recreates it.
			if (existing != null && intent.Flags.HasFlag (ActivityFlags.ClearTop))
				while (Top != existing) Remove (Top);
			if (singleTop && Top != null && Top.GetType () == type) {
				Print ("ActivityManager: new intent for " + type.Name);
				Top.DoPause ();
				Top.DoNewIntent (intent);
				Top.DoResume ();
				return;
			}
			var prev = Top;
			prev?.DoPause ();
			var activity = (Activity)Activator.CreateInstance (type);
			activity.Intent = intent;
			activity.Caller = caller;
			activity.Request = request;
			activity.Title = Resolve (attr?.Label) ?? type.Name;
			Stack.Add (activity);
			Print ("ActivityManager: start " + type.Name);
			activity.DoCreate ();
			if (Top == activity && !activity.IsFinishing) activity.DoResume ();
			var prevAttr = prev?.GetType ().GetCustomAttribute<ActivityAttribute> ();
			if (prev != null && prevAttr != null && prevAttr.NoHistory) Remove (prev);
		}

		/// <summary>Ends an activity; its caller gets the result before it resumes.</summary>
		public void Remove (Activity activity)
		{
			var wasTop = Top == activity;
			if (!Stack.Remove (activity)) return;
			if (activity.Resumed) activity.DoPause ();
			activity.DoDestroy ();
			Dialogs.RemoveAll (d => d.Owner == activity);
			Print ("ActivityManager: destroyed " + activity.GetType ().Name);
			if (activity.Request >= 0) {
				if (activity.Caller != null && Stack.Contains (activity.Caller))
					activity.Caller.DoActivityResult (activity.Request, activity.ResultCode, activity.ResultData);
				else
					HostResult = (activity.ResultCode, activity.ResultData);
			}
			if (wasTop && Top != null && !Top.Resumed) Top.DoResume ();
		}

		public void Recreate (Activity activity)
		{
			var i = Stack.IndexOf (activity);
			if (i < 0) return;
			if (activity.Resumed) activity.DoPause ();
			activity.DoDestroy ();
			// The fresh instance gets no Caller or Request, so a result it sets never reaches the
			// caller, whereas Android keeps the recreated activity's result target.
			var fresh = (Activity)Activator.CreateInstance (activity.GetType ());
			fresh.Intent = activity.Intent;
			fresh.Title = activity.Title;
			Stack[i] = fresh;
			Print ("ActivityManager: recreate " + fresh.GetType ().Name);
			fresh.DoCreate ();
			if (Top == fresh) fresh.DoResume ();
		}

		/// <summary>Hands an activity the result of a flow that the platform ran for it.</summary>
		public void SendResult (Activity activity, int request, Result code, Intent data)
		{
			Post (() => activity.DoActivityResult (request, code, data));
		}

		#endregion

		#region Services and broadcasts

		public Java.Lang.Object SystemService (string name)
		{
			switch (name) {
			case Context.ConnectivityService: return new Android.Net.ConnectivityManager ();
			case Context.PowerService: return Power;
			case Context.NotificationService: return new NotificationManager ();
			}
			return null;
		}

		public void StartService (Intent intent)
		{
			if (intent.ClassName != null) {
				var type = _components.Any (c => c.Kind == "service" && c.Name == intent.ClassName) ? App.GetType (intent.ClassName) : null;
				if (type == null) {
					Print ("ActivityManager: unable to start service " + intent.ClassName);
					return;
				}
				// Each intent gets a new IntentService instance on its own thread, with intents
				// run one at a time through the lock on the type, whereas Android handles queued
				// intents in turn on one worker thread of a single instance while it runs.
				Worker ("IntentService[" + type.Name + "]", () => {
					lock (type) ((IntentService)Activator.CreateInstance (type)).HandleIntent (intent);
				});
			} else if (intent.Action == "com.google.android.c2dm.intent.REGISTER" || intent.Action == "com.google.android.c2dm.intent.UNREGISTER") {
				Worker ("GCM", () => Register (intent));
			} else {
				Print ("ActivityManager: no service for " + intent);
			}
		}

		/// <summary>The push service: answers REGISTER and UNREGISTER with a REGISTRATION broadcast.</summary>
		void Register (Intent request)
		{
			var answer = new Intent ("com.google.android.c2dm.intent.REGISTRATION");
			if (!(request.Extras.Get ("app") is PendingIntent)) {
				answer.PutExtra ("error", "MISSING_APP");
			} else if (!Online) {
				answer.PutExtra ("error", "SERVICE_NOT_AVAILABLE");
			} else if (request.Action.EndsWith ("UNREGISTER")) {
				answer.PutExtra ("unregistered", Package);
			} else if (request.GetStringExtra ("sender") == null) {
				answer.PutExtra ("error", "INVALID_SENDER");
			} else {
				answer.PutExtra ("registration_id", string.Format ("APA91b{0}-{1}", Interlocked.Increment (ref _registrations), Guid.NewGuid ().ToString ("N")));
			}
			Print ("GCM: " + answer);
			SendBroadcast (answer);
		}

		/// <summary>Delivers the intent to each receiver that the manifest names for its action.</summary>
		public void SendBroadcast (Intent intent)
		{
			foreach (var c in _components.Where (c => c.Kind == "receiver" && c.Actions.Contains (intent.Action)))
				Post (() => ((BroadcastReceiver)Activator.CreateInstance (App.GetType (c.Name))).OnReceive (Application.Context, intent));
		}

		#endregion

		#region A person's touches, the page's script and the push server

		public View Content { get { return Top?.Content; } }

		public IEnumerable<View> Views (View root = null)
		{
			root = root ?? Content;
			if (root == null) yield break;
			yield return root;
			if (root is ViewGroup group)
				foreach (var child in group.Children.ToList ())
					foreach (var v in Views (child)) yield return v;
		}

		public WebView CurrentWebView { get { return Views ().OfType<WebView> ().LastOrDefault (v => v.Visibility != ViewStates.Gone); } }

		public View Find (string idName)
		{
			return Views ().FirstOrDefault (v => v.Id != View.NoId && _ids.TryGetValue (v.Id, out var n) && n.Name == idName);
		}

		public void Link (string url)
		{
			Run (() => {
				var view = CurrentWebView;
				view.Hit = new WebView.HitTestResult { Type = HitTestResult.SrcAnchorType };
				if (!view.WebViewClient.ShouldOverrideUrlLoading (view, url)) view.LoadUrl (url);
				view.Hit = null;
			});
		}

		public void Open (string url)
		{
			Run (() => {
				var view = CurrentWebView;
				var transport = new WebView.WebViewTransport ();
				var msg = new Android.OS.Message { Obj = transport, Target = () => transport.WebView?.LoadUrl (url) };
				view.WebChromeClient.OnCreateWindow (view, false, true, msg);
			});
		}

		public void Close ()
		{
			Run (() => CurrentWebView.WebChromeClient.OnCloseWindow (CurrentWebView));
		}

		public void PageConsole (string text)
		{
			Run (() => CurrentWebView.WebChromeClient.OnConsoleMessage (new ConsoleMessage (text, CurrentWebView.Url, 1)));
		}

		/// <summary>The page calls ROEDroid.name(args) on the JavaBridge thread; gives what it returns.</summary>
		public object Js (string name, params string[] args)
		{
			WebView view = null;
			Run (() => view = CurrentWebView);
			var (target, method) = view.Bridge (name);
			var ps = method.GetParameters ();
			var values = ps.Select ((p, i) => i >= args.Length ? null
				: p.ParameterType == typeof (int) ? int.Parse (args[i])
				: p.ParameterType == typeof (bool) ? bool.Parse (args[i])
				: (object)new Java.Lang.String (args[i])).ToArray ();
			object result = null;
			var bridge = new Thread (() => Guard ("JavaBridge", () => result = method.Invoke (target, values)));
			Interlocked.Increment (ref _pending);
			bridge.Start ();
			bridge.Join ();
			Idle ();
			if (method.ReturnType != typeof (void)) Print (string.Format ("ROEDroid.{0} returned {1}", name, result));
			return result;
		}

		/// <summary>The page's web database needs size bytes.</summary>
		public void DatabaseQuota (long size)
		{
			Run (() => {
				var view = CurrentWebView;
				view.WebChromeClient.OnExceededDatabaseQuota (view.Url, "db", view.Database.Quota, size, view.Database.Quota + view.AppCache.Quota, view.Database);
			});
		}

		/// <summary>The page's app cache needs size bytes.</summary>
		public void AppCacheQuota (long size)
		{
			Run (() => {
				var view = CurrentWebView;
				view.WebChromeClient.OnReachedMaxAppCacheSize (size, view.Database.Quota + view.AppCache.Quota, view.AppCache);
			});
		}

		public void Tap ()
		{
			Run (() => {
				CurrentWebView.DispatchTouch (new MotionEvent (MotionEventActions.Down));
				CurrentWebView.DispatchTouch (new MotionEvent (MotionEventActions.Up));
			});
		}

		public void Push (IDictionary<string, string> extras)
		{
			var intent = new Intent ("com.google.android.c2dm.intent.RECEIVE");
			foreach (var e in extras) intent.PutExtra (e.Key, e.Value);
			SendBroadcast (intent);
			Idle ();
		}

		public void TapNotification (int id)
		{
			Run (() => {
				if (!Notifications.TryGetValue (id, out var n)) {
					Print ("no notification " + id);
					return;
				}
				if (n.Flags.HasFlag (NotificationFlags.AutoCancel)) Notifications.Remove (id);
				n.ContentIntent?.Send ();
			});
		}

		public void PressButton (bool positive)
		{
			Run (() => {
				var dialog = Dialogs.LastOrDefault (d => d.Owner == Top);
				if (dialog == null) return;
				Dialogs.Remove (dialog);
				(positive ? dialog.Positive : dialog.Negative).Handler?.Invoke (dialog, new DialogClickEventArgs (positive ? -1 : -2));
			});
		}

		public void OptionsMenu (string item)
		{
			Run (() => {
				var menu = CurrentMenu;
				if (item == null) {
					foreach (var i in menu.Items) Print (string.Format ("menu: {0} \"{1}\"", Name (i.ItemId), i.Title));
					return;
				}
				var chosen = menu.Items.FirstOrDefault (i => Name (i.ItemId) == item);
				if (chosen == null) Print ("menu: no item " + item);
				else Top.OnOptionsItemSelected (chosen);
			});
		}

		/// <summary>The top activity's options menu: built once, and again only after InvalidateOptionsMenu.</summary>
		public Menu CurrentMenu {
			get {
				// The value OnCreateOptionsMenu returns is ignored, so its items are listed and
				// can be chosen even when it returns false, whereas Android then shows no menu.
				if (Top.OptionsMenu == null) Top.OnCreateOptionsMenu (Top.OptionsMenu = new Menu ());
				return Top.OptionsMenu;
			}
		}

		public void Key (string name)
		{
			var code = Enum.Parse<Keycode> (name, true);
			// What OnKeyDown returns is ignored, so an unhandled Back key leaves the activity
			// open, whereas Android's default handling finishes it.
			Run (() => Top.OnKeyDown (code, new KeyEvent (KeyEventActions.Down, code)));
		}

		public void TypeText (string id, string text)
		{
			Run (() => ((TextView)Find (id)).Text = text);
		}

		public void Click (string id)
		{
			Run (() => ((Button)Find (id)).PerformClick ());
		}

		/// <summary>The launcher asks the activity that the manifest registers for CREATE_SHORTCUT, as a home screen does.</summary>
		public void Shortcut ()
		{
			var name = _components.First (c => c.Kind == "activity" && c.Actions.Contains ("android.intent.action.CREATE_SHORTCUT")).Name;
			StartActivity (null, new Intent (Application.Context, App.GetType (name)), 0);
			Idle ();
			var data = HostResult.Data;
			Print (string.Format ("shortcut: {0} name:{1} icon:{2} intent:{3}", HostResult.Code, data?.GetStringExtra (Intent.ExtraShortcutName),
				(data?.Extras.Get (Intent.ExtraShortcutIconResource) as Intent.ShortcutIconResource)?.ResourceName, data?.Extras.Get (Intent.ExtraShortcutIntent)));
		}

		public void Pause () { Run (() => Top?.DoPause ()); }

		public void Resume () { Run (() => { if (Top != null && !Top.Resumed) Top.DoResume (); }); }

		public void Quit () { Run (() => { while (Top != null) Remove (Top); }); }

		#endregion

		#region Screen

		public string Screen ()
		{
			var sb = new StringBuilder ();
			Run (() => {
				sb.AppendLine ("== screen: " + (Top == null ? "home" : Top.GetType ().Name + " \"" + Top.Title + "\""));
				foreach (var v in Views ()) {
					var depth = 0;
					for (var p = v.Parent; p != null; p = p.Parent) depth++;
					sb.Append (new string (' ', 2 * depth + 2)).Append (v.GetType ().Name);
					if (v.Id != View.NoId) sb.Append (" #").Append (_ids.TryGetValue (v.Id, out var n) ? n.Name : v.Id.ToString ());
					sb.Append (" ").Append (v.Visibility);
					if (v is TextView t) sb.Append (" \"").Append (t.Text).Append ("\"");
					if (v is ProgressBar pb) sb.Append (" progress=").Append (pb.Progress);
					if (v is WebView w) sb.Append (" url=").Append (w.Url).Append (" title=\"").Append (w.Title).Append ("\"")
						.Append (w.Scripts.Count > 0 ? " last-js=" + w.Scripts.Last () : "");
					sb.AppendLine ();
				}
				foreach (var d in Dialogs.Where (d => d.Owner == Top))
					sb.AppendLine (string.Format ("  dialog \"{0}\": {1} [{2}] [{3}]", d.Title, d.Message, d.Positive.Text, d.Negative.Text));
				foreach (var t in Toasts) sb.AppendLine ("  toast: " + t);
				Toasts.Clear ();
				foreach (var n in Notifications)
					sb.AppendLine (string.Format ("  notification {0}: \"{1}\" {2} defaults:{3} flags:{4}", n.Key, n.Value.Title, n.Value.Text, n.Value.Defaults, n.Value.Flags));
				lock (Sounds) foreach (var s in Sounds.Skip (_soundsShown)) sb.AppendLine ("  played: " + s);
				_soundsShown = Sounds.Count;
				if (Music != null) sb.AppendLine (string.Format ("  music: {0} playing:{1} looping:{2}", Music.Name, Music.IsPlaying, Music.Looping));
				foreach (var w in Power.Locks.Where (l => l.IsHeld)) sb.AppendLine ("  wake lock held: " + w.Tag);
			});
			return sb.ToString ();
		}

		#endregion
	}
}
