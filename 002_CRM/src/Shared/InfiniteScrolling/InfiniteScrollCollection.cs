using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;

namespace CRM.Shared.InfiniteScrolling
{
    /// <summary>
    /// What InfiniteScrollBehavior asks of the list it scrolls, whatever its item type.
    /// </summary>
    public interface IInfiniteScrollLoader
    {
        bool CanLoadMore { get; }
        Task LoadMoreAsync();
    }

    /// <summary>
    /// A bound list that fetches its rows a page at a time: OnLoadMore returns the next page,
    /// OnCanLoadMore says whether to ask for one, OnAfterLoadMore runs after each load.
    /// </summary>
    public class InfiniteScrollCollection<T> : ObservableCollection<T>, IInfiniteScrollLoader
    {
        bool isLoadingMore;
        int replaces;

        public InfiniteScrollCollection()
        {
        }

        public InfiniteScrollCollection(IEnumerable<T> items) : base(items)
        {
        }

        public Func<Task<IEnumerable<T>>> OnLoadMore { get; set; }

        public Func<bool> OnCanLoadMore { get; set; }

        public Action OnAfterLoadMore { get; set; }

        /// <summary>
        /// Rows the view models ask for in one load.
        /// </summary>
        public int PageSize { get; set; } = 20;

        /// <summary>
        /// The view models set it on each reply and read it in OnCanLoadMore.
        /// </summary>
        public bool ShouldLoadMore { get; set; } = true;

        public bool IsLoadingMore
        {
            get => isLoadingMore;
            private set
            {
                if (isLoadingMore != value)
                {
                    isLoadingMore = value;
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsLoadingMore)));
                }
            }
        }

        /// <summary>
        /// What InfiniteScrollBehavior asks before scrolling loads more: OnCanLoadMore decides when it is set; without it, ShouldLoadMore does.
        /// </summary>
        public bool CanLoadMore => OnCanLoadMore?.Invoke() ?? ShouldLoadMore;

        /// <summary>
        /// Appends the next page, unless a load is running.
        /// </summary>
        public async Task LoadMoreAsync()
        {
            if (IsLoadingMore)
            {
                return;
            }
            await LoadPageAsync();
        }

        /// <summary>
        /// Starts the list again: empties it and loads its first page.
        /// </summary>
        public async Task ReplaceAsync()
        {
            // A load still running was asked for the old list: its page is dropped.
            replaces++;
            Clear();
            await LoadPageAsync();
        }

        async Task LoadPageAsync()
        {
            var replace = replaces;
            IEnumerable<T> items;
            IsLoadingMore = true;
            try
            {
                var load = OnLoadMore?.Invoke();
                items = load == null ? null : await load;
            }
            finally
            {
                if (replace == replaces)
                {
                    IsLoadingMore = false;
                }
            }
            if (replace != replaces)
            {
                return;
            }
            // A null page is a failed load: the list stays as it was.
            if (items != null)
            {
                AddRange(items);
            }
            OnAfterLoadMore?.Invoke();
        }

        public void AddRange(IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                Add(item);
            }
        }

        /// <summary>
        /// Puts newItem in oldItem's place, so the bound list redraws that row.
        /// </summary>
        public void Refresh(T oldItem, T newItem)
        {
            var index = IndexOf(oldItem);
            if (index >= 0)
            {
                this[index] = newItem;
            }
        }
    }
}
