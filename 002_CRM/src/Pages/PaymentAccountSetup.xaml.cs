/*
 * Shows a popup bound to a BankAccountViewModel that receives the page, and completes the caller's
 * TaskCompletionSource with true when the popup is dismissed by the back button or a background
 * tap.
 */
using CRM.ViewModels;
using System;
using Xamarin.Forms;
using Rg.Plugins.Popup.Services;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Device = Xamarin.Forms.Device;
using Rg.Plugins.Popup.Extensions;

namespace CRM.Pages
{
    public partial class PaymentAccountSetup : PopupPage
    {
        private TaskCompletionSource<bool> tcs;
        public PaymentAccountSetup(TaskCompletionSource<bool> tcs)
        {
            InitializeComponent();
            BindingContext = new BankAccountViewModel(this);
            this.tcs = tcs;
        }
        protected override bool OnBackButtonPressed()
        {
            // A view model implementing IBackButtonSense can claim the press by returning true,
            // which keeps the popup open and leaves the task unset.
            if (BindingContext is IBackButtonSense && (BindingContext as IBackButtonSense).OnBackButtonPressed())
                return true;

            Device.BeginInvokeOnMainThread(async () => await Navigation.PopPopupAsync());
            // TrySetResult does not throw if the task is already complete, so a repeated dismissal
            // is harmless.
            if (tcs != null)
                tcs.TrySetResult(true);
            return true;
        }

        protected override bool OnBackgroundClicked()
        {
            Device.BeginInvokeOnMainThread(async () => await Navigation.PopPopupAsync());
            if (tcs != null)
                tcs.TrySetResult(true);

            return false;
        }
    }
}
