/*
 * Builds the list cell for one pending delivery on the DeliveriesDetail page. The cell is a
 * three-column, two-row grid showing the bill number and date, the customer details, the bill
 * amount, and a row of tappable icons. LoadDataTemplate creates the cell, its name scope and every
 * view. It binds the labels to the row's own binding context and the icon taps to commands on the
 * page's binding context. Each StaticResource or Reference lookup gets its services from
 * CreateServiceProvider, whose parent chain is the element path just built followed by
 * parentValues, so parentValues must be set before LoadDataTemplate runs.
 */
#pragma warning disable
using System;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Xaml.Internals;

namespace CRM.Pages
{
    public partial class DeliveriesDetail : ContentPage
    {
        private sealed partial class PendingDeliveryTemplate
        {
            /// <summary>
            /// Ancestors outside this cell. CreateServiceProvider appends them after the in-cell
            /// chain so lookups can climb past the cell. Its Length is read on every lookup, so it
            /// must not be null.
            /// </summary>
            internal object[] parentValues;
            internal DeliveriesDetail root;

            /// <summary>
            /// Each call returns a new ViewCell with its own views and name scope, so rows never
            /// share controls.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var cell = new ViewCell();
                var nameScope = new NameScope();
                // The scope is attached to the cell so that reference lookups made while building
                // this row have a scope at the bottom of the parent chain.
                NameScope.SetNameScope(cell, nameScope);

                // Both rows size to their content, and the columns share width 5:8:4. For example,
                // 352 units minus 6 of padding and 6 of column spacing leaves 340, giving columns
                // of 100, 160 and 80.
                var grid = new Grid
                {
                    RowSpacing = 5,
                    ColumnSpacing = 3,
                    Padding = new Thickness(3, 0, 3, 0),
                    RowDefinitions =
                    {
                        new RowDefinition
                            { Height = (GridLength) new GridLengthTypeConverter().ConvertFromInvariantString("Auto") },
                        new RowDefinition
                            { Height = (GridLength) new GridLengthTypeConverter().ConvertFromInvariantString("Auto") }
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition
                            { Width = (GridLength) new GridLengthTypeConverter().ConvertFromInvariantString("5*") },
                        new ColumnDefinition
                            { Width = (GridLength) new GridLengthTypeConverter().ConvertFromInvariantString("8*") },
                        new ColumnDefinition
                            { Width = (GridLength) new GridLengthTypeConverter().ConvertFromInvariantString("4*") }
                    }
                };

                // Row 0, column 0 holds the bill number stacked above the bill date.
                var billStack = new StackLayout { Spacing = 0, VerticalOptions = LayoutOptions.StartAndExpand };
                Grid.SetRow(billStack, 0);
                Grid.SetColumn(billStack, 0);

                var billNumberLabel = new Label
                {
                    TextColor = Color.Goldenrod,
                    FontAttributes = (FontAttributes) new FontAttributesConverter().ConvertFromInvariantString("Bold"),
                    HorizontalOptions = LayoutOptions.StartAndExpand
                };
                // A binding with only a Path reads from the cell's BindingContext, which is the
                // delivery item shown in this row.
                billNumberLabel.SetBinding(Label.TextProperty, new Binding { Path = "BillNumber" });
                billStack.Children.Add(billNumberLabel);

                var billDateLabel = new Label { HorizontalOptions = LayoutOptions.StartAndExpand };
                // The format shows the day, month and two-digit year separated by hyphens when
                // BillDate holds a date value.
                billDateLabel.SetBinding(Label.TextProperty, new Binding
                {
                    StringFormat = "{0:dd-MM-yy}",
                    Path = "BillDate"
                });
                billStack.Children.Add(billDateLabel);
                grid.Children.Add(billStack);

                var customerStack = new StackLayout { Spacing = 0, VerticalOptions = LayoutOptions.StartAndExpand };
                Grid.SetRow(customerStack, 0);
                Grid.SetColumn(customerStack, 1);

                // Tail truncation keeps the customer name on one line, ending in an ellipsis when
                // it is too long.
                var customerNameLabel = new Label { LineBreakMode = LineBreakMode.TailTruncation };
                customerNameLabel.SetBinding(Label.TextProperty, new Binding { Path = "CustomerName" });
                customerNameLabel.FontAttributes = (FontAttributes) new FontAttributesConverter()
                    .ConvertFromInvariantString("Bold,Italic");
                customerStack.Children.Add(customerNameLabel);

                // Character wrapping lets a long address run over several lines instead of being
                // cut off.
                var addressLabel = new Label { LineBreakMode = LineBreakMode.CharacterWrap };
                addressLabel.SetBinding(Label.TextProperty, new Binding { Path = "Address" });
                // A second binding on the same Address path drives IsVisible through the
                // "Visibility" converter, so the label's visibility follows the address value.
                var addressVisibility = new Binding { Path = "Address" };
                // The resource is found by walking the parent chain given here: binding, label,
                // stack, grid, cell, then parentValues. If no element in that chain holds the key,
                // ProvideValue throws.
                addressVisibility.Converter = (IValueConverter) new StaticResourceExtension { Key = "Visibility" }
                    .ProvideValue(CreateServiceProvider(nameScope, "Converter", 109, 103,
                        addressVisibility, addressLabel, customerStack, grid, cell));
                addressLabel.SetBinding(VisualElement.IsVisibleProperty, addressVisibility);
                customerStack.Children.Add(addressLabel);

                // City follows the same pattern as Address, with its own visibility binding
                // through the same converter.
                var cityLabel = new Label { LineBreakMode = LineBreakMode.TailTruncation };
                cityLabel.SetBinding(Label.TextProperty, new Binding { Path = "City" });
                var cityVisibility = new Binding { Path = "City" };
                cityVisibility.Converter = (IValueConverter) new StaticResourceExtension { Key = "Visibility" }
                    .ProvideValue(CreateServiceProvider(nameScope, "Converter", 110, 101,
                        cityVisibility, cityLabel, customerStack, grid, cell));
                cityLabel.SetBinding(VisualElement.IsVisibleProperty, cityVisibility);
                customerStack.Children.Add(cityLabel);

                // The payment type is the last line of the customer column and is shown in bold.
                var paymentTypeLabel = new Label { LineBreakMode = LineBreakMode.TailTruncation };
                paymentTypeLabel.SetBinding(Label.TextProperty, new Binding { Path = "PaymentType" });
                paymentTypeLabel.FontAttributes = (FontAttributes) new FontAttributesConverter()
                    .ConvertFromInvariantString("Bold");
                customerStack.Children.Add(paymentTypeLabel);
                grid.Children.Add(customerStack);

                // Row 0, column 2 holds only the bill amount.
                var amountStack = new StackLayout();
                Grid.SetRow(amountStack, 0);
                Grid.SetColumn(amountStack, 2);

                var billAmountLabel = new Label();
                // "0.00" always shows two decimals. For example, 1234.5 becomes "1234.50", using
                // the current culture's decimal separator.
                billAmountLabel.SetBinding(Label.TextProperty, new Binding
                {
                    StringFormat = "{0:0.00}",
                    Path = "BillAmount"
                });
                billAmountLabel.FontAttributes = (FontAttributes) new FontAttributesConverter()
                    .ConvertFromInvariantString("Bold,Italic");
                // EndAndExpand pushes the amount to the right edge of its column.
                billAmountLabel.HorizontalOptions = LayoutOptions.EndAndExpand;
                amountStack.Children.Add(billAmountLabel);
                grid.Children.Add(amountStack);

                // The icon row sits in row 1 and spans columns 1 and 2, right-aligned, leaving
                // column 0 of that row empty.
                var actionStack = new StackLayout
                {
                    Spacing = 5,
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
                Grid.SetRow(actionStack, 1);
                Grid.SetColumn(actionStack, 1);
                Grid.SetColumnSpan(actionStack, 2);

                var directionImage = new Image
                {
                    Source = (ImageSource) new ImageSourceConverter().ConvertFromInvariantString("direction.png"),
                    HeightRequest = 32
                };
                // The direction icon appears only when the item's HasGeoLocation is true.
                directionImage.SetBinding(VisualElement.IsVisibleProperty, new Binding { Path = "HasGeoLocation" });
                var directionTap = new TapGestureRecognizer();
                // Setting the Source to the element named "root" makes
                // "BindingContext.DirectionCommand" read from that element's context instead of
                // the delivery item.
                var directionCommand = new Binding { Path = "BindingContext.DirectionCommand" };
                // The name "root" is resolved through the reference provider, which searches the
                // name scopes of the parent chain. parentValues must therefore reach an element
                // whose scope holds that name, or ProvideValue throws.
                directionCommand.Source = new ReferenceExtension { Name = "root" }
                    .ProvideValue(CreateServiceProvider(nameScope, "Source", 122, 53,
                        directionCommand, directionTap, directionImage, actionStack, grid, cell));
                directionTap.SetBinding(TapGestureRecognizer.CommandProperty, directionCommand);
                // An empty Binding passes the row's whole BindingContext, the delivery item, as
                // the command parameter.
                directionTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding());
                directionImage.GestureRecognizers.Add(directionTap);
                actionStack.Children.Add(directionImage);

                var pinImage = new Image
                {
                    Source = (ImageSource) new ImageSourceConverter().ConvertFromInvariantString("pin.png"),
                    HeightRequest = 32
                };
                // The pin icon reuses the Address visibility rule, so it hides together with the
                // address label.
                var pinVisibility = new Binding { Path = "Address" };
                pinVisibility.Converter = (IValueConverter) new StaticResourceExtension { Key = "Visibility" }
                    .ProvideValue(CreateServiceProvider(nameScope, "Converter", 127, 84,
                        pinVisibility, pinImage, actionStack, grid, cell));
                pinImage.SetBinding(VisualElement.IsVisibleProperty, pinVisibility);
                var geoTap = new TapGestureRecognizer();
                // Like the direction command, GeoCommand is read from the context of the element
                // named "root", and its parameter is the row's item.
                var geoCommand = new Binding { Path = "BindingContext.GeoCommand" };
                geoCommand.Source = new ReferenceExtension { Name = "root" }
                    .ProvideValue(CreateServiceProvider(nameScope, "Source", 130, 53,
                        geoCommand, geoTap, pinImage, actionStack, grid, cell));
                geoTap.SetBinding(TapGestureRecognizer.CommandProperty, geoCommand);
                geoTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding());
                pinImage.GestureRecognizers.Add(geoTap);
                actionStack.Children.Add(pinImage);

                // The preview icon has no visibility binding, so it shows on every row and always
                // sends taps to DeliveringCommand.
                var previewImage = new Image
                {
                    Source = (ImageSource) new ImageSourceConverter().ConvertFromInvariantString("preview.png"),
                    HeightRequest = 32
                };
                var deliveringTap = new TapGestureRecognizer();
                var deliveringCommand = new Binding { Path = "BindingContext.DeliveringCommand" };
                deliveringCommand.Source = new ReferenceExtension { Name = "root" }
                    .ProvideValue(CreateServiceProvider(nameScope, "Source", 138, 53,
                        deliveringCommand, deliveringTap, previewImage, actionStack, grid, cell));
                deliveringTap.SetBinding(TapGestureRecognizer.CommandProperty, deliveringCommand);
                deliveringTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding());
                previewImage.GestureRecognizers.Add(deliveringTap);
                actionStack.Children.Add(previewImage);
                grid.Children.Add(actionStack);

                // The grid becomes the cell's only view, so every element built above is reachable
                // through it.
                cell.View = grid;
                return cell;
            }

            /// <summary>
            /// Bundles the services that a markup extension's ProvideValue reads: value target,
            /// reference provider, type resolver and line info.
            /// </summary>
            private XamlServiceProvider CreateServiceProvider(NameScope nameScope, string targetProperty,
                int line, int column, params object[] values)
            {
                // The parent list is ordered nearest first: the caller's values, then
                // parentValues. For example, 5 values and 2 parent values give an array of 7, with
                // the caller's values at indices 0–4 and the parent values at 5–6.
                var parents = new object[values.Length + parentValues.Length];
                Array.Copy(values, 0, parents, 0, values.Length);
                Array.Copy(parentValues, 0, parents, values.Length, parentValues.Length);

                // The target property is looked up by name on BindingExtension and is null if no
                // such property exists. The name scope passed here is where reference lookups
                // begin.
                var valueTarget = new SimpleValueTargetProvider(parents,
                    typeof(BindingExtension).GetRuntimeProperty(targetProperty), nameScope);

                var serviceProvider = new XamlServiceProvider();
                serviceProvider.Add(typeof(IProvideValueTarget), valueTarget);
                // One object serves both roles, so resource and reference lookups see the same
                // parent chain and scope.
                serviceProvider.Add(typeof(IReferenceProvider), valueTarget);

                // The prefixes map the Forms and XAML schemas and the app's own CLR namespaces.
                // This lets the type resolver resolve prefixed type names against this class's
                // assembly.
                var namespaces = new XmlNamespaceResolver();
                namespaces.Add("", "http://xamarin.com/schemas/2014/forms");
                namespaces.Add("x", "http://schemas.microsoft.com/winfx/2009/xaml");
                namespaces.Add("scroll", "clr-namespace:CRM.Shared.InfiniteScrolling");
                namespaces.Add("event", "clr-namespace:CRM.Shared.EventToCommand");
                namespaces.Add("helper", "clr-namespace:CRM.Helpers");
                namespaces.Add("c", "clr-namespace:CRM.Controls");
                serviceProvider.Add(typeof(IXamlTypeResolver),
                    new XamlTypeResolver(namespaces, typeof(PendingDeliveryTemplate).GetTypeInfo().Assembly));
                // The line and column given by each caller are reported as the position of any
                // error raised by the extension.
                serviceProvider.Add(typeof(IXmlLineInfoProvider),
                    new XmlLineInfoProvider(new XmlLineInfo(line, column)));
                return serviceProvider;
            }
        }
    }
}
