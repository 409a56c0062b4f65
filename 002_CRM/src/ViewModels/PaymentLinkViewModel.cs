/*
 * Drives a screen where the user searches their companions, picks one, reviews that companion's
 * outstanding bills with day-based discounts applied, and sends a payment link for the bills they
 * select. Companion pages come from the local database first, then from an in-memory unfiltered
 * list or the companion API. Typing restarts a 600 ms timer whose callback sets cleanSearch and
 * replaces the list from offset zero. Setting SelectedCompanion clears the bills, reloads discount
 * profiles and then pages in that companion's outstandings; SelectedCommand recomputes totals from
 * the ticked bills, and ActionCommand "SendLink" posts them and emails the returned URL. A
 * background task started by the constructor reads cached settings and a decrypted payment
 * configuration to decide which payment management options are shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using Xamarin.Forms;

using CRM.Repositories;
using CRM.Helpers;
using CRM.Shared.InfiniteScrolling;
using CRM.Helpers.Models;
using Outstanding = CRM.Helpers.Models.Outstanding;
using CRM.Extensions;
using CRM.Services;
using CRM.Services.Api;
using CRM.Pages;
using CRM.CrossDevice;

namespace CRM.ViewModels
{
    /// <summary>
    /// Bound to the page passed to the constructor; the view model uses that page for alerts,
    /// navigation and dialing, and answers back presses through OnBackButtonPressed.
    /// </summary>
    public class PaymentLinkViewModel : BindableObject, IBackButtonSense
    {
        /// <summary>
        /// Target for DisplayAlert, Navigation.PushAsync/PopAsync and Utils.DialCall; ActionCommand
        /// shadows it with a local of the same name, so that code uses this.page explicitly.
        /// </summary>
        Page page;


        /// <summary>
        /// When the local database finds nothing and this list is non-empty, Companions.OnLoadMore
        /// filters and pages this list by name instead of calling the API; RefreshCommand empties
        /// it so the next empty local result goes to the API.
        /// </summary>
        public InfiniteScrollCollection<CRM.Helpers.Models.Companion> CompanionsUnfiltered { get; private set; }


        /// <summary>
        /// Paged companion list; its OnLoadMore callback returns one page per call and sets
        /// ShouldLoadMore to stop further calls once a short page arrives.
        /// </summary>
        public InfiniteScrollCollection<CRM.Helpers.Models.Companion> Companions { get; private set; }

        /// <summary>
        /// Bills of SelectedCompanion, paged by offset; the Selected flag on each item feeds the
        /// totals in ExecuteSelectedCommand and the list sent by SendLink.
        /// </summary>
        public InfiniteScrollCollection<CRM.Helpers.Models.Outstanding> Outstandings { get; private set; }


        /// <summary>
        /// Restarted by each SearchCompanion change; when it fires it stops itself and reloads
        /// Companions from the top.
        /// </summary>
        Helpers.Timer loadCompanionsTimer;

        /// <summary>
        /// Guards writes to cleanSearch, which the timer callback sets and the load callback
        /// clears.
        /// </summary>
        object lockCompanion;
        object lockProduct;
        bool supressEvent;
        /// <summary>
        /// True means the next companion load starts at offset zero instead of after the items
        /// already shown; it starts true so the first load begins at zero, and each load sets it
        /// back to false so scrolling appends.
        /// </summary>
        bool cleanSearch = true;

        /// <summary>
        /// Sum of PendingAmount over the selected bills, rebuilt from zero by
        /// ExecuteSelectedCommand; SendLink refuses to run when TotalToPay minus DiscountAmount is
        /// zero.
        /// </summary>
        double totalToPay;
        public double TotalToPay
        {
            get { return totalToPay; }

            set
            {
                // Comparing before assigning means setting the same value again raises no change
                // notice; every property setter in this class follows this pattern.
                if (value != totalToPay)
                {
                    totalToPay = value;

                    OnPropertyChanged("TotalToPay");
                }
            }
        }

        /// <summary>
        /// Sum of the rounded per-bill discount amounts of the selected bills; it is subtracted
        /// from TotalToPay for the guard and the amount in the email.
        /// </summary>
        double discountAmount;
        public double DiscountAmount
        {
            get { return discountAmount; }

            set
            {
                if (value != discountAmount)
                {
                    discountAmount = value;

                    OnPropertyChanged("DiscountAmount");
                }
            }
        }

        double amount;
        public double Amount
        {
            get { return amount; }

            set
            {
                if (value != amount)
                {
                    amount = value;

                    OnPropertyChanged("Amount");
                }
            }
        }

        string password;
        public string Password
        {
            get { return password; }
            set
            {
                if (value != password)
                {
                    password = value;

                    OnPropertyChanged("Password");
                }
            }
        }

        string otp;
        public string OTP
        {
            get { return otp; }
            set
            {
                if (value != otp)
                {
                    otp = value;

                    OnPropertyChanged("OTP");
                }
            }
        }

        Guid? tranUniqueId;
        public Guid? TranUniqueId
        {
            get { return tranUniqueId; }
            set
            {
                if (value != tranUniqueId)
                {
                    tranUniqueId = value;

                    OnPropertyChanged("TranUniqueId");
                }

            }
        }

        /// <summary>
        /// Starts true in the constructor.
        /// </summary>
        bool otpPending;
        public bool OtpPending
        {
            get { return otpPending; }
            set
            {
                if (value != otpPending)
                {
                    otpPending = value;

                    OnPropertyChanged("OtpPending");
                }
            }
        }


        /// <summary>
        /// CompanionsVisible, OutstandingVisible and PayoutVisible select which panel shows;
        /// ItemTapCommand moves from the companion list to the bills and OnBackButtonPressed moves
        /// back, and both set PayoutVisible to false.
        /// </summary>
        bool companionsVisible;
        public bool CompanionsVisible
        {
            get { return companionsVisible; }
            set
            {
                if (value != companionsVisible)
                {
                    companionsVisible = value;

                    OnPropertyChanged("CompanionsVisible");
                }
            }
        }

        bool outstandingVisible;
        public bool OutstandingVisible
        {
            get { return outstandingVisible; }
            set
            {
                if (value != outstandingVisible)
                {
                    outstandingVisible = value;

                    OnPropertyChanged("OutstandingVisible");
                }
            }
        }

        bool payoutVisible;
        public bool PayoutVisible
        {
            get { return payoutVisible; }
            set
            {
                if (value != payoutVisible)
                {
                    payoutVisible = value;

                    OnPropertyChanged("PayoutVisible");
                }
            }
        }

        /// <summary>
        /// Set true by the configuration check when NACH is configured, either from the cached
        /// setting or from the fetched configuration.
        /// </summary>
        bool canManageBankAccount;
        public bool CanManageBankAccount
        {
            get { return canManageBankAccount; }
            set
            {
                if (value != canManageBankAccount)
                {
                    canManageBankAccount = value;

                    OnPropertyChanged("CanManageBankAccount");
                }
            }
        }

        /// <summary>
        /// Set true by the configuration check when the cached settings read at its start show
        /// neither NACH nor payment gateway configured.
        /// </summary>
        bool canManagePaymentGateway;
        public bool CanManagePaymentGateway
        {
            get { return canManagePaymentGateway; }
            set
            {
                if (value != canManagePaymentGateway)
                {
                    canManagePaymentGateway = value;

                    OnPropertyChanged("CanManagePaymentGateway");
                }
            }
        }

        bool companionDetailVisible;
        public bool CompanionDetailVisible
        {
            get => companionDetailVisible;
            set
            {
                if (value != companionDetailVisible)
                {
                    companionDetailVisible = value;

                    OnPropertyChanged(nameof(CompanionDetailVisible));
                    // CompanionDetailImage is computed from this flag, so its change notice is
                    // raised here too to keep the arrow image in step.
                    OnPropertyChanged(nameof(CompanionDetailImage));
                }
            }
        }

        public string CompanionDetailImage
        {
            get
            {
                // Up arrow while the detail is expanded, down arrow while collapsed.
                return CompanionDetailVisible ? "Up.png": "Down.png";
            }
        }

        Command toggleDetailCommand;
        public const string ToggleDetailCommandPropertyName = "ToggleDetailCommand";
        public Command ToggleDetailCommand
        {
            get
            {
                // Created on first access and cached, so every binding reads the same Command
                // instance; the other commands here are built the same way.
                return toggleDetailCommand ?? (toggleDetailCommand = new Command(async (object o) => await ExecuteToggleDetailCommand(o)));
            }
        }

        protected async Task ExecuteToggleDetailCommand(object o)
        {
            // The short await makes the toggle run as a continuation after the command has already
            // returned to its caller.
            await Task.Delay(10);

            CompanionDetailVisible = !CompanionDetailVisible;
        }

        string searchCompanion;
        public string SearchCompanion
        {
            get { return searchCompanion; }
            set
            {
                if (value != searchCompanion)
                {
                    searchCompanion = value;

                    OnPropertyChanged("SearchCompanion");

                    // Stop then Start on every change resets the timer built in the constructor
                    // with a 600 ms interval; its callback stops it and reloads the companions
                    // from offset zero.
                    loadCompanionsTimer.Stop();
                    loadCompanionsTimer.Start();
                }
            }
        }

        CRM.Helpers.Models.Companion selectedCompanion;
        public CRM.Helpers.Models.Companion SelectedCompanion
        {
            get { return selectedCompanion; }

            set
            {
                if (value != selectedCompanion)
                {
                    selectedCompanion = value;

                    OnPropertyChanged("SelectedCompanion");

                    // Cleared on every change, including a change to null, so bills of the
                    // previous companion never remain; for null the setter returns before any
                    // fetch.
                    Outstandings.Clear();

                    if (selectedCompanion is null)
                    {
                        return;
                    }

                    // The fetches are queued on the main thread, so the setter returns before
                    // profiles or bills arrive.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // Profiles are awaited before the bills load so Outstandings.OnLoadMore
                        // can stamp each bill's discount; an exception from the profile fetch is
                        // swallowed and the bills still load, just without discounts.
                        try
                        {
                            // Reset first so that if the fetch fails or returns nothing, no
                            // profile of the previous companion is applied to the new bills.
                            DiscountProfileItems = null;

                            // Requests up to 500 profiles, from offset 0, for the selected
                            // companion's UserId.
                            var items = await PaymentApi.DiscountProfiles(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, SelectedCompanion.UserId, 0, 500);

                            if(items != null && items.Count > 0)
                            {
                                // Sorted ascending by Days so the FirstOrDefault(x.Days >= age)
                                // lookups pick the smallest bracket covering a bill's age; with
                                // brackets at 10, 30 and 60 days, a bill 25 days old gets the
                                // 30-day discount.
                                DiscountProfileItems = items.OrderBy(x => x.Days).ToList();
                            }
                        }
                        catch (Exception ex)
                        {
                        }

                        //--- Outstandings
                        await Outstandings.LoadMoreAsync();
                    });
                }
            }
        }

        /// <summary>
        /// Ordered discount brackets for SelectedCompanion, or null when none were found or the
        /// fetch failed.
        /// </summary>
        List<DiscountProfileItems> discountProfileItems;
        public List<DiscountProfileItems> DiscountProfileItems
        {
            get { return discountProfileItems; }

            set
            {
                if (value != discountProfileItems)
                {
                    discountProfileItems = value;

                    OnPropertyChanged(nameof(DiscountProfileItems));
                }
            }
        }

        /// <summary>
        /// Sets the initial panel and flag state, builds both paged collections and the search
        /// timer, then queues the first companion load and starts the payment configuration check
        /// without awaiting either.
        /// </summary>
        public PaymentLinkViewModel(Page page)
        {
            this.page = page;

            CompanionsVisible = true;
            OutstandingVisible = false;
            PayoutVisible = false;

            // The companion detail starts expanded.
            CompanionDetailVisible = true;
            OtpPending = true;

            lockCompanion = new object();
            lockProduct = new object();


            CompanionsUnfiltered = new InfiniteScrollCollection<CRM.Helpers.Models.Companion>();

            // The three callbacks define paging: OnLoadMore returns the next page or null,
            // OnCanLoadMore reports ShouldLoadMore, and OnAfterLoadMore only yields briefly.
            Companions = new InfiniteScrollCollection<CRM.Helpers.Models.Companion>()
            {
                OnLoadMore = async () =>
                {
                    try
                    {
                        await Task.Delay(10);

                        // Offset for this page: zero right after a new search, otherwise the
                        // number already shown, so with 20 companions on screen the next page
                        // starts at the 21st match.
                        int skipCount = 0;

                        if (!this.cleanSearch)
                        {
                            skipCount = Companions.Count;
                        }

                        var query = this.SearchCompanion ?? string.Empty;
                        // Trimmed and lowercased so matching ignores case; the fields it is
                        // compared against are lowercased as well.
                        query = query.Trim().ToLower();

                        var allSearch = false;
                        // A leading '*' or '%' switches name matching from prefix to substring;
                        // TrimStart removes every leading '*', '%' and space, so "% *ram" becomes
                        // "ram" and matches a name such as "Shriram".
                        if (query.StartsWith('*') || query.StartsWith('%'))
                        {
                            query = query.TrimStart(new char[] { '*', '%', ' ' });

                            allSearch = true;
                        }

                        IEnumerable<CRM.Repositories.Companion> companions;

                        if(!allSearch)
                        {
                            // Prefix search; the local store returns every match and paging
                            // happens in memory below.
                            companions = await CRMApp.db.Companions.GetAsync(x => x.Name.ToLower().StartsWith(query) || x.UserId.ToLower().StartsWith(query) || x.CompanionCode.ToLower().StartsWith(query));
                        }
                        else
                        {
                            // In the substring mode only Name uses Contains; UserId and
                            // CompanionCode are still matched by prefix.
                            companions = await CRMApp.db.Companions.GetAsync(x => x.Name.ToLower().Contains(query) || x.UserId.ToLower().StartsWith(query) || x.CompanionCode.ToLower().StartsWith(query));
                        }

                        List<CRM.Helpers.Models.Companion> source;

                        if (companions != null && companions.Any())
                        {
                            // Takes one page of local matches after skipCount and converts each
                            // row to the display model.
                            source = companions.Skip(skipCount)
                                               .Take(Companions.PageSize)
                                               .Select(x => x.ToCompanionModel())
                                               .ToList();
                        }
                        else
                        {
                            // Local store had no match: with no in-memory list the API is asked
                            // for the page, passing skipCount and PageSize so the server pages,
                            // and the '*' prefix is restored for substring searches.
                            if (CompanionsUnfiltered is null || CompanionsUnfiltered.Count == 0)
                            {
                                if(!allSearch)
                                {
                                    source = await CompanionApi.MyCompanions(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, "", "", query, skipCount, Companions.PageSize);
                                }
                                else
                                {
                                    source = await CompanionApi.MyCompanions(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, "", "", "*" + query, skipCount, Companions.PageSize);
                                }
                            }
                            else if (CompanionsUnfiltered != null && CompanionsUnfiltered.Count > 0)
                            {
                                // With an in-memory list, only Name is filtered, by substring or
                                // prefix depending on the mode, then one page is taken.
                                if (allSearch)
                                {
                                    source = CompanionsUnfiltered.Where(x => x.Name.ToLower().Contains(query))
                                                                 .Skip(skipCount)
                                                                 .Take(Companions.PageSize)
                                                                 .ToList();
                                }
                                else
                                {
                                    source = CompanionsUnfiltered.Where(x => x.Name.ToLower().StartsWith(query))
                                                                 .Skip(skipCount)
                                                                 .Take(Companions.PageSize)
                                                                 .ToList();
                                }
                            }
                            else
                            {
                                source = null;
                            }                            
                        }

                        // Later loads triggered by scrolling now append after the items already
                        // shown, until the timer sets the flag again.
                        lock (this.lockCompanion)
                        {
                            this.cleanSearch = false;
                        }

                        // Copies each loaded bill's PendingAmount to Receivable on the companion
                        // whose Code equals the bill's BuyerId; when several bills share a buyer,
                        // the value left is that of the last matching bill in Outstandings.
                        if (Outstandings != null && Outstandings.Count > 0 && source != null && source.Count > 0)
                        {
                            foreach (var item in Outstandings)
                            {
                                var company = source.Where(x => x.Code == item.BuyerId).FirstOrDefault();
                                if (company != null)
                                {
                                    company.Receivable = item.PendingAmount;
                                }
                            }
                        }

                        // A short page means the end was reached: with a page size of 20, a page
                        // of 12 turns further loading off; a null page does too.
                        Companions.ShouldLoadMore = true;

                        if (source is null || source.Count < Companions.PageSize)
                        {
                            Companions.ShouldLoadMore = false;
                        }

                        return source;
                    }
                    catch (Exception ex)
                    {
                        // Errors are shown in an alert queued on the main thread, and the callback
                        // then returns null as the page.
                        Device.BeginInvokeOnMainThread(() => {

                            page.DisplayAlert("Companions", String.Format("{0}", ex.Message), "Ok");
                        });
                    }
                    return null;
                },
                OnCanLoadMore = () =>
                {
                    // Scroll loading continues only while the last page came back full.
                    return Companions.ShouldLoadMore;
                },
                OnAfterLoadMore = async () =>
                {
                    await Task.Delay(10);
                }
            };


            // Bills for SelectedCompanion; SelectedCompanion's setter clears this list and then
            // calls LoadMoreAsync.
            Outstandings = new InfiniteScrollCollection<CRM.Helpers.Models.Outstanding>()
            {
                OnLoadMore = async () =>
                {
                    try
                    {
                        // No companion selected means no bills, so a null page is returned.
                        if (SelectedCompanion is null)
                        {
                            return null;
                        }

                        // The user's workspace is passed both as the login workspace and as the
                        // ERP workspace, and the buyer key is the companion's Code, the same key
                        // the companion load matches against BuyerId.
                        var erpWorkspace = CRMApp.User.Workspace;
                        var buyerId = SelectedCompanion.Code;

                        // The offset is the number of bills already loaded, so the clear in
                        // SelectedCompanion makes the next call start at zero.
                        var source = await PaymentApi.Outstanding(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, erpWorkspace, buyerId, "", Outstandings.Count, Outstandings.PageSize);

                        // Same short-page rule as the companion list decides whether scrolling
                        // asks for more.
                        Outstandings.ShouldLoadMore = true;

                        if (source is null || source.Count < Outstandings.PageSize)
                        {
                            Outstandings.ShouldLoadMore = false;
                        }

                        if(source != null && source.Count > 0 && DiscountProfileItems != null && DiscountProfileItems.Count >0)
                        {
                            foreach(var item in source)
                            {
                                // Age in days between today and the bill date; a bill with no date
                                // gets the default DateTime, so its age is very large and it only
                                // matches a bracket with at least that many days.
                                var days = (DateTime.Today - item.DocumentDate.GetValueOrDefault().Date).TotalDays;

                                // First bracket whose Days covers the age; with brackets at 30 and
                                // 60 days, a bill 40 days old takes the 60-day bracket's Discount.
                                var days_ = DiscountProfileItems.Where(x => x.Days >= days).FirstOrDefault();
                                if(days_ != null)
                                {
                                    // Stores the bracket's percentage on the bill; the money
                                    // amount is worked out later in ExecuteSelectedCommand.
                                    item.Discount = days_.Discount.GetValueOrDefault();
                                }
                            }
                        }

                        return source;
                    }
                    catch (Exception ex)
                    {
                        Device.BeginInvokeOnMainThread(() => {

                            page.DisplayAlert("Outstanding", String.Format("{0}", ex.Message), "Ok");
                        });
                    }
                    return null;
                },
                OnCanLoadMore = () =>
                {
                    return Outstandings.ShouldLoadMore;
                },
                OnAfterLoadMore = () =>
                {
                    var count = Outstandings.Count();
                }
            };

            // The callback stops the timer so it fires once per restart, then on the main thread
            // sets cleanSearch under the lock and replaces the companion list, which makes
            // OnLoadMore start again at offset zero.
            loadCompanionsTimer = new Helpers.Timer(TimeSpan.FromMilliseconds(600), () =>
            {
                loadCompanionsTimer.Stop();
                Device.BeginInvokeOnMainThread(async () =>
                {
                    lock (this.lockCompanion)
                    {
                        this.cleanSearch = true;
                    }

                    await this.Companions.ReplaceAsync();
                });
            });

            // Queues the first companion page; the constructor does not wait for it.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Companions.LoadMoreAsync();
            });

            ////--- Check if Payment Config is done
            Task.Run(async () =>
            {
                // Runs on the thread pool; UI properties are changed only through
                // BeginInvokeOnMainThread, and any exception ends the check silently, leaving the
                // flags as they were.
                try
                {
                    // A cached NACH flag enables bank account management and ends the check
                    // without any network call.
                    var isNACHConfigured = CrossSettings.Current.GetValueOrDefault("IsNACHConfigured", false);
                    
                    if (isNACHConfigured)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            CanManageBankAccount = true;
                        });

                        return;
                    }

                    // Read before the fetch and used in the final check, so a value cached by the
                    // fetch below only matters the next time this view model is built.
                    var isPGConfigured = CrossSettings.Current.GetValueOrDefault("IsPGConfigured", false);

                    ////--- Check config if is configured
                    if (!CrossConnectivity.Current.IsConnected)
                    {
                        // Offline, the check ends here, so CanManagePaymentGateway stays false.
                        return;
                    }

                    // Requests the "ReceiptSetup" configuration, up to 500 entries from offset 0;
                    // its Data field is a Base64 encrypted payload.
                    var result = await PaymentApi.PaymentConfig(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, "", "ReceiptSetup", false, 0, 500);

                    if (result != null)
                    {
                        // The AES key is the UTF-8 bytes of the last 32 characters of the password
                        // hash string and the IV the bytes of its last 16 characters, so the IV is
                        // the tail of the key; any change to the password or to how the hash is
                        // formed leaves the payload undecryptable.
                        var sha256Hash = Utils.getHashSha256(CRMApp.User.Password);

                        var aesKey = Encoding.UTF8.GetBytes(sha256Hash.Substring(sha256Hash.Length - 32));
                        var aesIv = Encoding.UTF8.GetBytes(sha256Hash.Substring(sha256Hash.Length - 16));

                        var aes = new Aes(aesKey, aesIv);

                        var decrypted = aes.DecryptFromBase64String(result.Data);

                        // The decrypted text is a JSON list of payment configuration entries.
                        var paymentConfigs = Newtonsoft.Json.JsonConvert.DeserializeObject<List<PaymentConfig>>(decrypted);

                        // A "NACH" entry, matched without regard to case, is cached in settings so
                        // later checks stop at the first branch, and bank account management is
                        // enabled.
                        if (paymentConfigs != null && paymentConfigs.Where(x => x.PaymentOption.Equals("NACH", StringComparison.OrdinalIgnoreCase)).Any())
                        {
                            CrossSettings.Current.AddOrUpdateValue("IsNACHConfigured", true);
                            
                            Device.BeginInvokeOnMainThread(() => {

                                CanManageBankAccount = true;

                                CanManagePaymentGateway = false;
                            });
                        }

                        // A "PaymentGateway" entry is cached in settings the same way.
                        if (paymentConfigs != null && paymentConfigs.Where(x => x.PaymentOption.Equals("PaymentGateway", StringComparison.OrdinalIgnoreCase)).Any())
                        {
                            CrossSettings.Current.AddOrUpdateValue("IsPGConfigured", true);

                            Device.BeginInvokeOnMainThread(() => {

                                CanManagePaymentGateway = false;
                            });
                        }
                    }

                    // isNACHConfigured is always false here because the true case returned
                    // earlier, so this step depends only on the cached payment gateway flag.
                    if (!isNACHConfigured && !isPGConfigured)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            CanManagePaymentGateway = true;
                        });

                        return;
                    }
                }
                catch (Exception ex)
                {
                }
            });
        }


        Command focusSenseCommand;
        public const string FocusSenseCommandPropertyName = "FocusSenseCommand";
        public Command FocusSenseCommand
        {
            get
            {
                return focusSenseCommand ?? (focusSenseCommand = new Command(async (o) => await ExecuteFocusSenseCommand(o)));
            }
        }

        protected async Task ExecuteFocusSenseCommand(object o)
        {
            await Task.Delay(10);

            if (o is string && o is string)
            {
                if (!supressEvent)
                {

                }
            }
        }

        Command itemTapCommand;
        public const string ItemTapCommandPropertyName = "ItemTapCommand";
        public Command ItemTapCommand
        {
            get
            {
                return itemTapCommand ?? (itemTapCommand = new Command(async (o) => await ExecuteItemTapCommand(o)));
            }
        }

        /// <summary>
        /// Setting SelectedCompanion starts the discount and bill loads through its setter; the
        /// panels then switch from the companion list to the bills. Taps on anything other than a
        /// companion do nothing.
        /// </summary>
        protected async Task ExecuteItemTapCommand(object o)
        {
            await Task.Delay(10);

            if (o is Helpers.Models.Companion)
            {
                var companion = o as CRM.Helpers.Models.Companion;

                if (companion != null)
                {
                    this.SelectedCompanion = companion;

                    this.CompanionsVisible = false;
                    this.OutstandingVisible = true;
                    this.PayoutVisible = false;
                }
            }
        }

        Command updateOrderCommand;
        public const string UpdateOrderCommandPropertyName = "UpdateOrderCommand";
        public Command UpdateOrderCommand
        {
            get
            {
                return updateOrderCommand ?? (updateOrderCommand = new Command(async (o) => await ExecuteUpdateOrderCommand(o)));
            }
        }

        protected async Task ExecuteUpdateOrderCommand(object o)
        {
            await Task.Delay(10);
        }

        Command deleteOrderItemCommand;
        public const string DeleteOrderItemCommandPropertyName = "DeleteOrderItemCommand";
        public Command DeleteOrderItemCommand
        {
            get
            {
                return deleteOrderItemCommand ?? (deleteOrderItemCommand = new Command(async (o) => await ExecuteDeleteOrderItemCommand(o)));
            }
        }

        protected async Task ExecuteDeleteOrderItemCommand(object o)
        {
            await Task.Delay(10);

            Device.BeginInvokeOnMainThread(() => {


            });
        }

        Command editOrderItemCommand;
        public const string EditOrderItemCommandPropertyName = "EditOrderItemCommand";
        public Command EditOrderItemCommand
        {
            get
            {
                return editOrderItemCommand ?? (editOrderItemCommand = new Command(async (o) => await ExecuteEditOrderItemCommand(o)));
            }
        }

        protected async Task ExecuteEditOrderItemCommand(object o)
        {
            await Task.Delay(10);
        }

        Command dialCommand;
        public const string DialCommandPropertyName = "DialCommand";
        public Command DialCommand
        {
            get
            {
                return dialCommand ?? (dialCommand = new Command(async (object o) => await ExecuteDialCommand(o)));
            }
        }

        /// <summary>
        /// Hands the companion's name, cell and phone numbers to Utils.DialCall with the page; any
        /// other parameter is ignored.
        /// </summary>
        protected async Task ExecuteDialCommand(object o)
        {
            var companion = o as CRM.Helpers.Models.Companion;
            if(companion != null)
            {
                await Utils.DialCall(page, companion.Name ,companion.Cell, companion.Phone);
            }
        }

        Command refreshCommand;
        public const string RefreshCommandPropertyName = "RefreshCommand";
        public Command RefreshCommand
        {
            get
            {
                return refreshCommand ?? (refreshCommand = new Command(async () => await ExecuteRefreshCommand()));
            }
        }

        /// <summary>
        /// Clears the in-memory list first so an empty local result goes to the API, then clears
        /// and reloads the companions on the main thread; cleanSearch is not reset, but the offset
        /// still comes out as zero because the list was just cleared.
        /// </summary>
        protected async Task ExecuteRefreshCommand()
        {
            await Task.Delay(10);

            this.CompanionsUnfiltered.Clear();
            Device.BeginInvokeOnMainThread(async () =>
            {
                this.Companions.Clear();
                await this.Companions.LoadMoreAsync();
            });
        }

        Command actionCommand;
        public const string ActionCommandPropertyName = "ActionCommand";
        public Command ActionCommand
        {
            get
            {
                return actionCommand ?? (actionCommand = new Command(async (action) => await ExecuteActionCommand(action)));
            }
        }

        /// <summary>
        /// Two actions are handled, compared without regard to case: "SendLink" and
        /// "ManageBankAccounts"; any other string and any non-string parameter do nothing.
        /// </summary>
        protected async Task ExecuteActionCommand(object o)
        {
            await Task.Delay(100);

            var action = o as string;

            if (action == null)
            {
                return;
            }


            if (action.Equals("SendLink", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    // Nothing to charge: with no bills selected both totals are 0, and a discount
                    // equal to the total also gives 0, so the user is told to pick bills.
                    if (TotalToPay - DiscountAmount == 0)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            page.DisplayAlert("Information", "You need to select some bills for Link!", "Got it!");
                        });
                        return;

                    }
                    // Only bills ticked in the currently loaded pages are sent.
                    var selecteds = Outstandings.Where(x => x.Selected).ToList();

                    var result = await PaymentApi.UpdatePaymentLinks(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, selecteds);

                    var response = result;

                    // A null response or a status other than "success" is thrown, so the outer
                    // catch shows the server message or the fallback text.
                    if (response == null || !response.Status.Equals("success", StringComparison.OrdinalIgnoreCase))
                    {
                        throw new Exception(response?.Message ?? "Invalid response from Server!");
                    }

                    // With Action "Url", Message carries the payment link that is emailed below;
                    // any other action just shows the success alert.
                    Device.BeginInvokeOnMainThread(async() =>
                    {
                        if (response.Action!=null && response.Action.Equals("Url", StringComparison.OrdinalIgnoreCase))
                        {

                            if (response.Message!=null && !string.IsNullOrEmpty(response.Message))
                            {
                                var payUrl = response.Message;

                                if (payUrl != null && !string.IsNullOrEmpty(payUrl))
                                {
                                    try
                                    {
                                        // Looks up the company for the user's own workspace; its
                                        // Name signs the email.
                                        var currentCompany = await CompanionApi.CompanionByUsername(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, CRMApp.User.Workspace);

                                        var fileSystem = DependencyService.Get<IFileSystem>();

                                        // The email goes through the platform IFileSystem service
                                        // with no recipient set; the amount is TotalToPay minus
                                        // DiscountAmount with two decimals, so 1000 and 50 give
                                        // "950.00".
                                        fileSystem.SendEmail(null, string.Empty, String.Format("Payment Link By: {0}", currentCompany.Name), String.Format("Dear {0}\n\nPayment link: {1}\n\n" +
                                            "for INR {2:0.00}\n\nThanking you,\nFor, {3}\n\nPowered By: Northwind Software (https://northwind.example)", SelectedCompanion?.Name, payUrl, (TotalToPay - DiscountAmount), currentCompany.Name));
                                    }
                                    catch (Exception ex)
                                    {
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            page.DisplayAlert("Exception Sharing Link", string.Format("{0}", ex.Message), "Ok");
                                        });
                                    }                                    
                                }

                            }
                        }
                        else
                        {
                            await page.DisplayAlert("Success", String.Format("Link sent successful!"), "Ok");
                        }
                    });

                    // The page is popped right after queuing the email or alert, without waiting
                    // for either to finish.
                    await MoveBack();
                }
                catch (Exception ex)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        page.DisplayAlert("Link", String.Format("Exception sending link: {0}\r\n\r\n" +
                            "Please try after some-times Or contact support!", ex.Message), "Got it!");
                    });
                }

                return;
            }

            if (action.Equals("ManageBankAccounts", StringComparison.OrdinalIgnoreCase))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // This local page is the new accounts page; this.page is the current page
                    // whose navigation stack receives it.
                    var page = RootPage.PageForType(typeof(PaymentAccounts));

                    this.page.Navigation.PushAsync(page);
                });
            }
        }

        Command selectedCommand;
        public const string SelectedCommandPropertyName = "SelectedCommand";
        public Command SelectedCommand
        {
            get
            {
                return selectedCommand ?? (selectedCommand = new Command(async (action) => await ExecuteSelectedCommand(action)));
            }
        }

        /// <summary>
        /// Recomputes both totals from scratch over every selected bill, not just the tapped one;
        /// parameters that are not Outstanding leave the totals untouched. Example: bills of 1000
        /// aged 20 days and 500 aged 45 days, with brackets 30 days at 2% and 60 days at 1%, give
        /// TotalToPay 1500 and DiscountAmount 20 + 5 = 25.
        /// </summary>
        protected async Task ExecuteSelectedCommand(object o)
        {
            await Task.Delay(100);

            if (!(o is Outstanding))
            {
                return;
            }
            // Reset first because the loop accumulates; each += raises a change notice with the
            // running total.
            this.TotalToPay = 0;
            this.DiscountAmount = 0;

            // Discount
            var selecteds = Outstandings.Where(x=>x.Selected).ToList();
            foreach (var item in selecteds)
            {
                this.TotalToPay += item.PendingAmount.GetValueOrDefault();
                if (DiscountProfileItems != null && DiscountProfileItems.Count > 0)
                {
                    // A bill without a date still adds to TotalToPay but gets no discount amount
                    // here.
                    if (item.DocumentDate.HasValue)
                    {
                        var days = (DateTime.Today - item.DocumentDate.GetValueOrDefault().Date).TotalDays;

                        var days_ = DiscountProfileItems.Where(x => x.Days >= days).FirstOrDefault();
                        if (days_ != null)
                        {
                            // Per-bill discount is pending amount times the bracket percentage
                            // over 100, rounded to two decimals before it is added to the total.
                            item.DiscountAmount = Math.Round((item.PendingAmount.GetValueOrDefault() * days_.Discount.GetValueOrDefault()/100), 2);

                            this.DiscountAmount += item.DiscountAmount.GetValueOrDefault();
                        }
                    }
                }
            }
        }


        string ValidationResult = string.Empty;

        bool IsValidPayment()
        {
            ValidationResult = string.Empty;

            var isValid = true;

            if (selectedCompanion == null || string.IsNullOrEmpty(selectedCompanion.IFSCCode) || string.IsNullOrEmpty(selectedCompanion.AccountNumber))
            {
                if (!string.IsNullOrEmpty(ValidationResult))
                {
                    ValidationResult += "\r\n";
                }

                ValidationResult += String.Format("Payee Account Details are Incomplete, Please ask Payee to Update Bank Details!");

                isValid = false;
            }

            if (this.Amount == 0)
            {
                if (!string.IsNullOrEmpty(ValidationResult))
                {
                    ValidationResult += "\r\n";
                }

                ValidationResult += String.Format("Amount can't be Zero!");

                isValid = false;
            }

            if (string.IsNullOrEmpty(this.Password))
            {
                if (!string.IsNullOrEmpty(ValidationResult))
                {
                    ValidationResult += "\r\n";
                }

                ValidationResult += String.Format("Password can't be Blank!");

                isValid = false;
            }

            if (!OtpPending && string.IsNullOrEmpty(this.OTP))
            {
                if (!string.IsNullOrEmpty(ValidationResult))
                {
                    ValidationResult += "\r\n";
                }

                ValidationResult += String.Format("OTP can't be Blank!");

                isValid = false;
            }

            if (!OtpPending && (this.TranUniqueId == null || this.TranUniqueId == Guid.Empty))
            {
                if (!string.IsNullOrEmpty(ValidationResult))
                {
                    ValidationResult += "\r\n";
                }

                ValidationResult += String.Format("Invalid Transaction Id, Please go back and Re-initiate Transaction!");

                isValid = false;
            }

            return isValid;
        }

        /// <summary>
        /// Queues the pop on the main thread and returns true at once, without awaiting the
        /// navigation.
        /// </summary>
        async Task<bool> MoveBack()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                this.page.Navigation.PopAsync();
            });

            return await Task.FromResult(true);
        }

        /// <summary>
        /// While the bills panel shows, a back press is reported as handled and the companion list
        /// is restored after a 100 ms delay; on the companion list it returns false, so the press
        /// is not handled here.
        /// </summary>
        public bool OnBackButtonPressed()
        {
            if(this.OutstandingVisible)
            {
                Device.BeginInvokeOnMainThread(async() =>
                {
                    await Task.Delay(100);

                    this.CompanionsVisible = true;
                    this.OutstandingVisible = false;
                    this.PayoutVisible = false;
                });



                // Returned before the queued panel switch runs.
                return true;
            }

            return false;
        }
    }       
}
