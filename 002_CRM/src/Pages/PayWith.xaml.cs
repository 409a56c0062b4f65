/*
 * Shows a payment popup whose logic lives in PayWithViewModel, which receives this page, the
 * amounts and an optional completion source. Back presses go to the view model first, and
 * background taps report false through the shared completion source before closing.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CRM.Helpers.Models;
using CRM.ViewModels;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CRM.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PayWith : PopupPage
    {
        /// <summary>
        /// Shared with the view model, and null when the caller awaits no result.
        /// </summary>
        TaskCompletionSource<bool> tcs;

        public PayWith() : this(null,0,0,null)
        {
        }

        public PayWith(Companion companion, double ToPay, double DiscountAmount,List<Helpers.Models.Outstanding> Outstandings = null, TaskCompletionSource<bool> tcs = null)
        {
            InitializeComponent();
            this.tcs = tcs;
            BindingContext = new PayWithViewModel(this,companion, ToPay, DiscountAmount,Outstandings, tcs);
        }

        protected override bool OnBackButtonPressed()
        {
            if (BindingContext is IBackButtonSense && (BindingContext as IBackButtonSense).OnBackButtonPressed())
            {
                return true;
            }
            // Returning true stops default back handling, so the popup is closed explicitly
            // instead.
            Device.BeginInvokeOnMainThread(async () => await Navigation.PopPopupAsync());
            return true;
        }
        protected override bool OnBackgroundClicked()
        {
            if (tcs != null)
            {
                // TrySetResult does not throw if the view model already completed it.
                tcs.TrySetResult(false);
            }
            Device.BeginInvokeOnMainThread(async () => await Navigation.PopPopupAsync());
            return false;
        }
    }
}
