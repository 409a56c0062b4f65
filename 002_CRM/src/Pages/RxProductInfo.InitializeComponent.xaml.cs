/*
 * Builds this page's whole visual tree in code. It registers converters and a platform font name,
 * then registers the page under the name "root". It lays out a two-row grid: a ribbon of tabs on
 * top, and three section grids (product search, stockists, similar products) that all sit in row
 * 1. Each section is shown or hidden by its own bound flag. Static and instance helpers build the
 * repeated pieces (section grids, header bars, empty-state views and lists), and every binding
 * path points into the page's binding context.
 */
using CRM.Controls;
using CRM.Helpers;
using CRM.Shared.EventToCommand;
using CRM.Shared.InfiniteScrolling;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CRM.Pages
{
    public partial class RxProductInfo : ContentPage
    {	
        /// <summary>
        /// Holds the page itself. It is set during InitializeComponent and matches the root = this
        /// handed to each item template.
        /// </summary>
        private ContentPage root;

        /// <summary>
        /// Resources are filled first, adding the "ItemTappedConverter" and "Visibility" keys that
        /// the helpers below request by name.
        /// </summary>
        private void InitializeComponent()
        {
            Resources = new ResourceDictionary();
            Resources.Add("ItemTappedConverter", new ItemTappedEventArgsConverter());
            Resources.Add("Visibility", new ContentToVisibilityConverter());
            Resources.Add("FontDefault", new OnPlatform<string> { iOS = "Small", Android = "Default" });

            var nameScope = Xamarin.Forms.Internals.NameScope.GetNameScope(this) ?? new Xamarin.Forms.Internals.NameScope();
            Xamarin.Forms.Internals.NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("root", this);
            if (StyleId == null)
                StyleId = "root";
            root = this;

            var mainGrid = new Grid { RowSpacing = 0 };
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var ribbon = new RibbonView { Margin = new Thickness(0, 0, 0, 10) };
            Grid.SetRow(ribbon, 0);
            ribbon.SetBinding(RibbonView.ItemsSourceProperty, "ProductTabs");
            ribbon.SetBinding(RibbonView.ItemSelectedProperty, "TabCommand");
            ribbon.SetBinding(RibbonView.SelectedItemIndexProperty, "SelectedProductTab");
            mainGrid.Children.Add(ribbon);

            // Product search list
            var productGrid = CreateSectionGrid("ProductListVisible", GridLength.Auto, GridLength.Auto, GridLength.Star, GridLength.Auto);

            var searchBar = new SearchBar { Placeholder = "Search Product", Margin = new Thickness(0, 0, 0, 5) };
            Grid.SetRow(searchBar, 0);
            searchBar.SetBinding(SearchBar.TextProperty, "ProductText", BindingMode.OneWayToSource);
            productGrid.Children.Add(searchBar);

            productGrid.Children.Add(CreateProductHeaderGrid());
            productGrid.Children.Add(CreateEmptyView("HasProducts"));
            productGrid.Children.Add(CreateItemsList("Products", new DataTemplate(new ProductItemTemplate { root = this }.LoadDataTemplate)));

            var reportButton = new Button
            {
                Text = "REPORT NEW PRODUCT",
                BorderRadius = 10,
                BackgroundColor = Color.DarkGoldenrod,
                HeightRequest = 40,
                Margin = new Thickness(0, 0, 0, 5),
                CommandParameter = "ReportNewProduct"
            };
            Grid.SetRow(reportButton, 3);
            reportButton.SetBinding(Button.CommandProperty, "ActionCommand");
            productGrid.Children.Add(reportButton);
            mainGrid.Children.Add(productGrid);

            // Stockists of the selected product
            var stockistGrid = CreateSectionGrid("ProductStockistVisible", GridLength.Auto, GridLength.Auto, GridLength.Star);
            stockistGrid.Children.Add(CreateSelectedProductGrid());

            var stockistHeader = CreateHeaderGrid();
            stockistHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(9, GridUnitType.Star) });
            stockistHeader.Children.Add(CreateHeaderLabel("STOCKISTS", 0));
            stockistGrid.Children.Add(stockistHeader);

            stockistGrid.Children.Add(CreateEmptyView("HasStockists"));
            stockistGrid.Children.Add(CreateItemsList("Stockists", new DataTemplate(new StockistItemTemplate { root = this, parentValues = new object[] { this } }.LoadDataTemplate)));
            mainGrid.Children.Add(stockistGrid);

            // Products similar to the selected product
            var similarGrid = CreateSectionGrid("ProductSimilarVisible", GridLength.Auto, GridLength.Auto, GridLength.Star);
            similarGrid.Children.Add(CreateSelectedProductGrid());
            similarGrid.Children.Add(CreateProductHeaderGrid());
            similarGrid.Children.Add(CreateEmptyView("HasSimilarProducts"));
            similarGrid.Children.Add(CreateItemsList("SimilarProducts", new DataTemplate(new SimilarProductItemTemplate { root = this }.LoadDataTemplate)));
            mainGrid.Children.Add(similarGrid);

            Content = mainGrid;
        }

        /// <summary>
        /// All sections call Grid.SetRow(grid, 1), so they overlap in the main grid's star row, and
        /// only the bound visibility flag separates them. Row heights come in order. For example,
        /// Auto, Auto, Star, Auto puts the search bar in row 0, the header in row 1, the list and
        /// empty view in row 2, and the report button in row 3.
        /// </summary>
        private static Grid CreateSectionGrid(string visiblePath, params GridLength[] rowHeights)
        {
            var grid = new Grid { RowSpacing = 0, ColumnSpacing = 0 };
            Grid.SetRow(grid, 1);
            grid.SetBinding(VisualElement.IsVisibleProperty, visiblePath);
            foreach (var height in rowHeights)
                grid.RowDefinitions.Add(new RowDefinition { Height = height });
            return grid;
        }

        /// <summary>
        /// Callers add the columns. The stockist header adds one 9-star column, which still fills
        /// the full width.
        /// </summary>
        private static Grid CreateHeaderGrid()
        {
            var grid = new Grid
            {
                ColumnSpacing = 3,
                Margin = new Thickness(0),
                Padding = new Thickness(3),
                BackgroundColor = Color.DarkGoldenrod
            };
            Grid.SetRow(grid, 1);
            return grid;
        }

        /// <summary>
        /// A dynamic resource is used, so the label's colour follows later changes to
        /// "SecondaryTextColor".
        /// </summary>
        private static Label CreateHeaderLabel(string text, int column)
        {
            var label = new Label { Text = text, FontAttributes = FontAttributes.Bold };
            Grid.SetColumn(label, column);
            label.SetDynamicResource(Label.TextColorProperty, "SecondaryTextColor");
            return label;
        }

        /// <summary>
        /// Star widths of 7 and 3 give the product name about 70% of the width left after padding
        /// and spacing, and give MRP about 30%.
        /// </summary>
        private static Grid CreateProductHeaderGrid()
        {
            var grid = CreateHeaderGrid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(7, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
            grid.Children.Add(CreateHeaderLabel("PRODUCT", 0));

            var mrpLabel = CreateHeaderLabel("MRP", 1);
            mrpLabel.HorizontalOptions = LayoutOptions.EndAndExpand;
            grid.Children.Add(mrpLabel);
            return grid;
        }

        /// <summary>
        /// Used in row 0 of both the stockist and similar sections. The name takes the star column
        /// and the price takes the auto column.
        /// </summary>
        private Grid CreateSelectedProductGrid()
        {
            var grid = new Grid { RowSpacing = 0, Padding = new Thickness(3, 0, 3, 3) };
            Grid.SetRow(grid, 0);
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var nameLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold | FontAttributes.Italic
            };
            Grid.SetRow(nameLabel, 0);
            Grid.SetColumn(nameLabel, 0);
            nameLabel.SetBinding(Label.TextProperty, "SelectedProduct.ProductAndPack");
            grid.Children.Add(nameLabel);

            var mrpLabel = new Label { FontAttributes = FontAttributes.Italic, HorizontalOptions = LayoutOptions.EndAndExpand };
            Grid.SetRow(mrpLabel, 0);
            Grid.SetColumn(mrpLabel, 1);
            // Formats the price to two decimals, so 12.5 shows as "12.50".
            mrpLabel.SetBinding(Label.TextProperty, "SelectedProduct.MRP", stringFormat: "{0:0.00}");
            mrpLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("SelectedProduct", converter: FindConverter("Visibility")));
            grid.Children.Add(mrpLabel);
            return grid;
        }

        /// <summary>
        /// Shares row 2 with the list and is visible only when the negated hasItemsPath value is
        /// true.
        /// </summary>
        private StackLayout CreateEmptyView(string hasItemsPath)
        {
            var emptyView = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Spacing = 5
            };
            Grid.SetRow(emptyView, 2);
            emptyView.SetBinding(VisualElement.IsVisibleProperty, new Binding(hasItemsPath, converter: FindConverter("NegateBoolean")));
            emptyView.Children.Add(new Image { Source = "sademoji.png", WidthRequest = 100 });
            emptyView.Children.Add(new Image { Source = "norecords.png" });
            return emptyView;
        }

        /// <summary>
        /// The refresh spinner follows the list source's own flag. For example, "Products" binds
        /// IsRefreshing to "Products.IsLoadingMore".
        /// </summary>
        private ListView CreateItemsList(string itemsPath, DataTemplate itemTemplate)
        {
            var listView = new ListView();
            Grid.SetRow(listView, 2);
            listView.SetBinding(ListView.ItemsSourceProperty, itemsPath);
            listView.BackgroundColor = Color.Transparent;
            listView.SeparatorColor = Color.LightSalmon;
            listView.HasUnevenRows = true;
            listView.IsPullToRefreshEnabled = true;
            listView.SetBinding(ListView.RefreshCommandProperty, "RefreshCommand");
            listView.SetBinding(ListView.IsRefreshingProperty, itemsPath + ".IsLoadingMore");
            listView.Behaviors.Add(new InfiniteScrollBehavior());

            var tapBehavior = new EventToCommandBehavior();
            // Forwards each ItemTapped event to ItemTapCommand, passing the event args through the
            // tapped-item converter.
            tapBehavior.SetValue(EventToCommandBehavior.EventNameProperty, "ItemTapped");
            tapBehavior.SetBinding(EventToCommandBehavior.CommandProperty, "ItemTapCommand");
            tapBehavior.EventArgsConverter = FindConverter("ItemTappedConverter");
            listView.Behaviors.Add(tapBehavior);

            listView.ItemTemplate = itemTemplate;
            return listView;
        }
	}
}
