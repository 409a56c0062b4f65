/*
 * Builds the list rows for the company page in code. There is a company row, a stockist row handed
 * off to StockistItemTemplate, and a product row. Each row is a ViewCell whose labels bind to
 * properties of the row's item. The company row also reads IsDistributor from the binding context
 * of root. The product row's generic-name visibility uses a converter looked up by key, from page
 * resources first and then application resources.
 */
using Xamarin.Forms;

namespace CRM.Pages
{
	public partial class RxCompanyInfo : ContentPage
	{
		/// <summary>
		/// Row of the company list: the company's name and, for a distributor, whether it
		/// stocks that company.
		/// </summary>
		private object LoadCompanyItemTemplate ()
		{
			var companyGrid = new Grid { ColumnSpacing = 3, Padding = new Thickness (3, 3, 3, 3) };
			companyGrid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
			// The name column gets 8 of 11 star shares and the checkbox 3, so roughly 73% and 27%
			// of the width left after padding and spacing.
			companyGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (8, GridUnitType.Star) });
			companyGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (3, GridUnitType.Star) });

			var nameLabel = new Label ();
			nameLabel.SetBinding (Label.TextProperty, "Name");
			nameLabel.FontSize = Device.GetNamedSize (NamedSize.Medium, typeof (Label));
			nameLabel.FontAttributes = FontAttributes.Bold | FontAttributes.Italic;
			Grid.SetColumn (nameLabel, 0);
			companyGrid.Children.Add (nameLabel);

			// Checking the box tells the server through the company's IamAStockist.
			var stockistCheck = new CheckBox { HorizontalOptions = LayoutOptions.Center };
			stockistCheck.SetBinding (CheckBox.IsCheckedProperty, new Binding ("IamAStockist", BindingMode.TwoWay));
			// Because the source is root, this path reads root's binding context rather than the
			// row's company item, so every row shows or hides its box together.
			stockistCheck.SetBinding (VisualElement.IsVisibleProperty, new Binding ("BindingContext.IsDistributor", source: root));
			Grid.SetColumn (stockistCheck, 1);
			companyGrid.Children.Add (stockistCheck);

			return new ViewCell { View = companyGrid };
		}

		/// <summary>
		/// Row of the company's stockists, with the page as the parent that holds "root".
		/// </summary>
		private object LoadStockistItemTemplate ()
		{
			return new StockistItemTemplate { root = this, parentValues = new object[] { this } }.LoadDataTemplate ();
		}

		private object LoadProductItemTemplate ()
		{
			var productGrid = new Grid { ColumnSpacing = 3, Padding = new Thickness (3, 3, 3, 3) };
			productGrid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
			productGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Star });
			// The Auto column takes only the width the price text needs, and the star column gives
			// the rest to the names.
			productGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Auto });

			var namesLayout = new StackLayout { Spacing = 0 };
			Grid.SetRow (namesLayout, 0);
			Grid.SetColumn (namesLayout, 0);

			var productLabel = new Label ();
			productLabel.SetBinding (Label.TextProperty, "ProductAndPack");
			productLabel.FontSize = Device.GetNamedSize (NamedSize.Medium, typeof (Label));
			productLabel.FontAttributes = FontAttributes.Bold | FontAttributes.Italic;
			namesLayout.Children.Add (productLabel);

			var genericLabel = new Label ();
			genericLabel.SetBinding (Label.TextProperty, "GenericName");
			// IsVisible is computed from GenericName by the converter that GetVisibilityConverter
			// returns.
			genericLabel.SetBinding (VisualElement.IsVisibleProperty, new Binding ("GenericName", converter: GetVisibilityConverter ()));
			namesLayout.Children.Add (genericLabel);
			productGrid.Children.Add (namesLayout);

			var mrpLabel = new Label ();
			Grid.SetRow (mrpLabel, 0);
			Grid.SetColumn (mrpLabel, 1);
			// The format keeps two decimals, so an MRP of 45.5 shows as 45.50.
			mrpLabel.SetBinding (Label.TextProperty, new Binding ("MRP", stringFormat: "{0:0.00}"));
			mrpLabel.FontAttributes = FontAttributes.Italic;
			mrpLabel.HorizontalOptions = LayoutOptions.EndAndExpand;
			productGrid.Children.Add (mrpLabel);

			return new ViewCell { View = productGrid };
		}

		private IValueConverter GetVisibilityConverter ()
		{
			object converter;
			// Page resources are checked first, so a page-level "Visibility" entry wins over the
			// application one; "as" gives null if the entry is not an IValueConverter.
			if (Resources != null && Resources.TryGetValue ("Visibility", out converter))
				return converter as IValueConverter;
			if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue ("Visibility", out converter))
				return converter as IValueConverter;
			// This is reached when neither dictionary holds the key.
			return null;
		}
	}
}
