/*
 * Handles three user actions of the order view model: picking a companion, showing a product's or
 * order item's images in a gallery, and leaving the order with the back button. The companion and
 * gallery flows push a page onto page's navigation stack from the main thread. The companion flow
 * then waits on a TaskCompletionSource handed to the pushed page and copies the chosen companion
 * into each order item. The back button asks for confirmation only when order items exist, then
 * pops the detail stack and shows the dashboard.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Timers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

using CRM.Extensions;
using CRM.Helpers.Models;
using CRM.Pages;
using CRM.Services;
using CRM.Models;


namespace CRM.ViewModels
{
    public partial class FreshOrderViewModel : BindableObject, IBackButtonSense
    {
        #region Functions


        #region SelectCompanionCommand

        /// <summary>
        /// Retailer users get no picker; for everyone else, the result arrives when the Companions
        /// page, which receives the TaskCompletionSource as its parameter, completes it.
        /// </summary>
        protected async Task ExecuteSelectCompanionCommand(object o)
        {
            await Task.Delay(10);

            try
            {
                if (Application.Current.MainPage is RootPage rootPage && !CRMApp.User.UserKind.Equals ("Retailer", StringComparison.OrdinalIgnoreCase))
                {
                    Device.BeginInvokeOnMainThread (async () =>
                    {
                        var tcs = new TaskCompletionSource<Companion>();
                        var myOption = RootPage.PageForType (typeof (Companions), new object[] { tcs });
                        myOption.Title = "Select Companion";
                        await page.Navigation.PushAsync (myOption);
                        // Execution pauses here, with the picker on screen, until the
                        // TaskCompletionSource gets a result.
                        var company = await tcs.Task; // await the result of the page created above

                        // A null result leaves SelectedCompanion and the order items unchanged.
                        if (company != null)
                        {
                            SelectedCompanion = company;
                            // New company new customer
                            foreach(var item in new List<Helpers.Models.OrderItem>(OrderItems))
                            {
                                // The loop walks a copied list, so changes that Refresh makes to
                                // OrderItems can't break the enumeration; each item takes the new
                                // companion's code and name before being passed to Refresh with a
                                // clone of itself.
                                item.BuyerId    = SelectedCompanion.Code;
                                item.Buyer      = SelectedCompanion.Name;
                                OrderItems.Refresh (item, item.Clone());
                            }
                        }
                    });
                }


            }
            catch (Exception)
            {

            }
        }
        #endregion

        #region ShowImages

        public Command ShowImages
        {
            get
            {
                // The command is created on first access and cached in showImages, so later reads
                // return the same instance.
                return showImages ?? (showImages = new Command (async (action) =>
                {
                    await ExecuteshowImages (action);
                }));
            }
        }

        /// <summary>
        /// Only a Product or an OrderItem supplies URLs; any other argument, or a null or empty URL
        /// list, returns without navigating.
        /// </summary>
        protected async Task ExecuteshowImages(object o)
        {
            await Task.Delay(10);
            var images = new List<ImageViewModel>();
            var imageUrls = new List<string>();

            if (o is Product product)
            {
                if (product != null)
                {
                    imageUrls = product.ImageUrls;
                }
            }

            else if (o is OrderItem item)
            {
                if (item != null)
                {
                    imageUrls = item.ImageUrls;
                }
            }

            if (imageUrls == null || imageUrls.Count==0 )
            {
                return;
            }

            // Each URL serves as both name and address, so two URLs give a gallery of two images.
            foreach (string image in imageUrls)
            {
                images.Add (new ImageViewModel
                {
                    ImageName = image,
                    ImageUrl = image
                });
            }

            Device.BeginInvokeOnMainThread (async () =>
            {
                // The gallery page is built from an option item carrying the image list; if no
                // page comes back, nothing is shown.
                var myOption = RootPage.PageForOption (new GalleryViewOptionItem { Params = new object[] { images } });
                // Push the page onto the Navigation Stack
                if (myOption != null)
                {
                    myOption.Padding = new Thickness (0);
                    await page.Navigation.PushAsync (myOption);
                }
            });
        }
        #endregion


        /// <summary>
        /// With more than one page on the detail stack, pages are popped one at a time down to the
        /// root, and the dashboard is opened unless the current page already is one. Otherwise the
        /// dashboard is opened directly. The result is always true.
        /// </summary>
        async Task<bool> MoveBack()
        {
            var rootPage = Application.Current.MainPage as RootPage;
            if (rootPage != null && rootPage.Detail.Navigation.NavigationStack.Count > 1)
            {
                while (rootPage.Detail.Navigation.NavigationStack.Count > 1)
                {
                    await rootPage.Detail.Navigation.PopAsync();
                }

                if (rootPage.Detail is NavigationPage navi && !(navi.CurrentPage is Dashboard))
                {
                    rootPage.NavigateTo (new DashboardOptionItem());
                }
            }
            else
            {
                rootPage.NavigateTo (new DashboardOptionItem());
            }
            return await Task.FromResult (true);
        }

        /// <summary>
        /// Returning true marks the back press as handled and returns before the user answers the
        /// dialog; choosing No leaves the order in place. With no items it returns false, leaving
        /// the back press to the caller.
        /// </summary>
        public bool OnBackButtonPressed()
        {
            // Cancel when Order Items Exist
            if (OrderItems != null && OrderItems.Count > 0)
            {
                Device.BeginInvokeOnMainThread (async () =>
                {
                    if (await page.DisplayAlert ("Abort Order!", "Your order items will be lost!\r\n\r\nAre you sure to move Back ?", "Yes", "No"))
                    {
                     await MoveBack();
                    }
                });
                return true;
            }
            return false;
        }

        #endregion

        #region BindingProperties

        /// <summary>
        /// These flags bind two-way and start out false.
        /// </summary>
        public static readonly BindableProperty IsBusyProperty = BindableProperty.Create("IsBusy", typeof(bool), typeof(FreshOrderViewModel), false, Xamarin.Forms.BindingMode.TwoWay);
        public static readonly BindableProperty IsLoadingProductsProperty = BindableProperty.Create("IsLoadingProducts", typeof(bool), typeof(FreshOrderViewModel), false, Xamarin.Forms.BindingMode.TwoWay);
        public static readonly BindableProperty IsLoadingCompanionsProperty = BindableProperty.Create("IsLoadingCompanions", typeof(bool), typeof(FreshOrderViewModel), false, Xamarin.Forms.BindingMode.TwoWay);

        #endregion
    }

}
