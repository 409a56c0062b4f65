/*
 * Drives a payment screen in three stages: picking a companion from a searchable, paged list,
 * ticking that companion's outstanding bills, and handing the bills to a PayWith popup. Companion
 * pages come from the local database when it has matches, and otherwise from the payment API or
 * the in-memory CompanionsUnfiltered list. A 600 ms timer debounces search text, and the
 * cleanSearch flag makes the next load start again at offset zero. Choosing a companion, by tap or
 * through an opened payment link, loads its discount tiers and then its bills, and each bill batch
 * reruns SelectedCommand to recompute TotalToPay and DiscountAmount. The visibility flags switch
 * between the stages, and the back button steps from bills back to companions before the page
 * itself is left.
 */
using CRM.CrossDevice;
using CRM.Extensions;
using CRM.Shared.InfiniteScrolling;
using CRM.Helpers;
using CRM.Helpers.Models;
using Outstanding = CRM.Helpers.Models.Outstanding;
using CRM.Pages;
using CRM.Services.Api;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using Timer = CRM.Helpers.Timer;

namespace CRM.ViewModels
{
    /// <summary>
    /// OnBackButtonPressed returns true when the view model consumes the back press itself, and
    /// false to let normal navigation proceed.
    /// </summary>
    public class MakePaymentViewModel : BindableObject, IBackButtonSense
    {
        private Pages.MakePayment page;
        private Guid payId;
        /// <summary>
        /// Guards cleanSearch, which is written both by the companion load callback and by the
        /// debounce timer's main-thread callback.
        /// </summary>
        private object lockCompanion = new object();
        private object lockProduct = new object();
        /// <summary>
        /// When true, the next companion load starts at offset 0 instead of Companions.Count. The
        /// debounce timer sets it to true, and every completed load sets it back to false.
        /// </summary>
        bool cleanSearch = true;
        /// <summary>
        /// Filled by IsValidPayment with one line per failed check, joined by CRLF.
        /// </summary>
        private string ValidationResult = string.Empty;
        private Helpers.Timer loadCompanionsTimer;
        private bool supressEvent = false;
        private double totalToPay = 0;
        private double discountAmount = 0;
        private double amount = 0;
        private string password;
        private string otp;
        /// <summary>
        /// Read by IsValidPayment: once OtpPending is false, an OTP and a non-empty TranUniqueId
        /// are both required.
        /// </summary>
        private Guid? tranUniqueId = null;
        private bool otpPending = false;
        private bool companionsVisible = false;
        private bool outstandingVisible = false;
        private bool payoutVisible = false;
        private bool canManageBankAccount = false;
        private bool canManagePaymentGateway = false;
        private bool companionDetailVisible = false;
        public const string ToggleDetailCommandPropertyName = "ToggleDetailCommand";
        private Command toggleDetailCommand;
        /// <summary>
        /// Bill numbers taken from a payment link. When set, outstanding loads fetch up to 999 rows
        /// and preselect the bills whose numbers match.
        /// </summary>
        private List<string> documents = null;

        public MakePaymentViewModel(Pages.MakePayment page, Guid payId)
        {
            this.page = page;
            this.payId = payId;

            CompanionsVisible = true;
            OutstandingVisible = false;
            PayoutVisible = false;

            CompanionDetailVisible = true;

            // Starting with OtpPending true means IsValidPayment skips the OTP and transaction-id
            // checks until something clears it.
            OtpPending = true;

            this.CompanionsUnfiltered = new InfiniteScrollCollection<Companion>();
            this.Companions = new InfiniteScrollCollection<Companion>
            {
                OnLoadMore = async () =>
                {
                    List<Companion> companions = null;

                    try
                    {
                        await Task.Delay(10);

                        // Offset for this page: 0 on a fresh search, otherwise the count already
                        // shown. This int is scoped to the try block, so the catch block's page
                        // still refers to the constructor's page parameter.
                        var page = 0;
                        if(!cleanSearch)
                            page = Companions.Count;

                        // The term is trimmed and lowercased. A leading * or % switches name
                        // matching from prefix to contains and is stripped together with any
                        // spaces after it, so "  *Ram " becomes "ram" with startsWithSearch true.
                        // UserId and CompanionCode stay prefix matches either way.
                        string term = this.SearchCompanion ?? string.Empty;
                        term = term.Trim().ToLower();
                        var startsWithSearch = false;
                        if (term.StartsWith('*') || term.StartsWith('%'))
                        {
                            term = term.TrimStart(new[] { '*', '%', ' ' });
                            startsWithSearch = true;
                        }

                        IEnumerable<Repositories.Companion> items;
                        if (!startsWithSearch)
                        {
                            // The database query returns every match, and paging is applied
                            // afterwards in memory through Skip and Take.
                            items = await CRMApp.db.Companions.GetAsync(x => x.Name.ToLower().StartsWith(term) || x.UserId.ToLower().StartsWith(term) || x.CompanionCode.ToLower().StartsWith(term));
                        }
                        else
                        {
                            items = await CRMApp.db.Companions.GetAsync(x => x.Name.ToLower().Contains(term) || x.UserId.ToLower().StartsWith(term) || x.CompanionCode.ToLower().StartsWith(term));
                        }

                        // Local database matches win. With none, the API is asked when the
                        // unfiltered list is null or empty, and otherwise that list is filtered in
                        // memory using the same prefix or contains rule.
                        if (items != null && items.Any())
                        {
                            // With a page size of 20 and an offset of 20, this converts matches 21
                            // to 40 into Companion models.
                            companions = items.Skip(page).Take(Companions.PageSize).Select(x => x.ToCompanionModel()).ToList();
                        }
                        else if (CompanionsUnfiltered == null || (CompanionsUnfiltered.Count == 0 && !startsWithSearch))
                        {
                            companions = await PaymentApi.Companions(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, 
                                term, page, Companions.PageSize);
                        }
                        else if (CompanionsUnfiltered != null && CompanionsUnfiltered.Count == 0)
                        {
                            // Reached only for a contains search with an empty unfiltered list.
                            // The "*" stripped earlier is put back so the API receives the
                            // contains marker.
                            companions = await PaymentApi.Companions(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, 
                                "*" + term, page, Companions.PageSize);
                        }
                        else if (startsWithSearch)
                        {
                            companions = CompanionsUnfiltered.Where(x => x.Name.ToLower().Contains(term)).Skip(page).Take(Companions.PageSize).ToList();
                        }
                        else
                        {
                            companions = CompanionsUnfiltered.Where(x => x.Name.ToLower().StartsWith(term)).Skip(page).Take(Companions.PageSize).ToList();
                        }

                        // From now on, scrolling pages from the current count until the timer or a
                        // refresh starts a clean search again.
                        lock(lockCompanion)
                        {
                            cleanSearch = false;
                        }

                        // Copies PendingAmount from already loaded bills into Receivable for
                        // companions in this page whose Code equals the bill's BuyerId. Companions
                        // already shown earlier are not revisited.
                        if (Outstandings != null && Outstandings.Count > 0 && companions != null && companions.Count > 0)
                        {
                            foreach(var item in Outstandings)
                            {
                                var cp = companions.Where(x => x.Code == item.BuyerId).FirstOrDefault();
                                if(cp != null)
                                {
                                    cp.Receivable = item.PendingAmount;
                                }
                            }
                        }

                        // A null or short page ends paging. For example, with a page size of 20
                        // and 13 rows returned, OnCanLoadMore reports false from then on.
                        Companions.ShouldLoadMore = true;
                        if (companions == null || companions.Count < Companions.PageSize)
                        {
                            Companions.ShouldLoadMore = false;
                        }
                    }
                    catch (Exception e)
                    {
                        // Errors are shown on the main thread, and the callback then returns
                        // whatever companions held, which is null if the failure came before it
                        // was assigned.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            page.DisplayAlert("Companions", $"{e.Message}", "Ok");
                        });
                    }

                    return companions;
                },
                OnCanLoadMore = () =>
                {
                    return Companions.ShouldLoadMore;
                },
                OnAfterLoadMore = async () =>
                {
                    await Task.Delay(10);
                }
            };

            this.Outstandings = new InfiniteScrollCollection<Outstanding>
            {
                OnLoadMore = async () =>
                {
                    List<Outstanding> outstandings = null;

                    try
                    {
                        // Without a selected companion, nothing is fetched and null is returned.
                        if (SelectedCompanion != null)
                        {
                            var page_size = Outstandings.PageSize;
                            // With link documents present, one request can return up to 999 bills,
                            // so the linked bill numbers can be matched in a single batch.
                            if (Documents != null && Documents.Count > 0)
                            {
                                page_size = 999;
                            }
                            // Offset is the number of bills already loaded, so each call continues
                            // from where the previous batch ended.
                            outstandings = await PaymentApi.Outstanding(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password,
                                    SelectedCompanion.UserId, SelectedCompanion.Code, "", Outstandings.Count, page_size);

                            // The same short-page rule as the companion list: fewer rows than
                            // requested means no more pages.
                            Outstandings.ShouldLoadMore = true;
                            if (outstandings == null || outstandings.Count < page_size)
                            {
                                Outstandings.ShouldLoadMore = false;
                            }

                            if (outstandings != null && outstandings.Count > 0)
                            {
                                foreach (var item in outstandings)
                                {
                                    if (DiscountProfileItems != null && DiscountProfileItems.Count > 0)
                                    {
                                        // Age in days of the bill. A missing DocumentDate becomes
                                        // DateTime.MinValue here, so its age is very large and no
                                        // tier matches.
                                        var days = (DateTime.Today - item.DocumentDate.GetValueOrDefault().Date).TotalDays;
                                        // Tiers are sorted by Days ascending in the
                                        // SelectedCompanion setter, so the first tier with Days at
                                        // least the age is the tightest one. With tiers of 7 days
                                        // at 2 and 30 days at 1, a 10-day-old bill gets Discount
                                        // 1, and a 40-day-old bill gets none.
                                        var tier = DiscountProfileItems.Where(x => x.Days >= days).FirstOrDefault();
                                        if (tier != null)
                                        {
                                            item.Discount = tier.Discount.GetValueOrDefault();
                                        }
                                    }

                                    // Preselects bills named in the payment link so their amounts
                                    // count toward the totals without a tap.
                                    if (Documents != null && Documents.Count > 0 && Documents.Contains(item.DocumentNumber))
                                    {
                                        item.Selected = true;
                                    }
                                }

                                // Recomputes the totals. ExecuteSelectedCommand waits 100 ms and
                                // then sums over whatever Outstandings holds at that point.
                                SelectedCommand.Execute(null);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            page.DisplayAlert("Outstanding", $"{e.Message}", "Ok");
                        });
                    }

                    return outstandings;

                },
                OnCanLoadMore = () =>
                {
                    return Outstandings.ShouldLoadMore;
                },
                OnAfterLoadMore = () =>
                {
                    var cnt = Outstandings.Count();
                }
            };

            // Debounce: SearchCompanion restarts this timer on every change. Only after 600 ms
            // without a change does it stop itself, set cleanSearch and replace the list. Typing
            // three characters 200 ms apart gives a single reload, 600 ms after the last one.
            this.loadCompanionsTimer = new Timer(TimeSpan.FromMilliseconds(600), () => {
                this.loadCompanionsTimer.Stop();
                Device.BeginInvokeOnMainThread(async () => {
                    lock (lockCompanion)
                    {
                        cleanSearch = true;
                    }
                    await Companions.ReplaceAsync();
                });
            });

            // Deferred start-up on the main thread: when a payment link id was passed in, the link
            // is resolved first, and then the first companion page is loaded.
            Task.Delay(50).ContinueWith(t => {
                Device.BeginInvokeOnMainThread(async () => {
                    if (payId != Guid.Empty)
                    {
                        try
                        {
                            var links = await PaymentApi.LinksForMe(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, payId, 0, 50);
                            var link = links?.FirstOrDefault();
                            if (link != null)
                            {
                                bool isValidStatus = false;
                                // A null or empty status, or "LinkOpened" in any letter case, is
                                // accepted. Any other status shows an alert, and the link's bills
                                // and companion are not used.
                                if (link.Status is null || string.IsNullOrEmpty(link.Status) || link.Status.Equals("LinkOpened", StringComparison.OrdinalIgnoreCase))
                                {
                                    isValidStatus = true;
                                }

                                if (!isValidStatus)
                                {
                                    await page.DisplayAlert("Link Status", $"Unable to open link, Link Status: {link.Status}", "Got It!");
                                }

                                if (isValidStatus)
                                { 
                                    // Splits on "," or "~~" and drops empty pieces, so "B1,B2~~B3"
                                    // gives three bill numbers. Documents must be set before
                                    // SelectedCompanion, because the companion setter starts the
                                    // bill load that reads Documents.
                                    var billnumbers = link.BillNumber?.Split(new string[]{ ",", "~~" }, StringSplitOptions.RemoveEmptyEntries)?.ToList();
                                
                                    if (billnumbers != null && billnumbers.Count > 0)
                                    {
                                        Documents = billnumbers;
                                    }

                                    // The link's SupplierId is looked up as a companion username.
                                    // Setting SelectedCompanion starts the discount and bill
                                    // loads, and the flags then switch straight to the bills
                                    // stage.
                                    var companion = await CompanionApi.CompanionByUsername(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, link.SupplierId);
                                    if(companion != null)
                                    {
                                        SelectedCompanion = companion;
                                        CompanionsVisible = false;
                                        OutstandingVisible = true;
                                        PayoutVisible = false;
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {

                        }
                    }
                    // Runs whether the link lookup succeeded or threw, because exceptions from the
                    // link lookup are caught and ignored.
                    await Companions.LoadMoreAsync();
                });
            });

            // Background check of payment options. A cached IsNACHConfigured flag returns early.
            // Otherwise the ReceiptSetup configuration is fetched when online, and the flags it
            // implies are cached in settings.
            Task.Run(async () => {
                var isNACHSetup = CrossSettings.Current.GetValueOrDefault("IsNACHConfigured", false);
                if(isNACHSetup)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        CanManageBankAccount = true;
                    });
                    return;
                }

                var isPGSetup = CrossSettings.Current.GetValueOrDefault("IsPGConfigured", false);

                try
                {
                    if (CrossConnectivity.Current.IsConnected)
                    {
                        var response = await Services.Api.PaymentApi.PaymentConfig(CRMApp.User.Workspace,
                            CRMApp.User.Username, CRMApp.User.Password, "", "ReceiptSetup", false, 0, 500);
                        if (response != null)
                        {
                            // The key and IV are the UTF-8 bytes of the last 32 and the last 16
                            // characters of the hash string of the user's password. Data is
                            // decrypted from base64 and then parsed as a JSON list of
                            // PaymentConfig.
                            var passwordHash = Helpers.Utils.getHashSha256(CRMApp.User.Password);
                            var aesKey = Encoding.UTF8.GetBytes(passwordHash.Substring(passwordHash.Length - 32));
                            var aesIv = Encoding.UTF8.GetBytes(passwordHash.Substring(passwordHash.Length - 16));
                            var aesAlg = new Aes(aesKey, aesIv);

                            var configs = JsonConvert.DeserializeObject<List<PaymentConfig>>(aesAlg.DecryptFromBase64String(response.Data));

                            if (configs != null)
                            {
                                // Any NACH option is cached in settings for later runs, and bank
                                // account management is enabled on the main thread.
                                if (configs.Where(x => x.PaymentOption.Equals("NACH", StringComparison.OrdinalIgnoreCase)).Any())
                                {
                                    CrossSettings.Current.AddOrUpdateValue("IsNACHConfigured", true);
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        CanManageBankAccount = true;
                                    });
                                }
                            }

                            if (configs != null)
                            {
                                if (configs.Where(x => x.PaymentOption.Equals("PaymentGateway", StringComparison.OrdinalIgnoreCase)).Any())
                                {
                                    // Any PaymentGateway option is cached in IsPGConfigured for
                                    // later runs.
                                    CrossSettings.Current.AddOrUpdateValue("IsPGConfigured", true);
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        CanManagePaymentGateway = false;
                                    });
                                }
                            }
                        }

                        // Uses the flags read from settings before the request. isNACHSetup is
                        // always false here because a true value returned earlier, so this depends
                        // only on the cached gateway flag.
                        if(!isNACHSetup && !isPGSetup)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                CanManagePaymentGateway = true;
                            });
                        }
                    }
                }
                catch (Exception)
                {

                }
            });
        }

        /// <summary>
        /// In-memory fallback source that the companion load filters when the local database has no
        /// match. RefreshCommand clears it.
        /// </summary>
        public InfiniteScrollCollection<Companion> CompanionsUnfiltered { get; private set; }
        public InfiniteScrollCollection<Companion> Companions { get; private set; }

        public InfiniteScrollCollection<Outstanding> Outstandings { get; private set; }

        /// <summary>
        /// Sum of PendingAmount over the selected bills, rebuilt by ExecuteSelectedCommand. Like
        /// the other properties here, it raises a change only when the value differs.
        /// </summary>
        public double TotalToPay
        {
            get
            {
                return totalToPay;
            }

            set
            {
                if (value != totalToPay)
                {
                    totalToPay = value;
                    OnPropertyChanged("TotalToPay");
                }
            }
        }

        /// <summary>
        /// Sum of the per-bill discounts computed from the discount tiers, and subtracted from
        /// TotalToPay before PayWith is allowed.
        /// </summary>
        public double DiscountAmount
        {
            get
            {
                return discountAmount;
            }

            set
            {
                if (value != discountAmount)
                {
                    discountAmount = value;
                    OnPropertyChanged("DiscountAmount");
                }
            }
        }

        /// <summary>
        /// IsValidPayment rejects exactly zero.
        /// </summary>
        public double Amount
        {
            get
            {
                return amount;
            }

            set
            {
                if (value != amount)
                {
                    amount = value;
                    OnPropertyChanged("Amount");
                }
            }
        }

        public string Password
        {
            get
            {
                return password;
            }

            set
            {
                if (value != password)
                {
                    password = value;
                    OnPropertyChanged("Password");
                }
            }
        }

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

        public Guid? TranUniqueId
        {
            get
            {
                return tranUniqueId;
            }

            set
            {
                if (value != tranUniqueId)
                {
                    tranUniqueId = value;
                    OnPropertyChanged("TranUniqueId");
                }
            }
        }

        public bool OtpPending
        {
            get
            {
                return otpPending;
            }

            set
            {
                if (value != otpPending)
                {
                    otpPending = value;
                    OnPropertyChanged("OtpPending");
                }
            }
        }

        public bool CompanionsVisible
        {
            get
            {
                return companionsVisible;
            }

            set
            {
                if (value != companionsVisible)
                {
                    companionsVisible = value;
                    OnPropertyChanged("CompanionsVisible");
                }
            }
        }

        public bool OutstandingVisible
        {
            get
            {
                return outstandingVisible;
            }

            set
            {
                if (value != outstandingVisible)
                {
                    outstandingVisible = value;
                    OnPropertyChanged("OutstandingVisible");
                }
            }
        }

        public bool PayoutVisible
        {
            get {
                return payoutVisible;
            }

            set
            {
                if (value != payoutVisible)
                {
                    payoutVisible = value;
                    OnPropertyChanged("PayoutVisible");
                }
            }
        }

        public bool CanManageBankAccount
        {
            get
            {
                return canManageBankAccount;
            }

            set
            {
                if (value != canManageBankAccount)
                {
                    canManageBankAccount = value;
                    OnPropertyChanged("CanManageBankAccount");
                }
            }
        }

        public bool CanManagePaymentGateway
        {
            get
            {
                return canManagePaymentGateway;
            }

            set
            {
                if (value != canManagePaymentGateway)
                {
                    canManagePaymentGateway = value;
                    OnPropertyChanged("CanManagePaymentGateway");
                }
            }
        }

        /// <summary>
        /// Also raises CompanionDetailImage, because that getter derives its value from this flag.
        /// </summary>
        public bool CompanionDetailVisible
        {
            get
            {
                return companionDetailVisible;
            }

            set
            {
                if (value != companionDetailVisible)
                {
                    companionDetailVisible = value;
                    OnPropertyChanged("CompanionDetailVisible");
                    OnPropertyChanged("CompanionDetailImage");
                }
            }
        }

        /// <summary>
        /// "Up.png" while the detail is expanded and "Down.png" while it is collapsed.
        /// </summary>
        public string CompanionDetailImage
        {
            get
            {
                if(CompanionDetailVisible)
                {
                    return "Up.png";
                }

                return "Down.png";
            }
        }

        public Command ToggleDetailCommand
        {
            get
            {
                // Created once and cached, so bindings always see the same Command instance.
                return toggleDetailCommand ?? (toggleDetailCommand = new Command(async (o) => await ExecuteToggleDetailCommand(o)));
            }
        }

        protected async Task ExecuteToggleDetailCommand(object o)
        {
            await Task.Delay(10);
            CompanionDetailVisible = !CompanionDetailVisible;
        }

        /// <summary>
        /// Compares by reference, so assigning a new list with the same content still raises a
        /// change.
        /// </summary>
        public List<string> Documents
        {
            get
            {
                return documents;
            }

            set
            {
                if (value != documents)
                {
                    documents = value;
                    OnPropertyChanged("Documents");
                }
            }
        }

        /// <summary>
        /// Each real change restarts the 600 ms debounce timer instead of loading at once.
        /// </summary>
        public string SearchCompanion
        {
            get
            {
                return searchCompanion;
            }

            set
            {
                if (value != searchCompanion)
                {
                    searchCompanion = value;
                    OnPropertyChanged("SearchCompanion");
                    loadCompanionsTimer.Stop();
                    loadCompanionsTimer.Start();
                }
            }
        }

        /// <summary>
        /// Each new companion clears the loaded bills first, and null only clears them. Discount
        /// tiers are reset, fetched and sorted by Days before the bill load, because the bill load
        /// assigns per-bill Discount from them. If the tier fetch fails, the tiers stay null and
        /// bills load without discounts.
        /// </summary>
        public Companion SelectedCompanion
        {
            get
            {
                return selectedCompanion;
            }

            set
            {
                if (value != selectedCompanion)
                {
                    selectedCompanion = value;
                    OnPropertyChanged("SelectedCompanion");
                    Outstandings.Clear();
                    if (selectedCompanion == null)
                        return;
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        try
                        {
                            DiscountProfileItems = null;
                            var response = await PaymentApi.DiscountProfiles(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password
                                , SelectedCompanion.UserId, 0, 500);
                            if (response != null && response.Count > 0)
                            {
                                DiscountProfileItems = response.OrderBy(x => x.Days).ToList();
                            }

                        }
                        catch (Exception)
                        {

                        }

                        await Outstandings.LoadMoreAsync();
                    });
                }
            }
        }

        public List<DiscountProfileItems> DiscountProfileItems
        {
            get
            {
                return discountProfileItems;
            }

            set
            {
                if (value != discountProfileItems)
                {
                    discountProfileItems = value;
                    OnPropertyChanged("DiscountProfileItems");
                }
            }
        }

        public const string FocusSenseCommandPropertyName = "FocusSenseCommand";
        Command focusSenseCommand;
        
        public Command FocusSenseCommand
        {
            get
            {
                return focusSenseCommand ?? (focusSenseCommand = new Command(async (o) => await ExecuteFocusSenseCommand(o)));
            }
        }
        /// <summary>
        /// Waits briefly and does nothing beyond checking the argument type and supressEvent.
        /// </summary>
        protected async Task ExecuteFocusSenseCommand(object o)
        {
            await Task.Delay(10);
            if (o is string && (o as string) != null)
            {
                if(supressEvent)
                {

                }
            }
        }

        public const string ItemTapCommandPropertyName = "ItemTapCommand";
        private Command itemTapCommand;
        private string searchCompanion;
        private Companion selectedCompanion;
        private List<DiscountProfileItems> discountProfileItems;

        public Command ItemTapCommand
        {
            get
            {
                return itemTapCommand ?? (itemTapCommand = new Command(async (o) => await ExecuteItemTapCommand(o)));
            }
        }

        /// <summary>
        /// A tapped Companion becomes the selection, which starts its bill load, and the screen
        /// moves to the bills stage.
        /// </summary>
        protected async Task ExecuteItemTapCommand(object o)
        {
            await Task.Delay(10);
            if (o is Companion)
            {
                Companion com = o as CRM.Helpers.Models.Companion;
                if (com != null)
                {
                    SelectedCompanion = com;
                    CompanionsVisible = false;
                    OutstandingVisible = true;
                    PayoutVisible = false;
                }
            }
        }

        public const string UpdateOrderCommandPropertyName = "UpdateOrderCommand";
        private Command updateOrderCommand;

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

        public const string DeleteOrderItemCommandPropertyName = "DeleteOrderItemCommand";
        private Command deleteOrderItemCommand;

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
            
            Device.BeginInvokeOnMainThread(() =>
            {
            });
        }

        public const string EditOrderItemCommandPropertyName = "EditOrderItemCommand";
        private Command editOrderItemCommand;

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

        public const string DialCommandPropertyName = "DialCommand";
        private Command dialCommand;

        public Command DialCommand
        {
            get
            {
                return dialCommand ?? (dialCommand = new Command(async (o) => await ExecuteDialCommand(o)));
            }
        }

        /// <summary>
        /// Any argument that isn't a Companion is ignored. Otherwise the companion's name, cell and
        /// phone are handed to Utils.DialCall.
        /// </summary>
        protected async Task ExecuteDialCommand(object o)
        {
            var companion = o as Companion;
            if (companion != null)
            {
                await Helpers.Utils.DialCall(page, companion.Name, companion.Cell, companion.Phone);
            }
        }

        public const string RefreshCommandPropertyName = "RefreshCommand";
        private Command refreshCommand;

        public Command RefreshCommand
        {
            get
            {
                return refreshCommand ?? (refreshCommand = new Command(async () => await ExecuteRefreshCommand()));
            }
        }

        /// <summary>
        /// Clears the unfiltered cache so the next load may ask the API again. cleanSearch is left
        /// alone, but the offset is still 0 because Companions is cleared first.
        /// </summary>
        protected async Task ExecuteRefreshCommand()
        {
            await Task.Delay(10);
            CompanionsUnfiltered.Clear();
            Device.BeginInvokeOnMainThread(async () =>
            {
                Companions.Clear();
                await Companions.LoadMoreAsync();
            });
        }

        public const string ActionCommandPropertyName = "ActionCommand";
        private Command actionCommand;
        public Command ActionCommand
        {
            get
            {
                return actionCommand ?? (actionCommand = new Command(async (action) => await ExecuteActionCommand(action)));
            }
        }
        /// <summary>
        /// Dispatches on a string parameter. A non-string or null parameter is ignored.
        /// </summary>
        protected async Task ExecuteActionCommand(object o)
        {
            await Task.Delay(100);

            var action = o as string;
            if (action == null)
                return;

            if (action.Equals("PayWith", StringComparison.OrdinalIgnoreCase))
            {
                // The net amount must be non-zero. With a total of 500 and a discount of 500, the
                // user is told to select bills.
                if (TotalToPay - DiscountAmount == 0)
                {
                    Device.BeginInvokeOnMainThread(() => {
                        page.DisplayAlert("Information", "You need to select some bills to pay!", "Got it!");
                    });
                    return;
                }
                var tcs = new TaskCompletionSource<bool>();
                // The popup gets all loaded bills, selected or not, plus a completion source. When
                // the popup completes it with true, this page is popped.
                await page.Navigation.PushPopupAsync(new PayWith(SelectedCompanion, TotalToPay, DiscountAmount, Outstandings.ToList(), tcs));
                if (await tcs.Task)
                {
                    await MoveBack();
                }
            }
            else if (action.Equals("ManageBankAccounts", StringComparison.OrdinalIgnoreCase))
            {
                // Pushes the page that RootPage.PageForType returns for PaymentAccounts, on the
                // main thread.
                Device.BeginInvokeOnMainThread(() => {
                    var view = RootPage.PageForType(typeof(PaymentAccounts));
                    page.Navigation.PushAsync(view);
                });
            }
        }

        public const string SelectedCommandPropertyName = "SelectedCommand";
        private Command selectedCommand;
        public Command SelectedCommand
        {
            get
            {
                return selectedCommand ?? (selectedCommand = new Command(async (action) => await ExecuteSelectedCommand(action)));
            }
        }
        /// <summary>
        /// Rebuilds both totals from scratch after a 100 ms wait, so repeated calls never
        /// accumulate. Bills without a DocumentDate add to TotalToPay but get no DiscountAmount
        /// here.
        /// </summary>
        protected async Task ExecuteSelectedCommand(object o)
        {
            await Task.Delay(100);

            TotalToPay = 0;
            DiscountAmount = 0;

            foreach (var item in Outstandings.Where(x => x.Selected))
            {
                TotalToPay += item.PendingAmount.GetValueOrDefault();
                if(DiscountProfileItems != null && DiscountProfileItems.Count > 0)
                {
                    if (item.DocumentDate.HasValue)
                    {
                        var days = (DateTime.Today - ((DateTime)item.DocumentDate).Date).TotalDays;
                        var profileItem = DiscountProfileItems.Where(x => x.Days >= days).FirstOrDefault();
                        if (profileItem != null)
                        {
                            // The discount is rounded to 2 decimals. For example, 1250.00 at a
                            // Discount of 2 gives 25.00.
                            item.DiscountAmount = Math.Round(item.PendingAmount.GetValueOrDefault() * profileItem.Discount.GetValueOrDefault() / 100, 2);
                            DiscountAmount += item.DiscountAmount.Value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs every check instead of stopping at the first failure. A zero amount together with a
        /// blank password gives two CRLF-separated lines in ValidationResult.
        /// </summary>
        private bool IsValidPayment()
        {
            ValidationResult = string.Empty;
            var valid = true;

            // A missing companion, IFSC code or account number all fail with the same bank-details
            // message.
            if(SelectedCompanion == null || string.IsNullOrEmpty(SelectedCompanion.IFSCCode) || string.IsNullOrEmpty(SelectedCompanion.AccountNumber))
            {
                if (!string.IsNullOrEmpty(ValidationResult))
                {
                    ValidationResult += "\r\n";
                }
                ValidationResult += "Payee Account Details are Incomplete, Please ask Payee to Update Bank Details!";
                valid = false;
            }

            if (Amount == 0)
            {
                if (!string.IsNullOrEmpty(ValidationResult))
                {
                    ValidationResult += "\r\n";
                }
                ValidationResult += "Amount can't be Zero!";
                valid = false;
            }

            if (string.IsNullOrEmpty(password))
            {
                if (!string.IsNullOrEmpty(ValidationResult))
                {
                    ValidationResult += "\r\n";
                }
                ValidationResult += "Password can't be Blank!";
                valid = false;
            }

            if (!OtpPending && string.IsNullOrEmpty(OTP))
            {
                if (!string.IsNullOrEmpty(ValidationResult))
                {
                    ValidationResult += "\r\n";
                }
                ValidationResult += "OTP can't be Blank!";
                valid = false;
            }

            if (!OtpPending && (TranUniqueId == null || TranUniqueId == Guid.Empty))
            {
                if (!string.IsNullOrEmpty(ValidationResult))
                {
                    ValidationResult += "\r\n";
                }
                ValidationResult += "Invalid Transaction Id, Please go back and Re-initiate Transaction!";
                valid = false;
            }

            return valid;
        }

        /// <summary>
        /// Queues the pop on the main thread and returns true at once, without waiting for the
        /// navigation to finish.
        /// </summary>
        private async Task<bool> MoveBack()
        {
            Device.BeginInvokeOnMainThread(() => {
                page.Navigation.PopAsync();
            });
            return await Task.FromResult(true);
        }

        /// <summary>
        /// In the bills stage, the press is consumed and the companion list returns after 100 ms.
        /// In any other stage, false lets the page handle back normally.
        /// </summary>
        public bool OnBackButtonPressed()
        {
            if (OutstandingVisible)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Task.Delay(100);
                    CompanionsVisible = true;
                    OutstandingVisible = false;
                    PayoutVisible = false;
                });
                return true;
            }

            return false;
        }
    }
}
