/*
 * Loads one page of distinct company names for the selected companion, filtered by a
 * case-insensitive prefix of the search text. It reads local product rows first and calls the
 * product API only when no local row matches. Paging state (the cleanSearch flag, the Companies
 * count and ShouldLoadMore) is shared with the rest of the view model, so each call continues from
 * the previous one until a search is reset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using CRM.Models;
using CRM.Helpers;
using System.Runtime.CompilerServices;
using CRM.Helpers.Models;

namespace CRM.ViewModels
{
    public partial class FreshOrderViewModel : BindableObject, IBackButtonSense
    {
        public async Task<IEnumerable<CRM.Helpers.Models.Product>> LoadMoreCompaniesAsync()
        {
            try
            {
                // With no selected companion there is no UserId to filter on, so nothing is
                // loaded.
                if (this.SelectedCompanion == null)
                    return null;

                await Task.Delay(10);

                var skip = 0;
                // A clean search starts at the first page; otherwise the offset is the number
                // already shown, e.g. 40 shown with PageSize 20 gives the next twenty names.
                if (!cleanSearch)
                    skip = Companies.Count;
                    
                var term = SearchCompany ?? string.Empty;
                term = term.Trim().ToLower();

                List<CRM.Helpers.Models.Product> list = null;
                IEnumerable<Repositories.Product> products = null;

                if (db != null)
                    products = await db.Products.GetAsync((x) => (x.UserId == SelectedCompanion.UserId && x.CompanyName.ToLower().StartsWith(term)));
                else
                    products = await CRMApp.db.Products.GetAsync((x) => (x.UserId == SelectedCompanion.UserId && x.CompanyName.ToLower().StartsWith(term)));


                if (products != null && products.Any())
                {
                    // Names are de-duplicated and sorted before paging so that offsets stay stable
                    // between calls.
                    var dblist = products.Select(x => x.CompanyName).Distinct().OrderBy(x => x).Skip(skip).Take(Companies.PageSize).ToList();
                    list = new List<CRM.Helpers.Models.Product>();
                    foreach (var c in dblist)
                    {
                        list.Add(new CRM.Helpers.Models.Product { CompanyName = c });
                    }
                }
                else
                {
                    list = await CRM.Services.Api.ProductApi.Companies(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, SelectedCompanion.UserId, term, skip, Companies.PageSize);
                }

                lock (lockProduct)
                {
                    // Later calls now continue paging instead of restarting.
                    cleanSearch = false;
                }
                Companies.ShouldLoadMore = true;
                // A short page marks the end; a null list leaves ShouldLoadMore true.
                if (list != null && list.Count < Companies.PageSize)
                {

                    Companies.ShouldLoadMore = false;
                }
                return list;
            }
            catch (System.Exception e){
                // On failure the loading flag is reset, the message is shown on the UI thread, and
                // null is returned.
                IsLoadingProducts = false;
                Device.BeginInvokeOnMainThread(()=> {

                    CRM.Helpers.AlertService.showAlert(this,"خطا",e.Message);

                });
                
            }
            return null;
        }
    }
}
