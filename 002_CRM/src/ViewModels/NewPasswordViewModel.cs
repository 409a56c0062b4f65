/*
 * Drives a screen that either resets a forgotten password through a one-time code or changes the
 * password of a known user. The constructor fixes the mode and, when a stored user is given, fills
 * the account fields from it and locks email and mobile. In reset mode the view sends "Update"
 * through ActionCommand twice: the first send asks the server for a code and, on an "otp" status,
 * reveals the code field; the second send submits the code and the new password. In change mode a
 * single send posts the old and new passwords. On success the local user record and saved setting
 * are updated, and the page is left through MoveBack.
 */
using CRM.Helpers;
using CRM.Helpers.Models;
using CRM.Pages;
using CRM.Repositories;
using CRM.Services.Api;
using FFImageLoading.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Companion = CRM.Helpers.Models.Companion;
using User = CRM.Repositories.User;

namespace CRM.ViewModels
{
    /// <summary>
    /// Derives from BindableObject so it can raise OnPropertyChanged for its field-backed
    /// properties and also hold the IsBusy bindable property.
    /// </summary>
    public class NewPasswordViewModel : BindableObject
    {
        /// <summary>
        /// Used for alerts and for navigation when leaving the screen.
        /// </summary>
        Page page;
        /// <summary>
        /// Optional page that replaces Application.Current.MainPage after a successful update.
        /// </summary>
        readonly Page moveTo;
        /// <summary>
        /// Source of the account fields and, in change mode, of the current password sent to the
        /// server.
        /// </summary>
        User user;

        /// <summary>
        /// Set once in the constructor. True selects the change-password path, which skips the code
        /// request.
        /// </summary>
        bool ChangePassword;
        
        /// <summary>
        /// Assigning WhoAmI from user.UserKind also sets WorkspaceEnabled, which becomes true only
        /// for "Salesman". In change mode a user must be passed, because the update reads
        /// user.Password.
        /// </summary>
        public NewPasswordViewModel(Page page, CRM.Repositories.User user = null, Page moveTo = null, bool changePassword = false)
		{
            this.page = page;

            this.moveTo = moveTo;

            this.user = user;

            ChangePassword = changePassword;

            // Email and mobile start editable; a supplied user locks them again below.
            EmailMobileEnabled = true;

            // The field is already false, so this raises no change event and only states that the
            // code field starts hidden.
            OTPVisible = false;

            if (this.user != null)
            {
                WhoAmI = this.user.UserKind;

                Workspace = this.user.Workspace;

                Username = this.user.Username;

                Email = this.user.Email;

                Mobile = this.user.Mobile;

                EmailMobileEnabled = false;
            }

        }

        /// <summary>
        /// Setters in this class raise OnPropertyChanged only when the new value differs, and
        /// strings are compared by value, so assigning the same text again does not refresh
        /// bindings.
        /// </summary>
        public bool EmailMobileEnabled
        {
            get { return emailMobileEnabled; }
            set
            {
                if (value != emailMobileEnabled)
                {
                    emailMobileEnabled = value;
                    OnPropertyChanged("EmailMobileEnabled");
                }
            }
        }
        bool emailMobileEnabled;

        public bool OTPVisible
        {
            get { return otpVisible; }
            set
            {
                if (value != otpVisible)
                {
                    otpVisible = value;
                    OnPropertyChanged("OTPVisible");
                    // ButtonText is computed from OTPVisible, so its change is announced here too.
                    // ChangePassword never changes after construction and needs no such event.
                    OnPropertyChanged("ButtonText");
                }
            }
        }
        bool otpVisible;

        public String ButtonText
        {
            get {
                // In reset mode before the code is shown this reads "REQUEST OTP". Once OTPVisible
                // is true, or in change mode from the start, it reads "UPDATE PASSWORD".
                if ((!OTPVisible) && (!ChangePassword))
                {
                    return "REQUEST OTP";
                }
                return "UPDATE PASSWORD";
            }
        }

        public IList<string> ListWhoAmI
        {
            get
            {
                // Returns a new list on every read, so a bound picker gets a fresh but identical
                // list each time.
                return new List<string>() { "Retailer", "Distributor", "Salesman" };
            }
        }

        public String WhoAmI
        {
            get
            {
                // A null or empty value reads as "Retailer", so an unset kind is treated as a
                // non-salesman in ExecuteActionCommand.
                if (string.IsNullOrEmpty(whoAmI))
                {
                    return "Retailer";
                }
                return whoAmI;
            }
            set
            {
                // Compares against the raw field, so assigning "Retailer" while the field is null
                // still counts as a change and updates WorkspaceEnabled.
                if (value != whoAmI)
                {
                    whoAmI = value;
                    OnPropertyChanged("WhoAmI");

                    // Only the exact, case-sensitive text "Salesman" enables the workspace field;
                    // any other kind disables it.
                    if (whoAmI.Equals("Salesman"))
                    {
                        WorkspaceEnabled = true;
                    }
                    else
                    {
                        WorkspaceEnabled = false;
                    }
                }
            }
        }
        IList<String> listWhoAmI;
        string whoAmI;

        public bool WorkspaceEnabled
        {
            get { return workspaceEnabled; }
            set
            {
                if (value != workspaceEnabled)
                {
                    workspaceEnabled = value;
                    OnPropertyChanged("WorkspaceEnabled");
                }
            }
        }
        bool workspaceEnabled;

        public String Workspace
        {
            get { return workspace; }
            set
            {
                if (value != workspace)
                {
                    workspace = value;
                    OnPropertyChanged("Workspace");
                }
            }
        }
        string workspace;

        public String Username
        {
            get { return username; }
            set
            {
                if (value != username)
                {
                    username = value;
                    OnPropertyChanged("Username");
                }
            }
        }
        string username;

        public String Email
        {
            get { return email; }
            set
            {
                if (value != email)
                {
                    email = value;
                    OnPropertyChanged("Email");
                }
            }
        }
        string email;

        public String Mobile
        {
            get { return mobile; }
            set
            {
                if (value != mobile)
                {
                    mobile = value;
                    OnPropertyChanged("Mobile");
                }
            }
        }
        string mobile;

        public String NewPassword
        {
            get { return newPassword; }
            set
            {
                if (value != newPassword)
                {
                    newPassword = value;
                    OnPropertyChanged("NewPassword");
                }
            }
        }
        string newPassword;

        public String RetypedPassword
        {
            get { return retypedPassword; }
            set
            {
                if (value != retypedPassword)
                {
                    retypedPassword = value;
                    OnPropertyChanged("RetypedPassword");
                }
            }
        }
        string retypedPassword;

        public String OTP
        {
            get { return otp; }
            set
            {
                if (value != otp)
                {
                    otp = value;
                    OnPropertyChanged("OTP");
                }
            }
        }
        string otp;

        #region IsBusy
        /// <summary>
        /// A real BindableProperty, unlike the field-backed properties above. It defaults to false
        /// and binds two-way by default.
        /// </summary>
        public static readonly BindableProperty IsBusyProperty = BindableProperty.Create("IsBusy", typeof(bool), typeof(NewPasswordViewModel), false, BindingMode.TwoWay);
        public bool IsBusy
        {
            get { return (bool)GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }
        #endregion




        #region Commands
        private Command toggleDetailCommand;
        public const string ToggleDetailCommandPropertyName = "ToggleDetailCommand";
        /// <summary>
        /// Created lazily on first read with ??= and then reused, so every binding sees the same
        /// Command instance. The other commands follow the same pattern.
        /// </summary>
        public Command ToggleDetailCommand => toggleDetailCommand ??= new Command(async (o) => await ExecuteToggleDetailCommand(o));

        /// <summary>
        /// Only awaits a 10 ms delay and changes no state. The refresh handler below does the same.
        /// </summary>
        protected async Task ExecuteToggleDetailCommand(object o)
        {
            await Task.Delay(10);
        }

        private Command dialCommand;
        public const string DialCommandPropertyName = "DialCommand";
        public Command DialCommand => dialCommand ??= new Command(async (o) => await ExecuteDialCommand(o));

        protected async Task ExecuteDialCommand(object o)
        {
            // Any argument that is not a Companion, null included, makes the command do nothing.
            var companion = o as Companion;

            if (companion != null)
            {
                // Passes this page and the companion's name, cell and phone to Utils.DialCall.
                await Utils.DialCall(page, companion.Name, companion.Cell, companion.Phone);                
            }
        }

        private Command refreshCommand;
        public const string RefreshCommandPropertyName = "RefreshCommand";
        public Command RefreshCommand => refreshCommand ??= new Command(async () => await ExecuteRefreshCommand());

        protected async Task ExecuteRefreshCommand()
        {
            await Task.Delay(10);
        }

        private Command actionCommand;
        public const string ActionCommandPropertyName = "ActionCommand";
        public Command ActionCommand => actionCommand ??= new Command(async action => await ExecuteActionCommand(action));

        protected async Task ExecuteActionCommand(object o)
        {
            // After this await the rest of the handler runs as a continuation, once
            // Command.Execute has already returned to its caller.
            await Task.Delay(10);

            // Holds a failure from the update branch so it is reported once, after the inner try.
            Exception exception = default;

            // Validation messages gather here. A message gets a CRLF separator only when another
            // message is already present.
            var sbError = new StringBuilder();

            // Anything but a string is ignored. Strings other than "Update" (case-insensitive)
            // only trigger the workspace copy below.
            if (o is string command)
            {                
                // For any kind but "Salesman", Workspace is overwritten with Username before
                // either request, whatever the field held.
                if (!WhoAmI.Equals("Salesman"))
                {
                    Workspace = Username;
                }


                // The request step, taken only in reset mode and only while the code field is
                // hidden.
                if ((!OTPVisible) && (!ChangePassword) && (command.Equals("Update", StringComparison.OrdinalIgnoreCase)))
                {
                    // Either email or mobile is enough. The alert appears only when both are null
                    // or empty.
                    if ((string.IsNullOrEmpty(Email)) && (string.IsNullOrEmpty(Mobile)))
                    {
                        if (sbError.Length > 0)
                        {
                            sbError.Append("\r\n");
                        }
                        sbError.Append("Email / Mobile is Required!");
                    }

                    if (sbError.Length > 0)
                    {
                        await page.DisplayAlert("Validation", sbError.ToString(), "OK");
                        return;
                    }


                    // Shows a progress display that stays until one of the Dismiss calls below.
                    CrossDevice.CrossHUD.Current.Show("Validating...", -1, default, default, true, default);


                    // The request step passes two empty strings where the later reset call passes
                    // the code and the new password.
                    string AccessToken = "";

                    string AccessKey = "";

                    ResponseModel response = default;

                    try
                    {
                        response = await UserApi.ForgetPassword(Workspace, Username, Email, Mobile, AccessToken, AccessKey);
                    }
                    catch (Exception ex)
                    {
                        // A thrown call dismisses the progress display and shows the full
                        // exception text. The form is left unchanged, so the user can send again.
                        CrossDevice.CrossHUD.Current.Dismiss();
                        await page.DisplayAlert("Validation", ex.ToString(), "Ok");
                        return;
                    }

                    CrossDevice.CrossHUD.Current.Dismiss();

                    // Only a case-insensitive "otp" status advances to the code step. Any other
                    // non-null response shows its Message, and a null response shows nothing and
                    // changes nothing.
                    if ((response != null) && (response.Status.Equals("otp", StringComparison.OrdinalIgnoreCase)))
                    {
                        // Both changes are posted to the main thread. EmailMobileEnabled set to
                        // false locks email and mobile, and OTPVisible set to true also flips
                        // ButtonText.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            EmailMobileEnabled = false;

                            OTPVisible = true;
                        });
                    }
                    else if (response != null)
                    {
                        await page.DisplayAlert("Validation", response.Message, "Ok");
                    }
                }
                else if (command.Equals("Update", StringComparison.OrdinalIgnoreCase))
                {
                    // The update step, reached once the code field is visible or in change mode.
                    // The outer finally dismisses the progress display on every exit, including
                    // the early returns.
                    try
                    {
                        try
                        {
                            if (string.IsNullOrEmpty(NewPassword))
                            {
                                if (sbError.Length > 0)
                                {
                                    sbError.Append("\r\n");
                                }
                                sbError.Append("Password is Required!");
                            }

                            if (string.IsNullOrEmpty(RetypedPassword))
                            {
                                if (sbError.Length > 0)
                                {
                                    sbError.Append("\r\n");
                                }
                                sbError.Append("Retyped Password is Required!");
                            }

                            // If both fields are missing, the alert shows "Password is Required!"
                            // and "Retyped Password is Required!" on two lines. The mismatch check
                            // runs only when both are present, so it never repeats a missing-field
                            // message.
                            if ((!string.IsNullOrEmpty(NewPassword)) && (!string.IsNullOrEmpty(RetypedPassword)))
                            {
                                // An ordinal, case-sensitive comparison.
                                if (NewPassword != RetypedPassword)
                                {
                                    if (sbError.Length > 0)
                                    {
                                        sbError.Append("\r\n");
                                    }
                                    sbError.Append("Password and Retyped Password doesn't match!");
                                }
                            }

                            if (sbError.Length > 0)
                            {
                                await page.DisplayAlert("Validation", sbError.ToString(), "Ok");
                                return;
                            }

                            CrossDevice.CrossHUD.Current.Show("Updating...", -1, default, default, true, default);

                            ResponseModel response = default;

                            try
                            {                            
                                // Reset mode sends the code and new password through the same
                                // ForgetPassword call used by the request step. Change mode sends
                                // the stored user's current password instead, so user must have
                                // been supplied.
                                if (!ChangePassword)
                                {
                                    response = await UserApi.ForgetPassword(Workspace, Username, Email, Mobile, OTP, NewPassword);
                                }
                                else
                                {
                                    response = await UserApi.ChangePassword(Workspace, Username, user.Password, NewPassword);
                                }
                            }
                            catch (Exception ex)
                            {
                                // API failures are reported here with their full text and return
                                // early; the outer finally still runs.
                                CrossDevice.CrossHUD.Current.Dismiss();
                                await page.DisplayAlert("Updation", ex.ToString(), "Ok");
                                return;
                            }

                            CrossDevice.CrossHUD.Current.Dismiss();

                            // Only a case-insensitive "success" status counts. A non-null response
                            // with any other status is rethrown below as an exception carrying the
                            // server's message.
                            if ((response != null) && (response.Status.Equals("success", StringComparison.OrdinalIgnoreCase)))
                            {
                                // Updates the app-wide CRMApp.User, not the user passed in, and
                                // only when one is set. Both the database row and the saved
                                // "Password" setting receive the new value.
                                if (CRMApp.User != null)
                                {
                                    CRMApp.User.Password = NewPassword;

                                    await CRMApp.db.Users.UpdateAsync(CRMApp.User);

                                    CrossDevice.CrossSettings.Current.AddOrUpdateValue("Password", NewPassword);
                                }

                                await page.DisplayAlert("Success", "Password Updated Successful!", "Ok");

                                // MainPage is replaced before MoveBack runs, and MoveBack still
                                // pops through the original page's navigation.
                                if (moveTo != null)
                                {
                                    Application.Current.MainPage = moveTo;
                                }

                                await MoveBack();

                                return;
                            }

                            // Turns a server refusal into an exception, so the catch below shows
                            // its message under "Change Password". A null response falls through
                            // without any alert.
                            if (response != null)
                            {
                                throw new Exception(response.Message);
                            }
                        }
                        catch (Exception ex)
                        {
                            exception = ex;
                        }

                        // The default for Exception is null, so this is true only after the catch
                        // above has run.
                        if (exception != default)
                        {
                            CrossDevice.CrossHUD.Current.Dismiss();

                            await page.DisplayAlert("Change Password", exception.Message, "Ok");
                        }
                    }
                    finally
                    {
                        // Runs after every path of the update step, so the progress display does
                        // not outlive the handler.
                        CrossDevice.CrossHUD.Current.Dismiss();
                    }
                }
            }
        }
        /// <summary>
        /// Posts a pop to the main thread for each stack that holds any page, so both a regular pop
        /// and a modal pop can happen. The pops are not awaited, and the method returns true at
        /// once, before either finishes.
        /// </summary>
        private async Task<bool> MoveBack()
        {
            if (page.Navigation.NavigationStack.Count > 0)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    page.Navigation.PopAsync();
                });
            }

            if (page.Navigation.ModalStack.Count > 0)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    page.Navigation.PopModalAsync();
                });
            }

            return await Task.FromResult(true);
        }
        #endregion
    }
}
