/*
 * Code-behind for a XAML page whose constructor only builds the page from its compiled markup.
 */
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Maps;
using Xamarin.Essentials;
using Xamarin.Forms;
using CRM.ViewModel;
using CRM.Pages.Popups;
using CRM.Models;
using CRM.Repository;
namespace CRM.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DeliveriesInbound : ContentPage
	{
		public DeliveriesInbound ()
		{
			// Builds the page's controls from XAML; named elements are unset until this runs.
			InitializeComponent ();
		}
	}
}
