/*
 * Builds one list row for a completed delivery: a ViewCell holding a two-row, three-column grid.
 * The first row shows the bill number and date, the customer details and the bill amount. The
 * second row shows the delivery timestamp. Every value comes from a binding on the row's data
 * item, so one template serves all items. The "Visibility" converter is found through
 * FindResource, which reads parentValues, so that field should be set before LoadDataTemplate
 * runs.
 */
namespace CRM.Pages {
    using Xamarin.Forms;
    
    
    public partial class DeliveriesDetail : global::Xamarin.Forms.ContentPage {
        
        private sealed partial class CompletedDeliveryTemplate
        {
			/// <summary>
			/// Elements searched in order for resources; when null, only application resources are
			/// consulted.
			/// </summary>
			internal object[] parentValues;
			internal DeliveriesDetail root;

			internal object LoadDataTemplate() {
				var grid = new Grid {
					RowSpacing = 5d,
					ColumnSpacing = 3d,
					Padding = new Thickness(3, 0, 3, 0)
				};
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				// Star widths share the row in a 5:8:4 ratio, so the customer column gets the most
				// space. For example, 170 units left after padding and spacing split into 50, 80
				// and 40.
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8, GridUnitType.Star) });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) });

				var billStack = new StackLayout {
					Spacing = 0d,
					VerticalOptions = LayoutOptions.StartAndExpand
				};
				Grid.SetRow(billStack, 0);
				Grid.SetColumn(billStack, 0);
				var billNumberLabel = new Label {
					TextColor = Color.Goldenrod,
					FontAttributes = FontAttributes.Bold,
					HorizontalOptions = LayoutOptions.StartAndExpand
				};
				billNumberLabel.SetBinding(Label.TextProperty, new Binding("BillNumber"));
				billStack.Children.Add(billNumberLabel);
				var billDateLabel = new Label {
					HorizontalOptions = LayoutOptions.StartAndExpand
				};
				// Shows the day, month and two-digit year, separated by hyphens.
				billDateLabel.SetBinding(Label.TextProperty, new Binding("BillDate", stringFormat: "{0:dd-MM-yy}"));
				billStack.Children.Add(billDateLabel);
				grid.Children.Add(billStack);

				var customerStack = new StackLayout {
					Spacing = 0d,
					VerticalOptions = LayoutOptions.StartAndExpand
				};
				Grid.SetRow(customerStack, 0);
				Grid.SetColumn(customerStack, 1);
				var customerNameLabel = new Label {
					LineBreakMode = LineBreakMode.TailTruncation,
					FontAttributes = FontAttributes.Bold | FontAttributes.Italic
				};
				customerNameLabel.SetBinding(Label.TextProperty, new Binding("CustomerName"));
				customerStack.Children.Add(customerNameLabel);
				var addressLabel = new Label {
					LineBreakMode = LineBreakMode.CharacterWrap
				};
				addressLabel.SetBinding(Label.TextProperty, new Binding("Address"));
				// The same Address value also drives visibility through the "Visibility"
				// converter, so the label can collapse when the converter says so.
				addressLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Address", converter: (IValueConverter)FindResource("Visibility")));
				customerStack.Children.Add(addressLabel);
				var cityLabel = new Label {
					LineBreakMode = LineBreakMode.TailTruncation
				};
				cityLabel.SetBinding(Label.TextProperty, new Binding("City"));
				cityLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("City", converter: (IValueConverter)FindResource("Visibility")));
				customerStack.Children.Add(cityLabel);
				var paymentTypeLabel = new Label {
					LineBreakMode = LineBreakMode.TailTruncation,
					FontAttributes = FontAttributes.Bold
				};
				paymentTypeLabel.SetBinding(Label.TextProperty, new Binding("PaymentType"));
				customerStack.Children.Add(paymentTypeLabel);
				grid.Children.Add(customerStack);

				var billAmountLabel = new Label {
					FontAttributes = FontAttributes.Bold | FontAttributes.Italic,
					HorizontalOptions = LayoutOptions.EndAndExpand
				};
				Grid.SetRow(billAmountLabel, 0);
				Grid.SetColumn(billAmountLabel, 2);
				// Always shows two decimal places, so 12.5 displays as "12.50".
				billAmountLabel.SetBinding(Label.TextProperty, new Binding("BillAmount", stringFormat: "{0:0.00}"));
				grid.Children.Add(billAmountLabel);

				var deliveredStack = new StackLayout {
					Orientation = StackOrientation.Horizontal,
					HorizontalOptions = LayoutOptions.EndAndExpand
				};
				Grid.SetRow(deliveredStack, 1);
				Grid.SetColumn(deliveredStack, 0);
				// Spanning all three columns lets the delivered line use the full row width, and
				// EndAndExpand pushes it to the right edge.
				Grid.SetColumnSpan(deliveredStack, 3);
				var deliveredCaptionLabel = new Label {
					Text = "Delivered On: ",
					FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
					FontAttributes = FontAttributes.Italic
				};
				deliveredStack.Children.Add(deliveredCaptionLabel);
				var deliveredOnLabel = new Label {
					FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
					FontAttributes = FontAttributes.Italic
				};
				deliveredOnLabel.SetBinding(Label.TextProperty, new Binding("DeliveredOn", stringFormat: "{0:dd-MM-yyyy HH:mm:ss}"));
				deliveredStack.Children.Add(deliveredOnLabel);
				grid.Children.Add(deliveredStack);

				// The template's result is this cell, with the grid as its content.
				var viewCell = new ViewCell();
				viewCell.View = grid;
				return viewCell;
			}

			/// <summary>
			/// Returns the first resource matching the key from parentValues, checked in array
			/// order and skipping entries that are not VisualElements. It then falls back to
			/// application resources and returns null when neither has the key.
			/// </summary>
			private object FindResource(string key) {
				if (parentValues != null) {
					foreach (var parent in parentValues) {
						if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
							return value;
					}
				}
				// Application-wide resources are the fallback when no parent element defines the
				// key.
				if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue))
					return appValue;
				return null;
			}
        }
    }
}
