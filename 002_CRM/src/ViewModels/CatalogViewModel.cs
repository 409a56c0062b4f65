/*
 * Runs a catalog ordering screen. The user picks a companion (the other party of the trade),
 * browses companies or categories and their products, and builds a cart of draft order items saved
 * to the local database. The constructor sets up four paged InfiniteScrollCollections that fetch
 * from ProductApi; the company and category loaders share the cleanSearch flag to choose between
 * restarting at offset 0 and appending. Setting SelectedCompanion resets the CRMApp display flags,
 * reloads both lists and restores matching draft orders into OrderItems. Groups of visibility
 * properties act as exclusive tab switches, and Commands bound from the page handle taps, refresh,
 * scheme splitting on quantity unfocus, and saving or deleting cart items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using CRM.Extensions;
using CRM.Helpers;
using CRM.Pages;
using CRM.Repositories;
using CRM.Services;
using CRM.Services.Api;
using CRM.Services.Database;
using CRM.Shared.InfiniteScrolling;
using CRM.Helpers.Models;
using Xamarin.Forms;
using System.Text;
using CRM.Models;
using Product = CRM.Helpers.Models.Product;
using Companion = CRM.Helpers.Models.Companion;
using User = CRM.Helpers.Models.User;
using Timer = CRM.Helpers.Timer;

namespace CRM.ViewModels
{
    /// <summary>
    /// Extends BindableObject so that OnPropertyChanged notifies the page bindings; the Catalog
    /// page passed in is used directly for alerts, navigation, its toolbar and its CurrentPage.
    /// </summary>
    public class CatalogViewModel : BindableObject
    {
        /// <summary>
        /// Per-companion local database, opened only for retailers once a companion with a UserId
        /// is chosen; it is null otherwise, and SelectedOrderItem then falls back to CRMApp.db for
        /// product lookups.
        /// </summary>
        DatabaseContext db;
        /// <summary>
        /// CurrentPage on this page tells the commands whether the companies tab or the categories
        /// tab is active, and its Preview toolbar item is added or removed as the cart fills or
        /// empties.
        /// </summary>
        readonly Catalog page;
        /// <summary>
        /// Guards cleanSearch, which both debounce timers, the companion setter and the list
        /// loaders write, and also guards the clearing of the two product collections before a
        /// reload.
        /// </summary>
        readonly object lockObj = new object();
        /// <summary>
        /// Debounce timers for the two search boxes; each fires once, 750 ms after the last change
        /// to CompanyText or CategoryText.
        /// </summary>
        private readonly Timer loadCompaniesTimer;
        private readonly Timer loadCategoriesTimer;

        //Order Items
        private List<string> deliveryOptions = new List<string> {
            "Delivery to Store",
            "Pickup from Counter",
        };
        /// <summary>
        /// Default matches the first entry of deliveryOptions so the picker starts on a valid
        /// choice.
        /// </summary>
        string deliveryOption = "Delivery to Store";

        //Page Properties
        bool cleanSearch = true;
        /// <summary>
        /// The Has* flags start true so empty-list placeholders stay hidden until a load actually
        /// reports zero items.
        /// </summary>
        bool hasCompanies = true;
        bool hasCompanyProducts = true;
        bool hasCategories = true;
        bool hasCategoryProducts = true;
        /// <summary>
        /// The companion is optional; without one every list loader returns null, and the picker
        /// page is opened automatically shortly after construction.
        /// </summary>
        public CatalogViewModel(Catalog page, Companion companion = null)
        {
            this.page = page;
            SelectedCompanion = companion;
            // Preview starts hidden; it is added back only once OrderItems holds at least one
            // item.
            page.ToolbarItems.Remove(page.Preview);

            // Each keystroke in CompanyText stops and restarts this timer. When 750 ms pass
            // without input, the callback stops the timer so it fires once, marks the next load as
            // a fresh search, and replaces the Companies list on the main thread.
            loadCompaniesTimer = new Timer(TimeSpan.FromMilliseconds(750), () =>
            {
                loadCompaniesTimer.Stop();
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // cleanSearch must be true before ReplaceAsync so the loader requests offset 0
                    // instead of appending after the current count.
                    lock (lockObj)
                    {
                        cleanSearch = true;
                    }
                    await Companies.ReplaceAsync();
                });
            });
            // Same debounce as for companies, driven by CategoryText and replacing the Categories
            // list.
            loadCategoriesTimer = new Timer(TimeSpan.FromMilliseconds(750), () =>
            {
                loadCategoriesTimer.Stop();
                Device.BeginInvokeOnMainThread(async () =>
                {
                    lock (lockObj)
                    {
                        cleanSearch = true;
                    }
                    await Categories.ReplaceAsync();
                });
            });

            //Initial Settings
            IsProductsVisible = true;
            IsCompaniesVisible = false;
            // Each tab starts on its list view. The list setter also clears the product and cart
            // flags and sets the tab label, so the following false assignments find nothing to
            // change.
            CompanyListVisible = true;
            CompanyProductVisible = false;
            IsGenericsVisible = false;
            CategoryListVisible = true;
            CategoryProductVisible = false;
            // Labels for the three sub-views of each tab; TabCommand matches its parameter against
            // the same names, ignoring case.
            CompanyTabs = new List<string>() { "COMPANIES", "PRODUCTS", "CART" };
            CategoryTabs = new List<string>() { "CATEGORIES", "PRODUCTS", "CART" };

            // Paged company list. Each call either restarts the search or fetches the next page,
            // based on cleanSearch and the current count.
            Companies = new InfiniteScrollCollection<Product>
            {
                OnLoadMore = async () =>
                {
                    try
                    {
                        // Yields briefly so the load runs after the caller that triggered it has
                        // finished updating state.
                        await Task.Delay(10);

                        // With no companion there is nothing to query, so the load yields no
                        // items; this is what happens during the first load from the constructor.
                        if (SelectedCompanion == null)
                        {
                            return null;
                        }

                        // Offset is 0 for a fresh search and the current item count otherwise; for
                        // example, with 40 companies loaded and cleanSearch false, the request
                        // starts at 40.
                        int currentOffset = 0;
                        if (!cleanSearch)
                        {
                            currentOffset = Companies.Count;
                        }

                        // The search text and paging window are sent with the signed-in user's
                        // credentials and the companion's UserId.
                        var products = await ProductApi.Companies(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password,
                                                                    SelectedCompanion.UserId, CompanyText, currentOffset, Companies.PageSize);
                        // A page shorter than PageSize marks the end of the data. For example,
                        // with PageSize 20, a reply of 13 items stops further loads, while a reply
                        // of 20 keeps scrolling enabled.
                        Companies.ShouldLoadMore = true;
                        if (products == null || products.Count < (Companies.PageSize))
                        {
                            Companies.ShouldLoadMore = false;
                        }

                        // Once a page has arrived, later loads append until a timer or the
                        // companion setter sets cleanSearch back to true.
                        lock (lockObj)
                        {
                            cleanSearch = false;
                        }

                        return products;
                    }
                    catch (Exception e)
                    {
                        // A failure is shown as an alert on the main thread and the method then
                        // returns null, so the collection gets no new items.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await page.DisplayAlert("Companies", $"Exception Loading Companies: \r\n{e.Message}", "Ok");
                        });
                    }

                    return null;
                },
                OnCanLoadMore = () =>
                {
                    // Scrolling asks for more only while the last page was full.
                    return Companies.ShouldLoadMore;
                },
                OnAfterLoadMore = () =>
                {
                    // Run on the main thread because this flag is bound to the page and may change
                    // the visibility of an empty-list view.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        HasCompanies = Companies.Count > 0;
                    });
                }
            };

            // Products of the selected company. The offset is always the current count, because
            // the SelectedCompany setter clears this collection before its first load.
            CompanyProducts = new InfiniteScrollCollection<Product>
            {
                OnLoadMore = async () =>
                {
                    // Both a companion and a company are needed to build the request; without
                    // either, the load returns no items.
                    if (SelectedCompanion == null)
                    {
                        return null;
                    }
                    if (SelectedCompany == null)
                    {
                        return null;
                    }
                    try
                    {
                        // The company name is the only filter; the category and name filters are
                        // sent empty.
                        var details = await ProductApi.Products(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, SelectedCompanion.UserId, SelectedCompany.CompanyName, "", "", CompanyProducts.Count, CompanyProducts.PageSize);
                        CompanyProducts.ShouldLoadMore = true;
                        if (details == null || details.Count < (CompanyProducts.PageSize))
                        {
                            CompanyProducts.ShouldLoadMore = false;
                        }
                        return details;
                    }
                    catch (Exception e)
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await page.DisplayAlert("Company Products", $"Exception Loading Products: \r\n{e.Message}", "Ok");
                        });
                    }

                    return null;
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

            // Paged category list, shaped like Companies but filtered by CategoryText. It shares
            // the same cleanSearch flag, which the companion setter sets again before each of the
            // two reloads.
            Categories = new InfiniteScrollCollection<Product>
            {
                OnLoadMore = async () =>
                {
                    try
                    {
                        await Task.Delay(10);

                        if (SelectedCompanion == null)
                        {
                            return null;
                        }

                        // Offset 0 for a fresh search, otherwise the number of categories already
                        // loaded.
                        int currentOffset = 0;
                        if (!cleanSearch)
                        {
                            currentOffset = Categories.Count;
                        }

                        var categories = await ProductApi.Categories(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password,
                                                                    SelectedCompanion.UserId, CategoryText, currentOffset, Categories.PageSize);
                        // A short page (fewer than PageSize items, or null) turns further loading
                        // off.
                        Categories.ShouldLoadMore = true;
                        if (categories == null || categories.Count < (Categories.PageSize))
                        {
                            Categories.ShouldLoadMore = false;
                        }

                        lock (lockObj)
                        {
                            cleanSearch = false;
                        }

                        return categories;
                    }
                    catch (Exception e)
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await page.DisplayAlert("Categories", $"Exception Loading Categories: \r\n{e.Message}", "Ok");
                        });
                    }

                    return null;
                },
                OnCanLoadMore = () =>
                {
                    return Categories.ShouldLoadMore;
                },
                OnAfterLoadMore = () =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        HasCategories = Categories.Count > 0;
                    });
                }
            };

            // Products of the selected category, cleared by the SelectedCategory setter before
            // loading, so the count is a correct offset.
            CategoryProducts = new InfiniteScrollCollection<Product>
            {
                OnLoadMore = async () =>
                {
                    if (SelectedCompanion == null)
                    {
                        return null;
                    }
                    if (SelectedCategory == null)
                    {
                        return null;
                    }
                    try
                    {
                        // The category is the only filter; the company and name filters are sent
                        // empty.
                        var details = await ProductApi.Products(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, SelectedCompanion.UserId, "", SelectedCategory.Category, "", CategoryProducts.Count, CategoryProducts.PageSize);
                        CategoryProducts.ShouldLoadMore = true;
                        if (details == null || details.Count < (CategoryProducts.PageSize))
                        {
                            CategoryProducts.ShouldLoadMore = false;
                        }
                        return details;
                    }
                    catch (Exception e)
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await page.DisplayAlert("Category Products", $"Exception Loading Products: \r\n{e.Message}", "Ok");
                        });
                    }

                    return null;
                },
                OnCanLoadMore = () =>
                {
                    return CategoryProducts.ShouldLoadMore;
                },
                OnAfterLoadMore = () =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        HasCategoryProducts = CategoryProducts.Count > 0;
                    });
                }
            };

            // The cart is never filled by scrolling: the loader returns nothing and OnCanLoadMore
            // is always false. Items come from restored drafts and from UpdateOrderCommand.
            OrderItems = new InfiniteScrollCollection<OrderItem>
            {
                OnLoadMore = () =>
                {
                    return null;
                },
                OnCanLoadMore = () =>
                {
                    return false;
                },
            };

            // Both lists are loaded at start and again whenever a companion is set. They return
            // nothing until a companion is set.
            Device.BeginInvokeOnMainThread(async () => {
                // Awaited in sequence, so categories load only after companies. Both return
                // nothing until a companion is set.
                await Companies.LoadMoreAsync();
                await Categories.LoadMoreAsync();
            });

            // After 100 ms the companion picker opens on the main thread, so the user is asked to
            // choose before browsing.
            Task.Delay(100).ContinueWith(t => {
                Device.BeginInvokeOnMainThread(() => {
                    SelectCompanionCommand.Execute(null);
                });
            });
        }

        //Properties
        public bool HasCompanies
        {
            get
            {
                return hasCompanies;
            }
            set
            {
                // The Has* properties raise change only when the value differs, so repeated loads
                // with the same outcome do not disturb the bindings.
                if (value != hasCompanies)
                {
                    hasCompanies = value;
                    OnPropertyChanged(nameof(HasCompanies));
                }
            }
        }
        public bool HasCompanyProducts
        {
            get
            {
                return hasCompanyProducts;
            }
            set
            {
                if (value != hasCompanyProducts)
                {
                    hasCompanyProducts = value;
                    OnPropertyChanged(nameof(HasCompanyProducts));
                }
            }
        }
        /// <summary>
        /// Exposed for binding; replaced only in the constructor.
        /// </summary>
        public InfiniteScrollCollection<Product> Companies { get; private set; }
        public InfiniteScrollCollection<Product> CompanyProducts { get; private set; }
        public bool HasCategories
        {
            get
            {
                return hasCategories;
            }
            set
            {
                if (value != hasCategories)
                {
                    hasCategories = value;
                    OnPropertyChanged(nameof(HasCategories));
                }
            }
        }
        public bool HasCategoryProducts
        {
            get
            {
                return hasCategoryProducts;
            }
            set
            {
                if (value != hasCategoryProducts)
                {
                    hasCategoryProducts = value;
                    OnPropertyChanged(nameof(HasCategoryProducts));
                }
            }
        }
        public InfiniteScrollCollection<Product> Categories { get; private set; }
        public InfiniteScrollCollection<Product> CategoryProducts { get; private set; }
        public InfiniteScrollCollection<OrderItem> OrderItems { get; private set; }

        /// <summary>
        /// Backing fields for the order-entry form; Quantity, Free, Scheme and Remarks are copied
        /// into an OrderItem by UpdateOrderCommand and cleared afterwards.
        /// </summary>
        Companion selectedCompanion;
        double quantity;
        double free;
        string remarks;
        string orderRemarks;
        bool enableSchemeEdit;  //Enable/Disable Scheme
        double scheme;  //Default Order Scheme
        bool enableSchemePEdit; //Enable/Disable SchemeP
        /// <summary>
        /// Line amount shown for the product being entered, recomputed in the Quantity setter.
        /// </summary>
        double productAmount;
        /// <summary>
        /// Changing the companion resets every display rule, applies the user's and companion's
        /// flags, then reloads the lists and draft cart on the main thread.
        /// </summary>
        public Companion SelectedCompanion
        {
            get { return selectedCompanion; }
            set
            {
                // Assigning the same companion again leaves everything as it is, including the
                // loaded lists and cart.
                if (value == selectedCompanion)
                {
                    return;
                }

                // The previous companion's local database is dropped at once; a new one is opened
                // at the end of the queued reload, and only for retailers.
                db = null;
                selectedCompanion = value;
                OnPropertyChanged();

                // Defaults applied first: closing hidden, prices and scheme shown, all scheme
                // editing off. With a null companion these defaults stay in place.
                CRMApp.ShowClosing = false;
                CRMApp.ShowPrices = true;
                CRMApp.ShowScheme = true;
                CRMApp.EnableSchemeEdit = false; //Enable/Disable All Quantity Scheme
                CRMApp.EnableSchemePEdit = false; //Enable/Disable Scheme P
                CRMApp.EnableHalfScheme = false; //Divide Order Scheme at 50%

                EnableSchemeEdit = false;
                EnableSchemePEdit = false;

                if (selectedCompanion != null)
                {
                    // ShowClosing is on when the user's numeric ShowClosing is above 0, or when
                    // ShowStock is present and true.
                    CRMApp.ShowClosing = (CRMApp.User.ShowClosing ?? 0) > 0;
                    if (CRMApp.User.ShowStock.HasValue)
                        CRMApp.ShowClosing = CRMApp.ShowClosing || CRMApp.User.ShowStock.Value;
                    CRMApp.ShowScheme = !(CRMApp.User.DoNotShowScheme ?? false);
                    CRMApp.EnableSchemeEdit = (CRMApp.User.EnableSchemeEdit ?? false);
                    CRMApp.EnableSchemePEdit = (CRMApp.User.EnableSchemePEdit ?? false);
                    CRMApp.EnableHalfScheme = (CRMApp.User.ShowHalfScheme ?? false);

                    // When UserKind is null or Retailer, the companion's own settings replace the
                    // user-level values set just above.
                    if (CRMApp.User.UserKind == null || CRMApp.User.UserKind.Equals("Retailer", System.StringComparison.OrdinalIgnoreCase))
                    {
                        CRMApp.ShowClosing = selectedCompanion.ShowClosing ?? false;
                        CRMApp.ShowPrices = !(selectedCompanion.DoNotShowPrice ?? false);
                        CRMApp.ShowScheme = !(selectedCompanion.DoNotShowScheme ?? false);
                        CRMApp.EnableSchemeEdit = (selectedCompanion.EnableSchemeEdit ?? false);
                        CRMApp.EnableSchemePEdit = (CRMApp.User.EnableSchemePEdit ?? false);
                        CRMApp.EnableHalfScheme = (selectedCompanion.ShowHalfScheme ?? false);
                    }

                    // Mirrors the app-wide flags into the bindable properties so that the entry
                    // form enables or disables scheme fields.
                    EnableSchemeEdit = CRMApp.EnableSchemeEdit; //Enable/Disable All Quantity Scheme
                    EnableSchemePEdit = CRMApp.EnableSchemePEdit; //Enable/Disable Scheme P
                }

                // The list reloads and the draft query run on the main thread after the setter
                // returns.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // Clearing the companion queues this action but it stops here, so the lists
                    // and cart keep their current contents.
                    if (selectedCompanion == null)
                    {
                        return;
                    }

                    // cleanSearch is set before each reload because the first successful load
                    // clears it; without the second assignment, Categories would load at an offset
                    // equal to its old count.
                    lock (lockObj)
                    {
                        cleanSearch = true;
                    }
                    await Companies.ReplaceAsync();
                    lock (lockObj)
                    {
                        cleanSearch = true;
                    }
                    await Categories.ReplaceAsync();

                    // A retailer buys from the companion: the supplier is the companion's UserId
                    // and the buyer is the user's own workspace. Any other kind sells to the
                    // companion: the supplier is the workspace and the buyer is the companion's
                    // Code. UpdateOrderCommand uses the same rule, so saved drafts match this
                    // query.
                    var supplierCode = SelectedCompanion.UserId;
                    if (!CRMApp.User.UserKind.Equals("Retailer", System.StringComparison.OrdinalIgnoreCase))
                    {
                        supplierCode = CRMApp.User.Workspace;
                    }

                    var buyerCode = CRMApp.User.Workspace;
                    if (!CRMApp.User.UserKind.Equals("Retailer", System.StringComparison.OrdinalIgnoreCase))
                    {
                        buyerCode = SelectedCompanion.Code;
                    }

                    // Only unsent drafts (IsDraft true) for this exact supplier and buyer pair are
                    // restored.
                    var orders = await CRMApp.db.Orders.QueryAsync(x => x.IsDraft == true && x.SupplierId == supplierCode && x.BuyerId == buyerCode);
                    if (orders != null && orders.Count() > 0)
                    {
                        var existingOrders = orders.Select(x => x.ToOrderModel());
                        // Drafts are appended; the companion picker clears OrderItems before
                        // setting a new companion, so drafts from the previous one are not mixed
                        // in.
                        OrderItems.AddRange(existingOrders);

                        // A cart restored from drafts makes Preview available right away.
                        if (!page.ToolbarItems.Contains(page.Preview))
                        {
                            page.ToolbarItems.Add(page.Preview);
                        }

                        // TotalOrder is computed on read, so the change must be raised by hand
                        // after OrderItems is filled.
                        OnPropertyChanged(nameof(TotalOrder));
                    }

                    // For retailers, the companion's products are looked up in a separate database
                    // file named after the companion's UserId.
                    if (CRMApp.User.UserKind.Equals("Retailer", System.StringComparison.OrdinalIgnoreCase))
                    {
                        var fileSystem = DependencyService.Resolve<IFileSystem>();
                        if (fileSystem != null)
                        {
                            if (SelectedCompanion != null && !string.IsNullOrEmpty(SelectedCompanion.UserId))
                            {
                                var path = fileSystem.GetFilePath($"{SelectedCompanion.UserId}.db");
                                db = new DatabaseContext(path);
                            }
                        }
                    }
                });
            }
        }
        /// <summary>
        /// Changing quantity also updates the line amount, and raises change for both Quantity and
        /// ProductAmount.
        /// </summary>
        public double Quantity
        {
            get { return quantity; }
            set
            {
                if (value != quantity)
                {
                    quantity = value;
                    OnPropertyChanged(nameof(Quantity));

                    // The amount stays 0 when no product is selected or prices are hidden for this
                    // companion.
                    productAmount = 0;
                    if (SelectedProduct != null && CRMApp.ShowPrices)
                    {
                        productAmount = value * SelectedProduct.PTR ?? 0;
                    }
                    OnPropertyChanged(nameof(ProductAmount));
                }
            }
        }
        /// <summary>
        /// Free units for the current line; ExecuteUnfocusedCommand overwrites it with the scheme
        /// result.
        /// </summary>
        public double Free
        {
            get { return free; }
            set
            {
                if (value != free)
                {
                    free = value;
                    OnPropertyChanged(nameof(Free));
                }
            }
        }
        public string Remarks
        {
            get { return remarks; }
            set
            {
                if (value != remarks)
                {
                    remarks = value;
                    OnPropertyChanged(nameof(Remarks));
                }
            }
        }

        /// <summary>
        /// Order-wide remarks, separate from the per-line Remarks.
        /// </summary>
        public string OrderRemarks
        {
            get { return orderRemarks; }
            set
            {
                if (value != orderRemarks)
                {
                    orderRemarks = value;
                    OnPropertyChanged(nameof(OrderRemarks));
                }
            }
        }

        /// <summary>
        /// Bound to the form; the companion setter copies CRMApp.EnableSchemeEdit into it. When
        /// false, leaving the quantity field also resets Free before the scheme is applied.
        /// </summary>
        public bool EnableSchemeEdit
        {
            get { return enableSchemeEdit; }
            set
            {
                if (value != enableSchemeEdit)
                {
                    enableSchemeEdit = value;
                    OnPropertyChanged(nameof(EnableSchemeEdit));
                }
            }
        }

        /// <summary>
        /// Scheme percentage for the current line, saved as SchemePercentage and restored when an
        /// existing cart item is selected.
        /// </summary>
        public double Scheme
        {
            get { return scheme; }
            set
            {
                if (value != scheme)
                {
                    scheme = value;
                    OnPropertyChanged(nameof(Scheme));
                }
            }
        }

        public bool EnableSchemePEdit
        {
            get { return enableSchemePEdit; }
            set
            {
                if (value != enableSchemePEdit)
                {
                    enableSchemePEdit = value;
                    OnPropertyChanged(nameof(EnableSchemePEdit));
                }
            }
        }

        /// <summary>
        /// The scheme field is shown only to Salesman and Distributor users, compared ignoring
        /// case.
        /// </summary>
        public bool SchemeVisible
        {
            get
            {
                if (CRMApp.User.UserKind.Equals("Salesman", System.StringComparison.OrdinalIgnoreCase) || CRMApp.User.UserKind.Equals("Distributor", System.StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// The Quantity setter writes the backing field directly; this setter is available for
        /// bindings that set the amount themselves.
        /// </summary>
        public double ProductAmount
        {
            get
            {
                return productAmount;
            }
            set
            {
                if (value != productAmount)
                {
                    productAmount = value;
                    OnPropertyChanged(nameof(productAmount));
                }
            }
        }

        /// <summary>
        /// Sums Quantity times PTR over the cart, treating a missing PTR as 0; free units add
        /// nothing. For example, items of 10 at 5.5 and 3 at 20 give 115. The total is 0 when
        /// prices are hidden.
        /// </summary>
        public double TotalOrder
        {
            get
            {
                double total = 0;

                if (OrderItems != null && OrderItems.Count > 0 && CRMApp.ShowPrices)
                {
                    foreach (var item in OrderItems)
                    {
                        total += item.Quantity * (item.PTR ?? 0);
                    }
                }
                return total;
            }
        }

        /// <summary>
        /// Checks for null at each step, so it reads false before a user is signed in.
        /// </summary>
        public bool IsDistributor
        {
            get
            {
                if (CRMApp.User != null && CRMApp.User.UserKind != null && CRMApp.User.UserKind.Equals("Distributor", System.StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
                return false;
            }
        }
        bool isProductsVisible;
        /// <summary>
        /// Products, Companies and Generics work as one exclusive switch. Setting one true turns
        /// the other two off and raises change for all three.
        /// </summary>
        public bool IsProductsVisible
        {
            get { return isProductsVisible; }
            set
            {
                if (value != isProductsVisible)
                {
                    // Backing fields are written directly so the sibling setters do not run and
                    // call back into this one.
                    isCompaniesVisible = !value;
                    isGenericsVisible = !value;

                    OnPropertyChanged(nameof(IsCompaniesVisible));
                    OnPropertyChanged(nameof(IsGenericsVisible));

                    isProductsVisible = value;
                    OnPropertyChanged(nameof(IsProductsVisible));
                }
            }
        }

        /// <summary>
        /// Same exclusive switch as IsProductsVisible, centred on the companies view.
        /// </summary>
        bool isCompaniesVisible;
        public bool IsCompaniesVisible
        {
            get { return isCompaniesVisible; }
            set
            {
                if (value != isCompaniesVisible)
                {
                    isProductsVisible = !value;
                    isGenericsVisible = !value;

                    OnPropertyChanged(nameof(IsProductsVisible));
                    OnPropertyChanged(nameof(IsGenericsVisible));

                    isCompaniesVisible = value;
                    OnPropertyChanged(nameof(IsCompaniesVisible));
                }
            }
        }

        /// <summary>
        /// Same exclusive switch, centred on the generics view.
        /// </summary>
        bool isGenericsVisible;
        public bool IsGenericsVisible
        {
            get { return isGenericsVisible; }
            set
            {
                if (value != isGenericsVisible)
                {
                    isProductsVisible = !value;
                    isCompaniesVisible = !value;

                    OnPropertyChanged(nameof(IsProductsVisible));
                    OnPropertyChanged(nameof(IsCompaniesVisible));

                    isGenericsVisible = value;
                    OnPropertyChanged(nameof(IsGenericsVisible));
                }
            }
        }

        /// <summary>
        /// Label of the active sub-view on the companies tab, set by the three Company*Visible
        /// setters.
        /// </summary>
        string companySelectedItem;
        public string CompanySelectedItem
        {
            get { return companySelectedItem; }
            set
            {
                if (value != companySelectedItem)
                {
                    companySelectedItem = value;
                    OnPropertyChanged(nameof(CompanySelectedItem));
                }
            }
        }

        /// <summary>
        /// Label of the active sub-view on the categories tab, set by the three Category*Visible
        /// setters.
        /// </summary>
        string categorySelectedItem;
        public string CategorySelectedItem
        {
            get { return categorySelectedItem; }
            set
            {
                if (value != categorySelectedItem)
                {
                    categorySelectedItem = value;
                    OnPropertyChanged(nameof(CategorySelectedItem));
                }
            }
        }

        bool companyListVisible;
        bool companyProductVisible;
        bool companyCartVisible;
        /// <summary>
        /// List, product and cart views on the companies tab are exclusive. Setting this one true
        /// hides the other two and labels the tab "Companies".
        /// </summary>
        public bool CompanyListVisible
        {
            get
            {
                return companyListVisible;
            }
            set
            {
                if (value != companyListVisible)
                {
                    companyProductVisible = !value;
                    OnPropertyChanged(nameof(CompanyProductVisible));
                    companyCartVisible = !value;
                    OnPropertyChanged(nameof(CompanyCartVisible));

                    companyListVisible = value;
                    OnPropertyChanged(nameof(CompanyListVisible));
                    CompanySelectedItem = "Companies";
                }
            }
        }
        /// <summary>
        /// Setting this true hides the list and cart views; the SelectedCompany setter and a
        /// completed save use it to return to the product list.
        /// </summary>
        public bool CompanyProductVisible
        {
            get
            {
                return companyProductVisible;
            }
            set
            {
                if (value != companyProductVisible)
                {
                    companyListVisible = !value;
                    OnPropertyChanged(nameof(CompanyListVisible));
                    companyCartVisible = !value;
                    OnPropertyChanged(nameof(CompanyCartVisible));

                    companyProductVisible = value;
                    OnPropertyChanged(nameof(CompanyProductVisible));
                    CompanySelectedItem = "Products";
                }
            }
        }
        /// <summary>
        /// Setting this true shows the order-entry cart view; tapping a product sets it before the
        /// Quantity field is focused.
        /// </summary>
        public bool CompanyCartVisible
        {
            get
            {
                return companyCartVisible;
            }
            set
            {
                if (value != companyCartVisible)
                {
                    companyListVisible = !value;
                    OnPropertyChanged(nameof(CompanyListVisible));
                    companyProductVisible = !value;
                    OnPropertyChanged(nameof(CompanyProductVisible));

                    companyCartVisible = value;
                    OnPropertyChanged(nameof(CompanyCartVisible));
                    CompanySelectedItem = "Cart";
                }
            }
        }

        bool categoryListVisible;
        bool categoryProductVisible;
        bool categoryCartVisible;
        /// <summary>
        /// The categories tab uses the same three-way switch as the companies tab.
        /// </summary>
        public bool CategoryListVisible
        {
            get
            {
                return categoryListVisible;
            }
            set
            {
                if (value != categoryListVisible)
                {
                    categoryProductVisible = !value;
                    OnPropertyChanged(nameof(CategoryProductVisible));
                    categoryCartVisible = !value;
                    OnPropertyChanged(nameof(CategoryCartVisible));

                    categoryListVisible = value;
                    OnPropertyChanged(nameof(CategoryListVisible));
                    CategorySelectedItem = "Categories";
                }
            }
        }
        public bool CategoryProductVisible
        {
            get
            {
                return categoryProductVisible;
            }
            set
            {
                if (value != categoryProductVisible)
                {
                    categoryListVisible = !value;
                    OnPropertyChanged(nameof(CategoryListVisible));
                    categoryCartVisible = !value;
                    OnPropertyChanged(nameof(CategoryCartVisible));

                    categoryProductVisible = value;
                    OnPropertyChanged(nameof(CategoryProductVisible));
                    CategorySelectedItem = "Products";
                }
            }
        }
        public bool CategoryCartVisible
        {
            get
            {
                return categoryCartVisible;
            }
            set
            {
                if (value != categoryCartVisible)
                {
                    categoryListVisible = !value;
                    OnPropertyChanged(nameof(CategoryListVisible));
                    categoryProductVisible = !value;
                    OnPropertyChanged(nameof(CategoryProductVisible));

                    categoryCartVisible = value;
                    OnPropertyChanged(nameof(CategoryCartVisible));
                    CategorySelectedItem = "Cart";
                }
            }
        }

        bool companionDetailVisible;
        /// <summary>
        /// CompanionDetailImage depends on this flag, so its change is raised as well.
        /// </summary>
        public bool CompanionDetailVisible
        {
            get { return companionDetailVisible; }
            set
            {
                if (value != companionDetailVisible)
                {
                    companionDetailVisible = value;
                    OnPropertyChanged(nameof(CompanionDetailVisible));
                    OnPropertyChanged(nameof(CompanionDetailImage));
                }
            }
        }
        /// <summary>
        /// Arrow image for the detail toggle: up when the details are expanded, down when
        /// collapsed.
        /// </summary>
        public string CompanionDetailImage
        {
            get
            {
                if (CompanionDetailVisible)
                {
                    return "Up.png";
                }
                return "Down.png";
            }
        }

        #region "Commands"
        Command toggleDetailCommand;
        public const string ToggleDetailCommandPropertyName = "ToggleDetailCommand";
        /// <summary>
        /// Each command is created lazily on first read and then reused, so bindings always see the
        /// same instance.
        /// </summary>
        public Command ToggleDetailCommand
        {
            get
            {
                return toggleDetailCommand ?? (toggleDetailCommand = new Command(
                 async (o) => { await ExecuteToggleDetailCommand(o); }));
            }
        }
        /// <summary>
        /// Flips the companion details between expanded and collapsed.
        /// </summary>
        protected async Task ExecuteToggleDetailCommand(object o)
        {
            await Task.Delay(10);
            CompanionDetailVisible = !CompanionDetailVisible;
        }

        Command selectCompanionCommand;
        public const string SelectCompanionCommandPropertyName = "SelectCompanionCommand";
        public Command SelectCompanionCommand
        {
            get
            {
                return selectCompanionCommand ?? (selectCompanionCommand = new Command(
                 async (o) => { await ExecuteSelectCompanionCommand(o); }));
            }
        }
        /// <summary>
        /// Opens the companion picker and waits for the user's choice before applying it.
        /// </summary>
        protected async Task ExecuteSelectCompanionCommand(object o)
        {
            await Task.Delay(10);

            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    // The picker page receives this TaskCompletionSource and completes it with the
                    // chosen companion, so awaiting its Task suspends here until a choice is made.
                    var tcs = new TaskCompletionSource<Companion>();
                    var listPage = RootPage.PageForType(typeof(Companions), new object[] { tcs });
                    // Non-retailers pick a customer, and retailers pick a distributor, matching
                    // the supplier and buyer roles used when saving orders.
                    if (!CRMApp.User.UserKind.Equals("Retailer", System.StringComparison.OrdinalIgnoreCase))
                    {
                        listPage.Title = "Select Customer";
                    }
                    else
                    {
                        listPage.Title = "Select Distributor";
                    }
                    await page.Navigation.PushAsync(listPage);

                    var companion = await tcs.Task;
                    // A null result leaves the current companion and cart as they are.
                    if (companion != null)
                    {
                        // The cart is emptied before the switch because the companion setter
                        // appends that companion's drafts to OrderItems.
                        OrderItems.Clear();
                        SelectedCompanion = companion;
                    }
                }
                catch (Exception)
                {

                }
            });
        }

        /// <summary>
        /// Tab header lists, replaced as a whole; every assignment raises change, even when the
        /// same list is assigned.
        /// </summary>
        List<string> companyTabs;
        public List<string> CompanyTabs
        {
            get
            {
                return companyTabs;
            }
            set
            {
                companyTabs = value;
                OnPropertyChanged(nameof(CompanyTabs));
            }
        }

        List<string> categoryTabs;
        public List<string> CategoryTabs
        {
            get
            {
                return categoryTabs;
            }
            set
            {
                categoryTabs = value;
                OnPropertyChanged(nameof(CategoryTabs));
            }
        }

        string companyText;
        /// <summary>
        /// Every change stops the pending debounce, and only non-empty text restarts it. Clearing
        /// the box therefore cancels a pending reload and does not reload the list.
        /// </summary>
        public string CompanyText
        {
            get { return companyText; }
            set
            {
                if (value != companyText)
                {
                    companyText = value;
                    OnPropertyChanged(nameof(CompanyText));

                    loadCompaniesTimer.Stop();
                    if (!string.IsNullOrEmpty(value))
                    {
                        loadCompaniesTimer.Start();
                    }
                }
            }
        }

        string categoryText;
        public string CategoryText
        {
            get { return categoryText; }
            set
            {
                if (value != categoryText)
                {
                    categoryText = value;
                    OnPropertyChanged(nameof(CategoryText));

                    loadCategoriesTimer.Stop();
                    if (!string.IsNullOrEmpty(value))
                    {
                        loadCategoriesTimer.Start();
                    }
                }
            }
        }

        //List Items
        Product selectedCompany;
        Product selectedCategory;
        /// <summary>
        /// Choosing a company switches the tab to its product list and loads the first page of that
        /// company's products.
        /// </summary>
        public Product SelectedCompany
        {
            get
            {
                return selectedCompany;
            }
            set
            {
                // Tapping the company that is already selected does not reload its products.
                if (value == selectedCompany)
                {
                    return;
                }

                selectedCompany = value;
                OnPropertyChanged(nameof(SelectedCompany));
                if (selectedCompany != null)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // Runs on the main thread after the setter returns; ItemTapCommand relies
                        // on this delay so that the same tap does not also select a product.
                        CompanyProductVisible = true;

                        lock (lockObj)
                        {
                            // Clearing first makes Count 0, so the next load asks for offset 0 for
                            // the new company.
                            CompanyProducts.Clear();
                        }
                        await CompanyProducts.LoadMoreAsync();
                    });
                }
            }
        }

        /// <summary>
        /// Same behaviour as SelectedCompany, for the categories tab.
        /// </summary>
        public Product SelectedCategory
        {
            get
            {
                return selectedCategory;
            }
            set
            {
                if (value == selectedCategory)
                {
                    return;
                }

                selectedCategory = value;
                OnPropertyChanged(nameof(SelectedCategory));
                if (selectedCategory != null)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        CategoryProductVisible = true;

                        lock (lockObj)
                        {
                            CategoryProducts.Clear();
                        }
                        await CategoryProducts.LoadMoreAsync();
                    });
                }
            }
        }

        //Selected ITem
        Product selectedProduct;
        /// <summary>
        /// The product being entered into the cart; UpdateOrderCommand reads its code, name, pack,
        /// prices and images.
        /// </summary>
        public Product SelectedProduct
        {
            get { return selectedProduct; }
            set
            {
                if (value != selectedProduct)
                {
                    selectedProduct = value;
                    OnPropertyChanged(nameof(SelectedProduct));
                }
            }
        }

        OrderItem selectedOrderItem;
        /// <summary>
        /// Selecting a cart line loads it back into the form for editing. The setter has no
        /// equality check, so selecting the same line again repeats the lookup.
        /// </summary>
        public OrderItem SelectedOrderItem
        {
            get { return selectedOrderItem; }
            set
            {
                selectedOrderItem = value;
                OnPropertyChanged(nameof(SelectedOrderItem));
                if (selectedOrderItem != null)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        Product product = null;

                        //Search Product Locally
                        IEnumerable<Repositories.Product> localProducts = null;
                        // The product is looked up first in the companion's own database when one
                        // is open, otherwise in the shared CRMApp.db, by companion UserId and
                        // product code.
                        if (db == null)
                        {
                            localProducts = await CRMApp.db.Products.GetAsync(x =>
                                x.UserId == SelectedCompanion.UserId &&
                                x.ProductCode == selectedOrderItem.ProductCode);
                        }
                        else
                        {
                            localProducts = await db.Products.GetAsync(x =>
                                x.UserId == SelectedCompanion.UserId &&
                                x.ProductCode == selectedOrderItem.ProductCode);
                        }
                        // The first local match is used. The online search, by product name with a
                        // window of 1000 results, runs only when nothing is found locally.
                        if (localProducts != null && localProducts.Any())
                        {
                            product = localProducts.Select(x => x.ToProductModel()).FirstOrDefault();
                        }

                        //Search Product ONLINE
                        else
                        {
                            var details = await ProductApi.Products(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, SelectedCompanion?.UserId, "", "", selectedOrderItem.ProductName, 0, 1000);
                            if (details != null)
                            {
                                product = details.FirstOrDefault();
                            }
                        }

                        // When neither source finds the product, the previous SelectedProduct
                        // stays in place.
                        if (product != null)
                        {
                            SelectedProduct = product;
                        }

                        // The line's values are copied even without a product match. Quantity is
                        // set after SelectedProduct so that ProductAmount is computed with the
                        // found product's PTR.
                        Quantity = selectedOrderItem.Quantity;
                        Free = selectedOrderItem.FreeQuantity ?? 0;
                        Scheme = selectedOrderItem.SchemePercentage ?? 0;
                        Remarks = selectedOrderItem.Remarks ?? "";

                    });
                }
            }
        }

        /// <summary>
        /// Changes are raised only when a different list instance is assigned.
        /// </summary>
        public List<string> DeliveryOptions
        {
            get { return deliveryOptions; }
            set
            {
                if (value != deliveryOptions)
                {
                    deliveryOptions = value;
                    OnPropertyChanged(nameof(DeliveryOptions));
                }
            }
        }

        public string DeliveryOption
        {
            get { return deliveryOption; }
            set
            {
                if (value != deliveryOption)
                {
                    deliveryOption = value;
                    OnPropertyChanged(nameof(DeliveryOption));
                }
            }
        }

        //Commands
        Command tabCommand;
        /// <summary>
        /// The *PropertyName constants give the property names of the commands as strings.
        /// </summary>
        public const string TabCommandPropertyName = "TabCommand";
        public Command TabCommand
        {
            get
            {
                return tabCommand ?? (tabCommand = new Command(
                 async (action) => { await ExecuteTabCommand(action); }));
            }
        }
        /// <summary>
        /// Switches the sub-view inside the current tab. The parameter is a tab name compared
        /// ignoring case, and only the branches for the active tab's page type can match.
        /// </summary>
        protected async Task ExecuteTabCommand(object o)
        {
            await Task.Delay(10);

            // With no current page there is no tab to switch, so the command does nothing.
            var currentTab = page.CurrentPage;
            if (currentTab == null)
            {
                return;
            }

            var param = o as string;

            // "products" and "cart" occur in both groups; the page type of the current tab decides
            // which set of views changes.
            if (currentTab is CatalogCompanies && param.Equals("companies", System.StringComparison.OrdinalIgnoreCase))
            {
                CompanyListVisible = true;
            }
            if (currentTab is CatalogCompanies && param.Equals("products", System.StringComparison.OrdinalIgnoreCase))
            {
                CompanyProductVisible = true;
            }
            if (currentTab is CatalogCompanies && param.Equals("cart", System.StringComparison.OrdinalIgnoreCase))
            {
                CompanyCartVisible = true;
            }

            if (currentTab is CatalogCategories && param.Equals("categories", System.StringComparison.OrdinalIgnoreCase))
            {
                CategoryListVisible = true;
            }
            if (currentTab is CatalogCategories && param.Equals("products", System.StringComparison.OrdinalIgnoreCase))
            {
                CategoryProductVisible = true;
            }
            if (currentTab is CatalogCategories && param.Equals("cart", System.StringComparison.OrdinalIgnoreCase))
            {
                CategoryCartVisible = true;
            }
        }

        Command itemTapCommand;
        public const string ItemTapCommandPropertyName = "ItemTapCommand";
        public Command ItemTapCommand
        {
            get
            {
                return itemTapCommand ?? (itemTapCommand = new Command(
                 async (o) => { await ExecuteItemTapCommand(o); }));
            }
        }
        /// <summary>
        /// Handles a tap in a list. In a list view the tap selects the company or category; in a
        /// product view it selects the product, opens the cart view and focuses the quantity entry.
        /// </summary>
        protected async Task ExecuteItemTapCommand(object o)
        {
            await Task.Delay(10);

            var currentTab = page.CurrentPage;
            if (currentTab == null)
            {
                return;
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                // SelectedCompany queues its switch to the product view on the main thread.
                // CompanyProductVisible is therefore still false when the next check runs, so one
                // tap cannot both choose a company and pick a product.
                if (currentTab is CatalogCompanies && CompanyListVisible && o is Product)
                {
                    var item = o as Product;
                    SelectedCompany = item;
                }
                if (currentTab is CatalogCompanies && CompanyProductVisible && o is Product)
                {
                    var item = o as Product;
                    SelectedProduct = item;

                    // The cart view is shown before focusing; the 200 ms timer gives it time to
                    // appear, and returning false makes the timer run once.
                    CompanyCartVisible = true;
                    Device.StartTimer(TimeSpan.FromMilliseconds(200), () =>
                    {
                        (currentTab as CatalogCompanies).Quantity.Focus();
                        return false;
                    });
                }

                // The categories tab follows the same two steps as the companies tab.
                if (currentTab is CatalogCategories && CategoryListVisible && o is Product)
                {
                    var item = o as Product;
                    SelectedCategory = item;
                }
                if (currentTab is CatalogCategories && CategoryProductVisible && o is Product)
                {
                    var item = o as Product;
                    SelectedProduct = item;

                    CategoryCartVisible = true;
                    Device.StartTimer(TimeSpan.FromMilliseconds(200), () =>
                    {
                        (currentTab as CatalogCategories).Quantity.Focus();
                        return false;
                    });
                }
            });
        }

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
        /// <summary>
        /// Pull-to-refresh loads the next page of whichever list is visible; it does not reset the
        /// offset or clear the list.
        /// </summary>
        protected async Task ExecuteRefreshCommand()
        {
            await Task.Delay(10);

            var currentTab = page.CurrentPage;
            if (currentTab == null)
            {
                return;
            }

            Device.BeginInvokeOnMainThread(async () =>
            {
                if (currentTab is CatalogCompanies && CompanyListVisible)
                {
                    await Companies.LoadMoreAsync();
                }
                if (currentTab is CatalogCompanies && CompanyProductVisible)
                {
                    await CompanyProducts.LoadMoreAsync();
                }

                if (currentTab is CatalogCategories && CategoryListVisible)
                {
                    await Categories.LoadMoreAsync();
                }
                if (currentTab is CatalogCategories && CategoryProductVisible)
                {
                    await CategoryProducts.LoadMoreAsync();
                }
            });
        }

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
        /// <summary>
        /// Switches the top-level view or opens the order preview, depending on the action name in
        /// the parameter.
        /// </summary>
        protected async Task ExecuteActionCommand(object o)
        {
            await Task.Delay(100);

            // A non-string parameter is ignored.
            var action = o as string;
            if (action == null)
            {
                return;
            }

            if (action.Equals("Products", System.StringComparison.OrdinalIgnoreCase))
            {
                IsProductsVisible = true;
            }
            if (action.Equals("Companies", System.StringComparison.OrdinalIgnoreCase))
            {
                IsCompaniesVisible = true;
            }
            if (action.Equals("Generics", System.StringComparison.OrdinalIgnoreCase))
            {
                IsGenericsVisible = true;
            }

            // Preview needs a companion; without one, an alert is shown and nothing opens.
            if (action.Equals("Preview", System.StringComparison.OrdinalIgnoreCase))
            {
                if (SelectedCompanion == null)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await page.DisplayAlert("Preview!", "Select Companion, to Continue!", "Ok");
                    });
                    return;
                }

                // The preview page is built through RootPage and gets this view model as its only
                // parameter, so it shares the same cart.
                if (Application.Current.MainPage is RootPage)
                {
                    var orderPreview = new OrderPreviewOptionItem();
                    orderPreview.Params = new object[] { this };
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        page.Navigation.PushAsync(RootPage.PageForOption(orderPreview));
                    });
                }
            }
        }

        Command showImages;
        public const string ShowImagesPropertyName = "ShowImages";
        public Command ShowImages
        {
            get
            {
                return showImages ?? (showImages = new Command(
                 async (action) => { await ExecuteshowImages(action); }));
            }
        }
        /// <summary>
        /// Opens a gallery of image URLs from a Product or an OrderItem. Each URL is used as both
        /// the name and the address of its image.
        /// </summary>
        protected async Task ExecuteshowImages(object o)
        {
            await Task.Delay(10);

            List<string> imgUrls = null;
            if (o is Product)
            {
                var s = o as Product;
                if (s != null)
                {
                    imgUrls = s.ImageUrls;
                }
            }
            if (o is OrderItem)
            {
                var s = o as OrderItem;
                if (s != null)
                {
                    imgUrls = s.ImageUrls;
                }
            }

            // Without images, no gallery page is pushed.
            if (imgUrls == null || imgUrls.Count == 0)
            {
                return;
            }

            //Gallery Pages
            var images = new List<ImageViewModel>();
            foreach (var img in imgUrls)
            {
                images.Add(new ImageViewModel()
                {
                    ImageName = img,
                    ImageUrl = img,
                });
            }
            Device.BeginInvokeOnMainThread(() =>
            {
                var child = RootPage.PageForOption(new GalleryViewOptionItem
                {
                    Params = new object[] { images },
                });
                child.Padding = new Thickness(0);
                if (child != null)
                {
                    page.Navigation.PushAsync(child);
                }
            });
        }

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
        /// <summary>
        /// Only a User parameter is handled; its name, mobile number and phone number are passed to
        /// the dialer helper.
        /// </summary>
        protected async Task ExecuteDialCommand(object o)
        {
            var user = o as User;
            if (user != null)
            {
                await Utils.DialCall(page, user.Name, user.Mobile, user.Phone);
            }
        }

        Command updateOrderCommand;
        public const string UpdateOrderCommandPropertyName = "UpdateOrderCommand";
        public Command UpdateOrderCommand
        {
            get
            {
                return updateOrderCommand ?? (updateOrderCommand = new Command(
                 async (o) => { await ExecuteUpdateOrderCommand(o); }));
            }
        }
        /// <summary>
        /// Validates the form, then saves the current line as a draft order, adds it to the cart or
        /// updates it there, and clears the form.
        /// </summary>
        protected async Task ExecuteUpdateOrderCommand(object o)
        {
            await Task.Delay(10);

            //VALIDATE INPUTS
            bool valid = true;
            // Every failed check adds its own message, separated by CRLF; for example, no product
            // and quantity 0 give two lines in one alert.
            StringBuilder validationMessage = new StringBuilder();
            if (SelectedCompanion == null)
            {
                valid = false;
                if (validationMessage.Length > 0)
                {
                    validationMessage.Append("\r\n");
                }
                validationMessage.Append("Select a Companion!");
            }
            if (SelectedProduct == null)
            {
                valid = false;
                if (validationMessage.Length > 0)
                {
                    validationMessage.Append("\r\n");
                }
                validationMessage.Append("Select a Product!");
            }
            // Zero or negative quantity is rejected; Free may be 0.
            if (Quantity <= 0)
            {
                valid = false;
                if (validationMessage.Length > 0)
                {
                    validationMessage.Append("\r\n");
                }
                validationMessage.Append("Quantity Required!");
            }
            // Only the sum of paid and free units must be whole. For example, 2.5 plus 0.5 passes,
            // while 2.5 plus 0 fails.
            if ((Quantity + Free) != Math.Round(Quantity + Free, 0))
            {
                valid = false;
                if (validationMessage.Length > 0)
                {
                    validationMessage.Append("\r\n");
                }
                validationMessage.Append("Quantity can't be in decimal!");
            }

            if (!valid)
            {
                Device.BeginInvokeOnMainThread(async () =>
                    await page.DisplayAlert("Validation Result", validationMessage.ToString(), "Ok")
                );
                return;
            }

            // Supplier and buyer follow the same retailer rule as the draft query in the companion
            // setter, so drafts saved here are found again when the companion is selected.
            var supplierCode = SelectedCompanion.UserId;
            var supplier = SelectedCompanion.Name;
            if (!CRMApp.User.UserKind.Equals("Retailer", System.StringComparison.OrdinalIgnoreCase))
            {
                supplierCode = CRMApp.User.Workspace;
                supplier = CRMApp.User.Name;
            }

            var buyerCode = CRMApp.User.Workspace;
            var buyer = CRMApp.User.Name;
            if (!CRMApp.User.UserKind.Equals("Retailer", System.StringComparison.OrdinalIgnoreCase))
            {
                buyerCode = SelectedCompanion.Code;
                buyer = SelectedCompanion.Name;
            }

            Device.BeginInvokeOnMainThread(async () =>
            {
                // A new line is created unless an existing cart line is being edited.
                var item = new OrderItem();
                if (SelectedOrderItem != null)
                {
                    // An edited line is found in OrderItems by equality, then by Id when it has
                    // one; as a last resort the selected item itself is updated.
                    item = OrderItems.Where(x => x.Equals(SelectedOrderItem)).FirstOrDefault();
                    if (item == null)
                    {
                        if (SelectedOrderItem.Id != 0)
                        {
                            item = OrderItems.Where(x => x.Id == SelectedOrderItem.Id).FirstOrDefault();
                        }
                    }
                    if (item == null)
                    {
                        item = SelectedOrderItem;
                    }
                }

                // Every save restamps the date, parties and product details and marks the line as
                // an unsynced draft.
                item.OrderDate = DateTime.Today;
                item.SupplierId = supplierCode;
                item.Supplier = supplier;
                item.BuyerId = buyerCode;
                item.Buyer = buyer;
                item.ProductCode = SelectedProduct.ProductCode;
                item.ProductName = SelectedProduct.ProductName;
                item.ProductPack = SelectedProduct.ProductPack;
                // Existing images are kept when the product has none.
                if (SelectedProduct.ImageUrls != null)
                {
                    item.ImageUrls = SelectedProduct.ImageUrls;
                }
                item.Quantity = Quantity;
                item.FreeQuantity = Free;
                item.SchemePercentage = Scheme;
                item.PTR = SelectedProduct.PTR;
                item.MRP = SelectedProduct.MRP;
                item.CreatedOn = DateTime.Now;
                item.IsDraft = true;
                item.Sync = false;
                // A fresh UniqueId and CreatedOn are assigned on every save, including edits.
                item.UniqueId = Guid.NewGuid();
                item.Remarks = Remarks;

                //Save Data
                var order = item.ToOrderEntity();

                //Save Order
                await CRMApp.db.Orders.AddAsync(order);
                // The item takes the Id the entity holds after AddAsync, so a later delete can
                // remove the stored row.
                item.Id = order.Id;

                // New lines are appended. An edited line already in the cart is refreshed with a
                // clone so the list redraws it.
                if (SelectedOrderItem == null || !OrderItems.Contains(item))
                {
                    OrderItems.Add(item);
                }
                else
                {
                    OrderItems.Refresh(item, item.Clone());
                }

                // The cart total is recomputed on read, so its change is raised after the cart is
                // modified.
                OnPropertyChanged(nameof(TotalOrder));

                //Clear ITEM
                SelectedProduct = null;
                // The form is cleared after saving. Quantity 0 also resets ProductAmount, since
                // SelectedProduct is already null.
                Quantity = 0;
                Free = 0;
                Remarks = string.Empty;
                Scheme = 0;

                // A saved line means the cart has content, so Preview must be available.
                if (!page.ToolbarItems.Contains(page.Preview))
                {
                    page.ToolbarItems.Add(page.Preview);
                }

                // Saving returns the active tab to its product list so the next product can be
                // picked.
                if (page.CurrentPage is CatalogCompanies)
                {
                    CompanyProductVisible = true;
                }
                if (page.CurrentPage is CatalogCategories)
                {
                    CategoryProductVisible = true;
                }
            });
        }

        Command deleteOrderItemCommand;
        public const string DeleteOrderItemCommandPropertyName = "DeleteOrderItemCommand";
        public Command DeleteOrderItemCommand
        {
            get
            {
                return deleteOrderItemCommand ?? (deleteOrderItemCommand = new Command(
                 async (o) => { await ExecuteDeleteOrderItemCommand(o); }));
            }
        }
        /// <summary>
        /// Deletes a cart line: it is removed from the cart and, when it has a stored Id, from the
        /// database.
        /// </summary>
        protected async Task ExecuteDeleteOrderItemCommand(object o)
        {
            await Task.Delay(10);

            if (o is OrderItem)
            {
                var barcodeProduct = o as OrderItem;
                if (OrderItems.Contains(barcodeProduct))
                {
                    OrderItems.Remove(barcodeProduct);
                }
                // An Id of 0 means the line was never saved, so there is no row to delete.
                if (barcodeProduct.Id != 0)
                {
                    await CRMApp.db.Orders.RemoveAsync(barcodeProduct.Id.GetValueOrDefault());
                }
            }

            // The total is refreshed whether or not anything was removed.
            OnPropertyChanged(nameof(TotalOrder));
            Device.BeginInvokeOnMainThread(() =>
            {
                // Preview is shown while the cart has items and removed once it is empty.
                if (OrderItems.Count > 0 && !page.ToolbarItems.Contains(page.Preview))
                {
                    page.ToolbarItems.Add(page.Preview);
                }
                else if (OrderItems.Count == 0 && page.ToolbarItems.Contains(page.Preview))
                {
                    page.ToolbarItems.Remove(page.Preview);
                }
            });
        }

        Command unfocusedCommand;
        public const string UnfocusedCommandPropertyName = "UnfocusedCommand";
        public Command UnfocusedCommand
        {
            get
            {
                return unfocusedCommand ?? (unfocusedCommand = new Command(
                 async (o) => { await ExecuteUnfocusedCommand(o); }));
            }
        }
        /// <summary>
        /// When the quantity field loses focus, the product's scheme text is applied; it has the
        /// form "paid+free", for example "10+1". The typed quantity is split into Quantity and
        /// Free.
        /// </summary>
        protected async Task ExecuteUnfocusedCommand(object o)
        {
            await Task.Delay(10);

            var action = o as string;
            if (action == null)
            {
                return;
            }

            // The scheme applies only to the Quantity field, with a positive quantity, a selected
            // product and a non-empty scheme.
            if (action.Equals("Quantity", System.StringComparison.OrdinalIgnoreCase) && Quantity > 0 && SelectedProduct != null && !string.IsNullOrEmpty(SelectedProduct.ApplicableScheme))
            {
                if (!EnableSchemeEdit)
                {
                    Free = 0;
                }

                // recQty starts as the typed quantity and becomes the paid part; free collects the
                // free part.
                double recQty = Quantity;
                double free = 0;

                var schemes = SelectedProduct.ApplicableScheme.Split('+');
                // A scheme without '+' or with unreadable numbers leaves recQty unchanged and free
                // 0, so Free ends up 0.
                if (schemes.Length > 1)
                {
                    if (double.TryParse(schemes[0], out double scheme0) && double.TryParse(schemes[1], out double scheme1))
                    {
                        // Case 1: the quantity is a whole multiple of the paid part, and free
                        // units are added on top. With "10+1" and 20 typed, the result is Quantity
                        // 20, Free 2.
                        if ((recQty / scheme0) == Math.Floor(recQty / scheme0))
                        {
                            free = (recQty / scheme0) * scheme1;
                        }
                        else if ((recQty / (scheme0 + scheme1)) == Math.Floor(recQty / (scheme0 + scheme1)))
                        {
                            // Case 2: the typed number already includes the free units. With
                            // "10+1" and 22 typed, 22/11 is 2, so the result is Quantity 20, Free
                            // 2.
                            recQty = scheme0 * Math.Floor(recQty / (scheme0 + scheme1));
                            free = Quantity - recQty;
                        }
                        else if ((recQty / (scheme0 + scheme1)) >= 1)
                        {
                            // Case 3: at least one full paid-plus-free block. With "10+1" and 25
                            // typed, free is floor(25/11) times 1, which is 2; the leftover makes
                            // paid 23. The result is Quantity 23, Free 2.
                            free = Math.Floor(recQty / (scheme0 + scheme1)) * scheme1;
                            if ((recQty / (scheme0 + scheme1)) > Math.Floor(recQty / (scheme0 + scheme1)))
                            {
                                recQty -= free;
                            }
                        }
                        else if ((recQty / scheme0) >= 1)
                        {
                            // Case 4: at least one paid block but no full block. With "10+2" and
                            // 11 typed, free is 2 and paid becomes 9. Below one paid block (5
                            // typed with "10+1"), nothing is free.
                            free = Math.Floor(recQty / scheme0) * scheme1;
                            if ((recQty / scheme0) > Math.Floor(recQty / scheme0))
                            {
                                recQty -= free;
                            }
                        }
                    }
                }

                // Quantity is written first so ProductAmount is recomputed from the paid part
                // before Free takes the free units.
                Quantity = recQty;
                Free = free;
            }
        }
        #endregion
    }
}
