/*
 * Builds, in code, the list cell for one distributor row: a ViewCell whose grid shows the name,
 * address and contact lines, a detail toggle, a dial button, and the pending and pickup counts.
 * LoadDataTemplate creates the whole view tree on each call and binds its labels to properties of
 * the row's binding context. A visibility converter, looked up by key once per call, hides the
 * optional fields. Both lookup helpers search parentValues first, so that array should be filled
 * before LoadDataTemplate runs, or the lookups fall back to application resources and a null dial
 * source.
 */
namespace CRM.Pages {
    using global::Xamarin.Forms;
    using global::Xamarin.Forms.Xaml;

    public partial class DeliveriesOutboundResource : global::Xamarin.Forms.ContentPage {
        private sealed partial class MappedDistributorTemplate {
            /// <summary>
            /// Searched in array order by both lookup helpers. A null array is accepted and skips
            /// straight to the fallback paths.
            /// </summary>
            internal object[] parentValues;
            internal DeliveriesOutboundResource root;

            internal object LoadDataTemplate() {
                // Resolved once and shared by every optional label, stack and image below. If the
                // key is in neither the parents' resources nor the application resources, this
                // throws XamlParseException and no cell is built.
                var visibility = (IValueConverter)FindStaticResource("Visibility");

                var cellGrid = new Grid {
                    ColumnSpacing = 3,
                    Padding = new Thickness(3, 0, 3, 0),
                    Margin = new Thickness(0)
                };
                cellGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                cellGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // The star widths 8:1:1 split the space left after padding and spacing. For
                // example, a 400-unit cell loses 6 to padding and 6 to the two column spacings,
                // leaving 388: 310.4 for details and 38.8 for each count column.
                cellGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8, GridUnitType.Star) });
                cellGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                cellGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                var detailsStack = new StackLayout { Spacing = 0, Orientation = StackOrientation.Vertical };
                Grid.SetRow(detailsStack, 0);
                Grid.SetColumn(detailsStack, 0);

                var headerGrid = new Grid();
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var nameLabel = new Label {
                    FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                    FontAttributes = FontAttributes.Bold | FontAttributes.Italic
                };
                Grid.SetColumn(nameLabel, 0);
                nameLabel.SetBinding(Label.TextProperty, "Name");
                headerGrid.Children.Add(nameLabel);

                var toggleImage = new Image { HeightRequest = 30, WidthRequest = 30 };
                Grid.SetColumn(toggleImage, 1);
                // Both the icon and the tap command come from the row's own context, so each row
                // toggles its own detail state.
                toggleImage.SetBinding(Image.SourceProperty, "CompanionDetailImage");
                var toggleTap = new TapGestureRecognizer();
                toggleTap.SetBinding(TapGestureRecognizer.CommandProperty, "ToggleDetailCommand");
                toggleImage.GestureRecognizers.Add(toggleTap);
                headerGrid.Children.Add(toggleImage);
                detailsStack.Children.Add(headerGrid);

                var addressGrid = new Grid();
                addressGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                addressGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                addressGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var addressStack = new StackLayout { Spacing = 0, Orientation = StackOrientation.Vertical };
                Grid.SetColumn(addressStack, 0);
                // Each address line hides itself through the converter, which is bound to the same
                // path as its text.
                addressStack.Children.Add(CreateOptionalLabel("Address1", visibility));
                addressStack.Children.Add(CreateOptionalLabel("Address2", visibility));
                addressStack.Children.Add(CreateOptionalLabel("Address3", visibility));

                var cityStack = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 10 };
                cityStack.Children.Add(CreateOptionalLabel("City", visibility));
                cityStack.Children.Add(CreateOptionalLabel("Area", visibility));
                addressStack.Children.Add(cityStack);

                var phoneStack = new StackLayout { Orientation = StackOrientation.Horizontal };
                // Visibility is set on the whole stack, so the fixed "Phone:" caption disappears
                // together with the value.
                phoneStack.SetBinding(VisualElement.IsVisibleProperty, "Phone", converter: visibility);
                phoneStack.Children.Add(new Label { Text = "Phone:", Margin = new Thickness(0, 0, 5, 0), FontAttributes = FontAttributes.Bold });
                var phoneLabel = new Label();
                phoneLabel.SetBinding(Label.TextProperty, "Phone");
                phoneStack.Children.Add(phoneLabel);
                addressStack.Children.Add(phoneStack);

                var mobileStack = new StackLayout { Orientation = StackOrientation.Horizontal };
                // Same pattern as the phone stack, keyed on Cell.
                mobileStack.SetBinding(VisualElement.IsVisibleProperty, "Cell", converter: visibility);
                mobileStack.Children.Add(new Label { Text = "Mobile:", Margin = new Thickness(0, 0, 5, 0), FontAttributes = FontAttributes.Bold });
                var mobileLabel = new Label();
                mobileLabel.SetBinding(Label.TextProperty, "Cell");
                mobileStack.Children.Add(mobileLabel);
                addressStack.Children.Add(mobileStack);

                addressGrid.Children.Add(addressStack);

                var dialImage = new Image {
                    Source = "dial.png",
                    HeightRequest = 30,
                    WidthRequest = 30,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                Grid.SetColumn(dialImage, 1);
                // Visibility of the dial button follows the CellPhone path, which is separate from
                // the Cell path used by the mobile label above.
                dialImage.SetBinding(VisualElement.IsVisibleProperty, "CellPhone", converter: visibility);
                var dialTap = new TapGestureRecognizer();
                // The command is taken from the binding context of the element found by the name
                // "root", so one page-level command serves every row instead of a per-row command.
                dialTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.DialCommand", source: FindByName("root")));
                // Binding to "." passes the row's whole binding context as the parameter, which is
                // how the shared command learns which distributor was tapped.
                dialTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                dialImage.GestureRecognizers.Add(dialTap);
                addressGrid.Children.Add(dialImage);

                detailsStack.Children.Add(addressGrid);
                cellGrid.Children.Add(detailsStack);

                var pendingLabel = new Label { HorizontalOptions = LayoutOptions.Center };
                Grid.SetRow(pendingLabel, 0);
                Grid.SetColumn(pendingLabel, 1);
                // The counts sit in row 0 beside the details stack, centred in the two narrow
                // columns.
                pendingLabel.SetBinding(Label.TextProperty, "PendingCount");
                cellGrid.Children.Add(pendingLabel);

                var pickupLabel = new Label { HorizontalOptions = LayoutOptions.Center };
                Grid.SetRow(pickupLabel, 0);
                Grid.SetColumn(pickupLabel, 2);
                pickupLabel.SetBinding(Label.TextProperty, "PickupCount");
                cellGrid.Children.Add(pickupLabel);

                // A new ViewCell with a new view tree is returned on every call; nothing is cached
                // between calls.
                return new ViewCell { View = cellGrid };
            }

            /// <summary>
            /// Binds both the text and the visibility to the same path, so the label collapses
            /// whenever the converter judges that value should be hidden.
            /// </summary>
            private static Label CreateOptionalLabel(string path, IValueConverter visibility) {
                var label = new Label();
                label.SetBinding(Label.TextProperty, path);
                label.SetBinding(VisualElement.IsVisibleProperty, path, converter: visibility);
                return label;
            }

            /// <summary>
            /// Returns the first match found in the Resources of the VisualElements in
            /// parentValues, in array order, and only then checks Application.Current's resources.
            /// A nearer entry therefore wins over an application-wide one with the same key.
            /// Entries that are not VisualElements, or that have null Resources, are skipped.
            /// </summary>
            private object FindStaticResource(string key) {
                if (parentValues != null) {
                    foreach (var parent in parentValues) {
                        if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
                            return value;
                    }
                }
                var appResources = Application.Current?.Resources;
                if (appResources != null && appResources.TryGetValue(key, out var appValue))
                    return appValue;
                throw new XamlParseException($"StaticResource not found for key {key}");
            }

            /// <summary>
            /// Asks each Element in parentValues to resolve the name in its name scope and returns
            /// the first non-null hit. It returns null when parentValues is null or no parent knows
            /// the name.
            /// </summary>
            private object FindByName(string name) {
                if (parentValues != null) {
                    foreach (var parent in parentValues) {
                        if (parent is Element element) {
                            var found = element.FindByName<object>(name);
                            if (found != null)
                                return found;
                        }
                    }
                }
                return null;
            }
        }
    }
}
