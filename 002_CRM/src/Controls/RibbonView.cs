using System.Collections;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace CRM.Controls
{
    /// <summary>
    /// A row of tab buttons, one for each item of ItemsSource. Tapping a tab selects it (index and
    /// item, written back to their bindings) and runs ItemSelected with the item. Setting the
    /// selection from the view model only moves the highlight; it runs no command.
    /// </summary>
    public class RibbonView : ContentView
    {
        /// <summary>
        /// Tabs are built when a source is set. Changes inside the source do not rebuild them.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(RibbonView), null, propertyChanged: (b, o, n) => ((RibbonView)b).BuildTabs());
        /// <summary>
        /// Item and index keep each other in step. Setting one sets the other, whose handler then
        /// finds them agreeing and stops.
        /// </summary>
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(RibbonView), null, BindingMode.TwoWay, propertyChanged: (b, o, n) => ((RibbonView)b).OnSelectedItemChanged());
        public static readonly BindableProperty SelectedItemIndexProperty = BindableProperty.Create(nameof(SelectedItemIndex), typeof(int), typeof(RibbonView), 0, BindingMode.TwoWay, propertyChanged: (b, o, n) => ((RibbonView)b).OnSelectedItemIndexChanged());
        public static readonly BindableProperty ItemSelectedProperty = BindableProperty.Create(nameof(ItemSelected), typeof(ICommand), typeof(RibbonView), null);

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public int SelectedItemIndex
        {
            get => (int)GetValue(SelectedItemIndexProperty);
            set => SetValue(SelectedItemIndexProperty, value);
        }

        public ICommand ItemSelected
        {
            get => (ICommand)GetValue(ItemSelectedProperty);
            set => SetValue(ItemSelectedProperty, value);
        }

        readonly StackLayout tabs = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0 };

        public RibbonView()
        {
            Content = tabs;
        }

        /// <summary>
        /// A fresh array on each use reflects the source as it is now. A null source counts as
        /// empty.
        /// </summary>
        object[] Items => ItemsSource?.Cast<object>().ToArray() ?? new object[0];

        void BuildTabs()
        {
            tabs.Children.Clear();
            foreach (var item in Items)
            {
                // The tab shows the item's text.
                var tab = new Button { Text = $"{item}", BackgroundColor = Color.Transparent, HorizontalOptions = LayoutOptions.FillAndExpand };
                // Each tab holds its own item, not an index.
                tab.Clicked += (s, e) => Select(item);
                tabs.Children.Add(tab);
            }
            // A selected item set before the tabs existed keeps precedence over the index.
            if (SelectedItem != null)
                OnSelectedItemChanged();
            else
                OnSelectedItemIndexChanged();
        }

        /// <summary>
        /// Only taps come here, so only taps run ItemSelected. The index follows through
        /// OnSelectedItemChanged.
        /// </summary>
        void Select(object item)
        {
            SelectedItem = item;
            ItemSelected?.Execute(item);
        }

        void OnSelectedItemChanged()
        {
            // An item not among the tabs leaves the index, and so the highlight, as they were.
            var index = System.Array.IndexOf(Items, SelectedItem);
            if (index >= 0)
                SelectedItemIndex = index;
            Highlight();
        }

        void OnSelectedItemIndexChanged()
        {
            var items = Items;
            // An out-of-range index leaves SelectedItem alone, and then no tab is highlighted.
            if (SelectedItemIndex >= 0 && SelectedItemIndex < items.Length)
                SelectedItem = items[SelectedItemIndex];
            Highlight();
        }

        void Highlight()
        {
            // Tabs were added in the order of Items, so tab i is item i.
            for (int i = 0; i < tabs.Children.Count; i++)
            {
                var tab = (Button)tabs.Children[i];
                var selected = i == SelectedItemIndex;
                tab.FontAttributes = selected ? FontAttributes.Bold : FontAttributes.None;
                tab.BorderColor = selected ? Color.DarkGoldenrod : Color.Transparent;
                tab.BorderWidth = selected ? 2 : 0;
            }
        }
    }
}
