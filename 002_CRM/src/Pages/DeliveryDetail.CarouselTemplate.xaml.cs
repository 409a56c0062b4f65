/*
 * Builds the template for the delivery image carousel. Each item is bound both as the image source
 * and as the command parameter. The page-level view and remove commands are reached through root,
 * and every cell is a fixed-height card with a trash icon laid over it.
 */
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace CRM.Pages
{
    public partial class DeliveryDetail : ContentPage
    {
        private DataTemplate CreateCarouselItemTemplate()
        {
            // The factory runs once for each realized item, so each cell gets its own image and
            // gesture recognizers rather than sharing instances.
            return new DataTemplate(() =>
            {
                var image = new CachedImage { Aspect = Aspect.AspectFit };
                Grid.SetRow(image, 0);
                // The "." path binds the whole item, so each carousel entry must itself be a value
                // that CachedImage accepts as a source.
                image.SetBinding(CachedImage.SourceProperty, ".");

                var viewGesture = new TapGestureRecognizer();
                // Inside a template the binding context is the item, so the command is looked up
                // on root's BindingContext instead, and the tapped item is passed as the
                // parameter.
                viewGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.ViewCommand", source: root));
                viewGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

                var removeGesture = new TapGestureRecognizer();
                removeGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.RemoveImageCommand", source: root));
                removeGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

                // No child sets a row, so all four share row 0 and stack in order: the grey box,
                // then the white box offset two units to show a grey edge, then the inset image,
                // then the trash icon drawn on top.
                return new Grid
                {
                    RowSpacing = 0,
                    HeightRequest = 200,
                    GestureRecognizers =
                    {
                        viewGesture
                    },
                    Children =
                    {
                        new BoxView{ CornerRadius=8, BackgroundColor=Color.FromHex("#F0F0F0"),Margin=new Thickness(0,5,5,0)},
                        new BoxView{ CornerRadius=8, BackgroundColor=Color.FromHex("#FFF"), Margin=new Thickness(2,7,7,2)},
                        new Grid
                        {
                            Children=
                            {
                                image
                            },
                            RowSpacing=0,
                            Margin=new Thickness(5,10,10,5),
                            Padding=new Thickness(3),
                        },
                        new StackLayout
                        {
                            HeightRequest = 25,
                            HorizontalOptions = LayoutOptions.EndAndExpand,
                            VerticalOptions = LayoutOptions.Start,
                            GestureRecognizers =
                            {
                                removeGesture
                            },
                            Children =
                            {
                                new Image{ Source = "trash.png", HeightRequest = 25 }
                            }
                        }
                    }
                };
            });
        }
    }
}
