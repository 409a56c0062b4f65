/*
 * Sign-up page code-behind that loads its XAML, applies the app-wide ContentPage style, and binds
 * to a user profile view model built around this page.
 */
namespace CRM.Pages
{
    using System.Net.Http;
    using Newtonsoft.Json;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using FFImageLoading.Forms;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Signup : ContentPage
    {
        public Signup()
        {
            InitializeComponent();
            // The "as" cast gives null if the resource is not a Style; a missing key throws
            // instead.
            this.Style = Application.Current.Resources["ContentPage"] as Xamarin.Forms.Style;
            this.BindingContext = new CRM.ViewModels.UserProfileViewModel(this, null);
        }
    }
}
