/*
 * Drives an orders screen with two tabs: server orders, fetched in pages of 50 and offset by how
 * many are already loaded, and local drafts, built from the device database by grouping draft or
 * unsynced rows by supplier and buyer. Picking an order through SelectedOrder loads its items and
 * companion, and a tap opens a detail page that gets this view model. RepeatOrder copies the
 * loaded items into new local draft rows, which the drafts query then picks up. The constructor
 * starts the first loads of both lists on the main thread and, in the background, deletes old
 * synced rows. Commands mostly hand UI and navigation work to the main thread.
 */
using System;
using System.Collections.Generic;
using CRM.Shared.InfiniteScrolling;
using Xamarin.Forms;
using CRM.Helpers.Models;
using CRM.Services.Api;
using System.Threading.Tasks;
using CRM.Pages;
using System.Linq;
using CRM.Extensions;
using CRM.Repositories;
using static CRM.CRMApp;
using CRM.Models;
using Xam.Plugin;
using Order = CRM.Helpers.Models.Order;
using Product = CRM.Helpers.Models.Product;

namespace CRM.ViewModels
{
    public class OrdersViewModel : BindableObject
    {
        private Page page;

        /// <summary>
        /// Bindable backing store for IsBusy; its default is false.
        /// </summary>
        public static readonly BindableProperty IsBusyProperty =
        BindableProperty.Create(
            nameof(IsBusy), typeof(bool),
            typeof(OrdersViewModel),
            default(bool));

        #region ObservableCollection, Properties & Bindable Properties
        /// <summary>
        /// Server orders for the Orders tab, filled by its OnLoadMore page by page.
        /// </summary>
        public InfiniteScrollCollection<Order> Orders { get; private set; }
        /// <summary>
        /// Items of SelectedOrder only; each load replaces the whole list instead of adding to it.
        /// </summary>
        public InfiniteScrollCollection<OrderItem> OrderItems { get; private set; }
        /// <summary>
        /// Local drafts shown on the Draft tab, grouped one entry per supplier and buyer pair.
        /// </summary>
        public InfiniteScrollCollection<Order> DraftOrders { get; private set; }
        /// <summary>
        /// Updated after every load of Orders, on the main thread, so a binding can switch between
        /// the list and an empty state.
        /// </summary>
        public bool HasOrders
        {
            get
            {
                return hasOrders;
            }
            set
            {
                if (value != hasOrders)
                {
                    hasOrders = value;
                    OnPropertyChanged(nameof(HasOrders));
                }
            }
        }

        /// <summary>
        /// Updated after every load of DraftOrders, on the main thread, as HasOrders is for Orders.
        /// </summary>
        public bool HasDrafts
        {
            get
            {
                return hasDrafts;
            }
            set
            {
                if (value != hasDrafts)
                {
                    hasDrafts = value;
                    OnPropertyChanged(nameof(HasDrafts));
                }
            }
        }

        public bool IsBusy
        {
            get
            {
                return (bool)GetValue(IsBusyProperty);
            }
            set
            {
                SetValue(IsBusyProperty, value);
            }
        }

        /// <summary>
        /// Lock taken around the clearing of OrderItems in its OnLoadMore.
        /// </summary>
        private object lockObj = new object();
        /// <summary>
        /// Both flags start true, so they read as having content until the first load reports a
        /// count.
        /// </summary>
        private bool hasOrders = true;
        private bool hasDrafts = true;
        #endregion

        #region Constructor
        public OrdersViewModel(Page page)
        {
            this.page = page;
            // Tab captions in display order; the tab state itself is kept by OrdersTabVisible and
            // DraftTabVisible.
            OrderTabs = new List<string>(){
                    "ORDERS","DRAFT"
                };
            // Through the setter this also sets DraftTabVisible to false, so the Orders tab starts
            // as the only one shown.
            OrdersTabVisible = true;

            // Paging works by offset: each call asks for PageSize rows after Orders.Count. With 50
            // rows loaded the next request skips 50; a reply of 30 rows, fewer than 50, or a null
            // reply sets ShouldLoadMore to false and paging stops.
            Orders = new InfiniteScrollCollection<Order>
            {
                PageSize = 50,
                OnLoadMore = async () =>
                {
                    try
                    {
                        string userkind = "";
                        if (CRMApp.User.UserKind != null && CRMApp.User.UserKind.Equals("Retailer", StringComparison.OrdinalIgnoreCase))
                        {
                            userkind = "";
                        }
                        // Credentials and workspace are read from CRMApp.User on every call, so a
                        // user change is seen on the next page load.
                        var orders = await OrderApi.Orders(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, userkind, Orders.Count, Orders.PageSize);
                        if (orders == null || orders.Count < Orders.PageSize)
                        {
                            Orders.ShouldLoadMore = false;
                        }
                        return orders;
                    }
                    catch (Exception ex)
                    {
                        // On failure the error text is shown and null is returned; ShouldLoadMore
                        // is left as it was.
                        await page.DisplayAlert("Orders", $"{ex.Message}", "Ok");
                    }
                    return null;
                },
                OnCanLoadMore = () =>
                {
                    // Paging continues only while the last reply was a full page.
                    return Orders.ShouldLoadMore;
                },
                OnAfterLoadMore = () =>
                {
                    // The flag is set through the main thread because bindings read it, and
                    // OnAfterLoadMore may run off it.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        HasOrders = Orders.Count > 0;
                    });
                }
            };

            // No PageSize is set here, since one API call returns all items of an order.
            OrderItems = new InfiniteScrollCollection<OrderItem>
            {
                OnLoadMore = async () =>
                {
                    try
                    {
                        // With no order selected nothing is loaded and the list is left unchanged.
                        if (SelectedOrder == null)
                            return null;

                        // The keys are copied before the await, so they stay those of the order
                        // selected when the load started.
                        var supplierId = SelectedOrder.SupplierId;
                        var buyerId = SelectedOrder.BuyerId;
                        var orderNumber = SelectedOrder.OrderNumber;
                        lock (lockObj)
                        {
                            // Old items are cleared first so the new order's items do not join the
                            // previous order's.
                            OrderItems.Clear();
                        }
                        DeliveryOption = null;

                        var orderItems = await OrderApi.OrderItems(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, supplierId, buyerId, orderNumber);
                        // An order's items come in one call, so reaching their end asks for no more.
                        OrderItems.ShouldLoadMore = false;
                        if (orderItems != null && orderItems.Count > 0)
                        {
                            foreach (var item in orderItems)
                            {
                                // DeliveryOption is taken from the first item that has one; it was
                                // cleared above, so another order's value does not stay.
                                if (string.IsNullOrEmpty(DeliveryOption))
                                    DeliveryOption = item.DeliveryOption;
                                // Each item gets a reference to its parent order, so bindings on
                                // an item can reach order data.
                                item.Order = SelectedOrder;
                            }
                        }

                        return orderItems;
                    }
                    catch (Exception ex)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            page.DisplayAlert("Order Items", $"{ex.Message}", "Ok");
                        });
                    }
                    // Failures are shown through the main thread and give back null, leaving the
                    // list cleared.
                    return null;
                },
                OnCanLoadMore = () =>
                {
                    return OrderItems.ShouldLoadMore;
                }
            };

            // Built from the local database rather than the server; all groups are returned in one
            // call.
            DraftOrders = new InfiniteScrollCollection<Order>()
            {
                PageSize = 50,
                OnLoadMore = async () =>
                {
                    try
                    {
                        var draftOrders = new List<Order>();
                        // A row counts as a draft if it is marked as one or has not yet been
                        // synced, so rows saved by RepeatOrder appear here.
                        var draftRequests = await db.Orders.QueryAsync(x => x.IsDraft == true || x.Sync == false);
                        if (draftRequests != null)
                        {
                            // Rows are grouped by supplier and buyer into one summary Order. For
                            // example, rows with Quantity 2 at PTR 10 and Quantity 1 at PTR 5 for
                            // the same pair give Amount 25 and ProductCount 2.
                            var requestorderForSent = draftRequests.GroupBy(x => new
                            {
                                x.SupplierId,
                                x.Supplier,
                                x.BuyerId,
                                x.Buyer
                            }).Select(x => new
                            {
                                x.Key.SupplierId,
                                x.Key.Supplier,
                                x.Key.BuyerId,
                                x.Key.Buyer,
                                Amount = x.Sum(c => c.Quantity * c.PTR),
                                ProductCount = x.Count()
                            }).Select(x => new Order
                            {
                                SupplierId = x.SupplierId,
                                Supplier = x.Supplier,
                                BuyerId = x.BuyerId,
                                Buyer = x.Buyer,
                                Amount = x.Amount,
                                ProductCount = x.ProductCount
                            });

                            draftOrders.AddRange(requestorderForSent);
                        }

                        // The whole set comes in one query, so paging stops after the first load.
                        DraftOrders.ShouldLoadMore = false;
                        return draftOrders;

                    }
                    catch (Exception ex)
                    {
                        await page.DisplayAlert("Draft Orders", $"{ex.Message}", "Ok");
                    }
                    // On failure an alert is shown and null is returned; ShouldLoadMore stays
                    // true, so a later load can try again.
                    return null;
                },
                OnCanLoadMore = () =>
                {
                    return DraftOrders.ShouldLoadMore;
                },
                OnAfterLoadMore = () =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        HasDrafts = DraftOrders.Count > 0;
                    });
                }
            };

            // Orders are awaited before drafts, so the two loads run one after the other on the
            // main thread, not at once.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Orders.LoadMoreAsync();
                await DraftOrders.LoadMoreAsync();
            });

            // Cleanup of synced, non-draft rows dated on or before midnight fifteen days back. The
            // returned task is not awaited, so the constructor returns at once and the deletion
            // runs alongside the first loads. A row from 16 days ago is removed; one from 14 days
            // ago is kept.
            Task.Factory.StartNew(async () =>
           {
               var draftOrders = await db.Orders.QueryAsync(x => x.IsDraft == false && x.Sync == true && x.OrderDate <= DateTime.Today.AddDays(-15));
               if (draftOrders != null)
                   await db.Orders.RemoveAsync(draftOrders);
           });
        }
        #endregion

        #region IsImageVisible Property
        bool isImageVisible;
        public bool IsImageVisible
        {
            get
            {
                return isImageVisible;
            }
            set
            {
                if (value != isImageVisible)
                {
                    isImageVisible = value;
                    OnPropertyChanged(nameof(IsImageVisible));
                }
            }
        }
        #endregion

        #region TabCommand
        Command tabCommand;
        public const string TabCommandPropertyName = "TabCommand";
        public Command TabCommand
        {
            get
            {
                // Created on first read and cached, so every binding gets the same Command.
                return tabCommand ?? (tabCommand = new Command(async (action) => await ExecuteTabCommand(action)));
            }
        }

        /// <summary>
        /// The parameter is a tab name matched without regard to case: "orders" shows the Orders
        /// tab, "draft" shows the Draft tab, and anything else changes nothing.
        /// </summary>
        protected async Task ExecuteTabCommand(object o)
        {
            var action = o as string;
            if (string.IsNullOrEmpty(action))
                return;

            if (action.Equals("orders", StringComparison.OrdinalIgnoreCase))
            {
                OrdersTabVisible = true;
            }

            if (action.Equals("draft", StringComparison.OrdinalIgnoreCase))
            {
                // Only true is ever set here; the other tab is hidden by the setter itself.
                DraftTabVisible = true;
            }

            await Task.Delay(10);
        }
        #endregion

        #region OrderTabs Property
        List<string> orderTabs;
        public List<string> OrderTabs
        {
            get { return orderTabs; }
            set
            {
                orderTabs = value;
                OnPropertyChanged(nameof(OrderTabs));
            }
        }
        #endregion

        #region OrdersTabVisible Property
        bool ordersTabVisible;
        /// <summary>
        /// Kept as the inverse of DraftTabVisible: the other backing field is written directly to
        /// avoid calling the other setter, and both properties are raised. Setting true on a hidden
        /// Orders tab sets draftTabVisible to false, and both bindings update.
        /// </summary>
        public bool OrdersTabVisible
        {
            get
            {
                return ordersTabVisible;
            }
            set
            {
                if (value != ordersTabVisible)
                {
                    draftTabVisible = !value;
                    OnPropertyChanged(nameof(DraftTabVisible));
                    ordersTabVisible = value;
                    OnPropertyChanged(nameof(OrdersTabVisible));
                }
            }
        }
        #endregion

        #region DraftTabVisible Property
        bool draftTabVisible;
        /// <summary>
        /// Mirror of OrdersTabVisible: setting this flips ordersTabVisible to the opposite value
        /// and raises both properties.
        /// </summary>
        public bool DraftTabVisible
        {
            get
            {
                return draftTabVisible;
            }
            set
            {
                if (value != draftTabVisible)
                {
                    ordersTabVisible = !value;
                    OnPropertyChanged(nameof(OrdersTabVisible));
                    draftTabVisible = value;
                    OnPropertyChanged(nameof(DraftTabVisible));
                }
            }
        }
        #endregion

        #region SelectedOrder Property
        Order selectedOrder;
        /// <summary>
        /// Setting a different order loads its items first and then its companion, one after the
        /// other on the main thread. Setting the same order again does nothing.
        /// </summary>
        public Order SelectedOrder
        {
            get
            {
                return selectedOrder;
            }
            set
            {
                if (value != selectedOrder)
                {
                    selectedOrder = value;
                    OnPropertyChanged(nameof(SelectedOrder));
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await OrderItems.LoadMoreAsync();
                        // The user check comes after the item load, so items still load, but the
                        // companion lookup needs credentials.
                        if (CRMApp.User == null)
                            return;

                        try
                        {
                            // Looked up by the order's CompanionId. A null reply or any exception
                            // keeps the previous SelectedCompanion.
                            var companion = await CompanionApi.CompanionByUsername(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, selectedOrder.CompanionId);
                            if (companion != null)
                                SelectedCompanion = companion;
                        }
                        catch (Exception)
                        {
                        }
                    });
                }
            }
        }

        CRM.Helpers.Models.Companion selectedCompanion;
        public CRM.Helpers.Models.Companion SelectedCompanion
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
                    OnPropertyChanged(nameof(SelectedCompanion));
                }
            }
        }

        string deliveryOption;
        /// <summary>
        /// Set from the items of SelectedOrder and cleared to null at the start of each item load.
        /// </summary>
        public string DeliveryOption
        {
            get
            {
                return deliveryOption;
            }
            set
            {
                if (value != deliveryOption)
                {
                    deliveryOption = value;
                    OnPropertyChanged(nameof(DeliveryOption));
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
        /// If the argument is an Order it becomes SelectedOrder, which starts its item load. The
        /// detail page is pushed in either case and gets this view model, so it binds to the same
        /// SelectedOrder, OrderItems and SelectedCompanion.
        /// </summary>
        protected async Task ExecuteItemTapCommand(object o)
        {
            await Task.Delay(10);
            var order = o as Order;
            if (order != null)
            {
                SelectedOrder = order;
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                page.Navigation.PushAsync(RootPage.PageForOption(new OrderDetailOptionItem() { Params = new object[] { this } }));
            });
        }
        #endregion

        #region DraftOrderTapCommand
        Command draftOrderTapCommand;
        public const string DraftOrderTapCommandPropertyName = "DraftOrderTapCommand";
        public Command DraftOrderTapCommand
        {
            get
            {
                return draftOrderTapCommand ?? (draftOrderTapCommand = new Command(async (o) => await ExecuteDraftOrderTapCommand(o)));
            }
        }

        /// <summary>
        /// Opens a new order page for the draft's counterparty: a retailer gets the supplier, and
        /// any other user kind gets the buyer. Non-Order arguments are ignored.
        /// </summary>
        protected async Task ExecuteDraftOrderTapCommand(object o)
        {
            await Task.Delay(10);
            var order = o as Order;
            if (order != null)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (CRMApp.User.UserKind.Equals("Retailer", StringComparison.OrdinalIgnoreCase))
                        page.Navigation.PushAsync(RootPage.PageForOption(new FreshOrderOptionItem() { Params = new object[] { new CRM.Helpers.Models.Companion { UserId = order.SupplierId } } }));
                    else
                        page.Navigation.PushAsync(RootPage.PageForOption(new FreshOrderOptionItem() { Params = new object[] { new CRM.Helpers.Models.Companion { UserId = order.BuyerId } } }));
                });

            }
        }
        #endregion

        #region RefreshCommand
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
        /// Only the visible tab is reloaded. ShouldLoadMore is turned back on and the list is
        /// cleared before loading, so Orders.Count is 0 and paging starts again from offset zero.
        /// </summary>
        protected async Task ExecuteRefreshCommand()
        {
            await Task.Delay(10);
            if (OrdersTabVisible)
                Device.BeginInvokeOnMainThread(async () =>
                {
                    Orders.ShouldLoadMore = true;
                    Orders.Clear();
                    await Orders.LoadMoreAsync();
                });

            if (DraftTabVisible)
                Device.BeginInvokeOnMainThread(async () =>
                {
                    DraftOrders.ShouldLoadMore = true;
                    DraftOrders.Clear();
                    await DraftOrders.LoadMoreAsync();
                });
        }
        #endregion

        #region ActionCommand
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
        /// Takes an action name, matched without regard to case. "FreshOrder" opens an empty new
        /// order page. "RepeatOrder" copies SelectedOrder's loaded items as drafts.
        /// </summary>
        protected async Task ExecuteActionCommand(object o)
        {
            await Task.Delay(100);
            var action = o as string;
            if (string.IsNullOrEmpty(action))
                return;

            if (action.Equals("FreshOrder", StringComparison.OrdinalIgnoreCase))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // This local page shadows the field, so the push below goes through this.page.
                    var page = RootPage.PageForOption(new FreshOrderOptionItem());
                    this.page.Navigation.PushAsync(page);
                });
            }

            if (action.Equals("RepeatOrder", StringComparison.OrdinalIgnoreCase))
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {
                        // The companion lookup runs first; if it throws, the catch shows the error
                        // and no draft rows are saved.
                        if (CRMApp.User.UserKind.Equals("Retailer", StringComparison.OrdinalIgnoreCase))
                            await CompanionApi.CompanionByUsername(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, SelectedOrder.BuyerId);
                        else
                            await CompanionApi.CompanionByCode(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, SelectedOrder.BuyerId);

                        // Only items already in OrderItems are copied, so this depends on the
                        // SelectedOrder item load having finished.
                        foreach (var orderItem in OrderItems)
                        {
                            // Each copy is dated today with a new UniqueId, marked as draft and
                            // not synced, and keeps its quantities, prices and remarks. These
                            // flags make it match the draft query and keep it out of the
                            // background cleanup.
                            var order = new OrderItem
                            {
                                OrderDate = DateTime.Today,
                                SupplierId = SelectedOrder.SupplierId,
                                Supplier = SelectedOrder.Supplier,
                                BuyerId = SelectedOrder.BuyerId,
                                Buyer = SelectedOrder.Buyer,
                                ProductCode = orderItem.ProductCode,
                                ProductName = orderItem.ProductName,
                                ProductPack = orderItem.ProductPack,
                                ImageUrls = orderItem.ImageUrls,
                                Quantity = orderItem.Quantity,
                                FreeQuantity = orderItem.FreeQuantity,
                                SchemePercentage = orderItem.SchemePercentage,
                                PTR = orderItem.PTR,
                                MRP = orderItem.MRP,
                                CreatedOn = DateTime.Now,
                                IsDraft = true,
                                Sync = false,
                                UniqueId = Guid.NewGuid(),
                                Remarks = orderItem.Remarks
                            }.ToOrderEntity();

                            await db.Orders.AddAsync(order);
                        }


                        // The new order page is opened for the counterparty (a retailer's supplier,
                        // else the buyer) after all rows are saved, so it can pick up the copied drafts.
                        var counterparty = CRMApp.User.UserKind.Equals("Retailer", StringComparison.OrdinalIgnoreCase) ? SelectedOrder.SupplierId : SelectedOrder.BuyerId;
                        await page.Navigation.PushAsync(RootPage.PageForOption(new FreshOrderOptionItem() { Params = new object[] { new CRM.Helpers.Models.Companion { UserId = counterparty } } }));
                    }
                    catch (Exception ex)
                    {
                        await page.DisplayAlert("Exception", $"Unable to Repeat Order, Exception: {ex.Message}", "Ok");
                    }
                });
            }
        }
        #endregion

        #region ContextMenuCommand
        Command contextMenuCommand;
        public const string ContextMenuCommandPropertyName = "ContextMenuCommand";
        public Command ContextMenuCommand
        {
            get
            {
                return contextMenuCommand ?? (contextMenuCommand = new Command(async (action) => await ExecuteContextMenuCommand(action)));
            }
        }

        /// <summary>
        /// The argument must be an object array with more than one element, and its first element
        /// must be a View, where the popup is shown. Choosing an entry shows its name in an alert.
        /// </summary>
        protected async Task ExecuteContextMenuCommand(object o)
        {
            await Task.Delay(10);
            var args = o as object[];
            if(args != null && args.Length >1)
            {
                var sender = args[0] as View;
                if(sender != null)
                {
                    var menu = new PopupMenu
                    {
                        ItemsSource = new List<String> { "Menu1", "Menu2", "Menu3" }
                    };

                    // The handler shows the alert through the main thread, since the popup
                    // callback may run off it.
                    menu.OnItemSelected += (selectedMenuName) =>
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            page.DisplayAlert("Selected", selectedMenuName, "Ok");
                        });
                    };
                   
                    menu?.ShowPopup(sender);
                }
            }
        }
        #endregion

        #region ShowImages
        Command showImages;
        public const string ShowImagesPropertyName = "ShowImages";
        public Command ShowImages
        {
            get
            {
                return showImages ?? (showImages = new Command(async (action) => await ExecuteshowImages(action)));
            }
        }

        /// <summary>
        /// Accepts a Product or an OrderItem and reads its image URL list. A missing or empty list
        /// returns without navigating.
        /// </summary>
        protected async Task ExecuteshowImages(object o)
        {
            await Task.Delay(10);
            List<string> images = null;
            if (o is Product)
            {
                var item = o as Product;
                if (item != null)
                {
                    images = item.ImageUrls;
                }
            }

            if (o is OrderItem)
            {
                var item = o as OrderItem;
                if (item != null)
                {
                    images = item.ImageUrls;
                }
            }

            if (images == null || images.Count == 0)
                return;

            var imagesViewModel = new List<ImageViewModel>();
            foreach (var image in images)
            {
                // Each URL is used as both the name and the address of a gallery entry, in list
                // order.
                imagesViewModel.Add(new ImageViewModel { ImageName = image, ImageUrl = image });
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                // The gallery page gets the list as its only parameter and has its padding set to
                // zero before it is pushed.
                var page = RootPage.PageForOption(new GalleryViewOptionItem() { Params = new object[] { imagesViewModel } });
                page.Padding = new Thickness(0, 0, 0, 0);
                if (page != null)
                    this.page.Navigation.PushAsync(page);
            });
        }
        #endregion
    }
}
