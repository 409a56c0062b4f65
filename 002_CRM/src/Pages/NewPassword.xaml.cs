/*
 * Builds the password-update page, applies the shared page style, and passes its arguments to a
 * view model that serves as the binding context.
 */
using CRM.Helpers;
using CRM.Repositories;
using CRM.ViewModels;
using Plugin.CurrentActivity;
using System.Net.Http;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CRM.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewPassword : ContentPage
    {
        public NewPassword(User user = null, Page moveTo = null, bool ChangePassword = false)
        {
            InitializeComponent();
            // The cast gives a null style if that resource is not a Style.
            Style = Application.Current.Resources["ContentPage"] as Style;

            Title = "UPDATE PASSWORD";

            // All three arguments are forwarded unchanged, including null or false defaults.
            this.BindingContext = new NewPasswordViewModel(this, user, moveTo, ChangePassword);
        }
    }
}
