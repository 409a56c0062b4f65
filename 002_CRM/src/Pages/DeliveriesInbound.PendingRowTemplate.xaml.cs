/*
 * Builds the list row for one inbound delivery: a ViewCell holding a grid with the bill number and
 * date, supplier details, the bill amount, and a "Delivering By" line with a dial image.
 * LoadDataTemplate creates every control in code and binds it to a property of the row's binding
 * context. It calls FindResource to get the converter stored under "Visibility" and FindByName to
 * reach the element named "root", whose binding context supplies the dial command. Both helpers
 * search the parentValues array in order, so that array must be filled before LoadDataTemplate
 * runs.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace CRM.Pages {
    public partial class DeliveriesInbound {
        private sealed partial class DeliverymanItemTemplate {
            /// <summary>
            /// Searched front to back by FindResource and FindByName, so the first matching entry
            /// wins. When it is null, resources come only from the application and names are not
            /// found.
            /// </summary>
            internal object[] parentValues;
            internal DeliveriesInbound root;

            /// <summary>
            /// Called once for each cell the list needs. Every call returns a new, separate tree of
            /// controls whose bindings resolve against that cell's item.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var cell = new ViewCell();
                // Gives the cell a name scope of its own. FindByName does not search it; it looks
                // only through the scopes of the entries in parentValues.
                NameScope.SetNameScope(cell, new NameScope());

                var grid = new Grid
                {
                    RowSpacing = 5,
                    ColumnSpacing = 3,
                    Padding = new Thickness(3, 0, 3, 0)
                };
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // Star widths split the space left after padding and spacing in the ratio 5:8:4.
                // For example, a 340-wide row loses 6 to padding and 6 to the two column gaps,
                // leaving 328. The columns then get about 96.5, 154.4 and 77.2.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) });

                var billStack = new StackLayout
                {
                    Spacing = 0,
                    VerticalOptions = LayoutOptions.StartAndExpand
                };
                Grid.SetRow(billStack, 0);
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
                // The format gives a two-digit day, month and year separated by hyphens, in that
                // order.
                billDateLabel.SetBinding(Label.TextProperty, "BillDate", stringFormat: "{0:dd-MM-yy}");
                billStack.Children.Add(billDateLabel);
                grid.Children.Add(billStack);

                var supplierStack = new StackLayout
                {
                    Spacing = 0,
                    VerticalOptions = LayoutOptions.StartAndExpand
                };
                Grid.SetRow(supplierStack, 0);
                Grid.SetColumn(supplierStack, 1);

                var supplierNameLabel = new Label
                {
                    LineBreakMode = LineBreakMode.TailTruncation,
                    FontAttributes = FontAttributes.Bold | FontAttributes.Italic
                };
                supplierNameLabel.SetBinding(Label.TextProperty, "SupplierName");
                supplierStack.Children.Add(supplierNameLabel);

                var addressLabel = new Label
                {
                    LineBreakMode = LineBreakMode.CharacterWrap
                };
                addressLabel.SetBinding(Label.TextProperty, "Address");
                // The converter found under "Visibility" turns the Address value into the label's
                // IsVisible. The same lookup is repeated for City and for the dial image.
                addressLabel.SetBinding(VisualElement.IsVisibleProperty, "Address", converter: (IValueConverter)FindResource("Visibility"));
                supplierStack.Children.Add(addressLabel);

                var cityLabel = new Label
                {
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                cityLabel.SetBinding(Label.TextProperty, "City");
                cityLabel.SetBinding(VisualElement.IsVisibleProperty, "City", converter: (IValueConverter)FindResource("Visibility"));
                supplierStack.Children.Add(cityLabel);

                var paymentTypeLabel = new Label
                {
                    LineBreakMode = LineBreakMode.TailTruncation,
                    FontAttributes = FontAttributes.Bold
                };
                paymentTypeLabel.SetBinding(Label.TextProperty, "PaymentType");
                supplierStack.Children.Add(paymentTypeLabel);
                grid.Children.Add(supplierStack);

                var amountStack = new StackLayout();
                Grid.SetRow(amountStack, 0);
                Grid.SetColumn(amountStack, 2);

                var billAmountLabel = new Label
                {
                    FontAttributes = FontAttributes.Bold | FontAttributes.Italic,
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
                // The custom format always shows two decimals: 12.5 shows as "12.50" and 3.456
                // rounds to "3.46".
                billAmountLabel.SetBinding(Label.TextProperty, "BillAmount", stringFormat: "{0:0.00}");
                amountStack.Children.Add(billAmountLabel);
                grid.Children.Add(amountStack);

                var deliveryStack = new StackLayout
                {
                    Margin = new Thickness(0, 5, 0, 0),
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.EndAndExpand,
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
                Grid.SetRow(deliveryStack, 1);
                Grid.SetColumn(deliveryStack, 0);
                // Spanning all three columns lets EndAndExpand push this line to the right edge of
                // the whole row, not just the first column.
                Grid.SetColumnSpan(deliveryStack, 3);

                var deliveringByLabel = new Label
                {
                    Text = "Delivering By: ",
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    FontAttributes = FontAttributes.Italic,
                    VerticalOptions = LayoutOptions.EndAndExpand
                };
                deliveryStack.Children.Add(deliveringByLabel);

                var deliverymanNameLabel = new Label();
                deliverymanNameLabel.SetBinding(Label.TextProperty, "DeliverymanName");
                deliverymanNameLabel.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
                deliverymanNameLabel.FontAttributes = FontAttributes.Italic;
                deliverymanNameLabel.VerticalOptions = LayoutOptions.EndAndExpand;
                deliveryStack.Children.Add(deliverymanNameLabel);

                var dialImage = new Image
                {
                    Source = "dial.png",
                    HeightRequest = 30,
                    WidthRequest = 30
                };
                dialImage.SetBinding(VisualElement.IsVisibleProperty, "DeliverymanMobile", converter: (IValueConverter)FindResource("Visibility"));

                var dialTap = new TapGestureRecognizer();
                // The command is taken from the root element's BindingContext rather than from the
                // row item. Every row therefore shares one DialCommand, while the command
                // parameter below identifies which row was tapped.
                dialTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.DialCommand", source: FindByName("root")));
                // The path "." passes the whole row item as the command parameter.
                dialTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                dialImage.GestureRecognizers.Add(dialTap);
                deliveryStack.Children.Add(dialImage);
                grid.Children.Add(deliveryStack);

                cell.View = grid;
                return cell;
            }

            /// <summary>
            /// Returns the first resource under the key, in this order: parent elements' Resources,
            /// parent ResourceDictionaries, then the application's resources. It returns null if
            /// nothing matches.
            /// </summary>
            private object FindResource(string key)
            {
                if (parentValues != null)
                {
                    foreach (var value in parentValues)
                    {
                        // For a VisualElement entry, its own Resources dictionary is checked
                        // first. A plain ResourceDictionary entry is checked directly in the next
                        // test.
                        if (value is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var elementResource))
                            return elementResource;
                        if (value is ResourceDictionary dictionary && dictionary.TryGetValue(key, out var dictionaryResource))
                            return dictionaryResource;
                    }
                }
                // The application-level resources are checked only after every parent entry has
                // been tried.
                if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var applicationResource))
                    return applicationResource;
                return null;
            }

            /// <summary>
            /// Returns the first element registered under the name in the name scope of any
            /// BindableObject in parentValues. It returns null when parentValues is null or no
            /// scope holds the name.
            /// </summary>
            private object FindByName(string name)
            {
                if (parentValues == null)
                    return null;
                foreach (var value in parentValues)
                {
                    if (value is BindableObject bindable)
                    {
                        // Entries without a name scope give a null scope here. The
                        // null-conditional call then yields null, and the loop moves on to the
                        // next entry.
                        var scope = NameScope.GetNameScope(bindable);
                        var found = scope?.FindByName(name);
                        if (found != null)
                            return found;
                    }
                }
                return null;
            }
        }
    }
}
