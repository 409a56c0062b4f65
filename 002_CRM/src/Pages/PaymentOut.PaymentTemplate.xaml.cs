/*
 * Builds the list-row template for outgoing payments: a grid of labels bound by property name to
 * each item's Date, Supplier, Source, Status, TransactionId, BankRefNumber, OutboundStatus and
 * Amount. LoadPaymentTemplate runs the template's factory once to get a single cell. Optional
 * fields come as caption/value pairs whose visibility goes through a converter stored under the
 * resource key "Visibility". The converter is looked up in the page's resources first, then the
 * application's.
 */
using Plugin.FirebasePushNotification;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CRM.Models;
using CRM.Helpers;
using Plugin.InputKit.Shared.Controls;
using Plugin.Permissions.Abstractions;
using Plugin.Permissions;
using CRM.Pages;
using Newtonsoft.Json;
using CRM.Services;

namespace CRM.Pages
{
	public partial class PaymentOut : ContentPage
	{
		/// <summary>
		/// CreateContent runs the factory and returns a new ViewCell typed as object; each call
		/// builds a fresh template and grid.
		/// </summary>
		private object LoadPaymentTemplate () => CreatePaymentTemplate ().CreateContent ();

		private DataTemplate CreatePaymentTemplate ()
		{
			return new DataTemplate (() =>
			{
				var grid = new Grid
				{
					RowSpacing = 0,
					ColumnSpacing = 3,
					Margin = new Thickness (0, 10, 0, 10)
				};
				// Every row sizes to its content.
				for (int row = 0; row < 6; row++)
					grid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
				// The 3:7:3 star ratio splits the width into 13 parts: about 23% for dates and
				// captions, 54% for the middle values and 23% for the amount.
				grid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (3, GridUnitType.Star) });
				grid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (7, GridUnitType.Star) });
				grid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (3, GridUnitType.Star) });

				var dateLabel = new Label { HorizontalOptions = LayoutOptions.StartAndExpand };
				// Renders as two-digit day, month and year separated by dashes.
				dateLabel.SetBinding (Label.TextProperty, "Date", stringFormat: "{0:dd-MM-yy}");
				grid.Children.Add (dateLabel, 0, 0);

				var supplierLabel = new Label { FontAttributes = FontAttributes.Bold | FontAttributes.Italic };
				supplierLabel.SetBinding (Label.TextProperty, "Supplier");
				grid.Children.Add (supplierLabel, 1, 0);

				var sourceLabel = new Label
				{
					FontAttributes = FontAttributes.Bold,
					HorizontalOptions = LayoutOptions.StartAndExpand
				};
				sourceLabel.SetBinding (Label.TextProperty, "Source");
				grid.Children.Add (sourceLabel, 0, 1);

				var statusLabel = new Label { FontAttributes = FontAttributes.Bold };
				statusLabel.SetBinding (Label.TextProperty, "Status");
				grid.Children.Add (statusLabel, 1, 1);

				var transactionCaption = new Label { Text = "TxnId:" };
				// The caption and its value bind visibility to the same path, so they show or hide
				// together.
				transactionCaption.SetBinding (VisualElement.IsVisibleProperty, "TransactionId", converter: GetVisibilityConverter ());
				grid.Children.Add (transactionCaption, 0, 2);

				var transactionLabel = new Label ();
				transactionLabel.SetBinding (Label.TextProperty, "TransactionId");
				transactionLabel.SetBinding (VisualElement.IsVisibleProperty, "TransactionId", converter: GetVisibilityConverter ());
				grid.Children.Add (transactionLabel, 1, 2);

				var bankRefCaption = new Label { Text = "UTR #" };
				bankRefCaption.SetBinding (VisualElement.IsVisibleProperty, "BankRefNumber", converter: GetVisibilityConverter ());
				grid.Children.Add (bankRefCaption, 0, 3);

				var bankRefLabel = new Label ();
				bankRefLabel.SetBinding (Label.TextProperty, "BankRefNumber");
				bankRefLabel.SetBinding (VisualElement.IsVisibleProperty, "BankRefNumber", converter: GetVisibilityConverter ());
				grid.Children.Add (bankRefLabel, 1, 3);

				var payeeCaption = new Label { Text = "Payee:" };
				// The "Payee:" caption is driven by OutboundStatus, the value shown beside it.
				payeeCaption.SetBinding (VisualElement.IsVisibleProperty, "OutboundStatus", converter: GetVisibilityConverter ());
				grid.Children.Add (payeeCaption, 0, 4);

				var outboundStatusLabel = new Label { FontAttributes = FontAttributes.Bold };
				outboundStatusLabel.SetBinding (Label.TextProperty, "OutboundStatus");
				outboundStatusLabel.SetBinding (VisualElement.IsVisibleProperty, "OutboundStatus", converter: GetVisibilityConverter ());
				grid.Children.Add (outboundStatusLabel, 1, 4);

				var amountLabel = new Label
				{
					FontAttributes = FontAttributes.Bold | FontAttributes.Italic,
					HorizontalOptions = LayoutOptions.EndAndExpand
				};
				// Two fixed decimals: 12.5 shows as "12.50" and 3.456 as "3.46"; it sits top-right
				// in column 2.
				amountLabel.SetBinding (Label.TextProperty, "Amount", stringFormat: "{0:0.00}");
				grid.Children.Add (amountLabel, 2, 0);

				return new ViewCell { View = grid };
			});
		}

		/// <summary>
		/// Called six times per cell. A resource under this key that is not an IValueConverter
		/// makes the cast throw.
		/// </summary>
		private IValueConverter GetVisibilityConverter ()
		{
			if (Resources != null && Resources.TryGetValue ("Visibility", out object resource))
				return (IValueConverter)resource;
			return (IValueConverter)Application.Current.Resources["Visibility"];
		}
	}
}
