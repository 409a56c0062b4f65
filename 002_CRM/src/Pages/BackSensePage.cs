/*
 * Intercepts the hardware back button. The bound view model, if it implements IBackButtonSense,
 * can consume the press first. Otherwise the page pops itself when another page sits beneath it,
 * and if it is the only page the platform default runs.
 */
using CRM.ViewModels;
using Xamarin.Forms;

namespace CRM.Pages
{
    public class BackSensePage : ContentPage
    {
        public BackSensePage()
        {
        }
        protected override bool OnBackButtonPressed()
        {
            if (this.BindingContext is IBackButtonSense && (this.BindingContext as IBackButtonSense).OnBackButtonPressed()) return true;

            if (Navigation.NavigationStack.Count > 1)
            {
                Device.BeginInvokeOnMainThread(() => Navigation.PopAsync());
                return true;
            }
            return false;
        }
    }
}
