using CRM.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CRM.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangePassword : ContentPage
    {
        public ChangePassword()
        {
            InitializeComponent();
            // Each page instance gets its own view model, built with a reference to this page.
            BindingContext = new ChangePasswordViewModel(this);
        }
    }
}
