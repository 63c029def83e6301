using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Collections.Generic;

using Android.OS;
using Android.App;
using Android.Webkit;
using Android.Graphics;
using Android.Content;
using Android.Media;
using Android.Widget;
using Android.Content.PM;
using Android.Views;
using Xamarin.InAppBilling;

namespace com.evrenia.roedroid {
	/// <summary>
	/// Chrome client shared by every ROEWebView, forwarding window, progress and storage events to
	/// the MainActivity passed in.
	/// </summary>
	public class ROEWebChromeClient : WebChromeClient {
		private MainActivity Main { get; set; }

		public ROEWebChromeClient(MainActivity main) : base () {
			Main = main;
		}

		/// <summary>
		/// Grants whatever size the page estimated; for example, currentQuota 5 MB and
		/// estimatedSize 8 MB gives a new quota of 8 MB. A failing update is only logged, so the
		/// page keeps its old quota.
		/// </summary>
		public override void OnExceededDatabaseQuota(string url, string databaseIdentifier, long currentQuota, long estimatedSize, long totalUsedQuota, Android.Webkit.WebStorage.IQuotaUpdater quotaUpdater) {

			string msg = string.Format ("OnExceededDatabaseQuota: databaseIdentifier:{0} currentQuota:{1} estimatedSize:{2} totalUsedQuota:{3} ... increasing quota to:{2}", databaseIdentifier, currentQuota, estimatedSize, totalUsedQuota);
			Log.Toast (msg);
			try {
				quotaUpdater.UpdateQuota (estimatedSize);
			} catch (Exception e) {
				Log.Error (Log.ErrorClassEnum.WEBVIEW, this, "OnExceededDatabaseQuota: UpdateQuota error", e);
			}
		}

		/// <summary>
		/// Same pattern as the database quota: the new cache limit is exactly spaceNeeded, and
		/// failures are logged, not rethrown.
		/// </summary>
		public override void OnReachedMaxAppCacheSize(long spaceNeeded, long totalUsedQuota, Android.Webkit.WebStorage.IQuotaUpdater quotaUpdater) {

			string msg = string.Format ("OnReachedMaxAppCacheSize: spaceNeeded:{0} totalUsedQuota:{1} ... increasing quota to:{0}", spaceNeeded, totalUsedQuota);
			Log.Toast (msg);

			try {
				quotaUpdater.UpdateQuota (spaceNeeded);
			} catch (Exception e) {
				Log.Error (Log.ErrorClassEnum.WEBVIEW, this, "UpdateQuota", e);
			}
		}

		/// <summary>
		/// Older overload of the console callback; any exception from logging or the base call is
		/// swallowed so page console output can never crash the app.
		/// </summary>
		public override void OnConsoleMessage (string message, int lineNumber, string sourceID) {

			try {
                Log.Info(this, string.Format("OnConsoleMessage: message:{0} linenumber:{1} sourceID:{2}", message, lineNumber, sourceID));
				base.OnConsoleMessage (message, lineNumber, sourceID);
			} catch (Exception e) {
				Log.Info(this, "OnConsoleMessage(message, lineNumber, sourceID):" + e.Message);
			}
		}

		public override bool OnConsoleMessage (ConsoleMessage consoleMessage) {

		    // Starts as true so that, if the base call throws, the message is still reported as
		    // handled.
		    var result = true;
			try {
			    Log.Info(this, string.Format("OnConsoleMessage: message:{0} linenumber:{1} sourceID:{2}",
				    consoleMessage.Message(), consoleMessage.LineNumber(), consoleMessage.SourceId()));
			    result = base.OnConsoleMessage (consoleMessage);
			} catch (Exception e) {
			    Log.Info(this, "OnConsoleMessage(consoleMessage):" + e.Message);
            }

		    return result;
        }

		public override void OnProgressChanged (WebView view, int newProgress) {
            // Progress is 0 to 100 and only sets the bar's value; showing and hiding the bar
            // happen in ROEWebViewClient.OnPageStarted and OnPageFinished.
            Main.DoProgress (newProgress);
        }

		public override void OnCloseWindow(WebView window) {
			Log.Info(this, string.Format("OnCloseWindow: WebView.Id:{0}", window.Id));
			// Always closes the topmost popup, whatever window is passed. It passes null so no
			// script runs in the main view, since LoadJS ignores null.
			Main.closeWindow(null);
			base.OnCloseWindow(window);
		}

		/// <summary>
		/// Opens a script-requested window: MainActivity creates a view and pushes it on the popup
		/// stack, so it becomes CurrentWebView before any page loads in it. It returns true on
		/// every path.
		/// </summary>
		public override bool OnCreateWindow (WebView view, bool dialog, bool userGesture, Message resultMsg)
		{
			try {

				Log.Info (this, string.Format ("OnCreateWindow: view:{0} view.id:{1}",
                    view.GetType(), view.Id));

                ROEWebView newView = Main.NewWebView ();

				if (newView != null) {

					Log.Info (this, string.Format ("OnCreateWindow: newView created: id:{0}", newView.Id));

                    // resultMsg carries a WebViewTransport; filling in its WebView and sending the
                    // message is how WebView learns which view should load the new window.
                    WebView.WebViewTransport wtv = (WebView.WebViewTransport)resultMsg.Obj;
					wtv.WebView = newView;
					resultMsg.SendToTarget();

				}

			} catch (Exception e) {

				Log.Error (Log.ErrorClassEnum.WEBVIEW, this, string.Format ("OnCreateWindow: view:{0} resultMsg:{1}",
					view == null ? "null" : "notnull",
					resultMsg == null ? "null" : "notnull"), e);

            }

			return true;
		}

	}

	/// <summary>
	/// WebView subclass with all settings, the JS bridge, both clients and the double-tap gesture
	/// wired in Init, which both constructors call.
	/// </summary>
	public class ROEWebView : WebView {

		private Android.Views.GestureDetector _gestureDetector;

	    /// <summary>
	    /// Resolved from Context on every access and throws when the view is hosted by anything but
	    /// MainActivity, so the clients created in Init need that host.
	    /// </summary>
	    private MainActivity Main {
			get {
			    return Context as MainActivity ?? throw new Exception ("(Context as MainActivity) == null in ROEWebView");
            }
		}

		public ROEWebView(Android.Content.Context context) : base(context){
			Log.Info(this, "ROEWebView(Context context)");
			Init ();
		}

		public ROEWebView (IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base (javaReference, transfer) {
			Log.Info(this, "ROEWebView(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer)");
			Init ();
		}

		public void Init () {

			Log.Info(this, "Init");

			WebSettings ws = this.Settings;

			ws.DomStorageEnabled = true;
			ws.SetSupportMultipleWindows (true);
			// Keeps the platform's default agent string as a prefix and appends
			// Settings.ROEUserAgentString after a semicolon.
			ws.UserAgentString = ws.UserAgentString + ";" + com.evrenia.roedroid.Settings.ROEUserAgentString;
			Log.Info(this, string.Format("UserAgent: {0}", ws.UserAgentString));

	        ws.CacheMode = CacheModes.Default;

			ws.SetAppCacheEnabled (true);
			// GetDir creates the private directory if it does not exist yet; the database path
			// below follows the same rule.
			ws.SetAppCachePath (Context.GetDir ("ROEDroidCache", Android.Content.FileCreationMode.Private).Path);

			ws.JavaScriptEnabled = true;
			ws.JavaScriptCanOpenWindowsAutomatically = true;

			// Page script reaches the JS methods as ROEDroid.name(...), for example
			// ROEDroid.closeWindow(js). Each view gets its own JS instance bound to the same
			// activity.
			AddJavascriptInterface (new JS (Context as MainActivity), "ROEDroid");

			ws.DatabaseEnabled = true;
			ws.DatabasePath = Context.GetDir ("ROEDroidDB", Android.Content.FileCreationMode.Private).Path;

			ws.SavePassword = false;

	        SoundEffectsEnabled = false;
	        AnimationCacheEnabled = true;

			ws.SetRenderPriority (WebSettings.RenderPriority.High);

			// http://developer.android.com/guide/webapps/migrating.html
			if (Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat) {
				ws.UseWideViewPort = true;
				ws.LoadWithOverviewMode = true; 
			}

		    LongClickable = true;
			SetBackgroundColor (Color.Transparent);
			HapticFeedbackEnabled = true;

			// Every view, main or popup, gets fresh clients bound to the same activity, so their
			// callbacks all act on the one shared popup stack.
			SetWebViewClient (new ROEWebViewClient (Main));
			SetWebChromeClient (new ROEWebChromeClient (Main));

			(Context as Android.App.Activity).RegisterForContextMenu(this);

			// The activity is the gesture listener, and all of its callbacks return false. Only
			// the DoubleTapEvent handler below does anything.
			_gestureDetector = new Android.Views.GestureDetector (Context as MainActivity);
			// Touches are only observed here and never consumed; see ROEWebView_Touch.
			this.Touch += new EventHandler<View.TouchEventArgs> (ROEWebView_Touch);
			_gestureDetector.DoubleTap += new EventHandler<Android.Views.GestureDetector.DoubleTapEventArgs> (_gestureDetector_DoubleTap);
			_gestureDetector.DoubleTapEvent += new EventHandler<Android.Views.GestureDetector.DoubleTapEventEventArgs> (_gestureDetector_DoubleTapEvent);

			Log.Info(this, "End Init");
		}

		void _gestureDetector_DoubleTap (object sender, Android.Views.GestureDetector.DoubleTapEventArgs e) {
		}

		/// <summary>
		/// DoubleTapEvent fires for the down, move and up of the second tap. Acting only on Up
		/// gives one ROE.Frame.doubleTap() call per double tap.
		/// </summary>
		void _gestureDetector_DoubleTapEvent (object sender, Android.Views.GestureDetector.DoubleTapEventEventArgs e) {

			if (e.Event.Action == MotionEventActions.Move) {
				return;
			}

			if (e.Event.Action == MotionEventActions.Up) {
				LoadJS ("ROE.Frame.doubleTap()");
			}
		}

		void ROEWebView_Touch (object sender, View.TouchEventArgs e) {
            Log.Info(this, string.Format("ROEWebView_Touch: Event: {0}", e.Event));
			_gestureDetector.OnTouchEvent (e.Event);
			// Leaving Handled false lets the WebView still process the touch itself, so scrolling
			// and link clicks keep working.
			e.Handled = false;
		}

		/// <summary>
		/// Runs script by loading a javascript: URL in this view. Null or empty input does nothing,
		/// which closeWindow relies on when there is no script.
		/// </summary>
		public void LoadJS (string js) {
			Log.Info(this, string.Format("LoadJS:{0}", js));
			if (js != null && js != "") {

				LoadUrl("javascript: " + js);

			}
		}

        
		public bool IsVisible {
			get {
				return Visibility == ViewStates.Visible;
			}
		}

		/// <summary>
		/// True for the main view while it shows any page other than mobilemain.aspx.
		/// </summary>
		public bool IsStartView {
			get {
				return IsMainWebView && !IsMobileMain;
			}
		}

		public bool IsMainWebView {
			get {
				// The main view gets the fixed resource id in MainActivity.OnCreate. Popups get
				// GenerateViewId values, which never match it.
				return Id == Main.MainWebViewId;
			}
		}

		public bool IsMobileMain {
			get {
				// Url is null before the first load, and CONSTHelper.IsMobileMain returns false in
				// that case.
				return CONSTHelper.IsMobileMain (Url);
			}
		}
	}

	/// <summary>
	/// Navigation policy shared by all ROEWebViews; each check either takes over the URL or lets
	/// the WebView load it.
	/// </summary>
	public class ROEWebViewClient : WebViewClient {
		private MainActivity Main { get; set; }

		public ROEWebViewClient(MainActivity main) : base() {
            Main = main;
        }

		/// <summary>
		/// The checks run in order, and the first one that returns decides. Returning true means
		/// the view does not load the url itself, while the base result lets it load normally.
		/// </summary>
		public override bool ShouldOverrideUrlLoading(Android.Webkit.WebView view, string url) {
			// Matched in lower case; the url itself is loaded, opened and parsed as it came.
			string lowerUrl = url.ToLower ();
			Log.Info(this, string.Format("ShouldOverrideUrlLoading:{0}", url));

			#region handle login/logout stuff

			// home/main login and logout
			if (CONSTHelper.IsLoginOrLogout (url)) {
				// Closes the top popup but does not return, so a login or logout URL still goes
				// through the later checks and usually loads.
				Main.CloseCurrWebView ();
			}

			#endregion

			#region fix FB for msgs or alliances

			// fix FB for msgs or alliances
			if (lowerUrl.Contains ("www.facebook.com")) {
				// The URL is reloaded in the same view and true is returned, so only the rewritten
				// address loads.
				url = url.Replace ("www.facebook.com", "m.facebook.com");
				view.LoadUrl (url);
				return true;
			}

			#endregion

			#region ROE need to create new WebView

			// ROE need to create WebView
			if (ROERequest.IsROERequest (url)) {
				return ROERequest.ProcessROERequest (Main, url);
			}

			#endregion

			#region Apps

			// Store links go to an outside app through an ACTION_VIEW intent.
			if (lowerUrl.Contains ("market://")) {
				Main.OpenUrlInBrowser (url);
				return true;
			}

			#endregion

			// Passes true for excludeFB, so facebook.com links tapped by the user stay inside the
			// app.
			if (WasExternalLinkClicked (view, url, true)) {
				Main.OpenUrlInBrowser (url);
				return true;
			}

	        return base.ShouldOverrideUrlLoading(view, url);
		}

	    /// <summary>
	    /// Determines whether was external link clicked the specified webView url excludeFB.
	    /// </summary>
	    /// <returns><c>true</c> if was external link clicked the specified webView url excludeFB; otherwise, <c>false</c>.</returns>
	    /// <param name="view">WebView.</param>
	    /// <param name="url">URL.</param>
	    /// <param name="excludeFB">If set to <c>true</c> exclude FB.</param>
		private bool WasExternalLinkClicked(Android.Webkit.WebView view, String url, bool excludeFB) {
			// Counts as external only when the view's last hit test reports a plain anchor link.
			// Script-driven navigations to another host therefore still load in the view.
			bool external = false;
			WebView.HitTestResult result = view.GetHitTestResult ();

			if (result != null && result.Type == Android.Webkit.HitTestResult.SrcAnchorType) {
				if (IsExternalUrl(url, excludeFB)) {
					external = true;
				}
			}

			return external;
		}

	    /// <summary>
	    /// Determines whether is ROE external URL the specified url excludeFB.
	    /// </summary>
	    /// <returns><c>true</c> if is ROE external URL the specified url excludeFB; otherwise, <c>false</c>.</returns>
	    /// <param name="url">URL.</param>
	    /// <param name="excludeFB">If set to <c>true</c> exclude FB.</param>
		private bool IsExternalUrl(String url, bool excludeFB) {
			// Matching is a lower-case substring test, so a URL that contains Settings.Host
			// anywhere, even in its query, counts as internal.
			url = url.ToLower ();
			bool external = false;

			if (excludeFB && url.Contains ("facebook.com")) {
				external = false;

			} else if (!url.Contains (Settings.Host)) {
				external = true;
			}

			return external;
		}

		/// <summary>
		/// Shows the progress bar for every view. Only the main view is also hidden until
		/// OnPageFinished.
		/// </summary>
		public override void OnPageStarted (WebView view, string url, Bitmap favicon) {
			Log.Info (this, String.Format("OnPageStarted:{0}", url));
			Main.DoProgress (true);

			if (view is ROEWebView && (view as ROEWebView).IsMainWebView) {
				// hides up html stubs before clean page loads
				view.Visibility = ViewStates.Invisible;
			}

			base.OnPageStarted(view, url, favicon);
		} 

		public override void OnPageFinished (WebView view, string url) {
			Log.Info (this, String.Format("OnPageFinished:{0}", url));
			Main.DoProgress (false);

			// Restores any view hidden by OnPageStarted. For views that were never hidden, this
			// check does nothing.
			if (view.Visibility == ViewStates.Invisible) {
				view.Visibility = ViewStates.Visible;
			}

			base.OnPageFinished(view, url);
		}

		public override void OnReceivedError(WebView view, ClientError errorCode,
		    string description, string failingUrl) {

			String message = "OnReceivedError: err: " + errorCode + " desc: " + description + " url: " + failingUrl;
			// Timeout, connect and host-lookup failures show the no-connectivity alert; every
			// other code shows a generic alert. Both pass view.Reload as the retry action.
			switch (errorCode) {
		        case ClientError.Timeout:
		        case ClientError.Connect:
		        case ClientError.HostLookup:
		            Log.Error(Log.ErrorClassEnum.WEBVIEW, this, "OnReceivedError", message);
		            Util.ShowNoConnectivityAlert (Main, view.Reload);
		            break;
		        default:
		            Log.Event(Log.EventTypeEnum.WEBVIEW, this, message);
		            Util.ShowSomethingHappenedAlert(Main, view.Reload);
		            break;
			}
		} 

		public override void OnReceivedSslError(WebView view, Android.Webkit.SslErrorHandler handler, Android.Net.Http.SslError error) {
			Log.Error (Log.ErrorClassEnum.WEBVIEW, this, "OnReceivedSslError", error.PrimaryError.ToString ());
			// Cancelling the handler stops the load, so pages with certificate errors never
			// display.
			handler.Cancel ();
		}
	}

    /// <summary>
    /// Object registered as ROEDroid in each view. Each method carries both JavascriptInterface,
    /// which makes it callable from script, and ExportAttribute, which gives the name script uses.
    /// </summary>
    public class JS : Java.Lang.Object {
        private MainActivity Main {
            get;
            set;
        }

		public JS(MainActivity main) : base(){
			Main = main;
			com.evrenia.roedroid.Log.Info(this, "JS");
		}

		[Java.Interop.ExportAttribute("closeWindow")]
        [JavascriptInterface]
		public void CloseWindow(Java.Lang.String optionaljs){
			com.evrenia.roedroid.Log.Info(this, string.Format("CloseWindow: optionaljs:{0}", optionaljs == null ? "null" : optionaljs.ToString()));
		    // A null argument becomes a null script, so the popup closes and nothing runs in the
		    // main view.
		    Main.closeWindow(optionaljs == null ? null : optionaljs.ToString());
		}

		[Java.Interop.ExportAttribute("execInMainWindow")]
        [JavascriptInterface]
		public void ExecInMainWindow(Java.Lang.String js){
			com.evrenia.roedroid.Log.Info(this, string.Format("ExecInMainWindow: js:{0}", js.ToString()));
			Main.ExecInMainView(js.ToString ());
		}

		[JavascriptInterface]
		[Java.Interop.ExportAttribute("execInCurrentWindow")]
		public void ExecInCurrentWindow(Java.Lang.String js){
			// Runs in whichever view is on top when the UI thread gets to it: the last popup, or
			// the main view when there are none.
			com.evrenia.roedroid.Log.Info(this, string.Format("ExecInPopupWindow: js:{0}", js.ToString()));
			Main.ExecInCurrentView (js.ToString ());
		}

		[Java.Interop.ExportAttribute("log")]
        [JavascriptInterface]
		public void Log(Java.Lang.String msg){
			com.evrenia.roedroid.Log.Info(this, string.Format("Log: msg:{0}", msg.ToString()));
		}

		[JavascriptInterface]
		[Java.Interop.ExportAttribute("clearCache")]
		public void ClearCache() {
			com.evrenia.roedroid.Log.Info(this, "ClearCache");
			// Clears the cache of the main view and every open popup.
			Main.ClearCache ();
		}

		[Java.Interop.ExportAttribute("playMusic")]
        [JavascriptInterface]
		public void PlayMusic(bool play) {
			com.evrenia.roedroid.Log.Info(this, string.Format("PlayMusic: play:{0}", play.ToString()));
			Main.PlayMusic (play);
		}

		[JavascriptInterface]
		[Java.Interop.ExportAttribute("isMusicPlaying")]
		public bool IsMusicPlaying() {
			com.evrenia.roedroid.Log.Info(this, "IsMusicPlaying");
			// Returns synchronously to the calling script, read directly from Media rather than
			// posted to the UI thread.
			bool ret = Main.isMusicPlaying ();
			com.evrenia.roedroid.Log.Info (this, string.Format ("... playing:{0}", ret.ToString ()));
			return ret;
		}

		[Java.Interop.ExportAttribute("playSFX")]
        [JavascriptInterface]
		public void PlaySFX(int sfx) {
			com.evrenia.roedroid.Log.Info(this, string.Format("PlaySFX: sfx:{0}", sfx.ToString()));

			// The number is passed through to Media unchanged.
			Main.PlaySFX (sfx);

		}

		[JavascriptInterface]
		[Java.Interop.ExportAttribute("isSFXOn")]
		public bool IsSFXOn () {
			// Reads the stored setting on every call, so changes from the options menu or
			// SFX(bool) show up right away.
			bool b = Settings.SFX;
			com.evrenia.roedroid.Log.Info(this, string.Format("isSFXOn:{0}", b));
			return b;
		}

		[Java.Interop.ExportAttribute("toast")]
        [JavascriptInterface]
		public void Toast(Java.Lang.String msg) {
			com.evrenia.roedroid.Log.Info(this, string.Format("toast:{0}", msg.ToString()));
			
			// Posts the toast to the UI thread, since this call arrives on the bridge thread.
			Main.LongToastOnUIThread (msg.ToString ());

		}

		[Java.Interop.ExportAttribute("purchase")]
        [JavascriptInterface]
		public bool Purchase(Java.Lang.String item) {
			com.evrenia.roedroid.Log.Info(this, string.Format("Purchase:{0}", item.ToString()));
			// True means the billing flow was started. The purchase result arrives later through
			// OnActivityResult and OnProductPurchased, not through this return value.
			return Main.Purchase(item.ToString());
		}

		[Java.Interop.ExportAttribute("rateApp")]
        [JavascriptInterface]
		public void RateApp() {
			com.evrenia.roedroid.Log.Info(this, "RateApp");
			Main.RateApp ();
		}

		[Java.Interop.ExportAttribute("loggedOn")]
        [JavascriptInterface]
		public void LoggedOn() {
			com.evrenia.roedroid.Log.Info(this, "LoggedOn");
			// Records user level "0"; loggedOn2 passes the level given by the page instead.
			Main.LoggedOn ("0");
		}

		[Java.Interop.ExportAttribute("loggedOn2")]
        [JavascriptInterface]
		public void LoggedOn2(Java.Lang.String userLevel) {
			com.evrenia.roedroid.Log.Info(this, "LoggedOn2");
			Main.LoggedOn (userLevel.ToString ());
		}

		[Java.Interop.ExportAttribute("sfx")]
        [JavascriptInterface]
		public void SFX(bool on) {
			com.evrenia.roedroid.Log.Info(this, "SFX");
			// Persists the sound-effects switch that IsSFXOn and the options menu read.
			Settings.SFX = on;
		}

		[Java.Interop.ExportAttribute("refresh")]
        [JavascriptInterface]
		public void refresh() {
			// Clears all caches, then reloads the login URL.
			Main.DeepRefresh();
		}

		[Java.Interop.ExportAttribute("reset")]
        [JavascriptInterface]
		public void reset() {
			// Also forgets the stored login type before the deep refresh.
			Main.Reset ();
		}

		[Java.Interop.ExportAttribute("actrec")]
		[JavascriptInterface]
		public void actRec(Java.Lang.String email){
			com.evrenia.roedroid.Log.Info(this, string.Format("accRec: email{0}", email.ToString()));
			Main.AccountRecovery(email.ToString());
		}
	}

	/// <summary>
	/// Case-insensitive substring tests on page addresses.
	/// </summary>
	public class CONSTHelper {

		public static bool IsMobileMain (string url) {
			if (url == null) {
				return false;
			}

			return url.ToLower ().Contains (@"mobilemain.aspx");

		}

		public static bool IsLoginOrLogout (string url) {

			// Needs a non-null url; its only caller is ShouldOverrideUrlLoading.
			return url.ToLower().Contains ("logintorealm.aspx") || url.ToLower().Contains ("logoutofrealm.aspx");

		}

	}

	class ROERequest {

		public static bool ProcessROERequest(MainActivity main, string roeRequestUrl) {

			// roe://login?type=fb&page=page

			Log.Info(typeof(ROERequest).Name, string.Format("ProcessROERequest: roeRequestUrl: {0}", roeRequestUrl));
		    Log.Toast(string.Format("ROERequest: {0}", roeRequestUrl));

		    var result = true;

			// Uri.Host gives the request name in lower case, and the keys match in any case; the
			// values keep theirs.
			var uri = new Uri (roeRequestUrl);
			string url = uri.ParseUrl ();
			Log.Info(typeof(ROERequest).Name, string.Format("ProcessROERequest: url: {0}", url));

		    // Keys compare without regard to case, so "Type" and "type" are the same key, and a
		    // query repeating a key in any case makes ToDictionary throw.
		    var values = uri.ParseQueryString().ToDictionary(
		        kvp => kvp.Key, 
		        kvp => kvp.Value,
		        StringComparer.OrdinalIgnoreCase
		    );
		    Log.Info(typeof(ROERequest).Name, string.Format("ProcessROERequest: values: {0}", values));

			// "relogin" recreates the activity and "login" stores the login choice and restarts
			// the flow. Any other request name is ignored but still returns true.
			switch(url) {
				case "relogin":
					main.Restart();
					break;
			    case "login":
			        var val = values.ContainsKey("type") ? values["type"] : null;
			        var page = values.ContainsKey("page") ? values["page"] : null;

			        // Without a type value nothing is saved and no navigation happens. A missing
			        // page value is stored as null.
			        if (val != null) {
			            Settings.LoginType = val;
			            Settings.StartPage = page;

			            main.Start();
			        }

			        break;
			}

			return result;
		}

		public static bool IsROERequest(string url) {
			Log.Info(typeof(ROERequest).Name, string.Format("IsROERequest: url: {0}", url));
			return url.ToLower().Contains("roe://");
		}

	}

    /// <summary>
    /// Launcher entry. NoHistory removes it from the back stack once MainActivity starts. Without a
    /// network it shows an alert whose action is Finish.
    /// </summary>
    [Activity(Label = "@string/ROE", ScreenOrientation = ScreenOrientation.Portrait, Icon = "@drawable/icon", MainLauncher = true, Theme = "@style/Theme.Splash", NoHistory = true)]
    public class Splash : Activity {

        protected override void OnCreate(Bundle bundle) {

            base.OnCreate (bundle);

            var isNetworkAvailable = Util.IsNetworkAvailable (this);

            if (isNetworkAvailable) {
				StartActivity(typeof(MainActivity));
			} else {
                Util.ShowNoConnectivityAlert (this, Finish);
            }

        }
    }

	/// <summary>
	/// SingleTop means an intent for the instance already on top goes to OnNewIntent instead of
	/// creating a second activity.
	/// </summary>
	[Activity(Label = "@string/ROE", ScreenOrientation = ScreenOrientation.Portrait, Icon = "@drawable/icon", Theme = "@style/Theme.Main", LaunchMode = LaunchMode.SingleTop)]
	public class MainActivity : Activity, GestureDetector.IOnGestureListener {

		/// <summary>
		/// Tells the Local activity's result apart from billing results in OnActivityResult.
		/// </summary>
		const int LocalRequestCode = 1;

		RelativeLayout _layout;
		ProgressBar _progress;
		TextView _version;
		ROEWebView _mainWebView;
		/// <summary>
		/// Stack of script-opened views; the last entry is on top, and the main view is never in
		/// it.
		/// </summary>
		List<ROEWebView> _popups = new List<ROEWebView> ();
		Media _media;
		InAppBillingServiceConnection _serviceConnection;
		bool _hideDevMenu = false;

		public int MainWebViewId {
			get {
				return Resource.Id._mainwebview;
			}
		}

		/// <summary>
		/// The top popup, or the main view when no popups are open.
		/// </summary>
		ROEWebView CurrentWebView {
			get {
				return _popups.Count > 0 ? _popups [_popups.Count - 1] : _mainWebView;
			}
		}

		#region Lifecycle

		/// <summary>
		/// Setup runs in this order. The main view gets its fixed id before IsMainWebView can be
		/// used. Billing connects in the background and only attaches the purchase handler once
		/// connected. Start then loads the login URL.
		/// </summary>
		protected override void OnCreate (Bundle bundle) {

			base.OnCreate (bundle);
			Log.Info (this, "OnCreate");

			SetContentView (Resource.Layout.Main);
			_layout = FindViewById<RelativeLayout> (Resource.Id._layout);
			_progress = FindViewById<ProgressBar> (Resource.Id._progress);
			_version = FindViewById<TextView> (Resource.Id._version);
			_version.Text = Settings.Version;

			_mainWebView = new ROEWebView (this);
			_mainWebView.Id = MainWebViewId;
			_layout.AddView (_mainWebView);

			_media = new Media (this);

			_serviceConnection = new InAppBillingServiceConnection (this, CONFIG.BILLING_PUBLIC_KEY);
			_serviceConnection.OnConnected += () => {
				Log.Info (this, "Billing connected");
				_serviceConnection.BillingHandler.OnProductPurchased += OnProductPurchased;
			};
			_serviceConnection.Connect ();

			if (Settings.Target == Settings.TargetEnum.Staging) {
				FB.PublishInstallAsync_Stg (this);
			} else {
				FB.PublishInstallAsync (this);
			}

			if (Settings.Music) {
				_media.PlayMusic (true);
			}

			Start ();
		}

		/// <summary>
		/// Only logs the action and the attacktime extra; the intent is not stored, so Intent still
		/// returns the one that created the activity.
		/// </summary>
		protected override void OnNewIntent (Intent intent) {
			base.OnNewIntent (intent);
			Log.Info (this, string.Format ("OnNewIntent: action:{0} attacktime:{1}", intent.Action, intent.GetStringExtra ("attacktime")));
		}

		/// <summary>
		/// Music pauses and resumes with the activity's foreground state.
		/// </summary>
		protected override void OnPause () {
			base.OnPause ();
			_media.PauseMusic ();
		}

		protected override void OnResume () {
			base.OnResume ();
			_media.ResumeMusic ();
		}

		/// <summary>
		/// Media is stopped and disposed and billing disconnected before base.OnDestroy.
		/// </summary>
		protected override void OnDestroy () {
			Log.Info (this, "OnDestroy");
			_media.StopMusic ();
			_media.Dispose ();
			_serviceConnection.Disconnect ();
			base.OnDestroy ();
		}

		/// <summary>
		/// An Ok result from Local reloads with the target chosen there. Other request codes go to
		/// billing only while it is connected.
		/// </summary>
		protected override void OnActivityResult (int requestCode, Result resultCode, Intent data) {
			base.OnActivityResult (requestCode, resultCode, data);
			Log.Info (this, string.Format ("OnActivityResult: requestCode:{0} resultCode:{1}", requestCode, resultCode));

			if (requestCode == LocalRequestCode) {
				if (resultCode == Result.Ok) {
					Start ();
				}
			} else if (_serviceConnection.Connected) {
				_serviceConnection.BillingHandler.HandleActivityResult (requestCode, resultCode, data);
			}
		}

		/// <summary>
		/// Volume keys adjust Media's own volume and are consumed by returning true; all other keys
		/// keep default handling.
		/// </summary>
		public override bool OnKeyDown (Keycode keyCode, KeyEvent e) {
			switch (keyCode) {
			case Keycode.VolumeUp:
				_media.VolumeUp ();
				return true;
			case Keycode.VolumeDown:
				_media.VolumeDown ();
				return true;
			}
			return base.OnKeyDown (keyCode, e);
		}

		#endregion

		#region Navigation

		/// <summary>
		/// Callable from any thread. On the UI thread it closes every popup, then loads
		/// Settings.LoginUrl in the main view.
		/// </summary>
		public void Start () {
			Log.Info (this, string.Format ("Start: {0}", Settings.LoginUrl));
			RunOnUiThread (new ROEAction (delegate {
				while (_popups.Count > 0) {
					CloseCurrWebView ();
				}
				_mainWebView.LoadUrl (Settings.LoginUrl);
			}, null));
		}

		public void Restart () {
			Log.Info (this, "Restart");
			RunOnUiThread (new ROEAction (delegate {
				// Recreate runs OnCreate again, which rebuilds the views and ends by calling
				// Start.
				Recreate ();
			}, null));
		}

		public void DeepRefresh () {
			Log.Info (this, "DeepRefresh");
			// Both calls post to the UI thread in this order, so caches are cleared before the
			// login URL loads.
			ClearCache ();
			Start ();
		}

		public void Reset () {
			Log.Info (this, "Reset");
			Settings.LoginType = "";
			DeepRefresh ();
		}

		public void OpenUrlInBrowser (string url) {
			Log.Info (this, string.Format ("OpenUrlInBrowser: {0}", url));
			// Hands the URL to whatever app handles ACTION_VIEW for it.
			StartActivity (new Intent (Intent.ActionView, Android.Net.Uri.Parse (url)));
		}

		public void RateApp () {
			RunOnUiThread (new ROEAction (delegate {
				try {
					// Opens the store page for this app's own package. When no app can handle
					// market links, the Play Store alert is shown instead.
					StartActivity (new Intent (Intent.ActionView, Android.Net.Uri.Parse ("market://details?id=" + PackageName)));
				} catch (ActivityNotFoundException) {
					Util.ShowPlayStoreNotInstalledAlert (this);
				}
			}, null));
		}

		#endregion

		#region Web views

		/// <summary>
		/// Called on the UI thread from OnCreateWindow. Later children of a RelativeLayout draw on
		/// top, so the new view covers earlier ones, and pushing it makes it CurrentWebView.
		/// </summary>
		public ROEWebView NewWebView () {
			ROEWebView view = new ROEWebView (this);
			view.Id = View.GenerateViewId ();
			_layout.AddView (view);
			_popups.Add (view);
			Log.Info (this, string.Format ("NewWebView: id:{0} popups:{1}", view.Id, _popups.Count));
			return view;
		}

		public void CloseCurrWebView () {
			// With no popups open this does nothing, so the main view is never closed here.
			if (_popups.Count == 0) {
				return;
			}
			ROEWebView view = _popups [_popups.Count - 1];
			_popups.Remove (view);
			_layout.RemoveView (view);
			// The view is taken out of the stack and layout before Destroy, so nothing refers to a
			// destroyed view.
			view.Destroy ();
			Log.Info (this, string.Format ("CloseCurrWebView: id:{0} popups:{1}", view.Id, _popups.Count));
		}

		/// <summary>
		/// Closes the top popup, then runs js in the main view, letting a popup's script notify the
		/// main page as it closes.
		/// </summary>
		public void closeWindow (string js) {
			RunOnUiThread (new ROEAction (delegate {
				CloseCurrWebView ();
				_mainWebView.LoadJS (js);
			}, null));
		}

		public void ExecInMainView (string js) {
			RunOnUiThread (new ROEAction (delegate {
				_mainWebView.LoadJS (js);
			}, null));
		}

		public void ExecInCurrentView (string js) {
			RunOnUiThread (new ROEAction (delegate {
				// CurrentWebView is read when the posted action runs, not when the call was made.
				CurrentWebView.LoadJS (js);
			}, null));
		}

		public void ClearCache () {
			RunOnUiThread (new ROEAction (delegate {
				// Passing true also removes cached files on disk, not just memory.
				_mainWebView.ClearCache (true);
				foreach (ROEWebView view in _popups) {
					view.ClearCache (true);
				}
			}, null));
		}

		public void DoProgress (bool show) {
			// Runs without posting, so it must be called on the UI thread, as the WebViewClient
			// callbacks are.
			_progress.Visibility = show ? ViewStates.Visible : ViewStates.Gone;
		}

		public void DoProgress (int progress) {
			_progress.Progress = progress;
		}

		public void LongToastOnUIThread (string msg) {
			// The message goes in as the action's argument and is cast back to string inside the
			// delegate.
			RunOnUiThread (new ROEAction (delegate (object param) {
				Toast.MakeText (this, (string)param, ToastLength.Long).Show ();
			}, msg));
		}

		#endregion

		#region Sound

		public bool PlayMusic (bool play) {
			return _media.PlayMusic (play);
		}

		public bool isMusicPlaying () {
			return _media.isMusicPlaying ();
		}

		public void PlaySFX (int sfx) {
			_media.PlaySFX (sfx);
		}

		#endregion

		#region Store

		/// <summary>
		/// Starts the purchase flow with an empty payload when billing is connected. Otherwise it
		/// posts the Play Store alert and returns false.
		/// </summary>
		public bool Purchase (string item) {
			Log.Info (this, string.Format ("Purchase: {0} connected:{1}", item, _serviceConnection.Connected));
			if (_serviceConnection.Connected) {
				_serviceConnection.BillingHandler.BuyProduct (item, ItemType.Product, "");
				return true;
			}
			RunOnUiThread (new ROEAction (delegate {
				Util.ShowPlayStoreNotInstalledAlert (this);
			}, null));
			return false;
		}

		/// <summary>
		/// Reports the purchase to API, then looks up the product to log its price. For example,
		/// Price_Amount_Micros 990000 with scale 6 gives a BigDecimal of 0.990000.
		/// </summary>
		async void OnProductPurchased (int response, Purchase purchase, string purchaseData, string purchaseSignature) {
			Log.Event (Log.EventTypeEnum.STORE, this, string.Format ("OnProductPurchased: {0}", purchase.ProductId));
			API.Purchase (purchaseData, purchaseSignature);

			var products = await _serviceConnection.BillingHandler.QueryInventoryAsync (new List<string> { purchase.ProductId }, ItemType.Product);
			foreach (Product product in products) {
				var amount = Java.Math.BigDecimal.ValueOf (product.Price_Amount_Micros, 6);
				var currency = Java.Util.Currency.GetInstance (product.Price_Currency_Code);
				if (Settings.Target == Settings.TargetEnum.Staging) {
					FB.LogPurchase_Stg (this, amount, currency, new Bundle ());
				} else {
					FB.LogPurchase (this, amount, currency, new Bundle ());
				}
			}
		}

		#endregion

		#region Account

		/// <summary>
		/// Stores the level, registers for notifications and rebuilds the options menu, since
		/// OnCreateOptionsMenu depends on settings.
		/// </summary>
		public void LoggedOn (string level) {
			Settings.UserLevel = level;
			Log.Event (Log.EventTypeEnum.USERLEVEL, this, string.Format ("UserLevel: {0}", Settings.UserLevel));
			GCMIntentService.RegisterForNotifications (this, true);
			RunOnUiThread (new ROEAction (delegate {
				InvalidateOptionsMenu ();
			}, null));
		}

		public void AccountRecovery (string email) {
			API.RecAct (email);
		}

		#endregion

		#region Options menu

		public override bool OnCreateOptionsMenu (IMenu menu) {
			MenuInflater.Inflate (Resource.Menu.MainMenu, menu);
			// Testers get the extra menu unless they hid it this session. _hideDevMenu is not
			// persisted, so a recreated activity shows the menu again.
			if (Settings.IsTester && !_hideDevMenu) {
				MenuInflater.Inflate (Resource.Menu.MainMenuD, menu);
			}
			return true;
		}

		public override bool OnOptionsItemSelected (IMenuItem item) {
			Log.Info (this, string.Format ("OnOptionsItemSelected: {0}", item.ItemId));

			// Handled items return true; unknown ids fall through to the base class.
			switch (item.ItemId) {
			case Resource.Id.close:
				Finish ();
				break;
			case Resource.Id.refresh:
				CurrentWebView.Reload ();
				break;
			case Resource.Id.music:
				// Toggles music from the stored Settings.Music value, not from the live player
				// state.
				PlayMusic (!Settings.Music);
				break;
			case Resource.Id.sfx:
				Settings.SFX = !Settings.SFX;
				break;
			case Resource.Id.deeprefresh:
				DeepRefresh ();
				break;
			case Resource.Id.reset:
				Reset ();
				break;
			case Resource.Id.rateapp:
				RateApp ();
				break;
			case Resource.Id.toasttracing:
				Settings.ToastTracing = !Settings.ToastTracing;
				break;
			case Resource.Id.hidedevmenu:
				_hideDevMenu = true;
				InvalidateOptionsMenu ();
				break;
			case Resource.Id.production:
				SetTarget (Settings.TargetEnum.Production);
				break;
			case Resource.Id.staging:
				SetTarget (Settings.TargetEnum.Staging);
				break;
			case Resource.Id.testing:
				SetTarget (Settings.TargetEnum.Testing);
				break;
			case Resource.Id.localurl:
				// The target is set before Local opens, and Start runs only if Local returns Ok.
				Settings.Target = Settings.TargetEnum.Local;
				StartActivityForResult (typeof(Local), LocalRequestCode);
				break;
			case Resource.Id.localurltest:
				Settings.Target = Settings.TargetEnum.LocalTest;
				StartActivityForResult (typeof(Local), LocalRequestCode);
				break;
			default:
				return base.OnOptionsItemSelected (item);
			}

			return true;
		}

		/// <summary>
		/// Saves and logs the target, then reloads the login URL, closing all popups.
		/// </summary>
		void SetTarget (Settings.TargetEnum target) {
			Settings.Target = target;
			Log.Event (Log.EventTypeEnum.TARGET, this, target.ToString ());
			Start ();
		}

		#endregion

		#region IOnGestureListener

		/// <summary>
		/// Listener callbacks for the gesture detector in ROEWebView; each returns false or does
		/// nothing, so only that view's double-tap handling acts.
		/// </summary>
		public bool OnDown (MotionEvent e) {
			return false;
		}

		public bool OnFling (MotionEvent e1, MotionEvent e2, float velocityX, float velocityY) {
			return false;
		}

		public void OnLongPress (MotionEvent e) {
		}

		public bool OnScroll (MotionEvent e1, MotionEvent e2, float distanceX, float distanceY) {
			return false;
		}

		public void OnShowPress (MotionEvent e) {
		}

		public bool OnSingleTapUp (MotionEvent e) {
			return false;
		}

		#endregion
	}

}
