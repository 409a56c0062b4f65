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
            internal RxProductInfo root;

            internal object LoadDataTemplate()
            {
                return root.LoadDataTemplate();
            }
        }

        /// <summary>
        /// Builds one list row as a ViewCell: a left column of product lines and a right column
        /// with the price. A new cell is built on each call, and the DataTemplate calls it once per
        /// row.
        /// </summary>
        private object LoadDataTemplate()
        {
            var q1 = new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) };

            // The star column takes the width left after the auto-sized price column, so long
            // product text wraps instead of pushing the price off.
            var q2 = new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) };

            var q3 = new ColumnDefinition { Width = new GridLength(0, GridUnitType.Auto) };

            // A "Visibility" converter in the page resources wins over the application-wide one;
            // if neither defines it, the indexer throws.
            var visibility = (IValueConverter)(Resources.TryGetValue("Visibility", out var pageValue) ? pageValue : Application.Current.Resources["Visibility"]);

            var t17 = new StackLayout { Spacing = 0 };

            var t16 = new Label();

            t16.SetValue(Label.FontSizeProperty, Device.GetNamedSize(NamedSize.Medium, typeof(Label)));
            t16.SetValue(Label.FontAttributesProperty, new global::Xamarin.Forms.FontAttributesConverter().ConvertFromInvariantString("Bold,Italic"));
            t16.SetBinding(Label.TextProperty, new Binding("ProductAndPack"));
            // Visibility is bound to the same property as the text, so the converter decides from
            // that value whether the line takes up space.
            t16.SetBinding(Label.IsVisibleProperty, new Binding("ProductAndPack", converter: visibility));
            t17.Children.Add(t16);


            var t18 = new Label();

            t18.SetBinding(Label.TextProperty, new Binding("GenericName"));
            t18.SetBinding(Label.IsVisibleProperty, new Binding("GenericName", converter: visibility));
            t17.Children.Add(t18);


            var t19 = new Label();

            t19.SetBinding(Label.TextProperty, new Binding("CompanyName"));
            t19.SetBinding(Label.IsVisibleProperty, new Binding("CompanyName", converter: visibility));
            t17.Children.Add(t19);

            var t20 = new Grid { ColumnSpacing = 3, Padding = new Thickness(3, 3, 3, 3) };
            t20.RowDefinitions.Add(q1);

            t20.ColumnDefinitions.Add(q2);

            t20.ColumnDefinitions.Add(q3);

            t17.SetValue(Grid.RowProperty, 0);
            t17.SetValue(Grid.ColumnProperty, 0);
            t20.Children.Add(t17);


            var t21 = new Label();

            t21.SetValue(Grid.RowProperty, 0);
            t21.SetValue(Grid.ColumnProperty, 1);
            // "0.00" always shows two decimals, e.g. 12.5 shows as "12.50".
            t21.SetBinding(Label.TextProperty, new Binding("MRP", stringFormat: "{0:0.00}"));
            t21.SetValue(Label.FontAttributesProperty, new global::Xamarin.Forms.FontAttributesConverter().ConvertFromInvariantString("Italic"));
            t21.SetValue(View.HorizontalOptionsProperty, LayoutOptions.EndAndExpand);
            t20.Children.Add(t21);

            var t15 = new ViewCell { View = t20 };
            var t22 = t15;
            global::Xamarin.Forms.Internals.NameScope.SetNameScope(t15, new global::Xamarin.Forms.Internals.NameScope());
            return t22;
        }
    }
}
