/*
 * Page that binds a ReceiptViewModel to itself and sends the back button first to that view model,
 * then to popping the navigation stack.
 */
using CRM.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CRM.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Receipt : ContentPage
    {
        public Receipt()
        {
            InitializeComponent();
            BindingContext = new ReceiptViewModel(this);
        }

        protected override bool OnBackButtonPressed()
        {
            // A view model implementing IBackButtonSense gets first say, and returning true
            // consumes the press.
            if (BindingContext is IBackButtonSense bb && bb.OnBackButtonPressed()) return true;
            // With only this page on the stack, returning false leaves the press to the platform's
            // default handling.
            if (this.Navigation.NavigationStack.Count>1)
            {
                this.Navigation.PopAsync();
                return true;
            }
            return false;
        }
    }
}
