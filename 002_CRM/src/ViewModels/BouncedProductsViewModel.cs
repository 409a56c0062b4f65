/*
 * Pages bounced products from the order API into an infinite-scroll collection, filtered by
 * ProductText. Each edit of the text restarts a one-second timer. When it fires, the next load is
 * marked as a fresh search and the collection is replaced on the main thread. Each load asks for
 * 50 items, starting at 0 for a fresh search or at the current count otherwise. Construction
 * starts the first load, and RefreshCommand clears the collection and reloads it.
 */
using CRM.Helpers.Models;
using CRM.Services.Api;
using CRM.Shared.InfiniteScrolling;
using CRM.Helpers;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Timer = CRM.Helpers.Timer;

namespace CRM.ViewModels
{
    public class BouncedProductsViewModel : BindableObject
    {
        private Page page;
		private Timer loadProductsTimer;
		object lockObj = new object();

		public static readonly BindableProperty IsBusyProperty = BindableProperty.Create(nameof(IsBusy), typeof(bool), typeof(BouncedProductsViewModel), false);

		public InfiniteScrollCollection<OrderItem> Products { get; private set; }

		private string productText;
		public string ProductText
		{
			get { return productText; }
			set
			{
				if (value != productText)
				{
					productText = value;
					OnPropertyChanged(nameof(ProductText));
					// Stopping before any restart debounces typing: each keystroke resets the
					// one-second wait. Clearing the text leaves the timer stopped, so no search
					// runs.
					loadProductsTimer.Stop();
					if (!string.IsNullOrEmpty(value))
					{
						loadProductsTimer.Start();
					}
				}
			}
		}

		public bool IsBusy
		{
			get { return (bool)GetValue(IsBusyProperty); }
			set { SetValue(IsBusyProperty, value); }
		}

		private bool cleanSearch = true;

		public BouncedProductsViewModel(Page page)
        {
			CRMApp.ShowClosing = false;
			this.page = page;
			loadProductsTimer = new Timer(TimeSpan.FromMilliseconds(1000), async () => {
				// The callback stops its own timer, so one edit triggers one search.
				loadProductsTimer.Stop();
				lock (lockObj)
				{
					// Makes the next OnLoadMore request from index 0 instead of appending.
					cleanSearch = true;
				}
				Device.BeginInvokeOnMainThread(async () =>
				{
					await Products.ReplaceAsync();
				});
			});
			Products = new InfiniteScrollCollection<OrderItem>
			{
				PageSize = 50,
				OnLoadMore = async () =>
				{
					try
					{
						await Task.Delay(10);
						var index = 0;
						// With two full pages loaded and no new search, Count is 100, so the
						// request asks for items 100 to 149.
						if (!cleanSearch)
						{
							index = Products.Count;
						}
						var items = await OrderApi.BouncedProducts(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, ProductText, index, Products.PageSize);
						Products.ShouldLoadMore = true;
						// A short page ends scrolling, for example 30 items against a page size of
						// 50, and so does a null result.
						if (items == null || (items.Count < Products.PageSize))
						{
							Products.ShouldLoadMore = false;
						}
						lock (lockObj)
						{
							// Cleared only after a successful request, so later scroll loads
							// append.
							cleanSearch = false;
						}
						return items;
					}
					catch (Exception)
					{
						Device.BeginInvokeOnMainThread(() =>
						{
						});
					}
					// A failed request yields null.
					return null;
				},
				OnCanLoadMore = () =>
				{
					return Products.ShouldLoadMore;
				}
			};

			Device.BeginInvokeOnMainThread(async () =>
			{
				await Products.LoadMoreAsync();
			});
		}

		Command itemTapCommand;
		public const string ItemTapCommandPropertyName = "ItemTapCommand";
		public Command ItemTapCommand
		{
			get { return itemTapCommand ?? (itemTapCommand = new Command(async (o) => await ExecuteItemTapCommand(o))); }
		}

		protected async Task ExecuteItemTapCommand(object o)
		{
			await Task.Run(() =>
			{
			});
		}

		Command refreshCommand;
		public const string RefreshCommandPropertyName = "RefreshCommand";
		public Command RefreshCommand
		{
			get { return refreshCommand ?? (refreshCommand = new Command(async () => await ExecuteRefreshCommand())); }
		}

		protected async Task ExecuteRefreshCommand()
		{
			await Task.Delay(10);
			
			Device.BeginInvokeOnMainThread(async () =>
			{
				// Re-enables loading that a short page had turned off. After Clear, Count is 0, so
				// the load starts at index 0.
				Products.ShouldLoadMore = true;
				lock (lockObj)
				{
					Products.Clear();
				}
				await Products.LoadMoreAsync();
			});
		}

		Command actionCommand;
		public const string ActionCommandPropertyName = "ActionCommand";
		public Command ActionCommand
		{
			get { return actionCommand ?? (actionCommand = new Command(async (action) => await ExecuteActionCommand(action))); }
		}

		protected async Task ExecuteActionCommand(object o)
		{
			await Task.Delay(100);
			
		}

		Command dialCommand;
		public const string DialCommandPropertyName = "DialCommand";
		public Command DialCommand
		{
			get { return dialCommand ?? (dialCommand = new Command(async (o) => await ExecuteDialCommand(o))); }
		}

		protected async Task ExecuteDialCommand(object o)
		{
			// Only a Product argument dials; any other argument does nothing.
			var product = o as Product; 
			if (product != null)
			{
				await Utils.DialCall(page, product.Supplier, product.CellPhone, null);
			}
		}
	}
}
