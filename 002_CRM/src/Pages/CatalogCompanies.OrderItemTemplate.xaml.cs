/*
 * Builds the cell for one order item in code: a ViewCell holding a one-row, five-column Grid with
 * a thumbnail, the product text, the quantity, the free quantity and a delete icon. Item fields
 * bind against the cell's own binding context, which is the order item. The commands and the
 * image-visibility flag instead bind through an element named "root", which FindRoot looks up from
 * parentValues. parentValues therefore has to be filled before LoadDataTemplate runs; otherwise
 * root is null and those bindings get no explicit source.
 */
using CRM.Effects;
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace CRM.Pages
{
    public partial class CatalogCompanies : ContentPage
    {
        private sealed partial class OrderItemTemplate
        {
            internal object[] parentValues;

            internal object LoadDataTemplate()
            {
                object root = FindRoot();

                var grid = new Grid
                {
                    ColumnSpacing = 3.0,
                    Padding = new Thickness(3, 3, 3, 3)
                };
                // A long press anywhere on the row runs the page-level EditOrderItemCommand. The
                // "." binding passes the order item itself as the parameter.
                grid.SetBinding(LongPressedEffect.CommandProperty, new Binding("BindingContext.EditOrderItemCommand", source: root));
                grid.SetBinding(LongPressedEffect.CommandParameterProperty, new Binding("."));
                grid.Effects.Add(new LongPressedEffect());
                // The first column sizes to the image, and the star columns split the remaining
                // width 12:3:3:2. For example, with 400 units left, the product gets 240, each
                // quantity column gets 60 and the delete column gets 40.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(12, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var imageLayout = new StackLayout { Spacing = 0.0 };
                Grid.SetColumn(imageLayout, 0);
                // Visibility is read from root's context rather than from the item, so every row
                // shows or hides its image together.
                imageLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.IsImageVisible", source: root));

                // The fixed 100 by 100 box with AspectFit keeps every row's image area the same
                // size whatever the picture's shape. The right margin of 10 separates the image
                // from the product text.
                var thumbImage = new CachedImage
                {
                    Margin = new Thickness(0, 0, 10, 0),
                    HeightRequest = 100.0,
                    WidthRequest = 100.0,
                    Aspect = Aspect.AspectFit
                };
                thumbImage.SetBinding(CachedImage.SourceProperty, new Binding("ThumbImage"));

                var imageTap = new TapGestureRecognizer();
                // Tapping the thumbnail hands the tapped order item to root's ShowImages command.
                imageTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.ShowImages", source: root));
                imageTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                thumbImage.GestureRecognizers.Add(imageTap);
                imageLayout.Children.Add(thumbImage);
                grid.Children.Add(imageLayout);

                var productLabel = new Label { FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)) };
                Grid.SetColumn(productLabel, 1);
                productLabel.SetBinding(Label.TextProperty, new Binding("ProductAndPack"));
                grid.Children.Add(productLabel);

                var quantityLabel = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    HorizontalTextAlignment = TextAlignment.End
                };
                Grid.SetColumn(quantityLabel, 2);
                quantityLabel.SetBinding(Label.TextProperty, new Binding("Quantity"));
                grid.Children.Add(quantityLabel);

                var freeQuantityLabel = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    HorizontalTextAlignment = TextAlignment.End
                };
                Grid.SetColumn(freeQuantityLabel, 3);
                freeQuantityLabel.SetBinding(Label.TextProperty, new Binding("FreeQuantity"));
                grid.Children.Add(freeQuantityLabel);

                // The fixed 25 by 25 area gives the delete icon a steady tap target, aligned to
                // the top and centred in its column.
                var deleteLayout = new StackLayout
                {
                    Spacing = 0.0,
                    Orientation = StackOrientation.Horizontal,
                    HeightRequest = 25.0,
                    WidthRequest = 25.0,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };
                Grid.SetColumn(deleteLayout, 4);

                var deleteImage = new Image { Source = ImageSource.FromFile("delete4.png") };
                var deleteTap = new TapGestureRecognizer();
                // Tapping the icon sends the order item to root's DeleteOrderItemCommand.
                deleteTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.DeleteOrderItemCommand", source: root));
                deleteTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                deleteImage.GestureRecognizers.Add(deleteTap);
                deleteLayout.Children.Add(deleteImage);
                grid.Children.Add(deleteLayout);

                var viewCell = new ViewCell();
                viewCell.View = grid;
                return viewCell;
            }

            /// <summary>
            /// Walks parentValues in order and returns the first element named "root" found in the
            /// name scope of any bindable entry. Entries that are not bindable are skipped. A null
            /// array or no match yields null.
            /// </summary>
            private object FindRoot()
            {
                if (parentValues == null)
                    return null;

                foreach (var value in parentValues)
                {
                    if (value is BindableObject bindable)
                    {
                        // Elements without their own name scope give null here, which the
                        // null-conditional call turns into a miss rather than an exception.
                        var scope = NameScope.GetNameScope(bindable);
                        var found = scope?.FindByName("root");
                        if (found != null)
                            return found;
                    }
                }

                return null;
            }
        }
    }
}
