using System.IO;
using System.Linq;
using com.evrenia.roedroid;
using GameServer;
using Xunit;

namespace ROEDroid.Tests
{
	public class PageTests
	{
		[Fact]
		public void LoginRequestOpensTheStartPageAndReloginRestarts ()
		{
			using (var phone = new Phone ()) {
				// A login request without a type must not crash, and the chooser page stays.
				phone.Device.Link ("roe://login?page=x");
				Assert.Empty (phone.Device.Crashes);
				Assert.EndsWith ("/chooselogintype.aspx", phone.Main.Url);
				// Keys are read in any case; the URL gets the login type, the stored uid and the
				// time zone offset.
				phone.Device.Link ("roe://login?Type=fb&page=MobileMain.aspx");
				Assert.Equal (string.Format ("http://{0}/MobileMain.aspx?lt=fb&uid={1}&tz={2}", phone.HostPort, Settings.UId, Settings.GetTZOffset ()), phone.Main.Url);
				Assert.Equal ("fb", Settings.LoginType);
				var before = phone.Device.Top;
				// Relogin replaces the activity with a new one rather than stacking another, and
				// it reloads the last login page.
				phone.Device.Link ("roe://relogin");
				Assert.NotSame (before, phone.Device.Top);
				Assert.Single (phone.Device.Stack);
				Assert.Contains ("/MobileMain.aspx?lt=fb", phone.Main.Url);
			}
		}

		[Fact]
		public void LinksLoadInPlaceGoToTheBrowserOrCloseThePopup ()
		{
			using (var phone = new Phone ()) {
				var url = "http://" + phone.HostPort;
				phone.Device.Link (url + "/village.aspx");
				Assert.Equal (url + "/village.aspx", phone.Main.Url);
				// Other schemes and other hosts go to the browser in order, with their case kept.
				phone.Device.Link ("market://details?id=other.app");
				phone.Device.Link ("http://elsewhere.example/Page?T=AbC");
				Assert.Equal (new [] { "market://details?id=other.app", "http://elsewhere.example/Page?T=AbC" }, phone.Device.Opened);
				phone.Device.Online = false;
				// The social site's www host is rewritten to its m. host and set on the main view,
				// even with the device offline.
				phone.Device.Link ("https://www.facebook.com/Groups");
				Assert.Equal ("https://m.facebook.com/Groups", phone.Main.Url);
				phone.Device.Open (url + "/popup.aspx");
				// A login link from a popup closes the popup, leaving only the main web view.
				phone.Device.Link (url + "/LoginToRealm.aspx?r=1");
				Assert.Single (phone.Device.Views ().OfType<ROEWebView> ());
			}
		}

		[Fact]
		public void PopupsOpenOnTopAndCloseFromTheirPageOrTheirScript ()
		{
			using (var phone = new Phone ()) {
				var url = "http://" + phone.HostPort;
				phone.Device.Open (url + "/popup.aspx");
				var popup = phone.Device.CurrentWebView;
				Assert.NotSame (phone.Main, popup);
				Assert.Equal ("popup.aspx", popup.Title);
				// Scripts from execInCurrentWindow run in the popup; closeWindow closes it and
				// runs its script in the main view.
				phone.Device.Js ("execInCurrentWindow", "ROE.a()");
				Assert.Equal ("ROE.a()", popup.Scripts.Single ());
				phone.Device.Js ("closeWindow", "ROE.x()");
				Assert.Same (phone.Main, phone.Device.CurrentWebView);
				Assert.Equal ("ROE.x()", phone.Main.Scripts.Last ());
				phone.Device.Open (url + "/popup2.aspx");
				// The second Close finds no popup and must leave the main view in place.
				phone.Device.Close ();
				phone.Device.Close ();
				Assert.Single (phone.Device.Views ().OfType<ROEWebView> ());
				Assert.Same (phone.Main, phone.Device.CurrentWebView);
			}
		}

		[Fact]
		public void BridgeCallsReachTheApp ()
		{
			using (var phone = new Phone ()) {
				phone.Device.Js ("execInMainWindow", "ROE.b()");
				Assert.Equal ("ROE.b()", phone.Main.Scripts.Last ());
				phone.Device.Js ("toast", "hi there");
				Assert.Contains ("hi there", phone.Device.Toasts);
				phone.Device.Js ("log", "from the page");
				Assert.True (phone.Logged ("Log: msg:from the page"));
				var cache = Path.Combine (phone.Device.DataDir, "app_ROEDroidCache");
				// The cache folder fills during launch, so it has files to clear.
				Assert.NotEmpty (Directory.GetFiles (cache));
				phone.Device.Js ("clearCache");
				Assert.Empty (Directory.GetFiles (cache));
				phone.Device.Link ("roe://login?type=fb&page=mobilemain.aspx");
				phone.Device.Js ("refresh");
				Assert.Contains ("/mobilemain.aspx?lt=fb", phone.Main.Url);
				phone.Device.Js ("reset");
				Assert.Equal ("http://" + phone.HostPort + "/chooselogintype.aspx", phone.Main.Url);
				// Reset also drops tester status, which loggedOn2 with level 1 gives back.
				Assert.False (Settings.IsTester);
				phone.Device.Js ("loggedOn2", "1");
				Assert.Equal ("1", Settings.UserLevel);
				Assert.True (Settings.IsTester);
			}
		}

		[Fact]
		public void ADoubleTapRunsTheFramesDoubleTapAndASingleTapDoesNot ()
		{
			using (var phone = new Phone ()) {
				// Only the second of two taps counts as a double tap, and it runs the frame script
				// once.
				phone.Device.Tap ();
				Assert.Empty (phone.Main.Scripts);
				phone.Device.Tap ();
				Assert.Equal ("ROE.Frame.doubleTap()", phone.Main.Scripts.Single ());
			}
		}

		[Fact]
		public void PageErrorsShowTheirAlertsAndTryAgainReloads ()
		{
			using (var phone = new Phone ()) {
				var port = int.Parse (phone.HostPort.Split (':') [1]);
				phone.Server.Stop ();
				phone.Device.Link ("http://" + phone.HostPort + "/village.aspx");
				Assert.Equal ("Please check your internet connection.", phone.Device.Dialogs.Single ().Message);
				// A new server on the same port lets Try again reload the page that failed.
				var server = new Server (port);
				phone.Device.PressButton (true);
				Assert.Equal ("village.aspx", phone.Main.Title);
				Assert.Empty (phone.Device.Dialogs);

				// An unsupported scheme gives the general alert; Cancel dismisses it and Close
				// removes the popup.
				phone.Device.Open ("ftp://files.example/map");
				Assert.Equal ("Something happened. Please try again.", phone.Device.Dialogs.Single ().Message);
				phone.Device.PressButton (false);
				phone.Device.Close ();

				// HTTPS to the plain server raises an SSL error, which is logged and cancels the
				// load without an alert.
				phone.Device.Open ("https://" + phone.HostPort + "/secure.aspx");
				Assert.True (phone.Logged ("OnReceivedSslError Invalid"));
				Assert.True (phone.Logged ("SSL error, load cancelled"));
				Assert.Empty (phone.Device.Dialogs);
				// Dispose stops only phone.Server, so this replacement server is stopped here.
				server.Stop ();
			}
		}

		[Fact]
		public void ChromeClientLogsConsoleMessagesAndAnswersQuotaRequests ()
		{
			using (var phone = new Phone ()) {
				phone.Device.PageConsole ("hello from the page");
				Assert.True (phone.Logged ("OnConsoleMessage: message:hello from the page"));
				phone.Device.DatabaseQuota (5000);
				Assert.True (phone.Logged ("database quota now 5000"));
				phone.Device.AppCacheQuota (7000);
				Assert.True (phone.Logged ("app cache quota now 7000"));
			}
		}
	}
}
