/*
 * Builds the list cell for one stockist item: a two-column grid with stacked text rows on the left
 * and a dial image on the right. Each row is shown or hidden by passing a bound property through
 * the "Visibility" converter, which is looked up once per call, first in the parents' resources
 * and then in the application's. Tapping the dial runs a command taken from the element named
 * "root" rather than from the item, and passes the item as the parameter. parentValues must be set
 * before LoadDataTemplate is called, since both lookups walk it.
 */
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;
namespace CRM.Pages
{
	public partial class RxProductInfo : global::Xamarin.Forms.ContentPage
	{
		private sealed partial class StockistItemTemplate
		{
			/// <summary>
			/// Both lookups search this array in order, and the first element holding a match wins,
			/// so earlier entries shadow later ones.
			/// </summary>
			internal object[] parentValues;
			internal RxProductInfo root;

			internal object LoadDataTemplate()
			{
				var visibility = FindResource("Visibility") as IValueConverter;

				var cell = new ViewCell();
				// Gives each cell its own name scope, so names registered inside one cell stay
				// separate from the page's and from other cells'.
				NameScope.SetNameScope(cell, new NameScope());

				var grid = new Grid
				{
					RowSpacing = 5d,
					ColumnSpacing = 3d,
					Padding = new Thickness(3d, 3d, 3d, 3d)
				};
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				// Column 0 is the only star column, so it takes all the width left after the
				// auto-sized image column; on its own, the 9 weight changes nothing.
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(9d, GridUnitType.Star) });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

				var detailsLayout = new StackLayout { Spacing = 0d };
				Grid.SetRow(detailsLayout, 0);
				Grid.SetColumn(detailsLayout, 0);

				var nameLabel = new Label();
				nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
				nameLabel.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
				nameLabel.FontAttributes = FontAttributes.Bold | FontAttributes.Italic;
				nameLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Stockist", converter: visibility));
				detailsLayout.Children.Add(nameLabel);

				var addressLabel = new Label();
				addressLabel.SetBinding(Label.TextProperty, new Binding("Address"));
				addressLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Address", converter: visibility));
				detailsLayout.Children.Add(addressLabel);

				var cityLabel = new Label();
				cityLabel.SetBinding(Label.TextProperty, new Binding("City"));
				cityLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("City", converter: visibility));
				detailsLayout.Children.Add(cityLabel);

				var mobileLayout = new StackLayout { Spacing = 0d };
				// The whole "Mobile: " row, caption included, is hidden or shown according to the
				// Mobile value.
				mobileLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("Mobile", converter: visibility));
				mobileLayout.Orientation = StackOrientation.Horizontal;
				mobileLayout.Children.Add(new Label
				{
					Text = "Mobile: ",
					FontAttributes = FontAttributes.Bold
				});
				var mobileLabel = new Label();
				mobileLabel.SetBinding(Label.TextProperty, new Binding("Mobile"));
				mobileLayout.Children.Add(mobileLabel);
				detailsLayout.Children.Add(mobileLayout);

				var phoneLayout = new StackLayout { Spacing = 0d };
				phoneLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("Phone", converter: visibility));
				phoneLayout.Orientation = StackOrientation.Horizontal;
				phoneLayout.Children.Add(new Label
				{
					Text = "Phone: ",
					FontAttributes = FontAttributes.Bold
				});
				var phoneLabel = new Label();
				phoneLabel.SetBinding(Label.TextProperty, new Binding("Phone"));
				phoneLayout.Children.Add(phoneLabel);
				detailsLayout.Children.Add(phoneLayout);

				grid.Children.Add(detailsLayout);

				var dialImage = new Image();
				Grid.SetRow(dialImage, 0);
				Grid.SetColumn(dialImage, 1);
				dialImage.Source = "dial.png";
				dialImage.HeightRequest = 30d;
				dialImage.WidthRequest = 30d;
				dialImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("CellPhone", converter: visibility));
				dialImage.VerticalOptions = LayoutOptions.CenterAndExpand;

				var tapGestureRecognizer = new TapGestureRecognizer();
				// The cell's binding context is the stockist item, so the command is reached
				// through the BindingContext of the element named "root"; the "." binding passes
				// the item itself as the command parameter.
				tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.DialCommand", source: FindReference("root")));
				tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
				dialImage.GestureRecognizers.Add(tapGestureRecognizer);
				grid.Children.Add(dialImage);

				cell.View = grid;
				return cell;
			}

			private object FindResource(string key)
			{
				foreach (var element in parentValues.OfType<VisualElement>())
				{
					if (element.Resources.TryGetValue(key, out var value))
						return value;
				}
				// Application resources are consulted only after every VisualElement in
				// parentValues misses; the result is null when neither has the key.
				if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var appValue))
					return appValue;
				return null;
			}

			private object FindReference(string name)
			{
				foreach (var parent in parentValues.OfType<BindableObject>())
				{
					// The null-conditional skips parents that have no name scope instead of
					// failing on them.
					var value = NameScope.GetNameScope(parent)?.FindByName(name);
					if (value != null)
						return value;
				}
				return null;
			}
		}
	}
}
