using System;
using System.Linq;
using Xamarin.Forms;
using CRM.Helpers;

namespace CRM.Pages
{
    [global::Xamarin.Forms.Xaml.XamlCompilation(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class Ledger : global::Xamarin.Forms.ContentPage
    {
        public global::Xamarin.Forms.SearchBar SearchCompanion;
        public global::Xamarin.Forms.ToolbarItem Share;
        public Ledger()
        {
            InitializeComponent();
            BindingContext = new CRM.ViewModels.LedgerViewModel(this);
            SearchCompanion = this.GetChildren<SearchBar>().Where(x => x.StyleId.Equals("searchCompanion", StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
            Share = share;
            ToolbarItems.Remove(Share);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
        protected override bool OnBackButtonPressed()
        {
            if (BindingContext is ViewModels.IBackButtonSense
                && (BindingContext as ViewModels.IBackButtonSense).OnBackButtonPressed())
                return true;

            if (Navigation.NavigationStack.Count > 1)
            {
                Device.BeginInvokeOnMainThread(() => Navigation.PopAsync());

                return true;
            }

            return false;
        }
    }
}
