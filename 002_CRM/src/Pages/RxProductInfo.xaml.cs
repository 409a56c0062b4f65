/*
 * Builds a Xamarin.Forms page from its compiled XAML, then applies the app-wide "ContentPage"
 * style resource.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CRM.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RxProductInfo : ContentPage
    {
        public RxProductInfo()
        {
            this.InitializeComponent();
            
            // Set after InitializeComponent, so this shared style replaces any Style the XAML set.
            base.Style = App.Current.Resources["ContentPage"] as Style;
        }

    }
}
