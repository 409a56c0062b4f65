/*
 * Builds, in code, the row template for the payment links list: a grid inside a ViewCell, bound to
 * Date, Supplier and Amount on its first row and Status on its second. LoadLinkTemplate creates
 * one row from that template. The status caption and value get their visibility from a converter
 * found by key, first in the page's resources and then in the application's.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CRM.Pages
{
    public partial class PaymentOut : ContentPage
    {
        #region Templates

        /// <summary>
        /// Builds one payment-link row for the links tab.
        /// </summary>
        private object LoadLinkTemplate() => CreatePaymentItemTemplate().CreateContent();

        private DataTemplate CreatePaymentItemTemplate()
        {
            // The lambda runs each time content is created, so every row gets its own grid and
            // labels.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    RowSpacing = 0,
                    ColumnSpacing = 3,
                    Margin = new Thickness(0, 10, 0, 10)
                };

                for (var row = 0; row < 6; row++)
                {
                    grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                }

                // Star widths split the width 3:7:3, so ignoring spacing a 130-unit row gives 30,
                // 70 and 30 to date, supplier and amount.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(7, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });

                var dateLabel = new Label { HorizontalOptions = LayoutOptions.StartAndExpand };
                // Shows day, month and two-digit year joined by dashes.
                dateLabel.SetBinding(Label.TextProperty, "Date", stringFormat: "{0:dd-MM-yy}");
                grid.Children.Add(dateLabel, 0, 0);

                var supplierLabel = new Label { FontAttributes = FontAttributes.Bold | FontAttributes.Italic };
                supplierLabel.SetBinding(Label.TextProperty, "Supplier");
                grid.Children.Add(supplierLabel, 1, 0);

                var amountLabel = new Label { HorizontalOptions = LayoutOptions.EndAndExpand };
                // Fixed two decimals: 12.5 shows as 12.50 and 3.456 as 3.46.
                amountLabel.SetBinding(Label.TextProperty, "Amount", stringFormat: "{0:0.00}");
                grid.Children.Add(amountLabel, 2, 0);

                var statusCaptionLabel = new Label { Text = "Status:" };
                // Caption and value bind the same Status through the same converter, so they show
                // or hide together.
                statusCaptionLabel.SetBinding(VisualElement.IsVisibleProperty, "Status",
                    converter: FindResourceConverter("Visibility"));
                grid.Children.Add(statusCaptionLabel, 0, 1);

                var statusLabel = new Label { FontAttributes = FontAttributes.Italic };
                statusLabel.SetBinding(Label.TextProperty, "Status");
                statusLabel.SetBinding(VisualElement.IsVisibleProperty, "Status",
                    converter: FindResourceConverter("Visibility"));
                grid.Children.Add(statusLabel, 1, 1);

                return new ViewCell { View = grid };
            });
        }

        private IValueConverter FindResourceConverter(string key)
        {
            // Page resources win, so a page-level entry overrides the application's; an entry that
            // is not a converter yields null without falling through.
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value as IValueConverter;
            }

            var applicationResources = Application.Current?.Resources;
            if (applicationResources != null && applicationResources.TryGetValue(key, out value))
            {
                return value as IValueConverter;
            }

            // With no match in either dictionary the bindings get no converter.
            return null;
        }

        #endregion
    }
}
