/*
 * Backs a two-tab screen of received payments and sent collection links, each a paged list fetched
 * from the payment API with the signed-in user's workspace and credentials. The constructor builds
 * both lists and loads their first pages on the main thread. After every load, HasPayments or
 * HasLinks is recomputed for the view. The tab command toggles which list is visible, while
 * refresh reloads the list named by CurrentPaymentTab. The action command either opens the page
 * for creating a link or emails a chosen link signed with the sender's name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CRM.Extensions;
using CRM.Helpers.Models;
using CRM.Pages;
using CRM.Repositories;
using CRM.Services.Api;
using CRM.Shared;
using CRM.Shared.InfiniteScrolling;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace CRM.ViewModels
{
	public class PaymentInViewModel : BindableObject
    {
        Page page;

        public PaymentInViewModel(Page page)
        {
            this.page = page;
            // Receipts start visible and links hidden, matching the initial value of
            // CurrentPaymentTab.
            PaymentTabVisible = true;
            LinkTabVisible = false;

            PaymentTabs = new List<string> { "RECEIPTS", "COLLECTION LINKS" };
            // CurrentPaymentTab chooses what RefreshCommand reloads; it starts on receipts and
            // follows the tab chosen on the tab strip, whose selection is bound to it.
            CurrentPaymentTab = "RECEIPTS";

            // No PageSize is set here, so the collection's own default governs both the request
            // size and the end-of-data check.
            Payments = new InfiniteScrollCollection<BankPayment>
            {
                OnLoadMore = async () =>
                {
                    try
                    {
                        // The offset is the count already loaded, so each call asks for the page
                        // that follows what is held.
                        var pi = await PaymentApi.Receipts(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, this.Payments.Count(), this.Payments.PageSize);

                        // ShouldLoadMore is switched on after each successful fetch and off again
                        // when the page is null or shorter than PageSize, so it tracks only the
                        // latest response.
                        this.Payments.ShouldLoadMore = true;
                        if (pi == null || pi.Count < this.Payments.PageSize)
                        {
                            this.Payments.ShouldLoadMore = false;
                        }

                        return pi;
                    }
                    catch (Exception exc)
                    {
                        // The alert is posted to the main thread and not awaited, so the loader
                        // returns null at once with ShouldLoadMore unchanged.
                        Device.BeginInvokeOnMainThread(() => {
                            page.DisplayAlert("Receipts", $"Exception Loading Receipts: \r\n{exc.Message}", "Ok");
                        });
                    }
                    return null;
                },
                OnCanLoadMore = () =>
                {
                    return this.Payments.ShouldLoadMore;
                },
                OnAfterLoadMore = () =>
                {
                    // After each load, the empty-state flag is recomputed on the main thread from
                    // the item count, so zero items makes it false.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        HasPayments = this.Payments.Count > 0;
                    });
                }
            };
            Links = new InfiniteScrollCollection<PaymentLinks>
            {
                OnLoadMore = async () =>
                {
                    try
                    {
                        // Uses the same offset paging as receipts, applied to the links already
                        // sent.
                        var pi = await PaymentApi.LinksSent(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, this.Links.Count(), this.Links.PageSize);

                        this.Links.ShouldLoadMore = true;
                        if (pi == null || pi.Count < this.Links.PageSize)
                        {
                            Links.ShouldLoadMore = false;
                        }
                        return pi;
                    }
                    catch (Exception exc)
                    {
                        Device.BeginInvokeOnMainThread(() => {
                            page.DisplayAlert("Links", $"Exception Loading Links: \r\n{exc.Message}", "Ok");
                        });
                    }
                    return null;
                },
                OnCanLoadMore = () =>
                {
                    return this.Links.ShouldLoadMore;
                },
                OnAfterLoadMore = () =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        HasLinks = this.Links.Count > 0;
                    });
                }
            };

            // Receipts load before links, and both run on the main thread, so collection changes
            // happen there.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Payments.LoadMoreAsync();
                await Links.LoadMoreAsync();
            });
        }

        /// <summary>
        /// Starts true, so it reads as having payments until the first receipts load replaces it;
        /// the setter notifies only on change.
        /// </summary>
        bool hasPayments = true;
        public bool HasPayments
        {
            get => hasPayments;
            set
            {
                if (value != hasPayments)
                {
                    hasPayments = value;
                    OnPropertyChanged(nameof(HasPayments));
                }
            }
        }

        bool hasLinks = true;
        public bool HasLinks
        {
            get => hasLinks;
            set
            {
                if (value != hasLinks)
                {
                    hasLinks = value;
                    OnPropertyChanged(nameof(HasLinks));
                }
            }
        }

        public InfiniteScrollCollection<BankPayment> Payments { get; private set; }
        public InfiniteScrollCollection<PaymentLinks> Links { get; private set; }

        #region Command: TabCommand
        Command tabCommand;
        public const string TabCommandPropertyName = "TabCommand";
        public Command TabCommand => tabCommand ?? (tabCommand = new Command(async (action) => await ExecuteTabCommand(action)));

        protected async Task ExecuteTabCommand(object o)
        {
            await Task.Delay(10);

            var showing = o as string;
            if (string.IsNullOrEmpty(showing))
                return;

            // Both flags are cleared first so at most one tab shows, and a title matching neither
            // hides both. These setters raise a change notice even when the value is unchanged.
            PaymentTabVisible = false;
            LinkTabVisible = false;

            if (showing.Equals("receipts", StringComparison.OrdinalIgnoreCase))
                PaymentTabVisible = true;
            if (showing.Equals("collection links", StringComparison.OrdinalIgnoreCase))
                LinkTabVisible = true;
        }
        #endregion

        List<string> paymentTabs;
        public List<string> PaymentTabs
        {
            get => paymentTabs;
            set
            {
                paymentTabs = value;
                OnPropertyChanged(nameof(PaymentTabs));
            }
        }

        string currentPaymentTab;
        public string CurrentPaymentTab
        {
            get => currentPaymentTab;
            set
            {
                currentPaymentTab = value;
                OnPropertyChanged(nameof(CurrentPaymentTab));
            }
        }

        bool paymentTabVisible;
        public bool PaymentTabVisible
        {
            get => paymentTabVisible;
            set
            {
                paymentTabVisible = value;
                OnPropertyChanged(nameof(PaymentTabVisible));
            }
        }
        bool linkTabVisible;
        public bool LinkTabVisible
        {
            get => linkTabVisible;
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

        Command itemTapCommand;
        public const string ItemTapCommandPropertyName = "ItemTapCommand";
        public Command ItemTapCommand => itemTapCommand ?? (itemTapCommand = new Command(async (o) => await ExecuteItemTapCommand(o)));

        protected async Task ExecuteItemTapCommand(object o)
        {
            await Task.Run(() =>
            {
            });
        }

        Command refreshCommand;
        public const string RefreshCommandPropertyName = "RefreshCommand";
        public Command RefreshCommand => refreshCommand ?? (refreshCommand = new Command(async () => await ExecuteRefreshCommand()));

        protected async Task ExecuteRefreshCommand()
        {
            await Task.Delay(10);

            // The list to reload is chosen from CurrentPaymentTab ignoring case, so "RECEIPTS"
            // clears and reloads receipts from offset zero; any other value reloads nothing.
            if (CurrentPaymentTab.Equals("receipts", StringComparison.OrdinalIgnoreCase))
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    Payments.Clear();
                    await Payments.LoadMoreAsync();
                });
            }
            if (CurrentPaymentTab.Equals("collection links", StringComparison.OrdinalIgnoreCase))
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    Links.Clear();
                    await Links.LoadMoreAsync();
                });
            }
        }

        Command actionCommand;
        public const string ActionCommandPropertyName = "ActionCommand";
        public Command ActionCommand => actionCommand ?? (actionCommand = new Command(async (action) => await ExecuteActionCommand(action)));

        protected async Task ExecuteActionCommand(object o)
        {
            await Task.Delay(100);

            // A "NewLink" string opens the link-creation page, if RootPage returns one for
            // SendPaymentLink, and sets its title before it is pushed.
            if (o is string && (o as string).Equals("NewLink", StringComparison.OrdinalIgnoreCase))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    var modal = RootPage.PageForType(typeof(SendPaymentLink));
                    if (modal != null)
                    {
                        modal.Title = "Create Payment Link";
                        page.Navigation.PushAsync(modal);
                    }
                });
            }
            // A PaymentLinks item is shared by email only when it has a URL. The amount is printed
            // with two decimals, so 1250.5 appears as 1250.50.
            if (o is PaymentLinks)
            {
                var link = o as PaymentLinks;

                var url = link.Url;
                if (url != null && !string.IsNullOrEmpty(url))
                {
                    try
                    {
                        // The sender's name comes from a companion lookup for the current user.
                        // Any exception from the lookup or from composing the email, a null
                        // companion included, is caught and shown in an alert.
                        var companion = await CompanionApi.CompanionByUsername(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, CRMApp.User.Workspace);
                        DependencyService.Get<CRM.Services.IFileSystem>().SendEmail(null, string.Empty, $"Payment Link By: {companion.Name}", $"Dear {link.Buyer}\n\nPayment link: {link.Url}\n\nfor INR {link.Amount:0.00}\n\nThanking you,\nFor, {companion.Name}\n\nPowered By: SAMPLE SYSTEMS (https://vendor.example)");
                    }
                    catch (Exception exc)
                    {
                        Device.BeginInvokeOnMainThread(() => {
                            page.DisplayAlert("Exception Sharing Link", $"{exc.Message}", "Ok");
                        });
                    }
                }
            }
        }

    }

}
