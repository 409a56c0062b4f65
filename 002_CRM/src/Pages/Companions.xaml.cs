/*
 * Page that passes itself and an optional TaskCompletionSource to CompanionsViewModel, and lets
 * that view model handle the back button first.
 */
using System.Threading.Tasks;
using CRM.Helpers.Models;
using CRM.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CRM.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Companions : ContentPage
    {
        /// <summary>
        /// Passes a null completion source.
        /// </summary>
        public Companions() : this(null) { }
        public Companions(TaskCompletionSource<Companion> tcs)
        {
            InitializeComponent();
            BindingContext = new CompanionsViewModel(this, tcs);
        }

        protected override bool OnBackButtonPressed()
        {
            if (BindingContext is IBackButtonSense && (BindingContext as IBackButtonSense).OnBackButtonPressed()) { return true; }
            // Pops on the main thread and returns true, so the system never handles this back
            // press.
            if (Navigation.NavigationStack.Count > 1) { Device.BeginInvokeOnMainThread(() => { Navigation.PopAsync(); }); return true; }
            return false;
        }
    }
}
