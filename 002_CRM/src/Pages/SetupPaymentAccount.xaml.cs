/*
 * Code-behind for a page whose controls come entirely from its XAML, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CRM.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SetupPaymentAccount : ContentPage
    {
        public SetupPaymentAccount()
        {
            InitializeComponent();
        }
    }
}
