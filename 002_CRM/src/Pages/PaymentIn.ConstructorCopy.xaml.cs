/*
 * Constructs the PaymentIn page from its XAML layout, which is compiled at build time.
 */
using CRM.DTO;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CRM.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PaymentIn : ContentPage
    {
        public PaymentIn()
        {
            // Named XAML elements stay null until this call returns.
            InitializeComponent();
        }
    }
}
