/*
 * Builds a side-menu page. The constructor fills a list of option items based on the signed-in
 * user's kind. It then lays out a three-row grid: a profile banner on top, a ListView bound to
 * that list in the middle, and an app-version footer at the bottom. The ListView is exposed
 * through Menu so other code can reach it. All of this runs inside one try block, so any exception
 * ends with an alert and a page whose Content was never set.
 */
using System;
using System.Collections.Generic;
using Microcharts;
using Xamarin.Forms;

using CRM.ViewModels;
using CRM.Views;

using CRM.Helpers;
using CRM.CrossDevice;

namespace CRM.Pages
{
    public class MenuPage : ContentPage
    {
        /// <summary>
        /// Created in the constructor; it stays null if an exception is thrown before the ListView
        /// is built.
        /// </summary>
        public ListView Menu { get; set; }
        
        /// <summary>
        /// Insertion order is the order shown in the menu. The list is filled once and used as the
        /// ListView's ItemsSource. List&lt;T&gt; raises no change notifications, so items added
        /// after construction would not appear.
        /// </summary>
        readonly List<OptionItem> OptionItems = new List<OptionItem>();

        public MenuPage()
        {
            try
            {
                OptionItems.Add(new DashboardOptionItem());

                OptionItems.Add(new FreshOrderOptionItem());
                
                OptionItems.Add(new OrdersOptionItem());
                
                OptionItems.Add(new InvoicesOptionItem());
                
                // UserKind is compared case-insensitively, and every check first guards against
                // null. A user with a null kind gets only the unconditional items.
                if (CRMApp.User.UserKind != null && CRMApp.User.UserKind.Equals("Distributor", StringComparison.OrdinalIgnoreCase))
                {
                    OptionItems.Add(new ReceiptOptionItem());
                }

                // For each kind: Salesman gets Receipt only; Distributor gets Receipt from the
                // previous check plus Payment from this else branch; Retailer and a null kind get
                // Payment only.
                if (CRMApp.User.UserKind != null && CRMApp.User.UserKind.Equals("Salesman", StringComparison.OrdinalIgnoreCase))
                {
                    OptionItems.Add(new ReceiptOptionItem());
                }
                else
                {
               
                   OptionItems.Add(new PaymentOptionItem()); 
                }
                OptionItems.Add(new OutstandingOptionItem());
                
                OptionItems.Add(new LedgerOptionItem());
                
                if (CRMApp.User.UserKind != null && CRMApp.User.UserKind.Equals("Retailer", StringComparison.OrdinalIgnoreCase))
                {
                    OptionItems.Add(new BouncedProductsOptionItem());
                }

                // Availability and scheme entries are added for every user kind.
                OptionItems.Add(new ProductAvailabilityOptionItem());
                OptionItems.Add(new SchemeOptionItem());

                // Each kind gets a different deliveries entry: outbound for Distributor, outbound
                // resource for Salesman, inbound for Retailer.
                if( CRMApp.User.UserKind != null && CRMApp.User.UserKind.Equals( "Distributor", StringComparison.OrdinalIgnoreCase ) )
                {
                    OptionItems.Add(new DeliveriesOutboundOptionItem());
                }

                if (CRMApp.User.UserKind != null && CRMApp.User.UserKind.Equals("Salesman", StringComparison.OrdinalIgnoreCase))
                {
                    OptionItems.Add(new DeliveriesOutboundResourceOptionItem());
                }

                if (CRMApp.User.UserKind != null && CRMApp.User.UserKind.Equals("Retailer", StringComparison.OrdinalIgnoreCase))
                {
                    OptionItems.Add(new DeliveriesInboundOptionItem());
                }

                if(CRMApp.User.UserKind != null && CRMApp.User.UserKind.Equals("Retailer", StringComparison.OrdinalIgnoreCase))
                {
                    OptionItems.Add(new PrescriptionOptionItem());
                }

                OptionItems.Add(new AlvoTorOptionItem());
                
                OptionItems.Add(new MyCompanionsOptionItem());
                
                OptionItems.Add(new ChangePasswordSetupOptionItem());
                
                if (CRMApp.User.UserKind != null && CRMApp.User.UserKind.Equals("Distributor", StringComparison.OrdinalIgnoreCase))
                {
                    OptionItems.Add(new SettingsOptionItem());
                }

                // The null check wraps both Equals calls below, since each dereferences UserKind.
                if(CRMApp.User.UserKind != null){
                    if (CRMApp.User.UserKind.Equals("Distributor", StringComparison.OrdinalIgnoreCase) || CRMApp.User.UserKind.Equals("Retailer", StringComparison.OrdinalIgnoreCase))
                    {
                        OptionItems.Add(new MyProfileOptionItem());
                    }    
                }
                
                
                OptionItems.Add(new BackupOptionItem());
                
                OptionItems.Add(new NotificationsOptionItem());

                OptionItems.Add(new AboutOptionItem());
                
                // Logout is added last, so it is the final entry for every user kind.
                OptionItems.Add(new LogoutOptionItem());

                // Row 0 sizes to the profile banner, row 1 takes all remaining height for the
                // menu, and row 2 sizes to the footer.
                var grid = new Grid
                {
                    RowSpacing = 0,
                    RowDefinitions = new RowDefinitionCollection
                    {
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) }, // Profile
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }, // Menu
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) }, // Footer
                    }
                };

                var topView = new StackLayout
                {
                     Spacing = 0,
                     HorizontalOptions = LayoutOptions.FillAndExpand,
                     BackgroundColor = Xamarin.Forms.Color.DarkGoldenrod,
                     HeightRequest = 50,
                     Padding = new Thickness(20,10,0,10)
                };
                
                // A single-row grid, so the image and the name label share one cell. The label is
                // added after the image and is therefore drawn on top of it.
                var profile = new Grid
                {
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    HeightRequest = 195,
                    RowDefinitions = new RowDefinitionCollection
                    {
                        new RowDefinition { Height = new GridLength (1, GridUnitType.Star)}, // Header
                    }
                };

                // The banner is shortened from 195 to 150 on iOS.
                if (Device.RuntimePlatform == "iOS")
                {
                    profile.HeightRequest = 150;
                }

                profile.SetValue(Grid.RowProperty, 0);

                var profileIllustration = new Image
                {
                    Source = "profile.jpg",
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill
                };

                profileIllustration.SetValue(Grid.RowProperty, 0);

                // Shows Name, falling back to Username only when Name is null.
                var profileHeader = new Label
                {
                    TextColor = Color.DarkGray,
                    Text = CRMApp.User.Name ?? CRMApp.User.Username,
                    FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label))
                };

                if(Device.RuntimePlatform == "iOS"){
                    profileHeader.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
                }

                // EndAndExpand plus a 10-unit left and bottom margin pins the name to the
                // lower-left corner of the banner.
                profileHeader.VerticalOptions = LayoutOptions.EndAndExpand;

                profileHeader.Margin = new Thickness(10, 0, 0, 10);

                profileHeader.SetValue(Grid.RowProperty, 0);

                profile.Children.Add(profileIllustration);

                profile.Children.Add(profileHeader);
               
                var topHeader = new ContentView
                {
                    Padding = new Thickness(10, 36, 0, 5),
                    Content = new Label 
                    { 
                        TextColor = Xamarin.Forms.Color.FromHex("AAAAAA"),
                        Text = "MENU",
                    },
                };

                var menuLabel = (Label)topHeader.Content;

                switch (Device.RuntimePlatform)
                {
                    case Device.iOS:
                        menuLabel.FontSize = Device.GetNamedSize(NamedSize.Micro, (Label)menuLabel);
                        break;
                    case Device.Android:
                        menuLabel.FontSize = Device.GetNamedSize(NamedSize.Medium, (Label)menuLabel);
                        break;
                }

                // The profile lands in row 0 through the attached property set on it earlier.
                grid.Children.Add(profile);

                Menu = new ListView
                {
                    ItemsSource = OptionItems,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Xamarin.Forms.Color.Transparent
                };

                Menu.SetValue(Grid.RowProperty, 1);

                // The bindings look up Title and IconSource by name on each OptionItem.
                // Xamarin.Forms bindings fail silently, so renaming those properties would leave
                // cells blank rather than throw.
                var itemTemplate = new DataTemplate(typeof(DarkTextCell));
                itemTemplate.SetBinding(TextCell.TextProperty, "Title");
                itemTemplate.SetBinding(ImageCell.ImageSourceProperty, "IconSource");
                itemTemplate.SetValue(BackgroundColorProperty, Xamarin.Forms.Color.Transparent);
                Menu.ItemTemplate = itemTemplate;

                grid.Children.Add(Menu);

                var footer = new Label
                {
                    Text = $"AppVersion: v{CrossDeviceInfo.Current.AppVersion}"
                };

                footer.SetValue(Grid.RowProperty, 2);

                footer.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));

                footer.VerticalOptions = LayoutOptions.EndAndExpand;

                footer.Margin = new Thickness(10, 10, 0, 10);
                
                grid.Children.Add(footer);

                // Content is assigned only after every earlier step succeeds, so a failure leaves
                // the page empty.
                Content = grid;
            }
            catch (Exception e)
            {
                // The alert is marshalled to the UI thread and not awaited, so the constructor
                // returns right away.
                Device.BeginInvokeOnMainThread(() =>
                {
                    DisplayAlert("MenuPage failed", e.Message, "Ok");
                });
            }
        }
    }
}
