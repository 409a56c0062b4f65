/*
 * Builds a page with three lists (companies, products and a cart) and gives each its row template
 * in code once the XAML is loaded. Company and cart rows come from separate template classes that
 * receive this page, so their rows can reach it. Product rows are assembled by hand in
 * CreateProductCell, and shared resources are looked up through FindResource. Product cells bind
 * their data to the list item but read image visibility and the image command from the page's own
 * BindingContext.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FFImageLoading.Forms;
using CRM.ViewModels;
using CRM.Effects;

namespace CRM.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CatalogCompanies : ContentPage
    {
        public CatalogCompanies()
        {
            // The XAML must be loaded first, because FindByName can only find the named lists
            // after that.
            __InitComponentRuntime();
            // The template factory runs for each cell it creates, so every company row gets a new
            // template object that holds a reference to this page.
            this.FindByName<ListView>("companies").ItemTemplate = new DataTemplate(() => new CompanyItemTemplate { root = this }.LoadDataTemplate());
            this.FindByName<ListView>("products").ItemTemplate = new DataTemplate(CreateProductCell);
            // The page is passed as the only entry of parentValues, so the cart template can reach
            // back to the page.
            this.FindByName<ListView>("cart").ItemTemplate = new DataTemplate(() => new OrderItemTemplate { parentValues = new object[] { this } }.LoadDataTemplate());
        }

        /// <summary>
        /// Gives other code in the assembly the quantity entry declared in the XAML.
        /// </summary>
        internal Controls.SelectAllEntry Quantity => quantity;

        /// <summary>
        /// Runs each time the products list needs a new cell, so the converter lookup and layout
        /// below happen once per cell.
        /// </summary>
        private ViewCell CreateProductCell()
        {
            // The page's resources are checked before the application's, so a page-level
            // "Visibility" entry takes priority.
            var visibility = (IValueConverter)FindResource("Visibility");

            var grid = new Grid
            {
                RowSpacing = 0,
                Padding = new Thickness(3, 5, 3, 5)
            };
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            // After the Auto image column, the remaining width is split 10:2; with 360 units left
            // the details get 300 and the stock column 60.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });

            var imageStack = new StackLayout
            {
                Spacing = 0,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetRow(imageStack, 0);
            Grid.SetColumn(imageStack, 0);
            // Because the binding source is this page, the flag comes from the page's view model
            // and applies to every row together, not to each item.
            imageStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.IsImageVisible", source: this));

            var thumbnail = new CachedImage
            {
                Margin = new Thickness(0, 0, 10, 0),
                HeightRequest = 100,
                WidthRequest = 100,
                Aspect = Aspect.AspectFit
            };
            thumbnail.SetBinding(CachedImage.SourceProperty, "ThumbImage");

            var thumbnailTap = new TapGestureRecognizer();
            thumbnailTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.ShowImages", source: this));
            // The "." path passes the row's own item to ShowImages, while the command itself comes
            // from the page.
            thumbnailTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            thumbnail.GestureRecognizers.Add(thumbnailTap);

            imageStack.Children.Add(thumbnail);
            grid.Children.Add(imageStack);

            var detailStack = new StackLayout
            {
                Spacing = 0,
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            Grid.SetRow(detailStack, 0);
            Grid.SetColumn(detailStack, 1);

            var productLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Italic
            };
            productLabel.SetBinding(Label.TextProperty, "ProductAndPack");
            productLabel.SetBinding(Label.TextColorProperty, "ProductAndPackTextColor");
            detailStack.Children.Add(productLabel);

            var companyLabel = new Label();
            companyLabel.SetBinding(Label.TextProperty, "CompanyName");
            // The converter turns the company name into a visibility value, so the label can be
            // hidden based on that text.
            companyLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("CompanyName", converter: visibility));
            detailStack.Children.Add(companyLabel);

            var schemeLabel = new Label();
            schemeLabel.SetBinding(Label.TextProperty, "ApplicableScheme");
            schemeLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("ApplicableScheme", converter: visibility));
            detailStack.Children.Add(schemeLabel);

            grid.Children.Add(detailStack);

            var stockStack = new StackLayout
            {
                Spacing = 0,
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            Grid.SetRow(stockStack, 0);
            Grid.SetColumn(stockStack, 2);

            var stockLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.End
            };
            stockLabel.SetBinding(Label.TextProperty, "Stock");
            // Stock reuses the product's text colour, so both pieces of text always show the same
            // colour.
            stockLabel.SetBinding(Label.TextColorProperty, "ProductAndPackTextColor");
            stockStack.Children.Add(stockLabel);

            grid.Children.Add(stockStack);

            return new ViewCell { View = grid };
        }

        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            // The ResourceDictionary indexer throws KeyNotFoundException if the application
            // resources also lack the key.
            return Application.Current.Resources[key];
        }
    }
}
