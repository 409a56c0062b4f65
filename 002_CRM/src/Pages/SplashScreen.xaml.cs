/*
 * After a two-second pause, the page opens the shared local database if needed, reads the stored
 * user and picks the next main page. With no stored user holding a password, or on any read error,
 * it goes to LoginPage. When the password equals one of two fixed values and a reset request
 * answers "otp", it goes to NewPassword; otherwise credentials are saved to settings and RootPage
 * is shown. A background task then logs in again, writes the refreshed user over the local row and
 * registers the push token, reading and replacing the static CRMApp.User after navigation has
 * already happened.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using CRM.Repositories;
using CRM.Helpers.Models;
using CRM.Services.Api;
using CRM.Helpers;

using CRM;
using CRM.Controls;
using CRM.CrossDevice;
using CRM.Extensions;

using Plugin.FirebasePushNotification;

namespace CRM.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SplashScreen : ContentPage
    {
        public SplashScreen()
        {
            InitializeComponent();
            // The page binds to itself so its XAML can read the image and text properties at the
            // end of the class.
            BindingContext = this;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            await Task.Delay(2000);

            // The database context is static and shared; it is built here only when nothing has
            // set it yet.
            if (CRMApp.db == null)
            {
                CRMApp.db = new CRM.Services.Database.DatabaseContext(databasePath: CRMApp.dbPath);
            }

            try
            {
                var repo = CRMApp.db.Users;
                // Awaited, not blocked on: the read finishes on this (main) thread, which a
                // blocking wait would hold. An exception here is caught below and leads to the
                // login screen.
                var users = await repo.GetAsync();

                // Only the first row is used; an empty table or a blank password falls through to
                // LoginPage.
                if (users != null && users.Count() > 0)
                {
                    var user = users.FirstOrDefault();

                    if (user != null && !string.IsNullOrEmpty(user.Password))
                    {
                        CRMApp.User = user;

                        // Case is ignored, so any casing of either value takes the reset path.
                        if (user.Password.Equals("<DEFAULT_PASSWORD_1>", StringComparison.OrdinalIgnoreCase)
                            || user.Password.Equals("<DEFAULT_PASSWORD_2>", StringComparison.OrdinalIgnoreCase)
                            )
                        {
                            // If the response is null or its status is not "otp", control falls
                            // through to the normal sign-in below with the same password.
                            var resp = await UserApi.ForgetPassword(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Email, CRMApp.User.Mobile, "", "");

                            if (resp != null)
                            {
                                if (resp.Status.Equals("otp", StringComparison.OrdinalIgnoreCase))
                                {
                                    // Navigation happens only if the splash is still the main page
                                    // after the awaits, but the method returns either way, so
                                    // settings are not written on this path.
                                    if (Application.Current.MainPage is SplashScreen)
                                    {
                                        Application.Current.MainPage = new NewPassword(CRMApp.User, new RootPage(), false);
                                    }

                                    return;
                                }
                            }
                        }

                        CrossSettings.Current.AddOrUpdateValue("Workspace", user.Workspace);
                        CrossSettings.Current.AddOrUpdateValue("Username", user.Username);
                        CrossSettings.Current.AddOrUpdateValue("Password", user.Password);

                        if (Application.Current.MainPage is SplashScreen)
                        {
                            Application.Current.MainPage = new RootPage();
                        }

                        // The refreshed user is saved over this row, whatever Id the server gives it.
                        var localId = user.Id;
                        // Heavy work...
                        var ignored = Task.Run(async () => { 
                            // Any exception here is swallowed, leaving the stored row and
                            // CRMApp.User as they stood when it was thrown.
                            try
                            {
                                // Without a connection, a push token or a current user, the task
                                // does nothing.
                                if (CrossConnectivity.Current.IsConnected)
                                {
                                    if (!string.IsNullOrEmpty(CrossFirebasePushNotification.Current.Token))
                                    {
                                        if (CRMApp.User != null)
                                        {
                                            var responseUser = await UserApi.Login(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, CRMApp.User.UserKind);
                                            var passwordChangeRequired = false;

                                            if (responseUser != null)
                                            {
                                                if (responseUser.ChangePasswordOnLogon.HasValue)
                                                {
                                                    // In this branch CRMApp.User is not replaced, so it
                                                    // keeps the cleared password, which the registration
                                                    // call below then sends.
                                                    if (responseUser.ChangePasswordOnLogon.Value)
                                                    {
                                                        CrossSettings.Current.Remove("Password");
                                                        CRMApp.User.Password = null;

                                                        user = responseUser.ToUserEntity(user);
                                                        user.Id = localId;
                                                        await repo.UpdateAsync(user);
                                                        passwordChangeRequired = true;
                                                    }
                                                }
                                            }

                                            if (!passwordChangeRequired)
                                            {
                                                // Reached also when responseUser is null, since the
                                                // flag stays false.
                                                user = responseUser.ToUserEntity(user);
                                                user.Id = localId;
                                                await repo.UpdateAsync(user);
                                                CRMApp.User = user;
                                            }

                                            // Runs after either branch, with whatever password
                                            // CRMApp.User holds at this point.
                                            await UserApi.UpdateRegistration(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, CRMApp.User.UserKind, CrossFirebasePushNotification.Current.Token);
                                        }
                                    }
                                }
                            }
                            catch
                            {
                            }
                        }).ConfigureAwait(continueOnCapturedContext: false);

                        // Returning skips the LoginPage assignment; the task is not awaited, so
                        // OnAppearing ends while it still runs.
                        return;
                    }
                }
                Application.Current.MainPage = new LoginPage();
            }
            catch (Exception)
            {
                // Catches failures from the database read, the reset request or navigation before
                // the return.
                Application.Current.MainPage = new LoginPage();
            }
        }

        public string SplashImage => "CAR_1024x1024.png";
        public string PoweredByImage => "promptlogo.png";
        public string BroughtByText => null;
    }
}
