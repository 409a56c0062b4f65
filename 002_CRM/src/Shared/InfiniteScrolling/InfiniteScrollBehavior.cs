using System;
using System.Collections;
using Xamarin.Forms;

namespace CRM.Shared.InfiniteScrolling
{
    /// <summary>
    /// Asks the ListView's InfiniteScrollCollection for its next page when the last row appears.
    /// IsLoadingMore tells the bound view model while that load runs.
    /// </summary>
    public class InfiniteScrollBehavior : Behavior<ListView>
    {
        public static readonly BindableProperty IsLoadingMoreProperty = BindableProperty.Create("IsLoadingMore", typeof(bool), typeof(InfiniteScrollBehavior), false, BindingMode.OneWayToSource);
        public bool IsLoadingMore
        {
            set { SetValue(IsLoadingMoreProperty, value); }
            get { return (bool)GetValue(IsLoadingMoreProperty); }
        }

        ListView associatedListView;

        protected override void OnAttachedTo(ListView bindable)
        {
            base.OnAttachedTo(bindable);
            associatedListView = bindable;
            // Bindings on the behavior resolve against the list's view model.
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += OnListViewBindingContextChanged;
            bindable.ItemAppearing += OnItemAppearing;
        }

        protected override void OnDetachingFrom(ListView bindable)
        {
            bindable.BindingContextChanged -= OnListViewBindingContextChanged;
            bindable.ItemAppearing -= OnItemAppearing;
            associatedListView = null;
            BindingContext = null;
            base.OnDetachingFrom(bindable);
        }

        void OnListViewBindingContextChanged(object sender, EventArgs e)
        {
            BindingContext = associatedListView.BindingContext;
        }

        async void OnItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            if (IsLoadingMore || !(associatedListView?.ItemsSource is IList items) || !(items is IInfiniteScrollLoader loader))
            {
                return;
            }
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
                IsLoadingMore = false;
            }
        }
    }
}
