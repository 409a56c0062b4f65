/*
 * Builds, in code, the content of a data template for a draft order's lines: a grid with a
 * coloured column header over a RepeaterView that shows the bound OrderItems. Each nested loader
 * gets a parentValues array from its caller and passes a longer one down, so code further down can
 * search the name scopes of its ancestors. The header's image column finds an element named "root"
 * through those scopes. Each line is built by DraftOrderLineTemplate, which hands off to the order
 * item template.
 */
using CRM.Controls;
using CRM.Shared.InfiniteScrolling;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace CRM.Pages
{
    public partial class FreshOrder : 
        global::Xamarin.Forms.ContentPage
    {
        private sealed partial class DraftOrderTemplate
        {
            internal sealed partial class DraftOrderLinesTemplate
            {
                /// <summary>
                /// Ancestor objects from the enclosing templates. It must be set before
                /// LoadDataTemplate runs, because Concat throws on a null source.
                /// </summary>
                internal object[] parentValues;
                /// <summary>
                /// Page handed down from the outer template and copied onto the line loader.
                /// </summary>
                internal ContentPage root;

                internal object LoadDataTemplate()
                {
                    var nameScope = new NameScope();

                    // Six rows: only row 2 (header) and row 3 (list) get children, and rows 0, 1,
                    // 4 and 5 are Auto with no content.
                    var layout = new Grid();
                    NameScope.SetNameScope(layout, nameScope);
                    layout.SetValue(Grid.RowProperty, 0);
                    layout.RowSpacing = 0;
                    layout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    layout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    layout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    layout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                    layout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    layout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                    var header = new Grid
                    {
                        RowSpacing = 0,
                        ColumnSpacing = 3,
                        Margin = new Thickness(0, 0, 0, 0),
                        Padding = new Thickness(3, 3, 3, 3),
                        BackgroundColor = Color.DarkGoldenrod
                    };
                    header.SetValue(Grid.RowProperty, 2);
                    header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                    // Star widths share the width left after the Auto column in the ratio
                    // 12:3:3:2. With 300 units left, product gets 180, QTY 45, SCH 45 and the last
                    // column 30.
                    header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(12, GridUnitType.Star) });
                    header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
                    header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
                    header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                    header.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                    var imageColumn = new StackLayout
                    {
                        Spacing = 0,
                        WidthRequest = 65
                    };
                    imageColumn.SetValue(Grid.ColumnProperty, 0);
                    // A fresh NameScope is searched first, then the new header elements, then
                    // every ancestor in parentValues, in that order.
                    var rootElement = FindNamedElement("root", nameScope, imageColumn, header, layout);
                    // Visibility follows IsImageVisible on the found element's BindingContext, not
                    // on this row's own context.
                    imageColumn.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.IsImageVisible", source: rootElement));
                    header.Children.Add(imageColumn);

                    var productLabel = new Label
                    {
                        Text = "PRODUCT",
                        FontAttributes = FontAttributes.Bold
                    };
                    productLabel.SetValue(Grid.ColumnProperty, 1);
                    // A dynamic resource, so the colour changes if the "SecondaryTextColor"
                    // resource is replaced at runtime.
                    productLabel.SetDynamicResource(Label.TextColorProperty, "SecondaryTextColor");
                    header.Children.Add(productLabel);

                    var quantityLabel = new Label
                    {
                        Text = "QTY",
                        FontAttributes = FontAttributes.Bold
                    };
                    quantityLabel.SetValue(Grid.ColumnProperty, 2);
                    quantityLabel.SetDynamicResource(Label.TextColorProperty, "SecondaryTextColor");
                    quantityLabel.HorizontalTextAlignment = TextAlignment.End;
                    header.Children.Add(quantityLabel);

                    var schemeLabel = new Label
                    {
                        Text = "SCH",
                        FontAttributes = FontAttributes.Bold
                    };
                    schemeLabel.SetValue(Grid.ColumnProperty, 3);
                    schemeLabel.SetDynamicResource(Label.TextColorProperty, "SecondaryTextColor");
                    schemeLabel.HorizontalTextAlignment = TextAlignment.End;
                    header.Children.Add(schemeLabel);

                    layout.Children.Add(header);

                    var orderItems = new RepeaterView();
                    orderItems.SetValue(Grid.RowProperty, 3);
                    // With no source, the path resolves against the inherited BindingContext.
                    orderItems.SetBinding(RepeaterView.ItemsSourceProperty, new Binding("OrderItems"));
                    orderItems.BackgroundColor = Color.Transparent;

                    var itemTemplate = new DataTemplate();
                    var itemLoader = new DraftOrderLineTemplate();
                    // Puts this level's template, list and grid before the inherited ancestors. A
                    // search that walks the array in order, as FindNamedElement does, meets the
                    // nearest ancestors first.
                    itemLoader.parentValues = new object[] { itemTemplate, orderItems, layout }.Concat(parentValues).ToArray();
                    itemLoader.root = root;
                    ((IDataTemplate)itemTemplate).LoadTemplate = itemLoader.LoadDataTemplate;
                    orderItems.SetValue(RepeaterView.ItemTemplateProperty, itemTemplate);
                    layout.Children.Add(orderItems);

                    return layout;
                }

                /// <summary>
                /// Returns the first object registered under the name. If no scope has it, the
                /// result is null. Elements that are not BindableObject, or that have no name
                /// scope, are skipped.
                /// </summary>
                private object FindNamedElement(string name, INameScope nameScope, params object[] elements)
                {
                    var found = nameScope?.FindByName(name);
                    if (found != null)
                        return found;

                    // A null parentValues is treated as empty here, so lookup still works before
                    // the field is set.
                    foreach (var element in elements.Concat(parentValues ?? new object[0]))
                    {
                        if (element is BindableObject bindable)
                        {
                            var scope = NameScope.GetNameScope(bindable);
                            found = scope?.FindByName(name);
                            if (found != null)
                                return found;
                        }
                    }
                    return null;
                }
            }
        }

        /// <summary>
        /// Loads one line of a draft order: the draft line row of FreshOrder.cs.
        /// </summary>
        private sealed class DraftOrderLineTemplate
        {
            internal object[] parentValues;
            internal ContentPage root;

            /// <summary>
            /// Takes no view of its own. It creates an order item loader with the same parentValues
            /// and returns what that loader builds.
            /// </summary>
            internal object LoadDataTemplate()
            {
                return new OrderTemplate.OrderItemsTemplate.OrderItemTemplate { parentValues = parentValues }.LoadDataTemplate();
            }
        }
    }
}
