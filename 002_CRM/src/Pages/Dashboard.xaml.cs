/*
 * Sets up the dashboard page: it gives three lists their item templates, binds a
 * DashboardViewModel, and shows a snackbar with the network status. The status is shown once
 * shortly after construction, and again on each connectivity change while the page is visible. The
 * handler is attached in OnAppearing and detached in OnDisappearing. Both paths end in
 * NetworkConnectivityChanged, which moves the UI work to the main thread.
 */
using System;
using CRM.Models;
using CRM.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CRM.Views;
using System.Diagnostics;
using Plugin.FirebasePushNotification;
using System.Threading.Tasks;

namespace CRM.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Dashboard : ContentPage
    {
        public Dashboard()
        {
            InitializeComponent();
            topStats.ItemTemplate = CreateAccountSummaryTemplate();
            prescriptions.ItemTemplate = OrderItemTemplate;
            promotions.ItemTemplate = CreatePromotionTemplate();
            this.BindingContext = new DashboardViewModel(this);

            // The first status check runs in a background continuation about 100 ms after
            // construction.
            Task.Delay(100).ContinueWith(t =>
            {
                NetworkConnectivityChanged(Connectivity.NetworkAccess);
            });
        }

        void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            NetworkConnectivityChanged(e.NetworkAccess);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Paired with the removal in OnDisappearing so the static Connectivity event stops
            // calling this page once it is off screen.
            Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
        }

        protected override void OnDisappearing()
        {
            Connectivity.ConnectivityChanged -= Connectivity_ConnectivityChanged;

            base.OnDisappearing();

        }

        void NetworkConnectivityChanged(NetworkAccess networkAccess)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    // Reads the current access again instead of the passed value. Only Internet
                    // shows green; Local, ConstrainedInternet, None and Unknown show red.
                    if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                    {

                        // AutoClose is set back to true after opening, so the green message may
                        // close itself. The red one stays open with AutoClose false.
                        SnackB.AutoClose = false; 
                        SnackB.BackgroundColor = Color.Green;
                        SnackB.Message = "Connected...";
                        SnackB.IsOpen = true;
                        SnackB.AutoClose = true; 

                    }
                    else
                    {
                        SnackB.BackgroundColor = Color.Red;
                        SnackB.Message = "Internet connectivity lost!";
                        SnackB.IsOpen = true;
                        SnackB.AutoClose = false;
                    }
                }
                catch (Exception ex)
                {
                    // Failures are only written to debug output.
                    Debug.WriteLine("Network Error " + ex.Message);
                }
                
            });
        }

    }
}
