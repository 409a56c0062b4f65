/*
 * Code-behind for a XAML page that, each time the page appears, asks the bound AlvoTorViewModel's
 * Companies collection to load more entries.
 */
using System;
using CRM.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CRM.Pages
{
    public partial class RxCompanyInfo : ContentPage
    {
        public RxCompanyInfo ()
        {
            InitializeComponent ();
        }

        /// <summary>
        /// Being async void, this returns to the caller before loading finishes.
        /// </summary>
        protected override async void OnAppearing () {
            base.OnAppearing();

            // Without an AlvoTorViewModel binding context nothing loads.
            var vm = this.BindingContext as AlvoTorViewModel;
            if (vm != null)
            {
                await vm.Companies.LoadMoreAsync ();
            }

        }

    }
}
