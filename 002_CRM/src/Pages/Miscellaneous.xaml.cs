/*
 * Code-behind for a XAML page whose hardware back button pops the navigation stack when it can.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CRM.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Miscellaneous : ContentPage
    {
        public Miscellaneous()
        {
            InitializeComponent();
        }
        protected override bool OnBackButtonPressed()
        {
            // With more than one page stacked, pop the top one and return true to consume the
            // press; otherwise let the system handle it.
            if (Navigation.NavigationStack.Count > 1)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Navigation.PopAsync();
                });

                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
