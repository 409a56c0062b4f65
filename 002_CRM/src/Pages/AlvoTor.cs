/*
 * A tabbed page that hands itself to its view model and copies its own width, its background
 * colour and the shared root page padding onto the selected child tab whenever it appears or the
 * tab changes.
 */
using CRM.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CRM.Pages
{
    /// <summary>
    /// Defines the <see cref="AlvoTor" />.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlvoTor : TabbedPage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AlvoTor"/> class.
        /// </summary>
        public AlvoTor()
        {
            this.InitializeComponent();

            // The view model gets a reference to this page itself, not only data to bind.
            this.BindingContext = new AlvoTorViewModel(this);
        }

        /// <summary>
        /// The OnAppearing.
        /// </summary>
        protected override void OnAppearing()
        {
            this.CurrentPage.WidthRequest = this.Width;
            this.CurrentPage.BackgroundColor = (Color)(this.BackgroundColor);
            this.CurrentPage.Padding = RootPage.PagePadding;
            base.OnAppearing();
        }

        protected override void OnCurrentPageChanged()
        {
            base.OnCurrentPageChanged();
            // This restyles the newly selected tab, because OnAppearing only styled the tab that
            // was current when the page appeared.
            this.CurrentPage.WidthRequest = this.Width;
            this.CurrentPage.BackgroundColor = (Color)(this.BackgroundColor);
            this.CurrentPage.Padding = RootPage.PagePadding;
        }
    }
}
