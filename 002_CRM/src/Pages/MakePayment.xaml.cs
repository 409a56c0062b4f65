/*
 * Builds a payment page that turns an optional string id into a Guid and passes it, with the page
 * itself, to a MakePaymentViewModel set as the binding context.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CRM.Controls;
using CRM.Models;
using Newtonsoft.Json;
using CRM.Services;
using CRM.Extensions;
using Plugin.InputKit.Shared.Controls;
using Plugin.Badge.Abstractions;
using Plugin.Badge;
using CRM.ViewModels;


namespace CRM.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MakePayment : BackSensePage
	{
		/// <summary>
		/// Passing an empty string leaves the id as Guid.Empty.
		/// </summary>
		public MakePayment() : this(string.Empty)
		{
		}

		public MakePayment(string uniqueId)
		{
			InitializeComponent();

			var id = Guid.Empty;
			if (!string.IsNullOrEmpty(uniqueId))
			{
				// An unparsable value also yields Guid.Empty, because TryParse sets it on failure.
				Guid.TryParse(uniqueId, out id);
			}

			BindingContext = new MakePaymentViewModel(this, id);
		}
	}
}
