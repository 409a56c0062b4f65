/*
 * Backs a profile screen that serves both sign-up, when no user is given, and editing an existing
 * profile, when one is. Its bindable fields hold the form values and tab visibility. City text
 * typed into CityName triggers an API lookup that fills CitySuggestions, and choosing a suggestion
 * sets SelectedCity and City. ActionCommand checks the form with Validate. It then runs a two-step
 * OTP sign-up, a profile update, or a location upload. When the page is the MyProfile page, the
 * constructor also pins a location on its map and subscribes to geolocator position updates. The
 * page's Appearing and Disappearing events pause and resume those updates.
 */
using CRM.CrossDevice;
using CRM.Helpers.Models;
using CRM.Services.Api;
using Plugin.Geolocator.Abstractions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CRM.ViewModels
{
    public class UserProfileViewModel:BindableObject
    {
        /// <summary>
        /// Shared by every instance because it is static. While it is true, CityNamePropertyChanged
        /// returns at once and no city lookup runs.
        /// </summary>
        private static bool supressEvent = false;
        public static readonly BindableProperty IsBusyProperty =BindableProperty.Create(nameof(IsBusy), typeof(bool),
           typeof(BankAccountViewModel), false, BindingMode.OneWay, null, null, null, null);

        /// <summary>
        /// Holds the results of the latest city lookup as plain objects. Each entry is added
        /// through a City cast in CityNamePropertyChanged.
        /// </summary>
        public static readonly BindableProperty CitySuggestionsProperty =BindableProperty.Create(nameof(CitySuggestions), typeof(ObservableCollection<object>),
           typeof(UserProfileViewModel), null, BindingMode.OneWay, null,null);

        /// <summary>
        /// Registered with CityNamePropertyChanged as its change callback, so each new value of
        /// CityName starts a city lookup.
        /// </summary>
        public static readonly BindableProperty CityNameProperty =BindableProperty.Create(nameof(CityName), typeof(string),
           typeof(UserProfileViewModel),null,BindingMode.OneWay,null, CityNamePropertyChanged);

        /// <summary>
        /// The callback is static, so it gets the view model from the bindable argument. It is
        /// async void, so the lookup finishes after the setter has already returned.
        /// </summary>
        private static async void CityNamePropertyChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            if (supressEvent)
                return;

            var model = (UserProfileViewModel)bindable;
            // Interpolating the value turns a null newvalue into an empty string. The next check
            // then stops before any API call for both null and empty text.
            var value = $"{newvalue}";
            if (String.IsNullOrEmpty(value))
                return;

            try
            {
                // Passes the typed text to the API. If this call throws, the catch below skips the
                // clearing step, so the previous suggestions stay in place.
                var cities = await MiscApi.Cities(0, value, 0, 50);
                // Reuses the existing collection when there is one, so views bound to it see a
                // Clear followed by Adds instead of a new collection object.
                if (model.CitySuggestions != null)
                    model.CitySuggestions.Clear();
                else model.CitySuggestions = new ObservableCollection<object>();

                // A null result leaves the list cleared or newly empty.
                if (cities != null)
                {
                    foreach (var item in cities)
                    {
                        model.CitySuggestions.Add(item as City);
                    }
                }
            }
            catch (Exception ex)
            {
                var err = ex.Message;
            }
        }
        public string CityName
        {
            get => (string)GetValue(CityNameProperty);
            set { SetValue(CityNameProperty, value); }
        }

        /// <summary>
        /// Stored as object, so any item picked from the suggestion list can be bound here.
        /// </summary>
        public object SelectedCity
        {
            get => GetValue(SelectedCityProperty);
            set
            {
                SetValue(SelectedCityProperty, value);
                // When the value is a City, its Name is copied into City. Any other value, or
                // null, is stored without touching City.
                if(value !=null && value is City)
                {
                    this.City = (value as City).Name;
                }
            }
        }
        public static readonly BindableProperty SelectedCityProperty =BindableProperty.Create(nameof(SelectedCity), typeof(Object),
           typeof(UserProfileViewModel), null, BindingMode.OneWay);

        /// <summary>
        /// The page is used for alerts, for navigation, and, on MyProfile, for the map. Its
        /// Appearing and Disappearing events drive location listening.
        /// </summary>
        private Page page;
        /// <summary>
        /// The signed-in user being edited, or null during sign-up. ButtonText, the tab list and
        /// the UpdateProfile branch all depend on whether this is null.
        /// </summary>
        private User user;
        /// <summary>
        /// The last position pinned on the map. Current_PositionChanged compares against it, and
        /// LocationUpdate uploads it. It stays null until a fix or a stored location is known.
        /// </summary>
        private GeoLocation currentLocation;
        /// <summary>
        /// Unsubscribes from the static geolocator and stops listening. The stop task is started
        /// but not awaited.
        /// </summary>
        ~UserProfileViewModel()
        {
            CrossGeolocator.Current.PositionChanged -= Current_PositionChanged;
            CrossGeolocator.Current.StopListeningAsync().ConfigureAwait(false);
        }
        /// <summary>
        /// With a user, copies every profile field into the bindable properties and shows three
        /// tabs. It then resolves the stored city asynchronously. Without a user, only the two
        /// detail tabs are shown.
        /// </summary>
        public UserProfileViewModel(Page page,User user=null)
        {
            this.page = page;
            this.user = user;

            if (this.user != null)
            {
                this.Name = user.Name;
                this.City = user.City;
                this.Address1 = user.Address1;
                this.Address2 = user.Address2;
                this.Address3 = user.Address3;
                this.Mobile = user.Mobile;
                this.Phone = user.Phone;
                this.Email = user.Email;
                this.GSTIN = user.GSTIN;
                this.PAN = user.PAN;
                this.Dlno1 = user.Dlno1;
                this.Dlno2 = user.Dlno2;
                this.Dlno3 = user.Dlno3;
                this.Dlno4 = user.Dlno4;
                this.Bank = user.Bank;
                this.IFSCCode = user.IFSCCode;
                this.AccountNumber = user.AccountNumber;
                this.VPA = user.VPA;
                // A user who already has an email gets a read-only email field.
                if (!string.IsNullOrEmpty(this.Email))
                {
                    IsEmailEnabled = false;
                }
                Tabs = new List<string>()
                {"DETAILS", "ADDL DETAILS" ,"LOCATION"};
                // Posts the city lookup to the main thread so the constructor returns before the
                // network call completes.
                Device.BeginInvokeOnMainThread(async ()=> { 
                    // Users without a CityId keep only the plain City text, so SelectedCity stays
                    // null and Validate will ask for a city.
                    if (user == null ||  user.CityId==null)
                        return;
                    try
                    {
                        var city = await MiscApi.CityById(user.CityId.Value);
                        if (city != null)
                        {
                            this.SelectedCity = city;
                            // Setting CityName also fires CityNamePropertyChanged, which fetches
                            // suggestions for this name. City is set again here after the
                            // SelectedCity setter has already copied the name.
                            this.CityName= city.Name;
                            this.City = city.Name;
                        }
                    }
                    catch (Exception ex){}
                });
            }
            else
            {
                Tabs = new List<string>()
                {"DETAILS", "ADDL DETAILS"};
            }
            // Opening on the details tab also hides the other two tabs through the setter's mutual
            // exclusion.
            PrimaryDetailTabVisible = true;

            // Map setup and location listening run only on the MyProfile page. Every other page
            // skips this block.
            Device.BeginInvokeOnMainThread(async () => {
                if (page is CRM.Pages.MyProfile)
                {
                    try
                    {
                        // A stored position counts only when both coordinates are non-null and
                        // non-zero. For example, Latitude 0 with any Longitude falls through to a
                        // fresh GPS fix.
                        if (user != null && user.Latitude != null && user.Latitude != 0 && user.Longitude != null && user.Longitude != 0)
                        {
                            LocationButtonText = "UPDATE MY LOCATION";
                            (page as CRM.Pages.MyProfile).Map.ClearPins();
                            (page as CRM.Pages.MyProfile).Map.AddPin(user.Latitude.Value, user.Longitude.Value, "Your current location!", "");

                            // Recording the stored position lets a later PositionChanged at the
                            // same spot leave the pin alone.
                            this.currentLocation = new GeoLocation() { Latitude = user.Latitude.Value, Longitude = user.Longitude.Value };
                        }
                        else
                        {
                            LocationButtonText = "MARK MY LOCATION";

                            // Waits up to 30 seconds for a single GPS fix. If no position comes
                            // back, the map and currentLocation are left unchanged.
                            var position = await CrossGeolocator.Current.GetPositionAsync(TimeSpan.FromSeconds(30));
                            if (position != null)
                            {
                                (page as CRM.Pages.MyProfile).Map.ClearPins();
                                (page as CRM.Pages.MyProfile).Map.AddPin(position.Latitude, position.Longitude, "You are here!", "");
                                this.currentLocation = new GeoLocation() { Latitude = position.Latitude, Longitude = position.Longitude };
                            }
                        }

                        try
                        {
                            // Removing the handler before adding it keeps one subscription per
                            // handler even when this block runs more than once.
                            CrossGeolocator.Current.PositionChanged -= Current_PositionChanged;
                            CrossGeolocator.Current.PositionChanged += Current_PositionChanged;
                            page.Disappearing -= Page_Disappearing;
                            page.Disappearing += Page_Disappearing;
                            page.Appearing -= Page_Appearing;
                            page.Appearing += Page_Appearing;

                            if (!CrossGeolocator.Current.IsListening)
                            {
                                // Asks the geolocator for updates at least 60 seconds and 25
                                // metres apart, without heading. It is skipped when another caller
                                // already started listening.
                                await CrossGeolocator.Current.StartListeningAsync(TimeSpan.FromSeconds(60), 25, false);
                            }
                        }
                        catch (Exception ex)
                        {
                        }


                    }
                    catch(Exception ex)
                    { }
                }
            });
        }

        /// <summary>
        /// Stops location updates while the page is hidden. Page_Appearing restarts them.
        /// </summary>
        private void Page_Disappearing(object sender, EventArgs e)
        {
            CrossGeolocator.Current.PositionChanged -= Current_PositionChanged;
            CrossGeolocator.Current.StopListeningAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Resubscribes with the same remove-then-add pattern and restarts listening only if it is
        /// not already running. Any error is swallowed.
        /// </summary>
        private async void Page_Appearing(object sender, EventArgs e)
        {
            try
            {
                CrossGeolocator.Current.PositionChanged -= Current_PositionChanged;
                CrossGeolocator.Current.PositionChanged += Current_PositionChanged;
                if (!CrossGeolocator.Current.IsListening)
                {
                    await CrossGeolocator.Current.StartListeningAsync(TimeSpan.FromSeconds(60), 25, false);
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Casts the page to MyProfile, which matches the only place this handler is subscribed.
        /// The first update always pins the new position.
        /// </summary>
        private void Current_PositionChanged(object sender, PositionEventArgs e)
        {
            if (currentLocation == null)
            {
                (page as CRM.Pages.MyProfile).Map.ClearPins();
                (page as CRM.Pages.MyProfile).Map.AddPin(e.Position.Latitude, e.Position.Longitude, "You have moved to here!", "");
                this.currentLocation = new GeoLocation() { Latitude = e.Position.Latitude, Longitude = e.Position.Longitude };
            }
            else
            { 
                // Redraws only when both latitude and longitude differ from the pinned point. For
                // example, moving from (12.0, 77.0) to (12.0, 77.1) keeps the old pin and the old
                // currentLocation, because latitude is unchanged.
                if(currentLocation.Latitude != e.Position.Latitude && currentLocation.Longitude != e.Position.Longitude)
                {
                    (page as CRM.Pages.MyProfile).Map.ClearPins();
                    (page as CRM.Pages.MyProfile).Map.AddPin(e.Position.Latitude, e.Position.Longitude, "You have moved to here!", "");
                    this.currentLocation = new GeoLocation() { Latitude = e.Position.Latitude, Longitude = e.Position.Longitude};
                }
            }
        }

        public ObservableCollection<object> CitySuggestions
        {
            get => (ObservableCollection<object>)GetValue(CitySuggestionsProperty);
            set => SetValue(CitySuggestionsProperty, value);
        }

        Command tabCommand;
        public const string TabCommandPropertyName = "TabCommand";
        /// <summary>
        /// The command is created lazily on first access and then reused. It passes its parameter
        /// through to ExecuteTabCommand.
        /// </summary>
        public Command TabCommand => tabCommand ?? (tabCommand = new Command(async (action) => await ExecuteTabCommand(action)));

        protected async Task ExecuteTabCommand(object o)
        {
            await Task.Delay(10);
            var action = (o as string);

            // Compares case-insensitively, so the upper-case labels in Tabs, such as "ADDL
            // DETAILS", select the matching tab. Each branch sets one flag, and the setters clear
            // the others.
            if (action.Equals("details", StringComparison.InvariantCultureIgnoreCase))
                PrimaryDetailTabVisible = true;
            if (action.Equals("addl details", StringComparison.InvariantCultureIgnoreCase))
                AddlDetailTabVisible = true;
            if (action.Equals("location", StringComparison.InvariantCultureIgnoreCase))
                LocationTabVisible = true;
        }
        /// <summary>
        /// Starts as "MARK MY LOCATION". The constructor switches it to "UPDATE MY LOCATION" when
        /// the user already has a stored position.
        /// </summary>
        public string LocationButtonText
        {
            get => locationButtonText; set
            {
                locationButtonText = value; OnPropertyChanged(nameof(LocationButtonText));
            }
        }
        private string locationButtonText = "MARK MY LOCATION";
        public List<string> Tabs
        {
            get => tabs;
            set
            {
                tabs = value;
                OnPropertyChanged(nameof(tabs));
            }
        }

        /// <summary>
        /// Part of a one-of-three tab group. Setting a flag sets the other two to its opposite. For
        /// example, PrimaryDetailTabVisible = true leaves AddlDetailTabVisible and
        /// LocationTabVisible false.
        /// </summary>
        public bool PrimaryDetailTabVisible
        {
            get => primaryDetailTabVisible;
            set
            {
                if (value != primaryDetailTabVisible)
                {
                    // Goes through the AddlDetailTabVisible property rather than its field. That
                    // setter does its own equality check and, on a real change, also writes the
                    // primary and location fields.
                    AddlDetailTabVisible = !value;
                    OnPropertyChanged(nameof(AddlDetailTabVisible));

                    locationTabVisible = !value;
                    OnPropertyChanged(nameof(LocationTabVisible));

                    primaryDetailTabVisible = value;
                    OnPropertyChanged(nameof(PrimaryDetailTabVisible));
                }
            }
        }
        public bool AddlDetailTabVisible
        {
            get => addlDetailTabVisible;
            set
            {
                if (value != addlDetailTabVisible)
                {
                    // Writes the other two flags' fields directly and raises their change events,
                    // so their setters' cross-updates do not run.
                    primaryDetailTabVisible = !value;
                    OnPropertyChanged(nameof(PrimaryDetailTabVisible));

                    locationTabVisible = !value;
                    OnPropertyChanged(nameof(LocationTabVisible));

                    addlDetailTabVisible = value;
                    OnPropertyChanged(nameof(AddlDetailTabVisible));
                }
            }
        }

        public bool LocationTabVisible
        {
            get => locationTabVisible;
            set
            {
                if (value != locationTabVisible)
                {
                    // Same exclusion as the other two tab flags, writing fields directly so no
                    // setter recursion happens.
                    primaryDetailTabVisible = !value;
                    OnPropertyChanged(nameof(PrimaryDetailTabVisible));

                    addlDetailTabVisible = !value;
                    OnPropertyChanged(nameof(AddlDetailTabVisible));

                    locationTabVisible = value;
                    OnPropertyChanged(nameof(LocationTabVisible));
                }
            }
        }

        /// <summary>
        /// Starts true. The constructor turns it off for users who already have an email.
        /// </summary>
        public bool IsEmailEnabled
        {
            get => isEmailEnabled;
            set
            {
                if (value != isEmailEnabled)
                {
                    isEmailEnabled = value;
                    OnPropertyChanged(nameof(IsEmailEnabled));
                }
            }
        }
        public bool IsGSTINEnabled
        {
            get => isGSTINEnabled;
            set
            {
                if (value != isGSTINEnabled)
                {
                    isGSTINEnabled = value;
                    OnPropertyChanged(nameof(IsGSTINEnabled));
                }
            }
        }
        public bool IsPANEnabled
        {
            get => isPANEnabled;
            set
            {
                if (value != isPANEnabled)
                {
                    isPANEnabled = value;
                    OnPropertyChanged(nameof(IsPANEnabled));
                }
            }
        }
        public int SelectedTab
        {
            get => selectedTab;
            set
            {
                selectedTab = value;
                OnPropertyChanged(nameof(SelectedTab));
            }
        }
        public string Name
        {
            get => name;
            set
            {
                if (value != name)
                {
                    name = value;
                    OnPropertyChanged(nameof(Name));
                }
            }
        }
        public string City
        {
            get => city;
            set
            {
                if (value != city)
                {
                    city = value;
                    OnPropertyChanged(nameof(City));
                }
            }
        }
        public string Address1
        {
            get => address1;
            set
            {
                if (value != address1)
                {
                    address1 = value;
                    OnPropertyChanged(nameof(Address1));
                }
            }
        }
        public string Address2
        {
            get => address2;
            set
            {
                if (value != address2)
                {
                    address2 = value;
                    OnPropertyChanged(nameof(Address2));
                }
            }
        }
        public string Address3
        {
            get => address3;
            set
            {
                if (value != address3)
                {
                    address3 = value;
                    OnPropertyChanged(nameof(Address3));
                }
            }
        }
        public string Email
        {
            get => email;
            set
            {
                if (value != email)
                {
                    email = value;
                    OnPropertyChanged(nameof(Email));
                }
            }
        }
        public string Mobile
        {
            get => mobile;
            set
            {
                if (value != mobile)
                {
                    mobile = value;
                    OnPropertyChanged(nameof(Mobile));
                }
            }
        }
        public string Phone
        {
            get => phone;
            set
            {
                if (value != phone)
                {
                    phone = value;
                    OnPropertyChanged(nameof(Phone));
                }
            }
        }
        /// <summary>
        /// Upper-cases any non-empty input before storing it. When the result is a well-formed
        /// GSTIN, PAN is filled from it as well.
        /// </summary>
        public string GSTIN
        {
            get => gstin;
            set
            {
                if (value != gstin)
                {
                    if(!string.IsNullOrEmpty(value))
                        value = value.ToUpper();
                    if (!string.IsNullOrEmpty(value) && IsGSTIN(value))
                    {
                        // A GSTIN is 2 digits, then a 10-character PAN, then 3 more characters.
                        // For example, "27abcde1234f1z5" becomes "27ABCDE1234F1Z5", and PAN
                        // becomes "ABCDE1234F". The field is written directly, so the PAN setter
                        // does not run, which is acceptable because the text is already
                        // upper-case.
                        this.pan = value.Substring(2, 10);
                        OnPropertyChanged(nameof(PAN));
                    }
                    gstin = value;
                    OnPropertyChanged(nameof(GSTIN));
                }
            }
        }
        public string PAN
        {
            get => pan;
            set
            {
                if (value != pan)
                {
                    // Only non-empty values are upper-cased, so null and "" are stored unchanged.
                    if (!string.IsNullOrEmpty(value))
                        value = value.ToUpper();
                    pan = value;
                    OnPropertyChanged(nameof(PAN));
                }
            }
        }
        public string Dlno1
        {
            get => dlno1;
            set
            {
                if (value != dlno1)
                {
                    dlno1 = value;
                    OnPropertyChanged(nameof(Dlno1));
                }
            }
        }
        public string Dlno2
        {
            get => dlno2;
            set
            {
                if (value != dlno2)
                {
                    dlno2 = value;
                    OnPropertyChanged(nameof(Dlno2));
                }
            }
        }
        public string Dlno3
        {
            get => dlno3;
            set
            {
                if (value != dlno3)
                {
                    dlno3 = value;
                    OnPropertyChanged(nameof(Dlno3));
                }
            }
        }
        public string Dlno4
        {
            get => dlno4;
            set
            {
                if (value != dlno4)
                {
                    dlno4 = value;
                    OnPropertyChanged(nameof(Dlno4));
                }
            }
        }
        public string Bank
        {
            get => bank;
            set
            {
                if (value != bank)
                {
                    bank = value;
                    OnPropertyChanged(nameof(Bank));
                }
            }
        }
        public string AccountNumber
        {
            get => accountNumber;
            set
            {
                if (value != accountNumber)
                {
                    accountNumber = value;
                    OnPropertyChanged(nameof(AccountNumber));
                }
            }
        }
        public string IFSCCode
        {
            get => ifscCode;
            set
            {
                if (value != ifscCode)
                {
                    ifscCode = value;
                    OnPropertyChanged(nameof(IFSCCode));
                }
            }
        }
        public string VPA
        {
            get => vpa;
            set
            {
                if (value != vpa)
                {
                    vpa = value;
                    OnPropertyChanged(nameof(VPA));
                }
            }
        }

        /// <summary>
        /// Marks the second sign-up step. Flipping it also refreshes ButtonText, which depends on
        /// it.
        /// </summary>
        public bool IsOTPVisible
        {
            get => isOTPVisible;
            set
            {
                if (value != isOTPVisible)
                {
                    isOTPVisible = value;
                    OnPropertyChanged(nameof(IsOTPVisible));
                    OnPropertyChanged(nameof(ButtonText));
                }
            }
        }
        public string OTP
        {
            get => otp;
            set
            {
                if (value != otp)
                {
                    otp = value;
                    OnPropertyChanged(nameof(OTP));
                }
            }
        }

        /// <summary>
        /// Computed on each read. Existing users always get "UPDATE PROFILE". During sign-up it
        /// reads "REQUEST OTP" before the code is issued and "SUBMIT DETAILS" afterwards.
        /// </summary>
        public string ButtonText
        {
            get
            {
                if (user != null)
                    return "UPDATE PROFILE";

                return (!IsOTPVisible) ? "REQUEST OTP" : "SUBMIT DETAILS";
            }
        }

        public bool IsBusy
        {
            get => (bool)GetValue(IsBusyProperty);
            set => SetValue(IsBusyProperty, value);
        }

        Command actionCommand;

        public const string ActionCommandPropertyName = "ActionCommand";
        /// <summary>
        /// Created lazily like TabCommand. The command parameter picks the branch: "Update",
        /// "UpdateProfile" or "LocationUpdate", each compared case-insensitively.
        /// </summary>
        public Command ActionCommand => actionCommand ?? (actionCommand = new Command(async (action) => await ExecuteActionCommand(action)));

        protected async Task ExecuteActionCommand(object o)
        {
            await Task.Delay(10);
            // Non-string or null parameters end the call without doing anything.
            var action = (o as string);
            if (action == null)
                return;

            // The sign-up path. The first pass sends the form with an empty code to get an OTP.
            // The second pass checks the typed OTP against the stored one and resubmits with it.
            if (action.Equals("Update", StringComparison.InvariantCultureIgnoreCase))
            {
                try
                {
                    CrossHUD.Current.Show("Wait...");

                    // Validate returns an empty string when every check passes. Otherwise it
                    // returns the joined messages, which are shown in the alert.
                    var err = Validate();
                    if (err.Length > 0)
                    {
                        CrossHUD.Current.Dismiss();
                        await page.DisplayAlert("Validation", $"{err}", "OK");
                        return;
                    }

                    var u = new User();
                    u.Name = this.Name;
                    u.City = this.City;
                    // The cast is non-null here because Validate rejects any SelectedCity that is
                    // not a City.
                    u.CityId = (this.SelectedCity as City).Id;
                    u.StateId = (this.SelectedCity as City).StateId;
                    u.Address1 = this.Address1;
                    u.Address2 = this.Address2;
                    u.Address3 = this.Address3;
                    u.Mobile = this.Mobile;
                    u.Phone = this.Phone;
                    u.Email = this.Email;
                    u.GSTIN = this.GSTIN;
                    u.PAN = this.PAN;
                    u.Dlno1 = this.Dlno1;
                    u.Dlno2 = this.Dlno2;
                    u.Dlno3 = this.Dlno3;
                    u.Dlno4 = this.Dlno4;
                    u.Bank = this.Bank;
                    u.IFSCCode = this.IFSCCode;
                    u.AccountNumber = this.AccountNumber;
                    u.VPA = this.VPA;

                    SignupResponse r = null;
                    //call api and get otp back and ask for input

                    if (!this.IsOTPVisible)
                    {
                        // First step: no OTP yet, so the code is sent as an empty string.
                        r = await UserApi.SignUp(u, "");
                    }
                    else
                    {
                        // The typed OTP is compared with the code the server returned in the first
                        // step, before any second request is sent.
                        if (this.OriginalOTP != this.OTP)
                        {
                            CrossHUD.Current.Dismiss();
                            await page.DisplayAlert("Sign Up", $"Please enter correct OTP!", "Ok");
                            return;
                        }
                        if (IsOTPVisible)
                            r = await UserApi.SignUp(u, OTP);

                    }

                    // A null response from either SignUp call ends with a generic retry message.
                    if (r == null)
                    {
                        CrossHUD.Current.Dismiss();
                        await page.DisplayAlert("Sign Up", $"Something went wrong, Please try after sometimes!", "Ok");
                        return;
                    }

                    // A successful first step reveals the OTP field, stores the server's code and
                    // clears any old input. The HUD is dismissed by the finally block.
                    if (!IsOTPVisible && r.Status.Equals("success", StringComparison.InvariantCultureIgnoreCase))
                    {
                        IsOTPVisible = true;
                        OriginalOTP = r.VerificationCode;
                        OTP = String.Empty;
                        return;
                    }

                    if (IsOTPVisible && r.Status.Equals("success", StringComparison.InvariantCultureIgnoreCase))
                    {
                        await page.DisplayAlert("Sign Up", $"Sign Up successful and your Username is: {r.UserId}", "Ok");
                        // On final success the modal sign-up page is closed. The finally block
                        // dismisses the HUD afterwards.
                        await page.Navigation.PopModalAsync();
                        return;
                    }

                    CrossHUD.Current.Dismiss();
                    // in case api fails showing error 
                    await page.DisplayAlert("Sign Up", $"{r.Message}" + ", Please try after sometimes!", "Ok");
                }
                catch (Exception ex)
                {
                    await page.DisplayAlert("Sign Up", ex.Message, "Ok");
                }
                finally
                {
                    // Runs on every exit from this branch, including the early returns, so the HUD
                    // never stays open.
                    CrossHUD.Current.Dismiss();
                }
            }
            // Checked separately from "Update", so only the branch whose name matches the
            // parameter runs.
            if(action.Equals("UpdateProfile",StringComparison.InvariantCultureIgnoreCase))
            {
                try
                {    
                    // Profile updates need a signed-in user. The alert appears before the HUD is
                    // shown, so nothing needs dismissing.
                    if(user == null)
                    {
                        await page.DisplayAlert("Validation", "Please Sign-In first to update Profile!", "OK");
                        return;
                    }

                    CrossHUD.Current.Show("Wait...");

                    var err = Validate();
                    if (err.Length > 0)
                    {
                        CrossHUD.Current.Dismiss();
                        await page.DisplayAlert("Validation", $"{err}", "OK");
                        return;
                    }

                    // Writes the form values back into the same User object passed to the
                    // constructor, so that object holds the edits even if the API call fails.
                    var u = this.user;
                    u.Name = this.Name;
                    u.City = this.City;
                    u.CityId = (this.SelectedCity as City).Id;
                    u.StateId = (this.SelectedCity as City).StateId;
                    u.Address1 = this.Address1;
                    u.Address2 = this.Address2;
                    u.Address3 = this.Address3;
                    u.Mobile = this.Mobile;
                    u.Phone = this.Phone;
                    u.Email = this.Email;
                    u.GSTIN = this.GSTIN;
                    u.PAN = this.PAN;
                    u.Dlno1 = this.Dlno1;
                    u.Dlno2 = this.Dlno2;
                    u.Dlno3 = this.Dlno3;
                    u.Dlno4 = this.Dlno4;
                    u.Bank = this.Bank;
                    u.IFSCCode = this.IFSCCode;
                    u.AccountNumber = this.AccountNumber;
                    u.VPA = this.VPA;

                    // Authenticates with the app-wide signed-in user's stored credentials, not
                    // with the user being edited.
                    var r = await UserApi.UpdateProfile(CRMApp.User.Workspace,CRMApp.User.Username,CRMApp.User.Password,CRMApp.User.UserKind,u);

                    // A false result shows no message. The finally block only hides the HUD.
                    if (r)
                    {
                        CrossHUD.Current.Dismiss();
                        await page.DisplayAlert("Profile", $"Profile Updated Successfully!", "Ok");
                    }
                }
                catch (Exception ex)
                {
                    await page.DisplayAlert("Profile", ex.Message, "Ok");
                }
                finally
                {
                    CrossHUD.Current.Dismiss();
                }
            }
            // Does nothing when no position has been pinned yet.
            if(action.Equals("LocationUpdate",StringComparison.InvariantCultureIgnoreCase))
            {
                if (currentLocation != null)
                {
                    try
                    {
                        CrossHUD.Current.Show("Updating...");

                        // Longitude is passed before latitude in this call.
                        var r = await UserApi.UpdateMyLocation(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, currentLocation.Longitude.Value,currentLocation.Latitude.Value);

                        if (r)
                        {
                            // On success, the new coordinates are also saved to the signed-in user
                            // in memory and in the local database.
                            if(CRMApp.User !=null)
                            {
                                CRMApp.User.Latitude = currentLocation.Latitude;
                                CRMApp.User.Longitude = currentLocation.Longitude;
                                await CRMApp.db.Users.UpdateAsync(CRMApp.User);
                            }
                            await page.DisplayAlert("Geo Location", $"Your Location updated successful!", "Ok");
                        }
                    }
                    catch (Exception ex)
                    {
                        CrossHUD.Current.Dismiss();
                        await page.DisplayAlert("Geo Location", ex.Message, "Ok");
                    }
                    finally
                    {
                        CrossHUD.Current.Dismiss();
                    }
                }
            }
        }

        /// <summary>
        /// Accepts a quoted or dotted local part, and a domain that is either a bracketed IPv4
        /// literal or dotted labels ending in a 2 to 6 letter top-level name. Each instance is
        /// readonly and compiled, and belongs to the view model.
        /// </summary>
        private readonly Regex _emailPattern = new Regex(@"^(?(\"")(\"".+?\""@)|(([0-9a-zA-Z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-zA-Z])@))(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-zA-Z][-\w]*[0-9a-zA-Z]\.)+[a-zA-Z]{2,6}))$",
                                                         RegexOptions.Compiled);
        /// <summary>
        /// Digits only, 10 to 13 of them. For example, "9876543210" passes and "+919876543210"
        /// fails because of the plus sign.
        /// </summary>
        private readonly Regex _mobilePattern = new Regex(@"^[0-9]{10,13}$",
                                                         RegexOptions.Compiled);

        /// <summary>
        /// Exactly 11 digits.
        /// </summary>
        private readonly Regex _phonePattern = new Regex(@"^[0-9]{11,11}$",
                                                         RegexOptions.Compiled);

        /// <summary>
        /// Matches the same 15-character layout that the GSTIN setter relies on when it takes the
        /// PAN from positions 2 to 11.
        /// </summary>
        private readonly Regex _gstinPattern = new Regex(@"^[0-9]{2}[A-Z]{5}[0-9]{4}[A-Z]{1}[1-9]{1}[ZD][0-9A-Z]{1}$",
                                                         RegexOptions.Compiled);
        /// <summary>
        /// 5 letters, 4 digits and 1 letter. Only upper case matches, which the PAN and GSTIN
        /// setters provide.
        /// </summary>
        private readonly Regex _panPattern = new Regex(@"^[A-Z]{5}[0-9]{4}[A-Z]{1}$",
                                                         RegexOptions.Compiled);

        /// <summary>
        /// Regex.IsMatch throws on null, so Validate calls these helpers only after a null-or-empty
        /// check.
        /// </summary>
        public bool IsEmail(string email)
        {
            return _emailPattern.IsMatch(email);
        }

        public bool IsMobile(string mobile)
        {
            return _mobilePattern.IsMatch(mobile);
        }
        public bool IsPhone(string phone)
        {
            return _phonePattern.IsMatch(phone);
        }
        public bool IsGSTIN(string gstin)
        {
            return _gstinPattern.IsMatch(gstin);
        }
        public bool IsPAN(string pan)
        {
            return _panPattern.IsMatch(pan);
        }

        /// <summary>
        /// Defaults for the field-enabled flags. Only the email flag is changed in this class.
        /// </summary>
        bool isEmailEnabled=true;
        bool isGSTINEnabled = true;
        bool isPANEnabled = true;
        /// <summary>
        /// Collects every failed rule instead of stopping at the first one, and puts a CRLF between
        /// messages. For example, an empty Name and Mobile "12345" give "Enter proper
        /// Company/Firm/Organization name\r\nEnter correct Mobile number", plus any later failures.
        /// </summary>
        private string Validate()
        {
            var msg = new StringBuilder();
            if (string.IsNullOrEmpty(this.Name))
            {
                if (msg.Length > 0) msg.Append("\r\n");
                msg.Append("Enter proper Company/Firm/Organization name");
            }

            // A city counts only when text was typed and a City object was picked. Free text
            // alone, or a stale non-City selection, fails this check.
            if (string.IsNullOrEmpty(CityName) || SelectedCity==null || !(SelectedCity is City))
            {
                if (msg.Length > 0) msg.Append("\r\n");
                msg.Append("Select correct City");
            }

            // Mobile is required. Phone and Email are checked only when filled in.
            if(string.IsNullOrEmpty(this.Mobile))
            {
                if (msg.Length > 0) msg.Append("\r\n");
                msg.Append("Mobile is required");
            }
            else if (!IsMobile(this.Mobile))
            {
                if (msg.Length > 0) msg.Append("\r\n");
                msg.Append("Enter correct Mobile number");
            }

            if (!string.IsNullOrEmpty(this.Phone) && !IsPhone(this.Phone))
            {
                if (msg.Length > 0) msg.Append("\r\n");
                msg.Append("Enter correct Phone number");
            }
            if (!string.IsNullOrEmpty(this.Email) && !IsEmail(this.Email))
            {
                if (msg.Length > 0) msg.Append("\r\n");
                msg.Append("Enter correct Email address");
            }

            // At least one of GSTIN or PAN is needed. Whichever ones are present must match their
            // patterns.
            if(string.IsNullOrEmpty(this.GSTIN) && string.IsNullOrEmpty(this.PAN))
            {
                if (msg.Length > 0) msg.Append("\r\n");
                msg.Append("GSTIN or PAN is required");
            }
            else
            {
                if (!string.IsNullOrEmpty(this.GSTIN) && !IsGSTIN(this.GSTIN))
                {
                    if (msg.Length > 0) msg.Append("\r\n");
                    msg.Append("Invalid GSTIN");
                }
                if (!string.IsNullOrEmpty(this.PAN) && !IsPAN(this.PAN))
                {
                    if (msg.Length > 0) msg.Append("\r\n");
                    msg.Append("Invalid PAN");
                }
            }
            return msg.ToString();
        }

        /// <summary>
        /// Posts PopAsync to the main thread without awaiting it and returns true right away, so
        /// the result does not mean navigation has finished.
        /// </summary>
        private async Task<bool> MoveBack()
        {
            Device.BeginInvokeOnMainThread(() => {
                page.Navigation.PopAsync();
            });
            return await Task.FromResult(true);
        }
        List<string> tabs;
        bool primaryDetailTabVisible;
        bool addlDetailTabVisible;
        bool locationTabVisible;
        int selectedTab;
        string name;
        string city;
        string address1;
        string address2;
        string address3;
        string email;
        string mobile;
        string phone;
        string gstin;
        string pan;
        string dlno1;
        string dlno2;
        string dlno3;
        string dlno4;
        string bank;
        string accountNumber;
        string ifscCode;
        string vpa;
        /// <summary>
        /// False until the first sign-up request succeeds, and set to true there. Nothing in this
        /// class sets it back.
        /// </summary>
        bool isOTPVisible= false;
        /// <summary>
        /// Holds the VerificationCode from the first sign-up response. It is compared with OTP
        /// before the second request.
        /// </summary>
        string OriginalOTP;
        string otp;
    }
}
