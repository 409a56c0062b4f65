/*
 * Drives a screen that records a manual payment receipt from a customer. Picking a customer clears
 * the bills loaded for the previous one, fetches that customer's discount profiles and then pages
 * in their outstanding bills. Each loaded bill gets a discount percentage from the profile that
 * matches its age, and bills whose numbers appear in Documents come back already ticked. Ticking
 * bills recomputes the total due, the discount and the amount through SelectedCommand, and
 * "updatebills" turns the ticked bills into a comma-separated list. "update" checks the mode,
 * customer and amount, sends one BankPayment to the server and leaves the page on success, while
 * the back button closes the bill overlay before it leaves the page.
 */
using CRM.CrossDevice;
using CRM.Helpers;
using CRM.Helpers.Models;
using Outstanding = CRM.Helpers.Models.Outstanding;
using CRM.Pages;
using CRM.Services.Api;
using CRM.Shared.InfiniteScrolling;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CRM.ViewModels
{
    public class ReceiptViewModel : BindableObject, IBackButtonSense
    {
        Page page;
        bool isOutstandingVisible;
        bool isBankVisible;
        PaymentMode selectedPaymentMode;
        /// <summary>
        /// The two modes offered to the picker: Value 1 (Cash) hides the bank fields and any other
        /// value shows them.
        /// </summary>
        List<PaymentMode> paymentModes = new List<PaymentMode>
        {
            new PaymentMode { Name = "Cash", Value = 1 },
            new PaymentMode { Name = "Cheque", Value = 2 },
        };
        /// <summary>
        /// A non-null placeholder shown until a real customer is picked; because it is assigned to
        /// the field directly, the setter never runs for it, so no bills or discount profiles are
        /// fetched for it.
        /// </summary>
        Companion selectedCompanion = new Companion
        {
            Id = 0,
            Name = "Select Customer"
        };

        public ReceiptViewModel(Page page)
        {
            this.page = page;

            // Pages the selected customer's outstanding bills from the server, with offset equal
            // to the number of bills already held, so clearing the collection restarts from the
            // first bill.
            Outstandings = new InfiniteScrollCollection<Outstanding>
            {
                OnLoadMore = async () =>
                {
                    try
                    {
                        // With no customer there is nothing to fetch, so the load ends quietly
                        // with no items.
                        if (SelectedCompanion == null)
                            return null;

                        int limit = Outstandings.PageSize;
                        // When bill numbers to pre-tick were supplied, one request asks for up to
                        // 999 bills so those bills can be found and ticked together instead of
                        // across several pages.
                        if (Documents != null && Documents.Count > 0)
                        {
                            limit = 999;
                        }

                        string workspace = CRMApp.User.Workspace;
                        string username = CRMApp.User.Username;
                        string password = CRMApp.User.Password;
                        string buyerCode = SelectedCompanion.Code;
                        string buyerUserId = SelectedCompanion.UserId;

                        var entityCode = buyerCode;
                        var filter = "";
                        var offset = Outstandings.Count;
                        var length = limit;
                        var documentAmount = 0d;
                        var pendingAmount = 0d;
                        DateTime? from = null;
                        DateTime? to = null;

                        var items = await PaymentApi.Outstanding(workspace, username, password, buyerUserId, entityCode, filter,
                            offset, length, documentAmount, pendingAmount, from, to);

                        // A null or short page ends paging: with PageSize 20 a reply of 12 bills
                        // sets ShouldLoadMore to false, and OnCanLoadMore then stops further
                        // loads.
                        Outstandings.ShouldLoadMore = true;
                        if (items == null || items.Count < limit)
                        {
                            Outstandings.ShouldLoadMore = false;
                        }

                        if (items != null && items.Count > 0)
                        {
                            foreach (var item in items)
                            {
                                if (DiscountProfileItems != null && DiscountProfileItems.Count > 0)
                                {
                                    // Age of the bill in days; a missing date counts from
                                    // DateTime's default value, so its age runs to hundreds of
                                    // thousands of days and almost no profile matches it.
                                    var days = (DateTime.Today - item.DocumentDate.GetValueOrDefault().Date).TotalDays;
                                    // Profiles are kept sorted by Days ascending, so the first one
                                    // whose Days is at least the age is the tightest bracket; with
                                    // profiles of 7 days at 3% and 30 days at 1%, a 10-day-old
                                    // bill gets 1% and a 45-day-old bill keeps its loaded
                                    // Discount.
                                    var discountProfile = DiscountProfileItems.Where(x => (x.Days ?? 0) >= days).FirstOrDefault();
                                    if (discountProfile != null)
                                    {
                                        item.Discount = discountProfile.Discount ?? 0;
                                    }
                                }

                                if (Documents != null && Documents.Count > 0)
                                {
                                    // Bill numbers are matched exactly, so a difference in case or
                                    // spacing leaves the bill unticked.
                                    if (Documents.Contains(item.DocumentNumber))
                                    {
                                        item.Selected = true;
                                    }
                                }
                            }

                            // Recomputes the totals from whatever bills are ticked in Outstandings
                            // after the command's delay; with nothing ticked this sets TotalToPay,
                            // DiscountAmount and Amount to 0.
                            SelectedCommand.Execute(null);
                        }

                        return items;
                    }
                    catch (Exception exception)
                    {
                        // Load errors are shown in an alert on the UI thread, and the null
                        // returned below adds nothing to the list.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            page.DisplayAlert("Outstanding", $"{exception.Message}", "Ok");
                        });
                    }

                    return null;
                },
                OnCanLoadMore = () => { return Outstandings.ShouldLoadMore; },
                OnAfterLoadMore = () => { }
            };
        }

        public InfiniteScrollCollection<Outstanding> Outstandings { get; private set; }

        public bool IsOutstandingVisible
        {
            get { return isOutstandingVisible; }
            set
            {
                if (value == isOutstandingVisible)
                    return;

                isOutstandingVisible = value;
                OnPropertyChanged(nameof(IsOutstandingVisible));
            }
        }

        public bool IsBankVisible
        {
            get { return isBankVisible; }
            set
            {
                if (value == isBankVisible)
                    return;

                isBankVisible = value;
                OnPropertyChanged(nameof(IsBankVisible));
            }
        }

        public List<PaymentMode> PaymentModes
        {
            get { return paymentModes; }
            set
            {
                if (value == paymentModes)
                    return;

                paymentModes = value;
                OnPropertyChanged(nameof(PaymentModes));
            }
        }

        public PaymentMode SelectedPaymentMode
        {
            get
            {
                // Falls back to the first mode, Cash, without raising a change; IsBankVisible
                // stays at its default false, which fits Cash.
                if (selectedPaymentMode == null)
                    selectedPaymentMode = PaymentModes.FirstOrDefault();

                return selectedPaymentMode;
            }
            set
            {
                if (value == selectedPaymentMode)
                    return;

                selectedPaymentMode = value;
                OnPropertyChanged(nameof(SelectedPaymentMode));

                if (selectedPaymentMode == null)
                    return;

                // A mode with Value 1 hides the bank entry and every other value, such as Cheque,
                // shows it.
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (selectedPaymentMode.Value == 1)
                    {
                        IsBankVisible = false;
                    }
                    else
                    {
                        IsBankVisible = true;
                    }
                });
            }
        }

        public Companion SelectedCompanion
        {
            get { return selectedCompanion; }
            set
            {
                if (value == selectedCompanion)
                    return;

                selectedCompanion = value;
                OnPropertyChanged(nameof(SelectedCompanion));

                // Bills from the previous customer are dropped before the new customer's discount
                // profiles and bills are fetched, and with them the bills ticked for that customer
                // and the amount worked out from them.
                if (Outstandings.Any(x => x.Selected))
                {
                    TotalToPay = 0;
                    DiscountAmount = 0;
                    Amount = 0;
                }
                SelectedBills = null;
                Outstandings.Clear();

                // Clearing the customer leaves the bill list empty and starts no loads.
                if (selectedCompanion == null)
                    return;

                // Discount profiles are fetched before the first page of bills, because the loader
                // reads them to set each bill's Discount.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {
                        // Cleared first so the previous customer's profiles are never applied to
                        // this customer's bills; if the fetch fails the error is swallowed and the
                        // bills load with no discount.
                        DiscountProfileItems = null;
                        // Asks for up to 500 profiles starting at offset 0.
                        var items = await PaymentApi.DiscountProfiles(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, SelectedCompanion.UserId, 0, 500);
                        if (items != null && items.Count > 0)
                        {
                            // The ascending sort by Days is what the bracket lookups in the loader
                            // and in SelectedCommand depend on; profiles with no Days sort first
                            // and count as 0 days.
                            DiscountProfileItems = items.OrderBy(x => x.Days).ToList();
                        }
                    }
                    catch (Exception)
                    {

                    }
                    await Outstandings.LoadMoreAsync();
                    // The bill overlay is opened only after the first page has been requested.
                    IsOutstandingVisible = true;
                });
            }
        }

        string selectedBills;
        public string SelectedBills
        {
            get { return selectedBills; }
            set
            {
                if (value == selectedBills)
                    return;

                selectedBills = value;
                OnPropertyChanged(nameof(SelectedBills));
                // The title depends on SelectedBills, so its change is raised along with it.
                OnPropertyChanged(nameof(SelectBillsTitle));
            }
        }
        public string SelectBillsTitle
        {
            get
            {
                // Shows the prompt only while no bills are chosen; once a list is chosen the title
                // goes blank so the list itself is shown.
                if (string.IsNullOrEmpty(SelectedBills))
                    return "Select Bills";

                return string.Empty;
            }
        }

        string bank;
        public string Bank
        {
            get { return bank; }
            set
            {
                if (value == bank)
                    return;

                bank = value;
                OnPropertyChanged(nameof(Bank));
            }
        }

        string chequeNumber;
        public string ChequeNumber
        {
            get { return chequeNumber; }
            set
            {
                if (value == chequeNumber)
                    return;

                chequeNumber = value;
                OnPropertyChanged(nameof(ChequeNumber));
            }
        }

        double amount;
        public double Amount
        {
            get { return amount; }
            set
            {
                if (value == amount)
                    return;

                amount = value;
                OnPropertyChanged(nameof(Amount));
            }
        }

        double totalToPay;
        public double TotalToPay
        {
            get { return totalToPay; }
            set
            {
                if (value == totalToPay)
                    return;

                totalToPay = value;
                OnPropertyChanged(nameof(TotalToPay));
            }
        }
        double discountAmount;
        public double DiscountAmount
        {
            get { return discountAmount; }
            set
            {
                if (value == discountAmount)
                    return;

                discountAmount = value;
                OnPropertyChanged(nameof(DiscountAmount));
            }
        }

        /// <summary>
        /// Bill numbers to tick as bills load; while non-empty the loader also asks for up to 999
        /// bills per call.
        /// </summary>
        List<string> documents;
        public List<string> Documents
        {
            get { return documents; }
            set
            {
                if (value == documents)
                    return;

                documents = value;
                OnPropertyChanged(nameof(Documents));
            }
        }

        /// <summary>
        /// Set only after sorting by Days ascending, an order the bracket lookups depend on.
        /// </summary>
        List<DiscountProfileItems> discountProfileItems;
        public List<DiscountProfileItems> DiscountProfileItems
        {
            get { return discountProfileItems; }
            set
            {
                if (value == discountProfileItems)
                    return;

                discountProfileItems = value;
                OnPropertyChanged(nameof(DiscountProfileItems));
            }
        }

        #region ActionCommand
        public const string ActionCommandPropertyName = "ActionCommand";
        Command actionCommand;
        public Command ActionCommand
        {
            get
            {
                // Built once on first read, so bindings always get the same command instance.
                return actionCommand ?? (actionCommand = new Command(async (action) => await ExecuteActionCommand(action)));
            }
        }
        protected async Task ExecuteActionCommand(object o)
        {
            await Task.Delay(100);

            var action = o as string;
            if (string.IsNullOrEmpty(action))
                return;

            // Actions are lowercased before comparison, so "SelectBills" and "selectbills" behave
            // alike.
            action = action.ToLowerInvariant();

            if (action.Equals("selectcompanion"))
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // The Companions page receives the completion source and this code waits until
                    // that page sets a result; a null result leaves the current customer in place.
                    var tcs = new TaskCompletionSource<Companion>();
                    var pageType = typeof(Pages.Companions);
                    var companionPage = RootPage.PageForType(pageType, new object[] { tcs });
                    companionPage.Title = "Select Companion";

                    await page.Navigation.PushAsync(companionPage);

                    var result = await tcs.Task;
                    if (result != null)
                    {
                        SelectedCompanion = result;
                    }
                });
                return;
            }

            if (action.Equals("selectbills"))
            {
                // Reopens the bill overlay over the bills already loaded, without fetching again.
                Device.BeginInvokeOnMainThread(() =>
                {
                    IsOutstandingVisible = true;
                });
                return;
            }

            if (action.Equals("updatebills"))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    CrossHUD.Current.Show("Updating...");

                    // Joins the ticked bill numbers as "A, B, C"; with none ticked the result is
                    // an empty string, which brings back the "Select Bills" title.
                    var selectedBills = new StringBuilder();
                    var selectedOutstandings = Outstandings.Where(x => x.Selected).ToList();
                    foreach (var item in selectedOutstandings)
                    {
                        if (selectedBills.Length > 0)
                            selectedBills.Append(", ");

                        selectedBills.Append(item.DocumentNumber);
                    }
                    SelectedBills = selectedBills.ToString();

                    CrossHUD.Current.Dismiss();


                    // Closes the overlay once the chosen bills are stored.
                    IsOutstandingVisible = false;
                });
                return;
            }

            if (action.Equals("update"))
            {
                // The progress indicator goes up before the checks, and each failed check throws
                // into the catch below, so missing input is reported through the same alert as a
                // server failure.
                CrossHUD.Current.Show("Updating...");

                try
                {
                    if (SelectedPaymentMode == null)
                    {
                        throw new Exception("Select Mode Of Payment!");
                    }

                    // The placeholder "Select Customer" has no code, so it counts as no customer.
                    if (SelectedCompanion == null || string.IsNullOrEmpty(SelectedCompanion.CompanionCode))
                    {
                        throw new Exception("Select Customer!");
                    }

                    if (Amount == 0)
                    {
                        throw new Exception("Amount is Required!");
                    }

                    var receiptModels = new List<BankPayment>();

                    // One receipt with a fresh Guid and today's date; AgainstOf carries the
                    // comma-separated bill list and stays null if no bills were ever chosen.
                    BankPayment model = new BankPayment
                    {
                        UniqueId = Guid.NewGuid(),
                        Date = DateTime.Today,
                        BuyerId = SelectedCompanion.CompanionCode,
                        ModeOfPayment = SelectedPaymentMode.Value,
                        AgainstOf = SelectedBills,
                        Bank = Bank,
                        ChequeNumber = ChequeNumber,
                        Amount = Amount,
                    };
                    receiptModels.Add(model);

                    // A refusal from the server throws, so it is shown below instead of success.
                    await PaymentApi.UpdateManualReceipts(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, receiptModels);

                    // On success the user is told and the page is popped, returning to the screen
                    // that pushed it.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await page.DisplayAlert("Information", "Receipt updated successful!", "Ok");
                        await page.Navigation.PopAsync();
                    });


                }
                catch (Exception ex)
                {
                    CrossHUD.Current.Dismiss();

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        page.DisplayAlert("Exception", $"Error Updating Receipt. Exception: {ex.Message}", "Ok");
                    });
                }
                CrossHUD.Current.Dismiss();
            }
        }
        #endregion

        #region SelectedCommand
        public const string SelectedCommandPropertyName = "SelectedCommand";
        Command selectedCommand;
        public Command SelectedCommand
        {
            get
            {
                return selectedCommand ?? (selectedCommand = new Command(async (action) => await ExecuteSelectedCommand(action)));
            }
        }
        /// <summary>
        /// Recomputes the totals from scratch over every ticked bill in Outstandings, so ticking or
        /// unticking never leaves stale sums.
        /// </summary>
        protected async Task ExecuteSelectedCommand(object o)
        {
            await Task.Delay(100);

            // Reset before summing so repeated runs do not add onto earlier totals.
            TotalToPay = 0;
            DiscountAmount = 0;
            var selectedOutstandings = Outstandings.Where(x => x.Selected).ToList();
            foreach (var item in selectedOutstandings)
            {
                TotalToPay += item.PendingAmount ?? 0;

                if (DiscountProfileItems != null && DiscountProfileItems.Count > 0)
                {
                    // Undated bills add to TotalToPay but get no discount here.
                    if (item.DocumentDate.HasValue)
                    {
                        var days = (DateTime.Today - item.DocumentDate.Value.Date).TotalDays;
                        var discountProfile = DiscountProfileItems.Where(x => (x.Days ?? 0) >= days).FirstOrDefault();
                        if (discountProfile != null)
                        {
                            // Discount is the pending amount times the bracket's percentage,
                            // rounded to 2 places: 1000 at 2% gives 20.00.
                            item.DiscountAmount = Math.Round((item.PendingAmount ?? 0) * (discountProfile.Discount ?? 0) / 100, 2);
                            DiscountAmount += (item.DiscountAmount ?? 0); 
                        }
                    }
                }
            }

            // Amount is what is left to collect, such as 1000 − 20 = 980, and it replaces any
            // amount typed in before; the fields hold the values just set through the properties.
            Amount = totalToPay - discountAmount;
        }
        #endregion

        /// <summary>
        /// While the bill overlay is open a back press only closes it and returns true; otherwise
        /// it returns false and the page is left alone.
        /// </summary>
        public bool OnBackButtonPressed()
        {
            if (IsOutstandingVisible)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    IsOutstandingVisible = false;
                });
                return true;
            }
            return false;
        }
    }
    /// <summary>
    /// A payment mode for the picker: Name is what the user sees and Value is sent as the receipt's
    /// ModeOfPayment.
    /// </summary>
    public class PaymentMode
    {
        public string Name { get; set; }
        public int Value { get; set; }
    }
}
