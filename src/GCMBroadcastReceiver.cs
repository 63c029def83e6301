/*
 * Receives broadcast intents and hands each one to GCMIntentService.Run, which holds a wake lock
 * while the service handles the intent. The receiver then reports Result.Ok.
 */
using System;

using Android.App;
using Android.Content;
using Android.Runtime;
using Android.OS;
using Android.Util;

namespace com.evrenia.roedroid
{
	public class GCMBroadcastReceiver : BroadcastReceiver
	{ 
		public override void OnReceive(Context context, Intent intent)
		{
			Log.Info("ROEDroid", string.Format("OnReceive:{0}", intent.Action));
			GCMIntentService.Run(context, intent);
			SetResult(Result.Ok, null, null);
		}
	}
}
