/*
 * Checks Settings' URL rules per target, who counts as a tester, the case-insensitive page checks
 * and the log formatting. The unlaunched Phone only provides fresh settings.
 */
using System.Collections.Generic;
using com.evrenia.roedroid;
using Xunit;

namespace ROEDroid.Tests
{
	public class RulesTests
	{
		[Fact]
		public void UrlsDependOnTheTargetAndTheStoredLocalUrl ()
		{
			using (var phone = new Phone (launch: false)) {
				Settings.LocalUrl = "https://dev.example:81";
				// On the Local target the stored URL keeps its scheme and port in both the login
				// URL and Host; LocalTest uses the bare URL, and Host drops to the host name.
				Assert.Equal ("https://dev.example:81/chooselogintype.aspx", Settings.LoginUrl);
				Assert.Equal ("https://dev.example:81", Settings.Host);
				Settings.Target = Settings.TargetEnum.LocalTest;
				Assert.Equal ("https://dev.example:81", Settings.LoginUrl);
				Assert.Equal ("dev.example", Settings.Host);
				Settings.Target = Settings.TargetEnum.Production;
				// A plus sign in the signature is escaped as %2B.
				Assert.Equal ("https://www.strategygame.example/deviceapi.aspx?fn=droidpurch&ord=o&sig=a%2Bb%2B", Settings.GetPurchAPIUrl ("o", "a+b+"));
			}
		}

		[Fact]
		public void LevelZeroIsATesterOnlyOnTheLocalTargets ()
		{
			using (var phone = new Phone (launch: false)) {
				Settings.Target = Settings.TargetEnum.Production;
				Settings.UserLevel = "0";
				Assert.False (Settings.IsTester);
				Settings.Target = Settings.TargetEnum.LocalTest;
				Settings.UserLevel = "0";
				// Level 0 counts as a tester only on the local targets, and level 3 does not.
				Assert.True (Settings.IsTester);
				Settings.UserLevel = "3";
				Assert.False (Settings.IsTester);
			}
		}

		[Fact]
		public void PageKindsAreFoundInAnyCase ()
		{
			Assert.True (CONSTHelper.IsLoginOrLogout ("http://h/LogoutOfRealm.aspx"));
			Assert.False (CONSTHelper.IsLoginOrLogout ("http://h/realm.aspx"));
			Assert.True (CONSTHelper.IsMobileMain ("http://h/MobileMain.aspx?x=1"));
			// A null URL gives false rather than throwing.
			Assert.False (CONSTHelper.IsMobileMain (null));
		}

		[Fact]
		public void LogFormatsEventsAndNames ()
		{
			Assert.Equal ("a.b", Log.ToString (new [] { "a", "b" }));
			Assert.Equal ("<url,u><code,200>", Log.ToString (new Dictionary<string, string> { { "url", "u" }, { "code", "200" } }));
		}
	}
}
