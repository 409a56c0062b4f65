/*
 * Xamarin.Forms page that loads its compiled XAML, then binds it to a view model created with this
 * page.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CRM.ViewModels;

namespace CRM.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Receipts : ContentPage
    {
        public Receipts()
        {
            InitializeComponent();

            // The page passes itself into its own view model's constructor.
            BindingContext = new ReceiptsViewModel(this);
        }
    }
}
