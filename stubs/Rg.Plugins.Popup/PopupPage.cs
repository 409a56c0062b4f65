// Stand-in for Rg.Plugins.Popup's PopupPage: a content page shown above the app's pages while it is on
// PopupNavigation's stack. Back and a tap outside its content close it unless the page says otherwise.
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        /// <summary>The user taps outside the popup's content: it closes when OnBackgroundClicked returns true.</summary>
        public void SendBackgroundClicked()
        {
            if (OnBackgroundClicked())
                PopupNavigation.Instance.Remove(this);
        }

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
