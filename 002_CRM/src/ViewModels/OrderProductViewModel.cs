/*
 * Backs a popup where the user picks a product, enters a quantity and saves it as a draft order
 * row in the local Orders table. Setting Quantity applies the product's "buy+free" scheme, which
 * fills Free and may shrink the stored paid quantity, and then recomputes ProductAmount from PTR.
 * Three visibility flags for the company list, product list and order details are kept mutually
 * exclusive by their setters. The optional TaskCompletionSource passed in is completed with true
 * after a successful draft save and with false when the popup is closed or back is pressed. The
 * "draft" action runs validation, computes the next Ref from the table and inserts the order
 * before the popup is popped.
 */
using CRM.CrossDevice;
using CRM.Extensions;
using CRM.Helpers;
using CRM.Helpers.Models;
using CRM.Pages;
using CRM.Repositories;
using CRM.Services.Database;
using Newtonsoft.Json;
using Plugin.CurrentActivity;
using Rg.Plugins.Popup.Extensions;
using SignaturePad.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Companion = CRM.Helpers.Models.Companion;
using Product = CRM.Helpers.Models.Product;

namespace CRM.ViewModels
{
    public class OrderProductViewModel : BindableObject, IBackButtonSense
    {
        private readonly DatabaseContext db;
        private Page page;
        /// <summary>
        /// Completed with true only after a draft is saved, and with false on close or back;
        /// TrySetResult means whichever comes first wins and later calls are ignored.
        /// </summary>
        TaskCompletionSource<bool> tcs;
        private bool supressEvent;
        Helpers.Timer loadCompaniesTimer, loadProductsTimer, loadCompanionsTimer;
        double quantity, free;
        string remarks, orderRemarks;
        bool enableSchemeEdit;
        double scheme;
        bool enableSchemePEdit;
        double productAmount;
        object lockCompanion = new object();
        object lockProduct = new object();
        object lockStock = new object();
        bool cleanSearch = true;
        bool companionsVisible, productsVisible;
        bool companyListVisible, productListVisible, orderDetailsVisible, companionDetailVisible;

        public OrderProductViewModel(Page page, Product product = null, TaskCompletionSource<bool> tcs = null)
        {
            // The page is used for alerts, dialing and popping the popup, so it must be non-null
            // before any command runs.
            this.page = page;
            this.tcs = tcs;

            // Assigned before the visibility flags so SearchProduct already shows the product name
            // when the popup opens.
            SelectedProduct = product;
            // Setting order details visible also hides the company and product lists through the
            // linked setter.
            OrderDetailsVisible = true;
            // These are app-wide static flags, so they stay in effect for other screens after this
            // view model is built; ShowPrices in particular gates the amount calculation in
            // Quantity.
            CRMApp.ShowClosing = false;
            CRMApp.ShowPrices = true;
            CRMApp.ShowScheme = true;
            CRMApp.EnableSchemeEdit = false;
            CRMApp.EnableSchemePEdit = false;
            CRMApp.EnableHalfScheme = false;
            EnableSchemeEdit = false;
            EnableSchemePEdit = false;
            CompanionsVisible = true;
            ProductsVisible = false;
            CompanionDetailVisible = false;
        }

        #region Properties:

        public double Quantity
        {
            get { return quantity; }
            set
            {
                if (value != quantity)
                {
                    // With scheme editing off, any free quantity from an earlier entry is cleared
                    // before the scheme is applied again.
                    if (!EnableSchemeEdit)
                    {
                        Free = 0;
                    }
                    // paidQuantity starts as the entered value and may be reduced by the scheme, so
                    // the stored quantity can differ from what the user typed.
                    var paidQuantity = value;
                    if (SelectedProduct != null
                        && !String.IsNullOrEmpty(SelectedProduct.ApplicableScheme))
                    {
                        // ApplicableScheme is read as "buy+free", for example "10+2"; if there is
                        // no '+' or either side fails to parse, no free quantity is applied and
                        // the entered value is kept as the paid quantity.
                        var scheme = SelectedProduct.ApplicableScheme.Split('+');
                        double buyQty, freeQty;
                        if (scheme.Length > 1 && double.TryParse(scheme[0], out buyQty) && double.TryParse(scheme[1], out freeQty))
                        {
                            // Exact multiple of a full pack (buy+free): with "10+2", entering 12
                            // gives 12/12 = 1, so the paid quantity becomes 10 and Free becomes 2;
                            // the stored Quantity is then 10, not the 12 typed.
                            if ((paidQuantity / (buyQty + freeQty)) == Math.Floor(paidQuantity / (buyQty + freeQty)))
                            {
                                paidQuantity = buyQty * Math.Floor(paidQuantity / (buyQty + freeQty));
                                Free = value - paidQuantity;
                            }
                            else if ((paidQuantity / buyQty) == Math.Floor(paidQuantity / buyQty))
                            {
                                Free = (paidQuantity / buyQty) * freeQty;
                            }
                            else if ((paidQuantity / (buyQty + freeQty)) >= 1)
                            {
                                Free = Math.Floor(paidQuantity / (buyQty + freeQty)) * freeQty;
                                if ((paidQuantity / (buyQty + freeQty)) > Math.Floor(paidQuantity / (buyQty + freeQty)))
                                {
                                    paidQuantity -= Free;
                                }
                            }
                            else if ((paidQuantity / (buyQty)) >= 1)
                            {
                                Free = Math.Floor(paidQuantity / (buyQty)) * freeQty;
                                if ((paidQuantity / (buyQty)) > Math.Floor(paidQuantity / (buyQty)))
                                {
                                    paidQuantity -= Free;
                                }
                            }
                        }
                    }
                    // The adjusted value is written straight to the field, so the setter does not
                    // run again on it.
                    quantity = paidQuantity;
                    OnPropertyChanged("Quantity");
                    // The amount is paid quantity times PTR, treating a missing PTR as 0, and
                    // stays 0 when prices are hidden or no product is selected. For example, 10
                    // paid at PTR 5.5 gives 55.
                    productAmount = 0;
                    if (SelectedProduct != null && CRMApp.ShowPrices)
                        productAmount = paidQuantity * (SelectedProduct.PTR ?? 0);
                    OnPropertyChanged("ProductAmount");
                }
            }
        }
        public double Free
        {
            get { return free; }
            set
            {
                if (value != free)
                {
                    free = value;
                    OnPropertyChanged("Free");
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
                    OnPropertyChanged("Remarks");
                }
            }
        }
        public string OrderRemarks
        {
            get { return orderRemarks; }
            set
            {
                if (value != orderRemarks)
                {
                    orderRemarks = value;
                    OnPropertyChanged("OrderRemarks");
                }
            }
        }
        public bool EnableSchemeEdit
        {
            get { return enableSchemeEdit; }
            set
            {
                if (value != enableSchemeEdit)
                {
                    enableSchemeEdit = value;
                    OnPropertyChanged("EnableSchemeEdit");
                }
            }
        }
        public double Scheme
        {
            get { return scheme; }
            set
            {
                if (value != scheme)
                {
                    scheme = value;
                    OnPropertyChanged("Scheme");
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
                    OnPropertyChanged("EnableSchemePEdit");
                }
            }
        }
        public bool SchemeVisible
        {
            // True only for the Salesman or Distributor user kinds, compared without regard to
            // case; CRMApp.User must be set before the binding reads this.
            get
            {
                return CRMApp.User.UserKind.Equals("Salesman", StringComparison.OrdinalIgnoreCase)
                    || CRMApp.User.UserKind.Equals("Distributor", StringComparison.OrdinalIgnoreCase)
                    ? true : false;
            }
        }
        public double ProductAmount
        {
            get { return productAmount; }
            set
            {
                if (value != productAmount)
                {
                    productAmount = value;
                    OnPropertyChanged("ProductAmount");
                }
            }
        }
        /// <summary>
        /// The first entry matches the default DeliveryOption below.
        /// </summary>
        private List<string> deliveryOptions = new List<string> { "Delivery to Store", "Pickup from Counter" };
        public List<string> DeliveryOptions
        {
            get
            {
                return deliveryOptions;
            }
            set
            {
                if (value != deliveryOptions)
                {
                    deliveryOptions = value;
                    OnPropertyChanged("DeliveryOptions");
                }
            }
        }
        string deliveryOption = "Delivery to Store";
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
                    OnPropertyChanged("DeliveryOption");
                }
            }
        }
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
        public bool ProductsVisible
        {
            get { return productsVisible; }
            set
            {
                if (value != productsVisible)
                {
                    productsVisible = value;
                    OnPropertyChanged("ProductsVisible");
                }
            }
        }
        /// <summary>
        /// The three list/details flags work as one switch. Setting any one of them writes the
        /// opposite value straight to the other two fields and raises change events for all three.
        /// Setting one to false therefore turns both others on.
        /// </summary>
        public bool CompanyListVisible
        {
            get { return companyListVisible; }
            set
            {
                if (value != companyListVisible)
                {
                    companyListVisible = value;
                    productListVisible = !value;
                    orderDetailsVisible = !value;
                    OnPropertyChanged("OrderDetailsVisible");
                    OnPropertyChanged("ProductListVisible");
                    OnPropertyChanged("CompanyListVisible");
                }
            }
        }
        public bool ProductListVisible
        {
            get { return productListVisible; }
            set
            {
                if (value != productListVisible)
                {
                    productListVisible = value;
                    companyListVisible = !value;
                    orderDetailsVisible = !value;
                    OnPropertyChanged("OrderDetailsVisible");
                    OnPropertyChanged("CompanyListVisible");
                    OnPropertyChanged("ProductListVisible");
                }
            }
        }
        public bool OrderDetailsVisible
        {
            get { return orderDetailsVisible; }
            set
            {
                if (value != orderDetailsVisible)
                {
                    orderDetailsVisible = value;
                    companyListVisible = !value;
                    productListVisible = !value;
                    OnPropertyChanged("CompanyListVisible");
                    OnPropertyChanged("ProductListVisible");
                    OnPropertyChanged("OrderDetailsVisible");
                }
            }
        }
        public bool CompanionDetailVisible
        {
            get { return companionDetailVisible; }
            set
            {
                if (value != companionDetailVisible)
                {
                    // CompanionDetailImage is derived from this flag, so its change is raised here
                    // as well to refresh the arrow icon.
                    companionDetailVisible = value;
                    OnPropertyChanged("CompanionDetailVisible");
                    OnPropertyChanged("CompanionDetailImage");
                }
            }
        }
        public string CompanionDetailImage
        {
            get
            {
                // Shows "Up.png" while the companion detail is expanded and "Down.png" while it is
                // collapsed.
                if (CompanionDetailVisible)
                    return "Up.png";
                return "Down.png";
            }
        }

        Command toggleDetailCommand;
        public const string ToggleDetailCommandPropertyName = "ToggleDetailCommand";
        public Command ToggleDetailCommand
        {
            get
            {
                // Commands are created lazily on first read and then cached, so bindings always
                // get the same instance.
                return toggleDetailCommand ?? (toggleDetailCommand = new Command(async (o) =>
                {
                    await ExecuteToggleDetailCommand(o);
                }));
            }
        }
        protected async Task ExecuteToggleDetailCommand(object o)
        {
            // After a 10 ms delay the companion detail section is flipped between expanded and
            // collapsed.
            await Task.Delay(10);
            CompanionDetailVisible = !CompanionDetailVisible;
        }

        string searchCompanion;
        public string SearchCompanion
        {
            get { return searchCompanion; }
            set
            {
                if (value != searchCompanion)
                {
                    // Each change stops and then starts the matching load timer, so the timer is
                    // restarted on every edit of the search text.
                    searchCompanion = value;
                    OnPropertyChanged("SearchCompanion");
                    loadCompanionsTimer.Stop();
                    loadCompanionsTimer.Start();
                }
            }
        }
        string searchCompany;
        public string SearchCompany
        {
            get { return searchCompany; }
            set
            {
                if (value != searchCompany)
                {
                    searchCompany = value;
                    OnPropertyChanged("SearchCompany");
                    loadCompaniesTimer.Stop();
                    loadCompaniesTimer.Start();
                }
            }
        }
        string searchProduct;
        public string SearchProduct
        {
            get { return searchProduct; }
            set
            {
                if (value != searchProduct)
                {
                    searchProduct = value;
                    OnPropertyChanged("SearchProduct");
                    loadProductsTimer.Stop();
                    loadProductsTimer.Start();
                }
            }
        }
        Product selectedProduct;
        public Product SelectedProduct
        {
            get { return selectedProduct; }
            set
            {
                // The change event fires only for a different product, but the search text below
                // is refreshed on every assignment.
                if (value != selectedProduct)
                {
                    selectedProduct = value;
                    OnPropertyChanged("SelectedProduct");
                }
                if (selectedProduct != null)
                {
                    // Writing the backing field instead of the SearchProduct property avoids
                    // restarting the product load timer when a product is picked.
                    searchProduct = selectedProduct.ProductName;
                }
                else
                {
                    searchProduct = string.Empty;
                }
                OnPropertyChanged("SearchProduct");
            }
        }

        Command dialCommand;
        public const string DialCommandPropertyName = "DialCommand";
        public Command DialCommand
        {
            get
            {
                return dialCommand ?? (dialCommand = new Command(async (o) =>
                {
                    await ExecuteDialCommand(o);
                }));
            }
        }
        protected async Task ExecuteDialCommand(object o)
        {
            // Only Companion parameters are dialed, passing the name and both cell and phone
            // numbers; any other parameter type is ignored.
            if (o is Companion number)
            {
                await Utils.DialCall(page, number.Name, number.Cell, number.Phone);
            }
        }

        Command actionCommand;
        public const string ActionCommandPropertyName = "ActionCommand";
        public Command ActionCommand
        {
            get
            {
                return actionCommand ?? (actionCommand = new Command(async (action) =>
                {
                    await ExecuteActionCommand(action);
                }));
            }
        }

        protected async Task ExecuteActionCommand(object o)
        {
            // Waits 100 ms, then ignores any parameter that is not a string; actions are matched
            // without regard to case, and unknown action names do nothing.
            await Task.Delay(100);
            if (!(o is string action))
                return;
            if (action.Equals("close", StringComparison.OrdinalIgnoreCase))
            {
                if (tcs != null)
                {
                    // The awaiting caller gets false before the popup is popped.
                    tcs.TrySetResult(false);
                }
                await page.Navigation.PopPopupAsync();
            }
            else if (action.Equals("draft", StringComparison.OrdinalIgnoreCase))
            {
                // The save runs inside a main-thread callback, so ExecuteActionCommand returns
                // before the save finishes; the HUD stays up until SaveNSync completes.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    CrossHUD.Current.Show("Saving as Draft...");
                    var retVal = await SaveNSync(true);
                    CrossHUD.Current.Dismiss();
                    // On a failed save the popup stays open, and SaveNSync has already shown why.
                    if (retVal)
                    {
                        if (tcs != null)
                        {
                            tcs.TrySetResult(true);
                        }
                        await page.Navigation.PopPopupAsync();
                    }
                });
            }
        }

        #endregion

        /// <summary>
        /// Validates the selection, computes the next Ref and inserts one order row, returning true
        /// only when the row was added. Validation problems are collected into one
        /// newline-separated message and shown together in one alert. Any exception during the
        /// query or insert is shown in an alert and yields false.
        /// </summary>
        async Task<bool> SaveNSync(bool isDraft)
        {
            bool retVal = true;
            StringBuilder validationMessage = new StringBuilder();
            // Stays 1 when the Orders table is empty, because MAX(Ref) then returns NULL.
            long Ref = 1;
            try
            {
                if (SelectedProduct == null)
                {
                    retVal = false;
                    if (validationMessage.Length > 0)
                    {
                        validationMessage.Append("\r\n");
                    }
                    validationMessage.Append("Select a Product!");
                }
                if (Quantity <= 0)
                {
                    retVal = false;
                    if (validationMessage.Length > 0)
                    {
                        validationMessage.Append("\r\n");
                    }
                    validationMessage.Append("Quantity Required!");
                }
                // Paid plus free must be a whole number: 9.5 + 2 = 11.5 fails, while 9.5 + 2.5 =
                // 12 passes.
                if ((Quantity + Free) != Math.Round((Quantity + Free), 0))
                {
                    retVal = false;
                    if (validationMessage.Length > 0)
                    {
                        validationMessage.Append("\r\n");
                    }
                    validationMessage.Append("Quantity can't be in decimal!");
                }
                // Validation stops here so nothing is written to the database for invalid input.
                if (!retVal)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        page.DisplayAlert("Validation Result", validationMessage.ToString(), "Ok");
                    });
                    return false;
                }
                // Ref is the current largest Ref plus one, so stored Refs 1 to 7 give 8 for the
                // new row.
                var maxRef = await CRMApp.db.Orders.ExecuteScalarAsync<long?>("SELECT MAX(Ref) FROM Orders");
                if (maxRef != null && maxRef.HasValue)
                {
                    Ref = maxRef.Value + 1;
                }

                var supplierId = SelectedProduct.SupplierId;
                var supplier = SelectedProduct.Supplier;
                // The row is stored with Sync false and a fresh UniqueId; buyer fields come from
                // the signed-in user, while product, price and pack fields come from the selected
                // product. Quantity is the scheme-adjusted paid quantity and FreeQuantity is Free.
                var order = new OrderItem
                {
                    OrderDate = DateTime.Today,
                    SupplierId = supplierId,
                    Supplier = supplier,
                    BuyerId = CRMApp.User.Workspace,
                    Buyer = CRMApp.User.Name,
                    ProductCode = SelectedProduct.ProductCode,
                    ProductName = SelectedProduct.ProductName,
                    ProductPack = SelectedProduct.ProductPack,
                    ImageUrls = SelectedProduct.ImageUrls,
                    Quantity = Quantity,
                    FreeQuantity = Free,
                    SchemePercentage = Scheme,
                    PTR = SelectedProduct.PTR,
                    MRP = SelectedProduct.MRP,
                    CreatedOn = DateTime.Now,
                    IsDraft = isDraft,
                    Sync = false,
                    UniqueId = Guid.NewGuid(),
                    Remarks = Remarks,
                    Ref = Ref
                };
                await CRMApp.db.Orders.AddAsync(order.ToOrderEntity());
            }
            catch (Exception ex)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // The same alert title is used whether this call was a draft save or not.
                    page.DisplayAlert("Unable to Save Draft!", ex.Message, "Ok");
                });
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the root page's detail navigation to the dashboard and always returns true.
        /// </summary>
        async Task<bool> MoveBack()
        {
            var rootPage = Application.Current.MainPage as RootPage;
            if (rootPage != null && rootPage.Detail.Navigation.NavigationStack.Count > 1)
            {
                // Pages are popped one at a time until only the root of the detail stack remains;
                // if that root is not the Dashboard, the dashboard option is opened instead.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // detail is NavigationPage
                    while (rootPage.Detail.Navigation.NavigationStack.Count > 1)
                    {
                        await rootPage.Detail.Navigation.PopAsync();
                    }
                    if (rootPage.Detail is NavigationPage navigationPage && !(navigationPage.CurrentPage is Dashboard))
                    {
                        rootPage.NavigateTo(new DashboardOptionItem());
                    }
                });
            }
            else
            {
                // When the detail stack already holds a single page, the dashboard is opened
                // directly.
                rootPage.NavigateTo(new DashboardOptionItem());
            }
            return await Task.FromResult(true);
        }

        /// <summary>
        /// Pressing back resolves any awaiting caller with false, as closing does, and returns
        /// false to the caller of this method.
        /// </summary>
        public bool OnBackButtonPressed()
        {
            if (tcs != null)
            {
                tcs.TrySetResult(false);
            }
            return false;
        }
    }
}
