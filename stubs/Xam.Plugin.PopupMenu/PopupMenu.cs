// Stand-in for Xam.Plugin's PopupMenu: a menu of items shown beside a view; the user picks one (the phone
// puts the items to the user) and OnItemSelected gets it. Dismissing the menu selects nothing.
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Xam.Plugin
{
    public delegate void ItemSelectedEventHandler(string item);

    public class PopupMenu
    {
        public IEnumerable<string> ItemsSource { get; set; }

        public event ItemSelectedEventHandler OnItemSelected;

        public async void ShowPopup(View anchor)
        {
            var items = ItemsSource?.ToArray() ?? new string[0];
            var picked = await StandIn.Phone.Ask(null, null, items);
            if (items.Contains(picked))
                OnItemSelected?.Invoke(picked);
        }
    }
}
