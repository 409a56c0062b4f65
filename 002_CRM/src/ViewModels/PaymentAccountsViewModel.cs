/*
 * Drives a two-tab screen of payment accounts and receipt accounts. Each tab is a paged list
 * fetched from the payment API with the signed-in user's workspace and credentials. The
 * constructor builds both lists, loads their first pages on the main thread and, in the
 * background, deletes old synced orders from the local database. The two visibility flags set by
 * the tab command decide which list the refresh and add commands act on. The page passed in is
 * kept for alerts, popups and navigation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CRM.Helpers.Models;
using CRM.Pages;
using CRM.Services.Api;
using CRM.Shared.InfiniteScrolling;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xam.Plugin;
using CRM.Repositories;

namespace CRM.ViewModels
{
	public class PaymentAccountsViewModel : BindableObject
    {
        Page page;

        object lockObj = new object { };

        public PaymentAccountsViewModel(Page page)
        {
            this.page = page;

            // ExecuteTabCommand compares its parameter with titles like these ignoring case, so
            // "PAYMENT ACCOUNTS" selects the payment list.
            AccountTabs = new List<string> { "PAYMENT ACCOUNTS", "RECEIPT ACCOUNTS" };

            // Only the payment list starts visible; ReceiptAccountsVisible keeps its false default
            // until the tab command changes it.
            PaymentAccountsVisible = true;

            PaymentAccounts = new InfiniteScrollCollection<PaymentAccount>
            {
                PageSize=50,
                OnLoadMore = async () =>
                {
                    try
                    {
                        // The offset is the number of items already held and the size is PageSize.
                        // With 50 per page, the first call asks for items 0 to 49 and the next for
                        // items 50 to 99.
                        var pi = await PaymentApi.PaymentAccounts(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, "Payment", PaymentAccounts.Count(), this.PaymentAccounts.PageSize);
                        // A null or short page ends paging: 37 items back against a PageSize of 50
                        // turns ShouldLoadMore off, which OnCanLoadMore then reports.
                        if (pi == null || pi.Count < this.PaymentAccounts.PageSize)
                        {
                            PaymentAccounts.ShouldLoadMore = false;
                        }
                        return pi;
                    }
                    catch (Exception exc)
                    {
                        // On failure the error is shown and null is returned, leaving
                        // ShouldLoadMore as it was.
                        await page.DisplayAlert("Payment Accounts", $"{exc.Message}", "Ok");
                    }
                    return null;
                },
                OnCanLoadMore = () =>
                {
                    return this.PaymentAccounts.ShouldLoadMore;
                }
            };

            ReceiptAccounts = new InfiniteScrollCollection<PaymentAccount>
            {
                PageSize=50,
                OnLoadMore = async () =>
                {
                    try
                    {
                        var accounts = await PaymentApi.PaymentAccounts(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, "Receipt", ReceiptAccounts.Count(), this.ReceiptAccounts.PageSize);
                        // ShouldLoadMore is set on every successful fetch and cleared only when
                        // the page is short, so it reflects the latest response alone.
                        this.ReceiptAccounts.ShouldLoadMore = true;
                        if (accounts == null || accounts.Count < this.PaymentAccounts.PageSize)
                        {
                            ReceiptAccounts.ShouldLoadMore = false;
                        }
                        return accounts;
                    }
                    catch (Exception exc)
                    {
                        await page.DisplayAlert("Receipt Accounts", $"{exc.Message}", "Ok");
                    }
                    return null;
                },
                OnCanLoadMore = () =>
                {
                    return this.ReceiptAccounts.ShouldLoadMore;
                }
            };

            // Both first pages load on the main thread one after the other, and receipts start
            // only once payments have finished.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await PaymentAccounts.LoadMoreAsync();
                await ReceiptAccounts.LoadMoreAsync();
            });

            // Cleanup runs off the UI thread and the returned task is discarded, so nothing waits
            // on it.
            _ = Task.Factory.StartNew(async () =>
            {
                // Picks orders that are not drafts and are synced, dated at or before midnight
                // fifteen days ago; with today the 20th, the cutoff is the start of the 5th.
                var orders = await CRMApp.db.Orders.QueryAsync(x => x.IsDraft == false && x.Sync == true && x.OrderDate <= System.DateTime.Today.AddDays(-15));
                if (orders != null)
                {
                    await CRMApp.db.Orders.RemoveAsync(orders);
                }
            });
        }

        public InfiniteScrollCollection<PaymentAccount> PaymentAccounts { get; private set; }

        public InfiniteScrollCollection<PaymentAccount> ReceiptAccounts { get; private set; }

        #region Command: TabCommand
        Command tabCommand;
        public const string TabCommandPropertyName = "TabCommand";
        public Command TabCommand => tabCommand ?? (tabCommand = new Command(async (action) => await ExecuteTabCommand(action)));

        protected async Task ExecuteTabCommand(object o)
        {
            // The parameter must be a non-empty string or the method returns without touching the
            // flags.
            await Task.Delay(10);

            var showing = o as string;
            if (string.IsNullOrEmpty(showing))
                return;

            // Both flags are cleared first so at most one list shows; a title matching neither
            // leaves both hidden.
            PaymentAccountsVisible = false;
            ReceiptAccountsVisible = false;

            if (showing.Equals("payment accounts", StringComparison.OrdinalIgnoreCase))
                PaymentAccountsVisible = true;
            if (showing.Equals("receipt accounts", StringComparison.OrdinalIgnoreCase))
                ReceiptAccountsVisible = true;
        }
        #endregion

        List<string> accountTabs;
        public List<string> AccountTabs
        {
            get => accountTabs;
            set
            {
                accountTabs = value;
                OnPropertyChanged(nameof(AccountTabs));
            }
        }

        bool paymentAccountsVisible = false;
        public bool PaymentAccountsVisible
        {
            get => paymentAccountsVisible;
            set
            {
                // The change notice fires only on a real change, so setting the same value twice
                // raises nothing the second time.
                if (value != paymentAccountsVisible)
                {
                    paymentAccountsVisible = value;
                    OnPropertyChanged(nameof(PaymentAccountsVisible));
                }
            }
        }

        bool receiptAccountsVisible = false;
        public bool ReceiptAccountsVisible
        {
            get => receiptAccountsVisible;
            set
            {
                if (value != receiptAccountsVisible)
                {
                    receiptAccountsVisible = value;
                    OnPropertyChanged(nameof(ReceiptAccountsVisible));
                }
            }
        }

        Command itemTapCommand;
        public const string ItemTapCommandPropertyName = "ItemTapCommand";
        public Command ItemTapCommand => itemTapCommand ?? (itemTapCommand = new Command(async (o) => await ExecuteItemTapCommand(o)));

        protected async Task ExecuteItemTapCommand(object o)
        {
            await Task.Delay(10);
            // Taps on anything but a PaymentAccount are ignored; the reset popup gets the tapped
            // account and is pushed without being awaited.
            var item = o as PaymentAccount;
            if (item != null)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    page.Navigation.PushPopupAsync(new PaymentAccountReset(item));
                });
            }
        }

        Command refreshCommand;
        public const string RefreshCommandPropertyName = "RefreshCommand";
        public Command RefreshCommand => refreshCommand ?? (refreshCommand = new Command(async () => await ExecuteRefreshCommand()));

        protected async Task ExecuteRefreshCommand()
        {
            await Task.Delay(10);

            // Each visible list is cleared and reloaded from offset zero on the main thread. The
            // payment list also turns ShouldLoadMore back on, because a short earlier page would
            // have switched it off.
            if (PaymentAccountsVisible)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    PaymentAccounts.Clear();
                    PaymentAccounts.ShouldLoadMore = true;
                    await PaymentAccounts.LoadMoreAsync();
                });
            }

            if (ReceiptAccountsVisible)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    ReceiptAccounts.Clear();
                    await ReceiptAccounts.LoadMoreAsync();
                });
            }
        }
        Command actionCommand;
        public const string ActionCommandPropertyName = "ActionCommand";
        public Command ActionCommand => actionCommand ?? (actionCommand = new Command(async (action) => await ExecuteActionCommand(action)));

        protected async Task ExecuteActionCommand(object o)
        {
            await Task.Delay(100);

            var action = o as string;
            if (action == null)
                return;

            // "AddAccount" opens the setup popup for the visible list and waits until that popup
            // completes the TaskCompletionSource it was handed. It then refreshes, so if the
            // source is never completed, no refresh happens.
            if (PaymentAccountsVisible && action.Equals("AddAccount", StringComparison.OrdinalIgnoreCase))
            {
                var tcs = new TaskCompletionSource<bool>();
                Device.BeginInvokeOnMainThread(() =>
                {
                    page.Navigation.PushPopupAsync(new PaymentAccountSetup(tcs));
                });
                await tcs.Task;
                RefreshCommand.Execute(null);
            }

            if (ReceiptAccountsVisible && action.Equals("AddAccount", StringComparison.OrdinalIgnoreCase))
            {
                var tcs = new TaskCompletionSource<bool>();
                Device.BeginInvokeOnMainThread(() =>
                {
                    page.Navigation.PushPopupAsync(new ReceiptAccountSetup(tcs));
                });
                await tcs.Task;
                RefreshCommand.Execute(null);
            }
        }

        Command contextMenuCommand;
        public const string ContextMenuCommandPropertyName = "ContextMenuCommand";
        public Command ContextMenuCommand => contextMenuCommand ?? (contextMenuCommand = new Command(async (action) => await ExecuteContextMenuCommand(action)));

        protected async Task ExecuteContextMenuCommand(object o)
        {
            await Task.Delay(10);

            // The parameter must be an object array of at least two entries whose first is the
            // View the menu is anchored to; the second entry is not read here.
            var parameters = o as object[];
            if (parameters != null && parameters.Length > 1)
            {
                if (parameters[0] is View item)
                {
                    var menu = new PopupMenu
                    {
                        ItemsSource = new List<string> { "Menu1", "Menu2", "Menu3" }
                    };
                    menu.OnItemSelected += (selectedMenuName) => {
                        QueueSelectedMenu(selectedMenuName);
                    };
                    menu?.ShowPopup(item);
                }
            }
        }

        /// <summary>
        /// Posts an alert naming the chosen menu entry to the main thread without awaiting it.
        /// </summary>
        void QueueSelectedMenu(string selectedMenuName)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                page.DisplayAlert("Selected", selectedMenuName, "Ok");
            });
        }
    }
}
