/*
 * Gives the DeliveriesInbound page a constructor that builds its XAML layout, and an order status
 * field that starts at the delivery status.
 */
using LorbeZa.Shared;
using LorbeZa.Shared.Data.Tables;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Essentials;
using LorbeZa.Shared.View_Models;
using static Java.Util.Jar.Attributes;
using Newtonsoft.Json;
using CRM.Services;
using Xamarin.Forms.Internals;
using CRM.Resx;
using LorbeZa.Shared.Services;
using Xamarin.Forms.Xaml;
using static System.Net.Mime.MediaTypeNames;
using LorbeZa.Mobile.Services;

namespace CRM.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DeliveriesInbound : ContentPage
	{
		/// <summary>
		/// Each new page instance begins with the delivery status.
		/// </summary>
		string orderStatus = OrderStatusHelper.STATUS_DELIVERY;

		#region NAVIGATION METHODS //

		public DeliveriesInbound()
		{
			// Builds the page's controls from its compiled XAML; code that uses controls named in
			// the XAML needs this call to have run first.
			InitializeComponent();
		}

		#endregion
	}
}
