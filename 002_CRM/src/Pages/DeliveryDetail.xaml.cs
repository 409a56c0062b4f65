/*
 * Code-behind for a Xamarin.Forms page that takes its view model from BindingContext and runs the
 * base appearing step only when that view model is set and not busy.
 */
using CRM.Models;
using CRM.Shared;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;
using CRM.ViewModels;
using CRM.Controls;
using SkiaSharp;
using Plugin.Permissions.Abstractions;
using Plugin.Permissions;

namespace CRM.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeliveryDetail : ContentPage
    {
        /// <summary>
        /// This is null when BindingContext is unset or has another type, because `as` yields null
        /// instead of throwing.
        /// </summary>
        private DeliveryDetailViewModel ViewModel
        {
            get { return BindingContext as DeliveryDetailViewModel; }
        }


        public DeliveryDetail()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            // The early return skips base.OnAppearing entirely, so nothing in the base appearing
            // step runs without a ready view model.
            if (ViewModel == null || ViewModel.IsBusy) return;

            base.OnAppearing();
        }
    }
}
