/*
 * Builds the row template for a list of orders: each row is a ViewCell around a three-column grid
 * whose labels bind by property name to that row's item. Order number and date sit on the left,
 * the customer name in the middle, and the amount above the product count on the right.
 */
using CRM.Views;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace CRM.Pages
{
    public partial class Dashboard : ContentPage
    {
        /// <summary>
        /// Expression-bodied, so each read returns a new DataTemplate; its factory lambda runs once
        /// per created cell, giving every row its own grid and labels.
        /// </summary>
        private DataTemplate OrderItemTemplate => new DataTemplate(() =>
        {
            var grid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 3,
                Margin = new Thickness(0, 5, 0, 5),
                Padding = new Thickness(3, 0, 3, 0)
            };
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // Star widths split the row 4:9:4, so each outer column gets 4/17 of the available
            // width and the customer column 9/17.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(9, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) });

            var orderStack = new StackLayout
            {
                Spacing = 0,
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            Grid.SetRow(orderStack, 0);
            Grid.SetColumn(orderStack, 0);
            // Spanning rows 0 and 1 lets the number and date stack beside both the amount and the
            // product count.
            Grid.SetRowSpan(orderStack, 2);

            var orderNumberLabel = new Label
            {
                MaxLines = 1,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            orderNumberLabel.SetBinding(Label.TextProperty, "OrderNumber");
            orderStack.Children.Add(orderNumberLabel);

            var orderDateLabel = new Label
            {
                MaxLines = 1,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            // Prints day, month and two-digit year separated by hyphens; the pattern only takes
            // effect when the bound value is a date.
            orderDateLabel.SetBinding(Label.TextProperty, "OrderDate", stringFormat: "{0:dd-MM-yy}");
            orderStack.Children.Add(orderDateLabel);

            grid.Children.Add(orderStack);

            var customerLabel = new Label
            {
                LineBreakMode = LineBreakMode.TailTruncation,
                FontAttributes = FontAttributes.Bold | FontAttributes.Italic
            };
            Grid.SetRow(customerLabel, 0);
            Grid.SetColumn(customerLabel, 1);
            customerLabel.SetBinding(Label.TextProperty, "CustomerName");
            grid.Children.Add(customerLabel);

            var amountLabel = new Label
            {
                MaxLines = 1,
                FontAttributes = FontAttributes.Bold | FontAttributes.Italic,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            Grid.SetRow(amountLabel, 0);
            Grid.SetColumn(amountLabel, 2);
            // Always two decimals, so 12.5 shows as 12.50.
            amountLabel.SetBinding(Label.TextProperty, "Amount", stringFormat: "{0:0.00}");
            grid.Children.Add(amountLabel);

            var productCountLabel = new Label
            {
                MaxLines = 1,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            Grid.SetRow(productCountLabel, 1);
            Grid.SetColumn(productCountLabel, 2);
            // The leading # is literal text, so a count of 3 shows as #3.
            productCountLabel.SetBinding(Label.TextProperty, "ProductCount", stringFormat: "#{0:0}");
            grid.Children.Add(productCountLabel);

            // List item templates must produce Cell objects, so the grid is wrapped in a ViewCell.
            return new ViewCell { View = grid };
        });
    }
}
