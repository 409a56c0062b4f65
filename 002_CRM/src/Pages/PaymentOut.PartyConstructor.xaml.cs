using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CRM.Pages
{
    public partial class PaymentOut : ContentPage
    {
        public PaymentOut(int userId, int PartyId, List<object> PartyCR, decimal PartyCRAmount, int TransAccId, List<object> TransDrList, List<object> TransCrList, string PartyName)
    	{
	    	// Builds the page content (PaymentOut.InitializeComponent), so it must run before anything else is added to the
	    	// page.
	    	InitializeComponent();
			
			this.AddPageHeaderLabel("Make Payment");
			
		}

		/// <summary>
		/// Puts a bold title above the page's content and returns its label.
		/// </summary>
		private Label AddPageHeaderLabel(string text)
		{
			var label = new Label { Text = text, FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.Center, Margin = new Thickness(0, 5) };
			var grid = new Grid { RowSpacing = 0, RowDefinitions = { new RowDefinition { Height = GridLength.Auto }, new RowDefinition { Height = GridLength.Star } } };
			grid.Children.Add(label, 0, 0);
			grid.Children.Add(Content, 0, 1);
			Content = grid;
			return label;
		}
    }
}
