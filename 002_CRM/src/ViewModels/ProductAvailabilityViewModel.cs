/*
 * Backs a product availability screen: a paged, searchable Products list from
 * ProductApi.ProductAvability, with commands to order a product, dial its supplier and open its
 * images. Typing into ProductText restarts a one-second timer whose callback marks the next load
 * as a fresh search and calls Products.ReplaceAsync; scrolling reaches the same OnLoadMore, which
 * then continues from the current count. The cleanSearch flag, written under lockObj, tells the
 * loader which of the two it is serving. At construction an order statistics check runs in the
 * background and can switch IsActiveOrderer off, after which loads return a single placeholder
 * product.
 */
using CRM.Helpers;
using CRM.Helpers.Models;
using CRM.Models;
using CRM.Pages;
using CRM.Services.Api;
using CRM.Shared.InfiniteScrolling;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Timer = CRM.Helpers.Timer;

namespace CRM.ViewModels
{
    public class ProductAvailabilityViewModel : BindableObject
    {
        private Page page;
        public InfiniteScrollCollection<Product> Products { get; private set; }

        public static readonly BindableProperty IsBusyProperty =
        BindableProperty.Create(nameof(IsBusy), typeof(bool), typeof(ProductAvailabilityViewModel), false);

        /// <summary>
        /// One-second search timer started by ProductText; its callback stops it before reloading.
        /// </summary>
        readonly Timer loadProductsTimer;
        /// <summary>
        /// True makes the next load start at offset 0; the loader sets it false after each load
        /// that does not throw, so loads reached by scrolling continue from Products.Count.
        /// </summary>
        bool cleanSearch = true;
        bool isImageVisible;
        public bool IsImageVisible {
            get => isImageVisible;
            set {
                if (value != isImageVisible) {
                    isImageVisible = value;
                    OnPropertyChanged("IsImageVisible");
                }
            }
        }

        /// <summary>
        /// Starts true; the statistics check in the constructor may set it false, and this class
        /// never sets it back to true.
        /// </summary>
        bool isActiveOrderer = true;
        public bool IsActiveOrderer {
            get => isActiveOrderer;
            set {
                if(value != isActiveOrderer)
                {
                    isActiveOrderer = value;
                    OnPropertyChanged("IsActiveOrderer");
                }
            }
        }
        string productText;
        public string ProductText {
            get => productText;
            set {
                if (value != productText) {
                    productText = value;
                    OnPropertyChanged("ProductText");
                    // The timer is stopped on every change and restarted only for non-empty text,
                    // so clearing the box cancels a pending search without reloading.
                    loadProductsTimer.Stop();
                    if (!string.IsNullOrEmpty(value)) {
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

        Command itemTapCommand;
        public const string ItemTapCommandPropertyName = "ItemTapCommand";

        public Command ItemTapCommand {
            get {
                return itemTapCommand ?? (itemTapCommand = new Command(async (o) => await ExecuteItemTapCommand(o)));
            }
        }
        /// <summary>
        /// Only a Product tapped by a signed-in user whose UserKind is Retailer, compared ignoring
        /// case, opens the OrderProduct popup; any other tap does nothing.
        /// </summary>
        protected async Task ExecuteItemTapCommand(object o) {
            var p = (o as Product);
            if (p == null) {
                return;
            }
            if (CRMApp.User == null) {
                return;
            }
            if (CRMApp.User != null && CRMApp.User.UserKind != null && CRMApp.User.UserKind.Equals("Retailer", StringComparison.OrdinalIgnoreCase)) {
                await page.Navigation.PushPopupAsync(new OrderProduct(p));
            }
        }

        Command refreshCommand;
        public const string RefreshCommandPropertyName = "RefreshCommand";
        public Command RefreshCommand {
            get {
                return refreshCommand ?? (refreshCommand = new Command(async () => await ExecuteRefreshCommand()));
            }
        }
        protected async Task ExecuteRefreshCommand() {

            await Task.Delay(10);
            Device.BeginInvokeOnMainThread(async () => {
                // Paging is turned back on and the list emptied, so the load that follows computes
                // offset 0 whether or not cleanSearch is set.
                Products.ShouldLoadMore = true;
                lock (lockObj) {
                    Products.Clear();
                }
                await Products.LoadMoreAsync();
            });
        }

        Command actionCommand;
        public const string ActionCommandPropertyName = "ActionCommand";
        public Command ActionCommand {
            get {
                return actionCommand ?? (actionCommand = new Command<object>(async (action) => await ExecuteActionCommand(action)));
            }
        }
        protected async Task ExecuteActionCommand(object o) {
            await Task.Delay(100);
        }

        Command dialCommand;
        public const string DialCommandPropertyName = "DialCommand";
        public Command DialCommand {
            get {
                return dialCommand ?? (dialCommand = new Command<object>(async (o) => await ExecuteDialCommand(o)));
            }
        }
        /// <summary>
        /// Dials the product's cell phone number, passing its supplier; taps on anything other than
        /// a Product are ignored.
        /// </summary>
        protected async Task ExecuteDialCommand(object o) {
            var p = (o as Product);
            if (p != null) {
                await Utils.DialCall(page, p.Supplier, p.CellPhone, null);
            }
        }

        public const string ShowImagesPropertyName = "ShowImages";
        Command showImages;
        public Command ShowImages {
            get {
                return showImages ?? (showImages = new Command<object>(async (action) => await ExecuteshowImages(action)));
            }
        }
        protected async Task ExecuteshowImages(object o) {
            await Task.Delay(10);
            List<String> urlList = null;
            // Both Product and OrderItem carry ImageUrls; for any other object the list stays null
            // and no gallery opens.
            if (o is Product) {
                var p = (o as Product);
                if(p != null) {
                    urlList = p.ImageUrls;
                }
            }
            if (o is OrderItem) {
                var p = (o as OrderItem);
                if (p != null) {
                    urlList = p.ImageUrls;
                }
            }
            // An empty or missing URL list opens nothing.
            if (urlList == null || urlList.Count == 0) {
                return;
            }
            List<ImageViewModel> images = new List<ImageViewModel>();
            foreach(var url in urlList) {
                // Each URL serves both as the image name and as its address.
                images.Add(new ImageViewModel() { ImageName = url, ImageUrl = url });
            }

            Device.BeginInvokeOnMainThread(() => {
                // The image list goes to the gallery page as the single element of Params.
                Page p = RootPage.PageForOption(new GalleryViewOptionItem() { Params = new object[] { images } });
                p.Padding = new Thickness(0);
                if (p != null) {
                    page.Navigation.PushAsync(p);
                }
            });
        }

        /// <summary>
        /// Guards writes to cleanSearch and the clearing of Products on refresh.
        /// </summary>
        object lockObj = new object();

        public ProductAvailabilityViewModel(Page page)
        {
            CRMApp.ShowClosing = false;
            this.page = page;
            
            // The callback stops the timer, so it does not fire again until ProductText starts it,
            // and sets cleanSearch before ReplaceAsync, so the load it triggers starts at offset
            // 0.
            loadProductsTimer = new Timer(TimeSpan.FromMilliseconds(1000), async () => {
                loadProductsTimer.Stop();
                lock (lockObj) {
                    cleanSearch = true;
                }
                await Products.ReplaceAsync();
            });
            Products = new InfiniteScrollCollection<Product>
            {
                PageSize = 50,
                OnLoadMore = async () =>
                {
                    await Task.Delay(10);
                    try
                    {
                        int offset = 0;
                        // A fresh search starts at 0; otherwise the offset is the number of
                        // products already shown, for example 50 after one full page.
                        if (!cleanSearch) {
                            offset = Products.Count;
                        }
                        List<Product> productsList = null;
                        var keywords = "".Split(new char[] { ';', ',', '|' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).ToList();
                        // Products are requested only while IsActiveOrderer is true, filtered by
                        // ProductText and paged by offset and PageSize.
                        if (IsActiveOrderer) {
                            if (keywords.Count == 0) {
                                productsList = await ProductApi.ProductAvability(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, "", "", ProductText, offset, Products.PageSize);
                            }
                            else {
                                productsList = await ProductApi.ProductAvability(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, "", "", ProductText, offset, Products.PageSize);
                            }
                        }
                        
                        // A null reply, or one shorter than the 50-item page, stops further
                        // paging: 50 items keeps it on, 12 ends it. When IsActiveOrderer is false
                        // the list is still null here, so paging stops as well.
                        Products.ShouldLoadMore = true;
                        if (productsList == null || productsList.Count < Products.PageSize) {
                            Products.ShouldLoadMore = false;
                        }
                        // An inactive orderer gets a one-item list holding a placeholder product
                        // whose name asks them to order.
                        if (!IsActiveOrderer) {
                            productsList = new List<Product>();
                            productsList.Add(new Product() { ProductName="You need to Order!"});
                        }
                        // From here on, loads reached by scrolling append from the current count
                        // until the search timer sets the flag again.
                        lock (lockObj) {
                            cleanSearch = false;
                        }
                        return productsList;
                    }
                    catch (Exception)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                        });
                    }
                    // A load that throws returns null and leaves cleanSearch unchanged, so the
                    // next load uses the same offset rule.
                    return null;
                },
                OnCanLoadMore = () => {
                    return Products.ShouldLoadMore;
                }
            };
            // Runs about 100 ms after construction, apart from the constructor itself; any
            // exception is swallowed, leaving IsActiveOrderer true.
            Task.Delay(100).ContinueWith(async t => {
                try {
                    var stat = await OrderApi.OrderStats(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, "ProductAvability", "", 0, 5, "");
                    var d = stat?.LastReceivedOn;

                    // The orderer counts as lapsed when the last received date lies more than 60
                    // hours before now: three days ago passes the check, two days ago does not,
                    // and a missing stat or date changes nothing.
                    if (d != null && d < DateTime.Now.AddDays(-2).AddHours(-12)) {
                        Device.BeginInvokeOnMainThread(() => {
                            // The flag is set on the main thread, where its change notification
                            // reaches the bound view.
                            IsActiveOrderer = false;
                        });
                    }
                } catch(Exception) { }
            });
        }
    }
}
