/*
 * Drives an invoice list and the line items of one chosen invoice, each held in an
 * InfiniteScrollCollection whose load, can-load and after-load callbacks are set in the
 * constructor. The invoice list pages through InvoiceApi.Invoices using its current count as the
 * offset, while items are fetched in one call whenever SelectedInvoice changes. Tapping an invoice
 * sets the selection and pushes a detail page that receives this view model, so the list and
 * detail screens share one instance. A separate command collects image URLs from a product, order
 * item or invoice item and opens them in a gallery page.
 */
using CRM.Helpers.Models;
using CRM.Helpers;
using CRM.Models;
using CRM.Pages;
using CRM.Services.Api;
using CRM.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using CRM.Extensions;
using CRM.Shared.InfiniteScrolling;

namespace CRM.ViewModels
{
    public class InvoicesViewModel : BindableObject
    {
        Page page;

        /// <summary>
        /// Chains to the page constructor first, so both collections exist before the
        /// SelectedInvoice setter starts loading items for the given invoice.
        /// </summary>
        public InvoicesViewModel(Page page, Helpers.Models.Invoice invoice) : this(page)
        {
            SelectedInvoice = invoice;
        }

        /// <summary>
        /// Guards the clearing of InvoiceItems inside its load callback.
        /// </summary>
        private object lockObj = new object();
        /// <summary>
        /// Starts true so HasRecords reads true before the first page arrives.
        /// </summary>
        bool hasRecords = true;

        public InvoicesViewModel(Page page)
        {
            this.page = page;

            Invoices = new InfiniteScrollCollection<Helpers.Models.Invoice>
            {
                OnLoadMore = async () =>
                {
                    try
                    {
                        var workspace = "";
                        if (CRMApp.User.UserKind != null && CRMApp.User.UserKind.Equals("Retailer", StringComparison.OrdinalIgnoreCase))
                        {
                            workspace = "";
                        }

                        // The offset is the number of invoices already held and the count is the
                        // collection's page size: with a page size of 20 and 20 held, the next
                        // call asks for items 20 to 39.
                        var items = await InvoiceApi.Invoices(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, workspace, Invoices.Count, Invoices.PageSize);

                        // A short or null page means the server has no more, so further scrolling
                        // stops until a refresh turns loading back on.
                        if (items == null || items.Count < Invoices.PageSize)
                        {
                            Invoices.ShouldLoadMore = false;
                        }

                        return items;
                    }
                    catch (Exception ex)
                    {
                        // Errors are shown on the main thread, since this callback may not run
                        // there, and the load then yields null.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            page.DisplayAlert("Invoices", string.Format("{0}", ex.Message), "Ok");
                        });
                    }

                    return null;
                },
                OnCanLoadMore = () =>
                {
                    return Invoices.ShouldLoadMore;
                },
                OnAfterLoadMore = () =>
                {
                    // Runs after every load, so HasRecords follows the count whether the page
                    // added rows or not.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        HasRecords = Invoices.Count > 0;
                    });
                }
            };

            InvoiceItems = new InfiniteScrollCollection<InvoiceItem>
            {
                OnLoadMore = async () =>
                {
                    try
                    {
                        // Without a selected invoice there is nothing to fetch, which is the case
                        // when the view model was built with only a page.
                        if (SelectedInvoice == null)
                        {
                            return null;
                        }

                        // Old lines are dropped before the fetch so a newly selected invoice never
                        // shows the previous invoice's items.
                        lock (lockObj)
                        {
                            InvoiceItems.Clear();
                        }

                        var items = await InvoiceApi.InvoiceItems(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, SelectedInvoice.SupplierId, SelectedInvoice.BuyerId, SelectedInvoice.BillNumber);
                        // All of an invoice's items come in this one call, so reaching their end asks
                        // for no more; choosing another invoice loads its items all the same.
                        InvoiceItems.ShouldLoadMore = false;
                        // The picture column, whose tap opens the gallery, shows once a line has pictures.
                        IsImageVisible = items != null && items.Any(i => i.ImageUrls != null && i.ImageUrls.Count > 0);
                        return items;
                    }
                    catch (Exception ex)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            page.DisplayAlert("Invoice Items", string.Format("{0}", ex.Message), "Ok");
                        });
                    }

                    return null;
                },
                OnCanLoadMore = () =>
                {
                    return InvoiceItems.ShouldLoadMore;
                }
            };

            // The first page of invoices is requested on the main thread once construction
            // finishes.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Invoices.LoadMoreAsync();
            });
        }

        public InfiniteScrollCollection<Helpers.Models.Invoice> Invoices { get; private set; }

        public InfiniteScrollCollection<Helpers.Models.InvoiceItem> InvoiceItems { get; private set; }

        public bool HasRecords
        {
            get { return hasRecords; }
            set
            {
                // Notifies only on a real change, so repeated loads with the same outcome don't
                // redraw bound views.
                if (value != hasRecords)
                {
                    hasRecords = value;
                    OnPropertyChanged("HasRecords");
                }
            }
        }

        bool isImageVisible = false;

        public bool IsImageVisible
        {
            get { return isImageVisible; }
            set
            {
                if (value != isImageVisible)
                {
                    isImageVisible = value;
                    OnPropertyChanged("IsImageVisible");
                }
            }
        }


        public static readonly BindableProperty IsBusyProperty = BindableProperty.Create("IsBusy", typeof(bool), typeof(InvoicesViewModel), false);

        public bool IsBusy
        {
            get { return (bool)GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }

        Helpers.Models.Invoice selectedInvoice;

        public Helpers.Models.Invoice SelectedInvoice
        {
            get { return selectedInvoice; }
            set
            {
                if (value != selectedInvoice)
                {
                    selectedInvoice = value;
                    OnPropertyChanged("SelectedInvoice");

                    // Each new selection triggers a load of its items on the main thread; setting
                    // the same invoice again does nothing.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await InvoiceItems.LoadMoreAsync();
                    });
                }
            }
        }


        Command itemTapCommand;

        public const string ItemTapCommandPropertyName = "ItemTapCommand";

        public Command ItemTapCommand
        {
            get { return itemTapCommand ?? (itemTapCommand = new Command(async (o) => await ExecuteItemTapCommand(o))); }
        }

        protected async Task ExecuteItemTapCommand(object o)
        {
            // After the short delay the tapped invoice becomes the selection, which starts its
            // item load before the detail page opens.
            await Task.Delay(10);

            var companion = o as Helpers.Models.Invoice;
            if (companion != null)
            {
                SelectedInvoice = companion;
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                // The detail page is pushed in every case and gets this view model as its only
                // parameter.
                page.Navigation.PushAsync(RootPage.PageForOption(new InvoiceDetailOptionItem { Params = new object[] { this } }));
            });
        }


        Command refreshCommand;

        public const string RefreshCommandPropertyName = "RefreshCommand";

        public Command RefreshCommand
        {
            get { return refreshCommand ??= new Command(async () => await ExecuteRefreshCommand()); }
        }


        protected async Task ExecuteRefreshCommand()
        {
            await Task.Delay(10);

            Device.BeginInvokeOnMainThread(async () =>
            {
                // Loading is turned back on before the list is emptied, so the reload starts from
                // offset 0 and isn't blocked by an earlier short page.
                Invoices.ShouldLoadMore = true;
                Invoices.Clear();
                await Invoices.LoadMoreAsync();
            });
        }


        Command actionCommand;

        public const string ActionCommandPropertyName = "ActionCommand";

        public Command ActionCommand
        {
            get { return actionCommand ?? (actionCommand = new Command(async (o) => await ExecuteActionCommand(o))); }
        }

        protected async Task ExecuteActionCommand(object o)
        {
            await Task.Delay(100);

            var action = o as string;
            if (action != null)
            {
                if (action.Equals("FreshOrder", StringComparison.OrdinalIgnoreCase))
                {
                }
            }
        }


        public const string ShowImagesPropertyName = "ShowImages";

        Command showImages;

        public Command ShowImages
        {
            get { return showImages ?? (showImages = new Command(async (o) => await ExecuteshowImages(o))); }
        }

        protected async Task ExecuteshowImages(object o)
        {
            await Task.Delay(10);

            var images = new List<ImageViewModel>();

            List<string> urls = null;

            // Only a Product, OrderItem or InvoiceItem yields URLs; any other argument leaves urls
            // null, and an empty or missing list ends the command below without opening anything.
            if (o is Product)
            {
                var product = o as Product;
                if (product != null && product.ImageUrls != null)
                {
                    urls = product.ImageUrls;
                }
            }

            if (o is OrderItem)
            {
                var orderItem = o as OrderItem;
                if (orderItem != null)
                {
                    urls = orderItem.ImageUrls;
                }
            }

            if (o is InvoiceItem)
            {
                var invoiceItem = o as InvoiceItem;
                if (invoiceItem != null)
                {
                    urls = invoiceItem.ImageUrls;
                }
            }

            if (urls == null || urls.Count == 0)
            {
                return;
            }


            // Each URL becomes one gallery entry, used both as its name and as its source.
            foreach (var url in urls)
            {
                images.Add(new ImageViewModel
                {
                    ImageName = url,
                    ImageUrl = url,
                });
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                // The gallery page receives the list of entries as its only parameter and is
                // pushed on the main thread.
                var galleyViewPage = RootPage.PageForOption(new GalleryViewOptionItem { Params = new object[] { images } });
                galleyViewPage.Padding = new Thickness(0); ;
                if (galleyViewPage != null)
                {
                    page.Navigation.PushAsync(galleyViewPage);
                }
            });
        }
    }
}
