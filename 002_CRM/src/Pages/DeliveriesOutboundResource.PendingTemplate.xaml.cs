/*
 * Builds in code the list cell for one pending delivery. The cell is a three-row grid: the
 * supplier on top, then the bill, customer and amount, then a strip of tappable icons.
 * LoadDataTemplate creates the whole view tree and binds each label to a property of the row's
 * binding context. FindResource and FindByName both search parentValues in order, and FindResource
 * also falls back to the application's resources. Each tap command is bound against the element
 * named "root" found this way, and the tapped row's item is passed as the command parameter.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace CRM.Pages
{
    public partial class DeliveriesOutboundResource : ContentPage
    {
        private sealed partial class PendingDeliveryTemplate
        {
            /// <summary>
            /// Objects searched in array order by both lookups, and the first match wins. A null
            /// array is allowed: FindByName then returns null, and FindResource goes straight to
            /// the application resources.
            /// </summary>
            internal object[] parentValues;
            internal DeliveriesOutboundResource root;

            internal object LoadDataTemplate()
            {
                var cell = new ViewCell();
                // Gives each created cell its own name scope, separate from any scope held by the
                // objects in parentValues.
                NameScope.SetNameScope(cell, new NameScope());

                // If the key is missing or the resource is not an IValueConverter, the cast yields
                // null and every visibility binding below that uses it passes the raw bound value
                // to IsVisible.
                var visibility = FindResource("Visibility") as IValueConverter;

                var grid = new Grid
                {
                    ColumnSpacing = 3,
                    Padding = new Thickness(3, 5, 3, 5)
                };
                // All three rows size to their content, so the height of a hidden row's content
                // collapses instead of leaving a gap.
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // Star widths split the width left after the two 3-unit column gaps in the ratio
                // 5:9:4. For example, 186 units leaves 180, so the columns get 50, 90 and 40.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(9, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) });

                // Supplier
                var supplierLayout = new StackLayout
                {
                    Spacing = 0,
                    VerticalOptions = LayoutOptions.StartAndExpand
                };
                Grid.SetRow(supplierLayout, 0);
                Grid.SetColumn(supplierLayout, 0);
                // The supplier block spans all three columns of row 0, so a long name truncates at
                // the cell's full width rather than at one column.
                Grid.SetColumnSpan(supplierLayout, 3);
                // Visibility follows SupplierName through the converter, so the whole supplier row
                // can disappear for items without one.
                supplierLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("SupplierName", converter: visibility));

                var supplierLabel = new Label
                {
                    LineBreakMode = LineBreakMode.TailTruncation,
                    FontAttributes = FontAttributes.Bold | FontAttributes.Italic
                };
                supplierLabel.SetBinding(Label.TextProperty, new Binding("SupplierName"));
                supplierLayout.Children.Add(supplierLabel);
                grid.Children.Add(supplierLayout);

                // Bill number and date
                var billLayout = new StackLayout
                {
                    Spacing = 0,
                    VerticalOptions = LayoutOptions.StartAndExpand
                };
                // Row 1, column 0 stacks the bill number above the bill date.
                Grid.SetRow(billLayout, 1);
                Grid.SetColumn(billLayout, 0);

                var billNumberLabel = new Label
                {
                    TextColor = Color.Goldenrod,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.StartAndExpand
                };
                billNumberLabel.SetBinding(Label.TextProperty, new Binding("BillNumber"));
                billLayout.Children.Add(billNumberLabel);

                var billDateLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand
                };
                // The date is shown as two-digit day, month and year separated by dashes.
                billDateLabel.SetBinding(Label.TextProperty, new Binding("BillDate", stringFormat: "{0:dd-MM-yy}"));
                billLayout.Children.Add(billDateLabel);
                grid.Children.Add(billLayout);

                // Customer
                var customerLayout = new StackLayout
                {
                    Spacing = 0,
                    VerticalOptions = LayoutOptions.StartAndExpand
                };
                Grid.SetRow(customerLayout, 1);
                Grid.SetColumn(customerLayout, 1);

                var customerLabel = new Label
                {
                    FontAttributes = FontAttributes.Bold | FontAttributes.Italic
                };
                customerLabel.SetBinding(Label.TextProperty, new Binding("CustomerName"));
                customerLayout.Children.Add(customerLabel);

                var addressLabel = new Label
                {
                    LineBreakMode = LineBreakMode.CharacterWrap
                };
                addressLabel.SetBinding(Label.TextProperty, new Binding("Address"));
                // Address drives both the text and the visibility, so an address the converter
                // maps to hidden leaves no empty line in the customer block.
                addressLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Address", converter: visibility));
                customerLayout.Children.Add(addressLabel);

                var cityLabel = new Label
                {
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                cityLabel.SetBinding(Label.TextProperty, new Binding("City"));
                cityLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("City", converter: visibility));
                customerLayout.Children.Add(cityLabel);

                var paymentTypeLabel = new Label
                {
                    LineBreakMode = LineBreakMode.TailTruncation,
                    FontAttributes = FontAttributes.Bold
                };
                paymentTypeLabel.SetBinding(Label.TextProperty, new Binding("PaymentType"));
                // PaymentType has no visibility binding, so this label stays in the layout
                // whatever its value.
                customerLayout.Children.Add(paymentTypeLabel);
                grid.Children.Add(customerLayout);

                // Amount
                var amountLabel = new Label
                {
                    FontAttributes = FontAttributes.Bold | FontAttributes.Italic,
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
                Grid.SetRow(amountLabel, 1);
                Grid.SetColumn(amountLabel, 2);
                // The format keeps exactly two decimals without a thousands separator; 1234.5
                // shows as 1234.50, using the current culture's decimal mark.
                amountLabel.SetBinding(Label.TextProperty, new Binding("BillAmount", stringFormat: "{0:0.00}"));
                grid.Children.Add(amountLabel);

                // Actions
                var actionsLayout = new StackLayout
                {
                    Spacing = 5,
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
                Grid.SetRow(actionsLayout, 2);
                Grid.SetColumn(actionsLayout, 1);
                // The icon strip sits in row 2 across the last two columns and is pushed to the
                // right edge by EndAndExpand.
                Grid.SetColumnSpan(actionsLayout, 2);

                var dialImage = new Image
                {
                    Source = "dial.png",
                    HeightRequest = 30,
                    WidthRequest = 30,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                Grid.SetColumn(dialImage, 1);
                // The dial icon appears only when MobileNPhone passes the visibility converter.
                dialImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("MobileNPhone", converter: visibility));
                dialImage.GestureRecognizers.Add(CreateTap("BindingContext.DialCommand"));
                actionsLayout.Children.Add(dialImage);

                var directionImage = new Image
                {
                    Source = "direction.png",
                    HeightRequest = 32
                };
                // HasGeoLocation is bound without a converter, so it must already be a boolean for
                // the icon to show or hide.
                directionImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasGeoLocation"));
                directionImage.GestureRecognizers.Add(CreateTap("BindingContext.DirectionCommand"));
                actionsLayout.Children.Add(directionImage);

                var pinImage = new Image
                {
                    Source = "pin.png",
                    HeightRequest = 32
                };
                // The pin uses the same Address condition as the address label, so the icon and
                // the text appear together.
                pinImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("Address", converter: visibility));
                pinImage.GestureRecognizers.Add(CreateTap("BindingContext.GeoCommand"));
                actionsLayout.Children.Add(pinImage);

                var previewImage = new Image
                {
                    Source = "preview.png",
                    HeightRequest = 32
                };
                // The preview icon has no visibility binding, so it is offered for every row.
                previewImage.GestureRecognizers.Add(CreateTap("BindingContext.DeliveringCommand"));
                actionsLayout.Children.Add(previewImage);

                grid.Children.Add(actionsLayout);

                cell.View = grid;
                return cell;
            }

            /// <summary>
            /// The command binding resolves its path against the element named "root", so
            /// "BindingContext.DialCommand" reads DialCommand from that element's binding context
            /// rather than from the row item. The parameter binding "." then hands the row's own
            /// binding context, the delivery item, to that command.
            /// </summary>
            private TapGestureRecognizer CreateTap(string commandPath)
            {
                var tap = new TapGestureRecognizer();
                tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(commandPath, source: FindByName("root")));
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                return tap;
            }

            /// <summary>
            /// Walks parentValues in order, skipping entries that are not bindable or carry no name
            /// scope, and returns the first non-null match. It returns null when nothing matches.
            /// </summary>
            private object FindByName(string name)
            {
                if (parentValues == null)
                    return null;

                foreach (var value in parentValues)
                {
                    var bindable = value as BindableObject;
                    if (bindable == null)
                        continue;

                    var scope = NameScope.GetNameScope(bindable);
                    if (scope == null)
                        continue;

                    var found = scope.FindByName(name);
                    if (found != null)
                        return found;
                }
                return null;
            }

            /// <summary>
            /// Looks in each VisualElement's own Resources in parentValues order before the
            /// application-wide dictionary, so a key defined closer to the cell overrides the same
            /// key defined at application level.
            /// </summary>
            private object FindResource(string key)
            {
                if (parentValues != null)
                {
                    foreach (var value in parentValues)
                    {
                        var element = value as VisualElement;
                        object resource;
                        if (element != null && element.Resources != null && element.Resources.TryGetValue(key, out resource))
                            return resource;
                    }
                }

                object appResource;
                // The application-level dictionary is the last place searched; a key found nowhere
                // yields null.
                if (Application.Current != null && Application.Current.Resources != null
                    && Application.Current.Resources.TryGetValue(key, out appResource))
                    return appResource;

                return null;
            }
        }
    }
}
