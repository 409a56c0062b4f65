/*
 * Builds the rows of the page's availability list in code rather than from markup.
 * LoadAvailabilityTemplate hands a DataTemplate a loader that holds the template and the page, and
 * LoadDataTemplate builds a fresh ViewCell each time the list asks for a row. Each cell is a
 * three-column grid: a tappable thumbnail, the product details with an optional phone line, and
 * the price, stock and a dial icon. Bindings with no source read the row's item, while bindings
 * with source root reach the page's BindingContext for shared flags and commands. FindByName and
 * FindResource search the held parent values in order, and FindResource then falls back to
 * application resources.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;


namespace CRM.Pages
{
    public partial class FreshOrder : global::Xamarin.Forms.ContentPage
    {
        /// <summary>
        /// The rows of the availability list.
        /// </summary>
        DataTemplate LoadAvailabilityTemplate()
        {
            var template = new DataTemplate();
            // The order of parentValues matters, because FindByName and FindResource return the
            // first match they find while walking this array.
            var loader = new AvailabilityItemTemplate { parentValues = new object[] { template, this } };
            ((IDataTemplate)template).LoadTemplate = loader.LoadDataTemplate;
            return template;
        }

        private sealed partial class AvailabilityItemTemplate
        {
            internal object[] parentValues;

            internal object LoadDataTemplate()
            {
                var viewCell = new ViewCell();
                // Gives each cell its own name scope, so names registered inside a row stay
                // separate from the page's scope.
                NameScope.SetNameScope(viewCell, new NameScope());

                // Looked up once for each cell; if no parent value has "root" in its scope, root
                // is null and the root-sourced bindings below get a null source.
                var root = FindByName("root");

                var grid = new Grid
                {
                    RowSpacing = 5d,
                    ColumnSpacing = 3d,
                    Padding = new Thickness(3d, 0d, 3d, 0d)
                };
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                // After the Auto thumbnail column, the remaining width is split 9:2, so 330 units
                // of remaining width gives 270 to the details and 60 to the price column.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(9d, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2d, GridUnitType.Star) });

                // Thumbnail column
                var imageLayout = new StackLayout { Spacing = 0d };
                Grid.SetRow(imageLayout, 0);
                Grid.SetColumn(imageLayout, 0);
                // The thumbnail column's visibility comes from the page's BindingContext, not from
                // the item, so it is the same for every row.
                imageLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.IsImageVisible", source: root));

                var cachedImage = new global::FFImageLoading.Forms.CachedImage
                {
                    Margin = new Thickness(0d, 0d, 10d, 0d),
                    HeightRequest = 100d,
                    WidthRequest = 100d,
                    Aspect = Aspect.AspectFit
                };
                cachedImage.SetBinding(global::FFImageLoading.Forms.CachedImage.SourceProperty, new Binding("ThumbImage"));

                var imageTap = new TapGestureRecognizer();
                imageTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.ShowImages", source: root));
                // The "." path passes the row's own item as the command parameter, so the page
                // command can tell which row was tapped.
                imageTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                cachedImage.GestureRecognizers.Add(imageTap);
                imageLayout.Children.Add(cachedImage);
                grid.Children.Add(imageLayout);

                // Product details column
                var detailsLayout = new StackLayout { Spacing = 0d, Orientation = StackOrientation.Vertical };
                Grid.SetRow(detailsLayout, 0);
                Grid.SetColumn(detailsLayout, 1);

                var productLabel = new Label
                {
                    MaxLines = 1,
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    FontAttributes = FontAttributes.Bold
                };
                productLabel.SetBinding(Label.TextProperty, new Binding("ProductAndPack"));
                // The product colour is bound again on the stock label, so the two change colour
                // together.
                productLabel.SetBinding(Label.TextColorProperty, new Binding("ProductAndPackTextColor"));
                detailsLayout.Children.Add(productLabel);

                var companyLabel = new Label();
                companyLabel.SetBinding(Label.TextProperty, new Binding("CompanyName"));
                detailsLayout.Children.Add(companyLabel);

                var supplierLabel = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    FontAttributes = FontAttributes.Italic
                };
                supplierLabel.SetBinding(Label.TextProperty, new Binding("Supplier"));
                detailsLayout.Children.Add(supplierLabel);

                var phoneLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
                // The "Visibility" resource is looked up and cast for each cell, and the cast
                // throws if the resource is found but is not an IValueConverter.
                phoneLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("CellPhone", converter: (IValueConverter)FindResource("Visibility")));

                var phoneCaption = new Label
                {
                    Text = "C:",
                    Margin = new Thickness(0d, 0d, 5d, 0d),
                    FontAttributes = FontAttributes.Bold
                };
                phoneLayout.Children.Add(phoneCaption);

                var phoneLabel = new Label();
                phoneLabel.SetBinding(Label.TextProperty, new Binding("CellPhone"));
                phoneLayout.Children.Add(phoneLabel);
                detailsLayout.Children.Add(phoneLayout);
                grid.Children.Add(detailsLayout);

                // Price, stock and dial column
                var priceLayout = new StackLayout { Spacing = 0d, Orientation = StackOrientation.Vertical };
                Grid.SetRow(priceLayout, 0);
                Grid.SetColumn(priceLayout, 2);

                var mrpLabel = new Label
                {
                    FontAttributes = FontAttributes.Italic,
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
                // Formats the MRP with two decimals, so 12.5 is shown as "12.50".
                mrpLabel.SetBinding(Label.TextProperty, new Binding("MRP", stringFormat: "{0:0.00}"));
                priceLayout.Children.Add(mrpLabel);

                var stockLabel = new Label
                {
                    MaxLines = 1,
                    FontAttributes = FontAttributes.Italic,
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
                stockLabel.SetBinding(Label.TextProperty, new Binding("Stock"));
                stockLabel.SetBinding(Label.TextColorProperty, new Binding("ProductAndPackTextColor"));
                priceLayout.Children.Add(stockLabel);

                var dialImage = new Image
                {
                    Source = ImageSource.FromFile("dial.png"),
                    HeightRequest = 30d,
                    WidthRequest = 30d,
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
                // Uses the same CellPhone binding and converter as the phone line, so the dial
                // icon appears only when the phone line does.
                dialImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("CellPhone", converter: (IValueConverter)FindResource("Visibility")));

                var dialTap = new TapGestureRecognizer();
                // The dial command comes from the page's BindingContext and receives the row item
                // as its parameter, just like the thumbnail tap.
                dialTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.DialCommand", source: root));
                dialTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                dialImage.GestureRecognizers.Add(dialTap);
                priceLayout.Children.Add(dialImage);
                grid.Children.Add(priceLayout);

                viewCell.View = grid;
                return viewCell;
            }

            private object FindByName(string name)
            {
                // With no parent values, every name lookup fails and returns null.
                if (parentValues == null)
                    return null;
                foreach (var value in parentValues)
                {
                    if (value is BindableObject bindable)
                    {
                        var scope = NameScope.GetNameScope(bindable);
                        // A value without a name scope is skipped, and the first scope that knows
                        // the name wins.
                        var found = scope?.FindByName(name);
                        if (found != null)
                            return found;
                    }
                }
                return null;
            }

            private object FindResource(string key)
            {
                if (parentValues != null)
                {
                    foreach (var value in parentValues)
                    {
                        // Only VisualElements are checked, so the page's resources are searched
                        // here and the first element holding the key wins.
                        if (value is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var resource))
                            return resource;
                    }
                }
                // Falls back to the application's resources, and returns null when the key is
                // found nowhere.
                if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var applicationResource))
                    return applicationResource;
                return null;
            }
        }
    }
}
