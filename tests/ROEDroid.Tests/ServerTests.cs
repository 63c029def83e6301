/*
 * Drives the app end to end through the Phone harness and checks the exact device API requests it
 * sends, how it shows push messages and how it handles server failures. Each test owns a Phone in
 * a using block so its device and server are torn down afterwards. Requests are recorded as
 * method, path and headers in one string, so assertions match on prefixes.
 */
using System.Linq;
using Android.App;
using com.evrenia.roedroid;
using Java.Net;
using Xunit;

namespace ROEDroid.Tests
{
	public class ServerTests
	{
		[Fact]
		public void AccountRecoveryPostsTheEmailWithTheDeviceIdAndSessionCookie ()
		{
			using (var phone = new Phone ()) {
				// The expected line shows + as %2B, & as %26 and @ as %40, so the server reads one
				// whole eml value.
				phone.Device.Js ("actrec", "a+b&c@b.example");
				var post = phone.Requests.Single (r => r.StartsWith ("POST"));
				// The uid goes out both as a query value and as a header, and the session cookie
				// value is left open.
				Assert.StartsWith (string.Format ("POST /deviceapi.aspx?fn=droidactrec&eml=a%2Bb%26c%40b.example&uid={0} uid:{0} Cookie:session=", Settings.UId), post);
			}
		}

		[Fact]
		public void RegistrationStoresTheIdAndTellsTheServerAndErrorsAreOnlyLogged ()
		{
			using (var phone = new Phone ()) {
				phone.Device.Js ("loggedOn");
				var id = Settings.RegistrationId;
				Assert.StartsWith ("APA91b", id);
				// The trailing space ends the path, so only a post whose nid is exactly the stored
				// id matches.
				Assert.Contains (phone.Requests, r => r.StartsWith ("POST /deviceapi.aspx?fn=droidsetnotf&on=True&nid=" + id + " "));
				// Unregistering clears the stored id and posts an empty nid; Idle lets that post
				// finish first.
				GCMIntentService.RegisterForNotifications (phone.Device.Top, false);
				phone.Device.Idle ();
				Assert.Equal ("", Settings.RegistrationId);
				Assert.Contains (phone.Requests, r => r.StartsWith ("POST /deviceapi.aspx?fn=droidsetnotf&on=False&nid= "));
				// This count lets the last assertion prove that a failed registration posts
				// nothing.
				var posts = phone.Requests.Length;
				phone.Device.Online = false;
				Settings.ToastTracing = true;
				phone.Device.Js ("loggedOn");
				Assert.True (phone.Logged ("HandleRegistration Registration Failed: SERVICE_NOT_AVAILABLE"));
				Assert.Contains ("Registration Failed: SERVICE_NOT_AVAILABLE", phone.Device.Toasts);
				Assert.Equal (posts, phone.Requests.Length);
			}
		}

		[Fact]
		public void PushMessagesPostNotificationsAndTappingOneBringsTheAppBack ()
		{
			using (var phone = new Phone ()) {
				var main = phone.Device.Top;
				phone.Device.Push (new System.Collections.Generic.Dictionary<string, string> {
					{ "title", "Attack" }, { "msg", "Your village is attacked" }, { "id", "7" }, { "sound", "true" }, { "action", "attack" }, { "attacktime", "12:00" } });
				var n = phone.Device.Notifications [7];
				Assert.Equal (("Attack", "Your village is attacked", NotificationDefaults.All), (n.Title, n.Text, n.Defaults));
				Assert.True (n.Flags.HasFlag (NotificationFlags.AutoCancel));
				// Reusing id 7 replaces the first notification, and with no title the app name is
				// used.
				phone.Device.Push (new System.Collections.Generic.Dictionary<string, string> { { "msg", "Second" }, { "id", "7" }, { "sound", "false" }, { "action", "attack" }, { "attacktime", "13:00" } });
				Assert.Equal ("ROEDroid", phone.Device.Notifications.Single ().Value.Title);

				// Tapping reuses the running activity, passes the latest extras to OnNewIntent and
				// auto-cancels the notification.
				phone.Device.TapNotification (7);
				Assert.Same (main, phone.Device.Stack.Single ());
				Assert.True (phone.Logged ("OnNewIntent: action:attack attacktime:13:00"));
				Assert.Empty (phone.Device.Notifications);
				// A push without an id lands under key 0 and, lacking a sound flag, gets no
				// defaults.
				phone.Device.Push (new System.Collections.Generic.Dictionary<string, string> { { "msg", "no id" } });
				Assert.Equal (("no id", (NotificationDefaults)0), (phone.Device.Notifications [0].Text, phone.Device.Notifications [0].Defaults));
				Assert.Empty (phone.Device.Crashes);
				Assert.DoesNotContain ("wake lock held", phone.Device.Screen ());
			}
		}

		[Fact]
		public void ServerErrorsKeepTheStatusAndUnreachableServersAreCaught ()
		{
			using (var phone = new Phone ()) {
				// A 404 keeps its status and message with empty data, and ErrorInfo stays null.
				var task = new APITask ("http://" + phone.HostPort + "/missing.aspx");
				task.Execute ("");
				phone.Device.Idle ();
				Assert.Equal ((HttpStatus.NotFound, "Not Found", ""), (task.ResponseCode, task.ResponseMessage, task.ResponseData));
				Assert.Null (task.ErrorInfo);
				// With the server stopped, the connection fails, so the task records ErrorInfo and
				// logs instead of throwing.
				phone.Server.Stop ();
				task = new APITask ("http://" + phone.HostPort + "/deviceapi.aspx?fn=x");
				task.Execute ("");
				phone.Device.Idle ();
				Assert.NotNull (task.ErrorInfo);
				Assert.True (phone.Logged ("DoInBackground: Error!"));
			}
		}
	}
}
