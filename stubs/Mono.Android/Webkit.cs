// Stand-in for Android's web view (Android.Webkit): pages are fetched over HTTP with the view's user
// agent and CookieManager's cookies, and the clients get the page and error callbacks; javascript:
// urls are shown, not run; the page's calls to bridge objects come from StandIn.Device.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Authentication;
using System.Text.RegularExpressions;
using Android.Content;
using Android.Views;
using StandIn;

namespace Android.Webkit
{
	[AttributeUsage (AttributeTargets.Method)]
	public class JavascriptInterfaceAttribute : Attribute { }

	public enum CacheModes { Default = -1 }

	public enum ClientError { Unknown = -1, HostLookup = -2, Connect = -6, Timeout = -8, UnsupportedScheme = -10 }

	public enum HitTestResult { UnknownType = 0, SrcAnchorType = 7 }

	public class WebSettings : Java.Lang.Object
	{
		public enum RenderPriority { Normal = 0, High = 1, Low = 2 }

		public string UserAgentString { get; set; } = "Mozilla/5.0 (Linux; Android 4.4; StandIn Build/KRT16M) AppleWebKit/537.36 (KHTML, like Gecko) Version/4.0 Mobile Safari/537.36";
		public bool DomStorageEnabled { get; set; }
		public bool JavaScriptEnabled { get; set; }
		public bool JavaScriptCanOpenWindowsAutomatically { get; set; }
		public bool DatabaseEnabled { get; set; }
		public string DatabasePath { get; set; }
		public bool SavePassword { get; set; }
		public bool UseWideViewPort { get; set; }
		public bool LoadWithOverviewMode { get; set; }
		public CacheModes CacheMode { get; set; }
		public bool AppCacheEnabled { get; private set; }
		public string AppCachePath { get; private set; }

		public void SetSupportMultipleWindows (bool support) { }
		public void SetAppCacheEnabled (bool flag) { AppCacheEnabled = flag; }
		public void SetAppCachePath (string appCachePath) { AppCachePath = appCachePath; }
		public void SetRenderPriority (RenderPriority priority) { }
	}

	public class SslErrorHandler : Java.Lang.Object
	{
		internal bool Cancelled;
		public void Cancel () { Cancelled = true; }
	}

	public class ConsoleMessage : Java.Lang.Object
	{
		readonly string _message, _sourceId;
		readonly int _lineNumber;

		public ConsoleMessage (string message, string sourceId, int lineNumber)
		{
			_message = message;
			_sourceId = sourceId;
			_lineNumber = lineNumber;
		}

		public string Message () { return _message; }
		public string SourceId () { return _sourceId; }
		public int LineNumber () { return _lineNumber; }
	}

	public class WebStorage : Java.Lang.Object
	{
		public interface IQuotaUpdater
		{
			void UpdateQuota (long newQuota);
		}
	}

	/// <summary>Keeps the cookies that pages set, per host, on the device.</summary>
	public class CookieManager : Java.Lang.Object
	{
		public static CookieManager Instance { get { return new CookieManager (); } }

		public string GetCookie (string url)
		{
			var cookies = Device.Current.Cookies;
			lock (cookies)
				return cookies.TryGetValue (new Uri (url).Host, out var jar) && jar.Count > 0 ? string.Join ("; ", jar.Select (c => c.Key + "=" + c.Value)) : null;
		}

		public void SetCookie (string url, string value)
		{
			// Only the name and value are kept in this stub. Domain, path, expiry and secure
			// attributes are dropped, and cookies are stored per host. Android honours those
			// attributes.
			var pair = value.Split (';')[0].Split ('=', 2);
			var cookies = Device.Current.Cookies;
			lock (cookies) {
				var host = new Uri (url).Host;
				if (!cookies.ContainsKey (host)) cookies[host] = new Dictionary<string, string> ();
				cookies[host][pair[0].Trim ()] = pair.Length > 1 ? pair[1].Trim () : "";
			}
		}
	}

	public class WebViewClient : Java.Lang.Object
	{
		public virtual bool ShouldOverrideUrlLoading (WebView view, string url) { return false; }
		public virtual void OnPageStarted (WebView view, string url, Android.Graphics.Bitmap favicon) { }
		public virtual void OnPageFinished (WebView view, string url) { }
		public virtual void OnReceivedError (WebView view, ClientError errorCode, string description, string failingUrl) { }
		public virtual void OnReceivedSslError (WebView view, SslErrorHandler handler, Android.Net.Http.SslError error) { handler.Cancel (); }
	}

	public class WebChromeClient : Java.Lang.Object
	{
		public virtual void OnExceededDatabaseQuota (string url, string databaseIdentifier, long quota, long estimatedDatabaseSize, long totalQuota, WebStorage.IQuotaUpdater quotaUpdater) { quotaUpdater.UpdateQuota (quota); }
		public virtual void OnReachedMaxAppCacheSize (long requiredStorage, long quota, WebStorage.IQuotaUpdater quotaUpdater) { quotaUpdater.UpdateQuota (quota); }
		public virtual void OnConsoleMessage (string message, int lineNumber, string sourceID) { }

		/// <summary>As on Android, the default hands on to the older three-argument form.</summary>
		public virtual bool OnConsoleMessage (ConsoleMessage consoleMessage)
		{
			OnConsoleMessage (consoleMessage.Message (), consoleMessage.LineNumber (), consoleMessage.SourceId ());
			return false;
		}

		public virtual void OnProgressChanged (WebView view, int newProgress) { }
		public virtual void OnCloseWindow (WebView window) { }
		public virtual bool OnCreateWindow (WebView view, bool isDialog, bool isUserGesture, Android.OS.Message resultMsg) { return false; }
	}

	public class WebView : View
	{
		static readonly HttpClient Http = new HttpClient (new HttpClientHandler { UseCookies = false }) { Timeout = TimeSpan.FromSeconds (10) };
		readonly Dictionary<string, Java.Lang.Object> _bridges = new Dictionary<string, Java.Lang.Object> ();
		int _load;

		public WebView (Context context) : base (context)
		{
			Database = new QuotaUpdater (this, "database");
			AppCache = new QuotaUpdater (this, "app cache");
		}

		public WebView (IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : this ((Context)null) { }

		public WebSettings Settings { get; } = new WebSettings ();
		public WebViewClient WebViewClient { get; private set; } = new WebViewClient ();
		public WebChromeClient WebChromeClient { get; private set; } = new WebChromeClient ();
		public string Url { get; private set; }
		public string Title { get; private set; }
		public readonly List<string> Scripts = new List<string> ();
		internal HitTestResult Hit;
		internal readonly QuotaUpdater Database, AppCache;

		public void SetWebViewClient (WebViewClient client) { WebViewClient = client; }
		public void SetWebChromeClient (WebChromeClient client) { WebChromeClient = client; }
		public void AddJavascriptInterface (Java.Lang.Object obj, string interfaceName) { _bridges[interfaceName] = obj; }
		public HitTestResult GetHitTestResult () { return Hit ?? new HitTestResult (); }
		public void Reload () { if (Url != null) LoadUrl (Url); }
		/// <summary>
		/// This only makes pending loads give up, by moving the load counter on. Nothing else is
		/// torn down.
		/// </summary>
		public void Destroy () { _load++; }

		/// <summary>Empties the app cache folder that pages were saved in.</summary>
		public void ClearCache (bool includeDiskFiles)
		{
			if (includeDiskFiles && Directory.Exists (Settings.AppCachePath ?? ""))
				foreach (var f in Directory.GetFiles (Settings.AppCachePath)) File.Delete (f);
			Device.Current.Print (string.Format ("WebView #{0}: cache cleared", Id));
		}

		internal (Java.Lang.Object, MethodInfo) Bridge (string name)
		{
			foreach (var obj in _bridges.Values) {
				var m = obj.GetType ().GetMethods ().FirstOrDefault (x => x.GetCustomAttribute<Java.Interop.ExportAttribute> ()?.Name == name);
				if (m != null) return (obj, m);
			}
			throw new Java.Lang.Throwable ("Uncaught TypeError: ROEDroid." + name + " is not a function");
		}

		public void LoadUrl (string url)
		{
			// The script is recorded and printed but never run in this stub, where Android
			// evaluates it in the page.
			if (url.StartsWith ("javascript:")) {
				lock (Scripts) Scripts.Add (url.Substring ("javascript:".Length).Trim ());
				Device.Current.Print (string.Format ("WebView #{0}: {1}", Id, url));
				return;
			}
			var load = ++_load;
			Device.Current.Post (() => Start (url, load));
		}

		/// <summary>
		/// The page is only fetched and its title read. No script, subresource or rendering
		/// happens, and progress is reported only as 10 and then 100, where Android reports
		/// progress as the page loads.
		/// </summary>
		void Start (string url, int load)
		{
			if (load != _load) return;
			Url = url;
			Title = null;
			WebViewClient.OnPageStarted (this, url, null);
			WebChromeClient.OnProgressChanged (this, 10);
			var ua = Settings.UserAgentString;
			Device.Current.Worker ("WebView", () => {
				string page = null;
				ClientError? error = null;
				string description = null;
				var ssl = false;
				try {
					if (!Device.Current.Online) {
						error = ClientError.HostLookup;
						description = "net::ERR_INTERNET_DISCONNECTED";
					} else if (!url.StartsWith ("http://") && !url.StartsWith ("https://")) {
						error = ClientError.UnsupportedScheme;
						description = "net::ERR_UNKNOWN_URL_SCHEME";
					} else {
						var request = new HttpRequestMessage (HttpMethod.Get, url);
						request.Headers.TryAddWithoutValidation ("User-Agent", ua);
						var cookie = CookieManager.Instance.GetCookie (url);
						if (cookie != null) request.Headers.Add ("Cookie", cookie);
						var response = Http.Send (request);
						if (response.Headers.TryGetValues ("Set-Cookie", out var set))
							foreach (var c in set) CookieManager.Instance.SetCookie (url, c);
						page = response.Content.ReadAsStringAsync ().Result;
					}
				} catch (Exception e) {
					var chain = new List<Exception> ();
					for (var x = e; x != null; x = x.InnerException) chain.Add (x);
					var socket = chain.OfType<SocketException> ().FirstOrDefault ()?.SocketErrorCode;
					ssl = chain.Any (x => x is AuthenticationException);
					error = socket == SocketError.HostNotFound || socket == SocketError.TryAgain || socket == SocketError.NoData ? ClientError.HostLookup
						: socket != null ? ClientError.Connect
						: chain.Any (x => x is System.Threading.Tasks.TaskCanceledException || x is TimeoutException) ? ClientError.Timeout
						: ClientError.Unknown;
					description = e.Message;
				}
				Device.Current.Post (() => Finish (url, load, page, error, description, ssl));
			});
		}

		void Finish (string url, int load, string page, ClientError? error, string description, bool ssl)
		{
			if (load != _load) return;
			if (ssl) {
				var handler = new SslErrorHandler ();
				WebViewClient.OnReceivedSslError (this, handler, new Android.Net.Http.SslError (Android.Net.Http.SslErrorType.Invalid));
				Device.Current.Print (string.Format ("WebView #{0}: SSL error, load {1}", Id, handler.Cancelled ? "cancelled" : "went on"));
			} else if (error != null) {
				WebViewClient.OnReceivedError (this, error.Value, description, url);
			} else {
				// For a page with no title element, Title becomes an empty string here, because
				// the regex group of a failed match is empty.
				Title = Regex.Match (page, "<title>(.*?)</title>", RegexOptions.Singleline).Groups[1].Value;
				if (Settings.AppCacheEnabled && Settings.AppCachePath != null)
					File.WriteAllText (Path.Combine (Settings.AppCachePath, ((uint)url.GetHashCode ()).ToString ("x8")), page);
			}
			WebChromeClient.OnProgressChanged (this, 100);
			WebViewClient.OnPageFinished (this, url);
		}

		public class HitTestResult : Java.Lang.Object
		{
			public Android.Webkit.HitTestResult Type { get; set; }
		}

		/// <summary>Keeps one of the view's storage quotas and prints what the app sets.</summary>
		internal class QuotaUpdater : Java.Lang.Object, WebStorage.IQuotaUpdater
		{
			readonly WebView _view;
			readonly string _what;
			internal long Quota;

			internal QuotaUpdater (WebView view, string what)
			{
				_view = view;
				_what = what;
			}

			public void UpdateQuota (long newQuota)
			{
				Quota = newQuota;
				Device.Current.Print (string.Format ("WebView #{0}: {1} quota now {2}", _view.Id, _what, newQuota));
			}
		}

		public class WebViewTransport : Java.Lang.Object
		{
			public WebView WebView { get; set; }
		}
	}
}
