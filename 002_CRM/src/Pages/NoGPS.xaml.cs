using Xamarin.Forms;

namespace CRM.Pages {
    
    
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class NoGPS : Xamarin.Forms.ContentPage {
        
        public NoGPS() {
            this.InitializeComponent();
        }
        
        protected override bool OnBackButtonPressed()
        {
            if (this.Navigation.NavigationStack.Count > 1)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    this.Navigation.PopAsync();
                });
                return true;
            }

            return false;
        }
    }
}
