/*
 * Builds the row cell for the outbound pickups list in code. PickupTemplate.LoadDataTemplate asks
 * the page for a new cell through CreateDeliveryCell. That method lays out the supplier, bill,
 * customer, amount and action controls on a three-row grid. Text and visibility bind to the row
 * item, with some visibility going through the "Visibility" converter. The tap and button commands
 * are read from the BindingContext of root, and the row item is passed as their parameter.
 */
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CRM.Pages
{
    public partial class DeliveriesOutboundResource : ContentPage
    {
        /// <summary>
        /// Looks up "Visibility" in the page's own Resources first and falls back to the
        /// application-wide dictionary. The lookup runs on every get, so each binding below fetches
        /// the converter again.
        /// </summary>
        private IValueConverter VisibilityConverter
        {
            get
            {
                if (Resources != null && Resources.TryGetValue("Visibility", out var value))
                    return (IValueConverter)value;
                return (IValueConverter)Application.Current.Resources["Visibility"];
            }
        }

        /// <summary>
        /// Row of the pickups list: the delivery cell with its pickup action.
        /// </summary>
        private sealed class PickupTemplate
        {
            internal object[] parentValues;
            internal DeliveriesOutboundResource root;

            /// <summary>
            /// Each call hands back a separate ViewCell built by the page, so rows never share
            /// controls.
            /// </summary>
            internal object LoadDataTemplate()
            {
                return root.CreateDeliveryCell();
            }
        }

        /// <summary>
        /// Every binding here is relative to the cell's BindingContext, which is the list row item,
        /// except the three command bindings, which use root as their source.
        /// </summary>
        private ViewCell CreateDeliveryCell()
        {
            var cell = new ViewCell();

            var grid = new Grid
            {
                ColumnSpacing = 3,
                Padding = new Thickness(3, 5, 3, 5)
            };
            // Three auto-height rows: supplier on row 0, bill, customer and amount on row 1,
            // actions on row 2.
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // The star widths split the free width 5:9:4. For example, a 360-wide cell loses 6 to
            // the left and right padding and 6 to the two column gaps, leaving 348. That gives
            // columns of about 96.7, 174 and 77.3.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(9, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) });

            // Supplier
            var supplierStack = new StackLayout
            {
                Spacing = 0,
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            Grid.SetRow(supplierStack, 0);
            Grid.SetColumn(supplierStack, 0);
            // Spans all three columns so a long supplier name gets the full row before tail
            // truncation.
            Grid.SetColumnSpan(supplierStack, 3);
            // The stack's visibility is whatever the converter returns for SupplierName, so row 0
            // can drop out per item.
            supplierStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("SupplierName", converter: VisibilityConverter));
            var supplierLabel = new Label
            {
                LineBreakMode = LineBreakMode.TailTruncation,
                FontAttributes = FontAttributes.Bold | FontAttributes.Italic
            };
            supplierLabel.SetBinding(Label.TextProperty, "SupplierName");
            supplierStack.Children.Add(supplierLabel);
            grid.Children.Add(supplierStack);

            // Bill
            var billStack = new StackLayout
            {
                Spacing = 0,
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            Grid.SetRow(billStack, 1);
            Grid.SetColumn(billStack, 0);
            var billNumberLabel = new Label
            {
                TextColor = Color.Goldenrod,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            billNumberLabel.SetBinding(Label.TextProperty, "BillNumber");
            billStack.Children.Add(billNumberLabel);
            var billDateLabel = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            // The "dd-MM-yy" format gives a two-digit day, month and year joined by dashes. For
            // example, day 7 of month 3 renders as "07-03-" followed by the two-digit year.
            billDateLabel.SetBinding(Label.TextProperty, new Binding("BillDate", stringFormat: "{0:dd-MM-yy}"));
            billStack.Children.Add(billDateLabel);
            grid.Children.Add(billStack);

            // Customer
            var customerStack = new StackLayout
            {
                Spacing = 0,
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            Grid.SetRow(customerStack, 1);
            Grid.SetColumn(customerStack, 1);
            var customerLabel = new Label
            {
                FontAttributes = FontAttributes.Bold | FontAttributes.Italic
            };
            customerLabel.SetBinding(Label.TextProperty, "CustomerName");
            customerStack.Children.Add(customerLabel);
            var addressLabel = new Label
            {
                LineBreakMode = LineBreakMode.CharacterWrap
            };
            addressLabel.SetBinding(Label.TextProperty, "Address");
            // Address and City each get the same converter-driven visibility as the supplier, so
            // their lines can be hidden per item.
            addressLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Address", converter: VisibilityConverter));
            customerStack.Children.Add(addressLabel);
            var cityLabel = new Label
            {
                LineBreakMode = LineBreakMode.TailTruncation
            };
            cityLabel.SetBinding(Label.TextProperty, "City");
            cityLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("City", converter: VisibilityConverter));
            customerStack.Children.Add(cityLabel);
            var paymentTypeLabel = new Label
            {
                LineBreakMode = LineBreakMode.TailTruncation,
                FontAttributes = FontAttributes.Bold
            };
            paymentTypeLabel.SetBinding(Label.TextProperty, "PaymentType");
            customerStack.Children.Add(paymentTypeLabel);
            grid.Children.Add(customerStack);

            // Amount
            var amountLabel = new Label
            {
                FontAttributes = FontAttributes.Bold | FontAttributes.Italic,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            Grid.SetRow(amountLabel, 1);
            Grid.SetColumn(amountLabel, 2);
            // "0.00" always shows two decimals, rounding where needed. For example, 12.5 shows
            // "12.50" and 3.456 shows "3.46".
            amountLabel.SetBinding(Label.TextProperty, new Binding("BillAmount", stringFormat: "{0:0.00}"));
            grid.Children.Add(amountLabel);

            // Actions
            var actionStack = new StackLayout
            {
                Spacing = 5,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            // Row 2 spans columns 1 and 2 and is end-aligned, which keeps the actions under the
            // customer and amount.
            Grid.SetRow(actionStack, 2);
            Grid.SetColumn(actionStack, 1);
            Grid.SetColumnSpan(actionStack, 2);

            var directionImage = new Image
            {
                Source = ImageSource.FromFile("direction.png"),
                HeightRequest = 32
            };
            // Bound straight to HasGeoLocation with no converter, so that property supplies the
            // boolean itself.
            directionImage.SetBinding(VisualElement.IsVisibleProperty, "HasGeoLocation");
            var directionTap = new TapGestureRecognizer();
            // The command path starts at root's BindingContext rather than the row item, because
            // the cell's own context is the item. The "." parameter then passes the tapped item to
            // DirectionCommand.
            directionTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.DirectionCommand", source: root));
            directionTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            directionImage.GestureRecognizers.Add(directionTap);
            actionStack.Children.Add(directionImage);

            var pinImage = new Image
            {
                Source = ImageSource.FromFile("pin.png"),
                HeightRequest = 32
            };
            // The pin's visibility follows Address through the converter, the same as the address
            // label. It does not follow HasGeoLocation.
            pinImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("Address", converter: VisibilityConverter));
            var pinTap = new TapGestureRecognizer();
            // This uses the same pattern as the direction tap: GeoCommand comes from root's
            // BindingContext and receives the row item.
            pinTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.GeoCommand", source: root));
            pinTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            pinImage.GestureRecognizers.Add(pinTap);
            actionStack.Children.Add(pinImage);

            var actionButton = new Button
            {
                Padding = new Thickness(20, 0, 20, 0),
                HeightRequest = 40,
                CornerRadius = 10,
                Text = "ACTION",
                BackgroundColor = Color.DarkGoldenrod,
                FontAttributes = FontAttributes.Bold
            };
            // PickupCommand is resolved the same way, and the row item becomes its parameter.
            // Through the command's CanExecute, this can also enable or disable the button.
            actionButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.PickupCommand", source: root));
            actionButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
            actionStack.Children.Add(actionButton);

            grid.Children.Add(actionStack);

            // The finished grid becomes the cell's only view, and the cell is returned to
            // LoadDataTemplate.
            cell.View = grid;
            return cell;
        }
    }
}
