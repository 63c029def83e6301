/*
 * Activity that answers a launcher's request to create a shortcut. It returns, with Result.Ok, an
 * intent naming the Splash activity together with the ROE string as the label and the app icon. It
 * then finishes at once without showing any UI.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;

namespace com.evrenia.roedroid
{
	[Activity(Label="Realm of Empires")]
	public class Shortcut : Activity
	{
		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);
			Intent.ShortcutIconResource icon = Android.Content.Intent.ShortcutIconResource.FromContext(this, Resource.Drawable.icon);
			
			Intent newShortcut = new Intent();
			Intent shortcutIntent = new Intent(this, typeof(Splash));
			newShortcut.PutExtra(Intent.ExtraShortcutIntent, shortcutIntent);
			newShortcut.PutExtra(Intent.ExtraShortcutName, GetString(Resource.String.ROE));
			newShortcut.PutExtra(Intent.ExtraShortcutIconResource, icon);
			SetResult(Result.Ok, newShortcut);
			Finish();
		}
	}
}
