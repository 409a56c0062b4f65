/*
 * Builds, in code, the list cell for a completed outbound delivery: a grid of labels bound to
 * properties of the row's binding context. LoadDataTemplate makes a new grid on each call. Bill
 * number and date go in the left column, customer details in the middle and the amount on the
 * right. A delivered-on timestamp spans the second row. The one looked-up resource, the
 * "Visibility" converter, comes from FindResource, which searches the objects in parentValues
 * before the application resources; if parentValues is null, only application resources are
 * searched.
 */
using Xamarin.Forms;
using Grid = Xamarin.Forms.Grid;

namespace CRM.Pages
{
    public partial class DeliveriesOutboundResource : ContentPage
    {
        private sealed partial class CompletedDeliveryTemplate
        {
            /// <summary>
            /// Objects searched in order for resources. Only VisualElement entries with a Resources
            /// dictionary count, and the first match wins.
            /// </summary>
            internal object[] parentValues;
            internal DeliveriesOutboundResource root;

            internal object LoadDataTemplate()
            {
                // Null when no resource named "Visibility" is found or it is not an
                // IValueConverter; the two IsVisible bindings below then carry a null converter.
                var visibilityConverter = FindResource("Visibility") as IValueConverter;

                var grid = new Grid()
                {
                    RowSpacing = 5.0,
                    ColumnSpacing = 3.0,
                    Padding = new Thickness(3.0, 5.0, 3.0, 5.0),
                    RowDefinitions = {
                        new RowDefinition()
                        {
                            // "Auto" makes each row as tall as its tallest child.
                            Height = (GridLength) new GridLengthTypeConverter().ConvertFromInvariantString("Auto")
                        },
                        new RowDefinition()
                        {
                            Height = (GridLength) new GridLengthTypeConverter().ConvertFromInvariantString("Auto")
                        }
                    },
                    ColumnDefinitions = {
                        new ColumnDefinition()
                        {
                            // Star widths split the width left after spacing in the ratio 5:8:4
                            // (17 parts). With 340 units left after the two 3-unit gaps, the
                            // columns get 100, 160 and 80.
                            Width = (GridLength) new GridLengthTypeConverter().ConvertFromInvariantString("5*")
                        },
                        new ColumnDefinition()
                        {
                            Width = (GridLength) new GridLengthTypeConverter().ConvertFromInvariantString("8*")
                        },
                        new ColumnDefinition()
                        {
                            Width = (GridLength) new GridLengthTypeConverter().ConvertFromInvariantString("4*")
                        }
                    }
                };

                var billNumberLabel = new Label()
                {
                    TextColor = Color.Goldenrod,
                    FontAttributes = ((FontAttributes) new FontAttributesConverter().ConvertFromInvariantString("Bold")),
                    HorizontalOptions = LayoutOptions.StartAndExpand
                };
                billNumberLabel.SetBinding(Label.TextProperty, new Binding("BillNumber"));

                var billDateLabel = new Label()
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand
                };
                // Shows day, month and two-digit year joined by hyphens, with no time part.
                billDateLabel.SetBinding(Label.TextProperty, new Binding("BillDate", stringFormat: "{0:dd-MM-yy}"));

                var billStack = new StackLayout()
                {
                    Spacing = 0.0,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    Children = {
                        billNumberLabel,
                        billDateLabel
                    }
                };
                Grid.SetRow(billStack, 0);
                Grid.SetColumn(billStack, 0);
                // Row 0, column 0 holds the bill number stacked over its date with no gap.
                grid.Children.Add(billStack);

                var customerNameLabel = new Label()
                {
                    LineBreakMode = LineBreakMode.TailTruncation,
                    FontAttributes = ((FontAttributes) new FontAttributesConverter().ConvertFromInvariantString("Bold,Italic"))
                };
                customerNameLabel.SetBinding(Label.TextProperty, new Binding("CustomerName"));

                var addressLabel = new Label()
                {
                    LineBreakMode = LineBreakMode.CharacterWrap
                };
                addressLabel.SetBinding(Label.TextProperty, new Binding("Address"));
                // Text and visibility both bind to Address, so whether the label shows follows
                // what the converter returns for that same value.
                addressLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Address", converter: visibilityConverter));

                var cityLabel = new Label()
                {
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                cityLabel.SetBinding(Label.TextProperty, new Binding("City"));
                // Same pairing as the address: City drives both the text and, through the
                // converter, the visibility.
                cityLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("City", converter: visibilityConverter));

                var paymentTypeLabel = new Label()
                {
                    LineBreakMode = LineBreakMode.TailTruncation,
                    FontAttributes = ((FontAttributes) new FontAttributesConverter().ConvertFromInvariantString("Bold"))
                };
                paymentTypeLabel.SetBinding(Label.TextProperty, new Binding("PaymentType"));

                var customerStack = new StackLayout()
                {
                    Spacing = 0.0,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    Children = {
                        customerNameLabel,
                        addressLabel,
                        cityLabel,
                        paymentTypeLabel
                    }
                };
                Grid.SetRow(customerStack, 0);
                Grid.SetColumn(customerStack, 1);
                // Row 0, middle column, the widest of the three, holding name, address, city and
                // payment type top to bottom.
                grid.Children.Add(customerStack);

                var billAmountLabel = new Label()
                {
                    FontAttributes = ((FontAttributes) new FontAttributesConverter().ConvertFromInvariantString("Bold,Italic")),
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
                // "0.00" fixes two decimals, so 12.5 shows as 12.50 and 3.456 rounds to 3.46.
                billAmountLabel.SetBinding(Label.TextProperty, new Binding("BillAmount", stringFormat: "{0:0.00}"));
                Grid.SetRow(billAmountLabel, 0);
                Grid.SetColumn(billAmountLabel, 2);
                grid.Children.Add(billAmountLabel);

                var deliveredOnCaption = new Label()
                {
                    Text = "Delivered On: ",
                    FontSize = (double) new FontSizeConverter().ConvertFromInvariantString("Small"),
                    FontAttributes = ((FontAttributes) new FontAttributesConverter().ConvertFromInvariantString("Italic"))
                };

                var deliveredOnLabel = new Label()
                {
                    FontSize = (double) new FontSizeConverter().ConvertFromInvariantString("Small"),
                    FontAttributes = ((FontAttributes) new FontAttributesConverter().ConvertFromInvariantString("Italic"))
                };
                // Unlike the bill date, this shows a four-digit year plus a 24-hour time with
                // seconds.
                deliveredOnLabel.SetBinding(Label.TextProperty, new Binding("DeliveredOn", stringFormat: "{0:dd-MM-yyyy HH:mm:ss}"));

                var deliveredStack = new StackLayout()
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    Children = {
                        deliveredOnCaption,
                        deliveredOnLabel
                    }
                };
                // Row 1, spanning all three columns; with EndAndExpand the caption and time sit
                // together at the right edge.
                Grid.SetRow(deliveredStack, 1);
                Grid.SetColumn(deliveredStack, 0);
                Grid.SetColumnSpan(deliveredStack, 3);
                grid.Children.Add(deliveredStack);

                // A new ViewCell per call, so every row gets its own controls rather than sharing
                // one grid.
                return new ViewCell()
                {
                    View = grid
                };
            }

            /// <summary>
            /// Returns the first value stored under key, searching parentValues in array order,
            /// then the application's resources, else null.
            /// </summary>
            private object FindResource(string key)
            {
                if (parentValues != null)
                {
                    foreach (var parent in parentValues)
                    {
                        // The pattern match skips entries that are not VisualElements, and the
                        // null check skips elements without resources, so neither can throw here.
                        if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
                            return value;
                    }
                }

                // The null-conditional guards the case where no Application instance is running
                // yet.
                if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue))
                    return appValue;

                // Null is the only signal of a missing key; LoadDataTemplate then passes null on
                // as the converter.
                return null;
            }
        }
    }
}
