/*
 * Xamarin.Forms page whose content is defined entirely by its XAML, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CRM.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RxGenericInfo : ContentPage
    {
        public RxGenericInfo()
        {
            // Loads the XAML layout; without this call the page shows nothing.
            InitializeComponent();
        }
    }
}
