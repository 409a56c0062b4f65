/*
 * Builds the row template for the payment page's list of documents, in which each row is a
 * ViewCell bound to one document item. The row shows the item's number, an optional discount
 * percentage, its date, its pending amount and a checkbox. The checkbox follows the item's
 * Selected value. When toggled, it runs SelectedCommand from the page's own BindingContext and
 * passes the row item as the parameter. The visibility converter comes from the page resources
 * first, then from the application resources.
 */
using CRM.Helpers;
using CRM.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CRM.Pages
{
    public partial class MakePayment : BackSensePage
    {
        #region Templates

        private DataTemplate CreateDocumentTemplate()
        {
            // The factory lambda runs for each cell the list creates, so every row gets its own
            // grid and controls.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    RowSpacing = 0,
                    Margin = new Thickness(0, 5, 0, 5)
                };
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // Star widths split the row 8:3:3:2, so on a 320-wide row the number column gets
                // 160 and the checkbox column gets 40.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });

                var numberStack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 0
                };
                Grid.SetRow(numberStack, 0);
                Grid.SetColumn(numberStack, 0);

                var numberLabel = new Label { VerticalOptions = LayoutOptions.CenterAndExpand };
                numberLabel.SetBinding(Label.TextProperty, "DocumentNumber");
                numberStack.Children.Add(numberLabel);

                var discountLabel = new Label
                {
                    Margin = new Thickness(5, 0, 0, 0),
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                // A Discount of 10 renders as "(10%)" beside the document number.
                discountLabel.SetBinding(Label.TextProperty, "Discount", stringFormat: "({0}%)");
                // Page resources take priority over application resources; if neither defines
                // "Visibility", the cast gives null and no converter is applied.
                object visibilityConverter;
                if (!Resources.TryGetValue("Visibility", out visibilityConverter))
                    Application.Current.Resources.TryGetValue("Visibility", out visibilityConverter);
                discountLabel.SetBinding(VisualElement.IsVisibleProperty, "Discount", converter: (IValueConverter)visibilityConverter);
                numberStack.Children.Add(discountLabel);
                grid.Children.Add(numberStack);

                var dateLabel = new Label { VerticalOptions = LayoutOptions.CenterAndExpand };
                Grid.SetRow(dateLabel, 0);
                Grid.SetColumn(dateLabel, 1);
                // Shows day, month and two-digit year separated by dashes.
                dateLabel.SetBinding(Label.TextProperty, "DocumentDate", stringFormat: "{0:dd-MM-yy}");
                grid.Children.Add(dateLabel);

                var pendingLabel = new Label
                {
                    HorizontalTextAlignment = TextAlignment.End,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                Grid.SetRow(pendingLabel, 0);
                Grid.SetColumn(pendingLabel, 2);
                // Always two decimals, so 12.5 is shown as 12.50.
                pendingLabel.SetBinding(Label.TextProperty, "PendingAmount", stringFormat: "{0:0.00}");
                grid.Children.Add(pendingLabel);

                // The fixed height of 45 keeps the checkbox cell the same size on every row,
                // pinned to the top of row 0.
                var checkGrid = new Grid
                {
                    HeightRequest = 45,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Start
                };
                Grid.SetRow(checkGrid, 0);
                Grid.SetColumn(checkGrid, 3);

                var selectedCheckBox = new Plugin.InputKit.Shared.Controls.CheckBox();
                selectedCheckBox.SetBinding(Plugin.InputKit.Shared.Controls.CheckBox.IsCheckedProperty, "Selected");
                // The source is the page, so the path reaches the page's context rather than the
                // row item, which is the cell's own context.
                selectedCheckBox.SetBinding(Plugin.InputKit.Shared.Controls.CheckBox.CheckChangedCommandProperty,
                    new Binding("BindingContext.SelectedCommand", source: this));
                // "." passes the whole row item, so the command knows which document was toggled.
                selectedCheckBox.SetBinding(Plugin.InputKit.Shared.Controls.CheckBox.CommandParameterProperty, ".");
                checkGrid.Children.Add(selectedCheckBox);
                grid.Children.Add(checkGrid);

                return new ViewCell { View = grid };
            });
        }

        #endregion Templates
    }
}
