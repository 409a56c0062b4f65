/*
 * Builds the inbound deliveries page from its compiled XAML, then binds it to a view model that
 * receives the page itself.
 */
using CRM.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CRM.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeliveriesInbound : ContentPage
    {
        public DeliveriesInbound()
        {
            InitializeComponent();
            BindingContext = new DeliveriesInboundViewModel(this);
        }
    }
}
