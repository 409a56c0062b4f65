/*
 * Drives three searchable lists (products, companies and generics) and the detail lists opened by
 * picking an item in each, loading every list a page at a time from ZenvovoApi as the user
 * scrolls. Typing into a search text restarts a one-shot timer. When the timer fires, the shared
 * cleanSearch flag is set so the next load of a searchable list starts at offset zero, and any
 * successful load clears the flag so later pages append. Selecting an item empties its detail
 * lists, loads their first page and switches the visible sub-list. Bound commands choose a section
 * or sub-list, reload what is shown, route taps and dial a listed user. Each group of visibility
 * flags acts like radio buttons: every setter rewrites its siblings and raises their
 * notifications.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CRM.Services.Api;
using CRM.Shared.InfiniteScrolling;
using CRM.Helpers.Models;
using CRM.Pages;
using CRM.Services;
using CRM.Helpers;
using Timer = CRM.Helpers.Timer;

namespace CRM.ViewModels
{
	/// <summary>
	/// View model behind the product, company and generic tabs. Each tab has a main list plus
	/// detail lists, all paged through InfiniteScrollCollection and fetched from ZenvovoApi with the
	/// signed-in user's credentials.
	/// </summary>
	public class AlvoTorViewModel : BindableObject
	{
		#region Data

		/// <summary>
		/// The page this model serves: it shows error alerts, has its child page switched when a
		/// product is selected, is the navigation source for the report page and is handed to the
		/// dialler.
		/// </summary>
		AlvoTor page;
		/// <summary>
		/// Debounce timers for the three search boxes. Each text setter stops and restarts its
		/// timer, and the callback stops it again before posting the reload, so one pause in typing
		/// gives one reload.
		/// </summary>
		Timer loadProductsTimer;
		Timer loadCompaniesTimer;
		Timer loadGenericsTimer;

		/// <summary>
		/// Guards writes to cleanSearch and the Clear calls made when a selection changes; one
		/// object serves all the lists.
		/// </summary>
		object lockObj = new object();
		/// <summary>
		/// Shared by Products, Companies and Generics. While it is true, their next load asks from
		/// offset zero; a successful load of any of the three sets it false, and every later scroll
		/// then uses that list's Count. Its initial true makes each first load begin at zero.
		/// </summary>
		bool cleanSearch = true;


		/// <summary>
		/// Section flags, changed only through their properties so that siblings stay in step.
		/// </summary>
		bool isProductsVisible, isCompaniesVisible, isGenericsVisible;
		/// <summary>
		/// Sub-list flags per section; the properties keep a group exclusive when one flag is set
		/// true.
		/// </summary>
		bool productListVisible, productStockistVisible, productSimilarVisible;
		bool companyListVisible, companyStockistVisible, companyProductVisible;
		bool genericListVisible, genericProductVisible;

		#endregion

		#region Constructor

		public AlvoTorViewModel(AlvoTor page)
		{
			this.page = page;

			
			// Fires 600 ms after the last product keystroke. The reload is posted to the main
			// thread, and cleanSearch is set before ReplaceAsync so the load it runs starts at
			// offset zero instead of after the items already shown.
			loadProductsTimer = new Timer(TimeSpan.FromMilliseconds(600), () =>
			{
				loadProductsTimer.Stop();

				Device.BeginInvokeOnMainThread(async () =>
				{
					lock(lockObj)
					{
						cleanSearch = true;
					}
					
					await Products.ReplaceAsync();
				});
			});

			// The same debounce for the company search, with a 750 ms wait. Because the flag is
			// shared, setting it here also makes the next Products or Generics load start at zero
			// if that load runs first.
			loadCompaniesTimer = new Timer(TimeSpan.FromMilliseconds(750), () =>
			{
				loadCompaniesTimer.Stop();

				Device.BeginInvokeOnMainThread(async () =>
				{
					lock (lockObj)
					{
						cleanSearch = true;
					}

					await Companies.ReplaceAsync();
				});
			});

			// Generic search debounce, also 750 ms, following the same order: stop, set the flag,
			// then replace.
			loadGenericsTimer = new Timer(TimeSpan.FromMilliseconds(750), () =>
			{
				loadGenericsTimer.Stop();

				Device.BeginInvokeOnMainThread(async () =>
				{
					lock (lockObj)
					{
						cleanSearch = true;
					}

					await Generics.ReplaceAsync();
				});
			});


			// All flag fields start false. So IsProductsVisible = true writes companies and
			// generics false and products true, and the next two assignments match the stored
			// false and do nothing.
			IsProductsVisible = true;
			IsCompaniesVisible = false;
			IsGenericsVisible = false;

			// Each section opens on its main list. By the same setter logic the detail flags stay
			// false and their setters here are no-ops.
			ProductListVisible = true;
			ProductStockistVisible = false;
			ProductSimilarVisible = false;

			CompanyListVisible = true;
			CompanyStockistVisible = false;
			CompanyProductVisible = false;

			GenericListVisible = true;
			GenericProductVisible = false;


			// Tab labels. The selection setters use index 1, which is STOCKISTS for products and
			// companies and PRODUCTS for generics.
			ProductTabs = new List<string> { "PRODUCTS", "STOCKISTS", "SIMILAR", };
			CompanyTabs = new List<string> { "COMPANIES", "STOCKISTS", "PRODUCTS", };
			GenericTabs = new List<string> { "GENERICS", "PRODUCTS", };


			// The main product list, filtered only by ProductText. Its paging and reset follow
			// cleanSearch rather than the list's Count alone.
			Products = new InfiniteScrollCollection<Product>
			{
				OnLoadMore = async () =>
				{
					IEnumerable<Product> ret;

					try
					{
						await Task.Delay(10);

						// load the next page


						int skip = 0;

						// Offset is zero after a new search or on the first load, otherwise the
						// number already held. Example: with PageSize 20 and 40 items shown, the
						// next call asks for skip 40, take 20.
						if (!cleanSearch)
							skip = Products.Count;

						// The three numeric arguments are zero here. The detail lists fill them
						// from the selection, so only the search text narrows this list.
						var items = await ZenvovoApi.Products(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, 0, 0, 0, ProductText, skip, Products.PageSize);
						// Reset to true on every call that returns. A null result or a short page
						// lowers it: with PageSize 20, 13 items stop paging, while exactly 20
						// keeps it on, so one more call that may come back empty can follow.
						Products.ShouldLoadMore = true;

						// if no new items added, signal loader to stop
						if (items == null || items.Count < Products.PageSize)
							Products.ShouldLoadMore = false;

						// Cleared only after a call that did not throw, so after a failed search
						// the next attempt still starts at offset zero.
						lock (lockObj)
						{
							cleanSearch = false;
						}

						ret = items;
					}
					catch (Exception e)
					{
						// The error is shown in an alert posted to the main thread and the load
						// returns null. ShouldLoadMore keeps whatever value it had before the
						// failure.
						Device.BeginInvokeOnMainThread(() =>
						{
							page.DisplayAlert("Products", string.Format("Exception Loading Products: \r\n{0}", e.Message), "Ok");
						});

						ret = null;
					}

					return ret;
				},
				OnCanLoadMore = () =>
				{
					// Scrolling keeps asking for pages until a short or null page clears
					// ShouldLoadMore.
					return Products.ShouldLoadMore;
				},
				OnAfterLoadMore = () =>
				{
					// Runs after each load and recomputes the empty-state flag from the loaded
					// count on the main thread.
					Device.BeginInvokeOnMainThread(() =>
					{
						HasProducts = Products.Count > 0;
					});
				}
			};


			// Stockists for the selected product, fetched by the product's CompanyId. Without a
			// selected product or a CompanyId it returns null without calling the API and leaves
			// ShouldLoadMore unchanged.
			Stockists = new InfiniteScrollCollection<CRM.Helpers.Models.User>
			{
				OnLoadMore = async () =>
				{
					if (SelectedProduct == null || !SelectedProduct.CompanyId.HasValue)
						return null;

					IEnumerable<CRM.Helpers.Models.User> ret;

					try
					{
						// Detail lists always page from their own Count, not from cleanSearch.
						// Callers Clear them first so that the first page starts at zero.
						var items = await ZenvovoApi.Stockists(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, 0, SelectedProduct.CompanyId.Value, "", Stockists.Count, Stockists.PageSize);
						Stockists.ShouldLoadMore = true;

						// if no new items added, signal loader to stop
						if (items == null || items.Count < Stockists.PageSize)
							Stockists.ShouldLoadMore = false;

						ret = items;
					}
					catch (Exception e)
					{
						Device.BeginInvokeOnMainThread(() =>
						{
							page.DisplayAlert("Stockist", string.Format("Exception Loading Stockist: \r\n{0}", e.Message), "Ok");
						});

						ret = null;
					}

					return ret;
				},
				OnCanLoadMore = () =>
				{
					return Stockists.ShouldLoadMore;
				},
				OnAfterLoadMore = () =>
				{
					Device.BeginInvokeOnMainThread(() =>
					{
						HasStockists = Stockists.Count > 0;
					});
				}
			};


			// Products sharing the selected product's generic. A product without a GenericId gives
			// null and no call is made.
			SimilarProducts = new InfiniteScrollCollection<Product>
			{
				OnLoadMore = async () =>
				{
					if (SelectedProduct == null || !SelectedProduct.GenericId.HasValue)
						return null;

					IEnumerable<Product> ret;

					try
					{
						// The selected product's Id goes in the first numeric slot and its
						// GenericId in the third.
						var items = await ZenvovoApi.Products(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, SelectedProduct.Id.Value, 0, SelectedProduct.GenericId.Value, "", SimilarProducts.Count, SimilarProducts.PageSize);
						SimilarProducts.ShouldLoadMore = true;

						// if no new items added, signal loader to stop
						if (items == null || items.Count < SimilarProducts.PageSize)
							SimilarProducts.ShouldLoadMore = false;

						ret = items;
					}
					catch (Exception e)
					{
						Device.BeginInvokeOnMainThread(() =>
						{
							page.DisplayAlert("Similar Products", string.Format("Exception Loading Products: \r\n{0}", e.Message), "Ok");
						});

						ret = null;
					}

					return ret;
				},
				OnCanLoadMore = () =>
				{
					return SimilarProducts.ShouldLoadMore;
				},
				OnAfterLoadMore = () =>
				{
					Device.BeginInvokeOnMainThread(() =>
					{
						HasSimilarProducts = SimilarProducts.Count > 0;
					});
				}
			};


			// Searchable like Products but with no initial delay. An empty string and CompanyText
			// are passed ahead of the offset.
			Companies = new InfiniteScrollCollection<ZenvovoCompany>
			{
				OnLoadMore = async () =>
				{
					IEnumerable<ZenvovoCompany> ret;

					try
					{
						// load the next page


						int skip = 0;

						// The same offset rule as Products, driven by the shared cleanSearch flag.
						if (!cleanSearch)
							skip = Companies.Count;

						var items = await ZenvovoApi.Companies(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, "", CompanyText, skip, Companies.PageSize);
						Companies.ShouldLoadMore = true;

						// if no new items added, signal loader to stop
						if (items == null || items.Count < Companies.PageSize)
							Companies.ShouldLoadMore = false;

						lock (lockObj)
						{
							cleanSearch = false;
						}

						ret = items;
					}
					catch (Exception e)
					{
						Device.BeginInvokeOnMainThread(() =>
						{
							page.DisplayAlert("Companies", string.Format("Exception Loading Companies: \r\n{0}", e.Message), "Ok");
						});

						ret = null;
					}

					return ret;
				},
				OnCanLoadMore = () =>
				{
					return Companies.ShouldLoadMore;
				},
				OnAfterLoadMore = () =>
				{
					Device.BeginInvokeOnMainThread(() =>
					{
						HasCompanies = Companies.Count > 0;
					});
				}
			};


			// Stockists for the selected company, keyed by its CompanyId cast to int. Only a
			// selected company is needed before the call.
			CompanyStockists = new InfiniteScrollCollection<CRM.Helpers.Models.User>
			{
				OnLoadMore = async () =>
				{
					if (SelectedCompany == null)
						return null;

					IEnumerable<CRM.Helpers.Models.User> ret;

					try
					{
						var items = await ZenvovoApi.Stockists(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, 0, (int)SelectedCompany.CompanyId, "", CompanyStockists.Count, CompanyStockists.PageSize);
						CompanyStockists.ShouldLoadMore = true;

						// if no new items added, signal loader to stop
						if (items == null || items.Count < CompanyStockists.PageSize)
							CompanyStockists.ShouldLoadMore = false;

						ret = items;
					}
					catch (Exception e)
					{
						Device.BeginInvokeOnMainThread(() =>
						{
							page.DisplayAlert("Stockist", string.Format("Exception Loading Stockist: \r\n{0}", e.Message), "Ok");
						});

						ret = null;
					}

					return ret;
				},
				OnCanLoadMore = () =>
				{
					return CompanyStockists.ShouldLoadMore;
				},
				OnAfterLoadMore = () =>
				{
					Device.BeginInvokeOnMainThread(() =>
					{
						HasCompanyStockists = CompanyStockists.Count > 0;
					});
				}
			};


			// Products of the selected company, with CompanyId in the second numeric slot. Like
			// the other detail lists, it pages from its own Count.
			CompanyProducts = new InfiniteScrollCollection<Product>
			{
				OnLoadMore = async () =>
				{
					if (SelectedCompany == null)
						return null;

					IEnumerable<Product> ret;

					try
					{
						var items = await ZenvovoApi.Products(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, 0, SelectedCompany.CompanyId, 0, "", CompanyProducts.Count, CompanyProducts.PageSize);
						CompanyProducts.ShouldLoadMore = true;

						// if no new items added, signal loader to stop
						if (items == null || items.Count < CompanyProducts.PageSize)
							CompanyProducts.ShouldLoadMore = false;

						ret = items;
					}
					catch (Exception e)
					{
						Device.BeginInvokeOnMainThread(() =>
						{
							page.DisplayAlert("Company Products", string.Format("Exception Loading Products: \r\n{0}", e.Message), "Ok");
						});

						ret = null;
					}

					return ret;
				},
				OnCanLoadMore = () =>
				{
					return CompanyProducts.ShouldLoadMore;
				},
				OnAfterLoadMore = () =>
				{
					Device.BeginInvokeOnMainThread(() =>
					{
						HasCompanyProducts = CompanyProducts.Count > 0;
					});
				}
			};


			// The searchable generics list. It follows the Products pattern: a short delay, an
			// offset chosen by cleanSearch, and the flag cleared only on success.
			Generics = new InfiniteScrollCollection<ZenvovoGeneric>
			{
				OnLoadMore = async () =>
				{
					IEnumerable<ZenvovoGeneric> ret;

					try
					{
						await Task.Delay(10);

						// load the next page


						int skip = 0;

						if (!cleanSearch)
							skip = Generics.Count;

						var items = await ZenvovoApi.Generics(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, GenericText, skip, Generics.PageSize);
						Generics.ShouldLoadMore = true;

						// if no new items added, signal loader to stop
						if (items == null || items.Count < Generics.PageSize)
							Generics.ShouldLoadMore = false;

						lock (lockObj)
						{
							cleanSearch = false;
						}

						ret = items;
					}
					catch (Exception e)
					{
						Device.BeginInvokeOnMainThread(() =>
						{
							page.DisplayAlert("Generics", string.Format("Exception Loading Generics: \r\n{0}", e.Message), "Ok");
						});

						ret = null;
					}

					return ret;
				},
				OnCanLoadMore = () =>
				{
					return Generics.ShouldLoadMore;
				},
				OnAfterLoadMore = () =>
				{
					Device.BeginInvokeOnMainThread(() =>
					{
						HasGenerics = Generics.Count > 0;
					});
				}
			};


			// Products for the selected generic, with its GenericId in the third numeric slot. A
			// generic without a GenericId gives null.
			GenericProducts = new InfiniteScrollCollection<Product>
			{
				OnLoadMore = async () =>
				{
					if (SelectedGeneric == null || !SelectedGeneric.GenericId.HasValue)
						return null;

					IEnumerable<Product> ret;

					try
					{
						var items = await ZenvovoApi.Products(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, 0, 0, SelectedGeneric.GenericId.Value, "", GenericProducts.Count, GenericProducts.PageSize);
						GenericProducts.ShouldLoadMore = true;

						// if no new items added, signal loader to stop
						if (items == null || items.Count < GenericProducts.PageSize)
							GenericProducts.ShouldLoadMore = false;

						ret = items;
					}
					catch (Exception e)
					{
						Device.BeginInvokeOnMainThread(() =>
						{
							page.DisplayAlert("Similar Products", string.Format("Exception Loading Similar Products: \r\n{0}", e.Message), "Ok");
						});

						ret = null;
					}

					return ret;
				},
				OnCanLoadMore = () =>
				{
					return GenericProducts.ShouldLoadMore;
				},
				OnAfterLoadMore = () =>
				{
					Device.BeginInvokeOnMainThread(() =>
					{
						HasGenericProducts = GenericProducts.Count > 0;
					});
				}
			};

		}


		#endregion

		#region Products

		/// <summary>
		/// Empty-state flags start true, so any empty view stays hidden until a load has finished.
		/// OnAfterLoadMore sets them, and each setter notifies only when the value actually
		/// changes.
		/// </summary>
		bool hasProducts = true;
		public bool HasProducts
		{
			get { return hasProducts; }
			set
			{
				if (value != hasProducts)
				{
					hasProducts = value;
					OnPropertyChanged("HasProducts");
				}
			}
		}


		bool hasSimilarProducts = true;
		public bool HasSimilarProducts
		{
			get { return hasSimilarProducts; }
			set
			{
				if (value != hasSimilarProducts)
				{
					hasSimilarProducts = value;
					OnPropertyChanged("HasSimilarProducts");
				}
			}
		}


		bool hasStockists = true;
		public bool HasStockists
		{
			get { return hasStockists; }
			set
			{
				if (value != hasStockists)
				{
					hasStockists = value;
					OnPropertyChanged("HasStockists");
				}
			}
		}


		/// <summary>
		/// The collections are created once in the constructor and then cleared and reloaded in
		/// place, so bindings keep the same instances.
		/// </summary>
		public InfiniteScrollCollection<Product> Products { get; private set; }
		public InfiniteScrollCollection<Product> SimilarProducts { get; private set; }
		public InfiniteScrollCollection<CRM.Helpers.Models.User> Stockists { get; private set; }

		#endregion

		#region Companies

		bool hasCompanies = true;
		public bool HasCompanies
		{
			get { return hasCompanies; }
			set
			{
				if (value != hasCompanies)
				{
					hasCompanies = value;
					OnPropertyChanged("HasCompanies");
				}
			}
		}


		bool hasCompanyStockists = true;
		public bool HasCompanyStockists
		{
			get { return hasCompanyStockists; }
			set
			{
				if (value != hasCompanyStockists)
				{
					hasCompanyStockists = value;
					OnPropertyChanged("HasCompanyStockists");
				}
			}
		}


		bool hasCompanyProducts = true;
		public bool HasCompanyProducts
		{
			get { return hasCompanyProducts; }
			set
			{
				if (value != hasCompanyProducts)
				{
					hasCompanyProducts = value;
					OnPropertyChanged("HasCompanyProducts");
				}
			}
		}


		public InfiniteScrollCollection<ZenvovoCompany> Companies { get; private set; }
		public InfiniteScrollCollection<CRM.Helpers.Models.User> CompanyStockists { get; private set; }
		public InfiniteScrollCollection<Product> CompanyProducts { get; private set; }

		#endregion

		#region Generics

		bool hasGenerics = true;
		public bool HasGenerics
		{
			get { return hasGenerics; }
			set
			{
				if (value != hasGenerics)
				{
					hasGenerics = value;
					OnPropertyChanged("HasGenerics");
				}
			}
		}


		bool hasGenericProducts = true;
		public bool HasGenericProducts
		{
			get { return hasGenericProducts; }
			set
			{
				if (value != hasGenericProducts)
				{
					hasGenericProducts = value;
					OnPropertyChanged("HasGenericProducts");
				}
			}
		}


		public InfiniteScrollCollection<ZenvovoGeneric> Generics { get; private set; }
		public InfiniteScrollCollection<Product> GenericProducts { get; private set; }

		#endregion

		#region General

		/// <summary>
		/// True only for a signed-in user whose UserKind equals Distributor, ignoring case. A null
		/// user or a null kind gives false, and the value is recomputed on every read.
		/// </summary>
		public bool IsDistributor
		{
			get
			{
				if (CRMApp.User != null && CRMApp.User.UserKind != null && CRMApp.User.UserKind.Equals("Distributor", StringComparison.CurrentCultureIgnoreCase))
					return true;

				return false;
			}
		}

		/// <summary>
		/// The three section flags form a radio group, but setting one to false sets both others
		/// true. Example: with products shown, IsProductsVisible = false turns companies and
		/// generics on together. Siblings are written straight to their fields and notified before
		/// this flag.
		/// </summary>
		public bool IsProductsVisible
		{
			get { return isProductsVisible; }
			set
			{
				if (value != isProductsVisible)
				{
					// toggle other 2 too

					isCompaniesVisible = !value;
					isGenericsVisible = !value;

					OnPropertyChanged("IsCompaniesVisible");
					OnPropertyChanged("IsGenericsVisible");

					isProductsVisible = value;
					OnPropertyChanged("IsProductsVisible");
				}
			}
		}

		/// <summary>
		/// The same radio rule as IsProductsVisible, centred on the companies section.
		/// </summary>
		public bool IsCompaniesVisible
		{
			get { return isCompaniesVisible; }
			set
			{
				if (value != isCompaniesVisible)
				{
					// toggle other 2 too

					isProductsVisible = !value;
					isGenericsVisible = !value;

					OnPropertyChanged("IsProductsVisible");
					OnPropertyChanged("IsGenericsVisible");

					isCompaniesVisible = value;
					OnPropertyChanged("IsCompaniesVisible");
				}
			}
		}

		/// <summary>
		/// The same radio rule, centred on the generics section.
		/// </summary>
		public bool IsGenericsVisible
		{
			get { return isGenericsVisible; }
			set
			{
				if (value != isGenericsVisible)
				{
					// toggle other 2 too

					isProductsVisible = !value;
					isCompaniesVisible = !value;

					OnPropertyChanged("IsProductsVisible");
					OnPropertyChanged("IsCompaniesVisible");

					isGenericsVisible = value;
					OnPropertyChanged("IsGenericsVisible");
				}
			}
		}



		/// <summary>
		/// Radio logic for the product sub-lists. TabCommand, SelectedProduct and RefreshCommand
		/// read or set these flags.
		/// </summary>
		public bool ProductListVisible
		{
			get { return productListVisible; }
			set
			{
				if (value != productListVisible)
				{
					// toggle other 2 too

					productStockistVisible = !value;
					productSimilarVisible = !value;

					OnPropertyChanged("ProductStockistVisible");
					OnPropertyChanged("ProductSimilarVisible");

					productListVisible = value;
					OnPropertyChanged("ProductListVisible");
				}
			}
		}

		public bool ProductStockistVisible
		{
			get { return productStockistVisible; }
			set
			{
				if (value != productStockistVisible)
				{
					// toggle other 2 too

					productListVisible = !value;
					productSimilarVisible = !value;

					OnPropertyChanged("ProductListVisible");
					OnPropertyChanged("ProductSimilarVisible");

					productStockistVisible = value;
					OnPropertyChanged("ProductStockistVisible");
				}
			}
		}

		public bool ProductSimilarVisible
		{
			get { return productSimilarVisible; }
			set
			{
				if (value != productSimilarVisible)
				{
					// toggle other 2 too

					productListVisible = !value;
					productStockistVisible = !value;

					OnPropertyChanged("ProductListVisible");
					OnPropertyChanged("ProductStockistVisible");

					productSimilarVisible = value;
					OnPropertyChanged("ProductSimilarVisible");
				}
			}
		}



		/// <summary>
		/// Radio logic for the company sub-lists, with the same false-sets-both-others behaviour.
		/// </summary>
		public bool CompanyListVisible
		{
			get { return companyListVisible; }
			set
			{
				if (value != companyListVisible)
				{
					// toggle other 2 too

					companyStockistVisible = !value;
					companyProductVisible = !value;

					OnPropertyChanged("CompanyStockistVisible");
					OnPropertyChanged("CompanyProductVisible");

					companyListVisible = value;
					OnPropertyChanged("CompanyListVisible");
				}
			}
		}

		public bool CompanyStockistVisible
		{
			get { return companyStockistVisible; }
			set
			{
				if (value != companyStockistVisible)
				{
					// toggle other 2 too

					companyListVisible = !value;
					companyProductVisible = !value;

					OnPropertyChanged("CompanyListVisible");
					OnPropertyChanged("CompanyProductVisible");

					companyStockistVisible = value;
					OnPropertyChanged("CompanyStockistVisible");
				}
			}
		}

		public bool CompanyProductVisible
		{
			get { return companyProductVisible; }
			set
			{
				if (value != companyProductVisible)
				{
					// toggle other 2 too

					companyListVisible = !value;
					companyStockistVisible = !value;

					OnPropertyChanged("CompanyListVisible");
					OnPropertyChanged("CompanyStockistVisible");

					companyProductVisible = value;
					OnPropertyChanged("CompanyProductVisible");
				}
			}
		}



		/// <summary>
		/// The generic section has only two sub-lists, so each setter simply makes the other flag
		/// the opposite of its own.
		/// </summary>
		public bool GenericListVisible
		{
			get { return genericListVisible; }
			set
			{
				if (value != genericListVisible)
				{
					// toggle the other one too

					genericProductVisible = !value;

					OnPropertyChanged("GenericProductVisible");


					genericListVisible = value;
					OnPropertyChanged("GenericListVisible");
				}
			}
		}

		public bool GenericProductVisible
		{
			get { return genericProductVisible; }
			set
			{
				if (value != genericProductVisible)
				{
					// toggle the other one too

					genericListVisible = !value;

					OnPropertyChanged("GenericListVisible");

					genericProductVisible = value;
					OnPropertyChanged("GenericProductVisible");
				}
			}
		}





		Command tabCommand;
		public const string TabCommandPropertyName = "TabCommand";
		/// <summary>
		/// Created on first read and cached, so bindings get the same command instance each time.
		/// </summary>
		public Command TabCommand
		{
			get
			{
				return tabCommand ?? (tabCommand = new Command(async (action) => await ExecuteTabCommand(action)));
			}
		}

		/// <summary>
		/// The current tab is the selected child of the tabbed page shown in the flyout's detail
		/// navigation page. Without one the command does nothing. The label is then matched to a
		/// sub-list, ignoring case.
		/// </summary>
		protected async Task ExecuteTabCommand(object o)
		{
			Page currentTab = null;

			NavigationPage masterDetail = (((Application.Current.MainPage as FlyoutPage).Detail) as NavigationPage);
			if (masterDetail != null)
			{
				TabbedPage tabbedPage = (masterDetail.CurrentPage as TabbedPage);
				currentTab = tabbedPage.CurrentPage;
			}

			if (currentTab == null)
				return;



			string action = o as string;



			// The same word picks different lists by tab: products shows the main list on
			// RxProductInfo, CompanyProductVisible on RxCompanyInfo and GenericProductVisible on
			// RxGenericInfo. Stockists works the same way on the first two tabs.
			if (currentTab is RxProductInfo && action.Equals("products", StringComparison.CurrentCultureIgnoreCase))
			{
				ProductListVisible = true;
			}

			if (currentTab is RxProductInfo && action.Equals("stockists", StringComparison.CurrentCultureIgnoreCase))
			{
				ProductStockistVisible = true;
			}

			if (currentTab is RxProductInfo && action.Equals("similar", StringComparison.CurrentCultureIgnoreCase))
			{
				ProductSimilarVisible = true;
			}



			if (currentTab is RxCompanyInfo && action.Equals("companies", StringComparison.CurrentCultureIgnoreCase))
			{
				CompanyListVisible = true;
			}

			if (currentTab is RxCompanyInfo && action.Equals("stockists", StringComparison.CurrentCultureIgnoreCase))
			{
				CompanyStockistVisible = true;
			}

			if (currentTab is RxCompanyInfo && action.Equals("products", StringComparison.CurrentCultureIgnoreCase))
			{
				CompanyProductVisible = true;
			}



			if (currentTab is RxGenericInfo && action.Equals("generics", StringComparison.CurrentCultureIgnoreCase))
			{
				GenericListVisible = true;
			}

			if (currentTab is RxGenericInfo && action.Equals("products", StringComparison.CurrentCultureIgnoreCase))
			{
				GenericProductVisible = true;
			}

			

			await Task.Delay(10);
		}





		List<string> productTabs;
		public List<string> ProductTabs
		{
			get { return productTabs; }
			set
			{
				productTabs = value;
				OnPropertyChanged("ProductTabs");
			}
		}

		/// <summary>
		/// Index into ProductTabs. The setter notifies on every assignment, even when the value is
		/// unchanged.
		/// </summary>
		int selectedProductTab;
		public int SelectedProductTab
		{
			get { return selectedProductTab; }
			set
			{
				selectedProductTab = value;
				OnPropertyChanged("SelectedProductTab");
			}
		}



		List<string> companyTabs;
		public List<string> CompanyTabs
		{
			get { return companyTabs; }
			set
			{
				companyTabs = value;
				OnPropertyChanged("CompanyTabs");
			}
		}

		int selectedCompanyTab;
		public int SelectedCompanyTab
		{
			get { return selectedCompanyTab; }
			set
			{
				selectedCompanyTab = value;
				OnPropertyChanged("SelectedCompanyTab");
			}
		}


		List<string> genericTabs;
		public List<string> GenericTabs
		{
			get { return genericTabs; }
			set
			{
				genericTabs = value;
				OnPropertyChanged("GenericTabs");
			}
		}

		int selectedGenericTab;
		public int SelectedGenericTab
		{
			get { return selectedGenericTab; }
			set
			{
				selectedGenericTab = value;
				OnPropertyChanged("SelectedGenericTab");
			}
		}




		/// <summary>
		/// Each change cancels any pending search and restarts the 600 ms wait, so typing ab then
		/// abc quickly gives one reload. Emptying the box only cancels: no reload runs and the old
		/// results stay.
		/// </summary>
		string productText;
		public string ProductText
		{
			get { return productText; }
			set
			{
				if (value != productText)
				{
					productText = value;
					OnPropertyChanged("ProductText");

					loadProductsTimer.Stop();

					if (!string.IsNullOrEmpty(value))
					{
						loadProductsTimer.Start();
					}
				}
			}
		}


		/// <summary>
		/// Company search text, with the same cancel-and-restart rule on a 750 ms wait.
		/// </summary>
		string companyText;
		public string CompanyText
		{
			get { return companyText; }
			set
			{
				if (value != companyText)
				{
					companyText = value;
					OnPropertyChanged("CompanyText");

					loadCompaniesTimer.Stop();

					if (!string.IsNullOrEmpty(value))
					{
						loadCompaniesTimer.Start();
					}
				}
			}
		}


		/// <summary>
		/// Generic search text, with the same rule and wait as the company search.
		/// </summary>
		string genericText;
		public string GenericText
		{
			get { return genericText; }
			set
			{
				if (value != genericText)
				{
					genericText = value;
					OnPropertyChanged("GenericText");

					loadGenericsTimer.Stop();

					if (!string.IsNullOrEmpty(value))
					{
						loadGenericsTimer.Start();
					}
				}
			}
		}


		/// <summary>
		/// A bindable property, false by default, whose bindings default to TwoWay.
		/// </summary>
		public static readonly BindableProperty IsBusyProperty = BindableProperty.Create("IsBusy", typeof(bool), typeof(AlvoTorViewModel), default(bool), BindingMode.TwoWay);
		public bool IsBusy
		{
			get { return (bool)GetValue(IsBusyProperty); }
			set { SetValue(IsBusyProperty, value); }
		}



		/// <summary>
		/// Derived from SelectedProduct each time it is read.
		/// </summary>
		public bool IsProductSelected
		{
			get
			{
				if (SelectedProduct != null)
					return true;

				return false;
			}
		}


		Product selectedProduct;
		/// <summary>
		/// A non-null product first switches the page to its child titled Product. It then empties
		/// Stockists and SimilarProducts and loads their first pages one after the other. Only
		/// after that does it select tab 1 and show stockists. All of this is posted to the main
		/// thread; setting null just stores it.
		/// </summary>
		public Product SelectedProduct
		{
			get { return selectedProduct; }
			set
			{
				if (value != selectedProduct)
				{
					selectedProduct = value;
					OnPropertyChanged("SelectedProduct");


					if (selectedProduct != null)
					{
						Device.BeginInvokeOnMainThread(async () =>
						{
							var mp = page;

							if (mp != null && mp.Children.Where(x => x.Title.Equals("Product", StringComparison.CurrentCultureIgnoreCase)).Any())
							{
								mp.CurrentPage = mp.Children.Where(x => x.Title.Equals("Product", StringComparison.CurrentCultureIgnoreCase)).FirstOrDefault();
							}

							// Clearing brings Count to zero, so both detail loads start at offset
							// zero.
							lock (lockObj)
							{
								Stockists.Clear();
								SimilarProducts.Clear();
							}

							await Stockists.LoadMoreAsync();
							await SimilarProducts.LoadMoreAsync();

							// Runs only after both loads have finished, so the stockist sub-list
							// appears already filled.
							SelectedProductTab = 1;
							ProductStockistVisible = true;
						});

					}
				}
			}
		}



		ZenvovoCompany selectedCompany;
		/// <summary>
		/// Like SelectedProduct, except that no child page is switched and the tab change happens
		/// at once. The clears and the loads of CompanyStockists and then CompanyProducts run later
		/// on the main thread.
		/// </summary>
		public ZenvovoCompany SelectedCompany
		{
			get { return selectedCompany; }
			set
			{
				if (value != selectedCompany)
				{
					selectedCompany = value;
					OnPropertyChanged("SelectedCompany");

					if (selectedCompany != null)
					{
						Device.BeginInvokeOnMainThread(async () =>
						{
							lock (lockObj)
							{
								CompanyStockists.Clear();
								CompanyProducts.Clear();
							}

							await CompanyStockists.LoadMoreAsync();
							await CompanyProducts.LoadMoreAsync();

						});

						// Set outside the posted block, so the stockist sub-list is shown before
						// its items arrive.
						SelectedCompanyTab = 1;
						CompanyStockistVisible = true;
					}
				}
			}
		}




		ZenvovoGeneric selectedGeneric;
		/// <summary>
		/// Empties and reloads GenericProducts on the main thread and shows that sub-list
		/// immediately; a null value is only stored.
		/// </summary>
		public ZenvovoGeneric SelectedGeneric
		{
			get { return selectedGeneric; }
			set
			{
				if (value != selectedGeneric)
				{
					selectedGeneric = value;
					OnPropertyChanged("SelectedGeneric");

					if (selectedGeneric != null)
					{
						Device.BeginInvokeOnMainThread(async () =>
						{
							lock (lockObj)
							{
								GenericProducts.Clear();
							}

							await GenericProducts.LoadMoreAsync();
						});

						SelectedGenericTab = 1;
						GenericProductVisible = true;
					}
				}
			}
		}




		Command itemTapCommand;
		public const string ItemTapCommandPropertyName = "ItemTapCommand";
		/// <summary>
		/// Cached the same way as TabCommand.
		/// </summary>
		public Command ItemTapCommand
		{
			get
			{
				return itemTapCommand ?? (itemTapCommand = new Command(async (o) => await ExecuteItemTapCommand(o)));
			}
		}

		/// <summary>
		/// Routes a tapped item to the matching selection after locating the current tab as
		/// TabCommand does. The assignments run inside a single main-thread call that is awaited.
		/// </summary>
		protected async Task ExecuteItemTapCommand(object o)
		{
			Page currentTab = null;

			NavigationPage masterDetail = (((Application.Current.MainPage as FlyoutPage).Detail) as NavigationPage);
			if (masterDetail != null)
			{
				TabbedPage tabbedPage = (masterDetail.CurrentPage as TabbedPage);
				currentTab = tabbedPage.CurrentPage;
			}

			if (currentTab == null)
				return;



			// The setters run on the UI thread here. Their own list loads are also posted to the
			// main thread.
			await Device.InvokeOnMainThreadAsync(() =>
			{

				// A Product is selected on any tab, so tapping a product in a company or generic
				// list also moves the page to its Product child. Companies and generics are taken
				// only on their own tab, and other item types are ignored.
				if (o is Product)
				{
					var item = o as Product;
					SelectedProduct = item;
				}


				if (currentTab is RxCompanyInfo && o is ZenvovoCompany)
				{
					var item = o as ZenvovoCompany;
					SelectedCompany = item;
				}


				if (currentTab is RxGenericInfo && o is ZenvovoGeneric)
				{
					var item = o as ZenvovoGeneric;
					SelectedGeneric = item;
				}
			});
		}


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
		/// Reloads, from offset zero, every list visible on the current tab; lists on other tabs
		/// and hidden sub-lists keep their items. Each reload is a separate main-thread job, and
		/// the method returns without awaiting them.
		/// </summary>
		protected async Task ExecuteRefreshCommand()
		{
			await Task.Delay(10);


			Page currentTab = null;

			NavigationPage masterDetail = (((Application.Current.MainPage as FlyoutPage).Detail) as NavigationPage);
			if (masterDetail != null)
			{
				TabbedPage tabbedPage = (masterDetail.CurrentPage as TabbedPage);
				currentTab = tabbedPage.CurrentPage;
			}

			if (currentTab == null)
				return;


			if (currentTab is RxProductInfo)
			{
				if (ProductListVisible)
				{
					Device.BeginInvokeOnMainThread(async () =>
					{
						// After Clear, Count is zero, so the Products offset is zero whether or
						// not cleanSearch is set. The search text is kept.
						Products.Clear();
						await Products.LoadMoreAsync();
					});
				}

				if (ProductStockistVisible)
				{
					Device.BeginInvokeOnMainThread(async () =>
					{
						Stockists.Clear();
						await Stockists.LoadMoreAsync();
					});
				}

				if (ProductSimilarVisible)
				{
					Device.BeginInvokeOnMainThread(async () =>
					{
						SimilarProducts.Clear();
						await SimilarProducts.LoadMoreAsync();
					});
				}
			}



			if (currentTab is RxCompanyInfo)
			{
				if (CompanyListVisible)
				{
					Device.BeginInvokeOnMainThread(async () =>
					{
						Companies.Clear();
						await Companies.LoadMoreAsync();
					});
				}

				if (CompanyStockistVisible)
				{
					Device.BeginInvokeOnMainThread(async () =>
					{
						CompanyStockists.Clear();
						await CompanyStockists.LoadMoreAsync();
					});
				}

				if (CompanyProductVisible)
				{
					Device.BeginInvokeOnMainThread(async () =>
					{
						CompanyProducts.Clear();
						await CompanyProducts.LoadMoreAsync();
					});
				}
			}



			if (currentTab is RxGenericInfo)
			{
				if (GenericListVisible)
				{
					Device.BeginInvokeOnMainThread(async () =>
					{
						Generics.Clear();
						await Generics.LoadMoreAsync();
					});
				}

				if (GenericProductVisible)
				{
					Device.BeginInvokeOnMainThread(async () =>
					{
						GenericProducts.Clear();
						await GenericProducts.LoadMoreAsync();
					});
				}
			}
		}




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
		/// Waits 100 ms, then treats the parameter as an action name matched ignoring case. The
		/// three section names pick a section and ReportNewProduct opens the report page; any other
		/// string, or a non-string, does nothing.
		/// </summary>
		protected async Task ExecuteActionCommand(object o)
		{
			await Task.Delay(100);

			var action = o as string;

			if (action == null)
				return;


			if (action.Equals("Products", StringComparison.CurrentCultureIgnoreCase))
			{
				IsProductsVisible = true;
			}

			if (action.Equals("Companies", StringComparison.CurrentCultureIgnoreCase))
			{
				IsCompaniesVisible = true;
			}

			if (action.Equals("Generics", StringComparison.CurrentCultureIgnoreCase))
			{
				IsGenericsVisible = true;
			}


			if (action.Equals("ReportNewProduct", StringComparison.CurrentCultureIgnoreCase))
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					// The page built by RootPage.PageForOption is pushed onto this page's
					// navigation stack from the main thread; the push is not awaited.
					page.Navigation.PushAsync(RootPage.PageForOption(new ReportNewProductOptionItem()));
				});
			}
		}




		Command dialCommand;
		public const string DialCommandPropertyName = "DialCommand";
		public Command DialCommand
		{
			get
			{
				return dialCommand ?? (dialCommand = new Command(async (o) => await ExecuteDialCommand(o)));
			}
		}

		/// <summary>
		/// Only User items are dialled: the page, name, mobile and phone are passed to
		/// Utils.DialCall, and any other parameter is ignored.
		/// </summary>
		protected async Task ExecuteDialCommand(object o)
		{
			var item = o as CRM.Helpers.Models.User;

			if (item != null)
			{
				await Utils.DialCall(page, item.Name, item.Mobile, item.Phone);
			}
		}

		#endregion
	}
}
