/*
 * Lists past manual receipts and sent payment links under two tabs, each paged from the server
 * through its own infinite-scroll collection. Both lists load once when the view model is built.
 * Whenever the page appears again, the visible tab's list is replaced starting from offset zero,
 * and the shared cleanSearch flag tells the next loader to start there. TabCommand switches which
 * list is visible and RefreshCommand reloads the list named by CurrentTab. ActionCommand either
 * opens the page for creating a receipt or a payment link, depending on the visible tab, or, when
 * given a link, fetches the user's name and hands an email carrying that link to the platform's
 * file-system service.
 */
using CRM.Helpers;
using CRM.Helpers.Models;
using CRM.Pages;
using CRM.Services;
using CRM.Services.Api;
using CRM.Shared.InfiniteScrolling;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CRM.ViewModels
{
    public class ReceiptsViewModel : BindableObject
    {
        private Page page;
        /// <summary>
        /// Shared by both lists: set just before a replace so the next load starts at offset 0
        /// rather than at the current count, and cleared by whichever loader runs first.
        /// </summary>
        private bool cleanSearch;

        public ReceiptsViewModel(Page page)
        {
            this.page = page;

            ReceiptTabVisible = true;
            LinkTabVisible = false;

            // Tab captions; TabCommand and RefreshCommand compare against these words ignoring
            // case.
            Tabs = new List<string> { "RECEIPTS", "COLLECTION LINKS" };
            CurrentTab = "RECEIPTS";

            Receipts = new InfiniteScrollCollection<BankPayment>
            {
                OnLoadMore = async () =>
                {
                    try
                    {
                        int index = Receipts.Count;
                        // During a replace the old items are still counted, so the offset is
                        // forced back to 0 to fetch the first page again.
                        if (cleanSearch)
                        {
                            index = 0;
                        }
                        cleanSearch = false;
                        string workspace = CRMApp.User.Workspace;
                        string username = CRMApp.User.Username;
                        string password = CRMApp.User.Password;
                        var items = await PaymentApi.ManualReceipts(workspace, username, password, index, Receipts.PageSize);
                        Receipts.ShouldLoadMore = true;
                        // A null or short page ends paging, so OnCanLoadMore stops asking once the
                        // server runs out.
                        if (items == null || items.Count < Receipts.PageSize)
                        {
                            Receipts.ShouldLoadMore = false;
                        }
                        return items;
                    }
                    catch (Exception exception)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            page.DisplayAlert("Receipts", $"Exception Loading Receipts: \r\n{exception.Message}", "Ok");
                        });
                    }

                    // After a failure the loader adds nothing, and the alert above has told the
                    // user why.
                    return null;
                },
                OnCanLoadMore = () => { return Receipts.ShouldLoadMore; },
                OnAfterLoadMore = () => {
                    // The empty-state flag follows the count after every load, including a load
                    // that failed.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        HasReceipts = Receipts.Count > 0;
                    });
                }
            };

            Links = new InfiniteScrollCollection<PaymentLinks>
            {
                OnLoadMore = async () =>
                {
                    try
                    {
                        // Same offset rule as the receipts loader, sharing the same cleanSearch
                        // flag.
                        int index = Links.Count;
                        if (cleanSearch)
                        {
                            index = 0;
                        }
                        cleanSearch = false;
                        string workspace = CRMApp.User.Workspace;
                        string username = CRMApp.User.Username;
                        string password = CRMApp.User.Password;
                        var items = await PaymentApi.LinksSent(workspace, username, password, index, Links.PageSize);
                        Links.ShouldLoadMore = true;
                        if (items == null || items.Count < Links.PageSize)
                        {
                            Links.ShouldLoadMore = false;
                        }
                        return items;
                    }
                    catch (Exception exception)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            page.DisplayAlert("Links", $"Exception Loading Links: \r\n{exception.Message}", "Ok");
                        });
                    }

                    return null;
                },
                OnCanLoadMore = () => { return Links.ShouldLoadMore; },
                OnAfterLoadMore = () => {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        HasLinks = Links.Count > 0;
                    });
                }
            };

            // Each time the page shows again, OnAppearing refreshes the visible list; the
            // finalizer below detaches this handler.
            if (this.page != null)
            {
                this.page.Appearing += OnAppearing;
            }

            // Receipts load first and links only after that, so both tabs have data before either
            // is opened.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Receipts.LoadMoreAsync();
                await Links.LoadMoreAsync();
            });
        }
        ~ReceiptsViewModel()
        {
            if (page != null)
            {
                page.Appearing -= OnAppearing;
            }
        }
        /// <summary>
        /// Only the visible tab is reloaded, which picks up a receipt or link created on a page
        /// pushed from here.
        /// </summary>
        void OnAppearing(object sender, EventArgs e)
        {
            if (ReceiptTabVisible)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    cleanSearch = true;
                    await Receipts.ReplaceAsync();
                });
            }
            if (LinkTabVisible)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    cleanSearch = true;
                    await Links.ReplaceAsync();
                });
            }
        }

        /// <summary>
        /// Starts true so the empty-state view stays hidden until a load shows the list really is
        /// empty.
        /// </summary>
        private bool hasReceipts = true;
        public bool HasReceipts
        {
            get { return hasReceipts; }
            set
            {
                if (value == hasReceipts)
                    return;

                hasReceipts = value;
                OnPropertyChanged(nameof(HasReceipts));

            }
        }

        private bool hasLinks = true;
        public bool HasLinks
        {
            get { return hasLinks; }
            set
            {
                if (value == hasLinks)
                    return;

                hasLinks = value;
                OnPropertyChanged(nameof(HasLinks));

            }
        }

        public InfiniteScrollCollection<BankPayment> Receipts { get; private set; }
        public InfiniteScrollCollection<PaymentLinks> Links { get; private set; }

        public const string TabCommandPropertyName = "TabCommand";
        Command tabCommand;
        public Command TabCommand
        {
            get
            {
                return tabCommand ?? (tabCommand = new Command(async (action) => await ExecuteTabCommand(action)));
            }
        }
        /// <summary>
        /// Both tabs are hidden first, so a caption that matches neither leaves no list visible;
        /// CurrentTab is not changed here.
        /// </summary>
        protected async Task ExecuteTabCommand(object o)
        {
            await Task.Delay(10);

            var action = o as string;
            if (string.IsNullOrEmpty(action))
                return;

            ReceiptTabVisible = false;
            LinkTabVisible = false;

            if (action.Equals("receipts", StringComparison.CurrentCultureIgnoreCase))
            {
                ReceiptTabVisible = true;
            }

            if (action.Equals("collection links", StringComparison.CurrentCultureIgnoreCase))
            {
                LinkTabVisible = true;
            }
        }

        private List<string> tabs;
        public List<string> Tabs
        {
            get { return tabs; }
            set
            {
                tabs = value;
                OnPropertyChanged(nameof(Tabs));
            }
        }

        private string currentTab;
        public string CurrentTab
        {
            get { return currentTab; }
            set
            {
                currentTab = value;
                OnPropertyChanged(nameof(CurrentTab));
            }
        }

        private bool receiptTabVisible;
        public bool ReceiptTabVisible
        {
            get { return receiptTabVisible; }
            set
            {
                receiptTabVisible = value;
                OnPropertyChanged(nameof(ReceiptTabVisible));
            }
        }

        private bool linkTabVisible;
        public bool LinkTabVisible
        {
            get { return linkTabVisible; }
            set
            {
                linkTabVisible = value;
                OnPropertyChanged(nameof(LinkTabVisible));
            }
        }

        public bool BankDetailsConfigured
        {
            get
            {
                return true;
            }
        }

        public const string ItemTapCommandPropertyName = "ItemTapCommand";
        Command itemTapCommand;
        public Command ItemTapCommand
        {
            get
            {
                return itemTapCommand ?? (itemTapCommand = new Command(async (o) => await ExecuteItemTapCommand(o)));
            }
        }
        protected async Task ExecuteItemTapCommand(object o)
        {
            await Task.Run(() =>
            {

            });
        }

        public const string RefreshCommandPropertyName = "RefreshCommand";
        Command refreshCommand;
        public Command RefreshCommand
        {
            get
            {
                return refreshCommand ?? (refreshCommand = new Command(async () => await ExecuteRefreshCommand()));
            }
        }
        /// <summary>
        /// Clear empties the list so its count, and with it the next offset, is 0, and the load
        /// below then fetches the first page again.
        /// </summary>
        protected async Task ExecuteRefreshCommand()
        {
            await Task.Delay(10);

            if (CurrentTab.Equals("receipts", StringComparison.CurrentCultureIgnoreCase))
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    Receipts.Clear();
                    await Receipts.LoadMoreAsync();
                });
            }

            if (CurrentTab.Equals("collection links", StringComparison.CurrentCultureIgnoreCase))
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    Links.Clear();
                    await Links.LoadMoreAsync();
                });
            }
        }

        public const string ActionCommandPropertyName = "ActionCommand";
        Command actionCommand;
        public Command ActionCommand
        {
            get
            {
                return actionCommand ?? (actionCommand = new Command(async (action) => await ExecuteActionCommand(action)));
            }
        }
        protected async Task ExecuteActionCommand(object o)
        {
            await Task.Delay(100);

            // "ReceiptOrLink" opens the page that creates an item for the visible tab; when
            // neither tab is visible nothing happens.
            if (o is string action && action.Equals("ReceiptOrLink", StringComparison.CurrentCultureIgnoreCase))
            {
                if (ReceiptTabVisible)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        var receiptPage = RootPage.PageForType(typeof(Pages.Receipt));
                        if (receiptPage != null)
                        {
                            receiptPage.Title = "Receipt";
                            page.Navigation.PushAsync(receiptPage);
                        }
                    });
                    return;
                }
                else if (LinkTabVisible)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        var sendPaymentLinkPage = RootPage.PageForType(typeof(Pages.SendPaymentLink));
                        if (sendPaymentLinkPage != null)
                        {
                            sendPaymentLinkPage.Title = "Create Payment Link";
                            page.Navigation.PushAsync(sendPaymentLinkPage);
                        }
                    });
                    return;
                }
            }
            // A tapped link is shared only when it has a non-empty Url.
            if (o is PaymentLinks)
            {
                var link = o as PaymentLinks;
                if (link.Url is string url && !string.IsNullOrEmpty(url))
                {
                    try
                    {
                        // Fetches the user's companion record so its Name can sign the message.
                        var companion = await CompanionApi.CompanionByUsername(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, CRMApp.User.Workspace);
                        // The email greets the link's buyer, gives the Url and the amount
                        // formatted to two decimals, and is signed with the companion's name.
                        DependencyService.Get<IFileSystem>().SendEmail(null, string.Empty, $"Payment Link By: {companion.Name}", $"Dear {link.Buyer}\n\nPayment link: {link.Url}\n\nfor INR {link.Amount:0.00}\n\nThanking you,\nFor, {companion.Name}\n\nPowered By: SAMPLE SYSTEMS CO. (https://vendor.example)");
                    }
                    catch (Exception exception)
                    {
                        // Failures in the lookup or the send are shown in an alert and nothing is
                        // sent.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            page.DisplayAlert("Exception Sharing Link", $"{exception.Message}", "Ok");
                        });
                        return;
                    }
                }
            }
        }
    }
}
