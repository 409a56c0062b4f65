/*
 * Backs a prescriptions screen with two paged lists: orders fetched through OrderApi.RxOrders, and
 * the items of whichever order is selected. The constructor sets the OnLoadMore and OnCanLoadMore
 * callbacks of both InfiniteScrollCollection instances, then queues the first orders load on the
 * main thread. Tapping an order sets SelectedOrder, whose setter queues a load of OrderItems, and
 * then pushes the prescription preview page. RefreshCommand clears the orders and loads them
 * again. The CanLoadMore flag is shared between the item loader and its OnCanLoadMore check, and
 * lockObj is taken around clearing the items.
 */
using CRM.Helpers;
using CRM.Helpers.Models;
using CRM.Pages;
using CRM.Services.Api;
using CRM.Shared.InfiniteScrolling;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CRM.ViewModels
{
    public class PrescriptionsViewModel : BindableObject
    {
        /// <summary>
        /// The page given to the constructor, used to push new pages and to show error alerts from
        /// both loaders.
        /// </summary>
        private Page page;
        /// <summary>
        /// Threshold for the orders loader: a reply with fewer rows than this ends paging.
        /// </summary>
        const int PageSize = 50;
        public InfiniteScrollCollection<ZenvoVoOrder> Orders { get; private set; }
        public InfiniteScrollCollection<ZenvoVoOrderItem> OrderItems { get; private set; }

        public static readonly BindableProperty IsBusyProperty =
        BindableProperty.Create(nameof(IsBusy), typeof(bool), typeof(OrdersViewModel), false);
        public bool IsBusy
        {
            get { return (bool)GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }

       
        /// <summary>
        /// Backing field read by the item loader each time it runs.
        /// </summary>
        ZenvoVoOrder selectedOrder;
        public ZenvoVoOrder SelectedOrder {
            get {
                return selectedOrder;
            }
            set {
                // Only a different order raises the change and starts an item load, so setting the
                // same order again does not refetch its items.
                if (value != selectedOrder) {
                    selectedOrder = value;
                    OnPropertyChanged("SelectedOrder");
                    // The load is queued on the main thread, not awaited, so the setter returns
                    // before the items arrive; the loader reads SelectedOrder when it runs.
                    Device.BeginInvokeOnMainThread(async () => {
                        await OrderItems.LoadMoreAsync();
                    });
                }
            }
        }

        Command itemTapCommand;
        /// <summary>
        /// Only read by the order items collection, whose loader clears and refetches; it turns
        /// false once an order's items have come, so reaching their end does not load them again.
        /// </summary>
        bool CanLoadMore = true;
        public const string ItemTapCommandPropertyName = "ItemTapCommand";
        public Command ItemTapCommand {
            get {
                // Created on first read and cached, so every later read returns the same Command.
                return itemTapCommand ?? (itemTapCommand = new Command(async (o) => await ExecuteItemTapCommand(o)));
            }
        }
        /// <summary>
        /// The order is pushed to the preview even when the tapped object is not an ZenvoVoOrder, in
        /// which case the page gets a null parameter.
        /// </summary>
        protected async Task ExecuteItemTapCommand(object o) {
            await Task.Delay(10);
            var order = (o as ZenvoVoOrder);
            // A null or non-order tap keeps the current selection.
            if (order != null) {
                SelectedOrder = order;
            }

            Device.BeginInvokeOnMainThread(() => {
                // The order is handed to the preview page as the single element of Params.
                page.Navigation.PushAsync(RootPage.PageForOption(new PrescriptionPreviewOptionItem() { Params = new object[] { order } }));
            });
        }
        Command refreshCommand;
        public const string RefreshCommandPropertyName = "RefreshCommand";
        public Command RefreshCommand {
            get {
                return refreshCommand ?? (refreshCommand = new Command(async () => await ExecuteRefreshCommand()));
            }
        }
        protected async Task ExecuteRefreshCommand() {

            await Task.Delay(10);
            Device.BeginInvokeOnMainThread(async () => {
                CanLoadMore = true;
                // Clearing first brings Orders.Count to zero, so the loader sends offset 0 and
                // starts from the first page.
                Orders.Clear();
                await Orders.LoadMoreAsync();
            });
        }

        Command actionCommand;
        public const string ActionCommandPropertyName = "ActionCommand";
        public Command ActionCommand {
            get {
                return actionCommand ?? (actionCommand = new Command<object>(async (action) => await ExecuteActionCommand(action)));
            }
        }
        protected async Task ExecuteActionCommand(object o) {
            await Task.Delay(100);
            var action = (o as String);
            if (action != null) {
                if (action.Equals("FreshOrder", StringComparison.OrdinalIgnoreCase)) {
                    
                }
            }
        }
        /// <summary>
        /// Taken around clearing OrderItems before each item fetch.
        /// </summary>
        object lockObj = new object();

        public PrescriptionsViewModel(Page page)
        {
            this.page = page;
            Orders = new InfiniteScrollCollection<ZenvoVoOrder>
            {
                OnLoadMore = async () =>
                {
                    try
                    {
                        var user = CRMApp.User;
                        var workspace = user.Workspace;
                        var username = user.Username;
                        var password = user.Password;
                        // load the next page
                        List<ZenvoVoOrder> order_list = await OrderApi.RxOrders(workspace, username, password, null, "", Orders.Count, Orders.PageSize);
                        // Paging is switched on and then off again for a null reply or one shorter
                        // than PageSize: 50 rows keeps it on, 30 rows ends it.
                        Orders.ShouldLoadMore = true;
                        if (order_list == null || order_list.Count < PageSize) {
                            Orders.ShouldLoadMore = false;
                        }
                        if (order_list != null && order_list.Count > 0) {
                            foreach (var o in order_list) {
                                // Orders with no IsSeen value are given false, while true and
                                // false values are kept as they came.
                                if (o.IsSeen == null) {
                                    o.IsSeen = false;
                                }
                            }
                        }
                        return order_list;
                    }
                    catch (Exception ex)
                    {
                        // The error message is shown in an alert on the main thread, and the
                        // loader then returns null.
                        Device.BeginInvokeOnMainThread(() => {
                            page.DisplayAlert("Orders", $@"{ex.Message}", "Ok");
                        });
                    }
                    return null;
                },
                OnCanLoadMore = () => {
                    return Orders.ShouldLoadMore;
                }
            };

            OrderItems = new InfiniteScrollCollection<ZenvoVoOrderItem> {
                OnLoadMore = async () => {
                    try {
                        var user = CRMApp.User;
                        var workspace = user.Workspace;
                        var username = user.Username;
                        var password = user.Password;
                        // load the next page
                        var order = SelectedOrder;
                        // With no selected order nothing is fetched and the current item list is
                        // left as it is.
                        if (order == null) {
                            return null;
                        }
                        // Items are cleared before each fetch, so the list holds only the selected
                        // order's items, not those of the previous order.
                        lock (lockObj) {
                            OrderItems.Clear();
                        }
                        // Always asks for offset 0 and up to 100 items of the order identified by
                        // its seller id, customer id and order number.
                        List<ZenvoVoOrderItem> order_item_list = await OrderApi.RxOrderItems(workspace, username, password, order.SellerId, order.CustId, order.OrderNumber, "", 0, 100);
                        // These are all the items asked for, so reaching their end asks for no more.
                        CanLoadMore = false;
                        if (order_item_list != null && order_item_list.Count > 0) {
                            foreach (var o in order_item_list) {
                                // Each item keeps a reference to the order it belongs to.
                                o.Order = order;
                            }
                        }
                        return order_item_list;
                    }
                    catch (Exception ex) {
                        Device.BeginInvokeOnMainThread(() => {
                            page.DisplayAlert("Order Items", $@"{ex.Message}", "Ok");
                        });
                    }
                    return null;
                },
                OnCanLoadMore = () => {
                    return CanLoadMore;
                }
            };
            // Only the orders are loaded here; items load only once an order is selected.
            Device.BeginInvokeOnMainThread (async () => {
                await Orders.LoadMoreAsync();
            });
        }
    }
}
