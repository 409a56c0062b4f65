/*
 * Loads the page's compiled XAML layout, then binds the page to a new BankAccountViewModel that is
 * given this page instance.
 */
using CRM.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CRM.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UPIPaymentAccountSetup : ContentPage
    {
        public UPIPaymentAccountSetup()
        {
            InitializeComponent();    
            BindingContext = new BankAccountViewModel(this);  
        }
    }
}
