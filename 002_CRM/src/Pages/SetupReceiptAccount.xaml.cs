/*
 * Backs a page defined in XAML; its constructor just builds the controls from compiled markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CRM.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SetupReceiptAccount : ContentPage
    {
        public SetupReceiptAccount()
        {
            InitializeComponent();
        }
    }
}
