/*
 * Loads the page layout from compiled XAML, then binds it to a view model that receives this page.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using CRM.Shared;
using CRM.Shared.InfiniteScrolling;
using CRM.ViewModels;
using CRM.Shared.EventToCommand;
namespace CRM.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SchemeOffers : global::Xamarin.Forms.ContentPage
	{
		public SchemeOffers()
		{
			InitializeComponent ();
			// Set after InitializeComponent, so the bindings attach to controls the XAML has
			// already created.
			this.BindingContext = new SchemeOffersViewModel(this);
		}
	}
}
