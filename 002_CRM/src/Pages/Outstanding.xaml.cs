/*
 * Binds the page to an OutstandingViewModel, keeps handles to a named search bar and a toolbar
 * item, and sends the back button first to the view model, then to popping navigation.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using CRM.Helpers;
using CRM.ViewModels;

namespace CRM.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Outstanding : ContentPage
    {
        public SearchBar SearchCompanion;
        public ToolbarItem Share;

        public Outstanding()
        {
            InitializeComponent();
            BindingContext = new OutstandingViewModel(this);

            var companions = VisualTreeHelper.GetChildren<SearchBar>(this, null);
            // Stays null if no SearchBar has that StyleId.
            SearchCompanion = companions.Where(x => x.StyleId.Equals("searchCompanion", StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
            Share = share;
            // Removed from the toolbar but kept in the field so it can be added back later.
            ToolbarItems.Remove(Share);
        }

        protected override bool OnBackButtonPressed()
        {
            var model = BindingContext as IBackButtonSense;
            if (model != null)
            {
                if (model.OnBackButtonPressed())
                {
                    return true;
                }
            }

            if (Navigation.NavigationStack.Count > 1)
            {
                // The pop is queued on the main thread, and returning true stops default back
                // handling.
                Device.BeginInvokeOnMainThread(async () => await Navigation.PopAsync());
                return true;
            }
            return false;
        }
    }
}
