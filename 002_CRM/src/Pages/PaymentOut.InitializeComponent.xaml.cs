/*
 * Builds the PaymentOut page's visual tree in code: a tab ribbon above a payments tab and a links
 * tab, plus a floating add image. Each tab holds a header row, an empty-state view and a
 * pull-to-refresh list. Nearly everything binds to paths on the page's BindingContext, which
 * supplies the tabs, visibility flags, item lists and commands. The converters are put into the
 * page Resources first, because the helper methods fetch them through FindStaticResource while the
 * tree is being built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CRM.Models;
using CRM.Helpers;
using CRM.Controls;
using CRM.Shared.EventToCommand;
using CRM.Shared.InfiniteScrolling;
using Rectangle = Xamarin.Forms.Rectangle;

namespace CRM.Pages
{
	public partial class PaymentOut : ContentPage
	{
		/// <summary>
		/// Resources must be assigned before any FindStaticResource call below. The payment and
		/// link tabs share row 1, and their visibility is set by the PaymentTabVisible and
		/// LinkTabVisible bindings.
		/// </summary>
		private void InitializeComponent()
		{
			StyleId = "root";

			Resources = new ResourceDictionary
			{
				{ "ItemTappedConverter", new ItemTappedEventArgsConverter() },
				{ "Visibility", new ContentToVisibilityConverter() },
				{ "Negate", new NegateBooleanConverter() }
			};

			var ribbon = new RibbonView { Margin = new Thickness(0, 0, 0, 5) };
			Grid.SetRow(ribbon, 0);
			ribbon.SetBinding(RibbonView.ItemsSourceProperty, "PaymentTabs");
			ribbon.SetBinding(RibbonView.ItemSelectedProperty, "TabCommand");
			ribbon.SetBinding(RibbonView.SelectedItemProperty, "CurrentPaymentTab");

			// Payments tab
			var configureButton = new Button
			{
				Text = "Configure My Payment Account",
				BackgroundColor = Color.DarkGoldenrod,
				CommandParameter = "ConfigurePaymentAccount"
			};
			configureButton.SetValue(Button.BorderRadiusProperty, 10);
			configureButton.SetDynamicResource(Button.TextColorProperty, "SecondaryTextColor");
			configureButton.SetBinding(Button.CommandProperty, "ActionCommand");

			var configureLayout = new StackLayout { VerticalOptions = LayoutOptions.CenterAndExpand };
			configureLayout.SetBinding(IsVisibleProperty, new Binding("BankDetailsConfigured", converter: (IValueConverter)FindStaticResource("Negate")));
			configureLayout.Children.Add(configureButton);

			var paymentsGrid = new Grid
			{
				RowSpacing = 0,
				ColumnSpacing = 0,
				RowDefinitions =
				{
					new RowDefinition { Height = GridLength.Auto },
					new RowDefinition { Height = GridLength.Star }
				}
			};
			paymentsGrid.SetBinding(IsVisibleProperty, "BankDetailsConfigured");
			paymentsGrid.Children.Add(CreateHeaderGrid("PAYEE"));
			paymentsGrid.Children.Add(CreateEmptyView("HasPayments"));
			paymentsGrid.Children.Add(CreateListView("Payments", "Payments.IsLoadingMore", LoadPaymentTemplate));

			var paymentTab = new Grid
			{
				RowSpacing = 0,
				ColumnSpacing = 0,
				RowDefinitions = { new RowDefinition { Height = GridLength.Star } }
			};
			Grid.SetRow(paymentTab, 1);
			paymentTab.SetBinding(IsVisibleProperty, "PaymentTabVisible");
			paymentTab.Children.Add(configureLayout);
			paymentTab.Children.Add(paymentsGrid);

			// Links tab
			var linksGrid = new Grid
			{
				RowSpacing = 0,
				ColumnSpacing = 0,
				RowDefinitions =
				{
					new RowDefinition { Height = GridLength.Auto },
					new RowDefinition { Height = GridLength.Star }
				}
			};
			linksGrid.Children.Add(CreateHeaderGrid("COMPANION"));
			linksGrid.Children.Add(CreateEmptyView("HasLinks"));
			linksGrid.Children.Add(CreateListView("Links", "Links.IsLoadingMore", LoadLinkTemplate));

			var linkTab = new Grid
			{
				RowSpacing = 0,
				ColumnSpacing = 0,
				RowDefinitions = { new RowDefinition { Height = GridLength.Star } }
			};
			Grid.SetRow(linkTab, 1);
			linkTab.SetBinding(IsVisibleProperty, "LinkTabVisible");
			linkTab.Children.Add(linksGrid);

			var mainGrid = new Grid
			{
				RowSpacing = 0,
				RowDefinitions =
				{
					new RowDefinition { Height = GridLength.Auto },
					new RowDefinition { Height = GridLength.Star }
				}
			};
			AbsoluteLayout.SetLayoutFlags(mainGrid, AbsoluteLayoutFlags.All);
			AbsoluteLayout.SetLayoutBounds(mainGrid, new Rectangle(0, 1, 1, 1));
			mainGrid.Children.Add(ribbon);
			mainGrid.Children.Add(paymentTab);
			mainGrid.Children.Add(linkTab);

			var addImage = new Image
			{
				Source = "add.png",
				HeightRequest = 50,
				WidthRequest = 50,
				Margin = new Thickness(0, 0, 0, 10)
			};
			AbsoluteLayout.SetLayoutFlags(addImage, AbsoluteLayoutFlags.PositionProportional);
			AbsoluteLayout.SetLayoutBounds(addImage, new Rectangle(1, 1, -1, -1));
			addImage.SetBinding(IsVisibleProperty, "BankDetailsConfigured");

			var addTap = new TapGestureRecognizer { CommandParameter = "MakePayment" };
			addTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.ActionCommand", source: this));
			addImage.GestureRecognizers.Add(addTap);

			var layout = new AbsoluteLayout();
			layout.Children.Add(mainGrid);
			layout.Children.Add(addImage);

			Content = layout;
		}

		private Grid CreateHeaderGrid(string secondColumnTitle)
		{
			// The 3:7:3 star widths give the date and amount columns 3/13 of the width each, about
			// 23%, and the middle column 7/13, about 54%.
			var header = new Grid
			{
				ColumnSpacing = 3,
				Margin = new Thickness(0),
				Padding = new Thickness(3),
				BackgroundColor = Color.DarkGoldenrod,
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) },
					new ColumnDefinition { Width = new GridLength(7, GridUnitType.Star) },
					new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) }
				}
			};
			Grid.SetRow(header, 0);

			header.Children.Add(CreateHeaderLabel("DATE", 0));
			header.Children.Add(CreateHeaderLabel(secondColumnTitle, 1));

			var amountLabel = CreateHeaderLabel("AMOUNT", 2);
			amountLabel.HorizontalOptions = LayoutOptions.EndAndExpand;
			header.Children.Add(amountLabel);

			return header;
		}

		private static Label CreateHeaderLabel(string text, int column)
		{
			var label = new Label { Text = text, FontAttributes = FontAttributes.Bold };
			Grid.SetColumn(label, column);
			label.SetDynamicResource(Label.TextColorProperty, "SecondaryTextColor");
			return label;
		}

		private StackLayout CreateEmptyView(string hasItemsPath)
		{
			var emptyView = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Spacing = 5
			};
			Grid.SetRow(emptyView, 1);
			emptyView.SetBinding(IsVisibleProperty, new Binding(hasItemsPath, converter: (IValueConverter)FindStaticResource("NegateBoolean")));
			emptyView.Children.Add(new Image { Source = "sademoji.png", WidthRequest = 100 });
			emptyView.Children.Add(new Image { Source = "norecords.png" });
			return emptyView;
		}

		/// <summary>
		/// Both lists share RefreshCommand and ItemTapCommand. itemsPath and loadingPath choose the
		/// collection and the flag that drives the refresh spinner.
		/// </summary>
		private ListView CreateListView(string itemsPath, string loadingPath, Func<object> loadTemplate)
		{
			var list = new ListView
			{
				VerticalScrollBarVisibility = ScrollBarVisibility.Never,
				BackgroundColor = Color.Transparent,
				SeparatorColor = Color.LightSalmon,
				HasUnevenRows = true,
				IsPullToRefreshEnabled = true
			};
			Grid.SetRow(list, 1);
			list.SetBinding(ListView.ItemsSourceProperty, itemsPath);
			list.SetBinding(ListView.RefreshCommandProperty, "RefreshCommand");
			list.SetBinding(ListView.IsRefreshingProperty, loadingPath);

			list.Behaviors.Add(new InfiniteScrollBehavior());

			var tapBehavior = new EventToCommandBehavior();
			tapBehavior.SetValue(EventToCommandBehavior.EventNameProperty, "ItemTapped");
			tapBehavior.SetBinding(EventToCommandBehavior.CommandProperty, "ItemTapCommand");
			tapBehavior.EventArgsConverter = (IValueConverter)FindStaticResource("ItemTappedConverter");
			list.Behaviors.Add(tapBehavior);

			// The DataTemplate calls loadTemplate to build each row.
			list.ItemTemplate = new DataTemplate(loadTemplate);
			return list;
		}

		private object FindStaticResource(string key)
		{
			// Page resources are searched first, then application resources. If neither has the
			// key, a KeyNotFoundException is thrown.
			if (Resources != null && Resources.TryGetValue(key, out var value))
				return value;
			if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
				return value;
			throw new KeyNotFoundException($"StaticResource not found for key {key}");
		}
	}
}
