/*
 * A ListView subclass whose only member is a base-calling constructor.
 */
using Xamarin.Forms;

namespace  CRM.Controls
{
	public class NestedScrollListView : ListView
	{
		public NestedScrollListView()
		 : base()
		{
		}


	}
}
