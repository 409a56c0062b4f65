/*
 * Displays a prescription preview for an order, with a view model built from the page and order
 * supplying its bindings.
 */
using CRM.Helpers.Models;
using CRM.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CRM.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrescriptionPreview : ContentPage
    {
        public PrescriptionPreview(ZenvoVoOrder order)
        {
            InitializeComponent ();
            // The view model also receives this page instance itself.
            BindingContext = new PrescriptionPreviewViewModel(this, order);
        }
    }
}
