/*
 * Builds a catalog page with three lists (categories, products and cart) and assigns each list's
 * item template in code once the XAML has loaded. Category rows are built here as a one-row grid
 * holding a bold italic label bound to the item's Category value. Cart rows reuse
 * OrderItemTemplate and receive the page itself as a parent value.
 */
using CRM.Helpers;
using CRM.Models;
using CRM.Services;
using CRM.ViewModels;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CRM.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CatalogCategories : ContentPage
    {
        public CatalogCategories ()
		{
			InitializeComponent ();
			// Templates are assigned after InitializeComponent because the named list fields are
			// only created by that call.
			categories.ItemTemplate = CreateCategoryItemTemplate();
			products.ItemTemplate = CreateProductTemplate();
			// Each cart row's template is handed this page through parentValues.
			cart.ItemTemplate = new DataTemplate(() => new OrderItemTemplate { parentValues = new object[] { this } }.LoadDataTemplate());
        }

        /// <summary>
        /// Exposes the XAML-named quantity entry to other code in the same assembly.
        /// </summary>
        internal Controls.SelectAllEntry Quantity => quantity;

        private static DataTemplate CreateCategoryItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    RowSpacing = 5,
                    ColumnSpacing = 3,
                    Padding = new Thickness(3, 3, 3, 3)
                };
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // The star column takes the remaining width for the label, and the Auto column
                // gets no child in this template.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var categoryLabel = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    FontAttributes = FontAttributes.Bold | FontAttributes.Italic
                };
                categoryLabel.SetBinding(Label.TextProperty, "Category");
                Grid.SetRow(categoryLabel, 0);
                Grid.SetColumn(categoryLabel, 0);
                grid.Children.Add(categoryLabel);

                return new ViewCell { View = grid };
            });
        }
	}
}
