/*
 * Activity that lets the user edit Settings.LocalUrl in a text field. Tapping OK saves the text,
 * returns Result.Ok to the caller and closes the activity; leaving any other way saves nothing.
 */
using System;

using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;

namespace com.evrenia.roedroid
{
	[Activity(Label="Set IP")]
	public class Local : Activity
	{
		Button _ok;
		TextView _localUrl;

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			SetContentView(Resource.Layout.Local);
			
			// The layout's view is an AutoCompleteTextView, held here through its TextView base
			// type.
			_localUrl = FindViewById<AutoCompleteTextView>(Resource.Id._localurl);
			_localUrl.Text = Settings.LocalUrl;

			_ok = FindViewById<Button>(Resource.Id._ok);
			_ok.Click += new EventHandler(_ok_Click);
		}

		void _ok_Click (object sender, EventArgs e)
		{
			Settings.LocalUrl = _localUrl.Text;
			this.SetResult(Result.Ok);
			this.Finish();
		}
		
	}
}
