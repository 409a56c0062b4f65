/*
 * Builds the compiled XAML page and binds it to a view model given the page itself.
 */
using System.Runtime.CompilerServices;
using CRM.Controls;
using CRM.Shared;
using CRM.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CRM.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PaymentAccounts : ContentPage
    {      
        public PaymentAccounts()
        {          
            InitializeComponent();
            // After InitializeComponent, so controls exist before bindings resolve.
            BindingContext = new PaymentAccountsViewModel(this);     
        }        
    }
}
