/*
 * Builds the data behind a dashboard page and handles its taps. The constructor sets up two paged
 * lists (top stats and prescription orders), fixes which payment and delivery tiles show for
 * salesmen, and then, on a background continuation, loads the weekly order summary, the first
 * pages of both lists and, for some app packages, a rotating set of promotions. All UI-bound work
 * is marshalled back with Device.BeginInvokeOnMainThread. Visibility flags and chart data are
 * exposed as bindable properties that raise change notifications. Commands turn a string parameter
 * or a tapped item into page navigation, a support email or call, or opening a promotion link.
 */
namespace CRM.ViewModels
{
    using System;
    using System.Net.Http;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    using Xamarin.Forms;
    using Microcharts;
    using Android.Text;
    using SkiaSharp;

    using CRM.CrossDevice;
    using CRM.Helpers;
    using CRM.Helpers.Models;
    using CRM.Services.Api;
    using CRM.Pages;
    using CRM.Services;
    using CRM.Shared.InfiniteScrolling;

    public class DashboardViewModel : BindableObject
    {
        /// <summary>
        /// Page used for alerts and navigation pushes by the chart getter and every command
        /// handler.
        /// </summary>
        Page page;

        public DashboardViewModel(Page page)
        {
            this.page = page;

            // Pages through top stats 20 at a time, using the current item count as the offset, so
            // the second call asks for items 20 to 39.
            TopStats = new InfiniteScrollCollection<TopStats>
            {
                PageSize = 20,
                OnLoadMore = async () =>
                {
                    IEnumerable<TopStats> items = null;

                    try
                    {
                        var fromDate = DateTime.Today.AddDays(-7);
                        var toDate = DateTime.Today;

                        bool topstatVisible = false;
                        // The report window is the last seven days up to today, recomputed on
                        // every page load. The empty string is passed through unchanged.
                        var list = await OrderApi.TopStats(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password,
                                                           fromDate, toDate,
                                                           CRMApp.User.UserKind, "", TopStats.Count, TopStats.PageSize);

                        // Paging stops once a page comes back null or short. For example, 20 items
                        // keep paging going, while 13 end it.
                        TopStats.ShouldLoadMore = true;
                        if (list == null || list.Count < TopStats.PageSize)
                            TopStats.ShouldLoadMore = false;

                        // The section shows if earlier pages already added items or this page has
                        // any. It stays hidden only while both are empty.
                        if (TopStats.Count > 0)
                        {
                            topstatVisible = true;
                        }
                        if (list != null && list.Count > 0)
                        {
                            topstatVisible = true;
                        }

                        TopStatsVisible = topstatVisible;

                        // Any exception leaves items null. The collection then receives null for
                        // this page, and ShouldLoadMore keeps whatever value it had before the
                        // failure.
                        items = list;
                    }
                    catch
                    {
                    }

                    return items;
                },
                OnCanLoadMore = () =>
                {
                    return TopStats.ShouldLoadMore;
                }
            };

            // Same paging scheme as TopStats, applied to prescription orders fetched with RxOrders
            // at offset Count and size PageSize.
            Prescriptions = new InfiniteScrollCollection<ZenvoVoOrder>
            {
                PageSize = 20,
                OnLoadMore = async () =>
                {
                    IEnumerable<ZenvoVoOrder> items = null;

                    try
                    {
                        // Without a logged-in user nothing is requested and the page result is
                        // null.
                        if (CRMApp.User == null) return null;
                        var fromDate = DateTime.Today.AddDays(-7);
                        var toDate = DateTime.Today;

                        bool visible = false;
                        // The false flag and empty string are passed through to RxOrders
                        // unchanged.
                        var list = await OrderApi.RxOrders(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password,
                                                           false, "", Prescriptions.Count, Prescriptions.PageSize);

                        Prescriptions.ShouldLoadMore = true;
                        if (list == null || list.Count < Prescriptions.PageSize)
                            Prescriptions.ShouldLoadMore = false;
                        items = list;

                        if (Prescriptions.Count > 0)
                        {
                            visible = true;
                        }
                        if (list != null && list.Count > 0)
                        {
                            visible = true;
                        }

                        PrescriptionsVisible = visible;
                    }
                    catch
                    {
                    }
                    return items;


               },
                OnCanLoadMore = () =>
                {
                    return Prescriptions.ShouldLoadMore;
                }
            };

            // Salesmen get deliveries instead of payments. Every other user kind keeps the
            // defaults, which are payments shown and deliveries hidden.
            if (CRMApp.User != null)
            {
                if (CRMApp.User.UserKind != null && CRMApp.User.UserKind.Equals("Salesman", StringComparison.OrdinalIgnoreCase))
                {
                    PaymentsVisible = false;
                    DeliveriesVisible = true;
                }
            }

            // The loads below start about 100 ms after construction on a task continuation, off
            // the UI thread. That is why each one posts its work to the main thread.
            Task.Delay(100).ContinueWith(t =>
            {
                if (CRMApp.User != null)
                {
                    if (CRMApp.User.UserKind != null)
                    {
                        // Only distributors and retailers load the order summary and the two paged
                        // lists. Other kinds go straight on to the promotions check.
                        if (CRMApp.User.UserKind.Equals("Distributor", StringComparison.OrdinalIgnoreCase) ||
                            CRMApp.User.UserKind.Equals("Retailer", StringComparison.OrdinalIgnoreCase))
                        {
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                try
                                {
                                    var fromDate = DateTime.Today.AddDays(-7);
                                    var toDate = DateTime.Today;
                                    // Requests up to 100 summary rows from offset 0 for the same
                                    // seven-day window.
                                    var items = await OrderApi.OrderSummary(
                                        CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, fromDate, toDate, CRMApp.User.UserKind, "", 0, 100);

                                    if (items != null)
                                    {
                                        // Today's row is matched by exact DateTime equality, so a
                                        // summary whose Date carries a time of day is not matched.
                                        TodaySummary = items.Where(x => x.Date == DateTime.Today).FirstOrDefault();

                                        if (TodaySummary != null)
                                        {
                                            // The distributor orders tile appears when today's row
                                            // has any orders or any taken count.
                                            if (TodaySummary.OrderCount != 0 || TodaySummary.TakenCount != 0)
                                                DistributorOrdersVisible = true;
                                        }

                                        List<OrderSummary> items1 = new List<OrderSummary>();
                                        // Builds one row per calendar day, from seven days ago
                                        // through today inclusive, which is eight rows. Days
                                        // missing from the response get OrderCount 0, so the chart
                                        // has no gaps.
                                        for (DateTime date = fromDate; date <= toDate; date = date.AddDays(1))
                                        {
                                            var item = items.Where(x => x.Date == date).FirstOrDefault();
                                            var o = new OrderSummary { Date = date, OrderCount = 0 };
                                            if (item != null)
                                            {
                                                o.OrderCount = item.OrderCount;
                                            }
                                            items1.Add(o);
                                        }

                                        DailyOrders = items1;
                                        if (DailyOrders != null && DailyOrders.Count > 0)
                                        {
                                            // The chart shows only if some day has orders or a
                                            // pending count. The rows built above copy only
                                            // OrderCount, so in practice this depends on orders
                                            // alone.
                                            if (DailyOrders.Where(x => (x.OrderCount > 0) || (x.PendingCount > 0)).Any())
                                            {
                                                OrderChartVisible = true;
                                            }
                                        }
                                    }
                                }
                                catch (Exception e)
                                {

                                }
                            });

                            /// Top Stats 
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                // Awaited one after the other, so prescriptions start loading only
                                // after the first top-stats page finishes.
                                await TopStats.LoadMoreAsync();
                                await Prescriptions.LoadMoreAsync();
                            });
                        }
                    }
                }

                string package = CrossDeviceInfo.Current.PackageName;
                // Promotions are fetched only when the installed package name is one of this fixed
                // set.
                if (package == "in.prompt.rajkotlive" ||
                    package == "in.prompt.suratlive" ||
                    package == "in.prompt.jodhpurlive" ||
                    package == "in.prompt.livechemist" ||
                    package == "in.prompt.amrelilive" ||
                    package == "in.prompt.livecommerce"
                )
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        try
                        {
                            var w = Xamarin.Forms.Application.Current.MainPage.Width;
                            var h = Xamarin.Forms.Application.Current.MainPage.Height;

                            var items = await MiscApi.Promotions(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password);
                            // A null response hides the banner and clears the list. An empty
                            // non-null list still sets PromotionVisible to true.
                            if (items != null)
                            {
                                Promotions = items;
                                PromotionVisible = true;
                            }
                            else
                            {
                                Promotions = null;
                                PromotionVisible = false;
                            }
                        }
                        catch (Exception e)
                        {

                        }
                    });
                }
            });
        }

        /// <summary>
        /// Bound by the view for infinite scrolling. It is created once in the constructor and
        /// never replaced.
        /// </summary>
        public InfiniteScrollCollection<TopStats> TopStats { get; private set; }

        public InfiniteScrollCollection<ZenvoVoOrder> Prescriptions { get; private set; }


        /// <summary>
        /// Starts true. The setter raises a change only when the value actually differs.
        /// </summary>
        public bool AlvoTorVisible
        {
            get { return alvoTorVisible; }
            set
            {
                if (value != alvoTorVisible)
                {
                    alvoTorVisible = value;
                    OnPropertyChanged("AlvoTorVisible");
                }
            }
        }
        bool alvoTorVisible = true;

        public bool PromotionVisible
        {
            get { return promotionVisible; }
            set
            {
                if (value != promotionVisible)
                {
                    promotionVisible = value;
                    OnPropertyChanged("PromotionVisible");
                }
            }
        }
        bool promotionVisible = false;

        /// <summary>
        /// Replacing the list with a different instance starts a five-second timer that rotates
        /// CurrentPromotion. Assigning the same instance does nothing.
        /// </summary>
        public List<Promotion> Promotions
        {
            get { return promotions; }
            set
            {
                if (value != promotions)
                {
                    promotions = value;
                    OnPropertyChanged("Promotions");
                    Device.StartTimer(TimeSpan.FromSeconds(5), () =>
                    {
                        try
                        {
                            // Returning false stops the timer. This happens when there are fewer
                            // than two promotions, since there is nothing to rotate.
                            if (promotions == null || promotions.Count < 2)return false;

                            int indexOf = 0;
                            // With no current promotion the start index is 0, so the first tick
                            // shows the second item. A current item not found in the list gives
                            // IndexOf -1, so the tick shows the first item.
                            if (CurrentPromotion != null)
                            {
                                indexOf = promotions.IndexOf(CurrentPromotion);
                            }
                            indexOf += 1;
                            // Wraps around. With three promotions and index 2 current, 3 is out of
                            // range, so the first promotion is shown next.
                            if (indexOf < promotions.Count)
                            {
                                CurrentPromotion = promotions[indexOf];
                            }
                            else
                            {
                                CurrentPromotion = promotions[0];
                            }
                        }
                        catch (Exception e)
                        {
                            // Any exception during a tick stops the rotation for good. Otherwise
                            // returning true schedules the next tick.
                            return false;
                        }
                        return true;
                    });
                }
            }
        }
        List<Promotion> promotions;

        /// <summary>
        /// Raises a change only when the value is a different object, so the view updates once per
        /// rotation step.
        /// </summary>
        public Promotion CurrentPromotion
        {
            get { return currentPromotion; }
            set
            {
                if (value != currentPromotion)
                {
                    currentPromotion = value;
                    OnPropertyChanged("CurrentPromotion");
                }
            }
        }
        Promotion currentPromotion;

        /// <summary>
        /// Always raises a change, even when the same value is assigned again.
        /// </summary>
        public OrderSummary TodaySummary
        {
            get
            {
                return todaySummary;
            }
            set
            {
                todaySummary = value;
                OnPropertyChanged("TodaySummary");
            }
        }
        OrderSummary todaySummary;

        /// <summary>
        /// Setting this also raises DailyOrderChart, because that chart is rebuilt from this list
        /// on every read.
        /// </summary>
        public List<OrderSummary> DailyOrders
        {
            get
            {
                return dailyOrders;
            }
            set
            {
                dailyOrders = value;
                OnPropertyChanged("DailyOrders");
                OnPropertyChanged("DailyOrderChart");
            }
        }
        List<OrderSummary> dailyOrders;

        /// <summary>
        /// Builds a new line chart on each get, one point per entry in DailyOrders. It returns null
        /// when there is no data or when building fails.
        /// </summary>
        public Microcharts.Chart DailyOrderChart
        {
            get
            {
                try
                {
                    if (DailyOrders == null)
                        return null;
                    List<Microcharts.ChartEntry> entries = new List<ChartEntry>();
                    foreach (var e in DailyOrders)
                    {
                        // The label is the two-digit day of the month. A null OrderCount plots as
                        // 0.
                        var l = $"{e.Date:dd}";
                        var c = SKColors.Black;
                        SKColors.Black.WithAlpha(180);
                        var entry = new ChartEntry(e.OrderCount ?? 0)
                        {
                            ValueLabel = $"{e.OrderCount:0}", TextColor = c,
                            Label = l, 
                            Color = c.WithAlpha(225)
                        };

                        entries.Add(entry);
                    }

                    var chart = new LineChart { 
                        Entries = entries, 
                        LineMode = Microcharts.LineMode.Straight,
                        PointMode = Microcharts.PointMode.Circle,
                        PointSize = 20,
                        BackgroundColor = SKColors.Transparent
                    };

                    return chart;
                }
                catch (Exception ex)
                {
                    // A failure while building is shown to the user as an alert on the main
                    // thread. The getter then returns null.
                    Device.BeginInvokeOnMainThread(() => {
                        page.DisplayAlert("DailyOrderChart", ex.Message, "Ok");
                    });
                }
                return null;
            }
        }

        /// <summary>
        /// The visibility setters from here down always raise a change, even when the value is
        /// unchanged.
        /// </summary>
        public bool DistributorOrdersVisible
        {
            get { return distributorOrdersVisible; }
            set
            {
                distributorOrdersVisible = value;
                OnPropertyChanged("DistributorOrdersVisible");
            }
        }
        bool distributorOrdersVisible;

        public bool OrderChartVisible
        {
            get { return orderChartVisible; }
            set
            {
                orderChartVisible = value;
                OnPropertyChanged("OrderChartVisible");
            }
        }
        bool orderChartVisible;

        /// <summary>
        /// Set by each top-stats page load from the counts described in the constructor.
        /// </summary>
        public bool TopStatsVisible
        {
            get { return topStatsVisible;}
            set
            {
                topStatsVisible = value;
                OnPropertyChanged("TopStatsVisible");
            }
        }
        bool topStatsVisible;

        /// <summary>
        /// Set by each prescriptions page load in the same way.
        /// </summary>
        public bool PrescriptionsVisible
        {
            get { return prescriptionsVisible; }
            set
            {
                prescriptionsVisible = value;
                OnPropertyChanged("PrescriptionsVisible");
            }
        }
        bool prescriptionsVisible;

        /// <summary>
        /// Heading for the same seven-day window. It shows the start's two-digit day, then today's
        /// day and abbreviated month name.
        /// </summary>
        public string OrderText
        {
            get
            {
                var fromDate = DateTime.Today.AddDays(-7);
                var toDate = DateTime.Today;
                return $"Top Orders {fromDate:dd}-{toDate:dd MMM}";
            }
        }

        /// <summary>
        /// Starts true and is turned off in the constructor for salesmen.
        /// </summary>
        public bool PaymentsVisible
        {
            get { return paymentsVisible; }
            set
            {
                paymentsVisible = value;
                OnPropertyChanged("PaymentsVisible");
            }
        }
        bool paymentsVisible = true;

        /// <summary>
        /// Starts false and is turned on in the constructor for salesmen.
        /// </summary>
        public bool DeliveriesVisible
        {
            get { return deliveriesVisible; }
            set
            {
                deliveriesVisible = value;
                OnPropertyChanged("DeliveriesVisible");
            }
        }
        bool deliveriesVisible;


        /// <summary>
        /// Created on first read and cached in actionCommand. The parameter is expected to be an
        /// action name string.
        /// </summary>
        public Command ActionCommand
        {
            get { return actionCommand ?? (actionCommand = new Command(async (action) => await ExecuteActionCommand(action))); }
        }
        public const string ActionCommandPropertyName = "ActionCommand";
        Command actionCommand;

        /// <summary>
        /// Matches the lower-cased parameter against fixed action names. A null or non-string
        /// parameter becomes empty, matches no case and does nothing.
        /// </summary>
        protected async Task ExecuteActionCommand(object o)
        {
            // The short delay makes the rest of the handler run asynchronously after the tap
            // returns.
            await Task.Delay(10);
            var v = (o as string);
            v = v ?? string.Empty;
            v = v.ToLowerInvariant();

            switch (v)
            {
                case "emailsupport":
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        try
                        {
                            var fs = DependencyService.Get<IFileSystem>();
                            // Despite its name, the value is a string. The support email is sent
                            // only when it is non-empty.
                            var zipFileBytes = await fs.BackupDatabase();
                            if (!string.IsNullOrEmpty(zipFileBytes))
                                fs.SendEmail(zipFileBytes, null, "Support Request", null);
                        }
                        catch (Exception e)
                        {
                            
                        }
                    });

                    break;
                case "callsupport":
                    // The support numbers are passed as one semicolon-separated string for
                    // DialCall to handle.
                    await Utils.DialCall(page, "Support", "5550100000;5550100001", null);
                    break;
                case "freshorder":
                    {
                        try
                        {
                            // When a minimum version is stored in settings, ordering is blocked
                            // for older app versions. Version compares parts numerically, so 1.2.0
                            // is lower than 1.10.0 and gets blocked.
                            string version = CrossSettings.Current.GetValueOrDefault("App.MinVersion", "", null);
                            if (!string.IsNullOrEmpty(version))
                            {
                                Version value1 = new Version(version);
                                Version value2 = new Version(CrossDeviceInfo.Current.AppVersion);
                                if (value2 < value1)
                                {
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        page.DisplayAlert("Locked", "You need to Update this App to Proceed for Ordering!", "Ok");
                                    });
                                    // Returning here skips the navigation below, so the user stays
                                    // on the dashboard.
                                    return;
                                }

                            }
                        }
                        catch (Exception e)
                        {
                        }

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            page.Navigation.PushAsync(RootPage.PageForOption(new FreshOrderOptionItem()));
                        });
                    }
                    break;
                case "orders":
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            page.Navigation.PushAsync(RootPage.PageForOption(new OrdersOptionItem()));
                        });
                    }
                    break;
                case "invoices":
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            page.Navigation.PushAsync(RootPage.PageForOption(new InvoicesOptionItem()));
                        });
                    }
                    break;
                case "payment":
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            page.Navigation.PushAsync(RootPage.PageForOption(new PaymentOptionItem()));
                        });
                    }
                    break;
                case "deliveries":
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // A null user throws inside the try and is swallowed. The finally
                            // block still dismisses the progress indicator.
                            try
                            {
                                CrossHUD.Current.Show("Opening ...");
                                // Each user kind opens its own deliveries page. Any other kind
                                // pushes nothing.
                                if (CRMApp.User.UserKind != null && CRMApp.User.UserKind.Equals("Distributor", StringComparison.OrdinalIgnoreCase))
                                {
                                    page.Navigation.PushAsync(RootPage.PageForOption(new DeliveriesOutboundOptionItem()));
                                }
                                if (CRMApp.User.UserKind != null && CRMApp.User.UserKind.Equals("Salesman", StringComparison.OrdinalIgnoreCase))
                                {
                                    page.Navigation.PushAsync(RootPage.PageForOption(new DeliveriesOutboundResourceOptionItem()));
                                }
                                if (CRMApp.User.UserKind != null && CRMApp.User.UserKind.Equals("Retailer", StringComparison.OrdinalIgnoreCase))
                                {
                                    page.Navigation.PushAsync(RootPage.PageForOption(new DeliveriesInboundOptionItem()));
                                }
                            }
                            catch (Exception e)
                            {
                            }
                            finally
                            {
                                // PushAsync is not awaited, so the indicator is dismissed as soon
                                // as navigation starts, not when the page appears.
                                CrossHUD.Current.Dismiss();
                            }

                        });
                    }
                    break;
                case "alvotor":
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        var p = RootPage.PageForOption(new AlvoTorOptionItem());
                        page.Navigation.PushAsync(p);
                    });
                    break;
                case "catalog":
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        var p = RootPage.PageForOption(new CatalogOptionItem());
                        page.Navigation.PushAsync(p);
                    });
                    break;
            }
        }

        /// <summary>
        /// Lazily created, like ActionCommand.
        /// </summary>
        public Command ItemTapCommand
        {
            get { return itemTapCommand ?? (itemTapCommand = new Command(async (o) => await ExecuteItemTapCommand(o))); }
        }
        public const string ItemTapCommandPropertyName = "ItemTapCommand";
        Command itemTapCommand;
        /// <summary>
        /// Opens a preview for a tapped prescription order, passed as the only element of Params.
        /// Any other tapped object is ignored.
        /// </summary>
        protected async Task ExecuteItemTapCommand(object o)
        {
            await Task.Delay(10);
            var m = o as ZenvoVoOrder;
            if (m != null)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    page.Navigation.PushAsync(RootPage.PageForOption(new PrescriptionPreviewOptionItem() { Params = new object[] { m } }));
                });
            }
        }


        /// <summary>
        /// Lazily created, like the other commands.
        /// </summary>
        public Command PromotionTappedCommand
        {
            get { return promotionTappedCommand ?? (promotionTappedCommand = new Command(async (o) => await ExecutePromotionTappedCommand(o))); }
        }
        public const string PromotionTappedCommandPropertyName = "PromotionTappedCommand";
        Command promotionTappedCommand;
        /// <summary>
        /// Opens the tapped promotion's Url. A null or malformed Url makes the Uri constructor
        /// throw, which is caught, so nothing happens.
        /// </summary>
        protected async Task ExecutePromotionTappedCommand(object o)
        {
            await Task.Delay(10);
            var m = o as Promotion;
            if (m != null)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        Device.OpenUri(new Uri(m.Url));
                    }
                    catch(Exception e)
                    {
                    }
                });
            }
        }
    }
}
