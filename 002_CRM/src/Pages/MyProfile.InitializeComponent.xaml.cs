/*
 * Builds the profile page in code: a tab ribbon above two forms and a map panel, bound to the
 * page's BindingContext, whose buttons all send a command parameter to one ActionCommand.
 */
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using CRM.Controls;
using CRM.Helpers;
using CRM.Shared.EventToCommand;

namespace CRM.Pages
{
    public partial class MyProfile : ContentPage
    {
        /// <summary>
        /// Set to this page, so each action button's command binding reads
        /// BindingContext.ActionCommand from the page itself.
        /// </summary>
        private MyProfile root;
        /// <summary>
        /// Null until InitializeComponent runs.
        /// </summary>
        private CustomMap map;

        /// <summary>
        /// Builds the whole page in code; the bindings resolve against the BindingContext set
        /// in the constructor. The three tab panels all share row 2 and are shown or hidden by
        /// their visibility flags.
        /// </summary>
        private void InitializeComponent()
        {
            root = this;
            if (StyleId == null)
                StyleId = "root";

            Resources = new ResourceDictionary
            {
                { "ItemTappedConverter", new ItemTappedEventArgsConverter() },
                { "Visibility", new ContentToVisibilityConverter() },
                { "Enablity", new ContentToEnableConverter() },
                { "NegateBoolean", new NegateBooleanConverter() }
            };

            Label AddLabel(Grid grid, int row, string text)
            {
                var label = new Label
                {
                    Text = text,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                Grid.SetRow(label, row);
                Grid.SetColumn(label, 0);
                grid.Children.Add(label);
                return label;
            }

            PromptEntry AddEntry(Grid grid, int row, string placeholder, string path)
            {
                var entry = new PromptEntry
                {
                    ErrorDisplay = ErrorDisplay.None,
                    Placeholder = placeholder
                };
                entry.SetBinding(Entry.TextProperty, path);
                Grid.SetRow(entry, row);
                Grid.SetColumn(entry, 1);
                grid.Children.Add(entry);
                return entry;
            }

            Grid CreateDetailGrid(int rowCount)
            {
                var grid = new Grid { RowSpacing = 0 };
                for (int index = 0; index < rowCount; index++)
                    grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                return grid;
            }

            Button CreateActionButton(string textPath, string commandParameter)
            {
                var button = new Button
                {
                    BackgroundColor = Color.DarkGoldenrod,
                    FontAttributes = FontAttributes.Bold,
                    CommandParameter = commandParameter
                };
                button.SetValue(Button.BorderRadiusProperty, 10);
                button.SetDynamicResource(Button.TextColorProperty, "SecondaryTextColor");
                button.SetBinding(Button.TextProperty, textPath);
                button.SetBinding(Button.CommandProperty, new Binding("BindingContext.ActionCommand", source: root));
                return button;
            }

            void AddButtonRow(Grid grid, int row, string commandParameter)
            {
                var buttonPanel = new StackLayout
                {
                    Margin = new Thickness(0, 20, 0, 0),
                    Spacing = 10,
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };
                var button = CreateActionButton("ButtonText", commandParameter);
                button.WidthRequest = 200;
                buttonPanel.Children.Add(button);
                Grid.SetRow(buttonPanel, row);
                Grid.SetColumn(buttonPanel, 0);
                Grid.SetColumnSpan(buttonPanel, 2);
                grid.Children.Add(buttonPanel);
            }

            void AddSpacer(Grid grid, int row)
            {
                var spacer = new Grid { HeightRequest = 300 };
                Grid.SetRow(spacer, row);
                Grid.SetColumn(spacer, 0);
                Grid.SetColumnSpan(spacer, 2);
                grid.Children.Add(spacer);
            }

            var mainGrid = new Grid { RowSpacing = 0 };
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var ribbon = new RibbonView { Margin = new Thickness(0, 0, 0, 5) };
            ribbon.SetBinding(RibbonView.ItemsSourceProperty, "Tabs");
            ribbon.SetBinding(RibbonView.ItemSelectedProperty, "TabCommand");
            ribbon.SetBinding(RibbonView.SelectedItemIndexProperty, "SelectedTab");
            Grid.SetRow(ribbon, 1);
            mainGrid.Children.Add(ribbon);

            // Primary details
            var primaryScroll = new ScrollView { VerticalScrollBarVisibility = ScrollBarVisibility.Never };
            primaryScroll.SetBinding(VisualElement.IsVisibleProperty, "PrimaryDetailTabVisible");
            Grid.SetRow(primaryScroll, 2);

            var primaryGrid = CreateDetailGrid(26);

            AddLabel(primaryGrid, 0, "Name");
            AddEntry(primaryGrid, 0, "Name of the Company/Firm/Organization", "Name");

            AddLabel(primaryGrid, 4, "City");
            var cityBox = new PromptComboBox
            {
                Placeholder = "City of your workplace",
                ErrorDisplay = ErrorDisplay.None
            };
            cityBox.SetBinding(PromptComboBox.SelectedItemProperty, "SelectedCity");
            cityBox.SetBinding(PromptComboBox.ItemsSourceProperty, "CitySuggestions");
            cityBox.SetBinding(Entry.TextProperty, "CityName");
            Grid.SetRow(cityBox, 4);
            Grid.SetColumn(cityBox, 1);
            primaryGrid.Children.Add(cityBox);

            AddLabel(primaryGrid, 5, "Mobile");
            var mobileEntry = AddEntry(primaryGrid, 5, "Mobile number", "Mobile");
            mobileEntry.Keyboard = Keyboard.Numeric;
            mobileEntry.SetBinding(VisualElement.IsEnabledProperty,
                new Binding("Mobile", converter: (IValueConverter)Resources["Enablity"]));

            AddLabel(primaryGrid, 7, "Email");
            var emailEntry = AddEntry(primaryGrid, 7, "Email address", "Email");
            emailEntry.Keyboard = Keyboard.Email;
            emailEntry.SetBinding(VisualElement.IsEnabledProperty, "IsEmailEnabled");

            AddLabel(primaryGrid, 8, "GSTIN");
            var gstinEntry = AddEntry(primaryGrid, 8, "GST Identification number", "GSTIN");
            gstinEntry.SetBinding(VisualElement.IsEnabledProperty, "IsGSTINEnabled");

            AddLabel(primaryGrid, 9, "PAN");
            var panEntry = AddEntry(primaryGrid, 9, "Permanent Account number", "PAN");
            panEntry.SetBinding(VisualElement.IsEnabledProperty, "IsPANEnabled");

            var primaryOtpLabel = AddLabel(primaryGrid, 10, "OTP");
            primaryOtpLabel.SetBinding(VisualElement.IsVisibleProperty, "IsOTPVisible");
            var primaryOtpEntry = AddEntry(primaryGrid, 10, "Verification Code", "OTP");
            primaryOtpEntry.SetBinding(VisualElement.IsVisibleProperty, "IsOTPVisible");

            AddButtonRow(primaryGrid, 18, "UpdateProfile");
            AddSpacer(primaryGrid, 19);

            primaryScroll.Content = primaryGrid;
            mainGrid.Children.Add(primaryScroll);

            // Additional details
            var additionalScroll = new ScrollView { VerticalScrollBarVisibility = ScrollBarVisibility.Never };
            additionalScroll.SetBinding(VisualElement.IsVisibleProperty, "AddlDetailTabVisible");
            Grid.SetRow(additionalScroll, 2);

            var additionalGrid = CreateDetailGrid(27);

            AddLabel(additionalGrid, 0, "Name");
            var nameEntry = AddEntry(additionalGrid, 0, "Name of the Company/Firm/Organization", "Name");
            nameEntry.IsEnabled = false;

            AddLabel(additionalGrid, 1, "Address");
            AddEntry(additionalGrid, 1, "Address of your workplace", "Address1");
            AddEntry(additionalGrid, 2, "Address of your workplace", "Address2");
            AddEntry(additionalGrid, 3, "Address of your workplace", "Address3");

            AddLabel(additionalGrid, 4, "City");
            var cityEntry = AddEntry(additionalGrid, 4, "City of your workplace", "City");
            cityEntry.IsEnabled = false;

            AddLabel(additionalGrid, 6, "Phone");
            var phoneEntry = AddEntry(additionalGrid, 6, "Phone number", "Phone");
            phoneEntry.Keyboard = Keyboard.Numeric;

            AddLabel(additionalGrid, 10, "Drug lic");
            AddEntry(additionalGrid, 10, "Drug license number", "Dlno1");
            AddEntry(additionalGrid, 11, "Drug license number", "Dlno2");
            AddEntry(additionalGrid, 12, "Drug license number", "Dlno3");
            AddEntry(additionalGrid, 13, "Drug license number", "Dlno4");

            AddLabel(additionalGrid, 14, "Bank");
            AddEntry(additionalGrid, 14, "Primary Bank name", "Bank");

            AddLabel(additionalGrid, 15, "IFSC");
            AddEntry(additionalGrid, 15, "IFSC code of your Bank", "IFSCCode");

            AddLabel(additionalGrid, 16, "Account #");
            AddEntry(additionalGrid, 16, "Bank Account number", "AccountNumber");

            AddLabel(additionalGrid, 17, "UPI Id");
            AddEntry(additionalGrid, 17, "UPI ID / Virtual Payment Account", "VPA");

            var additionalOtpLabel = AddLabel(additionalGrid, 18, "OTP");
            additionalOtpLabel.SetBinding(VisualElement.IsVisibleProperty, "IsOTPVisible");
            var additionalOtpEntry = AddEntry(additionalGrid, 18, "Verification Code", "OTP");
            additionalOtpEntry.SetBinding(VisualElement.IsVisibleProperty, "IsOTPVisible");

            AddButtonRow(additionalGrid, 19, "UpdateProfile");
            AddSpacer(additionalGrid, 20);

            additionalScroll.Content = additionalGrid;
            mainGrid.Children.Add(additionalScroll);

            // Location
            var locationGrid = new Grid();
            locationGrid.SetBinding(VisualElement.IsVisibleProperty, "LocationTabVisible");
            Grid.SetRow(locationGrid, 2);
            locationGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            locationGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            map = new CustomMap { MapType = MapType.Street };
            if (map.StyleId == null)
                map.StyleId = "map";
            Grid.SetRow(map, 0);
            locationGrid.Children.Add(map);

            var locationButton = CreateActionButton("LocationButtonText", "LocationUpdate");
            locationButton.Margin = new Thickness(10, 10, 10, 10);
            Grid.SetRow(locationButton, 1);
            locationGrid.Children.Add(locationButton);

            mainGrid.Children.Add(locationGrid);

            Content = mainGrid;
        }
    }
}
