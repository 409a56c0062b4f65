/*
 * Shows an order popup for one product and passes the page, the product and an optional completion
 * source to its view model; each way the popup closes completes that source with false.
 */
using CRM.Controls;
using CRM.Helpers;
using CRM.Helpers.Models;
using CRM.ViewModels;
using Rg.Plugins.Popup.Pages;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CRM.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderProduct : PopupPage
    {
        /// <summary>
        /// May be null when the caller does not wait for the outcome, so every use checks it first.
        /// </summary>
        private TaskCompletionSource<bool> tcs;
        public OrderProduct(Product product, TaskCompletionSource<bool> tcs = null)
        {
            InitializeComponent();
            this.tcs = tcs;
            BindingContext = new OrderProductViewModel(this, product, tcs);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Posted to the main thread so the quantity field takes focus after the appearing work
            // has run.
            Device.BeginInvokeOnMainThread(() => { quantity.Focus(); });
        }

        protected override void OnDisappearing()
        {
            if (this.tcs != null)
            {
                // TrySetResult keeps any result already set, so false applies only if nothing
                // completed the source earlier.
                tcs.TrySetResult(false);
            }

            base.OnDisappearing();
        }

        protected override bool OnBackButtonPressed()
        {
            if (this.tcs != null)
            {
                // Closing with the back button reports false, the same as disappearing.
                tcs.TrySetResult(false);
            }
            return base.OnBackButtonPressed();
        }

        protected override bool OnBackgroundClicked()
        {

            if (this.tcs != null)
            {
                // A tap outside the popup also reports false before the base handling runs.
                tcs.TrySetResult(false);
            }
            return base.OnBackgroundClicked();
        }
    }
}
