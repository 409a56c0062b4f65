/*
 * Backs the bank account forms: payment account setup, receipt account setup, and payment account
 * password reset. The constructor pre-fills bindable fields from the signed-in user, then
 * overrides them from a loaded PaymentAccount if one is given. All submissions go through
 * ActionCommand, which chooses a flow from the hosting page's type and a string action. Each flow
 * gathers every validation failure into one alert before calling PaymentApi with the user's
 * workspace credentials. Server replies then toggle panels, enable verification or password reset
 * mode, or close the popup via MoveBack.
 */
using CRM.CrossDevice;
using CRM.Helpers;
using CRM.Helpers.Models;
using CRM.Pages;
using CRM.Services;
using CRM.Services.Api;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CRM.ViewModels
{
    /// <summary>
    /// Every bindable property below raises PropertyChanged only when the new value differs from
    /// the stored one. For strings that compares content; for KeyValue and the lists it compares
    /// references, so assigning an equal-looking but separate instance still raises the event.
    /// </summary>
    public class BankAccountViewModel : BindableObject
    {
        /// <summary>
        /// The hosting page: its runtime type picks the branch in ExecuteActionCommand, and it is
        /// used for alerts and popup navigation.
        /// </summary>
        readonly Page page;
        /// <summary>
        /// The account being edited, or null for a new one. The receipt flow mutates it in place
        /// and can replace it with the server's copy. Both reset flows read its Id.
        /// </summary>
        PaymentAccount paymentAccount;
        /// <summary>
        /// Starts true so the details form shows first. A "Url" reply to a payment update flips it
        /// off and turns ValidateAccountVisible on.
        /// </summary>
        bool paymentDetailsVisible = true;
        bool validateAccountVisible;
        bool verifyEnabled;
        string url;
        bool isAgreed;
        string customerName;
        string customerMobile;
        string customerEmail;
        string bank;
        string accountNumber;
        string ifscCode;
        KeyValue accountType;
        List<KeyValue> accountTypes;
        double verificationAmount;
        /// <summary>
        /// Default of 1000000 equals the upper bound accepted by the payment validation, so an
        /// untouched new form passes that check.
        /// </summary>
        double maxLimit = 1000000;
        KeyValue validationMode;
        List<KeyValue> validationModes;
        string password;
        string rePassword;
        string otp;
        /// <summary>
        /// Set after a reset request succeeds, switching the reset page into its OTP and new
        /// password stage.
        /// </summary>
        bool passwordResetMode;
        readonly Regex _emailPattern = new(@"^(?("")("".+?""@)|(([0-9a-zA-Z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-zA-Z])@))(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-zA-Z][-\w]*[0-9a-zA-Z]\.)+[a-zA-Z]{2,6}))$", RegexOptions.Compiled);
        /// <summary>
        /// Exactly ten digits whose first digit is 5 to 9. For example, 9876543210 matches, while
        /// 4876543210 (first digit) and 98765 (length) do not.
        /// </summary>
        readonly Regex _mobilePattern = new(@"^[5-9][0-9]{9,9}$", RegexOptions.Compiled);
        readonly Regex _phonePattern = new(@"^0[0-9]{10,10}$", RegexOptions.Compiled);
        /// <summary>
        /// The page is required because every flow uses it. paymentAccount is optional, and leaving
        /// it null means the form starts from the user's profile data only.
        /// </summary>
        public BankAccountViewModel(Page page, PaymentAccount paymentAccount = null)
        {
            this.page = page;
            this.paymentAccount = paymentAccount;


            // Profile values are assigned first so a new account form is pre-filled. Any of them
            // may be null, and the form then starts empty for that field.
            CustomerName = CRMApp.User.Name;
            CustomerMobile = CRMApp.User.Mobile;
            CustomerEmail = CRMApp.User.Email;
            Bank = CRMApp.User.Bank;
            IFSCCode = CRMApp.User.IFSCCode;
            AccountNumber = CRMApp.User.AccountNumber;

            // A loaded account overwrites every profile value, including with null or empty values
            // it holds, because the setters store whatever differs.
            if (this.paymentAccount != null) {
                CustomerName = this.paymentAccount.CustomerName;
                CustomerMobile = this.paymentAccount.CustomerMobile;
                CustomerEmail = this.paymentAccount.CustomerEmailId;
                Bank = this.paymentAccount.Bank;
                IFSCCode = this.paymentAccount.IFSCCode;
                AccountNumber = this.paymentAccount.AccountNumber;

                // A null MaxAmount becomes 0 here, which the payment flow's MaxLimit check rejects
                // until the user enters a positive amount.
                MaxLimit = this.paymentAccount.MaxAmount.GetValueOrDefault();
                // Matches the stored code against the fixed list by Value, so "S" selects the
                // "Saving" entry. If nothing matches, null is assigned, and since the field is
                // still null the setter does nothing and the getter later falls back to the first
                // entry, "Current".
                AccountType = AccountTypes?.Where(x => x.Value == this.paymentAccount.AccountType)?.FirstOrDefault();
                // Same lookup for the validation mode: "Debit" selects "Debit Card", and an
                // unknown or null code falls back to the first entry, "Net Banking".
                ValidationMode = ValidationModes?.Where(x => x.Value == this.paymentAccount.ModeOfValidate)?.FirstOrDefault();
            }
        }

        /// <summary>
        /// Bound to the account details panel's visibility. It is the inverse of
        /// ValidateAccountVisible after a payment update returns a URL.
        /// </summary>
        public bool PaymentDetailsVisible
        {
            get => paymentDetailsVisible;
            set
            {
                if (value != paymentDetailsVisible)
                {
                    paymentDetailsVisible = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool ValidateAccountVisible
        {
            get => validateAccountVisible;
            set
            {
                if (value != validateAccountVisible)
                {
                    validateAccountVisible = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool VerifyEnabled
        {
            get => verifyEnabled;
            set
            {
                if (value != verifyEnabled)
                {
                    verifyEnabled = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Holds the message text from a payment update reply whose Action is "Url".
        /// </summary>
        public string Url
        {
            get => url;
            set
            {
                if (value != url)
                {
                    url = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool IsAgreed
        {
            get => isAgreed;
            set
            {
                if (value != isAgreed)
                {
                    isAgreed = value;
                    OnPropertyChanged();
                }
            }
        }

        public string CustomerName
        {
            get => customerName;
            set
            {
                if (value != customerName)
                {
                    customerName = value;
                    OnPropertyChanged();
                }
            }
        }

        public string CustomerMobile
        {
            get => customerMobile;
            set
            {
                if (value != customerMobile)
                {
                    customerMobile = value;
                    OnPropertyChanged();
                }
            }
        }

        public string CustomerEmail
        {
            get => customerEmail;
            set
            {
                if (value != customerEmail)
                {
                    customerEmail = value;
                    OnPropertyChanged();
                }
            }
        }

        public string Bank
        {
            get => bank;
            set
            {
                if (value != bank)
                {
                    bank = value;
                    OnPropertyChanged();
                }
            }
        }
        public string AccountNumber
        {
            get => accountNumber;
            set
            {
                if (value != accountNumber)
                {
                    accountNumber = value;
                    OnPropertyChanged();
                }
            }
        }
        public string IFSCCode
        {
            get => ifscCode;
            set
            {
                if (value != ifscCode)
                {
                    ifscCode = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// The getter lazily defaults to the first AccountTypes entry, so it is null only when
        /// AccountTypes yields an empty list. The "Invalid Account Type" checks depend on that.
        /// </summary>
        public KeyValue AccountType
        {
            get => accountType ?? (accountType = AccountTypes?.FirstOrDefault());
            set
            {
                if (value != accountType)
                {
                    accountType = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Built lazily with three fixed entries. Each Value is the code copied into
        /// PaymentAccount.AccountType. Assigning null makes the next read rebuild the default list.
        /// </summary>
        public List<KeyValue> AccountTypes
        {
            get {
                if (accountTypes == null)
                {
                    accountTypes = new List<KeyValue>();
                    accountTypes.Add(new KeyValue() { Name = "Current", Value = "C" });
                    accountTypes.Add(new KeyValue() { Name = "Saving", Value = "S" });
                    accountTypes.Add(new KeyValue() { Name = "Other", Value = "O" });
                }
                return accountTypes;
            }
            set
            {
                if (value != accountTypes)
                {
                    accountTypes = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Sent as the account's Amount only once VerifyEnabled is true, which happens after the
        /// server answers a receipt update with "IMPS".
        /// </summary>
        public double VerificationAmount {
            get => verificationAmount;
            set
            {
                if (value != verificationAmount)
                {
                    verificationAmount = value;
                    OnPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Checked only in the payment flow and must be within the range greater than 0 and up to
        /// 1000000. The receipt flow does not send it.
        /// </summary>
        public double MaxLimit {
            get => maxLimit;
            set
            {
                if (value != maxLimit)
                {
                    maxLimit = value;
                    OnPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Like AccountType, it falls back to the first entry of ValidationModes when unset, so the
        /// payment flow's null check fires only for an empty list.
        /// </summary>
        public KeyValue ValidationMode
        {
            get => validationMode ?? (validationMode = ValidationModes?.FirstOrDefault());
            set
            {
                if (value != validationMode)
                {
                    validationMode = value;
                    OnPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Lazily built list of three modes. The chosen Value becomes PaymentAccount.ModeOfValidate
        /// in the payment flow.
        /// </summary>
        public List<KeyValue> ValidationModes
        {
            get
            {
                if (validationModes == null)
                {
                    validationModes = new List<KeyValue>();
                    validationModes.Add(new KeyValue() { Name = "Net Banking", Value = "Net" });
                    validationModes.Add(new KeyValue() { Name = "Debit Card", Value = "Debit" });
                    validationModes.Add(new KeyValue() { Name = "Manual", Value = "Manual" });
                }
                return validationModes;
            }
            set
            {
                if (value != validationModes)
                {
                    validationModes = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Required and must equal RePassword in the payment setup and password update flows. The
        /// comparison is ordinal, so case differences fail the match.
        /// </summary>
        public string Password
        {
            get => password;
            set
            {
                if (value != password)
                {
                    password = value;
                    OnPropertyChanged();
                }
            }
        }
        public string RePassword
        {
            get => rePassword;
            set
            {
                if (value != rePassword)
                {
                    rePassword = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Passed to PaymentApi.ForgetPassword together with the new Password in the UpdatePassword
        /// flow. The initial reset request sends empty strings instead.
        /// </summary>
        public string OTP
        {
            get => otp;
            set
            {
                if (value != otp)
                {
                    otp = value;
                    OnPropertyChanged();
                }
            }
        }


        public bool PasswordResetMode
        {
            get => passwordResetMode;
            set
            {
                if (value != passwordResetMode)
                {
                    passwordResetMode = value;
                    OnPropertyChanged();
                }
            }
        }

        #region Commands
        public const string ToggleDetailCommandPropertyName = "ToggleDetailCommand";
        Command toggleDetailCommand;
        /// <summary>
        /// Created once on first access and reused, so bindings keep the same instance.
        /// </summary>
        public Command ToggleDetailCommand => toggleDetailCommand ??= new Command(async (object o) => await ExecuteToggleDetailCommand(o));
        protected async Task ExecuteToggleDetailCommand(object o)
        {
            // Completes after a 10 ms delay and changes no state.
            await Task.Delay(10);
        }


        public const string DialCommandPropertyName = "DialCommand";
        Command dialCommand;

        public Command DialCommand => dialCommand ??= new Command(async (object o) => await ExecuteDialCommand(o));

        
        /// <summary>
        /// Acts only when the parameter is a Companion. Other parameter types, including null, are
        /// ignored.
        /// </summary>
        protected async Task ExecuteDialCommand(object o)
        {
            if (o is Companion companion) {
                await Utils.DialCall(page, companion.Name, companion.Cell, companion.Phone);
            }
        }

        public const string RefreshCommandPropertyName = "RefreshCommand";
        Command refreshCommand;
        public Command RefreshCommand => refreshCommand ??= new Command(async () => await ExecuteRefreshCommand());
        /// <summary>
        /// Completes after a 10 ms delay and changes no state.
        /// </summary>
        protected async Task ExecuteRefreshCommand()
        {
            await Task.Delay(10);
        }

        public const string ActionCommandPropertyName = "ActionCommand";
        Command actionCommand;
        /// <summary>
        /// Takes a string action, such as "Update", "ResetPassword" or "UpdatePassword". Which flow
        /// runs also depends on the page type.
        /// </summary>
        public Command ActionCommand => actionCommand ??= new Command(async (object action) => await ExecuteActionCommand(action));
        protected async Task ExecuteActionCommand(object o)
        {
            // Runs before dispatch for every call, so even a page and action pair that matches no
            // branch returns only after this delay.
            await Task.Delay(10);
            // Shared by whichever branch runs. Each failed rule appends its text, preceded by a
            // CRLF when the builder is not empty, so no separator leads the alert. For example,
            // not agreed plus empty name gives "You must be agreed...\r\nName as per Bank
            // requied!".
            var message = new StringBuilder();
            // The action name match ignores case, so "update" also selects this branch. It
            // requires a PaymentAccountSetup page.
            if (page is PaymentAccountSetup && o is string action && action.Equals("Update", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    // Every early return and exception inside this try passes through the finally
                    // block, which dismisses the HUD.
                    CrossHUD.Current.Show("Updating...");
                    // All checks run without stopping at the first failure, so the user sees every
                    // problem at once.
                    if (!IsAgreed)
                    {
                        if (message.Length > 0)
                        {
                            message.Append("\r\n");
                        }
                        message.Append($"You must be agreed to the Terms of Services!");
                    }
                    if (string.IsNullOrEmpty(CustomerName))
                    {
                        if (message.Length > 0)
                        {
                            message.Append("\r\n");
                        }
                        message.Append($"Name as per Bank requied!");
                    }
                    // Mobile and email are each optional, but any non-empty value must match its
                    // pattern. Whitespace-only input is not treated as empty and fails the
                    // pattern.
                    if (!string.IsNullOrEmpty(CustomerMobile) && !_mobilePattern.IsMatch(CustomerMobile))
                    {
                        if (message.Length > 0)
                        {
                            message.Append("\r\n");
                        }
                        message.Append($"Valid Mobile number is requied!");
                    }
                    if (!string.IsNullOrEmpty(CustomerEmail) && !_emailPattern.IsMatch(CustomerEmail))
                    {
                        if (message.Length > 0)
                        {
                            message.Append("\r\n");
                        }
                        message.Append($"Valid Email address is requied!");
                    }
                    // Requires at least one contact channel. If both are empty, only this message
                    // appears, since the format checks above are skipped for empty values.
                    if (string.IsNullOrEmpty(CustomerMobile) && string.IsNullOrEmpty(CustomerEmail))
                    {
                        if (message.Length > 0)
                        {
                            message.Append("\r\n");
                        }
                        message.Append($"Either Mobile number or Email address is requied!");
                    }
                    if (string.IsNullOrEmpty(Bank))
                    {
                        if (message.Length > 0)
                        {
                            message.Append("\r\n");
                        }
                        message.Append($"Select Bank!");
                    }
                    if (string.IsNullOrEmpty(AccountNumber))
                    {
                        if (message.Length > 0)
                        {
                            message.Append("\r\n");
                        }
                        message.Append($"Account # is required!");
                    }
                    if (string.IsNullOrEmpty(IFSCCode))
                    {
                        if (message.Length > 0)
                        {
                            message.Append("\r\n");
                        }
                        message.Append($"IFS Code is required!");
                    }
                    // Bounds are inclusive of 1000000 and exclusive of 0. For example, 1000000
                    // passes, while 0, -5 and 1000001 fail.
                    if (MaxLimit <= 0 || MaxLimit > 1000000)
                    {
                        if (message.Length > 0)
                        {
                            message.Append("\r\n");
                        }
                        message.Append($"Max Limit per day can't be Zero and can't be greater than 1000000/- requied!");
                    }
                    // Reachable only when the lists are empty, because the getters default to the
                    // first entry. The guard keeps AccountType.Value below from throwing.
                    if (AccountType == null)
                    {
                        if (message.Length > 0)
                        {
                            message.Append("\r\n");
                        }
                        message.Append($"Invalid Account Type!");
                    }

                    if (ValidationMode == null)
                    {
                        if (message.Length > 0)
                        {
                            message.Append("\r\n");
                        }
                        message.Append($"Invalid Validation Mode!");
                    }
                    if (string.IsNullOrEmpty(Password))
                    {
                        if (message.Length > 0)
                        {
                            message.Append("\r\n");
                        }
                        message.Append($"Password is required");
                    }
                    // Two null values compare equal here, but an empty Password has already been
                    // reported above.
                    if(Password != RePassword)
                    {
                        if (message.Length > 0)
                        {
                            message.Append("\r\n");
                        }
                        message.Append($"Passwords are not matching");
                    }
                    // A non-empty builder means at least one rule failed. The alert lists them,
                    // and the method returns without contacting the server.
                    if (message.Length > 0)
                    {
                        await page.DisplayAlert("Validation", message.ToString(), "OK");
                        return;
                    }

                    // Builds a fresh account object instead of updating the loaded one, with fixed
                    // Type "Payment", PaymentType "NACH" and terms marked agreed because IsAgreed
                    // was verified above.
                    var detail = new PaymentAccount()
                    {
                        Date = DateTime.Today,
                        CustomerName = CustomerName,
                        CustomerMobile = CustomerMobile,
                        CustomerEmailId = CustomerEmail,
                        Bank = Bank,
                        AccountNumber = AccountNumber,
                        IFSCCode = IFSCCode,
                        AccountType = AccountType.Value,
                        MaxAmount = MaxLimit,
                        ModeOfValidate = ValidationMode.Value,
                        Type = "Payment",
                        PaymentType = "NACH",
                        IsAgreedTerms = true,
                        BankPassword = Password,
                    };
                    // Authenticates with the signed-in user's workspace, username and password.
                    // The "Payment" argument mirrors detail.Type.
                    var response = await PaymentApi.UpdatePaymentAccount(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, detail, "Payment");
                    // A null reply and a non-success Status both become exceptions, so the catch
                    // block shows a single "Account Setup" alert with the reason.
                    if (response == null)
                        throw new Exception($"Unknown response from Server, Please contact support!");
                    // Status is compared case-insensitively. A null Status counts as failure
                    // because the null-conditional yields null, and null != true.
                    if (response.Status?.Equals("Success", StringComparison.OrdinalIgnoreCase) != true)
                        throw new Exception(response.Message);

                    // Only a "Url" action changes the screen: it hides the form, shows the
                    // validation panel and exposes the reply's Message as the Url. Any other
                    // successful action leaves the form as it is.
                    if(response.Status?.Equals("Success", StringComparison.OrdinalIgnoreCase) == true && response.Action?.Equals("Url", StringComparison.OrdinalIgnoreCase) == true)
                    {
                        PaymentDetailsVisible = false;
                        ValidateAccountVisible = true;
                        Url = response.Message;
                    }
                    CrossHUD.Current.Dispose();
                }
                catch (Exception ex)
                {
                    await page.DisplayAlert("Account Setup", ex.Message, "Ok");
                }
                finally
                {
                    CrossHUD.Current.Dismiss();
                }
            } else if (page is ReceiptAccountSetup && o is string action1 && action1.Equals("Update", StringComparison.OrdinalIgnoreCase))
            {
                // Receipt setup flow: the same contact and bank checks as the payment flow, but
                // without limit, validation mode or password rules.
                try
                {
                    CrossHUD.Current.Show("Updating...");
                    if (!IsAgreed)
                    {
                        if (message.Length > 0)
                        {
                            message.Append("\r\n");
                        }
                        message.Append($"You must be agreed to the Terms of Services!");
                    }
                    if (string.IsNullOrEmpty(CustomerName))
                    {
                        if (message.Length > 0)
                        {
                            message.Append("\r\n");
                        }
                        message.Append($"Name as per Bank requied!");
                    }
                    if (!string.IsNullOrEmpty(CustomerMobile) && !_mobilePattern.IsMatch(CustomerMobile))
                    {
                        if (message.Length > 0)
                        {
                            message.Append("\r\n");
                        }
                        message.Append($"Valid Mobile number is requied!");
                    }
                    if (!string.IsNullOrEmpty(CustomerEmail) && !_emailPattern.IsMatch(CustomerEmail))
                    {
                        if (message.Length > 0)
                        {
                            message.Append("\r\n");
                        }
                        message.Append($"Valid Email address is requied!");
                    }
                    if (string.IsNullOrEmpty(CustomerMobile) && string.IsNullOrEmpty(CustomerEmail))
                    {
                        if (message.Length > 0)
                        {
                            message.Append("\r\n");
                        }
                        message.Append($"Either Mobile number or Email address is requied!");
                    }
                    if (string.IsNullOrEmpty(Bank))
                    {
                        if (message.Length > 0)
                        {
                            message.Append("\r\n");
                        }
                        message.Append($"Select Bank!");
                    }
                    if (string.IsNullOrEmpty(AccountNumber))
                    {
                        if (message.Length > 0)
                        {
                            message.Append("\r\n");
                        }
                        message.Append($"Account # is required!");
                    }
                    if (string.IsNullOrEmpty(IFSCCode))
                    {
                        if (message.Length > 0)
                        {
                            message.Append("\r\n");
                        }
                        message.Append($"IFS Code is required!");
                    }
                    // As in the payment flow, this fires only if AccountTypes is empty, and it
                    // protects the AccountType.Value dereference below.
                    if (AccountType == null)
                    {
                        if (message.Length > 0)
                        {
                            message.Append("\r\n");
                        }
                        message.Append($"Invalid Account Type!");
                    }
                    if (message.Length > 0)
                    {
                        await page.DisplayAlert("Validation", message.ToString(), "OK");
                        return;
                    }

                    // Reuses the loaded account so fields not set below, such as its Id, are kept
                    // in the submission. A new object dated today is created only when none was
                    // loaded.
                    var detail = paymentAccount;
                    if (detail == null) {
                        detail = new PaymentAccount()
                        {
                            Date = DateTime.Today,
                        };
                    }
                    detail.CustomerName = CustomerName;
                    detail.CustomerMobile = CustomerMobile;
                    detail.CustomerEmailId = CustomerEmail;
                    detail.Bank = Bank;
                    detail.AccountNumber = AccountNumber;
                    detail.IFSCCode = IFSCCode;
                    detail.AccountType = AccountType.Value;
                    detail.Type = "Receipt";
                    detail.IsAgreedTerms = true;
                    // VerifyEnabled is false on the first submission, so Amount is sent only on a
                    // later submission, after an "IMPS" reply asked the user to confirm the
                    // deposited amount.
                    if(VerifyEnabled)
                    {
                        detail.Amount = VerificationAmount;
                    }

   

                    // Sends the mutated account with "Receipt" as the type argument. The reply's
                    // Action decides which of the outcomes below follows.
                    var regresponse = await PaymentApi.UpdateReceiptAccount(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, detail, "Receipt");
                    
                    if (regresponse == null)
                        throw new Exception($"Unknown response from Server, Please contact support!");
                    if (regresponse.Status?.Equals("Success", StringComparison.OrdinalIgnoreCase) != true)
                        throw new Exception(regresponse.Message);
                    

                    // For "IMPS" the server's Data JSON replaces the stored account, so the next
                    // submission mutates and sends the server's version of the record.
                    if (regresponse.Status?.Equals("Success", StringComparison.OrdinalIgnoreCase) == true && regresponse.Action?.Equals("IMPS", StringComparison.OrdinalIgnoreCase) == true) {
                        paymentAccount = JsonConvert.DeserializeObject<PaymentAccount>(regresponse.Data);
                    }
                    // "ENET" means verification was started remotely. The alert is queued on the
                    // main thread without being awaited, and the popup is closed right away.
                    if (regresponse.Status?.Equals("Success", StringComparison.OrdinalIgnoreCase) == true && regresponse.Action?.Equals("ENET", StringComparison.OrdinalIgnoreCase) == true)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            CrossHUD.Current.Dispose();
                            page.DisplayAlert("Verification", "We have initiated verification process of your account, We will deposite some random amount in your account soon, you need to verify the same later!", "Ok");
                        });
                        await MoveBack();
                    }
                    else if (regresponse.Status?.Equals("Success", StringComparison.OrdinalIgnoreCase) == true && regresponse.Action?.Equals("IMPS", StringComparison.OrdinalIgnoreCase) == true)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            CrossHUD.Current.Dispose();
                            page.DisplayAlert("Verification", "We have deposited some random amount in your account, Please check your account and verify your account!", "Ok");
                        });
                        // For "IMPS" the popup stays open and verification is enabled, so the next
                        // submission includes VerificationAmount as the account's Amount.
                        VerifyEnabled = true;
                    }
                    else if (regresponse.Status?.Equals("Success", StringComparison.OrdinalIgnoreCase) == true)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            CrossHUD.Current.Dispose();
                            page.DisplayAlert("Verification", regresponse.Message, "Ok");
                        });
                        // Any other successful action shows the server's message and closes the
                        // popup.
                        await MoveBack();
                    }
                    CrossHUD.Current.Dispose();
                }
                catch (Exception ex)
                {
                    await page.DisplayAlert("Account Setup", ex.Message, "Ok");
                }
                finally
                {
                    CrossHUD.Current.Dismiss();
                }
            } else if (page is PaymentAccountReset && o is string action2 && action2.Equals("ResetPassword", StringComparison.OrdinalIgnoreCase))
            {
                // Without a loaded account there is no Id to reset, so the call returns before the
                // HUD is shown.
                if (paymentAccount == null) return;
                try
                {
                    CrossHUD.Current.Show("Requesting...");
                    var workspace = CRMApp.User.Workspace;
                    var username = CRMApp.User.Username;
                    var password = CRMApp.User.Password;
                    // Empty OTP and password strings make this the reset request step. The reply
                    // is not inspected, and only an exception stops the switch to reset mode.
                    await PaymentApi.ForgetPassword(workspace, username, password, paymentAccount.Id.GetValueOrDefault(), "", "");
                    CrossHUD.Current.Dispose();
                    // Reset mode is set on the main thread because the property drives bound UI.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        PasswordResetMode = true;
                    });
                }
                catch (Exception ex)
                {
                    await page.DisplayAlert("Reset Password Request", ex.Message, "Ok");
                }
                finally
                {
                    CrossHUD.Current.Dismiss();
                }
            } else if (page is PaymentAccountReset && o is string action3 && action3.Equals("UpdatePassword", StringComparison.OrdinalIgnoreCase))
            {
                // Second reset step: after the terms and password checks, the OTP and new password
                // are sent against the same account Id.
                try
                {
                    CrossHUD.Current.Show("Updating...");
                    if (!IsAgreed)
                    {
                        if (message.Length > 0)
                        {
                            message.Append("\r\n");
                        }
                        message.Append($"You must be agreed to the Terms of Services!");
                    }
                    if (string.IsNullOrEmpty(Password))
                    {
                        if (message.Length > 0)
                        {
                            message.Append("\r\n");
                        }
                        message.Append($"Password is required");
                    }
                    if (Password != RePassword)
                    {
                        if (message.Length > 0)
                        {
                            message.Append("\r\n");
                        }
                        message.Append($"Passwords are not matching");
                    }
                    if (message.Length > 0)
                    {
                        await page.DisplayAlert("Validation", message.ToString(), "OK");
                        return;
                    }
     

                    // A null Id on the account becomes 0 through GetValueOrDefault before the
                    // call.
                    var regresponse = await PaymentApi.ForgetPassword(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, paymentAccount.Id.GetValueOrDefault(), OTP, Password);

                    if (regresponse == null)
                        throw new Exception($"Unknown response from Server, Please contact support!");
                    if (regresponse.Status?.Equals("Success", StringComparison.OrdinalIgnoreCase) != true)
                        throw new Exception(regresponse.Message);

                    CrossHUD.Current.Dispose();
                    await page.DisplayAlert("Success", "Password Reset Successful! Now you can make payment with new Password!", "Got It!");
                    // The success alert is awaited here, so the popup closes only after the user
                    // dismisses it.
                    await MoveBack();
                }
                catch (Exception ex)
                {
                    await page.DisplayAlert("Reset Password", ex.Message, "Ok");
                }
                finally
                {
                    CrossHUD.Current.Dismiss();
                }
            }
        }

        /// <summary>
        /// Queues removal of the top popup on the main thread and returns at once. It always yields
        /// true, and it does not wait for the pop to finish.
        /// </summary>
        async Task<bool> MoveBack()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                page.Navigation.PopPopupAsync();
            });
            return await Task.FromResult(true);
        }
        #endregion
    }

    /// <summary>
    /// Pairs a label (Name) with the code (Value) that the flows copy into PaymentAccount fields.
    /// With no Equals override, the property setters compare instances by reference.
    /// </summary>
    public class KeyValue {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
