/*
 * Loads pages of product availability and draft orders for the fresh-order screen, and chooses the
 * companion to order for. Product availability comes from the API, using the count of products
 * already shown as the offset unless a new search has reset it. The size of each returned page
 * decides whether paging continues. Draft orders are read from the local database and grouped into
 * one summary order per supplier and buyer. When the view appears, a retailer may be matched
 * straight to a companion; otherwise companions and outstandings load, and receivables are copied
 * onto the matching companions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using CRM.Helpers;
using CRM.Helpers.Models;
using CRM.Repositories;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using CRM.Extensions;
using Product = CRM.Helpers.Models.Product;

namespace CRM.ViewModels
{
public partial class FreshOrderViewModel : BindableObject, IBackButtonSense
{
  private async Task<IEnumerable<CRM.Helpers.Models.Product>> LoadMoreProductsAvailibilityAsync()
  {
    try
    {
      await Task.Delay(10);

      Device.BeginInvokeOnMainThread(() =>
      {
        page.Indic.IsRunning = true;
        page.Indic.IsVisible = true;

      });

      var activeProducts = 0;
      // After a new search the offset stays 0 so results start over; otherwise it is the number
      // already loaded, e.g. 40 shown means the next request starts at 40.
      if (!cleanSearch)
      {
        activeProducts = ProductsAvailibility.Count;
      }
      List<CRM.Helpers.Models.Product> l = null;

      // Only active orderers query the API; for anyone else l stays null here and is replaced by a
      // single placeholder below.
      if (IsActiveOrderer)
      {
        if ("".Split(new char[] { ';', ',', '|' }, StringSplitOptions.RemoveEmptyEntries)
          .Select(x => x.Trim()).ToList().Count() > 0)
        {
          l = await CRM.Services.Api.ProductApi.ProductAvability(
          CRMApp.User.Workspace, CRMApp.User.Username,
          CRMApp.User.Password, "", "", ProductAvailabilityText,
          activeProducts, Products.PageSize);
        }
        else
        {
          l = await CRM.Services.Api.ProductApi.ProductAvability(
          CRMApp.User.Workspace, CRMApp.User.Username,
          CRMApp.User.Password, "", "", ProductAvailabilityText,
          activeProducts, ProductsAvailibility.PageSize);
        }

      }

      ProductsAvailibility.ShouldLoadMore = true;
      // Paging continues only after a full page, e.g. a page size of 20 with 13 returned stops
      // further loads; a null result also stops them.
      if (l == null || l.Count < ProductsAvailibility.PageSize)
      {
        ProductsAvailibility.ShouldLoadMore = false;
      }

      // The placeholder is added after ShouldLoadMore is settled, so it never triggers another
      // load.
      if (!IsActiveOrderer)
      {
        l = new List<Product>();
        l.Add(new Product { ProductName = "You need to Order!" });
      }
      lock (lockProduct)
      {
        // Clearing the flag under lockProduct makes the next call continue from the current count
        // instead of restarting.
        cleanSearch = false;
      }
      return l;
    }
    catch (Exception ex)
    {
      Device.BeginInvokeOnMainThread(() => { });
    }
    return null;
  }
  private async void OnAppearingAsync()
  {
    List<string> wsUrls = "".Split(new char[] { ';', ',', '|' }, StringSplitOptions.RemoveEmptyEntries)
    .Select(x => x.Trim()).ToList();
    // A retailer with exactly one workspace URL is matched to a companion by username, and the
    // method returns before any lists load.
    if (CRMApp.User.UserKind.Equals("Retailer", StringComparison.OrdinalIgnoreCase) && wsUrls.Count == 1)
    {
      try
      {
        CRM.Helpers.Models.Companion companion2 = await CRM.Services.Api.CompanionApi.CompanionByUsername(CRMApp.User.Username, CRMApp.User.Username, CRMApp.User.Password, wsUrls.FirstOrDefault());

        if (companion2 != null)
        {
          SelectedCompanion = companion2;
          CompanionsVisible = false;
          ProductsVisible = true;
          page.Product.Focus();
        }

      }
      catch (Exception ex) { }
      return;
    }
    CanLoadMoreCompanion = true;
    // Both lists must be loaded before the loop below, which matches outstandings against
    // companions.
    await Companions.LoadMoreAsync();
    await Outstandings.LoadMoreAsync();

    try
    {
      if (Outstandings != null &&
        Outstandings.Count > 0 &&
        Companions != null &&
        Companions.Count > 0)
      {
        foreach (var item in Outstandings)
        {
          // Each outstanding goes to the first companion whose Code equals its BuyerId;
          // outstandings with no such companion are skipped.
          var com = Companions.Where(x => x.Code == item.BuyerId).FirstOrDefault();
          if (com != null)
          {
            com.Receivable = item.PendingAmount;
          }
        }
      }
    }
    catch (Exception ex) { }
    await LoadCompanions();
  }
  private async void SelectInitialCompanion()
  {
    try
    {
      CRM.Helpers.Models.Companion companion = null;
      // Retailers are looked up by username and everyone else by code, both using the current
      // companion's UserId.
      if (CRMApp.User.UserKind.Equals("Retailer", StringComparison.OrdinalIgnoreCase))
      {
        companion = await CRM.Services.Api.CompanionApi.CompanionByUsername(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, this.companion.UserId);
      }
      else
      {
        companion = await CRM.Services.Api.CompanionApi.CompanionByCode(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, this.companion.UserId);
      }


      if (companion != null)
      {
        SelectedCompanion = companion;
        CompanionsVisible = false;
        ProductsVisible = true;
        page.Product.Focus();
      }
    }
    catch (Exception ex)
    {
    }


  }
  private async Task<IEnumerable<CRM.Helpers.Models.Order>> LoadMoreDraftOrdersAsync()
  {
    try
    {

      var defOrders = new List<CRM.Helpers.Models.Order>();
      // Rows qualify if they are drafts or not yet synced.
      var orders = await CRMApp.db.Orders.QueryAsync(x => x.IsDraft == true || x.Sync == false);

      if (orders != null)
      {
        // One summary per supplier and buyer pair; e.g. rows of 2×10 and 3×5 give Amount 35 and
        // ProductCount 2.
        var defOrders2 = orders.GroupBy(x => new { x.SupplierId, x.Supplier, x.BuyerId, x.Buyer })
         .Select(x => new
         {
           x.Key.SupplierId,
           x.Key.Supplier,
           x.Key.BuyerId,
           x.Key.Buyer,
           Amount = x.Sum(c => c.Quantity * c.PTR),
           ProductCount = x.Count()
         }).Select(x => new CRM.Helpers.Models.Order
         {
           SupplierId = x.SupplierId,
           Supplier = x.Supplier,
           BuyerId = x.BuyerId,
           Buyer = x.Buyer,
           Amount = x.Amount,
           ProductCount = x.ProductCount

         });

        defOrders.AddRange(defOrders2);
        foreach (var item in defOrders)
        {
          // Line items are attached by matching ids only, so rows with the same ids but different
          // names still join the summary.
          item.OrderItems = orders.Where(x => x.SupplierId == item.SupplierId && x.BuyerId == item.BuyerId).Select(x => x.ToOrderModel()).ToList();
        }

      }

      // All drafts come back in this single call, so paging stops.
      DraftOrders.ShouldLoadMore = false;

      return defOrders;

    }
    catch (Exception ex)
    {
      await page.DisplayAlert("Draft Orders", string.Format("{0}", ex.Message), "Ok");
    }

    return null;

  }
  private async void LoadMoreDraftOrders()
  {
    await DraftOrders.LoadMoreAsync();
  }

}
}
