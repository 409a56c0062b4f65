/*
 * Builds the row template for a list of incoming payments in code rather than XAML. Row 0 shows
 * date, buyer, amount and a share icon, and row 1 shows the status with its caption. Every binding
 * except the share command resolves against the row's item. The share tap instead takes its
 * command from the binding context of the page element named "root" and passes the item as the
 * parameter. FindConverter supplies the status visibility converter, looking in page resources
 * before application resources.
 */
using Xamarin.Forms;

namespace CRM.Pages {

    public partial class PaymentIn : ContentPage {

        /// <summary>
        /// Returns a fresh ViewCell on each call, so each row gets its own grid and labels. The
        /// item must expose Date, Buyer, Amount and Status.
        /// </summary>
        private ViewCell LoadDataTemplate() {
            var grid = new Grid {
                RowSpacing = 0,
                ColumnSpacing = 3,
                Margin = new Thickness(0, 10, 0, 10)
            };
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // Star widths split the space left after the three 3-unit column gaps in ratio
            // 3:7:3:1. For example, 140 units of free width gives 30, 70, 30 and 10.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(7, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var dateLabel = new Label { HorizontalOptions = LayoutOptions.StartAndExpand };
            dateLabel.SetBinding(Label.TextProperty, new Binding("Date", stringFormat: "{0:dd-MM-yy}"));
            Grid.SetRow(dateLabel, 0);
            Grid.SetColumn(dateLabel, 0);
            grid.Children.Add(dateLabel);

            var buyerLabel = new Label { FontAttributes = FontAttributes.Bold | FontAttributes.Italic };
            buyerLabel.SetBinding(Label.TextProperty, new Binding("Buyer"));
            Grid.SetRow(buyerLabel, 0);
            Grid.SetColumn(buyerLabel, 1);
            grid.Children.Add(buyerLabel);

            var amountLabel = new Label { HorizontalOptions = LayoutOptions.EndAndExpand };
            // The "0.00" format always shows two decimals and no group separator, so 1234.5 shows
            // as "1234.50".
            amountLabel.SetBinding(Label.TextProperty, new Binding("Amount", stringFormat: "{0:0.00}"));
            Grid.SetRow(amountLabel, 0);
            Grid.SetColumn(amountLabel, 2);
            grid.Children.Add(amountLabel);

            var statusCaptionLabel = new Label { Text = "Status:" };
            // The caption and the status text bind Status through the same converter, so they show
            // and hide together.
            statusCaptionLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Status", converter: FindConverter("Visibility")));
            Grid.SetRow(statusCaptionLabel, 1);
            Grid.SetColumn(statusCaptionLabel, 0);
            grid.Children.Add(statusCaptionLabel);

            var statusLabel = new Label { FontAttributes = FontAttributes.Italic };
            statusLabel.SetBinding(Label.TextProperty, new Binding("Status"));
            statusLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Status", converter: FindConverter("Visibility")));
            Grid.SetRow(statusLabel, 1);
            Grid.SetColumn(statusLabel, 1);
            grid.Children.Add(statusLabel);

            // The wrapper sits in row 0, column 3, next to the amount, with the same fixed 25 by
            // 25 size as the icon.
            var shareLayout = new StackLayout {
                HeightRequest = 25d,
                WidthRequest = 25d
            };
            Grid.SetRow(shareLayout, 0);
            Grid.SetColumn(shareLayout, 3);

            var shareImage = new Image {
                Source = ImageSource.FromFile("share.png"),
                HeightRequest = 25d,
                WidthRequest = 25d
            };
            var shareTap = new TapGestureRecognizer();
            // The cell's BindingContext is the payment item, so the command is reached through the
            // named page element's context instead.
            shareTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.ActionCommand", source: this.FindByName<Element>("root")));
            // The "." path passes the whole row item to the command.
            shareTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            shareImage.GestureRecognizers.Add(shareTap);
            shareLayout.Children.Add(shareImage);
            grid.Children.Add(shareLayout);

            return new ViewCell { View = grid };
        }

        /// <summary>
        /// Page resources win when both dictionaries hold the key. A value that is not an
        /// IValueConverter makes the cast throw.
        /// </summary>
        private IValueConverter FindConverter(string key) {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return (IValueConverter)value;
            return (IValueConverter)Application.Current.Resources[key];
        }
    }
}
