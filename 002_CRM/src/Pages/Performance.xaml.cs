using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CRM.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Performance : ContentPage
    {
        public Performance()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            // Count above 1 means another page sits below this one; at the root the system handles
            // back, which on Android usually closes the activity.
            if (Navigation.NavigationStack.Count > 1)
            {
                // PopAsync is queued rather than awaited because the override must return a bool
                // at once.
                Device.BeginInvokeOnMainThread(() =>
                {
                    Navigation.PopAsync();
                });

                // Return true to prevent the default back button behavior
                return true;
            }

            // Return false to let the default back button behavior occur
            return false;
        }
    }
}
