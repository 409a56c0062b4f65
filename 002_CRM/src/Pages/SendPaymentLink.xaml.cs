/*
 * Page code that loads its XAML layout, then binds it to a payment-link view model given this
 * page.
 */
using CRM.Views;
using CRM.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CRM.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SendPaymentLink : BackSensePage
	{
		public SendPaymentLink()
		{
			InitializeComponent();
			// Set after InitializeComponent so the XAML-built elements inherit this binding
			// context.
			BindingContext = new PaymentLinkViewModel(this);
		}
	}
}
