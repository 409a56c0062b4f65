/*
 * Runs a two-step ledger screen: a searchable list of companions and, once one is tapped, that
 * companion's account ledger, with visibility flags switching between them and OnBackButtonPressed
 * taking the ledger back to the list. Companion search is debounced by a timer and served from the
 * local database, else from a full cache filled in the background, else from CompanionApi. The
 * ledger pages through CompanionApi.Ledger, and a Share action fetches it as a PDF, saves it and
 * hands it to an email call. lockCompanion surrounds writes to cleanSearch and to the staging and
 * displayed companion collections.
 */
using CRM.Helpers.Models;
using CRM.Helpers;
using Timer = CRM.Helpers.Timer;
using CRM.Models;
using CRM.Pages;
using CRM.Services.Api;
using CRM.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using CRM.Extensions;
using CRM.Shared.InfiniteScrolling;

namespace CRM.ViewModels
{
    public class LedgerViewModel : BindableObject, IBackButtonSense
    {
        Page page;
        Timer loadCompanionsTimer = null;

        const int CompanionPageSize = 50;
        const int LedgerPageSize = 50;

        public LedgerViewModel(Page page)
        {
            this.page = page;

            // Acts as a debounce: each search edit restarts this 600 ms timer, so the callback
            // runs only once typing pauses for that long. It stops the timer so it fires once,
            // marks the next load as a clean search from index 0, and calls
            // Companions.ReplaceAsync.
            loadCompanionsTimer = new Timer(TimeSpan.FromMilliseconds(600), async () =>
            {
                loadCompanionsTimer.Stop();
                lock (lockCompanion)
                {
                    cleanSearch = true;
                }

                await Companions.ReplaceAsync();
            });

            // The screen opens on the companion list, with the ledger and the companion detail
            // hidden.
            CompanionsVisible = true;
            OutstandingVisible = false;
            CompanionDetailVisible = false;

            // CompanionsUnfiltered ends up holding every companion once the background loader
            // finishes; CompanionsInProcess collects its pages until then.
            CompanionsUnfiltered = new InfiniteScrollCollection<Helpers.Models.Companion>();
            CompanionsInProcess = new InfiniteScrollCollection<Helpers.Models.Companion>();

            Companions = new InfiniteScrollCollection<Helpers.Models.Companion>
            {
                OnLoadMore = async () =>
                {
                    try
                    {
                        await Task.Delay(10);

                        var startIndex = 0;
                        // A clean search starts from index 0; otherwise scrolling continues after
                        // the items already shown, e.g. Skip(50) with 50 on screen.
                        if (!cleanSearch)
                        {
                            startIndex = Companions.Count;
                        }

                        // The term is trimmed, lowercased and matched as a name prefix, so " Ab "
                        // matches "Abacus" but not "Cab"; an empty term matches every name.
                        string term = SearchCompanion ?? string.Empty;
                        term = term.Trim().ToLower();

                        List<Helpers.Models.Companion> companions;
                        var items = await CRMApp.db.Companions.GetAsync(x => x.Name.ToLower().StartsWith(term));
                        // The local database is tried first; only when it has no match does the
                        // search fall back to the full cache, or to CompanionApi while that cache
                        // is still empty.
                        if (items != null && items.Any())
                        {
                            companions = items.Skip(startIndex).Take(CompanionPageSize).Select(x => x.ToCompanionModel()).ToList();
                        }
                        else
                        {
                            if (CompanionsUnfiltered == null || CompanionsUnfiltered.Count == 0)
                            {
                                companions = await CompanionApi.MyCompanions(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, "", "", term, startIndex, CompanionPageSize);
                            }
                            else
                            {
                                companions = CompanionsUnfiltered
                                    .Where(x => x.Name.ToLower().StartsWith(term))
                                    .Skip(startIndex).Take(CompanionPageSize).ToList();
                            }
                        }

                        // Later scrolls in the same search now page on from the current count.
                        lock (lockCompanion)
                        {
                            cleanSearch = false;
                        }

                        // A full page of 50 keeps scrolling open; a page of, say, 30 or none at
                        // all stops further scrolling loads.
                        CanLoadMoreCompanion = true;
                        if (companions == null || companions.Count < CompanionPageSize)
                        {
                            CanLoadMoreCompanion = false;
                        }

                        return companions;
                    }
                    catch (Exception ex)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            page.DisplayAlert("Companions", string.Format("{0}", ex.Message), "Ok");
                        });
                    }

                    return null;
                },
                OnCanLoadMore = () =>
                {
                    return CanLoadMoreCompanion;
                }
            };



            AccountLedger = new InfiniteScrollCollection<Helpers.Models.Ledger>
            {
                OnLoadMore = async () =>
                {
                    try
                    {
                        // No companion selected yields no entries; the SelectedCompanion setter
                        // starts loading once one is.
                        if (SelectedCompanion == null)
                        {
                            return null;
                        }

                        // The offset is the number of entries already held and the page size is
                        // 50: after two full pages the third call asks from offset 100.
                        var items = await CompanionApi.Ledger(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password,
                                                           SelectedCompanion.Code, SelectedCompanion.UserId, AccountLedger.Count, LedgerPageSize);

                        // A short page ends ledger paging; selecting a companion turns it back on.
                        if (items == null || items.Count < LedgerPageSize)
                        {
                            CanLoadMoreLedgerEntries = false;
                        }

                        return items;
                    }
                    catch (Exception ex)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            page.DisplayAlert("A/c Ledger", string.Format("{0}", ex.Message), "Ok");
                        });
                    }

                    return null;
                },
                OnCanLoadMore = () =>
                {
                    return CanLoadMoreLedgerEntries;
                }
            };

            // The first page of companions is requested on the main thread, while the full list is
            // loaded into the cache in a background task.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Companions.LoadMoreAsync();
            });

            Task.Factory.StartNew(async () =>
            {
                CanLoadMoreCompanion = true;
                await LoadCompanions();
            });
        }

        /// <summary>
        /// Fetches all companions in pages of 500, offset by how many are already staged, appending
        /// each under lockCompanion and calling itself again after a full page. With 1,200
        /// companions it calls with offsets 0, 500 and 1,000; the last returns 200, so the 1,200
        /// staged items move into CompanionsUnfiltered and staging is cleared. If a call throws,
        /// the exception is dropped and nothing moves, so searches keep using the database and the
        /// API.
        /// </summary>
        async Task LoadCompanions()
        {
            try
            {
                // This local, not the field of the same name, decides whether to fetch the next
                // page.
                var CanLoadMoreCompanion = true;
                var companions = await CompanionApi.MyCompanions(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, "", "", "", CompanionsInProcess.Count, 500);
                if (companions != null && companions.Count > 0)
                {
                    lock (lockCompanion)
                    {
                        CompanionsInProcess.AddRange(companions);
                    }
                }

                if (companions == null || companions.Count < 500)
                {
                    CanLoadMoreCompanion = false;
                }

                if (CanLoadMoreCompanion)
                {
                    await LoadCompanions();
                }
                else
                {
                    CompanionsUnfiltered.AddRange(CompanionsInProcess);
                    CompanionsInProcess.Clear();
                }
            }
            catch (Exception)
            {
            }
        }

       
        public InfiniteScrollCollection<Helpers.Models.Companion> CompanionsUnfiltered { get; private set; }
        public InfiniteScrollCollection<Helpers.Models.Companion> CompanionsInProcess { get; private set; }

        public InfiniteScrollCollection<Helpers.Models.Companion> Companions { get; private set; }
        public InfiniteScrollCollection<Helpers.Models.Ledger> AccountLedger { get; private set; }

        /// <summary>
        /// lockCompanion is taken by the timer, the companion load callback, refresh and the
        /// background loader around their writes to shared companion state.
        /// </summary>
        object lockCompanion = new object();
        object lockOutstanding = new object();

        /// <summary>
        /// True at start-up and after each debounced search edit, so the next companion load begins
        /// at index 0.
        /// </summary>
        bool cleanSearch = true;
        bool CanLoadMoreCompanion = true;
        bool CanLoadMoreLedgerEntries = true;


        private bool companionsVisible;
        public bool CompanionsVisible
        {
            get
            {
                return companionsVisible; 
            } 
            set 
            { 
                if (value != companionsVisible)
                {
                    companionsVisible = value;
                    OnPropertyChanged("CompanionsVisible");
                }
            }
        }

        private bool outstandingVisible;
        public bool OutstandingVisible
        {
            get
            {
                return outstandingVisible;
            }
            set
            {
                if (value != outstandingVisible)
                {
                    outstandingVisible = value;
                    OnPropertyChanged("OutstandingVisible");
                }
            }
        }

        private bool companionDetailVisible;
        public bool CompanionDetailVisible
        {
            get
            {
                return companionDetailVisible;
            }
            set
            {
                if (value != companionDetailVisible)
                {
                    companionDetailVisible = value;
                    OnPropertyChanged("CompanionDetailVisible");
                    // CompanionDetailImage is computed from this flag, so its change is announced
                    // too.
                    OnPropertyChanged("CompanionDetailImage");
                }
            }
        }

        public string CompanionDetailImage
        {
            get
            {
                if (CompanionDetailVisible)
                {
                    return "Up.png";
                }

                return "Down.png";
            }
        }

        Command toggleDetailCommand;

        public const string ToggleDetailCommandPropertyName = "ToggleDetailCommand";

        public Command ToggleDetailCommand
        {
            get { return toggleDetailCommand ?? (toggleDetailCommand = new Command(async (o) => await ExecuteToggleDetailCommand(o))); }
        }

        protected async Task ExecuteToggleDetailCommand(object o)
        {
            await Task.Delay(10);

            CompanionDetailVisible = !CompanionDetailVisible;
        }

        private string searchCompanion;
        public string SearchCompanion
        {
            get { return searchCompanion; }
            set
            {
                if (value != searchCompanion)
                {
                    searchCompanion = value;

                    OnPropertyChanged("SearchCompanion");

                    // Stopping before starting restarts the 600 ms wait on every keystroke, so
                    // only the last edit in a burst triggers a search.
                    loadCompanionsTimer.Stop();
                    loadCompanionsTimer.Start();
                }
            }
        }

        private Helpers.Models.Companion selectedCompanion;
        public Helpers.Models.Companion SelectedCompanion
        {
            get { return selectedCompanion; }
            set
            {
                if (value != selectedCompanion)
                {
                    selectedCompanion = value;
                    OnPropertyChanged("SelectedCompanion");

                    // Clearing the selection notifies bindings but leaves the ledger entries as
                    // they were.
                    if (selectedCompanion == null)
                    {
                        return;
                    }

                    // A new companion's ledger starts over: entries cleared, paging turned back
                    // on, then the first page loaded on the main thread.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        AccountLedger.Clear();
                        CanLoadMoreLedgerEntries = true;
                        await AccountLedger.LoadMoreAsync();
                    });
                }
            }
        }




        public static readonly BindableProperty IsBusyProperty = BindableProperty.Create("IsBusy", typeof(bool), typeof(FreshOrderViewModel), false);

        public bool IsBusy
        {
            get { return (bool)GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }


        Command itemTapCommand;

        public const string ItemTapCommandPropertyName = "ItemTapCommand";

        public Command ItemTapCommand
        {
            get { return itemTapCommand ?? (itemTapCommand = new Command(async (o) => await ExecuteItemTapCommand(o))); }
        }

        protected async Task ExecuteItemTapCommand(object o)
        {
            await Task.Delay(10);

            // Tapping a companion selects it, which starts its ledger load, and switches from the
            // list to the ledger view; on a Pages.Ledger page the Share toolbar item is added, and
            // OnBackButtonPressed removes it again.
            if (o is Helpers.Models.Companion)
            {
                var companion = o as Helpers.Models.Companion;
                if (companion != null)
                {
                    SelectedCompanion = companion;
                    CompanionsVisible = false;
                    OutstandingVisible = true;

                    if (page is Pages.Ledger)
                    {
                        page.ToolbarItems.Add((page as Pages.Ledger).Share);
                    }
                }
            }
        }


        Command dialCommand;

        public const string DialCommandPropertyName = "DialCommand";

        public Command DialCommand
        {
            get { return dialCommand ?? (dialCommand = new Command(async (o) => await ExecuteDialCommand(o))); }
        }

        protected async Task ExecuteDialCommand(object o)
        {
            var companion = o as Helpers.Models.Companion;
            if (companion != null)
            {
                // Passes the page and the companion's name, cell and phone values to
                // Utils.DialCall.
                await Utils.DialCall(page, companion.Name, companion.Cell, companion.Phone);
            }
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
                // Clearing empties the list, so the reload's start index, taken from the count, is
                // 0 even though cleanSearch isn't set here.
                lock (lockCompanion)
                {
                    Companions.Clear();
                }
                await Companions.LoadMoreAsync();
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

            // Any non-string argument is ignored; only "Share", in any letter case, does anything.
            if (!(o is string action)) return;

            if (action.Equals("Share", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    // Requests the ledger as a PDF from offset 0 with a count of 500, the same
                    // kind of paging arguments the ledger list uses. With no selected companion
                    // the null access throws here and is shown in the alert below.
                    var exportPdf = await CompanionApi.LedgerPdf(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, 
                                                                 SelectedCompanion.Code, SelectedCompanion.UserId, 0, 500);

                    // The platform IFileSystem service saves the bytes as Ledger.pdf and then
                    // passes that file name to SendEmail.
                    var _savePdfReader = DependencyService.Get<IFileSystem>();
                    _savePdfReader.SaveBinaryFile("Ledger.pdf", new System.IO.MemoryStream(exportPdf.bytes));
                    _savePdfReader.SendEmail("Ledger.pdf", string.Empty, "Ledger", string.Empty);
                }
                catch (Exception ex)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        page.DisplayAlert("Exception Sharing Ledger", string.Format("{0}", ex.Message), "Ok");
                    });
                }
            }
        }

        /// <summary>
        /// Pops the detail navigation stack down to its root on the main thread, then opens the
        /// dashboard unless the current page already is one; with one page or fewer it opens the
        /// dashboard directly. It returns true once the work is queued, not when it is done.
        /// </summary>
        private async Task<bool> MoveBack()
        {
            var rootPage = Application.Current.MainPage as RootPage;
            if (rootPage != null && rootPage.Detail.Navigation.NavigationStack.Count > 1)
            {

                Device.BeginInvokeOnMainThread(async () =>
                {
                    while (rootPage.Detail.Navigation.NavigationStack.Count > 1)
                    {
                        await rootPage.Detail.Navigation.PopAsync();
                    }

                    var item = rootPage.Detail as NavigationPage;
                    if (item != null && !(item.CurrentPage is Dashboard))
                    {
                        rootPage.NavigateTo(new DashboardOptionItem());
                    }
                });
            }
            else
            {
                rootPage.NavigateTo(new DashboardOptionItem());
            }

            return await Task.FromResult(true);
        }

        /// <summary>
        /// While the ledger is shown, back returns to the companion list, removes the Share item,
        /// focuses the search field and returns true to report the press as handled; on the list it
        /// returns false so the caller handles it.
        /// </summary>
        public bool OnBackButtonPressed()
        {
            if (OutstandingVisible)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    CompanionsVisible = true;
                    OutstandingVisible = false;

                    if (page is Pages.Ledger && (page as Pages.Ledger).Share != null)
                    {
                        page.ToolbarItems.Remove((page as Pages.Ledger).Share);
                    }

                    if (page is Pages.Ledger && (page as Pages.Ledger).SearchCompanion != null)
                    {
                        (page as Pages.Ledger).SearchCompanion.Focus();
                    }
                });

                return true;
            }

            return false;
        }
    }
}
