/*
 * Builds, in code, the templates that show draft orders as collapsible rows.
 * CreateCompanionTemplate yields a ViewCell whose Expander header is a grid bound to a draft's
 * Companion, CompanionTextColor, ProductCount and Amount, with an arrow image that follows the
 * expander's state. The expander's content comes from CreateCompanionDetailTemplate, which hands
 * the building of the draft's lines to a DraftOrderLinesTemplate loader given the template, this
 * page and the page's root value.
 */
using CRM.Models;
using Newtonsoft.Json;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CRM.Pages
{
    public partial class FreshOrder : ContentPage
    {
        /// <summary>
        /// The lines of one draft order, under the header row (FreshOrder.DraftLinesTemplate).
        /// </summary>
        private DataTemplate CreateCompanionDetailTemplate()
        {
            var template = new DataTemplate();
            // The loader gets the new template and this page in parentValues, plus the page's root
            // value, before it is attached.
            var loader = new DraftOrderTemplate.DraftOrderLinesTemplate { parentValues = new object[] { template, this }, root = root };
            ((Xamarin.Forms.Internals.IDataTemplate)template).LoadTemplate = loader.LoadDataTemplate;
            return template;
        }

        private DataTemplate CreateCompanionTemplate()
        {
            // The lambda runs for each cell created, so every row gets its own header, image,
            // trigger and expander.
            return new DataTemplate(() =>
            {
                // Star widths 9:2:4:1 split the width in sixteenths; on 320 units the columns get
                // 180, 40, 80 and 20.
                var header = new Grid
                {
                    BackgroundColor = Color.Cornsilk,
                    Padding = new Thickness(3, 5, 0, 5),
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto }
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(9, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                    }
                };

                var companionLabel = new Label
                {
                    LineBreakMode = LineBreakMode.TailTruncation,
                    FontAttributes = FontAttributes.Bold
                };
                Grid.SetRow(companionLabel, 0);
                Grid.SetColumn(companionLabel, 0);
                // Both bindings resolve against the row's binding context, the draft order item of
                // this cell.
                companionLabel.SetBinding(Label.TextProperty, new Binding("Companion"));
                companionLabel.SetBinding(Label.TextColorProperty, new Binding("CompanionTextColor"));
                header.Children.Add(companionLabel);

                var countLabel = new Label
                {
                    MaxLines = 1,
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
                Grid.SetRow(countLabel, 0);
                Grid.SetColumn(countLabel, 1);
                // The format prefixes a hash and shows no decimals, so a count of 3 reads "#3".
                countLabel.SetBinding(Label.TextProperty, new Binding("ProductCount", stringFormat: "#{0:0}"));
                header.Children.Add(countLabel);

                var amountLabel = new Label
                {
                    MaxLines = 1,
                    FontAttributes = FontAttributes.Bold | FontAttributes.Italic,
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
                Grid.SetRow(amountLabel, 0);
                Grid.SetColumn(amountLabel, 2);
                // Two decimals are always shown, so an amount of 12.5 reads "12.50", with the
                // current culture's separator.
                amountLabel.SetBinding(Label.TextProperty, new Binding("Amount", stringFormat: "{0:0.00}"));
                header.Children.Add(amountLabel);

                var expandImage = new Image
                {
                    Source = "expand.png",
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Start
                };
                Grid.SetRow(expandImage, 0);
                Grid.SetColumn(expandImage, 3);
                // The binding looks up the nearest Expander ancestor, so the image tracks its own
                // row's expander and not another.
                var expandedTrigger = new DataTrigger(typeof(Image))
                {
                    Binding = new Binding("IsExpanded", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(Expander))),
                    Value = "True"
                };
                // While the expander is open the image shows collapse.png; when it closes the
                // setter is undone and expand.png returns.
                expandedTrigger.Setters.Add(new Setter { Property = Image.SourceProperty, Value = (ImageSource)"collapse.png" });
                expandImage.Triggers.Add(expandedTrigger);
                header.Children.Add(expandImage);

                // Each row starts collapsed, showing only the header; opening or closing animates
                // over 500 ms, and the bottom margin spaces rows by 10.
                var expander = new Expander
                {
                    ExpandAnimationEasing = Easing.CubicIn,
                    ExpandAnimationLength = 500,
                    CollapseAnimationEasing = Easing.CubicOut,
                    CollapseAnimationLength = 500,
                    IsExpanded = false,
                    Margin = new Thickness(0, 0, 0, 10),
                    Header = header,
                    ContentTemplate = CreateCompanionDetailTemplate()
                };

                // ViewCell is the cell type a ListView or TableView item template must produce.
                return new ViewCell { View = expander };
            });
        }
    }
}
