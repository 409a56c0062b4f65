/*
 * Builds, in code, the list cell that shows one companion: a grid with name, city address, phone
 * and mobile lines, a dial image and an outstanding receivable figure. Each label and visibility
 * flag binds to the row's item, and the visibility bindings share one converter found by key
 * through FindResource. The dial tap is the one binding that reaches outside the row: it uses the
 * page's view model. Each call to LoadDataTemplate creates a fresh, independent view tree.
 */
using CRM.Controls;
using CRM.Models;
using CRM.Services;
using CRM.ViewModels;
using Xamarin.Forms;
namespace CRM.Pages
{
    public partial class MyCompanions : ContentPage
    {
        private sealed class CompanionCellTemplate
        {
            /// <summary>
            /// The owning page. It is where resource lookup starts, and it is the binding source
            /// for the dial command.
            /// </summary>
            private readonly MyCompanions root;

            public CompanionCellTemplate(MyCompanions root)
            {
                this.root = root;
            }

            /// <summary>
            /// Returns object, which matches the Func&lt;object&gt; factory shape that DataTemplate
            /// accepts. Five auto rows are declared, but only rows 0 to 3 get content.
            /// </summary>
            internal object LoadDataTemplate()
            {
                // Resolved once per cell. If no "Visibility" key is found, this is null and the
                // visibility bindings below run without a converter.
                var visibility = FindResource("Visibility") as IValueConverter;

                var grid = new Grid
                {
                    RowSpacing = 0,
                    Margin = new Thickness(0, 5, 0, 5)
                };
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // Column 0 stretches to hold the text. Column 1 sizes to the dial image and the
                // receivable label.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var nameLabel = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    FontAttributes = FontAttributes.Bold | FontAttributes.Italic
                };
                nameLabel.SetBinding(Label.TextProperty, "NameAndCode");
                grid.Children.Add(nameLabel, 0, 0);

                var addressLabel = new Label();
                addressLabel.SetBinding(Label.TextProperty, "CityAddress");
                grid.Children.Add(addressLabel, 0, 1);

                var phoneRow = new StackLayout { Orientation = StackOrientation.Horizontal };
                // The phone line shows or hides as a whole, driven by the item's Phone value
                // passed through the shared converter.
                phoneRow.SetBinding(VisualElement.IsVisibleProperty, new Binding("Phone", converter: visibility));
                phoneRow.Children.Add(new Label
                {
                    Text = "Phone:",
                    Margin = new Thickness(0, 0, 5, 0),
                    FontAttributes = FontAttributes.Bold
                });
                var phoneLabel = new Label();
                phoneLabel.SetBinding(Label.TextProperty, "Phone");
                phoneRow.Children.Add(phoneLabel);
                grid.Children.Add(phoneRow, 0, 2);

                var mobileRow = new StackLayout { Orientation = StackOrientation.Horizontal };
                mobileRow.SetBinding(VisualElement.IsVisibleProperty, new Binding("Cell", converter: visibility));
                mobileRow.Children.Add(new Label
                {
                    Text = "Mobile:",
                    Margin = new Thickness(0, 0, 5, 0),
                    FontAttributes = FontAttributes.Bold
                });
                var mobileLabel = new Label();
                mobileLabel.SetBinding(Label.TextProperty, "Cell");
                mobileRow.Children.Add(mobileLabel);
                grid.Children.Add(mobileRow, 0, 3);

                var dialContainer = new StackLayout
                {
                    HeightRequest = 40,
                    WidthRequest = 40,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.End
                };
                // Visibility here follows CellPhone, while the two number lines above follow Phone
                // and Cell.
                dialContainer.SetBinding(VisualElement.IsVisibleProperty, new Binding("CellPhone", converter: visibility));
                var dialImage = new Image
                {
                    Source = "dial.png",
                    HeightRequest = 40,
                    WidthRequest = 40
                };
                var dialTap = new TapGestureRecognizer();
                // The source is set to the page, so the path resolves against the page's view
                // model rather than the row item that is the cell's own context.
                dialTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.DialCommand", source: root));
                // The "." path passes the whole row item as the command parameter.
                dialTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                dialImage.GestureRecognizers.Add(dialTap);
                dialContainer.Children.Add(dialImage);
                grid.Children.Add(dialContainer, 1, 0);
                // The image sits in column 1 and spans rows 0 and 1, beside the name and address.
                Grid.SetRowSpan(dialContainer, 2);

                var receivableLabel = new Label
                {
                    HorizontalTextAlignment = TextAlignment.End,
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    FontAttributes = FontAttributes.Italic
                };
                // The value is formatted to two decimals. For example, 12.5 becomes "O/s: 12.50".
                receivableLabel.SetBinding(Label.TextProperty, new Binding("Receivable", stringFormat: "O/s: {0:0.00}"));
                receivableLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Receivable", converter: visibility));
                grid.Children.Add(receivableLabel, 1, 3);

                return new ViewCell { View = grid };
            }

            private object FindResource(string key)
            {
                // Walks up from the page through its parents. The first visual element holding the
                // key wins, so nearer dictionaries override outer ones.
                for (Element element = root; element != null; element = element.Parent)
                {
                    if (element is VisualElement visual && visual.Resources != null && visual.Resources.TryGetValue(key, out object value))
                        return value;
                }

                // Application-wide resources are checked only after the whole parent chain misses.
                if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out object appValue))
                    return appValue;

                return null;
            }
        }
    }
}
