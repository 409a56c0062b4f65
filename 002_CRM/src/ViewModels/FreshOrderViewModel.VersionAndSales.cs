/*
 * Prepares the fresh-order screen. InitVersion first deletes old sent orders. On the main thread
 * it then rebuilds the salesperson choices and restores the earlier choice and the first queued
 * search. Last, it asks the order API for statistics and leaves the screen when they are stale.
 * The Update methods raise the shared cleanSearch flag under a lock before refilling their list.
 */
using CRM.Helpers;
using CRM.Helpers.Models;
using CRM.Repositories;
using CRM.Services.Api;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CRM.ViewModels
{
    public partial class FreshOrderViewModel : BindableObject, IBackButtonSense
    {
        // What InitVersion rebuilds and reads: the salesperson choices and the earlier choice, the
        // searches queued meanwhile, the order on screen, and cset, which keeps the screen open
        // when the statistics are stale.
        public SaleList Sales { get; } = new SaleList();
        List<Sale> _selectedSale;
        readonly Queue<string> searchQueue = new Queue<string>();
        public Repositories.Order Order { get; set; }
        bool cset;

        /// <summary>
        /// Puts a queued search back into the product search; no term leaves it as it is.
        /// </summary>
        void SetSearchItems(string term)
        {
            if (!string.IsNullOrEmpty(term))
                SearchProduct = term;
        }

        public async Task InitVersion()
        {
            // Only synced, non-draft orders dated on or before midnight seven days ago are
            // deleted, so drafts and unsynced orders stay.
            var old = await CRMApp.db.Orders.QueryAsync(
                x => x.IsDraft == false && x.Sync == true && x.OrderDate <= DateTime.Today.AddDays(-7));
            if (old != null)
                await CRMApp.db.Orders.RemoveAsync(old);
            Device.BeginInvokeOnMainThread(() =>
            {
                if (Sales != null)
                {
                    // Clearing also drops the selected item, so the choice comes back only from
                    // _selectedSale below.
                    Sales.CleanItems();
                    Sales.SetItem(new Sale { Text = "New" });
                    if (_selectedSale != null)
                        foreach (var item in _selectedSale)
                        {
                            // Here the list holds only "New", whose null SalesId makes the match
                            // rest on text alone. When several earlier choices match, the last one
                            // found stays selected.
                            var itemFound = Sales.Items.Where(
                               x => x.Text.Equals(item.Text) && (x.SalesId == null ||
                              x.SalesId.Equals(item.SalesId))).FirstOrDefault();
                            if (itemFound != null)
                                Sales.SelectedItem = itemFound;
                        }
                }
                // FirstOrDefault only peeks, so the term stays queued. An empty queue gives null,
                // which leaves the product search untouched.
                SetSearchItems(searchQueue.FirstOrDefault()?.ToString());
            });
            // Any failure of the statistics call is caught and ignored, which leaves the screen
            // open.
            try
            {
                var stats = await OrderApi.OrderStats(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, "ProductAvability", "");
                var lastReceivedOn = stats?.LastReceivedOn;
                var items = stats?.ItemCount;
                var searchItems = stats?.SearchCount;
                var events = stats?.OrderCount;

                // A null date compares false, so missing statistics never close the screen. When
                // called at noon, the cutoff is midnight two and a half days earlier.
                if (lastReceivedOn < DateTime.Now.AddDays(-2).AddHours(-12))
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // A stale draft is dropped before going back, while a sent order goes back
                        // only when cset is unset.
                        if (Order.IsDraft == true)
                        {
                            Order = default;
                            Device.BeginInvokeOnMainThread(() => { page.GoBackAsync(); });
                        }
                        else if (!cset)
                        {
                            Device.BeginInvokeOnMainThread(() => { page.GoBackAsync(); });
                        }
                    });

            }
            catch (Exception err)
            {

            }
        }

        async void UpdateCompanies()
        {
            lock (lockProduct)
                cleanSearch = true;
            await Companies.ReplaceAsync();
        }
        async void UpdateProducts()
        {
            lock (lockProduct)
                cleanSearch = true;
            await Products.ReplaceAsync();
        }


        async void UpdateCompanions()
        {
            // Companion refills lock on lockCompanion, whereas company and product refills share
            // lockProduct.
            lock (lockCompanion)
                cleanSearch = true;
            await Companions.ReplaceAsync();
        }
    }

    /// <summary>
    /// One salesperson choice: its text and, for a known salesperson, the id.
    /// </summary>
    public class Sale
    {
        public string Text { get; set; }
        public string SalesId { get; set; }
    }

    /// <summary>
    /// The salesperson choices and the selected one.
    /// </summary>
    public class SaleList
    {
        public ObservableCollection<Sale> Items { get; } = new ObservableCollection<Sale>();
        public Sale SelectedItem { get; set; }

        public void SetItem(Sale sale) => Items.Add(sale);

        /// <summary>
        /// Resetting SelectedItem keeps a removed choice from staying selected.
        /// </summary>
        public void CleanItems()
        {
            Items.Clear();
            SelectedItem = null;
        }
    }
}
