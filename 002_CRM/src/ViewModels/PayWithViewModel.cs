/*
 * Builds and runs a payment screen for paying one companion. On construction it fetches bank
 * holidays, linked debit accounts and an encrypted per-companion receipt setup, and turns them
 * into PaymentOption rows, each with its own convenience fee and net amount. When a row is chosen,
 * ExecutePayNowCommand records the payment through PaymentApi along one of three paths: a device
 * UPI app, a bank debit that needs a password, or a hosted gateway whose hashed form data is
 * placed in PostData. The gateway key, salt and transaction id sit in static fields, so options
 * must load before a gateway payment starts. MoveBack and OnBackButtonPressed settle the optional
 * TaskCompletionSource with true or false for the caller.
 */
using CRM.CrossDevice;
using CRM.Helpers;
using CRM.Helpers.Models;
using CRM.Services;
using CRM.Services.Api;
using CRM.Shared.InfiniteScrolling;
using Microcharts;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CRM.ViewModels
{
    /// <summary>
    /// View model for the pay-with popup; implements IBackButtonSense so the hardware back key can
    /// first close the payout view before leaving the popup.
    /// </summary>
    public class PayWithViewModel : BindableObject, IBackButtonSense
    {
        #region Variables
        /// <summary>
        /// Optional completion handed in by the caller; set to true by MoveBack and false by a back
        /// press that leaves the popup. TrySetResult is used, so only the first outcome counts.
        /// </summary>
        TaskCompletionSource<bool> tcs;
        /// <summary>
        /// Invoices being paid, possibly null; only entries with Selected set become line items in
        /// the NACH and gateway requests.
        /// </summary>
        List<Outstanding> Outstandings;
        /// <summary>
        /// Hosting page, used for alerts, dialing and popping the popup.
        /// </summary>
        Page page;
        #endregion

        #region Cons

        /// <summary>
        /// Stores the amounts and companion, shows the option list with the companion details
        /// expanded, and schedules the option load rather than running it inline.
        /// </summary>
        public PayWithViewModel(Page page, Companion companion, double GrossToPay, double DiscountAmount, List<Outstanding> Outstandings = null, TaskCompletionSource<bool> tcs = null)
        {
            this.page = page;
            this.Outstandings = Outstandings;
            this.tcs = tcs;
            this.SelectedCompanion = companion;
            this.GrossToPay = GrossToPay;
            this.DiscountAmount = DiscountAmount;
            PayWithVisible = true;
            PayoutVisible = false;
            this.CompanionDetailVisible = true;

            // The options list is filled once through OnLoadMore, which gathers every row into a
            // local list and returns it in one batch.
            this.PaymentOptions = new InfiniteScrollCollection<PaymentOption>
            {
                OnLoadMore = async () =>
                {
                    List<PaymentOption> payments = new List<PaymentOption>();
                    // Stays null if the account fetch fails, which later suppresses the NACH rows
                    // while the gateway rows are still attempted.
                    List<PaymentAccount> nachAccounts = null;
                    List<BankHoliday> holidays = null;
                    try
                    {
                        // Holidays are fetched first because they decide the debit value date; if
                        // this call throws, the account call is skipped too and only an alert is
                        // shown.
                        holidays = await PaymentApi.BankHolidays(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, 0, 10);
                        nachAccounts = await PaymentApi.PaymentAccounts(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, "Payment", 0, 50);
                        // Only accounts whose status reads success, in any letter case, are
                        // offered for debit.
                        nachAccounts = nachAccounts.Where(x => x.Status.ToLower() == "success").ToList();
                    }
                    catch (Exception e)
                    {
                        Device.BeginInvokeOnMainThread(() => { page.DisplayAlert("PaymentAccounts", $"Unable to fetch NACH Bank Accounts\r\n\r\nException: {e.Message}\r\n\r\nPlease contact Support!", "Ok"); });
                    }

                    try
                    {
                        // The setup is requested for the selected companion's UserId, so the
                        // offered options depend on the payee.
                        var model = await PaymentApi.PaymentConfig(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, SelectedCompanion.UserId, "ReceiptSetup", false, 0, 500);
                        if (model != null)
                        {
                            // Key material comes from the SHA-256 hash string of the user's
                            // password. The last 32 characters become the key and the last 16 the
                            // vector, so the vector is the tail end of the key.
                            string fullEncKey = Utils.getHashSha256(CRMApp.User.Password);
                            string EncKey = fullEncKey.Substring(fullEncKey.Length - 32);
                            string EncVector = fullEncKey.Substring(fullEncKey.Length - 16);
                            Aes aes = new Aes(System.Text.Encoding.UTF8.GetBytes(EncKey), System.Text.Encoding.UTF8.GetBytes(EncVector));
                            // model.Data is decrypted from base64 and the resulting text is parsed
                            // as a JSON list of PaymentConfig entries.
                            var paymentConfig = JsonConvert.DeserializeObject<List<PaymentConfig>>(aes.DecryptFromBase64String(model.Data));
                            if (paymentConfig != null)
                            {
                                // NACH rows appear only when the setup has a NACH entry and at
                                // least one successful account exists.
                                if (paymentConfig.Where(x => x.PaymentOption.Equals("NACH", StringComparison.OrdinalIgnoreCase)).Any() && nachAccounts != null && nachAccounts.Any())
                                {
                                    // Starts the value date at tomorrow and moves it forward one
                                    // day at a time, skipping Sundays, days equal to NthOf with 2
                                    // or 4 and Saturday, and fetched holidays. Example: if
                                    // tomorrow is a skipped Saturday, Sunday is skipped too, and
                                    // if Monday is a listed holiday the date settles on Tuesday.
                                    DateTime valueDate = DateTime.Today.AddDays(1);
                                    while (true)
                                    {
                                        if (valueDate.DayOfWeek == DayOfWeek.Sunday) { valueDate = valueDate.AddDays(1); continue; }
                                        else if (valueDate == valueDate.NthOf(2, DayOfWeek.Saturday) || valueDate == valueDate.NthOf(4, DayOfWeek.Saturday)) { valueDate = valueDate.AddDays(1); continue; }
                                        else if (holidays != null && holidays.Where(x => x.Date == valueDate).Any()) { valueDate = valueDate.AddDays(1); continue; }
                                        else break;
                                    }
                                    // Every qualifying account gets its own row with the same
                                    // value date and no convenience fee.
                                    foreach (var item in nachAccounts)
                                    {
                                        // BankCode carries the account Id as text, which
                                        // ExecutePayNowCommand parses back with long.Parse;
                                        // AskPassword starts true so the row asks for the
                                        // password.
                                        payments.Add(new PaymentOption { ValueDate = valueDate, Title = $"Bank Account: {item.AccountNumber} of {item.Bank}", Description = $"Pay from your linked Bank Account, Zero convenience fee will be applied. Your account will be debited On: {valueDate:dd MMM yyyy}", Pg = "NACH", AskPassword = true, Password = string.Empty, BankCode = $"{item.Id.Value}", GrossToPay = GrossToPay, DiscountAmount = DiscountAmount, ConveniencePercentage = 0, ConvenienceAmount = 0, NetToPay = GrossToPay - DiscountAmount });
                                    }
                                }

                                if (paymentConfig.Where(x => x.PaymentOption.Equals("PaymentGateway", StringComparison.OrdinalIgnoreCase)).Any())
                                {
                                    // When several gateway entries exist, the first one is used.
                                    var gateway = paymentConfig.Where(x => x.PaymentOption.Equals("PaymentGateway", StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                                    // Key and salt go into static fields that GetPostString later
                                    // reads to build and hash the gateway form.
                                    PgKey = gateway.MERCHANTKEY;
                                    PgSalt = gateway.SALT;
                                    // A null provider counts as false. The flag picks upper-case
                                    // short codes (UPI, CC, DC, NB) or lower-case words (upi,
                                    // creditcard, debitcard, netbanking), and both styles are
                                    // accepted by ExecutePayNowCommand.
                                    bool payUMoney = gateway.PaymentProvider?.Equals("PayUMoney", StringComparison.OrdinalIgnoreCase) ?? false;

                                    double conveniencePercentage = 0;
                                    // Fees are computed as Math.Ceiling(net × percent) / 100,
                                    // which rounds up to the nearest hundredth; with a zero
                                    // percent the UPI fee is always 0.
                                    double convenienceAmount = Math.Ceiling((GrossToPay - DiscountAmount) * conveniencePercentage) / 100;
                                    payments.Add(new PaymentOption { Title = "UPI", Description = "Pay with your virtual payment account (UPI), Zero convenience fee will be charged.", Pg = payUMoney ? "UPI" : "upi", ServiceProvider = gateway.ServiceProvider, GrossToPay = GrossToPay, DiscountAmount = DiscountAmount, ConveniencePercentage = conveniencePercentage, ConvenienceAmount = convenienceAmount, NetToPay = GrossToPay - DiscountAmount });

                                    conveniencePercentage = 2;
                                    // Credit card fee at 2%. Example: net 1000 gives Ceiling(2000)
                                    // / 100 = 20, so NetToPay is 1020.
                                    convenienceAmount = Math.Ceiling((GrossToPay - DiscountAmount) * conveniencePercentage) / 100;
                                    payments.Add(new PaymentOption { Title = "Credit Card", Description = $"Pay with your Credit card, {conveniencePercentage}% convenience fee will be charged.", Pg = payUMoney ? "CC" : "creditcard", ServiceProvider = gateway.ServiceProvider, GrossToPay = GrossToPay, DiscountAmount = DiscountAmount, ConveniencePercentage = conveniencePercentage, ConvenienceAmount = convenienceAmount, NetToPay = GrossToPay - DiscountAmount + convenienceAmount });

                                    // Debit card rate is 0.9% above a net of 2000 and 0.4% at or
                                    // below it. Example: net 1234.56 × 0.4 = 493.824, which rounds
                                    // up to 494 and gives a fee of 4.94; net 2500 gives 22.50.
                                    conveniencePercentage = (GrossToPay - DiscountAmount) > 2000 ? 0.9 : 0.4;
                                    convenienceAmount = Math.Ceiling((GrossToPay - DiscountAmount) * conveniencePercentage) / 100;
                                    payments.Add(new PaymentOption { Title = "Debit Card", Description = $"Pay with your Debit card, {conveniencePercentage}% convenience fee will be charged.", Pg = payUMoney ? "DC" : "debitcard", ServiceProvider = gateway.ServiceProvider, GrossToPay = GrossToPay, DiscountAmount = DiscountAmount, ConveniencePercentage = conveniencePercentage, ConvenienceAmount = convenienceAmount, NetToPay = GrossToPay - DiscountAmount + convenienceAmount });

                                    conveniencePercentage = 1.8;
                                    // Net banking fee at 1.8%. Example: net 1000 gives 1800 / 100
                                    // = 18.
                                    convenienceAmount = Math.Ceiling((GrossToPay - DiscountAmount) * conveniencePercentage) / 100;
                                    payments.Add(new PaymentOption { Title = "Net Banking", Description = $"Pay from your Net banking, {conveniencePercentage}% convenience fee will be charged.", Pg = payUMoney ? "NB" : "netbanking", ServiceProvider = gateway.ServiceProvider, GrossToPay = GrossToPay, DiscountAmount = DiscountAmount, ConveniencePercentage = conveniencePercentage, ConvenienceAmount = convenienceAmount, NetToPay = GrossToPay - DiscountAmount + convenienceAmount });
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Device.BeginInvokeOnMainThread(() => { page.DisplayAlert("PaymentAccounts", $"Unable to fetch Payment Gateways\r\n\r\nException: {e.Message}\r\n\r\nPlease contact Support!", "Ok"); });
                    }
                    // Whatever was collected is returned; a failed setup fetch still returns any
                    // rows built before it, or an empty list.
                    return payments;
                },
                OnCanLoadMore = () =>
                {
                    // Defers to the collection's own ShouldLoadMore state.
                    return PaymentOptions.ShouldLoadMore;
                },
                OnAfterLoadMore = () =>
                {
                    // An empty result tells the user no option is available and closes the popup
                    // through MoveBack, completing the caller's task with true.
                    if (PaymentOptions == null || PaymentOptions.Count == 0)
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await page.DisplayAlert("Payment Options", $"No Payment options available for you at this time, Please try after some-times or contact Support!", "Ok");
                            await MoveBack();
                        });
                    }
                }
            };

            // The load runs after the constructor returns, so PaymentOptions is already assigned
            // when its callbacks read it. It is marshalled to the main thread because it shows the
            // HUD and updates bound state.
            Task.Delay(100).ContinueWith(_ =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    CrossHUD.Current.Show("Fetching Payment Methods...");
                    await PaymentOptions.LoadMoreAsync();
                    CrossHUD.Current.Dismiss();
                });
            });
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Filled only by the deferred load in the constructor.
        /// </summary>
        public InfiniteScrollCollection<PaymentOption> PaymentOptions { get; private set; }
        double grossToPay;
        public double GrossToPay
        {
            get { return grossToPay; }
            set
            {
                if (value != grossToPay)
                {
                    grossToPay = value;
                    OnPropertyChanged("GrossToPay");
                }
            }
        }

        double discountPercentage;
        public double DiscountPercentage
        {
            get { return discountPercentage; }
            set
            {
                if (value != discountPercentage)
                {
                    discountPercentage = value;
                    OnPropertyChanged("DiscountPercentage");
                }
            }
        }

        double discountAmount;
        public double DiscountAmount
        {
            get { return discountAmount; }
            set
            {
                if (value != discountAmount)
                {
                    discountAmount = value;
                    OnPropertyChanged("discountAmount");
                }
            }
        }

        double netToPay;
        public double NetToPay
        {
            get { return netToPay; }
            set
            {
                if (value != netToPay)
                {
                    netToPay = value;
                    OnPropertyChanged("NetToPay");
                }
            }
        }

        string pg;
        public string Pg
        {
            get { return pg; }
            set
            {
                if (value != pg)
                {
                    pg = value;
                    OnPropertyChanged("Pg");
                }
            }
        }

        string serviceProvider;
        public string ServiceProvider
        {
            get { return serviceProvider; }
            set
            {
                if (value != serviceProvider)
                {
                    serviceProvider = value;
                    OnPropertyChanged("ServiceProvider");
                }
            }
        }

        double amount;
        public double Amount
        {
            get
            {
                return amount;
            }
            set
            {
                if (value != amount)
                {
                    amount = value;
                    OnPropertyChanged(nameof(Amount));
                }
            }
        }

        string password;
        public string Password
        {
            get
            {
                return password;
            }
            set
            {
                if (value != password)
                {
                    password = value;
                    OnPropertyChanged(nameof(Password));
                }
            }
        }

        string otp;
        public string OTP
        {
            get
            {
                return otp;
            }
            set
            {
                if (value != otp)
                {
                    otp = value;
                    OnPropertyChanged(nameof(OTP));
                }
            }
        }

        /// <summary>
        /// Checked by IsValidPayment along with OTP whenever OtpPending is false.
        /// </summary>
        Guid? tranUniqueId;
        public Guid? TranUniqueId
        {
            get
            {
                return tranUniqueId;
            }
            set
            {
                if (value != tranUniqueId)
                {
                    tranUniqueId = value;
                    OnPropertyChanged(nameof(TranUniqueId));
                }
            }
        }

        bool otpPending;
        public bool OtpPending
        {
            get
            {
                return otpPending;
            }
            set
            {
                if (value != otpPending)
                {
                    otpPending = value;
                    OnPropertyChanged(nameof(OtpPending));
                }
            }
        }

        /// <summary>
        /// PayWithVisible and PayoutVisible are switched together: the gateway branch of
        /// ExecutePayNowCommand shows the payout view, and OnBackButtonPressed shows the option
        /// list again.
        /// </summary>
        bool payWithVisible;
        public bool PayWithVisible
        {
            get { return payWithVisible; }
            set
            {
                if (value != payWithVisible)
                {
                    payWithVisible = value;
                    OnPropertyChanged(nameof(PayWithVisible));
                }
            }
        }

        bool payoutVisible;
        public bool PayoutVisible
        {
            get { return payoutVisible; }
            set
            {
                if (value != payoutVisible)
                {
                    payoutVisible = value;
                    OnPropertyChanged(nameof(PayoutVisible));
                }
            }
        }

        bool companionDetailVisible;
        public bool CompanionDetailVisible
        {
            get { return companionDetailVisible; }
            set
            {
                if (value != companionDetailVisible)
                {
                    companionDetailVisible = value;
                    // CompanionDetailImage is derived from this flag, so its change is raised here
                    // too, keeping the arrow image in step with the panel.
                    OnPropertyChanged(nameof(CompanionDetailVisible));
                    OnPropertyChanged(nameof(CompanionDetailImage));
                }
            }
        }

        /// <summary>
        /// Returns the up arrow while the details panel is open and the down arrow while it is
        /// closed.
        /// </summary>
        public string CompanionDetailImage
        {
            get
            {
                if (CompanionDetailVisible) return "Up.png";
                return "Down.png";
            }
        }

        #endregion

        #region Commands

        #region ToggleDetail
        Command toggleDetailCommand;
        public const string ToggleDetailCommandPropertyName = "ToggleDetailCommand";
        /// <summary>
        /// Created lazily on first read and cached; CanExecute is always true.
        /// </summary>
        public Command ToggleDetailCommand
        {
            get
            {
                return toggleDetailCommand
                   ?? (toggleDetailCommand = new Command(
                       async (o) => { await ExecuteToggleDetailCommand(o); },
                       (o) => true));
            }
        }

        protected async Task ExecuteToggleDetailCommand(object o)
        {
            await Task.Delay(10);
            // Flips the companion panel, which also refreshes the arrow through the setter.
            CompanionDetailVisible = !CompanionDetailVisible;
        }
        #endregion

        #region Card
        Companion selectedCompanion;
        public Companion SelectedCompanion
        {
            get { return selectedCompanion; }
            set
            {
                if (value != selectedCompanion)
                {
                    selectedCompanion = value;
                    OnPropertyChanged(nameof(SelectedCompanion));
                }
            }
        }
        #endregion

        #region DialCommand
        Command dialCommand;
        public const string DialCommandPropertyName = "DialCommand";
        public Command DialCommand
        {
            get
            {
                return dialCommand
                   ?? (dialCommand = new Command(
                       async (o) => { await ExecuteDialCommand(o); },
                       (o) => true));
            }
        }

        protected async Task ExecuteDialCommand(object o)
        {
            // The command parameter must be a Companion; any other value does nothing.
            var companion = o as Companion;
            if (companion != null)
            {
                await Utils.DialCall(page, companion.Name, companion.Cell, companion.Phone);
            }
        }
        #endregion

        #region RefreshCommand
        Command refreshCommand;
        public const string RefreshCommandPropertyName = "RefreshCommand";
        public Command RefreshCommand
        {
            get
            {
                return refreshCommand
                   ?? (refreshCommand = new Command(
                       async () => { await ExecuteRefreshCommand(); },
                       () => true));
            }
        }

        protected async Task ExecuteRefreshCommand()
        {
            await Task.Delay(10);
        }
        #endregion

        #region ActionCommand
        Command actionCommand;
        public const string ActionCommandPropertyName = "ActionCommand";
        public Command ActionCommand
        {
            get
            {
                return actionCommand
                   ?? (actionCommand = new Command(
                       async (action) => { await ExecuteActionCommand(action); },
                       (action) => true));
            }
        }

        protected async Task ExecuteActionCommand(object o)
        {
            await Task.Delay(100);
            var action = o as string;
        }
        #endregion

        #region PayNow
        string postData;
        /// <summary>
        /// Holds the gateway form body built by GetPostString once a gateway payment has been
        /// recorded.
        /// </summary>
        public string PostData
        {
            get
            {
                return postData;
            }
            set
            {
                if (value != postData)
                {
                    postData = value;
                    OnPropertyChanged(nameof(PostData));
                }
            }
        }

        Command payNowCommand;
        public const string PayNowCommandPropertyName = "PayNowCommand";
        public Command PayNowCommand
        {
            get
            {
                return payNowCommand
                    ?? (payNowCommand = new Command(
                        async (action) => { await ExecutePayNowCommand(action); },
                        (action) => true));
            }
        }

        /// <summary>
        /// Routes the chosen option by its Pg code. The upiapp code opens a device UPI app, nach
        /// records a bank debit, and the listed gateway codes record the payment and then build
        /// PostData. Any other code only shows and hides the HUD.
        /// </summary>
        protected async Task ExecutePayNowCommand(object o)
        {
            await Task.Delay(10);
            CrossHUD.Current.Show("Processing...");

            PaymentOption paymentOption = o as PaymentOption;
            if (paymentOption == null)
            {
                return;
            }

            // Null codes become empty strings so the Equals and ToLower calls below cannot meet a
            // null.
            Pg = paymentOption.Pg ?? string.Empty;
            ServiceProvider = paymentOption.ServiceProvider ?? string.Empty;
            NetToPay = paymentOption.NetToPay;
            // Matched against Pg.ToLower(), so both code styles from the option load are accepted.
            var supportedPaymemtOptions = new List<string> { "upi", "nb", "netbanking", "creditcard", "cc", "debitcard", "dc" };
            if (Pg.Equals("upiapp", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    // The UPI app path records the full gross amount with status Unverified before
                    // the app is opened; line items and discount are not sent.
                    var item = new AppPayment { BuyerId = CRMApp.User.Username, SupplierId = SelectedCompanion.UserId, PaymentDate = DateTime.Today, PaymentAmount = GrossToPay, Status = "Unverified" };
                    var payments = new List<AppPayment>();
                    payments.Add(item);
                    await PaymentApi.UpdatePayments(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, "UPIApp", payments);

                    // The platform supplies the UPI service through DependencyService; without it
                    // the payment stops after it has already been recorded.
                    IUPIPayment upiPayment = DependencyService.Get<IUPIPayment>();
                    if (upiPayment == null)
                    {
                        CrossHUD.Current.Dismiss();
                        Device.BeginInvokeOnMainThread(() => { page.DisplayAlert("UPI Pay", $"Unable to Initialize Payment Service!", "Ok"); });
                        return;
                    }

                    // Builds a short reference from the clock. Example: ticks ending in 1234567
                    // give txn1234567.
                    string txnId = $"{DateTime.Now.Ticks}";
                    txnId = $"txn{txnId.Substring(txnId.Length - 7)}";
                    string vpa = SelectedCompanion.VPA;
                    // With no VPA but an account number, a virtual address is formed from the
                    // account number and IFSC code.
                    if (string.IsNullOrWhiteSpace(vpa) && !string.IsNullOrWhiteSpace(SelectedCompanion.AccountNumber))
                        vpa = $"{SelectedCompanion.AccountNumber}@{SelectedCompanion.IFSCCode}.ifsc.npci";

                    // The HUD is hidden before the external app opens so it does not sit over the
                    // app's result.
                    CrossHUD.Current.Dismiss();

                    // The UPI app is asked for NetToPay, while the recorded payment above uses
                    // GrossToPay.
                    var upiResp = await upiPayment.RequestUPIPayment(vpa, SelectedCompanion.Name, "", NetToPay, txnId);
                    if (upiResp == null)
                    {
                        CrossHUD.Current.Dismiss();
                        Device.BeginInvokeOnMainThread(() => { page.DisplayAlert("Payment Request", $"Payment Response Unknown", "Ok"); });
                        return;
                    }
                    else
                    {
                        // The reply is read as &-separated key=value pairs; a part with no '='
                        // maps to itself, and a repeated key throws, which lands in the catch
                        // below.
                        var kvp = upiResp.Split('&').Select(s => s.Split('=')).ToDictionary(s => s.First(), s => s.Last());
                        if (kvp["Status"] == null)
                        {
                            Device.BeginInvokeOnMainThread(() => { page.DisplayAlert("Payment Request", $"Payment Response Unknown", "Ok"); });
                        }
                        else
                        {
                            Device.BeginInvokeOnMainThread(() => { page.DisplayAlert("Payment Request", $"Payment Response: {kvp["Status"]}", "Ok"); });
                        }
                        // Whatever status comes back, the popup is closed and the caller's task
                        // completes with true.
                        await MoveBack();
                    }
                }
                catch (Exception e)
                {
                    Device.BeginInvokeOnMainThread(() => { page.DisplayAlert("UPI App Payment", $"Exception: {e.Message}\r\n\r\nPlease try after some-times or contact Support!", "Ok"); });
                }
                CrossHUD.Current.Dismiss();
                return;
            }
            else if (Pg.Equals("nach", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    // The bank debit uses the value date computed during loading and sends the
                    // gross, discount and net amounts; its fee fields are zero for NACH rows.
                    var item = new AppPayment { BuyerId = CRMApp.User.Username, SupplierId = SelectedCompanion.UserId, PaymentDate = paymentOption.ValueDate, PaymentAmount = GrossToPay - DiscountAmount, GrossAmount = GrossToPay, DiscountAmount = DiscountAmount, ConveniencePerc = paymentOption.ConveniencePercentage, ConvenienceAmount = paymentOption.ConvenienceAmount };
                    if (Outstandings != null && Outstandings.Count > 0)
                    {
                        item.Items = new List<AppPaymentItem>();
                        // Each selected invoice becomes one item. Example: pending 1000 with
                        // discount amount 20 gives a gross of 1000 and a payment of 980; null
                        // values count as 0.
                        foreach (var os in Outstandings)
                        {
                            if (os.Selected)
                            {
                                var paymentItem = new AppPaymentItem();
                                paymentItem.DocumentNumber = os.DocumentNumber;
                                paymentItem.DocumentDate = os.DocumentDate;
                                paymentItem.Amount = os.Amount.GetValueOrDefault();
                                paymentItem.PendingAmount = os.PendingAmount.GetValueOrDefault();
                                paymentItem.GrossAmount = os.PendingAmount.GetValueOrDefault();
                                paymentItem.DiscountPerc = os.Discount.GetValueOrDefault();
                                paymentItem.DiscountAmount = os.DiscountAmount.GetValueOrDefault();
                                paymentItem.PaymentAmount = os.PendingAmount.GetValueOrDefault() - os.DiscountAmount.GetValueOrDefault();
                                item.Items.Add(paymentItem);
                            }
                        }
                    }
                    var payments = new List<AppPayment>();
                    payments.Add(item);
                    // Sends the password typed into the row and the account Id parsed from
                    // BankCode; a non-numeric BankCode throws into the catch.
                    var model = await PaymentApi.UpdatePayments(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, "NACH", payments, paymentOption.Password, long.Parse(paymentOption.BankCode));
                    if (model == null)
                    {
                        CrossHUD.Current.Dismiss();
                        Device.BeginInvokeOnMainThread(() => { page.DisplayAlert("ECS Payment", $"Unexpected response from Server.\r\n\r\nPlease try after some-times or contact Support!", "Ok"); });
                        return;
                    }
                    // The reply is read as a JSON list of AppPayment, and only its first entry's
                    // transaction id and date are shown.
                    payments = JsonConvert.DeserializeObject<List<AppPayment>>(model.Data);
                    if (payments == null || payments.Count == 0)
                    {
                        CrossHUD.Current.Dismiss();
                        Device.BeginInvokeOnMainThread(() => { page.DisplayAlert("ECS Payment", $"Unexpected response from Server.\r\n\r\nPlease try after some-times or contact Support!", "Ok"); });
                        return;
                    }
                    var txRef = payments.FirstOrDefault().TransationId;
                    var valueDate = payments.FirstOrDefault().PaymentDate;
                    CrossHUD.Current.Dismiss();
                    if (!string.IsNullOrEmpty(txRef))
                    {
                        Device.BeginInvokeOnMainThread(() => { page.DisplayAlert("ECS Payment", $"Your ECS payment request successful, Transaction Id is: {txRef} and will debit from you bank on: {valueDate:dd-MMM-yyyy}", "Ok"); });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() => { page.DisplayAlert("ECS Payment", $"Unexpected response from Server.\r\n\r\nPlease try after some-times or contact Support!", "Ok"); });
                    }
                    // The popup closes after any reply that reaches this point, even when the
                    // transaction id is empty.
                    await MoveBack();
                }
                catch (Exception e)
                {
                    CrossHUD.Current.Dismiss();
                    // An error message matching Password…Mismatch in any case resets the row's
                    // password prompt and keeps the popup open so the user can retry. Other errors
                    // only show the message.
                    if (passwordMismatch.IsMatch(e.Message))
                    {
                        paymentOption.AskPassword = true;
                        paymentOption.Password = string.Empty;
                        paymentOption.OnPropertyChanged("AskPassword");
                        paymentOption.OnPropertyChanged("Password");
                        Device.BeginInvokeOnMainThread(() => { page.DisplayAlert("ECS Payment", $"Password Mismatch!", "Ok"); });
                        return;
                    }
                    Device.BeginInvokeOnMainThread(() => { page.DisplayAlert("ECS Payment", $"Exception: {e.Message}\r\n\r\nPlease try after some-times or contact Support!", "Ok"); });
                }
                return;
            }
            else if (supportedPaymemtOptions.Contains(Pg.ToLower()))
            {
                try
                {
                    // Usernames and companion ids in this list are charged a net of 1 on the
                    // gateway path.
                    List<string> demoUsers = new List<string> { "demouser1", "demouser2", "demouser3", "demouser4" };
                    // The gateway path dates the payment tomorrow and sends the same amounts and
                    // selected items as the NACH path.
                    var item = new AppPayment { BuyerId = CRMApp.User.Username, SupplierId = SelectedCompanion.UserId, PaymentDate = DateTime.Today.AddDays(1), PaymentAmount = GrossToPay - DiscountAmount, GrossAmount = GrossToPay, DiscountAmount = DiscountAmount, ConveniencePerc = paymentOption.ConveniencePercentage, ConvenienceAmount = paymentOption.ConvenienceAmount };
                    if (Outstandings != null && Outstandings.Count > 0)
                    {
                        item.Items = new List<AppPaymentItem>();
                        foreach (var os in Outstandings)
                        {
                            if (os.Selected)
                            {
                                var paymentItem = new AppPaymentItem();
                                paymentItem.DocumentNumber = os.DocumentNumber;
                                paymentItem.DocumentDate = os.DocumentDate;
                                paymentItem.Amount = os.Amount.GetValueOrDefault();
                                paymentItem.PendingAmount = os.PendingAmount.GetValueOrDefault();
                                paymentItem.GrossAmount = os.PendingAmount.GetValueOrDefault();
                                paymentItem.DiscountPerc = os.Discount.GetValueOrDefault();
                                paymentItem.DiscountAmount = os.DiscountAmount.GetValueOrDefault();
                                paymentItem.PaymentAmount = os.PendingAmount.GetValueOrDefault() - os.DiscountAmount.GetValueOrDefault();
                                item.Items.Add(paymentItem);
                            }
                        }
                    }
                    var payments = new List<AppPayment>();
                    payments.Add(item);
                    var model = await PaymentApi.UpdatePayments(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, "PG", payments);
                    if (model == null)
                    {
                        CrossHUD.Current.Dismiss();
                        Device.BeginInvokeOnMainThread(() => { page.DisplayAlert(Pg.ToUpper(), $"Unexpected response from Server.\r\n\r\nPlease try after some-times or contact Support!", "Ok"); });
                        return;
                    }
                    payments = JsonConvert.DeserializeObject<List<AppPayment>>(model.Data);
                    if (payments == null || payments.Count == 0)
                    {
                        CrossHUD.Current.Dismiss();
                        Device.BeginInvokeOnMainThread(() => { page.DisplayAlert(Pg.ToUpper(), $"Unexpected response from Server.\r\n\r\nPlease try after some-times or contact Support!", "Ok"); });
                        return;
                    }
                    // The server-issued transaction id is stored in the static txId, which
                    // GetPostString uses for both the form and the hash.
                    txId = payments.FirstOrDefault().TransationId;
                    if (string.IsNullOrEmpty(txId))
                    {
                        CrossHUD.Current.Dismiss();
                        Device.BeginInvokeOnMainThread(() => { page.DisplayAlert($"{Pg.ToUpper()} Payment", $"Expected proper Transaction Id, Unexpected response from Server.\r\n\r\nPlease try after some-times or contact Support!", "Ok"); });
                        return;
                    }
                    // The username is matched in lower case, but the companion id is matched
                    // exactly as stored.
                    if (demoUsers.Contains(CRMApp.User.Username.ToLower()) || demoUsers.Contains(SelectedCompanion.UserId))
                    {
                        NetToPay = 1;
                    }
                    // Switches the screen from the option list to the payout view before the form
                    // body is published.
                    PayWithVisible = false;
                    PayoutVisible = true;
                    CrossHUD.Current.Dismiss();
                    // PostData is set last, after NetToPay has its final value, so the hash covers
                    // the amount that is charged.
                    PostData = GetPostString();
                }
                catch (Exception e)
                {
                    CrossHUD.Current.Dismiss();
                    Device.BeginInvokeOnMainThread(() => { page.DisplayAlert($"{Pg.ToUpper()} Payment", $"Exception: {e.Message}\r\n\r\nPlease try after some-times or contact Support!", "Ok"); });
                }
            }
            // All paths that do not return early end here and hide the HUD.
            CrossHUD.Current.Dismiss();
        }

        Command navigatingCommand;
        public const string NavigatingCommandPropertyName = "NavigatingCommand";
        public Command NavigatingCommand
        {
            get
            {
                return navigatingCommand
                   ?? (navigatingCommand = new Command(
                       async (action) => { await ExecuteNavigatingCommand(action); },
                       (action) => true));
            }
        }

        protected async Task ExecuteNavigatingCommand(object o)
        {
            await Task.Delay(100);
            var url = o as string;
            // The URL must equal the success or failure address exactly; any other URL, including
            // one with extra query text, is ignored.
            if (url == SUCCESS_URL)
            {
                await page.DisplayAlert("Success", "You payment succeed, Thank you", "OK");
            }
            else if (url == FAILED_URL)
            {
                await page.DisplayAlert("Failed", "Your payment failed", "OK");
            }
        }

        Command navigatedCommand;
        public const string NavigatedCommandPropertyName = "NavigatedCommand";
        public Command NavigatedCommand
        {
            get
            {
                return navigatedCommand
                   ?? (navigatedCommand = new Command(
                       async (action) => { await ExecuteNavigatedCommand(action); },
                       (action) => true));
            }
        }

        protected async Task ExecuteNavigatedCommand(object o)
        {
            await Task.Delay(100);
            var url = o as string;
            // Only a completed navigation to the success address closes the popup; a failure just
            // shows an alert and leaves the payout view open.
            if (url == SUCCESS_URL)
            {
                await page.DisplayAlert("Success", "You payment succeed, Thank you", "OK");
                await MoveBack();
            }
            else if (url == FAILED_URL)
            {
                await page.DisplayAlert("Failed", "Your payment failed", "OK");
            }
        }

        /// <summary>
        /// Builds the form body for the gateway from the static key and transaction id, NetToPay,
        /// the companion's name, email and phone, the two status URLs and the Pg code, then appends
        /// a SHA-512 hash and the service provider.
        /// </summary>
        string GetPostString()
        {
            StringBuilder hashSequence, postString;
            string hash;

            string key, txnId, amount, productInfo, firstName, email;

            key = PgKey;
            txnId = txId;
            amount = NetToPay.ToString();
            productInfo = "B2B Payment";
            firstName = SelectedCompanion.Name;
            email = SelectedCompanion.Email;
            var phone = SelectedCompanion.Cell;
            // A fixed default replaces a missing email, and it is used both in the form and in the
            // hash so the two agree.
            if (string.IsNullOrEmpty(email))
            {
                email = "b2b@shop.example";
            }
            if (string.IsNullOrEmpty(phone))
            {
                phone = "9999999999";
            }

            postString = new StringBuilder();
            postString.Append("key=");
            postString.Append(key);
            postString.Append("&");
            postString.Append("txnid=");
            postString.Append(txnId);
            postString.Append("&");
            postString.Append("amount=");
            postString.Append(amount);
            postString.Append("&");
            postString.Append("productinfo=");
            postString.Append(productInfo);
            postString.Append("&");
            postString.Append("firstname=");
            // Only the name and email are URL-escaped; the other values go in as they are.
            postString.Append(Uri.EscapeDataString(firstName ?? string.Empty));
            postString.Append("&");
            postString.Append("email=");
            postString.Append(Uri.EscapeDataString(email));
            postString.Append("&");
            postString.Append("phone=");
            postString.Append(phone);
            postString.Append("&");
            postString.Append("surl=");
            postString.Append(SUCCESS_URL);
            postString.Append("&");
            postString.Append("furl=");
            postString.Append(FAILED_URL);
            postString.Append("&");
            postString.Append("enforce_paymethod=");
            postString.Append(Pg);
            postString.Append("&");

            // The hash input is key|txnid|amount|productinfo|firstname|email, then eleven pipes
            // and the salt, built from unescaped values. The phone is not part of it.
            hashSequence = new StringBuilder();
            try
            {
                hashSequence.Append($"{PgKey}");
                hashSequence.Append("|");
                hashSequence.Append($"{txId}");
                hashSequence.Append("|");
                // Formatted the same way as the amount field in the form, so both strings match
                // under the current culture.
                hashSequence.Append($"{NetToPay}");
                hashSequence.Append("|");
                hashSequence.Append($"{productInfo}");
                hashSequence.Append("|");
                hashSequence.Append($"{firstName}");
                hashSequence.Append("|");
                hashSequence.Append($"{email}");
                hashSequence.Append("|||||||||||");
                hashSequence.Append($"{PgSalt}");

                // The upper-case hex digest is lowered before sending. If hashing throws, the hash
                // field is left out and the body goes on with service_provider.
                hash = GetHashString(hashSequence.ToString());
                postString.Append("hash=");
                postString.Append(hash.ToLower());
                postString.Append("&");
            }
            catch (Exception)
            {
            }

            // The body ends with service_provider and no trailing '&'.
            postString.Append("service_provider=");
            postString.Append(ServiceProvider);
            return postString.ToString();
        }

        /// <summary>
        /// Turns the SHA-512 digest into upper-case hex, two characters per byte, giving 128
        /// characters.
        /// </summary>
        public static string GetHashString(string inputString)
        {
            StringBuilder strHexString = new StringBuilder();
            foreach (byte b in GetHash(inputString))
            {
                strHexString.Append(b.ToString("X2"));
            }
            return strHexString.ToString();
        }

        public static byte[] GetHash(string inputString)
        {
            // Hashes the UTF-8 bytes of the input and disposes the algorithm after use.
            using (System.Security.Cryptography.HashAlgorithm sha512 = System.Security.Cryptography.SHA512.Create())
            {
                return sha512.ComputeHash(Encoding.UTF8.GetBytes(inputString));
            }
        }

        /// <summary>
        /// Blocks the calling thread for 200 ms and then hashes a random number joined to a clock
        /// value, keeping the first 20 hex characters.
        /// </summary>
        public string Generate()
        {
            long xtime = System.DateTime.Now.Ticks;
            Thread.Sleep(200);
            byte[] randomBytes = new byte[4];
            using (var rng = System.Security.Cryptography.RandomNumberGenerator.Create())
            {
                rng.GetBytes(randomBytes);
            }
            // Masking with int.MaxValue clears the sign bit, so the random part is never negative.
            int randomValue = BitConverter.ToInt32(randomBytes, 0) & int.MaxValue;
            // Division binds tighter than subtraction, so this is the current ticks minus one
            // thousandth of the starting ticks.
            return GetHashString(randomValue.ToString() + ((System.DateTime.Now.Ticks - xtime / 1000)).ToString()).Substring(0, 20);
        }

        /// <summary>
        /// Collects every failed check into ValidationResult, separated by line breaks, and returns
        /// false when any check fails.
        /// </summary>
        bool IsValidPayment()
        {
            ValidationResult = string.Empty;
            var validated = true;
            // The payee needs both an IFSC code and an account number.
            if (selectedCompanion == null || string.IsNullOrEmpty(selectedCompanion.IFSCCode) || string.IsNullOrEmpty(selectedCompanion.AccountNumber))
            {
                ValidationResult += (!string.IsNullOrEmpty(ValidationResult) ? "\r\n" : "") + "Payee Account Details are Incomplete, Please ask Payee to Update Bank Details!";
                validated = false;
            }
            if (Amount == 0)
            {
                ValidationResult += (!string.IsNullOrEmpty(ValidationResult) ? "\r\n" : "") + "Amount can't be Zero!";
                validated = false;
            }
            if (string.IsNullOrEmpty(Password))
            {
                ValidationResult += (!string.IsNullOrEmpty(ValidationResult) ? "\r\n" : "") + "Password can't be Blank!";
                validated = false;
            }
            // The OTP and transaction id are required only while OtpPending is false.
            if (!OtpPending && string.IsNullOrEmpty(OTP))
            {
                ValidationResult += (!string.IsNullOrEmpty(ValidationResult) ? "\r\n" : "") + "OTP can't be Blank!";
                validated = false;
            }
            if (!OtpPending && (TranUniqueId == null || TranUniqueId == Guid.Empty))
            {
                ValidationResult += (!string.IsNullOrEmpty(ValidationResult) ? "\r\n" : "") + "Invalid Transaction Id, Please go back and Re-initiate Transaction!";
                validated = false;
            }
            return validated;
        }
        #endregion
        #endregion

        /// <summary>
        /// Completes the caller's task with true before popping the popup. The pop is queued on the
        /// main thread and not awaited, so this returns before the popup has closed.
        /// </summary>
        private async Task<bool> MoveBack()
        {
            if (tcs != null)
                tcs.TrySetResult(true);
            Device.BeginInvokeOnMainThread(() =>
            {
                page.Navigation.PopPopupAsync();
            });
            return await Task.FromResult(true);
        }

        public bool OnBackButtonPressed()
        {
            // While the payout view is shown, a back press returns to the option list and is
            // consumed, and the popup stays open.
            if (PayoutVisible)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    PayoutVisible = false;
                    PayWithVisible = true;
                });
                return true;
            }
            // Otherwise the caller's task gets false, which is ignored if MoveBack already
            // completed it; returning false lets the back press proceed.
            if (tcs != null)
                tcs.TrySetResult(false);
            return false;
        }

        /// <summary>
        /// Matches server errors for a wrong debit password; Singleline lets the pattern span line
        /// breaks in the message.
        /// </summary>
        Regex passwordMismatch = new Regex("Password.*Mismatch", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        /// <summary>
        /// Written only by IsValidPayment.
        /// </summary>
        string ValidationResult = string.Empty;
        /// <summary>
        /// Sent to the gateway as surl and furl and compared exactly with navigation URLs in the
        /// navigation commands.
        /// </summary>
        static string SUCCESS_URL = "http://payments.example/paymentstatus?apptxst=success";
        static string FAILED_URL = "http://payments.example/paymentstatus?apptxst=failed";
        /// <summary>
        /// Static, so every instance shares the key and salt last set by an option load.
        /// </summary>
        static string PgKey = string.Empty;
        static string PgSalt = string.Empty;
        /// <summary>
        /// Static, set by the gateway branch of ExecutePayNowCommand just before GetPostString
        /// reads it.
        /// </summary>
        static string txId = string.Empty;
    }
}
