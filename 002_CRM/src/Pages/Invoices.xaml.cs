/*
 * Invoices page zeroes the stored "Invoices" setting and clears the app badge when it is built,
 * then binds an InvoicesViewModel that is given the page itself; Invoice holds one bill's fields.
 */
using CRM.ViewModels;
using Plugin.Badge;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CRM.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Invoices : ContentPage
    {
        public Invoices()
        {
            InitializeComponent();
            // Any exception from the settings store or badge plugin is swallowed, so the binding
            // context is still set.
            try
            {
                CrossDevice.CrossSettings.Current.AddOrUpdateValue("Invoices", 0);
                CrossBadge.Current.ClearBadge();
            }
            catch (Exception) { }
            BindingContext = new InvoicesViewModel(this);
           
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the press as handled after queuing a pop; false keeps the
            // platform's default back behaviour.
            if(Navigation.NavigationStack.Count>1)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Navigation.PopAsync();
                });
                return true;
            }
            else
            {
                return false;
            }
       }
    }
    public class Invoice
    {
        public string BillNumber { get; set; }
        public DateTime BillDate { get; set; }
        public decimal NetInvoiceAmount { get; set; }
        public string Companion { get; set; }
    }
}
