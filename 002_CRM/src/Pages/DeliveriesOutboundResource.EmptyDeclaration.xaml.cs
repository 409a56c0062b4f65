using Xamarin.Forms.Xaml;

namespace CRM.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeliveriesOutboundResource : Xamarin.Forms.ContentPage
    {
    }
}
