/*
 * Runs an order-entry page. The constructor copies the XAML-named controls into fields, gives each
 * list an item template built in code and binds a FreshOrderViewModel made from this page and the
 * companion. It then shows a connection snackbar. Connectivity changes update that snackbar only
 * between OnAppearing and OnDisappearing. The back button goes first to the view model when it
 * implements IBackButtonSense, and otherwise pops the page.
 */
using CRM.Helpers;
using CRM.Helpers.Models;
using CRM.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CRM.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FreshOrder : ContentPage
    {
        /// <summary>
        /// These hold the named controls. They stay null until the constructor has run
        /// InitializeComponent.
        /// </summary>
        internal Entry Company;
        internal Entry Product;
        internal Entry Quantity;
        internal SearchBar AvailabilitySearch;
        internal ToolbarItem Preview;

        public FreshOrder() : this(null)
        {
        }

        public FreshOrder(Companion companion)
        {
            InitializeComponent();

            // This has to come after InitializeComponent, because that call is what fills the
            // generated fields being copied.
            Company = company;
            Product = product;
            AvailabilitySearch = availabilitySearch;
            Quantity = quantity;
            Preview = preview;

            // The rows of the lists are built in code, by the template pieces of this page.
            companyList.ItemTemplate = CreateCompanyTemplate();
            productList.ItemTemplate = LoadDataTemplate();
            // The loaded view is cast to View and wrapped in a ViewCell. A loader result that is
            // not a View throws here.
            orderItemList.ItemTemplate = new DataTemplate(() => new ViewCell { View = (View)LoadOrderItemTemplate() });
            draftList.ItemTemplate = CreateCompanionTemplate();
            availabilityList.ItemTemplate = LoadAvailabilityTemplate();

            // The view model is made last, so the page it receives already has its fields and
            // templates in place.
            BindingContext = new FreshOrderViewModel(this, companion);

            // The first status check runs 100 ms later on a background continuation.
            // NetworkConnectivityChanged moves the work back to the main thread.
            System.Threading.Tasks.Task.Delay(100).ContinueWith(t =>
            {
                NetworkConnectivityChanged(Connectivity.NetworkAccess);
            });
        }

        /// <summary>
        /// Leaves the screen for the page below it, when there is one.
        /// </summary>
        internal async Task GoBackAsync()
        {
            // On the root page this does nothing.
            if (Navigation.NavigationStack.Count > 1)
                await Navigation.PopAsync();
        }

        void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            NetworkConnectivityChanged(e.NetworkAccess);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // This subscription to the static event is removed in OnDisappearing, so a hidden page
            // gets no updates.
            Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
        }

        protected override void OnDisappearing()
        {
            Connectivity.ConnectivityChanged -= Connectivity_ConnectivityChanged;
            base.OnDisappearing();
        }

        protected override bool OnBackButtonPressed()
        {
            // When the view model returns true, it has handled the press and nothing else happens.
            if (BindingContext is IBackButtonSense && (BindingContext as IBackButtonSense).OnBackButtonPressed())
            {
                return true;
            }

            if (Navigation.NavigationStack.Count > 1)
            {
                // The pop is not awaited. Returning true stops the default back behaviour.
                Navigation.PopAsync();
                return true;
            }

            return false;
        }

        private void NetworkConnectivityChanged(NetworkAccess networkAccess)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                    {
                        // AutoClose is off while the message is set and switched on after opening,
                        // so the green notice can close itself. The red one stays open.
                        SnackB.AutoClose = false;
                        SnackB.BackgroundColor = Color.Green;
                        SnackB.Message = @"Connected...";
                        SnackB.IsOpen = true;
                        SnackB.AutoClose = true;
                    }
                    else
                    {
                        SnackB.BackgroundColor = Color.Red;
                        SnackB.Message = @"Internet connectivity lost!";
                        SnackB.IsOpen = true;
                        SnackB.AutoClose = false;
                    }
                }
                catch (Exception) { }
            });
        }
    }
}
