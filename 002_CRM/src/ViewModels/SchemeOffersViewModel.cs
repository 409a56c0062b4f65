/*
 * Backs a two-tab page of products, "SPECIAL SCHEMES" and "SCHEME OFFERS", each held in a paged
 * InfiniteScrollCollection that fetches from ProductApi using the current user's credentials and
 * that tab's search text. Typing in a tab's search text restarts a 750 ms timer, and when it fires
 * the matching collection is reloaded from the start. Both collections share the cleanSearch flag,
 * which decides whether the next fetch starts at zero or after the items already held. The
 * constructor wires the timers and collections, then looks up the user's companion and loads both
 * lists on the main thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using CRM.Models;
using CRM.Helpers;
using CRM.Helpers.Models;
using Rg.Plugins.Popup.Extensions;
using CRM.Pages;
using Microcharts;
using CRM.Shared.InfiniteScrolling;
using Timer = CRM.Helpers.Timer;

namespace CRM.ViewModels
{
	public class SchemeOffersViewModel : BindableObject
	{
		Page page;

		object lockObj = new object();
		/// <summary>
		/// Shared by both collections: true makes the next fetch of either list start at skip 0;
		/// each fetch sets it back to false so later pages append.
		/// </summary>
		bool cleanSearch = true;

		public SchemeOffersViewModel(Page page)
		{
			this.page = page;

			// Debounce timer: the callback stops itself first so it fires once per quiet period,
			// then sets cleanSearch and replaces the list on the main thread.
			loadSpecialSchemesTimer = new Timer(TimeSpan.FromMilliseconds(750), () =>
			{
				loadSpecialSchemesTimer.Stop();

				Device.BeginInvokeOnMainThread(async () =>
				{
					lock (lockObj)
					{
						cleanSearch = true;
					}

					await SpecialSchemes.ReplaceAsync();
				});
			});

			loadSchemeOffersTimer = new Timer(TimeSpan.FromMilliseconds(750), () =>
			{
				loadSchemeOffersTimer.Stop();

				Device.BeginInvokeOnMainThread(async () =>
				{
					lock (lockObj)
					{
						cleanSearch = true;
					}

					await SchemeOffers.ReplaceAsync();
				});
			});

			// The first tab, special schemes, starts visible, matching the order of Tabs.
			SpecialSchemesVisible = true;
			SchemeOffersVisible = false;

			Tabs = new List<string> { "SPECIAL SCHEMES", "SCHEME OFFERS" };

			SchemeOffers = new InfiniteScrollCollection<Product>
			{
				OnLoadMore = async () =>
				{
					await Task.Delay(10);

					// Paging offset: after a search resets cleanSearch this is 0; otherwise it is
					// the count already loaded, e.g. 40 items held means the request asks for
					// items from 40 onward.
					var skip = 0;
					if (!cleanSearch)
						skip = SchemeOffers.Count;

					cleanSearch = false;

					var brands = "".Split(new[] { ';', ',', '|' }, StringSplitOptions.RemoveEmptyEntries)
						.Select(x => x.Trim()).ToList();

					try
					{
						var r = (await CRM.Services.Api.ProductApi.SchemeOffers(
							CRMApp.User.Workspace,
							CRMApp.User.Username,
							CRMApp.User.Password,
							"",
							SchemeOfferText,
							skip,
							SchemeOffers.PageSize));

						// A page shorter than PageSize ends paging, e.g. PageSize 20 and 12
						// returned sets ShouldLoadMore false. If the API call throws, this line is
						// not reached and ShouldLoadMore keeps its earlier value while null is
						// returned.
						SchemeOffers.ShouldLoadMore = true;
						if (r == null || r.Count < SchemeOffers.PageSize)
							SchemeOffers.ShouldLoadMore = false;

						return r;
					}
					catch (Exception e)
					{
						Device.BeginInvokeOnMainThread(() =>
						{
							page.DisplayAlert("SchemeOffers", $"Exception Loading Schemes: \r\n{e.Message}", "Ok");
						});
					}
					return null;
				},
				OnCanLoadMore = () =>
				{
					return SchemeOffers.ShouldLoadMore;
				},
				OnAfterLoadMore = () => {
					// Refresh
					Device.BeginInvokeOnMainThread(() => {
						// Recomputed after every load on the main thread because the flag is bound
						// to the UI.
						HasSchemeOffers = SchemeOffers.Count > 0;
					});
				}
			};

			// Same paging logic as SchemeOffers, driven by SpecialSchemeText and the
			// SpecialSchemes API.
			SpecialSchemes = new InfiniteScrollCollection<Product>
			{
				OnLoadMore = async () =>
				{
					await Task.Delay(10);

					var skip = 0;
					if (!cleanSearch)
						skip = SpecialSchemes.Count;

					cleanSearch = false;

					var brands = "".Split(new[] { ';', ',', '|' }, StringSplitOptions.RemoveEmptyEntries)
						.Select(x => x.Trim()).ToList();

					try
					{
						var r = (await CRM.Services.Api.ProductApi.SpecialSchemes(
							CRMApp.User.Workspace,
							CRMApp.User.Username,
							CRMApp.User.Password,
							"",
							SpecialSchemeText,
							skip,
							SpecialSchemes.PageSize));

						SpecialSchemes.ShouldLoadMore = true;
						if (r == null || r.Count < SpecialSchemes.PageSize)
							SpecialSchemes.ShouldLoadMore = false;

						return r;
					}
					catch (Exception e)
					{
						Device.BeginInvokeOnMainThread(() =>
						{
							page.DisplayAlert("SpecialSchemes", $"Exception Loading Schemes: \r\n{e.Message}", "Ok");
						});
					}
					return null;
				},
				OnCanLoadMore = () =>
				{
					return SpecialSchemes.ShouldLoadMore;
				},
				OnAfterLoadMore = () => {
					// Refresh
					Device.BeginInvokeOnMainThread(() => {
						HasSpecialSchemes = SpecialSchemes.Count > 0;
					});
				}
			};

			// Startup runs on the main thread. A failed companion lookup is swallowed so the lists
			// still load, special schemes first, then scheme offers.
			Device.BeginInvokeOnMainThread(async () =>
			{
				var brands = "".Split(new[] { ';', ',', '|' }, StringSplitOptions.RemoveEmptyEntries)
				.Select(x => x.Trim()).ToList();

				try
				{
					var companion = await CRM.Services.Api.CompanionApi.CompanionByUsername(
								CRMApp.User.Workspace,
								CRMApp.User.Username,
								CRMApp.User.Password,
								brands.FirstOrDefault());

					SelectedCompanion = companion;
				}
				catch (Exception)
				{
				}

				await SpecialSchemes.LoadMoreAsync();
				await SchemeOffers.LoadMoreAsync();
			});
		}

		/// <summary>
		/// Starts true and turns false only after a load leaves the list empty.
		/// </summary>
		bool hasSpecialSchemes = true;
		public bool HasSpecialSchemes
		{
			get
			{
				return hasSpecialSchemes;
			}
			set
			{
				if (value != hasSpecialSchemes)
				{
					hasSpecialSchemes = value;
					OnPropertyChanged("HasSpecialSchemes");
				}
			}
		}

		bool hasSchemeOffers = true;
		public bool HasSchemeOffers
		{
			get
			{
				return hasSchemeOffers;
			}
			set
			{
				if (value != hasSchemeOffers)
				{
					hasSchemeOffers = value;
					OnPropertyChanged("HasSchemeOffers");
				}
			}
		}

		public InfiniteScrollCollection<Product> SpecialSchemes
		{
			private set;
			get;
		}

		public InfiniteScrollCollection<Product> SchemeOffers
		{
			get;
			private set;
		}

		/// <summary>
		/// Set once at startup from CompanionByUsername; it stays null if that call throws.
		/// </summary>
		Companion selectedCompanion = null;
		public Companion SelectedCompanion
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
					OnPropertyChanged("SelectedCompanion");
				}
			}
		}

		bool specialSchemesVisible = true;
		public bool SpecialSchemesVisible
		{
			get
			{
				return specialSchemesVisible;
			}
			set
			{
				if (value != specialSchemesVisible)
				{
					specialSchemesVisible = value;
					OnPropertyChanged("SpecialSchemesVisible");
				}
			}
		}

		/// <summary>
		/// Field default is true, but the constructor sets it to false before the page shows.
		/// </summary>
		bool schemeOffersVisible = true;
		public bool SchemeOffersVisible
		{
			get
			{
				return schemeOffersVisible;
			}
			set
			{
				if (value != schemeOffersVisible)
				{
					schemeOffersVisible = value;
					OnPropertyChanged("SchemeOffersVisible");
				}
			}
		}

		List<string> tabs;
		public List<string> Tabs
		{
			get
			{
				return tabs;
			}
			// Unlike the other setters, this raises PropertyChanged even when the same list is
			// assigned.
			set
			{

				tabs = value;
				OnPropertyChanged("Tabs");
			}
		}

		string specialSchemeText = null;
		public string SpecialSchemeText
		{
			get
			{
				return specialSchemeText;
			}
			// Each change stops the timer and restarts it, so the reload waits until 750 ms pass
			// with no further edits. Clearing the text to null or empty stops the timer and
			// triggers no reload.
			set
			{
				if (value != specialSchemeText)
				{
					specialSchemeText = value;
					OnPropertyChanged("SpecialSchemeText");

					loadSpecialSchemesTimer.Stop();

					if (!string.IsNullOrEmpty(value))
						loadSpecialSchemesTimer.Start();
				}
			}
		}

		string schemeOfferText = null;
		public string SchemeOfferText
		{
			get
			{
				return schemeOfferText;
			}
			set
			{
				if (value != schemeOfferText)
				{
					schemeOfferText = value;
					OnPropertyChanged("SchemeOfferText");

					loadSchemeOffersTimer.Stop();

					if (!string.IsNullOrEmpty(value))
						loadSchemeOffersTimer.Start();
				}
			}
		}

		Timer loadSpecialSchemesTimer;
		Timer loadSchemeOffersTimer;

		#region TabCommand

		Command tabCommand;
		public const string TabCommandPropertyName = "TabCommand";
		/// <summary>
		/// Created on first access and cached, so bindings always get the same Command instance.
		/// </summary>
		public Command TabCommand
		{
			get { return tabCommand ?? (tabCommand = new Command(async action => await ExecuteTabCommand(action))); }
		}

		protected async Task ExecuteTabCommand(object o)
		{
			await Task.Delay(10);

			// A non-string parameter leaves visibility untouched. Both flags are cleared first, so
			// an unrecognised tab name hides both lists.
			var tab = o as string;
			if (tab == null)
				return;

			SpecialSchemesVisible = false;
			SchemeOffersVisible = false;

			// Tab names are matched without case against the strings in Tabs.
			if (tab.Equals("SPECIAL SCHEMES", StringComparison.CurrentCultureIgnoreCase))
			{
				SpecialSchemesVisible = true;
			}

			if (tab.Equals("SCHEME OFFERS", StringComparison.CurrentCultureIgnoreCase))
			{
				SchemeOffersVisible = true;
			}

		}

		#endregion

		#region ItemTapCommand

		Command itemTapCommand;
		public const string ItemTapCommandPropertyName = "ItemTapCommand";
		public Command ItemTapCommand
		{
			get { return itemTapCommand ?? (itemTapCommand = new Command(async o => await ExecuteItemTapCommand(o))); }
		}

		protected async Task ExecuteItemTapCommand(object o)
		{
			await Task.Delay(10);
			Device.BeginInvokeOnMainThread(async () =>
			{
				// The popup opens only for a tapped Product when a user is logged in and their
				// UserKind is "Retailer", matched without regard to case.
				var item = o as Product;
				

				if (item == null)
					return;

				// user login
				if (CRMApp.User == null)
					return;

				// only retailers can order
				if (CRMApp.User == null || CRMApp.User.UserKind == null || !CRMApp.User.UserKind.Equals("Retailer", StringComparison.CurrentCultureIgnoreCase))
					return;

				await page.Navigation.PushPopupAsync(new OrderProduct(item, null));
			});
		}
		#endregion

		#region RefreshCommand

		Command refreshCommand;
		public const string RefreshCommandPropertyName = "RefreshCommand";
		public Command RefreshCommand
		{
			get { return refreshCommand ?? (refreshCommand = new Command(async () => await ExecuteRefreshCommand())); }
		}

		/// <summary>
		/// Only the visible list is reloaded. Each is cleared before LoadMoreAsync so the refreshed
		/// results replace the old ones instead of appending.
		/// </summary>
		protected async Task ExecuteRefreshCommand()
		{
			await Task.Delay(10);

			Device.BeginInvokeOnMainThread(async () =>
			{
				if (SchemeOffersVisible)
				{
					SchemeOffers.Clear();
					await SchemeOffers.LoadMoreAsync();
				}

				if (SpecialSchemesVisible)
				{
					SpecialSchemes.Clear();
					await SpecialSchemes.LoadMoreAsync();
				}

			});
		}
		#endregion

		#region ActionCommand

		Command actionCommand;
		public const string ActionCommandPropertyName = "ActionCommand";
		public Command ActionCommand
		{
			get { return actionCommand ?? (actionCommand = new Command(async action => await ExecuteActionCommand(action))); }
		}

		/// <summary>
		/// The parameter is cast to a string, and nothing else is done with it here.
		/// </summary>
		protected async Task ExecuteActionCommand(object o)
		{
			await Task.Delay(100);

			var action = o as string;
		}

		#endregion


	}
}
