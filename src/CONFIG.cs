/*
 * Compile-time constants read by other classes: the default server target, three server base URLs,
 * and the identifiers and keys used for push registration, billing, analytics and Facebook. The
 * FBSTG pair feeds the _Stg methods in FB.
 */
namespace com.evrenia.roedroid
{
	internal class CONFIG
	{
		#region IAP
		public const Settings.TargetEnum DefaultMode = Settings.TargetEnum.Production;
		public const string ProdUrl = "https://www.game.example";
		public const string TestingUrl = "https://testing.game.example";
		public const string StagingUrl = "https://staging.game.example";
		public const string SENDER_ID = "YOUR_GCM_SENDER_ID";
		public const string FLURRYAPIKEY = "YOUR_FLURRY_API_KEY";
		public const string BILLING_PUBLIC_KEY = "YOUR_GOOGLE_PLAY_LICENSE_KEY";

		// FACEBOOK
		public const string FBAPPID = "YOUR_FACEBOOK_APP_ID";
		public const string FBCLIENTTOKEN = "YOUR_FACEBOOK_CLIENT_TOKEN";

		public const string FBSTGAPPID = "YOUR_FACEBOOK_STAGING_APP_ID";
		public const string FBSTGCLIENTTOKEN = "YOUR_FACEBOOK_STAGING_CLIENT_TOKEN";

		#endregion
	}

}
