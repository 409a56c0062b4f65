/*
 * Builds in code the row view for an order-item list on the CatalogCategories page: a five-column
 * grid with a thumbnail, product text, quantity, free quantity and a delete icon, wrapped in a
 * ViewCell. Each row binds its own labels and image to the row's item, while taps and long presses
 * go to commands on the binding context of the element named "root". That element is located
 * through the name scopes of the objects in parentValues, so parentValues must be set before
 * LoadDataTemplate is called.
 */
#pragma warning disable CS0105, CS1591, CS0419, CS0108 // global using warning (https://github.com/dotnet/roslyn/issues/19640)
global using System;
global using System.Collections.Generic;
global using System.IO;
global using System.Linq;
global using System.Net.Http;
global using System.Threading;
global using System.Threading.Tasks;
global using System.Windows.Input;
global using Xamarin.CommunityToolkit;
global using Xamarin.CommunityToolkit.UI.Views;
global using Xamarin.Essentials;
global using Xamarin.Forms;
global using Xamarin.Forms.Shapes;
global using Xamarin.Forms.Xaml;
using System.Net.Http;
using Xamarin.CommunityToolkit;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;
using Xamarin.Forms.Xaml;

namespace CRM.Pages {
	public partial class CatalogCategories : global::Xamarin.Forms.ContentPage {
		private sealed partial class OrderItemTemplate {
			/// <summary>
			/// Objects searched in order by FindReference; must be non-null when LoadDataTemplate
			/// runs, or the foreach in FindReference throws.
			/// </summary>
			internal object[] parentValues;
			internal object LoadDataTemplate() {
				var grid = new global::Xamarin.Forms.Grid
				{
					ColumnSpacing = 3,
					Padding = new global::Xamarin.Forms.Thickness(3, 5, 3, 5)
				};
				var cell = new global::Xamarin.Forms.ViewCell ();
				// The cell gets a fresh, empty name scope of its own; the "root" lookups below do
				// not use it and search parentValues instead.
				global::Xamarin.Forms.Internals.NameScope.SetNameScope(cell, new global::Xamarin.Forms.Internals.NameScope());
				// The effect is attached here, and the bindings at the end of this method set its
				// Command and CommandParameter attached properties on the same grid.
				grid.Effects.Add(new global::CRM.Effects.LongPressedEffect());
				// Column 0 is Auto and sizes to the thumbnail; columns 1 to 4 split the remaining
				// width 12:3:3:2, e.g. 200 units left gives 120, 30, 30 and 20.
				grid.ColumnDefinitions.Add(new global::Xamarin.Forms.ColumnDefinition
				{
					Width = new global::Xamarin.Forms.GridLength(1, global::Xamarin.Forms.GridUnitType.Auto)
				});
				grid.ColumnDefinitions.Add(new global::Xamarin.Forms.ColumnDefinition
				{
					Width = new global::Xamarin.Forms.GridLength(12, global::Xamarin.Forms.GridUnitType.Star)
				});
				grid.ColumnDefinitions.Add(new global::Xamarin.Forms.ColumnDefinition
				{
					Width = new global::Xamarin.Forms.GridLength(3, global::Xamarin.Forms.GridUnitType.Star)
				});
				grid.ColumnDefinitions.Add(new global::Xamarin.Forms.ColumnDefinition
				{
					Width = new global::Xamarin.Forms.GridLength(3, global::Xamarin.Forms.GridUnitType.Star)
				});
				grid.ColumnDefinitions.Add(new global::Xamarin.Forms.ColumnDefinition
				{
					Width = new global::Xamarin.Forms.GridLength(2, global::Xamarin.Forms.GridUnitType.Star)
				});
				grid.RowDefinitions.Add(new global::Xamarin.Forms.RowDefinition
				{
					Height = new global::Xamarin.Forms.GridLength(1, global::Xamarin.Forms.GridUnitType.Auto)
				});
				var imageStack = new global::Xamarin.Forms.StackLayout
				{
					Spacing = 0
				};
				// Visibility follows the page-level IsImageVisible, not a per-item value, so
				// thumbnails show or hide for all rows together.
				imageStack.SetBinding(global::Xamarin.Forms.VisualElement.IsVisibleProperty,
					new global::Xamarin.Forms.Binding("BindingContext.IsImageVisible", source: FindReference("root")));
				var thumbImage = new global::FFImageLoading.Forms.CachedImage
				{
					Margin = new global::Xamarin.Forms.Thickness(0, 0, 10, 0),
					HeightRequest = 100,
					WidthRequest = 100,
					Aspect = global::Xamarin.Forms.Aspect.AspectFit
				};
				thumbImage.SetBinding(global::FFImageLoading.Forms.CachedImage.SourceProperty,
					new global::Xamarin.Forms.Binding("ThumbImage"));
				var imageTap = new global::Xamarin.Forms.TapGestureRecognizer();
				// A thumbnail tap runs root's ShowImages command with the row's whole item as
				// parameter, because the "." binding passes the current binding context.
				imageTap.SetBinding(global::Xamarin.Forms.TapGestureRecognizer.CommandProperty,
					new global::Xamarin.Forms.Binding("BindingContext.ShowImages", source: FindReference("root")));
				imageTap.SetBinding(global::Xamarin.Forms.TapGestureRecognizer.CommandParameterProperty,
					new global::Xamarin.Forms.Binding("."));
				thumbImage.GestureRecognizers.Add(imageTap);
				imageStack.Children.Add(thumbImage);
				// No column is set, so the image stack sits in column 0 of the single row.
				grid.Children.Add(imageStack);
				var productLabel = new global::Xamarin.Forms.Label
				{
					// The Medium size is resolved per platform for Label; the two numeric labels
					// below use the same size.
					FontSize = global::Xamarin.Forms.Device.GetNamedSize(global::Xamarin.Forms.NamedSize.Medium, typeof(global::Xamarin.Forms.Label))
				};
				global::Xamarin.Forms.Grid.SetColumn(productLabel, 1);
				productLabel.SetBinding(global::Xamarin.Forms.Label.TextProperty,
					new global::Xamarin.Forms.Binding("ProductAndPack"));
				grid.Children.Add(productLabel);
				var quantityLabel = new global::Xamarin.Forms.Label
				{
					FontSize = global::Xamarin.Forms.Device.GetNamedSize(global::Xamarin.Forms.NamedSize.Medium, typeof(global::Xamarin.Forms.Label)),
					HorizontalTextAlignment = global::Xamarin.Forms.TextAlignment.End,
				};
				global::Xamarin.Forms.Grid.SetColumn(quantityLabel, 2);
				quantityLabel.SetBinding(global::Xamarin.Forms.Label.TextProperty,
					new global::Xamarin.Forms.Binding("Quantity"));
				grid.Children.Add(quantityLabel);
				var freeQuantityLabel = new global::Xamarin.Forms.Label
				{
					FontSize = global::Xamarin.Forms.Device.GetNamedSize(global::Xamarin.Forms.NamedSize.Medium, typeof(global::Xamarin.Forms.Label)),
					HorizontalTextAlignment = global::Xamarin.Forms.TextAlignment.End,
				};
				global::Xamarin.Forms.Grid.SetColumn(freeQuantityLabel, 3);
				freeQuantityLabel.SetBinding(global::Xamarin.Forms.Label.TextProperty,
					new global::Xamarin.Forms.Binding("FreeQuantity"));
				grid.Children.Add(freeQuantityLabel);
				// The delete icon sits in a fixed 25 by 25 box in the last column.
				var deleteStack = new global::Xamarin.Forms.StackLayout
				{
					Spacing = 0,
					Orientation = global::Xamarin.Forms.StackOrientation.Horizontal,
					HeightRequest = 25,
					WidthRequest = 25,
					VerticalOptions = global::Xamarin.Forms.LayoutOptions.StartAndExpand,
					HorizontalOptions = global::Xamarin.Forms.LayoutOptions.CenterAndExpand
				};
				global::Xamarin.Forms.Grid.SetColumn(deleteStack, 4);
				var deleteImage = new global::Xamarin.Forms.Image
				{
					Source = global::Xamarin.Forms.ImageSource.FromFile("delete4.png")
				};
				var deleteTap = new global::Xamarin.Forms.TapGestureRecognizer();
				// A tap on the delete icon sends the row's item to root's DeleteOrderItemCommand.
				deleteTap.SetBinding(global::Xamarin.Forms.TapGestureRecognizer.CommandProperty,
					new global::Xamarin.Forms.Binding("BindingContext.DeleteOrderItemCommand", source: FindReference("root")));
				deleteTap.SetBinding(global::Xamarin.Forms.TapGestureRecognizer.CommandParameterProperty,
					new global::Xamarin.Forms.Binding("."));
				deleteImage.GestureRecognizers.Add(deleteTap);
				deleteStack.Children.Add(deleteImage);
				grid.Children.Add(deleteStack);
				// A long press anywhere on the row runs root's EditOrderItemCommand, again with
				// the row's item as parameter.
				grid.SetBinding(global::CRM.Effects.LongPressedEffect.CommandProperty,
					new global::Xamarin.Forms.Binding("BindingContext.EditOrderItemCommand", source: FindReference("root")));
				grid.SetBinding(global::CRM.Effects.LongPressedEffect.CommandParameterProperty,
					new global::Xamarin.Forms.Binding("."));
				cell.View = grid;
				return cell;
			}

			/// <summary>
			/// Scans parentValues in order and returns the first object registered under the name
			/// in any value's name scope. Values that are not BindableObject, or that have no name
			/// scope, are skipped.
			/// </summary>
			private object FindReference(string name) {
				foreach (var value in parentValues)
				{
					if (value is global::Xamarin.Forms.BindableObject bindable)
					{
						var found = global::Xamarin.Forms.Internals.NameScope.GetNameScope(bindable)?.FindByName(name);
						if (found != null)
							return found;
					}
				}
				// Reached when no scope holds the name; the binding then receives null as its
				// source.
				return null;
			}
		}
	}
}
