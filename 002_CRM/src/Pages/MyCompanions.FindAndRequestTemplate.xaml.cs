/*
 * Builds the visual for one row of a companion search list: a ViewCell holding a two-column grid,
 * with contact details on the left and action icons on the right. LoadDataTemplate creates each
 * control and binds it to properties of the row's item. It resolves the "Visibility" static
 * resource and the "root" reference through ProvideValue. That helper puts the controls under
 * construction in front of parentValues, so lookups climb from the innermost element outward;
 * parentValues must be set before LoadDataTemplate runs.
 */
#pragma warning disable
namespace CRM.Pages {
	using System;
	using System.Reflection;
	using Xamarin.Forms;
	using Xamarin.Forms.Internals;
	using Xamarin.Forms.Xaml;
	using Xamarin.Forms.Xaml.Internals;
	
	
	public partial class MyCompanions : global::Xamarin.Forms.ContentPage {
        private sealed partial class FindAndRequestItemTemplate {
            /// <summary>
            /// Enclosing objects that are appended after the local targets in every lookup; if this
            /// is null, ProvideValue throws when it reads its Length.
            /// </summary>
            internal object[] parentValues;
            internal MyCompanions root;

            /// <summary>
            /// Builds a fresh cell on each call, so every row gets its own controls and bindings
            /// rather than sharing instances.
            /// </summary>
            internal object LoadDataTemplate() {
                var cell = new ViewCell();
                var nameScope = new NameScope();
                // Attaching a new name scope to the cell gives the "root" reference lookups a
                // scope that starts at this row.
                NameScope.SetNameScope(cell, nameScope);

                // These reflected properties tell the markup extensions which property their
                // result will fill: Converter for the static resource, Source for the reference.
                var converterProperty = typeof(BindingExtension).GetRuntimeProperty("Converter");
                var sourceProperty = typeof(BindingExtension).GetRuntimeProperty("Source");

                var grid = new Grid { RowSpacing = 0d, Margin = new Thickness(0d, 5d, 0d, 5d) };
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // Column 0 takes all remaining width for the details, while column 1 shrinks to
                // fit the action icons.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var actions = new StackLayout {
                    Orientation = StackOrientation.Vertical,
                    HorizontalOptions = LayoutOptions.StartAndExpand
                };
                Grid.SetRow(actions, 0);
                Grid.SetColumn(actions, 1);

                var userIdLabel = new Label();
                userIdLabel.SetBinding(Label.TextProperty, new Binding("UserId"));
                userIdLabel.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
                actions.Children.Add(userIdLabel);

                var dialImage = new Image { Source = "dial.png", HeightRequest = 30d };
                // Targets are passed innermost first (image, stack, grid, cell), so the resource
                // search starts at the element that uses the converter and walks outward.
                var dialConverter = (IValueConverter)ProvideValue(new StaticResourceExtension { Key = "Visibility" }, converterProperty, nameScope, dialImage, actions, grid, cell);
                dialImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("CellPhone", converter: dialConverter));
                var dialTap = new TapGestureRecognizer();
                // The command is taken from the page's BindingContext rather than the row's,
                // because the row's context is the item itself; the "root" reference supplies the
                // page as the binding source.
                var dialSource = ProvideValue(new ReferenceExtension { Name = "root" }, sourceProperty, nameScope, dialTap, dialImage, actions, grid, cell);
                dialTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.DialCommand", source: dialSource));
                // "." hands the whole row item to the command, so the handler knows which entry
                // was tapped.
                dialTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                dialImage.GestureRecognizers.Add(dialTap);
                actions.Children.Add(dialImage);

                var requestImage = new Image { Source = "addfriend.png", HeightRequest = 30d };
                // No converter here: CanSendRequest is bound straight to IsVisible, so it must
                // already yield a boolean.
                requestImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("CanSendRequest"));
                var requestTap = new TapGestureRecognizer();
                var requestSource = ProvideValue(new ReferenceExtension { Name = "root" }, sourceProperty, nameScope, requestTap, requestImage, actions, grid, cell);
                requestTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.RequestCommand", source: requestSource));
                requestTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                requestImage.GestureRecognizers.Add(requestTap);
                actions.Children.Add(requestImage);

                var addImage = new Image { Source = "add.png", HeightRequest = 30d };
                addImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("CanAddCustomer"));
                var addTap = new TapGestureRecognizer();
                var addSource = ProvideValue(new ReferenceExtension { Name = "root" }, sourceProperty, nameScope, addTap, addImage, actions, grid, cell);
                addTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.RequestCommand", source: addSource));
                addTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                addImage.GestureRecognizers.Add(addTap);
                actions.Children.Add(addImage);

                // The row and column set earlier through Grid.SetRow and SetColumn are attached
                // properties, so they take effect once the stack joins the grid.
                grid.Children.Add(actions);

                var details = new StackLayout {
                    Spacing = 0d,
                    Orientation = StackOrientation.Vertical
                };
                Grid.SetRow(details, 0);
                Grid.SetColumn(details, 0);

                var nameLabel = new Label();
                nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
                nameLabel.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
                nameLabel.FontAttributes = FontAttributes.Bold | FontAttributes.Italic;
                details.Children.Add(nameLabel);

                var cityLabel = new Label();
                cityLabel.SetBinding(Label.TextProperty, new Binding("CityAddress"));
                details.Children.Add(cityLabel);

                var phonePanel = new StackLayout { Orientation = StackOrientation.Horizontal };
                var phoneConverter = (IValueConverter)ProvideValue(new StaticResourceExtension { Key = "Visibility" }, converterProperty, nameScope, phonePanel, details, grid, cell);
                // Binding the whole panel hides the caption and the value together when the
                // converter turns Phone into false.
                phonePanel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Phone", converter: phoneConverter));
                phonePanel.Children.Add(new Label {
                    Text = "Phone:",
                    Margin = new Thickness(0d, 0d, 5d, 0d),
                    FontAttributes = FontAttributes.Bold
                });
                var phoneLabel = new Label();
                phoneLabel.SetBinding(Label.TextProperty, new Binding("Phone"));
                phonePanel.Children.Add(phoneLabel);
                details.Children.Add(phonePanel);

                var mobilePanel = new StackLayout { Orientation = StackOrientation.Horizontal };
                var mobileConverter = (IValueConverter)ProvideValue(new StaticResourceExtension { Key = "Visibility" }, converterProperty, nameScope, mobilePanel, details, grid, cell);
                // The mobile panel follows the same pattern as the phone panel, but it is driven
                // by the Cell property.
                mobilePanel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Cell", converter: mobileConverter));
                mobilePanel.Children.Add(new Label {
                    Text = "Mobile:",
                    Margin = new Thickness(0d, 0d, 5d, 0d),
                    FontAttributes = FontAttributes.Bold
                });
                var mobileLabel = new Label();
                mobileLabel.SetBinding(Label.TextProperty, new Binding("Cell"));
                mobilePanel.Children.Add(mobileLabel);
                details.Children.Add(mobilePanel);

                grid.Children.Add(details);

                // The grid becomes the cell's single view; every binding resolves against whatever
                // BindingContext the list later assigns to the cell.
                cell.View = grid;
                return cell;
            }

            /// <summary>
            /// Example: with targets [tap, image, actions, grid, cell] and two parentValues, values
            /// has 7 slots, the targets fill 0–4 and the parents fill 5–6, keeping the order from
            /// innermost to outermost.
            /// </summary>
            private object ProvideValue(IMarkupExtension extension, object targetProperty, INameScope nameScope, params object[] targets) {
                var values = new object[targets.Length + parentValues.Length];
                Array.Copy(targets, 0, values, 0, targets.Length);
                Array.Copy(parentValues, 0, values, targets.Length, parentValues.Length);
                var valueTarget = new SimpleValueTargetProvider(values, targetProperty, nameScope);
                var serviceProvider = new XamlServiceProvider();
                // One provider is registered under both interfaces: StaticResourceExtension reads
                // the target chain, and ReferenceExtension uses the reference lookup to find
                // "root".
                serviceProvider.Add(typeof(IProvideValueTarget), valueTarget);
                serviceProvider.Add(typeof(IReferenceProvider), valueTarget);
                return extension.ProvideValue(serviceProvider);
            }
        }
	}
}
#pragma warning restore
