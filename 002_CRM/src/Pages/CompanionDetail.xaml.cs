/*
 * Builds a map page bound to the given companions view model, and exposes its map control through
 * a public field.
 */
using CRM.Controls;
using CRM.Helpers;
using CRM.Models;
using CRM.ViewModels;
using Plugin.FirebasePushNotification;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CRM.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CompanionDetail : ContentPage
    {
        public CustomMap Map;

        public CompanionDetail(MyCompanionsViewModel vm)
        {
            InitializeComponent();
            // Must follow InitializeComponent, which creates the XAML map this field copies.
            Map = map;
            // XAML bindings on this page resolve against the supplied view model.
            BindingContext = vm;
        }
    }
}
