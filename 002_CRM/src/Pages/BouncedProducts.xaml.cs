/*
 * Page that loads its compiled XAML layout, then binds a view model.
 */
using Xamarin.Forms.Xaml;

namespace CRM.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BouncedProducts : Xamarin.Forms.ContentPage
	{
		public BouncedProducts ()
		{
			InitializeComponent ();
			// The view model is handed this page instance.
			BindingContext = new ViewModels.BouncedProductsViewModel(this);
		}
	}
}
