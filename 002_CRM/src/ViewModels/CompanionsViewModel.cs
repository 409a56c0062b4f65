/*
 * Shows a searchable, infinitely scrolling list of companions and can hand a tapped companion back
 * to a caller through a TaskCompletionSource. Companions loads its pages in OnLoadMore. It
 * searches the local database by name prefix first, asks the remote API while the full cached list
 * is still empty, and otherwise filters CompanionsUnfiltered in memory. At construction it
 * requests a first page, while LoadCompanions pulls the whole remote list into
 * CompanionsInProcess, 500 at a time, and then moves it into CompanionsUnfiltered. Each search
 * edit restarts a 600 ms timer, and the timer resets cleanSearch so the next load starts at the
 * first item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;

using CRM.Extensions;
using CRM.Helpers;
using CRM.Helpers.Models;
using CRM.Services.Api;
using CRM.Services;
using CRM.Shared.InfiniteScrolling;

namespace CRM.ViewModels
{
	public class CompanionsViewModel : BindableObject, IBackButtonSense
	{
		private Page page;
		/// <summary>
		/// When set, a tap completes it with the companion and pops the page, and the back button
		/// completes it with null.
		/// </summary>
		private TaskCompletionSource<Companion> tcs;
		private object lockCompanion = new object();
		/// <summary>
		/// While true, OnLoadMore uses skip 0. Each successful branch sets it back to false, so
		/// later pages skip the items already shown.
		/// </summary>
		private bool cleanSearch = true;
		private CRM.Helpers.Timer loadCompanionsTimer;
		public InfiniteScrollCollection<Companion> CompanionsUnfiltered { get; private set; }
		public InfiniteScrollCollection<Companion> CompanionsInProcess { get; private set; }
		public InfiniteScrollCollection<Companion> Companions { get; private set; }
		private string searchCompanion;
		public String SearchCompanion
		{
			get { return searchCompanion; }
			set
			{
				if (value != searchCompanion)
				{
					searchCompanion = value;
					OnPropertyChanged("SearchCompanion");
					// Stopping before starting restarts the delay, so only a 600 ms pause after
					// the last edit triggers a reload.
					loadCompanionsTimer.Stop();
					loadCompanionsTimer.Start();
				}
			}
		}

		private Companion selectedCompanion;
		public Companion SelectedCompanion
		{
			get { return selectedCompanion; }
			set
			{
				if (value != selectedCompanion)
				{
					selectedCompanion = value;
					OnPropertyChanged("SelectedCompanion");

					if (selectedCompanion != null)
					{
						Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
						{
							var userId = SelectedCompanion.UserId;
							var workspace = CRMApp.User.UserKind.Equals("Retailer", StringComparison.InvariantCultureIgnoreCase) ? "" : CRMApp.User.Workspace;
							var workspace2 = CRMApp.User.Workspace;
							var code = CRMApp.User.UserKind.Equals("Retailer", StringComparison.InvariantCultureIgnoreCase) ? "" : SelectedCompanion.Code;
						});
					}
				}
			}
		}

		public const string ItemTapCommandPropertyName = "ItemTapCommand";
		private Command itemTapCommand;
		public Command ItemTapCommand
		{
			get
			{
				return itemTapCommand ?? (itemTapCommand = new Command(async item => await ExecuteItemTapCommand(item)));
			}
		}
		protected async Task ExecuteItemTapCommand(object o)
		{
			await Task.Delay(10);
			if (o is Companion)
			{
				var s = o as Companion;
				if (s != null)
				{
					SelectedCompanion = s;
					// TrySetResult returns false once the task is already completed, so repeated
					// taps pop the page only once.
					if (tcs != null && tcs.TrySetResult(s))
					{
						await page.Navigation.PopAsync();
					}
				}
			}
		}

		public const string DialCommandPropertyName = "DialCommand";
		private Command dialCommand;
		public Command DialCommand
		{
			get
			{
				return dialCommand ?? (dialCommand = new Command(async o => await ExecuteDialCommand(o)));
			}
		}
		protected async Task ExecuteDialCommand(object o)
		{
			var c = o as Companion;
			if (c != null)
			{
				await Utils.DialCall(page, c.Name, c.Cell, c.Phone);
			}
		}

		public const string RefreshCommandPropertyName = "RefreshCommand";
		private Command refreshCommand;
		public Command RefreshCommand
		{
			get
			{
				return refreshCommand ?? (refreshCommand = new Command(async () => await ExecuteRefreshCommand()));
			}
		}
		protected async Task ExecuteRefreshCommand()
		{
			await Task.Delay(10);
			Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
			{
				// After Clear, Companions.Count is 0, so the reload starts from the first item
				// even though cleanSearch stays false.
				lock (lockCompanion)
				{
					Companions.Clear();
				}
				await Companions.LoadMoreAsync();
			});
		}

		public CompanionsViewModel(Page page, TaskCompletionSource<Companion> tcs = null)
		{
			this.page = page;
			this.tcs = tcs;

			loadCompanionsTimer = new CRM.Helpers.Timer(TimeSpan.FromMilliseconds(600), async () =>
			{
				// Stopping at once makes each pause produce a single reload.
				loadCompanionsTimer.Stop();
				lock (lockCompanion)
				{
					cleanSearch = true;
				}
				// cleanSearch is set first so that a load following this call uses skip 0 rather
				// than the current count.
				await Companions.ReplaceAsync();
			});

			CompanionsUnfiltered = new InfiniteScrollCollection<Companion>();
			CompanionsInProcess = new InfiniteScrollCollection<Companion>();
			Companions = new InfiniteScrollCollection<Companion>
			{
				OnLoadMore = async () =>
				{
					try
					{
						await Task.Delay(10);

						var skip = 0;
						if (!cleanSearch)
						{
							// With PageSize 20 and 40 items shown, skip is 40 and the next 20
							// matches are taken.
							skip = Companions.Count;
						}

						var term = SearchCompanion ?? string.Empty;
						term = term.Trim().ToLower();
						// Matching is a lowercase name prefix, and an empty term matches every
						// name.
						var companions = await CRMApp.db.Companions.GetAsync(x => x.Name.ToLower().StartsWith(term));
						if (companions != null && companions.Any())
						{
							var list = companions.Skip(skip).Take(Companions.PageSize).Select(x => x.ToCompanionModel()).ToList();

							lock (lockCompanion)
							{
								cleanSearch = false;
							}
							Companions.ShouldLoadMore = true;
							// A short page marks the end: 7 items with PageSize 20 turn loading
							// off, while a full page of 20 leaves it on and may cost one more
							// empty request.
							if (list == null || (list != null && list.Count < Companions.PageSize))
							{
								Companions.ShouldLoadMore = false;
							}
							return list;
						}
						else if (CompanionsUnfiltered == null || CompanionsUnfiltered.Count == 0)
						{
							// Reached only when the local database has no match and the background
							// full load has not filled CompanionsUnfiltered yet, so paging is done
							// by the server.
							var list = await CompanionApi.MyCompanions(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, "", "", term, skip, Companions.PageSize);
							lock (lockCompanion)
							{
								cleanSearch = false;
							}
							Companions.ShouldLoadMore = true;
							if (list == null || (list != null && list.Count < Companions.PageSize))
							{
								Companions.ShouldLoadMore = false;
							}
							return list;
						}
						else
						{
							// Once the full list is cached, searching runs in memory with no
							// network call.
							var s = CompanionsUnfiltered.Where(x => x.Name.ToLower().StartsWith(term)).Skip(skip).Take(Companions.PageSize).ToList();
							lock (lockCompanion)
							{
								cleanSearch = false;
							}
							Companions.ShouldLoadMore = true;
							if (s == null || (s != null && s.Count < Companions.PageSize))
							{
								Companions.ShouldLoadMore = false;
							}
							return s;
						}
					}
					catch (Exception e)
					{
						Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
						{ page.DisplayAlert("Companions", string.Format("{0}", e.Message), "Ok"); });
					}

					// On failure an alert is shown and null is returned, and ShouldLoadMore keeps
					// its previous value.
					return null;
				},
				OnCanLoadMore = () =>
				{
					return Companions.ShouldLoadMore;
				}
			};

			// The first page is loaded on the main thread while the full remote fetch runs
			// alongside it.
			Task.Delay(100).ContinueWith(async t =>
			{
				Xamarin.Forms.Device.BeginInvokeOnMainThread(async () => await Companions.LoadMoreAsync());
				await LoadCompanions();
			});
		}

		private async Task LoadCompanions()
		{
			try
			{
				var CanLoadMoreCompanion = true;
				var limit = 500;

				// The offset is the count gathered so far, so each recursive call asks for the
				// next 500.
				var companions = await CompanionApi.MyCompanions(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, "", "", "", CompanionsInProcess.Count, limit);
				if (companions != null && companions.Count > 0)
				{
					lock (lockCompanion)
					{
						CompanionsInProcess.AddRange(companions);
					}
				}

				// For 1200 companions the calls return 500, 500 and 200. The 200 is below the
				// limit, so recursion stops after three calls.
				if (companions == null || (companions != null && companions.Count < limit))
				{
					CanLoadMoreCompanion = false;
				}

				if (CanLoadMoreCompanion)
				{
					await LoadCompanions();
				}
				else
				{
					// Results are published only after the last page arrives, so in-memory
					// filtering never works on a partial list. An exception in any page is
					// swallowed and leaves CompanionsUnfiltered empty, so searches keep using the
					// API.
					CompanionsUnfiltered.AddRange(CompanionsInProcess);
					CompanionsInProcess.Clear();
				}
			}
			catch (Exception)
			{
			}
		}

		public const string ActionCommandPropertyName = "ActionCommand";
		private Command actionCommand;
		public Command ActionCommand
		{
			get
			{
				return actionCommand ?? (actionCommand = new Command(async action => await ExecuteActionCommand(action)));
			}
		}
		protected async Task ExecuteActionCommand(object o)
		{
			await Task.Delay(100);

			var option = o as string;
			if (option == null) return;

			if (option.Equals("Share", StringComparison.InvariantCultureIgnoreCase))
			{
				try
				{
					// Uses the current SelectedCompanion. Any exception here, including one from
					// having no selection, ends up in the alert below.
					var pdf = await CompanionApi.LedgerPdf(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, SelectedCompanion.Code, SelectedCompanion.UserId, 0, 500);
					var fileSystem = DependencyService.Get<IFileSystem>();
					// The PDF is written under a fixed file name, and that same name is then
					// passed to SendEmail as the attachment.
					fileSystem.SaveBinaryFile("Ledger.pdf", new System.IO.MemoryStream(pdf.bytes));
					fileSystem.SendEmail("Ledger.pdf", string.Empty, "Ledger", string.Empty);
				}
				catch (Exception e)
				{
					Device.BeginInvokeOnMainThread(() =>
					{ page.DisplayAlert("Exception Sharing Ledger", string.Format("{0}", e.Message), "Ok"); });
				}
			}
		}

		public bool OnBackButtonPressed()
		{
			if (tcs != null)
			{
				// Returning false lets normal back navigation continue, and a caller awaiting the
				// task receives null.
				tcs.TrySetResult(null);
			}
			return false;
		}
	}
}
