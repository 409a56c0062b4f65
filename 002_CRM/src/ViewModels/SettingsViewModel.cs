/*
 * Loads the signed-in user's preference settings from the server when constructed, shows them as
 * bindable on/off switches for the settings page, and on an "Update" action writes them back
 * through the same API. Loading runs in a callback queued on the main thread, so every property
 * starts false and bindings are refreshed only when that callback sets them. Several server flags
 * are stored as "DoNotShow…" and are inverted both on load and on save, so the page always shows
 * positive "Show…" switches. After a failed load or a successful save, MoveBack clears the detail
 * navigation stack and returns to the dashboard.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using CRM.Helpers.Models;
using CRM.Helpers;
using CRM.CrossDevice;
using CRM.Services.Api;
using CRM.Pages;

namespace CRM.ViewModels
{
    /// <summary>
    /// Derives from BindableObject so the plain properties can raise OnPropertyChanged and IsBusy
    /// can be stored as a BindableProperty on the same object.
    /// </summary>
    public class SettingsViewModel : BindableObject
    {
        /// <summary>
        /// Page used for alerts and dialing; it must be the page this view model serves, because
        /// its DisplayAlert is awaited during load, save and dial.
        /// </summary>
        Page page;
        public SettingsViewModel(Page page)
        {
            this.page = page;

            // The async lambda runs later on the UI thread, so the constructor returns before any
            // settings arrive, and exceptions from the fetch are handled inside the lambda rather
            // than reaching whoever created the view model.
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    CrossHUD.Current.Show("Fetching...");
                    // Credentials from CRMApp.User are sent again on every API call in this class.
                    CRM.Helpers.Models.Settings settings = await UserApi.Preferences(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password);
                    // Each assignment goes through the property setter, which raises a change
                    // notification only when the value differs from the current one, initially
                    // false.
                    ShowStocktoCustomers = settings.ShowStocktoCustomers == true ? true : false;
                    // Inverted mapping: DoNotShowPricetoCustomers true gives ShowPricestoCustomers
                    // false, and any other value gives true, so the switch shows as on unless the
                    // server says not to show.
                    ShowPricestoCustomers = settings.DoNotShowPricetoCustomers == true ? false : true;
                    ShowStocktoSalesman = settings.ShowStocktoSalesman == true ? true : false;
                    ShowSchemetoCustomers = settings.DoNotShowSchemetoCustomers == true ? false : true;
                    ShowSchemetoSalesmen = settings.DoNotShowSchemetoSalesmen == true ? false : true;
                    EnableSchemeEdit = settings.EnableSchemeEdit == true ? true : false;
                    EnableSchemePEdit = settings.EnableSchemePEdit == true ? true : false;
                    ShowOutstandingtoCustomers = settings.DoNotShowOutstandingtoCustomers == true ? false : true;
                    ShowOutstandingtoSalesmen = settings.DoNotShowOutstandingtoSalesmen == true ? false : true;
                    // A null party list becomes empty and reads as false; only the exact,
                    // case-sensitive text "Partywise" sets true, so "partywise" or "All" both give
                    // false.
                    SalesmanMappedCustomersOnly = (settings.SalesmanPartyListToShow ?? string.Empty).Equals("Partywise") ? true : false;
                    SalesmanShowUnassignedCustomers = settings.ShowUnassignedCustomers == true ? true : false;
                    SalesmanOrdersGPSMandatory = settings.SalesmanOrdersGPSMandatory == true ? true : false;
                    CrossHUD.Current.Dismiss();
                }
                catch (Exception ex)
                {
                    CrossHUD.Current.Dismiss();
                    // After a failed load the page would show only the all-false defaults, so the
                    // error is shown and the user is sent back rather than left on this page.
                    await page.DisplayAlert("Settings", ex.Message, "Ok");
                    await MoveBack();
                }
            });

            

        }

        #region Business Logic

        #region Properties

        /// <summary>
        /// Every settings property uses this pattern: a backing field defaulting to false, and a
        /// setter that skips equal values and raises a notification by string name, which must
        /// match the property name for XAML bindings to update.
        /// </summary>
        bool showStocktoCustomers = false;
        public bool ShowStocktoCustomers
        {
            get { return showStocktoCustomers; }
            set
            {
                if (value != showStocktoCustomers)
                {
                    showStocktoCustomers = value;
                    OnPropertyChanged("ShowStocktoCustomers");
                }
            }
        }

        bool showPricestoCustomers = false;
        public bool ShowPricestoCustomers
        {
            get { return showPricestoCustomers; }
            set
            {
                if (value != showPricestoCustomers)
                {
                    showPricestoCustomers = value;
                    OnPropertyChanged("ShowPricestoCustomers");
                }
            }
        }

        bool showStocktoSalesman = false;
        public bool ShowStocktoSalesman
        {
            get { return showStocktoSalesman; }
            set
            {
                if (value != showStocktoSalesman)
                {
                    showStocktoSalesman = value;
                    OnPropertyChanged("ShowStocktoSalesman");
                }
            }
        }

        bool showSchemetoCustomers = false;
        public bool ShowSchemetoCustomers
        {
            get { return showSchemetoCustomers; }
            set
            {
                if (value != showSchemetoCustomers)
                {
                    showSchemetoCustomers = value;
                    OnPropertyChanged("ShowSchemetoCustomers");
                }
            }
        }

        bool showSchemetoSalesmen = false;
        public bool ShowSchemetoSalesmen
        {
            get { return showSchemetoSalesmen; }
            set
            {
                if (value != showSchemetoSalesmen)
                {
                    showSchemetoSalesmen = value;
                    OnPropertyChanged("ShowSchemetoSalesmen");
                }
            }
        }

        bool enableSchemeEdit = false;
        public bool EnableSchemeEdit
        {
            get { return enableSchemeEdit; }
            set
            {
                if (value != enableSchemeEdit)
                {
                    enableSchemeEdit = value;
                    OnPropertyChanged("EnableSchemeEdit");
                }
            }
        }

        bool enableSchemePEdit = false;
        public bool EnableSchemePEdit
        {
            get { return enableSchemePEdit; }
            set
            {
                if (value != enableSchemePEdit)
                {
                    enableSchemePEdit = value;
                    OnPropertyChanged("EnableSchemePEdit");
                }
            }
        }


        bool showOutstandingtoCustomers = false;
        public bool ShowOutstandingtoCustomers
        {
            get { return showOutstandingtoCustomers; }
            set
            {
                if (value != showOutstandingtoCustomers)
                {
                    showOutstandingtoCustomers = value;
                    OnPropertyChanged("ShowOutstandingtoCustomers");
                }
            }
        }

        bool showOutstandingtoSalesmen = false;
        public bool ShowOutstandingtoSalesmen
        {
            get { return showOutstandingtoSalesmen; }
            set
            {
                if (value != showOutstandingtoSalesmen)
                {
                    showOutstandingtoSalesmen = value;
                    OnPropertyChanged("ShowOutstandingtoSalesmen");
                }
            }
        }

        bool salesmanMappedCustomersOnly = false;
        public bool SalesmanMappedCustomersOnly
        {
            get { return salesmanMappedCustomersOnly; }
            set
            {
                if (value != salesmanMappedCustomersOnly)
                {
                    salesmanMappedCustomersOnly = value;
                    OnPropertyChanged("SalesmanMappedCustomersOnly");
                }
            }
        }

        bool salesmanShowUnassignedCustomers = false;
        public bool SalesmanShowUnassignedCustomers
        {
            get { return salesmanShowUnassignedCustomers; }
            set
            {
                if (value != salesmanShowUnassignedCustomers)
                {
                    salesmanShowUnassignedCustomers = value;
                    OnPropertyChanged("SalesmanShowUnassignedCustomers");
                }
            }
        }

        bool salesmanOrdersGPSMandatory = false;
        public bool SalesmanOrdersGPSMandatory
        {
            get { return salesmanOrdersGPSMandatory; }
            set
            {
                if (value != salesmanOrdersGPSMandatory)
                {
                    salesmanOrdersGPSMandatory = value;
                    OnPropertyChanged("SalesmanOrdersGPSMandatory");
                }
            }
        }

        #endregion

        #region ToggleDetailCommand

        /// <summary>
        /// Created lazily on first read and cached, so every binding gets the same Command
        /// instance.
        /// </summary>
        Command toggleDetailCommand;
        public const string ToggleDetailCommandPropertyName = "ToggleDetailCommand";
        public Command ToggleDetailCommand
        {
            get
            {
                return toggleDetailCommand ?? (toggleDetailCommand = new Command(
                    async (o) => { await ExecuteToggleDetailCommand(o); }
                ));
            }
        }

        protected async Task ExecuteToggleDetailCommand(object o)
        {
            await Task.Delay(10);
        }

        #endregion ToggleDetailCommand

        #region IsBusyProperty

        /// <summary>
        /// Stored through GetValue and SetValue, so BindableObject notifies bindings itself; the
        /// default is false.
        /// </summary>
        public static readonly BindableProperty IsBusyProperty =
                          BindableProperty.Create("IsBusy", typeof(bool), typeof(SettingsViewModel), default(bool));

        public bool IsBusy
        {
            get { return (bool)GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }

        #endregion IsBusyProperty

        #region DialCommand

        Command dialCommand;
        public const string DialCommandPropertyName = "DialCommand";
        public Command DialCommand
        {
            get { return dialCommand ?? (dialCommand = new Command(async (o) => { await ExecuteDialCommand(o); })); }
        }

        /// <summary>
        /// The command parameter must be a Companion; null or any other type is ignored without
        /// error.
        /// </summary>
        protected async Task ExecuteDialCommand(object o)
        {
            Companion companion = o as Companion;
            if (companion != null)
            {
                // Passes the companion's name with both its cell and phone numbers to
                // Utils.DialCall.
                await Utils.DialCall(page, companion.Name, companion.Cell, companion.Phone);
            }
        }
        #endregion DialCommand

        #region RefreshCommand

        Command refreshCommand;
        public const string RefreshCommandPropertyName = "RefreshCommand";
        public Command RefreshCommand
        {
            get
            { return refreshCommand ?? (refreshCommand = new Command(async () => await ExecuteRefreshCommand())); }
        }

        protected async Task ExecuteRefreshCommand()
        {
            await Task.Delay(10);
        }
        #endregion RefreshCommand

        #region ActionCommand

        Command actionCommand;
        public const string ActionCommandPropertyName = "ActionCommand";
        public Command ActionCommand
        {
            get { return actionCommand ?? (actionCommand = new Command(async (action) => { await ExecuteActionCommand(action); })); }
        }

        /// <summary>
        /// The parameter is matched case-insensitively against "Update", so "update" also saves;
        /// any other string, or a non-string, does nothing.
        /// </summary>
        protected async Task ExecuteActionCommand(object o)
        {
            await Task.Delay(10);
            var strbuilder = new System.Text.StringBuilder();
            var action = o as string;
            if (action == null)
                return;
            if (action.Equals("Update", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    if (strbuilder.Length > 0)
                    {
                        await page.DisplayAlert("Validation", strbuilder.ToString(), "OK");
                        return;
                    }
                    CrossHUD.Current.Show("Updating...");
                    // The current settings are fetched again and then modified, so fields this
                    // view model does not edit keep their server values in the object sent back.
                    var settings = await UserApi.Preferences(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password);

                    settings.ShowStocktoCustomers = ShowStocktoCustomers;
                    // Negations mirror the load mapping: turning ShowPricestoCustomers off stores
                    // DoNotShowPricetoCustomers as true.
                    settings.DoNotShowPricetoCustomers = !ShowPricestoCustomers;
                    settings.ShowStocktoSalesman = ShowStocktoSalesman;
                    settings.DoNotShowSchemetoCustomers = !ShowSchemetoCustomers;
                    settings.DoNotShowSchemetoSalesmen = !ShowSchemetoSalesmen;
                    settings.EnableSchemeEdit = EnableSchemeEdit;
                    settings.EnableSchemePEdit = EnableSchemePEdit;
                    settings.DoNotShowOutstandingtoCustomers = !ShowOutstandingtoCustomers;
                    settings.DoNotShowOutstandingtoSalesmen = !ShowOutstandingtoSalesmen;
                    settings.SalesmanOrdersGPSMandatory = SalesmanOrdersGPSMandatory;
                    // Only two values are ever written; since load reads anything but "Partywise"
                    // as false, a server value other than these two is saved back as "All".
                    if (SalesmanMappedCustomersOnly)
                    {
                        settings.SalesmanPartyListToShow = "Partywise";
                    }
                    else
                    {
                        settings.SalesmanPartyListToShow = "All";
                    }
                    settings.ShowUnassignedCustomers = SalesmanShowUnassignedCustomers;

                    // The HUD is dismissed before the result is checked; when UpdatePreferences
                    // returns false no message is shown and the page stays open.
                    var updated = await UserApi.UpdatePreferences(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, settings);
                    CrossHUD.Current.Dismiss();
                    if (updated)
                    {
                        await page.DisplayAlert("Settings", "Settings Updated Successful!", "Ok");
                        await MoveBack();
                    }
                }
                catch (Exception ex)
                {
                    // Unlike a failed load, a failed save leaves the user on the page with the
                    // edited switches still set, so the update can be tried again.
                    CrossHUD.Current.Dismiss();
                    await page.DisplayAlert("Settings", ex.Message, "Ok");
                }
            }
        }
        #endregion ActionCommand

        /// <summary>
        /// Finds the app's RootPage and, when its detail stack holds more than one page, queues a
        /// main-thread callback that pops back to the first page and then opens the dashboard if
        /// the remaining page is not already a Dashboard; otherwise it opens the dashboard
        /// directly.
        /// </summary>
        private async Task<bool> MoveBack()
        {
            var masterDetailPage = Application.Current.MainPage as RootPage;

            if (masterDetailPage != null && masterDetailPage.Detail.Navigation.NavigationStack.Count > 1)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // Pops one page at a time, awaiting each; with three pages on the stack it
                    // pops twice and stops when only the first page remains.
                    while (masterDetailPage.Detail.Navigation.NavigationStack.Count > 1)
                    {
                        await masterDetailPage.Detail.Navigation.PopAsync();
                    }

                    var navigationPage = masterDetailPage.Detail as NavigationPage;

                    // NavigateTo is called only when the detail is a NavigationPage whose current
                    // page is not a Dashboard, so a stack already rooted at the dashboard is just
                    // popped.
                    if (navigationPage != null && !(navigationPage.CurrentPage is Dashboard))
                    {
                        masterDetailPage.NavigateTo((OptionItem)new DashboardOptionItem());
                    }
                });
            }
            else
            {
                masterDetailPage.NavigateTo((OptionItem)new DashboardOptionItem());
            }

            // Completes at once with true, so callers awaiting MoveBack resume before the queued
            // pops and dashboard navigation have run.
            return await Task.FromResult(true);
        }

        #endregion
    }
}
