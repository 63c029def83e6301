/*
 * A default Phone launches against its loopback server and must show the chooser page with the
 * version label and no spinner. A phone started offline must stop at the splash alert and send no
 * request at all.
 */
using System.Linq;
using Android.Views;
using Android.Widget;
using com.evrenia.roedroid;
using Xunit;

namespace ROEDroid.Tests
{
	public class LaunchTests
	{
		[Fact]
		public void OnlineLaunchShowsTheChooserPageFromTheGameServer ()
		{
			using (var phone = new Phone ()) {
				Assert.Equal ("MainActivity", phone.Device.Top.GetType ().Name);
				Assert.Single (phone.Device.Stack);
				Assert.Equal ("http://" + phone.HostPort + "/chooselogintype.aspx", phone.Main.Url);
				Assert.Equal (ViewStates.Visible, phone.Main.Visibility);
				Assert.Equal (ViewStates.Gone, phone.Device.Find ("_progress").Visibility);
				Assert.Equal ("1.0", ((TextView)phone.Device.Find ("_version")).Text);
				// Each recorded request holds its request line and header text, so the chooser GET
				// must carry the app's tag with level and version.
				Assert.Contains (phone.Requests, r => r.StartsWith ("GET /chooselogintype.aspx") && r.Contains (";ROEDroid1; ApiLevel=19; ROEAPP=1.0;"));
			}
		}

		[Fact]
		public void OfflineLaunchShowsTheNoConnectivityAlertAndGoesNoFurther ()
		{
			// The phone is not launched yet, so the device can be put offline before the app
			// starts.
			using (var phone = new Phone (launch: false)) {
				phone.Device.Online = false;
				phone.Launch ();
				var dialog = phone.Device.Dialogs.Single ();
				Assert.Equal ("Please check your internet connection.", dialog.Message);
				Assert.Equal (("Try again", "Cancel"), (dialog.Positive.Text, dialog.Negative.Text));
				Assert.Equal ("Splash", phone.Device.Top.GetType ().Name);
				phone.Device.PressButton (false);
				Assert.Single (phone.Device.Stack);
				Assert.Empty (phone.Requests);
			}
		}
	}
}
