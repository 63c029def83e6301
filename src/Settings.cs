/*
 * Keeps the app's persisted settings in private shared preferences and builds the server URLs from
 * them. Every preference read and write goes through Prefs, and every write is committed at once.
 * The stored Target picks the base Url; Host, LoginUrl and the private ApiUrl are derived from it,
 * and the API helpers append a function name and query parameters to ApiUrl. Some properties read
 * others: LoginUrl reads LoginType, StartPage and UId, and the UserLevel setter reads Target.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Provider;
using Android.Webkit;
using Java.Util;
using Android.Media;


namespace com.evrenia.roedroid
{
	public class Settings
	{
		public enum TargetEnum
		{
			Production, Staging, Testing, Local, LocalTest
		}

		public static string StartPage {
			get { 
				return GetPref ("StartPage", "chooserealmmobile.aspx");
			}
			set { 
				SetPref ("StartPage", value);
			}
		}

		// Host
		// —————————————————————————————————————————————————————————————
		public static string Host {
			get { 
				string host = Url;

				if (Target == TargetEnum.LocalTest) {
					Uri uri = new Uri (Settings.Url);
					host = uri.Host;
				}

				return host;
			}
		}

		// Url
		// —————————————————————————————————————————————————————————————
		public static string Url {
			get { 
				string url = null;

				switch (Target) {
				case TargetEnum.Production:
					url = "https://www.strategygame.example";
					break;
				case TargetEnum.Staging:
                    url = "https://staging.strategygame.example";
					break;
				case TargetEnum.Testing:
                    url = "https://testing.strategygame.example";
					break;
				// Local and LocalTest share LocalUrl; they differ only in how Host and LoginUrl
				// treat it.
				case TargetEnum.Local:
				case TargetEnum.LocalTest:
					url = LocalUrl;
					break;
				}

				return url;			
			}
		}

		// LoginUrl
		// —————————————————————————————————————————————————————————————
		public static string LoginUrl {
			get { 
				string loginUrl;

				switch (Target) {
				case TargetEnum.LocalTest:
					loginUrl = Url;
					break;
				default:

					if (String.IsNullOrEmpty (LoginType)) {
						loginUrl = String.Format ("{0}/{1}", Url, "chooselogintype.aspx");
					} else {
						loginUrl = String.Format ("{0}/{1}?lt={2}&uid={3}&tz={4}", 
							Url, StartPage, LoginType, UId, GetTZOffset ());
					}

					break;
				}

				return loginUrl;
			}
		}

		/// <summary>
		/// The result ends with "fn=", so each helper appends its function name directly, followed
		/// by "&amp;" parameters.
		/// </summary>
		private static string ApiUrl { get { return String.Format ("{0}/{1}?fn=", Url, "deviceapi.aspx"); } }

		// Target
		// —————————————————————————————————————————————————————————————
		public static TargetEnum Target {
			get { 
				// Falls back to Production when nothing is stored. Enum.Parse throws if the stored
				// string is not a member name.
				string target = Prefs.GetString ("Target", TargetEnum.Production.ToString ());
				return (TargetEnum)Enum.Parse(typeof(TargetEnum), target);
			}
			set { 
				var edit = Prefs.Edit ();
				edit.PutString ("Target", value.ToString ());
				edit.Commit ();
			}
		}

		// GetAuthCookie
		// —————————————————————————————————————————————————————————————
		public static string GetAuthCookie ()
		{
			var cookieManager = CookieManager.Instance;
			return cookieManager.GetCookie (Settings.Url);
		}

		// GetTZOffset
		// —————————————————————————————————————————————————————————————
		public static int GetTZOffset ()
		{
			int tzOffset = 0;

			try {
				var now = new Java.Util.Date ();
				// GetOffset returns milliseconds, including daylight saving at this instant.
				// Integer division truncates toward zero, so +5:30 (19800000 ms) becomes 5. Any
				// exception leaves the offset at 0.
				tzOffset = Java.Util.TimeZone.Default.GetOffset (now.Time) / 3600000;
			} catch {
			}

			return tzOffset;
		}

		// GetNotfAPIUrl
		// —————————————————————————————————————————————————————————————
		public static string GetNotfAPIUrl (bool on, string regId)
		{
			return String.Format ("{0}droidsetnotf&on={1}&nid={2}",
				ApiUrl, on.ToString (), regId);			
		}

		// GetPurchAPIUrl
		// —————————————————————————————————————————————————————————————
		public static string GetPurchAPIUrl (string ord, string sig)
		{
			// Only "+" in the signature is percent-encoded, as "%2B"; ord is inserted unchanged.
			return String.Format ("{0}droidpurch&ord={1}&sig={2}",
				ApiUrl, ord, sig.Replace ("+", "%2B"));			
		}

		// GetActRecUrl
		// —————————————————————————————————————————————————————————————
		public static string GetActRecUrl (string email)
		{
            return String.Format("{0}droidactrec&eml={1}&uid={2}", 
				ApiUrl, Uri.EscapeDataString (email), UId);			
		}

		// SetNotifications
		// —————————————————————————————————————————————————————————————
		public static void SetNotifications (bool on, string regId)
		{
			// The id is stored before the server call, so it is kept even if that call fails. Both
			// branches pass the same flag that "on" holds.
			Settings.RegistrationId = regId;

			if (on) {
				API.Setnotifications (true, regId);
			} else {
				API.Setnotifications (false, regId);
			}
		}

		// UId
		// —————————————————————————————————————————————————————————————
		public static string UId {
			get {
				return Android.Provider.Settings.Secure.GetString (Application.Context.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
			}
		}

		// Music
		// —————————————————————————————————————————————————————————————
		public static bool Music {
			get { 
				return GetPref ("Music", true);
			}
			set { 
				SetPref ("Music", value);
			}
		}

		// SFX
		// —————————————————————————————————————————————————————————————
		public static bool SFX {
			get { 
				return GetPref ("SFX", true);
			}
			set { 
				SetPref ("SFX", value);
			}
		}

		// RegistrationId
		// —————————————————————————————————————————————————————————————
		public static string RegistrationId {
			get { 
				// A null result means no registration id has been stored.
				return GetPref ("RegistrationId", null);
			}
			private set { 
				SetPref ("RegistrationId", value);
			}
		}

		// ToastTracing
		// —————————————————————————————————————————————————————————————
		public static bool ToastTracing {
			get { 
				return GetPref ("ToastTracing", false);
			}
			set { 
				SetPref ("ToastTracing", value);
			}
		}

		// LocalUrl
		// —————————————————————————————————————————————————————————————
		public static string LocalUrl {
			get { 
				var localurl = Prefs.GetString ("LocalUrl", "");
				if (!localurl.StartsWith ("http://") && !localurl.StartsWith ("https://")) {
					localurl = String.Format ("{0}{1}", "http://", localurl);
				}
				return localurl;
			}
			set { 
				var edit = Prefs.Edit ();
				// Calling ToString on a null value throws, so the setter needs a non-null string.
				edit.PutString ("LocalUrl", value.ToString ());
				edit.Commit ();
			}
		}

		// LoginType
		// —————————————————————————————————————————————————————————————
		public static string LoginType {
			get { 
				var loginType = GetPref ("LoginType", "");
				// Maps a null result to an empty string, so LoginUrl can treat missing and empty
				// the same way.
				if (loginType == null) {
					loginType = "";
				}
				return loginType;
			}
			set { 
				SetPref ("LoginType", value);
			}
		}

		// Volume
		// —————————————————————————————————————————————————————————————
		public static float Volume {
			get { 
				return GetPref ("Volume", 1.0f);
			}
			set { 
				SetPref ("Volume", value);
			}
		}

		// UserLevel
		// —————————————————————————————————————————————————————————————
		public static string UserLevel {
			get { 
				return GetPref ("UserLevel", "0");
			}
			set {
				var userLevel = value;

				// If null level, then set to tester if local
				if (userLevel == "0") {
                    if (Target == TargetEnum.Local || Target == TargetEnum.LocalTest) {
						userLevel = "2";
					}
				}

				SetPref ("UserLevel", userLevel);
			}
		}

		// IsTester
		// —————————————————————————————————————————————————————————————
		public static bool IsTester {
			get { 
				// Only "1" and "2" count as testers, so the default "0" does not.
				return UserLevel == "1" || UserLevel == "2";
			}
		}

		// Version 
		// —————————————————————————————————————————————————————————————
		public static string Version {
			get { 
				// Stays "unknown" if the package lookup throws.
				var version = "unknown";

				try {
					var packageName = Application.Context.ApplicationInfo.PackageName;
					var pi = Application.Context.ApplicationContext.PackageManager.GetPackageInfo (packageName, PackageInfoFlags.MetaData);
					version = pi.VersionName;
				} catch {
				}

				return version;
			}
		}

		// ROEUserAgentString
		// —————————————————————————————————————————————————————————————
		public static string ROEUserAgentString
		{
			get {
				// Produces text such as "ROEDroid1; ApiLevel=19; ROEAPP=1.2; ", ending in a
				// semicolon and a space.
				return String.Format ("{0}; {1}={2}; {3}={4}; ", 
					"ROEDroid1", 
					"ApiLevel", Build.VERSION.Sdk, 
					"ROEAPP", Version);
			}
		}

		// Prefs
		// —————————————————————————————————————————————————————————————
		private static ISharedPreferences Prefs
		{
			get { 
				// Opens a preferences file named after the package, in private mode, on each
				// access.
				return Application.Context.GetSharedPreferences (
					Application.Context.ApplicationInfo.PackageName, FileCreationMode.Private);
			}
		}

		// SetPref
		// —————————————————————————————————————————————————————————————
		private static void SetPref (string key, bool value)
		{
			// Commit writes synchronously, so the next GetPref sees the new value.
			var edit = Prefs.Edit ();
			edit.PutBoolean (key, value);
			edit.Commit ();
		}

		private static void SetPref (string key, string value)
		{
			var edit = Prefs.Edit ();
			edit.PutString (key, value);
			edit.Commit ();
		}

		private static void SetPref (string key, float value)
		{
			var edit = Prefs.Edit ();
			edit.PutFloat (key, value);
			edit.Commit ();
		}

		// GetPref
		// —————————————————————————————————————————————————————————————
		private static bool GetPref (string key, bool def)
		{
			return Prefs.GetBoolean (key, def);
		}

		private static string GetPref (string key, string def)
		{
			return Prefs.GetString (key, def);
		}

		private static float GetPref (string key, float def)
		{
			return Prefs.GetFloat (key, def);
		}
	}
}
