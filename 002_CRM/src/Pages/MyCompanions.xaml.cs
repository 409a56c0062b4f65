/*
 * Builds the companions page in code: a tab ribbon on top and five tab panels stacked in the same
 * grid row, each shown or hidden by its own view-model flag. Four panels pair a search bar with a
 * recycling list and a loading spinner at the bottom, while the map panel is an empty grid. Each
 * list row comes from a factory method that hands the row template this page. Every list forwards
 * taps to the bound ItemTapCommand.
 */
using CRM.Controls;
using CRM.Helpers;
using CRM.Shared.EventToCommand;
using CRM.Shared.InfiniteScrolling;
using CRM.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CRM.Pages;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class MyCompanions : ContentPage
{
	private MyCompanions root;
	private SearchBar findCompanion;
	private SearchBar searchCompanion;
	private SearchBar findPendingRequest;
	private SearchBar searchCustomer;

	public MyCompanions()
	{
		InitializeComponent();
		// Set after InitializeComponent so the tabs, lists and rows bind to this view model.
		BindingContext = new MyCompanionsViewModel(this);
	}

	/// <summary>
	/// Resources must be filled before the first CreateListView call, which reads the
	/// ItemTappedConverter entry by key and would throw if it were missing.
	/// </summary>
	private void InitializeComponent()
	{
		root = this;
		// The rows find the page's commands through the name "root".
		Xamarin.Forms.Internals.INameScope nameScope = new Xamarin.Forms.Internals.NameScope();
		Xamarin.Forms.Internals.NameScope.SetNameScope(this, nameScope);
		nameScope.RegisterName("root", this);

		Resources = new ResourceDictionary
		{
			{ "SelectedItemConverter", new SelectedItemChangedEventArgsConverter() },
			{ "ItemTappedConverter", new ItemTappedEventArgsConverter() },
			{ "Visibility", new ContentToVisibilityConverter() }
		};

		var mainGrid = new Grid { RowSpacing = 0 };
		AbsoluteLayout.SetLayoutFlags(mainGrid, AbsoluteLayoutFlags.All);
		AbsoluteLayout.SetLayoutBounds(mainGrid, new Xamarin.Forms.Rectangle(0, 1, 1, 1));
		mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
		mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

		var ribbon = new RibbonView { Margin = new Thickness(0, 0, 0, 5) };
		Grid.SetRow(ribbon, 0);
		ribbon.SetBinding(RibbonView.ItemsSourceProperty, "Tabs");
		ribbon.SetBinding(RibbonView.ItemSelectedProperty, "TabCommand");
		ribbon.SetBinding(RibbonView.SelectedItemIndexProperty, "SelectedTab");
		mainGrid.Children.Add(ribbon);

		findCompanion = CreateSearchBar("Find Companion", "FindCompanion");
		mainGrid.Children.Add(CreateTab(
			"FindTabVisible",
			findCompanion,
			CreateListView("FindCompanions", new DataTemplate(LoadFindCompanionTemplate), true),
			CreateLoadingIndicator("FindCompanions.IsLoadingMore", "FindCompanions.IsLoadingMore")));

		searchCompanion = CreateSearchBar("Search My Companion", "SearchCompanion");
		mainGrid.Children.Add(CreateTab(
			"MyCompanionsTabVisible",
			searchCompanion,
			CreateListView("Companions", new DataTemplate(LoadCompanionTemplate), true),
			CreateLoadingIndicator("Companions.IsLoadingMore", "IsCompanionBusy")));

		var mapTab = new Grid { RowSpacing = 0, ColumnSpacing = 0 };
		Grid.SetRow(mapTab, 1);
		mapTab.SetBinding(VisualElement.IsVisibleProperty, "MapTabVisible");
		mainGrid.Children.Add(mapTab);

		findPendingRequest = CreateSearchBar("Filter Pending Request", "PendingRequest");
		mainGrid.Children.Add(CreateTab(
			"RequestTabVisible",
			findPendingRequest,
			CreateListView("PendingRequests", new DataTemplate(LoadPendingRequestTemplate), true),
			CreateLoadingIndicator("PendingRequests.IsLoadingMore", "PendingRequests.IsLoadingMore")));

		searchCustomer = CreateSearchBar("Search Customer", "SearchCustomer");
		mainGrid.Children.Add(CreateTab(
			"CustomersTabVisible",
			searchCustomer,
			CreateListView("Customers", new DataTemplate(LoadCustomerTemplate), false),
			CreateLoadingIndicator("Customers.IsLoadingMore", "Customers.IsLoadingMore")));

		var layout = new AbsoluteLayout();
		layout.Children.Add(mainGrid);
		Content = layout;
	}

	/// <summary>
	/// Row of the FIND tab: a registered user with the request (retailer) or add (others) icon.
	/// </summary>
	private object LoadFindCompanionTemplate()
	{
		// A new template object is built each time the list asks for a row, so no row state is
		// shared between rows.
		return new FindAndRequestItemTemplate { root = this, parentValues = new object[] { this } }.LoadDataTemplate();
	}

	/// <summary>
	/// Row of the PENDING REQUEST tab: the other party of a request, with the same icons as FIND.
	/// </summary>
	private object LoadPendingRequestTemplate()
	{
		return new FindAndRequestItemTemplate { root = this, parentValues = new object[] { this } }.LoadDataTemplate();
	}

	/// <summary>
	/// Row of the MY COMPANIONS tab.
	/// </summary>
	private object LoadCompanionTemplate()
	{
		return CreateCompanionTemplate().CreateContent();
	}

	/// <summary>
	/// Row of the CUSTOMERS tab, with the customer's outstanding balance.
	/// </summary>
	private object LoadCustomerTemplate()
	{
		return new CompanionCellTemplate(this).LoadDataTemplate();
	}

	/// <summary>
	/// All panels sit in row 1 of the main grid, so only their visibility bindings keep them from
	/// overlapping. The spinner also shares row 1 with the list and is pinned to its bottom by
	/// EndAndExpand.
	/// </summary>
	private static Grid CreateTab(string visibleBinding, SearchBar searchBar, ListView listView, View loadingIndicator)
	{
		var tab = new Grid { RowSpacing = 0, ColumnSpacing = 0 };
		Grid.SetRow(tab, 1);
		tab.SetBinding(VisualElement.IsVisibleProperty, visibleBinding);
		tab.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
		tab.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
		tab.Children.Add(searchBar);
		tab.Children.Add(listView);
		tab.Children.Add(loadingIndicator);
		return tab;
	}

	private static SearchBar CreateSearchBar(string placeholder, string textBinding)
	{
		var searchBar = new SearchBar
		{
			Margin = new Thickness(0, 0, 0, 7),
			Placeholder = placeholder
		};
		Grid.SetRow(searchBar, 0);
		searchBar.SetBinding(SearchBar.TextProperty, textBinding);
		return searchBar;
	}

	private ListView CreateListView(string itemsBinding, DataTemplate itemTemplate, bool refreshable)
	{
		var listView = new ListView(ListViewCachingStrategy.RecycleElement)
		{
			BackgroundColor = Color.Transparent,
			SeparatorColor = Color.LightSalmon,
			HasUnevenRows = true
		};
		Grid.SetRow(listView, 1);
		listView.SetBinding(ItemsView<Cell>.ItemsSourceProperty, itemsBinding);
		// Only refreshable lists get pull-to-refresh and a RefreshCommand binding, and the
		// Customers list passes false.
		if (refreshable)
		{
			listView.IsPullToRefreshEnabled = true;
		}
		listView.IsRefreshing = false;
		if (refreshable)
		{
			listView.SetBinding(ListView.RefreshCommandProperty, "RefreshCommand");
		}

		listView.Behaviors.Add(new InfiniteScrollBehavior());

		var tapBehavior = new EventToCommandBehavior();
		tapBehavior.SetValue(EventToCommandBehavior.EventNameProperty, "ItemTapped");
		tapBehavior.SetBinding(EventToCommandBehavior.CommandProperty, "ItemTapCommand");
		tapBehavior.EventArgsConverter = (IValueConverter)Resources["ItemTappedConverter"];
		listView.Behaviors.Add(tapBehavior);

		listView.ItemTemplate = itemTemplate;
		return listView;
	}

	private static StackLayout CreateLoadingIndicator(string visibleBinding, string runningBinding)
	{
		var container = new StackLayout
		{
			HorizontalOptions = LayoutOptions.CenterAndExpand,
			VerticalOptions = LayoutOptions.EndAndExpand
		};
		Grid.SetRow(container, 1);
		container.SetBinding(VisualElement.IsVisibleProperty, visibleBinding);

		var indicator = new ActivityIndicator { BackgroundColor = Color.Transparent };
		indicator.SetBinding(VisualElement.IsVisibleProperty, visibleBinding);
		// The running state can follow a different path from visibility, as the MY COMPANIONS
		// panel binds it to IsCompanionBusy while showing it on Companions.IsLoadingMore.
		indicator.SetBinding(ActivityIndicator.IsRunningProperty, runningBinding);
		container.Children.Add(indicator);

		return container;
	}
}
