/*
 * Drives a two-panel screen: a searchable, infinitely scrolling list of companions, and for the
 * tapped companion a total pending amount plus a paged bill-wise outstanding list. Companion pages
 * come from the local database when it has name matches, otherwise from the API, or from an
 * in-memory copy that a background task fills in 500-item batches. Typing in the search box
 * restarts a 600 ms timer that reloads the list from index zero. The cleanSearch flag, guarded by
 * lockCompanion, coordinates this. Selecting a companion switches panels and starts the
 * outstanding loads; the back button reverses the switch.
 */
using System.Linq;
using System.Threading.Tasks;
using CRM.Services.Api;
using Xamarin.Forms;
using CRM.Helpers.Models;
using CRM.Helpers;
using Timer = CRM.Helpers.Timer;
using CRM.Shared.InfiniteScrolling;
using System;
using System.Collections.Generic;
using System.IO;
using CRM.Extensions;
using CRM.Pages;
using CRM.Services;
using CRM.Repositories;
using Companion = CRM.Helpers.Models.Companion;
using Outstanding = CRM.Helpers.Models.Outstanding;

namespace CRM.ViewModels
{
	/// <summary>
	/// Outstanding view model.
	/// </summary>
	public class OutstandingViewModel : BindableObject, IBackButtonSense
	{
		/// <summary>
		/// Used to show alerts, to add or remove the Share toolbar item, and to reach the search
		/// field when the page is a Pages.Outstanding.
		/// </summary>
		private Page page;

		public OutstandingViewModel(Page page)
		{
			this.page = page;

			// Debounce timer that the SearchCompanion setter restarts on every change. When it
			// fires it stops itself, so it runs once per pause. It sets cleanSearch so the reload
			// starts at index zero, then replaces the list contents.
			loadCompanionsTimer = new Timer(TimeSpan.FromMilliseconds(600), async () =>
			{
				loadCompanionsTimer.Stop();
				lock (lockCompanion) { cleanSearch = true; };
				await Companions.ReplaceAsync();
			});

			// Start with only the companion list showing; the outstanding panel and the detail
			// section stay hidden until a companion is tapped.
			CompanionsVisible = true;
			OutstandingVisible = false;
			CompanionDetailVisible = false;

			// CompanionsInProcess collects API batches while the background load runs;
			// CompanionsUnfiltered only receives them once the whole list has arrived.
			CompanionsUnfiltered = new InfiniteScrollCollection<Companion>();
			CompanionsInProcess = new InfiniteScrollCollection<Companion>();

			Companions = new InfiniteScrollCollection<Companion>
			{
				OnLoadMore = async () =>
				{
					try
					{
						await Task.Delay(10);

						// A new search starts at zero; otherwise paging continues after the rows
						// already shown, e.g. with 50 shown the next page skips 50 and takes 50.
						int startIndex = 0;
						if (!cleanSearch)
							startIndex = Companions.Count;

						var term = SearchCompanion ?? string.Empty;
						term = term.Trim().ToLower();

						// Source order: local database rows whose name starts with the lower-cased
						// term; if there are none and the full in-memory list is not ready, the
						// API with the term and paging; otherwise a prefix filter over the
						// in-memory list.
						var loadedCompanions = await CRMApp.db.Companions.GetAsync(x => x.Name.ToLower().StartsWith(term));
						List<Companion> companions;

						if (loadedCompanions != null && loadedCompanions.Any())
						{
							companions = loadedCompanions.Skip(startIndex).Take(CompanionPageSize).Select(x => x.ToCompanionModel()).ToList();
						}
						else if (CompanionsUnfiltered == null || CompanionsUnfiltered.Count == 0)
						{
							companions = await CompanionApi.MyCompanions(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, string.Empty, string.Empty, term, startIndex, CompanionPageSize);
						}
						else
						{
							companions = CompanionsUnfiltered.Where(x => x.Name.ToLower().StartsWith(term)).Skip(startIndex).Take(CompanionPageSize).ToList();
						}

						// Cleared after the page is built, so later scroll loads append instead of
						// restarting at zero.
						lock (lockCompanion) { cleanSearch = false; };

						// A short page marks the end. For example, 30 results with a page size of
						// 50 stop further loads. Exactly 50 allows one more request, which may
						// come back empty.
						CanLoadMoreCompanion = true;
						if (companions == null || companions.Count < CompanionPageSize)
						{
							CanLoadMoreCompanion = false;
						}
            
						return companions;
					}
					catch (Exception ex)
					{
						// Errors are shown on the main thread and the loader falls through to
						// return null.
						Device.BeginInvokeOnMainThread(() =>
						{
							page.DisplayAlert("Companions", $"{ex.Message}", "Ok");
						});
					}

					return null;
				},
				OnCanLoadMore = () => CanLoadMoreCompanion
			};

			Outstandings = new InfiniteScrollCollection<Outstanding>
			{
				OnLoadMore = async () =>
				{
					try
					{
						new Entry();
						VisualTreeHelper.GetChildren<Entry>(page);
						// With no companion selected there is nothing to page through.
						if (SelectedCompanion == null) return null;

						// The offset is the number of rows already loaded, 50 rows per request.
						var outstandings = await CompanionApi.OutstandingBillWise(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, SelectedCompanion.Code, SelectedCompanion.UserId, Outstandings.Count, OutstandingPageSize);

						// Only switched off here; the SelectedCompanion setter turns it back on
						// before reloading.
						if (outstandings == null || outstandings.Count < OutstandingPageSize)
							CanLoadMoreOutstanding = false;

						return outstandings;
					}
					catch (Exception ex)
					{
						Device.BeginInvokeOnMainThread(() =>
						{
							page.DisplayAlert("Outstanding", $"{ex.Message}", "Ok");
						});
					}

					return null;
				},
				OnCanLoadMore = () => CanLoadMoreOutstanding,
				OnAfterLoadMore = () =>
				{
					// Writes the backing field directly and raises the notification on the main
					// thread, so an empty result shows the no-records state.
					hasRecords = Outstandings.Count > 0;
					Device.BeginInvokeOnMainThread(() =>
					{
						OnPropertyChanged("HasRecords");
					});
				}
			};

			// The first visible page is requested on the main thread while the full companion list
			// is fetched in the background below.
			Device.BeginInvokeOnMainThread(async () => 
			{
				await Companions.LoadMoreAsync();
			});

			Task.Factory.StartNew(async () => 
			{
				CanLoadMoreCompanion = true;
				await LoadCompanions();
			});
		}

		/// <summary>
		/// Recursively pages through every companion from the API, using CompanionsInProcess.Count
		/// as the offset. With 1200 companions the batches are 500, 500 and 200; the short third
		/// batch ends the recursion, and all 1200 move to CompanionsUnfiltered. Exceptions are
		/// swallowed, so a failure leaves CompanionsUnfiltered empty.
		/// </summary>
		async Task LoadCompanions()
		{
			try
			{
				var canLoadMoreCompanion = true;
				var companions = await CompanionApi.MyCompanions(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, string.Empty, string.Empty, string.Empty, CompanionsInProcess.Count, 500);

				if (companions != null && companions.Count > 0)
				{
					lock (lockCompanion)
					{
						CompanionsInProcess.AddRange(companions);
					}
				}

				if (companions == null || companions.Count < 500)
				{
					canLoadMoreCompanion = false;
				}

				if (canLoadMoreCompanion)
				{
					await LoadCompanions();
				}
				else 
				{
					// The list is copied only when complete, so the in-memory filter branch never
					// works from a partial list.
					CompanionsUnfiltered.AddRange(CompanionsInProcess);
					CompanionsInProcess.Clear();
				}
			}
			catch (Exception)
			{
			}
		}

		public InfiniteScrollCollection<Companion> CompanionsUnfiltered { 
			get; 
			private set; 
		}

		public InfiniteScrollCollection<Companion> CompanionsInProcess {
			get;
			private set;
		}

		public InfiniteScrollCollection<Companion> Companions { 
			get; 
			private set;
		}

		public InfiniteScrollCollection<Outstanding> Outstandings { 
			get; 
			private set; 
		}

		/// <summary>
		/// Starts true so the empty-state view is not shown before the first outstanding load
		/// finishes.
		/// </summary>
		bool hasRecords = true;
		public bool HasRecords 
		{
			get => hasRecords;
			set
			{
				if (value != hasRecords)
				{
					hasRecords = value;
					OnPropertyChanged("HasRecords");
				}
			}
		}

		private double outstandingAmount = 0d;
		public double OutstandingAmount 
		{
			get { return outstandingAmount; }
			set 
			{
				// OutstandingVisible is also notified so bindings re-read it whenever the amount
				// changes.
				if (value != outstandingAmount)
				{
					outstandingAmount = value;
					OnPropertyChanged("OutstandingAmount");
					OnPropertyChanged("OutstandingVisible");
				}
			}
		}

		private bool companionsVisible;
		public bool CompanionsVisible 
		{
			get { return companionsVisible; }
			set 
			{
				if (value != companionsVisible)
				{
					companionsVisible = value;
					OnPropertyChanged("CompanionsVisible");
				}
			}
		}

		private bool outstandingVisible;
		public bool OutstandingVisible 
		{
			get { return outstandingVisible; }
			set 
			{
				if (value != outstandingVisible)
				{
					outstandingVisible = value;
					OnPropertyChanged("OutstandingVisible");
				}
			}
		}

		private bool companionDetailVisible;
		public bool CompanionDetailVisible 
		{
			get { return companionDetailVisible; }
			set 
			{
				if (value != companionDetailVisible)
				{
					companionDetailVisible = value;
					// CompanionDetailImage is derived from this flag, so both notifications are
					// needed.
					OnPropertyChanged("CompanionDetailVisible");
					OnPropertyChanged("CompanionDetailImage");
				}
			}
		}

		public string CompanionDetailImage 
		{
			get
			{
				if (CompanionDetailVisible)
					return "Up.png";

				return "Down.png";
			}
		}

		private Command toggleDetailCommand;

		public const string ToggleDetailCommandPropertyName = "ToggleDetailCommand";

		public Command ToggleDetailCommand
		{
			get
			{
				// Created on first access and reused afterwards, so bindings always receive the
				// same instance.
				return toggleDetailCommand 
							?? (toggleDetailCommand = new Command(async (o) => 
								{
									await ExecuteToggleDetailCommand(o);
								}));
			}
		}

		/// <summary>
		/// Flipping the flag also switches the arrow image between Up.png and Down.png.
		/// </summary>
		protected async Task ExecuteToggleDetailCommand(object o)
		{
			await Task.Delay(10);
			CompanionDetailVisible = !CompanionDetailVisible;
		}

		private string searchCompanion;
		public string SearchCompanion
		{
			get { return searchCompanion; }
			set
			{
				// Every edit restarts the countdown, so fast typing produces a single reload 600
				// ms after the last change.
				if (value != searchCompanion)
				{
					searchCompanion = value;
					OnPropertyChanged("SearchCompanion");
					loadCompanionsTimer.Stop();
					loadCompanionsTimer.Start();
				}
			}
		}

		Companion selectedCompanion;
		public Companion SelectedCompanion
		{
			get { return selectedCompanion; }
			set
			{
				if (value != selectedCompanion)
				{
					selectedCompanion = value;
					OnPropertyChanged("SelectedCompanion");

					// Clearing the selection only notifies; nothing is loaded.
					if (selectedCompanion == null)
						return;
					
					// On the main thread: fetch up to 100 summary rows from offset 0 and take the
					// first row's PendingAmount (null becomes 0). Errors in that request are
					// ignored. The outstanding list is then cleared, paging is re-enabled and its
					// first page is loaded.
					Device.BeginInvokeOnMainThread(async () => 
					{
						HasRecords = true;	
						try
						{
							var outstandings = await CompanionApi.Outstanding(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, SelectedCompanion.Code, SelectedCompanion.UserId, 0, 100);
							OutstandingAmount = 0;
							if (outstandings != null && outstandings.Any() == true) 
								OutstandingAmount = outstandings.FirstOrDefault().PendingAmount.GetValueOrDefault();
						}
						catch (Exception)
						{
						}

						Outstandings.Clear();
						CanLoadMoreOutstanding = true;
						await Outstandings.LoadMoreAsync();
					});
				}
			}
		}

		public static readonly BindableProperty IsBusyProperty = 
			BindableProperty.Create ("IsBusy", typeof(bool), typeof(FreshOrderViewModel), default(bool), BindingMode.TwoWay, null);

		/// <summary>
		/// Backed by a two-way bindable property rather than a plain field.
		/// </summary>
		public bool IsBusy 
		{
			get {
				return (bool)GetValue (IsBusyProperty);
			}
			set {
				SetValue (IsBusyProperty, value);
			}
		}

		private Command itemTapCommand;

		public const string ItemTapCommandPropertyName = "ItemTapCommand";

		object lockCompanion = new object();
		object lockOutstanding = new object();

		public Command ItemTapCommand
		{
			get
			{
				return itemTapCommand 
							?? (itemTapCommand = new Command(async (o) => 
								{
									await ExecuteItemTapCommand(o);
								}));
			}
		}

		protected async Task ExecuteItemTapCommand(object o)
		{
			await Task.Delay(10);
			// Tapping a companion selects it, which starts the outstanding loads. It then swaps
			// the panels and adds the page's Share toolbar item; OnBackButtonPressed removes that
			// item again.
			if (o is Companion)
			{
				var selectedCompanion = o as Companion;
				if (selectedCompanion != null)
				{
					SelectedCompanion = selectedCompanion;
					CompanionsVisible = false;
					OutstandingVisible = true;
					if (page is Pages.Outstanding)
					{
						page.ToolbarItems.Add(((Pages.Outstanding)page).Share);
					}
				}
			}
		}

		Timer loadCompanionsTimer;
		const int CompanionPageSize = 50;

		private Command dialCommand;

		public const string DialCommandPropertyName = "DialCommand";

		public Command DialCommand
		{
			get
			{
				return dialCommand 
							?? (dialCommand = new Command(async (o) => 
								{
									await ExecuteDialCommand(o);
								}));
			}
		}

		protected async Task ExecuteDialCommand(object o)
		{
			// Anything other than a Companion is ignored; otherwise its name, cell and phone go to
			// Utils.DialCall.
			var companion = o as Companion;
			if (companion != null)
			{
				await Utils.DialCall(page, companion.Name, companion.Cell, companion.Phone);
			}
		}

		private Command refreshCommand;

		public const string RefreshCommandPropertyName = "RefreshCommand";

		public Command RefreshCommand
		{
			get
			{
				return refreshCommand 
							?? (refreshCommand = new Command(async () => 
								{
									await ExecuteRefreshCommand();
								}));
			}
		}

		protected async Task ExecuteRefreshCommand()
		{
			await Task.Delay(10);
			// Clears under the lock and reloads on the main thread. cleanSearch is not set, but
			// startIndex still comes out as zero because Count is zero after the clear.
			Device.BeginInvokeOnMainThread(async () => 
			{
				lock (lockCompanion) { Companions.Clear(); };
				await Companions.LoadMoreAsync();
			});
		}

		private Command actionCommand;

		public const string ActionCommandPropertyName = "ActionCommand";

		/// <summary>
		/// True means the next companion load starts at index zero; the timer sets it and each
		/// completed load clears it.
		/// </summary>
		bool cleanSearch = true;

		bool CanLoadMoreCompanion = true;

		const int OutstandingPageSize = 50;
		bool CanLoadMoreOutstanding = true;

		public Command ActionCommand
		{
			get
			{
				return actionCommand 
							?? (actionCommand = new Command(async (action) => 
								{
									await ExecuteActionCommand(action);
								}));
			}
		}

		protected async Task ExecuteActionCommand(object o)
		{
			await Task.Delay(100);
			// The parameter carries the action name; only "Share", compared ignoring case, does
			// anything.
			string company = o as string;
			if (company == null)
				return;
			
			if (company.Equals("Share", StringComparison.InvariantCultureIgnoreCase) == true)
			{
				try
				{
					// Requests the selected companion's bill-wise outstanding as PDF bytes (offset
					// 0, up to 500 rows). The bytes are saved through the platform file service as
					// Outstanding.pdf, and the same file name is passed to SendEmail.
					var outstanding = await CompanionApi.OutstandingBillWisePdf(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, SelectedCompanion.Code, SelectedCompanion.UserId, 0, 500);

					IFileSystem service = DependencyService.Get<IFileSystem>();

					service.SaveBinaryFile("Outstanding.pdf", new MemoryStream(outstanding.bytes));

					service.SendEmail("Outstanding.pdf", string.Empty, "Outstanding", string.Empty);
				}
				catch (Exception ex)
				{
					Device.BeginInvokeOnMainThread(() =>
					{
						page.DisplayAlert("Exception Sharing Outstanding", $"{ex.Message}", "Ok");
					});
				}
			}
		}

		private bool supressEvent = false;

		private async Task<bool> MoveBack()
		{
			var rootPage = Application.Current.MainPage as RootPage;
			if (rootPage != null)
			{
				if (rootPage.Detail.Navigation.NavigationStack.Count > 1)
				{
					Device.BeginInvokeOnMainThread(async () => 
					{
						while (rootPage.Detail.Navigation.NavigationStack.Count > 1)
						{
							await rootPage.Detail.Navigation.PopAsync();
						}

						var nav = rootPage.Detail as NavigationPage;
						if (nav != null)
						{
							if (!(nav.CurrentPage is Dashboard))
							{
								rootPage.NavigateTo(new DashboardOptionItem());
							}
						}
					});
				}
				else
				{
					rootPage.NavigateTo(new DashboardOptionItem());
				}
			}

			return await Task.FromResult(true);
		}

		/// <summary>
		/// While the outstanding panel is showing, the press returns true and switches back to the
		/// companion list. It also removes the Share item and focuses the search field. Otherwise
		/// it returns false, leaving the press unhandled.
		/// </summary>
		public bool OnBackButtonPressed()
		{
			if (OutstandingVisible)
			{
				Device.BeginInvokeOnMainThread(() => 
				{
					CompanionsVisible = true;
					OutstandingVisible = false;
					if (page is Pages.Outstanding && ((Pages.Outstanding)page).Share != null)
					{
						page.ToolbarItems.Remove(((Pages.Outstanding)page).Share);
					}

					if (page is Pages.Outstanding && ((Pages.Outstanding)page).SearchCompanion != null)
					{
						((Pages.Outstanding)page).SearchCompanion.Focus();
					}
				});
				return true;
			}

			return false;
		}
    }
}
