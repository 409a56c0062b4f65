/*
 * Code-behind for a page that builds its XAML-declared layout, then binds it to a view model that
 * receives the page itself.
 */
using CRM.ViewModels;
using CRM.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CRM.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Prescriptions : ContentPage
    {
        public Prescriptions()
        {
            // Builds the controls declared in the XAML; they inherit the binding context assigned
            // next.
            InitializeComponent();

            // set view model as binding context 
            BindingContext = new  PrescriptionsViewModel(this);

        }

    }
}
