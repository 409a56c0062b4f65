using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;

namespace CRM.Controls
{
    /// <summary>
    /// A PromptEntry that offers the items of ItemsSource as suggestions for what is typed. The
    /// typed text selects the suggestion it names (case aside); typed text naming none clears
    /// SelectedItem. New suggestions only select; they never clear a selection. An item is named by
    /// its Name property, or by its text when it has none.
    /// </summary>
    public class PromptComboBox : PromptEntry
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(PromptComboBox), null, propertyChanged: (b, o, n) => RepeaterView.Follow(o, n, ((PromptComboBox)b).OnCollectionChanged));
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(PromptComboBox), null, BindingMode.TwoWay);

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

        public PromptComboBox() : base()
        {
            TextChanged += (s, e) => MatchText(true);
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => MatchText(false);

        static string NameOf(object item)
        {
            var name = item?.GetType().GetProperty("Name")?.GetValue(item) ?? item;
            return $"{name}".Trim();
        }

        void MatchText(bool clear)
        {
            var text = (Text ?? "").Trim();
            if (SelectedItem != null && string.Equals(NameOf(SelectedItem), text, System.StringComparison.OrdinalIgnoreCase))
                return;
            var match = ItemsSource?.Cast<object>().FirstOrDefault(item => string.Equals(NameOf(item), text, System.StringComparison.OrdinalIgnoreCase));
            if (match != null || clear)
                SelectedItem = match;
        }
    }
}
