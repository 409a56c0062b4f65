/*
 * Builds in code, not XAML, the two-row, six-column row for one order item on the FreshOrder page.
 * Display controls bind to the item's own properties: ThumbImage, ProductAndPack, Quantity,
 * FreeString, PTR and Amount. Every command binding instead reaches through root to its
 * BindingContext, and long-press, image-tap, delete and save pass the item itself as the
 * parameter. Quantity edits are forwarded to FocusSenseCommand as "QtyChanged", and the page-level
 * IsImageVisible flag shows or hides the thumbnail column.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CRM.Shared;
using CRM.Shared.EventToCommand;
using CRM.Helpers;
using CRM.Controls;
using CRM.Effects;
using System.Linq;
using FFImageLoading.Forms;

namespace CRM.Pages
{
	public partial class FreshOrder : ContentPage
	{
		/// <summary>
		/// Each call builds a new grid with its own children and recognizers, so no control is
		/// shared between rows.
		/// </summary>
		private object LoadOrderItemTemplate ()
		{
			var grid = new Grid {
				ColumnSpacing = 3,
				RowSpacing = 0,
				Padding = new Thickness(3,5,3,5),
				ColumnDefinitions = {
        			new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Auto)},
        			new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star)},
					new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star)},
					new ColumnDefinition { Width = new GridLength(7, GridUnitType.Star)},
					new ColumnDefinition { Width = new GridLength(7, GridUnitType.Star)},
					new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star)},
					},
				RowDefinitions = {
					new RowDefinition { Height = new GridLength(1, GridUnitType.Auto)},
					new RowDefinition { Height = new GridLength(1, GridUnitType.Auto)},
				}
			};
			// Inside the row the BindingContext is the order item, so commands are looked up on
			// root's BindingContext, while "." hands the item itself to the command.
			grid.SetBinding(LongPressedEffect.CommandProperty, new Binding("BindingContext.EditOrderItemCommand", source: root));
			grid.SetBinding(LongPressedEffect.CommandParameterProperty, new Binding("."));
			grid.Effects.Add(new LongPressedEffect());

			//Image
			{
				var imageTap = new TapGestureRecognizer();
				imageTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.ShowImages", source: root));
				imageTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

				var stacklayout = new StackLayout
				{
					Spacing = 0,
					Children =
					{
						new CachedImage
						{
							Margin = new Thickness(0, 0, 10, 0),
							HeightRequest=100,
							WidthRequest=100,
							Aspect = Aspect.AspectFit,
							GestureRecognizers = { imageTap }
						}
					}
				};

				// First() returns the CachedImage just added to the stack, which is then bound to
				// the item's thumbnail.
				var image = stacklayout.Children.First ();

				image.SetBinding (CachedImage.SourceProperty, new Binding ("ThumbImage"));


				// The flag is read from root's BindingContext rather than the item, so it shows or
				// hides the image in every row at once.
				stacklayout.SetBinding (StackLayout.IsVisibleProperty, new Binding ("BindingContext.IsImageVisible", source: root));

				grid.Children.Add (stacklayout, 0, 0);
			}

			// Column  1
			{
				
				var label = new Label
				{
					FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
					LineBreakMode=LineBreakMode.TailTruncation
				};
				label.SetBinding(Label.TextProperty, new Binding("ProductAndPack"));
				label.TextColor = Color.DarkGoldenrod;
				grid.Children.Add(label, 1, 0);
				// A span of four covers columns 1 to 4, so the product name runs above the
				// quantity, free, PTR and amount cells, and tail truncation cuts off any overflow.
				Grid.SetColumnSpan(label, 4);
			}

			// Column  5
			{
				var deleteTap = new TapGestureRecognizer();
				deleteTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.DeleteOrderItemCommand", source: root));
				deleteTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

				var stacklayout = new StackLayout
				{
					Spacing = 0,
					Orientation = StackOrientation.Horizontal,
					HeightRequest = 25,
					WidthRequest = 25,
					VerticalOptions = LayoutOptions.StartAndExpand,
					HorizontalOptions = LayoutOptions.CenterAndExpand,
					Children =
					{
						new Image
						{
							Source = "delete4.png",
							GestureRecognizers = { deleteTap }
						}
					}
				};
				// The delete icon sits at the top of the last column, above the save icon placed
				// in row 1.
				grid.Children.Add(stacklayout, 5, 0);
			}

			// Column  1 - textbox
			{
				
				var textbox = new SelectAllEntry
				{
					Keyboard = Keyboard.Numeric,
					FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Entry)),
					HorizontalTextAlignment = TextAlignment.Center,
					VerticalOptions = LayoutOptions.Start,
					TabIndex=999
				};
				// Entry.Text binds two-way by default, so typed text is written back to the item's
				// Quantity.
				textbox.SetBinding(Entry.TextProperty, new Binding("Quantity"));
				// Every TextChanged event runs FocusSenseCommand with the fixed string
				// "QtyChanged" as its parameter, not the row's item.
				var textChangedBehavior = new EventToCommandBehavior {
					EventName = "TextChanged",
					CommandParameter = "QtyChanged"
				};
				textChangedBehavior.SetBinding(EventToCommandBehavior.CommandProperty, new Binding("BindingContext.FocusSenseCommand", source: root));
				textbox.Behaviors.Add(textChangedBehavior);
				grid.Children.Add(textbox, 1, 1);
			}

			//Column 2
			{
				var label = new Label
				{
					FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
					HorizontalTextAlignment = TextAlignment.End,
					VerticalOptions = LayoutOptions.Center
				};
				label.SetBinding(Label.TextProperty, new Binding("FreeString"));
				grid.Children.Add(label, 2, 1);
			}
			//PTR
			{
				var label = new Label
				{
					FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
					HorizontalTextAlignment = TextAlignment.End,
					VerticalOptions = LayoutOptions.Center
				};
				// The format shows two decimals, so a PTR of 12.5 appears as "12.50" and 3 as
				// "3.00"; Amount below uses the same format.
				label.SetBinding(Label.TextProperty, new Binding("PTR", stringFormat: "{0:0.00}"));
				grid.Children.Add(label, 3, 1);
			}

			//Column 4
			{
				var label = new Label
				{
					FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
					HorizontalTextAlignment = TextAlignment.End,
					VerticalOptions = LayoutOptions.Center,
				};
				label.SetBinding(Label.TextProperty, new Binding("Amount", stringFormat: "{0:0.00}"));
				grid.Children.Add(label, 4, 1);

			}
			
			//Column 5 - save update
			{
				var saveTap = new TapGestureRecognizer();
				// Tapping the check icon sends the item to UpdateInlineCommand, apart from the
				// long-press route to EditOrderItemCommand.
				saveTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.UpdateInlineCommand", source: root));
				saveTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

				var stacklayout = new StackLayout {
					Spacing=0,
					Orientation=StackOrientation.Horizontal,
					HeightRequest=25,
					WidthRequest=25,
					VerticalOptions=LayoutOptions.Center,
					HorizontalOptions=LayoutOptions.CenterAndExpand,
					Children = {
						new Image {
							Source="correct.png",
							GestureRecognizers={ saveTap }
						}
					}
				};
				grid.Children.Add(stacklayout,5,1);
			}

			return grid;
		}
	}
}
