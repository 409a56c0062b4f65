/*
 * Builds the inbound deliveries page, whose three lists (pending, completed, delivered) each get a
 * row template in code. The view model set as the binding context loads the lists and also
 * supplies the delivered rows' button command. A message subscription lets other code ask the page
 * to reload through the view model. Delivered rows are laid out by hand in a four-row grid: bill
 * and supplier details, who delivered it, when, and a MARK AS RECEIVED button.
 */
using System;
using CRM.Helpers;
using CRM.ViewModels;
using CRM.Services;
using CRM.Shared.InfiniteScrolling;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CRM.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeliveriesInbound : ContentPage
    {
        public DeliveriesInbound()
        {
            // The list fields are created by InitializeComponent from the XAML, so it must run
            // before their templates are assigned.
            InitializeComponent();
            // The rows: pending and completed ones with who delivers them, delivered ones with MARK AS RECEIVED.
            pendingList.ItemTemplate = completedList.ItemTemplate = new DataTemplate(() => new DeliverymanItemTemplate { root = this, parentValues = new object[] { this } }.LoadDataTemplate());
            // The template takes a factory, so LoadDataTemplate runs once for every cell the list
            // creates, and each row gets its own views and bindings.
            deliveredList.ItemTemplate = new DataTemplate(() => new DeliveryItemTemplate().LoadDataTemplate());
            // The page passes itself to the view model. The delivered rows' button binds through
            // this BindingContext, so the view model must be of a type that exposes
            // ReceivedCommand.
            BindingContext = new DeliveriesInboundViewModel(this);

            // Fires for any "DeliveriesInboundReloadCommand" message sent with a string sender;
            // the sender value b is ignored.
            MessagingCenter.Subscribe<string>(this, "DeliveriesInboundReloadCommand", (b) =>
            {
                ReloadDataCommand();
            });
        }

        /// <summary>
        /// The page's lists, which its view model loads.
        /// </summary>
        private DeliveriesInboundViewModel DeliveriesInboundList => (DeliveriesInboundViewModel)BindingContext;

        /// <summary>
        /// Delegates to the view model's refresh, which owns paging and fetching; this page keeps no data
        /// of its own.
        /// </summary>
        void ReloadDataCommand()
        {
            DeliveriesInboundList.LoadData();
        }

        private sealed partial class DeliveryItemTemplate
        {
            /// <summary>
            /// Returns object because the DataTemplate factory expects a Func&lt;object&gt;; the
            /// result is always a ViewCell whose bindings resolve against that row's item.
            /// </summary>
            internal object LoadDataTemplate()
            {
                // Computed once and shared by the four small italic labels in the two "Delivered"
                // lines.
                double smallFont = Device.GetNamedSize(NamedSize.Small, typeof(Label));

                var grid = new Grid
                {
                    RowSpacing = 5,
                    ColumnSpacing = 3,
                    Padding = new Thickness(3, 0, 3, 0)
                };
                // Four auto-height rows: row 0 holds bill, supplier and amount, row 1 "Delivered
                // By", row 2 "Delivered On", and row 3 the button.
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // Star widths split the free space 5:8:4. On a 352-wide cell, 6 goes to padding
                // and 6 to the two column gaps, leaving 340, so the columns are 100, 160 and 80
                // wide.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) });

                // Bill number and date
                var billStack = new StackLayout
                {
                    Spacing = 0,
                    VerticalOptions = LayoutOptions.StartAndExpand
                };
                Grid.SetRow(billStack, 0);
                Grid.SetColumn(billStack, 0);

                var billNumberLabel = new Label
                {
                    TextColor = Color.Goldenrod,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.StartAndExpand
                };
                billNumberLabel.SetBinding(Label.TextProperty, "BillNumber");
                billStack.Children.Add(billNumberLabel);

                var billDateLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand
                };
                // The format applies only when BillDate is a formattable date value; it shows a
                // two-digit day, month and year separated by dashes.
                billDateLabel.SetBinding(Label.TextProperty, new Binding("BillDate", stringFormat: "{0:dd-MM-yy}"));
                billStack.Children.Add(billDateLabel);
                grid.Children.Add(billStack);

                // Supplier and payment type
                var supplierStack = new StackLayout
                {
                    Spacing = 0,
                    VerticalOptions = LayoutOptions.StartAndExpand
                };
                Grid.SetRow(supplierStack, 0);
                Grid.SetColumn(supplierStack, 1);

                // Tail truncation keeps a long supplier name on one line inside the middle column
                // instead of pushing the row taller.
                var supplierLabel = new Label
                {
                    LineBreakMode = LineBreakMode.TailTruncation,
                    FontAttributes = FontAttributes.Bold | FontAttributes.Italic
                };
                supplierLabel.SetBinding(Label.TextProperty, "SupplierName");
                supplierStack.Children.Add(supplierLabel);

                var paymentTypeLabel = new Label
                {
                    LineBreakMode = LineBreakMode.TailTruncation,
                    FontAttributes = FontAttributes.Bold
                };
                paymentTypeLabel.SetBinding(Label.TextProperty, "PaymentType");
                supplierStack.Children.Add(paymentTypeLabel);
                grid.Children.Add(supplierStack);

                // Bill amount
                var amountLabel = new Label
                {
                    FontAttributes = FontAttributes.Bold | FontAttributes.Italic,
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
                // The amount sits in the narrow right column and is end-aligned so figures line up
                // on the right edge across rows.
                Grid.SetRow(amountLabel, 0);
                Grid.SetColumn(amountLabel, 2);
                // Always shows two decimals with no grouping, so 1234.5 is displayed as "1234.50".
                amountLabel.SetBinding(Label.TextProperty, new Binding("BillAmount", stringFormat: "{0:0.00}"));
                grid.Children.Add(amountLabel);

                // Delivered by
                var deliveredByStack = new StackLayout
                {
                    Margin = new Thickness(0, 5, 0, 0),
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
                Grid.SetRow(deliveredByStack, 1);
                Grid.SetColumn(deliveredByStack, 0);
                // Spanning all three columns lets EndAndExpand push the text to the right edge of
                // the whole cell rather than the first column only.
                Grid.SetColumnSpan(deliveredByStack, 3);

                deliveredByStack.Children.Add(new Label
                {
                    Text = "Delivered By: ",
                    FontSize = smallFont,
                    FontAttributes = FontAttributes.Italic
                });

                var deliverymanLabel = new Label
                {
                    FontSize = smallFont,
                    FontAttributes = FontAttributes.Italic
                };
                deliverymanLabel.SetBinding(Label.TextProperty, "DeliverymanName");
                deliveredByStack.Children.Add(deliverymanLabel);
                grid.Children.Add(deliveredByStack);

                // Delivered on
                var deliveredOnStack = new StackLayout
                {
                    Margin = new Thickness(0, 5, 0, 0),
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
                Grid.SetRow(deliveredOnStack, 2);
                Grid.SetColumn(deliveredOnStack, 0);
                Grid.SetColumnSpan(deliveredOnStack, 3);

                deliveredOnStack.Children.Add(new Label
                {
                    Text = "Delivered On: ",
                    FontSize = smallFont,
                    FontAttributes = FontAttributes.Italic
                });

                var deliveredOnLabel = new Label
                {
                    FontSize = smallFont,
                    FontAttributes = FontAttributes.Italic
                };
                // Unlike the bill date, this shows a four-digit year and a 24-hour time with
                // seconds.
                deliveredOnLabel.SetBinding(Label.TextProperty, new Binding("DeliveredOn", stringFormat: "{0:dd-MM-yyyy HH:mm:ss}"));
                deliveredOnStack.Children.Add(deliveredOnLabel);
                grid.Children.Add(deliveredOnStack);

                // Received button
                var buttonStack = new StackLayout
                {
                    Spacing = 5,
                    Margin = new Thickness(0, 5, 0, 0),
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
                Grid.SetRow(buttonStack, 3);
                Grid.SetColumn(buttonStack, 0);
                Grid.SetColumnSpan(buttonStack, 3);

                var receivedButton = new Button
                {
                    Padding = new Thickness(20, 0, 20, 0),
                    HeightRequest = 40,
                    CornerRadius = 10,
                    Text = "MARK AS RECEIVED",
                    BackgroundColor = Color.DarkGoldenrod,
                    FontAttributes = FontAttributes.Bold
                };
                // The button's own BindingContext is the row item, so the command is looked up on
                // the nearest ancestor DeliveriesInbound page and read from that page's view
                // model. It resolves only while the cell sits inside that page.
                receivedButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.ReceivedCommand",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(DeliveriesInbound))));
                // The path "." passes the whole row item to ReceivedCommand, so the view model
                // knows which delivery to mark.
                receivedButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
                buttonStack.Children.Add(receivedButton);
                grid.Children.Add(buttonStack);

                // ListView templates must produce cells, so the grid is wrapped in a ViewCell.
                return new ViewCell { View = grid };
            }
        }
    }
}
