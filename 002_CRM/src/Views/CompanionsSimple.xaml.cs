/*
 * Xamarin.Forms content view whose layout comes entirely from XAML compiled at build time.
 */
using CRM.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CRM.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CompanionsSimple : ContentView
    {
        public CompanionsSimple()
        {
            // Builds the XAML-declared controls; named elements stay unset until this runs.
            InitializeComponent();
        }
    }
}
