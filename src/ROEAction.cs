/*
 * Wraps a ROEActionDelegate and one argument as a Java Runnable, so anything that accepts a
 * Runnable can call the delegate with that argument.
 */
using Android.Runtime;
using Java.Lang;

namespace com.evrenia.roedroid
{
	public class ROEAction : Java.Lang.Object, IRunnable
	{
		ROEActionDelegate _target;
		object _param;

		public ROEAction (ROEActionDelegate target, object param)
		{
			_target = target;
			_param = param;
		}

		public void Run ()
		{
			_target(_param);
		}
	}
}
