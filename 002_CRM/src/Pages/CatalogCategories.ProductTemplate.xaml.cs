/*
 * Builds the list-cell template for catalog products. Each cell is a grid with a tappable
 * thumbnail on the left, product, company and scheme text in the middle, and stock on the right.
 * Per-item values bind to the product in the cell's context. Image visibility and the tap command
 * bind through root to the page's binding context, so one page-level value affects every cell.
 */
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CRM.Pages 
{ 
	public partial class CatalogCategories : ContentPage
	{
		private DataTemplate CreateProductTemplate()
		{
			// The factory runs once per created cell, so the converter lookup and every view below
			// are built fresh for each cell rather than shared.
			return new DataTemplate(() =>
			{
				// Checks the page's own resources first and falls back to the application's; if
				// neither holds the key, the application indexer throws.
				IValueConverter visibility = Resources.TryGetValue("Visibility", out object converter)
					? (IValueConverter)converter
					: (IValueConverter)Application.Current.Resources["Visibility"];

				var grid = new Grid { RowSpacing = 0, Margin = new Thickness(3, 5, 3, 5) };
				// Four auto rows are defined, but every child below is placed in row 0.
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
				// Star widths split what the auto image column leaves in a 10 to 2 ratio; for
				// example, 240 units remaining gives 200 to details and 40 to stock.
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });

				var imageLayout = new StackLayout { Spacing = 0, VerticalOptions = LayoutOptions.CenterAndExpand };
				Grid.SetRow(imageLayout, 0);
				Grid.SetColumn(imageLayout, 0);
				imageLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.IsImageVisible", source: root));

				var image = new CachedImage
				{
					Margin = new Thickness(0, 0, 10, 0),
					HeightRequest = 100,
					WidthRequest = 100,
					Aspect = Aspect.AspectFit
				};
				image.SetBinding(CachedImage.SourceProperty, "ThumbImage");

				var imageTap = new TapGestureRecognizer();
				imageTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.ShowImages", source: root));
				// The parameter is the cell's own item, so the page command receives the tapped
				// product.
				imageTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
				image.GestureRecognizers.Add(imageTap);

				imageLayout.Children.Add(image);
				grid.Children.Add(imageLayout);

				var detailsLayout = new StackLayout
				{
					Spacing = 0,
					Orientation = StackOrientation.Vertical,
					VerticalOptions = LayoutOptions.Center
				};
				Grid.SetRow(detailsLayout, 0);
				Grid.SetColumn(detailsLayout, 1);

				var productLabel = new Label
				{
					FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
					FontAttributes = FontAttributes.Italic
				};
				productLabel.SetBinding(Label.TextProperty, "ProductAndPack");
				productLabel.SetBinding(Label.TextColorProperty, "ProductAndPackTextColor");
				detailsLayout.Children.Add(productLabel);

				var companyLabel = new Label();
				companyLabel.SetBinding(Label.TextProperty, "CompanyName");
				// Visibility comes from the same property passed through the converter, so whether
				// the label shows depends on the company name value.
				companyLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("CompanyName", converter: visibility));
				detailsLayout.Children.Add(companyLabel);

				var schemeLabel = new Label();
				schemeLabel.SetBinding(Label.TextProperty, "ApplicableScheme");
				schemeLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("ApplicableScheme", converter: visibility));
				detailsLayout.Children.Add(schemeLabel);

				grid.Children.Add(detailsLayout);

				var stockLayout = new StackLayout
				{
					Spacing = 0,
					Orientation = StackOrientation.Vertical,
					VerticalOptions = LayoutOptions.StartAndExpand
				};
				Grid.SetRow(stockLayout, 0);
				Grid.SetColumn(stockLayout, 2);

				var stockLabel = new Label { HorizontalTextAlignment = TextAlignment.End };
				stockLabel.SetBinding(Label.TextProperty, "Stock");
				// Stock reuses the product colour binding, so both texts always share one colour.
				stockLabel.SetBinding(Label.TextColorProperty, "ProductAndPackTextColor");
				stockLayout.Children.Add(stockLabel);

				grid.Children.Add(stockLayout);

				// Wrapping the grid in a ViewCell lets a ListView use this template.
				return new ViewCell { View = grid };
			});
		}
	}
}
