/*
 * View model behind a change-password page: it holds the old, new and retyped password as bindable
 * properties and exposes commands that the page binds to. The ActionCommand with "Update" checks
 * the fields locally, comparing the old one to the in-memory CRMApp.User password. It then calls
 * UserApi.ChangePassword, and on success writes the new password to the user object, the local
 * database and settings before popping the page. The page given to the constructor serves for
 * alerts, dialing and navigation, so it must be the page this view model backs.
 */
using CRM.CrossDevice;
using CRM.Helpers;
using CRM.Helpers.Models;
using CRM.Services.Api;
using Newtonsoft.Json;
using System;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CRM.ViewModels
{
    public class ChangePasswordViewModel : BindableObject
    {
        /// <summary>
        /// Used for DisplayAlert, Utils.DialCall and Navigation, so every command that reaches it
        /// needs it set.
        /// </summary>
        private Page page;

        private string oldPassword;

        private string newPassword;
        private string retypedPassword;
        
        public ChangePasswordViewModel(Page page)
        {
            this.page = page;
        }

        public string OldPassword
        {
            get { return oldPassword; }
            set
            {
                // PropertyChanged is raised only on a real change, so two-way bindings do not echo
                // updates back endlessly.
                if (value != oldPassword)
                {
                    oldPassword = value;
                    OnPropertyChanged(nameof(OldPassword));
                }
            }
        }

        public string NewPassword
        {
            get { return newPassword; }
            set
            {
                if (value != newPassword)
                {
                    newPassword = value;
                    OnPropertyChanged(nameof(NewPassword));
                }
            }
        }

        public string RetypedPassword
        {
            get { return retypedPassword; }
            set
            {
                if (value != retypedPassword)
                {
                    retypedPassword = value;
                    OnPropertyChanged(nameof(RetypedPassword));
                }
            }
        }


        #region Toggle
        Command toggleDetailCommand = null;
        /// <summary>
        /// Backs IsBusy through the BindableObject property system with default false, so bindings
        /// are notified without a manual OnPropertyChanged call.
        /// </summary>
        public static readonly BindableProperty IsBusyProperty = BindableProperty.Create("IsBusy", typeof(bool), typeof(ChangePasswordViewModel), false);

        /// <summary>
        /// Created on first read and then cached, so every binding shares the same Command
        /// instance.
        /// </summary>
        public Command ToggleDetailCommand { get { return toggleDetailCommand ?? (toggleDetailCommand = new Command(async o => await ExecuteToggleDetailCommand(o))); } }
        public const string ToggleDetailCommandPropertyName = "ToggleDetailCommand";

        protected async Task ExecuteToggleDetailCommand(object o)
        {
            // Only waits 10 ms and changes no state.
            await Task.Delay(10);
        }

        public bool IsBusy
        {
            get { return (bool)GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }

        #endregion

        #region Dial

        Command dialCommand = null;
        public Command DialCommand { get { return dialCommand ?? (dialCommand = new Command(async o => await ExecuteDialCommand(o))); } }
        public const string DialCommandPropertyName = "DialCommand";

        protected async Task ExecuteDialCommand(object o)
        {
            // Parameters that are not a Companion are ignored; otherwise its name, cell and phone
            // are handed to Utils.DialCall with the page.
            var companion = o as Companion;

            if (companion != null)
                await Utils.DialCall(page, companion.Name, companion.Cell, companion.Phone);
        }
        #endregion

        #region Refresh Command

        Command refreshCommand = null;

        public Command RefreshCommand { get { return refreshCommand ?? (refreshCommand = new Command(async () => await ExecuteRefreshCommand())); } }
        public const string RefreshCommandPropertyName = "RefreshCommand";

        protected async Task ExecuteRefreshCommand()
        {
            // Only waits 10 ms and changes no state.
            await Task.Delay(10);
        }
        #endregion

        #region Action Command
        Command actionCommand = null;

        public Command ActionCommand { get { return actionCommand ?? (actionCommand = new Command(async action => await ExecuteActionCommand(action))); } }
        public const string ActionCommandPropertyName = "ActionCommand";

        protected async Task ExecuteActionCommand(object o)
        {
            await Task.Delay(10);
            StringBuilder sb = new StringBuilder();

            // The command parameter is an action name; non-string parameters return at once, and
            // only "Update" (any case) does anything.
            var menu = o as string;
            if (menu == null)
                return;

            #region Update

            if (menu.Equals("Update", StringComparison.InvariantCultureIgnoreCase))
            {
                try
                {
                    // Messages are collected in sb, separated by CRLF, so a single alert lists
                    // every failed check.
                    if (string.IsNullOrEmpty(OldPassword))
                    {
                        if (sb.Length > 0)
                            sb.Append("\r\n");

                        sb.Append("Old Password is Required!");
                    }
                    if (string.IsNullOrEmpty(NewPassword))
                    {
                        if (sb.Length > 0)
                            sb.Append("\r\n");

                        sb.Append("New Password is Required!");
                    }
                    if (string.IsNullOrEmpty(RetypedPassword))
                    {
                        if (sb.Length > 0)
                            sb.Append("\r\n");

                        sb.Append("Retyped Password is Required!");
                    }

                    // Checked only when an old password was entered, so a blank field reports just
                    // "required" and not also "wrong"; the comparison is local, with no server
                    // call.
                    if (!string.IsNullOrEmpty(OldPassword) && CRMApp.User.Password != OldPassword)
                    {
                        if (sb.Length > 0)
                            sb.Append("\r\n");

                        sb.Append("Old Password is Wrong!");
                    }

                    // Mismatch is tested only when all three fields are filled; e.g. old blank,
                    // new "a", retyped "b" yields only "Old Password is Required!".
                    if ((!string.IsNullOrEmpty(OldPassword)) && !string.IsNullOrEmpty(NewPassword) && !string.IsNullOrEmpty(RetypedPassword) && NewPassword != RetypedPassword)
                    {
                        if (sb.Length > 0)
                            sb.Append("\r\n");

                        sb.Append("New Password and Retyped Password doesn't match!");
                    }

                    // Any message stops here, before the HUD is shown or the API is called.
                    if (sb.Length > 0)
                    {
                        await page.DisplayAlert("Validation", sb.ToString(), "OK");
                        return;
                    }

                    CrossHUD.Current.Show("Updating...");
                    // Passes the stored password as the old one, which the check above has already
                    // required to equal OldPassword.
                    var output = await UserApi.ChangePassword(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, NewPassword);

                    CrossHUD.Current.Dismiss();

                    // Any status other than "success" becomes an exception carrying the server
                    // message, so it ends in the catch alert.
                    if (output.Status.Equals("success", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // The in-memory user, its database row and the settings key named
                        // "Password" all get the new value, so later reads of any of them agree.
                        CRMApp.User.Password = NewPassword;
                        await CRMApp.db.Users.UpdateAsync(CRMApp.User);

                        CrossSettings.Current.AddOrUpdateValue(nameof(CRMApp.User.Password), NewPassword);

                        await page.DisplayAlert("Success", "Password Updated Successful!", "Ok");
                        await MoveBack();
                    }
                    else throw new Exception(output.Message);
                }
                catch (Exception ex)
                {
                    CrossHUD.Current.Dismiss();
                    await page.DisplayAlert("Change Password", ex.Message, "Ok");
                }
                finally
                {
                    // The finally block runs on every exit from the try, including the validation
                    // return before the HUD was shown.
                    CrossHUD.Current.Dismiss();
                }
            }
            #endregion
        }
        /// <summary>
        /// The pop is queued on the main thread and not awaited, so true is returned at once,
        /// before navigation finishes.
        /// </summary>
        private async Task<bool> MoveBack()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                page.Navigation.PopAsync();
            });
            return await Task.FromResult(true);
        }

        #endregion
    }
}
