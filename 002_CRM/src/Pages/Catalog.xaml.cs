/*
 * Holds a tabbed catalog page that styles whichever tab is shown, routes back-button presses first
 * to its view model and then to its navigation stack, and can unwind the root page's detail
 * navigation to the dashboard.
 */
using BottomBar.XamarinForms;
using CRM.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CRM.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Catalog : TabbedPage
    {
        public Catalog()
        {
            InitializeComponent();
            // Set before the view model is built, so the field is filled when the view model
            // receives this page.
            Preview = preview;
            BindingContext = new CatalogViewModel(this);
        }
        protected override void OnAppearing()
        {
            CurrentPage.WidthRequest = Width;
            CurrentPage.BackgroundColor = this.BackgroundColor;
            CurrentPage.Padding = RootPage.PagePadding;

            base.OnAppearing();

        }

        protected override void OnCurrentPageChanged()
        {
            base.OnCurrentPageChanged();
            // Repeated here because a newly selected tab does not get the width, background and
            // padding applied on appearing.
            CurrentPage.WidthRequest = Width;
            CurrentPage.BackgroundColor = this.BackgroundColor;
            CurrentPage.Padding = RootPage.PagePadding;
        }
        protected override bool OnBackButtonPressed()
        {
            // A view model implementing IBackButtonSense consumes the press by returning true.
            if (BindingContext is IBackButtonSense && (BindingContext as IBackButtonSense).OnBackButtonPressed())
                return true;

            if (Navigation.NavigationStack.Count > 1)
            {
                // Not awaited; returning true marks the press handled, while false at the root
                // leaves the default behaviour.
                Navigation.PopAsync();
                return true;
            }
            else
                return false;
        }
        private async Task<bool> MoveBack()
        {
            RootPage rootPage = Application.Current.MainPage as RootPage;
            if (rootPage != null && rootPage.Detail.Navigation.NavigationStack.Count > 1)
            {
                // Pops one page at a time down to the detail stack's root, then opens the
                // dashboard unless it is already showing.
                while (rootPage.Detail.Navigation.NavigationStack.Count > 1)
                {
                    await rootPage.Detail.Navigation.PopAsync();

                }
                if (rootPage.Detail is NavigationPage navigationPage && !(navigationPage.CurrentPage is Dashboard))
                {
                    rootPage.NavigateTo(new DashboardOptionItem());
                }
            }
            else
            {
                rootPage?.NavigateTo(new DashboardOptionItem());
            }

            return await Task.FromResult(true);
        }

        internal ToolbarItem Preview;
    }
}
