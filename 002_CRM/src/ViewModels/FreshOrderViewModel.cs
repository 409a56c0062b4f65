/*
 * Drives an order-entry page. It sets app-wide display flags and builds paged collections for
 * companions, outstandings, companies, products, product availability, draft orders and order
 * items. It wires 600 ms restartable timers so that typing pauses, not keystrokes, start searches.
 * LoadCompanions, LoadProducts and UpdateStocks download in fixed-size pages by calling themselves
 * recursively, gathering rows in the matching InProcess collection under a lock. They then rewrite
 * the local database table on a background task. The constructor queues InitializePage, then
 * SelectInitialCompanion when a companion was passed, then after 100 ms OnAppearingAsync, all on
 * the main thread.
 */
using CRM.CrossDevice;
using CRM.Extensions;
using CRM.Pages;
using CRM.Repositories;
using CRM.Services.Database;
using CRM.Services.Api;
using CRM.Shared.InfiniteScrolling;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using CRM.Helpers;
using Timer = CRM.Helpers.Timer;
using CRM.Helpers.Models;

namespace CRM.ViewModels
{
	public partial class FreshOrderViewModel : BindableObject, IBackButtonSense
	{
		/// <summary>
		/// When non-null and the user is a Retailer, product and stock reads and writes use this
		/// context; otherwise they use the shared CRMApp.db.
		/// </summary>
		DatabaseContext db = null;
		Pages.FreshOrder page;
		/// <summary>
		/// Set from the constructor argument; a non-null value makes the constructor queue
		/// SelectInitialCompanion after InitializePage.
		/// </summary>
		private Helpers.Models.Companion companion;
		bool isActiveOrderer = true;
		bool supressEvent = false;

		/// <summary>
		/// Each timer calls its tick method after 600 ms; the tick stops the timer first, so a
		/// search runs once per pause in typing.
		/// </summary>
		private Timer loadCompaniesTimer;
		private Timer loadProductsTimer;
		private Timer loadCompanionsTimer;
		private Timer loadProductsAvailibilityTimer;

		/// <summary>
		/// Disposed in the finalizer if it was ever created.
		/// </summary>
		CancellationTokenSource source;

		/// <summary>
		/// Guard the AddRange calls that fill CompanionsInProcess, ProductsInProcess and
		/// StocksInProcess while a paged download is running; lockProduct also guards cleanSearch.
		/// </summary>
		private object lockCompanion = new object();
		private object lockProduct = new object();
		private object lockStock = new object();
		/// <summary>
		/// Set to true once a product download gets past its guards, and back to false after the
		/// database write or when an exception is caught.
		/// </summary>
		bool loadingProducts = false;
		/// <summary>
		/// Set to true under lockProduct just before each availability search replaces its list.
		/// </summary>
		private bool cleanSearch = true;

		public FreshOrderViewModel(Pages.FreshOrder page, Helpers.Models.Companion companion = null)
		{
			this.page = page;
			this.companion = companion;
			OrderTabs = new List<string> { "By Companion", "By Product" };
			ByCompanionTabVisible = true;
			// The By Product tab is enabled only for Retailer users, compared without regard to
			// case; a null UserKind leaves it disabled.
			if (CRMApp.User.UserKind != null && CRMApp.User.UserKind.Equals("Retailer", StringComparison.OrdinalIgnoreCase))
				ByProductEnabled = true;

			page.ToolbarItems.Remove(page.Preview);
			OrderDetailsVisible = true;
			// These are static flags on CRMApp, so the values set here stay in effect for whatever
			// reads them after this page opens.
			CRMApp.ShowClosing = false;
			CRMApp.ShowPrices = true;
			CRMApp.ShowScheme = true;
			CRMApp.EnableSchemeEdit = false;
			CRMApp.EnableSchemePEdit = false;
			CRMApp.EnableHalfScheme = false;
			EnableSchemeEdit = false;
			EnableSchemePEdit = false;

			loadCompaniesTimer = new Timer(TimeSpan.FromMilliseconds(600), LoadCompaniesTick);
			loadProductsTimer = new Timer(TimeSpan.FromMilliseconds(600), LoadProductsTick);
			loadCompanionsTimer = new Timer(TimeSpan.FromMilliseconds(600), LoadCompanionsTick);
			loadProductsAvailibilityTimer = new Timer(TimeSpan.FromMilliseconds(600), LoadProductsAvailibilityTick);

			CompanionsVisible = true;
			ProductsVisible = false;
			CompanionDetailVisible = false;

			// The Unfiltered collections hold the full downloaded set, InProcess gathers pages
			// during a download, and the collection without a suffix is the paged list the view
			// binds to.
			CompanionsUnfiltered = new InfiniteScrollCollection<Helpers.Models.Companion>();
			CompanionsInProcess = new InfiniteScrollCollection<Helpers.Models.Companion>();
			Companions = new InfiniteScrollCollection<Helpers.Models.Companion> {
				OnLoadMore = LoadMoreCompanionsAsync,
				OnCanLoadMore = CanLoadMoreCompanions,
				OnAfterLoadMore = AfterLoadMoreCompanions
			};
			// Every outstanding row is requested in one call with offset 0 and limit 99999; any
			// exception gives the collection a null result instead of propagating.
			Outstandings = new InfiniteScrollCollection<Helpers.Models.Outstanding> {
				OnLoadMore = async () => {
					try {
						return await CompanionApi.Outstanding(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, "", "", 0, 99999);
					} catch (Exception) {
						return null;
					}
				},
				OnCanLoadMore = CanLoadMoreOutstandings
			};
			Companies = new InfiniteScrollCollection<Helpers.Models.Product> {
				OnLoadMore = LoadMoreCompaniesAsync,
				OnCanLoadMore = CanLoadMoreCompanies
			};
			ProductsUnfiltered = new InfiniteScrollCollection<Helpers.Models.Product>();
			ProductsInProcess = new InfiniteScrollCollection<Helpers.Models.Product>();
			// Products, ProductsAvailibility and DraftOrders page by CompanionPageSize (50); the
			// other collections keep their default page size.
			Products = new InfiniteScrollCollection<Helpers.Models.Product> {
				PageSize = CompanionPageSize,
				OnLoadMore = LoadMoreProductsAsync,
				OnCanLoadMore = CanLoadMoreProducts,
				OnAfterLoadMore = AfterLoadMoreProducts
			};
			ProductsAvailibility = new InfiniteScrollCollection<Helpers.Models.Product> {
				PageSize = CompanionPageSize,
				OnLoadMore = LoadMoreProductsAvailibilityAsync,
				OnCanLoadMore = CanLoadMoreProductsAvailibility,
				OnAfterLoadMore = AfterLoadMoreProductsAvailibility
			};
			StocksInProcess = new InfiniteScrollCollection<Helpers.Models.Stock>();
			// OnCanLoadMore always returns false, so scrolling never fetches order items;
			// OnLoadMore returns null.
			OrderItems = new InfiniteScrollCollection<Helpers.Models.OrderItem> {
				OnLoadMore = () => null,
				OnCanLoadMore = () => false
			};
			DraftOrders = new InfiniteScrollCollection<Helpers.Models.Order> {
				PageSize = CompanionPageSize,
				OnLoadMore = LoadMoreDraftOrdersAsync,
				OnCanLoadMore = CanLoadMoreDraftOrders,
				OnAfterLoadMore = AfterLoadMoreDraftOrders
			};

			// Both actions go on the main-thread queue in this order, so the draft load starts
			// before the initial companion is selected.
			Device.BeginInvokeOnMainThread(InitializePage);
			if (this.companion != null)
				Device.BeginInvokeOnMainThread(SelectInitialCompanion);

			// After a 100 ms delay on a pool thread, StartInitialLoadAsync queues OnAppearingAsync
			// back on the main thread.
			Task.Delay(100).ContinueWith<Task>(StartInitialLoadAsync);
		}

		~FreshOrderViewModel()
		{
			if (source != null)
				source.Dispose();
		}

		/// <summary>
		/// An empty list (a first load, or a refresh that cleared it) may always load; otherwise
		/// loading goes on while the last page came back full.
		/// </summary>
		private bool CanLoadMoreCompanions() => Companions.Count == 0 || CanLoadMoreCompanion;
		/// <summary>
		/// These lists rely on the collection's own ShouldLoadMore, unlike companions, which use
		/// the CanLoadMoreCompanion field.
		/// </summary>
		private bool CanLoadMoreCompanies() => Companies.Count == 0 || Companies.ShouldLoadMore;
		private bool CanLoadMoreProducts() => Products.Count == 0 || Products.ShouldLoadMore;
		private bool CanLoadMoreProductsAvailibility() => ProductsAvailibility.Count == 0 || ProductsAvailibility.ShouldLoadMore;
		private bool CanLoadMoreDraftOrders() => DraftOrders.Count == 0 || DraftOrders.ShouldLoadMore;
		// Outstandings come in one call covering every row, so only an empty list loads.
		private bool CanLoadMoreOutstandings() => Outstandings.Count == 0;

		/// <summary>
		/// Clears the loading flag and sets HasProducts, so the view can show an empty state when a
		/// load returns no rows.
		/// </summary>
		private void AfterLoadMoreProducts()
		{
			IsLoadingProducts = false;
			HasProducts = Products.Count > 0;
		}

		/// <summary>
		/// Stops and hides the page's activity indicator and updates HasProductsAvailibility; the
		/// work is marshalled to the main thread because it touches page controls.
		/// </summary>
		private void AfterLoadMoreProductsAvailibility()
		{
			Device.BeginInvokeOnMainThread(() => {
				page.Indic.IsRunning = false;
				page.Indic.IsVisible = false;
				HasProductsAvailibility = ProductsAvailibility.Count > 0;
			});
		}

		private void AfterLoadMoreDraftOrders()
		{
			Device.BeginInvokeOnMainThread(() => HasDrafts = DraftOrders.Count > 0);
		}

		/// <summary>
		/// Runs first on the main thread. A Retailer's By Product tab opens on the draft list, so
		/// the drafts load here.
		/// </summary>
		private async void InitializePage()
		{
			// Only a Retailer has ByProductEnabled set, so only a Retailer loads drafts here.
			if (ByProductEnabled)
				await DraftOrders.LoadMoreAsync();
		}

		/// <summary>
		/// The initial load (companions, receivables, the companion download) runs on the main
		/// thread, because it fills bound lists.
		/// </summary>
		private Task StartInitialLoadAsync(Task delay)
		{
			Device.BeginInvokeOnMainThread(OnAppearingAsync);
			return Task.CompletedTask;
		}

		// The search timers repeat until stopped: each tick stops its timer, so one pause in
		// typing runs one search from the first page.
		private void LoadCompaniesTick()
		{
			loadCompaniesTimer.Stop();
			UpdateCompanies();
		}

		private void LoadProductsTick()
		{
			loadProductsTimer.Stop();
			UpdateProducts();
		}

		private void LoadCompanionsTick()
		{
			loadCompanionsTimer.Stop();
			IsLoadingCompanions = true;
			UpdateCompanions();
		}

		// A search shows its results in place of the draft list.
		private async void LoadProductsAvailibilityTick()
		{
			loadProductsAvailibilityTimer.Stop();
			DraftOrderVisible = false;
			lock (lockProduct)
				cleanSearch = true;
			await ProductsAvailibility.ReplaceAsync();
		}

		/// <summary>
		/// Downloads every companion 500 at a time, using CompanionsInProcess.Count as the offset;
		/// for 1200 companions the calls ask for offsets 0, 500 and 1000, and the last page of 200
		/// ends the paging. Every exception is swallowed, so a failure leaves the table unchanged
		/// or partly written.
		/// </summary>
		private async Task LoadCompanions()
		{
			try {
				// Offline, the method returns without touching the list or the table.
				if (!CrossConnectivity.Current.IsConnected)
					return;

				DateTime? lastUpdated = await CompanionApi.LastUpdated(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password);
				DateTime? maxUpdated = await CRMApp.db.Companions.ExecuteScalarAsync<DateTime>("SELECT Max(LastUpdated) As MaxUpdated FROM Companions");
				// Skips the download when the server stamp is earlier than the newest local
				// LastUpdated plus 15 minutes. With a local maximum of 10:00, a server stamp of
				// 10:10 skips and 10:20 downloads.
				if (lastUpdated.HasValue && maxUpdated.HasValue && lastUpdated < maxUpdated.Value.AddMinutes(15))
					return;

				try {
					// The saved stamp defaults to DateTime.MinValue in the same format it is
					// parsed with; a stamp from the last 60 minutes skips the download, and a
					// parse failure is ignored so the download goes ahead.
					DateTime settingsUpdated = DateTime.ParseExact(CrossSettings.Current.GetValueOrDefault("Companions.LastUpdated", $"{DateTime.MinValue:yyyy-MM-dd HH:mm:ss}", (string)null), "yyyy-MM-dd HH:mm:ss", null);
					if (settingsUpdated != DateTime.MinValue && settingsUpdated > DateTime.Now.AddMinutes(-60))
						return;
				} catch (Exception) {
				}

				// These locals apply to this call only; the CanLoadMoreCompanion field that
				// CanLoadMoreCompanions reads is not changed here.
				bool CanLoadMoreCompanion = true;
				int CompanionLimit = 500;
				var companions = await CompanionApi.MyCompanions(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, "", "", "", CompanionsInProcess.Count, CompanionLimit);
				if (companions != null && companions.Count > 0) {
					lock (lockCompanion) {
						CompanionsInProcess.AddRange(companions);
					}
				}
				// A null page or one shorter than the limit means the server has no more rows.
				if (companions == null || companions.Count < CompanionLimit)
					CanLoadMoreCompanion = false;

				// A full page means there may be more, so the method calls itself and the next
				// offset is the larger InProcess count.
				if (CanLoadMoreCompanion) {
					await LoadCompanions();
					return;
				}

				// The unfiltered list receives the whole download before CompanionsInProcess is
				// cleared below, so it must be copied first.
				CompanionsUnfiltered.AddRange(CompanionsInProcess);
				List<Repositories.Companion> items = CompanionsInProcess.Select(x => UtilExtentions.ToCompanionEntity(x, null)).ToList();
				CompanionsInProcess.Clear();

				await Task.Run(async () => {
					var updates = new List<Repositories.Companion>();
					var inserts = new List<Repositories.Companion>();
					inserts.AddRange(items);
					// Every row with Id greater than zero is deleted before the insert, so the
					// table afterwards holds only this download.
					await CRMApp.db.Companions.Query().Where(x => x.Id > 0).DeleteAsync();
					items.Clear();
					items = null;
					GC.Collect();

					// Receivables are copied from outstandings by matching BuyerId to Code; if
					// Outstandings is still empty, entities keep whatever ToCompanionEntity gave
					// them.
					if (Outstandings != null && Outstandings.Count > 0) {
						foreach (Helpers.Models.Outstanding item in Outstandings) {
							Repositories.Companion entity = updates.Where(x => x.Code == item.BuyerId).FirstOrDefault();
							if (entity != null)
								entity.Receivable = item.PendingAmount;
							entity = inserts.Where(x => x.Code == item.BuyerId).FirstOrDefault();
							if (entity != null)
								entity.Receivable = item.PendingAmount;
						}
					}

					await CRMApp.db.Companions.UpdateOrInsertAsync(updates, inserts);
					// Records the sync time in the format the check above parses, which starts the
					// 60-minute skip window.
					CrossSettings.Current.AddOrUpdateValue("Companions.LastUpdated", $"{DateTime.Now:yyyy-MM-dd HH:mm:ss}", (string)null);
				});
			} catch (Exception) {
			}
		}

		/// <summary>
		/// Downloads products for SelectedCompanion 1000 at a time, in the same recursive way as
		/// LoadCompanions. forceUpdate skips the freshness check and is passed on to each recursive
		/// call.
		/// </summary>
		private async Task LoadProducts(bool forceUpdate = false)
		{
			try {
				if (SelectedCompanion == null)
					return;
				if (!CrossConnectivity.Current.IsConnected)
					return;

				loadingProducts = true;
				if (!forceUpdate) {
					DateTime? lastUpdated = await ProductApi.LastUpdated(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, SelectedCompanion.UserId);
					DateTime? maxUpdated = null;
					// A Retailer checks rows stored under the companion's UserId in db; other
					// users check rows under their Workspace in CRMApp.db. A Retailer with db null
					// leaves maxUpdated null, so the check never skips.
					if (db != null && CRMApp.User.UserKind.Equals("Retailer", StringComparison.OrdinalIgnoreCase))
						maxUpdated = await db.Products.ExecuteScalarAsync<DateTime>("SELECT Max(LastUpdated) As MaxUpdated FROM Products WHERE UserId=?", SelectedCompanion.UserId);
					else if (!CRMApp.User.UserKind.Equals("Retailer", StringComparison.OrdinalIgnoreCase))
						maxUpdated = await CRMApp.db.Products.ExecuteScalarAsync<DateTime>("SELECT Max(LastUpdated) As MaxUpdated FROM Products WHERE UserId=?", CRMApp.User.Workspace);

					// The rule is the same as for companions: the server stamp must be at least 15
					// minutes past the newest local row for the download to go ahead.
					if (lastUpdated.HasValue && maxUpdated.HasValue && lastUpdated < maxUpdated.Value.AddMinutes(15))
						return;
				}

				bool CanLoadMoreProduct = true;
				int ProductLimit = 1000;
				// The offset is the number of products already gathered in ProductsInProcess.
				var products = await ProductApi.Products(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, SelectedCompanion.UserId, "", "", "", ProductsInProcess.Count, ProductLimit);
				if (products != null && products.Count > 0) {
					lock (lockProduct) {
						ProductsInProcess.AddRange(products);
					}
				}
				if (products == null || products.Count < ProductLimit)
					CanLoadMoreProduct = false;

				if (CanLoadMoreProduct) {
					await LoadProducts(forceUpdate);
					return;
				}

				// Entities are built from ProductsInProcess before it is cleared two lines below.
				List<Repositories.Product> items = ProductsInProcess.Select(x => UtilExtentions.ToProductEntity(x, null)).ToList();
				ProductsUnfiltered.AddRange(ProductsInProcess);
				ProductsInProcess.Clear();

				await Task.Run(async () => {
					// Picks the same database as the freshness check above.
					DatabaseContext database = CRMApp.db;
					if (db != null && CRMApp.User.UserKind.Equals("Retailer", StringComparison.OrdinalIgnoreCase))
						database = db;

					var updates = new List<Repositories.Product>();
					var inserts = new List<Repositories.Product>();
					// Each row is stamped with the UserId that the freshness query filters on: the
					// companion's for a Retailer, the Workspace for others.
					foreach (Repositories.Product product in items) {
						if (CRMApp.User.UserKind.Equals("Retailer", StringComparison.OrdinalIgnoreCase))
							product.UserId = SelectedCompanion.UserId;
						else
							product.UserId = CRMApp.User.Workspace;
					}
					inserts.AddRange(items);
					// Deletes every product with Id greater than zero in the chosen database, not
					// only rows for this UserId, then inserts all downloaded rows.
					await database.Products.Query().Where(x => x.Id > 0).DeleteAsync();
					items.Clear();
					items = null;
					GC.Collect();
					await database.Products.UpdateOrInsertAsync(updates, inserts);
					GC.Collect();
					// Cleared inside the background task, so it turns false only after the write
					// finishes.
					loadingProducts = false;
				});
			} catch (Exception) {
				loadingProducts = false;
			}
		}

		/// <summary>
		/// Refreshes Closing and ClosingUpdated on products already stored locally, fetching stock
		/// rows 2000 at a time with the same recursive paging and the 15-minute freshness rule on
		/// ClosingUpdated. A stock row whose product code has no local product is dropped.
		/// </summary>
		private async Task UpdateStocks()
		{
			try {
				if (SelectedCompanion == null)
					return;
				if (!CrossConnectivity.Current.IsConnected)
					return;

				DateTime? lastUpdated = await ProductApi.ClosingUpdated(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, SelectedCompanion.UserId);
				DateTime? maxUpdated = null;
				if (db != null && CRMApp.User.UserKind.Equals("Retailer", StringComparison.OrdinalIgnoreCase))
					maxUpdated = await db.Products.ExecuteScalarAsync<DateTime>("SELECT Max(ClosingUpdated) As MaxUpdated FROM Products WHERE UserId=?", SelectedCompanion.UserId);
				else if (!CRMApp.User.UserKind.Equals("Retailer", StringComparison.OrdinalIgnoreCase))
					maxUpdated = await CRMApp.db.Products.ExecuteScalarAsync<DateTime>("SELECT Max(ClosingUpdated) As MaxUpdated FROM Products WHERE UserId=?", CRMApp.User.Workspace);

				if (lastUpdated.HasValue && maxUpdated.HasValue && lastUpdated < maxUpdated.Value.AddMinutes(15))
					return;

				bool CanLoadMoreProduct = true;
				const int StockLimit = 2000;
				var stocks = await ProductApi.Stocks(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, SelectedCompanion.UserId, "", StocksInProcess.Count, StockLimit);
				if (stocks != null && stocks.Count > 0) {
					lock (lockStock) {
						StocksInProcess.AddRange(stocks);
					}
				}
				if (stocks == null || stocks.Count < StockLimit)
					CanLoadMoreProduct = false;

				if (CanLoadMoreProduct) {
					await UpdateStocks();
					return;
				}

				await Task.Run(async () => {
					DatabaseContext database = CRMApp.db;
					if (db != null && CRMApp.User.UserKind.Equals("Retailer", StringComparison.OrdinalIgnoreCase))
						database = db;

					var updates = new List<Repositories.Product>();
					foreach (Helpers.Models.Stock item in StocksInProcess) {
						Repositories.Product product = null;
						// Products are looked up by code together with the same UserId rule used
						// when the products were stored.
						if (CRMApp.User.UserKind.Equals("Retailer", StringComparison.OrdinalIgnoreCase))
							product = await database.Products.FindAsync(x => x.UserId == SelectedCompanion.UserId && x.ProductCode == item.ProductCode);
						else
							product = await database.Products.FindAsync(x => x.UserId == CRMApp.User.Workspace && x.ProductCode == item.ProductCode);

						if (product != null) {
							// A product whose closing values already match is left out, so only
							// changed rows are written.
							if (product.Closing == item.Closing && product.ClosingUpdated == item.ClosingUpdated)
								continue;
							product.Closing = item.Closing;
							product.ClosingUpdated = item.ClosingUpdated;
							updates.Add(product);
						}
					}
					// The stock list is cleared after the loop so the next call starts paging from
					// offset 0.
					StocksInProcess.Clear();
					GC.Collect();
					// Passes null inserts, because this step only updates existing rows.
					await database.Products.UpdateOrInsertAsync(updates, null);
					GC.Collect();
				});
			} catch (Exception) {
			}
		}

		/// <summary>
		/// Raises a change notification only when the value actually changes; the other boolean
		/// properties below follow the same pattern.
		/// </summary>
		public bool IsActiveOrderer {
			get {
				return isActiveOrderer;
			}
			set {
				if (value != isActiveOrderer) {
					isActiveOrderer = value;
					OnPropertyChanged("IsActiveOrderer");
				}
			}
		}
		public InfiniteScrollCollection<Helpers.Models.Companion> CompanionsUnfiltered { get; private set; }
		public InfiniteScrollCollection<Helpers.Models.Companion> CompanionsInProcess { get; private set; }
		public InfiniteScrollCollection<Helpers.Models.Companion> Companions { get; private set; }
		public InfiniteScrollCollection<Helpers.Models.Outstanding> Outstandings { get; private set; }

		public InfiniteScrollCollection<Helpers.Models.Product> Companies { get; private set; }

		public InfiniteScrollCollection<Helpers.Models.Product> ProductsUnfiltered { get; private set; }
		public InfiniteScrollCollection<Helpers.Models.Product> ProductsInProcess { get; private set; }
		public InfiniteScrollCollection<Helpers.Models.Product> Products { get; private set; }
		public InfiniteScrollCollection<Helpers.Models.Stock> StocksInProcess { get; private set; }
		public InfiniteScrollCollection<Helpers.Models.OrderItem> OrderItems { get; private set; }
		public InfiniteScrollCollection<Helpers.Models.Order> DraftOrders { get; private set; }
		public InfiniteScrollCollection<Helpers.Models.Product> ProductsAvailibility { get; private set; }

		private bool byProductEnabled = false;
		/// <summary>
		/// Used as the page size for Products, ProductsAvailibility and DraftOrders, despite its
		/// name.
		/// </summary>
		private const int CompanionPageSize = 50;

		public bool ByProductEnabled {
			get => byProductEnabled;
			set {
				if (value != byProductEnabled) {
					byProductEnabled = value;
					OnPropertyChanged(nameof(ByProductEnabled));
				}
			}
		}

		/// <summary>
		/// Read by CanLoadMoreCompanions once Companions is non-empty.
		/// </summary>
		private bool CanLoadMoreCompanion = true;

		/// <summary>
		/// The Has flags start as true so an empty-state view stays hidden until a load reports its
		/// count.
		/// </summary>
		private bool hasProducts = true;
		public bool HasProducts {
			get => hasProducts;
			set {
				if (value != hasProducts) {
					hasProducts = value;
					OnPropertyChanged(nameof(HasProducts));
				}
			}
		}
		private bool hasProductsAvailibility = true;
		public bool HasProductsAvailibility {
			get => hasProductsAvailibility;
			set {
				if (value != hasProductsAvailibility) {
					hasProductsAvailibility = value;
					OnPropertyChanged(nameof(HasProductsAvailibility));
				}
			}
		}

		private bool hasDrafts = true;

		public bool HasDrafts {
			get => hasDrafts;
			set {
				if (value != hasDrafts) {
					hasDrafts = value;
					OnPropertyChanged(nameof(HasDrafts));
				}
			}
		}

		/// <summary>
		/// Set to false by an availability search, so the results replace the draft list.
		/// </summary>
		private bool draftOrderVisible = true;
		public bool DraftOrderVisible {
			get => draftOrderVisible;
			set {
				if (value != draftOrderVisible) {
					draftOrderVisible = value;
					OnPropertyChanged(nameof(DraftOrderVisible));
				}
			}
		}
		private bool isDraftVisible = true;

		private string productAvailabilityText;
		/// <summary>
		/// Every change stops the pending search. A non-empty value restarts the 600 ms wait, while
		/// clearing the text cancels the search without running one. Typing "ab" then "abc" within
		/// 600 ms runs a single search.
		/// </summary>
		public string ProductAvailabilityText {
			get => productAvailabilityText;
			set {
				if (value != productAvailabilityText) {
					productAvailabilityText = value;
					OnPropertyChanged(nameof(ProductAvailabilityText));
					loadProductsAvailibilityTimer.Stop();
					if (!string.IsNullOrEmpty(value))
						loadProductsAvailibilityTimer.Start();
				}
			}
		}

		#region TabCommand Command

		/// <summary>
		/// Created on first access and reused after that.
		/// </summary>
		Command tabCommand;

		/// <summary>
		/// Gets the command that is executed when the TabCommand command is invoked.
		/// </summary>
		public Command TabCommand => tabCommand = tabCommand ?? new Command(async (action) => await ExecuteTabCommand(action));

		/// <summary>
		/// The property name for the <see cref="TabCommand"/> property.
		/// </summary>
		public const string TabCommandPropertyName = "TabCommand";

		/// <summary>
		/// Method that is associated with the TabCommand command is invoked.
		/// </summary>
		/// <param name="o">The command parameter.</param>
		protected async Task ExecuteTabCommand(object o)
		{
			// The parameter is a tab label; both tabs are hidden first, then the one whose label
			// matches (case-insensitive) is shown, so an unknown label leaves both hidden.
			var action = o as string;

			if (string.IsNullOrEmpty(action))
				return;

			ByCompanionTabVisible = false;
			ByProductTabVisible = false;
			if (action.Equals("By Companion", StringComparison.OrdinalIgnoreCase))
				ByCompanionTabVisible = true;
			if (action.Equals("By Product", StringComparison.OrdinalIgnoreCase))
				ByProductTabVisible = true;

			await Task.Delay(10);
		}
		#endregion
		/// <summary>
		/// The labels here must match the strings ExecuteTabCommand compares against, or selecting
		/// a tab hides both panels.
		/// </summary>
		List<string> orderTabs;
		public List<string> OrderTabs {
			get => orderTabs;
			set {
				orderTabs = value;
				OnPropertyChanged(nameof(OrderTabs));
			}
		}


		bool byCompanionTabVisible;
		public bool ByCompanionTabVisible {
			get => byCompanionTabVisible;
			set {
				if (value != byCompanionTabVisible) {
					byCompanionTabVisible = value;
					OnPropertyChanged(nameof(ByCompanionTabVisible));
				}
			}
		}

		bool byProductTabVisible;
		public bool ByProductTabVisible {
			get => byProductTabVisible;
			set {
				if (value != byProductTabVisible) {
					byProductTabVisible = value;
					OnPropertyChanged(nameof(ByProductTabVisible));
				}
			}
		}

		bool isImageVisible;

		public bool IsImageVisible {
			get => isImageVisible;
			set {
				if (value != isImageVisible) {
					isImageVisible = value;
					OnPropertyChanged(nameof(IsImageVisible));
				}
			}
		}
		double quantity;
		double free;
		string remarks;
		string orderRemarks;
		bool enableSchemeEdit;
		double scheme;
		bool enableSchemePEdit;
		double productAmount;
		#region UnfocusedCommand Command

		Command unfocusedCommand;

		/// <summary>
		/// The property name for the <see cref="UnfocusedCommand"/> property.
		/// </summary>
		public const string UnfocusedCommandPropertyName = "UnfocusedCommand";

		#endregion

		#region ToggleDetailCommand Command

		bool companyFilterEnabled;

		bool companionsVisible;

		bool productsVisible;
		bool companyListVisible;
		bool productListVisible;

		bool orderDetailsVisible;
		bool companionDetailVisible;
		Command toggleDetailCommand;

		/// <summary>
		/// The property name for the <see cref="ToggleDetailCommand"/> property.
		/// </summary>
		public const string ToggleDetailCommandPropertyName = "ToggleDetailCommand";

		#endregion
		string searchCompany;

		string searchProduct;

		Helpers.Models.Companion selectedCompanion;
		double payableAmount;
		long limitDays;

		Helpers.Models.Product selectedCompany;

		Helpers.Models.Product selectedProduct;

		Helpers.Models.OrderItem selectedOrderItem;

		/// <summary>
		/// The default deliveryOption is the first entry of this list, written out as the same
		/// text.
		/// </summary>
		private List<string> deliveryOptions = new List<string> { "Delivery to Store", "Pickup from Counter" };
		string deliveryOption = "Delivery to Store";

		#region FocusSenseCommand Command

		Command focusSenseCommand;

		/// <summary>
		/// The property name for the <see cref="FocusSenseCommand"/> property.
		/// </summary>
		public const string FocusSenseCommandPropertyName = "FocusSenseCommand";

		#endregion

		#region ItemTapCommand Command

		Command itemTapCommand;

		/// <summary>
		/// The property name for the <see cref="ItemTapCommand"/> property.
		/// </summary>
		public const string ItemTapCommandPropertyName = "ItemTapCommand";

		#endregion
		#region AvailibilityTapCommand Command

		Command availibilityTapCommand;

		/// <summary>
		/// The property name for the <see cref="AvailibilityTapCommand"/> property.
		/// </summary>
		public const string AvailibilityTapCommandPropertyName = "AvailibilityTapCommand";

		#endregion

		#region UpdateOrder Command

		Command updateOrderCommand;

		/// <summary>
		/// The property name for the <see cref="UpdateOrderCommand"/> property.
		/// </summary>
		public const string UpdateOrderCommandPropertyName = "UpdateOrderCommand";

		#endregion

		#region UpdateInline Command

		Command updateInlineCommand;

		/// <summary>
		/// The property name for the <see cref="UpdateInlineCommand"/> property.
		/// </summary>
		public const string UpdateInlineCommandPropertyName = "UpdateInlineCommand";

		#endregion

		#region DeleteOrder Command

		Command deleteOrderItemCommand;

		/// <summary>
		/// The property name for the <see cref="DeleteOrderItemCommand"/> property.
		/// </summary>
		public const string DeleteOrderItemCommandPropertyName = "DeleteOrderItemCommand";

		#endregion

		#region DeleteDraftOrder Command

		Command deleteDraftOrderItemCommand;

		/// <summary>
		/// The property name for the <see cref="DeleteDraftOrderItemCommand"/> property.
		/// </summary>
		public const string DeleteDraftOrderItemCommandPropertyName = "DeleteDraftOrderItemCommand";

		#endregion

		#region EditOrder Command

		Command editOrderItemCommand;

		/// <summary>
		/// The property name for the <see cref="EditOrderItemCommand"/> property.
		/// </summary>
		public const string EditOrderItemCommandPropertyName = "EditOrderItemCommand";

		#endregion

		#region Dial Command

		Command dialCommand;

		/// <summary>
		/// The property name for the <see cref="DialCommand"/> property.
		/// </summary>
		public const string DialCommandPropertyName = "DialCommand";

		#endregion

		#region Refresh Command

		Command refreshCommand;

		/// <summary>
		/// The property name for the <see cref="RefreshCommand"/> property.
		/// </summary>
		public const string RefreshCommandPropertyName = "RefreshCommand";

		#endregion

		#region RefreshScheme Command

		Command refreshSchemeCommand;

		/// <summary>
		/// The property name for the <see cref="RefreshSchemeCommand"/> property.
		/// </summary>
		public const string RefreshSchemeCommandPropertyName = "RefreshSchemeCommand";

		#endregion

		#region AvailibilityRefresh Command

		Command availibilityRefreshCommand;

		/// <summary>
		/// The property name for the <see cref="AvailibilityRefreshCommand"/> property.
		/// </summary>
		public const string AvailibilityRefreshCommandPropertyName = "AvailibilityRefreshCommand";

		#endregion

		#region ActionSheet Command

		Command actionCommand;

		/// <summary>
		/// The property name for the <see cref="ActionCommand"/> property.
		/// </summary>
		public const string ActionCommandPropertyName = "ActionCommand";

		#endregion

		#region SelectCompanion Command

		Command selectCompanionCommand;

		/// <summary>
		/// The property name for the <see cref="SelectCompanionCommand"/> property.
		/// </summary>
		public const string SelectCompanionCommandPropertyName = "SelectCompanionCommand";

		#endregion

		private Command showImages;

		public const string ShowImagesPropertyName = "ShowImages";
	}
}
