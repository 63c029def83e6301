// Stand-in for Android's views and widgets (Android.Views, Android.Widget): views inflated from the
// app's layout XML, menus from its menu XML, touches, gestures, keys and toasts, shown on the
// stand-in device's screen (StandIn.Device).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using StandIn;

namespace Android.Views
{
	public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

	public class View : Java.Lang.Object
	{
		public const int NoId = -1;
		static int _nextId;

		public View (Context context) { Context = context; }

		public Context Context { get; private set; }
		public int Id { get; set; } = NoId;
		public ViewStates Visibility { get; set; }
		public ViewGroup Parent { get; internal set; }
		public bool SoundEffectsEnabled { get; set; }
		public bool AnimationCacheEnabled { get; set; }
		public bool LongClickable { get; set; }
		public bool HapticFeedbackEnabled { get; set; }

		public event EventHandler<TouchEventArgs> Touch;

		public static int GenerateViewId () { return System.Threading.Interlocked.Increment (ref _nextId); }

		/// <summary>
		/// The colour is ignored in this stub.
		/// </summary>
		public void SetBackgroundColor (Android.Graphics.Color color) { }

		public T FindViewById<T> (int id) where T : View
		{
			return Device.Current.Views (this).FirstOrDefault (v => v.Id == id) as T;
		}

		public bool DispatchTouch (MotionEvent e)
		{
			var args = new TouchEventArgs (false, e);
			Touch?.Invoke (this, args);
			return args.Handled;
		}

		public class TouchEventArgs : EventArgs
		{
			public TouchEventArgs (bool handled, MotionEvent e) { Handled = handled; Event = e; }
			public bool Handled { get; set; }
			public MotionEvent Event { get; private set; }
		}
	}

	public class ViewGroup : View
	{
		internal readonly List<View> Children = new List<View> ();

		public ViewGroup (Context context) : base (context) { }

		public void AddView (View child)
		{
			child.Parent = this;
			Children.Add (child);
		}

		public void RemoveView (View view)
		{
			if (Children.Remove (view)) view.Parent = null;
		}
	}

	public enum MotionEventActions { Down = 0, Up = 1, Move = 2 }

	public class MotionEvent : Java.Lang.Object
	{
		public MotionEvent (MotionEventActions action) { Action = action; }
		public MotionEventActions Action { get; private set; }
		public long EventTime { get; } = Environment.TickCount64;
		public override string ToString () { return string.Format ("MotionEvent {{ action={0} eventTime={1} }}", Action, EventTime); }
	}

	/// <summary>A second Down within DoubleTapTimeout of the first tap's Up starts a double tap.</summary>
	public class GestureDetector : Java.Lang.Object
	{
		public const int DoubleTapTimeout = 300;
		readonly IOnGestureListener _listener;
		long _lastUp = -1;
		bool _inDoubleTap;

		public GestureDetector (IOnGestureListener listener) { _listener = listener; }

		public event EventHandler<DoubleTapEventArgs> DoubleTap;
		public event EventHandler<DoubleTapEventEventArgs> DoubleTapEvent;

		/// <summary>
		/// Only down, single tap up and double tap are raised here. Long press, show press, scroll
		/// and fling never fire, and the method always returns true, where Android returns whether
		/// the event was handled.
		/// </summary>
		public bool OnTouchEvent (MotionEvent e)
		{
			if (e.Action == MotionEventActions.Down) {
				_inDoubleTap = _lastUp >= 0 && e.EventTime - _lastUp <= DoubleTapTimeout;
				_lastUp = -1;
				_listener.OnDown (e);
				if (_inDoubleTap) DoubleTap?.Invoke (this, new DoubleTapEventArgs (true, e));
			}
			if (_inDoubleTap) DoubleTapEvent?.Invoke (this, new DoubleTapEventEventArgs (true, e));
			if (e.Action == MotionEventActions.Up) {
				if (!_inDoubleTap) {
					_listener.OnSingleTapUp (e);
					_lastUp = e.EventTime;
				}
				_inDoubleTap = false;
			}
			return true;
		}

		public interface IOnGestureListener
		{
			bool OnDown (MotionEvent e);
			bool OnFling (MotionEvent e1, MotionEvent e2, float velocityX, float velocityY);
			void OnLongPress (MotionEvent e);
			bool OnScroll (MotionEvent e1, MotionEvent e2, float distanceX, float distanceY);
			void OnShowPress (MotionEvent e);
			bool OnSingleTapUp (MotionEvent e);
		}

		public class DoubleTapEventArgs : EventArgs
		{
			/// <summary>
			/// The handled argument is dropped in this stub, where Android's event args keep it as
			/// Handled.
			/// </summary>
			public DoubleTapEventArgs (bool handled, MotionEvent e) { Event = e; }
			public MotionEvent Event { get; private set; }
		}

		public class DoubleTapEventEventArgs : EventArgs
		{
			public DoubleTapEventEventArgs (bool handled, MotionEvent e) { Event = e; }
			public MotionEvent Event { get; private set; }
		}
	}

	public enum Keycode { VolumeUp = 24, VolumeDown = 25 }

	public enum KeyEventActions { Down = 0 }

	public class KeyEvent : Java.Lang.Object
	{
		public KeyEvent (KeyEventActions action, Keycode code) { }
	}

	/// <summary>Builds views from the app's layout XML, or the platform's one-line list item.</summary>
	public class LayoutInflater : Java.Lang.Object
	{
		readonly Context _context;

		public LayoutInflater (Context context) { _context = context; }

		public View Inflate (int resource, ViewGroup root)
		{
			View view;
			if (resource == Android.Resource.Layout.SimpleListItem1)
				view = new Android.Widget.TextView (_context) { Id = Android.Resource.Id.Text1 };
			else
				view = Build (Device.Current.Xml ("layout", resource));
			// Android returns root, not the new view, when a root is given and the view is
			// attached to it. This stub always returns the new view.
			root?.AddView (view);
			return view;
		}

		View Build (XElement e)
		{
			var a = Device.A;
			var type = typeof (View).Assembly.GetType ("Android.Widget." + e.Name.LocalName) ?? typeof (View).Assembly.GetType ("Android.Views." + e.Name.LocalName);
			var view = (View)Activator.CreateInstance (type, _context);
			var id = Device.Current.Resolve ((string)e.Attribute (a + "id"));
			if (id != null) view.Id = Device.Current.Id ("id", id);
			var visibility = (string)e.Attribute (a + "visibility");
			if (visibility != null) view.Visibility = Enum.Parse<ViewStates> (visibility, true);
			// Only the id, visibility and text attributes are read in this stub. Sizes, margins
			// and other attributes are ignored.
			if (view is Android.Widget.TextView text) text.Text = Device.Current.Resolve ((string)e.Attribute (a + "text")) ?? "";
			foreach (var child in e.Elements ()) ((ViewGroup)view).AddView (Build (child));
			return view;
		}
	}

	public interface IMenuItem
	{
		int ItemId { get; }
		string Title { get; }
	}

	public interface IMenu
	{
		IMenuItem Add (int groupId, int itemId, int order, string title);
	}

	public class Menu : Java.Lang.Object, IMenu
	{
		public readonly List<IMenuItem> Items = new List<IMenuItem> ();

		public IMenuItem Add (int groupId, int itemId, int order, string title)
		{
			var item = new MenuItem { ItemId = itemId, Title = title };
			Items.Add (item);
			return item;
		}

		class MenuItem : Java.Lang.Object, IMenuItem
		{
			public int ItemId { get; set; }
			public string Title { get; set; }
		}
	}

	public class MenuInflater : Java.Lang.Object
	{
		public MenuInflater (Context context) { }

		public void Inflate (int menuRes, IMenu menu)
		{
			// Group and order are always 0 in this stub, whatever the menu XML says.
			foreach (var item in Device.Current.Xml ("menu", menuRes).Elements ("item"))
				menu.Add (0, Device.Current.Id ("id", Device.Current.Resolve ((string)item.Attribute (Device.A + "id"))), 0,
					Device.Current.Resolve ((string)item.Attribute (Device.A + "title")));
		}
	}
}

namespace Android.Widget
{
	using Android.Views;

	public enum ToastLength { Short = 0, Long = 1 }

	public class Toast : Java.Lang.Object
	{
		string _text;

		/// <summary>
		/// The duration is ignored in this stub. Show records the text at once and nothing times
		/// out.
		/// </summary>
		public static Toast MakeText (Context context, string text, ToastLength duration) { return new Toast { _text = text }; }

		public void Show ()
		{
			lock (Device.Current.Toasts) Device.Current.Toasts.Add (_text);
			Device.Current.Print ("Toast: " + _text);
		}
	}

	public class LinearLayout : ViewGroup { public LinearLayout (Context context) : base (context) { } }

	public class RelativeLayout : ViewGroup { public RelativeLayout (Context context) : base (context) { } }

	public class TextView : View
	{
		public TextView (Context context) : base (context) { }
		public string Text { get; set; }
	}

	public class EditText : TextView { public EditText (Context context) : base (context) { } }

	public class AutoCompleteTextView : EditText { public AutoCompleteTextView (Context context) : base (context) { } }

	public class Button : TextView
	{
		public Button (Context context) : base (context) { }
		public event EventHandler Click;
		public void PerformClick () { Click?.Invoke (this, EventArgs.Empty); }
	}

	public class ProgressBar : View
	{
		public ProgressBar (Context context) : base (context) { }
		public int Progress { get; set; }
	}

	public abstract class BaseAdapter : Java.Lang.Object
	{
		public abstract int Count { get; }
		public abstract long GetItemId (int position);
		public abstract View GetView (int position, View convertView, ViewGroup parent);
	}

	public abstract class BaseAdapter<T> : BaseAdapter
	{
		public abstract T this[int position] { get; }
	}
}
