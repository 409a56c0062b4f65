/*
 * Builds in code the row shown for each product in the search list: a two-column grid with the
 * product, a "By" company line and the generic name stacked on the left and the MRP on the right.
 * Each label is bound to a property of the row's binding context. The name lines are shown or
 * hidden through a converter found by key, first in the page's resources and then in the
 * application's. ProductItemTemplate lets a page produce row content through the same template
 * factory.
 */
using CRM.Services;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CRM.Pages
{
    public partial class RxProductInfo : ContentPage
    {
        /// <summary>
        /// Row of the product search list.
        /// </summary>
        private sealed class ProductItemTemplate
        {
            internal object[] parentValues;
            internal RxProductInfo root;

            internal object LoadDataTemplate()
            {
                // Each call builds a new DataTemplate and creates content from it, so each call
                // returns a separate ViewCell; root must be set beforehand.
                return root.CreateProductTemplate().CreateContent();
            }
        }

        private DataTemplate CreateProductTemplate()
        {
            return new DataTemplate(() =>
            {
                // If no resource has this key, this is null and the IsVisible bindings below get
                // no converter.
                var visibility = FindConverter("Visibility");

                var grid = new Grid
                {
                    ColumnSpacing = 3,
                    Padding = new Thickness(3, 3, 3, 3)
                };
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                // The star column gives the details stack the remaining width, while the auto
                // column fits the price text.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var details = new StackLayout { Spacing = 0 };
                Grid.SetRow(details, 0);
                Grid.SetColumn(details, 0);

                var productLabel = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    FontAttributes = FontAttributes.Bold | FontAttributes.Italic
                };
                productLabel.SetBinding(Label.TextProperty, "ProductAndPack");
                productLabel.SetBinding(VisualElement.IsVisibleProperty, "ProductAndPack", converter: visibility);
                details.Children.Add(productLabel);

                var companyLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 5
                };
                // Hides the whole line, including the fixed "By" label, not just the company name.
                companyLayout.SetBinding(VisualElement.IsVisibleProperty, "CompanyName", converter: visibility);
                companyLayout.Children.Add(new Label
                {
                    Text = "By",
                    FontAttributes = FontAttributes.Italic
                });
                var companyLabel = new Label();
                companyLabel.SetBinding(Label.TextProperty, "CompanyName");
                companyLayout.Children.Add(companyLabel);
                details.Children.Add(companyLayout);

                var genericLabel = new Label();
                genericLabel.SetBinding(Label.TextProperty, "GenericName");
                genericLabel.SetBinding(VisualElement.IsVisibleProperty, "GenericName", converter: visibility);
                details.Children.Add(genericLabel);

                grid.Children.Add(details);

                var mrpLabel = new Label
                {
                    FontAttributes = FontAttributes.Italic,
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
                Grid.SetRow(mrpLabel, 0);
                Grid.SetColumn(mrpLabel, 1);
                // Always two decimals: an MRP of 12.5 shows "12.50" and 3 shows "3.00".
                mrpLabel.SetBinding(Label.TextProperty, "MRP", stringFormat: "{0:0.00}");
                grid.Children.Add(mrpLabel);

                return new ViewCell { View = grid };
            });
        }

        private IValueConverter FindConverter(string key)
        {
            object value;
            // Page resources are checked first, so a page converter wins over an application one
            // with the same key; a non-converter value there gives null without trying the
            // application.
            if (Resources != null && Resources.TryGetValue(key, out value))
                return value as IValueConverter;
            if (Application.Current != null && Application.Current.Resources != null
                && Application.Current.Resources.TryGetValue(key, out value))
                return value as IValueConverter;
            return null;
        }
    }
}
