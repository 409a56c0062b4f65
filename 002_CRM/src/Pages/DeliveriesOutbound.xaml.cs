/*
 * Code-behind for a compiled XAML page that loads its markup, then binds it to a view model given
 * this page.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CRM.Controls;
using CRM.Services;
using CRM.ViewModels;
using CRM.Models;
using CRM.Helpers;

namespace CRM.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeliveriesOutbound : ContentPage
    {
        public DeliveriesOutbound()
        {
            InitializeComponent();
            // Runs after InitializeComponent, so the markup's bindings exist when this context is
            // set.
            BindingContext = new DeliveriesOutboundViewModel(this);
        }
    }
}
