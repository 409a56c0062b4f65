/*
 * Builds a list-item template for this page, in which each item becomes a ViewCell holding a
 * one-column grid whose label shows the item's CompanyName.
 */
using Xamarin.Forms;

namespace CRM.Pages
{
    public partial class FreshOrder : ContentPage
    {
        DataTemplate CreateCompanyTemplate()
        {
            // The factory runs for each created cell, so every cell gets its own grid and label.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    RowSpacing = 0,
                    Padding = new Thickness(0, 5, 0, 5)
                };
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });

                var companyName = new Label();
                Grid.SetRow(companyName, 1);
                Grid.SetColumn(companyName, 0);
                companyName.SetBinding(Label.TextProperty, "CompanyName");
                grid.Children.Add(companyName);

                return new ViewCell { View = grid };
            });
        }
    }
}
