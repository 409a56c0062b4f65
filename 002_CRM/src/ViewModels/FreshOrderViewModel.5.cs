using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CRM.Extensions;
using CRM.Helpers.Models;
using CRM.Services.Api;
using Microcharts;
using Mvvm;
using Newtonsoft.Json;
using Plugin.Badge.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace CRM.ViewModels
{
    public partial class FreshOrderViewModel : BindableObject, IBackButtonSense
    {
        #region Search Companion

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

        public ObservableCollection<Companion> Companions { get; set; } = new ObservableCollection<Companion>();
        public ObservableCollection<Companion> CompanionsUnfiltered { get; set; } = new ObservableCollection<Companion>();

        public object lockCompanion { get; set; } = new object();
        public bool cleanSearch = false;
        string _companionSearh { get; set; } = string.Empty;
        public string SearchCompanion
        {
            get => _companionSearh;
            set
            {
                // The search runs on a background task so the setter returns at once. The backing
                // field changes only when that task finishes, so the getter keeps the old term
                // until then.
                Task.Run(async () =>
                {
                    // The short delay lets the setter return before the loading state is raised.
                    await Task.Delay(10);

                    IsLoadingCompanions = true;

                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        string startsWithTerm = value.Trim().ToLower();

                        ObservableCollection<Companion> filterSource = null;

                        bool checkFromStart = false;

                        // A leading '*' or '%' marks a wildcard search. Here it only strips the
                        // marker; the visible list and the stored term are left unchanged.
                        if (startsWithTerm.StartsWith('*') || startsWithTerm.StartsWith('%'))
                        {
                            startsWithTerm = startsWithTerm
                                                    .TrimStart('*', '%', ' ');
                            checkFromStart = true;
                        }

                        if (checkFromStart)
                        {
                            filterSource = CompanionsUnfiltered;
                        }
                        else
                        {
                            // Local search matches the name anywhere in it, but user id and code
                            // only from their start. A null result from the database throws, which
                            // ends the task silently because nothing awaits it.
                            Companions = new ObservableCollection<Companion>((await CRMApp.db.Companions.GetAsync(x => x.Name.ToLower().Contains(startsWithTerm) || x.UserId.ToLower().StartsWith(startsWithTerm) || x.CompanionCode.ToLower().StartsWith(startsWithTerm)) ?? throw new InvalidOperationException()).Select(UtilExtentions.ToCompanionModel).ToList());
                            _companionSearh = value;
                        }
                    }
                    else
                    {
                        // A blank or whitespace-only term clears the results instead of listing
                        // every companion.
                        Companions = new ObservableCollection<Companion>();
                        _companionSearh = string.Empty;
                    }

                    IsLoadingCompanions = false;
                });


            }
        }

        private bool CanLoadMoreCompanion = true;

        private bool isLoadingCompanions = false;
        public bool IsLoadingCompanions
        {
            get => isLoadingCompanions;
            set
            {
                isLoadingCompanions = value;
                OnPropertyChanged(nameof(IsLoadingCompanions));
            }
        }

        /// <summary>
        /// The short delay lets the current UI update finish before the loading flag is cleared.
        /// </summary>
        private async void FinishLoadingCompanions()
        {
            await Task.Delay(10);

            IsLoadingCompanions = false;
        }

        private async Task<IEnumerable<Companion>> LoadMoreProducts()
        {
            await Task.Delay(10);

            try
            {
                // This is the paging offset. With a page size of 20 and 40 companions shown, the
                // next page skips 40 and takes 20. A new search sets cleanSearch so the offset
                // restarts at 0.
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

                var term = SearchCompanion ?? string.Empty;
                term = term.Trim().ToLower();

                bool checkFromStart = false;

                // The wildcard rule matches the setter: without a marker the name must start with
                // the term, and with it the name may contain the term anywhere.
                if (term.StartsWith('*') || term.StartsWith('%'))
                {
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

                List<Companion> lstCompaniones;

                if (ListedCompanions != null && ListedCompanions.Any())
                {
                    // Paging is applied in memory, after the whole matching set has been read from
                    // the local database.
                    lstCompaniones = ListedCompanions.Skip(actualCompanionCount).Take(CompanionPageSize).Select(x => x.ToCompanionModel()).ToList();
                }
                else
                {

                    // The server is asked only when the local database has no match and there is
                    // no cached list. The server does its own paging with the same offset and page
                    // size.
                    if (CompanionsUnfiltered == null || (CompanionsUnfiltered.Count == 0 && !checkFromStart)) //Si no hay companiones cargadas para filtrar y no es busqueda con comodin...
                        lstCompaniones = await CompanionApi.MyCompanions(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, string.Empty, string.Empty, term, actualCompanionCount, CompanionPageSize);
                    else if (CompanionsUnfiltered == null || CompanionsUnfiltered.Count == 0) //Si es busqueda con comodin y no hay companiones cargadas para filtrar
                    {
                        // The '*' is put back on the term so the server also treats it as a
                        // wildcard search.
                        lstCompaniones = await CompanionApi.MyCompanions(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, string.Empty, string.Empty, $"*{term}", actualCompanionCount, CompanionPageSize);
                    }
                    else if (checkFromStart)
                    {
                        lstCompaniones = CompanionsUnfiltered.Where(x => x.Name.ToLower().StartsWith(term)
                                                      || x.UserId.ToLower().StartsWith(term)
                                                      || x.Code.ToLower().StartsWith(term)).Skip(actualCompanionCount).Take(CompanionPageSize).ToList();
                    }
                    else
                    {
                        lstCompaniones = CompanionsUnfiltered.Where(x => x.Name.ToLower().Contains(term)
                                                       || x.UserId.ToLower().StartsWith(term)
                                                       || x.Code.ToLower().StartsWith(term)).Skip(actualCompanionCount).Take(CompanionPageSize).ToList();
                    }
                }

                // The flag is reset only after the offset has been read, so later calls continue
                // from the current count until another search sets it again.
                lock (lockCompanion)
                {
                    cleanSearch = false;
                }

                // Each outstanding entry is matched to a companion by Code against BuyerId. Only
                // the first companion with that code receives the amount, and a later entry for
                // the same buyer overwrites an earlier one.
                if (Outstandings != null && Outstandings.Count > 0 && lstCompaniones != null && lstCompaniones.Count > 0)
                {
                    foreach (var item in Outstandings)
                    {
                        var comps = lstCompaniones.Where(x => x.Code == item.BuyerId).FirstOrDefault();
                        if (comps != null)
                            comps.Receivable = item.PendingAmount;
                    }
                }

                CanLoadMoreCompanion = true;

                // A page shorter than the page size is taken as the last one. With a page size of
                // 20 and 13 results, loading more stops. An empty or null page also stops it.
                if (lstCompaniones == null || lstCompaniones.Count < CompanionPageSize)
                {
                    //Si no hay datos entonces no se puede cargar mas
                    CanLoadMoreCompanion = false;
                }

                return lstCompaniones;
            }
            catch (Exception ex)
            {
                // On any failure the spinner is cleared and the error dialog is shown on the UI
                // thread. The method then returns null rather than rethrowing, so callers must
                // handle a null page.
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
