/*
 * Backs a screen of inbound delivery sheets split into three tabs. Each tab is an infinitely
 * scrolling list that pages sheets from DeliveryApi by stage: Shipped and Pending together,
 * Delivered, and Completed. The three visibility flags act as one selection: turning one on turns
 * the others off and, if that tab's list is still empty, fetches its first page, so tabs load
 * lazily. The constructor builds all three lists and then queues the first pending load on the
 * main thread. Refresh reloads the visible tab, and marking a sheet received updates it on the
 * server and reloads the Delivered and Completed lists, all with the workspace and credentials of
 * CRMApp.User.
 */
using CRM.CrossDevice;
using CRM.Helpers;
using CRM.Helpers.Models;
using CRM.Services.Api;
using CRM.Shared.InfiniteScrolling;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CRM.ViewModels
{
	public class DeliveriesInboundViewModel : BindableObject
	{
        /// <summary>
        /// Used only to show alerts; each alert is posted through Device.BeginInvokeOnMainThread so
        /// it runs on the UI thread even when raised after an awaited API call.
        /// </summary>
        Page page;

		public DeliveriesInboundViewModel(Page page)
		{
			this.page = page;

			// Default
			PendingTabVisible = true;
			// The pending flag above was set while the lists are still null, so its setter cleared
			// these two fields and skipped loading; these two assignments then match the fields
			// already stored and return early without starting any load.
			DeliveredTabVisible = false;
			CompletedTabVisible = false;
			// Labels are upper case; ExecuteTabCommand compares ignoring case, so "DELIVERED"
			// selects the delivered tab.
			DeliveryTabs = new List<string>
			{
				"PENDING", "DELIVERED", "COMPLETED"
			};

			// Each list passes its current Count and PageSize to the API. For example, with 40
			// sheets held and a PageSize of 20, the call receives 40 and 20.
			PendingDeliveries = new InfiniteScrollCollection<DeliverySheet>
			{
				OnLoadMore = async () =>
				{
					try
					{
						// load the next page
						var items = await DeliveryApi.DeliverySheetByStage(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password,
							new List<string> { "Shipped", "Pending" }, PendingDeliveries.Count, PendingDeliveries.PageSize);

						// A short page means the server has nothing further. For example, with a
						// PageSize of 20, a reply of 13 items stops further loading, and a full
						// page after a refresh starts it again. An exception leaves ShouldLoadMore
						// unchanged.
						PendingDeliveries.ShouldLoadMore = true;
						if (items == null || items.Count < PendingDeliveries.PageSize)
							// no more data 
							PendingDeliveries.ShouldLoadMore = false;

						return items;
					}
					catch (Exception e)
					{
						// On failure the alert is shown and the lambda returns null instead of
						// rethrowing.
						Device.BeginInvokeOnMainThread(() =>
						{
							page.DisplayAlert("Pending Deliveries", $"{e.Message}", "Ok");
						});
					}

					return null;
				},
				OnCanLoadMore = () =>
				{
					// Reports the flag left by the last successful page, so it turns false after a
					// short or null reply.
					return PendingDeliveries.ShouldLoadMore;
				}
			};

			// Same paging as the pending list, limited to the Delivered stage, with errors titled
			// for this tab.
			DeliveredDeliveries = new InfiniteScrollCollection<DeliverySheet>
			{
				OnLoadMore = async () =>
				{
					try
					{
						// load the next page
						var items = await DeliveryApi.DeliverySheetByStage(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password,
							new List<string> { "Delivered" }, DeliveredDeliveries.Count, DeliveredDeliveries.PageSize);

						DeliveredDeliveries.ShouldLoadMore = true;
						if (items == null || items.Count < DeliveredDeliveries.PageSize)
							// no more data 
							DeliveredDeliveries.ShouldLoadMore = false;

						return items;
					}
					catch (Exception e)
					{
						Device.BeginInvokeOnMainThread(() =>
						{
							page.DisplayAlert("Delivered Deliveries", $"{e.Message}", "Ok");
						});
					}

					return null;
				},
				OnCanLoadMore = () =>
				{
					return DeliveredDeliveries.ShouldLoadMore;
				}
			};

			// Same paging again for the Completed stage.
			CompletedDeliveries = new InfiniteScrollCollection<DeliverySheet>
			{
				OnLoadMore = async () =>
				{
					try
					{
						// load the next page
						var items = await DeliveryApi.DeliverySheetByStage(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password,
							new List<string> { "Completed" }, CompletedDeliveries.Count, CompletedDeliveries.PageSize);

						CompletedDeliveries.ShouldLoadMore = true;
						if (items == null || items.Count < CompletedDeliveries.PageSize)
							// no more data 
							CompletedDeliveries.ShouldLoadMore = false;

						return items;
					}
					catch (Exception e)
					{
						Device.BeginInvokeOnMainThread(() =>
						{
							page.DisplayAlert("Completed Deliveries", $"{e.Message}", "Ok");
						});
					}

					return null;
				},
				OnCanLoadMore = () =>
				{
					return CompletedDeliveries.ShouldLoadMore;
				}
			};

			// load the first page and any others that fit on the screen
			Device.BeginInvokeOnMainThread(async() =>
			{
				// Only the pending list is loaded up front; the other two wait until their tab is
				// first selected.
				await PendingDeliveries.LoadMoreAsync();
			});
		}

		public InfiniteScrollCollection<DeliverySheet> PendingDeliveries { get; private set; }
		public InfiniteScrollCollection<DeliverySheet> DeliveredDeliveries { get; private set; }
		public InfiniteScrollCollection<DeliverySheet> CompletedDeliveries { get; private set; }

		private object lockObj = new object();

        public static readonly BindableProperty IsBusyProperty =
           BindableProperty.Create("IsBusy", typeof(bool), typeof(DeliveriesOutboundViewModel), false);
        public bool IsBusy
        {
            get { return (bool)GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }


        DeliverySheet selectedDelivery;
        /// <summary>
        /// Assigning the same sheet again raises no change notification.
        /// </summary>
        public DeliverySheet SelectedDelivery
        {
            get
            {
                return selectedDelivery;
            }
            set
            {
                if (value == selectedDelivery)
                    return;

                selectedDelivery = value;
                OnPropertyChanged();
            }
        }

        #region Command

        #region Current Location

        GeoLocation currentLocation;
        public GeoLocation CurrentLocation
        {
            get
            {
                return currentLocation;
            }
            set
            {
                if (value == currentLocation)
                    return;

                currentLocation = value;
                OnPropertyChanged();
            }
        }

        #endregion Current Location

        #region ItemTapCommand

        Command itemTapCommand;
        public const string ItemTapCommandPropertyName = "ItemTapCommand";
        public Command ItemTapCommand
        {
            get
            {
                // Created on first access and cached in the field, so every later read returns the
                // same Command instance.
                return itemTapCommand ?? (itemTapCommand = new Command(
                async (o) => { await ExecuteItemTapCommand(o); }));
            }
        }

        protected async Task ExecuteItemTapCommand(object o)
        {
            await Task.Delay(10);
        }

		#endregion ItemTapCommand

		#region Refresh Command

		Command refreshCommand;
		public const string RefreshCommandPropertyName = "RefreshCommand";
		public Command RefreshCommand
		{
			get
			{
				return refreshCommand ?? (refreshCommand = new Command(
				async () => { await ExecuteRefreshCommand(); }));
			}
		}

		protected async Task ExecuteRefreshCommand()
		{
			await Task.Delay(10);

			// Only lists whose flag is set are reloaded. A hidden tab keeps its current sheets,
			// and because its Count is not zero, selecting it later does not reload it either.
			if (PendingTabVisible)
			{
				// load the next page
				Device.BeginInvokeOnMainThread(async () => {

					// Clearing first drops Count to zero, so the following load passes 0 as the
					// count instead of the number of sheets already held.
					PendingDeliveries.Clear();

					await PendingDeliveries.LoadMoreAsync();
				});
			}
			if (DeliveredTabVisible)
			{
				// load the next page
				Device.BeginInvokeOnMainThread(async () => {

					DeliveredDeliveries.Clear();

					await DeliveredDeliveries.LoadMoreAsync();
				});
			}
			if (CompletedTabVisible)
			{
				// load the next page
				Device.BeginInvokeOnMainThread(async () => {

					CompletedDeliveries.Clear();

					await CompletedDeliveries.LoadMoreAsync();
				});
			}
		}

		/// <summary>
		/// Reloads the visible tab, as a pull to refresh does.
		/// </summary>
		public void LoadData()
		{
			RefreshCommand.Execute(null);
		}

		#endregion Refresh Command

		#region ActionCommand

		Command actionCommand;
		public const string ActionCommandPropertyName = "ActionCommand";
		public Command ActionCommand
		{
			get
			{
				return actionCommand ?? (actionCommand = new Command(
				async (action) => { await ExecuteActionCommand(action); }));
			}
		}

		protected async Task ExecuteActionCommand(object o)
		{
			await Task.Delay(100);
		}

        #endregion ActionCommand

        #region Received

        Command receivedCommand;

        public const string ReceivedCommandPropertyName = "ReceivedCommand";
        public Command ReceivedCommand
        {
            get
            {
                return receivedCommand ?? (receivedCommand = new Command(
                async (action) => { await ExecuteReceivedCommand(action); }));
            }
        }

        protected async Task ExecuteReceivedCommand(object o)
        {
            await Task.Delay(10);

            // Only a DeliverySheet argument is handled; anything else ends here without a HUD or
            // server call.
            if(o is DeliverySheet deliverySheet)
            {
				CrossHUD.Current.Show("Upadting...");

				try
				{
                    // The stage is changed on the sheet object itself before it is sent, so
                    // UpdateStatus receives it already marked Completed.
                    deliverySheet.Stage = "Completed";
					var status = await DeliveryApi.UpdateStatus(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, deliverySheet);
					if (!status)
					{
						CrossHUD.Current.Dismiss();

						Device.BeginInvokeOnMainThread(() =>
						{
							page.DisplayAlert("Received", "Unable to update!\r\nPlease try again after some time!", "Ok");
						});
					}
					else
					{
						// refresh
						CrossHUD.Current.Dismiss();

						// Runs in order on the main thread: the alert is awaited until dismissed,
						// then Delivered is reloaded and only after that Completed, so the sheet
						// leaves one list and appears in the other.
						Device.BeginInvokeOnMainThread(async() =>
						{
							await page.DisplayAlert("Received", "Received Marked Successful!", "Ok");

							DeliveredDeliveries.Clear();

							await DeliveredDeliveries.LoadMoreAsync();

							CompletedDeliveries.Clear();

							await CompletedDeliveries.LoadMoreAsync();
						});
					}
				}
				catch (Exception e)
				{
					CrossHUD.Current.Dismiss();

					Device.BeginInvokeOnMainThread(() =>
					{
						page.DisplayAlert("Received", "Unable to update!\r\n" + e.Message, "Ok");
					});
				}

                // Reached after success, a false status and a caught exception alike, so the HUD
                // is dismissed however the update ended.
                CrossHUD.Current.Dismiss();
            }
        }

        #endregion Received

        #region Dial Command

        Command dialCommand;
        public const string DialCommandPropertyName = "DialCommand";
        public Command DialCommand
        {
            get
            {
                return dialCommand ?? (dialCommand = new Command(
                async (o) => { await ExecuteDialCommand(o); }));
            }
        }

        protected async Task ExecuteDialCommand(object o)
        {
            // Acts only on a DeliverySheet whose Mobile is not null; the call itself is made with
            // the deliveryman's name and number.
            if (o is DeliverySheet deliverySheet && deliverySheet.Mobile != null)
            {
                await Helpers.Utils.DialCall(page, deliverySheet.DeliverymanName, deliverySheet.DeliverymanMobile, null);
            }
        }

        #endregion Dial Command

        #region Tab Command

        Command tabCommand;
        public const string TabCommandPropertyName = "TabCommand";
        public Command TabCommand
        {
            get
            {
                return tabCommand ?? (tabCommand = new Command(
                async (action) => { await ExecuteTabCommand(action); }));
            }
        }

        protected async Task ExecuteTabCommand(object o)
        {
            // Each comparison ignores case, so the upper-case labels in DeliveryTabs match. A
            // string that matches none of the three leaves all flags unchanged, and the command
            // only ever sets a flag to true.
            var val = o as string;
            if (val.Equals("pending", StringComparison.OrdinalIgnoreCase))
            {
                PendingTabVisible = true;
            }
            if (val.Equals("delivered", StringComparison.OrdinalIgnoreCase))
            {
                DeliveredTabVisible = true;
            }
            if (val.Equals("completed", StringComparison.OrdinalIgnoreCase))
            {
                CompletedTabVisible = true;
            }

            await Task.Delay(10);
        }

        #endregion Tab Command

        #region Settings
        List<string> deliveryTabs;
        public List<string> DeliveryTabs
        {
            get
            {
                return deliveryTabs;
            }
            set
            {
                deliveryTabs = value;
                OnPropertyChanged();
            }
        }

        int selectedDeliveryTab;
        public int SelectedDeliveryTab
        {
            get
            {
                return selectedDeliveryTab;
            }
            set
            {
                selectedDeliveryTab = value;
                OnPropertyChanged();
            }
        }

        bool pendingTabVisible = false;
        public bool PendingTabVisible
        {
            get
            {
                return pendingTabVisible;
            }
            set
            {
                // Assigning the current value does nothing, which is why the constructor's later
                // false assignments have no effect.
                if (value == pendingTabVisible)
                    return;

                // Setting this flag to true clears the other two through their fields, so their
                // setters and their loads do not run; their notifications are still raised so
                // bound views update.
                completedTabVisible = !(value);
                OnPropertyChanged("CompletedTabVisible");

                deliveredTabVisible = !(value);
                OnPropertyChanged("DeliveredTabVisible");

                pendingTabVisible = value;
                OnPropertyChanged();

                // This is the lazy first load: a list that already holds sheets is kept as it is
                // when its tab is shown again. The null check covers the constructor, where this
                // setter runs before the lists exist.
                if (PendingDeliveries != null && PendingDeliveries.Count == 0)
                {
                    // load the next page
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await PendingDeliveries.LoadMoreAsync();
                    });
                }
            }
        }

        bool deliveredTabVisible = false;
        public bool DeliveredTabVisible
        {
            get
            {
                return deliveredTabVisible;
            }
            set
            {
                if (value == deliveredTabVisible)
                    return;

                // Mirrors PendingTabVisible: selecting Delivered clears the other two fields
                // directly and loads its own list only when it is empty.
                pendingTabVisible = !(value);
                OnPropertyChanged("PendingTabVisible");

                completedTabVisible = !(value);
                OnPropertyChanged("CompletedTabVisible");

                deliveredTabVisible = value;
                OnPropertyChanged();

                if (DeliveredDeliveries != null && DeliveredDeliveries.Count == 0)
				{
					// load the next page
					Device.BeginInvokeOnMainThread(async () =>
					{
						await DeliveredDeliveries.LoadMoreAsync();
					});
				}
            }
        }

        bool completedTabVisible = false;
        public bool CompletedTabVisible
        {
            get
            {
                return completedTabVisible;
            }
            set
            {
                if (value == completedTabVisible)
                    return;

                // Same pattern for Completed: the other two fields are cleared directly, then the
                // Completed list loads if it is empty.
                pendingTabVisible = !(value);
                OnPropertyChanged("PendingTabVisible");

                deliveredTabVisible = !(value);
                OnPropertyChanged("DeliveredTabVisible");

                completedTabVisible = value;
                OnPropertyChanged();
                
                // load the next page
                if (CompletedDeliveries != null && CompletedDeliveries.Count == 0)
				{
					// load the next page
					Device.BeginInvokeOnMainThread(async () =>
					{
						await CompletedDeliveries.LoadMoreAsync();
					});
				}
            }
        }
        #endregion Settings

        #endregion Command
    }
}
