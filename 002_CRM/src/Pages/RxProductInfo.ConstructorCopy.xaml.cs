/*
 * A compiled-XAML Xamarin.Forms page whose constructor only loads its markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CRM.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class RxProductInfo : ContentPage
	{
		public RxProductInfo ()
		{
			// Creates the controls declared in XAML.
			InitializeComponent ();
		}
	}
}
