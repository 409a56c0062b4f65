/*
 * Builds an order preview page whose controls bind to its binding context. Its content comes from
 * runtime-loaded XAML when a resource loader or XAML file provider supplies it, otherwise from a
 * layout built in code. Toolbar items and buttons send "Save" or "Draft" to the context's
 * ActionCommand.
 */
#pragma warning disable RECS0108 // Warns about static fields in generic types
using System.Reflection;

using Xamarin.Forms;

namespace CRM.Pages{
	public partial class OrderPreview : global::Xamarin.Forms.ContentPage
	{
		private OrderPreview root;
		private ToolbarItem save;
		private ToolbarItem secondarySave;
		private ToolbarItem draft;
		private Grid OrderDetails;

		/// <summary>
		/// Previews the order of the screen that opened it: that screen's view model
		/// (FreshOrderViewModel or CatalogViewModel) is this page's binding context.
		/// </summary>
		public OrderPreview(object viewModel)
		{
			InitializeComponent();
			BindingContext = viewModel;
		}

		private void __InitComponentRuntime()
		{
			global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(OrderPreview));
			// root is the binding source that lets bindings reach the page's BindingContext, such
			// as ActionCommand.
			root = this;
			save = this.FindByName<ToolbarItem>("save");
			secondarySave = this.FindByName<ToolbarItem>("secondarySave");
			draft = this.FindByName<ToolbarItem>("draft");
			OrderDetails = this.FindByName<Grid>("OrderDetails");
		}

		private void InitializeComponent()
		{
			if (global::Xamarin.Forms.Internals.ResourceLoader.IsEnabled)
			{
				var resourceLoader = new global::Xamarin.Forms.Internals.ResourceLoader.ResourceLoadingQuery
				{
					AssemblyName = typeof(global::CRM.Pages.OrderPreview).GetTypeInfo().Assembly.GetName(),
					ResourcePath = "Pages/OrderPreview.xaml",
					Instance = this
				};
				if (Xamarin.Forms.Internals.ResourceLoader.CanProvideContentFor(resourceLoader)) {
					__InitComponentRuntime ();
					return;
				}
			}
			if (global::Xamarin.Forms.Xaml.Internals.XamlLoader.XamlFileProvider != null && Xamarin.Forms.Xaml.Internals.XamlLoader.XamlFileProvider(GetType()) != null) {
				__InitComponentRuntime ();
				return;
			}

			var itemTappedConverter = new global::CRM.Shared.EventToCommand.ItemTappedEventArgsConverter();
			var visibilityConverter = new global::CRM.Helpers.ContentToVisibilityConverter();
			var resources = new ResourceDictionary();

			root = this;
			save = new global::Xamarin.Forms.ToolbarItem();
			secondarySave = new global::Xamarin.Forms.ToolbarItem();
			draft = new global::Xamarin.Forms.ToolbarItem();
			OrderDetails = new global::Xamarin.Forms.Grid();

			var nameScope = global::Xamarin.Forms.Internals.NameScope.GetNameScope(this) ?? new global::Xamarin.Forms.Internals.NameScope();
			global::Xamarin.Forms.Internals.NameScope.SetNameScope(this, nameScope);
			nameScope.RegisterName("root", root);
			if (root.StyleId == null)
				root.StyleId = "root";
			nameScope.RegisterName("save", save);
			if (save.StyleId == null)
				save.StyleId = "save";
			nameScope.RegisterName("secondarySave", secondarySave);
			if (secondarySave.StyleId == null)
				secondarySave.StyleId = "secondarySave";
			nameScope.RegisterName("draft", draft);
			if (draft.StyleId == null)
				draft.StyleId = "draft";
			nameScope.RegisterName("OrderDetails", OrderDetails);
			if (OrderDetails.StyleId == null)
				OrderDetails.StyleId = "OrderDetails";

			Resources = resources;
			resources.Add("ItemTappedConverter", itemTappedConverter);
			resources.Add("Visibility", visibilityConverter);

			save.Order = ToolbarItemOrder.Primary;
			save.Text = "Place";
			save.SetBinding(MenuItem.CommandProperty, new Binding("BindingContext.ActionCommand", source: root));
			save.CommandParameter = "Save";
			ToolbarItems.Add(save);

			secondarySave.Order = ToolbarItemOrder.Secondary;
			secondarySave.Text = "Place Order";
			secondarySave.SetBinding(MenuItem.CommandProperty, new Binding("BindingContext.ActionCommand", source: root));
			secondarySave.CommandParameter = "Save";
			ToolbarItems.Add(secondarySave);

			draft.Order = ToolbarItemOrder.Secondary;
			draft.Text = "Save As Draft";
			draft.SetBinding(MenuItem.CommandProperty, new Binding("BindingContext.ActionCommand", source: root));
			draft.CommandParameter = "Draft";
			ToolbarItems.Add(draft);

			var pageGrid = new Grid { RowSpacing = 0 };
			pageGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

			var mainGrid = new Grid { RowSpacing = 0 };
			Grid.SetRow(mainGrid, 0);
			mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
			mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

			var companionLayout = new StackLayout { Spacing = 0, Orientation = StackOrientation.Vertical };
			Grid.SetRow(companionLayout, 0);

			var companionHeader = new Grid();
			companionHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			companionHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

			var companionName = new Label
			{
				FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
				FontAttributes = FontAttributes.Bold | FontAttributes.Italic
			};
			Grid.SetColumn(companionName, 0);
			companionName.SetBinding(Label.TextProperty, "SelectedCompanion.Name");
			companionHeader.Children.Add(companionName);

			var detailToggle = new Image { HeightRequest = 30, WidthRequest = 30 };
			Grid.SetColumn(detailToggle, 1);
			detailToggle.SetBinding(Image.SourceProperty, "CompanionDetailImage");
			var detailToggleTap = new TapGestureRecognizer();
			detailToggleTap.SetBinding(TapGestureRecognizer.CommandProperty, "ToggleDetailCommand");
			detailToggle.GestureRecognizers.Add(detailToggleTap);
			companionHeader.Children.Add(detailToggle);
			companionLayout.Children.Add(companionHeader);

			var companionDetails = new Grid();
			companionDetails.SetBinding(VisualElement.IsVisibleProperty, "CompanionDetailVisible");
			companionDetails.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			companionDetails.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			companionDetails.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

			var addressLayout = new StackLayout { Spacing = 0, Orientation = StackOrientation.Vertical };
			Grid.SetColumn(addressLayout, 0);

			var address1 = new Label();
			address1.SetBinding(Label.TextProperty, "SelectedCompanion.Address1");
			address1.SetBinding(VisualElement.IsVisibleProperty, new Binding("SelectedCompanion.Address1", converter: visibilityConverter));
			addressLayout.Children.Add(address1);

			var address2 = new Label();
			address2.SetBinding(Label.TextProperty, "SelectedCompanion.Address2");
			address2.SetBinding(VisualElement.IsVisibleProperty, new Binding("SelectedCompanion.Address2", converter: visibilityConverter));
			addressLayout.Children.Add(address2);

			var city = new Label();
			city.SetBinding(Label.TextProperty, "SelectedCompanion.City");
			city.SetBinding(VisualElement.IsVisibleProperty, new Binding("SelectedCompanion.City", converter: visibilityConverter));
			addressLayout.Children.Add(city);

			var phoneLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
			phoneLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("SelectedCompanion.Phone", converter: visibilityConverter));
			phoneLayout.Children.Add(new Label { Text = "Phone:", Margin = new Thickness(0, 0, 5, 0), FontAttributes = FontAttributes.Bold });
			var phone = new Label();
			phone.SetBinding(Label.TextProperty, "SelectedCompanion.Phone");
			phoneLayout.Children.Add(phone);
			addressLayout.Children.Add(phoneLayout);

			var mobileLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
			mobileLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("SelectedCompanion.Cell", converter: visibilityConverter));
			mobileLayout.Children.Add(new Label { Text = "Mobile:", Margin = new Thickness(0, 0, 5, 0), FontAttributes = FontAttributes.Bold });
			var mobile = new Label();
			mobile.SetBinding(Label.TextProperty, "SelectedCompanion.Cell");
			mobileLayout.Children.Add(mobile);
			addressLayout.Children.Add(mobileLayout);

			companionDetails.Children.Add(addressLayout);

			var dial = new Image
			{
				Source = "dial.png",
				HeightRequest = 30,
				WidthRequest = 30,
				VerticalOptions = LayoutOptions.CenterAndExpand
			};
			Grid.SetColumn(dial, 1);
			dial.SetBinding(VisualElement.IsVisibleProperty, new Binding("SelectedCompanion.CellPhone", converter: visibilityConverter));
			var dialTap = new TapGestureRecognizer();
			dialTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.DialCommand", source: root));
			dialTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, "SelectedCompanion");
			dial.GestureRecognizers.Add(dialTap);
			companionDetails.Children.Add(dial);

			companionLayout.Children.Add(companionDetails);
			mainGrid.Children.Add(companionLayout);

			var orderGrid = new Grid { RowSpacing = 0 };
			Grid.SetRow(orderGrid, 2);
			orderGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

			Grid.SetRow(OrderDetails, 0);
			OrderDetails.RowSpacing = 0;
			OrderDetails.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			OrderDetails.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			OrderDetails.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			OrderDetails.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
			OrderDetails.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			OrderDetails.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

			var itemsHeader = new Grid
			{
				RowSpacing = 0,
				ColumnSpacing = 3,
				Margin = new Thickness(0, 0, 0, 0),
				Padding = new Thickness(3, 3, 3, 3),
				BackgroundColor = Color.DarkGoldenrod
			};
			Grid.SetRow(itemsHeader, 2);
			itemsHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			itemsHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(12, GridUnitType.Star) });
			itemsHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
			itemsHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
			itemsHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
			itemsHeader.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

			var imageHeader = new StackLayout { Spacing = 0, WidthRequest = 65 };
			Grid.SetColumn(imageHeader, 0);
			imageHeader.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.IsImageVisible", source: root));
			itemsHeader.Children.Add(imageHeader);

			var productHeader = new Label { Text = "PRODUCT", FontAttributes = FontAttributes.Bold };
			Grid.SetColumn(productHeader, 1);
			productHeader.SetDynamicResource(Label.TextColorProperty, "SecondaryTextColor");
			itemsHeader.Children.Add(productHeader);

			var quantityHeader = new Label { Text = "QTY", FontAttributes = FontAttributes.Bold };
			Grid.SetColumn(quantityHeader, 2);
			quantityHeader.SetDynamicResource(Label.TextColorProperty, "SecondaryTextColor");
			quantityHeader.HorizontalTextAlignment = TextAlignment.End;
			itemsHeader.Children.Add(quantityHeader);

			var schemeHeader = new Label { Text = "SCH", FontAttributes = FontAttributes.Bold };
			Grid.SetColumn(schemeHeader, 3);
			schemeHeader.SetDynamicResource(Label.TextColorProperty, "SecondaryTextColor");
			schemeHeader.HorizontalTextAlignment = TextAlignment.End;
			itemsHeader.Children.Add(schemeHeader);

			OrderDetails.Children.Add(itemsHeader);

			var orderItemsList = new ListView
			{
				BackgroundColor = Color.Transparent,
				SeparatorColor = Color.LightSalmon,
				HasUnevenRows = true
			};
			Grid.SetRow(orderItemsList, 3);
			orderItemsList.SetBinding(ListView.ItemsSourceProperty, "OrderItems");
			orderItemsList.SetBinding(ListView.IsRefreshingProperty, "IsBusy");
			var itemTemplate = new DataTemplate();
			var itemTemplateLoader = new OrderItemTemplate
			{
				parentValues = new object[] { itemTemplate, orderItemsList, OrderDetails, orderGrid, mainGrid, pageGrid, this },
				root = this
			};
			((global::Xamarin.Forms.Internals.IDataTemplate)itemTemplate).LoadTemplate = itemTemplateLoader.LoadDataTemplate;
			orderItemsList.ItemTemplate = itemTemplate;
			OrderDetails.Children.Add(orderItemsList);

			var remarksLayout = new StackLayout { Spacing = 0, Orientation = StackOrientation.Vertical };
			Grid.SetRow(remarksLayout, 4);
			var remarks = new Entry { Placeholder = "Order Remarks" };
			remarks.SetBinding(Entry.TextProperty, "OrderRemarks");
			remarksLayout.Children.Add(remarks);
			var deliveryPicker = new Picker();
			deliveryPicker.SetBinding(Picker.ItemsSourceProperty, "DeliveryOptions");
			deliveryPicker.SetBinding(Picker.SelectedItemProperty, "DeliveryOption");
			remarksLayout.Children.Add(deliveryPicker);
			OrderDetails.Children.Add(remarksLayout);

			var totalGrid = new Grid();
			Grid.SetRow(totalGrid, 5);
			totalGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			totalGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

			var totalCaption = new Label
			{
				HorizontalOptions = LayoutOptions.EndAndExpand,
				FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
				FontAttributes = FontAttributes.Italic,
				Margin = new Thickness(0, 0, 10, 0),
				Text = "Total (Approx):"
			};
			Grid.SetColumn(totalCaption, 0);
			totalGrid.Children.Add(totalCaption);

			var total = new Label
			{
				HorizontalOptions = LayoutOptions.EndAndExpand,
				FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
				FontAttributes = FontAttributes.Italic
			};
			Grid.SetColumn(total, 1);
			total.SetBinding(Label.TextProperty, new Binding("TotalOrder", stringFormat: "{0:0.00}"));
			totalGrid.Children.Add(total);

			OrderDetails.Children.Add(totalGrid);
			orderGrid.Children.Add(OrderDetails);
			mainGrid.Children.Add(orderGrid);

			var actionGrid = new Grid();
			Grid.SetRow(actionGrid, 3);
			actionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			actionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

			var draftButton = new Button
			{
				Padding = new Thickness(20, 0, 20, 0),
				HeightRequest = 40,
				Text = "SAVE AS DRAFT",
				BackgroundColor = Color.DarkGoldenrod
			};
			Grid.SetColumn(draftButton, 0);
			draftButton.SetValue(Button.BorderRadiusProperty, 10);
			draftButton.SetDynamicResource(Button.TextColorProperty, "SecondaryTextColor");
			draftButton.FontAttributes = FontAttributes.Bold;
			draftButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.ActionCommand", source: root));
			draftButton.CommandParameter = "Draft";
			draftButton.SetBinding(VisualElement.IsVisibleProperty, "IsDraftVisible");
			actionGrid.Children.Add(draftButton);

			var placeOrderButton = new Button
			{
				Padding = new Thickness(20, 0, 20, 0),
				HeightRequest = 40,
				Text = "PLACE ORDER",
				BackgroundColor = Color.Green,
				FontAttributes = FontAttributes.Bold
			};
			Grid.SetColumn(placeOrderButton, 1);
			placeOrderButton.SetValue(Button.BorderRadiusProperty, 10);
			placeOrderButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.ActionCommand", source: root));
			placeOrderButton.CommandParameter = "Save";
			actionGrid.Children.Add(placeOrderButton);

			mainGrid.Children.Add(actionGrid);
			pageGrid.Children.Add(mainGrid);
			Content = pageGrid;
		}
	}
}
#pragma warning restore RECS0108 // Warns about static fields in generic types
