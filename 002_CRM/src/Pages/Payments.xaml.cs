/*
 * On appearing and on every tab switch, this tabbed page gives the selected child page its own
 * width and background color, plus the shared padding from RootPage.PagePadding.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CRM.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Payments : TabbedPage
	{
		public Payments()
		{
			InitializeComponent();
		}

		protected override void OnAppearing()
		{
			CurrentPage.WidthRequest = Width;
			CurrentPage.BackgroundColor = BackgroundColor;
			CurrentPage.Padding = RootPage.PagePadding;
			base.OnAppearing();
		}

		/// <summary>
		/// By now CurrentPage is the newly selected tab, so each tab gets styled when it is
		/// selected; OnAppearing alone would style only the tab showing at that moment.
		/// </summary>
		protected override void OnCurrentPageChanged()
		{
			base.OnCurrentPageChanged();
			CurrentPage.WidthRequest = Width;
			CurrentPage.BackgroundColor = BackgroundColor;
			CurrentPage.Padding = RootPage.PagePadding;
		}
	}
}
