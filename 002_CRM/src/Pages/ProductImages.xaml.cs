/*
 * Defines a Xamarin.Forms page whose layout comes entirely from its compiled XAML markup.
 */
using CRM.ViewModels;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CRM.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductImages : ContentPage
    {
        public ProductImages()
        {
            // Builds the XAML-declared controls, so named elements are null until this runs.
            InitializeComponent();
        }
    }
}
