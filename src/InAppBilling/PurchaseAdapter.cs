/*
 * Binds a list of in-app billing purchases to an Android list view, showing each purchase's
 * product id in the platform's single-line row layout. The adapter keeps the list it was given,
 * and Items returns that same list.
 */
using System.Collections.Generic;
using Android.Views;
using Android.Widget;
using Android.App;

using Xamarin.InAppBilling;

namespace InAppBilling
{
	public class PurchaseAdapter : BaseAdapter<Purchase>
	{
		Activity _context;
		IList<Purchase> _purchases;

		public override Purchase this[int position]
		{ 
			get { return _purchases[position]; }	
		}

		public IList<Purchase> Items
		{ 
			get { return _purchases; }
		}

		public override int Count 
		{ 
			get { return _purchases.Count; }
		}

		public PurchaseAdapter (Activity context, IList<Purchase> purchases)
		{
			_context = context;
			_purchases = purchases;
		}

		/// <summary>
		/// The position doubles as the item id.
		/// </summary>
		public override long GetItemId (int position)
		{
			return position;
		}

		public override View GetView (int position, View convertView, ViewGroup parent)
		{
			View view = convertView;
			if (view == null)
			{
				// A new row is inflated only when the list view offers no recycled view; recycled
				// rows are reused and only get new text.
				view = _context.LayoutInflater.Inflate(Android.Resource.Layout.SimpleListItem1, null);
			}
			var purchTextView = view.FindViewById<TextView>(Android.Resource.Id.Text1);
			purchTextView.Text = _purchases[position].ProductId;

			return view;
		}
	}
}
