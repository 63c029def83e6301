/*
 * Checks the options menu: which items a user sees by level and tester status, and that each item
 * does what the matching bridge call does. It also checks that the server-target and local-URL
 * items reload the app from the chosen server. Items are compared by the names the device gives
 * their ids.
 */
using System.Linq;
using Android.Views;
using Android.Widget;
using com.evrenia.roedroid;
using Xunit;

namespace ROEDroid.Tests
{
	public class MenuTests
	{
		static string[] Items (Phone phone)
		{
			Menu menu = null;
			// The menu is read inside Device.Run, and only its item names leave the call.
			phone.Device.Run (() => menu = phone.Device.CurrentMenu);
			return menu.Items.Select (i => phone.Device.Name (i.ItemId)).ToArray ();
		}

		[Fact]
		public void TestersGetTheDevMenuUntilTheyHideItForThisRun ()
		{
			using (var phone = new Phone ()) {
				Assert.Equal (new [] { "refresh", "music", "sfx", "close" }, Items (phone));
				// Level 3 keeps the plain four items; the no-argument loggedOn sets level "2",
				// which adds the dev items except the buy item.
				phone.Device.Js ("loggedOn2", "3");
				Assert.Equal (4, Items (phone).Length);
				phone.Device.Js ("loggedOn");
				Assert.Equal ("2", Settings.UserLevel);
				Assert.Contains ("localurltest", Items (phone));
				Assert.DoesNotContain ("buy50servants", Items (phone));
				// Hiding lasts only for this run: after closing and relaunching, the full 14-item
				// menu is back.
				phone.Device.OptionsMenu ("hidedevmenu");
				Assert.Equal (4, Items (phone).Length);
				phone.Device.OptionsMenu ("close");
				phone.Launch ();
				Assert.Equal (14, Items (phone).Length);
			}
		}

		[Fact]
		public void MenuItemsDoWhatTheBridgeDoes ()
		{
			using (var phone = new Phone ()) {
				phone.Device.Js ("loggedOn2", "1");
				phone.Device.OptionsMenu ("music");
				Assert.Null (phone.Device.Music);
				Assert.False (Settings.Music);
				phone.Device.OptionsMenu ("sfx");
				Assert.False (Settings.SFX);
				phone.Device.Link ("roe://login?type=fb&page=mobilemain.aspx");
				// Refresh must send exactly one new request; deeprefresh then reloads the last
				// login page with its login type.
				var gets = phone.Requests.Length;
				phone.Device.OptionsMenu ("refresh");
				Assert.Equal (gets + 1, phone.Requests.Length);
				phone.Device.OptionsMenu ("deeprefresh");
				Assert.Contains ("/mobilemain.aspx?lt=fb", phone.Main.Url);
				phone.Device.OptionsMenu ("reset");
				Assert.EndsWith ("/chooselogintype.aspx", phone.Main.Url);
				phone.Device.OptionsMenu ("rateapp");
				// Rating opens the store link for the app's own package.
				Assert.Equal ("market://details?id=com.evrenia.roedroid", phone.Device.Opened.Single ());
				phone.Device.OptionsMenu ("close");
				Assert.Empty (phone.Device.Stack);
			}
		}

		[Fact]
		public void ToastTracingShowsTheAppsTraceToastsWhileOn ()
		{
			using (var phone = new Phone ()) {
				phone.Device.Js ("loggedOn2", "1");
				phone.Device.OptionsMenu ("toasttracing");
				phone.Device.Link ("roe://relogin");
				Assert.Contains ("ROERequest: roe://relogin", phone.Device.Toasts);
				phone.Device.Toasts.Clear ();
				phone.Device.OptionsMenu ("toasttracing");
				phone.Device.Link ("roe://relogin");
				Assert.Empty (phone.Device.Toasts);
			}
		}

		[Fact]
		public void TargetItemsSwitchTheServerAndReload ()
		{
			using (var phone = new Phone ()) {
				phone.Device.Js ("loggedOn2", "1");
				phone.Device.OptionsMenu ("staging");
				// Each target item switches the server and reloads that server's chooser page.
				Assert.Equal ("https://staging.strategygame.example/chooselogintype.aspx", phone.Main.Url);
				phone.Device.OptionsMenu ("testing");
				Assert.Equal (Settings.TargetEnum.Testing, Settings.Target);
				Assert.Equal ("https://testing.strategygame.example/chooselogintype.aspx", phone.Main.Url);
				phone.Device.OptionsMenu ("production");
				Assert.Equal ("https://www.strategygame.example/chooselogintype.aspx", phone.Main.Url);
			}
		}

		[Fact]
		public void TheLocalServerScreenStoresTheUrlAndTheAppLoadsFromIt ()
		{
			using (var phone = new Phone ()) {
				phone.Device.Js ("loggedOn2", "1");
				phone.Device.OptionsMenu ("production");
				phone.Device.OptionsMenu ("localurl");
				Assert.Equal ("Set IP", phone.Device.Top.Title);
				Assert.Equal ("http://" + phone.HostPort, ((TextView)phone.Device.Find ("_localurl")).Text);
				phone.Device.TypeText ("_localurl", phone.HostPort);
				phone.Device.Click ("_ok");
				Assert.IsType<MainActivity> (phone.Device.Stack.Single ());
				Assert.Equal ("http://" + phone.HostPort + "/chooselogintype.aspx", phone.Main.Url);
				Assert.Equal ("chooselogintype.aspx", phone.Main.Title);
				// The localurltest item loads the stored URL's root itself, with no chooser page
				// added.
				phone.Device.OptionsMenu ("localurltest");
				phone.Device.Click ("_ok");
				Assert.Equal (Settings.TargetEnum.LocalTest, Settings.Target);
				Assert.Equal ("http://" + phone.HostPort, phone.Main.Url);
			}
		}
	}
}
