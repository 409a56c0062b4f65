/*
 * Loads the delivery detail page's XAML layout and closes the page when its close button is
 * clicked.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CRM.Pages
{
	public partial class DeliveriesDetail : ContentPage
	{
        public DeliveriesDetail()
		{
			InitializeComponent ();
		}

        private async void btnClose_Clicked(object sender, EventArgs e)
        {
            // Removes whichever page is on top of the modal stack.
            await this.Navigation.PopModalAsync();
        }
    }
}
