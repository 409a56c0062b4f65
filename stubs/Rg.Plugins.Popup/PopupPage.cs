// Stand-in for Rg.Plugins.Popup's PopupPage: a content page shown above the app's pages while it is on
// PopupNavigation's stack. Back closes it.
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        /// <summary>Whether a tap outside the content closes the popup.</summary>
        protected virtual bool OnBackgroundClicked()
        {
            return true;
        }

        /// <summary>Back closes the popup and goes no further.</summary>
        protected override bool OnBackButtonPressed()
        {
            PopupNavigation.Instance.Remove(this);
            return true;
        }
    }
}
