/*
 * Supplies the row template for the fresh order product list. Each row is a ViewCell holding a
 * grid with a tappable thumbnail, a stack of product, company and scheme labels, and a
 * right-aligned stock label. Item values bind to the row's own binding context. Image visibility
 * and the tap command bind through root to the page's binding context. The company and scheme
 * labels show or hide through a converter looked up from resources.
 */
using CRM.Helpers;
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CRM.Pages
{
    public partial class FreshOrder : ContentPage
    {
        DataTemplate LoadDataTemplate()
        {
            // The factory runs once for each cell the list creates, so every cell gets its own
            // controls, bindings and resource lookup.
            return new DataTemplate(() =>
            {
                object visibility;
                // Page resources are checked first, and application resources only when the page
                // has no entry and an application exists. If neither has the key, the converter is
                // null and the visibility bindings below apply no conversion.
                if (!Resources.TryGetValue("Visibility", out visibility) && Application.Current != null)
                    Application.Current.Resources.TryGetValue("Visibility", out visibility);
                var visibilityConverter = visibility as IValueConverter;

                var imageTapGesture = new TapGestureRecognizer();
                // The command comes from the page's binding context via root, while the parameter
                // "." passes the tapped row's own item.
                imageTapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.ShowImages", source: root));
                imageTapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

                var image = new CachedImage
                {
                    Margin = new Thickness(0, 0, 10, 0),
                    HeightRequest = 100,
                    WidthRequest = 100,
                    Aspect = Aspect.AspectFit,
                    GestureRecognizers =
                    {
                        imageTapGesture
                    },
                };
                image.SetBinding(CachedImage.SourceProperty, new Binding("ThumbImage"));

                var imageLayout = new StackLayout
                {
                    Spacing = 0,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Children =
                    {
                        image
                    },
                };
                // Bound to a page-level flag rather than the item, so thumbnails are shown or
                // hidden for all rows together.
                imageLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.IsImageVisible", source: root));

                var productLabel = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    FontAttributes = FontAttributes.Italic,
                };
                productLabel.SetBinding(Label.TextProperty, new Binding("ProductAndPack"));
                productLabel.SetBinding(Label.TextColorProperty, new Binding("ProductAndPackTextColor"));

                var companyLabel = new Label();
                companyLabel.SetBinding(Label.TextProperty, new Binding("CompanyName"));
                companyLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("CompanyName", converter: visibilityConverter));

                var schemeLabel = new Label();
                schemeLabel.SetBinding(Label.TextProperty, new Binding("ApplicableScheme"));
                schemeLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("ApplicableScheme", converter: visibilityConverter));

                var detailsLayout = new StackLayout
                {
                    Spacing = 0,
                    VerticalOptions = LayoutOptions.Center,
                    Orientation = StackOrientation.Vertical,
                    Children =
                    {
                        productLabel,
                        companyLabel,
                        schemeLabel
                    }
                };

                var stockLabel = new Label
                {
                    HorizontalTextAlignment = TextAlignment.End
                };
                stockLabel.SetBinding(Label.TextProperty, new Binding("Stock"));
                // Stock reuses the product colour binding, so both texts change colour together.
                stockLabel.SetBinding(Label.TextColorProperty, new Binding("ProductAndPackTextColor"));

                // Despite its name this is the row's layout grid; only row 0 of the four rows is
                // given children. The image column sizes to its content and the remaining width is
                // split 10:2, so with 240 units left the details get 200 and the stock 40.
                var tapGesture = new Grid
                {
                    RowSpacing = 0,
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                    },

                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Auto},
                        new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star)}
                    },
                    Padding = new Thickness(3, 5, 3, 5),
                    Children =
                    {
                        { imageLayout, 0, 0 },
                        { detailsLayout, 1, 0 },
                        { stockLabel, 2, 0 },
                    }
                };
                var cell = new ViewCell
                {
                    View = tapGesture
                };
                return cell;
            });
        }
    }
}
