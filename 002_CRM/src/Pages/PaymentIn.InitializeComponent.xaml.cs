/*
 * Builds the payment page's whole visual tree in code: a tab ribbon over two overlapping tab
 * grids, one for payments and one for links, plus a floating add image. Which tab shows, and all
 * list data, commands and visibility, come from bindings against the page's BindingContext.
 * InitializeComponent fills the page's Resources first, because CreateListView and
 * CreateEmptyState fetch converters through FindStaticResource while the tabs are built. The other
 * helpers only shape header and content grids.
 */
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using CRM.Controls;
using System.Runtime.CompilerServices;
using CRM.Shared;
using CRM.Helpers;
using Xamarin.Forms.Xaml;
using CRM.Shared.EventToCommand;
using CRM.Shared.InfiniteScrolling;
using Xamarin.Forms.Internals;
using Rectangle = Xamarin.Forms.Rectangle;

namespace CRM.Pages
{
    public partial class PaymentIn : ContentPage
    {
        /// <summary>
        /// Holds the page itself, so code with a reference to it can reach the page and its
        /// BindingContext.
        /// </summary>
        private PaymentIn root;

        private void InitializeComponent()
        {
            root = this;
            // Registered as XAML's x:Name="root" would be, so rows can find the page by name.
            INameScope nameScope = new NameScope();
            NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("root", this);

            Resources = new ResourceDictionary();
            Resources.Add("ItemTappedConverter", new ItemTappedEventArgsConverter());
            Resources.Add("Visibility", new ContentToVisibilityConverter());
            Resources.Add("Negate", new NegateBooleanConverter());

            var mainGrid = new Grid { RowSpacing = 0 };
            AbsoluteLayout.SetLayoutFlags(mainGrid, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(mainGrid, new Rectangle(0, 1, 1, 1));
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var ribbon = new RibbonView { Margin = new Thickness(0, 0, 0, 5) };
            Grid.SetRow(ribbon, 0);
            ribbon.SetBinding(RibbonView.ItemsSourceProperty, "PaymentTabs");
            ribbon.SetBinding(RibbonView.ItemSelectedProperty, "TabCommand");
            ribbon.SetBinding(RibbonView.SelectedItemProperty, "CurrentPaymentTab");
            mainGrid.Children.Add(ribbon);

            // Payments tab
            var paymentTab = new Grid { RowSpacing = 0, ColumnSpacing = 0 };
            Grid.SetRow(paymentTab, 1);
            paymentTab.SetBinding(IsVisibleProperty, "PaymentTabVisible");
            paymentTab.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var configurePanel = new StackLayout { VerticalOptions = LayoutOptions.CenterAndExpand };
            configurePanel.SetBinding(IsVisibleProperty, new Binding("BankDetailsConfigured", converter: (IValueConverter)FindStaticResource("Negate")));

            var configureButton = new Button
            {
                Text = "Configure My Bank Account",
                BorderRadius = 10,
                BackgroundColor = Color.DarkGoldenrod,
                CommandParameter = "ConfigureReceiptAccount"
            };
            configureButton.SetDynamicResource(Button.TextColorProperty, "SecondaryTextColor");
            configureButton.SetBinding(Button.CommandProperty, "ActionCommand");
            configurePanel.Children.Add(configureButton);
            paymentTab.Children.Add(configurePanel);

            var paymentContent = CreateContentGrid();
            paymentContent.SetBinding(IsVisibleProperty, "BankDetailsConfigured");

            var paymentHeader = CreateHeaderGrid("3*", "7*", "3*");
            paymentHeader.Children.Add(CreateHeaderLabel("DATE", 0));
            paymentHeader.Children.Add(CreateHeaderLabel("PAYER", 1));
            var paymentAmountLabel = CreateHeaderLabel("AMOUNT", 2);
            paymentAmountLabel.HorizontalOptions = LayoutOptions.EndAndExpand;
            paymentHeader.Children.Add(paymentAmountLabel);
            paymentContent.Children.Add(paymentHeader);

            paymentContent.Children.Add(CreateEmptyState("HasPayments"));
            paymentContent.Children.Add(CreateListView("Payments", "Payments.IsLoadingMore",
                new DataTemplate(new PaymentTemplate { root = this }.LoadDataTemplate)));

            paymentTab.Children.Add(paymentContent);
            mainGrid.Children.Add(paymentTab);

            // Links tab
            var linkTab = new Grid { RowSpacing = 0, ColumnSpacing = 0 };
            Grid.SetRow(linkTab, 1);
            linkTab.SetBinding(IsVisibleProperty, "LinkTabVisible");
            linkTab.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var linkContent = CreateContentGrid();

            var linkHeader = CreateHeaderGrid("3*", "7*", "3*", "1*");
            linkHeader.Children.Add(CreateHeaderLabel("DATE", 0));
            linkHeader.Children.Add(CreateHeaderLabel("COMPANION", 1));
            var linkAmountLabel = CreateHeaderLabel("AMOUNT", 2);
            linkAmountLabel.HorizontalOptions = LayoutOptions.EndAndExpand;
            linkHeader.Children.Add(linkAmountLabel);
            linkContent.Children.Add(linkHeader);

            linkContent.Children.Add(CreateEmptyState("HasLinks"));
            linkContent.Children.Add(CreateListView("Links", "Links.IsLoadingMore",
                new DataTemplate(new LinkTemplate { root = this }.LoadDataTemplate)));

            linkTab.Children.Add(linkContent);
            mainGrid.Children.Add(linkTab);

            var layout = new AbsoluteLayout();
            layout.Children.Add(mainGrid);

            var addButton = new Image
            {
                Source = "add.png",
                HeightRequest = 50,
                WidthRequest = 50,
                Margin = new Thickness(0, 0, 0, 10)
            };
            AbsoluteLayout.SetLayoutFlags(addButton, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(addButton, new Rectangle(1, 1, -1, -1));
            addButton.SetBinding(IsVisibleProperty, "BankDetailsConfigured");

            var addTap = new TapGestureRecognizer { CommandParameter = "NewLink" };
            addTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.ActionCommand", source: this));
            addButton.GestureRecognizers.Add(addTap);
            layout.Children.Add(addButton);

            Content = layout;
        }

        /// <summary>
        /// Looks in the page's own resources first, then in the application's. If neither has the
        /// key, it throws KeyNotFoundException, so a missing converter fails while the page is
        /// being built.
        /// </summary>
        private object FindStaticResource(string key)
        {
            if (Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            throw new KeyNotFoundException($"Resource '{key}' not found.");
        }

        /// <summary>
        /// Row 0 is sized to its header; row 1 takes the rest. The empty state and the list are
        /// both placed in row 1 and overlap there.
        /// </summary>
        private static Grid CreateContentGrid()
        {
            var grid = new Grid { RowSpacing = 0, ColumnSpacing = 0 };
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            return grid;
        }

        /// <summary>
        /// Each string becomes a column width. For example, "3*", "7*", "3*" splits the width
        /// 3:7:3, so the first column gets 3/13 of it.
        /// </summary>
        private static Grid CreateHeaderGrid(params string[] columnWidths)
        {
            var header = new Grid
            {
                ColumnSpacing = 3,
                Margin = new Thickness(0, 0, 0, 0),
                Padding = new Thickness(3, 3, 3, 3),
                BackgroundColor = Color.DarkGoldenrod
            };
            Grid.SetRow(header, 0);
            var converter = new GridLengthTypeConverter();
            foreach (var width in columnWidths)
            {
                header.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)converter.ConvertFromInvariantString(width) });
            }
            return header;
        }

        private static Label CreateHeaderLabel(string text, int column)
        {
            var label = new Label { Text = text, FontAttributes = FontAttributes.Bold };
            Grid.SetColumn(label, column);
            // Uses a dynamic resource, so the label colour follows later changes to
            // "SecondaryTextColor".
            label.SetDynamicResource(Label.TextColorProperty, "SecondaryTextColor");
            return label;
        }

        private StackLayout CreateEmptyState(string hasItemsPath)
        {
            var emptyState = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Spacing = 5
            };
            Grid.SetRow(emptyState, 1);
            // The converter inverts the has-items flag, so the empty-state images show only when
            // the list has no items.
            emptyState.SetBinding(IsVisibleProperty, new Binding(hasItemsPath, converter: (IValueConverter)FindStaticResource("NegateBoolean")));
            emptyState.Children.Add(new Image { Source = "sademoji.png", WidthRequest = 100 });
            emptyState.Children.Add(new Image { Source = "norecords.png" });
            return emptyState;
        }

        private ListView CreateListView(string itemsPath, string loadingPath, DataTemplate itemTemplate)
        {
            var listView = new ListView
            {
                VerticalScrollBarVisibility = ScrollBarVisibility.Never,
                BackgroundColor = Color.Transparent,
                SeparatorColor = Color.LightSalmon,
                HasUnevenRows = true,
                IsPullToRefreshEnabled = true
            };
            Grid.SetRow(listView, 1);
            listView.SetBinding(ListView.ItemsSourceProperty, itemsPath);
            listView.SetBinding(ListView.RefreshCommandProperty, "RefreshCommand");
            // IsRefreshing is tied to the collection's loading flag, so the refresh spinner stays
            // up while more items load.
            listView.SetBinding(ListView.IsRefreshingProperty, loadingPath);
            listView.Behaviors.Add(new InfiniteScrollBehavior());

            // Forwards each ItemTapped event to ItemTapCommand, with its event args converted
            // first.
            var itemTapped = new EventToCommandBehavior
            {
                EventName = "ItemTapped",
                EventArgsConverter = (IValueConverter)FindStaticResource("ItemTappedConverter")
            };
            itemTapped.SetBinding(EventToCommandBehavior.CommandProperty, "ItemTapCommand");
            listView.Behaviors.Add(itemTapped);

            listView.ItemTemplate = itemTemplate;
            return listView;
        }
    }
}
