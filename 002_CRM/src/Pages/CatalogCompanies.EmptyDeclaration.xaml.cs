using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CRM.Models;
using CRM.Controller;

namespace CRM.Pages
{
	[XamlCompilation(options: XamlCompilationOptions.Compile)]
	public partial class CatalogCompanies : ContentPage
	{
        
    }
}
