/*
 * Builds the payment page in code: a bottom-anchored grid whose first row shows, by view-model
 * flags, either a companion picker or the selected companion's outstanding documents with total
 * and pay button, while bank and gateway setup share its second row.
 */
using System.Linq;
using CRM.Helpers;
using CRM.Services;
using CRM.Shared.EventToCommand;
using CRM.Shared.InfiniteScrolling;
using CRM.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rectangle = Xamarin.Forms.Rectangle;

namespace CRM.Pages
{
    public partial class MakePayment : BackSensePage
    {
        private MakePayment root;
        private Grid OutstandingDetails;

        /// <summary>
        /// Builds one outstanding-bill row: the page's document template (MakePayment.DocumentTemplate).
        /// </summary>
        private sealed class OutstandingItemTemplate
        {
            internal object[] parentValues;
            internal MakePayment Root;

            /// <summary>
            /// Runs for each list cell, building that row from the page's document template.
            /// </summary>
            internal object LoadDataTemplate() => Root.CreateDocumentTemplate().CreateContent();
        }

        private void InitializeComponent()
        {
            var itemTappedConverter = new ItemTappedEventArgsConverter();
            var visibilityConverter = new ContentToVisibilityConverter();
            var negateBooleanConverter = new NegateBooleanConverter();
            Resources = new ResourceDictionary
            {
                { "ItemTappedConverter", itemTappedConverter },
                { "Visibility", visibilityConverter },
                { "NegateBoolean", negateBooleanConverter }
            };

            if (StyleId == null)
            {
                StyleId = "root";
            }
            root = this;

            var mainGrid = new Grid
            {
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            AbsoluteLayout.SetLayoutFlags(mainGrid, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(mainGrid, new Rectangle(0, 1, 1, 1));

            // Companion picker
            var companionsGrid = new Grid { RowSpacing = 0 };
            Grid.SetRow(companionsGrid, 0);
            companionsGrid.SetBinding(VisualElement.IsVisibleProperty, "CompanionsVisible");
            companionsGrid.Children.Add(new CompanionsSimple());
            mainGrid.Children.Add(companionsGrid);

            // Outstanding documents of the selected companion
            var outstandingGrid = new Grid
            {
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            Grid.SetRow(outstandingGrid, 0);
            outstandingGrid.SetBinding(VisualElement.IsVisibleProperty, "OutstandingVisible");

            var companionStack = new StackLayout { Spacing = 0, Orientation = StackOrientation.Vertical };
            Grid.SetRow(companionStack, 0);

            var companionHeader = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };
            var companionName = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                FontAttributes = FontAttributes.Bold | FontAttributes.Italic
            };
            Grid.SetColumn(companionName, 0);
            companionName.SetBinding(Label.TextProperty, "SelectedCompanion.Name");
            companionHeader.Children.Add(companionName);

            var detailImage = new Image { HeightRequest = 30, WidthRequest = 30 };
            Grid.SetColumn(detailImage, 1);
            detailImage.SetBinding(Image.SourceProperty, "CompanionDetailImage");
            var toggleDetailTap = new TapGestureRecognizer();
            toggleDetailTap.SetBinding(TapGestureRecognizer.CommandProperty, "ToggleDetailCommand");
            detailImage.GestureRecognizers.Add(toggleDetailTap);
            companionHeader.Children.Add(detailImage);
            companionStack.Children.Add(companionHeader);

            var companionDetail = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            companionDetail.SetBinding(VisualElement.IsVisibleProperty, "CompanionDetailVisible");

            var addressStack = new StackLayout { Spacing = 0, Orientation = StackOrientation.Vertical };
            Grid.SetColumn(addressStack, 0);

            var address1 = new Label();
            address1.SetBinding(Label.TextProperty, "SelectedCompanion.Address1");
            address1.SetBinding(VisualElement.IsVisibleProperty, new Binding("SelectedCompanion.Address1", converter: visibilityConverter));
            addressStack.Children.Add(address1);

            var address2 = new Label();
            address2.SetBinding(Label.TextProperty, "SelectedCompanion.Address2");
            address2.SetBinding(VisualElement.IsVisibleProperty, new Binding("SelectedCompanion.Address2", converter: visibilityConverter));
            addressStack.Children.Add(address2);

            var city = new Label();
            city.SetBinding(Label.TextProperty, "SelectedCompanion.City");
            city.SetBinding(VisualElement.IsVisibleProperty, new Binding("SelectedCompanion.City", converter: visibilityConverter));
            addressStack.Children.Add(city);

            var phoneStack = new StackLayout { Orientation = StackOrientation.Horizontal };
            phoneStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("SelectedCompanion.Phone", converter: visibilityConverter));
            phoneStack.Children.Add(new Label
            {
                Text = "Phone:",
                Margin = new Thickness(0, 0, 5, 0),
                FontAttributes = FontAttributes.Bold
            });
            var phone = new Label();
            phone.SetBinding(Label.TextProperty, "SelectedCompanion.Phone");
            phoneStack.Children.Add(phone);
            addressStack.Children.Add(phoneStack);

            var mobileStack = new StackLayout { Orientation = StackOrientation.Horizontal };
            mobileStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("SelectedCompanion.Cell", converter: visibilityConverter));
            mobileStack.Children.Add(new Label
            {
                Text = "Mobile:",
                Margin = new Thickness(0, 0, 5, 0),
                FontAttributes = FontAttributes.Bold
            });
            var mobile = new Label();
            mobile.SetBinding(Label.TextProperty, "SelectedCompanion.Cell");
            mobileStack.Children.Add(mobile);
            addressStack.Children.Add(mobileStack);
            companionDetail.Children.Add(addressStack);

            var dialImage = new Image
            {
                Source = "dial.png",
                HeightRequest = 30,
                WidthRequest = 30,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetColumn(dialImage, 1);
            dialImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("SelectedCompanion.CellPhone", converter: visibilityConverter));
            var dialTap = new TapGestureRecognizer();
            dialTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.DialCommand", source: this));
            dialTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, "SelectedCompanion");
            dialImage.GestureRecognizers.Add(dialTap);
            companionDetail.Children.Add(dialImage);
            companionStack.Children.Add(companionDetail);
            outstandingGrid.Children.Add(companionStack);

            var listHolder = new Grid
            {
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            Grid.SetRow(listHolder, 2);

            var outstandingDetails = new Grid
            {
                StyleId = "OutstandingDetails",
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            Grid.SetRow(outstandingDetails, 0);
            OutstandingDetails = outstandingDetails;

            var listHeader = new Grid
            {
                RowSpacing = 0,
                Margin = new Thickness(0, 5, 0, 8),
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(8, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) }
                }
            };
            listHeader.Children.Add(new Label { Text = "Doc #", FontAttributes = FontAttributes.Bold }, 0, 0);
            listHeader.Children.Add(new Label { Text = "Date", FontAttributes = FontAttributes.Bold }, 1, 0);
            listHeader.Children.Add(new Label
            {
                Text = "Amount",
                HorizontalTextAlignment = TextAlignment.End,
                FontAttributes = FontAttributes.Bold
            }, 2, 0);
            outstandingDetails.Children.Add(listHeader);

            var outstandingList = new ListView
            {
                BackgroundColor = Color.Transparent,
                SeparatorColor = Color.LightSalmon,
                HasUnevenRows = true
            };
            Grid.SetRow(outstandingList, 1);
            outstandingList.SetBinding(ListView.ItemsSourceProperty, "Outstandings");
            outstandingList.SetBinding(ListView.IsRefreshingProperty, "Outstandings.IsLoadingMore");
            outstandingList.Behaviors.Add(new InfiniteScrollBehavior());

            var itemSelectedBehavior = new EventToCommandBehavior();
            itemSelectedBehavior.SetValue(EventToCommandBehavior.EventNameProperty, "ItemSelected");
            itemSelectedBehavior.SetBinding(EventToCommandBehavior.CommandProperty, "ItemTapCommand");
            itemSelectedBehavior.EventArgsConverter = (IValueConverter)Application.Current.Resources["SelectedItemConverter"];
            outstandingList.Behaviors.Add(itemSelectedBehavior);

            var outstandingItemTemplate = new OutstandingItemTemplate { Root = this };
            outstandingList.ItemTemplate = new DataTemplate(outstandingItemTemplate.LoadDataTemplate);
            outstandingDetails.Children.Add(outstandingList);
            listHolder.Children.Add(outstandingDetails);
            outstandingGrid.Children.Add(listHolder);

            // Total and pay action
            var payGrid = new Grid
            {
                RowSpacing = 0,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };
            Grid.SetRow(payGrid, 3);

            var totalStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(0, 5, 5, 5),
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            Grid.SetColumn(totalStack, 0);

            var totalToPay = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold | FontAttributes.Italic,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            totalToPay.SetBinding(Label.TextProperty, new Binding("TotalToPay", stringFormat: "₹ {0:0.00}"));
            totalStack.Children.Add(totalToPay);

            var discountStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            discountStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("DiscountAmount", converter: visibilityConverter));
            discountStack.Children.Add(new Label { Text = "(", Margin = new Thickness(0, 0, 3, 0) });
            var discountAmount = new Label { FontAttributes = FontAttributes.Bold };
            discountAmount.SetBinding(Label.TextProperty, new Binding("DiscountAmount", stringFormat: "-{0:0.00}"));
            discountStack.Children.Add(discountAmount);
            discountStack.Children.Add(new Label { Text = ")", Margin = new Thickness(3, 0, 0, 0) });
            totalStack.Children.Add(discountStack);
            payGrid.Children.Add(totalStack);

            var payButton = new Button
            {
                Text = "PAY WITH ....",
                BackgroundColor = Color.ForestGreen,
                Padding = new Thickness(30, 5, 30, 5),
                CornerRadius = 5,
                CommandParameter = "PayWith"
            };
            Grid.SetColumn(payButton, 1);
            payButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.ActionCommand", source: this));
            payGrid.Children.Add(payButton);
            outstandingGrid.Children.Add(payGrid);
            mainGrid.Children.Add(outstandingGrid);

            // Bank account setup
            var bankAccountGrid = new Grid
            {
                Margin = new Thickness(0, 7, 0, 0),
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };
            Grid.SetRow(bankAccountGrid, 1);
            bankAccountGrid.SetBinding(VisualElement.IsVisibleProperty, "CanManageBankAccount");

            var bankAccountButton = new Button
            {
                Text = "MANAGE YOUR BANK ACCOUNTS",
                BackgroundColor = Color.CornflowerBlue,
                Padding = new Thickness(30, 5, 30, 5),
                CornerRadius = 5,
                CommandParameter = "ManageBankAccounts"
            };
            Grid.SetRow(bankAccountButton, 0);
            Grid.SetColumn(bankAccountButton, 1);
            bankAccountButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.ActionCommand", source: this));
            bankAccountGrid.Children.Add(bankAccountButton);

            var bankAccountHint = new Label
            {
                Text = "By configuring your accounts, you can make / receive payments faster, secure, seamless and hassle free.",
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                FontAttributes = FontAttributes.Italic,
                HorizontalTextAlignment = TextAlignment.End
            };
            Grid.SetRow(bankAccountHint, 1);
            Grid.SetColumn(bankAccountHint, 0);
            Grid.SetColumnSpan(bankAccountHint, 2);
            bankAccountGrid.Children.Add(bankAccountHint);
            mainGrid.Children.Add(bankAccountGrid);

            // Payment gateway setup
            var paymentGatewayGrid = new Grid
            {
                Margin = new Thickness(0, 7, 0, 0),
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };
            Grid.SetRow(paymentGatewayGrid, 1);
            paymentGatewayGrid.SetBinding(VisualElement.IsVisibleProperty, "CanManagePaymentGateway");

            var paymentGatewayButton = new Button
            {
                Text = "MANAGE YOUR PAYMENT GATEWAY",
                BackgroundColor = Color.CornflowerBlue,
                Padding = new Thickness(30, 5, 30, 5),
                CornerRadius = 5,
                CommandParameter = "ManagePaymentGateway"
            };
            Grid.SetRow(paymentGatewayButton, 0);
            Grid.SetColumn(paymentGatewayButton, 1);
            paymentGatewayButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.ActionCommand", source: this));
            paymentGatewayGrid.Children.Add(paymentGatewayButton);

            var paymentGatewayHint = new Label
            {
                Text = "By configuring your payment gateway, you can receive payments faster, secure, seamless and hassle free.",
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                FontAttributes = FontAttributes.Italic,
                HorizontalTextAlignment = TextAlignment.End
            };
            Grid.SetRow(paymentGatewayHint, 1);
            Grid.SetColumn(paymentGatewayHint, 0);
            Grid.SetColumnSpan(paymentGatewayHint, 2);
            paymentGatewayGrid.Children.Add(paymentGatewayHint);
            mainGrid.Children.Add(paymentGatewayGrid);

            var absoluteLayout = new AbsoluteLayout();
            absoluteLayout.Children.Add(mainGrid);
            Content = absoluteLayout;
        }
    }
}
