/*
 * Builds the company info page in one of two ways: it loads the markup at runtime when a resource
 * loader or XAML file provider can supply it, and otherwise it assembles the layout in code. In
 * the code path, a tab ribbon sits above three list panels: companies, a company's stockists and a
 * company's products. All three share the second row of the page grid, and view-model flags bound
 * to IsVisible choose which one is shown. Each list has an empty-state panel in the same cell and
 * the same tap and scrolling behaviors. Static helpers build the pieces that repeat.
 */
using System.Reflection;
using CRM.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CRM.Pages {
    public partial class RxCompanyInfo : global::Xamarin.Forms.ContentPage {
        
        #pragma warning disable 1591

        /// <summary>
        /// Holds the page itself. It is set by a name lookup after markup loading, or directly to
        /// this when the layout is built in code.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.ContentPage root;

        /// <summary>
        /// The lookup must follow LoadFromXaml, because the "root" name exists only once the markup
        /// has been loaded.
        /// </summary>
        private void __InitComponentRuntime() {
            this.LoadFromXaml(typeof(RxCompanyInfo));
            root = this.FindByName<global::Xamarin.Forms.ContentPage>("root");
        }
        
        /// <summary>
        /// Tries the runtime providers first and returns as soon as one loads the page. Only when
        /// neither can supply content does it build the layout in code.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private void InitializeComponent() {
            if (global::Xamarin.Forms.Internals.ResourceLoader.IsEnabled) {
                var resourceLoader = new global::Xamarin.Forms.Internals.ResourceLoader.ResourceLoadingQuery();
                resourceLoader.AssemblyName = typeof(RxCompanyInfo).GetTypeInfo().Assembly.GetName();
                resourceLoader.ResourcePath = "Pages/RxCompanyInfo.xaml";
                resourceLoader.Instance = this;
                if (global::Xamarin.Forms.Internals.ResourceLoader.CanProvideContentFor(resourceLoader)) {
                    __InitComponentRuntime();
                    return;
                }
            }
            if (global::Xamarin.Forms.Xaml.Internals.XamlLoader.XamlFileProvider != null) {
                if (global::Xamarin.Forms.Xaml.Internals.XamlLoader.XamlFileProvider(this.GetType()) != null) {
                    __InitComponentRuntime();
                    return;
                }
            }
            this.root = this;
            // The rows find the page's commands through the name "root".
            global::Xamarin.Forms.Internals.INameScope nameScope = new global::Xamarin.Forms.Internals.NameScope();
            global::Xamarin.Forms.Internals.NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("root", this);

            var pageGrid = new Grid { RowSpacing = 0.0 };
            pageGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            pageGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var ribbon = new global::CRM.Controls.RibbonView {
                Margin = new Thickness(0.0, 0.0, 0.0, 5.0),
            };
            ribbon.SetBinding(global::CRM.Controls.RibbonView.ItemsSourceProperty, new Binding("CompanyTabs"));
            ribbon.SetBinding(global::CRM.Controls.RibbonView.ItemSelectedProperty, new Binding("TabCommand"));
            ribbon.SetBinding(global::CRM.Controls.RibbonView.SelectedItemIndexProperty, new Binding("SelectedCompanyTab"));
            pageGrid.Children.Add(ribbon, 0, 0);

            // Company list
            var companyGrid = new Grid {
                RowSpacing = 0.0,
                ColumnSpacing = 0.0,
            };
            companyGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("CompanyListVisible"));
            companyGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            companyGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            companyGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var companySearch = new SearchBar {
                Placeholder = "Search Company",
                Margin = new Thickness(0.0, 0.0, 0.0, 5.0),
            };
            companySearch.SetBinding(SearchBar.TextProperty, new Binding("CompanyText", BindingMode.TwoWay));
            companyGrid.Children.Add(companySearch, 0, 0);

            var companyHeader = CreateHeaderGrid();
            companyHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8, GridUnitType.Star) });
            companyHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
            companyHeader.Children.Add(CreateHeaderLabel("COMPANY"), 0, 0);
            var stockistFlagLabel = CreateHeaderLabel("STKST?");
            stockistFlagLabel.HorizontalTextAlignment = TextAlignment.Center;
            stockistFlagLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsDistributor"));
            companyHeader.Children.Add(stockistFlagLabel, 1, 0);
            companyGrid.Children.Add(companyHeader, 0, 1);

            companyGrid.Children.Add(CreateEmptyStatePanel("HasCompanies"), 0, 2);

            var companyList = new ListView(ListViewCachingStrategy.RecycleElement) {
                BackgroundColor = Color.Transparent,
                SeparatorColor = Color.LightSalmon,
                HasUnevenRows = true,
                IsPullToRefreshEnabled = true,
                SelectionMode = ListViewSelectionMode.None,
            };
            companyList.SetBinding(ListView.ItemsSourceProperty, new Binding("Companies"));
            companyList.SetBinding(ListView.RefreshCommandProperty, new Binding("RefreshCommand"));
            companyList.SetBinding(ListView.IsRefreshingProperty, new Binding("Companies.IsLoadingMore"));
            AddListBehaviors(companyList);
            companyList.ItemTemplate = new DataTemplate(LoadCompanyItemTemplate);
            companyGrid.Children.Add(companyList, 0, 2);
            pageGrid.Children.Add(companyGrid, 0, 1);

            // Stockists of the selected company
            var stockistGrid = new Grid {
                RowSpacing = 0.0,
                ColumnSpacing = 0.0,
            };
            stockistGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("CompanyStockistVisible"));
            stockistGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            stockistGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            stockistGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            stockistGrid.Children.Add(CreateCompanyTitleGrid(), 0, 0);

            var stockistHeader = CreateHeaderGrid();
            stockistHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(9, GridUnitType.Star) });
            stockistHeader.Children.Add(CreateHeaderLabel("STOCKISTS"), 0, 0);
            stockistGrid.Children.Add(stockistHeader, 0, 1);

            stockistGrid.Children.Add(CreateEmptyStatePanel("HasCompanyStockists"), 0, 2);

            var stockistList = new ListView(ListViewCachingStrategy.RecycleElement) {
                BackgroundColor = Color.Transparent,
                SeparatorColor = Color.LightSalmon,
                HasUnevenRows = true,
                IsPullToRefreshEnabled = true,
            };
            stockistList.SetBinding(ListView.ItemsSourceProperty, new Binding("CompanyStockists"));
            stockistList.SetBinding(ListView.RefreshCommandProperty, new Binding("RefreshCommand"));
            stockistList.SetBinding(ListView.IsRefreshingProperty, new Binding("CompanyStockists.IsLoadingMore"));
            AddListBehaviors(stockistList);
            stockistList.ItemTemplate = new DataTemplate(LoadStockistItemTemplate);
            stockistGrid.Children.Add(stockistList, 0, 2);
            pageGrid.Children.Add(stockistGrid, 0, 1);

            // Products of the selected company
            var productGrid = new Grid {
                RowSpacing = 0.0,
                ColumnSpacing = 0.0,
            };
            productGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("CompanyProductVisible"));
            productGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            productGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            productGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            productGrid.Children.Add(CreateCompanyTitleGrid(), 0, 0);

            var productHeader = CreateHeaderGrid();
            productHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(7, GridUnitType.Star) });
            productHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
            productHeader.Children.Add(CreateHeaderLabel("PRODUCT"), 0, 0);
            var priceLabel = CreateHeaderLabel("MRP");
            priceLabel.HorizontalOptions = LayoutOptions.EndAndExpand;
            productHeader.Children.Add(priceLabel, 1, 0);
            productGrid.Children.Add(productHeader, 0, 1);

            productGrid.Children.Add(CreateEmptyStatePanel("HasCompanyProducts"), 0, 2);

            var productList = new ListView {
                BackgroundColor = Color.Transparent,
                SeparatorColor = Color.LightSalmon,
                HasUnevenRows = true,
                IsPullToRefreshEnabled = true,
            };
            productList.SetBinding(ListView.ItemsSourceProperty, new Binding("CompanyProducts"));
            productList.SetBinding(ListView.RefreshCommandProperty, new Binding("RefreshCommand"));
            productList.SetBinding(ListView.IsRefreshingProperty, new Binding("CompanyProducts.IsLoadingMore"));
            AddListBehaviors(productList);
            productList.ItemTemplate = new DataTemplate(LoadProductItemTemplate);
            productGrid.Children.Add(productList, 0, 2);
            pageGrid.Children.Add(productGrid, 0, 1);

            this.Content = pageGrid;
        }

        /// <summary>
        /// Stockist and product panels each call this for their own grid, because one view cannot
        /// sit in two parents.
        /// </summary>
        private static Grid CreateCompanyTitleGrid() {
            var titleGrid = new Grid {
                RowSpacing = 0.0,
                Padding = new Thickness(3.0, 0.0, 3.0, 3.0),
            };
            titleGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            var companyNameLabel = new Label {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold | FontAttributes.Italic,
            };
            companyNameLabel.SetBinding(Label.TextProperty, new Binding("SelectedCompany.Name"));
            titleGrid.Children.Add(companyNameLabel, 0, 0);
            return titleGrid;
        }

        private static Grid CreateHeaderGrid() {
            return new Grid {
                ColumnSpacing = 3.0,
                Margin = new Thickness(0.0, 0.0, 0.0, 0.0),
                Padding = new Thickness(3.0, 3.0, 3.0, 3.0),
                BackgroundColor = Color.DarkGoldenrod,
            };
        }

        /// <summary>
        /// Header text colour comes from a dynamic resource, so it follows later changes to
        /// SecondaryTextColor.
        /// </summary>
        private static Label CreateHeaderLabel(string text) {
            var label = new Label {
                Text = text,
                FontAttributes = FontAttributes.Bold,
            };
            label.SetDynamicResource(Label.TextColorProperty, "SecondaryTextColor");
            return label;
        }

        private static StackLayout CreateEmptyStatePanel(string hasItemsPath) {
            var panel = new StackLayout {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Spacing = 5.0,
            };
            // The resource is read when the panel is built, so a missing "NegateBoolean" key fails
            // here.
            var negateBoolean = (IValueConverter)Application.Current.Resources["NegateBoolean"];
            // With a path such as HasCompanies, a false value makes the panel visible over its
            // list in the same cell.
            panel.SetBinding(VisualElement.IsVisibleProperty, new Binding(hasItemsPath, converter: negateBoolean));
            panel.Children.Add(new Image {
                Source = ImageSource.FromFile("sademoji.png"),
                WidthRequest = 100.0,
            });
            panel.Children.Add(new Image {
                Source = ImageSource.FromFile("norecords.png"),
            });
            return panel;
        }

        /// <summary>
        /// Each list gets new behavior instances, so one list's tap wiring never touches another.
        /// </summary>
        private static void AddListBehaviors(ListView listView) {
            listView.Behaviors.Add(new global::CRM.Shared.InfiniteScrolling.InfiniteScrollBehavior());
            var itemTappedBehavior = new global::CRM.Shared.EventToCommand.EventToCommandBehavior();
            itemTappedBehavior.SetValue(global::CRM.Shared.EventToCommand.EventToCommandBehavior.EventNameProperty, "ItemTapped");
            itemTappedBehavior.SetBinding(global::CRM.Shared.EventToCommand.EventToCommandBehavior.CommandProperty, new Binding("ItemTapCommand"));
            // Tap event args pass through ItemTappedConverter before ItemTapCommand receives them.
            itemTappedBehavior.EventArgsConverter = (IValueConverter)Application.Current.Resources["ItemTappedConverter"];
            listView.Behaviors.Add(itemTappedBehavior);
        }
    }
}
