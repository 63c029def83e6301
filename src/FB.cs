/*
 * Calls static methods of the Facebook Java SDK through raw JNI. A singleton, created on first
 * use, looks up the Settings class and its publishInstallAsync method id once and keeps both
 * handles for later calls. InsightsLogger.logPurchase is looked up again on each call. The public
 * static wrappers take the production or staging app id and client token from CONFIG and forward
 * them to the instance methods. JNI failures inside these methods are caught and logged under
 * FACEBOOK, so callers get no exception.
 */
using Android.App;
using Android.Content;
using Android.Runtime;
using System;
using Java.Lang;
using Java.Math;
using Java.Util;
using Android.OS;

namespace com.evrenia.roedroid
{
	internal class FB
	{
		static FB _instance = null;
		IntPtr _Settings;
		IntPtr _publishInstallAsync;

		static private FB Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new FB();
				}

				return _instance;
			}
		}

		/// <summary>
		/// If either lookup throws, the error is logged, the handles keep their default value, and
		/// the instance is still cached by Instance.
		/// </summary>
		protected FB()
		{
			try {
				this._Settings = JNIEnv.FindClass("com/facebook/Settings");
				// The JNI signature means (Context, String) returning void, and it must match the
				// Java method exactly or the lookup fails.
				this._publishInstallAsync = JNIEnv.GetStaticMethodID(this._Settings, "publishInstallAsync", "(Landroid/content/Context;Ljava/lang/String;)V");
			}
			catch(System.Exception ex)
			{
				Log.Error(Log.ErrorClassEnum.FACEBOOK, this, "FB()", ex);
			}
		}

		/// <summary>
		/// Reads the cached handles through FB.Instance, which is this same object when it is
		/// reached through the static wrappers.
		/// </summary>
		protected void _PublishInstallAsync(Context ctx, Java.Lang.String applicationId)
		{
			try {
				JNIEnv.CallStaticVoidMethod(
					FB.Instance._Settings,
					FB.Instance._publishInstallAsync,
					new JValue(ctx),
					new JValue(applicationId)
				);
			}
			catch(System.Exception ex)
			{
				Log.Error(Log.ErrorClassEnum.FACEBOOK, this, "FB: Settings:publishInstallAsync", ex);
			}
		}

		/// <summary>
		/// The two string arguments are wrapped as Java strings so that they can be passed as
		/// JValue, as the signature's String parameters require.
		/// </summary>
		protected void _LogPurchase(Context ctx, string clientToken, string applicationId ,BigDecimal purchaseAmount, Currency currency, Bundle parameters)
		{
			try {
				IntPtr InsightsLogger = JNIEnv.FindClass ("com/facebook/InsightsLogger");
				IntPtr logPurchase = JNIEnv.GetStaticMethodID (InsightsLogger,
                    "logPurchase",
					"(Landroid/content/Context;Ljava/lang/String;Ljava/lang/String;Ljava/math/BigDecimal;Ljava/util/Currency;Landroid/os/Bundle;)V"
				);
				// The argument order must follow the signature: context, client token, app id,
				// amount, currency, bundle.
				JNIEnv.CallStaticVoidMethod(
					InsightsLogger,
					logPurchase,
					new JValue (ctx),
					new JValue(new Java.Lang.String(clientToken)),
					new JValue(new Java.Lang.String(applicationId)),
					new JValue (purchaseAmount),
					new JValue (currency),
					new JValue (parameters)
				);
			}
			catch(System.Exception ex)
			{
				Log.Error(Log.ErrorClassEnum.FACEBOOK, this, "FB: InsightsLogger:logPurchase", ex);
			}
		}

		public static void PublishInstallAsync(Context ctx)
		{
			FB.Instance._PublishInstallAsync(ctx, new Java.Lang.String(CONFIG.FBAPPID));
		}

		public static void LogPurchase(Context ctx, BigDecimal purchaseAmount, Currency currency, Bundle parameters)
		{
			FB.Instance._LogPurchase(ctx, CONFIG.FBCLIENTTOKEN, CONFIG.FBAPPID, purchaseAmount, currency, parameters);
		}

		/// <summary>
		/// The _Stg variants differ from the plain ones only in passing the staging app id and
		/// token.
		/// </summary>
		public static void PublishInstallAsync_Stg(Context ctx)
		{
			FB.Instance._PublishInstallAsync(ctx, new Java.Lang.String(CONFIG.FBSTGAPPID));
		}

		public static void LogPurchase_Stg(Context ctx, BigDecimal purchaseAmount, Currency currency, Bundle parameters)
		{
			FB.Instance._LogPurchase(ctx, CONFIG.FBSTGCLIENTTOKEN, CONFIG.FBSTGAPPID, purchaseAmount, currency, parameters);
		}
	}
}
