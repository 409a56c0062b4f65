/*
 * Loads the page's compiled XAML layout, then binds it to a view model that is given the page
 * itself.
 */
using CRM.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CRM.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductAvailability : ContentPage
    {
        public ProductAvailability()
        {
            InitializeComponent();
            // Set after InitializeComponent so the loaded XAML elements inherit this binding
            // context.
            BindingContext = new ProductAvailabilityViewModel(this);
        }
    }
}
