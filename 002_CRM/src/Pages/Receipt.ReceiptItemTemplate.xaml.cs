/*
 * Builds in code the list cell for one receipt row: a grid with the document number and discount,
 * the date, the pending amount and a selection checkbox, each bound to the row's binding context.
 * LoadDataTemplate creates the views. FindReference and FindResource look up a named element or a
 * resource by walking parentValues in array order, so that field must be set before
 * LoadDataTemplate runs. The checkbox raises the SelectedCommand taken from the binding context of
 * the element named "root", and passes the row item as the parameter.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using InputKitCheckBox = Plugin.InputKit.Shared.Controls.CheckBox;

namespace CRM.Pages
{
    public partial class Receipt : Xamarin.Forms.ContentPage
    {
        private sealed partial class ReceiptItemTemplate
        {
            /// <summary>
            /// Scanned in array order by both lookups, and the first match wins; a null array makes
            /// either lookup throw.
            /// </summary>
            internal object[] parentValues;
            internal Receipt root;

            internal object LoadDataTemplate()
            {
                var layout = new Grid
                {
                    RowSpacing = 0,
                    Margin = new Thickness(0, 5, 0, 5)
                };
                layout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                layout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                layout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                layout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // Star widths 8:3:3:2 share 16 parts, so a 320-unit-wide row gives columns of 160,
                // 60, 60 and 40.
                layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8, GridUnitType.Star) });
                layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
                layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
                layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });

                var numberStack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 0
                };
                Grid.SetRow(numberStack, 0);
                Grid.SetColumn(numberStack, 0);

                var documentNumberLabel = new Label { VerticalOptions = LayoutOptions.CenterAndExpand };
                documentNumberLabel.SetBinding(Label.TextProperty, new Binding("DocumentNumber"));
                numberStack.Children.Add(documentNumberLabel);

                var discountLabel = new Label { Margin = new Thickness(5, 0, 0, 0) };
                // A Discount of 10 shows as "(10%)".
                discountLabel.SetBinding(Label.TextProperty, new Binding("Discount", stringFormat: "({0}%)"));
                discountLabel.FontSize = Device.GetNamedSize(NamedSize.Micro, discountLabel);
                discountLabel.VerticalOptions = LayoutOptions.CenterAndExpand;
                // The converter comes from the "Visibility" resource, found on an ancestor or else
                // in the application resources.
                discountLabel.SetBinding(VisualElement.IsVisibleProperty,
                    new Binding("Discount", converter: (IValueConverter)FindResource("Visibility")));
                numberStack.Children.Add(discountLabel);
                layout.Children.Add(numberStack);

                var documentDateLabel = new Label();
                Grid.SetRow(documentDateLabel, 0);
                Grid.SetColumn(documentDateLabel, 1);
                // Shows two-digit day, month and year separated by dashes.
                documentDateLabel.SetBinding(Label.TextProperty, new Binding("DocumentDate", stringFormat: "{0:dd-MM-yy}"));
                documentDateLabel.VerticalOptions = LayoutOptions.CenterAndExpand;
                layout.Children.Add(documentDateLabel);

                var pendingAmountLabel = new Label();
                Grid.SetRow(pendingAmountLabel, 0);
                Grid.SetColumn(pendingAmountLabel, 2);
                // A PendingAmount of 12.5 shows as "12.50", right-aligned in its column.
                pendingAmountLabel.SetBinding(Label.TextProperty, new Binding("PendingAmount", stringFormat: "{0:0.00}"));
                pendingAmountLabel.HorizontalTextAlignment = TextAlignment.End;
                pendingAmountLabel.VerticalOptions = LayoutOptions.CenterAndExpand;
                layout.Children.Add(pendingAmountLabel);

                // The fixed 45-unit height gives the checkbox a steady touch area at the top of
                // its column.
                var checkBoxHost = new Grid
                {
                    HeightRequest = 45,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Start
                };
                Grid.SetRow(checkBoxHost, 0);
                Grid.SetColumn(checkBoxHost, 3);

                var selectedCheckBox = new InputKitCheckBox();
                selectedCheckBox.SetBinding(InputKitCheckBox.IsCheckedProperty, new Binding("Selected"));
                // The source is the element named "root", so the command comes from that element's
                // binding context rather than from the row item.
                selectedCheckBox.SetBinding(InputKitCheckBox.CheckChangedCommandProperty,
                    new Binding("BindingContext.SelectedCommand", source: FindReference("root")));
                // "." binds the whole row item, so the command receives the item whose box
                // changed.
                selectedCheckBox.SetBinding(InputKitCheckBox.CommandParameterProperty, new Binding("."));
                checkBoxHost.Children.Add(selectedCheckBox);
                layout.Children.Add(checkBoxHost);

                // The grid is wrapped in a ViewCell because a list item template returns a cell
                // rather than a bare view.
                return new ViewCell { View = layout };
            }

            private object FindReference(string name)
            {
                // Only bindable parents that carry a name scope are searched; parents without a
                // scope or without the name are skipped.
                foreach (var parent in parentValues)
                {
                    if (parent is BindableObject bindable)
                    {
                        var scope = NameScope.GetNameScope(bindable);
                        var found = scope?.FindByName(name);
                        if (found != null)
                            return found;
                    }
                }
                // With no match, null is returned and the caller gets a binding with a null
                // source.
                return null;
            }

            private object FindResource(string key)
            {
                foreach (var parent in parentValues)
                {
                    // Parents without a resource dictionary, or without the key, are passed over.
                    if (parent is VisualElement element && element.Resources != null
                        && element.Resources.TryGetValue(key, out var value))
                        return value;
                }
                // When no ancestor holds the key, the application dictionary is used, and its
                // indexer throws if the key is missing there too.
                return Application.Current.Resources[key];
            }
        }
    }
}
