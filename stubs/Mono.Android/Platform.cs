// Stand-in for Android's OS, runtime, networking, media and logging classes (Android.OS,
// Android.Runtime, Android.Net, Android.Provider, Android.Media, Android.Util, Android.Graphics,
// Android.Resource) and for the Java classes they use (Java.*), run by StandIn.Device. JNIEnv finds
// only the Java classes that a stand-in registered: here the ad SDK's two classes, which record and
// print each call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using StandIn;

namespace Android.OS
{
	public interface IParcelable { }

	public enum BuildVersionCodes { Kitkat = 19 }

	public static class Build
	{
		public static class VERSION
		{
			/// <summary>
			/// SdkInt is fixed at Kitkat (19) in this stub, where Android reports the API level of
			/// the device it runs on.
			/// </summary>
			public static BuildVersionCodes SdkInt { get { return BuildVersionCodes.Kitkat; } }
			public static string Sdk { get { return ((int)SdkInt).ToString (); } }
		}
	}

	public class Bundle : Java.Lang.Object, IParcelable
	{
		readonly Dictionary<string, object> _map = new Dictionary<string, object> ();

		public void Put (string key, object value) { lock (_map) _map[key] = value; }
		public object Get (string key) { lock (_map) return _map.TryGetValue (key, out var v) ? v : null; }
		public override string ToString () { lock (_map) return "{" + string.Join (", ", _map.Select (p => p.Key + "=" + p.Value)) + "}"; }
	}

	public class Message : Java.Lang.Object
	{
		public Java.Lang.Object Obj { get; set; }
		internal Action Target;

		public void SendToTarget () { Device.Current.Post (Target); }
	}

	/// <summary>DoInBackground runs on a worker thread, OnPostExecute then on the main thread.</summary>
	public abstract class AsyncTask : Java.Lang.Object
	{
		protected abstract Java.Lang.Object DoInBackground (params Java.Lang.Object[] @params);
		protected virtual void OnPreExecute () { }
		protected virtual void OnPostExecute (Java.Lang.Object result) { }
		protected virtual void OnProgressUpdate (params Java.Lang.Object[] values) { }

		/// <summary>
		/// Android throws IllegalStateException when the same task is executed a second time; this
		/// stub has no such check and runs the task again.
		/// </summary>
		public AsyncTask Execute (params Java.Lang.Object[] @params)
		{
			OnPreExecute ();
			Device.Current.Worker ("AsyncTask", () => {
				var result = DoInBackground (@params);
				Device.Current.Post (() => OnPostExecute (result));
			});
			return this;
		}
	}

	public enum WakeLockFlags { Partial = 1 }

	public class PowerManager : Java.Lang.Object
	{
		internal readonly List<WakeLock> Locks = new List<WakeLock> ();

		/// <summary>
		/// The level and flags are ignored in this stub, where Android uses them to decide what the
		/// lock keeps awake.
		/// </summary>
		public WakeLock NewWakeLock (WakeLockFlags levelAndFlags, string tag)
		{
			var wakeLock = new WakeLock { Tag = tag };
			lock (Locks) Locks.Add (wakeLock);
			return wakeLock;
		}

		/// <summary>Reference counted: each Acquire needs one Release, and a Release too many throws.</summary>
		public class WakeLock : Java.Lang.Object
		{
			int _count;
			public string Tag { get; internal set; }
			public bool IsHeld { get { return _count > 0; } }

			public void Acquire () { Interlocked.Increment (ref _count); }

			public void Release ()
			{
				if (Interlocked.Decrement (ref _count) < 0) {
					Interlocked.Increment (ref _count);
					throw new Java.Lang.Throwable ("java.lang.RuntimeException: WakeLock under-locked " + Tag);
				}
			}
		}
	}
}

namespace Android.Runtime
{
	public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }

	public static class ResourceIdManager
	{
		static bool _done;

		/// <summary>Calls the app's Resource.UpdateIdValues once, which fills in libraries' ids.</summary>
		public static void UpdateIdValues ()
		{
			if (_done || Device.Current == null) return;
			_done = true;
			Device.Current.ResourceType.GetMethod ("UpdateIdValues")?.Invoke (null, null);
		}
	}

	public struct JValue
	{
		public readonly Java.Lang.Object Value;
		public JValue (Java.Lang.Object value) { Value = value; }
	}

	/// <summary>Finds only registered Java classes; the ad SDK's Settings and InsightsLogger are.</summary>
	public static class JNIEnv
	{
		static readonly List<(string Class, string Name, string Signature)> Methods = new List<(string, string, string)> {
			("com/facebook/Settings", "publishInstallAsync", "(Landroid/content/Context;Ljava/lang/String;)V"),
			("com/facebook/InsightsLogger", "logPurchase", "(Landroid/content/Context;Ljava/lang/String;Ljava/lang/String;Ljava/math/BigDecimal;Ljava/util/Currency;Landroid/os/Bundle;)V"),
		};
		static readonly List<string> Classes = Methods.Select (m => m.Class).ToList ();
		public static readonly List<string> Calls = new List<string> ();

		public static IntPtr FindClass (string classname)
		{
			var i = Classes.IndexOf (classname);
			if (i < 0) throw new Java.Lang.Throwable ("java.lang.NoClassDefFoundError: " + classname);
			return (IntPtr)(i + 1);
		}

		public static IntPtr GetStaticMethodID (IntPtr kls, string name, string signature)
		{
			var i = Methods.FindIndex (m => m.Class == Classes[(int)kls - 1] && m.Name == name && m.Signature == signature);
			if (i < 0) throw new Java.Lang.Throwable ("java.lang.NoSuchMethodError: " + name + signature);
			return (IntPtr)(i + 1);
		}

		/// <summary>
		/// This stub only records the call as text in Calls and prints it; no Java code runs.
		/// Android would invoke the static Java method.
		/// </summary>
		public static void CallStaticVoidMethod (IntPtr jclass, IntPtr jmethod, params JValue[] parms)
		{
			var m = Methods[(int)jmethod - 1];
			var call = string.Format ("{0}.{1}({2})", m.Class.Replace ('/', '.'), m.Name, string.Join (", ", parms.Select (p => p.Value is Android.Content.Context ? "context" : p.Value?.ToString ())));
			lock (Calls) Calls.Add (call);
			Device.Current.Print ("ad SDK: " + call);
		}
	}
}

namespace Android.Util
{
	public static class Log
	{
		/// <summary>
		/// Returns 0 in this stub, where Android returns the number of bytes written.
		/// </summary>
		public static int Info (string tag, string msg) { Print ("I", tag, msg); return 0; }
		public static int Error (string tag, string msg) { Print ("E", tag, msg); return 0; }

		static void Print (string level, string tag, string msg)
		{
			var line = string.Format ("{0}/{1}: {2}", level, tag, msg);
			if (Device.Current != null) Device.Current.Print (line); else Console.WriteLine (line);
		}
	}
}

namespace Android.Net
{
	public class NetworkInfo : Java.Lang.Object
	{
		public bool IsConnected { get; internal set; }
	}

	public class ConnectivityManager : Java.Lang.Object
	{
		/// <summary>Null while the device is offline, as with no default network.</summary>
		public NetworkInfo ActiveNetworkInfo { get { return Device.Current.Online ? new NetworkInfo { IsConnected = true } : null; } }
	}

	public class Uri : Java.Lang.Object
	{
		string _text;
		public static Uri Parse (string uriString) { return new Uri { _text = uriString }; }
		public override string ToString () { return _text; }
	}
}

namespace Android.Net.Http
{
	public enum SslErrorType { Notyetvalid = 0, Expired = 1, Idmismatch = 2, Untrusted = 3, DateInvalid = 4, Invalid = 5 }

	public class SslError : Java.Lang.Object
	{
		public SslError (SslErrorType error) { PrimaryError = error; }
		public SslErrorType PrimaryError { get; private set; }
	}
}

namespace Android.Provider
{
	public static class Settings
	{
		public static class Secure
		{
			public const string AndroidId = "android_id";

			/// <summary>The device's id, made once per data folder.</summary>
			public static string GetString (Android.Content.ContentResolver resolver, string name)
			{
				// Names other than AndroidId give null in this stub, where Android looks up the
				// named setting.
				return name == AndroidId ? Device.Current.AndroidId : null;
			}
		}
	}
}

namespace Android.Media
{
	public enum Stream { Music = 3 }

	/// <summary>Loads raw resources and shows on the device what plays.</summary>
	public class SoundPool : Java.Lang.Object
	{
		readonly List<string> _sounds = new List<string> ();
		bool _released;

		public SoundPool (int maxStreams, Stream streamType, int srcQuality) { }

		/// <summary>
		/// Loading is immediate here and the priority is ignored. On Android, loading is
		/// asynchronous, and a sound played before its load completes does not play.
		/// </summary>
		public int Load (Android.Content.Context context, int resId, int priority)
		{
			Device.Current.RawPath (resId);
			_sounds.Add (Device.Current.Name (resId));
			return _sounds.Count;
		}

		/// <summary>
		/// The priority, loop and rate arguments are ignored in this stub. Only the call is
		/// recorded, and no sound plays.
		/// </summary>
		public int Play (int soundID, float leftVolume, float rightVolume, int priority, int loop, float rate)
		{
			if (_released || soundID < 1 || soundID > _sounds.Count) return 0;
			var play = string.Format ("sound {0} {1} volume:{2:0.00}/{3:0.00}", soundID, _sounds[soundID - 1], leftVolume, rightVolume);
			lock (Device.Current.Sounds) Device.Current.Sounds.Add (play);
			Device.Current.Print ("SoundPool: " + play);
			return Device.Current.Sounds.Count;
		}

		public void Release ()
		{
			_released = true;
			Device.Current.Print ("SoundPool: released");
		}
	}

	public class MediaPlayer : Java.Lang.Object
	{
		public string Name { get; private set; }
		public bool IsPlaying { get; private set; }
		public bool Looping { get; set; }
		bool _released;

		public static MediaPlayer Create (Android.Content.Context context, int resid)
		{
			Device.Current.RawPath (resid);
			return new MediaPlayer { Name = Device.Current.Name (resid) };
		}

		public void SetAudioStreamType (Stream streamtype) { }

		/// <summary>
		/// Start is refused only after Release. Android also refuses it after Stop until the player
		/// is prepared again.
		/// </summary>
		public void Start ()
		{
			if (_released) throw new Java.Lang.Throwable ("java.lang.IllegalStateException");
			IsPlaying = true;
			Device.Current.Music = this;
			Device.Current.Print ("MediaPlayer: playing " + Name + (Looping ? " (looping)" : ""));
		}

		public void Stop ()
		{
			IsPlaying = false;
			Device.Current.Print ("MediaPlayer: stopped " + Name);
		}

		public void Release ()
		{
			_released = true;
			IsPlaying = false;
			if (Device.Current.Music == this) Device.Current.Music = null;
		}
	}
}

namespace Android.Graphics
{
	public struct Color
	{
		public static Color Transparent { get { return new Color (); } }
	}

	public class Bitmap : Java.Lang.Object { }
}

namespace Android
{
	public static class Resource
	{
		public static class Drawable { public const int IcDialogAlert = 0x01080027; }
		public static class Layout { public const int SimpleListItem1 = 0x01090003; }
		public static class Id { public const int Text1 = 0x01020014; }
	}
}

namespace Java.Lang
{
	public class Object
	{
		public static implicit operator Object (string value) { return new String (value); }
	}

	public sealed class String : Object
	{
		readonly string _value;
		public String (string original) { _value = original; }
		public override string ToString () { return _value; }
	}

	public interface IRunnable
	{
		void Run ();
	}

	public class Throwable : Exception
	{
		public Throwable (string message) : base (message) { }
	}
}

namespace Java.Interop
{
	[AttributeUsage (AttributeTargets.Method)]
	public class ExportAttribute : Attribute
	{
		public ExportAttribute (string name) { Name = name; }
		public string Name { get; private set; }
	}
}

namespace Java.IO
{
	public class File : Java.Lang.Object
	{
		public File (string path) { Path = path; }
		public string Path { get; private set; }
	}

	public class InputStreamReader
	{
		internal readonly StreamReader Reader;
		public InputStreamReader (System.IO.Stream stream) { Reader = new StreamReader (stream); }
	}

	public class BufferedReader
	{
		readonly InputStreamReader _in;
		public BufferedReader (InputStreamReader reader) { _in = reader; }
		public string ReadLine () { return _in.Reader.ReadLine (); }
		public void Close () { _in.Reader.Dispose (); }
	}
}

namespace Java.Util
{
	public class Date : Java.Lang.Object
	{
		public long Time { get; } = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds ();
	}

	public class TimeZone : Java.Lang.Object
	{
		public static TimeZone Default { get { return new TimeZone (); } }

		public int GetOffset (long date)
		{
			return (int)TimeZoneInfo.Local.GetUtcOffset (DateTimeOffset.FromUnixTimeMilliseconds (date)).TotalMilliseconds;
		}
	}

	public class Currency : Java.Lang.Object
	{
		public string CurrencyCode { get; private set; }
		public static Currency GetInstance (string currencyCode) { return new Currency { CurrencyCode = currencyCode }; }
		public override string ToString () { return CurrencyCode; }
	}
}

namespace Java.Math
{
	public class BigDecimal : Java.Lang.Object
	{
		decimal _value;
		public static BigDecimal ValueOf (long unscaledVal, int scale) { return new BigDecimal { _value = unscaledVal / (decimal)System.Math.Pow (10, scale) }; }
		public override string ToString () { return _value.ToString (System.Globalization.CultureInfo.InvariantCulture); }
	}
}

namespace Java.Net
{
	public enum HttpStatus { Ok = 200, NotFound = 404 }

	public class URL : Java.Lang.Object
	{
		readonly string _spec;
		public URL (string spec) { _spec = new System.Uri (spec).ToString (); }
		public URLConnection OpenConnection () { return new HttpURLConnection (_spec); }
	}

	public abstract class URLConnection : Java.Lang.Object { }

	/// <summary>Over .NET's HttpClient: the request goes out when the response code is first read.</summary>
	public class HttpURLConnection : URLConnection
	{
		static readonly HttpClient Http = new HttpClient (new HttpClientHandler { UseCookies = false }) { Timeout = TimeSpan.FromSeconds (15) };
		readonly string _url;
		readonly Dictionary<string, string> _headers = new Dictionary<string, string> ();
		readonly MemoryStream _body = new MemoryStream ();
		HttpResponseMessage _response;

		internal HttpURLConnection (string url) { _url = url; }

		public bool DoInput { get; set; }
		public bool DoOutput { get; set; }
		public bool UseCaches { get; set; }
		public string RequestMethod { get; set; } = "GET";
		public System.IO.Stream OutputStream { get { return _body; } }

		public void SetRequestProperty (string field, string newValue)
		{
			if (newValue != null) _headers[field] = newValue;
		}

		HttpResponseMessage Response {
			get {
				if (_response == null) {
					var request = new HttpRequestMessage (new HttpMethod (RequestMethod), _url);
					if (DoOutput) request.Content = new ByteArrayContent (_body.ToArray ());
					// Headers starting with Content- are dropped and never sent in this stub,
					// where Android sends them with the request.
					foreach (var h in _headers.Where (h => !h.Key.StartsWith ("Content-", StringComparison.OrdinalIgnoreCase)))
						request.Headers.TryAddWithoutValidation (h.Key, h.Value);
					_response = Http.Send (request);
				}
				return _response;
			}
		}

		public HttpStatus ResponseCode { get { return (HttpStatus)(int)Response.StatusCode; } }
		public string ResponseMessage { get { return Response.ReasonPhrase; } }
		/// <summary>
		/// Android throws an IOException here for error codes of 400 and up, and
		/// FileNotFoundException for 404. This stub returns the error body instead.
		/// </summary>
		public System.IO.Stream InputStream { get { return Response.Content.ReadAsStream (); } }
		public void Disconnect () { _response?.Dispose (); }
	}
}

namespace Android.Preferences
{
	public class PreferenceManager : Java.Lang.Object { }
}

namespace Android.Views.InputMethods
{
	public class InputMethodManager : Java.Lang.Object { }
}
