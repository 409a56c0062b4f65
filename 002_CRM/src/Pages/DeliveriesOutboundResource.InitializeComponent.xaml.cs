/*
 * Builds the page in code: a tab ribbon above four lists that share one grid row, each shown by
 * its own bound visibility flag.
 */
using CRM.Controls;
using CRM.Shared.EventToCommand;
using CRM.Shared.InfiniteScrolling;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CRM.Pages
{
    public partial class DeliveriesOutboundResource : ContentPage
    {
        /// <summary>
        /// Set to this page and passed to each row template loader.
        /// </summary>
        private ContentPage root;

        private void InitializeComponent()
        {
            root = this;
            // The rows find the page's commands through the name "root".
            Xamarin.Forms.Internals.INameScope nameScope = new Xamarin.Forms.Internals.NameScope();
            Xamarin.Forms.Internals.NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("root", this);

            var mainGrid = new Grid { RowSpacing = 0d };
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var ribbon = new RibbonView { Margin = new Thickness(0, 0, 0, 5) };
            Grid.SetRow(ribbon, 3);
            ribbon.SetBinding(RibbonView.ItemsSourceProperty, new Binding("DeliveryTabs"));
            ribbon.SetBinding(RibbonView.ItemSelectedProperty, new Binding("TabCommand"));
            ribbon.SetBinding(RibbonView.SelectedItemIndexProperty, new Binding("SelectedDeliveryTab"));
            mainGrid.Children.Add(ribbon);

            // Pending deliveries
            var pendingGrid = new Grid { RowSpacing = 0d, ColumnSpacing = 0d };
            Grid.SetRow(pendingGrid, 4);
            pendingGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("PendingTabVisible"));
            pendingGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            pendingGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            pendingGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            pendingGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var pendingHeader = new Grid
            {
                ColumnSpacing = 3d,
                Margin = new Thickness(0),
                Padding = new Thickness(3),
                BackgroundColor = Color.DarkGoldenrod
            };
            Grid.SetRow(pendingHeader, 1);
            pendingHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });
            pendingHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8, GridUnitType.Star) });
            pendingHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) });

            var pendingInvoiceLabel = new Label { Text = "INVOICE #", FontAttributes = FontAttributes.Bold };
            Grid.SetColumn(pendingInvoiceLabel, 0);
            pendingInvoiceLabel.SetDynamicResource(Label.TextColorProperty, "SecondaryTextColor");
            pendingHeader.Children.Add(pendingInvoiceLabel);

            var pendingCustomerLabel = new Label { Text = "CUSTOMER", FontAttributes = FontAttributes.Bold };
            Grid.SetColumn(pendingCustomerLabel, 1);
            pendingCustomerLabel.SetDynamicResource(Label.TextColorProperty, "SecondaryTextColor");
            pendingHeader.Children.Add(pendingCustomerLabel);

            var pendingAmountLabel = new Label { Text = "AMOUNT", FontAttributes = FontAttributes.Bold };
            Grid.SetColumn(pendingAmountLabel, 2);
            pendingAmountLabel.SetDynamicResource(Label.TextColorProperty, "SecondaryTextColor");
            pendingAmountLabel.HorizontalOptions = LayoutOptions.EndAndExpand;
            pendingHeader.Children.Add(pendingAmountLabel);
            pendingGrid.Children.Add(pendingHeader);

            var pendingList = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                BackgroundColor = Color.Transparent,
                SeparatorColor = Color.LightSalmon,
                HasUnevenRows = true,
                IsPullToRefreshEnabled = true
            };
            Grid.SetRow(pendingList, 2);
            pendingList.SetBinding(ListView.ItemsSourceProperty, new Binding("PendingDeliveries"));
            pendingList.SetBinding(ListView.RefreshCommandProperty, new Binding("RefreshCommand"));
            pendingList.SetBinding(ListView.IsRefreshingProperty, new Binding("PendingDeliveries.IsLoadingMore"));
            pendingList.Behaviors.Add(new InfiniteScrollBehavior());
            var pendingTapBehavior = new EventToCommandBehavior();
            pendingTapBehavior.SetValue(EventToCommandBehavior.EventNameProperty, "ItemTapped");
            pendingTapBehavior.SetBinding(EventToCommandBehavior.CommandProperty, new Binding("ItemTapCommand"));
            pendingTapBehavior.EventArgsConverter = (IValueConverter)Application.Current.Resources["ItemTappedConverter"];
            pendingList.Behaviors.Add(pendingTapBehavior);
            var pendingTemplateLoader = new PendingDeliveryTemplate { root = this };
            var pendingTemplate = new DataTemplate(pendingTemplateLoader.LoadDataTemplate);
            pendingTemplateLoader.parentValues = new object[] { pendingTemplate, pendingList, pendingGrid, mainGrid, this };
            pendingList.ItemTemplate = pendingTemplate;
            pendingGrid.Children.Add(pendingList);
            mainGrid.Children.Add(pendingGrid);

            // Completed deliveries
            var completedGrid = new Grid { RowSpacing = 0d, ColumnSpacing = 0d };
            Grid.SetRow(completedGrid, 4);
            completedGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("CompletedTabVisible"));
            completedGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            completedGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            completedGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            completedGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var completedHeader = new Grid
            {
                ColumnSpacing = 3d,
                Margin = new Thickness(0),
                Padding = new Thickness(3),
                BackgroundColor = Color.DarkGoldenrod
            };
            Grid.SetRow(completedHeader, 1);
            completedHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });
            completedHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8, GridUnitType.Star) });
            completedHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) });

            var completedInvoiceLabel = new Label { Text = "INVOICE #", FontAttributes = FontAttributes.Bold };
            Grid.SetColumn(completedInvoiceLabel, 0);
            completedInvoiceLabel.SetDynamicResource(Label.TextColorProperty, "SecondaryTextColor");
            completedHeader.Children.Add(completedInvoiceLabel);

            var completedCustomerLabel = new Label { Text = "CUSTOMER", FontAttributes = FontAttributes.Bold };
            Grid.SetColumn(completedCustomerLabel, 1);
            completedCustomerLabel.SetDynamicResource(Label.TextColorProperty, "SecondaryTextColor");
            completedHeader.Children.Add(completedCustomerLabel);

            var completedAmountLabel = new Label { Text = "AMOUNT", FontAttributes = FontAttributes.Bold };
            Grid.SetColumn(completedAmountLabel, 2);
            completedAmountLabel.SetDynamicResource(Label.TextColorProperty, "SecondaryTextColor");
            completedAmountLabel.HorizontalOptions = LayoutOptions.EndAndExpand;
            completedHeader.Children.Add(completedAmountLabel);
            completedGrid.Children.Add(completedHeader);

            var completedList = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                BackgroundColor = Color.Transparent,
                SeparatorColor = Color.LightSalmon,
                HasUnevenRows = true,
                IsPullToRefreshEnabled = true
            };
            Grid.SetRow(completedList, 2);
            completedList.SetBinding(ListView.ItemsSourceProperty, new Binding("CompletedDeliveries"));
            completedList.SetBinding(ListView.RefreshCommandProperty, new Binding("RefreshCommand"));
            completedList.SetBinding(ListView.IsRefreshingProperty, new Binding("CompletedDeliveries.IsLoadingMore"));
            completedList.Behaviors.Add(new InfiniteScrollBehavior());
            var completedTapBehavior = new EventToCommandBehavior();
            completedTapBehavior.SetValue(EventToCommandBehavior.EventNameProperty, "ItemTapped");
            completedTapBehavior.SetBinding(EventToCommandBehavior.CommandProperty, new Binding("ItemTapCommand"));
            completedTapBehavior.EventArgsConverter = (IValueConverter)Application.Current.Resources["ItemTappedConverter"];
            completedList.Behaviors.Add(completedTapBehavior);
            var completedTemplateLoader = new CompletedDeliveryTemplate { root = this };
            var completedTemplate = new DataTemplate(completedTemplateLoader.LoadDataTemplate);
            completedTemplateLoader.parentValues = new object[] { completedTemplate, completedList, completedGrid, mainGrid, this };
            completedList.ItemTemplate = completedTemplate;
            completedGrid.Children.Add(completedList);
            mainGrid.Children.Add(completedGrid);

            // Pickups
            var pickupGrid = new Grid { RowSpacing = 0d, ColumnSpacing = 0d };
            Grid.SetRow(pickupGrid, 4);
            pickupGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("PickupTabVisible"));
            pickupGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            pickupGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            pickupGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            pickupGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var pickupHeader = new Grid
            {
                ColumnSpacing = 3d,
                Margin = new Thickness(0),
                Padding = new Thickness(3),
                BackgroundColor = Color.DarkGoldenrod
            };
            Grid.SetRow(pickupHeader, 1);
            pickupHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });
            pickupHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(9, GridUnitType.Star) });
            pickupHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) });

            var pickupInvoiceLabel = new Label { Text = "INVOICE #", FontAttributes = FontAttributes.Bold };
            Grid.SetColumn(pickupInvoiceLabel, 0);
            pickupInvoiceLabel.SetDynamicResource(Label.TextColorProperty, "SecondaryTextColor");
            pickupHeader.Children.Add(pickupInvoiceLabel);

            var pickupCustomerLabel = new Label { Text = "CUSTOMER", FontAttributes = FontAttributes.Bold };
            Grid.SetColumn(pickupCustomerLabel, 1);
            pickupCustomerLabel.SetDynamicResource(Label.TextColorProperty, "SecondaryTextColor");
            pickupHeader.Children.Add(pickupCustomerLabel);

            var pickupAmountLabel = new Label { Text = "AMOUNT", FontAttributes = FontAttributes.Bold };
            Grid.SetColumn(pickupAmountLabel, 2);
            pickupAmountLabel.SetDynamicResource(Label.TextColorProperty, "SecondaryTextColor");
            pickupAmountLabel.HorizontalOptions = LayoutOptions.EndAndExpand;
            pickupHeader.Children.Add(pickupAmountLabel);
            pickupGrid.Children.Add(pickupHeader);

            var pickupList = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                BackgroundColor = Color.Transparent,
                SeparatorColor = Color.LightSalmon,
                HasUnevenRows = true,
                IsPullToRefreshEnabled = true
            };
            Grid.SetRow(pickupList, 2);
            pickupList.SetBinding(ListView.ItemsSourceProperty, new Binding("Pickups"));
            pickupList.SetBinding(ListView.RefreshCommandProperty, new Binding("RefreshCommand"));
            pickupList.SetBinding(ListView.IsRefreshingProperty, new Binding("Pickups.IsLoadingMore"));
            pickupList.Behaviors.Add(new InfiniteScrollBehavior());
            var pickupTapBehavior = new EventToCommandBehavior();
            pickupTapBehavior.SetValue(EventToCommandBehavior.EventNameProperty, "ItemTapped");
            pickupTapBehavior.SetBinding(EventToCommandBehavior.CommandProperty, new Binding("ItemTapCommand"));
            pickupTapBehavior.EventArgsConverter = (IValueConverter)Application.Current.Resources["ItemTappedConverter"];
            pickupList.Behaviors.Add(pickupTapBehavior);
            var pickupTemplateLoader = new PickupTemplate { root = this };
            var pickupTemplate = new DataTemplate(pickupTemplateLoader.LoadDataTemplate);
            pickupTemplateLoader.parentValues = new object[] { pickupTemplate, pickupList, pickupGrid, mainGrid, this };
            pickupList.ItemTemplate = pickupTemplate;
            pickupGrid.Children.Add(pickupList);
            mainGrid.Children.Add(pickupGrid);

            // Distributor summary
            var summaryGrid = new Grid { RowSpacing = 0d, ColumnSpacing = 0d };
            Grid.SetRow(summaryGrid, 4);
            summaryGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("SummaryTabVisible"));
            summaryGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            summaryGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            summaryGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            summaryGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var summaryHeader = new Grid
            {
                ColumnSpacing = 3d,
                Margin = new Thickness(0),
                Padding = new Thickness(3),
                BackgroundColor = Color.DarkGoldenrod
            };
            Grid.SetRow(summaryHeader, 1);
            summaryHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8, GridUnitType.Star) });
            summaryHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            summaryHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var summaryDistributorLabel = new Label { Text = "DISTRIBUTOR", FontAttributes = FontAttributes.Bold };
            Grid.SetColumn(summaryDistributorLabel, 0);
            summaryDistributorLabel.SetDynamicResource(Label.TextColorProperty, "SecondaryTextColor");
            summaryHeader.Children.Add(summaryDistributorLabel);

            var summaryCompletedLabel = new Label { Text = "C", FontAttributes = FontAttributes.Bold };
            Grid.SetColumn(summaryCompletedLabel, 1);
            summaryCompletedLabel.SetDynamicResource(Label.TextColorProperty, "SecondaryTextColor");
            summaryCompletedLabel.HorizontalOptions = LayoutOptions.Center;
            summaryHeader.Children.Add(summaryCompletedLabel);

            var summaryPendingLabel = new Label { Text = "P", FontAttributes = FontAttributes.Bold };
            Grid.SetColumn(summaryPendingLabel, 2);
            summaryPendingLabel.SetDynamicResource(Label.TextColorProperty, "SecondaryTextColor");
            summaryPendingLabel.HorizontalOptions = LayoutOptions.Center;
            summaryHeader.Children.Add(summaryPendingLabel);
            summaryGrid.Children.Add(summaryHeader);

            var summaryList = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                BackgroundColor = Color.Transparent,
                SeparatorColor = Color.LightSalmon,
                HasUnevenRows = true,
                IsPullToRefreshEnabled = true
            };
            Grid.SetRow(summaryList, 2);
            summaryList.SetBinding(ListView.ItemsSourceProperty, new Binding("MappedDistributors"));
            summaryList.SetBinding(ListView.RefreshCommandProperty, new Binding("RefreshCommand"));
            summaryList.SetBinding(ListView.IsRefreshingProperty, new Binding("MappedDistributors.IsLoadingMore"));
            summaryList.Behaviors.Add(new InfiniteScrollBehavior());
            var summaryTapBehavior = new EventToCommandBehavior();
            summaryTapBehavior.SetValue(EventToCommandBehavior.EventNameProperty, "ItemTapped");
            summaryTapBehavior.SetBinding(EventToCommandBehavior.CommandProperty, new Binding("ItemTapCommand"));
            summaryTapBehavior.EventArgsConverter = (IValueConverter)Application.Current.Resources["ItemTappedConverter"];
            summaryList.Behaviors.Add(summaryTapBehavior);
            var summaryTemplateLoader = new MappedDistributorTemplate { root = this };
            var summaryTemplate = new DataTemplate(summaryTemplateLoader.LoadDataTemplate);
            summaryTemplateLoader.parentValues = new object[] { summaryTemplate, summaryList, summaryGrid, mainGrid, this };
            summaryList.ItemTemplate = summaryTemplate;
            summaryGrid.Children.Add(summaryList);
            mainGrid.Children.Add(summaryGrid);

            Content = mainGrid;
        }
    }
}
