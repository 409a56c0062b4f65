/*
 * Builds, in code, the list cell for one stockist: a grid whose left column stacks labels for
 * name, address, city, mobile and phone, and whose right column holds a dial image. Each label or
 * row binds its visibility through the "Visibility" converter to a property of the bound item.
 * Tapping the image runs DialCommand from the binding context of the element named "root", passing
 * the whole item. Both the converter and that element are looked up through parentValues, so it
 * must be filled before LoadDataTemplate is called.
 */
using CRM.Helpers;
using CRM.Models;
using CRM.Services;
using CRM.Shared.InfiniteScrolling;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace CRM.Pages;
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class RxCompanyInfo : ContentPage
{
	private sealed partial class StockistItemTemplate
	{
		/// <summary>
		/// Ancestor objects searched in order for resources and named elements; earlier entries win
		/// over later ones and over application resources.
		/// </summary>
		internal object[] parentValues;
		internal RxCompanyInfo root;

		/// <summary>
		/// Creates a fresh cell on each call, so every row gets its own view tree and bindings.
		/// </summary>
		internal object LoadDataTemplate()
		{
			ViewCell cell = new ViewCell();
			// Gives the cell its own name scope so that names inside one row stay separate from
			// other rows.
			NameScope.SetNameScope(cell, new NameScope());

			IValueConverter visibility = FindResource("Visibility") as IValueConverter;

			Grid grid = new Grid
			{
				ColumnSpacing = 3d,
				Padding = new Thickness(3d, 3d, 3d, 3d)
			};
			grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			// As the only star column, its weight of 9 just means it takes all width left after
			// the auto-sized dial column.
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(9, GridUnitType.Star) });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

			StackLayout details = new StackLayout { Spacing = 0d };
			Grid.SetRow(details, 0);
			Grid.SetColumn(details, 0);

			Label nameLabel = new Label
			{
				FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
				FontAttributes = FontAttributes.Bold | FontAttributes.Italic
			};
			nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
			nameLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Stockist", converter: visibility));
			details.Children.Add(nameLabel);

			Label addressLabel = new Label();
			addressLabel.SetBinding(Label.TextProperty, new Binding("Address"));
			addressLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Address", converter: visibility));
			details.Children.Add(addressLabel);

			Label cityLabel = new Label();
			cityLabel.SetBinding(Label.TextProperty, new Binding("City"));
			cityLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("City", converter: visibility));
			details.Children.Add(cityLabel);

			StackLayout mobileRow = new StackLayout
			{
				Spacing = 0d,
				Orientation = StackOrientation.Horizontal
			};
			// Visibility is bound on the whole row, so the bold caption hides along with the
			// number.
			mobileRow.SetBinding(VisualElement.IsVisibleProperty, new Binding("Mobile", converter: visibility));
			mobileRow.Children.Add(new Label
			{
				Text = "Mobile: ",
				FontAttributes = FontAttributes.Bold
			});
			Label mobileLabel = new Label();
			mobileLabel.SetBinding(Label.TextProperty, new Binding("Mobile"));
			mobileRow.Children.Add(mobileLabel);
			details.Children.Add(mobileRow);

			StackLayout phoneRow = new StackLayout
			{
				Spacing = 0d,
				Orientation = StackOrientation.Horizontal
			};
			phoneRow.SetBinding(VisualElement.IsVisibleProperty, new Binding("Phone", converter: visibility));
			phoneRow.Children.Add(new Label
			{
				Text = "Phone: ",
				FontAttributes = FontAttributes.Bold
			});
			Label phoneLabel = new Label();
			phoneLabel.SetBinding(Label.TextProperty, new Binding("Phone"));
			phoneRow.Children.Add(phoneLabel);
			details.Children.Add(phoneRow);

			grid.Children.Add(details);

			Image dialImage = new Image
			{
				Source = ImageSource.FromFile("dial.png"),
				HeightRequest = 30d,
				WidthRequest = 30d,
				VerticalOptions = LayoutOptions.CenterAndExpand
			};
			Grid.SetRow(dialImage, 0);
			Grid.SetColumn(dialImage, 1);
			dialImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("CellPhone", converter: visibility));

			TapGestureRecognizer dialTap = new TapGestureRecognizer();
			dialTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.DialCommand", source: FindByName("root")));
			// "." binds to the row's item itself, which becomes the command parameter.
			dialTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
			dialImage.GestureRecognizers.Add(dialTap);

			grid.Children.Add(dialImage);

			cell.View = grid;
			return cell;
		}

		/// <summary>
		/// Returns the first match from ResourceDictionary entries or a VisualElement's Resources,
		/// in parentValues order, then from application resources; otherwise null.
		/// </summary>
		private object FindResource(string key)
		{
			if (parentValues != null)
			{
				foreach (object parent in parentValues)
				{
					if (parent is ResourceDictionary dictionary && dictionary.TryGetValue(key, out object dictionaryValue))
						return dictionaryValue;
					if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out object elementValue))
						return elementValue;
				}
			}
			if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out object appValue))
				return appValue;
			return null;
		}

		/// <summary>
		/// Returns the first hit from the name scope of each BindableObject in parentValues; null
		/// when parentValues is null or no scope holds the name.
		/// </summary>
		private object FindByName(string name)
		{
			if (parentValues == null)
				return null;
			foreach (object parent in parentValues)
			{
				if (parent is BindableObject bindable)
				{
					object found = NameScope.GetNameScope(bindable)?.FindByName(name);
					if (found != null)
						return found;
				}
			}
			return null;
		}
	}
}
