/*
 * Popup page whose content is defined in its compiled XAML.
 */
using Xamarin.Forms.Xaml;
using Xamarin.Forms;
using Rg.Plugins.Popup.Pages;

namespace CRM.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class UpdateApp : PopupPage
	{
        public UpdateApp()
		{
			// Without this call the XAML-declared controls are never created.
			InitializeComponent();
		}
    }
}
