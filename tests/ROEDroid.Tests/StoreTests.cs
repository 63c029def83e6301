/*
 * Checks the store side of the app: in-app purchases reported to the server and to the analytics
 * SDK, the rating link and its fallback alert, the install report on each start, the home-screen
 * shortcut, and the purchase list adapter. PlayBilling is primed one buy at a time with
 * SucceedNextBuy. Calls made through JNIEnv are recorded as text, so the analytics calls can be
 * compared whole. Settings.Target picks which app id and client token those calls carry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Widget;
using com.evrenia.roedroid;
using InAppBilling;
using Xamarin.InAppBilling;
using Xunit;

namespace ROEDroid.Tests
{
	public class StoreTests
	{
		/// <summary>
		/// Calls may be recorded from other threads, hence the lock; Last throws if none matched,
		/// which fails the test.
		/// </summary>
		static string LastAdCall (string method) { lock (JNIEnv.Calls) return JNIEnv.Calls.Last (c => c.Contains (method)); }

		[Fact]
		public void PurchaseIsAnsweredUnpaidUnlessPlaySaysPaid ()
		{
			using (var phone = new Phone ()) {
				Assert.Equal (true, phone.Device.Js ("purchase", "gold100"));
				// Without a primed success the buy ends as cancelled: the JS call still returns
				// true, but nothing is posted.
				Assert.True (phone.Logged ("not paid, the user cancelled"));
				Assert.DoesNotContain (phone.Requests, r => r.StartsWith ("POST"));

				PlayBilling.SucceedNextBuy ("gold100", 990000, "EUR");
				Assert.Equal (true, phone.Device.Js ("purchase", "gold100"));
				var post = phone.Requests.Single (r => r.StartsWith ("POST"));
				Assert.Contains ("/deviceapi.aspx?fn=droidpurch&ord=", post);
				Assert.Contains ("%22productId%22:%22gold100%22", post);
				// The signature is cut from between &sig= and the space that ends the path; + must
				// arrive as %2B so form decoding keeps it.
				var sig = post.Split ("&sig=") [1].Split (' ') [0];
				Assert.DoesNotContain ("+", sig);
				// The price is given in micros: 990000 is logged as 0.99, and 1500000 below as
				// 1.5.
				Assert.Equal (32, Convert.FromBase64String (sig.Replace ("%2B", "+")).Length);
				Assert.Equal ("com.facebook.InsightsLogger.logPurchase(context, YOUR_FACEBOOK_CLIENT_TOKEN, YOUR_FACEBOOK_APP_ID, 0.99, EUR, {})", LastAdCall ("logPurchase"));

				// Switching to staging swaps in the staging token and app id for later calls.
				Settings.Target = Settings.TargetEnum.Staging;
				PlayBilling.SucceedNextBuy ("gold100", 1500000, "USD");
				phone.Device.Js ("purchase", "gold100");
				Assert.Equal ("com.facebook.InsightsLogger.logPurchase(context, YOUR_FACEBOOK_STAGING_CLIENT_TOKEN, YOUR_FACEBOOK_STAGING_APP_ID, 1.5, USD, {})", LastAdCall ("logPurchase"));
			}
		}

		[Fact]
		public void WithoutThePlayStorePurchaseAndRatingShowTheNoPlayStoreAlert ()
		{
			using (var phone = new Phone (launch: false)) {
				// The store is removed before launch, so the app sees none from the start and
				// purchase returns false.
				phone.Device.PlayStore = false;
				phone.Launch ();
				Assert.Equal (false, phone.Device.Js ("purchase", "gold100"));
				Assert.Equal ("The Google Play Store is not installed.", phone.Device.Dialogs.Single ().Message);
				// Dismissing the alert first lets Single prove that rating raises a new one while
				// opening nothing.
				phone.Device.PressButton (true);
				phone.Device.Js ("rateApp");
				Assert.Equal ("The Google Play Store is not installed.", phone.Device.Dialogs.Single ().Message);
				Assert.Empty (phone.Device.Opened);
			}
		}

		[Fact]
		public void RateAppOpensTheStorePage ()
		{
			using (var phone = new Phone ()) {
				phone.Device.Js ("rateApp");
				Assert.Equal ("market://details?id=com.evrenia.roedroid", phone.Device.Opened.Single ());
			}
		}

		[Fact]
		public void EachStartReportsTheInstallWithTheTargetsAppId ()
		{
			using (var phone = new Phone ()) {
				Assert.Equal ("com.facebook.Settings.publishInstallAsync(context, YOUR_FACEBOOK_APP_ID)", LastAdCall ("publishInstallAsync"));
				Settings.Target = Settings.TargetEnum.Staging;
				// The relogin link restarts the app, which reports the install again, now with the
				// staging id.
				phone.Device.Link ("roe://relogin");
				Assert.Equal ("com.facebook.Settings.publishInstallAsync(context, YOUR_FACEBOOK_STAGING_APP_ID)", LastAdCall ("publishInstallAsync"));
			}
		}

		[Fact]
		public void TheShortcutOpensSplashWhichLaunchesTheApp ()
		{
			using (var phone = new Phone (launch: false)) {
				phone.Device.Shortcut ();
				// HostResult is what the shortcut host receives: a name, an icon resource and an
				// intent aimed at Splash.
				var (code, data) = phone.Device.HostResult;
				Assert.Equal (Result.Ok, code);
				Assert.Equal ("ROEDroid", data.GetStringExtra (Intent.ExtraShortcutName));
				Assert.Equal ("com.evrenia.roedroid:drawable/icon", ((Intent.ShortcutIconResource)data.Extras.Get (Intent.ExtraShortcutIconResource)).ResourceName);
				var open = (Intent)data.Extras.Get (Intent.ExtraShortcutIntent);
				Assert.Equal (typeof (Splash), open.Component);
				// Starting that intent and idling leaves only MainActivity, so Splash launches it
				// and then finishes itself.
				phone.Device.StartActivity (null, open, -1);
				phone.Device.Idle ();
				Assert.IsType<MainActivity> (phone.Device.Stack.Single ());
			}
		}

		[Fact]
		public void PurchaseAdapterShowsEachProductIdInARecycledRow ()
		{
			using (var phone = new Phone ()) {
				var purchases = new List<Purchase> { new Purchase { ProductId = "gold100" }, new Purchase { ProductId = "servants50" } };
				var adapter = new PurchaseAdapter (phone.Device.Top, purchases);
				Assert.Equal (2, adapter.Count);
				// A null convertView makes the adapter build a new Text1 row; passing that row
				// back returns the same view refilled with the second product.
				var row = (TextView)adapter.GetView (0, null, null);
				Assert.Equal ((Android.Resource.Id.Text1, "gold100"), (row.Id, row.Text));
				Assert.Same (row, adapter.GetView (1, row, null));
				Assert.Equal ("servants50", row.Text);
			}
		}
	}
}
