/*
 * Xamarin.Forms page code-behind that builds its UI, then binds a new PaymentInViewModel, handed
 * the page itself, each time the page appears.
 */
using CRM.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CRM.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PaymentIn : ContentPage
    {
        /// <summary>
        /// Page content is built in code (PaymentIn.InitializeComponent).
        /// </summary>
        public PaymentIn()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            // A fresh view model replaces the previous one on every appearance.
            BindingContext = new PaymentInViewModel(this);

            base.OnAppearing();
        }
    }
}
