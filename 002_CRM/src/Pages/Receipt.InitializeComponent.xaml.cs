/*
 * Builds the receipt page in code; IsOutstandingVisible switches between the entry form and the
 * outstanding-bills list.
 */
using CRM.Controls;
using CRM.Shared;
using CRM.Shared.EventToCommand;
using CRM.Shared.InfiniteScrolling;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace CRM.Pages
{
    public partial class Receipt : ContentPage
    {
        /// <summary>
        /// Handed to each outstanding-bill row template as its root.
        /// </summary>
        private Receipt root;

        private static IValueConverter Converter(string key)
        {
            return (IValueConverter)Application.Current.Resources[key];
        }

        private void InitializeComponent()
        {
            if (StyleId == null)
            {
                StyleId = "root";
            }
            root = this;
            // Registered as XAML's x:Name="root" would be, so the bill rows can find the page by name.
            INameScope nameScope = new NameScope();
            NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("root", this);

            var mediumFont = Device.GetNamedSize(NamedSize.Medium, typeof(Label));

            // Receipt entry form
            var mainGrid = new Grid { RowSpacing = 0 };
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var formScroll = new ScrollView { VerticalScrollBarVisibility = ScrollBarVisibility.Never };
            formScroll.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsOutstandingVisible", converter: Converter("NegateBoolean")));

            var form = new Grid { RowSpacing = 0 };
            for (var row = 0; row < 14; row++)
            {
                form.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }
            form.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            form.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            // Selected customer card
            var companionCard = new Grid { RowSpacing = 0, ColumnSpacing = 0, Margin = new Thickness(0, 0, 0, 5) };
            Grid.SetRow(companionCard, 0);
            Grid.SetColumn(companionCard, 0);
            Grid.SetColumnSpan(companionCard, 2);
            var selectCompanionTap = new TapGestureRecognizer { CommandParameter = "SelectCompanion" };
            selectCompanionTap.SetBinding(TapGestureRecognizer.CommandProperty, "ActionCommand");
            companionCard.GestureRecognizers.Add(selectCompanionTap);

            var companionBackground = new BoxView { CornerRadius = 10 };
            companionBackground.SetDynamicResource(VisualElement.BackgroundColorProperty, "HighlightBackgroundColor");
            companionCard.Children.Add(companionBackground);

            var companionDetails = new Grid { RowSpacing = 0, Padding = new Thickness(10, 10, 10, 10) };
            for (var row = 0; row < 5; row++)
            {
                companionDetails.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }
            companionDetails.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            companionDetails.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var companionName = new Label { FontSize = mediumFont, FontAttributes = FontAttributes.Bold | FontAttributes.Italic };
            Grid.SetRow(companionName, 0);
            Grid.SetColumn(companionName, 0);
            companionName.SetBinding(Label.TextProperty, "SelectedCompanion.NameAndCode");
            companionDetails.Children.Add(companionName);

            var companionAddress = new Label();
            Grid.SetRow(companionAddress, 1);
            Grid.SetColumn(companionAddress, 0);
            companionAddress.SetBinding(Label.TextProperty, "SelectedCompanion.CityAddress");
            companionAddress.SetBinding(VisualElement.IsVisibleProperty, new Binding("SelectedCompanion.CityAddress", converter: Converter("Visibility")));
            companionDetails.Children.Add(companionAddress);

            var phoneRow = new StackLayout { Orientation = StackOrientation.Horizontal };
            Grid.SetRow(phoneRow, 2);
            Grid.SetColumn(phoneRow, 0);
            phoneRow.SetBinding(VisualElement.IsVisibleProperty, new Binding("SelectedCompanion.Phone", converter: Converter("Visibility")));
            phoneRow.Children.Add(new Label { Text = "Phone:", Margin = new Thickness(0, 0, 5, 0), FontAttributes = FontAttributes.Bold });
            var phoneValue = new Label();
            phoneValue.SetBinding(Label.TextProperty, "SelectedCompanion.Phone");
            phoneRow.Children.Add(phoneValue);
            companionDetails.Children.Add(phoneRow);

            var mobileRow = new StackLayout { Orientation = StackOrientation.Horizontal };
            Grid.SetRow(mobileRow, 3);
            Grid.SetColumn(mobileRow, 0);
            mobileRow.SetBinding(VisualElement.IsVisibleProperty, new Binding("SelectedCompanion.Cell", converter: Converter("Visibility")));
            mobileRow.Children.Add(new Label { Text = "Mobile:", Margin = new Thickness(0, 0, 5, 0), FontAttributes = FontAttributes.Bold });
            var mobileValue = new Label();
            mobileValue.SetBinding(Label.TextProperty, "SelectedCompanion.Cell");
            mobileRow.Children.Add(mobileValue);
            companionDetails.Children.Add(mobileRow);

            var dialPanel = new StackLayout
            {
                HeightRequest = 40,
                WidthRequest = 40,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.End
            };
            Grid.SetRow(dialPanel, 0);
            Grid.SetColumn(dialPanel, 1);
            Grid.SetRowSpan(dialPanel, 2);
            dialPanel.SetBinding(VisualElement.IsVisibleProperty, new Binding("SelectedCompanion.CellPhone", converter: Converter("Visibility")));
            var dialImage = new Image { Source = "dial.png", HeightRequest = 40, WidthRequest = 40 };
            var dialTap = new TapGestureRecognizer();
            dialTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.DialCommand", source: this));
            dialTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, "SelectedCompanion");
            dialImage.GestureRecognizers.Add(dialTap);
            dialPanel.Children.Add(dialImage);
            companionDetails.Children.Add(dialPanel);

            var receivable = new Label
            {
                HorizontalTextAlignment = TextAlignment.End,
                FontSize = mediumFont,
                FontAttributes = FontAttributes.Italic
            };
            Grid.SetRow(receivable, 3);
            Grid.SetColumn(receivable, 1);
            receivable.SetBinding(Label.TextProperty, new Binding("SelectedCompanion.Receivable", stringFormat: "O/s: {0:0.00}"));
            receivable.SetBinding(VisualElement.IsVisibleProperty, new Binding("SelectedCompanion.Receivable", converter: Converter("Visibility")));
            companionDetails.Children.Add(receivable);

            companionCard.Children.Add(companionDetails);
            form.Children.Add(companionCard);

            // Payment mode
            var modeLabel = new Label { Text = "Mode:", VerticalOptions = LayoutOptions.CenterAndExpand };
            Grid.SetRow(modeLabel, 1);
            Grid.SetColumn(modeLabel, 0);
            form.Children.Add(modeLabel);

            var paymentModePicker = new Picker();
            Grid.SetRow(paymentModePicker, 1);
            Grid.SetColumn(paymentModePicker, 1);
            paymentModePicker.SetBinding(Picker.ItemsSourceProperty, "PaymentModes");
            paymentModePicker.SetBinding(Picker.SelectedItemProperty, "SelectedPaymentMode");
            paymentModePicker.ItemDisplayBinding = new Binding("Name");
            form.Children.Add(paymentModePicker);

            // Selected bills card
            var billsCard = new Grid { RowSpacing = 0, ColumnSpacing = 0, Margin = new Thickness(0, 0, 0, 5) };
            Grid.SetRow(billsCard, 2);
            Grid.SetColumn(billsCard, 0);
            Grid.SetColumnSpan(billsCard, 2);
            var selectBillsTap = new TapGestureRecognizer { CommandParameter = "SelectBills" };
            selectBillsTap.SetBinding(TapGestureRecognizer.CommandProperty, "ActionCommand");
            billsCard.GestureRecognizers.Add(selectBillsTap);

            var billsBackground = new BoxView { CornerRadius = 10 };
            billsBackground.SetDynamicResource(VisualElement.BackgroundColorProperty, "HighlightBackgroundColor");
            billsCard.Children.Add(billsBackground);

            var billsDetails = new Grid { RowSpacing = 0, Padding = new Thickness(10, 10, 10, 10) };
            for (var row = 0; row < 5; row++)
            {
                billsDetails.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }
            billsDetails.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            billsDetails.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var selectedBills = new Label { FontSize = mediumFont, FontAttributes = FontAttributes.Bold | FontAttributes.Italic };
            Grid.SetRow(selectedBills, 0);
            Grid.SetColumn(selectedBills, 0);
            selectedBills.SetBinding(Label.TextProperty, "SelectedBills");
            selectedBills.SetBinding(VisualElement.IsVisibleProperty, new Binding("SelectedBills", converter: Converter("Visibility")));
            billsDetails.Children.Add(selectedBills);

            var selectBillsTitle = new Label { FontSize = mediumFont, FontAttributes = FontAttributes.Bold | FontAttributes.Italic };
            Grid.SetRow(selectBillsTitle, 0);
            Grid.SetColumn(selectBillsTitle, 0);
            selectBillsTitle.SetBinding(Label.TextProperty, "SelectBillsTitle");
            selectBillsTitle.SetBinding(VisualElement.IsVisibleProperty, new Binding("SelectBillsTitle", converter: Converter("Visibility")));
            billsDetails.Children.Add(selectBillsTitle);

            billsCard.Children.Add(billsDetails);
            form.Children.Add(billsCard);

            // Bank and cheque
            var bankLabel = new Label { Text = "Bank:", VerticalOptions = LayoutOptions.CenterAndExpand };
            Grid.SetRow(bankLabel, 3);
            Grid.SetColumn(bankLabel, 0);
            bankLabel.SetBinding(VisualElement.IsVisibleProperty, "IsBankVisible");
            form.Children.Add(bankLabel);

            var bankEntry = new PromptEntry { ErrorDisplay = ErrorDisplay.None, Placeholder = "Customer's Bank" };
            Grid.SetRow(bankEntry, 3);
            Grid.SetColumn(bankEntry, 1);
            bankEntry.SetBinding(Entry.TextProperty, "Bank");
            bankEntry.SetBinding(VisualElement.IsVisibleProperty, "IsBankVisible");
            form.Children.Add(bankEntry);

            var chequeLabel = new Label { Text = "Cheque #", VerticalOptions = LayoutOptions.CenterAndExpand };
            Grid.SetRow(chequeLabel, 4);
            Grid.SetColumn(chequeLabel, 0);
            chequeLabel.SetBinding(VisualElement.IsVisibleProperty, "IsBankVisible");
            form.Children.Add(chequeLabel);

            var chequeEntry = new PromptEntry { Keyboard = Keyboard.Numeric, ErrorDisplay = ErrorDisplay.None, Placeholder = "Cheque Number" };
            Grid.SetRow(chequeEntry, 4);
            Grid.SetColumn(chequeEntry, 1);
            chequeEntry.SetBinding(Entry.TextProperty, "ChequeNumber");
            chequeEntry.SetBinding(VisualElement.IsVisibleProperty, "IsBankVisible");
            form.Children.Add(chequeEntry);

            // Amounts
            var toReceiveLabel = new Label { Text = "To Receive", VerticalOptions = LayoutOptions.CenterAndExpand };
            Grid.SetRow(toReceiveLabel, 5);
            Grid.SetColumn(toReceiveLabel, 0);
            form.Children.Add(toReceiveLabel);

            var toReceiveValue = new Label();
            Grid.SetRow(toReceiveValue, 5);
            Grid.SetColumn(toReceiveValue, 1);
            toReceiveValue.SetBinding(Label.TextProperty, new Binding("TotalToPay", stringFormat: "{0:0.00}"));
            form.Children.Add(toReceiveValue);

            var discountLabel = new Label { Text = "Discount", VerticalOptions = LayoutOptions.CenterAndExpand };
            Grid.SetRow(discountLabel, 6);
            Grid.SetColumn(discountLabel, 0);
            form.Children.Add(discountLabel);

            var discountValue = new Label();
            Grid.SetRow(discountValue, 6);
            Grid.SetColumn(discountValue, 1);
            discountValue.SetBinding(Label.TextProperty, new Binding("DiscountAmount", stringFormat: "{0:0.00}"));
            form.Children.Add(discountValue);

            var amountLabel = new Label { Text = "Amount", VerticalOptions = LayoutOptions.CenterAndExpand };
            Grid.SetRow(amountLabel, 7);
            Grid.SetColumn(amountLabel, 0);
            form.Children.Add(amountLabel);

            var amountEntry = new PromptEntry { Keyboard = Keyboard.Numeric, ErrorDisplay = ErrorDisplay.None, Placeholder = "Amount Received" };
            Grid.SetRow(amountEntry, 7);
            Grid.SetColumn(amountEntry, 1);
            amountEntry.SetBinding(Entry.TextProperty, "Amount");
            form.Children.Add(amountEntry);

            // Update button
            var updatePanel = new StackLayout
            {
                Margin = new Thickness(0, 20, 0, 0),
                Spacing = 10,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetRow(updatePanel, 12);
            Grid.SetColumn(updatePanel, 0);
            Grid.SetColumnSpan(updatePanel, 2);
            var updateButton = new Button
            {
                WidthRequest = 250,
                CornerRadius = 10,
                BackgroundColor = Color.DarkGoldenrod,
                Text = "UPDATE RECEIPT",
                FontAttributes = FontAttributes.Bold,
                CommandParameter = "Update"
            };
            updateButton.SetDynamicResource(Button.TextColorProperty, "SecondaryTextColor");
            updateButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.ActionCommand", source: this));
            updatePanel.Children.Add(updateButton);
            form.Children.Add(updatePanel);

            var bottomSpacer = new Grid { HeightRequest = 300 };
            Grid.SetRow(bottomSpacer, 13);
            Grid.SetColumn(bottomSpacer, 0);
            Grid.SetColumnSpan(bottomSpacer, 2);
            form.Children.Add(bottomSpacer);

            formScroll.Content = form;
            mainGrid.Children.Add(formScroll);

            // Outstanding bills
            var outstandingGrid = new Grid { RowSpacing = 0 };
            outstandingGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            outstandingGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            outstandingGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            outstandingGrid.SetBinding(VisualElement.IsVisibleProperty, "IsOutstandingVisible");

            var outstandingList = new ListView
            {
                BackgroundColor = Color.Transparent,
                SeparatorColor = Color.LightSalmon,
                HasUnevenRows = true
            };
            Grid.SetRow(outstandingList, 0);
            outstandingList.SetBinding(ListView.ItemsSourceProperty, "Outstandings");
            outstandingList.SetBinding(ListView.IsRefreshingProperty, "Outstandings.IsLoadingMore");
            outstandingList.Behaviors.Add(new InfiniteScrollBehavior());
            var itemSelectedBehavior = new EventToCommandBehavior();
            itemSelectedBehavior.SetValue(EventToCommandBehavior.EventNameProperty, "ItemSelected");
            itemSelectedBehavior.SetBinding(EventToCommandBehavior.CommandProperty, "ItemTapCommand");
            itemSelectedBehavior.EventArgsConverter = Converter("SelectedItemConverter");
            outstandingList.Behaviors.Add(itemSelectedBehavior);
            outstandingList.ItemTemplate = new DataTemplate(new ReceiptItemTemplate { root = this, parentValues = new object[] { this } }.LoadDataTemplate);
            outstandingGrid.Children.Add(outstandingList);

            var totalsPanel = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(0, 5, 5, 5),
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            Grid.SetRow(totalsPanel, 1);

            var totalValue = new Label
            {
                FontSize = mediumFont,
                FontAttributes = FontAttributes.Bold | FontAttributes.Italic,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            totalValue.SetBinding(Label.TextProperty, new Binding("TotalToPay", stringFormat: "₹ {0:0.00}"));
            totalsPanel.Children.Add(totalValue);

            var discountPanel = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            discountPanel.SetBinding(VisualElement.IsVisibleProperty, new Binding("DiscountAmount", converter: Converter("Visibility")));
            discountPanel.Children.Add(new Label { Text = "(", Margin = new Thickness(0, 0, 3, 0) });
            var discountTotal = new Label { FontAttributes = FontAttributes.Bold };
            discountTotal.SetBinding(Label.TextProperty, new Binding("DiscountAmount", stringFormat: "-{0:0.00}"));
            discountPanel.Children.Add(discountTotal);
            discountPanel.Children.Add(new Label { Text = ")", Margin = new Thickness(3, 0, 0, 0) });
            totalsPanel.Children.Add(discountPanel);
            outstandingGrid.Children.Add(totalsPanel);

            var continuePanel = new StackLayout
            {
                Margin = new Thickness(0, 20, 0, 0),
                Spacing = 10,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetRow(continuePanel, 2);
            var continueButton = new Button
            {
                WidthRequest = 250,
                CornerRadius = 10,
                BackgroundColor = Color.DarkGoldenrod,
                Text = "CONTINUE RECEIPT",
                FontAttributes = FontAttributes.Bold,
                CommandParameter = "UpdateBills"
            };
            continueButton.SetDynamicResource(Button.TextColorProperty, "SecondaryTextColor");
            continueButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.ActionCommand", source: this));
            continuePanel.Children.Add(continueButton);
            outstandingGrid.Children.Add(continuePanel);

            mainGrid.Children.Add(outstandingGrid);

            var pageGrid = new Grid();
            pageGrid.Children.Add(mainGrid);
            Content = pageGrid;
        }
    }
}
