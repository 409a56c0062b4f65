using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CRM.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PaymentOut : ContentPage
    {
        public PaymentOut(int userId, int PartyId, List<object> PartyCR, decimal PartyCRAmount, int TransAccId, List<object> TransDrList, List<object> TransCrList, string PartyName)
    	{
	    	// Builds the page from its XAML, so it must run before anything else is added to the
	    	// page.
	    	InitializeComponent();
			
			var lblHead = this.AddPageHeaderLabel("Make Payment");
			
		}
    }
}
