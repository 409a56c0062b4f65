/*
 * Builds in code the list cell for one order item on the order preview page. The cell is a grid
 * holding an optional thumbnail, the product text, the quantity, the free quantity and a delete
 * icon. Each cell gets its own name scope. FindRoot looks for an element named "root" in that
 * scope first, then in the name scopes of the objects in parentValues. The edit and delete
 * commands bind through that element's BindingContext, and the item fields bind to the cell's own
 * BindingContext.
 */
using CRM.Effects;
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace CRM.Pages
{
    public partial class OrderPreview : ContentPage
    {
        private sealed partial class OrderItemTemplate
        {
            /// <summary>
            /// Objects that FindRoot searches in array order when the cell's own scope has no
            /// "root". If this is null, the search stops there.
            /// </summary>
            internal object[] parentValues;
            internal OrderPreview root;

            internal object LoadDataTemplate()
            {
                var cell = new ViewCell();
                var templateScope = new NameScope();
                // This scope is new and nothing is registered in it here, so the first lookup in
                // FindRoot falls through to parentValues.
                NameScope.SetNameScope(cell, templateScope);

                // This local shadows the root field. It may be null when no scope has an element
                // named "root".
                object root = FindRoot(templateScope);

                var grid = new Grid
                {
                    RowSpacing = 5,
                    ColumnSpacing = 3,
                    Padding = new Thickness(3, 0, 3, 0)
                };
                // A long press runs the page-level edit command. The path starts at BindingContext
                // because the source is the root element, not the order item.
                grid.SetBinding(LongPressedEffect.CommandProperty, new Binding("BindingContext.EditOrderItemCommand", source: root));
                // "." passes the whole item bound to this cell as the command parameter.
                grid.SetBinding(LongPressedEffect.CommandParameterProperty, new Binding("."));
                grid.Effects.Add(new LongPressedEffect());

                // The first column sizes to the image. The remaining width is split 12:3:3:2, so
                // 400 units left over gives 240, 60, 60 and 40.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(12, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var imageLayout = new StackLayout { Spacing = 0 };
                Grid.SetColumn(imageLayout, 0);
                // Because the image column is Auto, hiding this layout collapses that column and
                // the star columns share the freed width.
                imageLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.IsImageVisible", source: root));

                var thumbImage = new CachedImage
                {
                    Margin = new Thickness(0, 0, 10, 0),
                    HeightRequest = 100,
                    WidthRequest = 100,
                    Aspect = Aspect.AspectFit
                };
                thumbImage.SetBinding(CachedImage.SourceProperty, new Binding("ThumbImage"));
                imageLayout.Children.Add(thumbImage);
                grid.Children.Add(imageLayout);

                var productLabel = new Label { FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)) };
                Grid.SetColumn(productLabel, 1);
                productLabel.SetBinding(Label.TextProperty, new Binding("ProductAndPack"));
                grid.Children.Add(productLabel);

                var quantityLabel = new Label { FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)) };
                Grid.SetColumn(quantityLabel, 2);
                quantityLabel.SetBinding(Label.TextProperty, new Binding("Quantity"));
                quantityLabel.HorizontalTextAlignment = TextAlignment.End;
                grid.Children.Add(quantityLabel);

                var freeLabel = new Label { FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)) };
                Grid.SetColumn(freeLabel, 3);
                freeLabel.SetBinding(Label.TextProperty, new Binding("FreeString"));
                freeLabel.HorizontalTextAlignment = TextAlignment.End;
                grid.Children.Add(freeLabel);

                var deleteImage = new Image
                {
                    Source = "delete4.png",
                    HeightRequest = 25,
                    WidthRequest = 25,
                    VerticalOptions = LayoutOptions.Start
                };
                Grid.SetColumn(deleteImage, 4);

                var deleteTap = new TapGestureRecognizer();
                // A tap on the icon runs the page-level delete command from the same root, with
                // the item as parameter.
                deleteTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.DeleteOrderItemCommand", source: root));
                deleteTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                deleteImage.GestureRecognizers.Add(deleteTap);
                grid.Children.Add(deleteImage);

                cell.View = grid;
                return cell;
            }

            /// <summary>
            /// Returns the first non-null "root" found. Values that are not BindableObject, or that
            /// have no name scope, are skipped. If nothing matches, it returns null.
            /// </summary>
            private object FindRoot(INameScope templateScope)
            {
                object found = templateScope.FindByName("root");
                if (found != null)
                    return found;

                if (parentValues == null)
                    return null;

                foreach (object value in parentValues)
                {
                    if (value is BindableObject bindable)
                    {
                        INameScope scope = NameScope.GetNameScope(bindable);
                        found = scope?.FindByName("root");
                        if (found != null)
                            return found;
                    }
                }
                return null;
            }
        }
    }
}
