/*
 * Builds, in code, the list cell template for this page. Each cell is a grid of four auto-height
 * rows holding a name line, a city and address line, a phone line and a mobile line, with a
 * tappable dial image beside them. Every view binds to a property of the item the cell shows. The
 * phone line, the mobile line and the dial image are shown or hidden through a converter found
 * under the "Visibility" resource key.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CRM.Pages
{
    public partial class MyCompanions : ContentPage
    {
        /// <summary>
        /// Looks in the page's own resources first, then in the application's. A value under that
        /// key that is not an IValueConverter fails at the cast.
        /// </summary>
        private IValueConverter VisibilityConverter
        {
            get
            {
                if (Resources != null && Resources.TryGetValue("Visibility", out object value))
                    return (IValueConverter)value;
                return (IValueConverter)Application.Current.Resources["Visibility"];
            }
        }

        private DataTemplate CreateCompanionTemplate()
        {
            // The factory runs once for each cell the list creates, so no views are shared between
            // cells, and the converter lookup repeats for each one.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    RowSpacing = 0,
                    Margin = new Thickness(0, 5, 0, 5)
                };
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // The star widths split the width 10 to 1. For example, 330 units give 300 to the
                // text column and 30 to the second.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                var dialLayout = new StackLayout();
                Grid.SetRow(dialLayout, 0);
                Grid.SetColumn(dialLayout, 2);
                Grid.SetRowSpan(dialLayout, 2);

                var dialImage = new Image
                {
                    Source = "dial.png",
                    HeightRequest = 40,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                // Visibility here depends on "CellPhone" through the converter, while the dial
                // text itself is not bound.
                dialImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("CellPhone", converter: VisibilityConverter));

                var dialTap = new TapGestureRecognizer();
                dialTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.DialCommand", source: root));
                // "." binds to the cell's whole binding context, so the command receives the item
                // itself rather than one of its properties.
                dialTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                dialImage.GestureRecognizers.Add(dialTap);

                dialLayout.Children.Add(dialImage);
                grid.Children.Add(dialLayout);

                var nameLabel = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    FontAttributes = FontAttributes.Bold | FontAttributes.Italic
                };
                Grid.SetRow(nameLabel, 0);
                Grid.SetColumn(nameLabel, 0);
                nameLabel.SetBinding(Label.TextProperty, new Binding("NameAndCode"));
                grid.Children.Add(nameLabel);

                var addressLabel = new Label();
                Grid.SetRow(addressLabel, 1);
                Grid.SetColumn(addressLabel, 0);
                addressLabel.SetBinding(Label.TextProperty, new Binding("CityAddress"));
                grid.Children.Add(addressLabel);

                var phoneLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
                Grid.SetRow(phoneLayout, 2);
                Grid.SetColumn(phoneLayout, 0);
                // The row height is Auto, so when the converter hides this layout the row
                // collapses and the mobile row sits directly under the address.
                phoneLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("Phone", converter: VisibilityConverter));
                phoneLayout.Children.Add(new Label
                {
                    Text = "Phone:",
                    Margin = new Thickness(0, 0, 5, 0),
                    FontAttributes = FontAttributes.Bold
                });
                var phoneLabel = new Label();
                phoneLabel.SetBinding(Label.TextProperty, new Binding("Phone"));
                phoneLayout.Children.Add(phoneLabel);
                grid.Children.Add(phoneLayout);

                var mobileLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
                Grid.SetRow(mobileLayout, 3);
                Grid.SetColumn(mobileLayout, 0);
                // The "Cell" value drives both this row's visibility and the label text below.
                mobileLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("Cell", converter: VisibilityConverter));
                mobileLayout.Children.Add(new Label
                {
                    Text = "Mobile:",
                    Margin = new Thickness(0, 0, 5, 0),
                    FontAttributes = FontAttributes.Bold
                });
                var mobileLabel = new Label();
                mobileLabel.SetBinding(Label.TextProperty, new Binding("Cell"));
                mobileLayout.Children.Add(mobileLabel);
                grid.Children.Add(mobileLayout);

                // The grid is wrapped in a ViewCell because list templates must produce cells, not
                // bare views.
                return new ViewCell { View = grid };
            });
        }
    }
}
