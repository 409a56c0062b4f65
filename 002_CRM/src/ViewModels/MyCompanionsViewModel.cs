/*
 * Backs a companions screen with five paged lists that load from CompanionApi; the customers list
 * reads the local CRMApp.db store first. The user kind decides which tabs exist, which tab shows
 * first and what the request command does: retailers send requests, distributors add mappings, and
 * only distributors and salesmen load customers with their outstanding balances. Each search text
 * property restarts a 600 ms timer for its list. When the timer fires, the list's clean flag is
 * set under lockCompanion so the next fetch starts at index 0, and later fetches append from the
 * current count. Tapping a customer opens a detail page that follows the device position through
 * CrossGeolocator, and the action command sends the chosen coordinates to the server.
 */
using CRM.CrossDevice;
using CRM.Extensions;
using CRM.Helpers;
using CRM.Helpers.Models;
using CRM.Pages;
using CRM.Services.Api;
using CRM.Shared.InfiniteScrolling;
using Newtonsoft.Json;
using Plugin.Geolocator.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;
using _Companion = CRM.Repositories.Companion;
using Outstanding = CRM.Helpers.Models.Outstanding;

namespace CRM.ViewModels
{
    public class MyCompanionsViewModel : BindableObject, IBackButtonSense
    {
        /// <summary>
        /// Set only when a customer is tapped on the customers tab; the geolocation code draws pins
        /// through it with null checks, so those calls do nothing until it is set.
        /// </summary>
        public CompanionDetail CompanionDetailPage;
        /// <summary>
        /// The owning page, used to show alerts and to push the detail page; the local named page
        /// in ExecuteItemTapCommand hides it, hence this.page there.
        /// </summary>
        Page page;
        /// <summary>
        /// Guards the four clean flags below, and the Count reads that depend on them, for the
        /// Companions, FindCompanions, PendingRequests and Customers lists.
        /// </summary>
        object lockCompanion = new object();
        object lockOutstanding = new object();
        /// <summary>
        /// The coordinates that the LocationUpdate action sends. Null means there is nothing to
        /// send. It is set from the companion's stored position, from a one-off device fix, or from
        /// position updates.
        /// </summary>
        GeoLocation currentLocation;
        /// <summary>
        /// Each flag, when true, makes the next fetch of its list start at index 0 instead of the
        /// list's current count. All four start true, so the first load of every list begins at 0.
        /// </summary>
        bool cleanSearch = true;
        bool cleanFind = true, cleanPending = true, cleanCustomers = true;
        /// <summary>
        /// Shown on the detail page's location button; ExecuteItemTapCommand switches it to UPDATE
        /// LOCATION when the tapped customer already has a stored position.
        /// </summary>
        string locationButtonText = "MARK LOCATION";
        public InfiniteScrollCollection<Companion> Companions { get; private set; }
        
        public InfiniteScrollCollection<Companion> FindCompanions { get; private set; }
        
        public InfiniteScrollCollection<Companion> PendingRequests { get; private set; }
        
        public InfiniteScrollCollection<Companion> Customers { get; private set; }
        
        /// <summary>
        /// Filled in one request and never paged further; its pending amounts are copied onto
        /// matching customers while each customer page loads.
        /// </summary>
        public InfiniteScrollCollection<Outstanding> Outstandings { get; private set; }
        
        /// <summary>
        /// One debounce timer per searchable list. A search setter restarts its timer, and the
        /// callback runs 600 ms after the last change.
        /// </summary>
        CRM.Helpers.Timer loadCompanionsTimer, loadFindCompanionsTimer, loadPendingRequestsTimer, loadCustomersTimer;

        /// <summary>
        /// Sets up tab visibility and labels by user kind, builds the five collections with their
        /// load callbacks, then posts the first loads to the main thread; the timers must exist
        /// before any search property is set, since the setters call them.
        /// </summary>
        public MyCompanionsViewModel(Page page)
        {
            this.page = page;
            LocationTabVisible = false;
            DetailsTabVisible = true;
            MyCompanionsTabVisible = false;
            MapTabVisible = false;
            RequestTabVisible = false;
            CustomersTabVisible = false;

            FindTabVisible = true;
            
            // Salesmen have no find tab, so they start on the customers tab instead; every other
            // kind starts on find.
            if (CRMApp.User.UserKind != null && CRMApp.User.UserKind.Equals("Salesman", StringComparison.OrdinalIgnoreCase ))
            {
                FindTabVisible = false;
                CustomersTabVisible = true;
            }

            // The callback stops its own timer first, so it runs once per burst of typing rather
            // than again every 600 ms.
            loadCompanionsTimer = new Helpers.Timer(TimeSpan.FromMilliseconds(600), async () => {
                loadCompanionsTimer.Stop();
                // All four lists share lockCompanion, but each list has its own flag, so a new
                // search resets the start index of its own list only.
                lock (lockCompanion)
                    cleanSearch = true;
                // When the text has been cleared, the flag is still reset but no reload starts
                // from here.
                if(!string.IsNullOrEmpty(this.SearchCompanion))
                await Companions.ReplaceAsync();
            });

            loadFindCompanionsTimer = new Helpers.Timer(TimeSpan.FromMilliseconds(600), async () => {
                loadFindCompanionsTimer.Stop();
                lock (lockCompanion)
                    cleanFind = true;
                if (!string.IsNullOrEmpty(this.FindCompanion))
                    await FindCompanions.ReplaceAsync();
            });

            loadPendingRequestsTimer = new Helpers.Timer(TimeSpan.FromMilliseconds(600), async () => {
                loadPendingRequestsTimer.Stop();
                lock (lockCompanion)
                    cleanPending = true;
                if (!string.IsNullOrEmpty(this.PendingRequest))
                    await PendingRequests.ReplaceAsync();
            });

            loadCustomersTimer = new Helpers.Timer(TimeSpan.FromMilliseconds(600), async () => {
                loadCustomersTimer.Stop();
                lock (lockCompanion)
                    cleanCustomers = true;
                if (!string.IsNullOrEmpty(this.SearchCustomer))
                    await Customers.ReplaceAsync();
            });

            

            CompanionsVisible = true;
            // These labels are the values ExecuteTabCommand compares against, case-insensitively,
            // so a renamed label needs the same name there.
            if (CRMApp.User.UserKind != null && CRMApp.User.UserKind.Equals("Distributor", StringComparison.OrdinalIgnoreCase))
            {
                Tabs = new List<string>() { "FIND", "MY COMPANIONS", "MAP", "CUSTOMERS" };
            }
            else if (CRMApp.User.UserKind != null && CRMApp.User.UserKind.Equals("Salesman", StringComparison.OrdinalIgnoreCase))
            {
                Tabs = new List<string>() { "CUSTOMERS" };
            }
            else
            {
                Tabs = new List<string>() { "FIND", "MY COMPANIONS", "PENDING REQUEST" };
            }
            DetailTabs = new List<string>() { "DETAILS", "LOCATION" };
            
            Outstandings = new InfiniteScrollCollection<Outstanding>()
            {
                OnLoadMore = async () =>
                {
                    
                    try
                    {
                       // Asks for rows 0 to 99999 in one call so that every outstanding arrives at
                       // once; any failure is swallowed and the list gets null instead.
                       return await CompanionApi.Outstanding(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, "", "", 0, 99999);

                    }
                    catch (Exception)
                    {
                    }
                    return null;
                },
                OnCanLoadMore = () =>
                {
                    // Always false, so the collection never requests a second page after the
                    // single full fetch.
                    return false;
                }
            };
            
            Companions = new InfiniteScrollCollection<Companion>()
            {
                OnLoadMore = async () =>
                {
                    try
                    {
                        // The short delay makes the callback yield before it does any work, so the
                        // caller continues before the fetch starts.
                        await Task.Delay(10);
                        var startIndex = 0;
                        // The start index is read under the lock so that a timer resetting
                        // cleanSearch cannot change it halfway; a clean list restarts at 0,
                        // otherwise the fetch appends after the rows already held.
                        lock (lockCompanion)
                        {
                            if (!cleanSearch)
                                startIndex = Companions.Count;
                        }

                        // The term is normalized before the call: null becomes empty, and the text
                        // is trimmed and lowercased, so "  Ram " is sent as "ram".
                        string term = this.SearchCompanion ?? string.Empty;
                        term = term.Trim().ToLower();
                        var items = await CompanionApi.MyMappings(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, term, startIndex, Companions.PageSize);
                        lock (lockCompanion)
                        {
                            // After any completed fetch the list is no longer clean, so scrolling
                            // further appends from Companions.Count until a search or refresh
                            // resets the flag.
                            cleanSearch = false;
                        }
                        // A short page ends paging. With PageSize 20, a first fetch of 20 rows
                        // keeps loading on and the next one starts at 20; a fetch of 7 rows, or
                        // null, stops further loads.
                        Companions.ShouldLoadMore = true;
                        if (items == null || items.Count < Companions.PageSize)
                            Companions.ShouldLoadMore = false;
                        return items;

                    }
                    catch (Exception ex)
                    {
                        // Errors are shown as an alert on the main thread, and the callback then
                        // returns null, so the list gets no rows from this attempt.
                        Device.BeginInvokeOnMainThread(() => {
                            page.DisplayAlert("Companions", $"{ex.Message}", "Ok");
                        });
                    }
                    return null;
                },
                OnCanLoadMore = () =>
                {
                    return Companions.ShouldLoadMore;
                }
            };
            
            FindCompanions = new InfiniteScrollCollection<Companion>()
            {
                OnLoadMore = async () =>
                {
                    try
                    {
                        await Task.Delay(10);
                        var startIndex = 0;
                        lock (lockCompanion)
                        {
                            if (!cleanFind)
                                startIndex = FindCompanions.Count;
                        }

                        string term = this.FindCompanion ?? string.Empty;
                        term = term.Trim().ToLower();
                        // The search is limited to users of the retailer type and is paged the
                        // same way as the other lists.
                        var items = await CompanionApi.FindUsers(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, (long)UserTypes.Retailer, term, startIndex, FindCompanions.PageSize);
                        lock (lockCompanion)
                        {
                            cleanFind = false;
                        }
                        FindCompanions.ShouldLoadMore = true;
                        if (items == null || items.Count < FindCompanions.PageSize)
                            FindCompanions.ShouldLoadMore = false;
                        return items;

                    }
                    catch (Exception ex)
                    {
                        Device.BeginInvokeOnMainThread(() => {
                            page.DisplayAlert("Companions", $"{ex.Message}", "Ok");
                        });
                    }
                    return null;
                },
                OnCanLoadMore = () =>
                {
                    return FindCompanions.ShouldLoadMore;
                }
            };
            
            PendingRequests = new InfiniteScrollCollection<Companion>()
            {
                OnLoadMore = async () =>
                {
                    try
                    {
                        await Task.Delay(10);
                        // Same paging scheme as Companions, driven by cleanPending and the
                        // PendingRequest search text.
                        var startIndex = 0;
                        lock (lockCompanion)
                        {
                            if (!cleanPending)
                                startIndex = PendingRequests.Count;
                        }

                        string term = this.PendingRequest ?? string.Empty;
                        term = term.Trim().ToLower();
                        // A failed or short fetch leaves ShouldLoadMore false below, which stops
                        // further page requests for pending requests.
                        var items = await CompanionApi.PendingRequest(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, term, startIndex, PendingRequests.PageSize);
                        lock (lockCompanion)
                        {
                            cleanPending = false;
                        }
                        PendingRequests.ShouldLoadMore = true;
                        if (items == null || items.Count < PendingRequests.PageSize)
                            PendingRequests.ShouldLoadMore = false;
                        return items;

                    }
                    catch (Exception ex)
                    {
                        Device.BeginInvokeOnMainThread(() => {
                            page.DisplayAlert("Pending Requests", $"{ex.Message}", "Ok");
                        });
                    }
                    return null;
                },
                OnCanLoadMore = () =>
                {
                    return PendingRequests.ShouldLoadMore;
                }
            };
            
            Customers = new InfiniteScrollCollection<Companion>()
            {
                OnLoadMore = async () =>
                {
                    try
                    {
                        await Task.Delay(10);
                        // Same paging scheme, driven by cleanCustomers; the start index also
                        // applies to the local store query below.
                        var startIndex = 0;
                        lock (lockCompanion)
                        {
                            if (!cleanCustomers)
                                startIndex = Customers.Count;
                        }
             
                        string term = this.SearchCustomer ?? string.Empty;
                        term = term.Trim().ToLower();
                        bool globalSearch = false;
                        // A leading * or % switches to global search. For example, "*ram" becomes
                        // "ram" with globalSearch true, so names containing "ram" match, while
                        // user id and code still match by prefix.
                        if (term.StartsWith('*') || term.StartsWith('%'))
                        {
                            term = term.TrimStart('*', '%', ' ');
                            globalSearch = true;
                        }
                        List<Companion> companions = null;
                        IEnumerable<_Companion> companionRepo;
                        // The local query matches name, user id or companion code by lowercase
                        // prefix, so "ram" finds "Ramesh" but not "Param" unless the search is
                        // global.
                        if (!globalSearch)
                            companionRepo = await CRMApp.db.Companions.GetAsync(x => x.Name.ToLower().StartsWith(term) || x.UserId.ToLower().StartsWith(term) || x.CompanionCode.ToLower().StartsWith(term));
                        else
                            companionRepo = await CRMApp.db.Companions.GetAsync(x => x.Name.ToLower().Contains(term) || x.UserId.ToLower().StartsWith(term) || x.CompanionCode.ToLower().StartsWith(term));
                        // When the local store has any match, that result is paged in memory:
                        // startIndex 20 with PageSize 20 yields matches 21 to 40, converted to
                        // companion models. Only an empty local result falls through to the
                        // server.
                        if (companionRepo != null && companionRepo.Any())
                        {
                            companions = companionRepo.Skip(startIndex).Take(Customers.PageSize).Select(x => x.ToCompanionModel()).ToList();
                        }
                        else
                        {
                            // The server fallback gets the plain term, or the term with a * put
                            // back for a global search, with the same start index and page size.
                            if (!globalSearch)
                                companions = await CompanionApi.MyCompanions(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, "", "", term, startIndex, Customers.PageSize);
                            else
                                companions = await CompanionApi.MyCompanions(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, "", "", "*"+term, startIndex, Customers.PageSize);
                        }
                        // Marking the list not clean only after the fetch means a failed fetch
                        // leaves the next attempt starting at 0 if the list was clean.
                        lock (lockCompanion)
                        {
                            cleanCustomers = false;
                        }
                        // The balances are merged only into the page being returned, and only when
                        // both outstandings and this page have rows; customers without an
                        // outstanding keep whatever Receivable they already had.
                        if (Outstandings != null && Outstandings.Count > 0 && companions != null && companions.Count > 0)
                        {
                            foreach (var item in Outstandings)
                            {
                                // Customers are matched on Code equal to the outstanding's
                                // BuyerId; if several rows share a code, only the first one on the
                                // page receives the amount.
                                var companion = companions.Where(x => x.Code == item.BuyerId).FirstOrDefault();
                                if (companion != null)
                                {
                                    companion.Receivable = item.PendingAmount;
                                }
                            }
                        }
                        
                        // Paging stops on a null result or a page shorter than PageSize, the same
                        // rule the other lists use.
                        Customers.ShouldLoadMore = true;
                        if (companions == null || companions.Count < Customers.PageSize)
                            Customers.ShouldLoadMore = false;
                        return companions;

                    }
                    catch (Exception ex)
                    {
                        Device.BeginInvokeOnMainThread(() => {
                            page.DisplayAlert("Customers", $"{ex.Message}", "Ok");
                        });
                    }
                    return null;
                },
                OnCanLoadMore = () =>
                {
                    return Customers.ShouldLoadMore;
                }
            };

            // Every user kind loads the first pages of companions and pending requests; each list
            // is cleared first, and that empty count also makes startIndex 0.
            Device.BeginInvokeOnMainThread(async () => {
                if (this.Companions != null)
                    this.Companions.Clear();
                if (this.Companions != null)
                    await this.Companions.LoadMoreAsync();
                
                if (this.PendingRequests != null)
                    this.PendingRequests.Clear();
                
                if (this.PendingRequests != null)
                    await this.PendingRequests.LoadMoreAsync();
            });
            
            // Customers and outstandings load for distributors and salesmen only. Outstandings
            // load first, so the first customer page is built with its balances.
            Device.BeginInvokeOnMainThread(async () => {
                // The short delay lets the first posted load start before this one.
                await Task.Delay(100);
                if (CRMApp.User.UserKind != null)
                {
                    if (CRMApp.User.UserKind.Equals("Distributor", StringComparison.OrdinalIgnoreCase) ||
                        CRMApp.User.UserKind.Equals("Salesman", StringComparison.OrdinalIgnoreCase))
                    {
                        if (Outstandings != null)
                            await this.Outstandings.LoadMoreAsync();
                        if (this.Customers != null)
                            this.Customers.Clear();
                        if (this.Customers != null)
                            await this.Customers.LoadMoreAsync();
                    }
                }
            });
        }
        
        /// <summary>
        /// The finalizer unhooks the position handler and stops listening, as leaving the detail
        /// page does; while the handler is hooked, CrossGeolocator.Current keeps this object alive.
        /// </summary>
        ~MyCompanionsViewModel()
        {
            CrossGeolocator.Current.PositionChanged -= Current_PositionChanged;
            CrossGeolocator.Current.StopListeningAsync().ConfigureAwait(false);
        }
        
        #region Command
        Command detailTabCommand;
        public const string DetailTabCommandPropertyName = "DetailTabCommand";
        [JsonIgnore]
        public Command DetailTabCommand
        {
            get
            {
                return detailTabCommand
                   ?? (detailTabCommand = new Command<object>(async (action) => { await ExecuteDetailTabCommand(action); }));
            }
        }
        
        /// <summary>
        /// Hides both detail panes, then shows the one whose label matches; a label other than
        /// details or location leaves both hidden.
        /// </summary>
        protected async Task ExecuteDetailTabCommand(object o)
        {
            await Task.Delay(10);
            var Detail = o as string;
            DetailsTabVisible = false;
            LocationTabVisible = false;

            if (Detail.Equals("details", StringComparison.OrdinalIgnoreCase))
            {
                DetailsTabVisible = true;
            }

            if (Detail.Equals("location", StringComparison.OrdinalIgnoreCase))
            {
                LocationTabVisible = true;
            }
        }
        
        Command tabCommand;
        public const string TabCommandPropertyName = "TabCommand";

        [JsonIgnore]
        public Command TabCommand
        {
            get
            {
                return tabCommand
                   ?? (tabCommand = new Command<object>(async (action) => { await ExecuteTabCommand(action); }));
            }
        }
        
        /// <summary>
        /// Hides every list pane, then shows the one whose label matches case-insensitively, so
        /// only one pane is visible after a known label.
        /// </summary>
        protected async Task ExecuteTabCommand(object o)
        {
            
            await Task.Delay(10);
            var tab = o as string;
            
            FindTabVisible = false;
            MyCompanionsTabVisible = false;
            MapTabVisible = false;
            RequestTabVisible = false;
            CustomersTabVisible = false;

            if (tab.Equals("find", StringComparison.OrdinalIgnoreCase))
            {
                FindTabVisible = true;
            }
            
            if (tab.Equals("my companions", StringComparison.OrdinalIgnoreCase))
            {
                MyCompanionsTabVisible = true;
            }

            if (tab.Equals("map", StringComparison.OrdinalIgnoreCase))
            {
                MapTabVisible = true;
            }
            
            if (tab.Equals("pending request", StringComparison.OrdinalIgnoreCase))
            {
                RequestTabVisible = true;
            }

            if (tab.Equals("customers", StringComparison.OrdinalIgnoreCase))
            {
                CustomersTabVisible = true;
            }
        }
        #endregion Command
        /// <summary>
        /// Only retailers send companion requests; a missing user kind counts as not a retailer.
        /// </summary>
        public bool CanSendRequest
        {
            get
            {
                if (CRMApp.User.UserKind != null && CRMApp.User.UserKind.Equals("Retailer", StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// The opposite of CanSendRequest, so it is also true when the user kind is null.
        /// </summary>
        public bool CanAddCustomer
        {
            get
            {
                if (CRMApp.User.UserKind != null && CRMApp.User.UserKind.Equals("Retailer", StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Unlike the flags below, this setter raises the change every time, even when the text is
        /// unchanged.
        /// </summary>
        public string LocationButtonText
        {
            get { return locationButtonText; }
            set
            {
                locationButtonText = value;
                this.OnPropertyChanged("LocationButtonText");
            }
        }
        public List<string> DetailTabs { get => detailTabs; set { detailTabs = value; OnPropertyChanged("DetailTabs"); } }
        bool detailsTabVisible;
        List<string> detailTabs;
        
        /// <summary>
        /// Each visibility setter stores the value and raises the change only when the value
        /// actually differs, so repeated writes from the tab commands cause no redundant updates.
        /// </summary>
        public bool DetailsTabVisible
        {
            get => detailsTabVisible;
            set
            {
                if (value != detailsTabVisible)
                {
                    detailsTabVisible = value;
                    this.OnPropertyChanged("DetailsTabVisible");
                }
            }
        }
        bool locationTabVisible;
        public bool LocationTabVisible
        {
            get => locationTabVisible;
            set
            {
                if (value != locationTabVisible)
                {
                    locationTabVisible = value;
                    this.OnPropertyChanged("LocationTabVisible");
                }
            }
        }

        public List<string> Tabs { get => tabs; set { tabs = value; OnPropertyChanged("Tabs"); } }
        List<string> tabs;
        bool findTabVisible;
        
        public bool FindTabVisible
        {
            get => findTabVisible;
            set
            {
                if (value != findTabVisible)
                {
                    findTabVisible = value;
                    this.OnPropertyChanged("FindTabVisible");
                }
            }
        }
        bool myCompanionsTabVisible;
        public bool MyCompanionsTabVisible
        {
            get => myCompanionsTabVisible;
            set
            {
                if (value != myCompanionsTabVisible)
                {
                    myCompanionsTabVisible = value;
                    this.OnPropertyChanged("MyCompanionsTabVisible");
                }
            }
        }

        bool mapTabVisible;
        public bool MapTabVisible
        {
            get => mapTabVisible;
            set
            {
                if (value != mapTabVisible)
                {
                    mapTabVisible = value;
                    this.OnPropertyChanged("MapTabVisible");
                }
            }
        }

        bool requestTabVisible;
        public bool RequestTabVisible
        {
            get => requestTabVisible;
            set
            {
                if (value != requestTabVisible)
                {
                    requestTabVisible = value;
                    this.OnPropertyChanged("RequestTabVisible");
                }
            }
        }
        
        bool customersTabVisible;
        public bool CustomersTabVisible
        {
            get => customersTabVisible;
            set
            {
                if (value != customersTabVisible)
                {
                    customersTabVisible = value;
                    this.OnPropertyChanged("CustomersTabVisible");
                }
            }
        }

        bool companionsVisible;
        public bool CompanionsVisible
        {
            get => companionsVisible;
            set
            {
                if (value != companionsVisible)
                {
                    companionsVisible = value;
                    this.OnPropertyChanged("CompanionsVisible");
                }
            }
        }
        
        string searchCustomer;
        /// <summary>
        /// A real change restarts the debounce: typing "r", "ra", "ram" within 600 ms starts one
        /// reload, for "ram". Setting the same text again does nothing.
        /// </summary>
        public string SearchCustomer
        {
            get => searchCustomer;
            set
            {
                if (value != searchCustomer)
                {
                    searchCustomer = value;
                    this.OnPropertyChanged("SearchCustomer");
                    loadCustomersTimer.Stop();
                    loadCustomersTimer.Start();
                }
            }
        }

        string searchCompanion;
        /// <summary>
        /// Same debounce as SearchCustomer, restarting the timer that reloads Companions.
        /// </summary>
        public string SearchCompanion
        {
            get => searchCompanion;
            set
            {
                if (value != searchCompanion)
                {
                    searchCompanion = value;
                    this.OnPropertyChanged("SearchCompanion");
                    loadCompanionsTimer.Stop();
                    loadCompanionsTimer.Start();
                }
            }
        }

        string findCompanion;
        /// <summary>
        /// Same debounce, feeding the retailer search in FindCompanions.
        /// </summary>
        public string FindCompanion
        {
            get => findCompanion;
            set
            {
                if (value != findCompanion)
                {
                    findCompanion = value;
                    this.OnPropertyChanged("FindCompanion");
                    loadFindCompanionsTimer.Stop();
                    loadFindCompanionsTimer.Start();
                }
            }
        }
        
        string pendingRequest;
        /// <summary>
        /// Same debounce, feeding the PendingRequests search.
        /// </summary>
        public string PendingRequest
        {
            get => pendingRequest;
            set
            {
                if (value != pendingRequest)
                {
                    pendingRequest = value;
                    this.OnPropertyChanged("PendingRequest");
                    loadPendingRequestsTimer.Stop();
                    loadPendingRequestsTimer.Start();
                }
            }
        }

        Companion selectedCompanion;
        /// <summary>
        /// The companion the detail page shows; ExecuteItemTapCommand sets it and LocationUpdate
        /// reads its code.
        /// </summary>
        public Companion SelectedCompanion
        {
            get { return selectedCompanion; }
            set
            {
                if (value != selectedCompanion)
                {
                    selectedCompanion = value;
                    this.OnPropertyChanged("SelectedCompanion");
                }
            }
        }
        
        #region Command
        Command itemTapCommand;
        public const string ItemTapCommandPropertyName = "ItemTapCommand";
        [JsonIgnore]
        public Command ItemTapCommand
        {
            get
            {
                return itemTapCommand
                   ?? (itemTapCommand = new Command<object>(async (o) => { await ExecuteItemTapCommand(o); }));
            }
        }
        
        /// <summary>
        /// Opens the detail page for a tapped companion on the find, my companions or customers
        /// tab; taps on other tabs, or on objects that are not companions, are ignored. Only on the
        /// customers tab does it also set up location tracking for the page.
        /// </summary>
        protected async Task ExecuteItemTapCommand(object o)
        {
            await Task.Delay(10);
            
            if (FindTabVisible || MyCompanionsTabVisible || CustomersTabVisible)
            {
                if (o is Companion)
                {
                    CRM.Helpers.Models.Companion comp = o as CRM.Helpers.Models.Companion;
                    if (comp != null)
                    {
                        SelectedCompanion = comp;
                        // The detail page is built from an option item that carries this view
                        // model, so it binds to the same SelectedCompanion and commands.
                        var page = RootPage.PageForOption(new CompanionDetailOptionItem(this));

                        await this.page.Navigation.PushAsync(page);
                        try
                        {
                            if (CustomersTabVisible)
                            {
                                LocationButtonText = "MARK LOCATION";
                                CompanionDetailPage = page as CompanionDetail;
                                // Removing the handler before adding it keeps one subscription
                                // even when customers are tapped repeatedly.
                                CrossGeolocator.Current.PositionChanged -= Current_PositionChanged;
                                CrossGeolocator.Current.PositionChanged += Current_PositionChanged;
                                // Leaving the detail page lets go of the updates again, so the
                                // geolocator holds neither the handler nor this view model.
                                page.Disappearing += (sender, e) =>
                                {
                                    CrossGeolocator.Current.PositionChanged -= Current_PositionChanged;
                                    CrossGeolocator.Current.StopListeningAsync().ConfigureAwait(false);
                                };

                                if (!CrossGeolocator.Current.IsListening)
                                {
                                    // Listening starts only if it is not already running, with a
                                    // minimum interval of 60 seconds, a minimum distance of 25 and
                                    // no heading.
                                    await CrossGeolocator.Current.StartListeningAsync(TimeSpan.FromSeconds(60), 25, false);
                                }
                                // Cleared so that coordinates from the previously tapped customer
                                // cannot be sent for this one.
                                currentLocation = null;
                                // A null or zero coordinate counts as no stored position. A
                                // customer at 12.97, 77.59 gets a pin at that spot and an UPDATE
                                // LOCATION button; one with no stored values falls through to the
                                // device position.
                                if (SelectedCompanion.Latitude.GetValueOrDefault() != 0 && SelectedCompanion.Longitude.GetValueOrDefault() != 0)
                                {
                                    LocationButtonText = "UPDATE LOCATION";
                                    CompanionDetailPage?.Map.ClearPins();
                                    CompanionDetailPage?.Map.AddPin(SelectedCompanion.Latitude.GetValueOrDefault(), SelectedCompanion.Longitude.GetValueOrDefault(), SelectedCompanion.Name);
                                    currentLocation = new GeoLocation { Latitude = SelectedCompanion.Latitude, Longitude = SelectedCompanion.Longitude };
                                }
                                else if (CrossGeolocator.Current.IsGeolocationEnabled)
                                {
                                    CompanionDetailPage?.Map.ClearPins();
                                    // The device fix is fetched on the main thread without being
                                    // awaited here; when it arrives, it pins the device position
                                    // and becomes the location to send. Errors are ignored,
                                    // leaving currentLocation null.
                                    Device.BeginInvokeOnMainThread(async () => {
                                        try
                                        {
                                        // Waits at most 30 seconds for a fix.
                                        var position = await CrossGeolocator.Current.GetPositionAsync(TimeSpan.FromSeconds(30));
                                        if (position != null)
                                        {
                                            CompanionDetailPage?.Map.ClearPins();
                                            CompanionDetailPage?.Map.AddPin(position.Latitude, position.Longitude, "You are here!");
                                            currentLocation = new GeoLocation { Latitude = position.Latitude, Longitude = position.Longitude };
                                        }
                                        }
                                        catch (Exception)
                                        {
                                        }
                                    });
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
        }
        #endregion Command
        #region Command
        Command dialCommand;
        public const string DialCommandPropertyName = "DialCommand";
        [JsonIgnore]
        public Command DialCommand
        {
            get
            {
                return dialCommand
                   ?? (dialCommand = new Command<object>(async (o) => { await ExecuteDialCommand(o); }));
            }
        }
        
        /// <summary>
        /// Passes the companion's name, cell and phone to the shared dial helper; any other
        /// argument is ignored.
        /// </summary>
        protected async Task ExecuteDialCommand(object o)
        {
            CRM.Helpers.Models.Companion companion = o as CRM.Helpers.Models.Companion;
            if (companion != null)
                await Helpers.Utils.DialCall(page, companion.Name, companion.Cell, companion.Phone);
        }
        #endregion Command
        #region Command
        Command requestCommand;
        public const string RequestCommandPropertyName = "RequestCommand";
        [JsonIgnore]
        public Command RequestCommand
        {
            get
            {
                return requestCommand
                   ?? (requestCommand = new Command<object>(async (o) => { await ExecuteRequestCommand(o); }));
            }
        }
        
        /// <summary>
        /// Retailers send a companion request for the tapped user's id, and distributors map that
        /// user as their customer; other user kinds do nothing. Each outcome, including an
        /// exception, is shown as an alert on the main thread.
        /// </summary>
        protected async Task ExecuteRequestCommand(object o)
        {
            CRM.Helpers.Models.Companion user = o as CRM.Helpers.Models.Companion;
            if (user != null)
            {
                if (CRMApp.User.UserKind != null && CRMApp.User.UserKind.Equals("Retailer", StringComparison.OrdinalIgnoreCase))
                {
                    try
                    {
                        var status = await CompanionApi.SentRequest(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, user.UserId);
                        if (status)
                        {
                            Device.BeginInvokeOnMainThread(async () => {
                                await page.DisplayAlert("Request!", $"Request sent Successful!", "Ok");
                            });
                        }
                        else
                        {
                            Device.BeginInvokeOnMainThread(async () => {
                                await page.DisplayAlert("Request!", $"Unable to send Request, Please try after sometimes!", "Ok");
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                        Device.BeginInvokeOnMainThread(async () => {
                            await page.DisplayAlert("Request!", $"{ex.Message}", "Ok");
                        });
                    }
                }
                if (CRMApp.User.UserKind != null && CRMApp.User.UserKind.Equals("Distributor", StringComparison.OrdinalIgnoreCase))
                {
                    try
                    {
                        // The mapping call gets the user id and an empty second value, and its
                        // boolean result picks the alert text.
                        var status = await CompanionApi.UpdateMapping(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, user.UserId, "");
                        if (status)
                        {
                            Device.BeginInvokeOnMainThread(async () => {
                                await page.DisplayAlert("Request!", $"Customer added to My Customers!", "Ok");
                            });
                        }
                        else
                        {
                            Device.BeginInvokeOnMainThread(async () => {
                                await page.DisplayAlert("Request!", $"Unable to add Customer, Please try after sometimes!", "Ok");
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                        Device.BeginInvokeOnMainThread(async () => {
                            await page.DisplayAlert("Request!", $"{ex.Message}", "Ok");
                        });
                    }
                }
            }
        }

        #endregion
        
        Command refreshCommand;
        public const string RefreshCommandPropertyName = "RefreshCommand";
        [JsonIgnore]
        public Command RefreshCommand
        {
            get
            {
                return refreshCommand
                   ?? (refreshCommand = new Command(async () => { await ExecuteRefreshCommand(); }));
            }
        }
        
        /// <summary>
        /// Reloads only the find or my companions list, whichever is visible; the other tabs are
        /// left as they are. The clear and the load are posted separately, and the clear runs
        /// first, so after it Count is 0 and the reload starts at index 0 whatever the clean flag
        /// says.
        /// </summary>
        protected async Task ExecuteRefreshCommand()
        {
            await Task.Delay(10);
            if (FindTabVisible)
            {
                Device.BeginInvokeOnMainThread(() => {
                    if (this.FindCompanions != null)
                        lock (lockCompanion)
                        {
                            this.FindCompanions.Clear();
                        }
                });
                Device.BeginInvokeOnMainThread(async () => {
                    if (this.FindCompanions != null)
                        await this.FindCompanions.LoadMoreAsync();
                });
            }

            if (MyCompanionsTabVisible)
            {
                Device.BeginInvokeOnMainThread(() => {
                    if (this.Companions != null)
                        lock (lockCompanion)
                        {
                            this.Companions.Clear();
                        }
                });
                Device.BeginInvokeOnMainThread(async () => {
                    if (this.Companions != null)
                        await this.Companions.LoadMoreAsync();
                });
            }
        }
        
        Command actionCommand;
        public const string ActionCommandPropertyName = "ActionCommand";
        [JsonIgnore]
        public Command ActionCommand
        {
            get
            {
                return actionCommand
                   ?? (actionCommand = new Command<object>(async (action) => { await ExecuteActionCommand(action); }));
            }
        }
        
        /// <summary>
        /// Handles only the LocationUpdate action; a null or other string returns without doing
        /// anything.
        /// </summary>
        protected async Task ExecuteActionCommand(object o)
        {
            
            await Task.Delay(100);
            var action = o as string;
            if (action == null)
                return;
            if (action.Equals("LocationUpdate", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    if (currentLocation != null)
                    {
                        // The progress overlay stays up until the finally block dismisses it,
                        // whatever the outcome.
                        CrossHUD.Current.Show("Updating...", -1);
                        // Sends the selected companion's code with longitude before latitude, in
                        // that order. Both values are read with .Value, which every path that sets
                        // currentLocation fills.
                        var status = await CompanionApi.UpdateLocation(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, CRMApp.User.Workspace, SelectedCompanion?.CompanionCode, currentLocation.Longitude.Value, currentLocation.Latitude.Value);
                        if (status)
                        {
                            // Only a true status is reported; a false status closes the overlay
                            // without an alert.
                            await page.DisplayAlert("Geo Location", $"Location updated successful!", "Ok");
                        }
                    }
                    else
                    {
                        await page.DisplayAlert("Geo Location", $"Nothing to update!", "Ok");
                    }
                }
                catch (Exception ex)
                {
                    CrossHUD.Current.Dismiss();
                    await page.DisplayAlert("Geo Location", $"{ex.Message}", "Ok");
                }
                finally { CrossHUD.Current.Dismiss(); }
            }
        }

        /// <summary>
        /// Called by CrossGeolocator while the handler is hooked. When no location is held yet, the
        /// first reported position is pinned on the detail map and becomes the location to send.
        /// </summary>
        private void Current_PositionChanged(object sender, PositionEventArgs e)
        {
            if (currentLocation == null)
            {
                CompanionDetailPage?.Map.ClearPins();
                CompanionDetailPage?.Map.AddPin(e.Position.Latitude, e.Position.Longitude, "You have moved to here!");
                currentLocation = new GeoLocation { Latitude = e.Position.Latitude, Longitude = e.Position.Longitude };
            }
            if (currentLocation.Latitude != e.Position.Latitude && currentLocation.Longitude != e.Position.Longitude)
            {
                CompanionDetailPage?.Map.ClearPins();
                CompanionDetailPage?.Map.AddPin(e.Position.Latitude, e.Position.Longitude, "You have moved to here!");
                currentLocation = new GeoLocation { Latitude = e.Position.Latitude, Longitude = e.Position.Longitude };
            }
        }



        /// <summary>
        /// Pops the detail navigation stack back to its root on the main thread, then goes to the
        /// dashboard unless the navigation page already shows it; with only one page on the stack
        /// it goes straight to the dashboard. The result is true in every case.
        /// </summary>
        private async Task<bool> MoveBack()
        {
            var rootPage = Xamarin.Forms.Application.Current.MainPage as RootPage;
            if (rootPage != null)
            {
                var nav = rootPage.Detail as NavigationPage;
                // The count is checked before the loop is posted, and the loop checks it again
                // after each pop, so it stops with exactly one page left.
                if (rootPage.Detail.Navigation.NavigationStack.Count > 1)
                {
                    Device.BeginInvokeOnMainThread(async () => {
                        while (rootPage.Detail.Navigation.NavigationStack.Count > 1)
                        {
                            await rootPage.Detail.Navigation.PopAsync();
                        }

                        if (nav != null && !(nav.CurrentPage is CRM.Pages.Dashboard))
                        {
                            rootPage.NavigateTo(new DashboardOptionItem());
                        }
                    });
                }
                else
                {
                    rootPage.NavigateTo(new DashboardOptionItem());
                }
            }
            return await Task.FromResult(true);
        }

        /// <summary>
        /// Returns false in every case.
        /// </summary>
        public bool OnBackButtonPressed()
        {
            return false;
        }
    }
}
