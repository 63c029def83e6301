/*
 * Provides UTF-8 conversion helpers, a network connectivity check, and alert dialogs built from
 * string resources, plus extensions that split a custom-scheme URI into a request name and query
 * pairs. The public alert methods each choose a message resource and pass it to one of two private
 * builders. Both builders share the title and icon, and only the positive button runs the optional
 * callback.
 */
using System;
using System.Text;
using System.Collections.Generic;

using Android.App;
using Android.Runtime;
using Android.Content;
using Android.Net;
using Android.Preferences;
using Android.Views.InputMethods;
using Android.Views;
using Android.Widget;
using Android.OS;

namespace com.evrenia.roedroid
{
	public class Util
	{
		public static byte[] GetBytes (string s)
		{
			// The parameterless encoding writes no byte-order mark and replaces invalid bytes with
			// U+FFFD rather than throwing.
			UTF8Encoding encoding = new UTF8Encoding ();
			return encoding.GetBytes (s);
		}

		public static string GetString (byte[] b)
		{
			UTF8Encoding encoding = new UTF8Encoding ();
			return encoding.GetString (b);
		}

		public static bool IsNetworkAvailable (Context ctx)
		{
			ConnectivityManager cm = (ConnectivityManager)ctx.GetSystemService (Context.ConnectivityService);
			NetworkInfo ni = cm.ActiveNetworkInfo;
			// A null network means there is no active network at all. A non-null one can still
			// report that it is not connected.
			if (ni == null || !ni.IsConnected) {
				return false;
			}
			return true;
		}

		public static void ShowNoConnectivityAlert (Context ctx, Action callback)
		{
			ShowAlertTryAgainCancel (ctx, Resource.String.NoConnectivity, callback);
		}

		public static void ShowSomethingHappenedAlert (Context ctx, Action callback)
		{
			ShowAlertTryAgainCancel (ctx, Resource.String.SomethingHappened, callback);
		}

		public static void ShowPlayStoreNotInstalledAlert (Context ctx)
		{
			// With a null callback, pressing OK only dismisses the dialog.
			ShowAlertOK (ctx, Resource.String.NoPlayStore, null);
		}

		static void ShowAlertOK (Context ctx, int errResId, Action callback)
		{
			AlertDialog.Builder builder = new AlertDialog.Builder (ctx);
			builder.SetMessage (ctx.GetString (errResId));
			builder.SetTitle (ctx.GetString (Resource.String.title_alert));
			builder.SetIcon (Android.Resource.Drawable.IcDialogAlert);
			builder.SetPositiveButton (ctx.GetString (Resource.String.OK), (sender, e) => {
				if (callback != null) {
					callback ();
				}
			});
			builder.Show ();
		}

		static void ShowAlertTryAgainCancel (Context ctx, int errResId, Action callback)
		{
			AlertDialog.Builder builder = new AlertDialog.Builder (ctx);
			builder.SetMessage (ctx.GetString (errResId));
			builder.SetTitle (ctx.GetString (Resource.String.title_alert));
			builder.SetIcon (Android.Resource.Drawable.IcDialogAlert);
			builder.SetPositiveButton (ctx.GetString (Resource.String.TryAgain), (sender, e) => {
				if (callback != null) {
					callback ();
				}
			});
			// The empty handler makes Cancel simply dismiss the dialog without running the retry
			// callback.
			builder.SetNegativeButton (ctx.GetString (Resource.String.Cancel), (sender, e) => {
			});
			builder.Show ();
		}
	}

	public delegate void ROEActionDelegate (object param);

	public static class UriExtensions
	{
		/// <summary>
		/// The request name: "login" for roe://login?type=fb&amp;page=p.
		/// </summary>
		public static string ParseUrl (this System.Uri uri)
		{
			return uri.Host;
		}

		/// <summary>
		/// The query's pairs, unescaped: type=fb and page=p for roe://login?type=fb&amp;page=p.
		/// </summary>
		public static Dictionary<string, string> ParseQueryString (this System.Uri uri)
		{
			var values = new Dictionary<string, string> ();
			// Empty entries are dropped, so "?a=1&&b" yields the pairs "a=1" and "b".
			foreach (var pair in uri.Query.TrimStart ('?').Split (new [] { '&' }, StringSplitOptions.RemoveEmptyEntries)) {
				// The limit of 2 keeps any further '=' in the value, so "t=a=b" gives the key t
				// and the value "a=b".
				var kv = pair.Split (new [] { '=' }, 2);
				// Unescaping after the split keeps an encoded %26 inside its value. A key with no
				// '=' maps to an empty string, and a repeated key keeps its last value.
				values [System.Uri.UnescapeDataString (kv [0])] = kv.Length > 1 ? System.Uri.UnescapeDataString (kv [1]) : "";
			}
			return values;
		}
	}
}
