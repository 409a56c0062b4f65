/*
 * Loads the current user's companion relationships from a server endpoint each time the page
 * appears and shows them in a list. OnAppearing starts GetMyCompanionsList on a background task.
 * That method checks connectivity, calls the proxy, logs null or failed responses, and on success
 * passes the list to LoadMyCompanionsData, which formats each entry on the main thread and
 * replaces the list contents and height. Progress is reported through the page's IsBusy and
 * through the BusyStatus on the Companions object, both of which bindings observe.
 * CreateCompanionCell builds a list row in code, and GetVisibilityConverter looks up the converter
 * that hides empty fields.
 */
using CRM.Controls;
using CRM.Helpers;
using CRM.Models;
using CRM.Models.UserProfileModel;
using CRM.Pages.AssociateUserCard;
using CRM.Resx;
using CRM.Shared.InfiniteScrolling;
using CRM.Validations;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CRM.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyCompanions : ContentPage
    {
        #region Fields

        /// <summary>
        /// The services are resolved once in the constructor and reused by every load; the
        /// DependencyService lookups depend on platform implementations being registered.
        /// </summary>
        private readonly ConnectToProxy _proxy;
        private readonly IPermissions _permission;
        private readonly IUserInteractionService _userInteraction;
        private readonly IDeviceManager _deviceManager;
        private readonly IConnectivityManager _connectivityManager;
        private readonly ILogPageTrack _logPageTracker;

        /// <summary>
        /// Holds the last successfully loaded server list, which is the list that
        /// LoadMyCompanionsData formats in place.
        /// </summary>
        private ObservableCollection<RelationShips> _relationShipList;

        private bool _isBusy;
        /// <summary>
        /// Raises a change notification only when the value actually changes, so repeated
        /// assignments of the same state do not re-trigger bindings.
        /// </summary>
        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                if (_isBusy != value)
                {
                    _isBusy = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Bindings watch this object's BusyStatus and ItemsSource, so the page updates the
        /// object's properties rather than replacing the object itself.
        /// </summary>
        private MyCompanionsRefresh _companions;
        public MyCompanionsRefresh Companions
        {
            get => _companions;
            set
            {
                if (_companions != value)
                {
                    _companions = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// The list height in layout units, computed from the row count and screen density so the
        /// list can size itself to its content.
        /// </summary>
        private int _lstHeight;
        public int LstHeight
        {
            get => _lstHeight;
            set
            {
                if (_lstHeight != value)
                {
                    _lstHeight = value;
                    OnPropertyChanged();
                }
            }
        }
        
        public ICommand SaveCommand { get; }

        #endregion

        #region Constructor

        public MyCompanions()
        {
            try
            {
                InitializeComponent();
                Companions = new MyCompanionsRefresh();
                SaveCommand = new Command(SaveUserCompanionsRelationShip);

                _proxy = new ConnectToProxy();
                _permission = DependencyService.Get<IPermissions>();
                _userInteraction = DependencyService.Get<IUserInteractionService>();
                _deviceManager = DependencyService.Get<IDeviceManager>();
                _connectivityManager = new ConnectivityManager();
                _logPageTracker = new LogHandlerProxy();

                // BindingContext is set last, so the page's bindings first evaluate against an
                // already created Companions object. An exception anywhere above is written only
                // to debug output.
                BindingContext = this;
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"Error in MyCompanions.ctor: {ex.Message}");
            }
        }

        #endregion

        #region Page Callback Methods

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The load runs on a thread-pool task and OnAppearing returns without waiting for it.
            // Each time the page reappears, the list is fetched again.
            Task.Factory.StartNew(GetMyCompanionsList);
        }

        #endregion

        #region Private Helper Methods

        private async void GetMyCompanionsList()
        {
            try
            {
                // With no connection the method shows a toast and returns before IsBusy or
                // BusyStatus are touched, so the previous state stays on screen.
                if (!(await _connectivityManager.IsConnectedToInternetAsync()))
                {
                    _userInteraction.Toast(LanguageResource.InternetConnection_Alert, 2);
                    return;
                }

                var userId = MySession.CurrentUserId;
                // The user id is appended directly to the endpoint prefix to form the request
                // address.
                var url = $"{UserProfileEndPoints.GET_USER_COMPANIONS_RELATIONSHIP_LIST}{userId}";

                IsBusy = true;
                Companions.BusyStatus = BusyStatus.Busy;
                var response = await _proxy.GetAsync<RelationShipResponseModel>(url);
                // IsBusy is cleared before the result is checked, so it goes false on null, failed
                // and successful responses alike; an exception thrown by GetAsync skips this line
                // and IsBusy is cleared in the catch instead.
                IsBusy = false;

                // A null result is logged as a JSON-to-object conversion failure, and the list
                // shows the generic error state.
                if (response == null)
                {
                    Companions.BusyStatus = BusyStatus.UnknownErrorOccurred;
                    _logPageTracker.SaveLog(LanguageResourceAPI.Something_went_wrong, 
                        PageNames.MyCompanions, RequestResult.JsonToObjectConvertEx, MobileRequestType.MyCompanionsList, 
                        userId, LocalTransactionId.MyCompanionsList,  ErrorCode.NullValue, 
                        $"Response could not be converted to {typeof(RelationShipResponseModel)}");
                    return;
                }

                if (!response.Success)
                {
                    // For a response the server marked as failed, Companions derives its status
                    // from the returned ResponseStatus instead of using a fixed error, and that
                    // status message is logged.
                    Companions.SetBusyStatus(response.ResponseStatus);
                    _logPageTracker.SaveLog(LanguageResource.Oops_something_went_wrong + " 16218", PageNames.MyCompanions,
                        RequestResult.ApiResultedInFailure, MobileRequestType.MyCompanionsList, userId, 
                        LocalTransactionId.MyCompanionsList, ErrorCode.InvalidValue, response.ResponseStatus.Message);
                    return;
                }

                // The list is kept in the field before display. LoadMyCompanionsData only queues
                // its work, so Success is set here without waiting for the rows to be formatted.
                _relationShipList = response.RelationShips;
                LoadMyCompanionsData(_relationShipList);
                Companions.BusyStatus = BusyStatus.Success;
            }
            catch (Exception exception)
            {
                // Clears IsBusy here because an exception from GetAsync skips the reset that
                // follows the call.
                IsBusy = false;
                Companions.BusyStatus = BusyStatus.UnknownErrorOccurred;
                _logPageTracker.SaveLog(LanguageResource.Oops_something_went_wrong + " 16213", PageNames.MyCompanions, 
                    RequestResult.Exception, MobileRequestType.MyCompanionsList, MySession.CurrentUserId, 
                    LocalTransactionId.MyCompanionsList, ErrorCode.Exception, exception.ToString());
            }
        }

        private void LoadMyCompanionsData(ObservableCollection<RelationShips> relationShipList)
        {
            try
            {
                // UI-bound properties are changed on the main thread. The returned task is not
                // awaited, so this try block sees only errors raised while the work is scheduled,
                // not errors thrown inside the lambda.
                Device.InvokeOnMainThreadAsync(() =>
                {
                    foreach (var item in relationShipList)
                    {
                        // Joins the name parts and trims the result, so a missing part leaves no
                        // stray space. For example, FirstName "Ana" with an empty LastName gives
                        // "Ana " and then "Ana". C# concatenation treats null parts as empty.
                        item.Name = (item.FirstName + " " + item.LastName).Trim();
                        item.CityAddress = (item.City + " " + item.State).Trim();
                    }

                    // The list is copied into a new collection and assigned as a whole, so the
                    // binding sees one property change instead of per-item collection events.
                    Companions.ItemsSource = new ObservableCollection<RelationShips>(relationShipList);
                    // Each row counts as 40 units, scaled by density and truncated to an integer.
                    // For example, 3 rows at density 2.625 give 40 × 3 × 2.625 = 315.
                    LstHeight = (int) (40 * Companions.ItemsSource.Count * _deviceManager.ScreenSize().Density);
                });

            }
            catch (Exception ex)
            {
                _logPageTracker.SaveLog(LanguageResource.Oops_something_went_wrong + " 16213", PageNames.MyCompanions,
                    RequestResult.Exception, MobileRequestType.MyCompanionsList, MySession.CurrentUserId,
                    LocalTransactionId.MyCompanionsList, ErrorCode.Exception, ex.ToString());
            }
        }

        private void RedirectToAssociateUserCard(RelationShips user)
        {
            // Opens the card page for the selected relationship, identified only by its UserId.
            // The navigation task is not awaited.
            Navigation.PushAsync(new AssociateUserCardPage(user.UserId));
        }

        private void SaveUserCompanionsRelationShip()
        {
        }

        #endregion

        #region Item Template

        /// <summary>
        /// Builds one row as a single-row grid. Column 0 takes the remaining width for the name,
        /// address and phone details, and column 1 sizes to its content for the user id and dial
        /// icon.
        /// </summary>
        private ViewCell CreateCompanionCell()
        {
            // Every visibility binding in the row shares this converter. If none is found, it is
            // null and the bindings pass the raw value through.
            var visibilityConverter = GetVisibilityConverter();

            var grid = new Grid
            {
                RowSpacing = 0,
                Margin = new Thickness(0, 5, 0, 5)
            };
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var userIdLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
            };
            userIdLabel.SetBinding(Label.TextProperty, "UserId");

            var dialTap = new TapGestureRecognizer();
            // The command is resolved through the page's BindingContext (the page itself) rather
            // than the row item, because a row's own context is its RelationShips entry.
            dialTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.DialCommand", source: this));
            // The "." path passes the whole row item as the command parameter.
            dialTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

            var dialImage = new Image
            {
                Source = "dial.png",
                HeightRequest = 30
            };
            // The dial icon is shown or hidden from the entry's CellPhone value through the
            // visibility converter.
            dialImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("CellPhone", converter: visibilityConverter));
            dialImage.GestureRecognizers.Add(dialTap);

            var dialLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            Grid.SetRow(dialLayout, 0);
            Grid.SetColumn(dialLayout, 1);
            dialLayout.Children.Add(userIdLabel);
            dialLayout.Children.Add(dialImage);
            grid.Children.Add(dialLayout);

            var detailsLayout = new StackLayout
            {
                Spacing = 0,
                Orientation = StackOrientation.Vertical
            };
            Grid.SetRow(detailsLayout, 0);
            Grid.SetColumn(detailsLayout, 0);

            var nameLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold | FontAttributes.Italic
            };
            nameLabel.SetBinding(Label.TextProperty, "Name");
            detailsLayout.Children.Add(nameLabel);

            var cityAddressLabel = new Label();
            cityAddressLabel.SetBinding(Label.TextProperty, "CityAddress");
            detailsLayout.Children.Add(cityAddressLabel);

            var phoneLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            // The whole "Phone:" row, caption included, follows the converter's result for the
            // Phone value, so the caption hides together with the number.
            phoneLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("Phone", converter: visibilityConverter));
            phoneLayout.Children.Add(new Label
            {
                Text = "Phone:",
                Margin = new Thickness(0, 0, 5, 0),
                FontAttributes = FontAttributes.Bold
            });
            var phoneLabel = new Label();
            phoneLabel.SetBinding(Label.TextProperty, "Phone");
            phoneLayout.Children.Add(phoneLabel);
            detailsLayout.Children.Add(phoneLayout);

            var mobileLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            // The mobile row uses the Cell property for both its visibility and its text.
            mobileLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("Cell", converter: visibilityConverter));
            mobileLayout.Children.Add(new Label
            {
                Text = "Mobile:",
                Margin = new Thickness(0, 0, 5, 0),
                FontAttributes = FontAttributes.Bold
            });
            var mobileLabel = new Label();
            mobileLabel.SetBinding(Label.TextProperty, "Cell");
            mobileLayout.Children.Add(mobileLabel);
            detailsLayout.Children.Add(mobileLayout);

            grid.Children.Add(detailsLayout);

            return new ViewCell { View = grid };
        }

        /// <summary>
        /// Page resources take precedence over application resources for the "Visibility" key. The
        /// method returns null if neither dictionary has the key, or if the entry found is not an
        /// IValueConverter.
        /// </summary>
        private IValueConverter GetVisibilityConverter()
        {
            if (Resources != null && Resources.TryGetValue("Visibility", out var pageResource))
                return pageResource as IValueConverter;

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue("Visibility", out var appResource))
                return appResource as IValueConverter;

            return null;
        }

        #endregion

    }

    /// <summary>
    /// Holds the observable state the list binds to: the load status and the displayed items. Both
    /// setters go through CBase.Set.
    /// </summary>
    public class MyCompanionsRefresh : CBase
    {
        private BusyStatus _busyStatus;
        public BusyStatus BusyStatus
        {
            get => _busyStatus;
            set => Set(ref _busyStatus, value);
        }

        private ObservableCollection<RelationShips> _itemsSource;
        public ObservableCollection<RelationShips> ItemsSource
        {
            get => _itemsSource;
            set => Set(ref _itemsSource, value);
        }
    }
}
