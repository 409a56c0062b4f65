/*
 * A popup page binds a BankAccountViewModel and completes the caller's TaskCompletionSource with
 * true when it closes by back button, background tap or disappearing. TrySetResult lets these
 * paths overlap, because only the first call completes the task.
 */
using CRM.Helpers;
using CRM.ViewModels;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CRM.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReceiptAccountSetup : Rg.Plugins.Popup.Pages.PopupPage
    {
        TaskCompletionSource<bool> tcs;
        public ReceiptAccountSetup(TaskCompletionSource<bool> tcs)
        {
            InitializeComponent();

            this.BindingContext = new BankAccountViewModel(this, null);

            this.tcs = tcs;
        }

        protected override bool OnBackButtonPressed()
        {
            // If the view model implements IBackButtonSense and handles the press, the popup stays
            // open and the task stays pending.
            if (BindingContext is IBackButtonSense && (BindingContext as IBackButtonSense).OnBackButtonPressed())
            {
                
                return true;
            }

            // The pop is only queued on the main thread, so the task is usually completed before
            // the popup has actually closed.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Navigation.PopPopupAsync();
            });

            if (tcs != null)
                tcs.TrySetResult(true);

            return true;
        }

        protected override void OnDisappearing()
        {
            // The view model closes the popup itself once the account is verified: the caller then reloads its list too.
            base.OnDisappearing();
            tcs?.TrySetResult(true);
        }

        protected override bool OnBackgroundClicked()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Navigation.PopPopupAsync();
            });
            if (tcs != null)
                tcs.TrySetResult(true);

            // The popup is already popped explicitly above.
            return false;
        }
    }
}
