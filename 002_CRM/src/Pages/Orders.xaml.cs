/*
 * Resets the stored orders count and app badge when the page is built, binds an OrdersViewModel
 * given the page, and maps Back to popping navigation.
 */
using CRM.CrossDevice;
using CRM.Models;
using CRM.ViewModels;
using Plugin.Badge;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CRM.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Orders : ContentPage
    {
        public Orders()
        {
            InitializeComponent();

            // Failures here are swallowed, so the binding context below is still set.
            try
            {
                CrossSettings.Current.AddOrUpdateValue("Orders", 0);
                CrossBadge.Current.ClearBadge();
            }
            catch (Exception)
            {
            }

            BindingContext = new OrdersViewModel(this);
        }
        protected override bool OnBackButtonPressed()
        {
            // At the root page, returning false leaves Back to the platform; otherwise the press
            // is consumed and the pop runs on the main thread.
            if (Navigation.NavigationStack.Count > 1)
            {
                Device.BeginInvokeOnMainThread(async () => { await Navigation.PopAsync(); });
                return true;
            }
            else
            {
                return false;
            }
        }


    }
}
