/*
 * Builds, in code, the grid row for one draft-order item: an optional thumbnail, the product text,
 * the quantity, the free quantity and a delete icon. Each item field binds to the row's own
 * binding context. The image visibility and the delete command instead bind through the element
 * named "root", which FindRoot looks up in the name scopes of parentValues, so the page's context
 * drives them.
 */
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace CRM.Pages;

public partial class FreshOrder : ContentPage
{
	private sealed partial class OrderTemplate
	{
		internal sealed partial class OrderItemsTemplate
		{
			/// <summary>
			/// Builds the row shown for one item of the draft order.
			/// </summary>
			internal sealed partial class OrderItemTemplate
			{
				/// <summary>
				/// The enclosing objects FindRoot searches, in array order; this must be non-null
				/// before LoadDataTemplate runs, or the foreach throws.
				/// </summary>
				internal object[] parentValues;

				internal object LoadDataTemplate()
				{
					// Resolved once and used as the source of both page-level bindings below.
					var root = FindRoot();

					var grid = new Grid
					{
						RowSpacing = 5d,
						ColumnSpacing = 3d,
						Padding = new Thickness(3d, 0d, 3d, 0d)
					};
					grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
					// The star weights 12:3:3:2 share out the width left after the auto-sized
					// image column; with 200 units left, the product gets 120, the two quantities
					// 30 each and delete 20.
					grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(12d, GridUnitType.Star) });
					grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3d, GridUnitType.Star) });
					grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3d, GridUnitType.Star) });
					grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2d, GridUnitType.Star) });
					grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

					var imagePanel = new StackLayout { Spacing = 0d };
					Grid.SetColumn(imagePanel, 0);
					// The path starts at BindingContext of root, so one page-level flag drives
					// every row's thumbnail.
					imagePanel.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.IsImageVisible", source: root));

					var thumbImage = new CachedImage
					{
						Margin = new Thickness(0d, 0d, 10d, 0d),
						HeightRequest = 100d,
						WidthRequest = 100d,
						Aspect = Aspect.AspectFit
					};
					thumbImage.SetBinding(CachedImage.SourceProperty, "ThumbImage");
					imagePanel.Children.Add(thumbImage);
					grid.Children.Add(imagePanel);

					var productLabel = new Label { FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)) };
					Grid.SetColumn(productLabel, 1);
					productLabel.SetBinding(Label.TextProperty, "ProductAndPack");
					grid.Children.Add(productLabel);

					var quantityLabel = new Label
					{
						FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
						HorizontalTextAlignment = TextAlignment.End
					};
					Grid.SetColumn(quantityLabel, 2);
					quantityLabel.SetBinding(Label.TextProperty, "Quantity");
					grid.Children.Add(quantityLabel);

					var freeQuantityLabel = new Label
					{
						FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
						HorizontalTextAlignment = TextAlignment.End
					};
					Grid.SetColumn(freeQuantityLabel, 3);
					freeQuantityLabel.SetBinding(Label.TextProperty, "FreeQuantity");
					grid.Children.Add(freeQuantityLabel);

					var deleteImage = new Image
					{
						Source = ImageSource.FromFile("delete4.png"),
						HeightRequest = 25d,
						WidthRequest = 25d,
						VerticalOptions = LayoutOptions.Start
					};
					Grid.SetColumn(deleteImage, 4);

					var deleteTap = new TapGestureRecognizer();
					deleteTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.DeleteDraftOrderItemCommand", source: root));
					// The "." path passes the row's own item as the parameter, telling the command
					// which item to delete.
					deleteTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
					deleteImage.GestureRecognizers.Add(deleteTap);
					grid.Children.Add(deleteImage);

					return grid;
				}

				private object FindRoot()
				{
					foreach (var parent in parentValues)
					{
						// Objects with no name scope are skipped, and the first match wins.
						if (parent is BindableObject bindable && NameScope.GetNameScope(bindable)?.FindByName("root") is object root)
							return root;
					}
					// Returns null when no parent's scope holds an element named "root".
					return null;
				}
			}
		}
	}
}
