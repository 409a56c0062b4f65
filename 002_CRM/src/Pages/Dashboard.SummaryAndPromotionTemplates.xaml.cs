/*
 * Builds two list templates in code for the dashboard: an account summary row with three bound
 * text columns, and a promotion banner whose image taps go to a command on the page's binding
 * context. Each DataTemplate factory runs once per realized item, so every row gets its own
 * controls bound to that row's data.
 */
using CRM.Shared.InfiniteScrolling;
using CRM.ViewModels;
using Newtonsoft.Json;
using System.Net.Http;
using Xamarin.Essentials;
using Xamarin.Forms;
using FFImageLoading;
using FFImageLoading.Forms;

namespace CRM.Pages
{
    public partial class Dashboard : ContentPage
    {
        private DataTemplate CreateAccountSummaryTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    RowSpacing = 5,
                    ColumnSpacing = 3,
                    Padding = new Thickness(3, 0, 3, 0)
                };
                // Star widths share the row 9:3:3, giving the account column 9 of 15 parts (60%)
                // and each count column 3 of 15 (20%).
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(9, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });

                // Tail truncation keeps a long account name on one line so it cannot push the
                // counts out of alignment.
                var accountLabel = new Label { LineBreakMode = LineBreakMode.TailTruncation };
                Grid.SetColumn(accountLabel, 0);
                accountLabel.SetBinding(Label.TextProperty, "Account");
                grid.Children.Add(accountLabel);

                var orderCountLabel = new Label();
                Grid.SetColumn(orderCountLabel, 1);
                orderCountLabel.SetBinding(Label.TextProperty, "OrderCount");
                // End alignment right-aligns the count within its column.
                orderCountLabel.HorizontalOptions = LayoutOptions.End;
                grid.Children.Add(orderCountLabel);

                var itemCountLabel = new Label();
                Grid.SetColumn(itemCountLabel, 2);
                itemCountLabel.SetBinding(Label.TextProperty, "ItemCount");
                itemCountLabel.HorizontalOptions = LayoutOptions.End;
                grid.Children.Add(itemCountLabel);

                return new ViewCell { View = grid };
            });
        }

        private DataTemplate CreatePromotionTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid { RowSpacing = 0 };
                // A fixed 85-unit row sets the banner height, and AspectFill fills it by cropping
                // the image rather than letterboxing.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(85) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var image = new CachedImage { Aspect = Aspect.AspectFill };
                Grid.SetRow(image, 0);
                Grid.SetColumn(image, 0);
                image.SetBinding(CachedImage.SourceProperty, "ImageUrl");

                var tapGesture = new TapGestureRecognizer();
                // The source is the page, so the command is read from the page's BindingContext
                // and not from the row item, which is the cell's own context.
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.PromotionTappedCommand", source: this));
                // "." passes the tapped promotion item itself as the command parameter.
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                image.GestureRecognizers.Add(tapGesture);

                grid.Children.Add(image);
                return grid;
            });
        }
    }
}
