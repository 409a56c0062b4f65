using System.Collections;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace CRM.Controls
{
    /// <summary>
    /// A StackLayout that shows one child made from ItemTemplate for each item of ItemsSource,
    /// with the item as the child's BindingContext. It follows the changes of an observable source.
    /// </summary>
    public class RepeaterView : StackLayout
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(RepeaterView), null, propertyChanged: (b, o, n) => Follow(o, n, ((RepeaterView)b).OnCollectionChanged));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(RepeaterView), null, propertyChanged: (b, o, n) => ((RepeaterView)b).Populate());

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        /// <summary>Moves handler from the old source's changes to the new source's, and runs it once for the new source.</summary>
        internal static void Follow(object oldValue, object newValue, NotifyCollectionChangedEventHandler handler)
        {
            if (oldValue is INotifyCollectionChanged oldItems)
                oldItems.CollectionChanged -= handler;
            if (newValue is INotifyCollectionChanged newItems)
                newItems.CollectionChanged += handler;
            handler(newValue, null);
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Populate();
        }

        void Populate()
        {
            Children.Clear();
            if (ItemsSource == null || ItemTemplate == null)
                return;
            foreach (var item in ItemsSource)
            {
                var template = ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, this) : ItemTemplate;
                var content = template.CreateContent();
                // A template may hold a cell, as list templates do; its view is what is shown.
                var view = content is ViewCell cell ? cell.View : (View)content;
                view.BindingContext = item;
                Children.Add(view);
            }
        }
    }
}
