/*
 * View model for outbound deliveries. It pages delivery sheets in at construction and on refresh.
 * Choosing a sheet reloads that sheet's items and splits them into pending and completed lists.
 * Tapping opens a sheet page or an invoice page. The delivering command picks a location point and
 * a selected delivery, which the action command then sends as "Delivered" before it reloads the
 * items. Sheet and item detail pages receive this same instance, so the selection and location
 * state is shared with them.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using CRM.Services.Api;
using CRM.Helpers.Models;
using System.Linq;
using System.Globalization;
using CRM.Pages;
using CRM.CrossDevice;
using CRM.Shared.InfiniteScrolling;
using Invoice = CRM.Helpers.Models.Invoice;

namespace CRM.ViewModels
{
	public class DeliveriesOutboundViewModel : BindableObject
	{
        /// <summary>
        /// Sheets load in pages, using the current count as the offset. Paging stops once a page
        /// comes back null or shorter than PageSize.
        /// </summary>
        public InfiniteScrollCollection<DeliverySheets> DeliverySheets { get; private set; }
        /// <summary>
        /// Filled through its OnLoadMore loader, which also feeds CompletedDeliveries from the same
        /// server pages.
        /// </summary>
        public InfiniteScrollCollection<DeliverySheet> PendingDeliveries { get; private set; }
        /// <summary>
        /// Has no loader of its own; items arrive only as a side effect of loading
        /// PendingDeliveries.
        /// </summary>
        public InfiniteScrollCollection<DeliverySheet> CompletedDeliveries { get; private set; }
        public static readonly BindableProperty IsBusyProperty =
          BindableProperty.Create(nameof(IsBusy), typeof(bool), typeof(DeliveriesOutboundViewModel), false, BindingMode.TwoWay);
        public bool IsBusy
        {
            get { return (bool)GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }
        Page page;
        private object lockObj = new object();
        DeliverySheets selectedSheet;
        DeliverySheet selectedDelivery;
        GeoLocation currentLocation;
        public DeliverySheets SelectedSheet
        {
            get { return selectedSheet; }
            // A change clears both item lists and reloads pending items from offset zero on the
            // main thread. Completed is cleared too because only the pending loader refills it.
            // Assigning the same sheet again triggers no reload.
            set
            {
                if (value != selectedSheet)
                {
                    selectedSheet = value;
                    OnPropertyChanged(nameof(SelectedSheet));
                    Device.BeginInvokeOnMainThread(async () => {
                        CompletedDeliveries.Clear();
                        PendingDeliveries.Clear();
                        PendingDeliveries.ShouldLoadMore = true;
                        await PendingDeliveries.LoadMoreAsync();
                    });

                }
            }
        }

        public DeliverySheet SelectedDelivery
        {
            get { return selectedDelivery; }
            set
            {
                if (value != selectedDelivery)
                {
                    selectedDelivery = value;
                    OnPropertyChanged(nameof(SelectedDelivery));

                }
            }
        }

        public GeoLocation CurrentLocation
        {
            get { return currentLocation; }
            set
            {
                if (value != currentLocation)
                {
                    currentLocation = value;
                    OnPropertyChanged(nameof(CurrentLocation));

                }
            }
        }

        Command itemTapCommand;
        public const string ItemTapCommandPropertyName = "ItemTapCommand";
        /// <summary>
        /// The parameter is either a DeliverySheets (a sheet row) or a DeliverySheet (an item row);
        /// the handler branches on its type.
        /// </summary>
        public Command ItemTapCommand => this.itemTapCommand ?? (this.itemTapCommand = new Command(async (object o) => await ExecuteItemTapCommand(o)));
        /// <summary>
        /// For a sheet, setting SelectedSheet starts the item reload, and this view model is passed
        /// to the detail page. For an item, an Invoice is built from its fields, with a missing
        /// bill date defaulting to today and a missing amount to 0. That invoice is then opened
        /// through a new InvoicesViewModel.
        /// </summary>
        protected async Task ExecuteItemTapCommand(object o)
        {
            await Task.Delay(10);
            var sheet = o as DeliverySheets;
            if (sheet != null)
            {
                SelectedSheet = sheet;
                Device.BeginInvokeOnMainThread(() => {
                    page.Navigation.PushAsync(RootPage.PageForOption(new DeliveriesDetailOptionItem() { Title = sheet.DeliverymanName, Params = new object[] { this } }));
                });
            }

            else
            {
                if (o is DeliverySheet item)
                {
                    var invoice = new Invoice()
                    {
                        SupplierId = item.UserId,
                        BuyerId = item.CustomerCode,
                        BillNumber = item.BillNumber,
                        BillDate = item.BillDate ?? DateTime.Today,
                        Supplier = item.SupplierName,
                        Buyer = item.CustomerName,
                        NetInvoiceAmount = item.BillAmount ?? 0,
                    };
                    var invoiceViewMode = new InvoicesViewModel(page, invoice);
                    Device.BeginInvokeOnMainThread(() => {
                        page.Navigation.PushAsync(RootPage.PageForOption(new InvoiceDetailOptionItem { Params = new object[] { invoiceViewMode } }));
                    });
                }
            }
        }
        Command refreshCommand;
        public const string RefreshCommandPropertyName = "RefreshCommand";
        public Command RefreshCommand => this.refreshCommand ?? (this.refreshCommand = new Command(async () => await ExecuteRefreshCommand()));
        /// <summary>
        /// ShouldLoadMore is reset so a list that earlier hit its last page may load again.
        /// Clearing makes the next offset 0.
        /// </summary>
        protected async Task ExecuteRefreshCommand()
        {
            await Task.Delay(10);
            Device.BeginInvokeOnMainThread( async () => {
                DeliverySheets.ShouldLoadMore = true;
                DeliverySheets.Clear();
                await DeliverySheets.LoadMoreAsync();
            });
        }

        Command actionCommand;
        public const string ActionCommandPropertyName = "ActionCommand";
        public Command ActionCommand => actionCommand ?? (actionCommand = new Command(async (object action) => await ExecuteActionCommand(action)));
        /// <summary>
        /// Acts only on the string "Delivered" (case-insensitive in the current culture) while a
        /// delivery is selected; any other input does nothing.
        /// </summary>
        protected async Task ExecuteActionCommand(object o)
        {
            await Task.Delay(100);
            var action = o as string;

            if ((action != null) && (action.Equals("Delivered", StringComparison.CurrentCultureIgnoreCase))
                && (SelectedDelivery != null))
            {
                CrossHUD.Current.Show("Upadting...",
                    -1, default(TimeSpan?), null, true, null);
                try
                {
                    // The stage, point and time are written onto the selected item and then sent
                    // as a whole to the status API.
                    SelectedDelivery.Stage = "Delivered";
                    // CurrentLocation is set by the delivering command, or stays null when no point
                    // was available; the delivery then carries no point.
                    SelectedDelivery.Latitude = CurrentLocation?.Latitude;
                    SelectedDelivery.Longitude = CurrentLocation?.Longitude;
                    SelectedDelivery.DeliveredOn = DateTime.Now;
                    var status = await DeliveryApi.UpdateStatus(
                        CRMApp.User.Workspace, CRMApp.User.Username,
                        CRMApp.User.Password, SelectedDelivery);
                    // A false result means the server did not accept the update. The user is asked
                    // to retry and the item lists are left untouched.
                    if (!status)
                    {
                        CrossHUD.Current.Dismiss();
                        Device.BeginInvokeOnMainThread(() => { page.DisplayAlert("Delivery", string.Format("Unable to update!\r\nPlease try again after some time!"), "Ok"); });
                        return;
                    }
                    CrossHUD.Current.Dismiss();
                    // On success, the detail page is popped and the sheet's items are reloaded
                    // from offset zero. The item's stage is now "Delivered", so the reload sorts
                    // it into CompletedDeliveries.
                    Device.BeginInvokeOnMainThread(async () => {
                        await page.DisplayAlert("Delivery", string.Format("Delivery Marked Successful!"), "Ok");
                        await page.Navigation.PopAsync();
                        Device.BeginInvokeOnMainThread(async () => {
                            CompletedDeliveries.Clear();
                            PendingDeliveries.Clear();
                            PendingDeliveries.ShouldLoadMore = true;
                            await PendingDeliveries.LoadMoreAsync();
                        });
                    });
                   
                }
                catch (Exception ex)
                {
                    // Any exception from the call dismisses the progress overlay and shows its
                    // message.
                    CrossHUD.Current.Dismiss();
                    Device.BeginInvokeOnMainThread(() => { page.DisplayAlert("Delivery", "Unable to update!\r\n" + ex.Message, "Ok"); });
                }
                CrossHUD.Current.Dismiss();
            }
        }
        Command directionCommand;
        public const string DirectionCommandPropertyName = "DirectionCommand";
        public Command DirectionCommand => this.directionCommand ?? (this.directionCommand = new Command(async (object action) => await ExecuteDirectionCommand(action)));
        /// <summary>
        /// Opens map directions to the item's stored coordinates. A missing or zero latitude or
        /// longitude does nothing; for example, 12.5 and 0 returns without opening anything.
        /// </summary>
        protected async Task ExecuteDirectionCommand(object o)
        {
            await Task.Delay(10);
            var action = o as DeliverySheet;
            if (action != null)
            {
                if ((!action.Latitude.HasValue || (action.Latitude.Value == 0)) ||
                    (!action.Longitude.HasValue || (action.Longitude.Value == 0)))
                {
                    return;
                }
                else
                {
                    // InvariantCulture keeps a dot as the decimal separator, e.g. 12.5 rather than
                    // 12,5 under a comma-decimal locale.
                    Device.OpenUri(new Uri(string.Format(CultureInfo.InvariantCulture, "http://maps.google.com/maps?daddr={0},{1}", action.Latitude.Value, action.Longitude.Value)));
                }
            }
        }

        Command geoCommand;
        public const string GeoCommandPropertyName = "GeoCommand";
        public Command GeoCommand => this.geoCommand ?? (this.geoCommand = new Command(async (object action) => await ExecuteGeoCommand(action)));
        /// <summary>
        /// Builds a geo: URI from the item's coordinates when both are present and non-zero.
        /// Otherwise it falls back to an address-and-city query. With neither, no URI is built and
        /// nothing opens.
        /// </summary>
        protected async Task ExecuteGeoCommand(object o)
        {
            await Task.Delay(10);
            string uri = null;
            var action = o as DeliverySheet;
            if (action != null)
            {
                if (action.Latitude.HasValue && (action.Latitude.Value != 0) &&
                    action.Longitude.HasValue && (action.Longitude.Value != 0))
                {
                    uri = string.Format(CultureInfo.InvariantCulture, "geo:{0},{1}", action.Latitude.Value, action.Longitude.Value);
                }
                else if (!string.IsNullOrEmpty(action.Address))
                {
                    uri = string.Format("geo:0,0?q={0} {1}", action.Address, action.City);
                }
            }
            if (!string.IsNullOrEmpty(uri))
            {
                Device.OpenUri(new Uri(uri));
            }
        }

		Command deliveringCommand;
        public const string DeliveringCommandPropertyName = "DeliveringCommand";
		public Command DeliveringCommand => this.deliveringCommand ?? (this.deliveringCommand = new Command(async (object action) => await ExecuteDeliveringCommand( action)));
		/// <summary>
		/// Prepares a delivery for marking. The customer's stored point is used when valid;
		/// otherwise the device position is read. Without a valid stored point and with GPS
		/// disabled or unavailable, it alerts and returns before anything is selected.
		/// </summary>
		protected async Task ExecuteDeliveringCommand(object o)
		{
			await Task.Delay(10);
            var action = o as DeliverySheet;
			if (action != null)
			{
                if ((!action.Latitude.HasValue || (action.Latitude.Value == 0)) ||
                    (!action.Longitude.HasValue || (action.Longitude.Value == 0)))
                {
                    if(!CrossGeolocator.Current.IsGeolocationEnabled ||
                        !CrossGeolocator.Current.IsGeolocationAvailable)
                {
                        await page.DisplayAlert("Location", "GPS is not enabled!", "Ok");
                        return;
                }
                }
                // Cleared first so a point from an earlier delivery is not carried over to this
                // one.
                CurrentLocation = null;
                if (action.Latitude.HasValue && (action.Latitude.Value != 0) &&
                    action.Longitude.HasValue && (action.Longitude.Value != 0))
                {
                   
                    CurrentLocation = new GeoLocation
                    {
                        Latitude = action.Latitude.Value,
                        Longitude = action.Longitude.Value,
                        Marker = "Customer location!"
                    };
                }
                else
                {
                    CrossHUD.Current.Show("Waiting for Location...",
                        -1, default(TimeSpan?), null, true, null);
                    try
                    {
                        // Waits up to 30 seconds. A null result or any exception leaves
                        // CurrentLocation null, and the delivery is later sent without a point.
                        var loc = await CrossGeolocator.Current.GetPositionAsync(TimeSpan.FromSeconds(30));
                        if (loc != null)
                        {
                            CurrentLocation = new GeoLocation
                            {
                                Latitude = loc.Latitude,
                                Longitude = loc.Longitude,
                                Marker = "You are here!"
                            };
                        }
                    }
                    catch(Exception)
                    {
                    }
                    CrossHUD.Current.Dismiss();
                }
                // Selection happens after the location step, so the detail page and ActionCommand
                // see both values together.
                SelectedDelivery = action;
                Device.BeginInvokeOnMainThread(() => {
                    page.Navigation.PushAsync(RootPage.PageForOption(new DeliveryDetailOptionItem { Params = new object[] { this } }));
                });
            }
		}

        Command tabCommand;
        public const string TabCommandPropertyName = "TabCommand";
        public Command TabCommand => this.tabCommand ?? (this.tabCommand = new Command(async (object action) => await ExecuteTabCommand(action)));
        /// <summary>
        /// Expects a non-null string. "pending" or "completed" (case-insensitive) turns that tab
        /// on, and the visibility setters turn the other off; other strings change nothing.
        /// </summary>
        protected async Task ExecuteTabCommand(object o)
        {
            var action = o as string;
            if (action.Equals("pending", StringComparison.CurrentCultureIgnoreCase))
            {
                PendingTabVisible = true;
            }

            if (action.Equals("completed", StringComparison.CurrentCultureIgnoreCase))
            {
                CompletedTabVisible = true;
            }

            await Task.Delay(10);
        }
		/// <summary>
		/// Starts on the pending tab. It wires the three paged collections and queues the first
		/// sheets load on the main thread.
		/// </summary>
		public DeliveriesOutboundViewModel(Page page)
		{
            this.page = page;
            PendingTabVisible = true;
            CompletedTabVisible = false;
			DeliveryTabs   = new List<string>
			{
				"PENDING",
				"COMPLETED"

			};
            DeliverySheets = new InfiniteScrollCollection<DeliverySheets>
            {
                OnLoadMore = async () =>
                {
                    try
                    {
                        try
                        {
							// A position is requested before each sheets page; its result and any
							// error are discarded.
							await CrossGeolocator.Current.GetPositionAsync();
						}
                        catch (Exception) { }
                        // With PageSize 20, the second call passes offset 20 because the first
                        // page left 20 sheets in the collection.
                        var results = await DeliveryApi.DeliverySheets(CRMApp.User.Workspace, CRMApp.User.Username,
                    CRMApp.User.Password, DeliverySheets.Count, DeliverySheets.PageSize);
                        // E.g. with PageSize 20, a page of 7 sheets stops further loading.
                        if ((results == null) || (results.Count < DeliverySheets.PageSize))
                        {
                            DeliverySheets.ShouldLoadMore = false;
                        }
                        return results;
                    }
                    catch(Exception ex)
                    {
                        // On failure an alert is shown and null is returned; ShouldLoadMore is
                        // left as it was.
                        Device.BeginInvokeOnMainThread(() => {
                            page.DisplayAlert("Deliveries", string.Format("{0}",ex.Message), "Ok");
                        });
                    }
                    return null;
                },
                OnCanLoadMore = () => { return DeliverySheets.ShouldLoadMore; }
            };

            CompletedDeliveries = new InfiniteScrollCollection<DeliverySheet>
            {
                ShouldLoadMore = false,
                OnLoadMore = () =>
                {
                   return null;

                },
                OnCanLoadMore = () => { return false; }
            };

            PendingDeliveries = new InfiniteScrollCollection<DeliverySheet>
            {
                OnLoadMore = async () =>
                {
                    try
                    {
                        // With no selected sheet there is nothing to load, so null is returned.
                        if (SelectedSheet == null)
                        {
                            return null;
                        }
						// The offset adds both lists because each server page is split between
						// them. After a page of 20 with 15 pending and 5 completed, the next
						// offset is 20.
						var results = await DeliveryApi.DeliverySheetItems(CRMApp.User.Workspace, CRMApp.User.Username,
							           CRMApp.User.Password, SelectedSheet.Ref, SelectedSheet.DeliverymanCode,0,0, PendingDeliveries.Count + CompletedDeliveries.Count, PendingDeliveries.PageSize);
						
						// The short-page test uses the full page count before splitting, so
						// completed items still count toward it.
						if ((results == null) || (results.Count < PendingDeliveries.PageSize))
						{
							PendingDeliveries.ShouldLoadMore = false;
						}

                        var pending = new List<DeliverySheet>();
                        var completed = new List<DeliverySheet>();

                        foreach (var item in results)
                        {
							// An empty stage or "Shipped" counts as pending; any other stage, such
							// as "Delivered", counts as completed.
							if (string.IsNullOrEmpty(item.Stage) || (item.Stage == "Shipped"))
							{
                                pending.Add(item);
							}
							else 
							{
                                completed.Add(item);
							}
                        }
                        // Completed items are appended directly, while pending items are returned
                        // for the collection to append itself.
                        CompletedDeliveries.AddRange(completed);
                        return pending;
                    }
                    catch (Exception ex)
                    {
                        Device.BeginInvokeOnMainThread(() => {
                            page.DisplayAlert("Deliveries", string.Format("{0}", ex.Message), "Ok");
                        });
                    }
					return null;
                },
                OnCanLoadMore = () => { return PendingDeliveries.ShouldLoadMore; }
            };
            Device.BeginInvokeOnMainThread(async () => await DeliverySheets.LoadMoreAsync());
		}

		List<string> deliveryTabs;
		public List<string> DeliveryTabs
		{
			get { return deliveryTabs; }
			set
			{
				deliveryTabs = value;
				OnPropertyChanged(nameof(DeliveryTabs));
			}
		}
        int selectedDeliveryTab;
		/// <summary>
		/// Raises a change notification on every set, even when the value is unchanged.
		/// </summary>
		public int SelectedDeliveryTab
		{
			get { return selectedDeliveryTab; }
			set
			{
				selectedDeliveryTab = value;
				OnPropertyChanged(nameof(SelectedDeliveryTab));
			}
		}

        bool pendingTabVisible;
        public bool PendingTabVisible
        {
            get { return pendingTabVisible; }
            set
            {
                // The other flag is written through its backing field so the two setters do not
                // call each other. Both notifications are raised, which keeps exactly one tab
                // visible.
                if (value != pendingTabVisible)
                {
                    completedTabVisible = !value;
                    OnPropertyChanged(nameof(CompletedTabVisible));
                    pendingTabVisible = value;
                    OnPropertyChanged(nameof(PendingTabVisible));
                }
            }
        }

        bool completedTabVisible;
		public bool CompletedTabVisible
		{
			get { return completedTabVisible; }
			set
			{
                // Mirror of PendingTabVisible: the pending flag is set to the opposite value and
                // both are announced.
                if (value != completedTabVisible)
                {
                    pendingTabVisible = !value;
                    OnPropertyChanged(nameof(PendingTabVisible));
                    completedTabVisible = value;
                    OnPropertyChanged(nameof(CompletedTabVisible));
                }
			}
		}
	}
}
