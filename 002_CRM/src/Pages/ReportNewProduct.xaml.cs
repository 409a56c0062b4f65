/*
 * Builds the page's compiled XAML controls, then binds them to a view model that receives the page
 * itself.
 */
using CRM.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CRM.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ReportNewProduct : ContentPage
	{
		public ReportNewProduct()
		{
			InitializeComponent();
			// Set after InitializeComponent so that the bindings declared in the XAML resolve
			// against this view model.
			BindingContext = new ReportNewProductViewModel(this);
		}
	}
}
