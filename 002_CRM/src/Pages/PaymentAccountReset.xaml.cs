/*
 * A popup page that binds a BankAccountViewModel to a payment account and closes itself on a back
 * press or a background tap, letting the view model claim back presses first.
 */
using CRM.ViewModels;
using Rg.Plugins.Popup.Extensions;
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CRM.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PaymentAccountReset : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Passes a null payment account, so the view model is built without one.
        /// </summary>
        public PaymentAccountReset() : this(null) { }

        public PaymentAccountReset(CRM.Helpers.Models.PaymentAccount paymentAccount)
        {
            InitializeComponent();
            BindingContext = new BankAccountViewModel(this, paymentAccount);
        }

        protected override bool OnBackButtonPressed()
        {
            // Only a view model implementing IBackButtonSense can consume the press; otherwise the
            // popup is popped.
            if (BindingContext is IBackButtonSense && (BindingContext as IBackButtonSense).OnBackButtonPressed())
            {
                return true;//do nothing - ViewModel has handled this
            }
            Device.BeginInvokeOnMainThread(async () =>
            {

                await Navigation.PopPopupAsync();
            });
            // Returning true suppresses the default back handling, so the queued pop is the only
            // close.
            return true;
        }
        /// <summary>
        /// Queues an explicit pop and returns false, so the popup is not closed twice.
        /// </summary>
        protected override bool OnBackgroundClicked()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                
                await Navigation.PopPopupAsync();
            });
            return false;
        }
    }
}
