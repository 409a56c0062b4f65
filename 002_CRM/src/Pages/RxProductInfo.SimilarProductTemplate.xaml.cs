/*
 * Builds the list cell for one product that shares the selected product's generic. A star-width
 * stack of bound product, generic and company labels sits beside an auto-width MRP label. The
 * nested template class holds the page and passes each request to the page's builder, so every row
 * gets its own new cell. The visibility converter is looked up in the page's resources first, then
 * in the application's.
 */
using Xamarin.Forms;

namespace CRM.Pages
{
    public partial class RxProductInfo : ContentPage
    {
        /// <summary>
        /// Row of the products that share the selected product's generic.
        /// </summary>
        private sealed class SimilarProductItemTemplate
        {
            internal object[] parentValues;
            /// <summary>
            /// Must be set before LoadDataTemplate is called, since the call is forwarded to this
            /// page.
            /// </summary>
            internal RxProductInfo root;

            /// <summary>
            /// Returns a new ViewCell on each call, so rows never share view instances.
            /// </summary>
            internal object LoadDataTemplate()
            {
                return root.LoadDataTemplate();
            }
        }

        /// <summary>
        /// Builds the cell's views from scratch and binds them by property name to the row's
        /// binding context.
        /// </summary>
        private object LoadDataTemplate()
        {
            // Auto height lets the row shrink or grow with how many labels the converter leaves
            // visible.
            var row = new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) };

            var detailsColumn = new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) };

            var priceColumn = new ColumnDefinition { Width = new GridLength(0, GridUnitType.Auto) };

            // If neither dictionary has the key, the application indexer throws; a value that
            // isn't an IValueConverter fails the cast.
            var visibility = (IValueConverter)(Resources.TryGetValue("Visibility", out var pageValue) ? pageValue : Application.Current.Resources["Visibility"]);

            var detailsStack = new StackLayout { Spacing = 0 };

            var productLabel = new Label();

            productLabel.SetValue(Label.FontSizeProperty, Device.GetNamedSize(NamedSize.Medium, typeof(Label)));
            productLabel.SetValue(Label.FontAttributesProperty, new global::Xamarin.Forms.FontAttributesConverter().ConvertFromInvariantString("Bold,Italic"));
            productLabel.SetBinding(Label.TextProperty, new Binding("ProductAndPack"));
            // Each detail label takes its visibility from the same property it shows, passed
            // through the converter.
            productLabel.SetBinding(Label.IsVisibleProperty, new Binding("ProductAndPack", converter: visibility));
            detailsStack.Children.Add(productLabel);


            var genericLabel = new Label();

            genericLabel.SetBinding(Label.TextProperty, new Binding("GenericName"));
            genericLabel.SetBinding(Label.IsVisibleProperty, new Binding("GenericName", converter: visibility));
            detailsStack.Children.Add(genericLabel);


            var companyLabel = new Label();

            companyLabel.SetBinding(Label.TextProperty, new Binding("CompanyName"));
            companyLabel.SetBinding(Label.IsVisibleProperty, new Binding("CompanyName", converter: visibility));
            detailsStack.Children.Add(companyLabel);

            var grid = new Grid { ColumnSpacing = 3, Padding = new Thickness(3, 3, 3, 3) };
            grid.RowDefinitions.Add(row);

            grid.ColumnDefinitions.Add(detailsColumn);

            grid.ColumnDefinitions.Add(priceColumn);

            detailsStack.SetValue(Grid.RowProperty, 0);
            detailsStack.SetValue(Grid.ColumnProperty, 0);
            grid.Children.Add(detailsStack);


            var mrpLabel = new Label();

            mrpLabel.SetValue(Grid.RowProperty, 0);
            mrpLabel.SetValue(Grid.ColumnProperty, 1);
            // Shows the price with two decimals, so 12.5 is displayed as "12.50".
            mrpLabel.SetBinding(Label.TextProperty, new Binding("MRP", stringFormat: "{0:0.00}"));
            mrpLabel.SetValue(Label.FontAttributesProperty, new global::Xamarin.Forms.FontAttributesConverter().ConvertFromInvariantString("Italic"));
            // Pushes the price to the right edge of its auto-width column.
            mrpLabel.SetValue(View.HorizontalOptionsProperty, LayoutOptions.EndAndExpand);
            grid.Children.Add(mrpLabel);

            var cell = new ViewCell { View = grid };
            global::Xamarin.Forms.Internals.NameScope.SetNameScope(cell, new global::Xamarin.Forms.Internals.NameScope());
            return cell;
        }
    }
}
