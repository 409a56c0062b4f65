/*
 * Loads companions page by page for the order screen's search, filtered by a typed term.
 * LoadMoreCompanionsAsync picks one source: the local companion table first, then the remote API
 * when no unfiltered list is held, otherwise the in-memory CompanionsUnfiltered list. It then
 * copies receivables from Outstandings onto the page and decides whether more pages remain. The
 * cleanSearch flag, cleared under lockCompanion, makes the next call start again at offset zero.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CRM.Extensions;
using CRM.Helpers.Models;
using CRM.Services.Api;
using Microcharts;
using Newtonsoft.Json;
using Plugin.Badge.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace CRM.ViewModels
{
    public partial class FreshOrderViewModel : BindableObject, IBackButtonSense
    {
        #region Search Companion

        /// <summary>
        /// The setter raises change notification on every assignment, even when the value does not
        /// change.
        /// </summary>
        private bool isSearchingCompanion = false;
        public bool IsSearchingCompanion
        {
            get => isSearchingCompanion;
            set
            {
                isSearchingCompanion = value;
                OnPropertyChanged(nameof(IsSearchingCompanion));
            }
        }

        /// <summary>
        /// Clears IsLoadingCompanions after a 10 ms delay rather than inside the caller's current
        /// step.
        /// </summary>
        private async void AfterLoadMoreCompanions()
        {
            await Task.Delay(10);

            IsLoadingCompanions = false;
        }

        private async Task<IEnumerable<Companion>> LoadMoreCompanionsAsync()
        {
            await Task.Delay(10);

            try
            {
                // Skip offset used by every source: zero after a cleared search, otherwise the
                // number already shown. For example, 20 loaded with a page size of 20 fetches
                // items 21 to 40.
                int actualCompanionCount = 0;

                if (cleanSearch)
                {
                    actualCompanionCount = 0;
                }
                else
                {
                    // se actualiza este dato debido a que para el caso del PageSize para poder cargar mas datos debe tener actualizada cuantos registros se tiene cargados actualmente.
                    actualCompanionCount = Companions.Count;
                }

                // A null search counts as empty, and an empty term passes every StartsWith and
                // Contains test, so all companions are paged.
                var term = SearchCompanion ?? string.Empty;
                term = term.Trim().ToLower();

                bool checkFromStart = false;

                // The wildcard rule: without a marker the name must start with
                // the term, and with it the name may contain the term anywhere.
                if (term.StartsWith('*') || term.StartsWith('%'))
                {
                    // For example " % Ana" becomes "% ana" after Trim and ToLower, then "ana"
                    // here. Only the Name test switches to Contains; UserId and code still need a
                    // prefix match.
                    term = term.TrimStart('*', '%', ' ');

                    checkFromStart = true;
                }

                IEnumerable<Repositories.Companion> ListedCompanions = null;

                if (!checkFromStart)
                {
                    ListedCompanions = await
                    CRMApp.db.Companions.GetAsync(x =>
                    (x.Name.ToLower().StartsWith(term))
                    || x.UserId.ToLower().StartsWith(term)
                    || x.CompanionCode.ToLower().StartsWith(term));
                }
                else
                {
                    ListedCompanions = await
                     CRMApp.db.Companions.GetAsync(x =>
                     (x.Name.ToLower().Contains(term))
                     || x.UserId.ToLower().StartsWith(term)
                     || x.CompanionCode.ToLower().StartsWith(term));
                }

                List<Companion> companionsPage;

                // Local rows win whenever any match; the fallbacks below run only when the local
                // table yields nothing.
                if (ListedCompanions != null && ListedCompanions.Any())
                {
                    companionsPage = ListedCompanions.Skip(actualCompanionCount).Take(CompanionPageSize).Select(x => x.ToCompanionModel()).ToList();
                }
                else
                {

                    if (CompanionsUnfiltered == null || (CompanionsUnfiltered.Count == 0 && !checkFromStart)) //Si no hay companiones cargadas para filtrar y no es busqueda con comodin...
                        companionsPage = await CompanionApi.MyCompanions(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, string.Empty, string.Empty, term, actualCompanionCount, CompanionPageSize);
                    else if (CompanionsUnfiltered == null || CompanionsUnfiltered.Count == 0) //Si es busqueda con comodin y no hay companiones cargadas para filtrar
                    {
                        // The marker stripped above is put back on the term sent to the API.
                        companionsPage = await CompanionApi.MyCompanions(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, string.Empty, string.Empty, $"*{term}", actualCompanionCount, CompanionPageSize);
                    }
                    else if (!checkFromStart)
                    {
                        companionsPage = CompanionsUnfiltered.Where(x => x.Name.ToLower().StartsWith(term)
                                                      || x.UserId.ToLower().StartsWith(term)
                                                      || x.Code.ToLower().StartsWith(term)).Skip(actualCompanionCount).Take(CompanionPageSize).ToList();
                    }
                    else
                    {
                        companionsPage = CompanionsUnfiltered.Where(x => x.Name.ToLower().Contains(term)
                                                       || x.UserId.ToLower().StartsWith(term)
                                                       || x.Code.ToLower().StartsWith(term)).Skip(actualCompanionCount).Take(CompanionPageSize).ToList();
                    }
                }

                // Only the reset is locked; later calls page from the current count.
                lock (lockCompanion)
                {
                    cleanSearch = false;
                }

                if (Outstandings != null && Outstandings.Count > 0 && companionsPage != null && companionsPage.Count > 0)
                {
                    // If several outstanding entries share a BuyerId, the last one's PendingAmount
                    // is left on the first companion with that code.
                    foreach (var item in Outstandings)
                    {
                        var comps = companionsPage.Where(x => x.Code == item.BuyerId).FirstOrDefault();
                        if (comps != null)
                            comps.Receivable = item.PendingAmount;
                    }
                }

                CanLoadMoreCompanion = true;

                // A short page means the source is exhausted. For example, 7 items with a page
                // size of 20 stops loading. A full final page leaves loading on, and the next
                // call's empty page turns it off.
                if (companionsPage == null || companionsPage.Count < CompanionPageSize)
                {
                    //Si no hay datos entonces no se puede cargar mas
                    CanLoadMoreCompanion = false;
                }

                return companionsPage;
            }
            catch (Exception ex)
            {
                // On failure the loading flag is cleared, the dialog is posted to the main thread,
                // and null is returned instead of rethrowing.
                IsLoadingCompanions = false;

                Device.BeginInvokeOnMainThread(async () =>
                {
                    await RedirectUtil.ShowErrorDialog(ex);
                });
            }

            return null;
        }

        #endregion
    }
}
