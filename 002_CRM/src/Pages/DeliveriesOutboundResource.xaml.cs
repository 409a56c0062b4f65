/*
 * Builds a compiled XAML page bound to a view model that receives the page itself.
 */
using CRM.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CRM.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeliveriesOutboundResource : ContentPage
    {
        public DeliveriesOutboundResource()
        {
            InitializeComponent();

            // Runs after InitializeComponent, so the XAML-built elements exist before bindings
            // apply.
            BindingContext = new DeliveriesOutboundResourceViewModel(this);

        }
    }
}
