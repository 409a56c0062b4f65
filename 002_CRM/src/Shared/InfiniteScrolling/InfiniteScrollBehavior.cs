using System.Collections;
using Xamarin.Forms;

namespace CRM.Shared.InfiniteScrolling
{
    /// <summary>
    /// Asks the ListView's InfiniteScrollCollection for its next page when the last row appears.
    /// IsLoadingMore tells the bound view model while that load runs.
    /// </summary>
    public class InfiniteScrollBehavior : BindableBehavior<ListView>
    {
        /// <summary>
        /// OneWayToSource means the behavior writes the flag and the view model only reads it.
        /// </summary>
        public static readonly BindableProperty IsLoadingMoreProperty = BindableProperty.Create("IsLoadingMore", typeof(bool), typeof(InfiniteScrollBehavior), false, BindingMode.OneWayToSource);
        public bool IsLoadingMore
        {
            set { SetValue(IsLoadingMoreProperty, value); }
            get { return (bool)GetValue(IsLoadingMoreProperty); }
        }

        protected override void OnAttachedTo(ListView bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.ItemAppearing += OnItemAppearing;
        }

        protected override void OnDetachingFrom(ListView bindable)
        {
            bindable.ItemAppearing -= OnItemAppearing;
            base.OnDetachingFrom(bindable);
        }

        async void OnItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            // The guard stops overlapping loads when several rows appear at once. ItemsSource must
            // be both an IList and an IInfiniteScrollLoader.
            if (IsLoadingMore || !(AssociatedObject?.ItemsSource is IList items) || !(items is IInfiniteScrollLoader loader))
            {
                return;
            }
            // Only the last row appearing triggers a load; an empty list never does.
            if (items.Count == 0 || !Equals(items[items.Count - 1], e.Item) || !loader.CanLoadMore)
            {
                return;
            }
            IsLoadingMore = true;
            try
            {
                await loader.LoadMoreAsync();
            }
            finally
            {
                // The flag is reset even when the load throws, so later scrolling can load again.
                IsLoadingMore = false;
            }
        }
    }
}
