/*
 * Loads one page of products for the order screen's product picker. Results are limited to the
 * selected companion's user id and, when the company filter is on, to the selected company. The
 * search term is normalized, and a leading '*' or '%' switches name matching from prefix to
 * substring. Results come from the local database first; if nothing matches there, they come from
 * ProductApi when the in-memory ProductsUnfiltered list is null or empty, or from that list
 * otherwise. Paging is driven by cleanSearch, Products.Count and Products.PageSize, and
 * Products.ShouldLoadMore tells the caller whether another page may exist.
 */
using CRM.Extensions;
using CRM.Repositories;
using CRM.Services.Api;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CRM.Services;
using Xamarin.Forms;
using System.Collections;
using CRM.Helpers.Models;
using ProductModel = CRM.Helpers.Models.Product;

namespace CRM.ViewModels
{
    public partial class FreshOrderViewModel : BindableObject, IBackButtonSense
    {
        // The company the product search is narrowed to.
        string filter => SelectedCompany?.CompanyName;

        /// <summary>
        /// Returns null when there is nothing to search or when the load fails; otherwise it
        /// returns the next page, which may be empty.
        /// </summary>
        public async Task<IEnumerable<ProductModel>> LoadMoreProductsAsync()
        {
            try 
            {
                if (SelectedCompanion == null)
                    return null;

                // With the company filter on, an empty term still runs, and StartsWith("") then
                // matches every product name.
                if ((!companyFilterEnabled && string.IsNullOrEmpty(SearchProduct)))
                    return null;

                await Task.Delay(10);

                var searchStart = 0;

                // A fresh search starts at zero, while a follow-up call skips the rows already
                // shown: with 40 loaded, it skips 40 and takes the next PageSize.
                if (!cleanSearch)
                    searchStart = Products.Count;

                IsLoadingProducts = true;
                string term = SearchProduct ?? string.Empty;
                term = term.Trim().ToLower();

                bool useContains = false;

                // Example: " *Bolt " is trimmed and lowered to "*bolt", then stripped to "bolt"
                // with substring matching.
                if (term.StartsWith('*') || term.StartsWith('%'))
                {
                    term = term.TrimStart('*','%',' ');
                    useContains = true;
                }

                IEnumerable<Repositories.Product> dbProducts = null;

                // Uses the shared CRMApp.db when this instance has no database of its own; the
                // four branches differ only in the source and the kind of name match.
                if (this.db == null && !useContains) {
                    dbProducts = (await CRMApp.db.Products.GetAsync(x => x.UserId == SelectedCompanion.UserId && x.ProductName.ToLower().StartsWith(term)));
                } else if (this.db == null && useContains) {
                    dbProducts = (await CRMApp.db.Products.GetAsync(x => x.UserId == SelectedCompanion.UserId && x.ProductName.ToLower().Contains(term)));
                } else if (useContains) {
                    dbProducts = (await this.db.Products.GetAsync(x => x.UserId == SelectedCompanion.UserId && x.ProductName.ToLower().Contains(term)));
                } else {
                    dbProducts = (await this.db.Products.GetAsync(x => x.UserId == SelectedCompanion.UserId && x.ProductName.ToLower().StartsWith(term)));
                }
                

                List<ProductModel> newProducts = null; 

                if (!CompanyFilterEnabled || SelectedCompany == null)
                {
                    // Any local match wins, and the API and the cached list are then not
                    // consulted.
                    if (dbProducts != null && dbProducts.Count() > 0) {
                        newProducts = dbProducts.Skip(searchStart).Take(Products.PageSize).Select(x => x.ToProductModel()).ToList();    
                    } else if (ProductsUnfiltered == null || (ProductsUnfiltered.Count == 0 && !useContains)) {
                        newProducts = await ProductApi.Products(
                            CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, 
                            SelectedCompanion.UserId,
                            "", "", term, searchStart, Products.PageSize);
                    } else if (ProductsUnfiltered == null || ProductsUnfiltered.Count == 0) {
                        newProducts = await ProductApi.Products(
                            CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, 
                            SelectedCompanion.UserId,
                            "", "", "*" + term, searchStart, Products.PageSize);
                    }else if (useContains) {
                        // Substring searches match NormalizedDesc, not ProductName.
                        newProducts = ProductsUnfiltered.Where(x => x.NormalizedDesc.Contains(term)).Skip(searchStart).Take(Products.PageSize).ToList();
                    } else {
                        // This branch matches ProductName anywhere in the name, ignoring case.
                        newProducts = ProductsUnfiltered.Where(x => x.ProductName.Contains(term, StringComparison.InvariantCultureIgnoreCase)).Skip(searchStart).Take(Products.PageSize).ToList();
                    }
                } else {

                    // The company filter is applied in memory after the database query, so if
                    // local matches exist but none belong to the company, the result is an empty
                    // list and the API is not asked.
                    if (dbProducts != null && dbProducts.Count() > 0) {
                        newProducts = dbProducts.Where(x => x.CompanyName == filter)
                            .Skip(searchStart).Take(Products.PageSize)
                            .Select(x => x.ToProductModel()).ToList();
                    } else if (ProductsUnfiltered == null || (ProductsUnfiltered.Count == 0 && !useContains)) {
                        newProducts = await ProductApi.Products(
                             CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password,
                             SelectedCompanion.UserId,
                             SelectedCompany.CompanyName,
                             "", term, searchStart,Products.PageSize);
                    } else if (ProductsUnfiltered == null || ProductsUnfiltered.Count == 0) {
                        newProducts = await ProductApi.Products(
                             CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password,
                             SelectedCompanion.UserId,
                             SelectedCompany.CompanyName,
                             "", "*" + term, searchStart,Products.PageSize);
                    } else if (useContains) {
                        newProducts = ProductsUnfiltered.Where(x => x.CompanyName == filter && x.NormalizedDesc.Contains(term))
                            .Skip(searchStart).Take(Products.PageSize).ToList(); 
                    } else {
                        newProducts = ProductsUnfiltered.Where(x => x.CompanyName == filter && x.ProductName.Contains(term, StringComparison.InvariantCultureIgnoreCase)).Skip(searchStart).Take(Products.PageSize).ToList();
                    }
                }
                
                // Once a page has been produced, later calls append to it; the flag is changed
                // under lockProduct.
                lock (lockProduct)
                    cleanSearch = false;

                Products.ShouldLoadMore = true;

                // Example: with a PageSize of 20, 7 results turn ShouldLoadMore off, while a null
                // result leaves it on.
                if (newProducts != null && newProducts.Count < Products.PageSize)
                    Products.ShouldLoadMore = false;

                return newProducts;
            }
            catch(Exception e) 
            {
                IsLoadingProducts = false;
                // The alert is posted to the main thread because the code may resume off the UI
                // thread after an await; the method then falls through and returns null.
                Device.BeginInvokeOnMainThread(() =>
                {
                    App.Current.MainPage.DisplayAlert(LanguageExtension.Localize("OrderVM_OrderError"), e.Message, LanguageExtension.Localize("Close"));
                });
            }
            return null;
        }
    }
}
