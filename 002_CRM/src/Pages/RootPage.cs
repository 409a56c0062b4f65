/*
 * Hosts the app's flyout shell, with a menu page in the flyout and the chosen content page,
 * wrapped in a NavigationPage, in the detail area. Menu taps go to NavigateTo(OptionItem). That
 * method first handles logout, database backup and a version lock on fresh orders, and otherwise
 * builds the target page by reflection through PageForOption. The menu items' Selected flags and
 * previousItem are shared state that each navigation resets. OnBackButtonPressed passes the back
 * button to open popups, then the current page, then the navigation stack. At the root it falls
 * back to the dashboard and then to an exit prompt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CRM.ViewModels;
using Plugin.CurrentActivity;
using System.Threading.Tasks;
using CRM.Services;
using Rg.Plugins.Popup.Extensions;

using Xamarin.Forms;
using Device = Xamarin.Forms.Device;
using Application = Xamarin.Forms.Application;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using CRM.Repositories;
using CRM.CrossDevice;

namespace CRM.Pages
{
    public class RootPage : FlyoutPage
    {
        /// <summary>
        /// Last option shown as the detail page; it is cleared on the next navigation so at most
        /// one item stays marked Selected.
        /// </summary>
        OptionItem previousItem = null;

        internal static Thickness PagePadding
        {
            get
            {
                // Left and right 10, top 0, bottom 5.
                return new Thickness(10, 0, 10, 5);
            }
        }

    

        MenuPage optionsPage;

        public RootPage(OptionItem navigateTo = null)
        {
            optionsPage = new MenuPage()
            {
                Title = "menu",
            };

            optionsPage.Style = Application.Current.Resources["ContentPage"] as Style;
            // Set after the style is applied so the zero padding overrides whatever padding the
            // style gives.
            optionsPage.Padding = new Thickness(0);

            // Every menu tap goes through the same NavigateTo path, so its special cases and error
            // alert apply to taps as well as to the constructor.
            optionsPage.Menu.ItemTapped += (sender, e) =>
            {
                NavigateTo(e.Item as OptionItem);
            };

            Flyout = optionsPage;

            if (navigateTo != null)
            {
                NavigateTo(navigateTo);
            }
            if (Detail == null)
            {
                // With no target given, or one that set no Detail (a locked Fresh Order), the first
                // menu entry is opened; First() throws if the menu has no items.
                var opt = optionsPage.Menu.ItemsSource.Cast<OptionItem>().First();

                NavigateTo(opt);

            }
        }

        /// <summary>
        /// Pushes the login page modally; being async void, callers cannot await or observe
        /// failures.
        /// </summary>
        private async void ShowLoginDialog()
        {
            var login = new LoginPage();
            await Navigation.PushModalAsync(login);
        }

        /// <summary>
        /// Errors are not thrown to the caller; any exception becomes a "Navigation Failed" alert.
        /// </summary>
        internal void NavigateTo(OptionItem option)
        {
            try
            {
                // Entries that are not OptionItem are skipped; previousItem is cleared separately
                // below.
                foreach (object inTagged in optionsPage.Menu.ItemsSource)
                {
                    if (inTagged is OptionItem)
                        (inTagged as OptionItem).Selected = false;
                }

                if (previousItem != null)
                    previousItem.Selected = false;

                // Handle logout
                if (option is LogoutOptionItem)
                {
                    // Blanks the stored password of the first user in the background,
                    // fire-and-forget; failures are swallowed. The login page below is shown
                    // without waiting for this update.
                    Task.Run(async () =>
                    {
                        try
                        {
                            var repo = CRMApp.db.Users;
                            var user = (await repo.GetAsync()).FirstOrDefault();
                            if (user != null)
                            {
                                user.Password = "";
                                await repo.UpdateAsync(user);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    });

                    // Replaces the whole main page, discarding this flyout shell.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Application.Current.MainPage = new LoginPage();
                    });

                    // Returns before any item is marked selected, so the menu is left with no
                    // selection.
                    return;
                }

                if (option is BackupOptionItem)
                {
                    // Email is sent only when the backup returns a non-empty folder; errors are
                    // ignored. IsPresented is set at once, before the backup finishes.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        try
                        {
                            var fs = DependencyService.Get<IFileSystem>();
                            var folder = await fs.BackupDatabase();
                            if (!string.IsNullOrEmpty(folder))
                            {
                                fs.SendEmail(folder, null, null, null);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    });

                    IsPresented = false;

                    return;
                }

                if (option is FreshOrderOptionItem)
                {
                    try
                    {
                        // An empty setting means no lock. Example: setting "2.1" with app version
                        // "2.0.5" gives 2.0.5 < 2.1, so ordering is blocked. A version string that
                        // fails to parse throws into the empty catch, and navigation goes on.
                        var minver = CrossSettings.Current.GetValueOrDefault("App.MinVersion", "", null);
                        if (!string.IsNullOrEmpty(minver))
                        {
                            var minverno = new Version(minver);
                            var appver = new Version(CrossDeviceInfo.Current.AppVersion);
                            if (appver < minverno)
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    DisplayAlert("Locked", "You need to Update this App to Proceed for Ordering!", "Ok");
                                });

                                // Detail is left as it was, so from the constructor it stays null
                                // and the first menu item opens instead.
                                IsPresented = false;
                                return;
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                // Selection and previousItem are updated before the page is built. If
                // PageForOption throws, the item stays marked while Detail does not change.
                option.Selected = true;
                previousItem = option;
                var page = PageForOption(option);
                // A new NavigationPage each time drops the back stack of the previous detail page.
                Detail = new NavigationPage(page);

                optionsPage.Menu.SelectedItem = option;
                IsPresented = false;

            }
            catch (Exception ex)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    DisplayAlert("Navigation Failed", ex.Message, "Ok");
                });
            }
        }

        internal void NavigateTo(Page navPage)
        {
            try
            {
                Detail = new NavigationPage(navPage);
                IsPresented = false;
            }
            catch (Exception ex)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    DisplayAlert("Navigation Failed", ex.Message, "Ok");
                });
            }
        }

        /// <summary>
        /// Calls the TargetType constructor that matches the Params arguments. A type that is not a
        /// Page yields null and ends in NotImplementedException. Construction errors are rethrown
        /// with their original stack.
        /// </summary>
        internal static Page PageForOption(OptionItem option)
        {
            try
            {
                var page = Activator.CreateInstance(option.TargetType, option.Params) as Page;
                if (page != null)
                {
                    page.Title = option.Title;

                    page.Style = Application.Current.Resources["ContentPage"] as Style;

                    // Tabbed pages get zero padding, overriding the style's value.
                    if (page is TabbedPage)
                    {
                        page.Padding = new Thickness(0);
                    }

                    return page;
                }
            }
            catch (Exception ex)
            {
                var msg = ex.Message;
                throw;
            }

            throw new NotImplementedException(string.Format("Unknown menu option: {0}", option.Title));
        }

        /// <summary>
        /// Same construction as PageForOption for any type and arguments, but no Title is set, and
        /// the error message uses the type name.
        /// </summary>
        internal static Page PageForType(Type type, params object[] args)
        {
            try
            {
                var page = Activator.CreateInstance(type, args) as Page;
                if (page != null)
                {
                    page.Style = Application.Current.Resources["ContentPage"] as Style;

                    if (page is TabbedPage)
                    {
                        page.Padding = new Thickness(0);
                    }

                    return page;
                }
            }
            catch (Exception ex)
            {
                var msg = ex.Message;
                throw;
            }

            throw new NotImplementedException(string.Format("Unknown menu option: {0}", type.Name));
        }

        /// <summary>
        /// Returning true marks the back press as handled. Returning false leaves it to the
        /// platform default.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            var nav = Detail as NavigationPage;
            // No detail navigation, or no current page, falls back to the platform default.
            if (nav == null || nav.CurrentPage == null)
            {
                return false;
            }

            // The topmost popup gets the first chance to consume the press.
            if (PopupNavigation.Instance.PopupStack.Any() && PopupNavigation.Instance.PopupStack.LastOrDefault().SendBackButtonPressed())
            {
                return true;
            }

            // Next, the visible page's own back handler may consume it.
            if (nav.Navigation.NavigationStack.Count > 0 && nav.Navigation.NavigationStack.LastOrDefault().SendBackButtonPressed())
            {
                return true;
            }

            // At the root of the stack, a page other than Dashboard goes to the dashboard. On
            // Dashboard the user is asked to exit; that branch falls through to return true, so
            // the default action stays suppressed while the prompt is shown.
            if (nav.Navigation.NavigationStack.Count == 1)
            {
                if (!(nav.CurrentPage is Dashboard))
                {

                    Device.BeginInvokeOnMainThread(() =>
                     {
                         NavigateTo(new DashboardOptionItem());
                     });

                    return true;
                }
                else
                {
                    Device.BeginInvokeOnMainThread(async () =>
                   {
                       var answer = await this.DisplayAlert(null, "Would you like to Exit?", "Yes", "No");
                       if (answer)
                       {
                           ExitApplication();
                       }
                   });
                }
            }
            else if (nav.Navigation.NavigationStack.Count > 1)
            {
                // With more than one page, one page is popped; the pop is dispatched and not
                // awaited.
                Device.BeginInvokeOnMainThread(() =>
                {
                    nav.Navigation.PopAsync();
                });

                return true;
            }


            return true;
        }

        /// <summary>
        /// FinishAffinity closes the current Android activity and those below it in the same task.
        /// </summary>
        internal void ExitApplication()
        {
            CrossCurrentActivity.Current.Activity.FinishAffinity();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }
    }
}
