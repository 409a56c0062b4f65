/*
 * Backs a screen that previews one prescription order: the constructor copies the order's customer
 * fields into bindable properties, then posts main-thread work that loads the seller record, marks
 * the order as seen and fills the item and image lists before announcing the total. Status changes
 * flow through SelectedStatus, which keeps the order's starting status locally and sends later
 * picks to the server, reverting the shown choice if the server call throws. Commands open an
 * image gallery, a maps link or the dialer for the seller, and typing a city name queries city
 * suggestions through a bindable-property callback. The two tab flags are kept opposite to each
 * other, so setting either one also updates the other.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Text;
using Xamarin.Essentials;
using Xamarin.Forms;
using CRM.Extensions;
using CRM.Helpers;
using CRM.Helpers.Models;
using CRM.Models;
using CRM.Pages;
using CRM.Services.Api;
using CRM.Shared.InfiniteScrolling;

namespace CRM.ViewModels
{
public class PrescriptionPreviewViewModel: BindableObject
    {
        /// <summary>
        /// Static, so it is shared by every instance of this view model; while it is true,
        /// CityNamePropertyChanged returns before doing any lookup.
        /// </summary>
        private static bool supressEvent = false;

        /// <summary>
        /// The hosting page, used for alerts, for pushing and popping navigation and as the context
        /// for dialing.
        /// </summary>
        private Page page;
        /// <summary>
        /// The order may be null; in that case the detail fields stay unset, both list loaders
        /// return null and the seller lookup and seen-flag update are skipped.
        /// </summary>
        public PrescriptionPreviewViewModel(Page page, ZenvoVoOrder o)
        {
            this.page = page;
            CurrentOrder = o;
            // These four strings are the only values SelectedStatus can start from: the order's
            // own status is selected below only when it equals one of them exactly.
            List<string> statuses = new List<string>();
            statuses.Add("Order Placed");
            statuses.Add("Approved");
            statuses.Add("Packed");
            statuses.Add("Out for Deliver");
            // Posted rather than run inline, so the status list is assigned on the main thread
            // before the status-selection action queued further down.
            Device.BeginInvokeOnMainThread(() =>
            {
                OrderStatuses = statuses;
                SelectedStatus = null;
            });
            if (CurrentOrder != null)
            {
                Name = CurrentOrder.CustomerName;
                DoctorName = CurrentOrder.DoctorName;

                City = CurrentOrder.City;
                // Assigning CityName runs CityNamePropertyChanged, so opening the page with a
                // non-empty city also starts a suggestion lookup.
                CityName = CurrentOrder.City;
                CityId = CurrentOrder.CityId;

                Address1 = CurrentOrder.Address1;
                Address2 = CurrentOrder.Address2;
                Address3 = CurrentOrder.Address3;

                Mobile = CurrentOrder.Mobile;
                Phone = CurrentOrder.Phone;
                Email = CurrentOrder.Email;

                // GSTIN is set before PAN on purpose: a valid GSTIN fills PAN from its middle
                // characters, and the next line then overwrites that with the order's stored PAN.
                GSTIN = CurrentOrder.GSTIN;
                PAN = CurrentOrder.PAN;

                // Status
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // The short delay places the selection after the earlier posted list
                    // assignment and its change notification. The comparison is case-sensitive, so
                    // "approved" would not match "Approved", and selectedStatus would stay null.
                    await Task.Delay(10);
                    if (!string.IsNullOrEmpty(CurrentOrder.Status))
                    {
                        if (OrderStatuses.Where(x => x.Equals(CurrentOrder.Status)).Any())
                        {
                            SelectedStatus = CurrentOrder.Status;
                        }
                    }
                });
            }

            // Tab index 1 is "ORDER DETAILS", which matches setting SelectedTab to 1 and making
            // the order-details panel visible.
            Tabs = new List<string> { "PATIENT DETAILS", "ORDER DETAILS" };
            SelectedTab = 1;
            OrderDetailTabVisible = true;
            // The item loader fetches one page from offset 0 with a size of 100 for this seller,
            // customer and order number, and reports no further pages.
            Products = new InfiniteScrollCollection<ZenvoVoOrderItem>
            {
                OnLoadMore = async () =>
                {
                    try
                    {
                        await Task.Delay(10);
                        if (CurrentOrder == null)
                        {
                            return null;
                        }
                        // Uses the signed-in user's workspace and credentials held on CRMApp.User;
                        // with no order, null is returned before any call is made.
                        return await OrderApi.RxOrderItems(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, CurrentOrder.SellerId, CurrentOrder.CustId, CurrentOrder.OrderNumber, "", 0, 100);
                    }
                    catch (Exception e)
                    {
                        // Errors are shown as an alert on the main thread and the loader then
                        // returns null instead of throwing.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            page.DisplayAlert("Products", string.Format("{0}", e.Message), "Ok");
                        });
                    }
                    return null;
                },
                OnCanLoadMore = () =>
                {
                    return false;
                }
            };
            // The image loader keeps only each image record's Url, so OrderImages holds plain URL
            // strings that ExecuteActionCommand later compares against the tapped item.
            OrderImages = new InfiniteScrollCollection<string>
            {
                OnLoadMore = async () =>
                {
                    try
                    {
                        if (CurrentOrder == null)
                        {
                            return null;
                        }
                        // Same single page of up to 100 records as the item loader; the URLs are
                        // copied into a new list in server order.
                        var lst1 = await OrderApi.RxOrderImages(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, CurrentOrder.SellerId, CurrentOrder.CustId, CurrentOrder.OrderNumber, "", 0, 100);
                        var lst = new List<string>();
                        foreach (var image in lst1)
                        {
                            lst.Add(image.Url);
                        }
                        return lst.ToList();
                    }
                    catch (Exception e)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            page.DisplayAlert("Prescriptions", string.Format("{0}", e.Message), "Ok");
                        });
                    }
                    return null;
                },
                OnCanLoadMore = () =>
                {
                    return false;
                }
            };

            // Runs on the main thread after the lists are built. The seller lookup and the seen
            // update each have their own try, so a failure in either still lets the lists load.
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (CurrentOrder != null)
                {
                    try
                    {
                        // A failed or empty seller lookup leaves Companion null, and the location,
                        // dial and direction commands then have nothing to act on.
                        var seller = await CompanionApi.CompanionByUsername(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, CurrentOrder.SellerId);
                        if (seller != null)
                        {
                            Companion = seller;
                        }
                    }
                    catch (Exception) { }
                    // Marks the order as seen on the server each time this view model is built for
                    // it; failures are ignored silently.
                    try
                    {
                        await OrderApi.UpdateRxOrderSeen(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, CurrentOrder.SellerId, CurrentOrder.CustId, CurrentOrder.OrderNumber, true);
                    }
                    catch (Exception) { }
                }

                // Items load before images. TotalAmount is raised only after both, because it is
                // computed from Products and nothing else announces a change to it.
                await Products.LoadMoreAsync();
                await OrderImages.LoadMoreAsync();
                OnPropertyChanged("TotalAmount");
            });
        }

        public InfiniteScrollCollection<ZenvoVoOrderItem> Products { get; private set; }
        public InfiniteScrollCollection<string> OrderImages { get; private set; }

        private ZenvoVoOrder currentOrder = null;
        public ZenvoVoOrder CurrentOrder
        {
            get
            {
                return currentOrder;
            }
            set
            {
                if (value != currentOrder)
                {
                    currentOrder = value;
                    OnPropertyChanged("CurrentOrder");
                }
            }
        }

        /// <summary>
        /// Starts as an empty list rather than null, so the status match in the constructor can run
        /// even if it executes before the four statuses are assigned.
        /// </summary>
        private List<string> orderStatuses = new List<string>();
        public List<string> OrderStatuses
        {
            get
            {
                return orderStatuses;
            }
            set
            {
                if (value != orderStatuses)
                {
                    orderStatuses = value;
                    OnPropertyChanged("OrderStatuses");
                }
            }
        }

        string selectedStatus = null;
        public string SelectedStatus
        {
            get
            {
                return selectedStatus;
            }
            set
            {
                // Equal values are ignored. A null value in the later branch is dropped without a
                // server call, so a picker that clears its selection does not reset the order.
                if (value != selectedStatus)
                {
                    // The first value is the order's own status, set when the page opens: it is only
                    // held. A later choice is sent to the server and held once the server takes it.
                    if (selectedStatus == null)
                    {
                        selectedStatus = value;
                        OnPropertyChanged("SelectedStatus");
                    }
                    else
                    {
                        if (CurrentOrder != null && value != null)
                        {
                            // The server call runs in a posted main-thread action, so the setter
                            // returns at once and the getter keeps returning the old status until
                            // the call finishes.
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                try
                                {
                                    var result = await OrderApi.UpdateRxOrderStatus(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, CurrentOrder.SellerId, CurrentOrder.CustId, CurrentOrder.OrderNumber, value);
                                    // if sucessful, then only assign
                                    selectedStatus = value;
                                    // The order object passed to the constructor is also updated,
                                    // so whoever holds that object sees the new status.
                                    CurrentOrder.Status = value;
                                    OnPropertyChanged("SelectedStatus");
                                }
                                catch (Exception e)
                                {
                                    // The field was never changed, so raising the notification
                                    // makes a bound picker read the old status back, undoing the
                                    // user's pick on screen.
                                    OnPropertyChanged("SelectedStatus");
                                    await page.DisplayAlert("Status", string.Format("Unable to change status\r\nException: {0}\r\n\r\nPlease try after sometimes!\r\nIf problem persist, Please call helpline!", e.Message), "Ok");
                                }
                            });
                        }
                    }
                }
            }
        }

        Companion companion = null;
        public Companion Companion
        {
            get
            {
                return companion;
            }
            set
            {
                if (value != companion)
                {
                    companion = value;
                    OnPropertyChanged("Companion");
                }
            }
        }

        string orderImage = null;
        public string OrderImage
        {
            get
            {
                return orderImage;
            }
            set
            {
                if (value != orderImage)
                {
                    orderImage = value;
                    OnPropertyChanged("OrderImage");
                }
            }
        }
        
        /// <summary>
        /// Sums Quantity times MRP and skips items where either value is null; for example, items
        /// (2, 50.0) and (3, null) give 100.0. An empty list gives 0.
        /// </summary>
        public double TotalAmount
        {
            get
            {
                double amount = 0;
                foreach (var item in Products)
                {
                    if (item.Quantity != null)
                    {
                        if (item.MRP != null)
                        {
                            amount += ((double)item.Quantity * (double)item.MRP);
                        }
                    }
                }
                return amount;
            }
        }
        
        /// <summary>
        /// Starts as null and is created by the first successful city lookup; after that it is
        /// cleared and refilled, so bound views keep the same collection instance.
        /// </summary>
        public static readonly BindableProperty CitySuggestionsProperty = BindableProperty.Create("CitySuggestions", typeof(ObservableCollection<object>), typeof(PrescriptionPreviewViewModel), defaultValue: null);
        public ObservableCollection<object> CitySuggestions
        {
            get { return (ObservableCollection<object>)GetValue(CitySuggestionsProperty); }
            set { SetValue(CitySuggestionsProperty, value); }
        }
        public static readonly BindableProperty CityNameProperty = BindableProperty.Create("CityName", typeof(string), typeof(PrescriptionPreviewViewModel), defaultValue: null, propertyChanged: CityNamePropertyChanged);
        /// <summary>
        /// Runs on every CityName change. Because it is async void, the try block is what keeps a
        /// failed lookup from escaping to the caller.
        /// </summary>
        static async void CityNamePropertyChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            if (true==supressEvent) {
                return;
            }
            var model = (PrescriptionPreviewViewModel)bindable;
            // Formatting newvalue turns null into an empty string, so clearing the field ends here
            // without a lookup and leaves the old suggestions in place.
            var text = string.Format("{0}", newvalue);
            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            try
            {
                // Asks for up to 50 cities whose names match the typed text, starting from offset
                // 0.
                var response = await MiscApi.Cities(0, text, 0, 50);
                // The list is cleared only after the response arrives, so old suggestions stay
                // visible while the request is in flight.
                if (model.CitySuggestions != null)
                {
                    model.CitySuggestions.Clear();
                }
                else
                {
                    model.CitySuggestions = new ObservableCollection<object>();
                }
                if (response != null)
                {
                    foreach (var c in response)
                    {
                        model.CitySuggestions.Add(c);
                    }
                }
            }
            catch (Exception e)
            {
                // The error text is captured but not shown, so a failed lookup leaves the
                // suggestions as they were.
                var msgError = e.Message;
            }
        }
        public string CityName
        {
            get { return (string)GetValue(CityNameProperty); }
            set { SetValue(CityNameProperty, value); }
        }

        Command tabCommand = null;
        public const string TabCommandPropertyName = "TabCommand";
        /// <summary>
        /// Created on first access and reused afterward, so every binding gets the same Command
        /// instance.
        /// </summary>
        public Command TabCommand
        {
            get
            {
                return tabCommand ?? (tabCommand = new Command(async (action) =>
                {
                    await ExecuteTabCommand(action);
                }));
            }
        }
        protected async Task ExecuteTabCommand(object o)
        {
            await Task.Delay(10);
            var text = o as string;
            // The parameter is compared case-insensitively, so the upper-case tab titles in Tabs
            // match these lower-case strings.
            if (text.Equals("patient details", StringComparison.InvariantCultureIgnoreCase))
            {
                PrimaryDetailTabVisible = true;
            }
            if (text.Equals("order details", StringComparison.InvariantCultureIgnoreCase))
            {
                OrderDetailTabVisible = true;
            }
        }

        string locationButtonText;
        public string LocationButtonText
        {
            get
            {
                return locationButtonText;
            }
            set
            {
                locationButtonText = value;
                OnPropertyChanged("LocationButtonText");
            }
        }
        

        List<string> tabs;
        public List<string> Tabs
        {
            get
            {
                return tabs;
            }
            set
            {
                tabs = value;
                OnPropertyChanged("tabs");
            }
        }

        bool primaryDetailTabVisible = false;
        /// <summary>
        /// This setter and the OrderDetailTabVisible setter write each other's backing field
        /// directly, so exactly one panel is visible and the setters do not call each other in a
        /// loop.
        /// </summary>
        public bool PrimaryDetailTabVisible
        {
            get
            {
                return primaryDetailTabVisible;
            }
            set
            {
                if (value != primaryDetailTabVisible)
                {
                    // Both change notifications are raised, so views bound to either flag update
                    // from a single assignment.
                    orderDetailTabVisible = !value;
                    OnPropertyChanged("OrderDetailTabVisible");
                    primaryDetailTabVisible = value;
                    OnPropertyChanged("PrimaryDetailTabVisible");
                }
            }
        }

        bool orderDetailTabVisible = false;
        /// <summary>
        /// Setting this to false makes the patient panel visible; setting it to its current value
        /// does nothing and raises no notification.
        /// </summary>
        public bool OrderDetailTabVisible
        {
            get
            {
                return orderDetailTabVisible;
            }
            set
            {
                if (value != orderDetailTabVisible)
                {
                    primaryDetailTabVisible = !value;
                    OnPropertyChanged("PrimaryDetailTabVisible");
                    orderDetailTabVisible = value;
                    OnPropertyChanged("OrderDetailTabVisible");
                }
            }
        }

        /// <summary>
        /// Holds the tab index only; it does not change either visibility flag.
        /// </summary>
        int selectedTab = 0;
        public int SelectedTab
        {
            get
            {
                return selectedTab;
            }
            set
            {
                selectedTab = value;
                OnPropertyChanged("SelectedTab");
            }
        }



        #region Properties

        string firstName;
        public string FirstName
        {
            get
            {
                return firstName;
            }
            set
            {
                if (value != firstName)
                {
                    firstName = value;
                    OnPropertyChanged("FirstName");
                    UpdateName();
                }
            }
        }

        string lastName;
        public string LastName
        {
            get
            {
                return lastName;
            }
            set
            {
                if (value != lastName)
                {
                    lastName = value;
                    OnPropertyChanged("LastName");
                    UpdateName();
                }
            }
        }

        /// <summary>
        /// Filled directly from the order in the constructor, or rebuilt by UpdateName when
        /// FirstName or LastName changes.
        /// </summary>
        string name;
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                if (value != name)
                {
                    name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        string doctorName;
        public string DoctorName
        {
            get
            {
                return doctorName;
            }
            set
            {
                if (value != doctorName)
                {
                    doctorName = value;
                    OnPropertyChanged("DoctorName");
                }
            }
        }

        string city;
        public string City
        {
            get
            {
                return city;
            }
            set
            {
                if (value != city)
                {
                    city = value;
                    OnPropertyChanged("City");
                }
            }
        }

        /// <summary>
        /// A plain property with no change notification, so bindings do not see later changes to
        /// it.
        /// </summary>
        public long? CityId { get; set; }

        string address1;
        public string Address1
        {
            get
            {
                return address1;
            }
            set
            {
                if (value != address1)
                {
                    address1 = value;
                    OnPropertyChanged("Address1");
                }
            }
        }

        string address2;
        public string Address2
        {
            get
            {
                return address2;
            }
            set
            {
                if (value != address2)
                {
                    address2 = value;
                    OnPropertyChanged("Address2");
                }
            }
        }

        string address3;
        public string Address3
        {
            get
            {
                return address3;
            }
            set
            {
                if (value != address3)
                {
                    address3 = value;
                    OnPropertyChanged("Address3");
                }
            }
        }

        string email;
        public string Email
        {
            get
            {
                return email;
            }
            set
            {
                if (value != email)
                {
                    email = value;
                    OnPropertyChanged("Email");
                }
            }
        }

        string mobile;
        public string Mobile
        {
            get
            {
                return mobile;
            }
            set
            {
                if (value != mobile)
                {
                    mobile = value;
                    OnPropertyChanged("Mobile");
                }
            }
        }

        string phone;
        public string Phone
        {
            get
            {
                return phone;
            }
            set
            {
                if (value != phone)
                {
                    phone = value;
                    OnPropertyChanged("Phone");
                }
            }
        }

        /// <summary>
        /// A non-empty value that passes IsGSTIN also sets PAN; an empty or invalid value is stored
        /// as given and leaves PAN unchanged.
        /// </summary>
        string gstin;
        public string GSTIN
        {
            get
            {
                return gstin;
            }
            set
            {
                if (value != gstin)
                {
                    if (!string.IsNullOrEmpty(value))
                    {
                        if (IsGSTIN(value))
                        {
                            // Takes the ten characters after the two leading digits, which is the
                            // part that matches the PAN pattern; for example, "27ABCDE1234F1Z5"
                            // gives "ABCDE1234F". The pan field is written directly, so the PAN
                            // setter's equality check is skipped.
                            pan = value.Substring(2, 10);
                            OnPropertyChanged("PAN");
                        }
                    }
                        gstin = value;
                    OnPropertyChanged("GSTIN");
                }
            }
        }

        string pan;
        public string PAN
        {
            get
            {
                return pan;
            }
            set
            {
                if (value != pan)
                {
                    pan = value;
                    OnPropertyChanged("PAN");
                }
            }
        }

        bool isOTPVisible = false;
        /// <summary>
        /// Also raises ButtonText, because that caption is computed from this flag and has no
        /// setter of its own.
        /// </summary>
        public bool IsOTPVisible
        {
            get
            {
                return isOTPVisible;
            }
            set
            {
                if (value != isOTPVisible)
                {
                    isOTPVisible = value;
                    OnPropertyChanged("IsOTPVisible");
                    OnPropertyChanged("ButtonText");
                }
            }
        }

        private string OriginalOTP = null;
        string otp;
        public string OTP
        {
            get
            {
                return otp;
            }
            set
            {
                if (value != otp)
                {
                    otp = value;
                    OnPropertyChanged("OTP");
                }
            }
        }

        /// <summary>
        /// Reads "SUBMIT ORDER" while the OTP field is shown and "REQUEST OTP" otherwise.
        /// </summary>
        public string ButtonText
        {
            get
            {
                if (IsOTPVisible)
                {
                    return "SUBMIT ORDER";
                }
                return "REQUEST OTP";
            }
        }

        Guid uniqueId = Guid.Empty;
        public Guid UniqueId
        {
            get
            {
                return uniqueId;
            }
            set
            {
                if (value != uniqueId)
                {
                    uniqueId = value;
                    OnPropertyChanged("UniqueId");
                }
            }
        }

        Command actionCommand = null;
        public const string ActionCommandPropertyName = "ActionCommand";
        public Command ActionCommand
        {
            get
            {
                return actionCommand ?? (actionCommand = new Command(async (action) =>
                {
                    await ExecuteActionCommand(action);
                }));
            }
        }
        /// <summary>
        /// The parameter is the tapped image URL. The gallery list puts it first and then adds the
        /// other URLs in their existing order; for example, images [a, b, c] with b tapped give [b,
        /// a, c].
        /// </summary>
        protected async Task ExecuteActionCommand(object o)
        {
            await Task.Delay(10);
            var p = o as string;
            if (p != null)
            {
                var images = new List<ImageViewModel>();
                images.Add(new ImageViewModel
                {
                    ImageName = p,
                    ImageUrl = p
                });
                // Every entry equal to the tapped URL is skipped, so a duplicate of it appears
                // only once, at the front.
                foreach (var u in OrderImages)
                {
                    if (!u.Equals(p))
                    {
                        images.Add(new ImageViewModel
                        {
                            ImageName = u,
                            ImageUrl = u
                        });
                    }
                }
                Device.BeginInvokeOnMainThread(() =>
                {
                    Page galleryPage;
                    // The image list is passed as the single element of Params, and the gallery
                    // page is pushed onto this page's navigation stack.
                    galleryPage = RootPage.PageForOption(new GalleryViewOptionItem() { Params = new object[] { images } });
                    galleryPage.Padding = new Thickness(0);
                    if (galleryPage != null)
                    {
                        this.page.Navigation.PushAsync(galleryPage);
                    }
                });
            }
        }

        private Command locationCommand = null;
        public const string LocationCommandPropertyName = "LocationCommand";
        public Command LocationCommand
        {
            get
            {
                return locationCommand ?? (locationCommand = new Command(async (action) =>
                {
                    await ExecuteLocationCommand(action);
                }));
            }
        }
        protected async Task ExecuteLocationCommand(object o)
        {
            await Task.Delay(10);
            var p = o as Companion;
            if (p != null)
            {
                // A missing or zero latitude or longitude ends the command, so a seller without
                // coordinates opens no map.
                if (null==p.Latitude || 0==p.Latitude || null==p.Longitude || 0==p.Longitude)
                {
                    return;
                }
                // The invariant culture keeps the decimal point as "." on any device locale, so
                // 12.97 is never written as "12,97". The seller name in parentheses becomes the
                // label of the pin.
                Device.OpenUri(new Uri(string.Format(System.Globalization.CultureInfo.InvariantCulture, "http://maps.google.com/maps?q=loc:{0},{1} ({2})", p.Latitude.Value, p.Longitude.Value, p.Name)));
            }
        }

        private Command dialCommand = null;
        public const string DialCommandPropertyName = "DialCommand";
        public Command DialCommand
        {
            get
            {
                return dialCommand ?? (dialCommand = new Command(async (action) =>
                {
                    await ExecuteDialCommand(action);
                }));
            }
        }
        protected async Task ExecuteDialCommand(object o)
        {
            await Task.Delay(10);
            var p = o as Companion;
            if (p != null)
            {
                // Proceeds when either number is present; both numbers and the name are passed on,
                // even if one of them is null.
                if (p.Cell != null || p.Phone != null)
                {
                    await Utils.DialCall(page, p.Name, p.Phone, p.Cell);
                }
            }
        }

        private Command directionCommand = null;
        public const string DirectionCommandPropertyName = "DirectionCommand";
        public Command DirectionCommand
        {
            get
            {
                return directionCommand ?? (directionCommand = new Command(async (action) =>
                {
                    await ExecuteDirectionCommand(action);
                }));
            }
        }
        protected async Task ExecuteDirectionCommand(object o)
        {
            await Task.Delay(10);
            var p = o as Companion;
            if (p != null)
            {
                if (null == p.Latitude || 0 == p.Latitude || null == p.Longitude || 0 == p.Longitude)
                {
                    return;
                }
                // The daddr parameter sets the coordinates as a driving destination, unlike
                // LocationCommand, which only places a labelled pin.
                Device.OpenUri(new Uri(string.Format(System.Globalization.CultureInfo.InvariantCulture, "http://maps.google.com/maps?daddr={0},{1}", p.Latitude.Value, p.Longitude.Value)));
            }
        }



        #endregion















        #region Methods and validation

        /// <summary>
        /// The email pattern accepts a quoted or dot-separated local part and a domain that is
        /// either a bracketed dotted-number literal or labels ending in a 2 to 6 letter suffix.
        /// </summary>
        readonly Regex _emailPattern = new Regex(@"^(?(\"")(\"".+?\""@)|(([0-9a-zA-Z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-zA-Z])@))(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-zA-Z][-\w]*[0-9a-zA-Z]\.)+[a-zA-Z]{2,6}))$", RegexOptions.Compiled);
        /// <summary>
        /// Accepts only digits, 10 to 13 of them, so a leading "+" or any spaces fail.
        /// </summary>
        readonly Regex _mobilePattern = new Regex(@"^[0-9]{10,13}$", RegexOptions.Compiled);
        /// <summary>
        /// Accepts exactly 11 digits.
        /// </summary>
        readonly Regex _phonePattern = new Regex(@"^[0-9]{11,11}$", RegexOptions.Compiled);
        /// <summary>
        /// Requires 15 characters: 2 digits, 5 upper-case letters, 4 digits, 1 letter, a digit from
        /// 1 to 9, then Z or D, then one letter or digit. Lower-case input fails.
        /// </summary>
        readonly Regex _gstinPattern = new Regex(@"^[0-9]{2}[A-Z]{5}[0-9]{4}[A-Z]{1}[1-9]{1}[ZD][0-9A-Z]{1}$", RegexOptions.Compiled);
        /// <summary>
        /// Requires 10 characters: 5 upper-case letters, 4 digits, then 1 upper-case letter.
        /// </summary>
        readonly Regex _panPattern = new Regex(@"^[A-Z]{5}[0-9]{4}[A-Z]{1}$", RegexOptions.Compiled);

        /// <summary>
        /// Regex.IsMatch throws on a null argument, so callers here check for empty values before
        /// calling.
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

        string Validate()
        {
            var sb = new StringBuilder();
            if (string.IsNullOrEmpty(Address1))
            {
                if (sb.Length > 0)
                {
                    sb.Append("\r\n");
                }
                sb.Append("Address line 1 is required");
            }
            // Mobile is required and must also match the pattern, while Phone, Email, GSTIN and
            // PAN below are checked only when they are non-empty.
            if (string.IsNullOrEmpty(Mobile))
            {
                if (sb.Length > 0)
                {
                    sb.Append("\r\n");
                }
                sb.Append("Mobile is required");
            }
            else if (!IsMobile(Mobile))
            {
                if (sb.Length > 0)
                {
                    sb.Append("\r\n");
                }
                sb.Append("Enter correct Mobile number");
            }
            if (!string.IsNullOrEmpty(Phone))
            {
                if (!IsPhone(Phone))
                {
                    if (sb.Length > 0)
                    {
                        sb.Append("\r\n");
                    }
                    sb.Append("Enter correct Phone number");
                }
            }
            if (!string.IsNullOrEmpty(Email))
            {
                if (!IsEmail(Email))
                {
                    if (sb.Length > 0)
                    {
                        sb.Append("\r\n");
                    }
                    sb.Append("Enter correct Email address");
                }
            }
            if (!string.IsNullOrEmpty(GSTIN))
            {
                if (!IsGSTIN(GSTIN))
                {
                    if (sb.Length > 0)
                    {
                        sb.Append("\r\n");
                    }
                    sb.Append("Invalid GSTIN");
                }
            }
            if (!string.IsNullOrEmpty(PAN))
            {
                if (!IsPAN(PAN))
                {
                    if (sb.Length > 0)
                    {
                        sb.Append("\r\n");
                    }
                    sb.Append("Invalid PAN");
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Joins the trimmed first and last names with one space, so " Asha " and "Rao " give "Asha
        /// Rao". The result goes through the Name setter, which raises its change notification.
        /// </summary>
        bool UpdateName()
        {
            var sb = new StringBuilder();
            if (sb.Length > 0)
            {
                sb.Append(" ");
            }
            if (!string.IsNullOrEmpty(firstName))
            {
                sb.Append(firstName.Trim());
            }
            if (sb.Length > 0)
            {
                sb.Append(" ");
            }
            if (!string.IsNullOrEmpty(lastName))
            {
                sb.Append(lastName.Trim());
            }
            Name = sb.ToString();
            return true;
        }

        /// <summary>
        /// The pop is posted to the main thread and is not awaited, so the method returns true
        /// before the page has actually left the stack.
        /// </summary>
        async Task<bool> MoveBack()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                page.Navigation.PopAsync();
            });
            return await Task.FromResult(true);
        }
        #endregion

    }
}
